/*
 * Converts values between the trading model and QuickFIX FIX 4.4 messages. The first group maps
 * orders, trades, positions, depth entries and news to FIX fields, or pulls account, instrument
 * code and exchange from them. The second group reads fields from incoming NewOrderSingle,
 * OrderCancelReplaceRequest, OrderCancelRequest and MarketDataRequest messages. Most converters
 * throw when a required field is absent or an enum value has no mapping. The order-type readers
 * are the exception: any unrecognised OrdType falls through to MarketStop. Helpers for building
 * PositionReport groups and for log text complete the set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using OBVENO.Common;

using OBVENO.DataFeedsCore;

using QuickFix;
using QuickFix.Fields;
using QuickFix.FIX44;

using SecurityType = QuickFix.Fields.SecurityType;
using MarketDepth = OBVENO.DataFeedsCore.MarketDepth;
using News = OBVENO.DataFeedsCore.News;


namespace OBVENO.FixServer
{
	public static class FixExtensions
	{
        #region OBVENO -> Fix

		/// <summary>
		/// Only the future, forex and stock security types have a FIX code here. Any other type
		/// throws ArgumentOutOfRangeException, so callers must filter first.
		/// </summary>
		public static SecurityType ToSecurityType(this Security security)
		{
			switch (security.Type)
			{
			    case SecType.Future:
			        return new SecurityType(SecurityType.FUTURE);
			    case SecType.Forex:
			        return new SecurityType(SecurityType.FORWARD);
			    case SecType.Stock:
			        return new SecurityType("CS");
			    default:
			        throw new ArgumentOutOfRangeException();
			}

		}

        /// <summary>
        /// Pending maps to NEW, Active to 'I' and Failed to REJECTED. A Done order is split on
        /// Unfilled: for example, a volume of 10 with 3 unfilled gives '4', while 0 unfilled gives
        /// '2'.
        /// </summary>
        public static ExecType ToExecutionType(this Order order)
        {
            switch (order.State)
            {
                case OrderStates.Pending:
                    return new ExecType(ExecType.NEW);
                case OrderStates.Active:
                    return new ExecType('I');
                case OrderStates.Done:
                    if (order.Unfilled != 0)
                        return new ExecType('4');
                    return new ExecType('2');
                case OrderStates.Failed:
                    return new ExecType(ExecType.REJECTED);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

		public static Side ToDirection(this Order order)
		{
			switch (order.Direction)
			{
			    case OrderDirections.Buy:
			        return new Side(Side.BUY);
			    case OrderDirections.Sell:
			        return new Side(Side.SELL);
			    default:
			        throw new ArgumentOutOfRangeException();
			}
		}

		public static OrdType ToOrderType(this Order order)
		{
			switch (order.Type)
			{
			    case OrderTypes.Limit:
			        return new OrdType(OrdType.LIMIT);
			    case OrderTypes.Market:
			        return new OrdType(OrdType.MARKET);
			    case OrderTypes.Stop:
			        return new OrdType(OrdType.STOP);
			    case OrderTypes.StopLimit:
			        return new OrdType(OrdType.STOP_LIMIT);
			    case OrderTypes.MarketStop:
			        // MarketStop has no named constant in this library, so the raw character is
			        // used. The FIX-to-model readers below send unrecognised codes back to
			        // MarketStop.
			        return new OrdType('Q');
			    default:
			        throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The explicit AccountID wins unless it is null or whitespace, and the portfolio's account
		/// is the fallback. If neither exists the call throws rather than returning an empty
		/// account.
		/// </summary>
		public static string ToAccountId(this Order order)
		{
			if (!string.IsNullOrWhiteSpace(order.AccountID))
				return order.AccountID;
			if (order.Portfolio != null)
				return order.Portfolio.AccountID;

			throw new InvalidOperationException("Заявка не содержит информации о торговом счете.");
		}

		/// <summary>
		/// The attached Security object is preferred. Otherwise SecurityId is read as
		/// "code@exchange", so "ABC@XYZ" yields "ABC". An id with no '@' yields the whole string.
		/// </summary>
		public static string ToSecurityCode(this Order order)
		{
			if (order.Security != null)
				return order.Security.Code;
			if (!string.IsNullOrWhiteSpace(order.SecurityId))
				return order.SecurityId.Split(new[] { '@' }).First();

			throw new InvalidOperationException("Заявка не содержит информации об инструменте.");
		}

		/// <summary>
		/// This is the counterpart of ToSecurityCode and takes the last '@' segment. With no '@',
		/// both code and exchange come out as the same full string.
		/// </summary>
		public static string ToSecurityExchange(this Order order)
		{
			if (order.Security != null)
				return order.Security.Exchange;
			if (!string.IsNullOrWhiteSpace(order.SecurityId))
				return order.SecurityId.Split(new[] { '@' }).Last();

			throw new InvalidOperationException("Заявка не содержит информации об инструменте.");
		}

		/// <summary>
		/// Trades and positions use the same account fallback as orders: their own AccountID first,
		/// then the portfolio's.
		/// </summary>
		public static string ToAccountId(this MyTrade trade)
		{
			if (!string.IsNullOrWhiteSpace(trade.AccountID))
				return trade.AccountID;
			if (trade.Portfolio != null)
				return trade.Portfolio.AccountID;

			throw new InvalidOperationException("Сделка не содержит информации о торговом счете.");
		}

		public static string ToSecurityCode(this MyTrade trade)
		{
			if (trade.Security != null)
				return trade.Security.Code;
			if (!string.IsNullOrWhiteSpace(trade.SecurityId))
				return trade.SecurityId.Split(new[] { '@' }).First();

			throw new InvalidOperationException("Сделка не содержит информации об инструменте.");
		}

		public static string ToSecurityExchange(this MyTrade trade)
		{
			if (trade.Security != null)
				return trade.Security.Exchange;
			if (!string.IsNullOrWhiteSpace(trade.SecurityId))
				return trade.SecurityId.Split(new[] { '@' }).Last();

			throw new InvalidOperationException("Сделка не содержит информации об инструменте.");
		}

		/// <summary>
		/// The external id comes from the trade's parent order, so a trade without an order throws
		/// before ToInvString is reached.
		/// </summary>
		public static string ToExtId(this MyTrade trade)
		{
			if (trade.Order == null)
				throw new InvalidOperationException("Сделка не содержит информации об инструменте.");

			return trade.Order.UserExtId.ToInvString();
		}

		public static string ToAccountId(this Position position)
		{
			if (!string.IsNullOrWhiteSpace(position.AccountID))
				return position.AccountID;
			if (position.Portfolio != null)
				return position.Portfolio.AccountID;

			throw new InvalidOperationException("Позиция не содержит информации о торговом счете.");
		}

		public static string ToSecurityCode(this Position position)
		{
			if (position.Security != null)
				return position.Security.Code;
			if (!string.IsNullOrWhiteSpace(position.SecurityId))
				return position.SecurityId.Split(new[] { '@' }).First();

			throw new InvalidOperationException("Позиция не содержит информации об инструменте.");
		}

		public static string ToSecurityExchange(this Position position)
		{
			if (position.Security != null)
				return position.Security.Exchange;
			if (!string.IsNullOrWhiteSpace(position.SecurityId))
				return position.SecurityId.Split(new[] { '@' }).Last();

			throw new InvalidOperationException("Позиция не содержит информации об инструменте.");
		}

		/// <summary>
		/// Only bid and ask depth entries can be sent. Every other MarketDataType throws.
		/// </summary>
		public static MDEntryType ToType(this MarketDepth depth)
		{
			switch (depth.Type)
			{
			    case MarketDataType.Bid:
			        return new MDEntryType(MDEntryType.BID);
			    case MarketDataType.Ask:
			        return new MDEntryType(MDEntryType.OFFER);
			    default:
			        throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Normal and breaking news map to fixed urgency characters. Other news types throw.
		/// </summary>
		public static Urgency ToUrgency(this News news)
		{
			switch (news.Type)
			{
			    case NewsType.Normal:
			        return new Urgency('A');
			    case NewsType.Breaking:
			        return new Urgency('R');
			    default:
			        throw new ArgumentOutOfRangeException();
			}
		}

        #endregion OBVENO -> Fix

        #region Fix -> OBVENO

        #region NewOrderSingle

        /// <summary>
        /// The Side field is required, and any side other than BUY or SELL throws instead of
        /// defaulting.
        /// </summary>
        public static OrderDirections ToDirection(this NewOrderSingle message)
        {
            if (!message.IsSetSide())
                throw new InvalidOperationException("Сообщение не содержит направление заявки.");

            switch (message.Side.Obj)
            {
                case Side.BUY:
                    return OrderDirections.Buy;
                case Side.SELL:
                    return OrderDirections.Sell;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Unlike ToDirection, an unknown OrdType does not throw. Every code outside the four
        /// listed maps to MarketStop.
        /// </summary>
        public static OrderTypes GetOrderType(this NewOrderSingle message)
        {
            if (!message.IsSetOrdType())
                throw new InvalidOperationException("Сообщение не содержит тип заявки.");

            switch (message.OrdType.Obj)
            {
                case OrdType.LIMIT:
                    return OrderTypes.Limit;
                case OrdType.MARKET:
                    return OrderTypes.Market;
                case OrdType.STOP:
                    return OrderTypes.Stop;
                case OrdType.STOP_LIMIT:
                    return OrderTypes.StopLimit;
                default:
                    return OrderTypes.MarketStop;
            }
        }

        /// <summary>
        /// An explicit Price always wins. Without it, only MARKET and STOP orders get 0. A LIMIT or
        /// STOP_LIMIT order with no Price, or a message with no OrdType at all, throws.
        /// </summary>
        public static decimal GetPrice(this NewOrderSingle message)
        {
            if (message.IsSetPrice())
                return message.Price.Obj;
            if (message.IsSetOrdType())
            {
                if (message.OrdType.Obj == OrdType.MARKET ||
                    message.OrdType.Obj == OrdType.STOP)
                    return 0;
            }

            throw new InvalidOperationException("Сообщение не содержит цену заявки.");
        }

        /// <summary>
        /// A missing StopPx is read as 0 rather than an error, so callers cannot tell "no trigger"
        /// from a zero trigger.
        /// </summary>
        public static decimal GetTriggerPrice(this NewOrderSingle message)
        {
            if (!message.IsSetStopPx())
                return 0;

            return message.StopPx.Obj;
        }

        /// <summary>
        /// OrderQty is a decimal and the cast truncates toward zero, so 10.7 becomes 10. A quantity
        /// outside the int range throws OverflowException.
        /// </summary>
        public static int GetVolume(this NewOrderSingle message)
        {
            if (!message.IsSetOrderQty())
                throw new InvalidOperationException("Сообщение не содержит объема.");

            return (int)message.OrderQty.Obj;
        }
        
        #endregion NewOrderSingle

        #region OrderCancelReplaceRequest

        /// <summary>
        /// The replace-request readers apply the same rules as the NewOrderSingle readers above:
        /// Side required, unknown OrdType becomes MarketStop, Price falls back to 0 only for MARKET
        /// or STOP, and a missing StopPx becomes 0.
        /// </summary>
        public static OrderDirections ToDirection(this OrderCancelReplaceRequest message)
        {
            if (!message.IsSetSide())
                throw new InvalidOperationException("Сообщение не содержит направление заявки.");

            switch (message.Side.Obj)
            {
                case Side.BUY:
                    return OrderDirections.Buy;
                case Side.SELL:
                    return OrderDirections.Sell;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static OrderTypes GetOrderType(this OrderCancelReplaceRequest message)
        {
            if (!message.IsSetOrdType())
                throw new InvalidOperationException("Сообщение не содержит направление заявки.");

            switch (message.OrdType.Obj)
            {
                case OrdType.LIMIT:
                    return OrderTypes.Limit;
                case OrdType.MARKET:
                    return OrderTypes.Market;
                case OrdType.STOP:
                    return OrderTypes.Stop;
                case OrdType.STOP_LIMIT:
                    return OrderTypes.StopLimit;
                default:
                    return OrderTypes.MarketStop;
            }
        }

        public static decimal GetPrice(this OrderCancelReplaceRequest message)
        {
            if (message.IsSetPrice())
                return message.Price.Obj;
            if (message.IsSetOrdType())
            {
                if (message.OrdType.Obj == OrdType.MARKET ||
                    message.OrdType.Obj == OrdType.STOP)
                    return 0;
            }
            
            throw new InvalidOperationException("Сообщение не содержит цену заявки.");
        }

        public static decimal GetTriggerPrice(this OrderCancelReplaceRequest message)
        {
            if (!message.IsSetStopPx())
                return 0;

            return message.StopPx.Obj;
        }

        public static int GetVolume(this OrderCancelReplaceRequest message)
        {
            if (!message.IsSetOrderQty())
                throw new InvalidOperationException("Сообщение не содержит объема.");

            return (int)message.OrderQty.Obj;
        }

        #endregion OrderCancelReplaceRequest

        #region OrderCancelRequest

        public static OrderDirections ToDirection(this OrderCancelRequest message)
        {
            if (!message.IsSetSide())
                throw new InvalidOperationException("Сообщение не содержит направление заявки.");

            switch (message.Side.Obj)
            {
                case Side.BUY:
                    return OrderDirections.Buy;
                case Side.SELL:
                    return OrderDirections.Sell;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static int GetVolume(this OrderCancelRequest message)
        {
            if (!message.IsSetOrderQty())
                throw new InvalidOperationException("Сообщение не содержит объема.");

            return (int)message.OrderQty.Obj;
        }

        /// <summary>
        /// OrdType is read by tag number with GetChar rather than through a typed property. The
        /// mapping, including the MarketStop default, matches the other message types.
        /// </summary>
        public static OrderTypes GetOrderType(this OrderCancelRequest message)
        {
            if (!message.IsSetField(Tags.OrdType))
                throw new InvalidOperationException("Сообщение не содержит тип заявки.");

            switch (message.GetChar(Tags.OrdType))
            {
                case OrdType.LIMIT:
                    return OrderTypes.Limit;
                case OrdType.MARKET:
                    return OrderTypes.Market;
                case OrdType.STOP:
                    return OrderTypes.Stop;
                case OrdType.STOP_LIMIT:
                    return OrderTypes.StopLimit;
                default:
                    return OrderTypes.MarketStop;
            }
        }

        #endregion OrderCancelRequest

        #region Other

        /// <summary>
        /// A missing TimeInForce, GOOD_TILL_CANCEL and unlisted codes all give null, meaning no
        /// expiry. GOOD_TILL_DATE parses ExpireDate as an eight-digit yyyyMMdd string, gives null
        /// when ExpireDate is absent, and throws FormatException on any other layout. Code '4'
        /// returns DateTime.MinValue, and DAY returns the local date at midnight.
        /// </summary>
        public static DateTime? GetExpiryDate(this NewOrderSingle message)
        {
            if (!message.IsSetTimeInForce())
                return null;

            switch (message.TimeInForce.Obj)
            {
                case TimeInForce.GOOD_TILL_CANCEL:
                    return null;
                case TimeInForce.GOOD_TILL_DATE:
                    if (message.IsSetExpireDate())
                        return DateTime.ParseExact(message.ExpireDate.Obj, "yyyyMMdd", CultureInfo.InvariantCulture);
                    return null;
                case '4':
                    return DateTime.MinValue;
                case TimeInForce.DAY:
                    return DateTime.Today;
                default:
                    return null;
            }
        }

        /// <summary>
        /// This reader uses the same TimeInForce mapping as the NewOrderSingle version above.
        /// </summary>
        public static DateTime? GetExpiryDate(this OrderCancelReplaceRequest message)
        {
            if (!message.IsSetTimeInForce())
                return null;

            switch (message.TimeInForce.Obj)
            {
                case TimeInForce.GOOD_TILL_CANCEL:
                    return null;
                case TimeInForce.GOOD_TILL_DATE:
                    if (message.IsSetExpireDate())
                        return DateTime.ParseExact(message.ExpireDate.Obj, "yyyyMMdd", CultureInfo.InvariantCulture);
                    return null;
                case '4':
                    return DateTime.MinValue;
                case TimeInForce.DAY:
                    return DateTime.Today;
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Добавляет группу в диапазон изменений позиции
        /// </summary>
        /// <param name="type">Тип позиции</param>
        /// <param name="value">Количество</param>
        public static void SafeAddPosGroup(this PositionReport message, string type,decimal value)
        {
            // Each call appends one more NoPositions group, so adding the same type twice produces
            // two entries rather than one merged entry.
            message.AddGroup(new PositionReport.NoPositionsGroup
                {
                    PosType = new PosType(type),
                    LongQty = new LongQty(value)
                });
        }
        /// <summary>
        /// Добавляет группу в количество позиций
        /// </summary>
        /// <param name="type">Тип позиции</param>
        /// <param name="value">Количество</param>
        public static void SafeAddAmtGroup(this PositionReport message, string type, decimal value)
        {
            // Like SafeAddPosGroup, this appends a new NoPosAmt group on every call without
            // checking for an existing type.
            message.AddGroup(new PositionReport.NoPosAmtGroup
            {
                PosAmtType = new PosAmtType(type),
                PosAmt = new PosAmt(value)
            });
        }

        /// <summary>
        /// Формирование строки с перечнем группы маркетдаты
        /// </summary>
        public static string ToLogString(this IEnumerable<MarketDepth> depths)
        {
            // The depth entries are joined with commas using each entry's own ToString. An empty
            // sequence gives an empty string.
            return string.Join(",", depths.Select(d => d.ToString()));
        }

        /// <summary>
        /// Формирует настройки подписки на основании пришедшего сообщения
        /// </summary>
        public static SubscriptionType GetSubscriptionType(this MarketDataRequest message)
        {
            // A missing NoMDEntryTypes counter is treated as zero groups. The result is then the
            // default enum value, with no subscription flags set.
            var groupCount = message.IsSetNoMDEntryTypes() ? message.NoMDEntryTypes.Obj : 0;

            var result = default(SubscriptionType);

            for (var i = 1; i <= groupCount; i++)
            {
                // QuickFIX repeating groups are numbered from 1, which is why the loop runs from 1
                // to groupCount inclusive.
                var group = (MarketDataRequest.NoMDEntryTypesGroup)message.GetGroup(i, Tags.NoMDEntryTypes);

                // Flags are ORed together, so BID plus TRADE gives MarketDepth | Ticks. BID and
                // OFFER set the same flag, and entry types not listed are ignored silently.
                switch (group.MDEntryType.Obj)
                {
                    case MDEntryType.BID:
                    case MDEntryType.OFFER:
                        result |= SubscriptionType.MarketDepth;
                        break;
                    case 'J':
                        result |= SubscriptionType.MarketBestPrice;
                        break;
                    case MDEntryType.TRADE:
                        result |= SubscriptionType.Ticks;
                        break;
                }
            }

            return result;
        }

        #endregion Other

        #endregion Fix -> OBVENO
    }
}
