namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Linq;
	using System.Collections.Generic;

	using BLToolkit.Aspects;
	using BLToolkit.DataAccess;
	using BLToolkit.ComponentModel;

	/// <summary>
	/// Commission.
	/// </summary>
	[TableName("CommissionGroup")]
	public class CommissionGroup
	{
		public long Id { get; set; }

		/// <summary>
		/// Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Value.
		/// </summary>
		public decimal Value { get; set; }

		public override string ToString()
		{
			return string.Format("{0}: {1}", Name, Value);
		}
	}
}

namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Resources;

	/// <summary>
	/// Set of extension methods.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// To get volume for which order is executed.
		/// </summary>
		/// <param name="order">Order.</param>
		/// <returns>The filled quantity of the order.</returns>
		public static int Filled(this Order order)
		{
			// Relies on Unfilled never exceeding QuantityToFill; with 10 to fill and 4 unfilled
			// this returns 6.
			return order.QuantityToFill - order.Unfilled;
		}

		/// <summary>
		/// To get extended order state.
		/// </summary>
		/// <param name="order">Order.</param>
		/// <returns>Extended order state.</returns>
		public static OrderStatus Status(this Order order)
		{
			// States other than Active and Done fall through and leave the status as None.
			var status = OrderStatus.None;

			switch (order.State)
			{
				case OrderStates.Active:
				{
					// An active order with nothing filled is only placed; a fully filled but still
					// active order keeps None, because neither branch covers it.
					if (order.Filled() == 0)
						status = OrderStatus.Placed;
					else if (order.Filled() != order.QuantityToFill)
						status = OrderStatus.PartlyFilled;
					break;
				}

				case OrderStates.Done:
				{
					// A finished order with zero filled counts as canceled, whatever the reason it
					// finished.
					if (order.Filled() == 0)
						status = OrderStatus.Canceled;
					else if (order.Filled() == order.QuantityToFill)
						status = OrderStatus.Filled;
					else
						status = OrderStatus.PartlyFilled;
					break;
				}
			}

			return status;
		}

		/// <summary>
		/// To filter securities.
		/// </summary>
		/// <param name="securities">Security list.</param>
		/// <param name="filter">Securities filter.</param>
		/// <returns>Securities.</returns>
		public static IEnumerable<Security> Filter(this IEnumerable<Security> securities, SecurityFilter filter)
		{
			// An empty filter field turns into null, which switches that check off.
			var code = !string.IsNullOrEmpty(filter.Code) ? filter.Code.ToLowerInvariant() : null;
			var exchange = string.IsNullOrEmpty(filter.Exchange) ? null : filter.Exchange.ToLowerInvariant();

			return securities.Where(s =>
			{
				// A security with no code passes the code check, so blank codes never get filtered
				// out.
				if (code != null && !string.IsNullOrEmpty(s.Code) && !s.Code.ToLowerInvariant().Contains(code))
					return false;

				if (exchange != null && !string.IsNullOrEmpty(s.Exchange) && !s.Exchange.ToLowerInvariant().Contains(exchange))
					return false;

				return true;
			}).ToArray();
		}

		/// <summary>
		/// As Filter, and exactCode / exactExchange ask for the whole code / exchange (any case) instead of a part.
		/// </summary>
		public static IEnumerable<Security> Filter(this IEnumerable<Security> securities, SecurityFilter filter, bool exactCode, bool exactExchange)
		{
			bool Same(string value, string wanted) => string.IsNullOrEmpty(wanted) || string.IsNullOrEmpty(value) || string.Equals(value, wanted, StringComparison.InvariantCultureIgnoreCase);

			return securities.Filter(filter).Where(s => (!exactCode || Same(s.Code, filter.Code)) && (!exactExchange || Same(s.Exchange, filter.Exchange))).ToArray();
		}

		/// <summary>
		/// To get currency symbol.
		/// </summary>
		/// <param name="position">Position.</param>
		/// <returns>Currency symbol.</returns>
		public static string GetCurrencyString(this Position position)
		{
			// A position without a portfolio gets no symbol, the same as an unknown currency.
			if (position == null || position.Portfolio == null) return string.Empty;
			
			switch (position.Portfolio.Currency)
			{
				case Currencies.USD: return "$";
				// Roubles and any unlisted currency print with no symbol.
				case Currencies.RUB: return string.Empty;
				case Currencies.EUR: return "€";
				case Currencies.GBP: return "£";
				case Currencies.JPY: return "¥";
				default: return string.Empty;
			}
		}
	}

	/// <summary>
	/// Information about quotation table.
	/// </summary>
	public class MarketDepth : IEntity
	{
		/// <summary>
		/// Name of the <see cref="ECN"/> at which the level was detected.
		/// </summary>
		public string ECN;
		/// <summary>
		/// Price of the level.
		/// </summary>
		public decimal Price;
		/// <summary>
		/// Volume resting at the price level.
		/// </summary>
		public int Volume;
		/// <summary>
		/// Orders resting at the price level.
		/// </summary>
		public int OrdersCount;
		/// <summary>
		/// Time of order book depth snapshot moment.
		/// </summary>
		public DateTime Time;
		/// <summary>
		/// Depth type.
		/// </summary>
		public MarketDataType Type;

		/// <summary>
		/// Security for which <see cref="MarketDepth"/> is created.
		/// </summary>
		public Security Security;

		public EntityType EntityType => EntityType.MarketDepth;

		public override string ToString()
		{
			return string.Format("{0} {1} {2}/{3} {4}", Time, Type, Price, Volume, Security);
		}
	}
}
