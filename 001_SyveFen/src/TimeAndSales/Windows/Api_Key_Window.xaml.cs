/*
 * Lets the user pick a named layout from MainWindow.Layouts and applies it through the IChartHost
 * passed to the constructor. The constructor fills the list and selects the current layout. OK
 * applies the selection only when it differs from the host's current layout, then closes.
 */
using OBVENO.Indicators;
using System.Windows;
using SyveFen.Properties;

using ChartWindows;
namespace TimeAndSales.Windows
{
    public sealed partial class LayoutSelectWindow : Window
    {
        private IChartHost host;

        public LayoutSelectWindow(IChartHost chartHost)
        {
            this.host = chartHost;
            this.InitializeComponent();
            OBVENO.View.POINT point = SettingsStorage.GetCursorPosition();
            base.Top = (double)point.y;
            base.Left = (double)point.x;
            base.Icon = MainWindow.LoadIconFrame();
            try
            {
                foreach (string text in MainWindow.Layouts)
                {
                    this.ItemsListBox.Items.Add(text);
                }
                // With no stored layouts the list would be empty, so the host's current layout
                // name is added to give the user something to select.
                if (MainWindow.Layouts.Count == 0)
                {
                    this.ItemsListBox.Items.Add(this.host.GetLayoutName());
                }
                // Selecting by string works because the list items are plain strings.
                this.ItemsListBox.SelectedItem = this.host.GetLayoutName();
            }
            catch
            {
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.host.GetLayoutName() != this.ItemsListBox.SelectedItem.ToString())
                {
                    this.host.ApplyLayout(this.ItemsListBox.SelectedItem.ToString());
                }
                base.Close();
            }
            catch
            {
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
