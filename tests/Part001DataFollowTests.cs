using System;
using System.Collections.Generic;
using ChartWindows;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using Xunit;

namespace Tests.Part001
{
    public class Part001DataFollowTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 2, 10, 0, 0);

        private static Tick T(int sec, int price, int vol, int prevAsk, int newLevel) => new Tick(T0.AddSeconds(sec), price, vol)
        {
            Direction = TradeDirection.Buy, PrevBid = new MarketData { Price = prevAsk - 1 },
            PrevAsk = new MarketData { Price = prevAsk }, NewBidOrAsk = new MarketData { Price = newLevel }
        };

        // Live ticks from the feed: kept in the tick buffer, handed on, and grouped into big trades,
        // a trade started in one batch being completed by the next.
        [Fact]
        public void LiveTicksAreKeptAndBuildBigTradesAcrossBatches()
        {
            var ins = new Instrument2("ES", "ESH4", 0, 1, 2, "ES", DateTime.MinValue, false);
            var handed = new List<Tick>();
            var trades = new List<BigTrade>();
            ins.AddTicksHandler(t => handed.AddRange(t));
            ins.AddBigTradesHandler(t => trades.AddRange(t));

            ins.ApplyTicks(new List<Tick> { T(1, 100, 2, 100, 0) });
            Assert.Empty(trades);
            ins.ApplyTicks(new List<Tick> { T(2, 101, 3, 0, 102) });

            Assert.Equal(2, handed.Count);
            Assert.Equal(2, ins.GetHistory(T0).Count);
            Assert.Equal(101, ins.LastPrice);
            Assert.Equal(T0.AddSeconds(2), ins.LastTickTime);
            var bt = Assert.Single(trades);
            Assert.Equal(5, bt.CumulativeVol);
            Assert.Equal(100, bt.FirstPrice);
            Assert.Equal(101, bt.LastPrice);
        }

        // Only the extended trade goes to the update handlers, not each new one again.
        [Fact]
        public void BigTradeUpdateHandlersGetOnlyTheUpdatedTrade()
        {
            var ins = new Instrument2("ES", "ESH4", 0, 1, 2, "ES", DateTime.MinValue, false);
            var updates = new List<BigTrade>();
            int lists = 0;
            ins.AddTradeHandler(updates.Add);
            ins.AddBigTradesHandler(t => lists += t.Count);
            var updated = new BigTrade { ID = 7 };

            ins.ApplyBigTrades(new List<BigTrade> { new BigTrade(), new BigTrade() });
            ins.ApplyBigTrades(new List<BigTrade> { new BigTrade() }, updated);

            Assert.Equal(3, lists);
            Assert.Same(updated, Assert.Single(updates));
        }
    }
}
