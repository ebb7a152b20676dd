/*
 * Encodes outgoing messages for an SbeSession in Simple Binary Encoding and converts between the
 * connector's domain types and wire enums. Each Send method follows the same steps. It checks its
 * arguments and allocates a DirectBuffer sized for a 10-byte header plus the body. It encodes the
 * body at offset 10, then wraps a MessageHeader at offset 0 with block length, template id, schema
 * 1, version 3 and total length, and passes the buffer to session.Send. The other extension
 * methods map order enums, time in force, expiry dates and Decimal64 values.
 */
using OBVENO.SbeConnector.Messages;
using System;
using System.Collections.Generic;
using OBVENO.SbeConnector.Base;
using OBVENO.Common;
using OBVENO.DataFeedsCore;

namespace OBVENO.SbeConnector
{
    public static class SbeHelper
    {
        /// <summary>
        /// Holds 10^0 through 10^24 and is filled once by the static constructor; GetValue indexes
        /// it by exponent and only reaches entries 0 to 11.
        /// </summary>
        private static readonly decimal[] powersOfTen;

        static SbeHelper()
        {
            powersOfTen = new decimal[25];
            powersOfTen[0] = 1m;
            for (Int32 i = 1; i < 25; i++)
            {
                // Each entry is ten times the one before, and 10^24 is well within the range of
                // decimal.
                powersOfTen[i] = powersOfTen[i - 1] * 10m;
            }
        }

        /// <summary>
        /// Reads a Decimal64 as Mantissa divided by 10^Exponent, so Exponent counts decimal places:
        /// mantissa 12345 with exponent 2 gives 12345 / 100 = 123.45. Exponents outside 0 to 11 are
        /// rejected before the table lookup, so the index can never leave the array.
        /// </summary>
        public static decimal GetValue(this Decimal64 value)
        {
            if (value.Exponent < 0 || value.Exponent > 11)
            {
                throw new ArgumentOutOfRangeException("value", String.Format("Invalid exponent: {0}", value.Exponent));
            }

            return value.Mantissa / powersOfTen[value.Exponent];
        }

        public static void SetValue(this Decimal64 item, decimal value)
        {
            // Decimal.GetBits yields four ints: the low, middle and high 32 bits of the 96-bit
            // integer, then a flags word whose bits 16 to 23 hold the scale and bit 31 the sign.
            var decBytes = Decimal.GetBits(value);

            var lo = (uint)decBytes[0];
            var mid = (uint)decBytes[1];
            var hi = (uint)decBytes[2];

            var sign = decBytes[3] >> 16;
            // Shifting the flags right by 16 leaves the scale in the low byte, which the SByte
            // cast keeps as the exponent.
            var exp = (SByte)sign;
            var isNegative = (sign & 0x00010000) != 0;

            var man = ((long)mid << 32) + lo + hi;
            item.Mantissa = isNegative ? -man : man;
            item.Exponent = exp;
        }

        /// <summary>
        /// Encodes a Logon message with a 361-byte block; no body fields are set here, only the
        /// header.
        /// </summary>
        public static void SendLogon(this SbeSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // Every buffer reserves 10 bytes at the front for the MessageHeader, which is why each
            // body is wrapped for encoding at offset 10.
            var buffer = new DirectBuffer(361 + 10);

            var logon = new Logon();
            logon.WrapForEncode(buffer, 10);

            var header = new MessageHeader();
            // The header is written after the body so that TotalLength can be read from the body's
            // Size once all fields are encoded.
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 361;
            header.TemplateId = 1;
            header.SchemaId = 1;
            header.Version = 3;
            // The cast to UInt16 keeps only the low 16 bits of Size.
            header.TotalLength = (UInt16)logon.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Encodes a Logout that carries the error text in its fixed 180-byte text field; a null
        /// error is rejected rather than sent empty.
        /// </summary>
        public static void SendLogout(this SbeSession session, String error)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (error == null)
            {
                throw new ArgumentNullException("error");
            }

            var buffer = new DirectBuffer(180 + 10);
            var logon = new Logout();
            logon.WrapForEncode(buffer, 10);
            // ToByteArray(180) sizes the text to the field, matching the 180-byte block length set
            // below.
            logon.SetText(error.ToByteArray(180), 0);

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 180;
            header.TemplateId = 2;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)logon.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Rejects a market data request and echoes its request id so the reply can be matched to
        /// the request. The reason is always INSUFFICIENT_PERMISSIONS, whatever the error text
        /// says.
        /// </summary>
        public static void SendMarketDataRequestReject(this SbeSession session, UInt64 requestId, String error)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (error == null)
            {
                throw new ArgumentNullException("error");
            }

            // The 189-byte block holds the 8-byte UInt64 request id, the 180-byte text and one
            // byte more.
            var buffer = new DirectBuffer(189 + 10);
            var reject = new MarketDataRequestReject();
            reject.WrapForEncode(buffer, 10);
            reject.RequestId = requestId;
            reject.Reason = MDReqRejReason.INSUFFICIENT_PERMISSIONS;
            reject.SetText(error.ToByteArray(180), 0);

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 189;
            header.TemplateId = 24;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)reject.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Answers a security request with every given security in one SecurityList, one
        /// repeating-group entry per item.
        /// </summary>
        public static void SendSecurities(this SbeSession session, UInt64 requestId, ICollection<Security> securities)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (securities == null)
            {
                throw new ArgumentNullException("securities");
            }

            // Size is 8 bytes of fixed body, 10 bytes of header, 3 bytes of group dimension, and
            // 182 bytes per security. For example, 3 securities need 8 + 10 + 546 + 3 = 567 bytes.
            var buffer = new DirectBuffer(8 + 10 + securities.Count * 182 + 3);
            var list = new SecurityList();
            list.WrapForEncode(buffer, 10);
            list.RequestId = requestId;

            // The group is declared with Count entries and the loop calls Next once per item, so
            // the declared count and the entries written match.
            var s = list.NoRelatedSymCount(securities.Count);
            foreach (var security in securities)
            {
                SecurityList.NoRelatedSymGroup entry = s.Next();
                entry.SecurityId = security.Id;
                // Code, exchange and name are fixed-width fields of 6, 12 and 64 bytes, each
                // converted with the matching width.
                entry.SetCode(security.Code.ToByteArray(6), 0);
                entry.SetExchange(security.Exchange.ToByteArray(12), 0);
                entry.SetName(security.Instrument.ToByteArray(64), 0);
                // Type goes out as the numeric value of the security type through a byte, so both
                // enums have to share their numeric values.
                entry.Type = (SecurityStatus)(Byte)security.Type;
                entry.TickCost = (Double)security.TickCost;
                entry.TickSize = (Double)security.TickSize;
                // Expiration is sent as raw DateTime ticks in 100-nanosecond units, with no time
                // zone conversion.
                entry.Expiration = (UInt64)security.Expiration.Ticks;
            }

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 8;
            header.TemplateId = 22;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)list.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Rejects a security list request with a 188-byte block: the 8-byte request id and the
        /// 180-byte text, without the reason byte that the market data reject carries.
        /// </summary>
        public static void SendSecuritiesReject(this SbeSession session, UInt64 requestId, String error)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (error == null)
            {
                throw new ArgumentNullException("error");
            }

            var buffer = new DirectBuffer(188 + 10);
            var reject = new SecurityListReject();
            reject.WrapForEncode(buffer, 10);
            reject.RequestId = requestId;
            reject.SetText(error.ToByteArray(180), 0);

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 188;
            header.TemplateId = 25;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)reject.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Sends a news item whose source, title and text are variable-length fields, so the buffer
        /// is sized from their encoded byte lengths.
        /// </summary>
        public static void SendMessage(this SbeSession session, News news)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (news == null)
            {
                throw new ArgumentNullException("news");
            }

            var src = news.Source.ToByteArray();
            var title = news.Title.ToByteArray();
            var text = news.Text.ToByteArray();
            // 30 is the 10-byte header, the 17-byte block set below, and one length byte for each
            // of the three variable fields; a 5-byte source, 20-byte title and 100-byte text need
            // 30 + 125 = 155 bytes.
            var buffer = new DirectBuffer(30 + src.Length + title.Length + text.Length);
            var message = new Message();
            message.WrapForEncode(buffer, 10);
            // Id, type and time are narrowed to the wire types by plain casts; the time is sent as
            // DateTime ticks.
            message.Id = (UInt64)news.Id;
            message.Type = (Byte)news.Type;
            message.Time = (UInt64)news.Time.Ticks;
            message.SetSource(src, 0, src.Length);
            message.SetTitle(title, 0, title.Length);
            message.SetText(text, 0, text.Length);

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 17;
            header.TemplateId = 11;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)message.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Lists the accounts for a request, one entry per portfolio with its ObvenoId, account id
        /// text and currency.
        /// </summary>
        public static void SendPortfolios(this SbeSession session, UInt64 requestId, ICollection<Portfolio> portfolios)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (portfolios == null)
            {
                throw new ArgumentNullException("portfolios");
            }

            var count = portfolios.Count;
            // The buffer is an 8-byte block, the header, a 3-byte group dimension and 55 bytes per
            // account; two accounts need 8 + 10 + 110 + 3 = 131 bytes.
            var buffer = new DirectBuffer(8 + 10 + count * 55 + 3);
            var report = new AccountsReport();
            report.WrapForEncode(buffer, 10);
            report.RequestId = requestId;

            var g = report.EntriesCount(count);
            foreach (var portfolio in portfolios)
            {
                // An account with ObvenoId 0 cannot be addressed by the client. It throws
                // partway through the loop, so nothing is sent for the whole list.
                if (portfolio.ObvenoId == 0)
                {
                    throw new InvalidOperationException("ObvenoId can not be 0, AccountId='{0}'".Put(portfolio.AccountID));
                }

                AccountsReport.EntriesGroup entry = g.Next();
                entry.Id = portfolio.ObvenoId;
                // The account id is a fixed 50-byte field.
                entry.SetAccount(portfolio.AccountID.ToByteArray(50), 0);
                // Currency goes out as its numeric value through a byte, so both enums have to
                // share their values.
                entry.Currency = (CurrencyType)(Byte)portfolio.Currency;
            }

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 8;
            header.TemplateId = 27;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)report.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Reports one account's six values as type/value pairs keyed by its ObvenoId. The id check
        /// runs before anything is encoded, so an account that cannot be addressed sends nothing.
        /// </summary>
        public static void SendPortfolioValue(this SbeSession session, Portfolio portfolio)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (portfolio == null)
            {
                throw new ArgumentNullException("portfolio");
            }

            if (portfolio.ObvenoId == 0)
            {
                throw new InvalidOperationException("ObvenoId can not be 0, AccountId='{0}'".Put(portfolio.AccountID));
            }

            // There is a 4-byte block for the account id, six 9-byte entries (an 8-byte Double and
            // one type byte), and the 3-byte group dimension: 4 + 10 + 54 + 3 = 71 bytes.
            var buffer = new DirectBuffer(4 + 10 + 6 * 9 + 3);
            var report = new AccountReport();
            report.WrapForEncode(buffer, 10);
            report.AccountId = portfolio.ObvenoId;
            // The group declares six entries and exactly six Next calls follow; adding a value
            // means changing the count, the calls and the buffer size together.
            var g = report.EntriesCount(6);
            AccountReport.EntriesGroup entry = g.Next();
            entry.Type = AccountValueType.Balance;
            // Decimal amounts are narrowed to Double for the wire, so values with many significant
            // digits can round.
            entry.Value = (Double)portfolio.Balance;
            entry = g.Next();
            entry.Type = AccountValueType.BalancePower;
            entry.Value = (Double)portfolio.BalancePower;
            entry = g.Next();
            entry.Type = AccountValueType.BlockedMargin;
            entry.Value = (Double)portfolio.BlockedMargin;
            entry = g.Next();
            entry.Type = AccountValueType.Leverage;
            entry.Value = (Double)portfolio.Leverage;
            entry = g.Next();
            entry.Type = AccountValueType.OpenedPnl;
            entry.Value = (Double)portfolio.OpenPnL;
            entry = g.Next();
            entry.Type = AccountValueType.ClosedPnl;
            entry.Value = (Double)portfolio.ClosedPnL;

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 4;
            header.TemplateId = 28;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)report.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Reports one position as four type/value entries under its account's ObvenoId and its
        /// security id.
        /// </summary>
        public static void SendPositionValue(this SbeSession session, Position position)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (position == null)
            {
                throw new ArgumentNullException("position");
            }

            if (position.Portfolio.ObvenoId == 0)
            {
                throw new InvalidOperationException("ObvenoId can not be 0, AccountId='{0}'".Put(position.Portfolio.AccountID));
            }

            // There is a 12-byte block for the account and security ids, four 9-byte entries and
            // the group dimension: 12 + 10 + 36 + 3 = 61 bytes.
            var buffer = new DirectBuffer(12 + 10 + 4 * 9 + 3);
            var report = new PositionReport();
            report.WrapForEncode(buffer, 10);
            report.AccountId = position.Portfolio.ObvenoId;
            report.SecurityId = position.Security.Id;
            // The four declared entries match the four Next calls below; the count, the calls and
            // the buffer size change together.
            var g = report.EntriesCount(4);
            PositionReport.EntriesGroup entry = g.Next();
            entry.Type = PositionValueType.Volume;
            entry.Value = position.Volume;
            entry = g.Next();
            entry.Type = PositionValueType.AvgPrice;
            entry.Value = (Double)position.AveragePrice;
            entry = g.Next();
            entry.Type = PositionValueType.OpenedPnl;
            entry.Value = (Double)position.UnrealizedPnL;
            entry = g.Next();
            entry.Type = PositionValueType.ClosedPnl;
            entry.Value = (Double)position.RealizedPnL;

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 12;
            header.TemplateId = 29;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)report.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Sends a full order report, with the OCO group and comment as variable-length fields
        /// after the 67-byte block.
        /// </summary>
        public static void SendOrder(this SbeSession session, Order order)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            if (order.Portfolio.ObvenoId == 0)
            {
                throw new InvalidOperationException("ObvenoId can not be 0, AccountId='{0}'".Put(order.Portfolio.AccountID));
            }

            var ocoGroup = order.OCOGroup.ToByteArray();
            var comment = order.Comment.ToByteArray();
            // 79 is the 10-byte header, the 67-byte block and one length byte for each of the two
            // variable fields.
            var buffer = new DirectBuffer(79 + ocoGroup.Length + comment.Length);
            var report = new OrderReport();
            report.WrapForEncode(buffer, 10);
            report.AccountId = order.Portfolio.ObvenoId;
            report.SecurityId = order.Security.Id;
            report.Time = (UInt64)order.Time.Ticks;
            // ExtId carries UserExtId, the same value SendMyTrade sends, so trades and this order
            // report share one id.
            report.ExtId = order.UserExtId;
            // An order with a null, empty or blank id goes out with OrderId 0; otherwise the id
            // text is converted with ToLong.
            report.OrderId = String.IsNullOrWhiteSpace(order.Id) ? 0 : order.Id.ToLong();
            report.Side = order.Direction.ToSide();
            report.OrdType = order.Type.ToOrdType();
            report.Price = (Double)order.Price;
            report.StopPx = (Double)order.TriggerPrice;
            report.OrderQty = order.QuantityToFill;
            report.LeavesQty = order.Unfilled;
            // Time in force is not stored on the order; GetTimeInForce derives it from the expiry
            // date.
            report.TimeInForce = order.GetTimeInForce();
            report.State = order.State.ToOrdState();
            report.Ecn = (Byte)order.Route.ToEcn();
            report.SetOCOGroup(ocoGroup, 0, ocoGroup.Length);
            report.SetComment(comment, 0, comment.Length);

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 67;
            header.TemplateId = 41;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)report.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Sends a short state update with only fixed fields, so the buffer is the block length
        /// plus the header. It uses ExtId rather than UserExtId and does not check the account's
        /// ObvenoId.
        /// </summary>
        public static void SendOrderRefresh(this SbeSession session, Order order)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            var buffer = new DirectBuffer(OrderRefresh.BlockLength + 10);
            var refresh = new OrderRefresh();
            refresh.WrapForEncode(buffer, 10);
            refresh.ExtId = order.ExtId;
            refresh.OrderId = String.IsNullOrWhiteSpace(order.Id) ? 0 : order.Id.ToLong();
            refresh.OrdType = order.Type.ToOrdType();
            refresh.LeavesQty = order.Unfilled;
            refresh.State = order.State.ToOrdState();

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = OrderRefresh.BlockLength;
            header.TemplateId = 42;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)refresh.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Rejects an order, identified by the given extId, with a variable-length error text. The
        /// buffer is the 8-byte block, the header, the text bytes and one length byte; a 12-byte
        /// message needs 8 + 10 + 12 + 1 = 31 bytes.
        /// </summary>
        public static void SendOrderError(this SbeSession session, Int64 extId, String error)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (error == null)
            {
                throw new ArgumentNullException("error");
            }

            var errorBytes = error.ToByteArray();
            var buffer = new DirectBuffer(8 + 10 + errorBytes.Length + 1);
            var report = new OrderReject();
            report.WrapForEncode(buffer, 10);
            report.ExtId = extId;
            report.SetText(errorBytes, 0, errorBytes.Length);

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 8;
            header.TemplateId = 43;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)report.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Reports an own fill, linked to its order by the order's UserExtId, with the comment as
        /// its only variable field.
        /// </summary>
        public static void SendMyTrade(this SbeSession session, MyTrade trade)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (trade == null)
            {
                throw new ArgumentNullException("trade");
            }

            var comment = trade.Comment.ToByteArray();
            // The trailing 1 byte is the length prefix of the comment.
            var buffer = new DirectBuffer(46 + 10 + 1 + comment.Length);
            var report = new TradeReport();
            report.WrapForEncode(buffer, 10);
            report.Time = (UInt64)trade.Time.Ticks;
            report.ExtId = trade.Order.UserExtId;
            report.TradeId = trade.Id.ToLong();
            report.Side = trade.OrderDirection.ToSide();
            report.Price = (Double)trade.Price;
            report.Volume = trade.Volume;
            report.Commission = (Double)trade.Commission;
            // The trade's exchange is mapped to the ecn code and sent as a byte.
            report.Ecn = (Byte)trade.ExchangeID.ToEcn();
            report.SetComment(comment, 0, comment.Length);

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 46;
            header.TemplateId = 44;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)report.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Publishes a public trade as a single incremental market data entry of type TRADE;
        /// SendMarketDepth uses the same template 32 and 39-byte block.
        /// </summary>
        public static void SendTrade(this SbeSession session, Trade trade)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (trade == null)
            {
                throw new ArgumentNullException("trade");
            }

            var buffer = new DirectBuffer(39 + 10);
            var message = new MarketDataIncrementalRefreshSingle();
            message.WrapForEncode(buffer, 10);
            message.TransactTime = (UInt64)trade.Time.Ticks;
            message.EntryType = MDEntryType.TRADE;
            message.SecurityId = trade.Security.Id;
            // The aggressor side is the numeric value of the order direction through a byte, so
            // both enums have to share their values.
            message.Side = (AggressorSide)(Byte)trade.OrderDirection;
            message.Price = (Double)trade.Price;
            message.Volume = trade.Volume;
            message.Ecn = (Byte)trade.ECN.ToEcn();

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 39;
            header.TemplateId = 32;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)message.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Publishes one book level as a single incremental entry: Ask becomes OFFER and every
        /// other type becomes BID. Side is left unset.
        /// </summary>
        public static void SendMarketDepth(this SbeSession session, MarketDepth depth)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (depth == null)
            {
                throw new ArgumentNullException("depth");
            }

            var buffer = new DirectBuffer(39 + 10);
            var message = new MarketDataIncrementalRefreshSingle();
            message.WrapForEncode(buffer, 10);
            message.TransactTime = (UInt64)depth.Time.Ticks;
            message.EntryType = depth.Type == MarketDataType.Ask ? MDEntryType.OFFER : MDEntryType.BID;
            message.SecurityId = depth.Security.Id;
            message.Price = (Double)depth.Price;
            message.Volume = depth.Volume;
            message.Ecn = (Byte)depth.ECN.ToEcn();

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 39;
            header.TemplateId = 32;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)message.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Publishes several book levels of one security in one message; the security comes from
        /// the argument, not from the entries.
        /// </summary>
        public static void SendMarketDepths(this SbeSession session, Security security, ICollection<MarketDepth> depths)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (security == null)
            {
                throw new ArgumentNullException("security");
            }

            if (depths == null)
            {
                throw new ArgumentNullException("depths");
            }

            var count = depths.Count;
            // The buffer is a 16-byte block, the header, a 3-byte group dimension and 15 bytes per
            // level; 4 levels take 16 + 10 + 60 + 3 = 89 bytes.
            var buffer = new DirectBuffer(16 + 10 + count * 15 + 3);
            var message = new MarketDataIncrementalRefresh();
            message.WrapForEncode(buffer, 10);
            // The message time is the local send time from DateTime.Now, not the time of any depth
            // entry.
            message.TransactTime = (UInt64)DateTime.Now.Ticks;
            message.SecurityId = security.Id;
            var g = message.EntriesCount(count);
            foreach (var depth in depths)
            {
                MarketDataIncrementalRefresh.EntriesGroup entries = g.Next();
                entries.Price = (Double)depth.Price;
                entries.Volume = depth.Volume;
                // Every entry is marked New, so this message never carries changes or deletions.
                entries.UpdateAction = MDUpdateAction.New;
                entries.EntryType = depth.Type == MarketDataType.Ask ? MDEntryType.OFFER : MDEntryType.BID;
                entries.Ecn = (Byte)depth.ECN.ToEcn();
            }

            var header = new MessageHeader();
            header.Wrap(buffer, 0, 0);
            header.BlockLength = 16;
            header.TemplateId = 31;
            header.SchemaId = 1;
            header.Version = 3;
            header.TotalLength = (UInt16)message.Size;

            session.Send(buffer);
        }

        /// <summary>
        /// Reads the time in force back from the expiry date, checking in this order: null is
        /// GOOD_TILL_CANCEL, today's date is DAY, MinValue is FILL_OR_KILL, and anything else is
        /// GOOD_TILL_DATE. A DAY expiry stored on an earlier day no longer equals DateTime.Today
        /// and reads as GOOD_TILL_DATE, as does any date with a time part.
        /// </summary>
        public static TimeInForce GetTimeInForce(this Order order)
        {
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            return
                order.ExpiryDate == null ? TimeInForce.GOOD_TILL_CANCEL :
                order.ExpiryDate == DateTime.Today ? TimeInForce.DAY :
                order.ExpiryDate == DateTime.MinValue ? TimeInForce.FILL_OR_KILL :
                    TimeInForce.GOOD_TILL_DATE;
        }

        /// <summary>
        /// Only Buy maps to BUY; every other direction becomes SELL.
        /// </summary>
        public static Side ToSide(this OrderDirections direction)
        {
            return direction == OrderDirections.Buy ? Side.BUY : Side.SELL;
        }

        /// <summary>
        /// A type the wire has no code for goes out as the null value, which the server refuses.
        /// </summary>
        public static OrdType ToOrdType(this OrderTypes type)
        {
            switch (type)
            {
                case OrderTypes.Market: return OrdType.MARKET_ORDER;
                case OrderTypes.Limit: return OrdType.LIMIT_ORDER;
                case OrderTypes.Stop: return OrdType.STOP_ORDER;
                case OrderTypes.StopLimit: return OrdType.STOP_LIMIT_ORDER;
                default: return OrdType.NULL_VALUE;
            }
        }

        /// <summary>
        /// Active, Done and Failed map one to one; any other state goes out as None.
        /// </summary>
        public static OrdState ToOrdState(this OrderStates state)
        {
            switch (state)
            {
                case OrderStates.Active: return OrdState.Active;
                case OrderStates.Done: return OrdState.Done;
                case OrderStates.Failed: return OrdState.Failed;
                default: return OrdState.None;
            }
        }

        /// <summary>
        /// Maps a client TimeInForce to the stored expiry date. FOK becomes MinValue, DAY becomes
        /// today and GTD, whose date the message does not carry, MaxValue, which GetTimeInForce reads
        /// back the same way. Unknown values fall back to no expiry.
        /// </summary>
        public static DateTime? GetExpiryDate(this NewOrder message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            switch (message.TimeInForce)
            {
                case TimeInForce.FILL_OR_KILL:
                    return DateTime.MinValue;
                case TimeInForce.DAY:
                    return DateTime.Today;
                case TimeInForce.GOOD_TILL_DATE:
                    return DateTime.MaxValue;
                case TimeInForce.GOOD_TILL_CANCEL:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Applies the same mapping as the NewOrder overload to replace requests, so an amended
        /// order follows the same expiry rules.
        /// </summary>
        public static DateTime? GetExpiryDate(this OrderCancelReplaceRequest message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            switch (message.TimeInForce)
            {
                case TimeInForce.FILL_OR_KILL:
                    return DateTime.MinValue;
                case TimeInForce.DAY:
                    return DateTime.Today;
                case TimeInForce.GOOD_TILL_DATE:
                    return DateTime.MaxValue;
                case TimeInForce.GOOD_TILL_CANCEL:
                    return null;
                default:
                    return null;
            }
        }
    }
}
