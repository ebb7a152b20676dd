/*
 * Holds the server choice, login and password for a RithmicPlusConnector and syncs them onto that
 * single connector on every edit. Each setter calls _onChangeAction, which copies non-empty
 * credentials, the server number and the data-feed flag. The server number is cast to the
 * RithmicConnector assembly's RithmicServerType. GetDataFeedConnector repeats the sync and returns
 * the same instance each time. Changes to IsDataFeedSource, which starts as true, are announced to
 * handlers added with Connect.
 */
using System.Windows;
using OBVENO.DataFeedsCore;
using ChartWindows;
using RithmicPlusConnector;

namespace SyveFen.ConnectionWindows
{
    public sealed class RithmicPlusConnectionParams : IConnectionParams
    {
        private readonly RithmicPlusConnector.RithmicPlusConnector connector = new RithmicPlusConnector.RithmicPlusConnector
        {
            
        };
        
        /// <summary>
        /// Sets ConnectOnStartUp to false, which is also the field default.
        /// </summary>
        public RithmicPlusConnectionParams() =>
            ConnectOnStartUp = false;

#region Параметры, которые нужно сохранять

        private int serverType;
        /// <summary>
        /// Stored as an int and cast to RithmicConnector.RithmicServerType in _onChangeAction,
        /// without a range check.
        /// </summary>
        public int Server
        {
            get => this.serverType;
            set
            {
                serverType = value;

                _onChangeAction();
            }
        }

        private string _login = string.Empty;
        public string Login
        {
            get => _login;
            set
            {
                _login = value;

                _onChangeAction();
            }
        }

        private string _password = string.Empty;
        public string Password
        {
            get => _password;
            set
            {
                _password = value;

                _onChangeAction();
            }
        }

        #endregion

        event System.Action<bool> _viewModelOnDataFeedSourceChanged;

        public void Connect(System.Action<bool> handler) =>
            _viewModelOnDataFeedSourceChanged += handler;

        public void Disconnect(System.Action<bool> handler) =>
            _viewModelOnDataFeedSourceChanged -= handler;

        #region Параметры, которые нужно сохранять

        private bool _isDataFeedSource = true;

        #endregion

        public string Type { get; } = "RITHMIC-Plus";
        /// <summary>
        /// ID follows Login, so it is empty until a login is set.
        /// </summary>
        public string ID => Login;

        public bool IsDataFeedSource
        {
            get => _isDataFeedSource;
            set
            {
                _isDataFeedSource = value;
                _onChangeAction();

                // Handlers run after _onChangeAction, so the connector already carries the new
                // flag.
                _viewModelOnDataFeedSourceChanged?.Invoke(_isDataFeedSource);
            }
        }

        public bool ConnectOnStartUp
        {
            get => _connectOnStartUp;
            set => _connectOnStartUp = value;
        }

        /// <summary>
        /// The initial status text comes from a resource lookup, and callers overwrite it through
        /// the setter.
        /// </summary>
        private string _connectionState = ResourceStrings.LookupString(-1879457724);
        public string ConnectionState
        {
            get => _connectionState;
            set
            {
                _connectionState = value;               
            }
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            _onChangeAction();

            // Every caller gets the same connector object, freshly synced.
            return connector;
        }

        public void ShowConnectionWindow(Window ownerWindow, bool isReadOnly)
        {
            var view = new RithmicPlusConnectionWindow(this, isReadOnly)
            {
                Owner = ownerWindow
            };
            view.Show();
        }

        private void _onChangeAction()
        {        
            // Null or empty credentials are not copied, so the connector keeps any earlier
            // non-empty login or password.
            if (!string.IsNullOrEmpty(Password))
                connector.Password = Password;

            if (!string.IsNullOrEmpty(Login))
                connector.Login = Login;

            // An unset Server gives 0, which casts to the enum value 0.
            connector.Server =(RithmicConnector.RithmicServerType) Server;
            connector.MarketDataStreamEnabled = IsDataFeedSource;
        }

        public override string ToString() =>
            Type;


        private bool _connectOnStartUp;

    }
}
