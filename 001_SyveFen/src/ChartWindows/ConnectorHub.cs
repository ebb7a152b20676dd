/*
 * Manages the trading core's data-feed connections and routes orders through them. AddConnection
 * stores a connection's parameters and connector in lists shared under locks, wires the
 * connector's events into handlers here, then replays what the connector already holds. Connect
 * serializes connection attempts and blocks in ConnectAndWait until the connector reports back or
 * a minute passes. Orders flow from RegisterOrder through RouteOrder to a connector found by
 * portfolio. Orders that the connector can't handle itself stay in local collections (ocoOrders,
 * orderBuffer, conditionalOrders), and cancels of those are resolved locally in
 * CancelOrderInternal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SyveFen.ConnectionWindows;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using OrderTypes = OBVENO.DataFeedsCore.OrderTypes;
using RIC = RithmicConnector.RithmicConnector;

namespace ChartWindows
{
    public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
    {
        #region IDataFeedConnector Members

        #region Other

        /// <summary>
        /// Connected is wired to state.Reconnect and the parameters' Connect gets
        /// OnConnectionChanged, so a per-connection ConnectState carries connection events back to
        /// this core.
        /// </summary>
        public void AddConnection(IConnectionParams parameters)
        {
            var state = new ConnectState();
            state.connectionParams = parameters;
            state.owner = this;
            state.connector = state.connectionParams.GetDataFeedConnector();

            // Each list is locked on its own instance, so RemoveConnection and DisconnectAll can
            // use them from other threads.
            lock (connectionParams)
                connectionParams.Add(state.connectionParams);
            lock (connectors)
                connectors.Add(state.connector);

            state.connector.Connected += state.Reconnect;
            state.connector.Disconnected += state.OnDisconnected;
            state.connectionParams.Connect(OnConnectionChanged);

            state.connector.OrdersRegisterFailed += RemoveRejectedOrder;
            state.connector.OrdersCancelFailed += RemoveCanceledOrder;

            state.connector.NewMyTrades += state.ForwardMyTrades;
            state.connector.NewOrders += HandleOrders;
            state.connector.OrderChanged += HandleOrder;
            state.connector.NewPortfolios += state.ForwardPortfoliosLoaded;
            state.connector.PortfoliosChanged += state.ForwardPortfoliosChanged;
            state.connector.NewPositions += state.ForwardPositionsLoaded;
            state.connector.PositionsChanged += state.ForwardPositionsChanged;
            state.connector.NewSecurities += state.ForwardSecurities;

            // Trade handlers always receive the whole batch first. Per-security state is updated
            // only while isLoggedIn is false, and only for securities already in SecurityStates.
            state.connector.NewTrades += ts =>
            {
                try
                {
                    tradesHandlers.SafeInvoke(ts);

                    if (isLoggedIn)
                        return;

                    foreach (var t in ts)
                    {
                        if (!SecurityStates.ContainsKey(t.Security))
                            continue;

                        var id = SecurityStates[t.Security];

                        // When IsRussianMarket() holds, each matching trade becomes a Tick with its
                        // price divided by the tick size. For example, a price of 4500.25 with a
                        // tick size of 0.25 gives 18001.
                        if (id.IsRussianMarket())
                        {
                            var lastTick = new Tick(t.Time, Convert.ToInt32((double)t.Price / id.TickSize), t.Volume)
                            {
                                OI = t.OpenInterest,
                                Direction = t.OrderDirection
                            };

                            // A tick older than LastTickTime is dropped.
                            if (lastTick.Time >= id.LastTickTime)
                            {
                                id.ApplyTicks(new List<Tick>
                                {
                                    lastTick
                                });
                            }

                            continue;
                        }

                        id.ApplyTrade(t);
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.Message);
                }
            };

            state.connector.BestBidAskUpdates += HandleMarketDepth;
            state.connector.MarketDepthsUpdate += HandleMarketDepths;

            state.connector.RegisterSecurityResult += (security, g) => securityErrorHandlers.SafeInvoke(security, g);
            state.connector.NewNews += add => newsHandlers.SafeInvoke(add);

            state.connector.Error += state.OnError;

            // The connector's existing portfolios, securities, trades, orders and positions are
            // replayed after the events are wired. Items that were already there before
            // subscribing still get processed.
            AddPortfolios(state.connector.Portfolios, state.connector);
            HandleSecurities(state.connector.Securities, state.connector);
            HandleMyTrades(state.connector.MyTrades, state.connector);
            HandleOrders(state.connector.Orders);
            AddPositions(state.connector.Positions, state.connector);
        }

        /// <summary>
        /// The connector is looked up again from the parameters to remove it and disconnect it. Any
        /// failure, including one from Disconnect, is only logged at debug level.
        /// </summary>
        public void RemoveConnection(IConnectionParams parameters)
        {
            try
            {
                lock (connectionParams)
                    connectionParams.Remove(parameters);
                lock (connectors)
                    connectors.Remove(parameters.GetDataFeedConnector());

                parameters.GetDataFeedConnector().Disconnect();
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        public void Connect(IConnectionParams parameters)
        {
            // Only one Connect(parameters) runs at a time; a second caller throws at once
            // instead of blocking while the first waits up to a minute for its connection.
            if (!Monitor.TryEnter(syncRoot))
                throw new Exception(ResourceStrings.LookupString(-1879453988));
            try
            {
                var connector = parameters.GetDataFeedConnector();
                if (!connector.IsConnected)
                    ConnectAndWait(connector);
            }
            catch (Exception)
            {
                // The monitor is released on the failure path before rethrowing and on the normal
                // path after the try, so each way out exits exactly once.
                Monitor.Exit(syncRoot);
                throw;
            }

            Monitor.Exit(syncRoot);

        }

        /// <summary>
        /// Either returns true or throws; it never returns false. The three handlers feed the
        /// waiter, and ReadySignal is what the wait below blocks on.
        /// </summary>
        private bool ConnectAndWait(IDataFeedConnector connector)
        {
            var waiter = new ConnectWaiter();
            waiter.Connector = connector;
            waiter.ReadySignal = new AutoResetEvent(false);
            waiter.ErrorMessage = string.Empty;

            var connectedEventHandler = new Action(waiter.Signal);
            var disconnectedEventHandler = new Action(waiter.Complete);
            var errorEventHandler = new Action<Exception>(waiter.Fail);

            connector.Connected += connectedEventHandler;
            connector.Error += errorEventHandler;
            connector.Disconnected += disconnectedEventHandler;

            connector.Connect();

            // On a one-minute timeout a message is appended to ErrorMessage, which may already
            // hold text from an Error event.
            if (!waiter.ReadySignal.WaitOne(TimeSpan.FromMinutes(1)))
                waiter.ErrorMessage += ResourceStrings.LookupString(-1879454032);

            // The handlers are removed before checking the outcome so repeated attempts don't pile
            // up handlers on the same connector.
            connector.Connected -= connectedEventHandler;
            connector.Error -= errorEventHandler;
            connector.Disconnected -= disconnectedEventHandler;

            // IsConnected is the only test of success; a signal without a live connection still
            // counts as failure.
            if (connector.IsConnected)
                return true;

            // The teardown runs on the thread pool so the caller gets the exception without
            // waiting for the disconnect.
            ThreadPool.QueueUserWorkItem(waiter.DisconnectQuietly);
            throw new Exception(waiter.ErrorMessage);
        }

        /// <summary>
        /// Unlike RemoveConnection, a failure here is logged as an error and the connection stays
        /// in the lists.
        /// </summary>
        public void Disconnect(IConnectionParams parameters)
        {
            try
            {
                parameters.GetDataFeedConnector().Disconnect();
            }
            catch (Exception e)
            {
                LoggerHelper.LogError(this, e.Message);
            }
        }

        public void DisconnectAll()
        {
            try
            {
                List<IDataFeedConnector> ids;

                // The list is copied under the lock, so Disconnect calls run without holding it
                // and cannot deadlock against AddConnection or RemoveConnection. Any failure stops the loop
                // without being reported.
                lock (connectors)
                    ids = connectors.GetRange(0, connectors.Count);

                foreach (var id in ids)
                {
                    if (id.IsConnected)
                        id.Disconnect();

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A portfolio with accounts is a group: the cancel goes to every active order that the
        /// (AccountID, SecurityId) group relates to the given one. A plain portfolio cancels the
        /// order itself.
        /// </summary>
        public void CancelOrder(Order order)
        {
            var state = new CancelState();
            state.Order = order;
            state.Owner = this;

            if (order.Portfolio.Accounts.Count > 0)
            {
                // SafeGet creates the group through state.CreateTrackedOrder when the key is new,
                // so cancelling never needs an earlier registration.
                var list = orderGroups.SafeGet(new Tuple<string, string>(order.AccountID, order.SecurityId), state.CreateTrackedOrder);
                var orders = list.GetRelatedOrders(order);
                foreach (var o in orders)
                {
                    if (o.State != OrderStates.Active)
                        continue;

                    CancelOrderInternal(o);
                }
            }
            else
            {
                CancelOrderInternal(order);
            }
        }

        private void CancelOrderInternal(Order order)
        {
            try
            {
                if (order.State != OrderStates.Active)
                    return;

                // An order held in conditionalOrders was never sent, so it is closed locally as
                // Done and dropped from the set without contacting a connector.
                lock (conditionalOrders)
                {
                    if (conditionalOrders.Contains(order))
                    {
                        order.State = OrderStates.Done;
                        ProcessOrders(new[] { order });

                        conditionalOrders.Remove(order);
                        return;
                    }
                }

                // Buffered orders are local stop emulations; they are marked Done and processed
                // here, and nothing is sent to a connector.
                lock (orderBuffer)
                {
                    if (orderBuffer.Contains(order))
                    {
                        order.State = OrderStates.Done;
                        ProcessOrders(new List<Order> { order });
                        return;
                    }
                }

                var con = FindConnector(order.Portfolio);
                if (con == null || !con.IsConnected)
                {
                    LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879454047), con);
                    return;
                }
                // activeOrders holds orders with a cancel already requested, so a second cancel
                // for the same order returns without calling the connector again.
                lock (activeOrders)
                {
                    if (activeOrders.Contains(order))
                        return;
                    activeOrders.Add(order);
                }

                con.CancelOrder(order);
            }
            catch (Exception ex)
            {
                // A cancel the connector throws on is reported as a failed cancel, which also
                // frees the order in activeOrders for a later cancel.
                RemoveCanceledOrder(ex.Message, order);
            }
        }

        /// <summary>
        /// For a group portfolio, one clone is built per account, with the account's portfolio, a
        /// resolved security and the quantity scaled by the ratio. For example, QuantityToFill 2
        /// with Ratio 3 gives a clone for 6.
        /// </summary>
        public void RegisterOrder(Order order)
        {
            var keyBuilder = new PositionKeyBuilder();
            keyBuilder.Order = order;
            keyBuilder.Owner = this;

            if (order.Portfolio.Accounts.Count > 0)
            {
                var orders = new List<Order>();
                foreach (var acc in order.Portfolio.Accounts)
                {
                    var accountState = new PortfolioAccountState();
                    accountState.KeySource = keyBuilder;
                    accountState.Group = acc;

                    // MatchesAccount picks the first known portfolio for this account; if none
                    // matches, the account is skipped with a warning.
                    var pf = portfolios.FirstOrDefault(new Func<Portfolio, bool>(accountState.MatchesAccount));
                    if (pf != null)
                    {
                        var o = order.Clone();

                        o.Portfolio = pf;
                        o.Security = ResolveSecurity(pf, order.Security);
                        o.QuantityToFill = order.QuantityToFill * acc.Ratio;
                        orders.Add(o);
                    }
                    else
                    {
                        LoggerHelper.LogWarn(this, ResourceStrings.LookupString(-1879454083), acc, order.Portfolio.AccountID);
                    }
                }

                // The group goes ahead only when every account produced a clone; otherwise the
                // parent order is rejected and nothing is routed.
                if (orders.Count == order.Portfolio.Accounts.Count)
                {
                    var list = orderGroups.SafeGet(new Tuple<string, string>(order.AccountID, order.SecurityId), keyBuilder.BuildPositionKey);
                    list.RegisterOrders2(order, orders);

                    foreach (var o in orders)
                    {
                        RouteOrder(o);
                    }

                    // The parent itself is never sent to a connector. It gets local ids, stays
                    // Active with its full quantity unfilled, and is handled like any incoming
                    // order.
                    order.ExtId = idGenerator.GetLong();
                    order.Id = idGenerator.GetString();
                    order.Unfilled = order.QuantityToFill;
                    order.State = OrderStates.Active;

                    HandleOrders(new List<Order> { order });
                }
                else
                {
                    RemoveRejectedOrder(ResourceStrings.LookupString(-1879454144), order);
                }
            }
            else
            {
                RouteOrder(order);
            }

        }

        /// <summary>
        /// With no favorite symbols set, every portfolio is allowed; otherwise the portfolio's
        /// AccountID must be among them.
        /// </summary>
        public bool IsPortfolioAllowed(Portfolio portfolio)
        {
            var accountId = portfolio.AccountID;
            if (!CollectionChecks.HasItems(AppSession.favoriteSymbols))
                return true;
            return AppSession.favoriteSymbols.Contains(accountId);
        }

        private void RouteOrder(Order order)
        {
            {
                // Every routed order is added to rejectedOrders before sending. FlushPendingOrders
                // runs inside the same lock, which is allowed because Monitor locks are
                // re-entrant.
                lock (rejectedOrders)
                {
                    rejectedOrders.Add(order);
                    FlushPendingOrders();
                }
            }

            var connectos = FindConnector(order.Portfolio);

            // An order whose account no connection has announced can't be sent and is rejected.
            if (connectos == null)
            {
                RemoveRejectedOrder(ResourceStrings.LookupString(-1879454144), order);
                return;
            }

            // Orders on a NetPositionSecurity go to SubmitOrder instead of a connector. Their OCO
            // group is tracked locally whatever the connector supports.
            if (order.Security is NetPositionSecurity)
            {
                if (!string.IsNullOrEmpty(order.OCOGroup))
                    lock (ocoOrders)
                        ocoOrders.Add(order);

                SubmitOrder(order);
                return;
            }

            // OCO linkage is kept locally only when the connector can't enforce it on the server.
            if (!connectos.IsSupportedServerOCO && !string.IsNullOrEmpty(order.OCOGroup))
            {
                lock (ocoOrders)
                    ocoOrders.Add(order);
            }

            // When the connector lacks stop orders, both Stop and StopLimit are kept locally as
            // plain Stop orders with a local id. They wait in orderBuffer and are not sent to the
            // connector.
            if (order.Type == OrderTypes.Stop || order.Type == OrderTypes.StopLimit)
            {
                if (!connectos.IsSupportedStopOrders)
                {
                    order.Type = OrderTypes.Stop;
                    order.Id = idGenerator.GetString();
                    order.State = OrderStates.Active;
                    order.Unfilled = order.QuantityToFill;
                    lock (orderBuffer)
                        orderBuffer.Add(order);

                    HandleOrders(new[] { order });
                    return;
                }
            }

            // Orders for a RIC connector are also added to activeOrders3 before registration.
            if (connectos is RIC)
            {
                lock (activeOrders3)
                    activeOrders3.Add(order);
            }

            connectos.RegisterOrder(order);
        }

        /// <summary>
        /// The connected flag becomes true only when every order in rejectedOrders passes
        /// IsOrderActive, and an empty list gives true. The delegate is created once and cached in
        /// isOrderActive.
        /// </summary>
        private void FlushPendingOrders()
        {
            lock (rejectedOrders)
            {
                if (isOrderActive == null)
                    isOrderActive = IsOrderActive;

                SetIsConnected(rejectedOrders.All(isOrderActive));
            }
        }
        #endregion
        #endregion
    }
}
