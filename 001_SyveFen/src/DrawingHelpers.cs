/*
 * Static GDI+ extension helpers that draw chart markers, value labels, trend lines, a history
 * selection band and trading objects onto a Graphics surface. Label drawing reuses the three
 * shared StringFormat instances, so numbers sit right against a middle gap. Trend line and history
 * band drawing turn bar positions and prices into pixels through ChartLayout. They read the price
 * step, origin and label font from TimeAndSalesSettings. The last two drawing methods catch any
 * exception and log it, so a failed draw does not reach the paint caller.
 */
using SyveFen.Properties;
using System;
using System.Globalization;
using System.Linq;
using System.Drawing;
using OBVENO.Types;
using SyveFen;
using SyveFen.DrawingObjects;

/// <summary>
/// Class with some drawing tools
/// </summary>
public static class DrawingHelpers
{
    /// <summary>
    /// Left-aligned, vertically centered format that trims overflow with an ellipsis; unlike the
    /// two below, it sets no NoWrap flag, so text may wrap.
    /// </summary>
    public static StringFormat EllipsisStringFormat = new StringFormat
    {
        Alignment = StringAlignment.Near,
        LineAlignment = StringAlignment.Center,
        Trimming = StringTrimming.EllipsisCharacter
    };

    /// <summary>
    /// Near-aligned single-line format; the side-label methods use it for the second value, so that
    /// text starts right after the middle gap.
    /// </summary>
    public static StringFormat NoWrapLeftStringFormat = new StringFormat
    {
        Alignment = StringAlignment.Near,
        LineAlignment = StringAlignment.Center,
        Trimming = StringTrimming.EllipsisCharacter,
        FormatFlags = StringFormatFlags.NoWrap
    };

    /// <summary>
    /// Far-aligned single-line format; the side-label methods use it for the first value, so that
    /// text ends right at the middle gap.
    /// </summary>
    public static StringFormat NoWrapRightStringFormat = new StringFormat
    {
        Alignment = StringAlignment.Far,
        LineAlignment = StringAlignment.Center,
        Trimming = StringTrimming.EllipsisCharacter,
        FormatFlags = StringFormatFlags.NoWrap
    };

    /// <summary>
    /// size is a half-extent around point: for size 3 at (10,10) the box starts at (7,7) with side
    /// 6. The fill is painted after the outline and lies on top of it.
    /// </summary>
    public static void DrawDotMarker(this Graphics current, int size, Point point, Pen pen, Brush brush)
    {
        var ell = new Rectangle(new Point(point.X - size, point.Y - size), new Size(2 * size, 2 * size));

        current.DrawEllipse(pen, ell);
        current.FillEllipse(brush, ell);
    }

    public static void DrawTriangleUpMarker(this Graphics current, int size, Point point, Pen pen, Brush brush)
    {
        // The base corners come from a point on a circle of radius size at 30 degrees. For size
        // 10, w = 9 and h = 5, so the apex is 10 above point and the base 5 below it.
        const double ang = 0.5235833333333334; // 30 grad

        // w = size * cos(a)
        // h = size * sin(a)
        int w = Convert.ToInt32(size * Math.Cos(ang));
        int h = Math.Abs(Convert.ToInt32(size * Math.Sin(ang)));

        var tri = new[]
        {
            new Point(point.X    , point.Y - size),
            new Point(point.X - w, point.Y + h   ),
            new Point(point.X + w, point.Y + h   ),
        };

        current.DrawPolygon(pen, tri);
        current.FillPolygon(brush, tri);
    }

    /// <summary>
    /// Vertices lie at distance size straight up, left, down and right of point, so the diamond
    /// fits the same 2*size box as the dot and square markers.
    /// </summary>
    public static void DrawDiamondMarker(this Graphics current, int size, Point point, Pen pen, Brush brush)
    {
        var tri = new Point[]
            {
            new Point(point.X            , point.Y - size),
            new Point(point.X     - size, point.Y       ),
            new Point(point.X            , point.Y + size),
            new Point(point.X     + size, point.Y       )
        };

        current.DrawPolygon(pen, tri);
        current.FillPolygon(brush, tri);
    }

    /// <summary>
    /// Uses the same box as DrawDotMarker, so the square and dot markers of one size line up.
    /// </summary>
    public static void DrawSquareMarker(this Graphics current, int size, Point point, Pen pen, Brush brush)
    {
        var ell = new Rectangle(new Point(point.X - size, point.Y - size), new Size(2 * size, 2 * size));

        current.DrawRectangle(pen, ell);
        current.FillRectangle(brush, ell);
    }

    /// <summary>
    /// Builds a seven-point arrow whose tip is (x, y): a head 10 wide and 5 deep, and a shaft 4
    /// wide and 10 long. Not inverted, x=100 and y=50 give (100,50), (105,45), (102,45), (102,35),
    /// (98,35), (98,45), (95,45), with the body above the tip. invert mirrors it below.
    /// </summary>
    public static void DrawArrowMarker(this Graphics current, int x, bool invert, int y, Color color)
    {
        var tri = new Point[7];

        tri[0] = new Point(x, y); //head

        if (invert)
        {
            tri[1] = new Point(x + 5, y + 5);
            tri[2] = new Point(tri[1].X - 3, y + 5);
            tri[3] = new Point(tri[2].X, tri[2].Y + 10);
            tri[4] = new Point(tri[3].X - 4, tri[3].Y);
            tri[5] = new Point(tri[3].X - 4, y + 5);
            tri[6] = new Point(tri[5].X - 3, y + 5);
        }
        else
        {
            tri[1] = new Point(x + 5, y - 5);
            tri[2] = new Point(tri[1].X - 3, y - 5);
            tri[3] = new Point(tri[2].X, tri[2].Y - 10);
            tri[4] = new Point(tri[3].X - 4, tri[3].Y);
            tri[5] = new Point(tri[3].X - 4, y - 5);
            tri[6] = new Point(tri[5].X - 3, y - 5);
        }

        // Filled only, with no outline, using a brush made for this call.
        current.FillPolygon(new SolidBrush(color), tri);
    }

    public static void DrawColorDot(this Graphics current, int x, int y, Color color)
    {
        // An 8x8 circle centered on x whose bottom edge rests on y: (20,30) gives the box from
        // (16,22) to (24,30).
        current.FillEllipse(new SolidBrush(color), new Rectangle(new Point(x - 4, y - 8), new Size(8, 8)));
    }

    /// <summary>
    /// Draw two texts for levels and the point of control with centered by width text (for time and delta)
    /// </summary>
    public static void DrawSideValueLabels(this Graphics current, int value1, int value2, Font font, Brush fore, Rectangle rect, bool centered, StringFormat stringFormat)
    {
        // The measured center string sets the width of a middle gap centered in rect. For rect
        // X=0, width 100 and text width 20, the gap runs from 40 to 60.
        var sizeCenter = current.MeasureString(Resources.ClusterDataRowDrawer_Draw_, font).ToSize();
        var rectCenter = new Rectangle(Convert.ToInt32(rect.X + rect.Width / 2d - sizeCenter.Width / 2d), rect.Y, sizeCenter.Width, rect.Height);

        if (centered)
        {
            ///Draw centered, if levels is wide
            current.DrawString(Resources.ClusterDataRowDrawer_Draw_, font, fore, rectCenter, stringFormat);
        }
        else
        {
            // Without the center text the gap is half the text width, so the values sit closer: in
            // the example it runs from 45 to 55.
            sizeCenter.Width /= 2; //if centered not needed
            rectCenter = new Rectangle(Convert.ToInt32(rect.X + rect.Width / 2d - sizeCenter.Width / 2d), rect.Y, sizeCenter.Width, rect.Height);
        }

        // The left cell runs from rect.X to 2 pixels past the gap start, overlapping it slightly:
        // width 42 with the center text, 47 without. It is skipped when the gap begins left of
        // rect, as happens when the text is wider than rect.
        var width1 = rectCenter.X - rect.X + 2;

        if (width1 > 0)
        {
            var rect1 = new Rectangle(rect.X, rect.Y, width1, rect.Height);
            // Invariant culture keeps the number's format independent of the thread culture.
            current.DrawString(value1.ToString(CultureInfo.InvariantCulture), font, fore, rect1, NoWrapRightStringFormat);
        }

        // The right cell starts 2 pixels before the gap end and reaches rect's right edge. With
        // gap 40..60 in a 100-wide rect it starts at X=58 with width 42.
        var width2 = rect.X + rect.Width - rectCenter.X - rectCenter.Width + 2;

        if (width2 > 0)
        {
            var rect2 = new Rectangle(rectCenter.X + rectCenter.Width - 2, rect.Y, width2, rect.Height);
            current.DrawString(value2.ToString(CultureInfo.InvariantCulture), font, fore, rect2, NoWrapLeftStringFormat);
        }
    }

    /// <summary>
    /// Draw two texts for levels and the point of control with centered by width text (for time and delta)
    /// </summary>
    public static void DrawSideValueLabelsWithBrushes(this Graphics current, int value1, int value2, Font font, Brush fore, Rectangle rect, bool centered, Brush left,
    Brush right, StringFormat stringFormat)
    {
        // The layout matches DrawSideValueLabels. Only the brushes differ: left paints value1,
        // right paints value2, and fore paints the center text.
        var sizeCenter = current.MeasureString(Resources.ClusterDataRowDrawer_Draw_, font).ToSize();
        var rectCenter = new Rectangle(Convert.ToInt32(rect.X + rect.Width / 2d - sizeCenter.Width / 2d), rect.Y, sizeCenter.Width, rect.Height);

        if (centered)
        {
            ///Draw centered, if levels is wide
            current.DrawString(Resources.ClusterDataRowDrawer_Draw_, font, fore, rectCenter, stringFormat);
        }
        else
        {
            sizeCenter.Width /= 2; //if centered not needed
            rectCenter = new Rectangle(Convert.ToInt32(rect.X + rect.Width / 2d - sizeCenter.Width / 2d), rect.Y, sizeCenter.Width, rect.Height);
        }

        var width1 = rectCenter.X - rect.X + 2;

        if (width1 > 0)
        {
            var rect1 = new Rectangle(rect.X, rect.Y, width1, rect.Height);
            current.DrawString(value1.ToString(CultureInfo.InvariantCulture), font, left, rect1, NoWrapRightStringFormat);
        }

        var width2 = rect.X + rect.Width - rectCenter.X - rectCenter.Width + 2;

        if (width2 > 0)
        {
            var rect2 = new Rectangle(rectCenter.X + rectCenter.Width - 2, rect.Y, width2, rect.Height);
            current.DrawString(value2.ToString(CultureInfo.InvariantCulture), font, right, rect2, NoWrapLeftStringFormat);
        }
    }

    /// <summary>
    /// Turns both ends into pixels and stretches a ray to the plot edge. It then clips the segment
    /// against the right bound offsetPoint.X and against the top and bottom of the plot, using the
    /// line y = k*x + b.
    /// </summary>
    public static void DrawTrendLine(this TrendLine current, ChartLayout converter, Graphics g, TimeAndSalesSettings render)
    {
        int x1 = converter.GetColumnCenter(current.FirstPos, false);

        int x2 = converter.GetColumnCenter(current.SecondPos, false);

        int cnt = converter.offsetPoint.X;

        // Each price is divided by minPriceStep and rounded to a row index before it becomes a
        // pixel row: price 101.25 with step 0.25 gives row 405.
        int y1;
        int y2;

        int top = 0;

        // Вычисляем координаты y для точек по цене
        y1 = converter.GetRowYClamped(Convert.ToInt32((double)current.FirstPrice / render.minPriceStep), false, false);
        y2 = converter.GetRowYClamped(Convert.ToInt32((double)current.SecondPrice / render.minPriceStep), false, false);

        int he = converter.plotArea.Height;

        // Вычисляем угловой коэффициент и смещение
        double k = x2 - x1 != 0 ? (double)(y2 - y1) / (x2 - x1): 0;
        // For a vertical line (x1 == x2), k is set to 0 instead of dividing by zero. b then equals
        // y1, and the y clipping below leaves x unchanged.
        double b = y1 - k * x1;

        // A ray keeps the first point and moves the second to the boundary in its direction. A
        // later second bar goes to the right bound, an earlier one to x=0. On the same bar, the
        // line runs down to the plot height when the first price is higher and up to 0 when it is
        // lower.
        if (current.Ray)
        {
            if (current.SecondPos > current.FirstPos)
            {
                x2 = cnt;
                y2 = Convert.ToInt32(k * x2 + b);
            }
            else if (current.SecondPos < current.FirstPos)
            {
                x2 = 0;
                y2 = Convert.ToInt32(k * x2 + b);
            }
            else if (current.FirstPrice > current.SecondPrice)
            {
                y2 = he;
                x2 = x1;
            }
            else if (current.FirstPrice < current.SecondPrice)
            {
                y2 = 0;
                x2 = x1;
            }
        }

        // Segments wholly right of cnt, wholly below he or wholly above top are not drawn.
        if (x1 > cnt && x2 > cnt) return;
        if (y1 > he && y2 > he) return;
        if (y1 < top && y2 < top) return;

        // An endpoint past the right bound is pulled back along the line: k=0.5, b=10 and x1=900
        // with cnt=800 give x1=800 and y1=410.
        if (x1 > cnt)
        {
            x1 = cnt;
            y1 = Convert.ToInt32(k * x1 + b);
        }

        if (x2 > cnt)
        {
            x2 = cnt;
            y2 = Convert.ToInt32(k * x2 + b);
        }


        // An endpoint beyond the top or bottom is moved onto that edge, and its x is recomputed as
        // (y - b) / k. When k is 0, only y is clamped.
        if (y1 < top)
        {
            y1 = top;
            if (k != 0) x1 = Convert.ToInt32((y1 - b) / k);
        }

        if (y2 < top)
        {
            y2 = top;
            if (k != 0) x2 = Convert.ToInt32((y2 - b) / k);
        }

        if (y1 > he)
        {
            y1 = he;
            if (k != 0) x1 = Convert.ToInt32((y1 - b) / k);
        }

        if (y2 > he)
        {
            y2 = he;
            if (k != 0) x2 = Convert.ToInt32((y2 - b) / k);
        }

        // The trend line object supplies the pen's color, width and dash style; the pen is created
        // on each call.
        g.DrawLine(new Pen(ColorHelper.To(current.Color), current.Width) { DashStyle = current.Style }, x1, y1, x2, y2);
    }

    /// <summary>
    /// Scales value against max reduced to GradientRate percent, with a floor of 10. Value 30, max
    /// 200 and rate 50 give 30*100/(200*0.5) = 30, while value 2 gives 2, which is raised to 10.
    /// NaN, such as 0/0 when value and max are both 0, fails the &lt; 10 test, so it gets its own
    /// check.
    /// </summary>
    public static double CalculateClusterStep(this TimeAndSalesSettings s, double value, double max)
    {
        var result = value * 100 / (max * (s.ClusterSettings.GradientRate / 100d));

        if (result < 10) result = 10;
        if (double.IsNaN(result)) result = 10;

        return result;
    }

    /// <summary>
    /// Draws only in Shift linked-window mode; -1 in Firspos or Secondpos means that bound is
    /// unset.
    /// </summary>
    public static void DrawHistoryDiapason(this HistoryDiapason obj, Graphics g, ChartLayout converter, TimeAndSalesSettings render)
    {
        try
        {
            // соновные кисти
            var mainForeColor = Color.Blue;
            var mainForeFillBrush = new SolidBrush(mainForeColor);
            var mainBackFillBrush = new SolidBrush(Color.FromArgb(100, mainForeColor.R, mainForeColor.G, mainForeColor.B));

            // выделенная область с обоих сторон, если хотя бы первый бар был обозначен
            if (render.linkedWindowsMode == LinkedWindowsMode.Shift)
            {
                if (obj.Firspos != -1)// если тут что-то есть
                {
                    if (obj.Secondpos != -1)// если тут что-то есть
                    {
                        // When both bounds are set they are put in ascending order and written
                        // back to obj, so the object stays ordered for later calls.
                        var mx = Math.Max(obj.Firspos, obj.Secondpos);
                        var mn = Math.Min(obj.Firspos, obj.Secondpos);

                        obj.Firspos = mn;
                        obj.Secondpos = mx;
                    }

                    // Рисуем линию начала выделенного диапазона
                    var start = converter.FindColumnAt(obj.Firspos, false);

                    // для второго положения записываем всю доступную разницу
                    if (obj.Secondpos != -1)
                    {
                        // When the range is closed, the start column is looked up again with the
                        // second FindColumnAt argument set to true.
                        start = converter.FindColumnAt(obj.Firspos, true);
                    }

                    // A negative start column ends drawing here, so the cursor line below is
                    // skipped as well.
                    if (start < 0)
                    {
                        return;
                    }

                    // Boundary lines are drawn only strictly inside the plot, so a line at x 0 is
                    // skipped.
                    if (start > 0 && start < converter.plotArea.Width)
                    {
                        g.DrawLine(new Pen(mainForeFillBrush), new Point(start, 0), new Point(start, converter.plotArea.Height - 1));
                    }

                    // второй участок - только с начала активного положения

                    int buginx = render.origin.X;

                    // end is looked up for Secondpos + 1, one position past the last selected one.
                    if (obj.Secondpos != -1)
                    {
                        // Рисуем начало второго положения для выделения области
                        var end = converter.FindColumnAt(obj.Secondpos + 1, true);

                        if (end > 0 && end < converter.plotArea.Width)
                        {
                            g.DrawLine(new Pen(mainForeFillBrush), new Point(end, 0), new Point(end, converter.plotArea.Height - 1));
                        }


                        // A negative or too-large end is set to the plot width, so the band then
                        // runs to the right edge.
                        if (end < 0)
                        {
                            end = converter.plotArea.Width;
                        }

                        if (end > converter.plotArea.Width)
                        {
                            end = converter.plotArea.Width;
                        }

                        // Третье - самое главное - выделение области
                        if (start < 0)
                        {
                            start = 0;
                        }

                        if (start > converter.plotArea.Width)
                        {
                            start = converter.plotArea.Width;
                        }

                        // The band starts at the smaller of start and end, with width |start -
                        // end|: start 120 and end 300 give X=120 and width 180.
                        var coord = end > start ? start : end;

                        Rectangle rect = new Rectangle(new Point(coord, 0),
                            new Size(Math.Abs(start - end), converter.plotArea.Height));


                        g.FillRectangle(mainBackFillBrush, rect);

                        // Выводим оставшееся время
                        var fillColor = new SolidBrush(render.Settings.BackGround.To().InvertAColour());

                        // The label is drawn in the inverted background color, 15 pixels above the
                        // plot bottom. Its x is the smaller of end and the plot width minus the
                        // text width, so the label stays on screen.
                        var text = Resources.Remainingtime;
                        var size = g.MeasureString(text, render.labelFont);

                        var x_pos = Math.Min(end, converter.plotArea.Width - (int)size.Width);
                        g.DrawString(text, render.labelFont, fillColor, x_pos, converter.plotArea.Height - 15);
                    }
                    else
                    {
                        // With only the first bound set, the band spans start and render.origin.X
                        // in either order: start 400 and origin 250 give X=250 and width 150.
                        var left = buginx > start ? start : buginx;

                        Rectangle rect = new Rectangle(new Point(left, 0),
                            new Size(Math.Abs(start - buginx), converter.plotArea.Height));

                        g.FillRectangle(mainBackFillBrush, rect);
                    }
                }

                // Просто курсор, если никакие положения нас не заинтересовали
                if (obj.Firspos == -1 || obj.Secondpos == -1)
                {
                    // Unless both bounds are set, a vertical line also marks render.origin.X.
                    g.DrawLine(new Pen(mainForeFillBrush), new Point(render.origin.X, 0), new Point(render.origin.X, converter.plotArea.Height - 1));
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so painting continues.
            OBVENO.Common.Logging.Logger.LogError(Resources.HistoryDiapason_DrawOn, ex);
        }
    }

    /// <summary>
    /// Under a lock on TradingObjects, draws every entry except nulls, OrderPlacer and
    /// PositionObject, in ascending Size order. Virtual OCO objects follow, then the current
    /// position object, so later groups paint on top. The type test is exact, so subclasses of the
    /// two excluded types are drawn.
    /// </summary>
    public static void DrawTradingObjects(this SyveFen.Chartingg.TradingManager current, Graphics g)
    {
        try
        {
            lock (current.TradingObjects)
            {
                foreach (var obj in current.TradingObjects.Where(x =>
                        x != null && x.GetType() != typeof(OrderPlacer) && x.GetType() != typeof(PositionObject))
                            .OrderBy(x => x.Size))
                {
                    obj.Draw(g);
                }
            }

            foreach (var obj in current.VirtualOCO)
            {
                obj.Draw(g);
            }

            if (current.CurrentPositionObject != null)
            {
                current.CurrentPositionObject.Draw(g);
            }
        }
        catch (Exception ex)
        {
            OBVENO.Common.Logging.Logger.LogError(Resources.TradingObject_DrawSelect, ex);
        }
    }
}
