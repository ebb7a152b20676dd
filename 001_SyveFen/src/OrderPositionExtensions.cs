/*
 * Builds one-line display strings for orders and positions from looked-up resource format strings.
 */
using System;
using OBVENO.DataFeedsCore;

public static class OrderPositionExtensions
{
	public static string FormatOrder(this Order order)
	{
		// Stays empty for order types other than limit, stop and stop-limit; stop-limit shows both
		// the limit price and the trigger price, separated by a second looked-up string.
		string text = string.Empty;
		if (order.Type == OrderTypes.Limit)
		{
			text = ResourceStrings.LookupString(-1879492972) + order.Price;
		}
		if (order.Type == OrderTypes.Stop)
		{
			text = ResourceStrings.LookupString(-1879492972) + order.TriggerPrice;
		}
		if (order.Type == OrderTypes.StopLimit)
		{
			text = string.Concat(new string[]
			{
				ResourceStrings.LookupString(-1879492972),
				Convert.ToString(order.Price),
				ResourceStrings.LookupString(-1879445994),
				Convert.ToString(order.TriggerPrice)
			});
		}
		// Arguments go in this order: direction, type, security code (or SecurityId when Security
		// is null), price text, quantity to fill.
		return string.Format(ResourceStrings.LookupString(-1879492967), new object[]
		{
			order.Direction,
			order.Type,
			(order.Security != null) ? order.Security.Code : Convert.ToString(order.SecurityId),
			text,
			order.QuantityToFill
		});
	}

	public static string FormatPosition(this Position position)
	{
		// Zero volume keeps this default text. A negative volume is shown as its absolute value
		// after a different prefix, so -5 shows as 5.
		string text = ResourceStrings.LookupString(-1879453434);
		if (position.Volume > 0)
		{
			text = ResourceStrings.LookupString(-1879492996) + position.Volume;
		}
		if (position.Volume < 0)
		{
			text = ResourceStrings.LookupString(-1879493024) + (-position.Volume);
		}
		return string.Format(ResourceStrings.LookupString(-1879493037), position.Security.Code, text);
	}
}
