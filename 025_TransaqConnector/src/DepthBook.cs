/*
 * Keeps the current price levels for each integer security id, turns every level update into
 * MarketDepth change records, and hands out the queued changes per instrument. ApplyDepthUpdate
 * marks the id dirty, updates that instrument's level map and queues records. GetSnapshots drains
 * the queue of each dirty id. The dirty set is cleared only by ClearDirtyKeys or Reset, not by
 * GetSnapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.DataFeedsCore;

internal sealed class DepthBook
{
    private readonly Dictionary<int, InstrumentBook> _securityData = new Dictionary<int, InstrumentBook>();
    private readonly HashSet<int> _updateBook = new HashSet<int>();

    public void ClearDirtyKeys() => _updateBook.Clear();

    public IEnumerable<Tuple<int, ICollection<MarketDepth>>> GetSnapshots()
    {
        // Runs lazily, so adding a new dirty id during enumeration makes the HashSet enumerator
        // throw. Enumerating twice yields empty lists the second time, because TakeTrades drains
        // the queue.
        foreach (var sec in _updateBook)
            yield return new Tuple<int, ICollection<MarketDepth>>(sec, _securityData[sec].TakeTrades());
    }

    public void ApplyDepthUpdate(int secId, DateTime time, decimal price, int bid, int ask) //bid == -1 || ask == -1 value remove
    {
        _updateBook.Add(secId);

        var secData = _securityData.SafeGet(secId, _ => new InstrumentBook());

        // An unknown price is ignored, but the id still stays marked dirty.
        if (bid == -1 || ask == -1)
        {
            var removeItem = secData.GetLevel(price);
            if (removeItem == null)
                return;

            // A removal is published as a zero-volume copy of the stored level.
            secData.AddTrade(new MarketDepth
            {
                Time = removeItem.Time,
                Price = removeItem.Price,
                Volume = 0,
                Type = removeItem.Type
            });
            secData.RemoveLevel(price);
        }
        else
        {
            MarketDataType? bidOrAsk = null;
            if (bid > 0)
                bidOrAsk = MarketDataType.Bid;

            // Ask is checked after bid, so it wins when both are positive: bid=5, ask=3 gives an
            // Ask of volume 3.
            if (ask > 0)
                bidOrAsk = MarketDataType.Ask;

            // Any other values that are not positive also end up here, for example bid=-2, ask=0.
            if (bidOrAsk == null)
                throw new Exception("bid == 0 and ask == 0");

            var oldItem = secData.GetLevel(price);
            // When a price switches sides, the old side is first queued with zero volume.
            if (oldItem != null && oldItem.Type != bidOrAsk.Value)
            {
                secData.AddTrade(new MarketDepth
                {
                    Time = oldItem.Time,
                    Price = oldItem.Price,
                    Volume = 0,
                    Type = oldItem.Type
                });
            }

            var newItem = new MarketDepth
            {
                Time = time,
                Price = price,
                Volume = bidOrAsk.Value == MarketDataType.Bid ? bid : ask,
                Type = bidOrAsk.Value
            };

            secData.AddTrade(newItem);
            secData.SetLevel(price, newItem);
        }
    }

    public void Reset()
    {
        _updateBook.Clear();
        _securityData.Clear();
    }

    private sealed class InstrumentBook
    {
        private readonly SortedDictionary<decimal, MarketDepth> _data = new SortedDictionary<decimal, MarketDepth>();
        private readonly List<MarketDepth> _filter = new List<MarketDepth>();

        public MarketDepth GetLevel(decimal price) => _data.TryGetValue(price);

        public void SetLevel(decimal price, MarketDepth depth) => _data[price] = depth;

        public void RemoveLevel(decimal price) => _data.Remove(price);

        public void AddTrade(MarketDepth depth) => _filter.Add(depth);

        public IList<MarketDepth> TakeTrades()
        {
            // Copies the list before clearing it, so the caller keeps its records.
            var result = _filter.ToList();
            _filter.Clear();
            return result;
        }
    }
}
