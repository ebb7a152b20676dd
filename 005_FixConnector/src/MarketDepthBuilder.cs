/*
 * Builds a book of at most ten positional levels per side for one security at a time.
 * RaiseMarketData either removes a level (null isSnapshot) or passes the update to
 * OrderBook.Update, and fires NewTradePrint at once for a first-position update with nonzero price
 * and volume. Every level that is changed, removed, displaced or trimmed is queued, with removed
 * ones carrying Volume 0. FlushDepthChanges drains that queue in one batch. After
 * ClearCurrentSecurity, a flush does nothing until RaiseMarketData locks in a security again, and
 * the old security's OrderBook stays in the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.DataFeedsCore;

/// <summary>
/// Same single-security rule as MarketDepthFeed2. Depth changes go out on FlushDepthChanges; trade prints
/// go out as they arrive.
/// </summary>
internal class MarketDepthBuilder : IMarketDataFeed
{
    /// <summary>
    /// Security currently locked in; null means RaiseMarketData has not run since construction or
    /// since ClearCurrentSecurity.
    /// </summary>
    private Security _security;

    private readonly Dictionary<Security, OrderBook> _securityData = new Dictionary<Security, OrderBook>();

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

        OrderBook orderBook = _securityData[_security];
        // TakeChangedLevels empties the queue, so each change is published by exactly one flush.
        IList<MarketDepth> mds = orderBook.TakeChangedLevels();

        if (mds.Count == 0)
        {
            return;
        }

        NewMarketDepths.SafeInvoke(mds);
    }

    public void RaiseMarketData(Security sec, DateTime time, int pos, decimal price, int volume, MarketDataType type,
        bool? isSnapshot, string propertyName)
    {
        // Repeats of the same security pass, and any security is accepted while none is set.
        if (_security != null && _security != sec)
        {
            throw new Exception("There can be only one security at a time");
        }

        _security = sec;

        OrderBook orderBook = _securityData.SafeGet(sec, key => new OrderBook());

        // A null isSnapshot means deletion; pos and price are used only to locate the level, and
        // volume is ignored.
        if (!isSnapshot.HasValue)
        {
            orderBook.RemoveLevel(type, pos, price);
            return;
        }

        MarketDepth item = orderBook.Update(sec, time, pos, price, volume, type, isSnapshot.Value);

        // The check uses the stored level, whose price may come from an existing level when 0 was
        // passed. Example: pos 1, price 101.5, volume 20 raises NewTradePrint(sec, type, time,
        // 101.5, 20).
        if (pos != 1 || item.Price == 0 || item.Volume == 0)
        {
            return;
        }

        NewTradePrint.SafeInvoke(sec, type, time, item.Price, item.Volume);
    }

    private sealed class OrderBook
    {
        private const int MaxDepth = 10;

        /// <summary>
        /// The price index is shared by bids and asks, so a price holds one level whatever its
        /// side.
        /// </summary>
        private readonly SortedDictionary<decimal, MarketDepth> _byPrice = new SortedDictionary<decimal, MarketDepth>();
        private readonly List<MarketDepth> _bids = new List<MarketDepth>();
        private readonly List<MarketDepth> _asks = new List<MarketDepth>();
        private readonly List<MarketDepth> _changedLevels = new List<MarketDepth>();

        private List<MarketDepth> GetSide(MarketDataType type)
        {
            return type == MarketDataType.Bid ? _bids : _asks;
        }

        /// <summary>
        /// Position (1-based) is tried first and price is the fallback. Example: pos 3 with two
        /// bids searches by price, and price 0 in that case yields null.
        /// </summary>
        private MarketDepth FindLevel(MarketDataType type, int pos, decimal price)
        {
            MarketDepth depth = null;

            if (pos > 0)
            {
                List<MarketDepth> side = GetSide(type);

                if (pos <= side.Count)
                {
                    depth = side[pos - 1];
                }
            }

            if (depth == null && price != 0)
            {
                depth = _byPrice.TryGetValue(price);
            }

            return depth;
        }

        private void TrimLevels(ICollection<MarketDepth> levels)
        {
            // Skip(MaxDepth) selects the 11th level onward. Copying to an array lets the list be
            // modified inside the loop without breaking enumeration.
            MarketDepth[] extraLevels = levels.Skip(MaxDepth).ToArray();

            foreach (MarketDepth depth in extraLevels)
            {
                depth.Volume = 0;
                _changedLevels.Add(depth);
                levels.Remove(depth);
                _byPrice.Remove(depth.Price);
            }
        }

        public MarketDepth Update(Security sec, DateTime time, int pos, decimal price, int volume, MarketDataType type, bool isSnapshot)
        {
            MarketDepth existing = FindLevel(type, pos, price);

            // A level of the other side found at this price is zeroed and queued so consumers drop
            // it.
            if (existing != null && existing.Type != type)
            {
                existing.Volume = 0;
                _changedLevels.Add(existing);
            }

            // A price of 0 reuses the found level's price. Example: pos 2, price 0, with an
            // existing level at 99 gives a new level at 99.
            MarketDepth depth = new MarketDepth
            {
                Security = sec,
                Time = time,
                Price = price == 0 && existing != null ? existing.Price : price,
                Volume = volume,
                Type = type
            };

            if (pos > 0)
            {
                List<MarketDepth> side = GetSide(type);

                // A snapshot inserts at pos and shifts deeper levels down, while an incremental
                // update overwrites in place. Insert throws when pos-1 exceeds Count, and the
                // indexer throws when pos-1 equals or exceeds Count. Example: with ten bids,
                // inserting at pos 1 gives eleven and the old tenth is trimmed.
                if (isSnapshot)
                {
                    side.Insert(pos - 1, depth);
                }
                else
                {
                    side[pos - 1] = depth;
                }

                if (side.Count > MaxDepth)
                {
                    TrimLevels(side);
                }
            }

            // Only a nonzero incoming price is written to the index.
            if (price != 0)
            {
                _byPrice[price] = depth;
            }

            _changedLevels.Add(depth);

            return depth;
        }

        public void RemoveLevel(MarketDataType type, int pos, decimal price)
        {
            MarketDepth existing = FindLevel(type, pos, price);

            if (existing == null)
            {
                return;
            }

            if (pos > 0)
            {
                List<MarketDepth> side = GetSide(type);

                // When pos is within range, the level is removed by position and deeper levels
                // shift up. Otherwise the level found by price is removed by reference.
                if (pos <= side.Count)
                {
                    side.RemoveAt(pos - 1);
                }
                else
                {
                    side.Remove(existing);
                }
            }

            if (price != 0)
            {
                _byPrice.Remove(price);
            }

            // Zeroing the level and queuing it is how the next flush reports the deletion.
            existing.Volume = 0;
            _changedLevels.Add(existing);
        }

        public IList<MarketDepth> TakeChangedLevels()
        {
            // A copy is returned because _changedLevels is cleared and reused.
            List<MarketDepth> changedLevels = _changedLevels.ToList();
            _changedLevels.Clear();
            return changedLevels;
        }
    }
}
