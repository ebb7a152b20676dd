using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBVENO.Common.Collections;
using OBVENO.Common.Localization;
using OBVENO.DataFeedsCore;

namespace OBVENO.Strategies
{
    public class NewsStrategy : BaseATMStrategy
    {        
        private readonly object _lockObject = new object();

        /// <summary>
        /// Collects protective orders that could not be cancelled yet when the position went flat.
        /// </summary>
        private readonly List<Order> _activeOrders = new List<Order>();

        /// <summary>
        /// Working stop-loss order. It starts as an empty order so that the comparisons in Process
        /// see a difference on the first pass.
        /// </summary>
        private Order _longOrder = new Order();
        /// <summary>
        /// Working profit-target order, a limit order despite the field name.
        /// </summary>
        private Order _shortOrder = new Order();

        /// <summary>
        /// Manually modified stop trigger. It overrides the computed stop until the position goes
        /// flat or turns.
        /// </summary>
        private decimal? _longTriggerPrice = null;
        private decimal? _shortPrice = null;

        /// <summary>
        /// When set, this is used as the stop trigger if no manual trigger is set.
        /// </summary>
        public decimal? BreakevenPrice = null;

        /// <summary>
        /// Stays true until the first stop order of a position is placed, and is set back to true
        /// when flat.
        /// </summary>
        private bool _init = true;
        private bool _init2 = true;
        private bool _waitForStart = true;

        #region Order management
        /// <summary>
        /// Maps each order waiting to be cancelled to the order that should replace it. A null
        /// value means cancel only.
        /// </summary>
        readonly SyncDictionary<Order, Order> tempOrders = new SyncDictionary<Order, Order>();

        /// <summary>
        /// Orders already sent through AddStopOrder. Used to keep the same object from being opened
        /// twice.
        /// </summary>
        private List<Order> tempStopOrders = new List<Order>();

        #endregion

        #region Strategy general options

        /// <summary>
        /// Distance in ticks from the average entry price.
        /// </summary>
        private int _profitTarget;

        [LocalizedDisplayName(typeof(Properties.Resources), "ProfitTarget")]
        [LocalizedCategory(typeof(Properties.Resources), "StopProfitSettings")]
        public int ProfitTarget 
        { 
            get => _profitTarget; 
            set => _profitTarget = value; 
        }

        /// <summary>
        /// Distance in ticks from the average entry price.
        /// </summary>
        private int _stopLoss;

        [LocalizedCategory(typeof(Properties.Resources), "StopProfitSettings")]
        [LocalizedDisplayName(typeof(Properties.Resources), "StopLoss")]
        public int StopLoss { 
            get => _stopLoss; 
            set => _stopLoss = value; 
        }

        private TimeSpan _startTime;

        public TimeSpan StartTime { 
            get => _startTime; 
            set => _startTime = value; 
        }

        private bool _isEnabled;

        public bool IsEnabled { 
            get => _isEnabled; 
            set => _isEnabled = value; 
        }

        /// <summary>
        /// Distance in ticks from the mid price to the entry triggers.
        /// </summary>
        private int _offset;

        public int Offset { 
            get => _offset; 
            set => _offset = value; 
        }

        /// <summary>
        /// Extra ticks beyond the trigger allowed for the entry limit price.
        /// </summary>
        private int _slippage;

        public int Slippage { 
            get => _slippage; 
            set => _slippage = value; 
        }

        private int _volume;

        public int Volume { 
            get => _volume; 
            set => _volume = value; 
        }



        private MarketDepth _bestAsk, _bestBid;

        #endregion


        public NewsStrategy()
             : base()
        {
            Name = "OBVENO Beltetra News EA (set time to -330 min)";

            Slippage = 5;
            Offset = 10;
            Volume = 1;

            ProfitTarget = 10;
            StopLoss = 10;
        }


        protected override void OnMarketDepth(IEnumerable<MarketDepth> args)
        {
            if (_waitForStart)
            {
                _waitForStart = false;

                // Starts the time-polling loop once, on the first depth update. The loop runs on a
                // pool thread so the data callbacks are not blocked.
                ThreadPool.QueueUserWorkItem(o => RunProcess());
            }          

            return;
        }

        protected override void OnBestBidAsk(MarketDepth args)
        {
            if (args.Type == MarketDataType.Ask)
            {
                _bestAsk = args;

                return;
            }

            if (args.Type == MarketDataType.Bid)
            {
                _bestBid = args;
            }
        }

        private void RunProcess()
        {
            while (true)
            {
                Thread.Sleep(100);

                // if it is not necessary, go to the next iteration
                if (!IsEnabled)
                    continue;

                // if the check returns false, go to the next iteration
                var now = DateTime.Now;

                // The check matches only the exact wall-clock second, using local time. A 100 ms
                // poll lands several times inside that second, but the loop breaks on the first
                // match, so the orders are placed once per strategy run. If IsEnabled is off
                // during that second, the loop waits until the same time on the next day.
                if (now.Hour != StartTime.Hours
                    || now.Minute != StartTime.Minutes
                    || now.Second != StartTime.Seconds)
                    continue;

                // if neither false, then exit the loop
                break;
            }

            OpenNews();
        }

        private void OpenNews()
        {
            SendMessage("NewsStrategy.OpenOrders");

            // The best bid and ask come only from OnBestBidAsk, so they stay null if no quote
            // arrived before the start time.
            if (_bestAsk == null || _bestBid == null)
            {
                SendMessage("NewsStrategy.OpenOrders: Best asks and (или) bids is null");

                return;
            }

            var ocoGroup = GetOCOGroup();
            
            // Example: bid 100.00 and ask 100.50 give a mid of 100.25, which ShrinkPrice then
            // adjusts to the instrument's price grid.
            var middlePriceBetweenBestAskAndBestBid = ShrinkPrice((_bestAsk.Price + _bestBid.Price) / 2);

            SendMessage("NewsStrategy.OpenOrders: Middle price is " + middlePriceBetweenBestAskAndBestBid);            

            Order buyStop = new Order
            {
                Security = Security,
                Portfolio = Portfolio,
                Type = OrderTypes.StopLimit,
                Direction = OrderDirections.Buy,
                TriggerPrice = middlePriceBetweenBestAskAndBestBid + Offset * Security.TickSize, 
                Price = middlePriceBetweenBestAskAndBestBid + (Offset + Slippage) * Security.TickSize,
                Unfilled = Volume,
                QuantityToFill = Volume,
                Comment = String.Empty,
                OCOGroup = ocoGroup
            };

            Order sellStop = new Order
            {
                Security = Security,
                Portfolio = Portfolio,
                Type = OrderTypes.StopLimit,
                Direction = OrderDirections.Sell,
                TriggerPrice = middlePriceBetweenBestAskAndBestBid - Offset * Security.TickSize,
                Price = middlePriceBetweenBestAskAndBestBid - (Offset + Slippage) * Security.TickSize,
                Unfilled = Volume,
                QuantityToFill = Volume,
                Comment = String.Empty,
                OCOGroup = ocoGroup
            };

            CallOpenOrder(buyStop);
            CallOpenOrder(sellStop);
        }

        protected override void OnCallModifyOrder(Order order, Order newOrder)
        {
            try
            {
                // changing of active stop loss order
                if (order == _longOrder)
                {
                    _longTriggerPrice = newOrder.TriggerPrice;
                }
                // changing of active profit target order
                else if (order == _shortOrder)
                {
                    _shortPrice = newOrder.Price;
                }
                else ModifyOrder(order, newOrder);
               
                // process changes manually
                lock (this)
                {
                    Process();
                }
            }
            catch
            {
                // ignored
            }
        }

        protected override void OnNewOrders(IEnumerable<Order> args)
        {
            // counteract when new orders appear
            try
            {
                foreach (var tempOrder in args)
                {
                    var order = tempOrder;

                    CounteractPlaceNewOrder(order);
                }
            }
            catch
            {
                // ignored
            }
        }

        protected override void OnOrdersChanged(IEnumerable<Order> args)
        {
            // counteract when an order is changed or cancelled
            try
            {
                foreach (var tempOrder in args)
                {
                    var order = tempOrder;

                    CounteractPlaceNewOrder(order);
                }
            }
            catch
            {
                // ignored
            }
        }

        protected override void OnNewMyTrades(IEnumerable<MyTrade> args)
        {
            lock (this)
            {
                // place stop and profit target orders when a position appears
                Process();
            }
        }

        /// <summary>
        /// Protects the strategy from lost and dangling orders when orders are replaced or cancelled
        /// </summary>
        /// <param name="order"> </param>
        private void CounteractPlaceNewOrder(Order order)
        {
            try
            {
                // if the order is waiting to be replaced
                if (tempOrders.ContainsKey(order))
                {
                    // cancel the order if it is still active
                    if (order.State == OrderStates.Active)
                    {
                        CancelOrder(order);
                    }
                    // once the order is cancelled, place the last replacement order of the chain
                    else if (order.Canceled)
                    {
                        // Only the last order of the replacement chain is placed. Intermediate
                        // replacements that were superseded before this cancel arrived are never
                        // sent.
                        var newOrder = GetLast(tempOrders[order]);

                        // if there is a replacement order
                        if (newOrder != null)
                        {
                            // place it unless it is already in the list of placed orders
                            try
                            {
                                lock (tempStopOrders)
                                {
                                    // Order events can be delivered more than once for the same
                                    // cancel. This check keeps the same replacement from being
                                    // opened twice.
                                    if (!tempStopOrders.Contains(newOrder))
                                        AddStopOrder(newOrder);
                                }
                            }
                            catch
                            {
                                // ignored
                            }                                    
                        }
                    }

                    // Orders that are waiting to be replaced are fully handled above and must not
                    // fall through to the paired cancellation below.
                    return;
                }
                
                // if the stop loss order is cancelled, cancel the profit target order too
                if (order.Canceled && order == _longOrder)
                {
                    // if the profit target order is active, cancel it
                    if (_shortOrder.State == OrderStates.Active)
                        CancelOrder(_shortOrder);
                    else if (!tempOrders.ContainsKey(_shortOrder))
                        tempOrders.Add(_shortOrder, null);
                }

                // if the profit target order is cancelled, cancel the stop loss order too
                if (order.Canceled && order == _shortOrder)
                {
                    // if that order has the status of an active order, we cancel it
                    if (_longOrder.State == OrderStates.Active)
                        CancelOrder(_longOrder);
                    else if (!tempOrders.ContainsKey(_longOrder))
                        tempOrders.Add(_longOrder, null);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Adds the order to the list of placed orders and opens it
        /// </summary>
        /// <param name="order"> object type of the class Order </param>
        private void AddStopOrder(Order order)
        {
            lock (tempStopOrders)
            {
                if (!tempStopOrders.Contains(order))
                    tempStopOrders.Add(order);
            }

            // open an order
            OpenOrder(order);
        }

        /// <summary>
        /// Strategy processing: placing profit target and stop loss orders
        /// </summary>
        public void Process()
        {
            try
            {
                // Process is reached from the trade and the order-modify callbacks. This lock
                // keeps two passes from building replacements for the same orders at once.
                lock (_lockObject)
                {
                    #region Remove invalid orders from the "Waiting" list

                    List<KeyValuePair<Order, Order>> removeCandidates;
                    
                    lock (tempOrders.SyncRoot)
                    {
                        // collect the cancelled orders
                        removeCandidates = tempOrders.Where(o => o.Key.Canceled && (o.Value == null || IsPlaced(GetLast(o.Value)))).ToList();

                        // Then we clear this list of canceled orders
                        foreach (var order in removeCandidates)
                        {
                            tempOrders.Remove(order);
                        }
                    }
                    #endregion

                    // A flat position clears all stored prices and re-arms the first-placement
                    // flags, so the next position places fresh orders directly instead of
                    // replacing.
                    if (CurrentPosition == 0)
                    {
                        // If there are no positions, then cancel all active orders

                        SendMessage("NewsStrategy.Process: Position is null");

                        BreakevenPrice = _longTriggerPrice = _shortPrice = _longTriggerPrice = null;

                        _init = _init2 = true;

                        CancelActiveOrders();

                        return;
                    }

                    // reset the manually set prices when the position has turned
                    if ((_longTriggerPrice != null && CurrentPosition > 0 && _longOrder.Direction == OrderDirections.Buy) || (CurrentPosition < 0 && _longOrder.Direction == OrderDirections.Sell))
                    {                        
                        BreakevenPrice = _longTriggerPrice = null;
                    }

                    if ((_shortPrice != null && CurrentPosition > 0 && _shortOrder.Direction == OrderDirections.Buy) || (CurrentPosition < 0 && _shortOrder.Direction == OrderDirections.Sell))
                    {
                        BreakevenPrice = _shortPrice = null;
                    }

                    var stopOrderDirection = CurrentPosition > 0 ? OrderDirections.Sell : OrderDirections.Buy;
                    // +1 for a long position and -1 for a short one, so the same formulas put the
                    // stop below and the target above the entry for longs, and the reverse for
                    // shorts.
                    var priceDirection = (decimal)(CurrentPosition > 0 ? 1 : -1);
                    
                    // A manually set trigger wins over BreakevenPrice, which wins over the
                    // computed stop. Example: a long at 100.00 with StopLoss 10 and tick 0.25
                    // gives a stop at 97.50 and, with ProfitTarget 10, a target at 102.50.
                    var stopOrderStopPrice = _longTriggerPrice ?? BreakevenPrice ?? AveragePrice - StopLoss * priceDirection * Security.TickSize;
                    var stopOrderLimitPrice = _shortPrice ?? AveragePrice + ProfitTarget * priceDirection * Security.TickSize;

                    // create orders

                    var newLongOrder = new Order
                    {
                        Security = Security,
                        Portfolio = Portfolio,
                        Type = OrderTypes.Stop,
                        Direction = stopOrderDirection,
                        TriggerPrice = stopOrderStopPrice,
                        Price = 0,
                        Unfilled = Math.Abs(CurrentPosition),
                        QuantityToFill = Math.Abs(CurrentPosition),
                        Comment = "NewsStrategy.Process: Long order",
                    };

                    var newShortOrder = new Order
                    {
                        Security = Security,
                        Portfolio = Portfolio,
                        Type = OrderTypes.Limit,
                        Direction = stopOrderDirection,
                        Price = stopOrderLimitPrice,
                        Unfilled = Math.Abs(CurrentPosition),
                        QuantityToFill = Math.Abs(CurrentPosition),
                        Comment = "NewsStrategy.Process: Short order",
                    };

                    // process orders
                    // 1 check _longOrder.TriggerPrice != newLongOrder.TriggerPrice,
                    // placing longOrder
                    if (_longOrder.TriggerPrice != newLongOrder.TriggerPrice || _longOrder.Direction != newLongOrder.Direction || _longOrder.QuantityToFill != newLongOrder.QuantityToFill)
                    {
                        var prevStopOrder = _longOrder;

                        _longOrder = newLongOrder;

                        // The first stop for a position is opened directly, because there is no
                        // previous order to cancel.
                        if (_init)
                        {
                            // the strategy's first run
                            _init = false;

                            SendMessage("NewsStrategy.Process: Add long order");

                            // place the initial stop order
                            AddStopOrder(_longOrder);
                        }
                        else
                        {
                            // the new order replaces the previous one after its cancellation
                            tempOrders[prevStopOrder] = _longOrder;

                            // If the previous order is not active yet, its replacement stays
                            // queued in tempOrders until the order's state changes.
                            if (prevStopOrder.State == OrderStates.Active)
                            {
                                SendMessage("NewsStrategy: Cancel previous long order: " + prevStopOrder);

                                // The replacement is not sent here: CounteractPlaceNewOrder opens
                                // it only after this order reports Canceled, so the old and new
                                // protective orders are not both working at once.
                                CancelOrder(prevStopOrder); // will be raised to new order after cancelation (see CounteractPlaceNewOrder)
                            }
                        }
                    }

                    // 2 Placing shortOrder
                    if (_shortOrder.Price != newShortOrder.Price || _shortOrder.Direction != newShortOrder.Direction || _shortOrder.QuantityToFill != newShortOrder.QuantityToFill)
                    {
                        var prevProfitOrder = _shortOrder;

                        _shortOrder = newShortOrder;

                        if (_init2)
                        {
                            // the strategy's first run
                            _init2 = false;

                            SendMessage("NewsStrategy.Process: Add short order");

                            AddStopOrder(_shortOrder);
                        }
                        else
                        {
                            // the new order replaces the previous one after its cancellation
                            tempOrders[prevProfitOrder] = _shortOrder;

                            if (prevProfitOrder.State == OrderStates.Active)
                            {
                                SendMessage("NewsStrategy.Process: Cancel previous short order: " + prevProfitOrder);

                                CancelOrder(prevProfitOrder); // will be raised to new order after cancelation (see CounteractPlaceNewOrder)
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SendMessage("NewsStrategy.Process: " + ex.Message);
            }
        }

        /// <summary>
        /// Cancel all active orders
        /// </summary>
        private void CancelActiveOrders()
        {
            try
            {
                // cancel the stop loss order if it is active
                if (_longOrder.State == OrderStates.Active)
                    CancelOrder(_longOrder);

                // if not
                else if (!_longOrder.Canceled)
                {
                    // Orders that are neither active nor cancelled are recorded here and queued
                    // for cancellation once they become active.
                    lock (_activeOrders)
                    {
                        _activeOrders.Add(_longOrder);
                    }
                    tempOrders[_longOrder] = null;
                }

                // if that order object is active
                if (_shortOrder.State == OrderStates.Active)
                    // delete it
                    CancelOrder(_shortOrder);
                
                // if no
                else if (!_shortOrder.Canceled)
                {
                    lock (_activeOrders)
                    {
                        _activeOrders.Add(_shortOrder);
                    }
                    tempOrders[_shortOrder] = null;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Fetching the last order in the chain of replacement orders
        /// </summary>
        /// <param name="order"> The order the function has to go through </param>
        /// <returns> Returns the last order of the chain </returns>
        private Order GetLast(Order order)
        {
            if (order == null)
                return null;

            // go through the chain

            return tempOrders.ContainsKey(order) ? GetLast(tempOrders[order]) : order;
        }

        private bool IsPlaced(Order order)
        {
            lock (tempStopOrders)
            {
                return order == null || tempStopOrders.Contains(order);
            }
        }
    }
}
