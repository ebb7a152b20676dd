namespace OBVENO.FixConnector
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using OBVENO.Common;
    using OBVENO.Common.Collections;
    using OBVENO.Common.Logging;
    using OBVENO.DataFeedsCore;
    using Message = QuickFix.Message;

    /// <summary>
    /// Settings, caches and event handlers of the connector, and the wiring of its two sessions.
    /// </summary>
    public partial class FixConnector : BaseLoggerSource, IDataFeedConnector
    {
        private FixConnecionType connecionType;
        private bool isConnected;
        private bool isReconnecting;
        private bool disconnectPending;
        private bool filterSecurityByInstrument;
        private bool filterSecurityByExchange;
        private bool senderCompEnabled;
        private bool targetCompEnabled;
        private bool heartBeatEnabled;
        private Thread messageThread;
        private CancellationTokenSource cancellationSource;
        private Timer reconnectTimer;
        private Process stunnelProcess;
        private IdGenerator idGenerator;
        private IMarketDataFeed depthFeed;
        private readonly object syncRoot = new object();
        private readonly BlockingCollection<Message> messageQueue = new BlockingCollection<Message>();
        private readonly SyncHashSet<Security> subscribedSecurities = new SyncHashSet<Security>();
        private readonly SyncHashSet<string> requestedSymbols = new SyncHashSet<string>();
        private readonly SyncHashSet<Order> activeOrders = new SyncHashSet<Order>();
        private readonly SyncDictionary<string, Security> securities = new SyncDictionary<string, Security>();
        private readonly SyncDictionary<string, Security> securitiesByRequestId = new SyncDictionary<string, Security>();
        private readonly SyncDictionary<string, SecurityRequestState> pendingSearches = new SyncDictionary<string, SecurityRequestState>();
        private readonly SyncDictionary<string, List<Message>> pendingMessagesBySecurityId = new SyncDictionary<string, List<Message>>();
        private readonly SyncDictionary<long, List<Message>> pendingMessagesByExtId = new SyncDictionary<long, List<Message>>();
        private readonly SyncDictionary<long, Order> ordersByExtId = new SyncDictionary<long, Order>();
        private readonly SyncDictionary<string, MyTrade> tradesById = new SyncDictionary<string, MyTrade>();
        private readonly SyncDictionary<string, Portfolio> portfoliosByAccount = new SyncDictionary<string, Portfolio>();
        private readonly SyncDictionary<Tuple<string, string>, PositionInfo> positionsByKey = new SyncDictionary<Tuple<string, string>, PositionInfo>();

        private Action connectedHandler, disconnectedHandler;
        private Action<Exception> errorHandler;
        private Action<IEnumerable<MyTrade>> myTradesHandler;
        private Action<IEnumerable<Order>> newOrdersHandler;
        private Action<IEnumerable<Position>> newPositionsHandler, positionsChangedHandler;
        private Action<IEnumerable<Portfolio>> newPortfoliosHandler, portfoliosChangedHandler;
        private Action<IEnumerable<Security>> newSecuritiesHandler;
        private Action<Order> orderChangedHandler;
        private Action<string, Order> orderAcceptedHandler, orderRejectedHandler;
        private Action<MarketDepth> bestBidAskUpdatesHandler;
        private Action<IEnumerable<MarketDepth>> marketDepthsUpdateHandler;
        private Action<IEnumerable<Trade>> newTradesHandler;
        private Action<SecurityFilter, Exception, IEnumerable<Security>> onSecuritiesResolved;
        private Action<Security, Exception> registerSecurityResultHandler;
        private Action<News> newNewsHandler;

        /// <summary>
        /// Both sessions feed one message queue; the defaults of the Obveno type are applied.
        /// </summary>
        public FixConnector()
        {
            HeartbeatTimeout = TimeSpan.FromSeconds(30);
            ReconnectPeriod = TimeSpan.FromSeconds(10);

            foreach (var s in new[] { Session, marketDataSession })
            {
                s.NewMessage += messageQueue.Add;
                s.ConnectionError += OnConnectionError;
                s.ConnectionStateChanged += CheckConnectionState;
                s.Error += OnError;
            }

            ConfigureSessions();
        }

        public FixSession Session { get; } = new FixSession();
        private readonly FixSession marketDataSession = new FixSession();

        /// <summary>
        /// Setting the type applies its defaults (targets, id seed, depth builder).
        /// </summary>
        public FixConnecionType ConnecionType
        {
            get => connecionType;
            set
            {
                connecionType = value;
                ConfigureSessions();
            }
        }

        /// <summary>Address and Port are the executor's.</summary>
        public string Address { get => ExecutorAddress; set => ExecutorAddress = value; }
        public int Port { get => ExecutorPort; set => ExecutorPort = value; }
        public string ExecutorAddress { get; set; }
        public int ExecutorPort { get; set; }
        public string MarketDataAddress { get; set; }
        public int MarketDataPort { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string SenderId { get => Session.SenderId; set => Session.SenderId = marketDataSession.SenderId = value; }
        public string TargetExecutor { get => Session.TargetId; set => Session.TargetId = value; }
        public string TargetMarketData { get => marketDataSession.TargetId; set => marketDataSession.TargetId = value; }
        public bool UseMarketDataConnection { get; set; }
        public string PortfolioName { get; set; }
        public string LicenseCode { get; set; }
        public string StunnelPath { get; set; }
        public string StunnelAddress { get; set; }
        public int StunnelPort { get; set; }
        public string QuikPath { get; set; }
        public string QuikLogin { get; set; }
        public string QuikPassword { get; set; }
        public TimeSpan HeartbeatTimeout { get => Session.HeartbeatTimeout; set => Session.HeartbeatTimeout = marketDataSession.HeartbeatTimeout = value; }
        /// <summary>Zero turns automatic reconnection off.</summary>
        public TimeSpan ReconnectPeriod { get; set; }
        public bool MarketDataStreamEnabled { get; set; }
        public bool IsConnected => isConnected;
        public bool IsReconnecting => isReconnecting;

        public bool IsSupportedServerOCO => ConnecionType == FixConnecionType.Obveno;
        public bool IsSupportedStopOrders => true;
        public bool IsSupportedTradingFunctions => true;
        public bool IsSupportedRussianMarket => ConnecionType == FixConnecionType.Quik;
        public bool IsSupportedAmericanFutures => ConnecionType != FixConnecionType.Quik;

        public IEnumerable<Security> Securities => securities.Sync(d => d.Select(SecurityValue).ToArray());
        public IEnumerable<Portfolio> Portfolios => portfoliosByAccount.Sync(d => d.Select(PortfolioValue).ToArray());
        public IEnumerable<MyTrade> MyTrades => tradesById.Sync(d => d.Select(MyTradeValue).ToArray());
        public IEnumerable<Order> Orders => ordersByExtId.Sync(d => d.Select(OrderValue).ToArray());
        public IEnumerable<Position> Positions => positionsByKey.Sync(d => d.Select(PositionFromInfo).ToArray());

        public event Action Connected { add { connectedHandler += value; } remove { connectedHandler -= value; } }
        public event Action Disconnected { add { disconnectedHandler += value; } remove { disconnectedHandler -= value; } }
        public event Action<Exception> Error { add { errorHandler += value; } remove { errorHandler -= value; } }
        public event Action<IEnumerable<MyTrade>> NewMyTrades { add { myTradesHandler += value; } remove { myTradesHandler -= value; } }

        private void SetIsConnected(bool value) => isConnected = value;
        private void SetReconnecting(bool value) => isReconnecting = value;
        private void SetFilterSecurityByInstrument(bool value) => filterSecurityByInstrument = value;
        private void SetFilterSecurityByExchange(bool value) => filterSecurityByExchange = value;
        private void ConfigureSenderComp(bool value) => senderCompEnabled = value;
        private void ConfigureTargetComp(bool value) => targetCompEnabled = value;
        private void ConfigureHeartBeat(bool value) => heartBeatEnabled = value;

        /// <summary>
        /// Raises Connected or Disconnected on a real change only.
        /// </summary>
        private void SetConnectionState(bool connected)
        {
            if (isConnected == connected)
                return;

            SetIsConnected(connected);
            this.LogInfo("FixConnector.ConnectionState {0}", connected);

            if (connected)
                connectedHandler.SafeInvoke();
            else
                disconnectedHandler.SafeInvoke();
        }
    }
}
