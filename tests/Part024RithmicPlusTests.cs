using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using Xunit;
using Connector = RithmicPlusConnector.RithmicPlusConnector;
using Base = Tests.Part023.RithmicConnectorTests;

namespace Tests.Part024
{
    public class RithmicPlusConnectorTests
    {
        private static Connector Connect(string address)
        {
            var c = new Connector { Login = "trader", Password = "pw", MarketDataStreamEnabled = true, ConnectionParams = Base.At(address) };
            var connected = new ManualResetEventSlim();
            c.Connected += connected.Set;
            c.Connect();
            Assert.True(connected.Wait(10000), "connected");
            return c;
        }

        [Fact]
        public void LogsOnStreamsTradesAndReplays()
        {
            const string addr = "127.0.0.1:65024", sym = "ES--Z-15-";
            var sys = Base.Start(addr, sym);
            try
            {
                var c = Connect(addr);
                var acc = Assert.Single(c.Portfolios);
                Assert.Equal(new[] { "globex" }, c.GetRoutes(new Security { Exchange = "CME" }));

                IEnumerable<Security> found = null;
                c.SearchSecuritiesResult += (f, e, s) => found = s;
                c.SearchSecurities(new SecurityFilter { Code = "ESZ5", Exchange = "CME" });
                var sec = Assert.Single(found);
                Assert.Equal(sym, sec.Code);
                Assert.Equal(0.25m, sec.TickSize);
                Assert.Equal(12.5m, sec.TickCost);

                var best = new ConcurrentQueue<MarketDepth>();
                var depth = new ConcurrentQueue<MarketDepth>();
                c.BestBidAskUpdates += best.Enqueue;
                c.MarketDepthsUpdate += d => { foreach (var x in d) depth.Enqueue(x); };
                c.SubscribeToMarketData(sec, SubscriptionType.Level1 | SubscriptionType.MarketDepth);
                sys.Quote("CME", sym, false, 100.25, 7);
                Wait(() => best.Count == 1 && depth.Count == 1, "market data");
                Assert.Equal(MarketDataType.Ask, best.Single().Type);
                Assert.Equal(100.25m, depth.Single().Price);

                // Modify changes the working order in place.
                var o = new Order { Security = sec, Portfolio = acc, Type = OrderTypes.Limit, Direction = OrderDirections.Buy, Price = 99, QuantityToFill = 2 };
                c.RegisterOrder(o);
                Wait(() => o.Id != "" && o.State == OrderStates.Active, "order placed");
                var id = o.Id;
                c.ModifyOrder(o, new Order { Price = 98, QuantityToFill = 3 });
                Wait(() => o.Price == 98 && o.QuantityToFill == 3, "order modified");
                Assert.Equal(id, o.Id);
                c.CancelOrder(o);
                Wait(() => o.Canceled, "order cancelled");

                // An OCO group goes out when its second order comes; cancelling one cancels the other.
                var a = new Order { Security = sec, Portfolio = acc, Type = OrderTypes.Limit, Direction = OrderDirections.Sell, Price = 101, QuantityToFill = 1, OCOGroup = "g" };
                var b = new Order { Security = sec, Portfolio = acc, Type = OrderTypes.Stop, Direction = OrderDirections.Sell, TriggerPrice = 97, QuantityToFill = 1, OCOGroup = "g" };
                c.RegisterOrder(a);
                Thread.Sleep(200);
                Assert.Equal(string.Empty, a.Id);
                c.RegisterOrder(b);
                Wait(() => a.State == OrderStates.Active && b.State == OrderStates.Pending, "OCO placed");
                c.CancelOrder(a);
                Wait(() => a.Canceled && b.Canceled, "OCO cancelled");

                c.RegisterOrder(new Order { Security = sec, Portfolio = acc, Type = OrderTypes.Market, Direction = OrderDirections.Buy, QuantityToFill = 1 });
                Wait(() => c.MyTrades.Any() && c.Positions.Any(p => p.Volume == 1), "fill and position");

                var c2 = Connect(addr);
                Assert.Equal(4, c2.Orders.Count());
                Assert.Equal(100.25m, c2.MyTrades.Single().Price);
                Assert.Equal(1, c2.Positions.Single().Volume);
                c.Disconnect();
                c2.Disconnect();
            }
            finally { sys.Stop(); }
        }

        private static void Wait(Func<bool> cond, string what) => Base.Wait(cond, what);

        /// <summary>A wrong password and the fixed servers (never reached from here) both end in Disconnected.</summary>
        [Fact]
        public void FailedLogOnNeverConnects()
        {
            const string addr = "127.0.0.1:65124";
            var sys = Base.Start(addr, "ES--Z-15-");
            try
            {
                foreach (var c in new[]
                {
                    new Connector { Login = "trader", Password = "bad", ConnectionParams = Base.At(addr) },
                    new Connector { Login = "trader", Password = "pw", Server = RithmicConnector.RithmicServerType.Rithmic01 },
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
        [InlineData("ESZ5", "CBOT", "ESZ5", "CBOT")]
        [InlineData("ESZ5", "HKEX", "ES1215", "HKEX")]
        [InlineData("ESZ5", "CME_MINI1", "ES--Z-15-", "CME")]
        public void SearchBuildsTheServerSymbol(string code, string exchange, string symbol, string sentTo)
        {
            IEnumerable<Security> found = null;
            var c = new Connector();
            c.SearchSecuritiesResult += (f, e, s) => found = s;
            c.SearchSecurities(new SecurityFilter { Code = code, Exchange = exchange });
            var sec = Assert.Single(found);
            Assert.Equal(symbol, sec.Code);
            Assert.Equal(sentTo, sec.Exchange);
        }
    }
}
