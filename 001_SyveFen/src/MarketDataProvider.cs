/*
 * Turns an instrument's feed callbacks into three events: trades become NewTick, order-book
 * updates become DepthChanged, and big trades become CumulativeTrade. Each raw item is turned into
 * MarketDataArg values whose prices are multiplied by the instrument's PriceMultiplier. One event
 * call is made per item, in batch order. Subscribe hooks the three private handlers onto the
 * instrument and Unsubscribe removes them; both return early when the instrument is null. The
 * session, week and month checks pass straight through to the instrument.
 */
using System;
using System.Collections.Generic;
using OBVENO.Indicators;
using OBVENO.Types;
using ChartWindows;

public sealed class MarketDataProvider : IOnlineDataProvider
{
	public MarketDataProvider(Instrument2 instrument)
	{
		key = instrument;
	}

	private void OnTicks(List<Tick> prints)
	{
		foreach (Tick tick in prints)
		{
			MarketDataArg marketDataArg = new MarketDataArg
			{
				DataType = OBVENO.Indicators.MarketDataType.Trade,
				Direction = tick.Direction,
				Price = (decimal)tick.Print.Price * (decimal)(double)key.PriceMultiplier,
				Time = tick.Time,
				Volume = tick.Print.Volume
			};
			OBVENO.Common.Extensions.SafeInvoke(NewTick, marketDataArg);
		}
	}

	private void OnDepthEvents(List<OBVENOMarketDepthEventArgs> depthEvents)
	{
		foreach (OBVENOMarketDepthEventArgs atasmarketDepthEventArgs in depthEvents)
		{
			// Every type other than Bid is treated as Ask.
			OBVENO.Indicators.MarketDataType dataType = (atasmarketDepthEventArgs.type == OBVENO.DataFeedsCore.MarketDataType.Bid) ? OBVENO.Indicators.MarketDataType.Bid : OBVENO.Indicators.MarketDataType.Ask;
			// Bid updates are tagged Sell and all other updates Buy, matching the data type chosen
			// above.
			OBVENO.DataFeedsCore.TradeDirection direction = (atasmarketDepthEventArgs.type == OBVENO.DataFeedsCore.MarketDataType.Bid) ? OBVENO.DataFeedsCore.TradeDirection.Sell : OBVENO.DataFeedsCore.TradeDirection.Buy;
			MarketDataArg marketDataArg = new MarketDataArg
			{
				DataType = dataType,
				Direction = direction,
				Price = (decimal)atasmarketDepthEventArgs.price * (decimal)(double)key.PriceMultiplier,
				Time = atasmarketDepthEventArgs.time,
				Volume = atasmarketDepthEventArgs.Volume
			};
			OBVENO.Common.Extensions.SafeInvoke(DepthChanged, marketDataArg);
		}
	}

	private void OnBigTrades(List<BigTrade> bts)
	{
		// Any exception is swallowed here, including decimal overflow from a bad price. Big trades
		// earlier in the batch have already been raised, and the failing one and all after it are
		// dropped.
		try
		{
			foreach (BigTrade bigTrade in bts)
			{
				CumulativeTrade cumulativeTrade = new CumulativeTrade
				{
					Direction = bigTrade.Direction,
					FirstPrice = (decimal)bigTrade.FirstPrice * (decimal)(double)key.PriceMultiplier,
					Lastprice = (decimal)bigTrade.LastPrice * (decimal)(double)key.PriceMultiplier,
					Time = bigTrade.Time,
					Volume = bigTrade.CumulativeVol,
					PreviousAsk = new MarketDataArg
					{
						DataType = OBVENO.Indicators.MarketDataType.Ask,
						Price = (decimal)bigTrade.PrevAsk.Price * (decimal)(double)key.PriceMultiplier,
						Volume = bigTrade.PrevAsk.Volume
					},
					PreviousBid = new MarketDataArg
					{
						DataType = OBVENO.Indicators.MarketDataType.Bid,
						Price = (decimal)bigTrade.PrevBid.Price * (decimal)(double)key.PriceMultiplier,
						Volume = bigTrade.PrevBid.Volume
					},
					NewAsk = new MarketDataArg
					{
						DataType = OBVENO.Indicators.MarketDataType.Ask,
						Price = (decimal)bigTrade.NewAsk.Price * (decimal)(double)key.PriceMultiplier,
						Volume = bigTrade.NewAsk.Volume
					},
					NewBid = new MarketDataArg
					{
						DataType = OBVENO.Indicators.MarketDataType.Bid,
						Price = (decimal)bigTrade.NewBid.Price * (decimal)(double)key.PriceMultiplier,
						Volume = bigTrade.NewBid.Volume
					}
				};
				// Ticks is filled with every Prints entry first, then every ZenPrints entry.
				cumulativeTrade.Ticks = new List<MarketDataArg>();
				foreach (Tick tick in bigTrade.Prints)
				{
					MarketDataArg marketDataArg = new MarketDataArg
					{
						DataType = OBVENO.Indicators.MarketDataType.Trade
					};
					marketDataArg.Direction = tick.Direction;
					marketDataArg.Price = (decimal)tick.Print.Price * (decimal)(double)key.PriceMultiplier;
					marketDataArg.Time = tick.Time;
					marketDataArg.Volume = tick.Print.Volume;
					cumulativeTrade.Ticks.Add(marketDataArg);
				}
				// These ticks get no Direction, unlike the ones built from Prints.
				foreach (ZenFireTick zenFireTick in bigTrade.ZenPrints)
				{
					MarketDataArg marketDataArg2 = new MarketDataArg
					{
						DataType = OBVENO.Indicators.MarketDataType.Trade
					};
					marketDataArg2.Price = (decimal)zenFireTick.Price * (decimal)(double)key.PriceMultiplier;
					marketDataArg2.Time = zenFireTick.Time;
					marketDataArg2.Volume = zenFireTick.Volume;
					cumulativeTrade.Ticks.Add(marketDataArg2);
				}
				OBVENO.Common.Extensions.SafeInvoke(CumulativeTrade, cumulativeTrade);
			}
		}
		catch
		{
		}
	}

	public event Action<MarketDataArg> NewTick;

	public event Action<MarketDataArg> DepthChanged;

	public event Action<CumulativeTrade> CumulativeTrade;

	public void Subscribe()
	{
		if (key == null)
		{
			return;
		}
		key.AddBigTradesHandler(new Instrument2.BigTradeHandler(OnBigTrades));
		key.AddDepthHandler(new DepthEventsHandler(OnDepthEvents));
		key.AddTicksHandler(new Instrument2.HandlerWrapper(OnTicks));
	}

	public void Unsubscribe()
	{
		if (key == null)
		{
			return;
		}
		// Fresh delegates over the same instance and methods are passed here. Under .NET delegate
		// equality, they equal the ones that Subscribe passed.
		key.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(OnBigTrades));
		key.RemoveDepthHandler(new DepthEventsHandler(OnDepthEvents));
		key.RemoveTicksHandler(new Instrument2.HandlerWrapper(OnTicks));
	}

	public bool IsNewSession(DateTime curr, DateTime prev, bool checkTradingType = true)
	{
		// There is no null guard here, so the instrument must be non-null or a
		// NullReferenceException is thrown.
		return key.IsNewSession(curr, prev, checkTradingType);
	}

	public bool IsNewWeek(DateTime curr, DateTime prev, bool checkTradingType = true)
	{
		return key.IsNewWeek(curr, prev, checkTradingType);
	}

	public bool IsNewMonth(DateTime curr, DateTime prev, bool checkTradingType = true)
	{
		return key.IsNewMonth(curr, prev, checkTradingType);
	}

	/// <summary>
	/// Set only by the constructor and may be null, which the subscription methods check for.
	/// </summary>
	private readonly Instrument2 key;
}
