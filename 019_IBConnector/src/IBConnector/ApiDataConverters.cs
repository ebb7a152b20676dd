/*
 * Translates order fields in both directions between TWS strings and OBVENO values: time-in-force
 * strings to and from nullable expiry dates, order-type enums to and from strings, and TWS status
 * strings to OrderStates. The methods share no state, and none calls another. The two
 * GetExpiryDate overloads are built as a pair, so a date made by one maps back through the other.
 */
using System;
using OBVENO.DataFeedsCore;

namespace IBConnector
{
    /// <summary>
    /// Maps between TWS order fields and OBVENO order values; every method is static and returns a
    /// fallback instead of throwing on unknown input.
    /// </summary>
    public class ApiDataConverters
    {
        public static DateTime? GetExpiryDate(string tif)
        {
            switch (tif)
            {
                // DAY becomes today's date at call time, and GTC becomes DateTime.MinValue as a
                // marker. IOC and any unknown or null string give null, which the reverse overload
                // turns back into "IOC".
                case "DAY":
                    return DateTime.Today;
                case "GTC":
                    return DateTime.MinValue;
                case "IOC":
                    return null;
                default:
                    return null;
            }
        }


        public static string GetOrderType(OrderTypes type)
        {
            // This starting value is always overwritten, because every branch below assigns
            // orderType.
            var orderType = OrderType.Limit;
            switch (type)
            {
                case OrderTypes.Market:
                    orderType = OrderType.Market;
                    break;
                case OrderTypes.Limit:
                    orderType = OrderType.Limit;
                    break;
                case OrderTypes.Stop:
                    orderType = OrderType.Stop;
                    break;
                case OrderTypes.StopLimit:
                    orderType = OrderType.StopLimit;
                    break;
                default:
                    orderType = OrderType.None;
                    break;
            }
            string orderTypeString = orderType.ToString();

            return orderTypeString;
        }

        public static string GetExpiryDate(DateTime? tif)
        {
            // A DateTime.Today result converted after midnight no longer equals Today, but it
            // still yields "DAY" through the final else. Any other date, such as a fixed date next
            // week, also yields "DAY".
            if (tif == DateTime.Today)
            {
                return "DAY";
            }
            else if (tif == DateTime.MinValue)
            {
                return "GTC";
            }
            else if (tif == null)
            {
                return "IOC";
            }
            else
            {
                return "DAY";
            }
            
        }

        public static OrderTypes GetOrderType(string type)
        {
            // Matching is exact and case-sensitive; "STP LMT" needs a single space.
            switch (type)
            {
                case "LMT":
                    return OrderTypes.Limit;
                case "MKT":
                    return OrderTypes.Market;
                case "STP":
                    return OrderTypes.Stop;
                case "STP LMT":
                    return OrderTypes.StopLimit;
                default:
                    return OrderTypes.None;

            }
        }
        // Converts TWS status string to OrderStates
        public static OrderStates GetState(string status)
        {
            // Only Cancelled and Filled map to Done. A null or unknown status falls to default and
            // maps to Pending.
            switch (status)
            {
                case "PendingSubmit":
                    return OrderStates.Pending;

                case "PendingCancel":
                    return OrderStates.Pending;

                case "PreSubmitted":
                    return OrderStates.Active;

                case "Submitted":
                    return OrderStates.Active;

                case "Cancelled":
                    return OrderStates.Done;

                case "Filled":
                    return OrderStates.Done;

                case "Inactive":
                    return OrderStates.Pending;

                case "ApiPending":
                    return OrderStates.Active;

                case "ApiCancelled":
                    return OrderStates.Pending;

                case "PartiallyFilled":
                    return OrderStates.Active;

                default:
                    return OrderStates.Pending;

            }
        }

    }
}
