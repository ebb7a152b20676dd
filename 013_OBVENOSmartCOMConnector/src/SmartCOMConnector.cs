/*
 * Bridges the SmartCOM3 COM server to the BaseConnector framework. Broker callbacks arrive on the
 * _conn_* handlers, which turn raw values into Security, Portfolio, Position, Order, MyTrade,
 * Trade, MarketDepth or batch entities and pass them to Enqueue; OnProcess takes entities of those
 * kinds and sends each to a Process* method that merges it into the base-class collections. Order
 * identity is kept by two-way maps between numeric ExtIds and broker transaction strings, plus a
 * map of pending price moves. Security searches wait in a list until the symbol list has fully
 * arrived, and per-account/per-security position trackers feed the open and closed P&L totals that
 * are recomputed on fills and quotes.
 */
namespace OBVENO.SmartCOMConnector
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	using OBVENO.Common;
	using OBVENO.Common.Collections;
	using OBVENO.Common.Logging;
	using OBVENO.DataFeedsCore;

	using SmartCOM3Lib;

	using MarketDepth = OBVENO.DataFeedsCore.MarketDepth;
	using Order = OBVENO.DataFeedsCore.Order;
	using Portfolio = OBVENO.DataFeedsCore.Portfolio;
	using Security = OBVENO.DataFeedsCore.Security;
	using Trade = OBVENO.DataFeedsCore.Trade;

	public class SmartCOMConnector : BaseConnector<IEntity, string, string>
	{
	    /// <summary>
	    /// Numeric ExtId to broker transaction string; written by UpdateOrder and read by
	    /// OnModifyOrder and OnCancelOrder, which must address orders by the broker string.
	    /// </summary>
	    private readonly SyncDictionary<long, string> _idToStr = new SyncDictionary<long, string>();
		/// <summary>
		/// Reverse of _idToStr; lets order and cancel callbacks, which carry only the transaction
		/// string, recover the ExtId.
		/// </summary>
		private readonly SyncDictionary<string, long> _strToId = new SyncDictionary<string, long>();
		/// <summary>
		/// Pending MoveOrder calls: broker transaction string to the ExtId of the replacing order.
		/// The next UpdateOrder for that string retires the old order and rebinds the string, then
		/// drops the entry.
		/// </summary>
		private readonly SyncDictionary<string, long> _oldStrToId = new SyncDictionary<string, long>();

		/// <summary>
		/// One tracker per (AccountID, SecurityId) pair, created on the first position or fill for
		/// that pair; summed per account in ProcessPortfolio(string) and repriced in
		/// ProcessMarketDepth.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<System.Tuple<string, string>, TrackedPosition> _positions
			= new System.Collections.Generic.Dictionary<System.Tuple<string, string>, TrackedPosition>();

		/// <summary>
		/// Accumulates depth rows per security across the partial UpdateQuotes callbacks; a copy is
		/// taken when the last row of an update arrives.
		/// </summary>
		private readonly DepthAggregator _cache = new DepthAggregator();

		/// <summary>
		/// Search filters requested before the symbol list finished loading; flushed and cleared in
		/// _conn_AddSymbol on its last row.
		/// </summary>
		private readonly System.Collections.Generic.List<SecurityFilter> _filters = new System.Collections.Generic.List<SecurityFilter>();

		private StServerClass _conn;
		/// <summary>
		/// Becomes true when the last symbol row arrives; OnSearchSecurities uses it to decide
		/// between queueing a search now and deferring it.
		/// </summary>
		private bool _isActive;
		private bool _disconnectInDoing;
		private string _address;
		private int _port;
		private string _login;
		private string _password;
		private int _logLevel;
		private string _dataPath;

		/// <summary>
		/// Sets defaults for DataPath and LogLevel (2); Address, Port, Login and Password must be
		/// set before connecting.
		/// </summary>
		public SmartCOMConnector()
		{
			DataPath = "c:\\1smartqds";
			LogLevel = 2;
		}

		/// <summary>
		/// Capability flags: stop orders and trading are offered, server-side OCO and American
		/// futures are not.
		/// </summary>
		public override bool IsSupportedServerOCO => false;
		public override bool IsSupportedStopOrders => true;
		public override bool IsSupportedTradingFunctions => true;
		public override bool IsSupportedRussianMarket => true;
		public override bool IsSupportedAmericanFutures => false;

		[Category("SmartCOM3")]
		[DisplayName("     ")]
		public string Address
		{
			get => _address;
			set => _address = value;
		}

		[Category("SmartCOM3")]
		[DisplayName("")]
		public int Port
		{
			get => _port;
			set => _port = value;
		}

		[Category("SmartCOM3")]
		[DisplayName("")]
		public string Login
		{
			get => _login;
			set => _login = value;
		}

		[Category("SmartCOM3")]
		[DisplayName("")]
		[PasswordPropertyText(true)]
		public string Password
		{
			get => _password;
			set => _password = value;
		}

		[Category("SmartCOM3")]
		[DisplayName("  ")]
		public int LogLevel
		{
			get => _logLevel;
			set => _logLevel = value;
		}

		[Category("SmartCOM3")]
		[DisplayName("  ")]
		public string DataPath
		{
			get => _dataPath;
			set => _dataPath = value;
		}

		/// <summary>
		/// Every handler is attached before connect is called, so callbacks raised during the
		/// connect are not lost. AddTrade and AddTick both bind to _conn_UpdateTrade; overload
		/// resolution picks the ten-parameter version for own trades and the six-parameter version
		/// for market ticks.
		/// </summary>
		protected override void OnConnect()
		{
			// A fresh COM object is made on each connect, so handlers attached to an earlier
			// instance are not carried over.
			_conn = new StServerClass();
			_conn.Connected += _conn_Connected;
			_conn.Disconnected += reason => { this.LogInfo("Disconnected: {0}", reason); OnDisconnected(); };
			_conn.AddPortfolio += _conn_AddPortfolio;
			_conn.UpdatePortfolio += _conn_UpdatePortfolio;
			_conn.AddSymbol += _conn_AddSymbol;
			_conn.UpdatePosition += _conn_UpdatePortfolio2;
			_conn.DelOrders += _conn_DelOrders;
			_conn.Error += _conn_Error;
			_conn.UpdateOrder += _conn_UpdateOrder;
			_conn.OrderCancelSucceeded += _conn_CancelOrder;
			_conn.OrderChanged += _conn_OrderChanged;
			_conn.NonSystemOrderCanceled += _conn_NonSystemOrderCanceled;
			_conn.AddTrade += _conn_UpdateTrade;
			_conn.UpdateQuotes += _conn_UpdateQuotes;
			_conn.UpdateBidAsk += _conn_UpdateQuotes2;
			_conn.AddTick += _conn_UpdateTrade;
			_conn.connect(_address, _port, _login, _password);
			base.OnConnect();
		}

		/// <summary>
		/// The flag is raised before the disconnect request; the Disconnected event then logs the
		/// reason and calls OnDisconnected.
		/// </summary>
		protected override void OnDisconnect()
		{
			_disconnectInDoing = true;
			_conn.disconnect();
		}

		/// <summary>
		/// Once connected, this requests the symbol list, which drives _conn_AddSymbol, and the
		/// portfolio list, which drives _conn_AddPortfolio.
		/// </summary>
		void _conn_Connected()
		{
			base.OnConnected();
			_conn.GetSymbols();
			_conn.GetPrortfolioList();
		}

		/// <summary>
		/// Called once per portfolio row. It queues the account with its depot name, then
		/// subscribes to that account and requests its orders and trades. These come back through
		/// UpdatePortfolio/UpdatePosition, UpdateOrder and AddTrade.
		/// </summary>
		void _conn_AddPortfolio(int row, int total, string accountId, string depoName, StPortfolioStatus status)
		{
			this.LogDebug("Portfolio {0}/{1} {2} Depot {3} Status {4}", row, total, accountId, depoName, status);

			var p = new Portfolio();
			p.AccountID = accountId;
			p.DepoName = depoName;

			Enqueue(p);
		    _conn.ListenPortfolio(accountId);
            _conn.GetMyOrders(0, accountId);
            _conn.GetMyTrades(accountId);
		}

		/// <summary>
		/// Maps money, margin, fee and profit onto Balance, Leverage, Commission and ClosedPnL. The
		/// merge in ProcessPortfolio(Portfolio) copies only the first three; ClosedPnL is
		/// recomputed from the trackers instead.
		/// </summary>
		void _conn_UpdatePortfolio(string t2Code, double money, double margin, double fee, double profit)
		{
			this.LogDebug("Portfolio2 {0} Money {1} Margin {2} Fee {3} Profit {4}", t2Code, money, margin, fee, profit);

			var p = new Portfolio();
			p.AccountID = t2Code;
			p.Balance = (decimal)money;
			p.Leverage = (decimal)margin;
			p.Commission = (decimal)fee;
			p.ClosedPnL = (decimal)profit;

			Enqueue(p);
		}

		void _conn_AddSymbol(int n, int total, string securityId, string name, string shortName, string secClass, int minLot, int lotSize, double priceStep, double stepPrice, string secCode, string marketCode, DateTime settleDate, double minPrice, double maxPrice)
		{
			// Symbols of these classes are dropped before logging or queueing.
			if (secClass == "uslc" || secClass == "uop" || secClass == "uoo" || secClass == "erop" || secClass == "ESTT")
				return;
			this.LogDebug("Symbol {0}/{1} {2} Name {3} Short Name {4} Type: {5} Min Lot {6} Step {7} Step Price {8} Code {9} Market {10} Settle Date {11} Min Price {12} Max Price {13}", n, total, securityId, name, shortName, secClass, minLot, lotSize, priceStep, stepPrice, secCode, marketCode, settleDate, minPrice, maxPrice);

			var s = new Security
			{
				SecurityId = securityId,
				Code = shortName,
				Exchange = marketCode,
				Instrument = name,
				LotSize = lotSize,
				TickSize = (decimal)stepPrice,
				TickCost = (decimal)priceStep,
				Expiration = settleDate,
				Type = OrderEnumMappings.ToSecType(secClass),
			};

			Enqueue(s);

			// Rows are zero-based, so the last row is n == total - 1; for example, with total 500
			// only n 499 passes. From that point the connector counts as active and the deferred
			// searches are queued behind the securities of the list.
			if (n != total - 1)
				return;

			_isActive = true;

			foreach (var filter in _filters)
				Enqueue(new SecurityFilterEntity(filter));

			_filters.Clear();
		}

		/// <summary>
		/// The position is truncated to int, and the average price is forced to 0 when flat. For
		/// example, pos 0.0 with averPrice 120.5 gives Volume 0 and AveragePrice 0.
		/// </summary>
		void _conn_UpdatePortfolio2(string t2Code, string securityId, double averPrice, double pos, double pl)
		{
			this.LogDebug("Position2 {0}/{1} Avg.Price {2} Pos {3} P&L {4}", t2Code, securityId, averPrice, pos, pl);

			var volume = (int)pos;

			var p = new Position
			{
				AccountID = t2Code,
				SecurityId = securityId,
				AveragePrice = volume != 0 ? (decimal)averPrice : 0,
				Volume = volume,
				RealizedPnL = (decimal)pl
			};

			Enqueue(p);
		}

		void _conn_DelOrders(int transId, string resultDescription)
		{
			this.LogDebug("Orders deleted {0} {1}", transId, resultDescription);
		}

		/// <summary>
		/// A broker error becomes a Failed order whose ExtId is the transaction number, so
		/// ProcessOrder routes it to ProcessOrderError with the description as the reason.
		/// </summary>
		void _conn_Error(int transId, string description, string numErr)
		{
			this.LogWarn("Error occurred. Id {0} Description {1} Number {2}", transId, description, numErr);

			var o = new Order
			{
				ExtId = transId,
				State = OrderStates.Failed,
				Comment = description
			};

			Enqueue(o);
		}

		/// <summary>
		/// Adapter for the UpdateOrder event that supplies status code 0.
		/// </summary>
		void _conn_UpdateOrder(int row, int total, string accountId, string securityId, StOrder_State state, StOrder_Action action, StOrder_Type type, StOrder_Validity validity, double price, double quantity, double triggerPrice, double unfilled, DateTime datetime, string transID, string orderNo, int clientId)
		{
			UpdateOrder(accountId, securityId, state, action, type, validity, price, quantity, triggerPrice, unfilled, datetime, transID, orderNo, 0, clientId);
		}

		/// <summary>
		/// Resolves the ExtId in three steps. A known transID reuses its mapped id. An unknown
		/// transID with a nonzero clientId (the id passed to PlaceOrder) records the mapping both
		/// ways. An unknown transID with clientId 0 yields id 0 and records nothing. For example,
		/// the first report with transID T1 and clientId 42 maps T1 to 42 and gives ExtId 42.
		/// </summary>
		void UpdateOrder(string accountId, string securityId, StOrder_State state, StOrder_Action action, StOrder_Type type, StOrder_Validity validity, double price, double quantity, double triggerPrice, double unfilled, DateTime datetime, string transID, string orderNo, int statusCode, int clientId)
		{
			this.LogDebug("Order {0}/{1} State {2} Action {3} Type {4} Validity {5} Price {6} Quantity {7} Trigger Price {8} Unfilled {9} DateTime {10} ExchOrderCode {11} MessageCode {12} StatusCode {13} microsec {14}", accountId, securityId, state, action, type, validity, price, quantity, triggerPrice, unfilled, datetime, transID, orderNo, statusCode, clientId);

			if (!_strToId.TryGetValue(transID, out var id))
			{
				if (clientId != 0)
				{
					_strToId[transID] = clientId;
					_idToStr[clientId] = transID;
				}

				id = clientId;
			}

		    var finalType = OrderEnumMappings.ToOrderTypes(type);
			// Order.Id prefers the exchange order number and falls back to the transaction string
			// while the number is still blank.
			var extId = string.IsNullOrWhiteSpace(orderNo) ? transID : orderNo;

			OrderStates finalState;

			// For limit and stop orders, Pending is reported as Active; every other type and state
			// goes through the plain mapping.
			if (finalType == OrderTypes.Limit || finalType == OrderTypes.Stop)
				finalState = state == StOrder_State.StOrder_State_Pending ? OrderStates.Active : OrderEnumMappings.ToOrderStates(state);
			else
				finalState = OrderEnumMappings.ToOrderStates(state);

			// This transID was moved by OnModifyOrder. The old order is closed as Done under its
			// current id, and the string is then rebound both ways to the replacement id, so the
			// order queued below and later cancels use the new ExtId.
			if (_oldStrToId.TryGetValue(transID, out var oldId))
			{
				var oldOrder = new Order
				{
					AccountID = accountId,
					SecurityId = securityId,
					ExtId = id,
					Id = extId,
					Unfilled = (int)unfilled,
					State = OrderStates.Done,
				};

				Enqueue(oldOrder);

				_oldStrToId.Remove(transID);
				id = oldId;
				_strToId[transID] = id;
				_idToStr[id] = transID;
			}

		    var newOrder = new Order
		    {
		        AccountID = accountId,
		        SecurityId = securityId,
		        ExtId = id,
		        Id = extId,
		        Time = datetime,
		        Direction = OrderEnumMappings.ToOrderDirections(action),
		        Type = finalType,
		        Price = (decimal)price,
		        QuantityToFill = (int)quantity,
		        TriggerPrice = (decimal)triggerPrice,
		        Unfilled = (int)unfilled,
		        ExpiryDate = OrderEnumMappings.ToNullableDate(validity),
		        State = finalState
		    };

		    Enqueue(newOrder);
		}

		void SmartCOM3_on_del_user_order(string message)
		{
			this.LogDebug("OnDelUserOrder ID {0}", message);
		}

		/// <summary>
		/// Confirms a cancel requested through OnCancelOrder. It is reported as a Failed order with
		/// a cancel comment, and only when the transaction string is mapped; otherwise it is just
		/// logged.
		/// </summary>
		void _conn_CancelOrder(string transId)
		{
			this.LogWarn("Order {0} was cancelled", transId);

			if (!_strToId.TryGetValue(transId, out var id))
			{
				this.LogError("Cant find order transId={0}", transId);
				return;
			}

			var o = new Order
			{
				ExtId = id,
				Id = transId,
				State = OrderStates.Failed,
				Comment = Strings.OrderWasCancelled + "(CancelOrder event)"
			};

			Enqueue(o);
		}

		/// <summary>
		/// Only logs the change, using the pending-move entry for the transaction; no entity is
		/// queued.
		/// </summary>
		void _conn_OrderChanged(string transId)
		{
			var clientId = _oldStrToId.TryGetValue(transId);
			this.LogDebug(ResourceStringLoader.GetString(664729719), clientId, transId);
		}

		/// <summary>
		/// Same reporting path as _conn_CancelOrder, with the pending-move entry added to the log
		/// message.
		/// </summary>
		void _conn_NonSystemOrderCanceled(string transId)
		{
			var clientId = _oldStrToId.TryGetValue(transId);
			this.LogWarn("NonSystemOrderCanceled Order {0} \\ {1} was cancelled", clientId, transId);

			if (!_strToId.TryGetValue(transId, out var id))
			{
				this.LogError("Cant find order transId={0}", transId);
				return;
			}

			var o = new Order
			{
				ExtId = id,
				Id = transId,
				State = OrderStates.Failed,
				Comment = Strings.OrderWasCancelled + "(NonSystemOrderCanceled event)"
			};

			Enqueue(o);
		}

		/// <summary>
		/// Own-trade adapter; the row counters and the side are dropped, because the side is later
		/// taken from the linked order in ProcessMyTrade.
		/// </summary>
		void _conn_UpdateTrade(int row, int total, string accountId, string securityId, DateTime timeT, double price, double quantity, string refId, StOrder_Action action, string orderNo)
		{
			UpdateTrade(accountId, securityId, orderNo, price, quantity, timeT, refId);
		}

		/// <summary>
		/// Volume is stored as the absolute quantity, so a reported -3 becomes 3. OrderNo and the
		/// deal number link the fill to its order in ProcessMyTrade.
		/// </summary>
		void UpdateTrade(string accountID, string securityId, string orderNo, double price, double quantity, DateTime dt, string refId)
		{
			this.LogDebug("Trade AccountID {0} SecurityID {1} OrderNo {2} Price {3} Quantity {4} DateTime {5} DealNo {6}", accountID, securityId, orderNo, price, quantity, dt, refId);

			var t = new MyTrade
			{
				AccountID = accountID,
				SecurityId = securityId,
				OrderId = orderNo,
				Id = refId,
				Time = dt,
				Price = (decimal)price,
				Volume = (int)Math.Abs(quantity),
			};

			Enqueue(t);
		}

		/// <summary>
		/// A zero price on either side skips that side of the row. Rows carry no time, so they are
		/// stamped with local time. Only the last row (n == total - 1) queues a batch, which holds
		/// a copy of the aggregated book for the security.
		/// </summary>
		void _conn_UpdateQuotes(string securityId, int n, int total, double bPrice, double bQuantity, double aPrice, double aQuantity)
		{
			if (bPrice != 0)
				_cache.AddDepth(securityId, DateTime.Now, (decimal)bPrice, (int)bQuantity, MarketDataType.Bid);

			if (aPrice != 0)
				_cache.AddDepth(securityId, DateTime.Now, (decimal)aPrice, (int)aQuantity, MarketDataType.Ask);

			if (n != total - 1)
				return;

			var col = _cache.GetCopy(securityId);
			var e = new MarketDepthBatch(securityId, col);

			Enqueue(e);
		}

		/// <summary>
		/// Creates a partial Security with only price limits and open interest. Because it has no
		/// Code or Exchange, ProcessSecurity updates just those fields. It then queues one ask
		/// entry and one bid entry at the broker time.
		/// </summary>
		void _conn_UpdateQuotes2(string securityId, DateTime timeT, double open, double high, double low, double close, double lastPrice, double volume, double size, double bid, double ask, double bidVolume, double askVolume, double openInterest, double buyMargin, double sellMargin, double baseMargin, double baseMarginBacked, double maxPrice, double minPrice, int tradingStatus, double volatility, double theoreticalPrice)
		{
			var s = new Security
			{
				SecurityId = securityId,
				MinPrice = (decimal)minPrice,
				MaxPrice = (decimal)maxPrice,
				OpenInterest = (int)openInterest,
			};

			Enqueue(s);

			var md = new MarketDepth
			{
				Security = s,
				Type = MarketDataType.Ask,
				Time = timeT,
				Price = (decimal)ask,
				Volume = (int)askVolume
			};

			Enqueue(md);

			var md2 = new MarketDepth
			{
				Security = s,
				Type = MarketDataType.Bid,
				Time = timeT,
				Price = (decimal)bid,
				Volume = (int)bidVolume
			};

			Enqueue(md2);
		}

		/// <summary>
		/// Market tick; the order number string is converted with ToLong to fill Trade.Id.
		/// </summary>
		void _conn_UpdateTrade(string securityId, DateTime timeT, double price, double volume, string orderNo, StOrder_Action action)
		{
			var t = new Trade
			{
				Security = new Security
				{
					SecurityId = securityId,
				},
				Time = timeT,
				Id = orderNo.ToLong(),
				OrderDirection = OrderEnumMappings.ToTradeDirection(action),
				Price = (decimal)price,
				Volume = (int)volume
			};

			Enqueue(t);
		}

		/// <summary>
		/// Each EntityType produced by the handlers has a case here; any other type throws.
		/// </summary>
		protected override void OnProcess(IEntity message)
		{
			switch (message.EntityType)
			{
				case EntityType.Security:
					ProcessSecurity((Security)message);
					break;
				case EntityType.Portfolio:
					ProcessPortfolio((Portfolio)message);
					break;
				case EntityType.Position:
					ProcessPosition((Position)message);
					break;
				case EntityType.MarketDepth:
					ProcessMarketDepth((MarketDepth)message);
					break;
				case EntityType.Trade:
					ProcessTrade((Trade)message);
					break;
				case EntityType.Order:
					ProcessOrder((Order)message);
					break;
				case EntityType.MyTrade:
					ProcessMyTrade((MyTrade)message);
					break;
				case EntityType.SecurityFilterCollection:
					ProcessSecurityFilterCollection((SecurityFilterEntity)message);
					break;
				case EntityType.MarketDepthCollection:
					ProcessMarketDepthCollection((MarketDepthBatch)message);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Runs the filter over the known securities and reports the matches; an empty result is
		/// reported with a SecuritiesNotFound error.
		/// </summary>
		void ProcessSecurityFilterCollection(SecurityFilterEntity subject)
		{
			var filter = subject.GetFilter();

			var a = Securities.Filter(filter, false, true).ToArray();
			var error = a.Any() ? null : new Exception(Strings.SecuritiesNotFound);

			RaiseSearchSecuritiesResult(filter, error, a);
		}

		/// <summary>
		/// The account id serves as both key and value. A blank DepoName, as sent by
		/// UpdatePortfolio, does not overwrite the stored one.
		/// </summary>
		void ProcessPortfolio(Portfolio portfolio)
		{
			var key = portfolio.AccountID;
			var value = portfolio.AccountID;

			ProcessPortfolio(key, value, portfolio, (p1, p2) =>
				{
					if (!string.IsNullOrWhiteSpace(p1.DepoName))
						p2.DepoName = p1.DepoName;

					p2.Balance = p1.Balance;
					p2.Leverage = p1.Leverage;
					p2.Commission = p1.Commission;
				});
		}

		/// <summary>
		/// Entities from AddSymbol carry Code and Exchange and take the first branch, whose lambda
		/// copies the static fields only when its bool argument is true. Entities from UpdateBidAsk
		/// lack both and refresh only the limits and open interest.
		/// </summary>
		void ProcessSecurity(Security security)
		{
			if (security.Code != null && security.Exchange != null)
			{
				ProcessSecurity(security.SecurityId, security.SecurityId, security, (security1, b, security2) =>
				{
					if (!b)
						return;

					security2.SecurityId = security.SecurityId;
					security2.Code = security1.Code;
					security2.Exchange = security1.Exchange;
					security2.Instrument = security1.Instrument;
					security2.Type = security1.Type;
					security2.TickSize = security1.TickSize;
					security2.TickCost = security1.TickCost;
					security2.LotSize = security1.LotSize;

					this.LogDebug("security={0} Code={1} Exchange={2} TickSize={3} TickCost={4} LotSize={5}",
						security2, security2.Code, security2.Exchange, security2.TickSize, security2.TickCost, security2.LotSize);
				});

				return;
			}

			ProcessSecurity(security.SecurityId, security1 =>
				{
					security1.MinPrice = security.MinPrice;
					security1.MaxPrice = security.MaxPrice;
					security1.OpenInterest = security.OpenInterest;
				});
		}

		/// <summary>
		/// The flag starts true and ConsumeNewFlag returns true only on its first call, so callers
		/// can tell the first pass over a newly tracked position.
		/// </summary>
		private sealed class TrackedPosition : OBVENO.DataFeedsCore.PositionInfo
		{
			private bool _force;

			public TrackedPosition(Position position)
				: base(position, 0, false, true)
			{
				_force = true;
			}

			public bool ConsumeNewFlag()
			{
				if (!_force)
					return false;

				_force = false;
				return true;
			}
		}

		/// <summary>
		/// Finds or creates the tracker for the pair and copies the average price. On the tracker's
		/// first use with a nonzero volume, it subscribes to bid/ask so that unrealized P&amp;L
		/// gets prices. The lambda returns true on that first pass even when Process(volume)
		/// reports no change.
		/// </summary>
		void ProcessPosition(Position position)
		{
			TrackedPosition p;

			ProcessPosition(position.AccountID, position.SecurityId, position, (position1, b, position2) =>
			{
				p = _positions.SafeGet(new System.Tuple<string, string>(position2.AccountID, position2.SecurityId), p1 => new TrackedPosition(position2));

				position2.AveragePrice = position1.AveragePrice;

				var force = p.ConsumeNewFlag();

				if (force)
				{
					if (position2.Volume != 0)
						SubscribeToMarketData(position2.Security, SubscriptionType.BidAndAsk);
				}

				return p.Process(position1.Volume) || force;
			});
		}

		/// <summary>
		/// Updates best bid/ask, then, for each tracker of this security whose Process() returns
		/// true, re-publishes that position unchanged and recomputes its account's P&amp;L.
		/// </summary>
		void ProcessMarketDepth(MarketDepth depth)
		{
			var securityId = depth.Security.SecurityId;

			ProcessBestBidAsk(securityId, depth);

			// The query is lazy: Process() runs on each tracker while the foreach enumerates it.
			var postitions = _positions.Where(p => p.Key.Item2 == securityId).Where(p => p.Value.Process());

			foreach (var position in postitions)
			{
				var accountId = position.Key.Item1;

				ProcessPosition<IEntity>(accountId, securityId, null, (entity, b, pos) => false);

				ProcessPortfolio(accountId);
			}
		}

		/// <summary>
		/// Carries one security's aggregated depth copy from the COM callback to
		/// ProcessMarketDepthCollection; both arguments are required.
		/// </summary>
		private sealed class MarketDepthBatch : IEntity
		{
			private string _securityId;
			private ICollection<MarketDepth> _collection;

			public MarketDepthBatch(string securityId, ICollection<MarketDepth> collection)
			{
				if (securityId == null)
					throw new ArgumentNullException(nameof(securityId));
				if (collection == null)
					throw new ArgumentNullException(nameof(collection));

				_securityId = securityId;
				_collection = collection;
			}

			public EntityType EntityType => EntityType.MarketDepthCollection;

			public string GetSecurityId()
			{
				return _securityId;
			}

			public ICollection<MarketDepth> GetDepths()
			{
				return _collection;
			}
		}

		/// <summary>
		/// Wraps a search filter so that it can travel through the entity queue.
		/// </summary>
		private sealed class SecurityFilterEntity : IEntity
		{
			private SecurityFilter _filter;

			public SecurityFilterEntity(SecurityFilter filter)
			{
				_filter = filter;
			}

			public EntityType EntityType => EntityType.SecurityFilterCollection;

			public SecurityFilter GetFilter()
			{
				return _filter;
			}

			public override string ToString()
			{
				return string.Format(ResourceStringLoader.GetString(664730368), GetFilter());
			}
		}

		/// <summary>
		/// Points each depth entry at the resolved security, then hands back the same collection.
		/// </summary>
		void ProcessMarketDepthCollection(MarketDepthBatch message)
		{
		    ProcessMarketDepths(message.GetSecurityId(), security =>
		    {
		        var collection = message.GetDepths();

		        foreach (var depth in collection)
		        {
		            depth.Security = security;
		        }

		        return message.GetDepths();
		    });
		}

		void ProcessTrade(Trade trade)
		{
			ProcessTick(trade.Security.SecurityId, trade);
		}

		/// <summary>
		/// None is ignored. Active and Done are merged by account, security and ExtId; direction,
		/// price, trigger, type and quantity are copied only when the flag is true, time only when
		/// unset, and Id, State and Unfilled on every update. Failed goes to ProcessOrderError. Any
		/// other state throws.
		/// </summary>
		void ProcessOrder(Order order)
		{
			switch (order.State)
			{
				case OrderStates.None:
					break;
				case OrderStates.Active:
				case OrderStates.Done:
					ProcessOrder(order.AccountID, order.SecurityId, order.ExtId, order, (order1, b, order2) =>
					{
						if (b)
						{
							order2.Direction = order1.Direction;
							order2.Price = order1.Price;
							order2.TriggerPrice = order1.TriggerPrice;
							order2.Type = order1.Type;
							order2.QuantityToFill = order1.QuantityToFill;
						}

						if (order2.Time == DateTime.MinValue)
							order2.Time = order1.Time;

						order2.Id = order1.Id;
						order2.State = order1.State;
						order2.Unfilled = order1.Unfilled;
					});
					break;
				case OrderStates.Failed:
					ProcessOrderError(order.ExtId, order.Comment);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// ExtId 0 is passed, so the fill is matched to its order by OrderId and trade Id.
		/// </summary>
		void ProcessMyTrade(MyTrade myTrade)
		{
			ProcessMyTrade(myTrade.AccountID, myTrade.SecurityId, 0, myTrade.OrderId, myTrade.Id, myTrade, ProcessMyTrade);
		}

		/// <summary>
		/// Takes the side from the linked order, then applies the fill to the position tracker and
		/// recomputes account P&amp;L.
		/// </summary>
		void ProcessMyTrade(MyTrade myTrade1, MyTrade myTrade2)
		{
			myTrade2.OrderDirection = myTrade2.Order.Direction;
			myTrade2.Time = myTrade1.Time;
			myTrade2.Price = myTrade1.Price;
			myTrade2.Volume = myTrade1.Volume;

			ProcessPosition<IEntity>(myTrade1.AccountID, myTrade1.SecurityId, null, (subject, b, position) => UpdatePositionForTrade(myTrade2, position));

			ProcessPortfolio(myTrade1.AccountID);
		}

		/// <summary>
		/// Returns false when the tracker accepted the fill and null otherwise; a tracker is
		/// created for the pair if none exists.
		/// </summary>
		bool? UpdatePositionForTrade(MyTrade myTrade, Position position)
		{
			var p = _positions.SafeGet(new System.Tuple<string, string>(position.AccountID, position.SecurityId), p1 => new TrackedPosition(position));

			if (p.Process(myTrade))
				return false;

			return default(bool?);
		}

		/// <summary>
		/// OpenPnL and ClosedPnL become the sums over this account's trackers; an account with no
		/// trackers gets 0 for both.
		/// </summary>
		void ProcessPortfolio(string accountId)
		{
			ProcessPortfolio(accountId, string.Empty, (portfolio1, portfolio2) =>
			{
				var pos = _positions.Where(p => p.Key.Item1 == accountId).Select(p => p.Value.Position).ToArray();

				portfolio2.OpenPnL = pos.Sum(p => p.UnrealizedPnL);

				portfolio2.ClosedPnL = pos.Sum(p => p.RealizedPnL);
			});
		}

		/// <summary>
		/// Searches before the symbol list completes are deferred, because the filter would
		/// otherwise run over an incomplete security set.
		/// </summary>
		protected override void OnSearchSecurities(SecurityFilter filter)
		{
			if (_isActive)
				Enqueue(new SecurityFilterEntity(filter));
			else
				_filters.Add(filter);
		}

		protected override void OnSearchSecurities(string securityId)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Each flag is tested on its own, so a combined subscription issues several listen calls.
		/// </summary>
		protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			if ((subscriptionTypes & SubscriptionType.Trades) == SubscriptionType.Trades)
				_conn.ListenTicks(security.SecurityId);

			if ((subscriptionTypes & SubscriptionType.BidAndAsk) == SubscriptionType.BidAndAsk)
				_conn.ListenBidAsks(security.SecurityId);

			if ((subscriptionTypes & SubscriptionType.MarketDepth) == SubscriptionType.MarketDepth)
				_conn.ListenQuotes(security.SecurityId);
		}

		protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			if ((subscriptionTypes & SubscriptionType.Trades) == SubscriptionType.Trades)
				_conn.CancelTicks(security.SecurityId);

			if ((subscriptionTypes & SubscriptionType.BidAndAsk) == SubscriptionType.BidAndAsk)
				_conn.CancelBidAsks(security.SecurityId);

			if ((subscriptionTypes & SubscriptionType.MarketDepth) == SubscriptionType.MarketDepth)
				_conn.CancelQuotes(security.SecurityId);
		}

		/// <summary>
		/// Offers the portfolios whose depot name equals the security's exchange.
		/// </summary>
		protected override System.Collections.Generic.IEnumerable<Portfolio> OnGetPortfolios(Security security)
		{
			return Portfolios.Where(p => p.DepoName == security.Exchange).ToArray();
		}

		/// <summary>
		/// The ExtId is sent as the int client id. It returns as clientId in UpdateOrder, which
		/// builds the ExtId/transaction maps, so cancel and modify work only after that report.
		/// </summary>
		protected override void OnRegisterOrder(Order order)
		{
			_conn.PlaceOrder(order.Portfolio.AccountID, order.Security.SecurityId, OrderEnumMappings.ToStOrderAction(order.Direction),
				OrderEnumMappings.ToStOrderType(order.Type), OrderEnumMappings.ToStOrderValidity(order.ExpiryDate), (double)order.Price,
				order.QuantityToFill, (double)order.TriggerPrice, (int)order.ExtId);
		}

		/// <summary>
		/// Needs the broker string first. Orders that are neither limit nor stop are moved in
		/// place, with a pending entry so that UpdateOrder can hand the transaction to the new
		/// order. Limit and stop orders are cancelled and then re-registered.
		/// </summary>
		protected override void OnModifyOrder(Order order, Order neworder)
		{
			if (!_idToStr.TryGetValue(order.ExtId, out var orderNo))
			{
				this.LogError("Can't find external id for order {0}", order.ExtId);
				return;
			}

			if (order.Type != OrderTypes.Limit && order.Type != OrderTypes.Stop)
			{
				_oldStrToId.Add(orderNo, neworder.ExtId);
				_conn.MoveOrder(order.Portfolio.AccountID, orderNo, (double)neworder.Price);
				return;
			}

			OnCancelOrder(order, 0);
			OnRegisterOrder(neworder);
		}

		/// <summary>
		/// Cancels by the broker transaction string; the outcome arrives through
		/// OrderCancelSucceeded or Error.
		/// </summary>
		protected override void OnCancelOrder(Order order, long extId)
		{
			if (!_idToStr.TryGetValue(order.ExtId, out var orderNo))
			{
				this.LogError("Can't find external id for order {0}", order.ExtId);
				return;
			}

			_conn.CancelOrder(order.Portfolio.AccountID, order.Security.SecurityId, orderNo);
		}

		public override string ToString()
		{
			return "SmartCOM";
		}
	}
}
