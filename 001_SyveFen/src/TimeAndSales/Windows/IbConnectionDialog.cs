/*
 * A dialog for an IB host, port and client ID. In connect mode it builds new parameters. In edit
 * mode it prefills from the passed parameters and writes the entered values back into that same
 * object. Both modes hand the result to the owning ConnectionsWindow's SaveConnection and then
 * close.
 */
using SyveFen.ConnectionWindows;
using System.Windows;

using ChartWindows;
namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for WindowOzonConnect.xaml
    /// </summary>
    public sealed partial class IbConnectionDialog : Window
    {
        private IBConnectionParams _params;
        private bool _isConnect = true;

        public IbConnectionDialog(IBConnectionParams p, bool isConnect)
        {
            _isConnect = isConnect;
            _params = p;
            InitializeComponent();

            Icon = MainWindow.LoadIconFrame();

            if (!isConnect)
            {
                HostTextBox.Text = p.Host;
                PortUpDown.Value = p.Port;
                ClientIdUpDown.Value = p.ClientID;
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            // With either number box empty, the click does nothing and the dialog stays open with
            // no message.
            if (!PortUpDown.Value.HasValue || !ClientIdUpDown.Value.HasValue)
                return;

            if (_isConnect)
            {
                var owner = (ConnectionsWindow)Owner;

                var settings = new IBConnectionParams
                {
                    Host = HostTextBox.Text,
                    Port = PortUpDown.Value.Value,
                    ClientID = ClientIdUpDown.Value.Value,
                };
                owner.SaveConnection(settings, _isConnect);
            }
            else
            {
                // Writing into the passed object means the caller's instance changes even before
                // SaveConnection runs.
                _params.Host = HostTextBox.Text;
                _params.Port = PortUpDown.Value.Value;
                _params.ClientID = ClientIdUpDown.Value.Value;
                
                var owner = (ConnectionsWindow)Owner;

                owner.SaveConnection(_params, _isConnect);
            }
            Close();
        }
    }
}
