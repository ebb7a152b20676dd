/*
 * Keeps a short-lived set of big trades and continuously redraws the chart panel hosted in this
 * window. Each trade is paired with a marker that holds the trade's arrival time and a random
 * position within the panel. On every batch from the instrument's big-trade event, markers older
 * than MaxAgeSeconds are dropped before the new trades are added. A pool-thread loop asks the UI
 * thread to refresh the panel until the window closes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Types;


namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for BigTradesWindow.xaml
    /// </summary>
    public partial class BigTradesWindow : Window
    {
        public SyncDictionary<BigTrade, TradeMarker> ActiveTrades
            = new SyncDictionary<BigTrade, TradeMarker>();

        public int MaxAgeSeconds = 5;
        public int DotRadius = 2;
        private readonly ChartHost _tapePanelControl;
        private readonly Random r = new Random();
        private SyveFen.Instrument instrument;
        private volatile bool _closed;

        public BigTradesWindow(SyveFen.Instrument instrument)
        {
            this.instrument = instrument;
            this.instrument.OnNewBigTrades += (i) =>
            {
                // Markers are aged by their own arrival time. With MaxAgeSeconds at 5, a marker
                // added 6 seconds before a batch is removed and one added 4 seconds before it
                // stays.
                var old = this.ActiveTrades.Where(x => x.Value.Time < DateTime.Now.AddSeconds(-this.MaxAgeSeconds)).ToList();

                foreach (var b in old.Select(x => x.Key).ToList())
                {
                    this.ActiveTrades.Remove(b);
                }
                foreach (var trade in i)
                {
                    // The position is drawn from 0 up to, but not including, the panel's current
                    // Width and Height.
                    this.ActiveTrades.Add(trade,  new TradeMarker() { Time = DateTime.Now, X = r.Next(_tapePanelControl.Width), Y = r.Next(_tapePanelControl.Height) });
                }
            };
                InitializeComponent();
            _tapePanelControl = new ChartHost(this);
            FormsHost.Child = _tapePanelControl;
            // Redraws run on a pool thread until the window closes, requesting a panel refresh on the UI thread
            // about every 50 ms.
            Closed += (s, e) => _closed = true;
            ThreadPool.QueueUserWorkItem(RefreshTape); 
        }

        void RefreshTape(object o)
        {
            while (!_closed)
            {
                Thread.Sleep(50);
                // `_closed` is checked again on the UI thread, so a refresh queued just before the
                // window closed is skipped.
                Dispatcher.GuiAsync(() => { if (!_closed) _tapePanelControl.Refresh(); });
            }
        }
    }
}
