/*
 * Edits the time zone offsets kept per exchange and per instrument class. The constructor copies
 * the main window's two lists, adds a zero-offset row for each exchange and class in the session
 * that lacks one, and exposes both as observable collections for the two lists. Selecting a row
 * loads its offset into the up-down control, and changing that control writes into the selected
 * row. On an exchange row, the change also flows to that exchange's symbol rows. Save copies the
 * collections back to the main window, persists them and asks it to reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SyveFen.TimeDiff;
using OBVENO.Common;
using OBVENO.View;

namespace ChartWindows
{
    public sealed partial class TimeZoneWindow : StyledWindow
    {
        #region Private fields

        private MainWindow _syveFen;
        private TimeZoneItem _currentTimeZoneItem;


        /// <summary>
        /// GetRange makes a new list but keeps the same TimeZoneItem objects, so editing an
        /// existing row changes the main window's item even without Save.
        /// </summary>
        private List<TimeZoneItem> _tztScrolls = new List<TimeZoneItem>();
        private List<TimeZoneItem> _tztInstruments = new List<TimeZoneItem>();
        private readonly System.Collections.ObjectModel.ObservableCollection<TimeZoneItem>
            _tztScollsCollection =
                new System.Collections.ObjectModel.ObservableCollection<TimeZoneItem>();

        private readonly System.Collections.ObjectModel.ObservableCollection<TimeZoneItem>
            _tztInstrumentsCollection =
                new System.Collections.ObjectModel.ObservableCollection<TimeZoneItem>();
        /// <summary>
        /// This index is -1 before any selection, 0 after an exchange row is picked and 1 after a
        /// symbol row is picked; only 0 enables propagation to symbols.
        /// </summary>
        private int _currentIndex = -1;
        #endregion


        #region Public properties

        public System.Collections.ObjectModel.ObservableCollection<TimeZoneItem> TimeZoneByExchanges
            => _tztScollsCollection;

        public System.Collections.ObjectModel.ObservableCollection<TimeZoneItem> TimeZoneBySymbol
            => _tztInstrumentsCollection;

        #endregion

        #region Construnctor

        public TimeZoneWindow(MainWindow syveFen)
        {
            _syveFen = syveFen;

            _tztScrolls = syveFen.TimeZoneItems.GetRange(0, syveFen.TimeZoneItems.Count);
            _tztInstruments = syveFen.SelectedTimeZones.GetRange(0, syveFen.SelectedTimeZones.Count);

            InitializeComponent();

            foreach (var instrument in AppSession.Instruments)
            {
                // Exchange rows are keyed by exchange name, so instruments sharing an exchange add
                // one row. For example, five instruments on two exchanges add at most two rows.
                if (_tztScrolls.FirstOrDefault(x => x.Target == instrument.ExchangeName) == null)
                {
                    _tztScrolls.Add(new TimeZoneItem() { Target = instrument.ExchangeName, Exchange = instrument.ExchangeName });
                }
            }

            foreach (var instrument in AppSession.Instruments)
            {
                // Symbol rows are keyed by instrument class, and the row records the exchange of
                // the first instrument of that class that is met.
                if (_tztInstruments.FirstOrDefault(x => x.Target == instrument.Class) == null)
                {
                    _tztInstruments.Add(new TimeZoneItem() { Target = instrument.Class, Exchange = instrument.ExchangeName });
                }

            }
            // The collections are filled once, after all defaults are added; later edits touch
            // only the collections and their items, not these lists.
            foreach (var item in _tztScrolls)
            {
                _tztScollsCollection.Add(item);
            }

            foreach (var item in _tztInstruments)
            {
                _tztInstrumentsCollection.Add(item);
            }

        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Writes both lists back as copies, stores them as JSON under the keys LoadTimeZones reads, then reloads.
        /// Any failure is silently dropped and leaves whatever partial state was reached.
        /// </summary>
        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var coll_1 = _tztScollsCollection.ToList();
                _syveFen.TimeZoneItems = coll_1.GetRange(0, coll_1.Count);

                var coll_2 = _tztInstrumentsCollection.ToList();
                _syveFen.SelectedTimeZones = coll_2.GetRange(0, coll_2.Count);

                // Both lists are saved under keys from the resource lookup, each serialized as
                // JSON from the lists just assigned.
                SettingsStorage.Save(ResourceStrings.LookupString(-1879459268), string.Empty, JSONHelper.Serialize(_syveFen.TimeZoneItems));
                SettingsStorage.Save(ResourceStrings.LookupString(-1879459298), string.Empty, JSONHelper.Serialize(_syveFen.SelectedTimeZones));
                _syveFen.LoadTimeZones();
            }
            catch { }

        }

        /// <summary>
        /// Propagation runs only when an exchange row is selected (_currentIndex 0) and its value
        /// changes, not when selecting a row only loads that row's value into the editor. Each symbol
        /// row of that exchange takes the new value only if it is 0 or still equals the exchange's
        /// previous value, so symbol offsets set by hand survive. Example: exchange 3 changed to 5
        /// moves symbols at 0 or 3 to 5 and leaves a symbol at 7 alone.
        /// </summary>
        private void OnTimeZoneValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (_currentTimeZoneItem != null)
                {
                    var defaultTimeZone = _currentTimeZoneItem.TimeZone;
                    // If the control's Value is null, this cast throws and the empty catch skips
                    // the refresh below.
                    _currentTimeZoneItem.TimeZone = (Int32)TimeZoneUpDown.Value;
                    if (_currentIndex == 0 && _currentTimeZoneItem.TimeZone != defaultTimeZone)
                    {
                        foreach (var item in TimeZoneBySymbol)
                        {
                            if (item.Exchange != _currentTimeZoneItem.Exchange)
                            {
                                continue;
                            }

                            if (item.TimeZone != 0 && item.TimeZone != defaultTimeZone)
                            {
                                continue;
                            }

                            item.TimeZone = _currentTimeZoneItem.TimeZone;
                        }
                    }
                }
                // The lists are redrawn so that offsets changed on existing items, including
                // propagated symbol rows, appear on screen.
                ExchangeList.Items.Refresh();
                SymbolList.Items.Refresh();
            }
            catch { }

        }

        private void OnExchangeListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With nothing selected, the null item is stored and reading its TimeZone throws.
                // The catch then leaves _currentIndex at its old value.
                var item = (TimeZoneItem)ExchangeList.SelectedItem;
                _currentTimeZoneItem = item;
                // The control receives the row's own value, so a value-changed pass here finds no
                // difference and propagates nothing.
                TimeZoneUpDown.Value = _currentTimeZoneItem.TimeZone;
                _currentIndex = 0;
            }
            catch { }
        }

        private void OnSymbolListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var item = (TimeZoneItem)SymbolList.SelectedItem;
                _currentTimeZoneItem = item;
                TimeZoneUpDown.Value = _currentTimeZoneItem.TimeZone;
                _currentIndex = 1;
            }
            catch { }
        }

        private void OnExchangeTabGotFocus(object sender, RoutedEventArgs e)
        {
            // Both arguments are ignored by the selection handler, which reads SelectedItem
            // directly, so passing null here is harmless.
            OnExchangeListSelectionChanged(sender, null);
        }

        private void OnSymbolTabGotFocus(object sender, RoutedEventArgs e)
        {
            // When the symbol tab gains focus, the current symbol selection becomes the edited row
            // and _currentIndex becomes 1.
            OnSymbolListSelectionChanged(sender, null);
        }

        #endregion

    }
}
