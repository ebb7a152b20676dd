/*
 * Draws a filled, outlined ellipse between two stored column positions and two prices, using the
 * rectangle state inherited from RectangleObj. Draw turns FirstPos and SecondPos into X pixels and
 * the prices into Y pixels. It returns early when the shape lies wholly outside the drawing bounds
 * and clips it when it runs past the right or bottom edge. When Selected, it fills up to four
 * corner handles and stores them in Rect1 to Rect4.
 */
#region Using declarations

using OBVENO.Indicators;

using System;
using System.Drawing;
using System.Runtime.Serialization;

using Point = System.Drawing.Point;

#endregion

namespace SyveFen.DrawingObjects
{
	#region EllipseObj

	[DataContract]
	public partial class EllipseObj : RectangleObj
	{
		public EllipseObj(SyveFen.Chartingg.ChartCore chart) : base(chart) { }

		public override void Draw(Graphics g)
		{
			int maxRightValue, minLeftValue, maxHighPriceValue, minLowPriceValue;

			Point точкаПравогоНижнегоУгла;

			try
			{
				//Рисование объекта
                if (IsUnderCursor)
                    return;

                // An ellipse with both anchors before the first column has nothing to place.
                if (FirstPos < 0 && SecondPos < 0) return;

                StartX = Coordinates.FindColumnAt(FirstPos, true);
                // Using SecondPos + 1 makes the right edge the start of the following column, so
                // the second anchor column is included in the width.
                EndX = Coordinates.FindColumnAt(SecondPos + 1, true);

                точкаПравогоНижнегоУгла = ПравыйНижнийУгол;
                maxRightValue = точкаПравогоНижнегоУгла.X;

                minLeftValue = 0;

                // Prices are rounded to whole rows. Prices 100.4 and 105 give rows 100 and 105.
                maxHighPriceValue = Convert.ToInt32(Math.Max(FirstPrice, SecondPrice));
                minLowPriceValue = Convert.ToInt32(Math.Min(FirstPrice, SecondPrice));

                // For Clusters and Line bars the low edge is taken one row lower and
                // GetRowYClamped gets true. Prices 100 and 105 therefore map rows 99 and 105.
                if (Parameters.barsType == BarsType.Clusters || Parameters.barsType == BarsType.Line)
                {
                    StartY = Coordinates.GetRowYClamped(Convert.ToInt32(minLowPriceValue - 1), true, false);
                    EndY = Coordinates.GetRowYClamped(Convert.ToInt32(maxHighPriceValue), true, false);
                }
                else
                {
                    StartY = Coordinates.GetRowYClamped(Convert.ToInt32(minLowPriceValue), false, false);
                    EndY = Coordinates.GetRowYClamped(Convert.ToInt32(maxHighPriceValue), false, false);
                }

                int JtCoordY = ОбластьОтрисовкиКластеров.Height;

                // Both X values negative means the shape is entirely left of the plot.
                if (Math.Min(StartX, EndX) < 0 && Math.Max(StartX, EndX) < 0) return;

                // The shape is skipped only when both edges are past the same bound. minLeftValue
                // is 0 and acts as the top limit for Y.
                if ((StartX > maxRightValue) && (EndX > maxRightValue)) return;
                if ((StartY > JtCoordY) && (EndY > JtCoordY)) return;

                if ((StartY < minLeftValue) && (EndY < minLeftValue)) return;

                int x = System.Math.Min(StartX, EndX);
                int x1 = System.Math.Max(StartX, EndX);

                int dx = x - x1;

                // A zero-height ellipse is not drawn.
                if (StartY == EndY) return;
                // StartX 50 and EndX 20 give x 20 and width 30, whichever anchor is on the left.
                Rectangle rect = new Rectangle(x, System.Math.Min(StartY, EndY), System.Math.Abs(dx), System.Math.Abs(EndY - StartY));

                bool minus = false;

                // The clip runs from the rectangle's own corner to the right and bottom bounds, so
                // only overflow on those sides is cut.
                if ((rect.X + rect.Width > maxRightValue) || (rect.Y + rect.Height > JtCoordY))
                {
                    minus = true;
                    Rectangle newClip = new Rectangle(rect.X, rect.Y, maxRightValue - rect.X, JtCoordY - rect.Y);
                    g.SetClip(newClip, System.Drawing.Drawing2D.CombineMode.Replace);
                }

                g.FillEllipse(new SolidBrush(_areaColor), rect);
                Pen pen = new Pen(_color, Width) {DashStyle = this.Style}; 
                g.DrawEllipse(pen, rect);

                // The clip is reset to the whole plot area only when it was narrowed above.
                if (minus)
                    g.SetClip(new Rectangle(0, 0, Coordinates.plotArea.Width, Coordinates.plotArea.Height));

                if (Selected)
                {
                    if ((StartX < maxRightValue) && (StartY >= minLeftValue) && (StartY <= JtCoordY))
                    {
                        // Each handle is offset 4 pixels up and left of its corner point.
                        Rect1 = new Rectangle(new Point(StartX - 4, StartY - 4), Sizerect);
                        g.FillRectangle(new SolidBrush(_color), Rect1);
                    }
                    else
                    {
                        // Hidden handles get an empty rectangle, so an earlier position does not
                        // stay set.
                        Rect1 = new Rectangle();
                    }


                    if ((EndX < maxRightValue) && (EndY >= minLeftValue) && (EndY <= JtCoordY))
                    {
                        Rect2 = new Rectangle(new Point(EndX - 4, EndY - 4), Sizerect);
                        g.FillRectangle(new SolidBrush(_color), Rect2);
                    }
                    else
                    {
                        Rect2 = new Rectangle();
                    }


                    // Rect3 and Rect4 are the mixed corners (StartX, EndY) and (EndX, StartY).
                    if ((StartX < maxRightValue) && (EndY >= minLeftValue) && (EndY <= JtCoordY))
                    {
                        Rect3 = new Rectangle(new Point(StartX - 4, EndY - 4), Sizerect);
                        g.FillRectangle(new SolidBrush(_color), Rect3);
                    }
                    else
                    {
                        Rect3 = new Rectangle();
                    }


                    if ((EndX < maxRightValue) && (StartY >= minLeftValue) && (StartY <= JtCoordY))
                    {
                        Rect4 = new Rectangle(new Point(EndX - 4, StartY - 4), Sizerect);
                        g.FillRectangle(new SolidBrush(_color), Rect4);
                    }
                    else
                    {
                        Rect4 = new Rectangle();
                    }
                }
			}
			catch
			{
			}
		}
	}

	#endregion
}
