/*
 * Runs a trading strategy on one Portfolio and Security pair through an IDataFeedConnector. It
 * filters the connector's events down to that pair and passes them to virtual hooks that derived
 * classes override. It also tracks the orders it placed, the cancels still pending and the fills
 * already counted. Fills of its own orders update CurrentPosition and AveragePrice, and every best
 * bid or ask quote recomputes a PnL measured in ticks. Security and Portfolio should be set before
 * SetConnector, which subscribes to the events and reads the starting position; CallOpenOrder
 * activates the strategy and Stop deactivates it. The event handlers and most entry points catch
 * exceptions and report them as text through OnMessages instead of throwing.
 */
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.DataFeedsCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CustomStrategies
{
	/// <summary>
	/// Browsable(false) hides the runtime state properties from property grids, so a grid built
	/// from the ICustomTypeDescriptor members below shows only the settings that derived classes
	/// expose.
	/// </summary>
	public abstract class BaseATMStrategy : IStrategy, ICustomTypeDescriptor
	{
		/// <summary>
		/// Orders placed, modified or adopted by this strategy. Only fills whose Order is in this
		/// set change the position, and nothing in this class removes orders from it.
		/// </summary>
		private HashSet<Order> orders = new HashSet<Order>();

		/// <summary>
		/// Orders with a cancel request still outstanding, so a second cancel for the same order is
		/// not sent. CancelOrder and the event handlers touch it only under a lock on the set
		/// itself.
		/// </summary>
		private HashSet<Order> cancellingOrders = new HashSet<Order>();

		/// <summary>
		/// Fills already counted into CurrentPosition. New fills are checked by Id before they are
		/// added, because the set itself compares references.
		/// </summary>
		private HashSet<MyTrade> myTrades = new HashSet<MyTrade>();

		private IDataFeedConnector dataFeedConnector;

		/// <summary>
		/// Set by the first CallOpenOrder and cleared by Stop.
		/// </summary>
		private bool isActive;

		/// <summary>
		/// Static, so the lock and the last time below are shared by every strategy instance in the
		/// process, and group names stay unique across all of them.
		/// </summary>
		private static readonly object ocoGroupLock = new object();

		private static DateTime lastOCOGroupTime;

		public event Action<string> OnMessages;

		public event Action Activated;

		public event Action Stopped;

		/// <summary>
		/// The order joins the tracked set before it is sent to the connector. Adding the same
		/// order twice throws inside the try, so the second attempt is only reported and the order
		/// is not registered again.
		/// </summary>
		protected void OpenOrder(Order order)
		{
			try
			{
				if (this.orders.Contains(order))
				{
					throw new InvalidOperationException($"Order {order.Id} already added");
				}
				this.orders.Add(order);
				this.dataFeedConnector.RegisterOrder(order);
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		/// <summary>
		/// A repeated call for an order already being cancelled returns without contacting the
		/// connector. The marker is cleared when the connector reports the order canceled or the
		/// cancel failed, or when the call here throws, and after that a new cancel can be sent.
		/// </summary>
		protected void CancelOrder(Order order)
		{
			try
			{
				lock (this.cancellingOrders)
				{
					if (this.cancellingOrders.Contains(order))
					{
						return;
					}
					this.cancellingOrders.Add(order);
				}
				// Called outside the lock, so a slow connector call does not block the handlers
				// that clear markers.
				this.dataFeedConnector.CancelOrder(order);
			}
			catch (Exception ex)
			{
				lock (this.cancellingOrders)
				{
					this.cancellingOrders.Remove(order);
				}
				SendMessage(ex.ToString());
			}
		}

		/// <summary>
		/// Only the replacement order is added to the tracked set. The old order also stays in it,
		/// so fills of either order count toward the position.
		/// </summary>
		protected void ModifyOrder(Order order, Order neworder)
		{
			try
			{
				this.orders.Add(neworder);
				this.dataFeedConnector.ModifyOrder(order, neworder);
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		[Browsable(false)]
		public Security Security { get; set; }

		[Browsable(false)]
		public Portfolio Portfolio { get; set; }

		[Browsable(false)]
		public IEnumerable<MyTrade> MyTrades => this.myTrades;

		[Browsable(false)]
		public IEnumerable<Order> Orders => this.orders;

		/// <summary>
		/// Signed volume: positive for long and negative for short. It is seeded from the
		/// connector's Position in SetConnector and after that changes only with new fills.
		/// </summary>
		[Browsable(false)]
		public int CurrentPosition { get; private set; }

		/// <summary>
		/// Volume-weighted entry price of the fills that make up the current position, trimmed to
		/// the tick grid. It is 0 when the position is flat.
		/// </summary>
		[Browsable(false)]
		public decimal AveragePrice { get; private set; }

		/// <summary>
		/// Open profit in ticks, not in money. See UpdatePnL.
		/// </summary>
		[Browsable(false)]
		public int PnL { get; private set; }

		[Browsable(false)]
		public MarketDepth BestBid { get; private set; }

		[Browsable(false)]
		public MarketDepth BestAsk { get; private set; }

		[Browsable(false)]
		public string Name { get; set; }

		/// <summary>
		/// SetConnector has already subscribed, so the first call unsubscribes before subscribing
		/// again and the handlers stay attached once. After Stop, the next call subscribes again
		/// and raises Activated again.
		/// </summary>
		public void CallOpenOrder(Order order)
		{
			try
			{
				if (!this.isActive)
				{
					Unsubscribe();
					Subscribe();
					this.isActive = true;
					this.Activated.SafeInvoke();
				}
				OnCallOpenOrder(order);
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		/// <summary>
		/// Unlike CallOpenOrder, this neither checks nor changes the active state.
		/// </summary>
		public void CallModifyOrder(Order order, Order newOrder)
		{
			try
			{
				OnCallModifyOrder(order, newOrder);
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		/// <summary>
		/// Does nothing when the strategy is not active. It detaches the handlers but leaves the
		/// tracked orders and the position alone and cancels nothing.
		/// </summary>
		public void Stop()
		{
			try
			{
				if (!this.isActive)
				{
					return;
				}
				if (this.dataFeedConnector != null)
				{
					Unsubscribe();
				}
				this.isActive = false;
				this.Stopped.SafeInvoke();
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		/// <summary>
		/// Runs only the hook and does not touch isActive or the subscriptions. Use Stop for those.
		/// </summary>
		public void Deactivate()
		{
			try
			{
				OnDeactivate();
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		// Working orders the strategy takes over, so their fills count toward its position.
		public void SetActiveOrders(List<Order> orders)
		{
			foreach (Order order in orders)
			{
				this.orders.Add(order);
			}
		}

		// Fills already seen for this portfolio and security: recorded by Id so a repeated event
		// for one of them does not change the position again.
		public void SetTrades(List<MyTrade> trades)
		{
			// These fills are recorded without changing CurrentPosition or AveragePrice. They do
			// join the average-price calculation after the next live fill.
			foreach (MyTrade trade in trades.Where(x => x.Portfolio == Portfolio && x.Security == Security && this.myTrades.All(y => y.Id != x.Id)))
			{
				this.myTrades.Add(trade);
			}
		}

		protected virtual void OnDeactivate()
		{
		}

		/// <summary>
		/// Called after every quote and every counted fill, even when the tick value has not
		/// changed.
		/// </summary>
		protected virtual void OnPnLChanged(int ticks)
		{
		}

		protected virtual void OnCallModifyOrder(Order order, Order newOrder)
		{
			ModifyOrder(order, newOrder);
		}

		/// <summary>
		/// Default opening path. Overrides that skip OpenOrder must add the order to the tracked
		/// set themselves, or its fills will not move the position.
		/// </summary>
		protected virtual void OnCallOpenOrder(Order order)
		{
			OpenOrder(order);
		}

		protected virtual void OnMarketDepth(IEnumerable<MarketDepth> args)
		{
		}

		protected virtual void OnBestBidAsk(MarketDepth args)
		{
		}

		protected virtual void OnNewTrades(IEnumerable<Trade> args)
		{
		}

		protected virtual void OnNewMyTrades(IEnumerable<MyTrade> args)
		{
		}

		protected virtual void OnNewOrders(IEnumerable<Order> args)
		{
		}

		protected virtual void OnNewPositions(IEnumerable<Position> args)
		{
		}

		protected virtual void OnNewPortfolios(IEnumerable<Portfolio> args)
		{
		}

		protected virtual void OnOrdersChanged(IEnumerable<Order> args)
		{
		}

		protected virtual void OnOrdersRegisterFailed(string message, Order order)
		{
		}

		protected virtual void OnOrdersCancelFailed(string message, Order order)
		{
		}

		protected virtual void OnPositionsChanged(Position args)
		{
		}

		protected string GetOCOGroup()
		{
			// A time stamp to the millisecond used as a group name. A call in the same
			// millisecond as the previous one moves to the next millisecond, so values differ.
			DateTime now = DateTime.Now;
			// One millisecond is 10,000 ticks, so a tick count ending in 5,678,901 becomes one
			// ending in 5,670,000 and the Kind is kept.
			now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, now.Kind);
			lock (ocoGroupLock)
			{
				// Also covers a clock that moved backwards: the name then continues from the last
				// value issued.
				if (now <= lastOCOGroupTime)
				{
					now = lastOCOGroupTime.AddMilliseconds(1);
				}
				lastOCOGroupTime = now;
			}
			return $"{(object)now:dd.MM.HH:mm:ss.fff}";
		}

		public IStrategy Clone()
		{
			// Shallow copy: the clone shares the connector and event subscribers with this
			// instance, but starts with its own empty order, cancel and fill sets.
			BaseATMStrategy clone = (BaseATMStrategy)MemberwiseClone();
			clone.orders = new HashSet<Order>();
			clone.cancellingOrders = new HashSet<Order>();
			clone.myTrades = new HashSet<MyTrade>();
			return clone;
		}

		/// <summary>
		/// A null connector throws inside the try, so the previous connector stays in place.
		/// Handlers are detached from the old connector before the new one is attached.
		/// </summary>
		public void SetConnector(IDataFeedConnector connector)
		{
			try
			{
				if (connector == null)
				{
					throw new ArgumentNullException("connector");
				}
				if (this.dataFeedConnector != null)
				{
					Unsubscribe();
				}
				this.dataFeedConnector = connector;
				Subscribe();
				// The starting position is looked up by Security and Portfolio, which must already
				// be set. If no position matches, CurrentPosition keeps its current value.
				Position val = Enumerable.FirstOrDefault<Position>((IEnumerable<Position>)this.dataFeedConnector.Positions, (Func<Position, bool>)((Position x) => (x.Security == Security) && (x.Portfolio == Portfolio)));
				if (val != null)
				{
					this.CurrentPosition = val.Volume;
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		/// <summary>
		/// No guard against subscribing twice, so callers pair it with Unsubscribe. Each of the
		/// eleven handlers matches one removed in Unsubscribe.
		/// </summary>
		private void Subscribe()
		{
			if (this.dataFeedConnector != null)
			{
				SendMessage("BaseATMStrategy.Subscribe()");
				this.dataFeedConnector.NewPortfolios += new Action<IEnumerable<Portfolio>>(HandleNewPortfolios);
				this.dataFeedConnector.NewTrades += new Action<IEnumerable<Trade>>(HandleNewTrades);
				this.dataFeedConnector.MarketDepthsUpdate += new Action<IEnumerable<MarketDepth>>(HandleMarketDepths);
				this.dataFeedConnector.BestBidAskUpdates += new Action<MarketDepth>(HandleBestBidAsk);
				this.dataFeedConnector.NewOrders += new Action<IEnumerable<Order>>(HandleNewOrders);
				this.dataFeedConnector.OrderChanged += new Action<Order>(HandleOrderChanged);
				this.dataFeedConnector.OrdersRegisterFailed += new Action<string, Order>(HandleOrderRegisterFailed);
				this.dataFeedConnector.OrdersCancelFailed += new Action<string, Order>(HandleOrderCancelFailed);
				this.dataFeedConnector.NewMyTrades += new Action<IEnumerable<MyTrade>>(HandleNewMyTrades);
				this.dataFeedConnector.NewPositions += new Action<IEnumerable<Position>>(HandleNewPositions);
				this.dataFeedConnector.PositionsChanged += new Action<IEnumerable<Position>>(HandlePositionsChanged);
			}
		}

		private void Unsubscribe()
		{
			if (this.dataFeedConnector != null)
			{
				// Removing works because a delegate made from the same instance method compares
				// equal to the one that was added.
				this.dataFeedConnector.NewPortfolios -= new Action<IEnumerable<Portfolio>>(HandleNewPortfolios);
				this.dataFeedConnector.NewTrades -= new Action<IEnumerable<Trade>>(HandleNewTrades);
				this.dataFeedConnector.MarketDepthsUpdate -= new Action<IEnumerable<MarketDepth>>(HandleMarketDepths);
				this.dataFeedConnector.BestBidAskUpdates -= new Action<MarketDepth>(HandleBestBidAsk);
				this.dataFeedConnector.NewOrders -= new Action<IEnumerable<Order>>(HandleNewOrders);
				this.dataFeedConnector.OrderChanged -= new Action<Order>(HandleOrderChanged);
				this.dataFeedConnector.OrdersRegisterFailed -= new Action<string, Order>(HandleOrderRegisterFailed);
				this.dataFeedConnector.OrdersCancelFailed -= new Action<string, Order>(HandleOrderCancelFailed);
				this.dataFeedConnector.NewMyTrades -= new Action<IEnumerable<MyTrade>>(HandleNewMyTrades);
				this.dataFeedConnector.NewPositions -= new Action<IEnumerable<Position>>(HandleNewPositions);
				this.dataFeedConnector.PositionsChanged -= new Action<IEnumerable<Position>>(HandlePositionsChanged);
			}
		}

		private void HandleNewPortfolios(IEnumerable<Portfolio> args)
		{
			try
			{
				// Compares with the == operator of Portfolio. The hook is skipped when nothing
				// matches, and the same holds in the handlers that follow.
				Portfolio[] array = Enumerable.ToArray<Portfolio>(Enumerable.Where<Portfolio>(args, (Func<Portfolio, bool>)((Portfolio x) => x == Portfolio)));
				if (array.Length > 0)
				{
					OnNewPortfolios(array);
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandleNewTrades(IEnumerable<Trade> args)
		{
			try
			{
				// Filtered only by Security, so market trades from every portfolio reach the hook.
				Trade[] array = Enumerable.ToArray<Trade>(Enumerable.Where<Trade>(args, (Func<Trade, bool>)((Trade x) => x.Security == Security)));
				if (array.Length > 0)
				{
					OnNewTrades(array);
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandleNewPositions(IEnumerable<Position> args)
		{
			try
			{
				Position[] array = Enumerable.ToArray<Position>(Enumerable.Where<Position>(args, (Func<Position, bool>)((Position x) => (x.Portfolio == Portfolio) && (x.Security == Security))));
				if (array.Length > 0)
				{
					OnNewPositions(array);
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandlePositionsChanged(IEnumerable<Position> args)
		{
			try
			{
				Position[] array = Enumerable.ToArray<Position>(Enumerable.Where<Position>(args, (Func<Position, bool>)((Position x) => (x.Portfolio == Portfolio) && (x.Security == Security))));
				if (array.Length <= 0)
				{
					return;
				}
				Position[] array2 = array;
				// Unlike the other list handlers, this one calls the hook once for each matching
				// position.
				foreach (Position args2 in array2)
				{
					OnPositionsChanged(args2);
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandleBestBidAsk(MarketDepth args)
		{
			try
			{
				// The hook runs before BestBid or BestAsk is updated, so inside OnBestBidAsk those
				// properties still hold the previous quote.
				if (args.Security == Security)
				{
					OnBestBidAsk(args);
					if (args.Type == MarketDataType.Bid)
					{
						this.BestBid = args;
					}
					if (args.Type == MarketDataType.Ask)
					{
						this.BestAsk = args;
					}
					UpdatePnL();
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		/// <summary>
		/// A long position is valued at the bid and a short one at the ask; when flat, or when the
		/// needed quote is missing, the result is 0. For example, long with AveragePrice 100.50,
		/// bid 100.75 and TickSize 0.25 gives 1, and short at 100.50 with ask 101.00 gives -2.
		/// </summary>
		private void UpdatePnL()
		{
			try
			{
				int num = 0;
				if (CurrentPosition > 0 && BestBid != null)
				{
					// Convert.ToInt32 rounds a decimal to the nearest integer, sending halves to
					// the even number.
					num = Convert.ToInt32((BestBid.Price - AveragePrice) / Security.TickSize);
				}
				if (CurrentPosition < 0 && BestAsk != null)
				{
					num = Convert.ToInt32((AveragePrice - BestAsk.Price) / Security.TickSize);
				}
				if (PnL != num)
				{
					PnL = num;
				}
				OnPnLChanged(PnL);
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandleMarketDepths(IEnumerable<MarketDepth> args)
		{
			try
			{
				MarketDepth[] array = Enumerable.ToArray<MarketDepth>(Enumerable.Where<MarketDepth>(args, (Func<MarketDepth, bool>)((MarketDepth x) => x.Security == Security)));
				if (array.Length > 0)
				{
					OnMarketDepth(array);
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandleNewOrders(IEnumerable<Order> args)
		{
			try
			{
				// Unlike fills, new orders are not limited to the tracked set, so orders placed
				// elsewhere for the same pair reach the hook too.
				Order[] array = Enumerable.ToArray<Order>(Enumerable.Where<Order>(args, (Func<Order, bool>)((Order x) => x.Portfolio == Portfolio && x.Security == Security)));
				if (array.Length > 0)
				{
					OnNewOrders(array);
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandleOrderChanged(Order order)
		{
			try
			{
				if (order.Portfolio != Portfolio || order.Security != Security)
				{
					return;
				}
				// Clearing the marker here keeps the pending-cancel set from growing with orders
				// that are finished.
				if (order.Canceled)
				{
					lock (this.cancellingOrders)
					{
						if (this.cancellingOrders.Contains(order))
						{
							this.cancellingOrders.Remove(order);
						}
					}
				}
				// The hook receives a one-element list for each change.
				OnOrdersChanged(new List<Order>
				{
					order
				});
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandleOrderCancelFailed(string message, Order order)
		{
			try
			{
				if (!(order.Security != Security) && !(order.Portfolio != Portfolio))
				{
					lock (this.cancellingOrders)
					{
						if (this.cancellingOrders.Contains(order))
						{
							// With the marker cleared, a later CancelOrder can send a new request
							// for this order.
							this.cancellingOrders.Remove(order);
						}
					}
					OnOrdersCancelFailed(message, order);
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandleOrderRegisterFailed(string message, Order order)
		{
			try
			{
				if (!(order.Security != Security) && !(order.Portfolio != Portfolio))
				{
					OnOrdersRegisterFailed(message, order);
				}
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		private void HandleNewMyTrades(IEnumerable<MyTrade> args)
		{
			try
			{
				// Keeps fills for this pair that belong to a tracked order and whose Id has not
				// been counted yet. A repeated event therefore changes nothing.
				MyTrade[] array = Enumerable.ToArray<MyTrade>(Enumerable.Where<MyTrade>(Enumerable.Where<MyTrade>(Enumerable.Where<MyTrade>(args, (Func<MyTrade, bool>)((MyTrade x) => x.Portfolio == Portfolio && x.Security == Security)), (Func<MyTrade, bool>)((MyTrade x) => this.orders.Contains(x.Order))), (Func<MyTrade, bool>)((MyTrade x) => Enumerable.FirstOrDefault<MyTrade>((IEnumerable<MyTrade>)this.myTrades, (Func<MyTrade, bool>)((MyTrade y) => y.Id == x.Id)) == null)));
				if (array.Length <= 0)
				{
					return;
				}
				MyTrade[] array2 = array;
				foreach (MyTrade myTrade in array2)
				{
					SendMessage("MyTrade new: " + myTrade.Id);
					this.myTrades.Add(myTrade);
					this.CurrentPosition += myTrade.Volume * ((myTrade.OrderDirection == OrderDirections.Buy) ? 1 : (-1));
				}
				SendMessage($"Position = {CurrentPosition}");
				int num = 0;
				decimal num2 = 0;
				decimal num3 = 0;
				// Walks the counted fills in reverse of the set's enumeration order, adding signed
				// volume until it equals the position. For example, buys of 2 at 100 then 1 at 101
				// give position 3. The walk takes 1 at 101 and then 2 at 100, for a sum of 301
				// over volume 3, which is 100.333.
				foreach (MyTrade item in Enumerable.Reverse<MyTrade>((IEnumerable<MyTrade>)this.myTrades))
				{
					if (CurrentPosition == num)
					{
						// When the position is flat, the loop stops at once and the volume stays
						// 0, so AveragePrice becomes 0.
						break;
					}
					num += item.Volume * ((item.OrderDirection == OrderDirections.Buy) ? 1 : (-1));
					// Both buys and sells in the walked fills add to the weighted sum and to the
					// volume.
					num2 += item.Price * (decimal)item.Volume;
					num3 += item.Volume;
				}
				// In the example, TickSize 0.25 trims 100.333 to 100.25.
				AveragePrice = ShrinkPrice((num3 != 0m) ? (num2 / num3) : 0m);
				UpdatePnL();
				OnNewMyTrades(array);
			}
			catch (Exception ex)
			{
				SendMessage(ex.ToString());
			}
		}

		/// <summary>
		/// For a positive price, moves down to a multiple of TickSize and then rounds to
		/// Security.Digits to drop leftover decimal noise. With TickSize 0.25 and 2 digits, 100.333
		/// becomes 100.25.
		/// </summary>
		protected decimal ShrinkPrice(decimal price)
		{
			decimal num = price % Security.TickSize;
			return Math.Round(price - num, Security.Digits);
		}

		/// <summary>
		/// Passing noCustomTypeDesc: true reads the plain reflected metadata and stops
		/// TypeDescriptor from calling back into this implementation without end.
		/// </summary>
		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, noCustomTypeDesc: true);
		}

		string ICustomTypeDescriptor.GetClassName()
		{
			return TypeDescriptor.GetClassName(this, noCustomTypeDesc: true);
		}

		string ICustomTypeDescriptor.GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, noCustomTypeDesc: true);
		}

		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return TypeDescriptor.GetConverter(this, noCustomTypeDesc: true);
		}

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, noCustomTypeDesc: true);
		}

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, noCustomTypeDesc: true);
		}

		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, noCustomTypeDesc: true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, noCustomTypeDesc: true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, noCustomTypeDesc: true);
		}

		/// <summary>
		/// The attribute filter is ignored, so the same wrapped set comes back whatever is asked
		/// for.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
			return ((ICustomTypeDescriptor)this).GetProperties();
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			// Each reflected property is wrapped in a LocalizedOnlyPropertyDescriptor before it
			// reaches a grid.
			PropertyDescriptor[] properties = Enumerable.ToArray<PropertyDescriptor>(Enumerable.Cast<PropertyDescriptor>((IEnumerable)Enumerable.Select<PropertyDescriptor, LocalizedOnlyPropertyDescriptor>(Enumerable.OfType<PropertyDescriptor>((IEnumerable)TypeDescriptor.GetProperties(this, noCustomTypeDesc: true)), (Func<PropertyDescriptor, LocalizedOnlyPropertyDescriptor>)((PropertyDescriptor x) => new LocalizedOnlyPropertyDescriptor(x)))));
			return new PropertyDescriptorCollection(properties);
		}

		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

		/// <summary>
		/// Uses the type name when Name is empty. When Portfolio and Security are both set, they
		/// follow on their own lines, separated by CRLF.
		/// </summary>
		public override string ToString()
		{
			string text = GetType().Name;
			if (!string.IsNullOrEmpty(Name))
			{
				text = Name;
			}
			if (Portfolio != null && Security != null)
			{
				text = $"{text}\r\n{Portfolio}\r\n{Security}";
			}
			return text;
		}

		/// <summary>
		/// Every caught exception and diagnostic line passes through here to OnMessages.
		/// </summary>
		protected void SendMessage(string message)
		{
			this.OnMessages.SafeInvoke(message);
		}
	}
}
