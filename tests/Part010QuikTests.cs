using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using NDde.Client;
using OBVENO.DataFeedsCore;
using OBVENO.QuikConnector;
using Trans2Quik;
using Xunit;

namespace Tests.Part010
{
    /// <summary>A running terminal for the TRANS2QUIK stand-in: a process info.exe (a copy of sleep) in its own folder.</summary>
    public sealed class QuikTerminal : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quik-" + Guid.NewGuid().ToString("N"))).FullName;
        public string Exe => Path.Combine(Dir, "info.exe");
        readonly Process process;

        public QuikTerminal()
        {
            File.Copy("/bin/sleep", Exe);
            process = Process.Start(new ProcessStartInfo(Exe, "300") { UseShellExecute = false });
            // the library file is loaded as found (the stand-in takes the loader's place)
            File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TRANS2QUIK.DLL"), new byte[0]);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit(2000);
            Directory.Delete(Dir, true);
        }
    }

    [CollectionDefinition("TRANS2QUIK")]
    public class Trans2QuikCollection : ICollectionFixture<QuikTerminal> { }

    [Collection("TRANS2QUIK")]
    public class QuikConnectorTests : IDisposable
    {
        readonly QuikConnector c;
        readonly QuikTerminal terminal;
        readonly List<Exception> errors = new List<Exception>();

        public QuikConnectorTests(QuikTerminal terminal)
        {
            c = new QuikConnector { MarketDataStreamEnabled = true, QuikPath = terminal.Exe };
            c.Error += errors.Add;
            Trans2QuikLibrary.Terminals[terminal.Dir] = true;
            this.terminal = terminal;
        }

        public void Dispose() => c.Disconnect();

        /// <summary>Connect: the terminal is found running, TRANS2QUIK reaches it and reports the connection.</summary>
        void DllConnected() => Wait<object>(h => { c.Connected += () => h(c); c.Connect(); });

        /// <summary>A table block in XlTable format; consecutive cells of one type share a record.</summary>
        static byte[] Xl(params object[][] rows)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((short)16); w.Write((short)4); w.Write((short)rows.Length); w.Write((short)rows[0].Length);
            foreach (var row in rows)
                for (var i = 0; i < row.Length;)
                {
                    var isStr = row[i] is string;
                    var rec = new MemoryStream();
                    for (; i < row.Length && (row[i] is string) == isStr; i++)
                        if (isStr) { var b = Encoding.Default.GetBytes((string)row[i]); rec.WriteByte((byte)b.Length); rec.Write(b, 0, b.Length); }
                        else rec.Write(BitConverter.GetBytes(Convert.ToDouble(row[i])), 0, 8);
                    w.Write((short)(isStr ? 2 : 1)); w.Write((short)rec.Length); w.Write(rec.ToArray());
                }
            return ms.ToArray();
        }

        static void Poke(string topic, params object[][] rows)
        {
            var client = new DdeClient("OBVENO", topic);
            client.Connect();
            client.Poke("R1C1", Xl(rows), 1, 1000);
        }

        static T Wait<T>(Action<Action<T>> subscribe) where T : class
        {
            T got = null;
            using (var ev = new ManualResetEventSlim())
            {
                subscribe(x => { got = x; ev.Set(); });
                Assert.True(ev.Wait(5000), "no event");
            }
            return got;
        }

        static object[] Sec(string code, string cls) => new object[] { code, "Class", "Name " + code, code, cls, "open", 10, 0.01, 0.01, 250.5, 3000, 250.6, 4000, 200, 300 };

        [Fact]
        public void ConnectedDllRegistersDdeServerAndStartsExports()
        {
            Trans2QuikLibrary.Terminals.TryRemove(terminal.Dir, out _); // a folder TRANS2QUIK doesn't know
            c.Connect();
            Assert.IsType<InvalidOperationException>(errors.Single());
            Assert.False(c.IsConnected);

            Trans2QuikLibrary.Terminals[terminal.Dir] = false; // running, not logged on to its server
            DllConnected();
            Assert.True(c.IsConnected);
            Assert.Contains(errors, e => e.Message.Contains("Логин")); // not logged on, no credentials
            var exports = ((QuikTerminalController)typeof(QuikConnector).GetField("terminal", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c)).Exports;
            Assert.Contains("Заявки", exports.Values);
            Assert.Contains("Инструменты", exports.Values);
        }

        [Fact]
        public void SecuritiesPortfoliosAndPositionsArriveOverDde()
        {
            DllConnected();
            // a position before its security is held back and replayed once the security comes
            var newPos = new ManualResetEventSlim();
            var positions = new List<Position>();
            c.NewPositions += p => { positions.AddRange(p); newPos.Set(); };
            Wait<IEnumerable<Portfolio>>(h => { c.NewPortfolios += h; Poke("Кл фонд рынок - Деньги", new object[] { "C1", 1000, 50 }); });
            Poke("Кл фонд рынок - Позиции по ц/б", new object[] { "C1", "D1", "SBER", 5, 10 });
            var sec = Wait<IEnumerable<Security>>(h => { c.NewSecurities += h; Poke("Инструменты", Sec("SBER", "TQBR")); }).Single();
            Assert.Equal(("TQBR", 0.01m, 250.5m, 300m), (sec.Exchange, sec.TickSize, sec.BestBidPrice, sec.MaxPrice));
            Assert.True(newPos.Wait(5000));
            Assert.Equal((10, "D1"), (positions[0].Volume, positions[0].Portfolio.DepoName));

            var pf = Wait<IEnumerable<Portfolio>>(h => { c.PortfoliosChanged += h; Poke("Кл фонд рынок - Деньги", new object[] { "C1", 1200, 70 }); }).Single();
            Assert.Equal(1200m, pf.Balance);

            Poke("Инструменты", Sec("RIH4", "SPBFUT"));
            var dpf = Wait<IEnumerable<Portfolio>>(h => { c.NewPortfolios += h; Poke("Кл срочный рынок - Динамика по счету", new object[] { "F1", 500, 12, 3, "" }); }).Single();
            Assert.Equal((500m, 12m, 3m), (dpf.Balance, dpf.OpenPnL, dpf.ClosedPnL));
            var dpos = Wait<IEnumerable<Position>>(h => { c.NewPositions += h; Poke("Кл срочный рынок - Позиции по счету", new object[] { "F1", "RIH4", 0, -2 }); }).Single();
            Assert.Equal((-2, "RIH4"), (dpos.Volume, dpos.Security.Code));
            Assert.Equal(SecType.Future, c.Securities.Single(s => s.Code == "RIH4").Type);
        }

        [Fact]
        public void OrdersStopOrdersAndMyTradesArriveOverDde()
        {
            DllConnected();
            Poke("Кл фонд рынок - Деньги", new object[] { "C1", 1000, 50 });
            Poke("Инструменты", Sec("SBER", "TQBR"));
            // a fill before its order waits for the order's row
            Poke("Мои cделки", new object[] { 777, 12345, "SBER", "TQBR", "01.02.2024", "10:00:01", 500, 250, 4 });
            var trades = new List<MyTrade>();
            var traded = new ManualResetEventSlim();
            c.NewMyTrades += t => { trades.AddRange(t); traded.Set(); };
            var order = Wait<IEnumerable<Order>>(h => { c.NewOrders += h;
                Poke("Заявки", new object[] { 0, 12345, "C1", "SBER", "TQBR", 250, 10, 6, "S", "", "01.02.2024", "10:00:00", 0, "GTC", "L", "" }); }).Single();
            Assert.Equal(("12345", OrderTypes.Limit, OrderDirections.Sell, 6, DateTime.MaxValue), (order.Id, order.Type, order.Direction, order.Unfilled, order.ExpiryDate.Value));
            Assert.Equal(new DateTime(2024, 2, 1, 10, 0, 0), order.Time);
            Assert.True(traded.Wait(5000));
            var trade = trades.Single();
            Assert.Equal((order, "777", 4, 250m), (trade.Order, trade.Id, trade.Volume, trade.Price));
            Assert.Equal(new DateTime(2024, 2, 1, 10, 0, 1).AddTicks(5000), trade.Time);

            var changed = Wait<Order>(h => { c.OrderChanged += h;
                Poke("Заявки", new object[] { 0, 12345, "C1", "SBER", "TQBR", 250, 10, 0, "S", "", "01.02.2024", "10:00:00", 0, "", "L", "" }); });
            Assert.Same(order, changed);
            Assert.Equal(0, changed.Unfilled);

            var stop = Wait<IEnumerable<Order>>(h => { c.NewOrders += h;
                Poke("Стоп-заявки", new object[] { 0, 99, "C1", "SBER", "TQBR", 240, 239, 1, 1, "B", "SL", "", "01.02.2024", "11:00:00", "", "", "0" }); }).Single();
            Assert.Equal((OrderTypes.StopLimit, 240m, 239m, "99"), (stop.Type, stop.TriggerPrice, stop.Price, stop.Id));
            Assert.Equal(2, c.Orders.Count());
        }

        [Fact]
        public void TradesAndDepthOnlyForRegisteredSecurities()
        {
            DllConnected();
            var sec = Wait<IEnumerable<Security>>(h => { c.NewSecurities += h; Poke("Инструменты", Sec("SBER", "TQBR")); }).Single();
            var tradesSeen = 0;
            c.NewTrades += t => tradesSeen++;
            var trade = new object[] { 1, "SBER", "TQBR", "01.02.2024", "10:00:00", 0, "B", 250, 3 };
            Poke("Таблица обезлич. сделок", trade);
            Wait<IEnumerable<Security>>(h => { c.NewSecurities += h; Poke("Инструменты", Sec("GAZP", "TQBR")); }); // one worker: the trade is done

            Exception regError = null;
            c.RegisterSecurityResult += (s, e) => regError = e;
            c.RegisterSecurity(new Security { Code = "GAZP" });
            Assert.NotNull(regError);
            c.RegisterSecurity(sec);

            var t1 = Wait<IEnumerable<Trade>>(h => { c.NewTrades += h; Poke("Таблица обезлич. сделок", trade); }).Single();
            Assert.Equal(1, tradesSeen); // the trade before registering was dropped
            Assert.Equal((250m, 3, TradeDirection.Buy), (t1.Price, t1.Volume, t1.OrderDirection));

            var best = new List<MarketDepth>();
            var two = new CountdownEvent(2);
            c.BestBidAskUpdates += d => { best.Add(d); two.Signal(); };
            Poke("Инструменты", Sec("SBER", "TQBR"));
            Assert.True(two.Wait(5000));
            Assert.Equal((300, 400), (best[0].Volume, best[1].Volume)); // in lots of 10

            var depth = Wait<IEnumerable<MarketDepth>>(h => { c.MarketDepthsUpdate += h;
                Poke("[!ТаблицаСтаканов]SBER", new object[] { "bid", "price", "offer" }, new object[] { 5, 100, 0 }, new object[] { 0, 101, 3 }); }).ToList();
            Assert.Equal(2, depth.Count);
            Assert.Contains(depth, d => d.Type == MarketDataType.Bid && d.Price == 100 && d.Volume == 5);
            Assert.Contains(depth, d => d.Type == MarketDataType.Ask && d.Price == 101 && d.Volume == 3);
            // the ask at 101 goes away: it is sent with volume 0
            depth = Wait<IEnumerable<MarketDepth>>(h => { c.MarketDepthsUpdate += h;
                Poke("[!ТаблицаСтаканов]SBER", new object[] { "bid", "price", "offer" }, new object[] { 5, 100, 0 }); }).ToList();
            Assert.Equal((101m, 0), (depth.Single().Price, depth.Single().Volume));
        }

        [Fact]
        public void SecuritySearchGoesThroughDdeServer()
        {
            Exception err = null;
            c.SearchSecuritiesResult += (f, e, s) => err = e;
            c.SearchSecurities(new SecurityFilter());
            Assert.IsType<InvalidOperationException>(err); // no DDE server before connecting

            DllConnected();
            Poke("Инструменты", Sec("SBER", "TQBR"));
            Poke("Инструменты", Sec("GAZP", "TQBR"));
            var found = Wait<IEnumerable<Security>>(h => { c.SearchSecuritiesResult += (f, e, s) => h(s); c.SearchSecurities(new SecurityFilter { Code = "GAZP" }); });
            Assert.Equal("GAZP", found.Single().Code);
        }

        [Fact]
        public void OrdersFailWhileDllNotConnected()
        {
            string failure = null;
            c.OrdersRegisterFailed += (m, o) => failure = m;
            c.RegisterOrder(new Order { Security = new Security(), Portfolio = new Portfolio(), QuantityToFill = 1 });
            Assert.Equal("QUIK is not started", failure);
            failure = null;
            c.OrdersCancelFailed += (m, o) => failure = m;
            c.CancelOrder(new Order { Security = new Security(), Portfolio = new Portfolio(), Id = "5", State = OrderStates.Active });
            Assert.Equal("QUIK is not started", failure);
        }

        [Fact]
        public void OrdersAreSentThroughTrans2Quik()
        {
            DllConnected();
            var failed = new List<Order>();
            c.OrdersRegisterFailed += (m, o) => failed.Add(o);
            var ok = NewOrder(OrderTypes.Limit, "TQBR");
            var zero = NewOrder(OrderTypes.Limit, "TQBR");
            ok.ExtId = zero.ExtId = 0;
            ok.Id = zero.Id = "";
            zero.QuantityToFill = 0;
            c.RegisterOrder(ok);
            // the server refuses the zero quantity; replies come in order, so the first one was accepted
            var refused = Wait<string>(h => { c.OrdersRegisterFailed += (m, o) => h(m); c.RegisterOrder(zero); });
            Assert.Contains("QUANTITY", refused);
            Assert.Equal(new[] { zero }, failed);

            ok.Id = "999"; // an exchange id the server never gave
            ok.State = OrderStates.Active;
            var cancel = Wait<string>(h => { c.OrdersCancelFailed += (m, o) => h(m); c.CancelOrder(ok); });
            Assert.Contains("999 not found", cancel);
        }

        static Order NewOrder(OrderTypes type, string cls) => new Order
        {
            Type = type, Direction = OrderDirections.Buy, Price = 250, TriggerPrice = 100, QuantityToFill = 3, ExtId = 7, Id = "555",
            Security = new Security { Code = "SBER", Exchange = cls, TickSize = 1, MinPrice = 200, MaxPrice = 300 },
            Portfolio = new Portfolio { AccountID = "C1", DepoName = "D1" },
        };

        [Fact]
        public void TransactionStringsForEachOrderAction()
        {
            Assert.Equal("ACCOUNT=D1;CLIENT_CODE=C1;TRANS_ID=7;SECCODE=SBER;CLASSCODE=TQBR;OPERATION=B;PRICE=250;QUANTITY=3;ACTION=NEW_ORDER;TYPE=L;",
                OrderExtensions.BuildOrderMessage(NewOrder(OrderTypes.Limit, "TQBR"), "D0", 20));
            var stop = NewOrder(OrderTypes.Stop, "SPBFUT");
            stop.Comment = "a;b";
            stop.ExpiryDate = DateTime.MaxValue;
            // derivatives: the account is the client code; the stop price is spread by 20% and clamped to MaxPrice
            Assert.Equal("ACCOUNT=C1;CLIENT_CODE=C1#ab;TRANS_ID=7;SECCODE=SBER;CLASSCODE=SPBFUT;OPERATION=B;PRICE=120;QUANTITY=3;ACTION=NEW_STOP_ORDER;STOPPRICE=100;EXPIRY_DATE=GTC;",
                OrderExtensions.BuildOrderMessage(stop, "D0", 20).Replace("120.00", "120"));
            Assert.Equal("TRANS_ID=7;SECCODE=SBER;CLASSCODE=TQBR;ACTION=KILL_ORDER;ORDER_KEY=555;",
                OrderExtensions.BuildCancelOrderString(NewOrder(OrderTypes.Market, "TQBR")));
            Assert.Equal("TRANS_ID=7;SECCODE=SBER;CLASSCODE=TQBR;ACTION=KILL_STOP_ORDER;STOP_ORDER_KEY=555;",
                OrderExtensions.BuildCancelOrderString(NewOrder(OrderTypes.StopLimit, "TQBR")));
            Assert.Equal("TRANS_ID=7;SECCODE=SBER;CLASSCODE=SPBFUT;ACTION=MOVE_ORDERS;FIRST_ORDER_KEY=1;FIRST_ORDER_NUMBER=555;FIRST_ORDER_PRICE=250;FIRST_ORDER_QUANTITY=3;",
                OrderExtensions.BuildOrderTransaction(NewOrder(OrderTypes.Limit, "SPBFUT"), 555, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => OrderExtensions.BuildOrderMessage(NewOrder(OrderTypes.Unknown, "TQBR"), "D0", 20));
        }
    }
}
