/*
 * Copies trading activity from a provider portfolio to a follower portfolio, either by mirroring
 * individual orders or by driving the follower's net position toward the provider's, scaled by
 * CopyRate. Setting either portfolio loads its active orders and positions into bound collections,
 * and MatchSecurities pairs provider securities with follower securities by Code. ToggleCopying
 * validates the setup and starts or stops copying, while feed callbacks (HandleNewOrder,
 * HandleOrderUpdate, HandlePositionsUpdated) carry copying on from there. Items whose security has
 * no follower counterpart yet are parked in waiting lists until OnInstrumentLoaded maps and
 * replays them. copiedOrders links each provider order to its copy, and sentOrders with
 * pendingPositions allow only one in-flight sync order per security.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using SyveFen.Properties;
using SyveFen.View;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.View.WPFMessageBox;
using ChartWindows;
using ToastNotifications;

/// <summary>
/// Raises PropertyChanged for the state the view binds to; collection changes and dialogs are
/// marshalled through HostWindow's dispatcher.
/// </summary>
public sealed class TradeCopier : INotifyPropertyChanged
{
	/// <summary>
	/// Owner of confirmation dialogs and source of the dispatcher used for all UI work; it must be
	/// set before copying starts or any handler fires.
	/// </summary>
	public Window HostWindow;

	/// <summary>
	/// Whole portfolio group of the provider portfolio as returned by GetPortfolioGroup; membership
	/// here is what marks an order as a provider order.
	/// </summary>
	public readonly List<Portfolio> providerPortfolios = new List<Portfolio>();

	/// <summary>
	/// Whole portfolio group of the follower portfolio; used to recognise follower orders in
	/// updates and failure notices.
	/// </summary>
	public readonly List<Portfolio> followerPortfolios = new List<Portfolio>();

	/// <summary>
	/// Latest provider position per follower security, held back while a sync order for that
	/// security is still in sentOrders; HandleOrderUpdate replays it when that order is Done.
	/// </summary>
	private SyncDictionary<Security, Position> pendingPositions = new SyncDictionary<Security, Position>();

	/// <summary>
	/// Market orders from SyncPosition not yet reported Done; SyncPosition sends a new one for a
	/// security only when none for it is listed here.
	/// </summary>
	private readonly List<Order> sentOrders = new List<Order>();

	/// <summary>
	/// Cache from security to the session instrument whose Name equals the security Code; filled by
	/// EnsureInstrument only on a successful lookup.
	/// </summary>
	private readonly SyncDictionary<Security, Instrument2> instruments = new SyncDictionary<Security, Instrument2>();

	/// <summary>
	/// Provider positions waiting for their instrument to load before they can be synced.
	/// </summary>
	private readonly List<Position> waitingPositions = new List<Position>();

	/// <summary>
	/// Provider orders waiting for their instrument to load before they can be copied.
	/// </summary>
	private readonly List<Order> waitingOrders = new List<Order>();

	/// <summary>
	/// Maps each provider order to the follower order created for it; cleared whenever either
	/// portfolio is loaded.
	/// </summary>
	private readonly SyncDictionary<Order, Order> copiedOrders = new SyncDictionary<Order, Order>();

	/// <summary>
	/// Instruments with OnInstrumentLoaded attached and not yet loaded, so one instrument is
	/// subscribed at most once at a time.
	/// </summary>
	private readonly List<Instrument2> subscribedInstruments = new List<Instrument2>();

	/// <summary>
	/// Maps a provider security to its follower security, first by Code in MatchSecurities, later
	/// through OnInstrumentLoaded.
	/// </summary>
	private readonly SyncDictionary<Security, Security> securityMap = new SyncDictionary<Security, Security>();

	private readonly List<Security> waitingSecurities = new List<Security>();

	/// <summary>
	/// Connector of the follower portfolio; instrument-load callbacks from other connectors are
	/// ignored, and it selects the follower-side security of a loaded instrument.
	/// </summary>
	private IDataFeedConnector followerConnector;

	/// <summary>
	/// Quantity multiplier for copies; the setter keeps it at 1 or more.
	/// </summary>
	private int copyRate = 1;

	private bool enableAlerts;

	private bool isStopped = true;

	private bool manualConfirmation;

	private string status = Resources.TradeStopped;

	private string runStatus = Resources.Run;

	private Portfolio providerPortfolio;

	private Portfolio followerPortfolio;

	private Brush providerConnectionState = Brushes.Red;

	private Brush followerConnectionState = Brushes.Red;

	private readonly ObservableCollection<Order> providerOrders = new ObservableCollection<Order>();

	private readonly ObservableCollection<Position> providerPositions = new ObservableCollection<Position>();

	private readonly ObservableCollection<Order> followerOrders = new ObservableCollection<Order>();

	private readonly ObservableCollection<Position> followerPositions = new ObservableCollection<Position>();

	/// <summary>
	/// Follower copies whose provider order was canceled before the copy became Active; each is
	/// canceled when its Active update arrives.
	/// </summary>
	private List<Order> ordersToCancel = new List<Order>();

	private NotificationsSource notificationSource;

	private AutofollowMode mode;

	public TradeCopier()
	{
		NotificationsSource notificationsSource = new NotificationsSource();
		// Toasts disappear after five seconds.
		notificationsSource.NotificationLifeTime = TimeSpan.FromSeconds(5.0);
		NotificationSource = notificationsSource;
	}

	public bool EnableAlerts
	{
		get { return enableAlerts; }
		set
		{
			enableAlerts = value;
			OnPropertyChanged("EnableAlerts");
		}
	}

	public int CopyRate
	{
		get { return copyRate; }
		set
		{
			// Values below 1 are clamped: 0 or -3 become 1, and 2 doubles every copied quantity
			// and position target.
			copyRate = Math.Max(1, value);
			OnPropertyChanged("CopyRate");
		}
	}

	public AutofollowMode Mode
	{
		get { return mode; }
		set { mode = value; }
	}

	public bool ManualConfirmation
	{
		get { return manualConfirmation; }
		set
		{
			manualConfirmation = value;
			OnPropertyChanged("ManualConfirmation");
		}
	}

	public bool IsStopped
	{
		get { return isStopped; }
		set
		{
			isStopped = value;
			// Status and RunStatus follow the flag so the view shows the current state and the
			// label of the next action.
			string statusText = isStopped ? Resources.TradeStopped : Resources.TradeRunning;
			Status = statusText;
			RunStatus = ((!isStopped) ? "stop" : Resources.Run);
			OnPropertyChanged("IsStopped");
		}
	}

	public string Status
	{
		get { return status; }
		set
		{
			status = value;
			OnPropertyChanged("Status");
		}
	}

	public string RunStatus
	{
		get { return runStatus; }
		set
		{
			runStatus = value;
			OnPropertyChanged("RunStatus");
		}
	}

	public Portfolio ProviderPortfolio
	{
		get { return providerPortfolio; }
		set
		{
			providerPortfolio = value;
			// Reloads the provider collections and portfolio group, which also clears
			// copiedOrders.
			LoadPortfolio(providerPortfolio, provider: true);
			OnPropertyChanged("ProviderPortfolio");
		}
	}

	public Portfolio FollowerPortfolio
	{
		get { return followerPortfolio; }
		set
		{
			followerPortfolio = value;
			// Resolved before loading so later instrument-load callbacks can be matched against
			// the follower connector.
			followerConnector = AppSession.GetFeedClient().FindConnector(followerPortfolio);
			LoadPortfolio(followerPortfolio, provider: false);
			OnPropertyChanged("FollowerPortfolio");
		}
	}

	public Brush ProviderConnectionState
	{
		get { return providerConnectionState; }
		set
		{
			providerConnectionState = value;
			OnPropertyChanged("ProviderConnectionState");
		}
	}

	public Brush FollowerConnectionState
	{
		get { return followerConnectionState; }
		set
		{
			followerConnectionState = value;
			OnPropertyChanged("FollowerConnectionState");
		}
	}

	public ObservableCollection<Order> ProviderOrdersCollection => providerOrders;

	public ObservableCollection<Position> ProviderPositionCollection => providerPositions;

	public ObservableCollection<Order> FollowerOrdersCollection => followerOrders;

	public ObservableCollection<Position> FollowerPositionCollection => followerPositions;

	public void SetConnectionState(bool state, bool provider)
	{
		if (provider)
		{
			// Green for connected, red for disconnected.
			ProviderConnectionState = (state ? Brushes.Green : Brushes.Red);
		}
		else
		{
			FollowerConnectionState = (state ? Brushes.Green : Brushes.Red);
		}
	}

	/// <summary>
	/// Resets in-flight sync tracking first, so even a failed attempt clears it; the thrown
	/// exceptions carry localized messages for the caller.
	/// </summary>
	public void ToggleCopying()
	{
		lock (sentOrders)
		{
			sentOrders.Clear();
		}
		pendingPositions.Clear();
		if (ProviderPortfolio == null)
		{
			throw new Exception(Resources.ProviderPortfolioNotSelected);
		}
		if (FollowerPortfolio == null)
		{
			throw new Exception(Resources.FollowerPortfolioNotSelected);
		}
		if (FollowerPortfolio == ProviderPortfolio)
		{
			throw new Exception(Resources.ProviderAndFollowerPortfoliosCannotBeTheSame);
		}
		if (Mode == AutofollowMode.Disable)
		{
			throw new Exception(Resources.ModeIsNotSelected);
		}
		// Toggled only after every check passed.
		IsStopped = !IsStopped;
		if (IsStopped)
		{
			// Stopping drops parked items but keeps copiedOrders and instrument subscriptions.
			waitingPositions.Clear();
			waitingOrders.Clear();
			return;
		}
		// Rematches securities so copying starts from the current contents of both sides.
		MatchSecurities();
		// On confirmation it syncs every provider position and copies every active provider order,
		// whatever the Mode, and cancels follower copies still Active although their provider
		// order is Done.
		HostWindow.Dispatcher.GuiAsync(delegate
		{
			MessageBoxResult result = WPFMessageBox.Show(HostWindow, ResourceStrings.LookupString(-1879491299), ResourceStrings.LookupString(-1879491370), MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (result != MessageBoxResult.Yes)
			{
				return;
			}
			foreach (Position position in ProviderPositionCollection)
			{
				CopyPosition(position);
			}
			IEnumerable<KeyValuePair<Order, Order>> finishedOrders = copiedOrders.Where((KeyValuePair<Order, Order> e) => e.Key.State == OrderStates.Done && e.Value.State == OrderStates.Active);
			foreach (KeyValuePair<Order, Order> pair in finishedOrders)
			{
				AppSession.GetFeedClient().CancelOrder(pair.Value);
			}
			foreach (Order order in ProviderOrdersCollection.Where((Order e) => e.State == OrderStates.Active))
			{
				HandleOrderCopy(order, false);
			}
		});
	}

	/// <summary>
	/// Filters the feed's active orders and all positions down to the portfolio's group, caches
	/// their instruments, updates the connection light, and rematches securities.
	/// </summary>
	private void LoadPortfolio(Portfolio portfolio, bool provider)
	{
		copiedOrders.Clear();
		ObservableCollection<Order> orders = (provider ? ProviderOrdersCollection : FollowerOrdersCollection);
		ObservableCollection<Position> positions = (provider ? ProviderPositionCollection : FollowerPositionCollection);
		List<Portfolio> portfolios = AppSession.GetFeedClient().GetPortfolioGroup(portfolio);
		if (provider)
		{
			lock (providerPortfolios)
			{
				providerPortfolios.Clear();
				providerPortfolios.AddRange(portfolios);
			}
		}
		else
		{
			lock (followerPortfolios)
			{
				followerPortfolios.Clear();
				followerPortfolios.AddRange(portfolios);
			}
		}
		IEnumerable<Order> enumerable = from item in AppSession.GetFeedClient().Orders
			where portfolios.Any((Portfolio pf) => pf == item.Portfolio) && item.State == OrderStates.Active
			select item;
		orders.Clear();
		foreach (Order item in enumerable)
		{
			orders.Add(item);
			EnsureInstrument(item.Security);
		}
		IEnumerable<Position> enumerable2 = AppSession.GetFeedClient().Positions.Where((Position item) => portfolios.Any((Portfolio pf) => pf == item.Portfolio));
		positions.Clear();
		foreach (Position item2 in enumerable2)
		{
			positions.Add(item2);
			EnsureInstrument(item2.Security);
		}
		// With no connector the connection light keeps its previous colour.
		IDataFeedConnector connector = AppSession.GetFeedClient().FindConnector(portfolio);
		if (connector != null)
		{
			SetConnectionState(connector.IsConnected, provider);
		}
		MatchSecurities();
	}

	/// <summary>
	/// Gathers the distinct securities of each side's orders and positions and pairs them by equal
	/// Code, taking the first follower match; for example, a provider order and position in Code X
	/// plus a follower position in X give one entry. Unpaired provider securities go through the
	/// waiting and subscribe path later.
	/// </summary>
	private void MatchSecurities()
	{
		securityMap.Clear();
		List<Security> list = new List<Security>();
		foreach (Order item in ProviderOrdersCollection)
		{
			if (!list.Contains(item.Security))
			{
				list.Add(item.Security);
			}
		}
		foreach (Position item2 in ProviderPositionCollection)
		{
			if (!list.Contains(item2.Security))
			{
				list.Add(item2.Security);
			}
		}
		List<Security> list2 = new List<Security>();
		foreach (Order item3 in FollowerOrdersCollection)
		{
			if (!list2.Contains(item3.Security))
			{
				list2.Add(item3.Security);
			}
		}
		foreach (Position item4 in FollowerPositionCollection)
		{
			if (!list2.Contains(item4.Security))
			{
				list2.Add(item4.Security);
			}
		}
		foreach (Security item5 in list)
		{
			Security security = list2.FirstOrDefault((Security e) => e.Code == item5.Code);
			if (security != null)
			{
				securityMap.Add(item5, security);
			}
		}
	}

	/// <summary>
	/// Returns early when cached; a failed lookup is logged and shown but not cached, so the next
	/// call searches again.
	/// </summary>
	public void EnsureInstrument(Security security)
	{
		if (instruments.ContainsKey(security))
		{
			return;
		}
		Instrument2 instrument = AppSession.Instruments.FirstOrDefault((Instrument2 e) => e.Name == security.Code);
		if (instrument == null)
		{
			LoggerHelper.LogInfo(this, Resources.SecurityIsNotFound, new object[] { security.Code });
			MainWindow.LogToView(security.Code, Resources.UnableToFindSecurity, true);
			return;
		}
		instruments.Add(security, instrument);
		LoggerHelper.LogInfo(this, Resources.SecurityIsFound, new object[] { security.Code, instrument.Name });
	}

	/// <summary>
	/// Instruments already loaded are processed at once through OnInstrumentLoaded with the
	/// follower connector; otherwise the handler is attached once and the instrument id is
	/// subscribed through the session's sound player.
	/// </summary>
	private void SubscribeInstrument(Security security)
	{
		EnsureInstrument(security);
		Instrument2 instrument = instruments[security];
		if (!instrument.IsLoaded)
		{
			lock (subscribedInstruments)
			{
				if (subscribedInstruments.Contains(instrument))
				{
					return;
				}
				subscribedInstruments.Add(instrument);
			}
			instrument.AddSecurityHandler(OnInstrumentLoaded);
			AppSession.GetSoundPlayer().SubscribeInstrument(instrument.InstrumentId);
			return;
		}
		OnInstrumentLoaded(instrument, null, followerConnector);
	}

	/// <summary>
	/// Acts only while running in Orders mode; without manual confirmation the toast is queued on
	/// the UI thread and the copy is sent on the calling thread.
	/// </summary>
	public void HandleNewOrder(Order order)
	{
		if (IsStopped || Mode != AutofollowMode.Orders)
		{
			return;
		}
		if (ManualConfirmation)
		{
			HostWindow.Dispatcher.GuiAsync(delegate
			{
				MessageBoxResult result = WPFMessageBox.Show(HostWindow, ResourceStrings.LookupString(-1879492251) + OrderPositionExtensions.FormatOrder(order) + ResourceStrings.LookupString(-1879492275), ResourceStrings.LookupString(-1879492308), MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (result == MessageBoxResult.Yes)
				{
					HandleOrderCopy(order, false);
				}
			});
			return;
		}
		HostWindow.Dispatcher.GuiAsync(delegate
		{
			ShowInfo(ResourceStrings.LookupString(-1879492327) + OrderPositionExtensions.FormatOrder(order));
		});
		// Passing false skips the duplicate warning, while CopyOrder still ignores a provider
		// order whose copy is Active.
		HandleOrderCopy(order, false);
	}

	/// <summary>
	/// Removes finished orders from view even when stopped; the remaining steps run only while
	/// copying.
	/// </summary>
	public void HandleOrderUpdate(Order order)
	{
		if (order.WasActive && (order.State == OrderStates.Done || order.State == OrderStates.Failed))
		{
			RemoveOrderFromView(order);
		}
		if (IsStopped)
		{
			return;
		}
		// In Positions mode a Done follower sync order frees its security; if a newer provider
		// position was held back, it is replayed on a worker task after 500 ms.
		if (Mode == AutofollowMode.Positions && order.State == OrderStates.Done && followerPortfolios.Contains(order.Portfolio))
		{
			lock (sentOrders)
			{
				Order item = sentOrders.FirstOrDefault((Order e) => e == order);
				if (item != null)
				{
					sentOrders.Remove(item);
					if (pendingPositions.ContainsKey(item.Security))
					{
						Task.Factory.StartNew(delegate
						{
							LoggerHelper.LogInfo(this, Resources.WaitBeforeCancelingTheOrder, new object[0]);
							Thread.Sleep(500);
							SyncPosition(item.Security, pendingPositions[item.Security]);
						});
					}
				}
			}
		}
		if (Mode != AutofollowMode.Orders)
		{
			return;
		}
		// Any Active order ends processing here; if it is a follower copy queued by
		// CancelCopiedOrder, it is canceled now.
		if (order.State == OrderStates.Active)
		{
			lock (ordersToCancel)
			{
				if (ordersToCancel.Contains(order))
				{
					ordersToCancel.Remove(order);
					AppSession.GetFeedClient().CancelOrder(order);
				}
			}
			return;
		}
		if (!providerPortfolios.Contains(order.Portfolio))
		{
			return;
		}
		// Only provider orders with a recorded copy go further.
		Order followerOrder = copiedOrders.TryGetValue(order);
		if (followerOrder == null)
		{
			return;
		}
		// A provider cancel is passed to its copy; other known statuses need no action, and an
		// unknown status throws.
		switch (order.Status())
		{
		case OrderStatus.None:
		case OrderStatus.Placed:
		case OrderStatus.Filled:
		case OrderStatus.PartlyFilled:
			break;
		case OrderStatus.Canceled:
			CancelCopiedOrder(order, followerOrder);
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Runs on the UI thread because the collections are bound to the view.
	/// </summary>
	private void RemoveOrderFromView(Order order)
	{
		if (providerPortfolios.Contains(order.Portfolio))
		{
			HostWindow.Dispatcher.GuiAsync(delegate
			{
				if (ProviderOrdersCollection.Contains(order))
				{
					ProviderOrdersCollection.Remove(order);
				}
			});
		}
		else if (followerPortfolios.Contains(order.Portfolio))
		{
			HostWindow.Dispatcher.GuiAsync(delegate
			{
				if (FollowerOrdersCollection.Contains(order))
				{
					FollowerOrdersCollection.Remove(order);
				}
			});
		}
	}

	/// <summary>
	/// Reports only failures of follower orders this copier created.
	/// </summary>
	public void NotifyOrderFailed(string msg, Order order)
	{
		if (!followerPortfolios.Contains(order.Portfolio))
		{
			return;
		}
		if (copiedOrders.Values.Contains(order))
		{
			HostWindow.Dispatcher.GuiAsync(delegate
			{
				ShowError(ResourceStrings.LookupString(-1879492400) + msg);
			});
		}
	}

	/// <summary>
	/// Reports only rejections of follower orders this copier created.
	/// </summary>
	public void NotifyOrderRejected(string msg, Order order)
	{
		if (!followerPortfolios.Contains(order.Portfolio))
		{
			return;
		}
		if (copiedOrders.Values.Contains(order))
		{
			HostWindow.Dispatcher.GuiAsync(delegate
			{
				ShowError(ResourceStrings.LookupString(-1879492428) + msg);
			});
		}
	}

	/// <summary>
	/// With manual confirmation the copy is canceled on Yes whatever its state; otherwise a
	/// not-yet-Active copy is queued in ordersToCancel and HandleOrderUpdate cancels it when it
	/// turns Active.
	/// </summary>
	private void CancelCopiedOrder(Order order, Order ao)
	{
		if (ManualConfirmation)
		{
			HostWindow.Dispatcher.GuiAsync(delegate
			{
				MessageBoxResult result = WPFMessageBox.Show(HostWindow, ResourceStrings.LookupString(-1879492457) + OrderPositionExtensions.FormatOrder(order) + ResourceStrings.LookupString(-1879492493), ResourceStrings.LookupString(-1879492513), MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (result == MessageBoxResult.Yes)
				{
					AppSession.GetFeedClient().CancelOrder(ao);
				}
			});
			return;
		}
		if (ao.State != OrderStates.Active)
		{
			lock (ordersToCancel)
			{
				ordersToCancel.Add(ao);
			}
			return;
		}
		AppSession.GetFeedClient().CancelOrder(ao);
		HostWindow.Dispatcher.GuiAsync(delegate
		{
			ShowInfo(ResourceStrings.LookupString(-1879492533) + OrderPositionExtensions.FormatOrder(order));
		});
	}

	/// <summary>
	/// With cancelOrderIfActive true, an existing Active copy only raises a warning toast and
	/// nothing is sent; an unmapped security parks the order and subscribes its instrument; errors
	/// are logged rather than thrown.
	/// </summary>
	public void HandleOrderCopy(Order order, bool cancelOrderIfActive = true)
	{
		try
		{
			if (cancelOrderIfActive)
			{
				Order copied = copiedOrders.TryGetValue(order);
				if (copied != null && copied.State == OrderStates.Active)
				{
					try
					{
						NotificationSource.Show(Resources.TheSameOrderWasAlreadySent, NotificationType.Warning);
						return;
					}
					catch (Exception)
					{
						return;
					}
				}
			}
			Security security = securityMap.TryGetValue(order.Security);
			if (security == null)
			{
				lock (waitingOrders)
				{
					waitingOrders.Add(order);
				}
				SubscribeInstrument(order.Security);
			}
			else
			{
				CopyOrder(security, order);
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, Resources.UnableToSendOrder, ex);
		}
	}

	/// <summary>
	/// An Active copy blocks a resend, while an inactive one is replaced; quantity scales by
	/// CopyRate, so 3 at rate 2 becomes 6, and direction, type and prices are copied unchanged.
	/// </summary>
	private void CopyOrder(Security security, Order po)
	{
		Order existing = copiedOrders.TryGetValue(po);
		if (existing != null)
		{
			if (existing.State == OrderStates.Active)
			{
				return;
			}
		}
		if (existing != null)
		{
			copiedOrders.Remove(po);
		}
		Order newOrder = new Order
		{
			Security = security,
			Portfolio = FollowerPortfolio,
			Direction = po.Direction,
			Type = po.Type,
			QuantityToFill = po.QuantityToFill * CopyRate,
			Price = po.Price,
			TriggerPrice = po.TriggerPrice
		};
		// Mapped before registering, so updates and failure notices for the new order can find it.
		copiedOrders.Add(po, newOrder);
		AppSession.GetFeedClient().RegisterOrder(newOrder);
	}

	public Order FindCopiedOrder(Order order)
	{
		return copiedOrders.TryGetValue(order);
	}

	/// <summary>
	/// Unmapped securities park the position until OnInstrumentLoaded syncs it; errors are logged,
	/// not thrown.
	/// </summary>
	public void CopyPosition(Position provider)
	{
		try
		{
			Security security = securityMap.TryGetValue(provider.Security);
			if (security == null)
			{
				lock (waitingPositions)
				{
					waitingPositions.Add(provider);
				}
				SubscribeInstrument(provider.Security);
			}
			else
			{
				SyncPosition(securityMap[provider.Security], provider);
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, Resources.UnableToSendOrder, ex);
		}
	}

	/// <summary>
	/// For an unmapped security it parks the security, subscribes its instrument and returns an
	/// empty Position; otherwise it returns FindPosition's result, which may be null.
	/// </summary>
	public Position ResolveFollowerPosition(Position position)
	{
		Security security = securityMap.TryGetValue(position.Security);
		if (security == null)
		{
			lock (waitingSecurities)
			{
				waitingSecurities.Add(position.Security);
			}
			SubscribeInstrument(position.Security);
			return new Position();
		}
		return FindPosition(security, followerPortfolio);
	}

	/// <summary>
	/// Searches the feed's positions for the security across the portfolio's whole group and
	/// returns the first match or null.
	/// </summary>
	private Position FindPosition(Security security, Portfolio portfolio)
	{
		List<Portfolio> allPortfoliosFromMainParent = AppSession.GetFeedClient().GetPortfolioGroup(portfolio);
		return AppSession.GetFeedClient().Positions.FirstOrDefault((Position p) => p.Security == security && allPortfoliosFromMainParent.Contains(p.Portfolio));
	}

	/// <summary>
	/// Sends a market order for the gap between the scaled provider volume and the follower volume:
	/// provider 5 at rate 2 against follower 4 gives Buy 6; provider -1 at rate 2 against follower
	/// 3 gives Sell 5.
	/// </summary>
	private void SyncPosition(Security security, Position po)
	{
		Position followerPosition = FindPosition(security, followerPortfolio) ?? new Position();
		int quantity = po.Volume * CopyRate - followerPosition.Volume;
		if (quantity == 0)
		{
			return;
		}
		Order order;
		lock (sentOrders)
		{
			// While a sync order for this security is outstanding, only the newest provider
			// position is kept, overwriting any earlier one, for replay when that order is Done.
			if (sentOrders.Any((Order item) => item.Security == security))
			{
				if (pendingPositions.ContainsKey(security))
				{
					pendingPositions[security] = po;
				}
				else
				{
					pendingPositions.Add(security, po);
				}
				LoggerHelper.LogInfo(this, Resources.ShouldSendOrderButOtherTransactedOrdersForTheSameSecurity, new object[] { security });
				return;
			}
		order = new Order
		{
			Portfolio = FollowerPortfolio,
			Security = security,
			Type = OrderTypes.Market,
			Direction = ((quantity > 0) ? OrderDirections.Buy : OrderDirections.Sell),
			QuantityToFill = Math.Abs(quantity)
		};
			// Recorded inside the lock before registering, so a concurrent call for the same
			// security defers instead of sending a second order.
			sentOrders.Add(order);
		}
		AppSession.GetFeedClient().RegisterOrder(order);
	}

	/// <summary>
	/// For each waiting list, entries whose instrument is the loaded one are mapped to its
	/// follower-connector security, with TryAdd keeping any existing mapping, then synced, copied
	/// or just mapped.
	/// </summary>
	private void OnInstrumentLoaded(Instrument2 instrument, Security security, IDataFeedConnector connector)
	{
		if (connector != followerConnector)
		{
			return;
		}
		List<Position> list = new List<Position>();
		List<Order> list2 = new List<Order>();
		List<Security> list3 = new List<Security>();
		lock (waitingPositions)
		{
			foreach (Position item in waitingPositions)
			{
				Instrument2 loaded = instruments.TryGetValue(item.Security);
				if (instrument == loaded)
				{
					list.Add(item);
					Security followerSecurity = loaded.GetSecurities()[followerConnector];
					securityMap.TryAdd(item.Security, followerSecurity);
					SyncPosition(followerSecurity, item);
				}
			}
			// Removal happens after the loop because changing a List during foreach throws.
			foreach (Position item2 in list)
			{
				waitingPositions.Remove(item2);
			}
		}
		lock (waitingOrders)
		{
			foreach (Order item3 in waitingOrders)
			{
				Instrument2 loaded2 = instruments.TryGetValue(item3.Security);
				if (instrument == loaded2)
				{
					list2.Add(item3);
					Security followerSecurity2 = loaded2.GetSecurities()[followerConnector];
					securityMap.TryAdd(item3.Security, followerSecurity2);
					CopyOrder(followerSecurity2, item3);
				}
			}
			foreach (Order item4 in list2)
			{
				waitingOrders.Remove(item4);
			}
		}
		lock (waitingSecurities)
		{
			foreach (Security item5 in waitingSecurities)
			{
				Instrument2 loaded3 = instruments.TryGetValue(item5);
				if (instrument == loaded3)
				{
					list3.Add(item5);
					Security followerSecurity3 = loaded3.GetSecurities()[followerConnector];
					securityMap.TryAdd(item5, followerSecurity3);
				}
			}
			foreach (Security item6 in list3)
			{
				waitingSecurities.Remove(item6);
			}
		}
		// Once the waiting items are handled, the instrument can be subscribed again and the
		// handler is detached.
		lock (subscribedInstruments)
		{
			subscribedInstruments.Remove(instrument);
		}
		instrument.RemoveSecurityHandler(OnInstrumentLoaded);
	}

	/// <summary>
	/// Acts only while running in Positions mode; each position is either confirmed in a dialog or
	/// announced with a toast and synced.
	/// </summary>
	public void HandlePositionsUpdated(List<Position> positions)
	{
		if (IsStopped || Mode != AutofollowMode.Positions)
		{
			return;
		}
		foreach (Position position in positions)
		{
			if (ManualConfirmation)
			{
				HostWindow.Dispatcher.GuiAsync(delegate
				{
					MessageBoxResult result = WPFMessageBox.Show(HostWindow, ResourceStrings.LookupString(-1879492571) + OrderPositionExtensions.FormatPosition(position) + ResourceStrings.LookupString(-1879492275), ResourceStrings.LookupString(-1879492593), MessageBoxButton.YesNo, MessageBoxImage.Question);
					if (result == MessageBoxResult.Yes)
					{
						CopyPosition(position);
					}
				});
				continue;
			}
			HostWindow.Dispatcher.GuiAsync(delegate
			{
				ShowInfo(ResourceStrings.LookupString(-1879491591) + OrderPositionExtensions.FormatPosition(position));
			});
			CopyPosition(position);
		}
	}

	public NotificationsSource NotificationSource
	{
		get { return notificationSource; }
		set
		{
			notificationSource = value;
			OnPropertyChanged("NotificationSource");
		}
	}

	/// <summary>
	/// Notification errors are swallowed so a failing toast cannot interrupt copying; the other
	/// Show methods do the same.
	/// </summary>
	public void ShowInfo(string message)
	{
		try
		{
			NotificationSource.Show(message, NotificationType.Information);
		}
		catch
		{
		}
	}

	public void ShowSuccess(string message)
	{
		try
		{
			NotificationSource.Show(message, NotificationType.Success);
		}
		catch
		{
		}
	}

	public void ShowWarning(string message)
	{
		try
		{
			NotificationSource.Show(message, NotificationType.Warning);
		}
		catch
		{
		}
	}

	public void ShowError(string message)
	{
		try
		{
			NotificationSource.Show(message, NotificationType.Error);
		}
		catch
		{
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	[MethodId]
	protected void OnPropertyChanged(string propertyName)
	{
		// Raised on the calling thread.
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
