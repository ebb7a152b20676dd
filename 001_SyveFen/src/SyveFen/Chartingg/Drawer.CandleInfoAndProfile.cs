/*
 * Paints the chart's text overlays and the horizontal price profile with GDI+. It covers a header
 * row with one candle's time, open, high, low, close and volume, time-axis grid lines and labels,
 * and a per-price-level cluster profile of either the selection candle or the histogram candle.
 * Every method reads shared state from Parameters, Data and GetLayout(). Rectangle fills go
 * through FillRectangleIfChanged, and text alignment uses the shared CenteredFormat, RightFormat
 * and LeftFormat objects. DrawCandleInfo and DrawClusterProfile catch and log any exception, so a
 * failure inside them does not propagate into the caller's paint pass. DrawTimeGridLine hands
 * bounds-checked candle times to DrawTimeAxisLabel, and GetClusterText turns one level's values
 * into a string.
 */
namespace SyveFen.Chartingg
{
	using OBVENO.Common.Logging;
	using OBVENO.Types;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Globalization;

	public partial class Drawer
	{
		/// <summary>
		/// Draws a single header row at the top-left of the surface for the candle whose index is
		/// Parameters.bottomMargin. Each value gets its own rectangle, placed left to right along y
		/// = 0.
		/// </summary>
		private void DrawCandleInfo(Graphics graphics)
		{
			try
			{
				// When Parameters.fontFamily holds any text, only that text is drawn, in the state
				// color, on a box 5 pixels wider than the measured text. The method then returns,
				// so no candle values appear in that state.
				if (Parameters.fontFamily != string.Empty)
				{
					SizeF stateSize = graphics.MeasureString(Parameters.fontFamily, Parameters.titleFont);
					Rectangle stateRect = new Rectangle(0, 0, (int)stateSize.Width + 5, (int)stateSize.Height);
					FillRectangleIfChanged(graphics, Parameters.Settings.BackGroundBrush, stateRect);
					graphics.DrawString(Parameters.fontFamily, Parameters.titleFont, new SolidBrush(ColorHelper.To(Parameters.Settings.StateColor)), stateRect);
					return;
				}
				if (!GetLayout().isEnabled)
				{
					return;
				}
				// Parameters.bottomMargin is used as a candle index, and this check plus the next
				// keep it within 0..Count-1. With an empty candle list, Count-1 is -1, so every
				// index returns here.
				if (Parameters.bottomMargin > Data.Candles.Count - 1)
				{
					return;
				}
				if (Parameters.bottomMargin < 0)
				{
					return;
				}
				SolidBrush textBrush = new SolidBrush(ColorHelper.To(Parameters.Settings.StateColor));
				// Candle times are shifted by Data.TimeZone hours before formatting. The time
				// label at the later DrawString call repeats this same conversion and format.
				DateTime beginTime = Data.Candles[Parameters.bottomMargin].BeginTime.AddHours(Data.TimeZone);
				SizeF timeSize = graphics.MeasureString(beginTime.ToString(ResourceStrings.LookupString(-1879444533)), Parameters.titleFont);
				// All four price columns share this width, which is measured from the open label
				// only. A longer high, low or close string is laid out inside the same box width.
				SizeF priceSize = graphics.MeasureString(ResourceStrings.LookupString(-1879444575) + Data.FormatPrice((double)Data.Candles[Parameters.bottomMargin].Open), Parameters.titleFont);
				int volume = Data.Candles[Parameters.bottomMargin].Volume;
				SizeF volumeSize = graphics.MeasureString(ResourceStrings.LookupString(-1879444568) + volume.ToString(CultureInfo.InvariantCulture), Parameters.titleFont);

				Rectangle timeRect = new Rectangle(0, 0, (int)timeSize.Width + 5, (int)timeSize.Height);
				// Example: time width 100, price width 60 and volume width 50 give a background
				// width of 25 + 100 + 4·60 + 50 = 415. The height is at least 16 pixels even for a
				// smaller font.
				Rectangle backgroundRect = new Rectangle(0, 0, (int)(25f + timeSize.Width + 4f * priceSize.Width + volumeSize.Width), Math.Max(16, (int)timeSize.Height));
				FillRectangleIfChanged(graphics, Parameters.Settings.BackGroundBrush, backgroundRect);

				graphics.DrawString(Data.Candles[Parameters.bottomMargin].BeginTime.AddHours(Data.TimeZone).ToString(ResourceStrings.LookupString(-1879444533)), Parameters.titleFont, textBrush, timeRect);
				// Columns are chained by integer rect widths. With a time width of 100 and a price
				// width of 60, the time box is 105 wide, so open starts at 105, high at 170, low
				// at 235, close at 300 and volume at 365.
				Rectangle openRect = new Rectangle(timeRect.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
				graphics.DrawString(ResourceStrings.LookupString(-1879444575) + Data.FormatPrice((double)Data.Candles[Parameters.bottomMargin].Open), Parameters.titleFont, textBrush, openRect);
				Rectangle highRect = new Rectangle(timeRect.Width + openRect.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
				graphics.DrawString(ResourceStrings.LookupString(-1879444577) + Data.FormatPrice((double)Data.Candles[Parameters.bottomMargin].High), Parameters.titleFont, textBrush, highRect);
				Rectangle lowRect = new Rectangle(timeRect.Width + 2 * openRect.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
				graphics.DrawString(ResourceStrings.LookupString(-1879444602) + Data.FormatPrice((double)Data.Candles[Parameters.bottomMargin].Low), Parameters.titleFont, textBrush, lowRect);
				Rectangle closeRect = new Rectangle(timeRect.Width + 3 * openRect.Width, 0, (int)priceSize.Width + 5, (int)priceSize.Height);
				graphics.DrawString(ResourceStrings.LookupString(-1879444595) + Data.FormatPrice((double)Data.Candles[Parameters.bottomMargin].Close), Parameters.titleFont, textBrush, closeRect);
				// The volume box gets 20 extra pixels instead of the 5 used for the other columns.
				Rectangle volumeRect = new Rectangle(timeRect.Width + 4 * openRect.Width, 0, (int)volumeSize.Width + 20, (int)volumeSize.Height);
				graphics.DrawString(ResourceStrings.LookupString(-1879444568) + Data.Candles[Parameters.bottomMargin].Volume.ToString(CultureInfo.InvariantCulture), Parameters.titleFont, textBrush, volumeRect);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879444620), ex);
			}
		}

		/// <summary>
		/// Draws one vertical grid line and, optionally, the time label beneath it at the same x.
		/// </summary>
		private void DrawTimeGridLine(int x, Pen pen, int candleIndex, Graphics graphics, bool drawLabel)
		{
			// The line runs from the top down to the layout's offset Y, and is drawn only when x
			// is left of the layout's offset X. The label is handled separately and does not
			// depend on this check.
			if (x < GetLayout().offsetPoint.X)
			{
				graphics.DrawLine(pen, new Point(x, 0), new Point(x, GetLayout().offsetPoint.Y));
			}
			// The label is skipped for any index outside the candle list, so callers may pass
			// positions that have no candle.
			if (drawLabel && candleIndex >= 0 && candleIndex < Data.Candles.Count)
			{
				DateTime time = Data.Candles[candleIndex].BeginTime.AddHours(Data.TimeZone);
				DrawTimeAxisLabel(time, graphics, x);
			}
		}

		/// <summary>
		/// Draws a marker for a session start: a 6-pixel tick below the offset Y, then a boxed,
		/// centered time label in the session line color on the axis background.
		/// </summary>
		private void DrawNewSessionLabel(DateTime time, Graphics graphics, int x)
		{
			Color lineColor = ColorHelper.To(Parameters.Settings.NewSessionLineColor);
			// A fully transparent session color disables the marker. Any other alpha is forced to
			// 255, so the tick, outline and text are always drawn opaque.
			if (lineColor.A == 0)
			{
				return;
			}
			if (lineColor.A != 255)
			{
				lineColor = Color.FromArgb(255, lineColor);
			}
			string text = time.ToString(CultureInfo.CurrentCulture);
			SolidBrush lineBrush = new SolidBrush(lineColor);
			SolidBrush backgroundBrush = new SolidBrush(ColorHelper.To(Parameters.Settings.AxisColor));
			// Convert.ToInt32 on a float rounds to the nearest even integer. Example: a measured
			// width of 81 gives 40.5, which rounds to 40, so the box spans x-40 with a width of
			// 83.
			int halfWidth = Convert.ToInt32(graphics.MeasureString(text, Parameters.titleFont).Width / 2f);
			graphics.DrawLine(new Pen(lineBrush), x, GetLayout().offsetPoint.Y, x, GetLayout().offsetPoint.Y + 6);
			// The box starts 6 pixels below the offset Y and is Parameters.defaultLength - 8 tall,
			// centered horizontally on x.
			Rectangle labelRect = new Rectangle(new Point(x - halfWidth, GetLayout().offsetPoint.Y + 6), new Size(2 * halfWidth + 3, Parameters.defaultLength - 8));
			FillRectangleIfChanged(graphics, backgroundBrush, labelRect);
			graphics.DrawRectangle(new Pen(lineBrush), labelRect);
			graphics.DrawString(text, Parameters.titleFont, lineBrush, labelRect, CenteredFormat);
		}

		/// <summary>
		/// Uses the same centered box geometry as the session label, but with no tick or outline.
		/// The fill is CurrentBarColor and the text uses the axis current-fore color.
		/// </summary>
		private void DrawTimeAxisLabel(DateTime time, Graphics graphics, int x)
		{
			string text = time.ToString(CultureInfo.CurrentCulture);
			SolidBrush backgroundBrush = new SolidBrush(CurrentBarColor);
			SolidBrush textBrush = new SolidBrush(ColorHelper.To(Parameters.Settings.AxisCurrentForeColor));
			int halfWidth = Convert.ToInt32(graphics.MeasureString(text, Parameters.titleFont).Width / 2f);
			Rectangle labelRect = new Rectangle(new Point(x - halfWidth, GetLayout().offsetPoint.Y + 6), new Size(2 * halfWidth + 3, Parameters.defaultLength - 8));
			FillRectangleIfChanged(graphics, backgroundBrush, labelRect);
			graphics.DrawString(text, Parameters.titleFont, textBrush, labelRect, CenteredFormat);
		}

		/// <summary>
		/// Builds the text for the level at row Parameters.topMargin. The candle is the selection
		/// candle when the price interval is Visible, and the histogram candle otherwise.
		/// </summary>
		private string GetClusterText()
		{
			Candle candle = Data.GetPriceInterval() == AllPriceInterval.Visible ? Data.SelectionCandle : Data.HistogramCandle;
			PriceInfo info = candle[Parameters.topMargin];
			// Returns an empty string when there is no data at the level or its volume is zero,
			// even if bid, ask or delta would be non-zero.
			if (info == null)
			{
				return string.Empty;
			}
			if (info.Vol == 0)
			{
				return string.Empty;
			}
			// Only Volume, BidAsk, Ticks and Delta produce text. Any other cluster type, such as
			// Ask or Bid, falls through to the empty string at the end.
			if (Parameters.clusterType == ClusterType.Volume)
			{
				int volume = info.Vol;
				return volume.ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879444614);
			}
			if (Parameters.clusterType == ClusterType.BidAsk)
			{
				return ResourceStrings.LookupString(-1879444626) + info.Bid.ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879444653) + info.Ask.ToString(CultureInfo.InvariantCulture);
			}
			if (Parameters.clusterType == ClusterType.Ticks)
			{
				return info.Ticks.ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879444665);
			}
			if (Parameters.clusterType == ClusterType.Delta)
			{
				return ResourceStrings.LookupString(-1879444663) + info.Delta.ToString(CultureInfo.InvariantCulture);
			}
			return string.Empty;
		}

		/// <summary>
		/// Draws a horizontal profile along the left edge of the plot area, one bar per visible
		/// price row. It then overlays value-area bands, a POC band and a cumulative bid/ask/delta
		/// strip, depending on the flags checked below.
		/// </summary>
		private void DrawClusterProfile(Graphics graphics)
		{
			try
			{
				// Nothing is drawn while Data reports a live source, or when big trades are not
				// enabled.
				if (Data.HasLiveSource())
				{
					return;
				}
				if (Parameters.showBigTrades)
				{
					Candle candle = Data.GetPriceInterval() == AllPriceInterval.Visible ? Data.SelectionCandle : Data.HistogramCandle;
					// The profile occupies 20% of the plot width, truncated. Every bar length
					// below is scaled against this width minus one.
					int width = (int)(GetLayout().plotArea.Width * 0.2);
					// maxValue starts as the largest level volume and is replaced by the matching
					// maximum for the Ask, Bid, Ticks and Delta types. For Delta it becomes the
					// positive maximum only, while delta bars use the larger of the two sides.
					int maxValue = candle.MaxVolLevel.Vol;
					int maxBid = candle.MaxBidLevel.Bid;
					int maxAsk = candle.MaxAskLevel.Ask;
					int maxNegativeDelta = Math.Abs(candle.MaxNegativeDeltaLevel.Delta);
					int maxPositiveDelta = candle.MaxPositiveDeltaLevel.Delta;
					int maxTicks = candle.MaxTickLevel.Ticks;
					if (Parameters.clusterType == ClusterType.Ask)
					{
						maxValue = maxAsk;
					}
					if (Parameters.clusterType == ClusterType.Bid)
					{
						maxValue = maxBid;
					}
					if (Parameters.clusterType == ClusterType.Ticks)
					{
						maxValue = maxTicks;
					}
					if (Parameters.clusterType == ClusterType.Delta)
					{
						maxValue = maxPositiveDelta;
					}

					Color histogramColor = ColorHelper.To(Parameters.Settings.HistogramColor);
					int[] valueArea = candle.GetValueArea();
					bool compact = false;
					// Starting row height is the pixel distance between rows gridStep and
					// gridStep+1, minus one, clamped to at least 1. A height of 3 or less switches
					// to compact mode, which draws polygon outlines instead of per-row rectangles.
					// Text is drawn only when the height is greater than 8.
					int rowHeight = Math.Abs(GetLayout().GetRowYClamped(Parameters.gridStep + 1, true, false) - GetLayout().GetRowYClamped(Parameters.gridStep, true, false)) - 1;
					if (rowHeight < 1)
					{
						rowHeight = 1;
					}
					if (rowHeight <= 3)
					{
						compact = true;
					}
					bool showText = rowHeight > 8;
					Font font = SettingsStorage.FitFont(Parameters.labelFont, rowHeight, graphics);
					Brush textBrush = new SolidBrush(ColorHelper.To(Parameters.Settings.HistogramTextColor));
					List<Point> outline = new List<Point>();
					List<Point> bidOutline = new List<Point>();
					SolidBrush deltaBrush = new SolidBrush(histogramColor);

					// Visits labelStep+1 rows starting at the first visible row, inclusive at both
					// ends.
					for (int index = 0; index <= Parameters.labelStep; index++)
					{
						int level = GetLayout().GetFirstVisibleRow() + index;
						int top = GetLayout().GetRowY(level, true) + 1;
						int previousTop = GetLayout().GetRowY(level - 1, true) + 1;
						// In normal mode each row's height is recomputed from the gap to the row
						// before it, so rows of uneven pixel spacing still fill their slot.
						// Compact mode keeps the starting height.
						if (!compact)
						{
							rowHeight = Math.Abs(previousTop - top) - 1;
							if (rowHeight < 1)
							{
								rowHeight = 1;
							}
						}
						PriceInfo info = candle[level];
						if (info == null)
						{
							continue;
						}

						// The percent only sets the gradient opacity. The bar length uses integer
						// arithmetic: with width 200, volume 37 and maxValue 120, 37·199 = 7363,
						// and 7363 / 120 gives 61 pixels, while the percent is about 30.8.
						double percent = info.Vol * 100d / maxValue;
						if (Parameters.clusterType == ClusterType.Volume || Parameters.clusterType == ClusterType.BidAsk)
						{
							int barWidth = Convert.ToInt32(info.Vol * (width - 1) / maxValue);
							if (!compact)
							{
								// For BidAsk the full-volume bar is painted in the ask color. The
								// bid bar painted later over the same origin leaves only the ask
								// share visible at its end.
								SolidBrush barBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(Parameters.clusterType == ClusterType.BidAsk ? AskColor : histogramColor, FadeColor, percent, 100, Parameters.showDelta);
								Rectangle barRect = new Rectangle(new Point(GetLayout().plotArea.X, top), new Size(barWidth, rowHeight));
								FillRectangleIfChanged(graphics, barBrush, barRect);
								if (Parameters.clusterType == ClusterType.Volume)
								{
									if (showText)
									{
										Rectangle textRect = new Rectangle(barRect.Location, new Size(100, rowHeight));
										graphics.DrawString(info.Vol.ToString(CultureInfo.InvariantCulture), font, textBrush, textRect, RightFormat);
									}
								}
							}
							else
							{
								outline.Add(new Point(GetLayout().plotArea.X + barWidth, previousTop));
								if (previousTop != top)
								{
									outline.Add(new Point(GetLayout().plotArea.X + barWidth, top));
								}
							}
						}
						else if (Parameters.clusterType == ClusterType.Ticks)
						{
							percent = info.Ticks * 100d / maxTicks;
							int barWidth = Convert.ToInt32(info.Ticks * (width - 1) / maxTicks);
							if (!compact)
							{
								SolidBrush barBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(histogramColor, FadeColor, percent, 100, Parameters.showDelta);
								// The level holding the maximum tick count is filled with the
								// solid histogram color instead of a gradient.
								if (maxTicks == info.Ticks)
								{
									barBrush = new SolidBrush(histogramColor);
								}
								Rectangle barRect = new Rectangle(new Point(GetLayout().plotArea.X, top), new Size(barWidth, rowHeight));
								FillRectangleIfChanged(graphics, barBrush, barRect);
								if (showText)
								{
									Rectangle textRect = new Rectangle(barRect.Location, new Size(100, rowHeight));
									graphics.DrawString(info.Ticks.ToString(CultureInfo.InvariantCulture), font, textBrush, textRect, RightFormat);
								}
							}
							else
							{
								outline.Add(new Point(barWidth + GetLayout().plotArea.X, previousTop));
								if (previousTop != top)
								{
									outline.Add(new Point(barWidth + GetLayout().plotArea.X, top));
								}
							}
						}
						else if (Parameters.clusterType == ClusterType.Delta)
						{
							int delta = info.Delta;
							int barWidth = 0;
							// Delta bars are scaled against the larger of the two side maxima, so
							// both sides share one pixel scale. Opacity is scaled against the
							// bar's own side maximum.
							int maxDelta = Math.Max(maxNegativeDelta, maxPositiveDelta);
							if (delta < 0 && maxNegativeDelta != 0)
							{
								percent = -info.Delta * 100d / maxNegativeDelta;
								deltaBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(BidColor, FadeColor, percent, 100, Parameters.showDelta);
								// With showVolume on, delta cells use a fixed 30 opacity level
								// instead of the computed percent.
								if (Parameters.showVolume)
								{
									deltaBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(BidColor, FadeColor, 30.0, 100, Parameters.showDelta);
								}
								barWidth = Convert.ToInt32(-info.Delta * (width - 1) / maxDelta);
							}
							if (delta > 0 && maxPositiveDelta != 0)
							{
								percent = info.Delta * 100d / maxPositiveDelta;
								deltaBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(AskColor, FadeColor, percent, 100, Parameters.showDelta);
								if (Parameters.showVolume)
								{
									deltaBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(AskColor, FadeColor, 30.0, 100, Parameters.showDelta);
								}
								barWidth = Convert.ToInt32(info.Delta * (width - 1) / maxDelta);
							}
							Rectangle barRect = new Rectangle(new Point(GetLayout().plotArea.X, top), new Size(barWidth, rowHeight));
							// With showVolume on, the bar becomes a fixed 50-pixel cell.
							// RightFormat is also replaced by CenteredFormat, so any later text
							// drawn with RightFormat, in this call and later ones, is centered.
							if (Parameters.showVolume)
							{
								barRect = new Rectangle(new Point(GetLayout().plotArea.X, top), new Size(50, rowHeight));
								RightFormat = CenteredFormat;
							}
							// deltaBrush persists across rows, but a zero-delta row is not filled,
							// so a stale brush from a previous row never paints it.
							if (delta != 0)
							{
								FillRectangleIfChanged(graphics, deltaBrush, barRect);
							}
							if (showText)
							{
								Rectangle textRect = new Rectangle(barRect.Location, new Size(100, rowHeight));
								graphics.DrawString(info.Delta.ToString(CultureInfo.InvariantCulture), font, textBrush, textRect, RightFormat);
							}
						}

						if (Parameters.clusterType == ClusterType.BidAsk)
						{
							// The bid bar is scaled by the same maxValue as the volume bar, so bid
							// and volume bars of one row share a scale.
							int bidWidth = Convert.ToInt32(info.Bid * (width - 1) / maxValue);
							if (!compact)
							{
								SolidBrush bidBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(BidColor, FadeColor, percent, 100, Parameters.showDelta);
								Rectangle bidRect = new Rectangle(new Point(GetLayout().plotArea.X, top), new Size(bidWidth, rowHeight));
								FillRectangleIfChanged(graphics, bidBrush, bidRect);
								if (showText)
								{
									Rectangle textRect = new Rectangle(bidRect.Location, new Size(100, rowHeight));
									// The text drawn over the bid bar is the level's total volume.
									graphics.DrawString(info.Vol.ToString(CultureInfo.InvariantCulture), font, textBrush, textRect, RightFormat);
								}
							}
							else
							{
								bidOutline.Add(new Point(bidWidth + GetLayout().plotArea.X, previousTop));
								if (previousTop != top)
								{
									bidOutline.Add(new Point(bidWidth + GetLayout().plotArea.X, top));
								}
							}
						}
						else
						{
							// The split point divides the profile width in proportion to the bid
							// and ask maxima. Example: width 200, maxBid 300 and maxAsk 100 give
							// 300·199/400 = 149, so splitX = X + 150, the bid area is 150 pixels
							// and the ask area 50.
							int splitX = GetLayout().plotArea.X + 1 + Convert.ToInt32(maxBid * (width - 1) / (maxAsk + maxBid));
							int bidAreaWidth = splitX - GetLayout().plotArea.X;
							int askAreaWidth = width - bidAreaWidth;
							double bidPercent = 0.0;
							double askPercent = 0.0;
							int bidWidth = 0;
							int askWidth = 0;
							int maxBidAsk = Math.Max(maxBid, maxAsk);
							if (Parameters.clusterType == ClusterType.BidAsk && maxBidAsk != 0)
							{
								bidPercent = info.Bid * 100d / maxBidAsk;
								askPercent = info.Ask * 100d / maxBidAsk;
								bidWidth = Convert.ToInt32(info.Bid * (bidAreaWidth - 1) / maxBidAsk);
								askWidth = Convert.ToInt32(info.Ask * (askAreaWidth - 1) / maxBidAsk);
							}
							// Both percents are floored at 50, so the gradient never goes below
							// the halfway opacity.
							if (askPercent < 50.0)
							{
								askPercent = 50.0;
							}
							if (bidPercent < 50.0)
							{
								bidPercent = 50.0;
							}
							SolidBrush bidBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(BidColor, FadeColor, bidPercent, 100, Parameters.showDelta);
							SolidBrush askBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(AskColor, FadeColor, askPercent, 100, Parameters.showDelta);
							Rectangle bidRect = new Rectangle(new Point(splitX - bidWidth, top), new Size(bidWidth, rowHeight));
							Rectangle askRect = new Rectangle(new Point(splitX, top), new Size(askWidth, rowHeight));
							// With showVolume on, the bid and ask cells become two fixed 50-pixel
							// cells side by side at the plot's left edge, drawn with a fixed 30
							// opacity level.
							if (Parameters.showVolume)
							{
								bidRect = new Rectangle(new Point(GetLayout().plotArea.X, top), new Size(50, rowHeight));
								askRect = new Rectangle(new Point(GetLayout().plotArea.X + 50, top), new Size(50, rowHeight));
								askBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(AskColor, FadeColor, 30.0, 100, Parameters.showDelta);
								bidBrush = (SolidBrush)ColorHelper.GetGradientBrushOpacility(BidColor, FadeColor, 30.0, 100, Parameters.showDelta);
							}
							if (info.Bid != 0)
							{
								FillRectangleIfChanged(graphics, bidBrush, bidRect);
							}
							if (info.Ask != 0)
							{
								FillRectangleIfChanged(graphics, askBrush, askRect);
							}
						}
					}

					// The polygon is closed by adding points at the plot's left edge at the first
					// and last Y. The stepped outline then encloses the area back to the axis.
					if (compact && outline.Count != 0)
					{
						outline.Insert(0, new Point(GetLayout().plotArea.X, outline[0].Y));
						outline.Add(new Point(GetLayout().plotArea.X, outline[outline.Count - 1].Y));
						SolidBrush fillBrush = deltaBrush;
						Color lineColor = histogramColor;
						// For BidAsk the outer polygon is filled in the ask color. The bid polygon
						// is filled afterwards on top of it, mirroring the rectangle order used in
						// normal mode.
						if (Parameters.clusterType == ClusterType.BidAsk)
						{
							lineColor = AskColor;
							fillBrush = new SolidBrush(AskColor);
						}
						Point[] points = outline.ToArray();
						graphics.FillPolygon(fillBrush, points);
						graphics.DrawPolygon(new Pen(lineColor), points);
						if (bidOutline.Count != 0)
						{
							Brush bidBrush = new SolidBrush(BidColor);
							bidOutline.Insert(0, new Point(GetLayout().plotArea.X, bidOutline[0].Y));
							bidOutline.Add(new Point(GetLayout().plotArea.X, bidOutline[bidOutline.Count - 1].Y));
							graphics.FillPolygon(bidBrush, bidOutline.ToArray());
						}
					}

					// valueArea holds two row values, and the bands are drawn only when both are
					// non-zero and showCluster is set.
					if (valueArea[0] != 0 && valueArea[1] != 0 && Parameters.showCluster)
					{
						System.Windows.Media.Color valueAreaMediaColor = Parameters.Settings.ValueAreaColor;
						// A fully opaque value-area color is lowered to an alpha of 100 so the
						// band does not hide the bars. This changes only the local copy of the
						// color.
						if (valueAreaMediaColor.A == 255)
						{
							valueAreaMediaColor.A = 100;
						}
						Color valueAreaColor = ColorHelper.To(valueAreaMediaColor);
						int lineY = GetLayout().GetRowY(valueArea[0], true);
						// An extended band spans the plot width minus the plot X. Otherwise it is
						// only as wide as the profile.
						int areaWidth = GetLayout().plotArea.Width - GetLayout().plotArea.X;
						if (!Parameters.Settings.ExtendValueArea)
						{
							areaWidth = width;
						}
						Rectangle areaRect = new Rectangle(new Point(GetLayout().plotArea.X, lineY + 1), new Size(areaWidth, rowHeight));
						// A band is drawn only when its bottom edge lies within the plot height.
						// Its label is drawn 15 pixels above the line, 28 pixels left of the
						// profile's right end.
						if (areaRect.Y + areaRect.Height <= GetLayout().plotArea.Height)
						{
							FillRectangleIfChanged(graphics, new SolidBrush(valueAreaColor), areaRect);
							graphics.DrawString(ResourceStrings.LookupString(-1879444676), Parameters.labelFont, new SolidBrush(valueAreaColor), GetLayout().plotArea.X + width - 28, lineY - 15);
						}
						lineY = GetLayout().GetRowY(valueArea[1], true);
						areaRect = new Rectangle(new Point(GetLayout().plotArea.X, lineY + 1), new Size(areaWidth, rowHeight));
						if (areaRect.Y + areaRect.Height <= GetLayout().plotArea.Height)
						{
							FillRectangleIfChanged(graphics, new SolidBrush(valueAreaColor), areaRect);
							graphics.DrawString(ResourceStrings.LookupString(-1879444702), Parameters.labelFont, new SolidBrush(valueAreaColor), GetLayout().plotArea.X + width - 28, lineY - 15);
						}
					}

					// The POC band marks the row at the candle's maximum-volume price, and is
					// drawn under the showGrid flag. It follows the same width and bottom-edge
					// rules as the value-area bands.
					if (Parameters.showGrid)
					{
						Color pocColor = ColorHelper.To(Parameters.Settings.PocColor);
						int pocY = GetLayout().GetRowY(candle.MaxVolumeLevelPrice, true);
						int pocWidth = GetLayout().plotArea.Width - GetLayout().plotArea.X;
						if (!Parameters.Settings.ExtendPoc)
						{
							pocWidth = width;
						}
						Rectangle pocRect = new Rectangle(new Point(GetLayout().plotArea.X, pocY + 1), new Size(pocWidth, rowHeight));
						if (pocRect.Y + pocRect.Height <= GetLayout().plotArea.Height)
						{
							FillRectangleIfChanged(graphics, new SolidBrush(pocColor), pocRect);
							graphics.DrawString(ResourceStrings.LookupString(-1879444696), Parameters.labelFont, new SolidBrush(pocColor), GetLayout().plotArea.X + width, pocY - 15);
						}
					}

					// The strip is skipped when bid plus ask is zero, which also keeps the ratio
					// below from dividing by zero.
					if (Parameters.Settings.ShowCumulativeValues && candle.Bid + candle.Ask != 0)
					{
						// Example: bid 300, ask 100 and width 200 give 1 + round(0.75·199 =
						// 149.25) = 150 for bid, and 50 for ask. The bid share always gets at
						// least 1 pixel.
						int bidWidth = 1 + Convert.ToInt32((double)candle.Bid / (double)(candle.Bid + candle.Ask) * (width - 1));
						int askWidth = width - bidWidth;
						// The 14-pixel strip starts 12 pixels above the plot bottom, so its lower
						// 2 pixels extend past the plot area.
						int barTop = GetLayout().plotArea.Y + GetLayout().plotArea.Height - 12;
						Rectangle bidRect = new Rectangle(new Point(GetLayout().plotArea.X, barTop), new Size(bidWidth, 14));
						FillRectangleIfChanged(graphics, (SolidBrush)ColorHelper.GetGradientBrushOpacility(BidColor, FadeColor, 30.0, 100, true), bidRect);
						Rectangle askRect = new Rectangle(new Point(GetLayout().plotArea.X + bidWidth, barTop), new Size(askWidth, 14));
						FillRectangleIfChanged(graphics, (SolidBrush)ColorHelper.GetGradientBrushOpacility(AskColor, FadeColor, 30.0, 100, true), askRect);
						graphics.DrawString(candle.Bid.ToString(CultureInfo.InvariantCulture), Parameters.labelFont, new SolidBrush(BidColor), bidRect, LeftFormat);
						graphics.DrawString(candle.Ask.ToString(CultureInfo.InvariantCulture), Parameters.labelFont, new SolidBrush(AskColor), askRect, RightFormat);
						// Delta is ask minus bid. Any non-positive delta, including zero, is
						// filled in the bid color, and the text is drawn with the background brush
						// so it contrasts with the fill.
						int delta = candle.Ask - candle.Bid;
						string deltaText = ResourceStrings.LookupString(-1879444663) + delta.ToString(CultureInfo.InvariantCulture);
						SizeF deltaSize = graphics.MeasureString(deltaText, Parameters.labelFont);
						Rectangle deltaRect = new Rectangle(new Point(askRect.X + askRect.Width, barTop), new Size((int)deltaSize.Width + 10, 14));
						FillRectangleIfChanged(graphics, delta > 0 ? new SolidBrush(AskColor) : new SolidBrush(BidColor), deltaRect);
						graphics.DrawString(ResourceStrings.LookupString(-1879444663) + delta.ToString(CultureInfo.InvariantCulture), Parameters.labelFont, Parameters.Settings.BackGroundBrush, deltaRect);
					}
				}
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879444706), ex);
			}
		}
	}
}
