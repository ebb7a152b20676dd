using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Blackwood.Framework;
using Garmedex.Messages;
using OBVENO.BlackwoodConnector;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.Part002
{
    public class ConnectorTests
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

        /// <summary>A refused login never connects; the retries that follow log on once the password is right.</summary>
        [Fact]
        public void WrongPasswordIsRefusedAndRetried()
        {
            BWSession.AddTrader("trader2", "pw", 50000);
            var c = new BlackwoodConnector { Address = "127.0.0.1", OrderAddress = "127.0.0.1", Login = "trader2", Password = "bad" };
            c.ReconnectionTimer.Period = TimeSpan.FromMilliseconds(50);
            c.ReconnectionTimer.From = TimeSpan.Zero;
            c.ReconnectionTimer.To = TimeSpan.FromDays(1);
            var connected = 0;
            c.Connected += () => Interlocked.Increment(ref connected);
            c.Connect();
            Thread.Sleep(300);
            Assert.Equal(0, connected);
            Assert.False(c.IsConnected);
            c.Password = "pw";
            Wait(() => c.IsConnected, "logged on by a retry");
            c.Disconnect();
        }

        [Fact]
        public void ConnectSubscribePlaceReplaceCancel()
        {
            BWSession.AddTrader("trader1", "pw", 100000);
            BWSession.AddListing("IBM", SECURITY_EXCHANGE.EX_NYSE);
            var c = new BlackwoodConnector { Address = "127.0.0.1", OrderAddress = "127.0.0.1", Login = "trader1", Password = "pw" };
            var errors = new ConcurrentQueue<Exception>();
            var found = new ConcurrentQueue<Security>();
            var depth = new ConcurrentQueue<MarketDepth>();
            var trades = new ConcurrentQueue<MyTrade>();
            var failed = new ConcurrentQueue<string>();
            c.Error += errors.Enqueue;
            c.SearchSecuritiesResult += (f, e, s) => { foreach (var x in s) found.Enqueue(x); };
            c.MarketDepthsUpdate += d => { foreach (var x in d) depth.Enqueue(x); };
            c.NewMyTrades += t => { foreach (var x in t) trades.Enqueue(x); };
            c.OrdersRegisterFailed += (m, o) => failed.Enqueue(o.ExtId + m);

            c.Connect();
            Wait(() => c.IsConnected, "connect");
            c.SearchSecurities(new SecurityFilter { Code = "IBM" });
            Wait(() => found.Count == 1, "search");
            var ibm = found.Single();
            Assert.Equal(("IBM", "IBM@EX_NYSE"), (ibm.Code, ibm.SecurityId));
            c.SubscribeToMarketData(ibm, SubscriptionType.MarketData | SubscriptionType.MarketDepth);
            Assert.Contains("AEX", c.GetRoutes(ibm));
            // searching a subscribed security again leaves its price feed on
            c.SearchSecurities(new SecurityFilter { Code = "IBM" });
            Wait(() => found.Count == 2, "search again");

            var buy = new Order { ExtId = 101, Security = ibm, Direction = OrderDirections.Buy, Type = OrderTypes.Limit, Price = 10, QuantityToFill = 100, Route = "AEX" };
            c.RegisterOrder(buy);
            Wait(() => buy.State == OrderStates.Active, "buy active");
            Wait(() => depth.Any(d => d.Type == MarketDataType.Bid && d.Price == 10 && d.Volume == 100), "bid row");
            Wait(() => ibm.BestBidPrice == 10, "best bid");

            var moved = new Order { ExtId = 102, Security = ibm, Direction = OrderDirections.Buy, Type = OrderTypes.Limit, Price = 11, QuantityToFill = 100, Route = "AEX" };
            c.ModifyOrder(buy, moved);
            Wait(() => buy.State == OrderStates.Done && moved.State == OrderStates.Active, "replace");
            Wait(() => depth.Any(d => d.Price == 10 && d.Volume == 0) && depth.Any(d => d.Price == 11 && d.Volume == 100), "moved bid");

            var sell = new Order { ExtId = 103, Security = ibm, Direction = OrderDirections.Sell, Type = OrderTypes.Limit, Price = 11, QuantityToFill = 40, Route = "AEX" };
            c.RegisterOrder(sell);
            Wait(() => trades.Count == 2, "executions");
            Assert.Equal(new[] { (102L, 11m, 40), (103L, 11m, 40) }, trades.Select(t => (t.Order.ExtId, t.Price, t.Volume)).OrderBy(t => t.Item1));
            // buying power: bought and sold back at one price, all of it again
            Wait(() => c.Portfolios.SingleOrDefault()?.Balance == 100000m, "buying power");

            c.CancelOrder(moved);
            Wait(() => moved.State == OrderStates.Done, "cancel");
            Wait(() => depth.Any(d => d.Price == 11 && d.Volume == 0), "bid removed");

            var noRoute = new Order { ExtId = 104, Security = ibm, Direction = OrderDirections.Buy, Type = OrderTypes.Market, QuantityToFill = 1, Route = "NOWHERE" };
            c.RegisterOrder(noRoute);
            Assert.Equal(OrderStates.Failed, noRoute.State);
            Assert.Single(failed);

            c.Disconnect();
            Assert.False(c.IsConnected);
            Assert.Empty(errors);
        }
    }
}
