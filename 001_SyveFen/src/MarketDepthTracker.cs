/*
 * Keeps an order book of bid and ask levels and derives its totals, extremes and best prices from
 * it. ApplyUpdates takes a batch of levels while holding both list locks and writes each price
 * into the book. It then recounts the whole book and passes the new best levels to SetBestBid and
 * SetBestAsk, which notify subscribers when price or volume changes. Last, it drops crossed and
 * excess levels and rebuilds the figures if anything was dropped. Readers copy either side through
 * the snapshot methods, which take the same locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;

public sealed class MarketDepthTracker
{
    #region Fields

    /// <summary>
    /// Handlers get the new best level for either side through the same delegate, so they tell bid
    /// from ask by the level itself.
    /// </summary>
    private Action<OBVENOMarketDepthEventArgs> _bestChanged;
    private OBVENOMarketDepthEventArgs _bestAsk;
    private OBVENOMarketDepthEventArgs _bestBid;
    /// <summary>
    /// highestAsk and lowestBid are the far ends of the book. Like the best levels, they are only
    /// reassigned when some level qualifies, so a side that empties keeps its last value.
    /// </summary>
    public OBVENOMarketDepthEventArgs highestAsk;
    public OBVENOMarketDepthEventArgs lowestBid;
    public int askVolume;
    public int bidVolume;
    public int askCount;
    public int bidCount;

    /// <summary>
    /// Starts at 1 and is overwritten on every ApplyUpdates pass with the largest single volume in
    /// the book.
    /// </summary>
    public int maxVolume = 1;
    private readonly List<OBVENOMarketDepthEventArgs> _bidsList = new List<OBVENOMarketDepthEventArgs>();
    private readonly List<OBVENOMarketDepthEventArgs> _asksList = new List<OBVENOMarketDepthEventArgs>();

    /// <summary>
    /// Working reference only: for each update it points at the side that the level belongs to.
    /// </summary>
    private List<OBVENOMarketDepthEventArgs> _depthList = new List<OBVENOMarketDepthEventArgs>();
    /// <summary>
    /// Depth cap used for trimming. It starts at 5 and rises to the side count whenever both sides
    /// reach an equal, larger count; that also sets _traderCleared, which nothing resets.
    /// </summary>
    private int _lastMaxCount = 5;
    private bool _traderCleared;

    #endregion

    #region Events

    public void Subscribe(Action<OBVENOMarketDepthEventArgs> e) => _bestChanged += e;

    public void Unsubscribe(Action<OBVENOMarketDepthEventArgs> e) => _bestChanged -= e;

    #endregion

    #region Properties

    /// <summary>
    /// The price getters return 0 when no level has been recorded.
    /// </summary>
    public int HighestAskPrice() => highestAsk != null ? highestAsk.price : 0;

    public int LowestBidPrice() => lowestBid != null ? lowestBid.price : 0;

    public int BestAskPrice() => BestAsk() != null ? BestAsk().price : 0;

    public int BestBidPrice() => BestBid() != null ? BestBid().price : 0;

    public OBVENOMarketDepthEventArgs BestAsk() => _bestAsk;

    /// <summary>
    /// Null is ignored. The event fires on the first value and whenever price or volume differs
    /// from the stored level. The new object is stored even when they match, so the held reference
    /// is always the latest.
    /// </summary>
    public void SetBestAsk(OBVENOMarketDepthEventArgs value)
    {
        if (value == null)
        {
            return;
        }

        var needToInvokeEvent = _bestAsk == null || _bestAsk.price != value.price ||
                                _bestAsk.Volume != value.Volume;

        // установить
        _bestAsk = value;

        if (needToInvokeEvent)
        {
            // Called from ApplyUpdates, so handlers run while both list locks are held.
            _bestChanged.SafeInvoke(_bestAsk);
        }
    }

    public OBVENOMarketDepthEventArgs BestBid() => _bestBid;

    /// <summary>
    /// Mirrors SetBestAsk for the bid side.
    /// </summary>
    public void SetBestBid(OBVENOMarketDepthEventArgs value)
    {
        if (value == null)
        {
            return;
        }

        var needToInvokeEvent = _bestBid == null || _bestBid.price != value.price ||
                                _bestBid.Volume != value.Volume;

        // установить
        _bestBid = value;

        if (needToInvokeEvent)
        {
            _bestChanged.SafeInvoke(_bestBid);
        }
    }

    /// <summary>
    /// Returns a shallow copy taken under the bid lock, so callers can iterate it while updates go
    /// on; the level objects themselves are shared.
    /// </summary>
    public List<OBVENOMarketDepthEventArgs> GetBidsSnapshot()
    {
        lock (_bidsList)
        {
            return _bidsList.GetRange(0, _bidsList.Count);
        }
    }

    public List<OBVENOMarketDepthEventArgs> GetAsksSnapshot()
    {
        lock (_asksList)
        {
            return _asksList.GetRange(0, _asksList.Count);
        }
    }

    /// <summary>
    /// Returns null at once, without waiting, when another thread holds the bid lock. The lock is
    /// reentrant, so a call on the thread that already holds it still succeeds.
    /// </summary>
    public List<OBVENOMarketDepthEventArgs> TryGetBidsSnapshot()
    {
        List<OBVENOMarketDepthEventArgs> result = null;

        if (Monitor.TryEnter(_bidsList))
        {
            result = _bidsList.GetRange(0, _bidsList.Count);
            Monitor.Exit(_bidsList);
        }

        return result;
    }

    public List<OBVENOMarketDepthEventArgs> TryGetAsksSnapshot()
    {
        List<OBVENOMarketDepthEventArgs> result = null;

        if (Monitor.TryEnter(_asksList))
        {
            result = _asksList.GetRange(0, _asksList.Count);
            Monitor.Exit(_asksList);
        }

        return result;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Locks bids, then asks, the same order Clear uses. Each level first removes any level at its
    /// price from both sides, so a price sits on one side only. It is then added to its own side
    /// unless its volume is 0, which makes a zero volume a delete. Example: a bid at 100 with
    /// volume 5, then an incoming ask at 100 with volume 3, leaves only the ask at 100.
    /// </summary>
    public void ApplyUpdates(IEnumerable<OBVENOMarketDepthEventArgs> grouped)
    {
        try
        {
            lock (_bidsList)
            {
                lock (_asksList)
                {
                    foreach (var order in grouped)
                    {
                        var orderTemp = order;
                        _depthList = _bidsList;
                        var temp = _asksList;

                        if (order.type == OBVENO.DataFeedsCore.MarketDataType.Ask)
                        {
                            _depthList = _asksList;
                            temp = _bidsList;
                        }

                        _depthList.RemoveAll(e => e.price == orderTemp.price);
                        temp.RemoveAll(e => e.price == orderTemp.price);

                        if (order.Volume != 0)
                        {
                            _depthList.Add(order);
                        }
                    }

                    // Totals are recounted over the whole book, not adjusted by the batch.
                    askCount = bidCount = askVolume = bidVolume = 0;
                    var lowestTemp = 0;
                    var highestTemp = 0;
                    var maxValue = 0;

                    OBVENOMarketDepthEventArgs bestBidOrder = null;
                    foreach (var bidOrder in _bidsList)
                    {
                        if (bidOrder.Volume > maxValue)
                        {
                            maxValue = bidOrder.Volume;
                        }

                        bidCount += 1;
                        bidVolume += bidOrder.Volume;
                        // highestTemp starts at 0, so a best bid needs a positive price.
                        // Zero-priced bids still count toward the totals but never become the
                        // lowest bid.
                        if (bidOrder.price > highestTemp)
                        {
                            bestBidOrder = bidOrder;
                            highestTemp = bidOrder.price;
                        }

                        if (bidOrder.price == 0)
                        {
                            continue;
                        }

                        if (bidOrder.price < lowestTemp || lowestTemp == 0)
                        {
                            lowestBid = bidOrder;
                            lowestTemp = bidOrder.price;
                        }
                    }

                    if (bestBidOrder != null)
                    {
                        SetBestBid(bestBidOrder); // установить
                    }

                    highestTemp = 0;
                    lowestTemp = 0;
                    OBVENOMarketDepthEventArgs bestAskOrder = null;
                    foreach (var askOrder in _asksList)
                    {
                        if (askOrder.Volume > maxValue)
                        {
                            maxValue = askOrder.Volume;
                        }

                        askCount += 1;
                        askVolume += askOrder.Volume;
                        // On the ask side the highest price is the far end and the lowest nonzero
                        // price is the best, the reverse of the bid loop.
                        if (askOrder.price > highestTemp)
                        {
                            highestTemp = askOrder.price;
                            highestAsk = askOrder;
                        }

                        if (askOrder.price == 0)
                        {
                            continue;
                        }

                        if (askOrder.price < lowestTemp || lowestTemp == 0)
                        {
                            bestAskOrder = askOrder;
                            lowestTemp = askOrder.price;
                        }
                    }

                    if (bestAskOrder != null)
                    {
                        SetBestAsk(bestAskOrder);
                    }

                    // Compares the counts taken before crossed levels are removed. Example: with
                    // the cap at 5, eight levels on each side lift the cap to 8 and turn trimming
                    // on.
                    if (_bidsList.Count == _asksList.Count && _asksList.Count > _lastMaxCount)
                    {
                        _traderCleared = true;
                        _lastMaxCount = _asksList.Count;
                    }

                    // maxVolume is the largest single level across both sides; it is 0 when the
                    // book is empty.
                    maxVolume = maxValue;

                    // Crossed levels are dropped: asks at or below the best bid, and bids at or
                    // above the best ask. Bids are kept when no priced ask remains in the book.
                    _asksList.RemoveAll(e => e.price <= (bestBidOrder != null ? bestBidOrder.price : 0));
                    _bidsList.RemoveAll(e => bestAskOrder != null && e.price >= bestAskOrder.price);

                    // Each pass removes every level at the farthest price, meaning the highest ask
                    // or the lowest bid. The number of passes is the excess counted once up front.
                    // Example: with the cap at 8, 10 asks give two passes that drop the two
                    // highest ask prices.
                    if (_traderCleared)
                    {
                        var askDiff = _asksList.Count - _lastMaxCount;
                        while (askDiff > 0)
                        {
                            --askDiff;
                            var highestPrice = _asksList.Max(e => e.price);
                            _asksList.RemoveAll(e => e.price == highestPrice);
                        }

                        var bidDiff = _bidsList.Count - _lastMaxCount;
                        while (bidDiff > 0)
                        {
                            --bidDiff;
                            var lowestPrice = _bidsList.Min(e => e.price);
                            _bidsList.RemoveAll(e => e.price == lowestPrice);
                        }
                    }

                    // Levels dropped above still sit in the totals, extremes and best prices, so
                    // these are rebuilt once more from the levels that are left.
                    if (_bidsList.Count != bidCount || _asksList.Count != askCount)
                    {
                        // The nested call rebuilds from an empty batch. The monitors are
                        // reentrant, so it does not block on the locks already held, and it
                        // recurses again while its own pass still drops levels.
                        ApplyUpdates(new List<OBVENOMarketDepthEventArgs>());
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // Any exception ends the batch, leaves the levels handled so far in place, and logs
            // only its message.
            LoggerHelper.LogDebug(this, exception.Message);
        }
    }

    /// <summary>
    /// Empties both sides under the same lock order. The best levels, extremes, totals, maxVolume
    /// and the trimming cap keep their values, and exceptions are swallowed.
    /// </summary>
    public void Clear()
    {
        try
        {
            lock (_bidsList)
            {
                lock (_asksList)
                {
                    _bidsList.Clear();
                    _asksList.Clear();
                }
            }
        }
        catch
        {
        }
    }

    #endregion
}
