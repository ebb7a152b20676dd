/*
 * Holds the state of a trading hub that acts as an IDataFeedConnector: lists of orders, trades,
 * portfolios, positions, securities and connectors, plus dictionaries keyed by account, by
 * security and by strategy. The methods here do not touch those collections. They manage
 * subscriptions, each event accessor or Add/Remove method updating one private multicast delegate
 * field. Every update uses the same lock-free compare-and-swap loop, so subscribers can be added
 * or removed from any thread without taking syncRoot and without losing a concurrent change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Indicators;
using OBVENO.Strategies;
using OBVENO.Types;
using SyveFen.ConnectionWindows;

namespace ChartWindows
{
	public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
	{
		/// <summary>
		/// Starts false, like isLoggedIn, isStarting, isStopping and isReloading, since bool fields
		/// default to false.
		/// </summary>
		private bool isStarted;

		private bool isLoggedIn;

		/// <summary>
		/// These collections are created once per instance and readonly keeps each reference fixed,
		/// while their contents can still change. The plain List and Dictionary fields are not
		/// thread-safe on their own, unlike the SyncDictionary fields.
		/// </summary>
		private readonly List<Order> activeOrders = new List<Order>();
		private readonly SyncDictionary<string, IDataFeedConnector> connectorsByAccount = new SyncDictionary<string, IDataFeedConnector>();
		private readonly Dictionary<SpreadCalculator, NetPositionSecurity> itemsByKey = new Dictionary<SpreadCalculator, NetPositionSecurity>();
		/// <summary>
		/// Tuple keys compare by their two strings, so a freshly built Tuple with the same pair
		/// finds the existing group rather than adding a second one.
		/// </summary>
		private readonly Dictionary<Tuple<string, string>, OrderGroup> orderGroups = new Dictionary<Tuple<string, string>, OrderGroup>();
		private readonly List<IStrategy> strategies = new List<IStrategy>();
		private readonly List<MyTrade> myTrades = new List<MyTrade>();
		private readonly List<Order> filledOrders = new List<Order>();
		private readonly List<Order> activeOrders2 = new List<Order>();
		private readonly List<Portfolio> portfolios = new List<Portfolio>();
		private readonly List<Position> positions = new List<Position>();
		private readonly List<Security> securities = new List<Security>();
		private readonly List<Order> rejectedOrders = new List<Order>();
		private readonly List<Order> activeOrders3 = new List<Order>();
		/// <summary>
		/// Seeded with the local clock's tick count at construction, so the seed differs between
		/// instances created at different times.
		/// </summary>
		private readonly IdGenerator idGenerator = new IdGenerator(DateTime.Now.Ticks);
		private readonly List<NetPositionSecurity> connectorSecurities = new List<NetPositionSecurity>();
		private readonly List<IConnectionParams> connectionParams = new List<IConnectionParams>();
		private readonly object syncRoot = new object();
		private readonly List<IDataFeedConnector> connectors = new List<IDataFeedConnector>();
		private readonly SyncDictionary<string, CommissionTracker> accountStates = new SyncDictionary<string, CommissionTracker>();
		private readonly List<Order> ocoOrders = new List<Order>();
		private readonly List<Pair<Order, Order>> modificationPairs = new List<Pair<Order, Order>>();
		private readonly Dictionary<IDataFeedConnector, List<Security>> connectorSecurities2 = new Dictionary<IDataFeedConnector, List<Security>>();
		private readonly List<Order> conditionalOrders = new List<Order>();
		private readonly List<OrderTradeAggregator> conditionalOrders2 = new List<OrderTradeAggregator>();
		private readonly List<Position> knownPositions = new List<Position>();
		private readonly List<Order> orderBuffer = new List<Order>();

		/// <summary>
		/// Starts true, unlike the other bool flags in this class.
		/// </summary>
		private bool isInitialized = true;

		/// <summary>
		/// Starts as Disconnected before any connector is involved.
		/// </summary>
		private TradingCoreConnectionState connectionState = TradingCoreConnectionState.Disconnected;

		/// <summary>
		/// Each delegate field below is null until its first subscriber is added, and it returns to
		/// null once the last handler is removed. Code that raises these must allow for null.
		/// </summary>
		private System.Action<bool> connectedHandlers;

		private System.Action<IEnumerable<Portfolio>> newPortfoliosHandlers;

		private System.Action<IEnumerable<Security>> newSecuritiesHandlers;

		private System.Action<IEnumerable<Portfolio>> portfoliosChanged;

		private System.Action<IEnumerable<Position>> positionsChanged;

		private System.Action<Order> orderChangedHandlers;

		private System.Action<IEnumerable<Order>> newOrdersHandlers;

		private System.Action<IEnumerable<Position>> newPositionsHandlers;

		private System.Action<IEnumerable<MyTrade>> myTradesUpdated;

		private System.Action<string, Order> orderRejectedHandler;

		private System.Action<string, Order> orderCanceledHandler;

		private System.Action<IDataFeedConnector> connectorAddedHandlers;

		private System.Action<IDataFeedConnector> connectorRemovedHandlers;

		private System.Action<IDataFeedConnector, string> connectorErrorHandlers;

		private System.Action<TradingCoreConnectionState, string> connectionStateChanged;

		private System.Action<IStrategy> strategyAdded;

		private System.Action<Security, Portfolio, IStrategy> strategyBound;

		private System.Action<SecurityFilter, Exception, IEnumerable<Security>> securityFilterHandlers;

		private System.Action<Security, Exception> securityErrorHandlers;

		private System.Action<News> newsHandlers;

		private System.Action<MarketDepth> marketDepthHandlers;

		private System.Action<IEnumerable<MarketDepth>> marketDepthsHandlers;

		private System.Action<IEnumerable<Trade>> tradesHandlers;

		/// <summary>
		/// A public, mutable field, so outside code can replace the dictionary itself as well as
		/// change its entries.
		/// </summary>
		public SyncDictionary<Security, Instrument2> SecurityStates = new SyncDictionary<Security, Instrument2>();

		public List<StrategyTypeInfo> StrategyTypes = new List<StrategyTypeInfo>();

		/// <summary>
		/// Maps each security to a per-portfolio dictionary of strategies. It is not readonly, so
		/// the outer dictionary can be swapped.
		/// </summary>
		private SyncDictionary<Security, SyncDictionary<Portfolio, IStrategy>> securityPortfolioStrategies = new SyncDictionary<Security, SyncDictionary<Portfolio, IStrategy>>();

		/// <summary>
		/// A three-level lookup keyed by security, then by a decimal, then by a string.
		/// </summary>
		private readonly SyncDictionary<Security, SyncDictionary<decimal, SyncDictionary<string, MarketDepth>>> marketDepthLevels = new SyncDictionary<Security, SyncDictionary<decimal, SyncDictionary<string, MarketDepth>>>();

		public StrategyManager Strategies;

		public IndicatorManager Indicators;

		private bool isStarting;

		private bool isStopping;

		private bool isReloading;

		// Delegates cached on first use by the hub's methods.
		private Func<Order, Portfolio> orderPortfolioSelector;
		private Func<IDataFeedConnector, List<Security>> connectorSecuritiesSelector;
		private Func<Order, bool> isOrderActive;
		private Func<IDataFeedConnector, bool> isConnectorConnected;
		private Func<IDataFeedConnector, bool> isConnectorReady;
		/// <summary>
		/// Static, so this cache is shared by all TradingCore instances, unlike the instance caches
		/// above it.
		/// </summary>
		private static Func<IDataFeedConnector, bool> connectorFilter;
		private static Func<Portfolio, bool> isPortfolioOpen;

		/// <summary>
		/// Has an empty body because all state comes from field initializers, which run before the
		/// constructor body.
		/// </summary>
		public TradingCore()
		{
		}

		/// <summary>
		/// Adds a handler without locking. It reads the current delegate, builds a combined one and
		/// publishes it only if the field still holds what was read, otherwise it retries.
		/// </summary>
		public void AddConnectedHandler(Action<bool> handler)
		{
			// Takes a snapshot of the field. Delegates are immutable, so building a new list never
			// changes the snapshot that other threads may be invoking.
			Action<bool> action = connectedHandlers;
			Action<bool> action2;
			do
			{
				action2 = action;
				// Delegate.Combine with a null handler returns the existing delegate unchanged, so
				// adding null does nothing. With a null field it returns just the handler.
				Action<bool> value2 = (Action<bool>)Delegate.Combine(action2, handler);
				// CompareExchange returns the value the field held. Example: this thread reads
				// null and builds h2, while another thread stores h1 first. The call returns h1,
				// which is not null, so the loop runs again and combines onto h1, giving h1 then
				// h2.
				action = Interlocked.CompareExchange(ref connectedHandlers, value2, action2);
			}
			while (action != action2);
		}

		/// <summary>
		/// Mirrors AddConnectedHandler but removes the handler. Removing one that was never added
		/// leaves the list unchanged, so the loop exits after one pass.
		/// </summary>
		public void RemoveConnectedHandler(Action<bool> handler)
		{
			Action<bool> action = connectedHandlers;
			Action<bool> action2;
			do
			{
				action2 = action;
				// Delegate.Remove drops the last matching occurrence, so a handler added twice
				// stays subscribed once after a single removal.
				Action<bool> value2 = (Action<bool>)Delegate.Remove(action2, handler);
				action = Interlocked.CompareExchange(ref connectedHandlers, value2, action2);
			}
			while (action != action2);
		}

		/// <summary>
		/// Uses the same compare-and-swap pattern as the connected handlers, here behind event add
		/// and remove accessors, so outside code uses the += and -= operators.
		/// </summary>
		public event Action<IEnumerable<Portfolio>> NewPortfolios
		{
			add
			{
				Action<IEnumerable<Portfolio>> action = newPortfoliosHandlers;
				Action<IEnumerable<Portfolio>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Portfolio>> value2 = (Action<IEnumerable<Portfolio>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref newPortfoliosHandlers, value2, action2);
				}
				while (action != action2);
			}
			// If the handler is the only subscriber, Remove returns null and the field goes back
			// to its empty state.
			remove
			{
				Action<IEnumerable<Portfolio>> action = newPortfoliosHandlers;
				Action<IEnumerable<Portfolio>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Portfolio>> value2 = (Action<IEnumerable<Portfolio>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref newPortfoliosHandlers, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Subscriptions for security batches are stored in newSecuritiesHandlers. The loop retries
		/// until no other thread changed the field between the read and the swap.
		/// </summary>
		public event Action<IEnumerable<Security>> NewSecurities
		{
			add
			{
				Action<IEnumerable<Security>> action = newSecuritiesHandlers;
				Action<IEnumerable<Security>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Security>> value2 = (Action<IEnumerable<Security>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref newSecuritiesHandlers, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Security>> action = newSecuritiesHandlers;
				Action<IEnumerable<Security>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Security>> value2 = (Action<IEnumerable<Security>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref newSecuritiesHandlers, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Backed by portfoliosChanged, separate from the NewPortfolios list, so a handler on one
		/// is not called through the other.
		/// </summary>
		public event Action<IEnumerable<Portfolio>> PortfoliosChanged
		{
			add
			{
				Action<IEnumerable<Portfolio>> action = portfoliosChanged;
				Action<IEnumerable<Portfolio>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Portfolio>> value2 = (Action<IEnumerable<Portfolio>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref portfoliosChanged, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Portfolio>> action = portfoliosChanged;
				Action<IEnumerable<Portfolio>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Portfolio>> value2 = (Action<IEnumerable<Portfolio>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref portfoliosChanged, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Backed by positionsChanged, separate from newPositionsHandlers used by NewPositions.
		/// </summary>
		public event Action<IEnumerable<Position>> PositionsChanged
		{
			add
			{
				Action<IEnumerable<Position>> action = positionsChanged;
				Action<IEnumerable<Position>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Position>> value2 = (Action<IEnumerable<Position>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref positionsChanged, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Position>> action = positionsChanged;
				Action<IEnumerable<Position>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Position>> value2 = (Action<IEnumerable<Position>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref positionsChanged, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// OrderChanged carries a single Order, while NewOrders carries a sequence. They are stored
		/// in separate fields.
		/// </summary>
		public event Action<Order> OrderChanged
		{
			add
			{
				Action<Order> action = orderChangedHandlers;
				Action<Order> action2;
				do
				{
					action2 = action;
					Action<Order> value2 = (Action<Order>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref orderChangedHandlers, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<Order> action = orderChangedHandlers;
				Action<Order> action2;
				do
				{
					action2 = action;
					Action<Order> value2 = (Action<Order>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref orderChangedHandlers, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Adds to newOrdersHandlers, whose handlers take an IEnumerable of Order rather than a
		/// single order.
		/// </summary>
		public event Action<IEnumerable<Order>> NewOrders
		{
			add
			{
				Action<IEnumerable<Order>> action = newOrdersHandlers;
				Action<IEnumerable<Order>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Order>> value2 = (Action<IEnumerable<Order>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref newOrdersHandlers, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Order>> action = newOrdersHandlers;
				Action<IEnumerable<Order>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Order>> value2 = (Action<IEnumerable<Order>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref newOrdersHandlers, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Uses the same retry loop. Concurrent adds from two threads both survive because the
		/// loser of the swap recombines onto the winner's result.
		/// </summary>
		public event Action<IEnumerable<Position>> NewPositions
		{
			add
			{
				Action<IEnumerable<Position>> action = newPositionsHandlers;
				Action<IEnumerable<Position>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Position>> value2 = (Action<IEnumerable<Position>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref newPositionsHandlers, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Position>> action = newPositionsHandlers;
				Action<IEnumerable<Position>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Position>> value2 = (Action<IEnumerable<Position>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref newPositionsHandlers, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// The event is named NewMyTrades but its handlers live in myTradesUpdated, so code raising
		/// it must invoke that field.
		/// </summary>
		public event Action<IEnumerable<MyTrade>> NewMyTrades
		{
			add
			{
				Action<IEnumerable<MyTrade>> action = myTradesUpdated;
				Action<IEnumerable<MyTrade>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<MyTrade>> value2 = (Action<IEnumerable<MyTrade>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref myTradesUpdated, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<MyTrade>> action = myTradesUpdated;
				Action<IEnumerable<MyTrade>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<MyTrade>> value2 = (Action<IEnumerable<MyTrade>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref myTradesUpdated, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// The public name OrdersRegisterFailed maps to the field orderRejectedHandler. Handlers
		/// receive a string together with the Order.
		/// </summary>
		public event Action<string, Order> OrdersRegisterFailed
		{
			add
			{
				Action<string, Order> action = orderRejectedHandler;
				Action<string, Order> action2;
				do
				{
					action2 = action;
					Action<string, Order> value2 = (Action<string, Order>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref orderRejectedHandler, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<string, Order> action = orderRejectedHandler;
				Action<string, Order> action2;
				do
				{
					action2 = action;
					Action<string, Order> value2 = (Action<string, Order>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref orderRejectedHandler, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// The public name OrdersCancelFailed maps to the field orderCanceledHandler, which has the
		/// same string and Order signature as the register-failed event.
		/// </summary>
		public event Action<string, Order> OrdersCancelFailed
		{
			add
			{
				Action<string, Order> action = orderCanceledHandler;
				Action<string, Order> action2;
				do
				{
					action2 = action;
					Action<string, Order> value2 = (Action<string, Order>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange(ref orderCanceledHandler, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<string, Order> action = orderCanceledHandler;
				Action<string, Order> action2;
				do
				{
					action2 = action;
					Action<string, Order> value2 = (Action<string, Order>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange(ref orderCanceledHandler, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Unlike the events above, connector notifications are subscribed through explicit Add and
		/// Remove methods, each using the same compare-and-swap loop.
		/// </summary>
		public void AddConnectorAddedHandler(Action<IDataFeedConnector> handler)
		{
			Action<IDataFeedConnector> action = connectorAddedHandlers;
			Action<IDataFeedConnector> action2;
			do
			{
				action2 = action;
				Action<IDataFeedConnector> value2 = (Action<IDataFeedConnector>)Delegate.Combine(action2, handler);
				action = Interlocked.CompareExchange(ref connectorAddedHandlers, value2, action2);
			}
			while (action != action2);
		}

		/// <summary>
		/// The handler must be the same delegate instance, or one with an equal target and method,
		/// as the one added. Otherwise Remove finds no match and nothing changes.
		/// </summary>
		public void RemoveConnectorAddedHandler(Action<IDataFeedConnector> handler)
		{
			Action<IDataFeedConnector> action = connectorAddedHandlers;
			Action<IDataFeedConnector> action2;
			do
			{
				action2 = action;
				Action<IDataFeedConnector> value2 = (Action<IDataFeedConnector>)Delegate.Remove(action2, handler);
				action = Interlocked.CompareExchange(ref connectorAddedHandlers, value2, action2);
			}
			while (action != action2);
		}

		/// <summary>
		/// Stores into connectorRemovedHandlers, a separate field from the added-connector list, so
		/// the two subscriptions are independent.
		/// </summary>
		public void AddConnectorRemovedHandler(Action<IDataFeedConnector> handler)
		{
			Action<IDataFeedConnector> action = connectorRemovedHandlers;
			Action<IDataFeedConnector> action2;
			do
			{
				action2 = action;
				Action<IDataFeedConnector> value2 = (Action<IDataFeedConnector>)Delegate.Combine(action2, handler);
				action = Interlocked.CompareExchange(ref connectorRemovedHandlers, value2, action2);
			}
			while (action != action2);
		}

		/// <summary>
		/// Uses the same retry loop. A removal racing with an add on another thread is retried
		/// against the newer list, so the add is kept.
		/// </summary>
		public void RemoveConnectorRemovedHandler(Action<IDataFeedConnector> handler)
		{
			Action<IDataFeedConnector> action = connectorRemovedHandlers;
			Action<IDataFeedConnector> action2;
			do
			{
				action2 = action;
				Action<IDataFeedConnector> value2 = (Action<IDataFeedConnector>)Delegate.Remove(action2, handler);
				action = Interlocked.CompareExchange(ref connectorRemovedHandlers, value2, action2);
			}
			while (action != action2);
		}

		/// <summary>
		/// Registers handlers that receive the connector together with a string.
		/// </summary>
		public void AddConnectorErrorHandler(Action<IDataFeedConnector, string> handler)
		{
			Action<IDataFeedConnector, string> action = connectorErrorHandlers;
			Action<IDataFeedConnector, string> action2;
			do
			{
				action2 = action;
				// Combine appends the handler at the end, so handlers run in the order they were
				// added.
				Action<IDataFeedConnector, string> value2 = (Action<IDataFeedConnector, string>)Delegate.Combine(action2, handler);
				action = Interlocked.CompareExchange(ref connectorErrorHandlers, value2, action2);
			}
			while (action != action2);
		}
	}
}
