/*
 * Plots each candle's Ask as a positive value in one series and its Bid as a negative value in a
 * second series, coloured with the settings' buy and sell colours, so the two sit on opposite
 * sides of zero. Any settings change triggers a full Refresh.
 */
using System;
using System.Windows;
using System.Windows.Media;
using OBVENO.Common.Logging;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

public sealed class DeltaIndicator : Indicator
{
    public DeltaIndicator(CandleCreator instrument, string name, BidAskSettings settings)
        : base(instrument, name)
    {
        base.Settings = settings.Clone();
        base.DataSerieses.Add(new DataSeries());
        base.DataSerieses.Add(new DataSeries());
        IndicatorSettings indicatorSettings = base.Settings;
        indicatorSettings.OnChange += delegate
        {
            Refresh();
        };
    }

    public override void CalculateBar(int forBar)
    {
        try
        {
            // Bars at or past the candle count are skipped rather than indexed.
            if (forBar >= base.Candles.Count)
            {
                return;
            }
            base.DataSerieses[0].Values[forBar] = new Value
            {
                value = (double)base.Candles[forBar].Ask,
                Color = ((DeltaIndicatorSettings)base.Settings).BuyColor
            };
            base.DataSerieses[1].Values[forBar] = new Value
            {
                value = (double)(0.0 - base.Candles[forBar].Bid),
                Color = ((DeltaIndicatorSettings)base.Settings).SellColor
            };
            CalculateMaxMin(forBar);
        }
        catch (Exception ex)
        {
            // Errors are logged at debug level and swallowed, so the caller never sees them.
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }
}
