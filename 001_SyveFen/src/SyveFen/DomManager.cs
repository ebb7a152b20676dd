/*
 * Keeps an order book of bid and ask levels behind locks on the two lists. CalculateDepth merges a
 * batch of depth updates by price, recomputes counts, cumulative volumes, best and worst levels
 * and the largest volume, then drops crossed levels and, once latched, caps the depth of both
 * sides. Readers get copies through the row properties, which either block or return null when the
 * lock is busy. CalculateDepth and Clear both lock bids before asks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using OBVENO.DataFeedsCore;

using OBVENO.Types;

namespace SyveFen {
	public class DomManager 
	{
		/// <summary>
		/// Largest single-level volume over both sides after the last CalculateDepth.
		/// </summary>
		public int MaxDepthVolume = 1;
		public OBVENOMarketDepthEventArgs BestAsk;
		public OBVENOMarketDepthEventArgs WorstAsk;

		public OBVENOMarketDepthEventArgs BestBid;
		public OBVENOMarketDepthEventArgs WorstBid;

		private readonly List<OBVENOMarketDepthEventArgs> _bids = new List<OBVENOMarketDepthEventArgs>();
		private readonly List<OBVENOMarketDepthEventArgs> _asks = new List<OBVENOMarketDepthEventArgs>();

		/// <summary>
		/// Reassigned for every update to point at the list of the update's side, so it aliases
		/// _bids or _asks.
		/// </summary>
		private List<OBVENOMarketDepthEventArgs> _removableList = new List<OBVENOMarketDepthEventArgs>();

		public int CumAsksVolume;
		public int CumBidsVolume;
		public int AsksLevelsCount;
		public int BidsLevelsCount;

		/// <summary>
		/// Latched true once both sides hold the same number of levels and that number exceeds
		/// _lastAsksCount, which then becomes the depth cap for both sides.
		/// </summary>
		private bool _ePWithMainBidAsk;
		private int _lastAsksCount = 5;

		public int MaxAskPrice => WorstAsk == null ? 0 : WorstAsk.price;

		public int MinBidPrice => WorstBid == null ? 0 : WorstBid.price;

		public int BestAskPrice => BestAsk == null ? 0 :BestAsk.price;

		public int BestBidPrice => BestBid == null ? 0 : BestBid.price;

		public List<OBVENOMarketDepthEventArgs> GetBidRow
		{
			get
			{
				List<OBVENOMarketDepthEventArgs> list2;
				lock (_bids)
				{
					list2 = _bids.GetRange(0, _bids.Count);
				}
				return list2;
			}
		}

		public List<OBVENOMarketDepthEventArgs> GetAskRow
		{
			get
			{
				List<OBVENOMarketDepthEventArgs> list2;
				lock (_asks)
				{
					list2 = _asks.GetRange(0, _asks.Count);
				}
				return list2;
			}
		}

		/// <summary>
		/// Returns null instead of waiting when another thread holds the lock, so callers must
		/// handle null.
		/// </summary>
		public List<OBVENOMarketDepthEventArgs> GetBidRowIfAvailable
		{
			get
			{
				List<OBVENOMarketDepthEventArgs> list = null;

				if (Monitor.TryEnter(_bids))
				{
					list = _bids.GetRange(0, _bids.Count);

					Monitor.Exit(_bids);
				}

				return list;
			}
		}

		public List<OBVENOMarketDepthEventArgs> GetAskRowIfAvailable
		{
			get
			{
				List<OBVENOMarketDepthEventArgs> list = null;

				if (Monitor.TryEnter(_asks))
				{
					list = _asks.GetRange(0, _asks.Count);

					Monitor.Exit(_asks);
				}

				return list;
			}
		}

		public void CalculateDepth(IEnumerable<OBVENOMarketDepthEventArgs> list)
		{
			try
			{
				lock (_bids)
				{
					lock (_asks)
					{
						using IEnumerator<OBVENOMarketDepthEventArgs> avaialibleMarketDepthForSelectedInstrumentEnumerator = list.GetEnumerator();

						while (avaialibleMarketDepthForSelectedInstrumentEnumerator.MoveNext())
						{
							var data = avaialibleMarketDepthForSelectedInstrumentEnumerator.Current;
							// Updates go to the bid side unless typed Ask. The price is removed
							// from both sides, so an ask at 100 replaces any bid at 100 as well as
							// any ask at 100.
							_removableList = _bids;
							var rowForRemoval = _asks;
							if (data.type == MarketDataType.Ask)
							{
								_removableList = _asks;
								rowForRemoval = _bids;
							}

							_removableList.RemoveAll(marketDepthEventArgs => marketDepthEventArgs.price == data.price);
							rowForRemoval.RemoveAll(marketDepthEventArgs => marketDepthEventArgs.price == data.price);

							// Zero volume only deletes the level.
							if (data.Volume != 0)
								_removableList.Add(data);
						}

						AsksLevelsCount = BidsLevelsCount = CumAsksVolume = CumBidsVolume = 0;
						BestAsk = WorstAsk = BestBid = WorstBid = null;

						var num = 0;
						var num2 = 0;
						var num3 = 0;
						// Bids: best is the highest price, worst the lowest nonzero price, with 0
						// used as the "none yet" marker.
						foreach (var t in _bids)
						{
							if (t.Volume > num3)
								num3 = t.Volume;

							BidsLevelsCount++;
							CumBidsVolume += t.Volume;

							if (t.price > num2)
							{
								BestBid = t;
								num2 = t.price;
							}

							if (t.price != 0 && (t.price < num || num == 0))
							{
								WorstBid = t;
								num = t.price;
							}
						}

						num = 0;
						num2 = 0;

						foreach (var t in _asks)
						{
							// num3 is not reset between loops, so it ends as the maximum over both
							// sides.
							if (t.Volume > num3)
								num3 = t.Volume;

							AsksLevelsCount++;
							CumAsksVolume += t.Volume;

							if (t.price > num)
							{
								num = t.price;
								WorstAsk = t;
							}

							if (t.price != 0 && (t.price < num2 || num2 == 0))
							{
								BestAsk = t;
								num2 = t.price;
							}
						}

						// Example: 8 bids and 8 asks with a cap of 5 latch the flag and raise the
						// cap to 8.
						if (_bids.Count == _asks.Count && _asks.Count > _lastAsksCount)
						{
							_ePWithMainBidAsk = true;
							_lastAsksCount = _asks.Count;
						}

						MaxDepthVolume = num3;

						// Drops crossed levels using the best prices computed above, refreshing the
						// best ask in between, so the cached worst ask may point at a removed level.
						_asks.RemoveAll(e => e.price <= BestBidPrice);
						BestAsk = _asks.Where(e => e.price != 0).OrderBy(e => e.price).FirstOrDefault();
						// Removes bids at or above the refreshed best ask; with no ask,
						// BestAskPrice is 0 and nothing is removed.
						_bids.RemoveAll(_eReturn);

						if (!_ePWithMainBidAsk)
							return;

						// Each pass removes every ask at the current highest price, so 10 ask
						// levels with a cap of 8 lose their two highest prices.
						var num4 = _asks.Count - _lastAsksCount;
						
						while (num4 > 0)
						{
							var num5 = _asks.Max(e => e.price);

							num4--;
							_asks.RemoveAll(e => e.price == num5);
						}
							
						// Bids are trimmed from the lowest price upward, mirroring the ask trim.
						var num6 = _bids.Count - _lastAsksCount;

						while (num6 > 0)
						{
							var num7 = _bids.Min(e => e.price);

							num6--;
							_bids.RemoveAll(e => e.price == num7);
						}
							
					}
				}
			}

			catch (Exception exception2)
			{
				OBVENO.Common.Logging.LoggerHelper.LogDebug(this, exception2.Message);
			}
		}

		/// <summary>
		/// Leaves cached best and worst levels, counts, volumes and the depth cap unchanged until
		/// the next CalculateDepth.
		/// </summary>
		public void Clear()
		{
			try
			{
				lock (_bids)
				{
					lock (_asks)
					{
						_bids.Clear();
						_asks.Clear();
					}
				}
			}
			catch { /* ignore */ }
		}

		private bool _eReturn(OBVENOMarketDepthEventArgs e) => BestAskPrice != 0 && e.price >= BestAskPrice;
	}
}
