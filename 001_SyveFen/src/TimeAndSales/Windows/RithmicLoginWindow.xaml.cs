/*
 * Dialog that takes a login, password and server for a Rithmic connection and passes them to the
 * owning ConnectionsWindow. With isConnectPage true the fields start empty and a new parameters
 * object is built; otherwise they start from the given object, and that same object is updated and
 * passed back.
 */
namespace TimeAndSales.Windows
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SyveFen.ConnectionWindows;

    /// <summary>
    /// Rithmic Connection Window
    /// </summary>
    public sealed partial class RithmicLoginWindow : Window
    {

        /// <summary>
        /// The given connection parameters; changed in place only when the window is not in
        /// connect-page mode.
        /// </summary>
        RithmicPlusConnectionParams sender;
        bool isAutoLogin = true;

        /// <summary>
        /// Rithmic Connection Window
        /// </summary>
        /// <param name="sender">The params of the connection</param>
        public RithmicLoginWindow(RithmicPlusConnectionParams sender, bool isConnectPage)
        {
            isAutoLogin = isConnectPage;
            this.sender = sender;
            this.InitializeComponent();
            this.Icon = MainWindow.LoadIconFrame();
            if (!isConnectPage)
            {
                this.LoginTextBox.Text = sender.Login;
                this.PasswordInput.Password = sender.Password;
                // The server is kept as the combo box index, so it depends on the order of the
                // items in the list.
                this.ServerComboBox.SelectedIndex = sender.Server;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PromoImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(AppState.AppFolders.PromoLink);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (isAutoLogin)
            {
                var newconfig = new RithmicPlusConnectionParams();
                newconfig.Login = this.LoginTextBox.Text;
                newconfig.Password = this.PasswordInput.Password;
                newconfig.Server = this.ServerComboBox.SelectedIndex;
                ((ConnectionsWindow)Owner).OnConnectionChanged(newconfig, isAutoLogin);
            }
            else
            {
                // Writes over the caller's own object, so the caller sees the new values even
                // before OnConnectionChanged runs.
                this.sender.Login = this.LoginTextBox.Text;
                this.sender.Password = this.PasswordInput.Password;
                this.sender.Server = this.ServerComboBox.SelectedIndex;
                ((ConnectionsWindow)Owner).OnConnectionChanged(this.sender, isAutoLogin);
            }
            this.Close();
        }
    }
}
