/*
 * Holds the user-adjustable options of a trading view and raises PropertyChanged on every
 * assignment, so a bound editor or view can refresh. The localized display name, category and
 * description attributes group the properties in a property grid, and Browsable(false) hides
 * ShowOrders and AutoCenterInterval from it. Numeric setters clamp their input: row height to at
 * least 10, auto-center speed to 1–30, the interval in minutes to 1–5 and the interval in seconds
 * to 1–60000. Setting AutoCenterInterval also overwrites AutoCenterIntervalSec, so a seconds value
 * assigned before it is lost.
 */
namespace SyveFen.TradingModule {
    using OBVENO.Common.Localization;
    using OBVENO.Types;
    using Properties;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    #pragma warning disable
    [LocalizedDisplayName(typeof(Resources), "CommonSettings")]
    public class TradingSettings : INotifyPropertyChanged
    {
        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        // Methods
        public TradingSettings()
        {
        }

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied into a local first, so a subscriber removed on another thread
            // between the null check and the call cannot turn the call into a null reference.
            PropertyChangedEventHandler propertyChangedEvent = this.PropertyChanged;
            if (propertyChangedEvent != null)
            {
                propertyChangedEvent(this, new PropertyChangedEventArgs(name));
            }
        }

        // Properties
        [Browsable(false)]
        public bool ShowOrders
        {
            get
            {
                return this._showOrders;
            }
            set
            {
                this._showOrders = value;
                this.OnPropertyChanged("ShowOrders");
            }
        }

        [LocalizedDescription(typeof(Resources), "SimpleOrderEntryDescription"), LocalizedCategory(typeof(Resources), "Tradingfunctions"), LocalizedDisplayName(typeof(Resources), "SimpleOrderEntry")]
        public bool SimpleOrderEntry
        {
            get
            {
                return this._simpleOrderentrymode;
            }
            set
            {
                this._simpleOrderentrymode = value;
                this.OnPropertyChanged("SimpleOrderEntry");
            }
        }

        [LocalizedCategory(typeof(Resources), "Tradingfunctions"), LocalizedDisplayName(typeof(Resources), "OneClickMode")]
        public bool OneClickMode
        {
            get
            {
                return this._oneclickmode;
            }
            set
            {
                this._oneclickmode = value;
                this.OnPropertyChanged("OneClickMode");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "CloseOutstandingOrders"), LocalizedCategory(typeof(Resources), "Tradingfunctions")]
        public bool CloseOutstandingOrders
        {
            get
            {
                return this._closeOutstandingOrders;
            }
            set
            {
                this._closeOutstandingOrders = value;
                this.OnPropertyChanged("CloseOutstandingOrders");
            }
        }

        [LocalizedCategory(typeof(Resources), "StopSettings"), LocalizedDisplayName(typeof(Resources), "StopLimitSlippage")]
        public int StopLimitSlippage
        {
            get
            {
                return this._stopLimitSlippage;
            }
            set
            {
                this._stopLimitSlippage = value;
                this.OnPropertyChanged("StopLimitSlippage");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "StopasStopLimit"), LocalizedCategory(typeof(Resources), "StopSettings")]
        public bool IsStopLimit
        {
            get
            {
                return this._stoplimitmode;
            }
            set
            {
                this._stoplimitmode = value;
                this.OnPropertyChanged("IsStopLimit");
            }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings"), LocalizedDisplayName(typeof(Resources), "RowsHeight")]
        public int RowHeight
        {
            get
            {
                // The value is clamped on read as well, so the getter never returns less than 10
                // whatever the field holds; the initial 15 passes both clamps unchanged.
                return Math.Max(this._rowHeight, 10);
            }
            set
            {
                // Example: assigning 4 stores 10, while assigning 22 stores 22.
                this._rowHeight = Math.Max(10, value);
                this.OnPropertyChanged("RowHeight");
            }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings"), LocalizedDisplayName(typeof(Resources), "BackGround")]
        public System.Windows.Media.Color MediaBackColor
        {
            get
            {
                // This property has no field of its own; it converts between the public
                // System.Drawing BackColor field and a WPF media color through ColorHelper, so
                // both views of the colour stay in step.
                return ColorHelper.To(this.BackColor);
            }
            set
            {
                this.BackColor = ColorHelper.To(value);
                this.OnPropertyChanged("BackColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "AutoCenterSettings"), LocalizedDisplayName(typeof(Resources), "AutoCenterSpeed")]
        public int AutoCenterSpeed
        {
            get
            {
                return this._autocenterspeed;
            }
            set
            {
                // Example: 0 becomes 1, 45 becomes 30, and 12 is kept.
                this._autocenterspeed = Math.Max(1, Math.Min(value, 30));
                this.OnPropertyChanged("AutoCenterSpeed");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "AutoCenterInterval"), LocalizedCategory(typeof(Resources), "AutoCenterSettings")]
        public int AutoCenterIntervalSec
        {
            get
            {
                return this._autocenterintervalSec;
            }
            set
            {
                // Zero or a negative number becomes 1, and anything above 60000 becomes 60000.
                this._autocenterintervalSec = Math.Max(1, Math.Min(value, 60000));
                this.OnPropertyChanged("AutoCenterInterval");
            }
        }

        [Browsable(false), LocalizedCategory(typeof(Resources), "AutoCenterSettings"), LocalizedDisplayName(typeof(Resources), "AutoCenterInterval")]
        public int AutoCenterInterval
        {
            get
            {
                return this._autocenterinterval;
            }
            set
            {
                // Example: assigning 3 keeps 3 and sets AutoCenterIntervalSec to 180, while
                // assigning 9 is clamped to 5 and gives 300, which is within the seconds setter's
                // range.
                this._autocenterinterval = Math.Max(1, Math.Min(value, 5));
                // The value goes through the seconds property, so its clamp and its notification
                // run too, and one assignment here raises the AutoCenterInterval notification
                // twice.
                this.AutoCenterIntervalSec = this._autocenterinterval * 60;
                this.OnPropertyChanged("AutoCenterInterval");
            }
        }

        // Fields
        public Color BackColor = Color.SlateGray;
        private bool _closeOutstandingOrders;
        /// <summary>
        /// The defaults agree with each other: 1 minute matches the 60 seconds that the
        /// AutoCenterInterval setter would derive from it.
        /// </summary>
        private int _autocenterinterval = 1;
        private int _autocenterintervalSec = 60;
        /// <summary>
        /// The default speed of 30 is the upper bound of the AutoCenterSpeed clamp.
        /// </summary>
        private int _autocenterspeed = 30;
        private bool _oneclickmode = true;
        private int _rowHeight = 15;
        private bool _showOrders = true;
        private bool _simpleOrderentrymode = true;
        private bool _stoplimitmode = true;
        private int _stopLimitSlippage = 1;
    }
}
