using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using ru.micexrts.cgate;
using Xunit;

namespace Tests.Part009
{
    // One class: the CGate stand-in's environment is process-wide.
    public class PlazaTests
    {
        private static string Rows(IEnumerable<MarketDepth> d) => string.Join(";", d.Select(r => $"{r.Type}{r.Price:0.##}x{r.Volume}"));

        private static void Wait(Func<bool> cond)
        {
            var until = DateTime.Now.AddSeconds(5);
            while (!cond() && DateTime.Now < until) Thread.Sleep(10);
            Assert.True(cond());
        }

        private static Order NewOrder(OrderTypes type, decimal price, int qty) => new Order
        {
            Type = type, Price = price, QuantityToFill = qty, Direction = OrderDirections.Buy, ExtId = 7,
            Security = new Security { Instrument = "RIZ5", MaxPrice = 120, MinPrice = 80 },
            Portfolio = new Portfolio { AccountID = "ABC123" }
        };

        [Fact]
        public void OrdersArePostedAndRejectionsComeBackToTheirExtId()
        {
            CGate.Open("ini=test");
            var client = new PlazaClient(null);
            var replies = new BlockingCollection<Tuple<long, string>>();
            var errors = new ConcurrentQueue<Exception>();
            try
            {
                client.AddMessageListener((id, text) => replies.Add(Tuple.Create(id, text)));
                client.AddErrorListener(errors.Enqueue);
                client.SetRetryInterval(TimeSpan.FromMilliseconds(20));
                client.Open("srv", "p2tcp://127.0.0.1:4001;", "OBVENO9999", true, null);
                client.Start();
                Wait(() => client.GetState() == State.Active);
                var market = NewOrder(OrderTypes.Market, 0, 1);
                // The publisher opens a retry interval after the listener.
                Wait(() => { try { client.SendOrder(market); return true; } catch (CGateException) { return false; } });
                // An accepted order (market: sent at the price bound) raises no rejection.
                Assert.False(replies.TryTake(out _, 300));
                client.SendOrder(NewOrder(OrderTypes.Limit, 0, 1));
                Assert.True(replies.TryTake(out var reply, 5000));
                Assert.Equal(7L, reply.Item1);
                Assert.EndsWith("Wrong amount or price", reply.Item2);
                client.SendOrderStatusRequest(new Order { ExtId = 9, Id = "424242" });
                Assert.True(replies.TryTake(out reply, 5000));
                Assert.Equal(9L, reply.Item1);
                Assert.EndsWith("Order not found", reply.Item2);
                Assert.Throws<ArgumentOutOfRangeException>(() => client.SendOrder(NewOrder(OrderTypes.Stop, 100, 1)));
                Assert.Empty(errors);
            }
            finally
            {
                client.Stop();
                CGate.Close();
            }
            Assert.Equal(State.Closed, client.GetState());
        }

        [Fact]
        public void ConnectorRejectsOrdersItCannotSend()
        {
            var connector = new OBVENO.PlazaConnector.PlazaConnector { UseTransactions = false };
            var failed = new List<string>();
            connector.OrdersRegisterFailed += (text, o) => failed.Add(text);
            var stop = NewOrder(OrderTypes.Stop, 100, 1);
            stop.ExtId = 0;
            connector.RegisterOrder(stop);
            var limit = NewOrder(OrderTypes.Limit, 100, 0);
            limit.ExtId = 0;
            limit.Unfilled = 3;
            connector.RegisterOrder(limit);
            Assert.Equal(new[] { "Order type Stop is not supported", "Transactions are disabled" }, failed);
            Assert.Equal(3, limit.QuantityToFill);
            Assert.Equal(0L, limit.ExtId);
            connector.Disconnect(); // not connected: only logged
        }

        [Fact]
        public void AggregatedBookPublishesCommittedBatchesOfEnabledSecurities()
        {
            var books = new DepthManager();
            var sec = new Security { Code = "RIZ5" };
            var got = new List<string>();
            books.AddDepthHandler(d => got.Add(Rows(d)));
            var t = DateTime.Today;
            books.ApplyDepthUpdate(sec, 1, 0, 10, t, 100, 5, MarketDataType.Bid);
            books.ApplyDepthUpdate(sec, 2, 0, 11, t, 101, 3, MarketDataType.Ask);
            books.PublishChanges();
            Assert.Empty(got); // not subscribed yet
            books.EnableSecurity(sec);
            Assert.Equal("Bid100x5;Ask101x3", got.Single());
            got.Clear();
            books.ClearDirtySecurities();
            // Row 1 moves price, row 2 is deleted (replAct set): old levels go out with volume 0.
            books.ApplyDepthUpdate(sec, 1, 0, 12, t, 99, 4, MarketDataType.Bid);
            books.ApplyDepthUpdate(sec, 2, 7, 13, t, 0, 0, MarketDataType.Ask);
            books.PublishChanges();
            Assert.Equal("Bid100x0;Ask101x0;Bid99x4", got.Single());
            got.Clear();
            // A cleared table retires rows older than the revision given.
            books.ApplyDepthUpdate(sec, 3, 0, 20, t, 98, 1, MarketDataType.Bid);
            books.PublishChanges();
            got.Clear();
            books.RetireOldLevels(15);
            books.PublishChanges();
            Assert.Equal("Bid99x0", got.Single());
        }

        [Fact]
        public void MicexBookDropsLevelsMissingFromTheNextBatch()
        {
            var books = new MarketDepthAggregator();
            var sec = new Security { Code = "SBER" };
            var got = new List<string>();
            books.SubscribeDepth(d => got.Add(Rows(d)));
            var t = DateTime.Today;
            books.UpdateDepth(sec, 1, 0, 10, t, 100, 5, MarketDataType.Bid);
            books.UpdateDepth(sec, 2, 0, 10, t, 101, 3, MarketDataType.Ask);
            books.FlushChanges();
            Assert.Empty(got);
            books.ResetSecurity(sec);
            Assert.Equal("Bid100x5;Ask101x3", got.Single());
            got.Clear();
            books.ClearChangedSecurities();
            // 100 repeats unchanged, 101 is absent, 102 is new.
            books.UpdateDepth(sec, 1, 0, 20, t, 100, 5, MarketDataType.Bid);
            books.UpdateDepth(sec, 3, 0, 20, t, 102, 2, MarketDataType.Ask);
            books.FlushChanges();
            Assert.Equal("Ask102x2;Ask101x0", got.Single());
            got.Clear();
            books.ClearChangedSecurities();
            // The same price on the other side: the old side goes out with volume 0 first.
            books.UpdateDepth(sec, 4, 0, 30, t, 100, 6, MarketDataType.Ask);
            books.UpdateDepth(sec, 3, 0, 30, t, 102, 2, MarketDataType.Ask);
            books.FlushChanges();
            Assert.Equal("Bid100x0;Ask100x6", got.Single());
            got.Clear();
            books.PruneOlderThan(31);
            books.FlushChanges();
            Assert.Equal("Ask100x0;Ask102x0", got.Single());
        }
    }
}
