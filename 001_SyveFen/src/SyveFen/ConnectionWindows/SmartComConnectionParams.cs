/*
 * Holds the connection settings for a SmartCOMConnector and keeps one connector instance in step
 * with them. Every connection property setter stores its value and then calls UpdateParams, which
 * copies the whole set onto the connector. GetDataFeedConnector sets the connector's data path,
 * pushes the settings once more and returns that same instance, so callers hold the object that
 * tracks later edits. Handlers attached through Connect are told when IsDataFeedSource is set,
 * after the connector has already been updated. ShowConnectionWindow opens a modal editor bound to
 * this object.
 */
using OBVENO.DataFeedsCore;
using System;
using System.Linq;
using System.Windows;
using OBVENO.SmartCOMConnector;
using ChartWindows;
using static SettingsStorage;
using static ResourceStrings;


namespace SyveFen.ConnectionWindows
{
    public sealed class SmartComConnectionParams :
        BaseConnectionParam,
        IConnectionParams
    {
		#region Fields
        /// <summary>
        /// Raised only from the IsDataFeedSource setter; handlers are added and removed through
        /// Connect and Disconnect.
        /// </summary>
        event Action<bool> isDataSourceChanged;
        /// <summary>
        /// Created once per params object and never replaced, so every call to GetDataFeedConnector
        /// returns this same instance.
        /// </summary>
        readonly SmartCOMConnector connector = new SmartCOMConnector();
        /// <summary>
        /// The initial state and host text both come from the resource string table.
        /// </summary>
        string connectionState = LookupString(-1879457724);
        string host = LookupString(-1879455095);
        bool isDataSource = true;
        bool connectOnStartUp;
        string login = string.Empty;
        string password = string.Empty;
        int port = 8443;
        /// <summary>
        /// Starts at 1, the low end of the range the LoggingLevel setter allows.
        /// </summary>
        int loggingLevel = 1;
        #endregion

        #region Ctor
        public SmartComConnectionParams()
        {
            // The ConnectOnStartUp setter has no side effects, so this only sets the flag and
            // leaves the connector alone.
            ConnectOnStartUp = false;
        }
        #endregion

        #region Properties
        public int LoggingLevel
        {
            get { return loggingLevel; }
            set
            {
                // Clamps into 1..6: 9 becomes 6, and 0 or a negative value becomes 1. Only the
                // clamped value reaches the connector.
                loggingLevel = Math.Max(1, Math.Min(value, 6));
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
            get { return LookupString(-1879456568); }
        }

        /// <summary>
        /// The login doubles as the identifier, so an empty login gives an empty ID.
        /// </summary>
        public string ID
        {
            get { return Login; }
        }

        public bool IsDataFeedSource
        {
            get { return isDataSource; }
            // The connector is updated before handlers run, so a handler that reads it sees the
            // new MarketDataStreamEnabled. Handlers run on every set, even when the value is
            // unchanged.
            set
            {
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
            // Unlike the connection properties, this setter doesn't call UpdateParams; the flag is
            // not copied to the connector.
            set
            {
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
            // The data path is reassigned on each call, before UpdateParams pushes the remaining
            // settings.
            this.connector.DataPath = SettingsStorage.GetDataPath(LookupString(-1879456568));
            this.UpdateParams();
            return this.connector;
        }

        public void ShowConnectionWindow(Window owner, bool save)
        {
            var wnd = new ConnectionWindow(this, save) { Owner = owner };
            // ShowDialog blocks until the window closes; edits made through the properties reach
            // the connector as they happen.
            wnd.ShowDialog();
        }
        #endregion

		#region Methods
        /// <summary>
        /// Called from each setter, so the connector never lags behind this object's settings.
        /// </summary>
        void UpdateParams()
        {
            // A null or empty host leaves the connector's previous Address in place rather than
            // clearing it.
            if (!string.IsNullOrEmpty(this.Host))
                this.connector.Address = Host;

            this.connector.Port = this.Port;
            this.connector.Login = this.Login;
            this.connector.Password = this.Password;
            // connector.LogLevel receives this class's clamped LoggingLevel (1..6), while
            // connector.LoggingLevel below receives the LogLevel inherited from
            // BaseConnectionParam.
            this.connector.LogLevel = this.LoggingLevel;
            this.connector.MarketDataStreamEnabled = this.IsDataFeedSource;
            this.connector.LoggingLevel = this.LogLevel;
        }
        #endregion
    }
}
