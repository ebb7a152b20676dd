/*
 * Builds per-security order-book price levels from incremental depth updates and hands subscribers
 * batches of changed levels. UpdateDepth writes a level into the security's PriceLevelBook and
 * queues that security. FlushChanges, for each queued security, first drops levels left untouched
 * since its last flush, then passes the pending changes on, but only for securities registered
 * through ResetSecurity. A removed level is reported as its last entry with volume set to zero.
 * PruneOlderThan drops levels by receive timestamp the same way, and ResetSecurity sends a full
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.DataFeedsCore;

internal sealed class MarketDepthAggregator
{
    /// <summary>
    /// Books are created lazily by UpdateDepth, so a queued security always has an entry here.
    /// </summary>
    private readonly Dictionary<Security, PriceLevelBook> _aggregations = new Dictionary<Security, PriceLevelBook>();
    /// <summary>
    /// FlushChanges reads this set but leaves it intact; only ClearChangedSecurities empties it.
    /// </summary>
    private readonly HashSet<Security> _queuedUpdates = new HashSet<Security>();
    /// <summary>
    /// Filled only by ResetSecurity; FlushChanges reports changes only for securities in this set.
    /// </summary>
    private readonly HashSet<Security> _subscribedSecurities = new HashSet<Security>();

    private Action<IEnumerable<MarketDepth>> _callback;

    public void SubscribeDepth(Action<IEnumerable<MarketDepth>> callback)
    {
        _callback += callback;
    }

    public void UnsubscribeDepth(Action<IEnumerable<MarketDepth>> callback)
    {
        _callback -= callback;
    }

    public void ClearChangedSecurities()
    {
        _queuedUpdates.Clear();
    }

    public void FlushChanges()
    {
        var marketDepths = new List<MarketDepth>();
        foreach (var security in _queuedUpdates)
        {
            var aggregation = _aggregations[security];
            // Runs before GetPendingUpdates so that stale levels, emitted as zero-volume entries,
            // go out in the same batch as the fresh changes.
            aggregation.RebuildPriceIndex();

            if (_subscribedSecurities.Contains(security))
            {
                marketDepths.AddRange(aggregation.GetPendingUpdates());
            }

            // Cleared even for unsubscribed securities, so old changes are never replayed;
            // ResetSecurity's snapshot gives a new subscriber the current state instead.
            aggregation.ClearPendingUpdates();
        }

        if (marketDepths.Count > 0)
        {
            _callback.SafeInvoke(marketDepths);
        }
    }

    public void ResetSecurity(Security security)
    {
        _subscribedSecurities.Add(security);
        var aggregation = _aggregations.TryGetValue(security);
        if (aggregation == null)
        {
            return;
        }

        var enumerable = aggregation.SnapshotLevels();
        if (enumerable.Count() > 0)
        {
            _callback.SafeInvoke(enumerable);
        }
    }

    /// <summary>
    /// Every book is queued so that the zero-volume entries added by RemoveLevelsBefore reach
    /// subscribers on the next FlushChanges.
    /// </summary>
    public void PruneOlderThan(long time)
    {
        foreach (var pair in _aggregations.ToList())
        {
            _queuedUpdates.Add(pair.Key);
            pair.Value.RemoveLevelsBefore(time);
        }
    }

    public void UpdateDepth(Security security, long rptseq, long revision, long recTimestamp, DateTime time, decimal price, int volume, MarketDataType type)
    {
        var aggregation = _aggregations.SafeGet(security, s => new PriceLevelBook());
        aggregation.UpdateLevel(
            price, new TimedMarketDepth(recTimestamp)
            {
                Security = security,
                Time = time,
                Price = price,
                Volume = volume,
                Type = type
            });

        _queuedUpdates.Add(security);
    }

    private sealed class PriceLevelBook
    {
        private readonly Dictionary<decimal /*Price*/, TimedMarketDepth> _cache = new Dictionary<decimal, TimedMarketDepth>();
        private readonly List<MarketDepth> _updates = new List<MarketDepth>();
        /// <summary>
        /// Prices present at the last RebuildPriceIndex and not updated since; always a subset of
        /// the keys of _cache.
        /// </summary>
        private readonly HashSet<decimal /*Price*/> _referencePrices = new HashSet<decimal>();

        public void UpdateLevel(decimal price, TimedMarketDepth update)
        {
            var prevUpdate = _cache.TryGetValue(price);
            if (prevUpdate != null)
            {
                // The side at this price changed, so the old entry goes out with volume zero
                // before the new level is added.
                if (prevUpdate.Type != update.Type)
                {
                    prevUpdate.Volume = 0;
                    _updates.Add(prevUpdate);
                    AddUpdate(update);
                }
                else if (prevUpdate.Volume != update.Volume)
                {
                    AddUpdate(update);
                }
                else
                {
                    // The volume is unchanged, so nothing is reported, but removing the price from
                    // _referencePrices keeps it from being dropped as stale.
                    _cache[price] = update;
                    _referencePrices.Remove(price);
                }
            }
            else
            {
                AddUpdate(update);
            }
        }

        public IEnumerable<MarketDepth> GetPendingUpdates()
        {
            return _updates;
        }

        public IEnumerable<MarketDepth> SnapshotLevels()
        {
            return _cache.Select(u => u.Value).ToArray();
        }

        public void RebuildPriceIndex()
        {
            // Because _referencePrices is a subset of the cache keys, equal counts mean no price
            // was touched since the last rebuild, and nothing is dropped. Example: cache
            // {100,101,102} all in the reference set; an update at 101 leaves {100,102}, so both
            // are zeroed and removed, and the reference set becomes {101}.
            if (_referencePrices.Count == _cache.Count)
            {
                return;
            }

            var referencePrices = _referencePrices.ToArray();

            foreach (var price in referencePrices)
            {
                var update = _cache[price];
                update.Volume = 0;
                _updates.Add(update);
                _cache.Remove(update.Price);
            }

            _referencePrices.Clear();
            foreach (var item in _cache)
            {
                _referencePrices.Add(item.Key);
            }
        }

        public void ClearPendingUpdates()
        {
            _updates.Clear();
        }

        public void RemoveLevelsBefore(long time)
        {
            // The matches are copied to an array first because _cache is modified inside the loop.
            var updates = _cache.Where(u => u.Value.GetTimestamp() < time).ToArray();
            foreach (var update in updates)
            {
                _cache.Remove(update.Key);
                _referencePrices.Remove(update.Key);
                update.Value.Volume = 0;

                _updates.Add(update.Value);
            }
        }

        private void AddUpdate(TimedMarketDepth update)
        {
            _cache[update.Price] = update;
            _updates.Add(update);
            _referencePrices.Remove(update.Price);
        }
    }

    private sealed class TimedMarketDepth : MarketDepth
    {
        /// <summary>
        /// Receive timestamp that RemoveLevelsBefore compares against the cutoff; it is separate
        /// from the Time property.
        /// </summary>
        private long _rectTimestamp;

        public TimedMarketDepth(long rectTimestamp)
        {
            SetRecTimestamp(rectTimestamp);
        }

        public long GetTimestamp()
        {
            return _rectTimestamp;
        }

        private void SetRecTimestamp(long rectTimestamp)
        {
            _rectTimestamp = rectTimestamp;
        }


        public override string ToString()
        {
            return $"{Type} {Price} {Volume}";
        }
    }
}
