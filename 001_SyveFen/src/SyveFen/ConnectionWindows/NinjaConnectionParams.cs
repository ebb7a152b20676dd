using System;
using System.Windows;
using OBVENO.DataFeedsCore;
using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    /// <summary>
    /// Settings for the NinjaTrader add-on link; creates 022's NinjaConnector. It has no fields of its own.
    /// </summary>
    public sealed class NinjaConnectionParams : BaseConnectionParam, IConnectionParams
    {
        private readonly NinjaTraderConnector.NinjaConnector connector = new NinjaTraderConnector.NinjaConnector();
        private event Action<bool> FeedSourceChanged;
        private bool isDataFeedSource = true;

        public NinjaConnectionParams()
        {
            ConnectOnStartUp = false;
        }

        public void Connect(Action<bool> handler) { FeedSourceChanged += handler; }
        public void Disconnect(Action<bool> handler) { FeedSourceChanged -= handler; }
        public string Type { get { return "NinjaTrader"; } }
        public string ID { get { return Type; } }

        public bool IsDataFeedSource
        {
            get { return isDataFeedSource; }
            set
            {
                isDataFeedSource = value;
                connector.MarketDataStreamEnabled = value;
                FeedSourceChanged?.Invoke(isDataFeedSource);
            }
        }

        public bool ConnectOnStartUp { get; set; }
        public string ConnectionState { get; set; } = ResourceStrings.LookupString(-1879457724);

        public IDataFeedConnector GetDataFeedConnector()
        {
            connector.MarketDataStreamEnabled = IsDataFeedSource;
            connector.LoggingLevel = LogLevel;
            return connector;
        }

        public void ShowConnectionWindow(Window owner, bool isnew)
        {
            var winCon = new ConnectWindow { Owner = owner };
            winCon.ShowDialog();
        }
    }
}
