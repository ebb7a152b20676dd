/*
 * Dialog for entering a Rithmic login, password and server, following the same add or edit pattern
 * as the other login dialogs. With flag true OK creates a new RithmicConnectionParams; with flag
 * false the controls are prefilled and OK writes back into the passed instance. The result goes to
 * the owning ConnectionsWindow's SaveConnection together with the mode flag.
 */
using System.Diagnostics;
using System.Windows.Input;
using SyveFen.ConnectionWindows;
using OBVENO.Types;

using Brushes = System.Windows.Media.Brushes;

namespace ChartWindows
{
    public sealed partial class RithmicLoginWindow
    {
        private RithmicConnectionParams _connectionParamsPrivate;
        private readonly bool _typeWindowAdd = true;
        public RithmicLoginWindow(RithmicConnectionParams connectionParams, bool flag)
        {
            _typeWindowAdd = flag;
            _connectionParamsPrivate = connectionParams;
            InitializeComponent();
            if (!flag)
            {
                LoginTextBox.Text = connectionParams.Login;
                PasswordBox.Password = connectionParams.Password;
                // The server is kept as a combo box index, so the order of the combo box items
                // fixes what each stored number means.
                ServerComboBox.SelectedIndex = connectionParams.Server;
            }
        }

        private void CancelButon_Click(object sender, System.Windows.RoutedEventArgs e) => Close();

        private void OkBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var connectionParamsPrivate = _typeWindowAdd ? new RithmicConnectionParams() : _connectionParamsPrivate;

            connectionParamsPrivate.Login = LoginTextBox.Text;
            connectionParamsPrivate.Password = PasswordBox.Password;
            // SelectedIndex is -1 when no item is selected, and that value is saved as is.
            connectionParamsPrivate.Server = ServerComboBox.SelectedIndex;

            if (_typeWindowAdd)
                ((ConnectionsWindow) Owner).SaveConnection(connectionParamsPrivate, _typeWindowAdd);
            else
            {
                _connectionParamsPrivate.Login = LoginTextBox.Text;
                _connectionParamsPrivate.Password = PasswordBox.Password;
                _connectionParamsPrivate.Server = ServerComboBox.SelectedIndex;
                ((ConnectionsWindow) Owner).SaveConnection(_connectionParamsPrivate, _typeWindowAdd);
            }
            
            Close();
        }

        private void WebsiteLogo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Starts a process from the string that ResourceStrings returns for this numeric key.
            Process.Start(ResourceStrings.LookupString(-1879454756));
        }
    }
}
