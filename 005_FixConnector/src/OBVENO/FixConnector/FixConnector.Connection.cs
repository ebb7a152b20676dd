/*
 * Manages the FIX connections of the connector. It logs on to the executor session and, when
 * UseMarketDataConnection is set, to a second market-data session. It sends market-data
 * subscriptions and security searches, and dispatches incoming messages by FIX MsgType.
 * RunMessageLoop drains messageQueue on the thread stored in messageThread until
 * cancellationSource is cancelled, passing each message to ProcessMessage. The disconnectPending
 * flag links connecting to errors: a socket opening and a Logon being sent set it, HandleLogon
 * clears it, and OnConnectionError reads it to choose between stopping the loop and starting the
 * reconnect timer. When the executor replies, HandleLogon starts the market-data connection, and
 * once every required session is up it stops reconnection and reports the connection as
 * established.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using QuickFix;
using QuickFix.Fields;
using QuickFix.FIX44;

namespace OBVENO.FixConnector
{
    public partial class FixConnector : BaseLoggerSource, IDataFeedConnector
    {
        #region Overrides of DataFeedConnector

        #region Connection

        /// <summary>
        /// Opens the executor socket and sends Logon. True means only that the Logon was sent; the
        /// connection counts as established once HandleLogon sees the reply. Each reconnect timer
        /// tick also calls this method.
        /// </summary>
        private bool ConnectExecutor()
        {
            this.LogInfo("FixConnetor.ConnectExecutor");

            try
            {
                // Resetting local sequence numbers together with ResetSeqNumFlag=Y in the Logon
                // makes both sides restart at 1, so a reconnect does not start from an old
                // sequence gap.
                Session.ResetSeqNum();
                Session.Connect(ExecutorAddress, ExecutorPort);
            }
            catch(Exception ex)
            {
                // A failed connect is logged, reported to errorHandler and the session closed.
                // disconnectPending stays unchanged and no Logon is sent.
                this.LogError("Не удалось подключиться к FIX-серверу исполнителя", ex);
                errorHandler?.SafeInvoke(ex);
                Session.Disconnect();
                return false;
            }

            // Marks a Logon as outstanding. If a connection error arrives before HandleLogon
            // clears this flag, OnConnectionError stops the message loop instead of scheduling a
            // reconnect.
            disconnectPending = true;

            // EncryptMethod 0 means no encryption. HeartBtInt truncates HeartbeatTimeout to whole
            // seconds, so 30.9 s becomes 30.
            var logon = new Logon
            {
                EncryptMethod = new EncryptMethod(0),
                HeartBtInt = new HeartBtInt((int)HeartbeatTimeout.TotalSeconds),
                ResetSeqNumFlag = new ResetSeqNumFlag(true)
            };

            switch(ConnecionType)
            {
                case FixConnecionType.Obveno:
                case FixConnecionType.Quik:
                    logon.Username = new Username(Login);
                    logon.Password = new Password(Password);
                    break;
                // This logon also carries LicenseCode in SecureData, with SecureDataLen set to its
                // character count. It lists message types V (MarketDataRequest) and X
                // (MarketDataIncrementalRefresh) in the NoMsgTypes group.
                case FixConnecionType.Cts:
                    logon.Username = new Username(Login);
                    logon.Password = new Password(Password);
                    logon.SetField(new StringField(Tags.SecureData, LicenseCode));
                    logon.SetField(new IntField(Tags.SecureDataLen, LicenseCode.Length));
                    logon.AddGroup(new Logon.NoMsgTypesGroup { RefMsgType = new RefMsgType("V") });
                    logon.AddGroup(new Logon.NoMsgTypesGroup { RefMsgType = new RefMsgType("X") });
                    break;
                // This type sends the password in RawData and no Username field.
                case FixConnecionType.TradingTechnologies:
                    logon.RawData = new RawData(Password);
                    break;
                // Unlisted connection types throw, and since this is outside the try the exception
                // leaves the method.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Session.Send(logon);

            this.LogInfo("FixConnetor.LogonSended {0}", Login);

            return true;
        }

        /// <summary>
        /// Same flow as ConnectExecutor, but for the market-data session; HandleLogon calls it
        /// after the executor logon. It returns nothing, so failures show only through the log and
        /// errorHandler. Cts has no case here and reaches the default throw.
        /// </summary>
        private void ConnectMarketData()
        {
            this.LogInfo("FixConnetor.ConnectMarketData");

            try
            {
                marketDataSession.ResetSeqNum();
                marketDataSession.Connect(MarketDataAddress, MarketDataPort);
            }
            catch(Exception ex)
            {
                this.LogError("Не удалось подключиться к FIX-серверу маркет-дата", ex);
                errorHandler?.SafeInvoke(ex);
                marketDataSession.Disconnect();
                return;
            }

            disconnectPending = true;

            var logon = new Logon
            {
                EncryptMethod = new EncryptMethod(0),
                HeartBtInt = new HeartBtInt((int)HeartbeatTimeout.TotalSeconds),
                ResetSeqNumFlag = new ResetSeqNumFlag(true)
            };

            switch(ConnecionType)
            {
                case FixConnecionType.Obveno:
                case FixConnecionType.Quik:
                    logon.Username = new Username(Login);
                    logon.Password = new Password(Password);
                    break;
                case FixConnecionType.TradingTechnologies:
                    logon.RawData = new RawData(Password);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            marketDataSession.Send(logon);

            this.LogInfo("FixConnetor.LogonSended {0}", Login);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the method returns while the executor session
        /// is connected. It also returns while a separate market-data session is in use and
        /// connected.
        /// </summary>
        private void CheckConnectionState()
        {
            this.LogInfo("fixConnector.Reconncet.IsConnected exec {0}, marh {1}", Session.IsConnected, marketDataSession.IsConnected);

            if(Session.IsConnected || UseMarketDataConnection && marketDataSession.IsConnected)
                return;

            // Otherwise the connector is marked disconnected. The message loop is stopped only
            // when no reconnect timer is running, so Logon replies from timer attempts can still
            // be processed.
            SetConnectionState(false);
            if(!IsReconnecting)
                cancellationSource.Cancel();
        }

        /// <summary>
        /// An outstanding Logon means the latest attempt failed before being acknowledged, so
        /// processing stops; otherwise a reconnect is scheduled. errorHandler is told in both
        /// cases.
        /// </summary>
        private void OnConnectionError(Exception ex)
        {
            this.LogError("FixConnector.Restart", ex);

            if(disconnectPending)
            {
                this.LogWarn("FixConnector.Restart. Последняя попытка подключения была неудачной.");
                disconnectPending = false;
                cancellationSource.Cancel();
            }
            else
                ScheduleReconnect();

            errorHandler?.SafeInvoke(ex);
        }

        /// <summary>
        /// Stops the reconnect timer first so no new connect starts, then sends Logout on each
        /// connected session. It then blocks until RunMessageLoop returns and finally stops
        /// stunnel. A null messageThread, which RunMessageLoop sets on exit, marks a repeated call,
        /// and that call returns early.
        /// </summary>
        public void Disconnect()
        {
            this.LogInfo("FixConnetor.Disconnect");

            CancelReconnect();

            if(messageThread == null)
            {
                this.LogWarn("FixConnetor.Disconnect. Попытка повторного отключения");
                return;
            }

            this.LogInfo("FixConnector.Disconnect.Sending LogoutMessage");

            if(marketDataSession.IsConnected)
                marketDataSession.Send(new Logout());

            // When neither session is connected, no Logout is sent. The token is cancelled
            // directly so the loop ends and Join can return.
            if(Session.IsConnected)
                Session.Send(new Logout());
            else if(!marketDataSession.IsConnected)
                cancellationSource.Cancel();

            // Blocks the caller until the message thread leaves RunMessageLoop.
            messageThread.Join();

            StopStunnel();

            this.LogInfo("FixConnetor.Disconnect.Disconnected");
        }

        /// <summary>
        /// Starts periodic reconnection under syncRoot. A zero ReconnectPeriod disables it, and a
        /// running timer makes repeat calls do nothing. The timer is created unstarted, and Change
        /// gives it the first tick after one period and then one every period. With 30 s,
        /// ConnectExecutor runs at 30 s, 60 s, 90 s and so on until CancelReconnect disposes the
        /// timer. Ticks run on the thread pool and skip the attempt while IsConnected is true.
        /// </summary>
        private void ScheduleReconnect()
        {
            lock(syncRoot)
            {
                if(ReconnectPeriod == TimeSpan.Zero)
                {
                    this.LogInfo("FixConnetor.StartReconnection. Reconnection disabled.");
                    return;
                }

                if(IsReconnecting)
                {
                    this.LogDebug("FixConnetor.StartReconnection. Истекает таймаут перед новой попыткой переподключения");
                    return;
                }

                SetReconnecting(true);

                this.LogInfo("FixConnetor.StartReconnection {0}", ReconnectPeriod);
                reconnectTimer = new Timer(x =>
                {
                    if(IsConnected)
                        return;

                    this.LogInfo("FixConnetor.Reconnect");
                    ConnectExecutor();
                });

                reconnectTimer.Change(ReconnectPeriod, ReconnectPeriod);
            }
        }

        /// <summary>
        /// Stops periodic reconnection under the same lock; a call with no timer running does
        /// nothing. Disconnect calls it, and so does HandleLogon once all sessions are up.
        /// </summary>
        private void CancelReconnect()
        {
            lock(syncRoot)
            {
                if(!IsReconnecting)
                    return;

                SetReconnecting(false);

                this.LogInfo("FixConnetor.StopReconnection");
                reconnectTimer.Dispose();
                reconnectTimer = null;
            }
        }

        /// <summary>
        /// Same body as the timer callback in ScheduleReconnect: it does nothing while connected,
        /// and otherwise attempts a new executor logon.
        /// </summary>
        private void ReconnectTick(object state)
        {
            if(IsConnected)
                return;

            this.LogInfo("FixConnetor.Reconnect");
            ConnectExecutor();
        }

        #endregion

        /// <summary>
        /// Market-data requests go over the market-data session when it is used, and otherwise over
        /// the executor session.
        /// </summary>
        private FixSession GetActiveSession() => UseMarketDataConnection ? marketDataSession : Session;

        /// <summary>
        /// Empties the per-connection order, trade, pending-message and subscription collections.
        /// After this, RegisterSecurity sends a fresh subscription for any security it is given
        /// again.
        /// </summary>
        private void ClearCaches()
        {
            this.LogDebug("FixConnector.ResetJunk");

            ordersByExtId.Clear();
            tradesById.Clear();
            pendingMessagesByExtId.Clear();
            activeOrders.Clear();
            subscribedSecurities.Clear();
        }

        /// <summary>
        /// Subscribes to market data once per security. The lock guards only the set, and a
        /// security already in subscribedSecurities returns without sending. A new request id is
        /// mapped to the security in securitiesByRequestId, then a MarketDataRequest built for the
        /// connection type is sent on GetActiveSession().
        /// </summary>
        public void RegisterSecurity(Security security)
        {
            lock(subscribedSecurities)
            {
                if(!subscribedSecurities.Add(security))
                    return;
            }

            var id = idGenerator.GetString();
            securitiesByRequestId.Add(id, security);

            switch(ConnecionType)
            {
                case FixConnecionType.Obveno:
                case FixConnecionType.Quik:
                {
                    // Snapshot plus updates (type 1) at depth 5 with incremental refresh (update
                    // type 1), covering trades (2), bids (0) and offers (1).
                    var marketDataSub = new MarketDataRequest
                    {
                        MDReqID = new MDReqID(id),
                        SubscriptionRequestType = new SubscriptionRequestType('1'),
                        MarketDepth = new QuickFix.Fields.MarketDepth(5),
                        MDUpdateType = new MDUpdateType(1),
                    };

                    marketDataSub.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('2') });
                    marketDataSub.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('0') });
                    marketDataSub.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('1') });
                    marketDataSub.AddGroup(new MarketDataRequest.NoRelatedSymGroup { Symbol = new Symbol(security.Code), SecurityExchange = new SecurityExchange(security.Exchange) });

                    GetActiveSession().Send(marketDataSub);

                    break;
                }

                case FixConnecionType.Cts:
                {
                    // Depth 10 for bids (0), offers (1) and opening price (4). SecurityType FUT
                    // identifies the instrument as a future, and the request also carries
                    // SecurityId.
                    var marketDataSub = new MarketDataRequest
                    {
                        MDReqID = new MDReqID(id),
                        SubscriptionRequestType = new SubscriptionRequestType('7'),
                        MarketDepth = new QuickFix.Fields.MarketDepth(10),
                        MDUpdateType = new MDUpdateType(8),
                    };

                    marketDataSub.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('0') });
                    marketDataSub.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('1') });
                    marketDataSub.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('4') });
                    marketDataSub.AddGroup(new MarketDataRequest.NoRelatedSymGroup { Symbol = new Symbol(security.Code), SecurityExchange = new SecurityExchange(security.Exchange), SecurityType = new SecurityType("FUT"), SecurityID = new SecurityID(security.SecurityId) });
                    GetActiveSession().Send(marketDataSub);

                    break;
                }
                case FixConnecionType.TradingTechnologies:
                {
                    // Depth 0 requests the full book, aggregated, with symbol, exchange and
                    // SecurityId, for bids, offers and trades.
                    var marketDataSub = new MarketDataRequest
                    {
                        MDReqID = new MDReqID(id),
                        SubscriptionRequestType = new SubscriptionRequestType('1'),
                        MarketDepth = new QuickFix.Fields.MarketDepth(0),
                        MDUpdateType = new MDUpdateType(1),
                        AggregatedBook = new AggregatedBook(true)
                    };

                    marketDataSub.AddGroup(new MarketDataRequest.NoRelatedSymGroup { Symbol = new Symbol(security.Code), SecurityExchange = new SecurityExchange(security.Exchange), SecurityID = new SecurityID(security.SecurityId)});
                    marketDataSub.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('0') });
                    marketDataSub.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('1') });
                    marketDataSub.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('2') });

                    GetActiveSession().Send(marketDataSub);

                    break;
                }

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Delegates to RegisterSecurity; the request sent depends only on the connection type, not
        /// on subscriptionTypes.
        /// </summary>
        public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            RegisterSecurity(security);
        }

        #endregion


        #region Commands

        /// <summary>
        /// A null filter throws. Otherwise a new request id is stored with its SecurityRequestState
        /// in pendingSearches, and the connection type decides which request builder runs. Any
        /// later exception, including an unknown type, is not thrown but reported through
        /// onSecuritiesResolved with an empty result.
        /// </summary>
        public void SearchSecurities(SecurityFilter filter)
        {
            if(filter == null) throw new ArgumentNullException(nameof(filter));
            try
            {
                var reqid = idGenerator.GetString();
                this.LogInfo("FixConnector.GetSecurities {0} - {1}", reqid, filter);
                pendingSearches.Add(reqid, new SecurityRequestState(reqid, filter));

                switch(ConnecionType)
                {
                    case FixConnecionType.Obveno:
                    case FixConnecionType.Quik:
                        RequestSecurityList(filter, reqid);
                        break;
                    case FixConnecionType.Cts:
                        RequestSecurityDefinition(filter, reqid);
                        break;
                    case FixConnecionType.TradingTechnologies:
                        RequestSecurityDefinitions(filter, reqid);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch(Exception ex)
            {
                onSecuritiesResolved.SafeInvoke(filter, ex, Enumerable.Empty<Security>());
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Runs on the message thread until cancellationSource is cancelled. Each wait on
        /// messageQueue lasts at most one HeartbeatTimeout, so cancellation is rechecked at least
        /// that often. Cancellation during the wait throws OperationCanceledException, which ends
        /// the loop. Any other exception is logged and passed to errorHandler, and the loop
        /// continues with the next message.
        /// </summary>
        private void RunMessageLoop()
        {
            var token = cancellationSource.Token;

            while(!token.IsCancellationRequested)
            {
                try
                {
                    var timeInterval = HeartbeatTimeout;

                    if(messageQueue.TryTake(out var message, (int)timeInterval.TotalMilliseconds, token))
                        ProcessMessage(message);

                    if(token.IsCancellationRequested)
                        break;
                }
                catch(OperationCanceledException)
                {
                    this.LogWarn("FixConnetor.ProcessIncomingMessages.OperationCanceledException");
                    break;
                }
                catch(Exception ex)
                {
                    this.LogError("FixConnetor.ProcessIncomingMessages", ex);
                    errorHandler?.SafeInvoke(ex);
                }
            }

            // Clearing messageThread on exit lets Disconnect recognise a repeated call.
            messageThread = null;
        }

        /// <summary>
        /// Dispatches on the header MsgType (tag 35) and casts to the matching QuickFix FIX44 type.
        /// Session-level messages come first, then market data, security, order, position,
        /// collateral and news messages. Exceptions from handlers propagate to the catch in
        /// RunMessageLoop, and unknown types are only logged.
        /// </summary>
        private void ProcessMessage(Message message)
        {
            var messageType = message.Header.GetField(Tags.MsgType);

            this.LogDebug("FixConnetor.Message {0}", message);

            switch(messageType)
            {
                case "A":
                    HandleLogon((Logon)message);
                    break;
                case "5":
                    OnLogout((Logout)message);
                    break;
                case "0":
                    OnHeartbeat((Heartbeat)message);
                    break;
                case "1":
                    OnTestRequest((TestRequest)message);
                    break;
                case "2":
                    OnResendRequest((ResendRequest)message);
                    break;
                case "4":
                    OnSequenceReset((SequenceReset)message);
                    break;
                case "3":
                    OnReject((Reject)message);
                    break;
                case "Y":
                    OnMarketDataRequestReject((MarketDataRequestReject)message);
                    break;
                case "y":
                    OnSecurityList((SecurityList)message);
                    break;
                case "d":
                    OnSecurityDefinition((SecurityDefinition)message);
                    break;
                case "W":
                    OnMarketDataSnapshot((MarketDataSnapshotFullRefresh)message);
                    break;
                case "X":
                    OnMarketDataIncrementalRefresh((MarketDataIncrementalRefresh)message);
                    break;
                case "8":
                    OnExecutionReport((ExecutionReport)message);
                    break;
                case "9":
                    OnOrderCancelReject((OrderCancelReject)message);
                    break;
                case "AP":
                    OnPositionReport((PositionReport)message);
                    break;
                // UHI is also cast to PositionReport but goes to its own handler.
                case "UHI":
                    OnTradingTechnologiesPositionReport((PositionReport)message);
                    break;
                case "AO":
                    OnCollateralReport((CollateralReport)message);
                    break;
                case "B":
                    OnNews((QuickFix.FIX44.News)message);
                    break;
                    default:
                    this.LogWarn("FixConnector.Unknown message type {0}", message);
                    break;
            }
        }

        /// <summary>
        /// Runs completed at once for a known security. For an unknown id, a search starts only the
        /// first time the id is seen, as recorded in requestedSymbols. The message is then parked
        /// in pendingMessagesBySecurityId under that id.
        /// </summary>
        private void RouteSecurityMessage(string securityId, Message message, Action<Security> completed)
        {
            var security = securities.TryGetValue(securityId);

            if(security == null)
            {
                if (requestedSymbols.Add(securityId))
                {
                    switch (ConnecionType)
                    {
                        case FixConnecionType.Obveno:
                        case FixConnecionType.Quik:
                            // Ids of the form CODE@EXCHANGE, such as ABC@XYZ, give Code ABC and
                            // Exchange XYZ. Any other shape starts no search but stays recorded in
                            // requestedSymbols.
                            var s = securityId.Split('@');

                            if (s.Length == 2)
                            {
                                var filter = new SecurityFilter
                                {
                                    Id = securityId,
                                    Code = s[0],
                                    Exchange = s[1]
                                };

                                SearchSecurities(filter);

                            }
                            break;
                        case FixConnecionType.Cts:
                            // These ids must split on spaces into exactly three parts, and only
                            // the middle one becomes Code: for "A B C" the filter gets Code B.
                            var s2 = securityId.Split(' ');

                            if (s2.Length == 3)
                            {
                                var filter = new SecurityFilter
                                {
                                    Id = securityId,
                                    Code = s2[1]
                                };

                                SearchSecurities(filter);
                            }
                            break;
                        // No search is started for this type; the message is only parked.
                        case FixConnecionType.TradingTechnologies:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            if (security != null)
                completed(security);
            else
                pendingMessagesBySecurityId.SafeGet(securityId, _ => new List<Message>()).Add(message);
        }

        /// <summary>
        /// Identifies which session replied by comparing TargetCompID or SenderCompID with
        /// TargetExecutor and TargetMarketData. Either match clears disconnectPending; anything
        /// else throws, which RunMessageLoop logs and reports.
        /// </summary>
        private void HandleLogon(Logon message)
        {
            var target = message.Header.GetField(Tags.TargetCompID);
            var sender = message.Header.GetField(Tags.SenderCompID);
            this.LogInfo("FixConnetor.Logon {0}", target);

            if(target == TargetExecutor ||
               sender == TargetExecutor)
            {
                disconnectPending = false;

                // The executor logon triggers ConfigureLogon and ConfigureLogout. With a separate
                // market-data connection it also starts that logon, whose reply comes back here
                // through the second branch.
                ConfigureLogon();
                ConfigureLogout();

                if(UseMarketDataConnection)
                    ConnectMarketData();
            }
            else if(target == TargetMarketData ||
                    sender == TargetMarketData)
            {
                disconnectPending = false;
            }
            else
                throw new InvalidOperationException(
                                                    $"Unknown logon {target} - {sender}");

            // Reconnection stops and the connector reports connected only when the executor
            // session is connected and, if used, the market-data session too. With two sessions
            // this happens on the second logon reply.
            if(!Session.IsConnected || UseMarketDataConnection && !marketDataSession.IsConnected)
                return;

            CancelReconnect();
            SetConnectionState(true);
        }

        #endregion
    }
}
