/*
 * Installs a bundle of native runtime files, opens a CGate session and turns the replicated
 * futures and stock tables into securities, orders, own trades, positions, portfolios, quotes and
 * market depth events for an IDataFeedConnector consumer. The static Init writes the libraries and
 * the handler executable into a bitness-specific folder and puts that folder on the DLL search
 * path, which the CGate calls made by Connect depend on. Connect builds the table list, opens one
 * PlazaStreamClient per stream group and an optional PlazaClient for order entry. Every client
 * callback only enqueues a Message into _sendingQueue, and a single background thread dispatches
 * those messages by SchemeType, so all entity dictionaries are mutated on that one thread.
 * Messages that refer to a security, order or position not yet seen are parked in per-key lists
 * and replayed once the missing entity is created.
 */
using OBVENO.DataFeedsCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.PlazaConnector.Schemas;
using OBVENO.PlazaConnector.Schemas.FORTS;
using OBVENO.PlazaConnector.Schemas.MICEX;
using MoreLinq;
using State = global::ru.micexrts.cgate.State;
using Position = OBVENO.DataFeedsCore.Position;

namespace OBVENO.PlazaConnector
{
    /// <summary>
    /// Acts both as a market data source and as an order router; order calls go through the
    /// transaction client, and their results come back later as replicated order and trade rows
    /// that are matched by ExtId.
    /// </summary>
    public class PlazaConnector : BaseLoggerSource, IDataFeedConnector
    {
        /// <summary>
        /// Init compares this value with the install marker stored on disk and writes this value
        /// back after installing, so raising it forces every existing install to be rewritten once
        /// on the next Init.
        /// </summary>
        private static readonly DateTime _needReinstallBy = new DateTime(2015, 9, 24);

        /// <summary>
        /// Win32 call that adds a folder to the process DLL search order used when native libraries
        /// are loaded; it returns false and sets the last error on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Must run before Connect. It prepares the native folder, hooks assembly resolution and,
        /// unless the marker says the install is current, kills a running handler process and
        /// rewrites every bundled file.
        /// </summary>
        public static void Init(string path)
        {
            // An empty string is rejected the same way as null.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof (path));
                        
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // EnsureDirectory yields the folder path in Item1 and a flag in Item2. The flag must
            // be true, together with a current marker, for the file rewrite below to be skipped.
            var dllResult = Environment.Is64BitProcess ?
                PlazaExtensions.EnsureDirectory(Path.Combine(path, @"Plaza2ModuleFactory64")) :
                PlazaExtensions.EnsureDirectory(Path.Combine(path, @"Plaza2ModuleFactory32"));
            var dllPath = dllResult.Item1;

            Logger.LogInfo(@"[PlazaConnector.Init] Path: {0}", dllPath);
            // A failure is only logged and Init carries on; the PATH entry added next is a second
            // route by which the libraries can still be found.
            if (!SetDllDirectory(dllPath))
                Logger.LogError(@"[PlazaConnector.Init] SetDllDirectory Error", dllPath);
            // Appends the folder to this process's PATH, so child processes started later inherit
            // it.
            EnableLoadingFromLocalDll(dllPath);
            // Resolves only requests whose name contains "MessageHandlersWrapper64" and loads the
            // wrapper that matches the process bitness from the native folder. Returning null for
            // any other name, or after a failed load that is logged, lets normal resolution
            // failure take its course. Each call to Init adds another handler.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => {
                if(!args.Name.Contains(@"MessageHandlersWrapper64"))
                    return null;

                var fileName = Path.Combine(dllPath,
                    Environment.Is64BitProcess ? @"MessageHandlersWrapper64.dll" : @"MessageHandlersWrapper32.dll");
                Logger.LogInfo(@"[AppDomain.CurrentDomain.AssemblyResolve] Loading {0}", fileName);
                try {
                    return Assembly.LoadFile(fileName);
                } catch(Exception ex) {
                    Logger.LogError("Error loading MessageHandlersWrapper: ", ex);
                }
                return null;
            };

            // The marker holds a JSON-serialized DateTime. When the file is missing the value
            // stays DateTime.MinValue, which is always earlier than _needReinstallBy, so a fresh
            // folder always gets a full install.
            var lastInstallTimeMarkerFile = Path.Combine(path, @".dll_install_time");
            DateTime lastInstallTimeMarker = DateTime.MinValue;
            if (File.Exists(lastInstallTimeMarkerFile))
                lastInstallTimeMarker = JSONHelper.Deserialize<DateTime>(File.ReadAllText(lastInstallTimeMarkerFile));

            // Both conditions are needed to skip the rewrite: a marker at or after
            // _needReinstallBy and a true flag from EnsureDirectory. For example, a marker equal
            // to _needReinstallBy with the flag true returns here, while the same marker with the
            // flag false reinstalls.
            if (_needReinstallBy <= lastInstallTimeMarker && dllResult.Item2)
                return;

            // A running phmain.exe from this folder is killed first because Windows does not let
            // an executable that is in use be overwritten.
            var oldProcess = FindHandlerProcess(path);
            oldProcess?.Kill();

            // Only the top level of the root path is cleaned; the ini files written into the
            // bitness folder below are overwritten rather than deleted.
            Directory.GetFiles(path, @"*.xml").ForEach(File.Delete);
            Directory.GetFiles(path, @"*.ini").ForEach(File.Delete);

            // Both branches write the same file names from different embedded resources. The ini
            // file name differs, FORTS.ini for 64-bit and Options.ini for 32-bit, and this matches
            // the names that FillFileName returns.
            if (Environment.Is64BitProcess)
            {
                WriteFile(dllPath, @"libeay32.dll", Resources2.GetResourceBytes05());
                WriteFile(dllPath, @"libsndfile-1.dll", Resources2.GetResourceBytes07());
                WriteFile(dllPath, @"libstdc++-6.dll", Resources2.GetResourceBytes04());
                WriteFile(dllPath, @"MessageHandlersWrapper64.dll", Resources2.GetResourceBytes03());
                WriteFile(dllPath, @"phmain.exe", Resources2.GetResourceBytes10());
                WriteFile(dllPath, @"ssleay32.dll", Resources2.GetResourceBytes12());
                WriteFile(dllPath, @"zlib1.dll", Resources2.GetResourceBytes16());
                WriteFile(dllPath, @"ICSharpCode.SharpZipLib.dll", Resources2.GetResourceBytes18());
                WriteFile(dllPath, @"ICSharpCode.SharpZipLib.xml", Resources2.GetResourceBytes20());
                WriteFile(dllPath, @"ICSharpCode.SharpZipLib.Target.Usage.txt", Resources2.GetResourceBytes22());
                WriteFile(dllPath, @"FORTS.ini", Resources2.GetResourceBytes14());
            }
            else
            {
                WriteFile(dllPath, @"libeay32.dll", Resources2.GetResourceBytes06());
                WriteFile(dllPath, @"libsndfile-1.dll", Resources2.GetResourceBytes08());
                WriteFile(dllPath, @"libstdc++-6.dll", Resources2.GetResourceBytes01());
                WriteFile(dllPath, @"MessageHandlersWrapper32.dll", Resources2.GetResourceBytes02());
                WriteFile(dllPath, @"phmain.exe", Resources2.GetResourceBytes09());
                WriteFile(dllPath, @"ssleay32.dll", Resources2.GetResourceBytes11());
                WriteFile(dllPath, @"zlib1.dll", Resources2.GetResourceBytes15());
                WriteFile(dllPath, @"ICSharpCode.SharpZipLib.dll", Resources2.GetResourceBytes17());
                WriteFile(dllPath, @"ICSharpCode.SharpZipLib.xml", Resources2.GetResourceBytes19());
                WriteFile(dllPath, @"ICSharpCode.SharpZipLib.Target.Usage.txt", Resources2.GetResourceBytes21());
                WriteFile(dllPath, @"Options.ini", Resources2.GetResourceBytes13());
            }

            // The marker is written last, so if any earlier write throws, the old marker stays on
            // disk and the next Init retries the whole install.
            File.WriteAllText(lastInstallTimeMarkerFile, JSONHelper.Serialize<DateTime>(_needReinstallBy));
        }

        /// <summary>
        /// Changes only this process's environment. When PATH is null the result starts with a lone
        /// ';' before the folder.
        /// </summary>
        static void EnableLoadingFromLocalDll(string dllDirectoryPath)
        {
            var pathVar = Environment.GetEnvironmentVariable(@"PATH") ?? string.Empty;
            pathVar = pathVar + (@";" + dllDirectoryPath);
            Environment.SetEnvironmentVariable(@"PATH", pathVar);
        }

        /// <summary>
        /// File.WriteAllBytes replaces any existing file with the given bytes.
        /// </summary>
        static void WriteFile(string path, string filename, byte[] contents)
        {
            File.WriteAllBytes(Path.Combine(path, filename), contents);
        }

        /// <summary>
        /// Returns the ini path inside the bitness folder. Callers use only its directory, to
        /// locate phmain.exe next to it.
        /// </summary>
        static string FillFileName(string path)
        {
            if (!Environment.Is64BitProcess)
                return Path.Combine(path, @"Plaza2ModuleFactory32", @"Options.ini");
            return Path.Combine(path, @"Plaza2ModuleFactory64", @"FORTS.ini");
        }

        /// <summary>
        /// Finds a phmain process whose executable path equals this install's phmain.exe, compared
        /// without regard to case. Reading MainModule can throw for processes of another bitness or
        /// ones this process cannot open, and such processes are treated as non-matching. Returns
        /// null when none match.
        /// </summary>
        static Process FindHandlerProcess(string path)
        {
            var fileName = FillFileName(path);
            var exeName = Path.Combine(Path.GetDirectoryName(fileName), @"phmain.exe");
            var res = Process.GetProcessesByName(Environment.Is64BitProcess ? "phmain" : "phmain").FirstOrDefault(p => {
                try {
                    return string.Equals(p.MainModule.FileName, exeName, StringComparison.OrdinalIgnoreCase);
                } catch {
                    return false;
                }
            });
            return res;
        }

        public string AppName
        {
            get { return _appName; }
            set { _appName = value; }
        }

        /// <summary>
        /// Connection string given to the stream and transaction clients; when UseRouter is set,
        /// Connect uses RouterAddress instead.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// Passed unchanged to every stream client's Initialize and to the transaction client's
        /// Open.
        /// </summary>
        public bool UseLocalProtocol
        {
            get { return _useLocalProtocol; }
            set { _useLocalProtocol = value; }
        }

        /// <summary>
        /// The router's service address (was soap://www2.plaza.ru/service/FORTS;).
        /// </summary>
        public string RouterAddress { get; set; }

        /// <summary>
        /// Used only by StartMessageHandlers, which requires both Login and LocalPassword to be
        /// non-blank before it writes them into the handler's ini file.
        /// </summary>
        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        /// <summary>
        /// Sent as the connection password for direct connections; Connect sends an empty password
        /// when UseRouter is set.
        /// </summary>
        public string LocalPassword
        {
            get { return _localPassword; }
            set { _localPassword = value; }
        }

        /// <summary>
        /// Inserted into the CGate.Open settings as key=[Key]. Connect overwrites it when UseRouter
        /// is set, so a value assigned here only applies to direct connections.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// When true, anonymous trade rows whose NoSystem field is non-zero are dropped by
        /// OnNewFutTradesMessage.
        /// </summary>
        public bool OnlySystemTrades
        {
            get { return _onlySystemTrades; }
            set { _onlySystemTrades = value; }
        }

        /// <summary>
        /// Chooses which table set FillInspectors builds: the order log tables, or the deals table
        /// plus one aggregated book. It also chooses which scheme RegisterSecurity requests for
        /// futures.
        /// </summary>
        public bool UseOrderLog
        {
            get { return _useOrderLog; }
            set { _useOrderLog = value; }
        }

        /// <summary>
        /// Exposes the live list that FillInspectors clears and refills on every Connect, so
        /// entries added by callers before Connect are discarded.
        /// </summary>
        public List<Scheme> Tables => _tables;

        void SetTables(List<Scheme> value)
        {
            _tables = value;
        }

        /// <summary>
        /// Only FutAggr5, FutAggr20 and FutAggr50 are accepted by FillInspectors; any other value
        /// makes Connect throw while it builds the tables.
        /// </summary>
        public SchemeType FutAggrType
        {
            get { return _futAggrType; }
            set { _futAggrType = value; }
        }

        /// <summary>
        /// Per-scheme flags copied onto each table's SaveRevisions during FillInspectors. Callers
        /// fill the dictionary itself because the property has no setter.
        /// </summary>
        public IDictionary<SchemeType, bool> SaveRevisions
        {
            get { return _saveRevisions; }
        }

        void SetSaveRevisions(IDictionary<SchemeType, bool> value)
        {
            _saveRevisions = value;
        }

        /// <summary>
        /// Only read when UseOrderLog is true; it adds the order book and order info tables, whose
        /// messages the dispatcher accepts but ignores.
        /// </summary>
        public bool UseOrderLogSnapshot
        {
            get { return _useOrderLogSnapshot; }
            set { _useOrderLogSnapshot = value; }
        }

        /// <summary>
        /// Sets the shared, static mode of the deals stream during FillInspectors, so the value
        /// affects every connector in the process.
        /// </summary>
        public bool UseTradesSnapshot
        {
            get { return _useTradesSnapshot; }
            set { _useTradesSnapshot = value; }
        }

        public bool UseMicex
        {
            get { return _useMicex; }
            set { _useMicex = value; }
        }

        /// <summary>
        /// Minimum gap between two Error events raised by OnNotificationSystemError; errors inside
        /// the gap are dropped.
        /// </summary>
        public TimeSpan ErrorTimeout
        {
            get { return _errorTimeout; }
            set { _errorTimeout = value; }
        }

        /// <summary>
        /// Switches Connect to the local handler process: phmain is started, Key and the address
        /// are replaced, and the password is cleared. Disconnect then kills the handler.
        /// </summary>
        public bool UseRouter
        {
            get { return _useRouter; }
            set { _useRouter = value; }
        }

        /// <summary>
        /// May be relative; GetPathConfigName resolves it against the current directory and creates
        /// the folder.
        /// </summary>
        public string DataPath
        {
            get { return _dataPath; }
            set { _dataPath = value; }
        }

        /// <summary>
        /// Used only in router mode. The first entry becomes the first Host line of the handler
        /// config. The literal entry "localhost:4001" also makes Connect pick the limit_data key.
        /// </summary>
        public List<string> ServerAddresses
        {
            get { return _serverAddresses; }
            set { _serverAddresses = value; }
        }

        /// <summary>
        /// Rejects values outside 0 to 2 with ArgumentOutOfRangeException. The value is passed to
        /// SendOrderChange on every ModifyOrder.
        /// </summary>
        public int FortsMoveMode
        {
            get { return _fortsMoveMode; }
            set {
                if (value < 0 || value > 2)
                    throw new ArgumentOutOfRangeException("value", "Only 0-2 allowed");
                _fortsMoveMode = value;
            }
        }

        /// <summary>
        /// When false, no transaction client is created, the portfolio, position and margin tables
        /// are left out, and every order call fails validation.
        /// </summary>
        public bool UseTransactions
        {
            get { return _useTransactions; }
            set { _useTransactions = value; }
        }

        /// <summary>
        /// Sets defaults and wires the three depth builders' output to the public events once, for
        /// the object's lifetime. The wiring survives Disconnect and Connect because CreateCache
        /// only clears the builders' contents.
        /// </summary>
        public PlazaConnector() {
            AppName = "OBVENO";
            Address = "p2tcp://localhost:4001;";
            Key = "stream_md";
            OnlySystemTrades = true;
            UseOrderLog = false;
            FutAggrType = SchemeType.FutAggr5;
            UseOrderLogSnapshot = true;
            ErrorTimeout = TimeSpan.FromSeconds(10);
            UseTransactions = true;
            UseTradesSnapshot = true;
            DataPath = @"P2Cache";
            UseRouter = false;
            ServerAddresses = new List<string>() { @"localhost:4001" };
            RouterAddress = @"soap://127.0.0.1/service/FORTS;";
            SetSaveRevisions(new Dictionary<SchemeType, bool>());
            SetTables(new List<Scheme>());
            // Only the order-log builder produces trades; its trades are raised one at a time
            // through NewTrades.
            _futOrLogStream.SubscribeTrades(OnNewTrade);
            _futOrLogStream.SubscribeDepth(depths => MarketDepthsUpdate.SafeInvoke(depths));
            _futAggrStream.AddDepthHandler(OnMarketDepthsUpdate);
            _mcxAggrStream.SubscribeDepth(depths => MarketDepthsUpdate.SafeInvoke(depths));
        }

        private void OnNewTrade(Trade trade)
        {
            NewTrades?.SafeInvoke(new[] { trade });
        }

        private void OnMarketDepthsUpdate(IEnumerable<MarketDepth> depths)
        {
            MarketDepthsUpdate.SafeInvoke(depths);
        }

        /// <summary>
        /// Always returns an empty sequence.
        /// </summary>
        public IEnumerable<string> GetRoutes(Security security)
        {
            return new string[]{};
        }

        /// <summary>
        /// Ignores the security argument and returns every known portfolio.
        /// </summary>
        public IEnumerable<Portfolio> GetPortfolios(Security security)
        {
            return Portfolios;
        }

        /// <summary>
        /// Lists only the futures dictionary; securities kept in _securitiesExt are reachable only
        /// through SearchSecurities.
        /// </summary>
        public IEnumerable<Security> Securities => _securities.SyncGet(s => s.Value);

        public IEnumerable<Portfolio> Portfolios => _portfolios.SyncGet(p => p.Value);

        public IEnumerable<Order> Orders => _orders.SyncGet(o => o.Value);

        public IEnumerable<MyTrade> MyTrades => _myTrades.SyncGet(t => t.Value);

        /// <summary>
        /// Projects the Position object out of each PositionInfo, which also carries the
        /// bookkeeping that decides when a change is reported.
        /// </summary>
        public IEnumerable<Position> Positions => _positions.SyncGet(p => p.Value.Position);

        /// <summary>
        /// Both accessors throw NotSupportedException, as does Factory below.
        /// </summary>
        public bool ServerMode
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool IsSupportedServerOCO => false;

        public bool IsSupportedStopOrders => false;

        public bool IsSupportedTradingFunctions => true;

        public bool IsSupportedRussianMarket => true;

        public bool IsSupportedAmericanFutures => false;

        public bool MarketDataStreamEnabled {
            get { return _marketDataStreamEnabled; }
            set { _marketDataStreamEnabled = value; }
        }

        public IEntityFactory Factory
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool IsConnected => _isConnected;
        /// <summary>
        /// Raises Connected or Disconnected only on an actual change of value, so repeated state
        /// callbacks with the same outcome raise nothing.
        /// </summary>
        private void SetConnected(bool val)
        {
            if (_isConnected == val)
                return;

            _isConnected = val;
            if (_isConnected)
                Connected?.SafeInvoke();
            else
                Disconnected?.SafeInvoke();
        }

        public bool IsOnline => _isOnline;
        /// <summary>
        /// Raises no event; CheckIfOnline compares the value before and after this call to detect a
        /// change.
        /// </summary>
        private void SetOnline(bool value)
        {
            _isOnline = value;
        }

        public event Action<Message> NewMessage;

        public event Action<Exception> Error;

        public event Action Connected;

        public event Action Disconnected;

        public event Action<IEnumerable<MyTrade>> NewMyTrades;

        public event Action<IEnumerable<Order>> NewOrders;

        public event Action<IEnumerable<Position>> NewPositions;

        public event Action<IEnumerable<Portfolio>> NewPortfolios;

        public event Action<IEnumerable<Security>> NewSecurities;

        public event Action<Order> OrderChanged;

        public event Action<string,Order> OrdersRegisterFailed;

        public event Action<string, Order> OrdersCancelFailed;

        public event Action<IEnumerable<Portfolio>> PortfoliosChanged;

        public event Action<IEnumerable<Position>> PositionsChanged;

        public event Action<MarketDepth> BestBidAskUpdates;

        public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;

        public event Action<IEnumerable<Trade>> NewTrades;

        public event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult;

        public event Action<Security, Exception> RegisterSecurityResult;

        public event Action<News> NewNews;

        /// <summary>
        /// A non-null market data thread is the only marker of being connected, so a second Connect
        /// throws until Disconnect has cleared the thread.
        /// </summary>
        public void Connect()
        {
            this.LogInfo(@"Plaza connecting...");
            
            if (_marketDataThread != null)
                throw new InvalidOperationException(@"Already connected");

            var address = Address;
            var localPassword = LocalPassword;
            var pathName = GetPathConfigName();
            // In router mode the key depends on whether the literal entry "localhost:4001" is in
            // ServerAddresses: "limit_data" if it is, "stream_md" otherwise. The password is
            // blanked because the handler process holds the login and password in its own config.
            if (UseRouter) {
                StartMessageHandlers(pathName);
                Key = ServerAddresses.Contains(@"localhost:4001") ? @"limit_data" : @"stream_md";
                address = RouterAddress;
                localPassword = string.Empty;
            }

            // Caches are cleared before the new session opens, so no stale order, trade or parked
            // message from a previous connection meets the new stream.
            CreateCache();
            FillIpCache();
            // The settings string is pathName followed directly by "Options.ini", then the key in
            // brackets; with the default Key it ends in key=[stream_md].
            global::ru.micexrts.cgate.CGate.Open(string.Format(@"ini={0}Options.ini;key=[{1}]", pathName, Key));

            // Must run after CGate.Open and before the clients are created, because it rebuilds
            // Tables and exports the scheme files to pathName.
            FillInspectors(pathName);

            // One stream client is created per GroupId, so tables sharing a group share one
            // connection. Each client is named AppName, "_" and the group id, e.g. "OBVENO_1".
            Tables.GroupBy(p => p.Stream.GroupId)
                .Select(group => CreateConnection(group, pathName, address, localPassword))
                .ForEach(_systems.Add);

            // The consumer thread starts before any client is started, so queued messages are
            // consumed from the first callback on. Being a background thread, it does not keep the
            // process alive.
            _marketDataThread = new Thread(MarketDataStreamProc) { IsBackground = true, Name = "PlazaConnector_MD" };
            // The token source is created before Start because MarketDataStreamProc reads its
            // token as its first step.
            _cancellationTokenSource = new CancellationTokenSource();
            _marketDataThread.Start();

            this.LogInfo(@"Market data thread starting...");

            if (UseTransactions)
            {
                // Listeners are attached before Open, so state changes and errors raised while the
                // connection opens are already handled.
                _notificationSystem = new PlazaClient(this);
                _notificationSystem.AddStateListener(CheckConnectionStates);
                _notificationSystem.AddErrorListener(OnException);
                _notificationSystem.AddFatalErrorListener(OnNotificationSystemError);
                _notificationSystem.AddMessageListener(new Action<long, string>(OnMessageRejected));

                // The connection name is built by string concatenation, e.g. "OBVENO" + 9999
                // gives "OBVENO9999".
                _notificationSystem.Open(pathName, address, this.AppName + 9999, UseLocalProtocol, localPassword);
                _notificationSystem.Start();

                this.LogInfo(@"Connected to systems...");
            }

            // Stream clients start last, once the consumer thread and the transaction client
            // exist.
            _systems.ForEach(p => p.Start());

            this.LogInfo(@"Activated systems...");
        }

        /// <summary>
        /// Builds a stream client whose callbacks only enqueue messages. For groups holding an
        /// aggregate scheme it also queues scheme lifecycle messages: begin becomes SchemeMessage3,
        /// commit becomes SchemeMessage and clear becomes SchemeMessage2 with the revision. These
        /// are the types the dispatcher casts to in its AggrEnd, DataCompleted and RevisionInfo
        /// cases.
        /// </summary>
        private PlazaStreamClient CreateConnection(IGrouping<int, Scheme> group, string configPath, string address, string password)
        {
            var client = new PlazaStreamClient(this);
            // The state passed to the callback is ignored; CheckConnectionStates recomputes the
            // overall state from all clients.
            client.AddStateChanged(new Action<State>(CheckConnectionStates));
            client.AddIsReadyChanged(new Action(CheckIfOnline));
            client.AddError(new Action<Exception>(OnException));
            client.AddOpenFailed(new Action<Exception>(OnNotificationSystemError));
            client.AddMessageReceived(new Action<Message>(message => _sendingQueue.Add(message)));
            if (PlazaExtensions.HasAggregateScheme(group))
            {
                client.AddSchemeBegun(new Action<Scheme>(scheme => _sendingQueue.Add(new SchemeMessage3(scheme.Type))));
                client.AddSchemeCommitted(new Action<Scheme>(scheme => _sendingQueue.Add(new SchemeMessage(scheme.Type))));
                client.AddSchemeCleared(new Action<Scheme, long>((scheme, revision) => _sendingQueue.Add(new SchemeMessage2(scheme.Type, revision))));
            }
            // The client name is AppName, "_" and the group id, which keeps names unique because
            // the groups come from GroupBy.
            client.Initialize(configPath, address, this.AppName + "_" + group.Key, UseLocalProtocol, password, group.ToArray());
            return client;
        }

        /// <summary>
        /// Stops in reverse order: first the consumer thread, so no handler runs while the
        /// connections close, then the stream clients, the transaction client, CGate and finally
        /// the router handler process.
        /// </summary>
        public void Disconnect()
        {
            this.LogInfo(@"Disconnecting...");

            // Calling Disconnect when not connected only logs a warning.
            if (_marketDataThread == null) {
                this.LogWarn(@"(not yet) connected");
                return;
            }

            // Cancelling makes the pending Take throw OperationCanceledException, so Join returns
            // promptly even when the queue is empty.
            _cancellationTokenSource.Cancel();
            _marketDataThread.Join();
            _marketDataThread = null;

            _systems.ForEach(p => p.Stop());
            // Clearing the list lets the next Connect build a fresh set of clients.
            _systems.Clear();

            if (UseTransactions) {
                _notificationSystem.Stop();
                _notificationSystem = null;
            }
            
            global::ru.micexrts.cgate.CGate.Close();
            if (UseRouter)
                KillHandlers();

            this.LogInfo(@"...disconnected");
        }

        /// <summary>
        /// Resolves DataPath to a full path, creates the folder and rewrites two library ini files
        /// from embedded resources on every call. p2library.ini receives the full path as format
        /// argument {0}.
        /// </summary>
        private string GetPathConfigName()
        {
            var path = Path.GetFullPath(DataPath);
            this.LogInfo(@"Full path: {0}", path);

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            File.WriteAllText(Path.Combine(path, @"ft_dic.ini"), Resources2.GetResourceString4());
            File.WriteAllText(Path.Combine(path, @"p2library.ini"), string.Format(Resources2.GetResourceString1(), path));
            return path;
        }

        /// <summary>
        /// Rebuilds Tables from the current settings. With the defaults (transactions on, no order
        /// log, FutAggr5, no Mcx tables) it yields ten tables: five base tables, three account
        /// tables, FutDeals and FutAggr5Table.
        /// </summary>
        private void FillInspectors(string path)
        {
            this.LogDebug(@"FillInspectors...");

            // Schemas.Stream.Deals is static, so the mode set here is shared by every connector
            // instance.
            Schemas.Stream.Deals.Mode = UseTradesSnapshot ? StreamMode.SnapshotOnline : StreamMode.Online;

            Tables.Clear();
            Tables.AddRange(new Scheme[]
            {
                new FutSessionsTable(),
                new FutSessContentsTable(),
                new FutCommonTable(),
                new FutOrdersTable(),
                new FutTradesTable()
            });

            if (UseTransactions)
            {
                Tables.AddRange(new Scheme[]
                {
                    new FutPortfoliosTable(),
                    new FutPositionsTable(),
                    new FutMarginTable()
                });
            }

            if (!UseOrderLog)
            {
                this.LogDebug(@"with offline orders");
                Tables.Add(new FutDeals());
                switch(FutAggrType)
                {
                    case SchemeType.FutAggr5:
                        Tables.Add(new FutAggr5Table());
                        break;
                    case SchemeType.FutAggr20:
                        Tables.Add(new FutAggr20Table());
                        break;
                    case SchemeType.FutAggr50:
                        Tables.Add(new FutAggr50Table());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("", "Invalid FutAggrType " + FutAggrType);
                }
            }
            else
            {
                this.LogDebug(@"with orderlog");
                Tables.Add(new FutOrdLogTable());
                if(UseOrderLogSnapshot)
                {
                    this.LogDebug(@"including snapshots");
                    Tables.Add(new FutOrdBookTable());
                    Tables.Add(new FutOrdInfoTable());
                }
            }
            
            if (UseMicex)
            {
                this.LogDebug(@"with MICEX");
                Tables.AddRange(new Scheme[]
                {                    
                    new McxSecuritiesTable(),
                    new McxCommonTable(),
                    new McxTradesTable(),
                    new McxAggrTable(),

                    new McxCcSecuritiesTable(),
                    new McxCcCommonTable(),
                    new McxCcTradesTable(),
                    new McxCcAggrTable()
                });
            }

            // Scheme files are exported before SaveRevisions is applied below and before the
            // clients are initialized from this folder.
            PlazaExtensions.ExportSchemes(Tables, path);

            // Tables whose type is missing from SaveRevisions get whatever TryGetValue returns for
            // an absent key.
            foreach (var table in Tables)
                table.SaveRevisions = SaveRevisions.TryGetValue(table.Type);
        }

        /// <summary>
        /// Loads the prefixes that decide which securities are treated as active. Each non-empty
        /// line of the embedded text contributes its first ';'-separated field. Securities whose
        /// code starts with none of the prefixes are still created and announced, but never produce
        /// quotes, depth or trades.
        /// </summary>
        private void FillIpCache() {
            _permittedIDs.Clear();
            var res = Resources2.GetResourceString5();
            var lines = res.Split(new [] { '\n'}, StringSplitOptions.RemoveEmptyEntries);
            foreach(var line in lines) {
                _permittedIDs.Add(line.Split(new[] { ';' })[0]);
            }
        }

        /// <summary>
        /// Resets only per-session data: the depth builders, orders, own trades, parked messages
        /// and subscriptions. Securities, portfolios, positions and margins are kept, so after a
        /// reconnect known securities are not announced again, while every subscription has to be
        /// registered again.
        /// </summary>
        private void CreateCache() {
            this.LogDebug(@"clearing cache");

            _futAggrStream.RetireOldLevels(0L);
            _mcxAggrStream.PruneOlderThan(0L);
            _futOrLogStream.Clear2();

            _orders.Clear();
            _myTrades.Clear();
            _unresolvedmyTradesMessages.Clear();
            _unresolvedInstrumentsMessages.Clear();
            _subscribedSecurities.Clear();
        }

        /// <summary>
        /// Connected means every stream client is Active and, when transactions are enabled, the
        /// transaction client is Active too. The lock is held while SetConnected runs, so Connected
        /// and Disconnected are raised with _syncRoot held.
        /// </summary>
        private void CheckConnectionStates(State state)
        {
            var oldVal = IsConnected;
            lock(_syncRoot)
                SetConnected(_systems.All(p => p.State() == State.Active) &&
                             // and transaction system in case it's being used
                             (!UseTransactions || _notificationSystem.GetState() == State.Active));

            if (oldVal != IsConnected)
                this.LogInfo(@"Connected changed to {0}", IsConnected ? "TRUE" : "FALSE");
        }

        /// <summary>
        /// Throttles fatal errors to one per ErrorTimeout, measured from the last error raised.
        /// With the default 10 seconds, errors at 0 s, 4 s and 12 s raise events at 0 s and 12 s
        /// only. The first error always passes because _sentErrorAt starts at DateTime.MinValue.
        /// </summary>
        private void OnNotificationSystemError(Exception ex)
        {
            lock (_syncRoot) {
                var now = DateTime.Now;
                if (now - _sentErrorAt <= ErrorTimeout)
                    return;
                _sentErrorAt = now;
            }
            Error.SafeInvoke(ex);
            this.LogInfo("Reconnecting");
        }

        /// <summary>
        /// Online means every stream client reports ready. Only on the change from offline to
        /// online are the backlogged searches turned into queue messages, so they run on the market
        /// data thread after the data that was already received.
        /// </summary>
        private void CheckIfOnline()
        {
            var oldVal = IsOnline;
            lock (_syncRoot)
                SetOnline(_systems.All(p => p.IsReady()));

            if (oldVal != IsOnline) {
                this.LogInfo(@"Online changed to {0}", IsOnline ? "TRUE" : "FALSE");
            }
            // Returns when the connector was already online or is still offline, so the backlog is
            // flushed exactly on the offline to online transition.
            if(oldVal || !IsOnline)
                return;

            this.LogInfo(@"Sending backlog messages {0}", _securityFilterBacklog.Count);
            lock (_securityFilterBacklog) {
                foreach (var filter in _securityFilterBacklog) {
                    _sendingQueue.Add(new SecurityFilterMessage(filter));
                }
                _securityFilterBacklog.Clear();
            }
        }

        /// <summary>
        /// Starts the local handler process for router mode. Every validation failure is reported
        /// through Error and returns without throwing, so Connect carries on with the router
        /// address either way.
        /// </summary>
        private void StartMessageHandlers(string path)
        {
            // A process reference kept from an earlier call is reused, and no second handler is
            // started.
            if(_process != null) return;

            this.LogInfo(@"Starting external msg handlers");
            if (string.IsNullOrEmpty(path))
            {
                this.LogError(@"Unable to initialize Plaza2Ip");
                Error.SafeInvoke(new Exception(@"Unable to initialize Plaza2Ip"));
                return;
            }

            if(string.IsNullOrWhiteSpace(Login) || string.IsNullOrWhiteSpace(LocalPassword))
            {
                this.LogError(@"Login/password not set");
                Error.SafeInvoke(new Exception(@"Для соединения через интернет необходимо, чтобы в "
                    + "настройках PlazaConnector были прописаны поля "
                    + "Login/LocalPassword. Пользователь с указанным логином "
                    + "должен быть заранее создан в системе администрирования"
                    + "сервиса FIX Ultra и иметь доступ к сервису FORTS"));
                return;
            }

            if(ServerAddresses.Count == 0)
            {
                this.LogError(@"Server addresses must be specified");
                Error.SafeInvoke(new Exception(@"В настройках PlazaConnector не указан список "
                    + "серверов расширенной двусторонней агрегированной торговой "
                    + "статистики и заявок (localhost://4001;203.0.113.2:4001)."));
                return;
            }

            
            var fileName = FillFileName(path);
            // A handler already running from this install is adopted into _process instead of
            // being started again, so KillHandlers on Disconnect kills that process as well.
            _process = FindHandlerProcess(path);
            if (_process != null)
            {
                this.LogError(@"External msg handler process is already running at path {0}", fileName);
                return;
            }

            // Builds one line per server. For "a:1" and "b:2" the text is "Host = a:1", a newline,
            // then "Host=b:2"; with a single server it ends after the first newline.
            string serversList = @"Host = " + ServerAddresses[0] + Environment.NewLine;
            serversList += string.Join(Environment.NewLine, ServerAddresses.Skip(1).Select(s => @"Host=" + s));

            // The handler config is formatted with Login as {0}, LocalPassword as {1} and the
            // server lines as {2}.
            File.WriteAllText(Path.Combine(path, @"connections.ini"), Resources2.GetResourceString3());
            File.WriteAllText(Path.Combine(path, @"Plaza2Connector.ini"),
                                string.Format(Resources2.GetResourceString2(), Login, LocalPassword, serversList));

            // The executable is taken from the bitness folder and started with the argument
            // "Standard" and no window. Its working directory is the data path, where the ini
            // files above were just written.
            _process = new Process {
                StartInfo = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(fileName), @"phmain.exe"), @"Standard") {
                    WorkingDirectory = path,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };
            _process.Start();
        }

        /// <summary>
        /// Kills the handler only if it is still running and then drops the reference, so the next
        /// router-mode Connect starts a new handler.
        /// </summary>
        private void KillHandlers()
        {
            if (_process == null)
                return;

            this.LogInfo("Closing external msg handlers");
            
            if (!_process.HasExited)
                _process.Kill();

            _process = null;
        }

        /// <summary>
        /// While offline the filter waits in the backlog until CheckIfOnline flushes it or
        /// OnNewSecurity answers it; while online it is queued, so the search runs on the market
        /// data thread in order with the incoming security rows.
        /// </summary>
        public void SearchSecurities(SecurityFilter filter)
        {
            this.LogDebug(@"Search securities by filter {0}, IsOnline: {1}", filter, IsOnline);

            if(!IsOnline) {
                lock(_securityFilterBacklog) {
                    _securityFilterBacklog.Add(filter);
                }
                return;
            }
            
            _sendingQueue.Add(new SecurityFilterMessage(filter));
        }

        /// <summary>
        /// Repeated registrations of the same security are ignored because the set's Add returns
        /// false. Futures request the order log scheme or the configured aggregated scheme, stocks
        /// request McxAggr, and other types are only recorded as subscribed. The dispatcher's
        /// CommitSnapshotFromCache1 case casts to SecurityMessage and passes the scheme type chosen
        /// here to ProcessCommitFromCache.
        /// </summary>
        public void RegisterSecurity(Security security)
        {
            if(!_subscribedSecurities.Add(security))
                return;

            this.LogDebug(@"Registering subscription on security {0}", security);

            switch(security.Type)
            {
                case SecType.Future:
                    _sendingQueue.Add(UseOrderLog ?
                        new SecurityMessage(SchemeType.FutOrdLog, security) :
                        new SecurityMessage(FutAggrType, security));
                    break;
                case SecType.Stock:
                    _sendingQueue.Add(new SecurityMessage(SchemeType.McxAggr, security));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Throws NotSupportedException; orders can only be reached through the Orders sequence.
        /// </summary>
        public Order TryGetOrder(long extId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The subscription types are ignored; every subscription turns into one RegisterSecurity
        /// call.
        /// </summary>
        public void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            RegisterSecurity(security);
        }

        /// <summary>
        /// Throws NotSupportedException, so a subscription lasts until CreateCache clears it on the
        /// next Connect.
        /// </summary>
        public void UnsubscribeFromMarketData(Security security, SubscriptionType subscriptionTypes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The single consumer of _sendingQueue. A null message ends the loop, cancellation ends it
        /// through OperationCanceledException, and any other exception is raised through Error
        /// while the loop continues, so one bad message does not stop the feed.
        /// </summary>
        private void MarketDataStreamProc()
        {
            var token = _cancellationTokenSource.Token;
            while(!token.IsCancellationRequested)
            {
                try
                {
                    var message = _sendingQueue.Take(token);
                    if (message == null)
                        break;
                    OnNewMarketDataPublished(message);
                }
                catch(OperationCanceledException)
                {
                    // Cancellation, exiting thread;
                    break;
                }
                catch(Exception ex)
                {
                    Error.SafeInvoke(ex);
                }
            }
        }

        /// <summary>
        /// Raises NewMessage for every message before dispatching it. Parked messages are replayed
        /// through this method, so a replayed message raises NewMessage a second time.
        /// </summary>
        private void OnNewMarketDataPublished(Message message)
        {
            NewMessage.SafeInvoke(message);
            this.LogDebug("Received {0}", message);
            switch (message.Type) {
                case SchemeType.FutSession:
                    OnNewFutSessionMessage(message);
                    break;
                case SchemeType.FutSessContents:
                    OnNewFutSessContentsMessage(message);
                    break;
                case SchemeType.FutCommon:
                    OnNewFutCommonMessage(message);
                    break;
                case SchemeType.FutOrders:
                    OnNewFutOrdersMessage(message);
                    break;
                case SchemeType.FutTrades:
                    OnNewFutTradesMessage(message);
                    break;
                case SchemeType.FutAllTrades:
                    // All-trades and deals rows both go to the anonymous trade handler, each with
                    // its own field for OpenInterest; FutTrades rows go to the own-trade overload
                    // instead.
                    OnNewFutTradesMessage(message, FutAllTradesTable.Pos);
                    break;
                case SchemeType.FutDeals:
                    OnNewFutTradesMessage(message, FutDeals.Pos);
                    break;
                case SchemeType.FutPortfolios:
                    OnNewFutPortfolosMessage(message);
                    break;
                case SchemeType.FutPositions:
                    OnNewFutPositionsMessage(message);
                    break;
                case SchemeType.FutMargin:
                    OnNewFutMarginMessage(message);
                    break;
                case SchemeType.FutAggr5:
                case SchemeType.FutAggr20:
                case SchemeType.FutAggr50:
                    OnNewFutAggrXMessage(message);
                    break;
                case SchemeType.FutOrdLog:
                    OnNewFutOrdLogMessage(message);
                    break;

                case SchemeType.McxSecurities:
                    OnNewMcxSecurities(message);
                    break;
                case SchemeType.McxCommon:
                    OnNewMcxCommon(message);
                    break;
                case SchemeType.McxTrades:
                    OnNewMcxTrades(message);
                    break;
                case SchemeType.McxAggr:
                    OnNewMcxAggr(message);
                    break;

                case SchemeType.McxCcSecurities:
                    OnNewMcxCcSecurities(message);
                    break;
                case SchemeType.McxCcCommon:
                    OnNewMcxCcCommon(message);
                    break;
                case SchemeType.McxCcTrades:
                    OnNewMcxCcTrades(message);
                    break;
                case SchemeType.McxCcAggr:
                    OnNewMcxCcAggr(message);
                    break;

                case SchemeType.CommitSnapshotFromCache1:
                    // The scheme type carried by the message, not the message type, decides which
                    // depth builder is switched on.
                    ProcessCommitFromCache((SecurityMessage) message);
                    break;

                // Queued when an aggregate scheme begins a transaction; the builder belonging to
                // that scheme resets its per-transaction change tracking.
                case SchemeType.AggrEnd:
                    switch (((SchemeMessage3)message).GetSchemeType()) {
                        case SchemeType.FutAggr5:
                        case SchemeType.FutAggr20:
                        case SchemeType.FutAggr50:
                            _futAggrStream.ClearDirtySecurities();
                            break;
                        case SchemeType.McxAggr:
                        case SchemeType.McxCcAggr:
                            _mcxAggrStream.ClearChangedSecurities();
                            break;
                    }
                    break;
                // Queued when an aggregate scheme is cleared; the revision it carries is passed on
                // to the matching builder.
                case SchemeType.RevisionInfo:
                    var info = (SchemeMessage2)message;
                    switch (info.GetSchemeType()) {
                        case SchemeType.FutAggr5:
                        case SchemeType.FutAggr20:
                        case SchemeType.FutAggr50:
                            _futAggrStream.RetireOldLevels(info.GetMessageId());
                            break;
                        case SchemeType.McxAggr:
                        case SchemeType.McxCcAggr:
                            _mcxAggrStream.PruneOlderThan(info.GetMessageId());
                            break;
                    }
                    break;
                // Queued on scheme commit. The builder then publishes its collected changes, and
                // the handlers registered in the constructor carry them on to MarketDepthsUpdate.
                case SchemeType.DataCompleted:
                    switch (((SchemeMessage)message).GetSchemeType()) {
                        case SchemeType.FutAggr5:
                        case SchemeType.FutAggr20:
                        case SchemeType.FutAggr50:
                            _futAggrStream.PublishChanges();
                            break;
                        case SchemeType.McxAggr:
                        case SchemeType.McxCcAggr:
                            _mcxAggrStream.FlushChanges();
                            break;
                    }
                    break;

                case SchemeType.SecurityFilter:
                    ProcessSecurityFilter((SecurityFilterMessage) message);
                    break;

                // Order book and order info rows are accepted and deliberately ignored. Any type
                // without a case throws, and the consumer loop reports that through Error.
                case SchemeType.FutOrdBook:
                case SchemeType.FutOrdInfo:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Chooses the dictionaries by the exact, case-sensitive Exchange value: "FortsLegacy"
        /// searches futures, "MICEX" and "MICEX_C" search _securitiesExt by code and board, and
        /// anything else searches both. In the futures and default branches a null filter code
        /// matches everything, and securities with an empty code always match. A result is raised
        /// even when nothing matches.
        /// </summary>
        private void ProcessSecurityFilter(SecurityFilterMessage sender)
        {
            var filter = sender.GetSecurityFilter();
            var code = !string.IsNullOrEmpty(filter.Code) ? filter.Code.ToLowerInvariant() : null;
            var extCode = !string.IsNullOrEmpty(filter.Exchange) ? filter.Exchange.ToLowerInvariant() : null;

            Security[] securities;
            switch (filter.Exchange)
            {
                case "FortsLegacy":
                    securities = _securities.Values.Where(s => code == null || string.IsNullOrEmpty(s.Code) || s.Code.ToLowerInvariant() == code).ToArray();
                    break;
                case "MICEX":
                case "MICEX_C":
                    securities = _securitiesExt.Values.Where(s => s.Code.CompareInv(code) && s.Exchange.CompareInv(extCode)).ToArray();
                    break;
                default:
                    securities = _securities.Values.Concat(_securitiesExt.Values).Where(s => code == null || string.IsNullOrEmpty(s.Code) || s.Code.ToLowerInvariant() == code).ToArray();
                    break;
            }
            SearchSecuritiesResult.SafeInvoke(filter, null, securities);
        }

        /// <summary>
        /// Called for each newly created security. It answers at most one backlogged filter: the
        /// first one that matches gets a one-element result and is removed. The loop breaks right
        /// after Remove, because continuing a foreach over a modified List would throw.
        /// </summary>
        private void OnNewSecurity(Security security) {
            lock (_securityFilterBacklog) {
                foreach (var filter in _securityFilterBacklog) {
                    var code = !string.IsNullOrEmpty(filter.Code) ? filter.Code.ToLowerInvariant() : null;
                    var extCode = !string.IsNullOrEmpty(filter.Exchange) ? filter.Exchange.ToLowerInvariant() : null;

                    Security[] securities;
                    switch (filter.Exchange) {
                        case "FortsLegacy":
                            securities = code != null && !string.IsNullOrEmpty(security.Code) && security.Code.ToLowerInvariant() != code ? new Security[0] : new[] { security };
                            break;
                        case "MICEX":
                        case "MICEX_C":
                            securities = security.Code.CompareInv(code) && security.Exchange.CompareInv(extCode) ? new[] { security } : new Security[0];
                            break;
                        default:
                            securities = code != null && !string.IsNullOrEmpty(security.Code) && security.Code.ToLowerInvariant() != code ? new Security[0] : new[] { security };
                            break;
                    }
                    if(securities.Length > 0) {
                        SearchSecuritiesResult.SafeInvoke(filter, null, securities);
                        _securityFilterBacklog.Remove(filter);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Enables a registered security in the depth builder for the requested scheme; any scheme
        /// type other than the aggregated books, the order log and McxAggr throws.
        /// </summary>
        private void ProcessCommitFromCache(SecurityMessage message)
        {
            switch (message.GetSchemeType())
            {
                case SchemeType.FutAggr5:
                case SchemeType.FutAggr20:
                case SchemeType.FutAggr50:
                    _futAggrStream.EnableSecurity(message.GetSecurity());
                    break;
                case SchemeType.FutOrdLog:
                    _futOrLogStream.EmitDepthSnapshot(message.GetSecurity());
                    break;
                case SchemeType.McxAggr:
                    _mcxAggrStream.ResetSecurity(message.GetSecurity());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// At the Assigned state it clears the stored variation margins and zeroes position volumes
        /// and PnL without raising change events. At the Ended state, active orders with no expiry
        /// date are set to Done and reported through OrderChanged.
        /// </summary>
        private void OnNewFutSessionMessage(Message message)
        {
            var sessionId = message.Get<int>(FutSessionsTable.Id);
            var begin = message.Get<DateTime>(FutSessionsTable.Begin);
            var end = message.Get<DateTime>(FutSessionsTable.End);
            var state = (Schemas.FORTS.SessionState) message.Get<int>(FutSessionsTable.State);
            this.LogInfo("Session state changed. Id: {0}, State: {1}, Begin: {2}, End: {3}", sessionId, state, begin, end);
            switch (state)
            {
                case Schemas.FORTS.SessionState.Assigned:
                    _accountsPosition.Clear();

                    _positions.Values.ForEach(p => p.Position.Volume = 0);
                    _portfolios.Values.ForEach(port => {
                        port.OpenPnL = 0m;
                        port.ClosedPnL = 0m;
                    });
                    break;
                case Schemas.FORTS.SessionState.Ended:
                    // ToArray takes a snapshot before any order state changes, so the Where filter
                    // is not re-evaluated while ProcessOrder runs.
                    foreach (var order in Orders.Where(o => o.State == OrderStates.Active && o.ExpiryDate == null).ToArray())
                    {
                        order.State = OrderStates.Done;
                        ProcessOrder(order, null, false, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates a futures security the first time an isin id appears, then refreshes the price
        /// limits on every row. With LastCl 100, LimitUp 5 and LimitDown 4 the range is 96 to 105.
        /// needProcessing is set inside the SafeGet factory, so it marks only a newly created
        /// security.
        /// </summary>
        private void OnNewFutSessContentsMessage(Message message)
        {
            var isinId = message.Get<long>(FutSessContentsTable.IsinId);
            
            bool needProcessing = false;

            var security = _securities.SafeGet(isinId, id => {
                needProcessing = true;
                const string exchangeFortsLegacy = "FortsLegacy";
                var shortIsin = message.Get<string>(FutSessContentsTable.ShortIsin);
                var newSecurity = new Security {
                    IsinId = (int)isinId,
                    SecurityId = shortIsin + "." + exchangeFortsLegacy,
                    Code = shortIsin,
                    Exchange = exchangeFortsLegacy,
                    Instrument = message.Get<string>(FutSessContentsTable.Isin),
                    Type = SecType.Future,
                    TickSize = message.Get<decimal>(FutSessContentsTable.MinStep)
                };
                // Prefix membership is decided once, at creation; securities outside _instruments
                // are dropped by the quote, trade and depth handlers.
                if(_permittedIDs.Any(prefix => shortIsin.StartsWith(prefix)))
                    _instruments.Add(newSecurity);
                return newSecurity;
            });

            security.TickCost = message.Get<decimal>(FutSessContentsTable.StepPrice);
            var lastCl = message.Get<decimal>(FutSessContentsTable.LastCl);
            security.MaxPrice = lastCl + message.Get<decimal>(FutSessContentsTable.LimitUp);
            security.MinPrice = lastCl - message.Get<decimal>(FutSessContentsTable.LimitDown);

            if (!needProcessing)
                return;
            NewSecurities?.SafeInvoke(new[] { security });
            OnNewSecurity(security);
            
            // TryGetAndRemove hands over the parked list only once, so each parked message is
            // replayed at most once, on this same thread.
            var msgs = _unresolvedInstrumentsMessages.TryGetAndRemove(isinId);
            if (msgs == null)
                return;
            
            foreach(var msg in msgs)
                OnNewMarketDataPublished(msg);
        }

        /// <summary>
        /// Rows for unknown securities are dropped, not parked. Best prices are stored for every
        /// active security, quotes are raised only for subscribed ones, and every position on this
        /// security whose Process returns true is reported as changed.
        /// </summary>
        private void OnNewFutCommonMessage(Message message)
        {
            var isinId = message.Get<long>(FutCommonTable.IsinId);
            var security = _securities.TryGetValue(isinId);
            if (security == null)
                return;

            if(!_instruments.Contains(security))
                return;

            security.BestBidPrice = message.Get<decimal>(FutCommonTable.Buy);
            security.BestAskPrice = message.Get<decimal>(FutCommonTable.Sell);

            if(_subscribedSecurities.Contains(security))
            {
                NewQuote(security, MarketDataType.Bid, security.BestBidPrice, message.Get<int>(FutCommonTable.BuyCount));
                NewQuote(security, MarketDataType.Ask, security.BestAskPrice, message.Get<int>(FutCommonTable.SellCount));
            }

            var positions = _positions.Values.Where(p => p.Position.Security == security).Where(p => p.Process());
            foreach(var pi in positions)
                SendPosition(pi.Position, false);
        }

        /// <summary>
        /// Orders are keyed by ExtId, so an order put into _orders by RegisterOrder is found here
        /// instead of being created. It counts as new when created here or on its first sighting
        /// while still in _priorOrders, since Remove returns true only once. For example,
        /// Registered with volume 10 and then Fixed with balance 4 leaves 4 unfilled; a later
        /// balance of 0 marks it Done. Other action codes only update Id and Time.
        /// </summary>
        private void OnNewFutOrdersMessage(Message message)
        {
            var isinId = message.Get<long>(FutOrdersTable.IsinId);
            OnKnownSecurityMessage(isinId, message, security => {
                var extId = message.Get<long>(FutOrdersTable.ExtId);
                var id = message.Get<long>(FutOrdersTable.OrderId);
                var needProcessing = false;
                var order = _orders.SafeGet(extId, key => {
                    needProcessing = true;
                    return new Order {
                        ExtId = extId,
                        Portfolio = GetPortfolio(message.Get<string>(FutOrdersTable.ClientCode)),
                        Security = security,
                        Id = id.ToInvString(),
                        Direction = message.Get<int>(FutOrdersTable.Direction) == 1 ? OrderDirections.Buy : OrderDirections.Sell,
                        Type = OrderTypes.Limit,
                        Price = message.Get<decimal>(FutOrdersTable.Price),
                        ExpiryDate = PlazaExtensions.GetExpiryWithinMonth(message, FutOrdersTable.ExpiryDate),
                        Comment = message.Get<string>(FutOrdersTable.Comment)
                    };
                });

                order.Id = id.ToInvString();
                order.Time = message.Get<DateTime>(FutOrdersTable.Time);
                switch(message.Get<byte>(FutOrdersTable.Action))
                {
                    case 0: // Cancelled;
                        order.State = OrderStates.Done;
                        order.Unfilled = message.Get<int>(FutOrdersTable.Volume);
                        break;
                    case 1: // Registered;
                        order.State = OrderStates.Active;
                        order.QuantityToFill = order.Unfilled = message.Get<int>(FutOrdersTable.Volume);
                        break;
                    case 2: // Fixed;
                        order.Unfilled = message.Get<int>(FutOrdersTable.Balance);
                        if(order.Unfilled == 0)
                            order.State = OrderStates.Done;
                        break;
                }

                ProcessOrder(order, null, needProcessing || _priorOrders.Remove(order), true);
            });            
        }

        /// <summary>
        /// Runs the action now if the futures security exists; otherwise the message is parked
        /// under its isin id until OnNewFutSessContentsMessage creates the security and replays it.
        /// </summary>
        private void OnKnownSecurityMessage(long isinId, Message message, Action<Security> action)
        {
            var security = _securities.TryGetValue(isinId);
            if (security != null)
            {
                action(security);
            }
            else
            {
                _unresolvedInstrumentsMessages.SafeGet(isinId, key => new List<Message>()).Add(message);
            }            
        }

        /// <summary>
        /// Same pattern for _securitiesExt, keyed by "code.board"; the two Mcx securities handlers
        /// replay the parked messages.
        /// </summary>
        private void OnKnownSecurityMessage(string securityId, Message message, Action<Security> action) {
            var security = _securitiesExt.TryGetValue(securityId);
            if(security != null) {
                action(security);
            }
            else {
                _unresolvedExtMessages.SafeGet(securityId, key => new List<Message>()).Add(message);
            }
        }

        /// <summary>
        /// A portfolio first met on an order is created in USD and added to _priorPortfolios, so
        /// the first FutPortfolios row for it raises NewPortfolios rather than PortfoliosChanged.
        /// </summary>
        private Portfolio GetPortfolio(string code)
        {
            var created = false;
            var portfolio = _portfolios.SafeGet(code, key => {
                created = true;
                return new Portfolio
                {
                    AccountID = key,
                    Currency = Currencies.USD
                };
            });
            if (created)
                _priorPortfolios.Add(portfolio);
            return portfolio;
        }

        /// <summary>
        /// Applies an own trade to a known position and reports it when Process says the position
        /// changed. Without a position, the trade waits in _skippedTrades under the same (account,
        /// isin id) key until OnNewFutPositionsMessage creates the position.
        /// </summary>
        private void ProcessMyTrade(Tuple<string, long> posKey, MyTrade myTrade)
        {
            var pInfo = _positions.TryGetValue(posKey);
            if (pInfo != null)
            {
                if (pInfo.Process(myTrade))
                    SendPosition(pInfo.Position, false);
            }
            else
                _skippedTrades.SafeGet(posKey, key => new List<MyTrade>()).Add(myTrade);
        }

        /// <summary>
        /// Anonymous trade path. Rows are dropped when the system filter applies, or when the
        /// security is unknown (not parked), inactive or unsubscribed. Direction is Sell when
        /// IdSell is larger than IdBuy: for example 500 against 420 gives Sell.
        /// </summary>
        private void OnNewFutTradesMessage(Message message, Field clOrderIdField)
        {
            var noSystem = message.Get<byte>(BaseTradesTable.NoSystem) == 0;
            if(!noSystem && OnlySystemTrades)
                return;

            var isinId = message.Get<long>(BaseTradesTable.IsinId);

            var security = _securities.TryGetValue(isinId);
            if (security == null)
                return;
            if (!_instruments.Contains(security))
                return;

            if (!_subscribedSecurities.Contains(security))
                return;

            var trade = new Trade
            {
                Security = security,
                Id = message.Get<long>(BaseTradesTable.Id),
                Time = message.Get<DateTime>(BaseTradesTable.Time),
                OrderDirection = message.Get<long>(BaseTradesTable.IdSell) > message.Get<long>(BaseTradesTable.IdBuy) ? TradeDirection.Sell : TradeDirection.Buy, 
                Price = message.Get<decimal>(BaseTradesTable.Price),
                Volume = message.Get<int>(BaseTradesTable.Volume),
                OpenInterest = message.Get<int>(clOrderIdField)  
            };
            NewTrades?.SafeInvoke(new[] { trade });
        }

        /// <summary>
        /// Takes the order id from the sell side and falls back to the buy side; rows with zero on
        /// both sides are ignored.
        /// </summary>
        private void OnNewFutTradesMessage(Message message)
        {
            var isinId = message.Get<long>(BaseTradesTable.IsinId);
            OnKnownSecurityMessage(isinId, message, security => {
                int extId = message.Get<int>(FutTradesTable.ExtIdSell);
                if (extId == 0)
                    extId = message.Get<int>(FutTradesTable.ExtIdBuy);
                if (extId != 0)
                    OnNewFutTradesMessage(security, message, extId);
            });
        }

        /// <summary>
        /// Known orders get a MyTrade stored by trade id and applied to the (account, isin id)
        /// position. For an unknown order id the row is parked until ProcessOrder announces an
        /// order with that ExtId and replays it.
        /// </summary>
        private void OnNewFutTradesMessage(Security security, Message message, long orderId)
        {
            var order = _orders.TryGetValue(orderId);
            if (order != null)
            {
                var tradeId = message.Get<long>(BaseTradesTable.Id);
                var myTrade = _myTrades.SafeGet(tradeId, key => new MyTrade {
                    Order = order,
                    Security = security,
                    Portfolio = order.Portfolio,
                    OrderDirection = order.Direction,
                    Id = tradeId.ToInvString(),
                    Time = message.Get<DateTime>(BaseTradesTable.Time),
                    Price = message.Get<decimal>(BaseTradesTable.Price),
                    Volume = message.Get<int>(BaseTradesTable.Volume)
                });
                NewMyTrades?.SafeInvoke(new[] { myTrade });
               
                ProcessMyTrade(new Tuple<string, long>(order.Portfolio.AccountID, order.Security.IsinId), myTrade);
            }
            else
                _unresolvedmyTradesMessages.SafeGet(orderId, key => new List<Message>()).Add(message);   
        }

        /// <summary>
        /// Creates the portfolio if needed and sets OpenPnL to the sum of the margins stored for
        /// the client code. For example, margins of 120 and -20 on two securities give 100. The
        /// portfolio is reported as new when created here or when first seen while still in
        /// _priorPortfolios.
        /// </summary>
        private void OnNewFutPortfolosMessage(Message message)
        {
            var portCode = message.Get<string>(FutPortfoliosTable.ClientCode);
            bool needProcessing = false;
            var portfo = 
                _portfolios.SafeGet(portCode, code =>{
                                                     needProcessing = true;
                                                     return new Portfolio
                                                                {
                                                                    AccountID = code, 
                                                                    Currency = Currencies.USD
                                                                };});
            var openPos = _accountsPosition.SafeGet(portCode, code => new Dictionary<long, decimal>()).Sum(p=>p.Value);

            portfo.OpenPnL = openPos;
            portfo.ClosedPnL = message.Get<decimal>(FutPortfoliosTable.PnL);
            portfo.Balance = message.Get<decimal>(FutPortfoliosTable.CurrentValue);
            SendPortfolio(portfo, needProcessing || _priorPortfolios.Remove(portfo));
        }

        /// <summary>
        /// Positions are keyed by client code and isin id. A new PositionInfo starts from OpenQty,
        /// and its Portfolio is null when that client's portfolio has not arrived yet. The change
        /// is reported only when Process returns true for the current quantity.
        /// </summary>
        private void OnNewFutPositionsMessage(Message message)
        {
            var isinId = message.Get<long>(FutPositionsTable.Isin);
            
            OnKnownSecurityMessage(isinId, message, (security) => {
                    var portfolioCode = message.Get<string>(FutPositionsTable.ClientCode);
                    var posKey = new Tuple<string, long>(portfolioCode, isinId);

                    bool needProcessing = false;
                    var pInfo = _positions.SafeGet(posKey, key => {
                                                               needProcessing = true;
                                                               var pos = new Position
                                                                         {
                                                                             Portfolio = _portfolios.TryGetValue(portfolioCode), 
                                                                             Security = security 
                                                                         };
                                                               return new PositionInfo(pos, message.Get<int>(FutPositionsTable.OpenQty), true, true);
                                                            });

                    if(pInfo.Process(message.Get<int>(FutPositionsTable.Pos)))
                        SendPosition(pInfo.Position, needProcessing);

                    // Only on the first creation are the trades stashed by ProcessMyTrade replayed
                    // against the new position.
                    if(!needProcessing)
                        return;
                        
                    var trades = _skippedTrades.TryGetAndRemove(posKey);
                    if (trades != null)
                        trades.ForEach(t => ProcessMyTrade(posKey, t));
                });
        }

        /// <summary>
        /// The margin is stored per client and isin id even when the portfolio is still unknown, so
        /// a later FutPortfolios row includes it in its sum.
        /// </summary>
        private void OnNewFutMarginMessage(Message message)
        {
            var isinId = message.Get<long>(FutMarginTable.IsinId);
            var portCode = message.Get<string>(FutMarginTable.ClientCode);
            var varMargin = message.Get<decimal>(FutMarginTable.Vm);
            var dictPort = _accountsPosition.SafeGet(portCode, code => new Dictionary<long, decimal>());
            dictPort[isinId] = varMargin;

            var portfolio = _portfolios.TryGetValue(portCode);
            if (portfolio == null)
                return;
            portfolio.OpenPnL = dictPort.Sum(p=>p.Value);
            SendPortfolio(portfolio, false);
        }

        /// <summary>
        /// Forwards one aggregated book row for an active security, together with its replication
        /// id, action and revision, to the futures depth builder. Direction byte 1 means Bid and
        /// anything else means Ask.
        /// </summary>
        private void OnNewFutAggrXMessage(Message message)
        {
            var isinId = message.Get<long>(FutAggrTable.IsinId);
            OnKnownSecurityMessage(isinId, message, security => {
                if (!_instruments.Contains(security))
                    return;

                var id = message.Get<long>(Scheme.ReplId);
                var act = message.Get<long>(Scheme.ReplAct);
                var rev = message.Get<long>(Scheme.ReplRev);

                var time = message.Get<DateTime>(FutAggrTable.Time);
                var price = message.Get<decimal>(FutAggrTable.Price);
                var vol = message.Get<int>(FutAggrTable.Volume);
                var direction = message.Get<byte>(FutAggrTable.Direction) == 1 ? MarketDataType.Bid : MarketDataType.Ask;

                _futAggrStream.ApplyDepthUpdate(security, id, act, rev, time, price, vol, direction);
            });
        }

        /// <summary>
        /// Checks UseOrderLog again even though the table is only subscribed in order log mode,
        /// then hands rows for active securities to the order-log builder.
        /// </summary>
        private void OnNewFutOrdLogMessage(Message message)
        {
            if(!UseOrderLog)
                return;

            var isinId = message.Get<long>(FutBaseOrdTable.IsinId);
            OnKnownSecurityMessage(isinId, message, security => {
                if(!_instruments.Contains(security))
                    return;

                _futOrLogStream.ProcessOrder(security, message);
            });
        }

        /// <summary>
        /// Stock securities are keyed by trimmed code and board joined with ".", which also becomes
        /// SecurityId. The first row announces the security, answers backlogged searches and
        /// replays the messages parked under that key.
        /// </summary>
        private void OnNewMcxSecurities(Message message) {
            var code = message.Get<String>(McxSecuritiesTable.SecCode).Trim();
            var exchange = message.Get<String>(McxSecuritiesTable.SecBoard).Trim();
            bool needProcessing = false;
            var security = _securitiesExt.SafeGet(code + "." + exchange, securityId => {
                needProcessing = true;
                var newSecurity = new Security {
                    SecurityId = securityId,
                    Code = code,
                    Exchange = exchange,
                    Instrument = message.Get<string>(McxSecuritiesTable.SecName).Trim(),
                    Type = SecType.Stock,
                    TickSize = message.Get<decimal>(McxSecuritiesTable.MinStep)
                };
                if(_permittedIDs.Any(s => code.StartsWith(s)))
                    _instruments.Add(newSecurity);
                return newSecurity;
            });
            if (!needProcessing)
                return;

            NewSecurities?.SafeInvoke(new[] { security });
            OnNewSecurity(security);

            var msgs = _unresolvedExtMessages.TryGetAndRemove(code + "." + exchange);
            if (msgs == null)
                return;

            foreach (var msg in msgs)
                OnNewMarketDataPublished(msg);
        }

        /// <summary>
        /// Unlike the futures handler, best prices are stored only for subscribed securities.
        /// </summary>
        private void OnNewMcxCommon(Message message) {
            var code = message.Get<String>(McxCommonTable.SecCode).Trim();
            var exchange = message.Get<String>(McxCommonTable.SecBoard).Trim();

            var security = _securitiesExt.TryGetValue(code + "." + exchange);
            if(security == null)
                return;

            if(!_instruments.Contains(security))
                return;

            if (!_subscribedSecurities.Contains(security))
                return;

            security.BestBidPrice = message.Get<decimal>(McxCommonTable.Bid);
            security.BestAskPrice = message.Get<decimal>(McxCommonTable.Offer);

            NewQuote(security, MarketDataType.Bid, security.BestBidPrice, message.Get<int>(McxCommonTable.BidDepth));
            NewQuote(security, MarketDataType.Ask, security.BestAskPrice, message.Get<int>(McxCommonTable.OfferDepth));
        }

        /// <summary>
        /// Adds the microseconds field as fractional milliseconds: 1500 µs adds 1.5 ms, because the
        /// division is done in double.
        /// </summary>
        private void OnNewMcxTrades(Message message) {
            var code = message.Get<String>(McxTradesTable.SecCode).Trim();
            var exchange = message.Get<String>(McxTradesTable.SecBoard).Trim();
            var security = _securitiesExt.TryGetValue(code + "." + exchange);
            if (security == null)
                return;
            if (!_instruments.Contains(security))
                return;

            if (!_subscribedSecurities.Contains(security))
                return;

            var trade = new Trade {
                Security = security,
                Id = message.Get<long>(McxTradesTable.TradeNo),
                Time = message.Get<DateTime>(McxTradesTable.TradeTime).AddMilliseconds(message.Get<int>(McxTradesTable.Microseconds) / 1000.0),
                OrderDirection = (message.Get<string>(McxTradesTable.BuySell)).CompareInv("S") ? TradeDirection.Buy : TradeDirection.Sell,
                Price = message.Get<decimal>(McxTradesTable.Price),
                Volume = message.Get<int>(McxTradesTable.Quantity)
            };
            NewTrades?.SafeInvoke(new[] { trade });
        }

        /// <summary>
        /// The depth time is the local clock when the row is handled; a parked row that is replayed
        /// later gets the replay time, because this method runs again for it.
        /// </summary>
        private void OnNewMcxAggr(Message message) {
            var code = message.Get<String>(McxAggrTable.SecCode).Trim();
            var exchange = message.Get<String>(McxAggrTable.SecBoard).Trim();
            var time = DateTime.Now;
            OnKnownSecurityMessage(code + "." + exchange, message, security => {
                if (!_instruments.Contains(security))
                    return;

                var id = message.Get<long>(Scheme.ReplId);
                var act = message.Get<long>(Scheme.ReplAct);
                var rev = message.Get<long>(Scheme.ReplRev);

                var price = message.Get<decimal>(McxAggrTable.Price);
                var vol = message.Get<int>(McxAggrTable.Quantity);
                var direction = message.Get<String>(McxAggrTable.BuySell).CompareInv("S") ? MarketDataType.Bid : MarketDataType.Ask;

                _mcxAggrStream.UpdateDepth(security, id, act, rev, time, price, vol, direction);
            });
        }

        /// <summary>
        /// Writes into the same _securitiesExt dictionary as OnNewMcxSecurities, so rows from both
        /// tables with the same code and board share one Security object.
        /// </summary>
        private void OnNewMcxCcSecurities(Message message) {
            var code = message.Get<String>(McxCcSecuritiesTable.SecCode).Trim();
            var exchange = message.Get<String>(McxCcSecuritiesTable.SecBoard).Trim();
            bool needProcessing = false;
            var security = _securitiesExt.SafeGet(code + "." + exchange, securityId => {
                needProcessing = true;
                var newSecurity = new Security {
                    SecurityId = securityId,
                    Code = code,
                    Exchange = exchange,
                    Instrument = message.Get<string>(McxCcSecuritiesTable.SecName).Trim(),
                    Type = SecType.Stock,
                    TickSize = message.Get<decimal>(McxCcSecuritiesTable.MinStep)
                };
                if(_permittedIDs.Any(s => code.StartsWith(s)))
                    _instruments.Add(newSecurity);
                return newSecurity;
            });
            if (!needProcessing)
                return;

            NewSecurities?.SafeInvoke(new[] { security });

            var msgs = _unresolvedExtMessages.TryGetAndRemove(code + "." + exchange);
            if (msgs == null)
                return;

            foreach (var msg in msgs)
                OnNewMarketDataPublished(msg);
        }

        /// <summary>
        /// Same filters and updates as OnNewMcxCommon, applied to the Cc table fields.
        /// </summary>
        private void OnNewMcxCcCommon(Message message)
        {
            var code = message.Get<String>(McxCcCommonTable.SecCode).Trim();
            var exchange = message.Get<String>(McxCcCommonTable.SecBoard).Trim();

            var security = _securitiesExt.TryGetValue(code + "." + exchange);
            if (security == null)
                return;

            if (!_instruments.Contains(security))
                return;

            if (!_subscribedSecurities.Contains(security))
                return;

            security.BestBidPrice = message.Get<decimal>(McxCcCommonTable.Bid);
            security.BestAskPrice = message.Get<decimal>(McxCcCommonTable.Offer);

            NewQuote(security, MarketDataType.Bid, security.BestBidPrice, message.Get<int>(McxCcCommonTable.BidDepth));
            NewQuote(security, MarketDataType.Ask, security.BestAskPrice, message.Get<int>(McxCcCommonTable.OfferDepth));
        }

        /// <summary>
        /// Same trade construction as OnNewMcxTrades, read from the Cc table fields.
        /// </summary>
        private void OnNewMcxCcTrades(Message message) {
            var code = message.Get<String>(McxCcTradesTable.SecCode).Trim();
            var exchange = message.Get<String>(McxCcTradesTable.SecBoard).Trim();
            var security = _securitiesExt.TryGetValue(code + "." + exchange);
            if (security == null)
                return;

            if (!_instruments.Contains(security))
                return;

            if (!_subscribedSecurities.Contains(security))
                return;

            var trade = new Trade {
                Security = security,
                Id = message.Get<long>(McxCcTradesTable.TradeNo),
                Time = message.Get<DateTime>(McxCcTradesTable.TradeTime).AddMilliseconds(message.Get<int>(McxCcTradesTable.Microseconds) / 1000.0),
                OrderDirection = (message.Get<string>(McxCcTradesTable.BuySell)).CompareInv("S") ? TradeDirection.Buy : TradeDirection.Sell,
                Price = message.Get<decimal>(McxCcTradesTable.Price),
                Volume = message.Get<int>(McxCcTradesTable.Quantity)
            };
            NewTrades?.SafeInvoke(new[] { trade });
        }

        /// <summary>
        /// Same flow as OnNewMcxAggr, feeding the same stock depth builder.
        /// </summary>
        private void OnNewMcxCcAggr(Message message) {
            var code = message.Get<String>(McxCcAggrTable.SecCode).Trim();
            var exchange = message.Get<String>(McxCcAggrTable.SecBoard).Trim();
            var time = DateTime.Now;
            OnKnownSecurityMessage(code + "." + exchange, message, security =>
            {
                if (!_instruments.Contains(security))
                    return;

                var id = message.Get<long>(Scheme.ReplId);
                var act = message.Get<long>(Scheme.ReplAct);
                var rev = message.Get<long>(Scheme.ReplRev);

                var price = message.Get<decimal>(McxCcAggrTable.Price);
                var vol = message.Get<int>(McxCcAggrTable.Quantity);
                var direction = message.Get<String>(McxCcAggrTable.BuySell).CompareInv("S") ? MarketDataType.Bid : MarketDataType.Ask;

                _mcxAggrStream.UpdateDepth(security, id, act, rev, time, price, vol, direction);
            });
        }

        private void OnException(Exception exception)
        {
            Error.SafeInvoke(exception);
        }

        /// <summary>
        /// create chooses between NewPortfolios and PortfoliosChanged; callers compute it from
        /// SafeGet creation or removal from _priorPortfolios.
        /// </summary>
        private void SendPortfolio(Portfolio portfolio, bool create)
        {
            if (create)
            {
                this.LogInfo("Creating portolio {0}", portfolio);
                NewPortfolios?.SafeInvoke(new[]{portfolio});
            }
            else
            {
                PortfoliosChanged?.SafeInvoke(new[]{portfolio});
            }
        }

        private void SendPosition(Position position, bool create)
        {
            if (create)
            {
                this.LogInfo("Creating position {0}", position);
                NewPositions?.SafeInvoke(new[]{position});
            }
            else
            {
                PositionsChanged?.SafeInvoke(new[]{position});
            }
        }

        /// <summary>
        /// With no error, a new order raises NewOrders and replays own-trade rows parked under its
        /// ExtId, while an existing order raises OrderChanged. With an error, isRegistration picks
        /// OrdersRegisterFailed or OrdersCancelFailed; isNew only changes the log text.
        /// </summary>
        private void ProcessOrder(Order order, string error, bool isNew, bool isRegistration)
        {
            if (error == null)
            {
                if (isNew)
                {
                    this.LogInfo("New order {0}", order);
                    NewOrders.SafeInvoke(new[] { order });

                    var msgs = _unresolvedmyTradesMessages.TryGetAndRemove(order.ExtId);
                    if (msgs == null)
                        return;

                    this.LogInfo("Processing {0} pending trades of order {1} ({2})", msgs.Count, order.Id, order.ExtId);
                    msgs.ForEach(m => OnNewFutTradesMessage(order.Security, m, order.ExtId));
                    return;
                }

                this.LogInfo("Order changed {0}", order);
                OrderChanged.SafeInvoke(order);
                return;
            }

            this.LogInfo("Order {0} failed: {1} ({2})", order, error, isNew ? "new" : "existing");
            if (isRegistration)
                OrdersRegisterFailed.SafeInvoke(error, order);
            else
                OrdersCancelFailed.SafeInvoke(error, order);
        }

        /// <summary>
        /// Each call raises BestBidAskUpdates with a one-level MarketDepth for a single side.
        /// </summary>
        private void NewQuote(Security security, MarketDataType type, decimal price, int volume)
        {
            BestBidAskUpdates.SafeInvoke(new MarketDepth
            {
                Security = security,
                Type = type,
                Price = price,
                Volume = volume
            });
        }

        /// <summary>
        /// A null order throws, but every later failure, including validation and the send itself,
        /// is reported through OrdersCancelFailed instead of being thrown. An Id of "0" counts as
        /// having no exchange id.
        /// </summary>
        public void CancelOrder(Order order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            try
            {
                this.LogInfo("Cancel order {0}", order);
                ValidateOrder(order);

                if (string.IsNullOrEmpty(order.Id) || order.Id == "0")
                    throw new InvalidOperationException(string.Format("Order {0} has no exchange id", order.ExtId));

                if (order.State != OrderStates.Active)
                    throw new InvalidOperationException(string.Format("Order {0} can not be cancelled in state {1}", order.ExtId, order.State));

                _notificationSystem.SendOrderStatusRequest(order);
            }
            catch (Exception ex)
            {
                ProcessOrder(order, ex.Message, false, false);
            }
        }

        /// <summary>
        /// A zero QuantityToFill is taken from Unfilled. The order gets a fresh ExtId and is placed
        /// in _priorOrders and _orders before sending, so the replicated FutOrders row finds it by
        /// ExtId and reports it as new. Any failure after the null check goes to
        /// OrdersRegisterFailed.
        /// </summary>
        public void RegisterOrder(Order order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            if (order.QuantityToFill == 0)
                order.QuantityToFill = order.Unfilled;

            try
            {
                this.LogInfo("Register order {0}", order);

                if (order.Type != OrderTypes.Limit && order.Type != OrderTypes.Market)
                    throw new InvalidOperationException(string.Format("Order type {0} is not supported", order.Type));

                ValidateOrder(order);
                CheckNewOrder(order);

                order.ExtId = _idGenerator.GetLong();
                _priorOrders.Add(order);
                _orders.SafeGet(order.ExtId, key => order);

                _notificationSystem.SendOrder(order);
            }
            catch (Exception ex)
            {
                ProcessOrder(order, ex.Message, false, true);
            }
        }

        /// <summary>
        /// Orders are sent one by one; a failing order is reported on its own and the loop
        /// continues, except for a null entry, which throws out of the loop.
        /// </summary>
        public void RegisterOrders(IEnumerable<Order> orders)
        {
            foreach (var order in orders)
                RegisterOrder(order);
        }

        /// <summary>
        /// The replacement order is reset, checked as a new order, given its own ExtId and
        /// registered as prior before SendOrderChange runs with FortsMoveMode. Failures are
        /// reported against neworder through OrdersRegisterFailed.
        /// </summary>
        public void ModifyOrder(Order order, Order neworder)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            if (neworder == null)
                throw new ArgumentNullException(nameof(neworder));

            try
            {
                this.LogInfo("Modify order {0}", order);

                if (order.State != OrderStates.Active)
                    throw new InvalidOperationException(string.Format("Order {0} can not be modified in state {1}", order.ExtId, order.State));

                if (order.Type == OrderTypes.Market)
                    throw new InvalidOperationException(string.Format("Market order {0} can not be modified", order.ExtId));

                PlazaExtensions.ResetOrderState(neworder);
                ValidateOrder(neworder);
                CheckNewOrder(neworder);

                neworder.ExtId = _idGenerator.GetLong();
                _priorOrders.Add(neworder);
                _orders.SafeGet(neworder.ExtId, key => neworder);

                _notificationSystem.SendOrderChange(order, neworder, FortsMoveMode);
            }
            catch (Exception ex)
            {
                ProcessOrder(neworder, ex.Message, false, true);
            }
        }

        /// <summary>
        /// UseTransactions is checked first because _notificationSystem is null when transactions
        /// are off, and the state check below would otherwise dereference it.
        /// </summary>
        private void ValidateOrder(Order order)
        {
            if (!UseTransactions)
                throw new InvalidOperationException("Transactions are disabled");

            if (_notificationSystem.GetState() != State.Active)
                throw new InvalidOperationException("Transaction connection is not active");

            if (order.Security == null)
                throw new InvalidOperationException(string.Format("Order {0} has no security", order.ExtId));

            if (order.Portfolio == null)
                throw new InvalidOperationException(string.Format("Order {0} has no portfolio", order.ExtId));
        }

        /// <summary>
        /// Rejects orders that already carry an ExtId or a real exchange id. An Id of "0" or an
        /// empty Id counts as none.
        /// </summary>
        private static void CheckNewOrder(Order order)
        {
            if (order.ExtId != 0)
                throw new InvalidOperationException(string.Format("Order {0} is already registered", order.ExtId));

            if (!string.IsNullOrEmpty(order.Id) && order.Id != "0")
                throw new InvalidOperationException(string.Format("Order {0} already has an exchange id", order.ExtId));
        }

        /// <summary>
        /// A null message means there is nothing to reject. Unknown ExtIds throw on the transaction
        /// client's callback thread. Removing the order from _priorOrders keeps a later FutOrders
        /// row from reporting it as new, and an order still in state None is reported as a failed
        /// registration, any other state as a failed cancel.
        /// </summary>
        private void OnMessageRejected(long extId, string message)
        {
            if (message == null)
                return;

            var order = _orders.TryGetValue(extId);
            if (order == null)
                throw new InvalidOperationException(string.Format("Unknown order {0}", extId));

            _priorOrders.Remove(order);
            ProcessOrder(order, message, true, order.State == OrderStates.None);
        }

        /// <summary>
        /// Returns the same name the market data thread is given.
        /// </summary>
        public override string ToString()
        {
            return "PlazaConnector_MD";
        }

        private string _appName;
        private string _address;
        private bool _useLocalProtocol;
        private string _login;
        private string _localPassword;
        private string _key;
        private bool _onlySystemTrades;
        private bool _useOrderLog;
        private List<Scheme> _tables;
        private SchemeType _futAggrType;
        private IDictionary<SchemeType, bool> _saveRevisions;
        private bool _useOrderLogSnapshot;
        private bool _useTradesSnapshot;
        private bool _useMicex;
        private TimeSpan _errorTimeout;
        private bool _useRouter;
        private string _dataPath;
        private List<string> _serverAddresses;
        private int _fortsMoveMode;
        private bool _useTransactions;

        /// <summary>
        /// Unbounded queue filled by client callbacks and by the public search and subscribe calls,
        /// and drained only by MarketDataStreamProc.
        /// </summary>
        private readonly BlockingCollection<Message> _sendingQueue = new BlockingCollection<Message>();
        /// <summary>
        /// One stream client per stream group, filled by Connect and emptied by Disconnect.
        /// </summary>
        private readonly List<PlazaStreamClient> _systems = new List<PlazaStreamClient>();

        /// <summary>
        /// Futures securities keyed by isin id; kept across reconnects.
        /// </summary>
        private readonly Dictionary<long, Security> _securities = new Dictionary<long, Security>();
        /// <summary>
        /// Client codes are matched without regard to case, so codes differing only in case share
        /// one portfolio.
        /// </summary>
        private readonly Dictionary<string, Portfolio> _portfolios = new Dictionary<string, Portfolio>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Key is (client code, isin id), the same key used by _skippedTrades and ProcessMyTrade.
        /// </summary>
        private readonly Dictionary<Tuple<string, long>, PositionInfo> _positions = new Dictionary<Tuple<string, long>, PositionInfo>();
        /// <summary>
        /// Client code mapped to per-isin-id variation margin; the sum of the inner values is the
        /// portfolio's OpenPnL.
        /// </summary>
        private readonly Dictionary<string, Dictionary<long, decimal>> _accountsPosition = new Dictionary<string, Dictionary<long, decimal>>();
        /// <summary>
        /// Written by RegisterSecurity on the caller's thread and read by the handlers on the
        /// market data thread.
        /// </summary>
        private readonly SyncHashSet<Security> _subscribedSecurities = new SyncHashSet<Security>();
        /// <summary>
        /// Code prefixes loaded by FillIpCache and matched with StartsWith when a security is
        /// created.
        /// </summary>
        private readonly HashSet<string> _permittedIDs = new HashSet<string>();
        /// <summary>
        /// Securities whose code matched a prefix; only these feed quotes, trades and depth.
        /// </summary>
        private readonly HashSet<Security> _instruments = new HashSet<Security>();

        /// <summary>
        /// Builds futures depth from aggregated book rows; its output reaches MarketDepthsUpdate
        /// through the handler added in the constructor.
        /// </summary>
        private readonly DepthManager _futAggrStream = new DepthManager();
        /// <summary>
        /// Builds stock depth from both Mcx aggregated tables.
        /// </summary>
        private readonly MarketDepthAggregator _mcxAggrStream = new MarketDepthAggregator();
        /// <summary>
        /// Builds depth and trades from order log rows.
        /// </summary>
        private readonly TradeDepthFeed _futOrLogStream = new TradeDepthFeed();

        private bool _marketDataStreamEnabled;

        private bool _isConnected;

        /// <summary>
        /// Non-null exactly between Connect and Disconnect; Connect and Disconnect use it as the
        /// connected marker.
        /// </summary>
        private Thread _marketDataThread;
        private CancellationTokenSource _cancellationTokenSource;

        private PlazaClient _notificationSystem;

        private bool _isOnline;

        /// <summary>
        /// Time of the last Error raised by OnNotificationSystemError; starts at DateTime.MinValue.
        /// </summary>
        private DateTime _sentErrorAt;

        /// <summary>
        /// Handler process started or adopted in router mode.
        /// </summary>
        private Process _process;

        /// <summary>
        /// Guards the connected and online recomputation and the error throttle timestamp.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Keyed by ExtId, the id assigned by RegisterOrder or ModifyOrder and echoed in replicated
        /// order rows.
        /// </summary>
        private readonly Dictionary<long, Order> _orders = new Dictionary<long, Order>();
        private readonly Dictionary<long, MyTrade> _myTrades = new Dictionary<long, MyTrade>();

        /// <summary>
        /// Orders sent from here whose first replicated row has not been seen yet.
        /// </summary>
        private readonly SyncHashSet<Order> _priorOrders = new SyncHashSet<Order>();
        private readonly SyncHashSet<Portfolio> _priorPortfolios = new SyncHashSet<Portfolio>();

        /// <summary>
        /// Futures messages waiting for their security, keyed by isin id.
        /// </summary>
        private readonly Dictionary<long, List<Message>> _unresolvedInstrumentsMessages = new Dictionary<long, List<Message>>();
        /// <summary>
        /// Own-trade rows waiting for their order, keyed by order ExtId.
        /// </summary>
        private readonly Dictionary<long, List<Message>> _unresolvedmyTradesMessages = new Dictionary<long, List<Message>>();
        /// <summary>
        /// Own trades waiting for their position, keyed by (client code, isin id).
        /// </summary>
        private readonly Dictionary<Tuple<string, long>, List<MyTrade>> _skippedTrades = new Dictionary<Tuple<string, long>, List<MyTrade>>(); 

        /// <summary>
        /// Stock securities keyed by "code.board".
        /// </summary>
        private readonly Dictionary<string, Security> _securitiesExt = new Dictionary<string, Security>();
        private readonly Dictionary<string, List<Message>> _unresolvedExtMessages = new Dictionary<string, List<Message>>();

        /// <summary>
        /// Searches received while offline; accessed only under a lock on the list itself.
        /// </summary>
        private readonly List<SecurityFilter> _securityFilterBacklog = new List<SecurityFilter>();

        /// <summary>
        /// Source of the ExtIds given to outgoing orders.
        /// </summary>
        private readonly IdGenerator _idGenerator = new IdGenerator();
    }
}
