using System;
using System.Linq;
using System.Windows;
using OBVENO.DataFeedsCore;
using OBVENO.PlazaConnector.Schemas;
using ChartWindows;

namespace SyveFen.ConnectionWindows
{
    /// <summary>
    /// Settings for a Plaza II (CGate) connection; creates 009's PlazaConnector.
    /// </summary>
    public sealed class PlazaConnectionParams : BaseConnectionParam, IConnectionParams
    {
        private readonly OBVENO.PlazaConnector.PlazaConnector connector = new OBVENO.PlazaConnector.PlazaConnector();
        private event Action<bool> FeedSourceChanged;
        private bool isDataFeedSource = true;

        public PlazaConnectionParams()
        {
            ConnectOnStartUp = false;
        }

        public string AppName { get; set; } = "OBVENO";
        public string Address { get; set; } = "p2tcp://127.0.0.1:4001;";
        public string Login { get; set; } = String.Empty;
        public string Password { get; set; } = String.Empty;
        public string RouterPassword { get; set; } = String.Empty;
        /// <summary>Router servers, "host:port" separated by commas, semicolons or spaces.</summary>
        public string Servers { get; set; } = "127.0.0.1:4001";
        /// <summary>Aggregated book depth of FORTS: 5, 20 or 50.</summary>
        public int Fortsdepth { get; set; } = 5;
        public bool OnlySystem { get; set; } = true;
        public bool UseOrderLog { get; set; }
        public bool IntegratedRouter { get; set; }
        public bool UseMicex { get; set; }
        public bool UseTransactions { get; set; } = true;

        public void Connect(Action<bool> handler) { FeedSourceChanged += handler; }
        public void Disconnect(Action<bool> handler) { FeedSourceChanged -= handler; }
        public string Type { get { return "PLAZA"; } }
        public string ID { get { return Login; } }

        public bool IsDataFeedSource
        {
            get { return isDataFeedSource; }
            set
            {
                isDataFeedSource = value;
                FeedSourceChanged?.Invoke(isDataFeedSource);
            }
        }

        public bool ConnectOnStartUp { get; set; }
        public string ConnectionState { get; set; } = ResourceStrings.LookupString(-1879457724);

        public IDataFeedConnector GetDataFeedConnector()
        {
            connector.AppName = AppName;
            if (!String.IsNullOrEmpty(Address))
                connector.Address = Address;
            connector.Login = Login;
            // The integrated router logs in with the router password, a direct gateway with the local one.
            connector.LocalPassword = IntegratedRouter ? RouterPassword : Password;
            connector.UseRouter = IntegratedRouter;
            connector.ServerAddresses = (Servers ?? String.Empty).Split(new[] { ',', ';', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            connector.FutAggrType = Fortsdepth == 50 ? SchemeType.FutAggr50 : Fortsdepth == 20 ? SchemeType.FutAggr20 : SchemeType.FutAggr5;
            connector.OnlySystemTrades = OnlySystem;
            connector.UseOrderLog = UseOrderLog;
            connector.UseMicex = UseMicex;
            connector.UseTransactions = UseTransactions;
            connector.MarketDataStreamEnabled = IsDataFeedSource;
            connector.LoggingLevel = LogLevel;
            return connector;
        }

        public void ShowConnectionWindow(Window owner, bool isnew)
        {
            var winCon = new ConnectionSettingsWindow(this, isnew) { Owner = owner };
            winCon.ShowDialog();
        }
    }
}
