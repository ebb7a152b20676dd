/*
 * Computes a Wilder-style RSI bar by bar from candle closes, storing each intermediate in its own
 * series so that each bar builds on the averages stored for the bar before it. Series 0 holds the
 * hidden close, 1 and 2 are the 70 and 30 guide lines, 3 and 4 are the hidden per-bar gain and
 * loss, 5 and 6 are the hidden smoothed loss and gain, and 7 is the drawn RSI line. CalculateBar
 * reads series 5 and 6 at bar - 1, so the bars need computing in ascending order.
 */
using System;
using System.Drawing;
using OBVENO.Common.Logging;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

public sealed class RsiIndicator : Indicator
{
    public RsiIndicator(CandleCreator candleCreator, string label, RSISettings settings)
        : base(candleCreator, label)
    {
        // CalculateBar addresses the series only by position 0 to 7, so adding or reordering
        // series here shifts every index it uses.
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses.Add(new DataSeries());
        DataSerieses[0].VisualType = VisualMode.Hide;
        DataSerieses[1].VisualType = VisualMode.Line;
        var series4 = DataSerieses[1];
        var value = new Value
        {
            value = 70.0,
            Color = Color.Gray
        };
        // Only bar 0 of the guide lines is set here; CalculateBar writes 70 and 30 again on every
        // bar it computes.
        series4.SetValue(value, 0);
        DataSerieses[2].VisualType = VisualMode.Line;
        var series6 = DataSerieses[2];
        value = new Value
        {
            value = 30.0,
            Color = Color.Gray
        };
        series6.SetValue(value, 0);
        DataSerieses[3].VisualType = VisualMode.Hide;
        DataSerieses[4].VisualType = VisualMode.Hide;
        DataSerieses[5].VisualType = VisualMode.Hide;
        DataSerieses[6].VisualType = VisualMode.Hide;
        DataSerieses[7].VisualType = VisualMode.Line;

        // The handler is attached to the instance Clone returns, which is the one kept in Settings
        // and read by CalculateBar.
        Settings = settings.Clone();
        Settings.OnChange += Settings_OnChange;
    }

    public override void CalculateBar(int bar)
    {
        try
        {
            double rsi = 0;
            //контейнер 
            var clearSeriesValue = DataSerieses[0].GetValue(bar);
            //текущая цена
            clearSeriesValue.value = Candles[bar].Close;

            //контейнер для линии 70
            var seriesValue70 = new Value();
            seriesValue70.value = 70;
            seriesValue70.Color = Color.Gray;
            //применить серию
            DataSerieses[1].SetValue(seriesValue70, bar);

            //контейнер для линии 30
            var seriesValue30 = new Value();
            seriesValue30.value = 30;
            seriesValue30.Color = Color.Gray;
            //применить серию
            DataSerieses[2].SetValue(seriesValue30, bar);

            // This is read on every call, so a changed period takes effect on the next
            // recalculation.
            int period = ((RSISettings)Settings).period;

            // Bar 0 has no previous close, so it writes no gain, loss or averages, and its RSI
            // stays 0.
            if (bar != 0)
            {
                //конетнер для уравнения Wilder RSI
                var res1 = new Value();
                res1.value = Math.Max(Candles[bar].Close - Candles[bar - 1].Close, 0);
                DataSerieses[3].SetValue(res1, bar);

                var res2 = new Value();
                res2.value = Math.Max(Candles[bar - 1].Close - Candles[bar].Close, 0);
                DataSerieses[4].SetValue(res2, bar);

                // This branch runs on the bar that completes the first full window, which is bar
                // 13 when period is 14. There the averages are seeded by CalcSmoothedAverage
                // instead of the recursive step.
                if (bar + 1 == period)
                {
                    var res3 = new Value();
                    res3.value = MovingCalculations.CalcSmoothedAverage(bar, DataSerieses[4], DataSerieses[5], period);
                    DataSerieses[5].SetValue(res3, bar);

                    var res4 = new Value();
                    res4.value = MovingCalculations.CalcSmoothedAverage(bar, DataSerieses[3], DataSerieses[6], period);
                    DataSerieses[6].SetValue(res4, bar);
                }
                else
                {
                    // This is Wilder smoothing, where the prior average has weight period - 1 and
                    // the new value weight 1. With a prior loss average of 1.0, a period of 14 and
                    // a loss of 0.5, the result is (13 + 0.5) / 14 ≈ 0.964. Series 5 smooths the
                    // losses in series 4, and series 6 smooths the gains in series 3.
                    var res3 = new Value();
                    res3.value = (DataSerieses[5]
                                      .Values[bar - 1]
                                      .value * (period - 1) + DataSerieses[4]
                                                                .Values[bar]
                                                                .value) / period;
                    DataSerieses[5].SetValue(res3, bar);

                    var res4 = new Value();
                    res4.value = (DataSerieses[6]
                                      .Values[bar - 1]
                                      .value * (period - 1) + DataSerieses[3]
                                                                .Values[bar]
                                                                .value) / period;
                    DataSerieses[6].SetValue(res4, bar);
                }

                // RSI = 100 - 100 / (1 + gain average / loss average), so an average gain of 2 and
                // an average loss of 1 give 100 - 100 / 3 ≈ 66.67. A zero loss average would
                // divide by zero and is reported as 100.
                rsi = DataSerieses[5]
                          .Values[bar]
                          .value == 0.0 ? 100.0 : 100.0 - 100.0 / (1.0 + DataSerieses[6]
                                                                             .Values[bar]
                                                                             .value / DataSerieses[5]
                                                                                          .Values[bar]
                                                                                          .value);
            }

            var rsiContainer = DataSerieses[7]
                .GetValue(bar);
            rsiContainer.value = rsi;
            rsiContainer.Color = ((RSISettings)Settings).LineColor;
            DataSerieses[7].Width = ((RSISettings)Settings).width;
            //применить серию 
            DataSerieses[7].SetValue(rsiContainer, bar);

            CalculateMaxMin(bar);
        }
        catch (Exception exception)
        {
            // An exception is only logged. Whatever was already written for this bar stays, and
            // CalculateMaxMin is skipped.
            this.LogDebug(exception.Message);
        }
    }

    private void Settings_OnChange(object sender, EventArgs e)
    {
        Refresh();
    }
}
