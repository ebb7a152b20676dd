using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CqgWebApiServer;
using OBVENO.CqgConnector;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.Part004
{
    public class Part004CqgTests : IDisposable
    {
        private const int BestBid = 1, Bid = 3, Ask = 4; // Quote.Type numbers
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly CqgServer _server = new CqgServer("user", "pw");
        private readonly CqgConnector _conn;

        static Part004CqgTests()
        {
            // trust the stand-in's self-signed certificate only
            var thumb = new CqgServer("", "").Certificate.GetCertHashString();
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => e == System.Net.Security.SslPolicyErrors.None || c.GetCertHashString() == thumb;
        }

        public Part004CqgTests()
        {
            _server.AddAccount(7, "Acc", "B7", 1000);
            _server.AddContract(101, "EPZ5", "EPZ5", "E-mini", "USD", 0.25, 12.5, 0.25);
            // Mono's SslStream holds a write while a read is pending; the server's pings free it
            _server.PingInterval = TimeSpan.FromMilliseconds(20);
            _server.Start();
            _conn = new CqgConnector { Address = "127.0.0.1", Port = _server.Port, Login = "user", Password = "pw" };
        }

        public void Dispose()
        {
            _conn.Disconnect();
            _server.Dispose();
        }

        private static T Next<T>(BlockingCollection<T> c)
        {
            T v;
            Assert.True(c.TryTake(out v, Wait), "timed out");
            return v;
        }

        private Portfolio Connect()
        {
            var pf = new BlockingCollection<Portfolio>();
            _conn.NewPortfolios += ps => { foreach (var p in ps) pf.Add(p); };
            _conn.Connect();
            var p0 = Next(pf);
            Assert.True(_conn.IsConnected);
            return p0;
        }

        private Security Subscribe()
        {
            var found = new BlockingCollection<Security>();
            var reg = new BlockingCollection<Exception>();
            _conn.SearchSecuritiesResult += (f, e, ss) => { foreach (var s in ss) found.Add(s); };
            _conn.RegisterSecurityResult += (s, e) => reg.Add(e ?? new Exception("ok"));
            _conn.SearchSecurities(new SecurityFilter { Code = "EPZ5" });
            var sec = Next(found);
            Assert.Equal(0.25m, sec.TickSize);
            _conn.SubscribeToMarketData(sec, SubscriptionType.PricesAndOptions);
            Assert.Equal("ok", Next(reg).Message);
            return sec;
        }

        [Fact]
        public void WrongPasswordFailsLogon()
        {
            var errors = new BlockingCollection<Exception>();
            _conn.Error += errors.Add;
            _conn.Password = "bad";
            _conn.Connect();
            Assert.Contains("FAILURE", Next(errors).Message);
            Assert.False(_conn.IsConnected);
        }

        [Fact]
        public void QuotesAndDepthReachEvents()
        {
            Connect();
            var sec = Subscribe();
            var bba = new BlockingCollection<MarketDepth>();
            var depth = new BlockingCollection<MarketDepth[]>();
            _conn.BestBidAskUpdates += bba.Add;
            _conn.MarketDepthsUpdate += ds => depth.Add(ds.ToArray());

            _server.SendQuotes(101, (BestBid, 20000, 5UL), (Bid, 19996, 7UL));
            var b = Next(bba);
            Assert.Equal(MarketDataType.Bid, b.Type);
            Assert.Equal(5000m, b.Price);
            Assert.Equal(5, b.Volume);
            var d = Next(depth);
            Assert.Equal(4999m, Assert.Single(d).Price);

            // the same price on the other side first removes the bid level, then adds the ask
            _server.SendQuotes(101, (Ask, 19996, 3UL));
            d = Next(depth);
            Assert.Equal(new[] { 0, 3 }, d.Select(x => x.Volume));
            Assert.Equal(MarketDataType.Ask, d[1].Type);
        }

        private Order NewOrder(Security sec, Portfolio p, long extId, string oco = null) =>
            new Order { ExtId = extId, Security = sec, Portfolio = p, Type = OrderTypes.Limit, Direction = OrderDirections.Buy, Price = 4990m, QuantityToFill = 2, OCOGroup = oco };

        private BlockingCollection<Order> OrderEvents()
        {
            var c = new BlockingCollection<Order>();
            _conn.NewOrders += os => { foreach (var o in os) c.Add(o); };
            _conn.OrderChanged += c.Add;
            return c;
        }

        [Fact]
        public void OrderPlacedAndCancelled()
        {
            var p = Connect();
            Assert.Equal("Acc (B7)", p.AccountID);
            Assert.Equal(7, p.Data);
            var sec = Subscribe();
            var orders = OrderEvents();
            var order = NewOrder(sec, p, 555);
            _conn.RegisterOrder(order);
            var o = Next(orders);
            Assert.Equal(OrderStates.Active, o.State);
            Assert.Equal(4990m, o.Price);
            Assert.Equal("USD", o.Portfolio.Currency.ToString());
            _conn.CancelOrder(o);
            o = Next(orders);
            Assert.Equal(555, o.ExtId);
            Assert.Equal(OrderStates.Done, o.State);
        }

        [Fact]
        public void OrderInModifyStaysPendingNotDone()
        {
            var convert = typeof(CqgConnector).Assembly.GetType("NativeMethodHelper").GetMethod("ConvertState");
            var status = new WebAPI.OrderStatus { status = (uint)WebAPI.OrderStatus.Status.IN_MODIFY };
            Assert.Equal(OrderStates.Pending, convert.Invoke(null, new object[] { status }));
        }

        [Fact]
        public void OcoPairIsSentTogetherAndCancelledTogether()
        {
            var p = Connect();
            var sec = Subscribe();
            var orders = OrderEvents();
            _conn.RegisterOrder(NewOrder(sec, p, 601, "g"));
            Order o;
            Assert.False(orders.TryTake(out o, 300)); // the first leg waits for its partner
            _conn.RegisterOrder(NewOrder(sec, p, 602, "g"));
            var legs = new[] { Next(orders), Next(orders) };
            Assert.Equal(new long[] { 601, 602 }, legs.Select(x => x.ExtId).OrderBy(x => x));
            _conn.CancelOrder(legs[0]);
            var done = new[] { Next(orders), Next(orders) };
            Assert.All(done, x => Assert.Equal(OrderStates.Done, x.State));
        }

        [Fact]
        public void CrossingOrdersFillIntoTradesAndPositions()
        {
            _server.AddAccount(8, "Other", "B8", 1000);
            _server.AddContract(101, "EPZ5", "EPZ5", "E-mini", "USD", 0.25, 12.5, 0.25, 500); // each open lot holds 500 margin
            var pf = new BlockingCollection<Portfolio>();
            _conn.NewPortfolios += ps => { foreach (var x in ps) pf.Add(x); };
            _conn.Connect();
            var accounts = new[] { Next(pf), Next(pf) }.ToDictionary(x => (int)x.Data);
            var sec = Subscribe();
            var fills = new BlockingCollection<MyTrade>();
            var positions = new BlockingCollection<Position>();
            _conn.NewMyTrades += ts => { foreach (var t in ts) fills.Add(t); };
            _conn.NewPositions += ps => { foreach (var x in ps) positions.Add(x); };
            _conn.PositionsChanged += ps => { foreach (var x in ps) positions.Add(x); };
            var ext = 700;

            Order Place(int account, OrderDirections side, decimal price, int qty)
            {
                var o = new Order { ExtId = ++ext, Security = sec, Portfolio = accounts[account], Type = OrderTypes.Limit, Direction = side, Price = price, QuantityToFill = qty };
                _conn.RegisterOrder(o);
                return o;
            }

            Place(7, OrderDirections.Buy, 4990m, 2);
            Place(8, OrderDirections.Sell, 4989m, 3); // crosses at the resting 4990; 1 rests at 4989
            var f = new[] { Next(fills), Next(fills) };
            Assert.All(f, t => Assert.Equal((4990m, 2), (t.Price, t.Volume)));
            Assert.Equal("7Buy 8Sell", string.Join(" ", f.OrderBy(t => (int)t.Portfolio.Data).Select(t => t.Portfolio.Data + "" + t.OrderDirection)));

            Place(7, OrderDirections.Buy, 4991m, 1); // takes the resting 4989
            Assert.Equal(4989m, Next(fills).Price);
            Position mine = null, theirs = null;
            while (mine?.Volume != 3 || theirs?.Volume != -3)
            {
                var p = Next(positions);
                if ((int)p.Portfolio.Data == 7) mine = p; else theirs = p;
            }
            Assert.Equal(4989.67m, Math.Round(mine.AveragePrice, 2));
            Assert.Same(sec, mine.Security);

            // a later quote shows the fills' messages are done; the margin held is no loss
            var bba = new BlockingCollection<MarketDepth>();
            _conn.BestBidAskUpdates += bba.Add;
            _server.SendQuotes(101, (BestBid, 19960, 1UL));
            Next(bba);
            Assert.Equal(1000m, pf.ToArray().Single(x => x.AccountID == "Acc (B7) (USD)").Balance);
        }
    }
}
