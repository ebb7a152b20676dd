/*
 * Builds per-security order-book updates level by level and returns them as incremental changes.
 * Process records each incoming quote for its security, creating the state on first use. Commit
 * returns the quotes that changed since the previous commit, plus zero-volume entries for stale
 * levels.
 */
namespace OBVENO.OecConnector
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using OBVENO.Common;
	using OBVENO.Common.Collections;
	using OBVENO.DataFeedsCore;

	internal sealed class OecDepthBuilder
	{
		private sealed class SecurityInfo
		{
			private readonly Dictionary<decimal, MarketDepth> _items = new Dictionary<decimal, MarketDepth>();
			private readonly List<MarketDepth> _changes = new List<MarketDepth>();
			/// <summary>
			/// Prices known at the last commit that have not been refreshed since.
			/// </summary>
			private readonly HashSet<decimal> _levels = new HashSet<decimal>();
			private readonly object _syncRoot = new object();

			/// <summary>
			/// If the side changes at the same price, the old quote is first emitted with zero
			/// volume. An identical quote is not emitted and only marks its level as refreshed.
			/// </summary>
			public void SetValue(decimal price, MarketDepth value)
			{
				lock (_syncRoot)
				{
					var quote = _items.TryGetValue(price);

					if (quote != null)
					{
						if (quote.Type != value.Type)
						{
							quote.Volume = 0;
							_changes.Add(quote);

							SetValue(value);
						}
						else if (quote.Volume != value.Volume)
							SetValue(value);
						else
							_levels.Remove(price);
					}
					else
						// цена отсутствует
						SetValue(value);
				}
			}

			public ICollection<MarketDepth> GetChanges()
			{
				ICollection<MarketDepth> retVal;

				lock (_syncRoot)
				{
					// Prices left in _levels were not re-sent since the last commit; e.g. with
					// levels {10, 11} and only 10 re-sent, 11 is emitted with volume 0 and
					// removed.
					if (_levels.Count != _items.Count)
					{
						foreach (var quote in _levels.Select(l => _items[l]))
						{
							quote.Volume = 0;
							_changes.Add(quote);
							_items.Remove(quote.Price);
						}

						_levels.Clear();

						foreach (var pair in _items)
							_levels.Add(pair.Key);
					}

					retVal = _changes.ToArray();
					_changes.Clear();
				}

				return retVal;
			}

			private void SetValue(MarketDepth value)
			{
				_items[value.Price] = value;
				_changes.Add(value);
				_levels.Remove(value.Price);
			}
		}

		private readonly SyncDictionary<string, SecurityInfo> _quotes = new SyncDictionary<string, SecurityInfo>();

		public ICollection<MarketDepth> Commit(string security)
		{
			var bids = _quotes[security];

			return bids.GetChanges();
		}

		public void Process(string security, DateTime time, decimal price, int volume, MarketDataType direction, string ecn)
		{
			_quotes.SafeGet(security, key => new SecurityInfo()).SetValue(price, new MarketDepth
			{
				Time = time,
				Price = price,
				Volume = volume,
				Type = direction,
				ECN = ecn,
			});
		}
	}
}
