/*
 * Computes per-bar order-flow statistics for a candle chart and paints them as a grid of labelled
 * rows under cluster bars. CalculateBar must run bar by bar in ascending order: it writes ask,
 * bid, delta, session delta, session delta percent, volume and session volume into seven series
 * and reads the previous bar's stored session totals to extend them. Running maxima kept in fields
 * scale the colour intensity of each cell. Draw reads those series back for the visible bars, then
 * overlays a fixed-width label column naming each enabled row.
 */
using OBVENO.Types;
using System;
using System.Drawing;
using System.Globalization;
using SyveFen;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;

public sealed class ClusterStatisticsIndicator : Indicator
{
    /// <summary>
    /// Adds seven series in a fixed order whose indexes CalculateBar and Draw rely on: 0 ask, 1
    /// bid, 2 delta, 3 session delta, 4 session delta percent, 5 volume, 6 session volume. The
    /// settings are cloned so this indicator owns its copy, and a change to that copy triggers a
    /// refresh.
    /// </summary>
    public ClusterStatisticsIndicator(CandleCreator instance, string name, ClusterStatisticSettings settings, ChartCore chartCore) : base(instance, name)
    {
        this.chartCore = chartCore;
        base.DataSerieses.Add(new DataSeries { OverlayOnPrice = false, ShowCurrentValue = false, VisualType = VisualMode.ClusterData, StringFormat = string.Empty });
        base.DataSerieses.Add(new DataSeries { OverlayOnPrice = false, ShowCurrentValue = false, VisualType = VisualMode.ClusterData, StringFormat = string.Empty });
        base.DataSerieses.Add(new DataSeries { OverlayOnPrice = false, ShowCurrentValue = false, VisualType = VisualMode.ClusterData, StringFormat = string.Empty });
        base.DataSerieses.Add(new DataSeries { OverlayOnPrice = false, ShowCurrentValue = false, VisualType = VisualMode.ClusterData, StringFormat = string.Empty });
        base.DataSerieses.Add(new DataSeries { OverlayOnPrice = false, ShowCurrentValue = false, VisualType = VisualMode.ClusterData, StringFormat = string.Empty });
        base.DataSerieses.Add(new DataSeries { OverlayOnPrice = false, ShowCurrentValue = false, VisualType = VisualMode.ClusterData, StringFormat = string.Empty });
        base.DataSerieses.Add(new DataSeries { OverlayOnPrice = false, ShowCurrentValue = false, VisualType = VisualMode.ClusterData, StringFormat = string.Empty });
        this.Settings = settings.Clone();
        this.Settings.Height = settings.CalculateHeight();
        this.Settings.OnChange += new EventHandler(this.OnSettingsChanged);
    }

    /// <summary>
    /// Maps a value to a gradient percentage against 60 percent of the maximum, with a floor of 10
    /// and no ceiling. Example: value 30 and maximum 100 give 3000 / 60 = 50; value 3 gives 5,
    /// raised to 10; value 100 gives about 166.7. A zero maximum yields infinity, or NaN when the
    /// value is also zero, and NaN passes the floor check unchanged.
    /// </summary>
    private double ScalePercent(double value, double maximum)
    {
        double result = (value * 100.0) / (maximum * 0.6);
        if (result < 10.0)
        {
            result = 10.0;
        }
        return result;
    }

    public override void CalculateBar(int index)
    {
        // Per-bar delta is Ask minus Bid, so it is negative whenever Bid exceeds Ask.
        int delta = base.Candles[index].Ask - base.Candles[index].Bid;
        if (index > 0)
        {
            // On a session boundary both running totals are cleared before the block below
            // recomputes them.
            if (this.chartCore.Data.IsNewSession(base.Candles[index - 1].BeginTime, base.Candles[index].BeginTime, true))
            {
                double zero = this.sessionVolume = 0.0;
                this.sessionDelta = zero;
                this.sessionVolume = zero;
            }
        }
        if (index > 0)
        {
            // A new session starts the totals from this bar alone; otherwise they extend the
            // previous bar's stored series 6 and 3, not the fields, so bar index - 1 must already
            // be calculated. Example: previous session volume 500 plus this bar's volume 40 gives
            // 540.
            if (this.chartCore.Data.IsNewSession(base.Candles[index - 1].BeginTime, base.Candles[index].BeginTime, true))
            {
                this.sessionVolume = base.Candles[index].Volume;
                this.sessionDelta = delta;
            }
            else
            {
                this.sessionVolume = base.DataSerieses[6].Values[index - 1].value + base.Candles[index].Volume;
                this.sessionDelta = base.DataSerieses[3].Values[index - 1].value + delta;
            }
        }
        else
        {
            // The first bar always opens a session.
            this.sessionVolume = base.Candles[index].Volume;
            this.sessionDelta = delta;
        }
        // These maxima only grow; nothing here lowers them, and Draw scales cell colours against
        // them.
        if (Math.Abs(delta) > this.maxDelta)
        {
            this.maxDelta = Math.Abs(delta);
        }
        if (base.Candles[index].Volume > this.maxVolume)
        {
            this.maxVolume = base.Candles[index].Volume;
        }
        if (Math.Abs(this.sessionDelta) > this.maxSessionDelta)
        {
            this.maxSessionDelta = Math.Abs(this.sessionDelta);
        }
        // Session delta as a percentage of session volume, left at 0 when volume is effectively
        // zero. Example: session delta 30 over session volume 600 gives 5.
        double deltaPercent = 0.0;
        if (Math.Abs(this.sessionVolume) > 1E-06)
        {
            deltaPercent = (100.0 * this.sessionDelta) / this.sessionVolume;
        }
        // The store order must match the series indexes set up in the constructor.
        base.DataSerieses[0].SetValue(new Value { value = base.Candles[index].Ask }, index);
        base.DataSerieses[1].SetValue(new Value { value = base.Candles[index].Bid }, index);
        base.DataSerieses[2].SetValue(new Value { value = delta }, index);
        base.DataSerieses[3].SetValue(new Value { value = this.sessionDelta }, index);
        base.DataSerieses[4].SetValue(new Value { value = deltaPercent }, index);
        base.DataSerieses[5].SetValue(new Value { value = base.Candles[index].Volume }, index);
        base.DataSerieses[6].SetValue(new Value { value = this.sessionVolume }, index);
    }

    /// <summary>
    /// Paints nothing unless bars are drawn as clusters. Cells for each visible bar are laid out
    /// first, then the labels are drawn over the left edge.
    /// </summary>
    public override void Draw(System.Drawing.Graphics graphics, IPanel panel, ChartLayout layout, TimeAndSalesSettings chartSettings)
    {
        if (chartSettings.barsType == BarsType.Clusters)
        {
            ClusterStatisticSettings settings = (ClusterStatisticSettings) this.Settings;
            // Grid lines use the inverse of the background colour at alpha 120.
            Color color = Color.FromArgb(120, ColorHelper.InvertAColour(chartSettings.Settings.BackGround));
            System.Drawing.Pen pen = new System.Drawing.Pen(color);
            // Width in pixels of the label column drawn at x = 0 after the cells.
            int labelWidth = 140;
            int rightEdge = 0;
            // Content is inset 2 pixels from the panel's top and bottom.
            int top = panel.Rectangle.Y + 2;
            int bottom = panel.Rectangle.Y + panel.Rectangle.Height - 2;
            // Starts one past minTradeSize because the loop decrements before first use; with
            // minTradeSize 10 the columns show bars 10, 9, 8 and so on.
            int barIndex = chartSettings.minTradeSize + 1;
            // Each row is one pixel shorter than the settings' _height, and rows advance by this
            // reduced height.
            int rowHeight = settings._height - 1;
            // rowCount is how many rows of _height fit in CalculateHeight(); top is shifted down
            // by rowCount minus 3 pixels, and headerTop keeps that shifted start for the closing
            // top line.
            int rowCount = settings.CalculateHeight() / settings._height;
            top += (rowCount - 2) - 1;
            int headerTop = top;
            // Runs for up to tickStep + 2 columns and stops early once barIndex leaves the candle
            // range, such as after bar 0.
            for (int i = 0; i <= (chartSettings.tickStep + 1.0); i++)
            {
                barIndex--;
                if ((barIndex < 0) || (barIndex > (base.Candles.Count - 1)))
                {
                    break;
                }
                int columnX = layout.GetColumnX(i);
                // Columns wider than 2 pixels are nudged right by one; rightEdge tracks the
                // largest column x.
                if (chartSettings.candleCount > 2)
                {
                    columnX++;
                }
                if (columnX > rightEdge)
                {
                    rightEdge = columnX;
                }
                int y = top;
                // One gradient, coloured by the sign of delta (ask colour when positive, bid
                // colour for zero or negative) and scaled by |delta| against maxDelta, is shared
                // by the ask, bid, delta and delta percent cells.
                System.Drawing.Brush gradientBrush = System.Drawing.Brushes.Gray;
                double delta = base.DataSerieses[2].GetValue(barIndex).value;
                double volume = base.DataSerieses[5].GetValue(barIndex).value;
                double percent = this.ScalePercent(Math.Abs(delta), this.maxDelta);
                if (delta > 0.0)
                {
                    gradientBrush = ColorHelper.GetGradientBrush(ColorHelper.To(chartSettings.ClusterSettings.Ask), ColorHelper.To(chartSettings.Settings.BackGround), percent);
                }
                else
                {
                    gradientBrush = ColorHelper.GetGradientBrush(ColorHelper.To(chartSettings.ClusterSettings.Bid), ColorHelper.To(chartSettings.Settings.BackGround), percent);
                }
                // Each enabled row draws its cell at y and moves y down by rowHeight, so disabled
                // rows leave no gap.
                if (settings.ShowAsk)
                {
                    Rectangle rectangle = new Rectangle(columnX, y, chartSettings.candleCount, rowHeight);
                    graphics.FillRectangle(gradientBrush, rectangle);
                    graphics.DrawString(base.DataSerieses[0].GetValue(barIndex).value.ToString(CultureInfo.InvariantCulture), chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle, DrawingHelpers.NoWrapLeftStringFormat);
                    y += rowHeight;
                }
                if (settings.ShowBid)
                {
                    Rectangle rectangle2 = new Rectangle(columnX, y, chartSettings.candleCount, rowHeight);
                    graphics.FillRectangle(gradientBrush, rectangle2);
                    graphics.DrawString(base.DataSerieses[1].GetValue(barIndex).value.ToString(CultureInfo.InvariantCulture), chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle2, DrawingHelpers.NoWrapLeftStringFormat);
                    y += rowHeight;
                }
                if (settings.ShowDelta)
                {
                    Rectangle rectangle3 = new Rectangle(columnX, y, chartSettings.candleCount, rowHeight);
                    graphics.FillRectangle(gradientBrush, rectangle3);
                    graphics.DrawString(delta.ToString(CultureInfo.InvariantCulture), chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle3, DrawingHelpers.NoWrapLeftStringFormat);
                    y += rowHeight;
                }
                // The per-bar delta percent is computed here from delta and volume rather than
                // read from a series; when volume is near zero the cell is skipped and y does not
                // advance.
                if (settings.ShowDeltaPerVolume && (Math.Abs(volume) > 1E-07))
                {
                    double deltaPercent = (delta * 100.0) / volume;
                    Rectangle rectangle4 = new Rectangle(columnX, y, chartSettings.candleCount, rowHeight);
                    graphics.FillRectangle(gradientBrush, rectangle4);
                    graphics.DrawString(deltaPercent.ToString("0.0") + "%", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle4, DrawingHelpers.NoWrapLeftStringFormat);
                    y += rowHeight;
                }
                // Session delta gets its own gradient, scaled against maxSessionDelta, the largest
                // absolute session delta seen.
                if (settings.ShowSessionDelta)
                {
                    double sessionDeltaValue = base.DataSerieses[3].GetValue(barIndex).value;
                    double sessionDeltaPercent = this.ScalePercent(Math.Abs(sessionDeltaValue), this.maxSessionDelta);
                    gradientBrush = ColorHelper.GetGradientBrush(((sessionDeltaValue > 0.0) ? chartSettings.ClusterSettings.Ask : chartSettings.ClusterSettings.Bid).To(), chartSettings.Settings.BackGround.To(), sessionDeltaPercent);
                    Rectangle rectangle5 = new Rectangle(columnX, y, chartSettings.candleCount, rowHeight);
                    graphics.FillRectangle(gradientBrush, rectangle5);
                    graphics.DrawString(sessionDeltaValue.ToString(CultureInfo.InvariantCulture), chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle5, DrawingHelpers.NoWrapLeftStringFormat);
                    y += rowHeight;
                }
                // Shows the stored series 4 value with one decimal and no fill behind it.
                if (settings.ShowSessionDeltaPerVolume)
                {
                    Rectangle rectangle6 = new Rectangle(columnX, y, chartSettings.candleCount, rowHeight);
                    graphics.DrawString(base.DataSerieses[4].GetValue(barIndex).value.ToString("0.0") + "%", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle6, DrawingHelpers.NoWrapLeftStringFormat);
                    y += rowHeight;
                }
                // Volume cells use the volumes colour scaled against maxVolume.
                if (settings.ShowVolume)
                {
                    double volumePercent = this.ScalePercent(volume, this.maxVolume);
                    gradientBrush = ColorHelper.GetGradientBrush(chartSettings.ClusterSettings.Volumes.To(), chartSettings.Settings.BackGround.To(), volumePercent);
                    Rectangle rectangle7 = new Rectangle(columnX, y, chartSettings.candleCount, rowHeight);
                    graphics.FillRectangle(gradientBrush, rectangle7);
                    graphics.DrawString(volume.ToString(CultureInfo.InvariantCulture), chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle7, DrawingHelpers.NoWrapLeftStringFormat);
                    y += rowHeight;
                }
                // Scaled against the sessionVolume field, which holds the total left by the most
                // recent CalculateBar call. Example: a stored 300 against a field value of 600
                // gives 30000 / 360, about 83.
                if (settings.ShowSessionVolume)
                {
                    double sessionVolumeValue = base.DataSerieses[6].GetValue(barIndex).value;
                    double sessionVolumePercent = this.ScalePercent(sessionVolumeValue, this.sessionVolume);
                    gradientBrush = ColorHelper.GetGradientBrush(chartSettings.ClusterSettings.Volumes.To(), chartSettings.Settings.BackGround.To(), sessionVolumePercent);
                    Rectangle rectangle8 = new Rectangle(columnX, y, chartSettings.candleCount, rowHeight);
                    graphics.FillRectangle(gradientBrush, rectangle8);
                    graphics.DrawString(sessionVolumeValue.ToString(CultureInfo.InvariantCulture), chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle8, DrawingHelpers.NoWrapLeftStringFormat);
                    y += rowHeight;
                }
                // Reuses the session volume shading; the text is the candle's begin time shifted
                // by the data's TimeZone hours, printed as HH:mm:ss.
                if (settings.ShowTime)
                {
                    double timeVolume = base.DataSerieses[6].GetValue(barIndex).value;
                    double timePercent = this.ScalePercent(timeVolume, this.sessionVolume);
                    gradientBrush = ColorHelper.GetGradientBrush(chartSettings.ClusterSettings.Volumes.To(), chartSettings.Settings.BackGround.To(), timePercent);
                    Rectangle rectangle9 = new Rectangle(columnX, y, chartSettings.candleCount, rowHeight);
                    graphics.FillRectangle(gradientBrush, rectangle9);
                    graphics.DrawString(this.chartCore.Data.Candles[barIndex].BeginTime.AddHours(this.chartCore.Data.TimeZone).ToString("HH:mm:ss"), chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle9, DrawingHelpers.NoWrapLeftStringFormat);
                    y += rowHeight;
                }
                // Vertical separator on the right edge of each column, spanning the full inset
                // height.
                graphics.DrawLine(pen, columnX + chartSettings.candleCount, top, columnX + chartSettings.candleCount, bottom);
            }
            // Extends rightEdge to the right side of the last column so the horizontal separators
            // span all of it.
            rightEdge += chartSettings.candleCount;
            // Label background blends the background colour toward its inverse at 70 percent.
            System.Drawing.SolidBrush labelBrush = (System.Drawing.SolidBrush) ColorHelper.GetGradientBrush(ColorHelper.To(chartSettings.Settings.BackGround), ColorHelper.InvertAColour(chartSettings.Settings.BackGround), 70.0);
            // Labels follow the same order and visibility flags as the cell rows and start from
            // the same shifted top, each followed by a separator line out to rightEdge.
            if (settings.ShowAsk)
            {
                Rectangle rectangle10 = new Rectangle(0, top, labelWidth, rowHeight);
                graphics.FillRectangle(labelBrush, rectangle10);
                graphics.DrawRectangle(pen, rectangle10);
                graphics.DrawString("Ask", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle10, DrawingHelpers.NoWrapLeftStringFormat);
                top += rowHeight;
                graphics.DrawLine(pen, 0, top, rightEdge, top);
            }
            if (settings.ShowBid)
            {
                Rectangle rectangle11 = new Rectangle(0, top, labelWidth, rowHeight);
                graphics.FillRectangle(labelBrush, rectangle11);
                graphics.DrawRectangle(pen, rectangle11);
                graphics.DrawString("Bid", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle11, DrawingHelpers.NoWrapLeftStringFormat);
                top += rowHeight;
                graphics.DrawLine(pen, 0, top, rightEdge, top);
            }
            if (settings.ShowDelta)
            {
                Rectangle rectangle12 = new Rectangle(0, top, labelWidth, rowHeight);
                graphics.FillRectangle(labelBrush, rectangle12);
                graphics.DrawRectangle(pen, rectangle12);
                graphics.DrawString("Delta", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle12, DrawingHelpers.NoWrapLeftStringFormat);
                top += rowHeight;
                graphics.DrawLine(pen, 0, top, rightEdge, top);
            }
            if (settings.ShowDeltaPerVolume)
            {
                Rectangle rectangle13 = new Rectangle(0, top, labelWidth, rowHeight);
                graphics.FillRectangle(labelBrush, rectangle13);
                graphics.DrawRectangle(pen, rectangle13);
                graphics.DrawString("Delta%", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle13, DrawingHelpers.NoWrapLeftStringFormat);
                top += rowHeight;
                graphics.DrawLine(pen, 0, top, rightEdge, top);
            }
            if (settings.ShowSessionDelta)
            {
                Rectangle rectangle14 = new Rectangle(0, top, labelWidth, rowHeight);
                graphics.FillRectangle(labelBrush, rectangle14);
                graphics.DrawRectangle(pen, rectangle14);
                graphics.DrawString("Session Delta", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle14, DrawingHelpers.NoWrapLeftStringFormat);
                top += rowHeight;
                graphics.DrawLine(pen, 0, top, rightEdge, top);
            }
            if (settings.ShowSessionDeltaPerVolume)
            {
                Rectangle rectangle15 = new Rectangle(0, top, labelWidth, rowHeight);
                graphics.FillRectangle(labelBrush, rectangle15);
                graphics.DrawRectangle(pen, rectangle15);
                graphics.DrawString("Session Delta%", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle15, DrawingHelpers.NoWrapLeftStringFormat);
                top += rowHeight;
                graphics.DrawLine(pen, 0, top, rightEdge, top);
            }
            if (settings.ShowVolume)
            {
                Rectangle rectangle16 = new Rectangle(0, top, labelWidth, rowHeight);
                graphics.FillRectangle(labelBrush, rectangle16);
                graphics.DrawRectangle(pen, rectangle16);
                graphics.DrawString("Volume", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle16, DrawingHelpers.NoWrapLeftStringFormat);
                top += rowHeight;
                graphics.DrawLine(pen, 0, top, rightEdge, top);
            }
            // The last two label rows draw no separator below them.
            if (settings.ShowSessionVolume)
            {
                Rectangle rectangle17 = new Rectangle(0, top, labelWidth, rowHeight);
                graphics.FillRectangle(labelBrush, rectangle17);
                graphics.DrawRectangle(pen, rectangle17);
                graphics.DrawString("Session Volume", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle17, DrawingHelpers.NoWrapLeftStringFormat);
                top += rowHeight;
            }
            if (settings.ShowTime)
            {
                Rectangle rectangle18 = new Rectangle(0, top, labelWidth, rowHeight);
                graphics.FillRectangle(labelBrush, rectangle18);
                graphics.DrawRectangle(pen, rectangle18);
                graphics.DrawString("Time", chartSettings.labelFont, new System.Drawing.SolidBrush(ColorHelper.To(chartSettings.ClusterSettings.Foreground)), rectangle18, DrawingHelpers.NoWrapLeftStringFormat);
                top += rowHeight;
            }
            // Closing line along the top of the grid, at the start saved before the labels moved
            // top down.
            graphics.DrawLine(pen, 0, headerTop, rightEdge, headerTop);
        }
    }

    /// <summary>
    /// Any change to the owned settings copy redraws through the base Refresh.
    /// </summary>
    private void OnSettingsChanged(object sender, EventArgs e)
    {
        base.Refresh();
    }

    /// <summary>
    /// Chart context used for session boundaries, candle begin times and the time zone offset.
    /// </summary>
    private ChartCore chartCore;
    /// <summary>
    /// Running session totals of the most recently calculated bar; Draw also scales session volume
    /// and time cells against sessionVolume.
    /// </summary>
    private double sessionVolume;
    private double sessionDelta;
    /// <summary>
    /// Largest absolute values seen so far, used as scaling maxima in Draw; nothing in this class
    /// resets them.
    /// </summary>
    private double maxSessionDelta;
    private int maxDelta;
    private int maxVolume;
}
