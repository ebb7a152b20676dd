/*
 * Turns price-level updates for one current security into batched depth changes and immediate
 * ticks. RaiseMarketData writes levels into a per-security DepthBook, which queues each changed or
 * removed level. FlushDepthChanges drains that queue and raises the depth event once per batch,
 * while ticks skip the queue. _security binds the feed to one instrument until
 * ClearCurrentSecurity runs, and flushing reads only that instrument's book.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore;
using OBVENO.Common;

/// <summary>
/// Keeps one depth book per instrument but accepts updates for only one instrument at a time.
/// Queued level changes reach subscribers only when FlushDepthChanges runs.
/// </summary>
internal sealed class MarketDepthFeed : IMarketDataFeed
{
    private Security _security;
    private event Action<IEnumerable<MarketDepth>> NewSnapshot;
    private event Action<Security, MarketDataType, DateTime, decimal, int> TickReceived;
    /// <summary>
    /// Books are never removed, so a security's levels survive ClearCurrentSecurity and are reused
    /// when it becomes current again.
    /// </summary>
    private readonly Dictionary<Security, DepthBook> _mdStorage = new Dictionary<Security, DepthBook>();

    public void SubscribeMarketDepth(Action<IEnumerable<MarketDepth>> handler)
    {
        NewSnapshot += handler;
    }

    public void UnsubscribeMarketDepth(Action<IEnumerable<MarketDepth>> handler)
    {
        NewSnapshot -= handler;
    }

    public void SubscribeMarketData(Action<Security, MarketDataType, DateTime, decimal, int> handler)
    {
        TickReceived += handler;
    }

    public void UnsubscribeMarketData(Action<Security, MarketDataType, DateTime, decimal, int> handler)
    {
        TickReceived -= handler;
    }

    public void ClearCurrentSecurity()
    {
        _security = null;
    }

    /// <summary>
    /// The book lookup cannot miss, because _security is only assigned just before SafeGet creates
    /// its book. An empty batch raises no event.
    /// </summary>
    public void FlushDepthChanges()
    {
        if (_security == null)
            return;

        var storage = _mdStorage[_security];
        var quotes = storage.TakePending();

        if (quotes.Count != 0)
            NewSnapshot.SafeInvoke(quotes);
    }
    public void RaiseMarketData(
        Security security, DateTime time, int id, decimal price, int size, MarketDataType type,bool? isTrade, string ecn)
    {
        // A different security is rejected until ClearCurrentSecurity resets _security. Its book
        // stays in _mdStorage.
        if (_security != null && _security != security)
            throw new Exception(TextResolver.DecodeText(-1887945341));

        _security = security;
        var storage = _mdStorage.SafeGet(security, s => new DepthBook());

        // A null isTrade removes the level at price. Otherwise id -1 marks a tick that is
        // forwarded at once, and any other id sets a level.
        if (isTrade != null)
        {
            if (id != -1)
            {
                var deleted = storage.GetLevel(price);
                // When the stored level at this price is on the other side, a zero-volume copy of
                // it is queued first, so subscribers see the old side cleared before the new
                // level.
                if (deleted != null && deleted.Type != type)
                {
                    deleted.Volume = 0;
                    storage.AddPending(deleted);
                }

                storage.SetLevel(price, new MarketDepth { Security = security, Time = time, Price = price, Volume = size, Type = type, ECN = ecn });
            }
            else
            {
                TickReceived.SafeInvoke(security, type, time, price, size);
            }
        }
        else
        {
            var deleted = storage.GetLevel(price);
            if (deleted != null)
            {
                // The queued entry is the stored instance itself. An earlier unflushed change that
                // queued the same instance will therefore also read zero volume at flush time.
                deleted.Volume = 0;
                storage.AddPending(deleted);
            }
            storage.RemoveLevel(price);
        }
    }

    private sealed class DepthBook
    {
        private readonly Dictionary<decimal, MarketDepth> _storage = new Dictionary<decimal, MarketDepth>();
        private readonly List<MarketDepth> _toFlush = new List<MarketDepth>();

        public MarketDepth GetLevel(decimal price)
        {
            return _storage.TryGetValue(price);
        }

        public void SetLevel(decimal price, MarketDepth item)
        {
            _storage[price] = item;
            AddPending(item);
        }

        public void RemoveLevel(decimal price)
        {
            _storage.Remove(price);
        }

        public void AddPending(MarketDepth item)
        {
            _toFlush.Add(item);
        }

        /// <summary>
        /// The list is copied so the caller keeps its batch while the queue is cleared. For
        /// example, three queued changes come back as three items, and the next call returns an
        /// empty list.
        /// </summary>
        public IList<MarketDepth> TakePending()
        {
            var toFlush = _toFlush.ToList();

            _toFlush.Clear();

            return toFlush;
        }
    }
}
