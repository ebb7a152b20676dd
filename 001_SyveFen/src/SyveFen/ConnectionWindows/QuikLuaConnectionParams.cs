/*
 * Keeps the host, port, credentials, path and log level for a Lua-based Quik connection and feeds
 * them into one FixConnector owned by this object. Host and Port are held separately: the Host
 * setter drops everything from the first colon onward. The change hook pushes only the market-data
 * flag to the connector straight away. GetDataFeedConnector copies the rest, including LogLevel
 * from BaseConnectionParam, and then returns the shared connector. Handlers added with Connect
 * hear about IsDataFeedSource changes.
 */
using System.Windows;
using OBVENO.Common;
using OBVENO.DataFeedsCore;
using OBVENO.FixConnector;
using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    public sealed class QuikLuaConnectionParams : BaseConnectionParam, IConnectionParams
    {
        readonly FixConnector _connector = new FixConnector { ConnecionType = FixConnecionType.Quik };

        public string Host
        {
            get => _host;
            set
            {
                if (!string.IsNullOrWhiteSpace(value) && value.Contains(":"))
                    _host = value.Split(new char[] {':'})[0];
                else _host = value;

                _onChangeAction();
            }
        }

        public int Port
        {
            get => _port;
            set
            {
                _port = value;

                _onChangeAction();
            }
        }        

        public string Login
        {
            get => _login;
            set
            {
                _login = value;

                _onChangeAction();
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;

                _onChangeAction();
            }
        }

        public string Path
        {
            get => _path;
            set
            {
                _path = value;

                _onChangeAction();
            }
        }
        
        public string Type { get; } = "QUIK";

        /// <summary>
        /// ID is always the empty string, whatever Login holds.
        /// </summary>
        public string ID => string.Empty;

        public bool IsDataFeedSource
        {
            get => _isDataFeedSource;
            set
            {
                _isDataFeedSource = value;

                _onChangeAction();

                // Raised after the flag is stored and pushed to the connector, so handlers see the
                // connector already updated.
                this._viewModelOnDataFeedSourceChanged.SafeInvoke(_isDataFeedSource);
            }
        }

        /// <summary>
        /// This setter and the ConnectionState setter only store the value and do not call the
        /// change hook.
        /// </summary>
        public bool ConnectOnStartUp
        {
            get => _connectOnStartUp;
            set
            {
                _connectOnStartUp = value;
            }
        }

        private string connectionState;
        public string ConnectionState
        {
            get => connectionState;
            set
            {
                connectionState = value;               
            }
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            _onChangeAction();
            // Each call overwrites all of these connector fields, so values set on the connector
            // directly are replaced on the next call.
            _connector.Address = Host;
            _connector.Port = Port;
            _connector.QuikLogin = _connector.Login = Login;
            _connector.QuikPassword = _connector.Password = Password;
            _connector.QuikPath = Path;
            _connector.MarketDataStreamEnabled = IsDataFeedSource;
            // LogLevel comes from BaseConnectionParam and reaches the connector only here, not
            // through any setter.
            _connector.LoggingLevel = this.LogLevel;
            return _connector;
        }

        public void ShowConnectionWindow(Window ownerWindow, bool isReadOnly)
        {
            var view = new QuikLuaConnectionWindow(this, isReadOnly)
            {
                Owner = ownerWindow
            };
            view.Show();
        }

        private void _onChangeAction()
        {
            // Only the market-data flag is pushed eagerly; the other fields wait for
            // GetDataFeedConnector.
            _connector.MarketDataStreamEnabled = IsDataFeedSource;
        }

#region Параметры, которые необходимо сохранять

        private string _login;
        private string _password;
        private string _path;
        private string _host;
        private int _port;
        private bool _isDataFeedSource;
        private bool _connectOnStartUp;
        #endregion

        #region Коннект\Дисконнект

        event System.Action<bool> _viewModelOnDataFeedSourceChanged;

        /// <summary>
        /// Only adds or removes a handler for IsDataFeedSource changes.
        /// </summary>
        public void Connect(System.Action<bool> handler) =>
            _viewModelOnDataFeedSourceChanged += handler;

        public void Disconnect(System.Action<bool> handler) =>
            _viewModelOnDataFeedSourceChanged -= handler;
        #endregion
    }
}
