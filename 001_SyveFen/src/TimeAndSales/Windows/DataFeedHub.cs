/*
 * Merges several data-feed connectors behind one IDataFeedConnector and adds order handling that
 * some connectors lack. AddConnection subscribes to each connector's events, and handlers file
 * portfolios, orders, positions and trades per account in PortfolioState entries before re-raising
 * them as hub events. Trades, depth and best bid/ask go only to instruments already cached in
 * InstrumentsBySecurity by GetInstrument. Stop orders, OCO groups and spread orders are emulated
 * locally where a connector cannot do them. Most collections are locked on themselves, and
 * connections must be added (LoadConnectionParams or AddConnection) before InitDataFeed, whose
 * startup connect reads a snapshot of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SyveFen.ConnectionWindows;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using Instrument = SyveFen.Instrument;
using SpreadInstrument = SyveFen.SpreadInstrument;
using SoundsSettings = SyveFen.other.SoundsSettings;

namespace TimeAndSales.Windows
{
    /// <summary>
    /// Callers use the hub itself as the connector, and each call is routed to the real connector
    /// that owns the order's portfolio account.
    /// </summary>
    public sealed class DataFeedHub : BaseLoggerSource, IDataFeedConnector
    {
        #region Fields....
        /// <summary>
        /// Null until InitDataFeed creates it over the "Indicators" folder.
        /// </summary>
        public OBVENO.Indicators.IndicatorManager IndicatorManager;

        /// <summary>
        /// Null until InitDataFeed creates it over the "Strategies" folder.
        /// </summary>
        public CustomStrategies.StrategyManager StrategiesManager;

        /// <summary>
        /// InitDataFeed appends StrategiesManager.StrategyTypes to this list and does not replace
        /// it.
        /// </summary>
        public List<CustomStrategies.StrategyTypeInfo> Strategies = new List<CustomStrategies.StrategyTypeInfo>();

        /// <summary>
        /// Filled lazily by GetInstrument, and GetInstrument never removes entries. The feed
        /// handlers in AddConnection send trades and depth on only for securities found here. A
        /// security reaches its instrument only once GetInstrument has been called for it.
        /// </summary>
        public SyncDictionary<Security, Instrument> InstrumentsBySecurity = new SyncDictionary<Security, Instrument>();

        /// <summary>
        /// Set once by DisableInstrumentUpdates, and the shown code has no way to clear it. While
        /// it is set, hub events are still raised but nothing is routed to instruments.
        /// </summary>
        private bool _instrumentUpdatesDisabled;

        /// <summary>
        /// Holds the last local order id. NextOrderId seeds it from DateTime.Now.Ticks on first
        /// use.
        /// </summary>
        private long _lastOrderId;

        /// <summary>
        /// Backing delegate for the explicit IDataFeedConnector.Disconnected event.
        /// </summary>
        private Action _disconnected;
        private Action _connected;
        private Action<Exception> _error;

        /// <summary>
        /// Rewritten by UpdateRithmicState on every connect and disconnect of any connector.
        /// </summary>
        private bool _isRithmicConnected;
        /// <summary>
        /// Changed only through SetAllConnectorsIsConnected. The hub never computes it.
        /// </summary>
        private bool _isAllConnected;
        private bool _marketDataStreamEnabled;

        /// <summary>
        /// Keeps the first SpreadSecurity created for each spread instrument. Later
        /// AddSpreadInstrument calls for the same key leave it as is.
        /// </summary>
        private readonly Dictionary<SpreadInstrument, SpreadSecurity> _spreadSecuritiesByInstrument = new Dictionary<SpreadInstrument, SpreadSecurity>();

        /// <summary>
        /// Market spread orders whose leg orders have been sent and not yet all filled.
        /// OnNewMyTrades offers each trade batch to these and removes the ones that complete.
        /// </summary>
        private readonly List<PendingOrder> _pendingSpreadOrders = new List<PendingOrder>();

        /// <summary>
        /// Old/new pairs recorded by ModifyOrder. ProcessOrdersChanged uses them for the modify
        /// sound and to keep OCO bookkeeping right when an order is replaced.
        /// </summary>
        private readonly List<OrderPair<Order, Order>> _modifiedOrders = new List<OrderPair<Order, Order>>();

        /// <summary>
        /// One entry per Portfolio.AccountID. Lock this dictionary to read or change the orders,
        /// positions and trades held in its entries.
        /// </summary>
        private readonly Dictionary<string, PortfolioState> _portfolios = new Dictionary<string, PortfolioState>();

        /// <summary>
        /// Kept in step with _connectionParams: AddConnection and RemoveConnection change both
        /// lists.
        /// </summary>
        private readonly List<IDataFeedConnector> _connectors = new List<IDataFeedConnector>();

        private readonly List<IConnectionParams> _connectionParams = new List<IConnectionParams>();

        /// <summary>
        /// Each connector's list only grows, because OnNewSecurities appends every batch.
        /// </summary>
        private readonly Dictionary<IDataFeedConnector, List<Security>> _securitiesByConnector = new Dictionary<IDataFeedConnector, List<Security>>();

        /// <summary>
        /// Spread securities deduplicated by Instrument name. Their price events drive
        /// CheckSpreadOrders.
        /// </summary>
        private readonly List<SpreadSecurity> _spreadSecurities = new List<SpreadSecurity>();

        /// <summary>
        /// Synthetic spread positions, one per portfolio and spread security, kept up to date by
        /// OnPositions.
        /// </summary>
        private readonly List<Position> _spreadPositions = new List<Position>();

        /// <summary>
        /// Limit and Stop spread orders held locally until CheckSpreadOrders sees the spread price
        /// reach them.
        /// </summary>
        private readonly List<Order> _spreadOrders = new List<Order>();

        /// <summary>
        /// Orders whose OCO group is enforced by the hub rather than the server.
        /// </summary>
        private readonly List<Order> _ocoOrders = new List<Order>();

        /// <summary>
        /// Stop orders held locally for connectors without stop support. CheckEmulatedStops turns
        /// them into market orders.
        /// </summary>
        private readonly List<Order> _emulatedStopOrders = new List<Order>();

        /// <summary>
        /// Connect uses Monitor.TryEnter on this object, so a second connect made while one is
        /// running throws instead of waiting.
        /// </summary>
        private readonly object _connectionLocker = new object();

        private HubConnectionState _connectionState = HubConnectionState.Disconnected;

        /// <summary>
        /// Starts true and is recomputed by UpdateRussianFeedState.
        /// </summary>
        private bool _noRussianDataFeed = true;

        /// <summary>
        /// Orders sent through RegisterOrder that have not yet been cancelled, filled or rejected.
        /// Only these get cancel, fill and placed sounds.
        /// </summary>
        private readonly List<Order> _sentOrders = new List<Order>();

        /// <summary>
        /// Orders sent to connectors of the type checked in UpdateRithmicState. OnNewMyTrades
        /// reports their fills to AppState.AccessState.
        /// </summary>
        private readonly List<Order> _rithmicOrders = new List<Order>();

        /// <summary>
        /// Orders whose placed sound has played, so the sound plays at most once per order even
        /// when status updates repeat.
        /// </summary>
        private readonly List<Order> _placedOrders = new List<Order>();

        #endregion

        #region IDataFeedConnector....

        #region Implementation

        /// <summary>
        /// Public events raised by the hub after it has merged what the attached connectors report.
        /// </summary>
        public event Action<IEnumerable<Portfolio>> NewPortfolios;
        public event Action<IEnumerable<Security>> NewSecurities;
        public event Action<IEnumerable<Portfolio>> PortfoliosChanged;
        public event Action<IEnumerable<Position>> PositionsChanged;
        public event Action<Order> OrderChanged;
        public event Action<IEnumerable<Order>> NewOrders;
        public event Action<IEnumerable<Position>> NewPositions;
        public event Action<IEnumerable<MyTrade>> NewMyTrades;
        public event Action OnLine;
        public event Action<IDataFeedConnector> Connecting;
        public event Action<IDataFeedConnector> Disconnecting;
        public event Action<IDataFeedConnector, string> OnRusLine;
        public event Action<HubConnectionState, string> ConnectionStateChanged;
        public event Action<string, Order> OrdersRegisterFailed;
        public event Action<string, Order> OrdersCancelFailed;
        public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult;
        public event Action<Security, Exception> RegisterSecurityResult;
        public event Action<MarketDepth> BestBidAskUpdates;
        public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;
        public event Action<IEnumerable<Trade>> NewTrades;

        /// <summary>
        /// The explicit interface events are stored in private delegates, apart from the public
        /// events above.
        /// </summary>
        event Action IDataFeedConnector.Disconnected
        {
            add { _disconnected += value; }
            remove { _disconnected -= value; }
        }

        event Action IDataFeedConnector.Connected
        {
            add { _connected += value; }
            remove { _connected -= value; }
        }

        event Action<Exception> IDataFeedConnector.Error
        {
            add { _error += value; }
            remove { _error -= value; }
        }

        /// <summary>
        /// The interface members return fresh lists built by the Get methods and list properties.
        /// </summary>
        IEnumerable<Security> IDataFeedConnector.Securities
        {
            get { return GetSecurities(); }
        }

        IEnumerable<Portfolio> IDataFeedConnector.Portfolios
        {
            get { return GetPortfolios(); }
        }

        IEnumerable<MyTrade> IDataFeedConnector.MyTrades
        {
            get { return GetMyTrades(); }
        }

        IEnumerable<Order> IDataFeedConnector.Orders
        {
            get { return Orders; }
        }

        IEnumerable<Position> IDataFeedConnector.Positions
        {
            get { return Positions; }
        }

        /// <summary>
        /// Does nothing, like the parameterless Connect and Disconnect below. Connections are
        /// worked per IConnectionParams.
        /// </summary>
        public void SearchSecurities(SecurityFilter filter)
        {
        }

        public void RegisterSecurity(Security security)
        {
        }

        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        /// <summary>
        /// These capability flags return true whatever connectors are attached. RegisterOrder
        /// checks the real connector's flags.
        /// </summary>
        public bool IsSupportedServerOCO
        {
            get { return true; }
        }

        public bool IsSupportedStopOrders
        {
            get { return true; }
        }

        public bool IsSupportedTradingFunctions
        {
            get { return true; }
        }

        public bool IsSupporedOrdersCountData
        {
            get { return true; }
        }

        /// <summary>
        /// Always true. ConnectionState gives the combined state of the connections.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        public bool IsSupportedRussianMarket
        {
            get { return true; }
        }

        public bool IsSupportedAmericanFutures
        {
            get { return true; }
        }

        /// <summary>
        /// A stored flag that the hub does not read elsewhere.
        /// </summary>
        public bool MarketDataStreamEnabled
        {
            get { return _marketDataStreamEnabled; }
            set { _marketDataStreamEnabled = value; }
        }

        public override string ToString()
        {
            return StringTable.Get(-1745227981);
        }

        #endregion

        #region Public 

        public bool IsRithmicConnected()
        {
            return _isRithmicConnected;
        }

        public void SetRithmicConnected(bool val)
        {
            _isRithmicConnected = val;
        }

        public bool IsRussianFeedMissing()
        {
            return _noRussianDataFeed;
        }

        public bool AllConnectorsIsConnected()
        {
            return _isAllConnected;
        }

        public void SetAllConnectorsIsConnected(bool val)
        {
            _isAllConnected = val;
        }

        /// <summary>
        /// True when at least one attached connector supports trading.
        /// </summary>
        public bool HasTradingConnector()
        {
            lock (_connectors)
                return _connectors.Any(connector => connector.IsSupportedTradingFunctions);
        }

        public void DisableInstrumentUpdates()
        {
            _instrumentUpdatesDisabled = true;
        }

        public HubConnectionState ConnectionState
        {
            get { return _connectionState; }
        }

        /// <summary>
        /// Copies under the lock so callers can enumerate the result without holding _portfolios.
        /// </summary>
        public List<Portfolio> GetPortfolios()
        {
            var result = new List<Portfolio>();

            lock (_portfolios)
            {
                foreach (var portfolio in _portfolios)
                    result.Add(portfolio.Value.Portfolio);
            }

            return result;
        }

        /// <summary>
        /// Builds a new list of every order across portfolios on each get, so calls such as
        /// Orders.Contains copy all orders first.
        /// </summary>
        public List<Order> Orders
        {
            get
            {
                var result = new List<Order>();

                lock (_portfolios)
                {
                    foreach (var portfolio in _portfolios)
                        result.AddRange(portfolio.Value.Orders);
                }

                return result;
            }
        }

        /// <summary>
        /// Portfolio positions come first, then the synthetic spread positions from
        /// _spreadPositions.
        /// </summary>
        public List<Position> Positions
        {
            get
            {
                var result = new List<Position>();

                lock (_portfolios)
                {
                    foreach (var portfolio in _portfolios)
                        result.AddRange(portfolio.Value.Positions);
                }

                lock (_spreadPositions)
                    result.AddRange(_spreadPositions);

                return result;
            }
        }

        /// <summary>
        /// Connector securities come first, then spread securities. A security reported twice by
        /// one connector appears twice, because OnNewSecurities appends without checks.
        /// </summary>
        public List<Security> GetSecurities()
        {
            var result = new List<Security>();

            lock (_securitiesByConnector)
            {
                foreach (var securitiesByConnector in _securitiesByConnector)
                    result.AddRange(securitiesByConnector.Value);
            }

            lock (_spreadSecurities)
                result.AddRange(_spreadSecurities);

            return result;
        }

        public List<MyTrade> GetMyTrades()
        {
            var result = new List<MyTrade>();

            lock (_portfolios)
            {
                foreach (var portfolio in _portfolios)
                    result.AddRange(portfolio.Value.MyTrades);
            }

            return result;
        }

        /// <summary>
        /// Works on a snapshot so the lock is not held while connectors are queried. A feed counts
        /// only if its connector supports the Russian market, it is flagged as a data feed source,
        /// and its ConnectionState equals the table entry that OnConnectorConnected assigns.
        /// </summary>
        public void UpdateRussianFeedState()
        {
            List<IConnectionParams> connections;

            lock (_connectionParams)
                connections = _connectionParams.GetRange(0, _connectionParams.Count);

            var hasRussianFeed = false;

            foreach (var connection in connections)
            {
                if (connection.GetConnector().IsSupportedRussianMarket && connection.ConnectionState == StringTable.Get(-1745227823) && connection.IsDataFeedSource)
                {
                    hasRussianFeed = true;
                    break;
                }
            }

            _noRussianDataFeed = !hasRussianFeed;
        }

        /// <summary>
        /// Throws when security or its Code is null. On a cache miss it scans AppState.Instruments
        /// for one whose SecuritiesByConnector values hold this exact security reference, and
        /// caches the match. A miss returns null and is not cached, so the next call scans again.
        /// </summary>
        public Instrument GetInstrument(Security security)
        {
            if (security == null)
                throw new Exception(StringTable.Get(-1745227895));

            if (security.Code == null)
                throw new Exception(StringTable.Get(-1745227883));

            if (InstrumentsBySecurity.ContainsKey(security))
                return InstrumentsBySecurity[security];

            foreach (var instrument in AppState.Instruments)
            {
                if (instrument.SecuritiesByConnector.Any(pair => pair.Value == security))
                {
                    InstrumentsBySecurity.Add(security, instrument);
                    return instrument;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the connector that owns the portfolio's account, then the instrument's security
        /// for that connector. Returns null if the account is unknown or the instrument has no
        /// security for that connector.
        /// </summary>
        public Security GetSecurity(Instrument instrument, Portfolio portfolio)
        {
            var connector = GetConnector(portfolio);

            if (connector == null)
                return null;

            var securities = instrument.SecuritiesByConnector;

            if (securities.ContainsKey(connector))
                return securities[connector];

            return null;
        }

        /// <summary>
        /// Matches by Instrument name, taking the first hit or null.
        /// </summary>
        public Security GetSpreadSecurity(SpreadInstrument spread)
        {
            return _spreadSecurities.FirstOrDefault(security => security.Instrument == spread.Name);
        }

        /// <summary>
        /// Returns true even when the spread already exists; it returns false only if an exception
        /// is thrown. Price handlers are attached only when the name is new, so CheckSpreadOrders
        /// runs once per spread price update and not once per call.
        /// </summary>
        public bool AddSpreadInstrument(SpreadInstrument spread)
        {
            try
            {
                var security = new SpreadSecurity
                {
                    Instrument = spread.Name,
                    Spread = spread,
                    TickSize = (decimal)spread.TickSize
                };

                if (!_spreadSecuritiesByInstrument.ContainsKey(spread))
                    _spreadSecuritiesByInstrument.Add(spread, security);

                lock (_spreadSecurities)
                {
                    if (_spreadSecurities.FirstOrDefault(existing => existing.Instrument == security.Instrument) == null)
                    {
                        security.Spread.OnSpreadTicks += ticks => CheckSpreadOrders(security.Spread);
                        security.Spread.BestBidAskUpdated += (bid, ask) => CheckSpreadOrders(security.Spread);
                        _spreadSecurities.Add(security);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Registers the params and connector, wires every connector event to the hub, and then
        /// replays the connector's current portfolios, trades, orders, positions and securities
        /// through the same handlers. Portfolios are replayed first, so later items find their
        /// PortfolioState with this connector already in place.
        /// </summary>
        public void AddConnection(IConnectionParams connectionParams)
        {
            var connector = connectionParams.GetConnector();

            lock (_connectionParams)
                _connectionParams.Add(connectionParams);

            lock (_connectors)
                _connectors.Add(connector);

            // The work for a new connection runs on the thread pool, inside OnConnectorConnected.
            connector.Connected += () => OnConnectorConnected(connectionParams);
            // Marks the params with the disconnected state text, recomputes the connected and hub
            // state, then raises Disconnecting with the connector. Exceptions are only logged.
            connector.Disconnected += () =>
            {
                try
                {
                    SoundsSettings.ConnectorDisconnected();
                    connectionParams.ConnectionState = StringTable.Get(-1745234084);
                    UpdateRithmicState();
                    UpdateConnectionState();
                    Disconnecting.SafeInvoke(connector);
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.Message);
                }
            };
            connectionParams.AddStateChangedHandler(OnConnectionParamsChanged);
            // A rejected order is dropped from _sentOrders so no later cancel or fill sound plays
            // for it.
            connector.OrdersRegisterFailed += (message, order) =>
            {
                lock (_sentOrders)
                {
                    if (_sentOrders.Contains(order))
                        _sentOrders.Remove(order);
                }

                SoundsSettings.OrderRejected();
                OrdersRegisterFailed.SafeInvoke(message, order);
            };
            connector.OrdersCancelFailed += OnOrdersCancelFailed;
            connector.NewMyTrades += myTrades => OnNewMyTrades(myTrades, connector);
            connector.NewOrders += orders => OnNewOrders(orders, connector);
            connector.OrderChanged += order => OnNewOrders(new List<Order> { order }, connector);
            connector.NewPortfolios += portfolios => OnNewPortfolios(portfolios, connector);
            connector.PortfoliosChanged += portfolios => OnPortfoliosChanged(portfolios, connector);
            connector.NewPositions += positions => OnPositions(positions, connector);
            connector.PositionsChanged += positions => OnPositions(positions, connector);
            connector.NewSecurities += securities => OnNewSecurities(securities, connector);
            // Hub subscribers get the raw trades before instruments do. Russian instruments get a
            // Tick whose price is in tick units: price 100.25 with TickSize 0.25 gives
            // Convert.ToInt32(401.0) = 401. Ticks older than the instrument's LastPos are dropped.
            connector.NewTrades += trades =>
            {
                try
                {
                    NewTrades.SafeInvoke(trades);

                    if (_instrumentUpdatesDisabled)
                        return;

                    foreach (var trade in trades)
                    {
                        if (!InstrumentsBySecurity.ContainsKey(trade.Security))
                            continue;

                        var instrument = InstrumentsBySecurity[trade.Security];

                        if (instrument.IsRussianInstrument)
                        {
                            var tick = new OBVENO.Types.Tick(trade.Time, Convert.ToInt32((double)trade.Price / instrument.TickSize), trade.Volume);
                            tick.Direction = trade.OrderDirection;

                            if (tick.Time >= instrument.LastPos)
                                instrument.AddTicks(new List<OBVENO.Types.Tick> { tick });

                            continue;
                        }

                        instrument.OnNewTrade(trade);
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.Message);
                }
            };
            // Best bid/ask is raised on the hub for every security but is not passed to Russian
            // instruments.
            connector.BestBidAskUpdates += depth =>
            {
                try
                {
                    BestBidAskUpdates.SafeInvoke(depth);

                    if (_instrumentUpdatesDisabled)
                        return;

                    if (InstrumentsBySecurity.ContainsKey(depth.Security))
                    {
                        var instrument = InstrumentsBySecurity[depth.Security];

                        if (instrument.IsRussianInstrument)
                            return;

                        instrument.OnBestBidAsk(depth);
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.Message);
                }
            };
            // Unlike best bid/ask, depth goes to every cached instrument, Russian ones included.
            connector.MarketDepthsUpdate += depths =>
            {
                try
                {
                    MarketDepthsUpdate.SafeInvoke(depths);

                    if (_instrumentUpdatesDisabled)
                        return;

                    foreach (var depth in depths)
                    {
                        if (!InstrumentsBySecurity.ContainsKey(depth.Security))
                            continue;

                        var instrument = InstrumentsBySecurity[depth.Security];
                        instrument.OnMarketDepth(depth);
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.Message);
                }
            };
            // Connector errors are logged at error level against the connector and then raised as
            // OnRusLine with a formatted message.
            connector.Error += exception =>
            {
                try
                {
                    LoggerHelper.LogError(connector, exception.ToString());
                    var message = string.Format(StringTable.Get(-1745228272), connector, exception);
                    OnRusLine.SafeInvoke(connector, message);
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.Message);
                }
            };

            // Replays state the connector already held before the handlers were attached.
            OnNewPortfolios(connector.Portfolios, connector);
            OnNewMyTrades(connector.MyTrades, connector);
            OnNewOrders(connector.Orders, connector);
            OnPositions(connector.Positions, connector);
            OnNewSecurities(connector.Securities, connector);
        }

        /// <summary>
        /// Drops the params and connector from the lists before disconnecting. Exceptions,
        /// including those from Disconnect, are only logged.
        /// </summary>
        public void RemoveConnection(IConnectionParams connectionParams)
        {
            try
            {
                lock (_connectionParams)
                    _connectionParams.Remove(connectionParams);

                lock (_connectors)
                    _connectors.Remove(connectionParams.GetConnector());

                connectionParams.GetConnector().Disconnect();
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// The lock is held for the whole of ConnectConnector, which can block for up to one
        /// minute. Other Connect calls in that time throw. Connectors that are already connected
        /// are left alone.
        /// </summary>
        public void Connect(IConnectionParams connectionParams)
        {
            if (!Monitor.TryEnter(_connectionLocker))
                throw new Exception(StringTable.Get(-1745227844));

            try
            {
                var connector = connectionParams.GetConnector();

                if (!connector.IsConnected)
                    ConnectConnector(connector);
            }
            finally
            {
                Monitor.Exit(_connectionLocker);
            }
        }

        /// <summary>
        /// Failures are logged at error level and not rethrown.
        /// </summary>
        public void Disconnect(IConnectionParams connectionParams)
        {
            try
            {
                connectionParams.GetConnector().Disconnect();
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, ex.Message);
            }
        }

        /// <summary>
        /// A snapshot lets Disconnect run without holding the _connectors lock.
        /// </summary>
        public void DisconnectAll()
        {
            try
            {
                List<IDataFeedConnector> connectors;

                lock (_connectors)
                    connectors = _connectors.GetRange(0, _connectors.Count);

                foreach (var connector in connectors)
                {
                    if (connector.IsConnected)
                        connector.Disconnect();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only Active orders are cancelled. Local spread orders and emulated stop orders are never
        /// sent, so they are just marked Done, reported through ProcessOrdersChanged and dropped.
        /// Other orders go to the owning connector. All exceptions are swallowed.
        /// </summary>
        public void CancelOrder(Order order)
        {
            try
            {
                if (order.State != OrderStates.Active)
                    return;

                var connector = GetConnector(order.Portfolio);

                lock (_spreadOrders)
                {
                    if (_spreadOrders.Contains(order))
                    {
                        order.State = OrderStates.Done;
                        ProcessOrdersChanged(new List<Order> { order });
                        _spreadOrders.Remove(order);
                        return;
                    }
                }

                lock (_emulatedStopOrders)
                {
                    if (_emulatedStopOrders.Contains(order))
                    {
                        order.State = OrderStates.Done;
                        ProcessOrdersChanged(new List<Order> { order });
                        _emulatedStopOrders.Remove(order);
                        return;
                    }
                }

                connector.CancelOrder(order);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The order enters _sentOrders first, so the catch block can undo that on failure. Spread
        /// orders always have OCO tracked locally. Other orders are tracked locally only if the
        /// connector lacks server OCO. The type checks compare exact types, so subclasses do not
        /// match.
        /// </summary>
        public void RegisterOrder(Order order)
        {
            try
            {
                lock (_sentOrders)
                    _sentOrders.Add(order);

                var connector = GetConnector(order.Portfolio);

                if (order.Security.GetType() == typeof(SpreadSecurity))
                {
                    if (!string.IsNullOrEmpty(order.OCOGroup))
                    {
                        lock (_ocoOrders)
                            _ocoOrders.Add(order);
                    }

                    RegisterSpreadOrder(order);
                    return;
                }

                if (!connector.IsSupportedServerOCO && !string.IsNullOrEmpty(order.OCOGroup))
                {
                    lock (_ocoOrders)
                        _ocoOrders.Add(order);
                }

                if (order.Type == OrderTypes.Stop || order.Type == OrderTypes.StopLimit)
                {
                    // Emulation turns Stop and StopLimit into a plain Stop with a local id, set
                    // Active and announced through OnNewOrders. CheckEmulatedStops later sends it
                    // as a market order.
                    if (!connector.IsSupportedStopOrders)
                    {
                        order.Type = OrderTypes.Stop;
                        order.Id = NextOrderId().ToString();
                        order.State = OrderStates.Active;

                        lock (_emulatedStopOrders)
                        {
                            _emulatedStopOrders.Add(order);
                            OnNewOrders(new List<Order> { order }, connector);
                        }

                        return;
                    }
                }

                if (connector.GetType() == typeof(RithmicConnector.RithmicConnector))
                {
                    lock (_rithmicOrders)
                        _rithmicOrders.Add(order);
                }

                connector.RegisterOrder(order);
            }
            catch (Exception ex)
            {
                // Exceptions from the connector or from routing become an OrdersRegisterFailed
                // event and are not rethrown.
                lock (_sentOrders)
                    _sentOrders.Remove(order);

                OrdersRegisterFailed.SafeInvoke(ex.Message, order);
            }
        }

        public void RegisterOrders(IEnumerable<Order> orders)
        {
            foreach (var order in orders)
                RegisterOrder(order);
        }

        /// <summary>
        /// The pair is recorded before routing, whatever the route. Local spread and emulated stop
        /// orders are edited in place: the old order takes the new Price and TriggerPrice and stays
        /// the tracked object. Spread orders report through ProcessOrdersChanged and stops through
        /// OnNewOrders. Everything else goes to connector.ModifyOrder.
        /// </summary>
        public void ModifyOrder(Order oldOrder, Order newOrder)
        {
            var connector = GetConnector(oldOrder.Portfolio);

            lock (_ocoOrders)
            {
                if (!string.IsNullOrEmpty(newOrder.OCOGroup))
                    _ocoOrders.Add(newOrder);
            }

            lock (_modifiedOrders)
                _modifiedOrders.Add(new OrderPair<Order, Order>(oldOrder, newOrder));

            lock (_spreadOrders)
            {
                if (_spreadOrders.Contains(oldOrder))
                {
                    oldOrder.Price = newOrder.Price;
                    oldOrder.TriggerPrice = newOrder.TriggerPrice;
                    ProcessOrdersChanged(new List<Order> { oldOrder });
                    return;
                }
            }

            lock (_emulatedStopOrders)
            {
                if (_emulatedStopOrders.Contains(oldOrder))
                {
                    oldOrder.Price = newOrder.Price;
                    oldOrder.TriggerPrice = newOrder.TriggerPrice;
                    OnNewOrders(new List<Order> { oldOrder }, connector);
                    return;
                }
            }

            connector.ModifyOrder(oldOrder, newOrder);
        }

        /// <summary>
        /// The clone's Id is cleared so it is not taken for the original. All exceptions are
        /// swallowed, so a failed move is silent.
        /// </summary>
        public void MoveOrder(Order order, decimal price)
        {
            try
            {
                var newOrder = order.Clone();
                newOrder.Id = string.Empty;
                newOrder = SetOrderPrice(newOrder, price);
                ModifyOrder(order, newOrder);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For stop types the gap between limit and trigger is kept: Price 105 and Trigger 100
        /// moved to 110 give Trigger 110 and Price 115. The order passed in is changed and
        /// returned.
        /// </summary>
        public Order SetOrderPrice(Order order, decimal price)
        {
            if (order.Type == OrderTypes.Stop || order.Type == OrderTypes.StopLimit)
            {
                var offset = order.Price - order.TriggerPrice;
                order.TriggerPrice = price;
                order.Price = order.TriggerPrice + offset;
            }
            else
            {
                order.Price = price;
            }

            return order;
        }

        /// <summary>
        /// Builds a market order on the opposite side for the absolute volume: volume 3 gives Sell
        /// 3, and -2 gives Buy 2. Price and TriggerPrice are 0 and expiry is today.
        /// </summary>
        public Order CreateClosePositionOrder(Position position)
        {
            var expiryDate = DateTime.Today;
            var volume = Math.Abs(position.Volume);

            return new Order
            {
                Direction = position.Volume > 0 ? OrderDirections.Sell : OrderDirections.Buy,
                Security = position.Security,
                Type = OrderTypes.Market,
                Price = 0,
                QuantityToFill = volume,
                Portfolio = position.Portfolio,
                TriggerPrice = 0,
                ExpiryDate = expiryDate
            };
        }

        /// <summary>
        /// A flat position sends nothing. Exceptions are swallowed.
        /// </summary>
        public void ClosePosition(Position position)
        {
            try
            {
                if (position.Volume == 0)
                    return;

                var order = CreateClosePositionOrder(position);
                RegisterOrder(order);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns a copy, or an empty list if copying fails.
        /// </summary>
        public List<IConnectionParams> GetConnectionParams()
        {
            try
            {
                lock (_connectionParams)
                    return _connectionParams.GetRange(0, _connectionParams.Count);
            }
            catch
            {
                return new List<IConnectionParams>();
            }
        }

        /// <summary>
        /// The first settings key holds ConnectionWindowParameters as JSON, possibly encrypted. If
        /// plain deserialization gives null, the text is decrypted with AppState.ProductId and
        /// tried again. Each saved connection is marked with the disconnected state text before
        /// being added.
        /// </summary>
        public void LoadConnectionParams()
        {
            try
            {
                var data = SettingsStorage.Load("ConnectorsParameters1", string.Empty);

                if (data != string.Empty)
                {
                    var parameters = JSONHelper.Deserialize<ConnectionWindowParameters>(data) ??
                                     JSONHelper.Deserialize<ConnectionWindowParameters>(DataProtector.Decrypt(data, AppState.ProductId));

                    if (parameters != null)
                    {
                        foreach (var clientParams in parameters.connections)
                        {
                            clientParams.ConnectionState = StringTable.Get(-1745234084);
                            AddConnection(clientParams);
                        }
                    }
                }
                else
                {
                    // With no saved connections, a single data-feed setting is read instead. Each
                    // supported feed value builds one params object of its own type, flagged as
                    // data feed source. Any other value adds nothing, and all exceptions are
                    // swallowed.
                    var dataFeedData = SettingsStorage.Load(StringTable.Get(-1745227918), string.Empty);

                    if (dataFeedData != string.Empty)
                    {
                        var dataFeedParams = JSONHelper.Deserialize<DataFeedConnectionParams>(dataFeedData);

                        if (dataFeedParams.DataFeed == DataFeedConnectionParams.DataFeedsSupportedByDataConnector.NinjaTrader)
                        {
                            var clientParams = new NinjaConnectionParams { IsDataFeedSource = true };
                            AddConnection(clientParams);
                        }

                        else if (dataFeedParams.DataFeed == DataFeedConnectionParams.DataFeedsSupportedByDataConnector.Rithmic)
                        {
                            var clientParams = new RithmicConnectionParams
                            {
                                Login = dataFeedParams.RithmicLogin,
                                Password = dataFeedParams.RithmicPassword,
                                Server = dataFeedParams.RithmicServer,
                                IsDataFeedSource = true
                            };
                            AddConnection(clientParams);
                        }

                        else if (dataFeedParams.DataFeed == DataFeedConnectionParams.DataFeedsSupportedByDataConnector.IqFeed)
                        {
                            var clientParams = new IQFeedConnectionParams
                            {
                                Login = dataFeedParams.IQFeedLogin,
                                Password = dataFeedParams.IQFeedPass,
                                IsDataFeedSource = true
                            };
                            AddConnection(clientParams);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Call after the connections are loaded. ConnectOnStartUp runs on the thread pool and
        /// snapshots _connectionParams. Only instruments in AppState.Instruments at this point get
        /// the CheckEmulatedStops tick handler.
        /// </summary>
        public void InitDataFeed()
        {
            IndicatorManager = new OBVENO.Indicators.IndicatorManager(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    AppState.AppFolders.AppFolderName, "Indicators"));

            StrategiesManager = new CustomStrategies.StrategyManager(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    AppState.AppFolders.AppFolderName, "Strategies"));

            Strategies.AddRange(StrategiesManager.StrategyTypes);

            ThreadPool.QueueUserWorkItem(ConnectOnStartUp);

            UpdateConnectionState();

            foreach (var instrument in AppState.Instruments)
            {
                try
                {
                    var tickInstrument = instrument;
                    instrument.OnNewTick += new Instrument.TicksHandler(ticks => CheckEmulatedStops(ticks, tickInstrument));
                }
                catch (Exception) { }
            }
        }
        #endregion

        #endregion

        #region Private....

        /// <summary>
        /// Builds one description entry per connection, in list order. The hub is Connected as soon
        /// as any connection's ConnectionState equals the connected table entry.
        /// ConnectionStateChanged fires on every call, even if nothing changed.
        /// </summary>
        private void UpdateConnectionState()
        {
            var description = string.Empty;
            var state = HubConnectionState.Disconnected;
            List<IConnectionParams> connections;

            lock (_connectionParams)
                connections = _connectionParams.GetRange(0, _connectionParams.Count);

            UpdateRussianFeedState();

            var isFirst = true;

            foreach (var connection in connections)
            {
                // The separator is empty for the first entry and Environment.NewLine for every
                // later one.
                var separator = Environment.NewLine;

                if (isFirst)
                {
                    isFirst = false;
                    separator = string.Empty;
                }

                description += string.Format(StringTable.Get(-1745227807), connection.Type, connection.ID, connection.ConnectionState, separator);

                if (connection.ConnectionState == StringTable.Get(-1745227823))
                    state = HubConnectionState.Connected;
            }

            _connectionState = state;
            ConnectionStateChanged.SafeInvoke(state, description);
        }

        /// <summary>
        /// Seeds from the current tick count on first use, then increments under lock(this). Ids
        /// rise strictly within a run: if the seed is T, the first id is T+1 and the next T+2.
        /// </summary>
        private long NextOrderId()
        {
            lock (this)
            {
                if (_lastOrderId == 0L)
                    _lastOrderId = DateTime.Now.Ticks;

                _lastOrderId++;
                return _lastOrderId;
            }
        }

        /// <summary>
        /// Attaches temporary handlers, calls Connect, and waits up to one minute for Connected,
        /// Disconnected or Error. An error message wins over the default disconnect text, and on
        /// timeout the timeout text is appended. Success is judged by connector.IsConnected, not by
        /// which event fired. The method returns true or throws; it never returns false.
        /// </summary>
        private bool ConnectConnector(IDataFeedConnector connector)
        {
            var resultEvent = new AutoResetEvent(false);
            var error = string.Empty;

            Action onConnected = () => resultEvent.Set();
            Action onDisconnected = () =>
            {
                if (error == string.Empty)
                    error = StringTable.Get(-1745228250);

                resultEvent.Set();
            };
            Action<Exception> onError = exception =>
            {
                error = exception.Message;
                resultEvent.Set();
            };

            connector.Connected += onConnected;
            connector.Error += onError;
            connector.Disconnected += onDisconnected;

            connector.Connect();

            if (!resultEvent.WaitOne(TimeSpan.FromMinutes(1d)))
                error += StringTable.Get(-1745227968);

            // The temporary handlers are removed whatever the outcome.
            connector.Connected -= onConnected;
            connector.Error -= onError;
            connector.Disconnected -= onDisconnected;

            if (connector.IsConnected)
                return true;

            // A failed connector is disconnected on the thread pool before the exception is
            // thrown, so the caller is not blocked by Disconnect.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    connector.Disconnect();
                }
                catch
                {
                }
            });

            throw new Exception(error);
        }

        /// <summary>
        /// Only emulated stops whose security belongs to this instrument are checked. Prices are
        /// ticks times TickSize: tick 401 with TickSize 0.25 is 100.25. That triggers a Buy stop at
        /// 100 (100.25 &gt;= 100) but not a Sell stop at 100. Each order triggers at most once per
        /// batch.
        /// </summary>
        private void CheckEmulatedStops(IEnumerable<OBVENO.Types.Tick> ticks, Instrument instrument)
        {
            var securities = instrument.SecuritiesByConnector.Values.ToList();
            List<Order> stopOrders;

            lock (_emulatedStopOrders)
                stopOrders = _emulatedStopOrders.Where(order => securities.Contains(order.Security)).ToList();

            if (stopOrders.Count == 0)
                return;

            var triggeredOrders = new List<Order>();

            foreach (var tick in ticks)
            {
                foreach (var order in stopOrders)
                {
                    if (triggeredOrders.Contains(order))
                        continue;

                    if (order.Direction == OrderDirections.Buy && (decimal)(tick.Print.price * instrument.TickSize) >= order.TriggerPrice)
                        triggeredOrders.Add(order);

                    if (order.Direction == OrderDirections.Sell && (decimal)(tick.Print.price * instrument.TickSize) <= order.TriggerPrice)
                        triggeredOrders.Add(order);
                }
            }

            // Triggered stops are removed from the list and reported Done under the lock. They are
            // sent on only after the lock is released.
            lock (_emulatedStopOrders)
            {
                foreach (var order in triggeredOrders)
                {
                    _emulatedStopOrders.Remove(order);
                    order.State = OrderStates.Done;
                    OnNewOrders(new List<Order> { order }, GetConnector(order.Portfolio));
                }
            }

            foreach (var order in triggeredOrders)
            {
                // Switching to Market before RegisterOrder keeps the order out of stop emulation.
                // Clearing the Id lets the connector give it a new one.
                order.Type = OrderTypes.Market;
                order.Id = string.Empty;
                RegisterOrder(order);
            }
        }

        /// <summary>
        /// Only orders without an Id get a local one. Market spread orders are filled at once
        /// through legs. Limit and Stop spread orders wait locally until CheckSpreadOrders turns
        /// them into market orders and calls this again.
        /// </summary>
        private void RegisterSpreadOrder(Order order)
        {
            if (string.IsNullOrEmpty(order.Id))
                order.Id = NextOrderId().ToString();

            if (order.Type == OrderTypes.Market)
            {
                order.Unfilled = order.QuantityToFill;
                order.State = OrderStates.Active;

                // Announces the spread order only if no portfolio already holds it, which happens
                // when it was queued as a local order first.
                if (!Orders.Contains(order))
                    NewOrders(new List<Order> { order });

                var legOrders = new List<Order>();
                var spreadSecurity = (SpreadSecurity)order.Security;
                var spread = spreadSecurity.Spread;
                var tradingParams = spread.GetTradingParams();
                var pendingOrder = new PendingOrder
                {
                    Order = order,
                    Spread = spread
                };

                // The pending entry is stored before any leg is sent, so leg fills that arrive
                // during registration can still be matched.
                lock (_pendingSpreadOrders)
                    _pendingSpreadOrders.Add(pendingOrder);

                // Each leg's quantity is the spread quantity times leg.Ratio. A Buy spread copies
                // each leg's direction and a Sell spread inverts it: Sell 2 with a Buy leg of
                // ratio 3 gives Sell 6.
                foreach (var leg in tradingParams.Legs)
                {
                    var security = GetSecurity(leg.Instrument, order.Portfolio);
                    var legOrder = order.Clone();
                    legOrder.Id = string.Empty;
                    legOrder.Security = security;
                    legOrder.QuantityToFill = legOrder.QuantityToFill * leg.Ratio;

                    if (order.Direction == OrderDirections.Buy)
                        legOrder.Direction = leg.Direction;
                    else if (leg.Direction == OrderDirections.Buy)
                        legOrder.Direction = OrderDirections.Sell;
                    else
                        legOrder.Direction = OrderDirections.Buy;

                    legOrders.Add(legOrder);
                    pendingOrder.AddLegOrder(legOrder);
                }

                var connector = GetConnector(order.Portfolio);

                // Every leg goes through the connector of the spread order's portfolio.
                foreach (var legOrder in legOrders)
                    connector.RegisterOrder(legOrder);
            }
            else
            {
                AddLocalSpreadOrder(order);
            }
        }

        /// <summary>
        /// StopLimit becomes Stop, because CheckSpreadOrders fires only on Limit and Stop. The
        /// order is listed and passed to OnNewOrders before it is set Active, and OrderChanged then
        /// reports the Active state.
        /// </summary>
        private void AddLocalSpreadOrder(Order order)
        {
            lock (_spreadOrders)
            {
                var connector = GetConnector(order.Portfolio);

                if (order.Type == OrderTypes.StopLimit)
                    order.Type = OrderTypes.Stop;

                _spreadOrders.Add(order);
                OnNewOrders(new List<Order> { order }, connector);
                order.Unfilled = order.QuantityToFill;
                order.State = OrderStates.Active;
                OrderChanged.SafeInvoke(order);
            }
        }

        /// <summary>
        /// Runs on every tick and best bid/ask update of the spread. A zero Ask or Bid skips the
        /// test. Example: Ask 40 with TickSize 0.5 is 20, which fills a Buy limit at 20.5. Setting
        /// Type to Market inside the loop stops the later conditions from matching the same order
        /// again.
        /// </summary>
        private void CheckSpreadOrders(SpreadInstrument spread)
        {
            var executedOrders = new List<Order>();

            lock (_spreadOrders)
            {
                foreach (var order in _spreadOrders.Where(o => o.State == OrderStates.Active && o.Security.Instrument == spread.Name))
                {
                    if (order.Type == OrderTypes.Limit && order.Direction == OrderDirections.Buy && spread.Ask != 0 && spread.Ask * spread.TickSize <= (double)order.Price)
                    {
                        executedOrders.Add(order);
                        order.Type = OrderTypes.Market;
                        RegisterSpreadOrder(order);
                    }

                    if (order.Type == OrderTypes.Stop && order.Direction == OrderDirections.Buy && spread.Bid != 0 && spread.Bid * spread.TickSize >= (double)order.TriggerPrice)
                    {
                        executedOrders.Add(order);
                        order.Type = OrderTypes.Market;
                        RegisterSpreadOrder(order);
                    }

                    if (order.Type == OrderTypes.Limit && order.Direction == OrderDirections.Sell && spread.Bid != 0 && spread.Bid * spread.TickSize >= (double)order.Price)
                    {
                        executedOrders.Add(order);
                        order.Type = OrderTypes.Market;
                        RegisterSpreadOrder(order);
                    }

                    if (order.Type == OrderTypes.Stop && order.Direction == OrderDirections.Sell && spread.Ask != 0 && spread.Ask * spread.TickSize <= (double)order.TriggerPrice)
                    {
                        executedOrders.Add(order);
                        order.Type = OrderTypes.Market;
                        RegisterSpreadOrder(order);
                    }
                }

                // Executed orders are removed after the loop, because removing during the
                // enumeration would break it.
                foreach (var executedOrder in executedOrders)
                    _spreadOrders.Remove(executedOrder);
            }
        }

        private void OnOrdersCancelFailed(string message, Order order)
        {
            OrdersCancelFailed.SafeInvoke(message, order);
        }

        /// <summary>
        /// SafeGet creates the connector's list on its first batch. The securities are raised on
        /// the hub even if the list already held them.
        /// </summary>
        private void OnNewSecurities(IEnumerable<Security> securities, IDataFeedConnector connector)
        {
            try
            {
                lock (_securitiesByConnector)
                    _securitiesByConnector.SafeGet(connector, key => new List<Security>()).AddRange(securities);

                NewSecurities.SafeInvoke(securities);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Trades are filed per portfolio with a commission, and the whole batch is also offered to
        /// every pending spread order. A spread order completes when TryFill returns a trade.
        /// NewMyTrades and ProcessOrdersChanged run after _portfolios is released.
        /// </summary>
        private void OnNewMyTrades(IEnumerable<MyTrade> myTrades, IDataFeedConnector connector)
        {
            try
            {
                // Fills of orders in _rithmicOrders go to AppState.AccessState first, outside the
                // _portfolios lock.
                foreach (var myTrade in myTrades)
                {
                    lock (_rithmicOrders)
                    {
                        if (_rithmicOrders.Contains(myTrade.Order))
                            AppState.AccessState.RegisterTrade(myTrade);
                    }
                }

                var newTrades = new List<MyTrade>();
                var filledOrders = new List<Order>();

                lock (_portfolios)
                {

                    foreach (var myTrade in myTrades)
                    {
                        var portfolioState = GetPortfolioState(myTrade.Portfolio, connector);

                        if (portfolioState != null)
                        {
                            var trackedTrade = myTrade;
                            // When the trade raises PropertyChanged for the name taken from the
                            // string table, its commission is looked up again and the stored trade
                            // is updated.
                            myTrade.PropertyChanged += (sender, args) =>
                            {
                                if (args.PropertyName == StringTable.Get(-1745228236))
                                {
                                    var currentCommission = GetCommission(trackedTrade.Security);
                                    portfolioState.UpdateMyTrade(trackedTrade, currentCommission);
                                }
                            };

                            var commission = GetCommission(myTrade.Security);

                            // Only trades that PortfolioState reports as Added are raised again,
                            // so repeated trades are not passed on twice.
                            if (portfolioState.AddMyTrade(myTrade, commission) == PortfolioResult.Added)
                                newTrades.Add(myTrade);
                        }
                    }

                    lock (_pendingSpreadOrders)
                    {
                        var completedOrders = new List<PendingOrder>();

                        foreach (var pendingOrder in _pendingSpreadOrders)
                        {
                            // Every pending spread order sees the whole batch. A completed one is
                            // set Done with zero unfilled and trigger, priced at the synthetic
                            // trade's price.
                            var spreadTrade = pendingOrder.TryFill(myTrades.ToList());

                            if (spreadTrade != null)
                            {
                                newTrades.Add(spreadTrade);
                                completedOrders.Add(pendingOrder);

                                var order = pendingOrder.Order;
                                order.State = OrderStates.Done;
                                order.TriggerPrice = 0;
                                order.Price = spreadTrade.Price;
                                order.Unfilled = 0;
                                filledOrders.Add(order);

                                LoggerHelper.LogInfo(this, StringTable.Get(-1745227951), order.Id);
                            }
                        }

                        // Completed orders are removed after the loop, because removing during the
                        // enumeration would break it.
                        foreach (var completedOrder in completedOrders)
                            _pendingSpreadOrders.Remove(completedOrder);
                    }

                }

                if (newTrades.Count != 0)
                    NewMyTrades.SafeInvoke(newTrades);

                if (filledOrders.Count != 0)
                    ProcessOrdersChanged(filledOrders);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Looks up the commission by instrument class in CommissionSettings. Returns 0 if the
        /// security or its Code is null, the security is not yet cached by GetInstrument, or the
        /// class has no entry.
        /// </summary>
        private decimal GetCommission(Security security)
        {
            if (security == null || security.Code == null)
                return 0;

            if (InstrumentsBySecurity.ContainsKey(security))
            {
                var instrument = InstrumentsBySecurity[security];

                if (CommissionSettings.Commissions.ContainsKey(instrument.Class))
                    return CommissionSettings.Commissions[instrument.Class];
            }

            return 0;
        }

        /// <summary>
        /// Unlike trades, order events are raised while _portfolios is held. The whole batch,
        /// including orders that did not change, then goes to ProcessOrdersChanged on the thread
        /// pool, so sounds and OCO cancels run off the connector's thread. Orders without a
        /// portfolio are skipped.
        /// </summary>
        private void OnNewOrders(IEnumerable<Order> orders, IDataFeedConnector connector)
        {
            try
            {
                lock (_portfolios)
                {
                    var addedOrders = new List<Order>();
                    var changedOrders = new List<Order>();

                    foreach (var order in orders)
                    {
                        var portfolioState = GetPortfolioState(order.Portfolio, connector);

                        if (portfolioState != null)
                        {
                            var result = portfolioState.ProcessOrder(order);

                            if (result == PortfolioResult.Added)
                                addedOrders.Add(order);
                            else if (result == PortfolioResult.Changed)
                                changedOrders.Add(order);
                        }
                    }

                    if (addedOrders.Count != 0)
                        NewOrders.SafeInvoke(addedOrders);

                    if (changedOrders.Count != 0)
                    {
                        foreach (var changedOrder in changedOrders)
                            OrderChanged.SafeInvoke(changedOrder);
                    }
                }

                ThreadPool.QueueUserWorkItem(callbackState => ProcessOrdersChanged(orders));
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Runs in two passes over the same batch: sounds first, then OCO and modification
        /// bookkeeping. OrderChanged fires for every order at the end. A Placed market order skips
        /// the rest of the sound pass.
        /// </summary>
        private void ProcessOrdersChanged(IEnumerable<Order> orders)
        {
            foreach (var order in orders)
            {
                lock (_sentOrders)
                {
                    if (order.Status() == OrderStatus.Placed)
                    {
                        if (order.Type == OrderTypes.Market)
                            continue;

                        lock (_modifiedOrders)
                        {
                            var modification = _modifiedOrders.FirstOrDefault(pair => pair.GetFirst() == order || pair.GetSecond() == order);

                            if (modification != null)
                                SoundsSettings.OrderModifyed();
                        }
                    }

                    // Sounds apply only to orders the hub itself sent. Cancelled and filled orders
                    // leave _sentOrders. Limit and Market fills play the fill sound, and other
                    // types play the stop-fill sound.
                    if (_sentOrders.Contains(order))
                    {
                        if (order.Status() == OrderStatus.Canceled)
                        {
                            _sentOrders.Remove(order);
                            SoundsSettings.OrderCanceled();
                        }
                        else if (order.Status() == OrderStatus.Filled)
                        {
                            _sentOrders.Remove(order);

                            if (order.Type == OrderTypes.Limit || order.Type == OrderTypes.Market)
                                SoundsSettings.OrderFill();
                            else
                                SoundsSettings.StopOrderFill();
                        }
                        else if (order.Status() == OrderStatus.Placed)
                        {
                            lock (_placedOrders)
                            {
                                if (_placedOrders.Contains(order))
                                    continue;

                                _placedOrders.Add(order);
                            }

                            SoundsSettings.OrderPlaced();
                        }
                    }
                }
            }

            // Groups are collected first and cancelled after, so an order that fills does not
            // cancel its siblings while the batch is still being walked.
            var ocoGroupsToCancel = new List<string>();
            var ordersToCancel = new List<Order>();

            foreach (var order in orders)
            {
                if (order.State == OrderStates.Done && order.OCOGroup != string.Empty)
                {
                    lock (_modifiedOrders)
                    {
                        // When a Done order is one side of a modification pair and both sides are
                        // still Active, the pair's original order is cancelled.
                        var asOriginal = _modifiedOrders.FirstOrDefault(pair => pair.GetFirst() == order);

                        if (asOriginal != null && asOriginal.GetFirst().State == OrderStates.Active && asOriginal.GetSecond().State == OrderStates.Active)
                            ordersToCancel.Add(asOriginal.GetFirst());

                        var asModified = _modifiedOrders.FirstOrDefault(pair => pair.GetSecond() == order);

                        if (asModified != null && asModified.GetFirst().State == OrderStates.Active && asModified.GetSecond().State == OrderStates.Active)
                            ordersToCancel.Add(asModified.GetFirst());
                    }

                    lock (_ocoOrders)
                    {
                        var ocoOrder = _ocoOrders.FirstOrDefault(item => item == order);

                        // A Done OCO order that was the original side of a modification was
                        // replaced, not filled. The pair and the OCO entry are dropped, and the
                        // group is left standing.
                        if (ocoOrder != null)
                        {
                            lock (_modifiedOrders)
                            {
                                var modification = _modifiedOrders.FirstOrDefault(pair => pair.GetFirst() == order);

                                if (modification != null)
                                {
                                    _modifiedOrders.Remove(modification);
                                    _ocoOrders.Remove(ocoOrder);
                                    continue;
                                }
                            }
                        }

                        // Only a group member that had been active cancels its group, and each
                        // group is queued once.
                        if (ocoOrder != null && ocoOrder.WasActive && !ocoGroupsToCancel.Contains(order.OCOGroup))
                            ocoGroupsToCancel.Add(order.OCOGroup);
                    }
                }

                // When the new side of a modification goes Active, the pair ends and the original
                // is dropped from _ocoOrders, so its later Done state cannot cancel the group.
                if (order.State == OrderStates.Active && order.OCOGroup != string.Empty)
                {
                    lock (_ocoOrders)
                    {
                        lock (_modifiedOrders)
                        {
                            var modification = _modifiedOrders.FirstOrDefault(pair => pair.GetSecond() == order);

                            if (modification != null)
                            {
                                _modifiedOrders.Remove(modification);
                                var originalOrder = _ocoOrders.FirstOrDefault(item => item == modification.GetFirst());
                                _ocoOrders.Remove(originalOrder);
                            }
                        }
                    }
                }
            }

            // Every local OCO order in a cancelled group leaves _ocoOrders before any cancel is
            // sent. Cancels are sent outside the lock, and only to orders that are still Active.
            lock (_ocoOrders)
            {
                ordersToCancel.AddRange(_ocoOrders.Where(candidate => ocoGroupsToCancel.Any(group => candidate.OCOGroup == group)));

                foreach (var orderToCancel in ordersToCancel)
                    _ocoOrders.Remove(orderToCancel);
            }

            foreach (var orderToCancel in ordersToCancel)
            {
                if (orderToCancel.State == OrderStates.Active)
                    CancelOrder(orderToCancel);
            }

            foreach (var order in orders)
                OrderChanged.SafeInvoke(order);
        }

        /// <summary>
        /// Unlike OnNewPortfolios, an existing entry keeps its old Portfolio and connector.
        /// Exceptions are swallowed without logging.
        /// </summary>
        private void OnPortfoliosChanged(IEnumerable<Portfolio> portfolios, IDataFeedConnector connector)
        {
            try
            {
                foreach (var portfolio in portfolios)
                {
                    lock (_portfolios)
                    {
                        if (!_portfolios.ContainsKey(portfolio.AccountID))
                            _portfolios.Add(portfolio.AccountID, new PortfolioState(portfolio, connector));
                    }
                }

                PortfoliosChanged.SafeInvoke(portfolios);
            }
            catch
            {
            }
        }

        /// <summary>
        /// An account already known gets the new Portfolio object and this connector. Later orders
        /// on that account are then routed to whichever connector reported it last.
        /// </summary>
        private void OnNewPortfolios(IEnumerable<Portfolio> portfolios, IDataFeedConnector connector)
        {
            try
            {
                foreach (var portfolio in portfolios)
                {
                    lock (_portfolios)
                    {
                        if (!_portfolios.ContainsKey(portfolio.AccountID))
                        {
                            _portfolios.Add(portfolio.AccountID, new PortfolioState(portfolio, connector));
                        }
                        else
                        {
                            _portfolios[portfolio.AccountID].Portfolio = portfolio;
                            _portfolios[portfolio.AccountID].Connector = connector;
                        }
                    }
                }

                NewPortfolios.SafeInvoke(portfolios);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// After filing the positions, spread positions are rebuilt for every portfolio and spread
        /// security pair on every call, whichever positions came in. For example, 2 portfolios and
        /// 3 spreads give 6 results. Existing entries are matched by instrument name and portfolio
        /// reference, and are updated in place when volume, PnL or average price differ.
        /// </summary>
        private void OnPositions(IEnumerable<Position> positions, IDataFeedConnector connector)
        {
            try
            {
                lock (_portfolios)
                {
                    var addedPositions = new List<Position>();
                    var changedPositions = new List<Position>();

                    foreach (var position in positions)
                    {
                        var portfolioState = GetPortfolioState(position.Portfolio, connector);

                        if (portfolioState == null)
                            continue;

                        var result = portfolioState.ProcessPosition(position);

                        if (result == PortfolioResult.Added)
                            addedPositions.Add(position);
                        else if (result == PortfolioResult.Changed)
                            changedPositions.Add(position);
                    }

                    var spreadPositions = new List<Position>();

                    foreach (var portfolio in _portfolios)
                    {
                        lock (_spreadSecurities)
                        {
                            foreach (var spreadSecurity in _spreadSecurities)
                            {
                                var spreadPosition = spreadSecurity.GetPosition(portfolio.Value.Positions);
                                spreadPosition.Portfolio = portfolio.Value.Portfolio;
                                spreadPositions.Add(spreadPosition);
                            }
                        }
                    }

                    foreach (var spreadPosition in spreadPositions)
                    {
                        lock (_spreadPositions)
                        {
                            var existing = _spreadPositions.FirstOrDefault(item => item.Security.Instrument == spreadPosition.Security.Instrument && item.Portfolio == spreadPosition.Portfolio);

                            if (existing == null)
                            {
                                _spreadPositions.Add(spreadPosition);
                                addedPositions.Add(spreadPosition);
                            }
                            else if (spreadPosition.Volume != existing.Volume || spreadPosition.UnrealizedPnL != existing.UnrealizedPnL || spreadPosition.AveragePrice != existing.AveragePrice)
                            {
                                existing.Volume = spreadPosition.Volume;
                                existing.AveragePrice = spreadPosition.AveragePrice;
                                existing.UnrealizedPnL = spreadPosition.UnrealizedPnL;
                                changedPositions.Add(existing);
                            }
                        }
                    }

                    if (addedPositions.Count != 0)
                        NewPositions.SafeInvoke(addedPositions);

                    if (changedPositions.Count != 0)
                        PositionsChanged.SafeInvoke(changedPositions);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Everything runs on the thread pool. Instruments are told about the connector even if the
        /// state update threw. Connecting is raised here, after the connection has been made.
        /// </summary>
        private void OnConnectorConnected(IConnectionParams connectionParams)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                SoundsSettings.ConnectorConnected();

                var connector = connectionParams.GetConnector();
                LoggerHelper.LogInfo(this, StringTable.Get(-1745227835), connector);

                try
                {
                    connectionParams.ConnectionState = StringTable.Get(-1745227823);
                    UpdateRithmicState();
                    UpdateConnectionState();
                    Connecting.SafeInvoke(connector);
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.Message);
                }

                foreach (var instrument in AppState.Instruments)
                    instrument.OnConnectorConnected(connector);
            });
        }

        /// <summary>
        /// Creates the account's entry on first sight and ties it to the connector that reported
        /// it. Returns null for a null portfolio or on any exception.
        /// </summary>
        private PortfolioState GetPortfolioState(Portfolio portfolio, IDataFeedConnector connector)
        {
            try
            {
                if (portfolio == null)
                    return null;

                lock (_portfolios)
                {
                    if (!_portfolios.ContainsKey(portfolio.AccountID))
                        _portfolios.Add(portfolio.AccountID, new PortfolioState(portfolio, connector));

                    return _portfolios[portfolio.AccountID];
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null or unknown portfolio. Callers such as RegisterOrder then fail
        /// inside their own exception handling.
        /// </summary>
        private IDataFeedConnector GetConnector(Portfolio portfolio)
        {
            if (portfolio == null)
                return null;

            lock (_portfolios)
            {
                if (_portfolios.ContainsKey(portfolio.AccountID))
                    return _portfolios[portfolio.AccountID].Connector;

                return null;
            }
        }

        /// <summary>
        /// True when any attached connector of that exact type reports IsConnected.
        /// </summary>
        private void UpdateRithmicState()
        {
            lock (_connectors)
            {
                var connector = _connectors.FirstOrDefault(item => item.GetType() == typeof(RithmicConnector.RithmicConnector) && item.IsConnected);
                SetRithmicConnected(connector != null);
            }
        }

        /// <summary>
        /// The bool argument is ignored. Every params state change recomputes the Russian feed
        /// flag.
        /// </summary>
        private void OnConnectionParamsChanged(bool value)
        {
            UpdateRussianFeedState();
        }

        /// <summary>
        /// Connections marked ConnectOnStartUp are connected one after another, and each can block
        /// for up to a minute. A failure is swallowed so the rest still get their turn.
        /// </summary>
        private void ConnectOnStartUp(object state)
        {
            List<IConnectionParams> connections;

            lock (_connectionParams)
                connections = _connectionParams.GetRange(0, _connectionParams.Count);

            foreach (var connection in connections)
            {
                try
                {
                    if (connection.ConnectOnStartUp)
                        Connect(connection);
                }
                catch
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// Connected means at least one connection reports the connected state text.
        /// </summary>
        public enum HubConnectionState
        {
            Connected = 0,
            Disconnected = 1,
        }
    }
}
