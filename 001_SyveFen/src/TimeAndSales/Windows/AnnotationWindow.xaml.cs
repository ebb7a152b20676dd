/*
 * Builds one browser category from a flat instrument list by grouping the instruments on their
 * Class value, with one InstrumentGroup per distinct class. An empty category name is shown as
 * "Favorites". The groups are filled once in the constructor, and the collection is exposed
 * read-only for binding. Only IsExpanded raises change notifications, so a bound tree can track
 * whether the category is open.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using SyveFen;
using SyveFen.ConnectionWindows;
using OBVENO.Common;
using Instrument = SyveFen.Instrument;

namespace TimeAndSales.Windows
{
    internal sealed class InstrumentsTreeItemViewModel : INotifyPropertyChanged
    {
        private readonly string _name;
        private bool _isExpanded;
        private ObservableCollection<InstrumentGroup> _categoryInstruments = new ObservableCollection<InstrumentGroup>();

        private InstrumentsTreeItemViewModel()
        {
        }

        public InstrumentsTreeItemViewModel(ObservableCollection<Instrument> instrumentList, string name)
        {
            _isExpanded = false;
            // Only the empty string is replaced, so a null name stays null.
            _name = (name != string.Empty) ? name : "Favorites";

            var groups = instrumentList.GroupBy(o => o.Class);
            foreach (var group in groups)
            {
                var instrument = group.FirstOrDefault();
                if (instrument is null) continue;

                // The first instrument of each class supplies the label: Description "Euro FX"
                // with Class "6E" gives "Euro FX (6E)", and an empty description gives just "6E".
                var browserName = instrument.Description != string.Empty ? $"{instrument.Description} ({instrument.Class})" : instrument.Class;
                // The group carries the first instrument's Name and all instruments of that class,
                // copied into a list.
                _categoryInstruments.Add(new InstrumentGroup(browserName, instrument.Name, instrument.Class, group.ToList()));
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public ObservableCollection<InstrumentGroup> CategoryInstruments
        {
            get { return _categoryInstruments; }
        }

        public string CategoryName
        {
            get { return _name; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
