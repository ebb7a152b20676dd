/*
 * Adapts an order-routing and market-data engine, REngine, to IDataFeedConnector. Connect queues
 * ConnectCore on the thread pool. ConnectCore wires handlers into a RapiCallbackHandler, picks a
 * connection parameter set and logs in. When the handler reports a connection, ProcessLogin runs
 * on another pool thread. It resends stored subscriptions, turns accounts into portfolios, replays
 * orders, PnL and executions for each account, and then raises Connected. After that, engine
 * callbacks for order lines, fills, PnL, failures, depth and trades update shared lists of orders,
 * trades, positions, portfolios and securities and raise the matching events. Outgoing orders,
 * cancels, modifies and subscriptions go straight to the engine, and Parent and Context objects
 * tie engine records back to Order objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using OBVENO.Common.Collections;
using OBVENO.Common;
using OBVENO.Common.Logging;
using com.omnesys.rapi;
using OBVENO.DataFeedsCore;
using RithmicConnector;
namespace RithmicPlusConnector
{
	/// <summary>
	/// State lives in this object's own lists and dictionaries. Engine callbacks on other threads
	/// change them, either under locks taken on the list objects themselves or through the
	/// Safe-prefixed helpers from OBVENO.Common. Getters hand out SafeCopy results rather than the
	/// lists.
	/// </summary>
	public class RithmicPlusConnector : BaseLoggerSource, IDataFeedConnector
	{
		/// <summary>
		/// Read by ConnectCore as the user name for both credentialed connections, and also by
		/// ToString. Nothing checks it before the login call.
		/// </summary>
		public string Login
		{
			get
			{
				return this.login;
			}
			set
			{
				this.login = value;
			}
		}

		/// <summary>
		/// Passed to the engine login call twice, paired with Login each time.
		/// </summary>
		public string Password
		{
			get
			{
				return this.password;
			}
			set
			{
				this.password = value;
			}
		}

		/// <summary>
		/// Read only by ConnectCore. The zero value selects mainConnectionParams, Rithmic01 selects
		/// rithmic01ConnectionParams, and any other value keeps defaultConnectionParams. A non-null
		/// ConnectionParams overrides all three.
		/// </summary>
		public RithmicServerType Server
		{
			get
			{
				return this.server;
			}
			set
			{
				this.server = value;
			}
		}

		/// <summary>
		/// When set, used instead of the fixed parameter set picked by Server.
		/// </summary>
		public RithmicConnectionParams2 ConnectionParams { get; set; }

		/// <summary>
		/// The capability flags return fixed values that are not tied to any runtime check: OCO,
		/// stop orders, trading and American futures return true, and the Russian market returns
		/// false.
		/// </summary>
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

		/// <summary>
		/// Set to true at the very start of ProcessLogin, before the history replays finish, and
		/// back to false by OnDisconnected. While it is false, UpdateSubscription returns at once,
		/// so subscription requests are only stored.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return this.isConnected;
			}
		}

		public bool IsSupportedRussianMarket
		{
			get
			{
				return false;
			}
		}

		public bool IsSupportedAmericanFutures
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gates the best bid/ask, depth book and trade callbacks set up in ConnectCore. While it
		/// is false, those updates are dropped, not queued.
		/// </summary>
		public bool MarketDataStreamEnabled
		{
			get
			{
				return this.marketDataStreamEnabled;
			}
			set
			{
				this.marketDataStreamEnabled = value;
			}
		}

		/// <summary>
		/// Not supported: both accessors throw NotSupportedException, as do ServerMode and
		/// TryGetOrder.
		/// </summary>
		public IEntityFactory Factory
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Filters the last trade-route list held by the callback handler down to routes whose
		/// status is up and whose exchange equals the security's. The result is materialised with
		/// ToList, so later route updates do not change a list already returned.
		/// </summary>
		public IEnumerable<string> GetRoutes(Security security)
		{
			return (from t in this.callbacks.LastTradeRouteList.TradeRoutes
			where t.Status == Constants.TRADE_ROUTE_STATUS_UP && t.Exchange == security.Exchange
			select t.TradeRoute).ToList<string>();
		}

		/// <summary>
		/// Ignores the security and returns every known portfolio.
		/// </summary>
		public IEnumerable<Portfolio> GetPortfolios(Security security)
		{
			return this.Portfolios;
		}

		/// <summary>
		/// Each collection property returns SafeCopy of its backing list instead of the list
		/// itself, because callback threads keep adding to those lists.
		/// </summary>
		public IEnumerable<Security> Securities
		{
			get
			{
				return this.securities.SafeCopy<Security>();
			}
		}

		public IEnumerable<Portfolio> Portfolios
		{
			get
			{
				return this.portfolios.SafeCopy<Portfolio>();
			}
		}

		public IEnumerable<MyTrade> MyTrades
		{
			get
			{
				return this.myTrades.SafeCopy<MyTrade>();
			}
		}

		public IEnumerable<Order> Orders
		{
			get
			{
				return this.orders.SafeCopy<Order>();
			}
		}

		public IEnumerable<Position> Positions
		{
			get
			{
				return this.positions.SafeCopy<Position>();
			}
		}

		public bool ServerMode
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Resolves a filter to one Security and always answers through SearchSecuritiesResult.
		/// Custom instruments are looked up or created under their own code and exchange. Other
		/// filters have their code rebuilt into the engine's symbol form and some exchange aliases
		/// remapped. Errors while building the symbol are reported with the exception and an empty
		/// list; they are not thrown.
		/// </summary>
		public void SearchSecurities(SecurityFilter filter)
		{
			bool flag = filter.IsCustomInstrument;
			if (flag)
			{
				// Matches on both code and exchange, so the same code under two exchanges yields
				// two separate securities.
				Security security = (Security)this.securities.FirstOrDefault(delegate (Security p)
				{
					bool sameCode = p.Code == filter.Code;
					bool result;
					if (sameCode)
					{
						Security s = p;
						result = (s.Exchange == filter.Exchange);
					}
					else
					{
						result = false;
					}
					return result;
				});
				bool flag2 = security == null;
				if (flag2)
				{
					// SecurityId is code@exchange; for example, code AB on exchange X gives AB@X.
					security = new Security
					{
						Code = filter.Code,
						Exchange = filter.Exchange,
						Instrument = filter.Code,
						SecurityId = string.Format("{0}@{1}", filter.Code, filter.Exchange)
					};
				}
				// Called with SubscriptionType.None. When disconnected it returns at once. When
				// connected and the code is not yet recorded, it loads reference data and then
				// takes the code back out of subscribedCodes. If the code was already recorded,
				// the None flags make it unsubscribe the code.
				this.UpdateSubscription(security, SubscriptionType.None);
				// Added to securities and announced through NewSecurities on every custom search,
				// whether or not the lookup above found it.
				this.securities.SafeAdd(security);
				this.newSecurities.SafeInvoke(new List<Security>
				{
					security
				});
				this.searchSecuritiesResult.SafeInvoke(filter, null, new List<Security>
				{
					security
				});
			}
			else
			{
				string exchange = filter.Exchange;
				string symbol = null;
				try
				{
					// Table from month numbers 1 to 12 to letters. The search below goes from
					// letter to number, and the symbol builders go from the number back to the
					// letter or to a two-digit month.
					Dictionary<int, string> dictionary = new Dictionary<int, string>();
					dictionary.Add(1, "F");
					dictionary.Add(2, "G");
					dictionary.Add(3, "H");
					dictionary.Add(4, "J");
					dictionary.Add(5, "K");
					dictionary.Add(6, "M");
					dictionary.Add(7, "N");
					dictionary.Add(8, "Q");
					dictionary.Add(9, "U");
					dictionary.Add(10, "V");
					dictionary.Add(11, "X");
					dictionary.Add(12, "Z");
					Dictionary<int, string> dictionary2 = dictionary;
					// Expects the code to end in one month letter followed by one year digit. A
					// code shorter than two characters, or one whose last character is not a
					// digit, throws here and lands in the catch. Example: ABZ5 gives root AB,
					// letter Z, month 12 and year 2015.
					string code = filter.Code.Substring(0, filter.Code.Length - 2);
					int num = 2010 + Convert.ToInt32(filter.Code[filter.Code.Length - 1].ToString());
					string year = filter.Code[filter.Code.Length - 2].ToString();
					// First throws when the letter is not in the table, which also ends in the
					// catch and an empty result.
					int num2 = dictionary2.First((KeyValuePair<int, string> p) => p.Value == year).Key;
					// For this fixed group of exchange names, the symbol is root plus letter plus
					// one-digit year, so ABZ5 stays ABZ5.
					bool flag3 = filter.Exchange == "CBOT" || filter.Exchange == "SGX" || filter.Exchange == "MGEX" || filter.Exchange == "EUREX" || filter.Exchange == "ICEUS" || filter.Exchange == "NYBOT" || filter.Exchange == "DME" || filter.Exchange == "HKEX_KP1";
					if (flag3)
					{
						symbol = code + dictionary2[num2] + (num - 2010).ToString();
					}
					else
					{
						// This group uses root plus two-digit month plus two-digit year, so ABZ5
						// becomes AB1215. The year part is always 10 to 19, because the year digit
						// is 0 to 9.
						bool flag4 = filter.Exchange == "HKEX" || filter.Exchange == "HKEX_MDD" || filter.Exchange == "HKEX_KP" || filter.Exchange == "HKEX_ZC";
						if (flag4)
						{
							symbol = code + num2.ToString("00") + (num - 2000).ToString();
						}
						else
						{
							// Every other exchange gets a dash-separated form, and a two-letter
							// root gets one extra dash. ABZ5 becomes AB--Z-15-, while ABCZ5
							// becomes ABC-Z-15-.
							string str = code;
							bool flag5 = code.Length == 2;
							if (flag5)
							{
								str += "-";
							}
							symbol = string.Concat(new string[]
							{
								str,
								"-",
								dictionary2[num2],
								"-",
								(num - 2000).ToString(),
								"-"
							});
						}
					}
					// These remaps change only the exchange sent to the engine and stored on the
					// security. The symbol format was already picked from the unmapped name, so an
					// alias keeps its own group's format under the new exchange.
					bool flag6 = filter.Exchange == "CME_MINI1";
					if (flag6)
					{
						exchange = "CME";
					}
					bool flag7 = filter.Exchange == "NYBOT1";
					if (flag7)
					{
						exchange = "CBOT";
					}
					bool flag8 = filter.Exchange == "ICEUS1";
					if (flag8)
					{
						exchange = "CBOT_MINI";
					}
					bool flag9 = filter.Exchange == "HKEX_KP1";
					if (flag9)
					{
						exchange = "HKEX";
					}
				}
				catch (Exception ex)
				{
					// Any parse failure is reported with the exception and an empty list, and the
					// method returns without touching securities or subscriptions.
					this.searchSecuritiesResult.SafeInvoke(filter, ex, new List<Security>());
					return;
				}
				// Looks only in reportedSecurities, which GetSecurity fills from engine reports,
				// and matches on the symbol alone. A security made by an earlier search but never
				// reported by the engine is therefore created again.
				Security security2 = this.reportedSecurities.SafeFirstOrDefault((Security p) => p.Code == symbol);
				if (security2 == null)
				{
					security2 = new Security
					{
						Code = symbol,
						Exchange = exchange,
						Instrument = symbol,
						SecurityId = string.Format("{0}@{1}", symbol, exchange)
					};
					this.securities.SafeAdd(security2);
					this.newSecurities.SafeInvoke(new List<Security>
					{
						security2
					});
				}
				// Unlike the custom branch, a found security is not added or announced again; only
				// a newly created one is.
				this.UpdateSubscription(security2, SubscriptionType.None);
				this.searchSecuritiesResult.SafeInvoke(filter, null, new List<Security>
				{
					security2
				});
			}
		}

		/// <summary>
		/// Every event accessor swaps its backing delegate with Interlocked.CompareExchange in a
		/// retry loop. It combines or removes the handler on a snapshot and retries if another
		/// thread changed the field in between, so concurrent add and remove calls do not drop
		/// handlers and no lock is taken.
		/// </summary>
		public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult
		{
			add
			{
				Action<SecurityFilter, Exception, IEnumerable<Security>> action = this.searchSecuritiesResult;
				Action<SecurityFilter, Exception, IEnumerable<Security>> action2;
				do
				{
					action2 = action;
					Action<SecurityFilter, Exception, IEnumerable<Security>> value2 = (Action<SecurityFilter, Exception, IEnumerable<Security>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<SecurityFilter, Exception, IEnumerable<Security>>>(ref this.searchSecuritiesResult, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<SecurityFilter, Exception, IEnumerable<Security>> action = this.searchSecuritiesResult;
				Action<SecurityFilter, Exception, IEnumerable<Security>> action2;
				do
				{
					action2 = action;
					Action<SecurityFilter, Exception, IEnumerable<Security>> value2 = (Action<SecurityFilter, Exception, IEnumerable<Security>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<SecurityFilter, Exception, IEnumerable<Security>>>(ref this.searchSecuritiesResult, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised only from UpdateSubscription's catch, with the security and the failure. No event
		/// signals a successful registration.
		/// </summary>
		public event Action<Security, Exception> RegisterSecurityResult
		{
			add
			{
				Action<Security, Exception> action = this.registerSecurityResult;
				Action<Security, Exception> action2;
				do
				{
					action2 = action;
					Action<Security, Exception> value2 = (Action<Security, Exception>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<Security, Exception>>(ref this.registerSecurityResult, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<Security, Exception> action = this.registerSecurityResult;
				Action<Security, Exception> action2;
				do
				{
					action2 = action;
					Action<Security, Exception> value2 = (Action<Security, Exception>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<Security, Exception>>(ref this.registerSecurityResult, value2, action2);
				}
				while (action != action2);
			}
		}

		public event Action<News> NewNews
		{
			add
			{
				Action<News> action = this.newNews;
				Action<News> action2;
				do
				{
					action2 = action;
					Action<News> value2 = (Action<News>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<News>>(ref this.newNews, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<News> action = this.newNews;
				Action<News> action2;
				do
				{
					action2 = action;
					Action<News> value2 = (Action<News>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<News>>(ref this.newNews, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised at the end of ProcessLogin, after every account replay and the trade-route list
		/// have finished. It is not raised when the engine first reports a connection.
		/// </summary>
		public event Action Connected
		{
			add
			{
				Action action = this.connected;
				Action action2;
				do
				{
					action2 = action;
					Action value2 = (Action)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action>(ref this.connected, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action action = this.connected;
				Action action2;
				do
				{
					action2 = action;
					Action value2 = (Action)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action>(ref this.connected, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised from OnDisconnected right after isConnected is cleared.
		/// </summary>
		public event Action Disconnected
		{
			add
			{
				Action action = this.disconnected;
				Action action2;
				do
				{
					action2 = action;
					Action value2 = (Action)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action>(ref this.disconnected, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action action = this.disconnected;
				Action action2;
				do
				{
					action2 = action;
					Action value2 = (Action)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action>(ref this.disconnected, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised with one trade by the live fill handler, and with a batch of only unseen trades
		/// by the execution replay handler.
		/// </summary>
		public event Action<IEnumerable<MyTrade>> NewMyTrades
		{
			add
			{
				Action<IEnumerable<MyTrade>> action = this.newMyTrades;
				Action<IEnumerable<MyTrade>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<MyTrade>> value2 = (Action<IEnumerable<MyTrade>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<MyTrade>>>(ref this.newMyTrades, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<MyTrade>> action = this.newMyTrades;
				Action<IEnumerable<MyTrade>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<MyTrade>> value2 = (Action<IEnumerable<MyTrade>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<MyTrade>>>(ref this.newMyTrades, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised only when OnLineInfo meets an order number it has not stored yet. Later lines for
		/// that order go to OrderChanged instead.
		/// </summary>
		public event Action<IEnumerable<Order>> NewOrders
		{
			add
			{
				Action<IEnumerable<Order>> action = this.newOrders;
				Action<IEnumerable<Order>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Order>> value2 = (Action<IEnumerable<Order>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Order>>>(ref this.newOrders, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Order>> action = this.newOrders;
				Action<IEnumerable<Order>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Order>> value2 = (Action<IEnumerable<Order>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Order>>>(ref this.newOrders, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised by OnPnl for positions created there; updates to existing positions go to
		/// PositionsChanged.
		/// </summary>
		public event Action<IEnumerable<Position>> NewPositions
		{
			add
			{
				Action<IEnumerable<Position>> action = this.newPositions;
				Action<IEnumerable<Position>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Position>> value2 = (Action<IEnumerable<Position>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Position>>>(ref this.newPositions, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Position>> action = this.newPositions;
				Action<IEnumerable<Position>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Position>> value2 = (Action<IEnumerable<Position>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Position>>>(ref this.newPositions, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised once for each account that ProcessLogin has not seen before.
		/// </summary>
		public event Action<IEnumerable<Portfolio>> NewPortfolios
		{
			add
			{
				Action<IEnumerable<Portfolio>> action = this.newPortfolios;
				Action<IEnumerable<Portfolio>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Portfolio>> value2 = (Action<IEnumerable<Portfolio>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Portfolio>>>(ref this.newPortfolios, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Portfolio>> action = this.newPortfolios;
				Action<IEnumerable<Portfolio>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Portfolio>> value2 = (Action<IEnumerable<Portfolio>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Portfolio>>>(ref this.newPortfolios, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised whenever SearchSecurities or GetSecurity creates a new Security object.
		/// </summary>
		public event Action<IEnumerable<Security>> NewSecurities
		{
			add
			{
				Action<IEnumerable<Security>> action = this.newSecurities;
				Action<IEnumerable<Security>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Security>> value2 = (Action<IEnumerable<Security>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Security>>>(ref this.newSecurities, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Security>> action = this.newSecurities;
				Action<IEnumerable<Security>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Security>> value2 = (Action<IEnumerable<Security>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Security>>>(ref this.newSecurities, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised through OnOrderChanged for each line update of an order that is already stored.
		/// </summary>
		public event Action<Order> OrderChanged
		{
			add
			{
				Action<Order> action = this.orderChanged;
				Action<Order> action2;
				do
				{
					action2 = action;
					Action<Order> value2 = (Action<Order>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<Order>>(ref this.orderChanged, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<Order> action = this.orderChanged;
				Action<Order> action2;
				do
				{
					action2 = action;
					Action<Order> value2 = (Action<Order>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<Order>>(ref this.orderChanged, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised with the exception message when RegisterOrder throws, and with the engine's text
		/// by OnOrderFailure.
		/// </summary>
		public event Action<string, Order> OrdersRegisterFailed
		{
			add
			{
				Action<string, Order> action = this.ordersRegisterFailed;
				Action<string, Order> action2;
				do
				{
					action2 = action;
					Action<string, Order> value2 = (Action<string, Order>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<string, Order>>(ref this.ordersRegisterFailed, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<string, Order> action = this.ordersRegisterFailed;
				Action<string, Order> action2;
				do
				{
					action2 = action;
					Action<string, Order> value2 = (Action<string, Order>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<string, Order>>(ref this.ordersRegisterFailed, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised by OnOrderNotCancelled after the order has been taken out of cancellingOrders.
		/// </summary>
		public event Action<string, Order> OrdersCancelFailed
		{
			add
			{
				Action<string, Order> action = this.ordersCancelFailed;
				Action<string, Order> action2;
				do
				{
					action2 = action;
					Action<string, Order> value2 = (Action<string, Order>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<string, Order>>(ref this.ordersCancelFailed, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<string, Order> action = this.ordersCancelFailed;
				Action<string, Order> action2;
				do
				{
					action2 = action;
					Action<string, Order> value2 = (Action<string, Order>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<string, Order>>(ref this.ordersCancelFailed, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// For account-level reports, raised only when balance or closed PnL changed. For
		/// per-symbol reports, raised every time.
		/// </summary>
		public event Action<IEnumerable<Portfolio>> PortfoliosChanged
		{
			add
			{
				Action<IEnumerable<Portfolio>> action = this.portfoliosChanged;
				Action<IEnumerable<Portfolio>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Portfolio>> value2 = (Action<IEnumerable<Portfolio>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Portfolio>>>(ref this.portfoliosChanged, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Portfolio>> action = this.portfoliosChanged;
				Action<IEnumerable<Portfolio>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Portfolio>> value2 = (Action<IEnumerable<Portfolio>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Portfolio>>>(ref this.portfoliosChanged, value2, action2);
				}
				while (action != action2);
			}
		}

		public event Action<IEnumerable<Position>> PositionsChanged
		{
			add
			{
				Action<IEnumerable<Position>> action = this.positionsChanged;
				Action<IEnumerable<Position>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Position>> value2 = (Action<IEnumerable<Position>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Position>>>(ref this.positionsChanged, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Position>> action = this.positionsChanged;
				Action<IEnumerable<Position>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Position>> value2 = (Action<IEnumerable<Position>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Position>>>(ref this.positionsChanged, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Each raw market data event is raised only while MarketDataStreamEnabled is true when the
		/// engine callback runs.
		/// </summary>
		public event Action<MarketDepth> BestBidAskUpdates
		{
			add
			{
				Action<MarketDepth> action = this.bestBidAskUpdates;
				Action<MarketDepth> action2;
				do
				{
					action2 = action;
					Action<MarketDepth> value2 = (Action<MarketDepth>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<MarketDepth>>(ref this.bestBidAskUpdates, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<MarketDepth> action = this.bestBidAskUpdates;
				Action<MarketDepth> action2;
				do
				{
					action2 = action;
					Action<MarketDepth> value2 = (Action<MarketDepth>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<MarketDepth>>(ref this.bestBidAskUpdates, value2, action2);
				}
				while (action != action2);
			}
		}

		public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate
		{
			add
			{
				Action<IEnumerable<MarketDepth>> action = this.marketDepthsUpdate;
				Action<IEnumerable<MarketDepth>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<MarketDepth>> value2 = (Action<IEnumerable<MarketDepth>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<MarketDepth>>>(ref this.marketDepthsUpdate, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<MarketDepth>> action = this.marketDepthsUpdate;
				Action<IEnumerable<MarketDepth>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<MarketDepth>> value2 = (Action<IEnumerable<MarketDepth>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<MarketDepth>>>(ref this.marketDepthsUpdate, value2, action2);
				}
				while (action != action2);
			}
		}

		public event Action<IEnumerable<Trade>> NewTrades
		{
			add
			{
				Action<IEnumerable<Trade>> action = this.newTrades;
				Action<IEnumerable<Trade>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Trade>> value2 = (Action<IEnumerable<Trade>>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Trade>>>(ref this.newTrades, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<IEnumerable<Trade>> action = this.newTrades;
				Action<IEnumerable<Trade>> action2;
				do
				{
					action2 = action;
					Action<IEnumerable<Trade>> value2 = (Action<IEnumerable<Trade>>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<IEnumerable<Trade>>>(ref this.newTrades, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Raised with a new Exception wrapping a message by RaiseError, and with the original
		/// exception by ConnectCore.
		/// </summary>
		public event Action<Exception> Error
		{
			add
			{
				Action<Exception> action = this.error;
				Action<Exception> action2;
				do
				{
					action2 = action;
					Action<Exception> value2 = (Action<Exception>)Delegate.Combine(action2, value);
					action = Interlocked.CompareExchange<Action<Exception>>(ref this.error, value2, action2);
				}
				while (action != action2);
			}
			remove
			{
				Action<Exception> action = this.error;
				Action<Exception> action2;
				do
				{
					action2 = action;
					Action<Exception> value2 = (Action<Exception>)Delegate.Remove(action2, value);
					action = Interlocked.CompareExchange<Action<Exception>>(ref this.error, value2, action2);
				}
				while (action != action2);
			}
		}

		/// <summary>
		/// Returns at once and the login runs on a pool thread. Success arrives later through
		/// Connected, and setup errors arrive through Error.
		/// </summary>
		public void Connect()
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.ConnectCore));
		}

		/// <summary>
		/// Logout and shutdown are tried separately, so a failing logout still lets shutdown run.
		/// Every exception is swallowed, including the null reference when Connect never ran. No
		/// connector state is changed here; only OnDisconnected clears isConnected.
		/// </summary>
		public void Disconnect()
		{
			LoggerHelper.LogInfo(this, "Disconnect", new object[0]);
			try
			{
				try
				{
					LoggerHelper.LogInfo(this, "Logout", new object[0]);
					this.engine.logout();
				}
				catch
				{
				}
				try
				{
					LoggerHelper.LogInfo(this, "Shutdown", new object[0]);
					this.engine.shutdown();
				}
				catch
				{
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// cancellingOrders stops a second cancel for the same order from being sent. Only
		/// OnOrderNotCancelled removes an entry, so after an accepted cancel the order stays listed
		/// and any later cancel of it returns here.
		/// </summary>
		public void CancelOrder(Order order)
		{
			try
			{
				List<Order> list = this.cancellingOrders;
				lock (list)
				{
					bool flag2 = this.cancellingOrders.Contains(order);
					if (flag2)
					{
						return;
					}
					this.cancellingOrders.Add(order);
				}
				// Parent must be the LineInfo attached by OnLineInfo or CreateOrder. An order the
				// engine never reported fails here on the cast or on null, and the failure goes to
				// Error.
				LineInfo lineInfo = (LineInfo)order.Parent;
				this.engine.cancelOrder(lineInfo.Account, lineInfo.OrderNum, lineInfo.EntryType, string.Empty, string.Empty, lineInfo.Context);
			}
			catch (Exception ex)
			{
				this.RaiseError(ex.Message);
			}
		}

		/// <summary>
		/// Builds engine parameters that match order.Type. It sends them at once, or, when OCOGroup
		/// is set, parks them in ocoGroups until a second order of that group arrives and then
		/// sends the group together. The Order itself is passed as Context, so CreateOrder and the
		/// failure handlers can map engine reports back to this same object.
		/// </summary>
		public void RegisterOrder(Order order)
		{
			try
			{
				string instrument = order.Security.Instrument;
				string exchange = order.Security.Exchange;
				string text = order.Route;
				bool flag = string.IsNullOrEmpty(text);
				if (flag)
				{
					// An empty route falls back to the first up route for the exchange, or to an
					// empty string when there is none.
					text = this.GetTradeRoute(exchange);
				}
				// A null ExpiryDate makes the order good-till-cancelled. Any non-null date,
				// whatever its value, makes it a day order.
				string text2 = Constants.ORDER_DURATION_DAY;
				DateTime? expiryDate = order.ExpiryDate;
				bool flag2 = expiryDate == null;
				if (flag2)
				{
					text2 = Constants.ORDER_DURATION_GTC;
				}
				// An order without a Portfolio is dropped without a word: there is no engine call
				// and no failure event. Portfolio.Data must be the AccountInfo that ProcessLogin
				// stored there.
				bool flag3 = order.Portfolio == null;
				if (!flag3)
				{
					AccountInfo account = (AccountInfo)order.Portfolio.Data;
					bool flag4 = false;
					List<OrderParams> list = new List<OrderParams>();
					// The list taken here is the very object stored in ocoGroups, so adding to it
					// below adds to the stored group.
					bool flag5 = !string.IsNullOrWhiteSpace(order.OCOGroup);
					if (flag5)
					{
						flag4 = true;
						bool flag6 = !this.ocoGroups.ContainsKey(order.OCOGroup);
						if (flag6)
						{
							this.ocoGroups.Add(order.OCOGroup, new List<OrderParams>());
						}
						list = this.ocoGroups[order.OCOGroup];
					}
					// Only Limit, Stop, StopLimit and Market are handled. Any other type is
					// neither sent nor reported as failed.
					bool flag7 = order.Type == OrderTypes.Limit;
					if (flag7)
					{
						LimitOrderParams limitOrderParams = new LimitOrderParams();
						limitOrderParams.Symbol = instrument;
						limitOrderParams.Exchange = exchange;
						limitOrderParams.Qty = order.QuantityToFill;
						limitOrderParams.EntryType = Constants.ORDER_ENTRY_TYPE_MANUAL;
						limitOrderParams.Price = (double)order.Price;
						limitOrderParams.Tag = null;
						limitOrderParams.UserMsg = order.Comment;
						limitOrderParams.BuySellType = ((order.Direction == OrderDirections.Buy) ? Constants.BUY_SELL_TYPE_BUY : Constants.BUY_SELL_TYPE_SELL);
						limitOrderParams.Duration = text2;
						limitOrderParams.Account = account;
						limitOrderParams.Context = order;
						limitOrderParams.TradeRoute = text;
						LimitOrderParams limitOrderParams2 = limitOrderParams;
						bool flag8 = flag4;
						if (flag8)
						{
							list.Add(new OrderParams(limitOrderParams2));
						}
						else
						{
							this.engine.sendOrder(limitOrderParams2);
						}
					}
					else
					{
						bool flag9 = order.Type == OrderTypes.Stop;
						if (flag9)
						{
							StopMarketOrderParams stopMarketOrderParams = new StopMarketOrderParams();
							stopMarketOrderParams.Symbol = instrument;
							stopMarketOrderParams.Exchange = exchange;
							stopMarketOrderParams.Qty = order.QuantityToFill;
							stopMarketOrderParams.EntryType = Constants.ORDER_ENTRY_TYPE_MANUAL;
							stopMarketOrderParams.Tag = null;
							stopMarketOrderParams.UserMsg = order.Comment;
							stopMarketOrderParams.BuySellType = ((order.Direction == OrderDirections.Buy) ? Constants.BUY_SELL_TYPE_BUY : Constants.BUY_SELL_TYPE_SELL);
							stopMarketOrderParams.Duration = text2;
							stopMarketOrderParams.Account = account;
							stopMarketOrderParams.TriggerPrice = (double)order.TriggerPrice;
							stopMarketOrderParams.Context = order;
							stopMarketOrderParams.TradeRoute = text;
							StopMarketOrderParams stopMarketOrderParams2 = stopMarketOrderParams;
							bool flag10 = flag4;
							if (flag10)
							{
								list.Add(new OrderParams(stopMarketOrderParams2));
							}
							else
							{
								this.engine.sendOrder(stopMarketOrderParams2);
							}
						}
						else
						{
							bool flag11 = order.Type == OrderTypes.StopLimit;
							if (flag11)
							{
								StopLimitOrderParams stopLimitOrderParams = new StopLimitOrderParams();
								stopLimitOrderParams.Symbol = instrument;
								stopLimitOrderParams.Exchange = exchange;
								stopLimitOrderParams.Qty = order.QuantityToFill;
								stopLimitOrderParams.EntryType = Constants.ORDER_ENTRY_TYPE_MANUAL;
								stopLimitOrderParams.Tag = null;
								stopLimitOrderParams.UserMsg = order.Comment;
								stopLimitOrderParams.BuySellType = ((order.Direction == OrderDirections.Buy) ? Constants.BUY_SELL_TYPE_BUY : Constants.BUY_SELL_TYPE_SELL);
								stopLimitOrderParams.Duration = text2;
								stopLimitOrderParams.Account = account;
								stopLimitOrderParams.TriggerPrice = (double)order.TriggerPrice;
								stopLimitOrderParams.Price = (double)order.Price;
								stopLimitOrderParams.Context = order;
								stopLimitOrderParams.TradeRoute = text;
								StopLimitOrderParams stopLimitOrderParams2 = stopLimitOrderParams;
								bool flag12 = flag4;
								if (flag12)
								{
									list.Add(new OrderParams(stopLimitOrderParams2));
								}
								else
								{
									this.engine.sendOrder(stopLimitOrderParams2);
								}
							}
							else
							{
								bool flag13 = order.Type == OrderTypes.Market;
								if (flag13)
								{
									MarketOrderParams marketOrderParams = new MarketOrderParams();
									marketOrderParams.Symbol = instrument;
									marketOrderParams.Exchange = exchange;
									marketOrderParams.Qty = order.QuantityToFill;
									marketOrderParams.EntryType = Constants.ORDER_ENTRY_TYPE_MANUAL;
									marketOrderParams.Tag = null;
									marketOrderParams.UserMsg = order.Comment;
									marketOrderParams.BuySellType = ((order.Direction == OrderDirections.Buy) ? Constants.BUY_SELL_TYPE_BUY : Constants.BUY_SELL_TYPE_SELL);
									marketOrderParams.Duration = text2;
									marketOrderParams.Account = account;
									marketOrderParams.Context = order;
									marketOrderParams.TradeRoute = text;
									MarketOrderParams marketOrderParams2 = marketOrderParams;
									bool flag14 = flag4;
									if (flag14)
									{
										list.Add(new OrderParams(marketOrderParams2));
									}
									else
									{
										this.engine.sendOrder(marketOrderParams2);
									}
								}
							}
						}
					}
					// A group is sent once it holds two or more orders, and is then removed. The
					// first order of a group waits; a third order with the same group name starts
					// a new group and waits too.
					bool flag15 = flag4 && list.Count > 1;
					if (flag15)
					{
						this.ocoGroups.Remove(order.OCOGroup);
						ReadOnlyCollection<OrderParams> list2 = new ReadOnlyCollection<OrderParams>(list);
						this.engine.sendOcaList("All Or None", list2);
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are reported for each order through OrdersRegisterFailed instead of
				// being thrown; this includes a failed cast of Portfolio.Data.
				this.ordersRegisterFailed.SafeInvoke(ex.Message, order);
			}
		}

		/// <summary>
		/// Orders are registered one at a time, in sequence order. A failure in one is reported and
		/// the rest still go, and OCO pairing follows this order.
		/// </summary>
		public void RegisterOrders(IEnumerable<Order> orders)
		{
			foreach (Order order in orders)
			{
				this.RegisterOrder(order);
			}
		}

		/// <summary>
		/// Takes the engine identity (account, order number, entry type and original order type)
		/// from order.Parent, and the new prices and quantity from newOrder. Symbol and exchange
		/// come from the original order's Security, and newOrder becomes the Context that engine
		/// replies carry.
		/// </summary>
		public void ModifyOrder(Order order, Order newOrder)
		{
			try
			{
				string instrument = order.Security.Instrument;
				string exchange = order.Security.Exchange;
				LineInfo lineInfo = (LineInfo)order.Parent;
				bool flag = lineInfo == null;
				if (!flag)
				{
					// Limit and limit-if-touched orders get a new price. Market and
					// market-if-touched lines have no branch here and are left unchanged.
					bool flag2 = lineInfo.OrderType == Constants.ORDER_TYPE_LIMIT || lineInfo.OrderType == Constants.ORDER_TYPE_LMT_IF_TOUCHED;
					if (flag2)
					{
						ModifyLimitOrderParams modifyLimitOrderParams = new ModifyLimitOrderParams();
						modifyLimitOrderParams.Account = lineInfo.Account;
						modifyLimitOrderParams.EntryType = lineInfo.EntryType;
						modifyLimitOrderParams.Exchange = exchange;
						modifyLimitOrderParams.OrderNum = lineInfo.OrderNum;
						modifyLimitOrderParams.Price = (double)newOrder.Price;
						modifyLimitOrderParams.Qty = newOrder.QuantityToFill;
						modifyLimitOrderParams.Symbol = instrument;
						modifyLimitOrderParams.Context = newOrder;
						ModifyLimitOrderParams parameters = modifyLimitOrderParams;
						this.engine.modifyOrder(parameters);
					}
					bool flag3 = lineInfo.OrderType == Constants.ORDER_TYPE_STOP_MARKET;
					if (flag3)
					{
						ModifyStopMarketOrderParams modifyStopMarketOrderParams = new ModifyStopMarketOrderParams();
						modifyStopMarketOrderParams.Account = lineInfo.Account;
						modifyStopMarketOrderParams.EntryType = lineInfo.EntryType;
						modifyStopMarketOrderParams.Exchange = exchange;
						modifyStopMarketOrderParams.OrderNum = lineInfo.OrderNum;
						modifyStopMarketOrderParams.TriggerPrice = (double)newOrder.TriggerPrice;
						modifyStopMarketOrderParams.Qty = newOrder.QuantityToFill;
						modifyStopMarketOrderParams.Symbol = instrument;
						modifyStopMarketOrderParams.Context = newOrder;
						ModifyStopMarketOrderParams parameters2 = modifyStopMarketOrderParams;
						this.engine.modifyOrder(parameters2);
					}
					bool flag4 = lineInfo.OrderType == Constants.ORDER_TYPE_STOP_LIMIT;
					if (flag4)
					{
						// Keeps the original gap between trigger and limit and ignores
						// newOrder.Price. Trigger 100 with limit 98 gives a gap of 2, so a new
						// trigger of 105 sets the limit to 103.
						double num = lineInfo.TriggerPrice - lineInfo.PriceToFill;
						ModifyStopLimitOrderParams modifyStopLimitOrderParams = new ModifyStopLimitOrderParams();
						modifyStopLimitOrderParams.Account = lineInfo.Account;
						modifyStopLimitOrderParams.EntryType = lineInfo.EntryType;
						modifyStopLimitOrderParams.Exchange = exchange;
						modifyStopLimitOrderParams.OrderNum = lineInfo.OrderNum;
						modifyStopLimitOrderParams.TriggerPrice = (double)newOrder.TriggerPrice;
						modifyStopLimitOrderParams.Price = (double)newOrder.TriggerPrice - num;
						modifyStopLimitOrderParams.Qty = newOrder.QuantityToFill;
						modifyStopLimitOrderParams.Symbol = instrument;
						modifyStopLimitOrderParams.Context = newOrder;
						ModifyStopLimitOrderParams parameters3 = modifyStopLimitOrderParams;
						this.engine.modifyOrder(parameters3);
					}
				}
			}
			catch (Exception ex)
			{
				this.RaiseError(ex.Message);
			}
		}

		public Order TryGetOrder(long extId)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Registering a security means asking for every market data type.
		/// </summary>
		public void RegisterSecurity(Security security)
		{
			this.SubscribeToMarketData(security, SubscriptionType.All);
		}

		/// <summary>
		/// Merges the requested types into the stored set with OR, so this call only ever adds
		/// types: stored Trade plus a Level1 request gives Trade|Level1. UpdateSubscription runs
		/// even when nothing changed, which resends the subscription while connected.
		/// </summary>
		public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			SubscriptionType subscriptionType;
			bool flag = this.subscriptions.TryGetValue(security, out subscriptionType);
			if (flag)
			{
				SubscriptionType subscriptionType2 = subscriptionType | subscriptionTypes;
				bool flag2 = subscriptionType2 != subscriptionType;
				if (flag2)
				{
					subscriptionType = subscriptionType2;
					this.subscriptions[security] = subscriptionType;
				}
			}
			else
			{
				subscriptionType = subscriptionTypes;
				this.subscriptions.Add(security, subscriptionType);
			}
			this.UpdateSubscription(security, subscriptionType);
		}

		/// <summary>
		/// Types are toggled with XOR. Stored Trade|Level1 with a Level1 request leaves Trade,
		/// while requesting a type that is not stored turns it on. UpdateSubscription runs only
		/// when the value changed, and the entry stays in subscriptions even when it reaches None.
		/// </summary>
		public void UnsubscribeFromMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			bool flag = false;
			SubscriptionType subscriptionType;
			bool flag2 = this.subscriptions.TryGetValue(security, out subscriptionType);
			if (flag2)
			{
				SubscriptionType subscriptionType2 = subscriptionType ^ subscriptionTypes;
				bool flag3 = subscriptionType2 != subscriptionType;
				if (flag3)
				{
					subscriptionType = subscriptionType2;
					this.subscriptions[security] = subscriptionType;
					flag = true;
				}
			}
			bool flag4 = flag;
			if (flag4)
			{
				this.UpdateSubscription(security, subscriptionType);
			}
		}

		/// <summary>
		/// Does nothing until connected; ProcessLogin replays the stored subscriptions later. A
		/// code not yet in subscribedCodes first gets price-increment and reference data requests.
		/// A recorded code is unsubscribed and then subscribed again with the new flags. Errors are
		/// logged and reported through RegisterSecurityResult.
		/// </summary>
		private void UpdateSubscription(Security security, SubscriptionType subscriptionTypes)
		{
			try
			{
				bool flag = !this.IsConnected;
				if (!flag)
				{
					bool flag2 = this.subscribedCodes.SafeFirstOrDefault((string p) => p == security.Code) != null;
					LoggerHelper.LogInfo(this, "Subscribe {0}. Type {1}", new object[]
					{
						security.Code,
						subscriptionTypes
					});
					bool flag3 = !flag2;
					if (flag3)
					{
						this.engine.getPriceIncrInfo(security.Exchange, security.Code, security);
						this.engine.getRefData(security.Exchange, security.Code, security);
						// Blocks in 50 ms steps with no timeout. It ends only when TickCost
						// becomes nonzero; a value of -1 ends it with an instrument-not-found
						// error.
						do
						{
							Thread.Sleep(50);
							if (security.TickCost == -1m)
							{
								LoggerHelper.LogError(this, "Failed to get reference data for " + security.Code, new object[0]);
								throw new Exception("Instrument not found");
							}
						}
						while (security.TickCost == 0m);
					}
					bool flag4 = flag2;
					if (flag4)
					{
						// A recorded code is unsubscribed before the new flags are sent. When the
						// new flags are empty, this unsubscribe is the whole effect.
						this.engine.unsubscribe(security.Exchange, security.Code);
					}
					// Maps Trade to Prints, Level1 to Best and MarketDepth to Quotes; for example,
					// Trade|MarketDepth gives Prints|Quotes.
					SubscriptionFlags subscriptionFlags = 0;
					bool flag5 = (subscriptionTypes & SubscriptionType.Trade) == SubscriptionType.Trade;
					if (flag5)
					{
						subscriptionFlags |= SubscriptionFlags.Prints;
					}
					bool flag6 = (subscriptionTypes & SubscriptionType.Level1) == SubscriptionType.Level1;
					if (flag6)
					{
						subscriptionFlags |= SubscriptionFlags.Best;
					}
					bool flag7 = (subscriptionTypes & SubscriptionType.MarketDepth) == SubscriptionType.MarketDepth;
					if (flag7)
					{
						subscriptionFlags |= SubscriptionFlags.Quotes;
					}
					bool flag8 = subscriptionFlags != 0;
					if (flag8)
					{
						try
						{
							this.engine.subscribe(security.Exchange, security.Code, subscriptionFlags, security);
						}
						catch (Exception ex)
						{
							// Only this one engine message is ignored, so the code is still
							// recorded below. Any other subscribe error is rethrown to the outer
							// catch.
							bool flag9 = ex.Message != "Error occurred while sending data over the Plant Connection. Check whether the connection has been established.";
							if (flag9)
							{
								throw;
							}
						}
						bool flag10 = (subscriptionTypes & SubscriptionType.MarketDepth) == SubscriptionType.MarketDepth;
						if (flag10)
						{
							// Depth subscriptions also ask the engine to rebuild the full book for
							// the security.
							this.engine.rebuildBook(security.Exchange, security.Code, security);
						}
					}
					bool flag11 = !flag2;
					if (flag11)
					{
						// A newly recorded code also becomes the Security used by existing orders,
						// trades and positions with that code, and by later engine reports.
						this.subscribedCodes.SafeAdd(security.Code);
						this.ReplaceSecurity(security.Code, security);
					}
					// With no flags, the code goes back out of subscribedCodes, so the next call
					// for it reloads reference data.
					bool flag12 = subscriptionFlags == 0;
					if (flag12)
					{
						List<string> list = this.subscribedCodes;
						lock (list)
						{
							bool flag14 = this.subscribedCodes.Contains(security.Code);
							if (flag14)
							{
								this.subscribedCodes.Remove(security.Code);
							}
						}
					}
				}
			}
			catch (Exception ex2)
			{
				LoggerHelper.LogError(this, "SubscribeToMarketData: failed to subscribe " + security.Code, new object[0]);
				this.registerSecurityResult.SafeInvoke(security, ex2);
			}
		}

		/// <summary>
		/// Replaces references to placeholder securities made by GetSecurity (those in
		/// reportedSecurities) that have the same Instrument, on orders, trades and positions. It
		/// then maps the code to sec2 so later reports resolve to it. Locks nest from the outer
		/// list to reportedSecurities.
		/// </summary>
		private void ReplaceSecurity(string code, Security sec2)
		{
			List<Order> list = this.orders;
			lock (list)
			{
				foreach (Order order in this.orders)
				{
					List<Security> list2 = this.reportedSecurities;
					lock (list2)
					{
						bool flag2 = this.reportedSecurities.Contains(order.Security) && order.Security.Instrument == code;
						if (flag2)
						{
							order.Security = sec2;
						}
					}
				}
			}
			List<MyTrade> list3 = this.myTrades;
			lock (list3)
			{
				foreach (MyTrade myTrade in this.myTrades)
				{
					List<Security> list4 = this.reportedSecurities;
					lock (list4)
					{
						bool flag4 = this.reportedSecurities.Contains(myTrade.Security) && myTrade.Security.Instrument == code;
						if (flag4)
						{
							myTrade.Security = sec2;
						}
					}
				}
			}
			List<Position> list5 = this.positions;
			lock (list5)
			{
				foreach (Position position in this.positions)
				{
					List<Security> list6 = this.reportedSecurities;
					lock (list6)
					{
						bool flag6 = this.reportedSecurities.Contains(position.Security) && position.Security.Instrument == code;
						if (flag6)
						{
							position.Security = sec2;
						}
					}
				}
			}
			Dictionary<string, Security> dictionary = this.securitiesByCode;
			lock (dictionary)
			{
				bool flag8 = this.securitiesByCode.ContainsKey(code);
				if (flag8)
				{
					this.securitiesByCode[code] = sec2;
				}
				else
				{
					this.securitiesByCode.Add(code, sec2);
				}
			}
		}

		/// <summary>
		/// Returns the Security mapped to an engine symbol, or creates a placeholder, announces it
		/// and records it in reportedSecurities so ReplaceSecurity can swap it later. The key is
		/// the symbol alone, so the same symbol on another exchange returns the first security.
		/// </summary>
		private Security GetSecurity(string symbol, string exchange)
		{
			Dictionary<string, Security> dictionary = this.securitiesByCode;
			Security result;
			lock (dictionary)
			{
				Security security;
				bool flag2 = this.securitiesByCode.TryGetValue(symbol, out security);
				if (flag2)
				{
					result = security;
				}
				else
				{
					Security security2 = new Security
					{
						Code = symbol,
						Exchange = exchange,
						Instrument = symbol,
						SecurityId = string.Format("{0}@{1}", symbol, exchange)
					};
					this.securities.SafeAdd(security2);
					this.newSecurities.SafeInvoke(new List<Security>
					{
						security2
					});
					this.reportedSecurities.SafeAdd(security2);
					this.securitiesByCode.Add(symbol, security2);
					result = security2;
				}
			}
			return result;
		}

		/// <summary>
		/// Same filter as GetRoutes, but returns the first match. An empty string means no up
		/// route, and RegisterOrder sends that empty string as it is.
		/// </summary>
		private string GetTradeRoute(string exchange)
		{
			foreach (TradeRouteInfo tradeRouteInfo in this.callbacks.LastTradeRouteList.TradeRoutes)
			{
				bool flag = tradeRouteInfo.Status != Constants.TRADE_ROUTE_STATUS_UP;
				if (!flag)
				{
					bool flag2 = tradeRouteInfo.Exchange == exchange;
					if (flag2)
					{
						return tradeRouteInfo.TradeRoute;
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Runs on a pool thread after the engine reports connected, and the order of steps
		/// matters. isConnected is set first so the replayed subscriptions reach the engine, and
		/// subscribedCodes is cleared so every security reloads reference data. Portfolios must
		/// exist before orders are replayed, because CreateOrder looks them up. Each replay blocks
		/// until its signal arrives. Exceptions are only logged, and then Connected is never
		/// raised.
		/// </summary>
		private void ProcessLogin()
		{
			try
			{
				this.isConnected = true;
				// One auto-reset handle is shared by the PnL replay, the execution replay and the
				// route list. Each WaitOne has no timeout.
				EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
				List<string> list = this.subscribedCodes;
				lock (list)
				{
					this.subscribedCodes.Clear();
				}
				object syncRoot = this.subscriptions.SyncRoot;
				lock (syncRoot)
				{
					// Each entry is resent with its own value. SubscribeToMarketData finds nothing
					// new to merge, so it does not write to the dictionary being enumerated.
					foreach (KeyValuePair<Security, SubscriptionType> keyValuePair in this.subscriptions)
					{
						this.SubscribeToMarketData(keyValuePair.Key, keyValuePair.Value);
					}
				}
				LoggerHelper.LogInfo(this, "Getting portfolios and positions...", new object[0]);
				// Polls every 100 ms, with no timeout, until the callback handler holds an account
				// list.
				while (this.callbacks.LastAccountList == null)
				{
					Thread.Sleep(100);
				}
				LoggerHelper.LogInfo(this, "Processing accounts...", new object[0]);
				foreach (AccountInfo account in this.callbacks.LastAccountList.Accounts)
				{
					// On a later login, existing portfolios are kept and only new accounts are
					// added and announced.
					bool flag4 = this.portfolios.SafeFirstOrDefault((Portfolio p) => p.AccountID == account.AccountId) == null;
					if (flag4)
					{
						Portfolio portfolio = new Portfolio();
						portfolio.AccountID = account.AccountId;
						portfolio.Data = account;
						portfolio.FcmId = account.FcmId;
						portfolio.IbId = account.IbId;
						Portfolio portfolio2 = portfolio;
						this.portfolios.SafeAdd(portfolio2);
						this.newPortfolios.SafeInvoke(new List<Portfolio>
						{
							portfolio2
						});
					}
					LoggerHelper.LogInfo(this, "Getting historical Account Balance update for {0}", new object[]
					{
						account.AccountId
					});
					AccountSession replayRequest = new AccountSession();
					replayRequest.Account = account;
					AccountSession emitter = replayRequest;
					// Order history replay: the session gathers lines and sets ReadyHandle. The
					// lines then go through OnLineInfo just like live updates, creating Orders and
					// raising NewOrders.
					this.engine.replayAllOrders(account, 0, 0, emitter);
					emitter.ReadyHandle.WaitOne();
					foreach (LineInfo lineInfo in emitter.Lines)
					{
						this.OnLineInfo(lineInfo);
					}
					LoggerHelper.LogInfo(this, "Processed historical Account Balance update for {0}", new object[]
					{
						account.AccountId
					});
					LoggerHelper.LogInfo(this, "Getting historical PnL update for {0}", new object[]
					{
						account.AccountId
					});
					this.engine.replayPnl(account, eventWaitHandle);
					eventWaitHandle.WaitOne();
					eventWaitHandle.Reset();
					LoggerHelper.LogInfo(this, "Processed historical PnL update for {0}", new object[]
					{
						account.AccountId
					});
					LoggerHelper.LogInfo(this, "Getting Executions and Orders for {0}", new object[]
					{
						account.AccountId
					});
					this.engine.replayExecutions(account, 0, 0, eventWaitHandle);
					eventWaitHandle.WaitOne();
					eventWaitHandle.Reset();
					LoggerHelper.LogInfo(this, "Processed Executions and Orders for {0}", new object[]
					{
						account.AccountId
					});
					// Live PnL and order subscriptions are made only while loginCompleted is
					// false, that is, before the first completed login since ConnectCore last ran.
					// Later logins only replay.
					bool flag5 = !this.loginCompleted;
					if (flag5)
					{
						LoggerHelper.LogInfo(this, "Subscribing for {0}", new object[]
						{
							account.AccountId
						});
						this.engine.subscribePnl(account);
						this.engine.subscribeOrder(account);
						LoggerHelper.LogInfo(this, "Subscribed for {0}", new object[]
						{
							account.AccountId
						});
					}
					Thread.Sleep(100);
				}
				LoggerHelper.LogInfo(this, "Getting of historical updates completed", new object[0]);
				// The route list is fetched last; GetRoutes and GetTradeRoute read what it stores.
				this.engine.listTradeRoutes(eventWaitHandle);
				eventWaitHandle.WaitOne();
				LoggerHelper.LogInfo(this, "Login procedure completed", new object[0]);
				this.loginCompleted = true;
				this.connected.SafeInvoke();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this, string.Empty, ex);
			}
		}

		/// <summary>
		/// Clears isConnected and raises Disconnected. Stored subscriptions and all lists are kept
		/// for the next ProcessLogin.
		/// </summary>
		private void OnDisconnected()
		{
			try
			{
				this.isConnected = false;
				this.disconnected.SafeInvoke();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Wraps engine messages and exception text in a new Exception for the Error event.
		/// Exceptions thrown by handlers are swallowed.
		/// </summary>
		private void RaiseError(string message)
		{
			try
			{
				this.error.SafeInvoke(new Exception(message));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Handles both live and replayed PnL reports. A report missing symbol or exchange updates
		/// the account's Balance and ClosedPnL. A report with both updates or creates the Position
		/// for that account and security, then recomputes the portfolio's OpenPnL.
		/// </summary>
		private void OnPnl(PnlInfo pnl)
		{
			try
			{
				List<Position> changedPositions = new List<Position>();
				List<Position> addedPositions = new List<Position>();
				bool flag = pnl.Symbol == null || pnl.Exchange == null;
				if (flag)
				{
					Portfolio portfolio = this.portfolios.SafeFirstOrDefault((Portfolio p) => p.AccountID == pnl.Account.AccountId);
					bool flag2 = portfolio != null;
					if (flag2)
					{
						// Change is judged before the assignments. With stored balance 1000 and
						// reported 1000, but closed PnL moving from 0 to 50, the second check sets
						// the flag. A field not marked Use is reset to 0 without counting as a
						// change.
						bool flag3 = pnl.AccountBalance.Use && portfolio.Balance != (decimal)((double)pnl.AccountBalance.Value);
						if (pnl.ClosedPnl.Use && portfolio.ClosedPnL != (decimal)((double)pnl.ClosedPnl.Value))
						{
							flag3 = true;
						}
						bool use = pnl.AccountBalance.Use;
						if (use)
						{
							portfolio.Balance = (decimal)((double)pnl.AccountBalance.Value);
						}
						else
						{
							portfolio.Balance = 0m;
						}
						bool use2 = pnl.ClosedPnl.Use;
						if (use2)
						{
							portfolio.ClosedPnL = (decimal)((double)pnl.ClosedPnl.Value);
						}
						else
						{
							portfolio.ClosedPnL = 0m;
						}
						if (flag3)
						{
							this.portfoliosChanged.SafeInvoke(new List<Portfolio>
							{
								portfolio
							});
						}
					}
				}
				else
				{
					Security security = this.GetSecurity(pnl.Symbol, pnl.Exchange);
					// If no portfolio matches the account, portfolio2 is null and the lookups
					// below throw into the catch, which reports through Error.
					Portfolio portfolio2 = this.portfolios.SafeFirstOrDefault((Portfolio p) => p.AccountID == pnl.Account.AccountId);
					decimal num = 0m;
					decimal num2 = 0m;
					decimal num3 = 0m;
					bool use3 = pnl.OpenPnl.Use;
					if (use3)
					{
						num2 = (decimal)((double)pnl.OpenPnl.Value);
					}
					bool use4 = pnl.ClosedPnl.Use;
					if (use4)
					{
						num3 = (decimal)((double)pnl.ClosedPnl.Value);
					}
					bool use5 = pnl.AvgOpenFillPrice.Use;
					if (use5)
					{
						num = (decimal)((double)pnl.AvgOpenFillPrice.Value);
					}
					// Fields not marked Use stay 0; Volume is copied as it is.
					Position position = new Position
					{
						AveragePrice = num,
						Portfolio = portfolio2,
						Security = security,
						UnrealizedPnL = num2,
						Volume = pnl.Position.Value,
						RealizedPnL = num3
					};
					List<Position> list = this.positions;
					lock (list)
					{
						// Positions are matched by account and by the same Security object, which
						// GetSecurity keeps to one per symbol.
						Position position2 = this.positions.FirstOrDefault((Position p) => p.Portfolio.AccountID == position.Portfolio.AccountID && p.Security == position.Security);
						bool flag4 = position2 != null;
						if (flag4)
						{
							bool flag5 = position2.Volume != position.Volume;
							if (flag5)
							{
								LoggerHelper.LogInfo(this, "Volume update for {0}. From {1} to {2}", new object[]
								{
									position2.Security.Instrument,
									position2.Volume,
									position.Volume
								});
							}
							position2.AveragePrice = position.AveragePrice;
							position2.UnrealizedPnL = position.UnrealizedPnL;
							position2.Volume = position.Volume;
							position2.RealizedPnL = position.RealizedPnL;
							changedPositions.Add(position2);
						}
						else
						{
							addedPositions.Add(position);
							this.positions.Add(position);
						}
						// OpenPnL is the sum of UnrealizedPnL over all positions of the account;
						// unrealized values of 120 and -20 give 100.
						decimal num4 = 0m;
						foreach (Position position3 in from p in this.positions
						where p.Portfolio.AccountID == portfolio2.AccountID
						select p)
						{
							num4 += position3.UnrealizedPnL;
						}
						portfolio2.OpenPnL = num4;
					}
					if (changedPositions.Count != 0)
					{
						this.positionsChanged.SafeInvoke(changedPositions);
					}
					if (addedPositions.Count != 0)
					{
						this.newPositions.SafeInvoke(addedPositions);
					}
					// Every per-symbol report marks the portfolio as changed, because OpenPnL was
					// just recomputed.
					this.portfoliosChanged.SafeInvoke(new List<Portfolio>
					{
						portfolio2
					});
				}
			}
			catch (Exception ex)
			{
				this.RaiseError(ex.Message);
			}
		}

		/// <summary>
		/// Reports without the Order as Context are ignored. Taking the order out of
		/// cancellingOrders lets CancelOrder try it again.
		/// </summary>
		private void OnOrderNotCancelled(OrderNotCancelledReport report)
		{
			try
			{
				bool flag = report.Context != null;
				if (flag)
				{
					Order order = (Order)report.Context;
					List<Order> list = this.cancellingOrders;
					lock (list)
					{
						bool flag2 = this.cancellingOrders.Contains(order);
						if (flag2)
						{
							this.cancellingOrders.Remove(order);
						}
					}
					this.ordersCancelFailed.SafeInvoke(report.Text, order);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Only reports that carry the Order that RegisterOrder passed as Context reach
		/// OrdersRegisterFailed.
		/// </summary>
		private void OnOrderFailure(OrderFailureReport report)
		{
			try
			{
				bool flag = report.Context != null;
				if (flag)
				{
					Order order = (Order)report.Context;
					this.ordersRegisterFailed.SafeInvoke(report.Text, order);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Matches an engine line to a stored Order by order number. An unknown number creates the
		/// Order (reusing the Context object when present), links earlier orphan fills, stores it
		/// and raises NewOrders. A known number updates type, side, prices, quantities, state, time
		/// and Parent in place and goes through OnOrderChanged. Every error is swallowed.
		/// </summary>
		private void OnLineInfo(LineInfo lineInfo)
		{
			try
			{
				bool flag = true;
				Order order = this.orders.SafeFirstOrDefault((Order p) => p.Id == lineInfo.OrderNum);
				bool flag2 = order == null;
				if (flag2)
				{
					order = this.CreateOrder(lineInfo);
					List<MyTrade> list = this.myTrades;
					lock (list)
					{
						// A fill can arrive before its order line. Such a trade has a null Order
						// and its fill report as Parent, and is linked here by order number.
						foreach (MyTrade myTrade in from p in this.myTrades
						where p.Order == null && p.Parent != null
						select p)
						{
							OrderFillReport parent = (OrderFillReport)myTrade.Parent;
							bool flag3 = parent.OrderNum == order.Id;
							if (flag3)
							{
								myTrade.Order = order;
							}
						}
					}
					if (order != null)
					{
						this.orders.SafeAdd(order);
					}
					flag = false;
				}
				else
				{
					OrderDirections direction = OrderDirections.Buy;
					bool flag4 = lineInfo.BuySellType == Constants.BUY_SELL_TYPE_SELL;
					if (flag4)
					{
						direction = OrderDirections.Sell;
					}
					// Engine time is seconds since 1970-01-01 plus microseconds, which are
					// converted to milliseconds. Ssboe 60 and Usecs 500000 give 00:01:00.5 on that
					// date.
					DateTime time = new DateTime(1970, 1, 1).AddSeconds(lineInfo.Ssboe).AddMilliseconds((double)lineInfo.Usecs / 1000.0);
					decimal price = 0m;
					decimal triggerPrice = 0m;
					try
					{
						bool flag7 = !lineInfo.PriceToFill.IsNanOrInfinity();
						if (flag7)
						{
							price = (decimal)lineInfo.PriceToFill;
						}
					}
					catch
					{
					}
					try
					{
						bool flag8 = !lineInfo.TriggerPrice.IsNanOrInfinity();
						if (flag8)
						{
							triggerPrice = (decimal)lineInfo.TriggerPrice;
						}
					}
					catch
					{
					}
					order.Type = this.GetOrderType(lineInfo.OrderType);
					order.Direction = direction;
					order.Price = price;
					order.TriggerPrice = triggerPrice;
					// A zero QuantityToFill leaves quantity and Unfilled as they were. Otherwise
					// Unfilled is QuantityToFill minus Filled, so 5 and 2 give 3.
					bool flag9 = lineInfo.QuantityToFill != 0;
					if (flag9)
					{
						order.QuantityToFill = lineInfo.QuantityToFill;
						order.Unfilled = lineInfo.QuantityToFill - lineInfo.Filled;
					}
					order.State = this.GetOrderState(lineInfo.Status);
					order.Time = time;
					order.Parent = lineInfo;
				}
				bool flag10 = flag;
				if (flag10)
				{
					this.OnOrderChanged(order);
				}
				else
				{
					bool flag11 = order != null;
					if (flag11)
					{
						this.newOrders.SafeInvoke(new List<Order>
						{
							order
						});
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// After OrderChanged, a cancelled order with an entry in replacementOrders has its
		/// replacement registered and the entry removed.
		/// </summary>
		private void OnOrderChanged(Order order)
		{
			this.orderChanged.SafeInvoke(order);
			bool canceled = order.Canceled;
			if (canceled)
			{
				bool flag = this.replacementOrders.ContainsKey(order);
				if (flag)
				{
					this.RegisterOrder(this.replacementOrders[order]);
					this.replacementOrders.Remove(order);
				}
			}
		}

		/// <summary>
		/// Portfolio and Order may be null when the account or order is not known yet; OnLineInfo
		/// fills in Order later from the report kept as Parent. A NaN or infinite fill price gives
		/// 0.
		/// </summary>
		private MyTrade CreateMyTrade(OrderFillReport report)
		{
			Portfolio portfolio = this.portfolios.SafeFirstOrDefault((Portfolio p) => p.AccountID == report.Account.AccountId);
			OrderDirections orderDirection = OrderDirections.Buy;
			bool flag = report.BuySellType == Constants.BUY_SELL_TYPE_SELL;
			if (flag)
			{
				orderDirection = OrderDirections.Sell;
			}
			Security security = this.GetSecurity(report.Symbol, report.Exchange);
			DateTime time = new DateTime(1970, 1, 1).AddSeconds(report.Ssboe).AddMilliseconds((double)report.Usecs / 1000.0);
			decimal price = 0m;
			bool flag2 = !report.FillPrice.IsNanOrInfinity();
			if (flag2)
			{
				price = (decimal)report.FillPrice;
			}
			MyTrade result = new MyTrade
			{
				Portfolio = portfolio,
				Id = report.ReportId,
				Price = price,
				Volume = report.FillSize,
				OrderDirection = orderDirection,
				Security = security,
				Time = time,
				Order = this.orders.SafeFirstOrDefault((Order p) => p.Id == report.OrderNum),
				Parent = report
			};
			return result;
		}

		/// <summary>
		/// Returns null for a line without a symbol, and OnLineInfo then stores and raises nothing.
		/// When the line carries the Order sent by RegisterOrder as Context, that same object is
		/// filled in, so the caller's instance becomes the tracked order.
		/// </summary>
		private Order CreateOrder(LineInfo lineInfo)
		{
			bool flag = lineInfo.Symbol == null;
			Order result;
			if (flag)
			{
				result = null;
			}
			else
			{
				Order order = new Order();
				bool flag2 = lineInfo.Context != null;
				if (flag2)
				{
					order = (Order)lineInfo.Context;
				}
				OrderDirections direction = OrderDirections.Buy;
				bool flag3 = lineInfo.BuySellType == Constants.BUY_SELL_TYPE_SELL;
				if (flag3)
				{
					direction = OrderDirections.Sell;
				}
				// Day orders get today's date as expiry. GTC and every other duration leave it
				// null.
				DateTime? expiryDate = null;
				bool flag4 = lineInfo.OrderDuration == Constants.ORDER_DURATION_DAY;
				if (flag4)
				{
					expiryDate = new DateTime?(DateTime.Today);
				}
				bool flag5 = lineInfo.OrderDuration == Constants.ORDER_DURATION_GTC;
				if (flag5)
				{
					expiryDate = null;
				}
				Security security = this.GetSecurity(lineInfo.Symbol, lineInfo.Exchange);
				Portfolio portfolio = this.portfolios.SafeFirstOrDefault((Portfolio p) => p.AccountID == lineInfo.Account.AccountId);
				OrderStates state = this.GetOrderState(lineInfo.Status);
				DateTime time = new DateTime(1970, 1, 1).AddSeconds(lineInfo.Ssboe).AddMilliseconds((double)lineInfo.Usecs / 1000.0);
				decimal price = 0m;
				decimal triggerPrice = 0m;
				// The casts sit in try blocks because a finite double outside decimal's range
				// throws OverflowException; the price then stays 0.
				try
				{
					bool flag6 = !lineInfo.PriceToFill.IsNanOrInfinity();
					if (flag6)
					{
						price = (decimal)lineInfo.PriceToFill;
					}
				}
				catch
				{
				}
				try
				{
					bool flag7 = !lineInfo.TriggerPrice.IsNanOrInfinity();
					if (flag7)
					{
						triggerPrice = (decimal)lineInfo.TriggerPrice;
					}
				}
				catch
				{
				}
				long extId;
				// A non-numeric exchange order id leaves ExtId at 0.
				long.TryParse(lineInfo.ExchOrdId, out extId);
				order.ExtId = extId;
				order.Id = lineInfo.OrderNum;
				order.Parent = lineInfo;
				order.Comment = lineInfo.Text;
				order.Direction = direction;
				order.ExpiryDate = expiryDate;
				order.Price = price;
				order.TriggerPrice = triggerPrice;
				order.Security = security;
				order.Unfilled = lineInfo.QuantityToFill - lineInfo.Filled;
				order.QuantityToFill = lineInfo.QuantityToFill;
				order.Portfolio = portfolio;
				order.State = state;
				order.Time = time;
				order.Type = this.GetOrderType(lineInfo.OrderType);
				result = order;
			}
			return result;
		}

		/// <summary>
		/// Market and market-if-touched map to Market, stop-market to Stop and stop-limit to
		/// StopLimit. Every other value, including limit-if-touched and unknown strings, maps to
		/// Limit.
		/// </summary>
		private OrderTypes GetOrderType(string orderType)
		{
			OrderTypes result = OrderTypes.Limit;
			bool flag = orderType == Constants.ORDER_TYPE_MARKET || orderType == Constants.ORDER_TYPE_MKT_IF_TOUCHED;
			if (flag)
			{
				result = OrderTypes.Market;
			}
			bool flag2 = orderType == Constants.ORDER_TYPE_STOP_MARKET;
			if (flag2)
			{
				result = OrderTypes.Stop;
			}
			bool flag3 = orderType == Constants.ORDER_TYPE_STOP_LIMIT;
			if (flag3)
			{
				result = OrderTypes.StopLimit;
			}
			return result;
		}

		/// <summary>
		/// Open means Active, the six pending statuses mean Pending, and any other status,
		/// including unknown ones, means Done.
		/// </summary>
		private OrderStates GetOrderState(string status)
		{
			OrderStates result = OrderStates.Done;
			bool flag = status == Constants.LINE_STATUS_OPEN;
			if (flag)
			{
				result = OrderStates.Active;
			}
			else
			{
				bool flag2 = status == Constants.LINE_STATUS_PENDING_OPEN || status == Constants.LINE_STATUS_PENDING_CANCEL || status == Constants.LINE_STATUS_PENDING_MODIFY || status == Constants.LINE_STATUS_MODIFY_PENDING || status == Constants.LINE_STATUS_TRIGGER_PENDING || status == Constants.LINE_STATUS_MOD_TRIGGER_PENDING;
				if (flag2)
				{
					result = OrderStates.Pending;
				}
			}
			return result;
		}

		public override string ToString()
		{
			return "Rithmic Connector " + this.Login;
		}

		/// <summary>
		/// Builds a fresh callback handler on each call, so handlers wired by an earlier Connect go
		/// away with the old handler. It then logs in with a new REngine. Login finishes
		/// asynchronously, when the connected handler queues ProcessLogin. Setup errors are logged
		/// and raised through Error.
		/// </summary>
		private void ConnectCore(object state)
		{
			try
			{
				LoggerHelper.LogInfo(this, "Starting Rithmic+ Connector", new object[0]);
				this.loginCompleted = false;
				this.callbacks = new RapiCallbackHandler();
				this.callbacks.AddFillHandler(delegate (OrderFillReport report)
				{
					try
					{
						MyTrade myTrade = this.CreateMyTrade(report);
						List<MyTrade> list;
						// Fills are deduplicated by trade Id under the myTrades lock. The
						// execution replay handler adds to the same list with the same check.
						lock (list = this.myTrades)
						{
							MyTrade myTrade2 = this.myTrades.FirstOrDefault((MyTrade p) => p.Id == myTrade.Id);
							bool flag3 = myTrade2 != null;
							if (flag3)
							{
								return;
							}
							this.myTrades.SafeAdd(myTrade);
						}
						this.newMyTrades.SafeInvoke(new List<MyTrade>
						{
							myTrade
						});
					}
					catch
					{
					}
				});
				this.callbacks.AddLineHandler(new Action<LineInfo>(this.OnLineInfo));
				this.callbacks.AddConnectedHandler(delegate ()
				{
					// ProcessLogin blocks on replays and polling, so it runs on its own pool
					// thread instead of inside this callback.
					ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessLoginCore));
				});
				this.callbacks.AddDisconnectedHandler(new Action(this.OnDisconnected));
				this.callbacks.AddPnlUpdateHandler(new Action<PnlInfo>(this.OnPnl));
				this.callbacks.AddPnlReplayHandler(new Action<PnlInfo>(this.OnPnl));
				this.callbacks.AddAlertHandler(delegate (AlertInfo alert)
				{
					LoggerHelper.LogInfo(this, alert.Message, new object[0]);
				});
				this.callbacks.AddMessageHandler(new Action<string>(this.RaiseError));
				this.callbacks.AddExecutionReplayHandler(delegate (ExecutionReplayInfo replay)
				{
					try
					{
						// Only replays with return code 0 are used. Zero-volume executions are
						// dropped, and the rest are added only when no trade with the same Id is
						// stored.
						bool flag = replay.RpCode == 0;
						if (flag)
						{
							List<MyTrade> list = (from p in replay.Executions
							select this.CreateMyTrade(p) into p
							where p.Volume != 0
							select p).ToList<MyTrade>();
							List<MyTrade> list2 = new List<MyTrade>();
							List<MyTrade> list3 = this.myTrades;
							lock (list3)
							{
								using (List<MyTrade>.Enumerator enumerator = list.GetEnumerator())
								{
									while (enumerator.MoveNext())
									{
										MyTrade trade = enumerator.Current;
										bool flag4 = !this.myTrades.Any((MyTrade p) => p.Id == trade.Id);
										if (flag4)
										{
											list2.Add(trade);
										}
									}
								}
								this.myTrades.AddRange(list2);
							}
							bool flag2 = ListChecks.HasElements<MyTrade>(list2);
							if (flag2)
							{
								this.newMyTrades.SafeInvoke(list2);
							}
						}
					}
					catch
					{
					}
				});
				this.callbacks.AddFailureHandler(new Action<OrderFailureReport>(this.OnOrderFailure));
				this.callbacks.AddNotCancelledHandler(new Action<OrderNotCancelledReport>(this.OnOrderNotCancelled));
				this.callbacks.AddMarketDepthHandler(delegate (MarketDepth depth)
				{
					try
					{
						bool marketDataStreamEnabled = this.MarketDataStreamEnabled;
						if (marketDataStreamEnabled)
						{
							this.bestBidAskUpdates.SafeInvoke(depth);
						}
					}
					catch
					{
					}
				});
				this.callbacks.AddTradeHandler(delegate (Trade tick)
				{
					try
					{
						bool marketDataStreamEnabled = this.MarketDataStreamEnabled;
						if (marketDataStreamEnabled)
						{
							this.newTrades.SafeInvoke(new List<Trade>
							{
								tick
							});
						}
					}
					catch
					{
					}
				});
				this.callbacks.AddDepthBookHandler(delegate (IEnumerable<MarketDepth> depths)
				{
					try
					{
						bool marketDataStreamEnabled = this.MarketDataStreamEnabled;
						if (marketDataStreamEnabled)
						{
							this.marketDepthsUpdate.SafeInvoke(depths);
						}
					}
					catch
					{
					}
				});
				// Selection goes default, then main for server value 0, then rithmic01 for
				// Rithmic01, and a set ConnectionParams overrides whichever was chosen.
				RithmicConnectionParams2 rithmicConnectionParams = this.defaultConnectionParams;
				bool useMain = this.Server == 0;
				if (useMain)
				{
					rithmicConnectionParams = this.mainConnectionParams;
				}
				bool useRithmic01 = this.Server == RithmicServerType.Rithmic01;
				if (useRithmic01)
				{
					rithmicConnectionParams = this.rithmic01ConnectionParams;
				}
				rithmicConnectionParams = this.ConnectionParams ?? rithmicConnectionParams;
				this.engine = new REngine(rithmicConnectionParams.ConnectionParams);
				// The same login and password go with both credentialed connection points.
				this.engine.login(this.callbacks, this.Login, this.Password, rithmicConnectionParams.MarketDataConnectionPoint, this.Login, this.Password, rithmicConnectionParams.TickerConnectionPoint, rithmicConnectionParams.PnLConnectionPoint, rithmicConnectionParams.OrderHistoryConnectionPoint);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogError(this, string.Empty, ex);
				this.error.SafeInvoke(ex);
			}
		}

		private void ProcessLoginCore(object state)
		{
			this.ProcessLogin();
		}

		/// <summary>
		/// Desired market data types per security. They survive disconnects and ProcessLogin
		/// replays them while holding SyncRoot.
		/// </summary>
		private readonly SyncDictionary<Security, SubscriptionType> subscriptions = new SyncDictionary<Security, SubscriptionType>();

		private readonly List<Order> cancellingOrders = new List<Order>();

		/// <summary>
		/// Codes whose reference data was loaded and whose subscription was sent. Cleared at each
		/// login and used to decide between a first load and a resubscribe.
		/// </summary>
		private readonly List<string> subscribedCodes = new List<string>();

		/// <summary>
		/// Placeholder securities made by GetSecurity from engine reports; ReplaceSecurity only
		/// swaps references to these.
		/// </summary>
		private readonly List<Security> reportedSecurities = new List<Security>();

		/// <summary>
		/// Engine symbol to the Security used for reports. GetSecurity reads and fills it, and
		/// ReplaceSecurity overwrites entries.
		/// </summary>
		private readonly Dictionary<string, Security> securitiesByCode = new Dictionary<string, Security>();

		/// <summary>
		/// Null until ConnectCore runs; each Connect creates a new engine.
		/// </summary>
		private REngine engine;

		/// <summary>
		/// Replaced in ConnectCore. This initial instance serves only route lookups made before
		/// Connect.
		/// </summary>
		private RapiCallbackHandler callbacks = new RapiCallbackHandler();

		private RithmicServerType server;

		private bool isConnected;

		/// <summary>
		/// False from ConnectCore until ProcessLogin finishes; guards the one-time live PnL and
		/// order subscriptions.
		/// </summary>
		private bool loginCompleted;

		private Action<SecurityFilter, Exception, IEnumerable<Security>> searchSecuritiesResult;

		private Action<Security, Exception> registerSecurityResult;

		private Action<News> newNews;

		private Action connected;

		private Action disconnected;

		private readonly List<Security> securities = new List<Security>();

		/// <summary>
		/// Filled by ProcessLogin; each Data holds the engine AccountInfo that RegisterOrder casts
		/// back.
		/// </summary>
		private readonly List<Portfolio> portfolios = new List<Portfolio>();

		private readonly List<MyTrade> myTrades = new List<MyTrade>();

		/// <summary>
		/// Looked up by Id, which CreateOrder sets from the engine order number.
		/// </summary>
		private readonly List<Order> orders = new List<Order>();

		private readonly List<Position> positions = new List<Position>();

		private Action<IEnumerable<MyTrade>> newMyTrades;

		private Action<IEnumerable<Order>> newOrders;

		private Action<IEnumerable<Position>> newPositions;

		private Action<IEnumerable<Portfolio>> newPortfolios;

		private Action<IEnumerable<Security>> newSecurities;

		private Action<Order> orderChanged;

		private Action<string, Order> ordersRegisterFailed;

		private Action<string, Order> ordersCancelFailed;

		/// <summary>
		/// Maps an order to the order to register once the first is cancelled; read by
		/// OnOrderChanged.
		/// </summary>
		private SyncDictionary<Order, Order> replacementOrders = new SyncDictionary<Order, Order>();

		/// <summary>
		/// Pending OCO order parameters by group name, kept until the group holds two or more.
		/// </summary>
		private SyncDictionary<string, List<OrderParams>> ocoGroups = new SyncDictionary<string, List<OrderParams>>();

		private Action<IEnumerable<Portfolio>> portfoliosChanged;

		private Action<IEnumerable<Position>> positionsChanged;

		private Action<MarketDepth> bestBidAskUpdates;

		private Action<IEnumerable<MarketDepth>> marketDepthsUpdate;

		private Action<IEnumerable<Trade>> newTrades;

		private Action<Exception> error;

		private string login;

		private string password;

		/// <summary>
		/// Connection parameter set chosen in ConnectCore when Server matches neither named case
		/// and ConnectionParams is null.
		/// </summary>
		private readonly RithmicConnectionParams2 defaultConnectionParams = new RithmicConnectionParams2
		{
			ConnectionParams = new REngineParams
			{
				AdmCnnctPt = "GW_operator2.theomne.net:65000",
				DmnSrvrAddr = "us_colo-dc_ldc_rapi_pp_sz1.theomne.net:35974,gw2_forced_failure.theomne.net:35974,us_colo-dc_ldc_rapi_pp_sz2.theomne.net:35974,gw1_kc3.theomne.net:35974,gw1_kc1.theomne.net:35974",
				DomainName = "mcrun_dmn",
				LicSrvrAddr = "utahcon.com:56500",
				LocBrokAddr = "gw1_kc1.theomne.net:64100",
				LoggerAddr = "logs.theomne.net:54243",
				CertFile = "rapi.cert.pem",
				AppName = "MICRORITHMIC:ATSautospot",
				AppVersion = "4.14.0.0",
				AdmCallbacks = new AlertCallbacks(),
				LogFilePath = string.Empty
			},
			TickerConnectionPoint = "GW_throughput1.theomne.net:35831",
			MarketDataConnectionPoint = "GW_market_data3.theomne.net:35833",
			OrderHistoryConnectionPoint = "GW_infra1.theomne.net:35841",
			PnLConnectionPoint = "GW_sbpnl1.theomne.net:35840"
		};

		private RithmicConnectionParams2 rithmic01ConnectionParams = new RithmicConnectionParams2
		{
			ConnectionParams = new REngineParams
			{
				AdmCnnctPt = "GW_operator2.theomne.net:65000",
				DmnSrvrAddr = "penguin3:15017,penguin4:15017",
				DomainName = "rithmicatsdev",
				LicSrvrAddr = "queequeg2.theomne.net:35054,queequeg1.theomne.net:35054",
				LocBrokAddr = "queequeg1.theomne.net:65418",
				LoggerAddr = "queequeg1.theomne.net:50912",
				CertFile = "rapi.cert.pem",
				AppName = "MICRORITHMIC:ATSautospot",
				AppVersion = "4.14.0.0",
				AdmCallbacks = new AlertCallbacks(),
				LogFilePath = string.Empty
			},
			TickerConnectionPoint = "66.28.223.100:48024",
			MarketDataConnectionPoint = "66.28.223.100:48026",
			OrderHistoryConnectionPoint = "66.28.223.100:48025",
			PnLConnectionPoint = "66.28.223.100:48027"
		};

		private RithmicConnectionParams2 mainConnectionParams = new RithmicConnectionParams2
		{
			ConnectionParams = new REngineParams
			{
				AdmCnnctPt = "GW_operator2.theomne.net:65000",
				DmnSrvrAddr = "cra-colo-gw2.theomne.net:35880,cra-colo-gw1.theomne.net:35880,us_colo-dc_gwg_gw1_pp_anti0.theomne.net:35880,gw3_kc3_anti1.theomne.net:35880,gw21_kc2.theomne.net:35880",
				DomainName = "VOL_RTS_PROD_CR_DMN",
				LicSrvrAddr = "USDATADC2-WWWA.theomne.net:33099,USDATADC3-WWWA.theomne.net:33099,USINFRACHI2-GGWS.theomne.net:33099,USINFRACHI4-GGWS.theomne.net:33099,USINFRACHI7-GGWS.theomne.net:33099,USINFRAROS1-GGWS.theomne.net:33099,USINFRAROS7-GGWS.theomne.net:33099,USINFRAROS9-GGWS.theomne.net:33099",
				LocBrokAddr = "gw21_kc2.theomne.net:34900,gw22_kc3.theomne.net:34900",
				LoggerAddr = "queequeg2.theomne.net:37387,queequeg1.theomne.net:37387",
				CertFile = "rapi.cert.pem",
				AppName = "MICRORITHMIC:ATSautospot",
				AppVersion = "4.14.0.0",
				AdmCallbacks = new AlertCallbacks(),
				LogFilePath = string.Empty
			},
			TickerConnectionPoint = "GW_throughput1.theomne.net:35851",
			MarketDataConnectionPoint = "GW_market_data1.theomne.net:35838",
			OrderHistoryConnectionPoint = "GW_infra3.theomne.net:35849",
			PnLConnectionPoint = "GW_sbpnl3_co.theomne.net:35850"
		};

		private RithmicConnectionParams2 spareConnectionParams1 = new RithmicConnectionParams2
		{
			ConnectionParams = new REngineParams
			{
				AdmCnnctPt = "GW_operator2.theomne.net:65000",
				DmnSrvrAddr = "cra-colo-gw2.theomne.net:35880,cra-colo-gw1.theomne.net:35880,us_colo-dc_gwg_gw1_pp_anti0.theomne.net:35880,gw3_kc3_anti1.theomne.net:35880,gw21_kc2.theomne.net:35880",
				DomainName = "VOL_RTS_PROD_CR_DMN",
				LicSrvrAddr = "USDATADC2-WWWA.theomne.net:33099,USDATADC3-WWWA.theomne.net:33099,USINFRACHI2-GGWS.theomne.net:33099,USINFRACHI4-GGWS.theomne.net:33099,USINFRACHI7-GGWS.theomne.net:33099,USINFRAROS1-GGWS.theomne.net:33099,USINFRAROS7-GGWS.theomne.net:33099,USINFRAROS9-GGWS.theomne.net:33099",
				LocBrokAddr = "gw21_kc2.theomne.net:34900,gw22_kc3.theomne.net:34900",
				LoggerAddr = "queequeg2.theomne.net:37387,queequeg1.theomne.net:37387",
				CertFile = "rapi.cert.pem",
				AppName = "MICRORITHMIC:ATSautospot",
				AppVersion = "4.14.0.0",
				AdmCallbacks = new AlertCallbacks(),
				LogFilePath = string.Empty
			},
			TickerConnectionPoint = "GW_throughput1.theomne.net:35851",
			MarketDataConnectionPoint = "GW_market_data1.theomne.net:35838",
			OrderHistoryConnectionPoint = "GW_infra3.theomne.net:35849",
			PnLConnectionPoint = "GW_sbpnl3_co.theomne.net:35850"
		};

		private RithmicConnectionParams2 spareConnectionParams2 = new RithmicConnectionParams2
		{
			ConnectionParams = new REngineParams
			{
				AdmCnnctPt = "GW_operator2.theomne.net:65000",
				DmnSrvrAddr = "cra-colo-gw2.theomne.net:35880,cra-colo-gw1.theomne.net:35880,us_colo-dc_gwg_gw1_pp_anti0.theomne.net:35880,gw3_kc3_anti1.theomne.net:35880,gw21_kc2.theomne.net:35880",
				DomainName = "VOL_RTS_PROD_CR_DMN",
				LicSrvrAddr = "USDATADC2-WWWA.theomne.net:33099,USDATADC3-WWWA.theomne.net:33099,USINFRACHI2-GGWS.theomne.net:33099,USINFRACHI4-GGWS.theomne.net:33099,USINFRACHI7-GGWS.theomne.net:33099,USINFRAROS1-GGWS.theomne.net:33099,USINFRAROS7-GGWS.theomne.net:33099,USINFRAROS9-GGWS.theomne.net:33099",
				LocBrokAddr = "gw21_kc2.theomne.net:34900,gw22_kc3.theomne.net:34900",
				LoggerAddr = "queequeg2.theomne.net:37387,queequeg1.theomne.net:37387",
				CertFile = "rapi.cert.pem",
				AppName = "MICRORITHMIC:ATSautospot",
				AppVersion = "4.14.0.0",
				AdmCallbacks = new AlertCallbacks(),
				LogFilePath = string.Empty
			},
			TickerConnectionPoint = "GW_throughput1.theomne.net:35851",
			MarketDataConnectionPoint = "GW_market_data1.theomne.net:35838",
			OrderHistoryConnectionPoint = "GW_infra3.theomne.net:35849",
			PnLConnectionPoint = "GW_sbpnl3_co.theomne.net:35850"
		};

		/// <summary>
		/// Defaults to false, so depth and trade callbacks are dropped until a caller enables the
		/// stream.
		/// </summary>
		private bool marketDataStreamEnabled;
	}
}
