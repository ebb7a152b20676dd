using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OBVENO.Common.Logging;
using SyveFen;
using ObjectType = OBVENO.Indicators.ObjectType;
using OBVENO.Types;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

/// <summary>
/// Cluster search with pattern filters: marks price zones of BarsCount bars by PriceRange ticks
/// whose summed value lies in [Filter, MaxFilter] (MaxFilter 0 = no upper bound).
/// </summary>
public sealed class ClusterPatternsIndicator : Indicator
{
    /// <summary>One marker: bar's price (ticks), size in pixels, colour.</summary>
    public sealed class Hit { public int Price; public int Value; public int Size; public Color Color; public bool Down; }

    internal readonly Dictionary<int, List<Hit>> Hits = new Dictionary<int, List<Hit>>();

    public ClusterPatternsIndicator(ChartCore chart, ClusterPatternsSettings settings) : base(chart.Data.CandleCreator, settings.ToString(), chart)
    {
        Settings = settings.Clone();
        Settings.OnChange += delegate { lock (Hits) Hits.Clear(); Refresh(); };
    }

    internal static double LevelValue(PriceInfo p, MiddleClusterType t)
    {
        switch (t)
        {
            case MiddleClusterType.Bid: return p.Bid;
            case MiddleClusterType.Ask: return p.Ask;
            case MiddleClusterType.Delta: return p.Delta;
            case MiddleClusterType.Tick: return p.Ticks;
            case MiddleClusterType.Time: return p.Milliseconds;
            default: return p.Vol;
        }
    }

    internal static bool InTime(DateTime t, TimeSpan from, TimeSpan to)
    {
        var d = t.TimeOfDay;
        return from <= to ? d >= from && d <= to : d >= from || d <= to;
    }

    public override void CalculateBar(int bar)
    {
        if (bar >= Candles.Count) return;
        var s = (ClusterPatternsSettings)Settings;
        var c = Candles[bar];
        var hits = new List<Hit>();
        bool dirOk = s.Candledirection == ClusterPatternsSettings.CandleDirection.Any
            || (s.Candledirection == ClusterPatternsSettings.CandleDirection.Bullish ? c.Close > c.Open : c.Close < c.Open);
        if (dirOk && (!s.UseTimeFilter || InTime(c.BeginTime, s.TimeFrom, s.TimeTo)))
        {
            int first = Math.Max(0, bar - s.BarsCount + 1);
            for (int p = c.Low; p <= c.High; p++)
            {
                if (!PriceLocated(s, c, p)) continue;
                double value = 0; int vol = 0, ticks = 0, delta = 0;
                for (int b = first; b <= bar; b++)
                    for (int q = p; q < p + s.PriceRange; q++)
                    {
                        PriceInfo pi;
                        if (!Candles[b].AllPrices.TryGetValue(q, out pi) || pi == null) continue;
                        value += LevelValue(pi, s.Type); vol += pi.Vol; ticks += pi.Ticks; delta += pi.Delta;
                    }
                if (Math.Abs(value) < s.Filter || (s.MaxFilter != 0 && Math.Abs(value) > s.MaxFilter)) continue;
                int avg = ticks == 0 ? 0 : vol / ticks;
                if ((s.MinAverageTrade != 0 && avg < s.MinAverageTrade) || (s.MaxAverageTrade != 0 && avg > s.MaxAverageTrade)) continue;
                if (s.DeltaFilter != 0 && Math.Abs(delta) < s.DeltaFilter) continue;
                if (s.DeltaImbalance != 0 && (vol == 0 || Math.Abs(delta) * 100 / vol < s.DeltaImbalance)) continue;
                int size = s.FixedSizes || s.Filter <= 0 ? s.Size : (int)(Math.Abs(value) * s.Size / s.Filter);
                hits.Add(new Hit { Price = p, Value = (int)Math.Abs(value), Size = Math.Min(Math.Max(size, s.MinSize), s.MaxSize), Color = ColorHelper.To(s.Colorr) });
            }
            if (s.OnlyOneSelectionPerBar && hits.Count > 1)
                hits = new List<Hit> { hits.OrderByDescending(h => h.Value).First() };
        }
        lock (Hits) Hits[bar] = hits;
    }

    private static bool PriceLocated(ClusterPatternsSettings s, Candle c, int p)
    {
        bool high = c.High - p <= s.PipsFromHigh, low = p - c.Low <= s.PipsFromLow;
        switch (s.PriceLocation)
        {
            case ClusterPatternsSettings.Location.AtHigh: return high;
            case ClusterPatternsSettings.Location.AtLow: return low;
            case ClusterPatternsSettings.Location.AtHighOrLow: return high || low;
            case ClusterPatternsSettings.Location.UpperWick: return p > Math.Max(c.Open, c.Close);
            case ClusterPatternsSettings.Location.LowerWick: return p < Math.Min(c.Open, c.Close);
            default: return true;
        }
    }

    public override void Draw(Graphics g, IPanel panel, ChartLayout layout, TimeAndSalesSettings vr)
    {
        var s = (ClusterPatternsSettings)Settings;
        DrawHits(g, layout, vr, Hits, s.VisualType, s.VisualObjectsTransparency, s.Transparency, s.PriceRange);
    }

    /// <summary>Draws the visible bars' hits: the zone filled at cellTransparency, the marker at objTransparency (percent).</summary>
    internal static void DrawHits(Graphics g, ChartLayout layout, TimeAndSalesSettings vr, Dictionary<int, List<Hit>> all, ObjectType type, int objTransparency, int cellTransparency, int rows)
    {
        try
        {
            lock (all)
                for (int bar = vr.minTradeSize; bar >= Math.Max(0, vr.minTradeSize - vr.tickStep - 1); bar--)
                {
                    List<Hit> hits;
                    if (!all.TryGetValue(bar, out hits)) continue;
                    int x = layout.GetColumnCenter(bar, false);
                    foreach (var h in hits)
                    {
                        int y = layout.GetRowY(h.Price);
                        var color = Color.FromArgb(255 * (100 - objTransparency) / 100, h.Color);
                        if (cellTransparency < 100)
                        {
                            int top = layout.GetRowY(h.Price + rows - 1, true), bottom = layout.GetRowY(h.Price - 1, true);
                            g.FillRectangle(new SolidBrush(Color.FromArgb(255 * (100 - cellTransparency) / 100, h.Color)), layout.GetColumnCenter(bar, true), top, vr.candleCount, Math.Max(1, bottom - top));
                        }
                        var pen = new Pen(h.Color, 0.5f);
                        var brush = new SolidBrush(color);
                        var pt = new Point(x, y);
                        switch (type)
                        {
                            case ObjectType.Circle: case ObjectType.Ellipse: case ObjectType.Bubbles: g.DrawDotMarker(h.Size, pt, pen, brush); break;
                            case ObjectType.Triangle: g.DrawTriangleUpMarker(h.Size, pt, pen, brush); break;
                            case ObjectType.Rhombus: g.DrawDiamondMarker(h.Size, pt, pen, brush); break;
                            case ObjectType.Up_and_Down_Arrows: g.DrawArrowMarker(x, !h.Down, y, color); break;
                            default: g.DrawSquareMarker(h.Size, pt, pen, brush); break;
                        }
                    }
                }
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(typeof(ClusterPatternsIndicator), ex.Message);
        }
    }
}
