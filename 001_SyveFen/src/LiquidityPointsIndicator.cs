using System;
using System.Collections.Generic;
using System.Drawing;
using OBVENO.Types;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

/// <summary>
/// Liquidity points: levels holding at least MinVolPercent of their bar's volume (and at least
/// Filter), coloured by the side that traded more there, sized by their share of the bar.
/// </summary>
public sealed class LiquidityPointsIndicator : Indicator
{
    private readonly Dictionary<int, List<ClusterPatternsIndicator.Hit>> _hits = new Dictionary<int, List<ClusterPatternsIndicator.Hit>>();

    public LiquidityPointsIndicator(ChartCore chart, LiquidityPointsSettings settings) : base(chart.Data.CandleCreator, settings.ToString(), chart)
    {
        Settings = settings.Clone();
        Settings.OnChange += delegate { lock (_hits) _hits.Clear(); Refresh(); };
    }

    public override void CalculateBar(int bar)
    {
        if (bar >= Candles.Count) return;
        var s = (LiquidityPointsSettings)Settings;
        var c = Candles[bar];
        var hits = new List<ClusterPatternsIndicator.Hit>();
        if (c.Volume > 0 && ClusterPatternsIndicator.InTime(c.BeginTime, s.TimeFrom, s.TimeTo))
            foreach (var kv in c.AllPrices)
            {
                var pi = kv.Value;
                if (pi == null || pi.Vol < s.Filter || pi.Vol * 100L < (long)s.MinVolPercent * c.Volume) continue;
                if (pi.Ask == pi.Bid && !s.ShowNeutralVolume) continue;
                hits.Add(new ClusterPatternsIndicator.Hit
                {
                    Price = kv.Key,
                    Value = pi.Vol,
                    Size = s.MinSize + (s.MaxSize - s.MinSize) * pi.Vol / c.Volume,
                    Color = pi.Ask > pi.Bid ? s.BuyColor : pi.Ask < pi.Bid ? s.SellColor : s.NeutralColor
                });
            }
        lock (_hits) _hits[bar] = hits;
    }

    public override void Draw(Graphics g, IPanel panel, ChartLayout layout, TimeAndSalesSettings vr)
    {
        var s = (LiquidityPointsSettings)Settings;
        ClusterPatternsIndicator.DrawHits(g, layout, vr, _hits, s.VisualType, s.VisualObjectsTransparency, s.Transparency, 1);
    }
}
