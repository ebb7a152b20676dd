/*
 * Keeps the order side of a trading core: it registers and modifies orders, moves prices, closes
 * positions, fires locally held conditional orders and stores market depth. When a modified
 * order's portfolio has accounts, the order is split into one clone per account, scaled by each
 * group's Ratio, and the clones are modified together with the group order. Non-market orders wait
 * in conditionalOrders until CheckPriceTriggers sees the price cross, and buffered orders wait in
 * orderBuffer until ExecuteTriggeredOrders sees a tick cross. Both paths resubmit the order as a
 * market order. conditionalOrders, orderBuffer, ocoOrders, modificationPairs, activeOrders and
 * rejectedOrders are each guarded by a lock on the collection itself. Depth is kept per security,
 * then per price, then per ECN.
 */
namespace ChartWindows
{
    using OBVENO.Common;
    using OBVENO.Common.Collections;
    using OBVENO.Common.Logging;
    using OBVENO.DataFeedsCore;
    using OBVENO.Strategies;
    using OBVENO.Types;
    using SyveFen.other;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
    {
        /// <summary>
        /// Passes each order to RegisterOrder in enumeration order; an exception from one order
        /// propagates and the remaining orders are not registered.
        /// </summary>
        public void RegisterOrders(IEnumerable<Order> orders)
        {
            foreach (var order in orders)
            {
                this.RegisterOrder(order);
            }
        }

        /// <summary>
        /// With accounts on the new order's portfolio, builds one clone per account, finds each
        /// account's portfolio and modifies the related per-account orders. It then reissues the
        /// group order with fresh ids. If any account has no portfolio, the old order is canceled
        /// locally instead. Without accounts, the edit goes straight to ApplyOrderModification.
        /// </summary>
        public void ModifyOrder(Order order, Order newOrder)
        {
            var context = new ModifyOrderContext();

            context.Order = newOrder;
            context.Owner = this;
            // The test reads the new order's portfolio, while the loop and the count check below
            // use the old order's portfolio accounts.
            if (context.Order.Portfolio.Accounts.Count > 0)
            {
                var accountOrders = new List<Order>();

                foreach (var account in order.Portfolio.Accounts)
                {
                    Func<Portfolio, bool> matcher = null;
                    var groupMatcher = new AccountGroupMatcher();
                    groupMatcher.Owner = context;
                    groupMatcher.Group = account;

                    // matcher starts as null on every pass, so the group matcher's method is
                    // always the predicate; the first portfolio it accepts is used.
                    var portfolio = this.portfolios.FirstOrDefault(matcher ?? (matcher = groupMatcher.MatchesAccountGroup));
                    if (portfolio != null)
                    {
                        var accountOrder = context.Order.Clone();
                        accountOrder.Portfolio = portfolio;
                        accountOrder.Security = ResolveSecurity(portfolio, context.Order.Security);
                        // The per-account quantity is the group quantity times the account group's
                        // Ratio; for example, 10 with a Ratio of 0.5 gives 5.
                        accountOrder.QuantityToFill = context.Order.QuantityToFill * groupMatcher.Group.Ratio;
                        accountOrders.Add(accountOrder);
                    }
                    else
                    {
                        // The unmatched group is logged with the old order's AccountID, and no
                        // clone is added for it, which makes the count check below fail.
                        LoggerHelper.LogWarn(this, ResourceStrings.LookupString(-1879454083), new object[]
                        {
                            groupMatcher.Group,
                            order.Portfolio.AccountID
                        });
                    }
                }

                // All or nothing: a single unresolved account means no per-account order is
                // touched and the old order is removed as canceled.
                if (accountOrders.Count == order.Portfolio.Accounts.Count)
                {
                    var groups = this.orderGroups;
                    var key = new Tuple<string, string>(context.Order.AccountID, context.Order.SecurityId);

                    Func<Tuple<string, string>, OrderGroup> groupFactory = null;
                    // Groups are keyed by the new order's AccountID and SecurityId;
                    // context.BuildOrderKey is passed to SafeGet as the factory for a missing key.
                    OrderGroup group = groups.SafeGet(key, groupFactory ?? (groupFactory = context.BuildOrderKey));
                    group.RegisterOrders2(context.Order, accountOrders);
                    // Related orders are indexed by portfolio; ToDictionary throws if two related
                    // orders share one portfolio.
                    var relatedOrders = group.GetRelatedOrders(order).ToDictionary(orderPortfolioSelector ?? (orderPortfolioSelector = GetOrderPortfolio));
                    foreach (var accountOrder in accountOrders)
                    {
                        var existing = relatedOrders.TryGetValue(accountOrder.Portfolio);
                        // Only per-account orders still Active are modified; a missing or inactive
                        // match is skipped while the others go ahead.
                        if (existing != null && (existing.State == OrderStates.Active))
                        {
                            this.ApplyOrderModification(existing, accountOrder);
                        }
                    }

                    // The group order gets new long and string ids, the full quantity as unfilled
                    // and the Active state before HandleOrders sees it.
                    context.Order.ExtId = this.idGenerator.GetLong();
                    context.Order.Id = this.idGenerator.GetString();
                    context.Order.Unfilled = context.Order.QuantityToFill;
                    context.Order.State = OrderStates.Active;

                    var newOrders = new List<Order>();
                    newOrders.Add(context.Order);
                    this.HandleOrders(newOrders);
                    return;
                }

                this.RemoveCanceledOrder(ResourceStrings.LookupString(-1879454144), order);
                return;
            }

            this.ApplyOrderModification(order, context.Order);
        }

        /// <summary>
        /// Tries three routes in order. A held conditional order takes the new Price and
        /// TriggerPrice and is reprocessed. A buffered order takes them and raises an update.
        /// Otherwise the edit is sent to the portfolio's connector after OCO tracking and pair
        /// recording. FindConnector runs first, even when a local route wins.
        /// </summary>
        private void ApplyOrderModification(Order order, Order newOrder)
        {
            var connector = this.FindConnector(order.Portfolio);

            lock (this.conditionalOrders)
            {
                if (this.conditionalOrders.Contains(order))
                {
                    order.Price = newOrder.Price;
                    order.TriggerPrice = newOrder.TriggerPrice;
                    var orders = new List<Order>();
                    orders.Add(order);
                    this.ProcessOrders(orders);
                    return;
                }
            }

            lock (this.orderBuffer)
            {
                if (this.orderBuffer.Contains(order))
                {
                    order.Price = newOrder.Price;
                    order.TriggerPrice = newOrder.TriggerPrice;
                    this.RaiseOrderUpdated(order);
                    return;
                }
            }

            lock (this.ocoOrders)
            {
                // Only a new order with a non-empty OCOGroup is added to ocoOrders.
                if (!String.IsNullOrEmpty(newOrder.OCOGroup))
                {
                    this.ocoOrders.Add(newOrder);
                }
            }

            lock (this.modificationPairs)
            {
                // Only an edit sent to the connector pairs old and new; a local edit keeps its order.
                this.modificationPairs.Add(new Pair<Order, Order>(order, newOrder));
            }

            connector.ModifyOrder(order, newOrder);
        }

        /// <summary>
        /// Notifies orderChangedHandlers with the order through SafeInvoke.
        /// </summary>
        private void RaiseOrderUpdated(Order order)
        {
            this.orderChangedHandlers.SafeInvoke(order);
        }

        /// <summary>
        /// Builds the modified order from a clone, so the caller's order keeps its price until
        /// ModifyOrder applies the edit. Any exception is caught and dropped without logging, so
        /// the caller gets no sign that the change failed.
        /// </summary>
        public void ChangeOrderPrice(Order order, Decimal price)
        {
            try
            {
                var clone = order.Clone();
                var newOrder = clone;
                // The clone starts with an empty Id; only the account-group path of ModifyOrder
                // assigns a fresh one.
                newOrder.Id = String.Empty;

                var updated = this.ApplyPriceToOrder(newOrder, price);
                var connector = this;

                var original = order;
                var modified = updated;

                connector.ModifyOrder(original, modified);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Changes and returns the same instance. A stop-limit order keeps its limit-to-trigger
        /// distance: Price 101 and TriggerPrice 100 moved to 105 give an offset of 1, a trigger of
        /// 105 and a price of 106. A stop order moves only its trigger, and any other type moves
        /// only Price.
        /// </summary>
        public Order ApplyPriceToOrder(Order order, Decimal price)
        {
            if (order.Type == OrderTypes.StopLimit)
            {
                var offset = order.Price - order.TriggerPrice;
                order.TriggerPrice = price;
                order.Price = order.TriggerPrice + offset;
            }
            else if (order.Type == OrderTypes.Stop)
            {
                order.TriggerPrice = price;
            }
            else
            {
                order.Price = price;
            }

            return order;
        }

        /// <summary>
        /// Builds a market order in the opposite direction of the position, for its absolute volume
        /// cast to Int32, expiring today. A volume of 5 gives Sell 5 and a volume of -3 gives Buy
        /// 3. A volume of 0 would give Buy 0, which ForwardPositionOrder avoids.
        /// </summary>
        public Order CreateClosingOrder(Position position)
        {
            var expiry = DateTime.Today;
            var quantity = (Int32)Math.Abs(position.Volume);
            return new Order
            {
                Direction = ((position.Volume > 0) ? OrderDirections.Sell : OrderDirections.Buy),
                Security = position.Security,
                Type = OrderTypes.Market,
                Price = (Decimal)0,
                QuantityToFill = quantity,
                Portfolio = position.Portfolio,
                TriggerPrice = (Decimal)0,
                ExpiryDate = expiry
            };
        }

        /// <summary>
        /// A flat position does nothing. Otherwise the closing order goes to the strategy bound to
        /// the security and portfolio through CallOpenOrder, or to RegisterOrder when no strategy
        /// is bound. Any failure is logged as a warning.
        /// </summary>
        public void ForwardPositionOrder(Position position)
        {
            try
            {
                if (position.Volume == 0)
                {
                    return;
                }

                var order = this.CreateClosingOrder(position);
                var strategy = AppSession.GetFeedClient().GetBoundStrategy(position.Security, position.Portfolio);
                if (strategy != null)
                {
                    strategy.CallOpenOrder(order);
                    return;
                }

                this.RegisterOrder(order);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogWarn(this, "{0}", new object[]
                {
                    ex
                });
            }
        }

        /// <summary>
        /// Fires buffered orders against ticks. The tick price times PriceMultiplier is compared
        /// with each candidate's trigger: a buy fires at or above it and a sell at or below it. For
        /// example, a print of 50.25 with a multiplier of 2 gives 100.5, which fires a buy with a
        /// trigger of 100.
        /// </summary>
        private void ExecuteTriggeredOrders(IEnumerable<Tick> ticks, Instrument2 instrument)
        {
            var filter = new ActiveSecurityOrderFilter();
            filter.Securities2 = instrument.GetSecurities().Values.ToList();
            List<Order> candidates;

            lock (this.orderBuffer)
            {
                Func<Order, bool> predicate = null;
                var buffer = this.orderBuffer;
                if (predicate == null)
                {
                    predicate = filter.IsActiveSecurityOrder;
                }

                // The candidates are copied inside the lock, so the tick scan below runs without
                // holding orderBuffer.
                candidates = buffer.Where(predicate).ToList();
            }

            if (candidates.Count == 0)
            {
                return;
            }

            var triggered = new List<Order>();
            foreach (var tick in ticks)
            {
                foreach (var candidate in candidates)
                {
                    // Skipping orders that already fired keeps each order in triggered once, even
                    // when several ticks cross it.
                    if (triggered.Contains(candidate))
                    {
                        continue;
                    }

                    if (candidate.Direction == OrderDirections.Buy && (decimal)(tick.Print.Price * instrument.PriceMultiplier) >= candidate.TriggerPrice)
                    {
                        triggered.Add(candidate);
                    }

                    if (candidate.Direction == OrderDirections.Sell && (decimal)(tick.Print.Price * instrument.PriceMultiplier) <= candidate.TriggerPrice)
                    {
                        triggered.Add(candidate);
                    }
                }
            }

            // Under the buffer lock, each fired order leaves the buffer and is reported as Done
            // through its own HandleOrders call.
            lock (this.orderBuffer)
            {
                foreach (var order in triggered)
                {
                    this.orderBuffer.Remove(order);
                    order.State = OrderStates.Done;
                    var doneOrders = new List<Order>();
                    doneOrders.Add(order);
                    this.HandleOrders(doneOrders);
                }
            }

            // The same instance that was just marked Done becomes a Market order with an empty Id
            // and is registered again as a new order.
            foreach (var order in triggered)
            {
                var marketOrder = order;
                marketOrder.Type = OrderTypes.Market;
                marketOrder.Id = String.Empty;
                this.RegisterOrder(marketOrder);
            }
        }

        /// <summary>
        /// Gives an order without an Id a generated one. Market orders are split into leg orders,
        /// one per entry of the security's account data; all other types go to AddStopOrder. A
        /// market order's Security must be a NetPositionSecurity, or the cast below throws.
        /// </summary>
        private void SubmitOrder(Order order)
        {
            if (String.IsNullOrEmpty(order.Id))
            {
                order.Id = this.idGenerator.GetString();
            }

            if (order.Type == OrderTypes.Market)
            {
                order.Unfilled = order.QuantityToFill;
                order.State = OrderStates.Active;
                // newOrdersHandlers is invoked directly, and only when Orders does not already
                // hold the order.
                if (!this.Orders.Contains(order))
                {
                    var newOrders = new List<Order>();
                    newOrders.Add(order);
                    this.newOrdersHandlers(newOrders);
                }

                var legOrders = new List<Order>();
                var security = (NetPositionSecurity)order.Security;
                var calculator = security.Account;
                var collection = calculator.GetData();
                // The aggregator pairs the parent order with the trade provider and is added to
                // conditionalOrders2 before any leg exists; each leg is then registered with it.
                var aggregator = new OrderTradeAggregator();
                aggregator.targetOrder = order;
                aggregator.tradeProvider = calculator;
                var tracker = aggregator;
                lock (this.conditionalOrders2)
                {
                    this.conditionalOrders2.Add(tracker);
                }

                foreach (var entry in collection.Entries)
                {
                    var legSecurity = this.FindSecurityForPortfolio(entry.Symbol, order.Portfolio);
                    var legOrder = order.Clone();
                    legOrder.Id = String.Empty;
                    legOrder.Security = legSecurity;
                    // A leg's quantity is the parent quantity times the entry quantity. A buy
                    // parent keeps the entry's direction and a sell parent reverses it, so selling
                    // 2 with an entry of Buy 3 gives a leg of Sell 6.
                    legOrder.QuantityToFill = legOrder.QuantityToFill * entry.Quantity;
                    if (order.Direction == OrderDirections.Buy)
                    {
                        legOrder.Direction = entry.Direction;
                    }
                    else
                    {
                        legOrder.Direction = entry.Direction == OrderDirections.Buy ? OrderDirections.Sell : OrderDirections.Buy;
                    }

                    legOrders.Add(legOrder);
                    tracker.RegisterOrder(legOrder);
                }

                {
                    // Legs are sent only after all of them are built, and every leg goes to the
                    // connector of the parent's portfolio.
                    var connector = this.FindConnector(order.Portfolio);
                    foreach (var legOrder in legOrders)
                    {
                        connector.RegisterOrder(legOrder);
                    }
                }
            }
            else
            {
                this.AddStopOrder(order);
            }
        }

        /// <summary>
        /// Turns a stop-limit order into a plain Stop before storing it; CheckPriceTriggers handles
        /// only Limit and Stop types. The order is then reported, marked Active with its full
        /// quantity unfilled, and announced, all while conditionalOrders is locked.
        /// </summary>
        private void AddStopOrder(Order order)
        {
            lock (this.conditionalOrders)
            {
                if (order.Type == OrderTypes.StopLimit)
                {
                    order.Type = OrderTypes.Stop;
                }

                this.conditionalOrders.Add(order);
                var orders = new List<Order>();
                orders.Add(order);
                this.HandleOrders(orders);
                order.Unfilled = order.QuantityToFill;
                order.State = OrderStates.Active;
                this.RaiseOrderUpdated(order);
            }
        }

        /// <summary>
        /// Scans the active conditional orders for this calculator, with each price scaled by
        /// TickSize and a zero price never firing. A buy limit fires when the long price is at or
        /// below Price; a buy stop fires when the short price is at or above TriggerPrice. A sell
        /// limit fires when the short price is at or above Price; a sell stop fires when the long
        /// price is at or below TriggerPrice. For example, a long price of 400 with TickSize 0.25
        /// gives 100, which fires a buy limit at 100.
        /// </summary>
        private void CheckPriceTriggers(SpreadCalculator calculator)
        {
            var filter = new OrderInstrumentFilter();

            filter.Instrument = calculator;
            var triggered = new List<Order>();
            lock (this.conditionalOrders)
            {
                Func<Order, bool> predicate = null;
                var orders = (List<Order>) this.conditionalOrders;
                if (predicate == null)
                {
                    predicate = filter.IsActiveOrderForInstrument;
                }

                foreach (var order in orders.Where(predicate))
                {
                    // Each firing branch sets Type to Market, so the later branches no longer
                    // match and an order is submitted at most once per scan.
                    if (order.Type == OrderTypes.Limit && order.Direction == OrderDirections.Buy && filter.Instrument.LastLongPrice != 0 && filter.Instrument.LastLongPrice * filter.Instrument.TickSize <= (Double) order.Price)
                    {
                        triggered.Add(order);
                        order.Type = OrderTypes.Market;
                        this.SubmitOrder(order);
                        this.RaiseOrderUpdated(order);
                    }

                    if (order.Type == OrderTypes.Stop && order.Direction == OrderDirections.Buy && filter.Instrument.LastShortPrice != 0 && filter.Instrument.LastShortPrice * filter.Instrument.TickSize >= (Double) order.TriggerPrice)
                    {
                        triggered.Add(order);
                        order.Type = OrderTypes.Market;
                        this.SubmitOrder(order);
                        this.RaiseOrderUpdated(order);
                    }

                    if (order.Type == OrderTypes.Limit && order.Direction == OrderDirections.Sell && filter.Instrument.LastShortPrice != 0 && filter.Instrument.LastShortPrice * filter.Instrument.TickSize >= (Double) order.Price)
                    {
                        triggered.Add(order);
                        order.Type = OrderTypes.Market;
                        this.SubmitOrder(order);
                        this.RaiseOrderUpdated(order);
                    }

                    if (order.Type == OrderTypes.Stop && order.Direction == OrderDirections.Sell && filter.Instrument.LastLongPrice != 0 && filter.Instrument.LastLongPrice * filter.Instrument.TickSize <= (Double) order.TriggerPrice)
                    {
                        triggered.Add(order);
                        order.Type = OrderTypes.Market;
                        this.SubmitOrder(order);
                        this.RaiseOrderUpdated(order);
                    }
                }

                // Fired orders are removed only after the scan, because removing them while Where
                // enumerates the list would throw.
                foreach (var order in triggered)
                {
                    this.conditionalOrders.Remove(order);
                }
            }
        }

        /// <summary>
        /// Removes the order from activeOrders if present, then notifies the cancel handlers and
        /// calls ProcessOrderAction with false.
        /// </summary>
        private void RemoveCanceledOrder(String message, Order order)
        {
            lock (this.activeOrders)
            {
                if (this.activeOrders.Contains(order))
                {
                    this.activeOrders.Remove(order);
                }
            }

            this.orderCanceledHandler.SafeInvoke(message, order);
            this.ProcessOrderAction(order, message, false);
        }

        /// <summary>
        /// Removes the order from rejectedOrders and flushes pending orders under one lock. It then
        /// plays the rejection sound, notifies the handlers and calls ProcessOrderAction with true.
        /// </summary>
        private void RemoveRejectedOrder(String message, Order order)
        {
            lock (this.rejectedOrders)
            {
                this.rejectedOrders.Remove(order);
                this.FlushPendingOrders();
            }

            SoundsSettings.OrderRejected();
            this.orderRejectedHandler.SafeInvoke(message, order);
            this.ProcessOrderAction(order, message, true);
        }

        /// <summary>
        /// Stores depth by security, then price, then ECN; a null ECN becomes an empty string so it
        /// can serve as a key. A later update for the same security, price and ECN replaces the
        /// earlier one.
        /// </summary>
        private void UpdateMarketDepth(MarketDepth depth)
        {
            if (depth.ECN == null)
            {
                depth.ECN = String.Empty;
            }

            if (!this.marketDepthLevels.ContainsKey(depth.Security))
            {
                this.marketDepthLevels.Add(depth.Security, new SyncDictionary<decimal, SyncDictionary<string, MarketDepth>>());
            }

            var levels = this.marketDepthLevels[depth.Security];
            if (!levels.ContainsKey(depth.Price))
            {
                levels.Add(depth.Price, new SyncDictionary<string, MarketDepth>());
            }

            var level = levels[depth.Price];
            if (!level.ContainsKey(depth.ECN))
            {
                level.Add(depth.ECN, depth);
                return;
            }

            level[depth.ECN] = depth;
        }

        /// <summary>
        /// Flattens every price level's entries into one new list; an unknown security gives an
        /// empty list.
        /// </summary>
        public List<MarketDepth> GetMarketDepths(Security security)
        {
            var result = new List<MarketDepth>();
            if (!this.marketDepthLevels.ContainsKey(security))
            {
                return result;
            }

            var levels = this.marketDepthLevels[security];
            foreach (var level in levels.Values)
            {
                result.AddRange(level.Values);
            }

            return result;
        }
    }
}
