/*
 * Computes a moving average of a chosen candle price for each bar and draws it as a line over the
 * price chart. Series 0 stores the hidden per-bar inputs and series 1 the visible averages.
 * CalculateBar fills this bar's input and then passes both series to MovingCalculations to get the
 * average.
 */
using System;
using System.Drawing;

using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;

using OBVENO.Common.Logging;

using other = SyveFen.Indicators.other;

/// <summary>
/// Represents SMA.
/// </summary>
public sealed class SmaIndicator : Indicator
{
    public SmaIndicator(CandleCreator candles, string name, SMASettings inputType)
        : base(candles, name)
    {
        this.DataSerieses.Add(new other.DataSeries());
        this.DataSerieses.Add(new other.DataSeries());

        this.DataSerieses[0].VisualType = other.VisualMode.Hide;
        this.DataSerieses[1].VisualType = other.VisualMode.Line;
        this.DataSerieses[1].LineDashStyle = inputType.Style;
        this.DataSerieses[1].ShowCurrentValue = false;
        this.DataSerieses[1].OverlayOnPrice = true;
        // Seeds bar 0 with a gray zero so the line series has a value before any bar is
        // calculated.
        this.DataSerieses[1].SetValue(
            new other.Value
            {
                value = 0,
                Color = Color.Gray
            },
            0);

        // Settings are cloned, so later edits to the caller's SMASettings object do not reach this
        // indicator. Changes must go through this.Settings, whose OnChange handler updates the
        // dash style and recalculates through Refresh.
        this.Settings = inputType.Clone();
        this.Settings.OnChange += (sender, args) =>
        {
            this.DataSerieses[1].LineDashStyle = ((SMASettings)this.Settings).Style;
            this.Refresh();
        };
    }

    public override void CalculateBar(int bar)
    {
        try
        {
            var settings = (SMASettings)this.Settings;
            // Close is the default input. The following checks replace it with High, Low, Open, or
            // the price of the max-volume or max-tick level.
            var inputVal = this.Candles[bar].Close;
            if (settings.InputType == InputType.High)
            {
                inputVal = this.Candles[bar].High;
            }

            if (settings.InputType == InputType.Low)
            {
                inputVal = this.Candles[bar].Low;
            }

            if (settings.InputType == InputType.Open)
            {
                inputVal = this.Candles[bar].Open;
            }

            if (settings.InputType == InputType.MaxVolume)
            {
                inputVal = this.Candles[bar].MaxVolLevel.Price;
            }

            if (settings.InputType == InputType.MaxTick)
            {
                inputVal = this.Candles[bar].MaxTickLevel.Price;
            }

            this.DataSerieses[0].GetValue(bar).value = inputVal;
            var smaValue = this.DataSerieses[1].GetValue(bar);
            // Series 0 must already hold this bar's input before this call, which receives both
            // series and the period.
            smaValue.value = MovingCalculations.CalcSmoothedAverage(bar, this.DataSerieses[0], this.DataSerieses[1], settings.period);
            smaValue.Color = settings.LineColor;
            this.DataSerieses[1].Width = settings.width;
            this.CalculateMaxMin(bar);
        }
        catch (Exception ex)
        {
            // Errors are logged at debug level and swallowed. A failing bar keeps whatever values
            // it had, and no exception reaches the caller.
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }
}
