/*
 * Connects one chart to the trading feed. It tracks the chart's security, portfolio, route,
 * position and active non-market orders, and turns them into drawing objects in TradingObjects;
 * CallDraw asks the chart to redraw them. Init must run after construction: it adds the position
 * object and order placer to the drawing list and subscribes to the feed client's trade, order and
 * position events, and Deinit removes those subscriptions. Feed events are filtered by Security
 * and SelectedPortfolio, kept in the locked orders cache, and rebuilt into drawings by
 * ChangeOrderList. User actions reach the feed through OpenOrder, which asks for confirmation and
 * may hold orders for OCO pairing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Strategies;
using OBVENO.View.WPFMessageBox;
using SyveFen.Chartingg;
using SyveFen.Chartingg.ChartControl;
using SyveFen.DrawingObjects;
using SyveFen.TradingModule;

namespace SyveFen.Chartingg
{
    public class TradingManager : BaseLoggerSource, INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves TradingObjects empty until Init adds the position object and order placer. Sets
        /// the defaults OpenOrder relies on: quantity 1 and DAY expiry. The position object starts
        /// with no position, and the order placer is bound to the same chart core.
        /// </summary>
        public TradingManager(ChartCore box)
        {
            ChartCore = box;
            TradingObjects = new List<DrawingObject>();
            VirtualOCO = new List<OrderObject>();
            CurrentPositionObject = new PositionObject(null, this, box);

            // Трейдинг
            Volume = 1;
            Tif = TIF.DAY;
            OrderPlacer = new OrderPlacer(box);
        }

        /// <summary>
        /// Default quantity: OpenOrder uses it whenever its volume argument is null, which covers
        /// the order placer callback and the bid/ask buttons.
        /// </summary>
        public int Volume
        {
            get => volume;
            set => volume = value;
        }

        /// <summary>
        /// OpenOrder turns this into an expiry: GTC gives a null expiry, and any other value gives
        /// today's date.
        /// </summary>
        public TIF Tif
        {
            get => tif;
            set => tif = value;
        }

        public OrderPlacer OrderPlacer
        {
            get => orderPlacer;
            set => orderPlacer = value;
        }

        public Portfolio SelectedPortfolio
        {
            get => selectedPortfolio;
            set => selectedPortfolio = value;
        }

        public bool FastOrderEntryEnabled
        {
            get => fastOrderEntryEnabled;
            set => fastOrderEntryEnabled = value;
        }

        public PositionObject CurrentPositionObject
        {
            get => currentPositionObject;
            set => currentPositionObject = value;
        }

        public List<DrawingObject> TradingObjects
        {
            get => tradingObjects;
            set => tradingObjects = value;
        }

        public List<OrderObject> VirtualOCO
        {
            get => virtualOCO;
            set => virtualOCO = value;
        }

        /// <summary>
        /// Rebinds the feed client only when the reference actually changes, so assigning the same
        /// strategy again does nothing. The binding reads Security and SelectedPortfolio as they
        /// are at that moment.
        /// </summary>
        public IStrategy SelectedStrategy
        {
            get => selectedStrategy;
            set
            {
                var isStrategyChanged = selectedStrategy != value;
                selectedStrategy = value;
                if (isStrategyChanged)
                    AppSession.GetFeedClient().BindStrategy(Security, SelectedPortfolio, selectedStrategy);
            }
        }

        /// <summary>
        /// Stores the route and remembers it for the current security, so switching securities can
        /// restore it. A null route, or a null Security, is kept in the field but not remembered.
        /// Example: with Security A, setting Route to "X" stores map[A] = "X"; after switching to B
        /// and back to A, the Security setter restores "X".
        /// </summary>
        public string Route
        {
            get => route;
            set
            {
                route = value;

                if (Security != null)
                {
                    if (route != null)
                    {
                        // The map is locked here and in the Security setter, so both the write and
                        // the lookup use the same lock.
                        lock (securityRouteMap)
                        {
                            if (securityRouteMap.ContainsKey(Security))
                            {
                                securityRouteMap[Security] = route;
                            }
                            else
                            {
                                securityRouteMap.Add(Security, route);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigning the same instance is ignored. Otherwise the PropertyChanged subscription moves
        /// from the old settings object to the new one, so only the current settings trigger
        /// recoloring. Then this object's own PropertyChanged is raised.
        /// </summary>
        public ChartTradingSettings TradingSettings
        {
            get => tradingSettings;
            set
            {
                if (tradingSettings == value)
                {
                    return;
                }

                if (tradingSettings != null)
                {
                    tradingSettings.PropertyChanged -= TradingSetingsChanged;
                }

                tradingSettings = value;
                tradingSettings.PropertyChanged += TradingSetingsChanged;
                OnPropertyChanged(ResourceStrings.LookupString(-1879444732));
            }
        }

        /// <summary>
        /// Any settings change makes every trading drawing refresh its colors while the list lock
        /// is held. A single drawing-objects redraw is requested afterwards.
        /// </summary>
        private void TradingSetingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (TradingObjects != null)
            {
                lock (TradingObjects)
                {
                    foreach (var item in TradingObjects)
                        item.UpdateColors();
                }
            }
            CallDraw?.SafeInvoke(ChartChangedArgs.DrawingObjects);
        }

        /// <summary>
        /// Switching to a different non-null security restores the route remembered for it, or an
        /// empty string if there is none, and then raises ChangedSecurity. Assigning null, or the
        /// same security, changes nothing else.
        /// </summary>
        public Security Security
        {
            get => security;
            set
            {
                var e = security;
                security = value;

                if (security != null)
                {
                    if (e != security)
                    {
                        var route = string.Empty;
                        lock (securityRouteMap)
                        {
                            if (securityRouteMap.ContainsKey(security))
                            {
                                route = securityRouteMap[security];
                            }
                        }

                        // Going through the Route setter writes the value back into
                        // securityRouteMap. A security seen for the first time therefore gets an
                        // empty-string entry.
                        Route = route;

                        ChangedSecurity?.SafeInvoke(security);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the position drawing in step with the new value and raises ChangedPosition on
        /// every assignment, even an unchanged one. It also takes the snapshot that ChangePositions
        /// compares against; null resets both snapshot values to zero.
        /// </summary>
        public Position CurrentPosition
        {
            get => currentPosition;
            set
            {
                currentPosition = value;

                if (CurrentPositionObject.Position != currentPosition)
                {
                    CurrentPositionObject.Position = currentPosition;
                }

                ChangedPosition?.SafeInvoke(currentPosition);

                if (currentPosition != null)
                {
                    // currentPnl and currentPnlPercent hold the UnrealizedPnL and Volume last
                    // seen. ChangePositions uses them to tell whether an update is worth reacting
                    // to.
                    currentPnl = currentPosition.UnrealizedPnL;
                    currentPnlPercent = currentPosition.Volume;
                }
                else
                    currentPnl = currentPnlPercent = 0;
            }
        }

        /// <summary>
        /// TRUE, если включен режим OCO
        /// </summary>
        public event Action<bool> ChangedOCOState;

        public event Action<Position> ChangedPosition;

        public event Action<ChartChangedArgs> CallDraw;

        public event Action<Security> ChangedSecurity;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both values are read from TradingSettings on every access. OpenOrder uses them only when
        /// converting Stop orders.
        /// </summary>
        private bool IsStopLimit => TradingSettings.StopMode == ChartTradingSettings.StopOrderMode.StopLimit;

        private int Slippage => TradingSettings.Slippage;

        /// <summary>
        /// The window stored here becomes the owner of every message box this class shows. Each
        /// call adds the two drawings and the five feed subscriptions again, and Deinit removes
        /// only the subscriptions.
        /// </summary>
        public void Init(Window chart)
        {
            parentChart = chart;

            lock (TradingObjects)
            {
                TradingObjects.Add(CurrentPositionObject);
                TradingObjects.Add(OrderPlacer);
            }

            // Order placer requests go through the public OpenOrder with a null volume. They
            // therefore get the default Volume, the TIF expiry, stop conversion and the
            // confirmation check.
            OrderPlacer.OnCallOpenOrder += (price, direction, type) =>
            {
                LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879444738) + price + ResourceStrings.LookupString(-1879445204) + type + ResourceStrings.LookupString(-1879445204) + direction);
                OpenOrder(direction, type, price, null);
            };

            AppSession.GetFeedClient().NewMyTrades += CreateOrdersFromMyTrades;
            AppSession.GetFeedClient().NewOrders += InitOrderList;
            AppSession.GetFeedClient().OrderChanged += ChangeOrder;
            AppSession.GetFeedClient().NewPositions += UpdatePosition;
            AppSession.GetFeedClient().PositionsChanged += ChangePositions;
        }

        /// <summary>
        /// Removes the same five feed handlers that Init added. The drawing list and the order
        /// placer handler stay as they are.
        /// </summary>
        public void Deinit()
        {
            AppSession.GetFeedClient().NewMyTrades -= CreateOrdersFromMyTrades;
            AppSession.GetFeedClient().NewOrders -= InitOrderList;
            AppSession.GetFeedClient().OrderChanged -= ChangeOrder;
            AppSession.GetFeedClient().NewPositions -= UpdatePosition;
            AppSession.GetFeedClient().PositionsChanged -= ChangePositions;
        }

        /// <summary>
        /// Определяет позицию для отображения
        /// </summary>
        /// Обновление позиции при добавлении инструмента на активные сообщения со страницы портфелей
        public void UpdatePosition()
        {
            // Picks the first feed position matching the selected portfolio and security. If
            // nothing matches, the result is null and CurrentPosition is cleared.
            var p = AppSession.GetFeedClient().Positions.FirstOrDefault(e => e.Portfolio == SelectedPortfolio &&
                                                           e.Security == Security);

            CurrentPosition = p;
        }

        /// <summary>
        /// Обновление позиции при добавлении в список активных сообщений
        /// </summary>
        private void UpdatePosition(IEnumerable<Position> positions)
        {
            // Only fills a CurrentPosition that is still empty. An existing one is kept even if
            // this batch holds another match; later changes to it arrive through ChangePositions.
            if (CurrentPosition != null)
                return;

            CurrentPosition = positions.FirstOrDefault(e => e.Portfolio == SelectedPortfolio &&
                                                            e.Security == Security);
        }

        /// <summary>
        /// Only the entry equal to CurrentPosition is considered. If its PnL or volume differs from
        /// the snapshot, ChangedPosition is raised. A volume change also rebuilds the order
        /// drawings, because ChangeOrderList marks the average-price level only while volume is
        /// non-zero. Example: the snapshot volume is 0 and the update has volume 5, so the drawings
        /// are rebuilt and the level at AveragePrice gets its mark.
        /// </summary>
        private void ChangePositions(IEnumerable<Position> positions)
        {
            Position pos = null;

            foreach (Position p in positions)
            {
                pos = p;

                if (pos != CurrentPosition)
                    continue;

                if (currentPnl != pos.UnrealizedPnL || 
                    currentPnlPercent != pos.Volume)
                {
                    ChangedPosition?.SafeInvoke(CurrentPosition);

                    if (currentPnlPercent != pos.Volume)
                    {
                        List<Order> tempOrderList;
                        lock (orders)
                        {
                            // Copying the cache under the lock lets ChangeOrderList run without
                            // holding the orders lock.
                            tempOrderList = orders.ToList();
                        }

                        ChangeOrderList(tempOrderList);
                    }
                }

                // The snapshot is written after the comparison, so the next event compares against
                // this update. Entries other than CurrentPosition skip this via continue.
                currentPnl = pos.UnrealizedPnL;
                currentPnlPercent = pos.Volume;
            }
        }

        /// <summary>
        /// Метод обновления списка активных заявок
        /// </summary>
        public void UpdateOrderList()
        {
            // Replaces the cache with the feed's active non-market orders for this security, from
            // any portfolio. Filtering by portfolio happens later, in ChangeOrderList and
            // GetOrders.
            List<Order> temp;
            lock (orders)
            {
                orders.Clear();
                orders.AddRange(AppSession.GetFeedClient().Orders.Where(e => e.Security == Security &&
                                                           e.State == OrderStates.Active &&
                                                           e.Type != OrderTypes.Market));

                temp = orders.ToList();
            }

            ChangeOrderList(temp);
        }

        /// <summary>
        /// Feed handler for new orders. It appends matching orders that are not cached yet and
        /// skips duplicates through Contains. The drawings are rebuilt only when something was
        /// added, and errors are logged rather than thrown.
        /// </summary>
        private void InitOrderList(IEnumerable<Order> activeOrders)
        {
            var changedOrders = false;
            List<Order> tempOrderList = null;
            try
            {
                lock (orders)
                {
                    foreach (var order in activeOrders.Where(e => e.Security == Security &&
                                                                  e.State == OrderStates.Active &&
                                                                  e.Type != OrderTypes.Market))
                    {
                        if (orders.Contains(order))
                            continue;

                        changedOrders = true;
                        orders.Add(order);
                    }

                    if (changedOrders)
                        tempOrderList = orders.ToList();
                }

                if (changedOrders)
                    ChangeOrderList(tempOrderList);
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Market orders are ignored. For this security, a Done order is removed and an Active
        /// order is added if it is missing; any other state leaves the cache unchanged. The
        /// drawings are rebuilt only when the cache really changed.
        /// </summary>
        private void ChangeOrder(Order order)
        {
            var changedOrders = false;
            var tmpOrderList = new List<Order>();

            if (order.Type == OrderTypes.Market)
                return;

            if (order.Security == Security)
            {
                if (order.State == OrderStates.Done)
                {
                    lock (orders)
                    {
                        if (orders.Contains(order))
                        {
                            orders.Remove(order);

                            tmpOrderList = orders.ToList();

                            changedOrders = true;
                        }
                    }
                }

                if (order.State == OrderStates.Active)
                {
                    lock (orders)
                    {
                        if (!orders.Contains(order))
                        {
                            orders.Add(order);

                            changedOrders = true;

                            tmpOrderList = orders.ToList();
                        }
                    }
                }
            }

            if (changedOrders)
                ChangeOrderList(tmpOrderList);
        }

        /// <summary>
        /// Rebuilds the order drawings from scratch: one OrderObject for each price level of the
        /// selected portfolio's orders, with limit and non-limit orders kept in separate groups.
        /// The second constructor argument starts at 0. It gains 1 when the level equals the
        /// average price of a non-zero position, and non-limit groups gain another 1 when a limit
        /// group shares their price. Example: limit and stop groups both at 100, position average
        /// 100 with volume 2; the limit group gets 1 and the stop group gets 2.
        /// </summary>
        private void ChangeOrderList(List<Order> newOrders)
        {
            Dictionary<decimal, List<Order>> limitOrdersMap = new Dictionary<decimal, List<Order>>();
            Dictionary<decimal, List<Order>> otherOrdersMap = new Dictionary<decimal, List<Order>>();

            try
            {
                lock (TradingObjects)
                {
                    // The exact type comparison removes only plain OrderObject drawings. The
                    // position object, order placer and trade markers stay.
                    TradingObjects.RemoveAll(e => e.GetType() == typeof(OrderObject));
                }

                // Сгруппируем лимитные заявки портфеля по цене
                foreach (var o in newOrders.Where(e => e.Portfolio == SelectedPortfolio &&
                                                       e.Type == OrderTypes.Limit))
                {
                    var price = o.Price;
                    if (o.Type == OrderTypes.Stop || o.Type == OrderTypes.StopLimit)
                    {
                        price = o.TriggerPrice;
                    }
                    if (!limitOrdersMap.ContainsKey(price))
                        limitOrdersMap.Add(price, new List<Order>());

                    limitOrdersMap[price].Add(o);
                }

                // Сгруппируем остальные заявки портфеля по цене
                foreach (var o in newOrders.Where(e => e.Portfolio == SelectedPortfolio &&
                                                       e.Type != OrderTypes.Limit))
                {
                    // Stop and StopLimit orders are placed at their trigger price, because
                    // OpenOrder may set Price to 0 or to a slippage-shifted value.
                    var price = o.Price;
                    if (o.Type == OrderTypes.Stop || o.Type == OrderTypes.StopLimit)
                    {
                        price = o.TriggerPrice;
                    }
                    if (!otherOrdersMap.ContainsKey(price))
                        otherOrdersMap.Add(price, new List<Order>());

                    otherOrdersMap[price].Add(o);
                }

                // Сформируем заявки из ордер-мэпа
                foreach (var keyValue in limitOrdersMap)
                {
                    var currentPrice = 0;
                    if (CurrentPosition != null && keyValue.Key == CurrentPosition.AveragePrice &&
                        CurrentPosition.Volume != 0)
                        currentPrice = 1;

                    lock (TradingObjects)
                    {
                        TradingObjects.Add(new OrderObject(keyValue.Value, currentPrice, this, ChartCore));
                    }
                }

                // Сформируем заявки из ордер-мэпа
                foreach (var keyValue in otherOrdersMap)
                {
                    var currentPrice = 0;
                    if (CurrentPosition != null && keyValue.Key == CurrentPosition.AveragePrice &&
                        CurrentPosition.Volume != 0)
                        currentPrice = 1;

                    // The extra count marks a non-limit group that shares its price with a limit
                    // group drawn in the loop above.
                    if (limitOrdersMap.ContainsKey(keyValue.Key))
                        currentPrice++;

                    lock (TradingObjects)
                    {
                        TradingObjects.Add(new OrderObject(keyValue.Value, currentPrice, this, ChartCore));
                    }
                }

                // One redraw is requested after all groups are added, not one per group.
                CallDraw?.SafeInvoke(ChartChangedArgs.DrawingObjects);
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Вернуть активные заявки
        /// </summary>
        public List<Order> GetOrders()
        {
            // Returns a new filtered list, so the caller can iterate it without holding the orders
            // lock.
            List<Order> result;
            lock (orders)
            {
                result = orders.Where(e => e.Portfolio == SelectedPortfolio && e.Security == Security).ToList();
            }

            return result;
        }

        /// <summary>
        /// Покупка по Ask
        /// </summary>
        public void BuyAsk()
        {
            // Uses the current ask as the limit price. A zero ask, meaning no quote is available,
            // sends nothing. The order goes through the public OpenOrder with a null volume, so
            // the default Volume and the confirmation check apply.
            var price = ChartCore.Data.Ask;

            if (price == 0)
                return;

            LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879444770));

            OpenOrder(OrderDirections.Buy, OrderTypes.Limit, price, null);
        }

        /// <summary>
        /// Продажа по Ask
        /// </summary>
        public void SellAsk()
        {
            // Same path as BuyAsk, with the Sell direction, at the ask.
            var price = ChartCore.Data.Ask;

            if (price == 0)
                return;

            LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879444790));
            OpenOrder(OrderDirections.Sell, OrderTypes.Limit, price, null);
        }

        /// <summary>
        /// Покупка по Bid
        /// </summary>
        public void BuyBid()
        {
            // Limit buy at the current bid. A zero bid sends nothing.
            var price = ChartCore.Data.Bid;

            if (price == 0)
                return;

            LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879444827));
            OpenOrder(OrderDirections.Buy, OrderTypes.Limit, price, null);
        }

        /// <summary>
        /// Продажа по Bid
        /// </summary>
        public void SellBid()
        {
            // Limit sell at the current bid. A zero bid sends nothing.
            var price = ChartCore.Data.Bid;

            if (price == 0)
                return;

            LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879444847));
            OpenOrder(OrderDirections.Sell, OrderTypes.Limit, price, null);
        }

        /// <summary>
        /// Обноление списка применных сделок
        /// </summary>
        public void UpdateMyTradesList()
        {
            // Removes all trade markers first, then recreates one for each feed trade of this
            // security and portfolio. Calling it repeatedly therefore never duplicates markers.
            var temp = AppSession.GetFeedClient().MyTrades.Where(e => e.Security == Security &&
                                                    e.Portfolio == SelectedPortfolio).ToList();

            ClearDrawingMyTradesList();
            InitMyTradesList(temp);
        }

        private void ClearDrawingMyTradesList()
        {
            try
            {
                lock (TradingObjects)
                {
                    TradingObjects.RemoveAll(e => e.GetType() == typeof(MyTradeObject));
                }
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Feed handler that adds markers for new matching trades on top of the existing ones,
        /// without clearing them.
        /// </summary>
        private void CreateOrdersFromMyTrades(IEnumerable<MyTrade> mytrades)
        {
            InitMyTradesList(mytrades.Where(e => e.Security == Security &&
                                                 e.Portfolio == SelectedPortfolio).ToList());
        }

        /// <summary>
        /// All markers are added under one lock. An exception is logged, and the trades after the
        /// failing one are skipped.
        /// </summary>
        private void InitMyTradesList(IEnumerable<MyTrade> mytrades)
        {
            try
            {
                lock (TradingObjects)
                {
                    foreach (var mtrade in mytrades)
                    {
                        TradingObjects.Add(new MyTradeObject(mtrade, this, ChartCore));
                    }
                }
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Отмена всех заявок на покупку
        /// </summary>
        public void CancelBids()
        {
            // Asks for confirmation, then copies the matching active buy orders under the lock and
            // cancels each one outside it. The cache is not changed here; ChangeOrder removes an
            // order once it arrives as Done.
            if (!CheckAllowingToOpenPosition(ResourceStrings.LookupString(-1879444852)))
            {
                return;
            }

            try
            {
                List<Order> temp;

                lock (orders)
                {
                    temp = orders.Where(e => e.Direction == OrderDirections.Buy &&
                                      e.Portfolio == SelectedPortfolio &&
                                      e.State == OrderStates.Active &&
                                      e.Security == Security).ToList();
                }

                foreach (var o in temp)
                {
                    AppSession.GetFeedClient().CancelOrder(o);
                }
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Отмена всех заявок на продажу
        /// </summary>
        public void CancelAsks()
        {
            // Mirror of CancelBids for active sell orders of this security and portfolio.
            if (!CheckAllowingToOpenPosition(ResourceStrings.LookupString(-1879444912)))
            {
                return;
            }

            try
            {
                List<Order> temp;
                lock (orders)
                {
                    temp = orders.Where(e => e.Direction == OrderDirections.Sell &&
                                             e.Portfolio == SelectedPortfolio &&
                                             e.State == OrderStates.Active &&
                                             e.Security == Security).ToList();
                }

                foreach (var o in temp)
                {
                    AppSession.GetFeedClient().CancelOrder(o);
                }
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Отмена всех заявок
        /// </summary>
        public void CancelAll(bool askquestion = true)
        {
            // Passing false skips the confirmation. FlattenEverything does this after asking its
            // own question.
            if (askquestion)
            {
                if (!CheckAllowingToOpenPosition(ResourceStrings.LookupString(-1879444957)))
                {
                    return;
                }
            }

            try
            {
                List<Order> temp;

                lock (orders)
                {
                    temp = orders.Where(e => e.Portfolio == SelectedPortfolio &&
                                             e.State == OrderStates.Active &&
                                             e.Security == Security).ToList();
                }


                foreach (var o in temp)
                {
                    AppSession.GetFeedClient().CancelOrder(o);
                }
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Закрытие позиции
        /// </summary>
        public void ClosePosition(Position position)
        {
            // Zero volume does nothing. The feed client builds the closing order, and only its
            // direction, type, price and quantity are passed on. OpenOrder then builds a new
            // Order, applying TIF, stop conversion and a confirmation. A null position throws, and
            // the error is logged.
            try
            {
                if (position.Volume == 0)
                {
                    return;
                }

                //Открытие заявки встречной позиции закрытия
                var neworder = AppSession.GetFeedClient().CreateClosingOrder(position);

                OpenOrder(neworder.Direction, neworder.Type, neworder.Price, neworder.QuantityToFill);
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }



        /// <summary>
        /// модификация заявки
        /// </summary>
        /// <param name="order">заявка старая</param>
        /// <param name="newOrder">заявка новая</param>
        public void ModifyOrder(Order order, Order newOrder)
        {
            // Routed through the selected strategy when there is one, otherwise through the feed
            // client. A failure is shown to the user in a box owned by the chart; if even that
            // fails, it is logged.
            try
            {
                if (SelectedStrategy != null)
                {
                    SelectedStrategy.CallModifyOrder(order, newOrder);
                }
                else
                {
                    AppSession.GetFeedClient().ModifyOrder(order, newOrder);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    WPFMessageBox.Show(parentChart, ex.Message, ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception e)
                {
                    this.LogError(string.Empty, e);
                }
            }
        }

        /// <summary>
        /// Закрыть заявку и перевернуть позицию на противоположную
        /// </summary>
        public void Reverse()
        {
            try
            {
                // A market order against the position for twice its absolute size closes it and
                // opens the same size on the other side. Example: volume 3 sends Sell 6, leaving
                // -3. The question is passed in, so PrepareQuestion is skipped. A null
                // CurrentPosition throws, and the error is logged.
                OpenOrder(CurrentPosition.Volume > 0 ? OrderDirections.Sell : OrderDirections.Buy, OrderTypes.Market, 0, Math.Abs(CurrentPosition.Volume) * 2, ResourceStrings.LookupString(-1879444981));
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Снять все заявки и закрыть позицию
        /// </summary>
        public void FlattenEverything()
        {
            // One confirmation covers the cancels. The closing order then goes through OpenOrder
            // with an empty question, so it is confirmed again unless one-click mode is on or
            // space is held.
            if (!CheckAllowingToOpenPosition(ResourceStrings.LookupString(-1879444012)))
            {
                return;
            }

            try
            {
                CancelAll(false);

                if (CurrentPosition.Volume != 0)
                {
                    //Открытие заявки встречной позиции закрытия
                    var neworder = AppSession.GetFeedClient().CreateClosingOrder(CurrentPosition);

                    OpenOrder(neworder.Direction, neworder.Type, neworder.Price, neworder.QuantityToFill);
                }
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Открытие ордера
        /// </summary>
        public void OpenOrder(OrderDirections direction, OrderTypes type, decimal price, int? volume, string question = "")
        {
            // DateTime.Today is local midnight of the current day, giving a day order. GTC leaves
            // the expiry unset.
            DateTime? expiry = DateTime.Today;
            if (Tif == TIF.GTC)
                expiry = null;

            var tempPrice = price;

            // In stop-limit mode a Stop becomes a StopLimit whose limit price is shifted by
            // Slippage away from the trigger: up for buys, down for sells. In plain stop mode the
            // price becomes 0. tempPrice keeps the caller's price as the trigger. Example: a buy
            // stop at 100 with slippage 2 gives trigger 100 and limit 102; a sell gives 98.
            if (type == OrderTypes.Stop)
            {
                if (IsStopLimit)
                {
                    type = OrderTypes.StopLimit;
                    if (direction == OrderDirections.Buy)
                    {
                        price = tempPrice + Slippage;
                    }
                    else
                    {
                        price = tempPrice - Slippage;
                    }
                }
                else
                {
                    price = 0;
                }
            }

            var localVolume = Volume;
            if (volume != null)
                localVolume = volume.Value;

            var newOrder = new Order
            {
                Direction = direction,
                Security = Security,
                Type = type,
                Price = price,
                QuantityToFill = localVolume,
                Portfolio = SelectedPortfolio,
                TriggerPrice = tempPrice,
                ExpiryDate = expiry
            };

            // A limit order carries no trigger, so only stop-type and market orders keep the
            // caller's price in TriggerPrice.
            if (newOrder.Type == OrderTypes.Limit)
            {
                newOrder.TriggerPrice = 0;
            }

            // An empty question means the caller left the wording to PrepareQuestion, which builds
            // it from the order's type and fields.
            if (question == string.Empty)
            {
                question = PrepareQuestion(newOrder);
            }

            if (CheckAllowingToOpenPosition(question))
            {
                OpenOrder(newOrder);
            }
        }

        /// <summary>
        /// Refuses the order with an error box when the feed client does not allow its portfolio.
        /// Otherwise it attaches the current Route and either holds the order for OCO pairing or
        /// sends it through the strategy or the feed client.
        /// </summary>
        private void OpenOrder(Order order)
        {
            try
            {
                //Не открывается заявка если у коннектора не заполнен счет
                if (!AppSession.GetFeedClient().IsPortfolioAllowed(order.Portfolio))
                {
                    WPFMessageBox.Show(parentChart, ResourceStrings.LookupString(-1879444037)
                        , ResourceStrings.LookupString(-1879444138), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                order.Route = Route;

                //OCO для всех заявок, кроме рыночных
                if (oco && (order.Type != OrderTypes.Market))
                {
                    List<Order> limitList;

                    lock (orderPool)
                    {
                        orderPool.Add(order);

                        limitList = orderPool.ToList();
                    }

                    if (limitList.Count == 2)
                    {
                        oco = false;

                        ChangedOCOState?.SafeInvoke(oco);

                        // The group id comes from the current time, formatted with a resource
                        // format string. Both orders of the pair get the same value.
                        var uniqueId = DateTime.Now.ToString(ResourceStrings.LookupString(-1879444145));

                        foreach (var o in limitList)
                        {
                            o.OCOGroup = uniqueId;
                            // Because oco is already false, this recursive call sends the order
                            // instead of pooling it again.
                            OpenOrder(o);
                        }

                        lock (orderPool)
                        {
                            orderPool.Clear();
                        }
                    }

                    // After the first order of a pair this shows one virtual marker. After
                    // pairing, the pool is already empty, so the markers are removed.
                    DrawOrderPool();
                }
                else
                {
                    // A strategy error is shown to the user here rather than only logged by the
                    // outer catch.
                    if (SelectedStrategy != null)
                    {
                        try
                        {
                            SelectedStrategy.CallOpenOrder(order);
                        }
                        catch (Exception ex)
                        {
                            WPFMessageBox.Show(parentChart, ex.Message, ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                        AppSession.GetFeedClient().RegisterOrder(order);
                }
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }
        }

        /// <summary>
        /// Rebuilds VirtualOCO from the pool, one flagged OrderObject per pending order. The pool
        /// lock is always taken before the VirtualOCO lock.
        /// </summary>
        private void DrawOrderPool()
        {
            lock (orderPool)
            {
                lock (VirtualOCO)
                {
                    VirtualOCO.Clear();

                    foreach (var order in orderPool)
                    {
                        var virtualOrder = new OrderObject(new List<Order> { order }, 0, this, ChartCore)
                        {
                            IsVirtualOCO = true,
                        };

                        VirtualOCO.Add(virtualOrder);
                    }
                }
            }

            CallDraw?.SafeInvoke(ChartChangedArgs.DrawingObjects);
        }

        /// <summary>
        /// Returns true without asking in one-click mode or while the order placer reports space
        /// pressed; otherwise the answer to a Yes/No box decides. Any exception is logged and
        /// yields false, so nothing is sent.
        /// </summary>
        public bool CheckAllowingToOpenPosition(string question)
        {
            try
            {
                if (TradingSettings.OneClickMode)
                {
                    return true;
                }

                if (OrderPlacer.SpaceIsPressed)
                {
                    return true;
                }

                var away = WPFMessageBox.Show(parentChart, question, ResourceStrings.LookupString(-1879444191), MessageBoxButton.YesNo, MessageBoxImage.Question);
                return away == MessageBoxResult.Yes;
            }
            catch (Exception e)
            {
                this.LogError(string.Empty, e);
            }

            return false;
        }

        /// <summary>
        /// Chooses a message template by order type. Limit and stop-limit show Price, stop shows
        /// TriggerPrice, and market shows only the quantity. Any other type gives an empty string,
        /// which is still shown as the question.
        /// </summary>
        private string PrepareQuestion(Order order)
        {
            if (order.Type == OrderTypes.Market)
            {
                return string.Format(
                    ResourceStrings.LookupString(-1879444195),
                    order.Direction == OrderDirections.Sell ? ResourceStrings.LookupString(-1879444268) : ResourceStrings.LookupString(-1879444263),
                    order.QuantityToFill);
            }

            if (order.Type == OrderTypes.Limit)
            {
                return string.Format(
                    ResourceStrings.LookupString(-1879444273),
                    order.Direction == OrderDirections.Sell ? ResourceStrings.LookupString(-1879444268) : ResourceStrings.LookupString(-1879444263),
                    order.QuantityToFill, order.Price);
            }

            if (order.Type == OrderTypes.Stop)
            {
                return string.Format(
                    ResourceStrings.LookupString(-1879444339),
                    order.Direction == OrderDirections.Sell ? ResourceStrings.LookupString(-1879444268) : ResourceStrings.LookupString(-1879444263),
                    order.QuantityToFill, order.TriggerPrice);
            }

            if (order.Type == OrderTypes.StopLimit)
            {
                return string.Format(
                    ResourceStrings.LookupString(-1879444404),
                    order.Direction == OrderDirections.Sell ? ResourceStrings.LookupString(-1879444268) : ResourceStrings.LookupString(-1879444263),
                    order.QuantityToFill, order.Price);
            }

            return string.Empty;
        }

        /// <summary>
        /// Отвечает за переключение в режим ОСО
        /// </summary>
        public void ChangeOCOState()
        {
            lock (orderPool)
            {
                orderPool.Clear();
            }

            DrawOrderPool();

            oco = !oco;

            ChangedOCOState?.SafeInvoke(oco);
        }

        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879443467);
        }

        /// <summary>
        /// Raises PropertyChanged for the given name. The TradingSettings setter uses it after
        /// swapping the settings object.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #region Блок объявлений полей
        #region Поля с границами


        ///<summary>
        ///Режим OCO
        ///</summary>
        private bool oco;

        /// <summary>
        /// Заявки, ожидающие объединения в OCO группу
        /// </summary>
        private readonly List<Order> orderPool = new List<Order>();

        ///<summary>
        ///Сопоставляет инструменту код счета, по которому торгуется этот инструмент
        ///</summary>
        private readonly Dictionary<Security, string> securityRouteMap = new Dictionary<Security, string>();

        ///<summary>
        ///Выбранный портфель
        ///</summary>
        private Portfolio selectedPortfolio = null;

        ///<summary>
        ///Выбранный код счета
        ///</summary>
        private string route = string.Empty;

        ///<summary>
        ///Выбранный инструмент
        ///</summary>
        private Security security = null;

        ///<summary>
        ///Текущая позиция
        ///</summary>
        private Position currentPosition = null;

        ///<summary>
        ///PNL
        ///</summary>
        private decimal currentPnl;

        ///<summary>
        ///Объём позиции
        ///</summary>
        private decimal currentPnlPercent;

        ///<summary>
        ///Ссылка на родительский график
        ///</summary>
        private Window parentChart;

        ///<summary>
        ///Заявки
        ///</summary>
        private readonly List<Order> orders = new List<Order>();

        #endregion
        #region Торговля

        /// <summary>
        /// Объект консоли быстрой торговли
        /// </summary>
        private OrderPlacer orderPlacer;

        /// <summary>
        /// Контракты
        /// </summary>
        private int volume;

        /// <summary>
        /// Срок действия заявки
        /// </summary>
        private TIF tif;

        /// <summary>
        /// Признак быстрого входа в рынок
        /// </summary>
        private bool fastOrderEntryEnabled;
        #endregion

        #region График
        /// <summary>
        /// График
        /// </summary>
        private readonly ChartCore ChartCore;

        /// <summary>
        /// Представляет собой текущий объект позиции
        /// </summary>
        private PositionObject currentPositionObject;

        /// <summary>
        /// Объекты
        /// </summary>
        private List<DrawingObject> tradingObjects;

        /// <summary>
        /// Виртуальные заявки OCO на графике
        /// </summary>
        private List<OrderObject> virtualOCO;

        /// <summary>
        /// Выбранная стратегия
        /// </summary>
        private IStrategy selectedStrategy;
        #endregion

        /// <summary>
        /// Настройки торговли на графике
        /// </summary>
        private ChartTradingSettings tradingSettings = new ChartTradingSettings();
        #endregion
    }
}
