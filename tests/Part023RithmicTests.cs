using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.omnesys.rapi;
using OBVENO.DataFeedsCore;
using RithmicConnector;
using Xunit;
using Connector = RithmicConnector.RithmicConnector;

namespace Tests.Part023
{
    public class RithmicConnectorTests
    {
        internal static void Wait(Func<bool> cond, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!cond())
            {
                Assert.True(DateTime.UtcNow < until, "timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        /// <summary>A Rithmic system on this machine with one user, one account, one instrument and one route.</summary>
        internal static RithmicSystem Start(string address, string symbol)
        {
            var s = RithmicSystem.Start(address);
            s.AddUser("trader", "pw", "ACC1");
            s.AddInstrument("CME", symbol, 0.25, 50, new DateTime(2025, 3, 21));
            s.AddTradeRoute("CME", "globex");
            return s;
        }

        internal static RithmicConnectionParams2 At(string address, string pnlPoint = null)
        {
            var p = new RithmicConnectionParams2 { ConnectionParams = new REngineParams { DmnSrvrAddr = "rprotocol://" + address } };
            if (pnlPoint != null) p.PnLConnectionPoint = pnlPoint;
            return p;
        }

        private static Connector Connect(string address)
        {
            var c = new Connector { Login = "trader", Password = "pw", MarketDataStreamEnabled = true, ConnectionParams = At(address) };
            var connected = new ManualResetEventSlim();
            c.Connected += connected.Set;
            c.Connect();
            Assert.True(connected.Wait(10000), "connected");
            return c;
        }

        [Fact]
        public void LogsOnStreamsTradesAndReplays()
        {
            const string addr = "127.0.0.1:65023", sym = "ES--H0015-CME";
            var sys = Start(addr, sym);
            try
            {
                var c = Connect(addr);
                var acc = Assert.Single(c.Portfolios);
                Assert.Equal("ACC1", acc.AccountID);
                Assert.Equal(new[] { "globex" }, c.GetRoutes(new Security { Exchange = "CME" }));

                IEnumerable<Security> found = null;
                c.SearchSecuritiesResult += (f, e, s) => found = s;
                c.SearchSecurities(new SecurityFilter { Code = "ESH5", Exchange = "CME" });
                var sec = Assert.Single(found);
                Assert.Equal(sym, sec.Instrument);
                Assert.Equal(12.5m, sec.TickCost);

                var best = new ConcurrentQueue<MarketDepth>();
                var depth = new ConcurrentQueue<MarketDepth>();
                var prints = new ConcurrentQueue<Trade>();
                c.BestBidAskUpdates += best.Enqueue;
                c.MarketDepthsUpdate += d => { foreach (var x in d) depth.Enqueue(x); };
                c.NewTrades += t => { foreach (var x in t) prints.Enqueue(x); };
                c.SubscribeToMarketData(sec, SubscriptionType.BestBidOffer | SubscriptionType.MarketDepth | SubscriptionType.Trades);
                sys.Quote("CME", sym, true, 100, 5);
                sys.Quote("CME", sym, false, 100.25, 7);
                sys.Print("CME", sym, 100.25, 2, "B");
                Wait(() => best.Count == 2 && depth.Count == 2 && prints.Count == 1, "market data");
                Assert.Equal("Bid100x5;Ask100.25x7", string.Join(";", best.Select(d => $"{d.Type}{d.Price}x{d.Volume}")));
                Assert.Same(sec, depth.First().Security);
                Assert.Equal(TradeDirection.Buy, prints.Single().OrderDirection);

                var o = new Order { Security = sec, Portfolio = acc, Type = OrderTypes.Limit, Direction = OrderDirections.Buy, Price = 99, QuantityToFill = 2 };
                c.RegisterOrder(o);
                Wait(() => o.Id != "" && o.State == OrderStates.Active, "order placed");
                // Modify is cancel and resend.
                var o2 = new Order { Security = sec, Portfolio = acc, Type = OrderTypes.Limit, Direction = OrderDirections.Buy, Price = 98, QuantityToFill = 2 };
                c.ModifyOrder(o, o2);
                Wait(() => o.Canceled && o2.State == OrderStates.Active, "order replaced");
                Assert.NotEqual(o.Id, o2.Id);
                c.CancelOrder(o2);
                Wait(() => o2.Canceled, "order cancelled");

                c.RegisterOrder(new Order { Security = sec, Portfolio = acc, Type = OrderTypes.Market, Direction = OrderDirections.Buy, QuantityToFill = 1 });
                Wait(() => c.MyTrades.Any() && c.Positions.Any(p => p.Volume == 1), "fill and position");
                Assert.Equal(100.25m, c.MyTrades.Single().Price);
                // One object per contract: the searched security carries the orders, the fill and the position.
                Assert.Same(sec, Assert.Single(c.Securities));
                Assert.All(c.Orders, x => Assert.Same(sec, x.Security));
                Assert.Same(sec, c.MyTrades.Single().Security);
                Assert.Same(sec, c.Positions.Single().Security);

                // A second session replays orders, fills and PnL; server symbols come back as platform codes.
                var c2 = Connect(addr);
                Assert.Equal(3, c2.Orders.Count());
                Assert.All(c2.Orders, x => Assert.Equal("ESH5", x.Security.Code));
                Assert.Equal(2, c2.Orders.Count(x => x.Canceled));
                Assert.Equal(100.25m, c2.MyTrades.Single().Price);
                var pos = c2.Positions.Single();
                Assert.Equal(1, pos.Volume);
                Assert.Equal(100.25m, pos.AveragePrice);

                var gone = new ManualResetEventSlim();
                c.Disconnected += gone.Set;
                c.Disconnect();
                Assert.True(gone.Wait(5000));
                Assert.False(c.IsConnected);
                c2.Disconnect();
            }
            finally { sys.Stop(); }
        }

        /// <summary>No Connected without all four plants: a wrong password, the fixed servers (never reached from here), one plant off this machine.</summary>
        [Fact]
        public void FailedLogOnNeverConnects()
        {
            const string addr = "127.0.0.1:65123";
            var sys = Start(addr, "ES--H0015-CME");
            try
            {
                foreach (var c in new[]
                {
                    new Connector { Login = "trader", Password = "bad", ConnectionParams = At(addr) },
                    new Connector { Login = "trader", Password = "pw" },
                    new Connector { Login = "trader", Password = "pw", ConnectionParams = At(addr, "10.1.2.3:5000") },
                })
                {
                    var connected = false;
                    var down = new ManualResetEventSlim();
                    c.Connected += () => connected = true;
                    c.Disconnected += down.Set;
                    c.Connect();
                    Assert.True(down.Wait(5000));
                    Thread.Sleep(200);
                    Assert.False(connected);
                    Assert.False(c.IsConnected);
                }
            }
            finally { sys.Stop(); }
        }

        [Theory]
        [InlineData("ESH5", "CME", "ES--H0015-CME", "CME")]
        [InlineData("BRNH5", "ICE", "BRN0315", "ICE")]
        [InlineData("FDAXM5", "TICKWEUREXEU", "FDAXM5", "EUREX")]
        [InlineData("ESA5", "CME", null, null)]
        public void SearchBuildsTheServerSymbol(string code, string exchange, string instrument, string sentTo)
        {
            Exception error = null;
            IEnumerable<Security> found = null;
            var c = new Connector();
            c.SearchSecuritiesResult += (f, e, s) => { error = e; found = s; };
            c.SearchSecurities(new SecurityFilter { Code = code, Exchange = exchange });
            if (instrument == null)
            {
                Assert.NotNull(error);
                Assert.Empty(found);
                return;
            }
            var sec = Assert.Single(found);
            Assert.Equal(instrument, sec.Instrument);
            Assert.Equal(sentTo, sec.Exchange);
            Assert.Equal(code, sec.Code);
        }
    }
}
