/*
 * Small helper classes nested in TradingCore each hold a few assigned fields and expose one or two
 * methods used as predicates, key-to-group factories or event callbacks. The predicates test
 * orders, trades, positions, securities, instruments and portfolios against a stored reference,
 * some by value and some by reference identity. The factories ignore the tuple key they receive
 * and build an OrderGroup from the stored owner and order or position. ConnectionHandler reacts to
 * a connection event by updating state, notifying listeners and attaching the new connector to
 * each session instrument. Every field a method reads must be assigned before that method is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.ConnectionWindows;

namespace ChartWindows
{
    public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
    {
        private sealed partial class PositionFilter
        {
            /// <summary>
            /// Both tests must pass: the instrument is compared with ==, while the portfolio must
            /// be the very same object as the stored position's, so an equal but separate portfolio
            /// instance does not match.
            /// </summary>
            public bool MatchesPosition(Position e)
            {
                if (e.Security.Instrument != Position.Security.Instrument)
                    return false;
                return ReferenceEquals(e.Portfolio, Position.Portfolio);
            }
        }

        private sealed class PositionContext
        {
            public OrderContext Context;
            public Position ReferencePosition;
            public TradingCore Owner;

            /// <summary>
            /// The tuple key is not used; the group is built only from Owner and ReferencePosition,
            /// so any key passed in yields a group for that same position.
            /// </summary>
            public OrderGroup BuildSubscriptionKey(Tuple<string, string> e)
            {
                return new OrderGroup(Owner, ReferencePosition);
            }

            /// <summary>
            /// A trade matches only when its account ID equals the target portfolio's account ID
            /// and its security ID equals the reference position's security ID.
            /// </summary>
            public bool MatchesTrade(MyTrade e)
            {
                if (e.AccountID != Context.TargetPortfolio.AccountID)
                    return false;
                return e.SecurityId == ReferencePosition.SecurityId;
            }
        }

        private sealed class OrderInstrumentFilter
        {
            public SpreadCalculator Instrument;

            /// <summary>
            /// Only Active orders pass, so an order on the right instrument in any other state is
            /// rejected before the name is checked.
            /// </summary>
            public bool IsActiveOrderForInstrument(Order e)
            {
                if (e.State != OrderStates.Active)
                    return false;
                return e.Security.Instrument == Instrument.Name;
            }
        }

        private sealed class OrderRequestContext
        {
            public Order Order;

            /// <summary>
            /// The dictionary key is ignored; a pair matches when its group contains the stored
            /// order.
            /// </summary>
            public bool MatchesOrder(KeyValuePair<Tuple<string, string>, OrderGroup> e)
            {
                return e.Value.ContainsOrder(Order);
            }
        }

        private sealed class OrderMatchContext2
        {
            public Order Order;

            public bool MatchesOrder(KeyValuePair<Tuple<string, string>, OrderGroup> e)
            {
                return e.Value.ContainsOrder(Order);
            }
        }

        private sealed class AccountGroupKey
        {
            public string Code;

            public bool MatchesCode(Security e)
            {
                return e.Code == Code;
            }
        }

        private sealed class ModifyOrderContext
        {
            public TradingCore Owner;
            public Order Order;

            /// <summary>
            /// As with the other factories, the key argument is ignored and the group comes from
            /// the stored order's portfolio and security.
            /// </summary>
            public OrderGroup BuildOrderKey(Tuple<string, string> e)
            {
                return new OrderGroup(Owner, Order.Portfolio, Order.Security);
            }
        }

        private sealed class ActiveSecurityOrderFilter
        {
            public List<Security> Securities2;

            /// <summary>
            /// Inactive orders fail at once; otherwise List.Contains scans Securities2 linearly
            /// using Equals.
            /// </summary>
            public bool IsActiveSecurityOrder(Order e)
            {
                if (e.State != OrderStates.Active)
                    return false;
                return Securities2.Contains(e.Security);
            }
        }

        private sealed class TradeMatchContext
        {
            public MyTrade Trade;

            /// <summary>
            /// Portfolio and security are both compared by reference, so the group must hold the
            /// same objects as the trade.
            /// </summary>
            public bool MatchesPortfolioSecurity(KeyValuePair<Tuple<string, string>, OrderGroup> e)
            {
                if (!ReferenceEquals(e.Value.Portfolio, Trade.Portfolio))
                    return false;
                return ReferenceEquals(e.Value.Security, Trade.Security);
            }
        }

        private sealed class ConnectionHandler
        {
            public TradingCore Owner;
            public IConnectionParams ConnectionParams;

            /// <summary>
            /// Steps run in order: sound, log, state text, connector activation, state refresh,
            /// then notification of connectorAddedHandlers. An exception in any of the middle steps
            /// is logged at debug level and swallowed, so later steps in the try are skipped.
            /// </summary>
            public void OnConnected(object e)
            {
                SyveFen.other.SoundsSettings.ConnectorConnected();
                IDataFeedConnector connector = ConnectionParams.GetDataFeedConnector();
                LoggerHelper.LogInfo(Owner, ResourceStrings.LookupString(-1879453865), new object[] { connector });
                try
                {
                    ConnectionParams.ConnectionState = ResourceStrings.LookupString(-1879453885);
                    Owner.EnsureConnectorActive();
                    Owner.UpdateConnectionState();
                    OBVENO.Common.Extensions.SafeInvoke(Owner.connectorAddedHandlers, connector);
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(Owner, ex.Message, new object[0]);
                }
                // This loop sits outside the try, so every session instrument still gets the
                // connector even when the steps above failed.
                foreach (Instrument2 instrument in AppSession.Instruments)
                {
                    instrument.AttachConnector(connector);
                }
            }
        }

        private sealed class PositionKeyBuilder
        {
            public TradingCore Owner;
            public Order Order;

            public OrderGroup BuildPositionKey(Tuple<string, string> e)
            {
                return new OrderGroup(Owner, Order.Portfolio, Order.Security);
            }
        }

        private sealed class InstrumentSecurityFilter
        {
            public Security Security3;

            public bool MatchesName(Instrument2 e)
            {
                return e.Name == Security3.Code;
            }
        }

        private sealed class InstrumentStartContext
        {
            public Instrument2 Source;
            public TradingCore Target;

            /// <summary>
            /// The whole tick batch is passed on together with the instrument that produced it.
            /// </summary>
            public void ForwardTicks(List<Tick> e)
            {
                Target.ExecuteTriggeredOrders(e, Source);
            }
        }

        private sealed class InstrumentTickRelay
        {
            public NetPositionSecurity Source;
            public TradingCore Owner;

            public bool MatchesInstrument(NetPositionSecurity e)
            {
                return e.Instrument == Source.Instrument;
            }

            /// <summary>
            /// The tick list is ignored; any tick batch only re-runs the price-trigger check for
            /// the source's account.
            /// </summary>
            public void OnTicks(List<Tick> e)
            {
                Owner.CheckPriceTriggers(Source.Account);
            }

            /// <summary>
            /// Both integer arguments are ignored; this event triggers the same account check as
            /// OnTicks.
            /// </summary>
            public void OnTickPair(int e, int g)
            {
                Owner.CheckPriceTriggers(Source.Account);
            }
        }

        private sealed class PositionTracker
        {
            public string Symbol;

            public bool MatchesSymbolSet(KeyValuePair<Tuple<string, string>, OrderGroup> e)
            {
                // A group matches when its name set contains Symbol, a hashed lookup rather than a
                // list scan.
                HashSet<string> names = e.Value.GroupNames();
                return names.Contains(Symbol);
            }
        }

        private sealed class PortfolioAccountState
        {
            public PositionKeyBuilder KeySource;
            public PortfolioGroup Group;

            public bool MatchesAccount(Portfolio e)
            {
                return e.AccountID == Group.AccountId;
            }
        }

        private sealed class OrderEventContext
        {
            public GroupMatchScope Owner;
            public Order Order;

            /// <summary>
            /// True when either leg of the pair is the stored order by reference; MatchesFirstOrder
            /// below checks only the first leg.
            /// </summary>
            public bool MatchesPairOrder(Pair<Order, Order> e)
            {
                if (ReferenceEquals(e.First, Order))
                    return true;
                return ReferenceEquals(e.Second, Order);
            }

            public bool MatchesFirstOrder(Pair<Order, Order> e)
            {
                return ReferenceEquals(e.First, Order);
            }
        }

        private sealed class AccountGroupMatcher
        {
            public ModifyOrderContext Owner;
            public PortfolioGroup Group;

            public bool MatchesAccountGroup(Portfolio e)
            {
                return e.AccountID == Group.AccountId;
            }
        }

        private sealed partial class GroupMatchScope
        {
            public List<string> Symbols;
            public List<Order> Orders2;
            public TradingCore Owner;

            /// <summary>
            /// A fresh context is built per order; Any stops at the first matching symbol and
            /// returns false when Symbols is empty.
            /// </summary>
            public bool HasMatchingSymbol(Order e)
            {
                GroupMatchContext context = new GroupMatchContext();
                context.scope = this;
                context.order = e;
                return Symbols.Any(context.MatchesGroup);
            }

            /// <summary>
            /// The event argument is ignored; every order in Orders2 is visited but only those
            /// still Active are cancelled.
            /// </summary>
            public void CancelActiveOrders(object e)
            {
                foreach (Order order in Orders2)
                {
                    // State is read at the moment each order is reached, so an order that left
                    // Active earlier in the loop is skipped.
                    if (order.State != OrderStates.Active)
                        continue;
                    Owner.CancelOrder(order);
                }
            }
        }
    }
}
