/*
 * Dialog for entering a Blackwood login, password, orders host and price host, in either add or
 * edit mode. With flag true it starts blank and OK builds a new BlackwoodConnectionParams; with
 * flag false the controls are prefilled from the given instance and OK writes the edited values
 * back into that same object. Either way the result is handed to the owning ConnectionsWindow's
 * SaveConnection along with the mode flag, so Owner must be set to a ConnectionsWindow before OK
 * is clicked.
 */
using System.Windows;
using SyveFen.ConnectionWindows;
using Brushes = System.Windows.Media.Brushes;

namespace ChartWindows
{
    public sealed partial class BlackwoodLoginWindow
    {
        private readonly BlackwoodConnectionParams _connectionParamsPrivate;
        /// <summary>
        /// True means the dialog creates a new connection; false means it edits the instance passed
        /// to the constructor.
        /// </summary>
        private readonly bool _typeWindowAdd = true;
        public BlackwoodLoginWindow(BlackwoodConnectionParams connectionParams, bool flag)
        {
            _typeWindowAdd = flag;
            _connectionParamsPrivate = connectionParams;
            InitializeComponent();
            // Only edit mode prefills the controls; add mode keeps whatever the XAML defines.
            if (!flag)
            {
                LoginTextBox.Text = connectionParams.Login;
                PasswordBox.Password = connectionParams.Password;
                OrdersHostTextBox.Text = connectionParams.OrdersHost;
                PriceHostTextBox.Text = connectionParams.PriceHost;
            }
        }

        private void CancelButon_Click(object sender, RoutedEventArgs e) => Close();

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // In edit mode this is the caller's own object, so the edits are visible through any
            // other reference to it.
            var connectionParamsPrivate = _typeWindowAdd ? new BlackwoodConnectionParams() : _connectionParamsPrivate;

            connectionParamsPrivate.Login = LoginTextBox.Text;
            connectionParamsPrivate.Password = PasswordBox.Password;
            connectionParamsPrivate.OrdersHost = OrdersHostTextBox.Text;
            connectionParamsPrivate.PriceHost = PriceHostTextBox.Text;

            // The Owner cast throws InvalidCastException if the owner is some other window type.
            if (_typeWindowAdd)
                ((ConnectionsWindow) Owner).SaveConnection(connectionParamsPrivate, _typeWindowAdd);
            else
            {
                _connectionParamsPrivate.Login = LoginTextBox.Text;
                _connectionParamsPrivate.Password = PasswordBox.Password;
                _connectionParamsPrivate.OrdersHost = OrdersHostTextBox.Text;
                _connectionParamsPrivate.PriceHost = PriceHostTextBox.Text;
                ((ConnectionsWindow) Owner).SaveConnection(_connectionParamsPrivate, _typeWindowAdd);
            }
            
            Close();
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the hosts section between visible and collapsed and relabels the
            // toggle button to match.
            if (HostsGrid.Visibility == Visibility.Visible)
            {
                HostsGrid.Visibility = Visibility.Collapsed;
                HostsToggleButton.Content = "Less";
            }
            else
            {
                HostsGrid.Visibility = Visibility.Visible;
                HostsToggleButton.Content = "More";
            }
        }
    }
}
