/*
 * Looks up securities, routes and strategies through the connector found for a portfolio, reports
 * connection status, and turns registered spread instruments into securities whose ticks and
 * prices are published again as trades and market depth. Shared lists are locked, or copied under
 * a lock, before they are read or changed. Every outcome of a security search reaches
 * securityFilterHandlers: a cached hit, a connector result or a failure. Bindings from security to
 * instrument and from security and portfolio to strategy are cached in dictionaries.
 * RegisterInstrument attaches the listeners that feed OnTicks and OnTickPair, so it must run
 * before a spread's data can reach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyveFen.ConnectionWindows;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Strategies;

namespace ChartWindows
{
	public sealed partial class TradingCore : BaseLoggerSource, IDataFeedConnector
	{
		public IEnumerable<Position> Positions
		{
			get
			{
				// Returns a copy taken under the lock, so callers can enumerate it while positions
				// keep changing.
				lock (positions)
					return positions.ToList();
			}
		}

		public IEnumerable<string> GetRoutes(Security security, Portfolio portfolio)
		{
			var connector = FindConnector(portfolio);
			if (connector != null)
				return connector.GetRoutes(security);

			// Without a connector the caller gets an empty array, never null.
			return new string[0];
		}

		public void SearchSecurities(SecurityFilter filter, Portfolio portfolio)
		{
			try
			{
				var connector = FindConnector(portfolio);
				if (connector == null)
				{
					// No connector means no search: handlers receive an exception and an empty
					// list.
					securityFilterHandlers.SafeInvoke(filter, new Exception(ResourceStrings.LookupString(-1879453896)), new List<Security>());
					return;
				}

				// A security the connector already holds with the filter's code is answered at
				// once with a one-element list and subscribed, with no connector search.
				var security = connector.Securities.FirstOrDefault(x => x.Code == filter.Code);
				if (security != null)
				{
					securityFilterHandlers.SafeInvoke(filter, null, new List<Security>
					{
						security
					});
					connector.SubscribeToMarketData(security, SubscriptionType.AllMarketData);

					return;
				}

				// The handler unsubscribes itself on its own filter's result; results of other
				// searches on the same connector pass it by.
				void OnFilterResult(SecurityFilter result, Exception error, IEnumerable<Security> found)
				{
					if (result.Equals(filter))
					{
						connector.SearchSecuritiesResult -= OnFilterResult;
						securityFilterHandlers.SafeInvoke(result, error, found);

						// Only a single match is subscribed; zero or several matches leave
						// subscription to the caller.
						if (found.Count() == 1)
							connector.SubscribeToMarketData(found.First(), SubscriptionType.AllMarketData);
					}
				}

				// The handler is attached before the search starts, so a result raised during the
				// SearchSecurities call itself still reaches it.
				connector.SearchSecuritiesResult += OnFilterResult;
				connector.SearchSecurities(filter);
			}
			catch (Exception ex)
			{
				// Any exception, including one from the connector's search, goes to the same
				// handlers with an empty list.
				securityFilterHandlers.SafeInvoke(filter, ex, new List<Security>());
			}
		}

		public void UpdateRussianMarketFlag()
		{
			List<IConnectionParams> pms;

			// GetRange copies the list under the lock, so the loop below runs without holding it.
			lock (connectionParams)
				pms = connectionParams.GetRange(0, connectionParams.Count);

			bool supported = false;
			foreach (IConnectionParams param in pms)
			{
				// Stops at the first parameter set meeting all three conditions.
				if (param.GetDataFeedConnector().IsSupportedRussianMarket && param.ConnectionState == ResourceStrings.LookupString(-1879453885) && param.IsDataFeedSource)
				{
					supported = true;
					break;
				}
			}

			// isInitialized ends true when no such parameter set exists and false when one does.
			isInitialized = !supported;
		}

		private void UpdateConnectionState()
		{
			var str = string.Empty;
			var state = TradingCoreConnectionState.Disconnected;
			List<IConnectionParams> pms;

			lock (connectionParams)
				pms = connectionParams.GetRange(0, connectionParams.Count);

			UpdateRussianMarketFlag();

			bool first = true;
			foreach (IConnectionParams param in pms)
			{
				// The fourth format argument is empty for the first entry and a newline for each
				// later one.
				string append = Environment.NewLine;
				if (first)
				{
					append = string.Empty;
					first = false;
				}

				str += string.Format(ResourceStrings.LookupString(-1879453928), param.Type, param.ID, param.ConnectionState, append);

				// One matching state is enough for Connected; with no parameters the state stays
				// Disconnected and the text stays empty.
				if (param.ConnectionState == ResourceStrings.LookupString(-1879453885))
					state = TradingCoreConnectionState.Connected;
			}

			connectionState = state;
			connectionStateChanged.SafeInvoke(state, str);
		}

		public Instrument2 FindSecurityBinding(Security security)
		{
			if (security == null) throw new ArgumentNullException(ResourceStrings.LookupString(-1879453968));
			if (security.Code == null) throw new Exception(ResourceStrings.LookupString(-1879453979));
			// The cache is checked first, so each security's instrument is looked up by scanning
			// at most once after a hit.
			if (SecurityStates.ContainsKey(security))
				return SecurityStates[security];
			foreach (var instrument in AppSession.Instruments)
			{
				// True when any of the instrument's securities is this one; the first such
				// instrument is cached and returned. A miss returns null and caches nothing, so
				// later calls scan again.
				if (!instrument.GetSecurities().All(x => x.Value != security))
				{
					SecurityStates.Add(security, instrument);
					return instrument;
				}
			}

			return null;
		}

		public void BindStrategy(Security security, Portfolio portfolio, IStrategy strategy)
		{
			// A null security or portfolio is ignored silently and raises no event.
			if (security == null)
				return;

			if (portfolio == null)
				return;

			if (!securityPortfolioStrategies.ContainsKey(security))
				securityPortfolioStrategies.Add(security, new SyncDictionary<Portfolio, IStrategy>());

			if (!securityPortfolioStrategies[security].ContainsKey(portfolio))
			{
				securityPortfolioStrategies[security].Add(portfolio, strategy);
			}
			else
			{
				// Binding again replaces the earlier strategy; strategyBound is raised on every
				// binding, including replacements.
				securityPortfolioStrategies[security][portfolio] = strategy;
			}

			strategyBound.SafeInvoke(security, portfolio, strategy);
		}

		public IStrategy GetBoundStrategy(Security security, Portfolio portfolio)
		{
			if (security == null)
				return null;

			if (portfolio == null)
				return null;

			// A missing entry at either level yields null.
			if (!securityPortfolioStrategies.ContainsKey(security))
				return null;

			if (!securityPortfolioStrategies[security].ContainsKey(portfolio))
				return null;

			return securityPortfolioStrategies[security][portfolio];
		}

		public List<IStrategy> GetStrategiesForSecurity(Security security, Portfolio portfolio)
		{
			lock (strategies)
				return strategies.Where(t => t.Security == security && t.Portfolio == portfolio).ToList();
		}

		public void AddStrategy(IStrategy strategy)
		{
			lock (strategies)
				strategies.Add(strategy);

			// The event is raised after the lock is released.
			strategyAdded.SafeInvoke(strategy);
		}

		public Security FindSecurityForPortfolio(Instrument2 instrument, Portfolio portfolio)
		{
			IDataFeedConnector connector = FindConnector(portfolio);
			if (connector != null)
			{
				// The instrument's own security for this connector wins; otherwise the
				// instrument's contract code is searched across the portfolio's accounts.
				var security = instrument.GetSecurities().TryGetValue(connector);
				if (security != null)
					return security;
			}

			SecurityFilter filter = ContractHelper.ToSecurityFilter(instrument);
			return FindSecurityByCode(portfolio, filter.Code);
		}

		private Security FindSecurityByCode(Portfolio portfolio, string code)
		{
			if (portfolio == null)
				return null;

			// Groups are tried in order and the first security found wins.
			foreach (PortfolioGroup portfolioGroup in portfolio.Accounts)
			{
				// Only groups with a non-null account id can match.
				var securityPortfolio = portfolios.FirstOrDefault(e => portfolioGroup.AccountId != null && e.AccountID == portfolioGroup.AccountId);
				if (securityPortfolio != null)
				{
					var dataFeed = FindConnector(securityPortfolio);
					if (dataFeed != null)
					{
						var security = dataFeed.Securities.FirstOrDefault(s => s.Code == code);
						if (security != null)
							return security;
					}
				}
			}

			return null;
		}

		public Security FindSecurityByInstrument(SpreadCalculator instrument)
		{
			return connectorSecurities.FirstOrDefault(s => s.Account == instrument);
		}

		public bool RegisterInstrument(SpreadCalculator instrument)
		{
			try
			{
				// A new security object is built on every call, even for an instrument already
				// registered.
				var security = new NetPositionSecurity
				{
					SecurityId = instrument.Name,
					Instrument = instrument.Name,
					Account = instrument,
					TickSize = (decimal)(double)instrument.TickSize
				};

				// The first security stored for an instrument stays, and newSecuritiesHandlers is
				// raised only that first time.
				if (!itemsByKey.ContainsKey(instrument))
				{
					itemsByKey.Add(instrument, security);

					newSecuritiesHandlers.SafeInvoke(new[] { security });
				}

				lock (connectorSecurities)
				{
					// Listeners are attached at most once per Account.
					if (connectorSecurities.FirstOrDefault(x => x.Account == security.Account) == null)
					{
						security.Account.AddTickListener(ticks => OnTicks(security, ticks));
						security.Account.AddPriceListener((first, second) => OnTickPair(security, first, second));

						connectorSecurities.Add(security);

						lock (securities)
							securities.Add(security);
					}
				}

				// Runs after every registration, repeated ones included.
				ReconcilePositions();
			}
			catch (Exception ex)
			{
				// Failure is logged and reported as false.
				LoggerHelper.LogError(this, string.Empty, ex);
				return false;
			}

			return true;
		}

		/// <summary>A spread's ticks trigger its held orders and go out as trades of its security.</summary>
		private void OnTicks(NetPositionSecurity security, List<OBVENO.Types.Tick> ticks)
		{
			new InstrumentTickRelay { Source = security, Owner = this }.OnTicks(ticks);
			security.TickSize = (decimal)security.Account.TickSize; // ChangeTickSize may have coarsened it since registration
			// Only ticks carrying a print become trades, priced in tick units times the tick size:
			// a print of 4012 with tick 0.25 gives 1003. A batch with no prints raises nothing.
			var trades = ticks.Where(t => t.Print != null).Select(t => new Trade { Security = security, Time = t.Time, Price = t.Print.Price * security.TickSize, Volume = t.Print.Volume, OrderDirection = t.Direction }).ToList();
			if (trades.Count > 0) tradesHandlers.SafeInvoke(trades);
		}

		/// <summary>A spread's prices trigger its held orders and go out as its depth.</summary>
		private void OnTickPair(NetPositionSecurity security, int bid, int ask)
		{
			new InstrumentTickRelay { Source = security, Owner = this }.OnTickPair(bid, ask);
			security.TickSize = (decimal)security.Account.TickSize;
			// Both sides share one timestamp; bid 398 and ask 400 with tick 0.5 are sent as 199
			// and 200.
			var now = DateTime.UtcNow;
			marketDepthHandlers.SafeInvoke(new MarketDepth { Security = security, Type = MarketDataType.Bid, Price = bid * security.TickSize, Time = now });
			marketDepthHandlers.SafeInvoke(new MarketDepth { Security = security, Type = MarketDataType.Ask, Price = ask * security.TickSize, Time = now });
		}

		public void RequestShutdown()
		{
			// Only sets isLoggedIn to true.
			isLoggedIn = true;
		}
	}
}
