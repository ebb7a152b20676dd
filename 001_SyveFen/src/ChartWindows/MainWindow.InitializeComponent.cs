// No XAML exists for the main window: this creates the elements its fields name and hooks its handlers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Hardcodet.Wpf.TaskbarNotification;

namespace ChartWindows
{
	public sealed partial class MainWindow
	{
		private bool componentLoaded;

		public void InitializeComponent()
		{
			if (componentLoaded) return;
			componentLoaded = true;
			mainMenu = new Menu();
			MenuItem windows = Item("Windows", null), tools = Item("Tools", null), help = Item("Help", null);
			mainMenu.Items.Add(windows); mainMenu.Items.Add(tools); mainMenu.Items.Add(help);
			foreach (MenuItem m in new[] { Item("Chart", OnChartClick), Item("All price", OnAllPriceClick), Item("Tape", OnTapeClick),
				Item("Spread tape", OnSpreadTapeClick), Item("Tick cluster", OnTickClusterClick), Item("Smart DOM", OnSmartDomClick),
				Item("Trading DOM", OpenTradingDom), Item("Tape visualizer", OpenTapeVisualizer), Item("Alerts", ShowAlerts),
				Item("Tape limit", Mi_SetTapeLimit_Click), Item("Level 2", mi_OpenLevel2_Click), Item("Autofollow", mi_OpenAutofollow_Click),
				Item("Trades", mi_OpenTradeList_Click), Item("Layouts", ShowLayoutMonitor), Item("Info", OpenModelessInfoWindow) }) windows.Items.Add(m);
			foreach (MenuItem m in new[] { Item("Settings", OpenSettingsWindow), Item("Main settings", mi_OpenMainSettings_Click), Item("Sounds", mi_AudioConfig_Click),
				Item("Tick sizes", mi_OpenDialogTwo_Click), Item("Spread", OpenAccountDialog), Item("Pages", OpenOwnedOptionsDialog),
				Item("Time zones", OpenOwnedToolDialog), Item("Panels", OpenPanelSetupDialog), Item("About", OpenGridSetupDialog), Item("Report", OpenOwnedReportDialog),
				Item("Close position", ClosePosition), Item("Clear caches", ClearCaches), Item("Export log", ExportLog) }) tools.Items.Add(m);
			foreach (MenuItem m in new[] { Item("Help", OpenHelpWindow), Item("Connections", OpenLicenseInfoDialog), Item("Link 1", OpenLinkOne),
				Item("Link 2", OpenLinkTwo), Item("Link 3", OpenLinkThree) }) help.Items.Add(m);
			trayImage = new Image();
			trayImage.MouseDown += OpenAboutDialog;
			connectMenuItem = new MenuItem();
			disconnectMenuItem = new MenuItem();
			trayContextMenu = new ContextMenu();
			trayContextMenu.Items.Add(connectMenuItem); trayContextMenu.Items.Add(disconnectMenuItem);
			trayIcon = new TaskbarIcon { ContextMenu = trayContextMenu };
			notificationList = new ListBox();
			notificationList.SelectionChanged += OnListSelectionChanged;
			toolbarPanel = new WrapPanel();
			toolbarPanel.MouseDown += OnHeaderMouseDown;
			toolbarPanel.Children.Add(trayImage);
			foreach (Button b in new[] { connectButton = new Button(), disconnectButton = new Button(), settingsButton = new Button(), statisticsButton = new Button(),
				soundsButton = new Button(), tradingStatusButton = new Button(), newsButton = new Button(), clearLogButton = new Button(), exitButton = new Button() })
				toolbarPanel.Children.Add(b);
			settingsButton.Click += OpenSettingsWindow;
			serverStatusText = new TextBlock();
			serverStatusText.MouseDown += ServerStatus_MouseDown; dataFeedStatusText = new TextBlock(); balanceStatusText = new TextBlock();
			mainTabs = new TabControl();
			mainTabs.Items.Add(ordersTab = new TabItem { Content = ordersList = new ListView() });
			mainTabs.Items.Add(tradesTab = new TabItem { Content = tradesList = new ListView() });
			mainTabs.Items.Add(positionsTab = new TabItem { Content = positionsList = new OBVENO.Common.Xaml.ExtendedListView() });
			mainTabs.Items.Add(portfoliosTab = new TabItem { Content = portfoliosList = new OBVENO.Common.Xaml.ExtendedListView() });
			mainTabs.Items.Add(logTab = new TabItem { Content = logView = new StatisticsPanel() });
			mainTabs.Items.Add(notificationsTab = new TabItem { Content = notificationsListView = new ListView() });
			CommandBindings.Add(new CommandBinding(PrimaryRoutedCommand, EditPortfolio, CanEditPortfolio));
			CommandBindings.Add(new CommandBinding(SecondaryRoutedCommand, RemovePortfolio, CanRemovePortfolio));
			CommandBindings.Add(new CommandBinding(TertiaryRoutedCommand, mi_AddPortfolio_Click, CanExecuteCommand));
			CommandBindings.Add(new CommandBinding(QuaternaryRoutedCommand, ClosePositionCommand, CanClosePosition));
			Loaded += OnWindowLoaded;
			Closing += Window_Closing;
			DockPanel root = new DockPanel();
			foreach (UIElement e in new UIElement[] { mainMenu, toolbarPanel, serverStatusText, dataFeedStatusText, balanceStatusText, notificationList })
			{
				DockPanel.SetDock(e, Dock.Top);
				root.Children.Add(e);
			}
			root.Children.Add(mainTabs);
			Content = root;
		}

		private static MenuItem Item(string header, RoutedEventHandler click)
		{
			MenuItem item = new MenuItem { Header = header };
			if (click != null) item.Click += click;
			return item;
		}

		void IComponentConnector.Connect(int connectionId, object target) { }

		void IStyleConnector.Connect(int connectionId, object target) { }
	}
}
