/*
 * Extension methods that map between the platform's order, expiry, side and timestamp types and
 * their Blackwood and message-library counterparts. Each is a standalone mapping with no shared
 * state; a missing order reference becomes null, zero or the order id depending on the source
 * type.
 */
using System;

using OBVENO.DataFeedsCore;

using Garmedex.Messages;
using Garmedex.Types;
using Blackwood.Framework;
using Security = OBVENO.DataFeedsCore.Security;

internal static class OrderConversions
{
    public static OrderType ToOrderKind(this Order order)
    {
        switch (order.Type)
        {
            case OrderTypes.Market:
                return OrderType.Market;
            case OrderTypes.Limit:
                return OrderType.Limit;
            case OrderTypes.Stop:
                return OrderType.Stop;
            case OrderTypes.StopLimit:
                return OrderType.StopLimit;
        }
        throw new ArgumentOutOfRangeException();
    }

    public static TIMEOUT ToExpiryCode(this Order order)
    {
        // Dates compare by exact equality: today at local midnight gives DAY and MinValue gives
        // SESSION, while null, MaxValue or any other date, such as tomorrow or today with a time
        // part, gives GTC.
        if (order.ExpiryDate == null)
        {
            return TIMEOUT.TIMEOUT_GTC;
        }

        if (order.ExpiryDate == DateTime.Today)
        {
            return TIMEOUT.TIMEOUT_DAY;
        }

        if (order.ExpiryDate == DateTime.MinValue)
        {
            return TIMEOUT.TIMEOUT_SESSION;
        }

        if (order.ExpiryDate == DateTime.MaxValue)
        {
            return TIMEOUT.TIMEOUT_GTC;
        }

        return TIMEOUT.TIMEOUT_GTC;
    }

    public static FeedId ToFeedKey(this Order order)
    {
        // The route must name a FeedId member and is matched case-sensitively; a numeric string
        // also parses, because Enum.TryParse accepts numbers.
        if (string.IsNullOrWhiteSpace(order.Route)
            || !Enum.TryParse<FeedId>(order.Route, out var feedId))
        {
            throw new ArgumentOutOfRangeException("Incorrect route name", "Route is incorrect or it is not exist");
        }

        return feedId;
    }

    /// <summary>
    /// WEEK also maps to today, so a WEEK expiry converted back with ToExpiryCode becomes DAY.
    /// </summary>
    public static DateTime? ToExpiryDate(this TIMEOUT timeout)
    {
        switch (timeout)
        {
            case TIMEOUT.TIMEOUT_GTC:
                return null;
            case TIMEOUT.TIMEOUT_SESSION:
                return DateTime.MinValue;
            case TIMEOUT.TIMEOUT_DAY:
                return DateTime.Today;
            case TIMEOUT.TIMEOUT_WEEK:
                return DateTime.Today;
        }

        return null;
    }

    public static OrderDirections ToOrderDirection(this OrderSide side)
    {
        // Cover maps to Buy and Short maps to Sell; any other side throws.
        switch (side)
        {
            case OrderSide.Buy:
            case OrderSide.Cover:
                return OrderDirections.Buy;
            case OrderSide.Sell:
            case OrderSide.Short:
                return OrderDirections.Sell;
        }

        throw new ArgumentOutOfRangeException();
    }

    public static long? ToOrderNumber(this MsgOrder order)
    {
        // A numeric reference such as "42" yields 42. Any other text falls back to its string hash
        // code widened to long, which need not be unique or stable across processes.
        return order.OrderRef.IsSet && !order.OrderRef.IsEmptyString
            ? (long.TryParse(order.OrderRef.Value, out var id) ? id : order.OrderRef.Value.GetHashCode())
            : (long?)null;
    }

    public static long? ToOrderNumber(this MsgCancel cancel)
    {
        return cancel.OrderRef.IsSet && !cancel.OrderRef.IsEmptyString
            ? (long.TryParse(cancel.OrderRef.Value, out var id) ? id : cancel.OrderRef.Value.GetHashCode())
            : (long?)null;
    }

    public static long? ToOrderNumber(this MsgReject msg)
    {
        return msg.OrderRef.IsSet && !msg.OrderRef.IsEmptyString
            ? (long.TryParse(msg.OrderRef.Value, out var id) ? id : msg.OrderRef.Value.GetHashCode())
            : (long?) null;
    }

    public static long ToOrderNumber(this MsgExecution msg)
    {
        // Unlike the other message overloads, a missing reference gives 0 rather than null.
        if (!msg.OrderRef.IsSet || msg.OrderRef.IsEmptyString)
        {
            return 0;
        }

        return long.TryParse(msg.OrderRef.Value, out var id) ? id : msg.OrderRef.Value.GetHashCode();
    }

    public static long ToOrderNumber(this BWOrder order)
    {
        // With no reference, the numeric OrderID is used instead.
        if (string.IsNullOrEmpty(order.OrderRef))
        {
            return order.OrderID;
        }

        return long.TryParse(order.OrderRef, out var id) ? id : order.OrderRef.GetHashCode();
    }

    public static DateTime ToUtcOrNow(this Property<DateTime> property)
    {
        // Set values go through ToUniversalTime, which treats an Unspecified kind as local time.
        return property.IsSet ? property.Value.ToUniversalTime() : DateTime.UtcNow;
    }
}
