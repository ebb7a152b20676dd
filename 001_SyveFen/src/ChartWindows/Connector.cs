/*
 * Helper types for the trading core. OrderFillMatcher gathers trades per order and, once every
 * order in its group is done and fully covered by its trades, merges them into one volume-weighted
 * trade for the group's order. PortfolioGroupFilter and OrderQuery hold a target so their instance
 * methods can act as predicates. ConnectWaiter lets a connecting thread block on an AutoResetEvent
 * until a callback records success or an error and sets it.
 */
#region Using declarations

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;

#endregion

namespace ChartWindows
{
	public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
	{
		#region Nested types

		private sealed partial class OrderGroup
		{
			internal sealed partial class OrderFillMatcher
			{
				#region Public methods

				/// <summary>
				/// Each call stores the trade under its order before any check, so trades build up
				/// across calls even when false is returned. Filled quantity is QuantityToFill
				/// minus Unfilled and must equal the summed volumes recorded for that order.
				/// </summary>
				public bool TryAggregateTrade(MyTrade trade)
				{
					var order = trade.Order;
					var filled = order.QuantityToFill - order.Unfilled;
					var localTrades = tradesByOrder.SafeGet(trade.Order, createTradeList ?? (createTradeList = CreateTradeList));
					localTrades.Add(trade);

					if (order.State != OrderStates.Done || filled != localTrades.Sum(getTradeVolume ?? (getTradeVolume = GetTradeVolume)))
						return false;

					// Every order of the group needs its own trade list, and each must be Done and
					// fully covered, before aggregation happens.
					if (orders.Count != tradesByOrder.Count || !orders.All(IsFullyFilledFromTrades))
						return false;

					var tradesPrice = 0m;
					var volume = 0m;

					// For example, trades of 10 at 100 and 30 at 104 give (1000 + 3120) / 40 =
					// 103.1 as the merged price. A zero total volume yields price 0 instead of
					// dividing by zero.
					foreach (var t in tradesByOrder.SelectMany(dx => dx.Value))
					{
						tradesPrice += t.Price * t.Volume;
						volume += t.Volume;
					}

					var tr = new MyTrade
					{
						Portfolio = GetOrder().Portfolio,
						Security = GetOrder().Security,
						Order = GetOrder(),
						OrderDirection = GetOrder().Direction,
						Time = trade.Time,
						Price = volume != 0 ? tradesPrice / volume : 0,
						Volume = GetOrder().QuantityToFill,
					};

					SetTrade(tr);

					return true;
				}

				#endregion

				#region Private methods

				/// <summary>
				/// The delegates are created on first use and kept in static fields, so later calls
				/// reuse them rather than converting the method groups again.
				/// </summary>
				private static Func<Order, List<MyTrade>> createTradeList;
				private static Func<MyTrade, int> getTradeVolume;
				private static Func<MyTrade, int> getTradeQuantity;

				private static bool IsNotFilled(Order order)
				{
					return order.State != OrderStates.Done;
				}

				private static List<MyTrade> CreateTradeList(Order order)
				{
					return new List<MyTrade>();
				}

				private static int GetTradeVolume(MyTrade trade)
				{
					return trade.Volume;
				}

				private bool IsFullyFilledFromTrades(Order order)
				{
					if (order.State != OrderStates.Done)
						return false;

					var filled = order.QuantityToFill - order.Unfilled;
					var localTrades = tradesByOrder[order];

					return filled == localTrades.Sum(getTradeQuantity ?? (getTradeQuantity = GetTradeQuantity));
				}

				private static int GetTradeQuantity(MyTrade trade)
				{
					return trade.Volume;
				}

				#endregion
			}

			internal sealed class PortfolioGroupFilter
			{
				public Position TargetPosition;

				public bool MatchesAccount(PortfolioGroup group)
				{
					return group.AccountId == TargetPosition.AccountID;
				}
			}

			internal sealed class OrderQuery
			{
				public Order TargetOrder;

				public bool MatchesOrder(KeyValuePair<Order, OrderFillMatcher> pair)
				{
					// Uses reference identity, so a different Order object with equal data does
					// not match.
					return ReferenceEquals(pair.Value.GetOrder(), TargetOrder);
				}
			}
		}

		private sealed class ConnectWaiter
		{
			public AutoResetEvent ReadySignal;
			public string ErrorMessage;
			public IDataFeedConnector Connector;

			public void Signal()
			{
				ReadySignal.Set();
			}

			public void Complete()
			{
				if (ErrorMessage == string.Empty)
					ErrorMessage = ResourceStrings.LookupString(-1879453798);

				ReadySignal.Set();
			}

			/// <summary>
			/// Keeps only the exception text and wakes the waiting thread.
			/// </summary>
			public void Fail(Exception e)
			{
				ErrorMessage = e.Message;
				ReadySignal.Set();
			}

			/// <summary>
			/// The object parameter gives a callback signature and is ignored. Any exception from
			/// Disconnect is swallowed.
			/// </summary>
			public void DisconnectQuietly(object state)
			{
				try
				{
					Connector.Disconnect();
				}
				catch
				{
				}
			}
		}

		private sealed class OrderContext
		{
			public Portfolio TargetPortfolio;
		}

		public enum TradingCoreConnectionState
		{
			Connected = 0,
			Disconnected = 1,
		}

		#endregion
	}
}
