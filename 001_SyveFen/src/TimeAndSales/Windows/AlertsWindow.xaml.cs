/*
 * Shows incoming alerts in a list, newest first, and can play a sound for each one. AddAlert can
 * be called from any thread. It plays the sound directly, then queues the list insertion on the
 * window's dispatcher, because PrintsCollection feeds the bound list view and has to be changed on
 * the UI thread. Closing the window only hides it, so the same instance and its alerts last for
 * the whole session. GetWindowSettings takes a snapshot of where the window is, its size and its
 * topmost state.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyveFen.Alerts;
using OBVENO.Common.Logging;

namespace TimeAndSales.Windows
{
    public sealed partial class AlertsWindow : Window
    {
        /// <summary>
        /// Backing list for PrintsCollection. It is changed only from dispatcher callbacks: the
        /// insert in AddAlert and ClearPrints.
        /// </summary>
        private readonly ObservableCollection<AlertItem> prints = new ObservableCollection<AlertItem>();

        public AlertsWindow()
        {
            InitializeComponent();
        }

        public ObservableCollection<AlertItem> PrintsCollection
        {
            get
            {
                return prints;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            Hide();
            // Cancelling the close keeps the window and its dispatcher alive, so later AddAlert
            // calls still work once it has been hidden.
            e.Cancel = true;
        }

        private void ClearMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Clearing is queued instead of run at once, so any insertions AddAlert has already
            // queued happen first.
            Dispatcher.BeginInvoke(new Action(ClearPrints));
        }

        public void AddAlert(Alert alert)
        {
            lock (this)
            {
                // A sound is tried only when SoundPath is not empty. Any error it raises is only
                // logged, and the alert is still added below.
                if (alert.SoundPath != string.Empty)
                    try
                    {
                        var player = new System.Media.SoundPlayer();
                        // One table string is removed from SoundPath and then appended again, so
                        // it ends the location exactly once, whether or not the caller included
                        // it.
                        player.SoundLocation = StringTable.aba(-1745239310) + alert.SoundPath.Replace(StringTable.aba(-1745239420), string.Empty) + StringTable.aba(-1745239420);
                        // SoundPlayer.Play loads and plays without blocking, so AddAlert does not
                        // wait for the sound to finish.
                        player.Play();
                    }
                    catch (Exception exception)
                    {
                        LoggerHelper.LogDebug(this, exception.Message);
                    }

                // The lock covers only queueing the work; the insertion itself runs later on the
                // UI thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Inserting at index 0 keeps the newest alert at the top. Time is
                        // formatted with a table format string.
                        prints.Insert(0, new AlertItem
                        {
                            BG = new SolidColorBrush(alert.BackGround),
                            color = new SolidColorBrush(alert.ForeGround),
                            Instrument = alert.Instrument,
                            Message = alert.Message,
                            Time = alert.Time.ToString(StringTable.aba(-1745239327))
                        });
                    }
                    catch
                    {
                    }
                }));
            }
        }

        private void AlertsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns a separate object, so moving the window afterwards does not change a snapshot
        /// already taken.
        /// </summary>
        public AlertWindowSettings GetWindowSettings()
        {
            return new AlertWindowSettings
            {
                Left = Left,
                Top = Top,
                Width = Width,
                Height = Height,
                TopMost = Topmost
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Icon = MainWindow.LoadIconFrame();
        }

        /// <summary>
        /// Keeps the menu check mark in step with the Topmost flag on each toggle.
        /// </summary>
        private void TopMostMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (Topmost)
            {
                Topmost = false;
                topMostMenuItem.IsChecked = false;
                return;
            }

            Topmost = true;
            topMostMenuItem.IsChecked = true;
        }

        private void ClearPrints()
        {
            prints.Clear();
        }
    }
}
