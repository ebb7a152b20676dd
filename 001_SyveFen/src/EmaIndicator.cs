/*
 * Plots an exponential moving average of a chosen candle price over the chart. The constructor
 * builds two series: a hidden one that holds each bar's input price and a visible line that holds
 * the average. It also keeps its own copy of the settings and hooks their change event to update
 * the dash style and refresh. For each bar, CalculateBar picks the input price, writes it to
 * series 0, then asks MovingCalculations for the average into series 1.
 */
using IndicatorsParameters = SyveFen.Indicators.IndicatorsParameters;
using System;
using SyveFen.Indicators;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using Color = System.Drawing.Color;

public sealed class EmaIndicator : Indicator
{
    #region Constructor

    public EmaIndicator(CandleCreator c, string second, IndicatorsParameters.EMASettings p) : 
        base(c, second)
    {
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());

        DataSerieses[0].VisualType = VisualMode.Hide;
        DataSerieses[1].VisualType = VisualMode.Line;

        DataSerieses[1].OverlayOnPrice = true;
        DataSerieses[1].LineDashStyle = p.Style;
        DataSerieses[1].ShowCurrentValue = false;
        // Bar 0 of the line starts as a gray zero.
        DataSerieses[1].SetValue(new Value { value = 0, Color = Color.Gray }, 0);

        Settings = p.Clone();

        // The handler is attached to the copy returned by Clone, so it reacts to changes made on
        // this indicator's Settings, not on p.
        Settings.OnChange += (sender,e) => OnLineStyleChanged();
    }
    #endregion

    #region Protected methods
    private void OnLineStyleChanged()
    {
        DataSerieses[1].LineDashStyle = ((IndicatorsParameters.EMASettings)Settings).Style;
        Refresh();
    }
    #endregion

    #region Overrides
    public override void CalculateBar(int bar)
    {
        try
        {
            var emaSetting = (IndicatorsParameters.EMASettings)Settings;

            // Close is the default: each later check can override it, and an InputType that
            // matches none of them keeps Close.
            int value = Candles[bar].Close;
            if (emaSetting.InputType == IndicatorsParameters.InputType.High)
                value = Candles[bar].High;
            if (emaSetting.InputType == IndicatorsParameters.InputType.Low)
                value = Candles[bar].Low;
            if (emaSetting.InputType == IndicatorsParameters.InputType.Open)
                value = Candles[bar].Open;
            if (emaSetting.InputType == IndicatorsParameters.InputType.MaxVolume)
                value = Candles[bar].MaxVolLevel.Price;
            if (emaSetting.InputType == IndicatorsParameters.InputType.MaxTick)
                value = Candles[bar].MaxTickLevel.Price;

            // Series 0 must hold this bar's input before the average below is computed from it.
            DataSerieses[0].GetValue(bar).value = value;

            var last = DataSerieses[1].GetValue(bar);
            last.value = MovingCalculations.CalcExponentialAverage(bar, DataSerieses[0], DataSerieses[1], emaSetting.period);
            last.Color = emaSetting.LineColor;

            DataSerieses[1].Width = emaSetting.width;

            CalculateMaxMin(bar);
        }
        catch(Exception ex)
        {
            // Any failure is only logged, so the bar can be left with partly updated values.
            this.LogDebug($"{ex.Message}");
        }
    }
    #endregion
}
