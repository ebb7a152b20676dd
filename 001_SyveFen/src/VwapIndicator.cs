/*
 * Computes a volume-weighted average price (VWAP) that restarts at each daily, weekly or monthly
 * boundary, with two pairs of standard-deviation bands around it, one bar at a time. CalculateBar
 * either restarts the running close×volume and volume sums, kept in two hidden series, or extends
 * them from the previous bar. It then stores the bar's squared distance from the VWAP and turns a
 * trailing window of those distances into the band offsets. Bars must be calculated in increasing
 * order, because each continuing bar reads the sums at bar - 1. A settings change restyles all
 * lines and calls Refresh.
 */
using IndicatorsParameters = SyveFen.Indicators.IndicatorsParameters;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using SyveFen.Indicators;
using SyveFen.Indicators.other;

public sealed class VwapIndicator : Indicator
{
    private ChartWindows.Instrument2 instrument;
    private readonly DataSeries upperBand1;
    private readonly DataSeries lowerBand1;
    private readonly DataSeries upperBand2;
    private readonly DataSeries lowerBand2;
    private readonly DataSeries vwapSeries;
    /// <summary>
    /// Hidden per-bar (Close - VWAP)² values that feed the band width.
    /// </summary>
    private DataSeries squaredDeviations;
    /// <summary>
    /// First bar of the current period; the deviation window never reaches back past it.
    /// </summary>
    private int sessionStartBar;
    /// <summary>
    /// Sum and count of squared deviations over the previous bars only. They are rebuilt just when
    /// the bar index changes, so recalculating the same bar reuses them and adds only that bar's
    /// fresh value.
    /// </summary>
    private double deviationSum;
    private int deviationCount;
    /// <summary>
    /// Starts at -1 so the first call always builds the window.
    /// </summary>
    private int lastCalculatedBar = -1;

    public VwapIndicator(CandleCreator candleCreator, string name, IndicatorsParameters.VWAPSettings vwapSettings, ChartWindows.Instrument2 instrument) : base(candleCreator, name)
    {
        this.instrument = instrument;
        // Order of Add fixes the indices used later: [0] price×volume sum, [1] volume sum, [2]–[5]
        // bands, [6] VWAP, [7] squared deviations.
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSeries vwap = new DataSeries();
        vwap.VisualType = VisualMode.Line;
        vwap.ShowCurrentValue = false;
        vwap.OverlayOnPrice = true;
        vwap.LineDashStyle = vwapSettings.Style;
        this.vwapSeries = vwap;
        DataSeries dataSeries = new DataSeries();
        dataSeries.VisualType = VisualMode.Line;
        dataSeries.ShowCurrentValue = false;
        dataSeries.OverlayOnPrice = true;
        dataSeries.LineDashStyle = vwapSettings.Style;
        this.upperBand1 = dataSeries;
        DataSerieses.Add(this.upperBand1);
        DataSeries dataSeries2 = new DataSeries();
        dataSeries2.VisualType = VisualMode.Line;
        dataSeries2.ShowCurrentValue = false;
        dataSeries2.OverlayOnPrice = true;
        dataSeries2.LineDashStyle = vwapSettings.Style;
        this.lowerBand1 = dataSeries2;
        DataSerieses.Add(this.lowerBand1);
        DataSeries dataSeries3 = new DataSeries();
        dataSeries3.VisualType = VisualMode.Line;
        dataSeries3.ShowCurrentValue = false;
        dataSeries3.OverlayOnPrice = true;
        dataSeries3.LineDashStyle = vwapSettings.Style;
        this.upperBand2 = dataSeries3;
        DataSerieses.Add(this.upperBand2);
        DataSeries dataSeries4 = new DataSeries();
        dataSeries4.VisualType = VisualMode.Line;
        dataSeries4.ShowCurrentValue = false;
        dataSeries4.OverlayOnPrice = true;
        dataSeries4.LineDashStyle = vwapSettings.Style;
        this.lowerBand2 = dataSeries4;
        DataSerieses.Add(this.lowerBand2);
        this.squaredDeviations = new DataSeries
        {
            VisualType = VisualMode.Hide,
            ShowCurrentValue = false,
            OverlayOnPrice = true
        };
        DataSerieses.Add(this.vwapSeries);
        DataSerieses.Add(this.squaredDeviations);
        DataSerieses[0].VisualType = VisualMode.Hide;
        DataSerieses[1].VisualType = VisualMode.Hide;
        this.vwapSeries.SetValue
        (
            new Value()
            {
                value = 0.0,
                Color = Color.Gray
            }, 0
        );
        this.Settings = vwapSettings.Clone();
        // Style changes made through Settings are pushed to the lines by OnSettingsChanged.
        this.Settings.OnChange += new EventHandler(this.OnSettingsChanged);
    }

    public override void CalculateBar(int bar)
    {
        try
        {
            IndicatorsParameters.VWAPSettings newSettings = (IndicatorsParameters.VWAPSettings)Settings;
            bool flag = false;
            // Bar 0 has no predecessor and always starts a period.
            if (bar > 0)
            {
                DateTime t = Candles[bar].BeginTime;
                DateTime t1 = Candles[bar - 1].BeginTime;
                // Weekly and monthly resets also need a new session, so they happen only on the
                // first session of a new week or month.
                if (instrument.IsNewSession(t1, t, true))
                {
                    if (newSettings.Type == IndicatorsParameters.VWAPSettings.VWAPPeriodType.Daily)
                    {
                        flag = true;
                    }
                    else if (newSettings.Type == IndicatorsParameters.VWAPSettings.VWAPPeriodType.Weekly)
                    {
                        if (instrument.IsNewWeek(t1, t, true))
                            flag = true;
                    }
                    else if (newSettings.Type == IndicatorsParameters.VWAPSettings.VWAPPeriodType.Monthly && instrument.IsNewMonth(t1, t, true))
                    {
                        flag = true;
                    }
                }
            }

            Value transformedValue = vwapSeries.GetValue(bar);
            // On a reset the sums hold only this bar, so the VWAP equals its close.
            if (bar == 0 || flag)
            {
                sessionStartBar = bar;
                double num8 = (double)Candles[bar].Close * (double)Candles[bar].Volume;
                DataSerieses[0].SetValue(new Value
                {
                    value = num8
                }, bar);
                DataSerieses[1].SetValue(new Value
                {
                    value = Candles[bar].Volume
                }, bar);
                transformedValue.Color = newSettings.LineColor;
                transformedValue.value = Candles[bar].Close;
                // Marks every line's start so a new period is not joined to the last point of the
                // previous one.
                upperBand1.GetValue(bar).IsStartOfLine = (upperBand2.GetValue(bar).IsStartOfLine = (transformedValue.IsStartOfLine = (lowerBand1.GetValue(bar).IsStartOfLine = (lowerBand2.GetValue(bar).IsStartOfLine = true))));
                vwapSeries.Width = newSettings.width;
            }
            else
            {
                // Cumulative volume. If it is still zero, the division below gives NaN or infinity
                // rather than throwing.
                double value = DataSerieses[1].GetValue(bar - 1).value + Candles[bar].Volume;
                DataSerieses[1].SetValue(new Value
                {
                    value = value
                }, bar);
                int xSum = Candles[bar].Volume;
                double arg = DataSerieses[0].GetValue(bar - 1).value;
                double arg2 = (double)Candles[bar].Close * (double)xSum;
                // The running sum is rounded to a whole number before it is stored, e.g. 1234.6
                // becomes 1235.
                double num9 = Convert.ToInt64(arg + arg2);
                DataSerieses[0].SetValue(new Value
                {
                    value = num9
                }, bar);
                // Example: close 10 with volume 100, then close 12 with volume 300, gives (1000 +
                // 3600) / 400 = 11.5.
                double num10 = num9 / value;
                transformedValue.value = num10;
            }

            // Uses this bar's VWAP, so it must run after the branch above.
            squaredDeviations.SetValue(new Value
            {
                value = Math.Pow(Candles[bar].Close - vwapSeries.GetValue(bar).value, 2.0)
            }, bar);

            // Example: period 3, bar 10, sessionStartBar 8. Bars 9 and 8 are counted, and the loop
            // stops at 7, so deviationCount is 2.
            if (lastCalculatedBar != bar)
            {
                int nextIndex = bar;
                lastCalculatedBar = bar;
                deviationSum = 0.0;
                deviationCount = 0;
                for (int i = 0; i < newSettings.period; i++)
                {
                    nextIndex--;
                    if (nextIndex < sessionStartBar) break;
                    deviationCount++;
                    deviationSum += squaredDeviations.GetValue(nextIndex).value;
                }
            }

            // The current bar is always included, so count is at least 1.
            int count = deviationCount + 1;
            double num = deviationSum + squaredDeviations.GetValue(bar).value;
            if (count != 0)
            {
                // Root mean square of the distances in the window, e.g. values 1, 4 and 4 give √3
                // ≈ 1.73.
                double v1StDev = Math.Sqrt(num / count);

                #region UPDATE CHART DOTS

                Value transformValue = this.upperBand1.GetValue(bar);
                // StDev scales the inner pair and StDev1 the outer pair. All four bands share
                // LineColor1 and LineWidth1.
                transformValue.value = transformedValue.value + v1StDev * newSettings.StDev;
                transformValue.Color = newSettings.LineColor1;
                upperBand1.Width = newSettings.LineWidth1;

                Value transformValue2 = lowerBand1.GetValue(bar);
                transformValue2.value = transformedValue.value - v1StDev * newSettings.StDev;
                transformValue2.Color = newSettings.LineColor1;
                this.lowerBand1.Width = newSettings.LineWidth1;

                Value transformValue3 = upperBand2.GetValue(bar);
                transformValue3.value = transformedValue.value + v1StDev * newSettings.StDev1;
                transformValue3.Color = newSettings.LineColor1;
                upperBand2.Width = newSettings.LineWidth1;

                Value transformValue4 = lowerBand2.GetValue(bar);
                transformValue4.value = transformedValue.value - v1StDev * newSettings.StDev1;
                transformValue4.Color = newSettings.LineColor1;
                lowerBand2.Width = newSettings.LineWidth1;

                #endregion
            }

            CalculateMaxMin(bar);
        }
        catch (Exception exception)
        {
            // Exceptions are only logged, so values written before the failure stay in the series.
            OBVENO.Common.Logging.LoggerHelper.LogDebug(this, exception.Message);
        }
    }

    private void OnSettingsChanged(object sender, EventArgs args)
    {
        DashStyle style = ((IndicatorsParameters.VWAPSettings)this.Settings).Style;
        lowerBand1.LineDashStyle = style;
        lowerBand2.LineDashStyle = style;
        vwapSeries.LineDashStyle = upperBand1.LineDashStyle = (upperBand2.LineDashStyle = style);
        // The window bound falls back to bar 0 until the next boundary is detected.
        sessionStartBar = 0;

        Refresh();
    }
}
