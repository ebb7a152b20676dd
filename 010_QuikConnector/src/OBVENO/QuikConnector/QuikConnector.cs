/*
 * Connects a trading application to a QUIK terminal. Table rows that the terminal exports over DDE
 * arrive at one bridge per table, and each bridge's handler builds and caches securities,
 * portfolios, positions, orders, own trades, public trades and order-book diffs, then reports them
 * through the connector's events. Orders are sent through the DLL wrapper, and its error replies
 * come back through the same wrapper. Connect only resets the caches, starts the terminal and
 * connects the DLL; the DDE server is registered, exports started and Connected raised only once
 * the DLL reports the Connected state. Rows naming a security or order not yet seen are parked and
 * replayed when that security's first row or that order's first report arrives. Orders carry two
 * keys: the transaction id given at registration, and the exchange id from the orders tables,
 * which own-trade rows refer to.
 */
namespace OBVENO.QuikConnector
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;

	using OBVENO.Common;
	using OBVENO.Common.Logging;
	using OBVENO.QuikConnector.Schemas;

	using OBVENO.DataFeedsCore;

	/// <summary>
	/// ResetState empties the caches below on each Connect, and the exported tables refill them row
	/// by row; the bridges and handlers are built once in the constructor and reused across
	/// connections.
	/// </summary>
	public class QuikConnector : IDataFeedConnector
	{
		/// <summary>
		/// Drives the terminal: its path, the DDE server name, log-on, and the start and stop of
		/// table exports; its errors are forwarded to the Error event.
		/// </summary>
		readonly QuikTerminalController terminal;
		/// <summary>
		/// Keyed by the code from the securities table and compared case-insensitively, so "sber"
		/// and "SBER" are one entry.
		/// </summary>
		readonly Dictionary<string, Security> securities = new Dictionary<string, Security>(StringComparer.InvariantCultureIgnoreCase);
		/// <summary>
		/// Keyed by client code, case-insensitive; filled by either portfolio table and looked up
		/// by position and order rows.
		/// </summary>
		readonly Dictionary<string, Portfolio> portfolios = new Dictionary<string, Portfolio>(StringComparer.InvariantCultureIgnoreCase);
		/// <summary>
		/// Keyed by (client code, security code); Tuple equality compares these strings with the
		/// default case-sensitive comparer, unlike the two dictionaries above.
		/// </summary>
		readonly Dictionary<Tuple<string, string>, PositionInfo> positions = new Dictionary<Tuple<string, string>, PositionInfo>();
		/// <summary>
		/// Filled by RegisterSecurity; only these securities get public-trade and best bid/ask
		/// events and per-security depth exports.
		/// </summary>
		readonly HashSet<Security> subscribedSecurities = new HashSet<Security>();
		/// <summary>
		/// Last known book per security, mapping price to a (flag, amount) pair, kept so each new
		/// depth row can be turned into a list of changes.
		/// </summary>
		readonly Dictionary<Security, SortedDictionary<decimal, Tuple<bool, decimal>>> marketDepths = new Dictionary<Security, SortedDictionary<decimal, Tuple<bool, decimal>>>();
		/// <summary>
		/// Terminal-facing code of each security, built on its first securities row;
		/// RegisterSecurity accepts only securities found here.
		/// </summary>
		readonly Dictionary<Security, string> securityCodes = new Dictionary<Security, string>();

		/// <summary>
		/// Orders keyed by transaction id; orders seen only in the tables with transaction id 0 are
		/// keyed by their exchange id.
		/// </summary>
		readonly Dictionary<long, Order> ordersByTransId = new Dictionary<long, Order>();
		/// <summary>
		/// Orders keyed by exchange id, filled only when RaiseOrder reports a new order; own-trade
		/// rows are matched through this map.
		/// </summary>
		readonly Dictionary<long, Order> ordersById = new Dictionary<long, Order>();
		/// <summary>
		/// Orders sent by RegisterOrder or ModifyOrder whose first table row or DLL reply has not
		/// come yet; taking one out of this set makes its first row count as new.
		/// </summary>
		readonly HashSet<Order> pendingOrders = new HashSet<Order>();
		/// <summary>
		/// Own trades keyed by trade id, so a repeated row reuses the stored object.
		/// </summary>
		readonly Dictionary<long, MyTrade> myTrades = new Dictionary<long, MyTrade>();
		// с каким-то д, на котором не удалось найти впоследствтвии заявку
		readonly Dictionary<long, List<Message>> pendingMyTrades = new Dictionary<long, List<Message>>();

		// поступившие не вовремя сообщениями с какими-то кодами
		readonly Dictionary<string, List<Message>> pendingMessages = new Dictionary<string, List<Message>>();

		/// <summary>
		/// Every bridge from the constructor, walked by StartExport and StopExport.
		/// </summary>
		readonly List<IMessageBridge> bridges = new List<IMessageBridge>();
		/// <summary>
		/// Row handler per scheme, used by ProcessSecurity to replay parked rows once their
		/// security exists.
		/// </summary>
		readonly Dictionary<Scheme, Action<Message>> messageHandlers = new Dictionary<Scheme, Action<Message>>();

		/// <summary>
		/// Sends transactions; its connection-state and reply callbacks are wired in the
		/// constructor.
		/// </summary>
		readonly QuikDllWrapper quikDll;
		/// <summary>
		/// Null until the DLL reports Connected, and again after each unregister; SearchSecurities
		/// checks it before publishing.
		/// </summary>
		QuikDdeServer ddeServer;

		string quikPath;
		string ddeServerName;
		string dllFileName;
		string login;
		string password;
		/// <summary>
		/// Kept in [0, 100] by its setter and passed to the order builder.
		/// </summary>
		int stopPriceSafeSpread;
		/// <summary>
		/// Kept in [0, 2] by its setter, 0 by default, and passed to the move transaction in
		/// ModifyOrder.
		/// </summary>
		int fortsMoveMode;

		Action<Message> newMessage;
		Action<Exception> error;
		Action connected, onLine, disconnected;
		Action<IEnumerable<MyTrade>> newMyTrades;
		Action<IEnumerable<Order>> newOrders;
		Action<IEnumerable<Position>> newPositions;
		Action<IEnumerable<Portfolio>> newPortfolios;
		Action<IEnumerable<Security>> newSecurities;
		Action<Order> orderChanged;
		Action<string, Order> ordersRegisterFailed, ordersCancelFailed;
		Action<IEnumerable<Portfolio>> portfoliosChanged;
		Action<IEnumerable<Position>> positionsChanged;
		Action<MarketDepth> bestBidAskUpdates;
		Action<IEnumerable<MarketDepth>> marketDepthsUpdate;
		Action<IEnumerable<Trade>> newTrades;
		Action<SecurityFilter, Exception, IEnumerable<Security>> searchSecuritiesResult;
		Action<Security, Exception> registerSecurityResult;

		/// <summary>
		/// Passed with every new order to the order builder; unlike the connection settings it may
		/// change while connected.
		/// </summary>
		string depoName;
		bool isConnected;
		/// <summary>
		/// Gates public trades and order-book diffs; best bid/ask events from the securities table
		/// ignore it.
		/// </summary>
		bool marketDataStreamEnabled;

		// Quote windows of registered securities are exported under the depth table's name.
		static readonly string DepthTableName = new MarketDepthTableScheme().TableName;

		/// <summary>
		/// Scheme of the message that carries a search filter from SearchSecurities to the
		/// system-scheme handler.
		/// </summary>
		readonly SystemScheme systemScheme = new SystemScheme(nameof(SystemScheme));

		/// <summary>
		/// Wires everything once: DLL callbacks, terminal errors, the default DDE server and DLL
		/// names, and one bridge per exported table with the handler that turns its rows into
		/// cached objects and events.
		/// </summary>
		public QuikConnector()
		{
			// Assigned through the property, so the range check runs; 20 lies inside [0, 100].
			this.StopPriceSafeSpread = 20;
			this.quikDll = new QuikDllWrapper();
			this.quikDll.AddConnectionStateListener(this.OnConnectionStateChanged);
			// DLL reply callback: a non-null message for a transaction id is reported as a failure
			// of that order, and the order stops being pending.
			this.quikDll.AddDataListener((transId, msg) =>
			{
				if (msg is null)
				{
					return;
				}

				// A reply for a transaction id that was never stored throws from inside the
				// callback.
				var order = this.ordersByTransId.TryGetValue(transId) ?? throw new InvalidOperationException($"Cannot find order by trans Id='{transId}'.");
				this.pendingOrders.Remove(order);
					
				// The order's state picks the failure event. An order still in state None failed
				// to register; any other order, such as an Active one being cancelled, failed to
				// cancel. isNew is true here but only matters when the message is null.
				this.RaiseOrder(order, msg, true, order.State == OrderStates.None);
			});
			this.terminal = new QuikTerminalController();
			this.terminal.AddErrorHandler(this.ProcessError);
			// Set through the setters, so the DDE server name also reaches the terminal
			// controller; the second constructor may override both.
			this.DdeServer = "OBVENO";
			this.DllFileName = "TRANS2QUIK.DLL";

			// Answers SearchSecurities: filters the cached securities with the filter carried in
			// the message and raises SearchSecuritiesResult with no error.
			this.RegisterBridge(this.systemScheme, new MessageHandler(this.systemScheme), m =>
			{
				var filter = m.Get<SecurityFilter>(SystemScheme.Data);
				var securities = this.securities.Values.Filter(filter);

				this.searchSecuritiesResult.SafeInvoke(filter, null, securities);
			});

			this.RegisterScheme<SecuritiesTableScheme>(this.ProcessSecurity);
			this.RegisterScheme<EquityPortfoliosTableScheme>(this.ProcessEquityPortfolio);
			this.RegisterScheme<DerivativePortfoliosTableScheme>(this.ProcessDerivativePortfolio);
			this.RegisterScheme<EquityPositionsTableScheme>(this.ProcessEquityPosition);
			// Same path as ProcessEquityPosition, except that the portfolio's DepoName is left
			// unchanged.
			this.RegisterScheme<DerivativePositionsTableScheme>(m =>
			{
				var securityId = m.Get<string>(DerivativePositionsTableScheme.Code);
				this.ProcessSecurityMessage(securityId, m, security =>
				{
					var isCreated = false;
					var positionKey = Tuple.Create(m.Get<string>(DerivativePositionsTableScheme.ClientCode), securityId);
					var positionInfo = this.positions.SafeGet(positionKey, key =>
					{
						isCreated = true;

						var position = new Position
						{
							Portfolio = this.portfolios.TryGetValue(positionKey.Item1),
							Security = security,
						};

						// The position is created on its first row with BeginValue as its starting
						// value and a true flag; the Portfolio may be null when that client code
						// has no portfolio row yet.
						return new PositionInfo(position, m.Get<int>(DerivativePositionsTableScheme.BeginValue), true);
					});

					// CurrentValue goes through Process, and an event is raised only when Process
					// returns true: a new-position event on the first row, a change event
					// afterwards.
					if (!positionInfo.Process(m.Get<int>(DerivativePositionsTableScheme.CurrentValue)))
					{
						return;
					}

					this.RaisePosition(positionInfo.Position, isCreated);
				});
			});

			// Each stop-order row is matched to an Order by transaction id; the Order is built as
			// StopLimit on first sight, then its exchange id, time, balance and state are
			// refreshed and reported.
			this.RegisterScheme<StopOrdersTableScheme>(m =>
			{
				var securityId = m.Get<string>(StopOrdersTableScheme.Code);
				this.ProcessSecurityMessage(securityId, m, security =>
				{
					var transId = m.Get<long>(StopOrdersTableScheme.TransactionId);
					var exchangeId = m.Get<long>(StopOrdersTableScheme.Id);
					var activeOrderId = m.Get<long>(StopOrdersTableScheme.OrderId);

					// Rows for orders not sent through this connector have transaction id 0 and
					// are keyed by their exchange id; for example, 0 with exchange id 555 is
					// stored under 555.
					if (transId == 0)
					{
						transId = exchangeId;
					}

					var isJustCreated = false;
					var order = this.ordersByTransId.SafeGet(transId, key =>
					{
						isJustCreated = true;

						var portfolioId = m.Get<string>(StopOrdersTableScheme.ClientCode);
						var portfolio = this.portfolios.TryGetValue(portfolioId);
						return new Order
						{
							ExtId = transId,
							Portfolio = portfolio,
							Security = security,
							Direction = OrderExtensions.GetOrderDirection(m, StopOrdersTableScheme.Direction),
							Type = OrderTypes.StopLimit,
							TriggerPrice = m.Get<decimal>(StopOrdersTableScheme.TriggerPrice),
							Price = m.Get<decimal>(StopOrdersTableScheme.Price),
							QuantityToFill = m.Get<int>(StopOrdersTableScheme.Volume),
							ExpiryDate = OrderExtensions.GetOptionalDateTime(m, StopOrdersTableScheme.ExpiryDate),
							Comment = OrderExtensions.GetSuffixAfterSlash(m, StopOrdersTableScheme.Comment)

						};
					});

					// A non-zero OrderId means the stop has produced an order. The Order kept
					// under this transaction id is retyped to Limit, and its exchange id, time,
					// balance and state are not updated from this row.
					if (activeOrderId != 0)
					{
						order.Type = OrderTypes.Limit;

						// задуманное поведение - по стоп-заявке не генерируем событие если она уже была в активном состоянии
						return;
					}

					order.Id = exchangeId.ToInvString();
					order.Time = OrderExtensions.ParseDateTime(m, StopOrdersTableScheme.Date, StopOrdersTableScheme.PlaceTime, null);
					order.Unfilled = m.Get<int>(StopOrdersTableScheme.Balance);
					order.State = OrderExtensions.GetOrderState(m, StopOrdersTableScheme.State);

					// The order counts as new if it was created just now or was still pending; the
					// short circuit skips Remove for a just-created order, which was never added
					// to pendingOrders.
					this.RaiseOrder(order, null, isJustCreated || this.pendingOrders.Remove(order), true);
				});
			});

			// Plain orders: matched and created like stop orders, but the type is read from the
			// row and the time includes microseconds.
			this.RegisterScheme<OrdersTableScheme>(m =>
			{
				var securityId = m.Get<string>(OrdersTableScheme.Code);
				this.ProcessSecurityMessage(securityId, m, security =>
				{
					var transId = m.Get<long>(OrdersTableScheme.TransactionId);

					if (transId == 0)
					{
						transId = m.Get<long>(OrdersTableScheme.Id);
					}
					
					var isJustCreated = false;
					var order = this.ordersByTransId.SafeGet(transId, key =>
					{
						isJustCreated = true;

						var portfolioId = m.Get<string>(OrdersTableScheme.ClientCode);
						var portfolio = this.portfolios.TryGetValue(portfolioId);
						return new Order
						{
							ExtId = transId,
							Portfolio = portfolio,
							Security = security,
							Direction = OrderExtensions.GetOrderDirection(m, OrdersTableScheme.Direction),
							Type = OrderExtensions.GetOrderType(m, OrdersTableScheme.Type),
							Price = m.Get<decimal>(OrdersTableScheme.Price),
							QuantityToFill = m.Get<int>(OrdersTableScheme.Volume),
							ExpiryDate = OrderExtensions.GetOptionalDateTime(m, OrdersTableScheme.ExpiryDate),
							Comment = OrderExtensions.GetSuffixAfterSlash(m, OrdersTableScheme.Comment)
						};

					});

					var exchangeId = m.Get<long>(OrdersTableScheme.Id);
					var id = exchangeId.ToInvString();
					// A change of exchange id also counts as new. An order from RegisterOrder has
					// an empty Id or "0", so its first row with, say, "12345" is reported through
					// NewOrders, and that report stores it in ordersById.
					isJustCreated = isJustCreated || order.Id != id;
					order.Id = id;
					order.Time = OrderExtensions.ParseDateTime(m, OrdersTableScheme.Date, OrdersTableScheme.PlaceTime, OrdersTableScheme.PlaceTimeMcs);
					order.Unfilled = m.Get<int>(OrdersTableScheme.Balance);
					order.State = OrderExtensions.GetOrderState(m, OrdersTableScheme.State);

					// Remove is written first so it runs on every row, taking the order out of
					// pendingOrders even when isJustCreated is already true.
					this.RaiseOrder(order, null, this.pendingOrders.Remove(order) || isJustCreated, true);
				});
			});

			this.RegisterScheme<MyTradesTableScheme>(this.ProcessMyTrade);
			this.RegisterScheme<TradesTableScheme>(this.ProcessTrade);
			// Depth rows go through a DepthMessageHandler; StartExport starts their export per
			// registered security, not as one whole table.
			this.RegisterDepthScheme<MarketDepthTableScheme>(this.ProcessMarketDepth);
		}

		public QuikConnector(string quikPath, string ddeServer = "OBVENO", string dllFileName = "TRANS2QUIK.DLL")
			:this()
		{
			// dllFileName is left to its setter, which rejects both null and empty.
			if (quikPath is null)
			{
				throw new ArgumentNullException(nameof(quikPath));
			}

			if (ddeServer is null)
			{
				throw new ArgumentNullException(nameof(ddeServer));
			}

			this.QuikPath = quikPath;
			this.DdeServer = ddeServer;
			this.DllFileName = dllFileName;
		}

		#region Public properties

		/// <summary>
		/// Path of the terminal file: Connect passes its directory to the DLL and fills it from
		/// FindQuikPath when it is blank.
		/// </summary>
		public string QuikPath
		{
			get => this.quikPath;

			set
			{
				// The connection check comes before the null check, so any set while connected
				// throws InvalidOperationException.
				this.CheckNotConnected();

				if (value is null)
				{
					throw new ArgumentNullException();
				}

				this.quikPath = value;
				this.terminal.SetQuikPath(value);
			}
		}

		/// <summary>
		/// Name under which RegisterDdeServer registers the DDE server; the terminal controller
		/// gets the same name, so both sides use it.
		/// </summary>
		public string DdeServer
		{
			get => this.ddeServerName;

			set
			{
				this.CheckNotConnected();

				if (value is null)
				{
					throw new ArgumentNullException();
				}

				this.ddeServerName = value;
				this.terminal.SetDdeServer(value);
			}
		}

		/// <summary>
		/// Loaded from the directory of QuikPath on Connect; null and empty both raise
		/// ArgumentNullException.
		/// </summary>
		public string DllFileName
		{
			get => this.dllFileName;

			set
			{
				this.CheckNotConnected();

				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException();
				}

				this.dllFileName = value;
			}
		}

		/// <summary>
		/// Название торгового счета
		/// </summary>
		public string DepoName
		{
			get => this.depoName;
			set => this.depoName = value;
		}

		/// <summary>
		/// Used only when the DLL is connected but the terminal itself is not, to log the terminal
		/// on.
		/// </summary>
		public string Login
		{
			get => this.login;

			set
			{
				this.CheckNotConnected();

				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException();
				}

				this.login = value;
			}
		}

		public string Password
		{
			get => this.password;

			set
			{
				this.CheckNotConnected();

				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException();
				}

				this.password = value;
			}
		}

		/// <summary>
		/// Checked on every set, even while connected; the constructor sets 20.
		/// </summary>
		public int StopPriceSafeSpread
		{
			get => this.stopPriceSafeSpread;

			set
			{
				if (value < 0
					|| value > 100)
				{
					throw new ArgumentException($"StopPriceSafeSpread must be within [0, 100]");
				}

				this.stopPriceSafeSpread = value;
			}
		}

		/// <summary>
		/// Read only by ModifyOrder's single-transaction path for derivatives orders.
		/// </summary>
		public int FortsMoveMode
		{
			get => this.fortsMoveMode;

			set
			{
				if (value < 0 || value > 2)
				{
					throw new ArgumentOutOfRangeException(nameof(value), "FortsMoveMode should be in range [0;2]");
				}

				this.fortsMoveMode = value;
			}
		}

		public bool IsSupportedServerOCO => false;

		public bool IsSupportedStopOrders => true;

		public bool IsSupportedTradingFunctions => true;

		public bool IsSupporedOrdersCountData => false;

		/// <summary>
		/// Becomes true only in the Connected state callback and false only in the Disconnected
		/// one; Disconnect does not change it directly.
		/// </summary>
		public bool IsConnected => this.isConnected;

		void setIsConnected(bool value) => this.isConnected = value;

		public bool IsSupportedRussianMarket => true;

		public bool IsSupportedAmericanFutures => false;

		public bool MarketDataStreamEnabled
		{
			get => this.marketDataStreamEnabled;
			set => this.marketDataStreamEnabled = value;
		}

		public IEnumerable<Security> Securities
		{
			get => this.securities.SyncGet(kvp => kvp.Value);
		}

		public IEnumerable<Portfolio> Portfolios
		{
			get => this.portfolios.SyncGet(kvp => kvp.Value);
		}

		/// <summary>
		/// Exposes the Position held by each PositionInfo.
		/// </summary>
		public IEnumerable<Position> Positions
		{
			get => this.positions.SyncGet(kvp => kvp.Value.Position);		
		}

		/// <summary>
		/// Includes sent orders before their first table row, since RegisterOrder stores them under
		/// their transaction id right away.
		/// </summary>
		public IEnumerable<Order> Orders
		{
			get => this.ordersByTransId.SyncGet(kvp => kvp.Value);
		}

		public IEnumerable<MyTrade> MyTrades
		{
			get => this.myTrades.SyncGet(kvp => kvp.Value);
		}
		#endregion

		#region Called by Stack

		/// <summary>
		/// Raised by ProcessMessage for every row of every bridge, before that row's handler;
		/// parked rows that are replayed later don't raise it again.
		/// </summary>
		public event Action<Message> NewMessage
		{
			add
			{
				var initial = this.newMessage;
				var instance = initial;

				// Lock-free subscribe: combine with the delegate just read, and store the result
				// only if the field still holds that delegate; if another thread changed it first,
				// CompareExchange returns the newer value and the loop retries with it.
				do
				{
					initial = instance;
					var result = (Action<Message>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.newMessage, result, initial);
					
				}while(instance != initial);
			}

			remove
			{
				var initial = this.newMessage;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<Message>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.newMessage, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised for terminal and DDE errors, Connect failures, failed Connected-state handling,
		/// DLL state errors, and a missing login or password.
		/// </summary>
		public event Action<Exception> Error
		{
			add
			{
				var initial = this.error;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<Exception>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.error, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.error;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<Exception>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.error, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised in the Connected state callback after the DDE server is registered and exports
		/// are started, followed at once by OnLine.
		/// </summary>
		public event Action Connected
		{
			add
			{
				var initial = this.connected;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.connected, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.connected;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.connected, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised right after Connected at the same point; this connector never raises one without
		/// the other.
		/// </summary>
		public event Action OnLine
		{
			add
			{
				var initial = this.onLine;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.onLine, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.onLine;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.onLine, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised only when the Disconnected state arrives while IsConnected is true, so a repeated
		/// disconnect notice raises it once.
		/// </summary>
		public event Action Disconnected
		{
			add
			{
				var initial = this.disconnected;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.disconnected, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.disconnected;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.disconnected, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised once per own-trade row whose order is known; a repeated trade id raises it again
		/// with the stored MyTrade.
		/// </summary>
		public event Action<IEnumerable<MyTrade>> NewMyTrades
		{
			add
			{
				var initial = this.newMyTrades;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<MyTrade>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.newMyTrades, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.newMyTrades;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<MyTrade>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.newMyTrades, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised by RaiseOrder for an order's first report without an error message; that report
		/// also records the exchange id and replays parked own trades.
		/// </summary>
		public event Action<IEnumerable<Order>> NewOrders
		{
			add
			{
				var initial = this.newOrders;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Order>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.newOrders, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.newOrders;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Order>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.newOrders, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised for the first row of a (client code, security code) pair whose Process returns
		/// true.
		/// </summary>
		public event Action<IEnumerable<Position>> NewPositions
		{
			add
			{
				var initial = this.newPositions;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Position>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.newPositions, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.newPositions;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Position>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.newPositions, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised for the first row of a client code from either portfolio table.
		/// </summary>
		public event Action<IEnumerable<Portfolio>> NewPortfolios
		{
			add
			{
				var initial = this.newPortfolios;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Portfolio>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.newPortfolios, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.newPortfolios;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Portfolio>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.newPortfolios, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised once per security code, on its first securities row.
		/// </summary>
		public event Action<IEnumerable<Security>> NewSecurities
		{
			add
			{
				var initial = this.newSecurities;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Security>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.newSecurities, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.newSecurities;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Security>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.newSecurities, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised for order rows that are neither just created, pending, nor carrying a new
		/// exchange id.
		/// </summary>
		public event Action<Order> OrderChanged
		{
			add
			{
				var initial = this.orderChanged;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<Order>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.orderChanged, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.orderChanged;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<Order>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.orderChanged, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised for exceptions in RegisterOrder and ModifyOrder, and for DLL error replies about
		/// orders still in state None.
		/// </summary>
		public event Action<string, Order> OrdersRegisterFailed
		{
			add
			{
				var initial = this.ordersRegisterFailed;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<string, Order>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.ordersRegisterFailed, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.ordersRegisterFailed;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<string, Order>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.ordersRegisterFailed, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised for exceptions in CancelOrder and for DLL error replies about orders in any state
		/// other than None.
		/// </summary>
		public event Action<string, Order> OrdersCancelFailed 
		{
			add
			{
				var initial = this.ordersCancelFailed;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<string, Order>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.ordersCancelFailed, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.ordersCancelFailed;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<string, Order>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.ordersCancelFailed, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised for every later row of a known client code.
		/// </summary>
		public event Action<IEnumerable<Portfolio>> PortfoliosChanged
		{
			add
			{
				var initial = this.portfoliosChanged;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Portfolio>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.portfoliosChanged, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.portfoliosChanged;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Portfolio>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.portfoliosChanged, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised by later position rows, by PnL recalculation after securities rows, and by own
		/// trades that change a position.
		/// </summary>
		public event Action<IEnumerable<Position>> PositionsChanged
		{
			add
			{
				var initial = this.positionsChanged;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Position>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.positionsChanged, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.positionsChanged;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Position>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.positionsChanged, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised by ProcessSecurity for registered securities, one event for the bid side and one
		/// for the ask side.
		/// </summary>
		public event Action<MarketDepth> BestBidAskUpdates
		{
			add
			{
				var initial = this.bestBidAskUpdates;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<MarketDepth>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.bestBidAskUpdates, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.bestBidAskUpdates;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<MarketDepth>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.bestBidAskUpdates, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised once per depth row with the list of changed levels, even when that list is empty.
		/// </summary>
		public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate
		{
			add
			{
				var initial = this.marketDepthsUpdate;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<MarketDepth>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.marketDepthsUpdate, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.marketDepthsUpdate;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<MarketDepth>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.marketDepthsUpdate, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised once per public trade row with a one-element array.
		/// </summary>
		public event Action<IEnumerable<Trade>> NewTrades
		{
			add
			{
				var initial = this.newTrades;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Trade>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.newTrades, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.newTrades;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<IEnumerable<Trade>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.newTrades, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised with an exception and an empty list when no DDE server is registered; otherwise
		/// the system-scheme handler raises it with the filtered securities.
		/// </summary>
		public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult
		{
			add
			{
				var initial = this.searchSecuritiesResult;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<SecurityFilter, Exception, IEnumerable<Security>>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.searchSecuritiesResult, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.searchSecuritiesResult;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<SecurityFilter, Exception, IEnumerable<Security>>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.searchSecuritiesResult, result, initial);

				} while (instance != initial);
			}
		}

		/// <summary>
		/// Raised only when RegisterSecurity fails; a successful registration raises nothing.
		/// </summary>
		public event Action<Security, Exception> RegisterSecurityResult 
		{
			add
			{
				var initial = this.registerSecurityResult;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<Security, Exception>)Delegate.Combine(initial, value);
					instance = Interlocked.CompareExchange(ref this.registerSecurityResult, result, initial);

				} while (instance != initial);
			}

			remove
			{
				var initial = this.registerSecurityResult;
				var instance = initial;

				do
				{
					initial = instance;
					var result = (Action<Security, Exception>)Delegate.Remove(initial, value);
					instance = Interlocked.CompareExchange(ref this.registerSecurityResult, result, initial);

				} while (instance != initial);
			}
		}

		#endregion

		/// <summary>
		/// Depth tables use a DepthMessageHandler rather than a row handler; this difference
		/// decides which bridges StartExport exports as whole tables.
		/// </summary>
		void RegisterDepthScheme<T>(Action<Message> r) where T : MarketDepthTableScheme, new()
		{
			var scheme = new T();
			this.RegisterBridge(scheme, new DepthMessageHandler(scheme), r);
		}

		/// <summary>
		/// Регистрирует мостик для входящего по Dde потока данных.
		/// </summary>
		void RegisterScheme<T>(Action<Message> r) where T : Scheme, new()
		{
			var scheme = new T();
			this.RegisterBridge(scheme, new QuikRowHandler(scheme), r);
		}

		/// <summary>
		/// Ties a table's scheme to its bridge and handler: StartExport later routes DDE data for
		/// the scheme's table name to this bridge.
		/// </summary>
		void RegisterBridge(Scheme scheme, IMessageBridge bridge, Action<Message> r)
		{
			// ProcessMessage is subscribed before the handler, so NewMessage listeners get each
			// row as it arrives; replays from the pending lists call only the handler.
			bridge.SubscribeMessages += this.ProcessMessage;
			bridge.SubscribeMessages += r;
			// Keyed by scheme so ProcessSecurity can find the handler for a parked row from that
			// row's Scheme.
			this.messageHandlers[scheme] = r;
			this.bridges.Add(bridge);
		}

		/// <summary>
		/// Creates a security on its first row and refreshes its prices on every row; on first
		/// sight it also replays rows that were waiting for it. For registered securities it then
		/// sends best bid/ask, and it recalculates PnL for positions in the security.
		/// </summary>
		void ProcessSecurity(Message m)
		{
			var securityId = m.Get<string>(SecuritiesTableScheme.Code);

			bool isJustCreated = false;
			var security = this.securities.SafeGet(securityId, key => 
			{
				isJustCreated = true;

				var newSecurity = new Security
				{
					Code = key,
					Exchange = m.Get<string>(SecuritiesTableScheme.Class),
					Instrument = m.Get<string>(SecuritiesTableScheme.Name),
					Type = OrderExtensions.GetSecType(m, SecuritiesTableScheme.Class),
					TickSize = m.Get<decimal>(SecuritiesTableScheme.TickSize),
				};

				// Built once, from the short name and class name through a resource format string,
				// and kept for RegisterSecurity and the depth exports.
				var code = string.Format(ResourceStrings.Get(427171271), m.Get<string>(SecuritiesTableScheme.ShortName), m.Get<string>(SecuritiesTableScheme.ClassName));
				this.securityCodes.Add(newSecurity, code);

				return newSecurity;
			});

			// When the row has a tick cost it is read, with 1 as Get's fallback; otherwise the
			// tick cost equals the tick size, so a tick size of 0.01 gives a tick cost of 0.01.
			security.TickCost = m.HasValue(SecuritiesTableScheme.TickCost) ? m.Get<decimal>(SecuritiesTableScheme.TickCost, 1) : security.TickSize;
			security.MinPrice = m.Get<decimal>(SecuritiesTableScheme.MinPrice, 0);
			security.MaxPrice = m.Get<decimal>(SecuritiesTableScheme.MaxPrice, 0);
			security.BestBidPrice = m.Get<decimal>(SecuritiesTableScheme.BestBid, 0);
			security.BestAskPrice = m.Get<decimal>(SecuritiesTableScheme.BestAsk, 0);
			
			if (isJustCreated)
			{
				this.newSecurities.SafeInvoke(new[] { security });

				// Rows parked by ProcessSecurityMessage for this code are replayed through their
				// scheme's handler. With nothing parked the method returns here, so a new
				// security's first row skips the best bid/ask and PnL steps below.
				var unprocessedMessages = this.pendingMessages.TryGetAndRemove(securityId);
				if (unprocessedMessages is null)
				{
					return;
				}

				foreach (var unprocessedMessage in unprocessedMessages)
				{
					// Each replayed handler now finds the security and runs as if the row had just
					// arrived.
					var processMessage = this.messageHandlers[unprocessedMessage.Scheme];
					processMessage(unprocessedMessage);
				}
			}

			if (this.subscribedSecurities.Contains(security))
			{
				// Volumes are turned into lots by integer division: a best bid volume of 55 with
				// lot size 10 gives 5 lots.
				var lotsize = m.Get<int>(SecuritiesTableScheme.LotSize, 1);
				this.RaiseBestBidAsk(security, MarketDataType.Bid, security.BestBidPrice, m.Get<int>(SecuritiesTableScheme.BestBidVolume, 0) / lotsize);
				this.RaiseBestBidAsk(security, MarketDataType.Ask, security.BestAskPrice, m.Get<int>(SecuritiesTableScheme.BestAskVolume, 0) / lotsize);
			}

			// PnL по открытым позициям пересчитываем, в обновлениях котировок
			var openPositions = this.positions.Values
				.Where(pi => pi.Position.Security == security);

			// The security row gives no quantity, so Process() runs with no arguments; only
			// positions for which it returns true are reported as changed.
			foreach (var positionInfo in openPositions.Where(pi => pi.Process()))
			{
				this.RaisePosition(positionInfo.Position, false);
			}
		}

		/// <summary>
		/// Equity portfolios: open PnL is summed from the cached positions, and closed PnL is what
		/// remains of the row's total PnL.
		/// </summary>
		void ProcessEquityPortfolio(Message m)
		{
			var portfolioCode = m.Get<string>(EquityPortfoliosTableScheme.ClientCode);

			var isCreated = false;
			var portfolio = this.portfolios.SafeGet(portfolioCode, key => 
			{
				isCreated = true;

				return new Portfolio
				{
					AccountID = key,
					Currency = Currencies.Undefined,
				};
			});

			var openPositions = this.positions.Values
				.Where(pi => pi.Position.Portfolio == portfolio);

			// Only positions already cached for this portfolio count; with a row PnL of 1500 and
			// open PnL of 400, ClosedPnL becomes 1100.
			portfolio.OpenPnL = openPositions.Sum(pi => pi.Position.UnrealizedPnL);
			portfolio.ClosedPnL = m.Get<decimal>(EquityPortfoliosTableScheme.PnL) - portfolio.OpenPnL;
			portfolio.Balance = m.Get<decimal>(EquityPortfoliosTableScheme.CurrentValue);

			this.RaisePortfolio(portfolio, isCreated);
		}

		/// <summary>
		/// Derivative portfolios take open PnL from Margin and closed PnL from MarginFixed instead
		/// of computing them.
		/// </summary>
		void ProcessDerivativePortfolio(Message m)
		{
			var portfolioCode = m.Get<string>(DerivativePortfoliosTableScheme.ClientCode);

			var isCreated = false;
			var portfolio = this.portfolios.SafeGet(portfolioCode, key => 
			{
				isCreated = true;

				return new Portfolio
				{
					AccountID = key,
					Currency = Currencies.Undefined,
				};
			});

			portfolio.OpenPnL = m.Get<decimal>(DerivativePortfoliosTableScheme.Margin);
			portfolio.ClosedPnL = m.Get<decimal>(DerivativePortfoliosTableScheme.MarginFixed);
			portfolio.Balance = m.Get<decimal>(DerivativePortfoliosTableScheme.CurrentValue);

			this.RaisePortfolio(portfolio, isCreated);
		}
		
		/// <summary>
		/// Rows for unknown securities are parked by ProcessSecurityMessage; otherwise the position
		/// is created or updated and reported.
		/// </summary>
		void ProcessEquityPosition(Message m)
		{
			var securityId = m.Get<string>(EquityPositionsTableScheme.Code);
			this.ProcessSecurityMessage(securityId, m, security => 
			{
				var isCreated = false;
				var positionKey = Tuple.Create(m.Get<string>(EquityPositionsTableScheme.ClientCode), securityId);
				var positionInfo = this.positions.SafeGet(positionKey, key => 
				{
					isCreated = true;

					var portfolio = this.portfolios.TryGetValue(positionKey.Item1);
					if (portfolio != null)
					{
						// The depo name is copied only when the position is created and the
						// portfolio already exists.
						portfolio.DepoName = m.Get<string>(EquityPositionsTableScheme.DepoName);
					}
					
					var position = new Position
					{
						Portfolio = portfolio,
						Security = security,
					};
					
					return new PositionInfo(position, m.Get<int>(EquityPositionsTableScheme.BeginValue), true);
				});
				
				if (!positionInfo.Process(m.Get<int>(EquityPositionsTableScheme.CurrentValue)))
				{
					return;
				}
				
				this.RaisePosition(positionInfo.Position, isCreated);
			});
		}

		void ProcessTrade(Message m)
		{
			// Unlike position and order rows, trade rows for unknown or unregistered securities
			// are dropped, not parked.
			if (!this.MarketDataStreamEnabled)
			{
				return;
			}

			var securityId = m.Get<string>(TradesTableScheme.Code);
			var security = this.securities.TryGetValue(securityId);
			if (security is null
				|| !this.subscribedSecurities.Contains(security))
			{
				return;
			}

			var trade = new Trade
			{
				Security = security,
				Id = m.Get<long>(TradesTableScheme.Id),
				Time = OrderExtensions.ParseDateTime(m, TradesTableScheme.Date, TradesTableScheme.Time, TradesTableScheme.TimeMcs),
				OrderDirection = OrderExtensions.GetTradeDirection(m, TradesTableScheme.Direction),
				Price = m.Get<decimal>(TradesTableScheme.Price),
				Volume = m.Get<int>(TradesTableScheme.Volume)
			};

			this.newTrades.SafeInvoke(new[] { trade });
		}

		/// <summary>
		/// Matches an own trade to its order. If the order is not known yet, the row is parked
		/// under that id and replayed by RaiseOrder when the order is first reported.
		/// </summary>
		void ProcessMyTrade(Message m)
		{
			var orderTransId = m.Get<long>(MyTradesTableScheme.OrderId);
			// The value read from OrderId is looked up in ordersById, which RaiseOrder keys by
			// exchange id.
			var order = this.ordersById.TryGetValue(orderTransId);
			if (order != null)
			{
				var tradeId = m.Get<long>(MyTradesTableScheme.Id);
				// A repeated trade id returns the stored MyTrade; the event and the position
				// update below still run for it.
				var myTrade = this.myTrades.SafeGet(tradeId, key => new MyTrade
				{
					Order = order,
					Security = order.Security,
					Portfolio = order.Portfolio,
					OrderDirection = order.Direction,
					Id = tradeId.ToInvString(),
					ExchangeID = m.Get<string>(MyTradesTableScheme.Class),
					Time = OrderExtensions.ParseDateTime(m, MyTradesTableScheme.Date, MyTradesTableScheme.Time, MyTradesTableScheme.TimeMcs),
					Price = m.Get<decimal>(MyTradesTableScheme.Price),
					Volume = m.Get<int>(MyTradesTableScheme.Volume)
				});
				this.newMyTrades.SafeInvoke(new[] { myTrade });
				// просчет ПнЛ за день
				var positionKey = Tuple.Create(order.Portfolio.AccountID, order.Security.Code);
				var positionInfo = this.positions.TryGetValue(positionKey);
				// Only a position already cached under the order's (account, security code) pair
				// is updated, and it is reported only when Process returns true.
				if (positionInfo != null
					&& positionInfo.Process(myTrade))
				{
					this.RaisePosition(positionInfo.Position, false);
				}
			}
			else

			{
				// не нашли заявку, пробуем поискать позже, когда придет сообщение по заявке
				this.pendingMyTrades.SafeGet(orderTransId, key => new List<Message>()).Add(m);
			}
		}

		/// <summary>
		/// Runs the callback when the security is cached; otherwise the row is parked under its
		/// code, and ProcessSecurity replays it when the security's first row arrives.
		/// </summary>
		void ProcessSecurityMessage(string securityId, Message m, Action<Security> r)
		{
			LoggerHelper.LogDebug(this, "ProcessSecurityResult({0})({1})", securityId, m);
			var security = this.securities.TryGetValue(securityId);
			if (security != null) 
			{	
				r(security);
			}
			else
			{
				this.pendingMessages.SafeGet(securityId, key => new List<Message>())
						.Add(m);
			}
		}

		/// <summary>
		/// Compares each depth row with the last known book of its security and raises only the
		/// differences, then stores the row as the new known book.
		/// </summary>
		void ProcessMarketDepth(Message m)
		{
			if (!this.MarketDataStreamEnabled)
			{
				return;
			}

			var securityId = m.Get<string>(SchemaFields.SymbolField);
			var security = this.securities.TryGetValue(securityId);
			if (security is null)
			{
				return;
			}

			var creationTime = DateTime.Now;
			var newDepths = new List<MarketDepth>();
			// The first row for a security compares against an empty book, so every level is
			// reported as added.
			var knownDepth = this.marketDepths.SafeGet(security, key => new SortedDictionary<decimal, Tuple<bool, decimal>>());
			var updatedDepth = m.Get<SortedDictionary<decimal, Tuple<bool, decimal>>>(SchemaFields.QuotesField);
			// Materialised with ToArray because the loop removes entries from knownDepth, which
			// would break a lazy enumeration over it.
			var missingPrices = knownDepth.Where(kvp => !updatedDepth.ContainsKey(kvp.Key)).ToArray();
			foreach (var price in missingPrices)
			{
				newDepths.Add(OrderExtensions.ToMarketDepth(price, creationTime, security, true));
				knownDepth.Remove(price.Key);
			}

			foreach (var kvp in updatedDepth)
			{
				var knownPriceInfo = knownDepth.TryGetValue(kvp.Key);
				if (knownPriceInfo != null)
				{
					// When the flag at a price flips, the old level is sent with true and the new
					// one with false. From known {100:(true,5), 101:(false,3)} and update
					// {101:(false,4), 102:(false,2)}, the result is three entries: 100 removed,
					// 101 changed, 102 added.
					if (knownPriceInfo.Item1 != kvp.Value.Item1)
					{
						newDepths.Add(OrderExtensions.CreateMarketDepth(knownPriceInfo, kvp.Key, creationTime, security, true));
						newDepths.Add(OrderExtensions.ToMarketDepth(kvp, creationTime, security, false));
					}
					else if (knownPriceInfo.Item2 != kvp.Value.Item2)
					{
						newDepths.Add(OrderExtensions.ToMarketDepth(kvp, creationTime, security, false));
					}
				}
				else
				{
					newDepths.Add(OrderExtensions.ToMarketDepth(kvp, creationTime, security, false));
				}
				// Stored even when unchanged, so the next row is compared with this one.
				knownDepth[kvp.Key] = kvp.Value;
			}
			this.marketDepthsUpdate.SafeInvoke(newDepths);
		}

		void ProcessMessage(Message m)
		{
			this.newMessage.SafeInvoke(m);
		}

		void ProcessError(Exception e)
		{
			this.error.SafeInvoke(e);
		}

		/// <summary>
		/// The first row of a portfolio raises NewPortfolios and later rows raise
		/// PortfoliosChanged, always with a one-element array.
		/// </summary>
		void RaisePortfolio(Portfolio portfolio, bool isCreated)
		{
			if (isCreated)
			{
				LoggerHelper.LogInfo(this, "Порфель создан {0}", portfolio);
				this.newPortfolios.SafeInvoke(new[] { portfolio });
			}
			else
			{
				LoggerHelper.LogDebug(this, "Новые данные по порфелю от сервера {0}", portfolio);
				this.portfoliosChanged.SafeInvoke(new[] { portfolio });
			}
		}

		/// <summary>
		/// Same split for positions: NewPositions on creation, PositionsChanged otherwise.
		/// </summary>
		void RaisePosition(Position position, bool isCreated)
		{
			if (isCreated)
			{
				LoggerHelper.LogInfo(this, "Позиция создана {0}", position);
				this.newPositions.SafeInvoke(new[] { position });
			}
			else
			{                                                     
				LoggerHelper.LogDebug(this, "Новые данные по позиции от сервера {0}", position);
				this.positionsChanged.SafeInvoke(new[] { position });
			}
		}

		/// <summary>
		/// With a message, reports a failure: register-failed when isRegistering is true,
		/// cancel-failed otherwise. Without a message, reports a change, or, when isNew, a new
		/// order, whose exchange id then unlocks its parked own trades.
		/// </summary>
		void RaiseOrder(Order order, string message, bool isNew, bool isRegistering)
		{
			if (message != null)
			{
				if (isRegistering)
				{
					LoggerHelper.LogInfo(this, "Применены данные по заявке с ошибкой {0} - {1}", order, message);
					this.ordersRegisterFailed.SafeInvoke(message, order);
				}
				else
				{
					LoggerHelper.LogInfo(this, "Применены данные по заявке с ошибкой {0} - {1}", order, message);
					this.ordersCancelFailed.SafeInvoke(message, order);
				}
			}
			else
			{
				if (!isNew)
				{
					LoggerHelper.LogInfo(this, "Новые данные по заявке {0}", order);
					this.orderChanged.SafeInvoke(order);
				}
				else
				{
					LoggerHelper.LogInfo(this, "Создана заявка {0}", order);
					this.newOrders.SafeInvoke(new[] { order });

					// SafeGet keeps the first order stored under an exchange id; the id string is
					// parsed back to the long that own-trade rows use.
					var orderId = order.Id.ToLong();
					this.ordersById.SafeGet(orderId, key => order);
					
					var unprocessedMessages = this.pendingMyTrades.TryGetAndRemove(orderId);
					if (unprocessedMessages is null)
					{
						return;
					}

					LoggerHelper.LogInfo(this, "Для заявки обработано {0} сообщений {1} {2}", unprocessedMessages.Count, order.Id, order.ExtId);
					// Each parked row goes back through ProcessMyTrade, which now finds the order
					// in ordersById.
					unprocessedMessages.ForEach(this.ProcessMyTrade);
				}
			}
		}

		/// <summary>
		/// Builds a single-level MarketDepth per side; the caller has already converted volume to
		/// lots.
		/// </summary>
		void RaiseBestBidAsk(Security security, MarketDataType type, decimal price, int volume)
		{
			this.bestBidAskUpdates.SafeInvoke(new MarketDepth()
			{
				Security = security,
				Type = type,
				Price = price,
				Volume = volume,
			});
		}
		#region Called by user

		/// <summary>
		/// Resets the caches, starts the terminal and connects the DLL; the rest of the setup runs
		/// later in OnConnectionStateChanged. Failures are logged and raised through Error, never
		/// thrown.
		/// </summary>
		public void Connect()
		{
			LoggerHelper.LogInfo(this, $"Соединяемся с кванитком");

			this.ResetState();
			try
			{
				// A blank path is replaced by the one FindQuikPath finds; the setter runs its
				// connection check first.
				if (string.IsNullOrWhiteSpace(this.QuikPath))
				{
					this.QuikPath = QuikTerminalController.FindQuikPath();
				}

				this.terminal.Start();

				// The DLL is looked up in the terminal's directory, so a QuikPath of "a/b/app.exe"
				// gives "a/b".
				this.quikDll.Connect(Path.GetDirectoryName(this.QuikPath), this.DllFileName);
			}
			catch(Exception e)
			{
				LoggerHelper.LogError(this, "Setup()", e);
				this.error.SafeInvoke(e);
			}
		}

		/// <summary>
		/// Stops exports, unregisters the DDE server, stops the terminal and disconnects the DLL;
		/// IsConnected is cleared only when the Disconnected state callback arrives.
		/// </summary>
		public void Disconnect()
		{
			LoggerHelper.LogInfo(this, $"Отсоединяемся от квантика");

			this.StopExport();
			this.UnregisterDdeServer();
			this.terminal.Stop();

			this.quikDll.Disconnect();
		}

		/// <summary>
		/// Results come back through SearchSecuritiesResult, never as a return value.
		/// </summary>
		public void SearchSecurities(SecurityFilter filter)
		{
			if (this.ddeServer is null
				|| !this.ddeServer.IsRegistered)
			{
				var exception = new InvalidOperationException("Dde server was not registered, call Connect() method to register");
				LoggerHelper.LogError(this, nameof(this.SearchSecurities), exception);
				this.searchSecuritiesResult.SafeInvoke(filter, exception, Enumerable.Empty<Security>());
				return;
			}
			
			// The filter travels under SystemScheme.Data, the field the system-scheme handler from
			// the constructor reads.
			var message = new Message(this.systemScheme);
			message.Add(SystemScheme.Data, filter);
			this.ddeServer.PublishMessage(message);
		}

		/// <summary>
		/// Registration means three steps: adding the security to subscribedSecurities, which
		/// enables its trade and best bid/ask events, passing its code to the terminal, and
		/// starting its depth export.
		/// </summary>
		public void RegisterSecurity(Security security)
		{
			try
			{
				// Only securities that came from the securities table have a code, so any other
				// one fails here with ArgumentException.
				var code = this.securityCodes.TryGetValue(security) ?? throw new ArgumentException($"Security {security} was not received from connector.");

				this.subscribedSecurities.Add(security);
				this.terminal.AddSecurity(code, this.securities.Count);
				this.terminal.StartTableExport(DepthTableName, security.Code, code);
			}
			catch (Exception error)
			{
				// Failures, including terminal errors, go only to RegisterSecurityResult.
				this.registerSecurityResult?.SafeInvoke(security, error);
			}
		}

		/// <summary>
		/// Called by the DLL wrapper on state changes. Connected with no error completes the
		/// connection; Disconnected tears down the DDE server and, if the connector was connected,
		/// raises Disconnected.
		/// </summary>
		void OnConnectionStateChanged(Trans2QuikState state, Exception e)
		{
			LoggerHelper.LogInfo(this, "LuaConnectionStateChanged state:{0} err:{1}", state, e != null ? e.Message : string.Empty);

			switch (state)
			{
				case Trans2QuikState.Connected:
					if (e is null)
					{
						try
						{
							// The DDE server must exist before StartExport, which fills its
							// subscription table.
							this.RegisterDdeServer();
							if (!this.quikDll.IsQuikConnected())
							{
								// Blank credentials raise Error, but the code still goes on to set
								// IsConnected, start exports and raise Connected.
								if (string.IsNullOrWhiteSpace(this.Login) || string.IsNullOrWhiteSpace(this.Password))
								{
									LoggerHelper.LogWarn(this, "LuaConnectionStateChanged] Логин или пароль для запуска терминала нулевые");
									this.error.SafeInvoke(new Exception($"Запуск терминала Quik возможен только под этим пользователем или необходимо указать Логин и Пароль для запуска в окне настроек."));
								}
								else
								{
									this.terminal.LogOn(this.Login, this.Password);
								}
							}
							this.setIsConnected(true);
							this.StartExport();
							LoggerHelper.LogInfo(this, "Соединились с Quik");
							this.connected.SafeInvoke();
							this.onLine.SafeInvoke();
						}
						catch (Exception ex)
						{
							LoggerHelper.LogError(this, "Quik_OnConnect() handling error", ex);
							this.error.SafeInvoke(ex);
						}
					}
					else
					{
						// A Connected state that carries an error only raises Error; IsConnected
						// stays unchanged.
						this.error.SafeInvoke(e);
					}
					break;
				case Trans2QuikState.Disconnected:
					if (e != null)
					{
						this.error.SafeInvoke(e);
					}
					// Runs whether or not the connector was connected; UnregisterDdeServer ignores
					// a null server.
					this.UnregisterDdeServer();

					if (!this.IsConnected)
					{
						return;
					}

					LoggerHelper.LogInfo(this, "Quik отсоединился");
					this.setIsConnected(false);
					this.disconnected.SafeInvoke();
					break;
				default:
					throw new ArgumentOutOfRangeException("Unknown quik connection state.");
			}
		}

		/// <summary>
		/// The error handler is attached before Register, so registration errors reach
		/// ProcessError.
		/// </summary>
		void RegisterDdeServer()
		{
			this.ddeServer = new QuikDdeServer(this.DdeServer);
			this.ddeServer.AddErrorHandler(this.ProcessError);

			this.ddeServer.Register();
		}

		/// <summary>
		/// Leaves ddeServer null, which is what SearchSecurities checks.
		/// </summary>
		void UnregisterDdeServer()
		{
			if (this.ddeServer is null)
			{
				return;
			}

			this.ddeServer.Unregister();
			this.ddeServer = null;
		}

		/// <summary>
		/// Routes each bridge's table name to its bridge in the DDE subscription table, then starts
		/// the exports: whole tables for row handlers, and one depth export per registered
		/// security.
		/// </summary>
		void StartExport()
		{
			LoggerHelper.LogInfo(this, "Кладем в QUIK потоковые таблицы и пытаемся собственно запустить коннектор под QUIK");
			
			foreach(var bridge in this.bridges.ToArray())
			{
				var table = this.ddeServer.GetSubscriptions();
				table[bridge.Scheme.TableName] = bridge;

				// Only QuikRowHandler bridges are exported as whole tables; the depth bridge and
				// the system-scheme bridge are only routed.
				if (bridge is QuikRowHandler)
				{
					this.terminal.StartTableExport(bridge.Scheme.TableName, null, null);
				}
			}

			foreach (var security in this.subscribedSecurities)
			{
				this.terminal.StartTableExport(DepthTableName, security.Code, this.securityCodes.TryGetValue(security));
			}
		}

		/// <summary>
		/// Undoes StartExport's exports, depth exports first; it does nothing when the terminal is
		/// not started.
		/// </summary>
		void StopExport()
		{
			if (!this.terminal.IsStarted())
			{
				return;
			}

			LoggerHelper.LogInfo(this, "Убираем из QUIK потоковые таблицы и пытаемся собственно запустить коннектор под QUIK");

			foreach (var security in this.subscribedSecurities)
			{
				this.terminal.StopTableExport(DepthTableName, this.securityCodes.TryGetValue(security));
			}

			foreach (var tableBridge in this.bridges.OfType<QuikRowHandler>().ToArray())
			{
				this.terminal.StopTableExport(tableBridge.Scheme.TableName, null);
			}
		}

		/// <summary>
		/// Guards the connection settings; it relies on IsConnected, which only the state callbacks
		/// change.
		/// </summary>
		void CheckNotConnected()
		{
			if (this.IsConnected)
			{
				throw new InvalidOperationException("Configuration changes can't be applied at runtime. Please disconnect.");
			}
		}

		/// <summary>
		/// Called by Connect before each new connection, so caches from an earlier session are not
		/// mixed into the new one.
		/// </summary>
		void ResetState()
		{
			LoggerHelper.LogDebug(this, "ResetState()");
			this.securities.Clear();
			this.portfolios.Clear();
			this.positions.Clear();
			this.subscribedSecurities.Clear();
			this.marketDepths.Clear();
			this.ordersByTransId.Clear();
			this.ordersById.Clear();
			this.myTrades.Clear();
			this.pendingMyTrades.Clear();
			this.pendingMessages.Clear();
		}

		/// <summary>
		/// A null order throws; every other failure goes to OrdersCancelFailed. A DLL error reply
		/// to the cancel also ends there, because the order is Active, not None.
		/// </summary>
		public void CancelOrder(Order order)
		{
			if (order is null)
			{
				throw new ArgumentNullException(nameof(order));
			}
			
			try
			{
				LoggerHelper.LogInfo(this, "CancelOrder({0})", order);
				this.ValidateOrder(order);

				// Without an exchange id from an orders-table row there is nothing to cancel; an
				// Id of "0" counts as missing.
				if (string.IsNullOrEmpty(order.Id)
					|| order.Id == "0")
				{
					throw new InvalidOperationException($"An exchange id for order '{order.ExtId}' was not received yet. Please try again later.");
				}

				if (order.State != OrderStates.Active)
				{
					throw new InvalidOperationException($"state of order '{order.ExtId}' is '{order.State}', cancel command isn't expected to be applied.");
				}

				this.quikDll.QueryWithArgument(OrderExtensions.BuildCancelOrderString(order));
			}
			catch (Exception e)
			{
				// isRegistering is false, so the failure goes to OrdersCancelFailed.
				this.RaiseOrder(order, e.Message, false, false);
			}
		}

		/// <summary>
		/// A null order throws; other failures go to OrdersRegisterFailed. A success is reported
		/// when the first orders-table row for the transaction id removes the order from
		/// pendingOrders.
		/// </summary>
		public void RegisterOrder(Order order)
		{
			if (order is null)
			{
				throw new ArgumentNullException(nameof(order));
			}

			// An order with QuantityToFill 0 and Unfilled 10 is sent for 10.
			if (order.QuantityToFill == 0)
			{
				order.QuantityToFill = order.Unfilled;
			}

			try
			{
				LoggerHelper.LogInfo(this, "RegisterOrder({0})", order);
				this.ValidateOrder(order);
				// Rejects orders that already have a transaction id or a non-zero exchange id, so
				// one Order object can be sent only once.
				ValidateNewOrder(order);
				OrderExtensions.AssignExtId(order);
				
				// Stored before the query is sent, so a reply or table row that arrives at once
				// can find the order by its transaction id.
				this.pendingOrders.Add(order);
				this.ordersByTransId.SafeGet(order.ExtId, key => order);

				this.quikDll.QueryWithArgument(OrderExtensions.BuildOrderMessage(order, this.DepoName, this.StopPriceSafeSpread));
			}
			catch (Exception e)
			{
				this.RaiseOrder(order, e.Message, false, true);
			}
		}

		public void RegisterOrders(IEnumerable<Order> orders)
		{
			foreach (var order in orders)
			{
				this.RegisterOrder(order);
			}
		}

		/// <summary>
		/// Modifies an Active, non-guarantee-stop order. Plain derivatives orders are moved in one
		/// transaction; every other order is cancelled and then registered again as neworder.
		/// </summary>
		public void ModifyOrder(Order order, Order neworder)
		{
			if (order is null)
			{
				throw new ArgumentNullException(nameof(order));
			}

			if (neworder is null)
			{
				throw new ArgumentNullException(nameof(neworder));
			}

			try
			{
				LoggerHelper.LogInfo(this, "ModifyOrder({0})", order);

				if (order.State != OrderStates.Active)
				{
					throw new InvalidOperationException($"state of order '{order.ExtId}' is '{order.State}', modify command isn't expected to be applied.");
				}

				if (order.Type == OrderTypes.GuaranteeStop)
				{
					throw new InvalidOperationException($"guarantee stop order '{order.ExtId}' is can't be modified.");
				}

				// Stop orders are decided from the old order's type, but the exchange check below
				// uses neworder's security.
				var isStopOrder = order.Type == OrderTypes.StopLimit || order.Type == OrderTypes.Stop;
				OrderExtensions.ResetOrder(neworder);

				// Only non-stop orders on a derivatives exchange take the single move transaction,
				// built from the old order's exchange id and FortsMoveMode.
				if (OrderExtensions.IsDerivativesExchange(neworder.Security)
					&& !isStopOrder)
				{
					this.ValidateOrder(neworder);
					ValidateNewOrder(neworder);
					OrderExtensions.AssignExtId(neworder);

					this.pendingOrders.Add(neworder);
					this.ordersByTransId.SafeGet(neworder.ExtId, key => neworder);

					this.quikDll.QueryWithArgument(OrderExtensions.BuildOrderTransaction(neworder, order.Id.ToLong(), this.FortsMoveMode));
				}
				else
				{
					// CancelOrder and RegisterOrder each catch their own exceptions and report
					// them, so a failed cancel does not stop the new registration.
					this.CancelOrder(order);
					this.RegisterOrder(neworder);
				}
			}
			catch (Exception e)
			{
				// Failures are reported against neworder as register failures, even when the old
				// order's state caused them.
				this.RaiseOrder(neworder, e.Message, false, true);
			}
		}

		/// <summary>
		/// Checks that both the DLL and the terminal are connected, then that the order has a
		/// security and a portfolio; shared by cancel, register and move.
		/// </summary>
		void ValidateOrder(Order order)
		{
			if (!this.quikDll.IsDllConnected()
				|| !this.quikDll.IsQuikConnected())
			{
				throw new InvalidOperationException("QUIK is not started");
			}

			if (order.Security is null)
			{
				throw new InvalidOperationException($"Security is not set for order '{order.ExtId}'");
			}

			if (order.Portfolio is null)
			{
				throw new InvalidOperationException($"Portfolio is not set for order '{order.ExtId}'");
			}
		}

		/// <summary>
		/// An order sent once already has a non-zero ExtId; an exchange id other than empty or "0"
		/// means the order came from the exchange.
		/// </summary>
		static void ValidateNewOrder(Order order)
		{
			if (order.ExtId != 0)
			{
				throw new InvalidOperationException($"order '{order.ExtId}' may be registered only once");
			}

			if (!string.IsNullOrEmpty(order.Id)
				&& order.Id != "0")
			{
				throw new InvalidOperationException($"order '{order.ExtId}' may not have exchange id before it's registration");
			}
		}
		#endregion

		#region Rest of IDataFeedConnector

		public event Action<News> NewNews;

		/// <summary>
		/// No routes are offered for any security.
		/// </summary>
		public IEnumerable<string> GetRoutes(Security security) => new string[0];

		/// <summary>
		/// The security is ignored; every cached portfolio is returned.
		/// </summary>
		public IEnumerable<Portfolio> GetPortfolios(Security security) => this.Portfolios;

		/// <summary>
		/// The terminal exports all of a registered security's data, whatever the types asked.
		/// </summary>
		public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes) => this.RegisterSecurity(security);
		#endregion

		/// <summary>
		/// Shows the login, which may be null before it is set.
		/// </summary>
		public override string ToString()
		{
			return $"Trans2Quik '{this.Login}'";
		}
	}
}
