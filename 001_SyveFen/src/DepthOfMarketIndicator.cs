/*
 * Draws a depth-of-market ladder beside the price axis from live ask and bid levels, plus an
 * optional bar that splits total ask volume against total bid volume. The constructor registers
 * OnMarketDepth with the instrument's depth feed and raises its listener count, and Delete undoes
 * both. Each depth update copies the book's ask and bid snapshots into fields and asks the chart
 * to redraw. CalculateBar keeps the highest ask and lowest bid on the newest bar only, and Draw
 * turns the copied levels into volume bars. If the constructor rejects the instrument,
 * CalculateBar, Draw and Delete skip their own work.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using ChartWindows;

public sealed class DepthOfMarketIndicator : Indicator
{
	public DepthOfMarketIndicator(CandleCreator chart, string name, DOMSettings settings, ChartCore chartCore) : base(chart, name, chartCore)
	{
		this.instrument = chartCore.Data.Instrument;
		// A missing instrument, or an option whose InstrumentType is America, counts as
		// unsupported; in that case no handler, series or settings are set up.
		bool unsupported = this.instrument == null || (this.instrument.SecType == SecType.Option && this.instrument.InstrumentType == SyveFen.InstrumentType.America);
		if (unsupported)
		{
			this.enabled = false;
		}
		else
		{
			Instrument2 depthInstrument = chartCore.Data.Instrument;
			// Raised by one here and lowered by one in Delete, so the two calls must stay paired.
			depthInstrument.SetListenerCount(depthInstrument.GetListenerCount() + 1);
			List<DataSeries> dataSerieses = base.DataSerieses;
			// CalculateBar fills series 0 with the scaled highest ask and series 1 with the scaled
			// lowest bid; both series are hidden overlays on the price panel.
			DataSeries dataSeries = new DataSeries
			{
				OverlayOnPrice = true,
				VisualType = VisualMode.Hide
			};
			dataSerieses.Add(dataSeries);
			List<DataSeries> dataSerieses2 = base.DataSerieses;
			DataSeries dataSeries2 = new DataSeries
			{
				OverlayOnPrice = true,
				VisualType = VisualMode.Hide
			};
			dataSerieses2.Add(dataSeries2);
			base.UseScale = settings.UseScale;
			// Works on a clone of the passed settings; OnSettingsChanged follows edits made to
			// that clone.
			base.Settings = settings.Clone();
			base.Settings.OnChange += this.OnSettingsChanged;
			base.Chart.Data.Instrument.AddDepthHandler(new DepthEventsHandler(this.OnMarketDepth));
		}
	}

	private void OnMarketDepth(List<OBVENOMarketDepthEventArgs> e)
	{
		try
		{
			// A null snapshot keeps the previously stored list, so Draw goes on showing the last
			// known book.
			List<OBVENOMarketDepthEventArgs> askList = Chart.Data.Instrument.Depth.TryGetAsksSnapshot();
			if (askList != null)
			{
				this.asks = askList;
			}
			List<OBVENOMarketDepthEventArgs> bidList = Chart.Data.Instrument.Depth.TryGetBidsSnapshot();
			if (bidList != null)
			{
				this.bids = bidList;
			}
			int maxPrice = Chart.Data.Instrument.Depth.HighestAskPrice();
			int minPrice = Chart.Data.Instrument.Depth.LowestBidPrice();
			// Because && binds tighter than ||, this is true whenever the lowest bid is below
			// gridStep. It is also true when scaling is on, НомерПоследнейСвечки is the last
			// candle index, labels are hidden and the highest ask exceeds gridStep plus labelStep.
			// A true result requests a NewHighLow redraw instead of the plain indicator redraw.
			bool outOfRange = base.UseScale && Chart.Parameters.НомерПоследнейСвечки == Candles.Count - 1 && !Chart.Parameters.showLabels && maxPrice > Chart.Parameters.gridStep + Chart.Parameters.labelStep || minPrice < Chart.Parameters.gridStep;
			if (outOfRange)
			{
				Chart.DrawNow(ChartControl.ChartChangedArgs.NewHighLow);
				return;
			}
		}
		catch (Exception ex)
		{
			// Errors are only logged, and control falls through to the ordinary indicator redraw.
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
		}
		Chart.DrawNow(ChartControl.ChartChangedArgs.Indicators);
	}

	public override void CalculateBar(int i)
	{
		bool disabled = !this.enabled;
		if (!disabled)
		{
			this.lastClose = base.Candles[i].Close;
			bool hasPrevious = i > 0;
			if (hasPrevious)
			{
				// Clears the previous bar's range and depth values, so only the newest bar carries
				// them.
				base.MaxMinValues[i - 1] = new MaxMin();
				base.DataSerieses[0].GetValue(i - 1).value = 0.0;
				base.DataSerieses[1].GetValue(i - 1).value = 0.0;
			}
			else
			{
				// Bar 0 has nothing before it to clear, so the snapshots are pulled once here and
				// asks and bids can be filled before the first feed event.
				this.OnMarketDepth(null);
			}
			MaxMin maxMin = base.GetMaxMin(i);
			bool manualRange = !base.Chart.Data.IsHistoryOnly;
			if (manualRange)
			{
				// With live data, the bar's range becomes the current highest ask and lowest bid
				// after scaling.
				maxMin.Maximum = Chart.Parameters.ScaleValue(base.Chart.Data.Instrument.Depth.HighestAskPrice());
				maxMin.Minimum = Chart.Parameters.ScaleValue(base.Chart.Data.Instrument.Depth.LowestBidPrice());
			}
			Value value = base.DataSerieses[0].GetValue(i);
			value.value = Chart.Parameters.ScaleValue(base.Chart.Data.Instrument.Depth.HighestAskPrice());
			Value value2 = base.DataSerieses[1].GetValue(i);
			value2.value = Chart.Parameters.ScaleValue(base.Chart.Data.Instrument.Depth.LowestBidPrice());
		}
	}

	public override void Draw(Graphics graphics, IPanel panel, ChartLayout scale, TimeAndSalesSettings container)
	{
		bool disabled = !this.enabled;
		if (disabled)
		{
			return;
		}
		DOMSettings domsettings = (DOMSettings)base.Settings;
		// Drawing goes ahead only when HasLiveSource() is false, the data is not history-only, and
		// container.minTradeSize equals the last candle index.
		if (Chart.Data.HasLiveSource() || Chart.Data.IsHistoryOnly || container.minTradeSize != Candles.Count - 1)
		{
			return;
		}
		// Without custom row heights, the ladder is drawn only at ChartScale 1.
		if (Chart.Parameters.ChartScale != 1 && domsettings.CustomPriceLevelsHeight == 0)
		{
			return;
		}
		try
		{
			int width = domsettings.Width;
			int proportion = Chart.Data.Instrument.Depth.maxVolume;
			// If a best level is missing, 0 is used as its reference price.
			int bestAsk = 0;
			if (Chart.Data.Instrument.Depth.BestAsk() != null)
			{
				bestAsk = Chart.Data.Instrument.Depth.BestAsk().price;
			}
			int bestBid = 0;
			if (Chart.Data.Instrument.Depth.BestBid() != null)
			{
				bestBid = Chart.Data.Instrument.Depth.BestBid().price;
			}
			// Custom-height rows are placed relative to this Y, which is taken one price step
			// above the last close.
			int customTop = scale.GetRowY(this.lastClose + 1, false) - domsettings.CustomPriceLevelsHeight;
			bool askLockTaken = false;
			List<OBVENOMarketDepthEventArgs> askList;
			try
			{
				// Each list is copied under its lock, so the loops below iterate their own copies
				// and not the fields that OnMarketDepth replaces.
				Monitor.Enter(this.askLock, ref askLockTaken);
				askList = this.asks.GetRange(0, this.asks.Count);
			}
			finally
			{
				if (askLockTaken)
				{
					Monitor.Exit(this.askLock);
				}
			}
			List<OBVENOMarketDepthEventArgs> bidList;
			bool bidLockTaken = false;
			try
			{
				Monitor.Enter(this.bidLock, ref bidLockTaken);
				bidList = this.bids.GetRange(0, this.bids.Count);
			}
			finally
			{
				if (bidLockTaken)
				{
					Monitor.Exit(this.bidLock);
				}
			}
			bool hasLevels = Chart.Data.Instrument.Depth.bidCount != 0 && Chart.Data.Instrument.Depth.askCount != 0;
			if (hasLevels)
			{
				// Average bid level volume plus average ask level volume; for example, bid volume
				// 400 over 4 levels and ask volume 600 over 3 give 100 + 200 = 300. Without levels
				// on both sides, the book's maxVolume stays in use.
				proportion = Chart.Data.Instrument.Depth.bidVolume / Chart.Data.Instrument.Depth.bidCount + Chart.Data.Instrument.Depth.askVolume / Chart.Data.Instrument.Depth.askCount;
			}
			bool fixedProportion = !domsettings.AutoProportion;
			if (fixedProportion)
			{
				proportion = domsettings.Proportion;
			}
			// Row height used only for font sizing, clamped to at least one pixel.
			int defaultRowHeight = Convert.ToInt32(Chart.Parameters.ВысотаСтрок);
			if (defaultRowHeight < 1)
			{
				defaultRowHeight = 1;
			}
			Rectangle fontBounds = new Rectangle(default(Point), new Size(width, (domsettings.CustomPriceLevelsHeight != 0) ? domsettings.CustomPriceLevelsHeight : defaultRowHeight));
			// The ask background runs from the panel top down to the row Y of bestAsk - 1; the bid
			// background runs from the bestBid row to the plot bottom.
			int askBottom = scale.GetRowY(bestAsk - 1, true) + 1;
			int top = scale.anchorPoint.Y;
			int bidTop = scale.GetRowY(bestBid, true) + 1;
			int bottom = scale.plotArea.Height;
			Rectangle rectangle = new Rectangle(new Point(scale.anchorPoint.X - width, top), new Size(width, askBottom - top));
			graphics.FillRectangle(new SolidBrush(ColorHelper.To(domsettings.sellbg)), rectangle);
			rectangle = new Rectangle(new Point(scale.anchorPoint.X - width, bidTop), new Size(width, bottom - bidTop));
			graphics.FillRectangle(new SolidBrush(ColorHelper.To(domsettings.BidBackground)), rectangle);
			SolidBrush textBrush = new SolidBrush(domsettings.TextColor);
			foreach (OBVENOMarketDepthEventArgs ask in askList)
			{
				// A level is drawn when custom heights are set, or when its price is above
				// container.gridStep and not above container.depthLevels.
				if (domsettings.CustomPriceLevelsHeight != 0 || ask.price > container.gridStep && ask.price <= container.depthLevels)
				{
					int rowY;
					int rowHeight;
					if (domsettings.CustomPriceLevelsHeight == 0)
					{
						rowY = scale.GetRowY(ask.price, true) + 1;
						// Row height is the pixel gap between this price and the one below it,
						// less one pixel, with a floor of one.
						rowHeight = Math.Abs(scale.GetRowY(ask.price, true) - scale.GetRowY(ask.price - 1, true)) - 1;
						if (rowHeight < 1)
						{
							rowHeight = 1;
						}
					}
					else
					{
						// Custom rows step from customTop in whole row heights: with bestAsk 100
						// and height 10, an ask at 102 sits at customTop - 20.
						rowY = customTop - (ask.price - bestAsk) * domsettings.CustomPriceLevelsHeight;
						rowHeight = domsettings.CustomPriceLevelsHeight;
					}
					// Bar length scales volume against proportion; for example, volume 150 with
					// width 120 and proportion 300 gives 60 pixels. A zero proportion throws, and
					// the catch below ends this draw.
					int barWidth = ask.Volume * width / proportion;
					if (ask.price == bestAsk)
					{
						rectangle = new Rectangle(new Point(scale.anchorPoint.X - width, rowY), new Size(width, rowHeight));
						graphics.FillRectangle(new SolidBrush(ColorHelper.To(domsettings.BestAskBackGround)), rectangle);
					}
					rectangle = new Rectangle(new Point(scale.anchorPoint.X - barWidth, rowY), new Size(barWidth, rowHeight));
					StringFormat format = DrawingHelpers.NoWrapRightStringFormat;
					// Right-to-left bars grow leftwards from the axis with right-aligned text.
					// Otherwise they start at the column's left edge, are capped at the column
					// width and get left-aligned text.
					if (!domsettings.RightToLeft)
					{
						barWidth = Math.Min(barWidth, width);
						rectangle = new Rectangle(new Point(scale.anchorPoint.X - width, rowY), new Size(barWidth, rowHeight));
						format = DrawingHelpers.NoWrapLeftStringFormat;
					}
					graphics.FillRectangle(new SolidBrush(domsettings.SellColor), rectangle);
					rectangle = new Rectangle(new Point(scale.anchorPoint.X - width, rowY), new Size(width, rowHeight));
					// Font size comes from the row bounds and the digit count of proportion, and
					// is capped at 13 pixels.
					graphics.DrawString(ask.Volume.ToString(CultureInfo.InvariantCulture), this.GetFont(fontBounds, proportion.ToString(CultureInfo.InvariantCulture).Length, 13, container.labelFont.FontFamily), textBrush, rectangle, format);
				}
			}
			foreach (OBVENOMarketDepthEventArgs bid in bidList)
			{
				if (domsettings.CustomPriceLevelsHeight != 0 || bid.price > container.gridStep && bid.price <= container.depthLevels)
				{
					int rowY;
					int rowHeight;
					if (domsettings.CustomPriceLevelsHeight == 0)
					{
						rowY = scale.GetRowY(bid.price, true) + 1;
						rowHeight = Math.Abs(scale.GetRowY(bid.price, true) - scale.GetRowY(bid.price - 1, true)) - 1;
						if (rowHeight < 1)
						{
							rowHeight = 1;
						}
					}
					else
					{
						// Bid rows in custom mode are offset from bestAsk too: with bestAsk 100
						// and height 10, a bid at 98 sits at customTop + 20.
						rowY = customTop - (bid.price - bestAsk) * domsettings.CustomPriceLevelsHeight;
						rowHeight = domsettings.CustomPriceLevelsHeight;
					}
					int barWidth = bid.Volume * width / proportion;
					if (bid.price == bestBid)
					{
						rectangle = new Rectangle(new Point(scale.anchorPoint.X - width, rowY), new Size(width, rowHeight));
						graphics.FillRectangle(new SolidBrush(ColorHelper.To(domsettings.BestBidBackGround)), rectangle);
					}
					rectangle = new Rectangle(new Point(scale.anchorPoint.X - barWidth, rowY), new Size(barWidth, rowHeight));
					StringFormat format = DrawingHelpers.NoWrapRightStringFormat;
					if (!domsettings.RightToLeft)
					{
						barWidth = Math.Min(barWidth, width);
						rectangle = new Rectangle(new Point(scale.anchorPoint.X - width, rowY), new Size(barWidth, rowHeight));
						format = DrawingHelpers.NoWrapLeftStringFormat;
					}
					graphics.FillRectangle(new SolidBrush(domsettings.BuyColor), rectangle);
					rectangle = new Rectangle(new Point(scale.anchorPoint.X - width, rowY), new Size(width, rowHeight));
					graphics.DrawString(bid.Volume.ToString(CultureInfo.InvariantCulture), this.GetFont(fontBounds, proportion.ToString(CultureInfo.InvariantCulture).Length, 13, container.labelFont.FontFamily), textBrush, rectangle, format);
				}
			}
			if (!domsettings.ShowCumulativeValues)
			{
				return;
			}
			// The cumulative bar spans the rightmost 20% of the plot width and sits 13 pixels high
			// at the bottom edge.
			width = Convert.ToInt32(scale.plotArea.Width * 0.2);
			if (Chart.Data.Instrument.Depth.bidCount + Chart.Data.Instrument.Depth.askCount != 0)
			{
				// The bar is split by volume share: a 100-pixel bar with bid 300 and ask 100 gives
				// the bid part 300 * 99 / 400, about 74 pixels, and the ask part the rest. The ask
				// part sits on the left and the bid part flush right.
				int bidShare = Convert.ToInt32(Chart.Data.Instrument.Depth.bidVolume * (width - 1) / (Chart.Data.Instrument.Depth.askVolume + Chart.Data.Instrument.Depth.bidVolume));
				int askShare = Convert.ToInt32(width - bidShare);
				int barY = scale.plotArea.Y + scale.plotArea.Height - 13;
				rectangle = new Rectangle(new Point(Convert.ToInt32(scale.plotArea.Width - width), barY), new Size(askShare, 13));
				graphics.FillRectangle(ColorHelper.GetGradientBrushOpacility(domsettings.SellColor, ColorHelper.To(container.Settings.BackGround), 30.0, 100, true), rectangle);
				Rectangle bidRectangle = new Rectangle(new Point(scale.plotArea.Width - bidShare, barY), new Size(bidShare, 13));
				graphics.FillRectangle(ColorHelper.GetGradientBrushOpacility(domsettings.BuyColor, ColorHelper.To(container.Settings.BackGround), 30.0, 100, true), bidRectangle);
				graphics.DrawString(Chart.Data.Instrument.Depth.askVolume.ToString(CultureInfo.InvariantCulture), container.labelFont, new SolidBrush(domsettings.SellColor), rectangle, DrawingHelpers.NoWrapRightStringFormat);
				graphics.DrawString(Chart.Data.Instrument.Depth.bidVolume.ToString(CultureInfo.InvariantCulture), container.labelFont, new SolidBrush(domsettings.BuyColor), bidRectangle, DrawingHelpers.NoWrapLeftStringFormat);
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
		}
	}

	public override void Delete()
	{
		bool disabled = !this.enabled;
		if (!disabled)
		{
			try
			{
				// A new delegate for the same method and target matches the registered one, so
				// this removes it. Failures are swallowed so that base.Delete still runs.
				this.instrument.RemoveDepthHandler(new DepthEventsHandler(this.OnMarketDepth));
				Instrument2 depthInstrument = this.instrument;
				depthInstrument.SetListenerCount(depthInstrument.GetListenerCount() - 1);
			}
			catch
			{
			}
		}
		base.Delete();
	}

	private Font GetFont(Rectangle bounds, int digits, int defaultFontSize, FontFamily family)
	{
		// Starts one pixel below the row height, then caps by width: width / 2.8 for more than
		// three digits and width / 2.3 otherwise. For example, width 56 with three digits allows
		// 24. The result is then kept between 2 and defaultFontSize.
		int size = bounds.Height - 1;
		if (digits > 3)
		{
			if (size > bounds.Width / 2.8)
			{
				size = Convert.ToInt32(bounds.Width / 2.8);
			}
		}
		else if (size > bounds.Width / 2.3)
		{
			size = Convert.ToInt32(bounds.Width / 2.3);
		}
		if (size < 2)
		{
			size = 2;
		}
		if (size > defaultFontSize)
		{
			size = defaultFontSize;
		}
		return new Font(family, (float)size, FontStyle.Regular, GraphicsUnit.Pixel, 204);
	}

	private void OnSettingsChanged(object sender, EventArgs args)
	{
		// Re-reads UseScale from the changed settings before refreshing.
		base.UseScale = ((DOMSettings)base.Settings).UseScale;
		this.Refresh();
	}

	private Instrument2 instrument;

	/// <summary>
	/// Close of the last calculated bar; Draw places custom-height rows relative to the price one
	/// step above it.
	/// </summary>
	private int lastClose;

	/// <summary>
	/// Draw holds these while it copies asks and bids.
	/// </summary>
	private readonly object askLock = new object();

	private readonly object bidLock = new object();

	/// <summary>
	/// These start empty, so Draw has lists to copy before the first depth update.
	/// </summary>
	private List<OBVENOMarketDepthEventArgs> bids = new List<OBVENOMarketDepthEventArgs>();

	private List<OBVENOMarketDepthEventArgs> asks = new List<OBVENOMarketDepthEventArgs>();

	/// <summary>
	/// Cleared in the constructor for unsupported instruments.
	/// </summary>
	private bool enabled = true;
}
