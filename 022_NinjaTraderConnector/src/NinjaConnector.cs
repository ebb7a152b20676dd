using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;

namespace NinjaTraderConnector
{
	/// <summary>
	/// Data feed fed by the NinjaTrader add-on through NinjaServer; securities are matched to links by Id.
	/// Each entry of the add-on's position, order and fill lists is comma-separated, in invariant culture:
	/// position "account,instrumentId,volume,averagePrice"; order "account,instrumentId,orderId,direction,
	/// type,price,quantity,unfilled,state" (enum names); fill "account,instrumentId,orderId,fillId,direction,
	/// price,volume,unixSeconds".
	/// </summary>
	public class NinjaConnector : BaseLoggerSource, IDataFeedConnector
	{
		/// <summary>Instrument ids of the open links.</summary>
		public List<long> Connections = new List<long>();

		public Dictionary<long, Security> RegisterSecurities = new Dictionary<long, Security>();

		/// <summary>Platform clock offset in seconds, subtracted from every stamp.</summary>
		public double TimeDiff;

		public NinjaServer Server { get; private set; }

		private readonly Dictionary<long, SubscriptionType> _subscriptions = new Dictionary<long, SubscriptionType>();
		private bool _isConnected;
		private readonly List<Portfolio> _portfolios = new List<Portfolio>();
		private readonly List<Order> _orders = new List<Order>();
		private readonly List<MyTrade> _myTrades = new List<MyTrade>();
		private readonly List<Position> _positions = new List<Position>();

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

		public bool IsSupportedServerOCO => false;
		public bool IsSupportedStopOrders => false;
		public bool IsSupportedTradingFunctions => false;
		public bool IsConnected => _isConnected;
		public bool IsSupportedRussianMarket => false;
		public bool IsSupportedAmericanFutures => true;
		public bool MarketDataStreamEnabled { get; set; }
		public IEnumerable<Security> Securities { get { lock (this) return RegisterSecurities.Values.ToList(); } }
		public IEnumerable<Portfolio> Portfolios { get { lock (_portfolios) return _portfolios.ToList(); } }
		public IEnumerable<MyTrade> MyTrades { get { lock (_portfolios) return _myTrades.ToList(); } }
		public IEnumerable<Order> Orders { get { lock (_portfolios) return _orders.ToList(); } }
		public IEnumerable<Position> Positions { get { lock (_portfolios) return _positions.ToList(); } }
		public bool ServerMode { get; set; }
		public IEntityFactory Factory { get; set; }

		/// <summary>
		/// Starts the server for the add-on; its data events are wired before it listens, since each
		/// link takes the server's subscribers at accept time.
		/// </summary>
		public void Connect()
		{
			Server = new NinjaServer();
			Server.MarketDepthsUpdate += d => MarketDepthsUpdate.SafeInvoke(d);
			Server.BestBidAskUpdates += d => BestBidAskUpdates.SafeInvoke(d);
			Server.NewTrades += t => NewTrades.SafeInvoke(t);
			Server.OnNewPortfolio += OnAccounts;
			Server.OnNewPositions += OnPositions;
			Server.OnNewOrders += OnOrders;
			Server.OnNewTrades += OnFills;
			try
			{
				Server.StartListening(this);
			}
			catch (Exception ex)
			{
				this.LogError("The add-on port could not be opened.", ex);
				Error.SafeInvoke(ex);
				Disconnected.SafeInvoke();
				return;
			}
			_isConnected = true;
			Connected.SafeInvoke();
		}

		public void Disconnect()
		{
			Server?.StopServer();
			_isConnected = false;
			Disconnected.SafeInvoke();
		}

		private static IEnumerable<string[]> Entries(List<string> list) => list.Where(s => s != string.Empty).Select(s => s.Split(','));

		private static decimal Dec(string s) => decimal.Parse(s, CultureInfo.InvariantCulture);

		private static T Enum<T>(string s) => (T)System.Enum.Parse(typeof(T), s);

		private Security SecurityOf(string instrumentId)
		{
			lock (this)
				return RegisterSecurities.TryGetValue(long.Parse(instrumentId), out var sec) ? sec : null;
		}

		/// <summary>Returns the account's portfolio, adding it when new; the caller holds the _portfolios lock.</summary>
		private Portfolio PortfolioOf(string account, List<Portfolio> added)
		{
			var portfolio = _portfolios.FirstOrDefault(p => p.AccountID == account);
			if (portfolio == null)
			{
				_portfolios.Add(portfolio = new Portfolio { AccountID = account });
				added.Add(portfolio);
			}
			return portfolio;
		}

		private void OnAccounts(List<string> accounts)
		{
			var added = new List<Portfolio>();
			lock (_portfolios)
				foreach (var account in accounts.Where(s => s != string.Empty))
					PortfolioOf(account, added);
			if (added.Count > 0)
				NewPortfolios.SafeInvoke(added);
		}

		private void OnPositions(List<string> list)
		{
			var added = new List<Position>();
			var changed = new List<Position>();
			var accounts = new List<Portfolio>();
			lock (_portfolios)
				foreach (var f in Entries(list))
				{
					var portfolio = PortfolioOf(f[0], accounts);
					var security = SecurityOf(f[1]);
					var position = _positions.FirstOrDefault(p => p.Portfolio == portfolio && p.Security == security);
					if (position == null)
					{
						_positions.Add(position = new Position { Portfolio = portfolio, AccountID = f[0], Security = security, SecurityId = f[1] });
						added.Add(position);
					}
					else
						changed.Add(position);
					position.Volume = int.Parse(f[2], CultureInfo.InvariantCulture);
					position.AveragePrice = Dec(f[3]);
				}
			if (accounts.Count > 0)
				NewPortfolios.SafeInvoke(accounts);
			if (added.Count > 0)
				NewPositions.SafeInvoke(added);
			if (changed.Count > 0)
				PositionsChanged.SafeInvoke(changed);
		}

		private void OnOrders(List<string> list)
		{
			var added = new List<Order>();
			var changed = new List<Order>();
			var accounts = new List<Portfolio>();
			lock (_portfolios)
				foreach (var f in Entries(list))
				{
					var order = _orders.FirstOrDefault(o => o.Id == f[2]);
					if (order == null)
					{
						_orders.Add(order = new Order { Id = f[2], Portfolio = PortfolioOf(f[0], accounts), Security = SecurityOf(f[1]) });
						added.Add(order);
					}
					else
						changed.Add(order);
					order.Direction = Enum<OrderDirections>(f[3]);
					order.Type = Enum<OrderTypes>(f[4]);
					order.Price = Dec(f[5]);
					order.QuantityToFill = int.Parse(f[6], CultureInfo.InvariantCulture);
					order.Unfilled = int.Parse(f[7], CultureInfo.InvariantCulture);
					order.State = Enum<OrderStates>(f[8]);
				}
			if (accounts.Count > 0)
				NewPortfolios.SafeInvoke(accounts);
			if (added.Count > 0)
				NewOrders.SafeInvoke(added);
			foreach (var order in changed)
				OrderChanged.SafeInvoke(order);
		}

		private void OnFills(List<string> list)
		{
			var added = new List<MyTrade>();
			var accounts = new List<Portfolio>();
			lock (_portfolios)
				foreach (var f in Entries(list).Where(f => _myTrades.All(t => t.Id != f[3])))
				{
					var trade = new MyTrade
					{
						Portfolio = PortfolioOf(f[0], accounts),
						AccountID = f[0],
						Security = SecurityOf(f[1]),
						OrderId = f[2],
						Order = _orders.FirstOrDefault(o => o.Id == f[2]),
						Id = f[3],
						OrderDirection = Enum<OrderDirections>(f[4]),
						Price = Dec(f[5]),
						Volume = int.Parse(f[6], CultureInfo.InvariantCulture),
						Time = new DateTime(1970, 1, 1).AddSeconds(long.Parse(f[7], CultureInfo.InvariantCulture) - TimeDiff),
					};
					_myTrades.Add(trade);
					added.Add(trade);
				}
			if (accounts.Count > 0)
				NewPortfolios.SafeInvoke(accounts);
			if (added.Count > 0)
				NewMyTrades.SafeInvoke(added);
		}

		public void AddMsg(string msg)
		{
			this.LogInfo(msg);
		}

		public SubscriptionType GetSubscription(Security security)
		{
			lock (_subscriptions)
				return _subscriptions.TryGetValue(security.Id, out var state) ? state : SubscriptionType.None;
		}

		/// <summary>A security registered after its link opened is handed to the link through NewSecurities.</summary>
		public void RegisterSecurity(Security security)
		{
			lock (this)
				RegisterSecurities[security.Id] = security;
			NewSecurities.SafeInvoke(new List<Security> { security });
			RegisterSecurityResult.SafeInvoke(security, null);
		}

		public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			lock (_subscriptions)
				_subscriptions[security.Id] = subscriptionTypes;
			RegisterSecurity(security);
		}

		public void SearchSecurities(SecurityFilter filter)
		{
			SearchSecuritiesResult.SafeInvoke(filter, null, Securities.Where(s => s.Code == filter.Code).ToList());
		}

		public void CancelOrder(Order order) { }
		public void RegisterOrder(Order order) { }
		public void RegisterOrders(IEnumerable<Order> orders) { }
		public void ModifyOrder(Order order, Order neworder) { }
		public IEnumerable<string> GetRoutes(Security security) => Enumerable.Empty<string>();
		public IEnumerable<Portfolio> GetPortfolios(Security security) => Enumerable.Empty<Portfolio>();
	}
}
