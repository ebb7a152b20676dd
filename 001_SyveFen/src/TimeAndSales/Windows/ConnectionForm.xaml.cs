/*
 * Lists the data feed connections held by AppState.FeedRegistry and lets the user add, edit,
 * remove, connect or disconnect each one, saving the list after changes. FillConnections rebuilds
 * the bound Connections collection from the registry. It runs at construction, after saves and
 * removals, and again through the Dispatcher whenever the registry raises ConnectionAdded or
 * ConnectionRemoved. Most change paths then call SaveConfig, which writes the current collection
 * as encoded JSON. Connecting runs on a thread pool thread, and its error dialog and status reset
 * are posted back to the UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBVENO.Common;
using OBVENO.Types;
using SyveFen.ConnectionWindows;
using OBVENO.DataFeedsCore;

namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for ConnectionForm.xaml
    /// </summary>
    public sealed partial class ConnectionsWindow : Window
    {
        /// <summary>
        /// The list binds to this collection through Connections; its contents are replaced in
        /// place and the instance is never swapped, so the binding keeps working.
        /// </summary>
        private readonly ObservableCollection<IConnectionParams> _connections = new ObservableCollection<IConnectionParams>();

        public ConnectionsWindow()
        {
            InitializeComponent();

            Icon = MainWindow.LoadIconFrame();

            // The window is its own DataContext so the XAML can bind to Connections.
            DataContext = this;

            FillConnections();

            // The handler posts the refresh to the Dispatcher instead of filling the list
            // directly, so the registry may raise these events from any thread.
            AppState.FeedRegistry.ConnectionAdded += DataFeedsCoreManager_ConnectionsChanged;
            AppState.FeedRegistry.ConnectionRemoved += DataFeedsCoreManager_ConnectionsChanged;
        }

        public ObservableCollection<IConnectionParams> Connections => _connections;

        private void DataFeedsCoreManager_ConnectionsChanged(IDataFeedConnector obj)
        {
            Dispatcher.BeginInvoke(new Action(FillConnections));
        }

        /// <summary>
        /// Called back after a connection is edited. With needSave the registry stores the
        /// connection and the list is rebuilt from it; otherwise the list only redraws its items
        /// from the objects it already holds. The config is written in both cases.
        /// </summary>
        public void OnConnectionChanged(IConnectionParams connection, bool needSave)
        {
            if (needSave)
            {
                AppState.FeedRegistry.SaveConnection(connection);
                FillConnections();
            }
            else
            {
                ConnectionsList.Items.Refresh();
            }

            SaveConfig();
        }

        /// <summary>
        /// Clears the list, then adds each connection the registry returns, under a lock on the
        /// collection; an empty result leaves the list empty.
        /// </summary>
        private void FillConnections()
        {
            lock (_connections)
            {
                _connections.Clear();

                var connections = AppState.FeedRegistry.ReadConnections();

                foreach (var connectionParam in connections)
                {
                    _connections.Add(connectionParam);
                }
            }
        }

        /// <summary>
        /// Writes the current list as encoded JSON under the key LoadConnectionParams reads; any failure is
        /// swallowed, so a lost save is silent.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                var config = new ConnectionWindowParameters();

                config.connections = _connections.ToList();

                var text = DataProtector.Encode(JSONHelper.Serialize(config), AppState.ConfigKey);

                SettingsStorage.Save("ConnectorsParameters1", string.Empty, text);
            }
            catch 
            {
                // ignore
            }
        }

        /// <summary>
        /// The clicked row's DataContext gives the connection; it is removed from the registry, the
        /// list is rebuilt and the config saved, and any exception is ignored.
        /// </summary>
        private void remove_OnClick(object sender, MouseButtonEventArgs args)
        {
            try
            {
                var connectionParams = ((FrameworkElement)sender).DataContext as IConnectionParams;

                AppState.FeedRegistry.RemoveConnection(connectionParams);

                FillConnections();

                SaveConfig();
            }
            catch
            {
                // ignore
            }
        }

        private void edit_OnClick(object sender, MouseButtonEventArgs args)
        {
            try
            {
                var connectionParams = ((FrameworkElement)sender).DataContext as IConnectionParams;

                // Editing is handed to the connection itself with this window passed in; any
                // exception is ignored.
                connectionParams.EditDataConnection(this, false);
            }
            catch
            {
                // ignore
            }
        }

        private void btnAddConnection_OnClick(object sender, RoutedEventArgs e)
        {
            // The add dialog is modal and owned by this window; nothing here refreshes the list
            // after it closes.
            var form = new AddConnFrom();

            form.Owner = this;

            form.ShowDialog();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The list is saved again before the window closes.
            SaveConfig();
            Close();
        }

        private void SettExitForm_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void connect_Click(object sender, RoutedEventArgs e)
        {
            var connection = ((FrameworkElement)sender).DataContext as IConnectionParams;

            // Acts as a toggle: a connector that is not connected gets connected in the
            // background, and a connected one is disconnected synchronously on the UI thread.
            if (!connection.GetDataFeedsConnector().IsConnected)
            {
                StatusText.Visibility = Visibility.Visible;
                StatusText.Text = "Подключение...";

                // Connect runs on a thread pool thread; the dialog and control changes are posted
                // back through the Dispatcher because WPF controls may only be touched on their
                // own thread.
                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        AppState.FeedRegistry.Connect(connection);
                    }
                    catch (Exception exception)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Dialogs.Show(exception.Message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }));
                    }

                    // Runs after both success and failure, so the status text is hidden once the
                    // attempt ends.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        StatusText.Visibility = Visibility.Collapsed;
                    }));
                });
            }
            else
            {
                AppState.FeedRegistry.Disconnect(connection);
            }
        }
    }
}
