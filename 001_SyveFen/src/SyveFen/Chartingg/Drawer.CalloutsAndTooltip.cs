/*
 * Draws the chart's hover overlays and small painter helpers: a left-pointing price callout, a
 * framed tooltip with a pointer triangle, and round value markers for indicator series under the
 * mouse column. GetTooltipText is the hub. It clears KeysWorker.MouseOverPanel, walks every panel
 * while holding the lock on Data.Panels, returns the collected tooltip lines of price selections
 * and big trades, and draws value markers as a side effect. DrawValueMarker sets MouseOverPanel
 * again when the cursor is near a marker, so after the walk it names the panel of the last marker
 * hit. FillRectangleIfChanged keeps the last fill's bounds and brush in shared Drawer fields, and
 * the nested painters call it so that an identical consecutive fill is drawn once.
 */
namespace SyveFen.Chartingg
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;

    using SyveFen.DrawingObjects;
    using SyveFen.Indicators.other;

    using OBVENO.Indicators;
    using OBVENO.Types;

    using DataSeries = SyveFen.Indicators.other.DataSeries;
    using PriceInfo = OBVENO.Types.PriceInfo;
    using VisualMode = SyveFen.Indicators.other.VisualMode;

    public partial class Drawer
    {
        /// <summary>
        /// Draws a text callout whose tip sits at (x, y) and whose body extends right, 14 pixels
        /// tall and as wide as the measured text plus 7. The pentagon that is filled is backArray.
        /// From array only the right edge X is reused. When isOnlyY is set, a horizontal guide line
        /// is drawn first so the callout paints over its end.
        /// </summary>
        private void DrawCallout(
            string text,
            int y,
            Pen pen,
            Brush foreground,
            Brush backGround,
            Graphics g,
            int x,
            StringFormat format,
            bool isOnlyY,
            int width,
            bool isCenter,
            DashStyle dashStyle)
        {
            // The guide runs at height y toward the tip, starting at the left edge when isCenter
            // is set and otherwise halfway to x. For x = 200 that is 0→200 or 100→200, using the
            // background brush, the given width and the dash style.
            if (isOnlyY)
            {
                var xY = new Pen(backGround, width);
                xY.DashStyle = dashStyle;
                g.DrawLine(xY, new Point(isCenter ? 0 : x / 2, y), new Point(x, y));
            }

            // The size is measured with the same titleFont used by DrawString below, so the body
            // width follows the drawn text. offset is the half-height (7) on each side of y.
            var size = g.MeasureString(text, this.Parameters.titleFont);
            var offset = Convert.ToInt32(7);
            var array = new Point[5];
            array[0] = new Point(x, y);
            array[1] = new Point(x + 7, y - offset);
            array[2] = new Point(x + Convert.ToInt32(size.Width) + 7, y - offset);
            array[3] = new Point(array[2].X, y + offset);
            array[4] = new Point(x + 7, y + offset);

            // The fill shape is the outline pulled in by one pixel at the tip and along the top.
            // For x=100, y=50 and text width 30 it is (101,50), (107,44), (137,44), (137,57),
            // (107,57).
            var backArray = new Point[5];
            backArray[0] = new Point(x + 1, y);
            backArray[1] = new Point(x + 7, y - offset + 1);
            backArray[2] = new Point(array[2].X, y - offset + 1);
            backArray[3] = new Point(array[2].X, y + offset);
            backArray[4] = new Point(x + 7, y + offset);

            g.FillPolygon(backGround, backArray);

            // The text box starts at the body's top-left corner (107,44 in the example above) and
            // spans the text width plus 7 by 14 pixels, so the StringFormat aligns the text inside
            // the body.
            var rectangle = new Rectangle(backArray[1], new Size(Convert.ToInt32(size.Width) + 7, 2 * offset));
            g.DrawString(text, this.Parameters.titleFont, foreground, rectangle, format);
        }

        /// <summary>
        /// Formats the value at pixel row y for whichever panel covers that row in the current
        /// barsType, using that panel's own StringFormat. When no panel covers y, it returns a
        /// resource string instead.
        /// </summary>
        private string GetValueText(int y)
        {
            var panel = this.Data.FindPanelAt(y, this.Parameters.barsType);

            if (panel != null)
            {
                return string.Format(panel.StringFormat, panel.GetValueByY(y));
            }

            // DrawToollTip compares its text with this same lookup and draws nothing on a match,
            // so a row outside every panel yields no tooltip.
            return ResourceStrings.LookupString(-1879445470);
        }

        /// <summary>
        /// Skips the fill when the rectangle and the brush instance both match the previous call.
        /// The brush is matched by reference, so a new SolidBrush of the same color still counts as
        /// a change. All four coordinates must be equal for a skip.
        /// </summary>
        private void FillRectangleIfChanged(Graphics g, SolidBrush brush, Rectangle rec)
        {
            if (rec.X == this.lastBounds.X & rec.Y == this.lastBounds.Y & rec.Width == this.lastBounds.Width & rec.Height == this.lastBounds.Height & object.ReferenceEquals(this.lastBrush, brush))
            {
                return;
            }

            // The cache is updated before the size check, so an empty rectangle also becomes the
            // remembered last fill and a following fill with other bounds will still draw.
            this.lastBrush = brush;
            this.lastBounds = rec;

            // Zero or negative width or height is never handed to FillRectangle.
            if (rec.Width > 0 && rec.Height > 0)
            {
                g.FillRectangle(brush, rec);
            }
        }

        /// <summary>
        /// Builds the tooltip text for the price column under the mouse. Price-selection tooltips
        /// and big-trade texts become the returned string. Indicator values are drawn straight onto
        /// g as markers and never enter the string. It returns an empty string when the mouse is
        /// not over the candle area.
        /// </summary>
        private string GetTooltipText(Graphics g)
        {
            var str = string.Empty;
            // Cleared first so that only a marker hit during this pass, set in DrawValueMarker,
            // leaves a panel here.
            this.Core.KeysWorker.MouseOverPanel = null;

            if (!this.Core.KeysWorker.IsMouseUnderCandles)
            {
                return string.Empty;
            }

            // candleLeft steps back half of clusterWidth from the column position, and candleRight
            // steps forward the same half, so candleRight lands on the column position again. For
            // a column at 300, candleMiddle is 300 plus half of candleCount. That X is where every
            // value marker below is centred.
            var koefRectangleWidth = Parameters.clusterWidth / 2;
            var candleLeft = this.Core.Coordinates.FindColumnAt(this.Core.KeysWorker.НомерСтолбцагдебыламышь) - koefRectangleWidth;
            var candleRight = candleLeft + koefRectangleWidth;

            var candleMiddle = Convert.ToInt32(candleRight + (Parameters.candleCount / 2));

            // Holding the lock on Data.Panels for the whole walk keeps other code that locks the
            // same collection from changing it between iterations.
            lock (this.Data.Panels)
            {
                foreach (var panel in this.Data.Panels)
                {
                    if (panel.CustomDrawing)
                    {
                        continue;
                    }

                    // Outside cluster mode, panels that hide their digits contribute nothing. In
                    // cluster mode, ShowDigits is not checked.
                    if (this.Parameters.barsType != BarsType.Clusters && !panel.ShowDigits)
                    {
                        continue;
                    }

                    foreach (var ds in panel.DataSeries)
                    {
                        if (ds is PriceSelectionDataSeries)
                        {
                            var discreteDataSeries = (PriceSelectionDataSeries)ds;

                            // Only the selections stored for the column under the mouse are looked
                            // at, and a selection without tooltip text is skipped.
                            foreach (var value in discreteDataSeries[this.Core.KeysWorker.НомерСтолбцагдебыламышь])
                            {
                                if (String.IsNullOrEmpty(value.Tooltip))
                                {
                                    continue;
                                }

                                // Prices are turned into step units by dividing by minPriceStep.
                                // For example, 100.25 with a step of 0.25 becomes 401. topMargin
                                // is compared in those units, and a selection matches when it lies
                                // in the closed range [minimum, maximum].
                                var minimumPrice = value.MinimumPrice / (decimal)this.Parameters.minPriceStep;
                                var maximumPrice = value.MaximumPrice / (decimal)this.Parameters.minPriceStep;

                                if ((decimal)this.Parameters.topMargin < minimumPrice || (decimal)this.Parameters.topMargin > maximumPrice)
                                {
                                    continue;
                                }

                                // Each matching tooltip is prefixed with a line break, so a
                                // non-empty result from this branch starts with a new line.
                                str = str + Environment.NewLine + value.Tooltip;
                            }
                        }
                        else if (ds as ValueDataSeries != null && this.Parameters.Settings.ShowIndicatorsValuesOnMouseOver)
                        {
                            var simpleSeries = (ValueDataSeries)ds;

                            if (simpleSeries.VisualType == OBVENO.Indicators.VisualMode.OnlyValueOnAxis)
                            {
                                continue;
                            }

                            var v = (double)((OBVENO.Indicators.DataSeries<decimal>)simpleSeries)[this.Core.KeysWorker.НомерСтолбцагдебыламышь];
                            var label = string.Empty;

                            // For price-overlay panels the label goes through the chart's price
                            // formatter. Panels flagged IsNewVersion first divide by minPriceStep
                            // × ChartScale, so a value of 802 with step 0.25 and scale 2 is
                            // formatted as 1604. The marker position still uses the undivided v.
                            if (panel.OverlayOnPrice)
                            {
                                var value = v;
                                if (panel.IsNewVersion)
                                {
                                    value = value / (this.Parameters.minPriceStep * this.Parameters.ChartScale);
                                }

                                label = this.Data.FormatPrice(value);
                            }
                            else
                            {
                                label = string.Format(simpleSeries.StringFormat, v);
                            }

                            var y = GetLayout().ValueToPanelY(v, panel);
                            this.DrawValueMarker(new Pen(simpleSeries.Color.To()), candleMiddle, y, g, label, panel);
                        }
                    }

                    // OldSeries are checked after the newer DataSeries. The BigTrades block and
                    // the value-marker block are separate ifs, so a series can pass through both.
                    foreach (var series in panel.OldSeries)
                    {
                        if (series.VisualType == VisualMode.BigTrades)
                        {
                            // The cast's result is null-checked, so a column whose value holds no
                            // AdditionalObj is skipped.
                            var modeHelpFunctions = (ClusterData2)series.GetValue(this.Core.KeysWorker.НомерСтолбцагдебыламышь).AdditionalObj;

                            if (modeHelpFunctions == null)
                            {
                                continue;
                            }

                            foreach (var bar in modeHelpFunctions.Values)
                            {
                                // A bar's text is taken when topMargin lies between OpenPrice and
                                // Price, both ends included, and its text is not empty.
                                if (this.Parameters.topMargin >= bar.OpenPrice && this.Parameters.topMargin <= bar.Price && bar.Text != string.Empty)
                                {
                                    // Texts are joined without any separator, unlike the selection
                                    // tooltips above.
                                    str += bar.Text;
                                }

                            }
                        }

                        if (this.Parameters.Settings.ShowIndicatorsValuesOnMouseOver)
                        {
                            if (series.VisualType == VisualMode.Line ||
                                series.VisualType == VisualMode.Blocks ||
                                series.VisualType == VisualMode.HBlocks ||
                                series.VisualType == VisualMode.Upper ||
                                series.VisualType == VisualMode.Lower)
                            {
                                var value = series.GetValue(this.Core.KeysWorker.НомерСтолбцагдебыламышь);
                                // Non-Line series treat values within 0.00001 of zero as empty and
                                // draw no marker. Line series show zero values as well.
                                if (series.VisualType != VisualMode.Line && Math.Abs(value.value) <= 0.00001)
                                {
                                    continue;
                                }

                                // Overlay panels map the value through the layout's price axis.
                                // Other panels use their own scale, and the label follows the same
                                // split.
                                var lineY = panel.OverlayOnPrice ? GetLayout().ValueToY(value.value) : panel.GetYByValue(value.value);
                                var Label = panel.OverlayOnPrice ? this.Data.FormatPrice(value.value) : string.Format(series.StringFormat, value.value);

                                // For separate panels, markers are kept only strictly below the
                                // panel's top edge and down to its bottom edge. A Y exactly at
                                // Rectangle.Y is dropped and one at Y + Height is kept.
                                if (!panel.OverlayOnPrice && (lineY <= panel.Rectangle.Y || lineY > panel.Rectangle.Y + panel.Rectangle.Height))
                                {
                                    continue;
                                }
                         
                                this.DrawValueMarker(new Pen(value.Color), candleMiddle, lineY, g, Label, panel);
                            }

                            if (series.VisualType == VisualMode.Columns)
                            {
                                var value = series.GetValue(this.Core.KeysWorker.НомерСтолбцагдебыламышь);
                                // Columns always use the panel's own scale, even on overlay
                                // panels. A resulting Y of 0 is taken as no value and skipped.
                                var lineY = panel.GetYByValue(value.value);
                                var Label = panel.OverlayOnPrice ? this.Data.FormatPrice(value.value) : string.Format(series.StringFormat, value.value);

                                if (lineY == 0)
                                {
                                    continue;
                                }

                                // The same vertical bounds as for lines apply to separate panels:
                                // the top edge is excluded and the bottom edge is included.
                                if (!panel.OverlayOnPrice)
                                {
                                    if (lineY <= panel.Rectangle.Y)
                                    {
                                        continue;
                                    }


                                    if (lineY > panel.Rectangle.Y + panel.Rectangle.Height)
                                    {
                                        continue;
                                    }
                                }

                                this.DrawValueMarker(new Pen(value.Color), candleMiddle, lineY, g, Label, panel);
                            }
                        }
                    }
                }
            }

            
            return str;
        }

        /// <summary>
        /// Draws a framed tooltip up and to the right of (x, y), with a filled triangle pointing
        /// back to that point. Without a background, it fills with the settings' BackGroundBrush.
        /// The text is centred in the frame in the given color.
        /// </summary>
        public void DrawToollTip(
            string text,
            int x,
            int y,
            Graphics g,
            Color color,
            Color? background = null)
        {
            // Empty text and the fallback string from GetValueText both return before anything is
            // drawn.
            if (string.IsNullOrEmpty(text) || text == ResourceStrings.LookupString(-1879445470))
            {
                return;
            }

            var size = g.MeasureString(text, this.Parameters.titleFont);
            var deltaX = 20;
            var height = (int)size.Height + 10;

            // The box is 20 pixels right of x, and its bottom ends 12 pixels above y. Its size is
            // the text size plus 20 in width and 10 in height. A 40×14 text at (100,50) gives the
            // rectangle (120,26,60,24).
            var rect1 = new Rectangle(x + deltaX, y - height - 12, (int)size.Width + 2 * 10, height);

            // Only the top is clamped. Near the top edge the box moves down to row 0 and may then
            // cover the point, for example y=10 gives Y -26, which becomes 0.
            if (rect1.Y < 0)
            {
                rect1.Y = 0;
            }

            if (background == null)
            {
                g.FillRectangle(this.Parameters.Settings.BackGroundBrush, rect1);
            }
            else
            {
                g.FillRectangle( new SolidBrush(background.Value), rect1);
            }

            var pen = new Pen(color, 2);
            g.DrawRectangle(pen, rect1);

            // The triangle's base is on the box's left edge, centred vertically, with ±0.3 of the
            // box height. A height of 24 gives ±7 around koefY.
            var koefY = rect1.Y + (rect1.Height / 2);
            var array = new List<Point>
                            {
                                new Point(x, y),
                                new Point(x + deltaX, koefY - (int)(0.3 * height)),
                                new Point(x + deltaX, koefY + (int)(0.3 * height))
                            };

            g.FillPolygon(new SolidBrush(pen.Color), array.ToArray());

            g.DrawString(text, this.Parameters.titleFont, new SolidBrush(color), rect1, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
        }

        /// <summary>
        /// Draws an 8-pixel circle of line width 2 centred on (x, y), overwriting the width of the
        /// pen passed in. When the mouse origin falls in the hit area, it records the panel as
        /// MouseOverPanel and shows label as a tooltip in the pen's color.
        /// </summary>
        private void DrawValueMarker(Pen pen, int x, int y, Graphics g, string label, IPanel panel)
        {
            pen.Width = 2;
            g.DrawEllipse(pen, x - 4, y - 4, 8, 8);

            // The hit area runs from x-4 to x+8 inclusive and from y-4 up to but not including
            // y+8. For a marker at (100,50) the mouse matches for X 96..108 and Y 46..57.
            if (this.Parameters.origin.X >= x - 4 && this.Parameters.origin.X <= x + 8 && this.Parameters.origin.Y >= y - 4 && this.Parameters.origin.Y < y + 8)
            {
                this.Core.KeysWorker.MouseOverPanel = panel;
                this.DrawToollTip(label, x, y, g, pen.Color);
            }
        }

        /// <summary>
        /// One-line predicates over panels, data series and drawing objects. Each reads only the
        /// flags shown in its body.
        /// </summary>
        private static bool IsOverlayPanel(IPanel pan) => pan.OverlayOnPrice;

        private static bool IsBigTradesSeries(DataSeries d) => d.VisualType == VisualMode.BigTrades;

        private static bool IsPaintBarsOverlay(DataSeries pd) => pd.OverlayOnPrice && pd.VisualType == VisualMode.PaintBars;

        private static bool IsOverlayOnPrice(DataSeries d) => d.OverlayOnPrice;

        private static bool IsSeparatePanel(DataSeries d) => !d.OverlayOnPrice;

        private static bool IsUnownedBelowChart(DrawingObject o) => o.ShowBelowChart && o.Owner == null;

        /// <summary>
        /// Holds everything needed to write one field of a PriceInfo into a cell: font and brush,
        /// string format, graphics context and bounds. The fields must all be set before any Draw
        /// method is called, because each reads them without checks.
        /// </summary>
        private sealed class ClusterCellPainter
        {
            public TextStyle Style;

            public ClusterStyle Format;

            public LayoutHolder Layout;

            public RenderContext Context;

            public PriceInfo Info;

            public Rectangle Bounds;

            /// <summary>
            /// Bid and ask are handed together to DrawSideValueLabels with the owner's centred
            /// format. This variant passes true as the boolean argument, and the Borderless and
            /// Plain variants pass false.
            /// </summary>
            public void DrawBidAsk()
            {
                DrawingHelpers.DrawSideValueLabels(this.Context.Graphics, this.Info.Bid, this.Info.Ask, this.Style.Font, this.Style.Brush, this.Bounds, true, this.Context.Owner.CenteredFormat);
            }

            public void DrawDeltaText()
            {
                // Numbers are formatted with the invariant culture, so the decimal separator does
                // not follow the user's locale. Like the other single-value methods here, it draws
                // into Bounds with Format.Format.
                var text = this.Info.Delta.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }

            public void DrawVolumeText()
            {
                var text = this.Info.Vol.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }

            public void DrawTicks()
            {
                var text = this.Info.Ticks.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }

            public void DrawTicksBold()
            {
                var text = this.Info.Ticks.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }

            public void DrawVolumeCentered()
            {
                var text = this.Info.Vol.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }

            public void DrawTimeText()
            {
                var text = this.Info.Time.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }

            public void DrawBidAskBorderless()
            {
                DrawingHelpers.DrawSideValueLabels(this.Context.Graphics, this.Info.Bid, this.Info.Ask, this.Style.Font, this.Style.Brush, this.Bounds, false, this.Context.Owner.CenteredFormat);
            }

            public void DrawDeltaValue()
            {
                var text = this.Info.Delta.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }

            public void DrawVolumeValue()
            {
                var text = this.Info.Vol.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }

            public void DrawBidAskPlain()
            {
                DrawingHelpers.DrawSideValueLabels(this.Context.Graphics, this.Info.Bid, this.Info.Ask, this.Style.Font, this.Style.Brush, this.Bounds, false, this.Context.Owner.CenteredFormat);
            }

            public void DrawTimeValue()
            {
                var text = this.Info.Time.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }

            public void DrawTicksCompact()
            {
                var text = this.Info.Ticks.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(text, this.Style.Font, this.Style.Brush, this.Bounds, this.Format.Format);
            }
        }

        /// <summary>
        /// Draws a filled square marker for a price selection at the column's centre X and at the Y
        /// kept by the linked PriceSelectionPainter. The pen is transparent, so only the fill in
        /// ObjectColor shows.
        /// </summary>
        private sealed class SelectionDotPainter
        {
            public PriceSelectionPainter Painter;

            public SelectionHolder Colors;

            public OffsetHolder Origin;

            public PanelHolder Axis;

            public ColumnBounds Column;

            public ClusterStyle Text;

            public LayoutHolder Pen;

            public RenderContext Context;

            public PriceSelectionValue Selection;

            public void DrawSelectionDot()
            {
                var brush = new SolidBrush(this.Selection.ObjectColor.To());
                DrawingHelpers.DrawSquareMarker(this.Context.Graphics, this.Selection.Size, new Point(this.Column.CenterX, this.Painter.Y), Pens.Transparent, brush);
            }
        }

        /// <summary>
        /// Draws one label on the horizontal axis: a short tick line at X and the label text inside
        /// Bounds.
        /// </summary>
        private sealed class LabelCell
        {
            public GridState Area;

            public DrawContext Context;

            public int X;

            public Rectangle Bounds;

            public KeyValuePair<int, string> Label;

            /// <summary>
            /// The tick runs 6 pixels down from the layout's offsetPoint.Y at column X.
            /// </summary>
            public void DrawLeader()
            {
                this.Context.Graphics.DrawLine(
                    this.Context.PrimaryPen,
                    new Point(this.X, this.Context.OwnerDrawer.GetLayout().offsetPoint.Y),
                    new Point(this.X, this.Context.OwnerDrawer.GetLayout().offsetPoint.Y + 6));
            }

            /// <summary>
            /// Only the Value part of the label pair is drawn, with the owner's titleFont and
            /// axisLabelFormat.
            /// </summary>
            public void DrawLabel()
            {
                this.Context.Graphics.DrawString(this.Label.Value, this.Context.OwnerDrawer.Parameters.titleFont, this.Context.PrimaryBrush, this.Bounds, this.Context.OwnerDrawer.axisLabelFormat);
            }
        }

        /// <summary>
        /// Draws an arrow marker for one value series at the column's centre X, sized by Size and
        /// colored with the series color.
        /// </summary>
        private sealed class ValueSeriesPainter
        {
            public PenSet Pen;

            public OffsetHolder Brush;

            public PanelHolder Axis;

            public ColumnBounds Column;

            public ClusterStyle Text;

            public LayoutHolder Colors;

            public RenderContext Context;

            public int Size;

            public ValueDataSeries Series;

            public void DrawValueLine()
            {
                DrawingHelpers.DrawArrowMarker(this.Context.Graphics, this.Column.CenterX, false, this.Size, this.Series.Color.To());
            }
        }

        /// <summary>
        /// Fills its Bounds with the context's SecondaryBrush through FillRectangleIfChanged. It
        /// therefore shares the last-fill cache with PriceSelectionPainter.DrawSelection.
        /// </summary>
        private sealed class GridState
        {
            public DrawContext Context;

            public Rectangle Bounds;

            public void FillBounds()
            {
                this.Context.OwnerDrawer.FillRectangleIfChanged(this.Context.Graphics, this.Context.SecondaryBrush, this.Bounds);
            }
        }

        /// <summary>
        /// Paints one price selection inside a column, either as a filled area or as a marker at Y,
        /// using the brush, side and size stored in the selection value.
        /// </summary>
        private sealed class PriceSelectionPainter
        {
            public SelectionHolder Selection;

            public OffsetHolder Palette;

            public PanelHolder Panel;

            public ColumnBounds Column;

            public ClusterStyle Text;

            public LayoutHolder Level;

            public RenderContext Context;

            public int Y;

            public Rectangle Bounds;

            public int Price;

            public void DrawSelection()
            {
                var brush = this.Selection.SelectionValue.PriceSelectionBrush;

                // In cluster mode on a price-overlay panel, a selection that is not Full is drawn
                // cell by cell through DrawClusterCells. The cells span the range converted to
                // step units as in GetTooltipText, and the method returns without the rectangle
                // fill.
                if (this.Context.Owner.Parameters.barsType == BarsType.Clusters)
                {
                    if (this.Panel.PanelData.OverlayOnPrice && this.Selection.SelectionValue.SelectionSide != SelectionType.Full)
                    {
                        var minimum = this.Selection.SelectionValue.MinimumPrice / (decimal)this.Context.Owner.Parameters.minPriceStep;
                        var maximum = this.Selection.SelectionValue.MaximumPrice / (decimal)this.Context.Owner.Parameters.minPriceStep;
                        this.Context.Owner.DrawClusterCells(this.Level.Layout, this.Price, minimum, maximum, this.Context.Graphics, this.Selection.SelectionValue.SelectionSide, brush, this.Text.Visualization);
                        return;
                    }
                }

                // All other cases fill Bounds through the change cache, so an identical
                // consecutive selection fill is drawn once.
                this.Context.Owner.FillRectangleIfChanged(this.Context.Graphics, brush, this.Bounds);
            }

            /// <summary>
            /// Draws a dot marker at the column's centre X and at Y, sized by the selection's Size,
            /// fill only.
            /// </summary>
            public void DrawSelectionDotFilled()
            {
                var brush = new SolidBrush(this.Selection.SelectionValue.ObjectColor.To());
                DrawingHelpers.DrawDotMarker(this.Context.Graphics, this.Selection.SelectionValue.Size, new Point(this.Column.CenterX, this.Y), Pens.Transparent, brush);
            }

            /// <summary>
            /// Draws the triangle-up marker at the column's centre X and at Y, sized by the
            /// selection's Size, fill only.
            /// </summary>
            public void DrawSelectionSquare()
            {
                var brush = new SolidBrush(this.Selection.SelectionValue.ObjectColor.To());
                DrawingHelpers.DrawTriangleUpMarker(this.Context.Graphics, this.Selection.SelectionValue.Size, new Point(this.Column.CenterX, this.Y), Pens.Transparent, brush);
            }
        }

        private sealed class CrossMarkerPainter
        {
            public PenSet Pen;

            public OffsetHolder Brush;

            public PanelHolder Axis;

            public ColumnBounds Column;

            public ClusterStyle Text;

            public LayoutHolder Colors;

            public RenderContext Context;

            public int Y;

            public ValueDataSeries Series;

            /// <summary>
            /// Draws a plus sign of two 1-pixel lines centred at (CenterX, Y), each reaching
            /// Series.Width to either side. A width of 3 at (50,20) gives X 47..53 and Y 17..23.
            /// </summary>
            public void DrawCrossMarker()
            {
                this.Context.Graphics.DrawLine(
                    new Pen(this.Series.Color.To(), 1f),
                    new Point(this.Column.CenterX - this.Series.Width, this.Y),
                    new Point(this.Column.CenterX + this.Series.Width, this.Y));
                this.Context.Graphics.DrawLine(
                    new Pen(this.Series.Color.To(), 1f),
                    new Point(this.Column.CenterX, this.Y - this.Series.Width),
                    new Point(this.Column.CenterX, this.Y + this.Series.Width));
            }
        }

        private sealed class SelectionCirclePainter
        {
            public PriceSelectionPainter Painter;

            public SelectionHolder Brush;

            public OffsetHolder Palette;

            public PanelHolder Axis;

            public ColumnBounds Column;

            public ClusterStyle Text;

            public LayoutHolder Colors;

            public RenderContext Context;

            public PriceSelectionValue Selection;

            /// <summary>
            /// Draws a diamond marker at the column's centre X and at the linked painter's Y, fill
            /// only, in the selection's ObjectColor.
            /// </summary>
            public void DrawSelectionCircle()
            {
                var brush = new SolidBrush(this.Selection.ObjectColor.To());
                DrawingHelpers.DrawDiamondMarker(this.Context.Graphics, this.Selection.Size, new Point(this.Column.CenterX, this.Painter.Y), Pens.Transparent, brush);
            }
        }

        private sealed partial class TextRowDrawer
        {
            public ClusterCellPainter Cell;

            public TextStyle Style;

            public ClusterStyle Format;

            public LayoutHolder Colors;

            public RenderContext Context;

            public Rectangle BidBounds;

            public Rectangle AskBounds;

            /// <summary>
            /// Writes the cell's volume into the bid rectangle and its delta into the ask
            /// rectangle. Both values use the invariant culture and the owner's centred format, so
            /// the two numbers sit side by side in one row.
            /// </summary>
            public void DrawVolumeAndDelta()
            {
                var volume = this.Cell.Info.Vol.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(volume, this.Style.Font, this.Style.Brush, this.BidBounds, this.Context.Owner.CenteredFormat);

                var delta = this.Cell.Info.Delta.ToString(CultureInfo.InvariantCulture);
                this.Context.Graphics.DrawString(delta, this.Style.Font, this.Style.Brush, this.AskBounds, this.Context.Owner.CenteredFormat);
            }
        }
    }
}
