/*
 * Groups large prints into clusters and draws them on three price-overlay series, choosing the
 * series by the sign of each cluster's net volume. History arrives through a MarketEventHub
 * request, and live ticks come in through a ticks handler that is attached after the first batch
 * is drawn. Every print passes through AddObj, which filters by time of day, size and direction
 * and then adds it to the running cluster. A cluster restarts when the time limit, price span or
 * maximum cumulative volume is exceeded. The first CalculateBar subscribes and requests history,
 * and a settings change re-runs Apply.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Linq;
using System.Collections.Generic;
using SyveFen.Indicators;
using SyveFen.Indicators.other;
using SyveFen.Chartingg;
using OBVENO.Types;
using Candle = SyveFen.Candle;
using SyveFen.Indicators.IndicatorsParameters;
using OBVENO.DataFeedsCore;
using ChartWindows;

public sealed class TapePatternsIndicator : Indicator
{
    #region Fileds

    /// <summary>
    /// Positive net volume goes to FilterIndex, negative to NetFilterSellIndex, and zero to
    /// NetFilterBuyIndex.
    /// </summary>
    private const int FilterIndex = 0;
    private const int NetFilterSellIndex = 1;
    private const int NetFilterBuyIndex = 2;

    private readonly MarketEventHub _eventHub;
    private readonly Instrument2 _instrument;
    /// <summary>
    /// Stays 0 until the first history callback, which only resets the hub's tracked index and asks
    /// again; Apply sets it back to 0.
    /// </summary>
    private int _drawingStartStep;
    private bool _init = true;
    private readonly ChartCore _chart;
    private readonly object _locker = new object();
    /// <summary>
    /// Live ticks are ignored until a history batch has been processed.
    /// </summary>
    private bool _calculate;
    /// <summary>
    /// Stays true until the first processed batch attaches the ticks handler; Delete and
    /// CheckSettings check it.
    /// </summary>
    private bool _firstLoad = true;
    private TapePatternsSettings _settings;
    /// <summary>
    /// Time of the previous accepted print, while _lastMeasuredTime holds the time the current
    /// cluster started.
    /// </summary>
    private DateTime _lastPrintTime;
    private DateTime _lastMeasuredTime;
    /// <summary>
    /// Lowest and highest price of the current cluster, with 0 meaning no price yet.
    /// </summary>
    private int _minGroup;
    private int _maxGroup;
    /// <summary>
    /// Net volume: buys add, sells subtract, and between-trades leave it unchanged.
    /// </summary>
    private int _sumBuyVol;
    private int _sumVol;
    /// <summary>
    /// Price level being drawn for the running cluster, with _lastIndex holding the bar it was
    /// placed on.
    /// </summary>
    private PriceLevel _lastObj;
    private int _lastIndex;
    /// <summary>
    /// Counts prints by volume size within the current cluster, in ascending order of size.
    /// </summary>
    private readonly SortedDictionary<int, int> _values = new SortedDictionary<int, int>();

    #endregion

    #region ctor
    public TapePatternsIndicator(Instrument2 instrument, ChartCore chart, TapePatternsSettings currentInfo) : base(chart.Data.CandleCreator, ResourceStrings.LookupString(-1879464654))
    {
        _chart = chart;

        _instrument = instrument;
        _eventHub = new MarketEventHub(_instrument);
        DataSerieses.Add(new DataSeries
        {
            VisualType = SyveFen.Indicators.other.VisualMode.BigTrades
        });

        DataSerieses[FilterIndex].OverlayOnPrice = true;

        DataSerieses.Add(new DataSeries
        {
            VisualType = SyveFen.Indicators.other.VisualMode.BigTrades
        });

        DataSerieses[NetFilterSellIndex].OverlayOnPrice = true;

        DataSerieses.Add(new DataSeries
        {
            VisualType = SyveFen.Indicators.other.VisualMode.BigTrades
        });

        DataSerieses[NetFilterBuyIndex].OverlayOnPrice = true;

        Settings = currentInfo.Clone();

        _settings = (TapePatternsSettings)Settings;

        _settings.OnChange += CheckSettings;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Throws when the chart has no candles, because it reads the last one.
    /// </summary>
    private void DownloadHistorical()
    {
        DateTime from, to;

        var time = _chart.Data.Candles[_chart.Data.Candles.Count - 1].BeginTime;

        var diff = time.AddHours(_instrument.TimeZoneOffset);

        // Default start is exchange-local midnight, shifted back to UTC. With offset 3 and a begin
        // time of 22:30 UTC, local time is 01:30, local midnight is 00:00, and the start becomes
        // 21:00 UTC on the begin day.
        from = diff.Date.AddHours(-_instrument.TimeZoneOffset);

        to = _chart.Data.Candles[_chart.Data.Candles.Count - 1].LastTime;

        if (_instrument.Exchange != null)
        {
            // When the exchange knows the session around the last candle's end, the UTC session
            // bounds replace both times.
            var range = _instrument.Exchange.GetWorkingDateTime(to, true);
            if (range != null)
            {
                from = _instrument.Exchange.ToUtcTime(range.Item1);
                to = _instrument.Exchange.ToUtcTime(range.Item2);
            }
        }

        // Results come back through _eventHub to OnNewTrades, starting from the hub's tracked
        // index.
        _instrument.RequestBigTrades(from, to, _eventHub.TrackedIndex, 0, 0, _chart.Data.IsHistoryOnly, _eventHub);
    }

    private void SubscribeAndDownload()
    {
        _eventHub.SubscribeBigTradesUpdated(new BigTradeListHandler(OnNewTrades));

        DownloadHistorical();
    }

    /// <summary>
    /// Clears all series and cluster state and asks again; because _drawingStartStep is 0, the next
    /// reply again only triggers another request. The ticks handler stays attached.
    /// </summary>
    public override void Apply()
    {
        _drawingStartStep = 0;
        _calculate = false;
        DataSerieses[FilterIndex].Values.Clear();
        DataSerieses[NetFilterSellIndex].Values.Clear();
        DataSerieses[NetFilterBuyIndex].Values.Clear();
        ClearCalc();
        _lastPrintTime = default(DateTime);
        _minGroup = _maxGroup = 0;
        DownloadHistorical();
    }

    public override void Delete()
    {
        // Detaches the ticks handler only in the case where OnNewTrades attached it.
        if (!_chart.Data.IsHistoryOnly && !_firstLoad)
            _instrument.RemoveTicksHandler(new Instrument2.HandlerWrapper(SnapShotDataChanged));

        base.Delete();
    }

    private void OnNewTrades(List<BigTrade> pairs, int digit)
    {
        lock (_locker)
        {
            if (_drawingStartStep == 0)
            {
                _drawingStartStep = 1;
                _eventHub.ResetTrackedIndex();
                DownloadHistorical();
                return;
            }

            // Trades are sorted by time so the bar search can move only forward. Each trade's
            // search starts at the bar of the previous trade, and trades outside every bar are
            // dropped.
            pairs = pairs.OrderBy(x => x.Time).ToList();

            var firstBarIndex = 0;

            foreach (var pair in pairs)
            {
                for (int i = firstBarIndex; i < Candles.Count; i++)
                {
                    if (Candles[i].BeginTime <= pair.Time && Candles[i].LastTime >= pair.Time)
                    {
                        firstBarIndex = i;
                        // Both print lists are added with the trade's overall direction, not a
                        // direction per print.
                        foreach (var tick in pair.Prints)
                            AddObj(tick.Time, tick.Print.Price, tick.Print.Volume, pair.Direction, i);

                        foreach (var tick in pair.ZenPrints)
                            AddObj(tick.Time, tick.Price, tick.Volume, pair.Direction, i);

                        break;
                    }
                }
            }

            Refresh();
            if (_firstLoad)
            {
                if (!_chart.Data.IsHistoryOnly)
                    _instrument.AddTicksHandler(new Instrument2.HandlerWrapper(SnapShotDataChanged));
                _firstLoad = false;
            }

            _calculate = true;
        }

        // Redraws outside the lock once the batch is applied.
        _chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
    }
    private void SnapShotDataChanged(List<Tick> data)
    {
        if (!_calculate)
            return;

        foreach (var tick in data)
            AddObj(tick.Time, tick.Print.Price, tick.Print.Volume, tick.Direction, Candles.Count - 1);
    }

    private void AddObj(DateTime lastTime, int price, int currentTickVolumes, TradeDirection direction, int index)
    {
        if (_settings.UseTimeFilter)
        {
            // When TimeFrom >= TimeTo the window wraps past midnight.
            if (_settings.TimeFrom < _settings.TimeTo)
            {
                // Times are shifted by the chart's time zone before comparing. With a window from
                // 09:00 to 17:00, a print at 08:59 is dropped.
                if ((lastTime.AddHours(_chart.Data.TimeZone)) < lastTime.AddHours(_chart.Data.TimeZone).Date + (_settings.TimeFrom))
                {
                    return;
                }
                if ((lastTime.AddHours(_chart.Data.TimeZone)) > lastTime.AddHours(_chart.Data.TimeZone).Date + (_settings.TimeTo))
                {
                    return;
                }
            }
            else if (!(lastTime.AddHours(_chart.Data.TimeZone) >= lastTime.AddHours(_chart.Data.TimeZone).Date + (_settings.TimeFrom) || lastTime.AddHours(_chart.Data.TimeZone) <= lastTime.AddHours(_chart.Data.TimeZone).Date + (_settings.TimeTo)))
            {
                return;
            }
        }

        if (currentTickVolumes < _settings.MinVol)
            return;

        // A MaxVol of 0 means there is no upper size limit.
        if (currentTickVolumes > _settings.MaxVol && _settings.MaxVol != 0)
            return;

        // Bid keeps sells, Ask keeps buys, Between keeps between-trades, and BidOrAsk drops
        // between-trades; any other mode keeps all.
        if (_settings.CalculationMode == TapePatternsSettings.TicksType.Bid && direction != TradeDirection.Sell)
            return;
        if (_settings.CalculationMode == TapePatternsSettings.TicksType.Ask && direction != TradeDirection.Buy)
            return;
        if (_settings.CalculationMode == TapePatternsSettings.TicksType.Between && direction != TradeDirection.Between)
            return;
        if (_settings.CalculationMode == TapePatternsSettings.TicksType.BidOrAsk && direction == TradeDirection.Between)
            return;
        if (!_values.Any())
        {
            _lastMeasuredTime = lastTime;
        }
        // With TimeFilter 500 and prints at 0, 400 and 800 ms, the inside mode restarts at 800
        // because it measures from the cluster start. The gap mode keeps one cluster because it
        // measures from the previous print.
        if (_settings.SearchPrintsInsideTimeFilter)
        {
            //Сравнение времени последнего принта и его добавления
            if (lastTime - _lastMeasuredTime > TimeSpan.FromMilliseconds(_settings.TimeFilter))
            {
                //Очистка данных на объект
                ClearCalc();

                //Текущая метка для сравнения
                _lastMeasuredTime = lastTime;
                _minGroup = _maxGroup = price;
            }
        }
        else
        {
            //Сравнение времени последнего принта и его добавления
            if (lastTime - _lastPrintTime > TimeSpan.FromMilliseconds(_settings.TimeFilter))
            {
                //Очистка данных на объект
                ClearCalc();

                //Текущая метка для сравнения
                _lastMeasuredTime = lastTime;
                _minGroup = _maxGroup = price;
            }
        }

        var minGroup = _minGroup;
        var maxGroup = _maxGroup;

        if (minGroup == 0 || price < minGroup)
            minGroup = price;
        if (price > maxGroup)
            maxGroup = price;

        // Span counts price steps inclusively. With RangeFilter 5, a cluster at 100 that gets a
        // print at 105 spans 6 and restarts from that print, which is still counted.
        if ((maxGroup - minGroup + 1) > _settings.RangeFilter)
        {
            ClearCalc();
            _lastMeasuredTime = lastTime;
            _minGroup = _maxGroup = price;
        }
        else
        {
            _minGroup = minGroup;
            _maxGroup = maxGroup;
        }
        _lastPrintTime = lastTime;

        if (direction == TradeDirection.Buy)
            _sumBuyVol += currentTickVolumes;

        if (direction == TradeDirection.Sell)
            _sumBuyVol -= currentTickVolumes;

        _sumVol += currentTickVolumes;

        if (!_values.ContainsKey(currentTickVolumes))
            _values.Add(currentTickVolumes, 1);
        else
            _values[currentTickVolumes]++;

        // Below the minimum, the print is counted but nothing is drawn yet.
        if (_sumVol < _settings.MinCumulativeVolume)
            return;

        // Over the maximum, the cluster and this print are discarded, and the level already drawn
        // keeps its last text.
        if (_sumVol > _settings.MaxCumulativeVolume && _settings.MaxCumulativeVolume != 0)
        {
            ClearCalc();
            _lastMeasuredTime = lastTime;
            _minGroup = _maxGroup = price;
            return;
        }

        // A running cluster stays on the bar where it was first drawn.
        if (_lastObj != null)
            index = _lastIndex;

        Value lastValue;
        if (_sumBuyVol > 0)
            lastValue = DataSerieses[FilterIndex].GetValue(index);
        else if (_sumBuyVol < 0)
            lastValue = DataSerieses[NetFilterSellIndex].GetValue(index);
        else
            lastValue = DataSerieses[NetFilterBuyIndex].GetValue(index);

        lastValue.CLusterGradientRate = 100 - _settings.Transparency;
        lastValue.GradientRate = 100 - _settings.VisualObjectsTransparency;

        // Each bar in each series gets one cluster container, created on first use with the
        // current settings.
        if (lastValue.AdditionalObj == null)
            lastValue.AdditionalObj = new ClusterData2
            {
                MinBigTrade = _settings.MinCumulativeVolume,
                Values = new List<PriceLevel>(),
                VisualType = _settings.VisualType,
                Size = _settings.Size,
                FixedSizes = _settings.FixedSizes,
                MaxSize = _settings.MaxSize,
                MinSize = _settings.MinSize
            };

        lastValue.Color = _sumBuyVol > 0 ? _settings.BuyColor : (_sumBuyVol < 0 ? _settings.SellColor : _settings.betweencolor);

        var tapeAdd = (ClusterData2)lastValue.AdditionalObj;
        // When the net delta changes sign, the running cluster moves to the series it now
        // belongs to.
        if (_lastObj != null && !tapeAdd.Values.Contains(_lastObj))
        {
            foreach (var series in DataSerieses)
                (series.GetValue(index).AdditionalObj as ClusterData2)?.Values.Remove(_lastObj);
            tapeAdd.Values.Add(_lastObj);
        }
        // Price, OpenPrice and MaxVolume are set only when the level is created; later prints
        // update only its text.
        if (_lastObj == null)
        {
            _lastObj = new PriceLevel
            {
                Price = _maxGroup,
                OpenPrice = _minGroup,
                MaxVolume = _sumVol
            };
            _lastIndex = index;

            tapeAdd.Values.Add(_lastObj);
        }
        // Uses integer percent of net over total volume, so a net of -30 out of 120 shows as
        // -25.00.
        var ratio = 0;
        if (_sumBuyVol != 0)
            ratio = _sumBuyVol * 100 / _sumVol;

        _lastObj.Text = ResourceStrings.LookupString(-1879464654);
        _lastObj.Text += Environment.NewLine;
        _lastObj.Text += string.Format("Total:  {0}{1}", _sumVol, Environment.NewLine);
        _lastObj.Text += string.Format("Delta:  {0} ({1}%){2}", _sumBuyVol, ratio.ToString("N"), Environment.NewLine);
        _lastObj.Text += string.Format("Distribution:{0}", Environment.NewLine);

        // Lists print sizes from largest to smallest, each with its count.
        foreach (var item in _values.Reverse())
        {
            _lastObj.Text += string.Format("    {0}({1}){2}", item.Key, item.Value, Environment.NewLine);
        }

        _lastObj.Text += "Click Show Volume Area Condition in order to show data on chart";
    }

    /// <summary>
    /// Leaves the price range and times unchanged; callers reset those after calling it.
    /// </summary>
    private void ClearCalc()
    {
        _lastObj = null;
        _sumVol = 0;
        _sumBuyVol = 0;
        _values.Clear();
    }

    #endregion

    /// <summary>
    /// Only the first call does anything: it subscribes, then requests history.
    /// </summary>
    public override void CalculateBar(int index)
    {
        if (_init)
        {
            _init = false;
            SubscribeAndDownload();
        }
    }

    /// <summary>
    /// Re-applies only after the first batch, and any exception thrown by Apply is swallowed.
    /// </summary>
    private void CheckSettings(object sender, EventArgs e)
    {
        try
        {
            if (!_firstLoad)
                Apply();
        }
        catch { }
    }
}
