/*
 * Builds the main trading window and connects it to the data feed client. The constructor
 * subscribes the feed's events for positions, orders, trades, portfolios, news, failures and
 * connection state, then seeds the same Update methods with the data the feed already holds.
 * Callbacks from the feed reach the controls through small handler objects posted to the window's
 * Dispatcher with GuiAsync. A static multicast delegate, edited lock-free by AddShutdownHandler
 * and RemoveShutdownHandler, is invoked every 10 ms by a background thread that the constructor
 * starts first. Two connection properties restyle the status texts and raise change notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Statistics;
using OBVENO.View;
using Hardcodet.Wpf.TaskbarNotification;
using MoreLinq;
using SyveFen;
using SyveFen.TimeDiff;
using SyveFen.other;
namespace ChartWindows
{
	public sealed partial class MainWindow : StyledWindow, ILoggerSource, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		public List<TimeZoneItem> TimeZoneItems = new List<TimeZoneItem>();
		public List<TimeZoneItem> SelectedTimeZones = new List<TimeZoneItem>();

		/// <summary>
		/// Readonly so the references never change; the portfolios instance is registered with
		/// ServiceManager at the end of the constructor, so other code holds this same collection.
		/// </summary>
		private readonly ObservableCollection<LogItem> logItems = new ObservableCollection<LogItem>();
		private readonly ObservableCollection<MyTrade> MyTrades = new ObservableCollection<MyTrade>();
		private readonly ObservableCollection<Order> orders = new ObservableCollection<Order>();
		private readonly ObservableCollection<Portfolio> portfolios = new ObservableCollection<Portfolio>();
		private readonly ObservableCollection<Position> positions = new ObservableCollection<Position>();

		private LayoutsPanelWindow layoutsPanel = new LayoutsPanelWindow();

		private bool isLoaded;
		private bool autoSubscribe = true;

		/// <summary>
		/// Combined delegate that the background loop reads and invokes every 10 ms; in this code
		/// it changes only through the compare-and-swap loops in AddShutdownHandler and
		/// RemoveShutdownHandler.
		/// </summary>
		private static Action ShutdownHandlers;
		private bool serverConnectedFlag;
		private bool dataFeedConnectedFlag;
		public string ServerName;
		private DbStatisticsManager statisticsManager;
		public static MainWindow Instance;
		private ICommand PrimaryCommand;
		private ICommand SecondaryCommand;
		private Action connectionChangedCallback;
		private PropertyChangedEventHandler propertyChangedHandler;
		internal Menu mainMenu;
		internal Image trayImage;
		internal TaskbarIcon trayIcon;
		internal ListBox notificationList;
		internal Button connectButton;
		internal Button disconnectButton;
		internal Button settingsButton;
		internal Button statisticsButton;
		internal Button soundsButton;
		internal Button tradingStatusButton;
		internal Button newsButton;
		internal Button clearLogButton;
		internal Button exitButton;
		internal WrapPanel toolbarPanel;
		internal TextBlock serverStatusText;
		internal ContextMenu trayContextMenu;
		internal MenuItem connectMenuItem;
		internal MenuItem disconnectMenuItem;
		internal TextBlock dataFeedStatusText;
		internal TextBlock balanceStatusText;
		internal System.Windows.Controls.TabControl mainTabs;
		internal TabItem ordersTab;
		internal ListView ordersList;
		internal TabItem tradesTab;
		internal ListView tradesList;
		internal TabItem positionsTab;
		internal OBVENO.Common.Xaml.ExtendedListView positionsList;
		internal TabItem portfoliosTab;
		internal OBVENO.Common.Xaml.ExtendedListView portfoliosList;
		internal TabItem logTab;
		internal StatisticsPanel logView;
		internal TabItem notificationsTab;
		internal ListView notificationsListView;
		private bool isLoggingEnabled;
		private List<string> logFilters;
		private LoggingLevel logLevel;
		private static Action<Portfolio> PortfolioAddedHandlers;
		private static Action<Portfolio> PortfolioChangedHandlers;
		private static Action<Position> PositionAddedHandlers;
		/// <summary>
		/// Filled lazily through ?? on the first positions-changed event, so one SavePosition
		/// delegate is created and then reused for every later batch.
		/// </summary>
		private static Action<Position> PositionChangedHandlers;
		private static Func<StyledWindow, bool> windowFilter;
		private static Func<StyledWindow, bool> styledWindowFilter;
		private static Func<IChartWindow, bool> chartWindowFilter;
		private static Func<TickClusterWindow, bool> tickClusterFilter;
		private static Func<SpreadTapeWindow, bool> spreadTapeFilter;
		private static Func<AllPriceWindow, bool> allPriceWindowFilter;
		private static Func<FloatLayoutWindow, bool> floatLayoutFilter;
		private static Func<DialogLayoutWindow, bool> dialogLayoutFilter;
		private static Func<StyledWindow, bool> openWindowFilter;
		private static Func<IChartWindow, bool> chartFilter;
		private static Func<TickClusterWindow, bool> tickChartFilter;
		private static Func<SpreadTapeWindow, bool> sTapeFilter;
		private static Func<AllPriceWindow, bool> aPriceFilter;
		private static Func<DialogLayoutWindow, bool> ltapeFilter;
		private static Func<FloatLayoutWindow, bool> floatLayoutSaveFilter;
		private static Func<FloatLayoutWindow, bool> floatLayoutCloseFilter;
		private static Func<DialogLayoutWindow, bool> dialogLayoutCloseFilter;
		private static Func<StyledWindow, bool> closeWindowFilter;
		private static Func<Order, bool> ordersCountFilter;
		private static Func<Position, bool> positionsCountFilter;
		private static Func<LogItem, string> logItemFormatter;
		internal MainWindow(DataFeedClient dataFeedClient, string serverName, MarketDataClient marketDataClient)
		{
			// Set first so static access through Instance already works while the rest of
			// construction runs, before InitializeComponent has created the controls.
			Instance = this;
			// A background thread does not keep the process alive, so the endless loop in
			// RunUiDispatchLoop ends when the application exits.
			Thread thread = new Thread(new ThreadStart(RunUiDispatchLoop));
			thread.IsBackground = true;
			Thread dispatchThread = thread;
			dispatchThread.Start();
			// Registered before the first LogInfo call, so that message and every later one also
			// reach AddLogItem.
			Logger.AddAppender(new GuiLogAppender(AddLogItem));
			LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879459505) + AppSession.GetRefreshInterval().ToString(System.Globalization.CultureInfo.InvariantCulture));
			SoundsSettings.Load();
			HotKeysViewModel.LoadKeys();
			OwnedDialogTwo.Load();
			TradeNameStore.LoadNames();
			AppSession.GetMarketDataStore().Reset();
			// Assigning each property to itself re-runs its setter, which rebuilds the localized
			// status text in the new culture; skipped before initialization because the setters
			// use controls that InitializeComponent creates.
			CultureResources.AddCultureChangedHandler(delegate
			{
				if (!base.IsInitialized)
				{
					return;
				}
				DataFeedIsConnected = DataFeedIsConnected;
				ServerIsConnected = ServerIsConnected;
			});
			CultureResources.GetDataProvider().DataChanged += delegate
			{
				// logView is assigned by InitializeComponent, so this event can fire before it
				// exists.
				if (logView != null)
				{
					logView.RefreshStatistics();
				}
			};
			AppSession.SetChartSettings(marketDataClient);
			ServerName = serverName;
			// With no saved culture, the current culture is kept only if it equals one of the two
			// looked-up names; any other culture falls back to the second of them.
			if (SyveFen.Properties.Settings.Default.UserCulture.Name == string.Empty)
			{
				if (System.Globalization.CultureInfo.CurrentCulture.Name == ResourceStrings.LookupString(-1879459521) || System.Globalization.CultureInfo.CurrentCulture.Name == ResourceStrings.LookupString(-1879459549))
				{
					SyveFen.Properties.Settings.Default.UserCulture = System.Globalization.CultureInfo.CurrentCulture;
				}
				else
				{
					SyveFen.Properties.Settings.Default.UserCulture = new System.Globalization.CultureInfo(ResourceStrings.LookupString(-1879459549));
				}
			}
			// Culture and theme are applied before InitializeComponent so the XAML is built with
			// them.
			CultureResources.ApplyCulture(SyveFen.Properties.Settings.Default.UserCulture);
			TradingApplication.ApplyUserTheme(this);
			InitializeComponent();
			// Bindings then resolve against this window's own properties, which
			// RaisePropertyChanged announces.
			base.DataContext = this;
			AppSession.SetSoundPlayer(dataFeedClient);
			dataFeedClient.SubscribeConnectionResult(delegate(ConnectionResult result)
			{
				MainWindow.ConnectionResultHandler handler = new MainWindow.ConnectionResultHandler();
				handler.Result = result;
				handler.ConnectionOwner = this;
				OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, handler.HandleConnectionResult);
				// The UI update is only queued, but for SecondConnection or Kicked the shutdown is
				// requested immediately on the calling thread, without waiting for the dispatcher.
				if (handler.Result == ConnectionResult.SecondConnection || handler.Result == ConnectionResult.Kicked)
				{
					AppSession.GetFeedClient().RequestShutdown();
				}
			});
			dataFeedClient.SubscribeLogMessage((string message) => {
				MainWindow.ConnectionErrorHandler errorHandler = new MainWindow.ConnectionErrorHandler();
				errorHandler.Message = message;
				errorHandler.Owner = this;
				OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, errorHandler.ShowError);
			});
			AppSession.GetFeedClient().AddConnectionStateHandler(OnConnectionStateChanged);
			AppSession.GetFeedClient().NewSecurities += delegate(IEnumerable<Security> securities)
			{
				// Securities are cached only when statistics are enabled and the cache is
				// initialized; otherwise they are dropped.
				if (IsStatisticsReady())
				{
					AppSession.GetDataCache().Save(securities, false);
				}
			};
			AppSession.GetFeedClient().NewPositions += UpdatePositions;
			AppSession.GetFeedClient().PositionsChanged += delegate(IEnumerable<Position> changedPositions)
			{
				if (IsStatisticsReady())
				{
					MoreEnumerable.ForEach(changedPositions, PositionChangedHandlers ?? (PositionChangedHandlers = new Action<Position>(SavePosition)));
				}
			};
			AppSession.GetFeedClient().NewOrders += UpdateOrders;
			AppSession.GetFeedClient().OrderChanged += SaveOrder;
			AppSession.GetFeedClient().NewMyTrades += UpdateMyTrades;
			AppSession.GetFeedClient().NewPortfolios += UpdatePortfolios;
			AppSession.GetFeedClient().PortfoliosChanged += ProcessPortfolios;
			AppSession.GetFeedClient().AddConnectorAddedHandler(OnConnectionChanged);
			AppSession.GetFeedClient().AddConnectorRemovedHandler(OnDataFeedRemoved);
			AppSession.GetFeedClient().OrdersCancelFailed += OnOrderCancelFailed;
			AppSession.GetFeedClient().OrdersRegisterFailed += OnOrderRegisterFailed;
			AppSession.GetFeedClient().NewNews += OnNewsReceived;
			// The events cover only what arrives after subscribing, so the data the feed already
			// holds is loaded through the same Update methods.
			UpdatePositions(AppSession.GetFeedClient().Positions);
			UpdateOrders(AppSession.GetFeedClient().Orders);
			UpdateMyTrades(AppSession.GetFeedClient().MyTrades);
			UpdatePortfolios(AppSession.GetFeedClient().Portfolios);
			// Must follow InitializeComponent because the setter writes to serverStatusText and
			// the menu items.
			ServerIsConnected = true;
			if (!AppSession.IsSettingsLoaded())
			{
				tradingStatusButton.Visibility = Visibility.Collapsed;
			}
			// TimeSpan.Days truncates toward zero: an expiry 2 days 20 hours away gives 2, and an
			// expiry already passed gives a negative number, so no notice is shown.
			int num = (AppSession.GetExpiryDate() - DateTime.Now).Days;
			// Only 0 to 3 days left raise the tray balloon; 1 takes the singular word, and 0
			// replaces the formatted text with the expires-today message.
			if (num >= 0 && num <= 3)
			{
				string text = string.Format(ResourceStrings.LookupString(-1879459561), new object[]
				{
					SyveFen.Properties.Resources.LicenseExpiresIn(),
					num,
					(num == 1) ? SyveFen.Properties.Resources.Day() : SyveFen.Properties.Resources.Days(),
					SyveFen.Properties.Resources.ExpiryNotice()
				});
				if (num == 0)
				{
					text = SyveFen.Properties.Resources.LicenseExpiresToday();
				}
				trayIcon.ShowBalloonTip(ResourceStrings.LookupString(-1879460346) + SyveFen.Properties.Resources.LicenseWarning(), text, BalloonIcon.Info);
			}
			ServiceManager.Register<IEnumerable<Portfolio>>(portfolios);
		}
		public static readonly RoutedCommand PrimaryRoutedCommand = new RoutedCommand();
		public static readonly RoutedCommand SecondaryRoutedCommand = new RoutedCommand();
		public static readonly RoutedCommand TertiaryRoutedCommand = new RoutedCommand();
		public static readonly RoutedCommand QuaternaryRoutedCommand = new RoutedCommand();
		private static bool disconnectPrompted = true;
		public static string CurrentLayout = ResourceStrings.LookupString(-1879447386);
		private static ObservableCollection<string> ProfileNames = new ObservableCollection<string>
		{
			ResourceStrings.LookupString(-1879447386)
		};
		public static List<IChartWindow> ConnectionProfiles = new List<IChartWindow>();
		public static List<FloatLayoutWindow> ConnectorItems = new List<FloatLayoutWindow>();
		public static List<TickClusterWindow> SecurityGroups = new List<TickClusterWindow>();
		public static List<SpreadTapeWindow> PanelLayouts = new List<SpreadTapeWindow>();
		public static List<AllPriceWindow> AllPriceWindows = new List<AllPriceWindow>();
		public static List<DialogLayoutWindow> AccountItems = new List<DialogLayoutWindow>();
		public static List<NewsWindow> Rows = new List<NewsWindow>();
		public static readonly List<StyledWindow> OpenWindows = new List<StyledWindow>();
		/// <summary>
		/// Lock-free add: the loop combines the handler with a snapshot and swaps it in only if the
		/// field still holds that snapshot; if another thread changed it meanwhile, CompareExchange
		/// returns the newer value and the loop retries, so no concurrent add or remove is lost.
		/// </summary>
		public static void AddShutdownHandler(Action handler)
		{
			Action action = ShutdownHandlers;
			Action original;
			do
			{
				original = action;
				Action value = (Action)Delegate.Combine(original, handler);
				action = Interlocked.CompareExchange<Action>(ref ShutdownHandlers, value, original);
			}
			while (action != original);
		}
		/// <summary>
		/// Same retry pattern as AddShutdownHandler; Delegate.Remove leaves the list unchanged if
		/// the handler is absent and yields null once the last handler is removed.
		/// </summary>
		public static void RemoveShutdownHandler(Action handler)
		{
			Action action = ShutdownHandlers;
			Action original;
			do
			{
				original = action;
				Action value = (Action)Delegate.Remove(original, handler);
				action = Interlocked.CompareExchange<Action>(ref ShutdownHandlers, value, original);
			}
			while (action != original);
		}
		public bool ServerIsConnected
		{
			get
			{
				return serverConnectedFlag;
			}
			set
			{
				// The setter does not compare with the old value, so assigning the current value
				// still refreshes brush, menu state and text, which the culture handler relies on.
				serverConnectedFlag = value;
				if (serverConnectedFlag)
				{
					serverStatusText.Foreground = (Brush)base.FindResource(ResourceStrings.LookupString(-1879459569));
					disconnectMenuItem.IsEnabled = false;
					connectMenuItem.IsEnabled = true;
				}
				else
				{
					serverStatusText.Foreground = (Brush)base.FindResource(ResourceStrings.LookupString(-1879459589));
					disconnectMenuItem.IsEnabled = true;
					connectMenuItem.IsEnabled = false;
				}
				// Text is the server URL, a looked-up separator and the localized connected or
				// disconnected word.
				serverStatusText.Text = AppSession.GetServerUrl() + ResourceStrings.LookupString(-1879445204) + (serverConnectedFlag ? SyveFen.Properties.Resources.Connected() : SyveFen.Properties.Resources.Disconnected());
				RaisePropertyChanged(ResourceStrings.LookupString(-1879459629));
			}
		}
		public bool DataFeedIsConnected
		{
			get
			{
				return dataFeedConnectedFlag;
			}
			set
			{
				dataFeedConnectedFlag = value;
				if (dataFeedConnectedFlag)
				{
					dataFeedStatusText.Foreground = (Brush)base.FindResource(ResourceStrings.LookupString(-1879459569));
				}
				else
				{
					dataFeedStatusText.Foreground = (Brush)base.FindResource(ResourceStrings.LookupString(-1879459589));
				}
				// When the feed type is Both and the data feed is down, the status text is cleared
				// rather than showing a disconnected label.
				if (!dataFeedConnectedFlag && AppSession.GetDataFeedType() == DataFeedType.Both)
				{
					dataFeedStatusText.Text = string.Empty;
				}
				else
				{
					dataFeedStatusText.Text = SyveFen.Properties.Resources.DataFeed() + ResourceStrings.LookupString(-1879459637) + (dataFeedConnectedFlag ? SyveFen.Properties.Resources.DataFeedConnected() : SyveFen.Properties.Resources.DataFeedDisconnected());
				}
				RaisePropertyChanged(ResourceStrings.LookupString(-1879459662));
			}
		}
		/// <summary>
		/// Both the user setting and the cache's own initialization must hold before any security,
		/// position or order is saved.
		/// </summary>
		private bool IsStatisticsReady()
		{
			return SyveFen.Properties.Settings.Default.UseStatistics && AppSession.GetDataCache().IsInitialized;
		}
		private void OnNewsReceived(News news)
		{
			MainWindow.NewsHandler handler = new MainWindow.NewsHandler();
			handler.News = news;
			// Items of type NoNews are not logged but are still passed to DisplayNews.
			if (handler.News.Type != NewsType.NoNews)
			{
				LogToView(string.Format(ResourceStrings.LookupString(-1879459672), handler.News.Type, handler.News.Source), handler.News.Title, false);
			}
			OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, handler.DisplayNews);
		}
		private void RunUiDispatchLoop()
		{
			while (true)
			{
				// Each pass reads the field once into a local, so a handler list swapped in
				// concurrently is seen whole on the next pass.
				Thread.Sleep(10);
				try
				{
					Action action = ShutdownHandlers;
					OBVENO.Common.Extensions.SafeInvoke(action);
				}
				catch (Exception ex)
				{
					LoggerHelper.LogDebug(this, ResourceStrings.LookupString(-1879459686), new object[]
					{
						ex
					});
				}
			}
		}
		private void OnOrderRegisterFailed(string error, Order order)
		{
			try
			{
				// Passes true as the third argument, unlike the news and connector-removal
				// messages, which pass false.
				LogToView(ResourceStrings.LookupString(-1879459726), error, true);
				LoggerHelper.LogWarn(AppSession.GetFeedClient(), ResourceStrings.LookupString(-1879459754), new object[]
				{
					order, 
					error
				});
			}
			catch
			{
			}
		}
		private void OnOrderCancelFailed(string error, Order order)
		{
			// Same handling as OnOrderRegisterFailed, with cancel-specific log texts.
			try
			{
				LogToView(ResourceStrings.LookupString(-1879459791), error, true);
				LoggerHelper.LogWarn(AppSession.GetFeedClient(), ResourceStrings.LookupString(-1879459817), new object[]
				{
					order, 
					error
				});
			}
			catch
			{
			}
		}
		private void OnConnectionStateChanged(TradingCore.TradingCoreConnectionState state, string tooltip)
		{
			// State and tooltip are captured in a handler object so the status update runs later
			// on the UI thread with the values from this call.
			MainWindow.ConnectionStateHandler handler = new MainWindow.ConnectionStateHandler();
			handler.State = state;
			handler.Tooltip = tooltip;
			handler.StatusOwner = this;
			OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, handler.UpdateConnectionStatus);
		}
		private void OnDataFeedRemoved(IDataFeedConnector connector)
		{
			// The removed connector is logged by its ToString text before a refresh is scheduled.
			LogToView(connector.ToString(), ResourceStrings.LookupString(-1879457724), false);
			ScheduleRefresh();
		}
	}
}
