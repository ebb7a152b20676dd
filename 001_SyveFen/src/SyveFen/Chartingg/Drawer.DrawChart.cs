/*
 * Paints one full frame of the price chart onto a GDI+ Graphics: price-axis labels and grid, then
 * one column per visible candle drawn as OHLC bars, candles, a line or per-price cluster cells,
 * then indicator panels and their series. DrawChart walks columns from lastBarIndex toward older
 * candles by decrementing a shared barIndex, and stops at the first column that falls off-screen
 * or outside Data.Candles. Cluster cells register ClickableRegion objects with a LevelCache held
 * in a LayoutHolder, and each region keeps the same text-drawing Action that was run while
 * painting. Indicator output is partly drawn at once and partly deferred into an ActionQueue and a
 * GraphicsDrawer list, which run after the bottom panel backgrounds are filled. The drawing passes
 * over Data.Panels lock that collection, and failures inside the main body are logged through
 * LoggerHelper instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using OBVENO.Types;

namespace SyveFen.Chartingg
{
    public partial class Drawer
    {
        /// <summary>
        /// Runs once per repaint with the Graphics to paint on and returns nothing. Its results are
        /// the pixels drawn plus state left for later frames and other Drawer members: colour and
        /// brush fields, labelLocation, sessionStarts, the layout's current row, and changes
        /// written into Parameters such as a grown defaultOffset or barsType forced from Clusters
        /// to Candles. The statements before the outer try are not guarded, so an exception there
        /// reaches the caller.
        /// </summary>
        private void DrawChart(Graphics context)
        {
            // Painters, cell drawers and panel drawers created further down receive this object
            // through their Context or TargetRef properties instead of the Graphics itself, so
            // drawing done at once and drawing run later from the queue both land on the same
            // Graphics; Owner is set to this Drawer.
            RenderContext renderContext = new RenderContext();
            renderContext.Graphics = context;
            renderContext.Owner = this;
            // With no Core the frame is left blank: text hinting, smoothing and lastBarIndex are
            // not touched, and no field from the previous frame is reset.
            if (Core == null)
            {
                return;
            }
            context.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            // lastBarIndex is the index of the candle shown in column 0, read from
            // Parameters.minTradeSize on every frame. Each column loop below starts barIndex at
            // lastBarIndex + 1 and decrements before use, and the current-price line near the end
            // is drawn only when lastBarIndex is the last candle.
            lastBarIndex = Parameters.minTradeSize;
            // UseSmoothing picks HighQuality or HighSpeed anti-aliasing for every line and fill in
            // the frame; the same setting later decides whether the max-level outline of a cluster
            // cell is shifted one pixel up and left before it is drawn.
            context.SmoothingMode = Parameters.Settings.UseSmoothing ? SmoothingMode.HighQuality : SmoothingMode.HighSpeed;
            try
            {
                // The holder starts empty; its Layout gets a new LevelCache only after the overlay
                // panels have been scanned for anyDataSeries. Painters are handed the holder, not
                // the cache, so they all reach the one cache assigned for this frame.
                LayoutHolder layoutHolder = new LayoutHolder();
                // sessionStarts is refilled during the candle pass with one entry per session
                // separator drawn, so the previous frame's entries are removed before any column
                // is visited.
                sessionStarts.Clear();
                // rowSlack on the current layout is zeroed before any row coordinate is requested
                // through GetRowY or GetRowYClamped in this frame.
                GetLayout().rowSlack = 0;
                // Clusters are not drawn while Data reports a live source: barsType is rewritten
                // to Candles inside Parameters itself, so the change also holds for later frames
                // and for any other code that reads Parameters.barsType.
                if (Parameters.barsType == BarsType.Clusters && Data.HasLiveSource())
                {
                    Parameters.barsType = BarsType.Candles;
                }

                // Assigning BackGround its own value runs the property's setter again. This
                // happens only while BackGroundBrush is null, and BackGroundBrush is the brush
                // used near the end to fill each visible bottom panel.
                if (Parameters.Settings.BackGroundBrush == null)
                {
                    Parameters.Settings.BackGround = Parameters.Settings.BackGround;
                }

                // DrawCandleInfo is called before the axis labels, grid and candles, so anything
                // it paints inside the plot area can be covered by what this method draws
                // afterwards.
                DrawCandleInfo(context);

                // CutLongText switches all four shared StringFormats, centred, right, left and
                // axis labels, to ellipsis trimming, otherwise to none. The choice holds for every
                // DrawString in this frame that uses one of them, including cluster cell text
                // drawn through clusterStyle.Format and the panel legends.
                if (Parameters.ClusterSettings.CutLongText)
                {
                    CenteredFormat.Trimming = RightFormat.Trimming = LeftFormat.Trimming = axisLabelFormat.Trimming = StringTrimming.EllipsisCharacter;
                }
                else
                {
                    CenteredFormat.Trimming = RightFormat.Trimming = LeftFormat.Trimming = axisLabelFormat.Trimming = StringTrimming.None;
                }

                polylines.Clear();

                // The price axis widens to fit the formatted last close plus 5 pixels and is never
                // narrowed here. Example: a measured width of 62.3 with defaultOffset 60 gives
                // 67.3 > 60, so defaultOffset += 62 - 60 + 5 and becomes 67, the truncated width
                // plus 5. A measured width of 50 leaves it at 60.
                SizeF lastPriceSize = context.MeasureString(Data.FormatPrice((double)Data.LastClose), Parameters.titleFont);
                if (lastPriceSize.Width + 5f > Parameters.defaultOffset)
                {
                    Parameters.defaultOffset += (int)lastPriceSize.Width - Parameters.defaultOffset + 5;
                }

                ChartColorSettings set = Parameters.Settings;
                ClusterSettings clusterSettings = Parameters.ClusterSettings;
                // Six highlight rules, one per filter slot of ClusterSettings, kept in slot order.
                // In the per-level loop every rule whose TryHighlight succeeds overwrites the
                // filter colours, so when several slots match the same level the highest-numbered
                // matching slot decides the cell and text colours.
                List<EjectionClusterHighlighter> levelRules = new List<EjectionClusterHighlighter>();
                levelRules.Add(new EjectionClusterHighlighter(clusterSettings.Filter1, clusterSettings.Type1, ColorHelper.To(clusterSettings.BackGround1), ColorHelper.To(clusterSettings.ForeGround1)));
                levelRules.Add(new EjectionClusterHighlighter(clusterSettings.Filter2, clusterSettings.Type2, ColorHelper.To(clusterSettings.BackGround2), ColorHelper.To(clusterSettings.ForeGround2)));
                levelRules.Add(new EjectionClusterHighlighter(clusterSettings.Filter3, clusterSettings.Type3, ColorHelper.To(clusterSettings.BackGround3), ColorHelper.To(clusterSettings.ForeGround3)));
                levelRules.Add(new EjectionClusterHighlighter(clusterSettings.Filter4, clusterSettings.Type4, ColorHelper.To(clusterSettings.BackGround4), ColorHelper.To(clusterSettings.ForeGround4)));
                levelRules.Add(new EjectionClusterHighlighter(clusterSettings.Filter5, clusterSettings.Type5, ColorHelper.To(clusterSettings.BackGround5), ColorHelper.To(clusterSettings.ForeGround5)));
                levelRules.Add(new EjectionClusterHighlighter(clusterSettings.Filter6, clusterSettings.Type6, ColorHelper.To(clusterSettings.BackGround6), ColorHelper.To(clusterSettings.ForeGround6)));

                // These assignments go to fields, not locals: CurrentBarColor, AskColor, BidColor,
                // the axis and crosshair colours, labelBrush, priceLinePen, textBrush,
                // backgroundBrush, axisBorderPen and minorGridPen keep this frame's settings after
                // the method returns, and are rebuilt from ChartColorSettings on the next frame,
                // so a changed setting shows on the next repaint. The locals created alongside
                // them live for this frame only.
                CurrentBarColor = ColorHelper.To(set.AxisCurrentBackColor);
                AskColor = ColorHelper.To(set.AskColor);
                BidColor = ColorHelper.To(set.BidColor);
                cellBorderColor = ColorHelper.To(set.CellBorderColor);
                axisColor = ColorHelper.To(set.AxisColor);
                axisTextColor = ColorHelper.To(set.AxisTextColor);
                crosshairColor = ColorHelper.To(set.Сl_crosshair);
                Color buyColor = ColorHelper.To(set.BuyColor);
                Color sellColor = ColorHelper.To(set.SellColor);
                SolidBrush legendBrush = new SolidBrush(ColorHelper.To(set.TextHistogramColor));
                labelBrush = new SolidBrush(CurrentBarColor);
                priceLinePen = new Pen(new SolidBrush(crosshairColor));
                textBrush = new SolidBrush(axisTextColor);
                backgroundBrush = new SolidBrush(axisColor);
                axisBorderPen = new Pen(new SolidBrush(axisTextColor));
                minorGridPen = set.GridPen.CreatePen();
                SolidBrush buyBrush = new SolidBrush(buyColor);
                SolidBrush sellBrush = new SolidBrush(sellColor);
                // clusterBorderPen outlines each cluster column. With BorderColorByDirection it is
                // replaced by a pen built from the candle's body brush inside every cluster
                // column, and because the variable is declared out here, each replacement stays in
                // effect until the next cluster column replaces it.
                Pen clusterBorderPen = new Pen(new SolidBrush(cellBorderColor), (float)clusterSettings.ClusterBorderWidth);
                Pen candleBorderPen = new Pen(new SolidBrush(cellBorderColor), (float)set.CandleBorderWidth);
                Color clusterBidColor = ColorHelper.To(clusterSettings.Bid);
                Color clusterAskColor = ColorHelper.To(clusterSettings.Ask);
                Color volumeColor = ColorHelper.To(clusterSettings.Volumes);
                SolidBrush askBrush = new SolidBrush(clusterAskColor);
                SolidBrush bidBrush = new SolidBrush(clusterBidColor);
                // transparentBrush is the default fill of every cluster cell in the level loop,
                // meaning no visible fill, and the body brush of TransparentCandles before any
                // PaintBars override.
                SolidBrush transparentBrush = new SolidBrush(Color.Transparent);
                // A hidden time axis ends the frame here: the colour fields and brushes above are
                // refreshed, but no price labels, grid, candles or panels are drawn, and the
                // LevelCache is not replaced.
                if (!Parameters.showTimeAxis)
                {
                    return;
                }

                // anyDataSeries is true when some price-overlay panel carries a
                // PriceSelectionDataSeries or an old series accepted by IsBigTradesSeries. It is
                // searched only in Clusters mode and stays false otherwise, and it is passed into
                // the LevelCache constructor. The search stops at the first panel that matches;
                // within a panel the typed series are tested before OldSeries is scanned.
                bool anyDataSeries = false;
                if (Parameters.barsType == BarsType.Clusters)
                {
                    foreach (IPanel item in Data.Panels.Where(x => x.OverlayOnPrice))
                    {
                        if (item.DataSeries.OfType<OBVENO.Indicators.PriceSelectionDataSeries>().Any())
                        {
                            anyDataSeries = true;
                        }
                        if (anyDataSeries)
                        {
                            break;
                        }
                        if (item.OldSeries.Any(IsBigTradesSeries))
                        {
                            anyDataSeries = true;
                        }
                        if (anyDataSeries)
                        {
                            break;
                        }
                    }
                }

                // labelLocation and labelSize form the shared axis label box, defaultOffset wide
                // and 15 high. Only labelLocation's X and Y are moved for each label, here for
                // price rows and later for the bottom-panel range labels, which reuse the X set
                // below.
                labelLocation = GetLayout().offsetPoint;
                labelSize = new Size(Parameters.defaultOffset, 15);
                // A new LevelCache per frame receives the clickable cells of the cluster pass
                // through BeginPeriod and AddLevel; it is built with the anyDataSeries flag found
                // above.
                layoutHolder.Layout = new LevelCache(anyDataSeries);
                // FadeColor is the chart background colour. Cluster gradients blend toward it when
                // the cluster background is fully transparent, and the big-trade brushes blend the
                // series colour toward it.
                FadeColor = ColorHelper.To(set.BackGround);
                Color clusterBackColor = ColorHelper.To(clusterSettings.ClusterBG);
                Color clusterForeColor = ColorHelper.To(clusterSettings.Foreground);
                // closeButtonColor is derived from the background by InvertAColour and is used for
                // the close box drawn on each visible bottom panel.
                Color closeButtonColor = ColorHelper.InvertAColour(FadeColor);

                try
                {
                    ClusterStyle clusterStyle = new ClusterStyle();
                    // priceStepnum is the spacing, in price rows, between axis labels. It starts
                    // as 50 / ВысотаСтрок rounded by Convert.ToInt32, which rounds halves to even,
                    // then snaps: 0 becomes 1, 1 to 4 become 5, 5 to 9 become 10, larger values go
                    // to the nearest multiple of 10. Examples: ВысотаСтрок 8 gives 6.25, then 6,
                    // then 10; ВысотаСтрок 2 gives 25, and 25 / 10 = 2.5 rounds to 2, so 20. A
                    // positive CustomGridStep replaces all of this. ВысотаСтрок 0 makes the
                    // quotient infinite and Convert.ToInt32 throws OverflowException, logged by
                    // the catch closing this block.
                    int priceStepnum = Convert.ToInt32(50d / Parameters.ВысотаСтрок);
                    if (set.CustomGridStep > 0)
                    {
                        priceStepnum = set.CustomGridStep;
                    }
                    else if (priceStepnum == 0)
                    {
                        priceStepnum = 1;
                    }
                    else if (priceStepnum < 5)
                    {
                        priceStepnum = 5;
                    }
                    else if (priceStepnum < 10)
                    {
                        priceStepnum = 10;
                    }
                    else
                    {
                        priceStepnum = Convert.ToInt32(priceStepnum / 10d) * 10;
                    }
                    // Axis labels begin 8 pixels right of offsetPoint.X, just past the short tick
                    // that runs from offsetPoint.X to offsetPoint.X + 7.
                    labelLocation.X = GetLayout().offsetPoint.X + 8;
                    // Visits every price row from gridStep to gridStep + labelStep inclusive and
                    // labels only rows divisible by priceStepnum; with priceStepnum 10 and
                    // gridStep 1003 the first label is row 1010. The text is the row number passed
                    // through Data.FormatPrice, and the 15-pixel box is centred vertically on the
                    // row by subtracting half its height.
                    for (int i = Parameters.gridStep; i <= Parameters.gridStep + Parameters.labelStep; i++)
                    {
                        if (i % priceStepnum != 0)
                        {
                            continue;
                        }
                        string priceString = Data.FormatPrice((double)i);
                        // ay is the non-cluster row Y and positions the label; by uses cluster
                        // coordinates when barsType is Clusters and positions the tick and grid
                        // line, so in Clusters mode the grid line follows the cell grid while the
                        // label stays centred on the plain row Y.
                        int ay = GetLayout().GetRowY(i, false);
                        int by = GetLayout().GetRowY(i, Parameters.barsType == BarsType.Clusters);
                        labelLocation.Y = ay - labelSize.Height / 2;
                        Rectangle priceRectangle = new Rectangle(labelLocation, labelSize);
                        context.DrawString(priceString, Parameters.titleFont, textBrush, priceRectangle, axisLabelFormat);
                        // The 7-pixel axis tick is drawn for every chart type except Clusters. The
                        // horizontal grid line does not depend on chart type and runs from
                        // plotArea.X to the axis edge at offsetPoint.X whenever
                        // ShowVHorizontalGrid is set.
                        if (Parameters.barsType != BarsType.Clusters)
                        {
                            context.DrawLine(axisBorderPen, new Point(GetLayout().offsetPoint.X, by), new Point(GetLayout().offsetPoint.X + 7, by));
                        }
                        if (set.ShowVHorizontalGrid)
                        {
                            context.DrawLine(minorGridPen, new Point(GetLayout().plotArea.X, by), new Point(GetLayout().offsetPoint.X, by));
                        }
                    }
                    // DrawGridLines runs after the price labels and before the panels and candles,
                    // so everything drawn later in the frame paints over the grid.
                    DrawGridLines(true, context, axisBorderPen, minorGridPen, textBrush, backgroundBrush);
                    // RecalculateProportional is called before the chart-wide maxima are read
                    // below; those maxima scale the histograms and gradients whenever
                    // ProportionalHistogram is on.
                    Data.RecalculateProportional();
                    // lineMarker collects one point per drawn column for the Line chart type, in
                    // the cell border colour; the polyline itself is drawn once, after all
                    // columns.
                    MarkerStyle lineMarker = new MarkerStyle();
                    lineMarker.Color = ColorHelper.To(set.CellBorderColor);
                    // barIndex starts one past lastBarIndex because every column loop decrements
                    // it before use, so column 0 shows lastBarIndex. SetCurrentRow(-1) clears the
                    // current row; it is set again only if the newest candle is reached in the
                    // loop.
                    int barIndex = lastBarIndex + 1;
                    GetLayout().SetCurrentRow(-1);
                    // Chart-wide maxima for time, volume, bid, ask, negative and positive delta,
                    // and trades. With ProportionalHistogram off they are overwritten in every
                    // cluster column by that candle's own maxima, floored at 1, so the same
                    // variables serve both scaling modes.
                    uint totalTimeForEveryCell = Data.GetMaxTime();
                    int totalVolsForEveryCell = Data.GetMaxVolume();
                    int totalBidsForEveryCell = Data.GetMaxBid();
                    int totalAsksForEveryCell = Data.GetMaxAsk();
                    int totalNegDeltaForEveryCell = Data.GetMaxNegativeDelta();
                    int totalPosDeltaForEveryCell = Data.GetMaxPositiveDelta();
                    int totalTradesForEveryCell = Data.GetMaxTickCount();
                    // Cluster text is right-aligned by default; BidAsk, BidAskLadder,
                    // BidAskDigitalHistogram, BidAskProfile, Delta and VolumexDelta switch
                    // clusterStyle.Format to centred text, shared by every painter of the frame.
                    clusterStyle.Visualization = Parameters.clusterVisualization;
                    clusterStyle.Format = RightFormat;
                    ClusterVisualizationType visualization = clusterStyle.Visualization;
                    if (visualization == ClusterVisualizationType.BidAsk || visualization == ClusterVisualizationType.BidAskLadder || visualization == ClusterVisualizationType.BidAskDigitalHistogram || visualization == ClusterVisualizationType.BidAskProfile || visualization == ClusterVisualizationType.Delta || visualization == ClusterVisualizationType.VolumexDelta)
                    {
                        clusterStyle.Format = CenteredFormat;
                    }
                    // rowHeight is the pixel distance between rows gridStep and gridStep + 1 in
                    // cluster coordinates, minus 1 and at least 1. Example: rows at Y 400 and 388
                    // give 11. It gates and sizes the auto-fitted cluster font for every level of
                    // every candle.
                    int rowHeight = Math.Abs(GetLayout().GetRowYClamped(Parameters.gridStep + 1, true, false) - GetLayout().GetRowYClamped(Parameters.gridStep, true, false)) - 1;
                    if (rowHeight < 1)
                    {
                        rowHeight = 1;
                    }

                    try
                    {
                        // Panels not marked OnTopOfPrice are drawn now, beneath the candles: Draw
                        // first, then DrawObjects, panel by panel. An exception ends this pass for
                        // the remaining panels and is logged, and the candle pass still runs.
                        lock (Data.Panels)
                        {
                            foreach (IPanel item in Data.Panels)
                            {
                                if (!item.OnTopOfPrice)
                                {
                                    item.Draw(context, item, GetLayout(), Parameters);
                                    item.DrawObjects(context, GetLayout(), Parameters);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879445454), exc);
                    }

                    // foreBrush and volumeBrush are created once per frame and shared by every
                    // cluster cell; foreBrush is also the text brush every level starts from.
                    SolidBrush foreBrush = new SolidBrush(clusterForeColor);
                    SolidBrush volumeBrush = new SolidBrush(volumeColor);
                    // One iteration per column, for columns 0 to tickStep + 1 inclusive, visiting
                    // candles from lastBarIndex toward older ones. The loop stops at the first
                    // index outside Data.Candles or the first column whose X from GetColumnX is
                    // negative. The try sits inside the loop, so an exception in one column is
                    // logged and the next column is still drawn, while a break inside the try
                    // leaves the whole loop.
                    for (int column = 0; column <= Parameters.tickStep + 1d; column++)
                    {
                        try
                        {
                            barIndex--;
                            if (barIndex < 0)
                            {
                                break;
                            }
                            if (barIndex > Data.Candles.Count - 1)
                            {
                                break;
                            }
                            // BeginPeriod is called before the session filter, so the LevelCache
                            // opens a period even for candles that are then skipped and receive no
                            // cells.
                            layoutHolder.Layout.BeginPeriod(barIndex);
                            Candle candle = Data.Candles[barIndex];
                            int posX = GetLayout().GetColumnX(column);
                            if (posX < 0)
                            {
                                break;
                            }
                            // The newest candle stores its column X as the layout's current row;
                            // if that candle is not reached, the -1 set before the loop remains.
                            if (barIndex == Data.Candles.Count - 1)
                            {
                                GetLayout().SetCurrentRow(posX);
                            }

                            // Session filtering is skipped when the chart period is TimeFrame with
                            // timeFrame 1440. Candle times are shifted by Data.TimeZone hours and
                            // compared with that day's Date plus SessionStart or SessionEnd. With
                            // start before end, candles before start or after end are skipped.
                            // With start after end the session wraps midnight: for 18:00 to 06:00,
                            // a 12:00 candle is skipped while 20:00 and 03:00 are kept. Equal
                            // start and end skip nothing. A skipped candle still uses up its
                            // column, leaving a gap.
                            if (Parameters.chartPeriod != ChartPeriod.TimeFrame || (int)Parameters.timeFrame != 1440)
                            {
                                if (set.UseSessionTime)
                                {
                                    if (set.SessionStart < set.SessionEnd)
                                    {
                                        if (candle.BeginTime.AddHours((double)Data.TimeZone) < candle.BeginTime.AddHours((double)Data.TimeZone).Date + set.SessionStart)
                                        {
                                            continue;
                                        }
                                        if (candle.BeginTime.AddHours((double)Data.TimeZone) > candle.BeginTime.AddHours((double)Data.TimeZone).Date + set.SessionEnd)
                                        {
                                            continue;
                                        }
                                    }
                                    else if (candle.BeginTime.AddHours((double)Data.TimeZone) < candle.BeginTime.AddHours((double)Data.TimeZone).Date + set.SessionStart && candle.BeginTime.AddHours((double)Data.TimeZone) > candle.BeginTime.AddHours((double)Data.TimeZone).Date + set.SessionEnd)
                                    {
                                        continue;
                                    }
                                }
                            }

                            // centerX is the middle of the column, (2 · posX + candleCount) / 2
                            // truncated. Example: posX 100 and candleCount 7 give 207 / 2 = 103.5,
                            // so 103.
                            int centerX = (int)((2 * posX + Parameters.candleCount) / 2d);
                            // bodyTop and bodyBottom are the higher and lower of open and close,
                            // in price rows; an unchanged candle makes them the same row.
                            int bodyTop = Math.Max(candle.Open, candle.Close);
                            int bodyBottom = Math.Min(candle.Open, candle.Close);
                            // Body brush: buy colour for a rising candle, sell colour for a
                            // falling one, the cell border colour when close equals open, and
                            // TransparentCandles replaces any of these with the transparent brush.
                            // The pen stays candleBorderPen for an unchanged candle and otherwise
                            // becomes a one-pixel pen of the buy or sell brush, even for
                            // TransparentCandles.
                            SolidBrush candleBrush = buyBrush;
                            if (candle.Close < candle.Open)
                            {
                                candleBrush = sellBrush;
                            }
                            if (candle.Close == candle.Open)
                            {
                                candleBrush = new SolidBrush(ColorHelper.To(set.CellBorderColor));
                            }
                            if (Parameters.barsType == BarsType.TransparentCandles)
                            {
                                candleBrush = transparentBrush;
                            }
                            Pen candlePen = candleBorderPen;
                            if (candle.Close > candle.Open)
                            {
                                candlePen = new Pen(buyBrush);
                            }
                            if (candle.Close < candle.Open)
                            {
                                candlePen = new Pen(sellBrush);
                            }

                            // Overlay PaintBars series can recolour the candle: any such series
                            // whose value at this bar exceeds 1e-05 in magnitude replaces both
                            // brush and pen with its value's colour. Series are walked across all
                            // panels under the lock, so the last matching one wins, and the
                            // override also beats TransparentCandles.
                            lock (Data.Panels)
                            {
                                foreach (IPanel item in Data.Panels)
                                {
                                    foreach (DataSeries paintSeries in item.OldSeries.Where(x => x.OverlayOnPrice && x.VisualType == VisualMode.PaintBars))
                                    {
                                        Value paintValue = paintSeries.GetValue(barIndex);
                                        if (Math.Abs(paintValue.value) > 1e-05)
                                        {
                                            candleBrush = new SolidBrush(paintValue.Color);
                                            candlePen = new Pen(paintValue.Color);
                                        }
                                    }
                                }
                            }

                            // A separator line is drawn where Data.IsNewSession reports a session
                            // change between the previous candle and this one; the barIndex > 1
                            // test means indices 0 and 1 never get one. The line goes through
                            // DrawTimeGridLine at centerX, and sessionStarts records centerX with
                            // the time-zone shifted begin time. Both are skipped on the TimeFrame
                            // 1440 chart.
                            if (barIndex > 1 && Data.IsNewSession(Data.Candles[barIndex - 1].BeginTime, candle.BeginTime, true))
                            {
                                if (Parameters.chartPeriod != ChartPeriod.TimeFrame || (int)Parameters.timeFrame != 1440)
                                {
                                    SolidBrush sessionBrush = new SolidBrush(ColorHelper.To(set.NewSessionLineColor));
                                    Pen sessionSeparator = new Pen(sessionBrush);
                                    DrawTimeGridLine(centerX, sessionSeparator, barIndex, context, false);
                                    sessionStarts.Add(centerX, candle.BeginTime.AddHours((double)Data.TimeZone));
                                }
                            }

                            // OHLC bar: a vertical low-to-high line at centerX with a pen
                            // BarsWidth wide, plus open and close ticks when candleCount exceeds
                            // 2. The open tick runs from centerX - candleCount / 2 to centerX +
                            // barShift, the close tick from centerX - barShift to centerX +
                            // candleCount / 2 - 1 + barShift. Example: centerX 103, candleCount 7,
                            // BarsWidth 2 so barShift 1: open tick 100 to 104, close tick 102 to
                            // 106.
                            if (Parameters.barsType == BarsType.Bar)
                            {
                                int barShift = set.BarsWidth / 2;
                                Pen barPen = new Pen(candlePen.Brush, (float)set.BarsWidth);
                                int openY = GetLayout().GetRowY(candle.Open, false);
                                int closeY = GetLayout().GetRowY(candle.Close, false);
                                context.DrawLine(barPen, centerX, GetLayout().GetRowY(candle.Low, false), centerX, GetLayout().GetRowY(candle.High, false));
                                if (Parameters.candleCount > 2)
                                {
                                    if (set.ShowOpenOfBar)
                                    {
                                        context.DrawLine(barPen, centerX - Parameters.candleCount / 2, openY, centerX + barShift, openY);
                                    }
                                    if (set.ShowCloseOfBar)
                                    {
                                        context.DrawLine(barPen, centerX + Parameters.candleCount / 2 - 1 + barShift, closeY, centerX - barShift, closeY);
                                    }
                                }
                            }
                            else if (Parameters.barsType == BarsType.Candles || Parameters.barsType == BarsType.TransparentCandles)
                            {
                                // bodyHeight is the pixel distance between the close and open
                                // rows. Candles draw one wick from high to low behind the body;
                                // TransparentCandles draw two pieces, high to body top and low to
                                // body bottom, so the wick does not cross the empty body. At
                                // candleCount 2 or less both styles draw a single full wick.
                                int bodyHeight = Math.Abs(GetLayout().GetRowY(candle.Close, false) - GetLayout().GetRowY(candle.Open, false));
                                if (Parameters.candleCount > 2)
                                {
                                    if (Parameters.barsType == BarsType.Candles)
                                    {
                                        context.DrawLine(candleBorderPen, centerX, GetLayout().GetRowY(candle.High, false), centerX, GetLayout().GetRowY(candle.Low, false));
                                    }
                                    else
                                    {
                                        context.DrawLine(candleBorderPen, centerX, GetLayout().GetRowY(candle.High, false), centerX, GetLayout().GetRowY(bodyTop, false));
                                        context.DrawLine(candleBorderPen, centerX, GetLayout().GetRowY(candle.Low, false), centerX, GetLayout().GetRowY(bodyBottom, false));
                                    }
                                }
                                else
                                {
                                    context.DrawLine(candleBorderPen, centerX, GetLayout().GetRowY(candle.High, false), centerX, GetLayout().GetRowY(candle.Low, false));
                                }
                                // A zero body height is drawn as a horizontal line on the bodyTop
                                // row from posX + 1 to posX + candleCount - 1, so flat candles
                                // stay visible.
                                if (bodyHeight == 0)
                                {
                                    context.DrawLine(candleBorderPen, posX + 1, GetLayout().GetRowY(bodyTop, false), posX + Parameters.candleCount - 1, GetLayout().GetRowY(bodyTop, false));
                                }
                                else
                                {
                                    // The body starts at posX on the bodyTop row, candleCount
                                    // wide. Candles are filled only when candleCount is at least 2
                                    // and outlined only with DrawCandleBorder. TransparentCandles
                                    // are filled with the transparent brush, unless a PaintBars
                                    // series replaced it, and are outlined in every case.
                                    Rectangle bodyRectangle = new Rectangle(new Point(posX, GetLayout().GetRowY(bodyTop, false)), new Size(Parameters.candleCount, bodyHeight));
                                    if (Parameters.barsType == BarsType.Candles)
                                    {
                                        if (Parameters.candleCount >= 2)
                                        {
                                            FillRectangleIfChanged(context, candleBrush, bodyRectangle);
                                            if (set.DrawCandleBorder)
                                            {
                                                context.DrawRectangle(candleBorderPen, bodyRectangle);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        FillRectangleIfChanged(context, candleBrush, bodyRectangle);
                                        context.DrawRectangle(candleBorderPen, bodyRectangle);
                                    }
                                }
                            }
                            else if (Parameters.barsType == BarsType.Line)
                            {
                                // The Line chart adds one point per drawn column at the clamped
                                // close row and draws nothing yet; session-skipped candles add no
                                // point, so the line joins straight across them.
                                int lineY = GetLayout().GetRowYClamped(candle.Close, false, false);
                                lineMarker.Points.Add(new Point(centerX, lineY));
                            }
                            else if (Parameters.barsType == BarsType.Clusters)
                            {
                                // Cluster column layout, left to right from posX: an optional
                                // direction marker filled over the body rows with the body brush,
                                // then a cell area clusterWidth wide covering every price from low
                                // to high, one cell per row. Everything for the candle, cells,
                                // highlights, value area and border, is computed inside this
                                // branch.
                                TextStyle textStyle = new TextStyle();
                                // clusterWidth defaults to 90 percent of candleCount, rounded half
                                // to even: 40 gives 36. A non-zero DirectionMakerWidth takes
                                // exactly that many pixels for the marker. Otherwise candleCount 5
                                // to 9 loses 2 pixels, 10 to 20 loses 3, and 21 to 30 loses 4, so
                                // 15 gives 12 and 25 gives 21; below 5 and above 30 the 90 percent
                                // rule stays.
                                int clusterWidth = Convert.ToInt32(Parameters.candleCount * 0.9);
                                if (clusterSettings.DirectionMakerWidth != 0)
                                {
                                    clusterWidth = Parameters.candleCount - clusterSettings.DirectionMakerWidth;
                                }
                                else if (Parameters.candleCount < 10 && Parameters.candleCount >= 5)
                                {
                                    clusterWidth = Parameters.candleCount - 2;
                                }
                                else if (Parameters.candleCount <= 20 && Parameters.candleCount >= 10)
                                {
                                    clusterWidth = Parameters.candleCount - 3;
                                }
                                else if (Parameters.candleCount <= 30 && Parameters.candleCount > 20)
                                {
                                    clusterWidth = Parameters.candleCount - 4;
                                }

                                // With ShowDirectionMarker off the cells take the full
                                // candleCount, whatever width was computed above.
                                if (!clusterSettings.ShowDirectionMarker)
                                {
                                    clusterWidth = Parameters.candleCount;
                                }

                                // directionWidth is what is left for the marker, so marker and
                                // cells together span candleCount - 1 pixels. Example: candleCount
                                // 15 gives clusterWidth 12 and directionWidth 2, so cellX = posX +
                                // 2. With ShowDirectionMarker off directionWidth is -1, cellX is
                                // posX - 1, and the marker is not drawn because of the width check
                                // below.
                                int directionWidth = Parameters.candleCount - clusterWidth - 1;
                                int cellX = posX + directionWidth;
                                // diff is the body height in cluster rows and hdiff the full
                                // candle height; subtracting 1 from the lower price measures to
                                // the bottom of that row, so the span covers both end rows.
                                // Example with 10-pixel rows: high 105 and low 101 span five rows,
                                // 50 pixels. For a falling candle diff is measured from close - 1
                                // up to open, giving the same row count the other way round.
                                int diff = Math.Abs(GetLayout().GetRowY(candle.Close, true) - GetLayout().GetRowY(candle.Open - 1, true));
                                int hdiff = Math.Abs(GetLayout().GetRowY(candle.High, true) - GetLayout().GetRowY(candle.Low - 1, true));
                                if (candle.Open > candle.Close)
                                {
                                    diff = Math.Abs(GetLayout().GetRowY(candle.Close - 1, true) - GetLayout().GetRowY(candle.Open, true));
                                }
                                // With BorderColorByDirection the border pen is rebuilt from the
                                // candle's body brush, so rising, falling and unchanged candles
                                // get different border colours, and a PaintBars override applies
                                // to the border as well.
                                if (clusterSettings.BorderColorByDirection)
                                {
                                    clusterBorderPen = new Pen(candleBrush, (float)clusterSettings.ClusterBorderWidth);
                                }
                                // cellRectangle covers the whole candle range from cellX,
                                // clusterWidth wide; directionRectangle covers only the body rows
                                // at posX. The marker is filled only when it is at least one pixel
                                // wide and enabled, then the cluster background fills the full
                                // range under the cells.
                                Rectangle cellRectangle = new Rectangle(new Point(cellX, GetLayout().GetRowY(candle.High, true)), new Size(clusterWidth, hdiff));
                                Rectangle directionRectangle = new Rectangle(new Point(posX, GetLayout().GetRowY(bodyTop, true)), new Size(directionWidth, diff));
                                if (directionWidth >= 1 && clusterSettings.ShowDirectionMarker)
                                {
                                    FillRectangleIfChanged(context, candleBrush, directionRectangle);
                                }
                                FillRectangleIfChanged(context, new SolidBrush(clusterBackColor), cellRectangle);

                                // With the Candle border type cellRectangle is swapped for the
                                // body rectangle after the background fill, so the background
                                // still spans high to low while the border drawn at the end
                                // outlines only the body, with wicks added separately.
                                if (clusterSettings.BorderType == ClusterSettings.ClusterBorderType.Candle)
                                {
                                    cellRectangle = new Rectangle(new Point(cellX, GetLayout().GetRowY(Math.Max(candle.Open, candle.Close), true)), new Size(clusterWidth, diff));
                                }
                                // Without ProportionalHistogram each candle scales against its own
                                // maxima, floored at 1, so divisions by these variables within the
                                // candle do not hit zero. Example: a candle whose busiest level
                                // has volume 0 scales against 1. With proportional scaling the
                                // chart-wide values read before the loop are kept.
                                if (!clusterSettings.ProportionalHistogram)
                                {
                                    totalTimeForEveryCell = Math.Max(1u, candle.MaxTimeLevel.Time);
                                    totalVolsForEveryCell = Math.Max(1, candle.MaxVolLevel.Vol);
                                    totalBidsForEveryCell = Math.Max(1, candle.MaxBidLevel.Bid);
                                    totalAsksForEveryCell = Math.Max(1, candle.MaxAskLevel.Ask);
                                    totalNegDeltaForEveryCell = Math.Max(1, Math.Abs(candle.MaxNegativeDeltaLevel.Delta));
                                    totalPosDeltaForEveryCell = Math.Max(1, Math.Abs(candle.MaxPositiveDeltaLevel.Delta));
                                    totalTradesForEveryCell = Math.Max(1, candle.MaxTickLevel.Ticks);
                                }
                                // A one-pixel cluster width cannot show separate cells, so the
                                // range is filled with the volume colour; OnlyOneCluster is also
                                // passed to FillRectangleOnce in the histogram modes.
                                bool OnlyOneCluster = clusterWidth == 1;
                                if (OnlyOneCluster)
                                {
                                    FillRectangleIfChanged(context, volumeBrush, cellRectangle);
                                }
                                // barSizeinTicks counts the price rows from low to high inclusive:
                                // low 100 and high 104 give 5 levels, walked from the low upward.
                                int barSizeinTicks = candle.High - candle.Low + 1;
                                // The filter colours start as black but are read only while the
                                // flag set together with them is on, so a flag and not the colour
                                // decides whether they apply; their values carry over between
                                // levels of the same candle.
                                Color filterBackColor = Color.Black;
                                Color filterForeColor = Color.Black;
                                Color askFilterColor = Color.Black;
                                Color bidFilterColor = Color.Black;
                                // Gradients blend toward cellBackColor; a fully transparent
                                // cluster background is replaced by FadeColor so blends end in the
                                // visible chart background and not in transparency.
                                Color cellBackColor = clusterBackColor.A == 0 ? FadeColor : clusterBackColor;

                                textStyle.Brush = foreBrush;
                                SolidBrush cellBrush = transparentBrush;
                                textStyle.Font = clusterSettings.ClustersFont;
                                // The candle's maximum levels are read once here. Each level below
                                // is compared with them by value to set excNum, and MaxVolLevel
                                // also feeds the BidAskProfile tiers and bar widths.
                                PriceInfo MaxVolLevel = candle.MaxVolLevel;
                                PriceInfo MaxTickLevel = candle.MaxTickLevel;
                                PriceInfo MaxBidLevel = candle.MaxBidLevel;
                                PriceInfo MaxAskLevel = candle.MaxAskLevel;
                                PriceInfo MaxNegativeDeltaLevel = candle.MaxNegativeDeltaLevel;
                                PriceInfo MaxPositiveDeltaLevel = candle.MaxPositiveDeltaLevel;
                                PriceInfo maxTimeLevel = candle.MaxTimeLevel;
                                // Per-level loop: one ClusterCellPainter per price row, wired to
                                // the shared textStyle, clusterStyle, layoutHolder and
                                // renderContext. Each level decides, in order, the highlight
                                // rules, the max-level mark, the font, the fill brush and the
                                // bounds, then draws by visualization and finally the max-level
                                // outline.
                                for (int level = 0; level < barSizeinTicks; level++)
                                {
                                    ClusterCellPainter painter = new ClusterCellPainter();
                                    painter.Style = textStyle;
                                    painter.Format = clusterStyle;
                                    painter.Layout = layoutHolder;
                                    painter.Context = renderContext;
                                    int cellPrice = candle.Low + level;
                                    // Levels more than 10 rows outside gridStep .. depthLevels are
                                    // skipped and get no click region. Example: gridStep 1000 and
                                    // depthLevels 1080 keep rows 990 to 1090.
                                    if (cellPrice < Parameters.gridStep - 10 || cellPrice > Parameters.depthLevels + 10)
                                    {
                                        continue;
                                    }

                                    // priceStepLenght is the cell height: one row's pixel distance
                                    // minus 1 for the gap between cells, at least 1. It is trimmed
                                    // again below if the cell would cross the bottom of plotArea.
                                    int priceStepLenght = Math.Abs(GetLayout().GetRowY(cellPrice, true) - GetLayout().GetRowY(cellPrice - 1, true)) - 1;
                                    if (priceStepLenght < 1)
                                    {
                                        priceStepLenght = 1;
                                    }

                                    // candle[cellPrice] can return null for a row inside the range
                                    // with nothing recorded; an empty PriceInfo is used instead,
                                    // so every later comparison and division works on an object.
                                    painter.Info = candle[cellPrice] ?? new PriceInfo();
                                    bool anyColorFilter = false;
                                    bool bidColorFilter = false;
                                    bool askColorFilter = false;
                                    // Every rule is tried against the level. A rule that succeeds
                                    // sets the cell and text colours, and also the ask or bid
                                    // colour when its AskTriggered or BidTriggered flag is on. A
                                    // later matching rule overwrites earlier colours, but a bid or
                                    // ask flag set by one rule stays set even when a later match
                                    // did not trigger that side.
                                    foreach (EjectionClusterHighlighter levelRule in levelRules)
                                    {
                                        if (!levelRule.TryHighlight(painter.Info))
                                        {
                                            continue;
                                        }

                                        if (levelRule.AskTriggered)
                                        {
                                            askColorFilter = true;
                                            askFilterColor = levelRule.AskColor;
                                        }
                                        if (levelRule.BidTriggered)
                                        {
                                            bidColorFilter = true;
                                            bidFilterColor = levelRule.BidColor;
                                        }

                                        filterBackColor = levelRule.CurrentColor;
                                        filterForeColor = levelRule.CurrentTextColor;
                                        anyColorFilter = true;
                                    }

                                    // excNum marks a level holding the candle's maximum for the
                                    // metric chosen by MaxVolType: ask, bid, negative delta,
                                    // positive delta, trades, volume or time. Values are compared
                                    // for equality, so when several levels tie for the maximum
                                    // every tied level is marked.
                                    bool excNum = false;
                                    if (clusterSettings.MaxVolType == ClusterSettings.MaxVolSelectionType.Ask)
                                    {
                                        if (painter.Info.Ask == MaxAskLevel.Ask)
                                        {
                                            excNum = true;
                                        }
                                    }
                                    else if (clusterSettings.MaxVolType == ClusterSettings.MaxVolSelectionType.Bid)
                                    {
                                        if (painter.Info.Bid == MaxBidLevel.Bid)
                                        {
                                            excNum = true;
                                        }
                                    }
                                    else if (clusterSettings.MaxVolType == ClusterSettings.MaxVolSelectionType.NegativeDelta)
                                    {
                                        if (painter.Info.Delta == MaxNegativeDeltaLevel.Delta)
                                        {
                                            excNum = true;
                                        }
                                    }
                                    else if (clusterSettings.MaxVolType == ClusterSettings.MaxVolSelectionType.PositiveDelta)
                                    {
                                        if (painter.Info.Delta == MaxPositiveDeltaLevel.Delta)
                                        {
                                            excNum = true;
                                        }
                                    }
                                    else if (clusterSettings.MaxVolType == ClusterSettings.MaxVolSelectionType.Trades)
                                    {
                                        if (painter.Info.Ticks == MaxTickLevel.Ticks)
                                        {
                                            excNum = true;
                                        }
                                    }
                                    else if (clusterSettings.MaxVolType == ClusterSettings.MaxVolSelectionType.Volume)
                                    {
                                        if (painter.Info.Vol == MaxVolLevel.Vol)
                                        {
                                            excNum = true;
                                        }
                                    }
                                    else if (clusterSettings.MaxVolType == ClusterSettings.MaxVolSelectionType.Time && painter.Info.Time == maxTimeLevel.Time)
                                    {
                                        excNum = true;
                                    }

                                    // MaxVolSelectionWidth 0 turns the mark off, which also stops
                                    // the bold font from being chosen for the max level.
                                    if (clusterSettings.MaxVolSelectionWidth == 0)
                                    {
                                        excNum = false;
                                    }

                                    // textStyle and cellBrush are reset for every level because a
                                    // filter on the previous level may have changed them; the same
                                    // textStyle object is handed to every painter.
                                    textStyle.Brush = foreBrush;
                                    bool haveRedrawCell = false;
                                    cellBrush = transparentBrush;
                                    textStyle.Font = clusterSettings.ClustersFont;
                                    // Auto-sizing fits the font to rowHeight when AutoSize and
                                    // Showtext are on and rowHeight reaches
                                    // MinimumClusterWidthToShowText; a max level with MaxLevelBold
                                    // fits ClustersBoldFont instead. FitFont receives the Graphics
                                    // to measure with. Without auto-size ClustersFont is used as
                                    // configured.
                                    if (clusterSettings.AutoSize && clusterSettings.Showtext && rowHeight >= clusterSettings.MinimumClusterWidthToShowText)
                                    {
                                        if (excNum && clusterSettings.MaxLevelBold)
                                        {
                                            textStyle.Font = SettingsStorage.FitFont(clusterSettings.ClustersBoldFont, rowHeight, context);
                                        }
                                        else
                                        {
                                            textStyle.Font = SettingsStorage.FitFont(textStyle.Font, rowHeight, context);
                                        }
                                    }
                                    // Text is drawn only when Font.Size is above 5 and Showtext is
                                    // on; TooSmall cells and columns narrower than
                                    // MinimumClusterWidthToShowText clear it again below.
                                    bool drawHint = textStyle.Font.Size > 5f && clusterSettings.Showtext;
                                    double gradientRate;
                                    // These visualizations colour the cell by delta and set
                                    // haveRedrawCell so the fill is drawn.
                                    if (visualization == ClusterVisualizationType.BidAskDeltaProfile || visualization == ClusterVisualizationType.DeltaProfile || visualization == ClusterVisualizationType.Delta || visualization == ClusterVisualizationType.BidAsk || visualization == ClusterVisualizationType.DeltaColoredVolume || visualization == ClusterVisualizationType.DeltaColoredTrades || visualization == ClusterVisualizationType.DeltaColoredTime || visualization == ClusterVisualizationType.BidAskLadder || visualization == ClusterVisualizationType.VolumexDelta || visualization == ClusterVisualizationType.VolumexTrades || visualization == ClusterVisualizationType.BidAskProfile || visualization == ClusterVisualizationType.DeltaColoredVolumeHistogram || visualization == ClusterVisualizationType.DeltaColoredTradesHistogram)
                                    {
                                        haveRedrawCell = true;
                                        // Negative delta blends the cluster bid colour and zero or
                                        // positive delta the cluster ask colour toward
                                        // cellBackColor, at a rate from CalculateClusterStep
                                        // against the matching maximum; a zero maximum on that
                                        // side leaves the transparent brush. BidAskProfile instead
                                        // uses three fixed rates by volume: with MaxVolLevel.Vol
                                        // 200, a level of 200 gets 100, 120 gets 55 because it is
                                        // above 200 / 2, and 80 gets 30.
                                        if (painter.Info.Delta < 0 && totalNegDeltaForEveryCell != 0)
                                        {
                                            if (visualization != ClusterVisualizationType.BidAskProfile)
                                            {
                                                gradientRate = DrawingHelpers.CalculateClusterStep(Parameters, painter.Info.Delta, -totalNegDeltaForEveryCell);
                                            }
                                            else
                                            {
                                                int maxVol = MaxVolLevel.Vol;
                                                if (painter.Info.Vol == maxVol)
                                                {
                                                    gradientRate = 100d;
                                                }
                                                else if (painter.Info.Vol > maxVol / 2)
                                                {
                                                    gradientRate = 55d;
                                                }
                                                else
                                                {
                                                    gradientRate = 30d;
                                                }
                                            }
                                            cellBrush = (SolidBrush)ColorHelper.GetGradientBrush(clusterBidColor, cellBackColor, gradientRate);
                                        }
                                        else if (painter.Info.Delta >= 0 && totalPosDeltaForEveryCell != 0)
                                        {
                                            if (visualization != ClusterVisualizationType.BidAskProfile)
                                            {
                                                gradientRate = DrawingHelpers.CalculateClusterStep(Parameters, painter.Info.Delta, totalPosDeltaForEveryCell);
                                            }
                                            else
                                            {
                                                int maxVol = MaxVolLevel.Vol;
                                                if (painter.Info.Vol == maxVol)
                                                {
                                                    gradientRate = 100d;
                                                }
                                                else if (painter.Info.Vol > maxVol / 2)
                                                {
                                                    gradientRate = 55d;
                                                }
                                                else
                                                {
                                                    gradientRate = 30d;
                                                }
                                            }
                                            cellBrush = (SolidBrush)ColorHelper.GetGradientBrush(clusterAskColor, cellBackColor, gradientRate);
                                        }
                                    }
                                    else if (visualization == ClusterVisualizationType.GraduatedVolume)
                                    {
                                        // GraduatedVolume blends volumeColor toward cellBackColor
                                        // by the level's volume against the current maximum;
                                        // GraduatedTrades and GraduatedTime below do the same with
                                        // trade count and time. A fully transparent volumeColor
                                        // clears haveRedrawCell instead of producing a gradient,
                                        // leaving the cell unfilled unless a filter matches.
                                        haveRedrawCell = true;
                                        if (volumeColor.A != 0)
                                        {
                                            gradientRate = DrawingHelpers.CalculateClusterStep(Parameters, painter.Info.Vol, totalVolsForEveryCell);
                                            cellBrush = (SolidBrush)ColorHelper.GetGradientBrush(volumeColor, cellBackColor, gradientRate);
                                        }
                                        else
                                        {
                                            haveRedrawCell = false;
                                        }
                                    }
                                    else if (visualization == ClusterVisualizationType.GraduatedTrades)
                                    {
                                        haveRedrawCell = true;
                                        if (volumeColor.A != 0)
                                        {
                                            gradientRate = DrawingHelpers.CalculateClusterStep(Parameters, painter.Info.Ticks, totalTradesForEveryCell);
                                            cellBrush = (SolidBrush)ColorHelper.GetGradientBrush(volumeColor, cellBackColor, gradientRate);
                                        }
                                        else
                                        {
                                            haveRedrawCell = false;
                                        }
                                    }
                                    else if (visualization == ClusterVisualizationType.GraduatedTime)
                                    {
                                        haveRedrawCell = true;
                                        if (volumeColor.A != 0)
                                        {
                                            gradientRate = DrawingHelpers.CalculateClusterStep(Parameters, painter.Info.Time, totalTimeForEveryCell);
                                            cellBrush = (SolidBrush)ColorHelper.GetGradientBrush(volumeColor, cellBackColor, gradientRate);
                                        }
                                        else
                                        {
                                            haveRedrawCell = false;
                                        }
                                    }
                                    else if (visualization == ClusterVisualizationType.VolumeHistogtram || visualization == ClusterVisualizationType.DigitalVolumeHistogram || visualization == ClusterVisualizationType.TradesHistogram || visualization == ClusterVisualizationType.DigitalTradesHistogram || visualization == ClusterVisualizationType.TimeHistogram || visualization == ClusterVisualizationType.DigitalTimeHistogram)
                                    {
                                        // Histogram modes start from the plain volume brush; the
                                        // bar widths computed later carry the magnitude instead of
                                        // the colour.
                                        haveRedrawCell = true;
                                        cellBrush = volumeBrush;
                                    }

                                    // baseBrush keeps the visualization's brush from before the
                                    // filter colours apply; BidAskLadder uses it for the dominant
                                    // side when a filter matched but did not set that side's
                                    // colour.
                                    SolidBrush baseBrush = cellBrush;
                                    // A matching rule forces a redraw. Its background colour
                                    // replaces the fill only when not fully transparent, while its
                                    // text colour replaces the text brush for this level in every
                                    // case. Bid and ask flags whose colours are fully transparent
                                    // are cleared, so transparent side colours are ignored in the
                                    // tests that follow.
                                    if (anyColorFilter)
                                    {
                                        haveRedrawCell = true;
                                        if (filterBackColor.A != 0)
                                        {
                                            cellBrush = new SolidBrush(filterBackColor);
                                        }
                                        textStyle.Brush = new SolidBrush(filterForeColor);
                                        if (bidColorFilter && bidFilterColor.A == 0)
                                        {
                                            bidColorFilter = false;
                                        }
                                        if (askColorFilter && askFilterColor.A == 0)
                                        {
                                            askColorFilter = false;
                                        }
                                        // When both an ask and a bid rule fired with different
                                        // colours, the side with more volume decides the cell
                                        // colour: Ask 40 against Bid 25 picks the ask colour.
                                        // Equal ask and bid, or equal filter colours, keep the
                                        // background chosen above.
                                        if (askColorFilter)
                                        {
                                            if (bidColorFilter && askFilterColor != bidFilterColor)
                                            {
                                                if (painter.Info.Ask > painter.Info.Bid && askFilterColor.A != 0)
                                                {
                                                    cellBrush = new SolidBrush(askFilterColor);
                                                }
                                                else if (painter.Info.Bid > painter.Info.Ask && bidFilterColor.A != 0)
                                                {
                                                    cellBrush = new SolidBrush(bidFilterColor);
                                                }
                                            }
                                        }
                                    }
                                    // A cell under 2 pixels tall is TooSmall: text is dropped, and
                                    // the fill is kept only when a filter matched. Fills for
                                    // TooSmall cells are drawn as one-pixel lines along the cell's
                                    // top edge instead of rectangles.
                                    bool TooSmall = priceStepLenght < 2;
                                    if (TooSmall)
                                    {
                                        drawHint = false;
                                        if (!anyColorFilter)
                                        {
                                            haveRedrawCell = false;
                                        }
                                    }
                                    // Narrow columns also lose text: a clusterWidth below
                                    // MinimumClusterWidthToShowText clears drawHint.
                                    if (drawHint && clusterWidth < clusterSettings.MinimumClusterWidthToShowText)
                                    {
                                        drawHint = false;
                                    }
                                    // Cell bounds sit one pixel inside the row and column: X =
                                    // cellX + 1, Y = row Y + 1, width clusterWidth - 1 but at
                                    // least 1, height priceStepLenght. A cell whose bottom would
                                    // cross plotArea.Height is shortened to end there, keeping at
                                    // least 1 pixel. Example: plotArea.Height 600, Y 595 and
                                    // height 9 give height 5.
                                    painter.Bounds = new Rectangle(new Point(cellX + 1, GetLayout().GetRowY(cellPrice, true) + 1), new Size(Math.Max(clusterWidth - 1, 1), priceStepLenght));
                                    if (painter.Bounds.Y + priceStepLenght > GetLayout().plotArea.Height)
                                    {
                                        priceStepLenght = Math.Max(1, GetLayout().plotArea.Height - painter.Bounds.Y);
                                        painter.Bounds.Height = priceStepLenght;
                                    }

                                    // Full-cell visualizations register the cell with LevelCache
                                    // first, using barIndex as Row and the price as Column, then
                                    // fill it or draw a one-pixel line when TooSmall, then pick
                                    // the text action. BidAskImbalance is in this group but is
                                    // filled only when a filter matched, since haveRedrawCell is
                                    // not set for it above.
                                    if (visualization == ClusterVisualizationType.BidAsk || visualization == ClusterVisualizationType.Delta || visualization == ClusterVisualizationType.GraduatedVolume || visualization == ClusterVisualizationType.GraduatedTrades || visualization == ClusterVisualizationType.DeltaColoredTrades || visualization == ClusterVisualizationType.DeltaColoredVolume || visualization == ClusterVisualizationType.GraduatedTime || visualization == ClusterVisualizationType.DeltaColoredTime || visualization == ClusterVisualizationType.BidAskImbalance)
                                    {
                                        if (painter.Bounds.Width == 0)
                                        {
                                            painter.Bounds.Width = 1;
                                        }
                                        ClickableRegion cellRegion = new ClickableRegion();
                                        cellRegion.Row = barIndex;
                                        cellRegion.Column = cellPrice;
                                        cellRegion.Bounds = painter.Bounds;
                                        layoutHolder.Layout.AddLevel(cellPrice, cellRegion, null);
                                        Action textAction = null;
                                        if (haveRedrawCell)
                                        {
                                            if (TooSmall)
                                            {
                                                context.DrawLine(new Pen(cellBrush), painter.Bounds.X, painter.Bounds.Y, painter.Bounds.X + painter.Bounds.Width, painter.Bounds.Y);
                                            }
                                            else
                                            {
                                                FillRectangleIfChanged(context, cellBrush, painter.Bounds);
                                            }
                                        }
                                        if (visualization == ClusterVisualizationType.BidAskImbalance && clusterSettings.Showtext)
                                        {
                                            if (drawHint)
                                            {
                                                // Imbalance text uses a ClusterDrawer whose three
                                                // brushes start as the same GetOpacilityBrush brush
                                                // built from the cluster foreground; a side changes
                                                // colour only when its ratio test below passes.
                                                // DrawCluster becomes the level's text action.
                                                ClusterDrawer imbalanceDrawer = new ClusterDrawer();
                                                imbalanceDrawer.SnapshotRef = painter;
                                                imbalanceDrawer.StyleRef = textStyle;
                                                imbalanceDrawer.ClusterStyleRef = clusterStyle;
                                                imbalanceDrawer.LayoutRef = layoutHolder;
                                                imbalanceDrawer.TargetRef = renderContext;
                                                imbalanceDrawer.BidBrush = ColorHelper.GetOpacilityBrush(clusterForeColor, 4);
                                                imbalanceDrawer.AskBrush = imbalanceDrawer.BidBrush;
                                                imbalanceDrawer.VolumeBrush = imbalanceDrawer.BidBrush;
                                                // ImbalanceRateFixed turns the percentage setting
                                                // into a ratio threshold: ImbalanceRate 200 gives
                                                // 300, so one volume must exceed three times the
                                                // other. The top level has no upper neighbour and
                                                // the bottom level no lower one, so their tests are
                                                // skipped.
                                                int ImbalanceRateFixed = 100 + clusterSettings.ImbalanceRate;
                                                if (cellPrice < candle.High)
                                                {
                                                    PriceInfo upperLevel = candle[cellPrice + 1] ?? new PriceInfo();
                                                    // Diagonal comparison with the level above: its ask
                                                    // against this level's bid. Example: upper ask 90
                                                    // and bid 20 give 450 > 300, so AskBrush takes the
                                                    // foreground colour; the reverse ratio 20 × 100 / 90
                                                    // ≈ 22 fails. The division is floating point, so a
                                                    // zero bid makes the ratio infinite and the test
                                                    // passes, while zero over zero gives NaN and fails.
                                                    double upperRatio = upperLevel.Ask * 100d / painter.Info.Bid;
                                                    if (upperRatio > ImbalanceRateFixed)
                                                    {
                                                        imbalanceDrawer.AskBrush = new SolidBrush(clusterForeColor);
                                                    }

                                                    upperRatio = painter.Info.Bid * 100d / upperLevel.Ask;
                                                    if (upperRatio > ImbalanceRateFixed)
                                                    {
                                                        imbalanceDrawer.AskBrush = new SolidBrush(clusterBidColor);
                                                    }
                                                }
                                                if (cellPrice > candle.Low)
                                                {
                                                    PriceInfo lowerLevel = candle[cellPrice - 1] ?? new PriceInfo();
                                                    // The lower neighbour is compared the same way: its
                                                    // bid against this level's ask sets VolumeBrush to
                                                    // the foreground when the neighbour dominates, and
                                                    // to the cluster ask colour when this level's ask
                                                    // dominates.
                                                    double lowerRatio = lowerLevel.Bid * 100d / painter.Info.Ask;
                                                    if (lowerRatio > ImbalanceRateFixed)
                                                    {
                                                        imbalanceDrawer.VolumeBrush = new SolidBrush(clusterForeColor);
                                                    }

                                                    lowerRatio = painter.Info.Ask * 100d / lowerLevel.Bid;
                                                    if (lowerRatio > ImbalanceRateFixed)
                                                    {
                                                        imbalanceDrawer.VolumeBrush = new SolidBrush(clusterAskColor);
                                                    }
                                                }
                                                textAction = imbalanceDrawer.DrawCluster;
                                            }
                                        }
                                        // Each visualization maps to at most one text method;
                                        // GraduatedTime and DeltaColoredTime share DrawTimeText.
                                        // Every test repeats Showtext and drawHint, so a null
                                        // action means this cell gets no text.
                                        if (visualization == ClusterVisualizationType.BidAsk && clusterSettings.Showtext && drawHint)
                                        {
                                            textAction = painter.DrawBidAsk;
                                        }
                                        if (visualization == ClusterVisualizationType.Delta && clusterSettings.Showtext && drawHint)
                                        {
                                            textAction = painter.DrawDeltaText;
                                        }
                                        if (visualization == ClusterVisualizationType.GraduatedVolume && clusterSettings.Showtext && drawHint)
                                        {
                                            textAction = painter.DrawVolumeText;
                                        }
                                        if (visualization == ClusterVisualizationType.GraduatedTrades && clusterSettings.Showtext && drawHint)
                                        {
                                            textAction = painter.DrawTicks;
                                        }
                                        if (visualization == ClusterVisualizationType.DeltaColoredTrades && clusterSettings.Showtext && drawHint)
                                        {
                                            textAction = painter.DrawTicksBold;
                                        }
                                        if (visualization == ClusterVisualizationType.DeltaColoredVolume && clusterSettings.Showtext && drawHint)
                                        {
                                            textAction = painter.DrawVolumeCentered;
                                        }
                                        if ((visualization == ClusterVisualizationType.DeltaColoredTime || visualization == ClusterVisualizationType.GraduatedTime) && clusterSettings.Showtext && drawHint)
                                        {
                                            textAction = painter.DrawTimeText;
                                        }
                                        // The chosen action becomes the region's OnClick and is
                                        // also invoked now, so the text drawn while painting and
                                        // the region's handler are the same delegate.
                                        cellRegion.OnClick = textAction;
                                        if (textAction != null)
                                        {
                                            textAction.Invoke();
                                        }
                                    }
                                    else if (visualization == ClusterVisualizationType.DeltaProfile || visualization == ClusterVisualizationType.BidAskDeltaProfile)
                                    {
                                        // DeltaProfile and BidAskDeltaProfile draw a bar from the
                                        // cell's left edge whose width is the delta's magnitude
                                        // against the larger delta maximum, or
                                        // CustomproportionVolume when non-zero, capped at
                                        // clusterWidth - 1 and truncated. Example: clusterWidth
                                        // 21, delta -30, maxima 60 and 45: 20 × 30 / 60 = 10
                                        // pixels. Zero delta keeps the starting width of 1, and a
                                        // computed 0 is widened to 1.
                                        int proportionVolume = Math.Max(totalPosDeltaForEveryCell, totalNegDeltaForEveryCell);
                                        if (clusterSettings.CustomproportionVolume != 0)
                                        {
                                            proportionVolume = clusterSettings.CustomproportionVolume;
                                        }
                                        int x3 = 1;
                                        if (painter.Info.Delta > 0)
                                        {
                                            x3 = Math.Min((clusterWidth - 1) * painter.Info.Delta / proportionVolume, clusterWidth - 1);
                                        }
                                        if (painter.Info.Delta < 0)
                                        {
                                            x3 = Math.Min((clusterWidth - 1) * Math.Abs(painter.Info.Delta) / proportionVolume, clusterWidth - 1);
                                        }
                                        Rectangle rect15 = new Rectangle(new Point(painter.Bounds.X, painter.Bounds.Y), new Size(x3, priceStepLenght));
                                        if (rect15.Width == 0)
                                        {
                                            rect15.Width = 1;
                                        }
                                        if (painter.Bounds.Width == 0)
                                        {
                                            painter.Bounds.Width = 1;
                                        }
                                        ClickableRegion profileRegion = new ClickableRegion();
                                        profileRegion.Row = barIndex;
                                        profileRegion.Column = cellPrice;
                                        profileRegion.Bounds = rect15;
                                        Action profileAction = null;
                                        layoutHolder.Layout.AddLevel(cellPrice, profileRegion, null);
                                        // The profile bar uses the delta-coloured cellBrush set
                                        // earlier and becomes a one-pixel line when TooSmall. Its
                                        // text, when allowed, is the bid/ask pair for
                                        // BidAskDeltaProfile or the delta value for DeltaProfile.
                                        if (TooSmall)
                                        {
                                            context.DrawLine(new Pen(cellBrush), rect15.X, rect15.Y, rect15.X + rect15.Width, rect15.Y);
                                        }
                                        else
                                        {
                                            FillRectangleIfChanged(context, cellBrush, rect15);
                                        }
                                        if (clusterSettings.Showtext && drawHint)
                                        {
                                            if (visualization == ClusterVisualizationType.BidAskDeltaProfile)
                                            {
                                                profileAction = painter.DrawBidAskBorderless;
                                            }
                                            else
                                            {
                                                profileAction = painter.DrawDeltaValue;
                                            }
                                        }
                                        profileRegion.OnClick = profileAction;
                                        if (profileAction != null)
                                        {
                                            profileAction.Invoke();
                                        }
                                    }
                                    else if (visualization == ClusterVisualizationType.VolumeHistogtram || visualization == ClusterVisualizationType.DigitalVolumeHistogram || visualization == ClusterVisualizationType.BidAskProfile || visualization == ClusterVisualizationType.DeltaColoredVolumeHistogram)
                                    {
                                        // Volume histograms: bar width is the level's volume
                                        // against the maximum, or CustomproportionVolume when
                                        // non-zero, capped at clusterWidth - 1. Example:
                                        // clusterWidth 21, volume 150 and maximum 300 give 10
                                        // pixels; volume 0 gives 0, widened to 1. BidAskProfile
                                        // divides by the candle's own MaxVolLevel.Vol whatever
                                        // ProportionalHistogram says, so its busiest level spans
                                        // clusterWidth - 1.
                                        int x4 = totalVolsForEveryCell;
                                        if (clusterSettings.CustomproportionVolume != 0)
                                        {
                                            x4 = clusterSettings.CustomproportionVolume;
                                        }
                                        int proportVol = Math.Min((clusterWidth - 1) * painter.Info.Vol / x4, clusterWidth - 1);
                                        if (visualization == ClusterVisualizationType.BidAskProfile)
                                        {
                                            proportVol = (clusterWidth - 1) * painter.Info.Vol / MaxVolLevel.Vol;
                                        }
                                        Rectangle rect16 = new Rectangle(new Point(painter.Bounds.X, painter.Bounds.Y), new Size(proportVol, priceStepLenght));
                                        if (rect16.Width == 0)
                                        {
                                            rect16.Width = 1;
                                        }
                                        if (painter.Bounds.Width == 0)
                                        {
                                            painter.Bounds.Width = 1;
                                        }
                                        ClickableRegion volumeRegion = new ClickableRegion();
                                        volumeRegion.Row = barIndex;
                                        volumeRegion.Column = cellPrice;
                                        volumeRegion.Bounds = rect16;
                                        Action volumeAction = null;
                                        layoutHolder.Layout.AddLevel(cellPrice, volumeRegion, null);
                                        // DeltaColoredVolumeHistogram and BidAskProfile shrink
                                        // both the bar and the text bounds by one pixel in width
                                        // and height and, unless TooSmall, outline the bar in a
                                        // colour blended halfway between cluster background and
                                        // foreground. Other volume histograms, and TooSmall cells
                                        // here, go through FillRectangleOnce, which also receives
                                        // the TooSmall and OnlyOneCluster flags and the volume
                                        // brush.
                                        if (visualization == ClusterVisualizationType.DeltaColoredVolumeHistogram || visualization == ClusterVisualizationType.BidAskProfile)
                                        {
                                            rect16.Height--;
                                            rect16.Width--;
                                            painter.Bounds.Height--;
                                            painter.Bounds.Width--;
                                            if (rect16.Width == 0)
                                            {
                                                rect16.Width = 1;
                                            }

                                            if (painter.Bounds.Width == 0)
                                            {
                                                painter.Bounds.Width = 1;
                                            }

                                            if (!TooSmall)
                                            {
                                                FillRectangleIfChanged(context, cellBrush, rect16);
                                                context.DrawRectangle(new Pen((SolidBrush)ColorHelper.GetGradientBrush(clusterBackColor, clusterForeColor, 50d)), rect16);
                                            }
                                            else
                                            {
                                                FillRectangleOnce(cellBrush, rect16, context, TooSmall, OnlyOneCluster, volumeBrush);
                                            }
                                        }
                                        else
                                        {
                                            FillRectangleOnce(cellBrush, rect16, context, TooSmall, OnlyOneCluster, volumeBrush);
                                        }
                                        // Only the digital and delta-coloured variants write the
                                        // volume, and BidAskProfile writes the plain bid/ask pair;
                                        // VolumeHistogtram draws bars without text.
                                        if (visualization == ClusterVisualizationType.DigitalVolumeHistogram || visualization == ClusterVisualizationType.DeltaColoredVolumeHistogram)
                                        {
                                            if (clusterSettings.Showtext && drawHint)
                                            {
                                                volumeAction = painter.DrawVolumeValue;
                                            }
                                        }
                                        if (visualization == ClusterVisualizationType.BidAskProfile && clusterSettings.Showtext && drawHint)
                                        {
                                            volumeAction = painter.DrawBidAskPlain;
                                        }
                                        volumeRegion.OnClick = volumeAction;
                                        if (volumeAction != null)
                                        {
                                            volumeAction.Invoke();
                                        }
                                    }
                                    else if (visualization == ClusterVisualizationType.TimeHistogram || visualization == ClusterVisualizationType.DigitalTimeHistogram)
                                    {
                                        // Time histogram bars start at cellX + 1, the cell's left
                                        // edge, with width equal to time against the maximum, or
                                        // CustomproportionVolume when non-zero, capped at
                                        // clusterWidth - 1. Example: clusterWidth 11, time 30
                                        // against 120 gives 10 × 30 / 120 = 2 pixels. Only
                                        // DigitalTimeHistogram adds text.
                                        int x5 = (int)totalTimeForEveryCell;
                                        if (clusterSettings.CustomproportionVolume != 0)
                                        {
                                            x5 = clusterSettings.CustomproportionVolume;
                                        }
                                        int posX5 = Math.Min((clusterWidth - 1) * (int)painter.Info.Time / x5, clusterWidth - 1);
                                        Rectangle rect19 = new Rectangle(new Point(cellX + 1, painter.Bounds.Y), new Size(posX5, priceStepLenght));
                                        if (rect19.Width == 0)
                                        {
                                            rect19.Width = 1;
                                        }
                                        if (painter.Bounds.Width == 0)
                                        {
                                            painter.Bounds.Width = 1;
                                        }
                                        Action timeAction = null;
                                        ClickableRegion timeRegion = new ClickableRegion();
                                        timeRegion.Row = barIndex;
                                        timeRegion.Column = cellPrice;
                                        timeRegion.Bounds = rect19;
                                        layoutHolder.Layout.AddLevel(cellPrice, timeRegion, null);
                                        FillRectangleOnce(cellBrush, rect19, context, TooSmall, OnlyOneCluster, volumeBrush);
                                        if (visualization == ClusterVisualizationType.DigitalTimeHistogram && clusterSettings.Showtext && drawHint)
                                        {
                                            timeAction = painter.DrawTimeValue;
                                        }
                                        timeRegion.OnClick = timeAction;
                                        if (timeAction != null)
                                        {
                                            timeAction.Invoke();
                                        }
                                    }
                                    else if (visualization == ClusterVisualizationType.TradesHistogram || visualization == ClusterVisualizationType.DigitalTradesHistogram || visualization == ClusterVisualizationType.DeltaColoredTradesHistogram)
                                    {
                                        // Trades histograms scale the trade count the same way.
                                        // DeltaColoredTradesHistogram insets and outlines its bar
                                        // like the coloured volume case, but a TooSmall cell draws
                                        // a one-pixel line directly instead of going through
                                        // FillRectangleOnce.
                                        int x6 = totalTradesForEveryCell;
                                        if (clusterSettings.CustomproportionVolume != 0)
                                        {
                                            x6 = clusterSettings.CustomproportionVolume;
                                        }
                                        int proportTrades = Math.Min((clusterWidth - 1) * painter.Info.Ticks / x6, clusterWidth - 1);
                                        Rectangle rect22 = new Rectangle(new Point(cellX + 1, painter.Bounds.Y), new Size(proportTrades, priceStepLenght));
                                        if (rect22.Width == 0)
                                        {
                                            rect22.Width = 1;
                                        }
                                        if (painter.Bounds.Width == 0)
                                        {
                                            painter.Bounds.Width = 1;
                                        }
                                        Action tradesAction = null;
                                        ClickableRegion tradesRegion = new ClickableRegion();
                                        tradesRegion.Row = barIndex;
                                        tradesRegion.Column = cellPrice;
                                        tradesRegion.Bounds = rect22;
                                        layoutHolder.Layout.AddLevel(cellPrice, tradesRegion, null);
                                        if (visualization == ClusterVisualizationType.DeltaColoredTradesHistogram)
                                        {
                                            rect22.Height--;
                                            rect22.Width--;
                                            painter.Bounds.Height--;
                                            painter.Bounds.Width--;
                                            if (rect22.Width == 0)
                                            {
                                                rect22.Width = 1;
                                            }
                                            if (painter.Bounds.Width == 0)
                                            {
                                                painter.Bounds.Width = 1;
                                            }
                                            if (TooSmall)
                                            {
                                                context.DrawLine(new Pen(cellBrush), rect22.X, rect22.Y, rect22.X + rect22.Width, rect22.Y);
                                            }
                                            else
                                            {
                                                FillRectangleIfChanged(context, cellBrush, rect22);
                                                context.DrawRectangle(new Pen((SolidBrush)ColorHelper.GetGradientBrush(clusterBackColor, clusterForeColor, 50d)), rect22);
                                            }
                                        }
                                        else
                                        {
                                            FillRectangleOnce(cellBrush, rect22, context, TooSmall, OnlyOneCluster, volumeBrush);
                                        }
                                        if (visualization == ClusterVisualizationType.DigitalTradesHistogram || visualization == ClusterVisualizationType.DeltaColoredTradesHistogram)
                                        {
                                            if (clusterSettings.Showtext && drawHint)
                                            {
                                                tradesAction = painter.DrawTicksCompact;
                                            }
                                        }
                                        tradesRegion.OnClick = tradesAction;
                                        if (tradesAction != null)
                                        {
                                            tradesAction.Invoke();
                                        }
                                    }
                                    else if (visualization == ClusterVisualizationType.BidAskLadder || visualization == ClusterVisualizationType.BidAskHistogram || visualization == ClusterVisualizationType.BidAskDigitalHistogram || visualization == ClusterVisualizationType.VolumexDelta || visualization == ClusterVisualizationType.VolumexTrades)
                                    {
                                        // Two-sided modes split the cell into halves of
                                        // (clusterWidth - 1) / 2 pixels: bid on the left from
                                        // cellX + 1, ask immediately to its right. Example:
                                        // clusterWidth 21 gives halves of 10 at cellX + 1 and
                                        // cellX + 11. TextRowDrawer holds both halves together
                                        // with the painter, styles and render context, so its text
                                        // methods can write into either half.
                                        TextRowDrawer Bids = new TextRowDrawer();
                                        Bids.Cell = painter;
                                        Bids.Style = textStyle;
                                        Bids.Format = clusterStyle;
                                        Bids.Colors = layoutHolder;
                                        Bids.Context = renderContext;
                                        Bids.BidBounds = new Rectangle(new Point(cellX + 1, painter.Bounds.Y), new Size((clusterWidth - 1) / 2, priceStepLenght));
                                        Bids.AskBounds = new Rectangle(new Point(cellX + 1 + Bids.BidBounds.Width, Bids.BidBounds.Y), new Size((clusterWidth - 1) / 2, priceStepLenght));
                                        // VolumexDelta and VolumexTrades fill the whole cell with
                                        // cellBrush and register one region for it; their text
                                        // comes from DrawVolumeAndDelta or DrawVolumeTexts, set as
                                        // OnClick and invoked only when text is allowed, so
                                        // without text the region keeps no handler.
                                        if (visualization == ClusterVisualizationType.VolumexDelta)
                                        {
                                            if (painter.Bounds.Width == 0)
                                            {
                                                painter.Bounds.Width = 1;
                                            }
                                            ClickableRegion deltaRegion = new ClickableRegion();
                                            deltaRegion.Row = barIndex;
                                            deltaRegion.Column = cellPrice;
                                            deltaRegion.Bounds = painter.Bounds;
                                            layoutHolder.Layout.AddLevel(cellPrice, deltaRegion, null);
                                            FillRectangleIfChanged(context, cellBrush, painter.Bounds);
                                            if (clusterSettings.Showtext && drawHint)
                                            {
                                                deltaRegion.OnClick = Bids.DrawVolumeAndDelta;
                                                deltaRegion.OnClick.Invoke();
                                            }
                                        }
                                        if (visualization == ClusterVisualizationType.VolumexTrades)
                                        {
                                            if (painter.Bounds.Width == 0)
                                            {
                                                painter.Bounds.Width = 1;
                                            }
                                            ClickableRegion tradesRegion = new ClickableRegion();
                                            tradesRegion.Row = barIndex;
                                            tradesRegion.Column = cellPrice;
                                            tradesRegion.Bounds = painter.Bounds;
                                            layoutHolder.Layout.AddLevel(cellPrice, tradesRegion, null);
                                            FillRectangleIfChanged(context, cellBrush, painter.Bounds);
                                            if (clusterSettings.Showtext && drawHint)
                                            {
                                                tradesRegion.OnClick = Bids.DrawVolumeTexts;
                                                tradesRegion.OnClick.Invoke();
                                            }
                                        }

                                        if (visualization == ClusterVisualizationType.BidAskHistogram || visualization == ClusterVisualizationType.BidAskDigitalHistogram)
                                        {
                                            // Bid/ask histograms scale both halves against the
                                            // larger of the bid and ask maxima, or
                                            // CustomproportionVolume, capped at the half width.
                                            // The bid bar is right-aligned so it grows leftward
                                            // from the centre, the ask bar grows rightward.
                                            // Example: half width 10, bid 50, ask 120, maximum
                                            // 200: bid width 2 at BidBounds.X + 8, ask width 6 at
                                            // AskBounds.X. A fired bid or ask rule with a visible
                                            // colour replaces that side's brush.
                                            int x7 = Math.Max(totalBidsForEveryCell, totalAsksForEveryCell);
                                            if (clusterSettings.CustomproportionVolume != 0)
                                            {
                                                x7 = clusterSettings.CustomproportionVolume;
                                            }
                                            int bidWidth = Math.Min(Bids.BidBounds.Width * painter.Info.Bid / x7, Bids.BidBounds.Width);
                                            int askWidth = Math.Min(Bids.AskBounds.Width * painter.Info.Ask / x7, Bids.AskBounds.Width);
                                            Rectangle bidRecForDrawing = new Rectangle(new Point(Bids.BidBounds.X + Bids.BidBounds.Width - bidWidth, Bids.BidBounds.Y), new Size(bidWidth, Bids.BidBounds.Height));
                                            if (TooSmall)
                                            {
                                                context.DrawLine(new Pen(bidColorFilter ? new SolidBrush(bidFilterColor) : bidBrush), bidRecForDrawing.X, bidRecForDrawing.Y, bidRecForDrawing.X + bidRecForDrawing.Width, bidRecForDrawing.Y);
                                            }
                                            else
                                            {
                                                FillRectangleIfChanged(context, bidColorFilter ? new SolidBrush(bidFilterColor) : bidBrush, bidRecForDrawing);
                                            }
                                            Rectangle AskRecForDrawing = new Rectangle(new Point(Bids.AskBounds.X, Bids.AskBounds.Y), new Size(askWidth, Bids.AskBounds.Height));
                                            ClickableRegion bidRegion = new ClickableRegion();
                                            bidRegion.Row = barIndex;
                                            bidRegion.Column = cellPrice;
                                            bidRegion.Bounds = bidRecForDrawing;
                                            ClickableRegion askRegion = new ClickableRegion();
                                            askRegion.Row = barIndex;
                                            askRegion.Column = cellPrice;
                                            askRegion.Bounds = AskRecForDrawing;
                                            // Both bars are registered as one level with separate
                                            // bid and ask regions, and the digital variant gives
                                            // each region its own text method.
                                            layoutHolder.Layout.AddLevel(cellPrice, bidRegion, askRegion);
                                            if (TooSmall)
                                            {
                                                context.DrawLine(new Pen(askColorFilter ? new SolidBrush(askFilterColor) : askBrush), AskRecForDrawing.X, AskRecForDrawing.Y, AskRecForDrawing.X + AskRecForDrawing.Width, AskRecForDrawing.Y);
                                            }
                                            else
                                            {
                                                FillRectangleIfChanged(context, askColorFilter ? new SolidBrush(askFilterColor) : askBrush, AskRecForDrawing);
                                            }
                                            if (visualization == ClusterVisualizationType.BidAskDigitalHistogram && clusterSettings.Showtext && drawHint)
                                            {
                                                bidRegion.OnClick = Bids.DrawBidTextAlt;
                                                askRegion.OnClick = Bids.DrawAskTextAlt;
                                                bidRegion.OnClick.Invoke();
                                                askRegion.OnClick.Invoke();
                                            }
                                        }

                                        // BidAskLadder fills only the dominant half: larger bid
                                        // paints the bid half, larger ask the ask half, and equal
                                        // values paint neither. painter.Bounds moves to the
                                        // dominant half, so the max-level outline drawn after this
                                        // block frames that half. With a filter, the dominant side
                                        // takes its filter colour or baseBrush and the other side
                                        // is painted only if its own rule fired; without a filter
                                        // the dominant side gets cellBrush.
                                        if (visualization == ClusterVisualizationType.BidAskLadder)
                                        {
                                            ClickableRegion bidRegion = new ClickableRegion();
                                            bidRegion.Row = barIndex;
                                            bidRegion.Column = cellPrice;
                                            bidRegion.Bounds = Bids.BidBounds;
                                            ClickableRegion askRegion = new ClickableRegion();
                                            askRegion.Row = barIndex;
                                            askRegion.Column = cellPrice;
                                            askRegion.Bounds = Bids.AskBounds;
                                            layoutHolder.Layout.AddLevel(cellPrice, bidRegion, askRegion);
                                            if (painter.Info.Bid > painter.Info.Ask)
                                            {
                                                painter.Bounds = Bids.BidBounds;
                                                if (anyColorFilter)
                                                {
                                                    if (askColorFilter)
                                                    {
                                                        if (TooSmall)
                                                        {
                                                            context.DrawLine(new Pen(new SolidBrush(askFilterColor)), Bids.AskBounds.X, Bids.AskBounds.Y, Bids.AskBounds.X + Bids.AskBounds.Width, Bids.AskBounds.Y);
                                                        }
                                                        else
                                                        {
                                                            FillRectangleIfChanged(context, new SolidBrush(askFilterColor), Bids.AskBounds);
                                                        }
                                                    }
                                                    if (TooSmall)
                                                    {
                                                        context.DrawLine(new Pen(bidColorFilter ? new SolidBrush(bidFilterColor) : baseBrush), Bids.BidBounds.X, Bids.BidBounds.Y, Bids.BidBounds.X + Bids.BidBounds.Width, Bids.BidBounds.Y);
                                                    }
                                                    else
                                                    {
                                                        FillRectangleIfChanged(context, bidColorFilter ? new SolidBrush(bidFilterColor) : baseBrush, Bids.BidBounds);
                                                    }
                                                }
                                                else if (TooSmall)
                                                {
                                                    context.DrawLine(new Pen(cellBrush), Bids.BidBounds.X, Bids.BidBounds.Y, Bids.BidBounds.X + Bids.BidBounds.Width, Bids.BidBounds.Y);
                                                }
                                                else
                                                {
                                                    FillRectangleIfChanged(context, cellBrush, Bids.BidBounds);
                                                }
                                            }
                                            if (painter.Info.Bid < painter.Info.Ask)
                                            {
                                                painter.Bounds = Bids.AskBounds;
                                                if (anyColorFilter)
                                                {
                                                    if (bidColorFilter)
                                                    {
                                                        if (TooSmall)
                                                        {
                                                            context.DrawLine(new Pen(bidFilterColor), Bids.BidBounds.X, Bids.BidBounds.Y, Bids.BidBounds.X + Bids.BidBounds.Width, Bids.BidBounds.Y);
                                                        }
                                                        else
                                                        {
                                                            FillRectangleIfChanged(context, new SolidBrush(bidFilterColor), Bids.BidBounds);
                                                        }
                                                    }
                                                    if (TooSmall)
                                                    {
                                                        context.DrawLine(new Pen(askColorFilter ? new SolidBrush(askFilterColor) : baseBrush), Bids.AskBounds.X, Bids.AskBounds.Y, Bids.AskBounds.X + Bids.AskBounds.Width, Bids.AskBounds.Y);
                                                    }
                                                    else
                                                    {
                                                        FillRectangleIfChanged(context, askColorFilter ? new SolidBrush(askFilterColor) : baseBrush, Bids.AskBounds);
                                                    }
                                                }
                                                else if (TooSmall)
                                                {
                                                    context.DrawLine(new Pen(cellBrush), Bids.AskBounds.X, Bids.AskBounds.Y, Bids.AskBounds.X + Bids.AskBounds.Width, Bids.AskBounds.Y);
                                                }
                                                else
                                                {
                                                    FillRectangleIfChanged(context, cellBrush, Bids.AskBounds);
                                                }
                                            }
                                            // Both halves get text when allowed, each through its
                                            // own region, whichever side was painted.
                                            if (clusterSettings.Showtext && drawHint)
                                            {
                                                bidRegion.OnClick = Bids.DrawBidText;
                                                askRegion.OnClick = Bids.DrawAskText;
                                                bidRegion.OnClick.Invoke();
                                                askRegion.OnClick.Invoke();
                                            }
                                        }
                                    }
                                    // The max-level mark is a rectangle in MaxVolColor,
                                    // MaxVolSelectionWidth thick, around painter.Bounds when the
                                    // cell is taller than 2 pixels; without smoothing it first
                                    // moves one pixel up and left. Shorter cells get a line along
                                    // the top edge instead. Because BidAskLadder moved
                                    // painter.Bounds, there the mark frames only the dominant
                                    // half.
                                    if (excNum)
                                    {
                                        if (priceStepLenght > 2 && clusterSettings.MaxVolSelectionWidth > 0)
                                        {
                                            if (!set.UseSmoothing)
                                            {
                                                painter.Bounds.X--;
                                                painter.Bounds.Y--;
                                            }
                                            context.DrawRectangle(new Pen(ColorHelper.To(clusterSettings.MaxVolColor), (float)clusterSettings.MaxVolSelectionWidth), painter.Bounds);
                                        }
                                        else
                                        {
                                            context.DrawLine(new Pen(ColorHelper.To(clusterSettings.MaxVolColor), (float)clusterSettings.MaxVolSelectionWidth), painter.Bounds.X, painter.Bounds.Y, painter.Bounds.X + painter.Bounds.Width, painter.Bounds.Y);
                                        }
                                    }
                                }
                                // The value area comes from candle.GetValueArea as two price rows,
                                // and both must be non-zero. The rectangle starts at cellX + 1 on
                                // the first row's Y, clusterWidth wide, with the pixel distance
                                // between the two rows as height, and is filled over the cells
                                // already drawn with ValueAreaColor through
                                // GetGradientBrushOpacility, opacity argument 25.
                                if (clusterSettings.ShowValueArea)
                                {
                                    int[] area = candle.GetValueArea();
                                    if (area[0] != 0 && area[1] != 0)
                                    {
                                        Color ValueAreaColor = ColorHelper.To(set.ValueAreaColor);
                                        int YStart = GetLayout().GetRowY(area[0], true);
                                        int YFinish = GetLayout().GetRowY(area[1], true);

                                        Rectangle ValueRectangle = new Rectangle(cellX + 1, YStart, clusterWidth, Math.Abs(YStart - YFinish));
                                        FillRectangleIfChanged(context, (SolidBrush)ColorHelper.GetGradientBrushOpacility(ValueAreaColor, ValueAreaColor, 100d, 25), ValueRectangle);
                                    }
                                }
                                // Border type None skips the outline; any other type draws
                                // clusterBorderPen around cellRectangle, which is the full range
                                // or, for Candle, the body rectangle swapped in earlier.
                                if (clusterSettings.BorderType != ClusterSettings.ClusterBorderType.None)
                                {
                                    context.DrawRectangle(clusterBorderPen, cellRectangle);
                                }
                                // The Candle border type adds wicks at the horizontal middle of
                                // the cells: one from the high row down to the top of the body,
                                // one from the bottom of the low row up to the bottom of the body,
                                // using the price - 1 convention for lower edges.
                                if (clusterSettings.BorderType == ClusterSettings.ClusterBorderType.Candle)
                                {
                                    int wickX = cellX + clusterWidth / 2;
                                    context.DrawLine(clusterBorderPen, new Point(wickX, GetLayout().GetRowY(candle.High, true)), new Point(wickX, GetLayout().GetRowY(Math.Max(candle.Open, candle.Close), true)));
                                    context.DrawLine(clusterBorderPen, new Point(wickX, GetLayout().GetRowY(candle.Low - 1, true)), new Point(wickX, GetLayout().GetRowY(Math.Min(candle.Open, candle.Close) - 1, true)));
                                }
                            }
                        }
                        catch (Exception exc2)
                        {
                            // A failure anywhere in one column, including inside a painter's text
                            // method, is logged and the loop continues with the next column;
                            // whatever that column drew before the failure stays on the Graphics.
                            LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879445446), exc2);
                        }
                    }

                    // The current-price line is drawn only when column 0 holds the newest candle.
                    // It runs horizontally on the last close's row from priceLineX to the price
                    // axis at offsetPoint.X, with priceLineX built from anchorPoint.X,
                    // candleCount, Parameters.clusterWidth, maxTradeSize and columnOffset.
                    if (lastBarIndex == Data.Candles.Count - 1)
                    {
                        int priceLineX = GetLayout().anchorPoint.X - 2 * (Parameters.candleCount + Parameters.clusterWidth) - Parameters.maxTradeSize + 2 * Parameters.candleCount + GetLayout().columnOffset;
                        int y2 = GetLayout().GetRowY(Data.LastClose, false);
                        context.DrawLine(new Pen(ColorHelper.To(set.PriceLineColor)), priceLineX, y2, GetLayout().offsetPoint.X, y2);
                    }
                    // The line chart is drawn as a single polyline once more than two points were
                    // collected; with two or fewer nothing is drawn.
                    if (Parameters.barsType == BarsType.Line && lineMarker.Points.Count > 2)
                    {
                        context.DrawLines(new Pen(lineMarker.Color, (float)lineMarker.Width), lineMarker.Points.ToArray());
                    }
                    // volumeRectangles gathers bar, high-low and candle shapes for bottom panels,
                    // and drawQueue gathers deferred panel drawings; both run only after the
                    // bottom panel backgrounds are filled, so they appear on top of those
                    // backgrounds.
                    List<GraphicsDrawer> volumeRectangles = new List<GraphicsDrawer>();
                    ActionQueue drawQueue = new ActionQueue();
                    // This try covers every indicator pass: an exception that escapes the
                    // per-series catches aborts the remaining passes, including the bottom panel
                    // backgrounds and the deferred drawings.
                    try
                    {
                        lock (Data.Panels)
                        {
                            foreach (IPanel item in Data.Panels)
                            {
                                // First panel pass, for panels shown in Clusters mode or with
                                // ShowDigits: clears the points of old Line, Upper and Lower
                                // series, gives each typed DataSeries a fresh empty point list,
                                // then scans the same columns as the candle pass to find the
                                // panel's value range. The scan stops at the first column whose
                                // right edge is left of 0 or whose index is outside Data.Candles.
                                if (Parameters.barsType == BarsType.Clusters || item.ShowDigits)
                                {
                                    foreach (DataSeries item2 in item.OldSeries)
                                    {
                                        if (item2.VisualType == VisualMode.Line || item2.VisualType == VisualMode.Upper || item2.VisualType == VisualMode.Lower)
                                        {
                                            item2.ClearPoints();
                                        }
                                    }
                                    item.Points.Clear();
                                    foreach (OBVENO.Indicators.IDataSeries item3 in item.DataSeries)
                                    {
                                        item.Points.Add(item3, new List<Point>());
                                    }

                                    item.CashMaxValue = item.CashMinValue = 0d;
                                    barIndex = lastBarIndex + 1;
                                    bool MinPanelMaxCheck = false;
                                    for (int k = 0; k <= Parameters.tickStep + 1d; k++)
                                    {
                                        barIndex--;
                                        int columnX = GetLayout().GetColumnX(k);
                                        if (columnX + Parameters.candleCount < 0 || barIndex < 0 || barIndex > Data.Candles.Count - 1)
                                        {
                                            break;
                                        }
                                        try
                                        {
                                            // Bars for which GetMaxMin returns null contribute
                                            // nothing; an exception is logged for that bar and the
                                            // scan goes on.
                                            MaxMin maxMin = item.GetMaxMin(barIndex);
                                            if (maxMin == null)
                                            {
                                                continue;
                                            }
                                            double current_candle_maximum = maxMin.Maximum;
                                            // A stored maximum of exactly 0 counts as unset, so
                                            // the next bar replaces it even with a smaller value:
                                            // bar maxima 0 then -3 give -3. The first bar with a
                                            // result seeds the minimum through MinPanelMaxCheck;
                                            // after that only smaller values replace it. Both
                                            // start from 0 on every frame.
                                            if (current_candle_maximum > item.CashMaxValue || item.CashMaxValue == 0d)
                                            {
                                                item.CashMaxValue = current_candle_maximum;
                                            }
                                            if (maxMin.Minimum < item.CashMinValue || !MinPanelMaxCheck)
                                            {
                                                MinPanelMaxCheck = true;
                                                item.CashMinValue = maxMin.Minimum;
                                            }
                                        }
                                        catch (Exception exc2)
                                        {
                                            LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879445446), exc2);
                                        }
                                    }

                                    // A flat range is widened so later scaling has a non-zero
                                    // span: both 0 becomes -1 to 1, both 5 becomes 0 to 5, both -5
                                    // becomes -5 to 0.
                                    if (item.CashMinValue == item.CashMaxValue)
                                    {
                                        if (item.CashMinValue == 0d)
                                        {
                                            item.CashMinValue = -1d;
                                            item.CashMaxValue = 1d;
                                        }
                                        else if (item.CashMinValue > 0d)
                                        {
                                            item.CashMinValue = 0d;
                                        }
                                        else
                                        {
                                            item.CashMaxValue = 0d;
                                        }
                                    }
                                    // New-version overlay panels keep their range in units of
                                    // minPriceStep × ChartScale: with minPriceStep 0.25 and
                                    // ChartScale 1, a maximum of 10 becomes 40. Later passes
                                    // multiply back before calling ValueToPanelY and divide level
                                    // values before comparing them with this range.
                                    if (item.OverlayOnPrice && item.IsNewVersion)
                                    {
                                        item.CashMinValue = item.CashMinValue / (Parameters.minPriceStep * Parameters.ChartScale);
                                        item.CashMaxValue = item.CashMaxValue / (Parameters.minPriceStep * Parameters.ChartScale);
                                    }
                                    // Visible bottom panels that are not overlays and have
                                    // ShowDigits get range labels: the maximum at the panel's top
                                    // Y, the minimum at ChartPoint.Y plus the panel rectangle's
                                    // height, each with a 7-pixel tick and formatted with the
                                    // invariant culture. labelLocation.X still holds the value set
                                    // for the price labels.
                                    if (!item.OverlayOnPrice && item.ShowDigits && item.IsVisibleAtBottomPanels)
                                    {
                                        int y3 = item.ChartPoint.Y;
                                        labelLocation.Y = y3 - labelSize.Height / 2;
                                        Rectangle priceRectangle = new Rectangle(labelLocation, labelSize);
                                        context.DrawString(item.CashMaxValue.ToString(CultureInfo.InvariantCulture), Parameters.titleFont, textBrush, priceRectangle, axisLabelFormat);
                                        context.DrawLine(axisBorderPen, new Point(GetLayout().offsetPoint.X, y3), new Point(GetLayout().offsetPoint.X + 7, y3));
                                        labelLocation.Y = item.ChartPoint.Y + item.ChartRectangle.Height - labelSize.Height / 2;
                                        priceRectangle = new Rectangle(labelLocation, labelSize);
                                        context.DrawString(item.CashMinValue.ToString(CultureInfo.InvariantCulture), Parameters.titleFont, textBrush, priceRectangle, axisLabelFormat);
                                        context.DrawLine(axisBorderPen, new Point(GetLayout().offsetPoint.X, item.ChartPoint.Y + item.ChartRectangle.Height), new Point(GetLayout().offsetPoint.X + 7, item.ChartPoint.Y + item.ChartRectangle.Height));
                                        // When the range includes zero, a maximum of at least 0
                                        // and a minimum of at most 1e-06, a third label from the
                                        // resource strings marks the Y that GetYByValue gives for
                                        // 0.
                                        if (item.CashMaxValue >= 0d && item.CashMinValue <= 1e-06)
                                        {
                                            int yByValue = item.GetYByValue(0d);
                                            labelLocation.Y = yByValue - labelSize.Height / 2;
                                            priceRectangle = new Rectangle(labelLocation, labelSize);
                                            context.DrawString(ResourceStrings.LookupString(-1879445470), Parameters.titleFont, textBrush, priceRectangle, axisLabelFormat);
                                            context.DrawLine(axisBorderPen, new Point(GetLayout().offsetPoint.X, yByValue), new Point(GetLayout().offsetPoint.X + 7, yByValue));
                                        }
                                    }
                                }
                            }
                        }

                        // Second panel pass, per column: walks the same candles again from
                        // lastBarIndex and, for each panel, draws at once, collects points or
                        // queues a drawing. Unlike the first pass it stops only on an index
                        // outside Data.Candles, not on an off-screen X.
                        barIndex = lastBarIndex + 1;
                        for (int k3 = 0; k3 <= Parameters.tickStep + 1d; k3++)
                        {
                            ColumnBounds columnBounds = new ColumnBounds();
                            barIndex--;
                            if (barIndex < 0 || barIndex > Data.Candles.Count - 1)
                            {
                                break;
                            }
                            // ColumnBounds describes the column for panel drawing;
                            // Parameters.clusterWidth here is a different value from the local
                            // clusterWidth of the cluster pass. Example: GetColumnX 200,
                            // Parameters.clusterWidth 4, candleCount 9: half 2, LeftX 198, RectX
                            // 200, CenterX 204, ColumnWidth 13; since candleCount > 2, ColumnWidth
                            // becomes 12 and LeftX 199.
                            int halfDistance = Parameters.clusterWidth / 2;
                            columnBounds.LeftX = GetLayout().GetColumnX(k3) - halfDistance;
                            columnBounds.RectX = columnBounds.LeftX + halfDistance;
                            columnBounds.CenterX = columnBounds.RectX + Parameters.candleCount / 2;
                            columnBounds.ColumnWidth = Parameters.candleCount + Parameters.clusterWidth;
                            if (Parameters.candleCount > 2)
                            {
                                columnBounds.ColumnWidth--;
                                columnBounds.LeftX++;
                            }
                            lock (Data.Panels)
                            {
                                foreach (IPanel item in Data.Panels)
                                {
                                    // PanelHolder and OffsetHolder are created per panel and
                                    // column and shared by every drawer queued for that panel in
                                    // this column; OffsetHolder.Offset becomes the baseline Y set
                                    // below.
                                    PanelHolder panelHolder = new PanelHolder();
                                    panelHolder.PanelData = item;
                                    OffsetHolder offsetHolder = new OffsetHolder();
                                    // Panels with CustomDrawing are skipped in this pass, as are
                                    // panels without ShowDigits when the chart is not in Clusters
                                    // mode.
                                    if (item.CustomDrawing)
                                    {
                                        continue;
                                    }
                                    if (Parameters.barsType != BarsType.Clusters && !item.ShowDigits)
                                    {
                                        continue;
                                    }
                                    // The baseline value is 0 moved into the panel's range and
                                    // truncated to int: a range of 20 to 80 gives 20, -80 to -20
                                    // gives -20, and a range spanning 0 keeps 0. Histograms, bars
                                    // and fills below grow from the Y of this value.
                                    int zeroLevel = 0;
                                    if (item.CashMaxValue < zeroLevel)
                                    {
                                        zeroLevel = (int)item.CashMaxValue;
                                    }
                                    if (item.CashMinValue > zeroLevel)
                                    {
                                        zeroLevel = (int)item.CashMinValue;
                                    }
                                    double zeroValue = zeroLevel;
                                    if (item.OverlayOnPrice && item.IsNewVersion)
                                    {
                                        // For new-version overlay panels the baseline goes back to
                                        // price units before conversion to Y, undoing the tick
                                        // conversion above.
                                        zeroValue *= Parameters.minPriceStep * Parameters.ChartScale;
                                    }
                                    offsetHolder.Offset = GetLayout().ValueToPanelY(zeroValue, item);
                                    foreach (OBVENO.Indicators.IDataSeries series in item.DataSeries)
                                    {
                                        // Candle series are queued for DrawCandle only while
                                        // Visible, with the bar at this column's index and the
                                        // panel attached.
                                        if (series is OBVENO.Indicators.CandleDataSeries)
                                        {
                                            CandleDrawer candleDrawer = new CandleDrawer();
                                            candleDrawer.OffsetRef = offsetHolder;
                                            candleDrawer.PanelRef = panelHolder;
                                            candleDrawer.ColumnRef = columnBounds;
                                            candleDrawer.StyleRef = clusterStyle;
                                            candleDrawer.LayoutRef = layoutHolder;
                                            candleDrawer.TargetRef = renderContext;
                                            candleDrawer.CandleSeries = (OBVENO.Indicators.CandleDataSeries)series;
                                            if (candleDrawer.CandleSeries.Visible)
                                            {
                                                candleDrawer.CandleBar = candleDrawer.CandleSeries[barIndex];
                                                candleDrawer.Panel = item;
                                                drawQueue.Enqueue(candleDrawer.DrawCandle);
                                            }
                                        }
                                        else if (series is OBVENO.Indicators.PriceSelectionDataSeries)
                                        {
                                            // Every PriceSelectionValue at this bar gets its own
                                            // holder and painter, so several selections can sit on
                                            // one bar.
                                            OBVENO.Indicators.PriceSelectionDataSeries priceSelectionDataSeries = (OBVENO.Indicators.PriceSelectionDataSeries)series;
                                            foreach (OBVENO.Indicators.PriceSelectionValue priceSelectionValue in priceSelectionDataSeries[barIndex])
                                            {
                                                SelectionHolder selectionHolder = new SelectionHolder();
                                                selectionHolder.SelectionValue = priceSelectionValue;
                                                PriceSelectionPainter selectionPainter = new PriceSelectionPainter();
                                                selectionPainter.Selection = selectionHolder;
                                                selectionPainter.Palette = offsetHolder;
                                                selectionPainter.Panel = panelHolder;
                                                selectionPainter.Column = columnBounds;
                                                selectionPainter.Text = clusterStyle;
                                                selectionPainter.Level = layoutHolder;
                                                selectionPainter.Context = renderContext;
                                                // The selection is centred between the Y of its
                                                // maximum and minimum prices. Its height starts at
                                                // the panel row height and is scaled by HeightFactor
                                                // percent unless that is 0 or 100, with a floor of
                                                // 2: row height 10 with factor 50 gives 5, factor 10
                                                // gives 2. The bounds start halfHeight before maxY,
                                                // span minY - maxY plus one height, and are
                                                // candleCount + 1 wide from LeftX.
                                                int maxY = GetLayout().ValueToPanelY((double)priceSelectionValue.MaximumPrice, item);
                                                int minY = GetLayout().ValueToPanelY((double)priceSelectionValue.MinimumPrice, item);
                                                selectionPainter.Y = (maxY + minY) / 2;
                                                double selectionHeight = GetLayout().GetRowHeight(item);
                                                if (priceSelectionValue.HeightFactor != 0 && priceSelectionValue.HeightFactor != 100)
                                                {
                                                    selectionHeight = Math.Max(2d, selectionHeight * priceSelectionValue.HeightFactor / 100d);
                                                }
                                                int halfHeight = Convert.ToInt32(selectionHeight / 2d);
                                                double fullHeight = minY - maxY + selectionHeight;
                                                selectionPainter.Bounds = new Rectangle(columnBounds.LeftX, maxY - halfHeight, Parameters.candleCount + 1, (int)fullHeight);
                                                selectionPainter.Price = barIndex;
                                                Action drawSelection = selectionPainter.DrawSelection;
                                                // On overlay panels the selection body is drawn at
                                                // once; on other panels it is queued, so it lands on
                                                // top of the panel background filled later.
                                                if (item.OverlayOnPrice)
                                                {
                                                    drawSelection.Invoke();
                                                }
                                                else
                                                {
                                                    drawQueue.Enqueue(drawSelection);
                                                }
                                                // The extra marker follows VisualObject: Rectangle
                                                // queues DrawSelectionDot, Rhombus
                                                // DrawSelectionCircle, Circle DrawSelectionDotFilled
                                                // and Triangle DrawSelectionSquare. The markers are
                                                // queued even on overlay panels, so they come after
                                                // the selection body.
                                                if (priceSelectionValue.VisualObject == OBVENO.Indicators.ObjectType.Rectangle)
                                                {
                                                    SelectionDotPainter dotPainter = new SelectionDotPainter();
                                                    dotPainter.Painter = selectionPainter;
                                                    dotPainter.Colors = selectionHolder;
                                                    dotPainter.Origin = offsetHolder;
                                                    dotPainter.Axis = panelHolder;
                                                    dotPainter.Column = columnBounds;
                                                    dotPainter.Text = clusterStyle;
                                                    dotPainter.Pen = layoutHolder;
                                                    dotPainter.Context = renderContext;
                                                    dotPainter.Selection = priceSelectionValue;
                                                    drawQueue.Enqueue(dotPainter.DrawSelectionDot);
                                                }
                                                if (priceSelectionValue.VisualObject == OBVENO.Indicators.ObjectType.Rhombus)
                                                {
                                                    SelectionCirclePainter circlePainter = new SelectionCirclePainter();
                                                    circlePainter.Painter = selectionPainter;
                                                    circlePainter.Brush = selectionHolder;
                                                    circlePainter.Palette = offsetHolder;
                                                    circlePainter.Axis = panelHolder;
                                                    circlePainter.Column = columnBounds;
                                                    circlePainter.Text = clusterStyle;
                                                    circlePainter.Colors = layoutHolder;
                                                    circlePainter.Context = renderContext;
                                                    circlePainter.Selection = priceSelectionValue;
                                                    drawQueue.Enqueue(circlePainter.DrawSelectionCircle);
                                                }
                                                if (priceSelectionValue.VisualObject == OBVENO.Indicators.ObjectType.Circle)
                                                {
                                                    drawQueue.Enqueue(selectionPainter.DrawSelectionDotFilled);
                                                }
                                                if (priceSelectionValue.VisualObject == OBVENO.Indicators.ObjectType.Triangle)
                                                {
                                                    drawQueue.Enqueue(selectionPainter.DrawSelectionSquare);
                                                }
                                            }
                                        }
                                        else if (series is OBVENO.Indicators.RangeDataSeries)
                                        {
                                            // Range series build a band outline: the upper point
                                            // is appended and the lower point inserted at the
                                            // front, so after all columns the list runs along the
                                            // lower edge in reverse column order and back along
                                            // the upper edge, one closed shape for FillPolygon in
                                            // a later pass.
                                            OBVENO.Indicators.RangeDataSeries rangeSeries = (OBVENO.Indicators.RangeDataSeries)series;
                                            if (rangeSeries.Visible)
                                            {
                                                double upperValue = (double)rangeSeries[barIndex].Upper;
                                                int upperY = GetLayout().ValueToPanelY(upperValue, item);
                                                double lowerValue = (double)rangeSeries[barIndex].Lower;
                                                int lowerY = GetLayout().ValueToPanelY(lowerValue, item);
                                                item.Points[rangeSeries].Add(new Point(columnBounds.CenterX, upperY));
                                                item.Points[rangeSeries].Insert(0, new Point(columnBounds.CenterX, lowerY));
                                            }
                                        }
                                        else if (series is OBVENO.Indicators.ValueDataSeries)
                                        {
                                            // Hidden value series are skipped entirely for this
                                            // column, including their current-value callout.
                                            PenSet penSet = new PenSet();
                                            penSet.Series = (OBVENO.Indicators.ValueDataSeries)series;
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.Hide)
                                            {
                                                continue;
                                            }
                                            // In column 0, a series with ShowCurrentValue gets a
                                            // callout on the price axis. On overlay panels the Y
                                            // comes from the raw value, and for new-version panels
                                            // the label value is then divided by minPriceStep ×
                                            // ChartScale before Data.FormatPrice. Other panels
                                            // place the callout with GetYByValue and format it
                                            // with the series' StringFormat.
                                            if (k3 == 0 && penSet.Series.ShowCurrentValue && penSet.Series.VisualType != OBVENO.Indicators.VisualMode.Hide)
                                            {
                                                double currentValue = (double)penSet.Series[barIndex];
                                                Color seriesColor = ColorHelper.To(penSet.Series.Color);
                                                if (item.OverlayOnPrice)
                                                {
                                                    int y20 = GetLayout().ValueToPanelY(currentValue, item);
                                                    if (item.IsNewVersion)
                                                    {
                                                        currentValue /= Parameters.minPriceStep * Parameters.ChartScale;
                                                    }
                                                    DrawCallout(Data.FormatPrice(currentValue), y20, new Pen(seriesColor), new SolidBrush(ColorHelper.To(set.AxisCurrentForeColor)), new SolidBrush(seriesColor), context, GetLayout().offsetPoint.X, axisLabelFormat, false, 1, true, DashStyle.Solid);
                                                }
                                                else
                                                {
                                                    int y21 = item.GetYByValue(currentValue);
                                                    DrawCallout(string.Format(penSet.Series.StringFormat, currentValue), y21, new Pen(seriesColor), new SolidBrush(ColorHelper.To(set.AxisCurrentForeColor)), new SolidBrush(seriesColor), context, GetLayout().offsetPoint.X, axisLabelFormat, false, 1, true, DashStyle.Solid);
                                                }
                                            }
                                            // Line series add a point at the column centre; the
                                            // polyline is drawn in a later pass, while Hash series
                                            // queue a LineDrawer with the value's Y instead.
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.Line)
                                            {
                                                int lineY = GetLayout().ValueToPanelY((double)penSet.Series[barIndex], item);
                                                item.Points[penSet.Series].Add(new Point(columnBounds.CenterX, lineY));
                                            }
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.Hash)
                                            {
                                                LineDrawer lineDrawer = new LineDrawer();
                                                lineDrawer.SeriesRef = penSet;
                                                lineDrawer.OffsetRef = offsetHolder;
                                                lineDrawer.PanelRef = panelHolder;
                                                lineDrawer.ColumnRef = columnBounds;
                                                lineDrawer.StyleRef = clusterStyle;
                                                lineDrawer.LayoutRef = layoutHolder;
                                                lineDrawer.TargetRef = renderContext;
                                                lineDrawer.LineY = GetLayout().ValueToPanelY((double)penSet.Series[barIndex], item);
                                                lineDrawer.LineSeries = penSet.Series;
                                                drawQueue.Enqueue(lineDrawer.DrawLine);
                                            }
                                            // Square series build a step line with two points per
                                            // column at the value's Y: the first at the previous
                                            // point's X, or at the column's right edge for the
                                            // first column, the second at LeftX. Example with
                                            // width 12: LeftX 199 then 186 give (211, y1), (199,
                                            // y1), then (199, y2), (186, y2), so each value runs
                                            // across its column and the step falls on the column
                                            // boundary.
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.Square)
                                            {
                                                int stepY = GetLayout().ValueToPanelY((double)penSet.Series[barIndex], item);
                                                int stepX = columnBounds.LeftX + columnBounds.ColumnWidth;
                                                if (item.Points[penSet.Series].Count > 0)
                                                {
                                                    stepX = item.Points[penSet.Series][item.Points[penSet.Series].Count - 1].X;
                                                }
                                                item.Points[penSet.Series].Add(new Point(stepX, stepY));
                                                item.Points[penSet.Series].Add(new Point(columnBounds.LeftX, stepY));
                                            }
                                            // Histogram series with Width 1 queue a fill from the
                                            // value's Y to the baseline across the whole column,
                                            // top at the smaller of the two Ys and height their
                                            // distance; any other width queues DrawLevelLine
                                            // instead.
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.Histogram)
                                            {
                                                LevelLineDrawer levelLineDrawer = new LevelLineDrawer();
                                                levelLineDrawer.SeriesRef = penSet;
                                                levelLineDrawer.OffsetRef = offsetHolder;
                                                levelLineDrawer.PanelRef = panelHolder;
                                                levelLineDrawer.ColumnRef = columnBounds;
                                                levelLineDrawer.StyleRef = clusterStyle;
                                                levelLineDrawer.LayoutRef = layoutHolder;
                                                levelLineDrawer.TargetRef = renderContext;
                                                levelLineDrawer.LevelY = GetLayout().ValueToPanelY((double)penSet.Series[barIndex], item);
                                                if (penSet.Series.Width == 1)
                                                {
                                                    PaintCommand paintCommand = new PaintCommand();
                                                    paintCommand.LevelLineRef = levelLineDrawer;
                                                    paintCommand.SeriesRef = penSet;
                                                    paintCommand.OffsetRef = offsetHolder;
                                                    paintCommand.PanelRef = panelHolder;
                                                    paintCommand.ColumnRef = columnBounds;
                                                    paintCommand.StyleRef = clusterStyle;
                                                    paintCommand.LayoutRef = layoutHolder;
                                                    paintCommand.TargetRef = renderContext;
                                                    int histogramHeight = Math.Abs(levelLineDrawer.LevelY - offsetHolder.Offset);
                                                    paintCommand.FillBounds = new Rectangle(new Point(columnBounds.LeftX, Math.Min(levelLineDrawer.LevelY, offsetHolder.Offset)), new Size(columnBounds.ColumnWidth, histogramHeight));
                                                    drawQueue.Enqueue(paintCommand.PaintFill);
                                                }
                                                else
                                                {
                                                    drawQueue.Enqueue(levelLineDrawer.DrawLevelLine);
                                                }
                                            }
                                            // Block and Dots series skip exact zeros and queue a
                                            // square of side 2 × Width centred on the column
                                            // centre and the value's Y, drawn by BoxDrawer.FillBox
                                            // or MarkerDrawer.FillMarker. Example: Width 3 at
                                            // CenterX 204 gives a 6 × 6 square starting at X 201.
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.Block)
                                            {
                                                decimal blockValue = penSet.Series[barIndex];
                                                if (blockValue != 0m)
                                                {
                                                    BoxDrawer boxDrawer = new BoxDrawer();
                                                    boxDrawer.SeriesRef = penSet;
                                                    boxDrawer.OffsetRef = offsetHolder;
                                                    boxDrawer.PanelRef = panelHolder;
                                                    boxDrawer.ColumnRef = columnBounds;
                                                    boxDrawer.StyleRef = clusterStyle;
                                                    boxDrawer.LayoutRef = layoutHolder;
                                                    boxDrawer.TargetRef = renderContext;
                                                    int boxY = GetLayout().ValueToPanelY((double)blockValue, item);
                                                    boxDrawer.BoxBounds = new Rectangle(columnBounds.CenterX - penSet.Series.Width, boxY - penSet.Series.Width, penSet.Series.Width * 2, penSet.Series.Width * 2);
                                                    boxDrawer.BoxSeries = penSet.Series;
                                                    drawQueue.Enqueue(boxDrawer.FillBox);
                                                }
                                            }
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.Dots)
                                            {
                                                decimal dotValue = penSet.Series[barIndex];
                                                if (dotValue != 0m)
                                                {
                                                    MarkerDrawer markerDrawer = new MarkerDrawer();
                                                    markerDrawer.SeriesRef = penSet;
                                                    markerDrawer.OffsetRef = offsetHolder;
                                                    markerDrawer.PanelRef = panelHolder;
                                                    markerDrawer.ColumnRef = columnBounds;
                                                    markerDrawer.StyleRef = clusterStyle;
                                                    markerDrawer.LayoutRef = layoutHolder;
                                                    markerDrawer.TargetRef = renderContext;
                                                    int markerY = GetLayout().ValueToPanelY((double)dotValue, item);
                                                    markerDrawer.MarkerBounds = new Rectangle(columnBounds.CenterX - penSet.Series.Width, markerY - penSet.Series.Width, penSet.Series.Width * 2, penSet.Series.Width * 2);
                                                    markerDrawer.MarkerSeries = penSet.Series;
                                                    drawQueue.Enqueue(markerDrawer.FillMarker);
                                                }
                                            }
                                            // Cross, UpArrow and DownArrow series also skip exact
                                            // zeros; each queues its painter with the value's Y,
                                            // which the two arrow painters receive through their
                                            // LineWidth and Size properties.
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.Cross)
                                            {
                                                decimal crossValue = penSet.Series[barIndex];
                                                if (crossValue != 0m)
                                                {
                                                    CrossMarkerPainter crossPainter = new CrossMarkerPainter();
                                                    crossPainter.Pen = penSet;
                                                    crossPainter.Brush = offsetHolder;
                                                    crossPainter.Axis = panelHolder;
                                                    crossPainter.Column = columnBounds;
                                                    crossPainter.Text = clusterStyle;
                                                    crossPainter.Colors = layoutHolder;
                                                    crossPainter.Context = renderContext;
                                                    crossPainter.Y = GetLayout().ValueToPanelY((double)crossValue, item);
                                                    crossPainter.Series = penSet.Series;
                                                    drawQueue.Enqueue(crossPainter.DrawCrossMarker);
                                                }
                                            }
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.UpArrow)
                                            {
                                                decimal upValue = penSet.Series[barIndex];
                                                if (upValue != 0m)
                                                {
                                                    ValueBarDrawer valueBarDrawer = new ValueBarDrawer();
                                                    valueBarDrawer.SeriesRef = penSet;
                                                    valueBarDrawer.OffsetRef = offsetHolder;
                                                    valueBarDrawer.PanelRef = panelHolder;
                                                    valueBarDrawer.ColumnRef = columnBounds;
                                                    valueBarDrawer.StyleRef = clusterStyle;
                                                    valueBarDrawer.LayoutRef = layoutHolder;
                                                    valueBarDrawer.TargetRef = renderContext;
                                                    valueBarDrawer.LineWidth = GetLayout().ValueToPanelY((double)upValue, item);
                                                    valueBarDrawer.ValueSeries = penSet.Series;
                                                    drawQueue.Enqueue(valueBarDrawer.DrawValueBar);
                                                }
                                            }
                                            if (penSet.Series.VisualType == OBVENO.Indicators.VisualMode.DownArrow)
                                            {
                                                decimal downValue = penSet.Series[barIndex];
                                                if (downValue != 0m)
                                                {
                                                    ValueSeriesPainter valuePainter = new ValueSeriesPainter();
                                                    valuePainter.Pen = penSet;
                                                    valuePainter.Brush = offsetHolder;
                                                    valuePainter.Axis = panelHolder;
                                                    valuePainter.Column = columnBounds;
                                                    valuePainter.Text = clusterStyle;
                                                    valuePainter.Colors = layoutHolder;
                                                    valuePainter.Context = renderContext;
                                                    valuePainter.Size = GetLayout().ValueToPanelY((double)downValue, item);
                                                    valuePainter.Series = penSet.Series;
                                                    drawQueue.Enqueue(valuePainter.DrawValueLine);
                                                }
                                            }
                                        }
                                    }
                                    // Old-style series are handled one at a time inside their own
                                    // try, so one failing series is logged and the others still
                                    // draw; continue statements inside skip only that series for
                                    // this column.
                                    foreach (DataSeries item3 in item.OldSeries)
                                    {
                                        try
                                        {
                                            // Column 0 adds a current-value callout for series
                                            // with ShowCurrentValue whose value exceeds 0.0001 in
                                            // magnitude, except Hide and BigTrades. Overlay series
                                            // place it with ValueToY and Data.FormatPrice; panel
                                            // series with GetYByValue and their StringFormat.
                                            if (k3 == 0)
                                            {
                                                double d4 = item3.GetValue(barIndex).value;
                                                if (item3.ShowCurrentValue && Math.Abs(d4) > 0.0001)
                                                {
                                                    Value value12 = item3.GetValue(barIndex);
                                                    if (item3.VisualType != VisualMode.Hide && item3.VisualType != VisualMode.BigTrades)
                                                    {
                                                        if (item3.OverlayOnPrice)
                                                        {
                                                            int y20 = GetLayout().ValueToY(value12.value);
                                                            DrawCallout(Data.FormatPrice(value12.value), y20, new Pen(value12.Color), new SolidBrush(ColorHelper.To(set.AxisCurrentForeColor)), new SolidBrush(value12.Color), context, GetLayout().offsetPoint.X, axisLabelFormat, false, 1, true, DashStyle.Solid);
                                                        }
                                                        else
                                                        {
                                                            int y21 = item.GetYByValue(value12.value);
                                                            DrawCallout(string.Format(item3.StringFormat, d4), y21, new Pen(value12.Color), new SolidBrush(ColorHelper.To(set.AxisCurrentForeColor)), new SolidBrush(value12.Color), context, GetLayout().offsetPoint.X, axisLabelFormat, false, 1, true, DashStyle.Solid);
                                                        }
                                                    }
                                                }
                                            }
                                            if (!item3.OverlayOnPrice)
                                            {
                                                // Bars in a bottom panel become a FilledBarShape
                                                // from the value's Y to the baseline, full column
                                                // width, in the value's colour; the shape waits in
                                                // volumeRectangles and is drawn after the queued
                                                // actions.
                                                if (item3.VisualType == VisualMode.Bars)
                                                {
                                                    int y22 = item.GetYByValue(item3.GetValue(barIndex).value);
                                                    int height = Math.Abs(y22 - offsetHolder.Offset);
                                                    Rectangle ColorBarRectangle = new Rectangle(new Point(columnBounds.LeftX, Math.Min(y22, offsetHolder.Offset)), new Size(columnBounds.ColumnWidth, height));
                                                    FilledBarShape barShape = new FilledBarShape();
                                                    barShape.bounds = ColorBarRectangle;
                                                    barShape.fillBrush = new SolidBrush(item3.GetValue(barIndex).Color);
                                                    volumeRectangles.Add(barShape);
                                                }
                                                // HighLow needs a PriceBar in AdditionalObj; a null
                                                // object or a zero pixel height skips the series for
                                                // this column. Otherwise its rectangle spans the
                                                // bar's high and low Ys across the column.
                                                if (item3.VisualType == VisualMode.HighLow)
                                                {
                                                    Value value13 = item3.GetValue(barIndex);
                                                    if (value13.AdditionalObj == null)
                                                    {
                                                        continue;
                                                    }
                                                    PriceBar AH = (PriceBar)value13.AdditionalObj;
                                                    int highY = item.GetYByValue(AH.High);
                                                    int height2 = Math.Abs(highY - item.GetYByValue(AH.Low));
                                                    if (height2 == 0)
                                                    {
                                                        continue;
                                                    }
                                                    Rectangle highLowRectangle = new Rectangle(columnBounds.LeftX, highY, columnBounds.ColumnWidth, height2);
                                                    FilledBarShape highLowShape = new FilledBarShape();
                                                    highLowShape.bounds = highLowRectangle;
                                                    highLowShape.fillBrush = new SolidBrush(item3.GetValue(barIndex).Color);
                                                    volumeRectangles.Add(highLowShape);
                                                }
                                                else if (item3.VisualType == VisualMode.Candle)
                                                {
                                                    // Candle mode hands the PriceBar and column geometry
                                                    // to a BarPainter, deferred in volumeRectangles like
                                                    // the other shapes.
                                                    Value value14 = item3.GetValue(barIndex);
                                                    if (value14.AdditionalObj == null)
                                                    {
                                                        continue;
                                                    }
                                                    PriceBar AH2 = (PriceBar)value14.AdditionalObj;
                                                    BarPainter barPainter = new BarPainter();
                                                    barPainter.Range = AH2;
                                                    barPainter.Brush = new SolidBrush(item3.GetValue(barIndex).Color);
                                                    barPainter.Panel = item;
                                                    barPainter.BarX = columnBounds.LeftX;
                                                    barPainter.CenterX = columnBounds.CenterX;
                                                    barPainter.BarWidth = columnBounds.ColumnWidth;
                                                    volumeRectangles.Add(barPainter);
                                                }
                                                else if (item3.VisualType == VisualMode.Line || item3.VisualType == VisualMode.Upper || item3.VisualType == VisualMode.Lower)
                                                {
                                                    // Panel Line points are added for every bar, Upper
                                                    // and Lower only for non-zero values, and a point is
                                                    // kept only if its Y lies inside the panel
                                                    // rectangle. When IsStartOfLine is set,
                                                    // AddPointsSeries is called after the point is
                                                    // added; the final pass draws each list in Points on
                                                    // its own.
                                                    Value value15 = item3.GetValue(barIndex);
                                                    if (item3.VisualType == VisualMode.Line || Math.Abs(value15.value) > 1e-05)
                                                    {
                                                        int y23 = item.GetYByValue(value15.value);
                                                        if (y23 >= item.Rectangle.Y && y23 <= item.Rectangle.Y + item.Rectangle.Height)
                                                        {
                                                            item3.AddPoint(new Point(columnBounds.CenterX, y23));
                                                        }
                                                        if (value15.IsStartOfLine)
                                                        {
                                                            item3.AddPointsSeries();
                                                        }
                                                    }
                                                }
                                                else if (item3.VisualType == VisualMode.ClusterData)
                                                {
                                                    // ClusterData series call the panel's Draw again,
                                                    // once per column and per such series.
                                                    item.Draw(context, item, GetLayout(), Parameters);
                                                }
                                            }
                                            else if (item3.VisualType == VisualMode.Blocks || item3.VisualType == VisualMode.HBlocks)
                                            {
                                                // Overlay Blocks and HBlocks draw a horizontal
                                                // segment at the value's Y across the column, Width
                                                // thick. Blocks also draws a vertical connector at
                                                // LeftX up or down to the previous bar's Y when the
                                                // Y changed and both values exceed 1, joining
                                                // neighbouring levels into steps.
                                                Value value17 = item3.GetValue(barIndex);
                                                int valueY = GetLayout().ValueToY(value17.value);
                                                if (barIndex > 0)
                                                {
                                                    Value previousH = item3.GetValue(barIndex - 1);
                                                    int previousY = GetLayout().ValueToY(previousH.value);
                                                    if (previousY != valueY && value17.value > 1d && previousH.value > 1d && item3.VisualType == VisualMode.Blocks)
                                                    {
                                                        context.DrawLine(new Pen(value17.Color, (float)item3.Width), new Point(columnBounds.LeftX, valueY), new Point(columnBounds.LeftX, previousY));
                                                    }
                                                }
                                                context.DrawLine(new Pen(value17.Color, (float)item3.Width), new Point(columnBounds.LeftX, valueY), new Point(columnBounds.LeftX + columnBounds.ColumnWidth, valueY));
                                            }
                                            else if (item3.VisualType == VisualMode.Line || item3.VisualType == VisualMode.Upper || item3.VisualType == VisualMode.Lower)
                                            {
                                                // Overlay lines add every bar's point, with no
                                                // panel-rectangle check as used for bottom panels.
                                                Value value18 = item3.GetValue(barIndex);
                                                int vY = GetLayout().ValueToY(value18.value);
                                                item3.AddPoint(new Point(columnBounds.CenterX, vY));
                                                if (value18.IsStartOfLine)
                                                {
                                                    item3.AddPointsSeries();
                                                }
                                            }
                                            else if (item3.VisualType == VisualMode.Arrows)
                                            {
                                                // Arrows need a BlackBoxItem; whether its Type
                                                // equals 2 is passed to DrawArrowMarker as the
                                                // boolean argument, at the value's Y and the column
                                                // centre.
                                                Value value19 = item3.GetValue(barIndex);
                                                if (value19.AdditionalObj == null)
                                                {
                                                    continue;
                                                }
                                                BlackBoxItem BlackBox = (BlackBoxItem)value19.AdditionalObj;
                                                DrawingHelpers.DrawArrowMarker(context, columnBounds.CenterX, BlackBox.Type == 2, GetLayout().ValueToY(value19.value), value19.Color);
                                            }
                                            else if (item3.VisualType == VisualMode.Dots)
                                            {
                                                // Dots are drawn only when AdditionalObj is set; the
                                                // dot's position comes from the value, not from that
                                                // object.
                                                Value value20 = item3.GetValue(barIndex);
                                                if (value20.AdditionalObj == null)
                                                {
                                                    continue;
                                                }
                                                DrawingHelpers.DrawColorDot(context, columnBounds.CenterX, GetLayout().ValueToY(value20.value), value20.Color);
                                            }
                                            else if (item3.VisualType == VisualMode.BigTrades)
                                            {
                                                // Big-trade series carry a ClusterData2 per bar. For
                                                // each PriceLevel in it, the span between OpenPrice
                                                // and Price is highlighted, as cluster cells in
                                                // Clusters mode or as a rectangle otherwise, and a
                                                // marker sized by the level's volume is drawn at the
                                                // span's vertical centre.
                                                Value AH3 = item3.GetValue(barIndex);
                                                ClusterData2 BTV = (ClusterData2)AH3.AdditionalObj;

                                                if (BTV == null)
                                                {
                                                    continue;
                                                }
                                                foreach (PriceLevel cRectangle2 in BTV.Values)
                                                {
                                                    // A transparent series colour at this bar skips
                                                    // every level, so nothing is drawn for it.
                                                    if (AH3.Color == Color.Transparent)
                                                    {
                                                        continue;
                                                    }
                                                    // Two brushes blend the series colour toward
                                                    // FadeColor: one by CLusterGradientRate for the
                                                    // highlighted span, one by GradientRate for the
                                                    // marker fill.
                                                    SolidBrush bigTradeColor = (SolidBrush)ColorHelper.GetGradientBrushOpacility(AH3.Color, FadeColor, 100d, AH3.CLusterGradientRate);
                                                    // yH is the top of the Price row and yL the bottom
                                                    // of the OpenPrice row, both shifted one pixel down;
                                                    // a span whose yH lies below offsetPoint.Y is
                                                    // skipped.
                                                    int yH = GetLayout().GetRowY(cRectangle2.Price, true) + 1;
                                                    int yL = GetLayout().GetRowY(cRectangle2.OpenPrice - 1, true) + 1;
                                                    if (yH > GetLayout().offsetPoint.Y)
                                                    {
                                                        continue;
                                                    }
                                                    Point p = new Point(columnBounds.RectX, yH);
                                                    int heightOfRec = yL - p.Y;
                                                    Brush GradientBrushBt = (SolidBrush)ColorHelper.GetGradientBrushOpacility(AH3.Color, FadeColor, 100d, AH3.GradientRate);
                                                    // minHeight is used as the rectangle width for
                                                    // non-cluster charts, candleCount with a floor of 1;
                                                    // the rectangle starts at RectX.
                                                    int minHeight = Parameters.candleCount;
                                                    if (minHeight == 0)
                                                    {
                                                        minHeight = 1;
                                                    }
                                                    if (Parameters.barsType == BarsType.Clusters)
                                                    {
                                                        DrawClusterCells(layoutHolder.Layout, barIndex, (decimal)cRectangle2.OpenPrice, (decimal)cRectangle2.Price, context, BTV.Selection, bigTradeColor, clusterStyle.Visualization);
                                                    }
                                                    else
                                                    {
                                                        FillRectangleIfChanged(context, bigTradeColor, new Rectangle(p, new Size(minHeight, heightOfRec)));
                                                    }
                                                    // Marker size is MaxVolume × Size / MinBigTrade in
                                                    // integer arithmetic, with a MinBigTrade of 0
                                                    // counted as 1, or Size itself with FixedSizes, then
                                                    // clamped to MaxSize and afterwards to MinSize.
                                                    // Example: MaxVolume 300, Size 10, MinBigTrade 100
                                                    // give 30, capped by MaxSize 25 to 25. Because
                                                    // MinSize is applied last, it wins if it exceeds
                                                    // MaxSize.
                                                    int centerYTriangle = (yL + yH) / 2;
                                                    int TotalVolumeForOneBar = BTV.MinBigTrade;
                                                    if (TotalVolumeForOneBar == 0)
                                                    {
                                                        TotalVolumeForOneBar = 1;
                                                    }
                                                    int sizeOfFigure = cRectangle2.MaxVolume * BTV.Size / TotalVolumeForOneBar;
                                                    if (BTV.FixedSizes)
                                                    {
                                                        sizeOfFigure = BTV.Size;
                                                    }
                                                    if (sizeOfFigure > BTV.MaxSize)
                                                    {
                                                        sizeOfFigure = BTV.MaxSize;
                                                    }
                                                    if (sizeOfFigure < BTV.MinSize)
                                                    {
                                                        sizeOfFigure = BTV.MinSize;
                                                    }
                                                    // The marker X is computed from anchorPoint.X, the
                                                    // column number k3 and the spacing candleCount +
                                                    // Parameters.clusterWidth, not from columnBounds.
                                                    // candleCount / 2 is integer division before the
                                                    // conversion to double, so the half-width is already
                                                    // whole before rounding: candleCount 9 adds 1 + 4.
                                                    int MainDataPanelScaleX = GetLayout().anchorPoint.X - (k3 + 1) * (Parameters.candleCount + Parameters.clusterWidth) - Parameters.maxTradeSize + GetLayout().columnOffset;
                                                    int centerX = Convert.ToInt32(Math.Round(Convert.ToDouble(MainDataPanelScaleX + 1 + Parameters.candleCount / 2), 0));
                                                    Point BigTradePoint = new Point(centerX, centerYTriangle);
                                                    Pen BorderPen = new Pen(AH3.Color, 0.5f);
                                                    // Rectangle, Rhombus, Circle and Triangle pick the
                                                    // square, diamond, dot and upward triangle markers;
                                                    // any other ObjectType draws no marker, though the
                                                    // span was already highlighted.
                                                    switch (BTV.VisualType)
                                                    {
                                                        case OBVENO.Indicators.ObjectType.Rectangle:
                                                            DrawingHelpers.DrawSquareMarker(context, sizeOfFigure, BigTradePoint, BorderPen, GradientBrushBt);
                                                            break;
                                                        case OBVENO.Indicators.ObjectType.Rhombus:
                                                            DrawingHelpers.DrawDiamondMarker(context, sizeOfFigure, BigTradePoint, BorderPen, GradientBrushBt);
                                                            break;
                                                        case OBVENO.Indicators.ObjectType.Circle:
                                                            DrawingHelpers.DrawDotMarker(context, sizeOfFigure, BigTradePoint, BorderPen, GradientBrushBt);
                                                            break;
                                                        case OBVENO.Indicators.ObjectType.Triangle:
                                                            DrawingHelpers.DrawTriangleUpMarker(context, sizeOfFigure, BigTradePoint, BorderPen, GradientBrushBt);
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exc3)
                                        {
                                            // A failure in one old series for this column is
                                            // logged and the remaining series and panels still
                                            // run.
                                            LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879445470), exc3);
                                        }
                                    }
                                }
                            }
                        }

                        // Overlay finishing pass: connects the points collected in the column
                        // pass. Typed value series draw a polyline with their colour, width and
                        // dash style, and range series fill their band polygon; both need at least
                        // two points.
                        lock (Data.Panels)
                        {
                            foreach (IPanel item in Data.Panels)
                            {
                                List<Point> BL = null;
                                List<Point> BL1 = null;
                                Color BLKB = Color.Blue;
                                if (item.OverlayOnPrice)
                                {
                                    foreach (KeyValuePair<OBVENO.Indicators.IDataSeries, List<Point>> keyValuePair in item.Points)
                                    {
                                        // The GetType comparison matches only the exact
                                        // ValueDataSeries and RangeDataSeries types; a derived
                                        // series type draws nothing here.
                                        if (keyValuePair.Key.GetType() == typeof(OBVENO.Indicators.ValueDataSeries))
                                        {
                                            OBVENO.Indicators.ValueDataSeries valueDataSeries = keyValuePair.Key as OBVENO.Indicators.ValueDataSeries;
                                            List<Point> Collection = keyValuePair.Value;
                                            if (Collection.Count > 1)
                                            {
                                                Pen Ap = new Pen(ColorHelper.To(valueDataSeries.Color), (float)valueDataSeries.Width);
                                                Ap.DashStyle = OBVENO.Indicators.Extensions.To(valueDataSeries.LineDashStyle);
                                                context.DrawLines(Ap, Collection.ToArray());
                                            }
                                        }
                                        else if (keyValuePair.Key.GetType() == typeof(OBVENO.Indicators.RangeDataSeries))
                                        {
                                            OBVENO.Indicators.RangeDataSeries rangeSeries = keyValuePair.Key as OBVENO.Indicators.RangeDataSeries;
                                            List<Point> All_Points = keyValuePair.Value;
                                            if (All_Points.Count > 1)
                                            {
                                                context.FillPolygon(new SolidBrush(ColorHelper.To(rangeSeries.RangeColor)), All_Points.ToArray());
                                            }
                                        }
                                    }
                                }
                                // Old overlay Line series draw each collected point list holding
                                // more than one point; the pen colour comes from the value at
                                // index 0, not from each bar. Errors are logged per list.
                                foreach (DataSeries item4 in item.OldSeries.Where(x => x.OverlayOnPrice))
                                {
                                    if (item4.VisualType == VisualMode.Line)
                                    {
                                        foreach (List<Point> item5 in item4.Points)
                                        {
                                            try
                                            {
                                                if (item5.Count > 1)
                                                {
                                                    Pen Ap = new Pen(item4.GetValue(0).Color, (float)item4.Width);
                                                    Ap.DashStyle = item4.LineDashStyle;
                                                    context.DrawLines(Ap, item5.ToArray());
                                                }
                                            }
                                            catch (Exception exc4)
                                            {
                                                LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879445462), exc4);
                                            }
                                        }
                                    }

                                    // An Upper series with points supplies the top edge and the
                                    // fill colour, a Lower series the bottom edge; if a panel has
                                    // several, the last of each kind wins.
                                    if (item4.VisualType == VisualMode.Upper && item4.AllPoints.Count > 0)
                                    {
                                        BL = item4.AllPoints;
                                        BLKB = item4.GetValue(0).Color;
                                    }

                                    if (item4.VisualType == VisualMode.Lower && item4.Points.Count > 0)
                                    {
                                        BL1 = item4.AllPoints;
                                    }
                                }

                                // Reversing the lower edge and appending it to the upper one
                                // yields a closed outline, filled in the Upper series' colour.
                                if (BL != null && BL1 != null)
                                {
                                    BL1.Reverse();
                                    BL.AddRange(BL1);
                                    context.FillPolygon(new SolidBrush(BLKB), BL.ToArray());
                                }
                            }
                        }

                        // Bottom panels shown in Clusters mode or with ShowDigits get their
                        // background, a separator two pixels below the panel's top, and a 10 × 10
                        // close box with an X whose left edge is 13 pixels left of lastBoundary -
                        // defaultOffset, stored in CloseRectangle. Anything drawn earlier inside a
                        // panel's rectangle is covered by this fill, while the queued drawings
                        // that follow are not.
                        lock (Data.Panels)
                        {
                            foreach (IPanel panel in Data.Panels)
                            {
                                if (!panel.OverlayOnPrice)
                                {
                                    if (Parameters.barsType == BarsType.Clusters || panel.ShowDigits)
                                    {
                                        if (panel.IsVisibleAtBottomPanels)
                                        {
                                            FillRectangleIfChanged(context, set.BackGroundBrush, panel.Rectangle);
                                            context.DrawLine(axisPen, new Point(0, panel.Point.Y + 2), new Point(GetLayout().lastBoundary - Parameters.defaultOffset, panel.Point.Y + 2));
                                            Rectangle rectangle2 = new Rectangle(GetLayout().lastBoundary - Parameters.defaultOffset - 13, panel.Point.Y + 5, 10, 10);
                                            Pen closeBrush = new Pen(closeButtonColor);
                                            panel.CloseRectangle = rectangle2;
                                            context.DrawRectangle(closeBrush, rectangle2);
                                            context.DrawLine(closeBrush, rectangle2.X, rectangle2.Y, rectangle2.X + rectangle2.Width, rectangle2.Y + rectangle2.Height);
                                            context.DrawLine(closeBrush, rectangle2.X + rectangle2.Width, rectangle2.Y, rectangle2.X, rectangle2.Y + rectangle2.Height);
                                        }
                                    }
                                }
                            }
                        }

                        // Deferred work runs in a fixed order: first the queued actions from the
                        // column pass, in queue order, then the collected shapes.
                        drawQueue.RunAll();
                        foreach (GraphicsDrawer cRectangle3 in volumeRectangles)
                        {
                            cRectangle3.Draw(context);
                        }

                        // Final pass per panel: horizontal level lines, then bottom-panel lines
                        // and bands, then the legend.
                        lock (Data.Panels)
                        {
                            foreach (IPanel item in Data.Panels)
                            {
                                // Each LineSeries is a horizontal level from X 0 to the price
                                // axis, drawn for every panel whether or not it shows digits. Its
                                // Y comes from the raw value; for new-version overlay panels the
                                // value is then divided by minPriceStep × ChartScale so it can be
                                // compared with the stored range. Levels outside CashMinValue ..
                                // CashMaxValue are not drawn.
                                foreach (OBVENO.Indicators.LineSeries ls in item.LineSeries)
                                {
                                    Pen linepen = new Pen(ColorHelper.To(ls.Color), (float)ls.Width);
                                    linepen.DashStyle = OBVENO.Indicators.Extensions.To(ls.LineDashStyle);
                                    double val = (double)ls.Value;
                                    int lineLevelY = GetLayout().ValueToPanelY(val, item);
                                    if (item.OverlayOnPrice && item.IsNewVersion)
                                    {
                                        val /= Parameters.minPriceStep * Parameters.ChartScale;
                                    }
                                    if (val >= item.CashMinValue && val <= item.CashMaxValue)
                                    {
                                        context.DrawLine(linepen, 0, lineLevelY, GetLayout().offsetPoint.X, lineLevelY);
                                        // Non-empty text is drawn in the line's colour, ending 10
                                        // pixels left of the axis and sitting 3 pixels above the
                                        // line.
                                        if (ls.Text != string.Empty)
                                        {
                                            SizeF dsize = context.MeasureString(ls.Text, Parameters.titleFont);
                                            context.DrawString(ls.Text, Parameters.titleFont, new SolidBrush(linepen.Color), GetLayout().offsetPoint.X - dsize.Width - 10f, lineLevelY - dsize.Height - 3f);
                                        }
                                    }
                                }
                                // Everything after this point needs Clusters mode or ShowDigits;
                                // the level lines above are drawn either way.
                                if (Parameters.barsType != BarsType.Clusters && !item.ShowDigits)
                                {
                                    continue;
                                }
                                List<Point> AllPoints = null;
                                List<Point> lindi = null;
                                Color WhiteColor = Color.Blue;
                                // Bottom panels now draw their typed value lines and range bands,
                                // matching the overlay pass but on top of the panel background.
                                if (!item.OverlayOnPrice)
                                {
                                    foreach (KeyValuePair<OBVENO.Indicators.IDataSeries, List<Point>> item2 in item.Points)
                                    {
                                        if (item2.Key.GetType() == typeof(OBVENO.Indicators.ValueDataSeries))
                                        {
                                            OBVENO.Indicators.ValueDataSeries valueDataSeries = item2.Key as OBVENO.Indicators.ValueDataSeries;
                                            List<Point> seriesPoints = item2.Value;
                                            if (seriesPoints.Count > 1)
                                            {
                                                Pen seriesPen = new Pen(ColorHelper.To(valueDataSeries.Color), (float)valueDataSeries.Width);
                                                seriesPen.DashStyle = OBVENO.Indicators.Extensions.To(valueDataSeries.LineDashStyle);
                                                context.DrawLines(seriesPen, seriesPoints.ToArray());
                                            }
                                        }
                                        else if (item2.Key.GetType() == typeof(OBVENO.Indicators.RangeDataSeries))
                                        {
                                            OBVENO.Indicators.RangeDataSeries rangeSeries = item2.Key as OBVENO.Indicators.RangeDataSeries;
                                            List<Point> list_5 = item2.Value;
                                            if (list_5.Count > 1)
                                            {
                                                context.FillPolygon(new SolidBrush(ColorHelper.To(rangeSeries.RangeColor)), list_5.ToArray());
                                            }
                                        }
                                    }
                                }
                                // Old bottom-panel Line, Upper and Lower lists need more than two
                                // points to be drawn, where the overlay pass accepted two.
                                foreach (DataSeries item4 in item.OldSeries.Where(x => !x.OverlayOnPrice))
                                {
                                    if (item4.VisualType == VisualMode.Line || item4.VisualType == VisualMode.Upper || item4.VisualType == VisualMode.Lower)
                                    {
                                        foreach (List<Point> item6 in item4.Points)
                                        {
                                            if (item6.Count > 2)
                                            {
                                                Pen linePen = new Pen(item4.GetValue(0).Color, (float)item4.Width);
                                                linePen.DashStyle = item4.LineDashStyle;
                                                context.DrawLines(linePen, item6.ToArray());
                                            }
                                        }
                                    }
                                    if (item4.VisualType == VisualMode.Upper && item4.Points.Count > 2)
                                    {
                                        AllPoints = item4.AllPoints;
                                        WhiteColor = item4.GetValue(0).Color;
                                    }
                                    if (item4.VisualType == VisualMode.Lower && item4.Points.Count > 2)
                                    {
                                        lindi = item4.AllPoints;
                                    }
                                }
                                // The bottom-panel band is filled with GetGradientBrushOpacility
                                // built from FadeColor and the Upper series' colour, rate 1 and
                                // opacity argument 30.
                                if (AllPoints != null && lindi != null)
                                {
                                    lindi.Reverse();
                                    AllPoints.AddRange(lindi);
                                    context.FillPolygon((SolidBrush)ColorHelper.GetGradientBrushOpacility(FadeColor, WhiteColor, 1d, 30), AllPoints.ToArray());
                                }
                                // The legend comes last, right-aligned in a 15-pixel strip at the
                                // panel's ChartPoint and as wide as the panel, over everything
                                // drawn in it.
                                if (item.ShowLegend)
                                {
                                    Rectangle rectangle3 = new Rectangle(item.ChartPoint, new Size(item.Rectangle.Width, 15));
                                    context.DrawString(item.Legend, Parameters.labelFont, legendBrush, rectangle3, RightFormat);
                                }
                            }
                        }
                    }
                    catch (Exception exc5)
                    {
                        // Logs a failure from any panel pass; the panel passes after the failing
                        // point are skipped.
                        LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879445489), exc5);
                    }
                }
                catch (Exception exc6)
                {
                    // Logs failures from the price labels, grid, maxima or candle setup that
                    // escaped the inner catches; the panel passes are then skipped.
                    LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879444489), exc6);
                }
            }
            catch (Exception exc7)
            {
                // Outermost catch, for failures before the grid block such as measuring the last
                // price or building colours and brushes.
                LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879444481), exc7);
            }
        }
    }
}
