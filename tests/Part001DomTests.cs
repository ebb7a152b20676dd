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

        // Once both sides have shown the same depth above 5, that depth caps each side: the farthest levels are trimmed.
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
    }
}
