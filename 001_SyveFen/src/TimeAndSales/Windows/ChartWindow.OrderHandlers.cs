/*
 * Turns chart-window button, key, mouse and text events into trading actions and window changes.
 * Cancel handlers share one pattern: they confirm through CheckAllowingToOpenPosition, copy the
 * matching active orders out of the feed registry's order list while holding its lock, and then
 * cancel each copy after the lock is released. Order entry runs from PlaceOrder to
 * CheckAllowingToOpenPosition and then SubmitOrder. SubmitOrder sends the order either to the
 * attached strategy or to the feed registry. Most handlers wrap their body in a catch-all, so a
 * failure ends the action silently.
 */
namespace TimeAndSales.Windows {
    using System;

    public sealed partial class ChartWindow : System.Windows.Window, IChartHost, OBVENO.Common.Logging.ILoggerSource, IChartEvents, SyveFen.Chartingg.IChart {

        /// <summary>
        /// Subscriptions are stored in the onDisposed delegate field, so subscribing here adds to
        /// the same invocation list that field holds.
        /// </summary>
        public event System.Action SourceNameChanged {
            add {
                System.Action handler = this.onDisposed;
                System.Action handler2;
                // Lock-free update: combine against a snapshot and publish it with
                // CompareExchange. If another thread changed the field in between, the returned
                // value differs from the snapshot and the loop retries with the newer list.
                do {
                    handler2 = handler;
                    System.Action handler3 = (System.Action)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.onDisposed, handler3, handler2);
                } while ((object)handler != (object)handler2);
            }
            // Mirrors add: removes the handler from a snapshot and retries until the
            // CompareExchange lands on an unchanged field.
            remove {
                System.Action handler = this.onDisposed;
                System.Action handler2;
                do {
                    handler2 = handler;
                    System.Action handler3 = (System.Action)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.Action>(ref this.onDisposed, handler3, handler2);
                } while ((object)handler != (object)handler2);
            }
        }

        /// <summary>
        /// Cancels every active Buy order for this window's portfolio and security after
        /// confirmation. The log and confirmation calls sit outside the try, so an exception from
        /// the logging call reaches the caller.
        /// </summary>
        private void CancelBuyOrders(object sender, System.Windows.RoutedEventArgs args) {
            OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "ButtonCancelAllBuys_Click", new object[0]);
            if (!this.CheckAllowingToOpenPosition("Do you want to cancel all the current BUY orders?")) {
                return;
            }
            try {
                // lockTaken is passed by ref so the finally block releases the monitor only if
                // Enter actually acquired it.
                bool lockTaken = false;
                System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> ordersLock = null;
                System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> ordersToCancel;
                try {
                    ordersLock = AppState.FeedRegistry.Orders;
                    System.Threading.Monitor.Enter(ordersLock, ref lockTaken);
                    System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> allOrders = AppState.FeedRegistry.Orders;
                    // An order matches only if all four hold: Buy direction, same portfolio
                    // object, Active state and same security. Any other state, such as a filled
                    // order, is skipped.
                    System.Func<OBVENO.DataFeedsCore.Order, bool> predicate = (OBVENO.DataFeedsCore.Order order) => {
                        if (order.Direction != OBVENO.DataFeedsCore.OrderDirections.Buy)
                        {
                            return false;
                        }
                        if (order.Portfolio != portfolio)
                        {
                            return false;
                        }
                        if (order.State == OBVENO.DataFeedsCore.OrderStates.Active)
                        {
                            return order.Security == security;
                        }
                        return false;
                    };

                    // ToList materialises the matches while the lock is held, so the later loop
                    // works on a private copy and not on the shared list.
                    ordersToCancel = System.Linq.Enumerable.ToList<OBVENO.DataFeedsCore.Order>(System.Linq.Enumerable.Where<OBVENO.DataFeedsCore.Order>(allOrders, predicate));
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(ordersLock);
                    }
                }
                // CancelOrder runs after the lock is released, so the lock is held only while the
                // list is being read. An exception from any one cancel stops the loop, and the
                // empty catch discards it.
                foreach (OBVENO.DataFeedsCore.Order item in ordersToCancel)
                {
                    AppState.FeedRegistry.CancelOrder(item);
                }
            } catch {}
        }

        /// <summary>
        /// Same flow as CancelBuyOrders but keeps Sell orders. Here the log and confirmation calls
        /// are inside the try.
        /// </summary>
        private void CancelSellOrders(object sender, System.Windows.RoutedEventArgs args) {
            try {
                OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "ButtonCancelAllSells_Click", new object[0]);
                if (!this.CheckAllowingToOpenPosition("Do you want to cancel all the current SELL orders?")) {
                    return;
                }

                bool lockTaken = false;
                System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> ordersLock = null;
                System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> ordersToCancel;
                try
                {
                    ordersLock = AppState.FeedRegistry.Orders;
                    System.Threading.Monitor.Enter(ordersLock, ref lockTaken);
                    System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> allOrders = AppState.FeedRegistry.Orders;
                    // Matches Sell orders that are Active, on this portfolio and on this security.
                    System.Func<OBVENO.DataFeedsCore.Order, bool> predicate = (OBVENO.DataFeedsCore.Order order) => {
                        if (order.Direction != OBVENO.DataFeedsCore.OrderDirections.Sell)
                        {
                            return false;
                        }
                        if (order.Portfolio != portfolio)
                        {
                            return false;
                        }
                        if (order.State == OBVENO.DataFeedsCore.OrderStates.Active)
                        {
                            return order.Security == security;
                        }
                        return false;
                    };

                    ordersToCancel = System.Linq.Enumerable.ToList<OBVENO.DataFeedsCore.Order>(System.Linq.Enumerable.Where<OBVENO.DataFeedsCore.Order>(allOrders, predicate));
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(ordersLock);
                    }
                }
                foreach (OBVENO.DataFeedsCore.Order item in ordersToCancel)
                {
                    AppState.FeedRegistry.CancelOrder(item);
                }
            } catch {}
        }

        /// <summary>
        /// Cancels all active orders of either direction for this portfolio and security after one
        /// confirmation.
        /// </summary>
        private void CancelOrdersForSecurity(object sender, System.Windows.RoutedEventArgs args) {
            try {
                OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "ButtonCancelAll_Click", new object[0]);
                if (!this.CheckAllowingToOpenPosition("Do you want to cancel all the current orders?")) {
                    return;
                }
                bool lockTaken = false;
                System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> ordersLock = null;
                System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> ordersToCancel;
                try {
                    ordersLock = AppState.FeedRegistry.Orders;
                    System.Threading.Monitor.Enter(ordersLock, ref lockTaken);
                    System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> allOrders = AppState.FeedRegistry.Orders;
                    // Has no direction test, so Buy and Sell orders both match when the portfolio,
                    // Active state and security agree.
                    System.Func<OBVENO.DataFeedsCore.Order, bool> predicate = (OBVENO.DataFeedsCore.Order order) => {
                        if (order.Portfolio != portfolio)
                        {
                            return false;
                        }
                        if (order.State == OBVENO.DataFeedsCore.OrderStates.Active)
                        {
                            return order.Security == security;
                        }
                        return false;
                    };

                    ordersToCancel = System.Linq.Enumerable.ToList<OBVENO.DataFeedsCore.Order>(System.Linq.Enumerable.Where<OBVENO.DataFeedsCore.Order>(allOrders, predicate));
                } finally {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(ordersLock);
                    }
                }
                foreach (OBVENO.DataFeedsCore.Order item in ordersToCancel)
                {
                    AppState.FeedRegistry.CancelOrder(item);
                }
            } catch {}
        }

        /// <summary>
        /// Reverses a non-zero position with a market order of twice its size in the opposite
        /// direction. For example, a long of 3 sends a market Sell of 6, which leaves a short of 3.
        /// </summary>
        private void ClosePosition2(object sender, System.Windows.RoutedEventArgs args) {
            try {
                if (currentPosition.Volume != 0) {
                    OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "btReverse_Click", new object[0]);
                    OBVENO.DataFeedsCore.OrderDirections direction = OBVENO.DataFeedsCore.OrderDirections.Sell;
                    // A volume of exactly zero never reaches here, so this branch only picks Buy
                    // for a short (negative) position.
                    if (currentPosition.Volume <= 0) {
                        direction = OBVENO.DataFeedsCore.OrderDirections.Buy;
                    }

                    OBVENO.DataFeedsCore.OrderTypes type = OBVENO.DataFeedsCore.OrderTypes.Market;
                    decimal price = new decimal(0);
                    int? quantity = new int?(System.Math.Abs(currentPosition.Volume) * 2);
                    // This non-empty text is passed to PlaceOrder as the confirmation prompt, so
                    // BuildOrderText is not used for this order.
                    string comment = "Buy market";
                    this.PlaceOrder(direction, type, price, quantity, comment);
                }
            } catch {}
        }

        /// <summary>
        /// Cancels active orders on the portfolio's account for this security, then flattens the
        /// current position.
        /// </summary>
        private void CancelAccountOrders(object sender, System.Windows.RoutedEventArgs args) {
            try {
                // Debounce: a second click within 1.5 seconds of the last accepted one is ignored.
                // The timestamp is updated before confirmation, so a declined dialog still starts
                // a new 1.5-second window.
                if (System.DateTime.Now < lastRefreshTime.AddSeconds(1.5)) {
                    return;
                }
                this.lastRefreshTime = System.DateTime.Now;
                OBVENO.Common.Logging.LoggerHelper.LogInfo(this, "btCloseEntirePosition_Click", new object[0]);
                if (!this.CheckAllowingToOpenPosition("Do you want to close all the current position?")) {
                    return;
                }

                bool lockTaken = false;
                System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> ordersLock = null;
                System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> ordersToCancel;
                try {
                    ordersLock = AppState.FeedRegistry.Orders;
                    System.Threading.Monitor.Enter(ordersLock, ref lockTaken);
                    System.Collections.Generic.List<OBVENO.DataFeedsCore.Order> allOrders = AppState.FeedRegistry.Orders;
                    System.Func<OBVENO.DataFeedsCore.Order, bool> predicate = (OBVENO.DataFeedsCore.Order order) => {
                        // Compares by AccountID, not by portfolio object, so orders from other
                        // portfolio objects with the same account ID also match. Either direction
                        // counts.
                        if (order.Portfolio.AccountID != portfolio.AccountID)
                        {
                            return false;
                        }
                        if (order.State == OBVENO.DataFeedsCore.OrderStates.Active)
                        {
                            return order.Security == security;
                        }
                        return false;
                    };

                    ordersToCancel = System.Linq.Enumerable.ToList<OBVENO.DataFeedsCore.Order>(System.Linq.Enumerable.Where<OBVENO.DataFeedsCore.Order>(allOrders, predicate));
                } finally {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(ordersLock);
                    }
                }
                foreach (OBVENO.DataFeedsCore.Order item in ordersToCancel)
                {
                    AppState.FeedRegistry.CancelOrder(item);
                }
                // After the cancels, a non-zero position is closed with the order gpw returns for
                // it. That order goes through SubmitOrder without a second confirmation.
                if (currentPosition.Volume != 0) {
                    OBVENO.DataFeedsCore.Order order = AppState.FeedRegistry.gpw(currentPosition);
                    this.SubmitOrder(order);
                }
            } catch {}
        }

        /// <summary>
        /// Builds an order from tick-based prices, confirms it and submits it. Prices come in as
        /// tick counts and are multiplied by the tick size of the spread instrument or the single
        /// instrument.
        /// </summary>
        private void PlaceOrder(OBVENO.DataFeedsCore.OrderDirections direction, OBVENO.DataFeedsCore.OrderTypes orderType, decimal price, int? quantity, string confirmationText) {
            try {
                decimal tickSize = new decimal(0);
                if (isSpread) {
                    tickSize = (decimal)spreadInstrument.TickSize;
                } else {
                    tickSize = (decimal)instrument.TickSize;
                }
                // DateTime.Today is midnight of the current local date. Good-till-cancel orders
                // get DateTime.MaxValue, and every other time-in-force gets today.
                System.DateTime now = System.DateTime.Today;
                System.DateTime value = System.DateTime.MaxValue;
                if (expiryType != TimeInForce.GoodTillCancel) {
                    value = now;
                }

                // Keeps the caller's price so that it can still serve as the trigger after price
                // is changed for stop orders below.
                decimal rawPrice = price;
                // Stop orders become StopLimit in stop-limit mode. The limit is offset by the
                // slippage in the trade's direction: with a raw price of 100 ticks and a slippage
                // of 2, a Buy gets a limit of 102 and a Sell gets 98. Outside that mode a plain
                // stop has its limit price set to 0.
                if (orderType == OBVENO.DataFeedsCore.OrderTypes.Stop) {
                    if (this.IsStopLimitMode()) {
                        orderType = OBVENO.DataFeedsCore.OrderTypes.StopLimit;
                        if (direction == OBVENO.DataFeedsCore.OrderDirections.Buy) {
                            price = rawPrice + this.GetSlippage();
                        } else {
                            price -= this.GetSlippage();
                        }
                    } else {
                        price = new decimal(0);
                    }
                }

                // A null quantity falls back to defaultQuantity. Any value that is present is used
                // as given, including 0.
                int volume = defaultQuantity;
                if (quantity.HasValue) {
                    volume = quantity.Value;
                }

                var order = new OBVENO.DataFeedsCore.Order();
                order.Direction = direction;
                order.Security = security;
                order.Type = orderType;
                // Example: price 40 ticks with a tick size of 0.25 gives 10. The trigger is scaled
                // the same way from the unadjusted raw price.
                order.Price = price * tickSize;
                order.QuantityToFill = volume;
                order.Portfolio = portfolio;
                order.TriggerPrice = rawPrice * tickSize;
                order.ExpiryDate = new DateTime?(value);
                order.OCOGroup = ocoGroup;

                // Limit orders carry no trigger, so the trigger set just above is cleared for
                // them.
                if (order.Type == OBVENO.DataFeedsCore.OrderTypes.Limit)
                {
                    order.TriggerPrice = 0;
                }

                // Only an empty prompt is replaced with generated text. A null prompt is passed on
                // unchanged.
                if (confirmationText == string.Empty)
                {
                    confirmationText = this.BuildOrderText(order);
                }
                if (this.CheckAllowingToOpenPosition(confirmationText))
                {
                    this.SubmitOrder(order);
                }
                return;
            } catch {}
        }

        /// <summary>
        /// With a strategy attached, the order goes only to the strategy and the feed registry is
        /// not called. A strategy error is shown in an error dialog instead of being swallowed.
        /// </summary>
        private void SubmitOrder(OBVENO.DataFeedsCore.Order order) {
            try {
                if (strategy != null) {
                    try {
                        strategy.CallOpenOrder(order);
                        return;
                    } catch (System.Exception ex) {
                        Dialogs.dld(ex.Message, "Order Calling", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        return;
                    }
                }
                AppState.FeedRegistry.RegisterOrder(order);
            } catch {}
        }

        /// <summary>
        /// Builds the confirmation question from the direction, QuantityToFill and the already
        /// tick-scaled Price. Order types not listed here get an empty string.
        /// </summary>
        private string BuildOrderText(OBVENO.DataFeedsCore.Order order) {
            if (order.Type == OBVENO.DataFeedsCore.OrderTypes.Market) {
                return string.Format("Do you want to place {0} {1} order on the market?", order.Direction == OBVENO.DataFeedsCore.OrderDirections.Buy ? "Buy" : "Sell", order.QuantityToFill);
            }
            if (order.Type == OBVENO.DataFeedsCore.OrderTypes.Limit) {
                return string.Format("Do you want to place {0} {1} order on {2} price?", order.Direction == OBVENO.DataFeedsCore.OrderDirections.Buy ? "Buy" : "Sell", order.QuantityToFill, order.Price);
            }
            if (order.Type == OBVENO.DataFeedsCore.OrderTypes.Stop) {
                return string.Format("Do you want to place {0} {1} limit order on {2} price?", order.Direction == OBVENO.DataFeedsCore.OrderDirections.Buy ? "Buy" : "Sell", order.QuantityToFill, order.Price);
            }
            if (order.Type == OBVENO.DataFeedsCore.OrderTypes.StopLimit) {
                return string.Format("Do you want to place {0} {1} stop limit order on {2} price?", order.Direction == OBVENO.DataFeedsCore.OrderDirections.Buy ? "Buy" : "Sell", order.QuantityToFill, order.Price);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns true without asking in one-click mode or when confirmations are disabled.
        /// Otherwise it returns true only if the user answers Yes. An exception, for example from
        /// the dialog, yields false, which blocks the action.
        /// </summary>
        public bool CheckAllowingToOpenPosition(string e) {
            try {
                if (chartBox.TradingSettings.OneClickMode) {
                    return true;
                }
                if (confirmationDisabled) {
                    return true;
                }
                System.Windows.MessageBoxResult messageBoxResult = Dialogs.dld(e, "Are you sure?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                return messageBoxResult == System.Windows.MessageBoxResult.Yes;
            } catch {}
            return false;
        }

        /// <summary>
        /// Flips the chart-trader setting and then re-reads it, so the grid's visibility follows
        /// the stored value and not the local b.
        /// </summary>
        private void ToggleSettingsPanel(object sender, System.Windows.RoutedEventArgs args) {
            try {
                bool b = !this.IsChartTraderEnabled();
                this.SetChartTraderEnabled(b);
                if (this.IsChartTraderEnabled()) {
                    this.chartTraderGrid.Visibility = System.Windows.Visibility.Visible;
                } else {
                    this.chartTraderGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
                return;
            } catch {}
        }

        /// <summary>
        /// Does nothing; the exception event is received and ignored.
        /// </summary>
        private void HandleBindingError(object sender, System.Windows.ExceptionRoutedEventArgs args) {
        }

        /// <summary>
        /// Copies the toggle state to the chart's order placer and redraws right away, so the
        /// change appears without waiting for the next draw.
        /// </summary>
        private void ToggleOrderPlacerActive(object sender, System.Windows.RoutedEventArgs args) {
            try {
                bool isChecked = this.activeToggle.IsChecked;
                chartBox.OrderPlacer.IsActive = isChecked;
                chartBox.DrawNow(false);
                return;
            } catch {}
        }

        private void HandlePlaceholderClick(object sender, System.Windows.RoutedEventArgs args) {
        }

        /// <summary>
        /// Forwards the key press to the event hub. Any exception is swallowed.
        /// </summary>
        private void HandleKeyDown(object sender, System.Windows.Input.KeyEventArgs args) {
            try {
                this.eventHub.bsh(args);
            } catch {
                 return;
            }
        }

        private void HandleKeyUp(object sender, System.Windows.Input.KeyEventArgs args) {
            try {
                this.eventHub.bsi(args);
            } catch {
                 return;
            }
        }

        /// <summary>
        /// Opens a modal properties window for the strategy, owned by this window, only when the
        /// order-type combo's selected index is 2 or higher and a strategy is attached.
        /// </summary>
        private void OpenStrategyDialog(object sender, System.Windows.Input.MouseButtonEventArgs args) {
            try {
                if (orderTypeComboBox.SelectedIndex < 2) {
                    return;
                }
                if (strategy != null) {
                    ObjectPropertiesWindow formStrategyDataSettings = new ObjectPropertiesWindow(strategy);
                    formStrategyDataSettings.Owner = this;
                    formStrategyDataSettings.ShowDialog();
                    return;
                }
            } catch (System.Exception) {}
        }

        /// <summary>
        /// Logs the message at info level with this window as the source and no format arguments.
        /// </summary>
        private void LogMessage(string message) {
            OBVENO.Common.Logging.LoggerHelper.LogInfo(this, message, new object[0]);
        }

        /// <summary>
        /// Keeps ocoGroup in step with the text box on every edit, so PlaceOrder always stamps the
        /// latest text on new orders.
        /// </summary>
        private void OnOcoGroupChanged(object sender, System.Windows.Controls.TextChangedEventArgs args) {
            this.ocoGroup = this.ocoGroupBox.Text;
        }

        private void HandleDataLoadError(object sender, System.Windows.ExceptionRoutedEventArgs args) {
        }

        /// <summary>
        /// Opens the property panel through its own click handler and then selects the third tab
        /// (index 2).
        /// </summary>
        private void ShowOrdersTab(object sender, System.Windows.RoutedEventArgs args) {
            try {
                this.OnTogglePropertyPanelClicked(null, null);
                mainTabs.SelectedIndex = 2;
                return;
            } catch {}
        }

        /// <summary>
        /// Shows a modal dialog over the chart's drawing-object collection and the chart itself.
        /// </summary>
        private void OpenDrawingObjectsDialog(object sender, System.Windows.RoutedEventArgs args) {
            DrawingObjectsDialog formBar = new DrawingObjectsDialog(this.chartBox.DrawingObjects, this.chartBox);
            formBar.Owner = this;
            formBar.ShowDialog();
        }

        private void AddAboveAskBelowBidMarker(object sender, System.Windows.RoutedEventArgs args) {
            this.chartBox.AddDrawingObject(new SyveFen.DrawingObjects.AboveAskBelowBid());
        }

        /// <summary>
        /// Passes the raw wheel delta to the chart's key worker. Marking the event handled keeps
        /// the routed event from bubbling to parent elements.
        /// </summary>
        private void HandleMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs args) {
            this.chartBox._keysWorker.OnMouseWheell(args.Delta);
            args.Handled = true;
        }

        /// <summary>
        /// Unlike HandleKeyDown, this has no try/catch, so an exception from the hub propagates.
        /// The key is marked handled so that parent elements do not process it as well.
        /// </summary>
        private void HandleShortcutKey(object sender, System.Windows.Input.KeyEventArgs args) {
            this.eventHub.bsh(args);
            args.Handled = true;
        }
    }
}
