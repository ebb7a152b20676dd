/*
 * Loads and refreshes the data behind one chart and manages its indicator panels. Init stores the
 * instrument or spread, sets up the data handlers in InitializeDataSource, and then starts loading
 * through LoadInstrumentData. LoadInstrumentData either calls Reload directly or waits until the
 * instrument subscription ends. Reload picks a template, clears the candles and requests history,
 * starts the spread on a pool thread, or requests big trades; the results come back into
 * LoadCandles, either directly or through BuildCandlesFromBigTrades and the spread callback. Panel
 * edits lock the Panels list; panel "0" keeps its id, and the other panels carry numeric string
 * ids. BuildCaption and GetChartPeriod derive the caption text and the bar period from the
 * ChartType settings.
 */
using SyveFen.DrawingObjects;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common.Logging;
using OBVENO.Indicators;
using OBVENO.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace SyveFen.Chartingg.ChartControl
{
    public partial class ChartBox : PictureBox, INotifyPropertyChanged
    {
        /// <summary>
        /// First removes every panel that IsEmptyPanel reports as empty, and drops its id from the
        /// indicator's provider. Then it puts the indicator into panel "0", into a new bottom
        /// panel, or into an existing panel whose id matches indicator.Panel. It finishes with a
        /// redraw.
        /// </summary>
        private void AttachIndicator(Indicator indicator)
        {
            lock (Panels)
            {
                // ToList takes a snapshot because RemovePanel changes Panels during the loop.
                // RemovePanel locks Panels again, which works because a C# lock can be re-entered
                // by the same thread.
                foreach (IPanel panel in Panels.Where(IsEmptyPanel).ToList())
                {
                    RemovePanel(panel);
                    lock (indicator.DataProvider.Panels)
                    {
                        // The id "0" always stays in the provider's panel list.
                        if (panel.Id != "0" && indicator.DataProvider.Panels.Contains(panel.Id))
                            indicator.DataProvider.Panels.Remove(panel.Id);
                    }
                }
            }


            // Both branches build a new IndicatorPanel object. "0" gets a panel with id "0", and
            // NewPanelAtBottom gets the next free numeric id.
            if (indicator.Panel == "0" || indicator.Panel == IndicatorDataProvider.NewPanelAtBottom)
                    {
                        IPanel panel;
                        if (indicator.Panel == "0")
                        {
                            panel = new IndicatorPanel("0");
                        }
                        else
                        {
                            // Ids that Convert.ToInt32 cannot parse throw and are skipped by the
                            // empty catch. For example, ids "0", "1" and "3" give tmp = 3, so the
                            // new panel gets id "4".
                            var tmp = 0;
                            lock (Panels)
                            {
                                foreach (var bs in Panels)
                                {
                                    try
                                    {
                                        var val = Convert.ToInt32(bs.Id);
                                        if (val > tmp)
                                            tmp = val;
                                    }
                                    catch { }
                                }
                            }
                            tmp++;
                            panel = new IndicatorPanel();
                            panel.Id = tmp.ToString();
                        }
                        // indicator.Panel is overwritten with the real id, so the NewPanelAtBottom
                        // marker does not survive a later call.
                        if (!indicator.DataProvider.Panels.Contains(panel.Id))
                            indicator.DataProvider.Panels.Add(panel.Id);
                        indicator.Panel = panel.Id;
                        panel.AddIndicator(indicator);
                        AddPanel(panel);
                    }
            else
                    {
                        // When no panel has the id, the indicator is not attached anywhere, but
                        // the redraw below still runs.
                        var t = Panels.FirstOrDefault(e => e.Id == indicator.Panel);
                        if (t != null && !t.ContainsIndicator(indicator))
                            t.AddIndicator(indicator);
                    }
            DrawNow(false);
        }

        /// <summary>
        /// Renumbers every panel except "0" to 1..n, in order of the current id strings. For
        /// example, "1", "3" and "4" become "1", "2" and "3". A panel keeps its id when the id
        /// already matches.
        /// </summary>
        public void UpdatePanelsId()
        {
            lock (Panels)
            {
                var newpanels = Panels.Where(e => e.Id != "0").OrderBy(e => e.Id).ToList();
                var current = 0;
                foreach (var panel in newpanels)
                {
                    current = current + 1;
                    if (panel.Id != current.ToString())
                        panel.Id = current.ToString();
                }
            }
        }

        public void InsertPanel(IPanel panel)
        {
            lock (Panels)
            {
                // The new panel goes to the front of the list, not the end.
                Panels.Insert(0, panel);
            }

        }
        /// <summary>
        /// Delete, the id clean-up in the other panels and the removal of drawing objects all run
        /// even when the panel was not in the list. Drawing objects are matched by comparing
        /// PanelID as a string with the panel id.
        /// </summary>
        public void RemovePanel(IPanel panel)
        {
            lock (Panels)
            {
                if (Panels.Contains(panel))
                    Panels.Remove(panel);
                panel.Delete();
                foreach (var e in Panels)
                    e.RemovePanelId(panel.Id);
                DrawingObjects.RemoveAll(e => e.PanelID.ToString() == panel.Id);
            }

        }

        /// <summary>
        /// Follows the mouse from another chart (chartbox), so this method returns at once for the
        /// chart's own events. It acts only in Diagonal painting mode. All exceptions are
        /// swallowed.
        /// </summary>
        private void UpdateHoverState(Instrument instrument, SpreadInstrument spread, int Price, DateTime Time, ChartBox chartbox)
        {
            try
            {
                if (this == chartbox)
                    return;
                if (PaintingMode == PaintingMode.Diagonal)
                {
                    var needtodraw = false;
                    hoverChanged = true;
                    IsMouseLeave = false;
                    // The spread test needs a non-null spread, so two charts that both have no
                    // spread do not match on that test alone.
                    if (Instrument == instrument || (_spread == spread && spread != null))
                    {
                        // The incoming Price is divided by this chart's ChartScale; for example,
                        // Price 2000 with ChartScale 4 gives 500. A different instrument sets the
                        // price to 0 instead.
                        var price = Price / ChartScale;
                        if (ТекущаяЦенаНаКоторуюНаведенаМышь != price)
                            needtodraw = true;
                        ТекущаяЦенаНаКоторуюНаведенаМышь = price;
                    }
                    else
                    {
                        ТекущаяЦенаНаКоторуюНаведенаМышь = 0;
                    }


                    // The hovered column comes from the time, and only a change in price or column
                    // causes a repaint. LastMousePosition is refreshed from the bar and price
                    // either way.
                    int pos = GetPosByTime(Time);
                    if (pos != _номерСтолбцагдебыламышь)
                        needtodraw = true;
                    _номерСтолбцагдебыламышь = pos;

                    LastMousePosition = new Point(GetXByBar(_номерСтолбцагдебыламышь, false), GetYByPrice(ТекущаяЦенаНаКоторуюНаведенаМышь, false));
                    if (needtodraw)
                        DrawOnMouseMove();
                }
            }
            catch
            {

            }
        }

        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                // Passes the wheel delta straight to _keysWorker and ignores any exception it
                // throws.
                _keysWorker.OnMouseWheell(e.Delta);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Order matters here. The draw thread and the crosshair are set up first, with the current
        /// Format and Step. The old Instrument's tick and big-trade handlers are removed before
        /// Instrument is replaced. The data source is built only after Instrument is set, because
        /// it reads Instrument. Failures are logged at debug level, message only.
        /// </summary>
        public void Init(Instrument instrument, SpreadInstrument spread, IChart chart, bool isContinious)
        {
            try
            {
                chart.OnClosing += OnChartClosing;

                _isContinious = isContinious;
                // Spreads only set Instrument when they are not spreads (see the IsSpread check
                // below), so for a spread the previous Instrument value is left untouched.
                tickSource = new SpreadDataFeed();
                IsSpread = spread != null;
                _spread = spread;
                StartDrawThread();


                _pressedCrossHair = new PressedCrossHair(new TimeAndSalesSettings { fontName = Format, minPriceStep = Step });
                if (Instrument != null)
                {
                    Instrument.OnNewTick -= OnNewTicks;
                    Instrument.OnNewBigTrades -= OnNewBigTrades;
                    Instrument.OnUpdateBigTrade -= OnBigTradeUpdated;
                }

                _chartForm = chart;
                if (!IsSpread)
                    Instrument = instrument;
                InitializeDataSource();
                LoadInstrumentData();
                CountOpenedWindows = CountOpenedWindows;
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        private void OnChartClosing()
        {
            try
            {
                ShutdownChart();
            }
            catch
            {

            }
        }

        /// <summary>
        /// For an instrument, the handlers are removed from the previous feed before a new
        /// BigTradeSubscription replaces it. Without that, the old feed would keep calling
        /// LoadCandles and UpdateStateFromDate. For a spread, a callback is registered on
        /// tickSource instead.
        /// </summary>
        private void InitializeDataSource()
        {
            try
            {
                if (!IsSpread)
                {
                    if (instrumentFeed != null)
                    {
                        instrumentFeed.RemoveCandlesHandler(LoadCandles);
                        instrumentFeed.RemoveIntermediateHandler(UpdateStateFromDate);
                    }
                    instrumentFeed = new BigTradeSubscription(Instrument);
                    instrumentFeed.AddCandlesHandler(LoadCandles);
                    instrumentFeed.AddIntermediateHandler(UpdateStateFromDate);
                }
                else
                {
                    tickSource.OnSpreadCandles((e,
              g) =>
                    {
                        try
                        {
                            // The payload is cast to a tuple of serialized bars and the end time
                            // of the data. A payload of any other type throws, and the empty catch
                            // swallows it.
                            var trades = (Tuple<List<SerializedBar>, DateTime>)e;
                            var res = trades.Item1;
                            var end = trades.Item2;
                            // Zero means "not set yet" for both limits. For example, highs 105 and
                            // 110 with lows 100 and 98 give a spread range of 110 - 98 = 12, which
                            // is passed to UpdateTickSize.
                            var minprice = 0.0;
                            var maxprice = 0.0;
                            foreach (var val in res)
                            {
                                if (val.High > maxprice || maxprice == 0)
                                    maxprice = val.High;
                                if (val.Low < minprice || minprice == 0)
                                    minprice = val.Low;
                            }
                            var spr = maxprice - minprice;
                            _spread.UpdateTickSize(spr);
                            Step = _spread.TickSize;
                            Format = _spread.PriceFormat;
                            // The caption is written with BeginInvoke, because this callback can
                            // run off the control's thread.
                            BeginInvoke(new Action(()
                                => _chartForm.Caption = BuildCaption()));

                            var getcandles = new List<Candle>();
                            foreach (var val in res)
                            {
                                var candle = new Candle();
                                // Prices become integer counts of Step. For example, 101.25 with
                                // Step 0.25 gives 405; Convert.ToInt32 rounds a .5 result to the
                                // nearest even number.
                                candle.Close = Convert.ToInt32(val.Close / Step);
                                candle.Open = Convert.ToInt32(val.Open / Step);
                                candle.High = Convert.ToInt32(val.High / Step);
                                candle.Low = Convert.ToInt32(val.Low / Step);
                                candle.BeginTime = val.Time;
                                // Each candle is taken to last GetChartPeriod() minutes after its
                                // time, except the last candle, which ends at the end time carried
                                // in the tuple.
                                candle.LastTime = val.Time
                                    .AddMinutes(GetChartPeriod());
                                getcandles.Add(candle);
                            }
                            if (getcandles.Count != 0)
                                getcandles[getcandles.Count - 1].LastTime = end;
                            LoadCandles(getcandles, 0);
                            // Clearing State ends the Loading state that Reload set.
                            State = string.Empty;
                        }
                        catch
                        {

                        }
                    });
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// For a spread, Format and Step are taken from the spread before Reload runs. BeginDate is
        /// then set to DaysToLoad days before Enddate. For an instrument, ApplyInstrumentSettings
        /// runs at once if the instrument is already subscribed; otherwise it is attached to
        /// OnEndSubscription and a subscription is requested.
        /// </summary>
        private void LoadInstrumentData()
        {
            try
            {
                var state = new SubscriptionState();
                state.Chart = this;
                if (IsSpread)
                {
                    Format = _spread.PriceFormat;
                    Step = _spread.TickSize;
                    Reload(true, null);
                    BeginDate = Enddate.AddDays(-DaysToLoad);
                    return;
                }
                state.Callback = ApplyInstrumentSettings;
                if (Instrument.Subscribed)
                {
                    state.Callback();
                }
                else
                {
                    Instrument.OnEndSubscription += state.InvokeWhenReady;
                    AppSession.GetSoundPlayer().SubscribeInstrument(Instrument.Id);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Each big trade becomes one candle, built from its Prints and from its ZenPrints, which
        /// are wrapped with the trade's Direction. A candle whose Open is still 0 after all ticks
        /// is dropped. windowId is not used, and LoadCandles always gets 0.
        /// </summary>
        private void BuildCandlesFromBigTrades(List<BigTrade> bigTrades, int windowId)
        {
            try
            {
                var candles = new List<Candle>();
                foreach (var bt in bigTrades)
                {
                    var candle = new Candle();
                    foreach (var tick in bt.Prints)
                        candle.CalculateTick(tick);
                    foreach (var tick in bt.ZenPrints)
                    {
                        var res = new Tick(tick, bt.Direction);
                        candle.CalculateTick(res);
                    }
                    if (candle.Open != 0)
                        candles.Add(candle);
                }
                LoadCandles(candles, 0);
                State = string.Empty;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns false without loading when there is no connection (after showing a message box)
        /// or when anything throws. Otherwise it returns true after the request has been sent.
        /// </summary>
        public bool Reload(bool SaveCurrentTemplate, ChartTemplate newTemplate)
        {
            try
            {
                if (!AppSession.GetSoundPlayer().IsConnected())
                {
                    OBVENO.View.WPFMessageBox.WPFMessageBox.Show(Properties.Resources.NotConnected, Properties.Resources.Error,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                if (!IsSpread)
                {
                    // A new cumulativeFeed is created on each reload; BuildCandlesFromBigTrades
                    // handles its big trades.
                    cumulativeFeed = new BigTradeSubscription(Instrument);
                    cumulativeFeed.AddIntermediateHandler(UpdateStateFromDate);
                    cumulativeFeed.AddBigTradesHandler(BuildCandlesFromBigTrades);
                }
                if (HistogramInterval == AllPriceInterval.Custom)
                    HistogramInterval = AllPriceInterval.None;
                isReloadPending = false;
                // A pending template reload uses the form's template, or the default template by
                // name. Otherwise the current spread is shut down and its tick handler removed,
                // and the current template is saved or newTemplate is used. If SaveCurrentTemplate
                // is false and newTemplate is null, the BackColor line throws and the method
                // returns false.
                if (templateReloadNeeded)
                {
                    templateReloadNeeded = false;
                    if (_chartForm.ChartTemplate == null)
                        chartTemplate = GetTemplate(Resources.DefaultTemplateName);
                    else
                        chartTemplate = _chartForm.ChartTemplate;
                }
                else
                {
                    try
                    {
                        if (_spread != null)
                        {
                            _spread.Deinit();
                            _spread.OnSpreadTicks -= OnSpreadTicks;
                        }
                    }
                    catch
                    {
                    }
                    chartTemplate = SaveCurrentTemplate ? GetTemplate() : newTemplate;
                }

                BackColor = chartTemplate.colorsettings.BackGround.ColorConverter();
                isTemplateCached = true;
                templateReloadNeeded = false;
                _chartForm.Caption = BuildCaption();
                // Candles are cleared before the request, so the incoming data fills an empty
                // series.
                Candles.Clear();
                HideHistoricalLinesAndReset();
                _chartForm.DisableMenus();
                State = Resources.Loading;
                if (IsSpread)
                {
                    // Enddate follows each intermediate time. BeginDate is pulled back DaysToLoad
                    // days only when it lies after that time.
                    _spread.OnIntermediateTime += (time) =>
                    {
                        Enddate = time;
                        if (BeginDate > time)
                            BeginDate = time.AddDays(-DaysToLoad);
                    };
                    // A one-time flag that loads a window of 3 days ending at the spread's own end
                    // date.
                    if (useSpreadEndDate)
                    {
                        useSpreadEndDate = false;
                        Enddate = _spread.Enddate;
                        BeginDate = Enddate.AddDays(-3);
                    }
                    // _spread.Init runs on a pool thread, so this method returns without waiting
                    // for it.
                    ThreadPool.QueueUserWorkItem((e) => { _spread.Init(); });
                }
                else
                {
                    // Cumulative-trades charts ask for one day of big trades, addressed to
                    // cumulativeFeed. Every other chart type queues a history request addressed to
                    // instrumentFeed, whose handler is LoadCandles.
                    if (ChartType != ChartPeriod.CumulativeTrades)
                        AppSession.GetSoundPlayer().QueueHistoryRequest(new TradeSession(Instrument.Live, instrumentFeed.ReceiverId, DaysToLoad, Enddate, GetChartPeriod(), ChartType, ReversalBarsProveValue, _isContinious, TickTrend, TickReversal, ChartScale, ScaleByLowerValue));
                    else
                        Instrument.GetBigTrades(Enddate.AddDays(-1), Enddate, cumulativeFeed.ReceiverId, CumulativeTradesFilter, MaxCumulativeTradesFilter);
                }
                return true;
            }
            catch
            {

            }
            return false;
        }

        #region Функции

        /// <summary>
        /// Builds the instrument or spread name, then adds a suffix for the chart type. For
        /// example, a 5-minute TimeFrame chart of history gives "Name - Spec - 5 min: history".
        /// When MinuteInterval is TF.None, the custom value is shown with the label sec.
        /// </summary>
        private string BuildCaption()
        {
            var res = string.Empty;

            if (IsSpread)
                res = _spread.ToString();
            else
                res = Instrument.Name + " - " + Instrument.Specification;
            if (ChartType == ChartPeriod.TimeFrame)
            {
                if (MinuteInterval == TF.None)
                    res = res + " - " + CustomMinuteInterval + " sec";
                else
                    res = res + " - " + MinuteInterval + " min";
            }
            else if (ChartType == ChartPeriod.Tick)
            {
                res = res + " - " + TickPeriod + " ticks";
            }
            else if (ChartType == ChartPeriod.RangeX)
            {
                res = res + " - " + RangePeriod + " point RX";
            }
            else if (ChartType == ChartPeriod.RangeXV)
            {
                res = res + " - " + RangePeriod + " point RXV";
            }
            else if (ChartType == ChartPeriod.RangeUS)
            {
                res = res + " - " + OpenOffset + " - " + TickTrend + " - " + TickReversal;
            }
            else if (ChartType == ChartPeriod.Range)
            {
                res = res + " - " + RangePeriod + " point R";
            }
            else if (ChartType == ChartPeriod.RangeZ)
            {
                res = res + " - " + RangePeriod + " point RZ";
            }
            else if (ChartType == ChartPeriod.Volume)
            {
                res = res + " - " + VolumePeriod + " vol";
            }
            else if (ChartType == ChartPeriod.Delta)
            {
                res = res + " - " + DeltaPeriod + " del";
            }
            else if (ChartType == ChartPeriod.ReversalX)
            {
                res = res + " - " + ReversalBarsProveValue + " - " + ReversalBarsValue + " rev";
            }
            else if (ChartType == ChartPeriod.Seconds)
            {
                res = res + " - " + SecondsBarsValue + " sec";

            }
            else if (ChartType == ChartPeriod.OrderFlow)
            {
                res += " - " + OrderFlowFilter + " cell filter";
            }
            else if (ChartType == ChartPeriod.CumulativeTrades)
            {
                res += " - trades from " + CumulativeTradesFilter + " - to " + MaxCumulativeTradesFilter + " qty";
            }

            if (Historical)
                res += ": history";
            if (_isContinious)
                res += " :continious";
            return res;
        }

        /// <summary>
        /// Comes from the spread when the chart shows a spread, and from the instrument otherwise.
        /// </summary>
        public DateTime EndDateOfInstrument
        {
            get
            {
                if (IsSpread)
                    return _spread.Enddate;
                else
                    return Instrument.EndTime;

            }
        }

        public int Digits
        {
            get
            {
                if (IsSpread)
                    return _spread.Digits;
                else
                    return Instrument.Digits;

            }
        }

        public int TimeZone
        {
            get
            {
                // A spread always has time zone 0, which also turns off the daily-bar change in
                // GetChartPeriod.
                if (IsSpread)
                    return 0;
                else
                    return Instrument.TimeZone;
            }
        }
        /// <summary>
        /// Picks the period setting that matches ChartType. TimeFrame and any type not listed fall
        /// through to the minute interval, or to CustomMinuteInterval when that interval is
        /// TF.None. The spread callback uses the result as minutes.
        /// </summary>
        private int GetChartPeriod()
        {
            int period;
            if (ChartType == ChartPeriod.RangeX || ChartType == ChartPeriod.RangeZ || ChartType == ChartPeriod.Range || ChartType == ChartPeriod.RangeXV)
                period = RangePeriod;
            else if (ChartType == ChartPeriod.Tick)
                period = TickPeriod;
            else if (ChartType == ChartPeriod.Volume)
                period = VolumePeriod;
            else if (ChartType == ChartPeriod.Delta)
                period = DeltaPeriod;
            else if (ChartType == ChartPeriod.Seconds)
                period = SecondsBarsValue;
            else if (ChartType == ChartPeriod.ReversalX)
                period = ReversalBarsValue;
            else if (ChartType == ChartPeriod.OrderFlow)
                period = OrderFlowFilter;
            else if (ChartType == ChartPeriod.RangeUS)
                period = OpenOffset;
            else if (MinuteInterval == TF.None)
                period = CustomMinuteInterval;
            else
                period = (int)MinuteInterval;
            // A daily TimeFrame (period 1440) on an instrument with a non-zero time zone is
            // requested as 60. For example, 1440 with TimeZone 3 returns 60.
            if (ChartType == ChartPeriod.TimeFrame && period == 1440 && TimeZone != 0)
                period = 60;
            return period;
        }

        #endregion
    }
}
