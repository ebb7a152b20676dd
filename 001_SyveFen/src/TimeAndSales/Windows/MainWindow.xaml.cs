/*
 * Hosts the application's main window and its shared state. The constructor starts a background
 * loop that runs the shared refresh handlers every 50 ms, loads stored settings, and picks the
 * culture and theme. It then wires feed-registry events into observable collections of positions,
 * orders, trades and portfolios, which XAML binds through DataContext = this, and starts the
 * registry. Static lists track each open child window by kind. The layout methods close the
 * windows whose layout name is not in layoutNameList and refresh visibility on the rest.
 * Workspaces save those windows' settings as JSON; loading subscribes their instruments, waits
 * until all are subscribed, then rebuilds the windows on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using SyveFen;
using SyveFen.Alerts;
using SyveFen.Chartingg;
using SyveFen.TimeDiff;
using SyveFen.View;
using SyveFen.other;
using Microsoft.Win32;
using AppResources = SyveFen.Properties.Resources;
using AppSettings = SyveFen.Properties.Settings;
using Instrument = SyveFen.Instrument;

namespace TimeAndSales.Windows
{
    public sealed partial class MainWindow : Window, ILoggerSource
    {
        /// <summary>
        /// Multicast delegate that the background loop started in the constructor invokes every 50
        /// ms. In this file it is replaced only through the compare-and-swap loops in
        /// AddRefreshHandler and RemoveRefreshHandler, so concurrent registrations do not overwrite
        /// each other.
        /// </summary>
        private static Action refreshHandlers;
        /// <summary>
        /// Cleared the first time ShowConnectDialogIfNeeded opens the connection dialog, so that
        /// automatic prompt appears at most once for the life of the process.
        /// </summary>
        private static bool showConnectDialog = true;

        /// <summary>
        /// An empty value means no named workspace is active. It then selects the plain exit prompt
        /// in OnWindowClosing, a fallback save name, and no workspace load in LoadStartupWorkspace.
        /// </summary>
        public string workspaceName;
        protected static MainWindow instance;

        /// <summary>
        /// Name of the active layout. It starts as the same table entry that RenameLayout and
        /// RemoveLayout treat as the default layout name.
        /// </summary>
        public static string layoutName = StringTable.Get(-1745239451);
        /// <summary>
        /// Layouts whose windows survive LoadLayout. It only grows during LoadLayout and
        /// RenameLayout, and LoadWorkspace replaces it with a copy of the saved list.
        /// </summary>
        public static List<string> layoutNameList = new List<string>();
        /// <summary>
        /// Registries of open child windows, one list per kind. Each kind has its own closed flag
        /// (isDisposed, IsDisposed, isClosed, IsShutdownRequested or IsClosing), and every layout
        /// and save method filters on that flag before touching a window.
        /// </summary>
        public static List<IChart> charts = new List<IChart>();
        public static List<TradingDomWindow> tradingDoms = new List<TradingDomWindow>();
        public static List<TickWindow> tickCharts = new List<TickWindow>();
        public static List<TapeWindow> tapes = new List<TapeWindow>();
        public static List<SpreadTapeWindow> spreadTapes = new List<SpreadTapeWindow>();
        public static List<AllPriceWindow> allPriceWindows = new List<AllPriceWindow>();
        public static List<PriceWindow> domWindows = new List<PriceWindow>();
        public static List<BigTradeTapeWindow> limitTapes = new List<BigTradeTapeWindow>();

        /// <summary>
        /// Filled by LoadTimeZones from settings storage; the constructor default keeps it non-null
        /// before that.
        /// </summary>
        public List<TimeZoneItem> timeZones = new List<TimeZoneItem>();
        /// <summary>
        /// Each entry's Target is compared with Instrument.Class in LoadTimeZones, and its TimeZone
        /// is pushed onto every matching instrument.
        /// </summary>
        public List<TimeZoneItem> timeZoneOverrides = new List<TimeZoneItem>();

        /// <summary>
        /// Log lines shown in the UI, newest first; OnLogItem caps the count at 500.
        /// </summary>
        private readonly ObservableCollection<LogItem> logs = new ObservableCollection<LogItem>();
        private readonly ObservableCollection<MyTrade> myTrades = new ObservableCollection<MyTrade>();
        private readonly ObservableCollection<Order> orders = new ObservableCollection<Order>();
        private readonly ObservableCollection<Portfolio> portfolios = new ObservableCollection<Portfolio>();
        private readonly ObservableCollection<Position> positions = new ObservableCollection<Position>();

        /// <summary>
        /// Replaced with a fresh instance whenever the current one reports IsClosed, because a
        /// closed WPF window cannot be shown again.
        /// </summary>
        private PickerWindow pickerWindow = new PickerWindow();
        /// <summary>
        /// When true, OnWindowClosing skips the save prompt and asks only the plain exit question.
        /// </summary>
        private bool skipSavePrompt;
        /// <summary>
        /// Decides whether OnWindowClosing saves the workspace. It stays true unless the user
        /// answers No to the save prompt.
        /// </summary>
        private bool saveOnExit = true;
        private ICommand changeLanguageCommand;
        private ICommand changeStyleCommand;
        /// <summary>
        /// Held apart from layoutNameList; it is read and written only through GetLayoutNames and
        /// SetLayoutNames.
        /// </summary>
        private List<string> layoutNames;

        public event Action SourceNameChanged;

        /// <summary>
        /// Setup order matters here. The GUI log appender is added before the first log call so the
        /// version line reaches the log list. The theme is applied before InitializeComponent so
        /// its resources resolve. Every registry handler is attached before FeedRegistry.Start so
        /// nothing raised after start is missed.
        /// </summary>
        public MainWindow(MarketDataService marketDataService, string workspace, BigTradeService bigTradeService)
        {
            instance = this;

            // The loop runs for the life of the process. An exception that escapes SafeInvoke
            // leaves the while loop through the catch, and the thread then ends with no further
            // refreshes.
            var refreshThread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Thread.Sleep(50);
                        Extensions.SafeInvoke(refreshHandlers);
                    }
                }
                catch
                {
                }
            });
            // A background thread does not keep the process alive once the foreground threads have
            // finished.
            refreshThread.IsBackground = true;
            refreshThread.Start();

            Logger.AddAppender(new GuiLogAppender(OnLogItem));
            LoggerHelper.LogInfo(this, StringTable.Get(-1745253159) + AppState.Version.ToString(CultureInfo.InvariantCulture));

            SoundsSettings.Load();
            HotKeySettingsViewModel.LoadHotKeys();
            SettingsWindow.LoadSettings();
            DialogSuppressionStore.Load();
            CultureManager.GetInstance().DataChanged += OnLocalizationDataChanged;

            AppState.BigTrades = bigTradeService;
            workspaceName = workspace;

            // With no stored culture, the current culture is kept only if its name equals one of
            // two table entries. Otherwise the second entry becomes the culture, so a stored value
            // always exists before SetCulture runs.
            if (AppSettings.Default.UserCulture.Name == string.Empty)
            {
                if (CultureInfo.CurrentCulture.Name == StringTable.Get(-1745253143) || CultureInfo.CurrentCulture.Name == StringTable.Get(-1745253123))
                    AppSettings.Default.UserCulture = CultureInfo.CurrentCulture;
                else
                    AppSettings.Default.UserCulture = new CultureInfo(StringTable.Get(-1745253123));
            }
            CultureManager.SetCulture(AppSettings.Default.UserCulture);

            // The theme is set before InitializeComponent, and DataContext is set to this
            // afterwards so XAML bindings such as LogsCollection resolve against this window.
            ThemeSelector.SetUserOrDefaultStyle(this);
            InitializeComponent();
            Icon = LoadIconFrame();
            DataContext = this;

            AppState.AccessState = marketDataService;
            // UI work is handed to the dispatcher, and a failure to queue it is ignored. On
            // AuthorizationFailed all feeds are disconnected at once on the calling thread,
            // independent of the queued UI update.
            marketDataService.AddLoginStateHandler(state =>
            {
                try
                {
                    Dispatcher.BeginInvoke(new Action(() => OnConnectionStateChanged(state)));
                }
                catch
                {
                }
                if (state == LoginState.AuthorizationFailed)
                    AppState.FeedRegistry.DisconnectAll();
            });

            AppState.FeedRegistry.AddStateHandler((state, message) =>
                Dispatcher.BeginInvoke(new Action(() => UpdateConnectionStatus(state, message))));

            // These events deliver items that arrive later. The four Add calls below seed the
            // collections with what the registry already holds, and each Add method marshals its
            // work to the dispatcher.
            AppState.FeedRegistry.NewPositions += AddPositions;
            AppState.FeedRegistry.NewOrders += AddOrders;
            AppState.FeedRegistry.NewMyTrades += AddMyTrades;
            AppState.FeedRegistry.NewPortfolios += AddPortfolios;

            // The notification is queued on the dispatcher here; UpdateConnectionIcon does its own
            // marshalling, so it is safe to call it directly from the registry's thread.
            AppState.FeedRegistry.AddConnectorConnectedHandler(connector =>
            {
                Dispatcher.BeginInvoke(new Action(() => ShowStatusMessage(connector.ToString(), StringTable.Get(-1745227823))));
                UpdateConnectionIcon();
            });
            AppState.FeedRegistry.AddConnectorDisconnectedHandler(OnConnectorDisconnected);
            AppState.FeedRegistry.OrdersCancelFailed += OnOrderCancelFailed;
            AppState.FeedRegistry.OrdersRegisterFailed += OnOrderRegisterFailed;

            AddPositions(AppState.FeedRegistry.Positions);
            AddOrders(AppState.FeedRegistry.Orders);
            AddMyTrades(AppState.FeedRegistry.GetMyTrades());
            AddPortfolios(AppState.FeedRegistry.GetPortfolios());

            statusText.Text = AppState.ServerName + StringTable.Get(-1745239876) + AppResources.StatusOnline();

            // Menu entries and the trading DOM button are collapsed according to the AppFolders
            // feature flags.
            if (!AppState.AppFolders.FeedbackEnabled)
                feedbackMenuItem.Visibility = Visibility.Collapsed;
            if (!AppState.AppFolders.TradingEnabled)
                tradingDomButton.Visibility = Visibility.Collapsed;

            AppState.FeedRegistry.Start();

            // TimeSpan.Days truncates toward zero. For example, 3 days 20 hours gives 3 and shows
            // the notice, 4 days 1 hour gives 4 and shows nothing, and 12 hours past expiry still
            // gives 0, which shows the expires-today text. A full day or more past expiry goes
            // negative and is skipped.
            var daysLeft = (AppState.ExpirationDate - DateTime.Now).Days;
            if (daysLeft >= 0 && daysLeft <= 3)
            {
                // The singular day word is used only when daysLeft is exactly 1. For 0 the
                // formatted text is replaced outright, and clicking the notification opens the
                // purchase page.
                var text = string.Format(StringTable.Get(-1745253135), AppResources.LicenseExpiresIn(), daysLeft, daysLeft == 1 ? AppResources.Day() : AppResources.Days(), AppResources.RenewLicense());
                if (daysLeft == 0)
                    text = AppResources.LicenseExpiresToday();
                ShowNotification(AppResources.LicenseCaption(), text, OpenPurchasePage);
            }
        }

        /// <summary>
        /// Lock-free add. Read the field, build the combined delegate, and swap it in only if the
        /// field still holds what was read; if another thread changed it meanwhile, CompareExchange
        /// returns the new value and the loop retries from there. Delegates are immutable, so the
        /// refresh thread always sees a complete old or new list. Adding the same handler twice
        /// makes it run twice per tick.
        /// </summary>
        public static void AddRefreshHandler(Action handler)
        {
            Action current = refreshHandlers;
            Action previous;
            do
            {
                previous = current;
                var combined = (Action)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref refreshHandlers, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Same compare-and-swap pattern as AddRefreshHandler. Delegate.Remove drops the last
        /// matching occurrence, and removing a handler that was never added leaves the field
        /// unchanged.
        /// </summary>
        public static void RemoveRefreshHandler(Action handler)
        {
            Action current = refreshHandlers;
            Action previous;
            do
            {
                previous = current;
                var remaining = (Action)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref refreshHandlers, remaining, previous);
            } while (current != previous);
        }

        /// <summary>
        /// The URI is a table prefix joined with AppFolders.IconFileName. The returned frame is
        /// created from that URI. It is called both in the constructor and again in OnWindowLoaded.
        /// </summary>
        public static BitmapFrame LoadIconFrame()
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(StringTable.Get(-1745226232) + AppState.AppFolders.IconFileName);
            image.EndInit();
            return BitmapFrame.Create(image.UriSource);
        }

        /// <summary>
        /// Runs on the registry's event thread. Exceptions from the notification or the logging are
        /// swallowed, so they never reach the code that raised the event.
        /// </summary>
        private void OnOrderRegisterFailed(string message, Order order)
        {
            try
            {
                ShowStatusMessage(StringTable.Get(-1745253223), message);
                LoggerHelper.LogWarn(AppState.FeedRegistry, StringTable.Get(-1745253187), order, message);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same handling as OnOrderRegisterFailed, with a different title and log template.
        /// </summary>
        private void OnOrderCancelFailed(string message, Order order)
        {
            try
            {
                ShowStatusMessage(StringTable.Get(-1745253288), message);
                LoggerHelper.LogWarn(AppState.FeedRegistry, StringTable.Get(-1745253250), order, message);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Both steps marshal to the dispatcher, so this handler can run on any thread the registry
        /// uses.
        /// </summary>
        private void OnConnectorDisconnected(IDataFeedConnector connector)
        {
            Dispatcher.BeginInvoke(new Action(() => ShowStatusMessage(connector.ToString(), StringTable.Get(-1745234084))));
            UpdateConnectionIcon();
        }

        /// <summary>
        /// The icon is hidden first and shown again only while the registry still has connectors,
        /// so the last disconnect leaves it hidden. Any error while updating is ignored.
        /// </summary>
        private void UpdateConnectionIcon()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    connectionIcon.Visibility = Visibility.Hidden;
                    if (AppState.FeedRegistry.HasConnectors())
                        connectionIcon.Visibility = Visibility.Visible;
                }
                catch
                {
                }
            }));
        }

        /// <summary>
        /// These five properties are the binding sources for XAML; each returns the same instance
        /// every time, so bindings never need to be reset.
        /// </summary>
        public ObservableCollection<LogItem> LogsCollection
        {
            get { return logs; }
        }

        public ObservableCollection<Position> PositionCollection
        {
            get { return positions; }
        }

        public ObservableCollection<Order> OrdersCollection
        {
            get { return orders; }
        }

        public ObservableCollection<MyTrade> MyTradeCollection
        {
            get { return myTrades; }
        }

        public ObservableCollection<Portfolio> PortfoliosCollection
        {
            get { return portfolios; }
        }

        /// <summary>
        /// Work is queued on the dispatcher through GuiAsync. Each Add takes the collection lock.
        /// An exception ends the loop silently, so the remaining items of that batch are not added.
        /// </summary>
        private void AddPortfolios(IEnumerable<Portfolio> newPortfolios)
        {
            Extensions.GuiAsync(Dispatcher, () =>
            {
                try
                {
                    foreach (var portfolio in newPortfolios)
                    {
                        lock (portfolios)
                        {
                            portfolios.Add(portfolio);
                        }
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Trades are deduplicated with IsSameTrade by scanning the whole collection for each
        /// incoming trade. Replaying a batch that was already seen adds nothing. Errors are logged
        /// at debug level and stop the rest of the batch.
        /// </summary>
        private void AddMyTrades(IEnumerable<MyTrade> newTrades)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    lock (myTrades)
                    {
                        foreach (var trade in newTrades)
                        {
                            if (myTrades.FirstOrDefault(x => IsSameTrade(x, trade)) == null)
                                myTrades.Add(trade);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.ToString());
                }
            }));
        }

        /// <summary>
        /// Two trades match only when both the trade Id and the portfolio's AccountID agree, so
        /// equal Ids from different accounts stay separate entries.
        /// </summary>
        private static bool IsSameTrade(MyTrade trade, MyTrade other)
        {
            return trade.Id == other.Id && trade.Portfolio.AccountID == other.Portfolio.AccountID;
        }

        /// <summary>
        /// Unlike trades, orders are appended without a duplicate check and without taking the
        /// collection lock.
        /// </summary>
        private void AddOrders(IEnumerable<Order> newOrders)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    foreach (var order in newOrders)
                        orders.Add(order);
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogDebug(this, ex.ToString());
                }
            }));
        }

        /// <summary>
        /// Same pattern as AddPortfolios: dispatcher queueing, a lock per item, and silent
        /// abandonment of the rest of the batch on error.
        /// </summary>
        private void AddPositions(IEnumerable<Position> newPositions)
        {
            Extensions.GuiAsync(Dispatcher, () =>
            {
                try
                {
                    foreach (var position in newPositions)
                    {
                        lock (positions)
                        {
                            positions.Add(position);
                        }
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// The &amp;&amp; operators bind before ||, so the method returns early when the feed
        /// matching the instrument's IsRussianInstrument flag is connected. Otherwise the modal
        /// dialog opens only if the whole registry is Disconnected, the one-shot flag is still set,
        /// and AppState does not suppress it. The flag is cleared before showing the dialog, so
        /// cancelling it does not bring it back.
        /// </summary>
        public static void ShowConnectDialogIfNeeded(Instrument instrument)
        {
            if (instrument.IsRussianInstrument && AppState.FeedRegistry.IsRussianFeedConnected() || !instrument.IsRussianInstrument && AppState.FeedRegistry.IsForeignFeedConnected())
                return;

            if (AppState.FeedRegistry.ConnectionState == DataFeedHub.FeedState.Disconnected && showConnectDialog && !AppState.SuppressConnectDialog)
            {
                showConnectDialog = false;
                new ConnectionsWindow().ShowDialog();
            }
        }

        /// <summary>
        /// The picker is reused unless it is closed, and it is given this host only when it is not
        /// busy. It is shown before sizing is applied. A saved width or height of 1 or less counts
        /// as not saved, so the content-driven size is kept. A real width first switches
        /// SizeToContent to Manual so the width sticks.
        /// </summary>
        private void ShowLayoutsPanel(LayoutsPanelSettings settings)
        {
            if (pickerWindow.IsClosed)
                pickerWindow = new PickerWindow();
            if (!pickerWindow.IsBusy)
                pickerWindow.SetHost(this);
            pickerWindow.RebuildButtons();
            pickerWindow.Top = settings.Top;
            pickerWindow.Left = settings.Left;
            pickerWindow.Show();
            if (settings.Width > 1d)
            {
                pickerWindow.SizeToContent = SizeToContent.Manual;
                pickerWindow.Width = settings.Width;
            }
            if (settings.Height > 1d)
                pickerWindow.Height = settings.Height;
        }

        /// <summary>
        /// The row's DataContext supplies the position. Rows that are not positions, or that have
        /// zero volume, are ignored, so nothing is sent for an already flat position.
        /// </summary>
        private void ClosePositionClick(object sender, RoutedEventArgs e)
        {
            var position = ((FrameworkElement)sender).DataContext as Position;
            if (position == null || position.Volume == 0)
                return;
            AppState.FeedRegistry.ClosePosition(position);
        }

        /// <summary>
        /// An order with nothing left to fill (QuantityToFill 0) is not sent for cancellation.
        /// </summary>
        private void CancelOrderClick(object sender, RoutedEventArgs e)
        {
            var order = ((FrameworkElement)sender).DataContext as Order;
            if (order == null || order.QuantityToFill == 0)
                return;
            AppState.FeedRegistry.CancelOrder(order);
        }

        /// <summary>
        /// Logs out of the market data service and resets the big-trade service; the resulting
        /// login-state change updates the status bar through the constructor's handler.
        /// </summary>
        private void LogoutClick(object sender, RoutedEventArgs e)
        {
            LoggerHelper.LogInfo(this, StringTable.Get(-1745253349));
            AppState.AccessState.Logout();
            AppState.BigTrades.Reset();
        }

        /// <summary>
        /// Notification that does nothing when clicked; safe to call from any thread because
        /// ShowNotification marshals.
        /// </summary>
        public void ShowStatusMessage(string title, string message)
        {
            ShowNotification(title, message, () => { });
        }

        /// <summary>
        /// The popup is built on the dispatcher and sized against the screen bounds with fixed 300
        /// and 100 arguments. Failures to show it are swallowed.
        /// </summary>
        private void ShowNotification(string title, string message, Action onClick)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var area = new NotificationArea(ScreenBounds.Width, ScreenBounds.Height, 300d, 100d);
                    area.Show(new Notification(StringTable.Get(-1745252549), title, message, onClick));
                }
                catch
                {
                }
            }));
        }

        private void OnLocalizationDataChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Worked example of the list edit: with [A, B], renaming A to C removes A and appends C,
        /// giving [B, C]. If the old name is the default table entry it is kept, so [D] renamed to
        /// C becomes [D, C]. Matching windows are collected into copies with ToList first, then
        /// each gets the new name and a visibility refresh. Charts match on caption text, and
        /// all-price windows on their LayoutName property.
        /// </summary>
        public void RenameLayout(string oldName, string newName)
        {
            LoggerHelper.LogInfo(this, StringTable.Get(-1745252906));
            layoutName = newName;
            if (!layoutNameList.Contains(oldName))
                layoutNameList.Add(oldName);
            if (oldName != StringTable.Get(-1745239451))
                layoutNameList.RemoveAll(x => x == oldName);
            if (!layoutNameList.Contains(newName))
                layoutNameList.Add(newName);

            var renamedCharts = charts.Where(x => !x.isDisposed && x.GetCaptionText() == oldName).ToList();
            var renamedTicks = tickCharts.Where(x => !x.IsDisposed && x.GetLayoutName() == oldName).ToList();
            var renamedTapes = tapes.Where(x => !x.IsDisposed && x.GetLayoutName() == oldName).ToList();
            var renamedSpreadTapes = spreadTapes.Where(x => !x.isClosed && x.GetLayoutName() == oldName).ToList();
            var renamedAllPrices = allPriceWindows.Where(x => !x.IsShutdownRequested && x.LayoutName == oldName).ToList();
            var renamedDoms = domWindows.Where(x => !x.IsDisposed && x.GetLayoutName() == oldName).ToList();
            var renamedTradingDoms = tradingDoms.Where(x => !x.IsClosing && x.GetLayoutName() == oldName).ToList();
            var renamedLimitTapes = limitTapes.Where(x => !x.IsClosing && x.GetLayoutName() == oldName).ToList();

            foreach (var window in renamedLimitTapes)
            {
                window.SetLayoutName(newName);
                window.ApplyTaskbarVisibility();
            }
            foreach (var chart in renamedCharts)
            {
                chart.SetCaptionText(newName);
                chart.Recalculate();
            }
            foreach (var window in renamedTicks)
            {
                window.SetLayoutName(newName);
                window.UpdateVisibility();
            }
            foreach (var window in renamedTapes)
            {
                window.SetLayoutName(newName);
                window.UpdateVisibility();
            }
            foreach (var window in renamedDoms)
            {
                window.SetLayoutName(newName);
                window.UpdateVisibility();
            }
            foreach (var window in renamedSpreadTapes)
            {
                window.SetLayoutName(newName);
                window.UpdateVisibility();
            }
            foreach (var window in renamedAllPrices)
            {
                window.LayoutName = newName;
                window.UpdateVisibility();
            }
            foreach (var window in renamedTradingDoms)
            {
                window.SetLayoutName(newName);
                window.ApplyVisibility();
            }
        }

        /// <summary>
        /// The name is added to layoutNameList, which otherwise only grows, so switching layouts
        /// closes only windows whose layout is no longer listed, for example after RemoveLayout.
        /// Every live window of each kind then re-evaluates its visibility against the new
        /// layoutName. The snapshots taken with ToList keep the loops stable while windows close.
        /// </summary>
        public void LoadLayout(string name)
        {
            LoggerHelper.LogInfo(this, StringTable.Get(-1745252896) + name);
            layoutName = name;
            if (!layoutNameList.Contains(name))
                layoutNameList.Add(name);

            var openCharts = charts.Where(x => !x.isDisposed).ToList();
            var openTicks = tickCharts.Where(x => !x.IsDisposed).ToList();
            var openTapes = tapes.Where(x => !x.IsDisposed).ToList();
            var openSpreadTapes = spreadTapes.Where(x => !x.isClosed).ToList();
            var openAllPrices = allPriceWindows.Where(x => !x.IsShutdownRequested).ToList();
            var openDoms = domWindows.Where(x => !x.IsDisposed).ToList();
            var openTradingDoms = tradingDoms.Where(x => !x.IsClosing).ToList();
            var openLimitTapes = limitTapes.Where(x => !x.IsClosing).ToList();

            foreach (var window in openLimitTapes)
            {
                if (!layoutNameList.Contains(window.GetLayoutName()))
                    window.Close();
                window.ApplyTaskbarVisibility();
            }
            foreach (var chart in openCharts)
            {
                if (!layoutNameList.Contains(chart.GetCaptionText()))
                    chart.Close();
                chart.Recalculate();
            }
            foreach (var window in openTicks)
            {
                if (!layoutNameList.Contains(window.GetLayoutName()))
                    window.Close();
                window.UpdateVisibility();
            }
            foreach (var window in openTapes)
            {
                if (!layoutNameList.Contains(window.GetLayoutName()))
                    window.Close();
                window.UpdateVisibility();
            }
            foreach (var window in openDoms)
            {
                if (!layoutNameList.Contains(window.GetLayoutName()))
                    window.Close();
                window.UpdateVisibility();
            }
            foreach (var window in openSpreadTapes)
            {
                if (!layoutNameList.Contains(window.GetLayoutName()))
                    window.Close();
                window.UpdateVisibility();
            }
            foreach (var window in openAllPrices)
            {
                if (!layoutNameList.Contains(window.LayoutName))
                    window.Close();
                window.UpdateVisibility();
            }
            foreach (var window in openTradingDoms)
            {
                if (!layoutNameList.Contains(window.GetLayoutName()))
                    window.Close();
                window.ApplyVisibility();
            }
        }

        /// <summary>
        /// List.Remove drops only the first occurrence. For example, with [A, B, C] and B active,
        /// removing B loads A; with A active, removing C reloads A so that C's windows are closed.
        /// If the list becomes empty, the default table name is loaded instead.
        /// </summary>
        public void RemoveLayout(string name)
        {
            LoggerHelper.LogInfo(this, StringTable.Get(-1745252980) + name);
            if (layoutNameList.Contains(name))
                layoutNameList.Remove(name);
            if (name == layoutName)
            {
                if (layoutNameList.Count != 0)
                {
                    LoadLayout(layoutNameList[0]);
                    return;
                }
                LoadLayout(StringTable.Get(-1745239451));
            }
            LoadLayout(layoutName);
        }

        private void OpenWebsiteClick(object sender, RoutedEventArgs e)
        {
            // Each of these three handlers hands a web address straight to Process.Start.
            Process.Start(AppState.AppFolders.WebsiteUrl);
        }

        private void OpenForumClick(object sender, RoutedEventArgs e)
        {
            Process.Start(AppState.AppFolders.ForumUrl);
        }

        private void SendFeedbackClick(object sender, RoutedEventArgs e)
        {
            Process.Start(StringTable.Get(-1745252969));
        }

        private void ShowAlertsClick(object sender, RoutedEventArgs e)
        {
            AppState.Alerts.Show();
        }

        private void ShowTimeZonesClick(object sender, RoutedEventArgs e)
        {
            new TimeZonesWindow(this).Show();
        }

        private void ShowAboutClick(object sender, RoutedEventArgs e)
        {
            new AboutWindow().Show();
        }

        /// <summary>
        /// Opened modally with this window as owner, so the main window is blocked until the dialog
        /// closes.
        /// </summary>
        private void ShowConnectionsClick(object sender, RoutedEventArgs e)
        {
            var window = new ConnectionsWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void ShowLayoutEditorClick(object sender, RoutedEventArgs e)
        {
            new LayoutEditorWindow(this).Show();
        }

        /// <summary>
        /// Same reuse-or-recreate logic as ShowLayoutsPanel, but without applying saved position or
        /// size.
        /// </summary>
        public void ShowLayoutsClick(object sender, RoutedEventArgs e)
        {
            if (pickerWindow.IsClosed)
                pickerWindow = new PickerWindow();
            if (!pickerWindow.IsBusy)
                pickerWindow.SetHost(this);
            pickerWindow.RebuildButtons();
            pickerWindow.Show();
        }

        private void ShowSoundSettingsClick(object sender, RoutedEventArgs e)
        {
            var window = new SoundSettingsWindow();
            window.Owner = this;
            window.Show();
        }

        private void ShowSettingsClick(object sender, RoutedEventArgs e)
        {
            var window = new SettingsWindow();
            window.Owner = this;
            window.Show();
        }

        private void ShowWorkspacesClick(object sender, RoutedEventArgs e)
        {
            new WorkspacesWindow(this).Show();
        }

        private void ShowScreenerClick(object sender, RoutedEventArgs e)
        {
            new ScreenerWindow().Show();
        }

        private void ShowLicenseInfoClick(object sender, RoutedEventArgs e)
        {
            new LicenseInfoWindow().Show();
        }

        private void CreateSpreadClick(object sender, RoutedEventArgs e)
        {
            new SpreadCreateWindow().Show();
        }

        private void OpenChartClick(object sender, RoutedEventArgs e)
        {
            // Each Open handler shows the same modal instrument picker and differs only in the
            // WindowKind it passes.
            var window = new InstrumentWindow(WindowKind.Chart);
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// DragMove throws when the left button is not actually pressed, so that exception is
        /// swallowed to keep stray clicks harmless.
        /// </summary>
        private void OnWindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch
            {
            }
        }

        private void OpenAllPriceClick(object sender, RoutedEventArgs e)
        {
            var window = new InstrumentWindow(WindowKind.AllPrice);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenTapeClick(object sender, RoutedEventArgs e)
        {
            var window = new InstrumentWindow(WindowKind.Tape);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenSpreadTapeClick(object sender, RoutedEventArgs e)
        {
            var window = new InstrumentWindow(WindowKind.SpreadTape);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenTickChartClick(object sender, RoutedEventArgs e)
        {
            var window = new InstrumentWindow(WindowKind.TickChart);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenDomClick(object sender, RoutedEventArgs e)
        {
            var window = new InstrumentWindow(WindowKind.Dom);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenTradingDomClick(object sender, RoutedEventArgs e)
        {
            var window = new InstrumentWindow(WindowKind.TradingDom);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenBigTradeTapeClick(object sender, RoutedEventArgs e)
        {
            var window = new InstrumentWindow(WindowKind.BigTradeTape);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenStatisticsClick(object sender, RoutedEventArgs e)
        {
            var window = new InstrumentWindow(WindowKind.Statistics);
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// The layout list is copied with GetRange so later edits do not reach the saved object.
        /// Picker settings are stored only when its window is loaded, and alert settings only when
        /// the alert window is visible. Each window kind contributes its settings through its own
        /// method. The JSON goes either to settings storage (path plus extension) or straight to
        /// the file at path.
        /// </summary>
        public void SaveWorkspace(string path, string extension, bool useStorage)
        {
            try
            {
                LoggerHelper.LogInfo(this, StringTable.Get(-1745253042) + path);
                var workspace = new WorkSpace();
                workspace.Layouts = layoutNameList.GetRange(0, layoutNameList.Count);
                workspace.LayoutName = layoutName;
                if (pickerWindow.IsLoaded)
                    workspace.LayoutsSettings = pickerWindow.GetPanelSettings();

                var openCharts = charts.Where(x => !x.isDisposed).ToList();
                var openTicks = tickCharts.Where(x => !x.IsDisposed).ToList();
                var openTapes = tapes.Where(x => !x.IsDisposed).ToList();
                var openSpreadTapes = spreadTapes.Where(x => !x.isClosed).ToList();
                var openAllPrices = allPriceWindows.Where(x => !x.IsShutdownRequested).ToList();
                var openLimitTapes = limitTapes.Where(x => !x.IsClosing).ToList();
                var openTradingDoms = tradingDoms.Where(x => !x.IsClosing).ToList();

                foreach (var chart in openCharts)
                    workspace.charts.Add(chart.GetSettings());
                foreach (var window in openTicks)
                    workspace.tickCharts.Add(window.GetSettings());
                foreach (var window in openTapes)
                    workspace.tapes.Add(window.GetSettings());
                foreach (var window in openSpreadTapes)
                    workspace.sTapes.Add(window.GetWindowSettings());
                foreach (var window in openAllPrices)
                    workspace.aPrices.Add(window.SaveSettings());
                foreach (var window in domWindows.Where(x => !x.IsDisposed))
                    workspace.doms.Add(window.GetSettings());
                foreach (var window in openTradingDoms.Where(x => !x.IsClosing))
                    workspace.TradingDOMs.Add(window.CreateSettings());
                foreach (var window in openLimitTapes.Where(x => !x.IsClosing))
                    workspace.ltapes.Add(window.CaptureWindowSettings());

                if (AppState.Alerts.IsVisible)
                {
                    workspace.ShowAlert = true;
                    workspace.AlertWindow = AppState.Alerts.GetSettings();
                }

                var json = JSONHelper.Serialize(workspace);
                if (useStorage)
                    SettingsStorage.Save(path, extension, json);
                else
                    File.WriteAllText(path, json);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// When started from LoadStartupWorkspace this runs on a thread-pool thread, so the polling
        /// sleep below blocks only that thread. Window creation is handed to the dispatcher at the
        /// end. Empty storage content ends the load after a log line.
        /// </summary>
        public void LoadWorkspace(string path, string extension)
        {
            try
            {
                LoggerHelper.LogInfo(this, StringTable.Get(-1745253034) + path);
                var instrumentNames = new List<string>();
                var content = SettingsStorage.Load(path, extension);
                if (content == string.Empty)
                {
                    LoggerHelper.LogInfo(this, StringTable.Get(-1745252995));
                    return;
                }

                // Six fixed text substitutions are applied to the raw JSON in this order before
                // deserializing. If one replacement's output contains a later one's input, the
                // order changes the result.
                content = content.Replace(StringTable.Get(-1745238387), StringTable.Get(-1745238356));
                content = content.Replace(StringTable.Get(-1745238456), StringTable.Get(-1745238438));
                content = content.Replace(StringTable.Get(-1745238419), StringTable.Get(-1745238401));
                content = content.Replace(StringTable.Get(-1745238513), StringTable.Get(-1745238527));
                content = content.Replace(StringTable.Get(-1745238482), StringTable.Get(-1745238496));
                content = content.Replace(StringTable.Get(-1745238076), StringTable.Get(-1745238058));

                var workspace = JSONHelper.Deserialize<WorkSpace>(content);
                layoutName = workspace.LayoutName;
                // The saved layout list is copied. Each window's layout name is then merged in
                // below, so no restored window belongs to a layout missing from the list.
                layoutNameList = workspace.Layouts.GetRange(0, workspace.Layouts.Count);

                // Distinct instrument names are gathered from every window kind. For a continuous
                // chart, the current continuous contract of the same Class is also added, because
                // RestoreChart switches to that contract.
                foreach (var settings in workspace.charts)
                {
                    if (!instrumentNames.Contains(settings.instrument))
                        instrumentNames.Add(settings.instrument);
                    if (!layoutNameList.Contains(settings.LayoutName))
                        layoutNameList.Add(settings.LayoutName);
                    if (settings.IsContinious)
                    {
                        var saved = AppState.Instruments.FirstOrDefault(x => x.Name == settings.instrument);
                        var current = saved == null ? null : AppState.Instruments.FirstOrDefault(x => x.Class == saved.Class && x.IsCurrentCont);
                        if (current != null && !instrumentNames.Contains(current.Name))
                            instrumentNames.Add(current.Name);
                    }
                }
                foreach (var settings in workspace.tickCharts)
                {
                    if (!instrumentNames.Contains(settings.instrument))
                        instrumentNames.Add(settings.instrument);
                    if (!layoutNameList.Contains(settings.LayoutName))
                        layoutNameList.Add(settings.LayoutName);
                }
                foreach (var settings in workspace.tapes)
                {
                    if (!layoutNameList.Contains(settings.LayoutName))
                        layoutNameList.Add(settings.LayoutName);
                    if (!instrumentNames.Contains(settings.instrument))
                        instrumentNames.Add(settings.instrument);
                }
                foreach (var settings in workspace.sTapes)
                {
                    if (!layoutNameList.Contains(settings.LayoutName))
                        layoutNameList.Add(settings.LayoutName);
                    if (!instrumentNames.Contains(settings.instrument))
                        instrumentNames.Add(settings.instrument);
                }
                foreach (var settings in workspace.aPrices)
                {
                    if (!layoutNameList.Contains(settings.LayoutName))
                        layoutNameList.Add(settings.LayoutName);
                    if (!instrumentNames.Contains(settings.instrument))
                        instrumentNames.Add(settings.instrument);
                }
                foreach (var settings in workspace.doms)
                {
                    if (!layoutNameList.Contains(settings.LayoutName))
                        layoutNameList.Add(settings.LayoutName);
                    if (!instrumentNames.Contains(settings.instrument))
                        instrumentNames.Add(settings.instrument);
                }
                foreach (var settings in workspace.ltapes)
                {
                    if (!layoutNameList.Contains(settings.LayoutName))
                        layoutNameList.Add(settings.LayoutName);
                    if (!instrumentNames.Contains(settings.instrument))
                        instrumentNames.Add(settings.instrument);
                }
                foreach (var settings in workspace.TradingDOMs)
                {
                    if (!layoutNameList.Contains(settings.LayoutName))
                        layoutNameList.Add(settings.LayoutName);
                    if (!instrumentNames.Contains(settings.instrument))
                        instrumentNames.Add(settings.instrument);
                }

                // Names that no instrument has are skipped here, and RestoreX later skips the
                // matching window too. Instruments already subscribed are not subscribed again.
                var toSubscribe = new List<Instrument>();
                foreach (var name in instrumentNames)
                {
                    var instrument = AppState.Instruments.FirstOrDefault(x => x.Name == name);
                    if (instrument != null && !instrument.Subscribed)
                        toSubscribe.Add(instrument);
                }
                foreach (var instrument in toSubscribe)
                    AppState.AccessState.Subscribe(instrument.Id);

                // Polls every 100 ms and ends only once every requested instrument reports
                // Subscribed, so the Restore methods on the UI thread normally find them ready and
                // do not wait.
                bool waiting;
                do
                {
                    Thread.Sleep(100);
                    waiting = false;
                    foreach (var instrument in toSubscribe)
                    {
                        if (!instrument.Subscribed)
                        {
                            waiting = true;
                            break;
                        }
                    }
                } while (waiting);

                Dispatcher.BeginInvoke(new Action(() => RestoreWindows(workspace)));
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, ex.Message);
            }
        }

        /// <summary>
        /// The picker is shown first, then every current window is closed. After that each kind is
        /// restored in a fixed order, with all non-spread charts before spread charts. An exception
        /// logs an error and skips whatever remains.
        /// </summary>
        private void RestoreWindows(WorkSpace workspace)
        {
            try
            {
                if (workspace.LayoutsSettings != null && workspace.LayoutsSettings.Visible)
                    ShowLayoutsPanel(workspace.LayoutsSettings);

                CloseAllWindows();

                foreach (var settings in workspace.tickCharts)
                    RestoreTickChart(settings);
                foreach (var settings in workspace.tapes)
                    RestoreTape(settings);
                foreach (var settings in workspace.sTapes)
                    RestoreSpreadTape(settings);
                foreach (var settings in workspace.ltapes)
                    RestoreLimitTape(settings);
                foreach (var settings in workspace.aPrices)
                    RestoreAllPrice(settings);
                foreach (var settings in workspace.doms)
                    RestoreDom(settings);
                foreach (var settings in workspace.TradingDOMs)
                    RestoreTradingDom(settings);
                if (workspace.ShowAlert)
                    RestoreAlertWindow(workspace.AlertWindow);
                foreach (var settings in workspace.charts)
                {
                    if (settings.SpreadSettings == null)
                        RestoreChart(settings);
                }
                foreach (var settings in workspace.charts)
                {
                    if (settings.SpreadSettings != null)
                        RestoreChart(settings);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, ex.Message);
            }
        }

        /// <summary>
        /// With a named workspace and no skip flag, Yes/No/Cancel decides: Cancel aborts closing,
        /// No turns saving off, Yes turns it on. Otherwise a plain Yes/No is asked, and No aborts
        /// closing. The registry is shut down on every path that lets the window close.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (!skipSavePrompt && workspaceName != string.Empty)
            {
                var result = Dialogs.Show(string.Format(AppResources.SaveWorkspaceQuestion(), workspaceName), AppResources.ExitQuestion(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (result == MessageBoxResult.No)
                    saveOnExit = false;
                if (result == MessageBoxResult.Yes)
                    saveOnExit = true;
            }
            else
            {
                var result = Dialogs.Show(AppResources.ExitQuestion(), AppResources.ExitQuestion(), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            if (saveOnExit)
            {
                var rememberWorkspace = true;
                // With no workspace name, a fallback table name is used for the save, and that
                // name is not recorded as the workspace to reopen.
                if (workspaceName == string.Empty)
                {
                    workspaceName = StringTable.Get(-1745253108);
                    rememberWorkspace = false;
                }
                SaveWorkspace(workspaceName + StringTable.Get(-1745252480), StringTable.Get(-1745252458), true);
                // The formatted string combines company, product, version and workspace name, and
                // is written as the content of a fixed storage entry.
                var workspaceKey = string.Format(StringTable.Get(-1745253099), AppState.CompanyName, AppState.ProductName, AppState.ProductVersion, workspaceName);
                if (rememberWorkspace)
                    SettingsStorage.Save(StringTable.Get(-1745253057), workspaceKey);
            }
            AppState.FeedRegistry.Shutdown();
        }

        /// <summary>
        /// Windows are closed kind by kind and most lists are cleared afterwards. The alert window
        /// is only hidden, because it is a shared instance that RestoreAlertWindow shows again. Any
        /// exception silently ends the remaining closes.
        /// </summary>
        private void CloseAllWindows()
        {
            try
            {
                foreach (var window in tradingDoms)
                    window.Close();

                foreach (var chart in charts)
                    chart.Close();
                charts.Clear();

                foreach (var window in tickCharts)
                    window.Close();
                tickCharts.Clear();

                foreach (var window in tapes)
                    window.Close();
                tapes.Clear();

                foreach (var window in spreadTapes)
                    window.Close();
                spreadTapes.Clear();

                foreach (var window in allPriceWindows)
                    window.Close();
                allPriceWindows.Clear();

                foreach (var window in domWindows)
                    window.Close();

                foreach (var window in limitTapes)
                    window.Close();
                limitTapes.Clear();

                AppState.Alerts.Hide();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Empty storage content keeps the current list, and a null result from deserializing
        /// becomes an empty list. Each override then applies to every instrument whose Class equals
        /// its Target: the time zone is set, today's big trades are cleared, and subscribed
        /// instruments re-fetch the current day. If two overrides share a Target, the later one
        /// wins.
        /// </summary>
        public void LoadTimeZones()
        {
            try
            {
                var content = SettingsStorage.Load(StringTable.Get(-1745253068), string.Empty);
                if (content != string.Empty)
                    timeZones = JSONHelper.Deserialize<List<TimeZoneItem>>(content);

                content = SettingsStorage.Load(StringTable.Get(-1745255722), string.Empty);
                if (content != string.Empty)
                    timeZoneOverrides = JSONHelper.Deserialize<List<TimeZoneItem>>(content);

                if (timeZones == null)
                    timeZones = new List<TimeZoneItem>();
                if (timeZoneOverrides == null)
                    timeZoneOverrides = new List<TimeZoneItem>();

                foreach (var zone in timeZoneOverrides)
                {
                    var matching = AppState.Instruments.Where(x => x.Class == zone.Target);
                    foreach (var instrument in matching)
                    {
                        instrument.TimeZone = zone.TimeZone;
                        instrument.ClearTodayBigTrades();
                        if (instrument.Subscribed)
                            instrument.ReGetCurrDay();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// One server menu entry per ServerList item, except items whose value equals a table
        /// entry. The item's Tag holds the server key. The startup workspace is queued on the
        /// thread pool, so loading it does not block the window.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            Icon = LoadIconFrame();
            foreach (var server in ServerList.Servers)
            {
                if (server.Value == StringTable.Get(-1745255686))
                    continue;

                var item = new MenuItem();
                item.Header = server.Value;
                item.Tag = server.Key;
                item.Click += OnServerMenuItemClick;
                layoutsMenuItem.Items.Add(item);
            }

            ThreadPool.QueueUserWorkItem(LoadStartupWorkspace);
            Title = AppState.AppFolders.AppFolderName + StringTable.Get(-1745255798) + AppState.Version.ToString(StringTable.Get(-1745238083), CultureInfo.InvariantCulture);
            if (!AppState.IsLimitedMode)
                spreadTapeButton.Visibility = Visibility.Visible;
            LoadTimeZones();
        }

        /// <summary>
        /// Clicks are ignored while a connection attempt is in progress. Otherwise both the market
        /// data and big-trade services switch to the selected key, and the menu header becomes the
        /// displayed server name.
        /// </summary>
        private void OnServerMenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (MenuItem)sender;
                var serverKey = (string)item.Tag;
                if (AppState.AccessState.IsConnecting)
                    return;

                LoggerHelper.LogInfo(this, StringTable.Get(-1745253320), item.Header);
                AppState.AccessState.SelectServer(serverKey);
                AppState.BigTrades.SelectServer(serverKey);
                AppState.ServerName = (string)item.Header;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The shared alert window is positioned, sized and given its topmost state before it is
        /// shown.
        /// </summary>
        private void RestoreAlertWindow(AlertWindowSettings settings)
        {
            AppState.Alerts.Top = settings.Top;
            AppState.Alerts.Width = settings.Width;
            AppState.Alerts.Left = settings.Left;
            AppState.Alerts.Height = settings.Height;
            AppState.Alerts.Topmost = settings.TopMost;
            AppState.Alerts.Show();
        }

        /// <summary>
        /// Saved windows whose instrument name no longer exists are skipped. The 200 ms wait loop
        /// runs on the calling thread, which is the UI thread when called from RestoreWindows. The
        /// window is registered in tickCharts only after it is shown and started.
        /// </summary>
        private void RestoreTickChart(TickWindowSetting settings)
        {
            var instrument = AppState.Instruments.FirstOrDefault(x => x.Name == settings.instrument);
            if (instrument == null)
                return;

            if (!instrument.Subscribed)
                AppState.AccessState.Subscribe(instrument.Id);
            while (!instrument.Subscribed)
                Thread.Sleep(200);

            var window = new TickWindow(instrument, settings);
            window.Show();
            window.Start();
            window.UpdateVisibility();
            tickCharts.Add(window);
        }

        /// <summary>
        /// Spread settings are routed to RestoreSpreadChart. A continuous chart is rebound to the
        /// current continuous contract of the saved instrument's Class, and it is skipped if no
        /// such contract exists.
        /// </summary>
        private void RestoreChart(ChartWindowSetting settings)
        {
            if (settings.SpreadSettings != null)
            {
                RestoreSpreadChart(settings);
                return;
            }

            var instrument = AppState.Instruments.FirstOrDefault(x => x.Name == settings.instrument);
            if (instrument == null)
                return;

            if (settings.IsContinious)
                instrument = AppState.Instruments.FirstOrDefault(x => x.Class == instrument.Class && x.IsCurrentCont);
            if (instrument == null)
                return;

            if (!instrument.Subscribed)
                AppState.AccessState.Subscribe(instrument.Id);
            while (!instrument.Subscribed)
                Thread.Sleep(200);

            var window = new ChartWindow(instrument, null, settings, false);
            window.Init();
            window.Show();
            window.Recalculate();
            charts.Add(window);
        }

        /// <summary>
        /// The InitResult handler is attached only while Init runs, so only a result raised during
        /// that call creates the window. The tick-size check rejects spreads whose 1 / TickSize
        /// does not fit an Int32: 0.25 gives 4 and passes, while 0 gives infinity and throws
        /// OverflowException, so no window is created. The window itself is built on the
        /// dispatcher.
        /// </summary>
        private void RestoreSpreadChart(ChartWindowSetting settings)
        {
            if (!SpreadInstrument.CheckFormula(settings.SpreadSettings.Formula))
                return;

            var spread = new SpreadInstrument(settings.SpreadSettings);
            Action<bool> onSpreadInitResult = success =>
            {
                if (!success)
                    return;

                try
                {
                    Convert.ToInt32(1d / spread.TickSize);
                }
                catch (Exception)
                {
                    return;
                }

                Extensions.GuiAsync(Dispatcher, () =>
                {
                    var window = new ChartWindow(null, spread, settings, false);
                    window.Init();
                    window.Show();
                    window.Recalculate();
                    charts.Add(window);
                });
            };
            spread.InitResult += onSpreadInitResult;
            spread.Init();
            spread.InitResult -= onSpreadInitResult;
        }

        /// <summary>
        /// Same lookup, subscribe and wait pattern as RestoreTickChart, registering the window in
        /// tapes.
        /// </summary>
        private void RestoreTape(TapeWindowSetting settings)
        {
            var instrument = AppState.Instruments.FirstOrDefault(x => x.Name == settings.instrument);
            if (instrument == null)
                return;

            if (!instrument.Subscribed)
                AppState.AccessState.Subscribe(instrument.Id);
            while (!instrument.Subscribed)
                Thread.Sleep(200);

            var window = new TapeWindow(instrument, settings);
            window.Show();
            window.UpdateVisibility();
            tapes.Add(window);
        }

        /// <summary>
        /// Same pattern, registering in spreadTapes.
        /// </summary>
        private void RestoreSpreadTape(SpreadTapeWindowSettings settings)
        {
            var instrument = AppState.Instruments.FirstOrDefault(x => x.Name == settings.instrument);
            if (instrument == null)
                return;

            if (!instrument.Subscribed)
                AppState.AccessState.Subscribe(instrument.Id);
            while (!instrument.Subscribed)
                Thread.Sleep(200);

            var window = new SpreadTapeWindow(instrument, settings);
            window.Show();
            window.UpdateVisibility();
            spreadTapes.Add(window);
        }

        /// <summary>
        /// Same pattern, registering in allPriceWindows.
        /// </summary>
        private void RestoreAllPrice(AllPriceWindowSettings settings)
        {
            var instrument = AppState.Instruments.FirstOrDefault(x => x.Name == settings.instrument);
            if (instrument == null)
                return;

            if (!instrument.Subscribed)
                AppState.AccessState.Subscribe(instrument.Id);
            while (!instrument.Subscribed)
                Thread.Sleep(200);

            var window = new AllPriceWindow(instrument, settings);
            window.Show();
            window.UpdateVisibility();
            allPriceWindows.Add(window);
        }

        /// <summary>
        /// Same pattern, registering in tradingDoms after applying its visibility.
        /// </summary>
        private void RestoreTradingDom(TradingDOMSettings settings)
        {
            var instrument = AppState.Instruments.FirstOrDefault(x => x.Name == settings.instrument);
            if (instrument == null)
                return;

            if (!instrument.Subscribed)
                AppState.AccessState.Subscribe(instrument.Id);
            while (!instrument.Subscribed)
                Thread.Sleep(200);

            var window = new TradingDomWindow(instrument, settings);
            window.Show();
            window.ApplyVisibility();
            tradingDoms.Add(window);
        }

        /// <summary>
        /// Same pattern; the DOM window reads from a new PriceSource wrapping the instrument, using
        /// that instrument's price format and name.
        /// </summary>
        private void RestoreDom(DOMWindowSettings settings)
        {
            var instrument = AppState.Instruments.FirstOrDefault(x => x.Name == settings.instrument);
            if (instrument == null)
                return;

            if (!instrument.Subscribed)
                AppState.AccessState.Subscribe(instrument.Id);
            while (!instrument.Subscribed)
                Thread.Sleep(200);

            var source = new PriceSource(instrument);
            var window = new PriceWindow(source, instrument.PriceFormat, instrument.Name, settings);
            window.Show();
            window.UpdateVisibility();
            domWindows.Add(window);
        }

        /// <summary>
        /// Same pattern, registering in limitTapes after applying taskbar visibility.
        /// </summary>
        private void RestoreLimitTape(LimitTapeWindowSettings settings)
        {
            var instrument = AppState.Instruments.FirstOrDefault(x => x.Name == settings.instrument);
            if (instrument == null)
                return;

            if (!instrument.Subscribed)
                AppState.AccessState.Subscribe(instrument.Id);
            while (!instrument.Subscribed)
                Thread.Sleep(200);

            var window = new BigTradeTapeWindow(instrument, settings);
            window.Show();
            window.ApplyTaskbarVisibility();
            limitTapes.Add(window);
        }

        public List<string> GetLayoutNames()
        {
            return layoutNames;
        }

        public void SetLayoutNames(List<string> names)
        {
            layoutNames = names;
        }

        /// <summary>
        /// Both commands are created on first access and then reused, so bindings always get the
        /// same instance.
        /// </summary>
        public ICommand ChangeLanguageCommand
        {
            get
            {
                if (changeLanguageCommand == null)
                    changeLanguageCommand = new DelegateCommand<CultureInfo>(ChangeLanguage);
                return changeLanguageCommand;
            }
        }

        public ICommand ChangeStyleCommand
        {
            get
            {
                if (changeStyleCommand == null)
                    changeStyleCommand = new DelegateCommand<string>(ChangeStyle);
                return changeStyleCommand;
            }
        }

        /// <summary>
        /// The culture changes only when the current resource culture is known and differs from the
        /// request; a null current culture leaves everything as it is.
        /// </summary>
        private void ChangeLanguage(CultureInfo culture)
        {
            if (AppResources.GetCulture() != null && !AppResources.GetCulture().Equals(culture))
                CultureManager.SetCulture(culture);
        }

        /// <summary>
        /// The style is saved in user settings before the theme dictionary is swapped, so the
        /// choice persists even if applying it fails.
        /// </summary>
        private void ChangeStyle(string style)
        {
            AppSettings.Default.UserStyle = style;
            ThemeSelector.SetCurrentThemeDictionary(this, new Uri(style, UriKind.Relative));
        }

        private void OnConnectionStatusMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click opens the modal connections dialog, which has no owner set.
            if (e.ClickCount == 2)
                new ConnectionsWindow().ShowDialog();
        }

        /// <summary>
        /// Lines are written in collection order, newest first, using a table format of time,
        /// source and message. The exported file is then opened with Process.Start.
        /// </summary>
        private void ExportLogClick(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog();
            dialog.FileName = StringTable.Get(-1745255807);
            dialog.DefaultExt = StringTable.Get(-1745255785);
            dialog.Filter = StringTable.Get(-1745255765);
            if (dialog.ShowDialog() == true)
            {
                var fileName = dialog.FileName;
                var lines = logs.Select(x => string.Format(StringTable.Get(-1745255906), x.StrTime, x.Source, x.Message)).ToList();
                File.WriteAllLines(fileName, lines);
                Process.Start(fileName);
            }
        }

        /// <summary>
        /// Used as this window's source name in log entries.
        /// </summary>
        public override string ToString()
        {
            return StringTable.Get(-1745255863);
        }

        /// <summary>
        /// The newest entry goes to index 0, and the oldest is dropped once the count passes 500.
        /// The 501st insert therefore removes one entry and leaves exactly 500. Errors are ignored.
        /// </summary>
        private void OnLogItem(LogItem item)
        {
            try
            {
                logs.Insert(0, item);
                if (logs.Count > 500)
                    logs.RemoveAt(logs.Count - 1);
            }
            catch
            {
            }
        }

        private static void OpenPurchasePage()
        {
            Process.Start(AppState.AppFolders.PurchaseUrl);
        }

        /// <summary>
        /// Loads from the same storage name and extension that OnWindowClosing saves to, so a named
        /// workspace reopens with its last saved state.
        /// </summary>
        private void LoadStartupWorkspace(object state)
        {
            if (workspaceName != string.Empty)
                LoadWorkspace(workspaceName + StringTable.Get(-1745252480), StringTable.Get(-1745252458));
        }

        /// <summary>
        /// Only Disconnected (red) and Connected (lime) append a state word and change the color.
        /// Other states leave the caption alone with its previous color. In Offline data mode a
        /// Disconnected state clears the text entirely. The message always becomes the tooltip.
        /// </summary>
        private void UpdateConnectionStatus(DataFeedHub.FeedState state, string message)
        {
            connectionStatusText.Text = AppResources.ConnectionCaption() + StringTable.Get(-1745253182);
            if (state == DataFeedHub.FeedState.Disconnected)
            {
                connectionStatusText.Foreground = Brushes.Red;
                connectionStatusText.Text += AppResources.DisconnectedText();
            }
            if (state == DataFeedHub.FeedState.Connected)
            {
                connectionStatusText.Foreground = Brushes.Lime;
                connectionStatusText.Text += AppResources.ConnectedText();
            }
            if (state == DataFeedHub.FeedState.Disconnected && AppState.GetDataMode() == DataMode.Offline)
                connectionStatusText.Text = string.Empty;
            connectionStatusText.ToolTip = message;
        }

        /// <summary>
        /// Connected plays the connect sound, shows the online status in green and notifies, then
        /// returns. Any other state shows a modal error for AuthorizationFailed or a
        /// connection-lost notification, then plays the disconnect sound and shows the offline
        /// status in red.
        /// </summary>
        private void OnConnectionStateChanged(LoginState state)
        {
            if (state == LoginState.Connected)
            {
                SoundsSettings.Connect();
                statusText.Text = string.Concat(AppState.ServerName, StringTable.Get(-1745239876), AppResources.StatusOnline());
                var onlineBrush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
                connectionStatusText.Foreground = onlineBrush;
                statusText.Foreground = onlineBrush;
                ShowNotification(string.Concat(AppState.AppFolders.DisplayName, StringTable.Get(-1745239876), AppResources.ServerCaption()), AppResources.ConnectionEstablished(), () => { });
                return;
            }

            if (state == LoginState.AuthorizationFailed)
                Dialogs.Show(AppResources.LoginRejected(), AppResources.ErrorCaption(), MessageBoxButton.OK, MessageBoxImage.Hand);
            else
                ShowNotification(string.Concat(AppState.AppFolders.DisplayName, StringTable.Get(-1745239876), AppResources.ServerCaption()), AppResources.ConnectionLost(), () => { });

            SoundsSettings.Disconnect();
            statusText.Text = string.Concat(AppState.ServerName, StringTable.Get(-1745239876), AppResources.StatusOffline());
            statusText.Foreground = new SolidColorBrush(Colors.Red);
        }
    }
}
