/*
 * Draws five lines of cumulative signed big-trade volume, each counting only trades whose
 * CumulativeVol falls in its own range from the settings. Buys add, sells subtract, Between trades
 * are ignored, and all totals return to zero at a new session. The first CalculateBar subscribes
 * through a MarketEventHub and requests the session's big trades. The batch callback maps the
 * trades to candles by time and then registers live handlers that write onto the last candle. Each
 * accepted trade is kept in _allTrade, so a settings change can replay all of them through the
 * same Calculate path. Callbacks, replay and live updates are serialized by _asyncLock.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using IndicatorsParameters = SyveFen.Indicators.IndicatorsParameters;
using System;
using System.Collections.Generic;
using System.Linq;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using ChartWindows;
using Color = System.Drawing.Color;

/// <summary>
/// Multi Market Power
/// </summary>
public sealed class MultiMarketPowerIndicator : Indicator
{
    #region Fields

    /// <summary>
    /// Running totals, written by Calculate into _ds1 through _ds5 in this order: _value1, _summ1,
    /// _ask1, _bid1, _value.
    /// </summary>
    private double _value1, _summ1, _ask1, _bid1, _value;
    /// <summary>
    /// Totals as they were before the last new trade, used to undo that trade when the same trade
    /// arrives again.
    /// </summary>
    private double _preValue1, _preSumm1, _preAsk1, _preBid1, _preValue;
    /// <summary>
    /// Time of the trade that last triggered a session reset; Calculate compares each trade against
    /// it.
    /// </summary>
    private DateTime _lastDayVolume;
    private readonly DataSeries _ds1, _ds2, _ds3, _ds4, _ds5;
    private readonly DataSeries _ds6;
    private readonly Instrument2 _instrument;
    private readonly MarketEventHub _marketCache;
    private readonly ChartCore _workspace;
    /// <summary>
    /// True until the first CalculateBar subscribes to market data.
    /// </summary>
    private bool _accountState = true;
    /// <summary>
    /// Set once a big-trade batch has been applied; until then multi-day updates are dropped.
    /// </summary>
    private bool _async;
    private readonly object _asyncLock = new object();
    /// <summary>
    /// Trades accepted with isPreision true, in arrival order; Recalculate replays them.
    /// </summary>
    private readonly List<BigTrade> _allTrade = [];
    /// <summary>
    /// Zero until the first batch callback arrives, then 1; the first callback is only used to
    /// re-request.
    /// </summary>
    private int _calcCandle;

    #endregion

    #region Constructors

    public MultiMarketPowerIndicator(IndicatorsParameters.MultiMarketPowerSettings m, ChartCore wcc)
        : base(wcc.Data.CandleCreator, m.ToString())
    {
        _workspace = wcc;
        _instrument = wcc.Data.Instrument;

        // With no instrument, every series and the settings stay unset, and CalculateBar does
        // nothing.
        if (_instrument == null)
            return;

        MarketEventHub mvk = new(_instrument);
        _marketCache = mvk;

        DataSeries value = new()
        {
            VisualType = VisualMode.Line,
            OverlayOnPrice = false,
            ShowCurrentValue = false
        };
        _ds6 = value;
        _ds6.SetValue(new Value { value = 0, Color = Color.Gray }, 0);
        DataSerieses.Add(_ds6);

        DataSeries line = new()
        {
            VisualType = VisualMode.Line,
            OverlayOnPrice = false
        };
        _ds1 = line;
        _ds1.SetValue(new Value { value = 0, Color = Color.Gray }, 0);
        DataSerieses.Add(_ds1);

        DataSeries line2 = new()
        {
            VisualType = VisualMode.Line,
            OverlayOnPrice = false
        };
        _ds2 = line2;
        _ds2.SetValue(new Value { value = 0, Color = Color.Gray }, 0);
        DataSerieses.Add(_ds2);

        DataSeries line3 = new()
        {
            VisualType = VisualMode.Line,
            OverlayOnPrice = false
        };
        _ds3 = line3;
        _ds3.SetValue(new Value { value = 0, Color = Color.Gray }, 0);
        DataSerieses.Add(_ds3);

        DataSeries line4 = new()
        {
            VisualType = VisualMode.Line,
            OverlayOnPrice = false
        };
        _ds4 = line4;
        _ds4.SetValue(new Value { value = 0, Color = Color.Gray }, 0);
        DataSerieses.Add(_ds4);

        DataSeries line5 = new()
        {
            VisualType = VisualMode.Line,
            OverlayOnPrice = false
        };
        _ds5 = line5;
        _ds5.SetValue(new Value { value = 0, Color = Color.Gray }, 0);
        DataSerieses.Add(_ds5);

        // Five-line values get three more decimals than the instrument, for example 5 when the
        // instrument uses 2.
        _ds1.Digits = _ds2.Digits = _ds3.Digits = _ds4.Digits = _ds5.Digits =
                        wcc.Data.Instrument.GetDecimals() + 3;

        Settings = m.Clone();
        UpdateRender();

        // A settings change reapplies visibility and widths, then rebuilds every line from the
        // stored trades.
        Settings.OnChange += (sender,e) =>
        {
            UpdateRender();
            Recalculate();
        };
    }

    #endregion

    #region Protected methods

    private void UpdateRender()
    {
        var settings = (IndicatorsParameters.MultiMarketPowerSettings)Settings;

        _ds1.VisualType = settings.Use1Filter ? VisualMode.Line : VisualMode.Hide;
        _ds2.VisualType = settings.Use2Filter ? VisualMode.Line : VisualMode.Hide;
        _ds3.VisualType = settings.Use3Filter ? VisualMode.Line : VisualMode.Hide;
        _ds4.VisualType = settings.Use4Filter ? VisualMode.Line : VisualMode.Hide;
        _ds5.VisualType = settings.Use5Filter ? VisualMode.Line : VisualMode.Hide;

        _ds1.Width = settings.Width1;
        _ds2.Width = settings.Width2;
        _ds3.Width = settings.Width3;
        _ds4.Width = settings.Width4;
        _ds5.Width = settings.Width5;
    }

    private void SubscribeToMarketData()
    {
        if (_instrument == null)
            return;

        _marketCache.SubscribeBigTradesUpdated(new BigTradeListHandler(OnReceiveBigTrade));
        GetBigTrades();
    }

    /// <summary>
    /// RawCandles must not be empty, since its last candle is read. By default the window starts
    /// SessionBeginHour hours before midnight of the last candle's (shifted) date and ends at that
    /// candle's LastTime. For example, with SessionBeginHour 2 and a last candle beginning at
    /// 10:00, endTime is 12:00 that day and beginTime is 22:00 the day before. When the exchange
    /// reports working hours, both bounds are replaced by those hours converted to UTC.
    /// </summary>
    private void GetBigTrades()
    {
        var endTime = _workspace.Data.CandleCreator.RawCandles[_workspace.Data.CandleCreator.RawCandles.Count - 1].BeginTime
            .AddHours((double)_instrument.SessionBeginHour);
        var beginTime = endTime.Date.AddHours(-(double)_instrument.SessionBeginHour);
        var last = _workspace.Data.CandleCreator.RawCandles[_workspace.Data.CandleCreator.RawCandles.Count - 1].LastTime;

        if (_instrument.Exchange != null)
        {
            var exchangeTimes = _instrument.Exchange.GetWorkingDateTime(last, true);

            if (exchangeTimes != null)
            {
                beginTime = _instrument.Exchange.ToUtcTime(exchangeTimes.Item1);
                last = _instrument.Exchange.ToUtcTime(exchangeTimes.Item2);
            }
        }

        _instrument.RequestBigTrades(
            beginTime,
            last,
            _marketCache.TrackedIndex, 
            0, 
            0, 
            _workspace.Data.IsHistoryOnly, 
            _marketCache);
    }

    private void OnReceiveBigTrade(List<BigTrade> t, int begin)
    {
        lock (_asyncLock)
        {
            // The first batch is discarded. The tracked index is reset and the trades are
            // requested again, so only the next batch is applied.
            if (_calcCandle == 0)
            {
                _calcCandle = 1;
                _marketCache.ResetTrackedIndex();
                GetBigTrades();
                return;
            }

            _instrument.AddBigTradesHandler(new Instrument2.BigTradeHandler(OnReceiveMiltiDayBigTrade));
            _instrument.AddTradeHandler(new Instrument2.TradeCallback(OnNewBigTrade));

            // Sorting by time lets each search for a trade's candle start at the previous trade's
            // candle. A trade that falls inside no candle's BeginTime to LastTime range is
            // skipped.
            t = [.. t.OrderBy(x => x.Time)];
            try
            {
                var begin1 = 0;
                foreach (var bigTrade in t)
                {
                    var time = bigTrade.Time;

                    for (var i = begin1; i < Candles.Count; i++)
                    {
                        if (Candles[i].BeginTime > time || Candles[i].LastTime < time)
                            continue;

                        begin1 = i;
                        Calculate(bigTrade, true, i, false);
                        break;
                    }
                }

                // Enables OnReceiveMiltiDayBigTrade from here on.
                _async = true;
                Refresh();
            }
            catch(Exception ex)
            {
                this.LogDebug($"{ex.Message}");
            }

            _workspace.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
        }
    }

    /// <summary>
    /// Live trades go to the last candle with duplicate checking on, so a trade repeated with the
    /// same ID and Time replaces the previous copy instead of counting twice.
    /// </summary>
    private void OnNewBigTrade(BigTrade bigTrade)
    {
        lock (_asyncLock)
            Calculate(bigTrade, true, _workspace.Data.Candles.Count - 1, true);
    }

    #endregion

    #region Overrides

    public override void CalculateBar(int bar)
    {
        if (_instrument == null)
            return;

        // Subscription waits for the first bar calculation, so the request can read the loaded
        // candles.
        if (_accountState)
        {
            _accountState = false;
            SubscribeToMarketData();
        }

        // A bar whose total is below 1e-7 in magnitude takes the previous bar's value and color,
        // so lines stay flat across bars without big trades. A true zero total is filled the same
        // way.
        if (bar > 0)
        {
            var currValue = _ds1.GetValue(bar);
            if (Math.Abs(currValue.value) < 0.0000001)
            {
                var prevValue = _ds1.GetValue(bar - 1);
                currValue.value = prevValue.value;
                currValue.Color = prevValue.Color;
            }

            currValue = _ds2.GetValue(bar);
            if (Math.Abs(currValue.value) < 0.0000001)
            {
                var prevValue = _ds2.GetValue(bar - 1);
                currValue.value = prevValue.value;
                currValue.Color = prevValue.Color;
            }

            currValue = _ds3.GetValue(bar);
            if (Math.Abs(currValue.value) < 0.0000001)
            {
                var prevValue = _ds3.GetValue(bar - 1);
                currValue.value = prevValue.value;
                currValue.Color = prevValue.Color;
            }

            currValue = _ds4.GetValue(bar);
            if (Math.Abs(currValue.value) < 0.0000001)
            {
                var prevValue = _ds4.GetValue(bar - 1);
                currValue.value = prevValue.value;
                currValue.Color = prevValue.Color;
            }

            currValue = _ds5.GetValue(bar);
            if (Math.Abs(currValue.value) < 0.0000001)
            {
                var prevValue = _ds5.GetValue(bar - 1);
                currValue.value = prevValue.value;
                currValue.Color = prevValue.Color;
            }
        }

        var settings = (IndicatorsParameters.MultiMarketPowerSettings)Settings;

        // Bar 0's colors follow the current settings on every call.
        _ds1.GetValue(0).Color = settings._color1;
        _ds2.GetValue(0).Color = settings._color2;
        _ds3.GetValue(0).Color = settings._color3;
        _ds4.GetValue(0).Color = settings._color4;
        _ds5.GetValue(0).Color = settings._color5;

        CalculateMaxMin(bar);
    }

    /// <summary>
    /// Handlers are removed with new delegates for the same methods; any failure here is ignored so
    /// base.Delete still runs.
    /// </summary>
    public override void Delete()
    {
        try
        {
            _instrument.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(OnReceiveMiltiDayBigTrade));
            _instrument.RemoveTradeHandler(new Instrument2.TradeCallback(OnNewBigTrade));
        }
        catch { }
        base.Delete();
    }

    #endregion

    #region Private methods

    private void Recalculate()
    {
        lock (_asyncLock)
        {
            // The _pre* snapshots are left as they are; only the running totals are zeroed.
            _value1 = _summ1 = _ask1 = _bid1 = _value = 0;

            _ds1.Values.Clear();
            _ds2.Values.Clear();
            _ds3.Values.Clear();
            _ds4.Values.Clear();
            _ds5.Values.Clear();

            // This also zeroes the remaining values of series not cleared above, such as _ds6.
            foreach (DataSeries series in DataSerieses)
            {
                foreach (Value val in series.Values)
                    val.value = 0;
            }

            foreach (MaxMin maxMin in MaxMinValues)
                maxMin.Minimum = maxMin.Maximum = 0;

            var begin1 = 0;
            // isPreision is false here, so replayed trades are not appended to _allTrade again.
            // The candle search only moves forward, so a trade earlier than the previous trade's
            // candle finds no match and is skipped.
            foreach (var bigTrade in _allTrade)
            {
                var time = bigTrade.Time;

                for (var i = begin1; i < Candles.Count; i++)
                {
                    if (Candles[i].BeginTime > time || Candles[i].LastTime < time)
                        continue;

                    begin1 = i;
                    Calculate(bigTrade, false, i, false);
                    break;
                }
            }

            Refresh();
        }
    }

    /// <summary>
    /// Each trade in the list is added onto the last candle, without duplicate checking.
    /// </summary>
    private void OnReceiveMiltiDayBigTrade(List<BigTrade> t)
    {
        try
        {
            lock (_asyncLock)
            {
                // Multi-day updates are ignored while the chart is history-only, and until the
                // first batch has been processed.
                if (_workspace.Data.IsHistoryOnly)
                    return;

                if (!_async)
                    return;

                foreach (var val in t)
                    Calculate(val, true, _workspace.Data.Candles.Count - 1, false);
            }
        }
        catch(Exception ex)
        {
            this.LogDebug($"{ex.Message}");
        }
    }

    /// <summary>
    /// t is applied to candle j. isPreision stores it in _allTrade, and flag turns on the duplicate
    /// check against the last stored trade.
    /// </summary>
    private void Calculate(BigTrade t, bool isPreision, int j, bool flag)
    {
        try
        {
            var isUpdate = false;
            lock (_allTrade)
            {
                // A trade with the same ID and Time as the last stored one replaces it. The totals
                // are restored from the snapshot taken before that trade, so only the newer copy's
                // volume counts.
                if (flag && _allTrade.Count > 0 && _allTrade[_allTrade.Count - 1].ID == t.ID &&
                    _allTrade[_allTrade.Count - 1].Time == t.Time)
                {
                    _allTrade[_allTrade.Count - 1] = t;
                    _value1 = _preValue1;
                    _summ1 = _preSumm1;
                    _ask1 = _preAsk1;
                    _bid1 = _preBid1;
                    _value = _preValue;
                    isUpdate = true;
                }
                else if (isPreision)
                    _allTrade.Add(t);
            }

            if (!isUpdate)
            {
                // The snapshot is taken before this trade changes the totals, so a later duplicate
                // can roll back exactly one trade.
                _preValue1 = _value1;
                _preSumm1 = _summ1;
                _preAsk1 = _ask1;
                _preBid1 = _bid1;
                _preValue = _value;
            }

            // At a new session all five totals restart from zero before this trade is added.
            if (_workspace.Data.IsNewSession(_lastDayVolume, t.LastTime, true))
            {
                _value1 = _summ1 = _ask1 = _bid1 = _value = 0;
                _lastDayVolume = t.LastTime;
            }
            var settings = (IndicatorsParameters.MultiMarketPowerSettings)Settings;

            // Each line counts trades with VolFromN <= CumulativeVol <= VolToN, and VolToN 0 means
            // no upper limit. With VolFrom1 10 and VolTo1 0, a buy of 25 adds 25 to _value1, a
            // sell of 25 subtracts 25, and a trade of 5 changes nothing.
            if (t.Direction != TradeDirection.Between && t.CumulativeVol >= settings.VolFrom1 &&
              (t.CumulativeVol <= settings.VolTo1 || settings.VolTo1 == 0))
                _value1 += t.CumulativeVol * (t.Direction == TradeDirection.Buy ? 1 : -1);
            if (t.Direction != TradeDirection.Between && t.CumulativeVol >= settings.VolFrom2 &&
              (t.CumulativeVol <= settings.VolTo2 || settings.VolTo2 == 0))
                _summ1 += t.CumulativeVol * (t.Direction == TradeDirection.Buy ? 1 : -1);
            if (t.Direction != TradeDirection.Between && t.CumulativeVol >= settings.VolFrom3 &&
              (t.CumulativeVol <= settings.VolTo3 || settings.VolTo3 == 0))
                _ask1 += t.CumulativeVol * (t.Direction == TradeDirection.Buy ? 1 : -1);
            if (t.Direction != TradeDirection.Between && t.CumulativeVol >= settings.VolFrom4 &&
              (t.CumulativeVol <= settings.VolTo4 || settings.VolTo4 == 0))
                _bid1 += t.CumulativeVol * (t.Direction == TradeDirection.Buy ? 1 : -1);
            if (t.Direction != TradeDirection.Between && t.CumulativeVol >= settings.VolFrom5 &&
              (t.CumulativeVol <= settings.VolTo5 || settings.VolTo5 == 0))
                _value += t.CumulativeVol * (t.Direction == TradeDirection.Buy ? 1 : -1);

            // Each write overwrites candle j, so a candle shows the totals after the last trade
            // applied to it.
            if (_workspace.Data.Candles.Count > 0)
            {
                _ds1.SetValue(new Value { value = _value1, Color = settings._color1 }, j);
                _ds2.SetValue(new Value { value = _summ1, Color = settings._color2 }, j);
                _ds3.SetValue(new Value { value = _ask1, Color = settings._color3 }, j);
                _ds4.SetValue(new Value { value = _bid1, Color = settings._color4 }, j);
                _ds5.SetValue(new Value { value = _value, Color = settings._color5 }, j);

                CalculateMaxMin(j);
            }
        }
        catch(Exception ex)
        {
            this.LogDebug($"{ex.Message}");
        }
    }

    #endregion
}
