/*
 * Adapts the IBApi socket client to the IDataFeedConnector interface and also serves as its
 * EWrapper, so outgoing requests go out through m_client and every reply comes back into this same
 * class as a callback. Those callbacks fill in-memory lists of securities, portfolios, orders and
 * positions and raise the matching events. Request ids connect the two directions: searches are
 * keyed in m_contractDetailsFromReqId, each MarketDataBridge owns the ticker ids of its tick and
 * depth requests, and m_orderIdToOrder links locally placed orders to later order and execution
 * callbacks. After managedAccounts arrives, requestOpenData runs on a pool thread and steps
 * through FA, positions, open orders and executions, with each step waiting on a handle that a
 * matching end callback sets. Prices of contracts whose symbol is "CL" are divided by 100 on the
 * way out and multiplied by 100 on the way in.
 */
namespace IBConnector
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Threading;

	using OBVENO.Common;
	using OBVENO.Common.Collections;
	using OBVENO.Common.Logging;
	using OBVENO.DataFeedsCore;

	using IBApi;

	using Contract = IBApi.Contract;
	using MarketDepth = OBVENO.DataFeedsCore.MarketDepth;
	using Order = OBVENO.DataFeedsCore.Order;

	/// <summary>
	///     Provides connection management to IB TWS API.
	/// </summary>
	public class IBConnector : IDataFeedConnector, EWrapper
	{
		//----------------------------------------------------------------
		//	Constructor / Fields / Managed properties
		private readonly EClientSocket m_client;

		/// <summary>
		/// Holds contracts met in callbacks whose security had to be created on the fly by
		/// GetSecurityFromContract. requestOpenData replays a contract-details search for each one
		/// and then clears the list.
		/// </summary>
		private readonly List<Contract> m_contractRequestList = new List<Contract>();

		/// <summary>
		/// Holds every ContractDetails that the last completed search returned for a security.
		/// GetContract(security, route) and GetRoutes choose among these by exchange, and
		/// SubscribeToMarketData opens a quote and a depth stream for each of them.
		/// </summary>
		private readonly SyncDictionary<Security, List<ContractDetails>> m_contractsDetailsOfSecurity =
			new SyncDictionary<Security, List<ContractDetails>>();

		/// <summary>
		/// Is keyed by the request id taken from rtId. Item1 collects the contractDetails callbacks
		/// until contractDetailsEnd, and Item2 is the filter the result is reported to. Item2 is
		/// null for searches started inside requestOpenData, and those report nothing through
		/// SearchSecuritiesResult.
		/// </summary>
		private readonly SyncDictionary<int, Tuple<List<ContractDetails>, SecurityFilter>> m_contractDetailsFromReqId =
			new SyncDictionary<int, Tuple<List<ContractDetails>, SecurityFilter>>();

		/// <summary>
		/// Is seeded by nextValidId and incremented before each use, so after nextValidId(100) the
		/// first order placed gets id 101.
		/// </summary>
		private int m_nextOrderId;

		/// <summary>
		/// Becomes true on the first nextValidId after a connect, and false in Disconnect and
		/// connectionClosed.
		/// </summary>
		private bool m_connected;

		// New news.
		private Action<News> newNews;
		/// <summary>
		/// These are the backing delegates of the public events further down. They are read with
		/// the null-conditional operator when raised, so an event with no subscribers is simply
		/// skipped.
		/// </summary>
		private Action<Exception> onError;
		private Action connected;
		private Action disconnected;
		private Action<IEnumerable<MyTrade>> newTrade;
		private Action<IEnumerable<Order>> newOrder;
		private Action<IEnumerable<Position>> newPosition;
		private Action<IEnumerable<Portfolio>> newPortfolio;
		private Action<IEnumerable<Security>> newSecurity;
		private Action<Order> orderChanged;
		private Action<string, Order> ordersRegisterFailed;
		private Action<string, Order> ordersCancelFailed;
		private Action<IEnumerable<Portfolio>> portfoliosChanged;
		private Action<IEnumerable<Position>> positionsChanged;
		private Action<MarketDepth> bestBidAskUpdates;
		private Action<IEnumerable<MarketDepth>> marketDepthsUpdate;
		private Action<IEnumerable<Trade>> newTrades;

		/// <summary>
		/// Is raised when sending a search throws, when error() arrives for a pending search id,
		/// and when contractDetailsEnd completes a search that has a filter.
		/// </summary>
		private Action<SecurityFilter, Exception, IEnumerable<Security>> searchSecuritiesResult;
		private Action<Security, Exception> registerSecurityResult;
		/// <summary>
		/// Stays false until requestOpenData has finished the FA and positions steps. Until then
		/// openOrder, orderStatus and openOrderEnd drop what they receive. Only requestOpenData
		/// assigns it.
		/// </summary>
		private bool openOredersCompete;

		/// <summary>
		/// Supplies the request ids for contract-detail searches. It is kept apart from the ticker
		/// counter m_userId and from the order counter m_nextOrderId.
		/// </summary>
		private IdGenerator rtId = new IdGenerator(5);

		/// <summary>
		/// Is an auto-reset handle set by openOrderEnd once openOredersCompete is true. It releases
		/// the open-orders step of requestOpenData.
		/// </summary>
		private readonly EventWaitHandle openOrdersWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

		/// <summary>
		/// Holds one bridge per subscribed security. Tick callbacks find their bridge through
		/// HasPrimaryContract, and depth callbacks through HasSecondaryContract, each by ticker id.
		/// </summary>
		private readonly List<MarketDataBridge> marketDepthProviders =
			new List<MarketDataBridge>();

		// List of securities
		private readonly List<Security> securities = new List<Security>();

		// All requested securities
		private readonly SyncDictionary<Security, Contract> m_contractsDic = new SyncDictionary<Security, Contract>();

		/// <summary>
		/// Is used by ConvertToIbSecurity to replace the second-to-last character of an option
		/// code. A character that is not in the table makes the dictionary indexer throw
		/// KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<char, string> exDic = new Dictionary<char, string>
															{
																{ 'F', "J" },
																{ 'G', "I" },
																{ 'H', "K" },
																{ 'J', "N" },
																{ 'K', "M" },
																{ 'M', "Q" },
																{ 'N', "O" },
																{ 'Q', "V" },
																{ 'U', "H" },
																{ 'V', "G" },
																{ 'X', "Z" },
																{ 'Z', "X" }
															};

		/// <summary>
		/// Is keyed by an option code without its last two characters. ConvertToIbSecurity reads
		/// localName, exchangeName and localName2 from the matching SymbolMapping, and a non-empty
		/// localName2 means the local symbol is rebuilt from it.
		/// </summary>
		private readonly Dictionary<string, SymbolMapping> ibNamesDic = new Dictionary<string, SymbolMapping>()
																	{
																		{ "QM", new SymbolMapping("CO", "GLOBEX", string.Empty) },
																		{ "EC", new SymbolMapping("EC", string.Empty, string.Empty) },
																		{ "XB", new SymbolMapping("XB", string.Empty, string.Empty) },
																		{ "ZJ", new SymbolMapping("JY", "GLOBEX", string.Empty) },
																		{ "6E", new SymbolMapping("EUR", "GLOBEX", string.Empty) },
																		{ "CM", new SymbolMapping("CAD", "GLOBEX", string.Empty) },
																		{ "PH", new SymbolMapping("PL", "GLOBEX", string.Empty) },
																		{ "T4", new SymbolMapping("N4", "GLOBEX", string.Empty) },
																		{ "OA", new SymbolMapping("R8", "GLOBEX", string.Empty) },
																		{ "OM", new SymbolMapping("O7", "GLOBEX", string.Empty) },
																		{ "MHG", new SymbolMapping("QC", "GLOBEX", string.Empty) },
																		{ "ZY", new SymbolMapping("JY", "GLOBEX", string.Empty) },
																		{ "ES", new SymbolMapping("ES", string.Empty, string.Empty) },
																		{ "N6", new SymbolMapping(string.Empty, string.Empty, "N6") },
																		{ "S6", new SymbolMapping(string.Empty, string.Empty, "S6") },
																		{ "P3", new SymbolMapping(string.Empty, string.Empty, "P3") },
																		{ "YI", new SymbolMapping(string.Empty, string.Empty, "YI") },
																		{ "YJ", new SymbolMapping(string.Empty, string.Empty, "YJ") },
																		{ "YR", new SymbolMapping(string.Empty, string.Empty, "YR") },
																		{ "HG", new SymbolMapping("CO", "GLOBEX", string.Empty) },
																		{ "SI", new SymbolMapping("SI", string.Empty, string.Empty) },
																		{ "MGU", new SymbolMapping(string.Empty, string.Empty, "QVM") },
																		{ "MPU", new SymbolMapping(string.Empty, string.Empty, "QPM") },
																		{ "MGE", new SymbolMapping(string.Empty, string.Empty, "QVO") },
																		{ "MPE", new SymbolMapping(string.Empty, string.Empty, "QPO") },
																		{ "MUO", new SymbolMapping(string.Empty, string.Empty, "QUO") },
																		{ "MUS", new SymbolMapping(string.Empty, string.Empty, "QUP") },
																		{ "MUU", new SymbolMapping(string.Empty, string.Empty, "QGO") },
																		{ "MUE", new SymbolMapping(string.Empty, string.Empty, "QDO") },
																		{ "MNU", new SymbolMapping(string.Empty, string.Empty, "QNO") },
																		{ "MNS", new SymbolMapping(string.Empty, string.Empty, "QNP") },
																		{ "MTG", new SymbolMapping(string.Empty, string.Empty, "QGN") },
																		{ "MTE", new SymbolMapping(string.Empty, string.Empty, "QDN") },
																		{ "GC", new SymbolMapping("GC", string.Empty, string.Empty) },
																		{ "NG", new SymbolMapping("NG", string.Empty, string.Empty) },
																		{ "CL", new SymbolMapping("CL", string.Empty, string.Empty) },
																		{ "RR", new SymbolMapping("RR", string.Empty, string.Empty) },
																		{ "PA", new SymbolMapping("PA", string.Empty, string.Empty) },
																		{ "PI", new SymbolMapping("PI", string.Empty, string.Empty) },
																		{ "MP", new SymbolMapping("MP", string.Empty, string.Empty) },
																		{ "GA", new SymbolMapping("GA", string.Empty, string.Empty) },
																		{ "1N", new SymbolMapping("1N", string.Empty, string.Empty) },
																		{ "2N", new SymbolMapping("2N", string.Empty, string.Empty) },
																		{ "3N", new SymbolMapping("3N", string.Empty, string.Empty) },
																		{ "1Q", new SymbolMapping("1Q", string.Empty, string.Empty) },
																		{ "2Q", new SymbolMapping("2Q", string.Empty, string.Empty) },
																		{ "3Q", new SymbolMapping("3Q", string.Empty, string.Empty) },
																		{ "UA", new SymbolMapping("UA", string.Empty, string.Empty) },
																		{ "UM", new SymbolMapping("UM", string.Empty, string.Empty) },
																		{ "UR", new SymbolMapping("UR", string.Empty, string.Empty) },
																		{ "TA", new SymbolMapping("TA", string.Empty, string.Empty) },
																		{ "TM", new SymbolMapping("TM", string.Empty, string.Empty) },
																		{ "TR", new SymbolMapping("TR", string.Empty, string.Empty) },
																		{ "OR", new SymbolMapping("OR", string.Empty, string.Empty) },
																		{ "PR", new SymbolMapping("PR", string.Empty, string.Empty) },
																		{ "RA", new SymbolMapping("RA", string.Empty, string.Empty) },
																		{ "RM", new SymbolMapping("RM", string.Empty, string.Empty) },
																		{ "WA", new SymbolMapping("WA", string.Empty, string.Empty) },
																		{ "WN", new SymbolMapping("WN", string.Empty, string.Empty) },
																	};

		/// <summary>
		/// Holds every known security, added by contractDetailsEnd and GetSecurityFromContract. It
		/// is separate from securities, which only records what SubscribeToMarketData has already
		/// subscribed.
		/// </summary>
		private readonly List<Security> m_securities = new List<Security>();

		/// <summary>
		/// Holds one portfolio per account from managedAccounts, plus the adviser portfolios that
		/// receiveFA builds from FA profiles.
		/// </summary>
		private readonly List<Portfolio> m_portfolios = new List<Portfolio>();

		private readonly List<MyTrade> m_myTrades = new List<MyTrade>();

		/// <summary>
		/// Also serves as the lock object for m_orderIdToOrder.
		/// </summary>
		private readonly List<Order> m_orders = new List<Order>();

		/// <summary>
		/// Holds one entry per portfolio and security pair reported by position(), plus the adviser
		/// totals that position() recomputes. Positions projects this list.
		/// </summary>
		private readonly List<WidePositionInfo> m_widePositionInfosList = new List<WidePositionInfo>();

		/// <summary>
		/// Maps the id passed to placeOrder to the caller's Order. This lets openOrder and
		/// execDetails update that same object, even before it appears in m_orders.
		/// </summary>
		private readonly Dictionary<int, Order> m_orderIdToOrder = new Dictionary<int, Order>();

		/// <summary>
		/// Host, port and client id are read by Connect, so they must be set before it is called to
		/// have any effect.
		/// </summary>
		private string m_host = "127.0.0.1";

		private int m_port = 7496;

		/// <summary>
		/// Serialises all of SubscribeToMarketData, so the check against securities and the add
		/// that follows cannot interleave between two callers.
		/// </summary>
		private readonly object m_bidAndAskLocker = new object();

		private readonly object m_idLocker = new object();

		private int m_clientId = 1;

		/// <summary>
		/// Counts ticker ids for market-data requests. GetIdentity increments before returning, so
		/// the first id handed out is 23.
		/// </summary>
		private int m_userId = 22;

		/// <summary>
		/// Is an auto-reset handle set by receiveFA, positionEnd and execDetailsEnd.
		/// requestOpenData waits on it after each of those requests.
		/// </summary>
		private readonly EventWaitHandle responseWaiter = new EventWaitHandle(false, EventResetMode.AutoReset);

		public IBConnector()
		{
			// Passes this instance as the EWrapper, so every socket callback below arrives on this
			// object.
			m_client = new EClientSocket(this);
		}

		public int ClientId
		{
			get
			{
				return m_clientId;
			}

			set
			{
				m_clientId = value;
			}
		}

		public int Port
		{
			get
			{
				return m_port;
			}

			set
			{
				m_port = value;
			}
		}

		public string Host
		{
			get
			{
				return m_host;
			}

			set
			{
				m_host = value;
			}
		}

		/// <summary>
		/// Each event accessor adds or removes its handler without a lock. It reads the field,
		/// builds the combined delegate and swaps it in with CompareExchange, and it retries when
		/// another thread changed the field between the read and the swap.
		/// </summary>
		public event Action<News> NewNews
		{
			add
			{
				Action<News> comp;
				Action<News> compSource = newNews;

				do
				{
					comp = compSource;
					var newValue = (Action<News>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref newNews, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<News> comp;
				Action<News> compSource = newNews;

				do
				{
					comp = compSource;
					var newValue = (Action<News>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref newNews, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Success is not reported here; Connected is raised later, when nextValidId arrives. If
		/// eConnect throws, Error and then Disconnected are raised, and the exception does not
		/// reach the caller.
		/// </summary>
		public void Connect()
		{
			try
			{
				m_client.eConnect(Host, Port, ClientId);
			}
			catch (Exception exc)
			{
				onError?.SafeInvoke(exc);
				disconnected?.SafeInvoke();
			}
		}

		public void Disconnect()
		{
			// Clearing the flag first makes IsConnected report false at once, without waiting for
			// connectionClosed.
			m_connected = false;
			m_client.eDisconnect();
		}

		public void CancelOrder(Order order)
		{
			// Expects order.Id to be the numeric id that RegisterOrder assigned. Convert.ToInt32
			// throws for text that is not a number.
			m_client.cancelOrder(Convert.ToInt32(order.Id));
		}

		public void RegisterOrder(Order order)
		{
			// priceCoeff becomes LmtPrice and auxPriceBuffer becomes AuxPrice. For example,
			// StopLimit with Price 75.20 and TriggerPrice 75.00 gives LmtPrice 75.20 and AuxPrice
			// 75.00, while Stop gives LmtPrice 0 and AuxPrice 75.00.
			double priceCoeff = 0;
			double auxPriceBuffer = 0;

			if (order.Type == OrderTypes.Limit)
			{
				priceCoeff = Convert.ToDouble(order.Price);
			}
			else if (order.Type == OrderTypes.Stop)
			{
				priceCoeff = 0;
				auxPriceBuffer = Convert.ToDouble(order.TriggerPrice);
			}
			else if (order.Type == OrderTypes.StopLimit)
			{
				auxPriceBuffer = Convert.ToDouble(order.TriggerPrice);
				priceCoeff = Convert.ToDouble(order.Price);
			}
			else if (order.Type == OrderTypes.Market)
			{
				auxPriceBuffer = 0;
				priceCoeff = 0;
			}

			// Looks the contract up by route first. This picks the ContractDetails whose exchange
			// equals order.Route, or else the first one recorded for the security.
			Contract contract = this.GetContract(order.Security, order.Route);

			// A missing contract, or one with no exchange, cannot be routed. This falls back to the
			// contract stored for a known security with the same Instrument. Otherwise it
			// subscribes first, then reads whatever contract is registered for the order's security.
			if (contract == null || contract.Exchange == null)
			{
				Security sec;
				lock (m_securities)
				{
					// Matches on Instrument rather than on object identity, so an order built with
					// a separate Security instance still finds the stored contract.
					sec = m_securities.FirstOrDefault(e => e.Instrument == order.Security.Instrument);
				}

				if (sec != null)
				{
					contract = this.GetContract(sec);
				}
				else
				{
					// Subscribing goes through GetContract(security), the same m_contractsDic
					// lookup that is repeated on the next line.
					this.SubscribeToMarketData(order.Security, SubscriptionType.BestAsk);
					contract = this.GetContract(order.Security);
				}
			}

			// For example, a CL limit order at 7520 is sent with LmtPrice 75.20. openOrder and
			// execDetails multiply by 100 on the way back.
			if (contract.Symbol == "CL")
			{
				auxPriceBuffer /= 100;
				priceCoeff /= 100;
			}

			// Makes sure that only Limit and StopLimit carry a limit price, whatever the branches
			// above set.
			if (order.Type != OrderTypes.Limit && order.Type != OrderTypes.StopLimit)
			{
				priceCoeff = 0;
			}

			// An adviser portfolio sends its AccountID as FaProfile and leaves Account empty, and
			// any other portfolio does the reverse. OutsideRth is always set to true.
			var ibOrd = new IBApi.Order
							{
								Account = order.Portfolio.IsAdviserPortfolio ? string.Empty : order.Portfolio.AccountID,
								FaProfile = !order.Portfolio.IsAdviserPortfolio ? string.Empty : order.Portfolio.AccountID,
								Action = order.Direction == OrderDirections.Buy ? "BUY" : "SELL",
								LmtPrice = priceCoeff,
								AuxPrice = auxPriceBuffer,
								Tif = ApiDataConverters.GetExpiryDate(order.ExpiryDate),
								OrderType = ApiDataConverters.GetOrderType(order.Type),
								TotalQuantity = order.QuantityToFill,
								OutsideRth = true
							};

			if (order.OCOGroup != string.Empty)
			{
				ibOrd.OcaGroup = order.OCOGroup;
			}

			// Takes the next id in the sequence seeded by nextValidId, so orders can only be
			// numbered correctly after a connection has been made.
			int transmitOrderId = GetClientReqId();

			// Both Id and ExtId carry the IB id, because orderStatus matches orders by Id while
			// openOrder and execDetails match them by ExtId.
			order.ExtId = transmitOrderId;
			order.Id = transmitOrderId.ToString();
			lock (m_orders)
			{
				// The order is recorded before placeOrder so that callbacks for this id, arriving
				// right afterwards, find the caller's object. Dictionary.Add throws if the id is
				// already present.
				m_orderIdToOrder.Add(transmitOrderId, order);
			}

			m_client.placeOrder(transmitOrderId, contract, ibOrd);
		}

		public void RegisterOrders(IEnumerable<Order> orders)
		{
			// Orders are placed one after another, and an exception from one order stops the rest.
			foreach (Order order in orders)
			{
				this.RegisterOrder(order);
			}
		}

		public void ModifyOrder(Order order, Order neworder)
		{
			// Cancels and then re-registers without waiting for a confirmation, so the new order
			// receives a fresh id from GetClientReqId.
			m_client.cancelOrder(Convert.ToInt32(order.Id));
			this.RegisterOrder(neworder);
		}

		public Order TryGetOrder(long extId)
		{
			return null;
		}

		/// <summary>
		///     Requests a Contract class based on a security
		/// </summary>
		/// <param name="security"> The security to retrieve the contract from </param>
		/// <returns> The queried contract </returns>
		private Contract GetContract(Security security)
		{
			// An entry here is either the first contract of a completed search
			// (contractDetailsEnd) or the contract that came with a callback
			// (GetSecurityFromContract).
			if (m_contractsDic.ContainsKey(security))
			{
				return m_contractsDic[security];
			}

			return null;
		}

		/// <summary>
		///     Requests a Contract class based on a security and route
		/// </summary>
		/// <param name="security"> The security to retrieve the contract from </param>
		/// <param name="route"> Indicates the route </param>
		/// <returns> The queried contract </returns>
		private Contract GetContract(Security security, string route)
		{
			// The route must match Summary.Exchange exactly. With details for SMART and GLOBEX,
			// the route "GLOBEX" returns the second one, while null or an unknown route returns
			// the first. A security that was never resolved gives null.
			if (m_contractsDetailsOfSecurity.ContainsKey(security))
			{
				var list = m_contractsDetailsOfSecurity[security];

				foreach (ContractDetails contractDetails in list)
				{
					if (contractDetails.Summary.Exchange == route)
					{
						return contractDetails.Summary;
					}
				}

				if (CollectionHelper.HasItems(list))
				{
					return list.First().Summary;
				}
			}

			return null;
		}

		/// <summary>
		///     Requests for the securities from the IB through <paramref name="filter" />
		/// </summary>
		/// <param name="filter"> The filter of the Security used to make a request </param>
		public void SearchSecurities(SecurityFilter filter)
		{
			// The reply arrives later through contractDetails and contractDetailsEnd, or through
			// error(). Only a failure while sending is reported from here, as a
			// SearchSecuritiesResult with an empty list.
			Contract ibContract = this.ConvertToIbSecurity(filter);
			try
			{
				this.SearchSecurities(ibContract, filter);
			}
			catch (Exception)
			{
				searchSecuritiesResult?.SafeInvoke(filter, new Exception("Bad SecurityFilter" + filter), new List<Security>());
			}
		}

		private void SearchSecurities(Contract ibContract, SecurityFilter filter)
		{
			int reqId = (int)rtId.GetUint();

			// The id is registered before the request goes out, so that no callback can arrive for
			// an id that is not yet in the table.
			m_contractDetailsFromReqId.Add(reqId, new Tuple<List<ContractDetails>, SecurityFilter>(new List<ContractDetails>(), filter));
			m_client.reqContractDetails(reqId, ibContract);
		}

		public IEnumerable<string> GetRoutes(Security security)
		{
			var list = new List<string>();
			if (m_contractsDetailsOfSecurity.ContainsKey(security))
			{
				var contracts = m_contractsDetailsOfSecurity[security];
				// Returns one exchange for each stored ContractDetails, with duplicates kept, and
				// an empty list for an unresolved security.
				list.AddRange(contracts.Select(e => e.Summary.Exchange));
			}

			return list;
		}

		public IEnumerable<Portfolio> GetPortfolios(Security security)
		{
			// The security argument is not used; every known portfolio is returned.
			return this.Portfolios;
		}

		public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			lock (m_bidAndAskLocker)
			{
				lock (m_securities)
				{
					// A second call for a security with the same Code returns without sending any
					// new requests. The subscriptionTypes argument has no effect.
					if (securities.FirstOrDefault(e => e.Code == security.Code) != null)
					{
						return;
					}
				}

				// Requires that the security was already resolved by a search or a callback.
				// Otherwise the call only logs and returns.
				Contract ibContract = this.GetContract(security);

				if (ibContract == null)
				{
					LoggerHelper.LogInfo(this, "Please, select our exchange to subscribe to marketData");
					return;
				}

				lock (m_securities)
				{
					securities.Add(security);
				}

				// Builds one quote request and one depth request for each contract the search
				// returned, so every exchange of the security is streamed. When there are no
				// details, it falls back to the single stored contract.
				var ibContractsList = new List<Contract>();
				if (m_contractsDetailsOfSecurity.ContainsKey(security))
				{
					ibContractsList.AddRange(m_contractsDetailsOfSecurity[security].Select(e => e.Summary));
				}
				else
				{
					ibContractsList.Add(ibContract);
				}

				var requests = new Dictionary<int, Contract>();
				var requestsDepth = new Dictionary<int, Contract>();
				foreach (Contract contr in ibContractsList)
				{
					// Each contract takes two consecutive ids. With m_userId at 22, the first
					// contract gets 23 for quotes and 24 for depth, and the next contract gets 25
					// and 26.
					int lastTickerId = this.GetIdentity();
					int lastTickerIdDepth = this.GetIdentity();

					requests.Add(lastTickerId, contr);
					requestsDepth.Add(lastTickerIdDepth, contr);
				}

				// Passes 100 as the bridge's last constructor argument for CL contracts and 1 for
				// all others.
				var dpt = new MarketDataBridge(security, requests, requestsDepth, ibContract.Symbol == "CL" ? 100 : 1);
				// Trades coming out of the bridge reach NewTrades only while
				// MarketDataStreamEnabled is true.
				dpt.SubscribeTrade(e =>
						{
							if (MarketDataStreamEnabled)
							{
								newTrades?.SafeInvoke(new List<Trade> { e });
							}
						});

				dpt.SubscribeDepthBatch(this.newMarketDepths);
				dpt.SubscribeDepth(this.newMarketDepth);

				// The bridge is added before the requests are sent, so ticks that come back at
				// once can be routed to it.
				marketDepthProviders.Add(dpt);
				foreach (var req in requests)
				{
					try
					{
						// Each request has its own try, so one failing contract is logged and the
						// remaining requests are still sent. Depth requests ask for 50 rows.
						m_client.reqMktData(req.Key, req.Value, string.Empty, false, new List<TagValue>());
					}
					catch (Exception e)
					{
						LoggerHelper.LogError(this, string.Empty, e);
					}
				}

				foreach (var req in requestsDepth)
				{
					try
					{
						m_client.reqMarketDepth(req.Key, req.Value, 50, new List<TagValue>());
					}
					catch (Exception e)
					{
						LoggerHelper.LogError(this, string.Empty, e);
					}
				}
			}
		}

		/// <summary>
		/// Receives single depth updates from the bridge and passes them on to BestBidAskUpdates,
		/// but only while streaming is enabled.
		/// </summary>
		private void newMarketDepth(MarketDepth md)
		{
			if (MarketDataStreamEnabled)
			{
				bestBidAskUpdates?.SafeInvoke(md);
			}
		}

		public void RegisterSecurity(Security security)
		{
			// Registration here is just a full market-data subscription. It has the same
			// precondition, that the security is already in m_contractsDic.
			this.SubscribeToMarketData(security, SubscriptionType.All);
		}

		public void UnsubscribeFromMarketData(Security security, SubscriptionType subscriptionTypes)
		{
		}

		/// <summary>
		///     Invokes when a new trade arrives
		/// </summary>
		/// <param name="e"> </param>
		private void newTradeDo(Trade e)
		{
			if (MarketDataStreamEnabled)
			{
				newTrades?.SafeInvoke(new List<Trade> { e });
			}
		}

		/// <summary>
		///     New market depth batch event.
		/// </summary>
		/// <param name="e"> Changed market depth levels.</param>
		private void newMarketDepths(List<MarketDepth> e)
		{
			// Receives batches from the bridge and forwards them to MarketDepthsUpdate only while
			// streaming is enabled.
			if (MarketDataStreamEnabled)
			{
				marketDepthsUpdate?.SafeInvoke(e);
			}
		}

		public event Action<Exception> Error
		{
			add
			{
				Action<Exception> comp;
				Action<Exception> compSource = onError;

				do
				{
					comp = compSource;
					var newValue = (Action<Exception>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref onError, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<Exception> comp;
				Action<Exception> compSource = onError;

				do
				{
					comp = compSource;
					var newValue = (Action<Exception>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref onError, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		public IEntityFactory Factory
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		/// <summary>
		/// Is raised once per connection, from the first nextValidId.
		/// </summary>
		public event Action Connected
		{
			add
			{
				Action comp;
				Action compSource = connected;

				do
				{
					comp = compSource;
					var newValue = (Action)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref connected, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action comp;
				Action compSource = connected;

				do
				{
					comp = compSource;
					var newValue = (Action)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref connected, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from connectionClosed, and also from Connect when eConnect throws.
		/// </summary>
		public event Action Disconnected
		{
			add
			{
				Action comp;
				Action compSource = disconnected;

				do
				{
					comp = compSource;
					var newValue = (Action)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref disconnected, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action comp;
				Action compSource = disconnected;

				do
				{
					comp = compSource;
					var newValue = (Action)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref disconnected, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from execDetails, with one trade per execution.
		/// </summary>
		public event Action<IEnumerable<MyTrade>> NewMyTrades
		{
			add
			{
				Action<IEnumerable<MyTrade>> comp;
				Action<IEnumerable<MyTrade>> compSource = newTrade;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<MyTrade>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref newTrade, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<IEnumerable<MyTrade>> comp;
				Action<IEnumerable<MyTrade>> compSource = newTrade;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<MyTrade>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref newTrade, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from openOrder for orders it has not seen before, and from execDetails when it
		/// creates an order for an execution that has none.
		/// </summary>
		public event Action<IEnumerable<Order>> NewOrders
		{
			add
			{
				Action<IEnumerable<Order>> comp;
				Action<IEnumerable<Order>> compSource = newOrder;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Order>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref newOrder, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<IEnumerable<Order>> comp;
				Action<IEnumerable<Order>> compSource = newOrder;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Order>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref newOrder, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from position() the first time a portfolio and security pair is reported.
		/// </summary>
		public event Action<IEnumerable<Position>> NewPositions
		{
			add
			{
				Action<IEnumerable<Position>> comp;
				Action<IEnumerable<Position>> compSource = newPosition;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Position>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref newPosition, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<IEnumerable<Position>> comp;
				Action<IEnumerable<Position>> compSource = newPosition;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Position>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref newPosition, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from managedAccounts and from receiveFA, and only with the portfolios that
		/// were added.
		/// </summary>
		public event Action<IEnumerable<Portfolio>> NewPortfolios
		{
			add
			{
				Action<IEnumerable<Portfolio>> comp;
				Action<IEnumerable<Portfolio>> compSource = newPortfolio;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Portfolio>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref newPortfolio, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<IEnumerable<Portfolio>> comp;
				Action<IEnumerable<Portfolio>> compSource = newPortfolio;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Portfolio>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref newPortfolio, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from contractDetailsEnd and from GetSecurityFromContract when a security is
		/// created.
		/// </summary>
		public event Action<IEnumerable<Security>> NewSecurities
		{
			add
			{
				Action<IEnumerable<Security>> comp;
				Action<IEnumerable<Security>> compSource = newSecurity;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Security>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref newSecurity, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<IEnumerable<Security>> comp;
				Action<IEnumerable<Security>> compSource = newSecurity;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Security>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref newSecurity, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from openOrder for known orders and from orderStatus.
		/// </summary>
		public event Action<Order> OrderChanged
		{
			add
			{
				Action<Order> comp;
				Action<Order> compSource = orderChanged;

				do
				{
					comp = compSource;
					var newValue = (Action<Order>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref orderChanged, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<Order> comp;
				Action<Order> compSource = orderChanged;

				do
				{
					comp = compSource;
					var newValue = (Action<Order>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref orderChanged, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		public event Action<string, Order> OrdersRegisterFailed
		{
			add
			{
				Action<string, Order> comp;
				Action<string, Order> compSource = ordersRegisterFailed;

				do
				{
					comp = compSource;
					var newValue = (Action<string, Order>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref ordersRegisterFailed, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<string, Order> comp;
				Action<string, Order> compSource = ordersRegisterFailed;

				do
				{
					comp = compSource;
					var newValue = (Action<string, Order>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref ordersRegisterFailed, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		public event Action<string, Order> OrdersCancelFailed
		{
			add
			{
				Action<string, Order> comp;
				Action<string, Order> compSource = ordersCancelFailed;

				do
				{
					comp = compSource;
					var newValue = (Action<string, Order>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref ordersCancelFailed, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<string, Order> comp;
				Action<string, Order> compSource = ordersCancelFailed;

				do
				{
					comp = compSource;
					var newValue = (Action<string, Order>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref ordersCancelFailed, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from accountSummary with the one portfolio that changed, and from receiveFA
		/// with the whole list.
		/// </summary>
		public event Action<IEnumerable<Portfolio>> PortfoliosChanged
		{
			add
			{
				Action<IEnumerable<Portfolio>> comp;
				Action<IEnumerable<Portfolio>> compSource = portfoliosChanged;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Portfolio>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref portfoliosChanged, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<IEnumerable<Portfolio>> comp;
				Action<IEnumerable<Portfolio>> compSource = portfoliosChanged;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Portfolio>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref portfoliosChanged, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from position(), from execDetails, and from updateMktDepth when a best-price
		/// change makes a position's Process() return true.
		/// </summary>
		public event Action<IEnumerable<Position>> PositionsChanged
		{
			add
			{
				Action<IEnumerable<Position>> comp;
				Action<IEnumerable<Position>> compSource = positionsChanged;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Position>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref positionsChanged, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<IEnumerable<Position>> comp;
				Action<IEnumerable<Position>> compSource = positionsChanged;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Position>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref positionsChanged, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// Is raised from updateMktDepth for level-0 changes and from the bridge's single-depth
		/// callback, in both cases only while streaming is enabled.
		/// </summary>
		public event Action<MarketDepth> BestBidAskUpdates
		{
			add
			{
				Action<MarketDepth> comp;
				Action<MarketDepth> compSource = bestBidAskUpdates;

				do
				{
					comp = compSource;
					var newValue = (Action<MarketDepth>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref bestBidAskUpdates, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<MarketDepth> comp;
				Action<MarketDepth> compSource = bestBidAskUpdates;

				do
				{
					comp = compSource;
					var newValue = (Action<MarketDepth>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref bestBidAskUpdates, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate
		{
			add
			{
				Action<IEnumerable<MarketDepth>> comp;
				Action<IEnumerable<MarketDepth>> compSource = marketDepthsUpdate;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<MarketDepth>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref marketDepthsUpdate, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<IEnumerable<MarketDepth>> comp;
				Action<IEnumerable<MarketDepth>> compSource = marketDepthsUpdate;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<MarketDepth>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref marketDepthsUpdate, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		public event Action<IEnumerable<Trade>> NewTrades
		{
			add
			{
				Action<IEnumerable<Trade>> comp;
				Action<IEnumerable<Trade>> compSource = newTrades;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Trade>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref newTrades, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<IEnumerable<Trade>> comp;
				Action<IEnumerable<Trade>> compSource = newTrades;

				do
				{
					comp = compSource;
					var newValue = (Action<IEnumerable<Trade>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref newTrades, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		/// These capability flags are constants and do not depend on the connection.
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

		public bool IsConnected
		{
			get
			{
				return m_connected;
			}
		}

		/// <summary>
		/// While this is false, BestBidAskUpdates, MarketDepthsUpdate and NewTrades stay silent,
		/// although bridges keep receiving data and best prices keep updating.
		/// </summary>
		private bool marketDataStreamEnabled = false;

		/// <summary>
		///     Indicates if new tiks will be populated in <see cref="NewTrades" /> event.
		/// </summary>
		public bool MarketDataStreamEnabled
		{
			get
			{
				return marketDataStreamEnabled;
			}
			set
			{
				marketDataStreamEnabled = value;
			}
		}

		/// <summary>
		/// These properties return the live backing collections that callbacks modify, not copies.
		/// </summary>
		public IEnumerable<Security> Securities
		{
			get
			{
				return m_securities;
			}
		}

		public IEnumerable<Portfolio> Portfolios
		{
			get
			{
				return m_portfolios;
			}
		}

		public IEnumerable<MyTrade> MyTrades
		{
			get
			{
				return m_myTrades;
			}
		}

		public IEnumerable<Order> Orders
		{
			get
			{
				return m_orders;
			}
		}

		public IEnumerable<Position> Positions
		{
			get
			{
				// Is a lazy projection, so each enumeration reads the list as it stands at that
				// moment.
				return m_widePositionInfosList.Select(e => e.Position);
			}
		}

		public bool ServerMode
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		private Contract CloneIbSecurity(Contract ibsec)
		{
			// Carries only SecType and LocalSymbol, so the search replayed in requestOpenData
			// matches on the local symbol alone, not on the exchange of the contract the callback
			// delivered.
			var secCopy = new Contract { SecType = ibsec.SecType, LocalSymbol = ibsec.LocalSymbol };
			return secCopy;
		}

		private Contract ConvertToIbSecurity(SecurityFilter filter)
		{
			var security = new Contract();

			// Only futures get a fixed currency and a Symbol. Every type gets LocalSymbol set to
			// the filter code, and options are remapped further below.
			if (filter.Type == SecType.Future)
			{
				security.SecType = "FUT";
				security.Currency = "USD";
				security.Symbol = filter.Code;
			}

			if (filter.Type == SecType.Option)
			{
				security.SecType = "OPT";
			}

			if (filter.Type == SecType.Stock)
			{
				security.SecType = "STK";
			}

			security.LocalSymbol = filter.Code;
			string tmpLocalSymbol = filter.Code;

			if (filter.Type == SecType.Option)
			{
				security.LocalSymbol = tmpLocalSymbol;
				// Removes the last two characters to get the table key. A code shorter than two
				// characters makes Substring throw.
				string codeCompanyName = tmpLocalSymbol.Substring(0, tmpLocalSymbol.Length - 2);

				if (ibNamesDic.ContainsKey(codeCompanyName))
				{
					SymbolMapping ibNames = ibNamesDic[codeCompanyName];

					security.Symbol = ibNames.localName;
					security.Exchange = ibNames.exchangeName;

					// Suppose "ABC" mapped to a non-empty localName2 and the code were "ABCF5".
					// Then 'F' becomes "J" through exDic, the digit 5 becomes 15, and LocalSymbol
					// is localName2 + "J" + "15". A last character that is not a digit makes
					// Convert.ToInt32 throw.
					if (ibNames.localName2 != string.Empty)
					{
						string exchangeCode = exDic[tmpLocalSymbol[tmpLocalSymbol.Length - 2]];

						int cod = 10 + Convert.ToInt32(tmpLocalSymbol[tmpLocalSymbol.Length - 1].ToString());

						security.LocalSymbol = string.Format("{0}{1}{2}", ibNames.localName2, exchangeCode, cod);
					}
				}
				else
				{
					// An unmapped prefix keeps the whole code as both the symbol and the local
					// symbol.
					security.Symbol = tmpLocalSymbol;

					// Если мы ничего не вставили, берем exchange из самого инструмента
					security.Exchange = filter.Exchange;
				}
			}

			return security;
		}

		/// <summary>
		///     Invokes when securities search has been done.
		/// </summary>
		public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult
		{
			add
			{
				Action<SecurityFilter, Exception, IEnumerable<Security>> comp;
				Action<SecurityFilter, Exception, IEnumerable<Security>> compSource = searchSecuritiesResult;

				do
				{
					comp = compSource;
					var newValue = (Action<SecurityFilter, Exception, IEnumerable<Security>>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref searchSecuritiesResult, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<SecurityFilter, Exception, IEnumerable<Security>> comp;
				Action<SecurityFilter, Exception, IEnumerable<Security>> compSource = searchSecuritiesResult;

				do
				{
					comp = compSource;
					var newValue = (Action<SecurityFilter, Exception, IEnumerable<Security>>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref searchSecuritiesResult, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		///     Invokes when security registration process finished.
		/// </summary>
		public event Action<Security, Exception> RegisterSecurityResult
		{
			add
			{
				Action<Security, Exception> comp;
				Action<Security, Exception> compSource = registerSecurityResult;

				do
				{
					comp = compSource;
					var newValue = (Action<Security, Exception>)Delegate.Combine(comp, value);
					compSource = Interlocked.CompareExchange(ref registerSecurityResult, newValue, comp);
				}
				while (compSource != comp);
			}

			remove
			{
				Action<Security, Exception> comp;
				Action<Security, Exception> compSource = registerSecurityResult;

				do
				{
					comp = compSource;
					var newValue = (Action<Security, Exception>)Delegate.Remove(comp, value);
					compSource = Interlocked.CompareExchange(ref registerSecurityResult, newValue, comp);
				}
				while (compSource != comp);
			}
		}

		/// <summary>
		///     Generates the next order id.
		/// </summary>
		/// <returns> Next client request id. </returns>
		private int GetClientReqId()
		{
			// Increments before returning, so each order gets the value after the current one.
			m_nextOrderId++;
			return m_nextOrderId;
		}

		/// <summary>
		///     Generates the next market data request id.
		/// </summary>
		private int GetIdentity()
		{
			// The lock keeps two subscriptions from receiving the same ticker id.
			lock (m_idLocker)
			{
				m_userId++;
				return m_userId;
			}
		}

		/// <summary>
		///     Returns the connector name.
		/// </summary>
		/// <returns> </returns>
		public override string ToString()
		{
			return "QuikConnector";
		}

		/// <summary>
		/// EWrapper callbacks with empty bodies are accepted and their data is ignored.
		/// </summary>
		public void verifyAndAuthMessageAPI(string apiData, string xyzChallenge)
		{
		}

		public void verifyAndAuthCompleted(bool isSuccessful, string errorText)
		{
		}

		/// <summary>
		/// Errors raised inside the socket client itself surface through the Error event.
		/// </summary>
		public void error(Exception e)
		{
			onError?.SafeInvoke(e);
		}

		public void error(string str)
		{
			onError?.SafeInvoke(new Exception(str));
		}

		public void error(int id, int errorCode, string errorMsg)
		{
			// An error carrying a pending search id fails that search with the message and an
			// empty list.
			if (m_contractDetailsFromReqId.ContainsKey(id))
			{
				var t = m_contractDetailsFromReqId[id];
				if (t.Item2 != null)
				{
					searchSecuritiesResult?.SafeInvoke(t.Item2, new Exception(errorMsg), new List<Security>());
				}
			}

			// Any id other than -1 is also raised through Error, so a failed search is reported
			// twice: once to the search and once as an error. Messages with id -1 are only logged.
			if (id != -1)
			{
				onError?.SafeInvoke(new Exception(errorMsg));
				return;
			}

			LoggerHelper.LogInfo(this, errorMsg);
		}

		public void currentTime(long time)
		{
		}

		public void tickPrice(int tickerId, int field, double price, int canAutoExecute)
		{
			// Quote ticks are routed by ticker id to the bridge that requested them. Ids that
			// belong to no bridge are ignored.
			var dpt = marketDepthProviders.FirstOrDefault(d => d.HasPrimaryContract(tickerId));
			if (dpt == null)
			{
				return;
			}

			dpt.StoreQuoteValue(field, price, tickerId);
		}

		public void tickSize(int tickerId, int field, int size)
		{
			var dpt = marketDepthProviders.FirstOrDefault(d => d.HasPrimaryContract(tickerId));
			if (dpt == null)
			{
				return;
			}

			dpt.RaiseMarketEvent(field, size, tickerId);
		}

		public void tickString(int tickerId, int field, string value)
		{
			// The string value is not read. The callback only makes the bridge flush its pending
			// trade for that ticker.
			var dpt = marketDepthProviders.FirstOrDefault(d => d.HasPrimaryContract(tickerId));
			if (dpt == null)
			{
				return;
			}

			dpt.FlushPendingTrade(tickerId);
		}

		public void tickGeneric(int tickerId, int field, double value)
		{
		}

		public void tickEFP(
			int tickerId,
			int tickType,
			double basisPoints,
			string formattedBasisPoints,
			double impliedFuture,
			int holdDays,
			string futureExpiry,
			double dividendImpact,
			double dividendsToExpiry)
		{
		}

		public void deltaNeutralValidation(int reqId, UnderComp underComp)
		{
		}

		public void tickOptionComputation(
			int tickerId,
			int field,
			double impliedVolatility,
			double delta,
			double optPrice,
			double pvDividend,
			double gamma,
			double vega,
			double theta,
			double undPrice)
		{
		}

		public void tickSnapshotEnd(int tickerId)
		{
		}

		public void nextValidId(int orderId)
		{
			// Reseeds the order counter every time it is called. Only the first call after a
			// connect marks the connector connected and raises Connected.
			m_nextOrderId = orderId;

			if (!m_connected)
			{
				m_connected = true;

				connected?.SafeInvoke();
			}
		}

		public void managedAccounts(string accountsList)
		{
			// The list is split on commas, and empty pieces, such as those from a trailing comma,
			// are skipped. Accounts already present are not added again, so a repeated list raises
			// no event.
			var portfolios = accountsList.Split(',');
			var newPortfolios = new List<Portfolio>();
			lock (m_portfolios)
			{
				foreach (var portfolioStr in portfolios)
				{
					if (portfolioStr == string.Empty)
					{
						continue;
					}

					var p = new Portfolio
								{
									AccountID = portfolioStr
								};

					if (m_portfolios.FirstOrDefault(e => e.AccountID == p.AccountID) == null)
					{
						newPortfolios.Add(p);
						m_portfolios.Add(p);
					}
				}
			}

			if (newPortfolios.Count != 0)
			{
				newPortfolio?.SafeInvoke(newPortfolios);
			}

			// requestOpenData blocks on handles that later callbacks set, so it runs on a pool
			// thread rather than inside this callback.
			ThreadPool.QueueUserWorkItem(delegate { requestOpenData(); });
		}

		/// <summary>
		///     Requests account securities, orders and portfolio data.
		/// </summary>
		private void requestOpenData()
		{
			try
			{
				msg("Receiving FA configuration...");
				m_client.requestFA(2);
				// This wait is bounded to one second, so the sequence goes on even if receiveFA
				// never sets the handle. A receiveFA that arrives later leaves the auto-reset
				// handle signalled, and that signal satisfies the next wait.
				responseWaiter.WaitOne(1000);
				msg("Request open positions...");
				m_client.reqPositions();
				// Waits with no timeout, until positionEnd sets the handle.
				responseWaiter.WaitOne();
				// From here on, open-order and status callbacks are processed. By now the
				// portfolios from FA and the positions exist, so orders can be attached to them.
				openOredersCompete = true;
				msg("Request pending orders...");
				m_client.reqAllOpenOrders();
				this.openOrdersWaitHandle.WaitOne();
				msg("Request traded orders...");
				// The reqExecutions results flow through execDetails, and execDetailsEnd releases
				// the wait that follows.
				m_client.reqExecutions(1, new ExecutionFilter());
				responseWaiter.WaitOne();
				// Only the TotalCashValue tag is requested. accountSummary writes it into the
				// portfolio's Balance.
				m_client.reqAccountSummary(50000001, "TotalCashValue", "$LEDGER:ALL");

				lock (m_contractRequestList)
				{
					foreach (Contract contr in m_contractRequestList)
					{
						try
						{
							// Replays each search with a null filter. The results update the
							// contract tables and securities without raising
							// SearchSecuritiesResult, and a failure for one contract does not stop
							// the others.
							SearchSecurities(CloneIbSecurity(contr), null);
						}
						catch
						{
						}
					}

					m_contractRequestList.Clear();
				}

				msg("Open status data received.");
			}
			catch (Exception exc)
			{
				// Any exception ends the remaining steps and is only logged.
				msg(exc.Message);
			}
		}

		private void msg(string msg)
		{
			LoggerHelper.LogInfo(this, msg);
		}

		public void connectionClosed()
		{
			m_connected = false;

			disconnected?.SafeInvoke();
		}

		public void accountSummary(int reqId, string account, string tag, string value, string currency)
		{
			try
			{
				// Whatever tag arrives is written to Balance, parsed with the invariant culture. A
				// value that cannot be parsed is dropped silently.
				Portfolio p = m_portfolios.FirstOrDefault(e => e.AccountID == account);

				if (p != null)
				{
					p.Balance = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
					portfoliosChanged?.SafeInvoke(new List<Portfolio> { p });
				}
			}
			catch (Exception)
			{
			}
		}

		public void accountSummaryEnd(int reqId)
		{
		}

		public void bondContractDetails(int reqId, ContractDetails contract)
		{
		}

		/// <summary>
		/// Stores every key in the portfolio's Data dictionary and updates Balance, OpenPnL and
		/// ClosedPnL for three keys, compared case-insensitively through ToLower. No event is
		/// raised.
		/// </summary>
		public void updateAccountValue(string key, string value, string currency, string accountName)
		{
			lock (m_portfolios)
			{
				Portfolio p = m_portfolios.FirstOrDefault(e => e.AccountID == accountName);

				if (p == null)
				{
					return;
				}

				if (p.Data == null)
				{
					p.Data = new Dictionary<string, string>();
				}

				var data = (Dictionary<string, string>)p.Data;
				if (!data.ContainsKey(key))
				{
					data.Add(key, value);
				}
				else
				{
					data[key] = value;
				}

				if (key.ToLower() == "cashbalance")
				{
					p.Balance = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
				}

				if (key.ToLower() == "unrealizedpnl")
				{
					p.OpenPnL = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
				}

				if (key.ToLower() == "realizedpnl")
				{
					p.ClosedPnL = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
				}
			}
		}

		public void updatePortfolio(Contract contract, int position, double marketPrice, double marketValue, double averageCost, double unrealisedPNL, double realisedPNL, string accountName)
		{
		}

		public void updateAccountTime(string timestamp)
		{
		}

		public void accountDownloadEnd(string account)
		{
		}

		public void contractDetails(int reqId, ContractDetails contractDetails)
		{
			// Replies for unknown request ids are ignored. Otherwise they pile up until
			// contractDetailsEnd.
			if (m_contractDetailsFromReqId.ContainsKey(reqId))
			{
				var t = m_contractDetailsFromReqId[reqId];

				t.Item1.Add(contractDetails);
			}
		}

		public void contractDetailsEnd(int reqId)
		{
			if (m_contractDetailsFromReqId.ContainsKey(reqId))
			{
				Security fsec = null;

				var filter = m_contractDetailsFromReqId[reqId].Item2;

				if (filter != null)
				{
					// An empty reply is reported to the filter's subscribers as a failure. The
					// count check below then returns, whether or not there is a filter.
					if (!m_contractDetailsFromReqId[reqId].Item1.Any())
					{
						searchSecuritiesResult?.SafeInvoke(filter, new Exception("Empty contract details list for filter:" + filter), new List<Security>());
					}
				}

				var list = m_contractDetailsFromReqId[reqId].Item1;

				if (list.Count == 0)
				{
					return;
				}

				// Only the first entry decides which security the reply belongs to, matched on
				// LocalSymbol. A new Security is built from that entry's exchange and local
				// symbol.
				var first = list.First();

				bool isNew = false;
				lock (m_securities)
				{
					fsec = m_securities.FirstOrDefault(e => e.Code == first.Summary.LocalSymbol);
				}

				if (fsec == null)
				{
					isNew = true;
					fsec = new Security { Exchange = first.Summary.Exchange, Code = first.Summary.LocalSymbol, Instrument = first.Summary.LocalSymbol, SecurityId = first.Summary.LocalSymbol };
				}

				fsec.TickSize = Convert.ToDecimal(first.MinTick);
				try
				{
					// For example, MinTick 0.25 and Multiplier "50" give TickCost 12.5. A
					// multiplier that cannot be parsed leaves TickCost unchanged.
					fsec.TickCost = Convert.ToInt32(first.Summary.Multiplier) * fsec.TickSize;
				}
				catch
				{
				}

				// The scaling happens after TickCost has been computed, so MinTick 0.01 with
				// multiplier 1000 gives TickCost 10 and TickSize 1.
				if (first.MarketName == "CL")
				{
					fsec.TickSize *= 100;
				}

				if (!m_contractsDetailsOfSecurity.ContainsKey(fsec))
				{
					m_contractsDetailsOfSecurity.Add(fsec, new List<ContractDetails>());
				}

				// Each completed search replaces the whole stored list with a copy of the new
				// reply.
				m_contractsDetailsOfSecurity[fsec] = list.ToList();

				// Only the first contract ever recorded for a security is kept here; later
				// searches do not replace it.
				if (!m_contractsDic.ContainsKey(fsec))
				{
					m_contractsDic.Add(fsec, first.Summary);
				}

				if (isNew)
				{
					lock (m_securities)
					{
						m_securities.Add(fsec);
						// The new security is added and announced under the m_securities lock, so
						// the handlers run while the lock is held.
						newSecurity?.SafeInvoke(new[] { fsec });
					}
				}

				if (filter != null)
				{
					searchSecuritiesResult?.SafeInvoke(filter, null, new List<Security> { fsec });
				}
			}
		}

		public void execDetailsEnd(int reqId)
		{
			// Releases the executions step of requestOpenData.
			responseWaiter.Set();
		}

		public void commissionReport(CommissionReport commissionReport)
		{
		}

		public void fundamentalData(int reqId, string data)
		{
		}

		public void historicalData(int reqId, string date, double open, double high, double low, double close, int volume, int count, double WAP, bool hasGaps)
		{
		}

		public void historicalDataEnd(int reqId, string start, string end)
		{
		}

		public void marketDataType(int reqId, int marketDataType)
		{
		}

		public void updateMktDepth(int tickerId, int position, int operation, int side, double price, int size)
		{
			try
			{
				// Depth rows are routed by the secondary ticker id. The whole handler sits in a
				// try that swallows any exception.
				MarketDataBridge dpt = marketDepthProviders.FirstOrDefault(e => e.HasSecondaryContract(tickerId));

				if (dpt == null)
				{
					return;
				}

				// A side of 1 means bid and any other value means ask. Size and price are copied
				// as they are, with no CL scaling at this point.
				var trade = new MarketDepth { Price = Convert.ToDecimal(price), Type = side == 1 ? MarketDataType.Bid : MarketDataType.Ask, Volume = size, Security = dpt.Security };

				dpt.ProcessDepthUpdate(trade, position);

				// Only a non-empty top row (position 0) counts as a best price. It updates the
				// security's BestBidPrice or BestAskPrice and re-checks the positions held in that
				// security.
				if (position == 0 && size != 0)
				{
					if (MarketDataStreamEnabled)
					{
						bestBidAskUpdates?.SafeInvoke(trade);
					}

					if (trade.Type == MarketDataType.Bid)
					{
						dpt.Security.BestBidPrice = trade.Price;
					}
					else
					{
						dpt.Security.BestAskPrice = trade.Price;
					}

					var v = m_widePositionInfosList.Where(e => e.Position.Security == dpt.Security);
					v = v.Where(e => e.Process());

					// Only positions whose Process() returned true are passed to PositionsChanged.
					var pos = v.Select(e => e.Position);

					if (pos.Count() != 0)
					{
						positionsChanged(pos);
					}
				}
			}
			catch
			{
			}
		}

		public void updateMktDepthL2(int tickerId, int position, string marketMaker, int operation, int side, double price, int size)
		{
		}

		public void updateNewsBulletin(int msgId, int msgType, string message, string origExchange)
		{
		}

		public void openOrder(int orderId, Contract contract, IBApi.Order order, OrderState orderState)
		{
			// Order callbacks before the open-orders step of requestOpenData are dropped entirely.
			if (!openOredersCompete)
			{
				return;
			}

			bool isNew = false;

			int k = 1;

			if (contract.Symbol == "CL")
			{
				k = 100;
			}

			Order resOr;

			lock (this.m_orders)
			{
				// On a dictionary, FirstOrDefault returns a default pair whose Value is null when
				// no key matches. That lets the ?? fall through to the search of m_orders by
				// ExtId.
				resOr = m_orderIdToOrder.FirstOrDefault(e => e.Key == orderId).Value ?? this.m_orders.FirstOrDefault(e => e.ExtId == orderId);
			}

			Portfolio pf;

			if (resOr == null)
			{
				lock (m_portfolios)
				{
					// An order that is not known here is kept only if its Account or its FaProfile
					// names a known portfolio. Otherwise the callback is ignored.
					pf = m_portfolios.FirstOrDefault(e => e.AccountID == order.Account) ?? m_portfolios.FirstOrDefault(e => e.AccountID == order.FaProfile);
				}

				if (pf == null)
				{
					return;
				}

				Security sec = GetSecurityFromContract(contract);

				resOr = new Order
							{
								Id = order.OrderId.ToString(),
								ExtId = order.OrderId,
								Price = Convert.ToDecimal(order.LmtPrice) * k,
								TriggerPrice = Convert.ToDecimal(order.AuxPrice) * k,
								Direction = order.Action == "BUY" ? OrderDirections.Buy : OrderDirections.Sell,
								Security = sec,
								Portfolio = pf,
								State = ApiDataConverters.GetState(orderState.Status),
								Unfilled = order.TotalQuantity,
								Type = ApiDataConverters.GetOrderType(order.OrderType),
								QuantityToFill = order.TotalQuantity,
								ExpiryDate = ApiDataConverters.GetExpiryDate(order.Tif),
								Comment = order.ClientId.ToString()
							};
			}
			else
			{
				// A known order is updated in place. Its Security, Portfolio, Direction and Type
				// stay as they were.
				resOr.Id = order.OrderId.ToString();
				resOr.ExtId = order.OrderId;
				resOr.Price = Convert.ToDecimal(order.LmtPrice) * k;
				resOr.TriggerPrice = Convert.ToDecimal(order.AuxPrice) * k;
				resOr.State = ApiDataConverters.GetState(orderState.Status);
				resOr.Unfilled = order.TotalQuantity;
				resOr.QuantityToFill = order.TotalQuantity;
				resOr.Comment = order.ClientId.ToString();
				resOr.ExpiryDate = ApiDataConverters.GetExpiryDate(order.Tif);
			}

			lock (m_orders)
			{
				// Adding only when the order is missing means the first sighting raises NewOrders
				// and later ones raise OrderChanged.
				if (!m_orders.Contains(resOr))
				{
					isNew = true;
					m_orders.Add(resOr);
				}
			}

			if (resOr.Portfolio != null)
			{
				if (isNew)
				{
					newOrder?.SafeInvoke(new List<Order> { resOr });
				}
				else
				{
					orderChanged?.SafeInvoke(resOr);
				}
			}
		}

		public void orderStatus(
			int orderId,
			string status,
			int filled,
			int remaining,
			double avgFillPrice,
			int permId,
			int parentId,
			double lastFillPrice,
			int clientId,
			string whyHeld)
		{
			if (!openOredersCompete)
			{
				return;
			}

			Order resOr;

			lock (m_orders)
			{
				// Matches on the string Id, so only orders already added to m_orders by openOrder
				// or execDetails are updated.
				resOr = m_orders.FirstOrDefault(e => e.Id == orderId.ToString());
			}

			if (resOr == null)
			{
				return;
			}

			resOr.State = ApiDataConverters.GetState(status);
			// The total is rebuilt from the two counts. For example, filled 3 and remaining 2 give
			// QuantityToFill 5 and Unfilled 2.
			resOr.QuantityToFill = remaining + filled;
			resOr.Unfilled = remaining;

			orderChanged?.SafeInvoke(resOr);
		}

		public void openOrderEnd()
		{
			if (!openOredersCompete)
			{
				return;
			}

			// Releases the open-orders step of requestOpenData, but only once that step is active.
			this.openOrdersWaitHandle.Set();
		}

		public void execDetails(int reqId, Contract contract, Execution execution)
		{
			int k = 1;

			if (contract.Symbol == "CL")
			{
				k = 100;
			}

			// The execution time is parsed with exactly two spaces between date and time, read as
			// local time and converted to UTC. Any other format throws out of this callback.
			DateTime time = DateTime.ParseExact(execution.Time, "yyyyMMdd  HH:mm:ss", CultureInfo.InvariantCulture).ToUniversalTime();

			var sec = GetSecurityFromContract(contract);

			var dir = OrderDirections.Sell;

			// Only "BOT" counts as a buy; every other side value is treated as a sell.
			if (execution.Side == "BOT")
			{
				dir = OrderDirections.Buy;
			}

			var trade
				= new MyTrade
					{
						Price = Convert.ToDecimal(execution.Price) * k,
						Security = sec,
						Time = time,
						Id = execution.ExecId,
						Portfolio = this.m_portfolios.FirstOrDefault(e => e.AccountID == execution.AcctNumber),
						OrderDirection = dir,
						Volume = execution.Shares,
						ExchangeID = contract.Exchange,
					};

			lock (m_orders)
			{
				// Checks m_orders by ExtId first, then orders placed from here that openOrder has
				// not yet added.
				trade.Order = m_orders.FirstOrDefault(e => e.ExtId == execution.OrderId)
								?? m_orderIdToOrder.FirstOrDefault(e => e.Key == execution.OrderId).Value;
			}

			if (trade.Order == null)
			{
				//if order is not found, it is probably there was no openorder message for this order. Let's add it!
				// it doesn't really matter which portfolio is there, only codes, volues and price
				// orders are compared by ID (filled with related trades)

				var newOrder = new Order
								{
									Price = trade.Price,
									Type = OrderTypes.Limit,
									Direction = trade.OrderDirection,
									Id = execution.OrderId.ToString(),
									ExtId = execution.OrderId,
									Time = trade.Time,
									QuantityToFill = trade.Volume,
									Unfilled = 0,
									Security = trade.Security,
									Portfolio = trade.Portfolio
								};

				lock (m_orders)
				{
					m_orders.Add(newOrder);
					this.newOrder?.SafeInvoke(new List<Order> { newOrder });
				}

				trade.Order = newOrder;
			}

			newTrade?.SafeInvoke(new List<MyTrade> { trade });

			// Updates the position of the same security and portfolio, if one has already been
			// reported. Otherwise the trade does not create a position.
			var pos = m_widePositionInfosList.FirstOrDefault(e => e.Position.Security == trade.Security && e.Position.Portfolio == trade.Portfolio);

			if (pos != null)
			{
				if (pos.Process(trade))
				{
					positionsChanged?.SafeInvoke(new List<Position> { pos.Position });
				}
			}
		}

		public void position(string account, Contract contract, int position, double avgCost)
		{
			Portfolio portfolio;
			WidePositionInfo posInfo;

			try
			{
				portfolio = m_portfolios.FirstOrDefault(e => e.AccountID == account);
				// Positions are matched by portfolio and by the contract's local symbol against
				// the security Code.
				posInfo = m_widePositionInfosList.FirstOrDefault(e => e.Position.Portfolio == portfolio && e.Position.Security.Code == contract.LocalSymbol);

				if (posInfo == null)
				{
					Security fsec = GetSecurityFromContract(contract);

					var nposition = new Position { Portfolio = portfolio, Volume = position, Security = fsec };
					posInfo = new WidePositionInfo(nposition);
					posInfo.Process();
					lock (m_widePositionInfosList)
					{
						m_widePositionInfosList.Add(posInfo);
					}

					newPosition?.SafeInvoke(new List<Position> { posInfo.Position });
				}
				else
				{
					// Keeps the wrapper's Volume and the Position's Volume in step, because both
					// are read elsewhere.
					posInfo.Volume = position;

					posInfo.Position.Volume = position;
					positionsChanged?.SafeInvoke(new List<Position> { posInfo.Position });
				}

				var portfolPositions = new List<Position>();

				lock (m_widePositionInfosList)
				{
					lock (m_portfolios)
					{
						// Each adviser's position per security is recomputed as the sum over its
						// sub-accounts. For example, sub-accounts holding 10 and -3 of the same
						// security give the adviser a row of 7.
						foreach (Portfolio argP in m_portfolios.Where(e => e.IsAdviserPortfolio))
						{
							var allocation = (AllocationSubAccounts)argP.Data;

							var allocationPosition = new Dictionary<Security, decimal>();

							foreach (Portfolio p in allocation.subaccounts.Keys)
							{
								foreach (WidePositionInfo pos in m_widePositionInfosList.Where(e => e.Position.Portfolio.AccountID == p.AccountID))
								{
									if (!allocationPosition.ContainsKey(pos.Position.Security))
									{
										allocationPosition.Add(pos.Position.Security, 0);
									}

									allocationPosition[pos.Position.Security] += pos.Position.Volume;
								}
							}

							foreach (var allocPosition in allocationPosition)
							{
								Position portfolPos
									= portfolPositions.FirstOrDefault(
										e => e.Security.Instrument == allocPosition.Key.Instrument && e.Portfolio.AccountID == argP.AccountID);

								// Adds the rows of two Security objects that share an Instrument
								// under the same adviser into one position.
								if (portfolPos == null)
								{
									portfolPositions.Add(new Position
									{
										Security = allocPosition.Key,
										Volume = Convert.ToInt32(allocPosition.Value),
										Portfolio = argP
									});
								}
								else
								{
									portfolPos.Volume = portfolPos.Volume + Convert.ToInt32(allocPosition.Value);
								}
							}
						}
					}

					foreach (Position pos in portfolPositions)
					{
						int v = pos.Volume;
						WidePositionInfo widePos
							= m_widePositionInfosList.FirstOrDefault(
								e => e.Position.Portfolio == pos.Portfolio && e.Position.Security == pos.Security);

						// Creates an adviser row the first time one is seen and overwrites its
						// volume after that. Rows are never removed here.
						if (widePos == null)
						{
							m_widePositionInfosList.Add(new WidePositionInfo(pos));
						}
						else
						{
							widePos.Position.Volume = widePos.Volume = v;
						}
					}
				}

				// Sends every position, including the recomputed adviser rows, after any single
				// update.
				positionsChanged?.Invoke(Positions);
			}
			catch (Exception exc)
			{
				msg(exc.Message);
			}
		}

		/// <summary>
		///     Checks if there is already a version of this security. Otherwise, creates a new one.
		/// </summary>
		private Security GetSecurityFromContract(Contract contract)
		{
			// Is matched on Code equal to the contract's local symbol. A new security is stored
			// with this contract and queued in m_contractRequestList, so requestOpenData later
			// searches its full details.
			var s = m_securities.FirstOrDefault(e => e.Code == contract.LocalSymbol);
			if (s == null)
			{
				string exchange = contract.Exchange ?? string.Empty;
				var fsec = new Security { Code = contract.LocalSymbol, SecurityId = contract.LocalSymbol, Exchange = exchange, Instrument = contract.LocalSymbol };

				lock (m_contractRequestList)
				{
					m_contractRequestList.Add(contract);
				}

				m_securities.Add(fsec);
				m_contractsDic.Add(fsec, contract);

				newSecurity?.SafeInvoke(new[] { fsec });
				return fsec;
			}

			return s;
		}

		public void positionEnd()
		{
			msg("Positions data received.");
			// Releases the positions step of requestOpenData.
			responseWaiter.Set();
		}

		public void realtimeBar(int reqId, long time, double open, double high, double low, double close, long volume, double wap, int count)
		{

		}

		public void scannerParameters(string xml)
		{
		}

		public void scannerData(int reqId, int rank, ContractDetails contractDetails, string distance, string benchmark, string projection, string legsStr)
		{
		}

		public void scannerDataEnd(int reqId)
		{
		}

		public void receiveFA(int faDataType, string faXmlData)
		{
			// Each FA profile whose name is not yet a portfolio becomes an adviser portfolio. Its
			// Data holds the sub-account amounts, which position() later reads to aggregate
			// volumes.
			var infos = XmlHelper.ParseFAInformation<AllocationProfile>(faXmlData);
			var portfolios = new List<Portfolio>();
			foreach (var profile in infos)
			{
				lock (m_portfolios)
				{
					if (m_portfolios.FirstOrDefault(e => e.AccountID == profile.Name) == null)
					{
						var allocation = new AllocationSubAccounts();
						foreach (Allocation allocationItem in profile.Allocations)
						{
							Portfolio subPortfolio = m_portfolios.FirstOrDefault(e => e.AccountID == allocationItem.Account);

							// Sub-accounts are looked up among the portfolios created by
							// managedAccounts. An allocation whose account is not yet known is
							// left out.
							if (subPortfolio != null)
							{
								allocation.AddPortfolio(subPortfolio, allocationItem.Amount);
							}
						}

						var p = new Portfolio
									{
										AccountID = profile.Name, IsAdviserPortfolio = true, Data = allocation
									};

						m_portfolios.Add(p);
						portfolios.Add(p);
					}
				}

				// This is raised once for each profile, each time with the full portfolio list,
				// whether or not that profile added anything.
				portfoliosChanged?.Invoke(m_portfolios);
			}

			if (portfolios.Count != 0)
			{
				newPortfolio?.SafeInvoke(portfolios);
			}

			// Releases the FA step of requestOpenData. If that step's one-second wait has already
			// timed out, the signal stays set for the next wait.
			responseWaiter.Set();
		}

		public void verifyMessageAPI(string apiData)
		{
		}

		public void verifyCompleted(bool isSuccessful, string errorText)
		{
		}

		public void displayGroupList(int reqId, string groups)
		{
		}

		public void displayGroupUpdated(int reqId, string contractInfo)
		{
		}
	}
}
