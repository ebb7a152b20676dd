using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.OecConnector;
using OEC.API;
using Xunit;
using Order = OBVENO.DataFeedsCore.Order;

namespace Tests.Part008
{
    public class OecConnectorTests
    {
        private static void Wait(Func<bool> cond, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!cond())
            {
                Assert.True(DateTime.UtcNow < until, "timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        private static OecConnector Start(string user, string symbol, out Security security, out Portfolio portfolio)
        {
            OECServer.AddUser(user, "pw", 10000);
            OECServer.AddContract(new Contract { Symbol = symbol, Name = "Crude " + symbol, Exchange = new OEC.API.Exchange { Name = "NYMEX" }, TickSize = 0.01, ContractSize = 1000 });
            var c = new OecConnector { Login = user, Password = "pw", AccountType = OecConnector.OecAccountType.Demo, Host = "127.0.0.1" };
            var found = new ConcurrentQueue<Security>();
            c.SearchSecuritiesResult += (f, e, s) => { foreach (var x in s) found.Enqueue(x); };
            c.Connect();
            Wait(() => c.IsConnected && c.Portfolios.Any(), "login");
            c.SearchSecurities(new SecurityFilter { Code = symbol.Substring(1) });
            Wait(() => found.Count == 1, "search");
            security = found.Single();
            portfolio = c.Portfolios.Single();
            return c;
        }

        private static Order NewOrder(long extId, Security s, Portfolio p, OrderTypes type, decimal price, int qty, string oco = null) =>
            new Order { ExtId = extId, Security = s, Portfolio = p, Direction = OrderDirections.Buy, Type = type, Price = price, TriggerPrice = price, QuantityToFill = qty, OCOGroup = oco, Comment = "t" };

        [Fact]
        public void ConnectSubscribeFillAndCancel()
        {
            var c = Start("oec1", "GCLZ4", out var cl, out var pf);
            Assert.Equal(("CLZ4", "GCLZ4@NYMEX", 10m), (cl.Code, cl.SecurityId, cl.TickCost));

            var best = new ConcurrentQueue<MarketDepth>();
            var ticks = new ConcurrentQueue<Trade>();
            var books = new ConcurrentQueue<MarketDepth>();
            var fills = new ConcurrentQueue<MyTrade>();
            c.BestBidAskUpdates += best.Enqueue;
            c.NewTrades += t => { foreach (var x in t) ticks.Enqueue(x); };
            c.MarketDepthsUpdate += d => { foreach (var x in d) books.Enqueue(x); };
            c.NewMyTrades += t => { foreach (var x in t) fills.Enqueue(x); };
            c.SubscribeToMarketData(cl, SubscriptionType.Trades | SubscriptionType.MarketData | SubscriptionType.OrderBook);

            OECServer.SetQuote("GCLZ4", 80, 5, 80.05, 2);
            OECServer.AddTrade("GCLZ4", 80.05, 4);
            OECServer.SetDOM("GCLZ4", new[] { 80.0 }, new[] { 5L }, new[] { 80.05 }, new[] { 2L });
            Wait(() => best.Count == 2 && ticks.Count == 1 && books.Count == 2, "market data");
            Assert.Equal((80m, 80.05m), (cl.BestBidPrice, cl.BestAskPrice));
            Assert.Equal((80.05m, 4, cl), (ticks.Single().Price, ticks.Single().Volume, ticks.Single().Security));
            // Trades can be subscribed again after unsubscribing.
            c.UnsubscribeFromMarketData(cl, SubscriptionType.Trades);
            c.SubscribeToMarketData(cl, SubscriptionType.Trades);
            OECServer.AddTrade("GCLZ4", 80.05, 1);
            Wait(() => ticks.Count == 2, "ticks after subscribing again");

            var resting = NewOrder(11, cl, pf, OrderTypes.Limit, 79, 3);
            c.RegisterOrder(resting);
            Thread.Sleep(100);
            c.CancelOrder(resting);
            Wait(() => resting.State == OrderStates.Done, "cancel");
            Assert.Equal(3, resting.Unfilled);

            var market = NewOrder(12, cl, pf, OrderTypes.Market, 0, 3);
            c.RegisterOrder(market);
            Wait(() => market.State == OrderStates.Active && fills.Count == 1, "partial fill");
            Assert.Equal(1, market.Unfilled);
            OECServer.SetQuote("GCLZ4", 80, 5, 80.1, 5);
            Wait(() => market.State == OrderStates.Done && fills.Count == 2, "fill");
            Assert.Equal(new[] { (80.05m, 2), (80.1m, 1) }, fills.Select(f => (f.Price, f.Volume)));
            Assert.All(fills, f => Assert.Same(market, f.Order));
            Wait(() => c.Positions.Any(p => p.Volume == 3), "position");
            c.Disconnect();
            Wait(() => !c.IsConnected, "disconnect");
        }

        [Fact]
        public void BookSendsOnlyChangesSideFlipsAndRemovals()
        {
            var c = Start("oec2", "GHOZ4", out var ho, out _);
            var batches = new BlockingCollection<string>();
            c.MarketDepthsUpdate += d => batches.Add(string.Join(";", d.Select(x => $"{x.Type}{x.Price}x{x.Volume}").OrderBy(x => x)));
            c.SubscribeToMarketData(ho, SubscriptionType.OrderBook);

            string Next(double[] bids, long[] bidSizes, double[] asks, long[] askSizes)
            {
                OECServer.SetDOM("GHOZ4", bids, bidSizes, asks, askSizes);
                Assert.True(batches.TryTake(out var b, 5000));
                return b;
            }

            Assert.Equal("Ask101x4;Bid100x5;Bid99x3", Next(new[] { 100.0, 99 }, new[] { 5L, 3 }, new[] { 101.0 }, new[] { 4L }));
            // 100 unchanged is not sent again; 99 moves to the ask side: the bid goes out with 0 first.
            Assert.Equal("Ask101x6;Ask99x2;Bid99x0", Next(new[] { 100.0 }, new[] { 5L }, new[] { 101.0, 99 }, new[] { 6L, 2 }));
            Assert.Equal("Ask101x0;Ask99x0", Next(new[] { 100.0 }, new[] { 5L }, new double[0], new long[0]));
            Assert.Equal("", Next(new[] { 100.0 }, new[] { 5L }, new double[0], new long[0]));
            Assert.Equal("Bid100x0;Bid98x1", Next(new[] { 98.0 }, new[] { 1L }, new double[0], new long[0]));
        }

        [Fact]
        public void LoginFailuresEndInDisconnect()
        {
            OECServer.AddUser("oec3", "pw", 0);
            foreach (var (login, password, error) in new[] { ("oec3", "", "Login failed: Password is empty."), ("", "", "Login failed. User name or password is wrong"), ("oec3", "bad", null) })
            {
                var c = new OecConnector { Login = login, Password = password, Host = "127.0.0.1" };
                var errors = new ConcurrentQueue<string>();
                var down = 0;
                c.Error += e => errors.Enqueue(e.Message);
                c.Disconnected += () => Interlocked.Increment(ref down);
                c.Connect();
                Wait(() => down == 1, "disconnect of " + login + "/" + password);
                Assert.False(c.IsConnected);
                Assert.Equal(error, errors.SingleOrDefault());
            }
        }

        [Fact]
        public void OcoLegsGoTogetherAndModifyAndReconnectMatchByComment()
        {
            var c = Start("oec4", "GRBZ4", out var rb, out var pf);
            OECServer.SetQuote("GRBZ4", 2.00, 10, 2.02, 10);

            var leg1 = NewOrder(31, rb, pf, OrderTypes.Limit, 1.90m, 1, "g1");
            var leg2 = NewOrder(32, rb, pf, OrderTypes.Limit, 1.95m, 1, "g1");
            c.RegisterOrder(leg1);
            c.RegisterOrder(leg2);
            OECServer.SetQuote("GRBZ4", 1.90, 10, 1.94, 10);
            // The fill of one leg cancels the other.
            Wait(() => leg2.State == OrderStates.Done && leg1.State == OrderStates.Done, "oco");
            Assert.Equal((0, 1), (leg2.Unfilled, leg1.Unfilled));

            // Modify is cancel, then the new order.
            var old = NewOrder(33, rb, pf, OrderTypes.Limit, 1.50m, 2);
            c.RegisterOrder(old);
            Thread.Sleep(100);
            var moved = NewOrder(34, rb, pf, OrderTypes.Limit, 1.60m, 2);
            c.ModifyOrder(old, moved);
            Wait(() => old.State == OrderStates.Done, "modify cancel");
            c.Disconnect();
            Wait(() => !c.IsConnected, "disconnect");

            // A new session knows order 34 again through "34/t" in its comment and can cancel it.
            var c2 = new OecConnector { Login = "oec4", Password = "pw", Host = "127.0.0.1" };
            var changed = new ConcurrentQueue<Order>();
            c2.NewOrders += o => { foreach (var x in o) changed.Enqueue(x); };
            c2.Connect();
            Wait(() => c2.IsConnected, "reconnect");
            Thread.Sleep(100);
            c2.CancelOrder(new Order { ExtId = 34 });
            Wait(() => changed.Any(o => o.ExtId == 34 && o.State == OrderStates.Done), "cancel after reconnect");
            c2.Disconnect();
        }
    }
}
