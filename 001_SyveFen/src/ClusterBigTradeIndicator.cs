/*
 * Computes and draws per-candle big-trade statistics under a cluster chart. Large trades arrive
 * first as a history batch through the MarketEventHub subscription and later as live batches
 * through the instrument's handler. Each trade's volume and print count is added to one of four
 * raw series; nine derived series are then recomputed for that candle. Init runs on the first
 * CalculateBar call, and Draw stays silent until the history batch has been applied and _tick is
 * set. Delete unregisters the live handler.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SyveFen.Chartingg;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using ChartWindows;

public sealed class ClusterBigTradeIndicator : SyveFen.Indicators.Indicator
{
	/// <summary>
	/// Chart this indicator belongs to; supplies candle history, the disposal state and redraw
	/// requests.
	/// </summary>
	private ChartCore? _chart;

	private Instrument2? _instrument;

	private readonly object _locker = new object();

	/// <summary>
	/// Created per instrument in the constructor; it receives the history request and carries the
	/// tracked index passed to RequestBigTrades.
	/// </summary>
	private MarketEventHub? _aggregator;

	/// <summary>
	/// True until the first CalculateBar call, so Init, and with it the subscription and history
	/// request, runs once per instance.
	/// </summary>
	private bool _init = true;

	/// <summary>
	/// Zero until the first history callback arrives; that first callback only triggers a fresh
	/// request and is not applied.
	/// </summary>
	private int _lastUpdate;

	/// <summary>
	/// Time of the last disposal check in RequestBigTrade; used to run that check at most once
	/// every 10 seconds.
	/// </summary>
	private DateTime _lastDraw;

	/// <summary>
	/// Set once a history batch has been applied; Draw returns immediately while it is false.
	/// </summary>
	private bool _tick;

	public ClusterBigTradeIndicator(CandleCreator instance, string assetiD, MarketInterestSettings settings, ChartCore chart)
		: base(instance, assetiD)
	{
		_chart = chart;
		_instrument = chart.Data.Instrument;
		_aggregator = new MarketEventHub(_instrument);
		// Thirteen series are added, and the code addresses them by position. Indexes 0–3 hold
		// accumulated big ask volume, big bid volume, ask prints and bid prints. Indexes 4–12 hold
		// the derived values from CalcAdditional, in the same order as the rows in Draw. Adding or
		// reordering series shifts every index below.
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		DataSerieses.Add(new DataSeries
		{
			OverlayOnPrice = false,
			ShowCurrentValue = false,
			VisualType = VisualMode.ClusterData,
			StringFormat = string.Empty
		});
		// The settings are cloned so changes to this indicator's copy leave the caller's object as
		// it was; the height is derived from that same settings object.
		base.Settings = settings.Clone();
		base.Settings.Height = settings.CalculateHeight();
		// Any settings change triggers Refresh through Settings_OnChange.
		base.Settings.OnChange += Settings_OnChange;
	}

	private void Init()
	{
		// With no instrument nothing is subscribed or requested, so no trades arrive and Draw
		// never gets past the _tick check.
		if (_instrument != null)
		{
			// The subscription is made before the request, so the history reply is not missed.
			_aggregator.SubscribeBigTradesUpdated(RequestBigTradeHistory);
			InitQuotes();
		}
	}

	/// <summary>
	/// Requests big trades for the session around the last raw candle, so RawCandles must be
	/// non-empty when this runs.
	/// </summary>
	private void InitQuotes()
	{
		// Start of the request window. The last candle's begin time is shifted into exchange-local
		// time, truncated to the date and shifted back. With TimeZoneOffset = 3, a begin of
		// 22:00 UTC becomes 01:00 local on the next day, truncates to 00:00, and yields 21:00 UTC.
		DateTime utcTime = _chart.Data.CandleCreator.RawCandles[_chart.Data.CandleCreator.RawCandles.Count - 1].BeginTime.AddHours((double)_instrument.TimeZoneOffset).Date.AddHours(-(double)_instrument.TimeZoneOffset);
		DateTime time = _chart.Data.CandleCreator.RawCandles[_chart.Data.CandleCreator.RawCandles.Count - 1].LastTime;
		// When the exchange reports a working session for the last candle's time, its start and
		// end, converted to UTC, replace the midnight-based window computed above.
		if (_instrument.Exchange != null)
		{
			Tuple<DateTime, DateTime> workingDateTime = _instrument.Exchange.GetWorkingDateTime(time, true);
			if (workingDateTime != null)
			{
				utcTime = _instrument.Exchange.ToUtcTime(workingDateTime.Item1);
				time = _instrument.Exchange.ToUtcTime(workingDateTime.Item2);
			}
		}
		// The aggregator is passed both as the tracked index source and as the receiver, so the
		// reply returns through the callback registered in Init.
		_instrument.RequestBigTrades(utcTime, time, _aggregator.TrackedIndex, 0, 0, _chart.Data.IsHistoryOnly, _aggregator);
	}

	/// <summary>
	/// Callback for history batches from the aggregator. Each applied batch maps trades onto
	/// existing candles, redraws, and registers the live handler.
	/// </summary>
	private void RequestBigTradeHistory(List<BigTrade> trades, int count)
	{
		// On the first callback the batch is discarded. The tracked index is reset and the same
		// window is requested again, so only the second and later replies reach the code below.
		if (_lastUpdate == 0)
		{
			_lastUpdate = 1;
			_aggregator.ResetTrackedIndex();
			InitQuotes();
			return;
		}
		// Sorting by time lets the candle search resume at the last matched index instead of
		// restarting at zero. For example, trades at 10:01 and 10:03 that both fall in candle 5
		// are both found starting from index 5.
		trades = trades.OrderBy((BigTrade x) => x.Time).ToList();
		int startIndex = 0;
		foreach (BigTrade item in trades)
		{
			DateTime time = item.Time;
			// A trade matches the first candle whose BeginTime..LastTime range includes it, with
			// both ends inclusive. A trade outside every candle is skipped.
			for (int i = startIndex; i < Candles.Count; i++)
			{
				if (Candles[i].BeginTime <= time && Candles[i].LastTime >= time)
				{
					startIndex = i;
					ProcessOneTrade(item, i);
					break;
				}
			}
		}
		Refresh();
		// From here on Draw renders the rows.
		_tick = true;
		// From now on live batches go to RequestBigTrade and are added to the newest candle.
		_instrument.AddBigTradesHandler(RequestBigTrade);
		_chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
	}

	/// <summary>
	/// Live handler. Every trade in the batch is credited to the last candle, whatever its
	/// timestamp.
	/// </summary>
	private void RequestBigTrade(List<BigTrade> trades)
	{
		try
		{
			// Disposal is checked only when more than 10 seconds have passed since the last check,
			// so most calls skip straight to processing.
			if (DateTime.Now > _lastDraw.AddSeconds(10.0))
			{
				_lastDraw = DateTime.Now;
				if (_chart.IsDisposed)
				{
					// When the chart is gone the handler unregisters itself and this batch is
					// dropped.
					_chart.Data.Instrument.RemoveBigTradesHandler(RequestBigTrade);
					return;
				}
			}
		}
		catch (Exception ex)
		{
			// A failure in the check is logged, and processing still continues below.
			this.LogDebug(ex.Message);
		}
		foreach (BigTrade trade in trades)
		{
			ProcessOneTrade(trade, Candles.Count - 1);
		}
	}

	/// <summary>
	/// Adds one trade to the raw series of a candle, then recomputes that candle's derived values.
	/// A direction that is neither Buy nor Sell adds nothing but still triggers the recomputation.
	/// </summary>
	private void ProcessOneTrade(BigTrade trade, int barIndex)
	{
		if (trade.Direction == TradeDirection.Buy)
		{
			// Buy trades add the new ask volume to series 0 and their normal plus ZenPrints counts
			// to series 2. Updating the value returned by GetValue adds to the stored entry for
			// that bar.
			DataSerieses[0].GetValue(barIndex).value += trade.NewAsk.Volume;
			DataSerieses[2].GetValue(barIndex).value += trade.Prints.Count + trade.ZenPrints.Count;
		}
		if (trade.Direction == TradeDirection.Sell)
		{
			DataSerieses[1].GetValue(barIndex).value += trade.NewBid.Volume;
			DataSerieses[3].GetValue(barIndex).value += trade.Prints.Count + trade.ZenPrints.Count;
		}
		CalcAdditional(barIndex);
	}

	/// <summary>
	/// Called per bar by the indicator framework. The first call also starts the data flow through
	/// Init.
	/// </summary>
	public override void CalculateBar(int bar)
	{
		if (_init)
		{
			_init = false;
			Init();
		}
		CalcAdditional(bar);
	}

	/// <summary>
	/// Derives nine values for a bar from its candle fields, the previous candle and the
	/// accumulated big-trade series. Results overwrite series 4–12 for that bar.
	/// </summary>
	private void CalcAdditional(int bar)
	{
		try
		{
			// Bar 0 is skipped because the range-speed term needs the previous candle.
			if (bar == 0)
			{
				return;
			}
			int ask = Candles[bar].Ask;
			int bid = Candles[bar].Bid;
			double bigAskVolume = DataSerieses[0].GetValue(bar).value;
			double bigBidVolume = DataSerieses[1].GetValue(bar).value;
			int ticks = Candles[bar].Ticks;
			double askPrints = DataSerieses[2].GetValue(bar).value;
			double bidPrints = DataSerieses[3].GetValue(bar).value;
			int range = Candles[bar].High - Candles[bar].Low;
			double totalHours = (Candles[bar].LastTime - Candles[bar].BeginTime).TotalHours;
			int prevRange = Candles[bar - 1].High - Candles[bar - 1].Low;
			double prevTotalHours = (Candles[bar - 1].LastTime - Candles[bar - 1].BeginTime).TotalHours;
			// No values are written when the candle has no ask or no bid, or when either
			// accumulated big-trade volume is essentially zero. Those denominators appear below,
			// and the series keep their earlier values.
			if (ask == 0 || bid == 0 || Math.Abs(bigBidVolume) < 1E-07 || Math.Abs(bigAskVolume) < 1E-06)
			{
				return;
			}
			// Ticks per unit of ask and of bid. With ticks = 200, ask = 50 and bid = 40, the
			// values are 4 and 5, giving interestDelta = -1.
			double askInterest = (double)ticks / (double)ask;
			double bidInterest = (double)ticks / (double)bid;
			double interestDelta = askInterest - bidInterest;
			// Total candle ask+bid per unit of big-trade volume on each side. With ask+bid = 90,
			// bigAskVolume = 30 and bigBidVolume = 45, the ratios are 3 and 2, giving ratioDelta =
			// 1.
			double askRatio = (double)(ask + bid) / bigAskVolume;
			double bidRatio = (double)(ask + bid) / bigBidVolume;
			double ratioDelta = askRatio - bidRatio;
			// Takes the change in range per hour from the previous candle to this one and divides
			// it by the two candles' combined hours. That is multiplied by the side's print count
			// and by its ask (or bid) to big volume ratio. With range 10 over 2 h and 6 over 1 h,
			// the term is (5 − 6) / 3 = −1/3. With 12 ask prints and ask/bigAskVolume = 60/30,
			// askPower is −8.
			double askPower = askPrints * ((range / totalHours - prevRange / prevTotalHours) / (prevTotalHours + totalHours)) * (ask / bigAskVolume);
			double bidPower = bidPrints * ((range / totalHours - prevRange / prevTotalHours) / (prevTotalHours + totalHours)) * (bid / bigBidVolume);
			double powerDelta = askPower - bidPower;
			DataSerieses[4].SetValue(new Value
			{
				value = askInterest
			}, bar);
			DataSerieses[5].SetValue(new Value
			{
				value = bidInterest
			}, bar);
			DataSerieses[6].SetValue(new Value
			{
				value = interestDelta
			}, bar);
			DataSerieses[7].SetValue(new Value
			{
				value = askRatio
			}, bar);
			DataSerieses[8].SetValue(new Value
			{
				value = bidRatio
			}, bar);
			DataSerieses[9].SetValue(new Value
			{
				value = ratioDelta
			}, bar);
			DataSerieses[10].SetValue(new Value
			{
				value = askPower
			}, bar);
			DataSerieses[11].SetValue(new Value
			{
				value = bidPower
			}, bar);
			DataSerieses[12].SetValue(new Value
			{
				value = powerDelta
			}, bar);
		}
		catch (Exception ex)
		{
			this.LogDebug(ex.Message);
		}
	}

	/// <summary>
	/// Paints a table under the panel: one column per candle with a cell for each enabled
	/// statistic, plus a 140‑pixel label column on the left. Nothing is drawn before history is
	/// applied or when the bars are not clusters.
	/// </summary>
	public override void Draw(Graphics g, IPanel panel, ChartLayout layout, TimeAndSalesSettings arg)
	{
		try
		{
			if (!_tick)
			{
				return;
			}
			if (arg.barsType != SyveFen.BarsType.Clusters)
			{
				return;
			}
			MarketInterestSettings settings = (MarketInterestSettings)base.Settings;
			Rectangle rectangle = panel.Rectangle;
			int top = rectangle.Y + 2;
			rectangle = panel.Rectangle;
			int panelY = rectangle.Y;
			rectangle = panel.Rectangle;
			int bottom = panelY + rectangle.Height - 2;
			// The index is decremented before use, so the first column shows candle minTradeSize.
			// Each later column shows the candle one step older.
			int candleIndex = arg.minTradeSize + 1;
			int rowHeight = 14;
			// Rows start below an offset derived from the settings height divided by _height,
			// minus 2. Another pixel is subtracted on the next line.
			int rowOffset = settings.CalculateHeight() / settings._height - 2;
			top += rowOffset - 1;
			Color color = Color.FromArgb(120, ColorHelper.InvertAColour(arg.Settings.BackGround));
			Pen pen = new Pen(color);
			int labelWidth = 140;
			int maxX = 0;
			int column = 0;
			// At most tickStep + 2 columns are drawn. The loop stops early when the candle index
			// leaves the list.
			while (column <= arg.tickStep + 1.0)
			{
				candleIndex--;
				if (candleIndex < 0 || candleIndex > Candles.Count - 1)
				{
					break;
				}
				int columnX = layout.GetColumnX(column);
				// candleCount serves as the cell width here; wider cells are shifted one pixel
				// right.
				if (arg.candleCount > 2)
				{
					columnX++;
				}
				// maxX tracks the rightmost column start, so the horizontal grid lines later reach
				// the last cell.
				if (columnX > maxX)
				{
					maxX = columnX;
				}
				int rowY = top;
				Brush brush = ColorHelper.GetGradientBrush(arg.ClusterSettings.Ask.To(), arg.Settings.BackGround.To(), 30.0);
				// Each enabled flag adds one 14‑pixel row, in a fixed order from series 4 to 12.
				// Cells are formatted with a format string taken from ResourceStrings.
				if (settings.ShowMiAsk)
				{
					Rectangle rect = new Rectangle(columnX, rowY, arg.candleCount, rowHeight);
					g.FillRectangle(brush, rect);
					g.DrawString(DataSerieses[4].GetValue(candleIndex).value.ToString(ResourceStrings.LookupString(-1879444497)), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), rect, DrawingHelpers.NoWrapLeftStringFormat);
					rowY += rowHeight;
				}
				if (settings.ShowMiBid)
				{
					Rectangle rect = new Rectangle(columnX, rowY, arg.candleCount, rowHeight);
					g.FillRectangle(brush, rect);
					g.DrawString(DataSerieses[5].GetValue(candleIndex).value.ToString(ResourceStrings.LookupString(-1879444497)), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), rect, DrawingHelpers.NoWrapLeftStringFormat);
					rowY += rowHeight;
				}
				if (settings.ShowMiDelta)
				{
					Rectangle rect = new Rectangle(columnX, rowY, arg.candleCount, rowHeight);
					g.FillRectangle(brush, rect);
					g.DrawString(DataSerieses[6].GetValue(candleIndex).value.ToString(ResourceStrings.LookupString(-1879444497)), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), rect, DrawingHelpers.NoWrapLeftStringFormat);
					rowY += rowHeight;
				}
				if (settings.ShowMiLAsk)
				{
					Rectangle rect = new Rectangle(columnX, rowY, arg.candleCount, rowHeight);
					g.FillRectangle(brush, rect);
					g.DrawString(DataSerieses[7].GetValue(candleIndex).value.ToString(ResourceStrings.LookupString(-1879444497)), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), rect, DrawingHelpers.NoWrapLeftStringFormat);
					rowY += rowHeight;
				}
				if (settings.ShowMiLBid)
				{
					Rectangle rect = new Rectangle(columnX, rowY, arg.candleCount, rowHeight);
					g.FillRectangle(brush, rect);
					g.DrawString(DataSerieses[8].GetValue(candleIndex).value.ToString(ResourceStrings.LookupString(-1879444497)), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), rect, DrawingHelpers.NoWrapLeftStringFormat);
					rowY += rowHeight;
				}
				if (settings.ShowMiLDelta)
				{
					Rectangle rect = new Rectangle(columnX, rowY, arg.candleCount, rowHeight);
					g.FillRectangle(brush, rect);
					g.DrawString(DataSerieses[9].GetValue(candleIndex).value.ToString(ResourceStrings.LookupString(-1879444497)), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), rect, DrawingHelpers.NoWrapLeftStringFormat);
					rowY += rowHeight;
				}
				if (settings.ShowMpAsk)
				{
					Rectangle rect = new Rectangle(columnX, rowY, arg.candleCount, rowHeight);
					g.FillRectangle(brush, rect);
					g.DrawString(DataSerieses[10].GetValue(candleIndex).value.ToString(ResourceStrings.LookupString(-1879444497)), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), rect, DrawingHelpers.NoWrapLeftStringFormat);
					rowY += rowHeight;
				}
				if (settings.ShowMpBid)
				{
					Rectangle rect = new Rectangle(columnX, rowY, arg.candleCount, rowHeight);
					g.FillRectangle(brush, rect);
					g.DrawString(DataSerieses[11].GetValue(candleIndex).value.ToString(ResourceStrings.LookupString(-1879444497)), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), rect, DrawingHelpers.NoWrapLeftStringFormat);
					rowY += rowHeight;
				}
				if (settings.ShowMpDelta)
				{
					Rectangle rect = new Rectangle(columnX, rowY, arg.candleCount, rowHeight);
					g.FillRectangle(brush, rect);
					g.DrawString(DataSerieses[12].GetValue(candleIndex).value.ToString(ResourceStrings.LookupString(-1879444497)), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), rect, DrawingHelpers.NoWrapLeftStringFormat);
					rowY += rowHeight;
				}
				// Vertical separator at the right edge of this column, spanning from the row top
				// to the panel bottom.
				g.DrawLine(pen, columnX + arg.candleCount, top, columnX + arg.candleCount, bottom);
				column++;
			}
			// maxX now points to the right edge of the rightmost cell.
			maxX += arg.candleCount;
			Brush gradientBrush = ColorHelper.GetGradientBrush(ColorHelper.To(arg.Settings.BackGround), ColorHelper.InvertAColour(ColorHelper.To(arg.Settings.BackGround)), 70.0);
			// The label column is written with the same flags in the same order as the cells, so
			// each label lines up with its row. Changing the order in one place misaligns the
			// table. Each label is followed by a horizontal line across all columns.
			if (settings.ShowMiAsk)
			{
				Rectangle labelRect = new Rectangle(0, top, labelWidth, rowHeight);
				g.FillRectangle(gradientBrush, labelRect);
				g.DrawRectangle(pen, labelRect);
				g.DrawString(ResourceStrings.LookupString(-1879464934), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), labelRect, DrawingHelpers.NoWrapLeftStringFormat);
				top += rowHeight;
				g.DrawLine(pen, 0, top, maxX, top);
			}
			if (settings.ShowMiBid)
			{
				Rectangle labelRect = new Rectangle(0, top, labelWidth, rowHeight);
				g.FillRectangle(gradientBrush, labelRect);
				g.DrawRectangle(pen, labelRect);
				g.DrawString(ResourceStrings.LookupString(-1879464948), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), labelRect, DrawingHelpers.NoWrapLeftStringFormat);
				top += rowHeight;
				g.DrawLine(pen, 0, top, maxX, top);
			}
			if (settings.ShowMiDelta)
			{
				Rectangle labelRect = new Rectangle(0, top, labelWidth, rowHeight);
				g.FillRectangle(gradientBrush, labelRect);
				g.DrawRectangle(pen, labelRect);
				g.DrawString(ResourceStrings.LookupString(-1879463938), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), labelRect, DrawingHelpers.NoWrapLeftStringFormat);
				top += rowHeight;
				g.DrawLine(pen, 0, top, maxX, top);
			}
			if (settings.ShowMiLAsk)
			{
				Rectangle labelRect = new Rectangle(0, top, labelWidth, rowHeight);
				g.FillRectangle(gradientBrush, labelRect);
				g.DrawRectangle(pen, labelRect);
				g.DrawString(ResourceStrings.LookupString(-1879463953), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), labelRect, DrawingHelpers.NoWrapLeftStringFormat);
				top += rowHeight;
				g.DrawLine(pen, 0, top, maxX, top);
			}
			if (settings.ShowMiLBid)
			{
				Rectangle labelRect = new Rectangle(0, top, labelWidth, rowHeight);
				g.FillRectangle(gradientBrush, labelRect);
				g.DrawRectangle(pen, labelRect);
				g.DrawString(ResourceStrings.LookupString(-1879463969), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), labelRect, DrawingHelpers.NoWrapLeftStringFormat);
				top += rowHeight;
				g.DrawLine(pen, 0, top, maxX, top);
			}
			if (settings.ShowMiLDelta)
			{
				Rectangle labelRect = new Rectangle(0, top, labelWidth, rowHeight);
				g.FillRectangle(gradientBrush, labelRect);
				g.DrawRectangle(pen, labelRect);
				g.DrawString(ResourceStrings.LookupString(-1879463985), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), labelRect, DrawingHelpers.NoWrapLeftStringFormat);
				top += rowHeight;
				g.DrawLine(pen, 0, top, maxX, top);
			}
			if (settings.ShowMpAsk)
			{
				Rectangle labelRect = new Rectangle(0, top, labelWidth, rowHeight);
				g.FillRectangle(gradientBrush, labelRect);
				g.DrawRectangle(pen, labelRect);
				g.DrawString(ResourceStrings.LookupString(-1879464003), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), labelRect, DrawingHelpers.NoWrapLeftStringFormat);
				top += rowHeight;
				g.DrawLine(pen, 0, top, maxX, top);
			}
			if (settings.ShowMpBid)
			{
				Rectangle labelRect = new Rectangle(0, top, labelWidth, rowHeight);
				g.FillRectangle(gradientBrush, labelRect);
				g.DrawRectangle(pen, labelRect);
				g.DrawString(ResourceStrings.LookupString(-1879464017), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), labelRect, DrawingHelpers.NoWrapLeftStringFormat);
				top += rowHeight;
				g.DrawLine(pen, 0, top, maxX, top);
			}
			if (settings.ShowMpDelta)
			{
				Rectangle labelRect = new Rectangle(0, top, labelWidth, rowHeight);
				g.FillRectangle(gradientBrush, labelRect);
				g.DrawRectangle(pen, labelRect);
				g.DrawString(ResourceStrings.LookupString(-1879464047), arg.labelFont, new SolidBrush(ColorHelper.To(arg.ClusterSettings.Foreground)), labelRect, DrawingHelpers.NoWrapLeftStringFormat);
				top += rowHeight;
				g.DrawLine(pen, 0, top, maxX, top);
			}
		}
		catch (Exception ex)
		{
			this.LogDebug(ex.Message);
		}
	}

	/// <summary>
	/// Unregisters the live handler before the base cleanup. Any exception from the removal is
	/// swallowed so the base Delete still runs.
	/// </summary>
	public override void Delete()
	{
		try
		{
			_instrument.RemoveBigTradesHandler(RequestBigTrade);
		}
		catch { }
		base.Delete();
	}

	/// <summary>
	/// Recomputes the indicator after any change to its own settings copy.
	/// </summary>
	private void Settings_OnChange(object? sender, EventArgs e)
	{
		Refresh();
	}
}
