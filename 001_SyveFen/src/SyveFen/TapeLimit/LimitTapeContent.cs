/*
 * Holds one row of a limit tape for data binding. The caller sets the plain string columns, while
 * each brush is rebuilt from the colour settings of the AccountItem passed to the constructor
 * every time it is read. A settings change therefore shows on the next binding read without the
 * row being set again. The New flags, IsBoth and the Type code choose which configured colour each
 * brush takes.
 */
using System;
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows.Media;
using ChartWindows;

namespace SyveFen.TapeLimit
{
    public class LimitTapeContent : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the time zone offset for strTime and every colour the brushes use, so it must
        /// be non-null before any of them is read.
        /// </summary>
        private AccountItem Stape;

        public LimitTapeContent(AccountItem stape)
        {
            Stape = stape;
        }

        public DateTime time = DateTime.MinValue;
        /// <summary>
        /// Shifts the stored time by the instrument's time zone in hours before formatting, so a
        /// change to it shows on the next read of this property.
        /// </summary>
        public string strTime { get { return time.AddHours(Stape.CurrentInstrument.TimeZoneOffset).ToString("HH:mm:ss"); } }

        /// <summary>
        /// Type code read only by color: 2 and 4 give SellColor, 0 gives BetweenColor, and any
        /// other value, for example 1 or 3, gives BuyColor.
        /// </summary>
        public int Type;
        public bool dAskIsNew = false;
        public bool IsBoth = false;
        public bool dBidIsNew = false;

        public string Bid { get; set; }
        public string Sizes { get; set; }
        public string dBid { get; set; }
        public string dAsk { get; set; }
        public string Result { get; set; }
        public string Ask { get; set; }
        public string Price { get; set; }
        public string Vol { get; set; }
        public string Extra { get; set; }
        public string Ostatok { get; set; }
        /// <summary>
        /// The setters of this brush and the next few ignore the assigned value, so the getter
        /// always reflects the current flags and settings.
        /// </summary>
        public Brush dAskBrush { get {
                if (dAskIsNew) return new SolidColorBrush(Stape.Settings.NewlevelColor);
                return new SolidColorBrush(Stape.Settings.SellColor);
            } set { } }
        public Brush dBidBrush { get {
                if (dBidIsNew) return new SolidColorBrush(Stape.Settings.NewlevelColor);
                return new SolidColorBrush(Stape.Settings.BuyColor);
            } set { } }

        /// <summary>
        /// IsBoth is checked first: with IsBoth and dBidIsNew both true the result is
        /// NewlevelColor, with only dBidIsNew true it is BuyColor, and with neither it is
        /// SellColor.
        /// </summary>
        public Brush ResultBrush
        {
            get
            {
                if (IsBoth) return new SolidColorBrush(Stape.Settings.NewlevelColor);
                if (dBidIsNew) return new SolidColorBrush(Stape.Settings.BuyColor);
                return new SolidColorBrush(Stape.Settings.SellColor);
            }
            set { }
        }


        public Brush color
        {
            get
            {
                if (Type == 2 || Type == 4) { return new SolidColorBrush(Stape.Settings.SellColor); }
                if (Type == 0) { return new SolidColorBrush(Stape.Settings.BetweenColor); }
                return new SolidColorBrush(Stape.Settings.BuyColor);
            }
            set { }
        }

        public Brush BackgroundBrush
        {
            get {

                return new SolidColorBrush(Stape.Settings.BackGround);
            }
            // The assigned value is dropped; setting this property only raises PropertyChanged.
            set {
                OnPropertyChanged("BG");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)

        {
            if (this.PropertyChanged != null)

                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
