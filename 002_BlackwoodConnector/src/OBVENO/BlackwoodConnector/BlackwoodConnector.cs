/*
 * Connects to Blackwood over two channels, order routing and market data, and reports itself
 * connected only once both are up. Every session and stock event is queued through Enqueue, and
 * OnProcess later dispatches each message by type to the base connector's security, quote, depth,
 * tick, order, trade, position and portfolio handlers. Orders are sent as BWOrder objects kept by
 * external id. A modification reuses the broker order through cancel-replace, so two maps keyed by
 * the broker order id link later broker messages to the replaced and replacing external ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using OBVENO.DataFeedsCore;
using OBVENO.Common;
using OBVENO.Common.Logging;
using Blackwood.Framework;
using Garmedex.Messages;
using Garmedex.Types;
using Message = Garmedex.Messages.Message;
using OrderStatus = Garmedex.Types.OrderStatus;

namespace OBVENO.BlackwoodConnector
{
	public partial class BlackwoodConnector : BaseConnector<Message, string, string>
	{
		/// <summary>
		/// BWOrder objects keyed by external id; after a modification both the old and the new
		/// external id point to the same object.
		/// </summary>
		private readonly Dictionary<long, BWOrder> _orders = new Dictionary<long, BWOrder>();
		/// <summary>
		/// Pending security searches keyed by code, held until ProcessSecurity receives symbol data
		/// for that code.
		/// </summary>
		private readonly Dictionary<string, SecurityFilter> _filters = new Dictionary<string, SecurityFilter>();
		/// <summary>
		/// Broker order id to the external id of its latest replacement, read by order, cancel and
		/// execution processing.
		/// </summary>
		private readonly Dictionary<int, long> _modifications = new Dictionary<int, long>();
		/// <summary>
		/// Broker order id to the external id being replaced; ProcessOrder reads it once to mark
		/// that order Done and then drops the entry.
		/// </summary>
		private readonly Dictionary<int, long> _intermediateIds = new Dictionary<int, long>();
		private readonly MarketDepthCache _depthsStorage = new MarketDepthCache();
		/// <summary>
		/// Codes with an active price subscription, so that finishing a security search does not
		/// unsubscribe a stock still used for quotes.
		/// </summary>
		private readonly HashSet<string> _marketDataCodes = new HashSet<string>();
		/// <summary>
		/// Guards the two connection flags, which the order and market data callbacks both update.
		/// </summary>
		private readonly object _sync = new object();
		private BWSession _session;
		private bool _isOrdersConnected;
		private bool _isMarketDataConnected;
		private bool _isDisconnecting;
		private string dataPath;
		private string address;
		private int port;
		private string orderAddress;
		private int orderPort;
		private string login;
		private string password;

		public BlackwoodConnector()
		{
			// Default market data port; OrderPort below is the default for order routing.
			Port = 5200;
			OrderPort = 5000;
			MarketDataStreamEnabled = true;
			ReconnectionTimer.From = new TimeSpan(13, 0, 0);
			ReconnectionTimer.To = new TimeSpan(23, 0, 0);
		}

		public override bool IsSupportedServerOCO
		{
			get { return false; }
		}

		public override bool IsSupportedStopOrders
		{
			get { return true; }
		}

		public override bool IsSupportedTradingFunctions
		{
			get { return true; }
		}

		public override bool IsSupportedRussianMarket
		{
			get { return false; }
		}

		public override bool IsSupportedAmericanFutures
		{
			get { return false; }
		}

		public string DataPath
		{
			get { return dataPath; }
			set { dataPath = value; }
		}

		public string Address
		{
			get { return address; }
			set { address = value; }
		}

		public int Port
		{
			get { return port; }
			set { port = value; }
		}

		public string OrderAddress
		{
			get { return orderAddress; }
			set { orderAddress = value; }
		}

		public int OrderPort
		{
			get { return orderPort; }
			set { orderPort = value; }
		}

		public string Login
		{
			get { return login; }
			set { login = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		protected override void OnConnect()
		{
			InitDataPath();

			_depthsStorage.Reset();

			_isDisconnecting = false;
			_session = new BWSession();

			//останавливаем реконнект после рестарта программы
			_session.DisconnectFromBlackwood();

			//подключаем события маркет даты
			_session.OnMarketDataClientPortalConnectionChange2 += OnMarketDataClientPortalConnectionChange;
			_session.OnAccountMessage3 += CastMessage;
			_session.OnPositionMessage3 += CastMessage;

			//подключаем события торговых операций
			_session.OnOrdersClientPortalConnectionChange2 += OnOrdersClientPortalConnectionChange;
			_session.OnRawOrderMessage += CastMessage;
			_session.OnCancelMessage3 += CastMessage;
			_session.OnRejectMessage3 += CastMessage;
			_session.OnExecutionMessage3 += CastMessage;
			_session.OnOrderMessage += _session_OnOrderMessage;

			// IPAddress.Parse accepts only a literal IP address; a host name or an empty value
			// makes it throw, and connecting stops there.
			_session.ConnectToOrderRouting(Login, Password, IPAddress.Parse(OrderAddress), OrderPort, true, true, true, true);
			_session.ConnectToMarketData(Login, Password, IPAddress.Parse(Address), Port, true);

			base.OnConnect();
		}

		protected override void OnDisconnect()
		{
			_isDisconnecting = true;

			Disconnect();
			_session = null;
		}

		/// <summary>
		/// OnConnected is raised only when the other channel is already up, so the connector counts
		/// as connected only after both callbacks have reported true. A drop on either channel
		/// during normal work calls OnReconnect and tears down the session; during a requested
		/// disconnect it only raises OnDisconnected.
		/// </summary>
		private void OnOrdersClientPortalConnectionChange(object source, bool isConnected, string text)
		{
			this.LogInfo("Orders Blackwood connection changed: {0}, {1}", isConnected, text);

			lock (_sync)
			{
				_isOrdersConnected = isConnected;

				if (isConnected)
				{
					if (_isMarketDataConnected)
						OnConnected();
				}
				else
				{
					if (!_isDisconnecting)
					{
						OnReconnect();
						Disconnect();
					}

					OnDisconnected();
				}
			}
		}

		private void OnMarketDataClientPortalConnectionChange(object source, bool isConnected, string text)
		{
			this.LogInfo("Marketdata Blackwood connection changed: {0}, {1}", isConnected, text);

			lock (_sync)
			{
				_isMarketDataConnected = isConnected;

				if (isConnected)
				{
					if (_isOrdersConnected)
						OnConnected();
				}
				else
				{
					if (!_isDisconnecting)
					{
						OnReconnect();
						Disconnect();
					}

					OnDisconnected();
				}
			}
		}

		/// <summary>
		/// Only enqueues, so the session callback returns at once; the message is handled later in
		/// OnProcess.
		/// </summary>
		private void CastMessage(object source, Message message)
		{
			Enqueue(message);
		}

		/// <summary>
		/// Stores the session's order object under its order number so that modify and cancel calls
		/// can find it.
		/// </summary>
		private void _session_OnOrderMessage(object source, BWOrder o)
		{
			var oid = OrderConversions.ToOrderNumber(o);
			_orders.SafeGet(oid, id => o);
		}

		/// <summary>
		/// Detaching every handler keeps a discarded session from feeding messages into the queue
		/// after a new one is created.
		/// </summary>
		private void Disconnect()
		{
			if (_session == null)
				return;

			_session.DisconnectFromMarketData();
			_session.DisconnectFromOrders();

			_session.OnMarketDataClientPortalConnectionChange2 -= OnMarketDataClientPortalConnectionChange;
			_session.OnAccountMessage3 -= CastMessage;
			_session.OnPositionMessage3 -= CastMessage;
			_session.OnOrdersClientPortalConnectionChange2 -= OnOrdersClientPortalConnectionChange;
			_session.OnRawOrderMessage -= CastMessage;
			_session.OnCancelMessage3 -= CastMessage;
			_session.OnRejectMessage3 -= CastMessage;
			_session.OnExecutionMessage3 -= CastMessage;
			_session.OnOrderMessage -= _session_OnOrderMessage;
		}

		private void InitDataPath()
		{
			// Without a data path the library log settings are left unchanged.
			if (string.IsNullOrWhiteSpace(DataPath))
				return;

			var folder = Path.GetFullPath(DataPath);
			this.LogInfo("Blackwood data path {0}", folder);

			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			Log.Folder = folder;
			Log.PrintToLog = true;
		}

		protected override void OnSearchSecurities(SecurityFilter filter)
		{
			// The filter is kept so ProcessSecurity can return its result; symbol data for this
			// code is requested with a plain Subscribe.
			_filters.SafeGet(filter.Code, f => filter);

			var stock = _session.GetStock(filter.Code);
			stock.OnSymbolDataUpdate3 += CastMessage;
			stock.Subscribe();
		}

		protected override void OnSearchSecurities(string securityId)
		{
			var filter = new SecurityFilter
			{
				Code = securityId
			};

			OnSearchSecurities(filter);
		}

		protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			// получаем либо существующий, либо создаем новый 
			var stock = _session.GetStock(security.Code);

			// если надо подписаться на обновление цен
			if ((subscriptionTypes & SubscriptionType.MarketData) == SubscriptionType.MarketData
				|| (subscriptionTypes & SubscriptionType.BestBidAsk) == SubscriptionType.BestBidAsk)
			{
				stock.OnSymbolDataUpdate3 += CastMessage;
				stock.OnLevel1Update3 += CastMessage;
				stock.OnInfo3 += CastMessage;
				stock.OnTrade3 += CastMessage;
				// Locked because ProcessSecurity reads this set while processing queued messages.
				lock (_marketDataCodes)
					_marketDataCodes.Add(security.Code);
				stock.Subscribe();
			}

			// если надо подписаться на обновление стакана
			if ((subscriptionTypes & SubscriptionType.MarketDepth) == SubscriptionType.MarketDepth)
			{
				stock.OnLevel2Update3 += CastMessage;
				stock.SubscribeLevel2();
			}
		}

		protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
		{
			// получаем либо существующий, либо создаем новый 
			var stock = _session.GetStock(security.Code);

			// если надо отписаться от обновления цен
			if ((subscriptionTypes & SubscriptionType.MarketData) == SubscriptionType.MarketData
				|| (subscriptionTypes & SubscriptionType.BestBidAsk) == SubscriptionType.BestBidAsk)
			{
				lock (_marketDataCodes)
					_marketDataCodes.Remove(security.Code);
				stock.Unsubscribe();
				stock.OnSymbolDataUpdate3 -= CastMessage;
				stock.OnLevel1Update3 -= CastMessage;
				stock.OnInfo3 -= CastMessage;
				stock.OnTrade3 -= CastMessage;
			}

			// если необходимо отписаться от обновлений стакана
			if ((subscriptionTypes & SubscriptionType.MarketDepth) == SubscriptionType.MarketDepth)
			{
				stock.UnsubscribeLevel2();
				stock.OnLevel2Update3 -= CastMessage;
			}
		}

		protected override void OnProcess(Message message)
		{
			switch (message.Type)
			{
				case CS_MESSAGE.SYMBOL_DATA:
					ProcessSecurity((MsgSymbolData) message);
					break;
				case CS_MESSAGE.LEVEL1:
					ProcessBestBidAsk((MsgLevel1) message);
					break;
				case CS_MESSAGE.LEVEL2:
					ProcessMarketDepth((MsgLevel2) message);
					break;
				case CS_MESSAGE.TRADE:
					ProcessTick((MsgTrade) message);
					break;

				case CS_MESSAGE.ORDER:
					ProcessOrder((MsgOrder) message);
					break;
				case CS_MESSAGE.CANCEL:
					ProcessCancel((MsgCancel) message);
					break;
				case CS_MESSAGE.REJECT:
					ProcessReject((MsgReject) message);
					break;
				case CS_MESSAGE.EXECUTION:
					ProcessExecution((MsgExecution) message);
					break;
				case CS_MESSAGE.POSITION:
					ProcessPosition((MsgPosition) message);
					break;
				case CS_MESSAGE.ACCOUNT:
					ProcessAccount((MsgAccount) message);
					break;
			}
		}

		private void ProcessAccount(MsgAccount account)
		{
			if (string.IsNullOrWhiteSpace(_session.Account))
				return;

			// The session account is used both as the portfolio name and as the account; buying
			// power becomes the balance.
			ProcessPortfolio(_session.Account, _session.Account, account, (msg, folio) =>
			{
				folio.Balance = (decimal) msg.BuyingPower.Value;
				folio.OpenPnL = (decimal) account.OpenProfit.Value;
				folio.ClosedPnL = (decimal) account.ClosedProfit.Value;
			});
		}

		private void ProcessPosition(MsgPosition position)
		{
			ProcessPosition(_session.Account, position.Symbol, position, (msg, pos) =>
			{
				pos.Volume = position.PosSize.Value;
				pos.AveragePrice = (decimal) position.AveragePriceNoOvernights.Value;
				pos.UnrealizedPnL = (decimal) position.Profit.Value;
				pos.RealizedPnL = (decimal) position.CloseProfit.Value;
			});
		}

		private void ProcessSecurity(MsgSymbolData symbol)
		{
			var security = default(Security);

			// Every "In" in the exchange text is removed, so a symbol ABC with exchange text InXYZ
			// gets the id ABC@XYZ.
			var market = symbol.Info.Exchange.Value.ToString().Replace("In", string.Empty);
			var instrumentId = (string) symbol.Symbol + "@" + market;

			ProcessSecurity(symbol.Symbol, instrumentId, symbol, (msg, isNew, sec) =>
			{
				// The security is captured for the search result below; its fields are filled only
				// when it is first created, with a fixed tick size of 0.01.
				security = sec;

				if (!isNew)
					return;

				sec.SecurityId = instrumentId;
				sec.Code = symbol.Symbol;
				sec.Exchange = market;
				sec.Instrument = symbol.Info.Name;
				sec.TickSize = 0.01m;
			});

			var filter = _filters.TryGetAndRemove(symbol.Symbol);

			//если данные бита были запрошены через OnSecurities, то отправляем результат
			if (filter != null)
			{
				//отключаемся
				var stock = _session.GetStock(symbol.Symbol);
				// The symbol data handler attached by the search is removed, but the stock stays
				// subscribed when OnSubscribeMarketData still needs its prices.
				stock.OnSymbolDataUpdate3 -= CastMessage;

				bool isMarketData;
				lock (_marketDataCodes)
					isMarketData = _marketDataCodes.Contains((string) symbol.Symbol);

				if (!isMarketData)
					stock.Unsubscribe();

				RaiseSearchSecuritiesResult(filter, null, new[] { security });
			}
		}

		private void ProcessBestBidAsk(MsgLevel1 level1)
		{
			// Each side is sent only when the message carries it, so one message can yield a bid,
			// an ask, both or neither.
			if (level1.Bid.IsSet)
				ProcessBestBidAsk(level1.Symbol, MarketDataType.Bid, (decimal) level1.Bid.Value, (int) level1.BidSize, string.Empty);

			if (level1.Ask.IsSet)
				ProcessBestBidAsk(level1.Symbol, MarketDataType.Ask, (decimal) level1.Ask.Value, (int) level1.AskSize, string.Empty);
		}

		private void ProcessMarketDepth(MsgLevel2 depth)
		{
			ProcessMarketDepths(depth.Symbol, security => _depthsStorage.GetMarketDepth(security, depth));
		}

		private void ProcessTick(MsgTrade trade)
		{
			// Trade id 0, unknown direction and the message time in UTC, with the current time
			// used when none is given, are all this message provides.
			ProcessTick(trade.Symbol, 0, OrderConversions.ToUtcOrNow(trade.Time), TradeDirection.Unknown, 
				(decimal) trade.Price.Value, (int) trade.TradeSize, string.Empty, 0);
		}

		private void ProcessOrder(MsgOrder order)
		{
			// Only opened and modified confirmations change order state here; cancels, rejects and
			// executions arrive as their own message types.
			if (order.Status.Value != OrderStatus.ostOpened &&
				order.Status.Value != OrderStatus.ostModified)
				return;

			var orderid = OrderConversions.ToOrderNumber(order);

			//модификация
			if (orderid == null)
			{
				//проверяем наличие в словаре модификации
				var oldId = _intermediateIds.TryGetValue((int) order.OrderID);
				//если изменили заявку
				if (oldId != default(long))
				{
					// The replaced order's broker id was recorded by OnModifyOrder; its old
					// external id gets marked Done here and the entry is dropped so a later
					// message with the same id does not repeat that step.
					_intermediateIds.Remove((int) order.OrderID);

					ProcessOrder(_session.Account, order.Symbol, oldId, order,
						(msg, isNew, od) => { od.State = OrderStates.Done; });
				}

				//если заявки с айдишником modifyId была в списке, то отправляем
				var modifyOrderId = _modifications.TryGetValue((int) order.OrderID);
				if (modifyOrderId == default(long) && orderid == null)
					return;

				orderid = modifyOrderId;
			}

			ProcessOrder(_session.Account, order.Symbol, orderid.Value, order, (msg, isNew, od) => { od.State = OrderStates.Active; });
		}

		//обработчик подтверждения отмены заявки
		private void ProcessCancel(MsgCancel cancel)
		{
			// A replaced order is known under the external id of its latest replacement.
			var modifyOrderId = _modifications.TryGetValue((int) cancel.OrderID);
			// A cancel for a replaced broker order is applied to the newest external id; otherwise
			// the message's own order number is used, and without one the cancel is ignored.
			var id = modifyOrderId != default(long) ? modifyOrderId : OrderConversions.ToOrderNumber(cancel);
			if (id == null)
				return;

			ProcessOrder(_session.Account, cancel.Symbol, id.Value, cancel, (msg, isNew, od) => { od.State = OrderStates.Done; });
		}

		//обработчик опповещения об отказе заявки
		private void ProcessReject(MsgReject reject)
		{
			var id = OrderConversions.ToOrderNumber(reject);
			if (id == null)
				return;

			// The broker's reason text becomes the order error.
			ProcessOrderError(_session.Account, reject.Symbol, id.Value, reject, (string) reject.Reason);
		}

		private void ProcessExecution(MsgExecution execution)
		{
			// Executions on a replaced order are booked to the latest external id; the broker
			// order and execution ids are passed as invariant-culture strings.
			var modifyOrderId = _modifications.TryGetValue((int) execution.OrderID);
			var id = modifyOrderId != default(long) ? modifyOrderId : execution.ToOrderNumber();
			ProcessMyTrade(_session.Account, execution.Symbol, id, ((int) execution.OrderID).ToInvString(),
				((int) execution.ExecutionID).ToInvString(), execution, (msg, trade) => ApplyExecutionData(msg, trade));
		}

		private static void ApplyExecutionData(MsgExecution execution, MyTrade trade)
		{
			trade.Time = (DateTime) execution.ExecutionTime;
			trade.Price = (decimal) execution.Price.Value;
			trade.Volume = execution.ExecSize.Value;
		}

		protected override IEnumerable<string> OnGetRoutes(Security security)
		{
			// Every name of the FeedId enum is offered as a route.
			return Enum.GetNames(typeof(FeedId));
		}

		protected override void OnRegisterOrder(Order order)
		{
			// The quantity to fill is passed both as the order size and as the last argument;
			// price and trigger price are converted to double.
			var ord = new BWOrder(_session, order.Security.Code
				, order.Direction == OrderDirections.Buy ? OrderSide.Buy : OrderSide.Sell
				, (uint)order.QuantityToFill
				, (double)order.Price
				, (double)order.TriggerPrice
				, OrderConversions.ToOrderKind(order)
				, (int)OrderConversions.ToExpiryCode(order)
				, OrderConversions.ToFeedKey(order)
				, false
				, (uint)order.QuantityToFill)
			{
				PartDontInit = true,
				OrderRef = order.ExtId.ToInvString()
			};

			// Add throws when the external id is already registered; the order is stored before
			// the destination lookup, which can throw before Send.
			_orders.Add(order.ExtId, ord);
			SetDestination(ord);

			ord.Send();
		}

		protected override void OnModifyOrder(Order order, Order neworder)
		{
			var ord = _orders.TryGetValue(order.ExtId);
			if (ord == null)
				throw new InvalidOperationException(string.Format("Order {0} not found.", order.ExtId));

			// Cancel-replace keeps the broker order id, so both maps are keyed by it, and the same
			// BWOrder is also stored under the new external id for later modify or cancel calls.
			_intermediateIds.Add(ord.OrderID, order.ExtId);
			//модифицируем старую заявку, таким образом новая заявка может не придти
			_modifications[ord.OrderID] = neworder.ExtId;

			_orders.Add(neworder.ExtId, ord);

			ord.CancelReplace(neworder.QuantityToFill, (double)neworder.Price, (double)neworder.TriggerPrice, OrderConversions.ToOrderKind(neworder));
		}

		protected override void OnCancelOrder(Order order, long extId)
		{
			var ord = _orders.TryGetValue(order.ExtId);
			if (ord == null)
				throw new InvalidOperationException(string.Format("Order {0} not found.", order.ExtId));

			ord.Cancel();
		}

		private void SetDestination(BWOrder order)
		{
			// The first destination matching the order's feed, order type and time in force is
			// used; with no match the order is not sent.
			var destination = _session.GetTraderDestinations().Values.FirstOrDefault(td =>
				td.FeedID.BWFeedID == order.FeedId2 &&
				td.OrderType.BWOrderType == order.OrderType &&
				(int)td.TIF.BWTIF == order.TIF
				);

			if (destination == null)
				throw new InvalidOperationException("No TraderDestination for order");

			order.SetTraderDestination(destination);
		}

		public override string ToString()
		{
			return "Blackwood";
		}
	}
}
