/*
 * Code-behind for a small about dialog. On load it sets the logo from a remote image, one handler
 * passes a web address to Process.Start, and the close button dismisses the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ChartWindows
{
    public sealed partial class AboutWindow2 : OBVENO.View.StyledWindow
    {
        public AboutWindow2()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri(@"https://garsavex.example/bsdonate.jpg");
            bi3.EndInit();

            // The logo is created with BitmapFrame.Create from the image's URI, which loads the
            // remote picture.
            AboutLogo.Source = BitmapFrame.Create(bi3.UriSource);
        }

        private void DonateGarsavex(object sender, RoutedEventArgs e)
        {
            Process.Start("https://garsavex.example/donate/");
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
