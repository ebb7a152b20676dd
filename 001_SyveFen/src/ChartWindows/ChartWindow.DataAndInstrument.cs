/*
 * Connects a chart window to its price data and its instrument, and handles the menus, settings
 * and trading state built on them. InitializeData picks one of two paths. With no live source, it
 * loads through the instrument and a MarketEventHub. With a live source, it turns the loaded bars
 * into candles counted in ticks. UpdateInstrument swaps the instrument, moves the depth and
 * security handlers to it, resets the view and passes the change to the linked windows. Calls from
 * other threads reach the UI through Dispatcher.GuiAsync, each with a small helper object that
 * carries the arguments and the Owner.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.View;
using SyveFen;
using SyveFen.Chartingg;
using SyveFen.Properties;

namespace ChartWindows
{
    public sealed partial class ChartWindow : StyledWindow, ILayoutItem, ILoggerSource, IInstrumentObserver, IChartWindow, INotifyPropertyChanged
    {
        private void InitializeData()
        {
            Action onReady = null;
            LoadContext context;
            Action loadInstrument = null;
            chartLoader = new ChangeNotifier();
            try
            {
                if (!Chart.Data.HasLiveSource())
                {
                    // Unsubscribe from the old hub before a new one replaces it. Without this, a
                    // second call would leave the old hub still firing OnCandlesLoaded and
                    // OnBarTimeChanged.
                    if (eventSource != null)
                    {
                        eventSource.UnsubscribeCandlesUpdated(new CandleListHandler(OnCandlesLoaded));
                        eventSource.UnsubscribeBarTimeChanged(new TimeIndexHandler(OnBarTimeChanged));
                    }
                    eventSource = new MarketEventHub(Chart.Data.Instrument);
                    eventSource.SubscribeCandlesUpdated(new CandleListHandler(OnCandlesLoaded));
                    eventSource.SubscribeBarTimeChanged(new TimeIndexHandler(OnBarTimeChanged));
                }
                else
                {
                    // The handler receives a tuple of serialized bars and the last update time. It
                    // measures the price range of the bars, lets the live source pick a tick size
                    // for that range, and copies the tick size and price format into the
                    // parameters. It then turns each bar into a candle counted in whole ticks and
                    // passes the list to OnCandlesLoaded. Any exception is swallowed, so a
                    // malformed payload loads nothing.
                    chartLoader.AddHandler(new ObjectIndexHandler((data, index) =>
                    {
                        Action updateCaption = null;
                        try
                        {
                            var loaded = (Tuple<List<SerializedBar>, DateTime>)data;
                            List<SerializedBar> bars = loaded.Item1;
                            DateTime lastTime = loaded.Item2;
                            // Zero marks low and high as not yet set, so the first bar seeds both.
                            // For example, highs 105 and 110 with lows 98 and 101 give a high of
                            // 110, a low of 98 and a range of 12.
                            double low = 0d;
                            double high = 0d;
                            foreach (SerializedBar bar in bars)
                            {
                                if (bar.High > high || high == 0d)
                                {
                                    high = bar.High;
                                }
                                if (bar.Low < low || low == 0d)
                                {
                                    low = bar.Low;
                                }
                            }
                            double range = high - low;
                            // The tick size has to be updated before minPriceStep is read below,
                            // because the candle conversion divides by that step.
                            Chart.Data.LiveSource.ChangeTickSize(range);
                            Chart.Parameters.minPriceStep = Chart.Data.LiveSource.TickSize;
                            Chart.Parameters.fontName = Chart.Data.LiveSource.PriceFormat;
                            if (updateCaption == null)
                            {
                                updateCaption = new Action(UpdateCaption);
                            }
                            // BeginInvoke queues UpdateCaption on the UI thread without waiting,
                            // so this handler does not block on the window.
                            Dispatcher.BeginInvoke(updateCaption, new object[0]);
                            var candles = new List<Candle>();
                            foreach (SerializedBar bar in bars)
                            {
                                var candle = new Candle();
                                // Each price becomes a count of ticks, and Convert.ToInt32 rounds
                                // to the nearest integer. For example, a close of 101.25 with a
                                // step of 0.25 becomes 405.
                                candle.Close = Convert.ToInt32(bar.Close / Chart.Parameters.minPriceStep);
                                candle.Open = Convert.ToInt32(bar.Open / Chart.Parameters.minPriceStep);
                                candle.High = Convert.ToInt32(bar.High / Chart.Parameters.minPriceStep);
                                candle.Low = Convert.ToInt32(bar.Low / Chart.Parameters.minPriceStep);
                                candle.BeginTime = bar.Time;
                                // A candle spans one chart period from its start time, with the
                                // period taken in minutes.
                                candle.LastTime = bar.Time.AddMinutes((double)Chart.Parameters.GetPeriodValue());
                                candles.Add(candle);
                            }
                            if (candles.Count != 0)
                            {
                                // The newest candle may still be forming, so it ends at the time
                                // given with the data instead of at a full period.
                                candles[candles.Count - 1].LastTime = lastTime;
                            }
                            OnCandlesLoaded(candles, 0);
                            Chart.Parameters.fontFamily = string.Empty;
                        }
                        catch
                        {
                        }
                    }));
                }
            }
            catch
            {
            }
            try
            {
                context = new LoadContext();
                context.Owner = this;
                // With a live source, the tick size and format are already known, so the chart
                // loads at once and the instrument path is skipped.
                if (Chart.Data.HasLiveSource())
                {
                    Chart.Parameters.fontName = Chart.Data.LiveSource.PriceFormat;
                    Chart.Parameters.minPriceStep = Chart.Data.LiveSource.TickSize;
                    LoadChart(true, null);
                    return;
                }
                if (loadInstrument == null)
                {
                    // This callback copies the instrument's format and tick size into the
                    // parameters before it loads the chart. It is shared by the path where the
                    // instrument is already loaded and the path where it finishes loading later.
                    loadInstrument = () =>
                    {
                        Chart.Parameters.fontName = Chart.Data.Instrument.PriceFormat;
                        Chart.Parameters.minPriceStep = Chart.Data.Instrument.TickSize;
                        if (!Chart.Data.IsHistoryOnly)
                        {
                            // Year 1 is the year of default(DateTime), so a tick time that was
                            // never set does not overwrite lastUpdate.
                            if (Chart.Data.Instrument.LastTickTime.Year != 1)
                            {
                                Chart.Parameters.lastUpdate = Chart.Data.Instrument.LastTickTime;
                            }
                        }
                        LoadChart(true, null);
                    };
                }
                context.Callback = loadInstrument;
                if (Chart.Data.Instrument.IsLoaded)
                {
                    context.Callback.Invoke();
                }
                else
                {
                    Instrument2 instrument = Chart.Data.Instrument;
                    if (onReady == null)
                    {
                        // If the instrument is still loading, the load is put off until
                        // GetDataFinished fires. The context then runs the same callback through
                        // InvokeOnHandle.
                        onReady = new Action(context.InvokeOnHandle);
                    }
                    instrument.GetDataFinished += onReady;
                    AppSession.GetSoundPlayer().SubscribeInstrument(Chart.Data.Instrument.InstrumentId);
                }
            }
            catch
            {
            }
        }

        public void RefreshPanels(int maximum, bool shouldSnap)
        {
            // The maximum and the snap flag are copied into a helper object, so the scroll bar
            // update queued for the UI thread uses the values from this call.
            var update = new PanelStateUpdate();
            update.Maximum = maximum;
            update.ShouldSnap = shouldSnap;
            update.Owner = this;
            Dispatcher.GuiAsync(new Action(update.UpdateScrollBar));
        }

        public void ShowContextMenu(int x, int y)
        {
            try
            {
                if (!IsMenuEnabled)
                {
                    return;
                }
                // topMargin is a price in ticks, and multiplying by the step turns it back into a
                // price. For example, 405 ticks times 0.25 gives 101.25.
                decimal price = (decimal)Chart.Parameters.topMargin * (decimal)(double)Chart.Parameters.minPriceStep;
                int lastClose = Chart.Data.LastClose;
                // Whether the cursor price is above or below the last close decides which order
                // text and arrow each of the two items shows. Tag keeps the decimal price for
                // whoever handles the click.
                if (Chart.Parameters.topMargin > lastClose)
                {
                    buyOrderItem.Text = string.Format(ResourceStrings.LookupString(-1879442287), price);
                    buyOrderItem.Tag = price;
                    buyOrderItem.Image = SyveFen.Properties.Resources.ArrowUp();
                    licenseMenu.Text = string.Format(ResourceStrings.LookupString(-1879442295), price);
                    licenseMenu.Tag = price;
                    licenseMenu.Image = SyveFen.Properties.Resources.ArrowDown();
                }
                else
                {
                    buyOrderItem.Text = string.Format(ResourceStrings.LookupString(-1879442333), price);
                    buyOrderItem.Tag = price;
                    buyOrderItem.Image = SyveFen.Properties.Resources.ArrowDown();
                    licenseMenu.Text = string.Format(ResourceStrings.LookupString(-1879442340), price);
                    licenseMenu.Tag = price;
                    licenseMenu.Image = SyveFen.Properties.Resources.ArrowUp();
                }
                // isDragging is true while the panels are hidden, so the item then offers to show
                // them again. TogglePanels flips this flag, and GetWindowSettings saves it as
                // PanelsIsHidden.
                if (isDragging)
                {
                    addIndicatorMenu.Text = SyveFen.Properties.Resources.ShowPanelsText();
                    addIndicatorMenu.Image = SyveFen.Properties.Resources.ShowPanelsImage();
                }
                else
                {
                    addIndicatorMenu.Text = SyveFen.Properties.Resources.HidePanelsText();
                    addIndicatorMenu.Image = SyveFen.Properties.Resources.HidePanelsImage();
                }
                chartContextMenu.Show(chartRefresher, x, y);
            }
            catch
            {
            }
        }

        private void TogglePanels(object sender, EventArgs args)
        {
            try
            {
                isDragging = !isDragging;
                UpdateScrollBarVisibility();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The value goes onto the UI thread through a relay object that SetScrollValue reads from.
        /// </summary>
        public void ChangeMode(int value)
        {
            var relay = new ModeChangeRelay();
            relay.Value = value;
            relay.Owner = this;
            Dispatcher.GuiAsync(new Action(relay.SetScrollValue));
        }

        public void OnDataUpdated()
        {
        }

        public void OnBarsUpdated()
        {
        }

        public ChartWindowSetting GetWindowSettings()
        {
            // The drawing objects are assigned to their panels before DrawingObjects is read into
            // the settings below.
            Chart.Data.AssignObjectPanels();
            ChartTemplate template = ResolveTemplate();
            string instrumentName = string.Empty;
            if (Chart.Data.Instrument != null)
            {
                instrumentName = Chart.Data.Instrument.Name;
            }
            // The Win32 placement is read now but saved only when the window is not minimized, as
            // checked further down.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            WINDOWPLACEMENT placement = default(WINDOWPLACEMENT);
            StyledWindow.GetWindowPlacement(handle, out placement);
            var settings = new ChartWindowSetting
            {
                ChartTraderIsEnabled = GetChartTraderEnabled(),
                SelectedAccount = accountBox.Text,
                Volume = Chart.TradingManager.Volume,
                TIF = fontComboBox.SelectedIndex,
                IsWPFSetting = true,
                IsContinious = Chart.Data.IsInitialized,
                PanelsIsHidden = isDragging,
                LayoutName = LayoutName,
                DrawingObjectses = Chart.Data.DrawingObjects,
                ChartWindowState = WindowState,
                ChartType = Chart.Parameters.chartPeriod,
                Left = Left,
                Top = Top,
                MinuteInterval = Chart.Parameters.timeFrame,
                RangePeriod = Chart.Parameters.rangePeriod,
                WindowWidth = Width,
                WindowHeight = Height,
                template = template,
                TickPeriod = Chart.Parameters.tickPeriod,
                Width = Chart.Parameters.candleCount,
                instrument = instrumentName,
                DaysToLoad = Chart.Parameters.timeFrameUnit,
                DeltaPeriod = Chart.Parameters.deltaPeriod,
                OrderFlowFilter = Chart.Parameters.orderFlowBars,
                CumulativeTradesFilter = Chart.Parameters.cumulativeFirst,
                MaxCumulativeTradesFilter = Chart.Parameters.cumulativeSecond,
                VolumePeriod = Chart.Parameters.volumePeriod,
                CustomMinutesInterval = Chart.Parameters.timeFrameMinutes,
                SecondsBarsPeriod = Chart.Parameters.secondsPeriod,
                ReversalBarsProveValue = Chart.Parameters.reversalSize,
                ReversalBarsValue = Chart.Parameters.reversalCount,
                OpenOffset = Chart.Parameters.rangeUsBars,
                TickTrend = Chart.Parameters.reversalBoxes,
                TickReversal = Chart.Parameters.reversalStep,
                Canvas = canvasHost.GetSettings()
            };
            // Only linked windows that are not disposed are saved. The same rule holds for the
            // spread tape and tape lists.
            foreach (TickClusterWindow window in openedWindows)
            {
                if (!window.IsDisposed)
                {
                    settings.LinkedTickClusters.Add(window.GetSettings());
                }
            }
            foreach (SpreadTapeWindow window in spreadTapeWindows)
            {
                if (!window.IsDisposed)
                {
                    settings.LinkedSpreadTapes.Add(window.GetWindowSettings());
                }
            }
            foreach (TapeWindow window in indicatorPanels)
            {
                if (!window.IsDisposed)
                {
                    settings.LinkedWindows.Add(window.Save());
                }
            }
            // Spread configuration exists only for a live source, so other charts leave
            // SpreadSettings as it is.
            if (Chart.Data.HasLiveSource())
            {
                settings.SpreadSettings = Chart.Data.LiveSource.Config;
            }
            if (WindowState != WindowState.Minimized)
            {
                var position = new WindowPlacementPosition();
                position.Placement = placement;
                settings.WindowPosition = position;
            }
            // A history-only chart saves its lastUpdate as the end date. Any other chart saves a
            // fixed constant date.
            settings.EndDate = Chart.Data.IsHistoryOnly ? Chart.Parameters.lastUpdate : new DateTime(2000, 1, 1);
            return settings;
        }

        public bool LinkedModeSelectorVisibility
        {
            get { return alertsMenu.Visibility == Visibility.Visible; }
            // Collapsed, unlike Hidden, takes the menu out of the layout, so it also gives up its
            // space.
            set { alertsMenu.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool OnTop
        {
            get { return Topmost; }
            set { Topmost = value; }
        }

        public string InstrumentLabel
        {
            get { return instrumentLabel; }
            set
            {
                instrumentLabel = value;
                // The property name passed to PropertyChanged comes from the resource string
                // table.
                OnPropertyChanged(ResourceStrings.LookupString(-1879442379));
            }
        }

        public void SetTooltip(string tooltip)
        {
            var update = new LabelUpdate();
            update.Tooltip = tooltip;
            update.Owner = this;
            Dispatcher.GuiAsync(new Action(update.UpdateTooltip));
        }

        public string TimeFrameLabel
        {
            get { return statusText; }
            set
            {
                statusText = value;
                OnPropertyChanged(ResourceStrings.LookupString(-1879442385));
            }
        }

        public string Caption
        {
            get { return caption; }
            set
            {
                // Setting the caption also sets the window Title and calls every handler
                // subscribed to captionHandler.
                caption = value;
                Title = value;
                captionHandler.SafeInvoke();
            }
        }

        public string LayoutName
        {
            // The layout name is stored in the chart parameters, not in a field of the window.
            get { return Chart.Parameters.instrumentTitle; }
            set { Chart.Parameters.instrumentTitle = value; }
        }

        public bool isDisposed
        {
            get { return IsDisposed; }
        }

        public int TopPosition
        {
            // The cast to int drops any fractional part of the WPF Top coordinate.
            get { return (int)Top; }
        }

        public int LeftPosition
        {
            get { return (int)Left; }
        }

        /// <summary>
        /// This adds the handler without a lock. It combines the handler with the delegate it read,
        /// then stores the result only if onApply has not changed since that read. If another
        /// thread changed it in between, the loop reads again and retries. Combining with null
        /// gives just the handler.
        /// </summary>
        public void AddRefreshHandler(Action handler)
        {
            Action current = onApply;
            Action expected;
            do
            {
                expected = current;
                Action combined = (Action)Delegate.Combine(expected, handler);
                current = Interlocked.CompareExchange(ref onApply, combined, expected);
            }
            while (current != expected);
        }

        /// <summary>
        /// Removal uses the same compare-and-retry loop. Delegate.Remove takes out the last
        /// matching entry, and it returns the list unchanged if the handler is not in it.
        /// </summary>
        public void RemoveRefreshHandler(Action handler)
        {
            Action current = onApply;
            Action expected;
            do
            {
                expected = current;
                Action remaining = (Action)Delegate.Remove(expected, handler);
                current = Interlocked.CompareExchange(ref onApply, remaining, expected);
            }
            while (current != expected);
        }

        /// <summary>
        /// The interface's panel position call opens the context menu at that point.
        /// </summary>
        void IChartWindow.SetPanelPosition(int x, int y)
        {
            ShowContextMenu(x, y);
        }

        /// <summary>
        /// Closing handlers are added to the same onApply list as refresh handlers.
        /// </summary>
        void IChartWindow.AddClosingHandler(Action handler)
        {
            AddRefreshHandler(handler);
        }

        void IChartWindow.Dispose()
        {
            OnDataUpdated();
        }

        void IChartWindow.SetPanelState(int maximum, bool shouldSnap)
        {
            RefreshPanels(maximum, shouldSnap);
        }

        void IChartWindow.Refresh()
        {
            OnBarsUpdated();
        }

        ChartWindowSetting IChartWindow.GetSettings()
        {
            return GetWindowSettings();
        }

        /// <summary>
        /// The main menu is visible only for cluster bars and is collapsed for every other bar
        /// type.
        /// </summary>
        private void UpdateBarsVisibility(BarsType barsType)
        {
            try
            {
                if (barsType == BarsType.Clusters)
                {
                    MainMenu.Visibility = Visibility.Visible;
                }
                else
                {
                    MainMenu.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
            }
        }

        public void UpdateInstrument(Instrument2 instrument, bool isContinuous)
        {
            try
            {
                // When trading is disabled and the same instrument is chosen again, nothing
                // changes.
                if (!AppSession.IsTradingEnabled() && instrument == Chart.Data.Instrument)
                {
                    return;
                }
                // The handlers are removed in their own try block, so a failure while detaching
                // from the old instrument does not stop the switch. Delegates with the same target
                // and method count as equal, so the new instances here still match the ones added
                // earlier.
                try
                {
                    Chart.Data.UnsubscribeInstrumentEvents();
                    Chart.Data.Instrument.RemoveDepthHandler(new DepthEventsHandler(OnMarketDepthChanged));
                    Chart.Data.Instrument.RemoveSecurityHandler(new Action<Instrument2, Security, IDataFeedConnector>(OnInstrumentUpdated));
                }
                catch
                {
                }
                // Both visible-range positions are set to -1 before the new instrument is
                // assigned.
                Chart.Data.VisibleRange.Secondpos = -1;
                Chart.Data.VisibleRange.Firspos = -1;
                Chart.Data.Instrument = instrument;
                Chart.Data.Instrument.AddDepthHandler(new DepthEventsHandler(OnMarketDepthChanged));
                Chart.Data.Instrument.AddSecurityHandler(new Action<Instrument2, Security, IDataFeedConnector>(OnInstrumentUpdated));
                Chart.Data.IsInitialized = isContinuous;
                if (Chart.Data.Instrument != null)
                {
                    if (!Chart.Data.Instrument.IsLoaded)
                    {
                        AppSession.GetSoundPlayer().SubscribeInstrument(Chart.Data.Instrument.InstrumentId);
                    }
                }
                OnDataUpdated();
                InitializeChartDrawing();
                // The data is marked as live again once drawing has been set up for the new
                // instrument.
                Chart.Data.IsHistoryOnly = false;
                // The trading setup is in its own try block, so a failure there still lets the
                // change reach the linked windows below.
                try
                {
                    UpdateTradingSecurity(Chart.Data.Instrument);
                    SetTradingEnabled(true);
                    Chart.TradingManager.UpdatePosition();
                }
                catch
                {
                }
                // Each linked tick cluster, spread tape and tape window gets the same instrument
                // and continuity flag.
                foreach (TickClusterWindow window in openedWindows)
                {
                    window.UpdateInstrument(instrument, isContinuous);
                }
                foreach (SpreadTapeWindow window in spreadTapeWindows)
                {
                    window.ChangeInstrument(instrument, isContinuous);
                }
                foreach (TapeWindow window in indicatorPanels)
                {
                    window.UpdateInstrument(instrument, isContinuous);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnInstrumentUpdated(Instrument2 instrument, Security security, IDataFeedConnector connector)
        {
            // The security is looked up only for the current instrument, and only while none is
            // set. The portfolio refresh is queued in either case.
            if (instrument == Chart.Data.Instrument && Chart.TradingManager.Security == null)
            {
                UpdateTradingSecurity(Chart.Data.Instrument);
            }
            SetTradingEnabled(false);
        }

        private void UpdateTradingSecurity(Instrument2 instrument)
        {
            // With a live source, the feed client must first register it. If registration fails,
            // trading is not set up. Without a live source, this step is skipped.
            bool canTrade = !Chart.Data.HasLiveSource() || AppSession.GetFeedClient().RegisterInstrument(Chart.Data.LiveSource);
            if (!canTrade)
            {
                return;
            }
            if (Chart.TradingManager.SelectedPortfolio == null)
            {
                return;
            }
            // A live source finds its security directly. Otherwise the security is found from the
            // instrument and the selected portfolio, which is why a missing portfolio returns
            // early above.
            Chart.TradingManager.Security = Chart.Data.HasLiveSource()
                ? AppSession.GetFeedClient().FindSecurityByInstrument(Chart.Data.LiveSource)
                : AppSession.GetFeedClient().FindSecurityForPortfolio(instrument, Chart.TradingManager.SelectedPortfolio);
            if (Chart.TradingManager.Security == null)
            {
                return;
            }
            // Trading events are subscribed before the position, trade list and order list are
            // refreshed.
            SubscribeTrading();
            Chart.TradingManager.UpdatePosition();
            Chart.TradingManager.UpdateMyTradesList();
            Chart.TradingManager.UpdateOrderList();
        }

        /// <summary>
        /// keepTypedText goes with the portfolio reload on the UI thread. UpdateInstrument passes
        /// true, and security updates pass false.
        /// </summary>
        private void SetTradingEnabled(bool keepTypedText)
        {
            var update = new ConnectionUpdate();
            update.KeepTypedText = keepTypedText;
            update.Owner = this;
            Dispatcher.GuiAsync(new Action(update.LoadPortfolios));
        }

        private void UpdatePositionDisplay(Position position)
        {
            var updater = new PositionPnlUpdater();
            updater.Position = position;
            updater.Owner = this;
            Dispatcher.GuiAsync(new Action(updater.UpdatePnlDisplay));
        }

        private void OnClusterTypeSelected(object sender, RoutedEventArgs args)
        {
            try
            {
                var item = (MenuItem)sender;
                // The menu item's name, with a fixed prefix removed, is parsed as the
                // visualization number. For example, the prefix followed by 2 selects
                // visualization value 2. A name that is not a number throws, and the catch ignores
                // the selection.
                int visualization = Convert.ToInt32(item.Name.Replace(ResourceStrings.LookupString(-1879446964), string.Empty));
                Chart.Parameters.clusterVisualization = (ClusterVisualizationType)visualization;
                // The chart is redrawn at once, as a coordinate change, so the new cluster style
                // appears.
                Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
            }
            catch
            {
            }
        }

        private void HideContentGrid(object sender, RoutedEventArgs args)
        {
            try
            {
                // Only the property panel is collapsed. It stays in the window and can be made
                // visible again.
                PropertyPanel.Visibility = Visibility.Collapsed;
            }
            catch
            {
            }
        }
    }
}
