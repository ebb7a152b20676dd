/*
 * Extension helpers that read typed values from XML elements, map text codes to the feed's
 * security-type, currency and order-state enums, and build XML command strings for placing, moving
 * and cancelling orders. Reading goes through GetAttributeValue/GetElementValue, which return null
 * when the node is missing; their generic overloads then either return the caller's default or
 * hand the text to ParseValue. The order builders share one rule for the security id and use
 * IsForts to decide which fields to add.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using OBVENO.DataFeedsCore;
using OBVENO.Common;

internal static class XElementExtensions
{
	/// <summary>
	/// Returned by ToSecType for any market id it does not match.
	/// </summary>
	public static readonly SecType UnknownSecType = (SecType)(-1);

	/// <summary>
	/// Only a missing attribute yields the default; an attribute that is present but empty or
	/// malformed is still passed to ParseValue, which can throw.
	/// </summary>
	public static T GetAttributeValue<T>(this XElement e, string p, T defaultValue)
	{
		string attributeValue = e.GetAttributeValue(p);

		if (attributeValue == null)
			return defaultValue;

		return ParseValue<T>(attributeValue);
	}

	public static string GetAttributeValue(this XElement e, string p)
	{
		if (e == null)
			throw new ArgumentNullException("e");

		var att = e.Attribute(p);

		if (att == null)
			return null;

		return att.Value;
	}

	/// <summary>
	/// Same contract as the attribute overload, applied to the text of a child element.
	/// </summary>
	public static T GetElementValue<T>(this XElement e, string p, T defaultValue)
	{
		string attributeValue = e.GetElementValue(p);
		
		if (attributeValue == null)
			return defaultValue;

		return ParseValue<T>(attributeValue);
	}

	public static string GetElementValue(this XElement e, string p)
	{
		if (e == null)
			throw new ArgumentNullException("e");

		var att = e.Element(p);

		if (att == null)
			return null;

		return att.Value;
	}

	/// <summary>
	/// Looks up the child element named p, then reads that child's own attribute of the same name
	/// p; a missing child gives false.
	/// </summary>
	public static bool IsElementAttributeTrue(this XElement e, string p)
	{
		if (e == null)
			throw new ArgumentNullException("e");

		var att = e.Element(p);

		if (att == null)
			return false;
		
		return att.GetAttributeValue(p) == "true";
	}

	/// <summary>
	/// Dates accept four forms, tried in order. "today" gives today at midnight. A dd.MM.yyyy date
	/// gets the current time of day added. A bare time such as "9:05:00" gives today at 09:05:00.
	/// Anything else must match "ddd MMM dd HH:mm:ss yyyy", or ParseExact throws FormatException.
	/// </summary>
	public static T ParseValue<T>(object o)
	{
		var type = typeof (T);

		if (type == typeof (DateTime))
		{
			var s = (string)o;
		
			if (s == "today")
				return (T)(object)DateTime.Now.Date;

			DateTime res;

			if (!DateTime.TryParseExact(s, "dd.MM.yyyy", null, DateTimeStyles.None, out res))
			{
				TimeSpan time;

				if ((TimeSpan.TryParseExact(s, @"h\:mm\:ss", null, out time)) || (TimeSpan.TryParseExact(s, @"hh\:mm\:ss", null, out time)))
				{
					res = DateTime.Now.Date.Add(time);
				}
				else
					res = DateTime.ParseExact(s, "ddd MMM dd HH:mm:ss yyyy", null);
			}
			else
			{
				res = res.Add(DateTime.Now.TimeOfDay);
			}
			
			return (T)(object)res;
		}

		if (type == typeof(decimal))
			return (T)(object)decimal.Parse((string)o, NumberStyles.Any, CultureInfo.InvariantCulture);

		// Every other type goes through Convert.ChangeType with the invariant culture, so o must
		// be convertible to T.
		return (T)Convert.ChangeType(o, type, CultureInfo.InvariantCulture);
	}

	public static SecType ToSecType(this string marketId)
	{
		// Ids "1" and "2" both map to Stock and "4" maps to Future.
		switch (marketId)
		{
			case "1":
			case "2":
				return SecType.Stock;
			case "4":
				return SecType.Future;
		}

		return UnknownSecType;
	}

	public static Currencies ToCurrency(this string currency)
	{
		// Unrecognised codes, null included, fall back to RUB just as "SUR" does.
		switch (currency)
		{
			case "SUR":
				return Currencies.RUB;
			case "USD":
				return Currencies.USD;
			case "EUR":
				return Currencies.EUR;	
			default:
				return Currencies.RUB;
		}
	}

	public static OrderStates ToOrderState(this string state)
	{
		// Both "matched" and "cancelled" count as Done. "watching" and any unlisted state give
		// None.
		switch (state)
		{
			case "watching":
				return OrderStates.None;	
			case "active":
				return OrderStates.Active;
			case "matched":
				return OrderStates.Done;
			case "cancelled":
				return OrderStates.Done;
			case "forts_server":
			case "denied":
			case "inactive":
			case "tradeban":
			case "rejected":
			case "disabled":
			case "removed":
				return OrderStates.Failed;
		}

		return OrderStates.None;
	}

	public static bool IsForts(this Security sec) => sec.Exchange == TransaqConnector.AnswerDescription.NodeWhenNull;

	public static string BuildOrderKey(this Order order, bool withStop)
	{
		var sec = order.Security;
		// One particular exchange value is swapped for another string before it goes into the
		// security id. The other builders apply the same swap.
		var marketId = sec.Exchange == SampleStrings.SecurityDollarNotationMarketType ? SampleStrings.SecurityRateNotation : sec.Exchange;

		var res = "<command id=\"neworder\">";
		res += "<active_security_id>" + marketId + "_" + sec.Code + "_rus.eq.plaza2</active_security_id>\n";
		res = res + "<account_id>" + order.AccountID + "</account_id>\n";
		res += "<price>" + order.Price.ToInvString() + "</price>";
		res += "<quantity>" + order.QuantityToFill + "</quantity>";
		res += "<buysell>" + (order.Direction == OrderDirections.Buy ? "B" : "S") + "</buysell>";
		res += "<use_credit>false</use_credit>";

		// An expiry date is written only when IsForts holds for the security.
		if (order.ExpiryDate != null && IsForts(sec))
			res += "<expire_date>" + order.ExpiryDate.Value.Date + "</expire_date>";

		// withStop adds the hidden flag. It does not make this a stop order.
		if (withStop)
			res += "<hidden>1</hidden>";

		res += "</command>";

		return res;
	}

	public static string BuildOrderKeyCompact(this Order order, bool withStop)
	{
		var sec = order.Security;
		var marketId = sec.Exchange == SampleStrings.SecurityDollarNotationMarketType ? SampleStrings.SecurityRateNotation : sec.Exchange;

		var res = "<command id=\"neworder\">";
		res += "<active_security_id>" + marketId + "_" + sec.Code + "_rus.eq.plaza2</active_security_id>\n";
		res = res + "<account_id>" + order.AccountID + "</account_id>\n";
		// For securities that pass IsForts, buys are priced at the security's MaxPrice and sells
		// at its MinPrice, with is_by_price true. Other securities send no price and set
		// is_by_price false.
		if (IsForts(sec))
		{
			res += "<price>" + (order.Direction == OrderDirections.Buy ? sec.MaxPrice : sec.MinPrice).ToInvString() + "</price>";
			res += "<is_by_price>true</is_by_price>";
		}
		else
		{
			res += "<is_by_price>false</is_by_price>";
			res += "<use_credit>false</use_credit>";
		}
		res += "<quantity>" + order.QuantityToFill + "</quantity>";
		res += "<buysell>" + (order.Direction == OrderDirections.Buy ? "B" : "S") + "</buysell>";

		if (order.ExpiryDate != null && IsForts(sec))
			res += "<expire_date>" + order.ExpiryDate.Value.Date + "</expire_date>";

		if (withStop)
			res += "<hidden>1</hidden>";

		res += "</command>";

		return res;
	}

	/// <summary>
	/// Wraps the transaction id in a "cancel" command.
	/// </summary>
	public static string FormatLongValue(this long tId)
	{
		var res = "<command id=\"cancel\">";
		res += "<transactionid>" + tId + "</transactionid>";
		res += "</command>";

		return res;
	}	
	
	/// <summary>
	/// Same shape as FormatLongValue but with the "cancel_orders" command id.
	/// </summary>
	public static string FormatLongValueAlt(this long tId)
	{
		var res = "<command id=\"cancel_orders\">";
		res += "<transactionid>" + tId + "</transactionid>";
		res += "</command>";

		return res;
	}	

	/// <summary>
	/// Re-prices an existing order: the transaction id selects it, and the price and quantity are
	/// taken from this Order.
	/// </summary>
	public static string BuildOrderWithId(this Order order, long tId)
	{
		var res = "<command id=\"moveorder\">";
		res += "<transactionid>" + tId + "</transactionid>";
		res += "<price>" + order.Price.ToInvString() + "</price>";
		res += "<quantity>" + order.QuantityToFill + "</quantity>";
		res += "<moveflag>0</moveflag>";
		res += "</command>";

		return res;
	}
	
	public static string BuildStopOrderKey(this Order order, bool withStop)
	{
		string res = "<command id=\"newstoporder\">";
		
		var sec = order.Security;
		var marketId = sec.Exchange == SampleStrings.SecurityDollarNotationMarketType ? SampleStrings.SecurityRateNotation : sec.Exchange;

		res = res + "<active_security_id>" + marketId + "_" + sec.Code + "_rus.eq.plaza2</active_security_id>\n";
		res = res + "<account_id>" + order.AccountID + "</account_id>\n";
		res += "<buysell>" + (order.Direction == OrderDirections.Buy ? "B" : "S") + "</buysell>";

		if (order.ExpiryDate != null && IsForts(sec))
			res += "<expire_date>" + order.ExpiryDate.Value.Date + "</expire_date>";

		res += "<stoploss>";
		res += "<stop_loss_activationprice>" + order.TriggerPrice.ToInvString() + "</stop_loss_activationprice>";
		// A plain Stop sends is_by_price false and no order price. Any other type sends Price as
		// the order price after activation.
		res += order.Type == OrderTypes.Stop ? "<is_by_price>false</is_by_price>" : "<orderprice>" + order.Price.ToInvString() + "</orderprice>";
		res += "<quantity>" + order.QuantityToFill + "</quantity>";

		if (withStop)
			res += "<hidden>1</hidden>";

		res += "</stoploss>";
		res += "</command>";

		return res;
	}

	public static void ApplyLimitOrderXml(this Order defaultValue, XElement e)
	{
		// Any buysell other than "B", including a missing element, is read as Sell.
		defaultValue.Direction = e.GetElementValue("buysell") == "B" ? OrderDirections.Buy : OrderDirections.Sell;
		defaultValue.Price = e.GetElementValue("price", 0m);
		defaultValue.QuantityToFill = e.GetElementValue("quantity", 0);
		// A price of 0, which is also the result when the element is missing, marks the order as
		// Market.
		defaultValue.Type = defaultValue.Price == 0m ? OrderTypes.Market : OrderTypes.Limit;
		defaultValue.Comment = e.GetElementValue("board");
	}

	public static void ApplyStopOrderXml(this Order defaultValue, XElement e)
	{
		defaultValue.Direction = e.GetElementValue("buysell") == "B" ? OrderDirections.Buy : OrderDirections.Sell;
		defaultValue.TriggerPrice = e.GetElementValue("trigger", 0m);
		defaultValue.Price = e.GetElementValue("price", 0m);
		defaultValue.QuantityToFill = e.GetElementValue("quantity", 0);
		// Unfilled is set from the same quantity element as QuantityToFill, so a freshly read stop
		// order starts fully unfilled.
		defaultValue.Unfilled = e.GetElementValue("quantity", 0);
		// A zero price marks a plain Stop; any other price makes it StopLimit.
		defaultValue.Type = defaultValue.Price == 0m ? OrderTypes.Stop : OrderTypes.StopLimit;
		defaultValue.Comment = e.GetElementValue("board");
	}

	/// <summary>
	/// Joins the trigger and price texts with a space. A missing element contributes an empty
	/// string, so trigger "101.5" with no price gives "101.5 ".
	/// </summary>
	public static string GetPairKey(this XElement e)
	{
		var trigger = e.GetElementValue("trigger");
		var price = e.GetElementValue("price");

		return trigger + " " + price;
	}
}
