/*
 * Hosts a depth-of-market trading window: a WinForms ladder control sits inside a WPF canvas, and
 * the window connects it to the session's feed client and to the chosen instrument. Feed events
 * (portfolios, securities, positions, orders, connect state) and instrument events (depth, ticks,
 * security, new day) are hooked on construction and unhooked on closing. Each update is pushed
 * into the ladder or, through the dispatcher, into the WPF inputs. New orders come from ladder
 * requests, hotkeys, quick buttons and the order panel, and all of them end in
 * CreateOrderInternal. That method either pairs two orders into an OCO group, passes the order to
 * a selected strategy, or registers it with the feed. The current instrument, portfolio and the
 * security found for them are shared state that several handlers check for null before acting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.Strategies;
using SyveFen.other;
using OBVENO.DataFeedsCore;
using SyveFen.TradingModule;
using SyveFen.TradingModule.Columns;
using SyveFen.TradingModule.Controls;
using AppResources = SyveFen.Properties.Resources;

using ChartWindows;
namespace TimeAndSales.Windows
{
    public sealed partial class TradingDomWindow : Window, IChartHost, IInstrumentObserver
    {
        /// <summary>
        /// The WinForms ladder, hosted in formsHost; market depth, ticks, orders and positions are
        /// all forwarded to it.
        /// </summary>
        private readonly DomControl domControl;

        /// <summary>
        /// Null means new orders and price changes go straight to the feed client; otherwise they
        /// are routed through this strategy's CallOpenOrder and CallModifyOrder.
        /// </summary>
        private IStrategy selectedStrategy;

        /// <summary>
        /// Instrument whose depth, tick, security and new-day events this window listens to;
        /// SelectInstrument moves those handlers when it is replaced.
        /// </summary>
        private Instrument2 instrument;

        /// <summary>
        /// Last best bid recorded by UpdateBestPrice; the at-bid buttons and hotkeys do nothing
        /// while it is null.
        /// </summary>
        private OBVENOMarketDepthEventArgs bestBid;

        /// <summary>
        /// Last best ask recorded by UpdateBestPrice; the at-ask buttons and hotkeys do nothing
        /// while it is null.
        /// </summary>
        private OBVENOMarketDepthEventArgs bestAsk;

        /// <summary>
        /// Security found for the instrument and portfolio by UpdateSecurity; while it is null,
        /// best-price and position updates are ignored.
        /// </summary>
        private Security security;

        /// <summary>
        /// Account that new orders use; set to the first feed portfolio when none is chosen, then
        /// follows the portfolio combo.
        /// </summary>
        private Portfolio portfolio;

        /// <summary>
        /// True while OCO mode is on: new orders are held in linkedOrders instead of being sent,
        /// until two have been collected.
        /// </summary>
        private bool linked;

        /// <summary>
        /// Set at the start of OnWindowClosing and never cleared afterwards.
        /// </summary>
        public bool IsClosing;

        /// <summary>The feed's connect handler hooked in the constructor, kept so closing can unhook it.</summary>
        private Action<bool> connectedHandler;

        /// <summary>
        /// Turns key down and key up events into HotKeys commands, which reach the callback
        /// registered in the constructor.
        /// </summary>
        private readonly HotKeyHandler hotkeys = new HotKeyHandler();

        /// <summary>
        /// Every strategy added through AddStrategy, in order of addition.
        /// </summary>
        private readonly List<IStrategy> strategies = new List<IStrategy>();

        /// <summary>
        /// Per portfolio, the strategy first added for each security; later strategies for the same
        /// portfolio and security pair are not stored here.
        /// </summary>
        private readonly Dictionary<Portfolio, Dictionary<Security, IStrategy>> strategiesByPortfolio =
            new Dictionary<Portfolio, Dictionary<Security, IStrategy>>();

        /// <summary>
        /// Strategies whose message event has already been hooked, so reselecting one in the combo
        /// does not hook it a second time.
        /// </summary>
        private readonly List<IStrategy> subscribedStrategies = new List<IStrategy>();

        /// <summary>
        /// Orders waiting for an OCO partner; most accesses lock on the list itself.
        /// </summary>
        private readonly List<Order> linkedOrders = new List<Order>();

        /// <summary>
        /// Snapshot of the feed's portfolios, refreshed on each load.
        /// </summary>
        private List<Portfolio> portfolios = new List<Portfolio>();

        /// <summary>
        /// Snapshot of the feed's orders taken in SubscribeFeed.
        /// </summary>
        private List<Order> orders = new List<Order>();

        /// <summary>
        /// Layout this window belongs to; ApplyVisibility shows the window only when it matches the
        /// main window's current layout.
        /// </summary>
        private string layoutName = string.Empty;

        /// <summary>
        /// Default size for new orders, used whenever no explicit quantity is given; starts at 1
        /// and follows the quantity input.
        /// </summary>
        private int quantity = 1;

        /// <summary>
        /// DAY gives new orders an expiry of today, GTC an expiry of DateTime.MaxValue.
        /// </summary>
        private SyveFen.TradingModule.TIF expirationMode = SyveFen.TradingModule.TIF.DAY;

        /// <summary>
        /// A null settings means a new window: it takes the saved default template, and the instrument is selected at the end. With
        /// settings, position, quantity, time in force, topmost and the ladder template are
        /// restored first.
        /// </summary>
        public TradingDomWindow(Instrument2 instrument, SyveFen.TradingDOMSettings settings)
        {
            try
            {
                InitializeComponent();
                // The decimal display is seeded with the starting quantity, because
                // OnQuantityChanged only mirrors later changes into it.
                qtyDecimalInput.Value = quantity;
                // Registered with the main window here and removed again in OnWindowClosing.
                MainWindow.AddShutdownHandler(RefreshDom);
                this.instrument = instrument;
                // Hotkeys reuse the button handlers with null arguments, so the same design-mode,
                // confirmation and best-price checks apply as for a click.
                hotkeys.AddHotKeyPressedHandler(command =>
                {
                    if (IsDesignMode())
                        return;

                    switch (command)
                    {
                        case HotKeys.SellMarket:
                            MarketSell(null, null);
                            break;
                        case HotKeys.BuyAsk:
                            BuyAtAsk(null, null);
                            break;
                        case HotKeys.BuyBid:
                            BuyAtBid(null, null);
                            break;
                        case HotKeys.BuyMarket:
                            MarketBuy(null, null);
                            break;
                        case HotKeys.SellAsk:
                            SellAtAsk(null, null);
                            break;
                        case HotKeys.SellBid:
                            SellAtBid(null, null);
                            break;
                        case HotKeys.PageUp:
                            domControl.ScrollPageUp();
                            break;
                        case HotKeys.PageDown:
                            domControl.ScrollPageDown();
                            break;
                        case HotKeys.CenterDom:
                            domControl.CenterOnBestBid();
                            break;
                    }
                });
                // The window starts in the main window's current layout; saved settings may
                // replace this below.
                SetLayoutName(MainWindow.CurrentLayout);
                Icon = (ImageSource)MainWindow.LoadIconFrame();
                // The ladder is assigned after the hotkey callback is registered; the callback
                // only touches it when a key is pressed, by which time the field holds the
                // control.
                domControl = new DomControl(this, false) { Name = "TradingDomView", TabIndex = 0, TabStop = false };
                // Mouse down, move and up on the ladder drive a drag on the surrounding canvas.
                domControl.MouseDown += OnDomMouseDown;
                domControl.MouseUp += (o, args) => domCanvas.EndDrag();
                domControl.MouseMove += (o, ask) =>
                {
                    // Ladder coordinates are shifted by formsHost's canvas offset: a host at left
                    // 20, top 30 with the mouse at (5, 10) gives the canvas point (25, 40).
                    var xofset = Canvas.GetLeft(formsHost);
                    var yofset = Canvas.GetTop(formsHost);
                    domCanvas.UpdateDrag(new Point(xofset + ask.X, yofset + ask.Y));
                };
                formsHost.Child = domControl;
                // Two connect handlers are hooked: this one reloads data through SubscribeFeed,
                // and the one below rebuilds the portfolio list on the UI thread when connected or
                // hides the loading overlay when not.
                AppSession.GetFeedClient().AddConnectedHandler(OnConnectedChanged);
                AppSession.GetFeedClient().NewPortfolios += OnNewPortfolios;
                AppSession.GetFeedClient().NewSecurities += OnNewSecurities;
                // The lambda is kept in connectedHandler because only the same delegate instance
                // can be unhooked when the window closes.
                AppSession.GetFeedClient().AddConnectedHandler(connectedHandler = connected => Dispatcher.GuiAsync(connected ? (Action)ReloadPortfolios :
                    () => loadingGrid.Visibility = Visibility.Collapsed));
                AppSession.GetFeedClient().NewPositions += UpdatePositions;
                AppSession.GetFeedClient().PositionsChanged += UpdatePositions;
                AppSession.GetFeedClient().OrderChanged += OnOrderChanged;
                AppSession.GetFeedClient().NewOrders += OnNewOrders;
                // Initial load of orders, portfolios and positions, which also selects the
                // constructor's instrument.
                SubscribeFeed();

                // Saved settings restore placement and inputs; Left and Top only take effect
                // because the startup location is switched to manual first.
                if (settings != null)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    SetLayoutName(settings.LayoutName);
                    Left = settings.Left;
                    Top = settings.Top;
                    qtyInput.Value = settings.Qty;
                    timeInForceCombo.SelectedIndex = settings.TIF;
                    topmostMenuItem.IsChecked = Topmost = settings.TopMost;
                    domControl.ApplyTemplate(settings.Template);
                }
                else
                    domControl.LoadTemplateFromFile();

                // Ladder callbacks: the submitted handler cancels the given order, an order
                // request builds a new one, and a price change moves an existing one.
                domControl.AddOrderSubmittedHandler(CancelOrder);
                domControl.AddOrderRequestedHandler(CreateOrder);
                domControl.AddPriceChangeHandler(ModifyOrder);
                // Wheel events over the ladder and over the rest of the window both scroll the
                // ladder.
                domControl.MouseWheel += OnDomMouseWheel;
                MouseWheel += OnMouseWheelEvent;
                // When the ladder's width changes the host follows, and with fitWindow the window
                // changes by the same amount, never below 250. Example: host 600 shrinking to 500
                // with a window of 800 gives a window of 700.
                domControl.AddWidthChangedHandler((width, fitWindow) =>
                {
                    Dispatcher.GuiAsync(() =>
                    {
                        var deltaWidth = formsHost.Width - width;
                        formsHost.Width = width;
                        if (fitWindow)
                            Width = Math.Max(Width - deltaWidth, 250d);
                    });
                });
                // A restored window skips this call; SubscribeFeed above has already selected the
                // instrument.
                if (settings == null)
                    SelectInstrument(instrument);
                // Unhooked in OnWindowClosing along with the feed handlers.
                OBVENO.View.Themes.ThemeSelector.ThemeChanged += OnThemeChanged;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Design mode on the canvas blocks trading actions, hotkeys and scrolling so the layout
        /// can be edited.
        /// </summary>
        private bool IsDesignMode()
        {
            return domCanvas.DesignMode;
        }

        /// <summary>
        /// Builds a new media color from the alpha and RGB channels of the given one.
        /// </summary>
        public static Color CloneColor(Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Converts a System.Drawing color to a WPF color with the same alpha and RGB channels.
        /// </summary>
        public static Color ToMediaColor(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private void OnHelpMenuClick(object sender, RoutedEventArgs e)
        {
            // The source list hands its owner to the connection dialog it opens, which saves into
            // its owner, a connections window.
            ConnectionsWindow connections = new ConnectionsWindow();
            connections.Owner = this;
            connections.Show();
            // The help window is owned by the connections window, so it closes and minimizes
            // together with it.
            new HelpWindow() { Owner = connections }.Show();
        }

        /// <summary>
        /// Gate before manual orders: a locked ladder refuses every action with a message,
        /// one-click mode skips the prompt, and otherwise the user must answer Yes.
        /// </summary>
        private bool ConfirmOrderAction(string msg)
        {
            if (domControl.IsLocked())
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(AppResources.AllOrdersEnabled, AppResources.AllOrdersEnabled, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            if (domControl.Settings.OneClickMode)
                return true;

            var res = OBVENO.View.WPFMessageBox.WPFMessageBox.Show(msg, AppResources.OrderAction, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return res == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Loads the current orders, portfolios and positions (the feed events are hooked once, in
        /// the constructor). It runs at construction and again on every connect and disconnect.
        /// </summary>
        private void SubscribeFeed()
        {
            // ToList takes snapshots, so later feed changes do not alter these lists while they
            // are being walked.
            orders = AppSession.GetFeedClient().Orders.ToList();
            portfolios = AppSession.GetFeedClient().Portfolios.ToList();
            // Combo changes run on the UI thread; only portfolios not already listed are added,
            // and the first one is selected if nothing is selected yet.
            Dispatcher.GuiAsync(() =>
            {
                if (AppSession.GetFeedClient().GetReadyFlag())
                    loadingGrid.Visibility = Visibility.Visible;

                foreach (var item in portfolios.Where(p => !portfolioCombo.Items.Contains(p)))
                    portfolioCombo.Items.Add(item);

                if (portfolioCombo.Items.Count != 0 && portfolioCombo.SelectedIndex == -1)
                    portfolioCombo.SelectedIndex = 0;
            });
            // The field is set at once rather than waiting for the queued combo update, so the
            // position and instrument steps below can use it; the combo selection may later
            // replace it through OnPortfolioChanged.
            if (portfolios.Count != 0)
                portfolio = portfolios[0];
            // Positions are filtered in UpdatePositions, which ignores them all until a security
            // is known.
            UpdatePositions(AppSession.GetFeedClient().Positions);
            domControl.RefreshOrders(orders);
            // Selecting the same instrument again moves its handlers off and back on, so repeated
            // loads do not stack handlers.
            SelectInstrument(instrument);
        }

        /// <summary>
        /// Until a security has been found, every new batch of securities retries the instrument
        /// selection, which looks the security up again.
        /// </summary>
        private void OnNewSecurities(IEnumerable<Security> securities)
        {
            if (security == null)
                SelectInstrument(instrument);
        }

        /// <summary>
        /// Only adds new entries to the combo, on the UI thread; the event's own list is not used.
        /// </summary>
        private void OnNewPortfolios(IEnumerable<Portfolio> newPortfolios)
        {
            Dispatcher.GuiAsync(UpdatePortfolios);
        }

        /// <summary>
        /// Depth levels go to the ladder first; then the current best ask and bid are read back
        /// from the instrument's depth book rather than from this batch.
        /// </summary>
        private void OnNewDepthData(List<OBVENOMarketDepthEventArgs> depth)
        {
            try
            {
                domControl.UpdateMarketDepthLevels(depth);
                UpdateBestPrice(instrument.Depth.BestAsk());
                UpdateBestPrice(instrument.Depth.BestBid());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Records the entry as best bid or ask by its type and passes it to the ladder; nothing
        /// happens for a null entry or before a security is known.
        /// </summary>
        private void UpdateBestPrice(OBVENOMarketDepthEventArgs depth)
        {
            if (depth == null)
                return;
            if (security == null)
                return;
            if (depth.type == MarketDataType.Bid)
                bestBid = depth;
            if (depth.type == MarketDataType.Ask)
                bestAsk = depth;
            domControl.ProcessMarketDepth(depth);
        }

        /// <summary>
        /// Only positions in the current account and on the current security's instrument reach the
        /// ladder and the position row; all others are skipped.
        /// </summary>
        private void UpdatePositions(IEnumerable<Position> positions)
        {
            if (security == null || portfolio == null)
                return;

            foreach (var position in positions)
            {
                if (position.Portfolio.AccountID != portfolio.AccountID)
                    continue;

                if (position.Security.Instrument != security.Instrument)
                    continue;

                domControl.SetPosition(position);
                // The WPF inputs are changed through the dispatcher, since feed events are not
                // assumed to arrive on the UI thread.
                Dispatcher.GuiAsync(() => UpdatePositionRow(position));
            }
        }

        /// <summary>
        /// A flat position (volume 0) blanks P&amp;L, average price and volume, keeping only the
        /// currency prefix.
        /// </summary>
        private void UpdatePositionRow(Position position)
        {
            pnlInput.Prefix = position.GetCurrencyString();
            if (position.Volume == 0)
            {
                pnlInput.Value = null;
                avgPriceInput.Value = null;
                volumeInput.Value = null;
                return;
            }
            pnlInput.Value = position.UnrealizedPnL;
            avgPriceInput.Value = position.AveragePrice;
            volumeInput.Value = (decimal)position.Volume;
        }

        /// <summary>
        /// The ladder is rebuilt from all feed orders, not just the new ones, so the argument is
        /// not used.
        /// </summary>
        private void OnNewOrders(IEnumerable<Order> newOrders)
        {
            domControl.RefreshOrders(AppSession.GetFeedClient().Orders.ToList());
        }

        /// <summary>
        /// The WPF wheel event is wrapped as a WinForms mouse event carrying only the delta, and
        /// marked handled so the routed event stops here.
        /// </summary>
        private void OnMouseWheelEvent(object sender, MouseWheelEventArgs e)
        {
            var args = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 0, 0, e.Delta);
            domControl.HandleMouseWheel(this, args);
            e.Handled = true;
        }

        private void OnDomMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            domControl.HandleMouseWheel(sender, e);
        }

        /// <summary>
        /// With a strategy selected, a copy of the order with an empty Id and the new price goes to
        /// the strategy; without one, or when building or sending the copy throws, the feed changes
        /// the original order's price directly.
        /// </summary>
        private void ModifyOrder(Order orderFromGui, decimal price)
        {
            try
            {
                if (selectedStrategy != null)
                {
                    var order = orderFromGui.Clone();
                    order.Id = string.Empty;

                    // Stop-limit: the trigger moves to the new price and the limit keeps its
                    // distance. Example: limit 101, trigger 100, dropped at 102 gives trigger 102
                    // and limit 103.
                    if (order.Type == OrderTypes.StopLimit)
                    {
                        var delta = order.Price - order.TriggerPrice;
                        order.TriggerPrice = price;
                        order.Price = order.TriggerPrice + delta;
                        this.LogInfo("StopLimit moved order:" + orderFromGui.Id + "TriggerPrice old=" + orderFromGui.TriggerPrice + " new=" + order.TriggerPrice);
                    }
                    else if (order.Type == OrderTypes.Stop)
                    {
                        // A stop order moves only its trigger.
                        order.TriggerPrice = price;
                        this.LogInfo("Stop moved order:" + orderFromGui.Id + "TriggerPrice old=" + orderFromGui.TriggerPrice + " new=" + order.TriggerPrice);
                    }
                    else
                    {
                        // Any other type moves its limit price.
                        order.Price = price;
                        this.LogInfo("Limit moved order:" + orderFromGui.Id + "Price old=" + orderFromGui.Price + " new=" + order.Price);
                    }

                    selectedStrategy.CallModifyOrder(orderFromGui, order);
                    return;
                }
            }
            catch (Exception ex)
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(ex.Message, StringTable.Get(-1745232857), MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            AppSession.GetFeedClient().ChangeOrderPrice(orderFromGui, price);
        }

        /// <summary>
        /// Builds an order from a ladder request, hotkey or quick button; when orderQuantity is
        /// null the window's quantity is used, and the order then goes through CreateOrderInternal.
        /// </summary>
        private void CreateOrder(OrderDirections direction, OrderTypes type, decimal price, Security orderSecurity, int? orderQuantity)
        {
            try
            {
                // DAY orders expire today, GTC orders at DateTime.MaxValue.
                var expiryDate = DateTime.Today;
                if (expirationMode == SyveFen.TradingModule.TIF.GTC)
                    expiryDate = DateTime.MaxValue;

                // The requested price is kept as the trigger; for a stop it is then turned into
                // either a stop-limit price or 0.
                var triggerPrice = price;
                if (type == OrderTypes.Stop)
                {
                    // Stop-limit mode offsets the limit by the slippage in ticks, above the
                    // trigger for buys and below for sells. Example: trigger 100, slippage 2, tick
                    // 0.25 gives 100.50 for a buy and 99.50 for a sell.
                    if (domControl.Settings.IsStopLimit)
                    {
                        type = OrderTypes.StopLimit;
                        if (direction == OrderDirections.Buy)
                            price = triggerPrice + (decimal)domControl.Settings.StopLimitSlippage * (decimal)(double)instrument.TickSize;
                        else
                            price = triggerPrice - (decimal)domControl.Settings.StopLimitSlippage * (decimal)(double)instrument.TickSize;
                    }
                    else
                        price = 0;
                }

                var qty = quantity;
                if (orderQuantity.HasValue)
                    qty = orderQuantity.Value;

                // Market orders arrive with price 0, so their trigger also holds 0.
                var order = new Order
                {
                    Direction = direction,
                    Security = orderSecurity,
                    Type = type,
                    Price = price,
                    QuantityToFill = qty,
                    Portfolio = portfolio,
                    TriggerPrice = triggerPrice,
                    ExpiryDate = expiryDate
                };
                CreateOrderInternal(order);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Cancels through the feed client even when a strategy is selected.
        /// </summary>
        private void CancelOrder(Order order)
        {
            AppSession.GetFeedClient().CancelOrder(order);
        }

        /// <summary>
        /// Advances the ladder's timer logic and repaints it; it is called through the main
        /// window's handler list registered in the constructor.
        /// </summary>
        private void RefreshDom()
        {
            try
            {
                domControl.OnTimerTick();
                domControl.Invalidate();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// The ladder's visible row count is recomputed for the new size before it repaints.
        /// </summary>
        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            domControl.RecalculateVisibleRows();
            domControl.Invalidate();
        }

        /// <summary>
        /// Looks up the security for the instrument and current portfolio, reinitializes the ladder
        /// with it and reloads both sides of the depth book, then pushes positions and orders.
        /// </summary>
        private void UpdateSecurity()
        {
            if (instrument != null)
            {
                security = AppSession.GetFeedClient().FindSecurityForPortfolio(instrument, portfolio);
                domControl.Initialize(security, instrument.IsFractional, instrument.PriceFormat, 0m);
                var bidRow = instrument.Depth.GetBidsSnapshot();
                var askRow = instrument.Depth.GetAsksSnapshot();
                domControl.UpdateMarketDepthLevels(bidRow);
                domControl.UpdateMarketDepthLevels(askRow);
            }

            // Positions are matched by account and instrument, the same filter UpdatePositions
            // applies.
            var positions = AppSession.GetFeedClient().Positions
                .Where(p => p.Portfolio.AccountID == portfolio.AccountID && p.Security.Instrument == security.Instrument)
                .ToList();

            // With no open position an empty one is created for the pair, so the ladder always
            // receives a position for the current security and account.
            if (!CollectionChecks.HasItems(positions))
                positions.Add(new Position { Security = security, Portfolio = portfolio });

            foreach (var position in positions)
                domControl.SetPosition(position);

            // UpdatePositions then fills the position row from the same list.
            UpdatePositions(positions);
            domControl.RefreshOrders(AppSession.GetFeedClient().Orders.ToList());
        }

        /// <summary>
        /// Switching account changes which security, positions and orders apply, so the security is
        /// looked up again and depth reloaded.
        /// </summary>
        private void OnPortfolioChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                portfolio = (Portfolio)portfolioCombo.SelectedItem;
                domControl.SetPortfolio(portfolio);
                UpdateSecurity();
                var bidRow = instrument.Depth.GetBidsSnapshot();
                var askRow = instrument.Depth.GetAsksSnapshot();
                domControl.UpdateMarketDepthLevels(bidRow);
                domControl.UpdateMarketDepthLevels(askRow);
            }
            catch
            {
            }
        }

        public string GetLayoutName()
        {
            return layoutName;
        }

        public void SetLayoutName(string name)
        {
            layoutName = name;
        }

        /// <summary>
        /// Windows of other layouts are hidden and removed from the taskbar; windows of the current
        /// layout are shown.
        /// </summary>
        public void ApplyVisibility()
        {
            if (GetLayoutName() != MainWindow.CurrentLayout)
            {
                ShowInTaskbar = false;
                Hide();
                return;
            }
            ShowInTaskbar = true;
            Show();
        }

        /// <summary>
        /// Moves the window to the named layout and shows or hides it accordingly.
        /// </summary>
        public void ApplyLayout(string name)
        {
            SetLayoutName(name);
            ApplyVisibility();
        }

        /// <summary>
        /// The quantity saved is the one orders use; TIF is stored as the combo index.
        /// </summary>
        public SyveFen.TradingDOMSettings CreateSettings()
        {
            var settings = new SyveFen.TradingDOMSettings();
            // Only the instrument's name is stored here; the constructor receives the instrument
            // object itself.
            settings.instrument = instrument.Name;
            settings.LayoutName = GetLayoutName();
            settings.Left = Left;
            settings.Top = Top;
            settings.Template = domControl.CreateTemplate();
            settings.Qty = quantity;
            settings.TIF = timeInForceCombo.SelectedIndex;
            settings.TopMost = Topmost;
            return settings;
        }

        /// <summary>
        /// Moves the window to another instrument: the old instrument's handlers are removed, the
        /// new one is stored and attached, the title is updated and every ladder column is told of
        /// the change.
        /// </summary>
        private void SelectInstrument(Instrument2 newInstrument)
        {
            this.LogInfo(StringTable.Get(-1745258393), newInstrument);
            try
            {
                if (newInstrument == null)
                {
                    this.LogInfo(StringTable.Get(-1745258482));
                    return;
                }

                // The subscription through the session's sound player happens even when the method
                // returns early below.
                if (!newInstrument.IsSubscribed)
                    AppSession.GetSoundPlayer().SubscribeInstrument(newInstrument.InstrumentId);

                // With no current instrument the method stops here, so the new one is neither
                // stored nor attached.
                if (instrument == null)
                    return;

                try
                {
                    this.LogInfo(StringTable.Get(-1745258475));
                    // Errors while removing handlers are ignored so that attaching the new
                    // instrument still takes place.
                    instrument.RemoveDepthHandler(OnNewDepthData);
                    instrument.RemoveTicksHandler(OnNewTick);
                    instrument.RemoveSecurityHandler(OnSecurityReceived);
                    instrument.NewDay -= OnNewDay;
                }
                catch
                {
                }

                instrument = newInstrument;
                // The title update is queued on the dispatcher instead of run inline.
                Dispatcher.BeginInvoke(new Action(UpdateTitle));
                AttachInstrument(newInstrument);
                foreach (IColumn column in domControl.Columns)
                    column.OnChangeInstrument();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hooks the instrument's events, falls back to the first feed portfolio if none is set,
        /// resolves the security and loads the depth snapshot; errors are logged.
        /// </summary>
        private void AttachInstrument(Instrument2 newInstrument)
        {
            try
            {
                this.LogInfo(StringTable.Get(-1745258033));
                newInstrument.AddDepthHandler(OnNewDepthData);
                newInstrument.AddTicksHandler(OnNewTick);
                newInstrument.AddSecurityHandler(OnSecurityReceived);
                newInstrument.NewDay += OnNewDay;
                portfolios = AppSession.GetFeedClient().Portfolios.ToList();
                if (portfolios.Count != 0 && portfolio == null)
                    portfolio = portfolios[0];
                UpdateSecurity();
                var bidRow = newInstrument.Depth.GetBidsSnapshot();
                var askRow = newInstrument.Depth.GetAsksSnapshot();
                domControl.UpdateMarketDepthLevels(bidRow);
                domControl.UpdateMarketDepthLevels(askRow);
                // ResetPriceInputs reads security.TickSize, so it is queued only when a security
                // was found.
                if (security != null)
                    Dispatcher.GuiAsync(ResetPriceInputs);
            }
            catch (Exception ex)
            {
                this.LogError(StringTable.Get(-1745258003), ex);
            }
        }

        /// <summary>
        /// Columns get the same notification on a new day as on an instrument change.
        /// </summary>
        private void OnNewDay()
        {
            try
            {
                foreach (IColumn column in domControl.Columns)
                    column.OnChangeInstrument();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the window's own instrument triggers a new security lookup.
        /// </summary>
        private void OnSecurityReceived(Instrument2 receivedInstrument, Security receivedSecurity, IDataFeedConnector connector)
        {
            if (receivedInstrument == instrument)
                UpdateSecurity();
        }

        private void OnNewTick(List<Tick> ticks)
        {
            domControl.ProcessTicks(ticks);
        }

        /// <summary>
        /// Any item whose text is not exactly GTC selects DAY.
        /// </summary>
        private void OnTimeInForceChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (ComboBoxItem)e.AddedItems[0];
            expirationMode = (string)item.Content == "GTC" ? SyveFen.TradingModule.TIF.GTC : SyveFen.TradingModule.TIF.DAY;
        }

        /// <summary>
        /// Recounts visible rows and repaints the ladder after the host is resized.
        /// </summary>
        private void OnFormsHostSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                domControl.RecalculateVisibleRows();
                domControl.Refresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Market orders carry price 0 and use the window's quantity and current security.
        /// </summary>
        private void MarketSell(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            if (!ConfirmOrderAction(AppResources.ConfirmMarketSell))
                return;

            CreateOrder(OrderDirections.Sell, OrderTypes.Market, 0, security, null);
        }

        /// <summary>
        /// Market buy with the window's quantity after the usual confirmation.
        /// </summary>
        private void MarketBuy(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            if (!ConfirmOrderAction(AppResources.ConfirmMarketBuy))
                return;

            CreateOrder(OrderDirections.Buy, OrderTypes.Market, 0, security, null);
        }

        /// <summary>
        /// Limit sell at the recorded best ask, after confirmation.
        /// </summary>
        private void SellAtAsk(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            if (bestAsk == null)
                return;

            if (!ConfirmOrderAction(AppResources.ConfirmSellAtAsk))
                return;

            // Depth prices are multiplied by the tick size to get the order price; for example a
            // level of 4000 with tick size 0.25 gives 1000.
            var price = (decimal)(double)(bestAsk.price * instrument.TickSize);
            CreateOrder(OrderDirections.Sell, OrderTypes.Limit, price, security, null);
        }

        /// <summary>
        /// Limit sell at the recorded best bid, priced the same way as SellAtAsk.
        /// </summary>
        private void SellAtBid(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            if (bestBid == null)
                return;

            if (!ConfirmOrderAction(AppResources.ConfirmSellAtBid))
                return;

            CreateOrder(OrderDirections.Sell, OrderTypes.Limit, (decimal)(double)(bestBid.price * instrument.TickSize), security, null);
        }

        /// <summary>
        /// Limit buy at the recorded best ask.
        /// </summary>
        private void BuyAtAsk(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            if (bestAsk == null)
                return;

            if (!ConfirmOrderAction(AppResources.ConfirmBuyAtAsk))
                return;

            CreateOrder(OrderDirections.Buy, OrderTypes.Limit, (decimal)(double)(bestAsk.price * instrument.TickSize), security, null);
        }

        /// <summary>
        /// Limit buy at the recorded best bid.
        /// </summary>
        private void BuyAtBid(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            if (bestBid == null)
                return;

            if (!ConfirmOrderAction(AppResources.ConfirmBuyAtBid))
                return;

            CreateOrder(OrderDirections.Buy, OrderTypes.Limit, (decimal)(double)(bestBid.price * instrument.TickSize), security, null);
        }

        /// <summary>
        /// Order panel: the type combo index picks type and side together, where 0 to 2 are limit,
        /// stop and stop-limit buys and 3 to 5 the same sells.
        /// </summary>
        private void OnPlaceOrderClick(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            try
            {
                var type = OrderTypes.Limit;
                switch (orderTypeCombo.SelectedIndex)
                {
                    case 1:
                    case 4:
                        type = OrderTypes.Stop;
                        break;
                    case 2:
                    case 5:
                        type = OrderTypes.StopLimit;
                        break;
                }

                // Example: index 4 gives a sell stop, index 3 keeps the default limit type as a
                // sell.
                var direction = orderTypeCombo.SelectedIndex > 2 ? OrderDirections.Sell : OrderDirections.Buy;
                var expiryDate = expirationMode == SyveFen.TradingModule.TIF.GTC ? DateTime.MaxValue : DateTime.Today;
                // A trigger price is taken for stop and stop-limit orders, and otherwise is 0.
                var triggerPrice = (type == OrderTypes.Stop || type == OrderTypes.StopLimit) && triggerPriceInput.Value.HasValue
                    ? triggerPriceInput.Value.Value
                    : 0m;

                // The limit price comes from its input for every type; the order's summary is
                // shown for confirmation before sending.
                var order = new Order
                {
                    Direction = direction,
                    Security = security,
                    Type = type,
                    Price = limitPriceInput.Value.Value,
                    QuantityToFill = quantity,
                    Portfolio = portfolio,
                    TriggerPrice = triggerPrice,
                    ExpiryDate = expiryDate
                };

                if (!ConfirmOrderAction(order.GetOrderSummary()))
                    return;

                CreateOrderInternal(order);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Final step for every new order: OCO queueing, strategy routing or registration with the
        /// feed.
        /// </summary>
        private void CreateOrderInternal(Order order)
        {
            // In OCO mode the order is only queued; the copy taken under the lock is used outside
            // it.
            if (linked)
            {
                List<Order> withLock;

                lock (linkedOrders)
                {
                    linkedOrders.Add(order);
                    withLock = linkedOrders.ToList();
                }

                // On the second order the pair gets one OCO group and each is sent; linked is
                // cleared first so the recursive calls take the normal path instead of queueing
                // again.
                if (withLock.Count == 2)
                {
                    linked = false;
                    Dispatcher.GuiAsync(() => ocoBorder.Background = Brushes.Transparent);

                    // Group id from the clock in HmmsFF format: 9:05:07.30 gives 905073, since FF
                    // drops trailing zeros.
                    var group = DateTime.Now.ToString("HmmsFF");

                    foreach (var orderLinked in withLock)
                    {
                        orderLinked.OCOGroup = group;
                        CreateOrderInternal(orderLinked);
                    }

                    lock (linkedOrders)
                        linkedOrders.Clear();
                }

                // The ladder is shown the pending list, which is empty after a pair has been sent.
                lock (linkedOrders)
                    domControl.SetLinkedOrders(linkedOrders);

                return;
            }

            try
            {
                // A strategy receives the order through CallOpenOrder; its errors are shown in a
                // message box and the order is then not sent to the feed.
                if (selectedStrategy != null)
                {
                    try
                    {
                        selectedStrategy.CallOpenOrder(order);
                    }
                    catch (Exception ex)
                    {
                        OBVENO.View.WPFMessageBox.WPFMessageBox.Show(ex.Message, StringTable.Get(-1745232857), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                    AppSession.GetFeedClient().RegisterOrder(order);
            }
            catch (Exception ex)
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(ex.Message, StringTable.Get(-1745232857), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Opens the column settings window for the ladder, modeless and owned by this window.
        /// </summary>
        private void OnColumnsClick(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            var window = new ChartWindows.SettingsWindow(domControl); // the fuller column editor (ConfigForm is its older copy)
            window.Owner = this;
            window.Show();
        }

        /// <summary>
        /// After load the ladder scrolls to its first row and turns on auto-centering.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            domControl.ScrollTo(0);
            domControl.SetAutoCenter(true);
        }

        /// <summary>
        /// The instrument dialog receives this window, which as IInstrumentObserver gets the chosen
        /// instrument through UpdateInstrument.
        /// </summary>
        private void OnInstrumentMenuClick(object sender, RoutedEventArgs e)
        {
            var window = new InstrumentWindow(this);
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// Switches to the chosen instrument; the reconnected flag is not used.
        /// </summary>
        void IInstrumentObserver.UpdateInstrument(Instrument2 selected, bool reconnected)
        {
            SelectInstrument(selected);
        }

        /// <summary>
        /// Flips Topmost and keeps the menu check mark in step with it.
        /// </summary>
        private void OnTopmostClick(object sender, RoutedEventArgs e)
        {
            var newValue = !Topmost;
            topmostMenuItem.IsChecked = newValue;
            Topmost = newValue;
        }

        /// <summary>
        /// Every key goes to the hotkey handler and is marked handled, so the routed event stops
        /// here.
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            hotkeys.OnKeyDown(e);
            e.Handled = true;
        }

        /// <summary>
        /// Key releases go to the hotkey handler in the same way.
        /// </summary>
        private void OnKeyUpHandler(object sender, KeyEventArgs e)
        {
            hotkeys.OnKeyUp(e);
            e.Handled = true;
        }

        /// <summary>
        /// Opens the same instrument dialog as the menu item.
        /// </summary>
        private void OnOrdersButtonClick(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            var window = new InstrumentWindow(this);
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// The first two combo entries are the no-strategy item and the add-strategy item, so
        /// properties open only for an added strategy.
        /// </summary>
        private void OnStrategyPropertiesClick(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            try
            {
                this.LogInfo(StringTable.Get(-1745258149));
                if (strategyCombo.SelectedIndex < 2)
                    return;

                if (selectedStrategy == null)
                    return;

                var settingsDialog = new PropertyBrowser(selectedStrategy);
                settingsDialog.Owner = this;
                settingsDialog.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Left click toggles OCO mode; either way the pending orders are dropped and the ladder is
        /// shown an empty list, and green marks the mode as on.
        /// </summary>
        private void OnOcoBorderMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsDesignMode())
                return;

            if (e.ChangedButton != MouseButton.Left)
                return;

            linkedOrders.Clear();
            lock (linkedOrders)
                domControl.SetLinkedOrders(linkedOrders);

            linked = !linked;
            ocoBorder.Background = linked ? Brushes.Green : Brushes.Transparent;
        }

        /// <summary>
        /// Re-centers the ladder on the best bid.
        /// </summary>
        private void OnResetViewClick(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;
            domControl.CenterOnBestBid();
        }

        /// <summary>
        /// Scrolls the ladder up, unless in design mode.
        /// </summary>
        private void OnScrollUpClick(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;
            domControl.ScrollUp();
        }

        /// <summary>
        /// Scrolls the ladder down, unless in design mode.
        /// </summary>
        private void OnScrollDownClick(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;
            domControl.ScrollDown();
        }

        /// <summary>
        /// Returns a copy of the instrument's candle for the interval rather than the instrument's
        /// own object; any other interval gives an empty candle.
        /// </summary>
        public SyveFen.Candle GetHistogramCandle(HistogramInterval interval)
        {
            switch (interval)
            {
                case HistogramInterval.Contract:
                    return instrument.GetContractCandle().Copy();
                case HistogramInterval.CurrentDay:
                    return instrument.CurrentCandle.Copy();
                case HistogramInterval.CurrentMonth:
                    return instrument.GetCurrentMonthCandle().Copy();
                case HistogramInterval.CurrentWeek:
                    return instrument.GetCurrentWeekCandle().Copy();
                case HistogramInterval.LastDay:
                    return instrument.GetPreviousDayCandle().Copy();
                case HistogramInterval.LastMonth:
                    return instrument.GetPreviousMonthCandle().Copy();
                case HistogramInterval.LastWeek:
                    return instrument.GetPreviousWeekCandle().Copy();
            }
            return new SyveFen.Candle();
        }

        public Window GetWindow()
        {
            return this;
        }

        /// <summary>
        /// Instrument tick size converted through double to decimal.
        /// </summary>
        public decimal TickSize
        {
            get { return (decimal)(double)instrument.TickSize; }
        }

        /// <summary>
        /// Falls back to 1 before a security is known.
        /// </summary>
        public decimal GetTickCost()
        {
            if (security != null)
                return security.TickCost;

            return 1;
        }

        /// <summary>
        /// Decimal places used to show the instrument's prices.
        /// </summary>
        public int GetDigits()
        {
            return instrument.GetDecimals();
        }

        /// <summary>
        /// Read live from the depth book, unlike the bestAsk field.
        /// </summary>
        public OBVENOMarketDepthEventArgs GetBestAsk()
        {
            return instrument.Depth.BestAsk();
        }

        /// <summary>
        /// Read live from the depth book, unlike the bestBid field.
        /// </summary>
        public OBVENOMarketDepthEventArgs GetBestBid()
        {
            return instrument.Depth.BestBid();
        }

        private void OnFormsHostMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void OnFormsHostChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clicking a volume cell copies its volume into the quantity input; other senders are
        /// ignored.
        /// </summary>
        private void OnVolumeCellClick(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;

            var cell = sender as VolumeCell;
            if (cell == null)
                return;

            qtyInput.Value = cell.Volume;
        }

        /// <summary>
        /// Clears the ladder's trade data, unless in design mode.
        /// </summary>
        private void OnClearClick(object sender, RoutedEventArgs e)
        {
            if (IsDesignMode())
                return;
            domControl.ClearAllTrades();
        }

        private void OnLoadTemplateClick(object sender, RoutedEventArgs e)
        {
            LoadTemplate(true, true);
        }

        /// <summary>
        /// Reads a JSON DomTemplate from a file under the current directory, one of two names
        /// chosen by defaultTemplate, and applies its canvas settings. The template size is applied
        /// first and, with keepSize, the previous window size is put back; the ladder host width is
        /// always restored. Errors are logged.
        /// </summary>
        public void LoadTemplate(bool defaultTemplate, bool keepSize)
        {
            try
            {
                var file = StringTable.Get(-1745258117);
                if (!defaultTemplate)
                    file = StringTable.Get(-1745258230);

                var width = Width;
                var height = Height;
                var tableWidth = formsHost.Width;
                var jsonContents = File.ReadAllText(Directory.GetCurrentDirectory() + StringTable.Get(-1745257614) + file);
                var layout = JSONHelper.Deserialize<DomTemplate>(jsonContents);
                Width = layout.Width;
                Height = layout.Height;
                domCanvas.LoadSettings(layout.Canvas);

                if (keepSize)
                {
                    Width = width;
                    Height = height;
                }

                formsHost.Width = tableWidth;
            }
            catch (Exception ex)
            {
                this.LogError(ex.Message);
            }
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Set before any unhooking, so the public flag reads as closing from this point on.
            IsClosing = true;
            MainWindow.RemoveShutdownHandler(RefreshDom);
            // The feed, instrument and theme handlers hooked by this window are unhooked, so the
            // closed window is no longer kept alive or updated by them.
            AppSession.GetFeedClient().RemoveConnectedHandler(OnConnectedChanged);
            // The stored lambda is the second of the two connect handlers hooked in the
            // constructor.
            AppSession.GetFeedClient().RemoveConnectedHandler(connectedHandler);
            AppSession.GetFeedClient().NewPortfolios -= OnNewPortfolios;
            AppSession.GetFeedClient().NewSecurities -= OnNewSecurities;
            AppSession.GetFeedClient().NewPositions -= UpdatePositions;
            AppSession.GetFeedClient().PositionsChanged -= UpdatePositions;
            AppSession.GetFeedClient().OrderChanged -= OnOrderChanged;
            AppSession.GetFeedClient().NewOrders -= OnNewOrders;
            OBVENO.View.Themes.ThemeSelector.ThemeChanged -= OnThemeChanged;
            if (instrument != null)
            {
                instrument.RemoveDepthHandler(OnNewDepthData);
                instrument.RemoveTicksHandler(OnNewTick);
                instrument.RemoveSecurityHandler(OnSecurityReceived);
                instrument.NewDay -= OnNewDay;
            }
        }

        /// <summary>
        /// The menu check state drives both the canvas and the ladder, keeping their design modes
        /// equal.
        /// </summary>
        private void OnDesignMenuClick(object sender, RoutedEventArgs e)
        {
            domCanvas.DesignMode = designMenuItem.IsChecked;
            domControl.SetDesignMode(domCanvas.DesignMode);
        }

        /// <summary>
        /// Values that are not int are ignored; the null check covers the decimal input not
        /// existing yet.
        /// </summary>
        private void OnQuantityChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(e.NewValue is int))
                return;

            quantity = (int)e.NewValue;
            if (qtyDecimalInput != null)
                qtyDecimalInput.Value = quantity;
        }

        /// <summary>
        /// Left click toggles the ladder lock; while locked, ConfirmOrderAction refuses manual
        /// orders and the border turns maroon with an unlock tooltip.
        /// </summary>
        private void OnLockBorderMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            domControl.SetLocked(!domControl.IsLocked());
            if (domControl.IsLocked())
            {
                lockBorder.ToolTip = AppResources.Unlock;
                lockBorder.Background = Brushes.Maroon;
                return;
            }

            lockBorder.ToolTip = AppResources.Lock;
            lockBorder.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Index 0 clears the strategy, index 1 opens the strategy picker, and higher indexes
        /// select an added strategy.
        /// </summary>
        private void OnStrategySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (strategyCombo.SelectedIndex == 0)
                {
                    this.LogInfo(StringTable.Get(-1745258068));
                    selectedStrategy = null;
                }

                if (strategyCombo.SelectedIndex == 1)
                {
                    // The handler is kept in a variable so the same delegate can be removed once
                    // the modal dialog closes.
                    Action<IStrategy> handler = AddStrategy;
                    var window = new StrategySelectionWindow();
                    window.Owner = this;
                    window.AddStrategyChosenHandler(handler);
                    window.ShowDialog();
                    window.RemoveStrategyChosenHandler(handler);
                }

                if (strategyCombo.SelectedIndex > 1)
                {
                    var strategy = (IStrategy)strategyCombo.SelectedItem;
                    selectedStrategy = strategy;
                    this.LogInfo(StringTable.Get(-1745258059));
                    // A custom strategy's messages are logged, hooked once per strategy.
                    if (!subscribedStrategies.Contains(strategy))
                    {
                        if (selectedStrategy is CustomStrategies.IStrategy custom)
                            custom.OnMessages += message => this.LogInfo(message);
                        subscribedStrategies.Add(strategy);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A single changed order triggers the same full order refresh as new orders.
        /// </summary>
        private void OnOrderChanged(Order order)
        {
            OnNewOrders(new[] { order });
        }

        /// <summary>
        /// Starts dragging formsHost on the canvas from the point under the mouse, converted to
        /// canvas coordinates.
        /// </summary>
        private void OnDomMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var xofset = Canvas.GetLeft(formsHost);
            var yofset = Canvas.GetTop(formsHost);
            domCanvas.BeginDrag(formsHost, new Point(xofset + e.X, yofset + e.Y));
        }

        /// <summary>
        /// Reloads orders, portfolios, positions and the instrument on each connect and disconnect.
        /// </summary>
        private void OnConnectedChanged(bool connected)
        {
            SubscribeFeed();
        }

        /// <summary>
        /// Canvas brushes are rebuilt for the new theme.
        /// </summary>
        private void OnThemeChanged(object sender, EventArgs e)
        {
            domCanvas.ResetBrushes();
        }

        /// <summary>
        /// Adds only portfolios not yet in the combo and selects the first when nothing is
        /// selected; existing entries and the selection are kept.
        /// </summary>
        private void UpdatePortfolios()
        {
            portfolios = AppSession.GetFeedClient().Portfolios.ToList();
            foreach (var account in portfolios)
            {
                if (portfolioCombo.Items.Contains(account))
                    continue;
                portfolioCombo.Items.Add(account);
            }

            if (portfolioCombo.Items.Count != 0 && portfolioCombo.SelectedIndex == -1)
                portfolioCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// On connect the combo is rebuilt from scratch; clearing it drops the selection, so the
        /// first portfolio is selected again, and the instrument is then selected anew to find its
        /// security.
        /// </summary>
        private void ReloadPortfolios()
        {
            if (AppSession.GetFeedClient().GetReadyFlag())
                loadingGrid.Visibility = Visibility.Visible;

            portfolioCombo.Items.Clear();
            portfolios = AppSession.GetFeedClient().Portfolios.ToList();
            foreach (var account in portfolios)
                portfolioCombo.Items.Add(account);

            if (portfolioCombo.Items.Count != 0 && portfolioCombo.SelectedIndex == -1)
                portfolioCombo.SelectedIndex = 0;

            SelectInstrument(instrument);
        }

        /// <summary>
        /// Title is built from two table strings around the instrument name.
        /// </summary>
        private void UpdateTitle()
        {
            Title = StringTable.Get(-1745256721) + instrument.Name + StringTable.Get(-1745239718);
        }

        /// <summary>
        /// Both price inputs start at 0 and step by the security's tick size.
        /// </summary>
        private void ResetPriceInputs()
        {
            limitPriceInput.Value = triggerPriceInput.Value = 0m;
            limitPriceInput.Increment = triggerPriceInput.Increment = security.TickSize;
        }

        /// <summary>
        /// Runs on the dispatcher: the strategy is bound to the current security, portfolio and
        /// feed client, then added to the combo and selected, which runs OnStrategySelectionChanged
        /// and makes it the active strategy.
        /// </summary>
        private void AddStrategy(IStrategy strategy)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (strategy == null)
                        return;

                    strategy.Security = security;
                    strategy.Portfolio = portfolio;
                    strategy.SetConnector(AppSession.GetFeedClient());
                    strategies.Add(strategy);

                    if (portfolio != null && security != null)
                    {
                        if (!strategiesByPortfolio.ContainsKey(portfolio))
                            strategiesByPortfolio.Add(portfolio, new Dictionary<Security, IStrategy>());

                        if (!strategiesByPortfolio[portfolio].ContainsKey(security))
                            strategiesByPortfolio[portfolio].Add(security, strategy);
                    }

                    strategyCombo.Items.Add(strategy);
                    strategyCombo.SelectedItem = strategy;
                }
                catch (Exception)
                {
                }
            }));
        }
    }
}
