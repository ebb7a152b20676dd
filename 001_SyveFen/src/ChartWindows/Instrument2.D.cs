using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore;
using OBVENO.Types;

namespace ChartWindows
{
    // Instrument members the feed clients and the candle cache use.
    public partial class Instrument2
    {
        /// <summary>The data server's id of the instrument (ticks, depth, candles and requests name it).</summary>
        public int InstrumentId;
        /// <summary>Time of the last tick received; the resubscription asks the server from here.</summary>
        public DateTime LastTickTime;
        /// <summary>The instrument's current (UTC) time: its last tick time, else now.</summary>
        public DateTime CurrentTime => LastTickTime == default(DateTime) ? DateTime.UtcNow : LastTickTime;
        /// <summary>The id the market data server (history and tick requests) knows the instrument by.</summary>
        public int ProviderId => InstrumentId;

        /// <summary>No connector of the client carries it, so its data comes from the server only.</summary>
        public bool IsServerInstrument() => _securities.Values.All(s => s == null);

        /// <summary>Ticks with open interest in the ECN id slot: every kind but stocks (their ECN is the venue).</summary>
        public bool SupportNumOI() => Type != SymbolType.Stock;

        /// <summary>Windows listening to the period-candle updates (the server sends them while any listens).</summary>
        public int GetUpdateSubscriberCount() => _histogram?.GetInvocationList().Length ?? 0;

        /// <summary>A subscription was sent: history is pending until the server completes it.</summary>
        public void BeginSubscription() => IsLoaded = false;

        /// <summary>The server sent the instrument's data up to time: live from here on; the security handlers hear of each connector's security.</summary>
        public void CompleteSubscription(DateTime time)
        {
            if (time > LastTickTime) LastTickTime = time;
            IsSubscribed = true;
            CompleteHistory();
            foreach (KeyValuePair<IDataFeedConnector, Security> found in _securities.ToList())
                if (found.Value != null) _security?.Invoke(this, found.Value, found.Key);
        }

        /// <summary>Progress of a tick request of window appId.</summary>
        public void OnDataReceivedPartial(DateTime time, int appId) => ReportHistoryProgress(time, appId);

        /// <summary>Ticks answering a request of window appId, grouped into big trades for it.</summary>
        public void OnDataReceived(List<Tick> ticks, int appId, int minVol, int maxVol)
        {
            BigTrade open = null;
            bool listed = false;
            SimpleBigTrade russian = null;
            ReportBigTrades(IsRussianMarket() ? GroupRussianTrades(ticks, ref russian, out _) : GroupBigTrades(ticks, ref open, ref listed, out _), appId);
        }

        private byte _tradeId;

        /// <summary>The instrument's next big-trade id (wraps after 255).</summary>
        private byte NextTradeId() => ++_tradeId;

        /// <summary>
        /// Ticks grouped into big trades, each listed once: a ZenFire trade runs while its id and time stay the
        /// same, any other starts at a tick with a previous ask (a TradeAggregator batch opens with one) and is
        /// listed once calculated (a ZenFire or aggregated one at once). open and listed carry the running trade and
        /// whether it is listed between batches; one listed before that this batch extends comes back as updated.
        /// </summary>
        private List<BigTrade> GroupBigTrades(List<Tick> ticks, ref BigTrade open, ref bool listed, out BigTrade updated)
        {
            var trades = new List<BigTrade>();
            BigTrade carried = listed ? open : null;
            updated = null;
            foreach (Tick tick in ticks)
            {
                if (tick.ZenFireTick != null)
                {
                    if (open == null || open.ID != tick.ZenFireTick.Id || open.Time != tick.ZenFireTick.Time)
                    {
                        open = new BigTrade(tick.ZenFireTick);
                        listed = false;
                    }
                    open.AddZenFireTick(tick.ZenFireTick, tick.Direction);
                }
                else
                {
                    if (tick.PrevAsk != null && tick.PrevAsk.Price != 0 || tick.ObvenoMarketData?.Type == ObvenoMarketData.DataType.PrevAsk)
                    {
                        open = new BigTrade(tick.PrevBid, tick.PrevAsk) { ID = NextTradeId() };
                        listed = false;
                    }
                    if (open == null) continue;
                    open.AddTick(tick);
                }
                if (open == carried) updated = open;
                else if (!listed && (open.Calculated || tick.PrevAsk == null))
                {
                    trades.Add(open);
                    listed = true;
                }
            }
            return trades;
        }

        /// <summary>
        /// Russian-market ticks grouped into big trades: a trade runs while ticks keep its first tick's time and
        /// direction and the price doesn't turn against it; each is listed in the batch that starts it. open is
        /// the trade carried between batches; when this batch extends it, it comes back as updated.
        /// </summary>
        private List<BigTrade> GroupRussianTrades(List<Tick> ticks, ref SimpleBigTrade open, out BigTrade updated)
        {
            var started = new List<SimpleBigTrade>();
            SimpleBigTrade carried = open;
            int carriedTicks = open?.Ticks.Count ?? 0;
            foreach (Tick tick in ticks)
            {
                if (open != null && tick.Time == open.FirstTick.Time && tick.Direction == open.FirstTick.Direction &&
                    (tick.Direction == TradeDirection.Buy && tick.Print.Price >= open.LastTick.Print.Price || tick.Direction == TradeDirection.Sell && tick.Print.Price <= open.LastTick.Print.Price))
                    open.AddTick(tick);
                else
                    started.Add(open = new SimpleBigTrade(tick, NextTradeId()));
            }
            updated = carried != null && carried.Ticks.Count != carriedTicks ? new BigTrade(carried) : null;
            return started.Select(t => new BigTrade(t)).ToList();
        }
    }
}
