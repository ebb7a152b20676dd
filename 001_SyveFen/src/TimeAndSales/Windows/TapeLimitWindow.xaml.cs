/*
 * Shows a live tape of big trades for one instrument, with each trade as two rows: the best bid
 * and ask just before it and the state just after it. The constructor and resubscribe attach two
 * handlers. A subscription handler receives a history batch and reloads the list. The instrument
 * handler receives live batches. Both funnel into HandleNewLogDataMT, which does all its work on
 * the UI dispatcher. It keeps the previous trade as a baseline and running buy and sell totals,
 * and inserts new rows at the top of PrintsCollection.
 */
namespace TimeAndSales.Windows
{
    using ChartWindows;
    using SyveFen;
    using OBVENO.Indicators;
    using OBVENO.Types;
    using OBVENO.DataFeedsCore;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;

    public sealed partial class BigTradeTapeWindow : Window, IChartHost, IInstrumentObserver, IChartEvents
    {
        public TapeLimitSettings Settings;
        /// <summary>
        /// Subscription that receives history batches; a new one replaces it every time the
        /// instrument changes.
        /// </summary>
        private BigTradeSubscription bookView;
        public Instrument2 CurrentInstrument;
        private string _appName = MainWindow.CurrentLayout;
        public string PriceFormat = string.Empty;
        public bool IsClosing;
        /// <summary>
        /// Set only while a history batch is being queued, so live batches that arrive during that
        /// window are dropped.
        /// </summary>
        private bool PauseEvents;
        /// <summary>
        /// Last processed trade; its after-trade bid and ask are compared with the next trade's
        /// before-trade bid and ask.
        /// </summary>
        private BigTrade baseBigTrade;
        /// <summary>
        /// Running volume at the current best bid; it restarts at the new level's volume whenever
        /// the bid price moves.
        /// </summary>
        private int BidSum;
        private int AskSum;
        /// <summary>
        /// Cumulative sell and buy volume since the bid, or ask for buys, last changed price; it is
        /// shown in Result and reset to zero.
        /// </summary>
        private int SellsSum;
        private int BuysSum;
        /// <summary>
        /// Toggled by the pause button; while set, incoming trades pile up in inputData and are all
        /// processed on the next batch after resuming.
        /// </summary>
        private bool isPaused;
        private readonly ObservableCollection<SyveFen.TapeLimit.LimitTapeContent> prints = new ObservableCollection<SyveFen.TapeLimit.LimitTapeContent>();
        /// <summary>
        /// Buffer of trades not yet turned into rows; also serves as the lock object.
        /// </summary>
        private List<BigTrade> inputData = new List<BigTrade>();

        /// <summary>
        /// With no linked settings the window starts fresh, bound to the current layout; otherwise
        /// it takes the settings object, layout, position, size and column widths from the captured
        /// settings.
        /// </summary>
        public BigTradeTapeWindow(Instrument2 inst, LimitTapeWindowSettings linked_settings)
        {
            InitializeComponent();
            Icon = (ImageSource)MainWindow.LoadIconFrame();
            SetLayoutName(MainWindow.CurrentLayout);
            SyveFen.TapeLimitSettings tapeLimitSettings;

            if (linked_settings == null) //если это просто новое окно то 
            {
                tapeLimitSettings = new TapeLimitSettings(String.Empty);
                tapeLimitSettings.LayoutName = GetLayoutName();
                this.Settings = tapeLimitSettings;
            }
            else
            {   //Это копия окна, поэтому наследуем настройки
                // Manual startup location is needed, or the copied Left and Top would be ignored.
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Settings = linked_settings.settings;
                SetLayoutName(linked_settings.LayoutName);
                this.Left = linked_settings.Left;
                this.Top = linked_settings.Top;
                this.Width = linked_settings.Width;
                this.Height = linked_settings.Height;
                this.TimeColumn.Width = linked_settings.time;
                this.BidColumn.Width = linked_settings.bid;
                this.AskColumn.Width = linked_settings.ask;
                this.SizesColumn.Width = linked_settings.sizes;
                this.DBidColumn.Width = linked_settings.dbid;
                this.DAskColumn.Width = linked_settings.dask;
                this.ResultColumn.Width = linked_settings.result;
            }

            this.Background = new SolidColorBrush(Settings.BackGround);

            // Settings changes can come from the settings window, so the refresh of rows,
            // background and font size is posted to this window's dispatcher.
            Settings.OnPropertyChanging += () => Dispatcher.BeginInvoke(new Action(() =>
            {
                TradesListView.Items.Refresh();
                this.Background = new SolidColorBrush(Settings.BackGround);
                TradesListView.FontSize = Settings.FontSize;
            }),
            new object[0]);


            this.CurrentInstrument = inst;
            this.PriceFormat = this.CurrentInstrument.PriceFormat;
            this.DataContext = (object)this;
            // Reload is posted to the dispatcher, so the title and clear run after the constructor
            // finishes, before any queued trade batches.
            this.Reload();

            // History arrives through the subscription's receiver id and live trades through the
            // instrument handler; both must be attached for the tape to fill.
            bookView = new BigTradeSubscription(CurrentInstrument);
            bookView.AddBigTradesHandler(HandleBigTradesHistory);
            CurrentInstrument.RequestBigTrades(50, bookView.ReceiverId, 0, 0);
            CurrentInstrument.AddBigTradesHandler(HandleNewBigTrades);

            this.TradesListView.FontSize = this.Settings.FontSize;
            this.Refreshit();

            // The status image is re-evaluated whenever a feed connector is added or removed.
            AppSession.GetFeedClient().AddConnectorAddedHandler(_ => Refreshit());
            AppSession.GetFeedClient().AddConnectorRemovedHandler(_ => Refreshit());
        }

        public ObservableCollection<SyveFen.TapeLimit.LimitTapeContent> PrintsCollection
        {
            get =>
                this.prints;
        }

        public void UpdateInstrument(Instrument2 inst, bool reconnected) => resubscribe(inst, reconnected);

        /// <summary>
        /// The second argument is not used. The live handler is detached from the old instrument
        /// before the swap; otherwise the old instrument's trades would keep arriving.
        /// </summary>
        public void resubscribe(Instrument2 inst, bool writeHisory)
        {
            CurrentInstrument.RemoveBigTradesHandler(HandleNewBigTrades);
            CurrentInstrument = inst;
            PriceFormat = CurrentInstrument.PriceFormat;
            Reload();
            bookView = new BigTradeSubscription(CurrentInstrument);
            bookView.AddBigTradesHandler(HandleBigTradesHistory);
            CurrentInstrument.RequestBigTrades(50, bookView.ReceiverId, 0, 0);
            CurrentInstrument.AddBigTradesHandler(HandleNewBigTrades);
        }

        /// <summary>
        /// The status image is hidden first and shown only when the feed has an active connector
        /// and the instrument is not IsRussianMarket.
        /// </summary>
        void Refreshit()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.StatusImage.Visibility = Visibility.Hidden;

                if (AppSession.GetFeedClient().HasActiveConnector()
                    && !CurrentInstrument.IsRussianMarket())
                {
                    this.StatusImage.Visibility = Visibility.Visible;
                }
            }),
            new object[0]);
        }

        /// <summary>
        /// Sets the title from the instrument name and empties the row list, on the dispatcher.
        /// </summary>
        void Reload()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Title = "Advanced Tape [" + this.CurrentInstrument.Name;
                this.PrintsCollection.Clear();
            }),
            new object[0]);
        }

        /// <summary>
        /// Reload is queued before the batch, so on the dispatcher the clear runs first and the
        /// history rows are built into an empty list.
        /// </summary>
        private void HandleBigTradesHistory(List<BigTrade> trades, int opCode)
        {
            this.PauseEvents = true;
            this.Reload();
            this.HandleNewLogDataMT(trades);
            this.PauseEvents = false;
        }

        private void HandleNewBigTrades(List<BigTrade> trades)
        {
            if (this.PauseEvents)
                return;

            this.HandleNewLogDataMT(trades);
        }

        /// <summary> Формат вывода цен.  </summary>
        public string FormatPrice(double price)
        {
            // Prices arrive in ticks and are multiplied by TickSize; for example, 4050 ticks at
            // 0.25 gives 1012.5.
            double Money = price * CurrentInstrument.TickSize;

            // US bonds print the whole part, an apostrophe and a two-digit fraction. For example,
            // 101.5 becomes 101 and trunc(0.5 × 320) = 160, giving "101' 160", while a fraction of
            // 5 prints as "05".
            if (CurrentInstrument.IsUSBond)
            {
                double IntegerPart = Math.Truncate(Money);
                double Fr = Math.Truncate(((Money - IntegerPart) * 320));
                string res = Math.Truncate(Money).ToString(CultureInfo.InvariantCulture) + "' " + Fr.ToString("00", CultureInfo.InvariantCulture);
                return res;
            }
            else
            {
                return String.Format(CurrentInstrument.PriceFormat, Money);
            }
        }

        /// <summary>
        /// All row building runs on the dispatcher thread, because PrintsCollection is bound to the
        /// list view and because the running sums and the baseline are not otherwise guarded.
        /// </summary>
        private void HandleNewLogDataMT(List<BigTrade> trades)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (inputData)
                {
                    inputData.AddRange(trades);
                    // Returning here keeps the trades buffered; nothing is lost while paused.
                    if (isPaused)
                        return;

                    foreach (BigTrade bt in inputData)
                    {
                        // The very first trade only becomes the baseline and produces no rows,
                        // since there is no earlier book state to compare it with.
                        if (baseBigTrade == null)
                        {
                            baseBigTrade = bt;
                            continue;
                        }

                        var OpDir = bt.Direction; //направление операции

                        // The first row shows the book just before this trade, compared with the
                        // baseline's after-trade book.
                        var delta = new SyveFen.TapeLimit.LimitTapeContent(this);
                        delta.time = bt.Time;
                        delta.Type = (int)bt.Direction;
                        delta.Bid = this.FormatPrice(bt.PrevBid.Price);
                        delta.Ask = this.FormatPrice(bt.PrevAsk.Price);
                        delta.Sizes = string.Format("{0} : {1}", bt.PrevBid.Volume, bt.PrevAsk.Volume);
                        delta.Extra = String.Empty;
                        SyveFen.TapeLimit.LimitTapeContent newBaseBest = delta;

                        // A different bid price means a new level. dBid shows its full volume as
                        // "+N" and Result reports the sells accumulated at the old level, as in
                        // "→(SellsSum)". Ostatok shows what was left at the old level, and BidSum
                        // restarts.
                        if (this.baseBigTrade.NewBid.Price != bt.PrevBid.Price)
                        {
                            newBaseBest.dBid = "+" + bt.PrevBid.Volume;
                            newBaseBest.dBidIsNew = true;
                            BidSum -= this.baseBigTrade.NewBid.Volume;
                            if (SellsSum != 0)
                                newBaseBest.Result = string.Format("→({0})", SellsSum);
                            SellsSum = 0;
                            newBaseBest.Ostatok = this.baseBigTrade.NewBid.Volume.ToString();
                            BidSum = bt.PrevBid.Volume; //По-новой.
                        }
                        else
                        {
                            // Same bid price, so only the volume change is shown. For example,
                            // baseline volume 30 and current volume 45 give t = 15, shown as
                            // "+15"; 30 to 20 gives "-10". No change leaves dBid empty.
                            int t = bt.PrevBid.Volume - this.baseBigTrade.NewBid.Volume;
                            if (t != 0)
                            {
                                BidSum += t;
                                newBaseBest.dBid = (t > 0 ? "+" : string.Empty) + t;
                            }
                        }

                        //если новая Bestask  не равна предыдущей 
                        if (this.baseBigTrade.NewAsk.Price != bt.PrevAsk.Price)
                        {
                            // The ask side mirrors the bid side, using BuysSum.
                            newBaseBest.dAsk = "+" + bt.PrevAsk.Volume;
                            newBaseBest.dAskIsNew = true;
                            AskSum -= this.baseBigTrade.NewAsk.Volume;

                            // If the bid side already filled Result, the ask figures are appended
                            // in parentheses and the row is flagged IsBoth; this happens only when
                            // SellsSum was non-zero.
                            if (!String.IsNullOrEmpty(newBaseBest.Result))
                            {
                                if (BuysSum != 0)
                                    newBaseBest.Result += String.Format(" ({0})", BuysSum);
                                newBaseBest.Ostatok += String.Format(" ({0})", this.baseBigTrade.NewAsk.Volume);
                                newBaseBest.IsBoth = true;
                            }
                            else
                            {
                                newBaseBest.Ostatok = this.baseBigTrade.NewAsk.Volume.ToString();
                                if (BuysSum != 0)
                                    newBaseBest.Result = string.Format("→({0})", BuysSum);
                            }
                            BuysSum = 0;
                            AskSum = bt.PrevAsk.Volume; //По-новой.
                        }
                        else
                        {
                            // Same ask price, so the signed change in ask volume is shown, as with
                            // t for the bid.
                            int t2 = bt.PrevAsk.Volume - this.baseBigTrade.NewAsk.Volume;
                            if (t2 != 0)
                            {
                                AskSum += t2;
                                newBaseBest.dAsk = (t2 > 0 ? "+" : string.Empty) + t2;
                            }
                        }
                        // Inserting at index 0 keeps the newest rows on top, so this before-trade
                        // row ends up under the after-trade row inserted next.
                        this.PrintsCollection.Insert(0, newBaseBest);

                        // The second row shows the book after the trade, with the trade's first
                        // price and cumulative volume.
                        var newBestData = new SyveFen.TapeLimit.LimitTapeContent(this);
                        newBestData.time = bt.Time;
                        newBestData.Type = (int)bt.Direction;
                        newBestData.Bid = this.FormatPrice(bt.NewBid.Price);
                        newBestData.Ask = this.FormatPrice(bt.NewAsk.Price);
                        newBestData.Sizes = string.Format("{0} : {1}", bt.NewBid.Volume, bt.NewAsk.Volume);
                        newBestData.Price = FormatPrice(bt.FirstPrice);
                        newBestData.Vol = bt.CumulativeVol.ToString((IFormatProvider)CultureInfo.InvariantCulture);
                        newBestData.Extra = String.Empty;


                        // The trade volume is added to its side's total before the level checks
                        // below. If this trade itself moved the level, its own volume is included
                        // in the reported Result.
                        if (OpDir == TradeDirection.Sell)
                            SellsSum += bt.CumulativeVol;
                        if (OpDir == TradeDirection.Buy)
                            BuysSum += bt.CumulativeVol;


                        // Here the comparison is within the same trade, before versus after.
                        // Ostatok shows the volume that stood at the level before the trade.
                        if (bt.NewBid.Price != bt.PrevBid.Price)
                        {
                            newBestData.dBid = "+" + bt.NewBid.Volume;
                            newBestData.dBidIsNew = true;
                            if (SellsSum != 0)
                                newBestData.Result = string.Format("→({0})", SellsSum);
                            SellsSum = 0;
                            newBestData.Ostatok = bt.PrevBid.Volume.ToString();
                            BidSum = bt.NewBid.Volume; //По-новой.
                        }
                        // Same append-or-set rule for the ask as in the first row, using the
                        // before-trade ask volume for Ostatok.
                        if (bt.NewAsk.Price != bt.PrevAsk.Price)
                        {
                            newBestData.dAsk = "+" + bt.NewAsk.Volume;
                            newBestData.dAskIsNew = true;
                            if (!String.IsNullOrEmpty(newBestData.Result))
                            {
                                if (BuysSum != 0)
                                    newBestData.Result += String.Format(" ({0})", BuysSum);
                                newBestData.Ostatok += String.Format(" ({0})", bt.PrevAsk.Volume);
                                newBestData.IsBoth = true;
                            }
                            else
                            {
                                if (BuysSum != 0)
                                    newBestData.Result = string.Format("→({0})", BuysSum);
                                newBestData.Ostatok = bt.PrevAsk.Volume.ToString();
                            }
                            BuysSum = 0;
                            AskSum = bt.NewAsk.Volume; //По-новой.
                        }

                        PrintsCollection.Insert(0, newBestData);

                        // This trade's after-state becomes the reference for the next trade's
                        // first row.
                        this.baseBigTrade = bt;
                    }

                    // Clearing only after a full pass keeps each trade from being processed twice
                    // across batches.
                    inputData.Clear();
                }
            }),
            new object[0]);
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            // The button caption switches between two resource strings to match the new state.
            isPaused = !isPaused;
            if (isPaused)
            {
                PauseButton.Content = ResourceStrings.Get(-1745254822);
                return;
            }
            PauseButton.Content = ResourceStrings.Get(-1745254779);
        }

        private void Settings_Clicked(object sender, RoutedEventArgs e)
        {
            // The settings window edits the same Settings this window listens to, so its changes
            // reach the tape through OnPropertyChanging.
            var settingsWindow = new TapeLimitSettingsWindow(Settings);
            settingsWindow.Show();
        }

        private void Topmost_Clicked(object sender, RoutedEventArgs e)
        {
            // Toggles Topmost and keeps the menu check mark in step with it.
            if (Topmost)
            {
                Topmost = false;
                TopmostMenuItem.IsChecked = false;
                return;
            }
            Topmost = true;
            TopmostMenuItem.IsChecked = true;
        }

        private void Instrument_Clicked(object sender, RoutedEventArgs e)
        {
            var instrumentWindow = new InstrumentWindow(this);
            instrumentWindow.Owner = this;
            // Modal and owned by this window. The instrument window receives this window and can
            // reach UpdateInstrument through it.
            instrumentWindow.ShowDialog();
        }

        private void Info_Clicked(object sender, RoutedEventArgs e)
        {
            new AboutWindow().Show();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Only marks the window as closing; the close is not cancelled and handlers are not
            // detached here.
            IsClosing = true;
        }

        public string GetLayoutName()
        {
            return _appName;
        }

        public void SetLayoutName(string name)
        {
            _appName = name;
        }

        public void ApplyTaskbarVisibility()
        {
            // A window belonging to another layout is hidden and removed from the taskbar;
            // switching back to its layout shows it again.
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
            ApplyTaskbarVisibility();
        }

        /// <summary>
        /// Produces the counterpart of what the constructor's copy branch reads, so a window can be
        /// recreated with the same geometry, column widths, layout, instrument name and Settings.
        /// </summary>
        public LimitTapeWindowSettings CaptureWindowSettings()
        {
            var windowSettings = new LimitTapeWindowSettings();
            windowSettings.time = TimeColumn.Width;
            windowSettings.bid = BidColumn.Width;
            windowSettings.ask = AskColumn.Width;
            windowSettings.sizes = SizesColumn.Width;
            windowSettings.dbid = DBidColumn.Width;
            windowSettings.dask = DAskColumn.Width;
            windowSettings.result = ResultColumn.Width;
            windowSettings.Left = Left;
            windowSettings.Top = Top;
            windowSettings.Width = this.Width;
            windowSettings.Height = this.Height;
            windowSettings.instrument = CurrentInstrument.Name;
            windowSettings.LayoutName = GetLayoutName();
            windowSettings.settings = Settings;
            return windowSettings;
        }
    }
}
