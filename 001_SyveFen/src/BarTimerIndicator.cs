/*
 * Draws a countdown to the close of the newest candle inside a filled box at one corner of the
 * plot area. CalculateBar writes the close time of the last candle into lastCandleEndTime. Draw
 * subtracts UtcNow from that value on each paint. Both methods do nothing unless the chart period
 * is Seconds or TimeFrame. A change raised by the settings calls Refresh.
 */
using System;
using System.Drawing;
using SyveFen;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using OBVENO.Common.Logging;

public sealed class BarTimerIndicator : Indicator
{
    public BarTimerIndicator(CandleCreator candleCreator, string name, BarTimerIndicatorSettings settings, ChartCore chart)
        : base(candleCreator, name, chart)
    {
        chartCore = chart;
        // Centering on both axes places the text in the middle of the background rectangle that
        // Draw passes to DrawString.
        format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        Settings = settings.Clone();
        Settings.OnChange += OnIndicatorSettingsChanged;
    }

    public override void CalculateBar(int i)
    {
        // Only the newest candle matters for the countdown, so earlier indices return at once and
        // a full recalculation sets the end time a single time.
        if (i != Candles.Count - 1)
            return;

        if (Chart.Parameters.chartPeriod != ChartPeriod.Seconds && Chart.Parameters.chartPeriod != ChartPeriod.TimeFrame)
            return;

        if (Chart.Parameters.chartPeriod == ChartPeriod.Seconds)
            lastCandleEndTime = Candles[i].BeginTime.AddSeconds(Chart.Parameters.secondsPeriod);
        else if (Chart.Parameters.chartPeriod == ChartPeriod.TimeFrame)
        {
            // A timeFrame of -1 takes the length from timeFrameMinutes. Any other value is cast to
            // int and used as minutes, so a value of 5 with a 10:00 begin time gives 10:05.
            if ((int)Chart.Parameters.timeFrame == -1)
                lastCandleEndTime = Candles[i].BeginTime.AddMinutes(Chart.Parameters.timeFrameMinutes);
            else
                lastCandleEndTime = Candles[i].BeginTime.AddMinutes((int)Chart.Parameters.timeFrame);
        }

        // The close time is shifted back three hours for Russian-market instruments (Moscow time), so it
        // compares with UtcNow in Draw.
        if (Chart.Data.Instrument != null && Chart.Data.Instrument.IsRussianMarket())
            lastCandleEndTime = lastCandleEndTime.AddHours(-3);

    }

    /// <inheritdoc />
    public override void Draw(Graphics g, SyveFen.Indicators.other.IPanel panel, ChartLayout layout, TimeAndSalesSettings chartSettings)
    {
        if (chartSettings.chartPeriod != ChartPeriod.Seconds && chartSettings.chartPeriod != ChartPeriod.TimeFrame)
            return;

        Font font = null;
        try
        {
            BarTimerIndicatorSettings settings = (BarTimerIndicatorSettings)Settings;
            font = new Font("Tahoma", settings.Size, FontStyle.Regular, GraphicsUnit.Point, (byte)204);

            // The remaining time is computed on every draw rather than stored, so the text counts
            // down between CalculateBar calls.
            TimeSpan ts = lastCandleEndTime - DateTime.UtcNow;
            // With 1 h 5 min 3 s left this yields 1:05:03. With 4 min 7 s left the hours part is
            // zero, so it yields 04:07.
            string timerText = ts.Hours != 0 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"mm\:ss");

            string str = $"{timerText}";

            Color color = settings.BuyColor;
            Color background = settings.BackGroundBuy;

            var rect = new Rectangle();
            var size = g.MeasureString(str, font);
            // The extra 5 px of height and 10 px of width pad the text inside the box.
            var heigh = (int)size.Height + 5;
            var width = (int)size.Width + 10;

            // Расчет положения.
            if (settings.location == BarTimerIndicatorSettings.Location.BottomLeft)
                rect = new Rectangle(settings.OffsetX, layout.plotArea.Height - settings.OffsetY - heigh, width, heigh);
            if (settings.location == BarTimerIndicatorSettings.Location.TopLeft)
                rect = new Rectangle(settings.OffsetX, settings.OffsetY, width, heigh);
            // Right-hand placements subtract the box width from the plot width. A plot width of
            // 800, OffsetX of 10 and box width of 60 give x = 730. If no location matches, rect
            // stays empty.
            if (settings.location == BarTimerIndicatorSettings.Location.TopRight)
                rect = new Rectangle(layout.plotArea.Width - settings.OffsetX - width, settings.OffsetY, width, heigh);
            if (settings.location == BarTimerIndicatorSettings.Location.BottomRight)
                rect = new Rectangle(layout.plotArea.Width - width - settings.OffsetX, layout.plotArea.Height - settings.OffsetY - heigh,
                    width, heigh);


            using (var backBrush = new SolidBrush(background))
            using (var textBrush = new SolidBrush(color))
            {
                g.FillRectangle(backBrush, rect);
                g.DrawString(str, font, textBrush, rect, format);
            }
        }
        catch (Exception exception)
        {
            // Drawing failures are logged at debug level and swallowed, and the finally block
            // still disposes the font.
            this.LogDebug(exception.Message);
        }
        finally
        {
            font?.Dispose();
        }
    }

    private void OnIndicatorSettingsChanged(object sender, EventArgs e)
    {
        Refresh();
    }

    #region Private fields

    private readonly StringFormat format;

    private readonly ChartCore chartCore;

    /// <summary>
    /// CalculateBar writes this value and Draw reads it; it holds the last candle's close time
    /// after the Russian-market shift.
    /// </summary>
    private DateTime lastCandleEndTime;

    #endregion
}
