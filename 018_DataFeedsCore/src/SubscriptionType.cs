using System;

namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Виды рыночных данных для подписки; члены с одним значением - имена одного вида у разных брокеров.
	/// </summary>
	[Flags]
	public enum SubscriptionType
	{
		None = 0,

		/// <summary>Тиковые сделки.</summary>
		Trades = 1,
		Trade = Trades,
		AllTrades = Trades,
		Time_Sale = Trades,
		Ticks = Trades,

		/// <summary>Лучшие котировки (Level 1).</summary>
		BestBidAsk = 2,
		BestBidAddAsk = BestBidAsk,
		BestBidOffer = BestBidAsk,
		BidAndAsk = BestBidAsk,
		BestAsk = BestBidAsk,
		Level1 = BestBidAsk,
		MarketBestPrice = BestBidAsk,

		/// <summary>Стакан (Level 2).</summary>
		MarketDepth = 4,
		MarketDepths = MarketDepth,
		OrderBook = MarketDepth,
		Depth = MarketDepth,
		Quotes = MarketDepth,

		/// <summary>Котировки инструмента (цены, лимиты).</summary>
		MarketData = 8,

		PricesAndOptions = Trades | BestBidAsk | MarketData,
		All = Trades | BestBidAsk | MarketDepth | MarketData,
		AllMarketData = All
	}
}
