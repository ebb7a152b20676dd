/*
 * Draws large trades over the price chart as two clusters per bar: buys go to the first series and
 * sells to the second. The first calculated bar requests the big-trade history for the chart's
 * time span. The reply is sorted, and each trade is placed in the candle whose time range holds
 * it. The reply then attaches live handlers and opens the gate for live trades, which all go onto
 * the last bar. A settings change that needs new filters clears both series and requests the
 * history again, while a visual change only restyles existing clusters.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.Linq;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using ChartWindows;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;

using ChartIndicator = SyveFen.Indicators.other.DataSeries;
using ChartValue = SyveFen.Indicators.other.Value;
using ChartVisualMode = SyveFen.Indicators.other.VisualMode;

public sealed class BigTradesIndicator : Indicator
{
    #region Fields		
    /// <summary>
    /// Gate for live trades: false until a history reply has been placed, and set back to false by
    /// Apply while a new request is pending.
    /// </summary>
    private bool big;
    /// <summary>
    /// Calculation mode used in the last request; Apply compares it with the current settings to
    /// decide whether to ask again.
    /// </summary>
    private BigTradesSettings.BigTradeCalculationMode big_Trades_Calculation_mode;
    /// <summary>
    /// With curindex and side, this holds the rollback state for a repeated live trade: the last
    /// buy or sell, the bar it went to and its series (side is true for buys).
    /// </summary>
    private BigTrade _lastTrade;
    private int curindex;
    /// <summary>
    /// Time of the last disposal check; starting at the default value makes the first Register call
    /// check at once.
    /// </summary>
    private System.DateTime chart_Plot_Time = default(System.DateTime);
    private readonly ChartCore _mainChart;
    private readonly MarketEventHub _eventHub;
    private readonly Instrument2 _instrument;
    private readonly object _bigTradesLock = new object();
    private bool _firstLoad = true;
    /// <summary>
    /// AutoFilter state used in the last request, taken first from the settings passed to the
    /// constructor.
    /// </summary>
    private bool Load_Please = true;
    /// <summary>
    /// Makes sure the live handlers are removed only once after the indicator is deleted or the
    /// chart is disposed.
    /// </summary>
    private bool _add_one = true;
    private bool side = true;
    /// <summary>
    /// Live handlers are attached on the first history reply only; later replies after Apply reuse
    /// them.
    /// </summary>
    private bool _needUpdateSubscriptions = true;
    /// <summary>
    /// Copies of the rows that the last trade's series held at its bar before that trade was added;
    /// _BigTrade_Updated puts them back.
    /// </summary>
    private IList<PriceLevel> _accumulatedDeltas = new List<PriceLevel>();
    #endregion

    #region Constructor
    /// <summary>
    /// Series 0 collects buy clusters and series 1 sell clusters, both drawn over price. The
    /// settings are cloned, and a change to the clone restyles existing clusters through
    /// Params_ParamsChanged.
    /// </summary>
    public BigTradesIndicator(CandleCreator candleCreator, string name, ChartCore mainChart, BigTradesSettings bigSettings)
        : base(candleCreator, name, mainChart)
    {
        Load_Please = bigSettings.AutoFilter;
        big_Trades_Calculation_mode = bigSettings.CalculationMode;
        _mainChart = mainChart;
        _instrument = _mainChart.Data.Instrument;
        _eventHub = new MarketEventHub(_instrument);
        DataSerieses.Add(new ChartIndicator { VisualType = ChartVisualMode.BigTrades });
        DataSerieses[0].OverlayOnPrice = true;
        DataSerieses.Add(new ChartIndicator { VisualType = ChartVisualMode.BigTrades });
        DataSerieses[1].OverlayOnPrice = true;

        Settings = bigSettings.Clone();
        Settings.OnChange += Params_ParamsChanged;

    }

    /// <summary>
    /// Restyles clusters already on the chart without requesting trades again. For each bar, both
    /// series get opacity as 100 minus the transparency setting (30 gives 70). Any cluster present
    /// takes the current threshold, visual type, sizes and its side's color. The chart is redrawn
    /// once at the end.
    /// </summary>
    private void Params_ParamsChanged(object sender, EventArgs e)
    {
        var set = (BigTradesSettings)Settings;

        for (int bar = 0; bar < Candles.Count; bar++)
        {
            ChartValue bv = DataSerieses[0].GetValue(bar);
            bv.CLusterGradientRate = 100 - set.Transparency;
            bv.GradientRate = 100 - set.VisualObjectsTransparency;
            if (bv.AdditionalObj != null)
            {
                var pv = (ClusterData2)bv.AdditionalObj;

                pv.MinBigTrade = set.MinVol;
                pv.VisualType = set.VisualType;
                pv.Size = set.Size;
                pv.FixedSizes = set.FixedSizes;
                pv.MaxSize = set.MaxSize;
                pv.MinSize = set.MinSize;

                bv.Color = ColorHelper.To(set.buycolor);
            }

            var sv = DataSerieses[1].GetValue(bar);
            sv.CLusterGradientRate = 100 - set.Transparency;
            sv.GradientRate = 100 - set.VisualObjectsTransparency;

            if (sv.AdditionalObj != null)
            {
                var pv = (ClusterData2)sv.AdditionalObj;

                pv.MinBigTrade = set.MinVol;
                pv.VisualType = set.VisualType;
                pv.Size = set.Size;
                pv.FixedSizes = set.FixedSizes;
                pv.MaxSize = set.MaxSize;
                pv.MinSize = set.MinSize;

                sv.Color = ColorHelper.To(set.sellcolor);
            }
        }
        _mainChart.DrawNow(ChartControl.ChartChangedArgs.Indicators);
    }
    #endregion

    #region Protected methods
    /// <summary>
    /// Only the first call does any work: it starts the history request once. The flag is checked
    /// and cleared under a lock, so concurrent calls cannot both load.
    /// </summary>
    public override void CalculateBar(int bar)
    {
        if (_instrument == null)
            return;
        lock (this)
        {
            if (_firstLoad)
            {
                _firstLoad = false;
                LoadTrades();
            }
        }
    }

    /// <summary>
    /// Subscribes the history callback, then requests big trades from the first candle's start to
    /// one hour past the last candle's start. AutoFilter sends -1 for both bounds; otherwise MinVol
    /// and MaxVol are sent. SeparateTrades then forces the upper bound to 0.
    /// </summary>
    private void LoadTrades()
    {
        try
        {
            _eventHub.SubscribeBigTradesUpdated(TradeReceivedFromHistory);
            var set = (BigTradesSettings)Settings;
            int minBigTrade;
            int maxBigTrade;
            if (set.AutoFilter) { minBigTrade = maxBigTrade = -1; }
            else
            {
                minBigTrade = set.MinVol;
                maxBigTrade = set.MaxVol;
            }
            if (set.CalculationMode == BigTradesSettings.BigTradeCalculationMode.SeparateTrades)
                maxBigTrade = 0;
            var candles = _mainChart.Data.CandleCreator.RawCandles;
            _instrument.RequestBigTrades(candles[0].BeginTime, candles[candles.Count - 1].BeginTime.AddMinutes(60), _eventHub.TrackedIndex,
                minBigTrade, maxBigTrade);
        }
        catch (Exception exception)
        {
            LoggerHelper.LogError(this, "Failed to load big trades from server", exception);
        }
    }

    /// <summary>
    /// Requests the history again after a settings change. It returns early when AutoFilter was and
    /// still is on with the same mode, because the request would carry the same parameters.
    /// Otherwise it records the new mode and AutoFilter state, drops the rollback state and empties
    /// both series.
    /// </summary>
    public override void Apply()
    {
        try
        {
            lock (_bigTradesLock)
            {
                var set = (BigTradesSettings)Settings;
                if (set.AutoFilter && Load_Please &&
                    big_Trades_Calculation_mode == set.CalculationMode)
                    return;
                big_Trades_Calculation_mode = set.CalculationMode;
                Load_Please = set.AutoFilter;

                // Live updates are ignored until the new history arrives and sets the flag back to
                // true; the last trade's copy went with the cleared clusters, so no repeat rolls back.
                big = false;
                _lastTrade = null;
                DataSerieses[0].Values.Clear();
                DataSerieses[1].Values.Clear();

                // Bounds follow the LoadTrades rule: MinVol 50, MaxVol 200, SeparateTrades and no
                // AutoFilter send 50 and 0.
                int minBigTrade = set.MinVol;
                int maxBigTrade = set.MaxVol;
                if (set.AutoFilter)
                    minBigTrade = maxBigTrade = -1;
                if (set.CalculationMode == BigTradesSettings.BigTradeCalculationMode.SeparateTrades)
                    maxBigTrade = 0;
                var candles = _mainChart.Data.CandleCreator.RawCandles;
                _instrument.RequestBigTrades(candles[0].BeginTime, candles[candles.Count - 1].BeginTime.AddMinutes(60), _eventHub.TrackedIndex,
                    minBigTrade, maxBigTrade);
            }
        }
        catch (Exception exception)
        {
            LoggerHelper.LogError(this, "Failed to load big trades in Apply method", exception);
        }
    }
    #endregion

    #region Trades Callback Methods

    /// <summary>
    /// Handles a history reply. Trades are sorted by time so that the candle scan can resume where
    /// the previous trade matched instead of starting over.
    /// </summary>
    private void TradeReceivedFromHistory(List<BigTrade> item, int request_id)
    {
        try
        {
            lock (_bigTradesLock)
            {
                item = item.OrderBy(i => i.Time).ToList();
                // With AutoFilter, MinVol is set from the lowest cumulative volume found, with 0
                // meaning none found yet. Volumes 120, 80 and 300 give 80, and an empty reply
                // gives 0.
                if (((BigTradesSettings)Settings).AutoFilter)
                {
                    int minBigTrade = 0;
                    foreach (var trade in item)
                    {
                        if (trade.CumulativeVol < minBigTrade || minBigTrade == 0)
                        {
                            minBigTrade = trade.CumulativeVol;
                        }
                    }
                    ((BigTradesSettings)Settings).MinVol = minBigTrade;
                }
                // Each trade goes to the first candle, from the last match onward, whose BeginTime
                // to LastTime range holds its time. A trade outside every candle is dropped, and
                // the scan position stays where it was.
                int indexFrom = 0;
                foreach (var trade in item)
                {
                    var tradeTime = trade.Time;
                    for (int nIndex = indexFrom; nIndex < Candles.Count; nIndex++)
                    {
                        if (Candles[nIndex].BeginTime <= tradeTime && Candles[nIndex].LastTime >= tradeTime)
                        {
                            indexFrom = nIndex;
                            Register(trade, nIndex);
                            break;
                        }
                    }
                }
                Refresh();
                // The handlers are attached before big is set, and any live trade that arrives
                // before then is dropped by its handler.
                if (_needUpdateSubscriptions)
                {
                    _instrument.AddBigTradesHandler(_BigTrades_Updated);
                    _instrument.AddTradeHandler(_BigTrade_Updated);
                    _needUpdateSubscriptions = false;
                }
                big = true;
            }
            // The redraw runs after the lock is released.
            _mainChart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
        }
        catch (Exception error)
        {
            LoggerHelper.LogError(this, "Failed to call TradeRecievedFromHistory", error);
        }
    }

    /// <summary>
    /// Handles one live trade and always places it on the last bar. If the trade has the same ID,
    /// time and direction as the last one registered, that trade's series has its rows at the saved
    /// bar reset to the saved copies. This removes the earlier version before the new one is added,
    /// so an update to a trade replaces it instead of stacking.
    /// </summary>
    private void _BigTrade_Updated(BigTrade item)
    {
        lock (_bigTradesLock)
        {
            if (!big)
                return;
            if (_lastTrade != null && _lastTrade.ID == item.ID && _lastTrade.Time == item.Time &&
                item.Direction == _lastTrade.Direction)
            {
                var chartInd = DataSerieses[side ? 0 : 1];
                var chartData = chartInd.GetValue(curindex);
                var tradeData = (ClusterData2)(chartData.AdditionalObj);
                tradeData.Values.Clear();
                foreach (var row in _accumulatedDeltas)
                    tradeData.Values.Add(row);
            }
            Register(item, Candles.Count - 1);
        }
    }

    /// <summary>
    /// Handles a batch of live trades; each goes onto the last bar in list order with no repeat
    /// check, though each still updates the rollback state.
    /// </summary>
    private void _BigTrades_Updated(List<BigTrade> item)
    {
        try
        {
            lock (_bigTradesLock)
            {
                if (!big)
                    return;
                foreach (var trade in item)
                    Register(trade, Candles.Count - 1);
            }
        }
        catch (Exception exception)
        {
            LoggerHelper.LogError(this, "Failed to call _BigTrades_Updated", exception);
        }
    }
    #endregion

    #region Time and Sales
    /// <summary>
    /// Filters a trade and adds it as rows to the buy or sell cluster of bar nBar. Both series get
    /// a cluster at that bar whatever the direction, so the rollback in _BigTrade_Updated finds one
    /// on either side.
    /// </summary>
    private void Register(BigTrade item, int nBar)
    {
        try
        {
            var settings = (BigTradesSettings)Settings;
            var tradeTime = item.Time;
            // The time filter uses the trade time shifted by the chart's time zone in hours. When
            // TimeFrom is before TimeTo, the window lies inside one day and both ends are kept.
            // Otherwise the window wraps midnight: with 22:00 to 06:00, trades at 23:30 and 03:00
            // pass and 12:00 is dropped. Equal bounds let every time pass.
            if (settings.UseTimeFilter)
            {
                var localTime = tradeTime.AddHours((double)_mainChart.Data.TimeZone);
                if (settings.TimeFrom < settings.TimeTo)
                {
                    if (localTime < localTime.Date + settings.TimeFrom)
                        return;
                    if (localTime > localTime.Date + settings.TimeTo)
                        return;
                }
                else if (!(localTime >= localTime.Date + settings.TimeFrom || localTime <= localTime.Date + settings.TimeTo))
                    return;
            }

            // With a chart scale other than 1, the trade is replaced by its scaled form, and that
            // form is what gets filtered, remembered and drawn.
            var trade = _mainChart.Parameters.ChartScale != 1
                ? item.ScaleIt(_mainChart.Parameters.ChartScale, _mainChart.Parameters.ScaleByLowerValue)
                : item;

            // Chart disposal is read at most once every 10 seconds; between checks only IsDeleted
            // can stop registration.
            bool condition = false;
            if (DateTime.Now > chart_Plot_Time.AddSeconds(10))
            {
                chart_Plot_Time = DateTime.Now;
                condition = _mainChart.IsDisposed;
            }
            // Once stopped, the live handlers are detached a single time and every later trade is
            // dropped.
            if (IsDeleted || condition)
            {
                if (_add_one)
                {
                    _add_one = false;
                    _instrument.RemoveBigTradesHandler(_BigTrades_Updated);
                    _instrument.RemoveTradeHandler(_BigTrade_Updated);
                }
                return;
            }
            // Cumulative mode keeps a trade when MinVol <= volume < MaxVol, with MaxVol 0 meaning
            // no upper bound. With 100 and 500, volumes 100 and 499 pass and 500 is dropped.
            // Separate mode applies the same bounds to each print below.
            if (settings.CalculationMode == BigTradesSettings.BigTradeCalculationMode.CumulativeTrades)
                if (trade.CumulativeVol < settings.MinVol || (trade.CumulativeVol >= settings.MaxVol && settings.MaxVol != 0))
                    return;
            // A buy or sell is remembered with its bar, so that a repeat of this trade rolls back that
            // bar's copy kept below; other directions keep no copy, so they have nothing to roll back.
            _lastTrade = trade.Direction == TradeDirection.Buy || trade.Direction == TradeDirection.Sell ? trade : null;
            curindex = nBar;
            var value = DataSerieses[0].GetValue(nBar);
            value.CLusterGradientRate = 100 - settings.Transparency;
            value.GradientRate = 100 - settings.VisualObjectsTransparency;
            if (value.AdditionalObj == null)
            {
                value.AdditionalObj =
                    new ClusterData2
                    {
                        MinBigTrade = settings.MinVol,
                        Values = new List<PriceLevel>(),
                        VisualType = settings.VisualType,
                        Size = settings.Size,
                        FixedSizes = settings.FixedSizes,
                        MaxSize = settings.MaxSize,
                        MinSize = settings.MinSize
                    };
                value.Color = ColorHelper.To(settings.buycolor);
            }
            var bigTradesUnit = (ClusterData2)value.AdditionalObj;
            // A buy first saves copies of the cluster's current rows for rollback. Cumulative mode
            // adds one row spanning the trade's minimum to maximum price, with its total volume
            // and tooltip. Separate mode adds one single-price row per print and per ZenPrint
            // whose volume is within the bounds.
            if (trade.Direction == TradeDirection.Buy)
            {
                side = true;
                _accumulatedDeltas = new List<PriceLevel>();
                foreach (var row in bigTradesUnit.Values)
                    _accumulatedDeltas.Add(row.Clone());
                if (settings.CalculationMode == BigTradesSettings.BigTradeCalculationMode.CumulativeTrades)
                    bigTradesUnit.Values.Add(new PriceLevel
                    {
                        Price = trade.Maxprice,
                        OpenPrice = trade.Minprice,
                        MaxVolume = trade.CumulativeVol,
                        Text = trade.GetToolTip() + Environment.NewLine
                    });
                else
                {
                    foreach (var tick in trade.Prints)
                        if (tick.Print.Volume >= settings.MinVol)
                        {
                            if (tick.Print.Volume < settings.MaxVol || settings.MaxVol == 0)
                            {
                                var volumeInfo = new PriceLevel
                                {
                                    Price = tick.Print.Price,
                                    OpenPrice = tick.Print.Price,
                                    MaxVolume = tick.Print.Volume,
                                    Text = tick.Print.Volume + Environment.NewLine
                                };
                                bigTradesUnit.Values.Add(volumeInfo);
                            }
                        }
                    foreach (var item1 in trade.ZenPrints)
                        if (item1.Volume >= settings.MinVol)
                        {
                            if (item1.Volume < settings.MaxVol || settings.MaxVol == 0)
                            {
                                var volumeInfo = new PriceLevel
                                {
                                    Price = item1.Price,
                                    OpenPrice = item1.Price,
                                    MaxVolume = item1.Volume,
                                    Text = item1.Volume + Environment.NewLine
                                };
                                bigTradesUnit.Values.Add(volumeInfo);
                            }
                        }
                }

            }
            {
                // The sell series is prepared for every trade, not only sells. Its rows change
                // only for a sell, in a branch that mirrors the buy branch with side set to false.
                value = DataSerieses[1].GetValue(nBar);
                value.CLusterGradientRate = 100 - settings.Transparency;
                value.GradientRate = 100 - settings.VisualObjectsTransparency;
                if (value.AdditionalObj == null)
                {
                    value.AdditionalObj =
                        new ClusterData2
                        {
                            MinBigTrade = settings.MinVol,
                            Values = new List<PriceLevel>(),
                            VisualType = settings.VisualType,
                            Size = settings.Size,
                            FixedSizes = settings.FixedSizes,
                            MaxSize = settings.MaxSize,
                            MinSize = settings.MinSize
                        };
                    value.Color = ColorHelper.To(settings.sellcolor);
                }
                {
                    var tradeUnit = (ClusterData2)value.AdditionalObj;
                    if (trade.Direction == TradeDirection.Sell)
                    {
                        side = false;
                        _accumulatedDeltas = new List<PriceLevel>();
                        foreach (var row in tradeUnit.Values)
                            _accumulatedDeltas.Add(row.Clone());
                        if (settings.CalculationMode == BigTradesSettings.BigTradeCalculationMode.CumulativeTrades)
                            tradeUnit.Values.Add(new PriceLevel
                            {
                                Price = trade.Maxprice,
                                OpenPrice = trade.Minprice,
                                MaxVolume = trade.CumulativeVol,
                                Text = trade.GetToolTip() + Environment.NewLine
                            });
                        else
                        {
                            foreach (var tick in trade.Prints)
                                if (tick.Print.Volume >= settings.MinVol)
                                {
                                    if (tick.Print.Volume < settings.MaxVol || settings.MaxVol == 0)
                                    {
                                        var volumeInfo = new PriceLevel
                                        {
                                            Price = tick.Print.Price,
                                            OpenPrice = tick.Print.Price,
                                            MaxVolume = tick.Print.Volume,
                                            Text = tick.Print.Volume + Environment.NewLine
                                        };
                                        tradeUnit.Values.Add(volumeInfo);
                                    }
                                }
                            foreach (var item1 in trade.ZenPrints)
                                if (item1.Volume >= settings.MinVol)
                                {
                                    if (item1.Volume < settings.MaxVol || settings.MaxVol == 0)
                                    {
                                        var volumeInfo = new PriceLevel
                                        {
                                            Price = item1.Price,
                                            OpenPrice = item1.Price,
                                            MaxVolume = item1.Volume,
                                            Text = item1.Volume + Environment.NewLine
                                        };
                                        tradeUnit.Values.Add(volumeInfo);
                                    }
                                }
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // Any failure while registering is logged and the trade is skipped; rows added before
            // the failure stay in place.
            LoggerHelper.LogError(this, "Failed to register a trade", exception);
        }
    }
    #endregion
}
