/*
 * Shows a label on the chart with how far the latest candle's close has moved since the start of
 * the trading day, as a raw amount, a percentage or a formatted price. CalculateBar runs per bar
 * and updates the day's reference price, the change and the percentage in instance fields. Draw
 * later reads those fields and paints a coloured box in the corner chosen in the settings.
 * CalculateBar must run before Draw for the label to show current values.
 */
#region Usings
using System;
using System.Windows.Controls;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;

using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using System.Drawing;
using OBVENO.Common;
using OBVENO.Common.Logging;
#endregion

public sealed class DailyChangeIndicator : Indicator
{
    #region Fields

    /// <summary>
    /// Centres the text both ways inside the label rectangle that Draw builds.
    /// </summary>
    private readonly StringFormat _format;

    private readonly ChartCore _charting;

    private bool _dayStarted;
    /// <summary>
    /// Reference price for the current day; every change is measured against it.
    /// </summary>
    private int    _open;
    /// <summary>
    /// Close of the last calculated bar minus _open, in the integer price units of the candles.
    /// </summary>
    private int    _delta;

    private double _percent;

    #endregion

    public DailyChangeIndicator(CandleCreator candleCreator, string name, DailyChangeIndicatorSettings settings, ChartCore chart)
        : base(candleCreator, name, chart)
    {
        _charting = chart;
        _format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        // The indicator keeps its own copy of the settings, so later edits reach it only through
        // this copy.
        Settings = settings.Clone();
        // Any settings change triggers a refresh, so the indicator is recalculated and redrawn
        // with the new options.
        Settings.OnChange += _sourceData_CandlesCleared;
    }

    public override void CalculateBar(int bar)
    {
        // The first bar calculated seeds the reference with its own open, because there is no
        // earlier day to compare against.
        if (!_dayStarted)
        {
            _open = Candles[bar].Open;
            _dayStarted = true;
        }

        if (bar != 0)
        {
            var barTime = Candles[bar].BeginTime;
            // A new day starts when a bar's calendar date differs from the previous bar's. For
            // example, a bar at 00:05 following one at 23:55 resets _open.
            if (barTime.Date != Candles[bar - 1].BeginTime.Date)
            {
                // CurrDayOpen measures from the new day's first open; any other choice measures
                // from the previous day's last close.
                if (((DailyChangeIndicatorSettings)Settings).СalculationType == DailyChangeIndicatorSettings.CalculationType.CurrDayOpen)
                {
                    _open = Candles[bar].Open;
                }
                else
                {
                    _open = Candles[bar - 1].Close;
                }
            }
        }

        _delta = Candles[bar].Close - _open;

        // With a zero reference the percentage cannot be computed, so _percent keeps its previous
        // value while _delta is still updated.
        if (_open == 0)
        {
            return;
        }

        // Example: _open 1000 and close 1025 give _delta 25 and _percent 2.5.
        _percent = (_delta * 100d / _open);
    }

    public override void Draw(Graphics g, IPanel p, ChartLayout cc, TimeAndSalesSettings settings)
    {
        Font format = null;
        try
        {
            var s = (DailyChangeIndicatorSettings)Settings;

            // A font is created on every draw and disposed in the finally block, even when drawing
            // throws.
            format = new Font(ResourceStrings.LookupString(-1879445717), s.Size, FontStyle.Regular, GraphicsUnit.Point, 204);

            string preffix = string.Empty;
            string text = string.Empty;
            
            var cl = s.BuyColor;
            var background = s.BackGroundBuy;

            // A zero change keeps the buy colours and gets no prefix.
            if (_delta > 0)
            {
                preffix = ResourceStrings.LookupString(-1879451287);
            }

            if (_delta < 0)
            {
                cl = s.SellColor;
                background = s.BackGroundSell;
            }

            if (s._changeType == DailyChangeIndicatorSettings.ChangeType.Ticks)
            {
                text = String.Format(ResourceStrings.LookupString(-1879465748), preffix, _delta);
            }
            else if (s._changeType == DailyChangeIndicatorSettings.ChangeType.Percent)
            {
                text = String.Format(ResourceStrings.LookupString(-1879465767), preffix, _percent.ToString(ResourceStrings.LookupString(-1879444497)));
            }
            else
            {
                text = String.Format(ResourceStrings.LookupString(-1879465782), preffix, _charting.Data.FormatPrice(_delta));
            }

            // The box is padded by 5 units in height and 10 in width around the measured text.
            var sizeTxt = g.MeasureString(text, format);
            int height = (int)sizeTxt.Height + 5;
            int width = (int)sizeTxt.Width + 10;

            // If no location matches, the rectangle stays empty and nothing visible is painted.
            Rectangle rect = new Rectangle();
            if (s.location == DailyChangeIndicatorSettings.Location.TopLeft)
            {
                rect = new Rectangle(10, 10, width, height);
            }
            if (s.location == DailyChangeIndicatorSettings.Location.BottomLeft)
            {
                rect = new Rectangle(10, cc.plotArea.Height - 10 - height, width, height);
            }
            if (s.location == DailyChangeIndicatorSettings.Location.TopRight)
            {
                rect = new Rectangle(cc.plotArea.Width - 30 - width, 0, width, height);
            }
            if (s.location == DailyChangeIndicatorSettings.Location.BottomRight)
            {
                rect = new Rectangle(cc.plotArea.Width - width, cc.plotArea.Height - 10 - height, width, height);
            }

            using (var backBrush = new SolidBrush(background))
            using (var textBrush = new SolidBrush(cl))
            {
                g.FillRectangle(backBrush, rect);

                g.DrawString(text, format, textBrush, rect, _format);
            }
        }
        catch(Exception ex)
        {
            // Drawing errors are logged at debug level and swallowed, so a failed label does not
            // stop the rest of the chart from painting.
            this.LogDebug(ex.Message);
        }
        finally
        {
            format?.Dispose();
        }
    }

    private void _sourceData_CandlesCleared(object sender, EventArgs e)
    {
        Refresh();
    }
}
