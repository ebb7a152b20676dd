using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.DataFeedsCore;
using WebAPI;
using Order = WebAPI.Order;
using OrderStatus = WebAPI.OrderStatus;
using Trade = WebAPI.Trade;

internal static class NativeMethodHelper
{
    /// <summary>
    /// Each key is a plain exchange code. Item1 is the symbol root that ConvertToStandardCode
    /// produces for it, and Item2 is the second code that ConvertToCqgSymbol returns alongside it.
    /// Every Item1 in the table is distinct, so a reverse search by Item1 matches at most one
    /// entry.
    /// </summary>
    private static readonly Dictionary<string, Tuple<string, string>> _exchangeMapping = new Dictionary<string, Tuple<string, string>>
    {
        [@"CBT"] = new Tuple<string, string>(@"@CBT", @"CBOT"),
        [@"CME"] = new Tuple<string, string>(@"@CME", @"CME"),
        [@"NYMEX"] = new Tuple<string, string>(@"@NYMEX", @"NYMEX"),
        [@"LME"] = new Tuple<string, string>(@"@LME", @"LME"),
        [@"NYBOT"] = new Tuple<string, string>(@"@NYBOT", @"LME"),
        [@"ASX"] = new Tuple<string, string>(@"@ASX", @"NYBOT"),
        [@"CFE"] = new Tuple<string, string>(@"$CFE", @"ASX"),
        [@"COMEX"] = new Tuple<string, string>(@"@COMEX", @"CFE"),
        [@"CME_HICAGO"] = new Tuple<string, string>(@"@CME_HICAGO", @"DCE"),
        [@"DCE"] = new Tuple<string, string>(@"@DCE", @"EUREX"),
        [@"EUREX"] = new Tuple<string, string>(@"@EUREX", @"EUREX"),
        [@"HKF"] = new Tuple<string, string>(@"@HKF", @"EUREX"),
        [@"LIFFE"] = new Tuple<string, string>(@"@LIFFE", @"EUREX"),
        [@"MGE"] = new Tuple<string, string>(@"@MGE", @"EUREX"),
        [@"MGEX"] = new Tuple<string, string>(@"@MGEX", @"EUREX"),
        [@"MATIF"] = new Tuple<string, string>(@"@MATIF", @"EUREX"),
        [@"MSE"] = new Tuple<string, string>(@"@MSE", @"EUREX"),
        [@"FTI"] = new Tuple<string, string>(@"@FTI", @"EUREX"),
        [@"NYBOT_NYCE"] = new Tuple<string, string>(@"@NYBOT_NYCE", @"LME"),
        [@"OMS"] = new Tuple<string, string>(@"@OMS", @"HKF"),
        [@"OSAKA"] = new Tuple<string, string>(@"@OSAKA", @"LIFFE"),
        [@"CONF"] = new Tuple<string, string>(@"@CONF", @"LIFFE"),
        [@"SGX"] = new Tuple<string, string>(@"@SGX", @"LIFFE"),
        [@"IPE"] = new Tuple<string, string>(@"@IPE", @"MGE"),
        [@"TFEX"] = new Tuple<string, string>(@"@TFEX", @"MGE"),
        [@"TSE"] = new Tuple<string, string>(@"@TSE", @"LME"),
        [@"TOCOM"] = new Tuple<string, string>(@"@TOCOM", @"LME"),
        [@"MX"] = new Tuple<string, string>(@"@MX", @"LME"),
        [@"TFX"] = new Tuple<string, string>(@"@TFX", @"CBOT"),
        [@"TFX_FX"] = new Tuple<string, string>(@"@TFX_FX", @"LME"),
        [@"ICE_US"] = new Tuple<string, string>(@"@ICE_US", @"LME"),
        [@"IIFCME"] = new Tuple<string, string>(@"@IIFCME", @"LME"),
        [@"NSE"] = new Tuple<string, string>(@"@NSE", @"MATIF"),
        [@"NGMX"] = new Tuple<string, string>(@"@NGMX", @"MSE"),
        [@"BCBOT"] = new Tuple<string, string>(@"@CBCBOT", @"CME"),
        [@"BCME"] = new Tuple<string, string>(@"@CBCME", @"MSE"),
        [@"BNYMEX"] = new Tuple<string, string>(@"@CBNYMEX", @"MSE"),
        [@"BYFX"] = new Tuple<string, string>(@"@YBYFX", @"CME"),
        [@"BCCFX"] = new Tuple<string, string>(@"@CBCCFX", @"MSE"),
        [@"BFX"] = new Tuple<string, string>(@"@XBFX", @"CME"),
        [@"BETF"] = new Tuple<string, string>(@"@EBETF", @"CME"),
        [@"BCSX"] = new Tuple<string, string>(@"@CBCSX", @"LME"),
        [@"BECBOT"] = new Tuple<string, string>(@"@ECBECBOT", @"MSE"),
        [@"BECME"] = new Tuple<string, string>(@"@ECBECME", @"FTI"),
        [@"BENYMEX"] = new Tuple<string, string>(@"@ECBENYMEX", @"EUREX"),
        [@"OPRA"] = new Tuple<string, string>(@"OPRA", @"OMS"),
        [@"CFED"] = new Tuple<string, string>(@"CFED", @"EUREX"),
        [@"CFEI"] = new Tuple<string, string>(@"@ICFEI", @"EUREX"),
        [@"MFEU"] = new Tuple<string, string>(@"MFEU", @"MGE"),
    };

    /// <summary>
    /// The raw uint is cast straight to the enum. Only MKT, LMT, STP and STL map; any other value
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static OrderTypes ConvertOrderType(this Order order)
    {
        switch ((Order.OrderType)order.order_type)
        {
            case Order.OrderType.MKT: return OrderTypes.Market;
            case Order.OrderType.LMT: return OrderTypes.Limit;
            case Order.OrderType.STP: return OrderTypes.Stop;
            case Order.OrderType.STL: return OrderTypes.StopLimit;
        }
        throw new ArgumentOutOfRangeException();
    }

    public static OrderDirections ConvertOrderDirection(this Order order)
    {
        switch ((Order.Side)order.side)
        {
            case Order.Side.BUY: return OrderDirections.Buy;
            case Order.Side.SELL: return OrderDirections.Sell;
        }

        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Reverses DurationToCqgType. FAK and FOK both become DateTime.MinValue, which maps back to
    /// FOK, so FAK does not survive a round trip. ATO and ATC become null and return as GTC.
    /// </summary>
    public static DateTime? ConvertDt(this Order order)
    {
        switch ((Order.Duration)order.duration)
        {
            case Order.Duration.DAY: return DateTime.Today;
            case Order.Duration.GTC: return null;
            // good_thru_date holds the tick count that ToCqgTime wrote, so wrapping it in a
            // DateTime restores the same date.
            case Order.Duration.GTD: return new DateTime(order.good_thru_date);
            case Order.Duration.GTT: return new DateTime(order.good_thru_utc_time);
            case Order.Duration.FAK: return default(DateTime);
            case Order.Duration.FOK: return default(DateTime);
            case Order.Duration.ATO: return null;
            case Order.Duration.ATC: return null;
        }

        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Collapses the WebAPI statuses into four platform states. Transitional statuses count as
    /// Pending, and the three terminal outcomes count as Done. Any status not listed here throws.
    /// </summary>
    public static OrderStates ConvertState(this OrderStatus orderStatus)
    {
        switch ((OrderStatus.Status)orderStatus.status)
        {
            case OrderStatus.Status.IN_TRANSIT:
            case OrderStatus.Status.IN_CANCEL:
            case OrderStatus.Status.IN_MODIFY:
            case OrderStatus.Status.SUSPENDED:
                return OrderStates.Pending;
            case OrderStatus.Status.WORKING:
            case OrderStatus.Status.ACTIVEAT:
                return OrderStates.Active;
            case OrderStatus.Status.REJECTED:
            case OrderStatus.Status.DISCONNECTED:
                return OrderStates.Failed;
            case OrderStatus.Status.EXPIRED:
            case OrderStatus.Status.CANCELLED:
            case OrderStatus.Status.FILLED:
                return OrderStates.Done;
        }

        throw new ArgumentOutOfRangeException();
    }

    public static OrderDirections ConvertDirection(this Trade trade)
    {
        switch ((Order.Side)trade.side)
        {
            case Order.Side.BUY: return OrderDirections.Buy;
            case Order.Side.SELL: return OrderDirections.Sell;
        }

        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// The comparisons on the nullable ExpiryDate are lifted, so a null value fails the Today and
    /// MinValue tests and falls through to the null check. Any other date, past or future, becomes
    /// GTD.
    /// </summary>
    public static Order.Duration DurationToCqgType(this OBVENO.DataFeedsCore.Order order)
    {
        if (order.ExpiryDate == DateTime.Today)
            return Order.Duration.DAY;

        if (order.ExpiryDate == null)
            return Order.Duration.GTC;

        if (order.ExpiryDate == DateTime.MinValue)
            return Order.Duration.FOK;

        return Order.Duration.GTD;
    }

    public static Order.OrderType TypeToCqgType(this OBVENO.DataFeedsCore.Order order)
    {
        switch (order.Type)
        {
            case OrderTypes.Limit:
                return Order.OrderType.LMT;
            case OrderTypes.Market:
                return Order.OrderType.MKT;
            case OrderTypes.Stop:
                return Order.OrderType.STP;
            case OrderTypes.StopLimit:
                return Order.OrderType.STL;
        }

        throw new ArgumentOutOfRangeException();
    }

    public static Order.Side DirectionToCqgType(this OBVENO.DataFeedsCore.Order order)
    {
        switch (order.Direction)
        {
            case OrderDirections.Buy:
                return Order.Side.BUY;
            case OrderDirections.Sell:
                return Order.Side.SELL;
        }

        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Returns ticks only in the case where DurationToCqgType answers GTD. Day, GTC and FOK orders
    /// send 0.
    /// </summary>
    public static long ToCqgTime(this OBVENO.DataFeedsCore.Order order)
    {
        if (order.ExpiryDate != null &&
            order.ExpiryDate != DateTime.MinValue &&
            order.ExpiryDate != DateTime.Today)
        {
            return order.ExpiryDate.Value.Ticks;
        }

        return 0;
    }

    /// <summary>
    /// Builds an outgoing order whose duration and good_thru_date come from the same ExpiryDate, so
    /// the two always agree.
    /// </summary>
    public static Order ToCqgOrder(this OBVENO.DataFeedsCore.Order order, int accountId, uint contractId, DateTime server)
    {
        return new Order
        {
            account_id = accountId,
            contract_id = contractId,
            when_utc_time = (long)(DateTime.UtcNow - server).TotalMilliseconds,
            cl_order_id = order.ExtId.ToInvString(),
            order_type = (uint)order.TypeToCqgType(),
            duration = (uint)order.DurationToCqgType(),
            good_thru_date = order.ToCqgTime(),
            side = (uint)order.DirectionToCqgType(),
            limit_price = (int)(order.Price / order.Security.PriceMultiplier),
            stop_price = (int)(order.TriggerPrice / order.Security.PriceMultiplier),
            qty = (uint)order.QuantityToFill,
            is_manual = true
        };
    }

    public static string ConvertToStandardCode(this SecurityFilter securityFilter)
    {
        if (securityFilter == null)
            throw new ArgumentNullException(nameof(securityFilter));

        if (string.IsNullOrEmpty(securityFilter.Code))
            return string.Empty;

        // The key check comes first so that a four-plus-letter exchange code like "COMEX" is not
        // split into "COM" and "EX".
        if (securityFilter.Code.Length >= 4 && !_exchangeMapping.ContainsKey(securityFilter.Code))
        {
            var code = securityFilter.Code.Substring(0, securityFilter.Code.Length - 2);
            var month = securityFilter.Code.Substring(securityFilter.Code.Length - 2);
            if (_exchangeMapping.ContainsKey(code))
            {
                return _exchangeMapping[code].Item1 + month;
            }
        }

        return securityFilter.Code;
    }

    public static Tuple<string, string> ConvertToCqgSymbol(this string securityCode)
    {
        if (securityCode == null)
            throw new ArgumentNullException(nameof(securityCode));

        if (string.IsNullOrEmpty(securityCode))
            return new Tuple<string, string>(string.Empty, string.Empty);

        // Short codes are matched whole, without splitting off two characters, so "@MX" yields
        // ("MX", "LME").
        if (securityCode.Length < 4)
        {
            var pair = _exchangeMapping.FirstOrDefault(pair2 => pair2.Value.Item1 == securityCode);
            // FirstOrDefault on the dictionary returns a default KeyValuePair when nothing
            // matches, and its null Key marks the miss.
            if (pair.Key != null)
            {
                return new Tuple<string, string>(pair.Key, pair.Value.Item2);
            }

            return new Tuple<string, string>(securityCode, string.Empty);
        }

        var originalCode = securityCode.Substring(0, securityCode.Length - 2);
        var month = securityCode.Substring(securityCode.Length - 2);
        var keyValuePair = _exchangeMapping.FirstOrDefault(pair2 => pair2.Value.Item1 == originalCode);
        if (keyValuePair.Key != null)
        {
            return new Tuple<string, string>(keyValuePair.Key + month, keyValuePair.Value.Item2);
        }

        return new Tuple<string, string>(securityCode, string.Empty);
    }

    /// <summary>
    /// Runs the action only for a non-null object, so a null target is silently skipped.
    /// </summary>
    public static void SafeObjectAction<T>(this T obj, Action<T> action) where T : class
    {
        if (obj == null)
            return;

        action(obj);
    }

    /// <summary>
    /// An empty collection returns without invoking the action. Otherwise the action runs once per
    /// element, in enumeration order.
    /// </summary>
    public static void SafeCollectionAction<T>(this ICollection<T> obj, Action<T> action)
    {
        if (obj.Count == 0)
            return;
        foreach (var t in obj)
            action(t);
    }

    /// <summary>
    /// Parses the name case-insensitively into the Currencies enum. Any string that does not parse,
    /// including null, throws ArgumentException with the input quoted in the message.
    /// </summary>
    public static Currencies ConvertCurrency(this string currency)
    {
        Currencies result;
        if (!Enum.TryParse(currency, true, out result))
            throw new ArgumentException(string.Format("CQG DataFid ConvertCurrency Error -> '{0}'", currency));

        return result;
    }
}
