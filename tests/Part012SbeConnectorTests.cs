using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.SbeConnector;
using OBVENO.SbeConnector.Messages;
using SbeServerStandIn;
using Xunit;
using SecType = OBVENO.DataFeedsCore.SecType;

namespace Tests.Part012
{
    public sealed class Part012SbeConnectorTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        private readonly SbeServer _server = new SbeServer();
        private readonly SbeConnector _connector = new SbeConnector();
        private readonly BlockingCollection<Exception> _errors = new BlockingCollection<Exception>();

        public Part012SbeConnectorTests()
        {
            _server.AddUser("trader", "secret");
            var es = _server.AddSecurity(101, "ES", "CME");
            es.Book.Add(Tuple.Create(MDEntryType.BID, 4000.25, 5));
            es.Book.Add(Tuple.Create(MDEntryType.OFFER, 4000.5, 7));
            _server.Start();
            _connector.Address = "127.0.0.1";
            _connector.Port = _server.Port;
            _connector.Login = "trader";
            _connector.Password = "secret";
            _connector.Error += _errors.Add;
        }

        public void Dispose()
        {
            _connector.Disconnect();
            _server.Dispose();
        }

        private static T Take<T>(BlockingCollection<T> items)
        {
            Assert.True(items.TryTake(out var item, Wait), "timed out");
            return item;
        }

        private Portfolio LogOn()
        {
            var portfolios = new BlockingCollection<Portfolio>();
            var connected = new ManualResetEventSlim();
            _connector.Connected += connected.Set;
            _connector.PortfoliosChanged += p => p.ToList().ForEach(portfolios.Add);
            _connector.Connect();
            Assert.True(connected.Wait(Wait));
            return Take(portfolios);
        }

        private Security Search(string code)
        {
            var results = new BlockingCollection<Tuple<Exception, Security[]>>();
            _connector.SearchSecuritiesResult += (f, e, s) => results.Add(Tuple.Create(e, s.ToArray()));
            _connector.SearchSecurities(new SecurityFilter { Code = code, Exchange = "CME" });
            var r = Take(results);
            if (r.Item1 != null)
                throw r.Item1;
            return r.Item2.Single();
        }

        [Fact]
        public void LogonLoadsTheAccountAndLogoutDisconnects()
        {
            var portfolio = LogOn();
            Assert.Equal("SIM-1", portfolio.AccountID);
            Assert.Equal(7, portfolio.ObvenoId);
            Assert.Equal(Currencies.USD, portfolio.Currency);
            Assert.Equal(100000m, portfolio.Balance);

            var disconnected = new ManualResetEventSlim();
            _connector.Disconnected += disconnected.Set;
            _connector.Disconnect();
            Assert.True(disconnected.Wait(Wait));
            Assert.False(_connector.IsConnected);
            lock (_server.Received)
                Assert.Equal(new[] { Logon.TemplateId, AccountsRequest.TemplateId, OrdersRequest.TemplateId, Logout.TemplateId },
                    _server.Received.Select(t => (ushort)t).ToArray());
            Assert.Empty(_errors);
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheServersText()
        {
            _connector.Password = "wrong";
            _connector.Connect();
            Assert.Equal("Invalid login or password", Take(_errors).Message);
            Assert.False(_connector.IsConnected);
        }

        [Fact]
        public void SearchFindsTheSecurityAndAnUnknownCodeIsRejected()
        {
            LogOn();
            var es = Search("ES");
            Assert.Equal(("ES.CME", "ES", "CME"), (es.SecurityId, es.Code, es.Exchange));
            Assert.Equal(0.25m, es.TickSize);
            Assert.Equal(50m, es.PriceMultiplier);
            Assert.Equal(SecType.Future, es.Type);
            Assert.Equal("USD", es.Currency);

            var error = Assert.Throws<InvalidOperationException>(() => Search("ZZ"));
            Assert.Equal("Unknown security", error.Message);
        }

        [Fact]
        public void SnapshotThenTradeReachTheConnectorsEvents()
        {
            LogOn();
            var es = Search("ES");
            var depths = new BlockingCollection<MarketDepth[]>();
            var trades = new BlockingCollection<Trade>();
            var best = new BlockingCollection<MarketDepth>();
            _connector.MarketDepthsUpdate += d => depths.Add(d.ToArray());
            _connector.BestBidAskUpdates += best.Add;
            _connector.NewTrades += t => t.ToList().ForEach(trades.Add);

            _connector.SubscribeToMarketData(es, SubscriptionType.All);
            var book = Take(depths);
            Assert.Equal(2, book.Length);
            Assert.Equal(MarketDataType.Bid, book[0].Type);
            Assert.Equal(4000.25m, book[0].Price);
            Assert.Equal(MarketDataType.Ask, book[1].Type);
            Assert.Equal(7, book[1].Volume);
            Assert.Same(es, book[1].Security);
            Take(best);
            Take(best);
            Assert.Equal((4000.25m, 4000.5m), (es.BestBidPrice, es.BestAskPrice));

            // A trade at the ask is a buy.
            _server.PublishTrade(101, 4000.5, 3);
            var trade = Take(trades);
            Assert.Equal((4000.5m, 3, TradeDirection.Buy), (trade.Price, trade.Volume, trade.OrderDirection));
        }

        [Fact]
        public void OrderIsRegisteredModifiedAndCancelled()
        {
            var portfolio = LogOn();
            var es = Search("ES");
            var changes = new BlockingCollection<Tuple<long, OrderStates, string>>();
            _connector.OrderChanged += o => changes.Add(Tuple.Create(o.ExtId, o.State, o.Id));
            Order NewOrder(long extId, decimal price) => new Order
            {
                ExtId = extId, Portfolio = portfolio, Security = es, Direction = OrderDirections.Buy,
                Type = OrderTypes.Limit, Price = price, QuantityToFill = 2, Unfilled = 2, Comment = "c"
            };

            var order = NewOrder(1, 3990m);
            _connector.RegisterOrder(order);
            var active = Take(changes);
            Assert.Equal(1, active.Item1);
            Assert.Equal(OrderStates.Active, active.Item2);
            Assert.NotNull(active.Item3);

            var replacement = NewOrder(2, 3995m);
            _connector.ModifyOrder(order, replacement);
            Assert.Equal(Tuple.Create(1L, OrderStates.Done), Tuple.Create(Take(changes).Item1, order.State));
            Assert.Equal(2, Take(changes).Item1);
            Assert.Equal(OrderStates.Active, replacement.State);

            _connector.CancelOrder(replacement);
            Take(changes);
            Assert.Equal(OrderStates.Done, replacement.State);
        }

        // Orders built as the program builds them: a limit buy rests on the bid and shows in the book; a market buy fills
        // at the ask, its fill carrying price, volume and time, and the position follows.
        [Fact]
        public void LimitRestsOnTheBidMarketFillsAtTheAsk()
        {
            var portfolio = LogOn();
            var es = Search("ES");
            var depths = new BlockingCollection<MarketDepth>();
            var myTrades = new BlockingCollection<MyTrade>();
            var positions = new BlockingCollection<Position>();
            _connector.MarketDepthsUpdate += d => d.ToList().ForEach(depths.Add);
            _connector.NewMyTrades += t => t.ToList().ForEach(myTrades.Add);
            _connector.NewPositions += p => p.ToList().ForEach(positions.Add);
            _connector.SubscribeToMarketData(es, SubscriptionType.All);
            Take(depths);
            Take(depths);
            Order NewOrder(OrderTypes type, decimal price) => new Order
            {
                Portfolio = portfolio, Security = es, Direction = OrderDirections.Buy, Type = type, Price = price, QuantityToFill = 2
            };

            var limit = NewOrder(OrderTypes.Limit, 4000.25m);
            _connector.RegisterOrder(limit);
            var level = Take(depths);
            Assert.Equal((MarketDataType.Bid, 4000.25m, 7), (level.Type, level.Price, level.Volume));
            Assert.Equal(OrderStates.Active, limit.State);

            var market = NewOrder(OrderTypes.Market, 0);
            var sent = DateTime.Now;
            _connector.RegisterOrder(market);
            var trade = Take(myTrades);
            Assert.Same(market, trade.Order);
            Assert.Equal((4000.5m, 2), (trade.Price, trade.Volume));
            Assert.InRange(trade.Time, sent.AddSeconds(-1), DateTime.Now);
            var position = Take(positions);
            Assert.Equal((2, 4000.5m), (position.Volume, position.AveragePrice));
            Assert.Equal((OrderStates.Done, 2, 4000.5m), (market.State, market.Filled(), market.TradePrice));
        }

        [Fact]
        public void TimeInForceFollowsTheExpiryDate()
        {
            Assert.Equal(TimeInForce.GOOD_TILL_CANCEL, new Order { ExpiryDate = null }.GetTimeInForce());
            Assert.Equal(TimeInForce.DAY, new Order { ExpiryDate = DateTime.Today }.GetTimeInForce());
            Assert.Equal(TimeInForce.FILL_OR_KILL, new Order { ExpiryDate = DateTime.MinValue }.GetTimeInForce());
            Assert.Equal(TimeInForce.GOOD_TILL_DATE, new Order { ExpiryDate = DateTime.Today.AddDays(3) }.GetTimeInForce());
            // a server reading a client's GTD order (the wire carries no date) reports it back as GTD
            var gtd = new NewOrder();
            gtd.WrapForEncode(new OBVENO.SbeConnector.Base.DirectBuffer(new byte[NewOrder.BlockLength]), 0);
            gtd.TimeInForce = TimeInForce.GOOD_TILL_DATE;
            Assert.Equal(TimeInForce.GOOD_TILL_DATE, new Order { ExpiryDate = gtd.GetExpiryDate() }.GetTimeInForce());
            var amend = new OrderCancelReplaceRequest();
            amend.WrapForEncode(new OBVENO.SbeConnector.Base.DirectBuffer(new byte[OrderCancelReplaceRequest.BlockLength]), 0);
            amend.TimeInForce = TimeInForce.GOOD_TILL_DATE;
            Assert.Equal(TimeInForce.GOOD_TILL_DATE, new Order { ExpiryDate = amend.GetExpiryDate() }.GetTimeInForce());
        }

        // A message bigger than the 32 KB send buffer goes out whole, and the one queued after it follows.
        [Fact]
        public void MessageLargerThanTheSendBufferIsSent()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var socket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            socket.Connect(System.Net.IPAddress.Loopback, ((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
            var peer = listener.AcceptSocket();
            var session = new SbeSession(socket, (s, m) => { });
            try
            {
                var big = new byte[40000];
                big[39999] = 1;
                System.Threading.Tasks.Task.Run(() => { session.Send(new OBVENO.SbeConnector.Base.DirectBuffer(big)); session.Send(new OBVENO.SbeConnector.Base.DirectBuffer(new byte[] { 2 })); });
                var got = new byte[40001];
                for (var n = 0; n < got.Length;)
                {
                    Assert.True(peer.Poll(5000000, System.Net.Sockets.SelectMode.SelectRead), "timed out");
                    n += peer.Receive(got, n, got.Length - n, System.Net.Sockets.SocketFlags.None);
                }
                Assert.Equal(new byte[] { 1, 2 }, new[] { got[39999], got[40000] });
            }
            finally
            {
                session.Stop();
                peer.Close();
                listener.Stop();
            }
        }
    }
}
