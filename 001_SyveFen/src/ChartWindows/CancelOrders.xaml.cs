/*
 * Lets the user pick position-based trades from a checkable list and confirm them as a dialog
 * result. Rows are built either from the feed client's current positions or from the gap between
 * those positions and the cached opened trades, and every reload replaces the list. Each row pairs
 * a check flag with a trade, and the Trades property yields only the checked ones. OK runs
 * ValidateTrades before closing with a true result, so callers read Trades only after the dialog
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using OBVENO.View.WPFMessageBox;

namespace ChartWindows
{
    public sealed partial class PositionTradesWindow
    {
        /// <summary>
        /// The grid is bound to this one instance, so loaders must Clear and Add rather than assign
        /// a new collection for the view to see changes.
        /// </summary>
        private readonly ObservableCollection<Pair<bool, MyTrade>> _list = new ObservableCollection<Pair<bool, MyTrade>>();

        public PositionTradesWindow()
        {
            InitializeComponent();

            // Filling the list before binding means the grid shows the position rows as soon as it
            // gets its source.
            LoadPositionTrades();

            TradesList.ItemsSource = _list;
        }

        public bool IsOpenTradesVisible() => OpenTradesButton.Visibility == Visibility.Visible;

        public void SetButtonsVisible(bool isVisible)
        {
            // Hidden rather than Collapsed, so the buttons keep their layout space when not shown.
            OpenTradesButton.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
            PositionsButton.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Evaluated lazily on every access, so it always reflects the current check flags and any
        /// reload.
        /// </summary>
        public IEnumerable<MyTrade> Trades => _list.Where(p => p.First).Select(p => p.Second);

        private void OnClickOK(object sender, RoutedEventArgs e)
        {
            // Passing true shows a warning when nothing is checked; a failed check leaves the
            // dialog open.
            if (!ValidateTrades(true))
                return;

            DialogResult = true;
            Close();
        }

        private void OnClickCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnClickReload(object sender, RoutedEventArgs e)
        {
            LoadPositionTrades();
        }

        private void OnClickOpenTrades(object sender, RoutedEventArgs e)
        {
            LoadOpenTrades();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: empty selection, then any zero price,
        /// then any zero volume.
        /// </summary>
        public bool ValidateTrades(bool showErrorMsg)
        {
            if (Trades.Any() == false)
            {
                if(showErrorMsg)
                    WPFMessageBox.Show(this, "Not selected orders.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (Trades.Any(x => x.Price == 0))
            {
                WPFMessageBox.Show(this, "Price cannot be 0.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (Trades.Any(x => x.Volume == 0))
            {
                WPFMessageBox.Show(this, "Volume cannot be 0.", Title,MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        public void LoadPositionTrades()
        {
            // Discards previous rows and their check flags.
            _list.Clear();

            // One timestamp and a running counter make the ids within a load distinct; the
            // timestamp is formatted with the current culture.
            var now = DateTime.Now;
            var id = 0;

            foreach (var position in AppSession.GetFeedClient().Positions)
            {
                // Flat positions are listed but left unchecked; a flat position gets Sell with
                // volume 0, which validation rejects if checked.
                _list.Add
                    (
                        new Pair<bool, MyTrade>
                            (
                                position.Volume != 0,
                                new MyTrade
                                {
                                    Security = position.Security,
                                    Portfolio = position.Portfolio,
                                    Time = now,
                                    OrderDirection = position.Volume > 0 ? OrderDirections.Buy : OrderDirections.Sell,
                                    Price = position.AveragePrice,
                                    Volume = Math.Abs(position.Volume),
                                    Id = $"TimeCentral.Close.{now}.{id}",
                                    OrderId = $"TimeCentral.Close.{now}.{id}"
                                }
                            )
                    );

                id++;
            }
        }

        public void LoadOpenTrades()
        {
            _list.Clear();

            // Sums open volume per account and security, signed by direction: buys 4 and sells 1
            // give 3.
            var openVolumes = AppSession.GetDataCache().GetOpenedMyTrades()
                .GroupBy(x => new Tuple<string, string>(x.AccountID, x.SecurityId))
                .ToDictionary(g => g.Key, g => g.Sum(x => x.OrderDirection == OrderDirections.Buy ? x.OpenVolume : -x.OpenVolume));

            var now = DateTime.Now;
            var id = 0;

            // Only keys present in Positions produce rows; cached trades for other keys are
            // ignored.
            foreach (var position in AppSession.GetFeedClient().Positions)
            {
                var key = new Tuple<string, string>(position.AccountID, position.SecurityId);
                var hasOpenTrades = openVolumes.ContainsKey(key);

                // A flat position with no opened trades has nothing to reconcile.
                if (position.Volume == 0 && !hasOpenTrades)
                    continue;

                var openVolume = hasOpenTrades ? openVolumes[key] : 0;

                // Skips keys where the opened trades already match the position exactly, so 0
                // against no trades never reaches here.
                if (openVolume == position.Volume)
                    continue;

                // Rows carry only the difference: position 10 with open volume 3 gives Buy 7,
                // position 0 with open volume 3 gives Sell 3. All rows start checked.
                _list.Add
                    (
                        new Pair<bool, MyTrade>
                            (
                                true,
                                new MyTrade
                                {
                                    Security = position.Security,
                                    Portfolio = position.Portfolio,
                                    Time = now,
                                    OrderDirection = position.Volume - openVolume > 0 ? OrderDirections.Buy : OrderDirections.Sell,
                                    Price = position.AveragePrice,
                                    Volume = Math.Abs(position.Volume - openVolume),
                                    Id = $"TimeCentral.Close.{now}.{id}",
                                    OrderId = $"TimeCentral.Close.{now}.{id}"
                                }
                            )
                    );

                id++;
            }
        }
    }
}
