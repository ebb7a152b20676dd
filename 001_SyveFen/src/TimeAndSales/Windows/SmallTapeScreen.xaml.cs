/*
 * Shows big trades for one instrument in a spread tape window, one row per bid and ask level pair
 * the trades hit. Either constructor restores the window's bounds, settings and layout when saved
 * settings are given. It then requests the last 50 trades through a new subscription and hooks the
 * instrument's live big-trade event. It also starts the background thread that drains the shared
 * trade queue. The chart-hosted constructor also requests trades again whenever the chart's
 * visible range changes. ChangeInstrument moves the subscription and the live handler to another
 * instrument.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using OBVENO.Types;
using OBVENO.DataFeedsCore;
using SyveFen;
using SyveFen.Chartingg.ChartControl;

using ChartWindows;
using Instrument = ChartWindows.Instrument2;
namespace TimeAndSales.Windows
{
    public sealed partial class SpreadTapeWindow : Window, IChartHost, IInstrumentObserver, IChartEvents
    {
        public ObservableCollection<TapeRow> PrintsCollection
        {
            get { return prints; }
        }

        /// <summary>
        /// Background consumer running Worked: it waits on _printsWaiter and posts each drained
        /// batch to the dispatcher.
        /// </summary>
        readonly Thread workThread;
        /// <summary>
        /// Auto-reset and created signaled, so the worker's first WaitOne returns at once. Several
        /// Sets before one wait give a single wake, which loses nothing because the worker drains
        /// the whole queue.
        /// </summary>
        readonly EventWaitHandle _printsWaiter = new EventWaitHandle(true, EventResetMode.AutoReset);
        /// <summary>
        /// Static, so every SpreadTapeWindow shares this one lock and their EnqueueTrades calls run
        /// one at a time.
        /// </summary>
        private static readonly object _lockPrint = new object();
        private readonly ObservableCollection<TapeRow> prints = new ObservableCollection<TapeRow>();

        /// <summary>
        /// delta is the running net volume (buys minus sells) over all rows since the last
        /// UpdateHeader. between is the top row's volume that was neither buy nor sell.
        /// </summary>
        int delta = 0;
        int between = 0;

        public string priceFormat = String.Empty;

        /// <summary>
        /// This is the top row's level pair. bidMarketData gets a copy of each trade's PrevAsk and
        /// adds up buy volume. askMarketData gets PrevBid and adds up sell volume.
        /// </summary>
        private MarketData bidMarketData = new MarketData();
        private MarketData askMarketData = new MarketData();
        public Instrument Instrument;

        /// <summary>
        /// Trades waiting to be shown, from both feeds, guarded by lock(bigTrades); EnqueueTrades
        /// fills it and Worked empties it.
        /// </summary>
        readonly List<BigTrade> bigTrades = new List<BigTrade>();
        public bool isClosed = false;

        public TapeLimitSettings tapeSettings;

        readonly ChartWindow chartBox;

        /// <summary>
        /// holdUpdates drops live trades while a requested batch is being enqueued. receiveUpdates
        /// is false while a hosting chart shows a range that is not live. holdLast is the user's
        /// pause, which keeps trades queued instead of showing them.
        /// </summary>
        bool holdUpdates = false;
        bool receiveUpdates = true;
        bool holdLast = false;

        string layoutName = string.Empty;

        BigTradeSubscription handler;

        public SpreadTapeWindow(Instrument instrument, SpreadTapeWindowSettings spreadTapeWindow)
        {
            InitializeComponent();
            SetLayoutName(MainWindow.CurrentLayout);
            if (spreadTapeWindow == null)
            {
                tapeSettings = new TapeLimitSettings("Spread tape");
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                tapeSettings = spreadTapeWindow.settings;
                SetLayoutName(spreadTapeWindow.LayoutName);
                Left = spreadTapeWindow.Left;
                Top = spreadTapeWindow.Top;
                Width = spreadTapeWindow.Width;
                Height = spreadTapeWindow.Height;
            }
            Background = new SolidColorBrush(tapeSettings.BackGround);
            tapeSettings.OnPropertyChanging += OnSettingsChanged;
            printsListView.FontSize = tapeSettings.FontSize;
            this.Instrument = instrument;
            priceFormat = this.Instrument.PriceFormat;
            DataContext = this;
            UpdateHeader();
            // The subscription must exist before GetBigTrades, because the reply to the request
            // for the last 50 trades comes back under its receiver id.
            handler = new BigTradeSubscription(this.Instrument);
            handler.AddBigTradesHandler(NewBigTrades);
            this.Instrument.RequestBigTrades(50, handler.ReceiverId, 0, 0);

            // Live trades take their own path and are dropped while holdUpdates is set or the
            // chart range is not live.
            this.Instrument.AddBigTradesHandler(instrument_OnNewBigTrades);
            workThread = new Thread(Worked);
            // As a background thread it does not keep the process alive while blocked in WaitOne.
            workThread.IsBackground = true;
            workThread.Start();
            UpdateStatus();

            AppSession.GetFeedClient().AddConnectedHandler(delegate (bool e)
            {
                UpdateStatus();
            });
            UpdateVisibility();
        }

        public SpreadTapeWindow(ChartWindow chartBox, SpreadTapeWindowSettings spreadTapeWindow)
        {
            this.chartBox = chartBox;
            Instrument = chartBox.Chart.Data.Instrument;
            priceFormat = this.Instrument.PriceFormat;
            InitializeComponent();
            SetLayoutName(MainWindow.CurrentLayout);

            if (spreadTapeWindow == null)
            {
                this.tapeSettings = new TapeLimitSettings("Spread tape");
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.tapeSettings = spreadTapeWindow.settings;
                SetLayoutName(spreadTapeWindow.LayoutName);
                this.Left = spreadTapeWindow.Left;
                this.Top = spreadTapeWindow.Top;
                this.Width = spreadTapeWindow.Width;
                this.Height = spreadTapeWindow.Height;
            }
            this.Background = new SolidColorBrush(tapeSettings.BackGround);
            tapeSettings.OnPropertyChanging += OnSettingsChanged;
            printsListView.FontSize = tapeSettings.FontSize;

            UpdateHeader();
            this.DataContext = this;
            this.handler = new BigTradeSubscription(this.Instrument);
            handler.AddBigTradesHandler(NewBigTrades);

            // Each change of the chart's visible range requests that time span under the same
            // receiver id. The trades arrive through NewBigTrades, which clears and rebuilds the
            // rows.
            chartBox.Chart.Data.AddVisibleRangeHandler(delegate (DateTime from, DateTime to, bool isLive)
            {
                Instrument.RequestBigTrades(from, to, handler.ReceiverId, 0, 0);
                receiveUpdates = isLive;
            });

            this.Instrument.RequestBigTrades(50, handler.ReceiverId, 0, 0);

            this.Instrument.AddBigTradesHandler(instrument_OnNewBigTrades);
            workThread = new Thread(Worked);
            workThread.IsBackground = true;
            workThread.Start();
            AppSession.GetFeedClient().AddConnectedHandler(delegate (bool e)
            {
                UpdateStatus();
            });
            UpdateStatus();
        }

        public string GetLayoutName()
        {
            return layoutName;
        }

        public void SetLayoutName(string name)
        {
            layoutName = name;
        }

        public void UpdateVisibility()
        {
            // A window belongs to one layout; switching layouts hides it rather than closing it,
            // so its subscriptions and rows stay.
            if (GetLayoutName() != MainWindow.CurrentLayout)
            {
                ShowInTaskbar = false;
                Hide();
                return;
            }
            ShowInTaskbar = true;
            Show();
        }

        public void ApplyLayout(string name)
        {
            SetLayoutName(name);
            UpdateVisibility();
        }

        public string FormatPrice(double price)
        {
            // price arrives in ticks and is scaled by TickSize first.
            double value = price * Instrument.TickSize;

            // For bonds the result is the whole part, a space, and the fraction times 320
            // truncated, padded to two digits. Example: 105.25 gives "105 80", and 105.03 gives
            // "105 09".
            if (Instrument.IsUSBond)
            {
                double quater = System.Math.Truncate(value);
                double z = System.Math.Truncate((value - quater) * 320);
                string returnValue = (System.Math.Truncate(value).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + z.ToString("00", System.Globalization.CultureInfo.InvariantCulture));
                return returnValue;
            }

            return string.Format(Instrument.PriceFormat, value);
        }

        public void UpdateInstrument(Instrument instrument, bool reconnected) => ChangeInstrument(instrument, reconnected);

        public void ChangeInstrument(Instrument instrument, bool update)
        {
            // Removal failures are ignored so the switch always continues.
            try
            {
                handler.RemoveBigTradesHandler(NewBigTrades);
            }
            catch
            {
            }
            try
            {
                Instrument.RemoveBigTradesHandler(instrument_OnNewBigTrades);
            }
            catch
            {
            }
            // A new subscription gives the new instrument's 50-trade batch its own receiver id;
            // UpdateHeader queues the clearing of rows and delta ahead of it.
            Instrument = instrument;
            priceFormat = Instrument.PriceFormat;
            UpdateHeader();
            handler = new BigTradeSubscription(Instrument);
            handler.AddBigTradesHandler(NewBigTrades);
            Instrument.RequestBigTrades(50, handler.ReceiverId, 0, 0);
            Instrument.AddBigTradesHandler(instrument_OnNewBigTrades);
        }
    }
}
