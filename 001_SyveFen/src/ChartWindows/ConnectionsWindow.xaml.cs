/*
 * Lists the feed client's connections in a window and lets the user connect, disconnect, edit,
 * remove and save them. The observable collection mirrors AppSession's feed client.
 * LoadConnections rebuilds it in full whenever a connector is added or removed, a new connection
 * is saved, or one is deleted. Edits come back through SaveConnection, called by a child parameter
 * window. After that the whole list is serialized to JSON, encrypted and written to settings
 * storage. Changes are blocked when the account is view-only or AppSession reports activation.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using OBVENO.Common;
using SyveFen.ConnectionWindows;
using OBVENO.Common.Logging;
using SyveFen;

namespace ChartWindows
{
    public sealed partial class ConnectionsWindow : OBVENO.View.StyledWindow
    {
        /// <summary>
        /// Bound through DataContext = this. It is cleared and refilled in place, never replaced,
        /// so the same instance stays bound to the list view.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<IConnectionParams> _connections = new System.Collections.ObjectModel.ObservableCollection<IConnectionParams>();

        public ConnectionsWindow()
        {
            InitializeComponent();
            DataContext = this;
            LoadConnections();
            // Added and removed connector events both go to the same handler, which reloads the
            // whole list.
            AppSession.GetFeedClient().AddConnectorAddedHandler(new Action<OBVENO.DataFeedsCore.IDataFeedConnector>(OnConnectorChanged));
            AppSession.GetFeedClient().AddConnectorRemovedHandler(new Action<OBVENO.DataFeedsCore.IDataFeedConnector>(OnConnectorChanged));
            // The Add button is hidden under the same two conditions that make SaveConnections and
            // the row handlers return early.
            if (AppSession.GetAccountPermission() == OBVENO.Types.AccountPermission.ViewOnly
                || AppSession.IsActivated())
            {
                AddButton.Visibility = Visibility.Collapsed;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<IConnectionParams> Connections
        {
            get
            {
                return _connections;
            }
        }

        void OnConnectorChanged(OBVENO.DataFeedsCore.IDataFeedConnector connector)
        {
            // Posting through the dispatcher runs the reload on the window's thread, which owns
            // the bound collection, whatever thread raised the event.
            Dispatcher.BeginInvoke(new Action(LoadConnections));
        }

        public void SaveConnection
            (IConnectionParams connection, bool newconnection)
        {
            // A new connection must first be registered with the feed client and then reloaded
            // from it to appear. Otherwise the item is already in the list, so refreshing the view
            // shows its edited fields. In both cases the full list is then persisted.
            if (newconnection)
            {
                AppSession.GetFeedClient().AddConnection(connection);
                LoadConnections();
            }
            else
            {
                ConnectionsListView.Items.Refresh();
            }
            SaveConnections();
        }

        void LoadConnections()
        {
            // Clears and refills from GetConnections, so afterwards the list holds exactly what
            // the client returned, in its order.
            lock (Connections)
            {
                Connections.Clear();
                var items = AppSession.GetFeedClient().GetConnections();
                foreach (var item in items)
                {
                    Connections.Add(item);
                }
            }
        }
        void SaveConnections()
        {
            try
            {
                // Nothing is written for view-only or activated sessions. Any exception from
                // serializing, encrypting or the storage call ends the method without a message.
                if (AppSession.GetAccountPermission() == OBVENO.Types.AccountPermission.ViewOnly
                    || AppSession.IsActivated())
                    return;
                var ConnectionWindowParameters = new ConnectionWindowParameters {
                    connections = Connections.ToList()
                };
                var settings = JSONHelper.Serialize(ConnectionWindowParameters);
                // The JSON text is encrypted with the backup URL passed as the second argument,
                // then stored under a key looked up from the resource strings.
                var state = EncryptionHelper.Encrypt(settings, AppSession.GetBackupUrl());
                SettingsStorage.SaveAsync(ResourceStrings.LookupString(-1879457015), string.Empty, state);
            }
            catch (System.Exception)
            {
            }
        }

        private void Image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (AppSession.GetAccountPermission() == OBVENO.Types.AccountPermission.ViewOnly
                    || AppSession.IsActivated())
                    return;
                // The clicked element's DataContext is taken as the connection to remove.
                var connection = (IConnectionParams)((FrameworkElement)sender).DataContext;
                AppSession.GetFeedClient().RemoveConnection
                    (connection);
                // Reloading before saving makes the saved list exclude the removed connection.
                LoadConnections();
                SaveConnections();
            }
            catch
            {
            }
        }

        private void Image_MouseLeftButtonUp_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (AppSession.GetAccountPermission() == OBVENO.Types.AccountPermission.ViewOnly
                    || AppSession.IsActivated())
                    return;
                var connection = (IConnectionParams)((FrameworkElement)sender).DataContext;
                // Opens the connection's own editor with false as the new-connection flag. For the
                // parameters window in this document, that editor reports back through
                // SaveConnection.
                connection.ShowConnectionWindow(this, false);
            }
            catch
            {
            }
        }

        private void ConnectButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var connection = (IConnectionParams)((FrameworkElement)sender).DataContext;
            // The button toggles. A disconnected connector is connected on a thread-pool thread
            // while a status text shows; a connected one is disconnected synchronously on the UI
            // thread.
            if (!connection.GetDataFeedConnector().IsConnected)
            {
                StatusText.Visibility = Visibility.Visible;
                StatusText.Text = ResourceStrings.LookupString(-1879456270);
                System.Threading.ThreadPool.QueueUserWorkItem(
                    (object __)
                      =>
                    {
                        try
                        {
                            // Connecting runs off the UI thread so the window stays responsive. An
                            // error is shown in a message box marshalled back through GuiAsync,
                            // and the status text is hidden afterwards whether or not connecting
                            // failed.
                            AppSession.GetFeedClient().Connect(connection);
                        }
                        catch (Exception exp)
                        {
                            Dispatcher.GuiAsync(() =>
                                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, exp.Message, ResourceStrings.LookupString(-1879457255), MessageBoxButton.OK, MessageBoxImage.Hand));
                        }
                        Dispatcher.GuiAsync(() => StatusText.Visibility = Visibility.Collapsed);
                    }
                );
                return;
            }
            LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879456274));
            AppSession.GetFeedClient().Disconnect(connection);
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // The Add button opens a HelpWindow modally, owned by this window.
            var c = new HelpWindow();
            c.Owner = this;
            c.ShowDialog();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing through this button saves first; Escape and Return close without calling
            // SaveConnections.
            SaveConnections();
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
                Close();
            if (e.Key == System.Windows.Input.Key.Return)
                Close();
        }
    }
}
