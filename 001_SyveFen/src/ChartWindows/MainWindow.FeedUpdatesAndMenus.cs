/*
 * Feed callbacks for connection changes, portfolios, trades, orders and positions, together with
 * menu and layout actions, are handled here for the main window. Each feed handler first saves or
 * logs the incoming items on the calling thread when IsStatisticsReady() returns true. It then
 * passes a small helper object holding the items and this window to GuiAsync with the window's
 * Dispatcher, so the bound ObservableCollections are changed through that dispatcher. Menu
 * handlers open owned dialogs, close a position through the feed client, or connect and disconnect
 * the sound player and chart settings. LoadLayout registers layout names in the static Layouts
 * collection, applies a layout name to every matching item and open window, refreshes the layouts
 * panel and switches layout last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using MoreLinq;
using System.Windows;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.View;
using SyveFen;

namespace ChartWindows
{
    public sealed partial class MainWindow : StyledWindow, ILoggerSource, INotifyPropertyChanged
    {
        /// <summary>
        /// Действие при ошибки подключения 
        /// </summary>
        /// <param name="e"></param>
        private void  OnConnectionChanged (IDataFeedConnector e)
        {
            // писать в лог ошибку подключения 
            LogToView( e.ToString() , ResourceStrings.LookupString(-1879453885), false );
            // уведомить об соединении 
             ScheduleRefresh( );
           

        }

          /// <summary>
        /// Обновляет цвет бара соединения 
        /// </summary>
        private void  ScheduleRefresh ( )
        {
        

            // поменять цвет подключения для строки подключения окна настроек 
                OBVENO.Common.Extensions.GuiAsync(Dispatcher, new Action(UpdateStatusVisibility));

        }



        /// <summary>
        ///     ОТОБРАЖАЕМЫЕ В ИНТЕРФЕЙСЕ КОЛЛЕКЦИИ 
        /// </summary>
        /// <summary>
        ///     Логи
        /// </summary>
        public ObservableCollection<LogItem> LogsCollection => logItems;

        /// <summary>
        ///  позиция 
        /// </summary>
        public ObservableCollection<Position> PositionCollection => positions;

        /// <summary>
        ///  все ваши ордера 
        /// </summary>
        public ObservableCollection<Order> OrdersCollection => orders;

        /// <summary>
        ///  история ваших ордеров по инструменту
        /// </summary>
        public ObservableCollection<MyTrade> MyTradeCollection => MyTrades;

        /// <summary>
        ///  все доступные портфели 
        /// </summary>
        public ObservableCollection<Portfolio> PortfoliosCollection => portfolios;


        /// <summary>
        ///     Обновляет коллекции текущих портфелей 
        /// </summary>
        /// <param name="e"></param>
        private void  UpdatePortfolios(IEnumerable<Portfolio> e)
        {

        // The collector captures the feed's enumerable and this window, so the action queued below
        // can still reach both after this method returns.
        var collector = new PortfolioCollector { Portfolios = e, Window = this };

        // сохранить все портфели
        if (IsStatisticsReady())
            collector.Portfolios.ForEach(SavePortfolioAsNew);



        // Saving above comes first, so cached copies are written before this queued call updates
        // the UI collections.
        OBVENO.Common.Extensions.GuiAsync(Dispatcher, new Action(collector.CollectUnlockedPortfolios));
    }


        /// <summary>
        ///  Обработка портфелей 
        /// </summary>
        /// <param name="e"></param>
        private void  ProcessPortfolios( IEnumerable<Portfolio> e)
        {

            // Unlike UpdatePortfolios, items here are only saved as existing, and no UI collection
            // is touched.
            if (IsStatisticsReady())
                e.ForEach(SavePortfolioAsExisting);


        }



        /// <summary>
        ///     Обновит сделки по списку 
        /// </summary>
        /// <param name="e"></param>
        private void  UpdateMyTrades(IEnumerable<MyTrade> e)
        {
            // The trades and this window are bundled so that SyncTrades can run later through the
            // dispatcher.
            var refresh = new MyTradeRefresh { Trades = e, ParentWindow = this };

            // When statistics are ready, every trade goes to logView before the UI sync is queued.
            if (IsStatisticsReady())
                refresh.Trades.ForEach(logView.ProcessTrade);


            // SyncTrades runs through the window's Dispatcher, so MyTrades is updated through it
            // and not on the feed's thread.
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, new Action(refresh.SyncTrades));
        }

        /// <summary>
        /// Обновит ордера 
        /// </summary>
        /// <param name="e"></param>
        private void  UpdateOrders(IEnumerable<Order> e)
        {
            // The same pattern as for trades: the orders are captured here and then collected into
            // the UI collection through the dispatcher.
            var collector = new OrderCollector { Orders = e, Window = this };

            // Each order is passed to logView only when statistics are ready; the UI collection is
            // updated either way.
            if (IsStatisticsReady())
                collector.Orders.ForEach(logView.ProcessOrder);

            // CollectOrders receives the same enumerable that logView walked above.
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, new Action(collector.CollectOrders));



        }

        /// <summary>
        /// Сохранение ордера 
        /// </summary>
        /// <param name="e"></param>
        private void  SaveOrder( Order e)
        {

            // The order is saved with false as the second argument, the same value used for
            // positions below.
            if (IsStatisticsReady())
                AppSession.GetDataCache().Save(e, false);

        }


        /// <summary>
        /// The parameter named positions hides the positions field that backs PositionCollection
        /// inside this method.
        /// </summary>
        private void  UpdatePositions(IEnumerable<Position> positions)
        {
            // OwnerWindow gives AddUnlockedPositions access to this window when the dispatcher
            // runs it.
            var refresh = new PositionRefresh { Positions = positions, OwnerWindow = this };

            if (IsStatisticsReady())
                refresh.Positions.ForEach(position => AppSession.GetDataCache().Save(position, false));

            // Only the dispatched AddUnlockedPositions touches the UI; the cache saves above run
            // first on the calling thread.
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, new Action(refresh.AddUnlockedPositions));
        }

        /// <summary>
        /// This method is static and reads only AppSession and the static disconnectPrompted flag.
        /// </summary>
        public static void ReconnectIfNeeded( bool connecting )
        {
          
            // It returns early when a connect is already pending (connecting true) or a close is
            // already in progress (connecting false).
            if ((connecting && AppSession.GetFeedClient().GetPendingFlag()) || (!connecting && AppSession.GetFeedClient().GetClosingFlag()) )
                return;

            // The connections dialog opens only when all three hold: the client is Disconnected,
            // disconnectPrompted is set, and auto-connect is off.
            if (AppSession.GetFeedClient().ConnectionState == TradingCore.TradingCoreConnectionState.Disconnected && disconnectPrompted && !AppSession.IsAutoConnect())
            {
                // The flag is cleared before the modal dialog opens, so a repeat call while the
                // dialog is showing finds it false and shows nothing.
                disconnectPrompted = false;

                        new ConnectionsWindow().ShowDialog();
               
            }
        }

        /// <summary>
        /// This handler does nothing, so events wired to it are ignored.
        /// </summary>
        private void  OnIgnoredEvent( object sender, EventArgs args ) { }


        #region Сервисные функции 


        /// <summary>
        ///     Open layouts panel
        /// </summary>
        /// <param name="e"></param>
        private void  ApplyLayoutsPanelSettings(LayoutsPanelSettings e)
        {
            // A disposed panel is replaced by a new instance, so the saved settings are always
            // applied to a live window.
            if (layoutsPanel.IsDisposed)
                layoutsPanel = new LayoutsPanelWindow();
            layoutsPanel.SetLayoutStore(this);
            layoutsPanel.BuildLayoutButtons();
            layoutsPanel.Top = e.Top;
            layoutsPanel.Left = e.Left;
            layoutsPanel.Topmost = e.Topmost;

            // This is an off-screen check against the virtual desktop. For example, with
            // VirtualScreenLeft 0, a panel at Left -150 with Width 200 gives -150 + 100 = -50 < 0,
            // so it is moved. The same happens when Top is 1200 on a desktop with VirtualScreenTop
            // 0 and VirtualScreenHeight 1080.
            if (layoutsPanel.Top < SystemParameters.VirtualScreenTop || layoutsPanel.Top > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight ||
                layoutsPanel.Left + layoutsPanel.Width / 2 < SystemParameters.VirtualScreenLeft || layoutsPanel.Left > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
            {
                // In that case the panel is placed at the top-left of the primary screen's working
                // area.
                var primaryScreen = Screen.PrimaryScreen;
                var workingArea = primaryScreen.WorkingArea;

                layoutsPanel.Left = workingArea.Left;

                layoutsPanel.Top = workingArea.Top;

                // After being moved, the panel is always made topmost, whatever value was saved.
                layoutsPanel.Topmost = true;
            }

            // The panel is shown before its saved size is applied.
            layoutsPanel.Show();

            // A width of 0 or 1 counts as not saved, so the panel keeps its current size.
            // Otherwise SizeToContent becomes Manual, so that the explicit Width is not overridden
            // by content sizing.
            if (e.Width > 1)
            {

                layoutsPanel.SizeToContent = SizeToContent.Manual;

                layoutsPanel.Width = e.Width;
            }

            // Height is applied on its own, also only when greater than 1.
            if (e.Height > 1)
                layoutsPanel.Height = e.Height;
        }



        /// <summary>
        /// Open window panel DOM
        /// </summary>
        /// <param name="e"></param>
        /// <param name="g"></param>
        private void  OpenTradingDom(object sender, RoutedEventArgs args)
        {

            // The support window opens modally, owned by this window, for the TradingDOM type.
            SupportWindow A = new SupportWindow(SyveFen.ViewModel.Support.WindowType.TradingDOM) {Owner = this };
            
           A.ShowDialog();



        }

        private void  ClosePosition( object sender, RoutedEventArgs args)
        {

            // вывод окна 
            var p = ((FrameworkElement) sender).DataContext as Position;
            // Only a Position bound to the clicked element is handled; a missing position or one
            // with Volume 0 is ignored.
            if (p == null || p.Volume == 0 )
                    return;


            // The prompt appears only while the feed client is disconnected, and any answer other
            // than Yes logs the cancellation and returns.
            if (!AppSession.GetFeedClient().GetIsConnected())
            {
                var messageBoxResult = OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, SyveFen.Properties.Resources.ClosePositionPrompt(), ResourceStrings.LookupString(-1879441651), MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                if (messageBoxResult != MessageBoxResult.Yes)
                {
                    // do no stuff
                    LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879441579));
                    return;
                }
            }

            // When connected, or after a Yes answer, the position is passed to
            // ForwardPositionOrder.
            AppSession.GetFeedClient().ForwardPositionOrder( p);

        }



        private void  ClearCaches(object sender, RoutedEventArgs args)
        {
            // The log entry is written before the check, so it appears even when nothing is
            // disconnected.
            LoggerHelper.LogInfo( this, ResourceStrings.LookupString(-1879458828) );

            if (!AppSession.GetSoundPlayer().IsConnected())
            {
                return;
            }

            // The sound player is disconnected first, and then the chart settings are shut down.
            AppSession.GetSoundPlayer().Disconnect();
            AppSession.GetChartSettings().Shutdown();
        }




        private void  OnLayoutMenuItemClick( object sender, RoutedEventArgs args)
        {

            try
            {
                // Tag holds the value passed to both connect calls, and Header holds the text
                // stored as the server URL.
                var menuItem = (System.Windows.Controls.MenuItem) sender;
                var layoutName = (string) menuItem.Tag;

                // A click while the sound player is already connected has no effect.
                if (AppSession.GetSoundPlayer().IsConnected())
                    return;

                LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879458863), menuItem.Header);

                AppSession.GetSoundPlayer().ConnectToAddress(layoutName);
                AppSession.GetChartSettings().Connect(layoutName);
                // Any exception from the casts or the connect calls is caught by the empty catch,
                // so the click simply ends.
                AppSession.SetServerUrl((string) menuItem.Header);

            }
            catch
            {
            }


        }


        /// <summary>
        /// Открыть окно настроек
        /// </summary>
        /// <param name="e"></param>
        /// <param name="g"></param>
        private void  OpenSettingsWindow(object sender, RoutedEventArgs args)
        {
            // The settings window opens as a modal dialog owned by this window.
            new MainSettingsWindow { Owner = this }.ShowDialog();
        }

        #endregion





         
        /// <summary>
        /// Записывает в лог 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <param name="e"></param>
        public static void  LogToView(string sender, string message, bool e )
        {
            // The sender becomes the title and the flag e becomes IsWarning; the balloon is shown
            // through the dispatcher of MainWindow.Instance, which must already be set.
            var notifier = new BalloonNotifier { Title = sender, Message = message, IsWarning = e };

            OBVENO.Common.Extensions.GuiAsync(MainWindow.Instance.Dispatcher, new Action(notifier.ShowBalloonTip));
        }


        /// <summary>
        /// Static pass-through to ProfileNames; the setter replaces the whole collection rather
        /// than its contents.
        /// </summary>
        public static ObservableCollection<string> Layouts
        {
            get
            {
                return ProfileNames;
            }
            set { ProfileNames = value; }
        }
         

        public void  LoadLayout(string layoutName, string OLDlayoutName  )
        {

            // The filter's predicates all match against layoutName, while every apply call below
            // receives OLDlayoutName.
            var filter = new LayoutFilter { LayoutName = layoutName };


            LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879458881));


            //сначала новый - потом старый потанку так заданно в данных 
            if (!Layouts.Contains(filter.LayoutName))
            {
                // Each name is added only when it is not already present, so the collection holds
                // no duplicates of either name; layoutName goes in before OLDlayoutName.
                Layouts.Add(filter.LayoutName);
            }
            // менять только текущее отображение 
            if (!Layouts.Contains(OLDlayoutName))
            {
                Layouts.Add(OLDlayoutName);
            }


            // сохранение выбранного layout 
            CurrentLayout = OLDlayoutName;


            // Each source collection is filtered with its own predicate and copied into a list
            // before anything is applied.
            var loadedUserScrpits = ConnectionProfiles.Where( filter.MatchesActiveLayout ).ToList( );
            var loadedDLL = SecurityGroups.Where( filter.MatchesLayoutWindow ).ToList( );

         
            var Coding_Window_KS = PanelLayouts.Where( filter.MatchesToolWindow ).ToList( );
            var Coding_Window_CE = AllPriceWindows.Where( filter.MatchesDialogWindow ).ToList( );

            var connectorWindows = ConnectorItems.Where( filter.MatchesActiveWindow ).ToList( );

            var Coding_Window_TS = AccountItems.Where( filter.MatchesAccountItem ).ToList( );


            var CoderDLLWindow = Rows.Where( filter.MatchesDetachedWindow ).ToList( );



            // Matching rows are opened in a new window under OLDlayoutName, before the other item
            // groups are applied.
            foreach ( var iDllOpend1 in CoderDLLWindow)
            {

                    iDllOpend1.OpenLayoutInNewWindow( OLDlayoutName );

            }

            // The explicit ILayoutItem type in this foreach casts each element and throws
            // InvalidCastException for any element that does not implement it.
            foreach ( ILayoutItem iDllOpend in loadedUserScrpits)
            {
              
                    iDllOpend.ApplyLayout( OLDlayoutName );
              

            }


            foreach ( var iDllOpend in loadedDLL)
            {
              
                        iDllOpend.ApplyLayout( OLDlayoutName );
      

            }


            foreach ( var iDllOpend in Coding_Window_KS)
            {
              
                    iDllOpend.ApplyLayout( OLDlayoutName );
              

            }


            foreach (var iDllOpend in Coding_Window_CE)

            {

              
                    iDllOpend.ApplyLayout( OLDlayoutName );
             

            }

            foreach (var iDllOpend in connectorWindows)

            {

                    iDllOpend.ApplyLayout( OLDlayoutName );

            }

            foreach (var iDllOpend in Coding_Window_TS)

            {

              
                    iDllOpend.ApplyLayout( OLDlayoutName );
             

            }



            // Only windows that pass IsWindowAlive are visited, and the list is copied before the
            // loop runs.
            var ShowingOpenedOldWindows = OpenWindows.Where(IsWindowAlive).ToList();


            foreach (var c in ShowingOpenedOldWindows)
            {

                // An open window is updated only when it is an ILayoutItem whose LayoutName equals
                // layoutName.
                if (c is ILayoutItem layoutItem)
                    if (layoutItem.LayoutName == filter.LayoutName)
                        layoutItem.ApplyLayout( OLDlayoutName );
            }


            // The panel's buttons are rebuilt only when the panel exists and has not been
            // disposed.
            if (!layoutsPanel.IsDisposed)
            {
                layoutsPanel.BuildLayoutButtons();
            }


            // The switch happens last, after every matching item has been given the layout.
            SwitchLayout(OLDlayoutName);


        }











    }
}
