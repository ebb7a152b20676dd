/*
 * Groups chart candles into fixed time periods of ExternalPeriod minutes (40320 is treated as a
 * calendar month) and keeps one histogram drawing per period, tracking its price range and how
 * much of the period it covers. CalculateBar rebuilds everything on its first call and afterwards
 * extends only the newest period, while a settings change deletes all histograms and rebuilds
 * them. Live ticks, rescaled to the chart scale, go to the newest histogram. Rebuilds and per-bar
 * work hold _locker, and because Monitor is reentrant the nested locking in RecalculateAllItems
 * does not block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using SyveFen.Chartingg;
using SyveFen.Indicators.IndicatorsParameters;
using OBVENO.Common.Logging;
using OBVENO.Types;
using ChartWindows;

internal sealed class MarketProfileIndicator : SyveFen.Indicators.Indicator
{
    private ChartCore _core;
    /// <summary>
    /// Histograms in period order; the last entry is the period still being filled.
    /// </summary>
    private List<SyveFen.DrawingObjects.CustomHistogramm> _rects = new List<SyveFen.DrawingObjects.CustomHistogramm>();
    /// <summary>
    /// Histogram that receives new candles and live ticks, normally the last entry of _rects.
    /// </summary>
    private SyveFen.DrawingObjects.CustomHistogramm _lastItem;
    private object _locker = new object();
    /// <summary>
    /// Last candle index reached by a full rebuild; CalculateBar skips indices below it.
    /// </summary>
    private int _lastIndex;
    private bool _firstCalc = true;

    public MarketProfileIndicator(CandleCreator chart, MarketProfiliesSettings settiings, ChartCore core)
        : base(chart, settiings.ToString())
    {
        _core = core;
        Settings = settiings.Clone();
        OnTopOfPrice = settiings.OnTop;

        // Any settings change triggers a full delete-and-rebuild through UpdateIndicator.
        Settings.OnChange += (s, e) => { UpdateIndicator(); };

        // Without an instrument no tick handler is registered, so the histograms only change on
        // recalculation.
        if (core.Data.Instrument == null)
            return;
        
        core.Data.Instrument.AddTicksHandler(new Instrument2.HandlerWrapper(OnTicks));
    }

    /// <summary>
    /// Ticks are dropped in history-only mode or before the first histogram exists; with a chart
    /// scale of 1 they are passed through unscaled.
    /// </summary>
    private void OnTicks(List<Tick> vvv)
    {
        if (!_core.Data.IsHistoryOnly)
        {
            if (_lastItem != null)
            {
                var ticks = new List<Tick>();
                foreach(var tick in vvv)
                {
                    var newTick = _core.Parameters.ChartScale == 1 ? tick : tick.ScaleIt(_core.Parameters.ChartScale, _core.Parameters.ScaleByLowerValue);
                    
                    ticks.Add(newTick);
                }
                
                _lastItem.AddTick(ticks);
            }
        }
    }

    private void UpdateIndicator()
    {
        OnTopOfPrice = ((MarketProfiliesSettings)Settings).OnTop;
        bool l = false;
        try
        {
            Monitor.Enter(_locker, ref l);
            // Resetting _lastIndex and deleting the old drawings before the rebuild keeps stale
            // histograms from staying on the chart.
            _lastIndex = 0;
            _rects.ForEach(x => x.Delete());
            _rects.Clear();
            RecalculateAllItems();
        }
        finally
        {
            if (l)
                Monitor.Exit(_locker);
        }
    }

    /// <summary>
    /// Builds a histogram for the period containing the candle, starting with that candle's
    /// low/high and with both positions set to index.
    /// </summary>
    private SyveFen.DrawingObjects.CustomHistogramm CreateNewItem(MarketProfiliesSettings settings, SyveFen.Candle candle, int index)
    {
        var fromDateTime = GetFromDateTime(candle.BeginTime, settings.ExternalPeriod);
        // End is the last millisecond of the period, e.g. period 60 starting 10:00 gives
        // 10:59:59.999.
        var toDateTime = fromDateTime.AddMinutes(settings.ExternalPeriod).AddMilliseconds(-1);
        if (settings.ExternalPeriod == 40320)
        {
            // From the 1st of any month, adding 33 days always lands in the next month, so its 1st
            // minus 1 ms is the month's last instant, e.g. Jan 1 gives Jan 31 23:59:59.999.
            var newDate = fromDateTime.AddDays(33);
            toDateTime = new DateTime(newDate.Year, newDate.Month, 1).AddMilliseconds(-1);
        }
        var result = new SyveFen.DrawingObjects.CustomHistogramm(_core)
        {
            ShowGrid = settings.ShowGrid,
			GridColor = settings.gridColor,
			FullLine = settings.FullLine,
			UseFilter = settings.UseFilter,
			MaxFilter = settings.MaxFilter,
			MinFilter = settings.MinFilter,
			MaxLeveltype = settings.MaxLeveltype,
			FilterColor = settings.FilterColor,

            SetDefaults = false,
            ShowMaximumLevel = settings.ShowMaximumLevel,
            MaxLevelColor = settings.MaxLevelColor, 
            CustomProportion = settings.CustomProportion,
            ValueAreaColor = settings.ValueAreaColor,
            ValueAreaOpacility = settings.ValueAreaOpacility,
            MaxLevelOpacility = settings.MaxLevelOpacility,
            LinesColor = settings.LinesColor,
            ShowValues = settings.ShowValues,

            RealTimeMode = false,
            Selected = false, 
            _color = settings._color,
            _areaColor = settings._areaColor,
            _textcolor = settings._textcolor,
            _linesColor = settings._linesColor,
            AreaColor = settings.AreaColor,
            Opacility = settings.AreaOpacility,
            ProfileOpacility = settings.ProfileOpacility,
            
            VisualizationMode = settings.VisualizationMode,
            Type = settings.Type,
            ShowValueArea = settings.ShowValueArea,

            _lastScale = _core.Parameters.ChartScale,
            _firstTime = candle.BeginTime,
            _secondTime = toDateTime,
            FirstPrice = candle.Low,
            SecondPrice = candle.High,
            IsUnderCursor = false,
            FirstPos = index,
            SecondPos = index,
            UseAdditionalProportion = true,
            ShowCumulativeVaues = settings.ShowCumulativeVaues,
        };
        return result;
    }

    /// <summary>
    /// Walks every candle in order, then calls UpdateCandle on each histogram; an exception stops
    /// the walk silently.
    /// </summary>
    private void RecalculateAllItems()
    {
        bool l = false;
        try
        {
            Monitor.Enter(_locker, ref l);
            try
            {
                var settings = (MarketProfiliesSettings)Settings;
                for (int i = 0; i < Candles.Count; i++)
                {
                    RecalculateItem(i, settings);
                    _lastIndex = i;
                }
                foreach (var x in _rects)
                {
                    x.UpdateCandle();
                }
            }
            catch
            {
            }
        }
        finally
        {
            if (l)
                Monitor.Exit(_locker);
        }
    }

    private void RecalculateItem(int index, MarketProfiliesSettings settings)
    {
        try
        {
            if (_rects.Count == 0)
            {
                _lastItem = CreateNewItem(settings, Candles[index], index);
                _rects.Add(_lastItem);
            }

            // Same period start as CreateNewItem uses, so a candle whose period starts at or after
            // the current end opens a new histogram.
            var ftime = GetFromDateTime(Candles[index].BeginTime, settings.ExternalPeriod);

            if (ftime >= _lastItem._secondTime)
            {
                if (_rects.Count != 0 && index > 0)
                {
                    // The previous histogram is closed at the prior candle and stops using the
                    // additional proportion.
                    _lastItem.SecondPos = index - 1;
                    _rects[_rects.Count - 1].UseAdditionalProportion = false;
                }

                _lastItem = CreateNewItem(settings, Candles[index], index);
                _rects.Add(_lastItem);
            }

            if (Candles[index].Low < _lastItem.FirstPrice)
                _lastItem.FirstPrice = Candles[index].Low;
            if (Candles[index].High > _lastItem.SecondPrice)
                _lastItem.SecondPrice = Candles[index].High;

            _lastItem.SecondPos = index;

            // Coverage is the span between the first and last candle start times as a percent of
            // the period, e.g. 30 minutes within a 60-minute period gives 1800*100/3600 = 50,
            // clamped to 1..100.
            var seconds = (Candles[_rects[_rects.Count - 1].SecondPos].BeginTime - Candles[_rects[_rects.Count - 1].FirstPos].BeginTime).TotalSeconds;
            var d = seconds * 100d / (settings.ExternalPeriod * 60);
            if (d > 100) d = 100;
            if (d < 1) d = 1;
            // A histogram holding a single candle start time is shown as 100 percent.
            if (Candles[_rects[_rects.Count - 1].SecondPos].BeginTime == Candles[_rects[_rects.Count - 1].FirstPos].BeginTime) d = 100;
            _rects[_rects.Count - 1].PercentComplete = d;
        }
        catch (Exception e)
        {
            LoggerHelper.LogDebug(this, e.Message);
        }
    }

    public override void CalculateBar(int index)
    {
        try
        {
            bool l = false;
            try
            {
                Monitor.Enter(_locker, ref l);

                // The first call ignores index and builds all histograms from every candle.
                if (_firstCalc)
                {
                    _firstCalc = false;
                    RecalculateAllItems();
                    return;
                }

                // _lastIndex is not advanced here, so a repeated call for the newest bar
                // reprocesses it; RecalculateItem only widens ranges and moves SecondPos, so that
                // is harmless.
                if (index >= _lastIndex)
                    RecalculateItem(index, (MarketProfiliesSettings)Settings);
            }
            finally
            {
                if (l)
                    Monitor.Exit(_locker);
            }
        }
        catch (Exception e)
        {
            LoggerHelper.LogDebug(this, e.Message);
        }
    }

    private DateTime GetFromDateTime(DateTime dt, int period)
    {
        // Period boundaries are computed in the instrument's time zone, shifted by TimeZoneOffset
        // hours.
        dt = dt.AddHours(_core.Data.Instrument.TimeZoneOffset);
        if (period == 40320)
            return new DateTime(dt.Year, dt.Month, 1);

        var t1 = dt;
        t1 = t1.AddMilliseconds(-t1.Millisecond);
        t1 = t1.AddSeconds(-t1.Second);
        // Minutes since DateTime.MinValue modulo the period give the offset into the current
        // period, e.g. period 15 at 10:37 gives 7, so the result is 10:30.
        var part = Convert.ToInt32((t1 - new DateTime()).TotalMinutes % period);
        var t = t1.AddMinutes(-part);

        return t;
    }

    public override void Delete()
    {
        try
        {
            // Errors while unsubscribing or deleting drawings are ignored so that base.Delete
            // still runs.
            _core.Data.Instrument.RemoveTicksHandler(new Instrument2.HandlerWrapper(OnTicks));
            _rects.ForEach(x => x.Delete());
            _rects.Clear();
        }
        catch { }
        base.Delete();
    }

    /// <summary>
    /// Only the histograms are painted; the panel, layout and chart-area arguments are not used.
    /// </summary>
    public override void Draw(Graphics dc, SyveFen.Indicators.other.IPanel panel, ChartLayout chart, TimeAndSalesSettings chartArea)
    {
        foreach (var imbalance in _rects)
        {
            imbalance.Draw(dc);
        }
    }
}
