/*
 * Maintains a protective stop order and a profit-taking limit order that together close the
 * current position, and re-places them when the position, average price or a chosen price changes.
 * Order, trade and edit events all lead into Process, which computes the wanted stop and target
 * and compares them with the live orders. It then cancels and reopens any order that differs. Old
 * orders that cannot be cancelled yet wait in a pending list that later order events work through.
 * Two subclasses set BreakevenPrice from PnL changes, one to move the stop to breakeven and one to
 * trail it.
 */
namespace CustomStrategies
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using OBVENO.Common.Localization;
	using CustomStrategies.Properties;
	using OBVENO.DataFeedsCore;

	public class StopProfit : BaseATMStrategy
	{
		private int _profitTarget;
		private int _stopLoss;
		private object _sync = new();
		/// <summary>
		/// Orders still to be cancelled. These are legs that were not active when they were
		/// replaced or withdrawn, or the partner of a canceled stop or take. Order events check
		/// them again until they show as canceled.
		/// </summary>
		private readonly List<Order> _orders = new();
		/// <summary>
		/// Start as empty Order instances rather than null, so Process and the event handlers can
		/// read their State, Direction and prices before any order has been placed.
		/// </summary>
		private Order _stopOrder = new();
		private Order _profitOrder = new();
		/// <summary>
		/// Prices from a user's edit of the managed stop or take; while set, they take the place of
		/// the computed stop and target in Process.
		/// </summary>
		private decimal? _stopPrice = null;
		private decimal? _targetPrice = null;
		/// <summary>
		/// Set by the breakeven and trailing variants. A stored _stopPrice takes precedence over it
		/// when Process picks the stop trigger.
		/// </summary>
		public decimal? BreakevenPrice = null;

		public StopProfit()
		{
			Name = "Стоп и тейк";
			ProfitTarget = 10;
			StopLoss = 10;
		}

		[LocalizedCategory(typeof(Resources), "StopProfitSettings")]
		[LocalizedDisplayName(typeof(Resources), "ProfitTarget")]
		public int ProfitTarget
		{
			get => _profitTarget;
			set => _profitTarget = value;
		}

		[LocalizedCategory(typeof(Resources), "StopProfitSettings")]
		[LocalizedDisplayName(typeof(Resources), "StopLoss")]
		public int StopLoss
		{
			get => _stopLoss;
			set => _stopLoss = value;
		}

		/// <summary>
		/// For the managed stop or take, only the requested trigger or limit price is recorded, and
		/// Process re-places the order, so the edit survives later recalculations. Any other order
		/// is modified as asked.
		/// </summary>
		protected override void OnCallModifyOrder(Order order, Order newOrder)
		{
			try
			{
				if (order == _stopOrder)
				{
					_stopPrice = newOrder.TriggerPrice;
				}
				else if (order == _profitOrder)
				{
					_targetPrice = newOrder.Price;
				}
				else
				{
					ModifyOrder(order, newOrder);
				}

				lock (this)
					Process();
			}
			catch
			{
			}
		}

		protected override void OnNewOrders(IEnumerable<Order> args)
		{
			try
			{
				foreach (var order in args)
				{
					var o = order;
					CancelIfMarketOpen(o);
				}
			}
			catch
			{
			}
		}

		protected override void OnOrdersChanged(IEnumerable<Order> args)
		{
			try
			{
				foreach (var order in args)
				{
					var o = order;
					CancelIfMarketOpen(o);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// An own trade can change the position or average price, so both legs are recomputed.
		/// </summary>
		protected override void OnNewMyTrades(IEnumerable<MyTrade> args)
		{
			lock (this)
				Process();
		}

		/// <summary>
		/// Runs for every new or changed order. An order in the pending list is cancelled once it
		/// is active and dropped once it is canceled. When the current stop is canceled, its take
		/// is cancelled too, or queued if it is not active, and the reverse.
		/// </summary>
		private void CancelIfMarketOpen(Order order)
		{
			try
			{
				lock (_orders)
				{
					if (_orders.Contains(order))
					{
						if (order.State == OrderStates.Active)
							CancelOrder(order);

						if (order.Canceled)
							_orders.Remove(order);

						return;
					}
				}

				if (order.Canceled && order == _stopOrder)
				{
					if (_profitOrder.State == OrderStates.Active)
						CancelOrder(_profitOrder);
					else
						_orders.Add(_profitOrder);
				}

				if (order.Canceled && order == _profitOrder)
				{
					if (_stopOrder.State == OrderStates.Active)
						CancelOrder(_stopOrder);
					else
						_orders.Add(_stopOrder);
				}

			}
			catch
			{
			}
		}

		/// <summary>
		/// Locking on _sync keeps event handlers and the delayed pass from interleaving. Example:
		/// long 2 at AveragePrice 100, tick 0.25, StopLoss 10, ProfitTarget 10, nothing stored. The
		/// stop is a Sell stop triggering at 97.5 and the take a Sell limit at 102.5, both for 2.
		/// </summary>
		public void Process(bool isControl = false)
		{
			lock (_sync)
			{
				try
				{
					// With a flat position, all stored prices are forgotten and both legs are
					// withdrawn.
					if (CurrentPosition == 0)
					{
						SendMessage("Сбрасываем стоп и тейк");
						_stopPrice = BreakevenPrice = null;
						_targetPrice = null;
						ClearAndReset();
					}
					else
					{
						// Both halves of this test apply whenever a manual or breakeven stop price
						// is held.
						if ((_stopPrice.HasValue || BreakevenPrice.HasValue) && (CurrentPosition > 0 && _stopOrder.Direction == OrderDirections.Buy || CurrentPosition < 0 && _stopOrder.Direction == OrderDirections.Sell))
						{
							// A stop on the same side as the position belongs to an earlier,
							// opposite position, so stored prices are dropped and recomputed from
							// the average price.
							_stopPrice = BreakevenPrice = null;
						}

						if (_targetPrice.HasValue && CurrentPosition > 0 && _profitOrder.Direction == OrderDirections.Buy || CurrentPosition < 0 && _profitOrder.Direction == OrderDirections.Sell)
						{
							_targetPrice = BreakevenPrice = null;
						}

						// Both legs close the position, so they share the opposite direction. The
						// sign turns tick offsets into prices below entry for a long and above it
						// for a short.
						var stopOrderDirection = CurrentPosition > 0 ? OrderDirections.Sell : OrderDirections.Buy;
						var sign = CurrentPosition > 0 ? 1 : -1;
						var tick = sign * Security.TickSize;
						var stopPrice = _stopPrice != null ? _stopPrice.Value : BreakevenPrice != null ? BreakevenPrice.Value : AveragePrice - StopLoss * tick;
						var targetPrice = _targetPrice != null ? _targetPrice.Value : AveragePrice + ProfitTarget * tick;

						var stopOrder = new Order
						{
							Security = Security,
							Portfolio = Portfolio,
							Type = OrderTypes.Stop,
							Direction = stopOrderDirection,
							TriggerPrice = stopPrice,
							Price = 0m,
							Unfilled = Math.Abs(CurrentPosition),
							QuantityToFill = Math.Abs(CurrentPosition),
							Comment = "Стоп и тейк",
						};

						var profitOrder = new Order
						{
							Security = Security,
							Portfolio = Portfolio,
							Type = OrderTypes.Limit,
							Direction = stopOrderDirection,
							Price = targetPrice,
							Unfilled = Math.Abs(CurrentPosition),
							QuantityToFill = Math.Abs(CurrentPosition),
							Comment = "Стоп и тейк",
						};

						// The stop is replaced only when it is not active or differs in trigger,
						// side or size. _stopOrder is switched to the new order before the old one
						// is cancelled, so that cancel event does not count as a cancel of the
						// current stop in CancelIfMarketOpen.
						if (_stopOrder.State != OrderStates.Active || _stopOrder.TriggerPrice != stopOrder.TriggerPrice || _stopOrder.Direction != stopOrder.Direction || _stopOrder.QuantityToFill != stopOrder.QuantityToFill)
						{
							var prevOrder = _stopOrder;

							_stopOrder = stopOrder;

							if (prevOrder.State == OrderStates.Active)
							{
								SendMessage("Отменяем стоп: " + prevOrder.Id);
								CancelOrder(prevOrder);
							}
							else if (!prevOrder.Canceled)
							{
								SendMessage("Добавляем стоп в очередь отмены: " + prevOrder.Id);
								lock (_orders)
									_orders.Add(prevOrder);
							}

							SendMessage("Ставим новый стоп");
							OpenOrder(_stopOrder);
						}

						// The same replacement rule applies to the take, compared on its limit
						// price.
						if (_profitOrder.State != OrderStates.Active || _profitOrder.Price != profitOrder.Price || _profitOrder.Direction != profitOrder.Direction || _profitOrder.QuantityToFill != profitOrder.QuantityToFill)
						{
							var prevOrder = _profitOrder;

							_profitOrder = profitOrder;

							if (prevOrder.State == OrderStates.Active)
							{
								SendMessage("Отменяем тейк: " + prevOrder.Id);
								CancelOrder(prevOrder);
							}
							else if (!prevOrder.Canceled)
							{
								SendMessage("Добавляем тейк в очередь отмены: " + prevOrder.Id);
								lock (_orders)
									_orders.Add(prevOrder);
							}

							SendMessage("Ставим новый тейк");
							OpenOrder(_profitOrder);
						}
					}
				}
				catch (Exception ex)
				{
					SendMessage("Есть ошибки: " + ex.Message);
				}
			}

			// A direct call queues one more pass after one second. That pass runs with isControl
			// true, so it schedules no further pass.
			if (!isControl)
				ThreadPool.QueueUserWorkItem(_ =>
				{
					Thread.Sleep(1000);
					Process(true);
				});
		}

		/// <summary>
		/// Withdraws both legs. Active ones are cancelled at once, and others not yet canceled are
		/// queued in _orders for later order events to cancel.
		/// </summary>
		private void ClearAndReset()
		{
			try
			{
				if (_stopOrder.State == OrderStates.Active)
					CancelOrder(_stopOrder);
				else if (!_stopOrder.Canceled)
					lock (_orders)
						_orders.Add(_stopOrder);

				if (_profitOrder.State == OrderStates.Active)
					CancelOrder(_profitOrder);
				else if (!_profitOrder.Canceled)
					lock (_orders)
						_orders.Add(_profitOrder);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Moves the stop to a small profit beyond entry once the open profit reaches Breakeven ticks.
	/// </summary>
	public class StopProfitBreakeven : StopProfit
	{
		private int _breakeven;
		private int _breakevenOffset = 1;

		public StopProfitBreakeven()
		{
			Name = "Стоп и тейк (с Breakeven)";
			Breakeven = 5;
			BreakevenOffset = 1;
		}

		[LocalizedDisplayName(typeof(Resources), "Breakeven")]
		[LocalizedCategory(typeof(Resources), "BreakevenSettings")]
		public int Breakeven
		{
			get => _breakeven;
			// Values below 1 are raised to 1, here and in BreakevenOffset.
			set => _breakeven = Math.Max(value, 1);
		}

		[LocalizedDisplayName(typeof(Resources), "BreakevenOffset")]
		[LocalizedCategory(typeof(Resources), "BreakevenSettings")]
		public int BreakevenOffset
		{
			get => _breakevenOffset;
			set => _breakevenOffset = Math.Max(value, 1);
		}

		/// <summary>
		/// Example: long at 100, tick 0.25, Breakeven 5, BreakevenOffset 1. At 5 ticks of profit
		/// BreakevenPrice becomes 100.25 and Process re-places the stop there. Process runs again
		/// only when the computed price changes.
		/// </summary>
		protected override void OnPnLChanged(int ticks)
		{
			try
			{
				if (ticks >= Breakeven)
				{
					var price = AveragePrice + BreakevenOffset * Security.TickSize * (CurrentPosition > 0 ? 1 : -1);

					if (BreakevenPrice == null || BreakevenPrice != price)
					{
						BreakevenPrice = price;
						Process();
					}
				}
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Trails the stop TrailingStop ticks behind the best bid for a long, or above the best ask for
	/// a short.
	/// </summary>
	public class StopProfitTrailing : StopProfit
	{
		private int _trailingStep;
		private int _trailingStop = 1;

		public StopProfitTrailing()
		{
			Name = "Стоп и тейк (с Trailing)";
			TrailingStop = 10;
			TrailingStep = 5;
		}

		[LocalizedDisplayName(typeof(Resources), "TrailingStep")]
		[LocalizedCategory(typeof(Resources), "TrailingSettings")]
		public int TrailingStep
		{
			get => _trailingStep;
			set => _trailingStep = Math.Max(value, 1);
		}

		[LocalizedCategory(typeof(Resources), "TrailingSettings")]
		[LocalizedDisplayName(typeof(Resources), "TrailingStop")]
		public int TrailingStop
		{
			get => _trailingStop;
			set => _trailingStop = Math.Max(value, 1);
		}

		/// <summary>
		/// The stop moves only when the new level beats the current one by at least TrailingStep
		/// ticks. The current level is the initial stop-loss price or the last BreakevenPrice,
		/// whichever is tighter. Example: long at 100, tick 0.25, StopLoss 10, TrailingStop 10,
		/// TrailingStep 5, so the level is 97.5. A bid of 101.25 gives 98.75, which reaches 97.5 +
		/// 1.25, so the stop moves to 98.75.
		/// </summary>
		protected override void OnPnLChanged(int ticks)
		{
			try
			{
				if (BestBid == null || BestAsk == null)
					return;

				if (CurrentPosition > 0)
				{
					var bidDiff = BestBid.Price - TrailingStop * Security.TickSize;
					var breakeven = AveragePrice - StopLoss * Security.TickSize;

					if (BreakevenPrice != null)
						breakeven = Math.Max(breakeven, BreakevenPrice.Value);

					if (bidDiff < breakeven)
						return;

					if (bidDiff >= breakeven + TrailingStep * Security.TickSize)
					{
						BreakevenPrice = bidDiff;
						Process();
					}
				}

				if (CurrentPosition < 0)
				{
					var askDiff = BestAsk.Price + TrailingStop * Security.TickSize;
					var breakeven = AveragePrice + StopLoss * Security.TickSize;

					if (BreakevenPrice != null)
						breakeven = Math.Min(breakeven, BreakevenPrice.Value);

					if (askDiff > breakeven)
						return;

					if (askDiff <= breakeven - TrailingStep * Security.TickSize)
					{
						BreakevenPrice = askDiff;
						Process();
					}
				}
			}
			catch
			{
			}
		}
	}
}
