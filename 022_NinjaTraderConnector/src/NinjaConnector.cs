using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;

namespace NinjaTraderConnector
{
	/// <summary>
	/// Data feed fed by the NinjaTrader add-on through NinjaServer; securities are matched to links by Id.
	/// The add-on's position, order and fill lists reach NinjaServer's events as text whose entry layout is the
	/// add-on's own (outside this project); they are not turned into orders here.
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
		public IEnumerable<MyTrade> MyTrades => new List<MyTrade>();
		public IEnumerable<Order> Orders => new List<Order>();
		public IEnumerable<Position> Positions => new List<Position>();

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
			try
			{
				Server.StartListening(this);
			}
			catch (Exception ex)
			{
				// NinjaServer has logged it.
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

		/// <summary>Lists the accounts the add-on announces, each once.</summary>
		private void OnAccounts(List<string> accounts)
		{
			var added = new List<Portfolio>();
			lock (_portfolios)
				foreach (var account in accounts.Where(s => s != string.Empty && _portfolios.All(p => p.AccountID != s)).Distinct())
				{
					var portfolio = new Portfolio { AccountID = account };
					_portfolios.Add(portfolio);
					added.Add(portfolio);
				}
			if (added.Count > 0)
				NewPortfolios.SafeInvoke(added);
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
