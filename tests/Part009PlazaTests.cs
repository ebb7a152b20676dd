using System.Collections.Generic;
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
    }
}
