/*
 * Holds the user-editable settings of a chart overlay indicator and builds that indicator for a
 * chart. The chart host asks IsAvailableForChartBox whether the indicator may be added, then calls
 * GetPanel, which passes this settings instance to a new MarketDivergenceIndicator. Every integer
 * setter clamps its input to zero or more. Most setters call the inherited CreateEvent after
 * storing the new value. Colors are kept internally as System.Drawing.Color and exposed as
 * System.Windows.Media.Color, with ColorHelper.To converting in both directions.
 */
using OBVENO.Common.Localization;
using OBVENO.Indicators;
using OBVENO.Types;
using SyveFen.Properties;

using System.Linq;

namespace SyveFen.Indicators.IndicatorsParameters
{
    /// <summary>
    /// Sealed settings type; CreateEvent, the support flags and the Height-free panel contract come
    /// from IndicatorSettings, and this class adds only its own fields, checks and properties.
    /// </summary>
    public sealed class MarketDivergenceSettings : IndicatorSettings
    {
        #region Fields

        /// <summary>
        /// Bounds for the volume, bids, asks, per-side volume and separated-print filters. Each
        /// starts at 0 because int fields default to zero, and the setters below never store a
        /// value under 0, so none of these fields ever holds a negative number.
        /// </summary>
        private int _volFrom;
        private int _volTo;
        private int _bidFrom;
        private int _bidTo;
        private int _bidFromVolume;
        private int _bidToVolume;
        private int _askFromVolume;
        private int _askToVolume;
        private int _minPrintFilter;
        private int _maxPrintFilter;
        private int _askFrom;
        private int _askTo;

        /// <summary>
        /// Width starts at 50, and every one of the eight column flags starts true.
        /// </summary>
        private int _width = 50;
        private bool _showBidsColumn = true;
        private bool _showAsksColumn = true;
        private bool _showTradesAtAsksColumn = true;
        private bool _showTradesAtBidsColumn = true;
        private bool _showDeltaColumn = true;
        private bool _showCumulativeSellsColumn = true;
        private bool _showCumulativeBuysColumn = true;
        private bool _showLastOperationDirectionColumn = true;

        /// <summary>
        /// Default colors are opaque ARGB values with alpha 255; only the font color uses a named
        /// color, black.
        /// </summary>
        private System.Drawing.Color _bidsColor = System.Drawing.Color.FromArgb(255, 214, 139, 143);
        private System.Drawing.Color _tradesBidsColor = System.Drawing.Color.FromArgb(255, 109, 70, 71);
        private System.Drawing.Color _asksColor = System.Drawing.Color.FromArgb(255, 107, 153, 107);
        private System.Drawing.Color _tradesAsksColor = System.Drawing.Color.FromArgb(255, 55, 79, 55);
        private System.Drawing.Color _deltaColor = System.Drawing.Color.FromArgb(255, 128, 128, 128);
        private System.Drawing.Color _sellsColor = System.Drawing.Color.FromArgb(255, 128, 59, 59);
        private System.Drawing.Color _buysColor = System.Drawing.Color.FromArgb(255, 74, 129, 49);
        private System.Drawing.Color _directionColor = System.Drawing.Color.FromArgb(255, 179, 172, 117);
        private System.Drawing.Color _fontColor = System.Drawing.Color.Black;
        #endregion

        #region Constructors

        /// <summary>
        /// Clears both support flags exposed by the base class, which makes IsAvailableForChartBox
        /// reject charts with no instrument and Russian-market instruments for this indicator.
        /// </summary>
        public MarketDivergenceSettings()
        {
            IsSupportedSpreadCharts = false;
            IsSupportedRussianMarket = false;
        }

        #endregion

        #region methods

        /// <summary>
        /// Decides by a chain of early returns, where the first failing check yields false.
        /// Example: with settings loaded and a non-Russian instrument, the result equals
        /// IsSupportedAmericanMarket, whose value is not set in this class.
        /// </summary>
        public override bool IsAvailableForChartBox(Chartingg.ChartCore e)
        {
            // Checked first, before e.Data is touched, so nothing is offered until the application
            // session reports its settings as loaded.
            if (!AppSession.IsSettingsLoaded())
                return false;

            // A chart with no instrument passes only if spread charts are supported; the
            // constructor sets that flag to false, so such charts are rejected.
            if (e.Data.Instrument == null && !IsSupportedSpreadCharts)
                return false;

            // The remaining two checks split instruments by IsRussianMarket, so each chart with an
            // instrument is tested against exactly one of the two market flags.
            if (e.Data.Instrument != null && e.Data.Instrument.IsRussianMarket() && !IsSupportedRussianMarket)
                return false;

            if (e.Data.Instrument != null && !e.Data.Instrument.IsRussianMarket() && !IsSupportedAmericanMarket)
                return false;

            return true;
        }

        /// <summary>
        /// Return Panel to be used for the chart specified
        /// </summary>
        public override Indicators.other.Panel GetPanel(Chartingg.ChartCore e)
        {
            // Wraps a new MarketDivergenceIndicator, built from the chart's instrument, the chart
            // itself and this settings instance, in a panel with OverlayOnPrice set.
            return new Indicators.other.Panel
            {
                Indicator = new MarketDivergenceIndicator(e.Data.Instrument, e, this),
                OverlayOnPrice = true
            };
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Bounds of the separated-prints filter. Like every integer setter here, Math.Max raises a
        /// negative input to 0 before CreateEvent is called. For example, setting -5 stores 0 and
        /// setting 12 stores 12.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.MinVolume))]
        [System.ComponentModel.Category("7.Separated Prints Filters")]
        public int MinPrintFilter
        {
            get => _minPrintFilter;
            set
            {
                _minPrintFilter = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("7.Separated Prints Filters")]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.MaxVol))]
        public int MaxPrintFilter
        {
            get => _maxPrintFilter;
            set
            {
                _maxPrintFilter = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        /// <summary>
        /// Bids range filter. From and To are clamped independently, so nothing stops BidFrom from
        /// exceeding BidTo, and the pair is stored as given.
        /// </summary>
        [System.ComponentModel.Category("1.Bids Filter")]
        [System.ComponentModel.DisplayName("Bids from")]
        public int BidFrom
        {
            get => _bidFrom;
            set
            {
                _bidFrom = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("1.Bids Filter")]
        [System.ComponentModel.DisplayName("Bids to")]
        public int BidTo
        {
            get => _bidTo;
            set
            {
                _bidTo = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("2.Asks Filter")]
        [System.ComponentModel.DisplayName("Asks from")]
        public int AskFrom
        {
            get => _askFrom;
            set
            {
                _askFrom = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("2.Asks Filter")]
        [System.ComponentModel.DisplayName("Asks to")]
        public int AskTo
        {
            get => _askTo;
            set
            {
                _askTo = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        /// <summary>
        /// Overall volume range. It shares its display names with the separated-prints pair above
        /// and is told apart only by its category.
        /// </summary>
        [System.ComponentModel.Category("3.Volume Filter")]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.MinVolume))]
        public int VolFrom
        {
            get => _volFrom;
            set
            {
                _volFrom = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.MaxVol))]
        [System.ComponentModel.Category("3.Volume Filter")]
        public int VolTo
        {
            get => _volTo;
            set
            {
                _volTo = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        /// <summary>
        /// Clamped to zero or more like the filters; starts at 50.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Width))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Settings))]
        public int Width
        {
            get => _width;
            set
            {
                _width = System.Math.Max(value, 0);
                
            }
        }

        /// <summary>
        /// Separate bid-side and ask-side volume ranges, distinct from the Bids and Asks filters
        /// above despite using the same display names. Each value is clamped to zero or more on its
        /// own, with no check against its partner.
        /// </summary>
        [System.ComponentModel.DisplayName("Bids from")]
        [System.ComponentModel.Category("5.Bids Volume Filter")]
        public int BidFromVolume
        {
            get => _bidFromVolume;
            set
            {
                _bidFromVolume = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        [System.ComponentModel.DisplayName("Bids to")]
        [System.ComponentModel.Category("5.Bids Volume Filter")]
        public int BidToVolume
        {
            get => _bidToVolume;
            set
            {
                _bidToVolume = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("6.Asks Volume Filter")]
        [System.ComponentModel.DisplayName("Asks from")]
        public int AskFromVolume
        {
            get => _askFromVolume;
            set
            {
                _askFromVolume = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("6.Asks Volume Filter")]
        [System.ComponentModel.DisplayName("Asks to")]
        public int AskToVolume
        {
            get => _askToVolume;
            set
            {
                _askToVolume = System.Math.Max(value, 0);
                CreateEvent();
            }
        }

        /// <summary>
        /// Column visibility flags are stored exactly as given, and each change calls CreateEvent.
        /// </summary>
        [System.ComponentModel.Category("8. Columns")]
        [System.ComponentModel.DisplayName("Show Bids Column")]
        public bool ShowBidsColumn
        {
            get => _showBidsColumn;
            set
            {
                _showBidsColumn = value;
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("8. Columns")]
        [System.ComponentModel.DisplayName("Show Asks Column")]
        public bool ShowAsksColumn
        {
            get => _showAsksColumn;
            set
            {
                _showAsksColumn = value;
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("8. Columns")]
        [System.ComponentModel.DisplayName("Show Trades at Asks Column")]
        public bool ShowTradesAtAsksColumn
        {
            get => _showTradesAtAsksColumn;
            set
            {
                _showTradesAtAsksColumn = value;
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("8. Columns")]
        [System.ComponentModel.DisplayName("Show Trades at Bids Column")]
        public bool ShowTradesAtBidsColumn
        {
            get => _showTradesAtBidsColumn;
            set
            {
                _showTradesAtBidsColumn = value;
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("8. Columns")]
        [System.ComponentModel.DisplayName("Show Delta Column")]
        public bool ShowDeltaColumn
        {
            get => _showDeltaColumn;
            set
            {
                _showDeltaColumn = value;
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("8. Columns")]
        [System.ComponentModel.DisplayName("Show Cumulative Sells Column")]
        public bool ShowCumulativeSellsColumn
        {
            get => _showCumulativeSellsColumn;
            set
            {
                _showCumulativeSellsColumn = value;
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("8. Columns")]
        [System.ComponentModel.DisplayName("Show Cumulative Buys Column")]
        public bool ShowCumulativeBuysColumn
        {
            get => _showCumulativeBuysColumn;
            set
            {
                _showCumulativeBuysColumn = value;
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("8. Columns")]
        [System.ComponentModel.DisplayName("Show Direction of Last Operation Column")]
        public bool ShowLastOperationDirectionColumn
        {
            get => _showLastOperationDirectionColumn;
            set
            {
                _showLastOperationDirectionColumn = value;
                CreateEvent();
            }
        }

        /// <summary>
        /// The getter converts the stored System.Drawing.Color to a WPF color on each read, and the
        /// setter converts it back. The property editor therefore works with WPF colors while the
        /// field keeps the drawing type.
        /// </summary>
        [System.ComponentModel.Category("9. Colors")]
        [System.ComponentModel.DisplayName("Bids Color")]
        public System.Windows.Media.Color BidsColor
        {
            get => ColorHelper.To(_bidsColor);
            set
            {
                _bidsColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("9. Colors")]
        [System.ComponentModel.DisplayName("Trades at Bids Color")]
        public System.Windows.Media.Color TradesBidsColor
        {
            get => ColorHelper.To(_tradesBidsColor);
            set
            {
                _tradesBidsColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("9. Colors")]
        [System.ComponentModel.DisplayName("Asks Color")]
        public System.Windows.Media.Color AsksColor
        {
            get => ColorHelper.To(_asksColor);
            set
            {
                _asksColor = ColorHelper.To(value);
                CreateEvent();
            }
        }


        [System.ComponentModel.Category("9. Colors")]
        [System.ComponentModel.DisplayName("Trades at Asks Color")]
        public System.Windows.Media.Color TradesAsksColor
        {
            get => ColorHelper.To(_tradesAsksColor);
            set
            {
                _tradesAsksColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("9. Colors")]
        [System.ComponentModel.DisplayName("Delta Color")]
        public System.Windows.Media.Color DeltaColor
        {
            get => ColorHelper.To(_deltaColor);
            set
            {
                _deltaColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("9. Colors")]
        [System.ComponentModel.DisplayName("Cumulative Sells Color")]
        public System.Windows.Media.Color SellsColor
        {
            get => ColorHelper.To(_sellsColor);
            set
            {
                _sellsColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        /// <summary>
        /// Backs _buysColor. Its spelling differs from the field and from the display name, and
        /// callers must bind to it exactly as spelled.
        /// </summary>
        [System.ComponentModel.Category("9. Colors")]
        [System.ComponentModel.DisplayName("Cumulative Buys Color")]
        public System.Windows.Media.Color BuylsColor
        {
            get => ColorHelper.To(_buysColor);
            set
            {
                _buysColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        [System.ComponentModel.Category("9. Colors")]
        [System.ComponentModel.DisplayName("Direction of Last Operation")]
        public System.Windows.Media.Color DirectionColor
        {
            get => ColorHelper.To(_directionColor);
            set
            {
                _directionColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        /// <summary>
        /// Text color, black by default, converted the same way as the other colors.
        /// </summary>
        [System.ComponentModel.Category("9. Colors")]
        [System.ComponentModel.DisplayName("Text Color")]
        public System.Windows.Media.Color FontColor
        {
            get => ColorHelper.To(_fontColor);
            set
            {
                _fontColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        #endregion

        /// <summary>
        /// Return human-readable string for current settings
        /// </summary>
        /// <returns>String represenation of the current settings</returns>
        public override string ToString() => "MarketDivergence";

    }
}
