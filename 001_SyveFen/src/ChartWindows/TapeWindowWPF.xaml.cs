/*
 * Hosts the tape window itself: the view model set as DataContext, feed connector handlers that
 * refresh the status panel, and a 100 ms dispatcher timer that fades items. Trade callbacks from
 * the instrument and the event hub are posted to the dispatcher before they touch the view model.
 * Saving and restoring go through the StyledWindow overrides. LoadSettings restores columns,
 * settings and layout, then finds the instrument and either schedules setup or marks the window to
 * close as soon as it loads. Closing stops the timer, removes the feed handlers and detaches the
 * instrument.
 */
namespace ChartWindows
{
    using Strings = SyveFen.Properties.Resources;
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.DataFeedsCore;
    using OBVENO.Types;
    using OBVENO.View;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    [Guid("1E8518C7-289B-465F-9743-82610735943E")]
    public sealed partial class TapeWindow : StyledWindow, ILayoutItem, IInstrumentObserver, ITapeWindow
    {
        /// <summary>
        /// Set by LoadSettings when the saved instrument cannot be found; TapeWindow_OnLoaded then
        /// closes the window instead of showing it.
        /// </summary>
        private bool _isClossing;
        /// <summary>
        /// Set only by LinkToChart; its CountOpenedWindows is decremented when this window closes.
        /// </summary>
        public ChartWindow linkedChart;
        /// <summary>
        /// Replaced by the Instrument setter for each new instrument; LoadHistory and the chart
        /// range handler read its TrackedIndex.
        /// </summary>
        private MarketEventHub _eventHub;
        private Instrument2 _instrument;
        private DispatcherTimer tickerTimer;
        private readonly TapeViewModel _viewmodel = new TapeViewModel();
        /// <summary>
        /// Extra width added in UpdateWidth on top of the columns and IbuySellWidth; 0x21 is 33.
        /// </summary>
        private const int gap = 0x21;
        /// <summary>
        /// True until LoadSettings restores a saved window; while true, setup loads the default
        /// settings file.
        /// </summary>
        public bool ApplyDefaultLayout = true;
        public TapeWindow()
        {
            this.InitializeComponent();
            base.DataContext = this._viewmodel;
            AppSession.GetFeedClient().AddConnectorAddedHandler(new Action<IDataFeedConnector>(this.TapeWindow_OnConnectorAdded));
            AppSession.GetFeedClient().AddConnectorRemovedHandler(new Action<IDataFeedConnector>(this.TapeWindow_OnConnectorRemoved));
            this.TitleLabel.Text = Strings.Reconnecting;
            // The timer fires on the UI thread every 100 ms for as long as the window is open and
            // is stopped in TapeWindow_OnClosing.
            this.tickerTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(100.0), DispatcherPriority.Normal, delegate (object s, EventArgs a) {
                this._viewmodel.FadeItems();
            }, base.Dispatcher);
            this.tickerTimer.Start();
        }

        private void FreezeToggle_OnChanged(object sender, RoutedEventArgs e)
        {
            // The button text and check state are taken from the view model after toggling, so the
            // button always reflects the view model's Freeze value.
            this._viewmodel.ToggleFreeze();
            this.FreezeToggle.Content = this._viewmodel.Freeze ? Strings.Unfreeze : Strings.Freeze;
            this.FreezeToggle.IsChecked = new bool?(this._viewmodel.Freeze);
        }

        /// <summary>
        /// Receives the hub's big-trades-updated lists and passes them to LoadTrades; the
        /// instrument's own big-trade lists go to AddTrades and single trades go to ReplaceTrade.
        /// </summary>
        public void AddOrUpdateItems(List<BigTrade> bigTrades, int index)
        {
            OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, delegate {
                this._viewmodel.LoadTrades(bigTrades);
            });
        }

        public void AddOrUpdateSingle(BigTrade bigTrade)
        {
            OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, delegate {
                this._viewmodel.ReplaceTrade(bigTrade);
            });
        }

        public void AddOrUpdateZenItems(List<BigTrade> bigTrades)
        {
            OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, delegate {
                this._viewmodel.AddTrades(bigTrades);
            });
        }

        private void TapeWindow_OnClosing(object sender, CancelEventArgs e)
        {
            this.tickerTimer.Stop();
            AppSession.GetFeedClient().RemoveConnectorAddedHandler(new Action<IDataFeedConnector>(this.TapeWindow_OnConnectorAdded));
            AppSession.GetFeedClient().RemoveConnectorRemovedHandler(new Action<IDataFeedConnector>(this.TapeWindow_OnConnectorRemoved));
            // Setting Instrument to null removes the trade and hub subscriptions, so the closed
            // window gets no more callbacks from them.
            this.Instrument = null;
            if (this.linkedChart != null)
            {
                this.linkedChart.CountOpenedWindows -= 1;
            }
        }

        private void TapeWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // A window whose instrument was not found in LoadSettings closes as soon as it loads.
            if (this._isClossing)
            {
                base.Close();
                return;
            }
            this.UpdateStatusPanelAsync();
            // Any change to the columns recomputes the window width.
            this.TapeList.ChangedColumns += new Action(this.UpdateWidth);
            this.UpdateVisibility();
        }

        private void TapeWindow_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing any mouse button in the window closes the volume popup.
            this.VolumePopup.IsOpen = false;
        }

        private void TapeItem_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A middle click on a row shows how many prints of each volume its trade contains.
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                SortedDictionary<int, int> dictionary;
                DependencyObject originalSource = (DependencyObject) e.OriginalSource;
                // Walks up the visual tree from the clicked element to its ListViewItem; a click
                // outside any row ends at null and does nothing.
                while ((originalSource != null) && !(originalSource is ListViewItem))
                {
                    originalSource = VisualTreeHelper.GetParent(originalSource);
                }
                if (originalSource != null)
                {
                    BigTradeViewModel viewModel = (BigTradeViewModel) this.TapeList.ItemContainerGenerator.ItemFromContainer(originalSource);
                    if (viewModel != null)
                    {
                        BigTrade bigTrade = viewModel.Parent;
                        if (bigTrade != null)
                        {
                            // Maps each print volume to how often it occurs, kept sorted by
                            // volume: prints of 100, 200 and 100 give the lines "2 x 100" and "1 x
                            // 200". Prints and ZenPrints are counted together, and num totals
                            // both.
                            dictionary = new SortedDictionary<int, int>();
                            int num = 0;
                            foreach (Tick tick in bigTrade.Prints)
                            {
                                if (!dictionary.ContainsKey(tick.Print.Volume))
                                {
                                    dictionary.Add(tick.Print.Volume, 1);
                                }
                                else
                                {
                                    dictionary[tick.Print.Volume] += 1;
                                }
                                num++;
                            }
                            foreach (ZenFireTick tick2 in bigTrade.ZenPrints)
                            {
                                if (!dictionary.ContainsKey(tick2.Volume))
                                {
                                    dictionary.Add(tick2.Volume, 1);
                                }
                                else
                                {
                                    dictionary[tick2.Volume] += 1;
                                }
                                num++;
                            }
                            string str = string.Empty;
                            foreach (KeyValuePair<int, int> pair in dictionary)
                            {
                                str = str + string.Format("{0} x {1}{2}", pair.Value, pair.Key, Environment.NewLine);
                            }
                            // The line break falls between the cumulative volume and the print
                            // count, for example "Summary: 400 from", then "3 Prints".
                            str = str + string.Format("Summary: {0} from {1}{2} Prints", bigTrade.CumulativeVol, Environment.NewLine, num);
                            this.VolumePopupText.Text = str;
                            this.VolumePopup.IsOpen = true;
                        }
                    }
                }
            }
        }

        private void TapeWindow_OnConnectorAdded(IDataFeedConnector obj)
        {
            this.UpdateStatusPanelAsync();
        }

        private void TapeWindow_OnConnectorRemoved(IDataFeedConnector obj)
        {
            this.UpdateStatusPanelAsync();
        }

        private void TapeSettings(object sender, RoutedEventArgs e)
        {
            // Filter and alert settings are passed as GetCopy copies, while ColorSettings is
            // passed as the view model's own object.
            new TapeSettingsWindow(this._viewmodel.ColorSettings, this._viewmodel.SmartFilterSettings.GetCopy(), this, this._viewmodel.AlertSettings.GetCopy()) { Owner = this }.ShowDialog();
        }

        private void CurrentTapeSettings(object sender, RoutedEventArgs e)
        {
            new TimeAndSales.Windows.InstrumentWindow(this) { Owner = this }.ShowDialog();
        }

        private void AlertsMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            new LayoutPickerWindow(this) { Owner = this }.ShowDialog();
        }

        private void CloneTape(object sender, RoutedEventArgs e)
        {
            // The clone gets this window's saved settings, is added to OpenWindows, and is offset
            // 20 pixels right and down from where it opens.
            StyledWindowSettings settings = base.Save();
            TapeWindow window = new TapeWindow();
            MainWindow.OpenWindows.Add(window);
            window.Load(settings);
            window.Show();
            window.Top += 20.0;
            window.Left += 20.0;
            this.UpdateVisibility();
        }

        private void UpdateStatusPanelAsync()
        {
            // BeginInvoke lets connector events update the panel on the UI thread.
            base.Dispatcher.BeginInvoke(new Action(this.UpdateStatusPanel), new object[0]);
        }

        private void UpdateStatusPanel()
        {
            try
            {
                this.StatusPanel.Visibility = Visibility.Collapsed;
                // The panel is shown only while the feed is ready and the instrument has not yet
                // loaded; if an exception is thrown, it is logged and the panel stays collapsed.
                if (AppSession.GetFeedClient().GetReadyFlag() && !this.Instrument.IsLoaded)
                {
                    this.StatusPanel.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                LoggerHelper.LogError(this, string.Empty, exception);
            }
        }

        private void UpdateWidth()
        {
            GridView view = (GridView) this.TapeList.View;
            GridViewColumnCollection columns = view.Columns;
            // Adds the column widths, ColorSettings.IbuySellWidth and gap; for example, columns of
            // 60, 80 and 100 with IbuySellWidth 10 give 250 + 33 = 283.
            this.Width = columns.Sum<GridViewColumn>(x => x.Width) + this._viewmodel.ColorSettings.IbuySellWidth + gap;
        }

        protected override IStyledWindowSettings SaveSettings()
        {
            // The instrument name and continuous flag are saved so that LoadSettings can find the
            // instrument again through MainWindow.FindInstrument.
            return new WPFTapeSettings { Columns = this.TapeList.Save(), Layout = this.LayoutName, AlertSettings = this._viewmodel.AlertSettings, ColorSettings = this._viewmodel.ColorSettings, CalculationSettings = this._viewmodel.SmartFilterSettings, InstrumentName = this.Instrument.Name, IsContinuous = this.Instrument.Continuous };
        }

        protected override void LoadSettings(IStyledWindowSettings settings)
        {
            WPFTapeSettings settings2 = (WPFTapeSettings) settings;
            // Clearing this keeps later setup from replacing the restored settings with the
            // default file.
            this.ApplyDefaultLayout = false;
            if (settings2.Columns != null)
            {
                this.TapeList.Load(settings2.Columns);
            }
            this._viewmodel.AlertSettings = settings2.AlertSettings;
            this._viewmodel.SmartFilterSettings = settings2.CalculationSettings;
            this._viewmodel.ColorSettings.SetSettings(settings2.ColorSettings);
            // A saved layout name missing from MainWindow.Layouts is added to it, so restoring
            // windows also rebuilds the list of layouts.
            if (!string.IsNullOrWhiteSpace(settings2.Layout))
            {
                this.LayoutName = settings2.Layout;
                if (!MainWindow.Layouts.Contains(this.LayoutName))
                {
                    MainWindow.Layouts.Add(this.LayoutName);
                }
            }
            Instrument2 instrument = MainWindow.FindInstrument(settings2.InstrumentName, settings2.IsContinuous);
            if (instrument == null)
            {
                this._isClossing = true;
            }
            else
            {
                this.Instrument = instrument;
                // For an instrument whose data has not loaded, setup waits for GetDataFinished;
                // otherwise it is scheduled at once, and in both cases it runs through
                // ScheduleInstrumentSetup.
                if (!instrument.IsLoaded)
                {
                    AppSession.GetSoundPlayer().SubscribeInstrument(instrument.InstrumentId);
                    instrument.GetDataFinished += new Action(this.ScheduleInstrumentSetup);
                }
                else
                {
                    this.ScheduleInstrumentSetup();
                }
            }
        }
    }
}
