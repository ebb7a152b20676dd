/*
 * Accepts TCP connections and wraps each in a FixSession, turning incoming FIX 4.4 messages into
 * this class's request events and turning objects passed to the public Send methods into outgoing
 * FIX messages. Accepting runs on asynchronous socket callbacks. Every received message goes into
 * one blocking queue and is handled in arrival order on a single background thread, so all request
 * events are raised from that thread. A session enters _sessions only after a Logon whose
 * SenderCompID matches its username, and it leaves when its connection closes; the Send methods
 * look clients up there and throw for unknown ids. Start must come first, and Stop only changes
 * the state, after which the processing thread closes the listener and sends Logout to every
 * registered session.
 */
namespace OBVENO.FixServer {
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using OBVENO.Common;
	using OBVENO.Common.Collections;
	using OBVENO.Common.Logging;
	using OBVENO.DataFeedsCore;
	using OBVENO.DataFeedsCore.SessionServer;
	using QuickFix;
	using QuickFix.Fields;
	using QuickFix.FIX44;
	using MarketDepth = OBVENO.DataFeedsCore.MarketDepth;

	/// <summary>
	/// Логгирующий FIX-сервер.
	/// </summary>
	public class FixServer : BaseLoggerSource {
		/// <summary>
		/// Logged-on sessions keyed by the SenderCompID/TargetCompID pair taken from their Logon.
		/// Connections that have not logged on are not in it, and its SyncRoot is locked while a
		/// logon is registered.
		/// </summary>
		private readonly SyncDictionary<ClientId, FixSession> _sessions = new SyncDictionary<ClientId, FixSession>();
		/// <summary>
		/// Messages from every session, paired with their sender. ClientOnNewMessage fills it from
		/// the sessions, and only OnProcess drains it, which keeps handling strictly sequential.
		/// </summary>
		private readonly BlockingCollection<Tuple<FixSession, Message>> _inQueue = new BlockingCollection<Tuple<FixSession, Message>>();

		/// <summary>
		/// Non-null from Start until OnProcess finishes its shutdown; Start and Stop use it to tell
		/// whether the server is running.
		/// </summary>
		private Thread _inProcessThread;
		private Socket _serverSocket;
		/// <summary>
		/// Goes Starting (set by Start), then Started (set by OnProcess), then Stopping (set by
		/// Stop), then Stopped (set at the end of OnProcess). The processing loop and the accept
		/// retry both read it.
		/// </summary>
		private ServerStates _state;

		/// <summary>
		/// Инициализирует новый экземпляр <see cref="FixServer"/>.
		/// </summary>
		public FixServer() {
			// These are only defaults; Start reads them once, so changing them later has no effect
			// until the next Start.
			this.Address = "0.0.0.0";
			this.Port = 3099;
		}

		/// <summary>
		/// Указывает адрес, на котором может быть доступным сервер
		/// </summary>
		/// <remarks>Значение по умолчанию: 0.0.0.0 (любой)</remarks>
		public string Address { get; set; }

		/// <summary>
		/// Указывает порт, на котором может быть доступным сервер
		/// </summary>
		/// <remarks>Значение по умолчанию: 3099</remarks>
		public int Port { get; set; }

		/// <summary>
		/// Текущее состояние сервера.
		/// </summary>
		public ServerStates State => _state;

		/// <summary>
		/// Отправляем ошибку.
		/// </summary>
		public event Action<Exception> Error;

		/// <summary>
		/// Получаем логин.
		/// </summary>
		public event Action<ClientId, string, string> Login;

		/// <summary>
		/// Получен логофф.
		/// </summary>
		public event Action<ClientId> Logout;

		/// <summary>
		/// Сервер получил запрос инструментов.
		/// </summary>
		public event Action<SecurityListReq> SecurityListRequest;

		/// <summary>
		/// Сервер получил запрос на позиции.
		/// </summary>
		public event Action<PositionsReq> RequestForPositions;

		/// <summary>
		/// Сервер получил запрос на получение остатка заявок.
		/// </summary>
		public event Action<OrderReq> OrderMassStatusRequest;

		/// <summary>
		/// Сервер получил запрос на получение котировок.
		/// </summary>
		public event Action<MarketDataReq> MarketDataRequest;

		/// <summary>
		/// Сервер получил запрос на регистрацию заявки.
		/// </summary>
		public event Action<OrderRegisterReq> OrderRegisterRequest;

		/// <summary>
		/// Сервер получил запрос на отмену заявки.
		/// </summary>
		public event Action<OrderCancelReq> OrderCancelRequest;

		/// <summary>
		/// Сервер получил запрос на перемещение заявки.
		/// </summary>
		public event Action<OrderMoveReq> OrderMoveRequest;

		/// <summary>
		/// Начинает работу сервера подключений.
		/// </summary>
		public void Start() {
			// Refuses a second start while the processing thread exists. OnProcess clears the
			// field at the end of its shutdown, so the server can be started again once it has
			// fully stopped.
			if (_inProcessThread != null) throw new InvalidOperationException("Already started.");

			// IPAddress.Parse throws FormatException for a malformed Address before any socket is
			// created.
			var ip = new IPEndPoint(IPAddress.Parse(this.Address), this.Port);
			this.LogInfo("Start listening at {0}", ip);

			_serverSocket = new Socket(ip.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			_serverSocket.Bind(ip);
			_serverSocket.Listen(int.MaxValue);
			// Only one accept is outstanding at a time; AcceptCallback issues the next one after
			// handling each connection.
			_serverSocket.BeginAccept(AcceptCallback, null);

			_inProcessThread = new Thread(OnProcess) { IsBackground = true, Name = "FixServer" };
			// Set before the thread starts; OnProcess switches it to Started as its first step.
			_state = ServerStates.Starting;
			_inProcessThread.Start();
		}

		/// <summary>
		/// Returns at once without waiting for shutdown. The processing loop notices Stopping
		/// within its 500 ms take timeout and then does the shutdown itself. Does nothing if the
		/// server was never started or has already stopped.
		/// </summary>
		public void Stop() {
			if (_inProcessThread == null) return;

			this.LogInfo("Stopping...");

			_state = ServerStates.Stopping;
		}

		/// <summary>
		/// Runs on an I/O callback thread for each accepted connection. It wires the session's
		/// events, starts the session, then queues the next accept.
		/// </summary>
		private void AcceptCallback(IAsyncResult result) {
			try {
				var client = new FixSession(_serverSocket.EndAccept(result));

				client.Error += RaiseError;
				client.NewMessage += ClientOnNewMessage;
				// The handler captures this particular client, so each closing session removes
				// only its own entry.
				client.ConnectionClosed += () => {
					this.LogInfo("Connection {0:X} for {1} closed.", client.GetHashCode(), client.Id);

					// Only a successful logon sets Id, so a connection that never logged on is not
					// in _sessions and raises no Logout. A client that sent Logout and then
					// disconnected raises the event both in ProcessLogout and here.
					if (client.Id != null) {
						_sessions.Remove(client.Id);
						this.Logout.SafeInvoke(client.Id);
					}

					// Detaching these handlers stops a closed session from raising Error or
					// queueing messages into this server.
					client.Error -= RaiseError;
					client.NewMessage -= ClientOnNewMessage;

					client.DisposeLogger();
				};

				client.Start();

				// Accepting is re-armed only after the new session has started. An exception above
				// skips this line and leaves re-arming to the catch.
				_serverSocket.BeginAccept(AcceptCallback, result.AsyncState);
			} catch (Exception error) {
				this.LogError("Accept client error.", error);
				this.Error.SafeInvoke(error);

				// After Stop, OnProcess closes the listener and EndAccept throws. Because the
				// state is Stopping at that moment, no new accept is issued and the accept chain
				// ends.
				if (_state == ServerStates.Started || _state == ServerStates.Starting)
					_serverSocket.BeginAccept(AcceptCallback, result.AsyncState);
			}
		}

		/// <summary>
		/// Runs on whatever thread the session raises NewMessage from. It only enqueues; Add on
		/// this unbounded queue does not wait, and all handling happens later on the FixServer
		/// thread.
		/// </summary>
		private void ClientOnNewMessage(FixSession client, Message message) {
			_inQueue.Add(Tuple.Create(client, message));
		}

		/// <summary>
		/// Body of the FixServer thread. It drains the queue until the state leaves Started, then
		/// shuts down the listener and the sessions.
		/// </summary>
		private void OnProcess() {
			this.LogInfo("Started.");
			_state = ServerStates.Started;

			while (_state == ServerStates.Started) {
				try {
					Tuple<FixSession, Message> tuple;

					// The 500 ms timeout makes the loop re-check _state at least twice a second
					// even with no traffic; this is how Stop takes effect.
					if (!_inQueue.TryTake(out tuple, 500))
						continue;

					// Handling is synchronous, so the next message is taken only after every event
					// handler for this one has returned.
					this.Process(tuple);
				} catch (OperationCanceledException) {
					this.LogWarn("Processing cancelled.");
					break;
				} catch (Exception error) {
					this.LogError("Process error.", error);
					this.Error.SafeInvoke(error);
				}
			}

			// Closing the listener ends the pending BeginAccept; see the catch in AcceptCallback.
			_serverSocket.Close();

			// Copies the sessions under the dictionary's lock, so the Logout sends below run
			// without holding it.
			var sessions = _sessions.Sync(c => c.ToArray());

			foreach (var pair in sessions)
				pair.Value.Send(new Logout { Text = new Text("Server stopped.") });

			_state = ServerStates.Stopped;
			// Clearing the thread reference lets Start be called again.
			_inProcessThread = null;

			this.LogInfo("Stopped.");
		}

		private void Process(Tuple<FixSession, Message> message) {
			var client = message.Item1;
			var fixMessage = message.Item2;
			// Header tag 35 is the FIX MsgType, and its string value selects the handler.
			var msgType = fixMessage.Header.GetField(35);

			this.LogDebug("From {0} process {1}.", client.Id, fixMessage);

			this.Process(client, msgType, fixMessage);
		}

		/// <summary>
		/// Dispatches by message type and drops types not listed without a reply. Each cast needs
		/// the message object to be the matching FIX44 class; otherwise InvalidCastException
		/// propagates to OnProcess, which logs it and raises Error.
		/// </summary>
		protected void Process(FixSession client, string msgType, Message fixMessage) {
			switch (msgType) {
				case MsgType.LOGON:
					this.ProcessLogon(client, (Logon)fixMessage);
					break;

				case MsgType.LOGOUT:
					this.ProcessLogout(client, (Logout)fixMessage);
					break;

				case MsgType.HEARTBEAT:
					this.ProcessHeartbet(client, (Heartbeat)fixMessage);
					break;

				case "1":
					this.ProcessTestRequest(client, (TestRequest)fixMessage);
					break;

				case "x":
					this.ProcessSecurityListRequest(client, (SecurityListRequest)fixMessage);
					break;

				case "AN":
					this.ProcessRequestForPositions(client, (RequestForPositions)fixMessage);
					break;

				case "AF":
					this.ProcessOrderMassStatusRequest(client, (OrderMassStatusRequest)fixMessage);
					break;

				case "V":
					this.ProcessMarketDataRequest(client, (MarketDataRequest)fixMessage);
					break;

				case "D":
					this.ProcessNewOrderSingle(client, (NewOrderSingle)fixMessage);
					break;

				case "G":
					this.ProcessOrderCancelReplaceRequest(client, (OrderCancelReplaceRequest)fixMessage);
					break;

				case "F":
					this.ProcessOrderCancelRequest(client, (OrderCancelRequest)fixMessage);
					break;
			}
		}

		/// <summary>
		/// Обработать запрос на авторизацию.
		/// </summary>
		private void ProcessLogon(FixSession session, Logon message) {
			// The CompIDs are read from the header as the client sent them, and this same pair
			// later becomes the session's ClientId.
			var senderId = message.Header.GetField(Tags.SenderCompID);
			var targetId = message.Header.GetField(Tags.TargetCompID);
			var login = message.IsSetUsername() ? message.Username.Obj : null;
			var password = message.IsSetPassword() ? message.Password.Obj : null;

			this.LogInfo("Process logon from {0} to {1} for {2}.", senderId, targetId, login);

			// The logon is refused when SenderCompID and Username differ by CompareInv; a missing
			// Username leaves login null here. The refusal is a Logout, and the session stays
			// unregistered.
			if (!senderId.CompareInv(login)) {
				this.LogWarn("Sender and login are different.");

				var logout = new Logout { Text = new Text("Logon message format error.") };
				logout.Header.SetField(new SenderCompID(senderId));
				logout.Header.SetField(new TargetCompID(targetId));
				session.Send(logout);
				return;
			}

			lock (_sessions.SyncRoot) {
				// A session whose connection has already closed must not be registered. Its
				// ConnectionClosed handler may have run while Id was still null, and then nothing
				// would remove the entry.
				if (session.IsClosed) {
					this.LogWarn("Connection for session {0:X} was lost.", session.GetHashCode());
					return;
				}

				session.Id = new ClientId(senderId, targetId);
				this.LogInfo("Session {0:X} for {1} created.", session.GetHashCode(), session.Id);
				_sessions.Add(session.Id, session);
			}

			// No Logon reply is sent here; SendLogon and SendLogout are the methods that answer a
			// logon.
			this.Login.SafeInvoke(session.Id, login, password);
		}

		/// <summary>
		/// Обработать запрос на выход.
		/// </summary>
		private void ProcessLogout(FixSession client, global::QuickFix.FIX44.Logout message) {
			// A Logout from a connection that never logged on is ignored without a reply.
			if (client.Id == null)
				return;

			var text = message.IsSetText() ? message.Text.Obj : string.Empty;

			this.LogInfo("Process logout for {0} msg {1}.", client.Id, text);
			// The session stays in _sessions after this and is removed only when its connection
			// closes.
			this.Logout.SafeInvoke(client.Id);

			client.Send(new Logout());
		}

		/// <summary>
		/// Обработать запрос сердцебиения.
		/// </summary>
		private void ProcessHeartbet(FixSession client, Heartbeat message) {
			// Heartbeats are only logged and nothing is sent back.
			if (message.IsSetTestReqID()) {
				this.LogInfo("Process heartbeat from {0} id {1}.", client.Id, message.TestReqID.Obj);
				return;
			}

			this.LogInfo("Process heartbeat from {0}.", client.Id);
		}

		/// <summary>
		/// Обработать запрос проверки связи.
		/// </summary>
		private void ProcessTestRequest(FixSession client, TestRequest message) {
			this.LogInfo("Process testrequest from {0} id {1}.", client.Id, message.TestReqID.Obj);
			// Echoes the request's TestReqID in a Heartbeat, which is the answer FIX expects to a
			// TestRequest.
			var heartbeat = new Heartbeat { TestReqID = new TestReqID(message.TestReqID.Obj) };
			client.Send(heartbeat);
		}

		/// <summary>
		/// Обработать запрос списка инструментов.
		/// </summary>
		private void ProcessSecurityListRequest(FixSession client, SecurityListRequest fixMessage) {
			// A missing SecurityReqID, Symbol or SecurityExchange becomes an empty string. A
			// request carrying only Symbol "ABC" yields Id "", Code "ABC" and Exchange "".
			var request = new SecurityListReq {
				Client = client.Id,
				Id = fixMessage.IsSetSecurityReqID() ? fixMessage.SecurityReqID.Obj : string.Empty,
				Filter = new SecurityFilter {
					Code = fixMessage.IsSetSymbol() ? fixMessage.Symbol.Obj : string.Empty,
					Exchange = fixMessage.IsSetSecurityExchange() ? fixMessage.SecurityExchange.Obj : string.Empty,
				}
			};

			this.LogInfo("Process request securities from {0} filter {1}.", request.Client, request.Filter);
			this.SecurityListRequest.SafeInvoke(request);
		}

		/// <summary>
		/// Обработать запрос позиций.
		/// </summary>
		private void ProcessRequestForPositions(FixSession client, RequestForPositions fixMessage) {
			// An Account that is absent or only whitespace falls back to the session's
			// SenderCompID, so a request without Account asks for the logged-on client's own
			// positions.
			var request = new PositionsReq {
				Client = client.Id,
				Account = fixMessage.IsSetAccount() && !string.IsNullOrWhiteSpace(fixMessage.Account.Obj) ? fixMessage.Account.Obj : client.Id.SenderId,
			};

			this.LogInfo("Process request positions from {0} filter {1}.", request.Client, request.Account);
			this.RequestForPositions.SafeInvoke(request);
		}

		/// <summary>
		/// Обработать запрос заявок.
		/// </summary>
		private void ProcessOrderMassStatusRequest(FixSession client, OrderMassStatusRequest fixMessage) {
			// The account always comes from the session's SenderCompID, and no Account field of
			// the message is read. RequestId stays null when MassStatusReqID is absent.
			var request = new OrderReq {
				Client = client.Id,
				RequestId = fixMessage.IsSetMassStatusReqID() ? fixMessage.MassStatusReqID.Obj : null,
				Account = client.Id.SenderId,
			};

			this.LogInfo("Process request orders from {0} filter {1}/{2}.", request.Client, request.Account, request.RequestId);
			this.OrderMassStatusRequest.SafeInvoke(request);
		}

		/// <summary>
		/// Обработать запрос котировок.
		/// </summary>
		private void ProcessMarketDataRequest(FixSession client, MarketDataRequest fixMessage) {
			// NoRelatedSym is the number of symbol groups. Zero is answered with a Reject and
			// raises no event, because the loop below then has nothing to iterate.
			var count = fixMessage.IsSetNoRelatedSym() ? fixMessage.NoRelatedSym.Obj : 0;

			if (count == 0) {
				this.LogWarn("Process request marketdata from {0} error '{1}'.", client.Id, "No symbol requested.");

				var reject = new Reject { Text = new Text(("No symbol requested.")) };
				client.Send(reject);
			}

			// QuickFIX numbers groups from 1, hence the 1..count range. One MarketDataReq is
			// raised per symbol, all sharing the same MDReqID.
			for (var i = 1; i <= count; i++) {
				var symbolGroup = (MarketDataRequest.NoRelatedSymGroup)fixMessage.GetGroup(i, Tags.NoRelatedSym);

				var request = new MarketDataReq {
					Client = client.Id,
					RequestId = fixMessage.IsSetMDReqID() ? fixMessage.MDReqID.Obj : null,
					Filter = new SecurityFilter {
						Code = symbolGroup.IsSetSymbol() ? symbolGroup.Symbol.Obj : null,
						Exchange = symbolGroup.IsSetSecurityExchange() ? symbolGroup.SecurityExchange.Obj : null,
					}
				};

				// Entry types belong to the whole message, so every symbol's request gets the same
				// flags. With two symbols and entry types BID and TRADE, two events are raised,
				// each with IsBestPrices and IsTrades true and IsMarketDepths false. Entry types
				// not listed in the switch set no flag.
				var typesCount = fixMessage.IsSetNoMDEntryTypes() ? fixMessage.NoMDEntryTypes.Obj : 0;

				for (var j = 1; j <= typesCount; j++) {
					var typesGroup = (MarketDataRequest.NoMDEntryTypesGroup)fixMessage.GetGroup(j, Tags.NoMDEntryTypes);

					switch (typesGroup.MDEntryType.Obj) {
						case MDEntryType.BID:
						case MDEntryType.OFFER:
							request.IsBestPrices = true;
							break;
						case 'J':
							request.IsMarketDepths = true;
							break;
						case MDEntryType.TRADE:
							request.IsTrades = true;
							break;
					}
				}

				this.LogInfo("Process request marketdata from {0} filter {1}/{2}/{3}/{4}/{5}.", client.Id, request.RequestId, request.Filter, request.IsTrades, request.IsBestPrices, request.IsMarketDepths);
				this.MarketDataRequest.SafeInvoke(request);
			}
		}

		/// <summary>
		/// Обработать запрос регистрации заявки.
		/// </summary>
		private void ProcessNewOrderSingle(FixSession client, NewOrderSingle fixMessage) {
			// SecurityId is built as "Symbol@Exchange", for example "ABC@XYZ". ToLong converts
			// ClOrdID into UserExtId, which Send(Order) later returns as OrigClOrdID. ComplianceID
			// carries the OCO group and AgreementID the route, the same fields Send(Order) writes
			// back.
			var request = new OrderRegisterReq {
				Client = client.Id,
				Order = new Order {
					AccountID = fixMessage.Account.Obj,
					SecurityId = string.Format("{0}@{1}", fixMessage.Symbol.Obj, fixMessage.SecurityExchange.Obj),
					UserExtId = fixMessage.ClOrdID.Obj.ToLong(),

					Direction = fixMessage.ToDirection(),
					Type = fixMessage.GetOrderType(),
					Price = fixMessage.GetPrice(),
					QuantityToFill = fixMessage.GetVolume(),
					TriggerPrice = fixMessage.GetTriggerPrice(),
					State = OrderStates.Active,

					OCOGroup = fixMessage.IsSetComplianceID() ? fixMessage.ComplianceID.Obj : null,
					Route = fixMessage.IsSetAgreementID() ? fixMessage.AgreementID.Obj : null,
					ExpiryDate = fixMessage.GetExpiryDate(),
				}
			};

			this.LogInfo("Process {8} register {0} {1} for ({2}, {3}) {4} {5}/{6} {7}.", request.Order.Type, request.Order.UserExtId, request.Order.AccountID, request.Order.SecurityId, request.Order.Direction, request.Order.Price, request.Order.TriggerPrice, request.Order.QuantityToFill, request.Client);
			this.OrderRegisterRequest.SafeInvoke(request);
		}

		/// <summary>
		/// Обработать запрос на перемещение заявки.
		/// </summary>
		private void ProcessOrderCancelReplaceRequest(FixSession client, OrderCancelReplaceRequest fixMessage) {
			// OrigClOrdID names the order being replaced (OrderExtId) and ClOrdID names the new
			// one (Order.UserExtId). A move from client id 5 to 6 arrives as OrderExtId 5 and
			// UserExtId 6. Apart from that and the Pending state, the order is filled as in
			// ProcessNewOrderSingle.
			var request = new OrderMoveReq {
				Client = client.Id,
				OrderId = fixMessage.OrderID.Obj,
				OrderExtId = fixMessage.OrigClOrdID.Obj.ToLong(),
				Order = new Order {
					AccountID = fixMessage.Account.Obj,
					SecurityId = string.Format("{0}@{1}", fixMessage.Symbol.Obj, fixMessage.SecurityExchange.Obj),
					UserExtId = fixMessage.ClOrdID.Obj.ToLong(),

					Direction = fixMessage.ToDirection(),
					Type = fixMessage.GetOrderType(),
					Price = fixMessage.GetPrice(),
					QuantityToFill = fixMessage.GetVolume(),
					TriggerPrice = fixMessage.GetTriggerPrice(),
					State = OrderStates.Pending,

					OCOGroup = fixMessage.IsSetComplianceID() ? fixMessage.ComplianceID.Obj : null,
					Route = fixMessage.IsSetAgreementID() ? fixMessage.AgreementID.Obj : null,
					ExpiryDate = fixMessage.GetExpiryDate(),
				}
			};

			this.LogInfo("Process {10} replace {0} {8}/{9} to {1} for ({2}, {3}) {4} {5}/{6} {7}.", request.Order.Type, request.Order.UserExtId, request.Order.AccountID, request.Order.SecurityId, request.Order.Direction, request.Order.Price, request.Order.TriggerPrice, request.Order.QuantityToFill, request.OrderExtId, request.OrderId, request.Client);
			this.OrderMoveRequest.SafeInvoke(request);
		}

		/// <summary>
		/// Обработать запрос на отмену заявки.
		/// </summary>
		private void ProcessOrderCancelRequest(FixSession client, OrderCancelRequest fixMessage) {
			// A cancel identifies the order by OrigClOrdID and OrderID. No price or trigger price
			// is read, so they keep their default values, and the log line below prints those
			// defaults.
			var request = new OrderCancelReq {
				Client = client.Id,
				Order = new Order {
					AccountID =  fixMessage.Account.Obj,
					SecurityId = string.Format("{0}@{1}", fixMessage.Symbol.Obj, fixMessage.SecurityExchange.Obj),
					UserExtId = fixMessage.OrigClOrdID.Obj.ToLong(),
					Id = fixMessage.OrderID.Obj,

					Direction = fixMessage.ToDirection(),
					Type = fixMessage.GetOrderType(),
					QuantityToFill = fixMessage.GetVolume(),
					State = OrderStates.PendingCancel,

					OCOGroup = fixMessage.IsSetComplianceID() ? fixMessage.ComplianceID.Obj : null,
				}
			};

			this.LogInfo("Process {8} cancel {0} order {1} for ({2}, {3}) {4} {5}/{6} volume {7}.", request.Order.Type, request.Order.UserExtId, request.Order.AccountID, request.Order.SecurityId, request.Order.Direction, request.Order.Price, request.Order.TriggerPrice, request.Order.QuantityToFill, request.Client);
			this.OrderCancelRequest.SafeInvoke(request);
		}

		/// <summary>
		/// Отправить инструменты.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="id">Идентификатор запроса.</param>
		/// <param name="securities">Коллекция инструментов.</param>
		public void Send(ClientId client, string id, IEnumerable<Security> securities) {
			// Turns the sequence into an array once, so it is enumerated a single time for both
			// the count and the loop; an array is used as is.
			var secs = securities as Security[] ?? securities.ToArray();
			this.LogInfo("Send to {0} securities count {1}.", client, secs.Length);

			// Every Send overload looks the session up first, and TryGetSession throws for an
			// unknown client, so then nothing is built or sent.
			var session = this.TryGetSession(client);

			var msg = new SecurityList { SecurityReqID = new SecurityReqID(id), };

			foreach (var security in secs) {
				this.LogDebug("Send to {0} security {1}.", client, security);

				// Adds one group per security. TickCost travels in MarginRatio and TickSize in
				// RoundLot, and the receiving side has to read them the same way.
				msg.AddGroup(new SecurityList.NoRelatedSymGroup {
					Symbol = new Symbol(security.Code),
					SecurityExchange = new SecurityExchange(security.Exchange),
					SecurityDesc = new SecurityDesc(security.Instrument),
					SecurityType = security.ToSecurityType(),
					MarginRatio = new MarginRatio(security.TickCost),
					RoundLot = new RoundLot(security.TickSize),
				});
			}

			session.Send(msg);
		}

		/// <summary>
		/// Отправить котировку.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="security">Инструмент.</param>
		public void Send(ClientId client, Security security) {
			this.LogDebug("Send to {0} security change {1}.", client, security);

			var session = this.TryGetSession(client);

			// Builds one snapshot with five entries: best offer and best bid with price and size,
			// then MaxPrice, MinPrice and OpenInterest under entry types N, O and C, each placed
			// in the price field.
			var msg = new MarketDataSnapshotFullRefresh {
				Symbol = new Symbol(security.Code),
				SecurityExchange = new SecurityExchange(security.Exchange),
			};

			msg.AddGroup(new MarketDataSnapshotFullRefresh.NoMDEntriesGroup {
				MDEntryPositionNo = new MDEntryPositionNo(-1),
				MDEntryType = new MDEntryType(MDEntryType.OFFER),
				MDEntryPx = new MDEntryPx(security.BestAskPrice),
				MDEntrySize = new MDEntrySize(security.BestAskVolume),
			});

			msg.AddGroup(new MarketDataSnapshotFullRefresh.NoMDEntriesGroup {
				MDEntryPositionNo = new MDEntryPositionNo(-1),
				MDEntryType = new MDEntryType(MDEntryType.BID),
				MDEntryPx = new MDEntryPx(security.BestBidPrice),
				MDEntrySize = new MDEntrySize(security.BestBidVolume),
			});

			msg.AddGroup(new MarketDataSnapshotFullRefresh.NoMDEntriesGroup {
				MDEntryType = new MDEntryType('N'),
				MDEntryPx = new MDEntryPx(security.MaxPrice),
			});

			msg.AddGroup(new MarketDataSnapshotFullRefresh.NoMDEntriesGroup {
				MDEntryType = new MDEntryType('O'),
				MDEntryPx = new MDEntryPx(security.MinPrice),
			});

			msg.AddGroup(new MarketDataSnapshotFullRefresh.NoMDEntriesGroup {
				MDEntryType = new MDEntryType('C'),
				MDEntryPx = new MDEntryPx(security.OpenInterest),
			});

			session.Send(msg);
		}

		/// <summary>
		/// Отправить портфель.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="portfolio">Портфель.</param>
		public void Send(ClientId client, Portfolio portfolio) {
			this.LogDebug("Send to {0} portfolio {1}.", client, portfolio);

			var session = this.TryGetSession(client);

			var msg = new PositionReport {
				Account = new Account(portfolio.AccountID),
				SecurityType = new SecurityType(string.IsNullOrWhiteSpace(portfolio.DepoName) ? "FUT" : "CS"),
			};

			if (!string.IsNullOrWhiteSpace(portfolio.DepoName))
				msg.SecurityExchange = new SecurityExchange(portfolio.DepoName);

			// Each portfolio value goes into its own amount group under the code shown; the
			// receiver tells the values apart only by these codes.
			msg.SafeAddAmtGroup("SMTM", portfolio.Balance);
			msg.SafeAddAmtGroup("IMTM", portfolio.ClosedPnL);
			msg.SafeAddAmtGroup("TVAR", portfolio.OpenPnL);
			msg.SafeAddAmtGroup("CPN", portfolio.Commission);
			msg.SafeAddAmtGroup("BMAR", portfolio.BlockedMargin);
			msg.SafeAddAmtGroup("BPWR", portfolio.BalancePower);
			msg.SafeAddAmtGroup("LEVE", portfolio.Leverage);

			session.Send(msg);
		}

		/// <summary>
		/// Отправить позицию.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="position">Позиция.</param>
		public void Send(ClientId client, Position position) {
			this.LogDebug("Send to {0} position {1}.", client, position);

			var session = this.TryGetSession(client);

			var msg = new PositionReport {
				Account = new Account(position.ToAccountId()),
				Symbol = new Symbol(position.ToSecurityCode()),
				SecurityExchange = new SecurityExchange(position.ToSecurityExchange()),
			};
			
			// Position quantities follow the same pattern as the portfolio amounts, one position
			// group per value under the codes shown.
			msg.SafeAddPosGroup("EP", position.Volume);
			msg.SafeAddPosGroup("SOD", position.OpenVolume);
			msg.SafeAddPosGroup("RPnL", position.RealizedPnL);
			msg.SafeAddPosGroup("UPnL", position.UnrealizedPnL);
			msg.SafeAddPosGroup("AvgP", position.AveragePrice);

			session.Send(msg);
		}

		/// <summary>
		/// Отправить статус заявки без ошибки.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="order">Заявка.</param>
		public void Send(ClientId client, Order order) {
			this.LogInfo("Send to {0} order {1}.", client, order);

			var session = this.TryGetSession(client);

			// CumQty is QuantityToFill minus Unfilled: an order for 10 with 3 unfilled reports
			// OrderQty 10, LeavesQty 3 and CumQty 7. OrigClOrdID returns UserExtId through
			// ToInvString, matching the ClOrdID the client sent.
			var msg = new ExecutionReport {
				ExecType = order.ToExecutionType(),
				TransactTime = new TransactTime(order.Time),
				Account = new Account(order.ToAccountId()),
				Symbol = new Symbol(order.ToSecurityCode()),
				SecurityExchange = new SecurityExchange(order.ToSecurityExchange()),
				OrigClOrdID = new OrigClOrdID(order.UserExtId.ToInvString()),
				OrderID = new OrderID(order.Id),
				Side = order.ToDirection(),
				OrdType = order.ToOrderType(),
				Price = new QuickFix.Fields.Price(order.Price),
				StopPx = new StopPx(order.TriggerPrice),
				OrderQty = new OrderQty(order.QuantityToFill),
				LeavesQty = new LeavesQty(order.Unfilled),
				CumQty = new CumQty(order.QuantityToFill - order.Unfilled),
			};

			// ComplianceID and AgreementID are set only when present, the same fields the incoming
			// order handlers read them from.
			if (order.OCOGroup != null)
				msg.ComplianceID = new ComplianceID(order.OCOGroup);

			if (order.Route != null)
				msg.AgreementID = new AgreementID(order.Route);

			session.Send(msg);
		}

		/// <summary>
		/// Отправить информацию об ошибке статуса заявки.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="order">Заявка.</param>
		/// <param name="error">Информация об ошибке.</param>
		public void Send(ClientId client, Order order, string error) {
			this.LogInfo("Send to {0} order {1} error {2}.", client, order, error);

			var session = this.TryGetSession(client);

			// The rejection report holds only the exec type, the client's order id and the error
			// text; account, symbol and quantities are not sent.
			var msg = new ExecutionReport {
				ExecType = new ExecType(ExecType.REJECTED),
				OrigClOrdID = new OrigClOrdID(order.UserExtId.ToInvString()),
				Text = new Text(error),
			};

			session.Send(msg);
		}

		/// <summary>
		/// Отправить информацию об исполнении.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="trade">Мои сделки.</param>
		public void Send(ClientId client, MyTrade trade) {
			this.LogInfo("Send to {0} mytrade {1}.", client, trade);

			var session = this.TryGetSession(client);

			// ClOrdID and OrigClOrdID both carry the same value from ToExtId, and LastPx and
			// LastQty give this fill's price and volume.
			var msg = new ExecutionReport {
				ExecType = new ExecType('F'),
				TransactTime = new TransactTime(trade.Time),
				Account = new Account(trade.ToAccountId()),
				Symbol = new Symbol(trade.ToSecurityCode()),
				SecurityExchange = new SecurityExchange(trade.ToSecurityExchange()),
				ClOrdID = new ClOrdID(trade.ToExtId()),
				OrigClOrdID = new OrigClOrdID(trade.ToExtId()),
				OrderID = new OrderID(trade.Order.Id),
				ExecID = new ExecID(trade.Id),
				Side = trade.Order.ToDirection(),
				OrdType = trade.Order.ToOrderType(),
				LastPx = new LastPx(trade.Price),
				LastQty = new LastQty(trade.Volume),
			};

			session.Send(msg);
		}

		/// <summary>
		/// Отправить последнюю сделку.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="trade">Сделка.</param>
		public void Send(ClientId client, Trade trade) {
			this.LogDebug("Send to {0} trade {1}.", client, trade);

			var session = this.TryGetSession(client);

			var msg = new MarketDataSnapshotFullRefresh {
				Symbol = new Symbol(trade.Security.Code),
				SecurityExchange = new SecurityExchange(trade.Security.Exchange),
			};

			// Sends a single trade entry. Date and time both come from trade.Time, QuoteEntryID
			// carries the trade id, and MDEntryOriginator carries the name of the order direction.
			msg.AddGroup(new MarketDataSnapshotFullRefresh.NoMDEntriesGroup {
				MDEntryDate = new MDEntryDate(trade.Time.Date),
				MDEntryTime = new MDEntryTime(trade.Time),
				MDEntryType = new MDEntryType(MDEntryType.TRADE),
				QuoteEntryID = new QuoteEntryID(trade.Id.ToInvString()),
				MDEntryPx = new MDEntryPx(trade.Price),
				MDEntrySize = new MDEntrySize(trade.Volume),
				MDEntryOriginator = new MDEntryOriginator(trade.OrderDirection.ToString()),
			});

			session.Send(msg);
		}

		/// <summary>
		/// Отправить стакан.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="security">Инструмент.</param>
		/// <param name="depths">Стакан.</param>
		public void Send(ClientId client, Security security, IEnumerable<MarketDepth> depths) {
			this.LogDebug("Send to {0} depths.", client);

			var session = this.TryGetSession(client);

			var msg = new MarketDataSnapshotFullRefresh {
				Symbol = new Symbol(security.Code),
				SecurityExchange = new SecurityExchange(security.Exchange),
			};

			// Adds one entry per depth level, all in one snapshot, and ToType picks each entry's
			// type. An empty sequence still sends a snapshot with no entries.
			foreach (var depth in depths) {
				msg.AddGroup(new MarketDataSnapshotFullRefresh.NoMDEntriesGroup {
					MDEntryDate = new MDEntryDate(depth.Time.Date),
					MDEntryTime = new MDEntryTime(depth.Time),
					MDEntryType = depth.ToType(),
					MDEntryPx = new MDEntryPx(depth.Price),
					MDEntrySize = new MDEntrySize(depth.Volume),
				});
			}

			session.Send(msg);
		}

		/// <summary>
		/// Отправить лучшую котировку.
		/// </summary>
		/// <param name="client">Идентификатор клиента.</param>
		/// <param name="depth">Очередь.</param>
		public void Send(ClientId client, MarketDepth depth) {
			this.LogDebug("Send to {0} best bid/ask {1}.", client, depth);

			var session = this.TryGetSession(client);

			var msg = new MarketDataSnapshotFullRefresh {
				Symbol = new Symbol(depth.Security.Code),
				SecurityExchange = new SecurityExchange(depth.Security.Exchange),
			};

			// Uses the same entry layout as the depth snapshot, plus MDEntryPositionNo -1 as in
			// the best bid and offer entries of Send(Security).
			msg.AddGroup(new MarketDataSnapshotFullRefresh.NoMDEntriesGroup {
				MDEntryDate = new MDEntryDate(depth.Time.Date),
				MDEntryTime = new MDEntryTime(depth.Time),
				MDEntryPositionNo = new MDEntryPositionNo(-1),
				MDEntryType = depth.ToType(),
				MDEntryPx = new MDEntryPx(depth.Price),
				MDEntrySize = new MDEntrySize(depth.Volume),
			});

			session.Send(msg);
		}

		/// <summary>
		/// Отправить ошибку подписки.
		/// </summary>
		/// <param name="client">Клиент.</param>
		/// <param name="error">Ошибка.</param>
		/// <param name="requestId">Идентификатор запроса.</param>
		public void Send(ClientId client, string requestId, string error) {
			this.LogDebug("Send to {0} MD request {1} reject {2}.", client, requestId, error);

			var session = this.TryGetSession(client);

			// Rejects the market data request named by requestId with reason code 3 and the error
			// text as given.
			var msg = new MarketDataRequestReject { MDReqID = new MDReqID(requestId), MDReqRejReason = new MDReqRejReason('3'), Text = new Text(error) };
			session.Send(msg);
		}

		/// <summary>
		/// Отправить новость.
		/// </summary>
		/// <param name="client">Клиент.</param>
		/// <param name="news">Новость.</param>
		public void Send(ClientId client, OBVENO.DataFeedsCore.News news) {
			this.LogDebug("Send to {0} news {1}.", client, news);

			var session = this.TryGetSession(client);

			var msg = new QuickFix.FIX44.News {
				OrigTime = new OrigTime(news.Time),
				Headline = new Headline(news.Title),
				Urgency = news.ToUrgency(),
			};

			// URLLink and the text line group are added only for values that are not blank.
			if (!string.IsNullOrWhiteSpace(news.Source))
				msg.URLLink = new URLLink(news.Source);

			if (!string.IsNullOrWhiteSpace(news.Text))
				msg.AddGroup(new QuickFix.FIX44.News.LinesOfTextGroup {
					Text = new Text(news.Text),
				});

			session.Send(msg);
		}

		/// <summary>
		/// Отправить запрос авторизация при старте соединения.
		/// </summary>
		/// <param name="client">Клиент.</param>
		public void SendLogon(ClientId client) {
			// Looks for another registered session with the same sender and target ids but an id
			// not equal to client, that is, an earlier logon of the same pair that is still
			// registered.
			var outdated = _sessions.Sync(c => c.Values.FirstOrDefault(s => s.Id != client && s.Id.SenderId.CompareInv(client.SenderId) && s.Id.TargetId.CompareInv(client.TargetId)));

			if (outdated != null) {
				this.LogWarn("Closing old session {0:X} for {1}.", outdated.GetHashCode(), outdated.Id);
				// The old session only receives a Logout; it stays in _sessions until its own
				// connection closes.
				outdated.Send(new Logout { Text = new Text("Session is outdated.") });
			}

			this.LogInfo("Send logon for {0}.", client);

			// The Logon reply goes to the session registered for client, and the call throws if
			// there is none.
			var session = this.TryGetSession(client);
			session.Send(new Logon());
		}

		/// <summary>
		/// Отправить разрыва соединения.
		/// </summary>
		public void SendLogout(ClientId client, string message) {
			this.LogInfo("Send logout {0}: {1}.", client, message);

			var session = this.TryGetSession(client);
			// Logout is raised before the message is sent, and the session stays registered until
			// its connection closes.
			this.Logout.SafeInvoke(session.Id);

			var msg = new Logout { Text = new Text(message) };
			session.Send(msg);
		}

		/// <summary>
		/// Forwards session errors to this server's Error event. It is a named method so that the
		/// ConnectionClosed handler can unsubscribe it.
		/// </summary>
		private void RaiseError(Exception exception) {
			this.Error.SafeInvoke(exception);
		}

		/// <summary>
		/// Попытаться найти сессию по идентификатору клиента.
		/// </summary>
		/// <param name="id">Идентификатор клиента.</param>
		/// <returns>Сессия или <see langword="null"/>.</returns>
		private FixSession TryGetSession(ClientId id) {
			var session = _sessions.TryGetValue(id);

			if (session != null)
				return session;

			// This method never returns null. A missing session raises Logout for the id and then
			// throws InvalidOperationException, which aborts the calling Send.
			this.LogError("Session for {0} not found. Undo all subscriptions.", id);
			this.Logout.SafeInvoke(id);
			throw new InvalidOperationException($"Для клиента {id} не найдена активная сессия.");
		}

		public override string ToString() => "FIX";
	}
}
