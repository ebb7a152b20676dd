/*
 * Collects fills for each registered order and, once every registered order is fully filled,
 * builds one trade for targetOrder. That trade's price is the signed, multiplier-weighted sum of
 * each leg's average fill price. Legs come from tradeProvider and are matched to orders by
 * security. Orders must be registered before their trades arrive, because trades for unknown
 * orders are dropped. Both methods lock the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore;

public sealed class OrderTradeAggregator
{
    public Order targetOrder;

    private readonly Dictionary<Order, TradeAverager> orderAverages = new Dictionary<Order, TradeAverager>();

    public SpreadCalculator tradeProvider;

    public void RegisterOrder(Order omsEvolution)
    {
        decimal quantityToFill = omsEvolution.QuantityToFill;
        lock (orderAverages)
        {
            // Registering the same order twice keeps its existing averager and fills.
            if (!orderAverages.ContainsKey(omsEvolution))
            {
                orderAverages.Add(omsEvolution, new TradeAverager());
            }
        }
    }

    public MyTrade BuildAggregateTrade(List<MyTrade> doneTrades)
    {
        lock (orderAverages)
        {
            foreach (MyTrade doneTrade in doneTrades)
            {
                // Trades for orders that were never registered are ignored.
                if (orderAverages.ContainsKey(doneTrade.Order))
                {
                    orderAverages[doneTrade.Order].AddTrade(doneTrade);
                }
            }
            // Fills build up across calls, so this returns null until every order's total volume
            // equals its QuantityToFill exactly.
            foreach (KeyValuePair<Order, TradeAverager> item in orderAverages)
            {
                if (item.Key.QuantityToFill != item.Value.TotalVolume)
                {
                    return null;
                }
            }
            OrderCollection orders = tradeProvider.GetData();
            decimal num = new decimal(0);
            foreach (OrderSummary fd in orders.Entries)
            {
                // A leg matches an order when the order's security maps to the leg's symbol;
                // orders with a null security code never match.
                KeyValuePair<Order, TradeAverager> match = orderAverages.FirstOrDefault(delegate(KeyValuePair<Order, TradeAverager> n)
                {
                    var code = n.Key.Security.Code;
                    if (code != null)
                    {
                        ChartWindows.Instrument2 instrument = AppSession.GetFeedClient().FindSecurityBinding(n.Key.Security);
                        return instrument == fd.Symbol;
                    }

                    return false;
                });
                if (match.Value == null)
                {
                    continue;
                }
                // For example, quantity 2, multiplier 10 and Sell give -20; with an average price
                // of 50 this adds -1000.
                int num2 = fd.Quantity * Convert.ToInt32(fd.Multiplier) * ((fd.Direction == OrderDirections.Buy) ? 1 : (-1));
                num += (decimal)num2 * match.Value.AveragePrice;
            }
            MyTrade myTrade = new MyTrade();
            myTrade.Id = targetOrder.Id;
            myTrade.Order = targetOrder;
            myTrade.OrderDirection = targetOrder.Direction;
            myTrade.Portfolio = targetOrder.Portfolio;
            myTrade.Price = num;
            myTrade.Security = targetOrder.Security;
            // Takes its time from the last trade in this call's list.
            myTrade.Time = doneTrades[doneTrades.Count - 1].Time;
            myTrade.Volume = targetOrder.QuantityToFill;
            MyTrade result = myTrade;
            return result;
        }
    }
}
