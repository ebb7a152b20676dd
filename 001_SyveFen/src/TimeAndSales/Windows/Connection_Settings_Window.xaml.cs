/*
 * Confirms demo connection parameters and hands them to the owning ConnectionsWindow. With the
 * auto-demo flag set, OK saves a freshly created DemoParams instead of the one passed in. Cancel
 * closes without saving.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using SyveFen.Properties;

using ChartWindows;
namespace TimeAndSales.Windows
{
    public sealed partial class DemoParamsWindow : Window
    {
        private SyveFen.ConnectionWindows.DemoParams demoParams;

        private bool autoDemo = true;

        public DemoParamsWindow(SyveFen.ConnectionWindows.DemoParams demo, bool AutoDemo)
        {
            this.InitializeComponent();
            this.autoDemo = AutoDemo;
            this.demoParams = demo;
            base.Icon = MainWindow.LoadIconFrame();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Owner must be set to a ConnectionsWindow before the window is shown, or this cast
            // throws.
            ConnectionsWindow connectionsWindow = (ConnectionsWindow)base.Owner;
            connectionsWindow.SaveConnection(this.autoDemo ? new SyveFen.ConnectionWindows.DemoParams() : this.demoParams, this.autoDemo);
            base.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
