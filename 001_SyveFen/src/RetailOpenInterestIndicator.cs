using System;
using OBVENO.Common.Logging;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

/// <summary>
/// Open interest in its own pane: series 0 the bar's closing OI as a line (ShowCumulative),
/// series 1 the bar's OI range from MinOI to MaxOI (ShowHighLow).
/// </summary>
public sealed class RetailOpenInterestIndicator : Indicator
{
    public RetailOpenInterestIndicator(CandleCreator candleCreator, string name, RetailOpenInterestSettings settings, ChartCore chart) : base(candleCreator, name, chart)
    {
        Settings = settings.Clone();
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        ApplyVisual();
        Settings.OnChange += delegate { ApplyVisual(); MaxMinValues.Clear(); Refresh(); };
    }

    private void ApplyVisual()
    {
        var s = (RetailOpenInterestSettings)Settings;
        DataSerieses[0].VisualType = s.ShowCumulative ? VisualMode.Line : VisualMode.Hide;
        DataSerieses[0].Width = s.Width;
        DataSerieses[1].VisualType = s.ShowHighLow ? VisualMode.HighLow : VisualMode.Hide;
    }

    public override void CalculateBar(int bar)
    {
        try
        {
            if (bar >= Candles.Count) return;
            var s = (RetailOpenInterestSettings)Settings;
            var c = Candles[bar];
            DataSerieses[0].Values[bar] = new Value { value = c.OI, Color = s.LineColor };
            DataSerieses[1].Values[bar] = new Value
            {
                value = c.OI,
                Color = s.HighLow,
                AdditionalObj = new PriceBar { Open = bar > 0 ? Candles[bar - 1].OI : c.OI, High = c.MaxOI, Low = c.MinOI, Close = c.OI }
            };
            CalculateMaxMin(bar);
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }
}
