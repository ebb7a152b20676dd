/*
 * Plots a cumulative delta as candles, bars or a line, together with a flat zero line. Series 0
 * holds the zero line and series 1 the running total. Each bar's candle opens at the previous
 * bar's stored close and shifts that bar's own delta extremes by it. When session mode is on, the
 * instrument's IsNewSession test restarts the total at the first bar of each session. Bars must be
 * calculated in ascending order, because each one reads the value stored for the bar before it. A
 * settings change reapplies mode and width, clears the total and calls Refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using ChartWindows;

public sealed class SessionDeltaIndicator : Indicator
{
    private double _delta;
    private Instrument2 _instrument;
    private double _open;
    private double _low;
    private double _high;
    /// <summary>
    /// Zero line color with alpha 70, used only in Candles mode; other modes use opaque gray.
    /// </summary>
    private Color _zeroLineColor = Color.FromArgb(70, 128, 128, 128);

    public SessionDeltaIndicator(CandleCreator candleCreator, SessionDeltaIndicatorSettings settings, Instrument2 instrument)
        : base(candleCreator, settings.ToString())
    {
        _instrument = instrument;
        Settings = settings.Clone();

        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());

        DataSerieses[0].VisualType = VisualMode.Line;
        DataSerieses[0].ShowCurrentValue = false;

        if (settings.Mode == SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Bars)
            DataSerieses[1].VisualType = VisualMode.Histogram;
        if (settings.Mode == SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Line)
            DataSerieses[1].VisualType = VisualMode.Line;
        if (settings.Mode == SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Candles)
            DataSerieses[1].VisualType = VisualMode.Candle;

        DataSerieses[1].Width = settings.LineWidth;

        Settings.OnChange += (sender, args) =>
        {
            var current = (SessionDeltaIndicatorSettings)Settings;

            if (current.Mode == SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Bars)
                DataSerieses[1].VisualType = VisualMode.Histogram;
            if (current.Mode == SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Line)
                DataSerieses[1].VisualType = VisualMode.Line;
            if (current.Mode == SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Candles)
                DataSerieses[1].VisualType = VisualMode.Candle;

            DataSerieses[1].Width = current.LineWidth;
            _delta = 0d;
            Refresh();
        };
    }

    public override void CalculateBar(int bar)
    {
        try
        {
            // Without an instrument, session boundaries cannot be tested, so no bar is computed.
            if (_instrument == null)
                return;

            var settings = (SessionDeltaIndicatorSettings)Settings;
            bool isStartOfLine = false;

            if (bar >= Candles.Count)
                return;

            // On a session boundary the value is marked as the start of a line. The fields cleared
            // here are then set again from this bar in the branch below.
            if (settings.SessionDeltaMode && bar > 0 && _instrument.IsNewSession(Candles[bar - 1].BeginTime, Candles[bar].BeginTime, true))
            {
                _low = 0d;
                _high = 0d;
                _delta = 0d;
                _open = 0d;
                isStartOfLine = true;
            }

            // The first bar seeds the total with Ask minus Bid, replacing whatever _delta
            // still holds from an earlier pass.
            if (bar == 0)
            {
                _delta = Candles[bar].Ask - Candles[bar].Bid;
            }
            else if (settings.SessionDeltaMode && bar > 0 && _instrument.IsNewSession(Candles[bar - 1].BeginTime, Candles[bar].BeginTime, true))
            {
                // Example: Delta 25, MinDelta -10 and MaxDelta 40 give a candle of Open 0, High
                // 40, Low -10, Close 25.
                _open = 0d;
                _low = Candles[bar].MinDelta;
                _high = Candles[bar].MaxDelta;
                _delta = Candles[bar].Delta;
            }
            else
            {
                // Example: a previous close of 100 with Delta 25, MaxDelta 40 and MinDelta -10
                // gives close 125, upper 15 and lower 35. That yields High 140 and Low 90, which
                // is 100 plus the bar's own extremes.
                Value previous = DataSerieses[1].GetValue(bar - 1);
                _open = previous.value;
                _delta = previous.value + Candles[bar].Delta;

                int upper = Candles[bar].MaxDelta - Candles[bar].Delta;
                int lower = Candles[bar].Delta - Candles[bar].MinDelta;
                _low = _delta - lower;
                _high = _delta + upper;
            }

            var value = new Value();
            value.value = _delta;
            value.IsStartOfLine = isStartOfLine;
            value.AdditionalObj = new PriceBar
            {
                Close = _delta,
                High = _high,
                Low = _low,
                Open = _open
            };

            // Bars are colored by the sign of the running total and Candles by the sign of this
            // bar's delta, while Line always uses BuyColor. A value of zero counts as selling.
            if (settings.Mode == SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Bars)
                value.Color = value.value > 0d ? settings.BuyColor : settings.SellColor;
            if (settings.Mode == SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Line)
                value.Color = settings.BuyColor;
            if (settings.Mode == SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Candles)
                value.Color = Candles[bar].Delta > 0 ? settings.BuyColor : settings.SellColor;

            // The value is assigned by index, so the list must already hold an entry for this bar;
            // otherwise the exception is caught and only logged.
            DataSerieses[1].Values[bar] = value;

            List<Value> zeroLine = DataSerieses[0].Values;
            if (settings.Mode != SessionDeltaIndicatorSettings.SessionDeltaVisualMode.Candles)
            {
                var zero = new Value();
                zero.Color = Color.Gray;
                zero.value = 0d;
                zeroLine[bar] = zero;
            }
            else
            {
                var zero = new Value();
                zero.Color = _zeroLineColor;
                zero.value = 0d;
                zeroLine[bar] = zero;
            }

            CalculateMaxMin(bar);
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(this, ex.Message);
        }
    }
}
