/*
 * Extension methods that map core data-feed objects (news, securities, orders, own trades,
 * portfolios, positions, trades and market depth) onto QuickFix FIX 4.4 messages. Each call builds
 * one fresh message and passes it once to the session's Send, so nothing is shared between calls.
 * No method here sets sender, target or sending time; SimpleFixSession.SetSendBuffer stamps those
 * fields on each message it takes from its queue.
 */
using System.Collections.Generic;
using OBVENO.Common;
using OBVENO.DataFeedsCore;
using QuickFix;
using QuickFix.Fields;
using QuickFix.FIX44;
using MarketDepth = OBVENO.DataFeedsCore.MarketDepth;

namespace OBVENO.FixServer
{
    public static class SimpleFixSessionHelper
    {
        /// <summary>
        /// Sends a bare Logon; no body fields are set here.
        /// </summary>
        public static void SendLogon(this SimpleFixSession session)
        {
            var logon = new Logon();
            session.Send(logon);
        }

        /// <summary>
        /// Unlike the session's own SendLogout, this goes through Send, and it sets Text
        /// unconditionally, whatever the error string is.
        /// </summary>
        public static void SendLogout(this SimpleFixSession session, string error)
        {
            var logout = new Logout
            {
                Text = new QuickFix.Fields.Text(error)
            };

            session.Send(logout);
        }

        /// <summary>
        /// Time, title and urgency are always set; the source goes in URLLink and the body becomes
        /// a single LinesOfText group, each only when non-blank.
        /// </summary>
        public static void SendMessage(this SimpleFixSession session, OBVENO.DataFeedsCore.News news)
        {
            var message = new QuickFix.FIX44.News
            {
                OrigTime = new OrigTime(news.Time),
                Headline = new Headline(news.Title),
                Urgency = news.ToUrgency()
            };

            if (!string.IsNullOrWhiteSpace(news.Source))
                message.URLLink = new URLLink(news.Source);

            if (!string.IsNullOrWhiteSpace(news.Text))
                message.AddGroup(new QuickFix.FIX44.News.LinesOfTextGroup
                    {
                        Text = new Text(news.Text)
                    });

            session.Send(message);
        }

        /// <summary>
        /// The reason code is fixed at INSUFFICIENT_PERMISSIONS whatever the error says; the
        /// caller's explanation travels only in Text.
        /// </summary>
        public static void SendMarketDataRequestReject(this SimpleFixSession session, string requestId, string error)
        {
            var reject = new MarketDataRequestReject
            {
                MDReqID = new MDReqID(requestId),
                MDReqRejReason = new MDReqRejReason(MDReqRejReason.INSUFFICIENT_PERMISSIONS),
                Text = new Text(error)
            };

            session.Send(reject);
        }

        /// <summary>
        /// Echoes the request id and adds one NoRelatedSym group per security; an empty collection
        /// still sends a list with no groups.
        /// </summary>
        public static void SendSecurities(this SimpleFixSession session, string id, ICollection<Security> securities)
        {
            var list = new SecurityList
            {
                SecurityReqID = new SecurityReqID(id),
            };

            // TickCost is carried in MarginRatio and TickSize in RoundLot, so a receiver has to
            // read those tags with these meanings.
            foreach (var s in securities)
                list.AddGroup(new SecurityList.NoRelatedSymGroup
                                  {
                                      Symbol = new Symbol(s.Code),
                                      SecurityExchange = new SecurityExchange(s.Exchange),
                                      SecurityDesc = new SecurityDesc(s.Instrument),
                                      SecurityType = s.ToSecurityType(),
                                      MarginRatio = new MarginRatio(s.TickCost),
                                      RoundLot = new RoundLot(s.TickSize),
                                  });

            session.Send(list);
        }

        /// <summary>
        /// Reports an order's current state; OrigClOrdID carries the client's numeric UserExtId as
        /// text from ToInvString, and OrderID carries the server-side id.
        /// </summary>
        public static void SendOrder(this SimpleFixSession session, Order order)
        {
            // CumQty is derived as QuantityToFill minus Unfilled: an order for 10 with 4 left
            // reports OrderQty 10, LeavesQty 4 and CumQty 6.
            var report = new ExecutionReport
                             {
                                 ExecType = order.ToExecutionType(),
                                 TransactTime = new TransactTime(order.Time),
                                 Account = new Account(order.ToAccountId()),
                                 Symbol = new Symbol(order.ToSecurityCode()),
                                 SecurityExchange = new SecurityExchange(order.ToSecurityExchange()),
                                 OrigClOrdID = new OrigClOrdID(order.UserExtId.ToInvString()),
                                 OrderID = new OrderID(order.Id),
                                 Side = order.ToDirection(),
                                 OrdType = order.ToOrderType(),
                                 Price = new Price(order.Price),
                                 StopPx = new StopPx(order.TriggerPrice),
                                 OrderQty = new OrderQty(order.QuantityToFill),
                                 LeavesQty = new LeavesQty(order.Unfilled),
                                 CumQty = new CumQty(order.QuantityToFill - order.Unfilled)
                             };

            // The OCO group and the route are optional and are carried in ComplianceID and
            // AgreementID only when they are not null.
            if (order.OCOGroup != null) report.ComplianceID = new ComplianceID(order.OCOGroup);
            if (order.Route != null) report.AgreementID = new AgreementID(order.Route);

            session.Send(report);
        }

        /// <summary>
        /// Carries no order fields at all: only ExecType REJECTED, the caller's numeric id as
        /// OrigClOrdID, and the error text.
        /// </summary>
        public static void SendOrderError(this SimpleFixSession session, long extId, string error)
        {
            var reject = new ExecutionReport
                             {
                                 ExecType = new ExecType(ExecType.REJECTED),
                                 OrigClOrdID = new OrigClOrdID(extId.ToInvString()),
                                 Text = new Text(error),
                             };

            session.Send(reject);
        }

        /// <summary>
        /// Reports one fill as a TRADE execution; ClOrdID and OrigClOrdID both carry the same
        /// ToExtId value, and OrderID, side and order type are read from trade.Order, so that
        /// reference must not be null.
        /// </summary>
        public static void SendMyTrade(this SimpleFixSession session, MyTrade trade)
        {
            // Volume is cast to decimal for LastQty, and LastPx is the fill price rather than the
            // order price.
            var report = new ExecutionReport
                             {
                                 ExecType = new ExecType(ExecType.TRADE),
                                 TransactTime = new TransactTime(trade.Time),
                                 Account = new Account(trade.ToAccountId()),
                                 Symbol = new Symbol(trade.ToSecurityCode()),
                                 SecurityExchange = new SecurityExchange(trade.ToSecurityExchange()),
                                 ClOrdID = new ClOrdID(trade.ToExtId()),
                                 OrigClOrdID = new OrigClOrdID(trade.ToExtId()),
                                 OrderID = new OrderID(trade.Order.Id),
                                 ExecID = new ExecID(trade.Id),
                                 Side = trade.Order.ToDirection(),
                                 OrdType = trade.Order.ToOrderType(),
                                 LastPx = new LastPx(trade.Price),
                                 LastQty = new LastQty((decimal)trade.Volume),
                             };

            // Commission is optional and is left out when it is null.
            if (trade.Commission != null) report.Commission = new Commission(trade.Commission);

            session.Send(report);
        }

        /// <summary>
        /// Sends account totals as one PositionReport, with each metric passed to SafeAddAmtGroup
        /// under its own type code; a receiver finds each metric by that code, so changing a code
        /// string changes its meaning on the wire.
        /// </summary>
        public static void SendPortfolio(this SimpleFixSession session, Portfolio portfolio)
        {
            var report = new PositionReport { Account = new Account(portfolio.AccountID) };

            report.SafeAddAmtGroup("SMTM", portfolio.Balance);
            report.SafeAddAmtGroup("IMTM", portfolio.ClosedPnL);
            report.SafeAddAmtGroup("TVAR", portfolio.OpenPnL);
            report.SafeAddAmtGroup("CPN", portfolio.Commission);
            report.SafeAddAmtGroup("BMAR", portfolio.BlockedMargin);
            report.SafeAddAmtGroup("BPWR", portfolio.BalancePower);
            report.SafeAddAmtGroup("LEVE", portfolio.Leverage);

            session.Send(report);
        }

        /// <summary>
        /// Follows the same pattern as SendPortfolio for a single position: account, symbol and
        /// exchange go in the body, and volumes, PnL and average price go through SafeAddPosGroup
        /// under their codes.
        /// </summary>
        public static void SendPosition(this SimpleFixSession session, Position position)
        {
            var report = new PositionReport
                             {
                                 Account = new Account(position.ToAccountId()),
                                 Symbol = new Symbol(position.ToSecurityCode()),
                                 SecurityExchange = new SecurityExchange(position.ToSecurityExchange())
                             };

            report.SafeAddPosGroup("EP", position.Volume);
            report.SafeAddPosGroup("SOD", position.OpenVolume);
            report.SafeAddPosGroup("RPnL", position.RealizedPnL);
            report.SafeAddPosGroup("UPnL", position.UnrealizedPnL);
            report.SafeAddPosGroup("AvgP", position.AveragePrice);

            session.Send(report);
        }

        /// <summary>
        /// A single trade is sent as a full-refresh snapshot with one TRADE entry; both the date
        /// and time fields come from trade.Time, the id goes in QuoteEntryID and the direction's
        /// ToString text in MDEntryOriginator.
        /// </summary>
        public static void SendTrade(this SimpleFixSession session, Trade trade)
        {
            var report = new MarketDataSnapshotFullRefresh
                             {
                                 Symbol = new Symbol(trade.Security.Code),
                                 SecurityExchange = new SecurityExchange(trade.Security.Exchange),
                             };

            var entry = new MarketDataSnapshotFullRefresh.NoMDEntriesGroup
                            {
                                MDEntryDate = new MDEntryDate(trade.Time.Date),
                                MDEntryTime = new MDEntryTime(trade.Time),
                                MDEntryType = new MDEntryType(MDEntryType.TRADE),
                                QuoteEntryID = new QuoteEntryID(trade.Id.ToInvString()),
                                MDEntryPx = new MDEntryPx(trade.Price),
                                MDEntrySize = new MDEntrySize(trade.Volume),
                                MDEntryOriginator = new MDEntryOriginator(trade.OrderDirection.ToString())
                            };

            // The ECN is added as MDMkt only when it is non-blank.
            if (!string.IsNullOrWhiteSpace(trade.ECN))
                entry.MDMkt = new MDMkt(trade.ECN);

            report.AddGroup(entry);

            session.Send(report);
        }

        /// <summary>
        /// One depth level is sent as a one-entry full-refresh snapshot, with symbol and exchange
        /// set at message level and the entry type taken from ToType.
        /// </summary>
        public static void SendMarketDepth(this SimpleFixSession session, MarketDepth depth)
        {
            var report = new MarketDataSnapshotFullRefresh
                             {
                                 Symbol = new Symbol(depth.Security.Code),
                                 SecurityExchange = new SecurityExchange(depth.Security.Exchange),
                             };

            // Unlike SendMarketDepths, a zero volume here is sent as size 0 rather than as a
            // deletion.
            var entry = new MarketDataSnapshotFullRefresh.NoMDEntriesGroup
                            {
                                MDEntryDate = new MDEntryDate(depth.Time.Date),
                                MDEntryTime = new MDEntryTime(depth.Time),
                                MDEntryType = depth.ToType(),
                                MDEntryPx = new MDEntryPx(depth.Price),
                                MDEntrySize = new MDEntrySize(depth.Volume),
                            };

            if (!string.IsNullOrWhiteSpace(depth.ECN))
                entry.MDMkt = new MDMkt(depth.ECN);

            report.AddGroup(entry);

            session.Send(report);
        }

        /// <summary>
        /// Many levels of one security go out as a single incremental refresh, with one group per
        /// level in enumeration order; an empty sequence still sends a refresh with no groups.
        /// </summary>
        public static void SendMarketDepths(this SimpleFixSession session, Security security, IEnumerable<MarketDepth> depths)
        {
            var report = new MarketDataIncrementalRefresh();
            // Tracks whether the instrument fields have been written yet.
            var first = true;

            foreach (var depth in depths)
            {
                var entry = new MarketDataIncrementalRefresh.NoMDEntriesGroup();

                // Symbol and exchange are written only on the first entry, and later entries in
                // the same message carry none.
                if (first)
                {
                    first = false;
                    entry.Symbol = new Symbol(security.Code);
                    entry.SecurityExchange = new SecurityExchange(security.Exchange);
                }

                entry.MDEntryDate = new MDEntryDate(depth.Time.Date);
                entry.MDEntryTime = new MDEntryTime(depth.Time);
                entry.MDEntryType = depth.ToType();
                entry.MDEntryPx = new MDEntryPx(depth.Price);

                // A zero volume marks a removed level and is sent as DELETE with no size or ECN;
                // any other volume is sent as CHANGE with its size. For example, volume 5 at price
                // 100 gives CHANGE 100 x 5, while volume 0 at price 100 gives DELETE 100.
                if (depth.Volume != 0)
                {
                    entry.MDEntrySize = new MDEntrySize(depth.Volume);
                    entry.MDUpdateAction = new MDUpdateAction(MDUpdateAction.CHANGE);
                    if (!string.IsNullOrWhiteSpace(depth.ECN))
                        entry.MDMkt = new MDMkt(depth.ECN);
                }
                else
                    entry.MDUpdateAction = new MDUpdateAction(MDUpdateAction.DELETE);

                report.AddGroup(entry);
            }

            session.Send(report);
        }
    }
}
