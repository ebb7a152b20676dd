/*
 * Holds login, password and one host string for a CQG connection and pushes them into a single
 * connector kept for this instance's lifetime. Every setter calls ApplyParams, and
 * GetDataFeedConnector applies again before returning that same connector, so it reflects the
 * current values. The inherited LogLevel is only copied across during such an apply. Connect and
 * Disconnect add and remove handlers that are told when the data feed source flag changes.
 */
using System;
using System.Windows;

using OBVENO.CqgConnector;
using OBVENO.DataFeedsCore;

using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    public sealed class CQGConnectionParams : BaseConnectionParam, IConnectionParams
    {
        private readonly CqgConnector connector = new CqgConnector();
        private string login = String.Empty;
        private string password = String.Empty;
        private string host = String.Empty;
        private event Action<bool> FeedSourceChanged;
        private bool connectOnStartUp;
        private bool isDataFeedSource = true;
        private string connectionState = ResourceStrings.LookupString(-1879457724);

        public CQGConnectionParams()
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

        public string Host
        {
            get { return host; }
            set
            {
                host = value;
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
            get { return ResourceStrings.LookupString(-1879456840); }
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
                // Invoked after ApplyParams, so subscribers see the stream flag already set on the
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
        /// An empty login or password leaves the connector's earlier value untouched.
        /// </summary>
        private void ApplyParams()
        {
            if (!String.IsNullOrEmpty(Password))
                connector.Password = Password;

            if (!String.IsNullOrEmpty(Login))
                connector.Login = Login;

            if (!String.IsNullOrEmpty(Host))
            {
                // With a colon, "srv:7000" gives address "srv" and port 7000, and a port that does
                // not parse keeps the old one; without a colon the whole string becomes the
                // address.
                var indServ = Host.IndexOf(':');

                if (indServ != -1)
                {
                    connector.Address = Host.Substring(0, indServ);
                    if (int.TryParse(Host.Substring(indServ + 1), out var port))
                        connector.Port = port;
                }
                else
                    connector.Address = Host;
            }

            connector.MarketDataStreamEnabled = IsDataFeedSource;
            // Reconnection period and logging level are written on every apply, so a LogLevel
            // change made after the last setter takes effect at the next GetDataFeedConnector
            // call.
            connector.ReconnectionTimer.Period = TimeSpan.FromSeconds(10);
            connector.LoggingLevel = LogLevel;
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            ApplyParams();

            return connector;
        }

        public void ShowConnectionWindow(Window owner, bool isnew)
        {
            // Modal: returns only after the window closes.
            var winCon = new CQGConnectionWindow(this, isnew) { Owner = owner };
            winCon.ShowDialog();
        }
    }
}
