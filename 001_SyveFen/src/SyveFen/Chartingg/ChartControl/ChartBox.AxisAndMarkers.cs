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
		/// Skips the fill when p is set and the brush equals t, or when the same rectangle and
		/// brush were filled last; the last pair is cached in lastFilledRect and lastFillBrush, so
		/// a repeat call never redraws.
		/// </summary>
		private void FillRectIfChanged(System.Drawing.Brush e, System.Drawing.Rectangle g, System.Drawing.Graphics i, bool o, bool p, System.Drawing.Brush t)
		{
			if (p && e == t)
			{
				return;
			}
			if (g.Location == lastFilledRect.Location && g.Size == lastFilledRect.Size && e == lastFillBrush)
			{
				return;
			}
			lastFilledRect = g;
			lastFillBrush = e;
			// With o set, only the top one-pixel row of the rectangle is filled, while the cache
			// still records the whole rectangle.
			if (o)
			{
				i.FillRectangle(e, g.X, g.Y, g.Width, 1);
				return;
			}
			i.FillRectangle(e, g);
		}
		/// <summary>
		/// Rebuilds both batches from scratch: gridBatch gets tick and vertical guide actions per
		/// labelled bar, axisBatch gets the axis background and the labels. Any exception drops the
		/// rest of the pass silently.
		/// </summary>
		private void DrawTimeAxis(System.Drawing.Graphics e, System.Drawing.Pen g, System.Drawing.Pen i, System.Drawing.Brush o, System.Drawing.Brush p)
		{
			ChartBox.DrawContext context = new ChartBox.DrawContext
			{
				Canvas = e,
				LinePen = g,
				GridPen = i,
				TextBrush = o,
				FillBrush = p,
				Chart = this
			};
			try
			{
				ChartBox.BackgroundFiller background = new ChartBox.BackgroundFiller
				{
					Context = context
				};
				Dictionary<int, string> labels = new Dictionary<int, string>();
				this.gridBatch.Actions.Clear();
				this.axisBatch.Actions.Clear();
				int halfBarWidth = this.ШиринаБаров / 2;
				int gridStep = this.Settings.CustomVertGridStep;
				DateTime origin = default(DateTime);
				int lastX = 0;
				TimeVisualType timeFormat = this.Settings.TimeFormat;
				bool isDaily = this.ChartType == ChartPeriod.TimeFrame && this.MinuteInterval == OBVENO.Types.TF.Days;
				string format = SettingsStorage.GetTimeFormat(timeFormat, isDaily, this.ChartType == ChartPeriod.TimeFrame);
				// Half the label width comes from measuring a default DateTime in the current
				// format, plus 5 pixels of margin, so every label is assumed to be about that
				// wide.
				int halfLabelWidth = (int)context.Canvas.MeasureString(default(DateTime).ToString(format), this.Axisfont).Width / 2 + 5;
				// Number of bars one label spans; with a 30-pixel half width and 6-pixel bars this
				// is 60 / 6 = 10, so every tenth candle gets a label. Integer division can give 0
				// for wide bars, hence the floor of 1.
				int barStep = halfLabelWidth * 2 / this.ШиринаБаров;
				if (barStep == 0)
				{
					barStep = 1;
				}
				// The candle index starts one past the last visible candle and is decremented at
				// the top of each pass, so bar 0 maps to НомерПоследнейСвечки and bars walk
				// backwards through the candles.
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
						candle--;
						if (candle < 0)
						{
							break;
						}
						if (candle > this.Candles.Count - 1)
						{
							break;
						}
						// With no custom step, labels fall on candle indexes divisible by barStep;
						// with a step, a label is placed only where the candle crosses into a new
						// gridStep-minute bucket.
						if (gridStep == 0)
						{
							if (candle % barStep != 0)
							{
								continue;
							}
						}
						else if (candle > 0)
						{
							// Candles sharing the same hour and minute as the previous one never
							// get their own label.
							if (this.Candles[candle].BeginTime.Minute == this.Candles[candle - 1].BeginTime.Minute && this.Candles[candle].BeginTime.Hour == this.Candles[candle - 1].BeginTime.Hour && this.Candles[candle].BeginTime.Hour == this.Candles[candle - 1].BeginTime.Hour)
							{
								continue;
							}
							// Minutes are counted from DateTime.MinValue, so buckets line up with
							// whole multiples of gridStep; with a 15-minute step, 10:14 and 10:15
							// fall in different buckets and 10:15 is labelled.
							int minutes = (int)(this.Candles[candle].BeginTime - origin).TotalMinutes;
							int previousMinutes = (int)(this.Candles[candle - 1].BeginTime - origin).TotalMinutes;
							int step = minutes / gridStep;
							int previousStep = previousMinutes / gridStep;
							if (step == previousStep)
							{
								continue;
							}
						}
						// The newest candle's pixel position is kept in FirstBarX as a side effect
						// of laying out the axis.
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
						// Past the right edge of the plot nothing more can fit, so the loop stops.
						if (state.LineX > this.ПравыйВерхнийУгол.X)
						{
							break;
						}
						// Labels closer than half a label width to the previous one are dropped;
						// lastX starts at 0, so a bar within that distance of the left edge is
						// also dropped.
						if (Math.Abs(lastX - state.LineX) < halfLabelWidth)
						{
							continue;
						}
						lastX = state.LineX;
						this.gridBatch.Add(new Action(state.DrawTick));
						if (this.Settings.ShowVericalGrid)
						{
							this.gridBatch.Add(new Action(state.DrawVerticalGuide));
						}
						// Keyed by pixel X; a duplicate X would throw, and that exception is only
						// logged and skips the bar.
						labels.Add(state.LineX, this.Candles[candle].BeginTime.AddHours((double)this.TimeZone).ToString(format));
					}
					catch (Exception ex)
					{
						OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
					}
				}
				// The background covers the full control width across the bottom axis strip and is
				// queued before the labels so they draw on top.
				background.Bounds = new Rectangle(new Point(0, base.Height - this.ВысотаНижнейОси), new Size(base.Width, this.ВысотаНижнейОси));
				this.axisBatch.Add(new Action(background.FillBackground));
				lastX = 0;
				foreach (KeyValuePair<int, string> label in labels)
				{
					ChartBox.AxisLabelState labelState = new ChartBox.AxisLabelState
					{
						Layout = background,
						Resources = context
					};
					// Labels arrive from right to left, so each kept label must end at or before
					// the left edge of the one kept before it; lastX is 0 only for the first one.
					if (label.Key + halfLabelWidth <= lastX || lastX == 0)
					{
						labelState.X = label.Key;
						this.axisBatch.Add(new Action(labelState.DrawTickMark));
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
		/// Builds both batches on every call but plays back only one: the grid when e is set,
		/// otherwise the axis.
		/// </summary>
		private void RenderGridAndAxis(bool e, System.Drawing.Graphics g, System.Drawing.Pen i, System.Drawing.Pen o, System.Drawing.Brush p, System.Drawing.Brush t)
		{
			this.DrawTimeAxis(g, i, o, p, t);
			if (e)
			{
				this.gridBatch.Play();
				return;
			}
			this.axisBatch.Play();
		}
		private void DrawPriceLabel(System.Drawing.Point e, System.Drawing.Size g, System.Drawing.Pen i, System.Drawing.Brush o, System.Drawing.Graphics p, int t, string x)
		{
			int y = this.GetYByPrice(t, false);
			// Centres the label box vertically on the price's Y.
			e.Y = y - g.Height / 2;
			Rectangle rectangle = new Rectangle(e, g);
			Rectangle rectangle2 = rectangle;
			int center = System.Convert.ToInt32(Math.Round(System.Convert.ToDouble(rectangle2.Y + rectangle2.Size.Height / 2), 0));
			this.НарисоватьЦенуНаОси(x, center, i, new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.AxisCurrentForeColor)), o, p, this.ПравыйНижнийУгол.X, this.StringAxisFormat, false, 1, true, DashStyle.Solid);
		}
		private void DrawSplitLabelWithColors(System.Drawing.Graphics e, int g, int i, System.Drawing.Font o, System.Drawing.Brush p, System.Drawing.Rectangle t, bool x, System.Drawing.Brush y, System.Drawing.Brush @as)
		{
			// The separator width sets the middle gap; the numbers are drawn right-aligned to its
			// left and left-aligned to its right, each overlapping it by 2 pixels.
			Size size = e.MeasureString(StringTable.aba(-1745238195), o).ToSize();
			size.Width = size.Width;
			Rectangle rectangle = new Rectangle(System.Convert.ToInt32((double)t.X + (double)t.Width / 2.0 - (double)size.Width / 2.0), t.Y, size.Width, t.Height);
			if (x)
			{
				e.DrawString(StringTable.aba(-1745238195), o, p, rectangle, this.centerFormat);
			}
			else
			{
				// When the separator is hidden the gap is halved, so the two numbers sit closer to
				// the centre.
				size.Width = size.Width / 2;
				size.Width = size.Width;
				rectangle = new Rectangle(System.Convert.ToInt32((double)t.X + (double)t.Width / 2.0 - (double)size.Width / 2.0), t.Y, size.Width, t.Height);
			}
			// A side is skipped when no room is left, which can happen if the box is narrower than
			// the separator.
			int num = rectangle.X - t.X + 2;
			if (num > 0)
			{
				Rectangle layoutRectangle = new Rectangle(t.X, t.Y, num, t.Height);
				e.DrawString(g.ToString(CultureInfo.InvariantCulture), o, y, layoutRectangle, this.StringRightFormat);
			}
			int num2 = t.X + t.Width - rectangle.X - rectangle.Width + 2;
			if (num2 > 0)
			{
				Rectangle layoutRectangle2 = new Rectangle(rectangle.X + rectangle.Width - 2, t.Y, num2, t.Height);
				e.DrawString(i.ToString(CultureInfo.InvariantCulture), o, @as, layoutRectangle2, this.StringLeftFormat);
			}
		}
		private void DrawSplitLabel(System.Drawing.Graphics e, int g, int i, System.Drawing.Font o, System.Drawing.Brush p, System.Drawing.Rectangle t, bool x)
		{
			Size size = e.MeasureString(StringTable.aba(-1745238195), o).ToSize();
			size.Width = size.Width;
			Rectangle rectangle = new Rectangle(System.Convert.ToInt32((double)t.X + (double)t.Width / 2.0 - (double)size.Width / 2.0), t.Y, size.Width, t.Height);
			if (x)
			{
				e.DrawString(StringTable.aba(-1745238195), o, p, rectangle, this.centerFormat);
			}
			else
			{
				size.Width = size.Width / 2;
				size.Width = size.Width;
				rectangle = new Rectangle(System.Convert.ToInt32((double)t.X + (double)t.Width / 2.0 - (double)size.Width / 2.0), t.Y, size.Width, t.Height);
			}
			int num = rectangle.X - t.X + 2;
			if (num > 0)
			{
				Rectangle layoutRectangle = new Rectangle(t.X, t.Y, num, t.Height);
				e.DrawString(g.ToString(CultureInfo.InvariantCulture), o, p, layoutRectangle, this.StringRightFormat);
			}
			int num2 = t.X + t.Width - rectangle.X - rectangle.Width + 2;
			if (num2 > 0)
			{
				Rectangle layoutRectangle2 = new Rectangle(rectangle.X + rectangle.Width - 2, t.Y, num2, t.Height);
				e.DrawString(i.ToString(CultureInfo.InvariantCulture), o, p, layoutRectangle2, this.StringLeftFormat);
			}
		}
		private void DrawCandleInfo(System.Drawing.Graphics e)
		{
			try
			{
				// A non-empty State message takes the place of the hovered-candle readout.
				if (this.State != string.Empty)
				{
					System.Drawing.SizeF stateSize = e.MeasureString(this.State, this.Axisfont);
					Rectangle rectangle = new Rectangle(0, 0, (int)stateSize.Width + 5, (int)stateSize.Height);
					e.FillRectangle(new SolidBrush(this.BackColor), rectangle);
					e.DrawString(this.State, this.Axisfont, new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.StateColor)), rectangle);
				}
				else
				{
					if (!this.IsMouseLeave)
					{
						// The hovered index is checked against both ends of Candles, since it can
						// be stale or negative.
						if (this.НомерВыделенногоМышьюТрейда <= this.Candles.Count - 1)
						{
							if (this.НомерВыделенногоМышьюТрейда >= 0)
							{
								SolidBrush textBrush = new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.StateColor));
								System.Drawing.SizeF timeSize = e.MeasureString(this.Candles[this.НомерВыделенногоМышьюТрейда].BeginTime.AddHours((double)this.TimeZone).ToString(StringTable.aba(-1745238203)), this.Axisfont);
								System.Drawing.SizeF priceSize = e.MeasureString(StringTable.aba(-1745238165) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].Open), this.Axisfont);
								System.Drawing.SizeF volumeSize = e.MeasureString(StringTable.aba(-1745238174) + this.Candles[this.НомерВыделенногоМышьюТрейда].Volume.ToString(CultureInfo.InvariantCulture), this.Axisfont);
								Rectangle layoutRectangle = new Rectangle(0, 0, (int)timeSize.Width + 5, (int)timeSize.Height);
								// Background width assumes the open, high, low and close texts
								// each take the width measured for the open text; a wider high or
								// close can run past the filled area. Height is at least 16
								// pixels.
								Rectangle layoutRectangle2 = new Rectangle(0, 0, (int)(25f + timeSize.Width + 4f * priceSize.Width + volumeSize.Width), Math.Max(16, (int)timeSize.Height));
								e.FillRectangle(new SolidBrush(this.BackColor), layoutRectangle2);
								e.DrawString(this.Candles[this.НомерВыделенногоМышьюТрейда].BeginTime.AddHours((double)this.TimeZone).ToString(StringTable.aba(-1745238203)), this.Axisfont, textBrush, layoutRectangle);
								// Price cells are all sized from the open text and placed side by
								// side after the time cell, so a longer price can overlap the next
								// cell.
								Rectangle layoutRectangle3 = new Rectangle(layoutRectangle.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
								e.DrawString(StringTable.aba(-1745238165) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].Open), this.Axisfont, textBrush, layoutRectangle3);
								Rectangle layoutRectangle4 = new Rectangle(layoutRectangle.Width + layoutRectangle3.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
								e.DrawString(StringTable.aba(-1745238151) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].High), this.Axisfont, textBrush, layoutRectangle4);
								Rectangle layoutRectangle5 = new Rectangle(layoutRectangle.Width + 2 * layoutRectangle3.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
								e.DrawString(StringTable.aba(-1745238160) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].Low), this.Axisfont, textBrush, layoutRectangle5);
								Rectangle layoutRectangle6 = new Rectangle(layoutRectangle.Width + 3 * layoutRectangle3.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
								e.DrawString(StringTable.aba(-1745238265) + this.GetPriceString((double)this.Candles[this.НомерВыделенногоМышьюТрейда].Close), this.Axisfont, textBrush, layoutRectangle6);
								Rectangle layoutRectangle7 = new Rectangle(layoutRectangle.Width + 4 * layoutRectangle3.Width, 0, (int)volumeSize.Width + 20, (int)volumeSize.Height);
								e.DrawString(StringTable.aba(-1745238174) + this.Candles[this.НомерВыделенногоМышьюТрейда].Volume.ToString(CultureInfo.InvariantCulture), this.Axisfont, textBrush, layoutRectangle7);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message, new object[0]);
			}
		}
		private void DrawCircleMarker(int e, System.Drawing.Point g, System.Drawing.Pen i, System.Drawing.Brush o, System.Drawing.Graphics p)
		{
			Point point = new Point(g.X - e, g.Y - e);
			Rectangle rect = new Rectangle(point, new Size(2 * e, 2 * e));
			p.DrawEllipse(i, rect);
			p.FillEllipse(o, rect);
		}
		private void DrawTriangleMarker(int e, System.Drawing.Point g, System.Drawing.Pen i, System.Drawing.Brush o, System.Drawing.Graphics p)
		{
			// The angle is roughly 30 degrees, so the base corners sit at about 0.87e sideways and
			// 0.5e below the centre, giving a near-equilateral triangle pointing up.
			int num = System.Convert.ToInt32((double)e * Math.Cos(0.52358333333333329));
			int num2 = Math.Abs(System.Convert.ToInt32((double)e * Math.Sin(0.52358333333333329)));
			Point[] apts = new Point[]
			{
				new Point(g.X, g.Y - e),
				new Point(g.X - num, g.Y + num2),
				new Point(g.X + num, g.Y + num2)
			};
			p.DrawPolygon(i, apts);
			p.FillPolygon(o, apts);
		}
		private void DrawDiamondMarker(int e, System.Drawing.Point g, System.Drawing.Pen i, System.Drawing.Brush o, System.Drawing.Graphics p)
		{
			Point[] apts = new Point[]
			{
				new Point(g.X, g.Y - e),
				new Point(g.X - e, g.Y),
				new Point(g.X, g.Y + e),
				new Point(g.X + e, g.Y)
			};
			p.DrawPolygon(i, apts);
			p.FillPolygon(o, apts);
		}
		private void DrawSquareMarker(int e, System.Drawing.Point g, System.Drawing.Pen i, System.Drawing.Brush o, System.Drawing.Graphics p)
		{
			Point point = new Point(g.X - e, g.Y - e);
			Rectangle rect = new Rectangle(point, new Size(2 * e, 2 * e));
			p.DrawRectangle(i, rect);
			p.FillRectangle(o, rect);
		}
		private void DrawArrowMarker(System.Drawing.Graphics e, int g, bool i, int o, System.Drawing.Color p)
		{
			Point[] array = new Point[7];
            array[0] = new Point(g, o);
			// With i set the arrow points up, its tip at (g, o) and its body below; otherwise it
			// is mirrored. The 7 points form a 5-pixel head and a 10-pixel, 4-pixel-wide shaft.
			if (i)
			{
                array[1] = new Point(g + 5, o + 5);
                array[2] = new Point(array[1].X - 3, o + 5);
                array[3] = new Point(array[2].X, array[2].Y + 10);
                array[4] = new Point(array[3].X - 4, array[3].Y);
                array[5] = new Point(array[3].X - 4, o + 5);
                array[6] = new Point(array[5].X - 3, o + 5);
			}
			else
			{
                array[1] = new Point(g + 5, o - 5);
                array[2] = new Point(array[1].X - 3, o - 5);
                array[3] = new Point(array[2].X, array[2].Y - 10);
                array[4] = new Point(array[3].X - 4, array[3].Y);
                array[5] = new Point(array[3].X - 4, o - 5);
                array[6] = new Point(array[5].X - 3, o - 5);
			}
			e.FillPolygon(new SolidBrush(p), array);
		}
		private void DrawDotMarker(System.Drawing.Graphics e, int g, int i, System.Drawing.Color o)
		{
			// The 8-pixel dot sits just above (g, i), not centred on it.
			e.FillEllipse(new SolidBrush(o), new Rectangle(new Point(g - 4, i - 8), new Size(8, 8)));
		}
		private void DrawVerticalGridLine(int e, System.Drawing.Pen g, int i, System.Drawing.Graphics o, bool p)
		{
			// Guides at or past the right plot edge are skipped, while a time label may still be
			// drawn.
			if (e < this.ПравыйНижнийУгол.X)
			{
				o.DrawLine(g, new Point(e, 0), new Point(e, this.ПравыйНижнийУгол.Y));
			}
			// The time label is drawn only for a valid candle index.
			if (p && i >= 0 && i < this.Candles.Count)
			{
				System.DateTime y = this.Candles[i].BeginTime;
				this.DrawCurrentTimeLabel(y.AddHours((double)this.TimeZone), o, e);
			}
		}
		private void DrawTimeLabel(System.DateTime e, System.Drawing.Graphics g, int x)
		{
			SolidBrush solidBrush = new SolidBrush(this.timeLabelColor);
			// Uses the current culture's full date and time, unlike the axis labels, which use the
			// chart's format.
			string s = e.ToString(CultureInfo.CurrentCulture);
			Brush axisBrush = new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.AxisColor));
			int num = System.Convert.ToInt32(g.MeasureString(s, this.Axisfont).Width / 2f);
			g.DrawLine(new Pen(solidBrush), x, this.ПравыйНижнийУгол.Y, x, this.ПравыйНижнийУгол.Y + 6);
			Rectangle rectangle = new Rectangle(new Point(x - num, this.ПравыйНижнийУгол.Y + 6), new Size(2 * num + 3, this.ВысотаНижнейОси - 8));
			g.FillRectangle(axisBrush, rectangle);
			g.DrawRectangle(new Pen(solidBrush), rectangle);
			g.DrawString(s, this.Axisfont, solidBrush, rectangle, this.centerFormat);
		}
		private void DrawCurrentTimeLabel(DateTime e, Graphics g, int x)
		{
			string text = e.ToString(CultureInfo.CurrentCulture);
			Brush brush = new SolidBrush(this.timeLabelColor);
			Brush brush2 = new SolidBrush(OBVENO.Types.ColorHelper.ColorConverter(this.Settings.AxisCurrentForeColor));
			int num = System.Convert.ToInt32(g.MeasureString(text, this.Axisfont).Width / 2f);
			Rectangle rectangle = new Rectangle(new Point(x - num, this.ПравыйНижнийУгол.Y + 6), new Size(2 * num + 3, this.ВысотаНижнейОси - 8));
			g.FillRectangle(brush, rectangle);
			g.DrawString(text, this.Axisfont, brush2, rectangle, this.centerFormat);
		}
	}
}
