/*
 * Holds the login, password, path and host:port settings for a Quik-type FIX connection and hands
 * them to one FixConnector created with this object. The setters store the value and call the
 * change hook, which has an empty body here, so the connector only receives the values when
 * GetDataFeedConnector copies them across. The view model subscribes through Connect and
 * Disconnect to hear when IsDataFeedSource changes. ShowConnectionWindow opens a non-modal editor
 * bound to this same object.
 */
using System;
using System.Windows;
using OBVENO.DataFeedsCore;
using OBVENO.FixConnector;
using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    /// <summary>
    /// Реализует параметры подключения QUIK
    /// </summary>
    public sealed class QuikConnectionParams : IConnectionParams
    {
        /// <summary>
        /// Created once per params object, and every GetDataFeedConnector call reconfigures and
        /// returns this same instance.
        /// </summary>
        readonly FixConnector _connector = new FixConnector { ConnecionType = FixConnecionType.Quik };

#region Параметры, которые необходимо сохранять

        private string _login;        
        private string _password;
        private string _path;

        private string _host;

#endregion

        public string Host
        {
            get => _host;
            set
            {
                _host = value;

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
        /// ID follows Login, so two entries with the same login report the same ID.
        /// </summary>
        public string ID => Login;

        public bool IsDataFeedSource
        {
            get => _isDataFeedSource;
            set
            {
                _isDataFeedSource = value;
                
                _onChangeAction();
              
                // Handlers run after the field is stored, so they read the new value; with no
                // subscribers the null-conditional skips the call.
                _viewModelOnDataFeedSourceChanged?.Invoke(_isDataFeedSource);
            }
        }

        public bool ConnectOnStartUp { get; set; }

        public string ConnectionState { get; set; }

        public IDataFeedConnector GetDataFeedConnector()
        {
            _onChangeAction();

            _connector.QuikLogin = _connector.Login = Login;
            _connector.QuikPassword = _connector.Password = Password;
            _connector.QuikPath = Path;
            _connector.MarketDataStreamEnabled = IsDataFeedSource;
            
            string[] connAddr = (Host ?? string.Empty).Split(':');

            // With no colon, connAddr[1] throws, and a non-numeric port makes Convert throw.
            // Address is assigned only after the port converts, so either failure is swallowed and
            // leaves both Address and Port as they were.
            try
            {
                string address = connAddr[0];
                int port = Convert.ToInt32(connAddr[1]);

                _connector.Address = address;
                _connector.Port = port;
            }
            catch
            {
                // ignoring
            }
            
            return _connector;
        }

        event Action<bool> _viewModelOnDataFeedSourceChanged;

        private bool _isDataFeedSource;

        /// <summary>
        /// Connect and Disconnect only add or remove data-feed-source handlers; they neither open
        /// nor close a connection.
        /// </summary>
        public void Connect(Action<bool> handler) =>
            _viewModelOnDataFeedSourceChanged += handler;

        public void Disconnect(Action<bool> handler) =>
            _viewModelOnDataFeedSourceChanged -= handler;

        void _onChangeAction()
        {
            
        }

        public void ShowConnectionWindow(Window ownerWindow, bool isReadOnly)
        {
            // The window receives this object itself, so its edits go through the setters above;
            // Show returns at once.
            var view = new QuikConnectionWindow(this, isReadOnly)
            {
                Owner = ownerWindow
            };
            view.Show();
        }
    }
}
