/*
 * Describes a demo connection backed by an SBE connector with a fixed port and a host taken from a
 * resource string. Setters call ApplyParams, and GetDataFeedConnector applies again before
 * returning the one connector kept for this instance. Credentials pushed to the connector come
 * from AppSession rather than from this object's Login and Password, which still supply the ID.
 */
using System;
using System.Windows;

using OBVENO.DataFeedsCore;
using OBVENO.SbeConnector;

using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    public sealed class DemoParams : IConnectionParams
    {
        private readonly SbeConnector connector = new SbeConnector();
        private int port = 27564;
        private string host = ResourceStrings.LookupString(-1879455809);
        private string login = String.Empty;
        private string password = String.Empty;
        private event Action<bool> FeedSourceChanged;
        private bool connectOnStartUp;
        private bool isDataFeedSource = true;
        private string connectionState = ResourceStrings.LookupString(-1879457724);

        public DemoParams()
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

        /// <summary>
        /// The setter discards its value, so Port always reads 27564.
        /// </summary>
        public int Port
        {
            get { return port; }
            set { }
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
            get { return ResourceStrings.LookupString(-1879455828); }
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
                // Handlers are told after ApplyParams has run.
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
        /// The host is skipped only when empty; port, AppSession credentials and a false stream
        /// flag are written each time, so changing IsDataFeedSource fires FeedSourceChanged but
        /// never enables market data on this connector.
        /// </summary>
        private void ApplyParams()
        {
            if (!String.IsNullOrEmpty(host))
                connector.Address = host;

            connector.Port = Port;
            connector.Login = AppSession.Login;
            connector.Password = AppSession.Password;
            connector.MarketDataStreamEnabled = false;
        }

        public IDataFeedConnector GetDataFeedConnector()
        {
            ApplyParams();
            
            return connector;
        }

        public void ShowConnectionWindow(Window owner, bool isnew)
        {
            // Opens a connection choice window rather than a login form; ShowDialog returns when
            // it closes.
            var winCon = new ConnectionChoiceWindow(this, isnew) { Owner = owner };
            winCon.ShowDialog();
        }
    }
}
