/*
 * Keeps one book of price levels per security, fed by RaiseMarketData, and batches the levels
 * changed since the last flush for depth subscribers. RaiseMarketData binds the feed to a single
 * security and then either removes a level or stores a new one, and for side 1 it also calls the
 * market-data handlers. FlushDepthChanges passes the batch for the bound security to the depth
 * handlers and empties it. ClearCurrentSecurity unbinds the feed so that a different security can
 * be fed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.DataFeedsCore;

internal sealed class MarketDepthFeed3 : IMarketDataFeed
{
	/// <summary>
	/// Holds the current levels keyed by price and a list of every level touched since the last
	/// TakeChanges; a price set twice appears twice in that list.
	/// </summary>
	private sealed class DepthBook
	{
		private readonly SortedDictionary<decimal, MarketDepth> _marketDepth = new SortedDictionary<decimal, MarketDepth>();

		private readonly List<MarketDepth> _updated = new List<MarketDepth>();

		public void SetLevel(decimal price, MarketDepth marketDepth)
		{
			this._marketDepth[price] = marketDepth;
			this._updated.Add(marketDepth);
		}

		public void RemoveLevel(decimal price)
		{
			// A price with no stored level leaves both collections unchanged.
			MarketDepth marketDepth = this._marketDepth.TryGetValue(price);
			if (marketDepth != null)
			{
				// Volume is zeroed before the level is queued, so subscribers see a removal as a
				// level with zero volume.
				marketDepth.Volume = 0;
				this._updated.Add(marketDepth);
				this._marketDepth.Remove(price);
			}
		}

		public IList<MarketDepth> TakeChanges()
		{
			// The batch is copied before clearing, so the list that is returned is not emptied.
			List<MarketDepth> result = this._updated.ToList<MarketDepth>();
			this._updated.Clear();
			return result;
		}
	}

	private Security _security;

	private Action<IEnumerable<MarketDepth>> _newMarketDepth;

	private Action<Security, MarketDataType, DateTime, decimal, int> _newTrade;

	/// <summary>
	/// A book is created on the first update for a security, and entries are never removed.
	/// </summary>
	private readonly Dictionary<Security, DepthBook> _depthManagers = new Dictionary<Security, DepthBook>();

	public void SubscribeMarketDepth(Action<IEnumerable<MarketDepth>> handler)
	{
		Action<IEnumerable<MarketDepth>> current = this._newMarketDepth;
		Action<IEnumerable<MarketDepth>> original;
		do
		{
			original = current;
			// If another thread replaced the field between the read and CompareExchange, the loop
			// retries with the newer value so that no handler is lost.
			Action<IEnumerable<MarketDepth>> combined = (Action<IEnumerable<MarketDepth>>)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref this._newMarketDepth, combined, original);
		}
		while (current != original);
	}

	public void UnsubscribeMarketDepth(Action<IEnumerable<MarketDepth>> handler)
	{
		Action<IEnumerable<MarketDepth>> current = this._newMarketDepth;
		Action<IEnumerable<MarketDepth>> original;
		do
		{
			original = current;
			Action<IEnumerable<MarketDepth>> remaining = (Action<IEnumerable<MarketDepth>>)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref this._newMarketDepth, remaining, original);
		}
		while (current != original);
	}

	public void SubscribeMarketData(Action<Security, MarketDataType, DateTime, decimal, int> handler)
	{
		Action<Security, MarketDataType, DateTime, decimal, int> current = this._newTrade;
		Action<Security, MarketDataType, DateTime, decimal, int> original;
		do
		{
			original = current;
			Action<Security, MarketDataType, DateTime, decimal, int> combined = (Action<Security, MarketDataType, DateTime, decimal, int>)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref this._newTrade, combined, original);
		}
		while (current != original);
	}

	public void UnsubscribeMarketData(Action<Security, MarketDataType, DateTime, decimal, int> handler)
	{
		Action<Security, MarketDataType, DateTime, decimal, int> current = this._newTrade;
		Action<Security, MarketDataType, DateTime, decimal, int> original;
		do
		{
			original = current;
			Action<Security, MarketDataType, DateTime, decimal, int> remaining = (Action<Security, MarketDataType, DateTime, decimal, int>)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref this._newTrade, remaining, original);
		}
		while (current != original);
	}

	public void ClearCurrentSecurity()
	{
		this._security = null;
	}

	public void FlushDepthChanges()
	{
		if (this._security == null)
		{
			return;
		}
		// The bound security always has a book, because RaiseMarketData creates one on the same
		// call that binds it.
		IList<MarketDepth> updatedMarketDepths = this._depthManagers[this._security].TakeChanges();
		if (updatedMarketDepths.Count > 0)
		{
			this._newMarketDepth.SafeInvoke(updatedMarketDepths);
		}
	}

	public void RaiseMarketData(Security security, DateTime time, int side, decimal price, int volume, MarketDataType operation, bool? isFull = null, string symbol = null)
	{
		// Updates for a second security are refused until ClearCurrentSecurity resets the bound one.
		if (this._security != null && this._security != security)
		{
			throw new Exception(TextResolver.DecodeText(-1887945341));
		}
		this._security = security;
		DepthBook marketDepthManager = this._depthManagers.SafeGet(security, s => new DepthBook());
		// A null isFull means remove the level; any value, true or false, means store it.
		if (!isFull.HasValue)
		{
			marketDepthManager.RemoveLevel(price);
			return;
		}
		MarketDepth marketDepth = new MarketDepth();
		marketDepth.Security = security;
		marketDepth.Time = time;
		marketDepth.Price = price;
		marketDepth.Volume = volume;
		marketDepth.Type = operation;
		marketDepthManager.SetLevel(price, marketDepth);
		// For example, side 1 with price 10.5 and volume 3 sends those values to the handlers,
		// while a zero price or volume only updates the book.
		if (side == 1 && marketDepth.Price != 0m && marketDepth.Volume != 0)
		{
			this._newTrade.SafeInvoke(security, operation, time, marketDepth.Price, marketDepth.Volume);
		}
	}
}
