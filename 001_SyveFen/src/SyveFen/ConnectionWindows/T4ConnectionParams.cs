/*
 * Keeps the settings for a FIX connector in single-connection mode and mirrors them onto one
 * FixConnector instance. Each credential or host setter stores the value and calls UpdateParams.
 * That method copies only non-empty strings, splits Host into a stunnel address and port, and sets
 * a fixed address, port and stunnel path. GetDataFeedConnector refreshes the connector and returns
 * the same instance every time. Handlers attached with Connect hear about IsDataFeedSource
 * changes, and ShowConnectionWindow opens a modal T4ConnectionPage bound to this object.
 */
using OBVENO.DataFeedsCore;
using OBVENO.FixConnector;
using MoreLinq;
using System;
using System.Windows;
using ChartWindows;
using static SettingsStorage;
using static ResourceStrings;


namespace SyveFen.ConnectionWindows
{
    public sealed class T4ConnectionParams : BaseConnectionParam, IConnectionParams
    {
		#region Fields
        event Action<bool> isDataSourceChanged;
        /// <summary>
        /// Created once and never replaced; every GetDataFeedConnector call hands out this
        /// instance.
        /// </summary>
        readonly FixConnector connector = new FixConnector();
        string login = string.Empty;
        string password = string.Empty;
        string firm = string.Empty;
        string appName = string.Empty;
        string licCode = string.Empty;
        /// <summary>
        /// Host starts empty, unlike the SmartCOM and Transaq params, so no stunnel address is set
        /// until one is entered.
        /// </summary>
        string host = string.Empty;
        bool isDataSource = true;
        bool connectOnStartUp;
        string connectionState = LookupString(-1879457724);
        #endregion

		#region Ctor
        public T4ConnectionParams()
        {
            // This setter doesn't call UpdateParams, so construction leaves the connector
            // unconfigured until a setter or GetDataFeedConnector runs.
            ConnectOnStartUp = false;
        }
        #endregion

        #region Properties
        public string Login
        {
            get { return login; }
            set
            {
                login = value;
                UpdateParams();
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                UpdateParams();
            }
        }

        public string Firm
        {
            get { return firm; }
            set
            {
                firm = value;
                UpdateParams();
            }
        }

        public string AppName
        {
            get { return appName; }
            set
            {
                appName = value;
                UpdateParams();
            }
        }

        public string LicCode
        {
            get { return licCode; }
            set
            {
                licCode = value;
                UpdateParams();
            }
        }

        public string Host
        {
            get { return host; }
            set
            {
                host = value;
                UpdateParams();
            }
        }
        #endregion

        #region IConnectionParams Members

        public void Connect(Action<bool> handler)
        {
            isDataSourceChanged += handler;
        }

        public void Disconnect(Action<bool> handler)
        {
            isDataSourceChanged -= handler;
        }

        public string Type
        {
            get { return LookupString(-1879456426); }
        }

        public string ID
        {
            // The login is the identifier, so an empty login gives an empty ID.
            get { return Login; }
        }

        public bool IsDataFeedSource
        {
            get { return isDataSource; }
            set
            {
                // UpdateParams runs before the handlers, so they see MarketDataStreamEnabled
                // already changed; they fire on every set, even with an unchanged value.
                this.isDataSource = value;
                this.UpdateParams();
                if (isDataSourceChanged != null)
                    isDataSourceChanged(this.isDataSource);
            }
        }

        public bool ConnectOnStartUp
        {
            get
            {
                return this.connectOnStartUp;
            }
            set
            {
                // Not passed to the connector; no UpdateParams call here.
                this.connectOnStartUp = value;
            }
        }

        public string ConnectionState
        {
            get
            {
                return this.connectionState;
            }
            set
            {
                this.connectionState = value;
            }
        }
		#endregion

        #region Methods
        void UpdateParams()
        {
            // Reasserted on every call, so the connector stays in single mode whatever was set on
            // it in between.
            connector.ConnecionType = FixConnecionType.Single;
            // Each string below is copied only when non-empty, so clearing a field leaves the
            // connector holding the earlier value.
            if (!string.IsNullOrEmpty(this.Password))
                connector.Password = this.Password;
            if (!string.IsNullOrEmpty(this.Login))
                connector.Login = this.Login;
            if (!string.IsNullOrEmpty(this.Host))
            {
                // Splits at the first colon: "gw:7000" gives StunnelAddress "gw" and StunnelPort
                // 7000. A host with no colon becomes the whole address and keeps the previous
                // port.
                var index = this.Host.IndexOf(':');
                if (index != -1)
                {
                    connector.StunnelAddress = this.Host.Substring(0, index);
                    // A non-numeric or out-of-range port ("host:" or "host:abc") keeps the
                    // previous port.
                    if (int.TryParse(Host.Substring(index + 1), out var port))
                        connector.StunnelPort = port;
                }
                else
                    connector.StunnelAddress = this.Host;
            }
            if (!string.IsNullOrEmpty(this.AppName))
                connector.SenderId = this.AppName;
            if (!string.IsNullOrEmpty(this.Firm))
                connector.TargetExecutor = this.Firm;
            if (!string.IsNullOrEmpty(this.LicCode))
                connector.LicenseCode = this.LicCode;
            // Address, Port and StunnelPath are fixed on every call, overwriting anything set
            // directly on the connector since the last call.
            connector.Address = LookupString(-1879455843);
            connector.Port = 10443;
            connector.StunnelPath = SettingsStorage.GetDataPath(LookupString(-1879455208));
            // IsDataFeedSource and the inherited LogLevel are copied unconditionally, unlike the
            // string settings above.
            connector.MarketDataStreamEnabled = this.IsDataFeedSource;
            connector.LoggingLevel = this.LogLevel;
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            // Brings the connector up to the current settings; on a fresh object this is the first
            // time the connection type, fixed address and stunnel path get set.
            UpdateParams();
            return this.connector;
        }

        public void ShowConnectionWindow(Window owner, bool save)
        {
            // Modal: blocks until the page closes, and its edits flow through the setters into the
            // connector.
            var wnd = new T4ConnectionPage(this, save) { Owner = owner };
            wnd.ShowDialog();
        }
		#endregion
    }
}
