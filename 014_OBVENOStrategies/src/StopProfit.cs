/*
 * Keeps a protective stop order and a limit profit-target order sized to the open position, and
 * recomputes both in Process whenever trades, edits or stop levels change. Process takes prices
 * from the average price plus tick offsets, or from an edited or breakeven price. It replaces an
 * outdated order by mapping the old order to the new one in _activeOrdersMapping and cancelling
 * the old one. ProcessOrder reacts to order updates: once a mapped order is cancelled or failed,
 * it registers the newest replacement, and when one exit is cancelled it cancels the other. A flat
 * position clears every price and cancels both exits.
 */
namespace OBVENO.Strategies
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	using OBVENO.Common.Collections;
	using OBVENO.Common.Localization;
	using OBVENO.Common.Logging;
	using OBVENO.DataFeedsCore;
	using OBVENO.Strategies.Properties;

	public class StopProfit : BaseATMStrategy
	{
		#region fields

		/// <summary>
		/// Orders already submitted through RegisterOrder; ProcessOrder checks this list so that a
		/// replacement is opened only once.
		/// </summary>
		private readonly IList<Order> _activeOrders = new List<Order>();
		private readonly object _ordersSync = new object();
		/// <summary>
		/// Maps a superseded or to-be-cancelled order to the order that replaces it, or to null
		/// when nothing replaces it; ProcessOrder keeps cancelling any key that is still active.
		/// </summary>
		private readonly SyncDictionary<Order, Order> _activeOrdersMapping = new SyncDictionary<Order, Order>();

		private int _profitTarget;
		private int _stopLoss;
		/// <summary>
		/// Stop price set by derived strategies; Process uses it when there is no edited stop
		/// price, and clears it when the position goes flat.
		/// </summary>
		public decimal? BreakevenPrice = null;

		/// <summary>
		/// Prices taken from user edits of the stop or target in OnCallModifyOrder; they take
		/// priority over computed prices until they are cleared.
		/// </summary>
		private decimal? _currentStopLoss;
		private decimal? _currentProfitTarget;

		/// <summary>
		/// When true, the next computed exit of that kind is registered at once instead of waiting
		/// for the previous one to be cancelled, because no live order of that kind exists.
		/// </summary>
		private bool _cancelLossOrder = true;
		private bool _cancelProfitOrder = true;

		/// <summary>
		/// Current exit orders, replaced by Process whenever the wanted price, side or size
		/// changes.
		/// </summary>
		private Order _stopLossOrder = new Order();
		private Order _profitTargetOrder = new Order();

		private bool _cancelOrdersAtDeactivating = true;

		private const string OnError = nameof(StopProfit) + " error";

		#endregion

		#region Public properties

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

		[LocalizedDescription(typeof (Resources), "CancelOrdersAtDeactivatingDescription")]
		[LocalizedDisplayName(typeof(Resources), "CancelOrdersAtDeactivating")]
		[LocalizedCategory(typeof(Resources), "CancelOrdersCategory")]
		public bool CancelOrdersAtDeactivating
		{
			get => _cancelOrdersAtDeactivating;
			set => _cancelOrdersAtDeactivating = value;
		}

		#endregion

		public StopProfit()
		{
			Name = StrategyNames.StopProfit;

			// default values
			ProfitTarget = 10;
			StopLoss = 10;
		}

		/// <summary>
		/// An edit of the managed stop or target is not sent on directly: its new price is stored
		/// and Process rebuilds the order, while edits of any other order pass through unchanged.
		/// </summary>
		protected override void OnCallModifyOrder(Order order, Order newOrder)
		{
			try
			{
				if (order == _stopLossOrder)
				{
					// Stop orders carry their level in TriggerPrice, and limit targets carry
					// theirs in Price.
					_currentStopLoss = newOrder.TriggerPrice;
					lock (this)
						Process();
				}
				else if (order == _profitTargetOrder)
				{
					_currentProfitTarget = newOrder.Price;
					lock (this)
						Process();
				}
				else
				{
					ModifyOrder(order, newOrder);
				}
			}
			catch (Exception e)
			{
				this.LogError(OnError, e);
			}
		}

		/// <summary>
		/// New and changed orders both go through ProcessOrder, which ignores orders that are
		/// neither mapped nor a cancelled exit.
		/// </summary>
		protected override void OnNewOrders(IEnumerable<Order> args)
		{
			try
			{
				foreach (var order in args)
				{
					this.ProcessOrder(order);
				}
			}
			catch (Exception e)
			{
				this.LogError(OnError, e);
			}
		}

		protected override void OnOrdersChanged(IEnumerable<Order> args)
		{
			try
			{
				foreach (var order in args)
				{
					this.ProcessOrder(order);
				}
			}
			catch (Exception e)
			{
				this.LogError(OnError, e);
			}
		}

		/// <summary>
		/// A rejected exit that nothing replaces is treated like a cancelled one: setting its flag
		/// makes Process register the next order directly. A rejected mapped order is handled by
		/// ProcessOrder as a failed one.
		/// </summary>
		protected override void OnOrdersRegisterFailed(string message, Order order)
		{
			Thread.Sleep(500);
			if (!_activeOrdersMapping.ContainsKey(order))
			{
				if (order == _profitTargetOrder)
				{
					_cancelProfitOrder = true;
					Process();
				}

				if (order == _stopLossOrder)
				{
					_cancelLossOrder = true;
					Process();
				}
			}
			else
				ProcessOrder(order);
		}

		/// <summary>
		/// Own trades change the position or the average price, so the exits are recomputed.
		/// </summary>
		protected override void OnNewMyTrades(IEnumerable<MyTrade> args)
		{
			lock (this)
				Process();
		}

		protected override void OnDeactivate()
		{
			if(_cancelOrdersAtDeactivating)
				CancelStopLossAndProfitTargetOrders();
		}

		private void ProcessOrder(Order order)
		{
			try
			{
				// A mapped order is cancelled while it is active; once it is cancelled or failed,
				// its newest replacement is placed. In any other state it is left for a later
				// update.
				if (_activeOrdersMapping.ContainsKey(order))
				{
					if (order.State != OrderStates.Active)
					{
						if (!order.Canceled &&
								order.State != OrderStates.Failed)
							return;

						// A null result means the chain ends without a replacement, so nothing is
						// placed.
						var replacement = GetNewestOrder(_activeOrdersMapping[order]);

						if (replacement == null)
							return;

						// A replacement already in _activeOrders was opened before, so a repeated
						// update does not register it twice.
						lock (_activeOrders)
							if (!_activeOrders.Contains(replacement))
								this.RegisterOrder(replacement);
					}
					else
					{
						CancelOrder(order);
					}

					return;
				}

				// An unmapped cancelled stop loss takes the profit target with it: an active
				// target is cancelled now, and any other target is mapped to null so that
				// ProcessOrder cancels it once it turns active.
				if (order.Canceled && order == _stopLossOrder)
				{
					if (_profitTargetOrder.State == OrderStates.Active)
						CancelOrder(_profitTargetOrder);
					else if (!_activeOrdersMapping.ContainsKey(_profitTargetOrder))
						_activeOrdersMapping.Add(_profitTargetOrder, null);
				}

				// The same rule applies in reverse when the profit target is cancelled.
				if (order.Canceled && order == _profitTargetOrder)
				{
					if (_stopLossOrder.State == OrderStates.Active)
						CancelOrder(_stopLossOrder);
					else if (!_activeOrdersMapping.ContainsKey(_stopLossOrder))
						_activeOrdersMapping.Add(_stopLossOrder, null);
				}
			}
			catch (Exception e)
			{
				this.LogError(OnError, e);
			}
		}

		/// <summary>
		/// Follows the replacement chain to its end. With A mapped to B and B mapped to C, A yields
		/// C; with A mapped to null, or a chain that ends in null, the result is null.
		/// </summary>
		private Order GetNewestOrder(Order order)
		{
			var info = order;

			if (info == null)
				return null;

			while (info != null && _activeOrdersMapping.ContainsKey(info))
				info = _activeOrdersMapping[info];

			return info;
		}

		/// <summary>
		/// The order is recorded before it is opened, so any ProcessOrder check made after this
		/// point will not open it again.
		/// </summary>
		private void RegisterOrder(Order order)
		{
			lock (_activeOrders)
				_activeOrders.Add(order);

			OpenOrder(order);
		}

		public void Process()
		{
			lock (_ordersSync)
			{
				try
				{
					List<KeyValuePair<Order, Order>> filteredOrders;

					// Mapping entries whose key is already cancelled need no more handling, so
					// they are dropped before new mappings are added.
					lock (_activeOrdersMapping.SyncRoot)
					{
						filteredOrders = _activeOrdersMapping.Where(t => t.Key.Canceled).ToList();

						foreach (var order in filteredOrders)
							_activeOrdersMapping.Remove(order);
					}

					// A cancelled exit leaves no live order to wait for, so the next exit of that
					// kind is registered directly.
					if (_stopLossOrder.Canceled)
						_cancelLossOrder = true;
					if (_profitTargetOrder.Canceled)
						_cancelProfitOrder = true;

					// With no position there is nothing to protect: edited and breakeven prices
					// are cleared, the next exits will be registered directly, and existing exits
					// are cancelled.
					if (CurrentPosition == 0)
					{
						SendMessage($"{nameof(StopProfit)} stop loss and profit target removed");
						_currentProfitTarget = BreakevenPrice = _currentStopLoss = null;
						_cancelLossOrder = _cancelProfitOrder = true;
						CancelStopLossAndProfitTargetOrders();
						return;
					}

					// The stop clauses have no null check, and && binds tighter than ||, so the
					// short-side target clause is not guarded by its null check; a stale
					// opposite-side stop from a reversed position drops the edited and breakeven
					// prices.
					if (CurrentPosition > 0 && _stopLossOrder.Direction == OrderDirections.Buy ||
						CurrentPosition < 0 && _stopLossOrder.Direction == OrderDirections.Sell)
						BreakevenPrice = _currentStopLoss = null;

					if (_currentProfitTarget != null && CurrentPosition > 0 && _profitTargetOrder.Direction == OrderDirections.Buy ||
						CurrentPosition < 0 && _profitTargetOrder.Direction == OrderDirections.Sell)
						BreakevenPrice = _currentProfitTarget = null;

					// Exits close the position, so they trade on the opposite side; the signed
					// tick lets the same formulas serve both sides.
					var direction = CurrentPosition > 0 ? OrderDirections.Sell : OrderDirections.Buy;
					var tickSize = (CurrentPosition > 0 ? 1 : -1) * Security.TickSize;

					// Example: long, AveragePrice 100, TickSize 0.25, StopLoss 10 and ProfitTarget
					// 10 give a stop of 97.5 and a target of 102.5. When short the tick is -0.25,
					// giving a stop of 102.5 and a target of 97.5. An edited stop takes priority
					// over BreakevenPrice, which takes priority over the computed level.
					var stopLossValue = _currentStopLoss ?? BreakevenPrice ?? (AveragePrice - StopLoss * tickSize);
					var profitTargetValue = _currentProfitTarget ?? (AveragePrice + ProfitTarget * tickSize);

					// The stop order fires at TriggerPrice, and its quantity is the absolute
					// position size.
					var newStopLoss = new Order
					{
						Security = this.Security,
						Portfolio = this.Portfolio,
						Type = OrderTypes.Stop,

						Direction = direction,
						TriggerPrice = stopLossValue,
						Price = 0m,

						Unfilled = Math.Abs(CurrentPosition),
						QuantityToFill = Math.Abs(CurrentPosition),
						Comment = StrategyNames.StopProfit
					};
					var newProfitTarget = new Order
					{
						Security = this.Security,
						Portfolio = this.Portfolio,
						Type = OrderTypes.Limit,
						Direction = direction,

						Price = profitTargetValue,
						Unfilled = Math.Abs(CurrentPosition),
						QuantityToFill = Math.Abs(CurrentPosition),
						Comment = StrategyNames.StopProfit
					};

					// A zero StopLoss setting, or a zero average price, leaves the stop untouched.
					if (StopLoss != 0 && AveragePrice != 0.0m)
					{
						// A new stop is built only if the current one is not active or differs in
						// trigger, side or size.
						if (_stopLossOrder.State != OrderStates.Active ||
							_stopLossOrder.TriggerPrice != newStopLoss.TriggerPrice ||
							_stopLossOrder.Direction != newStopLoss.Direction ||
							_stopLossOrder.QuantityToFill != newStopLoss.QuantityToFill)
						{
							var prevOrder = _stopLossOrder;
							_stopLossOrder = newStopLoss;

							// With no live stop to wait for, the new one is opened at once;
							// otherwise the old stop is mapped to it and cancelled, and
							// ProcessOrder opens the new stop after the cancellation is confirmed.
							if (_cancelLossOrder)
							{
								_cancelLossOrder = false;
								SendMessage($"Cancel stop loss order");
								RegisterOrder(_stopLossOrder);
							}
							else
							{
								if (_activeOrdersMapping.ContainsKey(prevOrder))
									_activeOrdersMapping[prevOrder] = _stopLossOrder;
								else
									_activeOrdersMapping.Add(prevOrder, _stopLossOrder);

								if (prevOrder.State == OrderStates.Active)
								{
									SendMessage($"Cancel prev stop loss order {prevOrder}");
									CancelOrder(prevOrder);
								}
							}
						}
					}

					// The profit target follows the same procedure, compared on its limit Price.
					if (ProfitTarget != 0 && AveragePrice != 0.0m)
					{
						if (_profitTargetOrder.State != OrderStates.Active ||
							_profitTargetOrder.Price != newProfitTarget.Price ||
							_profitTargetOrder.Direction != newProfitTarget.Direction ||
							_profitTargetOrder.QuantityToFill != newProfitTarget.QuantityToFill)
						{
							var prevOrder = _profitTargetOrder;
							_profitTargetOrder = newProfitTarget;

							if (_cancelProfitOrder)
							{
								_cancelProfitOrder = false;
								SendMessage($"Cancel profit target order");
								RegisterOrder(_profitTargetOrder);
							}
							else
							{
								if (_activeOrdersMapping.ContainsKey(prevOrder))
									_activeOrdersMapping[prevOrder] = _profitTargetOrder;
								else
									_activeOrdersMapping.Add(prevOrder, _profitTargetOrder);

								if (prevOrder.State == OrderStates.Active)
								{
									SendMessage($"Cancel prev profit target order {prevOrder}");
									CancelOrder(prevOrder);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					this.LogError(OnError, e);
				}
			}
		}

		/// <summary>
		/// Active exits are cancelled now; an exit that is neither active nor cancelled is mapped
		/// to null, so ProcessOrder cancels it once it becomes active.
		/// </summary>
		private void CancelStopLossAndProfitTargetOrders()
		{
			try
			{
				if (_stopLossOrder.State == OrderStates.Active)
					CancelOrder(_stopLossOrder);
				else if (!_stopLossOrder.Canceled && !_activeOrdersMapping.ContainsKey(_stopLossOrder))
					_activeOrdersMapping.Add(_stopLossOrder, null);

				if (_profitTargetOrder.State == OrderStates.Active)
					CancelOrder(_profitTargetOrder);
				else if (!_profitTargetOrder.Canceled && !_activeOrdersMapping.ContainsKey(_profitTargetOrder))
					_activeOrdersMapping.Add(_profitTargetOrder, null);
			}
			catch (Exception e)
			{
				this.LogError(OnError, e);
			}
		}
	}
}
