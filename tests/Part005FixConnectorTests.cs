using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.FixConnector;
using OBVENO.FixServer;
using QuickFix.Fields;
using QuickFix.FIX44;
using Xunit;
using MarketDepth = OBVENO.DataFeedsCore.MarketDepth;

namespace Tests.Part005
{
    /// <summary>006's FixServer on 127.0.0.1 (port from its setting) and 005's connector (type Obveno) logged on to it.</summary>
    internal sealed class FixPair : IDisposable
    {
        public readonly FixServer Server;
        public readonly FixConnector Client;
        public readonly Security Sber = new Security { Code = "SBER", Exchange = "TQBR", Instrument = "Sberbank", Type = SecType.Stock, TickSize = 0.01m, TickCost = 0.1m };

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public FixPair()
        {
            var port = FreePort();
            Server = new FixServer { Address = "127.0.0.1", Port = port };
            Server.Login += (id, login, password) => Server.SendLogon(id);
            Server.SecurityListRequest += r => Server.Send(r.Client, r.Id, new[] { Sber });
            Server.Start();
            Client = new FixConnector { Address = "127.0.0.1", Port = port, Login = "trader", Password = "secret", MarketDataStreamEnabled = true, ReconnectPeriod = TimeSpan.Zero };
        }

        public void Connect()
        {
            var ok = new ManualResetEventSlim();
            Client.Connected += ok.Set;
            Client.Connect();
            Assert.True(ok.Wait(5000), "no logon reply");
        }

        public Security Search()
        {
            Security[] found = null;
            var done = new ManualResetEventSlim();
            Client.SearchSecuritiesResult += (f, e, s) => { found = s.ToArray(); done.Set(); };
            Client.SearchSecurities(new SecurityFilter { Code = "SBER", Exchange = "TQBR" });
            Assert.True(done.Wait(5000), "no security list");
            return Assert.Single(found);
        }

        public void Dispose()
        {
            Client.Disconnect();
            Server.Stop();
        }
    }

    public class FixConnectorTests
    {
        static T Wait<T>(Func<T> value, Func<T, bool> ready)
        {
            for (var i = 0; i < 100 && !ready(value()); i++) Thread.Sleep(50);
            return value();
        }

        [Fact]
        public void LogsOnAndOut()
        {
            using (var pair = new FixPair())
            {
                string login = null, account = null;
                ClientId loggedOut = null;
                pair.Server.Login += (id, l, p) => login = l + "/" + p;
                pair.Server.RequestForPositions += r => account = r.Account;
                pair.Server.Logout += id => loggedOut = id;
                var disconnected = new ManualResetEventSlim();
                pair.Client.Disconnected += disconnected.Set;

                pair.Connect();
                Assert.True(pair.Client.IsConnected);
                Assert.Equal("trader/secret", Wait(() => login, l => l != null));
                // After logon the client asks for positions; an empty Account falls back to the sender.
                Assert.Equal("trader", Wait(() => account, a => a != null));

                pair.Client.Disconnect();
                Assert.True(disconnected.Wait(5000));
                Assert.False(pair.Client.IsConnected);
                Assert.Equal("trader", Wait(() => loggedOut, x => x != null)?.SenderId);
            }
        }

        [Fact]
        public void SecurityListReachesSecurityEvents()
        {
            using (var pair = new FixPair())
            {
                var announced = new List<Security>();
                pair.Client.NewSecurities += s => announced.AddRange(s);
                pair.Connect();

                var sec = pair.Search();
                Assert.Equal(new object[] { "SBER", "TQBR", "Sberbank", SecType.Stock, 0.01m, 0.1m },
                    new object[] { sec.Code, sec.Exchange, sec.Instrument, sec.Type, sec.TickSize, sec.TickCost });
                Assert.Same(sec, Assert.Single(announced));
                Assert.Contains(sec, pair.Client.Securities);
            }
        }

        [Fact]
        public void OrderRegisteredMovedAndCancelled()
        {
            using (var pair = new FixPair())
            {
                var s = pair.Server;
                Order registered = null;
                s.OrderRegisterRequest += r => { registered = r.Order; Report(s, r.Client, r.Order, "700", OrderStates.Pending); };
                s.OrderMoveRequest += r =>
                {
                    Report(s, r.Client, new Order { AccountID = r.Order.AccountID, SecurityId = r.Order.SecurityId, UserExtId = r.OrderExtId, Type = r.Order.Type, Direction = r.Order.Direction, QuantityToFill = r.Order.QuantityToFill }, r.OrderId, OrderStates.Done);
                    Report(s, r.Client, r.Order, "701", OrderStates.Pending);
                };
                s.OrderCancelRequest += r => Report(s, r.Client, r.Order, r.Order.Id, OrderStates.Done);
                var news = new List<Order>();
                var changed = new List<Order>();
                pair.Client.NewOrders += o => { lock (news) news.AddRange(o); };
                pair.Client.OrderChanged += o => { lock (changed) changed.Add(o); };
                pair.Connect();
                var sec = pair.Search();
                var pf = new Portfolio { AccountID = "trader" };

                var order = new Order { Security = sec, Portfolio = pf, Direction = OrderDirections.Buy, Type = OrderTypes.Limit, Price = 100m, QuantityToFill = 10 };
                pair.Client.RegisterOrder(order);
                Wait(() => order.State, st => st == OrderStates.Active);
                Assert.Equal(new object[] { "700", OrderStates.Active, 10 }, new object[] { order.Id, order.State, order.Unfilled });
                Assert.Equal(new object[] { "trader", "SBER@TQBR", OrderDirections.Buy, 100m, 10, order.ExtId },
                    new object[] { registered.AccountID, registered.SecurityId, registered.Direction, registered.Price, registered.QuantityToFill, registered.UserExtId });

                var moved = new Order { Security = sec, Portfolio = pf, Direction = OrderDirections.Buy, Type = OrderTypes.Limit, Price = 101m, QuantityToFill = 10 };
                pair.Client.ModifyOrder(order, moved);
                Wait(() => moved.State, st => st == OrderStates.Active);
                Assert.Equal(OrderStates.Done, Wait(() => order.State, st => st == OrderStates.Done));
                Assert.Equal(new object[] { "701", 101m }, new object[] { moved.Id, moved.Price });

                pair.Client.CancelOrder(moved);
                Assert.Equal(OrderStates.Done, Wait(() => moved.State, st => st == OrderStates.Done));
                lock (news) Assert.Equal(new[] { order, moved }, news);
                Assert.Contains(moved, Wait(() => { lock (changed) return changed.ToArray(); }, c => c.Contains(moved)));
            }
        }

        [Fact]
        public void ServerRejectFailsTheOrder()
        {
            using (var pair = new FixPair())
            {
                pair.Server.OrderRegisterRequest += r => pair.Server.Send(r.Client, r.Order, "No money.");
                string error = null;
                pair.Client.OrdersRegisterFailed += (e, o) => error = e;
                pair.Connect();
                var order = new Order { Security = pair.Search(), Portfolio = new Portfolio { AccountID = "trader" }, Direction = OrderDirections.Sell, Type = OrderTypes.Limit, Price = 5m, QuantityToFill = 1 };
                pair.Client.RegisterOrder(order);
                Assert.Equal("No money.", Wait(() => error, e => e != null));
                Assert.Equal(OrderStates.Failed, order.State);
            }
        }

        [Fact]
        public void OrderWithoutConnectionFailsLocally()
        {
            var client = new FixConnector();
            string error = null;
            client.OrdersRegisterFailed += (e, o) => error = e;
            client.RegisterOrder(new Order { Security = new Security(), Portfolio = new Portfolio(), QuantityToFill = 1 });
            Assert.NotNull(error);
            Assert.Throws<InvalidOperationException>(() => new FixConnector { Address = "127.0.0.1", Port = 0, Login = "a", Password = "b" }.Connect());
        }

        [Fact]
        public void ExpiryGoesOutAsAFixDate()
        {
            using (var pair = new FixPair())
            {
                DateTime? expiry = null;
                var got = new ManualResetEventSlim();
                pair.Server.OrderRegisterRequest += r => { expiry = r.Order.ExpiryDate; got.Set(); };
                pair.Connect();
                pair.Client.RegisterOrder(new Order { Security = pair.Search(), Portfolio = new Portfolio { AccountID = "trader" }, Direction = OrderDirections.Buy, Type = OrderTypes.Limit, Price = 100m, QuantityToFill = 1, ExpiryDate = DateTime.Today.AddDays(3) });
                Assert.True(got.Wait(5000), "no order at the server");
                Assert.Equal(DateTime.Today.AddDays(3), expiry);
            }
        }

        static void Report(FixServer s, ClientId client, Order o, string id, OrderStates state)
        {
            o.Id = id;
            o.State = state;
            o.Unfilled = o.QuantityToFill;
            o.Time = DateTime.Now;
            s.Send(client, o);
        }

        /// <summary>006's SimpleFixSession on a free port: it logs on, lists the securities, answers a market data request with onRequest and a logout with a logout.</summary>
        static TcpListener ServeMarketData(Security[] secs, Action<SimpleFixSession> onRequest)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            listener.BeginAcceptSocket(ar =>
            {
                SimpleFixSession session = null;
                session = new SimpleFixSession(listener.EndAcceptSocket(ar), (x, m) =>
                {
                    switch (m.Header.GetField(Tags.MsgType))
                    {
                        case "A":
                            x.SenderId = m.Header.GetField(Tags.SenderCompID);
                            x.TargetId = m.Header.GetField(Tags.TargetCompID);
                            x.SendLogon();
                            break;
                        case "x":
                            x.SendSecurities(((SecurityListRequest)m).SecurityReqID.Obj, secs);
                            break;
                        case "V":
                            onRequest(x);
                            break;
                        case "5":
                            x.SendLogout("bye");
                            break;
                    }
                });
                session.Start();
            }, null);
            return listener;
        }

        /// <summary>Market data: a one-level snapshot then an incremental change/delete, served through 006's SimpleFixSession.</summary>
        [Fact]
        public void SnapshotAndIncrementalReachDepth()
        {
            var sec = new Security { Code = "SBER", Exchange = "TQBR", Instrument = "Sberbank", Type = SecType.Stock, TickSize = 0.01m, TickCost = 0.1m };
            var listener = ServeMarketData(new[] { sec }, x =>
            {
                var now = DateTime.Now;
                x.SendMarketDepth(new MarketDepth { Security = sec, Type = MarketDataType.Bid, Price = 99m, Volume = 5, Time = now });
                x.SendMarketDepths(sec, new[]
                {
                    new MarketDepth { Security = sec, Type = MarketDataType.Ask, Price = 101m, Volume = 7, Time = now },
                    new MarketDepth { Security = sec, Type = MarketDataType.Bid, Price = 99m, Volume = 0, Time = now },
                });
            });
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;

            var client = new FixConnector { Address = "127.0.0.1", Port = port, Login = "trader", Password = "secret", MarketDataStreamEnabled = true, ReconnectPeriod = TimeSpan.Zero };
            var updates = new List<string>();
            var securities = new List<Security>();
            // Read at once: a deleted level is handed on as the same object with zero volume.
            client.MarketDepthsUpdate += d => { lock (updates) { updates.Add(string.Join(";", d.Select(x => $"{x.Type} {x.Price} {x.Volume}"))); securities.AddRange(d.Select(x => x.Security)); } };
            Security found = null;
            var ok = new ManualResetEventSlim();
            client.Connected += ok.Set;
            client.SearchSecuritiesResult += (f, e, s) => { found = s.Single(); ok.Set(); };
            try
            {
                client.Connect();
                Assert.True(ok.Wait(5000));
                ok.Reset();
                client.SearchSecurities(new SecurityFilter { Code = "SBER" });
                Assert.True(ok.Wait(5000));
                client.RegisterSecurity(found);

                var got = Wait(() => { lock (updates) return updates.ToArray(); }, u => u.Length >= 2);
                // The change comes in, and the deleted bid is handed on with zero volume.
                Assert.Equal(new[] { "Bid 99 5", "Ask 101 7;Bid 99 0" }, got);
                lock (updates) Assert.All(securities, x => Assert.Same(found, x));
            }
            finally
            {
                client.Disconnect();
                listener.Stop();
            }
        }

        /// <summary>QUIK's book: after a batch that only repeats its levels, a batch that omits one reports it gone.</summary>
        [Fact]
        public void QuikBookDropsALevelOmittedAfterAnUnchangedBatch()
        {
            var type = typeof(FixConnector).Assembly.GetType("MarketDepthFeed2");
            var feed = Activator.CreateInstance(type, true);
            void Call(string name, params object[] args) => type.GetMethod(name).Invoke(feed, args);
            var sec = new Security { Code = "SBER" };
            var sent = new List<string>();
            Call("SubscribeMarketDepth", new Action<IEnumerable<MarketDepth>>(d => sent.Add(string.Join(";", d.Select(x => $"{x.Price} {x.Volume}")))));
            void Batch(params decimal[] prices)
            {
                Call("ClearCurrentSecurity");
                foreach (var p in prices) Call("RaiseMarketData", sec, DateTime.Now, 0, p, 5, MarketDataType.Bid, true, null);
                Call("FlushDepthChanges");
            }
            Batch(99m, 98m);
            Batch(99m, 98m);
            Batch(99m);
            Assert.Equal(new[] { "99 5;98 5", "98 0" }, sent);
        }

        /// <summary>An incremental refresh without MDReqID whose entries each name their own instrument.</summary>
        [Fact]
        public void IncrementalEntriesGoToTheirOwnInstruments()
        {
            var secs = new[] { new Security { Code = "SBER", Exchange = "TQBR", Type = SecType.Stock }, new Security { Code = "GAZP", Exchange = "TQBR", Type = SecType.Stock } };
            var listener = ServeMarketData(secs, x =>
            {
                var report = new MarketDataIncrementalRefresh();
                foreach (var e in new[] { Tuple.Create("SBER", MDEntryType.BID, 99m, 5m), Tuple.Create("GAZP", MDEntryType.OFFER, 150m, 2m) })
                    report.AddGroup(new MarketDataIncrementalRefresh.NoMDEntriesGroup { Symbol = new Symbol(e.Item1), SecurityExchange = new SecurityExchange("TQBR"), MDEntryType = new MDEntryType(e.Item2), MDEntryPx = new MDEntryPx(e.Item3), MDEntrySize = new MDEntrySize(e.Item4), MDUpdateAction = new MDUpdateAction(MDUpdateAction.CHANGE) });
                x.Send(report);
            });
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;

            var client = new FixConnector { Address = "127.0.0.1", Port = port, Login = "trader", Password = "secret", MarketDataStreamEnabled = true, ReconnectPeriod = TimeSpan.Zero };
            var updates = new List<string>();
            client.MarketDepthsUpdate += d => { lock (updates) updates.Add(string.Join(";", d.Select(x => $"{x.Security.Code} {x.Type} {x.Price} {x.Volume}"))); };
            Security[] found = null;
            var ok = new ManualResetEventSlim();
            client.Connected += ok.Set;
            client.SearchSecuritiesResult += (f, e, s) => { found = s.ToArray(); ok.Set(); };
            try
            {
                client.Connect();
                Assert.True(ok.Wait(5000));
                ok.Reset();
                client.SearchSecurities(new SecurityFilter { Code = "SBER" });
                Assert.True(ok.Wait(5000));
                client.RegisterSecurity(found.First(x => x.Code == "SBER"));

                var got = Wait(() => { lock (updates) return updates.ToArray(); }, u => u.Length >= 2);
                Assert.Equal(new[] { "SBER Bid 99 5", "GAZP Ask 150 2" }, got);
            }
            finally
            {
                client.Disconnect();
                listener.Stop();
            }
        }

        /// <summary>The parser frames messages by BodyLength and CheckSum across reads.</summary>
        [Fact]
        public void ParserFramesMessagesAcrossReads()
        {
            string Raw(string id) { var h = new Heartbeat { TestReqID = new TestReqID(id) }; h.Header.SetField(new SenderCompID("a")); h.Header.SetField(new TargetCompID("b")); return h.ToString(); }
            var parser = new FixParser(FixConnecionType.Obveno);
            var bytes = Encoding.UTF8.GetBytes("junk" + Raw("1") + Raw("2"));
            var cut = bytes.Length - 10;

            var first = parser.Process(bytes, cut).ToArray();
            var rest = parser.Process(bytes.Skip(cut).ToArray(), 10).ToArray();

            Assert.Equal(new[] { "1", "2" }, first.Concat(rest).Select(m => ((Heartbeat)m).TestReqID.Obj));
            Assert.Single(first);

            var bad = Encoding.UTF8.GetBytes("8=FIX.4.4\u00019=x1\u000135=0\u000110=000\u0001");
            Assert.Throws<FormatException>(() => parser.Process(bad, bad.Length).ToArray());
            var good = Encoding.UTF8.GetBytes(Raw("3"));
            Assert.Equal("3", ((Heartbeat)parser.Process(good, good.Length).Single()).TestReqID.Obj);
        }
    }
}
