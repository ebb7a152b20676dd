/*
 * Loads candle history into the chart and handles the window's trading, keyboard and mouse-wheel
 * controls, mostly by passing each action on to Chart.TradingManager or Chart.KeysWorker.
 * LoadChart disables the menu, picks a template, starts the data and sends one of three history
 * requests. For cumulative trades, the big-trade handler it attaches builds candles and passes
 * them to OnCandlesLoaded. OnCandlesLoaded fills Chart.Data, fits the price grid to the visible
 * candles, defers applying the template until the chart host has a handle, redraws, and re-enables
 * the menu. Flatten and reverse ask for confirmation first when the feed client is disconnected.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
namespace ChartWindows
{
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.DataFeedsCore;
    using OBVENO.Strategies;
    using OBVENO.Types;
    using OBVENO.View;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SyveFen;
    using SyveFen.Chartingg;
    using SyveFen.DrawingObjects;
    using SyveFen.TradingModule;

    public sealed partial class ChartWindow : OBVENO.View.StyledWindow, ILayoutItem, OBVENO.Common.Logging.ILoggerSource, IInstrumentObserver, IChartWindow, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        // Методы.
        private void OnAccountSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            try
            {
                // The portfolio must be assigned before the security lookup, because without a
                // live source the lookup uses SelectedPortfolio. Any failure in the chain is
                // logged and leaves the later refresh calls unrun.
                this.Chart.TradingManager.SelectedPortfolio = (OBVENO.DataFeedsCore.Portfolio)this.accountBox.SelectedItem;
                // With a live source, the security comes from that source alone. Otherwise it
                // comes from the instrument together with the chosen portfolio.
                this.Chart.TradingManager.Security = this.Chart.Data.HasLiveSource() ? AppSession.GetFeedClient().FindSecurityByInstrument(this.Chart.Data.LiveSource) : AppSession.GetFeedClient().FindSecurityForPortfolio(this.Chart.Data.Instrument, this.Chart.TradingManager.SelectedPortfolio);
                // The subscription is renewed before position, orders and fills are refreshed, so
                // the refreshed lists belong to the newly chosen account.
                this.SubscribeTrading();
                this.Chart.TradingManager.UpdatePosition();
                this.Chart.TradingManager.UpdateOrderList();
                this.Chart.TradingManager.UpdateMyTradesList();
            }
            catch (System.Exception ex)
            {
                OBVENO.Common.Logging.LoggerHelper.LogError((object)this, string.Empty, ex);
            }
        }

        private void OnTifSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            try
            {
                // If no item was added, AddedItems[0] throws and the empty catch leaves Tif
                // unchanged.
                System.Windows.Controls.ComboBoxItem item = (System.Windows.Controls.ComboBoxItem)args.AddedItems[0];
                // Only content equal to the looked-up string selects DAY. Any other item text,
                // including an unexpected one, selects GTC.
                this.Chart.TradingManager.Tif = (string)item.Content == ResourceStrings.LookupString(-1879442406) ? SyveFen.TradingModule.TIF.DAY : SyveFen.TradingModule.TIF.GTC;
            }
            catch
            {
            }
        }

        private void OnBuyMarketClick(object sender, System.Windows.RoutedEventArgs args)
        {
            OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879442432), new object[0]);
            // A market buy goes through OpenOrder with a zero decimal, no nullable value and an
            // empty string. Only the direction and order type carry meaning here.
            this.Chart.TradingManager.OpenOrder(OBVENO.DataFeedsCore.OrderDirections.Buy, OBVENO.DataFeedsCore.OrderTypes.Market, new decimal(0), default(System.Nullable<int>), string.Empty);
        }

        private void OnSellMarketClick(object sender, System.Windows.RoutedEventArgs args)
        {
            OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879441415), new object[0]);
            // Mirrors the market buy, with the direction set to Sell.
            this.Chart.TradingManager.OpenOrder(OBVENO.DataFeedsCore.OrderDirections.Sell, OBVENO.DataFeedsCore.OrderTypes.Market, new decimal(0), default(System.Nullable<int>), string.Empty);
        }

        private void OnBuyAskClick(object sender, System.Windows.RoutedEventArgs args)
        {
            this.Chart.TradingManager.BuyAsk();
        }

        private void OnSellAskClick(object sender, System.Windows.RoutedEventArgs args)
        {
            this.Chart.TradingManager.SellAsk();
        }

        private void OnBuyBidClick(object sender, System.Windows.RoutedEventArgs args)
        {
            this.Chart.TradingManager.BuyBid();
        }

        private void OnSellBidClick(object sender, System.Windows.RoutedEventArgs args)
        {
            this.Chart.TradingManager.SellBid();
        }

        private void OnCancelBidsClick(object sender, System.Windows.RoutedEventArgs args)
        {
            OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879441455), new object[0]);
            this.Chart.TradingManager.CancelBids();
        }

        private void OnCancelAsksClick(object sender, System.Windows.RoutedEventArgs args)
        {
            OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879441463), new object[0]);
            this.Chart.TradingManager.CancelAsks();
        }

        private void OnCancelAllClick(object sender, System.Windows.RoutedEventArgs args)
        {
            OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879441503), new object[0]);
            // CancelAll is called with true, while the bid-only and ask-only buttons use their own
            // calls.
            this.Chart.TradingManager.CancelAll(true);
        }

        private void OnReverseClick(object sender, System.Windows.RoutedEventArgs args)
        {
            // With no open position there is nothing to reverse, so the method returns before
            // anything is logged or any prompt is shown.
            if (this.Chart.TradingManager.CurrentPosition.Volume == 0)
            {
                return;
            }
            OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879441510), new object[0]);
            if (!AppSession.GetFeedClient().GetIsConnected())
            {
                // Without a feed connection, the user must confirm. No and Cancel are treated
                // alike: both log and abort.
                System.Windows.MessageBoxResult messageBoxResult = OBVENO.View.WPFMessageBox.WPFMessageBox.Show((System.Windows.Window)this, SyveFen.Properties.Resources.msm(), ResourceStrings.LookupString(-1879441539), System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation);
                if (messageBoxResult != System.Windows.MessageBoxResult.Yes)
                {
                    OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879441579), new object[0]);
                    return;
                }
            }
            // Reached only with a nonzero position, and when the feed is either connected or the
            // user chose Yes.
            this.Chart.TradingManager.Reverse();
        }

        private void OnFlattenClick(object sender, System.Windows.RoutedEventArgs args)
        {
            OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879441645), new object[0]);
            // Unlike reverse, flatten does not check the position first. It only confirms when the
            // feed client reports no connection.
            if (!AppSession.GetFeedClient().GetIsConnected())
            {
                System.Windows.MessageBoxResult messageBoxResult = OBVENO.View.WPFMessageBox.WPFMessageBox.Show((System.Windows.Window)this, SyveFen.Properties.Resources.msm(), ResourceStrings.LookupString(-1879441651), System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation);
                if (messageBoxResult != System.Windows.MessageBoxResult.Yes)
                {
                    OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879441579), new object[0]);
                    return;
                }
            }
            this.Chart.TradingManager.FlattenEverything();
        }

        private void OnChartTraderToggleClick(object sender, System.Windows.RoutedEventArgs args)
        {
            try
            {
                // The flag is flipped first and then read back, so the branch below follows the
                // new state.
                this.SetChartTraderEnabled(!this.GetChartTraderEnabled());
                if (this.GetChartTraderEnabled())
                {
                    this.ContentGrid.Visibility = System.Windows.Visibility.Visible;
                    if (this.Chart.Data.Instrument != null)
                    {
                        // Showing the trader adds one listener to the instrument and hiding it
                        // removes one, so repeated toggles keep the count balanced. With no
                        // instrument, only the visibility changes.
                        this.Chart.Data.Instrument.SetListenerCount(this.Chart.Data.Instrument.GetListenerCount() + 1);
                    }
                }
                else
                {
                    if (this.Chart.Data.Instrument != null)
                    {
                        Chart.Data.Instrument.SetListenerCount(this.Chart.Data.Instrument.GetListenerCount() - 1);
                    }
                    this.ContentGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch
            {
            }
        }

        private void OnOrderPlacerToggled(object sender, System.Windows.RoutedEventArgs args)
        {
            try
            {
                // IsChecked is a nullable bool. If it is null, .Value throws, the catch swallows
                // the exception, and OrderPlacer.IsActive keeps its old value.
                bool value = ((System.Windows.Controls.Primitives.ToggleButton)this.enableToggle).IsChecked.Value;
                this.Chart.TradingManager.OrderPlacer.IsActive = value;
                // The chart is redrawn at once so the order placer's visuals appear or vanish with
                // the toggle.
                this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
            }
            catch
            {
            }
        }

        private void OnIgnoredClick(object sender, System.Windows.RoutedEventArgs args)
        {
        }

        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
        {
            try
            {
                // Keys typed into input controls, or key events already recorded, stay out of
                // chart shortcuts. A routed event reuses one args object along its route, so the
                // Contains test catches the same event arriving again.
                if (sender is Xceed.Wpf.Toolkit.IntegerUpDown || sender is System.Windows.Controls.ComboBox || sender is Xceed.Wpf.Toolkit.WatermarkTextBox || sender is System.Windows.Controls.TabControl || this.pressedKeys.Contains(args))
                {
                    // The event is recorded, and then stale key-up entries for the same key are
                    // removed, so the list keeps the latest state for each key.
                    this.pressedKeys.Add(args);
                    this.pressedKeys.RemoveAll((System.Windows.Input.KeyEventArgs kf) => !kf.IsDown && (int)kf.Key == (int)args.Key);
                }
                else
                {
                    // Every other key goes to both the chart's key worker and settingsStore.
                    // Marking it handled stops WPF routing it on to other elements.
                    this.Chart.KeysWorker.KeyDownn(args);
                    this.settingsStore.OnKeyDown(args);
                    args.Handled = true;
                }
            }
            catch
            {
            }
        }

        private void OnPreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs args)
        {
            try
            {
                // Follows the same filter as key down, except that a TabControl sender is not
                // listed here.
                if (sender is Xceed.Wpf.Toolkit.IntegerUpDown || sender is System.Windows.Controls.ComboBox || sender is Xceed.Wpf.Toolkit.WatermarkTextBox || this.pressedKeys.Contains(args))
                {
                    this.pressedKeys.Add(args);
                    // On release, earlier key-down entries for this key are removed, which is the
                    // reverse of the filter in OnPreviewKeyDown.
                    this.pressedKeys.RemoveAll((System.Windows.Input.KeyEventArgs kf) => kf.IsDown && (int)kf.Key == (int)args.Key);
                }
                else
                {
                    // KeysWorker and settingsStore receive the release, so a chart key that was
                    // pressed gets its matching key-up.
                    this.Chart.KeysWorker.KeyUpp(args);
                    this.settingsStore.OnKeyUp(args);
                    args.Handled = true;
                }
            }
            catch
            {
            }
        }

        private void RegisterStrategy(OBVENO.Strategies.IStrategy strategy)
        {
            AppSession.GetFeedClient().AddStrategy(strategy);
        }

        private void OnShowStrategiesTabClick(object sender, System.Windows.RoutedEventArgs args)
        {
            try
            {
                // The property panel is toggled through its click handler with null arguments, and
                // then the tab at index 2 is selected.
                this.OnTogglePropertyPanelClick(null, null);
                this.mainTabControl.SelectedIndex = 2;
            }
            catch
            {
            }
        }

        private void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs args)
        {
            // Spin boxes, combo boxes and watermark text boxes keep the wheel for themselves.
            // Every other sender scrolls the chart, and the event is marked handled.
            if (sender is Xceed.Wpf.Toolkit.IntegerUpDown || sender is System.Windows.Controls.ComboBox || sender is Xceed.Wpf.Toolkit.WatermarkTextBox)
            {
            }
            else
            {
                this.Chart.KeysWorker.OnMouseWheell(args.Delta);
                args.Handled = true;
            }
        }

        private void OnRouteSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            // The as-cast yields null when the selected value is not a string, so Route is cleared
            // rather than an exception thrown.
            this.Chart.TradingManager.Route = this.timeframeComboBox.SelectedValue as string;
        }

        private void OnPnlModeClick(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            // PnLMode cycles through the values 0 to 3. For example, 3 becomes 4, which wraps to
            // 0. The display is refreshed at once with the current position.
            int num = (int)this.Chart.TradingManager.TradingSettings.PnLMode;
            num++;
            if (num > 3)
            {
                num = 0;
            }
            this.Chart.TradingManager.TradingSettings.PnLMode = (SyveFen.ChartTradingSettings.PnlType)num;
            this.UpdatePositionDisplay(this.Chart.TradingManager.CurrentPosition);
        }

        private void OnCandlesLoaded(System.Collections.Generic.List<SyveFen.Candle> candles, int index)
        {
            try
            {
                // Max levels are updated from every loaded candle before the history-only trimming
                // below, so trimmed candles still count toward them.
                foreach (SyveFen.Candle candle in candles)
                {
                    this.Chart.Data.UpdateMaxLevels(candle);
                }
                this.Chart.Data.Candles.Clear();
                if (this.Chart.Data.IsHistoryOnly)
                {
                    // For history-only charts, candles past the start point, as judged by
                    // IsCandleAfterStart, are dropped from the list in place.
                    candles.RemoveAll(this.IsCandleAfterStart);
                }
                // The candle creator is rebuilt before any candles are added, because both
                // branches below feed candles into it.
                this.Chart.Data.CreateCandleCreator();
                if (this.currentTemplate != null)
                {
                    // Template scaling is copied before minPriceStep is computed, because that
                    // step is the tick size multiplied by ChartScale. For example, a tick of 25 at
                    // scale 2 gives a step of 50.
                    this.Chart.Parameters.ScaleByLowerValue = this.currentTemplate.ScaleByLowerValue;
                    this.Chart.Parameters.ChartScale = this.currentTemplate.ChartScale;
                }
                if (!this.Chart.Data.HasLiveSource())
                {
                    this.Chart.Parameters.minPriceStep = this.Chart.Data.Instrument.TickSize * this.Chart.Parameters.ChartScale;
                    this.Chart.Data.CandleCreator.AddCandles(candles);
                    // Without a live source, Candles is replaced by the creator's RawCandles, so
                    // later updates from the creator show up in the chart's list.
                    this.Chart.Data.Candles = this.Chart.Data.CandleCreator.RawCandles;
                    // When live data is wanted, ticks after the last candle's time (if any) are
                    // replayed, so no gap is left between history and live, and instrument events
                    // subscribed, as LoadCandles does for a spread.
                    if (!this.Chart.Data.IsHistoryOnly)
                    {
                        if (candles.Count > 0)
                            this.Chart.Data.OnNewTicks(this.Chart.Data.Instrument.GetHistory(candles[candles.Count - 1].LastTime));
                        this.Chart.Data.SubscribeInstrumentEvents();
                    }
                }
                else
                {
                    // With a live source, the candle list is passed whole to LoadCandles.
                    this.Chart.Data.LoadCandles(candles);
                }
                // The add and remove handlers are attached only after the initial candles are in
                // place.
                this.Chart.Data.CandleCreator.AddCandleUpdatingHandler(new CandleHandler(this.Chart.Data.OnCandleAdded));
                this.Chart.Data.CandleCreator.AddCandleRemovingHandler(new CandleHandler(this.Chart.Data.OnCandleRemoved));
                if (this.Chart.Data.Candles.Count != 0)
                {
                    this.Chart.Data.LastClose = this.Chart.Data.Candles[this.Chart.Data.Candles.Count - 1].Close;
                    this.Chart.Data.LastPriceText = this.Chart.Data.FormatPrice((double)this.Chart.Data.LastClose);
                    // The last candle's close seeds the price label, and its index is stored in
                    // НомерПоследнейСвечки.
                    this.Chart.Parameters.НомерПоследнейСвечки = this.Chart.Data.Candles.Count - 1;
                    // The template is applied on the UI dispatcher, and only after the chart host
                    // has a window handle. It polls every 500 ms until it does, without
                    // blocking that thread while it waits.
                    OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, delegate
                    {
                        this.ApplyTemplateWhenHandleReady();
                    });
                    int num  = this.Chart.Data.GetPanelsHeight(this.Chart.Parameters.barsType);
                    // The plot area's height is the host height minus defaultLength and the panel
                    // heights, with a floor of 30. For example, 400 − 50 − 120 gives 230, while a
                    // negative result becomes 30.
                    this.Chart.Coordinates.plotArea = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), new System.Drawing.Size(this.chartRefresher.Width - this.Chart.Parameters.defaultOffset, System.Math.Max(this.chartRefresher.Height - this.Chart.Parameters.defaultLength - num, 30)));
                    this.Chart.Drawer.ChangeSize(this.chartRefresher.Width, this.chartRefresher.Height);
                    // Coordinates are recomputed from the new plot area before the row and column
                    // counts below are read.
                    this.Chart.UpdateCoordinates();
                    int num2  = this.Chart.Coordinates.GetVisibleRowCount();
                    int num3  = this.Chart.Coordinates.GetColumnIndexAt();
                    int num4  = 0;
                    int num5  = 0;
                    // The loop scans back from the newest candle over num3 columns, and stops at
                    // index 0 when fewer candles exist. For example, with 5 candles and 10
                    // columns, it reads indices 4 down to 0.
                    for (int i = this.Chart.Data.Candles.Count - 1; i > this.Chart.Data.Candles.Count - 1 - num3; i--)
                    {
                        if (i < 0)
                        {
                            break;
                        }
                        if (this.Chart.Data.Candles[i].High > num4)
                        {
                            num4 = this.Chart.Data.Candles[i].High;
                        }
                        // A low of 0 counts as not yet set, so the first candle always seeds num5.
                        if (this.Chart.Data.Candles[i].Low < num5 || num5 == 0)
                        {
                            num5 = this.Chart.Data.Candles[i].Low;
                        }
                    }
                    // gridStep acts as the lowest of the num2 visible rows. When the range fits,
                    // it is centred. For example, with high 1050, low 1000 and 100 rows, the slack
                    // is 25 and gridStep is 975.
                    if (num4 != 0 && num5 != 0 && num4 - num5 < num2)
                    {
                        int num6 = (num2 - num4 + num5) / 2;
                        this.Chart.Parameters.gridStep = num5 - num6;
                    }
                    else if (num4 != 0 && num4 - this.Chart.Data.LastClose < num2)
                    {
                        // If the range is too wide but the high is within num2 rows of the last
                        // close, the view is aligned so its top row is the high.
                        this.Chart.Parameters.gridStep = num4 - num2;
                    }
                    else if (num5 != 0 && this.Chart.Data.LastClose - num5 < num2)
                    {
                        // Otherwise, if the last close is within num2 rows above the low, the view
                        // starts at the low.
                        this.Chart.Parameters.gridStep = num5;
                    }
                    else
                    {
                        // As a fallback, the view is centred on the last close. For example, a
                        // close of 2000 with 100 rows gives 1950.
                        this.Chart.Parameters.gridStep = this.Chart.Data.LastClose - num2 / 2;
                    }
                }
                else
                {
                    this.Chart.Parameters.fontFamily = ResourceStrings.LookupString(-1879441701);
                }
                this.Chart.Parameters.showTimeAxis = true;
                this.Chart.TradingManager.UpdateMyTradesList();
                foreach (SyveFen.DrawingObjects.DrawingObject drawingObject in this.Chart.Data.DrawingObjects)
                {
                    // Drawing objects are recalculated against the new candles before the panels
                    // are refreshed and the chart is redrawn.
                    drawingObject.Recalculate(this.Chart);
                }
                this.RefreshPanels(this.Chart.Data.Candles.Count - 1, true);
                this.FocusInputBoxAsync();
                this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.CandlesCountChanged);
            }
            catch (System.Exception ex) {
                OBVENO.Common.Logging.LoggerHelper.LogError((object)this, ResourceStrings.LookupString(-1879441718), ex);
            }
            // This runs outside the try, so the menu disabled by LoadChart is re-enabled even when
            // loading fails.
            OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, new System.Action(this.EnableMenu));
        }

        private void ApplyTemplateWhenHandleReady()
        {
            // Until the chart host has a window handle, a one-shot 500 ms timer retries this
            // method. Each retry stops its own timer, so only one timer is pending at a time.
            if (!this.chartRefresher.IsHandleCreated)
            {
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = System.TimeSpan.FromMilliseconds(500);
                timer.Tick += delegate
                {
                    timer.Stop();
                    this.ApplyTemplateWhenHandleReady();
                };
                timer.Start();
                return;
            }
            if (this.currentTemplate != null)
            {
                this.ApplyTemplate(this.currentTemplate);
            }
            // This resets the showVolume flag that LoadChart set to true.
            this.showVolume = false;
        }

        private void OnBarTimeChanged(System.DateTime time, int index)
        {
            try
            {
                // DateTime's default value has year 1, so a default time clears the text instead
                // of formatting it.
                this.Chart.Parameters.fontFamily = time.Year != 1 ? string.Format(ResourceStrings.LookupString(-1879441773), (object)time.ToString(ResourceStrings.LookupString(-1879441779))) : string.Empty;
                this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
            } catch { }
        }

        public bool LoadChart(bool useDefaultTemplate, SyveFen.ChartTemplate template)
        {
            try
            {
                // The chart is redrawn first, so it refreshes even if loading stops at the
                // connection check.
                this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
                // If AppSession.GetSoundPlayer() reports no connection, an error box is shown and
                // false is returned before the menu is disabled.
                if(!AppSession.GetSoundPlayer().IsConnected()) {
                    OBVENO.View.WPFMessageBox.WPFMessageBox.Show(SyveFen.Properties.Resources.mwa(), SyveFen.Properties.Resources.mvz(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return false;
                }
                OBVENO.Common.Extensions.GuiAsync(this.Dispatcher, new System.Action(this.DisableMenu));
                if (!this.Chart.Data.HasLiveSource())
                {
                    // The hub exists only for charts without a live source. It is created before
                    // the requests below, because the cumulative-trades request reads its
                    // TrackedIndex.
                    this.secondarySeries = new MarketEventHub(this.Chart.Data.Instrument);
                    this.secondarySeries.SubscribeBarTimeChanged(new TimeIndexHandler(this.OnBarTimeChanged));
                    this.secondarySeries.SubscribeBigTradesUpdated(new BigTradeListHandler(
                        (System.Collections.Generic.List<OBVENO.Types.BigTrade> trades,
                         int tradeIndex )=> {
                        try {
                        System.Collections.Generic.List<SyveFen.Candle> list = new System.Collections.Generic.List<SyveFen.Candle>();
                        System.Collections.Generic.List<OBVENO.Types.BigTrade>.Enumerator enumerator_BigTrade = trades.GetEnumerator();
                        while (enumerator_BigTrade.MoveNext())
                        {
                            OBVENO.Types.BigTrade bigTrade = enumerator_BigTrade.Current;
                            OBVENO.DataFeedsCore.TradeDirection direction = bigTrade.Direction;
                            // A trade marked Between is resolved from the prior quotes. A first
                            // price at or below the previous bid counts as a sell, and one at or
                            // above the previous ask counts as a buy. For example, a first price
                            // of 100 with a bid of 100 is a sell. Otherwise it stays Between.
                            if (direction == OBVENO.DataFeedsCore.TradeDirection.Between)
                            {
                                if (bigTrade.PrevBid != null && bigTrade.FirstPrice <= bigTrade.PrevBid.Price)
                                {
                                    direction = OBVENO.DataFeedsCore.TradeDirection.Sell;
                                }
                                else if (bigTrade.PrevAsk != null && bigTrade.FirstPrice >= bigTrade.PrevAsk.Price)
                                {
                                    direction = OBVENO.DataFeedsCore.TradeDirection.Buy;
                                }
                            }
                            SyveFen.Candle candle = new SyveFen.Candle();
                            foreach (OBVENO.Types.Tick tick in bigTrade.Prints)
                            {
                                // Each print's Direction is overwritten in place, so the Tick
                                // objects in bigTrade.Prints keep the resolved direction.
                                tick.Direction = direction;
                                candle.CalculateTick(tick);
                            }
                            foreach (OBVENO.Types.ZenFireTick zenFireTick in bigTrade.ZenPrints)
                            {
                                // ZenPrints are wrapped as new Ticks carrying the same direction
                                // and fed into the same candle.
                                OBVENO.Types.Tick tick2 = new OBVENO.Types.Tick(zenFireTick, direction);
                                candle.CalculateTick(tick2);
                            }
                            // Candles whose Open is still 0 after all prints are dropped from the
                            // list.
                            if (candle.Open != 0)
                            {
                                list.Add(candle);
                            }
                        }
                        // The whole batch is loaded as one candle list, and the status text is
                        // then cleared. Any failure is swallowed inside the handler.
                        this.OnCandlesLoaded(list, 0);
                        this.Chart.Parameters.fontFamily = string.Empty;}catch{}
                    }));
                }

                if (this.Chart.Data.GetPriceInterval() == (OBVENO.Types.AllPriceInterval)8)
                {
                    // An interval of 8 is replaced by 4 before the data starts.
                    this.Chart.Data.UpdatePriceInterval((OBVENO.Types.AllPriceInterval)4);
                }
                // The time axis stays hidden while loading. OnCandlesLoaded turns it back on.
                this.Chart.Parameters.showTimeAxis = false;
                if (this.showGrid)
                {
                    this.showGrid = false;
                    // When showGrid is set, it is cleared and the window's ChartTemplate is used,
                    // or else one parsed from a resource string. Live data is not stopped in this
                    // branch.
                    this.currentTemplate = (this.ChartTemplate ?? this.ParseTemplate(ResourceStrings.LookupString(-1879441822)));
                }
                else
                {
                    this.Chart.Data.StopLiveData();
                    // In the usual case, live data is stopped first. The template is then
                    // resolved, or the caller's template is used.
                    this.currentTemplate = (useDefaultTemplate ? this.ResolveTemplate() : template);
                }
                this.showVolume = true;
                this.showGrid = false;
                this.Caption = this.Chart.Parameters.BuildInstrumentLabels(this.Chart.Data, this);
                this.Chart.Data.Candles.Clear();
                // The candle list is cleared before Start, so data from an earlier load cannot mix
                // with the new history.
                this.Chart.Data.Start();
                this.Chart.Parameters.fontFamily = SyveFen.Properties.Resources.ncw();
                if (this.Chart.Data.HasLiveSource())
                {
                    // Each date from the live source updates the status text and triggers a
                    // redraw.
                    this.Chart.Data.LiveSource.AddDateListener(delegate(System.DateTime time)
                    {
                        this.Chart.Parameters.fontFamily = ResourceStrings.LookupString(-1879457632) + time.ToString(ResourceStrings.LookupString(-1879457639), System.Globalization.CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879457674);
                        this.Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.CandlesCountChanged);
                    });
                    if (this.showCrosshair)
                    {
                        // This runs once: the flag is cleared and lastUpdate is taken from the
                        // live source's last trade time.
                        this.showCrosshair = false;
                        this.Chart.Parameters.lastUpdate = this.Chart.Data.LiveSource.LastTradeTime;
                        this.Chart.Parameters.timeFrameUnit = 3;
                    }
                    // Requests are sent by one of three paths: bars for a live source, a
                    // layout-based history request, or, for cumulative trades, a big-trade request
                    // whose results come back through the hub handler above.
                    AppSession.GetChartSettings().EnqueueBarsRequest(this.CreateHistoryRequest());
                }
                else if (this.Chart.Parameters.chartPeriod != SyveFen.ChartPeriod.CumulativeTrades)
                {
                    AppSession.GetSoundPlayer().QueueHistoryRequest(this.CreateChartLayout());
                }
                else
                {
                    // The window runs from timeFrameUnit days before lastUpdate up to lastUpdate.
                    // For example, with a unit of 3, it covers the three days ending at
                    // lastUpdate.
                    this.Chart.Data.Instrument.RequestBigTrades((this.Chart.Parameters.lastUpdate.AddDays((double)(-(double)this.Chart.Parameters.timeFrameUnit))), (this.Chart.Parameters.lastUpdate), this.secondarySeries.TrackedIndex, this.Chart.Parameters.cumulativeFirst, this.Chart.Parameters.cumulativeSecond);
                }
                // Returning true means only that the request was sent. Candles arrive later,
                // through the handlers.
                return true;
            } catch(Exception ex) {
                // Any exception is logged and reported as false. In that case the menu disabled
                // above is not re-enabled here.
                OBVENO.Common.Logging.LoggerHelper.LogError((object)this, ResourceStrings.LookupString(-1879441836), ex);
                return false;
            }
        }
    }
}
