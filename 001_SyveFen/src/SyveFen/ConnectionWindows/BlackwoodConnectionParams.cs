/*
 * Keeps the login, password and two host:port strings for one Blackwood connection and mirrors
 * them into a single connector object that lives as long as this instance. Each setter stores its
 * value and then calls ApplyParams, so the connector stays in step as a login window edits the
 * fields. GetDataFeedConnector sets the data path, applies everything once more and hands out that
 * same connector. Callers that care about the market data stream switching on or off subscribe
 * through Connect and leave through Disconnect.
 */
using System;
using System.Windows;

using OBVENO.BlackwoodConnector;
using OBVENO.DataFeedsCore;

using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    public sealed class BlackwoodConnectionParams : IConnectionParams
    {
        /// <summary>
        /// Created once and returned by every GetDataFeedConnector call, so settings applied later
        /// still reach a connector a caller already holds.
        /// </summary>
        private readonly BlackwoodConnector connector = new BlackwoodConnector();
        private string login = String.Empty;
        private string password = String.Empty;
        private string host = String.Empty;
        private string priceHost = String.Empty;
        private event Action<bool> FeedSourceChanged;
        private bool connectOnStartUp;
        private bool isDataFeedSource = true;
        private string connectionState = ResourceStrings.LookupString(-1879457724);

        public BlackwoodConnectionParams()
        {
            ConnectOnStartUp = false;
        }

        public string Login
        {
            get { return login; }
            set
            {
                login = value;
                ApplyParams();
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                ApplyParams();
            }
        }

        public string OrdersHost
        {
            get { return host; }
            set
            {
                host = value;
                ApplyParams();
            }
        }

        public string PriceHost
        {
            get { return priceHost; }
            set
            {
                priceHost = value;
                ApplyParams();
            }
        }

        public void Connect(Action<bool> handler)
        {
            FeedSourceChanged += handler;
        }

        public void Disconnect(Action<bool> handler)
        {
            FeedSourceChanged -= handler;
        }

        public string Type
        {
            get { return ResourceStrings.LookupString(-1879457743); }
        }

        public string ID
        {
            get { return Login; }
        }

        public bool IsDataFeedSource
        {
            get { return isDataFeedSource; }
            set
            {
                isDataFeedSource = value;
                ApplyParams();
                // Raised after ApplyParams, so handlers already see the new stream setting on the
                // connector.
                FeedSourceChanged?.Invoke(isDataFeedSource);
            }
        }

        public bool ConnectOnStartUp
        {
            get { return connectOnStartUp; }
            set { connectOnStartUp = value; }
        }

        public string ConnectionState
        {
            get => connectionState;
            set { connectionState = value; }
        }

        /// <summary>
        /// Copies only non-empty credentials and hosts, so clearing a field here leaves the
        /// connector's earlier value in place; the stream flag is copied every time.
        /// </summary>
        private void ApplyParams()
        {
            if (!String.IsNullOrEmpty(Password))
                connector.Password = Password;

            if (!String.IsNullOrEmpty(Login))
                connector.Login = Login;

            connector.MarketDataStreamEnabled = IsDataFeedSource;

            if (!String.IsNullOrEmpty(OrdersHost))
            {
                // Splits at the first colon: "srv:4000" gives address "srv" and port 4000, while
                // "a:b:1" gives address "a" and fails to parse "b:1", keeping the old port. A
                // value without a colon changes neither address nor port.
                var indServ = OrdersHost.IndexOf(':');

                if (indServ != -1)
                {
                    connector.OrderAddress = OrdersHost.Substring(0, indServ);
                    // A non-numeric port, such as "host:abc", keeps the previous port.
                    if (int.TryParse(OrdersHost.Substring(indServ + 1), out var orderPort))
                        connector.OrderPort = orderPort;
                }
            }

            if (!String.IsNullOrEmpty(PriceHost))
            {
                var indIndAcc = PriceHost.IndexOf(':');

                if (indIndAcc != -1)
                {
                    // Same split as the orders host, feeding the price address and port instead.
                    connector.Address = PriceHost.Substring(0, indIndAcc);
                    if (int.TryParse(PriceHost.Substring(indIndAcc + 1), out var port))
                        connector.Port = port;
                }
            }
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            // The data path is set before ApplyParams, so the connector is complete when it is
            // handed out.
            connector.DataPath = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879457756));
            ApplyParams();

            return connector;
        }

        public void ShowConnectionWindow(Window owner, bool isnew)
        {
            // ShowDialog blocks until the window closes; the window gets this instance, so its
            // edits run through the setters above.
            var winCon = new BlackwoodLoginWindow(this, isnew) { Owner = owner };
            winCon.ShowDialog();
        }
    }
}
