using System;
using System.Collections.Generic;
using System.Drawing;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

/// <summary>
/// Delta pattern: a big-delta bar (|Delta| >= BigDelta) that follows, within MaxDeltaDistance bars,
/// an opposite small-delta bar (|Delta| >= SmallDelta) whose strongest delta cell lies within
/// NumberOfCells ticks of its own (the common delta cell), on the side of the MaPeriod close SMA.
/// The marker sits at the common cell's price plus ShiftEntry ticks.
/// </summary>
public sealed class DeltaPatternIndicator : Indicator
{
    private readonly Dictionary<int, List<ClusterPatternsIndicator.Hit>> _hits = new Dictionary<int, List<ClusterPatternsIndicator.Hit>>();

    public DeltaPatternIndicator(CandleCreator candleCreator, string name, DeltaPatternSettings settings) : base(candleCreator, name)
    {
        Settings = settings.Clone();
        Settings.OnChange += delegate { lock (_hits) _hits.Clear(); Refresh(); };
    }

    public override void CalculateBar(int bar)
    {
        if (bar >= Candles.Count) return;
        var s = (DeltaPatternSettings)Settings;
        var c = Candles[bar];
        var hits = new List<ClusterPatternsIndicator.Hit>();
        int period = Math.Min(Math.Max(1, s.MaPeriod), bar + 1);
        double sma = 0;
        for (int i = bar - period + 1; i <= bar; i++) sma += Candles[i].Close;
        sma /= period;
        bool buy = c.Delta >= s.BigDelta && c.Close > sma, sell = c.Delta <= -s.BigDelta && c.Close < sma;
        if (buy || sell)
        {
            int cell = buy ? c.MaxPositiveDeltaLevelPrice : c.MaxNegativeDeltaLevelPrice;
            for (int j = bar - 1; j >= Math.Max(0, bar - s.MaxDeltaDistance); j--)
            {
                var p = Candles[j];
                bool opposite = buy ? p.Delta <= -s.SmallDelta : p.Delta >= s.SmallDelta;
                int pCell = buy ? p.MaxNegativeDeltaLevelPrice : p.MaxPositiveDeltaLevelPrice;
                if (!opposite || Math.Abs(pCell - cell) > s.NumberOfCells) continue;
                hits.Add(new ClusterPatternsIndicator.Hit
                {
                    Price = cell + (buy ? s.ShiftEntry : -s.ShiftEntry),
                    Value = Math.Abs(c.Delta),
                    Size = s.FixedSizes ? s.Size : Math.Max(1, s.Size * Math.Abs(c.Delta) / Math.Max(1, s.BigDelta)),
                    Color = s.BuyColor,
                    Down = sell
                });
                break;
            }
        }
        lock (_hits) _hits[bar] = hits;
    }

    public override void Draw(Graphics g, IPanel panel, ChartLayout layout, TimeAndSalesSettings vr)
    {
        ClusterPatternsIndicator.DrawHits(g, layout, vr, _hits, ((DeltaPatternSettings)Settings).VisualType, 0, 100, 1);
    }
}
