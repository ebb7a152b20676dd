/*
 * Places a two-sided breakout entry at a set time of day, then manages the exit orders for
 * whatever position results. The first market-depth update starts a thread-pool loop that waits
 * for StartTime. It then brackets the bid/ask midpoint with a buy and a sell stop-limit order that
 * share one OCO group. After that, fills and order modifications drive Process, which keeps one
 * stop order (_limitOrder) and one limit order (_stopOrder) sized to the position, and cancels and
 * replaces them when their price, side or size changes. Orders that cannot be canceled yet are
 * parked in _ordersToClear and canceled from the order-change callbacks once they become active.
 */
namespace CustomStrategies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using OBVENO.DataFeedsCore;

	using OBVENO.Common.Localization;

	using CustomStrategies.Properties;

	public class NewsStrategy
		: BaseATMStrategy
	{
        /// <summary>
        /// Latest best quotes, written by OnBestBidAsk on feed callbacks and read by
        /// PlaceNewsOrders on the timer thread; both must be set before entries can be placed.
        /// </summary>
        private MarketDepth _bid;

        private MarketDepth _offer;

        /// <summary>
        /// Guards the swap of _limitOrder and _stopOrder; OnOrderChanged takes it before
        /// _ordersToClear, the same nesting Process uses.
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// Orders that were replaced or abandoned while not active, so they could not be canceled
        /// at once; OnOrderChanged cancels each one when it turns active and drops it once it is
        /// canceled.
        /// </summary>
        private readonly List<Order> _ordersToClear = new List<Order>();

        /// <summary>
        /// Protective exit; Process fills it with a Stop order. It starts as a blank Order so that
        /// state checks work before the first Process.
        /// </summary>
        private Order _limitOrder = new Order();

        /// <summary>
        /// Profit exit; Process fills it with a Limit order.
        /// </summary>
        private Order _stopOrder = new Order();

        /// <summary>
        /// Trigger price taken from a modification of _limitOrder in OnCallModifyOrder; while set,
        /// it overrides the stop computed from AveragePrice.
        /// </summary>
        private decimal? _activeStop = null;

        /// <summary>
        /// Limit price taken from a modification of _stopOrder; while set, it overrides the profit
        /// computed from AveragePrice.
        /// </summary>
        private decimal? _activeProfit = null;

        /// <summary>
        /// Stop fallback used when _activeStop is null; Process clears it when the position goes
        /// flat or changes side.
        /// </summary>
        public decimal? BreakevenPrice = null;

        /// <summary>
        /// Only ever set to false, so the timer thread is spawned once per instance, on the first
        /// market-depth update.
        /// </summary>
        private bool _firstLunch = true;

        /// <summary>
        /// Offset, Slippage, ProfitTarget and StopLoss count ticks of Security.TickSize; Volume is
        /// the quantity of each entry order.
        /// </summary>
        public NewsStrategy()
        {
            Name = StringTable.Get(-525347781);
            Slippage = 5;
            Offset = 10;
            Volume = 1;
            ProfitTarget = 10;
            StopLoss = 10;
        }

		private int _profitTarget;

        /// <summary>
        /// Ticks from AveragePrice to the profit limit; with tick 0.25 and 10 ticks, a long from
        /// 100.00 takes profit at 102.50.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "ProfitTarget")]
		[LocalizedCategory(typeof(Resources), "StopProfitSettings")]
		public int ProfitTarget
		{
			get
			{
				return _profitTarget;
			}
			set
			{
				_profitTarget = value;
			}
		}

		private int _stopLoss;

        /// <summary>
        /// Ticks from AveragePrice to the stop trigger; with tick 0.25 and 10 ticks, a long from
        /// 100.00 stops at 97.50.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "StopLoss")]
		[LocalizedCategory(typeof(Resources), "StopProfitSettings")]
		public int StopLoss
		{
			get
			{
				return _stopLoss;
			}
			set
			{
				_stopLoss = value;
			}
		}

		private TimeSpan _startTime;

		/// <summary>
		/// Only the hours, minutes and seconds are compared against local DateTime.Now, so any day
		/// matches.
		/// </summary>
		public TimeSpan StartTime
		{
			get
			{
				return _startTime;
			}
			set
			{
				_startTime = value;
			}
		}

		private bool _isEnabled;

		/// <summary>
		/// Checked only by TimerPlace; while it is false the loop keeps polling and no entry is
		/// placed.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
			}
		}

		private int _offset;

        public int Offset
		{
			get
			{
				return _offset;
			}
			set
			{
				_offset = value;
			}
		}

		private int _slippage;

        public int Slippage
		{
			get
			{
				return _slippage;
			}
			set
			{
				_slippage = value;
			}
		}

		private int _volume;

        public int Volume
		{
			get
			{
				return _volume;
			}
			set
			{
				_volume = value;
			}
        }

        #region Order Processing

		protected override void OnMarketDepth(IEnumerable<MarketDepth> args)
        {
            if (_firstLunch)
            {
                _firstLunch = false;
                // Runs the wait loop on a pool thread so that the feed callback returns at once.
                ThreadPool.QueueUserWorkItem(OnMarketDepthSpawner);
            }
        }

        protected override void OnBestBidAsk(MarketDepth args)
        {
            if (args.Type == MarketDataType.Bid)
            {
                _bid = args;
            }
            else if (args.Type == MarketDataType.Ask)
            {
                _offer = args;
            }
        }

        private void TimerPlace()
        {
            while (true)
            {
                // Polling every 100 ms samples each wall-clock second several times, which lets
                // the exact-second match succeed.
                Thread.Sleep(100);
                if (IsEnabled && DateTime.Now.Hour == StartTime.Hours && DateTime.Now.Minute == StartTime.Minutes && DateTime.Now.Second == StartTime.Seconds)
                {
                    break;
                }
            }

            // Reached at most once, since the loop exits after the first match and is never
            // restarted.
            PlaceNewsOrders();
        }
        
        private void PlaceNewsOrders()
        {
            SendMessage("Start count.");

            // Without both quotes there is no midpoint; the entry is not retried because the timer
            // thread has already exited.
            if (_bid == null || _offer == null)
            {
                SendMessage("Orders is not placed because no bid/ask");
                return;
            }

            // Both entries share one OCO group, so a fill on one side is meant to cancel the
            // other.
            var ocoGroup = GetOCOGroup();

            // The midpoint of the best bid and ask is passed through ShrinkPrice before the tick
            // offsets are added.
            var referencePrice = ShrinkPrice((_bid.Price + _offer.Price) / 2);

            SendMessage("Reference price is: " + referencePrice);

            // With tick 0.25, Offset 10 and Slippage 5 around 100.25, the buy triggers at 102.75
            // with a limit of 104.00. The sell mirrors this, triggering at 97.75 with a limit of
            // 96.50.
            var limitBuy = new Order
            {
                Security = Security,
                Portfolio = Portfolio,
                Type = OrderTypes.StopLimit,
                Direction = OrderDirections.Buy,
                TriggerPrice = referencePrice + Offset * Security.TickSize,
                Price = referencePrice + (Offset + Slippage) * Security.TickSize,
                Unfilled = Volume,
                QuantityToFill = Volume,
                Comment = string.Empty,
                OCOGroup = ocoGroup
            };

            var limitSell = new Order
            {
                Security = Security,
                Portfolio = Portfolio,
                Type = OrderTypes.StopLimit,
                Direction = OrderDirections.Sell,
                TriggerPrice = referencePrice - Offset * Security.TickSize,
                Price = referencePrice - (Offset + Slippage) * Security.TickSize,
                Unfilled = Volume,
                QuantityToFill = Volume,
                Comment = string.Empty,
                OCOGroup = ocoGroup
            };

            CallOpenOrder(limitBuy);
            CallOpenOrder(limitSell);
        }

        /// <summary>
        /// For either exit, the requested price is stored as an override rather than sent, and
        /// Process then replaces the order at that price. Other orders are modified as asked. Any
        /// exception is swallowed.
        /// </summary>
        protected override void OnCallModifyOrder(Order order, Order newOrder)
        {
            try
            {
                if (order == _limitOrder)
                {
                    _activeStop = newOrder.TriggerPrice;
                }
                else if (order == _stopOrder)
                {
                    _activeProfit = newOrder.Price;
                }
                else
                {
                    ModifyOrder(order, newOrder);
                }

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
        /// <summary>
        /// New and changed orders take the same path through OnOrderChanged.
        /// </summary>
        protected override void OnNewOrders(IEnumerable<Order> args)
        {
            try
            {
                foreach (var arg in args)
                {
                    OnOrderChanged(arg);
                }
            }
            catch
            {
                // ignored
            }
        }

        protected override void OnOrdersChanged(IEnumerable<Order> args)
        {
            try
            {
                foreach (var arg in args)
                {
                    OnOrderChanged(arg);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Each batch of fills reruns Process so that the exits follow the new position size and
        /// average price.
        /// </summary>
        protected override void OnNewMyTrades(IEnumerable<MyTrade> args)
        {
            lock (this)
            {
                Process();
            }
        }

        private void OnOrderChanged(Order args)
        {
            try
            {
                lock (_ordersToClear)
                {
                    // A parked order gets only this handling: it is canceled once active and
                    // forgotten once canceled.
                    if (_ordersToClear.Contains(args))
                    {
                        if (args.State == OrderStates.Active)
                        {
                            CancelOrder(args);
                        }

                        if (args.Canceled)
                        {
                            _ordersToClear.Remove(args);
                        }

                        return;
                    }
                }

                lock (_sync)
                {
                    lock (_ordersToClear)
                    {
                        // Links the two exits, so canceling one cancels the other or parks it if
                        // it is not active. Process swaps in the new order before canceling the
                        // old one, so its own cancellations do not match here.
                        if (args.Canceled && args == _limitOrder)
                        {
                            if (_stopOrder.State == OrderStates.Active)
                            {
                                CancelOrder(_stopOrder);
                            }
                            else
                            {
                                _ordersToClear.Add(_stopOrder);
                            }
                        }

                        if (args.Canceled && args == _stopOrder)
                        {
                            if (_limitOrder.State == OrderStates.Active)
                            {
                                CancelOrder(_limitOrder);
                            }
                            else
                            {
                                _ordersToClear.Add(_limitOrder);
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        public void Process(bool isControl = false)
        {
            lock (_sync)
            {
                try
                {
                    // When flat, the overrides are dropped and both exits are pulled.
                    if (CurrentPosition == 0)
                    {
                        SendMessage("Reset orders because no position");

                        BreakevenPrice = _activeProfit = _activeStop = null;
                        ClearOst();
                        return;
                    }

                    // Reads as (non-null _activeStop, long, buy-side _limitOrder) or (short,
                    // sell-side _limitOrder). An exit on the same side as the position belongs to
                    // an earlier opposite position, so its override is discarded.
                    if (_activeStop != null && CurrentPosition > 0 && _limitOrder.Direction == OrderDirections.Buy
                        || CurrentPosition < 0 && _limitOrder.Direction == OrderDirections.Sell)
                    {
                        _activeStop = BreakevenPrice = null;
                    }

                    if (_activeProfit != null && CurrentPosition > 0 && _stopOrder.Direction == OrderDirections.Buy
                        || CurrentPosition < 0 && _stopOrder.Direction == OrderDirections.Sell)
                    {
                        _activeProfit = BreakevenPrice = null;
                    }

                    // Exits go against the position, and increment carries the sign: short at
                    // 100.00 with tick 0.25 gives increment -0.25, stop 102.50 and profit 97.50.
                    var direction = CurrentPosition > 0
                        ? OrderDirections.Sell
                        : OrderDirections.Buy;

                    var increment = (CurrentPosition > 0 ? 1 : -1) * Security.TickSize;

                    var activeStop = _activeStop ?? BreakevenPrice ?? AveragePrice - StopLoss * increment;
                    
                    var activeProfit = _activeProfit ?? AveragePrice + ProfitTarget * increment;

                    // A stop-market order, with Price 0, that fires at activeStop for the whole
                    // absolute position.
                    var newLimit = new Order
                    {
                        Security = Security,
                        Portfolio = Portfolio,
                        Type = OrderTypes.Stop,
                        Direction = direction,
                        TriggerPrice = activeStop,
                        Price = 0,
                        Unfilled = Math.Abs(CurrentPosition),
                        QuantityToFill = Math.Abs(CurrentPosition),
                        Comment = "STRATEGY STOP MARKET BAR DEMO",
                    };

                    var newStop = new Order
                    {
                        Security = Security,
                        Portfolio = Portfolio,
                        Type = OrderTypes.Limit,
                        Direction = direction,
                        Price = activeProfit,
                        Unfilled = Math.Abs(CurrentPosition),
                        QuantityToFill = Math.Abs(CurrentPosition),
                        Comment = "STRATEGY LIMIT BAR DEMO",
                    };

                    // The order is replaced only when it is inactive or its trigger, side or size
                    // differs, so repeat calls with unchanged values send nothing.
                    if (_limitOrder.State != OrderStates.Active
                        || _limitOrder.TriggerPrice != newLimit.TriggerPrice
                        || _limitOrder.Direction != newLimit.Direction
                        || _limitOrder.QuantityToFill != newLimit.QuantityToFill)
                    {
                        var oldOrder = _limitOrder;

                        // Assigned before the old order is canceled, so the old order's cancel
                        // event no longer matches _limitOrder in OnOrderChanged and does not
                        // cancel the new profit order.
                        _limitOrder = newLimit;

                        // Active orders are canceled now; any other order that is not yet canceled
                        // is parked until it becomes cancelable.
                        if (oldOrder.State == OrderStates.Active)
                        {
                            SendMessage($"Cancel order limit {oldOrder.Id}");

                            CancelOrder(oldOrder);
                        }
                        else if (!oldOrder.Canceled)
                        {
                            SendMessage($"Add order cancel limit {oldOrder.Id}");

                            lock (_ordersToClear)
                            {
                                _ordersToClear.Add(oldOrder);
                            }
                        }

                        SendMessage("Open stop");

                        OpenOrder(_limitOrder);
                    }

                    // The same check for the profit limit, comparing Price because this order has
                    // no trigger.
                    if (_stopOrder.State != OrderStates.Active
                        || _stopOrder.Price != newStop.Price
                        || _stopOrder.Direction != newStop.Direction
                        || _stopOrder.QuantityToFill != newStop.QuantityToFill)
                    {
                        var oldOrder = _stopOrder;

                        _stopOrder = newStop;

                        if (oldOrder.State == OrderStates.Active)
                        {
                            SendMessage($"Cancel order stop {oldOrder.Id}");

                            CancelOrder(oldOrder);
                        }
                        else if (!oldOrder.Canceled)
                        {
                            SendMessage($"Add order cancel stop {oldOrder.Id}");

                            lock (_ordersToClear)
                            {
                                _ordersToClear.Add(oldOrder);
                            }
                        }

                        SendMessage("Open profit");
                        OpenOrder(_stopOrder);
                    }

                }
                catch (Exception ex)
                {
                    SendMessage($"Process ERROR: {ex.Message}");
                }
            }

            // A normal call queues one Process(true) pass after 1 s to pick up state that changed
            // meanwhile; that pass queues nothing further.
            if (!isControl)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Thread.Sleep(1000);
                    Process(true);
                });
            }
        }

        /// <summary>
        /// Cancels each exit if it is active, otherwise parks it unless it is already canceled;
        /// errors are swallowed.
        /// </summary>
        private void ClearOst()
        {
            try
            {
                if (_limitOrder.State == OrderStates.Active)
                {
                    CancelOrder(_limitOrder);
                }
                else if (!_limitOrder.Canceled)
                {
                    lock (_ordersToClear)
                    {
                        _ordersToClear.Add(_limitOrder);
                    }
                }

                if (_stopOrder.State == OrderStates.Active)
                {
                    CancelOrder(_stopOrder);
                }
                else if (!_stopOrder.Canceled)
                {
                    lock (_ordersToClear)
                    {
                        _ordersToClear.Add(_stopOrder);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
        #endregion

        /// <summary>
        /// Matches the WaitCallback signature that QueueUserWorkItem needs; the state argument is
        /// unused.
        /// </summary>
        private void OnMarketDepthSpawner(object _)
        {
            TimerPlace();
        }
    }
}
