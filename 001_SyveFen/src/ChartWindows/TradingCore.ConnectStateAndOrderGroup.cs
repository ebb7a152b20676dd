/*
 * Connects data-feed connectors to the trading core and groups orders into aggregates.
 * ConnectState ties one connector to the core: it relays that connector's trade, portfolio,
 * position and security batches tagged with the connector, and turns disconnects and errors into
 * state updates and handler calls. OrderGroup holds a derived position for one portfolio and
 * security. It registers batches of orders that share an OrderFillMatcher and runs trades through
 * a queue to get volume and average price. It scales PnL from related positions and gives
 * processed trades fresh ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyveFen.ConnectionWindows;
using SyveFen.other;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Statistics;

namespace ChartWindows
{
    public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
    {
        #region Nested Types

        private sealed partial class GroupMatchScope
        {
            /// <summary>
            /// Pairs an order with a scope so that MatchesGroup can serve as a predicate over OCO
            /// group names.
            /// </summary>
            internal sealed class GroupMatchContext
            {
                public GroupMatchScope scope;
                public Order order;

                /// <summary>
                /// Uses ordinal string equality, so a null name matches an order whose OCOGroup is
                /// also null.
                /// </summary>
                public bool MatchesGroup(string e)
                {
                    return order.OCOGroup == e;
                }
            }
        }

        private sealed class InstrumentLookup
        {
            public Security security;

            /// <summary>
            /// Returns true when the pair's Security is not the same object as security; references
            /// are compared, so an equal but distinct instance also returns true.
            /// </summary>
            public bool MatchesSecurity(KeyValuePair<IDataFeedConnector, Security> e)
            {
                return !ReferenceEquals(e.Value, security);
            }
        }

        /// <summary>
        /// Holds one connector with its owner core and connection parameters; its methods relay
        /// that connector's events to the core.
        /// </summary>
        private sealed class ConnectState
        {
            public IDataFeedConnector connector;
            public TradingCore owner;
            public IConnectionParams connectionParams;

            public void Reconnect()
            {
                owner.StartConnection(connectionParams);
            }

            /// <summary>
            /// Runs in order: sound, status text, the core's active-connector check, a state
            /// refresh, then the removed-connector handlers. Any exception stops the remaining
            /// steps and is only logged at debug level.
            /// </summary>
            public void OnDisconnected()
            {
                try
                {
                    SoundsSettings.ConnectorDisconnected();
                    connectionParams.ConnectionState = ResourceStrings.LookupString(-1879457724);
                    owner.EnsureConnectorActive();
                    owner.UpdateConnectionState();
                    owner.connectorRemovedHandlers.SafeInvoke(connector);
                }
                catch (Exception e)
                {
                    LoggerHelper.LogDebug(owner, e.Message);
                }
            }

            /// <summary>
            /// Each Forward method passes the batch to the core with this state's connector
            /// attached, so the core knows which feed sent it.
            /// </summary>
            public void ForwardMyTrades(IEnumerable<MyTrade> e)
            {
                owner.HandleMyTrades(e, connector);
            }

            public void ForwardPortfoliosLoaded(IEnumerable<Portfolio> e)
            {
                owner.AddPortfolios(e, connector);
            }

            public void ForwardPortfoliosChanged(IEnumerable<Portfolio> e)
            {
                owner.RaisePortfoliosChanged(e, connector);
            }

            public void ForwardPositionsLoaded(IEnumerable<Position> e)
            {
                owner.AddPositions(e, connector);
            }

            public void ForwardPositionsChanged(IEnumerable<Position> e)
            {
                owner.UpdatePositions(e, connector);
            }

            public void ForwardSecurities(IEnumerable<Security> e)
            {
                owner.HandleSecurities(e, connector);
            }

            /// <summary>
            /// Logs the error against the connector and sends a message carrying both connector and
            /// exception to the error handlers. A failure while doing so is logged at debug level
            /// against the core.
            /// </summary>
            public void OnError(Exception e)
            {
                try
                {
                    LoggerHelper.LogError(connector, e.ToString());
                    var message = string.Format(ResourceStrings.LookupString(-1879453804), connector, e);
                    owner.connectorErrorHandlers.SafeInvoke(connector, message);
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(owner, ex.Message);
                }
            }
        }

        private sealed partial class OrderGroup
        {
            #region OrderFillMatcher

            internal sealed partial class OrderFillMatcher
            {
                /// <summary>
                /// The aggregate order, set at construction; TryAccept overwrites its State and
                /// Unfilled.
                /// </summary>
                private Order order;
                private MyTrade trade;

                private readonly Dictionary<Order, List<MyTrade>> tradesByOrder = new Dictionary<Order, List<MyTrade>>();
                /// <summary>
                /// Member orders added through AddOrder; TryAccept checks all of them.
                /// </summary>
                private readonly List<Order> orders = new List<Order>();

                public OrderFillMatcher(Order e)
                {
                    if (e == null)
                        throw new ArgumentNullException(ResourceStrings.LookupString(-1879453901));

                    SetOrder(e);
                }

                public Order GetOrder() => order;

                private void SetOrder(Order e)
                {
                    order = e;
                }

                public MyTrade GetTrade() => trade;

                private void SetTrade(MyTrade e)
                {
                    trade = e;
                }

                public void AddOrder(Order e)
                {
                    orders.Add(e);
                }

                /// <summary>
                /// Reports whether the aggregate has reached a final state after member e changed.
                /// Once the aggregate is Failed the result is false. A failed member fails the
                /// aggregate and returns true. If any member passes IsNotFilled the result is
                /// false; otherwise the aggregate becomes Done.
                /// </summary>
                public bool TryAccept(Order e)
                {
                    if (GetOrder().State == OrderStates.Failed)
                        return false;

                    if (e.State == OrderStates.Failed)
                    {
                        GetOrder().State = OrderStates.Failed;
                        return true;
                    }

                    if (orders.Any(IsNotFilled))
                        return false;

                    // The aggregate takes only e's Unfilled, not a sum across the members.
                    GetOrder().Unfilled = e.Unfilled;
                    GetOrder().State = OrderStates.Done;
                    return true;
                }
            }
            #endregion

            public bool IsProcessing() => isProcessing;

            public void SetProcessing(bool e)
            {
                isProcessing = e;
            }


            private readonly TradingCore owner;

            public Portfolio Portfolio { get; private set; }
            public Security Security { get; private set; }

            /// <summary>
            /// Accumulates the group's trades; after each processed trade its Volume and
            /// AveragePrice become the current position's values.
            /// </summary>
            private readonly MyTradeQueue tradeQueue = new MyTradeQueue();

            public Position CurrentPosition() => position;
            private void SetPosition(Position e)
            {
                position = e;
            }
            private Position position;


            public HashSet<string> GroupNames() => groupNames;


            private void SetGroupNames(HashSet<string> e)
            {
                groupNames = e;
            }


            private HashSet<string> groupNames;


            /// <summary>
            /// Множество родственных позиций
            /// </summary>
            public HashSet<Position> Positions2() => positions;


            private void SetPositions(HashSet<Position> e)
            {
                positions = e;
            }


            private HashSet<Position> positions;


            private bool isProcessing;

            /// <summary>
            /// Maps each member order to the matcher shared by its registration batch, so any
            /// member leads to the same aggregate.
            /// </summary>
            private readonly Dictionary<Order, OrderFillMatcher> orderTrades = new Dictionary<Order, OrderFillMatcher>();


            /// <summary>
            /// position must not be null; Portfolio and Security are copied from it once.
            /// </summary>
            public OrderGroup(TradingCore parent, Position position)
            {
                owner = parent;


                SetPosition(position);


                Portfolio = position.Portfolio;
                Security = position.Security;

                SetGroupNames(new HashSet<string>());
                SetPositions(new HashSet<Position>());
            }

            /// <summary>A group for an order not yet tied to a position: a flat one is made for it.</summary>
            public OrderGroup(TradingCore parent, Portfolio portfolio, Security security)
                : this(parent, new Position { Portfolio = portfolio, Security = security })
            {
            }



            /// <summary>
            /// Builds one matcher for order and shares it with every order in allOrders. order
            /// itself is keyed only if it appears in allOrders, and an empty allOrders registers
            /// nothing. Dictionary.Add throws ArgumentException if a member is already registered
            /// in this group.
            /// </summary>
            public void RegisterOrders2(Order order, IEnumerable<Order> allOrders)
            {
                var ox = new OrderFillMatcher(order);

                foreach (var o in allOrders)
                {
                    // The group name is the plain concatenation of account id and security id.
                    GroupNames().Add(o.AccountID + o.SecurityId);

                    ox.AddOrder(o);

                    orderTrades.Add(o, ox);
                }
            }

            /// <summary>
            /// Only feeds the queue. Unlike ProcessTrade, it saves nothing, leaves the position and
            /// PnL unchanged and assigns no ids.
            /// </summary>
            public void ProcessTrades(IEnumerable<MyTrade> allTrades)
            {
                foreach (var o in allTrades)
                {
                    tradeQueue.Process(o);
                }
            }

            /// <summary>
            /// Saves the EnterTrade of each trade the queue returns to the session cache. It then
            /// refreshes the position from the queue and recomputes PnL.
            /// </summary>
            public void ProcessTrade(MyTrade allTrade)
            {
                foreach (var o in tradeQueue.Process(allTrade))
                {
                    AppSession.GetDataCache().Save(o.EnterTrade, false);
                }


                // The queue's Volume is cast to int for the position.
                CurrentPosition().Volume = (int) tradeQueue.Volume;
                CurrentPosition().AveragePrice = tradeQueue.AveragePrice;

                RecalculatePnL();

                // Ids are assigned only after the queue has processed the trade, replacing the
                // trade's Id and its order's ExtId and Id.
                allTrade.Id = owner.idGenerator.GetString();
                allTrade.Order.ExtId = owner.idGenerator.GetLong();
                allTrade.Order.Id = owner.idGenerator.GetString();
            }

            public bool ContainsOrder(Order e) => orderTrades.ContainsKey(e);

            public IEnumerable<Order> GetRelatedOrders(Order e)
            {
                var query = new OrderQuery();
                query.TargetOrder = e;
                // ToArray takes a snapshot, so orders registered later do not appear in the
                // result.
                return orderTrades.Where(query.MatchesOrder).Select(OrderKey).ToArray();
            }


            /// <summary>
            /// Returns the aggregate order for member e only when the shared matcher reports a
            /// final state. Unregistered orders and groups not yet final give null.
            /// </summary>
            public Order FindOrder(Order e)
            {
                var val = orderTrades.TryGetValue(e);
                if (val == null)
                    return null;

                if (!val.TryAccept(e))
                    return null;

                return val.GetOrder();
            }

            /// <summary>
            /// Finds the matcher through the trade's order and returns null if the order is
            /// unregistered or TryAggregateTrade returns false. Otherwise it runs the matcher's
            /// combined trade through the queue and refreshes the position and PnL as ProcessTrade
            /// does. The combined trade gets a new Id before it is returned.
            /// </summary>
            public MyTrade FindTrade(MyTrade e)
            {
                var order = orderTrades.TryGetValue(e.Order);
                if (order == null)
                    return null;

                if (!order.TryAggregateTrade(e))
                    return null;

                var historyTrade = tradeQueue.Process(order.GetTrade());
                foreach (var ht in historyTrade)
                {
                    AppSession.GetDataCache().Save(ht.EnterTrade, false);
                }


                CurrentPosition().Volume = (int)tradeQueue.Volume;
                CurrentPosition().AveragePrice = tradeQueue.AveragePrice;

                RecalculatePnL();

                order.GetTrade().Id = owner.idGenerator.GetString();
                return order.GetTrade();
            }

            /// <summary>
            /// Every call reruns the full PnL calculation, even when the HashSet ignores a
            /// duplicate position.
            /// </summary>
            public void AddPosition(Position e)
            {
                Positions2().Add(e);
                RecalculatePnL();
            }

            /// <summary>
            /// Scales each related position's PnL to this group's volume and sums the results.
            /// Example: current volume 10, account Ratio 2, and a related RealizedPnL of 50 on
            /// Volume 20 give 10 * 2 * 50 / 20 = 50. Positions with no matching account or zero
            /// volume add nothing, so an empty set yields zero for both values.
            /// </summary>
            private void RecalculatePnL()
            {
                var rPnL = 0.0m;
                var uPnL = 0.0m;

                foreach (var p in Positions2())
                {
                    var filter = new PortfolioGroupFilter();
                    filter.TargetPosition = p;
                    var a = Portfolio.Accounts.FirstOrDefault(filter.MatchesAccount);
                    if (a != null)
                    {
                        // The Volume check prevents a decimal division by zero.
                        rPnL += p.Volume != 0 ? CurrentPosition().Volume * a.Ratio * p.RealizedPnL / p.Volume : 0;
                        uPnL += p.Volume != 0 ? CurrentPosition().Volume * a.Ratio * p.UnrealizedPnL / p.Volume : 0;
                    }
                }

                CurrentPosition().RealizedPnL = rPnL;
                CurrentPosition().UnrealizedPnL = uPnL;
            }

            private static Order OrderKey(KeyValuePair<Order, OrderFillMatcher> e)
            {
                return e.Key;
            }
        }


        #endregion
    }
}
