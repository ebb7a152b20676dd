/*
 * Connects to a trading server over a WebSocket and exposes it through IDataFeedConnector,
 * exchanging ClientMsg and ServerMsg objects serialized with protobuf-net. Connect wires the
 * socket callbacks; once the socket opens, a background Listener thread starts and a Logon is
 * sent, and each received frame is deserialized into _queue, which only that thread drains.
 * Listener hands every part of a ServerMsg to a handler, and the handlers keep the dictionaries of
 * securities, portfolios, positions, orders and own trades in step and raise the matching events.
 * Trading calls take client ids from CqgMsgHelper.GetNextIndex and store orders in _ordersExtIndex
 * and _ordersToAdd before sending, so later status or reject messages can be matched and sorted
 * into new or changed. A socket error starts a timer that calls Connect again, and the next logon
 * result stops that timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Logging;
using DataFeedsCore;
using ProtoBuf;
using SuperSocket.ClientEngine;
using WebAPI_1;
using WebSocket4Net;
using Order = DataFeedsCore.Order;
using Trade = DataFeedsCore.Trade;

namespace Obveno.CqgConnector
{
    public class CqgConnector : ILoggerSource, IDataFeedConnector
    {
        #region Fields

        /// <summary>
        /// Filled by the socket's DataReceived callback and drained only by the Listener thread, so
        /// all message handlers run on that one thread, in the order the frames arrived.
        /// </summary>
        private readonly BlockingCollection<ServerMsg> _queue = new BlockingCollection<ServerMsg>();
        /// <summary>
        /// Created by StartAutoReconnect and disposed by StopAutoReconnect; both do so under
        /// _reconnectLocker, and it is set only while IsReconnecting is true.
        /// </summary>
        private Timer _reconnectTimer;
        /// <summary>
        /// Set by Connect and cleared by the Closed handler, while trading calls from other threads
        /// read it, which is why it is volatile.
        /// </summary>
        private volatile WebSocket _ws;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Set when the socket opens and cleared when it closes; Connect refuses to run while it is
        /// set, so a new connection can start only after the previous Closed handler has finished.
        /// </summary>
        private Thread _thread;
        private volatile bool _isConnected;
        /// <summary>
        /// Message timestamps arrive as millisecond offsets and are added to this value; for
        /// example, a status_utc_time of 1500 becomes this time plus 1.5 seconds.
        /// </summary>
        private DateTime _baseTime; // this logon success message time
        private Action<Exception> _errorEvent;
        private Action _logonSuccessEvent;
        private Action _onLineEvent;
        private Action _disconnectedEvent;
        private Action<IEnumerable<MyTrade>> _myTradeEvent;
        private Action<IEnumerable<Order>> _orderEvent;
        private Action<IEnumerable<Position>> _positionEvent;
        private Action<IEnumerable<Portfolio>> _portfolioEvent;
        private Action<IEnumerable<Security>> _securityEvent;
        private Action<Order> _orderChangedEvent;
        private Action<string, Order> _orderRegFailedEvent;
        private Action<string, Order> _orderCancelFailedEvent;
        private Action<IEnumerable<Portfolio>> _portfoliosChangedEvent;
        private Action<IEnumerable<Position>> _positionsChangedEvent;
        private Action<MarketDepth> _bestBidAskUpdateEvent;
        private Action<IEnumerable<MarketDepth>> _marketDepthUpdatesEvent;
        private Action<IEnumerable<Trade>> _newTradeEvent;
        private Action<SecurityFilter, Exception, IEnumerable<Security>> _searchSecurityEvent;
        private Action<Security, Exception> _registerSecurityResultEvent;
        private Action<DemoCredentials, Exception> _newDemoCredentialsEvent;
        private Action _sourceNameChangedEvent;
        private string _address;
        private int _port;
        private string _login;
        private string _password;
        private bool _onlyObtainDemoCredentials;
        private bool _marketDataStreamEnabled;
        private TimeSpan _reconnectPeriod;
        private bool _isReconnecting;
        /// <summary>
        /// Keyed by server contract id and filled only by ExecContractMetadata, which also writes
        /// the reverse entry into _contractIds, so the two maps always hold the same securities.
        /// </summary>
        private readonly Dictionary<uint, Security> _securities = new Dictionary<uint, Security>();
        /// <summary>
        /// Keyed by the server account id taken from accounts reports; GetAccountId searches it in
        /// reverse to turn a Portfolio back into an id.
        /// </summary>
        private readonly Dictionary<int, Portfolio> _portfolios = new Dictionary<int, Portfolio>();
        /// <summary>
        /// One position per (account id, contract id) pair, shared by position status messages,
        /// own-trade processing and quote refreshes.
        /// </summary>
        private readonly Dictionary<Tuple<int, uint>, CqgPositionInfo> _positions = new Dictionary<Tuple<int, uint>, CqgPositionInfo>();
        /// <summary>
        /// Securities whose market data was requested; quote and trade updates for any other
        /// security are dropped by UpdateQuotes, RefreshQuotes and AddTrade.
        /// </summary>
        private readonly HashSet<Security> _subscriptions = new HashSet<Security>();
        /// <summary>
        /// Reverse of _securities, used to put contract ids into outgoing requests; GetSecId treats
        /// a missing entry, read as 0, as an error.
        /// </summary>
        private readonly Dictionary<Security, uint> _contractIds = new Dictionary<Security, uint>();
        /// <summary>
        /// Pending symbol searches keyed by the information request id, so each symbol resolution
        /// report can be matched to the filter that asked for it.
        /// </summary>
        private readonly Dictionary<long, SearchSecurity> _securitiesReqs = new Dictionary<long, SearchSecurity>();
        /// <summary>
        /// Orders keyed by client order id (ExtId); CancelOrder also stores the order under its
        /// cancel request id, so a reject that carries that id still finds it.
        /// </summary>
        private readonly Dictionary<long, Order> _ordersExtIndex = new Dictionary<long, Order>();
        /// <summary>
        /// Own trades keyed by server trade id, so a trade that is reported again reuses the
        /// MyTrade object made the first time.
        /// </summary>
        private readonly Dictionary<string, MyTrade> _myTradesIndex = new Dictionary<string, MyTrade>();
        /// <summary>
        /// Orders already sent but not yet seen in any status or reject. Removal from this set is
        /// what marks a server message as the first one for an order. Trading threads add to it and
        /// the listener thread removes from it, so every access takes a lock on the set.
        /// </summary>
        private readonly HashSet<Order> _ordersToAdd = new HashSet<Order>();
        /// <summary>
        /// Collects BID and ASK depth quotes between StartTransaction and CommitTransaction and
        /// hands the aggregated depths to OnMarketDepthsUpdate, registered in the constructor.
        /// </summary>
        private readonly DepthTracker _depthTracker = new DepthTracker();
        /// <summary>
        /// Demo credential requests in the order they were sent; each result from the server is
        /// matched to the oldest waiting request.
        /// </summary>
        private readonly Queue<DemoCredentials> _obtainQueue = new Queue<DemoCredentials>();
        /// <summary>
        /// Guards the IsReconnecting check and the timer swap, so two threads cannot start or stop
        /// reconnecting at the same time.
        /// </summary>
        private readonly object _reconnectLocker = new object();

        #endregion

        #region Ctor

        /// <summary>
        /// Sets the default connection values, enables the market data stream, sets a 60-second
        /// reconnect period, and links the depth tracker's aggregated output to the
        /// MarketDepthsUpdate event.
        /// </summary>
        public CqgConnector()
        {
            Address = Ccs.co;
            Port = 443;
            Login = string.Empty;
            Password = string.Empty;
            ReconnectPeriod = TimeSpan.FromSeconds(60);
            MarketDataStreamEnabled = true;
            // Without this registration, depth quotes would be collected by the tracker but never
            // reach MarketDepthsUpdate subscribers.
            _depthTracker.RegAgregateAction(OnMarketDepthsUpdate);
        }

        #endregion

        #region Public properties

        public string Address
        {
            get => _address;
            set => _address = value;
        }

        public int Port
        {
            get => _port;
            set => _port = value;
        }

        public string Login
        {
            get => _login;
            set => _login = value;
        }

        public string Password
        {
            get => _password;
            set => _password = value;
        }

        public bool OnlyObtainDemoCredentials
        {
            get => _onlyObtainDemoCredentials;
            set => _onlyObtainDemoCredentials = value;
        }

        #endregion

        #region IDataFeedConnector

        #region Public properties
        public IEnumerable<Security> Securities => _securities.SyncGet(v => v.Value);
        public IEnumerable<Portfolio> Portfolios => _portfolios.SyncGet(v => v.Value);
        public IEnumerable<Order> Orders => _ordersExtIndex.SyncGet(v => v.Value);
        public IEnumerable<MyTrade> MyTrades => _myTradesIndex.SyncGet(v => v.Value);
        /// <summary>
        /// Positions are kept wrapped in CqgPositionInfo, so this exposes only the Position inside
        /// each wrapper.
        /// </summary>
        public IEnumerable<Position> Positions => _positions.SyncGet(v => v.Value.Position);

        /// <summary>
        /// Fixed capability flags that callers read; nothing else in this class uses them.
        /// </summary>
        public bool IsSupportedServerOCO => false;
        public bool IsSupportedStopOrders => true;
        public bool IsSupportedTradingFunctions => true;
        public bool IsSupporedOrdersCountData => false;
        public bool IsSupportedRussianMarket => false;
        public bool IsSupportedAmericanFutures => true;
        public bool MarketDataStreamEnabled { get => _marketDataStreamEnabled; set => _marketDataStreamEnabled = value; }
        public bool IsConnected => _isConnected;
        #endregion

        #region Private time bases functions

        /// <summary>
        /// Raises Connected or Disconnected only when the status actually changes, so a second call
        /// with the same value does nothing. It is set true by a successful logon, or straight
        /// after opening in demo-credentials-only mode, and set false by the Closed handler.
        /// </summary>
        private void SetConnectionStatus(bool status)
        {
            if (_isConnected == status)
                return;

            _isConnected = status;

            if (_isConnected)
                _logonSuccessEvent.SafeInvoke();
            else
                _disconnectedEvent.SafeInvoke();
        }

        #endregion

        #region Reconnect support

        public TimeSpan ReconnectPeriod
        {
            get => _reconnectPeriod;
            set => _reconnectPeriod = value;
        }

        /// <summary>
        /// The setter is called only inside _reconnectLocker, from StartAutoReconnect and
        /// StopAutoReconnect.
        /// </summary>
        public bool IsReconnecting { get => _isReconnecting; private set => _isReconnecting = value; }

        #endregion

        /// <summary>
        /// Every event below keeps its handlers in a private delegate field and is raised through
        /// SafeInvoke. Most are raised on the listener thread; failures found inside a trading call
        /// are raised on the caller's thread.
        /// </summary>
        public event Action<Exception> Error
        {
            add => _errorEvent += value;
            remove => _errorEvent -= value;
        }

        public event Action Connected
        {
            add => _logonSuccessEvent += value;
            remove => _logonSuccessEvent -= value;
        }

        public event Action OnLine
        {
            add => _onLineEvent += value;
            remove => _onLineEvent -= value;
        }

        public event Action Disconnected
        {
            add => _disconnectedEvent += value;
            remove => _disconnectedEvent -= value;
        }

        public event Action<IEnumerable<MyTrade>> NewMyTrades
        {
            add => _myTradeEvent += value;
            remove => _myTradeEvent -= value;
        }

        public event Action<IEnumerable<Order>> NewOrders
        {
            add => _orderEvent += value;
            remove => _orderEvent -= value;
        }

        public event Action<IEnumerable<Position>> NewPositions
        {
            add => _positionEvent += value;
            remove => _positionEvent -= value;
        }

        public event Action<IEnumerable<Portfolio>> NewPortfolios
        {
            add => _portfolioEvent += value;
            remove => _portfolioEvent -= value;
        }

        public event Action<IEnumerable<Security>> NewSecurities
        {
            add => _securityEvent += value;
            remove => _securityEvent -= value;
        }

        public event Action<Order> OrderChanged
        {
            add => _orderChangedEvent += value;
            remove => _orderChangedEvent -= value;
        }
        public event Action<string, Order> OrdersRegisterFailed
        {
            add => _orderRegFailedEvent += value;
            remove => _orderRegFailedEvent -= value;
        }

        public event Action<string, Order> OrdersCancelFailed
        {
            add => _orderCancelFailedEvent += value;
            remove => _orderCancelFailedEvent -= value;
        }

        public event Action<IEnumerable<Portfolio>> PortfoliosChanged
        {
            add => _portfoliosChangedEvent += value;
            remove => _portfoliosChangedEvent -= value;
        }

        public event Action<IEnumerable<Position>> PositionsChanged
        {
            add => _positionsChangedEvent += value;
            remove => _positionsChangedEvent -= value;
        }

        /// <summary>
        /// Raised only for subscribed securities, and only while MarketDataStreamEnabled is true.
        /// </summary>
        public event Action<MarketDepth> BestBidAskUpdates
        {
            add => _bestBidAskUpdateEvent += value;
            remove => _bestBidAskUpdateEvent -= value;
        }

        /// <summary>
        /// Raised by the depth tracker through OnMarketDepthsUpdate, at most once per real-time
        /// market data message that carries depth quotes.
        /// </summary>
        public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate
        {
            add => _marketDepthUpdatesEvent += value;
            remove => _marketDepthUpdatesEvent -= value;
        }

        public event Action<IEnumerable<Trade>> NewTrades
        {
            add => _newTradeEvent += value;
            remove => _newTradeEvent -= value;
        }

        public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult
        {
            add => _searchSecurityEvent += value;
            remove => _searchSecurityEvent -= value;
        }

        public event Action<Security, Exception> RegisterSecurityResult
        {
            add => _registerSecurityResultEvent += value;
            remove => _registerSecurityResultEvent -= value;
        }

        /// <summary>
        /// Raised once for each ObtainDemoCredentials request, either straight away with an
        /// exception when not connected, or later when the server's result arrives.
        /// </summary>
        public event Action<DemoCredentials, Exception> NewDemoCredentials
        {
            add => _newDemoCredentialsEvent += value;
            remove => _newDemoCredentialsEvent -= value;
        }

        public event Action SourceNameChanged
        {
            add => _sourceNameChangedEvent += value;
            remove => _sourceNameChangedEvent -= value;
        }

        #endregion

        #region Connection management
        /// <summary>
        /// Builds the address from Address and Port, creates a new socket, attaches its callbacks
        /// and starts an asynchronous open. The logon itself is sent from the Opened callback. Both
        /// users and the reconnect timer call this method.
        /// </summary>
        public void Connect()
        {
            this.LogInfo(Ccs.cp);

            // A listener thread means an earlier connection has not been torn down by its Closed
            // handler yet.
            if (_thread != null)
                throw new InvalidOperationException(Ccs.cq);

            var address = string.Format(Ccs.cr, Address, Port);
            this.LogInfo(Ccs.ct, address);

            _ws = new WebSocket(address);

            // The listener must be running before the logon is sent, so that something is ready to
            // consume the logon result.
            _ws.Opened += (sender, args) =>
            {
                this.LogInfo(Ccs.cu);

                _thread = new Thread(Listener) { IsBackground = true, Name = Ccs.cv };
                // The token source is assigned before the thread starts because Listener reads
                // _cts.Token as its first step.
                _cts = new CancellationTokenSource();
                _thread.Start();

                this.LogInfo(Ccs.cw);

                // In this mode no logon is sent; the connection is marked as up at once so that
                // ObtainDemoCredentials passes its IsConnected check.
                if (OnlyObtainDemoCredentials)
                {
                    SetConnectionStatus(true);
                    return;
                }

                var logon = new Logon
                {
                    user_name = Login,
                    password = Password,
                    client_id = Ccs.cs,
                    client_version = Ccs.cx,
                    collapsing_level = 3U,
                    drop_concurrent_session = true,
                    protocol_version_major = 1U,
                    protocol_version_minor = 0U,
                    private_label = Ccs.cs
                };

                SendClientMsg(new ClientMsg { logon = logon });
            };

            // Cancelling the token makes the blocking Take in Listener throw
            // OperationCanceledException, which ends its loop; Join then waits for it, so no
            // handler is still running when the status is reset. Clearing _thread last is what
            // lets Connect run again.
            _ws.Closed += (sender, args) =>
            {
                this.LogInfo(Ccs.cy);
                if (_thread != null)
                {
                    _cts.Cancel();
                    // ReSharper disable once PossibleNullReferenceException
                    _thread.Join();
                }

                SetConnectionStatus(false);

                _thread = null;
                _ws = null;
            };

            // Closes the socket if it is still open, which leads to the Closed teardown, and
            // starts auto-reconnect unless it is already running.
            _ws.Error += (sender, args) =>
            {
                this.LogError(Ccs.cz, args.Exception);
                if (_ws != null)
                {
                    if (_ws.State == WebSocketState.Open)
                    {
                        _ws.Close();
                    }
                }

                if (!IsReconnecting)
                {
                    StartAutoReconnect();
                }
            };

            // Each binary frame is read as one ServerMsg. A frame that fails to deserialize is
            // logged and dropped while the connection stays open.
            _ws.DataReceived += (sender, args) =>
            {
                try
                {
                    using (var ms = new MemoryStream(args.Data))
                    {
                        var content = Serializer.Deserialize<ServerMsg>(ms);
                        _queue.Add(content);
                    }
                }
                catch (Exception exception)
                {
                    this.LogError(Ccs.db, exception);
                }
            };

            _ws.Open(); // позже получим ответ в Opened
        }

        /// <summary>
        /// Serializes the message into a byte array and sends it in one frame. Every exception,
        /// including having no socket, is caught and logged here, so callers get neither an
        /// exception nor an event when a send fails.
        /// </summary>
        private void SendClientMsg(ClientMsg msg)
        {
            try
            {
                if (_ws is null)
                    throw new InvalidOperationException(Ccs.dc);

                byte[] data;

                using (var ms = new MemoryStream())
                {
                    Serializer.Serialize(ms, msg);
                    data = ms.ToArray();
                }

                _ws.Send(data, 0, data.Length);
            }
            catch (Exception exception)
            {
                this.LogError(Ccs.dd, exception);
            }
        }

        /// <summary>
        /// Stops auto-reconnect first so a pending timer tick cannot reopen the connection. It then
        /// sends a logoff; the server's logged_off reply closes the socket from the listener, and
        /// the Closed handler does the teardown. When the thread exists but the session is not
        /// connected, nothing is sent.
        /// </summary>
        public void Disconnect()
        {
            this.LogInfo(Ccs.de);
            StopAutoReconnect();

            if (_thread == null)
            {
                this.LogWarn(Ccs.df);
                return;
            }

            if (!IsConnected)
                return;

            this.LogInfo(Ccs.dg);

            SendClientMsg(new ClientMsg { logoff = new Logoff() });
        }

        #region Auto reconnect

        /// <summary>
        /// A zero ReconnectPeriod turns reconnecting off. Otherwise the timer first fires one
        /// period after it starts and then once each period; with the default 60 seconds, Connect
        /// is attempted at 60 s, 120 s and so on until a logon result stops the timer.
        /// </summary>
        private void StartAutoReconnect()
        {
            // для всякого случая, чтобы ReconnectPeriod нельзя было использовать из разных потоков
            lock (_reconnectLocker)
            {
                if (ReconnectPeriod == TimeSpan.Zero)
                {
                    this.LogInfo(Ccs.dh);
                    return;
                }

                if (IsReconnecting)
                {
                    this.LogDebug(Ccs.di);
                    return;
                }

                IsReconnecting = true;

                this.LogInfo(Ccs.dj, ReconnectPeriod);

                _reconnectTimer = new Timer(OnReconnectTimer);
                _reconnectTimer.Change(ReconnectPeriod, ReconnectPeriod);
            }
        }

        /// <summary>
        /// Called by Disconnect and by every logon result, successful or not, so a rejected logon
        /// also ends the retries.
        /// </summary>
        private void StopAutoReconnect()
        {
            lock (_reconnectLocker)
            {
                if (!IsReconnecting)
                    return;

                IsReconnecting = false;

                this.LogInfo(Ccs.dk);

                _reconnectTimer.Dispose();
                _reconnectTimer = null;
            }
        }

        /// <summary>
        /// Runs on a timer thread and does nothing while the session is connected; otherwise each
        /// tick starts a fresh socket through Connect.
        /// </summary>
        private void OnReconnectTimer(object o)
        {
            if (IsConnected)
                return;

            this.LogInfo(Ccs.dl);

            Connect();
        }

        #endregion
        #endregion

        #region Registration

        /// <summary>
        /// The set rejects duplicates, so only the first registration of a security sends a
        /// subscription. GetSecId throws for a security whose contract metadata has not arrived,
        /// and that exception reaches the caller. The outcome of the subscription is reported later
        /// through RegisterSecurityResult.
        /// </summary>
        public void RegisterSecurity(Security security)
        {
            if (security == null)
                throw new ArgumentNullException(Ccs.dm);

            if (!_subscriptions.Add(security))
                return;

            var stRequest = new MarketDataSubscription
            {
                contract_id = GetSecId(security),
                level = (uint)MarketDataSubscription.Level.TRADES_BBA_DOM
            };

            this.LogInfo(Ccs.dn, security, stRequest.level);

            var stReq = new ClientMsg();
            stReq.market_data_subscription.Add(stRequest);
            SendClientMsg(stReq);
        }

        /// <summary>
        /// A null filter throws. Any other failure, including a duplicate request id or a failed
        /// filter conversion, is reported through SearchSecuritiesResult with an empty list. The
        /// search is stored under its request id before sending so that the reply can be matched.
        /// </summary>
        public void SearchSecurities(SecurityFilter filter)
        {
            if (filter == null)
                throw new ArgumentNullException(Ccs.@do);

            try
            {
                var reqId = CqgMsgHelper.GetNextIndex();
                this.LogInfo(Ccs.dp, reqId, filter);

                _securitiesReqs.Add(reqId, new SearchSecurity(reqId, filter));

                var request = new InformationRequest
                {
                    id = reqId,
                    symbol_resolution_request = new SymbolResolutionRequest { symbol = CqgMsgHelper.ConvertFrom(filter) }
                };

                var qMsg = new ClientMsg();
                qMsg.information_request.Add(request);
                SendClientMsg(qMsg);
            }
            catch (Exception exception)
            {
                _searchSecurityEvent.SafeInvoke(filter, exception, Enumerable.Empty<Security>());
            }
        }

        #endregion

        #region Message processing

        /// <summary>
        /// Blocks on the queue until a message arrives or the token is cancelled. A ServerMsg can
        /// carry several parts, and they are handled in the fixed order below. If a handler throws,
        /// the exception is passed to Error, the rest of that message is skipped, and the loop goes
        /// on with the next message. Cancellation, or a null item, ends the loop.
        /// </summary>
        private void Listener()
        {
            ServerMsg serverMsg = default;
            var token = _cts.Token;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    serverMsg = _queue.Take(token);
                    if (serverMsg == null)
                        break;

                    ExecMessage(serverMsg.logon_result, OnLogonResult);
                    // Closing the socket here leads to the Closed handler, which cancels this loop
                    // and resets the connection state.
                    ExecMessage(serverMsg.logged_off, x =>
                    {
                        this.LogInfo(Ccs.dq, (LoggedOff.LogoffReason)x.logoff_reason, x.text_message);
                        _ws.Close();
                    });
                    ExecMessageCollection(serverMsg.information_report, OnInformationReport);
                    ExecMessageCollection(serverMsg.market_data_subscription_status, OnMarketDataSubscriptionStatus);
                    ExecMessageCollection(serverMsg.real_time_market_data, OnRealTimeMarketData);
                    ExecMessageCollection(serverMsg.trade_subscription_status, OnTradeSubscriptionStatus);
                    ExecMessageCollection(serverMsg.trade_snapshot_completion, x => this.LogDebug(Ccs.dr, x.subscription_id));
                    ExecMessageCollection(serverMsg.order_request_reject, OnOrderReject);
                    ExecMessageCollection(serverMsg.order_status, OnOrderStatus);
                    ExecMessageCollection(serverMsg.position_status, OnPositionStatus);
                    // Only collateral in the currency given by Ccs.dt is applied, and its
                    // total_margin is written to the portfolio's ClosedPnL; no PortfoliosChanged
                    // event is raised for it.
                    ExecMessageCollection(serverMsg.collateral_status, x =>
                    {
                        if (x.currency != Ccs.dt)
                            return;

                        if (_portfolios.TryGetValue(x.account_id, out var portfolio))
                            portfolio.ClosedPnL = (decimal)x.total_margin;
                        else
                            this.LogWarn(Ccs.du, x.account_id);
                    });
                    // Results are matched to requests first-in, first-out. A result that arrives
                    // with no waiting request is logged and dropped. An unknown result code
                    // throws, and the loop reports it through Error.
                    ExecMessage(serverMsg.obtain_demo_credentials_result, x =>
                    {
                        if (_obtainQueue.Count == 0)
                        {
                            this.LogError(Ccs.dv, x.user_name, "***", x.text_message);
                            return;
                        }

                        // ReSharper disable once PossibleNullReferenceException
                        var request = _obtainQueue.Dequeue();

                        switch ((ObtainDemoCredentialsResult.ResultCode)x.result_code)
                        {
                            case ObtainDemoCredentialsResult.ResultCode.SUCCESS:
                                request.Login = x.user_name;
                                request.Password = x.password;
                                this.LogInfo(Ccs.dw, request, x.text_message);
                                _newDemoCredentialsEvent.SafeInvoke(request, null);
                                break;
                            case ObtainDemoCredentialsResult.ResultCode.FAILURE:
                                this.LogWarn(Ccs.dx, request, x.text_message);
                                _newDemoCredentialsEvent.SafeInvoke(request, new Exception(x.text_message));
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    });
                }
                catch (OperationCanceledException ex)
                {
                    break;
                }
                catch (Exception exception)
                {
                    _errorEvent.SafeInvoke(exception);
                }
            }
        }

        /// <summary>
        /// Skips message parts the server did not fill in, so each handler only ever sees a
        /// non-null value.
        /// </summary>
        private static void ExecMessage<T>(T value, Action<T> func) where T : class
        {
            if (value != null)
                func(value);
        }

        /// <summary>
        /// Runs the handler once for each element, in order; an empty collection does nothing.
        /// </summary>
        private static void ExecMessageCollection<T>(ICollection<T> collection, Action<T> func)
        {
            if (collection.Count <= 0)
                return;

            foreach (var value in collection)
            {
                func(value);
            }
        }

        /// <summary>
        /// Stops auto-reconnect whatever the result. On success it stores the base time, marks the
        /// session as connected and sends the metadata requests. The four failure codes and
        /// REDIRECTED report an Error and close the socket, so there is no retry, and the redirect
        /// URL only appears in the error message. An unknown code throws into the Listener loop.
        /// </summary>
        private void OnLogonResult(LogonResult result)
        {
            var resultCode = (LogonResult.ResultCode)result.result_code;

            StopAutoReconnect();

            switch (resultCode)
            {
                case LogonResult.ResultCode.SUCCESS:
                    this.LogInfo(Ccs.dy, resultCode);

                    // The base time must be set before any status, trade or quote time is
                    // converted, which is why the metadata requests are sent only after it.
                    _baseTime = DateTime.ParseExact(result.base_time, Ccs.dz, CultureInfo.InvariantCulture);
                    SetConnectionStatus(true);
                    SendMetaDataRequests();
                    break;

                case LogonResult.ResultCode.FAILURE:
                case LogonResult.ResultCode.NO_ONETIME_PASSWORD:
                case LogonResult.ResultCode.PASSWORD_EXPIRED:
                case LogonResult.ResultCode.CONCURRENT_SESSION:
                    this.LogInfo(Ccs.ea, resultCode, result.text_message);

                    _errorEvent.SafeInvoke(new Exception(string.Format(Ccs.eb, resultCode, result.text_message)));
                    _ws.Close();
                    break;

                case LogonResult.ResultCode.REDIRECTED:
                    this.LogInfo(Ccs.ec, resultCode, result.text_message, result.redirect_url);

                    _errorEvent.SafeInvoke(new Exception(Ccs.ed + result.redirect_url));
                    _ws.Close();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sends three requests, each with its own new id: the accounts list, last-statement
        /// balances with subscribe set so that later UPDATE reports keep arriving, and one trade
        /// subscription covering orders, positions and collateral. The balance, collateral and
        /// order handlers look up _portfolios by account id, and an account that is not known there
        /// yet is only logged or left as a null Portfolio.
        /// </summary>
        private void SendMetaDataRequests()
        {
            var accountsRequest = new InformationRequest
            {
                id = CqgMsgHelper.GetNextIndex(),
                accounts_request = new AccountsRequest { }
            };

            this.LogInfo(Ccs.ee, accountsRequest.id);

            var aMsg = new ClientMsg();
            aMsg.information_request.Add(accountsRequest);
            SendClientMsg(aMsg);

            var balanceRequest = new InformationRequest()
            {
                id = CqgMsgHelper.GetNextIndex(),
                last_statement_balances_request = new LastStatementBalancesRequest { },
                subscribe = true
            };

            this.LogInfo(Ccs.ef, balanceRequest.id);

            var bMsg = new ClientMsg();
            bMsg.information_request.Add(balanceRequest);
            SendClientMsg(bMsg);

            var tsRequest = new TradeSubscription
            {
                publication_type = 4U,
                subscribe = true,
                id = CqgMsgHelper.GetNextIndex()
            };

            tsRequest.subscription_scope.Add((uint)TradeSubscription.SubscriptionScope.ORDERS);
            tsRequest.subscription_scope.Add((uint)TradeSubscription.SubscriptionScope.POSITIONS);
            tsRequest.subscription_scope.Add((uint)TradeSubscription.SubscriptionScope.COLLATERAL);

            this.LogInfo(Ccs.eg, tsRequest.id);

            var tsMsg = new ClientMsg();
            tsMsg.trade_subscription.Add(tsRequest);
            SendClientMsg(tsMsg);
        }

        /// <summary>
        /// Failure statuses are only logged. For success, subscribed and update statuses, only the
        /// first non-null report is handled, checked in the order below. NOT_FOUND for a symbol
        /// search is logged and raises no SearchSecuritiesResult. Status codes not listed here are
        /// ignored.
        /// </summary>
        private void OnInformationReport(InformationReport val)
        {
            var statusCode = (InformationReport.StatusCode)val.status_code;

            switch (statusCode)
            {
                case InformationReport.StatusCode.DROPPED:
                case InformationReport.StatusCode.DISCONNECTED:
                case InformationReport.StatusCode.FAILURE:
                    this.LogInfo(Ccs.eh, val.id, statusCode);
                    break;
                case InformationReport.StatusCode.SUCCESS:
                case InformationReport.StatusCode.SUBSCRIBED:
                case InformationReport.StatusCode.UPDATE:
                    if (val.symbol_resolution_report != null)
                    {
                        ExecSymbolResolutionReport(val.id, val.symbol_resolution_report);
                    }
                    else if (val.accounts_report != null)
                    {
                        ExecAccountsReport(val.accounts_report);
                    }
                    else if (val.last_statement_balances_report != null)
                    {
                        ExecLastStatementBalancesReport(val.last_statement_balances_report);
                    }
                    else if (val.session_information_report != null)
                    {
                        ExecSessionInformationReport(val.session_information_report);
                    }

                    break;
                case InformationReport.StatusCode.NOT_FOUND:
                    if (val.symbol_resolution_report != null)
                        this.LogWarn(Ccs.ei, val.id);
                    break;
            }
        }

        /// <summary>
        /// A report whose id matches no stored search is logged and dropped. Each matching report
        /// adds one security to that search's list and raises the event with the whole list so far,
        /// so a second report for the same id yields a list of two.
        /// </summary>
        private void ExecSymbolResolutionReport(long id, SymbolResolutionReport val)
        {
            if (!_securitiesReqs.TryGetValue(id, out var reqInfo))
            {
                this.LogError(Ccs.ej, val);
                return;
            }

            var security = ExecContractMetadata(val.contract_metadata);
            reqInfo.Securities.Add(security);

            _searchSecurityEvent.SafeInvoke(reqInfo.Filter, null, reqInfo.Result);
        }

        /// <summary>
        /// isNew is set only inside the factory passed to SafeGet, and it decides whether
        /// NewSecurities is raised. Every security made here is a future, and its tick size and
        /// tick value are converted to decimal for the price conversions used elsewhere.
        /// </summary>
        private Security ExecContractMetadata(ContractMetadata val)
        {
            var contractId = val.contract_id;
            var isNew = false;

            var security = _securities.SafeGet(contractId, id =>
            {
                isNew = true;

                var metaData = new Security
                {
                    SecurityId = val.contract_symbol,
                    Code = val.title,
                    Exchange = val.instrument_group_name,
                    Instrument = val.description,
                    Type = SecType.Fut,
                    TickSize = (decimal)val.tick_size,
                    TickCost = (decimal)val.tick_value
                };

                // Writing the reverse map inside the same factory keeps _contractIds in step with
                // _securities; GetSecId relies on this.
                _contractIds.Add(metaData, val.contract_id);
                this.LogDebug(Ccs.fr, metaData);

                return metaData;
            });

            if (isNew)
                OnNewSecurity(security);

            return security;
        }

        /// <summary>
        /// Walks brokerage, then sales series, then account, and keeps one USD portfolio per
        /// account id. A newly created account raises NewPortfolios; an account already known
        /// raises PortfoliosChanged, so a repeated accounts report fires one change for every
        /// account.
        /// </summary>
        private void ExecAccountsReport(AccountsReport val)
        {
            foreach (var brokerage in val.brokerage)
            foreach (var serie in brokerage.sales_series)
            foreach (var account in serie.account)
            {
                var isNew = false;

                var portfolio = _portfolios.SafeGet(account.account_id, id =>
                {
                    isNew = true;

                    var pf = new Portfolio
                    {
                        AccountID = account.name,
                        Currency = Currencies.USD
                    };

                    return pf;
                });

                OnPortfolioArrived(portfolio, isNew);
            }
        }

        /// <summary>
        /// Only balances in the Ccs.dt currency are applied, as Balance and as OpenPnL from upl.
        /// Unknown accounts are logged, and no portfolio event is raised for these updates.
        /// </summary>
        private void ExecLastStatementBalancesReport(LastStatementBalancesReport lastStatementBalances)
        {
            foreach (var balance in lastStatementBalances.balance)
            {
                if (balance.currency != Ccs.dt)
                    continue;

                var portfolio = _portfolios.TryGetValue(balance.account_id);

                if (portfolio != null)
                {
                    portfolio.Balance = (decimal)balance.balance;
                    portfolio.OpenPnL = (decimal)balance.upl;
                }
                else
                    this.LogWarn(Ccs.du, balance.account_id);
            }
        }

        /// <summary>
        /// Session information is only logged; no state changes.
        /// </summary>
        private void ExecSessionInformationReport(SessionInformationReport report)
        {
            foreach (var session in report.session_info)
            {
                this.LogInfo(Ccs.ek, session.name);
            }
        }

        /// <summary>
        /// Contract metadata is handled first so that GetSecurity can find the contract; for an
        /// unknown contract, GetSecurity throws. The portfolio can be null when the account is not
        /// yet known. Each open position entry updates the wrapper's set of lots before the
        /// parameterless Process runs, and the event is NewPositions only when the wrapper was just
        /// created.
        /// </summary>
        private void OnPositionStatus(PositionStatus val)
        {
            if (val.contract_metadata != null)
            {
                ExecContractMetadata(val.contract_metadata);
            }

            var contractId = val.contract_id;
            var accountId = val.account_id;
            var security = GetSecurity(contractId);

            var isNew = false;
            var pnl = _positions.SafeGet(Tuple.Create(accountId, contractId), a =>
            {
                isNew = true;
                var position = new Position
                {
                    Portfolio = _portfolios.TryGetValue(accountId),
                    Security = security
                };

                return new CqgPositionInfo(position);
            });

            foreach (var open in val.open_position)
                pnl.Process(open, val.is_short_open_position);

            pnl.Process();

            OnPositionArrived(pnl.Position, isNew);
        }

        /// <summary>
        /// request_id matches an ExtId for new and modified orders, or the id stored by CancelOrder
        /// for cancels. An order still waiting in _ordersToAdd is reported through
        /// OrdersRegisterFailed; any other order, such as one being cancelled, is reported through
        /// OrdersCancelFailed.
        /// </summary>
        private void OnOrderReject(OrderRequestReject val)
        {
            var order = _ordersExtIndex.TryGetValue(val.request_id);
            if (order != null)
            {
                bool isNew;
                lock (_ordersToAdd)
                    isNew = _ordersToAdd.Remove(order);
                OnOrderArrived(order, string.Format(Ccs.el, val.reject_code, val.text_message), isNew);
            }
            else
                this.LogError(Ccs.fz, val.request_id, val.reject_code, val.text_message);
        }

        /// <summary>
        /// Snapshot metadata is applied first so that GetSecurity can resolve the order's contract.
        /// The order is updated before its trades are handled, because ExecOrderTrade throws when
        /// the order is missing from _ordersExtIndex.
        /// </summary>
        private void OnOrderStatus(OrderStatus val)
        {
            if (val.is_snapshot && val.contract_metadata != null)
            {
                foreach (var meta in val.contract_metadata)
                    ExecContractMetadata(meta);
            }

            if (val.order == null)
                return;

            var clOrderId = val.order.cl_order_id.ToLong();
            var security = GetSecurity(val.order.contract_id);

            ExecOrder(security, clOrderId, val);

            foreach (var transaction in val.transaction_status)
            foreach (var trade in transaction.trade)
                ExecOrderTrade(security, clOrderId, trade);
        }

        /// <summary>
        /// The factory only builds orders not placed through this connector, such as those found in
        /// a snapshot. Their prices arrive in ticks; for example, limit_price 4512 with a TickSize
        /// of 0.25 gives 1128. Id, Time and Unfilled are overwritten on every status, and State
        /// only when the converted state is not 0. The order counts as new if it was created here
        /// or was still in _ordersToAdd; otherwise OrderChanged is raised.
        /// </summary>
        private void ExecOrder(Security security, long clientOrderId, OrderStatus status)
        {
            var hasChanges = false;

            var order = _ordersExtIndex.SafeGet(clientOrderId, orderStatus =>
            {
                hasChanges = true;

                var portfolio = _portfolios.TryGetValue(status.order.account_id);
                var pOrder = new Order
                {
                    ExtId = clientOrderId,
                    Portfolio = portfolio,
                    Security = security,
                    Type = status.order.ConvertFrom(),
                    ExpiryDate = status.order.ConvertToExpDate(),
                    Direction = status.order.ConvertToSide(),
                    Price = status.order.limit_price * security.TickSize,
                    QuantityToFill = (int)status.order.qty,
                    TriggerPrice = status.order.stop_price * security.TickSize
                };
                return pOrder;
            });

            order.Id = status.order_id;
            order.Time = _baseTime.AddMilliseconds(status.status_utc_time);
            order.Unfilled = (int)status.remaining_qty;
            var os = status.ConvertToOrderState();
            if (os != 0)
                order.State = os;

            lock (_ordersToAdd)
                hasChanges = hasChanges || _ordersToAdd.Remove(order);
            OnOrderArrived(order, null, hasChanges);
        }

        /// <summary>
        /// Throws when the order is unknown, and the listener reports that through Error.
        /// NewMyTrades is raised on every call, even for a trade id seen before. The matching
        /// position is found or created by account and contract id, and PositionsChanged is raised
        /// only when Process(myTrade) returns true. The trade price is converted from ticks the
        /// same way as order prices.
        /// </summary>
        private void ExecOrderTrade(Security security, long clientOrderId, WebAPI_1.Trade trade)
        {
            var order = _ordersExtIndex.TryGetValue(clientOrderId);
            if (order == null)
                throw new InvalidOperationException(string.Format(Ccs.eo, clientOrderId, trade.trade_id));

            var myTrade = _myTradesIndex.SafeGet(trade.trade_id, id =>
            {
                var trd = new MyTrade
                {
                    Order = order,
                    Security = order.Security,
                    Portfolio = order.Portfolio,
                    OrderDirection = trade.ConvertToSide(),
                    Id = id,
                    Time = _baseTime.AddMilliseconds(trade.trade_utc_time),
                    Price = trade.price * security.TickSize,
                    Volume = (int)trade.qty
                };

                return trd;
            });

            this.LogInfo(Ccs.ep, myTrade);
            _myTradeEvent.SafeInvoke(new[] { myTrade });

            var pos = _positions.SafeGet(Tuple.Create(GetAccountId(order.Portfolio), GetSecId(order.Security)), a =>
            {
                var position = new Position
                {
                    Portfolio = order.Portfolio,
                    Security = order.Security
                };

                return new CqgPositionInfo(position);
            });

            if (pos != null && pos.Process(myTrade))
                OnPositionArrived(pos.Position, false);
        }

        /// <summary>
        /// Throws instead of returning null, so handlers stop at an unknown contract and the
        /// listener turns that into an Error event.
        /// </summary>
        private Security GetSecurity(uint contractId)
        {
            var security = _securities.TryGetValue(contractId);
            if (security == null)
                throw new InvalidOperationException(string.Format(Ccs.eq, contractId));

            return security;
        }

        /// <summary>
        /// Scans all portfolios for this object. A key of 0 counts as not found, so an account
        /// whose id is 0 cannot be used for trading.
        /// </summary>
        private int GetAccountId(Portfolio portfolio)
        {
            var id = _portfolios.FirstOrDefault(x => x.Value == portfolio).Key;
            if (id == 0)
                throw new InvalidOperationException(string.Format(Ccs.er, portfolio));

            return id;
        }

        /// <summary>
        /// A result of 0 counts as missing, which happens when no contract metadata has been seen
        /// for the security.
        /// </summary>
        private uint GetSecId(Security security)
        {
            var id = _contractIds.TryGetValue(security);

            if (id == 0U)
                throw new InvalidOperationException(string.Format(Ccs.ga, security));

            return id;
        }

        /// <summary>
        /// New portfolios go to NewPortfolios and known ones to PortfoliosChanged.
        /// </summary>
        private void OnPortfolioArrived(Portfolio portfolio, bool isNew)
        {
            if (isNew)
            {
                this.LogInfo(Ccs.ft, portfolio);
                _portfolioEvent.SafeInvoke(new[] { portfolio });
                return;
            }

            this.LogDebug(Ccs.fu, portfolio);
            _portfoliosChangedEvent.SafeInvoke(new[] { portfolio });
        }

        /// <summary>
        /// New positions go to NewPositions; updates to existing ones go to PositionsChanged.
        /// </summary>
        private void OnPositionArrived(Position position, bool isNew)
        {
            if (isNew)
            {
                this.LogInfo(Ccs.gb, position);
                _positionEvent.SafeInvoke(new[] { position });
                return;
            }

            this.LogDebug(Ccs.gc, position);
            _positionsChangedEvent.SafeInvoke(new[] { position });
        }

        /// <summary>
        /// With a message, newOrder picks OrdersRegisterFailed over OrdersCancelFailed, so a
        /// failure inside CancelOrder, which passes false, is reported as a cancel failure. Without
        /// a message, newOrder picks NewOrders over OrderChanged.
        /// </summary>
        private void OnOrderArrived(Order order, string message, bool newOrder)
        {
            if (message != null)
            {
                this.LogInfo(Ccs.es, order, message, newOrder ? Ccs.et : Ccs.eu);

                if (newOrder)
                    _orderRegFailedEvent.SafeInvoke(message, order);
                else
                    _orderCancelFailedEvent.SafeInvoke(message, order);
            }
            else
            {
                if (newOrder)
                {
                    this.LogInfo(Ccs.ev, order);
                    _orderEvent.SafeInvoke(new[] { order });
                }
                else
                {
                    this.LogInfo(Ccs.ew, order);
                    _orderChangedEvent.SafeInvoke(order);
                }
            }
        }

        private void OnNewSecurity(Security security)
        {
            _securityEvent.SafeInvoke(new[] { security });
        }

        /// <summary>
        /// Called by the depth tracker when a transaction is committed; the depths are passed on
        /// unchanged.
        /// </summary>
        private void OnMarketDepthsUpdate(IEnumerable<MarketDepth> depths)
        {
            _marketDepthUpdatesEvent.SafeInvoke(depths);
        }

        /// <summary>
        /// The security is null when the contract id is unknown. Failure codes raise
        /// RegisterSecurityResult with an exception, DELETED and DISCONNECTED are only logged,
        /// SUCCESS raises it with no exception, and other codes are ignored.
        /// </summary>
        private void OnMarketDataSubscriptionStatus(MarketDataSubscriptionStatus subscription)
        {
            var status = (MarketDataSubscriptionStatus.StatusCode)subscription.status_code;
            var security = _securities.TryGetValue(subscription.contract_id);

            switch (status)
            {
                case MarketDataSubscriptionStatus.StatusCode.FAILURE:
                case MarketDataSubscriptionStatus.StatusCode.INVALID_PARAMS:
                case MarketDataSubscriptionStatus.StatusCode.ACCESS_DENIED:
                    this.LogError(Ccs.ex, security, status, subscription.text_message);
                    _registerSecurityResultEvent.SafeInvoke(security, new Exception(string.Format(Ccs.ey, status, subscription.text_message)));
                    break;
                case MarketDataSubscriptionStatus.StatusCode.DELETED:
                case MarketDataSubscriptionStatus.StatusCode.DISCONNECTED:
                    this.LogError(Ccs.ez, security, status, subscription.text_message);
                    break;
                case MarketDataSubscriptionStatus.StatusCode.SUCCESS:
                    this.LogInfo(Ccs.fa, security, (MarketDataSubscription.Level)subscription.level);
                    _registerSecurityResultEvent.SafeInvoke(security, null);
                    break;
            }
        }

        /// <summary>
        /// Prices arrive in ticks and are multiplied by TickSize. A quote with no time reuses the
        /// last non-zero time earlier in the same message, and the time stays DateTime.MinValue
        /// until one appears. So a trade is skipped while no time has been seen, but bid and ask
        /// updates still go through with MinValue. Depth quotes are collected between
        /// StartTransaction and CommitTransaction, giving one aggregate update per message.
        /// </summary>
        private void OnRealTimeMarketData(RealTimeMarketData market)
        {
            var security = GetSecurity(market.contract_id);
            var quotes = market.quote;
            if (quotes == null)
                return;

            _depthTracker.StartTransaction();
            var quoteTime = DateTime.MinValue;

            foreach (var quote in quotes)
            {
                var quoteType = (Quote.Type)quote.type;

                if (quote.quote_utc_time != 0L)
                    quoteTime = _baseTime.AddMilliseconds(quote.quote_utc_time);

                switch (quoteType)
                {
                    case Quote.Type.TRADE:
                        if (quoteTime != DateTime.MinValue)
                            AddTrade(security, 0L, quoteTime, TradeDirection.Unknown, quote.price * security.TickSize, (int)quote.volume);
                        break;
                    case Quote.Type.BESTBID:
                        UpdateQuotes(security, MarketDataType.Bid, quoteTime, quote.price * security.TickSize, (int)quote.volume);
                        break;
                    case Quote.Type.BESTASK:
                        UpdateQuotes(security, MarketDataType.Offer, quoteTime, quote.price * security.TickSize, (int)quote.volume);
                        break;
                    case Quote.Type.BID:
                        _depthTracker.QuoteReceived(security, quoteTime, quote.price * security.TickSize, (int)quote.volume, MarketDataType.Bid);
                        break;
                    case Quote.Type.ASK:
                        _depthTracker.QuoteReceived(security, quoteTime, quote.price * security.TickSize, (int)quote.volume, MarketDataType.Offer);
                        break;
                    case Quote.Type.SETTLEMENT:
                        // Settlement quotes are accepted and ignored; only quote types not listed
                        // here throw.
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            _depthTracker.CommitTransaction();
        }

        /// <summary>
        /// Only logs the subscription status, with the server's text when it has any; no state
        /// changes.
        /// </summary>
        private void OnTradeSubscriptionStatus(TradeSubscriptionStatus val)
        {
            if (!string.IsNullOrWhiteSpace(val.text_message))
                this.LogInfo(Ccs.fb, val.id, (TradeSubscriptionStatus.StatusCode)val.status_code, val.text_message);
            else
                this.LogInfo(Ccs.fc, val.id, (TradeSubscriptionStatus.StatusCode)val.status_code);
        }

        /// <summary>
        /// Unsubscribed securities are ignored. The best price is stored on the security and the
        /// positions on it are re-evaluated before the stream check, so positions refresh even when
        /// MarketDataStreamEnabled is false; only the BestBidAskUpdates event depends on that flag.
        /// </summary>
        private void UpdateQuotes(Security sec, MarketDataType type, DateTime time, decimal price, int volume)
        {
            if (!_subscriptions.Contains(sec))
                return;

            switch (type)
            {
                case MarketDataType.Bid:
                    sec.BestBid = price;
                    break;
                case MarketDataType.Offer:
                    sec.BestAsk = price;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(Ccs.fd);
            }

            RefreshQuotes(sec);

            if (!MarketDataStreamEnabled)
                return;

            _bestBidAskUpdateEvent.SafeInvoke(new MarketDepth
            {
                Security = sec,
                Time = time,
                Type = type,
                Price = price,
                Volume = volume
            });
        }

        /// <summary>
        /// The second Where calls Process on every position for this security while the foreach
        /// enumerates, and PositionsChanged is raised only for those where Process returned true.
        /// </summary>
        private void RefreshQuotes(Security sec)
        {
            if (!_subscriptions.Contains(sec))
                return;

            var affectedPosition = _positions
                .Values
                .Where(x => x.Position.Security == sec)
                .Where(x => x.Process());

            foreach (var aPosition in affectedPosition)
                OnPositionArrived(aPosition.Position, false);
        }

        /// <summary>
        /// Live market trades carry no id or direction, so callers pass 0 and Unknown; a trade is
        /// published only for subscribed securities while the stream is enabled.
        /// </summary>
        private void AddTrade(Security sec, long tradeId, DateTime tradeTime, TradeDirection dir, decimal price, int qty)
        {
            if (!_subscriptions.Contains(sec))
                return;

            if (!MarketDataStreamEnabled)
                return;

            _newTradeEvent.SafeInvoke(new[]
            {
                new Trade
                {
                    Security = sec,
                    Id = tradeId,
                    Time = tradeTime,
                    OrderDirection = dir,
                    Price = price,
                    Volume = qty
                }
            });
        }
        #endregion

        #region Trading

        /// <summary>
        /// The order must be placed through an open socket, have its Security and Portfolio set,
        /// carry a server Id that is not Ccs.gf, and be Active. A null order throws; every other
        /// failure is reported through OrdersCancelFailed. A new request id is indexed to the same
        /// order but not added to _ordersToAdd, so a reject of the cancel is reported as a cancel
        /// failure.
        /// </summary>
        public void CancelOrder(Order order)
        {
            if (order == null) throw new ArgumentNullException(Ccs.gd);

            try
            {
                this.LogInfo(Ccs.ge, order);

                #region Checks

                CheckOrder(order);

                if (string.IsNullOrEmpty(order.Id) || order.Id == Ccs.gf)
                    throw new InvalidOperationException(string.Format(Ccs.fe, order.ExtId));

                if (order.State != OrderStates.Active)
                    throw new InvalidOperationException(string.Format(Ccs.ff, order.ExtId, order.State));

                #endregion

                var reqId = (long)CqgMsgHelper.GetNextIndex();

                _ordersExtIndex.Add(reqId, order);

                var qMsg = new ClientMsg();

                qMsg.order_request.Add(new OrderRequest
                {
                    request_id = (uint)reqId,
                    cancel_order = new WebAPI_1.CancelOrder
                    {
                        account_id = GetAccountId(order.Portfolio),
                        cl_order_id = reqId.ToInvString(),
                        order_id = order.Id,
                        orig_cl_order_id = order.ExtId.ToInvString(),
                        when_utc_time = DateTime.UtcNow.Ticks
                    }
                });

                SendClientMsg(qMsg);
            }
            catch (Exception exception)
            {
                OnOrderArrived(order, exception.Message, false);
            }
        }

        /// <summary>
        /// A QuantityToFill of 0 is replaced by Unfilled. Failures are reported through
        /// OrdersRegisterFailed rather than thrown, except for a null order. Prices are sent in
        /// ticks, cut down by the int cast; for example, 1128.30 with a TickSize of 0.25 gives
        /// 4513.2, which is sent as 4513. The request id is the new ExtId cast to uint.
        /// </summary>
        public void RegisterOrder(Order order)
        {
            if (order == null) throw new ArgumentNullException(Ccs.fg);
            if (order.QuantityToFill == 0)
                order.QuantityToFill = order.Unfilled;

            try
            {
                this.LogInfo(Ccs.fh, order);

                #region Checks

                CheckOrder(order);
                CheckRegOrder(order);

                #endregion

                // CheckRegOrder has just required ExtId to be 0, so giving the order an id here
                // means the same order object can be registered only once.
                order.ExtId = CqgMsgHelper.GetNextIndex();
                // The order goes into _ordersToAdd and the index before the request is sent, so
                // the first status or reject for it is already recognised as belonging to a new
                // order.
                lock (_ordersToAdd)
                    _ordersToAdd.Add(order);
                _ordersExtIndex.SafeGet(order.ExtId, id => order);
                var reqId = order.ExtId;

                var qMsg = new ClientMsg();

                qMsg.order_request.Add(new OrderRequest
                {
                    request_id = (uint)reqId,
                    new_order = new NewOrder
                    {
                        suspend = false,
                        order = new WebAPI_1.Order
                        {
                            account_id = GetAccountId(order.Portfolio),
                            contract_id = GetSecId(order.Security),
                            when_utc_time = DateTime.UtcNow.Ticks,
                            cl_order_id = order.ExtId.ToInvString(),
                            order_type = (uint)order.ConvertTo(),
                            duration = (uint)order.ConvertToDur(),
                            good_thru_date = order.ConvertToExpDate(),
                            side = (uint)order.ConvertToSide(),
                            limit_price = (int)(order.Price / order.Security.TickSize),
                            stop_price = (int)(order.TriggerPrice / order.Security.TickSize),
                            qty = (uint)order.QuantityToFill,
                            is_manual = true
                        }
                    }
                });

                SendClientMsg(qMsg);
            }
            catch (Exception ex)
            {
                OnOrderArrived(order, ex.Message, true);
            }
        }

        /// <summary>
        /// Registers the orders one at a time; RegisterOrder reports its own failures, so one bad
        /// order does not stop the rest.
        /// </summary>
        public void RegisterOrders(IEnumerable<Order> orders)
        {
            foreach (var order in orders)
                RegisterOrder(order);
        }

        /// <summary>
        /// The original order must be Active and must not be a market order, and neworder must pass
        /// the modify, common and fresh-order checks, so it needs ExtId 0 and no Id. neworder takes
        /// the new request id and goes into _ordersToAdd, so the server's reply is reported as a
        /// new order, and a failure as a registration failure of neworder. The original is
        /// identified by its Id and ExtId, and the account comes from its portfolio.
        /// </summary>
        public void ModifyOrder(Order order, Order neworder)
        {
            if (order == null) throw new ArgumentNullException(Ccs.fi);
            if (neworder == null) throw new ArgumentNullException(Ccs.fj);

            try
            {
                this.LogInfo(Ccs.fk, order);

                #region Checks

                if (order.State != OrderStates.Active)
                    throw new InvalidOperationException(string.Format(Ccs.ff, order.ExtId, order.State));

                if (order.Type == OrderTypes.Market)
                    throw new InvalidOperationException(string.Format(Ccs.fl, order.ExtId));

                neworder.CheckModify();
                CheckOrder(neworder);
                CheckRegOrder(neworder);

                #endregion

                var reqId = CqgMsgHelper.GetNextIndex();
                neworder.ExtId = (long)reqId;
                lock (_ordersToAdd)
                    _ordersToAdd.Add(neworder);
                _ordersExtIndex.SafeGet(neworder.ExtId, id => neworder);

                var qMsg = new ClientMsg();

                qMsg.order_request.Add(new OrderRequest
                {
                    request_id = reqId,
                    modify_order = new WebAPI_1.ModifyOrder
                    {
                        account_id = GetAccountId(order.Portfolio),
                        when_utc_time = DateTime.UtcNow.Ticks,
                        order_id = order.Id,
                        orig_cl_order_id = order.ExtId.ToInvString(),
                        cl_order_id = reqId.ToInvString(),
                        duration = (uint)neworder.ConvertToDur(),
                        good_thru_date = neworder.ConvertToExpDate(),
                        limit_price = (int)(neworder.Price / neworder.Security.TickSize),
                        stop_price = (int)(neworder.TriggerPrice / neworder.Security.TickSize),
                        qty = (uint)neworder.QuantityToFill
                    }
                });

                SendClientMsg(qMsg);
            }
            catch (Exception ex)
            {
                OnOrderArrived(neworder, ex.Message, true);
            }
        }

        /// <summary>
        /// Copies _ws to a local so that the null check and the State read use the same socket even
        /// if the Closed handler clears the field in between.
        /// </summary>
        private void CheckOrder(Order order)
        {
            var ws = _ws;
            if (ws == null || ws.State != WebSocketState.Open)
                throw new InvalidOperationException(Ccs.fm);

            if (order.Security is null)
                throw new InvalidOperationException(string.Format(Ccs.fn, order.ExtId));

            if (order.Portfolio is null)
                throw new InvalidOperationException(string.Format(Ccs.fo, order.ExtId));
        }

        /// <summary>
        /// An order that already has an ExtId or a server Id has been sent before and cannot be
        /// registered again.
        /// </summary>
        private static void CheckRegOrder(Order order)
        {
            if (order.ExtId != 0L)
                throw new InvalidOperationException(string.Format(Ccs.fp, order.ExtId));

            if (!string.IsNullOrEmpty(order.Id))
                throw new InvalidOperationException(string.Format(Ccs.fq, order.ExtId));
        }
        #endregion

        /// <summary>
        /// First name, last name and email are all required. When not connected, the exception is
        /// delivered through NewDemoCredentials rather than thrown. The request is queued before
        /// sending so the listener can match the server's result to it, and in
        /// OnlyObtainDemoCredentials mode the connection counts as up without a logon.
        /// </summary>
        public void ObtainDemoCredentials(DemoCredentials request)
        {
            if (request == null)
                throw new ArgumentNullException(Ccs.gg);

            if (string.IsNullOrEmpty(request.FirstName))
                throw new ArgumentNullException(nameof(request.FirstName), Ccs.bf);

            if (string.IsNullOrEmpty(request.LastName))
                throw new ArgumentNullException(nameof(request.LastName), Ccs.fv);

            if (string.IsNullOrEmpty(request.Email))
                throw new ArgumentNullException(nameof(request.Email), Ccs.fw);

            this.LogInfo(Ccs.fx, request);

            if (!IsConnected)
            {
                var exception = new Exception(Ccs.dc);

                this.LogWarn(exception.Message);
                _newDemoCredentialsEvent.SafeInvoke(request, exception);
                return;
            }

            _obtainQueue.Enqueue(request);

            var message = new ClientMsg
            {
                obtain_demo_credentials = new WebAPI_1.ObtainDemoCredentials
                {
                    client_id = Ccs.cs,
                    private_label = Ccs.cs,
                    first_name = request.FirstName,
                    second_name = request.LastName,
                    e_mail = request.Email
                }
            };

            SendClientMsg(message);
        }

        /// <summary>
        /// Returns the same text that is used as the listener thread's name.
        /// </summary>
        public override string ToString()
        {
            return Ccs.cv;
        }

        /// <summary>
        /// Holds the state of one symbol search; Result returns the same list, which grows as more
        /// resolution reports for the search arrive.
        /// </summary>
        private sealed class SearchSecurity
        {
            public SearchSecurity(long id, SecurityFilter filter)
            {
                if (filter == null)
                    throw new ArgumentNullException(Ccs.fs);

                Id = id;
                Filter = filter;
                Securities = new List<Security>();
            }

            public long Id { get; private set; }

            public SecurityFilter Filter { get; private set; }

            public List<Security> Securities { get; private set; }

            public IEnumerable<Security> Result => Securities;
        }

        /// <summary>
        /// Keeps the server's open position lots by lot id so that each position status can add,
        /// replace or remove a single lot before the totals are worked out again.
        /// </summary>
        private sealed class CqgPositionInfo : PositionInfo
        {
            private readonly Dictionary<int, OpenPosition> _openPositions = new Dictionary<int, OpenPosition>();

            public CqgPositionInfo(Position position)
                : base(position, 0, false)
            {
            }

            /// <summary>
            /// A non-zero qty adds or replaces the lot, and a zero qty removes it; the totals are
            /// then recomputed from all remaining lots. For example, lots of 2 at 100 and 1 at 103
            /// give an amount of 303 and a volume of 3, so AveragePrice is 101 and Volume is 3, or
            /// -3 when isShort. Lot prices are used as received, without TickSize scaling, and with
            /// no lots left both values become 0.
            /// </summary>
            public void Process(OpenPosition openPosition, bool isShort)
            {
                if (openPosition.qty != 0U)
                    _openPositions[openPosition.id] = openPosition;
                else
                    _openPositions.Remove(openPosition.id);

                long volume = 0L;
                var amount = 0m;

                foreach (var item in _openPositions.Values)
                {
                    amount += (decimal)item.price * item.qty;
                    volume += item.qty;
                }

                Position.Volume = (int)volume * (isShort ? -1 : 1);
                Position.AveragePrice = volume != 0L ? amount / volume : 0m;
            }
        }
    }
}
