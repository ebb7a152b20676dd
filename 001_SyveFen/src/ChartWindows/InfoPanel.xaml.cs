/*
 * Fills the About window's labels on construction: a version line from the session's refresh
 * interval, the assembly revision and the assembly file's write date, plus the account type and
 * the session's expiry date. Mouse handlers copy that line to the clipboard or open the vendor
 * site.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;
using System.IO;
using OBVENO.View;
using SyveFen;

namespace ChartWindows
{
    /// <summary>
    /// Interaction logic for InfoPanel.xaml
    /// </summary>
    public sealed partial class AboutWindow : StyledWindow
    {
        #region Constructors

        public AboutWindow()
        {
            InitializeComponent();

            var assembly = Assembly.GetExecutingAssembly();
            var version = assembly.GetName().Version.Revision;
            var timestamp = System.IO.File.GetLastWriteTime(assembly.Location);
            VersionLabel.Content = string.Format("version: {0}; build: {1}; date: {2}", AppSession.GetRefreshInterval().ToString(CultureInfo.InvariantCulture), version, timestamp.Date.ToShortDateString());

            // Other account types leave the label's XAML content unchanged; " [S]" marks
            // auto-connect.
            switch(AppSession.AccountType)
            {
                case AccountType.Live:
                    AccountTypeLabel.Content = "Live";
                    if (AppSession.IsAutoConnect()) AccountTypeLabel.Content += " [S]";
                    break;
                case AccountType.Demo:
                    AccountTypeLabel.Content = "Demo";
                    if (AppSession.IsAutoConnect()) AccountTypeLabel.Content += " [S]";
                    break;
            }

            // "D" is the current culture's long date pattern.
            WebsiteLink.Text = AppSession.GetExpiryDate().ToString("D");
        }

        #endregion //Constructors

        private void label_Loaded(object sender, RoutedEventArgs e)
        {
            StatusText.Text = "About";
            // The placeholders are swapped, so the year comes before the vendor name.
            CopyrightLabel.Content = string.Format("Copyright © {1} {0}", "Example Vendor", DateTime.Now.Year);
        }

        private void CopyToClipboard(object sender, MouseButtonEventArgs e)
        {
            // Copies the full string built in the constructor, build and date included.
            Clipboard.SetText(VersionLabel.Content.ToString());
            MainWindow.LogToView("Information", "Version copied to Clipboard.", false);
        }

        private void OnUrlClick(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }
    }

}
