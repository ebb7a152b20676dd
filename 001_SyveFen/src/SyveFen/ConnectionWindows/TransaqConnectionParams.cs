/*
 * Holds the login, host, port, connection type and a Transaq-specific log level, and mirrors them
 * onto a public TransaqConnector instance. Each setter stores its value and calls UpdateParams,
 * which copies everything onto the connector and skips only an empty host. GetDataFeedConnector
 * sets the connector's data path, refreshes the settings and returns that same instance. Handlers
 * attached through Connect are called whenever IsDataFeedSource is set, and ShowConnectionWindow
 * opens a modal TransaqConnectionWindow bound to this object.
 */
using OBVENO.DataFeedsCore;
using MoreLinq;
using System;
using System.Linq;
using System.Windows;
using TransaqConnector;
using ChartWindows;
using static SettingsStorage;
using static ResourceStrings;


namespace SyveFen.ConnectionWindows
{
    public sealed class TransaqConnectionParams :
        BaseConnectionParam,
        IConnectionParams
    {
        #region Fields
        event Action<bool> isDataSourceChanged;
        /// <summary>
        /// JsonIgnore excludes the live connector from Json.NET serialization, so only the settings
        /// properties take part in it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public readonly TransaqConnector.TransaqConnector Connector = new TransaqConnector.TransaqConnector();
        /// <summary>
        /// Holds the enum's default value until ConnectionType is set.
        /// </summary>
        TransaqConnectionType connectionType;
        string connectionState = LookupString(-1879457724);
        /// <summary>
        /// The initial host text comes from the resource string table.
        /// </summary>
        string host = LookupString(-1879454380);
        bool isDataSource = true;
        bool connectOnStartUp;
        string login = string.Empty;
        string password = string.Empty;
        int port = 3939;
        /// <summary>
        /// Starts at 2, inside the 1..3 range the setter enforces.
        /// </summary>
        int transaqLoggingLevel = 2;
        #endregion

        #region Ctor
        public TransaqConnectionParams()
        {
            // This setter doesn't call UpdateParams, so the connector keeps its own defaults until
            // a setter or GetDataFeedConnector runs.
            ConnectOnStartUp = false;
        }
        #endregion

        #region Properties
        public int TransaqLoggingLevel
        {
            get { return transaqLoggingLevel; }
            set
            {
                // Clamps into 1..3: 5 becomes 3, and 0 becomes 1.
                transaqLoggingLevel = Math.Max(1, Math.Min(value, 3));
                UpdateParams();
            }
        }

        public TransaqConnectionType ConnectionType
        {
            get { return this.connectionType; }
            set
            {
                this.connectionType = value;
                UpdateParams();
            }
        }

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

        public int Port
        {
            get { return port; }
            set
            {
                port = value;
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
            get { return LookupString(-1879456570); }
        }

        public string ID
        {
            // The login doubles as the identifier; an empty login gives an empty ID.
            get { return Login; }
        }

        public bool IsDataFeedSource
        {
            get { return isDataSource; }
            set
            {
                // The connector is refreshed before the handlers run; they fire on every set, even
                // with an unchanged value.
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
                // Not copied to the connector; no UpdateParams call.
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

        public IDataFeedConnector GetDataFeedConnector()
        {
            // The data path is reassigned on each call, before the remaining settings are pushed.
            this.Connector.DataPath = SettingsStorage.GetDataPath(LookupString(-1879456570));
            this.UpdateParams();
            return this.Connector;
        }

        public void ShowConnectionWindow(Window owner, bool save)
        {
            var wnd = new TransaqConnectionWindow(this, save) { Owner = owner };
            wnd.ShowDialog();
        }
        #endregion

        #region Methods
        void UpdateParams()
        {
            // A null or empty host leaves the connector's previous Address unchanged. Every other
            // setting below is overwritten unconditionally.
            if (!string.IsNullOrEmpty(this.Host))
                this.Connector.Address = this.Host;

            this.Connector.ConnectionType = ConnectionType;
            this.Connector.Port = this.Port;
            this.Connector.Login = this.Login;
            this.Connector.Password = this.Password;
            // The clamped 1..3 value is cast directly to TransaqLogLevel. The next line's
            // LoggingLevel gets the LogLevel inherited from BaseConnectionParam instead.
            this.Connector.LogLevel = (TransaqLogLevel)this.TransaqLoggingLevel;
            this.Connector.MarketDataStreamEnabled = this.IsDataFeedSource;
            this.Connector.LoggingLevel = this.LogLevel;
        }
		#endregion
    }
}
