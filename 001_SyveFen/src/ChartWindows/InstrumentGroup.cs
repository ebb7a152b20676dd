/*
 * Groups related instruments for binding in a list, ordering them by expiration. When there is
 * more than one, it appends a continuous copy of the current instrument. The constructor does all
 * the ordering work once. Afterwards only replacing GroupInstruments raises PropertyChanged,
 * through a lock-free event whose handlers RaisePropertyChanged calls. The name properties and
 * IsSelected store values silently, so bindings do not see later changes to them.
 */
namespace ChartWindows {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using OBVENO.View;
    
    
    internal sealed class InstrumentGroup : System.ComponentModel.INotifyPropertyChanged {
        private System.Collections.ObjectModel.ObservableCollection<Instrument2> groupInstruments;
        private bool isSelected = false;
        private string fullName = string.Empty;
        private string groupName = string.Empty;
        private string name = string.Empty;
        /// <summary>
        /// Shared by all instances and created on first construction; maps an instrument to its
        /// expiration for sorting.
        /// </summary>
        private static System.Func<Instrument2, System.DateTime> expirationSelector;
        /// <summary>
        /// Shared predicate that picks the instrument flagged as current.
        /// </summary>
        private static System.Predicate<Instrument2> activePredicate;
        public InstrumentGroup(string name, string fullName, string groupName, System.Collections.Generic.List<Instrument2> instruments) {
            Name = name;
            FullName = fullName;
            GroupName = groupName;
            IsSelected = false;
            IEnumerable<Instrument2> ordered;
            if ((expirationSelector == null)) {
                expirationSelector = new System.Func<Instrument2, System.DateTime>((Instrument2 x) =>
                            {
                                return x.GetExpiration();
                            });
            }
            // OrderBy is a stable sort, so instruments with equal expirations keep their input
            // order; a null list makes it throw ArgumentNullException.
            ordered = System.Linq.Enumerable.OrderBy(instruments, expirationSelector);
            // Goes through the setter, which raises PropertyChanged, though no handler can be
            // attached yet.
            GroupInstruments = new System.Collections.ObjectModel.ObservableCollection<Instrument2>(ordered);
            // An empty or single-instrument group gets no continuous entry.
            if ((GroupInstruments.Count <= 1)) {
                return;
            }
            System.Collections.Generic.List<Instrument2> list = GroupInstruments.ToList();
            if ((activePredicate == null)) {
                activePredicate = new System.Predicate<Instrument2>(IsActiveInstrument);
            }
            // Find returns the first current instrument in expiration order, or null if none is
            // current, in which case no continuous entry is added.
            Instrument2 active = list.Find(activePredicate);
            if ((active == null)) {
                return;
            }
            // Example: instruments A, B, C whose expirations sort B, C, A, with C current, give B,
            // C, A and then a copy of C marked Continuous. The copy is placed last rather than by
            // expiration.
            Instrument2 continuous = Instrument2.CreateInstance(active);
            continuous.CopyFrom(active);
            continuous.Continuous = true;
            GroupInstruments.Add(continuous);
        }
        
        public System.Collections.ObjectModel.ObservableCollection<Instrument2> GroupInstruments {
            get {
                return groupInstruments;
            }
            set {
                groupInstruments = value;
                // Replacing the collection notifies bindings; adding to it raises only the
                // collection's own change events.
                RaisePropertyChanged(ResourceStrings.LookupString(-1879506262));
            }
        }
        
        public bool IsSelected {
            get {
                return isSelected;
            }
            set {
                isSelected = value;
            }
        }
        
        public string FullName {
            get {
                return fullName;
            }
            set {
                fullName = value;
            }
        }
        
        public string GroupName {
            get {
                return groupName;
            }
            set {
                groupName = value;
            }
        }
        
        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }
        
        private event System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        
        /// <summary>
        /// Event raised when a property on this object has a new value.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler current;
                System.ComponentModel.PropertyChangedEventHandler comparand;
                System.ComponentModel.PropertyChangedEventHandler combined;
                current = this.propertyChanged;
                
                // Compare-and-retry loop: the combined delegate is stored only if no other thread
                // changed the field since it was read. Otherwise the loop retries with the newer
                // value.
                do {
                    comparand = current;
                    combined = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(comparand, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, combined, comparand);
                }
                while ((current != comparand));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler current;
                System.ComponentModel.PropertyChangedEventHandler comparand;
                System.ComponentModel.PropertyChangedEventHandler reduced;
                current = this.propertyChanged;
                
                do {
                    comparand = current;
                    // Delegate.Remove drops the last occurrence of the handler, and the same retry
                    // loop publishes the result.
                    reduced = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(comparand, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, reduced, comparand);
                }
                while ((current != comparand));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            if ((this.propertyChanged == null)) {
                return;
            }
            this.propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }


        private static bool IsActiveInstrument(Instrument2 instrument) {
            return instrument.IsCurrent;
        }
    }
}
