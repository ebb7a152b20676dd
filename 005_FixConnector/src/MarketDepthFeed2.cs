/*
 * Keeps a price-keyed book per security and publishes depth in batches, while a trade print (pos
 * -1) is raised at once. During an interval, each update either changes a level or marks its price
 * as still present. The first flush after any update treats every price not touched in that
 * interval as gone: it zeroes, removes and reports those levels. It then calls ClearChanges, so
 * each interval's updates act as a full picture of the book.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.DataFeedsCore;

/// <summary>
/// Keeps a book per security but accepts only one security until ClearCurrentSecurity resets it.
/// Stored books survive the reset.
/// </summary>
internal class MarketDepthFeed2 : IMarketDataFeed
{
	private readonly Dictionary<Security, SecurityBook> _securitiesData = new Dictionary<Security, SecurityBook>();

	private Security _security;

	private event Action<IEnumerable<MarketDepth>> NewMarketDepths;

	private event Action<Security, MarketDataType, DateTime, decimal, int> NewTradePrint;

	public void SubscribeMarketDepth(Action<IEnumerable<MarketDepth>> handler)
	{
		NewMarketDepths += handler;
	}

	public void UnsubscribeMarketDepth(Action<IEnumerable<MarketDepth>> handler)
	{
		NewMarketDepths -= handler;
	}

	public void SubscribeMarketData(Action<Security, MarketDataType, DateTime, decimal, int> handler)
	{
		NewTradePrint += handler;
	}

	public void UnsubscribeMarketData(Action<Security, MarketDataType, DateTime, decimal, int> handler)
	{
		NewTradePrint -= handler;
	}

	public void ClearCurrentSecurity()
	{
		_security = null;
	}

	public void FlushDepthChanges()
	{
		if (_security == null)
		{
			return;
		}
		SecurityBook securityBook = _securitiesData[_security];
		IList<MarketDepth> list = securityBook.TakeChanges();
		if (list.Count != 0)
		{
			this.NewMarketDepths.SafeInvoke(list);
		}
		// TakeChanges returns the live _changes list. Clearing only after the handlers run keeps
		// the batch intact while they use it, but any handler that keeps the reference sees the
		// list emptied afterwards.
		securityBook.ClearChanges();
	}

	public void RaiseMarketData(Security sec, DateTime time, int pos, decimal price, int volume, MarketDataType type, bool? isSnapshot, string propertyName)
	{
		if (_security != null && _security != sec)
		{
			throw new Exception("There can be only one security at a time");
		}
		_security = sec;
		SecurityBook securityBook = _securitiesData.SafeGet(sec, key => new SecurityBook());
		// pos -1 marks a trade rather than a depth level.
		if (pos != -1)
		{
			MarketDepth item = new MarketDepth
			{
				Security = sec,
				Time = time,
				Price = price,
				Volume = volume,
				Type = type
			};
			securityBook.UpdateLevel(price, item);
		}
		else
		{
			this.NewTradePrint.SafeInvoke(sec, type, time, price, volume);
		}
	}

	private sealed class SecurityBook
	{
		private readonly SortedDictionary<decimal, MarketDepth> _levels = new SortedDictionary<decimal, MarketDepth>();

		private readonly List<MarketDepth> _changes = new List<MarketDepth>();

		private readonly HashSet<decimal> _updatedPrices = new HashSet<decimal>();

		public void UpdateLevel(decimal price, MarketDepth depth)
		{
			// Levels are keyed by price alone, so a bid and an ask at the same price replace each
			// other.
			MarketDepth existing = _levels.TryGetValue(price);
			if (existing != null)
			{
				if (existing.Type != depth.Type)
				{
					existing.Volume = 0;
					_changes.Add(existing);
					SetLevel(depth);
					return;
				}
				// When the volume is unchanged, nothing is emitted, but the price is marked so the
				// stale sweep in TakeChanges keeps it.
				if (existing.Volume != depth.Volume)
				{
					SetLevel(depth);
					return;
				}
				_updatedPrices.Add(price);
				return;
			}
			SetLevel(depth);
		}

		public IList<MarketDepth> TakeChanges()
		{
			// With no updates since the last ClearChanges there is no sweep, otherwise the whole
			// book would be cleared. Example: with levels 100, 101 and 102, an interval touching
			// only 100 and 102 zeroes, removes and reports 101.
			if (_updatedPrices.Count == 0)
			{
				return _changes;
			}
			MarketDepth[] staleLevels = _levels
				.Where(pair => !_updatedPrices.Contains(pair.Key))
				.Select(pair => pair.Value)
				.ToArray();
			foreach (MarketDepth depth in staleLevels)
			{
				depth.Volume = 0;
				_levels.Remove(depth.Price);
				_changes.Add(depth);
			}
			return _changes;
		}

		public void ClearChanges()
		{
			_changes.Clear();
			_updatedPrices.Clear();
		}

		private void SetLevel(MarketDepth depth)
		{
			_levels[depth.Price] = depth;
			_changes.Add(depth);
			_updatedPrices.Add(depth.Price);
		}
	}
}
