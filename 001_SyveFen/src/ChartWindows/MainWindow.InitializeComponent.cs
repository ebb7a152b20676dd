// No XAML exists for the main window: this creates the elements its fields name and hooks its handlers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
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
			// The menu of the older main window (TimeAndSales/Windows/MainWindow.xaml), each entry on the live handler that
			// opens its window; the live menu-item handlers (mi_...) it lacks join the menu of their kind.
			mainMenu = new Menu();
			MenuItem windows = Item("Windows", null), settings = Item("Settings", null), help = Item("Help", null), spreadTape, helpItem;
			mainMenu.Items.Add(windows); mainMenu.Items.Add(settings); mainMenu.Items.Add(help);
			foreach (MenuItem m in new[] { Item("Chart", OnChartClick), Item("Tick chart", OnTickClusterClick), Item("Tape", OnTapeClick),
				spreadTape = Item("Spread tape", OnSpreadTapeClick), Item("All prices", OnAllPriceClick), Item("DOM", OnSmartDomClick), Item("Alerts", ShowAlerts),
				Item("Tape limit", Mi_SetTapeLimit_Click), Item("Level 2", mi_OpenLevel2_Click), Item("Autofollow", mi_OpenAutofollow_Click),
				Item("Trades", mi_OpenTradeList_Click) }) windows.Items.Add(m);
			foreach (MenuItem m in new[] { Item("Connections", OpenLicenseInfoDialog), Item("Sounds", mi_AudioConfig_Click), Item("Settings", mi_OpenMainSettings_Click),
				Item("Time zones", OpenOwnedToolDialog), Item("Workspaces", OpenOwnedOptionsDialog), Item("Layout editor", OpenOwnedReportDialog),
				Item("Layouts", ShowLayoutMonitor), Item("Screener", OpenPanelSetupDialog), Item("Commissions", mi_OpenDialogTwo_Click) }) settings.Items.Add(m);
			foreach (MenuItem m in new[] { helpItem = Item("Help", OpenHelpWindow), Item("Website", OpenLinkOne), Item("Forum", OpenLinkTwo),
				Item("Feedback", OpenLinkThree), Item("License", OpenModelessInfoWindow), Item("About", OpenGridSetupDialog) }) help.Items.Add(m);
			// Help opens the source list the connections window's Add button opens, hidden when that button is.
			if (AppSession.GetAccountPermission() == OBVENO.Types.AccountPermission.ViewOnly || AppSession.IsActivated())
				helpItem.Visibility = Visibility.Collapsed;
			trayImage = new Image();
			trayImage.MouseDown += OpenAboutDialog;
			connectMenuItem = Item("Logout", ClearCaches); // ClearCaches logs out, as OnLayoutMenuItemClick (the server items) logs in
			disconnectMenuItem = Item("Servers", null);
			trayContextMenu = new ContextMenu();
			trayContextMenu.Items.Add(connectMenuItem); trayContextMenu.Items.Add(disconnectMenuItem);
			trayIcon = new TaskbarIcon { ContextMenu = trayContextMenu };
			notificationList = new ListBox { ItemsSource = Layouts };
			notificationList.SelectionChanged += OnListSelectionChanged;
			toolbarPanel = new WrapPanel();
			toolbarPanel.MouseDown += OnHeaderMouseDown;
			toolbarPanel.Children.Add(trayImage);
			// The nine toolbar buttons in the order of the older copy's toolbar (TimeAndSales/Windows/MainWindow.xaml), whose
			// fifth (spread tape) and sixth (trading DOM) show/hide as soundsButton and tradingStatusButton do here.
			foreach (Button b in new[] { connectButton = Btn("Chart", OnChartClick), disconnectButton = Btn("Spread", OpenAccountDialog),
				settingsButton = Btn("Tick chart", OnTickClusterClick), statisticsButton = Btn("Tape", OnTapeClick), soundsButton = Btn("Spread tape", OnSpreadTapeClick),
				tradingStatusButton = Btn("Trading DOM", OpenTradingDom), newsButton = Btn("All prices", OnAllPriceClick), clearLogButton = Btn("DOM", OnSmartDomClick),
				exitButton = Btn("Big trades", OpenTapeVisualizer) })
				toolbarPanel.Children.Add(b);
			soundsButton.Visibility = Visibility.Collapsed;
			// The menu's spread tape entry shows and hides with its button.
			spreadTape.SetBinding(UIElement.VisibilityProperty, new Binding("Visibility") { Source = soundsButton });
			serverStatusText = new TextBlock();
			serverStatusText.MouseDown += ServerStatus_MouseDown; dataFeedStatusText = new TextBlock(); balanceStatusText = new TextBlock();
			mainTabs = new TabControl();
			mainTabs.Items.Add(ordersTab = new TabItem { Header = "Orders", Content = ordersList = new ListView { ItemsSource = orders, ItemTemplate = Row("Cancel", Button_Click) } });
			mainTabs.Items.Add(tradesTab = new TabItem { Header = "Trades", Content = tradesList = new ListView { ItemsSource = MyTrades, View = Cols("Id", "Portfolio.AccountID") } });
			mainTabs.Items.Add(positionsTab = new TabItem { Header = "Positions", Content = positionsList = new OBVENO.Common.Xaml.ExtendedListView { ItemsSource = positions, ItemTemplate = Row("Close", ClosePosition) } });
			mainTabs.Items.Add(portfoliosTab = new TabItem { Header = "Portfolios", Content = portfoliosList = new OBVENO.Common.Xaml.ExtendedListView { ItemsSource = portfolios, View = Cols("AccountID") } });
			mainTabs.Items.Add(logTab = new TabItem { Header = "Statistics", Content = logView = new StatisticsPanel() });
			mainTabs.Items.Add(notificationsTab = new TabItem { Header = "Log", Content = notificationsListView = new ListView { ItemsSource = logItems, View = Cols("StrTime", "Source", "Message") } });
			notificationsListView.ContextMenu = new ContextMenu();
			notificationsListView.ContextMenu.Items.Add(Item("Save...", ExportLog));
			// The commands bound below are sent from the lists' context menus, with the selected row as parameter.
			Commands(portfoliosList, ("Add portfolio", TertiaryRoutedCommand), ("Edit portfolio", PrimaryRoutedCommand), ("Remove portfolio", SecondaryRoutedCommand));
			Commands(positionsList, ("Close position", QuaternaryRoutedCommand));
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

		private static Button Btn(string content, RoutedEventHandler click)
		{
			Button b = new Button { Content = content };
			b.Click += click;
			return b;
		}

		// A list row: a button whose DataContext is the row's item, then the item's text.
		private static DataTemplate Row(string button, RoutedEventHandler click)
		{
			FrameworkElementFactory row = new FrameworkElementFactory(typeof(StackPanel)), b = new FrameworkElementFactory(typeof(Button)), t = new FrameworkElementFactory(typeof(TextBlock));
			row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			b.SetValue(ContentControl.ContentProperty, button);
			b.AddHandler(ButtonBase.ClickEvent, click);
			t.SetBinding(TextBlock.TextProperty, new Binding());
			row.AppendChild(b); row.AppendChild(t);
			return new DataTemplate { VisualTree = row };
		}

		// Columns as the older main window's lists have them (header = bound member).
		private static GridView Cols(params string[] paths)
		{
			GridView view = new GridView();
			foreach (string p in paths) view.Columns.Add(new GridViewColumn { Header = p, DisplayMemberBinding = new Binding(p) });
			return view;
		}

		private static void Commands(ListView list, params (string header, ICommand command)[] items)
		{
			list.ContextMenu = new ContextMenu();
			foreach (var (header, command) in items)
			{
				MenuItem m = new MenuItem { Header = header, Command = command, CommandTarget = list };
				m.SetBinding(MenuItem.CommandParameterProperty, new Binding("SelectedItem") { Source = list });
				list.ContextMenu.Items.Add(m);
			}
		}

		void IComponentConnector.Connect(int connectionId, object target) { }

		void IStyleConnector.Connect(int connectionId, object target) { }
	}
}
