/*
 * Turns order-table messages into per-security order books and passes trades and depth changes to
 * subscribers. ProcessOrder reads each message's fields and updates the book's price levels and
 * per-order volumes. For subscribed securities it also records the touched price and may raise a
 * trade. When a message's status carries bit 0x1000, ProcessDepth sends every touched price as one
 * batch. EmitDepthSnapshot registers a security as subscribed and sends its whole book.
 * SecurityMessage and SchemeMessage are Message subclasses that carry a security or scheme type
 * alongside a fixed base scheme.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using OBVENO.Common;
using OBVENO.DataFeedsCore;
using OBVENO.PlazaConnector.Schemas;

using F = OBVENO.PlazaConnector.Schemas.FORTS;

internal sealed class TradeDepthFeed
{
	/// <summary>
	/// One security's book for one session: levels sorted by price, plus the set of prices changed
	/// since the last depth flush.
	/// </summary>
	private sealed class SecurityBook
	{
		private Security _security;
		private long _session;
		private readonly SortedDictionary<decimal, PriceLevel> _priceLevels = new SortedDictionary<decimal, PriceLevel>();
		private readonly HashSet<decimal> _pendingPrices = new HashSet<decimal>();

		public SecurityBook(Security security)
		{
			this.SetSecurity(security);
		}

		public Security GetSecurity()
		{
			return this._security;
		}

		private void SetSecurity(Security security)
		{
			this._security = security;
		}

		public long GetSession()
		{
			return this._session;
		}

		public void SetSession(long session)
		{
			this._session = session;
		}

		public SortedDictionary<decimal, PriceLevel> GetPriceLevels()
		{
			return this._priceLevels;
		}

		public HashSet<decimal> GetPendingTradePrices()
		{
			return this._pendingPrices;
		}
	}

	private sealed class OrderDepthLevel : MarketDepth
	{
		private long _orderId;

		public long GetOrderId()
		{
			return this._orderId;
		}

		public void SetOrderId(long orderId)
		{
			this._orderId = orderId;
		}

		public override string ToString()
		{
			return string.Format(ResourceStrings.GetString(-1381759644), this.Type, base.Price, base.Volume);
		}
	}

	/// <summary>
	/// All resting orders at one price, keyed by order id. The side is fixed from the first order
	/// that created the level, and the dirty flag records that an order from the other side has
	/// since arrived.
	/// </summary>
	private sealed class PriceLevel
	{
		private MarketDataType _type;
		private bool _dirty;
		private readonly Dictionary<long, OrderDepthLevel> _orders = new Dictionary<long, OrderDepthLevel>();

		public MarketDataType GetDepthType()
		{
			return this._type;
		}

		public void SetDepthType(MarketDataType type)
		{
			this._type = type;
		}

		public bool IsDirty()
		{
			return this._dirty;
		}

		public void SetDirty(bool dirty)
		{
			this._dirty = dirty;
		}

		public Dictionary<long, OrderDepthLevel> GetOrders()
		{
			return this._orders;
		}

		/// <summary>
		/// Level volume is the sum of its orders' balances; orders with balances 5 and 3 give 8,
		/// and an empty level gives 0.
		/// </summary>
		public int GetTotalVolume()
		{
			return this._orders.Values.Sum(x => x.Volume);
		}
	}

	private Action<Trade> _newTrade;
	private Action<IEnumerable<MarketDepth>> _newDepth;

	private readonly Dictionary<Security, SecurityBook> _securities = new Dictionary<Security, SecurityBook>();
	private readonly HashSet<long> _newTradeIds = new HashSet<long>();
	private readonly HashSet<Security> _subscribedSecurities = new HashSet<Security>();

	/// <summary>
	/// Lock-free subscribe: if another thread swaps the delegate between the read and
	/// CompareExchange, the loop re-reads and combines again, so no handler is lost.
	/// </summary>
	public void SubscribeTrades(Action<Trade> action)
	{
		Action<Trade> prevAction;
		var currentAction = this._newTrade;
		
		do
		{
			prevAction = currentAction;
			var newAction = (Action<Trade>)Delegate.Combine(prevAction, action);
			currentAction = Interlocked.CompareExchange(ref this._newTrade, newAction, prevAction);
		}
		while (!ReferenceEquals(currentAction, prevAction));
	}
	public void UnsubscribeTrades(Action<Trade> action)
	{
		Action<Trade> prevAction;
		var currentAction = this._newTrade;

		do
		{
			prevAction = currentAction;
			var newAction = (Action<Trade>)Delegate.Remove(prevAction, action);
			currentAction = Interlocked.CompareExchange(ref this._newTrade, newAction, prevAction);
		}
		while (!ReferenceEquals(currentAction, prevAction));
	}

	public void SubscribeDepth(Action<IEnumerable<MarketDepth>> action)
	{
		Action<IEnumerable<MarketDepth>> prevAction;
		var currentAction = this._newDepth;

		do
		{
			prevAction = currentAction;
			var newAction = (Action<IEnumerable<MarketDepth>>)Delegate.Combine(prevAction, action);
			currentAction = Interlocked.CompareExchange(ref this._newDepth, newAction, prevAction);
		}
		while (!ReferenceEquals(currentAction, prevAction));
	}
	public void UnsubscribeDepth(Action<IEnumerable<MarketDepth>> action)
	{
		Action<IEnumerable<MarketDepth>> prevAction;
		var currentAction = this._newDepth;

		do
		{
			prevAction = currentAction;
			var newAction = (Action<IEnumerable<MarketDepth>>)Delegate.Remove(prevAction, action);
			currentAction = Interlocked.CompareExchange(ref this._newDepth, newAction, prevAction);
		}
		while (!ReferenceEquals(currentAction, prevAction));
	}

	/// <summary>
	/// The security is marked subscribed before the lookup, so later ProcessOrder calls report
	/// changes even when no book exists yet. Nothing is sent for a missing or empty book.
	/// </summary>
	public void EmitDepthSnapshot(Security security)
	{
		this._subscribedSecurities.Add(security);

		var book = this._securities.TryGetValue(security);
		if (book == null)
			return;
		
		var levels = book.GetPriceLevels()
			.Select(l => new MarketDepth
			{
				Security = book.GetSecurity(),
				Type = l.Value.GetDepthType(),
				Price = l.Key,
				Volume = l.Value.GetTotalVolume()
			})
			.ToList();

		if (levels.Count != 0)
			this._newDepth.SafeInvoke(levels);
	}

	public void ProcessOrder(Security security, Message message)
	{
		var status = message.Get<int>(F.FutBaseOrdTable.Status);
		if ((status & 0x4) == 0x4)
			return;

		var book = this._securities.SafeGet(security, s => new SecurityBook(s));

		var session = message.Get<long>(F.FutBaseOrdTable.Session);

		// A new session value discards all levels and pending prices, so orders from the earlier
		// session never mix into the new book.
		if (book.GetSession() != session)
		{
			book.SetSession(session);
			book.GetPriceLevels().Clear();
			book.GetPendingTradePrices().Clear();
		}

		var orderId = message.Get<long>(F.FutBaseOrdTable.OrderId);
		var action = message.Get<int>(F.FutBaseOrdTable.Action);
		var price = message.Get<decimal>(F.FutBaseOrdTable.Price);
		var volume = message.Get<int>(F.FutBaseOrdTable.Balance);
		var type = message.Get<byte>(F.FutBaseOrdTable.Direction) == 1
			? MarketDataType.Bid
			: MarketDataType.Ask;

		// A level is created with the side of the first order seen at that price.
		var level = book.GetPriceLevels().SafeGet(price, p =>
		{
			var newLevel = new PriceLevel();
			newLevel.SetDepthType(type);
			return newLevel;
		});

		// A zero balance removes the order, but the emptied level stays in the book until
		// ProcessDepth drops it.
		if (volume != 0)
		{
			var order = level.GetOrders().SafeGet(orderId, id => new OrderDepthLevel {Price = price, Type = type});

			// The entry's id field takes the message's ReplRev value, while the dictionary key
			// remains the OrderId.
			order.SetOrderId(message.Get<long>(Scheme.ReplRev));
			order.Volume = volume;
		}
		else
			level.GetOrders().Remove(orderId);
		
		// Books are kept for every security, but trades and depth are produced only after
		// EmitDepthSnapshot has registered the security.
		if (!this._subscribedSecurities.Contains(security))
			return;

		if (action == 2)
			this.ProcessTrade(security, message);

		// An order whose side differs from the level's stored side marks the level so ProcessDepth
		// re-derives the side.
		if (level.GetDepthType() != type)
			level.SetDirty(true);

		book.GetPendingTradePrices().Add(price);

		// Without status bit 0x1000, touched prices keep accumulating across messages and are
		// flushed together later.
		if ((status & 0x1000) != 0x1000)
			return;

		if (book.GetPendingTradePrices().Count == 0)
			return;

		this.ProcessDepth(book);
	}

	private void ProcessTrade(Security security, Message message)
	{
		// Trade ids seen before are skipped, so each trade is raised once; ids are kept until
		// Clear2.
		var tradeId = message.Get<long>(F.FutBaseOrdTable.TradeId);
		if (this._newTradeIds.Contains(tradeId))
			return;

		this._newTradeIds.Add(tradeId);

		var trade = new Trade
		{
			Security = security,
			Id = tradeId,
			Time = message.Get<DateTime>(F.FutBaseOrdTable.Time),
			OrderDirection = message.Get<byte>(F.FutBaseOrdTable.Direction) == 1
				? TradeDirection.Buy
				: TradeDirection.Sell,
			Price = message.Get<decimal>(F.FutBaseOrdTable.TradePrice),
			Volume = message.Get<int>(F.FutBaseOrdTable.Volume)
		};

		this._newTrade.SafeInvoke(trade);
	}
	/// <summary>
	/// For each touched price, a dirty non-empty level takes the side of its first order. Example:
	/// a level created as Bid whose bids are gone and which now holds a 4-lot ask yields Bid 0 and
	/// then Ask 4, so consumers clear the old side. Empty levels are removed and emitted with
	/// volume 0.
	/// </summary>
	private void ProcessDepth(SecurityBook book)
	{
		var newLevels = new List<MarketDepth>();

		foreach (var price in book.GetPendingTradePrices())
		{
			var level = book.GetPriceLevels()[price];

			var volume = level.GetTotalVolume();
			var type = level.IsDirty() && volume != 0 ? level.GetOrders().First().Value.Type : level.GetDepthType();

			if (volume == 0)
				book.GetPriceLevels().Remove(price);

			level.SetDirty(false);

			if (type != level.GetDepthType())
			{
				newLevels.Add(new MarketDepth
				{
					Security = book.GetSecurity(),
					Type = level.GetDepthType(),
					Price = price,
					Volume = 0
				});
			}

			newLevels.Add(new MarketDepth
			{
				Security = book.GetSecurity(),
				Type = type,
				Price = price,
				Volume = volume
			});
		}

		// Pending prices are cleared only after the batch is built, so the next flush holds only
		// newer changes.
		book.GetPendingTradePrices().Clear();

		this._newDepth.SafeInvoke(newLevels);
	}

	/// <summary>
	/// Drops all books and remembered trade ids; subscriptions and subscriber delegates stay in
	/// place.
	/// </summary>
	public void Clear2()
	{
		this._securities.Clear();
		this._newTradeIds.Clear();
	}
}

/// <summary>
/// Message that pairs a security with a scheme type; its text form is built from the security.
/// </summary>
internal sealed class SecurityMessage : Message
{
	private SchemeType _schemeType;
	private Security _security;

	/// <summary>
	/// The base message always uses the CommitSnapshotFromCache1 scheme; the scheme passed in is
	/// only stored for GetSchemeType.
	/// </summary>
	public SecurityMessage(SchemeType type, Security security)
		: base(SchemeType.CommitSnapshotFromCache1)
	{
		this.SetSchemeType(type);
		this.SetSecurity(security);
	}

	public SchemeType GetSchemeType()
	{
		return this._schemeType;
	}

	private void SetSchemeType(SchemeType type)
	{
		this._schemeType = type;
	}

	public Security GetSecurity()
	{
		return this._security;
	}

	private void SetSecurity(Security security)
	{
		this._security = security;
	}

	public override string ToString()
	{
		return string.Format(ResourceStrings.GetString(-1381751969), this.GetSecurity());
	}
}

/// <summary>
/// Message whose base scheme is always DataCompleted; the scheme given to the constructor is kept
/// only for GetSchemeType and ToString.
/// </summary>
internal sealed class SchemeMessage : Message
{
	private SchemeType _schemeType;

	public SchemeMessage(SchemeType type)
		: base(SchemeType.DataCompleted)
	{
		this.SetSchemeType(type);
	}

	public SchemeType GetSchemeType()
	{
		return this._schemeType;
	}

	private void SetSchemeType(SchemeType type)
	{
		this._schemeType = type;
	}

	public override string ToString()
	{
		return string.Format(ResourceStrings.GetString(-1381760073), this.GetSchemeType());
	}
}
