/*
 * Offers connection choices. Choosing the Ninja option passes new Ninja connection parameters to
 * the owning connections window and then closes.
 */
using System.Windows;
using SyveFen.ConnectionWindows;

namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for ConnectWindow.xaml
    /// </summary>
    public partial class ConnectWindow : Window
    {
        public ConnectWindow()
        {
            InitializeComponent();
            Icon = MainWindow.LoadIconFrame();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void NinjaConnect_Click(object sender, RoutedEventArgs e)
        {
            // The window must be opened with a ConnectionsWindow as its Owner, or this cast
            // throws.
            var connectionsWindow = (ConnectionsWindow)Owner;

            connectionsWindow.OnConnectionChanged(new NinjaConnectionParams(), true);

            Close();
        }
    }
}
