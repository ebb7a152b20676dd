/*
 * Keeps the settings for a FIX connector in dual mode, with separate order-routing and market-data
 * sessions, and mirrors them onto one FixConnector instance. Every setter stores its value and
 * calls UpdateParams. That method sets the connection mode, copies credentials, sender and target
 * IDs and the account, and splits OrdersHost and PriceHost into an address and port for each
 * session. GetDataFeedConnector refreshes the connector and returns the same instance each time.
 * Handlers attached through Connect are told when IsDataFeedSource is set, and
 * ShowConnectionWindow opens a modal TTSetting window on this object.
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
    public sealed class TTConnectionParams :
        BaseConnectionParam,
        IConnectionParams
    {
		#region Fields
        event Action<bool> isDataSourceChanged;
        /// <summary>
        /// Single connector for both sessions; never replaced, so GetDataFeedConnector always
        /// returns this instance.
        /// </summary>
        readonly FixConnector connector = new FixConnector();

        #region Orders connection
        string login = string.Empty;
        string password = string.Empty;
        string account = string.Empty;
		string ordersPassword = string.Empty;
		string pricePassword = string.Empty;
        /// <summary>
        /// Both host fields are expected as "address:port"; UpdateParams only uses them when they
        /// contain a colon.
        /// </summary>
        string ordersHost = string.Empty;
        string priceHost = string.Empty;
        string ordersSenderCompID = string.Empty;
        string priceSenderCompID = string.Empty;
        string ordersTargetCompID = string.Empty;
        string priceTargetCompID = string.Empty;
        #endregion

		bool isDataSource = true;
        bool connectOnStartUp;
        string connectionState = LookupString(-1879457724);
        #endregion

		#region Ctor
        public TTConnectionParams()
        {
            // The ConnectOnStartUp setter has no side effects, so the connector stays unconfigured
            // until a setter or GetDataFeedConnector runs.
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

        public string Account
        {
            get { return account; }
            set
            {
                account = value;
                UpdateParams();
            }
		}

		public string OrdersPassword
		{
			get { return ordersPassword; }
			set
			{
				ordersPassword = value;
				UpdateParams();
			}
		}

		public string PricePassword
		{
			get { return pricePassword; }
			set
			{
				pricePassword = value;
				UpdateParams();
			}
		}

		public string OrdersHost
        {
            get { return ordersHost; }
            set
            {
                ordersHost = value;
                UpdateParams();
            }
		}
		public string PriceHost
		{
			get { return priceHost; }
			set
			{
				priceHost = value;
				UpdateParams();
			}
		}
		public string OrdersSenderCompID
		{
			get { return ordersSenderCompID; }
			set
			{
				ordersSenderCompID = value;
				UpdateParams();
			}
		}
		public string PriceSenderCompID
		{
			get { return priceSenderCompID; }
			set
			{
				priceSenderCompID = value;
				UpdateParams();
			}
		}

		public string OrdersTargetCompID
		{
			get { return ordersTargetCompID; }
			set
			{
				ordersTargetCompID = value;
				UpdateParams();
			}
		}

		public string PriceTargetCompID
		{
			get { return priceTargetCompID; }
			set
			{
				priceTargetCompID = value;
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
            get { return LookupString(-1879456520); }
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
                // The connector is refreshed before handlers run, and they fire on every set, even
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
                // Kept only on this object; it is not copied to the connector.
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
            // Login and Password are copied only when non-empty, so clearing them keeps the
            // earlier values. The ID and account assignments below are copied unconditionally,
            // including empty strings.
            if (!string.IsNullOrEmpty(this.Password))
                connector.Password = this.Password;
            if (!string.IsNullOrEmpty(this.Login))
                connector.Login = this.Login;
            // Dual mode is reasserted on every call.
            connector.ConnecionType = FixConnecionType.Dual;

            connector.MarketDataStreamEnabled = this.IsDataFeedSource;
            // SenderId is taken from the orders sender ID. The two target IDs go to separate
            // connector fields, one for orders and one for market data.
            connector.SenderId = this.OrdersSenderCompID;
            connector.TargetExecutor = this.OrdersTargetCompID;
            connector.TargetMarketData = this.PriceTargetCompID;
            connector.PortfolioName = this.Account;

            // Always on in dual mode. IsDataFeedSource separately controls MarketDataStreamEnabled
            // above.
            connector.UseMarketDataConnection = true;
            connector.LoggingLevel = this.LogLevel;

            // "ord:9000" gives ExecutorAddress "ord" and ExecutorPort 9000. A value with no colon
            // changes neither the address nor the port, unlike the T4 params, where a bare host is
            // still used.
            if (!string.IsNullOrEmpty(OrdersHost))
            {
                var splittedExecutorHost = this.OrdersHost.IndexOf(':');
                if (splittedExecutorHost != -1)
                {
                    connector.ExecutorAddress = this.OrdersHost.Substring(0, splittedExecutorHost);
                    // A non-numeric or out-of-range port keeps the previous port.
                    if (int.TryParse(OrdersHost.Substring(splittedExecutorHost + 1), out var executorPort))
                        connector.ExecutorPort = executorPort;
                }
            }
            // The same split applies to the market-data session: "px:9100" gives MarketDataAddress
            // "px" and MarketDataPort 9100, and a non-numeric port keeps the previous one.
            if (!string.IsNullOrEmpty(PriceHost))
            {
                var splittedMarketDataHost = this.PriceHost.IndexOf(':');
                if (splittedMarketDataHost != -1)
                {
                    connector.MarketDataAddress = this.PriceHost.Substring(0, splittedMarketDataHost);
                    if (int.TryParse(PriceHost.Substring(splittedMarketDataHost + 1), out var marketDataPort))
                        connector.MarketDataPort = marketDataPort;
                }
            }
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            // A fresh object has never run UpdateParams, so this call is what first sets dual mode
            // and the session addresses.
            UpdateParams();
            return this.connector;
        }

        public void ShowConnectionWindow(Window owner, bool save)
        {
            // Blocks until the window closes; its edits reach the connector through the setters.
            var wnd = new TTSetting(this, save) { Owner = owner };
            wnd.ShowDialog();
        }
		#endregion
    }
}
