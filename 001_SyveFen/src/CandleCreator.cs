/*
 * Keeps two parallel lists, the raw candles and their indicator candles converted with the tick
 * size, and raises notifications when candles are removed, updated or changed. Every add and
 * remove method edits both lists in the same way, so an index in one list matches the same index
 * in the other, as long as RawCandles is not edited from outside. The update and change paths
 * first run the registered CandleHandler delegates with the raw candle. They then replace the last
 * indicator candle and raise the public event. The session, week, month and day checks use the
 * instrument when one is given, and otherwise compare calendar fields.
 */
using System;
using System.Collections.Generic;
using OBVENO.Common;
using OBVENO.Indicators;
using OBVENO.Types;
using ChartWindows;

/// <summary>
/// Creates indicator candles from instrument candles.
/// </summary>
public class CandleCreator : ICandleCreator
{
    /// <summary>
    /// Passed to every IndicatorCandle conversion. It is protected so that derived creators can
    /// read it.
    /// </summary>
    protected decimal tickSize;
    private readonly Instrument2 _instrument;
    private string _name = string.Empty;
    private List<IndicatorCandle> _candles = new List<IndicatorCandle>();
    public List<global::SyveFen.Candle> RawCandles = new List<global::SyveFen.Candle>();

    private event CandleHandler CandleUpdating;
    private event CandleHandler CandleRemoving;
    private event CandleHandler CandleChanging;
    
    /// <summary>
    /// Name of storage Candle.
    /// </summary>
    public string Name
    {
        get => _name;
        set => _name = value;
    }
    
    /// <summary>
    /// Indicator candles.
    /// </summary>
    public List<IndicatorCandle> Candles => _candles;

    /// <summary>
    /// Occurs when the last candle is updated.
    /// </summary>
    public event Action<IndicatorCandle> OnNewCandle;
    
    /// <summary>
    /// Occurs when a candle is removed.
    /// </summary>
    public event Action<IndicatorCandle> OnRemoveCandle;

    /// <summary>
    /// Occurs when candle changed.
    /// </summary>
    public event Action<IndicatorCandle> OnCandleChanged;

    /// <summary>
    /// Creates indicator candles for an instrument.
    /// </summary>
    /// <param name="priceStep">Candle's price step.</param>
    /// <param name="instrument">Instrument used for checking price chart has been switched to another session.</param>
    public CandleCreator(decimal priceStep, Instrument2 instrument)
    {
        tickSize = priceStep;
        _instrument = instrument;
    }

    public void AddCandleUpdatingHandler(CandleHandler handler)
    {
        CandleUpdating += handler;
    }

    public void RemoveCandleUpdatingHandler(CandleHandler handler)
    {
        CandleUpdating -= handler;
    }

    public void AddCandleRemovingHandler(CandleHandler handler)
    {
        CandleRemoving += handler;
    }

    public void RemoveCandleRemovingHandler(CandleHandler handler)
    {
        CandleRemoving -= handler;
    }

    public void AddCandleChangingHandler(CandleHandler handler)
    {
        CandleChanging += handler;
    }

    public void RemoveCandleChangingHandler(CandleHandler handler)
    {
        CandleChanging -= handler;
    }

    /// <summary>
    /// Drops the oldest count entries from both lists. List.RemoveRange throws if count is larger
    /// than the number of stored candles.
    /// </summary>
    public void RemoveFirstCandles(int count)
    {
        RawCandles.RemoveRange(0, count);
        _candles.RemoveRange(0, count);
    }
    
    public void AddCandle(global::SyveFen.Candle candle)
    {
        RawCandles.Add(candle);
        _candles.Add(candle.IndicatorCandle(tickSize));
    }

    public void RemoveCandleAt(int index)
    {
        RawCandles.RemoveAt(index);
        _candles.RemoveAt(index);
    }

    /// <summary>
    /// Leaves both lists untouched and only raises the notifications. An exception from a
    /// CandleRemoving handler is swallowed, and then OnRemoveCandle is not raised.
    /// </summary>
    public void NotifyCandleRemoved(global::SyveFen.Candle candle)
    {
        try
        {
            CandleRemoving?.Invoke(candle);
            OnRemoveCandle.SafeInvoke(candle.IndicatorCandle(tickSize));
        }
        catch
        {
            return;
        }
    }

    /// <summary>
    /// On an empty list, Count - 1 is -1, so the indexer throws after CandleUpdating has already
    /// run. The catch swallows this, and OnNewCandle is never raised.
    /// </summary>
    public void UpdateLastCandle(global::SyveFen.Candle candle)
    {
        try
        {
            CandleUpdating?.Invoke(candle);
            _candles[_candles.Count - 1] = candle.IndicatorCandle(tickSize);
            OnNewCandle.SafeInvoke(candle.IndicatorCandle(tickSize));
        }
        catch
        {
            return;
        }
    }

    /// <summary>
    /// Follows the same steps as UpdateLastCandle, but fires CandleChanging and OnCandleChanged
    /// instead. It has the same empty-list and exception behaviour.
    /// </summary>
    public void ChangeLastCandle(global::SyveFen.Candle candle)
    {
        try
        {
            CandleChanging?.Invoke(candle);
            _candles[_candles.Count - 1] = candle.IndicatorCandle(tickSize);
            OnCandleChanged.SafeInvoke(candle.IndicatorCandle(tickSize));
        }
        catch
        {
            return;
        }
    }

    /// <summary>
    /// These virtual hooks have empty bodies, so derived creators override them to react to big
    /// trades and ticks.
    /// </summary>
    public virtual void OnBigTrade(BigTrade bigTrade)
    {
    }
    
    public virtual void OnBigTradeUpdate(BigTrade bigTrade)
    {
    }

    public virtual void AddTick(Tick marketDataArg)
    {
        
    }

    public void AddCandles(List<global::SyveFen.Candle> candles)
    {
        RawCandles.AddRange(candles);
        
        foreach (var candle in candles)
            _candles.Add(candle.IndicatorCandle(tickSize));
    }

    /// <summary>
    /// Without an instrument, any change of calendar date counts as a new session. For example,
    /// 23:59 on one day and 00:01 on the next gives true.
    /// </summary>
    public bool IsNewSession(DateTime currTime, DateTime lastTime, bool calculationFrameLessMinute) 
        => _instrument is null ? currTime.Date != lastTime.Date : _instrument.IsNewSession(currTime, lastTime, calculationFrameLessMinute);

    public bool IsNewWeek(DateTime currTime, DateTime lastTime, bool calculationFrameLessMinute)
        => _instrument is null ? OBVENO.Types.TimeHelper.WeekNumber(currTime) != OBVENO.Types.TimeHelper.WeekNumber(lastTime) : _instrument.IsNewWeek(currTime, lastTime, calculationFrameLessMinute);

    /// <summary>
    /// The fallback compares only Month, so January of one year and January of the next count as
    /// the same month.
    /// </summary>
    public bool IsNewMonth(DateTime currTime, DateTime lastTime, bool calculationFrameLessMinute) 
        => _instrument is null ? currTime.Month != lastTime.Month : _instrument.IsNewMonth(currTime, lastTime, calculationFrameLessMinute);

    /// <summary>
    /// The fallback compares only the day of the month, so the 5th of two different months counts
    /// as the same day.
    /// </summary>
    public bool IsNewDay(DateTime currTime, DateTime lastTime, bool calculationFrameLessMinute) 
        => _instrument is null ? currTime.Day != lastTime.Day : _instrument.IsNewDay(currTime, lastTime, calculationFrameLessMinute);

    /// <summary>
    /// The fallback matches IsNewWeek, so without an instrument the two methods always agree.
    /// </summary>
    public bool IsNewTradingWeek(DateTime currTime, DateTime lastTime, bool calculationFrameLessMinute)
        => _instrument is null ? OBVENO.Types.TimeHelper.WeekNumber(currTime) != OBVENO.Types.TimeHelper.WeekNumber(lastTime) : _instrument.IsNewTradingWeek(currTime, lastTime, calculationFrameLessMinute);
    
    public bool IsNewTradingMonth(DateTime currTime, DateTime lastTime, bool calculationFrameLessMinute) 
        => _instrument is null ? currTime.Month != lastTime.Month : _instrument.IsNewTradingMonth(currTime, lastTime, calculationFrameLessMinute);
}
