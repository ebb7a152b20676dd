/*
 * Fills a WPF info window with license and version details read from AppState and SettingsStorage,
 * and places it at the cursor. The constructor sets the license time, the license type text and
 * the expiry date. The Loaded handler adds the root folder name, the version and the icon.
 * Clicking the link opens the configured website.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using SyveFen.Properties;

using ChartWindows;
namespace TimeAndSales.Windows
{
    public sealed partial class LicenseInfoWindow : Window
    {
        public LicenseInfoWindow()
        {
            this.InitializeComponent();
            // Puts the window's top-left corner at the stored cursor position.
            OBVENO.View.POINT point = SettingsStorage.GetCursorPosition();
            base.Top = (double)point.Y;
            base.Left = (double)point.X;
            // Format "t" with the invariant culture gives a short 24-hour time such as 14:05.
            this.VersionLabel.Content = AppState.LicenseTime.ToString("t", CultureInfo.InvariantCulture);
            if (AppState.CurrentLicense == LicenseType.Subscription)
            {
                this.LicenseLabel.Content = "Subscription";
                if (AppState.IsTrial)
                {
                    this.LicenseLabel.Content = this.LicenseLabel.Content + " (trial)";
                }
            }
            // Only Subscription and Demo set this label, so any other license type leaves the
            // label's XAML content in place.
            if (AppState.CurrentLicense == LicenseType.Demo)
            {
                this.LicenseLabel.Content = "Demo";
                if (AppState.IsTrial)
                {
                    this.LicenseLabel.Content = this.LicenseLabel.Content + " (trial)";
                }
            }
            this.WebsiteLink.Text = AppState.ExpiryDate.ToString("d");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.NameText.Text = System.IO.Path.GetFileName(SettingsStorage.RootFolder);
            this.ExpiryLabel.Content = string.Format("Version: {0}", AppState.AppFolders.Version);
            base.Icon = MainWindow.LoadIconFrame();
        }

        private void WebsiteLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(AppState.AppFolders.WebsiteUrl);
        }
    }
}
