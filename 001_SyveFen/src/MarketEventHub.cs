/*
 * Connects to one instrument's reply streams and passes each reply on to this object's own
 * subscribers. A reply is passed on only when it carries the id held in TrackedIndex. The
 * constructor registers a private handler with the instrument for each stream: candles, big
 * trades, single candle, black box, depth and time progress. Each handler drops replies tagged
 * with another id and invokes the matching subscriber delegate. Subscribers add and remove
 * themselves through paired Subscribe/Unsubscribe methods, which update the delegate fields
 * without locks. TimeRangeFilter separately records the first and last bar indices that fall
 * inside a time window.
 */
using System;
using System.Collections.Generic;
using OBVENO.Types;
using ChartWindows;
using MoreLinq;
using Candle = SyveFen.Candle;

public sealed class MarketEventHub
{
    /// <summary>
    /// Each field holds the combined subscriber list for one stream and is null when nothing is
    /// subscribed, hence the null-conditional invokes.
    /// </summary>
    private TimeIndexHandler _barTimeChanged;
    private DepthEventsHandler _depthUpdated;
    private BlackBoxListHandler _blackBoxUpdated;
    private CandleListHandler _candlesUpdated;
    private BigTradeListHandler _bigTradesUpdated;
    private CandleIndexHandler _candleUpdated;
    /// <summary>
    /// Sequence id that replies must carry to be forwarded; replies with any other id are ignored.
    /// </summary>
    public int TrackedIndex;

    public MarketEventHub(Instrument2 source)
    {
        // A fresh id from the data feed client makes this hub accept only replies tagged for it.
        TrackedIndex = DataFeedClient.NextSequence();
        source.AddCandlesReplyHandler(new CandleListHandler(ForwardCandlesUpdate));
        source.AddBigTradesReplyHandler(new BigTradeListHandler(ForwardBigTradesUpdate));
        source.AddCandleReplyHandler(new CandleIndexHandler(CandleUpdated));
        source.AddBlackBoxHandler(new BlackBoxListHandler(BlackBoxUpdated));
        // The depth reply's id is used only for filtering; subscribers receive just the depth
        // list.
        source.AddDepthReplyHandler((List<OBVENOMarketDepthEventArgs> depth, int appId) =>
        {
            if (appId != TrackedIndex) return;
            _depthUpdated?.Invoke(depth);
        });
        source.AddProgressHandler(new TimeIndexHandler((DateTime time, int appId) =>
        {
            if (appId != TrackedIndex) return;
            _barTimeChanged?.Invoke(time, appId);
        }));
    }

    public void SubscribeBarTimeChanged(TimeIndexHandler action)
    {
        // Lock-free update: build the combined delegate from a snapshot, then publish it only if
        // the field still holds that snapshot. If another thread changed the field in between,
        // CompareExchange returns the newer value and the loop retries with it, so concurrent
        // subscriptions are not lost.
        var del = _barTimeChanged;
        TimeIndexHandler original;
        do
        {
            original = del;
            var desired = (TimeIndexHandler)Delegate.Combine(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _barTimeChanged, desired, original);
        } while (del != original);
    }

    /// <summary>
    /// Same retry loop with Delegate.Remove, which takes out the last matching entry; removing a
    /// handler that was never added leaves the list unchanged.
    /// </summary>
    public void UnsubscribeBarTimeChanged(TimeIndexHandler action)
    {
        var del = _barTimeChanged;
        TimeIndexHandler original;
        do
        {
            original = del;
            var desired = (TimeIndexHandler)Delegate.Remove(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _barTimeChanged, desired, original);
        } while (del != original);
    }

    /// <summary>
    /// The Subscribe/Unsubscribe pairs below repeat the compare-and-swap pattern of
    /// SubscribeBarTimeChanged for their own streams.
    /// </summary>
    public void SubscribeDepthUpdated(DepthEventsHandler action)
    {
        var del = _depthUpdated;
        DepthEventsHandler original;
        do
        {
            original = del;
            var desired = (DepthEventsHandler)Delegate.Combine(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _depthUpdated, desired, original);
        } while (del != original);
    }

    public void UnsubscribeDepthUpdated(DepthEventsHandler action)
    {
        var del = _depthUpdated;
        DepthEventsHandler original;
        do
        {
            original = del;
            var desired = (DepthEventsHandler)Delegate.Remove(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _depthUpdated, desired, original);
        } while (del != original);
    }

    public void SubscribeBlackBoxUpdated(BlackBoxListHandler action)
    {
        var del = _blackBoxUpdated;
        BlackBoxListHandler original;
        do
        {
            original = del;
            var desired = (BlackBoxListHandler)Delegate.Combine(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _blackBoxUpdated, desired, original);
        } while (del != original);
    }

    public void UnsubscribeBlackBoxUpdated(BlackBoxListHandler action)
    {
        var del = _blackBoxUpdated;
        BlackBoxListHandler original;
        do
        {
            original = del;
            var desired = (BlackBoxListHandler)Delegate.Remove(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _blackBoxUpdated, desired, original);
        } while (del != original);
    }

    public void SubscribeCandlesUpdated(CandleListHandler action)
    {
        var del = _candlesUpdated;
        CandleListHandler original;
        do
        {
            original = del;
            var desired = (CandleListHandler)Delegate.Combine(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _candlesUpdated, desired, original);
        } while (del != original);
    }

    public void UnsubscribeCandlesUpdated(CandleListHandler action)
    {
        var del = _candlesUpdated;
        CandleListHandler original;
        do
        {
            original = del;
            var desired = (CandleListHandler)Delegate.Remove(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _candlesUpdated, desired, original);
        } while (del != original);
    }

    public void SubscribeBigTradesUpdated(BigTradeListHandler action)
    {
        var del = _bigTradesUpdated;
        BigTradeListHandler original;
        do
        {
            original = del;
            var desired = (BigTradeListHandler)Delegate.Combine(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _bigTradesUpdated, desired, original);
        } while (del != original);
    }

    public void UnsubscribeBigTradesUpdated(BigTradeListHandler action)
    {
        var del = _bigTradesUpdated;
        BigTradeListHandler original;
        do
        {
            original = del;
            var desired = (BigTradeListHandler)Delegate.Remove(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _bigTradesUpdated, desired, original);
        } while (del != original);
    }

    public void SubscribeCandleUpdated(CandleIndexHandler action)
    {
        var del = _candleUpdated;
        CandleIndexHandler original;
        do
        {
            original = del;
            var desired = (CandleIndexHandler)Delegate.Combine(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _candleUpdated, desired, original);
        } while (del != original);
    }

    public void UnsubscribeCandleUpdated(CandleIndexHandler action)
    {
        var del = _candleUpdated;
        CandleIndexHandler original;
        do
        {
            original = del;
            var desired = (CandleIndexHandler)Delegate.Remove(original, action);
            del = System.Threading.Interlocked.CompareExchange(ref _candleUpdated, desired, original);
        } while (del != original);
    }

    /// <summary>
    /// Taking a new id makes later replies tagged with the old id fall through the filters, so
    /// responses to earlier requests no longer reach subscribers.
    /// </summary>
    public void ResetTrackedIndex()
    {
        TrackedIndex = DataFeedClient.NextSequence();
    }

    /// <summary>
    /// Filtering happens here, before subscribers run, so handlers never see another request's
    /// black box data.
    /// </summary>
    private void BlackBoxUpdated(List<BlackBoxItem> items, int appId)
    {
        if (appId != TrackedIndex) return;
        _blackBoxUpdated?.Invoke(items, appId);
    }

    private void CandleUpdated(Candle candle, int appId)
    {
        if (appId != TrackedIndex) return;
        _candleUpdated?.Invoke(candle, appId);
    }

    /// <summary>
    /// Public, but still applies the same id filter, so a direct call with a different id does
    /// nothing.
    /// </summary>
    public void ForwardCandlesUpdate(List<Candle> candles, int appId)
    {
        if (appId != TrackedIndex) return;
        _candlesUpdated?.Invoke(candles, appId);
    }

    public void ForwardBigTradesUpdate(List<BigTrade> trades, int appId)
    {
        if (appId != TrackedIndex) return;
        _bigTradesUpdated?.Invoke(trades, appId);
    }
}

/// <summary>
/// Tracks which bar indices fall inside the time window from StartTime to EndTime, both ends
/// inclusive. The index fields hold -1 until the first bar is accepted.
/// </summary>
internal sealed class TimeRangeFilter
{
    public DateTime StartTime, EndTime;
    public int FirstIndex = -1;
    public int LastIndex = -1;

    /// <summary>
    /// Example: with a window of 10:00 to 11:00, bars 5 at 10:00 and 7 at 10:30 give FirstIndex 5
    /// and LastIndex 7. A bar at 11:01 returns false and changes nothing.
    /// </summary>
    public bool TryIncludeBar(int barCount, DateTime time)
    {
        if (time > EndTime)
            return false;

        if (time < StartTime)
            return false;

        // FirstIndex is set only by the first accepted bar, so it assumes bars are offered in
        // ascending index order.
        if (FirstIndex == -1)
            FirstIndex = barCount;
        // LastIndex only grows, so offering an earlier bar again does not move it back.
        if (barCount > LastIndex)
            LastIndex = barCount;

        return true;
    }
}
