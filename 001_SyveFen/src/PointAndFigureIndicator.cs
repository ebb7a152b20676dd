/*
 * Computes a per-bar oscillator from closing prices and uses it to mark buy and sell points. It
 * also keeps an upper and lower price channel, places arrow markers and can play an alert sound.
 * Each bar's figures live in parallel DataSeries indexed by bar. The calculation for a bar reads
 * values from earlier bars, so bars must be computed in ascending order. CalculateBar therefore
 * recomputes the whole history from bar 0 the first time a new last bar appears. Changing the
 * settings triggers Refresh.
 */
using System;
using System.Linq;
using OBVENO.Common.Logging;
using SyveFen.Indicators;
using DataSeries = SyveFen.Indicators.other.DataSeries;
using VisualMode = SyveFen.Indicators.other.VisualMode;
using MCPNFSettings = SyveFen.Indicators.IndicatorsParameters.MCPNFSettings;

public sealed class PointAndFigureIndicator : Indicator
{
    #region Fields

    /// <summary>
    /// Holds the smoothed average of closes. The color series compares it with the previous bar.
    /// </summary>
    private readonly DataSeries squeezePlus = new DataSeries();
    /// <summary>
    /// Holds the close multiplied by the chart's TickSize. All price comparisons below use this
    /// scaled value.
    /// </summary>
    private readonly DataSeries closeSeries = new DataSeries();

    // Momentum

    private readonly DataSeries squeezeOnOrOff = new DataSeries();
    /// <summary>
    /// Set to +1 when squeezePlus rose from the previous bar and to -1 otherwise.
    /// </summary>
    private readonly DataSeries color = new DataSeries();

    /// <summary>
    /// Holds the scaled close multiplied by factorValue. It is the input to the range oscillator.
    /// </summary>
    private readonly DataSeries hlc = new DataSeries();
    /// <summary>
    /// Set to 1 on a bar where the sell trigger fires. On other bars it is the previous bar's value
    /// plus one.
    /// </summary>
    private readonly DataSeries st = new DataSeries();
    /// <summary>
    /// Mirrors st for the buy trigger.
    /// </summary>
    private readonly DataSeries bt = new DataSeries();
    private readonly DataSeries oscillator = new DataSeries();
    /// <summary>
    /// A latched threshold: 1.5 when the oscillator is below 1.5, 1.6 when it is above 1.6, and the
    /// previous value when it lies between. For example, a reading of 1.55 after a bar at 1.6 stays
    /// at 1.6.
    /// </summary>
    private readonly DataSeries keltnerChannelUpper = new DataSeries();
    /// <summary>
    /// Mirrors keltnerChannelUpper with -1.5 and -1.6.
    /// </summary>
    private readonly DataSeries keltnerChannelLower = new DataSeries();

    private readonly DataSeries upper = new DataSeries();
    private readonly DataSeries lower = new DataSeries();
    /// <summary>
    /// Works out to 0 when the oscillator is positive and 1 otherwise, because a non-positive
    /// reading is always below r20.
    /// </summary>
    private readonly DataSeries whiteDot = new DataSeries();
    /// <summary>
    /// Works out to 0 when the oscillator is negative and 1 otherwise.
    /// </summary>
    private readonly DataSeries blueDot = new DataSeries();

    /// <summary>
    /// Holds the combined signal, from -2 to 2. The series is hidden but shows its current value.
    /// </summary>
    private readonly DataSeries histogramMa = new DataSeries();
    private readonly DataSeries bottomArrow = new DataSeries();

    /// <summary>
    /// max2Series and min2Series are the working series passed to the regression helpers for hlc.
    /// </summary>
    private readonly DataSeries max2Series = new DataSeries();
    private readonly DataSeries min2Series = new DataSeries();

    /// <summary>
    /// BBavg is not in DataSerieses, so it is never reset per bar or registered for display.
    /// </summary>
    private readonly DataSeries BBavg = new DataSeries();

    /// <summary>
    /// The last bar that raised an alert. It prevents repeating an alert for the same bar.
    /// </summary>
    private int lastAlertSqz = -1;
    /// <summary>
    /// The last-bar index for which the full recompute ran.
    /// </summary>
    private int lastBar = -1;

    #endregion
    #region Constructor
    public PointAndFigureIndicator(CandleCreator candleCreator, string name, MCPNFSettings parameters, SyveFen.Chartingg.ChartCore chart) : base(candleCreator, name)
    {
        Chart = chart;

        // Every series here is first registered as a histogram. A few then have their display
        // overridden below.
        DataSeries[] series = new[] {
            max2Series, min2Series,
            squeezePlus,
            bottomArrow,
            histogramMa, closeSeries,
            upper, lower,
            oscillator, hlc,
            whiteDot, st, blueDot, bt,
            keltnerChannelUpper, keltnerChannelLower,
            color, squeezeOnOrOff };

        foreach (var item in series.ToList())
        {
            item.VisualType = VisualMode.Histogram;
            DataSerieses.Add(item);
        }

        bottomArrow.VisualType = VisualMode.Arrows;
        bottomArrow.OverlayOnPrice = true;
        //------
        histogramMa.VisualType = VisualMode.Hide;
        histogramMa.OverlayOnPrice = false;
        histogramMa.ShowCurrentValue = true;
        // Seeds bar 0 with a gray zero so a current value exists before any calculation.
        histogramMa.SetValue(new SyveFen.Indicators.other.Value { value = 0, Color = System.Drawing.Color.Gray }, 0);
        //------

        Settings = parameters.Clone();
        // Any settings change triggers a full Refresh.
        Settings.OnChange += settingsSqz_OnChange;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Calculation entry point
    /// </summary>
    /// <param name="bar">Bar index</param>
    public override void CalculateBar(int bar)
    {
        try
        {
            // The first call with a new last-bar index recomputes every bar from 0. Further calls
            // for that same index return without recalculating.
            if (bar == Candles.Count - 1)
            {
                if (bar != lastBar)
                {
                    lastBar = bar;
                    for (int i = 0; i < Candles.Count; i++)
                        CalculateBarReal(i);
                }
            }
            else
                CalculateBarReal(bar);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void CalculateBarReal(int bar)
    {
        try
        {
            // Resets every registered series at this bar, so no value from an earlier pass
            // survives.
            foreach (var item in DataSerieses)
                item.SetValue(new SyveFen.Indicators.other.Value(), bar);

            #region Parameters
            var settings = (MCPNFSettings)Settings;

            var cl = Candles[bar].Close * Chart.Parameters.TickSize;
            closeSeries.GetValue(bar).value = cl;

            // Bar 0 seeds the channel with the first close.
            if (bar == 0)
            {
                SyveFen.Indicators.other.Value p = new SyveFen.Indicators.other.Value();
                p.value = cl;
                upper.SetValue(p, 0);
                lower.SetValue(p, 0);
                SyveFen.Indicators.other.Value startLabel = histogramMa.GetValue(bar);
                startLabel.Color = settings.LineColor;
            }
            #endregion

            #region Squeeze

            // Before Period bars exist, only the channel is carried forward, and the other series
            // keep their reset values.
            if (bar < settings.Period)
            {
                if (bar > 0)
                {
                    upper.SetValue(upper.GetValue(bar - 1), bar);
                    lower.SetValue(lower.GetValue(bar - 1), bar);
                }
                return;
            }

            var kc = squeezePlus.GetValue(bar);
            kc.value = MovingCalculations.CalcSmoothedAverage(bar, closeSeries, squeezePlus, settings.multiplierValue);

            var mom = squeezeOnOrOff.GetValue(bar);
            mom.value = MovingCalculations.CalcLinearRegressionSlope(bar, closeSeries, squeezeOnOrOff, settings.Period);

            // These are the momentum slopes of the previous two bars, used to detect a change of
            // sign.
            var prevMom = squeezeOnOrOff.GetValue(bar - 1).value;
            var prevNoSqz = squeezeOnOrOff.GetValue(bar - 2).value;

            var bb = MovingCalculations.CalcLinearRegressionEnd(bar, closeSeries, BBavg, settings.Period);

            var hh = MovingCalculations.MaxOverPeriod(closeSeries, settings.Period, bar);
            var ll = MovingCalculations.MinOverPeriod(closeSeries, settings.Period, bar);

            var prevUpper = upper.GetValue(bar - 1);
            var prevLower = lower.GetValue(bar - 1);

            // When momentum was positive two bars ago and negative on the previous bar, upper
            // resets to the highest close. Otherwise, a close at a new period high moves upper up
            // but never down. With prevUpper 105 and cl equal to hh at 103, upper stays at 105; at
            // 107 it becomes 107.
            if (prevMom < 0 && prevNoSqz > 0)
            {
                upper.GetValue(bar).value = hh;
            }
            else if (cl == hh)
            {
                if (cl < prevUpper.value)
                    upper.SetValue(prevUpper, bar);
                else
                    upper.SetValue(new SyveFen.Indicators.other.Value { value = hh }, bar);
            }
            else
            {
                // Previous maximum is kept
                upper.SetValue(prevUpper, bar);
            }

            // Mirrors the upper channel logic with the sign change reversed and the lowest close.
            if (prevMom > 0 && prevNoSqz < 0)
            {
                lower.GetValue(bar).value = ll;
            }
            else if (cl == ll)
            {
                if (cl > prevLower.value)
                    lower.SetValue(prevLower, bar);
                else
                    lower.SetValue(new SyveFen.Indicators.other.Value { value = ll }, bar);
            }
            else
            {
                // Previous minimum is kept.
                lower.SetValue(prevLower, bar);
            }

            hlc.GetValue(bar).value = cl * settings.factorValue;

            // The trigger threshold. For example, a Gran of 5 gives 0.5.
            var gran = settings.Gran / 10d;

            var j = settings.Period;

            double sum = 0;

            var movAve = MovingCalculations.CalcLinearRegressionEnd(bar, hlc, max2Series, settings.Period);
            var sdev = MovingCalculations.CalcLinearRegressionSlope(bar, hlc, min2Series, settings.Period);

            // Sums the squared deviations of the last Period hlc values from the regression end
            // value. sqrt is then their root mean square.
            for (var i = 0; i <= j - 1; i++)
            {
                sum += (hlc.GetValue(bar - i).value - movAve) * (hlc.GetValue(bar - i).value - movAve);
            }

            var sqrt = System.Math.Sqrt(sum / j);

            //Range Oscillator

            var value = sdev * (settings.Period - 1) / sqrt;

            oscillator.GetValue(bar).value = value;

            var r20 = value < 1.5d ? 1.5d :
                value > 1.6d ? 1.6d : keltnerChannelUpper.GetValue(bar - 1).value;

            keltnerChannelUpper.GetValue(bar).value = r20;

            var rm20 = value > -1.5d ? -1.5d :
               value < -1.6d ? -1.6d : keltnerChannelLower.GetValue(bar - 1).value;

            keltnerChannelLower.GetValue(bar).value = rm20;

            var delta = squeezePlus.GetValue(bar).value > squeezePlus.GetValue(bar - 1).value ? 1 : -1;
            color.GetValue(bar).value = delta;

            whiteDot.GetValue(bar).value = value > 0 ? 0 : value < r20 ? 1 : whiteDot.GetValue(bar - 1).value;

            st.GetValue(bar).value = 0;

            // The sell trigger needs the oscillator to cross down through gran, a falling smoothed
            // average, and an upper threshold latched at 1.6 on the previous bar. It also needs a
            // positive oscillator and a close below both the regression end and the period high.
            if (oscillator.GetValue(bar).value < gran &&
                oscillator.GetValue(bar - 1).value > gran &&
                color.GetValue(bar).value == -1 &&
                keltnerChannelUpper.GetValue(bar - 1).value == 1.6 &&
                whiteDot.GetValue(bar).value == 0 &&
                cl < Math.Min(bb, hh))
            {
                st.GetValue(bar).value = 1;
            }
            else
            {
                st.GetValue(bar).value = st.GetValue(bar - 1).value + 1;
            }

            blueDot.GetValue(bar).value = value < 0 ? 0 : value > rm20 ? 1 : blueDot.GetValue(bar - 1).value;

            ///// blue squeezes
            bt.GetValue(bar).value = 0;

            // The buy trigger is the mirror: a cross up through -gran, a rising average, a lower
            // threshold latched at -1.6, a negative oscillator, and a close above both the
            // regression end and the period low.
            if (oscillator.GetValue(bar).value > -gran &&
                oscillator.GetValue(bar - 1).value < -gran &&
                color.GetValue(bar).value == 1 &&
                keltnerChannelLower.GetValue(bar - 1).value == -1.6 &&
                blueDot.GetValue(bar).value == 0 &&
                cl > Math.Max(bb, ll))
            {
                bt.GetValue(bar).value = 1;
            }
            else
            {
                bt.GetValue(bar).value = bt.GetValue(bar - 1).value + 1;
            }

            // For example, with upper at 110 and lower at 80, third is 10. On a sell trigger with
            // a close of 102, 110 - 102 = 8 < 10, which gives -1.
            var third = (upper.GetValue(bar).value - lower.GetValue(bar).value) / 3d;

            // The sell trigger is checked first. A bar counts only if the close lies within a
            // third of the channel width from the matching edge.
            double signalRange = st.GetValue(bar).value == 1d ? (upper.GetValue(bar).value - cl < third ? -1 : 0) :
                bt.GetValue(bar).value == 1d ? (cl - lower.GetValue(bar).value < third ? 1 : 0) : 0;

            // This is the start of the regression line. halfRange is half the line's vertical span
            // over the window.
            double regressionStart = bb - mom.value * (j - 1);
            var halfRange = Math.Abs(bb - regressionStart) / 2d;

            double signalRegression = st.GetValue(bar).value == 1d ? (bb - cl < halfRange ? -1 : 0) :
                bt.GetValue(bar).value == 1d ? (cl - bb < halfRange ? 1 : 0) : 0;

            // Adds the two votes, so the signal ranges from -2 to 2.
            var signal = signalRange + signalRegression;

            SyveFen.Indicators.other.Value label = histogramMa.GetValue(bar);
            label.value = signal;
            label.Color = settings.LineColor;
            #endregion

            #region BlackBox

            // Arrows depend only on signalRange. A sell arrow sits 3 above the bar's High with
            // item type 1, and a buy arrow sits 3 below the Low with type 2.
            if (signalRange < 0)
            {
                var c0 = High(bar) + 3;
                SyveFen.Indicators.other.Value sellMarker = new SyveFen.Indicators.other.Value();
                sellMarker.value = c0;
                sellMarker.Color = settings.LineColor;

                sellMarker.AdditionalObj = new OBVENO.Types.BlackBoxItem { Type = 1 };
                bottomArrow.SetValue(sellMarker, bar);
            }

            if (signalRange > 0)
            {
                var c1 = Low(bar) - 3;
                SyveFen.Indicators.other.Value buyMarker = new SyveFen.Indicators.other.Value();
                buyMarker.value = c1;
                buyMarker.Color = settings.LineColor;

                buyMarker.AdditionalObj = new OBVENO.Types.BlackBoxItem { Type = 2 };
                bottomArrow.SetValue(buyMarker, bar);
            }

            #endregion

            #region Chartings

            // Alerts fire only for the second-to-last bar, and at most once per bar, using the
            // combined signal.
            if (bar > lastAlertSqz &&
                bar == Candles.Count - 2 // Confirmed bar
                )
            {
                if (signal < 0)
                {
                    lastAlertSqz = bar;
                    // Alert
                    SendAlertSqz(settings, ResourceStrings.LookupString(-1879464913));
                }

                if (signal > 0)
                {
                    lastAlertSqz = bar;
                    // Alert
                    SendAlertSqz(settings, ResourceStrings.LookupString(-1879464940));
                }
            }

            #endregion
            CalculateMaxMin(bar);
        }
        catch (Exception ex)
        {
            // Any exception is logged, and the rest of this bar's calculation is skipped.
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }

    private void SendAlertSqz(MCPNFSettings settings, string text)
    {
        // If alert is disabled, then just exit
        if (!settings.UseAlerts) return;

        try
        {
            try
            {
                System.Media.SoundPlayer snd = new System.Media.SoundPlayer();
                // Every occurrence of the suffix is removed from AlertFile before it is appended
                // once. The resulting path therefore ends with exactly one occurrence.
                snd.SoundLocation = ResourceStrings.LookupString(-1879447227) + settings.AlertFile.Replace(ResourceStrings.LookupString(-1879447241), string.Empty) + ResourceStrings.LookupString(-1879447241);
                snd.Play();
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }

    #endregion

    /// <summary>
    /// Refresh recalculates the indicator with the changed settings.
    /// </summary>
    private void settingsSqz_OnChange(object sender, EventArgs e)
    {
        Refresh();
    }
}
