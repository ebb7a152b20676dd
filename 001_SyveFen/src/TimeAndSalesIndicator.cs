/*
 * Keeps a rolling list of recent trade prints from the chart's instrument and paints them as a
 * time-and-sales strip that steps leftward from a start column, either as circles joined by a line
 * or as labelled rectangles. Two feed handlers fill the shared list under a lock: single-trade
 * updates overwrite the newest entry when ID and time match, and batch updates are appended and
 * trimmed. Redraw, registered with the main window on the first batch, adds null markers at most
 * once per speed interval and asks the chart to redraw. Draw walks the list newest-first and turns
 * each marker into a gap. Delete unregisters every handler.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using SyveFen.Alerts;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using ChartWindows;

public sealed class TimeAndSalesIndicator : SyveFen.Indicators.Indicator
{
	private readonly StringFormat stringFormat;

	private readonly ChartCore chart;

	/// <summary>
	/// Minimum milliseconds between Redraw passes. It is copied from the settings at construction
	/// and again on each settings change.
	/// </summary>
	private int speedInterval;

	/// <summary>
	/// Starts at DateTime.MinValue, so the first batch always runs the disposal check.
	/// </summary>
	private DateTime lastSubscriptionCheck;

	/// <summary>
	/// Stays true until the first batch registers Redraw. Delete reads false as the sign that
	/// Redraw must be removed.
	/// </summary>
	private bool registerRedraw;

	private DateTime lastRedraw;

	/// <summary>
	/// Shared by the feed handlers, Redraw and Draw, and locked on the list itself. Null entries
	/// are time markers written by Redraw.
	/// </summary>
	private readonly List<OBVENO.Types.BigTrade> trades;

	public TimeAndSalesIndicator(CandleCreator candleCreator, string name, SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings settings, ChartCore chart)
		: base(candleCreator, name, chart)
	{
		this.chart = chart;
		stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
		trades = new List<OBVENO.Types.BigTrade>();
		registerRedraw = true;
		Settings = settings.Clone();
		speedInterval = settings.SpeedInterval;
		// The change handler is attached to the clone, not to the settings object that was passed
		// in.
		Settings.OnChange += OnSettingsChanged;
		chart.Data.Instrument.AddBigTradesHandler(OnBigTrades);
		chart.Data.Instrument.AddTradeHandler(OnTrade);
	}

	private void OnTrade(OBVENO.Types.BigTrade e)
	{
		OBVENO.Types.BigTrade trade = chart.Parameters.ChartScale != 1 ? e.ScaleIt(chart.Parameters.ChartScale, chart.Parameters.ScaleByLowerValue) : e;
		try
		{
			// Finds the newest non-null entry, skipping Redraw's null markers, so an update still
			// matches its print after a marker has been appended.
			OBVENO.Types.BigTrade last = null;
			lock (trades)
			{
				for (var index = trades.Count - 1; index >= 0; index--)
					if (null != trades[index])
					{
						last = trades[index];
						break;
					}
			}

			// A matching ID and Time counts as a newer state of the same print, which overwrites
			// it in place instead of adding a row.
			if (last != null && trade.ID == last.ID && trade.Time == last.Time)
			{
				lock (trades)
				{
					for (var index = trades.Count - 1; index >= 0; index--)
						if (trades[index] != null)
						{
							trades[index] = trade;
							break;
						}
				}
			}
			else
			{
				lock (trades)
				{
					trades.Add(trade);
				}
			}

			SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings settings = (SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings)Settings;
			// The threshold is strict: with AlertFilter 100, a volume of 100 raises no alert and
			// 101 does. This check runs on every update, so a print that is replaced several times
			// can alert more than once.
			if (settings.UseAlerts && trade.CumulativeVol > settings.AlertFilter)
			{
				RaiseAlert(settings, trade.CumulativeVol, trade.FirstPrice, trade.Direction);
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message);
		}
	}

	/// <summary>
	/// The price arrives in ticks and is multiplied by minPriceStep. The result is formatted using
	/// the chart's fontName parameter as the format string, and direction picks both the text and
	/// the foreground colour.
	/// </summary>
	private void RaiseAlert(SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings e, int volume, int price, OBVENO.DataFeedsCore.TradeDirection direction)
	{
		try
		{
			Alert box = new Alert(chart.Parameters.instrumentTitle)
			{
				Instrument = chart.Data.Instrument.Name,
				Time = DateTime.Now,
				Message = string.Format(ResourceStrings.LookupString(-1879464376), volume, string.Format(chart.Parameters.fontName, price * chart.Parameters.minPriceStep), direction ==
					OBVENO.DataFeedsCore.TradeDirection.Buy ? ResourceStrings.LookupString(-1879444263) : ResourceStrings.LookupString(-1879444268)),
				ForeGround = direction == OBVENO.DataFeedsCore.TradeDirection.Buy ? e.buycolor : e.sellcolor,
				BackGround = e.AlertBGColor,
				SoundPath = e.AlertFile
			};
			AppSession.Alerts.ShowAlert(box);
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message);
		}
	}

	private void OnBigTrades(List<OBVENO.Types.BigTrade> e)
	{
		// Redraw is registered once, on the first batch rather than in the constructor.
		if (registerRedraw)
		{
			registerRedraw = false;
			ChartWindows.MainWindow.AddShutdownHandler(Redraw);
		}

		try
		{
			try
			{
				// At most every 30 seconds, checks whether the chart has been disposed. If it has,
				// both feed handlers are removed and the batch is dropped.
				if (DateTime.Now > lastSubscriptionCheck.AddSeconds(30))
				{
					lastSubscriptionCheck = DateTime.Now;
					if (chart.IsDisposed)
					{
						chart.Data.Instrument.RemoveBigTradesHandler(OnBigTrades);
						chart.Data.Instrument.RemoveTradeHandler(OnTrade);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}

			if (e.Count == 0)
			{
				return;
			}

			SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings settings =
				(SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings)Settings;
			var scaledTrades = new List<OBVENO.Types.BigTrade>();
			// Scaling and alerting happen before the lock is taken, so RaiseAlert never runs while
			// the list is held.
			foreach (var item in e)
			{
				var trade = chart.Parameters.ChartScale != 1 ? item.ScaleIt(chart.Parameters.ChartScale, chart.Parameters.ScaleByLowerValue) : item;
				scaledTrades.Add(trade);
				if (settings.UseAlerts && trade.CumulativeVol > settings.AlertFilter)
				{
					RaiseAlert(settings, trade.CumulativeVol, trade.FirstPrice, trade.Direction);
				}
			}

			lock (trades)
			{
				trades.AddRange(scaledTrades);
				// Once the list passes 3000 entries, the oldest 1000 are dropped, for example 3050
				// becomes 2050. Null markers count toward this cap.
				if (trades.Count > 3000)
				{
					trades.RemoveRange(0, 1000);
				}
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message);
		}
	}

	private void Redraw()
	{
		try
		{
			// Throttles redraws: with speedInterval 500, at most one marker is added and one
			// redraw is requested per 500 ms.
			if (DateTime.Now > lastRedraw.AddMilliseconds(speedInterval))
			{
				lastRedraw = DateTime.Now;
				lock (trades)
				{
					trades.Add(null);
				}

				if (chart != null)
				{
					if (chart.IsDisposed) return;
					chart.DrawNow(ChartControl.ChartChangedArgs.Indicators);
				}
			}
		}
		catch
		{
		}
	}

	public override void Draw(Graphics e, IPanel g, ChartLayout i, TimeAndSalesSettings o)
	{
		try
		{
			// Paints nothing when the chart data reports a live source.
			if (chart.Data.HasLiveSource()) return;
			SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings settings =
				(SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings)Settings;
			if (i.GetCurrentRow() < 0) return;
			// With LinkingToBar the strip is anchored at the current row position; otherwise it
			// starts at the right edge of the plot area.
			var startX = settings.LinkingToBar ? i.GetCurrentRow() : i.plotArea.Width;
			var items = trades;
			var count = -1;
			var points = new List<Point>();
			var shapes = new List<ShapeStyle>();
			var regions = new List<BrushedRegion>();
			OBVENO.Types.BigTrade previous = null;
			var x = startX - settings.Offset;
			var row = o.gridStep + o.labelStep / 2;
			// Pixel height of one price row, taken as the difference between two adjacent row
			// positions.
			var rowHeight = i.GetRowY(row + 1, true) - i.GetRowY(row + 2, true);
			var textBrush = new SolidBrush(settings.textColor);
			var sellBrush = new SolidBrush(settings.SellColor);
			var buyBrush = new SolidBrush(settings.BuyColor);
			var firstY = 0;
			// Walks newest-first, so trades fan out to the left of the anchor in order of age.
			for (var index = items.Count - 1; index >= 0; index--)
			{
				var trade = items[index];
				if (trade == null)
				{
					x -= 2;
					continue;
				}

				// Bigness uses >= Filter, whereas alerts use > AlertFilter.
				var isBig = trade.CumulativeVol >= settings.Filter;
				if (!settings.ShowSmallTrades && !isBig)
				{
					continue;
				}

				// Consecutive small trades at the same price (circles), or with the same first and
				// last price (rectangles), collapse into the newest one. The others only advance
				// previous.
				if (settings.CombineSmallTrades && !isBig && previous != null)
				{
					if (settings.Mode == SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings.VisualMode.Circles &&
						previous.FirstPrice == trade.FirstPrice)
					{
						previous = trade;
						continue;
					}

					if (settings.Mode == SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings.VisualMode.Rectangles && previous.FirstPrice == trade.FirstPrice &&
						previous.LastPrice == trade.LastPrice)
					{
						previous = trade;
						continue;
					}
				}

				previous = trade;
				// count starts at -1, so the first drawn trade sits at offset 0.
				count++;
				var left = 0;
				var brush = trade.Direction == OBVENO.DataFeedsCore.TradeDirection.Sell ? sellBrush : buyBrush;
				if (settings.Mode == SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings.VisualMode.Circles)
				{
					// A big trade bumps count a second time and so takes two slots. With Spacing
					// 10, a big trade at x pushes the next trade to x-20.
					left = x - count * settings.Spacing;
					var y = i.GetRowY(items[index].FirstPrice, false);
					if (firstY == 0)
					{
						firstY = y;
					}

					points.Add(new Point(left, y));
					var shapeList = shapes;
					var shape = new ShapeStyle();
					shape.Fill = brush;
					// Y holds the horizontal position and X the vertical one, and the drawing code
					// below reads them the same way.
					shape.Y = left;
					shape.X = y;
					// Thickness carries the volume label for big trades. Zero marks a small dot.
					shape.Thickness = isBig ? trade.CumulativeVol : 0;
					shapeList.Add(shape);
					if (isBig)
					{
						count++;
					}
				}
				else
				{
					// Small prints are 3 px wide, and big ones are their label width plus 4. Each
					// rectangle starts at the new x after stepping left by its width plus Spacing.
					var width = 3;
					var text = string.Empty;
					if (isBig)
					{
						text = trade.CumulativeVol.ToString(CultureInfo.InvariantCulture);
						width = (int)e.MeasureString(text, o.labelFont).Width + 4;
					}

					x -= width + settings.Spacing;
					if (left < 0) break;
					left = x;
					var top = i.GetRowY(items[index].Maxprice, true);
					// A rectangle spans PriceCount rows and is never shorter than 11 px.
					var height = Math.Max(11, rowHeight * trade.PriceCount);
					var regionList = regions;
					var region = new BrushedRegion();
					region.Fill = brush;
					region.Bounds = new Rectangle(x, top, width, height);
					region.Text = text;
					regionList.Add(region);
				}

				// Stops once a trade's position falls off the left edge.
				if (left < 0)
				{
					break;
				}
			}

			// With more than two points, an anchor point at the start column and the newest
			// trade's height is prepended, so the line begins at the anchor.
			if (points.Count > 2) points.Insert(0, new Point(startX - settings.Offset, firstY));
			if (settings.Mode == SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings.VisualMode.Circles)
			{
				// The line is drawn only when there are at least three trades plus the anchor.
				if (points.Count > 3)
					using (var linePen = new Pen(settings.LineColor, settings.width))
						e.DrawLines(linePen, points.ToArray());
				// Small dots are 4×4 px. Dots whose top lies below the plot area are skipped.
				foreach (var shape in shapes.Where(s => s.Thickness == 0))
				{
					if (shape.X + 1 <= i.plotArea.Height)
					{
						e.FillEllipse(shape.Fill, shape.Y - 2, shape.X - 2, 4, 4);
						using (var pen = new Pen(shape.Fill))
							e.DrawEllipse(pen, shape.Y - 2, shape.X - 2, 4, 4);
					}
				}

				shapes = shapes.Where(s => s.Thickness != 0).ToList();
				// Iterating in reverse paints the oldest circles first, so newer circles overlap
				// older ones. The radius is 0.6 of the label width.
				for (var index = shapes.Count - 1; index >= 0; index--)
				{
					var shape = shapes[index];
					if (shape.X + 1 <= i.plotArea.Height)
					{
						var text = shape.Thickness.ToString(CultureInfo.InvariantCulture);
						var radius = (int)(e.MeasureString(text, o.labelFont).Width * 0.6);
						var bounds = new Rectangle(shape.Y - radius, shape.X - radius, 2 * radius, 2 * radius);
						e.FillEllipse(shape.Fill, bounds);
						using (var pen = new Pen(shape.Fill))
							e.DrawEllipse(pen, bounds);
						e.DrawString(text, o.labelFont, textBrush, bounds, stringFormat);
					}
				}
			}
			else
			{
				for (var index = regions.Count - 1; index >= 0; index--)
				{
					var region = regions[index];
					if (region.Bounds.Y + 1 <= i.plotArea.Height)
					{
						e.FillRectangle(region.Fill, region.Bounds);
						if (region.Text != string.Empty && region.Bounds.Height > 10)
						{
							e.DrawString(region.Text, o.labelFont, textBrush, region.Bounds, stringFormat);
						}
					}
				}
			}

			textBrush.Dispose();
			sellBrush.Dispose();
			buyBrush.Dispose();
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message);
		}
	}

	/// <summary>
	/// Redraw is removed only if it was registered. The feed handlers are removed next, and
	/// base.Delete runs last.
	/// </summary>
	public override void Delete()
	{
		try
		{
			if (!registerRedraw)
			{
				ChartWindows.MainWindow.RemoveShutdownHandler(Redraw);
			}
		}
		catch
		{
		}

		try
		{
			chart.Data.Instrument.RemoveBigTradesHandler(OnBigTrades);
			chart.Data.Instrument.RemoveTradeHandler(OnTrade);
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message);
		}

		base.Delete();
	}

	private void OnSettingsChanged(object sender, EventArgs e)
	{
		// Picks up the new throttle interval before refreshing, so the next Redraw uses it.
		speedInterval = ((SyveFen.Indicators.IndicatorsParameters.OrderFlowIndicatorSettings)Settings).SpeedInterval;
		Refresh();
	}
}
