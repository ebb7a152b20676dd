/*
 * Turns per-ticker price, size and depth callbacks into MarketDepth and Trade objects for one
 * Security and hands them to three delegate lists. StoreQuoteValue must run before
 * RaiseMarketEvent for a ticker, because sizes are paired with the bid, ask or last price already
 * stored. A trade size is held until FlushPendingTrade delivers it. ProcessDepthUpdate keeps its
 * own bid and ask book, clears levels an update makes stale, and sends the changed levels as one
 * batch. Prices on both paths are multiplied by the same level count, and the maps and lists use
 * no locks; only subscription changes use compare-exchange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.DataFeedsCore;
using IBApi;

sealed class MarketDataBridge
{
    public Security Security;
    /// <summary>
    /// Both maps are the caller's dictionaries, held by reference and keyed by ticker id. The
    /// primary one also supplies the exchange stamped on each event RaiseMarketEvent builds.
    /// </summary>
    private readonly Dictionary<int, Contract> m_contractList;
    private readonly Dictionary<int, Contract> m_plContractList;
    private Action<Trade> m_tradeSubscribers;
    private Action<List<MarketDepth>> m_marketDepthSubscribers;
    private Action<MarketDepth> m_timeAndSales;
    /// <summary>
    /// Multiplier applied to each incoming quote and depth price before it is stored; with 100, a
    /// price of 1.25 is kept as 125.
    /// </summary>
    private int numberOfLevels = 1;
    private readonly Dictionary<int, decimal> m_dictBidPrice = new Dictionary<int, decimal>();
    private readonly Dictionary<int, decimal> m_dictAskPrice = new Dictionary<int, decimal>();
    private readonly Dictionary<int, decimal> m_dictLast = new Dictionary<int, decimal>();
    private readonly Dictionary<int, int> m_dictLastVolume = new Dictionary<int, int>();
    private readonly List<MarketDepth> m_listAsks = new List<MarketDepth>();
    private readonly List<MarketDepth> m_listBids = new List<MarketDepth>();
    private readonly Dictionary<int, Trade> m_dictTrades = new Dictionary<int, Trade>();
    /// <summary>
    /// Highest depth position seen so far, treated as the deepest level of the book; it only grows.
    /// </summary>
    private int m_lastUpdDepthsIndex;

    public MarketDataBridge(Security security, Dictionary<int, Contract> con, Dictionary<int, Contract> plcon, int numOfLev)
    {
        m_contractList = con;
        m_plContractList = plcon;
        numberOfLevels = numOfLev;
        Security = security;
    }

    /// <summary>
    /// Lock-free add: read the delegate, build the combined one, and swap it in only if the field
    /// still holds what was read. If another thread changed it meanwhile, CompareExchange returns
    /// the newer value and the loop retries on it, so no concurrent subscription is lost.
    /// </summary>
    public void SubscribeTrade(Action<Trade> gotTick)
    {
        var prev = m_tradeSubscribers;

        Action<Trade> current;

        do
        {
            current = prev;
            var desired = (Action<Trade>)Delegate.Combine(current, gotTick);

            prev = Interlocked.CompareExchange(ref m_tradeSubscribers, desired, current);
        } while (!ReferenceEquals(prev, current));
    }

    /// <summary>
    /// Same compare-exchange loop as SubscribeTrade, using Delegate.Remove; removing a handler that
    /// was never added leaves the list unchanged.
    /// </summary>
    public void UnsubscribeTrade(Action<Trade> gotTick)
    {
        var prev = m_tradeSubscribers;

        Action<Trade> current;

        do
        {
            current = prev;
            var desired = (Action<Trade>)Delegate.Remove(current, gotTick);

            prev = Interlocked.CompareExchange(ref m_tradeSubscribers, desired, current);
        } while (!ReferenceEquals(prev, current));
    }

    public void SubscribeDepthBatch(Action<List<MarketDepth>> gotMarketDepth)
    {
        var prev = m_marketDepthSubscribers;

        Action<List<MarketDepth>> current;

        do
        {
            current = prev;
            var desired = (Action<List<MarketDepth>>)Delegate.Combine(current, gotMarketDepth);

            prev = Interlocked.CompareExchange(ref m_marketDepthSubscribers, desired, current);
        } while (!ReferenceEquals(prev, current));
    }

    public void UnsubscribeDepthBatch(Action<List<MarketDepth>> gotMarketDepth)
    {
        var prev = m_marketDepthSubscribers;

        Action<List<MarketDepth>> current;

        do
        {
            current = prev;
            var desired = (Action<List<MarketDepth>>)Delegate.Remove(current, gotMarketDepth);

            prev = Interlocked.CompareExchange(ref m_marketDepthSubscribers, desired, current);
        } while (!ReferenceEquals(prev, current));
    }

    /// <summary>
    /// Handlers added here receive the single-sided size events from RaiseMarketEvent, not the
    /// depth batches.
    /// </summary>
    public void SubscribeDepth(Action<MarketDepth> gotMarketDepth)
    {
        var prev = m_timeAndSales;

        Action<MarketDepth> current;

        do
        {
            current = prev;
            var desired = (Action<MarketDepth>)Delegate.Combine(current, gotMarketDepth);

            prev = Interlocked.CompareExchange(ref m_timeAndSales, desired, current);
        } while (!ReferenceEquals(prev, current));
    }

    public void UnsubscribeDepth(Action<MarketDepth> gotMarketDepth)
    {
        var prev = m_timeAndSales;

        Action<MarketDepth> current;

        do
        {
            current = prev;
            var desired = (Action<MarketDepth>)Delegate.Remove(current, gotMarketDepth);

            prev = Interlocked.CompareExchange(ref m_timeAndSales, desired, current);
        } while (!ReferenceEquals(prev, current));
    }

    public bool HasPrimaryContract(int id)
    {
        return m_contractList.ContainsKey(id);
    }

    public bool HasSecondaryContract(int id)
    {
        return m_plContractList.ContainsKey(id);
    }

    /// <summary>
    /// Only fields 1, 2 and 4 are kept, as bid, ask and last price, scaled like the depth; any
    /// other field is ignored. Later sizes for the same ticker are paired with these prices.
    /// </summary>
    public void StoreQuoteValue(int field, double price, int tickerId)
    {
        try
        {
            // The decimal cast throws for NaN, infinity or out-of-range values; the empty catch
            // then drops the quote and keeps the earlier one.
            price *= numberOfLevels;
            if (field == 1)
            {
                if (!m_dictBidPrice.ContainsKey(tickerId))
                    m_dictBidPrice.Add(tickerId, (decimal)price);
                else
                    m_dictBidPrice[tickerId] = (decimal)price;
            }

            if (field == 2)
            {
                if (!m_dictAskPrice.ContainsKey(tickerId))
                    m_dictAskPrice.Add(tickerId, (decimal)price);
                else
                    m_dictAskPrice[tickerId] = (decimal)price;
            }

            if (field == 4)
            {
                if (!m_dictLast.ContainsKey(tickerId))
                    m_dictLast.Add(tickerId, (decimal)price);
                else
                    m_dictLast[tickerId] = (decimal)price;
            }
        }
        catch { }
    }

    public void ProcessDepthUpdate(MarketDepth update, int position)
    {
        try
        {
            // The caller's object is scaled in place, and this same instance is kept in the book
            // and sent to subscribers.
            update.Price *= numberOfLevels;

            var toUpdate = new List<MarketDepth>();

            if (position > m_lastUpdDepthsIndex)
                m_lastUpdDepthsIndex = position;

            // At the deepest level seen, every level on the same side beyond the new price is
            // dropped: bids at or below it, asks at or above it. For example, with bids 9.9 and
            // 9.8, a bid at the deepest position priced 9.9 zeroes both, and the update then
            // re-adds 9.9.
            if (position == m_lastUpdDepthsIndex)
            {
                if (update.Type == MarketDataType.Bid)
                {
                    toUpdate.AddRange(m_listBids.Where(depth => depth.Price <= update.Price));
                    m_listBids.RemoveAll(depth => depth.Price <= update.Price);
                }
                if (update.Type == MarketDataType.Ask)
                {
                    toUpdate.AddRange(m_listAsks.Where(depth => depth.Price >= update.Price));
                    m_listAsks.RemoveAll(depth => depth.Price >= update.Price);
                }
                foreach (var item in toUpdate)
                {
                    item.Volume = 0;
                }
            }

            // At the top of book, better-priced levels on the same side and crossed levels on the
            // other side are dropped. For example, with bid 10.0 and asks 10.1 and 10.2, a
            // position-0 bid at 10.1 zeroes the 10.1 ask. While 0 is still the deepest position
            // seen, the block above has also run and zeroed the 10.0 bid.
            if (position == 0)
            {
                if (update.Type == MarketDataType.Bid)
                {
                    toUpdate.AddRange(m_listBids.Where(depth => depth.Price > update.Price));
                    m_listBids.RemoveAll(depth => depth.Price > update.Price);
                    toUpdate.AddRange(m_listAsks.Where(depth => depth.Price <= update.Price));
                    m_listAsks.RemoveAll(depth => depth.Price <= update.Price);
                }
                if (update.Type == MarketDataType.Ask)
                {
                    toUpdate.AddRange(m_listBids.Where(depth => depth.Price >= update.Price));
                    m_listBids.RemoveAll(depth => depth.Price >= update.Price);
                    toUpdate.AddRange(m_listAsks.Where(depth => depth.Price < update.Price));
                    m_listAsks.RemoveAll(depth => depth.Price < update.Price);
                }

                // Zeroing changes the removed instances themselves, which are the same objects
                // earlier batches delivered, so this batch reports them as emptied levels.
                foreach (var item in toUpdate)
                {
                    item.Volume = 0;
                }
            }

            // The batch ends with the update itself, after any zero-volume levels it displaced.
            toUpdate.Add(update);

            // An existing level at exactly this price is replaced rather than duplicated.
            if (update.Type == MarketDataType.Bid)
            {
                m_listBids.RemoveAll(depth => depth.Price == update.Price);
                m_listBids.Add(update);
            }
            if (update.Type == MarketDataType.Ask)
            {
                m_listAsks.RemoveAll(depth => depth.Price == update.Price);
                m_listAsks.Add(update);
            }
            if (m_marketDepthSubscribers != null)
                m_marketDepthSubscribers(toUpdate);
        }
        catch { }
    }

    /// <summary>
    /// Fields 0 and 3 are bid and ask sizes, sent at once with the stored price for the ticker.
    /// Field 5 is a trade size and is held as a pending Trade instead. A size that arrives before
    /// any matching price is dropped.
    /// </summary>
    public void RaiseMarketEvent(int field, int size, int tickerId)
    {
        try
        {
            if (field == 3)
            {
                if (m_dictAskPrice.ContainsKey(tickerId))
                {
                    var md = new MarketDepth();
                    md.Price = m_dictAskPrice[tickerId];
                    // Indexing the primary map throws for a ticker known only to the secondary
                    // map; the catch below then drops the event.
                    md.ECN = m_contractList[tickerId].Exchange;
                    md.Security = Security;
                    md.Time = DateTime.UtcNow;
                    md.Type = MarketDataType.Ask;
                    md.Volume = size;
                    MarketDepth depth = md;
                    OBVENO.Common.Extensions.SafeInvoke(m_timeAndSales, depth);
                }
                return;
            }
            if (field == 0)
            {
                if (m_dictBidPrice.ContainsKey(tickerId))
                {
                    var md = new MarketDepth();
                    md.Price = m_dictBidPrice[tickerId];
                    md.ECN = m_contractList[tickerId].Exchange;
                    md.Security = Security;
                    md.Time = DateTime.UtcNow;
                    md.Type = MarketDataType.Bid;
                    md.Volume = size;
                    MarketDepth depth = md;
                    OBVENO.Common.Extensions.SafeInvoke(m_timeAndSales, depth);
                }
                return;
            }
            if (field == 5)
            {
                // Zero sizes, and sizes with no stored last price, make no trade.
                if (size == 0) return;
                if (!m_dictLast.ContainsKey(tickerId))
                    return;
                var price = m_dictLast[tickerId];
                var volume = size;

                var trade = new Trade
                {
                    Price = price,
                    Time = DateTime.UtcNow,
                    Security = Security,
                    Volume = volume,
                    ECN = m_contractList[tickerId].Exchange
                };

                // Only the newest pending trade per ticker is kept; a second size before
                // FlushPendingTrade overwrites the first.
                if (!m_dictTrades.ContainsKey(tickerId))
                    m_dictTrades.Add(tickerId, trade);
                else
                    m_dictTrades[tickerId] = trade;
            }
        }
        catch (Exception)
        { }
    }

    /// <summary>
    /// Delivers and clears the pending trade for the ticker, so each stored trade goes out once;
    /// with none pending nothing happens.
    /// </summary>
    public void FlushPendingTrade(int tickerId)
    {
        if (m_dictTrades.ContainsKey(tickerId))
        {
            OBVENO.Common.Extensions.SafeInvoke(m_tradeSubscribers, m_dictTrades[tickerId]);
            m_dictTrades.Remove(tickerId);
        }
    }


}
