using System;
using System.Windows;
using OBVENO.DataFeedsCore;
using OBVENO.OecConnector;
using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    /// <summary>
    /// Settings for an OEC (GAIN Futures) connection; creates 008's OecConnector.
    /// </summary>
    public sealed class OECConnectionParams : BaseConnectionParam, IConnectionParams
    {
        private readonly OecConnector connector = new OecConnector();
        private event Action<bool> FeedSourceChanged;
        private string login = String.Empty;
        private string password = String.Empty;
        private OecConnector.OecAccountType accountType;
        private bool isDataFeedSource = true;

        public OECConnectionParams()
        {
            ConnectOnStartUp = false;
        }

        public string Login { get { return login; } set { login = value; ApplyParams(); } }
        public string Password { get { return password; } set { password = value; ApplyParams(); } }
        public OecConnector.OecAccountType AccountType { get { return accountType; } set { accountType = value; ApplyParams(); } }
        /// <summary>Server host; empty keeps the account type's host.</summary>
        public string Host { get; set; }

        public void Connect(Action<bool> handler) { FeedSourceChanged += handler; }
        public void Disconnect(Action<bool> handler) { FeedSourceChanged -= handler; }
        public string Type { get { return "OEC"; } }
        public string ID { get { return Login; } }

        public bool IsDataFeedSource
        {
            get { return isDataFeedSource; }
            set
            {
                isDataFeedSource = value;
                ApplyParams();
                FeedSourceChanged?.Invoke(isDataFeedSource);
            }
        }

        public bool ConnectOnStartUp { get; set; }
        public string ConnectionState { get; set; } = ResourceStrings.LookupString(-1879457724);

        private void ApplyParams()
        {
            if (!String.IsNullOrEmpty(Password))
                connector.Password = Password;
            if (!String.IsNullOrEmpty(Login))
                connector.Login = Login;
            connector.AccountType = AccountType;
            connector.Host = Host;
            connector.MarketDataStreamEnabled = IsDataFeedSource;
            connector.LoggingLevel = LogLevel;
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            ApplyParams();
            return connector;
        }

        public void ShowConnectionWindow(Window owner, bool isnew)
        {
            var winCon = new OecConnectionWindow(this, isnew) { Owner = owner };
            winCon.ShowDialog();
        }
    }
}
