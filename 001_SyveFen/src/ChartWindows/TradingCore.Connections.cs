/*
 * Manages TradingCore's connections and the account data they feed. Initialize restores connection
 * parameters from the session or saved settings, builds the indicator and strategy managers, loads
 * open portfolios and their positions into orderGroups keyed by account and security, queues
 * ConnectOnStartup on the thread pool and hooks each session instrument's ticks. Later trades and
 * order events are routed to the orderGroups entries they match, then passed on to HandleOrders,
 * HandleMyTrades, UpdatePositions or the removal methods. As an IDataFeedConnector, its connect,
 * subscribe and event members do nothing, and IsConnected and the IsSupported flags return true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SyveFen.ConnectionWindows;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Indicators;
using OBVENO.Strategies;
using OBVENO.Types;
using Order = OBVENO.DataFeedsCore.Order;

namespace ChartWindows
{
	public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
	{
		/// <summary>
		/// Returns a copy of the list made under the connectionParams lock, so callers can
		/// enumerate it while connections are being added. Any exception yields an empty list
		/// instead.
		/// </summary>
		public List<IConnectionParams> GetConnections()
		{
			bool flag = false;
			List<IConnectionParams> result;
			try
			{
				List<IConnectionParams> result2;
				try
				{
					Monitor.Enter(this.connectionParams, ref flag);
					result2 = this.connectionParams.GetRange(0, this.connectionParams.Count);
				}
				finally
				{
					if (flag)
					{
						Monitor.Exit(this.connectionParams);
					}
				}
				result = result2;
			}
			catch
			{
				result = new List<IConnectionParams>();
			}
			return result;
		}

		/// <summary>
		/// Returns the portfolios that go with e. If the account's connector is a CqgConnector,
		/// that is every portfolio of that connector; otherwise it is just e. A null e or an
		/// account with no registered connector gives an empty list.
		/// </summary>
		public List<Portfolio> GetPortfolioGroup(Portfolio e)
		{
			List<Portfolio> result;
			if (e == null)
			{
				result = new List<Portfolio>();
			}
			else
			{
				List<Portfolio> list = new List<Portfolio>();
				if (!this.connectorsByAccount.ContainsKey(e.AccountID))
				{
					result = list;
				}
				else
				{
					IDataFeedConnector dataFeedConnector = this.connectorsByAccount[e.AccountID];
					bool flag = dataFeedConnector is OBVENO.CqgConnector.CqgConnector;
					if (flag)
					{
						list.AddRange(dataFeedConnector.Portfolios);
					}
					else
					{
						list.Add(e);
					}
					result = list;
				}
			}
			return result;
		}

		/// <summary>
		/// Looks up the connector registered for e's AccountID. The result is null for a null
		/// portfolio or an unknown account, so callers must check it.
		/// </summary>
		public IDataFeedConnector FindConnector(Portfolio e)
		{
			bool flag = e == null;
			IDataFeedConnector result;
			if (flag)
			{
				result = null;
			}
			else
			{
				bool flag2 = !this.connectorsByAccount.ContainsKey(e.AccountID);
				if (flag2)
				{
					result = null;
				}
				else
				{
					result = this.connectorsByAccount[e.AccountID];
				}
			}
			return result;
		}

		/// <summary>
		/// Sets the ready flag from whether any entry in connectors passes IsRithmicConnected. The
		/// filter delegate is created once and cached in a static field. The scan runs under the
		/// connectors lock, so the list cannot change during FirstOrDefault.
		/// </summary>
		private void EnsureConnectorActive()
		{
			bool flag = false;
			try
			{
				Monitor.Enter(this.connectors, ref flag);
				bool flag2 = TradingCore.connectorFilter == null;
				if (flag2)
				{
					TradingCore.connectorFilter = new Func<IDataFeedConnector, bool>(IsRithmicConnected);
				}
				IDataFeedConnector dataFeedConnector = this.connectors.FirstOrDefault(TradingCore.connectorFilter);
				this.SetReadyFlag(dataFeedConnector != null);
			}
			finally
			{
				if (flag)
				{
					Monitor.Exit(this.connectors);
				}
			}
		}

		/// <summary>
		/// Uses the first source of connection parameters that applies. A permission value of 4
		/// adds an SBEConnectionParams with the session login. Otherwise an activated session adds
		/// a RithmicConnectionParams on server 2. Failing those, saved connection-window settings
		/// are restored, and last, one saved data feed setting is mapped to one connection. Every
		/// exception is swallowed, so a bad setting leaves whatever connections were already added.
		/// </summary>
		public void LoadConnectionParams()
		{
			try
			{
				bool flag = AppSession.GetAccountPermission() == (AccountPermission)4;
				if (flag)
				{
					this.AddConnection(new SBEConnectionParams
					{
						ConnectOnStartUp = true,
						IsDataFeedSource = true,
						Login = AppSession.Login,
						Password = AppSession.Password,
						Host = ResourceStrings.LookupString(-1879453193),
						ConnectionState = ResourceStrings.LookupString(-1879457724)
					});
				}
				else
				{
					bool flag2 = AppSession.IsActivated();
					if (flag2)
					{
						this.AddConnection(new RithmicConnectionParams
						{
							ConnectOnStartUp = true,
							IsDataFeedSource = true,
							Login = AppSession.Login,
							Password = AppSession.Password,
							Server = 2,
							ConnectionState = ResourceStrings.LookupString(-1879457724)
						});
					}
					else
					{
						// An empty string is the default when nothing is saved, and it sends
						// control on to the single data feed setting below.
						string text = SettingsStorage.Load(ResourceStrings.LookupString(-1879457015), string.Empty);
						bool flag3 = text != string.Empty;
						if (flag3)
						{
							// Plain JSON is read as it is; anything else (as saved by ConnectionsWindow) is
							// decrypted first. A null result restores no saved connections.
							ConnectionWindowParameters connectionWindowParameters = JSONHelper.Deserialize<ConnectionWindowParameters>(text.StartsWith("{") ? text : EncryptionHelper.Decrypt(text, AppSession.GetBackupUrl()));
							bool flag4 = connectionWindowParameters == null;
							if (flag4)
							{
								return;
							}
							foreach (IConnectionParams connectionParams in connectionWindowParameters.connections)
							{
								// Every restored connection gets the same initial state string
								// before AddConnection, whatever state was saved with it.
								connectionParams.ConnectionState = ResourceStrings.LookupString(-1879457724);
								this.AddConnection(connectionParams);
							}
						}
						else
						{
							string text2 = SettingsStorage.Load(ResourceStrings.LookupString(-1879453202), string.Empty);
							bool flag5 = text2 == string.Empty;
							if (!flag5)
							{
								// A DataFeed value not matched by any case adds no connection.
								DataFeedConnectionParams dataFeedConnectionParams = JSONHelper.Deserialize<DataFeedConnectionParams>(text2);
								switch (dataFeedConnectionParams.DataFeed)
								{
								case DataFeedConnectionParams.DataFeedType.NinjaTrader:
								{
									// Only the source flag is set; no credentials are taken from
									// the saved setting for this type.
									NinjaConnectionParams ninjaConnectionParams = new NinjaConnectionParams();
									ninjaConnectionParams.IsDataFeedSource = true;
									this.AddConnection(ninjaConnectionParams);
									break;
								}
								case DataFeedConnectionParams.DataFeedType.Rithmic:
								{
									RithmicConnectionParams rithmicConnectionParams = new RithmicConnectionParams();
									rithmicConnectionParams.Login = dataFeedConnectionParams.RithmicLogin;
									rithmicConnectionParams.Password = dataFeedConnectionParams.RithmicPassword;
									rithmicConnectionParams.Server = dataFeedConnectionParams.RithmicServer;
									rithmicConnectionParams.IsDataFeedSource = true;
									this.AddConnection(rithmicConnectionParams);
									break;
								}
								case DataFeedConnectionParams.DataFeedType.IQFeed:
								{
									IQFeedConnectionParams iqfeedConnectionParams = new IQFeedConnectionParams();
									iqfeedConnectionParams.Login = dataFeedConnectionParams.IQFeedLogin;
									iqfeedConnectionParams.Password = dataFeedConnectionParams.IQFeedPass;
									iqfeedConnectionParams.IsDataFeedSource = true;
									this.AddConnection(iqfeedConnectionParams);
									break;
								}
								}
							}
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Connection parameters are loaded first. ConnectOnStartup then runs on the thread pool,
		/// so UpdateConnectionState and the tick hooks below do not wait for connections to finish.
		/// </summary>
		public void Initialize()
		{
			this.LoadConnectionParams();
			this.Indicators = new IndicatorManager(SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879454698)));
			this.SetIsConnected(true);
			this.Strategies = new StrategyManager(SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879453247)));
			this.StrategyTypes.AddRange(this.Strategies.StrategyTypes);
			this.LoadPortfolios();
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.ConnectOnStartup));
			this.UpdateConnectionState();
			// Each instrument gets its own InstrumentStartContext holding this core and the
			// instrument, and its ForwardTicks becomes the tick handler. A failure on one
			// instrument is ignored, so the rest are still hooked.
			foreach (Instrument2 instrument in AppSession.Instruments)
			{
				try
				{
					TradingCore.InstrumentStartContext startContext = new TradingCore.InstrumentStartContext();
					startContext.Target = this;
					startContext.Source = instrument;
					instrument.AddTicksHandler(new Instrument2.HandlerWrapper(startContext.ForwardTicks));
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Takes the cached portfolios that pass HasUnlockedAccount, appends them under the
		/// portfolios lock and notifies newPortfoliosHandlers after the lock is released. Then, for
		/// each position of each such portfolio, it gets the OrderGroup for that account and
		/// security, registers a group name for each linked account and replays that position's
		/// matching opened trades into the group.
		/// </summary>
		private void LoadPortfolios()
		{
			ICollection<Portfolio> portfolios = AppSession.GetDataCache().GetPortfolios();
			bool flag = TradingCore.isPortfolioOpen == null;
			if (flag)
			{
				TradingCore.isPortfolioOpen = new Func<Portfolio, bool>(HasUnlockedAccount);
			}
			Portfolio[] array = portfolios.Where(TradingCore.isPortfolioOpen).ToArray<Portfolio>();
			bool flag2 = false;
			try
			{
				Monitor.Enter(this.portfolios, ref flag2);
				this.portfolios.AddRange(array);
			}
			finally
			{
				if (flag2)
				{
					Monitor.Exit(this.portfolios);
				}
			}
			this.newPortfoliosHandlers.SafeInvoke(array);
			IEnumerable<MyTrade> openedMyTrades = AppSession.GetDataCache().GetOpenedMyTrades();
			foreach (Portfolio portfolio in array)
			{
				TradingCore.OrderContext orderContext = new TradingCore.OrderContext();
				orderContext.TargetPortfolio = portfolio;
				ICollection<Position> positions = AppSession.GetDataCache().GetPositions(orderContext.TargetPortfolio.AccountID);
				foreach (Position securityPosition in positions)
				{
					TradingCore.PositionContext positionContext = new TradingCore.PositionContext();
					positionContext.Context = orderContext;
					positionContext.Owner = this;
					positionContext.ReferencePosition = securityPosition;
					Dictionary<Tuple<string, string>, TradingCore.OrderGroup> dictionary = this.orderGroups;
					// The key pairs the position's AccountID with its SecurityId; SafeGet receives
					// BuildSubscriptionKey as the factory for the group.
					Tuple<string, string> tuple = new Tuple<string, string>(positionContext.ReferencePosition.AccountID, positionContext.ReferencePosition.SecurityId);
					Func<Tuple<string, string>, TradingCore.OrderGroup> func = new Func<Tuple<string, string>, TradingCore.OrderGroup>(positionContext.BuildSubscriptionKey);
					TradingCore.OrderGroup orderGroup = dictionary.SafeGet(tuple, func);
					foreach (PortfolioGroup portfolioGroup in orderContext.TargetPortfolio.Accounts)
					{
						// A group name is the account id joined directly to the security id; for
						// example, account "A1" and security "ES" give "A1ES".
						orderGroup.GroupNames().Add(portfolioGroup.AccountId + positionContext.ReferencePosition.SecurityId);
					}
					Func<MyTrade, bool> func2 = new Func<MyTrade, bool>(positionContext.MatchesTrade);
					MyTrade[] tradesSnapshot = openedMyTrades.Where(func2).ToArray<MyTrade>();
					orderGroup.ProcessTrades(tradesSnapshot);
				}
				// Positions are pushed once per portfolio, after the groups for all of its
				// positions have been built.
				this.UpdatePositions(positions, null);
			}
		}

		public void Connect()
		{
		}

		public void Disconnect()
		{
		}

		public bool IsSupportedServerOCO
		{
			get
			{
				return true;
			}
		}

		public bool IsSupportedStopOrders
		{
			get
			{
				return true;
			}
		}

		public bool IsSupportedTradingFunctions
		{
			get
			{
				return true;
			}
		}

		public bool IsConnected
		{
			get
			{
				return true;
			}
		}

		public bool IsSupportedRussianMarket
		{
			get
			{
				return true;
			}
		}

		public bool IsSupportedAmericanFutures
		{
			get
			{
				return true;
			}
		}

		public bool MarketDataStreamEnabled
		{
			get
			{
				TradingCore connector = this;
				return connector.isReloading;
			}
			set
			{
				this.isReloading = value;
			}
		}

		event Action IDataFeedConnector.Disconnected
		{
			add
			{
			}
			remove
			{
			}
		}

		public void SubscribeToMarketData(Security security, SubscriptionType subscriptionType)
		{
		}

		public void UnsubscribeFromMarketData(Security security, SubscriptionType subscriptionType)
		{
		}

		// The hub routes per portfolio (GetRoutes/SearchSecurities with a portfolio); the plain
		// interface forms do nothing, like SubscribeToMarketData above.
		IEnumerable<string> IDataFeedConnector.GetRoutes(Security security) => new string[0];

		/// <summary>
		/// Every security gets the hub's whole Portfolios collection.
		/// </summary>
		IEnumerable<Portfolio> IDataFeedConnector.GetPortfolios(Security security) => Portfolios;

		void IDataFeedConnector.RegisterSecurity(Security security)
		{
		}

		void IDataFeedConnector.SearchSecurities(SecurityFilter filter)
		{
		}

		event Action IDataFeedConnector.Connected
		{
			add
			{
			}
			remove
			{
			}
		}

		event Action<Exception> IDataFeedConnector.Error
		{
			add
			{
			}
			remove
			{
			}
		}

		/// <summary>
		/// Adds one portfolio and raises newPortfoliosHandlers with a one-element array, the same
		/// notification LoadPortfolios sends for its batch.
		/// </summary>
		public void AddPortfolio(Portfolio idataFeedPortfolio)
		{
			this.portfolios.Add(idataFeedPortfolio);
			this.newPortfoliosHandlers.SafeInvoke(new Portfolio[]
			{
				idataFeedPortfolio
			});
		}

		/// <summary>
		/// Every orderGroups entry accepted by MatchesPortfolioSecurity receives the trade. After
		/// that, the trade's order, the trade itself and the group's resulting CurrentPosition are
		/// each passed on. With several matching groups, these three calls repeat once per group;
		/// with none, nothing is reported.
		/// </summary>
		public void ProcessTrade(MyTrade myTrade)
		{
			TradingCore.TradeMatchContext tradeMatchContext = new TradingCore.TradeMatchContext();
			tradeMatchContext.Trade = myTrade;
			foreach (KeyValuePair<Tuple<string, string>, TradingCore.OrderGroup> keyValuePair in 
				from t in this.orderGroups
				where tradeMatchContext.MatchesPortfolioSecurity(t)
				select t)
			{
				keyValuePair.Value.ProcessTrade(tradeMatchContext.Trade);
				this.HandleOrders(new Order[]
				{
					tradeMatchContext.Trade.Order
				});
				this.HandleMyTrades(new MyTrade[]
				{
					tradeMatchContext.Trade
				}, null);
				this.UpdatePositions(new Position[]
				{
					keyValuePair.Value.CurrentPosition()
				}, null);
			}
		}

		/// <summary>
		/// Passes to HandleOrder whatever order each matching group's FindOrder returns. Groups
		/// that match but return null are skipped.
		/// </summary>
		private void ProcessOrder(Order order)
		{
			TradingCore.OrderMatchContext2 orderMatchContext = new TradingCore.OrderMatchContext2();
			orderMatchContext.Order = order;
			foreach (KeyValuePair<Tuple<string, string>, TradingCore.OrderGroup> keyValuePair in 
				from t in this.orderGroups
				where orderMatchContext.MatchesOrder(t)
				select t)
			{
				Order foundOrder = keyValuePair.Value.FindOrder(orderMatchContext.Order);
				bool flag = foundOrder != null;
				if (flag)
				{
					this.HandleOrder(foundOrder);
				}
			}
		}

		/// <summary>
		/// Uses the same lookup as ProcessOrder, but removes the found order. isRejected selects
		/// RemoveRejectedOrder, otherwise RemoveCanceledOrder is used, and both are given reason.
		/// </summary>
		private void ProcessOrderAction(Order order, string reason, bool isRejected)
		{
			TradingCore.OrderRequestContext orderRequestContext = new TradingCore.OrderRequestContext();
			orderRequestContext.Order = order;
			foreach (KeyValuePair<Tuple<string, string>, TradingCore.OrderGroup> keyValuePair in 
				from t in this.orderGroups
				where orderRequestContext.MatchesOrder(t)
				select t)
			{
				Order foundOrder = keyValuePair.Value.FindOrder(orderRequestContext.Order);
				bool flag = foundOrder != null;
				if (flag)
				{
					bool flag2 = isRejected;
					if (flag2)
					{
						this.RemoveRejectedOrder(reason, foundOrder);
					}
					else
					{
						this.RemoveCanceledOrder(reason, foundOrder);
					}
				}
			}
		}
	}
}
