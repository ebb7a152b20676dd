/*
 * Holds a named group of instruments for data binding, sorted by expiration time. When a group has
 * more than one instrument and one of them is flagged as the current contract, a deep copy of that
 * one is added at the end, marked continuous and linked back to the original. Replacing the whole
 * collection raises PropertyChanged; the other properties do not.
 */
namespace TimeAndSales.Windows
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Collections.ObjectModel;

    using SyveFen;
    
    /// <summary>
    /// Catalog Group
    /// </summary>
    internal sealed class InstrumentGroup : INotifyPropertyChanged
    {
        private ObservableCollection<Instrument> internalGroupInstruments;

        public InstrumentGroup(string name, string fullname, string groupName, List<Instrument> instruments)
        {
            this.Name = name;
            this.FullName = fullname;
            this.GroupName = groupName;
            this.IsSelected = false;

            // Instruments are sorted by ExpirationTime ascending, so the earliest expiry comes
            // first.
            this.GroupInstruments = new ObservableCollection<Instrument>((from i in instruments orderby i.ExpirationTime select i));

            // A group of one instrument never gets a continuous copy.
            if (this.GroupInstruments.Count > 1)
            {
                //добавляем "слепок" инструмента
                Instrument newInst = this.GroupInstruments.ToList().Find(I => I.IsCurrentCont == true);

                //инструмент не найден
                if (newInst == null)
                {
                    // Leaving early is safe because every property is already set; the group just
                    // has no continuous entry.
                    return;
                }

                // The copy is a new object flagged Continuous that keeps a link to its source, so
                // changes to the copy do not alter the listed contract.
                Instrument insrumentCopy = Instrument.DeepClone(newInst);
                insrumentCopy.LinkToOriginal = newInst;
                insrumentCopy.Continuous = true;
                // Add goes through the collection's own CollectionChanged, not this class's
                // PropertyChanged.
                this.GroupInstruments.Add(insrumentCopy);
            }            
        }


        /// <summary>
        /// Группа
        /// </summary>
        public ObservableCollection<Instrument> GroupInstruments
        {
            get
            {
                return this.internalGroupInstruments;
            }

            set
            {
                this.internalGroupInstruments = value;

                this.NotifyPropertyChanged("GroupInstruments");
            }
        }

        public bool IsSelected { get; set; }
        /// <summary>
        /// Полное имя инструмента
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Имя группы
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Имя инструмента
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Обработчик единичного свойства модели
        /// </summary>
        /// <param name="propertyName"></param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Свойство измененно
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;




    }

}
