/*
 * Collects alerts into a list shown newest first, plays an optional sound file for each and can
 * forward its text to the main window's log. Two static flags, sound and print, are flipped by
 * menu items. They are stored in the session data cache under "AlertsMessage" and "Notifications"
 * and read back when the window loads. Closing only hides the window, so later alerts still reach
 * the same list. ShowAlert queues every list change through the dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Media;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyveFen.Alerts;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.View;
using Microsoft.Win32;
using MessageBox = OBVENO.View.WPFMessageBox.MessageDialog;

namespace ChartWindows
{
    /// <summary>
    /// Логика взаимодействия для AlertAppearance.xaml
    /// </summary>
    [Guid("106156AE-A531-48AF-9CAD-6EDA45C0FF98")]
    public sealed partial class AlertWindow : StyledWindow
    {
        /// <summary>
        /// Static, so all instances share it. Besides muting, it decides whether alerts from
        /// layouts other than the current one are shown at all.
        /// </summary>
        public static bool SoundEnabled = true;
        public static bool PrintEnabled = false;
        private readonly ObservableCollection<AlertData> printsCollection = new ObservableCollection<AlertData>();

        public ObservableCollection<AlertData> PrintsCollection => printsCollection;

        /// <summary>
        /// Cancelling the close and hiding keeps this instance and its collected alerts alive for
        /// the next ShowAlert.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        private void ClearMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)delegate ()
            {
                printsCollection.Clear();
            });
        }

        private void TopmostMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (Topmost)
            {
                Topmost = false;
                this.TopmostMenuItem.IsChecked = false;
                return;
            }
            Topmost = true;
            this.TopmostMenuItem.IsChecked = true;
        }

        public void ShowAlert(SyveFen.Alerts.Alert alert)
        {
            // With sound off, an alert from another layout is dropped before logging or listing.
            // With sound on, alerts from every layout pass.
            if (!SoundEnabled && alert.Layout != MainWindow.CurrentLayout)
                return;

            if (PrintEnabled)
                MainWindow.LogToView(alert.Instrument, alert.Message, false);

            // The lock covers starting the sound and queueing the insert. It is released before
            // the dispatcher runs the queued delegate.
            lock (this)
            {
                if (SoundEnabled && alert.SoundPath != "")
                {
                    try
                    {
                        // Any ".\" in the stored path is removed and one is put in front, so both
                        // "a.wav" and ".\a.wav" become ".\a.wav", relative to the working
                        // directory.
                        var player = new SoundPlayer {SoundLocation = @".\" + alert.SoundPath.Replace(@".\", "") + @""};
                        player.Play();
                    }
                    catch (Exception ex)
                    {
                        // A sound that fails is only logged, and the alert is still listed.
                        LoggerHelper.LogDebug(this, ex.Message);
                    }
                }

                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    var data = new AlertData();
                    data.BG = new SolidColorBrush(alert.BackGround);
                    data.color = new SolidColorBrush(alert.ForeGround);
                    data.Instrument = alert.Instrument;
                    data.Message = alert.Message;
                    // The hour is on a 24-hour clock, and the fraction has four digits. For
                    // example, 14:05:09.1234 shows as 14:05:09:1234.
                    data.Time = alert.Time.ToString("HH:mm:ss:ffff");
                    // Inserting at index 0 keeps the newest alert at the top.
                    printsCollection.Insert(0, data);
                });
            }
        }

        public AlertWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only position, size and topmost state are captured; the alert list is not.
        /// </summary>
        public AlertWindowSettings GetWindowSettings()
        {
            var settings = new AlertWindowSettings();
            settings.Left = Left;
            settings.Top = Top;
            settings.Width = Width;
            settings.Height = Height;
            settings.TopMost = Topmost;
            return settings;
        }

        private void SoundMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SoundEnabled = !SoundEnabled;
            SoundMenuItem.IsChecked = SoundEnabled;
            // bool.ToString stores "True" or "False", which Convert.ToBoolean reads back at load.
            AppSession.GetDataCache().SetValue("AlertsMessage", SoundEnabled.ToString(), false);
            AppSession.GetDataCache().Wait();
        }

        private void AlertWindow_Loaded(object sender, EventArgs e)
        {
            var soundValue = AppSession.GetDataCache().GetValue("AlertsMessage");
            // A missing key leaves the static default in place: sound on and print off.
            if (soundValue != null) SoundEnabled = Convert.ToBoolean(soundValue);
            SoundMenuItem.IsChecked = SoundEnabled;

            var printValue = AppSession.GetDataCache().GetValue("Notifications");
            if (printValue != null) PrintEnabled = Convert.ToBoolean(printValue);
            PrintMenuItem.IsChecked = PrintEnabled;
        }

        private void PrintMenuItem_Click(object sender, RoutedEventArgs e)
        {
            PrintEnabled = !PrintEnabled;
            this.PrintMenuItem.IsChecked = PrintEnabled;
            AppSession.GetDataCache().SetValue("Notifications", PrintEnabled.ToString(), false);
            AppSession.GetDataCache().Wait();
        }
    }
}
