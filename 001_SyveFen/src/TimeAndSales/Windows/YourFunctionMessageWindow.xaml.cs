/*
 * Startup dialog whose OK button shuts down the application and opens the rate page. The link
 * opens the rate menu instead. Both targets come from AppState.AppFolders and are passed to
 * Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using SyveFen;
using OBVENO.Common;
using OBVENO.Common.Logging;

using ChartWindows;
namespace TimeAndSales.Windows
{
    public sealed partial class StartupWindow : Window
    {
        public StartupWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shutdown returns without stopping this handler, so the window still closes and
                // the page is still opened afterwards.
                Application.Current.Shutdown();
                Close();
                Process.Start(AppState.AppFolders.RatePage);
            }
            catch (Exception ex)
            {
                // Any failure in these steps is logged at debug level and not shown to the user.
                this.LogDebug(ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Icon = MainWindow.LoadIconFrame();
        }

        private void WebsiteLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(AppState.AppFolders.RateMenu);
        }
    }
}
