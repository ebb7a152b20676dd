using System;
using System.Collections.Generic;
using System.Linq;
using ChartWindows;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using Xunit;

namespace Tests.Part001
{
    // The trading DOM's non-WPF ground: the instrument book its window reads and the queue tracker of its Queue column.
    public class Part001DomTests
    {
        private static MarketDepth D(MarketDataType t, decimal price, int vol) => new MarketDepth { Type = t, Price = price, Volume = vol, Time = DateTime.Now };

        // Connector depth as the hub hands it on (CompositeDataFeedConnector -> Instrument2.ProcessMarketDepth): prices
        // in ticks to the DOM window's depth handler and into the instrument's book it snapshots; best levels raised.
        [Fact]
        public void HubDepthReachesDomHandlerAndBook()
        {
            var ins = new Instrument2("ES", "ESH4", 0, 1, 2, "ES", DateTime.MinValue, false) { TickSize = 0.25 };
            var handed = new List<OBVENOMarketDepthEventArgs>();
            var best = new List<int>();
            ins.AddDepthHandler(d => handed.AddRange(d));
            ins.Depth.Subscribe(l => best.Add(l.price));
            foreach (var d in new[] { D(MarketDataType.Bid, 100m, 5), D(MarketDataType.Bid, 99.75m, 3), D(MarketDataType.Ask, 100.25m, 2), D(MarketDataType.Ask, 100.5m, 4) })
                ins.ProcessMarketDepth(d);
            Assert.Equal(new[] { 400, 399, 401, 402 }, handed.Select(x => x.price));
            Assert.Equal((400, 401, 399, 402), (ins.Depth.BestBidPrice(), ins.Depth.BestAskPrice(), ins.Depth.LowestBidPrice(), ins.Depth.HighestAskPrice()));
            Assert.Equal((8, 6, 5), (ins.Depth.bidVolume, ins.Depth.askVolume, ins.Depth.maxVolume));
            Assert.Equal(new[] { 400, 401 }, best);

            // Zero volume deletes; a price quoted on the other side leaves its old side; asks at or under the best bid go.
            ins.ProcessMarketDepth(D(MarketDataType.Bid, 99.75m, 0));
            ins.ProcessMarketDepth(D(MarketDataType.Bid, 100.25m, 7));
            Assert.Equal(new[] { 401, 400 }, ins.Depth.GetBidsSnapshot().Select(x => x.price).OrderByDescending(x => x));
            Assert.Equal(new[] { 402 }, ins.Depth.GetAsksSnapshot().Select(x => x.price));
        }

        // Once both sides have shown the same depth above 5, that depth caps each side: the farthest levels are trimmed,
        // and the totals and extremes count only the levels kept.
        [Fact]
        public void BookCappedAtLearnedDepth()
        {
            var t = new MarketDepthTracker();
            t.ApplyUpdates(Enumerable.Range(1, 6).SelectMany(i => new[]
            {
                new OBVENOMarketDepthEventArgs { type = MarketDataType.Bid, price = 100 - i, Volume = 1 },
                new OBVENOMarketDepthEventArgs { type = MarketDataType.Ask, price = 100 + i, Volume = 1 }
            }).ToList());
            t.ApplyUpdates(new List<OBVENOMarketDepthEventArgs> { new OBVENOMarketDepthEventArgs { type = MarketDataType.Ask, price = 110, Volume = 1 } });
            t.ApplyUpdates(new List<OBVENOMarketDepthEventArgs> { new OBVENOMarketDepthEventArgs { type = MarketDataType.Bid, price = 90, Volume = 1 } });
            Assert.Equal(new[] { 101, 102, 103, 104, 105, 106 }, t.GetAsksSnapshot().Select(x => x.price).OrderBy(x => x));
            Assert.Equal(new[] { 94, 95, 96, 97, 98, 99 }, t.GetBidsSnapshot().Select(x => x.price).OrderBy(x => x));
            Assert.Equal((106, 94, 6, 6), (t.HighestAskPrice(), t.LowestBidPrice(), t.bidCount, t.bidVolume));
        }

        // Once every bid is deleted, a new ask under the old best bid is a real level: no bid crosses it.
        [Fact]
        public void AsksStayOnceAllBidsAreDeleted()
        {
            var t = new MarketDepthTracker();
            t.ApplyUpdates(new List<OBVENOMarketDepthEventArgs> { new OBVENOMarketDepthEventArgs { type = MarketDataType.Bid, price = 100, Volume = 1 },
                new OBVENOMarketDepthEventArgs { type = MarketDataType.Ask, price = 101, Volume = 1 } });
            t.ApplyUpdates(new List<OBVENOMarketDepthEventArgs> { new OBVENOMarketDepthEventArgs { type = MarketDataType.Bid, price = 100, Volume = 0 },
                new OBVENOMarketDepthEventArgs { type = MarketDataType.Ask, price = 99, Volume = 2 } });
            Assert.Equal(new[] { 99, 101 }, t.GetAsksSnapshot().Select(x => x.price).OrderBy(x => x));
        }

        // Queue ahead of an own limit order (DomControl keeps one tracker per order, the Queue column shows its minimum):
        // the first level sets it, a new low lowers it, growth behind the order keeps it, a later fall eats into it.
        [Fact]
        public void QueueAheadOfOrderFollowsLevelVolume()
        {
            var q = new VolumeTracker { Order = new Order() };
            foreach (var (vol, ahead) in new[] { (10, 10m), (8, 8m), (12, 8m), (9, 5m), (1, 1m), (4, 1m), (0, 0m) })
            {
                q.Update(new OBVENOMarketDepthEventArgs { Volume = vol });
                Assert.Equal(ahead, q.MinimumVolume);
            }
        }

        private static Tick P(DateTime time, int price, int vol) => new Tick(time, price, vol) { Direction = TradeDirection.Buy };

        // Day data for the DOM's histogram and day-range shading: once subscribed, live ticks go on top of the
        // server's day candle (and week, month, contract); the first tick of the next day makes it the previous
        // day's candle and raises NewDay (the DOM then reloads its columns). Before the subscription ends nothing counts.
        [Fact]
        public void LiveTicksKeepDayCandlesAndRollOverOnNewDay()
        {
            var d1 = new DateTime(2024, 1, 2, 15, 0, 0);
            var ins = new Instrument2("ES", "ESH4", 0, 1, 2, "ES", DateTime.MinValue, false) { TickSize = 0.25 };
            var days = 0;
            ins.NewDay += () => days++;
            ins.ApplyTicks(new List<Tick> { P(d1, 500, 9) });
            Assert.Equal(0, ins.CurrentCandle.High);

            var server = new SyveFen.Candle();
            server.CalculateTick(P(d1.AddHours(-5), 400, 3));
            server.CalculateTick(P(d1.AddHours(-4), 398, 1));
            ins.UpdateCandle(server, 0, 4);
            ins.CompleteSubscription(d1);
            ins.ApplyTicks(new List<Tick> { P(d1.AddMinutes(1), 402, 2), P(d1.AddMinutes(2), 401, 1) });
            Assert.Equal((402, 398, 401), (ins.CurrentCandle.High, ins.CurrentCandle.Low, ins.CurrentCandle.Close));
            Assert.Equal(402, ins.GetContractCandle().High);
            Assert.Equal(0, days);

            ins.ApplyTicks(new List<Tick> { P(d1.AddDays(1), 405, 4) });
            Assert.Equal(1, days);
            Assert.Equal((402, 398), (ins.GetPreviousDayCandle().High, ins.GetPreviousDayCandle().Low));
            Assert.Equal((405, 405), (ins.CurrentCandle.High, ins.CurrentCandle.Low));
            Assert.Equal(405, ins.GetCurrentWeekCandle().High);
            Assert.Equal(0, ins.GetPreviousWeekCandle().High);

            // The next week (2024-01-08 is a Monday) also rolls the week candle, and the next month the month candle.
            ins.ApplyTicks(new List<Tick> { P(new DateTime(2024, 1, 8, 15, 0, 0), 410, 1), P(new DateTime(2024, 2, 1, 15, 0, 0), 420, 1) });
            Assert.Equal(3, days);
            Assert.Equal(410, ins.GetPreviousWeekCandle().High);
            Assert.Equal(410, ins.GetPreviousMonthCandle().High);
            Assert.Equal((420, 401), (ins.GetContractCandle().High, ins.GetContractCandle().Low));
        }
    }
}
