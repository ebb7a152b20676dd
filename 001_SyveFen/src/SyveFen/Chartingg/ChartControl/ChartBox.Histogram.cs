/*
 * Draws a horizontal price profile for one chosen candle along the left edge of the cluster area.
 * DrawHistogram first picks the candle from HistogramInterval and ChartScale. It reads that
 * candle's level maxima to scale bar widths into a band one fifth of the area width, then walks
 * every price row and draws according to TypeHistogram. When rows are too thin it collects outline
 * points and fills one polygon after the loop. Value-area bands, cumulative bid/ask totals and the
 * hover label built during the loop are drawn last, and any exception is logged at debug level,
 * ending that pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using OBVENO.Common.Logging;
using OBVENO.Types;

namespace SyveFen.Chartingg.ChartControl
{
    public partial class ChartBox : PictureBox, INotifyPropertyChanged
    {
        /// <summary>
        /// Paints onto the given Graphics and returns early for spread instruments or when
        /// ShowHistogram is false. Besides drawing, the only field it writes is StringLeftFormat,
        /// in the delta digital case.
        /// </summary>
        private void DrawHistogram(Graphics e)
        {
            // Both locals are declared outside the try block. i ends up holding the candle being
            // profiled, and id gathers the hover text that is drawn at the very end.
            Candle i = default;
            string id = default;

            try
            {
                if (IsSpread)
                {
                    return;
                }

                if (ShowHistogram)
                {
                    id = string.Empty;
                    // Current day is the fallback. For example, CurrentDay at ChartScale 1 has no
                    // branch of its own below, so it keeps Instrument.CurrDay.
                    i = Instrument.CurrDay;
                    // Custom takes priority over every ChartScale, using the customCandle field.
                    if (HistogramInterval == AllPriceInterval.Custom)
                    {
                        i = customCandle;
                    }
                    else if (ChartScale == 1)
                    {
                        // At ChartScale 1 the candles come straight from Instrument.
                        // HistogramInterval holds one value, so at most one of these independent
                        // ifs matches.
                        if (HistogramInterval == AllPriceInterval.Contract)
                        {
                            i = Instrument.Contract;
                        }

                        if (HistogramInterval == AllPriceInterval.CurrentWeek)
                        {
                            i = Instrument.CurrWeek;
                        }

                        if (HistogramInterval == AllPriceInterval.CurrentMonth)
                        {
                            i = Instrument.CurrMonth;
                        }

                        if (HistogramInterval == AllPriceInterval.LastDay)
                        {
                            i = Instrument.LastDay;
                        }

                        if (HistogramInterval == AllPriceInterval.LastWeek)
                        {
                            i = Instrument.LastWeek;
                        }

                        if (HistogramInterval == AllPriceInterval.LastMonth)
                        {
                            i = Instrument.LastMonth;
                        }
                    }
                    else
                    {
                        // At any other scale the per-interval candle fields of this control are
                        // used instead, and here CurrentDay has its own branch.
                        if (HistogramInterval == AllPriceInterval.Contract)
                        {
                            i = contractCandle;
                        }

                        if (HistogramInterval == AllPriceInterval.CurrentDay)
                        {
                            i = currentDayCandle;
                        }

                        if (HistogramInterval == AllPriceInterval.CurrentWeek)
                        {
                            i = currentWeekCandle;
                        }

                        if (HistogramInterval == AllPriceInterval.CurrentMonth)
                        {
                            i = currentMonthCandle;
                        }

                        if (HistogramInterval == AllPriceInterval.LastDay)
                        {
                            i = lastDayCandle;
                        }

                        if (HistogramInterval == AllPriceInterval.LastWeek)
                        {
                            i = lastWeekCandle;
                        }

                        if (HistogramInterval == AllPriceInterval.LastMonth)
                        {
                            i = lastMonthCandle;
                        }
                    }

                    // The histogram band is 20% of the area width, truncated. For example, a width
                    // of 800 gives 160 px, and bars are later scaled to histWidth - 1 = 159 px.
                    int histWidth = (int)(ОбластьОтрисовкиКластеров.Width * 0.2);
                    int maxvol = i.MaxVolLevel.Vol;
                    int maxbid = i.MaxBidLevel.Bid;
                    int maxask = i.MaxAskLevel.Ask;
                    // Negative and positive delta maxima are kept apart, with the negative one
                    // made positive by Math.Abs, so each side can shade against its own extreme.
                    int maxdelta1 = Math.Abs(i.MaxNegativeDeltaLevel.Delta);
                    int maxdelta2 = i.MaxPositiveDeltaLevel.Delta;
                    int maxtick = i.MaxTickLevel.Ticks;
                    int maxaskIceberg = i.MaxAskIcebergLevel.AskIcebergs;
                    int maxbidIceberg = i.MaxBidIcebergLevel.BidIcebergs;
                    // maxvol becomes the divisor for the selected mode. Volume and BidAsk keep the
                    // volume maximum, and Delta takes the positive maximum here, but delta bar
                    // widths use maxdelta computed in the loop.
                    if (TypeHistogram == ClusterType.Ask)
                    {
                        maxvol = maxask;
                    }

                    if (TypeHistogram == ClusterType.Bid)
                    {
                        maxvol = maxbid;
                    }

                    if (TypeHistogram == ClusterType.Tick)
                    {
                        maxvol = maxtick;
                    }

                    if (TypeHistogram == ClusterType.Delta)
                    {
                        maxvol = maxdelta2;
                    }

                    var color = ColorHelper.ColorConverter(Settings.HistogramColor);
                    // valueArea is read as two prices, its elements 0 and 1, by the value-area
                    // drawing after the loop.
                    int[] valueArea = i.GetValueArea();
                    bool minzoomy = false;
                    // cy is the pixel height of one price step minus one pixel for a gap between
                    // rows. Below 1 it is clamped to 1 and thin-row mode is switched on.
                    int cy = Math.Abs(GetYByPrice(НижняяЦена + 1, true, false) - GetYByPrice(НижняяЦена, true, false)) - 1;
                    if (cy < 1)
                    {
                        cy = 1;
                        minzoomy = true;
                    }

                    // Rows of 3 px or less also count as thin. In that mode Volume, Tick and
                    // BidAsk rows add outline points instead of rectangles, and cy keeps its
                    // clamped value for the whole loop.
                    if (cy <= 3)
                    {
                        minzoomy = true;
                    }

                    // Numbers are written inside bars only when a row is taller than 8 px.
                    bool InTime = cy > 8;
                    // The font is fitted to the row height so labels stay inside their row.
                    var txtZoom = SettingsStorage.FitFont(TxtFont, cy, e);
                    SolidBrush whiteBrush = new SolidBrush(ColorHelper.ColorConverter(Settings.HistogramTextColor));
                    // noFillPoints traces the bar ends for the main polygon in thin-row mode.
                    // noFillPointsVol traces the bid part in BidAsk mode.
                    var noFillPoints = new List<Point>();
                    var noFillPointsVol = new List<Point>();
                    // brush2 starts as a plain gradient, is replaced inside the loop, and whatever
                    // it holds at the end fills the thin-mode polygon unless BidAsk sets it again.
                    Brush brush2 = ColorHelper.GetGradientBrush(color, _backGround, 70d);
                    // The loop runs over _количествоЦен + 1 rows, starting at TruthНижняяЦена.
                    // Prices with no entry in AllPrices draw nothing.
                    for (int j = 0; j <= _количествоЦен; j++)
                    {
                        int k = j;
                        int price = TruthНижняяЦена + k;
                        // The +1 leaves a one-pixel gap above each bar. lastY and nextY are the
                        // row's edges, used as the polygon's vertical step points.
                        int histY = GetYByPrice(price, true) + 1;
                        int lastY = histY - 1;
                        int nextY = GetYByPrice(price + 1, true);
                        if (!minzoomy)
                        {
                            // In normal mode cy is recomputed per row from the distance to the
                            // price below, so rows follow whatever spacing GetYByPrice produces.
                            cy = Math.Abs(GetYByPrice(price, true) - GetYByPrice(price - 1, true)) - 1;
                            if (cy < 1)
                            {
                                cy = 1;
                            }
                        }

                        // A null level means the candle has nothing at this price, and the row is
                        // left blank.
                        var p = i[price];
                        if (p != null)
                        {
                            // pr is the row's share of the maximum as a percent, used for gradient
                            // strength. For example, Vol 50 with maxvol 200 gives 25.
                            double pr = p.Vol * 100d / maxvol;
                            if (TypeHistogram == ClusterType.Volume || TypeHistogram == ClusterType.BidAsk)
                            {
                                // Integer arithmetic truncates the width. Vol 50, histWidth 160
                                // and maxvol 200 give 50*159/200 = 39 px, from 39.75.
                                int fWidth = Convert.ToInt32(p.Vol * (histWidth - 1) / maxvol);
                                // Hover text is built only for the row under the mouse, only when
                                // the volume is non-zero, and only while the mouse is over the
                                // control. The BidAsk variant replaces it with bid and ask
                                // figures.
                                if (price == ТекущаяЦенаНаКоторуюНаведенаМышь && p.Vol != 0)
                                {
                                    if (!IsMouseLeave)
                                    {
                                        int vol = p.Vol;
                                        id = vol.ToString(CultureInfo.InvariantCulture) + StringTable.aba(-1745238242);
                                        if (TypeHistogram == ClusterType.BidAsk)
                                        {
                                            id = StringTable.aba(-1745238254) + p.Bid.ToString(CultureInfo.InvariantCulture) + StringTable.aba(-1745238233) + p.Ask.ToString(CultureInfo.InvariantCulture);
                                        }
                                    }
                                }

                                if (!minzoomy)
                                {
                                    if (maxvol == p.Vol)
                                    {
                                        brush2 = new SolidBrush(color);
                                    }

                                    // The bar uses a gradient scaled by pr. In BidAsk mode it is
                                    // ask-coloured and spans total volume, and the bid part is
                                    // painted over it in the BidAsk block further down.
                                    brush2 = ColorHelper.GetGradientBrushOpacility(TypeHistogram == ClusterType.BidAsk ? askColor : color, _backGround, pr, 100, UseOpacility);
                                    Rectangle r = new Rectangle(new Point(_histLeftX, histY), new Size(fWidth, cy));
                                    e.FillRectangle(brush2, r);
                                    // Only Volume mode labels here. BidAsk writes its volume label
                                    // in its own block.
                                    if (TypeHistogram == ClusterType.Volume && InTime)
                                    {
                                        var text = new Rectangle(r.Location, new Size(100, cy));
                                        int vol = p.Vol;
                                        e.DrawString(vol.ToString(CultureInfo.InvariantCulture), txtZoom, whiteBrush, text, StringLeftFormat);
                                    }
                                }
                                else
                                {
                                    // Thin mode adds two points per row at the bar's end, top and
                                    // bottom, forming a stepped outline. When both edges map to
                                    // the same Y only one point is added.
                                    noFillPoints.Add(new Point(_histLeftX + fWidth, lastY));
                                    if (lastY != nextY)
                                    {
                                        noFillPoints.Add(new Point(_histLeftX + fWidth, nextY));
                                    }
                                }
                            }

                            if (TypeHistogram == ClusterType.Tick)
                            {
                                // Tick mode works like volume but scales by maxtick, and the row
                                // that reaches maxtick gets a solid brush instead of a gradient.
                                pr = p.Ticks * 100d / maxtick;
                                if (price == ТекущаяЦенаНаКоторуюНаведенаМышь && p.Ticks != 0)
                                {
                                    id = p.Ticks.ToString(CultureInfo.InvariantCulture) + StringTable.aba(-1745238213);
                                }

                                int fWidth2 = Convert.ToInt32(p.Ticks * (histWidth - 1) / maxtick);
                                if (!minzoomy)
                                {
                                    Brush b3 = ColorHelper.GetGradientBrushOpacility(color, _backGround, pr, 100, UseOpacility);
                                    if (maxtick == p.Ticks)
                                    {
                                        b3 = new SolidBrush(color);
                                    }

                                    Rectangle r1 = new Rectangle(new Point(_histLeftX, histY), new Size(fWidth2, cy));
                                    e.FillRectangle(b3, r1);
                                    if (InTime)
                                    {
                                        var text = new Rectangle(r1.Location, new Size(100, cy));
                                        int ticks = p.Ticks;
                                        e.DrawString(ticks.ToString(CultureInfo.InvariantCulture), txtZoom, whiteBrush, text, StringLeftFormat);
                                    }
                                }
                                else
                                {
                                    noFillPoints.Add(new Point(fWidth2 + _histLeftX, lastY));
                                    if (lastY != nextY)
                                    {
                                        noFillPoints.Add(new Point(fWidth2 + _histLeftX, nextY));
                                    }
                                }
                            }

                            // Delta rows are shaded against their own side's maximum but sized
                            // against the larger of the two. For example, Delta -30 with maxdelta1
                            // 60 and maxdelta2 120 gives shading 50 and width 30*159/120 = 39 px.
                            if (TypeHistogram == ClusterType.Delta)
                            {
                                int i2 = p.Delta;
                                double num = 0.0;
                                int maxdelta = Math.Max(maxdelta1, maxdelta2);
                                if (price == ТекущаяЦенаНаКоторуюНаведенаМышь)
                                {
                                    string text4 = StringTable.aba(-1745238835);
                                    int delta = p.Delta;
                                    id = text4 + delta.ToString(CultureInfo.InvariantCulture);
                                }

                                if (i2 < 0 && maxdelta1 != 0)
                                {
                                    num = -p.Delta * 100d / maxdelta1;
                                    brush2 = ColorHelper.GetGradientBrushOpacility(bidColor, _backGround, num, 100, UseOpacility);
                                    if (ShowingDigital)
                                    {
                                        brush2 = ColorHelper.GetGradientBrushOpacility(bidColor, _backGround, 30, 100, UseOpacility);
                                    }

                                    // num is reused here: it held the shading percent and now
                                    // holds the bar width in pixels.
                                    num = Convert.ToInt32(-p.Delta * (histWidth - 1) / maxdelta);
                                }

                                if (i2 > 0 && maxdelta2 != 0)
                                {
                                    num = p.Delta * 100d / maxdelta2;
                                    brush2 = ColorHelper.GetGradientBrushOpacility(askColor, _backGround, num, 100, UseOpacility);
                                    if (ShowingDigital)
                                    {
                                        brush2 = ColorHelper.GetGradientBrushOpacility(askColor, _backGround, 30, 100, UseOpacility);
                                    }

                                    num = Convert.ToInt32(p.Delta * (histWidth - 1) / maxdelta);
                                }

                                Rectangle rectangle = new Rectangle(new Point(_histLeftX, histY), new Size((int)num, cy));
                                // In digital mode each row becomes a fixed 50 px cell with a light
                                // fixed shade. The StringLeftFormat field is replaced with
                                // centerFormat, which changes every later DrawString in this
                                // control that passes StringLeftFormat.
                                if (ShowingDigital)
                                {
                                    rectangle = new Rectangle(new Point(_histLeftX, histY), new Size(50, cy));
                                    StringLeftFormat = centerFormat;
                                }

                                // A zero delta gets no fill, but its label is still written when
                                // rows are tall enough.
                                if (i2 != 0)
                                {
                                    e.FillRectangle(brush2, rectangle);
                                }

                                if (InTime)
                                {
                                    var text = new Rectangle(rectangle.Location, new Size(100, cy));
                                    int delta = p.Delta;
                                    e.DrawString(delta.ToString(CultureInfo.InvariantCulture), txtZoom, whiteBrush, text, StringLeftFormat);
                                }
                            }

                            if (TypeHistogram == ClusterType.BidAsk)
                            {
                                // The bid portion is scaled by the volume maximum and drawn over
                                // the ask-coloured full bar. For example, Bid 20 with maxvol 200
                                // gives 20*159/200 = 15 px over a 39 px bar for Vol 50, with
                                // shading still taken from the volume percent pr.
                                int mess = Convert.ToInt32(p.Bid * (histWidth - 1) / maxvol);
                                if (!minzoomy)
                                {
                                    Brush b7 = ColorHelper.GetGradientBrushOpacility(bidColor, _backGround, pr, 100, UseOpacility);
                                    Rectangle r3 = new Rectangle(new Point(_histLeftX, histY), new Size(mess, cy));
                                    e.FillRectangle(b7, r3);
                                    if (InTime)
                                    {
                                        var text = new Rectangle(r3.Location, new Size(100, cy));
                                        int vol = p.Vol;
                                        e.DrawString(vol.ToString(CultureInfo.InvariantCulture), txtZoom, whiteBrush, text, StringLeftFormat);
                                    }
                                }
                                else
                                {
                                    // In thin mode the bid ends go to their own point list, which
                                    // becomes a second polygon after the loop.
                                    noFillPointsVol.Add(new Point(mess + _histLeftX, lastY));
                                    if (lastY != nextY)
                                    {
                                        noFillPointsVol.Add(new Point(mess + _histLeftX, nextY));
                                    }
                                }
                            }

                            if (TypeHistogram == ClusterType.BidAskIceberg)
                            {
                                // The band is split where the candle's maximum bid sits relative
                                // to maxbid + maxask. Bid iceberg bars grow leftward from the
                                // split and ask bars rightward. With maxbid 100, maxask 300 and
                                // histWidth 160: 100*159/400 = 39, so the split is 40 px in, and
                                // 120 px remain for the ask side.
                                int bidIceWidth = _histLeftX + 1 + Convert.ToInt32(maxbid * (histWidth - 1) / (maxask + maxbid));
                                int bidIceWidthText = bidIceWidth - _histLeftX;
                                int fWidth3 = histWidth - bidIceWidthText;
                                double icebergLevelAskPrc = 0.0;
                                double icebergLevelBidPrc = 0.0;
                                int icebergBidWidth = 0;
                                int icebergAskWidth = 0;
                                // Both iceberg sides share one scale, the larger iceberg maximum.
                                // If it is zero, the widths stay 0 and no totals bar is drawn.
                                int num2 = Math.Max(maxaskIceberg, maxbidIceberg);
                                if (num2 != 0)
                                {
                                    icebergLevelAskPrc = p.AskIcebergs * 100d / num2;
                                    icebergAskWidth = Convert.ToInt32(p.AskIcebergs * (fWidth3 - 1) / num2);
                                    icebergLevelBidPrc = p.BidIcebergs * 100d / num2;
                                    icebergBidWidth = Convert.ToInt32(p.BidIcebergs * (bidIceWidthText - 1) / num2);
                                    if (i.TotalAskIcebergs + i.TotalBidIcebergs != 0)
                                    {
                                        // The totals strip at the bottom of the area is sized by
                                        // the bid share of all icebergs plus one pixel. It sits
                                        // inside the row loop, so it is redrawn for every row that
                                        // has a level.
                                        var num3 = 1 + Convert.ToInt32(i.TotalBidIcebergs * (histWidth - 1) / (i.TotalAskIcebergs + i.TotalBidIcebergs));
                                        var totalNegativeBidPx = num3;
                                        var num4 = histWidth - num3;
                                        var num5 = ОбластьОтрисовкиКластеров.Y + ОбластьОтрисовкиКластеров.Height - 12;
                                        var r = new Rectangle(new Point(_histLeftX, num5), new Size(totalNegativeBidPx, 14));
                                        e.FillRectangle(ColorHelper.GetGradientBrushOpacility(askColor, _backGround, 30, 100, true), r);
                                        var r2 = new Rectangle(new Point(_histLeftX + totalNegativeBidPx, num5), new Size(num4, 14));
                                        e.FillRectangle(ColorHelper.GetGradientBrushOpacility(bidColor, _backGround, 30, 100, true), r2);
                                        int totalBidIcebergs = i.TotalBidIcebergs;
                                        e.DrawString(totalBidIcebergs.ToString(CultureInfo.InvariantCulture), TxtFont, new SolidBrush(bidColor), r, StringRightFormat);
                                        int totalAskIcebergs = i.TotalAskIcebergs;
                                        e.DrawString(totalAskIcebergs.ToString(CultureInfo.InvariantCulture), TxtFont, new SolidBrush(askColor), r2, StringLeftFormat);
                                    }
                                }

                                // Shading never drops below 50%, so small iceberg counts stay
                                // visible.
                                if (icebergLevelAskPrc < 50d)
                                {
                                    icebergLevelAskPrc = 50d;
                                }

                                if (icebergLevelBidPrc < 50d)
                                {
                                    icebergLevelBidPrc = 50d;
                                }

                                var brush = ColorHelper.GetGradientBrushOpacility(bidColor, _backGround, icebergLevelBidPrc, 100, UseOpacility);
                                Brush brush3 = ColorHelper.GetGradientBrushOpacility(askColor, _backGround, icebergLevelAskPrc, 100, UseOpacility);
                                if (TypeHistogram == ClusterType.BidAskIceberg && price == ТекущаяЦенаНаКоторуюНаведенаМышь && (p.BidIcebergs != 0 || p.AskIcebergs != 0))
                                {
                                    id = p.BidIcebergs.ToString(CultureInfo.InvariantCulture) + StringTable.aba(-1745238848) + p.AskIcebergs.ToString(CultureInfo.InvariantCulture) + StringTable.aba(-1745238801);
                                }

                                Rectangle r4 = new Rectangle(new Point(bidIceWidth - icebergBidWidth, histY), new Size(icebergBidWidth, cy));
                                Rectangle r5 = new Rectangle(new Point(bidIceWidth, histY), new Size(icebergAskWidth, cy));
                                if (ShowingDigital)
                                {
                                    r4 = new Rectangle(new Point(_histLeftX, histY), new Size(50, cy));
                                    r5 = new Rectangle(new Point(_histLeftX + 50, histY), new Size(50, cy));
                                    brush3 = ColorHelper.GetGradientBrushOpacility(bidColor, _backGround, 30, 100, UseOpacility);
                                    brush = ColorHelper.GetGradientBrushOpacility(askColor, _backGround, 30, 100, UseOpacility);
                                }

                                // The condition holds throughout this block, so the brushes are
                                // always swapped. In normal mode r4 gets the ask-coloured brush
                                // and r5 the bid-coloured one. In digital mode the earlier
                                // reassignment is undone, so r4 is bid-coloured and r5
                                // ask-coloured.
                                if (TypeHistogram == ClusterType.BidAskIceberg)
                                {
                                    var brush4 = brush;
                                    brush = brush3;
                                    brush3 = brush4;
                                }

                                // Whether to fill depends on the level's plain Bid and Ask, not on
                                // its iceberg counts.
                                if (p.Bid != 0)
                                {
                                    e.FillRectangle(brush, r4);
                                }

                                if (p.Ask != 0)
                                {
                                    e.FillRectangle(brush3, r5);
                                }
                            }
                        }
                    }

                    if (minzoomy && noFillPoints.Count != 0)
                    {
                        // The outline is closed with points on the band's left edge at the first
                        // and last Y, so the polygon is bounded by the histogram baseline.
                        noFillPoints.Insert(0, new Point(_histLeftX, noFillPoints[0].Y));
                        noFillPoints.Add(new Point(_histLeftX, noFillPoints[noFillPoints.Count - 1].Y));
                        var c = color;
                        if (TypeHistogram == ClusterType.BidAsk)
                        {
                            c = askColor;
                            // In BidAsk mode the main polygon is ask-coloured with a zero-strength
                            // gradient, and the bid polygon below is filled over it without an
                            // outline.
                            brush2 = ColorHelper.GetGradientBrushOpacility(askColor, _backGround, 0, 100, UseOpacility);
                        }

                        e.FillPolygon(brush2, noFillPoints.ToArray());
                        e.DrawPolygon(new Pen(new SolidBrush(c)), noFillPoints.ToArray());
                        if (noFillPointsVol.Count != 0)
                        {
                            Brush brush5 = ColorHelper.GetGradientBrushOpacility(bidColor, _backGround, 0, 100, UseOpacility);
                            noFillPointsVol.Insert(0, new Point(_histLeftX, noFillPointsVol[0].Y));
                            noFillPointsVol.Add(new Point(_histLeftX, noFillPointsVol[noFillPointsVol.Count - 1].Y));
                            e.FillPolygon(brush5, noFillPointsVol.ToArray());
                        }
                    }

                    // The value area is drawn only when both bounds are non-zero and ShowValueArea
                    // is on. Each bound gets a one-row band plus a text label.
                    if (valueArea[0] != 0 && valueArea[1] != 0 && ShowValueArea)
                    {
                        var vaColor = Settings.ValueAreaColor;
                        // A fully opaque colour is given alpha 100 so the bars show through. Any
                        // other alpha is kept as set.
                        if (vaColor.A == 255)
                        {
                            vaColor.A = 100;
                        }

                        var vacolor = ColorHelper.ColorConverter(vaColor);
                        int y = GetYByPrice(valueArea[0], true);
                        // The band spans from the histogram's left edge to the area width, or just
                        // the histogram width when ExtendValueArea is off.
                        var vaWidth = ОбластьОтрисовкиКластеров.Width - _histLeftX;
                        if (!Settings.ExtendValueArea)
                        {
                            vaWidth = histWidth;
                        }

                        var rect = new Rectangle(new Point(_histLeftX, y + 1), new Size(vaWidth, cy));
                        // A band is skipped if it would end below the area height. Its height is
                        // the last cy computed in the loop.
                        if (rect.Y + rect.Height <= ОбластьОтрисовкиКластеров.Height)
                        {
                            e.FillRectangle(new SolidBrush(vacolor), rect);
                            e.DrawString(StringTable.aba(-1745238793), TxtFont, new SolidBrush(vacolor), _histLeftX + histWidth - 28, y - ВысотаТекстаНаОси);
                        }

                        y = GetYByPrice(valueArea[1], true);
                        rect = new Rectangle(new Point(_histLeftX, y + 1), new Size(vaWidth, cy));
                        if (rect.Y + rect.Height <= ОбластьОтрисовкиКластеров.Height)
                        {
                            e.FillRectangle(new SolidBrush(vacolor), rect);
                            e.DrawString(StringTable.aba(-1745238899), TxtFont, new SolidBrush(vacolor), _histLeftX + histWidth - 28, y - ВысотаТекстаНаОси);
                        }
                    }

                    // The cumulative strip splits the band by bid share, rounded, plus one pixel.
                    // Bid 300 and Ask 100 with histWidth 160 give 1 + 119 = 120 px of bid and 40
                    // px of ask. Iceberg mode is excluded because it draws its own totals strip.
                    if (Settings.ShowCumulativeValues && i.Bid + i.Ask != 0 && TypeHistogram != ClusterType.BidAskIceberg)
                    {
                        var totalBidPx = 1 + Convert.ToInt32(i.Bid / (double)(i.Bid + i.Ask) * (histWidth - 1));
                        var totalBidPx2 = totalBidPx;
                        var totalAskPx = histWidth - totalBidPx;
                        var yCumulative = ОбластьОтрисовкиКластеров.Y + ОбластьОтрисовкиКластеров.Height - 12;
                        var rect = new Rectangle(new Point(_histLeftX, yCumulative), new Size(totalBidPx2, 14));
                        e.FillRectangle(ColorHelper.GetGradientBrushOpacility(bidColor, _backGround, 30, 100, true), rect);
                        var rect2 = new Rectangle(new Point(_histLeftX + totalBidPx2, yCumulative), new Size(totalAskPx, 14));
                        e.FillRectangle(ColorHelper.GetGradientBrushOpacility(askColor, _backGround, 30, 100, true), rect2);
                        int bid = i.Bid;
                        e.DrawString(bid.ToString(CultureInfo.InvariantCulture), TxtFont, new SolidBrush(bidColor), rect, StringRightFormat);
                        int ask = i.Ask;
                        e.DrawString(ask.ToString(CultureInfo.InvariantCulture), TxtFont, new SolidBrush(askColor), rect2, StringLeftFormat);
                        // A 100 px box after the ask segment shows Ask - Bid. It is ask-coloured
                        // when positive and bid-coloured otherwise, zero included, with text in
                        // the control's back colour.
                        var rect3 = new Rectangle(new Point(rect2.X + rect2.Width, yCumulative), new Size(100, 14));
                        int num7 = i.Ask - i.Bid;
                        e.FillRectangle(num7 > 0 ? new SolidBrush(askColor) : new SolidBrush(bidColor), rect3);
                        e.DrawString(StringTable.aba(-1745238835) + num7.ToString(CultureInfo.InvariantCulture), TxtFont, new SolidBrush(BackColor), rect3);
                    }

                    // The hover label goes to the right of the histogram at the mouse height, or
                    // snapped to the hovered price row when PriceBorder is set. It is not drawn in
                    // footprint mode or after the mouse has left.
                    if (LastMousePosition.Y < ОбластьОтрисовкиКластеров.Height && ShowTxtMouse && PaintingMode != PaintingMode.FootprintMode && !IsMouseLeave)
                    {
                        int y2 = LastMousePosition.Y - ВысотаТекстаНаОси;
                        if (Settings.PriceBorder && ТекущаяЦенаНаКоторуюНаведенаМышь > НижняяЦена)
                        {
                            y2 = GetYByPrice(ТекущаяЦенаНаКоторуюНаведенаМышь, true) - ВысотаТекстаНаОси;
                        }

                        var rect = new Rectangle(new Point(_histLeftX + histWidth, y2), new Size(250, ВысотаТекстаНаОси));
                        var txtBrush = new SolidBrush(ColorHelper.ColorConverter(Settings.TextHistogramColor));
                        // id is empty when the hovered row had no level or no matching non-zero
                        // value.
                        e.DrawString(id, TxtFont, txtBrush, rect, StringLeftFormat);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and whatever had not been drawn yet in this pass is
                // skipped.
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }
    }
}
