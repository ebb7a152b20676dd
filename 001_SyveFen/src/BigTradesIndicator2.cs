/*
 * Draws large aggressive trades as per-bar clusters over price, keeping buy trades in the first
 * data series and sell trades in the second. The first CalculateBar subscribes to the event hub
 * and queues a history request. OnBigTradesLoaded then places the loaded trades on the candles
 * that contain them, sets the volume scale used for object sizes, and hooks live trade handlers,
 * after which OnBigTradesReceived and OnBigTradeUpdated add to the last bar. Apply asks for
 * history again when the chart's date span or the filter settings change, and clears both series.
 * Shared state is guarded by syncRoot, and isLoaded keeps live trades out until a load has
 * finished.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using IndicatorsParameters = SyveFen.Indicators.IndicatorsParameters;
using SyveFen;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.other;
using OBVENO.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using ChartWindows;

/// <summary>
/// Both series keep one ClusterData2 per bar in AdditionalObj; AddTrade creates the pair together,
/// so a bar with a cluster in one series also has one in the other.
/// </summary>
public sealed class BigTradesIndicator2 : Indicator
{
    /// <summary>
    /// Lock for loading state, series contents and the last-trade snapshot; the first-run check in
    /// CalculateBar locks the instance itself instead.
    /// </summary>
    private readonly object syncRoot;
    private readonly ChartCore chartCore;
    private readonly MarketEventHub eventHub;
    private readonly Instrument2 instrument;
    /// <summary>
    /// Date span and filter settings of the last queued history request; RequestBigTrades skips a
    /// new request while all five still match, and loadedStdDeviation starts at -1 so the first
    /// comparison fails.
    /// </summary>
    private System.DateTime loadedFrom;
    private System.DateTime loadedTo;
    private int loadedStdDeviation;
    private System.TimeSpan loadedTimeFrom;
    private System.TimeSpan loadedTimeTo;
    /// <summary>
    /// Cleared on the first CalculateBar, which is where subscription and the first history request
    /// happen.
    /// </summary>
    private bool isFirstCalculation;
    /// <summary>
    /// Last bar index handled by the alternative side rule, so repeated calls for the same bar do
    /// not recolor again.
    /// </summary>
    private int lastSideBar;
    /// <summary>
    /// Smallest and largest cumulative volume among loaded trades in the window before the last
    /// trade's day; GetObjectSize maps volumes between them onto the size range.
    /// </summary>
    private int minVolume;
    private int maxVolume;
    private bool isLoaded;
    /// <summary>
    /// Smallest cumulative volume in the loaded history, with 0 meaning not yet set; AddTrade drops
    /// any scaled trade below it.
    /// </summary>
    private int minimumVolume;
    /// <summary>
    /// These two flags make the live handlers get added once after the first load and removed once
    /// when the indicator or chart goes away.
    /// </summary>
    private bool needSubscribe;
    private bool needUnsubscribe;
    /// <summary>
    /// Last trade added, with its bar, its side and clones of that side's levels from just before
    /// it was added; OnBigTradeUpdated uses them to replace a repeated trade instead of adding it
    /// twice.
    /// </summary>
    private BigTrade lastTrade;
    private int lastTradeBar;
    private bool lastTradeIsBuy;
    private List<PriceLevel> previousLevels;
    /// <summary>
    /// Time of the last chartCore.IsDisposed check; the default value makes the first AddTrade
    /// check at once.
    /// </summary>
    private DateTime lastDisposeCheck;
    /// <summary>
    /// The indicator works on its own copy of the settings, whose OnChange restyles the existing
    /// clusters.
    /// </summary>
    public BigTradesIndicator2(ChartCore chart, IndicatorsParameters.AgressiveTradesSettings settings) : base(chart.Data.CandleCreator, settings.ToString(), chart)
    {
        syncRoot = new object();
        loadedStdDeviation = -1;
        isFirstCalculation = true;
        lastSideBar = -1;
        needSubscribe = true;
        needUnsubscribe = true;
        lastTradeIsBuy = true;
        previousLevels = new List<PriceLevel>();
        this.chartCore = chart;
        instrument = chartCore.Data.Instrument;
        eventHub = new MarketEventHub(instrument);
        // Series 0 holds buy clusters and series 1 sell clusters; AddTrade and the live handlers
        // rely on this order.
        this.DataSerieses.Add(new DataSeries
        {
            VisualType = VisualMode.BigTrades
        });
        this.DataSerieses[0].OverlayOnPrice = true;
        this.DataSerieses.Add(new DataSeries
        {
            VisualType = VisualMode.BigTrades
        });
        this.DataSerieses[1].OverlayOnPrice = true;
        this.Settings = settings.Clone();
        this.Settings.OnChange += OnSettingsChanged;
    }
    /// <summary>
    /// Interpolates the volume linearly between minVolume and maxVolume onto MinSize..MaxSize,
    /// clamping only at MaxSize. Example: min 100, max 500, volume 300, sizes 4..20 give ratio 0.5
    /// and size 12; volume 700 gives 28, clamped to 20.
    /// </summary>
    private int GetObjectSize(int volume)
    {
        var settings = (IndicatorsParameters.AgressiveTradesSettings)this.Settings;
        // Equal bounds, including both 0 when no trade fell in the window, give ratio 1, that is
        // MaxSize.
        var ratio = this.maxVolume == this.minVolume ? 1 : ((double)volume - this.minVolume) / (this.maxVolume - this.minVolume);
        var size = settings.MinSize + ratio * (settings.MaxSize - settings.MinSize);
        if (size > settings.MaxSize)
            size = settings.MaxSize;
        return Convert.ToInt32(size);
    }

    /// <summary>
    /// Restyles every existing buy and sell cluster with the new transparency, visual type and size
    /// limits, then reruns CalculateBar for each bar so the alternative side colors are applied
    /// again.
    /// </summary>
    private void OnSettingsChanged(object sender, EventArgs args)
    {
        var settings = (IndicatorsParameters.AgressiveTradesSettings)this.Settings;
        for (var bar = 0; bar < this.Candles.Count; bar++)
        {
            var value = this.DataSerieses[0].GetValue(bar);
            value.CLusterGradientRate = 100 - settings.Transparency;
            value.GradientRate = 100 - settings.VisualObjectsTransparency; // Real visual transparency of objects(for dots and colors)
            if (value.AdditionalObj != null)
            {
                var cluster = (ClusterData2)value.AdditionalObj;
                cluster.VisualType = settings.VisualType;
                // Size is recomputed from MinBigTrade, the volume of the trade that created the
                // cluster, against the current minVolume and maxVolume.
                cluster.Size = this.GetObjectSize(cluster.MinBigTrade);
                cluster.FixedSizes = true;
                cluster.MaxSize = settings.MaxSize;
                cluster.MinSize = settings.MinSize;
                value.Color = ColorHelper.To(settings.buycolor);
            }
            value = this.DataSerieses[1].GetValue(bar);
            value.CLusterGradientRate = 100 - settings.Transparency;
            value.GradientRate = 100 - settings.VisualObjectsTransparency; // Real visual transparency of objects(for dots and colors)
            if (value.AdditionalObj != null)
            {
                var cluster = (ClusterData2)value.AdditionalObj;
                cluster.VisualType = settings.VisualType;
                cluster.Size = this.GetObjectSize(cluster.MinBigTrade);
                cluster.FixedSizes = true;
                cluster.MaxSize = settings.MaxSize;
                cluster.MinSize = settings.MinSize;
                value.Color = ColorHelper.To(settings.sellcolor);
            }
            this.CalculateBar(bar);
        }
    }
    /// <summary>
    /// The first call starts subscription and loading. With AlternativeSideDefinition on, each new
    /// bar above 2 recolors both clusters of the bar two back, judged by the candle just before the
    /// current one.
    /// </summary>
    public override void CalculateBar(int bar)
    {
        if (this.instrument == null)
            return;
        var lockTaken = false;
        try
        {
            // Guards the first-run flag so concurrent calls start loading only once.
            Monitor.Enter(this, ref lockTaken);
            if (this.isFirstCalculation)
            {
                this.isFirstCalculation = false;
                this.SubscribeAndLoad();
            }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(this);
        }
        var settings = (IndicatorsParameters.AgressiveTradesSettings)Settings;
        if (settings.AlternativeSideDefinition == true)
        {
            if (bar != lastSideBar && bar > 2)
            {
                lastSideBar = bar;
                var buyValue = this.DataSerieses[0].GetValue(bar - 2);
                var sellValue = this.DataSerieses[1].GetValue(bar - 2);
                var previousCandle = this.Candles[bar - 2];
                var lastCandle = this.Candles[bar - 1];
                var previousRange = previousCandle.High - previousCandle.Low;
                var lastRange = lastCandle.High - lastCandle.Low;
                // Colors only when the last candle's range exceeds 150% of the one before: ranges
                // 4 then 7 give 175%, so the body direction decides; ranges 4 then 5 give 125% and
                // both clusters turn transparent.
                if ((lastRange * 100d / previousRange) > 150d)
                {
                    // A rising candle gives both clusters the buy color, a falling one the sell
                    // color, and an unchanged close makes them transparent.
                    if (lastCandle.Close > lastCandle.Open && lastCandle.Close > (lastCandle.Close + lastCandle.Open) / 2)
                    {
                        if (buyValue != null)
                            buyValue.Color = settings.BuyColor;
                        if (sellValue != null)
                            sellValue.Color = settings.BuyColor;
                    }
                    else if (lastCandle.Close < lastCandle.Open && lastCandle.Close < (lastCandle.Close + lastCandle.Open) / 2)
                    {
                        if (buyValue != null)
                            buyValue.Color = settings.SellColor;
                        if (sellValue != null)
                            sellValue.Color = settings.SellColor;
                    }
                    else
                    {
                        if (buyValue != null)
                            buyValue.Color = System.Drawing.Color.Transparent;
                        if (sellValue != null)
                            sellValue.Color = System.Drawing.Color.Transparent;
                    }
                }
                else
                {
                    if (buyValue != null)
                        buyValue.Color = System.Drawing.Color.Transparent;
                    if (sellValue != null)
                        sellValue.Color = System.Drawing.Color.Transparent;
                }
            }
        }
    }
    /// <summary>
    /// Registers the load callback before queuing the request; any exception is swallowed, and
    /// since isFirstCalculation is already cleared, CalculateBar does not try again.
    /// </summary>
    private void SubscribeAndLoad()
    {
        try
        {
            this.eventHub.SubscribeBigTradesUpdated(this.OnBigTradesLoaded);

            this.RequestBigTrades();

        }
        catch
        {
        }
    }
    /// <summary>
    /// Returns true only when a new history request was queued. Spans are compared by date, so
    /// candles added later on the same days cause no reload.
    /// </summary>
    private bool RequestBigTrades()
    {
        // Throws when there are no raw candles; both callers catch it.
        var from = this.chartCore.Data.CandleCreator.RawCandles[0].BeginTime;
        var to = this.chartCore.Data.CandleCreator.RawCandles[this.chartCore.Data.CandleCreator.RawCandles.Count - 1].LastTime;
        var settings = (IndicatorsParameters.AgressiveTradesSettings)Settings;
        if (this.loadedFrom.Date == from.Date && this.loadedTo.Date == to.Date && this.loadedStdDeviation == settings.StdDeviation && this.loadedTimeFrom == settings.TimeFrom && this.loadedTimeTo == settings.TimeTo)
            return false;

        this.loadedTimeFrom = settings.TimeFrom;
        this.loadedTimeTo = settings.TimeTo;
        this.loadedFrom = from;
        this.loadedTo = to;
        this.loadedStdDeviation = settings.StdDeviation;
        System.Threading.Thread.Sleep(50);
        // The request carries the hub's tracked index, the time span and the filter settings.
        AppSession.GetChartSettings().EnqueueHistoryRequest(new SessionRecord(chartCore.Data.Instrument, eventHub.TrackedIndex, from, to, settings.StdDeviation, settings.TimeFrom, settings.TimeTo));
        return true;
    }
    /// <summary>
    /// When a request was queued, the old clusters are dropped and isLoaded is cleared, so live
    /// trades are ignored until OnBigTradesLoaded runs again; minimumVolume restarts at 0 and is
    /// recomputed from the new history.
    /// </summary>
    public override void Apply()
    {
        var lockTaken = false;
        object lockObject = null;
        try
        {
            Monitor.Enter(lockObject = syncRoot, ref lockTaken);
            if (this.RequestBigTrades())
            {
                this.isLoaded = false;
                this.minimumVolume = 0;
                this.DataSerieses[0].Values.Clear();
                this.DataSerieses[1].Values.Clear();
            }
        }
        catch
        {
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(lockObject);
        }
    }
    /// <summary>
    /// Rebuilds clusters from a loaded history batch. Trades are placed in time order, each on the
    /// candle whose BeginTime..LastTime contains it; trades that fall in no candle are skipped.
    /// </summary>
    private void OnBigTradesLoaded(List<BigTrade> trades, int index)
    {
        var lockTaken = false;
        object lockObject = null;
        try
        {
            try
            {
                Monitor.Enter(lockObject = syncRoot, ref lockTaken);
                var filter = new TimeWindowFilter();
                // Sorting lets the candle search move forward only, starting at the bar of the
                // previous trade.
                trades = trades.OrderBy(trade => trade.Time).ToList();
                // The window day is the date of the latest trade; an empty batch leaves the
                // default date.
                filter.day = trades.Count == 0 ? default(DateTime) : trades.Last().Time.Date;
                // With no trade in the window (none loaded, or all on the last trade's day) both
                // volumes are 0, and every cluster is drawn at the largest size.
                var recentTrades = trades.Where(filter.IsInWindow).Select(trade => trade.CumulativeVol).DefaultIfEmpty();
                this.maxVolume = recentTrades.Max();
                this.minVolume = recentTrades.Min();
                var startBar = 0;
                foreach (var trade in trades)
                {
                    var time = trade.Time;
                    // 0 means unset, so the first trade sets the minimum.
                    if (this.minimumVolume == 0 || trade.CumulativeVol < this.minimumVolume)
                        this.minimumVolume = trade.CumulativeVol;
                    for (var bar = startBar; bar < this.Candles.Count; bar++)
                    {
                        if (this.Candles[bar].BeginTime <= time && this.Candles[bar].LastTime >= time)
                        {
                            startBar = bar;
                            this.AddTrade(trade, bar);
                            break;
                        }
                    }
                }
                ((IndicatorsParameters.AgressiveTradesSettings)Settings).SetFilter(minimumVolume);
                this.Refresh();
                // Live handlers are added only after the first successful load and never again.
                if (this.needSubscribe)
                {
                    instrument.AddBigTradesHandler(this.OnBigTradesReceived);
                    instrument.AddTradeHandler(this.OnBigTradeUpdated);
                    this.needSubscribe = false;
                }
                this.isLoaded = true;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(lockObject);
            }
            // The redraw is requested after the lock is released.
            chartCore.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
        }
        catch (Exception exception)
        {
            OBVENO.Common.Logging.LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879449795), exception);
        }
    }
    /// <summary>
    /// Handles a single live trade. A trade matching the last one by ID, time and direction is an
    /// update: the last cluster's levels go back to the snapshot taken before it was added, and the
    /// trade is added again on its original bar, so its level is replaced rather than duplicated.
    /// Any other trade goes to the last bar.
    /// </summary>
    private void OnBigTradeUpdated(BigTrade trade)
    {
        var lockTaken = false;
        object lockObject = null;
        try
        {
            Monitor.Enter(lockObject = syncRoot, ref lockTaken);
            if (!this.isLoaded)
                return;
            var bar = Candles.Count - 1;
            // lastTrade holds the scaled trade, so only ID, time and direction are compared, not
            // volumes or prices.
            if (this.lastTrade != null && this.lastTrade.ID == trade.ID && this.lastTrade.Time == trade.Time && trade.Direction == this.lastTrade.Direction)
            {
                var series = DataSerieses[lastTradeIsBuy ? 0 : 1];
                var value = series.GetValue(this.lastTradeBar);
                var cluster = (ClusterData2)(value.AdditionalObj);
                cluster.Values.Clear();
                foreach (var level in previousLevels)
                    cluster.Values.Add(level);
                bar = this.lastTradeBar;
            }
            this.AddTrade(trade, bar);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(lockObject);
        }
    }
    /// <summary>
    /// A batch of live trades, all placed on the last candle; it is ignored until history has
    /// loaded.
    /// </summary>
    private void OnBigTradesReceived(List<BigTrade> trades)
    {
        var lockTaken = false;
        object lockObject = null;
        try
        {
            Monitor.Enter(lockObject = syncRoot, ref lockTaken);
            if (!this.isLoaded)
                return;
            foreach (var trade in trades)
                this.AddTrade(trade, Candles.Count - 1);
        }
        catch (Exception exception)
        {
            OBVENO.Common.Logging.LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879449826), exception);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(lockObject);
        }
    }
    /// <summary>
    /// Checks the time of day against a session window, both ends inclusive. With from before to it
    /// is a plain range; otherwise it wraps midnight, so 22:00 to 06:00 accepts 23:30 and 03:00 but
    /// not 12:00. Equal bounds accept every time.
    /// </summary>
    private bool IsInTimeRange(System.DateTime time, System.TimeSpan timeFrom, System.TimeSpan timeTo)
    {
        if (timeFrom < timeTo)
        {
            if (time >= time.Date + timeFrom)
                return time <= time.Date + timeTo;
            return false;
        }
        else
            return time >= time.Date + timeFrom || time <= time.Date + timeTo;
    }
    /// <summary>
    /// Adds one trade to the clusters at the given bar. Trades outside the session window, below
    /// minimumVolume, or arriving after the indicator is deleted or the chart disposed are dropped;
    /// exceptions are logged, not thrown.
    /// </summary>
    private void AddTrade(BigTrade trade, int bar)
    {
        try
        {
            var settings = (IndicatorsParameters.AgressiveTradesSettings)Settings;
            var time = trade.Time;
            // The window is checked on the trade time shifted by the chart's time zone hours.
            if (this.IsInTimeRange(time.AddHours(chartCore.Data.TimeZone), settings.TimeFrom, settings.TimeTo) == false)
                return;
            // Scaled only when the chart scale differs from 1; the scaled copy is what gets stored
            // and compared later.
            var scaledTrade = this.chartCore.Parameters.ChartScale == 1 ? trade : trade.ScaleIt(this.chartCore.Parameters.ChartScale, this.chartCore.Parameters.ScaleByLowerValue);
            var isDisposed = false;
            // Limits the disposal check to once per 10 seconds; between checks only IsDeleted can
            // stop the trade.
            if (DateTime.Now > this.lastDisposeCheck.AddSeconds(10))
            {
                this.lastDisposeCheck = DateTime.Now;
                isDisposed = this.chartCore.IsDisposed;
            }
            // On teardown the live handlers are removed once and the trade is discarded.
            if (this.IsDeleted || isDisposed)
            {
                if (this.needUnsubscribe)
                {
                    this.instrument.RemoveBigTradesHandler(this.OnBigTradesReceived);
                    this.instrument.RemoveTradeHandler(this.OnBigTradeUpdated);
                    this.needUnsubscribe = false;
                }
                return;
            }
            if (scaledTrade.CumulativeVol < this.minimumVolume)
                return;
            // Recorded before the side branches, so a trade with neither direction still becomes
            // lastTrade but adds no level.
            this.lastTrade = scaledTrade;
            this.lastTradeBar = bar;
            var buyValue = DataSerieses[0].GetValue(bar);
            buyValue.CLusterGradientRate = 100 - settings.Transparency;
            buyValue.GradientRate = 100 - settings.VisualObjectsTransparency; // Real visual transparency of objects(for dots and colors)
            // Both series get a cluster at this bar whatever the trade's side; MinBigTrade and the
            // size come from the first trade seen here.
            if (buyValue.AdditionalObj == null)
            {
                buyValue.AdditionalObj = new ClusterData2
                {
                    MinBigTrade = scaledTrade.CumulativeVol,
                    Values = new List<PriceLevel>(),
                    VisualType = settings.VisualType,
                    Size = this.GetObjectSize(scaledTrade.CumulativeVol),
                    FixedSizes = true,
                    MaxSize = settings.MaxSize,
                    MinSize = settings.MinSize
                };
                buyValue.Color = ColorHelper.To(settings.buycolor);
            }
            var buyCluster = (ClusterData2)buyValue.AdditionalObj;
            if (scaledTrade.Direction == TradeDirection.Buy)
            {
                this.lastTradeIsBuy = true;
                // Snapshot of this side's levels before the new one, which OnBigTradeUpdated uses
                // to undo it.
                this.previousLevels = new List<PriceLevel>();
                foreach (var level in buyCluster.Values)
                    this.previousLevels.Add(level.Clone());
                // Each trade becomes one level spanning its min to max price, with its volume and
                // tooltip text.
                buyCluster.Values.Add(new PriceLevel
                {
                    Price = scaledTrade.Maxprice,
                    OpenPrice = scaledTrade.Minprice,
                    MaxVolume = scaledTrade.CumulativeVol,
                    Text = string.Format(ResourceStrings.LookupString(-1879449857), scaledTrade.GetToolTip(), Environment.NewLine)
                });
            }
            var sellValue = DataSerieses[1].GetValue(bar);
            sellValue.CLusterGradientRate = 100 - settings.Transparency;
            sellValue.GradientRate = 100 - settings.VisualObjectsTransparency; // Real visual transparency of objects(for dots and colors)
            if (sellValue.AdditionalObj == null)
            {
                sellValue.AdditionalObj = new ClusterData2
                {
                    MinBigTrade = scaledTrade.CumulativeVol,
                    Values = new List<PriceLevel>(),
                    VisualType = settings.VisualType,
                    Size = this.GetObjectSize(scaledTrade.CumulativeVol),
                    FixedSizes = true,
                    MaxSize = settings.MaxSize,
                    MinSize = settings.MinSize
                };
                sellValue.Color = ColorHelper.To(settings.sellcolor);
            }
            var sellCluster = (ClusterData2)sellValue.AdditionalObj;
            if (scaledTrade.Direction == TradeDirection.Sell)
            {
                this.lastTradeIsBuy = false;
                this.previousLevels = new List<PriceLevel>();
                foreach (var level in sellCluster.Values)
                    this.previousLevels.Add(level.Clone());
                sellCluster.Values.Add(new PriceLevel
                {
                    Price = scaledTrade.Maxprice,
                    OpenPrice = scaledTrade.Minprice,
                    MaxVolume = scaledTrade.CumulativeVol,
                    Text = string.Format(ResourceStrings.LookupString(-1879449857), scaledTrade.GetToolTip(), Environment.NewLine)
                });
            }
        }
        catch (Exception exception)
        {
            OBVENO.Common.Logging.LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879449889), exception);
        }
    }
    /// <summary>
    /// Selects trades from the days before the latest trade's day; OnBigTradesLoaded uses them to
    /// set minVolume and maxVolume.
    /// </summary>
    private sealed class TimeWindowFilter
    {
        public DateTime day;
        public bool IsInWindow(BigTrade trade)
        {
            var tradeTime = trade.Time;
            var date = this.day.Date;
            // Two calendar days back, or four on a Monday to reach past the weekend: for a
            // Wednesday the window runs from Monday 00:00 up to Wednesday 00:00; for a Monday it
            // starts on Thursday.
            var days = this.day.DayOfWeek != DayOfWeek.Monday ? -2 : -4;
            // Excludes the latest day itself, since day holds a midnight date.
            return tradeTime >= date.AddDays(days) && trade.Time < this.day;
        }
    }
}
