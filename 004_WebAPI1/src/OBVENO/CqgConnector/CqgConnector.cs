/*
 * Connects the framework's BaseConnector to a broker WebAPI that exchanges protobuf-net messages
 * over a secure WebSocket, covering logon, market data, accounts, positions, orders and
 * demo-account registration. OnConnect opens the socket and sends a Logon once it opens. Each
 * binary frame is deserialized to a ServerMsg and passed to Enqueue, and OnProcess later
 * dispatches each section of it to its own handler. Contract metadata from any report fills
 * _contractCurrencies, and the lookups for security keys, account names and order contract ids all
 * depend on it, so a contract must be described before its positions, orders or quotes can be
 * handled. Accounts are split into one portfolio per account and currency, cached in
 * _accountCurrencies, while server times are millisecond offsets from the BaseTime received at
 * logon and server prices are scaled by each security's PriceMultiplier. Demo credential requests
 * reuse the _webSocket field on a separate connection, with their own queue and lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using ProtoBuf;
using WebSocket4Net;

namespace OBVENO.CqgConnector
{
    /// <summary>
    /// The dictionaries below are read and written from OnProcess and the On* overrides without any
    /// lock in this class; only the demo-credential queue and the demo use of _webSocket are
    /// guarded, by _demoCredentialsSync.
    /// </summary>
    public class CqgConnector : BaseConnector<WebAPI.ServerMsg, string, string>
    {
        #region Fields

        /// <summary>
        /// Maps (account id, currency) to a portfolio name. The Currencies.Undefined entry holds
        /// the base name built from the accounts report, and __GetAccountId creates the entries for
        /// other currencies on demand.
        /// </summary>
        private readonly Dictionary<Tuple<int, Currencies>, string> _accountCurrencies = new Dictionary<Tuple<int, Currencies>, string>();
        /// <summary>
        /// Maps a server contract id to (the symbol key used with ProcessSecurity, the contract
        /// currency). __ProcessContractMetadata fills it, and __GetSecurityId, the contract
        /// overload of __GetAccountId, OnGetPortfolios and OnRegisterOrder read it.
        /// </summary>
        private readonly Dictionary<uint, Tuple<string, Currencies>> _contractCurrencies = new Dictionary<uint, Tuple<string, Currencies>>();
        /// <summary>
        /// Holds per-position bookkeeping (open lots and realized P&amp;L groups), created lazily
        /// through SafeGet by the position status and trade handlers.
        /// </summary>
        private readonly Dictionary<Position, PositionInfo> _positions = new Dictionary<Position, PositionInfo>();
        /// <summary>
        /// Holds open symbol searches, keyed by the information request id; an entry is removed
        /// when a matching symbol resolution report arrives.
        /// </summary>
        private readonly Dictionary<long, SearchInfo> _pendingSearchInfoRepo = new Dictionary<long, SearchInfo>();
        /// <summary>
        /// Holds the first order of an OCO group, keyed by OCOGroup, until its partner is
        /// registered.
        /// </summary>
        private readonly Dictionary<string, Order> _ocoRepo = new Dictionary<string, Order>();
        /// <summary>
        /// Scratch buffer for the order book levels of a single real-time market data message; it
        /// is reset at the start of each message and flushed at the end.
        /// </summary>
        private readonly MarketDepthBuffer __bookDepth = new MarketDepthBuffer();
        /// <summary>
        /// Pending demo credential requests. The head is removed only when a result for it arrives,
        /// so it is sent again on a new connection if none came.
        /// </summary>
        private readonly Queue<DemoCredentials> _demoCredentials = new Queue<DemoCredentials>();
        /// <summary>
        /// Guards both the demo queue and the demo flow's assignments to _webSocket.
        /// </summary>
        private readonly object _demoCredentialsSync = new object();
        /// <summary>
        /// Shared by the trading session and the demo registration flow. ObtainDemoCredentials
        /// opens its own connection only while this field is null.
        /// </summary>
        private WebSocket _webSocket;
        /// <summary>
        /// Set from the logon result. Every server timestamp and every outgoing when_utc_time is a
        /// millisecond offset from it, so an offset of 1500 means BaseTime plus 1.5 seconds.
        /// </summary>
        private DateTime BaseTime;
        /// <summary>
        /// Set to true when connecting and cleared by a SUCCESS logon result. The Closed handler
        /// reconnects only while it is false, that is, after a session was established.
        /// </summary>
        private bool HasLogon;
        /// <summary>
        /// Set by OnDisconnect, and by a forced logoff when ReconnectOnForced is off. It suppresses
        /// the automatic reconnect in the Closed handler and is reset by OnConnect.
        /// </summary>
        private bool Stopping;

        private string _address;
        private int _port;
        private string _login;
        private string _password;
        private bool _reconnectOnForced;

        #endregion

        #region Properties

        /// <summary>
        /// The defaults point at a demo host on port 443 with empty credentials. The Logon uses
        /// whatever Login and Password hold at the moment the socket opens.
        /// </summary>
        public CqgConnector()
        {
            Address = "demoapi.cqg.com";
            Port = 443;
            Login = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// Поддерживает ли коннектор одновременную регистрацию ордеров для OCO стратегии выходов.
        /// </summary>
        public override bool IsSupportedServerOCO
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Принимаются ли коннектором Stop-ордера. Может изменяться в процессе работы коннектора.
        /// </summary>
        public override bool IsSupportedStopOrders
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Возвращает признак того, что коннектор подключен и функции риск-менеджмента будет (подтверждать / отменять).
        /// </summary>
        public override bool IsSupportedTradingFunctions
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Поддерживает ли коннектор заявки для российского рынка (MICEX и FORTS).
        /// </summary>
        public override bool IsSupportedRussianMarket
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Поддерживает ли коннектор американские фьючерсы (продукты CME, NYBOT, NYMEX, CBOT и т.п.)
        /// </summary>
        public override bool IsSupportedAmericanFutures
        {
            get
            {
                return true;
            }
        }

        public string Address
        {
            get
            {
                return _address;
            }

            set
            {
                _address = value;
            }
        }

        public int Port
        {
            get
            {
                return _port;
            }

            set
            {
                _port = value;
            }
        }

        public string Login
        {
            get
            {
                return _login;
            }

            set
            {
                _login = value;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// When true, a FORCED logoff leaves Stopping false, so the socket close calls
        /// base.OnReconnect, provided the logon had succeeded.
        /// </summary>
        public bool ReconnectOnForced
        {
            get
            {
                return _reconnectOnForced;
            }

            set
            {
                _reconnectOnForced = value;
            }
        }

        #endregion

        #region BaseConnector Members

        /// <summary>
        /// Each connect builds a fresh WebSocket and first clears the contract, account, search and
        /// position caches, so ids from an earlier session are not reused. The OCO holding map and
        /// the demo queue are left untouched.
        /// </summary>
        protected override void OnConnect()
        {
            // HasLogon stays true until a SUCCESS logon result arrives, so a close during the
            // handshake or after a rejected logon does not trigger a reconnect.
            HasLogon = true;
            Stopping = false;

            __ClearRepository();

            var address = string.Format("wss://{0}:{1}", Address, Port);
            this.LogInfo(Resources.ConnectionTo, address);

            _webSocket = new WebSocket(address);
            // base.OnConnect runs as soon as the transport opens and before the Logon is sent. The
            // session is reported connected only later, by OnConnected in __ProcessLogonResult.
            _webSocket.Opened += (s, e) =>
                                {
                                    this.LogInfo(Resources.ConnectionSucceeded);

                                    base.OnConnect();

                                    var logon = new WebAPI.Logon
                                    {
                                        user_name = Login,
                                        password = Password,
                                        client_id = "OBVENO",
                                        client_version = "1.0",
                                        collapsing_level = 3,
                                        drop_concurrent_session = true,
                                        protocol_version_major = 1,
                                        protocol_version_minor = 27,
                                        private_label = "OBVENO"
                                    };

                                    var msg = new WebAPI.ClientMsg
                                    {
                                        logon = logon
                                    };

                                    __SendMessage(msg);
                                };
            // base.OnDisconnected is raised on every close. base.OnReconnect follows only when
            // logon had succeeded (HasLogon false) and the stop was not deliberate.
            _webSocket.Closed += (s, e) =>
                                {
                                    this.LogInfo(Resources.ClosedByRemote);

                                    base.OnDisconnected();

                                    if (!HasLogon && !Stopping)
                                        base.OnReconnect();
                                };

            // The error is reported and the socket is closed if still open. That close runs the
            // Closed handler, which makes the reconnect decision.
            _webSocket.Error += (s, e) =>
                                {
                                    this.LogError(Resources.Error, e.Exception);

                                    RaiseError(e.Exception);

                                    if (_webSocket != null && _webSocket.State == WebSocketState.Open)
                                        _webSocket.Close();
                                };

            _webSocket.DataReceived += __WebSocketOnDataReceived;

            _webSocket.Open();
        }

        /// <summary>
        /// Stopping is set before the Logoff is sent, so the close that follows does not reconnect.
        /// The socket itself is closed when the server's LoggedOff message is processed in
        /// OnProcess.
        /// </summary>
        protected override void OnDisconnect()
        {
            Stopping = true;

            this.LogInfo(Resources.Disconnecting);

            var msg = new WebAPI.ClientMsg { logoff = new WebAPI.Logoff() };

            __SendMessage(msg);
        }

        /// <summary>
        /// Runs on the socket's callback. It only deserializes the protobuf frame and hands it to
        /// Enqueue, leaving all handling to OnProcess; a frame that fails to deserialize is logged
        /// and dropped.
        /// </summary>
        private void __WebSocketOnDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                WebAPI.ServerMsg packet;

                using (var mem = new MemoryStream(e.Data))
                    packet = Serializer.Deserialize<WebAPI.ServerMsg>(mem);

                this.LogDebug("<<<{0}", packet);

                Enqueue(packet);
            }
            catch (Exception ex)
            {
                this.LogError(Resources.DeserializationError, ex);
            }
        }

        /// <summary>
        /// Serializes the message into a byte array and sends it as one binary frame. Every
        /// failure, including the InvalidOperationException raised when no socket exists yet, is
        /// logged and swallowed, so callers never see send errors.
        /// </summary>
        private void __SendMessage(WebAPI.ClientMsg packet)
        {
            try
            {
                if (_webSocket == null)
                    throw new InvalidOperationException();

                this.LogDebug("{0:__SendMessage}", packet);

                byte[] data;

                using (var mem = new MemoryStream())
                {
                    Serializer.Serialize(mem, packet);
                    data = mem.ToArray();
                }

                _webSocket.Send(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                this.LogError(Resources.SerializationError, ex);
            }
        }

        /// <summary>
        /// Runs on every connect. _ocoRepo and the demo queue are not part of it.
        /// </summary>
        private void __ClearRepository()
        {
            this.LogDebug("Clearing repositories and bidirectional interconnections...");

            _contractCurrencies.Clear();
            _accountCurrencies.Clear();
            _pendingSearchInfoRepo.Clear();
            _positions.Clear();
        }

        #endregion

        #region BaseConnector Processing Members

        /// <summary>
        /// Handles the populated sections of one ServerMsg in a fixed order. Logon result and
        /// logoff come first, then information reports (which can register contracts), market data
        /// status and quotes, trade subscription status, snapshot completion, order rejects and
        /// statuses, positions, collateral and finally ping. Handlers that resolve contract ids
        /// throw InvalidOperationException for contracts not yet described.
        /// </summary>
        protected override void OnProcess(WebAPI.ServerMsg message)
        {
            message.logon_result.SafeObjectAction(__ProcessLogonResult);

            message.logged_off.SafeObjectAction(loggedOff =>
                                        {
                                            var reason = (WebAPI.LoggedOff.LogoffReason)loggedOff.logoff_reason;

                                            this.LogInfo(Resources.Disconnecting_reason, reason, loggedOff.text_message);

                                            switch (reason)
                                            {
                                                // FORCED sets Stopping from ReconnectOnForced and
                                                // then shares the close path with the other reasons.
                                                // Every listed reason closes the socket; an unlisted
                                                // reason throws ArgumentOutOfRangeException.
                                                case WebAPI.LoggedOff.LogoffReason.FORCED:
                                                    Stopping = !ReconnectOnForced;
                                                    goto case WebAPI.LoggedOff.LogoffReason.BY_REQUEST;
                                                case WebAPI.LoggedOff.LogoffReason.BY_REQUEST:
                                                case WebAPI.LoggedOff.LogoffReason.REDIRECTED:
                                                case WebAPI.LoggedOff.LogoffReason.REASSIGNED:
                                                    _webSocket.Close();
                                                    break;
                                                default:
                                                    throw new ArgumentOutOfRangeException();
                                            }
                                        });

            message.information_report.SafeCollectionAction(__ProcessInformationReport);

            message.market_data_subscription_status.SafeCollectionAction(subscriptionStatus =>
                                                            {
                                                                // __GetSecurityId throws for a contract id that has
                                                                // not yet arrived through contract metadata.
                                                                var security = __GetSecurityId(subscriptionStatus.contract_id);

                                                                const SubscriptionType types = SubscriptionType.PricesAndOptions;

                                                                ProcessSecurity(security, s =>
                                                                {
                                                                    var statusCode = (WebAPI.MarketDataSubscriptionStatus.StatusCode)subscriptionStatus.status_code;

                                                                    // SUCCESS and the three failure codes raise a
                                                                    // registration result, with a null error or an
                                                                    // exception respectively. DELETED and DISCONNECTED
                                                                    // only log, and any other code is ignored.
                                                                    switch (statusCode)
                                                                    {
                                                                        case WebAPI.MarketDataSubscriptionStatus.StatusCode.SUCCESS:
                                                                            this.LogInfo(Resources.SuccessRegistration, s, (WebAPI.MarketDataSubscription.Level)subscriptionStatus.level);
                                                                            RaiseRegisterSecurityResult(s, types, null);
                                                                            break;
                                                                        case WebAPI.MarketDataSubscriptionStatus.StatusCode.DELETED:
                                                                        case WebAPI.MarketDataSubscriptionStatus.StatusCode.DISCONNECTED:
                                                                            this.LogError("Market data subscription {0} closed: {1} {2}",
                                                                                            security,
                                                                                            statusCode,
                                                                                            subscriptionStatus.text_message);
                                                                            break;
                                                                        case WebAPI.MarketDataSubscriptionStatus.StatusCode.FAILURE:
                                                                        case WebAPI.MarketDataSubscriptionStatus.StatusCode.INVALID_PARAMS:
                                                                        case WebAPI.MarketDataSubscriptionStatus.StatusCode.ACCESS_DENIED:
                                                                            this.LogError(Resources.RegitrationSecurityFailed,
                                                                                            s,
                                                                                            statusCode,
                                                                                            subscriptionStatus.text_message);
                                                                            RaiseRegisterSecurityResult(s, types,
                                                                                                new Exception(string.Format(Resources.RegistrationSecurityFailed,
                                                                                                                            statusCode,
                                                                                                                            subscriptionStatus.text_message)));
                                                                            break;
                                                                    }
                                                                });
                                                            });

            message.real_time_market_data.SafeCollectionAction(__ProcessRealTimeMarketData);

            // Trade subscription statuses are only logged, with the text message when one is
            // present.
            message.trade_subscription_status.SafeCollectionAction(tradeSubscription =>
                                                    {
                                                        var statusCode = (WebAPI.TradeSubscriptionStatus.StatusCode)tradeSubscription.status_code;

                                                        if (!string.IsNullOrWhiteSpace(tradeSubscription.text_message))
                                                            this.LogInfo(Resources.SubscriptionStatusDesc, tradeSubscription.id, statusCode, tradeSubscription.text_message);
                                                        else
                                                            this.LogInfo(Resources.SubscriptionStatus, tradeSubscription.id, statusCode);
                                                    });

            message.trade_snapshot_completion.SafeCollectionAction(__ProcessTradeSnapshotComplition);

            message.order_request_reject.SafeCollectionAction(__ProcessOrderRequestReject);

            message.order_status.SafeCollectionAction(__ProcessOrderStatus);

            message.position_status.SafeCollectionAction(__ProcessPositionStatus);

            message.collateral_status.SafeCollectionAction(__ProcessCollateralStatus);

            message.ping.SafeObjectAction(__ProcessPing);
        }

        private void __ProcessLogonResult(WebAPI.LogonResult logonResult)
        {
            var resultCode = (WebAPI.LogonResult.ResultCode)logonResult.result_code;

            switch (resultCode)
            {
                // Clearing HasLogon here arms the automatic reconnect in the Closed handler for
                // this session.
                case WebAPI.LogonResult.ResultCode.SUCCESS:
                    HasLogon = false;

                    this.LogInfo(Resources.LogonResult, resultCode);

                    // base_time is parsed with the invariant culture in a fixed pattern with four
                    // fractional-second digits; ParseExact throws on any other shape.
                    BaseTime = DateTime.ParseExact(logonResult.base_time, "yyyyMMdd-HH:mm:ss.ffff", CultureInfo.InvariantCulture);

                    // информация
                    __SendInformationReport();
                    
                    // подписка торговые сообщения
                    __SendTradeSubscription();

                    // The account request, balance request and trade subscription are all sent
                    // before OnConnected is raised.
                    OnConnected();

                    break;

                // The redirect URL only goes into the error. No connection to it is attempted, and
                // because HasLogon is still true the close does not reconnect.
                case WebAPI.LogonResult.ResultCode.REDIRECTED:
                    this.LogInfo(Resources.LogonRedirect, resultCode, logonResult.text_message, logonResult.redirect_url);
                    RaiseError(new Exception(Resources.LogonError + logonResult.redirect_url));
                    _webSocket.Close();

                    break;

                // Each of these outcomes raises an error and closes the socket; HasLogon is still
                // true, so no reconnect follows.
                case WebAPI.LogonResult.ResultCode.FAILURE:
                case WebAPI.LogonResult.ResultCode.NO_ONETIME_PASSWORD:
                case WebAPI.LogonResult.ResultCode.PASSWORD_EXPIRED:
                case WebAPI.LogonResult.ResultCode.CONCURRENT_SESSION:
                    this.LogInfo(Resources.LogonResultText, resultCode, logonResult.text_message);
                    RaiseError(new Exception(string.Format(Resources.DemoRegistrationDesc, resultCode, logonResult.text_message)));
                    _webSocket.Close();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Echoes the token and ping time and stamps pong_utc_time as milliseconds since BaseTime,
        /// so a pong sent 2.5 seconds after the base time carries 2500.
        /// </summary>
        private void __ProcessPing(WebAPI.Ping ping)
        {
            this.LogDebug("{0}, {1}", BaseTime.AddMilliseconds(ping.ping_utc_time), ping.token);

            var msg = new WebAPI.ClientMsg
                        {
                            pong = new WebAPI.Pong
                                        {
                                            token = ping.token,
                                            ping_utc_time = ping.ping_utc_time,
                                            pong_utc_time = (long)(DateTime.UtcNow - BaseTime).TotalMilliseconds
                                        }
                        };

            __SendMessage(msg);
        }

        /// <summary>
        /// Sends two separate messages. The first is a one-off accounts request, whose report
        /// builds the base portfolios. The second is a subscribed last-statement balances request,
        /// whose reports fill in the balances once those portfolios exist.
        /// </summary>
        private void __SendInformationReport()
        {
            var accountsRequest = new WebAPI.InformationRequest
            {
                id = IdGenerator.GetUint(),
                accounts_request = new WebAPI.AccountsRequest()
            };

            this.LogInfo("InformationRequest [AccountsRequest], Id = {0}", accountsRequest.id);

            var msg = new WebAPI.ClientMsg();
            msg.information_request.Add(accountsRequest);

            __SendMessage(msg);

            var brokerageRequest = new WebAPI.InformationRequest
            {
                id = IdGenerator.GetUint(),
                last_statement_balances_request = new WebAPI.LastStatementBalancesRequest(),
                subscribe = true
            };

            this.LogInfo("InformationRequest [LastStatementBalancesRequest], Id = {0}", brokerageRequest.id);

            var msg2 = new WebAPI.ClientMsg();
            msg2.information_request.Add(brokerageRequest);

            __SendMessage(msg2);
        }

        /// <summary>
        /// Subscribes to positions, orders and collateral in one TradeSubscription under a new id;
        /// publication_type and match_intraday_first are sent as given.
        /// </summary>
        private void __SendTradeSubscription()
        {
            var subscriptionMsg = new WebAPI.TradeSubscription
            {
                publication_type = 4,
                match_intraday_first = false,
                subscribe = true,
                id = IdGenerator.GetUint(),
            };

            subscriptionMsg.subscription_scope.Add((uint)WebAPI.TradeSubscription.SubscriptionScope.POSITIONS);
            subscriptionMsg.subscription_scope.Add((uint)WebAPI.TradeSubscription.SubscriptionScope.ORDERS);
            subscriptionMsg.subscription_scope.Add((uint)WebAPI.TradeSubscription.SubscriptionScope.COLLATERAL);

            this.LogInfo("TradeSubscriptionMessage,  Id = {0}", subscriptionMsg.id);

            var msg = new WebAPI.ClientMsg();

            msg.trade_subscription.Add(subscriptionMsg);

            __SendMessage(msg);
        }

        /// <summary>
        /// FAILURE, DROPPED and DISCONNECTED are logged and dropped. NOT_FOUND logs a warning for
        /// symbol lookups but leaves the pending search entry in place, and unknown codes are
        /// ignored. For the accepted codes the first non-null report kind wins, checked in this
        /// order: symbol resolution, accounts, last statement balances, then session information.
        /// </summary>
        private void __ProcessInformationReport(WebAPI.InformationReport report)
        {
            var statusCode = (WebAPI.InformationReport.StatusCode)report.status_code;

            switch (statusCode)
            {
                case WebAPI.InformationReport.StatusCode.FAILURE:
                case WebAPI.InformationReport.StatusCode.DROPPED:
                case WebAPI.InformationReport.StatusCode.DISCONNECTED:
                    this.LogInfo("InformationReport(Id={0}) status: {1}", report.id, statusCode);
                    return;

                case WebAPI.InformationReport.StatusCode.SUCCESS:
                case WebAPI.InformationReport.StatusCode.SUBSCRIBED:
                case WebAPI.InformationReport.StatusCode.UPDATE:
                    break;

                case WebAPI.InformationReport.StatusCode.NOT_FOUND:
                    if (report.symbol_resolution_report != null)
                    {
                        this.LogWarn("NOT_FOUND symbol: {0}", report.id);
                    }
                    return;

                default:
                    return;
            }

            if (report.symbol_resolution_report != null)
            {
                __ProcessSymbolResolutionReport(report.id, report.symbol_resolution_report);
                return;
            }

            if (report.accounts_report != null)
            {
                __ProcessAccountsReport(report.accounts_report);
                return;
            }

            if (report.last_statement_balances_report != null)
            {
                __ProcessLastStatementBalancesReport(report.last_statement_balances_report);
                return;
            }

            if (report.session_information_report != null)
            {
                __ProcessSessionInformationReport(report.session_information_report);
            }
        }

        // ищем контракт
        private void __ProcessSymbolResolutionReport(long id, WebAPI.SymbolResolutionReport symbol)
        {
            // A report whose id has no pending search, such as a second report for the same
            // request, is logged and ignored.
            var search = _pendingSearchInfoRepo.TryGetValue(id);

            if (search == null)
            {
                this.LogError("Security is not found: {0}", symbol);
                return;
            }

            // Because the entry is removed before processing, each search is answered at most
            // once, with the single security resolved from this report.
            _pendingSearchInfoRepo.Remove(id);

            var security = __ProcessContractMetadata(symbol.contract_metadata);

            search.Securities.Add(security);

            RaiseSearchSecuritiesResult(search.Filter, null, search.GetFiltered());
        }

        /// <summary>
        /// Обработка описания контракта. Создает/Обновляет контракт (Security) в базе.
        /// </summary>
        /// <param name="contractMetadata">Описания контракта</param>
        /// <returns>Контракт (Security)</returns>
        private Security __ProcessContractMetadata(WebAPI.ContractMetadata contractMetadata)
        {
            var symbol = contractMetadata.contract_symbol;
            // формат <descID><exchID>
            var exchAndSec = contractMetadata.title.ConvertToCqgSymbol();
            var id = exchAndSec.Item1 + Constants.TitleSeparator + exchAndSec.Item2;

            Security security = null;
            // The callback sets the descriptive fields only when ProcessSecurity reports the
            // security as new, so an existing security keeps its code, exchange and tick values.
            // The result is taken from inside the callback, so the callback must run for IsinId to
            // be set below.
            ProcessSecurity(symbol, id, contractMetadata, (contractData, isNew, sec) =>
            {
                if (isNew)
                {
                    sec.SecurityId = id;
                    sec.Code = exchAndSec.Item1;
                    sec.Exchange = exchAndSec.Item2;
                    sec.Instrument = contractMetadata.description;
                    sec.Type = SecType.Unknown;
                    sec.TickSize = (decimal)contractMetadata.tick_size;
                    sec.TickCost = (decimal)contractMetadata.tick_value;
                    // PriceMultiplier converts the server's integer price units. For example, a
                    // raw price of 12345 with a scale of 0.01 becomes 123.45 in orders, trades and
                    // quotes.
                    sec.PriceMultiplier = (decimal)contractMetadata.correct_price_scale;

                    this.LogInfo("New security {0}: Code={1}, Exchange={2}, TickSize={3}, TickCost={4}, Permissions=[{5}]",
                                    sec, 
                                    sec.Code, 
                                    sec.Exchange, 
                                    sec.TickSize, 
                                    sec.TickCost,
                                    string.Join(", ", contractData.permission.Select(p => (WebAPI.ContractMetadata.Permission)p)));
                }

                security = sec;
            });

            // IsinId carries the server contract id; subscriptions and orders cast it back to
            // uint.
            security.IsinId = (int)contractMetadata.contract_id;

            // Overwritten on every description, so the symbol key and currency stay current for
            // later id lookups.
            _contractCurrencies[contractMetadata.contract_id] = new Tuple<string, Currencies>(symbol, contractMetadata.currency.ConvertCurrency());

            return security;
        }

        /// <summary>
        /// Walks brokerages, sales series and accounts, registering one base portfolio per account
        /// with Currencies.Undefined and the integer account id in Data. The name combines the
        /// account name with the brokerage account id, so name Main and id 123 give "Main (123)".
        /// </summary>
        private void __ProcessAccountsReport(WebAPI.AccountsReport report)
        {
            foreach (var brokerage in report.brokerage)
            {
                foreach (var accountRoot in brokerage.sales_series)
                {
                    foreach (var account in accountRoot.account)
                    {
                        int accId = account.account_id;

                        var accountId = string.Format("{0} ({1})", account.name, account.brokerage_account_id);

                        // основной текущий
                        _accountCurrencies[new Tuple<int, Currencies>(accId, Currencies.Undefined)] = accountId;

                        ProcessPortfolio<WebAPI.ServerMsg>(accountId, accountId, null, (data, portfolio) => 
                                                                        {
                                                                            portfolio.Data = accId;
                                                                            portfolio.Currency = Currencies.Undefined;
                                                                        });
                    }
                }
            }
        }

        /// <summary>
        /// For each balance, resolves or creates the account's portfolio in that currency and
        /// overwrites balance and open P&amp;L while zeroing ClosedPnL. __UpdatePortfolioBalance
        /// later rebuilds ClosedPnL from the positions.
        /// </summary>
        private void __ProcessLastStatementBalancesReport(WebAPI.LastStatementBalancesReport report)
        {
            foreach (var balance in report.balance)
            { 
                Action<WebAPI.Balance, Portfolio> process = null;

                var currency = balance.currency.ConvertCurrency();

                var accountId = __GetAccountId(balance.account_id, currency);

                if (accountId != null)
                {
                    ProcessPortfolio(accountId, accountId, balance,
                        process ?? (process = (data, portfolio) =>
                                                {
                                                    portfolio.Data = data.account_id;
                                                    portfolio.Currency = currency;
                                                    portfolio.Balance = (decimal)data.balance;
                                                    portfolio.ClosedPnL = 0m;
                                                    portfolio.OpenPnL = (decimal)data.upl;
                                                }));
                }
                else
                {
                    this.LogWarn("Account {0} not found", balance.account_id);
                }
            }
        }

        /// <summary>
        /// Session information is only logged, one line per schedule name.
        /// </summary>
        private void __ProcessSessionInformationReport(WebAPI.SessionInformationReport report)
        {
            foreach (var segment in report.session_segment)
            {
                foreach (var schedule in segment.session_schedule)
                {
                    this.LogInfo("SessionInfo: Exchange={0}", schedule.name);
                }
            }
        }

        /// <summary>
        /// Обработка позиций.
        /// </summary>
        /// <param name="positionStatus">Описание позиция</param>
        private void __ProcessPositionStatus(WebAPI.PositionStatus positionStatus)
        {
            // Metadata attached to the status is registered first so that the contract lookups
            // below can succeed; an unknown contract id throws InvalidOperationException.
            if (positionStatus.contract_metadata != null)
            {
                __ProcessContractMetadata(positionStatus.contract_metadata);
            }

            var secId = __GetSecurityId(positionStatus.contract_id);
            // The account name is chosen by the contract's currency, and a portfolio for that
            // currency is created if it is missing.
            var accId = __GetAccountId(positionStatus.account_id, positionStatus.contract_id);

            ProcessPosition<WebAPI.ServerMsg>(accId, secId, null, (data, isNew, pos) =>
                                                            {
                                                                var positionInfo = _positions.SafeGet(pos, p => new PositionInfo(pos));

                                                                // Each open position entry replaces or removes its
                                                                // lot by id. In a snapshot, an empty list means the
                                                                // position is flat, so all lots and stored P&L
                                                                // groups are cleared; in an update, an empty list
                                                                // changes no lots.
                                                                if (positionStatus.open_position.Count != 0)
                                                                {
                                                                    foreach (var openPosition in positionStatus.open_position)
                                                                    {
                                                                        positionInfo.UpdatePositionConstituentWithData(openPosition, positionStatus.is_short_open_position);
                                                                    }
                                                                }
                                                                else if (positionStatus.is_snapshot)
                                                                {
                                                                    positionInfo.__ClearOpenedPosition();
                                                                }

                                                                // Realized P&L is the sum over every
                                                                // purchase-and-sales group seen so far, with each
                                                                // group counted once by its id.
                                                                positionInfo.Position.RealizedPnL = positionInfo.__SumRealizedPnLIfNotProcessed(positionStatus.purchase_and_sales_group);
                                                                positionInfo.Process();

                                                                // __AutoComplete returns true only on the first
                                                                // status after this PositionInfo was created, so the
                                                                // callback returns true once per PositionInfo and
                                                                // false on later updates.
                                                                var hasOpenPosition = positionInfo.__AutoComplete();

                                                                // Market data is subscribed only when the base class
                                                                // reports the position as new, this is its first
                                                                // status and the volume is non-zero, so quotes
                                                                // arrive for revaluing open positions.
                                                                if (isNew && hasOpenPosition && pos.Volume != 0)
                                                                {
                                                                    // подписка котировки, если позиция открыта
                                                                    SubscribeToMarketData(pos.Security, SubscriptionType.PricesAndOptions);
                                                                }

                                                                return hasOpenPosition;
                                                            });

            // Recomputes the account's portfolio totals from all its positions after this position
            // changed.
            __UpdatePortfolioBalance(accId);
        }

        /// <summary>
        /// Writes only the account, currency and open P&amp;L (from ote); total margin is logged
        /// but not stored.
        /// </summary>
        private void __ProcessCollateralStatus(WebAPI.CollateralStatus collateralStatus)
        {
            var currency = collateralStatus.currency.ConvertCurrency();

            var accountId = __GetAccountId(collateralStatus.account_id, currency);

            if (accountId != null)
            {
                ProcessPortfolio(accountId, accountId, collateralStatus, (data, portfolio) =>
                                                                                {
                                                                                    portfolio.Data = data.account_id;
                                                                                    portfolio.Currency = collateralStatus.currency.ConvertCurrency();
                                                                                    this.LogDebug("Account {0} total margin {1}", accountId, collateralStatus.total_margin);
                                                                                    portfolio.OpenPnL = (decimal)collateralStatus.ote;
                                                                                });
            }
            else
            {
                this.LogWarn("Account {0} not found", collateralStatus.account_id);
            }
        }

        private void __ProcessOrderRequestReject(WebAPI.OrderRequestReject reject)
        {
            // The reject is reported against request_id, which OnRegisterOrder, OnModifyOrder and
            // the cancel path set from the order's or request's ExtId.
            ProcessOrderError(reject.request_id, string.Format("Code = {0}, Text = {1}", reject.reject_code, reject.text_message));
        }

        private void __ProcessOrderStatus(WebAPI.OrderStatus orderStatus)
        {
            if (orderStatus.contract_metadata != null)
            {
                foreach (var cm in orderStatus.contract_metadata)
                {
                    __ProcessContractMetadata(cm);
                }
            }

            if (orderStatus.order == null)
            {
                return;
            }

            // The first transaction supplies the reject text below, while the last one supplies
            // the id used for cancels.
            var transaction = orderStatus.transaction_status.FirstOrDefault();

            // cl_order_id is the ExtId string sent with the order, parsed back to a long to find
            // the local order.
            var id = orderStatus.order.cl_order_id.ToLong();

            var status = (WebAPI.OrderStatus.Status)orderStatus.status;

            var secId = __GetSecurityId(orderStatus.order.contract_id);
            var accId = __GetAccountId(orderStatus.order.account_id, orderStatus.order.contract_id);

            // __ProcessCancelOrder sends the cancel's own id as cl_order_id and the order's ExtId
            // as orig_cl_order_id. For example, an order with ExtId 10 cancelled under id 11 is
            // matched back to 10 here.
            if (status == WebAPI.OrderStatus.Status.CANCELLED)
            { 
                // сообшения об отмене брокер отправляет с id кансель заявки
                // cl_order_id заполняется уже после обработки ордера
                var lastTransaction = orderStatus.transaction_status.LastOrDefault();

                if (lastTransaction != null)
                {
                    id = lastTransaction.orig_cl_order_id.ToLong();
                }
            }

            // Live and final states update the order and then process every trade of every
            // transaction. Reject and disconnect states become an order error, and any other
            // status throws.
            switch (status)
            {
                case WebAPI.OrderStatus.Status.IN_TRANSIT:
                case WebAPI.OrderStatus.Status.WORKING:
                case WebAPI.OrderStatus.Status.EXPIRED:
                case WebAPI.OrderStatus.Status.IN_CANCEL:
                case WebAPI.OrderStatus.Status.IN_MODIFY:
                case WebAPI.OrderStatus.Status.CANCELLED:
                case WebAPI.OrderStatus.Status.FILLED:
                case WebAPI.OrderStatus.Status.SUSPENDED:
                case WebAPI.OrderStatus.Status.ACTIVEAT:
                    __ProcessOrder(accId, secId, id, orderStatus);

                    foreach (var trade in orderStatus.transaction_status.SelectMany(transactionStatus => transactionStatus.trade))
                    {
                        __ProcessTrade(accId, secId, id, trade);
                    }
                    
                    break;

                case WebAPI.OrderStatus.Status.REJECTED:
                case WebAPI.OrderStatus.Status.DISCONNECTED:
                    // Falls back to a fixed message when there is no transaction or it has no
                    // text.
                    var cancelText = transaction == null || !transaction.text_messageSpecified
                                        ? "Brokerage rejected the order. Check that you are trading on a valid account."
                                        : transaction.text_message;

                    ProcessOrderError(id, cancelText);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Statuses that map to OrderStates.None are skipped. Type, expiry, direction, quantity and
        /// prices are set only for a new order, while id, time, unfilled quantity and state are
        /// refreshed on every status.
        /// </summary>
        private void __ProcessOrder(string accId, string secId, long extId, WebAPI.OrderStatus status)
        {
            var order = status.order;

            var orderState = status.ConvertState();

            if (orderState == OrderStates.None)
                return;

            ProcessOrder<WebAPI.ServerMsg>(accId, secId, extId, null, (data, isNew, o) =>
                                                            {
                                                                if (isNew)
                                                                {
                                                                    o.Type = order.ConvertOrderType();
                                                                    o.ExpiryDate =  order.ConvertDt();
                                                                    o.Direction =  order.ConvertOrderDirection();
                                                                    // Limit and stop prices are scaled by
                                                                    // PriceMultiplier, so a raw price of zero stays
                                                                    // zero.
                                                                    o.Price = (decimal)order.limit_price * o.Security.PriceMultiplier;
                                                                    o.QuantityToFill = (int)order.qty;
                                                                    o.TriggerPrice = (decimal)order.stop_price * o.Security.PriceMultiplier;
                                                                }

                                                                o.Id = status.order_id;
                                                                o.Time = BaseTime.AddMilliseconds(status.status_utc_time);
                                                                o.Unfilled = (int)status.remaining_qty;

                                                                o.State = orderState;

                                                                return o.State != OrderStates.None ? isNew : (bool?)null;
                                                            });
        }

        /// <summary>
        /// Each fill becomes a MyTrade under its parent order, and the same trade is fed to the
        /// PositionInfo of its position. The position callback returns false only when the trade
        /// was applied and no open position is flagged; otherwise it returns null.
        /// </summary>
        private void __ProcessTrade(string accId, string secId, long parentId, WebAPI.Trade trade)
        {
            var id = trade.trade_id;

            ProcessMyTrade<WebAPI.ServerMsg>(accId, secId, parentId, null, id, null, (data, myTrade) =>
            {
                myTrade.Time = BaseTime.AddMilliseconds(trade.trade_utc_time);
                myTrade.Price = (decimal)trade.price * myTrade.Security.PriceMultiplier;
                myTrade.Volume = (int)trade.qty;

                ProcessPosition<WebAPI.ServerMsg>(accId, myTrade.SecurityId, data, (positionData, isNew, position) =>
                {
                    var positionInfo = _positions.SafeGet(position, p => new PositionInfo(position));

                    if (positionInfo.Process(myTrade))
                    {
                        if (!positionInfo.__HasOpenPosition())
                        {
                            return false;
                        }
                    }

                    return null;
                });
            });
        }

        private void __ProcessTradeSnapshotComplition(WebAPI.TradeSnapshotCompletion completion)
        {
            this.LogDebug("TradeSnapshotCompletion, SubscriptionId = {0}", completion.subscription_id);
        }

        /// <summary>
        /// Processes one batch of quotes for a contract. A quote without its own time reuses the
        /// time of the last quote that had one, and a trade seen before any timestamp is dropped.
        /// Book levels are collected along the way and published as depths once, at the end.
        /// </summary>
        private void __ProcessRealTimeMarketData(WebAPI.RealTimeMarketData marketData)
        {
            var quotes = marketData.quote;

            if (quotes == null)
            {
                return;
            }

            var securityId = __GetSecurityId(marketData.contract_id);

            ProcessSecurity(securityId, security =>
            {
                // The buffer is shared across calls, so it is cleared before collecting this
                // message's levels.
                __bookDepth.Reset();

                var time = DateTime.MinValue;

                foreach (var quote in quotes)
                {
                    var type = (WebAPI.Quote.Type)quote.type;

                    if (quote.quote_utc_time != 0)
                    {
                        time = BaseTime.AddMilliseconds(quote.quote_utc_time);
                    }

                    // Example: a raw price of 250 with a multiplier of 0.25 gives 62.5.
                    var price = (decimal)quote.price * security.PriceMultiplier;

                    switch (type)
                    {
                        case WebAPI.Quote.Type.TRADE:
                            if (time != DateTime.MinValue)
                            {
                                ProcessTick(security, 0, time, default(TradeDirection), price, (int)quote.volume, string.Empty, 0);
                            }
                            break;

                        // Changes to the best bid or ask also revalue positions in this security
                        // and their portfolios.
                        case WebAPI.Quote.Type.BESTBID:
                            ProcessBestBidAsk(security, time, MarketDataType.Bid, price, (int)quote.volume, string.Empty);
                            __UpdatePositionsPnL(security);
                            break;

                        case WebAPI.Quote.Type.BESTASK:
                            ProcessBestBidAsk(security, time, MarketDataType.Ask, price, (int)quote.volume, string.Empty);
                            __UpdatePositionsPnL(security);
                            break;

                        case WebAPI.Quote.Type.BID:
                            __bookDepth.Update(security, time, MarketDataType.Bid, price, (int)quote.volume);
                            break;

                        case WebAPI.Quote.Type.ASK:
                            __bookDepth.Update(security, time, MarketDataType.Ask, price, (int)quote.volume);
                            break;

                        // Settlement quotes are ignored, and an unknown quote type throws
                        // ArgumentOutOfRangeException.
                        case WebAPI.Quote.Type.SETTLEMENT:
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // When Flush returns null, no depth event is raised.
                var depths = __bookDepth.Flush();

                if (depths != null)
                {
                    ProcessMarketDepths(securityId, s => depths);
                }
            });
        }
        
        /// <summary>
        /// Убедиться, что счет с указанным Id есть в таблице счетов
        /// </summary>
        /// <param name="id">Id счета</param>
        /// <param name="currencies">Основная валюта счета</param>
        /// <returns>Запрошенный счет</returns>
        private string __GetAccountId(int id, Currencies currencies)
        {
            // Looks up the exact (account, currency) pair first. On a miss it derives a name from
            // the base account entry, registers a portfolio for that currency and caches it, so
            // later calls are plain lookups. A missing base entry, for example before the accounts
            // report has been processed, throws.
            var key = new Tuple<int, Currencies>(id, currencies);

            var accountId = _accountCurrencies.TryGetValue(key);

            if (accountId != null)
            {
                return accountId;
            }

            accountId = _accountCurrencies.TryGetValue(new Tuple<int, Currencies>(id, Currencies.Undefined));

            if (accountId == null)
            {
                throw new InvalidOperationException(string.Format("Can't find accountId {0}", id));
            }

            // Appends the currency's enum name in parentheses to the base name, so "Main (123)"
            // with currency C becomes "Main (123) (C)".
            accountId = string.Format("{0} ({1})", accountId, currencies);

            ProcessPortfolio<WebAPI.ServerMsg>(accountId, accountId, null, (data, portfolio) =>
                                                            {
                                                                portfolio.Data = id;
                                                                portfolio.Currency = currencies;
                                                            });

            _accountCurrencies[key] = accountId;

            return accountId;
        }

        /// <summary>
        /// Picks the account name by the currency of the given contract; a contract that has not
        /// been described throws.
        /// </summary>
        private string __GetAccountId(int id, uint contractId)
        {
            var tuple = _contractCurrencies.TryGetValue(contractId);

            if (tuple == null)
            {
                throw new InvalidOperationException(string.Format("Unknown contractId {0}", contractId));
            }

            return __GetAccountId(id, tuple.Item2);
        }
        
        /// <summary>
        /// Returns the symbol key stored from contract metadata, which is the key that
        /// ProcessSecurity and ProcessPosition take.
        /// </summary>
        private string __GetSecurityId(uint id)
        {
            var tuple = _contractCurrencies.TryGetValue(id);

            if (tuple == null)
            {
                throw new InvalidOperationException(string.Format("Cannot find security with internal id {0}", id));
            }

            return tuple.Item1;
        }

        private void __UpdatePositionsPnL(Security security)
        {
            // Where is lazy, so PositionInfo.Process runs for each position of this security as
            // the loop enumerates. Only positions for which it returns true are raised and have
            // their portfolio recalculated.
            var arr = _positions.Where(p => p.Key.Security == security).Where(p => p.Value.Process());

            foreach (var item in arr)
            {
                RaisePosition(item.Value.Position, false);

                __UpdatePortfolioBalance(item.Value.Position.AccountID);
            }
        }

        private void __UpdatePortfolioBalance(string accId)
        {
            // Rebuilds the totals from positions. The previous ClosedPnL is removed from Balance,
            // each position's realized P&L is added back to both, and unrealized P&L is summed
            // into OpenPnL. E.g. Balance 1000 with ClosedPnL 50 drops to 950, and positions
            // realizing 30 and 20 bring ClosedPnL back to 50 and Balance to 1000.
            ProcessPortfolio<WebAPI.ServerMsg>(accId, null, (data, portfolio) =>
                                            {
                                                var b = portfolio.Balance - portfolio.ClosedPnL;

                                                portfolio.Balance = b;
                                                portfolio.ClosedPnL = 0;
                                                portfolio.OpenPnL = 0;

                                                foreach (var pos in Positions.Where(p => p.AccountID == accId))
                                                {
                                                    portfolio.ClosedPnL += pos.RealizedPnL;
                                                    portfolio.Balance += pos.RealizedPnL;
                                                    portfolio.OpenPnL += pos.UnrealizedPnL;
                                                }
                                            });
        }

        /// <summary>
        /// Отправка запроса на поиск финансового инструмента.
        /// </summary>
        /// <param name="filter">Запрос на поиск финансового инструмента.</param>
        protected override void OnSearchSecurities(SecurityFilter filter)
        {
            // The same id is the key of the pending search and the information request id that the
            // symbol resolution report echoes back.
            var id = IdGenerator.GetUint();

            this.LogInfo("InformationRequest [SymbolResolutionRequest], Id = {0}. Filter=[{1}]", id, filter);

            _pendingSearchInfoRepo.Add(id, new SearchInfo(filter));

            var infoReq = new WebAPI.InformationRequest
            {
                id = id,
                symbol_resolution_request = new WebAPI.SymbolResolutionRequest
                                            {
                                                symbol = filter.ConvertToStandardCode()
                                            }
            };

            var msg = new WebAPI.ClientMsg();

            msg.information_request.Add(infoReq);

            __SendMessage(msg);
        }

        /// <summary>
        /// Запрос на поиск финансового инструмента по строковому ключу Security.SecurityId.
        /// </summary>
        /// <param name="securityId">Security.SecurityId.</param>
        protected override void OnSearchSecurities(string securityId)
        {
            // Lookup by SecurityId string is not supported; callers must use the filter overload.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Подписаться на получение рыночных данных. Например, котировок. Какие данные именно будут приходить, определяется параметром SubscriptionType.Type
        /// </summary>
        /// <param name="security">Финансовый инструмент, для которого делается запрос</param>
        /// <param name="subscriptionTypes">Тип получаемых данных.</param>
        protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            // Always subscribes at the TRADES_BBA_DOM level, whatever subscriptionTypes asks for;
            // the reply arrives as market_data_subscription_status.
            var msgMaster = new WebAPI.MarketDataSubscription
            {
                contract_id = (uint)security.IsinId,
                level = (uint)WebAPI.MarketDataSubscription.Level.TRADES_BBA_DOM
            };

            this.LogInfo("MarketDataSubcription Security={0}, Types={1}, Level={2}", security, subscriptionTypes, (WebAPI.MarketDataSubscription.Level)msgMaster.level);

            var msg = new WebAPI.ClientMsg();
            msg.market_data_subscription.Add(msgMaster);

            __SendMessage(msg);
        }

        /// <summary>
        /// Отписаться от получения рыночных данных.
        /// </summary>
        /// <param name="security">Финансовый инструмент.</param>
        /// <param name="subscriptionTypes">Тип передаваемых данных.</param>
        protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            // Unsubscribing sends the same message for the contract with level NONE.
            var msgMaster = new WebAPI.MarketDataSubscription
            {
                contract_id = (uint)security.IsinId,
                level = (uint)WebAPI.MarketDataSubscription.Level.NONE
            };

            this.LogInfo("MarketDataSubcription Security={0}, Types={1}", security, subscriptionTypes);

            var msg = new WebAPI.ClientMsg();
            msg.market_data_subscription.Add(msgMaster);

            __SendMessage(msg);
        }

        /// <summary>
        /// For a described contract, returns one portfolio per base account in the contract's
        /// currency, creating any that are missing; otherwise it falls back to the base
        /// implementation. Base portfolios are those with Currencies.Undefined, whose Data holds
        /// the int account id.
        /// </summary>
        protected override IEnumerable<Portfolio> OnGetPortfolios(Security security)
        {
            var tuple = _contractCurrencies.TryGetValue((uint)security.IsinId);

            if (tuple == null)
            {
                return base.OnGetPortfolios(security);
            }

            var portfolios = Portfolios.Where(p => p.Currency == Currencies.Undefined).ToArray();

            var result = new List<Portfolio>();

            foreach (var portfolio in portfolios)
            {
                int accId = (int)portfolio.Data;

                var accountId = __GetAccountId(accId, tuple.Item2);

                ProcessPortfolio<WebAPI.ServerMsg>(accountId, accountId, null, (data, p) =>
                                                             {
                                                                 p.Data = accId;
                                                                 p.Currency = tuple.Item2;
                                                                 result.Add(p);
                                                             });
            }

            return result;
        }

        protected override void OnRegisterOrder(Order order)
        {
            // Requires Portfolio.Data to hold the int account id and Security.IsinId to hold the
            // contract id. An undescribed contract throws before anything is sent.
            int accountId = (int)order.Portfolio.Data;

            var contractId = (uint)order.Security.IsinId;

            var tuple = _contractCurrencies.TryGetValue(contractId);

            if (tuple == null)
            {
                throw new InvalidOperationException(string.Format("Cannot find {0} id {1}", typeof(Security).Name, order.Security.SecurityId));
            }

            var currency = tuple.Item2;

            // If the chosen portfolio is in another currency, the order is moved to the account's
            // portfolio for the contract's currency.
            if (order.Portfolio.Currency != currency)
            {
                var accId = __GetAccountId(accountId, contractId);

                ProcessPortfolio<WebAPI.ServerMsg>(accId, accId, null, (data, portfolio) =>
                                                        {
                                                            portfolio.Data = accountId;
                                                            portfolio.Currency = currency;
                                                            order.Portfolio = portfolio;
                                                        });
            }

            var msg = new WebAPI.ClientMsg();

            // A plain order is sent at once, with its ExtId as the request id.
            if (string.IsNullOrWhiteSpace(order.OCOGroup))
            {
                var request = new WebAPI.OrderRequest
                { 
                    request_id = (uint)order.ExtId,
                    new_order = new WebAPI.NewOrder
                                { 
                                    suspend = false,
                                    order = order.ToCqgOrder(accountId, contractId, BaseTime) 
                                }
                };

                msg.order_request.Add(request);

                __SendMessage(msg);
            }
            else
            {
                // The first order of an OCO group is parked and nothing is sent. When the second
                // arrives, both go out as one OCO compound order identified by the parked order's
                // ExtId (request id and compound id), with the parked order listed first.
                var o = _ocoRepo.TryGetAndRemove(order.OCOGroup);

                if (o != null)
                {
                    var request = new WebAPI.OrderRequest
                    {
                        request_id = (uint)o.ExtId,
                        new_compound_order = new WebAPI.NewCompoundOrder
                                            {
                                                compound_order = new WebAPI.CompoundOrder
				        			                            {
                                                                    type = (uint)WebAPI.CompoundOrder.CompoundType.OCO_COMPOUND,
                                                                    cl_compound_id = o.ExtId.ToInvString(),
				        				                            compound_order_entry =
				        				                            {
				        					                            new WebAPI.CompoundOrderEntry { order = o.ToCqgOrder(accountId, contractId, BaseTime) },
                                                                        new WebAPI.CompoundOrderEntry { order = order.ToCqgOrder(accountId, contractId, BaseTime) }
				        				                            }
				        			                            }
		        					                        }
                    };

                    msg.order_request.Add(request);

                    __SendMessage(msg);
                }
                else
                {
                    _ocoRepo.Add(order.OCOGroup, order);
                }
            }
        }

        /// <summary>
        /// Prices are converted back to raw units by dividing by PriceMultiplier and truncating to
        /// int, so 123.456 with 0.01 becomes 12345. The request id and the new cl_order_id come
        /// from the new order's ExtId, while order_id and orig_cl_order_id identify the existing
        /// order.
        /// </summary>
        protected override void OnModifyOrder(Order order, Order neworder)
        {
            var request = new WebAPI.OrderRequest
            {
                request_id = (uint)neworder.ExtId,
                modify_order = new WebAPI.ModifyOrder
                            {
                                account_id = (int)neworder.Portfolio.Data,
                                when_utc_time = (long)(DateTime.UtcNow - BaseTime).TotalMilliseconds,
                                order_id = order.Id,
                                orig_cl_order_id = order.ExtId.ToInvString(),
                                cl_order_id = neworder.ExtId.ToInvString(),
                                duration = (uint)neworder.DurationToCqgType(),
                                good_thru_date = neworder.ToCqgTime(),
                                limit_price = (int)(neworder.Price / neworder.Security.PriceMultiplier),
                                stop_price = (int)(neworder.TriggerPrice / neworder.Security.PriceMultiplier),
                                qty = (uint)neworder.QuantityToFill
                            }
            };

            var msg = new WebAPI.ClientMsg();

            msg.order_request.Add(request);

            __SendMessage(msg);
        }
        
        /// <summary>
        /// Cancels the order and, for an OCO group, also the first other order in Orders with the
        /// same group, using a freshly generated id for the partner's cancel.
        /// </summary>
        protected override void OnCancelOrder(Order order, long extId)
        {
            __ProcessCancelOrder(order, extId);

            if (string.IsNullOrWhiteSpace(order.OCOGroup))
                return;
           
            var otherOrderPair = Orders.FirstOrDefault(o => o != order && o.OCOGroup == order.OCOGroup);

            if (otherOrderPair != null)
            {
                __ProcessCancelOrder(otherOrderPair, IdGenerator.GetLong());
            }
        }

        /// <summary>
        /// extId serves as both the request id and the cancel's cl_order_id, and orig_cl_order_id
        /// carries the order's ExtId. __ProcessOrderStatus relies on orig_cl_order_id to map a
        /// CANCELLED status back to the order.
        /// </summary>
        private void __ProcessCancelOrder(Order order, long extId)
        {
            var request = new WebAPI.OrderRequest
                            {
                                request_id = (uint)extId,
                                cancel_order = new WebAPI.CancelOrder
                                                {
                                                    account_id = (int)order.Portfolio.Data,
                                                    cl_order_id = extId.ToInvString(),
                                                    order_id = order.Id,
                                                    orig_cl_order_id = order.ExtId.ToInvString(),
                                                    when_utc_time = (long)(DateTime.UtcNow - BaseTime).TotalMilliseconds
                                                }
                            };

            var msg = new WebAPI.ClientMsg();

            msg.order_request.Add(request);

            __SendMessage(msg);
        }
        #endregion

        #region DemoRegistration

        /// <summary>
        /// Raised for each processed result: with the filled-in request and null on success, or
        /// with the request and an exception on failure.
        /// </summary>
        public event Action<DemoCredentials, Exception> NewDemoCredentials;

        /// <summary>
        /// Получение параметров подключения для демо аккаунта
        /// </summary>
        public void ObtainDemoCredentials(DemoCredentials request)
        {
            // The request and its first name, last name and e-mail are all required; each missing
            // one throws ArgumentNullException.
            if (request == null)
                throw new ArgumentNullException("request");

            if (string.IsNullOrEmpty(request.FirstName))
                throw new ArgumentNullException("request.FirstName", "First name is not specified.");

            if (string.IsNullOrEmpty(request.LastName))
                throw new ArgumentNullException("request.LastName", "Last name is not specified.");

            if (string.IsNullOrEmpty(request.Email))
                throw new ArgumentNullException("request.Email", "E-mail is not specified.");

            this.LogInfo("Запрос демо {0}", request);

            // The queueing and the null check share the lock with the socket handlers, so a call
            // made while a connection is active only adds its request for that connection to send.
            lock (_demoCredentialsSync)
            {
                _demoCredentials.Enqueue(request);

                if (_webSocket == null)
                    __ObtainDemoCredentials();
            }
        }

        /// <summary>
        /// Opens a connection to the configured address and sends queued requests one at a time.
        /// The head is sent when the socket opens, and after each received packet the head is sent
        /// again, or the socket is closed once the queue is empty. If the socket closes while
        /// requests remain, a new connection is opened.
        /// </summary>
        private void __ObtainDemoCredentials()
        {
            var address = string.Format("wss://{0}:{1}", Address, Port);
            this.LogInfo("Подключение к {0} для запроса демо...", address);

            _webSocket = new WebSocket(address);

            _webSocket.Opened += (s, e) =>
            {
                this.LogInfo("Соединение успешно.");

                __SendNextDemoRequest();
            };

            _webSocket.Error += (s, e) =>
            {
                this.LogError("Error: {0}", e.Exception);

                lock (_demoCredentialsSync)
                {
                    // Closes and releases the socket only while it is still open; otherwise the
                    // Closed handler decides what happens next.
                    if (_webSocket == null || _webSocket.State != WebSocketState.Open)
                        return;

                    _webSocket.Close();
                    _webSocket = null;
                }
            };

            _webSocket.Closed += (s, e) =>
            {
                this.LogInfo("Закрыт удаленно...");

                lock (_demoCredentialsSync)
                {
                    // An empty queue means the work is done; otherwise this handler, still under
                    // the lock, starts a fresh connection for the remaining requests.
                    if (_demoCredentials.Count == 0)
                        return;

                    this.LogInfo("Not completed demo request.");

                    __ObtainDemoCredentials();
                }
            };

            _webSocket.DataReceived += __WebSocketDemoCredentialsOnDataReceived;

            _webSocket.Open();
        }

        private void __SendNextDemoRequest()
        {
            lock (_demoCredentialsSync)
            {
                // When there is nothing left to send, the socket is closed and the field cleared,
                // so the next ObtainDemoCredentials call opens a new connection.
                if (__SendDemoRequest())
                    return;

                _webSocket.Close();
                _webSocket = null;
            }
        }

        private bool __SendDemoRequest()
        {
            // Peeks instead of dequeuing, so the head request is repeated until a result for it is
            // processed. Returns false on an empty queue so the caller can close.
            if (_demoCredentials.Count == 0)
                return false;

            var request = _demoCredentials.Peek();

            this.LogInfo("Запрос демо {0}", request);

            // Names are transliterated with ToLatin before sending; the e-mail is sent as given.
            var msg = new WebAPI.ClientMsg
            {
                obtain_demo_credentials = new WebAPI.ObtainDemoCredentials
                {
                    client_id = "OBVENO",
                    private_label = "OBVENO",

                    first_name = request.FirstName.ToLatin(),
                    second_name = request.LastName.ToLatin(),
                    e_mail = request.Email

                }
            };

            this.LogInfo("Sending ObtainDemoCredentials....{0} {1}", msg.obtain_demo_credentials.first_name, msg.obtain_demo_credentials.second_name);

            __SendMessage(msg);

            return true;
        }

        private void __WebSocketDemoCredentialsOnDataReceived(object sender, DataReceivedEventArgs e)
        {
            WebAPI.ServerMsg packet;

            using (var mem = new MemoryStream(e.Data))
            {
                packet = Serializer.Deserialize<WebAPI.ServerMsg>(mem);
            }

            // A packet without a demo result logs the names of its populated properties, and then
            // the pending head request is sent again.
            if (packet.obtain_demo_credentials_result == null)
            {
                // не пришел ObtainDemoCredentialsResult - начинаем все сначала
                
                // пишем в лог все не пустые поля (массивы)
                var props = packet.GetType().GetProperties();

                foreach (var prop in props)
                {
                    var val = prop.GetValue(packet, null);

                    if (val == null)
                        continue;

                    var collection = val as System.Collections.ICollection;

                    // Empty repeated fields are collections with Count zero and are skipped, so
                    // only populated sections are listed.
                    if (collection != null && collection.Count == 0)
                        continue;

                    this.LogWarn("Не ожидаемый тип {0}", prop.Name);
                }
            }
            else
            {
                __ProcessObtainDemoCredentialsResult(packet.obtain_demo_credentials_result);
            }

            // Runs after every packet, whether or not it carried a result: it sends the next head
            // request or closes when none remain.
            __SendNextDemoRequest();
        }

        private void __ProcessObtainDemoCredentialsResult(WebAPI.ObtainDemoCredentialsResult result)
        {
            DemoCredentials request;

            lock (_demoCredentialsSync)
            {
                // A result that arrives with nothing queued is logged and ends the connection.
                if (_demoCredentials.Count == 0)
                {
                    this.LogError("Пользователь:{0} Комментарий:{1}", result.user_name, result.text_message);
                    _webSocket.Close();
                    _webSocket = null;
                    return;
                }

                // The oldest request is matched to this result, because requests are sent strictly
                // from the head of the queue.
                request = _demoCredentials.Dequeue();
            }

            // SUCCESS copies the user name and password into the request before raising
            // NewDemoCredentials. FAILURE raises it with the server text as the exception, and any
            // other code throws.
            switch ((WebAPI.ObtainDemoCredentialsResult.ResultCode)result.result_code)
            {
                case WebAPI.ObtainDemoCredentialsResult.ResultCode.SUCCESS:
                    request.Login = result.user_name;
                    request.Password = result.password;

                    this.LogInfo("Запрос выполнен {0}. Комментарий: {1}", request, result.text_message);

                    NewDemoCredentials.SafeInvoke(request, null);

                    break;
                case WebAPI.ObtainDemoCredentialsResult.ResultCode.FAILURE:
                    this.LogWarn("Запрос не выполнен {0}. Комментарий: {1}", request, result.text_message);
                    NewDemoCredentials.SafeInvoke(request, new Exception(result.text_message));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        public override string ToString()
        {
            return Resources.Title;
        }

        #region Nested types
        /// <summary>
        /// Extends the core position info with one position's open lots and realized P&amp;L
        /// groups, plus a one-shot flag marking its first status.
        /// </summary>
        private sealed class PositionInfo : OBVENO.DataFeedsCore.PositionInfo
        {
            /// <summary>
            /// Open lots keyed by open position id, holding (price, signed quantity); short lots
            /// are stored with a negative quantity.
            /// </summary>
            private readonly Dictionary<int, Tuple<decimal, long>> _positionConstituents = new Dictionary<int, Tuple<decimal, long>>();
            /// <summary>
            /// Realized P&amp;L groups seen so far, kept unique by id.
            /// </summary>
            private readonly List<WebAPI.PurchaseAndSalesGroup> _pnLRepo = new List<WebAPI.PurchaseAndSalesGroup>();
            private bool _hasOpenPosition;

            /// <summary>
            /// Starts with the flag set, so the first __AutoComplete call returns true.
            /// </summary>
            public PositionInfo(Position position)
                : base(position, 0, false)
            {
                __SetHasOpenPosition(true);
            }

            public bool __HasOpenPosition()
            {
                return _hasOpenPosition;
            }

            private void __SetHasOpenPosition(bool value)
            {
                _hasOpenPosition = value;
            }

            /// <summary>
            /// Replaces the lot for this id, or removes it when the quantity is zero. It then sets
            /// volume to the signed sum of quantities and average price to the price weighted by
            /// absolute quantities. E.g. lots of 2 at 100 and 1 at 110 give volume 3 and average
            /// 103.33; as short lots the volume is -3 with the same average. A flat total gives an
            /// average of 0.
            /// </summary>
            public void UpdatePositionConstituentWithData(WebAPI.OpenPosition openPosition, bool updateAsShort)
            {
                if (openPosition.qty != 0)
                {
                    _positionConstituents[openPosition.id] = new Tuple<decimal, long>((decimal)openPosition.price, updateAsShort ? (long)-openPosition.qty : (long)openPosition.qty);
                }
                else
                {
                    _positionConstituents.Remove(openPosition.id);
                }

                long volumes = 0;
                decimal valuebyVolume = 0;

                foreach (var points in _positionConstituents.Values)
                {
                    valuebyVolume += points.Item1 * Math.Abs(points.Item2);
                    volumes += points.Item2;
                }

                Position.Volume = (int)volumes;
                Position.AveragePrice = volumes != 0 ? valuebyVolume / Math.Abs(volumes) : 0;
            }

            /// <summary>
            /// Returns the flag and clears it, so only the first call after construction returns
            /// true.
            /// </summary>
            public bool __AutoComplete()
            {
                var res = __HasOpenPosition();
                __SetHasOpenPosition(false);
                return res;
            }

            /// <summary>
            /// Used for a snapshot with no open lots: forgets all lots and P&amp;L groups and
            /// zeroes volume and average price.
            /// </summary>
            public void __ClearOpenedPosition()
            {
                this._positionConstituents.Clear();
                _pnLRepo.Clear();
                Position.Volume = 0;
                Position.AveragePrice = 0;
            }

            /// <summary>
            /// Adds groups not yet seen by id and returns the sum over all stored groups, so a
            /// repeated report is not counted twice. E.g. groups 1 (+10) and 2 (-4) give 6, and a
            /// second copy of group 1 still gives 6.
            /// </summary>
            public decimal __SumRealizedPnLIfNotProcessed(List<WebAPI.PurchaseAndSalesGroup> group)
            {
                foreach (var g in group)
                {
                    if (!_pnLRepo.Any(pg => pg.id == g.id))
                        this._pnLRepo.Add(g);
                }

                return _pnLRepo.Sum(pnl => (decimal)pnl.realized_profit_loss);
            }
        }

        /// <summary>
        /// Pending search state: the filter plus the securities resolved for it; the constructor
        /// rejects a null filter.
        /// </summary>
        private sealed class SearchInfo
        {
            private SecurityFilter _filter;
            private List<Security> _securities;

            public SearchInfo(SecurityFilter filter)
            {
                if (filter == null)
                    throw new ArgumentNullException("filter");

                Filter = filter;
                Securities = new List<Security>();
            }

            public SecurityFilter Filter
            {
                get
                {
                    return _filter;
                }

                private set
                {
                    _filter = value;
                }
            }

            public List<Security> Securities
            {
                get
                {
                    return _securities;
                }

                private set
                {
                    _securities = value;
                }
            }

            /// <summary>
            /// Applies the stored filter to the securities collected so far.
            /// </summary>
            public IEnumerable<Security> GetFiltered()
            {
                return Securities.Filter(Filter);
            }
        }
        #endregion
    }
}
