/*
 * Carries trades from the feeds to the rows on screen and handles the window's menu and close
 * actions. Both feed handlers call EnqueueTrades, which appends to the shared bigTrades list and
 * signals the worker. Worked, on the background thread, takes a snapshot of that list and posts
 * BuildPrints to the dispatcher. All changes to the rows, delta and the level pair happen on the
 * dispatcher. Pausing holds trades in the queue, and closing sets isClosed, which stops the worker
 * and unhooks the live handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.DataFeedsCore;
using SyveFen;

using ChartWindows;
namespace TimeAndSales.Windows
{
    public sealed partial class SpreadTapeWindow : Window
    {
        private void smallTapeScreenGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The worker sees this only at its next wake and then leaves its loop.
            isClosed = true;
            if (chartBox != null)
            {
                chartBox.CountOpenedWindows -= 1;
            }
        }

        void instrument_OnNewBigTrades(List<BigTrade> trades)
        {
            // Live trades are discarded, not queued, while a requested batch is enqueued or a
            // hosting chart is off its live range.
            if (holdUpdates || !receiveUpdates)
            {
                return;
            }
            EnqueueTrades(trades);
        }

        void EnqueueTrades(List<BigTrade> trades)
        {
            try
            {
                // Once closed, the live handler is unhooked here on the next batch, which is still
                // queued below.
                if (isClosed)
                {
                    Instrument.RemoveBigTradesHandler(instrument_OnNewBigTrades);
                }
            }
            catch (Exception err)
            {
                LoggerHelper.LogDebug(this, err.Message);
            }

            lock (_lockPrint)
            {
                lock (bigTrades)
                {
                    // Appends a copy of the batch. While paused the queue is capped: past 500
                    // entries the oldest 200 are dropped, so 510 queued trades become 310.
                    bigTrades.AddRange(trades.GetRange(0, trades.Count));
                    if (holdLast && bigTrades.Count > 500)
                    {
                        bigTrades.RemoveRange(0, 200);
                    }
                }
                // Signaled after the append, so the woken worker finds these trades.
                _printsWaiter.Set();
            }
        }

        /// <summary>
        /// Reply to a request made with this subscription's receiver id. UpdateHeader posts the
        /// clear before the batch is enqueued, so on the dispatcher the reset runs ahead of this
        /// batch's BuildPrints. Live trades are kept out meanwhile.
        /// </summary>
        private void NewBigTrades(List<BigTrade> trades, int ajustingVolume)
        {
            holdUpdates = true;
            UpdateHeader();
            EnqueueTrades(trades);
            holdUpdates = false;
        }

        private void UpdateStatus()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                titleText.Text = AppSession.Login;
                Icon = (ImageSource)MainWindow.LoadIconFrame();
                titleText.Visibility = Visibility.Visible;
                statusImage.Visibility = Visibility.Hidden;
                // The login text shows by default. With an active connector and an instrument
                // outside the Russian market, the status image replaces it.
                if (AppSession.GetFeedClient().HasActiveConnector())
                {
                    if (!Instrument.IsRussianMarket())
                    {
                        titleText.Visibility = Visibility.Hidden;
                        statusImage.Visibility = Visibility.Visible;
                    }
                }
            }));
        }

        private void UpdateHeader()
        {
            // Runs on the UI thread because it resets the bound collection and the fields
            // BuildPrints uses there.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Title = "Spread tape - " + Instrument.Name;
                // Clears the rows and resets delta and the level pair together, so the running
                // delta always matches the rows shown and the next trade opens a row as on open.
                PrintsCollection.Clear();
                delta = 0;
                bidMarketData = new MarketData();
                askMarketData = new MarketData();
            }
            ));
        }

        public void OnSettingsChanged()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                printsListView.Items.Refresh();
                Background = new SolidColorBrush(tapeSettings.BackGround);
                printsListView.FontSize = tapeSettings.FontSize;
            }));
        }

        void Worked()
        {
            while (true)
            {
                try
                {
                    _printsWaiter.WaitOne();
                    if (isClosed)
                    {
                        break;
                    }
                    // A wake used up while paused leaves the trades queued until the next Set,
                    // which OnHoldFeedToggled gives on resume.
                    if (holdLast)
                    {
                        continue;
                    }

                    List<BigTrade> trades;
                    lock (bigTrades)
                    {
                        // Copy and clear happen under the list lock, so appends can go on while
                        // the rows are built on the UI thread.
                        trades = bigTrades.GetRange(0, bigTrades.Count);
                        bigTrades.Clear();
                    }
                    // BeginInvoke does not wait, so several snapshots can be queued on the
                    // dispatcher and run in order.
                    this.Dispatcher.BeginInvoke(new Action(() => BuildPrints(trades)));
                }
                catch (Exception e1)
                {
                    // Any exception is logged and the loop waits again.
                    LoggerHelper.LogDebug(this, e1.Message);
                }
            }
        }

        void BuildPrints(List<BigTrade> trades)
        {
            // Newest row is at index 0. Example after a reset: a Buy of 5 at a new pair inserts a
            // row with TradesAsk 5 and Delta 5. A Sell of 3 at the same pair then replaces that
            // row with TradesBid 3, DeltaKK 2 and Delta 2.
            foreach (BigTrade tempTrade in trades)
            {
                if (tempTrade.PrevAsk.Price != bidMarketData.Price || tempTrade.PrevBid.Price != askMarketData.Price)
                {
                    bidMarketData = tempTrade.PrevAsk.GetCopy();
                    askMarketData = tempTrade.PrevBid.GetCopy();
                    // A new pair restarts volumes and between at zero, so each row counts only
                    // trades at its own pair.
                    between = 0;
                    bidMarketData.Volume = 0;
                    askMarketData.Volume = 0;

                    if (tempTrade.Direction == TradeDirection.Buy)
                        bidMarketData.Volume = tempTrade.CumulativeVol;
                    else if (tempTrade.Direction == TradeDirection.Sell)
                        askMarketData.Volume = tempTrade.CumulativeVol;
                    else
                        between = tempTrade.CumulativeVol;

                    // delta carries across rows, while DeltaKK holds only this row's net.
                    delta += bidMarketData.Volume - askMarketData.Volume;

                    int index = 0;
                    PrintsCollection.Insert(index, new TapeRow(this)
                    {
                        Time = tempTrade.Time,
                        Bid = FormatPrice(askMarketData.Price),
                        TradesBid = askMarketData.Volume.ToString(CultureInfo.InvariantCulture),
                        Between = between.ToString(CultureInfo.InvariantCulture),
                        TradesAsk = bidMarketData.Volume.ToString(CultureInfo.InvariantCulture),
                        Ask = FormatPrice(bidMarketData.Price),
                        Delta = delta.ToString(CultureInfo.InvariantCulture),
                        DeltaKK = bidMarketData.Volume - askMarketData.Volume
                    });
                }
                else
                {
                    // With no rows yet, a trade at the stored pair is skipped and its volume not
                    // counted.
                    if (PrintsCollection.Count != 0)
                    {
                        if (tempTrade.Direction == TradeDirection.Buy)
                        {
                            bidMarketData.Volume += tempTrade.CumulativeVol;
                            delta += tempTrade.CumulativeVol;
                        }
                        else if (tempTrade.Direction == TradeDirection.Sell)
                        {
                            askMarketData.Volume += tempTrade.CumulativeVol;
                            delta -= tempTrade.CumulativeVol;
                        }
                        else
                        {
                            between += tempTrade.CumulativeVol;
                        }

                        TapeRow tempitem = new TapeRow(this);
                        tempitem.Time = prints[0].Time;
                        tempitem.Bid = prints[0].Bid;
                        tempitem.Ask = prints[0].Ask;
                        tempitem.Between = between.ToString();
                        tempitem.TradesAsk = bidMarketData.Volume.ToString(CultureInfo.InvariantCulture);
                        tempitem.TradesBid = askMarketData.Volume.ToString(CultureInfo.InvariantCulture);
                        tempitem.DeltaKK = bidMarketData.Volume - askMarketData.Volume;
                        tempitem.Delta = delta.ToString(CultureInfo.InvariantCulture);

                        TapeRow temp1 = tempitem;
                        // Assigning by index raises the collection's replace notification, so the
                        // list view shows the new totals; time and prices are carried over from
                        // the old top row.
                        prints[0] = temp1;
                    }
                }
            }
        }

        private void AlwaysOnTop(object sender, RoutedEventArgs e)
        {
            // Toggles Topmost and keeps the menu check in step.
            if (Topmost)
            {
                Topmost = false;
                topmostMenuItem.IsChecked = false;
            }
            else
            {
                Topmost = true;
                topmostMenuItem.IsChecked = true;
            }
        }

        public SpreadTapeWindowSettings GetWindowSettings()
        {
            // Captures what the constructors restore: bounds, settings, layout and instrument
            // name.
            SpreadTapeWindowSettings save = new SpreadTapeWindowSettings();
            save.Left = this.Left;
            save.Top = this.Top;
            save.Width = this.Width;
            save.Height = this.Height;
            save.instrument = this.Instrument.Name;
            save.settings = this.tapeSettings;
            save.LayoutName = GetLayoutName();
            return save;
        }

        private void ShowInstrumentWindow(object sender, RoutedEventArgs e)
        {
            var instrumentWindow = new InstrumentWindow(this);
            instrumentWindow.Owner = this;
            instrumentWindow.ShowDialog();
        }

        private void ShowSettingsWindow(object sender, RoutedEventArgs e)
        {
            var settingsWindow = new TapeLimitSettingsWindow(tapeSettings);
            // Modeless; setting changes reach this window through OnSettingsChanged, hooked to
            // OnPropertyChanging in the constructors.
            settingsWindow.Show();
        }

        private void ShowNewWindow(object sender, RoutedEventArgs e)
        {
            // Opens the new tape on this window's instrument.
            TapeWindow tape = new TapeWindow();
            tape.BindInstrument(Instrument, null);
            tape.Show();
            MainWindow.OpenWindows.Add(tape);
        }

        private void OnHoldFeedToggled(object sender, RoutedEventArgs e)
        {
            holdLast = !holdLast;
            if (holdLast)
                pauseButton.Content = SyveFen.Properties.Resources.SpreadTape_Direction_ModeTapes;
            else
            {
                pauseButton.Content = SyveFen.Properties.Resources.SpreadTape_Direction_ModeHolds;

                // The empty batch only signals the worker so it drains the trades held while
                // paused. Without it they would stay queued until the next trade arrives.
                EnqueueTrades(new List<BigTrade>());
            }
        }

        private void Worked_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void OnConnectorDisconnected(IDataFeedConnector connector)
        {
            // Both disconnect handlers only refresh the title and status icon.
            UpdateStatus();
        }

        private void OnChartConnectorDisconnected(IDataFeedConnector connector)
        {
            UpdateStatus();
        }
    }
}
