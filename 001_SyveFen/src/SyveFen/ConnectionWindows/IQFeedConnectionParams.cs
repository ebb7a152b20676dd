using System;
using System.Windows;
using OBVENO.DataFeedsCore;
using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    /// <summary>
    /// Settings for an IQFeed connection; creates 020's IQFeedConnector (IQConnect on this machine).
    /// </summary>
    public sealed class IQFeedConnectionParams : BaseConnectionParam, IConnectionParams
    {
        private readonly global::IQFeedConnector.IQFeedConnector connector = new global::IQFeedConnector.IQFeedConnector();
        private event Action<bool> FeedSourceChanged;
        private string login = String.Empty;
        private string password = String.Empty;
        private bool isDataFeedSource = true;

        public IQFeedConnectionParams()
        {
            ConnectOnStartUp = false;
        }

        public string Login { get { return login; } set { login = value; ApplyParams(); } }
        public string Password { get { return password; } set { password = value; ApplyParams(); } }

        public void Connect(Action<bool> handler) { FeedSourceChanged += handler; }
        public void Disconnect(Action<bool> handler) { FeedSourceChanged -= handler; }
        public string Type { get { return "IQFeed"; } }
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
            connector.Login = Login ?? String.Empty;
            connector.Password = Password ?? String.Empty;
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
            var winCon = new IQFeedLoginWindow(this, isnew) { Owner = owner };
            winCon.ShowDialog();
        }
    }
}
