using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using OBVENO.Common.Logging;
using OBVENO.Types;
using SyveFen;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

/// <summary>
/// Max level: over the bars of the chosen interval, the price whose summed cluster value (Type)
/// is the largest, drawn as a horizontal line across the price area.
/// </summary>
public sealed class LevelPanelIndicator : Indicator
{
    private int _price = -1;
    private double _value;

    public LevelPanelIndicator(CandleCreator candleCreator, string name, MaxLevelSettings settings, ChartCore chart) : base(candleCreator, name, chart)
    {
        Settings = settings.Clone();
        Settings.OnChange += delegate { _price = -1; Refresh(); };
    }

    internal static double LevelValue(PriceInfo p, WideClusterType t)
    {
        switch (t)
        {
            case WideClusterType.Bid: return p.Bid;
            case WideClusterType.Ask: return p.Ask;
            case WideClusterType.PositiveDelta: return p.Delta;
            case WideClusterType.NegativeDelta: return -p.Delta;
            case WideClusterType.Tick: return p.Ticks;
            case WideClusterType.Time: return p.Milliseconds;
            default: return p.Vol;
        }
    }

    /// <summary>Whether a bar's date falls in the interval, counted back from the last bar's date.</summary>
    internal static bool InInterval(DateTime day, DateTime last, APInterval interval)
    {
        DateTime week = last.AddDays(-(int)last.DayOfWeek), month = new DateTime(last.Year, last.Month, 1);
        switch (interval)
        {
            case APInterval.CurrentDay: return day == last;
            case APInterval.LastDay: return day == last.AddDays(-1);
            case APInterval.CurrentWeek: return day >= week;
            case APInterval.LastWeek: return day >= week.AddDays(-7) && day < week;
            case APInterval.CurrentMonth: return day >= month;
            case APInterval.LastMonth: return day >= month.AddMonths(-1) && day < month;
            default: return true;
        }
    }

    public override void CalculateBar(int bar)
    {
        // The level spans many bars, so it is worked out once the last bar is reached.
        if (bar != Candles.Count - 1) return;
        var s = (MaxLevelSettings)Settings;
        var sums = new Dictionary<int, double>();
        DateTime last = Candles[bar].BeginTime.Date;
        for (int i = 0; i <= bar; i++)
        {
            if (!InInterval(Candles[i].BeginTime.Date, last, s.Interval)) continue;
            foreach (var kv in Candles[i].AllPrices)
            {
                double v;
                sums.TryGetValue(kv.Key, out v);
                sums[kv.Key] = v + LevelValue(kv.Value, s.Type);
            }
        }
        int price = -1; double max = double.MinValue;
        foreach (var kv in sums)
            if (kv.Value > max) { max = kv.Value; price = kv.Key; }
        _price = price;
        _value = max;
    }

    public override void Draw(Graphics g, IPanel panel, ChartLayout layout, TimeAndSalesSettings vr)
    {
        try
        {
            if (_price < 0) return;
            var s = (MaxLevelSettings)Settings;
            var color = ColorHelper.To(s.Color);
            int y = layout.GetRowY(_price);
            g.DrawLine(new Pen(color, s.Width), 0, y, layout.plotArea.Width, y);
            if (s.ShowText)
                g.DrawString(_value.ToString(CultureInfo.InvariantCulture), vr.labelFont, new SolidBrush(color), 0, y - vr.labelFont.Height);
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }
}
