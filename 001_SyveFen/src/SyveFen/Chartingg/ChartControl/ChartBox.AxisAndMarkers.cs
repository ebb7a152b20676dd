/*
 * Draws onto a caller-supplied Graphics: the chart's bottom time axis and its vertical grid, price
 * and two-value labels, the candle info line at the top left, and small marker shapes.
 * DrawTimeAxis does not paint. It walks candle indexes downward from НомерПоследнейСвечки and
 * chooses which bars get a tick. It then queues drawing actions into gridBatch and axisBatch,
 * whose helper objects share one DrawContext holding the pens and brushes. RenderGridAndAxis
 * rebuilds both batches and plays one of them. The marker and label helpers paint immediately and
 * keep no state; only FillRectIfChanged remembers the last rectangle and brush it filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
namespace SyveFen.Chartingg.ChartControl
{
	public partial class ChartBox : PictureBox, INotifyPropertyChanged
	{
		/// <summary>
		/// Skips the fill when useSkipBrush is set and the brush equals skipBrush, or when the same rectangle and
		/// brush were filled last; the last pair is cached in lastFilledRect and lastFillBrush, so
		/// a repeat call never redraws.
		/// </summary>
		private void FillRectIfChanged(System.Drawing.Brush brush, System.Drawing.Rectangle rect, System.Drawing.Graphics graphics, bool topRowOnly, bool useSkipBrush, System.Drawing.Brush skipBrush)
		{
			// Brushes are compared by reference, so two distinct brushes of the same colour count
			// as different here and in the cache check below.
			if (useSkipBrush && brush == skipBrush)
			{
				return;
			}
			if (rect.Location == lastFilledRect.Location && rect.Size == lastFilledRect.Size && brush == lastFillBrush)
			{
				return;
			}
			lastFilledRect = rect;
			lastFillBrush = brush;
			// With topRowOnly set, only the top one-pixel row of the rectangle is filled, while the cache
			// still records the whole rectangle.
			if (topRowOnly)
			{
				graphics.FillRectangle(brush, rect.X, rect.Y, rect.Width, 1);
				return;
			}
			graphics.FillRectangle(brush, rect);
		}
		private void DrawTimeAxis(System.Drawing.Graphics graphics, System.Drawing.Pen linePen, System.Drawing.Pen gridPen, System.Drawing.Brush textBrush, System.Drawing.Brush fillBrush)
		{
			ChartBox.DrawContext context = new ChartBox.DrawContext
			{
				Canvas = graphics,
				LinePen = linePen,
				GridPen = gridPen,
				TextBrush = textBrush,
				FillBrush = fillBrush,
				Chart = this
			};
			try
			{
				ChartBox.BackgroundFiller background = new ChartBox.BackgroundFiller
				{
					Context = context
				};
				Dictionary<int, string> labels = new Dictionary<int, string>();
				// Both batches are emptied before refilling, so each call queues only the actions
				// for the current view.
				this.gridBatch.Actions.Clear();
				this.axisBatch.Actions.Clear();
				int halfBarWidth = this.ШиринаБаров / 2;
				int gridStep = this.Settings.CustomVertGridStep;
				DateTime origin = default(DateTime);
				int lastX = 0;
				TimeVisualType timeFormat = this.Settings.TimeFormat;
				// The daily flag and the time-frame flag only select the label format string
				// returned by GetTimeFormat.
				bool isDaily = this.ChartType == ChartPeriod.TimeFrame && this.MinuteInterval == OBVENO.Types.TF.Days;
				string format = SettingsStorage.GetTimeFormat(timeFormat, isDaily, this.ChartType == ChartPeriod.TimeFrame);
				// One sample date, formatted the same way, is measured, and its width stands for
				// every label. Example: a 60 px sample gives halfLabelWidth 30 + 5 = 35.
				int halfLabelWidth = (int)context.Canvas.MeasureString(default(DateTime).ToString(format), this.Axisfont).Width / 2 + 5;
				// barStep is how many bars one label spans. With halfLabelWidth 35 and ШиринаБаров
				// 8 it is 70 / 8 = 8; a value below 1 is raised to 1 so the modulo below never
				// divides by zero.
				int barStep = halfLabelWidth * 2 / this.ШиринаБаров;
				if (barStep == 0)
				{
					barStep = 1;
				}
				// candle starts one past НомерПоследнейСвечки and is decremented first, so bar 0
				// maps to НомерПоследнейСвечки, bar 1 to the index before it, and so on.
				int candle = this.НомерПоследнейСвечки + 1;
				for (int bar = 0; bar <= this.КоличествоБаров + 1.0; bar++)
				{
					try
					{
						ChartBox.BarDrawState state = new ChartBox.BarDrawState
						{
							Background = background,
							Context = context
						};
						// The loop ends at the first index below zero or at or beyond
						// Candles.Count, not just at the bar limit.
						candle--;
						if (candle < 0)
						{
							break;
						}
						if (candle > this.Candles.Count - 1)
						{
							break;
						}
						// With no custom step, ticks fall on candle indexes that are multiples of
						// barStep. With a step, a tick falls where the time crosses into a new
						// gridStep-minute bucket. Candle 0 has no predecessor to compare, so it
						// always passes when a step is set.
						if (gridStep == 0)
						{
							if (candle % barStep != 0)
							{
								continue;
							}
						}
						else if (candle > 0)
						{
							// A candle whose hour and minute match the previous candle's cannot
							// start a new bucket, so it is skipped early.
							if (this.Candles[candle].BeginTime.Minute == this.Candles[candle - 1].BeginTime.Minute && this.Candles[candle].BeginTime.Hour == this.Candles[candle - 1].BeginTime.Hour && this.Candles[candle].BeginTime.Hour == this.Candles[candle - 1].BeginTime.Hour)
							{
								continue;
							}
							// Minutes are counted from DateTime's default value, which is
							// midnight. Buckets therefore line up with clock multiples of
							// gridStep, and bucketing uses the raw BeginTime, without the TimeZone
							// shift applied to labels. Example: gridStep 15, times 10:14 and 10:15
							// fall in different buckets, so 10:15 gets a tick.
							int minutes = (int)(this.Candles[candle].BeginTime - origin).TotalMinutes;
							int previousMinutes = (int)(this.Candles[candle - 1].BeginTime - origin).TotalMinutes;
							int step = minutes / gridStep;
							int previousStep = previousMinutes / gridStep;
							if (step == previousStep)
							{
								continue;
							}
						}
						// FirstBarX is updated only when the last candle in Candles itself passes
						// the filters above.
						int barX = this.GetXbyBar(bar);
						if (candle == this.Candles.Count - 1)
						{
							this.FirstBarX = barX;
						}
						state.LineX = barX + halfBarWidth;
						state.X = state.LineX;
						// Cluster bars anchor their guide at the bar's left edge, while the label
						// stays centred at LineX.
						if (this.BarsType == BarsType.Clusters)
						{
							state.X = barX;
						}
						// Once a line would fall right of ПравыйВерхнийУгол.X, every later bar is
						// skipped as well.
						if (state.LineX > this.ПравыйВерхнийУгол.X)
						{
							break;
						}
						// A bar is dropped if its line lies within halfLabelWidth of the last
						// accepted line. Because lastX starts at 0, this also drops lines closer
						// than halfLabelWidth to x = 0. Since halfLabelWidth is at least 5,
						// accepted LineX values differ, and labels.Add never sees a duplicate key.
						if (Math.Abs(lastX - state.LineX) < halfLabelWidth)
						{
							continue;
						}
						lastX = state.LineX;
						// The tick and the optional vertical guide are only queued here; nothing
						// is drawn until gridBatch is played.
						this.gridBatch.Add(new Action(state.DrawTick));
						if (this.Settings.ShowVericalGrid)
						{
							this.gridBatch.Add(new Action(state.DrawVerticalGuide));
						}
						// The label text is the candle's BeginTime shifted by TimeZone hours and
						// formatted with the chosen format.
						labels.Add(state.LineX, this.Candles[candle].BeginTime.AddHours((double)this.TimeZone).ToString(format));
					}
					catch (Exception ex)
					{
						// A failure on one bar is logged and the loop goes on with the next bar.
						OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
					}
				}
				// The axis strip spans the full control width and the bottom ВысотаНижнейОси
				// pixels.
				background.Bounds = new Rectangle(new Point(0, base.Height - this.ВысотаНижнейОси), new Size(base.Width, this.ВысотаНижнейОси));
				// The background fill is queued before any label, so every tick mark and label
				// plays over it.
				this.axisBatch.Add(new Action(background.FillBackground));
				lastX = 0;
				// lastX is reused here as the left edge of the last placed label.
				foreach (KeyValuePair<int, string> label in labels)
				{
					ChartBox.AxisLabelState labelState = new ChartBox.AxisLabelState
					{
						Layout = background,
						Resources = context
					};
					// The first label always passes because lastX is 0. Each later label passes
					// only if its right edge, key + halfLabelWidth, is at or left of the previous
					// label's left edge, so labels placed leftward never overlap.
					if (label.Key + halfLabelWidth <= lastX || lastX == 0)
					{
						labelState.X = label.Key;
						this.axisBatch.Add(new Action(labelState.DrawTickMark));
						// The label box is centred on the tick, starts 6 px below
						// ПравыйНижнийУгол.Y and is ВысотаНижнейОси - 8 tall.
						labelState.Area = new Rectangle(new Point(labelState.X - halfLabelWidth, this.ПравыйНижнийУгол.Y + 6), new Size(halfLabelWidth * 2, this.ВысотаНижнейОси - 8));
						lastX = labelState.Area.X;
						labelState.Label = label;
						this.axisBatch.Add(new Action(labelState.DrawAxisLabel));
					}
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Builds both batches on every call but plays back only one: the grid when drawGrid is set,
		/// otherwise the axis.
		/// </summary>
		private void RenderGridAndAxis(bool drawGrid, System.Drawing.Graphics graphics, System.Drawing.Pen linePen, System.Drawing.Pen gridPen, System.Drawing.Brush textBrush, System.Drawing.Brush fillBrush)
		{
			// The batches are rebuilt on every call, so what is played always reflects the current
			// candles, settings and size.
			this.DrawTimeAxis(graphics, linePen, gridPen, textBrush, fillBrush);
			if (drawGrid)
			{
				this.gridBatch.Play();
				return;
			}
			this.axisBatch.Play();
		}
		private void DrawPriceLabel(System.Drawing.Point location, System.Drawing.Size size, System.Drawing.Pen outlinePen, System.Drawing.Brush fillBrush, System.Drawing.Graphics graphics, int price, string text)
		{
			// Only the vertical position comes from the price; location.X is used as passed.
			int y = this.GetYByPrice(price, false);
			location.Y = y - size.Height / 2;
			Rectangle rectangle = new Rectangle(location, size);
			// center always equals y, because the half height subtracted above is added back with
			// the same integer division.
			int center = rectangle.Y + rectangle.Size.Height / 2;
			this.НарисоватьЦенуНаОси(text, center, outlinePen, new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.AxisCurrentForeColor)), fillBrush, graphics, this.ПравыйНижнийУгол.X, this.StringAxisFormat, false, 1, true, DashStyle.Solid);
		}
		private void DrawSplitLabelWithColors(System.Drawing.Graphics graphics, int leftValue, int rightValue, System.Drawing.Font font, System.Drawing.Brush separatorBrush, System.Drawing.Rectangle bounds, bool showSeparator, System.Drawing.Brush leftBrush, System.Drawing.Brush rightBrush)
		{
			// The separator string is measured to size the gap between the two values, whether or
			// not the separator is drawn.
			Size size = graphics.MeasureString(StringTable.aba(-1745238195), font).ToSize();
			Rectangle rectangle = new Rectangle(System.Convert.ToInt32((double)bounds.X + (double)bounds.Width / 2.0 - (double)size.Width / 2.0), bounds.Y, size.Width, bounds.Height);
			if (showSeparator)
			{
				graphics.DrawString(StringTable.aba(-1745238195), font, separatorBrush, rectangle, this.centerFormat);
			}
			else
			{
				// With the separator hidden, the gap is half its width. Example: bounds X 100,
				// width 80, separator 10 px gives a gap starting at 135; hidden, the width is 5
				// and Convert.ToInt32(137.5) rounds to 138.
				size.Width = size.Width / 2;
				rectangle = new Rectangle(System.Convert.ToInt32((double)bounds.X + (double)bounds.Width / 2.0 - (double)size.Width / 2.0), bounds.Y, size.Width, bounds.Height);
			}
			// The left value sits right-aligned in the area from bounds.X to 2 px past the gap's
			// left edge. In the shown example that width is 135 - 100 + 2 = 37.
			int num = rectangle.X - bounds.X + 2;
			if (num > 0)
			{
				Rectangle layoutRectangle = new Rectangle(bounds.X, bounds.Y, num, bounds.Height);
				graphics.DrawString(leftValue.ToString(CultureInfo.InvariantCulture), font, leftBrush, layoutRectangle, this.StringRightFormat);
			}
			// The right value sits left-aligned from 2 px inside the gap's right edge to the end
			// of bounds. In the example that is 100 + 80 - 135 - 10 + 2 = 37 px, starting at x
			// 143.
			int num2 = bounds.X + bounds.Width - rectangle.X - rectangle.Width + 2;
			if (num2 > 0)
			{
				Rectangle layoutRectangle2 = new Rectangle(rectangle.X + rectangle.Width - 2, bounds.Y, num2, bounds.Height);
				graphics.DrawString(rightValue.ToString(CultureInfo.InvariantCulture), font, rightBrush, layoutRectangle2, this.StringLeftFormat);
			}
		}
		/// <summary>
		/// Same layout as DrawSplitLabelWithColors, but one brush paints the separator and both
		/// values.
		/// </summary>
		private void DrawSplitLabel(System.Drawing.Graphics graphics, int leftValue, int rightValue, System.Drawing.Font font, System.Drawing.Brush brush, System.Drawing.Rectangle bounds, bool showSeparator)
		{
			Size size = graphics.MeasureString(StringTable.aba(-1745238195), font).ToSize();
			Rectangle rectangle = new Rectangle(System.Convert.ToInt32((double)bounds.X + (double)bounds.Width / 2.0 - (double)size.Width / 2.0), bounds.Y, size.Width, bounds.Height);
			if (showSeparator)
			{
				graphics.DrawString(StringTable.aba(-1745238195), font, brush, rectangle, this.centerFormat);
			}
			else
			{
				size.Width = size.Width / 2;
				rectangle = new Rectangle(System.Convert.ToInt32((double)bounds.X + (double)bounds.Width / 2.0 - (double)size.Width / 2.0), bounds.Y, size.Width, bounds.Height);
			}
			int num = rectangle.X - bounds.X + 2;
			if (num > 0)
			{
				Rectangle layoutRectangle = new Rectangle(bounds.X, bounds.Y, num, bounds.Height);
				graphics.DrawString(leftValue.ToString(CultureInfo.InvariantCulture), font, brush, layoutRectangle, this.StringRightFormat);
			}
			int num2 = bounds.X + bounds.Width - rectangle.X - rectangle.Width + 2;
			if (num2 > 0)
			{
				Rectangle layoutRectangle2 = new Rectangle(rectangle.X + rectangle.Width - 2, bounds.Y, num2, bounds.Height);
				graphics.DrawString(rightValue.ToString(CultureInfo.InvariantCulture), font, brush, layoutRectangle2, this.StringLeftFormat);
			}
		}
		private void DrawCandleInfo(System.Drawing.Graphics graphics)
		{
			try
			{
				// A non-empty State takes the place of the candle details; it is painted top-left
				// over a box filled with the control's back colour.
				if (this.State != string.Empty)
				{
					System.Drawing.SizeF stateSize = graphics.MeasureString(this.State, this.Axisfont);
					Rectangle rectangle = new Rectangle(0, 0, (int)stateSize.Width + 5, (int)stateSize.Height);
					graphics.FillRectangle(new SolidBrush(this.BackColor), rectangle);
					graphics.DrawString(this.State, this.Axisfont, new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.StateColor)), rectangle);
				}
				else
				{
					if (!this.IsMouseLeave)
					{
						// Details appear only while the mouse is over the control and the selected
						// index lies in 0 to Candles.Count - 1.
						if (this.НомерВыделенногоМышьюТрейда <= this.Candles.Count - 1)
						{
							if (this.НомерВыделенногоМышьюТрейда >= 0)
							{
								SolidBrush textBrush = new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.StateColor));
								System.Drawing.SizeF timeSize = graphics.MeasureString(this.Candles[this.НомерВыделенногоМышьюТрейда].BeginTime.AddHours((double)this.TimeZone).ToString(StringTable.aba(-1745238203)), this.Axisfont);
								// The open-price text sets the width of all four price slots, so
								// open, high, low and close sit in equal-width columns, each 5 px
								// wider than that text.
								System.Drawing.SizeF priceSize = graphics.MeasureString(StringTable.aba(-1745238165) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].Open), this.Axisfont);
								System.Drawing.SizeF volumeSize = graphics.MeasureString(StringTable.aba(-1745238174) + this.Candles[this.НомерВыделенногоМышьюТрейда].Volume.ToString(CultureInfo.InvariantCulture), this.Axisfont);
								Rectangle layoutRectangle = new Rectangle(0, 0, (int)timeSize.Width + 5, (int)timeSize.Height);
								// The cleared box must cover the time, four price slots and
								// volume. Its width is 25 + time width + 4 × price width + volume
								// width, and its height is at least 16 px.
								Rectangle layoutRectangle2 = new Rectangle(0, 0, (int)(25f + timeSize.Width + 4f * priceSize.Width + volumeSize.Width), Math.Max(16, (int)timeSize.Height));
								graphics.FillRectangle(new SolidBrush(this.BackColor), layoutRectangle2);
								graphics.DrawString(this.Candles[this.НомерВыделенногоМышьюТрейда].BeginTime.AddHours((double)this.TimeZone).ToString(StringTable.aba(-1745238203)), this.Axisfont, textBrush, layoutRectangle);
								Rectangle layoutRectangle3 = new Rectangle(layoutRectangle.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
								graphics.DrawString(StringTable.aba(-1745238165) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].Open), this.Axisfont, textBrush, layoutRectangle3);
								Rectangle layoutRectangle4 = new Rectangle(layoutRectangle.Width + layoutRectangle3.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
								graphics.DrawString(StringTable.aba(-1745238151) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].High), this.Axisfont, textBrush, layoutRectangle4);
								Rectangle layoutRectangle5 = new Rectangle(layoutRectangle.Width + 2 * layoutRectangle3.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
								graphics.DrawString(StringTable.aba(-1745238160) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].Low), this.Axisfont, textBrush, layoutRectangle5);
								Rectangle layoutRectangle6 = new Rectangle(layoutRectangle.Width + 3 * layoutRectangle3.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
								graphics.DrawString(StringTable.aba(-1745238265) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].Close), this.Axisfont, textBrush, layoutRectangle6);
								Rectangle layoutRectangle7 = new Rectangle(layoutRectangle.Width + 4 * layoutRectangle3.Width, 0, (int)volumeSize.Width + 20, (int)volumeSize.Height);
								graphics.DrawString(StringTable.aba(-1745238174) + this.Candles[this.НомерВыделенногоМышьюТрейда].Volume.ToString(CultureInfo.InvariantCulture), this.Axisfont, textBrush, layoutRectangle7);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception while drawing the info line is logged and the rest of the frame
				// continues.
				OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
			}
		}
		private void DrawCircleMarker(int radius, System.Drawing.Point center, System.Drawing.Pen pen, System.Drawing.Brush brush, System.Drawing.Graphics graphics)
		{
			// The shape sits in a 2·radius square centred on center. The outline is drawn before
			// the fill, so the fill covers the pen's inner half.
			Point point = new Point(center.X - radius, center.Y - radius);
			Rectangle rect = new Rectangle(point, new Size(2 * radius, 2 * radius));
			graphics.DrawEllipse(pen, rect);
			graphics.FillEllipse(brush, rect);
		}
		private void DrawTriangleMarker(int radius, System.Drawing.Point center, System.Drawing.Pen pen, System.Drawing.Brush brush, System.Drawing.Graphics graphics)
		{
			// The angle is roughly 30 degrees, so the base corners sit at about 0.87 * radius sideways and
			// 0.5 * radius below the centre, giving a near-equilateral triangle pointing up.
			int num = System.Convert.ToInt32((double)radius * Math.Cos(0.52358333333333329));
			// Example: radius 10 gives num 9 and num2 5, so the points are (cx, cy-10), (cx-9,
			// cy+5) and (cx+9, cy+5).
			int num2 = Math.Abs(System.Convert.ToInt32((double)radius * Math.Sin(0.52358333333333329)));
			Point[] apts = new Point[]
			{
				new Point(center.X, center.Y - radius),
				new Point(center.X - num, center.Y + num2),
				new Point(center.X + num, center.Y + num2)
			};
			graphics.DrawPolygon(pen, apts);
			graphics.FillPolygon(brush, apts);
		}
		private void DrawDiamondMarker(int radius, System.Drawing.Point center, System.Drawing.Pen pen, System.Drawing.Brush brush, System.Drawing.Graphics graphics)
		{
			// The four corners lie radius pixels from center along each axis, giving a diamond
			// 2·radius across.
			Point[] apts = new Point[]
			{
				new Point(center.X, center.Y - radius),
				new Point(center.X - radius, center.Y),
				new Point(center.X, center.Y + radius),
				new Point(center.X + radius, center.Y)
			};
			graphics.DrawPolygon(pen, apts);
			graphics.FillPolygon(brush, apts);
		}
		private void DrawSquareMarker(int radius, System.Drawing.Point center, System.Drawing.Pen pen, System.Drawing.Brush brush, System.Drawing.Graphics graphics)
		{
			// The square uses the same 2·radius box as DrawCircleMarker, outlined before filling.
			Point point = new Point(center.X - radius, center.Y - radius);
			Rectangle rect = new Rectangle(point, new Size(2 * radius, 2 * radius));
			graphics.DrawRectangle(pen, rect);
			graphics.FillRectangle(brush, rect);
		}
		private void DrawArrowMarker(System.Drawing.Graphics graphics, int x, bool pointsUp, int y, System.Drawing.Color color)
		{
			Point[] array = new Point[7];
            array[0] = new Point(x, y);
			// With pointsUp set the arrow points up, its tip at (x, y) and its body below; otherwise it
			// is mirrored. The 7 points form a 5-pixel head and a 10-pixel, 4-pixel-wide shaft.
			if (pointsUp)
			{
                // Example, x 100 and y 50 pointing up: (100,50), (105,55), (102,55), (102,65),
                // (98,65), (98,55), (95,55).
                array[1] = new Point(x + 5, y + 5);
                array[2] = new Point(array[1].X - 3, y + 5);
                array[3] = new Point(array[2].X, array[2].Y + 10);
                array[4] = new Point(array[3].X - 4, array[3].Y);
                array[5] = new Point(array[3].X - 4, y + 5);
                array[6] = new Point(array[5].X - 3, y + 5);
			}
			else
			{
                array[1] = new Point(x + 5, y - 5);
                array[2] = new Point(array[1].X - 3, y - 5);
                array[3] = new Point(array[2].X, array[2].Y - 10);
                array[4] = new Point(array[3].X - 4, array[3].Y);
                array[5] = new Point(array[3].X - 4, y - 5);
                array[6] = new Point(array[5].X - 3, y - 5);
			}
			graphics.FillPolygon(new SolidBrush(color), array);
		}
		private void DrawDotMarker(System.Drawing.Graphics graphics, int x, int y, System.Drawing.Color color)
		{
			// The 8-pixel dot sits just above (x, y), not centred on it.
			graphics.FillEllipse(new SolidBrush(color), new Rectangle(new Point(x - 4, y - 8), new Size(8, 8)));
		}
		private void DrawVerticalGridLine(int x, System.Drawing.Pen pen, int candleIndex, System.Drawing.Graphics graphics, bool drawLabel)
		{
			// The line runs from the top of the control to ПравыйНижнийУгол.Y, and only when x is
			// left of ПравыйНижнийУгол.X. The label below does not depend on that test.
			if (x < this.ПравыйНижнийУгол.X)
			{
				graphics.DrawLine(pen, new Point(x, 0), new Point(x, this.ПравыйНижнийУгол.Y));
			}
			// The label shows the candle's BeginTime shifted by TimeZone hours, drawn through
			// DrawCurrentTimeLabel.
			if (drawLabel && candleIndex >= 0 && candleIndex < this.Candles.Count)
			{
				System.DateTime y = this.Candles[candleIndex].BeginTime;
				this.DrawCurrentTimeLabel(y.AddHours((double)this.TimeZone), graphics, x);
			}
		}
		private void DrawTimeLabel(System.DateTime time, System.Drawing.Graphics graphics, int x)
		{
			SolidBrush solidBrush = new SolidBrush(this.timeLabelColor);
			// The time is formatted with the current culture, so the label text and width follow
			// the user's locale.
			string s = time.ToString(CultureInfo.CurrentCulture);
			Brush axisBrush = new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.AxisColor));
			int num = System.Convert.ToInt32(graphics.MeasureString(s, this.Axisfont).Width / 2f);
			// A 6 px tick runs down from ПравыйНижнийУгол.Y, and the box starts where the tick
			// ends. The box is 3 px wider than the text.
			graphics.DrawLine(new Pen(solidBrush), x, this.ПравыйНижнийУгол.Y, x, this.ПравыйНижнийУгол.Y + 6);
			Rectangle rectangle = new Rectangle(new Point(x - num, this.ПравыйНижнийУгол.Y + 6), new Size(2 * num + 3, this.ВысотаНижнейОси - 8));
			graphics.FillRectangle(axisBrush, rectangle);
			graphics.DrawRectangle(new Pen(solidBrush), rectangle);
			graphics.DrawString(s, this.Axisfont, solidBrush, rectangle, this.centerFormat);
		}
		private void DrawCurrentTimeLabel(DateTime time, Graphics graphics, int x)
		{
			string text = time.ToString(CultureInfo.CurrentCulture);
			Brush brush = new SolidBrush(this.timeLabelColor);
			// The colours are the reverse of DrawTimeLabel's: the box is filled with
			// timeLabelColor and the text uses AxisCurrentForeColor, with no tick or outline.
			Brush brush2 = new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.AxisCurrentForeColor));
			int num = System.Convert.ToInt32(graphics.MeasureString(text, this.Axisfont).Width / 2f);
			Rectangle rectangle = new Rectangle(new Point(x - num, this.ПравыйНижнийУгол.Y + 6), new Size(2 * num + 3, this.ВысотаНижнейОси - 8));
			graphics.FillRectangle(brush, rectangle);
			graphics.DrawString(text, this.Axisfont, brush2, rectangle, this.centerFormat);
		}
	}
}
