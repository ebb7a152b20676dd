using System;
using System.Windows;
using OBVENO.DataFeedsCore;
using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    /// <summary>
    /// Settings for an Interactive Brokers (TWS/Gateway) connection; creates 019's IBConnector.
    /// </summary>
    public sealed class IBConnectionParams : BaseConnectionParam, IConnectionParams
    {
        private readonly global::IBConnector.IBConnector connector = new global::IBConnector.IBConnector();
        private event Action<bool> FeedSourceChanged;
        private string host = "127.0.0.1";
        private int port = 7496;
        private int clientId = 1;
        private bool isDataFeedSource = true;

        public IBConnectionParams()
        {
            ConnectOnStartUp = false;
        }

        public string Host { get { return host; } set { host = value; ApplyParams(); } }
        public int Port { get { return port; } set { port = value; ApplyParams(); } }
        public int ClientID { get { return clientId; } set { clientId = value; ApplyParams(); } }

        public void Connect(Action<bool> handler) { FeedSourceChanged += handler; }
        public void Disconnect(Action<bool> handler) { FeedSourceChanged -= handler; }
        public string Type { get { return "IB"; } }
        public string ID { get { return Host + ":" + Port + ":" + ClientID; } }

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
            if (!String.IsNullOrEmpty(Host))
                connector.Host = Host;
            connector.Port = Port;
            connector.ClientId = ClientID;
            connector.MarketDataStreamEnabled = IsDataFeedSource;
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            ApplyParams();
            return connector;
        }

        public void ShowConnectionWindow(Window owner, bool isnew)
        {
            var winCon = new ConnectionDialog(this, isnew) { Owner = owner };
            winCon.ShowDialog();
        }
    }
}
