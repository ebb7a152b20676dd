/*
 * Builds bindable instrument categories for a WPF view and provides a small dialog that saves a
 * new connection. InstrumentCategoryGroup buckets the instruments it is given by Class and wraps
 * each bucket in an InstrumentGroup. Its IsExpanded setter raises PropertyChanged so bound views
 * can refresh. ConnectWindow closes on Cancel; on Connect it hands fresh parameters to its owning
 * ConnectionsWindow, then closes.
 */
namespace ChartWindows {
    using SyveFen.ConnectionWindows;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    internal sealed class InstrumentCategoryGroup : INotifyPropertyChanged {
        private readonly string categoryName;

        private bool isExpanded;

        private ObservableCollection<InstrumentGroup> categoryInstruments = new ObservableCollection<InstrumentGroup>();

        private InstrumentCategoryGroup() {
        }

        public InstrumentCategoryGroup(ObservableCollection<Instrument2> instruments, string name)
        {
            this.isExpanded = false;
            // Only an exact empty string is swapped for the resource text; a null name is kept as
            // null.
            if (name == string.Empty)
            {
                name = ResourceStrings.LookupString(-1879463706);
            }
            this.categoryName = name;
            // Buckets follow the order in which each Class first appears, so classes A, B, A give
            // two groups: A with two items, then B.
            foreach (var item in instruments.GroupBy<Instrument2, string>(instrument => instrument.Class))
            {
                Instrument2 first = item.FirstOrDefault<Instrument2>();
                if (first == null)
                {
                    continue;
                }
                string displayName;
                // The label comes from the bucket's first instrument alone, so other exchange
                // names in the same bucket are not shown.
                if (first.ExchangeName == string.Empty)
                {
                    displayName = first.Class;
                }
                else
                {
                    displayName = string.Format(ResourceStrings.LookupString(-1879462058), first.ExchangeName, first.Class);
                }
                this.categoryInstruments.Add(new InstrumentGroup(displayName, first.Name, first.Class, item.ToList<Instrument2>()));
            }
        }

        public bool IsExpanded
        {
            get {
                return this.isExpanded;
            }
            set {
                this.isExpanded = value;
                // The event fires on every assignment, even when the value has not changed.
                this.RaisePropertyChanged(ResourceStrings.LookupString(-1879506245));
            }
        }
        public ObservableCollection<InstrumentGroup> CategoryInstruments
        {
            get
            {
                return this.categoryInstruments;
            }
        }
        public string CategoryName
        {
            get
            {
                return this.categoryName;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first keeps the null check valid if the last handler
            // unsubscribes before the call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public sealed partial class ConnectWindow : OBVENO.View.StyledWindow
    {
        public ConnectWindow()
        {
            this.InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Owner must be a ConnectionsWindow or the cast throws; the window closes only if
            // SaveConnection returns normally.
            NinjaConnectionParams agent = new NinjaConnectionParams();
            ((ConnectionsWindow) base.Owner).SaveConnection(agent, true);
            base.Close();
        }
    }
}
