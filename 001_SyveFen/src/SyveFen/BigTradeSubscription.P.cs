namespace SyveFen
{
    public partial class BigTradeSubscription
    {
        /// <summary>The same receiver on the live instrument: its window-addressed replies, filtered by an id
        /// from the ids the live windows (MarketEventHub) draw, so the two never clash.</summary>
        public BigTradeSubscription(ChartWindows.Instrument2 instrument)
        {
            ReceiverId = global::DataFeedClient.NextSequence();
            instrument.AddCandlesReplyHandler((list, id) => { if (id == ReceiverId) _candles?.Invoke(list, id); });
            instrument.AddBigTradesReplyHandler((list, id) => { if (id == ReceiverId) _bigTrades?.Invoke(list, id); });
            instrument.AddProgressHandler((time, id) => { if (id == ReceiverId) _intermediate?.Invoke(time, id); });
        }
    }
}
