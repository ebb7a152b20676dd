using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using NDde.Client;
using OBVENO.DataFeedsCore;
using OBVENO.QuikConnector;
using Xunit;

namespace Tests.Part010
{
    public class QuikConnectorTests : IDisposable
    {
        readonly QuikConnector c = new QuikConnector { MarketDataStreamEnabled = true };

        public void Dispose() => c.Disconnect();

        /// <summary>
        /// TRANS2QUIK's DllConnected as the connector's library wrapper hands it on: the library itself is
        /// loaded through kernel32 and needs Windows, so its state callback is raised here.
        /// </summary>
        void DllConnected()
        {
            var dll = typeof(QuikConnector).GetField("quikDll", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
            var onState = (Action<Trans2QuikState, Exception>)dll.GetType().GetField("connectionStateChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dll);
            onState(Trans2QuikState.Connected, null);
            Assert.True(c.IsConnected);
        }

        /// <summary>
        /// A table block in XlTable format; consecutive cells of one type share a record. The terminal writes
        /// text in the Windows code page, one byte a character, and a record's size says so; here the text is
        /// in the default encoding the handler reads it with (UTF-8 under Mono).
        /// </summary>
        static byte[] Xl(params object[][] rows)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((short)16); w.Write((short)4); w.Write((short)rows.Length); w.Write((short)rows[0].Length);
            foreach (var row in new[] { rows.SelectMany(x => x).ToArray() }) // the cells of all rows in turn, so a record runs on into the next row
                for (var i = 0; i < row.Length;)
                {
                    var isStr = row[i] is string;
                    var rec = new MemoryStream();
                    var size = 0;
                    for (; i < row.Length && (row[i] is string) == isStr; i++)
                        if (isStr) { var b = Encoding.Default.GetBytes((string)row[i]); rec.WriteByte((byte)b.Length); rec.Write(b, 0, b.Length); size += 1 + ((string)row[i]).Length; }
                        else { rec.Write(BitConverter.GetBytes(Convert.ToDouble(row[i])), 0, 8); size += 8; }
                    w.Write((short)(isStr ? 2 : 1)); w.Write((short)size); w.Write(rec.ToArray());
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
        }

        [Fact]
        public void RowsOfOneBlockSharingARecordEachGiveARow()
        {
            DllConnected();
            var portfolios = new List<Portfolio>();
            var both = new ManualResetEventSlim();
            c.NewPortfolios += p => { portfolios.AddRange(p); if (portfolios.Count == 2) both.Set(); };
            // the last text cell of the first row and the first of the second share one record
            Poke("Кл срочный рынок - Динамика по счету", new object[] { "C1", 1000, 10, 5, "L" }, new object[] { "C2", 2000, 20, 6, "L" });
            Assert.True(both.Wait(5000));
            Assert.Equal(new[] { ("C1", 1000m), ("C2", 2000m) }, portfolios.Select(p => (p.AccountID, p.Balance)));
        }

        [Fact]
        public void OrderRowsGiveTheOrderState()
        {
            DllConnected();
            Wait<IEnumerable<Security>>(h => { c.NewSecurities += h; Poke("Инструменты", Sec("SBER", "TQBR")); });
            var order = Wait<IEnumerable<Order>>(h => { c.NewOrders += h;
                Poke("Заявки", new object[] { 0, 12345, "C1", "SBER", "TQBR", 250, 10, 6, "S", "активна", "01.02.2024", "10:00:00", 0, "GTC", "L", "" }); }).Single();
            Assert.Equal(OrderStates.Active, order.State); // a resting order may be cancelled or moved

            var changed = Wait<Order>(h => { c.OrderChanged += h;
                Poke("Заявки", new object[] { 0, 12345, "C1", "SBER", "TQBR", 250, 10, 0, "S", "исполнена", "01.02.2024", "10:00:00", 0, "GTC", "L", "" }); });
            Assert.Equal(OrderStates.Done, changed.State);
        }

        [Fact]
        public void RegisteredOrderIsNewOnlyOnce()
        {
            DllConnected();
            Wait<IEnumerable<Security>>(h => { c.NewSecurities += h; Poke("Инструменты", Sec("SBER", "TQBR")); });
            // as RegisterOrder leaves it once sent (sending needs the Windows library)
            var sent = new Order { ExtId = 777, Id = "0" };
            ((HashSet<Order>)typeof(QuikConnector).GetField("pendingOrders", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c)).Add(sent);
            ((Dictionary<long, Order>)typeof(QuikConnector).GetField("ordersByTransId", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c)).Add(777, sent);
            var news = 0;
            c.NewOrders += o => news++;
            Wait<IEnumerable<Order>>(h => { c.NewOrders += h;
                Poke("Заявки", new object[] { 777, 12346, "C1", "SBER", "TQBR", 250, 10, 10, "S", "активна", "01.02.2024", "10:00:00", 0, "GTC", "L", "" }); });
            Wait<Order>(h => { c.OrderChanged += h;
                Poke("Заявки", new object[] { 777, 12346, "C1", "SBER", "TQBR", 250, 10, 4, "S", "активна", "01.02.2024", "10:00:00", 0, "GTC", "L", "" }); });
            Assert.Equal((1, 4), (news, sent.Unfilled));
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

        // ModifyOrder's one-transaction move on a derivatives class (sending it needs the Windows library)
        [Fact]
        public void MoveOrderTransactionCarriesTheModeAndTheNewPriceAndQuantity()
        {
            var build = typeof(QuikConnector).Assembly.GetType("OrderExtensions").GetMethod("BuildOrderTransaction");
            var moved = new Order { ExtId = 9, Security = new Security { Code = "RIH4", Exchange = "SPBFUT" }, Price = 100m, QuantityToFill = 3 };
            Assert.Equal("TRANS_ID=9;SECCODE=RIH4;CLASSCODE=SPBFUT;ACTION=MOVE_ORDERS;MODE=1;FIRST_ORDER_NUMBER=12345;FIRST_ORDER_NEW_PRICE=100;FIRST_ORDER_NEW_QUANTITY=3;",
                build.Invoke(null, new object[] { moved, 12345L, 1 }));

            // prices go out with a dot on a machine whose culture writes a decimal comma
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                moved.Price = 100.5m;
                Assert.Contains("FIRST_ORDER_NEW_PRICE=100.5;", (string)build.Invoke(null, new object[] { moved, 12345L, 1 }));
                var order = new Order { ExtId = 9, Security = moved.Security, Portfolio = new Portfolio { AccountID = "C1" }, Price = 100.5m, QuantityToFill = 3, Type = OrderTypes.Limit };
                Assert.Contains(";PRICE=100.5;", (string)build.DeclaringType.GetMethod("BuildOrderMessage").Invoke(null, new object[] { order, "", 0 }));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
