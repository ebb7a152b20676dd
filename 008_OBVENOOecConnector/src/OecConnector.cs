/*
 * Adapts the OEC API client to the BaseConnector pipeline. OnConnect builds an OECClient, hooks
 * its callbacks and starts the login. The callbacks convert OEC objects into connector entities
 * (portfolios, positions, ticks, quotes, depth, orders, fills and lookup results) and enqueue
 * them, and OnProcess later dispatches each queued entity to the matching base Process method.
 * Shared dictionaries map securities to contracts, portfolios to accounts, contracts to tick
 * subscriptions and ExtIds to OEC orders. Registering an order requires that a security search has
 * already mapped its contract and an account update has mapped its portfolio, because CreateDraft
 * needs both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OEC;
using OEC.API;
using ILogImpl = OEC.ILogImpl;
using LogLevel = OEC.API.LogLevel;
using OrderState = OEC.Data.OrderState;
using Order = OBVENO.DataFeedsCore.Order;
using Position = OBVENO.DataFeedsCore.Position;

namespace OBVENO.OecConnector
{
	public partial class OecConnector : BaseConnector<IEntity, string, string>
	{
		public enum OecAccountType
		{
			Demo,
			Live,
			Developer
		}

		/// <summary>
		/// Guards _subscriptions in the subscribe and unsubscribe paths.
		/// </summary>
		private readonly object _subscribtionsSyncRoot = new object();
		/// <summary>
		/// Pending security searches. Each entry pairs the lookup text sent to the server with the
		/// filter that asked for it. Several filters can wait on one text, and
		/// OnProcess(SecuritiesMessage) answers and removes every entry with a matching text.
		/// </summary>
		private readonly List<Tuple<string, SecurityFilter>> _searchFilters = new List<Tuple<string, SecurityFilter>>();
		/// <summary>
		/// Filled by OnProcess(SecuritiesMessage). Subscribing and building orders both throw when
		/// the security has no entry here.
		/// </summary>
		private readonly Dictionary<Security, Contract> _contracts = new Dictionary<Security, Contract>();
		/// <summary>
		/// Filled from account updates in OnProcess(Portfolio). CreateDraft throws without the
		/// portfolio's entry.
		/// </summary>
		private readonly Dictionary<Portfolio, Account> _accounts = new Dictionary<Portfolio, Account>();
		/// <summary>
		/// Tick subscription handles per contract. They are kept so that unsubscribing can cancel
		/// them and so that a second trade subscription for the same contract is refused.
		/// </summary>
		private readonly Dictionary<Contract, Subscription> _subscriptions = new Dictionary<Contract, Subscription>();
		/// <summary>
		/// Maps the connector's ExtId to the live OEC order. OnCancelOrder looks orders up here,
		/// and an entry is removed once its order reaches Done.
		/// </summary>
		private readonly SyncDictionary<long, OEC.API.Order> _ordersByExtId = new SyncDictionary<long, OEC.API.Order>();
		/// <summary>
		/// Holds the first order of each OCO group until its partner arrives in OnRegisterOrder.
		/// </summary>
		private readonly Dictionary<string, Order> _ocoOrders = new Dictionary<string, Order>();

		private readonly OecDepthBuilder _depthBuilder = new OecDepthBuilder();

		private OECClient _client;

		/// <summary>
		/// Maps a root code to the server's root code. OnSearchSecurities translates forward before
		/// the lookup, and OnProcess(SecuritiesMessage) translates back when it sets Security.Code.
		/// Example: filter code CLZ4 has root CL, so the lookup text becomes GCLZ4.
		/// </summary>
		private readonly Dictionary<string, string> _symbols = new Dictionary<string, string>
		{
			{ "PA", "GPA" },
			{ "PL", "GPL" },
			{ "CL", "GCL" },
			{ "HO", "GHO" },
			{ "RB", "GRB" },
			{ "GC", "GGC" },
			{ "HG", "GHG" },
			{ "SI", "GSI" },
			{ "CC", "CC-M" },
			{ "KC", "KC-M" },
			{ "CT", "CT-M" },
			{ "SB", "SB-M" },
			{ "YG", "ZYG" },
			{ "NG", "GNG" },
			{ "TF", "RLM-M" }
		};

		#region Connector overrides

		public override bool IsSupportedServerOCO => true;
		public override bool IsSupportedStopOrders => true;
		public override bool IsSupportedTradingFunctions => true;
		public override bool IsSupportedRussianMarket => false;
		public override bool IsSupportedAmericanFutures => true;

		public string Login { get; set; }
		public string Password { get; set; }
		/// <summary>
		/// Selects the default host and client app id in OnConnect.
		/// </summary>
		public OecAccountType AccountType { get; set; }
		/// <summary>Server host; when set it replaces the account type's host.</summary>
		public string Host { get; set; }

		protected override void OnConnect()
		{
			// The account type picks a default host and client app id, and a non-empty Host
			// replaces only the host. Search filters, contracts and subscriptions from an earlier
			// session are cleared before the new client is created.
			var addrport = "sim.gainfutures.com";
			var clientAppId = "<demo-client-app-id>";

			if (AccountType == OecAccountType.Live)
			{
				addrport = "prod.gainfutures.com";
				clientAppId = "<live-client-app-id>";
			}
			else if (AccountType == OecAccountType.Developer)
			{
				addrport = "API.gainfutures.com";
				clientAppId = "<developer-client-app-id>";
			}

			if (!string.IsNullOrEmpty(Host))
				addrport = Host;
			lock (_searchFilters)
				_searchFilters.Clear();

			_contracts.Clear();
			_subscriptions.Clear();

			// OecThreadingPolicy runs the client's Send and Post actions inline instead of
			// marshalling them elsewhere.
			_client = new OECClient(new OecThreadingPolicy())
			{
				UUID = clientAppId,
				EventBatchInterval = 0,
				PriceHost = "",
				RemoteHostingEnabled = false,
			};

			// The handlers are attached before Connect, so no login or order callback arrives
			// unhandled.
			_client.OnLoginComplete += OnClientLoginComplete;
			_client.OnLoginFailed += OnClientLoginFailed;
			_client.OnDisconnected += OnClientDisconnected;
			_client.OnError += OnClientError;
			_client.OnAccountSummaryChanged += OnClientnAccountChanged;
			_client.OnBalanceChanged += OnClientnAccountChanged;
			_client.OnAvgPositionChanged += OnClientAvgPositionChanged;
			_client.OnSymbolLookupReceived += OnClientSymbolLookupReceived;
			_client.OnPriceTick += OnClientPriceTick;
			_client.OnTicksReceived += OnClientTicksReceived;
			_client.OnDOMChanged += OnClientDomChanged;

			_client.OnOrderStateChanged += OnClientOrderStateChanged;
			_client.OnOrderFilled += OnClientOrderFilled;

			// Routes the OEC API's own log output through OecLogger into this connector's log
			// source.
			Log.Initialize(new OecLogger(this));
			Log.Start();

			// Credentials are checked after the client is hooked. On failure an error is raised,
			// the disconnect path runs, and Connect is never called.
			if (string.IsNullOrEmpty(Login))
			{
				RaiseError(new Exception(string.IsNullOrEmpty(Password) ? "Login failed. User name or password is wrong" : "Login failed: Username is empty."));
				RaiseDisconnect();
				return;
			}
			if (string.IsNullOrEmpty(Password))
			{
				RaiseError(new Exception("Login failed: Password is empty."));
				RaiseDisconnect();
				return;
			}

			_client.SetLoggingConfig(
				new LoggingConfiguration
				{
					Level = LogLevel.Debug
				});

			// The login result arrives later through OnClientLoginComplete or OnClientLoginFailed.
			_client.Connect(addrport, 9200, Login, Password, false);

			base.OnConnect();

		}

		protected override void OnDisconnect()
		{
			_client.Disconnect();
		}

		/// <summary>
		/// Common exit path for bad credentials, a failed login and a lost connection.
		/// </summary>
		private void RaiseDisconnect()
		{
			IsConnected = true;
			OnDisconnected();
		}

		public override string ToString()
		{
			return "GAIN Futures";
		}

		#endregion

		#region Client events

		/// <summary>
		/// After login, replays every order the server already holds through the same state and
		/// fill handlers, so orders and fills from before this session reach the connector. The
		/// handler ignores the old-state argument, so passing 0 is harmless.
		/// </summary>
		private void OnClientLoginComplete()
		{
			this.LogInfo("Login complete.");
			base.OnConnected();

			// The array is a snapshot, so the replay loop is not disturbed if the client's order
			// collection changes meanwhile.
			var orders = _client.Orders.ToArray();

			foreach (var order in orders)
			{
				OnClientOrderStateChanged(order, 0);

				foreach (var fill in order.Fills)
				{
					OnClientOrderFilled(order, fill);
				}
			}
			
		}

		public event Action LoggingSettingsChanged;

		/// <summary>
		/// Disposes the client and clears the field, so a later OnConnect starts from a fresh
		/// OECClient.
		/// </summary>
		private void OnClientLoginFailed(OEC.Data.FailReason reason)
		{
			this.LogInfo("Login failed: {0}.", reason);

			if (_client != null)
			{
				_client.Dispose();
				_client = null;
			}

			RaiseDisconnect();
		}

		/// <summary>
		/// Only an unexpected disconnect triggers OnReconnect, and it runs after the client has
		/// been disposed and the disconnect raised.
		/// </summary>
		private void OnClientDisconnected(bool unexpected)
		{
			this.LogInfo("API disconnected: {0}.", unexpected);

			if (_client != null)
			{
				_client.Dispose();
				_client = null;
			}

			RaiseDisconnect();

			if (unexpected)
			{
				OnReconnect();
			}
		}

		private void OnClientError(Exception ex)
		{
			this.LogError("Client error.", ex);
		}

		/// <summary>
		/// Handles both account-summary and balance events. The portfolio is built from
		/// TotalBalance with its currency set to USD, and it carries the OEC Account in Data so
		/// that OnProcess(Portfolio) can record it in _accounts.
		/// </summary>
		private void OnClientnAccountChanged(Account account, Currency currency)
		{
			var total = account.TotalBalance;

			var portfolio = new Portfolio
			{
				AccountID = account.Spec,
				Currency = Currencies.USD,
				Balance = (decimal)total.Cash,
				OpenPnL = (decimal)total.OpenPnL,
				ClosedPnL = (decimal)total.RealizedPnL,
				Data = account
			};

			Enqueue(portfolio);
		}

		/// <summary>
		/// The net volume and price give the position, OTE becomes the unrealized PnL, and NetGain
		/// becomes the realized PnL.
		/// </summary>
		private void OnClientAvgPositionChanged(Account account, OEC.API.Position contractPosition)
		{
			var position = new Position
			{
				AccountID = account.Spec,
				SecurityId = contractPosition.Contract.Symbol,
				Volume = contractPosition.Net.Volume,
				AveragePrice = (decimal)contractPosition.Net.Price,
				UnrealizedPnL = (decimal)contractPosition.OTE,
				RealizedPnL = (decimal)contractPosition.NetGain,
				Commission = (decimal)contractPosition.RealizedCommissions
			};

			Enqueue(position);

		}

		private void OnClientSymbolLookupReceived(SymbolLookupCriteria symbolLookup, ContractList contracts)
		{
			Enqueue(new SecuritiesMessage(symbolLookup, contracts));
		}

		/// <summary>
		/// Each price tick yields two MarketDepth entries, bid then ask, both stamped with the last
		/// trade time. OnProcess(MarketDepth) routes them to ProcessBestBidAsk.
		/// </summary>
		private void OnClientPriceTick(Contract contract, OEC.API.Price price)
		{
			var tradeBid = new MarketDepth
			{
				Security = new Security { SecurityId = contract.Symbol },
				Type = MarketDataType.Bid,
				Time = price.LastDateTime,
				Price = (decimal)price.BidPrice,
				Volume = price.BidVol,
			};

			Enqueue(tradeBid);

			var tradeOffer = new MarketDepth
			{
				Security = new Security { SecurityId = contract.Symbol },
				Type = MarketDataType.Ask,
				Time = price.LastDateTime,
				Price = (decimal)price.AskPrice,
				Volume = price.AskVol
			};

			Enqueue(tradeOffer);
		}

		private void OnClientTicksReceived(Subscription subscription, Ticks ticks)
		{
			// PriceList, VolumeList and TimestampList are read as parallel arrays, where index i
			// of each describes one trade.
			for (var i = 0; i < ticks.Prices.Length; i++)
			{
				var trade = new Trade
				{
					Security = new Security { SecurityId = subscription.Contract.Symbol },
					Time = ticks.TimestampList[i],
					Price = (decimal)ticks.PriceList[i],
					Volume = ticks.VolumeList[i]
				};

				Enqueue(trade);
			}
		}

		/// <summary>
		/// The contract's DOM holds parallel per-level arrays for each side. Every level is fed to
		/// _depthBuilder with its exchange, and Commit returns the book for the symbol, which is
		/// queued as one DomMessage.
		/// </summary>
		private void OnClientDomChanged(Contract contract)
		{
			var symbol = contract.Symbol;

			var dom = contract.DOM;

			for (var k = 0; k < dom.BidExchanges.Length; ++k)
			{
				_depthBuilder.Process(symbol, dom.LastUpdate, (decimal)dom.BidLevels[k],
					(int)dom.BidSizes[k], MarketDataType.Bid, dom.BidExchanges[k]);
			}

			for (var k = 0; k < dom.AskExchanges.Length; ++k)
			{
				_depthBuilder.Process(symbol, dom.LastUpdate, (decimal)dom.AskLevels[k],
					(int)dom.AskSizes[k], MarketDataType.Ask, dom.AskExchanges[k]);
			}

			var depths = _depthBuilder.Commit(symbol);

			var message = new DomMessage(symbol, depths);

			Enqueue(message);
		}

		private void OnClientOrderStateChanged(OEC.API.Order order, OrderState oldOrderState)
		{
			long orderId;

			// The order is found by reference. A missing entry yields the default key 0.
			lock (_ordersByExtId.SyncRoot)
				orderId = _ordersByExtId.FirstOrDefault(p => p.Value == order).Key;

			// For an order not yet known, such as one replayed after login, the ExtId is recovered
			// from the text before the first '/' in Comments, which CreateDraft writes as
			// ExtId/Comment. Example: the comment 42/scalp gives ExtId 42. If parsing fails or
			// there is no comment, the object's hash code is used instead.
			if (orderId == 0)
			{
				if (!string.IsNullOrWhiteSpace(order.Comments))
				{
					var split = order.Comments.Split('/');

					if (!long.TryParse(split[0], out orderId))
						orderId = order.GetHashCode();
				}
				else
					orderId = order.GetHashCode();

				// The ContainsKey check avoids adding a duplicate key when two orders resolve to
				// the same id.
				if (!_ordersByExtId.ContainsKey(orderId))
					_ordersByExtId.Add(orderId, order);
			}

			var ordState = new Order
			{
				ExtId = orderId,
				AccountID = order.Account.Spec,
				SecurityId = order.Contract.Symbol,
				Id = order.ID.ToInvString(),
				Time = order.Timestamp,
				QuantityToFill = order.Quantity,
				Direction = order.IsBuySide ? OrderDirections.Buy : OrderDirections.Sell,
				Comment = order.Comments
			};

			// Stop orders carry their trigger in Price. Stop-limit orders carry the trigger in
			// Price and the limit in Price2, which matches how CreateDraft fills the draft.
			switch (order.Type)
			{
				case OEC.Data.OrderType.Market:
					{
						ordState.Type = OrderTypes.Market;
						ordState.Price = (decimal)order.Price;
						break;
					}
				case OEC.Data.OrderType.Limit:
					{
						ordState.Type = OrderTypes.Limit;
						ordState.Price = (decimal)order.Price;
						break;
					}
				case OEC.Data.OrderType.Stop:
					{
						ordState.Type = OrderTypes.Stop;
						ordState.TriggerPrice = (decimal)order.Price;
						break;
					}
				case OEC.Data.OrderType.StopLimit:
					{
						ordState.Type = OrderTypes.StopLimit;
						ordState.Price = (decimal)order.Price2;
						ordState.TriggerPrice = (decimal)order.Price;
						break;
					}

				default:
					{
						ordState.Type = OrderTypes.Unknown;
						break;
					}
			}

			// PartialFilled maps to Active, and Filled or Completed maps to Done, each with
			// Unfilled = Quantity minus the filled total. Example: quantity 5 with fills totalling
			// 2 gives Unfilled 3. Failed copies the server's state comment into Comment. Every
			// other state maps to Pending, which OnProcess(Order) ignores.
			switch (order.CurrentState)
			{
				case OrderState.PartialFilled:
					ordState.State = OrderStates.Active;
					ordState.Unfilled = order.Quantity - order.Fills.TotalQuantity;
					break;

				case OrderState.Filled:
				case OrderState.Completed:
					ordState.State = OrderStates.Done;
					ordState.Unfilled = order.Quantity - order.Fills.TotalQuantity;
					break;

				case OrderState.Failed:
					ordState.State = OrderStates.Failed;
					ordState.Comment = order.States.Current.Comments;
					break;

				case OrderState.Recalled:
				case OrderState.CancelPending:
				default:
					ordState.State = OrderStates.Pending;
					break;
			}

			Enqueue(ordState);
		}

		private void OnClientOrderFilled(OEC.API.Order order, Fill fill)
		{
			// The fill is linked to its order through the OEC order ID string.
			var trade = new MyTrade
			{
				AccountID = order.Account.Spec,
				SecurityId = order.Contract.Symbol,
				OrderId = order.ID.ToInvString(),
				Id = fill.ID.ToInvString(),
				Time = fill.Timestamp,
				Price = (decimal)fill.Price,
				Volume = fill.Quantity
			};

			Enqueue(trade);
		}

		#endregion

		#region Process message

		/// <summary>
		/// Runs on the processing side for each queued entity, and the two custom messages are
		/// matched through their Type constants. An entity of any other type falls through without
		/// action.
		/// </summary>
		protected override void OnProcess(IEntity message)
		{
			switch (message.EntityType)
			{
				case EntityType.Portfolio:
					OnProcess((Portfolio)message);
					break;
				case EntityType.Position:
					OnProcess((Position)message);
					break;
				case EntityType.Trade:
					OnProcess((Trade)message);
					break;
				case EntityType.MarketDepth:
					OnProcess((MarketDepth)message);
					break;
				case SecuritiesMessage.Type:
					OnProcess((SecuritiesMessage)message);
					break;
				case DomMessage.Type:
					OnProcess((DomMessage)message);
					break;
				case EntityType.Order:
					OnProcess((Order)message);
					break;
				case EntityType.MyTrade:
					OnProcess((MyTrade)message);
					break;
			}
		}

		private void OnProcess(Portfolio portfolio)
		{
			// The portfolio is keyed by account spec. The update records the OEC Account that
			// CreateDraft later needs and copies the balances.
			ProcessPortfolio(portfolio.AccountID, portfolio.AccountID, portfolio, (msg, pf) =>
			{
				_accounts[pf] = (Account)msg.Data;

				pf.Currency = msg.Currency;
				pf.Balance = msg.Balance;
				pf.ClosedPnL = msg.ClosedPnL;
				pf.OpenPnL = msg.OpenPnL;
			});
		}

		private void OnProcess(Position position)
		{
			ProcessPosition(position.AccountID, position.SecurityId, position, (msg, isNew, pos) =>
			{
				pos.Volume = msg.Volume;
				pos.AveragePrice = msg.AveragePrice;
				pos.UnrealizedPnL = msg.UnrealizedPnL;
				pos.RealizedPnL = msg.RealizedPnL;
				pos.Commission = msg.Commission;

				return isNew;
			});
		}

		private void OnProcess(Trade trade)
		{
			ProcessTick(trade.Security.SecurityId, trade);
		}

		private void OnProcess(MarketDepth marketDepth)
		{
			ProcessBestBidAsk(marketDepth.Security.SecurityId, marketDepth);
		}

		/// <summary>
		/// Registers each returned contract as a security, then answers every pending search for
		/// this lookup text with the full list.
		/// </summary>
		private void OnProcess(SecuritiesMessage lookupResult)
		{
			var symbolLookup = lookupResult.SymbolLookup;
			var contracts = lookupResult.Contracts;

			var securities = new List<Security>();

			foreach (var contract in contracts)
			{
				var exchange = contract.Exchange.Name;

				// The security id is symbol@exchange. Example: GCLZ4 on exchange X gives GCLZ4@X.
				var securityId = contract.Symbol + "@" + exchange;

				ProcessSecurity(contract.Symbol, securityId, null, (msg, isNew, security) =>
				{
					securities.Add(security);

					// The contract is recorded for existing securities too, so a later lookup
					// refreshes the mapping. Only new securities get their fields filled.
					_contracts[security] = contract;

					if (!isNew)
						return;

					// Example: the symbol GCLZ4 gives the root GCL, which maps back to the key CL,
					// so the code becomes CLZ4. Roots not in _symbols keep their server form.
					var code = contract.Symbol.Substring(0, contract.Symbol.Length - 2);

					if (_symbols.ContainsValue(code)) code = _symbols.FirstOrDefault(t => t.Value == code).Key;

					code = code + contract.Symbol.Substring(contract.Symbol.Length - 2);

					security.SecurityId = securityId;
					security.Code = code;
					security.Exchange = exchange;
					security.Instrument = contract.Name;
					security.TickSize = (decimal)contract.TickSize;
					// Example: a tick size of 0.01 and a contract size of 1000 give a tick cost of
					// 10.
					security.TickCost = (decimal)(contract.TickSize * contract.ContractSize);

				});
			}

			// Every filter waiting on this text receives the same list. The entries are then
			// removed, so a later search for the same text sends a new lookup. A result that no
			// filter waits on still registers its securities.
			lock (_searchFilters)
			{
				var tuples = _searchFilters.Where(t => t.Item1 == symbolLookup.SearchText);

				if (!tuples.Any())
					return;

				foreach (var tuple in tuples)
				{
					RaiseSearchSecuritiesResult(tuple.Item2, null, securities);
				}

				_searchFilters.RemoveAll(t => t.Item1 == symbolLookup.SearchText);
			}
		}

		private void OnProcess(DomMessage dom)
		{
			// Attaches the resolved security to each depth entry before it is returned to the base
			// class.
			ProcessMarketDepths(dom.Symbol, s =>
			{
				foreach (var depth in dom.Depths)
				{
					depth.Security = s;
				}

				return dom.Depths;
			});
		}

		private void OnProcess(Order order)
		{
			// Active and Done create or update the order under its ExtId. Direction, prices, type
			// and quantity are copied only when the order is new, while id, state and unfilled are
			// always copied.
			switch (order.State)
			{
				case OrderStates.Active:
				case OrderStates.Done:
				{
					ProcessOrder(order.AccountID, order.SecurityId, order.ExtId, order, (msg, isNew, ord) =>
					{
						if (isNew)
						{
							ord.Direction = msg.Direction;
							ord.Price = msg.Price;
							ord.TriggerPrice = msg.TriggerPrice;
							ord.Type = msg.Type;
							ord.QuantityToFill = msg.QuantityToFill;
						}

						if (ord.Time == DateTime.MinValue)
							ord.Time = msg.Time;

						ord.Id = msg.Id;
						ord.State = msg.State;
						ord.Unfilled = msg.Unfilled;

						// After this removal OnCancelOrder can no longer find the order.
						if (ord.State == OrderStates.Done)
							_ordersByExtId.Remove(order.ExtId);

					});
					break;
				}
				case OrderStates.Failed:
				{
					// A failed order is reported as an order error carrying the server's comment.
					ProcessOrderError(order.ExtId, order.Comment);
					break;
				}

				case OrderStates.Pending:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		private void OnProcess(MyTrade myTrade)
		{
			// The trade is tied to its order through the OEC order id string and takes its
			// direction from that order.
			ProcessMyTrade(myTrade.AccountID, myTrade.SecurityId, 0, myTrade.OrderId, myTrade.Id, myTrade, (msg, trade) =>
			{
				trade.OrderDirection = trade.Order.Direction;
				trade.Id = msg.Id;
				trade.Time = msg.Time;
				trade.Price = msg.Price;
				trade.Volume = msg.Volume;
			});
		}


		#endregion

		#region Subscribe and unsubscribe

		/// <summary>
		/// Translates the filter code to server form and records the filter under the lookup text.
		/// A lookup is sent only when no other filter already waits on the same text, so duplicate
		/// searches share one reply.
		/// </summary>
		protected override void OnSearchSecurities(SecurityFilter filter)
		{
			var code = filter.Code;

			// The last two characters of the code are removed to find the root. Codes shorter than
			// two characters are used as they are.
			var replaced = filter.Code.Length < 2 ? filter.Code : filter.Code.Substring(0, filter.Code.Length - 2);

			// A key match means the root has two characters. The code is then four characters
			// long, and Substring(2) is the same two-character suffix that was cut off.
			if (_symbols.ContainsKey(replaced))
				code = _symbols[replaced] + filter.Code.Substring(2);

			var criteria = new SymbolLookupCriteria
			{
				SearchText = code,
				ContractType = OEC.Data.ContractType.All,
				Mode = OEC.Data.SymbolLookupMode.AllMonths
			};

			lock (_searchFilters)
			{
				var exists = _searchFilters.Any(t => t.Item1 == criteria.SearchText);

				_searchFilters.Add(new Tuple<string, SecurityFilter>(criteria.SearchText, filter));

				if (!exists)
					_client.SymbolLookup(criteria);
			}
		}

		protected override void OnSearchSecurities(string securityId)
		{
			OnSearchSecurities(new SecurityFilter { Code = securityId });
		}


		/// <summary>
		/// Requires a contract found by an earlier search. A trade subscription starts from the
		/// current UTC time and is allowed only once per contract. Quotes and DOM use the client's
		/// own subscribe calls.
		/// </summary>
		protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			lock (_subscribtionsSyncRoot)
			{
				var contract = _contracts.TryGetValue(security);

				if (contract == null)
					throw new InvalidOperationException(string.Format("Contract for security {0} not found.", security));

				if (subscriptionTypes.HasFlag(SubscriptionType.Trades))
				{
					if (_subscriptions.ContainsKey(contract))
						throw new InvalidOperationException(string.Format("Security {0} already subscribed for prints.", security));

					_subscriptions.Add(contract, _client.SubscribeTicks(contract, DateTime.UtcNow));
				}

				if (subscriptionTypes.HasFlag(SubscriptionType.MarketData))
					_client.Subscribe(contract);

				if (subscriptionTypes.HasFlag(SubscriptionType.OrderBook))
					_client.SubscribeDOM(contract);
			}
		}

		protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			// Throws when no search has mapped the security, just like subscribing.
			var contract = _contracts.TryGetValue(security);

			if (contract == null)
				throw new InvalidOperationException(string.Format("Contract for security {0} not found.", security));

			if (subscriptionTypes.HasFlag(SubscriptionType.Trades))
			{
				var subscription = _subscriptions.TryGetValue(contract);

				// The handle is removed from _subscriptions after cancelling, so trades for the same
				// contract can be subscribed again.
				if (subscription != null)
				{
					_client.CancelSubscription(subscription);
					lock (_subscribtionsSyncRoot)
						_subscriptions.Remove(contract);
				}
				else
					this.LogWarn("Subscription for {0} not found.", security);
			}

			if (subscriptionTypes.HasFlag(SubscriptionType.MarketData))
				_client.Unsubscribe(contract);

			if (subscriptionTypes.HasFlag(SubscriptionType.OrderBook))
				_client.UnsubscribeDOM(contract);
		}

		#endregion

		#region Orders

		/// <summary>
		/// An order without an OCO group is sent at once. For an OCO group, the first order is held
		/// in _ocoOrders and nothing is sent; when the second arrives, both go out together as one
		/// OCO pair, and a third order starts a new pair.
		/// </summary>
		protected override void OnRegisterOrder(Order order)
		{
			if (string.IsNullOrWhiteSpace(order.OCOGroup))
			{
				var draft = CreateDraft(order);

				_client.SendOrder(draft);
			}
			else
			{
				var ocoOrder = _ocoOrders.TryGetAndRemove(order.OCOGroup);

				if (ocoOrder != null)
				{
					var draft1 = CreateDraft(ocoOrder);
					var draft2 = CreateDraft(order);

					_client.SendOCOOrders(draft1, draft2);
				}
				else
					_ocoOrders.Add(order.OCOGroup, order);
			}
		}

		protected override void OnModifyOrder(Order oldOrder, Order newOrder)
		{
			// A modification is a cancel followed by a fresh registration. OnCancelOrder reads
			// oldOrder.ExtId, so the extId argument of 0 does not matter.
			OnCancelOrder(oldOrder, 0);

			OnRegisterOrder(newOrder);
		}

		protected override void OnCancelOrder(Order order, long extId)
		{
			// Orders already Done have been removed from this map, so cancelling them throws.
			var info = _ordersByExtId.TryGetValue(order.ExtId);

			if (info == null)
				throw new InvalidOperationException(string.Format("Order info for {0} not found.", order.ExtId));

			_client.CancelOrder(info);
		}

		#endregion

		#region Misc

		/// <summary>
		/// Builds a validated OEC draft, which requires both the contract map and the account map
		/// to hold entries for the order. The route is picked by the contract's exchange name.
		/// </summary>
		private NewOrderDraft CreateDraft(Order order)
		{
			var contract = _contracts.TryGetValue(order.Security);

			if (contract == null)
				throw new InvalidOperationException(string.Format("Contract for security {0} not found.", order.Security.Id));

			var account = _accounts.TryGetValue(order.Portfolio);

			if (account == null)
				throw new InvalidOperationException(string.Format("Account for portfolio {0} not found.", order.Portfolio.AccountID));

			var draft = _client.CreateDraft();

			draft.ClearExtData();
			draft.Account = account;

			draft.Contract = contract;
			draft.Route = _client.Routes[contract.Exchange.Name];

			draft.Side = order.Direction == OrderDirections.Buy ? OEC.Data.OrderSide.Buy : OEC.Data.OrderSide.Sell;
			draft.Quantity = order.QuantityToFill;
			// The text is ExtId/Comment, which OnClientOrderStateChanged parses to find the ExtId
			// of orders it has not seen before.
			draft.Comments = string.Format("{0}/{1}", order.ExtId, order.Comment);

			draft.Start = OEC.API.Version.MinimumStart;

			// A null expiry sets the FlashOrder flag with the maximum end. MinValue means good
			// till month, today ends the order at the start of tomorrow, and any other date is
			// used as the end.
			switch (order.ExpiryDate)
			{
				case null:
					draft.Flags = OEC.Data.OrderFlags.FlashOrder;
					draft.End = OEC.API.Version.MaximumEnd;

					break;
				case DateTime DateTimeValue when DateTimeValue == DateTime.MinValue:
					draft.Flags = OEC.Data.OrderFlags.GoodTillMonth;

					break;
				case DateTime DateTimeValue when DateTimeValue == DateTime.Today:
					draft.Flags = OEC.Data.OrderFlags.None;
					draft.End = DateTime.Today.AddDays(1);

					break;
				default:
					draft.Flags = OEC.Data.OrderFlags.None;
					draft.End = (DateTime)order.ExpiryDate;

					break;
			}

			// Stop orders put the trigger in Price and clear Price2. Stop-limit orders put the
			// trigger in Price and the limit in Price2. Any other type throws.
			switch (order.Type)
			{
				case OrderTypes.Market:
					draft.Type = OEC.Data.OrderType.Market;
					draft.Price = (double)order.Price;

					break;
				case OrderTypes.Limit:
					draft.Type = OEC.Data.OrderType.Limit;
					draft.Price = (double)order.Price;

					break;
				case OrderTypes.Stop:
					draft.Type = OEC.Data.OrderType.Stop;
					draft.Price = (double)order.TriggerPrice;
					draft.Price2 = 0;

					break;
				case OrderTypes.StopLimit:
					draft.Type = OEC.Data.OrderType.StopLimit;
					draft.Price = (double)order.TriggerPrice;
					draft.Price2 = (double)order.Price;

					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Any result other than None aborts the order, and the message lists the invalid
			// parts.
			var invalidParts = draft.GetInvalidParts();

			if (invalidParts != OEC.API.OrderParts.None)
				throw new InvalidOperationException(string.Format("Order send error: {0}", invalidParts));

			return draft;
		}

		#endregion
	}
}
