/*
 * A WPF window that connects the feed client's order, position and connector events to a
 * TradeCopier, which is also its data context. The constructor subscribes the handlers and
 * OnWindowClosed removes the same ones. Incoming items are matched against the copier's provider
 * and follower portfolio lists, with each list locked while it is read. Provider items go to the
 * copier on the feed's calling thread, while additions to the display collections are posted to
 * the GUI dispatcher. Button handlers that send orders first ask for confirmation when the feed is
 * disconnected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using SyveFen.other;
using SyveFen.View;
using SyveFen.Properties;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.View;
using OBVENO.View.WPFMessageBox;
using Order = OBVENO.DataFeedsCore.Order;
using Position = OBVENO.DataFeedsCore.Position;
using OBVENO.Types;
using OBVENO.DataFeedsCore;
using OBVENO.Indicators;
using SyveFen;
using MessageBox = System.Windows.MessageBox;


namespace ChartWindows
{
	public sealed partial class AutofollowWindow : StyledWindow
	{
		/// <summary>
		/// Holds the copying state and the bound collections; every feed handler here forwards its
		/// results to it.
		/// </summary>
		private readonly TradeCopier copier = new TradeCopier();

		/// <summary>
		/// Last volume seen per provider position, written only by OnPositionsChanged, so repeated
		/// updates with an unchanged volume are dropped there.
		/// </summary>
		private readonly SyncDictionary<Position, int> positionVolumes = new SyncDictionary<Position, int>();

		/// <summary>
		/// Backing delegate for the lock-free add and remove methods below.
		/// </summary>
		private event PropertyChangedEventHandler propertyChanged;

		public AutofollowWindow()
		{
			this.InitializeComponent();
			AppSession.GetFeedClient().OrdersRegisterFailed += this.copier.NotifyOrderFailed;
			AppSession.GetFeedClient().OrdersCancelFailed += this.copier.NotifyOrderRejected;
			AppSession.GetFeedClient().NewOrders += this.OnNewOrders;
			AppSession.GetFeedClient().NewPositions += this.OnNewPositions;
			AppSession.GetFeedClient().PositionsChanged += this.OnPositionsChanged;
			AppSession.GetFeedClient().AddConnectorAddedHandler(new Action<IDataFeedConnector>(this.OnConnectorAdded));
			AppSession.GetFeedClient().AddConnectorRemovedHandler(new Action<IDataFeedConnector>(this.OnConnectorRemoved));
			AppSession.GetFeedClient().OrderChanged += this.copier.HandleOrderUpdate;
			this.copier.HostWindow = this;
			// Provider and follower are picked from the hub's portfolios (two lists, so the selections stay apart).
			this.providerPortfolioBox.ItemsSource = AppSession.GetFeedClient().Portfolios;
			this.followerPortfolioBox.ItemsSource = AppSession.GetFeedClient().Portfolios;
			base.DataContext = this.copier;
		}

		/// <summary>
		/// Combines the handler with a snapshot, and CompareExchange publishes the result only if
		/// the field still holds that snapshot. If two threads add at once, the loser gets the
		/// newer value back, combines again and retries, so neither handler is lost.
		/// </summary>
		public void AddPropertyChangedHandler(PropertyChangedEventHandler handler)
		{
			PropertyChangedEventHandler current = this.propertyChanged;
			PropertyChangedEventHandler previous;
			do
			{
				previous = current;
				PropertyChangedEventHandler value = (PropertyChangedEventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, value, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Same compare-and-retry loop as adding. If the handler is not present, Delegate.Remove
		/// returns the snapshot unchanged, the exchange succeeds and the loop ends after one pass.
		/// </summary>
		public void RemovePropertyChangedHandler(PropertyChangedEventHandler handler)
		{
			PropertyChangedEventHandler current = this.propertyChanged;
			PropertyChangedEventHandler previous;
			do
			{
				previous = current;
				PropertyChangedEventHandler value = (PropertyChangedEventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, value, previous);
			}
			while (current != previous);
		}

		[MethodId]
		protected void OnPropertyChanged(string propertyName)
		{
			// Reads the field once into a local, so a concurrent removal of the last handler
			// cannot leave a null between the check and the call.
			PropertyChangedEventHandler handler = this.propertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Passes on only provider positions that are new to positionVolumes or whose volume
		/// differs from the stored one. Example: with 5 stored, an update at 5 is skipped, while an
		/// update at 7 is forwarded and 7 is stored.
		/// </summary>
		private void OnPositionsChanged(IEnumerable<Position> changedPositions)
		{
			List<Position> list = new List<Position>();
			foreach (Position position in changedPositions)
			{
				List<Portfolio> obj = this.copier.providerPortfolios;
				// The list object itself is the lock, as in OnNewPositions and OnNewOrders.
				lock (obj)
				{
					if (this.copier.providerPortfolios.Any((Portfolio a) => a == position.Portfolio))
					{
						// A position not seen before counts as a change and is recorded with its
						// current volume.
						if (!this.positionVolumes.ContainsKey(position))
						{
							this.positionVolumes.Add(position, position.Volume);
							list.Add(position);
						}
						else if (this.positionVolumes[position] != position.Volume)
						{
							list.Add(position);
							this.positionVolumes[position] = position.Volume;
						}
					}
				}
			}
			// The copier is called only for a non-empty list, on the thread that raised the event.
			if (CollectionChecks.HasItems(list))
			{
				this.copier.HandlePositionsUpdated(list);
			}
		}

		private void OnConnectorRemoved(IDataFeedConnector connector)
		{
			// Provider and follower are checked separately, so a connector holding both portfolios
			// updates both states. The second argument is true on the provider check and false on
			// the follower check.
			if (connector.Portfolios.Any((Portfolio p) => p == this.copier.ProviderPortfolio))
			{
				this.copier.SetConnectionState(false, true);
			}
			if (connector.Portfolios.Any((Portfolio p) => p == this.copier.FollowerPortfolio))
			{
				this.copier.SetConnectionState(false, false);
			}
		}

		private void OnConnectorAdded(IDataFeedConnector connector)
		{
			if (connector.Portfolios.Any((Portfolio p) => p == this.copier.ProviderPortfolio))
			{
				this.copier.SetConnectionState(true, true);
			}
			if (connector.Portfolios.Any((Portfolio p) => p == this.copier.FollowerPortfolio))
			{
				this.copier.SetConnectionState(true, false);
			}
		}

		/// <summary>
		/// A position whose portfolio is in both lists lands in both result lists, and
		/// EnsureInstrument is called for each match. Positions are not recorded in positionVolumes
		/// here, so the first change event for one is treated as new.
		/// </summary>
		private void OnNewPositions(IEnumerable<Position> newPositions)
		{
			List<Position> positions = new List<Position>();
			List<Position> followerPositions = new List<Position>();
			using (IEnumerator<Position> enumerator = newPositions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Position position = enumerator.Current;
					List<Portfolio> obj = this.copier.followerPortfolios;
					lock (obj)
					{
						if (this.copier.followerPortfolios.Any((Portfolio a) => a == position.Portfolio))
						{
							followerPositions.Add(position);
							this.copier.EnsureInstrument(position.Security);
						}
					}
					obj = this.copier.providerPortfolios;
					lock (obj)
					{
						if (this.copier.providerPortfolios.Any((Portfolio a) => a == position.Portfolio))
						{
							positions.Add(position);
							this.copier.EnsureInstrument(position.Security);
						}
					}
				}
			}
			if (CollectionChecks.HasItems(positions) || CollectionChecks.HasItems(followerPositions))
			{
				// Collection additions are queued to the GUI thread. The lists are not touched
				// after the loop, so the closure reads them safely.
				base.Dispatcher.GuiAsync(delegate
				{
					foreach (Position v in positions)
					{
						this.copier.ProviderPositionCollection.Add(v);
					}
					foreach (Position v2 in followerPositions)
					{
						this.copier.FollowerPositionCollection.Add(v2);
					}
				});
			}
			// This can run before the queued GUI additions above have happened.
			if (CollectionChecks.HasItems(positions))
			{
				this.copier.HandlePositionsUpdated(positions);
			}
		}

		/// <summary>
		/// Orders are matched like positions in OnNewPositions. In addition, each provider order is
		/// handed to HandleNewOrder while the provider list is locked.
		/// </summary>
		private void OnNewOrders(IEnumerable<Order> newOrders)
		{
			List<Order> orders = new List<Order>();
			List<Order> followerOrders = new List<Order>();
			using (IEnumerator<Order> enumerator = newOrders.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Order order = enumerator.Current;
					List<Portfolio> obj = this.copier.followerPortfolios;
					lock (obj)
					{
						if (this.copier.followerPortfolios.Any((Portfolio a) => a == order.Portfolio))
						{
							followerOrders.Add(order);
							this.copier.EnsureInstrument(order.Security);
						}
					}
					obj = this.copier.providerPortfolios;
					lock (obj)
					{
						if (this.copier.providerPortfolios.Any((Portfolio a) => a == order.Portfolio))
						{
							orders.Add(order);
							this.copier.HandleNewOrder(order);
							this.copier.EnsureInstrument(order.Security);
						}
					}
				}
			}
			// The sound plays only for provider orders, and only when alerts are enabled.
			if (this.copier.EnableAlerts && CollectionChecks.HasItems(orders))
			{
				SoundsSettings.OrderPlaced();
			}
			if (CollectionChecks.HasItems(orders) || CollectionChecks.HasItems(followerOrders))
			{
				base.Dispatcher.GuiAsync(delegate
				{
					// Done orders are left out of the displayed collections, although they were
					// still passed to HandleNewOrder.
					foreach (Order providerOrder in from o in orders
					where o.State != OrderStates.Done
					select o)
					{
						this.copier.ProviderOrdersCollection.Add(providerOrder);
					}
					foreach (Order o in from o in followerOrders
					where o.State != OrderStates.Done
					select o)
					{
						this.copier.FollowerOrdersCollection.Add(o);
					}
				});
			}
		}

		/// <summary>
		/// Returns true at once when connected. Otherwise it shows a Yes/No/Cancel box, and any
		/// answer other than Yes is logged and returns false.
		/// </summary>
		private bool ConfirmIfDisconnected()
		{
			if (!AppSession.GetFeedClient().GetIsConnected())
			{
				if (WPFMessageBox.Show(this, SyveFen.Properties.Resources.msm(), ResourceStrings.LookupString(-1879444191), MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) != System.Windows.MessageBoxResult.Yes)
				{
					LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879441579), new object[0]);
					return false;
				}
			}
			return true;
		}

		private void OnCancelOrderClick(object sender, RoutedEventArgs e)
		{
			// The clicked row's DataContext supplies the order. The click is ignored if it is not
			// an Order or has nothing left to fill.
			Order order = ((FrameworkElement)sender).DataContext as Order;
			if (order == null || order.QuantityToFill == 0)
			{
				return;
			}
			AppSession.GetFeedClient().CancelOrder(order);
		}

		/// <summary>
		/// Does nothing unless connected or the user confirms; the row's position then goes to the
		/// copier.
		/// </summary>
		private void OnCopyPositionClick(object sender, RoutedEventArgs e)
		{
			if (!this.ConfirmIfDisconnected())
			{
				return;
			}
			Position position = ((FrameworkElement)sender).DataContext as Position;
			this.copier.CopyPosition(position);
		}

		private void OnStartStopClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// The combo box index is cast straight to the enum, so the item order must match
				// the enum values. The mode is set before ToggleCopying so the toggle uses it.
				this.copier.Mode = (AutofollowMode)this.modeComboBox.SelectedIndex;
				this.copier.ToggleCopying();
				this.copier.ShowInfo(this.copier.IsStopped ? ResourceStrings.LookupString(-1879492129) : ResourceStrings.LookupString(-1879492115));
			}
			catch (Exception ex)
			{
				this.copier.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Selects the follower position the copier resolves for the chosen provider position. Any
		/// exception is swallowed so a selection change never throws out of the handler.
		/// </summary>
		private void OnProviderPositionsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				Position position = this.providerPositionsList.SelectedItem as Position;
				Position followerPosition = this.copier.ResolveFollowerPosition(position);
				this.followerPositionsList.SelectedItem = followerPosition;
			}
			catch
			{
			}
		}

		public override string ToString()
		{
			return ResourceStrings.LookupString(-1879492159);
		}

		/// <summary>
		/// Removes every subscription made in the constructor. The new Action instances wrap the
		/// same target and method, so they compare equal to the ones added there.
		/// </summary>
		private void OnWindowClosed(object sender, EventArgs e)
		{
			AppSession.GetFeedClient().OrdersRegisterFailed -= this.copier.NotifyOrderFailed;
			AppSession.GetFeedClient().OrdersCancelFailed -= this.copier.NotifyOrderRejected;
			AppSession.GetFeedClient().NewOrders -= this.OnNewOrders;
			AppSession.GetFeedClient().NewPositions -= this.OnNewPositions;
			AppSession.GetFeedClient().PositionsChanged -= this.OnPositionsChanged;
			AppSession.GetFeedClient().RemoveConnectorAddedHandler(new Action<IDataFeedConnector>(this.OnConnectorAdded));
			AppSession.GetFeedClient().RemoveConnectorRemovedHandler(new Action<IDataFeedConnector>(this.OnConnectorRemoved));
			AppSession.GetFeedClient().OrderChanged -= this.copier.HandleOrderUpdate;
			// Empties and hides the copier's notifications when the window closes.
			this.copier.NotificationSource.NotificationMessages.Clear();
			this.copier.NotificationSource.IsOpen = false;
		}

		/// <summary>
		/// Same mirroring as for positions, using the copied order the copier finds for the
		/// selected provider order.
		/// </summary>
		private void OnProviderOrdersSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				Order order = this.providerOrdersList.SelectedItem as Order;
				Order followerOrder = this.copier.FindCopiedOrder(order);
				this.followerOrdersList.SelectedItem = followerOrder;
			}
			catch
			{
			}
		}

		private void OnCopyOrderClick(object sender, RoutedEventArgs e)
		{
			if (!this.ConfirmIfDisconnected())
			{
				return;
			}
			// True is passed to HandleOrderCopy on this manual copy path.
			Order order = ((FrameworkElement)sender).DataContext as Order;
			this.copier.HandleOrderCopy(order, true);
		}

		private void OnForwardPositionClick(object sender, RoutedEventArgs e)
		{
			Position position = ((FrameworkElement)sender).DataContext as Position;
			// Null or zero-volume positions return before the confirmation, so no dialog appears
			// for a flat position.
			if (position == null || position.Volume == 0)
			{
				return;
			}
			if (!this.ConfirmIfDisconnected())
			{
				return;
			}
			AppSession.GetFeedClient().ForwardPositionOrder(position);
		}
	}
}
