/*
 * Loads per-instrument-class presets from delimited text into a static table, and computes a chain
 * of per-bar series for the chart. The constructor copies a matching preset into the caller's LRS
 * settings and records a warning when the chart type or timeframe text differs from the preset.
 * The settings are then cloned, and fifteen series are registered. CalculateBar works through
 * scaled closes, a linear-regression slope, bar colouring, two EMAs and their difference, and a
 * smoothed 0–100 strength value derived from that difference's gains and losses. It adds signal
 * dots where the slope crosses the preset levels against the direction of the close. Changing the
 * settings clears every series and refreshes, and presets only affect indicators constructed after
 * LoadSettings has filled the table.
 */
using IndicatorsParameters = SyveFen.Indicators.IndicatorsParameters;
using System;
using System.Collections.Generic;
using System.Linq;
using SyveFen;
using SyveFen.Indicators;
using SyveFen.Indicators.other;

public sealed class TimeSalesIndicator : SyveFen.Indicators.Indicator
{
    /// <summary>
    /// Shared by every instance and keyed by the first field of each record, so all indicators for
    /// the same instrument class see the same preset.
    /// </summary>
    private static Dictionary<string, SettingsLabel> presets = new Dictionary<string, SettingsLabel>();
    /// <summary>
    /// Splits the text into records on '~' and each record into fields on ';'. Record 0 is never
    /// parsed. An exception inside one record, such as non-numeric text for Convert.ToInt32 or a
    /// missing field index, is swallowed by the inner catch, and only that record is dropped.
    /// </summary>
    public static void LoadSettings(string text)
    {
        int index = default(int);
        string[] lines = default(string[]);
        try
        {
            text = text.Replace(Environment.NewLine, ResourceStrings.LookupString(-1879464921));
            char[] separators = {'~'};
            string[] parts =
                text.Split(separators);
            lines = parts;
            int start = 0;
            index = start;
            while (index < Enumerable.Count<string>(lines))
            {
                try
                {
                    if (index == 0)
                    {
                    }
                    else
                    {
                        string[] fields;
                        SettingsLabel created, preset;
                        var line = lines[index];
                        fields = line.Split(';');
                        // Records with fewer than eight fields are skipped without any error.
                        if (Enumerable.Count<string>(fields) < 8)
                        {
                        }
                        else
                        {
                            // Example: "K;1;2;3;4;5;6;7;S;M" gives key K, Step 1, Offset 2, Limit
                            // 3, Threshold 4, Padding 5, Spacing 6, Margin 7, Suffix S and Mode M.
                            created = new SettingsLabel()
                            {
                                Step = Convert.ToInt32(fields[1]),
                                Offset = Convert.ToInt32(fields[2]),
                                Limit = Convert.ToInt32(fields[3]),
                                Threshold = Convert.ToInt32(fields[4]),
                                Padding = Convert.ToInt32(fields[5]),
                                Spacing = Convert.ToInt32(fields[6]),
                                Margin = Convert.ToInt32(fields[7]),
                                Suffix = fields[8],
                                Mode = fields[9]
                            };
                            preset = created;
                            // A key that appears again replaces the earlier preset, so the last
                            // record for a key wins.
                            if (!presets.ContainsKey(fields[0]))
                            {
                                presets.Add(fields[0], preset);
                            }
                            else
                            {
                                presets[fields[0]] = preset;
                            }
                        }
                    }
                }
                catch
                {
                }

                // This runs after a failed record as well, because the inner catch has already
                // absorbed the error.
                index++;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Stays empty unless the constructor finds that the chart does not match the preset's mode and
    /// suffix.
    /// </summary>
    private string warningMessage = string.Empty;

    /// <summary>
    /// Starts at -1 so that the first call for any non-negative bar is computed. It is updated
    /// before the calculation runs, so a bar whose calculation threw is not retried with the same
    /// argument.
    /// </summary>
    private int lastCalculatedBar = -1;

    /// <summary>
    /// Presets are applied to the caller's settings object before it is cloned at the end, so the
    /// caller's instance also keeps the preset values.
    /// </summary>
    public TimeSalesIndicator(CandleCreator candleCreator, string name, IndicatorsParameters.LRSSettings settings, ChartWindows.Instrument2 instrument, SyveFen.Chartingg.ChartCore chart) : base(candleCreator, name)
    {
        SettingsLabel preset = default(SettingsLabel);
        try
        {
            // If the instrument class has no preset, the settings pass through unchanged and no
            // warning is set.
            if (presets.ContainsKey(instrument.Class))
            {
                this.Chart = chart;
                var stored = presets[instrument.Class];
                preset = stored;
                // Preset-to-setting mapping: Padding→Length, Limit→EMA1, Threshold→EMA2,
                // Spacing→POfLinReg, Margin→POfSlope, Step→H_lvl, Offset→L_lvl.
                settings.Length = preset.Padding;
                settings.EMA1 = preset.Limit;
                settings.EMA2 = preset.Threshold;
                settings.POfLinReg = preset.Spacing;
                settings.POfSlope = preset.Margin;
                settings.H_lvl = preset.Step;
                settings.L_lvl = preset.Offset;
                // The preset's Mode selects which chart check applies. When it differs from the
                // looked-up string, the chart must be RangeUS with the composite timeframe text.
                // Otherwise it must be RangeXV, with RangePeriod.ToString() equal to Suffix.
                if (preset.Mode != ResourceStrings.LookupString(-1879464716))
                {
                    object[] parts = new object[5];
                    parts[0] = Chart.Parameters.rangeUsBars;
                    parts[1] = ResourceStrings.LookupString(-1879445994);
                    parts[2] = Chart.Parameters.TickTrend;
                    parts[3] = ResourceStrings.LookupString(-1879445994);
                    parts[4] = Chart.Parameters.TickReversal;
                    // Timeframe text is rangeUsBars, TickTrend and TickReversal joined by one looked-up separator,
                    // matched against Suffix as a whole string.
                    var timeFrame = (string.Concat(parts));
                    // Either a different chart type or a different timeframe text is enough to set
                    // the warning.
                    if (Chart.Parameters.ChartType != ChartPeriod.RangeUS ||
                        timeFrame != preset.Suffix)
                    {
                        this.warningMessage = ResourceStrings.LookupString(-1879464812) + preset.Message;
                    }
                }
                else if (Chart.Parameters.ChartType != ChartPeriod.RangeXV || Chart.Parameters.RangePeriod.ToString() !=
                         preset.Suffix)
                {
                    // In this branch the preset's message is wrapped between two looked-up strings
                    // rather than only prefixed.
                    this.warningMessage =
                        ResourceStrings.LookupString(-1879464738) +
                        preset.Message +
                        ResourceStrings.LookupString(-1879464800);
                }
            }
        }
        catch
        {
        }

        // The series are built even if preset handling threw, since that block's catch swallows
        // everything. Only the signal dots, arrows and paint bars have visible modes; the rest
        // hold intermediate values.
        this.scaledCloseSeries = new DataSeries();
        this.scaledCloseSeries.VisualType = VisualMode.Hide;
        this.linRegSeries = new DataSeries();
        this.linRegSeries.VisualType = VisualMode.Hide;
        this.slopeSeries = new DataSeries()
        {
            OverlayOnPrice = false,
            VisualType = VisualMode.Hide
        };
        this.fastEmaSeries = new DataSeries()
        {
            VisualType = VisualMode.Hide,
            OverlayOnPrice = true
        };
        this.slowEmaSeries = new DataSeries();
        this.slowEmaSeries.VisualType = VisualMode.Hide;
        this.emaDifferenceSeries = new DataSeries()
        {
            OverlayOnPrice = false,
            VisualType = VisualMode.Hide,
            Digits = 10
        };
        this.gainSeries = new DataSeries();
        this.gainSeries.VisualType = VisualMode.Hide;
        this.lossSeries = new DataSeries();
        this.lossSeries.VisualType = VisualMode.Hide;
        this.averageLossSeries = new DataSeries();
        this.averageLossSeries.VisualType = VisualMode.Hide;
        this.averageGainSeries = new DataSeries();
        this.averageGainSeries.VisualType = VisualMode.Hide;
        this.smoothedStrengthSeries = new DataSeries()
        {
            OverlayOnPrice = false,
            VisualType = VisualMode.Hide
        };
        this.strengthSeries = new DataSeries();
        this.strengthSeries.VisualType = VisualMode.Hide;
        this.signalDotsSeries = new DataSeries()
        {
            VisualType = VisualMode.Dots,
            OverlayOnPrice = true
        };
        this.arrowsSeries = new DataSeries()
        {
            VisualType = VisualMode.Arrows,
            OverlayOnPrice = true
        };
        this.paintBarsSeries = new DataSeries()
        {
            VisualType = VisualMode.PaintBars,
            OverlayOnPrice = true
        };
        // Registration in DataSerieses is what lets OnSettingsChanged clear every series,
        // intermediates included.
        DataSerieses.Add(scaledCloseSeries);
        DataSerieses.Add(linRegSeries);
        DataSerieses.Add(slopeSeries);
        DataSerieses.Add(fastEmaSeries);
        DataSerieses.Add(slowEmaSeries);
        DataSerieses.Add(emaDifferenceSeries);
        DataSerieses.Add(gainSeries);
        DataSerieses.Add(lossSeries);
        DataSerieses.Add(averageLossSeries);
        DataSerieses.Add(averageGainSeries);
        DataSerieses.Add(strengthSeries);
        DataSerieses.Add(smoothedStrengthSeries);
        DataSerieses.Add(signalDotsSeries);
        DataSerieses.Add(arrowsSeries);
        DataSerieses.Add(paintBarsSeries);
        // The OnChange handler is attached to the clone, so later edits to the caller's settings
        // object do not trigger a recalculation.
        Settings = settings.Clone();
        ((IndicatorsParameters.LRSSettings) this.Settings).OnChange += this.OnSettingsChanged;
    }

    /// <summary>
    /// Repeated calls with the same bar return at once. The work is done for index bar-1, so
    /// CalculateBar(10) fills index 9 of every series. Any exception is logged at debug level and
    /// the bar is left partly computed.
    /// </summary>
    public override void CalculateBar(int bar)
    {
        IndicatorsParameters.LRSSettings settings = default(IndicatorsParameters.LRSSettings);
        double slope = default(double);
        var barColor = new SyveFen.Indicators.other.Value();
        var slopeValue = new SyveFen.Indicators.other.Value();
        var linRegValue = new SyveFen.Indicators.other.Value();
        try
        {
            if (lastCalculatedBar == bar)
            {
                return;
            }

            lastCalculatedBar = bar;
            bar = bar - 1;
            settings = (IndicatorsParameters.LRSSettings) this.Settings;
            // Close is multiplied by TickSize; for example, a close of 100 with a TickSize of 0.25
            // stores 25.
            scaledCloseSeries.GetValue(bar).value = this.Candles[bar].Close * Chart.Parameters.TickSize;
            linRegValue = linRegSeries.GetValue(bar);
            linRegValue.value =
                MovingCalculations.CalcLinearRegressionEnd(bar, scaledCloseSeries, linRegSeries, settings.POfLinReg);
            // The average change of the regression endpoints over POfSlope bars is scaled by
            // 1,000,000. For example, a change of 0.00002 per bar gives a slope of 20, which is
            // then compared with the integer levels H_lvl and L_lvl.
            slope = MovingCalculations.CalcAverageChange(bar, linRegSeries, settings.POfSlope) * 1000000;
            slopeValue.value = slope;
            slopeSeries.SetValue(slopeValue, bar);
            // A slope of exactly 0 falls into the else branch and gets SellColor. Either way, the
            // paint value is the unscaled close.
            if (slope > 0)
            {
                barColor.Color = ((OBVENO.Types.ColorHelper.To(settings.BuyColor)));
                barColor.value = Candles[bar].Close;
                paintBarsSeries.SetValue(barColor, bar);
            }
            else
            {
                barColor = new SyveFen.Indicators.other.Value();
                barColor.Color = ((OBVENO.Types.ColorHelper.To(settings.SellColor)));
                barColor.value = Candles[bar].Close;
                paintBarsSeries.SetValue(barColor, bar);
            }

            // Both EMAs read the scaled closes, using their own series for the previous values,
            // with periods EMA1 and EMA2.
            var fastEma = MovingCalculations.CalcExponentialAverage(bar, scaledCloseSeries, fastEmaSeries, settings.EMA1);
            var slowEma = MovingCalculations.CalcExponentialAverage(bar, scaledCloseSeries, slowEmaSeries, settings.EMA2);
            fastEmaSeries.SetValue(new SyveFen.Indicators.other.Value() { value = fastEma }, bar);
            slowEmaSeries.SetValue(new SyveFen.Indicators.other.Value() { value = slowEma }, bar);
            emaDifferenceSeries.SetValue(new SyveFen.Indicators.other.Value() { value = fastEma - slowEma }, bar);
            var period = settings.Length;
            // Gain keeps the positive part of the change in the EMA difference and loss keeps the
            // size of the negative part. For example, a change of -0.3 stores gain 0 and loss 0.3.
            var change = (emaDifferenceSeries.GetValue(bar).value - emaDifferenceSeries.GetValue(bar - 1).value);
            gainSeries.SetValue(new SyveFen.Indicators.other.Value() { value =
                Math.Max(change, 0) }, bar);
            lossSeries.SetValue(new SyveFen.Indicators.other.Value() { value =
                Math.Max(-change, 0) }, bar);
            // On the bar where bar+1 equals Length, the averages are seeded by
            // CalcSmoothedAverage. On other bars each average is
            // (previous*(period-1)+current)/period; for example, with period 14, a previous value
            // of 0.2 and a current value of 0.5, this gives (2.6+0.5)/14 ≈ 0.221.
            if (bar + 1 == period)
            {
                averageLossSeries.SetValue(new SyveFen.Indicators.other.Value() { value =
                    MovingCalculations.CalcSmoothedAverage(bar, lossSeries, averageLossSeries, period) },
                    bar);
                averageGainSeries.SetValue(new SyveFen.Indicators.other.Value() { value =
                    MovingCalculations.CalcSmoothedAverage(bar, gainSeries, averageGainSeries, period) },
                    bar);
            }
            else
            {
                var averageLoss = new SyveFen.Indicators.other.Value();
                averageLoss.value = ((averageLossSeries.GetValue(bar - 1).value * (period - 1) + lossSeries.GetValue(bar).value) / period);
                averageLossSeries.SetValue(averageLoss, bar);
                var averageGain = new SyveFen.Indicators.other.Value();
                averageGain.value = ((averageGainSeries.GetValue(bar - 1).value * (period - 1) + gainSeries.GetValue(bar).value) / period);
                averageGainSeries.SetValue(averageGain, bar);
            }

            // Strength is 100-100/(1+gain/loss), and it is 100 when the average loss is below
            // 1e-6. For example, a gain of 0.3 and a loss of 0.1 give a ratio of 3 and a strength
            // of 75.
            var strength = Math.Abs(averageLossSeries.GetValue(bar).value) < 0.000001
                ? 100
                : 100 - ((100 / (1 + (averageGainSeries.GetValue(bar).value / averageLossSeries.GetValue(bar).value))));
            strengthSeries.GetValue(bar).value = strength;
            // The strength is smoothed over a fixed 5 bars, independent of the settings.
            var smoothedStrength = MovingCalculations.CalcSmoothedAverage(bar, strengthSeries, smoothedStrengthSeries, 5);
            smoothedStrengthSeries.GetValue(bar).value = smoothedStrength;
            // A sell dot needs a slope above H_lvl while the close fell from the previous bar; a
            // buy dot needs a slope below L_lvl while the close rose. A bar gets at most one dot,
            // placed 3 above the high or 3 below the low.
            if (slope > settings.H_lvl && Candles[bar].Close < Candles[bar - 1].Close)
            {
                var sellDot = new SyveFen.Indicators.other.Value();
                sellDot.value = High(bar) + 3;
                sellDot.Color = (OBVENO.Types.ColorHelper.To(settings.SellColor));
                sellDot.AdditionalObj = new object();
                signalDotsSeries.SetValue(sellDot, bar);
            }
            else if (slope < settings.L_lvl && Candles[bar].Close > Candles[bar - 1].Close)
            {
                var buyDot = new SyveFen.Indicators.other.Value();
                buyDot.value = Low(bar) - 3;
                buyDot.Color = ((OBVENO.Types.ColorHelper.To(settings.BuyColor)));
                buyDot.AdditionalObj = new object();
                signalDotsSeries.SetValue(buyDot, bar);
            }

            // This receives the shifted index, the same one that was written into the series
            // above.
            CalculateMaxMin(bar);
        }
        catch (Exception ex)
        {
            OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
        }
    }

    /// <summary>
    /// Every registered series is emptied before Refresh, so no values computed with the old
    /// periods or levels remain.
    /// </summary>
    private void OnSettingsChanged(object sender, EventArgs args)
    {
        SyveFen.Indicators.other.DataSeries series = default(SyveFen.Indicators.other.DataSeries);
        foreach (SyveFen.Indicators.other.DataSeries item in this.DataSerieses)
        {
            series = item;
            series.Values.Clear();
        }

        Refresh();
    }


    /// <summary>
    /// Holds close×TickSize and feeds both the regression and the two EMAs.
    /// </summary>
    private readonly SyveFen.Indicators.other.DataSeries scaledCloseSeries;

    /// <summary>
    /// Holds regression endpoints over POfLinReg bars; the slope is taken from these.
    /// </summary>
    private readonly SyveFen.Indicators.other.DataSeries linRegSeries;

    private readonly SyveFen.Indicators.other.DataSeries slopeSeries;

    private readonly SyveFen.Indicators.other.DataSeries fastEmaSeries;

    private readonly SyveFen.Indicators.other.DataSeries slowEmaSeries;

    /// <summary>
    /// Holds fast EMA minus slow EMA, whose bar-to-bar change drives the gain and loss series.
    /// </summary>
    private readonly SyveFen.Indicators.other.DataSeries emaDifferenceSeries;

    private readonly SyveFen.Indicators.other.DataSeries gainSeries;

    private readonly SyveFen.Indicators.other.DataSeries lossSeries;

    private readonly SyveFen.Indicators.other.DataSeries averageLossSeries;

    private readonly SyveFen.Indicators.other.DataSeries averageGainSeries;

    /// <summary>
    /// Holds the 0–100 strength before the fixed 5-bar smoothing.
    /// </summary>
    private readonly SyveFen.Indicators.other.DataSeries strengthSeries;

    private readonly SyveFen.Indicators.other.DataSeries smoothedStrengthSeries;

    private readonly SyveFen.Indicators.other.DataSeries signalDotsSeries;

    private readonly SyveFen.Indicators.other.DataSeries arrowsSeries;

    private readonly SyveFen.Indicators.other.DataSeries paintBarsSeries;
}
