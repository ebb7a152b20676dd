/*
 * Extension methods that connect Order, Message and Security objects to a text protocol of
 * semicolon-separated KEY=VALUE pairs. Extractors read incoming Message fields and map raw strings
 * to enums, dates and codes. Builders turn an Order into NEW_ORDER, KILL_ORDER or MOVE_ORDERS
 * transaction strings. BuildOrderMessage first rewrites the order's Price through
 * FilterOrderParameters, so the order is changed as a side effect. Transaction ids come from one
 * process-wide counter guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using OBVENO.QuikConnector.Schemas;

using OBVENO.DataFeedsCore;

internal static class OrderExtensions
{
    #region Dynamic external ID generation methodology

    /// <summary>
    /// Guards _externalId so that concurrent callers never receive the same id.
    /// </summary>
    private static readonly object _syncRoot = new object();
    /// <summary>
    /// Zero means unseeded. The counter is shared by every order in the process and is never reset.
    /// </summary>
    private static long _externalId = 0L;

    /// <summary>
    /// On first use, seeds the counter with the milliseconds elapsed since local midnight, then
    /// increments. For example, a first call at 10:00:00.000 seeds 36,000,000 and returns
    /// 36,000,001, and the next call returns 36,000,002.
    /// </summary>
    private static long GenerateExternalId()
    {
        lock (_syncRoot)
        {
            if (_externalId == 0L)
            {
                _externalId = (long) (DateTime.Now - DateTime.Today).TotalMilliseconds;
            }
            return ++_externalId;
        }
    }

    public static void AssignExtId(this Order order)
    {
        order.ExtId = GenerateExternalId();
    }

    #endregion

    #region Extractors

    /// <summary>
    /// Combines the date and time fields as "dd.MM.yyyy HH:mm:ss" using the invariant culture and
    /// throws if either field doesn't match that format. A null fld_time_mcs skips the sub-second
    /// part.
    /// </summary>
    public static DateTime ParseDateTime(this Message message, Field fld_date, Field fld_time, Field fld_time_mcs)
    {
        string date = message.Get<string>(fld_date), time = message.Get<string>(fld_time);
        DateTime result = DateTime.ParseExact(date + " " + time, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);

        if (fld_time_mcs != null)
        {
            int micro = message.Get<int>(fld_time_mcs);
            // One microsecond is ten 100-ns ticks, so 250 µs adds 2,500 ticks.
            return result.AddTicks(micro * 10L); // AddMilliseconds rounds to whole ms on .NET Framework                
        }

        return result;
    }

    /// <summary>
    /// A blank value defaults to Buy. "B" or the listed word also give Buy, and any other text
    /// gives Sell.
    /// </summary>
    public static TradeDirection GetTradeDirection(this Message message, Field fld)
    {
        string value = message.Get<string>(fld);
        if (string.IsNullOrWhiteSpace(value))
        {
            return TradeDirection.Buy;
        }

       return (value == "B" || value == "Покупка") ? TradeDirection.Buy: TradeDirection.Sell;
    }

    /// <summary>
    /// Unlike GetTradeDirection, only "B" maps to Buy here. Blank still defaults to Buy.
    /// </summary>
    public static OrderDirections GetOrderDirection(this Message message, Field direction)
    {
        string val = message.Get<string>(direction);
        if (string.IsNullOrWhiteSpace(val))
            return OrderDirections.Buy;
        else return val == "B" ? OrderDirections.Buy : OrderDirections.Sell;
    }

    /// <summary>
    /// Both the SPB-prefixed and the plain class codes yield the same result. Any other code, or a
    /// missing field, yields Unknown.
    /// </summary>
    public static SecType GetSecType(this Message message, Field origin)
    {
        string value = message.Get<string>(origin) ?? string.Empty;
        switch (value)
        {
            case "SPBFUT":
            case "SPBOPT":
                return SecType.Future;
            case "FUT":
            case "OPT":
                return SecType.Future;
        }

        return SecType.Unknown;
    }

    /// <summary>
    /// Blank yields None and "активна" yields Active. The two listed words yield Done, and every
    /// other non-blank string yields Failed.
    /// </summary>
    public static OrderStates GetOrderState(this Message message, Field origin)
    {
        string origin_state = message.Get<string>(origin);

        if (string.IsNullOrWhiteSpace(origin_state))
        {
            return OrderStates.None;
        }

        if (origin_state == "активна")
            return OrderStates.Active;

        return (origin_state == "снята" || origin_state == "исполнена") ? OrderStates.Done : OrderStates.Failed;
    }

    /// <summary>
    /// "ABC/XYZ" gives "XYZ". Empty parts are dropped, so "/XYZ" splits into one part and "A/B/C"
    /// into three, and both return the full string unchanged.
    /// </summary>
    public static string GetSuffixAfterSlash(this Message message, Field specified_sec_code)
    {
        string full_code = message.Get<string>(specified_sec_code);

        if (string.IsNullOrWhiteSpace(full_code))
        {
            return string.Empty;
        }

        string[] fixed_code = full_code.Split(new char[] { '/' },
            StringSplitOptions.RemoveEmptyEntries);
        return fixed_code.Length == 2 ? fixed_code[1] : full_code;
    }

    /// <summary>
    /// Only the first character is checked, and the check is case-sensitive: "Limit" or "L" gives
    /// Limit, while "limit" gives Unknown.
    /// </summary>
    public static OrderTypes GetOrderType(this Message message, Field fld_type)
    {
        string type = message.Get<string>(fld_type);

        if (string.IsNullOrWhiteSpace(type))
        {
            return OrderTypes.Unknown;
        }
        if (type.StartsWith("L"))
        {
            return OrderTypes.Limit;
        }
        if (type.StartsWith("M"))
        {
            return OrderTypes.Market;
        }
        return OrderTypes.Unknown;
    }

    /// <summary>
    /// "GTC" becomes DateTime.MaxValue, the same sentinel that ToQuikExpiryDate turns back into
    /// "GTC". Blank gives null.
    /// </summary>
    public static DateTime? GetOptionalDateTime(this Message message, Field fld_time)
    {

        string time = message.Get<string>(fld_time);

        if (string.IsNullOrWhiteSpace(time))
        {
            return null;
        }
        return time == "GTC" ? DateTime.MaxValue : DateTime.ParseExact(time, "dd.MM.yyyy", CultureInfo.InvariantCulture);
    }

    #endregion

    #region Converters

    public static MarketDepth ToMarketDepth(this KeyValuePair<decimal, Tuple<bool, decimal>> pair, DateTime when, Security security, bool vol_in_shares)
    {
        return pair.Value.CreateMarketDepth(pair.Key, when, security, vol_in_shares);
    }

    /// <summary>
    /// Item1 selects the side: true means Bid. Volume is the truncated Item2 only when
    /// vlm_in_shares is false, and 0 otherwise.
    /// </summary>
    public static MarketDepth CreateMarketDepth(this Tuple<bool, decimal> data, decimal price, DateTime when, Security seurity, bool vlm_in_shares)
    {
        MarketDepth depth = new MarketDepth();

        depth.Security = seurity;
        depth.Time = when;
        depth.Type = data.Item1 ? MarketDataType.Bid : MarketDataType.Ask;
        depth.Price = price;
        depth.Volume = !vlm_in_shares ? (int)data.Item2 : 0;

        return depth;
    }

    #endregion

    #region Command generation

    /// <summary>
    /// FilterOrderParameters runs first because it may overwrite order.Price, and the PRICE key
    /// must carry the adjusted value.
    /// </summary>
    public static string BuildOrderMessage(this Order order, string depo_name, int option_tick_multiplier)
    {
        StringBuilder builder = new StringBuilder();

        bool is_stock = order.Security.IsDerivativesExchange();

        order.FilterOrderParameters(is_stock, option_tick_multiplier);

        // When is_stock is false, the portfolio's DepoName is used, falling back to depo_name.
        // When it is true, AccountID is used.
        string account = !is_stock ? !string.IsNullOrWhiteSpace(order.Portfolio.DepoName) ? order.Portfolio.DepoName : depo_name : order.Portfolio.AccountID;

        if (!string.IsNullOrWhiteSpace(account))
        {
            builder.AppendFormat("ACCOUNT={0};", account);
        }

        string client_code = order.Portfolio.AccountID;
        // Semicolons are stripped because they separate keys in the message. For example,
        // AccountID "ACC1" with comment "my;note" gives "ACC1#mynote", which is then cut to at
        // most 20 characters.
        if (!string.IsNullOrWhiteSpace(order.Comment))
        {
            client_code += "#" + order.Comment.Replace(";", string.Empty);
            if (client_code.Length > 20)
            {
                client_code = client_code.Remove(20);
            }
        }

        if (!string.IsNullOrWhiteSpace(client_code))
        {
            builder.AppendFormat("CLIENT_CODE={0};", client_code);
        }
        
        builder.AppendFormat("TRANS_ID={0};", order.ExtId);

        builder.AppendFormat("SECCODE={0};", order.Security.Code);
        builder.AppendFormat("CLASSCODE={0};", order.Security.Exchange);

        builder.AppendFormat("OPERATION={0};", order.Direction == OrderDirections.Buy ? "B" : "S");

        // The invariant culture keeps the decimal separator as '.' regardless of the machine's
        // locale.
        builder.AppendFormat(CultureInfo.InvariantCulture, "PRICE={0};", order.Price);
        builder.AppendFormat("QUANTITY={0};", order.QuantityToFill);

        switch (order.Type)
        {
            case OrderTypes.Limit:
            case OrderTypes.Market:

                builder.AppendFormat("ACTION=NEW_ORDER;");

                // When is_stock is true, TYPE is always "L", even for Market orders.
                // FilterOrderParameters has already set their price to the security's price bound.
                builder.AppendFormat("TYPE={0};", is_stock ? "L" : order.ToQuikOrderType());

                break;

            case OrderTypes.Stop:
            case OrderTypes.StopLimit:

                builder.AppendFormat("ACTION=NEW_STOP_ORDER;");
                builder.AppendFormat(CultureInfo.InvariantCulture, "STOPPRICE={0};", order.TriggerPrice);

                break;

            // Any type other than the four handled here stops message building with an exception.
            default: throw new ArgumentOutOfRangeException("order", string.Format("Order type since not supported since conversion of order type {0}", order.Type));
        }

        // EXPIRY_DATE is written only when a date is set. ToQuikExpiryDate chooses between TODAY,
        // GTC and an explicit date.
        if (order.ExpiryDate.HasValue)
        {
            builder.AppendFormat("EXPIRY_DATE={0};", order.ToQuikExpiryDate());
        }    
           
        return builder.ToString();
    }

    /// <summary>
    /// The key that identifies the order to cancel is the exchange-side order.Id. Stop orders use
    /// STOP_ORDER_KEY and KILL_STOP_ORDER instead.
    /// </summary>
    public static string BuildCancelOrderString(this Order order)
    {
        StringBuilder builder = new StringBuilder();

        builder.AppendFormat("TRANS_ID={0};", order.ExtId);
        builder.AppendFormat("SECCODE={0};", order.Security.Code);
        builder.AppendFormat("CLASSCODE={0};", order.Security.Exchange);

        switch (order.Type)
        {
            case OrderTypes.Limit:
            case OrderTypes.Market:

                builder.AppendFormat("ACTION=KILL_ORDER;");
                builder.AppendFormat("ORDER_KEY={0};", order.Id);

                break;

            case OrderTypes.Stop:
            case OrderTypes.StopLimit:

                builder.AppendFormat("ACTION=KILL_STOP_ORDER;");
                builder.AppendFormat("STOP_ORDER_KEY={0};", order.Id);

                break;

            default: throw new ArgumentOutOfRangeException("order", string.Format("Order type since not supported since conversion of order type {0}", order.Type));
        }

        return builder.ToString();
    }

    /// <summary>
    /// The order's current Price and QuantityToFill become the replacement values for the order
    /// numbered id. move_mode is written through unchanged.
    /// </summary>
    public static string BuildOrderTransaction(this Order order, long id, int move_mode)
    {
        StringBuilder builder = new StringBuilder();

        builder.AppendFormat("TRANS_ID={0};", order.ExtId);
        builder.AppendFormat("SECCODE={0};", order.Security.Code);
        builder.AppendFormat("CLASSCODE={0};", order.Security.Exchange);

        builder.AppendFormat("ACTION=MOVE_ORDERS;");
        builder.AppendFormat("MODE={0};", move_mode);
        builder.AppendFormat("FIRST_ORDER_NUMBER={0};", id);
        builder.AppendFormat(CultureInfo.InvariantCulture, "FIRST_ORDER_NEW_PRICE={0};", order.Price);
        builder.AppendFormat("FIRST_ORDER_NEW_QUANTITY={0};", order.QuantityToFill);

        return builder.ToString();
    }

    #endregion

    #region Convertors

    /// <summary>
    /// Only Limit and Market have codes. Every other type throws.
    /// </summary>
    static string ToQuikOrderType(this Order order)
    {
        switch (order.Type)
        {
            case OrderTypes.Limit:

                return "L";

            case OrderTypes.Market:

                return "M";

        }

        throw new ArgumentOutOfRangeException("order", string.Format("Order type since not supported since conversion of order type {0}", order.Type));
    }

    /// <summary>
    /// Equality with DateTime.Today includes the time of day, so today at 15:00 is not "TODAY" and
    /// is formatted as a date instead.
    /// </summary>
    private static string ToQuikExpiryDate(this Order order)
    {
        if ((order.ExpiryDate == DateTime.Today))
        {
            return "TODAY";
        }
        if ((order.ExpiryDate == DateTime.MaxValue))
        {
            return "GTC";
        }

        if (order.ExpiryDate != null)
        {
            return order.ExpiryDate.Value.ToString("dd.MM.yyyy");
        }

        throw new ArgumentNullException();
    }



    /// <summary>
    /// Returns true only for the four class codes listed. Callers store the result as is_stock.
    /// </summary>
    public static bool IsDerivativesExchange(this Security security)
    {
        string market = security.Exchange;

        if ((market == "SPBFUT" || market == "SPBOPT" || market == "FUT" || market == "OPT"))
        {
            return true;
        }
        return false;
    }

    #endregion

    #region Order state machine

    /// <summary>
    /// Limit and StopLimit orders pass through untouched. Market orders get a boundary price, or 0
    /// when is_stock is false.
    /// </summary>
    private static void FilterOrderParameters(this Order order, bool is_stock, int option_tick_multiplier)
    {
        switch (order.Type)
        {
            case OrderTypes.Market:

                order.Price = is_stock ? order.Direction == OrderDirections.Buy ? order.Security.MaxPrice : order.Security.MinPrice : 0M;

                break;

            case OrderTypes.Stop:

                // Offsets the trigger price by option_tick_multiplier percent. For example,
                // trigger 100 with multiplier 2 gives 102 for a buy and 98 for a sell.
                order.Price = order.TriggerPrice + (order.Direction == OrderDirections.Buy ? 1 : -1) * (order.TriggerPrice * option_tick_multiplier / 100);
                // Snaps to the tick grid with the default banker's rounding. For example, 102.313
                // with tick 0.25 gives 409.252 ticks, which rounds to 409 and yields 102.25. A
                // zero TickSize throws DivideByZeroException.
                order.Price = Math.Round(order.Price / order.Security.TickSize, 0) * order.Security.TickSize;

                ClampOrderPrice(order, is_stock);

                break;
        }
    }

    /// <summary>
    /// Applies only when is_stock is true: buys are capped at MaxPrice and sells are raised to
    /// MinPrice.
    /// </summary>
    private static void ClampOrderPrice(Order order, bool is_stock)
    {
        if (is_stock)
        {
            if (order.Direction == OrderDirections.Buy && order.Price > order.Security.MaxPrice)
            {
                order.Price = order.Security.MaxPrice;
            }

            if (order.Direction == OrderDirections.Sell && order.Price < order.Security.MinPrice)
            {
                order.Price = order.Security.MinPrice;
            }
        }
    }

    /// <summary>
    /// Clears the identifiers, state, time and unfilled count. Price, type, direction, quantity and
    /// security are left as they were.
    /// </summary>
    public static void ResetOrder(this Order order)
    {
        order.ExtId = 0;
        order.Id = string.Empty;
        order.State = OrderStates.None;
        order.Time = DateTime.MinValue;
        order.Unfilled = 0;
    }

    #endregion
}
