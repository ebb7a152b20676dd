using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.Part009
{
    public class PlazaTests
    {
        private static Order NewOrder(OrderTypes type, decimal price, int qty) => new Order
        {
            Type = type, Price = price, QuantityToFill = qty, Direction = OrderDirections.Buy, ExtId = 7,
            Security = new Security { Instrument = "RIZ5", MaxPrice = 120, MinPrice = 80 },
            Portfolio = new Portfolio { AccountID = "ABC123" }
        };

        [Fact]
        public void ConnectorRejectsOrdersItCannotSend()
        {
            var connector = new OBVENO.PlazaConnector.PlazaConnector { UseTransactions = false };
            var failed = new List<string>();
            connector.OrdersRegisterFailed += (text, o) => failed.Add(text);
            var stop = NewOrder(OrderTypes.Stop, 100, 1);
            stop.ExtId = 0;
            connector.RegisterOrder(stop);
            var limit = NewOrder(OrderTypes.Limit, 100, 0);
            limit.ExtId = 0;
            limit.Unfilled = 3;
            connector.RegisterOrder(limit);
            Assert.Equal(new[] { "Order type Stop is not supported", "Transactions are disabled" }, failed);
            Assert.Equal(3, limit.QuantityToFill);
            Assert.Equal(0L, limit.ExtId);
            connector.Disconnect(); // not connected: only logged
        }

        [Fact]
        public void LevelResentWithTheSameVolumeOutlivesAPruneOfOlderLevels()
        {
            var type = typeof(OBVENO.PlazaConnector.PlazaConnector).Assembly.GetType("MarketDepthAggregator");
            var book = System.Activator.CreateInstance(type, true);
            void Call(string name, params object[] args) => type.GetMethod(name).Invoke(book, args);
            var sent = new List<MarketDepth>();
            var security = new Security { Code = "SBER" };
            Call("SubscribeDepth", new System.Action<IEnumerable<MarketDepth>>(d => sent.AddRange(d)));
            Call("ResetSecurity", security);
            Call("UpdateDepth", security, 0L, 0L, 1L, System.DateTime.Now, 100m, 5, MarketDataType.Bid);
            Call("FlushChanges");
            Call("UpdateDepth", security, 0L, 0L, 3L, System.DateTime.Now, 100m, 5, MarketDataType.Bid);
            Call("PruneOlderThan", 2L);
            Call("FlushChanges");
            Assert.Equal(new[] { 5 }, sent.Select(d => d.Volume));
        }
    }
}
