using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.SmartCOMConnector;
using SmartCOM3Lib;
using Xunit;

namespace Tests.Part013
{
    public class SmartComConnectorTests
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

        private static Order NewOrder(long extId, Security s, Portfolio p, OrderTypes type, decimal price, decimal trigger, int qty) =>
            new Order { ExtId = extId, Security = s, Portfolio = p, Direction = OrderDirections.Buy, Type = type, Price = price, TriggerPrice = trigger, QuantityToFill = qty };

        [Fact]
        public void ConnectSubscribePlaceMoveCancel()
        {
            StServer.AddPortfolio("sc1", "pw", "BP1", "FORTS", 100000);
            StServer.AddSymbol(new StServer.Instrument { Symbol = "RTS-12.24_FT", Name = "RTS index", ShortName = "RIZ4", SecClass = "FUT", Market = "FORTS", PriceStep = 10, StepPrice = 14.5, MinPrice = 90000, MaxPrice = 110000 });
            var c = new SmartCOMConnector { Address = "127.0.0.1", Port = 8443, Login = "sc1", Password = "pw" };
            var found = new ConcurrentQueue<Security>();
            var best = new ConcurrentQueue<MarketDepth>();
            var ticks = new ConcurrentQueue<Trade>();
            var books = new BlockingCollection<string>();
            var fills = new ConcurrentQueue<MyTrade>();
            c.SearchSecuritiesResult += (f, e, s) => { foreach (var x in s) found.Enqueue(x); };
            c.BestBidAskUpdates += best.Enqueue;
            c.NewTrades += t => { foreach (var x in t) ticks.Enqueue(x); };
            c.MarketDepthsUpdate += d => books.Add(string.Join(";", d.Select(x => $"{x.Type}{x.Price}x{x.Volume}").OrderBy(x => x)));
            c.NewMyTrades += t => { foreach (var x in t) fills.Enqueue(x); };

            c.Connect();
            Wait(() => c.IsConnected && c.Portfolios.Any(p => p.DepoName == "FORTS"), "connect, symbols and portfolio");
            c.SearchSecurities(new SecurityFilter { Code = "RIZ4" });
            Wait(() => found.Count == 1, "search");
            var ri = found.Single();
            Assert.Equal(("RTS-12.24_FT", "FORTS", SecType.Future, 10m, 14.5m), (ri.SecurityId, ri.Exchange, ri.Type, ri.TickSize, ri.TickCost));
            var bp = c.GetPortfolios(ri).Single();

            c.SubscribeToMarketData(ri, SubscriptionType.Trades | SubscriptionType.BidAndAsk | SubscriptionType.MarketDepth);
            StServer.SetBidAsk("RTS-12.24_FT", 100000, 5, 100010, 2);
            StServer.AddTick("RTS-12.24_FT", 100010, 3, StOrder_Action.StOrder_Action_Buy);
            Wait(() => best.Count == 2 && ticks.Count == 1, "quote and tick");
            Assert.Equal((100000m, 100010m, 110000m), (ri.BestBidPrice, ri.BestAskPrice, ri.MaxPrice));
            Assert.Equal((100010m, 3, TradeDirection.Buy), (ticks.Single().Price, ticks.Single().Volume, ticks.Single().OrderDirection));

            StServer.SetQuotes("RTS-12.24_FT", new[] { 100000.0, 99990 }, new[] { 5.0, 7 }, new[] { 100010.0 }, new[] { 2.0 });
            Assert.True(books.TryTake(out var b1, 5000));
            Assert.Equal("Ask100010x2;Bid100000x5;Bid99990x7", b1);
            StServer.SetQuotes("RTS-12.24_FT", new[] { 100000.0 }, new[] { 6.0 }, new[] { 100010.0 }, new[] { 2.0 });
            Assert.True(books.TryTake(out var b2, 5000));
            Assert.Equal("Bid100000x6;Bid99990x0", b2);

            // Unsubscribed from bid/ask, a new quote no longer reaches the connector; ticks still do.
            c.UnsubscribeFromMarketData(ri, SubscriptionType.BidAndAsk);
            StServer.SetBidAsk("RTS-12.24_FT", 100000, 4, 100010, 2);
            StServer.AddTick("RTS-12.24_FT", 100010, 1, StOrder_Action.StOrder_Action_Buy);
            Wait(() => ticks.Count == 2, "tick after unsubscribing");
            Assert.Equal((2, 5), (best.Count, ri.BestBidVolume));

            var resting = NewOrder(21, ri, bp, OrderTypes.Limit, 99000, 0, 2);
            c.RegisterOrder(resting);
            Wait(() => resting.State == OrderStates.Active && !string.IsNullOrEmpty(resting.Id), "resting order");
            c.CancelOrder(resting);
            Wait(() => resting.State == OrderStates.Done, "cancel");

            var market = NewOrder(22, ri, bp, OrderTypes.Market, 0, 0, 2);
            c.RegisterOrder(market);
            Wait(() => market.State == OrderStates.Done && fills.Count == 1, "fill");
            Assert.Equal((100010m, 2, OrderDirections.Buy), (fills.Single().Price, fills.Single().Volume, fills.Single().OrderDirection));
            Wait(() => c.Positions.Any(p => p.Volume == 2), "position");

            // A stop-limit is moved in place: the old order is closed and the server's order goes on as the new one.
            var stop = NewOrder(23, ri, bp, OrderTypes.StopLimit, 120000, 120000, 1);
            c.RegisterOrder(stop);
            Wait(() => stop.State == OrderStates.Active, "stop order");
            var moved = NewOrder(24, ri, bp, OrderTypes.StopLimit, 119000, 120000, 1);
            c.ModifyOrder(stop, moved);
            Wait(() => stop.State == OrderStates.Done && moved.State == OrderStates.Active && moved.Price == 119000, "move");
            c.Disconnect();
            Wait(() => !c.IsConnected, "disconnect");
        }

        [Fact]
        public void RejectedOrderFailsRegistration()
        {
            StServer.AddPortfolio("sc2", "pw", "BP2", "FORTS", 0);
            StServer.AddSymbol(new StServer.Instrument { Symbol = "SI-12.24_FT", Name = "USD/RUB", ShortName = "SiZ4", SecClass = "FUT", Market = "FORTS", PriceStep = 1, StepPrice = 1 });
            var c = new SmartCOMConnector { Address = "127.0.0.1", Login = "sc2", Password = "pw" };
            var failed = new ConcurrentQueue<string>();
            c.OrdersRegisterFailed += (m, o) => failed.Enqueue(o.ExtId + " " + m);
            c.Connect();
            Wait(() => c.Securities.Any() && c.Portfolios.Any(), "connect");
            var si = c.Securities.Single(s => s.Code == "SiZ4");
            c.RegisterOrder(NewOrder(31, si, c.Portfolios.Single(), OrderTypes.Limit, 90, 0, 0));
            c.RegisterOrder(NewOrder(32, si, c.Portfolios.Single(), OrderTypes.GuaranteeStop, 90, 0, 1));
            Wait(() => failed.Count == 2, "failures");
            Assert.StartsWith("31 Order rejected", failed.Single(f => f.StartsWith("31")));
            c.Disconnect();
        }

        // A refused login reaches the program as the connector's Disconnected, though it never connected.
        [Fact]
        public void WrongPasswordIsReported()
        {
            StServer.AddPortfolio("sc3", "pw", "BP3", "FORTS", 0);
            var c = new SmartCOMConnector { Address = "127.0.0.1", Login = "sc3", Password = "wrong" };
            var down = new ManualResetEventSlim();
            c.Disconnected += down.Set;
            c.Connect();
            Assert.True(down.Wait(5000));
            Assert.False(c.IsConnected);
        }
    }
}
