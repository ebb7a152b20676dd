/*
 * Connects a trading client to a Transaq server through a native loader: it sends XML commands and
 * turns the XML messages that come back into securities, quotes, depth, ticks, orders, trades,
 * positions, portfolios and news for the base connector. Outgoing commands go through SendCommand,
 * which logs each one, parses the reply and throws when the reply has no true success attribute.
 * Incoming messages arrive in OnProcess, which routes each by its root element name to a handler
 * that passes the parsed fields to the base class Process methods through callbacks. Order
 * identity is held in two id maps plus a pending table, so that the limit order produced by an
 * activated stop keeps the stop's id. Position state per portfolio and security lives in
 * PositionBook entries that trade, quotation and position messages update, after which portfolio
 * PnL is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;

namespace TransaqConnector
{
    /// <summary>
    /// Transaq connector.
    /// </summary>
    public class TransaqConnector : BaseConnector<string, string, int>
    {
        #region Fields

        /// <summary>
        /// Maps an order's ExtId to the server transaction id returned when the order was
        /// registered or moved; cancel and move read from this map, and a missing entry (read as 0)
        /// makes them throw.
        /// </summary>
        private readonly SyncDictionary<long, long> _idsInToExt = new SyncDictionary<long, long>();
        /// <summary>
        /// Reverse of _idsInToExt, from server transaction id to the order's ExtId; trade and order
        /// messages use it to find which order a server id belongs to.
        /// </summary>
        private readonly SyncDictionary<long, long> _idsExtToIn = new SyncDictionary<long, long>();
        /// <summary>
        /// Keyed by the order number a stop order reports once it is activated, holding the stop's
        /// ExtId until the resulting regular order message arrives and MapPendingOrderInfo consumes
        /// the entry.
        /// </summary>
        private readonly Dictionary<string, long> _pendingOrdersInIds = new Dictionary<string, long>();
        /// <summary>
        /// Client id, then register, then Portfolio; keeps one balance per register so a client's
        /// portfolio can be given the sum over all its registers.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Portfolio>> _portfolios = new Dictionary<string, Dictionary<string, Portfolio>>();
        /// <summary>
        /// Position state keyed by (portfolio name, security id); created on demand by trade and
        /// stock or FORTS position messages and read when quotations arrive and when PnL is summed.
        /// </summary>
        private readonly Dictionary<Tuple<string, int>, PositionBook> _positionsInfo = new Dictionary<Tuple<string, int>, PositionBook>();
        /// <summary>
        /// Per security, the flag read from the NodeOtcFields element when the security was
        /// described; OnRegisterOrder passes it to the order builders as isForts.
        /// </summary>
        private readonly Dictionary<Security, bool> _securityIdsTable = new Dictionary<Security, bool>();
        /// <summary>
        /// Accumulates order book levels across quote messages and yields per-security snapshots;
        /// it is reset on every connect.
        /// </summary>
        private readonly DepthBook _ticksHelper = new DepthBook();

        /// <summary>
        /// Транзаквенный коннекшн.
        /// </summary>
        private TransaqNativeLoader _transaqConnection;

        /// <summary>
        /// Set when the user asks to disconnect, so that an error status that follows does not
        /// trigger a reconnect; cleared again in OnConnect.
        /// </summary>
        private bool _disconnecting;

        private string _address;
        private int _port;
        private string _login;
        private string _password;
        private TransaqLogLevel _logLevel;
        private string _dataPath;
        private TransaqConnectionType _connectionType;

        #endregion

        #region Properties

        /// <summary>
        /// Признак поддержки серверных OCO-заявок.
        /// </summary>
        public override bool IsSupportedServerOCO => false;

        /// <summary>
        /// Признак поддержки стоп-заявок.
        /// </summary>
        public override bool IsSupportedStopOrders => true;

        /// <summary>
        /// Признак поддержки торговых функций.
        /// </summary>
        public override bool IsSupportedTradingFunctions => true;

        /// <summary>
        /// Признак поддержки российского рынка.
        /// </summary>
        public override bool IsSupportedRussianMarket => true;

        /// <summary>
        /// Признак поддержки рынка США.
        /// </summary>
        public override bool IsSupportedAmericanFutures => false;

        /// <summary>
        /// Адрес сервера.
        /// </summary>
        public string Address
        {
            get => _address;
            set => _address = value;
        }

        /// <summary>
        /// Порт сервера.
        /// </summary>
        public int Port
        {
            get => _port;
            set => _port = value;
        }

        /// <summary>
        /// Логин.
        /// </summary>
        public string Login
        {
            get => _login;
            set => _login = value;
        }

        /// <summary>
        /// Пароль.
        /// </summary>
        public string Password
        {
            get => _password;
            set => _password = value;
        }

        /// <summary>
        /// Глубина журнала.
        /// </summary>
        public TransaqLogLevel LogLevel
        {
            get => _logLevel;
            set => _logLevel = value;
        }

        /// <summary>
        /// Путь к базе информации.
        /// </summary>
        public string DataPath
        {
            get => _dataPath;
            set => _dataPath = value;
        }

        /// <summary>
        /// Режим работы.
        /// </summary>
        public TransaqConnectionType ConnectionType
        {
            get => _connectionType;
            set => _connectionType = value;
        }

        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="TransaqConnector"/>.
        /// </summary>
        public TransaqConnector()
        {
            // Defaults used when the caller sets neither property before connecting.
            ConnectionType = TransaqConnectionType.Real;
            LogLevel = TransaqLogLevel.Normal;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// State from a previous session is cleared before a new native loader is created, so that
        /// no stale portfolios or depth levels leak into the new session; _positionsInfo and the id
        /// maps are kept.
        /// </summary>
        protected override void OnConnect()
        {
            _portfolios.Clear();
            _portfolios.Clear();
            _ticksHelper.Reset();
            _disconnecting = false;

            _transaqConnection = new TransaqNativeLoader(this, DataPath, (int) LogLevel, ConnectionType);
            // Log output from the native library is handed to the connector's Enqueue method.
            _transaqConnection.AddLogListener(Enqueue);

            // The connect command is built by concatenating template pieces; login, password and
            // address are XML-escaped so that characters such as < or & cannot break the command's
            // markup, while the port is an int and needs no escaping.
            var command = SendCommandByTransaqTemplate.ConnectCommand;
            command += SendCommandByTransaqTemplate.LoginCommand + SecurityElement.Escape(Login) + SendCommandByTransaqTemplate.LoginEndCommand;
            command += SendCommandByTransaqTemplate.PasswordCommand + SecurityElement.Escape(Password) + SendCommandByTransaqTemplate.PasswordEndCommand;
            command += SendCommandByTransaqTemplate.AddressCommand + SecurityElement.Escape(Address) + SendCommandByTransaqTemplate.AddressEndCommand;
            command += SendCommandByTransaqTemplate.PortCommand + Port + SendCommandByTransaqTemplate.PortEndCommand;
            // The request delay sent to the server is 10 for HFT mode and 100 for every other
            // connection type.
            command += SendCommandByTransaqTemplate.RqDelayCommand + (ConnectionType == TransaqConnectionType.HFT ? 10 : 100) + SendCommandByTransaqTemplate.RqDelayEndCommand;
            command +=
                SendCommandByTransaqTemplate.ChangeSessionDataTime +
                SendCommandByTransaqTemplate.ChangeSessionDataSecurity +
                SendCommandByTransaqTemplate.ChangeSessionNews +
                SendCommandByTransaqTemplate.EndCommand;

            // Sent as secret so that the debug log shows *** instead of the login and password.
            SendCommand(command, true);

            // The base class is notified only after the connect command was accepted; if
            // SendCommand throws, base.OnConnect is not reached.
            base.OnConnect();
        }

        /// <summary>
        /// Only sends the request; the connection object is released later, when the server's
        /// disconnect status arrives in ServerStatusProcessing.
        /// </summary>
        protected override void OnDisconnect()
        {
            // Set before sending, so that an error status produced by this disconnect is not
            // treated as a lost connection to reconnect.
            _disconnecting = true;
            SendCommand(SendCommandByTransaqTemplate.DisconnectCommand);
        }

        /// <summary>
        /// Sends one XML command synchronously and returns the parsed reply; throws if the reply
        /// cannot be parsed as XML or if its success attribute is missing or false, in which case
        /// the exception message is the reply's text.
        /// </summary>
        private XElement SendCommand(string command, bool isSecret = false)
        {
            // Secret commands are logged as *** while the reply is logged in full, so a reply must
            // not echo credentials.
            LoggerHelper.LogDebug(this, "Send command: {0}", isSecret ? "***" : command);

            XElement response;
            var responseString = _transaqConnection.SendCommand(command);

            LoggerHelper.LogDebug(this, "Response: {0}", responseString);

            response = XElement.Parse(responseString);

            //если команда выполняется успешно - получаем атрибут success=true, есил произошла ошибка, то атрибут success будет false
            var success = XElementExtensions.GetAttributeValue<bool>(response, AnswerDescription.AnswerSuccess, false);

            if (!success)
            {
                throw new InvalidOperationException(response.Value);
            }

            return response;
        }

        /// <summary>
        /// Parses each incoming message and dispatches it by the name of its root element; names
        /// not listed in the switch are dropped silently.
        /// </summary>
        protected override void OnProcess(string message)
        {
            var response = XElement.Parse(message);
            var answerType = response.Name.ToString();
            this.LogDebug("Transaq response: {0}", response);

            switch (answerType)
            {
                case AnswerDescription.NodeNameServerStatus:
                    ServerStatusProcessing(response);
                    break;
                case AnswerDescription.NodeNameError: //"error"
                    ErrorProcessing(response);
                    break;
                case AnswerDescription.NodeArrayNews:
                    NewsProcessing(response);
                    break;
                // Time messages are accepted and ignored.
                case AnswerDescription.AnswerTime:
                    break;
                case AnswerDescription.NodeNameClient: //"client"
                    ClientsProcessing(response);
                    break;
                case AnswerDescription.NodeNameMessage:
                    MessageProcessing(response);
                    break;
                case AnswerDescription.NodeArraySecurities: //"securities"
                    SecuritiesInfoProcessing(response);
                    break;
                // Both the full security info message and its update variant go to the same
                // handler, which only reads min and max prices.
                case AnswerDescription.NodeSecInfo:
                    SecurityInfoProcessing(response);
                    break;
                case AnswerDescription.NodeArraySecInfoUpd:
                    SecurityInfoProcessing(response);
                    break;
                case AnswerDescription.NodeArrayQuotations: //"quotations"
                    QuotationsProcessing(response);
                    break;
                case AnswerDescription.NodeArrayAlltrades: //"alltrades"
                    AllTradesProcessing(response);
                    break;
                case AnswerDescription.NodeArrayQuotes:
                    QuotesProcessing(response);
                    break;
                case AnswerDescription.NodeArrayOrders: //"orders"
                    OrdersProcessing(response);
                    break;
                case AnswerDescription.NodeArrayTrades: //"trades"
                    TradesProcessing(response);
                    break;
                case AnswerDescription.NodeArrayPositions: // "positions"
                    PositionsProcessing(response);
                    break;
                case AnswerDescription.NodeCandles:
                    CandlesProcessing(response);
                    break;
            }
        }

        #region Answers processing

        /// <summary>
        /// Reacts to connection state changes reported by the server; a message without the state
        /// attribute is ignored.
        /// </summary>
        private void ServerStatusProcessing(XElement answer)
        {
            var info = XElementExtensions.GetAttributeValue(answer, AnswerDescription.NodeMessageType);

            if (info == null)
            {
                return;
            }

            switch (info)
            {
                case AnswerDescription.AnswerTypeConnect:
                    OnConnected();
                    break;
                case AnswerDescription.AnswerTypeDisconnect:
                    // The library version is logged before the reference is dropped; after this,
                    // SendCommand cannot be used until OnConnect creates a new loader.
                    _transaqConnection.LogVersion();
                    _transaqConnection = null;

                    OnDisconnected();
                    break;
                // An error status means the link was lost: the error is logged and raised, the
                // connector is marked disconnected, and a reconnect starts only when the user did
                // not ask for the disconnect.
                case AnswerDescription.NodeNameError:
                    this.LogError(AnswerDescription.AnswerTypeDisconnectWithReason, answer.Value);

                    _transaqConnection.LogVersion();
                    _transaqConnection = null;

                    RaiseError(new Exception(answer.Value));
                    OnDisconnected();

                    if (!_disconnecting)
                        OnReconnect();

                    break;
            }
        }

        private void ErrorProcessing(XElement answer)
        {
            LoggerHelper.LogError(this, "Server error ({0})!", answer.Value);
        }

        /// <summary>
        /// Raises one News item per header element; a missing time becomes default(DateTime) and
        /// missing source or title values are passed through as returned by GetElementValue.
        /// </summary>
        private void NewsProcessing(XElement answer)
        {
            foreach (var s in answer.Descendants(AnswerDescription.NodeNameNewsHeader))
            {
                var news = new News
                {
                    Time = XElementExtensions.GetElementValue<DateTime>(s, AnswerDescription.NodeNewsHeaderTime, new DateTime()),
                    Source = XElementExtensions.GetElementValue(s, AnswerDescription.NodeNewsHeaderSource),
                    Title = XElementExtensions.GetElementValue(s, AnswerDescription.NodeNewsHeaderTitle)
                };

                RaiseNews(news);
            }
        }

        /// <summary>
        /// The client id is used both as the portfolio name and as its key; ParsePortfolio fills
        /// the depository name and currency from the same element.
        /// </summary>
        private void ClientsProcessing(XElement answer)
        {
            var portfolioName = XElementExtensions.GetAttributeValue(answer, AnswerDescription.NodeClientId);
            ProcessPortfolio(portfolioName, portfolioName, answer, ParsePortfolio);
        }

        private void MessageProcessing(XElement answer)
        {
            LoggerHelper.LogInfo(this, "Transaq response: {0}", answer);
        }

        /// <summary>
        /// Registers every active security with a known type; inactive entries and those whose type
        /// maps to UnknownSecType are skipped.
        /// </summary>
        private void SecuritiesInfoProcessing(XContainer answer)
        {
            foreach (var s in answer.Descendants(AnswerDescription.NodeNameSecurity))
            {
                var exists = XElementExtensions.GetAttributeValue<bool>(s, AnswerDescription.NodeActive, false);

                if (exists)
                {
                    var secType = XElementExtensions.ToSecType(XElementExtensions.GetElementValue(s, AnswerDescription.NodeSecType));

                    if (secType == XElementExtensions.UnknownSecType)
                        continue;

                    var code = XElementExtensions.GetAttributeValue<int>(s, AnswerDescription.NodeSecId, 0);
                    var securityCodeFromTransaq = XElementExtensions.GetElementValue(s, AnswerDescription.NodeNameSecCode);
                    var exchange = XElementExtensions.GetElementValue(s, AnswerDescription.NodeNameMarket);

                    // The FORTS market name is stored as NodeWhenNull in Exchange; the subscribe
                    // and unsubscribe methods turn it back into the FORTS name when building
                    // commands.
                    if (exchange == AnswerDescription.NodeFortsName)
                        exchange = AnswerDescription.NodeWhenNull;

                    // Security key built from the server's security code and the adjusted exchange
                    // through SecurityCodeTemplate.
                    var securityKey = string.Format(AnswerDescription.SecurityCodeTemplate, securityCodeFromTransaq, exchange);

                    // Callback for ProcessSecurity; it fills the fields only when the flag passed
                    // to it is true and otherwise leaves the security as it is.
                    void DefineSecurityParameters(XElement xElement, bool b, Security mdSecurity)
                    {
                        if (!b) return;

                        var securityPointPower = XElementExtensions.GetElementValue<int>(xElement, AnswerDescription.NodePoint, 0);

                        var minstep = XElementExtensions.GetElementValue<decimal>(xElement, AnswerDescription.NodeMinstep, 0);
                        var tickCost = XElementExtensions.GetElementValue<decimal>(xElement, AnswerDescription.NodePointCost, 0);

                        mdSecurity.Id = code;
                        mdSecurity.IsinId = XElementExtensions.GetElementValue<int>(xElement, AnswerDescription.NodeId, 0);
                        mdSecurity.SecurityId = securityKey;
                        mdSecurity.Code = securityCodeFromTransaq;
                        mdSecurity.Exchange = exchange;
                        mdSecurity.Instrument = XElementExtensions.GetElementValue(xElement, AnswerDescription.NodeNameName);
                        mdSecurity.Type = secType;
                        mdSecurity.TickSize = minstep;
                        // Tick cost is the point cost times the minimum step times 10 to the power
                        // of the point field, divided by 100; for example point cost 10, step 0.01
                        // and point 2 give 10 × 0.01 × 100 / 100 = 0.1.
                        mdSecurity.TickCost = tickCost * minstep *
                                              (decimal) Math.Pow(10, securityPointPower) / 100;
                        mdSecurity.LotSize = XElementExtensions.GetElementValue<int>(xElement, AnswerDescription.NodeLotsize, 0);
                        // Recorded here because OnRegisterOrder later reads this flag to decide
                        // how order commands are built for the security.
                        _securityIdsTable[mdSecurity] = XElementExtensions.IsElementAttributeTrue(xElement, AnswerDescription.NodeOtcFields);

                        this.LogDebug("Инструмент: {0} {1} шаг цены: {2} ст-ть шага: {3}", mdSecurity, mdSecurity.Code, mdSecurity.Exchange,
                            mdSecurity.TickSize,
                            mdSecurity.TickCost, mdSecurity.LotSize);
                    }

                    ProcessSecurity(code, securityKey, s, DefineSecurityParameters);
                }
            }
        }

        /// <summary>
        /// Updates only the minimum and maximum prices of the security with the given id; absent
        /// elements write 0.
        /// </summary>
        private void SecurityInfoProcessing(XElement answer)
        {
            var code = XElementExtensions.GetElementValue<int>(answer, AnswerDescription.NodeSecId, 0);

            void DefineSecurityParameters(Security mdSecurity)
            {
                var minPrice = XElementExtensions.GetElementValue<decimal>(answer, AnswerDescription.NodeMinPrice, 0);
                var maxPrice = XElementExtensions.GetElementValue<decimal>(answer, AnswerDescription.NodeMaxPrice, 0);

                mdSecurity.MinPrice = minPrice;
                mdSecurity.MaxPrice = maxPrice;
            }

            ProcessSecurity(code, DefineSecurityParameters);
        }

        /// <summary>
        /// Handles level-one updates per security, then re-evaluates positions held in that
        /// security so that portfolio PnL follows the new prices.
        /// </summary>
        private void QuotationsProcessing(XElement answer)
        {
            foreach (var info in answer.Descendants(AnswerDescription.NodeNameQuotation))
            {
                var code = XElementExtensions.GetAttributeValue<int>(info, AnswerDescription.NodeSecId, 0);
                // Quotations carry no time here, so the local clock at the moment of processing
                // stamps both sides.
                var time = DateTime.Now;

                void ProcessMarketPrice(Security security)
                {
                    var bid = XElementExtensions.GetElementValue<decimal>(info, AnswerDescription.NodeSecBid, 0);
                    var bidDepth = XElementExtensions.GetElementValue<int>(info, AnswerDescription.NodeSecBidDepth, 0);

                    // A zero price or depth means the field was absent, so a side is reported only
                    // if at least one of the two is present and the missing one falls back to the
                    // current best value; for example bid 0 with depth 5 reuses
                    // security.BestBidPrice with volume 5.
                    if (bid != 0 || bidDepth != 0)
                    {
                        if (bid == 0)
                            bid = security.BestBidPrice;

                        if (bidDepth == 0)
                            bidDepth = security.BestBidVolume;

                        ProcessBestBidAsk(security, time, MarketDataType.Bid, bid, bidDepth, string.Empty);
                    }

                    var offer = XElementExtensions.GetElementValue<decimal>(info, AnswerDescription.NodeSecOffer, 0);
                    var offerDepth = XElementExtensions.GetElementValue<int>(info, AnswerDescription.NodeSecOfferDepth, 0);

                    if (offer != 0 || offerDepth != 0)
                    {
                        if (offer == 0)
                            offer = security.BestAskPrice;

                        if (offerDepth == 0)
                            offerDepth = security.BestAskVolume;

                        ProcessBestBidAsk(security, time, MarketDataType.Ask, offer, offerDepth, string.Empty);
                    }
                }

                ProcessSecurity(code, ProcessMarketPrice);

                // Selects books for this security whose PositionInfo.Process() returns true, that
                // is, those whose evaluation reports a change after the price update.
                var positions = _positionsInfo
                    .Where(pair => pair.Key.Item2 == code)
                    .Where(pair => pair.Value.GetPositionInfo().Process());

                foreach (var pair in positions)
                {
                    var portfolioName = pair.Key.Item1;

                    // The callback returns false and changes nothing itself; the call is followed
                    // by UpdatePosition, which recomputes the portfolio's PnL sums.
                    ProcessPosition(portfolioName, code, string.Empty, (state, isNew, position) => false);
                    UpdatePosition(portfolioName);
                }
            }
        }

        /// <summary>
        /// Turns each anonymous trade into a tick; any buysell value other than the buy marker
        /// counts as a sell, and missing numeric fields become 0.
        /// </summary>
        private void AllTradesProcessing(XElement answer)
        {
            foreach (var trade in answer.Descendants(AnswerDescription.NodeNameTrade))
            {
                var securityId = XElementExtensions.GetAttributeValue<int>(trade, AnswerDescription.NodeSecId, 0);
                var time = XElementExtensions.GetElementValue<DateTime>(trade, AnswerDescription.NodeTime, default(DateTime));
                var tradeNumber = XElementExtensions.GetElementValue<long>(trade, AnswerDescription.NodeTradeNumber, 0);
                var price = XElementExtensions.GetElementValue<decimal>(trade, AnswerDescription.NodeTradePrice, 0);
                var volume = XElementExtensions.GetElementValue<int>(trade, AnswerDescription.NodeTradeQuantity, 0);
                var direction = XElementExtensions.GetElementValue(trade, AnswerDescription.NodeTradeBuySell) == AnswerDescription.NodeTradeBuySellBuy
                    ? TradeDirection.Buy
                    : TradeDirection.Sell;
                var openInterest = XElementExtensions.GetElementValue<int>(trade, AnswerDescription.NodeOpenInterest, 0);

                ProcessTick(securityId, tradeNumber, time, direction, price, volume, string.Empty, openInterest);
            }
        }

        /// <summary>
        /// Depth messages carry only changed levels, so the dirty markers are cleared first and
        /// each quote is applied to _ticksHelper before snapshots of the affected books are taken.
        /// </summary>
        private void QuotesProcessing(XElement answer)
        {
            _ticksHelper.ClearDirtyKeys();

            // One timestamp is shared by every level in this message.
            var time = DateTime.Now;

            //кострукция {инструмент:код_инструмента : номер_котировки}
            void ParseMarketDepth(XElement quote)
            {
                var code = XElementExtensions.GetAttributeValue<int>(quote, AnswerDescription.NodeSecId, 0);
                var price = XElementExtensions.GetElementValue<decimal>(quote, AnswerDescription.NodeTradePrice, 0);
                var bidVolume = XElementExtensions.GetElementValue<int>(quote, AnswerDescription.NodeDepthQBid, 0);
                var offerVolume = XElementExtensions.GetElementValue<int>(quote, AnswerDescription.NodeDepthQOffer, 0);

                // A level is keyed by security id and price, with its bid and offer volumes as
                // reported.
                _ticksHelper.ApplyDepthUpdate(code, time, price, bidVolume, offerVolume);
            }

            foreach (var quote in answer.Descendants(AnswerDescription.NodeNameQuote))
            {
                ParseMarketDepth(quote);
            }

            {
                // The snapshot holds only depth objects; each is given its Security inside the
                // callback, once ProcessMarketDepths resolves the id.
                foreach (var pair in _ticksHelper.GetSnapshots())
                {
                    ICollection<MarketDepth> GetMarketDepths(Security mdSecurity)
                    {
                        foreach (var md in pair.Item2)
                        {
                            md.Security = mdSecurity;
                        }

                        return pair.Item2;
                    }

                    ProcessMarketDepths(pair.Item1, GetMarketDepths);
                }
            }
        }

        /// <summary>
        /// Stop orders are processed before regular ones, so that a stop activated in the same
        /// message has added its pending entry before the resulting regular order is matched.
        /// </summary>
        private void OrdersProcessing(XContainer answer)
        {
            ProcessOrders(answer.Descendants(AnswerDescription.NodeNameStopOrder), true);
            ProcessOrders(answer.Descendants(AnswerDescription.NodeNameOrder), false);
        }

        /// <summary>
        /// For each order element, resolves the connector's order id and then either reports a
        /// failure or lets ProcessOrder create or update the order through the callback.
        /// </summary>
        private void ProcessOrders(IEnumerable<XElement> orders, bool isStopOrders)
        {
            foreach (var orderElement in orders)
            {
                var transactionId = XElementExtensions.GetAttributeValue<int>(orderElement, AnswerDescription.NodeTransactionId, 0);
                var portfolioName = XElementExtensions.GetElementValue(orderElement, AnswerDescription.NodeNameClient);
                var securityId = XElementExtensions.GetElementValue<int>(orderElement, AnswerDescription.NodeSecId, 0);
                var state = XElementExtensions.ToOrderState(XElementExtensions.GetElementValue(orderElement, AnswerDescription.NodeNameStatus));
                var orderNumber = XElementExtensions.GetElementValue(orderElement, AnswerDescription.NodeOrderNumber);

                // Must run before ProcessOrderId: if this order number belongs to an activated
                // stop, the transaction id is first mapped to the stop's ExtId, so the next call
                // returns that id and the regular order updates the stop's Order object.
                MapPendingOrderInfo(orderNumber, transactionId);
                var extId = ProcessOrderId(transactionId);

                // A failed order is reported with the server's result text and never reaches
                // ProcessOrder.
                if (state == OrderStates.Failed)
                {
                    ProcessOrderError(portfolioName, securityId, extId, string.Empty,
                        XElementExtensions.GetElementValue(orderElement, AnswerDescription.NodeResult));
                }
                else
                {
                    ProcessOrder(portfolioName, securityId, extId, string.Empty, (_, isNew, order) =>
                    {
                        // Prices, volumes and direction are read from the XML only when the order
                        // is first created.
                        if (isNew)
                        {
                            if (isStopOrders)
                            {
                                var stopLoss = orderElement.Descendants(AnswerDescription.NodeStopLoss).FirstOrDefault();

                                if (stopLoss != null)
                                {
                                    XElementExtensions.ApplyStopOrderXml(order, stopLoss);
                                }
                            }
                            else
                            {
                                XElementExtensions.ApplyLimitOrderXml(order, orderElement);
                            }
                        }

                        // For a None state, null is returned after the XML fields of a new order
                        // are applied.
                        if (state == OrderStates.None)
                            return null;

                        if (!isStopOrders)
                        {
                            order.Id = orderNumber;
                            order.Time = XElementExtensions.GetElementValue<DateTime>(orderElement, AnswerDescription.NodeTime, default(DateTime));
                            order.Unfilled = XElementExtensions.GetElementValue<int>(orderElement, AnswerDescription.NodeOrderBalance, 0);
                            order.State = state;
                        }
                        else
                        {
                            var activeOrderNumber = XElementExtensions.GetElementValue(orderElement, AnswerDescription.NodeActiveOrderNumber);

                            // A stop order has no exchange number until it is activated, so its Id
                            // falls back to the invariant string form of extId.
                            order.Id = activeOrderNumber ?? extId.ToInvString();
                            order.Time = XElementExtensions.GetElementValue<DateTime>(orderElement, AnswerDescription.NodeAcceptTime, default(DateTime));
                            order.Unfilled = order.QuantityToFill;

                            // A stop that reports Done with an active order number has turned into
                            // a regular order: its ExtId is parked under that number and its type
                            // becomes Limit while its state is left unchanged, so the regular
                            // order message continues the same order. The ContainsKey check keeps
                            // repeated messages from adding the entry twice.
                            if (!string.IsNullOrWhiteSpace(activeOrderNumber) && state == OrderStates.Done && !_pendingOrdersInIds.ContainsKey(activeOrderNumber))
                            {
                                _pendingOrdersInIds.Add(activeOrderNumber, extId);
                                order.Type = OrderTypes.Limit;
                            }
                            else
                            {
                                order.State = state;
                            }
                        }

                        return isNew;
                    });
                }
            }
        }

        /// <summary>
        /// Reports own trades and feeds each one into the position book of its portfolio and
        /// security before recomputing portfolio PnL.
        /// </summary>
        private void TradesProcessing(XElement answer)
        {
            void ParseMyTrade(MyTrade myTrade, XElement trade, int securityId, string portfolioName)
            {
                myTrade.Time = XElementExtensions.GetElementValue<DateTime>(trade, AnswerDescription.NodeTime, default(DateTime));
                myTrade.OrderDirection = XElementExtensions.GetElementValue(trade, AnswerDescription.NodeTradeBuySell) == AnswerDescription.NodeTradeBuySellBuy ? OrderDirections.Buy : OrderDirections.Sell;
                myTrade.Price = XElementExtensions.GetElementValue<decimal>(trade, AnswerDescription.NodeTradePrice, 0);
                myTrade.Volume = XElementExtensions.GetElementValue<int>(trade, AnswerDescription.NodeTradeQuantity, 0);
                myTrade.Commission = XElementExtensions.GetElementValue<decimal>(trade, AnswerDescription.NodeTradeComission, 0);

                ProcessPosition(portfolioName, securityId, string.Empty, (state, isNew, position) =>
                {
                    var positionInfo = _positionsInfo
                        .SafeGet(new Tuple<string, int>(portfolioName, securityId), key => new PositionBook());

                    if (positionInfo.GetPositionInfo() == null)
                    {
                        positionInfo.SetPositionInfo(new PositionInfo(position, null, true, true));
                    }

                    // Returns false when PositionInfo.Process accepts the trade and null when it
                    // does not.
                    return positionInfo.GetPositionInfo().Process(myTrade) ? false : (bool?) null;
                });

                UpdatePosition(portfolioName);
            }

            foreach (var trade in answer.Descendants(AnswerDescription.NodeNameTrade))
            {
                var transactionId = XElementExtensions.GetAttributeValue<int>(trade, AnswerDescription.NodeTransactionId, 0);
                var orderNumber = XElementExtensions.GetElementValue(trade, AnswerDescription.NodeOrderNumber);
                var tn = XElementExtensions.GetElementValue(trade, AnswerDescription.NodeTradeNumber);
                var securityId = XElementExtensions.GetElementValue<int>(trade, AnswerDescription.NodeSecId, 0);
                var portfolioName = XElementExtensions.GetElementValue(trade, AnswerDescription.NodeNameClient);

                // A transaction id that has no mapping (read as 0) is used unchanged as the order
                // id.
                var extId = _idsExtToIn.TryGetValue(transactionId);

                if (extId == 0)
                {
                    extId = transactionId;
                }

                ProcessMyTrade(portfolioName, securityId, extId, orderNumber, tn, string.Empty,
                    (state, myTrade) => ParseMyTrade(myTrade, trade, securityId, portfolioName));
            }
        }

        /// <summary>
        /// The four position kinds are processed in a fixed order; afterwards each book that has no
        /// initial position yet gets one, computed from its per-register open volumes.
        /// </summary>
        private void PositionsProcessing(XContainer answer)
        {
            MoneyPositionsProcessing(answer.Descendants(AnswerDescription.NodeNameMoney));
            StockPositionsProcessing(answer.Descendants(AnswerDescription.NodeNameStockPosition));
            FortsMoneyProcessing(answer.Descendants(AnswerDescription.NodeNameFortsMoney));
            FortsPositionsProcessing(answer.Descendants(AnswerDescription.NodeNameFortsPosition));

            foreach (var pair in _positionsInfo)
            {
                var key = pair.Key;
                var book = pair.Value;
                var positionInfo = book.GetPositionInfo();

                if (positionInfo.InitialPosition.HasValue)
                    continue;

                // Books touched only by FORTS position rows have no register entries, so their
                // initial position is the sum over an empty set, 0.
                var initialPosition = book.GetPositions().Sum(p => p.Value.OpenVolume);

                ProcessPosition(key.Item1, key.Item2, string.Empty, (state, isNew, position) =>
                {
                    // Holding a nonzero volume subscribes the security to all trades, so that
                    // later ticks reach the position.
                    if (position.Volume != 0)
                    {
                        SubscribeToMarketData(position.Security, SubscriptionType.AllTrades);
                    }

                    positionInfo.SetInitialPosition(initialPosition);

                    return false;
                });
            }
        }

        /// <summary>
        /// Stores one balance per register and then sets the client's portfolio to the totals over
        /// all registers; for example registers with balances 100 and 50 give a portfolio balance
        /// of 150.
        /// </summary>
        private void MoneyPositionsProcessing(IEnumerable<XElement> elements)
        {
            foreach (var element in elements)
            {
                var clientId = XElementExtensions.GetElementValue(element, AnswerDescription.NodeNameClient);
                var register = XElementExtensions.GetElementValue(element, AnswerDescription.NodeNameRegister);

                var clientPortfolios = _portfolios.SafeGet(clientId, key => new Dictionary<string, Portfolio>());
                var portfolio = clientPortfolios.SafeGet(register, key => new Portfolio());

                portfolio.Balance = XElementExtensions.GetElementValue<decimal>(element, AnswerDescription.NodeSaldo, 0);
                portfolio.Commission = XElementExtensions.GetElementValue<decimal>(element, AnswerDescription.NodeTradeComission, 0);

                ProcessPortfolio(clientId, string.Empty, (state, pf) =>
                {
                    pf.Balance = clientPortfolios.Sum(p => p.Value.Balance);
                    pf.Commission = clientPortfolios.Sum(p => p.Value.Commission);
                });
            }
        }

        /// <summary>
        /// Stock rows are stored per register and summed into the position; volumes are divided by
        /// the lot size using integer division, so saldo 250 with lot size 10 gives 25 and 255 also
        /// gives 25.
        /// </summary>
        private void StockPositionsProcessing(IEnumerable<XElement> elements)
        {
            foreach (var element in elements)
            {
                var clientId = XElementExtensions.GetElementValue(element, AnswerDescription.NodeNameClient);
                var register = XElementExtensions.GetElementValue(element, AnswerDescription.NodeNameRegister);
                var secId = XElementExtensions.GetElementValue<int>(element, AnswerDescription.NodeSecId, 0);

                ProcessPosition(clientId, secId, string.Empty,
                    (state, isNew, sec) =>
                    {
                        var positionInfo = _positionsInfo.SafeGet(new Tuple<string, int>(clientId, secId), key => new PositionBook());
                        var registerPosition = positionInfo.GetPositions().SafeGet(register, key => new Position());

                        registerPosition.OpenVolume = XElementExtensions.GetElementValue<int>(element, AnswerDescription.NodeSaldoIn, 0) / sec.Security.LotSize;
                        registerPosition.Volume = XElementExtensions.GetElementValue<int>(element, AnswerDescription.NodeSaldo, 0) / sec.Security.LotSize;

                        sec.OpenVolume = positionInfo.GetPositions().Sum(p => p.Value.OpenVolume);

                        if (positionInfo.GetPositionInfo() == null)
                        {
                            positionInfo.SetPositionInfo(new PositionInfo(sec, null, true, true));
                        }

                        var volume = positionInfo.GetPositions().Sum(p => p.Value.Volume);

                        // Returns true when PositionInfo.Process reports a change for the summed
                        // volume; otherwise it returns whether the position is new.
                        return positionInfo.GetPositionInfo().Process(volume) ? true : isNew;
                    });
            }
        }

        /// <summary>
        /// Sets the client's portfolio balance directly from the current value of the FORTS money
        /// row.
        /// </summary>
        private void FortsMoneyProcessing(IEnumerable<XElement> elements)
        {
            foreach (var element in elements)
            {
                var clientId = XElementExtensions.GetElementValue(element, AnswerDescription.NodeNameClient);

                ProcessPortfolio(clientId, string.Empty, (state, portfolio) =>
                {
                    portfolio.Balance = XElementExtensions.GetElementValue<decimal>(element, AnswerDescription.NodeCurrent, 0);
                });
            }
        }

        /// <summary>
        /// FORTS rows carry net volumes directly: the start net becomes the opening volume and the
        /// total net is checked against the position info.
        /// </summary>
        private void FortsPositionsProcessing(IEnumerable<XElement> elements)
        {
            foreach (var element in elements)
            {
                var asset = XElementExtensions.GetElementValue(element, AnswerDescription.NodeNameClient);
                var securityId = XElementExtensions.GetElementValue<int>(element, AnswerDescription.NodeSecId, 0);

                ProcessPosition(asset, securityId, string.Empty,
                    (state, isNew, sec) =>
                    {
                        var positionInfo = _positionsInfo.SafeGet(new Tuple<string, int>(asset, securityId), key => new PositionBook());

                        var openVolume = XElementExtensions.GetElementValue<int>(element, AnswerDescription.NodeStartNet, 0);
                        var volume = XElementExtensions.GetElementValue<int>(element, AnswerDescription.NodeTotalNet, 0);

                        sec.OpenVolume = openVolume;

                        if (positionInfo.GetPositionInfo() == null)
                        {
                            positionInfo.SetPositionInfo(new PositionInfo(sec, null, true, true));
                        }

                        return positionInfo.GetPositionInfo().Process(volume) ? true : isNew;
                    });
            }
        }

        private void CandlesProcessing(XElement answer)
        {

        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads the depository name and currency into a portfolio; OnGetPortfolios later matches
        /// securities against DepoName.
        /// </summary>
        private static void ParsePortfolio(XElement answer, Portfolio portfolio)
        {
            portfolio.DepoName = XElementExtensions.GetElementValue(answer, AnswerDescription.NodeId);
            portfolio.Currency = XElementExtensions.ToCurrency(XElementExtensions.GetElementValue(answer, AnswerDescription.NodeCurrency));
        }

        /// <summary>
        /// Returns the ExtId mapped to a server transaction id, or registers an identity mapping in
        /// both maps when none exists; a stored id of 0 counts as missing.
        /// </summary>
        private long ProcessOrderId(long orderNumber)
        {
            var processOrder = _idsExtToIn.TryGetValue(orderNumber);

            if (processOrder != default(long))
                return processOrder;

            processOrder = orderNumber;

            _idsInToExt.Add(processOrder, orderNumber);
            _idsExtToIn.Add(orderNumber, processOrder);

            return processOrder;
        }

        /// <summary>
        /// Consumes the pending entry for an order number if there is one, mapping the new
        /// transaction id to the stop order's ExtId; a null number is looked up as an empty string,
        /// and a zero result means no entry.
        /// </summary>
        private void MapPendingOrderInfo(string orderNumber, long extId)
        {
            var orderId = _pendingOrdersInIds.TryGetAndRemove(orderNumber ?? string.Empty);

            if (orderId == default(long))
                return;

            _idsExtToIn.Add(extId, orderId);
        }

        /// <summary>
        /// Recomputes the portfolio's open and closed PnL as sums over every position book that
        /// belongs to that portfolio name.
        /// </summary>
        private void UpdatePosition(string portfolioName)
        {
            void UpdatePortfolioData(string s, Portfolio portfolio)
            {
                var positions = _positionsInfo.Where(pair => pair.Key.Item1 == portfolioName).Select(p => p.Value.GetPositionInfo().Position).ToArray();

                portfolio.OpenPnL = positions.Sum(pos => pos.UnrealizedPnL);
                portfolio.ClosedPnL = positions.Sum(pos => pos.RealizedPnL);
            }

            ProcessPortfolio(portfolioName, string.Empty, UpdatePortfolioData);
        }

        #endregion

        #endregion

        #region SubscribeMarketData, SearchSecurities

        /// <summary>
        /// Filters the securities already loaded from the server instead of sending a request, and
        /// reports the result at once.
        /// </summary>
        protected override void OnSearchSecurities(SecurityFilter filter)
        {
            RaiseSearchSecuritiesResult(filter, null, Securities.Filter(filter, true, true));
        }

        protected override void OnSearchSecurities(int securityId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds one subscribe command for all requested flags; each flag present in
        /// subscriptionTypes appends its own section, so Quotes plus MarketDepths sends both in one
        /// call.
        /// </summary>
        protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            // Undoes the FORTS renaming done when securities were loaded.
            var exchange = security.Exchange == AnswerDescription.NodeWhenNull ? AnswerDescription.NodeFortsName : security.Exchange;
            var command = SendCommandByTransaqTemplate.SubscribeCommand;

            if ((subscriptionTypes & SubscriptionType.Quotes) == SubscriptionType.Quotes)
            {
                command += string.Format(SendCommandByTransaqTemplate.QuotationsCommand, security.Code, exchange);
            }

            if ((subscriptionTypes & SubscriptionType.AllTrades) == SubscriptionType.AllTrades)
            {
                command += string.Format(SendCommandByTransaqTemplate.AllTradesCommand, security.Code, exchange);
            }

            if ((subscriptionTypes & SubscriptionType.MarketDepths) == SubscriptionType.MarketDepths)
            {
                command += string.Format(SendCommandByTransaqTemplate.QuotesCommand, security.Code, exchange);
            }

            command += SendCommandByTransaqTemplate.EndCommand;
            SendCommand(command);
        }

        /// <summary>
        /// Same layout as subscribing, but starting from the unsubscribe template.
        /// </summary>
        protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            var exchange = security.Exchange == AnswerDescription.NodeWhenNull ? AnswerDescription.NodeFortsName : security.Exchange;
            var command = SendCommandByTransaqTemplate.UnsubscribeCommand;

            if ((subscriptionTypes & SubscriptionType.Quotes) == SubscriptionType.Quotes)
            {
                command += string.Format(SendCommandByTransaqTemplate.QuotationsCommand, security.Code, exchange);
            }

            if ((subscriptionTypes & SubscriptionType.AllTrades) == SubscriptionType.AllTrades)
            {
                command += string.Format(SendCommandByTransaqTemplate.AllTradesCommand, security.Code, exchange);
            }

            if ((subscriptionTypes & SubscriptionType.MarketDepths) == SubscriptionType.MarketDepths)
            {
                command += string.Format(SendCommandByTransaqTemplate.QuotesCommand, security.Code, exchange);
            }

            command += SendCommandByTransaqTemplate.EndCommand;

            SendCommand(command);
        }

        /// <summary>
        /// A portfolio with no depository name matches every security; otherwise its name must
        /// contain the security's IsinId written as an invariant string.
        /// </summary>
        protected override IEnumerable<Portfolio> OnGetPortfolios(Security security)
        {
            return Portfolios.Where(pf => pf.DepoName == null || pf.DepoName.Contains(security.IsinId.ToInvString())).ToArray();
        }

        #endregion

        #region Order methods

        /// <summary>
        /// Picks the command builder by order type and, once the server accepts the command,
        /// records the returned transaction id in both maps; order types other than the four
        /// handled throw before anything is sent.
        /// </summary>
        protected override void OnRegisterOrder(Order order)
        {
            string tag;
            var isForts = _securityIdsTable.TryGetValue(order.Security);

            switch (order.Type)
            {
                case OrderTypes.Limit:
                    tag = XElementExtensions.BuildOrderKey(order, isForts);
                    break;
                case OrderTypes.Market:
                    tag = XElementExtensions.BuildOrderKeyCompact(order, isForts);
                    break;
                case OrderTypes.Stop:
                case OrderTypes.StopLimit:
                    tag = XElementExtensions.BuildStopOrderKey(order, isForts);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var xResponse = SendCommand(tag);

            var id = XElementExtensions.GetAttributeValue<long>(xResponse, AnswerDescription.NodeTransactionId, 0);
            // Cancel and move depend on this entry; if SendCommand throws, nothing is recorded.
            _idsInToExt.Add(order.ExtId, id);
            _idsExtToIn.Add(id, order.ExtId);
        }

        /// <summary>
        /// FORTS limit orders are moved in place with one command and the new transaction id is
        /// recorded for the new order; every other order is cancelled and then registered again as
        /// two separate commands.
        /// </summary>
        protected override void OnModifyOrder(Order order, Order neworder)
        {
            // This uses IsForts on the security, not the flag stored in _securityIdsTable.
            bool isForts = XElementExtensions.IsForts(order.Security), isLimit = order.Type == OrderTypes.Limit;

            //переход от транзакции к ордерноу
            if (isForts && isLimit)
            {
                //получаем номер возможно измененного ордера
                var orderNumber = _idsInToExt.TryGetValue(order.ExtId);

                // Stored ids are nonzero, so 0 means the order was never registered through this
                // connector.
                if (orderNumber == default(long))
                {
                    throw new InvalidOperationException($"Order not found {order.ExtId}");
                }

                var moveOrderCommand = XElementExtensions.BuildOrderWithId(neworder, orderNumber);

                var xResponse = SendCommand(moveOrderCommand);
                var id = XElementExtensions.GetAttributeValue<long>(xResponse, AnswerDescription.NodeTransactionId, 0);

                //обновляем информацию по новому номеру транзакции
                _idsInToExt.Add(neworder.ExtId, id);
                _idsExtToIn.Add(id, neworder.ExtId);
            }
            else
            {
                // The cancel is sent first; if it throws, the new order is not registered.
                OnCancelOrder(order, 0);
                OnRegisterOrder(neworder);
            }
        }

        /// <summary>
        /// Finds the server transaction id stored for the order and sends a cancel command
        /// formatted by order type; market orders cannot be cancelled and unknown types throw.
        /// </summary>
        protected override void OnCancelOrder(Order order, long extId)
        {
            var orderNumber = _idsInToExt.TryGetValue(order.ExtId);

            if (orderNumber == default(long))
            {
                throw new InvalidOperationException($"Order not found {order.ExtId}");
            }

            string cancelCommand;

            switch (order.Type)
            {
                case OrderTypes.Limit:
                    cancelCommand = XElementExtensions.FormatLongValue(orderNumber);
                    break;
                case OrderTypes.Stop:
                case OrderTypes.StopLimit:
                    cancelCommand = XElementExtensions.FormatLongValueAlt(orderNumber);
                    break;
                case OrderTypes.Market:
                    throw new InvalidOperationException("Отмена рыночных заявок не поддерживается.");
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SendCommand(cancelCommand);
        }

        #endregion

        /// <summary>
        /// Errors, including a mismatch between new password and confirmation, are passed to
        /// RaiseError instead of being thrown to the caller; the command is logged as secret.
        /// </summary>
        public void ChangePassword(string oldPassword, string newPassword, string confirmPassword)
        {
            try
            {
                if (newPassword != confirmPassword)
                {
                    throw new InvalidOperationException("Новый пароль и подтверждение не совпадают.");
                }

                var commandTag = SendCommandByTransaqTemplate.OldPasswordCommand + SecurityElement.Escape(oldPassword)
                                 + SendCommandByTransaqTemplate.NewPasswordCommand + SecurityElement.Escape(newPassword)
                                 + SendCommandByTransaqTemplate.ChangePasswordEndCommand;

                SendCommand(commandTag, true);
            }
            catch (Exception e)
            {
                RaiseError(e);
            }
        }

        public override string ToString() => TransaqConnectorResources.TransaqConnectorName;

        /// <summary>
        /// Holds the PositionInfo for one portfolio and security, set on first use, plus
        /// per-register positions; the dictionary is created in the constructor and cannot be
        /// replaced from outside.
        /// </summary>
        private sealed class PositionBook
        {
            private PositionInfo _positionInfo;
            private Dictionary<string, Position> _positions;

            public PositionBook()
            {
                SetPositions(new Dictionary<string, Position>());
            }

            public PositionInfo GetPositionInfo()
            {
                return _positionInfo;
            }

            public void SetPositionInfo(PositionInfo positionInfo)
            {
                _positionInfo = positionInfo;
            }

            public Dictionary<string, Position> GetPositions()
            {
                return _positions;
            }

            private void SetPositions(Dictionary<string, Position> positions)
            {
                _positions = positions;
            }
        }
    }
}
