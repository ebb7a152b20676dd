/*
 * Hosts a Windows Forms chart control inside a WPF window and connects it to instrument data, the
 * shared feed registry and order entry. The constructor builds the markup controls, registers
 * callbacks with eventHub, with the chart's order placer, with the instrument (single-instrument
 * charts only) and with AppState.FeedRegistry. When a saved ChartWindowSetting is supplied, it
 * then restores window geometry, chart parameters, the trading panel and any linked tick, tape and
 * spread tape windows. Orders started from the chart travel from
 * ChartBox.OrderPlacer.OnCallOpenOrder into PlaceOrder. Trading-panel state lives partly in fields
 * such as chartTraderEnabled, selectedAccount and ocoGroup, and partly in the volume and TIF
 * controls.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
namespace TimeAndSales.Windows
{
    public sealed partial class ChartWindow : System.Windows.Window, IChartHost, OBVENO.Common.Logging.ILoggerSource, IChartHost2, SyveFen.Chartingg.IChart, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Readonly, so it can only be set in the constructor. It is set only when a WPF-style
        /// setting carries a non-null WindowPosition, and stays null in every other case.
        /// </summary>
        private readonly OBVENO.View.WindowPlacementPosition placementPosition;
        
        /// <summary>
        /// Null for a single-instrument chart. A non-null value switches the window into spread
        /// mode through isSpread.
        /// </summary>
        private readonly SyveFen.SpreadInstrument spreadInstrument;
        
        /// <summary>
        /// Created in the constructor after InitializeComponent and then placed as the Child of
        /// chartHost. Every chart parameter and trading setting read or written by this class goes
        /// through this instance.
        /// </summary>
        private readonly SyveFen.Chartingg.ChartControl.ChartBox chartBox;
        
        /// <summary>
        /// Fixed at construction as spreadInstrument != null. It decides which instrument events
        /// get handlers and which name is written to the log.
        /// </summary>
        private readonly bool isSpread;
        
        /// <summary>
        /// Assigned even in spread mode. The constructor hands it to chartBox.Instrument and to
        /// linked tick windows only on the saved-setting path.
        /// </summary>
        private SyveFen.Instrument instrument;
        
        private CustomStrategies.IStrategy strategy;
        
        /// <summary>
        /// Starts from the forDown constructor argument. A saved setting replaces it with
        /// windowSetting.IsContinious, so the argument only counts for a chart created without a
        /// setting.
        /// </summary>
        private bool fullInit;
        
        /// <summary>
        /// Restored from windowSetting.PanelsIsHidden just before UpdateToolBarVisibility is
        /// called.
        /// </summary>
        private bool compactMode;
        
        private bool isClosing;
        
        private int lastAskPrice;
        
        private int lastAskVolume;
        
        private int lastBidPrice;
        
        private int lastBidVolume;
        
        /// <summary>
        /// Mirrors chartBox.ChartTraderIsEnabled. Change it only through SetChartTraderEnabled so
        /// the window and the chart do not disagree.
        /// </summary>
        private bool chartTraderEnabled;
        
        private bool confirmationDisabled;
        
        private System.Action closedCallback;
        
        private OBVENO.DataFeedsCore.Security security;
        
        private OBVENO.DataFeedsCore.Portfolio portfolio;
        
        private bool isSubscribed;
        
        private System.Action onDisposed;
        
        /// <summary>
        /// This field and the internal controls after it are named elements of the window's markup,
        /// connected through IComponentConnector while InitializeComponent runs. They are null
        /// until then, which is why the constructor calls InitializeComponent before touching any
        /// of them.
        /// </summary>
        internal System.Windows.Forms.Integration.WindowsFormsHost chartHost;
        
        internal System.Windows.Controls.Primitives.ScrollBar chartScrollBar;
        
        internal System.Windows.Controls.Menu mainMenu;
        
        internal System.Windows.Controls.MenuItem fileMenuItem;
        
        internal System.Windows.Controls.MenuItem openMenuItem;
        
        internal System.Windows.Controls.MenuItem saveMenuItem;
        
        internal System.Windows.Controls.MenuItem viewMenuItem;
        
        internal System.Windows.Controls.MenuItem panelsMenuItem;
        
        internal System.Windows.Controls.MenuItem settingsMenuItem;
        
        internal System.Windows.Controls.MenuItem toolsMenuItem;
        
        internal System.Windows.Controls.MenuItem tapeMenuItem;
        
        internal System.Windows.Controls.MenuItem tickMenuItem;
        
        internal System.Windows.Controls.MenuItem depthMenuItem;
        
        internal System.Windows.Controls.MenuItem windowMenuItem;
        
        internal System.Windows.Controls.MenuItem helpMenuItem;
        
        internal System.Windows.Controls.MenuItem aboutMenuItem;
        
        internal System.Windows.Controls.MenuItem exitMenuItem;
        
        internal System.Windows.Controls.MenuItem layoutMenuItem;
        
        internal System.Windows.Controls.MenuItem templateMenuItem;
        
        internal System.Windows.Controls.MenuItem zoomMenuItem;
        
        internal System.Windows.Controls.MenuItem gridMenuItem;
        
        internal System.Windows.Controls.MenuItem colorMenuItem;
        
        internal System.Windows.Controls.MenuItem fontMenuItem;
        
        internal System.Windows.Controls.MenuItem alertMenuItem;
        
        internal System.Windows.Controls.MenuItem soundMenuItem;
        
        internal System.Windows.Controls.MenuItem exportMenuItem;
        
        internal System.Windows.Controls.MenuItem importMenuItem;
        
        internal System.Windows.Controls.MenuItem printMenuItem;
        
        internal System.Windows.Controls.ToolBarTray toolBarTray;
        
        internal System.Windows.Controls.Menu toolBarMenu;
        
        internal System.Windows.Controls.ComboBox instrumentComboBox;
        
        internal System.Windows.Controls.RadioButton buyModeRadio;
        
        internal System.Windows.Controls.RadioButton clusterBidAskRadio;
        
        internal System.Windows.Controls.RadioButton clusterDeltaRadio;
        
        internal System.Windows.Controls.RadioButton clusterVolumeRadio;
        
        internal System.Windows.Controls.RadioButton histogramOffRadio;
        
        internal System.Windows.Controls.CheckBox opacityCheck;
        
        internal System.Windows.Controls.CheckBox mouseTextCheck;
        
        internal System.Windows.Controls.CheckBox showGridCheckBox;
        
        internal System.Windows.Controls.MenuItem tradingMenuItem;
        
        internal System.Windows.Controls.Image buyIcon;
        
        internal System.Windows.Controls.Image sellIcon;
        
        internal System.Windows.Controls.MenuItem orderMenuItem;
        
        internal Xceed.Wpf.Toolkit.IntegerUpDown scaleUpDown;
        
        internal System.Windows.Controls.CheckBox autoCloseCheckBox;
        
        internal System.Windows.Controls.MenuItem stopLossMenuItem;
        
        internal System.Windows.Controls.MenuItem takeProfitMenuItem;
        
        internal System.Windows.Controls.MenuItem breakEvenMenuItem;
        
        internal System.Windows.Controls.MenuItem trailingMenuItem;
        
        internal System.Windows.Controls.MenuItem ocoMenuItem;
        
        internal System.Windows.Controls.MenuItem bracketMenuItem;
        
        internal System.Windows.Controls.MenuItem reverseMenuItem;
        
        internal System.Windows.Controls.MenuItem flattenMenuItem;
        
        internal System.Windows.Controls.MenuItem cancelMenuItem;
        
        /// <summary>
        /// Collapsed by default in the constructor. It is made visible only when a restored setting
        /// turns the chart trader on.
        /// </summary>
        internal System.Windows.Controls.Grid chartTraderGrid;
        
        internal DesigningCanvas orderPanel;
        
        internal System.Windows.Controls.MenuItem tradingPanelMenuItem;
        
        internal System.Windows.Controls.Button buyButton;
        
        internal System.Windows.Controls.Button sellButton;
        
        internal System.Windows.Controls.Button closeButton;
        
        internal System.Windows.Controls.Button reverseButton;
        
        internal System.Windows.Controls.Button flattenButton;
        
        internal System.Windows.Controls.Button cancelAllButton;
        
        internal System.Windows.Controls.Button cancelBuyButton;
        
        internal System.Windows.Controls.Button cancelSellButton;
        
        internal System.Windows.Controls.Button moveStopButton;
        
        internal System.Windows.Controls.Button moveTargetButton;
        
        internal System.Windows.Controls.Button applyButton;
        
        internal System.Windows.Controls.Label bidLabel;
        
        internal System.Windows.Controls.Label askLabel;
        
        internal TraderPanel spreadTraderPanel;
        
        internal TraderPanel depthTraderPanel;
        
        internal TraderPanel domTraderPanel;
        
        internal System.Windows.Controls.Grid accountGrid;
        
        internal System.Windows.Shapes.Rectangle separatorRectangle;
        
        internal System.Windows.Controls.Label accountLabel;
        
        internal System.Windows.Controls.Label volumeLabel;
        
        internal System.Windows.Controls.ComboBox accountComboBox;
        
        internal Xceed.Wpf.Toolkit.IntegerUpDown volumeUpDown;
        
        internal System.Windows.Controls.Label tifLabel;
        
        internal System.Windows.Controls.Label ocoLabel;
        
        internal System.Windows.Controls.ComboBox tifComboBox;
        
        /// <summary>
        /// Its Text is restored in the same statement as the ocoGroup field, so both start with the
        /// saved value.
        /// </summary>
        internal Xceed.Wpf.Toolkit.WatermarkTextBox ocoGroupBox;
        
        internal System.Windows.Controls.Grid orderTypeGrid;
        
        internal System.Windows.Controls.Label orderTypeLabel;
        
        internal System.Windows.Controls.ComboBox orderTypeComboBox;
        
        internal System.Windows.Controls.GroupBox settingsGroupBox;
        
        internal ToggleSwitch.HorizontalToggleSwitch activeToggle;
        
        internal System.Windows.Controls.Grid propertyGridPanel;
        
        internal System.Windows.Controls.TabControl mainTabs;
        
        internal System.Windows.Controls.TabItem generalTab;
        
        internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid generalPropertyGrid;
        
        internal System.Windows.Controls.WrapPanel buttonPanel;
        
        internal System.Windows.Controls.Button okButton;
        
        internal System.Windows.Controls.Button cancelOptionsButton;
        
        internal System.Windows.Controls.TabItem displayTab;
        
        internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid clusterPropertyGrid;
        
        internal System.Windows.Controls.TabItem advancedTab;
        
        internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid advancedPropertyGrid;
        
        internal System.Windows.Controls.Button applyOptionsButton;
        
        private bool isInitialized;
        
        /// <summary>
        /// Null until SetPortfolios is called. It is separate from the portfolios list field below,
        /// which is initialised to an empty list.
        /// </summary>
        private System.Collections.Generic.List<OBVENO.DataFeedsCore.Portfolio> portfolioList;
        
        private SyveFen.ChartTemplate template;
        
        private static System.Func<SyveFen.Candle, string> candleTextSelector;
        
        private readonly System.Collections.Generic.List<CustomStrategies.IStrategy> strategies = new System.Collections.Generic.List<CustomStrategies.IStrategy>();
        
        /// <summary>
        /// Two-level lookup from portfolio to security to strategy. Dictionary keys allow only one
        /// strategy for any given portfolio and security pair.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<OBVENO.DataFeedsCore.Portfolio, System.Collections.Generic.Dictionary<OBVENO.DataFeedsCore.Security, CustomStrategies.IStrategy>> strategiesByPortfolio = new System.Collections.Generic.Dictionary<OBVENO.DataFeedsCore.Portfolio, System.Collections.Generic.Dictionary<OBVENO.DataFeedsCore.Security, CustomStrategies.IStrategy>>();
        
        private readonly System.Collections.Generic.List<CustomStrategies.IStrategy> pendingStrategies = new System.Collections.Generic.List<CustomStrategies.IStrategy>();
        
        /// <summary>
        /// Receives three OrderCommand callbacks in the constructor, through bsf, bsb and bsd,
        /// before the chart control exists.
        /// </summary>
        private readonly HotkeyHandler eventHub = new HotkeyHandler();
        
        /// <summary>
        /// The starting caption text comes from StringTable.aba, not from a literal.
        /// </summary>
        private string title = StringTable.aba(-1745239451);
        
        private string selectedAccount = string.Empty;
        
        /// <summary>
        /// This list and the two after it track linked windows opened while restoring a saved
        /// setting. Each window added to them first increments chartBox.CountOpenedWindows.
        /// </summary>
        private readonly System.Collections.Generic.List<TickWindow> tickWindows = new System.Collections.Generic.List<TickWindow>();
        
        private readonly System.Collections.Generic.List<TapeWindow> tapeWindows = new System.Collections.Generic.List<TapeWindow>();
        
        private readonly System.Collections.Generic.List<SpreadTapeWindow> spreadTapeWindows = new System.Collections.Generic.List<SpreadTapeWindow>();
        
        /// <summary>
        /// A Windows Forms menu, matching the Windows Forms chart it serves. The item fields below
        /// are created here with empty text, except contextTitleItem, whose text comes from
        /// StringTable.aba.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenu = new System.Windows.Forms.ContextMenuStrip();
        
        private System.Windows.Forms.ToolStripMenuItem contextTitleItem = new System.Windows.Forms.ToolStripMenuItem(StringTable.aba(-1745238864));
        
        private System.Windows.Forms.ToolStripSeparator contextSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        
        private System.Windows.Forms.ToolStripMenuItem contextNewTapeItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextNewTickItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextNewDepthItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextNewSpreadItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextBuyItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextSellItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextCloseItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextReverseItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextFlattenItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextCancelAllItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextCancelBuyItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextCancelSellItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextMoveStopItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextMoveTargetItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextPanelsItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextSettingsItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextZoomItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextColorItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextFontItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextAlertItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextSoundItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextExportItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextImportItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextPrintItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextTrailingItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextBreakEvenItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextStopLossItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextTakeProfitItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextOcoItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextBracketItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextReverseOrderItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextFlattenOrderItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripSeparator contextSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        
        private System.Windows.Forms.ToolStripMenuItem contextCloseAllItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripSeparator contextSeparator3 = new System.Windows.Forms.ToolStripSeparator();
        
        private System.Windows.Forms.ToolStripSeparator contextSeparator4 = new System.Windows.Forms.ToolStripSeparator();
        
        private System.Windows.Forms.ToolStripMenuItem contextOptionsItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextAboutItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextHelpItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextExitItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripSeparator contextSeparator5 = new System.Windows.Forms.ToolStripSeparator();
        
        private System.Windows.Forms.ToolStripMenuItem contextLayoutItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextTemplateItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextSaveItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextOpenItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripSeparator contextSeparator6 = new System.Windows.Forms.ToolStripSeparator();
        
        private System.Windows.Forms.ToolStripMenuItem contextRefreshItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextResetItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextPinItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextUnpinItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripSeparator contextSeparator7 = new System.Windows.Forms.ToolStripSeparator();
        
        private System.Windows.Forms.ToolStripMenuItem contextLockItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextUnlockItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextHideItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextShowItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextMinimizeItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem buyOrderItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private System.Windows.Forms.ToolStripMenuItem contextDetachItem = new System.Windows.Forms.ToolStripMenuItem();
        
        private string displayName = string.Empty;
        
        private System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> orders = new System.Collections.Generic.List<OBVENO.DataFeedsCore.Order>();
        
        private System.Collections.Generic.List<OBVENO.DataFeedsCore.Portfolio> portfolios = new System.Collections.Generic.List<OBVENO.DataFeedsCore.Portfolio>();
        
        /// <summary>
        /// Starts at one contract or unit until something changes it.
        /// </summary>
        private int defaultQuantity = 1;
        
        /// <summary>
        /// New orders default to good-till-cancel unless this value is changed.
        /// </summary>
        private ExpirationMode expiryType = ExpirationMode.GoodTillCancel;
        
        private string ocoGroup = string.Empty;
        
        /// <summary>
        /// Starts as an empty Position object, not null, so reads before any position arrives get a
        /// real object.
        /// </summary>
        private OBVENO.DataFeedsCore.Position currentPosition = new OBVENO.DataFeedsCore.Position();
        
        /// <summary>
        /// default(DateTime) is DateTime.MinValue, so any real timestamp compares as later than the
        /// initial value.
        /// </summary>
        private System.DateTime lastRefreshTime = default(System.DateTime);
        
        /// <summary>
        /// P/Invoke into user32 that applies a WINDOWPLACEMENT to a native window handle. The
        /// struct is passed by reference as input only, and the Win32 BOOL result is marshalled to
        /// a .NET bool.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint="SetWindowPlacement")]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Bool)]
        private static extern bool SetWindowPlacement(System.IntPtr hWnd, [System.Runtime.InteropServices.InAttribute()] ref OBVENO.View.WINDOWPLACEMENT lpwndpl);
        
        /// <summary>
        /// P/Invoke into user32 that fills a WINDOWPLACEMENT for a native window handle through the
        /// out parameter. The Win32 BOOL result is marshalled to a .NET bool.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint="GetWindowPlacement")]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Bool)]
        private static extern bool GetWindowPlacement(System.IntPtr hWnd, out OBVENO.View.WINDOWPLACEMENT lpwndpl);
        
        /// <summary>
        /// windowSetting may be null, which gives a new chart with default layout. forDown only
        /// seeds fullInit, and a non-null setting overrides it.
        /// </summary>
        public ChartWindow(SyveFen.Instrument instrument, SyveFen.SpreadInstrument spreadInstrument, SyveFen.ChartWindowSetting windowSetting, bool forDown) {
            try {
                // Must come first, because every following step reads or changes controls that
                // exist only after the markup is loaded.
                this.InitializeComponent();
                this.DataContext = this;
                // Spread charts hide the toolbar menu. Only the constructor argument decides this,
                // since the spreadInstrument field has not been assigned yet.
                if ((spreadInstrument != null)) {
                    this.toolBarMenu.Visibility = System.Windows.Visibility.Collapsed;
                }
                this.BuildContextMenu();
                // The trading grid starts hidden. Only the restore path below can make it visible
                // again.
                this.chartTraderGrid.Visibility = System.Windows.Visibility.Collapsed;
                // The order of these three registrations mirrors the three distinct eventHub entry
                // points. Each one hands over a different OrderCommand handler.
                this.eventHub.bsf(new System.Action<OrderCommand>(this.ExecuteCommand));
                this.eventHub.bsb(new System.Action<OrderCommand>(this.EnableFastOrderEntry));
                this.eventHub.bsd(new System.Action<OrderCommand>(this.DisableFastOrderEntry));
                this.DataContext = this;
                this.chartBox = new SyveFen.Chartingg.ChartControl.ChartBox();
                // Orders requested on the chart are logged with volume, order type and direction,
                // then forwarded to PlaceOrder. The last two arguments are always null and an
                // empty string. For example, a request for 3 units becomes PlaceOrder(direction,
                // orderType, 3, null, "").
                this.chartBox.OrderPlacer.OnCallOpenOrder += new System.Action<int, OBVENO.DataFeedsCore.OrderDirections, OBVENO.DataFeedsCore.OrderTypes>(((volume, direction, orderType) => {
                    OBVENO.Common.Logging.LoggerHelper.LogInfo(this, string.Concat(new object[] {
                            StringTable.aba(-1745234971), volume, StringTable.aba(-1745239876), orderType, StringTable.aba(-1745239876), direction}), new object[0]);
                    this.PlaceOrder(direction, orderType, volume, null, string.Empty);
                }));
                // Switching chart trading on or off calls RefreshAsync with the new bool state.
                this.chartBox.TradingFromChartStateChanged += new System.Action<bool>(this.RefreshAsync);
                this.propertyGridPanel.Visibility = System.Windows.Visibility.Collapsed;
                // Placing chartBox in the WindowsFormsHost is what makes the Windows Forms chart
                // render inside this WPF window.
                this.chartHost.Child = this.chartBox;
                // When the pointer leaves the chart while this window is active, focus is handed
                // back to the WPF window. Any exception from Focus is swallowed so mouse movement
                // cannot end in an exception.
                this.chartBox.MouseLeave += new System.EventHandler(((o, args) => {
                    try {
                        if (this.IsActive) {
                            this.Focus();
                        }
                    }
                    catch {
                    }
                }));
                this.chartBox.MouseEnter += new System.EventHandler(this.FocusChartIfActive);
                this.fullInit = forDown;
                this.spreadInstrument = spreadInstrument;
                this.isSpread = (spreadInstrument != null);
                this.instrument = instrument;
                // Logs the spread's name in spread mode, otherwise the instrument's name. In
                // spread mode the instrument is not dereferenced here, so it may be null at this
                // point.
                OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "Resetting chart for:", new object[] {
                        (this.isSpread ? this.spreadInstrument.Name : instrument.Name)});
                // Spread charts subscribe only to BestBidAskUpdated. Depth updates and security
                // arrival are wired only for single-instrument charts.
                if (this.isSpread) {
                    this.spreadInstrument.BestBidAskUpdated += new System.Action<int, int>(((p, s) => {
                    }));
                }
                else {
                    this.instrument.OnNewDepthData += new DepthDataHandler(this.UpdateDepthLabels);
                    this.instrument.SecurityReceived += new System.Action<SyveFen.Instrument, OBVENO.DataFeedsCore.Security, OBVENO.DataFeedsCore.IDataFeedConnector>(this.OnSecurityReceived);
                }
                this.Icon = MainWindow.LoadIconFrame();
                // From here on the shared FeedRegistry holds references to this window's handlers,
                // covering securities, connection changes, positions, orders, portfolios and own
                // trades.
                AppState.FeedRegistry.NewSecurities += new System.Action<System.Collections.Generic.IEnumerable<OBVENO.DataFeedsCore.Security>>(this.OnSecuritiesChanged);
                // OnConnectionChanged is registered twice, through gop and then gor, so one
                // handler serves both registry callbacks.
                AppState.FeedRegistry.gop(new System.Action<OBVENO.DataFeedsCore.IDataFeedConnector>(this.OnConnectionChanged));
                AppState.FeedRegistry.gor(new System.Action<OBVENO.DataFeedsCore.IDataFeedConnector>(this.OnConnectionChanged));
                // Changed positions and new positions both go to the same ReceivePositions
                // handler.
                AppState.FeedRegistry.PositionsChanged += new System.Action<System.Collections.Generic.IEnumerable<OBVENO.DataFeedsCore.Position>>(this.ReceivePositions);
                AppState.FeedRegistry.NewPositions += new System.Action<System.Collections.Generic.IEnumerable<OBVENO.DataFeedsCore.Position>>(this.ReceivePositions);
                AppState.FeedRegistry.OrderChanged += new System.Action<OBVENO.DataFeedsCore.Order>(this.faz);
                AppState.FeedRegistry.NewOrders += new System.Action<System.Collections.Generic.IEnumerable<OBVENO.DataFeedsCore.Order>>(this.ReceiveOrders);
                // The incoming portfolio list and this window are stored in a new PortfolioUpdate
                // as fdz and fdy. Its fea method is then handed to GuiAsync together with this
                // window's Dispatcher.
                AppState.FeedRegistry.NewPortfolios += new System.Action<System.Collections.Generic.IEnumerable<OBVENO.DataFeedsCore.Portfolio>>(((p) => {
                    PortfolioUpdate update = new PortfolioUpdate();
                    update.fdz = p;
                    update.fdy = this;
                    OBVENO.Common.Extensions.GuiAsync(this.Dispatcher, new System.Action(update.fea));
                }));
                AppState.FeedRegistry.NewMyTrades += new System.Action<System.Collections.Generic.IEnumerable<OBVENO.DataFeedsCore.MyTrade>>(this.FilterMyTrades);
                // Called once directly, with null as the connector, after every subscription is in
                // place and before any saved setting is applied.
                this.OnConnectionChanged(null);
                // Sets the caption from the main window's layout name. A saved setting replaces it
                // again a few lines below.
                this.SetCaptionText(MainWindow.layoutName);
                if ((windowSetting != null)) {
                    this.chartBox.ChartScale = windowSetting.template.ChartScale;
                    this.chartBox.ScaleByLowerValue = windowSetting.template.ScaleByLowerValue;
                    // SetChartTraderEnabled updates both the field and chartBox. The grid is shown
                    // only when the restored flag is true and stays collapsed otherwise.
                    this.SetChartTraderEnabled(windowSetting.ChartTraderIsEnabled);
                    if (this.IsChartTraderEnabled()) {
                        this.chartTraderGrid.Visibility = System.Windows.Visibility.Visible;
                    }
                    this.selectedAccount = windowSetting.SelectedAccount;
                    this.volumeUpDown.Value = windowSetting.Volume;
                    this.tifComboBox.SelectedIndex = windowSetting.TIF;
                    // Chained assignment: the text box gets the saved OCO group first, and the
                    // same string is then stored in ocoGroup.
                    this.ocoGroup = this.ocoGroupBox.Text = windowSetting.OCOGroup;
                    this.fullInit = windowSetting.IsContinious;
                    this.SetCaptionText(windowSetting.LayoutName);
                    // Older settings store position as location and size with a Windows Forms
                    // window state. Maximized and Minimized are mapped to the WPF states, and any
                    // other state leaves the WPF default in place.
                    if (!windowSetting.IsWPFSetting) {
                        this.Top = windowSetting.location.Y;
                        this.Left = windowSetting.location.X;
                        this.Width = windowSetting.size.Width;
                        this.Height = windowSetting.size.Height;
                        if ((windowSetting.State == System.Windows.Forms.FormWindowState.Maximized)) {
                            this.WindowState = System.Windows.WindowState.Maximized;
                        }
                        if ((windowSetting.State == System.Windows.Forms.FormWindowState.Minimized)) {
                            this.WindowState = System.Windows.WindowState.Minimized;
                        }
                    }
                    else {
                        // A WPF setting with a stored WindowPosition keeps it in placementPosition
                        // and skips the explicit state, position and size below. Those five values
                        // apply only when WindowPosition is null.
                        if ((windowSetting.WindowPosition != null)) {
                            this.placementPosition = windowSetting.WindowPosition;
                        }
                        else {
                            this.WindowState = windowSetting.ChartWindowState;
                            this.Left = windowSetting.Left;
                            this.Top = windowSetting.Top;
                            this.Width = windowSetting.WindowWidth;
                            this.Height = windowSetting.WindowHeight;
                        }
                    }
                    // The chart parameters are copied one to one from the setting. Each one
                    // depends on its own assignment here.
                    this.chartBox.OrderFlowFilter = windowSetting.OrderFlowFilter;
                    this.chartBox.CumulativeTradesFilter = windowSetting.CumulativeTradesFilter;
                    this.chartBox.MaxCumulativeTradesFilter = windowSetting.MaxCumulativeTradesFilter;
                    this.chartBox.ШиринаБаров = windowSetting.Width;
                    this.chartBox.MinuteInterval = windowSetting.MinuteInterval;
                    this.chartBox.ChartType = windowSetting.ChartType;
                    this.chartBox.TickPeriod = windowSetting.TickPeriod;
                    this.chartBox.RangePeriod = windowSetting.RangePeriod;
                    this.chartBox.DaysToLoad = windowSetting.DaysToLoad;
                    // Only an end date with a year after 2001 turns the chart into a historical
                    // one. A default DateTime (year 1) fails this test, so Historical and Enddate
                    // stay untouched and the chart remains live.
                    if ((windowSetting.EndDate.Year > 2001)) {
                        this.chartBox.Historical = true;
                        this.chartBox.Enddate = windowSetting.EndDate;
                    }
                    this.chartBox.SecondsBarsValue = windowSetting.SecondsBarsPeriod;
                    this.chartBox.VolumePeriod = windowSetting.VolumePeriod;
                    this.chartBox.CustomMinuteInterval = windowSetting.CustomMinutesInterval;
                    this.chartBox.DeltaPeriod = windowSetting.DeltaPeriod;
                    this.chartBox.ReversalBarsProveValue = windowSetting.ReversalBarsProveValue;
                    this.chartBox.ReversalBarsValue = windowSetting.ReversalBarsValue;
                    this.chartBox.OpenOffset = windowSetting.OpenOffset;
                    this.chartBox.TickTrend = windowSetting.TickTrend;
                    this.chartBox.TickReversal = windowSetting.TickReversal;
                    this.chartBox.DrawingObjects = windowSetting.DrawingObjectses;
                    // The template is applied after the individual chart parameters, and before
                    // the compact-mode flag and toolbar visibility.
                    this.ChartTemplate = windowSetting.template;
                    this.compactMode = windowSetting.PanelsIsHidden;
                    this.UpdateToolBarVisibility();
                    // Restores the order panel's own layout from the saved canvas data.
                    this.orderPanel.LoadSettings(windowSetting.Canvas);
                    // Any exception in this block stops the remaining restores, including later
                    // linked windows, without failing construction. Windows already opened stay
                    // open and tracked.
                    try {
                        // chartBox.Instrument is assigned only on this saved-setting path.
                        this.chartBox.Instrument = this.instrument;
                        // Each tick window is counted, created from the instrument and its
                        // setting, shown, linked to chartBox, then tracked. For example, two saved
                        // tick settings raise CountOpenedWindows by 2.
                        foreach (SyveFen.TickWindowSetting setting in windowSetting.LinkedTickClusters) {
                            this.chartBox.CountOpenedWindows++;
                            var w = new TickWindow(this.instrument, setting);
                            w.Show();
                            w.LinkToChart(this.chartBox);
                            tickWindows.Add(w);
                        }
                        // Tape windows receive chartBox through their constructor instead of a
                        // separate LinkToChart call.
                        foreach (SyveFen.TapeWindowSetting setting in windowSetting.LinkedTapes) {
                            this.chartBox.CountOpenedWindows++;
                            var t = new TapeWindow(this.chartBox, setting);
                            t.Show();
                            tapeWindows.Add(t);
                        }
                        foreach (SyveFen.SpreadTapeWindowSettings setting in windowSetting.LinkedSpreadTapes) {
                            this.chartBox.CountOpenedWindows++;
                            var st = new SpreadTapeWindow(this.chartBox, setting);
                            st.Show();
                            spreadTapeWindows.Add(st);
                        }
                    }
                    catch {
                    }
                }
                // Runs on both paths. Any merged dictionaries are removed and replaced with the
                // single WhiteTheme dictionary loaded by relative URI.
                this.Resources.MergedDictionaries.Clear();
                System.Windows.ResourceDictionary dict = new System.Windows.ResourceDictionary();
                dict.Source = new System.Uri("/OBVENO Indicators;component/Windows/ColorThemes/WhiteTheme.xaml", System.UriKind.Relative);
                this.Resources.MergedDictionaries.Add(dict);
            }
            catch {
                // Rethrows the original exception unchanged, so a failed construction reaches the
                // caller with its stack trace.
                throw;
            }
        }
        
        /// <summary>
        /// Returns the stored reference itself, or null if SetPortfolios was never called.
        /// </summary>
        public System.Collections.Generic.List<OBVENO.DataFeedsCore.Portfolio> GetPortfolios() {
            return this.portfolioList;
        }
        
        /// <summary>
        /// Stores the caller's list reference, so later changes the caller makes to that list are
        /// seen through GetPortfolios.
        /// </summary>
        public void SetPortfolios(System.Collections.Generic.List<OBVENO.DataFeedsCore.Portfolio> list) {
            this.portfolioList = list;
        }
        
        /// <summary>
        /// Reads the window's own flag, not chartBox, so it relies on SetChartTraderEnabled keeping
        /// the two equal.
        /// </summary>
        private bool IsChartTraderEnabled() {
            return this.chartTraderEnabled;
        }
        
        /// <summary>
        /// The only place that writes the flag. It updates this window and the chart in the same
        /// step.
        /// </summary>
        private void SetChartTraderEnabled(bool enabled) {
            this.chartTraderEnabled = enabled;
            this.chartBox.ChartTraderIsEnabled = enabled;
        }
        
        /// <summary>
        /// True only when the chart's trading settings select StopLimit. Every other stop mode
        /// returns false.
        /// </summary>
        private bool IsStopLimitMode() {
            return this.chartBox.TradingSettings.StopMode == SyveFen.ChartTradingSettings.StopOrderMode.StopLimit;
        }
        
        /// <summary>
        /// Passes through the slippage value held in chartBox.TradingSettings, unchanged and in
        /// that setting's own units.
        /// </summary>
        private int GetSlippage() {
            return this.chartBox.TradingSettings.Slippage;
        }
    }
}
