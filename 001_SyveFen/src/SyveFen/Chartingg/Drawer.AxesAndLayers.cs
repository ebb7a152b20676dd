/*
 * Paints the chart's separate layers onto a supplied Graphics: drawing objects above or below the
 * price, on-top panels, the price axis with cursor price, crosshair and tooltip, and the overlay
 * layer with labels, axes, last-price callouts and a scroll marker. DrawDrawingObjects,
 * DrawPanels, DrawPriceAxis and DrawChartOverlays each return early when Core is null, take
 * smoothing from settings and may first clear to transparent so the layer composites over the
 * others. DrawChartOverlays calls DrawGridLines, which has DrawTimeAxis rebuild the shared
 * verticalGrid and horizontalGrid action queues and then runs one of them. DrawPriceAxis writes
 * back into Parameters.origin, and FillRectangleOnce keeps the last filled rectangle in the
 * lastBounds field between calls.
 */
using SyveFen.DrawingObjects;
using SyveFen.Indicators.other;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Indicators;
using OBVENO.Indicators.Technical;
using OBVENO.Types;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Pen = System.Drawing.Pen;

namespace SyveFen.Chartingg
{
    public partial class Drawer
    {
        /// <summary>
        /// Отрисовка обьёмов в кластерах
        /// </summary>
        private void DrawClusterCells(LevelCache visual, int index, decimal allMin, decimal allMax, Graphics graphics, SelectionType selectionType, SolidBrush brush, ClusterVisualizationType clusterVisualizationType)
        {
            // Nothing is painted for an index the cache has no period for.
            if (visual.HasPeriod(index))
            {
                // Each entry pairs two clickable regions for one level; below, Item1 is the region
                // used for the Bid selection and Item2 the one used for Ask.
                List<KeyValuePair<int, Tuple<ClickableRegion, ClickableRegion>>> vols = visual.GetLevelsInRange(index, allMin, allMax);

                // Every region that gets filled also has its OnClick callback invoked, so this
                // drawing pass has side effects beyond painting.
                foreach (KeyValuePair<int, Tuple<ClickableRegion, ClickableRegion>> item in vols)
                {
                    // A level with no region pair is skipped entirely.
                    if (item.Value == null)
                    {
                        continue;
                    }

                    // Если режим Bid/Ask ladder или гистограммы, то рисуем только текущую сторону
                    if ((clusterVisualizationType == ClusterVisualizationType.BidAskLadder)
                        || (clusterVisualizationType == ClusterVisualizationType.BidAskHistogram || clusterVisualizationType == ClusterVisualizationType.BidAskDigitalHistogram))
                    {
                        // In the ladder and both histogram modes only the selected side is filled
                        // and clicked, and continue skips the two-sided code below; any other
                        // selection value falls through and paints both sides.
                        if (selectionType == SelectionType.Bid)
                        {
                            FillRectangleIfChanged(graphics, brush, item.Value.Item1.Bounds);
                            item.Value.Item1.OnClick?.Invoke();
                            continue;
                        }
                        else if (selectionType == SelectionType.Ask)
                        {
                            FillRectangleIfChanged(graphics, brush, item.Value.Item2.Bounds);
                            item.Value.Item2.OnClick?.Invoke();
                            continue;
                        }
                    }

                    // рисуем обе стороны
                    if (item.Value.Item1 != null)
                    {
                        // In the two-sided path each side is checked for null on its own, so a
                        // level with only one region still paints that one.
                        FillRectangleIfChanged(graphics, brush, item.Value.Item1.Bounds);
                        item.Value.Item1.OnClick?.Invoke();
                    }

                    if (item.Value.Item2 != null)
                    {
                        FillRectangleIfChanged(graphics, brush, item.Value.Item2.Bounds);
                        item.Value.Item2.OnClick?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Drawings the objects.
        /// </summary>
        private void DrawDrawingObjects(Graphics g, bool underChart, bool clear)
        {
            try
            {
                // Without Core there is nothing to draw against, so the layer is left untouched,
                // not even cleared.
                if (Core == null)
                    return;

                g.SmoothingMode = Parameters.Settings.UseSmoothing
                    ? SmoothingMode.AntiAlias
                    : SmoothingMode.None;

                // Clearing to transparent rather than to the background lets this layer be stacked
                // over the chart beneath it.
                if (clear)
                    g.Clear(Color.Transparent);
                List<DrawingObject> byNeedObjs = new List<DrawingObject>();

                // The below-chart pass uses the belowChartFilter field, assigned
                // IsUnownedBelowChart on first use and reused afterwards; the other pass takes
                // objects not flagged ShowBelowChart plus any object with an Owner, so an owned
                // object lands in the upper layer even when flagged below.
                if (underChart)
                {
                    if (belowChartFilter == null)
                        belowChartFilter = IsUnownedBelowChart;
                    byNeedObjs = Data.DrawingObjects.Where(belowChartFilter).ToList();
                }
                else
                    byNeedObjs = Data.DrawingObjects.Where(y => !y.ShowBelowChart || y.Owner != null).ToList();

                // Objects draw in list order, so later entries paint over earlier ones.
                foreach (var item in byNeedObjs) item.Draw(g);
            }
            catch (Exception ex)
            {
                // An exception is logged and not rethrown, so one failing object ends this pass
                // for the objects after it.
                this.LogError(ResourceStrings.LookupString(-1879444505), ex);
            }
        }

        private void DrawPanels(Graphics g, bool clear)
        {
            try
            {
                if (Core == null)
                    return;

                g.SmoothingMode = Parameters.Settings.UseSmoothing
                    ? SmoothingMode.AntiAlias
                    : SmoothingMode.None;

                if (clear)
                    g.Clear(Color.Transparent);
                // Data.Panels is locked for the whole loop so other code locking the same list
                // cannot change it mid-iteration; only panels marked OnTopOfPrice are drawn, each
                // receiving itself as the panel argument.
                lock (Data.Panels)
                {
                    foreach (IPanel item in Data.Panels)
                        if (item.OnTopOfPrice)
                            item.Draw(g, item, GetLayout(), Parameters);
                }
            }
            catch (Exception ex)
            {
                this.LogError(string.Empty, ex);
            }
        }

        private void DrawPriceAxis(Graphics g, bool clear)
        {
            try
            {
                if (Core == null)
                    return;

                g.SmoothingMode = Parameters.Settings.UseSmoothing
                    ? SmoothingMode.AntiAlias
                    : SmoothingMode.None;

                if (clear)
                    g.Clear(Color.Transparent);

                var colorse = Parameters.Settings;
                // The cursor price line and callout are drawn only when painting mode is on,
                // autoFit is set and the chart is not a tick chart.
                if (Parameters.paintingMode != PaintingMode.Off && Parameters.autoFit && Parameters.chartPeriod != ChartPeriod.Tick)
                {
                    // The bar index is read from the key handler's НомерСтолбцагдебыламышь field
                    // and drawn as a time grid line at the cursor x.
                    int bar = Core.KeysWorker.НомерСтолбцагдебыламышь;
                    DrawTimeGridLine(Parameters.origin.X, priceLinePen, bar, g, true);
                    // The cursor y is clamped to the bottom of the price area and written back
                    // into Parameters.origin, so every later step and layer sees the clamped
                    // value; for example origin.Y 600 with offsetPoint.Y 540 becomes 540.
                    if (Parameters.origin.Y > GetLayout().offsetPoint.Y)
                    {
                        Parameters.origin.Y = GetLayout().offsetPoint.Y;
                    }

                    // A topMargin of zero skips the line and callout; otherwise topMargin is used
                    // here as a row value for GetRowY and FormatPrice.
                    if (Parameters.topMargin != 0)
                    {
                        int y = Parameters.origin.Y;
                        // With PriceBorder on and topMargin above gridStep, lines are drawn at
                        // rows topMargin and topMargin - 1 and the callout sits halfway; rows at y
                        // 200 and 212 put it at 200 + 12 / 2 = 206. Otherwise one line and the
                        // callout use the cursor y.
                        if (colorse.PriceBorder && Parameters.topMargin > Parameters.gridStep)
                        {
                            int y1 = GetLayout().GetRowY(Parameters.topMargin, true);
                            int y2 = GetLayout().GetRowY(Parameters.topMargin - 1, true);
                            y = y1 + ((y2 - y1) / 2);
                            g.DrawLine(priceLinePen,
                                new Point(0, y1),
                                new Point(GetLayout().offsetPoint.X, y1));
                            g.DrawLine(priceLinePen,
                                new Point(0, y2),
                                new Point(GetLayout().offsetPoint.X, y2));
                        }
                        else
                        {
                            g.DrawLine(priceLinePen,
                                new Point(0, Parameters.origin.Y),
                                new Point(GetLayout().offsetPoint.X, Parameters.origin.Y));
                        }

                        var lastLevelForegroundSolidBrush =
                            new SolidBrush(colorse.AxisCurrentForeColor.To());
                        string priceText = Data.FormatPrice(Parameters.topMargin);
                        // When the cursor is below the plot height the text comes from the pixel
                        // position through GetValueText instead of from topMargin.
                        if (Parameters.origin.Y > GetLayout().plotArea.Height)
                        {
                            priceText = GetValueText(Parameters.origin.Y);
                        }

                        DrawCallout(priceText, y, axisBorderPen,
                            lastLevelForegroundSolidBrush, labelBrush, g,
                            GetLayout().offsetPoint.X, axisLabelFormat, false, 1, true, DashStyle.Solid);
                    }
                }

                string inMemory = string.Empty;

                // GetTooltipText is called on every pass, but its text is kept only while Ctrl is
                // held, so without Ctrl only a pressed crosshair can trigger the block below.
                inMemory = GetTooltipText(g);
                if (!Core.KeysWorker.CtrlPressed)
                {
                    inMemory = string.Empty;
                }

                if (Data.CrossHair.Pressed || inMemory != string.Empty)
                {
                    string markerText = Data.CrossHair.ToolTip;
                    // A tooltip with no pressed crosshair is drawn at the cursor; a pressed
                    // crosshair wins over the tooltip and takes the other branch.
                    if (inMemory != string.Empty && !Data.CrossHair.Pressed)
                    {
                        markerText = inMemory;
                        DrawToollTip(markerText, Parameters.origin.X, Parameters.origin.Y, g,
                            Color.FromArgb(255, 207, 162, 70), Color.FromArgb(255, 12, 52, 52));
                    }
                    else
                    {
                        // The crosshair label box sits 7 px right and below the cursor and is 3 px
                        // larger than the measured text.
                        SizeF measStr = g.MeasureString(markerText, Parameters.titleFont);
                        Rectangle rectForStr = new Rectangle(
                            Parameters.origin.X + 7,
                            Parameters.origin.Y + 7,
                            (int)(measStr.Width + 3), (int)(measStr.Height + 3));

                        // The crosshair anchor comes from its first bar and price; a line joins it
                        // to the cursor and a 20 px cross marks it.
                        int xCross = GetLayout().FindColumnAt(Data.CrossHair.FirstBar, false);
                        int yCross = GetLayout().GetRowY(Data.CrossHair.FirstPrice, false);

                        var crossPen = new Pen(textBrush, 2);

                        if (inMemory == string.Empty || Data.CrossHair.Pressed)
                        {
                            g.DrawLine(crossPen, xCross, yCross, Parameters.origin.X, Parameters.origin.Y);
                            g.DrawLine(crossPen, xCross - 10, yCross, xCross + 10, yCross);
                            g.DrawLine(crossPen, xCross, yCross - 10, xCross, yCross + 10);
                        }

                        // The box reuses the tooltip's two colors, filled with the second and
                        // written with the first.
                        FillRectangleIfChanged(g, new SolidBrush(Color.FromArgb(255, 12, 52, 52)), rectForStr);
                        g.DrawString(markerText, Parameters.titleFont,
                            new SolidBrush(Color.FromArgb(255, 207, 162, 70)), rectForStr);
                    }
                }


                // Cluster text is offset by a fifth of the plot width; a 1000 px plot gives x =
                // 200.
                int x = (int) (GetLayout().plotArea.Width * 0.2);
                // This text is drawn only while the cursor is inside the plot height, with
                // imbalance shown, painting on and a non-tick chart.
                if (Parameters.origin.Y < GetLayout().plotArea.Height &&
                    Parameters.showImbalance &&
                    Parameters.paintingMode != PaintingMode.Off &&
                    Parameters.chartPeriod != ChartPeriod.Tick)
                {
                    // The 250 x 15 text box sits 15 px above the cursor, or above the topMargin
                    // row when the price border is in use.
                    int priceY = Parameters.origin.Y - 15;

                    if (Parameters.Settings.PriceBorder && Parameters.topMargin > Parameters.gridStep)
                        priceY = GetLayout().GetRowY(Parameters.topMargin, true) - 15;
                    Rectangle forText = new Rectangle(
                        new Point(GetLayout().paddingTop + x, priceY),
                        new Size(250, 15));

                    SolidBrush brushText = new SolidBrush(Parameters.Settings.TextHistogramColor.To());
                    // Text appears only with showBigTrades; the price under the cursor is added 7
                    // px below it only with 25 px of room, so origin.Y 480 in a 500 px plot (505 >
                    // 500) skips it.
                    if (Parameters.showBigTrades)
                    {
                        g.DrawString(GetClusterText(), Parameters.labelFont, brushText, forText, RightFormat);

                        string priceText = Data.FormatPrice(Parameters.topMargin);
                        if (Parameters.origin.Y + 25 < GetLayout().plotArea.Height)
                        {
                            g.DrawString(priceText, Parameters.labelFont, brushText, forText.X,
                                Parameters.origin.Y + 7, RightFormat);
                        }
                    }
                }

                DrawingHelpers.DrawHistoryDiapason(Data.VisibleRange, g, GetLayout(), Parameters);
                
                // Demo accounts with no instrument or a server instrument get a 230 x 12 bitmap at
                // the top-left corner.
                if (AppSession.AccountType == AccountType.Demo)
                {
                    if (Data.Instrument == null || Data.Instrument.IsServerInstrument())
                    {
                        Image im = Resources2.GetBitmap66();
                        g.DrawImage(im, 0, 0, 230, 12);
                    }
                }

                // Both range markers take HistogramLinesColor on every pass, so a settings change
                // shows up on the next redraw.
                Data.StartMarker.Color = Data.EndMarker.Color = Parameters.Settings.HistogramLinesColor;
                Data.StartMarker.Draw(g);
                Data.EndMarker.Draw(g);

                Core.TradingManager.OrderPlacer.Draw(g);

                // Candle info is drawn last, so it paints over everything else on this layer.
                DrawCandleInfo(g);
            }
            catch (Exception ex)
            {
                this.LogError(string.Empty, ex);
            }
        }

        /// <summary>
        /// Drawings the panels.
        /// </summary>
        private void DrawChartOverlays(Graphics g, bool clear)
        {
            // Unlike the other layer methods this one has no try/catch, so exceptions reach its
            // caller.
            if (Core == null)
                return;

            g.SmoothingMode = Parameters.Settings.UseSmoothing
                ? SmoothingMode.AntiAlias
                : SmoothingMode.None;

            if (clear)
                g.Clear(Color.Transparent);

            // One enumerator variable is reused for the labels of every panel.
            Dictionary<string, LabelStyle>.Enumerator enLabels;

            foreach (MarkerStyle item in polylines)
            {
                // Only polylines with three or more points are drawn.
                if (item.Points.Count <= 2)
                    continue;

                g.DrawLines(new Pen(item.Color, item.Width),
                    item.Points.ToArray());
            }

            // The panel list is locked while its labels are read, as in DrawPanels.
            lock (Data.Panels)
            {
                foreach (IPanel panel in Data.Panels)
                {
                    // Перебираем полученные метки
                    enLabels = panel.Labels.GetEnumerator();
                    // Each label is measured from its subtitle and font and widened by 5 px for
                    // padding.
                    while (enLabels.MoveNext())
                    {
                        KeyValuePair<string, LabelStyle> label = enLabels.Current;
                        LabelStyle lbPr = label.Value;

                        SizeF bounds = g.MeasureString(lbPr.subtitle, lbPr.font);
                        bounds = new SizeF(bounds.Width + 5f, bounds.Height);

                        // The top edge is the row for lbPr.top plus lbPr.width pixels; when
                        // isVisible is set the box moves up by its own height so it sits above
                        // that point.
                        int top = GetLayout().GetRowY(lbPr.top, false)
                                  + lbPr.width;
                        if (lbPr.isVisible)
                            top -= (int)bounds.Height;

                        // A result of -1 from FindColumnAt means no column was found, and the
                        // label is skipped.
                        int left = GetLayout().FindColumnAt(lbPr.left, true);
                        if (left != -1)
                        {
                            // Left puts the box's right edge at the column, Right shifts it one
                            // column width (candleCount) over, and Center centers it on the
                            // column; left 100, candleCount 10 and width 40 give 100 + 5 - 20 =
                            // 85. lbPr.height is then added as a horizontal offset.
                            if (lbPr.alignment == LabelStyle.TextAlign.Left) // Слева
                                left -= (int)bounds.Width;

                            if (lbPr.alignment == LabelStyle.TextAlign.Right) // Справа
                                left += Parameters.candleCount;

                            if (lbPr.alignment == LabelStyle.TextAlign.Center) // По центру
                                left = Convert.ToInt32((left + Parameters.candleCount / 2d) - bounds.Width / 2);
                            left += lbPr.height;

                            // The box is filled with lbPr.borderColor, outlined with
                            // lbPr.foreColor and its text drawn with lbPr.backColor.
                            var cell = new Rectangle(left, top, (int)bounds.Width, (int)bounds.Height);
                            FillRectangleIfChanged(g, new SolidBrush(lbPr.borderColor), cell);
                            g.DrawRectangle(new Pen(lbPr.foreColor), cell);

                            g.DrawString(lbPr.subtitle, lbPr.font,
                                new SolidBrush(lbPr.backColor), cell);
                        }
                    }
                }
            }

            DrawClusterProfile(g);
            DrawingHelpers.DrawTradingObjects(Core.TradingManager, g);
            // Passing false runs the horizontal queue, which holds the time axis band and its
            // labels; DrawTimeAxis rebuilds both queues first.
            DrawGridLines(false, g, axisBorderPen, minorGridPen, textBrush,
                backgroundBrush);

            // The two axis lines run from anchorPoint to offsetPoint and from offsetPoint left to
            // x = 0.
            g.DrawLine(axisPen,
                GetLayout().anchorPoint,
                GetLayout().offsetPoint);

            g.DrawLine(axisPen,
                GetLayout().offsetPoint,
                new Point(0, GetLayout().offsetPoint.Y));

            // A fully transparent session line color turns session labels off.
            if (Parameters.Settings.NewSessionLineColor.A != 0)
            {
                foreach (var item in sessionStarts)
                {
                    DrawNewSessionLabel(item.Value, g, item.Key);
                }
            }

            // The 12 px box near lastBoundary shows one string when labels are on, and another
            // only when ChartOffset differs from 30.
            if (Parameters.showLabels)
            {
                Rectangle Position = new Rectangle(
                    new Point(GetLayout().lastBoundary - 15, 2),
                    new Size(12, 12)
                );

                g.DrawRectangle(axisBorderPen, Position);
                Font headFont = new Font(Parameters.labelFont.FontFamily, 9,
                    FontStyle.Regular, GraphicsUnit.Pixel, 204);

                g.DrawString(ResourceStrings.LookupString(-1879444497), headFont, textBrush, Position, CenteredFormat);
            }
            else if (Parameters.Settings.ChartOffset != 30)
            {
                var lineRect = new Rectangle(
                    new Point(GetLayout().lastBoundary - 15, 2),
                    new Size(12, 12)
                );

                g.DrawRectangle(axisBorderPen, lineRect);
                var headFont = new Font(Parameters.labelFont.FontFamily, 9,
                    FontStyle.Regular, GraphicsUnit.Pixel, 204);
                g.DrawString(ResourceStrings.LookupString(-1879444521), headFont, textBrush, lineRect, CenteredFormat);
            }

            // Long and short prices from a live source each get an axis callout, but only when
            // non-zero.
            if (Data.HasLiveSource())
            {
                if (Data.LiveSource.LastLongPrice != 0)
                {
                    string str = Data.FormatPrice(Data.LiveSource.LastLongPrice);
                    DrawAxisLabel(labelLocation, labelSize, axisBorderPen, labelBrush, g,
                        Data.LiveSource.LastLongPrice, str);
                }

                if (Data.LiveSource.LastShortPrice != 0)
                {
                    string str = Data.FormatPrice(Data.LiveSource.LastShortPrice);
                    DrawAxisLabel(labelLocation, labelSize, axisBorderPen, labelBrush, g,
                        Data.LiveSource.LastShortPrice, str);
                }
            }

            // An empty LastPriceText falls back to the formatted last close; this callout comes
            // after the live-source ones, so it paints over them where they overlap.
            var text = Data.LastPriceText;
          
            if (Data.LastPriceText == string.Empty)
            {
                text = Data.FormatPrice(Data.LastClose);
            }

            DrawAxisLabel(labelLocation, labelSize, axisBorderPen,
                labelBrush, g, Data.LastClose, text);
        
            // The scroll marker shows when the view does not end at the last candle or the
            // horizontal offset differs from its default; lastBarIndex 98 with 100 candles shows
            // it.
            if (lastBarIndex != Data.Candles.Count - 1 || Parameters.maxTradeSize + GetLayout().columnOffset != Parameters.DefaultoffsetX)
            {
                // The marker uses the inverse of the background color so it stays visible on any
                // background.
                Pen scalToolPen = new Pen(ColorHelper.InvertAColour(Parameters.Settings.BackGround.To()), 1);
                SolidBrush scalToolPenBrush = new SolidBrush(scalToolPen.Color);

                var rectScal = new Rectangle(GetLayout().plotArea.Width - 30, 5, 20, 20);
                g.DrawRectangle(scalToolPen, rectScal);

                var scalePoints = new Point[3];
                // In the 20 px box at (X, Y) the triangle has points (X+5, Y+4), (X+5, Y+16) and
                // (X+13, Y+10), and a 2 x 12 bar starts at (X+13, Y+4), giving a triangle that
                // points right at a bar.
                scalePoints[0] = new Point(rectScal.X + rectScal.Width / 3 - 1, rectScal.Y + rectScal.Height / 5);
                scalePoints[1] = new Point(scalePoints[0].X, rectScal.Y + rectScal.Height - rectScal.Height / 5);
                int yind = scalePoints[1].Y - scalePoints[0].Y;
                int yind2 = scalePoints[0].Y + yind / 2;
                scalePoints[2] = new Point(rectScal.X + rectScal.Width * 2 / 3, yind2);

                g.FillPolygon(scalToolPenBrush, scalePoints);


                FillRectangleIfChanged(g, scalToolPenBrush,
                    new Rectangle(new Point(scalePoints[2].X, scalePoints[0].Y), new Size(2, yind)));
            }
        }

        /// <summary>
        /// Fills a rectangle unless secondCmp is set and both brushes are the same object (a plain
        /// reference comparison), or the area matches lastBounds exactly; lastBounds is updated
        /// only when a fill happens, so the same rectangle twice in a row fills once. useSmaller
        /// paints only the top 1 px row of the area.
        /// </summary>
        private void FillRectangleOnce(SolidBrush firstbrush, Rectangle drawnArea,
            Graphics graphics, bool useSmaller, bool secondCmp, Brush secondBrush)
        {

            if (secondCmp && firstbrush == secondBrush)
            {
                return;
            }

            if (drawnArea.X == lastBounds.X && drawnArea.Y == lastBounds.Y && drawnArea.Width == lastBounds.Width && drawnArea.Height == lastBounds.Height)
            {
                return;
            }

            lastBounds = drawnArea;

            if (useSmaller)
            {
                graphics.FillRectangle(firstbrush, drawnArea.X, drawnArea.Y, drawnArea.Width, 1);
            }
            else
            {
                graphics.FillRectangle(firstbrush, drawnArea);
            }   
        }

        /// <summary>
        /// Drawings the scale.
        /// </summary>
        private void DrawTimeAxis(Graphics g, Pen scalePen, Pen timeScalePen, SolidBrush timeScaleSolidBrush, SolidBrush timeScaleSolidBrushScale)
        {
            // One DrawContext carries the pens, brushes and graphics shared by every queued grid
            // line and label.
            DrawContext context = new DrawContext();
            context.Graphics = g;
            context.PrimaryPen = scalePen;
            context.SecondaryPen = timeScalePen;
            context.PrimaryBrush = timeScaleSolidBrush;
            context.SecondaryBrush = timeScaleSolidBrushScale;
            context.OwnerDrawer = this;

            try
            {
                // One GridState is shared by all the lines and labels queued below, and its Bounds
                // are set only after the loop.
                GridState state = new GridState();
                state.Context = context;
                Dictionary<int, string> timeLabels = new Dictionary<int, string>();

                // Both queues are emptied so each call rebuilds them from scratch; DrawGridLines
                // relies on this before running one of them.
                verticalGrid.actions.Clear();
                horizontalGrid.actions.Clear();

                // Half a column width puts the grid line at the middle of its bar.
                int halfBar = Parameters.candleCount / 2;
                // A non-zero CustomVertGridStep places lines on boundaries of that many minutes;
                // zero spaces them by bar count (tileStep) instead.
                int gridStep = Parameters.Settings.CustomVertGridStep;
                // Minutes are counted from DateTime's zero value, so a gridStep of 15 puts lines
                // where the minute count crosses a multiple of 15.
                DateTime gridOrigin = default(DateTime);
                int lastUsedX = 0;
                TimeVisualType tstct = Parameters.Settings.TimeFormat;
                bool isDaily;
                // isDaily is true only when chartPeriod has its default value and timeFrame, cast
                // to int, equals 1440.
                if (Parameters.chartPeriod != default(ChartPeriod))
                {
                    isDaily = false;
                }
                else
                {
                    isDaily = (int)Parameters.timeFrame == 1440;
                }

                string timeFormat = SettingsStorage.GetTimeFormat(tstct, isDaily,
                    Parameters.chartPeriod == ChartPeriod.TimeFrame);

                // Half the formatted width of a sample time plus 5 px; a 60 px sample gives 35.
                int approxTextWidth = (int) context.Graphics.MeasureString(default(DateTime).ToString(timeFormat), Parameters.titleFont).Width / 2 + 5;

                // Ориентачно как часто должна быть одна надпись, чтобы не перекрывали друг-друга
                int tileStep = ((approxTextWidth * 2) / Parameters.candleCount);
                // With 35 and candleCount 10, tileStep is 70 / 10 = 7, so every seventh bar gets a
                // label; wide bars would give 0, which is raised to 1 so the modulo below never
                // divides by zero.
                if (tileStep == 0)
                    tileStep = 1;

                // Добавляем 1, так как надо забунферить на 1 бар больше
                int firstvisual = lastBarIndex + 1;
                // The loop runs tickStep + 2 times; column i shows bar lastBarIndex - i, because
                // firstvisual starts one past lastBarIndex and is decremented first in each pass.
                for (int i = 0; i <= Parameters.tickStep + 1d; i++)
                {
                    try
                    {
                        GridLine vertParams = new GridLine();
                        vertParams.ScaleRef = state;
                        vertParams.ContextRef = context;

                        // Позиция на массиве
                        firstvisual--;

                        if (firstvisual < 0)
                            break;

                        if (firstvisual > (Data.Candles.Count - 1))
                            break;

                        // в зависимости от настроек, не рисуем подписи
                        if (gridStep == 0)
                        {
                            // не рисуем подписией
                            if (firstvisual % tileStep != 0)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // не рисуем лишние линии сетки
                            if (firstvisual > 0)
                            {
                                // Two neighbouring bars that start in the same minute of the same
                                // day get no grid line; seconds are ignored.
                                if (Data.Candles[firstvisual].BeginTime.Minute ==
                                    Data.Candles[firstvisual - 1].BeginTime.Minute &&
                                    Data.Candles[firstvisual].BeginTime.Hour ==
                                    Data.Candles[firstvisual - 1].BeginTime.Hour &&
                                    Data.Candles[firstvisual].BeginTime.Date ==
                                    Data.Candles[firstvisual - 1].BeginTime.Date)
                                {
                                    continue;
                                }

                                // Line only at a gridStep boundary: with gridStep 15, bars at
                                // minute counts 29 and 30 fall in cells 1 and 2 and get a line,
                                // while 31 after 30 shares cell 2 and does not. Bar 0 has no
                                // predecessor and always passes.
                                int currentMinutes = (int)(Data.Candles[firstvisual].BeginTime - gridOrigin).TotalMinutes;
                                int previousMinutes = (int)(Data.Candles[firstvisual - 1].BeginTime - gridOrigin).TotalMinutes;
                                int nextGridCellNum = currentMinutes / gridStep;
                                int alreadyDrawnGridCell = previousMinutes / gridStep;

                                if (nextGridCellNum == alreadyDrawnGridCell)
                                {
                                    continue;
                                }
                            }
                        }

                        // Only the last candle records its x through SetLastBarX, and only when it
                        // survives the filters above.
                        int xind = GetLayout().GetColumnX(i);

                        if (firstvisual == Data.Candles.Count - 1)
                        {
                            Core.SetLastBarX(xind);
                        }

                        // Cluster charts end the line at the column's left edge instead of its
                        // middle.
                        vertParams.StartX = xind + halfBar;
                        vertParams.EndX = vertParams.StartX;

                        if (Parameters.barsType == BarsType.Clusters)
                        {
                            vertParams.EndX = xind;
                        }

                        // Scanning stops once a line would lie past the right edge at
                        // anchorPoint.X.
                        if (vertParams.StartX > GetLayout().anchorPoint.X)
                            break;

                        // lastUsedX starts at 0, so a first line closer than approxTextWidth to x
                        // = 0 is skipped as well; with 35, a line at x = 20 is dropped.
                        if (Math.Abs(lastUsedX - vertParams.StartX) < approxTextWidth)
                            continue;

                        // Every accepted line queues its top tick, the lower part of the grid line
                        // only when ShowVericalGrid is set, and a label keyed by x with the bar
                        // time shifted by Data.TimeZone hours.
                        lastUsedX = vertParams.StartX;

                        // Рисуем основную компоненту штриха
                        verticalGrid.Enqueue(vertParams.DrawTopTick);

                        // Добавляем отдельную компоненту вертикальной линии сетки
                        if (Parameters.Settings.ShowVericalGrid)
                            verticalGrid.Enqueue(vertParams.DrawBottomTick);

                        // На ось времени
                        timeLabels.Add(vertParams.StartX,
                            Data.Candles[firstvisual].BeginTime.AddHours((double)Data.TimeZone).ToString(timeFormat));
                    }
                    catch (Exception ex)
                    {
                        // Errors are caught per bar, so a duplicate x key, which makes
                        // Dictionary.Add throw, costs only that bar's label and the loop
                        // continues.
                        this.LogError(ResourceStrings.LookupString(-1879444513), ex);
                    }
                }

                // The axis band is defaultLength tall and ends at overflowMarker; FillBounds is
                // queued before any label, so labels paint over it.
                state.Bounds = new Rectangle(new Point(0, GetLayout().overflowMarker - Parameters.defaultLength), new Size(GetLayout().plotArea.Width, Parameters.defaultLength));
                horizontalGrid.Enqueue(state.FillBounds);

                // lastUsedX is reused here as the left edge of the last label placed.
                lastUsedX = 0;
                foreach (KeyValuePair<int, string> st in timeLabels)
                {
                    LabelCell vw = new LabelCell();
                    vw.Area = state;
                    // A label is placed when it is the first or when its right edge ends at or
                    // before the previous label's left edge; with the previous label at 500 and
                    // half-width 35 the edge is 465, so a key of 430 is placed and 440 is dropped.
                    vw.Context = context;

                    // Перекрытие старой надписи с новой
                    if (st.Key + approxTextWidth <= lastUsedX || lastUsedX == 0)
                    {
                        vw.X = st.Key;
                        horizontalGrid.Enqueue(vw.DrawLeader);

                        // The label box is centered on its line, twice the half-width wide,
                        // starting 6 px below the price area and 8 px shorter than the band.
                        vw.Bounds = new Rectangle(new Point(vw.X - approxTextWidth, GetLayout().offsetPoint.Y + 6), new Size(approxTextWidth * 2, Parameters.defaultLength - 8));
                        lastUsedX = vw.Bounds.X;
                        vw.Label = st;
                        horizontalGrid.Enqueue(vw.DrawLabel);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError(ResourceStrings.LookupString(-1879444539), ex);
            }
        }

        /// <summary>
        /// Drawings the vertical scale segment.
        /// </summary>
        private void DrawGridLines(bool hist, Graphics g, Pen scalePen, Pen timeScalePen, SolidBrush timeScaleSolidBrush, SolidBrush timeScaleSolidBrushScale)
        {
            // Both queues are rebuilt on every call, then only the vertical queue runs for hist
            // and the horizontal one otherwise; the other stays filled until the next rebuild.
            DrawTimeAxis(g, scalePen, timeScalePen, timeScaleSolidBrush, timeScaleSolidBrushScale);
            if (hist)
            {
                verticalGrid.RunAll();
            }
            else
            {
                horizontalGrid.RunAll();
            }

        }

        private void DrawAxisLabel(Point lineDrawPoint, Size lineSize, Pen timeScalePen, Brush timeScaleSolidBrushScale, Graphics g, int price, string roundedPrice)
        {
            // lineDrawPoint is a struct parameter, so moving it to center the label on the price
            // row leaves the caller's value unchanged.
            int y = GetLayout().GetRowY(price, false);

            lineDrawPoint.Y = y - (lineSize.Height / 2);
            Rectangle priceTitlePosition = new Rectangle(lineDrawPoint, lineSize);

            Rectangle lastLevelRectangle = priceTitlePosition;
            // The callout y is the label's vertical middle; a price row at y 300 with height 15
            // gives a top of 293 and 293 + 7 = 300, so it lands back on the row.
            int resultY = Convert.ToInt32(Math.Round(Convert.ToDouble(lastLevelRectangle.Y + (lastLevelRectangle.Size.Height / 2)), 0));
            
            DrawCallout(roundedPrice, resultY, timeScalePen,
                new SolidBrush(Parameters.Settings.AxisCurrentForeColor.To()), timeScaleSolidBrushScale, g,
                GetLayout().offsetPoint.X, axisLabelFormat, false, 1, true, DashStyle.Solid);
        }
    }
}
