namespace OBVENO.SmartCOMConnector
{
	using System;

	using OBVENO.DataFeedsCore;

	using SmartCOM3Lib;

	/// <summary>
	/// Turns SmartCOM's order enums into the platform's and back.
	/// </summary>
	internal static class OrderEnumMappings
	{
		/// <summary>
		/// Pending is None (ignored); a rejected order is Failed; cancelled and expired orders are Done.
		/// </summary>
		public static OrderStates ToOrderStates(StOrder_State state)
		{
			switch (state)
			{
				case StOrder_State.StOrder_State_Pending:
					return OrderStates.None;
				case StOrder_State.StOrder_State_Open:
				case StOrder_State.StOrder_State_Partial:
					return OrderStates.Active;
				case StOrder_State.StOrder_State_SystemReject:
				case StOrder_State.StOrder_State_ContragentReject:
					return OrderStates.Failed;
				default:
					return OrderStates.Done;
			}
		}

		public static OrderTypes ToOrderTypes(StOrder_Type type)
		{
			switch (type)
			{
				case StOrder_Type.StOrder_Type_Market: return OrderTypes.Market;
				case StOrder_Type.StOrder_Type_Limit: return OrderTypes.Limit;
				case StOrder_Type.StOrder_Type_Stop: return OrderTypes.Stop;
				case StOrder_Type.StOrder_Type_StopLimit: return OrderTypes.StopLimit;
				default: return OrderTypes.Unknown;
			}
		}

		public static StOrder_Type ToStOrderType(OrderTypes type)
		{
			switch (type)
			{
				case OrderTypes.Market: return StOrder_Type.StOrder_Type_Market;
				case OrderTypes.Limit: return StOrder_Type.StOrder_Type_Limit;
				case OrderTypes.Stop: return StOrder_Type.StOrder_Type_Stop;
				case OrderTypes.StopLimit: return StOrder_Type.StOrder_Type_StopLimit;
				default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		/// <summary>Short sells and covers buy back.</summary>
		public static OrderDirections ToOrderDirections(StOrder_Action action)
		{
			return action == StOrder_Action.StOrder_Action_Buy || action == StOrder_Action.StOrder_Action_Cover ? OrderDirections.Buy : OrderDirections.Sell;
		}

		public static TradeDirection ToTradeDirection(StOrder_Action action)
		{
			switch (action)
			{
				case StOrder_Action.StOrder_Action_Buy:
				case StOrder_Action.StOrder_Action_Cover:
					return TradeDirection.Buy;
				case StOrder_Action.StOrder_Action_Sell:
				case StOrder_Action.StOrder_Action_Short:
					return TradeDirection.Sell;
				default:
					return TradeDirection.Unknown;
			}
		}

		public static StOrder_Action ToStOrderAction(OrderDirections direction)
		{
			return direction == OrderDirections.Buy ? StOrder_Action.StOrder_Action_Buy : StOrder_Action.StOrder_Action_Sell;
		}

		/// <summary>No expiry is good till cancelled; any expiry date is a day order.</summary>
		public static StOrder_Validity ToStOrderValidity(DateTime? expiryDate)
		{
			return expiryDate == null ? StOrder_Validity.StOrder_Validity_Gtc : StOrder_Validity.StOrder_Validity_Day;
		}

		public static DateTime? ToNullableDate(StOrder_Validity validity)
		{
			return validity == StOrder_Validity.StOrder_Validity_Day ? DateTime.Today : (DateTime?)null;
		}

		/// <summary>By the start of the class code: futures, options, shares, currencies.</summary>
		public static SecType ToSecType(string secClass)
		{
			var c = (secClass ?? string.Empty).ToLowerInvariant();

			if (c.StartsWith("fut"))
				return SecType.Future;
			if (c.StartsWith("opt"))
				return SecType.Option;
			if (c.StartsWith("sh") || c.StartsWith("stock"))
				return SecType.Stock;
			if (c.StartsWith("cur") || c.StartsWith("fx"))
				return SecType.Forex;

			return SecType.Unknown;
		}
	}
}
