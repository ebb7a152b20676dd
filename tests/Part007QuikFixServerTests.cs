using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.FixConnector;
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
            var port = Tests.Part005.FixPair.FreePort();
            var settings = Path.GetTempFileName();
            File.WriteAllText(settings, "FixAddress = '127.0.0.1' FixPort = " + port + " TPlusLimit = 2" + Settings);
            var input = new Lines();
            var host = new Thread(() => QuikHost.Run(settings, input));
            host.Start();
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
            }
            finally
            {
                client.Disconnect();
                input.Queue.CompleteAdding();
                Assert.True(host.Join(5000), "host did not end");
                File.Delete(settings);
            }
        }
    }
}
