/*
 * Contract for a market-data feed: callers add and remove handlers for market-depth batches and
 * for single market-data points. The feed is also asked to raise data, flush pending depth
 * changes, and clear its current security.
 */
using System;
using System.Collections.Generic;
using OBVENO.DataFeedsCore;

internal interface IMarketDataFeed
{
    void SubscribeMarketDepth(Action<IEnumerable<MarketDepth>> handler);

    void UnsubscribeMarketDepth(Action<IEnumerable<MarketDepth>> handler);

    /// <summary>
    /// The handler's arguments come in a different order from RaiseMarketData's parameters, and the
    /// handler has no slot for the index, side flag or id.
    /// </summary>
    void SubscribeMarketData(Action<Security, MarketDataType, DateTime, decimal, int> handler);

    void UnsubscribeMarketData(Action<Security, MarketDataType, DateTime, decimal, int> handler);

    void ClearCurrentSecurity();

    void FlushDepthChanges();

    void RaiseMarketData(Security security, DateTime time, int index, decimal price, int volume, MarketDataType dataType, bool? isBuy, string id);
}
