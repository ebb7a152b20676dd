using System.Linq;
using OBVENO.Common;
using OBVENO.DataFeedsCore;

namespace TimeAndSales.Windows {
    
    
    /// <summary>
    /// ChartWindow
    /// </summary>
    public sealed partial class ChartWindow : System.Windows.Window, IChartHost, OBVENO.Common.Logging.ILoggerSource, IChartHost2, SyveFen.Chartingg.IChart, System.Windows.Markup.IComponentConnector {
        
        
        public SyveFen.ChartWindowSetting GetSettings() {
            
            this.chartBox.SynchronizePanelsAndObjects();
            
            SyveFen.ChartTemplate template = this.chartBox.GetTemplate();
            
            string instrument = string.Empty;
            
            if ((this.instrument != null)) {
                
                instrument = this.instrument.Name;
            }
            
            System.IntPtr oWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            
            OBVENO.View.WINDOWPLACEMENT placement = new OBVENO.View.WINDOWPLACEMENT();
            
            GetWindowPlacement(oWindowHandle, out placement);
            
            SyveFen.ChartWindowSetting settings = new SyveFen.ChartWindowSetting();
            
            settings.ChartTraderIsEnabled = this.IsChartTraderEnabled();
            
            settings.SelectedAccount = this.accountComboBox.Text;
            
            settings.Volume = this.defaultQuantity;
            
            settings.TIF = this.tifComboBox.SelectedIndex;
            
            settings.OCOGroup = this.ocoGroup;
            
            settings.IsWPFSetting = true;
            
            settings.IsContinious = this.chartBox._isContinious;
            
            settings.PanelsIsHidden = this.compactMode;
            
            settings.LayoutName = this.GetCaptionText();
            
            settings.DrawingObjectses = this.chartBox.DrawingObjects;
            
            settings.ChartWindowState = this.WindowState;
            
            settings.ChartType = this.chartBox.ChartType;
            
            settings.Left = this.Left;
            
            settings.Top = this.Top;
            
            settings.MinuteInterval = this.chartBox.MinuteInterval;
            
            settings.RangePeriod = this.chartBox.RangePeriod;
            
            settings.WindowWidth = this.Width;
            
            settings.WindowHeight = this.Height;
            
            settings.template = template;
            
            settings.TickPeriod = this.chartBox.TickPeriod;
            
            settings.Width = this.chartBox.ШиринаБаров;
            
            settings.instrument = instrument;
            
            settings.DaysToLoad = this.chartBox.DaysToLoad;
            
            settings.DeltaPeriod = this.chartBox.DeltaPeriod;
            
            settings.OrderFlowFilter = this.chartBox.OrderFlowFilter;
            
            settings.CumulativeTradesFilter = this.chartBox.CumulativeTradesFilter;
            
            settings.MaxCumulativeTradesFilter = this.chartBox.MaxCumulativeTradesFilter;
            
            settings.VolumePeriod = this.chartBox.VolumePeriod;
            
            settings.CustomMinutesInterval = this.chartBox.CustomMinuteInterval;
            
            settings.SecondsBarsPeriod = this.chartBox.SecondsBarsValue;
            
            settings.ReversalBarsProveValue = this.chartBox.ReversalBarsProveValue;
            
            settings.ReversalBarsValue = this.chartBox.ReversalBarsValue;
            
            settings.OpenOffset = this.chartBox.OpenOffset;
            
            settings.TickTrend = this.chartBox.TickTrend;
            
            settings.TickReversal = this.chartBox.TickReversal;
            
            settings.Canvas = this.orderPanel.GetCanvas();
            
            foreach (TickWindow tickcluster in this.tickWindows) {
                
                settings.LinkedTickClusters.Add(tickcluster.GetSettings());
            }
            
            foreach (SpreadTapeWindow spreadtape in this.spreadTapeWindows) {
                
                settings.LinkedSpreadTapes.Add(spreadtape.GetWindowSettings());
            }
            
            foreach (TapeWindow tape in this.tapeWindows) {
                
                settings.LinkedTapes.Add(tape.GetSettings());
            }
            
            if (this.isSpread) {
                
                settings.SpreadSettings = this.spreadInstrument.Settings;
            }
            
            if ((this.WindowState != System.Windows.WindowState.Minimized)) {
                
                settings.WindowPosition = new OBVENO.View.WindowPlacementPosition {
                    Placement = placement,
                };
            }
            
            settings.EndDate = this.chartBox.Historical ? this.chartBox.Enddate : new System.DateTime(2000, 1, 1);
            
            return settings;
        }
        
        
        public bool LinkedModeSelectorVisibility {
            get {
                
                return this.tradingMenuItem.Visibility == System.Windows.Visibility.Visible;
            }
            set {
                
                this.tradingMenuItem.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        
        
        public bool OnTop {
            get {
                
                return this.Topmost;
            }
            set {
                
                this.Topmost = value;
            }
        }
        
        
        public SyveFen.ChartTemplate ChartTemplate {
            get {
                
                return this.template;
            }
            set {
                
                this.template = value;
            }
        }
        
        
        public string Caption {
            get {
                
                return this.displayName;
            }
            set {
                
                this.displayName = value;
                
                this.Title = value;
                
                this.onDisposed.SafeInvoke();
            }
        }
        
        
        public string GetCaptionText() {
            
            return this.title;
        }
        
        
        public void SetCaptionText(string value) {
            
            this.title = value;
        }
        
        
        public bool isDisposed {
            get {
                
                return this.isClosing;
            }
        }
        
        
        public int TopPosition {
            get {
                
                return ((int)(this.Top));
            }
        }
        
        
        public int LeftPosition {
            get {
                
                return ((int)(this.Left));
            }
        }
        
        
        public event System.Action OnClosing {
            add {
                
                System.Action snapshot = closedCallback;
                System.Action previous;
                do {
                    previous = snapshot;
                    snapshot = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.closedCallback, ((System.Action)(System.Delegate.Combine(previous, value))), previous);
                }
                while ((snapshot != previous));
            }
            remove {
                
                System.Action snapshot = closedCallback;
                System.Action previous;
                do {
                    previous = snapshot;
                    snapshot = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.closedCallback, ((System.Action)(System.Delegate.Remove(previous, value))), previous);
                }
                while ((snapshot != previous));
            }
        }
        
        
        private void UpdateClustersVisibility(SyveFen.BarsType type) {
            
            try {
                
                if ((type == SyveFen.BarsType.Clusters)) {
                    
                    this.mainMenu.Visibility = System.Windows.Visibility.Visible;
                }
                else {
                    
                    this.mainMenu.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (System.Exception) {
            }
        }
        
        
        public void SetInstrument(SyveFen.Instrument instr, bool _continious) {
            
            try {
                
                try {
                    
                    this.instrument.OnNewDepthData -= new DepthDataHandler(this.UpdateDepthLabels);
                    
                    this.instrument.SecurityReceived -= new System.Action<SyveFen.Instrument, OBVENO.DataFeedsCore.Security, OBVENO.DataFeedsCore.IDataFeedConnector>(this.OnSecurityReceived);
                }
                catch (System.Exception) {
                }
                
                this.instrument = instr;
                
                this.instrument.OnNewDepthData += new DepthDataHandler(this.UpdateDepthLabels);
                
                this.instrument.SecurityReceived += new System.Action<SyveFen.Instrument, OBVENO.DataFeedsCore.Security, OBVENO.DataFeedsCore.IDataFeedConnector>(this.OnSecurityReceived);
                
                this.fullInit = _continious;
                
                if ((this.instrument != null)) {
                    
                    if ((this.instrument.Subscribed == false)) {
                        
                        AppState.AccessState.SubscribeInstrument(this.instrument.Id);
                    }
                }
                
                if (((AppState.AlwaysReinitialize == false) 
                            && (this.chartBox.Instrument == this.instrument))) {
                    
                    return;
                }
                
                this.DisableMenus();
                
                this.chartBox.Init(this.instrument, this.spreadInstrument, this, this.fullInit);
                
                this.chartBox.Historical = false;
                
                try {
                    
                    this.ReloadInstrumentState(this.instrument);
                    
                    this.orders = new System.Collections.Generic.List<OBVENO.DataFeedsCore.Order>(AppState.FeedRegistry.Orders);
                    
                    this.ReceiveOrders(this.orders);
                    
                    this.ReceivePositions(AppState.FeedRegistry.Positions);
                    
                    this.RefreshMyTrades();
                    
                    System.Collections.Generic.IEnumerable<CustomStrategies.IStrategy> bqe = this.strategies.Where(bid => (bid.Portfolio == this.portfolio) 
                                && (bid.Security == this.security));
                    
                    while ((this.orderTypeComboBox.Items.Count > 2)) {
                        
                        this.orderTypeComboBox.Items.RemoveAt((this.orderTypeComboBox.Items.Count - 1));
                    }
                    
                    foreach (CustomStrategies.IStrategy strategy in bqe) {
                        
                        this.orderTypeComboBox.Items.Add(strategy);
                    }
                    
                    if (((this.portfolio != null) 
                                && (this.security != null))) {
                        
                        if ((this.strategiesByPortfolio.ContainsKey(this.portfolio) 
                                    && this.strategiesByPortfolio[this.portfolio].ContainsKey(this.security))) {
                            
                            this.orderTypeComboBox.SelectedItem = this.strategiesByPortfolio[this.portfolio][this.security];
                        }
                        else {
                            
                            this.orderTypeComboBox.SelectedIndex = 0;
                        }
                    }
                }
                catch (System.Exception) {
                }
                
                foreach (TickWindow thisTickCluster in this.tickWindows) {
                    
                    thisTickCluster.SetInstrument(instr, _continious);
                }
                
                foreach (SpreadTapeWindow spreadTape in this.spreadTapeWindows) {
                    
                    spreadTape.SetInstrument(instr, _continious);
                }
                
                foreach (TapeWindow tape in this.tapeWindows) {
                    
                    tape.SetInstrument(instr, _continious);
                }
            }
            catch (System.Exception) {
            }
        }
        
        
        private void OnSecurityReceived(SyveFen.Instrument receivedInstrument, OBVENO.DataFeedsCore.Security receivedSecurity, OBVENO.DataFeedsCore.IDataFeedConnector connector) {
            
            if (((receivedInstrument == this.instrument) 
                        && (this.security == null))) {
                
                this.ReloadInstrumentState(this.instrument);
            }
        }
        
        
        private void ReloadInstrumentState(SyveFen.Instrument e) {
            
            try {
                
                bool flag = false;
                
                if (this.isSpread) {
                    
                    flag = AppState.FeedRegistry.HasSpreadSecurity(this.spreadInstrument);
                }
                else {
                    
                    flag = true;
                }
                
                if (flag) {
                    
                    this.portfolios = new System.Collections.Generic.List<OBVENO.DataFeedsCore.Portfolio>(AppState.FeedRegistry.GetPortfolios());
                    
                    if (((this.portfolios.Count != 0) 
                                && (this.portfolio == null))) {
                        
                        this.portfolio = this.portfolios[0];
                    }
                    
                    this.security = (this.isSpread) ? AppState.FeedRegistry.GetSpreadSecurity(this.spreadInstrument) : AppState.FeedRegistry.GetSecurity(e, this.portfolio);
                    
                    System.Collections.Generic.List<OBVENO.DataFeedsCore.Position> instrumentPositions = System.Linq.Enumerable.ToList<OBVENO.DataFeedsCore.Position>(System.Linq.Enumerable.Where<OBVENO.DataFeedsCore.Position>(AppState.FeedRegistry.Positions, x => ((x.Portfolio == this.portfolio) 
                                            && (x.Security == this.security))));
                    
                    if ((CollectionUtils.HasItems<OBVENO.DataFeedsCore.Position>(instrumentPositions) == false)) {
                        
                        instrumentPositions.Add(new OBVENO.DataFeedsCore.Position {
                            Security = this.security,
                            Portfolio = this.portfolio,
                        });
                    }
                    
                    foreach (OBVENO.DataFeedsCore.Position pos in instrumentPositions) {
                        
                        this.chartBox.ReceivePnL(pos);
                        
                        this.currentPosition = pos;
                    }
                    
                    this.orders = AppState.FeedRegistry.Orders.ToList();
                    
                    this.ReceiveOrders(this.orders);
                }
            }
            catch (System.Exception) {
            }
        }
        
        
        private void OnConnectionChanged(OBVENO.DataFeedsCore.IDataFeedConnector connector) {
            
            this.Dispatcher.GuiAsync(() => {
                
                if ((AppState.FeedRegistry.IsConnected() == false)) {
                    
                    this.chartTraderGrid.IsEnabled = false;
                    
                    if ((this.chartTraderGrid.Visibility == System.Windows.Visibility.Collapsed)) {
                        
                        this.cancelMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    
                    this.isSubscribed = false;
                }
                else {
                    
                    this.isSubscribed = true;
                    
                    this.chartTraderGrid.IsEnabled = true;
                    
                    this.cancelMenuItem.Visibility = System.Windows.Visibility.Visible;
                }
                
                this.orders = AppState.FeedRegistry.Orders;
                
                this.portfolios = AppState.FeedRegistry.GetPortfolios();
                
                OBVENO.DataFeedsCore.Portfolio selectedTemp = null;
                
                if ((this.accountComboBox.Text != string.Empty)) {
                    
                    this.selectedAccount = this.accountComboBox.Text;
                }
                
                this.accountComboBox.Items.Clear();
                
                foreach (OBVENO.DataFeedsCore.Portfolio portfolio in this.portfolios) {
                    
                    if ((portfolio.ToString() == this.selectedAccount)) {
                        
                        this.selectedAccount = string.Empty;
                        
                        selectedTemp = portfolio;
                    }
                    
                    this.accountComboBox.Items.Add(portfolio);
                }
                
                if ((selectedTemp != null)) {
                    
                    this.accountComboBox.SelectedItem = selectedTemp;
                }
                
                if (((this.accountComboBox.Items.Count != 0) 
                            && (this.accountComboBox.SelectedIndex == -1))) {
                    
                    this.accountComboBox.SelectedIndex = 0;
                }
                
                this.ReloadInstrumentState(this.instrument);
                
                this.ReceivePositions(AppState.FeedRegistry.Positions);
                
                this.ReceiveOrders(this.orders);
                
                this.RefreshMyTrades();
                
                this.FilterMyTrades(AppState.FeedRegistry.GetMyTrades());
            });
        }
        
        
        private void ReceivePositions(System.Collections.Generic.IEnumerable<OBVENO.DataFeedsCore.Position> positions) {
            
            try {
                
                if ((this.security == null)) {
                    
                    return;
                }
                
                bool positionFounded = false;
                
                positions = new System.Collections.Generic.List<OBVENO.DataFeedsCore.Position>(AppState.FeedRegistry.Positions);
                
                foreach (OBVENO.DataFeedsCore.Position position in positions) {
                    
                    if (((this.portfolio != null) 
                                && ((position.Portfolio.AccountID == this.portfolio.AccountID) 
                                && (position.Security.Instrument == this.security.Instrument)))) {
                        
                        this.chartBox.ReceivePnL(position);
                        
                        this.currentPosition = position;
                        
                        positionFounded = true;
                        
                        break;
                    }
                }
                
                if ((positionFounded == false)) {
                    
                    this.currentPosition = new OBVENO.DataFeedsCore.Position();
                    
                    this.chartBox.ReceivePnL(this.currentPosition);
                }
                
                this.UpdatePnLDisplay();
            }
            catch (System.Exception) {
            }
        }
        
        
        private void UpdatePnLDisplay() {
            
            this.Dispatcher.GuiAsync(() => {
                
                this.spreadTraderPanel.Prefix = this.currentPosition.GetCurrencyString();
                
                if ((this.currentPosition.Volume == 0)) {
                    
                    this.spreadTraderPanel.Value = default(System.Nullable<decimal>);
                    
                    this.domTraderPanel.Value = default(System.Nullable<decimal>);
                    
                    this.depthTraderPanel.Value = default(System.Nullable<decimal>);
                }
                else {
                    
                    this.spreadTraderPanel.Value = this.currentPosition.UnrealizedPnL;
                    
                    this.domTraderPanel.Value = this.currentPosition.AveragePrice;
                    
                    this.depthTraderPanel.Value = this.currentPosition.Volume;
                }
            });
        }
        
        
        private void ReceiveOrders(System.Collections.Generic.IEnumerable<OBVENO.DataFeedsCore.Order> orders) {
            
            try {
                
                if ((this.security == null)) {
                    
                    return;
                }
                
                this.chartBox.ReceiveOrders(System.Linq.Enumerable.ToList<OBVENO.DataFeedsCore.Order>(System.Linq.Enumerable.Where<OBVENO.DataFeedsCore.Order>(AppState.FeedRegistry.Orders, x => (!(x.Security == null) 
                                && (x.Security.Instrument == this.security.Instrument)))));
            }
            catch (System.Exception) {
            }
        }
        
        
        private void OnClusterTypeClick(object sender, System.Windows.RoutedEventArgs e) {
            
            System.Windows.Controls.MenuItem currentItem;
            
            int mode;
            
            try {
                
                currentItem = ((System.Windows.Controls.MenuItem)(sender));
                
                mode = System.Convert.ToInt32(currentItem.Name.Replace("mode", string.Empty));
                
                this.chartBox.ClusterVisualizationType = ((SyveFen.ClusterVisualizationType)(mode));
                
                this.chartBox.DrawNow(false);
            }
            catch (System.Exception) {
            }
        }
        
        
        private void OnHideNoticeClick(object sender, System.Windows.RoutedEventArgs e) {
            
            try {
                
                this.propertyGridPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (System.Exception) {
                
                return;
            }
        }
        
        
        private void OnVolumeValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e) {
            
            try {
                
                System.Nullable<int> _lots = this.volumeUpDown.Value;
                
                if ((_lots.HasValue == false)) {
                    
                    return;
                }
                
                this.defaultQuantity = _lots.Value;
            }
            catch (System.Exception) {
            }
        }
        
        
        private void OnBuyMarketClick(object sender, System.Windows.RoutedEventArgs e) {
            
            OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "Sell Market Action executed.");
            
            this.PlaceOrder(OBVENO.DataFeedsCore.OrderDirections.Buy, OBVENO.DataFeedsCore.OrderTypes.Market, new decimal(0), null, string.Empty);
        }
        
        
        private void OnSellMarketClick(object sender, System.Windows.RoutedEventArgs e) {
            
            OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "Buy Market Action executed.");
            
            this.PlaceOrder(OBVENO.DataFeedsCore.OrderDirections.Sell, OBVENO.DataFeedsCore.OrderTypes.Market, new decimal(0), null, string.Empty);
        }
        
        
        private void OnBuyVolumeClick(object sender, System.Windows.RoutedEventArgs e) {
            
            if ((this.GetBestAskPrice() == 0)) {
                
                return;
            }
            
            OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "Sell Limit Action executed.");
            
            this.PlaceOrder(OBVENO.DataFeedsCore.OrderDirections.Buy, OBVENO.DataFeedsCore.OrderTypes.Limit, this.GetBestAskPrice(), null, string.Empty);
        }
        
        
        private void OnSellVolumeClick(object sender, System.Windows.RoutedEventArgs e) {
            
            if ((this.GetBestAskPrice() == 0)) {
                
                return;
            }
            
            OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "Buy Limit Action executed.");
            
            this.PlaceOrder(OBVENO.DataFeedsCore.OrderDirections.Sell, OBVENO.DataFeedsCore.OrderTypes.Limit, this.GetBestAskPrice(), null, string.Empty);
        }
        
        
        private void OnBuyLotsClick(object sender, System.Windows.RoutedEventArgs e) {
            
            if ((this.GetBestBidPrice() == 0)) {
                
                return;
            }
            
            OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "Sell Stop Action executed.");
            
            this.PlaceOrder(OBVENO.DataFeedsCore.OrderDirections.Buy, OBVENO.DataFeedsCore.OrderTypes.Limit, this.GetBestBidPrice(), null, string.Empty);
        }
        
        
        private void OnSellLotsClick(object sender, System.Windows.RoutedEventArgs e) {
            
            if ((this.GetBestBidPrice() == 0)) {
                
                return;
            }
            
            OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "Buy Stop Action executed.");
            
            this.PlaceOrder(OBVENO.DataFeedsCore.OrderDirections.Sell, OBVENO.DataFeedsCore.OrderTypes.Limit, this.GetBestBidPrice(), null, string.Empty);
        }
    }
}
