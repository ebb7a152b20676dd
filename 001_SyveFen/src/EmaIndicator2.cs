/*
 * Computes an adaptive moving average of each bar's median price, (High + Low) / 2. A smoothed
 * efficiency ratio is kept in hidden series 0, and the average itself in series 1, which is drawn
 * as a line over price. Each bar reads the bar-1 values of both series, so bars must be calculated
 * in ascending order. Any change to the cloned settings triggers Refresh.
 */
using System;

public sealed class EmaIndicator2 : SyveFen.Indicators.Indicator
{
    public EmaIndicator2(CandleCreator candleCreator, string name, SyveFen.Indicators.IndicatorsParameters.adEMASettings settings) : base(candleCreator, name)
    {
        DataSerieses.Add(new SyveFen.Indicators.other.DataSeries());
        DataSerieses.Add(new SyveFen.Indicators.other.DataSeries());
        DataSerieses[0].VisualType = SyveFen.Indicators.other.VisualMode.Hide;
        DataSerieses[1].VisualType = SyveFen.Indicators.other.VisualMode.Line;
        DataSerieses[1].OverlayOnPrice = true;
        DataSerieses[1].ShowCurrentValue = false;
        DataSerieses[1].SetValue(new SyveFen.Indicators.other.Value
        {
            value = 0.0,
            Color = settings.LineColor
        }, 0);

        this.Settings = settings.Clone();
        this.Settings.OnChange += new EventHandler(delegate (object sender, EventArgs args) { this.Refresh(); });
    }
    public override void CalculateBar(int bar)
    {
        try
        {
            SyveFen.Indicators.IndicatorsParameters.adEMASettings emaSettings = (SyveFen.Indicators.IndicatorsParameters.adEMASettings)this.Settings;
            // Bars below Period+1 are left unset, and the first computed bar is exactly Period+1.
            if (bar >= emaSettings.Period + 1)
            {
                double sumOfChanges = 0.0;
                // Sums Period-1 absolute bar-to-bar changes over bars bar-Period+1 through bar,
                // the same span as the net change below; for example, Period 10 sums 9 steps.
                for (int i = 0; i < emaSettings.Period - 1; i++)
                {
                    int index = bar - i;
                    sumOfChanges += Math.Abs(this.GetMedianPrice(index) - this.GetMedianPrice(index - 1));
                }
                double change = Math.Abs(this.GetMedianPrice(bar) - this.GetMedianPrice(bar - emaSettings.Period + 1));
                // Efficiency starts at 1 on the first computed bar, then moves a third of the way
                // toward change/sumOfChanges; a previous value of 0.6 and a ratio of 0.9 give 0.7.
                double efficiency = (bar == emaSettings.Period + 1) ? 1.0 : (this.DataSerieses[0].GetValue(bar - 1).value + (change / sumOfChanges - this.DataSerieses[0].GetValue(bar - 1).value) / 3.0);
                this.DataSerieses[0].GetValue(bar).value = efficiency;
                // The weight of the new price is efficiency*0.1, so at efficiency 1 it gets 10%.
                // The first bar seeds the average with the price itself.
                double emaValue = (bar == emaSettings.Period + 1) ? this.GetMedianPrice(bar) : (this.GetMedianPrice(bar) * efficiency * 0.1 + (1.0 - efficiency * 0.1) * this.DataSerieses[1].GetValue(bar - 1).value);
                SyveFen.Indicators.other.Value value;
                value = this.DataSerieses[1].GetValue(bar);
                value.value = emaValue;
                value.Color = emaSettings.LineColor;
                this.DataSerieses[1].Width = emaSettings.width;
                this.CalculateMaxMin(bar);
            }
        }
        catch (Exception ex)
        {
            OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message);
        }
    }
    private double GetMedianPrice(int index)
    {
        // The midpoint of the bar's High and Low.
        double value = (double)(this.Candles[index].High + this.Candles[index].Low) / 2.0;
        return value;
    }
}
