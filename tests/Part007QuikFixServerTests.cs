using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.FixConnector;
using QuickFix.Fields;
using QuickFix.FIX44;
using Xunit;

namespace Tests.Part007
{
    public class QuikFixServerTests
    {
        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string path, int mode);

        // The runner shadow-copies assemblies without the native Lua beside them: load it from the build folder.
        static QuikFixServerTests()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                dlopen(Path.Combine(Path.GetDirectoryName(new Uri(typeof(QuikFixServerTests).Assembly.CodeBase).LocalPath), "liblua54.so"), 0x102);
        }

        /// <summary>The host's input: Lua lines handed over one by one; the end of input stops it.</summary>
        sealed class Lines : TextReader
        {
            public readonly BlockingCollection<string> Queue = new BlockingCollection<string>();
            public override string ReadLine() => Queue.TryTake(out var line, -1) ? line : null;
        }

        /// <summary>Starts the QUIK host with the settings (FIX on 127.0.0.1 at a free port) and these input lines.</summary>
        static Thread Host(Lines input, out int port)
        {
            port = Tests.Part005.FixPair.FreePort();
            var settings = Path.GetTempFileName();
            File.WriteAllText(settings, "FixAddress = '127.0.0.1' FixPort = " + port + " TPlusLimit = 2" + Settings);
            var host = new Thread(() => { QuikHost.Run(settings, input); File.Delete(settings); });
            host.Start();
            return host;
        }

        static T Wait<T>(Func<T> value, Func<T, bool> ready)
        {
            for (var i = 0; i < 100 && !ready(value()); i++) Thread.Sleep(50);
            return value();
        }

        const string Settings = @"
accounts['L01'], accounts['SPBFUT0001'] = 'MC01', 'SPBFUT'
securities['TQBR|SBER'] = { name = 'Sberbank', min_price_step = 0.01, lot_size = 10 }
securities['SPBFUT|SiZ6'] = { name = 'Si-12.26', min_price_step = 1, lot_size = 1 }
params['SPBFUT|SiZ6'] = { STEPPRICE = 1 }
quotes['TQBR|SBER'] = { bid_count = '2', offer_count = '1', bid = { { price = '250.4', quantity = '3' }, { price = '250.5', quantity = '10' } }, offer = { { price = '250.6', quantity = '7' } } }";

        /// <summary>
        /// 005 in QUIK mode (no QUIK path, so no starter) against 007 loaded by the QUIK host on 127.0.0.1: securities
        /// found from getSecurityInfo, depth, best prices and trades with their side, an order filled and shown as a
        /// sell my-trade, another cancelled, portfolios shown for their class, positions (a futures one held from
        /// before the logon).
        /// </summary>
        [Fact]
        public void QuikModeConnectorTradesThroughTheHost()
        {
            var input = new Lines();
            var host = Host(input, out var port);
            input.Queue.Add("OnFuturesClientHolding({sec_code = 'SiZ6', trdaccid = 'SPBFUT0001', firmid = 'SPBFUT', totalnet = 3, startnet = 1, avrposnprice = 90000, varmargin = 150})");
            Thread.Sleep(500);

            var client = new FixConnector { ConnecionType = FixConnecionType.Quik, Address = "127.0.0.1", Port = port, Login = "<login>", Password = "<password>", MarketDataStreamEnabled = true, ReconnectPeriod = TimeSpan.Zero };
            var depths = new List<string>();
            var best = new List<string>();
            var trades = new List<Trade>();
            var myTrades = new List<MyTrade>();
            client.MarketDepthsUpdate += d => { lock (depths) depths.AddRange(d.Select(x => $"{x.Type} {x.Price} {x.Volume}")); };
            client.BestBidAskUpdates += d => { lock (best) best.Add($"{d.Type} {d.Price} {d.Volume}"); };
            client.NewTrades += t => { lock (trades) trades.AddRange(t); };
            client.NewMyTrades += t => { lock (myTrades) myTrades.AddRange(t); };
            var connected = new ManualResetEventSlim();
            client.Connected += connected.Set;
            try
            {
                client.Connect();
                Assert.True(connected.Wait(5000), "no logon reply");
                input.Queue.Add("OnFuturesLimitChange({trdaccid = 'SPBFUT0001', firmid = 'SPBFUT', cbplimit = 50000, cbplused = 1000, cbplplanned = 49000, varmargin = 150, accruedint = 0})");

                Security[] Search(string code, string exchange)
                {
                    Security[] found = null;
                    var done = new ManualResetEventSlim();
                    void Result(SecurityFilter f, Exception e, IEnumerable<Security> s) { found = s.ToArray(); done.Set(); }
                    client.SearchSecuritiesResult += Result;
                    client.SearchSecurities(new SecurityFilter { Code = code, Exchange = exchange });
                    Assert.True(done.Wait(5000), "no security list for " + code);
                    client.SearchSecuritiesResult -= Result;
                    return found;
                }
                var sber = Assert.Single(Search("SBER", "TQBR"));
                var si = Assert.Single(Search("SiZ6", null));
                Assert.Empty(Search("NONE", null));
                Assert.Equal(new object[] { "SBER", "TQBR", "Sberbank", SecType.Stock, 0.01m, 0.1m, "SiZ6", "SPBFUT", SecType.Future, 1m, 1m },
                    new object[] { sber.Code, sber.Exchange, sber.Instrument, sber.Type, sber.TickSize, sber.TickCost, si.Code, si.Exchange, si.Type, si.TickSize, si.TickCost });

                client.SubscribeToMarketData(sber, SubscriptionType.AllMarketData);
                client.SubscribeToMarketData(si, SubscriptionType.AllMarketData);
                // The futures holding came before the logon; it goes out once its class is known.
                var held = Wait(() => client.Positions.FirstOrDefault(p => p.Security == si), p => p != null);
                Assert.Equal(new object[] { "SPBFUT0001", 3 }, new object[] { held?.Portfolio.AccountID, held?.Volume });

                input.Queue.Add("OnQuote('TQBR', 'SBER')");
                input.Queue.Add("params['TQBR|SBER'] = { BID = 250.5, BIDDEPTH = 10, OFFER = 250.6, OFFERDEPTH = 7 } OnParam('TQBR', 'SBER')");
                input.Queue.Add("OnTrade({trade_num = 1, class_code = 'TQBR', sec_code = 'SBER', price = 250.6, qty = 2, flags = 2})");
                input.Queue.Add("OnTrade({trade_num = 2, class_code = 'TQBR', sec_code = 'SBER', price = 250.5, qty = 4, flags = 1})");
                Assert.Equal(new[] { "Bid 250.4 3", "Bid 250.5 10", "Ask 250.6 7" }, Wait(() => { lock (depths) return depths.ToArray(); }, d => d.Length >= 3));
                Assert.Equal(new[] { "Ask 250.6 7", "Bid 250.5 10" }, Wait(() => { lock (best) return best.ToArray(); }, b => b.Length >= 2));
                Assert.Equal(new[] { "1 Buy 250.6 2", "2 Sell 250.5 4" },
                    Wait(() => { lock (trades) return trades.Select(t => $"{t.Id} {t.OrderDirection} {t.Price} {t.Volume}").ToArray(); }, t => t.Length >= 2));

                input.Queue.Add("OnDepoLimit({client_code = 'C1', trdaccid = 'L01', firmid = 'MC01', sec_code = 'SBER', limit_kind = 2, currentbal = 20, openbal = 10, awg_position_price = 240})");
                // Only the T+ kind of the settings goes out.
                input.Queue.Add("OnDepoLimit({client_code = 'C1', trdaccid = 'L01', firmid = 'MC01', sec_code = 'SBER', limit_kind = 0, currentbal = 5, openbal = 10, awg_position_price = 240})");
                input.Queue.Add("OnMoneyLimit({client_code = 'C1', firmid = 'MC01', tag = 'EQTV', limit_kind = 2, currentbal = 100000, currentlimit = 90000, locked = 500, leverage = 1})");
                var equity = Wait(() => client.GetPortfolios(sber).SingleOrDefault(), p => p != null && p.Balance != 0);
                var futures = Wait(() => client.GetPortfolios(si).SingleOrDefault(), p => p != null && p.Balance != 0);
                Assert.Equal(new object[] { "C1", 100000m, 90000m, 500m, "SPBFUT0001", 50000m, 1000m },
                    new object[] { equity?.AccountID, equity?.Balance, equity?.BalancePower, equity?.BlockedMargin, futures?.AccountID, futures?.Balance, futures?.BlockedMargin });
                var shares = Wait(() => client.Positions.FirstOrDefault(p => p.Security == sber), p => p != null);
                Assert.Equal(new object[] { "C1", 20 }, new object[] { shares?.Portfolio.AccountID, shares?.Volume });

                // A sell at the best bid fills there; a buy below the offer stays active and is cancelled.
                var sell = new Order { Security = sber, Portfolio = equity, Direction = OrderDirections.Sell, Type = OrderTypes.Limit, Price = 250.5m, QuantityToFill = 5 };
                client.RegisterOrder(sell);
                var mine = Wait(() => { lock (myTrades) return myTrades.ToArray(); }, t => t.Length >= 1).Single();
                Assert.Equal(new object[] { sell, OrderDirections.Sell, 250.5m, 5 }, new object[] { mine.Order, mine.OrderDirection, mine.Price, mine.Volume });
                Assert.Equal(OrderStates.Done, Wait(() => sell.State, s => s == OrderStates.Done));
                Assert.Equal(0, sell.Unfilled);

                var buy = new Order { Security = sber, Portfolio = equity, Direction = OrderDirections.Buy, Type = OrderTypes.Limit, Price = 249m, QuantityToFill = 2 };
                client.RegisterOrder(buy);
                Assert.Equal(OrderStates.Active, Wait(() => buy.State, s => s == OrderStates.Active));
                Assert.Equal("2", buy.Id);
                client.CancelOrder(buy);
                Assert.Equal(OrderStates.Done, Wait(() => buy.State, s => s == OrderStates.Done));
                Assert.Equal(2, buy.Unfilled);
                lock (myTrades) Assert.Single(myTrades);

                // QUIK refuses a transaction for an account it doesn't know: 005 fails the order with QUIK's text.
                string refused = null;
                client.OrdersRegisterFailed += (e, o) => refused = e;
                var unknown = new Order { Security = sber, Portfolio = new Portfolio { AccountID = "X9" }, Direction = OrderDirections.Buy, Type = OrderTypes.Limit, Price = 249m, QuantityToFill = 1 };
                client.RegisterOrder(unknown);
                Assert.Equal("Unknown account X9", Wait(() => refused, e => e != null));
                Assert.Equal(OrderStates.Failed, unknown.State);
            }
            finally
            {
                client.Disconnect();
                input.Queue.CompleteAdding();
                Assert.True(host.Join(5000), "host did not end");
            }
        }

        /// <summary>A QUIK trade that comes before its order's external id is held, then goes out after the order with
        /// the order's number, the external id and the trade's side.</summary>
        [Fact]
        public void TradeHeldUntilItsOrderGoesOutWithItsSide()
        {
            var input = new Lines();
            var host = Host(input, out var port);
            var fix = new FixSession { SenderId = "<login>", TargetId = "QUIK", ConnecionType = FixConnecionType.Obveno, HeartbeatTimeout = TimeSpan.FromSeconds(30) };
            var got = new BlockingCollection<QuickFix.Message>();
            fix.NewMessage += got.Add;
            T Next<T>() where T : QuickFix.Message
            {
                Assert.True(got.TryTake(out var m, 5000), "no " + typeof(T).Name);
                return Assert.IsType<T>(m);
            }
            try
            {
                Thread.Sleep(500);
                fix.Connect("127.0.0.1", port);
                fix.Send(new Logon { Username = new Username("<login>"), Password = new Password("<password>"), HeartBtInt = new HeartBtInt(30), EncryptMethod = new EncryptMethod(0) });
                Next<Logon>();
                input.Queue.Add("OnMyTrade({trade_num = 11, order_num = 5, flags = 4, price = 250.6, qty = 3, account = 'L01', sec_code = 'SBER', class_code = 'TQBR'})");
                Assert.False(got.TryTake(out var early, 300), "unexpected " + early);
                input.Queue.Add("OnOrder({order_num = 5, flags = 13, price = 250.6, qty = 5, balance = 2, account = 'L01', firmid = 'MC01', sec_code = 'SBER', class_code = 'TQBR', brokerref = 'C1/777'})");
                var order = Next<ExecutionReport>();
                Assert.Equal(new object[] { "5", "777", 'I', Side.SELL, 2m }, new object[] { order.OrderID.Obj, order.OrigClOrdID.Obj, order.ExecType.Obj, order.Side.Obj, order.LeavesQty.Obj });
                var held = Next<ExecutionReport>();
                Assert.Equal(new object[] { 'F', "11", "777", "5", Side.SELL, 250.6m, 3m },
                    new object[] { held.ExecType.Obj, held.ExecID.Obj, held.ClOrdID.Obj, held.OrderID.Obj, held.Side.Obj, held.LastPx.Obj, held.LastQty.Obj });
            }
            finally
            {
                fix.Disconnect();
                input.Queue.CompleteAdding();
                Assert.True(host.Join(5000), "host did not end");
            }
        }
    }
}
