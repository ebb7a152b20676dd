/*
 * Part of the trading core that routes incoming trades and position updates to the order groups
 * stored in orderGroups, which are keyed by a pair of strings. It also resolves a
 * connector-specific security for a portfolio and runs the startup connection pass. Most of the
 * nested classes only carry captured values so their instance methods can serve as LINQ
 * predicates, selectors or callbacks.
 */
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Strategies;
using OBVENO.Types;

using SyveFen.ConnectionWindows;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartWindows
{
	public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
	{
		/// <summary>
		/// Each order group whose orders include the trade's order is asked for its own copy of the
		/// trade. When it returns one, that trade goes through HandleMyTrades and the group's
		/// current position through UpdatePositions. Groups that return null are skipped.
		/// </summary>
		private void HandleTrade(MyTrade trade)
		{
			TradeContext context = new TradeContext();
			context.Trade = trade;
			IEnumerable<KeyValuePair<Tuple<string, string>, OrderGroup>> source = orderGroups.Where<KeyValuePair<Tuple<string, string>, OrderGroup>>(context.MatchesTrade);
			foreach (KeyValuePair<Tuple<string, string>, OrderGroup> item in source)
			{
				OrderGroup accountStrategy = item.Value;
				MyTrade myTrade = accountStrategy.FindTrade(context.Trade);
				if (myTrade != null)
				{
					HandleMyTrades(new MyTrade[1] { myTrade }, null);
					UpdatePositions(new Position[1] { accountStrategy.CurrentPosition() }, null);
				}
			}
		}

		private void HandlePositionUpdate(Position position)
		{
			PositionTracker tracker = new PositionTracker();
			// The key joins AccountID and SecurityId with no separator, so "A1" and "ES" give
			// "A1ES".
			tracker.Symbol = position.AccountID + position.SecurityId;
			foreach (KeyValuePair<Tuple<string, string>, OrderGroup> item in orderGroups.Where<KeyValuePair<Tuple<string, string>, OrderGroup>>(tracker.MatchesSymbolSet))
			{
				item.Value.AddPosition(position);
			}
		}

		/// <summary>
		/// Three lookups run in order: the instrument state for the security, then the connector
		/// serving the portfolio, then that instrument's security for the connector. The first
		/// lookup that yields null throws InvalidOperationException with a formatted message, so
		/// callers receive either a non-null security or an exception.
		/// </summary>
		private Security ResolveSecurity(Portfolio portfolio, Security security)
		{
			Instrument2 instrument = SecurityStates.TryGetValue(security);
			if (instrument == null)
			{
				throw new InvalidOperationException(string.Format(ResourceStrings.LookupString(-1879453264), security.SecurityId));
			}
			IDataFeedConnector dataFeedConnector = FindConnector(portfolio);
			if (dataFeedConnector == null)
			{
				throw new InvalidOperationException(string.Format(ResourceStrings.LookupString(-1879453284), portfolio.AccountID));
			}
			Security result = instrument.GetSecurities().TryGetValue(dataFeedConnector);
			if (result == null)
			{
				throw new InvalidOperationException(string.Format(ResourceStrings.LookupString(-1879453319), security.SecurityId, portfolio.AccountID));
			}
			return result;
		}

		public override string ToString()
		{
			return ResourceStrings.LookupString(-1879453367);
		}

		private static bool SupportsTrading(IDataFeedConnector connector)
		{
			return connector.IsSupportedTradingFunctions;
		}

		private static bool GetConnectedState(IDataFeedConnector connector)
		{
			return connector.IsConnected;
		}

		private void OnConnectionChanged(bool connected)
		{
			UpdateRussianMarketFlag();
		}

		private static bool IsOrderActive(Order order)
		{
			// Every status except None counts as active.
			return order.Status() != OrderStatus.None;
		}

		private static Portfolio GetOrderPortfolio(Order order)
		{
			return order.Portfolio;
		}

		private static List<Security> GetSubscribedSecurities(IDataFeedConnector connector)
		{
			return new List<Security>();
		}

		/// <summary>
		/// True only for a connected connector of one of the two checked connector types. Every
		/// other connector gives false.
		/// </summary>
		private static bool IsRithmicConnected(IDataFeedConnector connector)
		{
			if (connector is RithmicConnector.RithmicConnector)
			{
				return connector.IsConnected;
			}
			return connector is RithmicPlusConnector.RithmicPlusConnector && connector.IsConnected;
		}

		/// <summary>
		/// The object parameter is unused, which fits a timer or thread-pool callback signature.
		/// </summary>
		private void ConnectOnStartup(object state)
		{
			List<IConnectionParams> list;
			lock (connectionParams)
			{
				// Copying the list under the lock lets the Connect calls below run without holding
				// it and keeps them unaffected by concurrent edits to connectionParams.
				list = connectionParams.GetRange(0, connectionParams.Count);
			}
			if (AppSession.IsAutoConnect())
			{
				return;
			}
			// An exception from one entry is swallowed, so the remaining entries are still tried.
			foreach (IConnectionParams item in list)
			{
				try
				{
					if (item.ConnectOnStartUp)
					{
						Connect(item);
					}
				}
				catch
				{
				}
			}
		}

		private static bool HasUnlockedAccount(Portfolio portfolio)
		{
			// A portfolio with no accounts gives false whatever its lock state.
			if (portfolio.Accounts.Count > 0)
			{
				return !portfolio.IsLocked;
			}
			return false;
		}

		private sealed class TradeContext
		{
			public MyTrade Trade;

			public bool MatchesTrade(KeyValuePair<Tuple<string, string>, OrderGroup> pair)
			{
				OrderGroup value = pair.Value;
				return value.ContainsOrder(Trade.Order);
			}
		}

		private sealed class SecurityPortfolioFilter
		{
			public Security Security2;
			public Portfolio Portfolio2;

			public bool MatchesSecurityPortfolio(IStrategy strategy)
			{
				return strategy.Security == Security2 && strategy.Portfolio == Portfolio2;
			}
		}

		private sealed class OrderMatchContext
		{
			public Order Order;

			public bool MatchesExtId(Order order)
			{
				return order.ExtId == Order.ExtId;
			}

			public bool MatchesId(Order order)
			{
				return order.Id == Order.Id;
			}
		}

		private sealed class SearchContext
		{
			public TradingCore Owner;
			public SecurityFilter Filter;

			public bool MatchesCode(Security security)
			{
				return security.Code == Filter.Code;
			}
		}

		private sealed class ConnectionMatcher
		{
			public SpreadCalculator Info;

			public bool MatchesInstrument(NetPositionSecurity security)
			{
				return security.Instrument == Info.Name;
			}
		}

		private sealed class SearchRequest
		{
			public SearchContext Owner;
			public IDataFeedConnector Connector;

			/// <summary>
			/// Results are used only when they come from the filter object the owner currently
			/// holds. The sequence is copied to an array once so it is not enumerated twice. Depth
			/// is subscribed only for an error-free result with exactly one security, so two
			/// matches subscribe to nothing.
			/// </summary>
			public void OnFilterResult(SecurityFilter filter, Exception error, IEnumerable<Security> securities)
			{
				if (Owner.Filter != filter)
				{
					return;
				}
				Security[] obj = (securities as Security[] ?? securities.ToArray());
				Owner.Owner.securityFilterHandlers.SafeInvoke(Owner.Filter, error, obj);
				if (error == null && obj.Count() == 1)
				{
					Connector.SubscribeToMarketData(obj.First(), SubscriptionType.Depth);
				}
			}
		}

		private sealed class FirstOrderMatcher
		{
			public OcoMatchContext Owner;
			public GroupMatchScope Context;
			public Pair<Order, Order> Pair;

			public bool IsFirstOrder(Order order)
			{
				return order == Pair.First;
			}
		}

		private sealed class CancelState
		{
			public TradingCore Owner;
			public Order Order;

			/// <summary>
			/// The key argument is ignored. The group is built from the captured order's portfolio
			/// and security, which fits a get-or-add factory.
			/// </summary>
			public OrderGroup CreateTrackedOrder(Tuple<string, string> key)
			{
				return new OrderGroup(Owner, Order.Portfolio, Order.Security);
			}
		}

		private sealed class OcoMatchContext
		{
			public GroupMatchScope Group;
			public Order Target;

			/// <summary>
			/// MatchesFirst and FirstIsTarget run the same test, as do MatchesSecond and
			/// SecondIsTarget. All of them compare with the == operator.
			/// </summary>
			public bool MatchesFirst(Pair<Order, Order> pair)
			{
				return pair.First == Target;
			}

			public bool MatchesSecond(Pair<Order, Order> pair)
			{
				return pair.Second == Target;
			}

			public bool MatchesOrder(Order order)
			{
				return order == Target;
			}

			public bool FirstIsTarget(Pair<Order, Order> pair)
			{
				return pair.First == Target;
			}

			public bool SecondIsTarget(Pair<Order, Order> pair)
			{
				return pair.Second == Target;
			}
		}

		private sealed class PortfolioGroupFilter
		{
			public AccountGroupKey Key;
			public PortfolioGroup Group;

			public bool MatchesAccount(Portfolio portfolio)
			{
				return portfolio.AccountID == Group.AccountId;
			}
		}

		private sealed partial class PositionFilter
		{
			public Position Position;
		}
	}
}
