using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Logging;

namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Расписание переподключения: попытка каждые Period, если заданы From и To - только в это время суток.
	/// </summary>
	public class ReconnectionTimer
	{
		public TimeSpan Period { get; set; } = TimeSpan.FromSeconds(30);
		public TimeSpan? From { get; set; }
		public TimeSpan? To { get; set; }

		public bool CanReconnect(TimeSpan timeOfDay)
		{
			if (From == null || To == null)
				return true;
			// A window such as 22:00-06:00 runs over midnight.
			return From <= To ? timeOfDay >= From && timeOfDay <= To : timeOfDay >= From || timeOfDay <= To;
		}
	}

	/// <summary>
	/// Base of broker connectors: broker callbacks are queued with Enqueue and handled one by one on the
	/// connector's own thread (OnProcess), where the Process* methods keep the model (securities,
	/// portfolios, positions, orders, trades) and raise the IDataFeedConnector events.
	/// TPortfolioId and TSecurityId are the broker's keys of accounts and instruments.
	/// </summary>
	public abstract class BaseConnector<TMessage, TPortfolioId, TSecurityId> : BaseLoggerSource, IDataFeedConnector
	{
		private readonly Queue<TMessage> _queue = new Queue<TMessage>();
		private readonly object _sync = new object();
		private Thread _thread;
		private bool _connecting;
		private Timer _reconnectTimer;
		private Timer _heartbeatTimer;

		private readonly Dictionary<TSecurityId, Security> _securities = new Dictionary<TSecurityId, Security>();
		private readonly HashSet<TSecurityId> _requestedSecurities = new HashSet<TSecurityId>();
		private readonly Dictionary<TPortfolioId, Portfolio> _portfolios = new Dictionary<TPortfolioId, Portfolio>();
		private readonly Dictionary<Tuple<TPortfolioId, TSecurityId>, Position> _positions = new Dictionary<Tuple<TPortfolioId, TSecurityId>, Position>();
		private readonly Dictionary<long, Order> _orders = new Dictionary<long, Order>();
		private readonly Dictionary<string, MyTrade> _myTrades = new Dictionary<string, MyTrade>();

		protected BaseConnector()
		{
			ReconnectionTimer = new ReconnectionTimer();
		}

		/// <summary>
		/// Ids from IdGenerator start after idStart (e.g. the current ticks, so they differ between runs).
		/// </summary>
		protected BaseConnector(long idStart) : this()
		{
			IdGenerator = new IdGenerator(idStart);
		}

		#region IDataFeedConnector

		public abstract bool IsSupportedServerOCO { get; }
		public abstract bool IsSupportedStopOrders { get; }
		public abstract bool IsSupportedTradingFunctions { get; }
		public abstract bool IsSupportedRussianMarket { get; }
		public abstract bool IsSupportedAmericanFutures { get; }

		public bool IsConnected { get; protected set; }
		public bool MarketDataStreamEnabled { get; set; }

		public event Action Connected;
		public event Action Disconnected;
		public event Action<IEnumerable<MyTrade>> NewMyTrades;
		public event Action<IEnumerable<Order>> NewOrders;
		public event Action<IEnumerable<Position>> NewPositions;
		public event Action<IEnumerable<Portfolio>> NewPortfolios;
		public event Action<IEnumerable<Security>> NewSecurities;
		public event Action<Order> OrderChanged;
		public event Action<string, Order> OrdersRegisterFailed;
		public event Action<string, Order> OrdersCancelFailed;
		public event Action<IEnumerable<Portfolio>> PortfoliosChanged;
		public event Action<IEnumerable<Position>> PositionsChanged;
		public event Action<MarketDepth> BestBidAskUpdates;
		public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;
		public event Action<IEnumerable<Trade>> NewTrades;
		public event Action<Exception> Error;
		public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult;
		public event Action<Security, Exception> RegisterSecurityResult;
		public event Action<News> NewNews;

		public IEnumerable<Security> Securities => Snapshot(_securities.Values);
		public IEnumerable<Portfolio> Portfolios => Snapshot(_portfolios.Values);
		public IEnumerable<Position> Positions => Snapshot(_positions.Values);
		public IEnumerable<Order> Orders => Snapshot(_orders.Values);
		public IEnumerable<MyTrade> MyTrades => Snapshot(_myTrades.Values);

		public void Connect()
		{
			_connecting = true;

			try
			{
				OnConnect();
			}
			catch (Exception ex)
			{
				RaiseError(ex);
			}
		}

		public void Disconnect()
		{
			StopTimer(ref _reconnectTimer);
			StopTimer(ref _heartbeatTimer);

			try
			{
				OnDisconnect();
			}
			catch (Exception ex)
			{
				RaiseError(ex);
			}
		}

		/// <summary>
		/// An order without an ExtId (as the program builds them) gets one from IdGenerator before it is filed.
		/// </summary>
		public void RegisterOrder(Order order)
		{
			lock (_sync)
				_orders[GiveExtId(order)] = order;

			try
			{
				OnRegisterOrder(order);
			}
			catch (Exception ex)
			{
				this.LogError("Register order error.", ex);
				order.State = OrderStates.Failed;
				OrdersRegisterFailed.SafeInvoke(ex.Message, order);
			}
		}

		public void RegisterOrders(IEnumerable<Order> orders)
		{
			foreach (var order in orders)
				RegisterOrder(order);
		}

		public void ModifyOrder(Order order, Order neworder)
		{
			lock (_sync)
			{
				// The program's edit is a clone of the order it replaces: it gets an ExtId of its own.
				if (neworder.ExtId == order.ExtId)
					neworder.ExtId = 0;
				_orders[GiveExtId(neworder)] = neworder;
			}

			try
			{
				OnModifyOrder(order, neworder);
			}
			catch (Exception ex)
			{
				this.LogError("Modify order error.", ex);
				neworder.State = OrderStates.Failed;
				OrdersRegisterFailed.SafeInvoke(ex.Message, neworder);
			}
		}

		public void CancelOrder(Order order)
		{
			try
			{
				OnCancelOrder(order, IdGenerator.GetLong());
			}
			catch (Exception ex)
			{
				this.LogError("Cancel order error.", ex);
				OrdersCancelFailed.SafeInvoke(ex.Message, order);
			}
		}

		/// <summary>
		/// Registers the security for all its market data.
		/// </summary>
		public void RegisterSecurity(Security security)
		{
			SubscribeToMarketData(security, SubscriptionType.All);
		}

		public void SearchSecurities(SecurityFilter filter)
		{
			try
			{
				OnSearchSecurities(filter);
			}
			catch (Exception ex)
			{
				RaiseSearchSecuritiesResult(filter, ex, Enumerable.Empty<Security>());
			}
		}

		public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			try
			{
				OnSubscribeMarketData(security, subscriptionTypes);
			}
			catch (Exception ex)
			{
				RaiseRegisterSecurityResult(security, subscriptionTypes, ex);
			}
		}

		public void UnsubscribeFromMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			try
			{
				OnUnsubscribeMarketData(security, subscriptionTypes);
			}
			catch (Exception ex)
			{
				RaiseError(ex);
			}
		}

		public IEnumerable<string> GetRoutes(Security security) => OnGetRoutes(security);

		public IEnumerable<Portfolio> GetPortfolios(Security security) => OnGetPortfolios(security);

		public Order TryGetOrder(long extId)
		{
			lock (_sync)
				return _orders.TryGetValue(extId);
		}

		#endregion

		#region Members for the connectors

		public ReconnectionTimer ReconnectionTimer { get; private set; }

		/// <summary>
		/// Interval of OnSendHeartbeat after connecting; zero sends none.
		/// </summary>
		protected TimeSpan HeartbeatTimeout { get; set; }

		protected IdGenerator IdGenerator { get; } = new IdGenerator();

		protected abstract void OnProcess(TMessage message);
		protected abstract void OnDisconnect();
		protected abstract void OnSearchSecurities(SecurityFilter filter);

		/// <summary>
		/// Asks the broker for one security by its key; the answer comes back through ProcessSecurity.
		/// </summary>
		protected abstract void OnSearchSecurities(TSecurityId securityId);
		protected abstract void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes);
		protected abstract void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes);
		protected abstract void OnRegisterOrder(Order order);
		protected abstract void OnModifyOrder(Order order, Order neworder);
		protected abstract void OnCancelOrder(Order order, long extId);

		/// <summary>
		/// Starts the heartbeat; connectors call it once the connection is being set up.
		/// </summary>
		protected virtual void OnConnect()
		{
			if (HeartbeatTimeout > TimeSpan.Zero)
			{
				StopTimer(ref _heartbeatTimer);
				_heartbeatTimer = new Timer(_ =>
				{
					try
					{
						OnSendHeartbeat();
					}
					catch (Exception ex)
					{
						RaiseError(ex);
					}
				}, null, HeartbeatTimeout, HeartbeatTimeout);
			}
		}

		protected virtual void OnSendHeartbeat()
		{
		}

		protected virtual IEnumerable<string> OnGetRoutes(Security security) => Enumerable.Empty<string>();

		protected virtual IEnumerable<Portfolio> OnGetPortfolios(Security security) => Portfolios;

		protected virtual void OnConnected()
		{
			StopTimer(ref _reconnectTimer);
			_connecting = false;
			IsConnected = true;
			Connected.SafeInvoke();
		}

		/// <summary>
		/// Raises Disconnected once, when connected or when a connect ends without connecting (a refused login).
		/// </summary>
		protected virtual void OnDisconnected()
		{
			StopTimer(ref _heartbeatTimer);

			if (!IsConnected && !_connecting)
				return;

			IsConnected = _connecting = false;
			Disconnected.SafeInvoke();
		}

		/// <summary>
		/// Starts reconnecting: Connect every ReconnectionTimer.Period inside its time window until connected
		/// or Disconnect is called.
		/// </summary>
		protected virtual void OnReconnect()
		{
			lock (_sync)
			{
				if (_reconnectTimer != null)
					return;

				var period = ReconnectionTimer.Period;
				_reconnectTimer = new Timer(_ =>
				{
					if (IsConnected)
						StopTimer(ref _reconnectTimer);
					else if (ReconnectionTimer.CanReconnect(DateTime.Now.TimeOfDay))
						Connect();
				}, null, period, period);
			}
		}

		protected void RaiseError(Exception error)
		{
			this.LogError("Error.", error);
			Error.SafeInvoke(error);
		}

		protected void RaiseNews(News news) => NewNews.SafeInvoke(news);

		protected void RaiseSearchSecuritiesResult(SecurityFilter filter, Exception error, IEnumerable<Security> securities)
		{
			SearchSecuritiesResult.SafeInvoke(filter, error, securities);
		}

		protected void RaiseRegisterSecurityResult(Security security, SubscriptionType subscriptionTypes, Exception error)
		{
			if (error != null)
				this.LogError(string.Format("Subscription {0} for {1} failed.", subscriptionTypes, security), error);

			RegisterSecurityResult.SafeInvoke(security, error);
		}

		/// <summary>
		/// Queues a message for OnProcess on the connector's thread, which starts with the first message.
		/// </summary>
		protected void Enqueue(TMessage message)
		{
			lock (_sync)
			{
				_queue.Enqueue(message);

				if (_thread == null)
				{
					_thread = new Thread(ProcessQueue) { IsBackground = true, Name = ToString() };
					_thread.Start();
				}

				Monitor.Pulse(_sync);
			}
		}

		private void ProcessQueue()
		{
			while (true)
			{
				TMessage message;

				lock (_sync)
				{
					while (_queue.Count == 0)
						Monitor.Wait(_sync);

					message = _queue.Dequeue();
				}

				try
				{
					OnProcess(message);
				}
				catch (Exception ex)
				{
					RaiseError(ex);
				}
			}
		}

		#endregion

		#region Process securities and market data

		/// <summary>
		/// Creates (isNew) or updates the security with the key; a new one gets securityId and is announced.
		/// </summary>
		protected void ProcessSecurity<T>(TSecurityId key, string securityId, T data, Action<T, bool, Security> handler)
		{
			bool isNew;
			Security security;

			lock (_sync)
			{
				security = _securities.TryGetValue(key);
				isNew = security == null;

				if (isNew)
					_securities.Add(key, security = new Security { SecurityId = securityId });

				_requestedSecurities.Remove(key);
			}

			handler(data, isNew, security);

			if (isNew)
				NewSecurities.SafeInvoke(new[] { security });
		}

		protected void ProcessSecurity(TSecurityId key, string securityId, TMessage data, Action<TMessage, bool, Security> handler)
		{
			ProcessSecurity<TMessage>(key, securityId, data, handler);
		}

		/// <summary>
		/// Runs action on a known security; an unknown one is asked for and the data dropped.
		/// </summary>
		protected void ProcessSecurity(TSecurityId key, Action<Security> action)
		{
			var security = GetSecurity(key);

			if (security != null)
				action(security);
		}

		protected void ProcessTick(TSecurityId key, Trade trade)
		{
			ProcessSecurity(key, security =>
			{
				trade.Security = security;
				NewTrades.SafeInvoke(new[] { trade });
			});
		}

		protected void ProcessTick(TSecurityId key, long id, DateTime time, TradeDirection direction, decimal price, int volume, string ecn, int openInterest = 0)
		{
			ProcessSecurity(key, security => ProcessTick(security, id, time, direction, price, volume, ecn, openInterest));
		}

		/// <summary>
		/// TradeDirection.Auto takes the side from the best prices: at or above the ask a buy, at or below
		/// the bid a sell, else between.
		/// </summary>
		protected void ProcessTick(Security security, long id, DateTime time, TradeDirection direction, decimal price, int volume, string ecn, int openInterest = 0)
		{
			if (direction == TradeDirection.Auto)
			{
				if (security.BestAskPrice != 0 && price >= security.BestAskPrice)
					direction = TradeDirection.Buy;
				else if (security.BestBidPrice != 0 && price <= security.BestBidPrice)
					direction = TradeDirection.Sell;
				else
					direction = TradeDirection.Between;
			}

			var trade = new Trade
			{
				Id = id,
				Security = security,
				Time = time,
				OrderDirection = direction,
				Price = price,
				Volume = volume,
				ECN = ecn,
				OpenInterest = openInterest
			};

			NewTrades.SafeInvoke(new[] { trade });
		}

		protected void ProcessBestBidAsk(TSecurityId key, MarketDepth depth)
		{
			ProcessSecurity(key, security =>
			{
				depth.Security = security;
				RaiseBestBidAsk(depth);
			});
		}

		protected void ProcessBestBidAsk(TSecurityId key, MarketDataType type, decimal price, int volume, string ecn)
		{
			ProcessSecurity(key, security => ProcessBestBidAsk(security, DateTime.Now, type, price, volume, ecn));
		}

		protected void ProcessBestBidAsk(Security security, DateTime time, MarketDataType type, decimal price, int volume, string ecn)
		{
			RaiseBestBidAsk(new MarketDepth { Security = security, Time = time, Type = type, Price = price, Volume = volume, ECN = ecn });
		}

		private void RaiseBestBidAsk(MarketDepth depth)
		{
			if (depth.Type == MarketDataType.Bid)
			{
				depth.Security.BestBidPrice = depth.Price;
				depth.Security.BestBidVolume = depth.Volume;
			}
			else if (depth.Type == MarketDataType.Ask)
			{
				depth.Security.BestAskPrice = depth.Price;
				depth.Security.BestAskVolume = depth.Volume;
			}

			BestBidAskUpdates.SafeInvoke(depth);
		}

		/// <summary>
		/// Raises the order book levels getDepths builds for the security; null raises nothing.
		/// </summary>
		protected void ProcessMarketDepths(TSecurityId key, Func<Security, IEnumerable<MarketDepth>> getDepths)
		{
			ProcessSecurity(key, security =>
			{
				var depths = getDepths(security);

				if (depths != null)
					MarketDepthsUpdate.SafeInvoke(depths);
			});
		}

		#endregion

		#region Process portfolios, positions, orders and trades

		protected void ProcessPortfolio<T>(TPortfolioId key, string name, T data, Action<T, Portfolio> handler)
		{
			var portfolio = GetPortfolio(key, name, out var isNew);

			handler(data, portfolio);

			if (isNew)
				NewPortfolios.SafeInvoke(new[] { portfolio });
			else
				PortfoliosChanged.SafeInvoke(new[] { portfolio });
		}

		/// <summary>
		/// A portfolio first seen here is named by its key.
		/// </summary>
		protected void ProcessPortfolio<T>(TPortfolioId key, T data, Action<T, Portfolio> handler)
		{
			ProcessPortfolio(key, key.ToInvString(), data, handler);
		}

		/// <summary>
		/// handler returns null when nothing changed; otherwise the position is raised as new or changed.
		/// The position waits for its security: an unknown one is asked for and the data dropped.
		/// </summary>
		protected void ProcessPosition<T>(TPortfolioId portfolioKey, TSecurityId securityKey, T data, Func<T, bool, Position, bool?> handler)
		{
			var security = GetSecurity(securityKey);

			if (security == null)
				return;

			var portfolio = GetPortfolio(portfolioKey);
			bool isNew;
			Position position;

			lock (_sync)
			{
				var key = Tuple.Create(portfolioKey, securityKey);
				position = _positions.TryGetValue(key);
				isNew = position == null;

				if (isNew)
				{
					_positions.Add(key, position = new Position
					{
						AccountID = portfolio.AccountID,
						Portfolio = portfolio,
						SecurityId = security.SecurityId,
						Security = security
					});
				}
			}

			if (handler(data, isNew, position) == null)
				return;

			if (isNew)
				NewPositions.SafeInvoke(new[] { position });
			else
				PositionsChanged.SafeInvoke(new[] { position });
		}

		/// <summary>
		/// Raises a position the connector changed itself, as new or changed.
		/// </summary>
		protected void RaisePosition(Position position, bool isNew)
		{
			if (isNew)
				NewPositions.SafeInvoke(new[] { position });
			else
				PositionsChanged.SafeInvoke(new[] { position });
		}

		protected void ProcessPosition<T>(TPortfolioId portfolioKey, TSecurityId securityKey, T data, Action<T, Position> handler)
		{
			ProcessPosition<T>(portfolioKey, securityKey, data, (d, isNew, position) =>
			{
				handler(d, position);
				return true;
			});
		}

		/// <summary>
		/// Creates (isNew, raised in NewOrders) or updates (OrderChanged) the order with extId.
		/// </summary>
		protected void ProcessOrder<T>(TPortfolioId portfolioKey, TSecurityId securityKey, long extId, T data, Action<T, bool, Order> handler)
		{
			var order = GetOrder(portfolioKey, securityKey, extId, out var isNew);

			handler(data, isNew, order);

			if (isNew)
				NewOrders.SafeInvoke(new[] { order });
			else
				OrderChanged.SafeInvoke(order);
		}

		/// <summary>
		/// As above, but handler returns null when nothing changed, and then nothing is raised.
		/// </summary>
		protected void ProcessOrder<T>(TPortfolioId portfolioKey, TSecurityId securityKey, long extId, T data, Func<T, bool, Order, bool?> handler)
		{
			var order = GetOrder(portfolioKey, securityKey, extId, out var isNew);

			if (handler(data, isNew, order) == null)
				return;

			if (isNew)
				NewOrders.SafeInvoke(new[] { order });
			else
				OrderChanged.SafeInvoke(order);
		}

		/// <summary>
		/// Updates a known order; an unknown extId is logged and dropped.
		/// </summary>
		protected void ProcessOrder<T>(long extId, T data, Action<T, Order> handler)
		{
			var order = TryGetOrder(extId);

			if (order == null)
			{
				this.LogWarn("Order {0} not found.", extId);
				return;
			}

			handler(data, order);
			OrderChanged.SafeInvoke(order);
		}

		protected void ProcessOrderError(long extId, string message)
		{
			var order = TryGetOrder(extId);

			if (order == null)
				this.LogWarn("Order {0} not found for error '{1}'.", extId, message);
			else
				RaiseOrderError(order, message);
		}

		protected void ProcessOrderError<T>(TPortfolioId portfolioKey, TSecurityId securityKey, long extId, T data, string message)
		{
			RaiseOrderError(GetOrder(portfolioKey, securityKey, extId, out _), message);
		}

		/// <summary>
		/// An error on a working order is a failed cancel or change and leaves it working; any other fails
		/// the order's registration.
		/// </summary>
		private void RaiseOrderError(Order order, string message)
		{
			this.LogWarn("Order {0} error: {1}", order.ExtId, message);

			if (order.State == OrderStates.Active)
			{
				OrdersCancelFailed.SafeInvoke(message, order);
				return;
			}

			order.State = OrderStates.Failed;
			order.Comment = message;
			OrdersRegisterFailed.SafeInvoke(message, order);
		}

		/// <summary>
		/// Raises a new trade of the order found by extId (or, when extId is 0, by orderId); a trade id seen
		/// before is dropped.
		/// </summary>
		protected void ProcessMyTrade<T>(TPortfolioId portfolioKey, TSecurityId securityKey, long extId, string orderId, string tradeId, T data, Action<T, MyTrade> handler)
		{
			var order = extId != 0 ? TryGetOrder(extId) : null;

			if (order == null && orderId != null)
				lock (_sync)
					order = _orders.Values.FirstOrDefault(o => o.Id == orderId);

			var security = GetSecurity(securityKey) ?? order?.Security;

			RaiseMyTrade(GetPortfolio(portfolioKey), security, order, orderId, tradeId, data, handler);
		}

		protected void ProcessMyTrade<T>(long extId, string tradeId, T data, Action<T, MyTrade> handler)
		{
			var order = TryGetOrder(extId);

			if (order == null)
			{
				this.LogWarn("Order {0} not found for trade {1}.", extId, tradeId);
				return;
			}

			RaiseMyTrade(order.Portfolio, order.Security, order, order.Id, tradeId, data, handler);
		}

		private void RaiseMyTrade<T>(Portfolio portfolio, Security security, Order order, string orderId, string tradeId, T data, Action<T, MyTrade> handler)
		{
			var trade = new MyTrade
			{
				Id = tradeId,
				OrderId = order?.Id ?? orderId,
				Order = order,
				AccountID = portfolio?.AccountID,
				Portfolio = portfolio,
				SecurityId = security?.SecurityId,
				Security = security
			};

			if (order != null)
				trade.OrderDirection = order.Direction;

			lock (_sync)
			{
				if (tradeId != null)
				{
					if (_myTrades.ContainsKey(tradeId))
						return;

					_myTrades.Add(tradeId, trade);
				}
			}

			handler(data, trade);
			NewMyTrades.SafeInvoke(new[] { trade });
		}

		#endregion

		#region Helpers

		/// <summary>
		/// The security with the key, or null after asking the broker for it (once per key).
		/// </summary>
		private Security GetSecurity(TSecurityId key)
		{
			lock (_sync)
			{
				var security = _securities.TryGetValue(key);

				if (security != null || !_requestedSecurities.Add(key))
					return security;
			}

			try
			{
				OnSearchSecurities(key);
			}
			catch (Exception ex)
			{
				this.LogWarn("Security {0} unknown: {1}", key, ex.Message);
			}

			return null;
		}

		private Portfolio GetPortfolio(TPortfolioId key)
		{
			var portfolio = GetPortfolio(key, key.ToInvString(), out var isNew);

			if (isNew)
				NewPortfolios.SafeInvoke(new[] { portfolio });

			return portfolio;
		}

		private Portfolio GetPortfolio(TPortfolioId key, string name, out bool isNew)
		{
			Portfolio portfolio;

			lock (_sync)
			{
				portfolio = _portfolios.TryGetValue(key);
				isNew = portfolio == null;

				if (isNew)
					_portfolios.Add(key, portfolio = new Portfolio { AccountID = name });
			}

			return portfolio;
		}

		private Order GetOrder(TPortfolioId portfolioKey, TSecurityId securityKey, long extId, out bool isNew)
		{
			var portfolio = GetPortfolio(portfolioKey);
			var security = GetSecurity(securityKey);

			lock (_sync)
			{
				var order = _orders.TryGetValue(extId);
				isNew = order == null;

				if (isNew)
				{
					_orders.Add(extId, order = new Order
					{
						ExtId = extId,
						AccountID = portfolio.AccountID,
						Portfolio = portfolio,
						SecurityId = security != null ? security.SecurityId : securityKey.ToInvString(),
						Security = security,
						Time = DateTime.Now
					});
				}

				return order;
			}
		}

		private long GiveExtId(Order order)
		{
			if (order.ExtId == 0)
				order.ExtId = IdGenerator.GetLong();

			return order.ExtId;
		}

		private T[] Snapshot<T>(IEnumerable<T> items)
		{
			lock (_sync)
				return items.ToArray();
		}

		private void StopTimer(ref Timer timer)
		{
			var t = Interlocked.Exchange(ref timer, null);
			t?.Dispose();
		}

		#endregion
	}
}
