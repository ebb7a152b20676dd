/*
 * Stores host, port, credentials and two FIX target names for a FIX connection and copies them
 * into one connector kept for this instance's lifetime. Each setter stores its value and then
 * calls ApplyParams. GetDataFeedConnector applies once more and returns that same connector, which
 * is how the default host, port and targets reach it when no setter has run since construction.
 * Connect and Disconnect manage the handlers told about data feed source changes.
 */
using System;
using System.Windows;

using OBVENO.DataFeedsCore;
using OBVENO.FixConnector;

using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    public sealed class FixConnectionParams : IConnectionParams
    {
        private readonly FixConnector connector = new FixConnector();
        /// <summary>
        /// Default port; Host and the two targets also start from resource strings.
        /// </summary>
        private int port = 5001;
        private string host = ResourceStrings.LookupString(-1879455843);
        private string login = String.Empty;
        private string password = String.Empty;
        private string targetExecutor = ResourceStrings.LookupString(-1879455859);
        private string targetMarketData = ResourceStrings.LookupString(-1879455878);
        private event Action<bool> FeedSourceChanged;
        private bool connectOnStartUp;
        private bool isDataFeedSource = true; 
        private string connectionState = ResourceStrings.LookupString(-1879457724);

        public FixConnectionParams()
        {
            ConnectOnStartUp = false;
        }

        public string TargetExecutor
        {
            get { return targetExecutor; }
            set
            {
                targetExecutor = value;
                ApplyParams();
            }
        }

        public string TargetMarketData
        {
            get { return targetMarketData; }
            set
            {
                targetMarketData = value;
                ApplyParams();
            }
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

        public int Port
        {
            get { return port; }
            set
            {
                port = value;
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
            get { return ResourceStrings.LookupString(-1879455915); }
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
                // Fires after ApplyParams, so subscribers see the updated stream flag on the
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
        /// Only Host is guarded against empty; port, login, password and both targets are copied as
        /// they stand, so clearing Login here clears it on the connector too. Host is passed whole,
        /// with no host:port split, since the port has its own property.
        /// </summary>
        private void ApplyParams()
        {
            if (!String.IsNullOrEmpty(Host))
                connector.Address = Host;

            connector.Port = Port;
            connector.Login = Login;
            connector.Password = Password;
            connector.TargetExecutor = TargetExecutor;
            connector.TargetMarketData = TargetMarketData;
            connector.MarketDataStreamEnabled = IsDataFeedSource;
        }

        /// <summary>
        /// Returns the same instance each call, so callers share one connector and later setter
        /// changes reach it.
        /// </summary>
        public IDataFeedConnector GetDataFeedConnector()
        {
            ApplyParams();

            return connector;
        }

        public void ShowConnectionWindow(Window owner, bool isnew)
        {
            // The window edits this instance through the setters, and ShowDialog blocks until it
            // closes.
            var winCon = new FixConnectionWindow(this, isnew) { Owner = owner };
            winCon.ShowDialog();
        }
    }
}
