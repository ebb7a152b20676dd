using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>The server sent the instrument's data up to time: live from here on.</summary>
        public void CompleteSubscription(DateTime time)
        {
            if (time > LastTickTime) LastTickTime = time;
            IsSubscribed = true;
            CompleteHistory();
        }

        /// <summary>Progress of a tick request of window appId.</summary>
        public void OnDataReceivedPartial(DateTime time, int appId) => ReportHistoryProgress(time, appId);

        /// <summary>Ticks answering a request of window appId, grouped into big trades for it.</summary>
        public void OnDataReceived(List<Tick> ticks, int appId, int minVol, int maxVol)
        {
            BigTrade open = null;
            ReportBigTrades(GroupBigTrades(ticks, ref open), appId);
        }

        /// <summary>Ticks grouped into big trades; open is the quote-started trade carried between batches.</summary>
        private static List<BigTrade> GroupBigTrades(List<Tick> ticks, ref BigTrade open)
        {
            var trades = new List<BigTrade>();
            BigTrade current = null;
            bool zenFire = ticks.Count != 0 && ticks[0].ZenFireTick != null;
            foreach (Tick tick in ticks)
            {
                if (zenFire)
                {
                    // A ZenFire trade runs while its id and time stay the same; the last one is kept too.
                    if (current == null || current.ID != tick.ZenFireTick.Id || current.Time != tick.ZenFireTick.Time)
                    {
                        if (current != null) trades.Add(current);
                        current = new BigTrade(tick.ZenFireTick);
                    }
                    current.AddZenFireTick(tick.ZenFireTick, tick.Direction);
                    continue;
                }
                // Otherwise a trade starts at each tick with a previous ask and counts once calculated.
                if (tick.PrevAsk != null && tick.PrevAsk.Price != 0) open = new BigTrade(tick.PrevBid, tick.PrevAsk);
                if (open == null) continue;
                open.AddTick(tick);
                if (open.Calculated) trades.Add(open);
            }
            if (zenFire) trades.Add(current);
            return trades;
        }
    }
}
