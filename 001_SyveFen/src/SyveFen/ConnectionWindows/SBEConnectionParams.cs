/*
 * Holds the login, password and host:port for an SbeConnector and pushes them onto that one
 * connector whenever a setting changes. _onChangeAction copies non-empty credentials and the
 * data-feed flag, then splits Host into address and port. It also sets the reconnection period,
 * and GetDataFeedConnector calls it again before returning the same instance. IsDataFeedSource
 * starts as true and notifies handlers registered through Connect. ShowConnectionWindow opens the
 * editor modally.
 */
using System;
using System.Windows;
using OBVENO.DataFeedsCore;
using OBVENO.SbeConnector;
using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    public sealed class SBEConnectionParams : IConnectionParams
    {
        private readonly OBVENO.SbeConnector.SbeConnector sbeConnector = new OBVENO.SbeConnector.SbeConnector();

        public SBEConnectionParams() =>
            ConnectOnStartUp = false;

#region Параметры, которые нужно сохранять

        private string _login = String.Empty;
        public string Login
        {
            get => _login;
            set
            {
                _login = value;

                this._onChangeAction();
            }
        }

        private string _password = String.Empty;
        public string Password
        {
            get => _password;
            set
            {
                _password = value;

                this._onChangeAction();
            }
        }

        private string _host = String.Empty;
        public string Host
        {
            get => _host;
            set
            {
                _host = value;

                this._onChangeAction();
            }
        }

        #endregion

        event Action<bool> _viewModelOnDataFeedSourceChanged;

        public void Connect(Action<bool> handler) =>
            _viewModelOnDataFeedSourceChanged += handler;

        public void Disconnect(Action<bool> handler) =>
            _viewModelOnDataFeedSourceChanged -= handler;

        #region Параметры, которые нужно сохранять

        private bool _isDataFeedSource = true;

        #endregion

        /// <summary>
        /// Type is one string holding two comma-separated names.
        /// </summary>
        public string Type { get; } = "SPECTRA,SPECTRA TEST";
        public string ID => Login;

        public bool IsDataFeedSource
        {
            get => _isDataFeedSource;
            set
            {
                _isDataFeedSource = value;
                this._onChangeAction();

                // Raised after the sync, so handlers see the connector already updated.
                _viewModelOnDataFeedSourceChanged?.Invoke(_isDataFeedSource);
            }
        }

        public bool ConnectOnStartUp
        {
            get => _connectOnStartUp;
            set => _connectOnStartUp = value;
        }

        /// <summary>
        /// The initial status text comes from a resource lookup and is replaced by whatever the
        /// caller assigns.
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

        private void _onChangeAction()
        {
            // Null or empty login and password are skipped, so the connector keeps its previous
            // non-empty credentials.
            if (!String.IsNullOrEmpty(this.Password))
                this.sbeConnector.Password = this.Password;

            if (!String.IsNullOrEmpty(this.Login))
                this.sbeConnector.Login = this.Login;

            // The flag is copied unconditionally on every sync, so false is pushed too.
            this.sbeConnector.MarketDataStreamEnabled = this.IsDataFeedSource;

            if (!String.IsNullOrEmpty(this.Host))
            {
                int indexSemicolon = this.Host.IndexOf(':');

                if (indexSemicolon != -1)
                {
                    this.sbeConnector.Address = this.Host.Substring(0, indexSemicolon);
                    // A non-numeric or out-of-range port keeps the previous port.
                    if (int.TryParse(this.Host.Substring(indexSemicolon + 1), out var port))
                        this.sbeConnector.Port = port;
                }
            }

            // Reset to 10 seconds on every sync, so a different period set elsewhere on the timer
            // lasts only until the next setter call or GetDataFeedConnector.
            this.sbeConnector.ReconnectionTimer.Period = TimeSpan.FromSeconds(10);
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            // Re-syncs all fields so the returned connector reflects the current settings even if
            // no setter ran.
            this._onChangeAction();

            return this.sbeConnector;
        }

        public void ShowConnectionWindow(Window ownerWindow, bool isReadOnly)
        {
            var view = new ChartWindows.SBEConnectionWindow(this, isReadOnly) { Owner = ownerWindow };
            // ShowDialog makes the window modal and blocks the caller until it closes.
            view.ShowDialog();
        }


        private bool _connectOnStartUp;       
    }
}
