/*
 * Routes data-feed events into the shared trading state. Market-depth batches and single updates
 * go to subscribers first and, when isLoggedIn is false, are applied to the per-security
 * Instrument2 books in SecurityStates. New securities are stored globally and per connector, and
 * are attached to waiting order groups. Fills pass through commission tracking and
 * conditional-order aggregation before being published, while order updates refresh filledOrders
 * and are passed to ProcessOrders. The depth, security and trade handlers catch and log their own
 * exceptions; the order handlers do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;

namespace ChartWindows
{
    public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
    {
        /// <summary>
        /// Subscribers get the batch before any book is touched. UpdateMarketDepth runs for every
        /// depth, even one whose security has no entry in SecurityStates; such depths only skip
        /// ApplyMarketDepth.
        /// </summary>
        private void HandleMarketDepths(IEnumerable<MarketDepth> e)
        {
            try
            {
                // Because delegates are immutable, reading the field into a local fixes the
                // subscriber list used for this invocation.
                Action<IEnumerable<MarketDepth>> safe = marketDepthsHandlers;
                IEnumerable<MarketDepth> p = e;
                safe.SafeInvoke(p);
                if (!isLoggedIn)
                {
                    using (IEnumerator<MarketDepth> enumerator = e.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            MarketDepth marketDepth = enumerator.Current;
                            UpdateMarketDepth(marketDepth);
                            if (!SecurityStates.ContainsKey(marketDepth.Security))
                            {
                                continue;
                            }
                            Instrument2 orderBook = SecurityStates[marketDepth.Security];
                            orderBook.ApplyMarketDepth(marketDepth);
                        }
                    }
                }
            }
            catch (Exception value)
            {
                LoggerHelper.LogDebug(this, value.Message);
            }
        }

        /// <summary>
        /// Unlike the batch handler, an unknown security is skipped entirely. A book whose
        /// IsDepthPaused returns true drops the update, but subscribers have already been notified.
        /// </summary>
        private void HandleMarketDepth(MarketDepth e)
        {
            try
            {
                Action<MarketDepth> safe = marketDepthHandlers;
                MarketDepth p = e;
                safe.SafeInvoke(p);
                if (!isLoggedIn)
                {
                    if (SecurityStates.ContainsKey(e.Security))
                    {
                        Instrument2 orderBook = SecurityStates[e.Security];
                        if (orderBook.IsDepthPaused())
                        {
                            return;
                        }
                        orderBook.ProcessMarketDepth(e);
                    }
                }
            }
            catch (Exception value)
            {
                LoggerHelper.LogDebug(this, value.Message);
            }
        }

        /// <summary>
        /// The batch is appended under a lock to the global securities list and then to the list
        /// kept for connector g.
        /// </summary>
        private void HandleSecurities(IEnumerable<Security> e, IDataFeedConnector g)
        {
            try
            {
                lock (securities)
                {
                    securities.AddRange(e);
                }
                lock (connectorSecurities2)
                {
                    // The selector is created once and reused as the factory SafeGetSync is given
                    // for g.
                    if (connectorSecuritiesSelector == null)
                    {
                        connectorSecuritiesSelector = GetSubscribedSecurities;
                    }
                    connectorSecurities2.SafeGetSync(g, connectorSecuritiesSelector).AddRange(e);
                }
                foreach (Security security in e)
                {
                    foreach (var keyValuePair in orderGroups)
                    {
                        // The double negative amounts to equality: a group matches when it is not
                        // yet processing and its key's Item2 equals the new SecurityId. Setting
                        // processing to true below keeps later batches from re-resolving the same
                        // group.
                        if (!keyValuePair.Value.IsProcessing() && !(keyValuePair.Key.Item2 != security.SecurityId))
                        {
                            // The position gets the security found by code within the group's own
                            // portfolio, which may be a different object from the incoming one.
                            Security security2 = FindSecurityByCode(keyValuePair.Value.Portfolio, security.Code);
                            keyValuePair.Value.SetProcessing(true);
                            keyValuePair.Value.CurrentPosition().Security = security2;
                        }
                    }
                }
                newSecuritiesHandlers.SafeInvoke(e);
            }
            catch (Exception value)
            {
                LoggerHelper.LogDebug(this, value.Message);
            }
        }

        private void HandleMyTrades(IEnumerable<MyTrade> e, IDataFeedConnector g)
        {
            try
            {
                // Computed once per batch and sent with every trade from this connector.
                bool flag = g is RithmicConnector.RithmicConnector || g is RithmicPlusConnector.RithmicPlusConnector;
                foreach (MyTrade fil in e)
                {
                    HandleTrade(fil);
                    lock (activeOrders3)
                    {
                        if (activeOrders3.Contains(fil.Order))
                        {
                            // Only fills of orders currently in activeOrders3 are reported to the data server.
                            AppSession.GetSoundPlayer().SendTrade(fil, flag);
                        }
                    }
                }
                // This second pass runs under the account-state lock. list collects the trades to
                // publish and list2 the conditional orders to close.
                lock (accountStates.SyncRoot)
                {
                    List<MyTrade> list = new List<MyTrade>();
                    List<Order> list2 = new List<Order>();
                    foreach (MyTrade myTrade in e)
                    {
                        CommissionTracker commissionTracker = GetOrCreateAccountState(myTrade.Portfolio);
                        if (commissionTracker != null)
                        {
                            // The tick size serves as the volume multiplier and is 0 when the
                            // security cannot be resolved.
                            decimal volumeMultiplier = GetTickSize(myTrade.Security);
                            // Only trades for which the tracker returns Added are published. Any
                            // other result keeps the trade out of myTrades.
                            if (commissionTracker.RegisterTrade(myTrade, volumeMultiplier) == CommissionTracker.OperationResult.Added)
                            {
                                list.Add(myTrade);
                            }
                        }
                    }
                    lock (conditionalOrders2)
                    {
                        List<OrderTradeAggregator> list3 = new List<OrderTradeAggregator>();
                        foreach (OrderTradeAggregator aggregator in conditionalOrders2)
                        {
                            // Every aggregator sees the whole batch. A non-null result means its
                            // target order is complete: the aggregate trade is published and the
                            // order is closed at that trade's price with its trigger price
                            // cleared.
                            MyTrade myTrade2 = aggregator.BuildAggregateTrade(e.ToList<MyTrade>());
                            if (myTrade2 != null)
                            {
                                list.Add(myTrade2);
                                list3.Add(aggregator);
                                Order order = aggregator.targetOrder;
                                order.State = OrderStates.Done;
                                order.TriggerPrice = 0m;
                                order.Price = myTrade2.Price;
                                order.Unfilled = 0;
                                list2.Add(order);
                                LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879454186), new object[]
                                {
                                    order.Id
                                });
                            }
                        }
                        // Removal happens after the loop because changing conditionalOrders2
                        // during its foreach would throw.
                        foreach (OrderTradeAggregator item in list3)
                        {
                            conditionalOrders2.Remove(item);
                        }
                    }
                    // Subscribers receive only the trades added in this batch, not the full
                    // myTrades list.
                    if (list.Count > 0)
                    {
                        lock (myTrades)
                        {
                            myTrades.AddRange(list);
                        }
                        myTradesUpdated.SafeInvoke(list);
                    }
                    if (list2.Count > 0)
                    {
                        ProcessOrders(list2);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, string.Empty, ex);
            }
        }

        /// <summary>
        /// Resolves the value through SecurityStates first, then by name match over
        /// AppSession.Instruments, then by the instrument's Class in OwnedDialogTwo.TickSizes. Any
        /// failed step returns 0.
        /// </summary>
        private decimal GetTickSize(Security e)
        {
            InstrumentSecurityFilter filter = new InstrumentSecurityFilter();
            filter.Security3 = e;
            if (filter.Security3 == null || filter.Security3.Code == null)
            {
                return 0m;
            }
            Instrument2 item = SecurityStates.TryGetValue(filter.Security3);
            if (item == null)
            {
                item = AppSession.Instruments.FirstOrDefault(new Func<Instrument2, bool>(filter.MatchesName));
            }
            if (item == null)
            {
                return 0m;
            }
            if (OwnedDialogTwo.TickSizes.ContainsKey(item.Class))
            {
                return OwnedDialogTwo.TickSizes[item.Class];
            }
            return 0m;
        }

        private void HandleOrders(IEnumerable<Order> e)
        {
            // A batch that is already an array is used as is. Otherwise it is enumerated once
            // here, and the same array feeds the loop, the subscribers and ProcessOrders.
            Order[] array = e as Order[] ?? e.ToArray<Order>();
            for (int i = 0; i < array.Length; i++)
            {
                OrderMatchContext context = new OrderMatchContext();
                context.Order = array[i];
                if (context.Order.State == OrderStates.Done)
                {
                    ProcessOrder(context.Order);
                }
                lock (filledOrders)
                {
                    // Matching uses ExtId when it is nonzero and Id otherwise. For example, an
                    // order with ExtId 0 and Id 5 replaces the stored entry with Id 5, so
                    // filledOrders holds the newest instance.
                    Order order = (context.Order.ExtId != 0L) ? filledOrders.FirstOrDefault(context.MatchesExtId) : filledOrders.FirstOrDefault(context.MatchesId);
                    if (order != null)
                    {
                        filledOrders.Remove(order);
                        filledOrders.Add(context.Order);
                    }
                    else
                    {
                        filledOrders.Add(context.Order);
                    }
                }
            }
            // Subscribers are notified only after every order in the batch has been recorded in
            // filledOrders.
            newOrdersHandlers.SafeInvoke(array);
            ProcessOrders(array);
        }

        /// <summary>
        /// Single-order path: a Done order gets ProcessOrder, then it goes to ProcessOrders in a
        /// one-element array, without touching filledOrders or newOrdersHandlers.
        /// </summary>
        private void HandleOrder(Order e)
        {
            if (e.State == OrderStates.Done)
            {
                ProcessOrder(e);
            }
            Order[] array = new Order[1];
            array[0] = e;
            ProcessOrders(array);
        }
    }
}
