/*
 * Connects to a trading server over one TCP socket and translates between the base connector's
 * operations and binary request and report messages. Every outgoing request is built the same way:
 * the message body is wrapped after the header space, its fields are filled, then a header is
 * written at offset 0 with the body's block length, template id, schema id, version and total
 * size, and the buffer goes to the session. Incoming buffers arrive through the session callback
 * and are queued to the base class. OnProcess then reads the template id through the shared
 * _header and dispatches to one handler, which decodes with that header's block length and
 * version. Connecting sends a logon, and the logon reply triggers the account and order requests
 * and the connected signal. Security searches are tied to their replies through request ids held
 * in _filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.SbeConnector.Messages;
using OBVENO.SbeConnector.Base;
using System.Net.Sockets;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using MessageHeader = OBVENO.SbeConnector.Messages.MessageHeader;
using News = OBVENO.DataFeedsCore.News;
using Security = OBVENO.DataFeedsCore.Security;
using SecType = OBVENO.DataFeedsCore.SecType;

namespace OBVENO.SbeConnector
{
    public sealed partial class SbeConnector : BaseConnector<DirectBuffer, int, long>
    {
        /// <summary>
        /// Pending filter searches, keyed by request id. OnSearchSecurities adds an entry before
        /// sending, and OnSecurityListReport or OnSecurityListReject removes it when a reply with
        /// the same id arrives. A search that never gets a reply keeps its entry.
        /// </summary>
        private readonly Dictionary<ulong, SecurityFilter> _filters = new Dictionary<ulong, SecurityFilter>();
        /// <summary>
        /// Decoder shared by every incoming message. OnProcess wraps it on the current buffer, and
        /// each handler reads its BlockLength and Version to decode the body. A handler is
        /// therefore only correct when it runs right after OnProcess has wrapped this header on the
        /// same buffer.
        /// </summary>
        private readonly MessageHeader _header;

        /// <summary>
        /// Created in OnConnect and replaced on every connect. Every send method dereferences it,
        /// so OnConnect must run before any request is sent.
        /// </summary>
        private SbeSession _session;

        /// <summary>
        /// The defaults set here are only read when OnConnect runs, so changing Address, Port,
        /// Login or Password afterwards takes effect on the next connect.
        /// </summary>
        public SbeConnector()
            : base(DateTime.Now.Ticks)
        {
            _header = new MessageHeader();

            Address = "127.0.0.1";
            Port = 27564;
            Login = string.Empty;
            Password = string.Empty;

            HeartbeatTimeout = TimeSpan.FromMinutes(1);
        }

        /// <summary>
        /// Capability flags reported to the base class. They are constants and do not depend on the
        /// connection state.
        /// </summary>
        public override bool IsSupportedServerOCO => true;

        public override bool IsSupportedStopOrders => true;

        public override bool IsSupportedTradingFunctions => true;

        public override bool IsSupportedRussianMarket => false;

        public override bool IsSupportedAmericanFutures => true;

        /// <summary>
        /// True from the start of OnConnect until the logon reply arrives, or until OnLogout clears
        /// it. While it is true, a connection-error logout does not call OnReconnect, so a failure
        /// during a connect attempt does not start another reconnect.
        /// </summary>
        private bool _isReconnect;
        /// <summary>
        /// Set when this side sends the logout. When it is set, the server's logout reply is logged
        /// as a plain logout and its text is never read. OnConnect resets it.
        /// </summary>
        private bool _isOffred;

        private string _address;
        private int _port;
        private string _login;
        private string _password;

        public string Address { get => _address; set => _address = value; }
        public int Port { get => _port; set => _port = value; }
        public string Login { get => _login; set => _login = value; }
        public string Password { get => _password; set => _password = value; }

        /// <summary>
        /// The order of steps matters. The flags are reset first, the socket connects (blocking;
        /// Socket.Connect throws SocketException if the server cannot be reached), the session
        /// starts with OnSessionMessage as its callback, and only then is the logon sent. The
        /// connection is not reported as established here; that happens in OnLogon when the server
        /// answers.
        /// </summary>
        protected override void OnConnect()
        {
            _isReconnect = true;
            _isOffred = false;

            var clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            clientSocket.Connect(Address, Port);

            _session = new SbeSession(clientSocket, OnSessionMessage);

            _session.Start();

            // A logon has only a fixed block, so the buffer is exactly the header plus that block.
            var buffer = new DirectBuffer(MessageHeader.Length + Logon.BlockLength);
            var logon = new Logon();

            logon.WrapForEncode(buffer, MessageHeader.Length);
            logon.HeartBtInt = 30;
            // The login and password are converted with the schema's fixed field lengths as the
            // array length before being copied into the block.
            logon.SetLogin(Login.ToByteArray(Logon.LoginLength), 0);
            logon.SetPassword(Password.ToByteArray(Logon.PasswordLength), 0);

            // The header is written last because TotalLength is taken from the encoder's Size
            // after the body is filled. The ushort cast keeps only the low 16 bits of that size.
            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = Logon.BlockLength;
            messageHeader.TemplateId = Logon.TemplateId;
            messageHeader.SchemaId = Logon.SchemaId;
            messageHeader.Version = Logon.SchemaVersion;
            messageHeader.TotalLength = (ushort)logon.Size;

            _session.Send(buffer);

            // base.OnConnect runs after the logon is queued for sending. OnConnected is only
            // raised later, from OnLogon.
            base.OnConnect();
        }

        /// <summary>
        /// _isOffred is set before the logout is sent, so the server's reply, handled in OnLogout,
        /// is treated as an expected logout rather than an error. The session is not stopped here;
        /// OnLogout stops it when the reply arrives.
        /// </summary>
        protected override void OnDisconnect()
        {
            _isOffred = true;

            var buffer = new DirectBuffer(MessageHeader.Length + Messages.Logout.BlockLength);
            var logout = new Messages.Logout();

            logout.WrapForEncode(buffer, MessageHeader.Length);

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = Messages.Logout.BlockLength;
            messageHeader.TemplateId = Messages.Logout.TemplateId;
            messageHeader.SchemaId = Messages.Logout.SchemaId;
            messageHeader.Version = Messages.Logout.SchemaVersion;
            messageHeader.TotalLength = (ushort)logout.Size;

            _session.Send(buffer);
        }

        /// <summary>
        /// Subscribes to the account list with a fresh request id. Replies arrive as AccountsReport
        /// and are handled in OnAccountsReport. The id is only logged and is not stored, so replies
        /// are not matched to this request. It is called only from OnLogon, after the session is
        /// marked logged in.
        /// </summary>
        private void RequestAccounts()
        {
            var requestId = IdGenerator.GetUint();
            this.LogInfo("Request securities list #{0}", requestId);

            var buffer = new DirectBuffer(MessageHeader.Length + AccountsRequest.BlockLength);

            var request = new AccountsRequest();

            request
                .WrapForEncode(buffer, MessageHeader.Length);

            request.RequestId = requestId;
            request.IsSubscribe = BooleanType.TRUE;

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = AccountsRequest.BlockLength;
            messageHeader.TemplateId = AccountsRequest.TemplateId;
            messageHeader.SchemaId = AccountsRequest.SchemaId;
            messageHeader.Version = AccountsRequest.SchemaVersion;
            messageHeader.TotalLength = (ushort)request.Size;

            _session.Send(buffer);
        }

        /// <summary>
        /// Sends a one-off orders request with a fresh id and no subscribe flag. Like the accounts
        /// request, the id is only logged.
        /// </summary>
        private void RequestOrders()
        {
            var requestId = IdGenerator.GetUint();
            this.LogInfo("Request orders list #{0}", requestId);

            var buffer = new DirectBuffer(MessageHeader.Length + OrdersRequest.BlockLength);

            var request = new OrdersRequest();

            request
                .WrapForEncode(buffer, MessageHeader.Length);

            request.RequestId = requestId;

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = OrdersRequest.BlockLength;
            messageHeader.TemplateId = OrdersRequest.TemplateId;
            messageHeader.SchemaId = OrdersRequest.SchemaId;
            messageHeader.Version = OrdersRequest.SchemaVersion;
            messageHeader.TotalLength = (ushort)request.Size;

            _session.Send(buffer);
        }

        /// <summary>
        /// Reads the template id from the header at offset 0 and calls one handler. A template id
        /// not listed in the switch falls through, and the message is dropped without a log entry.
        /// </summary>
        protected override void OnProcess(DirectBuffer message)
        {
            _header.Wrap(message, 0, 0);

            switch (_header.TemplateId)
            {
                case Messages.Logon.TemplateId: OnLogon(message); break;
                case Messages.Logout.TemplateId: OnLogout(message); break;
                case Heartbeat.TemplateId: OnHeartbeat(message); break;
                case Message.TemplateId: OnMessage(message); break;
                case SecurityList.TemplateId: OnSecurityListReport(message); break;
                case MarketDataRequestReject.TemplateId: OnMarketDataRequestReject(message); break;
                case SecurityListReject.TemplateId: OnSecurityListReject(message); break;
                case AccountsReport.TemplateId: OnAccountsReport(message); break;
                case AccountReport.TemplateId: OnAccountReport(message); break;
                case PositionReport.TemplateId: OnPositionReport(message); break;
                case MarketDataSnapshotFullRefresh.TemplateId: OnMarketDataSnapshotFullRefresh(message); break;
                case MarketDataIncrementalRefresh.TemplateId: OnMarketDataIncrementalRefresh(message); break;
                case MarketDataIncrementalRefreshSingle.TemplateId: OnMarketDataIncrementalRefreshSingle(message); break;
                case OrderReport.TemplateId: OnOrderReport(message); break;
                case OrderRefresh.TemplateId: OnOrderRefresh(message); break;
                case OrderReject.TemplateId: OnOrderReject(message); break;
                case TradeReport.TemplateId: OnTradeReport(message); break;
            }
        }

        /// <summary>
        /// Each heartbeat carries a new request id from IdGenerator and, like every other request,
        /// goes through the current _session.
        /// </summary>
        protected override void OnSendHeartbeat()
        {
            var buffer = new DirectBuffer(MessageHeader.Length + Heartbeat.BlockLength);
            var heartbeat = new Heartbeat();

            heartbeat.WrapForEncode(buffer, MessageHeader.Length);

            heartbeat.RequestId = IdGenerator.GetUint();

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = Heartbeat.BlockLength;
            messageHeader.TemplateId = Heartbeat.TemplateId;
            messageHeader.SchemaId = Heartbeat.SchemaId;
            messageHeader.Version = Heartbeat.SchemaVersion;
            messageHeader.TotalLength = (ushort)heartbeat.Size;

            _session.Send(buffer);
        }

        /// <summary>
        /// Nothing is decoded here. The buffer is only queued through the base class, and decoding
        /// happens when it reaches OnProcess.
        /// </summary>
        private void OnSessionMessage(SbeSession session, DirectBuffer message)
        {
            Enqueue(message);
        }

        #region Event handlers

        /// <summary>
        /// The logon body is wrapped but none of its fields are read. The session is marked logged
        /// in before the account and order requests are sent. _isReconnect is cleared only after
        /// those requests, and OnConnected comes last, so listeners see the connection after the
        /// initial requests are already out.
        /// </summary>
        private void OnLogon(DirectBuffer buffer)
        {
            var logon = new Logon();
            logon.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            this.LogInfo("Logged in");

            _session.SetLoggedIn();

            RequestAccounts();
            RequestOrders();

            _isReconnect = false;
            OnConnected();
        }

        /// <summary>
        /// Two paths lead here. If this side asked to log out, the reply is only logged. Otherwise
        /// the text field decides the outcome. Every path ends by stopping the session and raising
        /// OnDisconnected, and when a reconnect is triggered, OnReconnect runs before both of
        /// those. For example, a connection-error logout that arrives while a connect attempt is
        /// still pending (_isReconnect true) logs the warning, clears _isReconnect and raises the
        /// error, and no reconnect is started.
        /// </summary>
        private void OnLogout(DirectBuffer buffer)
        {
            if (!_isOffred)
            {
                var logout = new Messages.Logout();
                logout.WrapForDecode(
                    buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

                // The text is read into a buffer of the schema's full text length. errLen is the
                // number of bytes the getter reports.
                var bufErrMsg = new byte[Messages.Logout.TextLength];

                var errLen = logout.GetText(bufErrMsg, 0);
                // SequenceEqual compares the whole buffer, including any bytes after errLen, so it
                // matches only when ConnectionErrorBytes has the same length and identical
                // contents. A match replaces the text with a fixed message.
                var errBeenReconnect = bufErrMsg.SequenceEqual(_session.ConnectionErrorBytes);
                var errMessage = errBeenReconnect ? "Connection error" : bufErrMsg.GetString(errLen);

                // Blank or whitespace-only text from the server counts as a normal logout, so no
                // error is raised.
                if (!string.IsNullOrWhiteSpace(errMessage))
                {
                    this.LogWarn("Error: [{0}]", errMessage);

                    // A reconnect is started only for a connection error outside a connect
                    // attempt. Any other error, or a connection error during a connect attempt,
                    // only clears _isReconnect.
                    if (!_isReconnect && errBeenReconnect)
                    {
                        OnReconnect();
                    }
                    else
                    {
                        _isReconnect = false;
                    }

                    RaiseError(new Exception(errMessage));
                }
                else
                {
                    this.LogInfo("Logged out");
                }
            }
            else this.LogInfo("Logged out");
            _session.Stop();

            OnDisconnected();
        }

        /// <summary>
        /// Incoming heartbeats are only logged at debug level; no reply is sent and no state
        /// changes.
        /// </summary>
        private void OnHeartbeat(DirectBuffer buffer)
        {
            var heartbeat = new Messages.Heartbeat();
            heartbeat.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            LoggerHelper.LogDebug(this, "#HEARTBEAT");
        }

        /// <summary>
        /// One 128-byte scratch array is reused for all three text fields. Each getter is given the
        /// array length as its limit, and its result is turned into a string before the next getter
        /// overwrites the array, so these calls must stay in this order.
        /// </summary>
        private void OnMessage(DirectBuffer buffer)
        {
            var message = new Message();

            message.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            var bufferLength = 128;
            var buffer2 = new byte[bufferLength];

            var offset = message.GetSource(buffer2, 0, buffer2.Length);
            var source = buffer2.GetString(offset);

            offset = message.GetTitle(buffer2, 0, buffer2.Length);
            var title = buffer2.GetString(offset);

            offset = message.GetText(buffer2, 0, buffer2.Length);
            var text = buffer2.GetString(offset);

            // Time is passed to DateTime(long), so the field is read as 100-nanosecond ticks; Id
            // and Type are cast directly from the message's numeric values.
            var news = new News
            {
                Id = (long)message.Id,
                Type = (NewsType)message.Type,
                Time = new DateTime((long)message.Time),
                Source = source,
                Title = title,
                Text = text
            };

            RaiseNews(news);
        }

        /// <summary>
        /// Walks the repeating group of securities in the reply. Each entry is handed to
        /// ProcessSecurity, keyed by its security id, with a callback that fills the security and
        /// adds it to the local list. The list is reported to a pending filter search only after
        /// every entry has been processed.
        /// </summary>
        private void OnSecurityListReport(DirectBuffer buffer)
        {
            var report = new SecurityList();
            report.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            var requestId = report.RequestId;

            var noRelatedSym = report.NoRelatedSym;

            var securities = new List<Security>();
            var buffer2 = new byte[64];

            while (noRelatedSym.HasNext)
            {
                var noRelatedSym2 = noRelatedSym.Next();
                // Code and exchange share one 64-byte buffer, but each is converted to a string
                // immediately. The display name joins them with a dot; for example, code "ABC" and
                // exchange "XYZ" give "ABC.XYZ".
                var code = buffer2.GetString(noRelatedSym2.GetCode(buffer2, 0));
                var exchange = buffer2.GetString(noRelatedSym2.GetExchange(buffer2, 0));
                var name = code + "." + exchange;

                ProcessSecurity(noRelatedSym2.SecurityId, name, noRelatedSym2, (group, isNew, security) =>
                {
                    security.Id = noRelatedSym2.SecurityId;
                    security.Code = code;
                    security.Exchange = exchange;
                    // FirstTrade and LastTrade are passed to DateTime as tick counts.
                    security.FirstTrade = new DateTime(noRelatedSym2.FirstTrade);
                    security.Expiration = new DateTime(noRelatedSym2.LastTrade);

                    security.TickSize = (decimal)noRelatedSym2.MinPriceIncrement;
                    security.FormatPriceStyle = FormatPriceStyle.Price;
                    security.PriceMultiplier = (decimal)noRelatedSym2.ContractMultiplier;

                    // Board and currency reuse the same 64-byte buffer after code and exchange
                    // have already been copied out, so the earlier values are unaffected.
                    security.Board = buffer2.GetString(noRelatedSym2.GetTradingSession(buffer2, 0));
                    // Tick cost is the contract multiplier times the tick size set just above; for
                    // example, a multiplier of 50 and an increment of 0.25 give 12.5.
                    security.TickCost = (decimal)noRelatedSym2.ContractMultiplier * security.TickSize;
                    security.Currency = buffer2.GetString(noRelatedSym2.GetCurrency(buffer2, 0));
                    security.TickSize = (decimal)noRelatedSym2.MinPriceIncrement;
                    security.MinPrice = (decimal)noRelatedSym2.MinTradePrice;
                    security.MaxPrice = (decimal)noRelatedSym2.MaxTradePrice;

                    // The entry's Type field selects the security type: Active becomes Future,
                    // TemporarilySuspended becomes Option, and any other value throws
                    // ArgumentOutOfRangeException while that entry is being filled.
                    switch (noRelatedSym2.Type)
                    {
                        case SecurityStatus.Active:
                            security.Type = SecType.Future;
                            break;
                        case SecurityStatus.TemporarilySuspended:
                            security.Type = SecType.Option;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    securities.Add(security);
                });
            }

            // Replies to requests sent by OnSearchSecurities(long) have no registered filter, so
            // they stop here after their securities have gone through ProcessSecurity.
            var filter = _filters.TryGetAndRemove(requestId);
            if (filter == null)
                return;

            RaiseSearchSecuritiesResult(filter, null, securities);
        }

        /// <summary>
        /// The rejection is only logged. The request id comes from MarketDataSubscription, which
        /// does not store it, so no subscription state is changed here.
        /// </summary>
        private void OnMarketDataRequestReject(DirectBuffer buffer)
        {
            var marketDataRequestReject = new MarketDataRequestReject();
            marketDataRequestReject.WrapForDecode(
                buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            var bufLength = MarketDataRequestReject.TextLength;
            var buf = new byte[bufLength];
            var len = marketDataRequestReject.GetText(buf, 0);
            var message = buf.GetString(len);

            this.LogWarn("Failed to Subscribe to Security {0}. Reason: {1} Text: {2}",
                marketDataRequestReject.RequestId,
                marketDataRequestReject.Reason,
                message);
        }

        /// <summary>
        /// Logs the rejection, then completes the matching filter search, if one is pending, with
        /// an InvalidOperationException carrying the server text and an empty security list.
        /// </summary>
        private void OnSecurityListReject(DirectBuffer buffer)
        {
            var reject = new SecurityListReject();
            reject.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            var bufLength = SecurityListReject.TextLength;
            var buf = new byte[bufLength];
            var len = reject.GetText(buf, 0);
            var message = buf.GetString(len);

            this.LogWarn("Failed to Subscribe to Securities list {0}. Text: {1}",
                reject.RequestId,
                message);

            var filter = _filters.TryGetAndRemove(reject.RequestId);
            if (filter == null)
                return;

            RaiseSearchSecuritiesResult(filter, new InvalidOperationException(message), Enumerable.Empty<Security>());
        }

        /// <summary>
        /// Each entry in the account list becomes a portfolio keyed by its numeric id and account
        /// name. The id stored on the portfolio is the one later sent as AccountId by
        /// OnRegisterOrder, OnModifyOrder and OnCancelOrder.
        /// </summary>
        private void OnAccountsReport(DirectBuffer buffer)
        {
            var reader = new AccountsReport();
            reader.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            this.LogInfo("Portfolios list #{0}", reader.RequestId);

            var group = reader.Entries;

            while (group.HasNext)
            {
                var message = group.Next();
                // A new 50-byte buffer is allocated for each entry's account name.
                var buf = new byte[50];
                var account = buf.GetString(message.GetAccount(buf, 0));

                ProcessPortfolio(message.Id, account, buffer, (pb, portfolio) =>
                {
                    portfolio.ObvenoId = message.Id;
                    // The currency is cast straight from the message value, so the wire codes must
                    // match the Currencies enum numbering.
                    portfolio.Currency = (Currencies)message.Currency;
                });
            }
        }

        /// <summary>
        /// Applies each entry of the account report to the portfolio identified by AccountId. Only
        /// the value types present in the message are changed; a value type not listed in the
        /// switch throws ArgumentOutOfRangeException partway through, after the earlier entries
        /// have already been applied.
        /// </summary>
        private void OnAccountReport(DirectBuffer buffer)
        {
            var accountReport = new AccountReport();
            accountReport.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            ProcessPortfolio(accountReport.AccountId, buffer, (buf, portfolio) =>
            {
                var entries = accountReport.Entries;
                while (entries.HasNext)
                {
                    var entry = entries.Next();
                    switch (entry.Type)
                    {
                        case AccountValueType.Balance:
                            portfolio.Balance = (decimal)entry.Value; break;
                        case AccountValueType.BalancePower:
                            portfolio.BalancePower = (decimal)entry.Value; break;
                        case AccountValueType.BlockedMargin:
                            portfolio.BlockedMargin = (decimal)entry.Value; break;
                        case AccountValueType.Leverage:
                            portfolio.Leverage = (decimal)entry.Value; break;
                        case AccountValueType.OpenedPnl:
                            portfolio.OpenPnL = (decimal)entry.Value; break;
                        case AccountValueType.ClosedPnl:
                            portfolio.ClosedPnL = (decimal)entry.Value; break;
                        case AccountValueType.Commission:
                            portfolio.Commission = (decimal)entry.Value; break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            });
        }

        /// <summary>
        /// Like OnAccountReport, but for one account and security pair. Each entry sets one
        /// position field; volumes are cast to int and the PnL values go to the unrealized and
        /// realized fields. An unlisted value type throws after the earlier entries have been
        /// applied.
        /// </summary>
        private void OnPositionReport(DirectBuffer buffer)
        {
            var position = new PositionReport();
            position.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            ProcessPosition(position.AccountId, position.SecurityId, buffer, (buff, newPos) =>
            {
                var entries = position.Entries;
                while (entries.HasNext)
                {
                    var entry = entries.Next();
                    switch (entry.Type)
                    {
                        case PositionValueType.Volume:
                            newPos.Volume = (int)entry.Value; break;
                        case PositionValueType.OpenVolume:
                            newPos.OpenVolume = (int)entry.Value; break;
                        case PositionValueType.AvgPrice:
                            newPos.AveragePrice = (decimal)entry.Value; break;
                        case PositionValueType.OpenedPnl:
                            newPos.UnrealizedPnL = (decimal)entry.Value; break;
                        case PositionValueType.ClosedPnl:
                            newPos.RealizedPnL = (decimal)entry.Value; break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            });
        }

        /// <summary>
        /// A full snapshot and an incremental refresh both go through ProcessMarketDepths for the
        /// message's security id. The levels are applied by BatchUpdateDepth, which receives the
        /// decoded message and the argument the base class supplies.
        /// </summary>
        private void OnMarketDataSnapshotFullRefresh(DirectBuffer buffer)
        {
            var marketDataSnapshotFullRefresh = new MarketDataSnapshotFullRefresh();
            marketDataSnapshotFullRefresh.WrapForDecode(
                buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            ProcessMarketDepths(
                marketDataSnapshotFullRefresh.SecurityId,
                i => BatchUpdateDepth(marketDataSnapshotFullRefresh, i));
        }

        private void OnMarketDataIncrementalRefresh(DirectBuffer buffer)
        {
            var incr = new MarketDataIncrementalRefresh();
            incr.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            ProcessMarketDepths(incr.SecurityId, i => BatchUpdateDepth(incr, i));
        }

        /// <summary>
        /// A single incremental entry updates the best bid, the best ask or the tick stream,
        /// depending on the entry type. The ECN is resolved before the switch for every case, but
        /// the transact time is used only for trades, whose direction is left to
        /// TradeDirection.Auto. Any other entry type throws ArgumentOutOfRangeException.
        /// </summary>
        private void OnMarketDataIncrementalRefreshSingle(DirectBuffer buffer)
        {
            var incr = new MarketDataIncrementalRefreshSingle();
            incr.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            var time = new DateTime((long)incr.TransactTime);
            var ecn = EcnHelper.ToEcn((EcnId)incr.Ecn);

            switch (incr.EntryType)
            {
                case MDEntryType.BID:
                    ProcessBestBidAsk(incr.SecurityId, MarketDataType.Bid, (decimal)incr.Price, incr.Volume, ecn);
                    return;
                case MDEntryType.OFFER:
                    ProcessBestBidAsk(incr.SecurityId, MarketDataType.Ask, (decimal)incr.Price, incr.Volume, ecn);
                    return;
                case MDEntryType.TRADE:
                    ProcessTick(incr.SecurityId, incr.TradeId, time, TradeDirection.Auto, (decimal)incr.Price, incr.Volume, ecn);
                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Finds or creates the order from its account, security and ExtId. The server's numeric
        /// OrderId is stored as an invariant string; OnModifyOrder and OnCancelOrder parse it back
        /// with ToLong, so the two formats must stay compatible.
        /// </summary>
        private void OnOrderReport(DirectBuffer buffer)
        {
            var orderInfo = new OrderReport();
            orderInfo.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            ProcessOrder(
                 orderInfo.AccountId,
                 orderInfo.SecurityId,
                 orderInfo.ExtId, buffer, (b, isNew, order) =>
                 {
                     order.Id = orderInfo.OrderId.ToInvString();
                     order.State = BaseConnectorExt.ToExtOrderState(orderInfo.State);
                 });
        }

        /// <summary>
        /// A refresh finds the order by ExtId alone and updates its trade price, open quantity and
        /// state.
        /// </summary>
        private void OnOrderRefresh(DirectBuffer buffer)
        {
            var orderInfo = new OrderRefresh();
            orderInfo.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            ProcessOrder(
                orderInfo.ExtId,
                buffer, (b, order) =>
                {
                    order.TradePrice = (decimal)orderInfo.TradePrice;
                    // Balance is the quantity still open; the filled quantity follows from it.
                    order.Unfilled = orderInfo.Balance;
                    order.State = BaseConnectorExt.ToExtOrderState(orderInfo.State);
                });
        }

        /// <summary>
        /// The rejection text is read into a 128-byte buffer with that length as the limit and is
        /// reported against the order's ExtId.
        /// </summary>
        private void OnOrderReject(DirectBuffer buffer)
        {
            var orderReject = new OrderReject();
            orderReject.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            var buf = new byte[128];

            var len = orderReject.GetText(buf, 0, buf.Length);
            var message = buf.GetString(len);

            ProcessOrderError(orderReject.ExtId, message);
        }

        /// <summary>
        /// Records an own trade against the order's ExtId, keyed by the trade id as an invariant
        /// string.
        /// </summary>
        private void OnTradeReport(DirectBuffer buffer)
        {
            var report = new TradeReport();
            report.WrapForDecode(buffer, MessageHeader.Length, _header.BlockLength, _header.Version);

            ProcessMyTrade(
                report.ExtId,
                report.TradeId.ToInvString(), buffer, (buf, trade) =>
                {
                    trade.Time = new DateTime((long)report.Time);
                    trade.Price = (decimal)report.Price;
                    trade.Volume = report.Volume;
                    // The comment is read straight from the received buffer rather than through a
                    // getter. It starts after the decoder's current Limit plus the comment length
                    // header and runs for CommentLength bytes.
                    trade.Comment = buf.GetString(report.Limit + TradeReport.CommentHeaderLength, report.CommentLength);
                });
        }

        #endregion

        #region IBaseConnector implementation

        /// <summary>
        /// The filter is registered before the request is sent, so a fast reply can already find
        /// it. Dictionary.Add throws ArgumentException if IdGenerator ever returns an id that is
        /// still pending.
        /// </summary>
        protected override void OnSearchSecurities(SecurityFilter filter)
        {
            var requestId = IdGenerator.GetUint();
            _filters.Add(requestId, filter);

            var buffer = new DirectBuffer(MessageHeader.Length + SecurityListRequest.BlockLength);

            var request = new SecurityListRequest();
            request
                .WrapForEncode(buffer, MessageHeader.Length);

            request.RequestId = requestId;
            request.SetCode(filter.Code.ToByteArray(SecurityListRequest.CodeLength), 0);
            request.SetExchange(filter.Exchange.ToByteArray(SecurityListRequest.ExchangeLength), 0);

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = SecurityListRequest.BlockLength;
            messageHeader.TemplateId = SecurityListRequest.TemplateId;
            messageHeader.SchemaId = SecurityListRequest.SchemaId;
            messageHeader.Version = SecurityListRequest.SchemaVersion;
            messageHeader.TotalLength = (ushort)request.Size;

            _session.Send(buffer);
        }

        /// <summary>
        /// A search by security id registers no filter, so its reply updates the securities through
        /// ProcessSecurity but raises no search result.
        /// </summary>
        protected override void OnSearchSecurities(long securityId)
        {
            var buffer = new DirectBuffer(MessageHeader.Length + SecurityListRequest.BlockLength);

            var request = new SecurityListRequest();
            request.WrapForEncode(buffer, MessageHeader.Length);

            var requestId = IdGenerator.GetUint();

            request.RequestId = requestId;
            request.SecurityId = securityId;

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = SecurityListRequest.BlockLength;
            messageHeader.TemplateId = SecurityListRequest.TemplateId;
            messageHeader.SchemaId = SecurityListRequest.SchemaId;
            messageHeader.Version = SecurityListRequest.SchemaVersion;
            messageHeader.TotalLength = (ushort)request.Size;

            _session.Send(buffer);
        }

        protected override void OnSubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            MarketDataSubscription(security, subscriptionTypes, true);
        }

        protected override void OnUnsubscribeMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            MarketDataSubscription(security, subscriptionTypes, false);
        }

        /// <summary>
        /// One request type serves both directions, and flag picks the IsSubscribe value. The
        /// subscription types are cast through byte, so only the low eight bits of the flags reach
        /// the message.
        /// </summary>
        private void MarketDataSubscription(Security security, SubscriptionType types, bool flag)
        {
            var buffer = new DirectBuffer(MessageHeader.Length + MarketDataRequest.BlockLength);
            var request = new MarketDataRequest();
            request.WrapForEncode(buffer, MessageHeader.Length);

            var requestId = IdGenerator.GetUint();

            request.RequestId = requestId;
            request.SecurityId = security.Id;
            request.IsSubscribe = flag ? BooleanType.TRUE : BooleanType.FALSE;
            request.SubscriptionType = (MDSubscriptionType)(byte)types;

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = MarketDataRequest.BlockLength;
            messageHeader.TemplateId = MarketDataRequest.TemplateId;
            messageHeader.SchemaId = MarketDataRequest.SchemaId;
            messageHeader.Version = MarketDataRequest.SchemaVersion;
            messageHeader.TotalLength = (ushort)request.Size;

            _session.Send(buffer);
        }

        /// <summary>
        /// Futures and unknown types have no routes. Options offer every EcnId name, which
        /// OnRegisterOrder later turns back into an ECN code through EcnHelper.ToEcn. Any other
        /// security type throws ArgumentOutOfRangeException.
        /// </summary>
        protected override IEnumerable<string> OnGetRoutes(Security security)
        {
            switch (security.Type)
            {
                case SecType.Unknown:
                case SecType.Future:
                    return Enumerable.Empty<string>();

                case SecType.Option:
                    return Enum.GetNames(typeof(EcnId));

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The OCO group and comment are converted to bytes first, because their lengths size the
        /// buffer along with the fixed block and a fixed 2 extra bytes. Both variable fields are
        /// written last, and the header's TotalLength is read from Size after them, so it covers
        /// the whole message.
        /// </summary>
        protected override void OnRegisterOrder(Order order)
        {
            var ocoGroupBytes = order.OCOGroup.ToByteArray();
            var commentBytes = order.Comment.ToByteArray();
            var buffer = new DirectBuffer(MessageHeader.Length + NewOrder.BlockLength + 2 + ocoGroupBytes.Length + commentBytes.Length);

            var newOrder = new NewOrder();

            newOrder.WrapForEncode(buffer, MessageHeader.Length);

            newOrder.SecurityId = order.Security.Id;
            // AccountId is the portfolio id set in OnAccountsReport.
            newOrder.AccountId = order.Portfolio.ObvenoId;
            newOrder.ExtId = order.ExtId;
            newOrder.Side = order.Direction.ToSide();
            newOrder.OrdType = order.Type.ToOrdType();
            newOrder.Price = (double)order.Price;
            newOrder.StopPx = (double)order.TriggerPrice;
            newOrder.OrderQty = order.QuantityToFill;
            newOrder.Ecn = (byte)EcnHelper.ToEcn(order.Route);
            newOrder.TimeInForce = SbeHelper.GetTimeInForce(order);
            newOrder.SetOCOGroup(ocoGroupBytes, 0, ocoGroupBytes.Length);
            newOrder.SetComment(commentBytes, 0, commentBytes.Length);

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = NewOrder.BlockLength;
            messageHeader.TemplateId = NewOrder.TemplateId;
            messageHeader.SchemaId = NewOrder.SchemaId;
            messageHeader.Version = NewOrder.SchemaVersion;
            messageHeader.TotalLength = (ushort)newOrder.Size;

            _session.Send(buffer);
        }

        /// <summary>
        /// Sends a cancel-replace request. Most fields come from neworder, while OldExtId and
        /// OldOrderId identify the order being replaced. OldOrderId parses the string id that
        /// OnOrderReport stored, so it needs that report to have arrived first. The buffer is sized
        /// from neworder's OCO group and comment.
        /// </summary>
        protected override void OnModifyOrder(Order order, Order neworder)
        {
            var ocoGroupBytes = neworder.OCOGroup.ToByteArray();
            var commentBytes = neworder.Comment.ToByteArray();
            var buffer = new DirectBuffer(MessageHeader.Length + OrderCancelReplaceRequest.BlockLength + 2 + ocoGroupBytes.Length + commentBytes.Length);

            var ocrr = new OrderCancelReplaceRequest();

            ocrr.WrapForEncode(buffer, MessageHeader.Length);
            
            ocrr.SecurityId = neworder.Security.Id;
            ocrr.AccountId = neworder.Portfolio.ObvenoId;
            ocrr.ExtId = neworder.ExtId;

            ocrr.OldExtId = order.ExtId;
            ocrr.OldOrderId = order.Id.ToLong();
            ocrr.Side = neworder.Direction.ToSide();
            ocrr.OrdType = neworder.Type.ToOrdType();
            ocrr.Price = (double)neworder.Price;
            ocrr.StopPx = (double)neworder.TriggerPrice;
            ocrr.OrderQty = neworder.QuantityToFill;
            ocrr.Ecn = (byte)EcnHelper.ToEcn(neworder.Route);
            ocrr.TimeInForce = SbeHelper.GetTimeInForce(order);
            ocrr.SetOCOGroup(ocoGroupBytes, 0, ocoGroupBytes.Length);
            ocrr.SetComment(commentBytes, 0, commentBytes.Length);

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = OrderCancelReplaceRequest.BlockLength;
            messageHeader.TemplateId = OrderCancelReplaceRequest.TemplateId;
            messageHeader.SchemaId = OrderCancelReplaceRequest.SchemaId;
            messageHeader.Version = OrderCancelReplaceRequest.SchemaVersion;
            messageHeader.TotalLength = (ushort)ocrr.Size;

            _session.Send(buffer);
        }

        /// <summary>
        /// The cancel names the order by its ExtId and by the server id parsed from order.Id,
        /// together with its security, account and order type. It has no variable fields, so the
        /// buffer is the header plus the fixed block.
        /// </summary>
        protected override void OnCancelOrder(Order order, long extId)
        {
            var buffer = new DirectBuffer(MessageHeader.Length + OrderCancelRequest.BlockLength);

            var ocr = new OrderCancelRequest();
            ocr.WrapForEncode(buffer, MessageHeader.Length);
            
            ocr.SecurityId = order.Security.Id;
            ocr.AccountId = order.Portfolio.ObvenoId;
            ocr.ExtId = order.ExtId;
            ocr.OrderId = order.Id.ToLong();
            ocr.OrdType = order.Type.ToOrdType();

            var messageHeader = new MessageHeader();

            messageHeader.Wrap(buffer, 0, 0);
            messageHeader.BlockLength = OrderCancelRequest.BlockLength;
            messageHeader.TemplateId = OrderCancelRequest.TemplateId;
            messageHeader.SchemaId = OrderCancelRequest.SchemaId;
            messageHeader.Version = OrderCancelRequest.SchemaVersion;
            messageHeader.TotalLength = (ushort)ocr.Size;

            _session.Send(buffer);
        }

        #endregion

        /// <summary>
        /// Fixed display name; it does not depend on Address or Port.
        /// </summary>
        public override string ToString()
        {
            return "SBE Connector";
        }
    }
}
