/*
 * Holds the user-editable settings of the tape-patterns overlay and builds the chart panel that
 * shows it. Each property has localized category and display-name attributes, and some have a
 * PropertyOrder, so a property grid can group and sort them. Most setters store the value, clamped
 * where a range applies, and then call CreateEvent. GetPanel passes this same object to a new
 * TapePatternsIndicator, so later edits change the instance that indicator holds. The nested
 * TicksType enum supplies the choices for CalculationMode.
 */
using System;
using System.Drawing;
using OBVENO.Common.Localization;
using SyveFen.Indicators.other;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using OBVENO.Types;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using OBVENO.Indicators;
using Color = System.Windows.Media.Color;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public class TapePatternsSettings : IndicatorSettings
    {
        #region Fields

        /// <summary>
        /// The time-filter fields start at their defaults: off, with TimeFrom and TimeTo both
        /// zero-length TimeSpans.
        /// </summary>
        private bool _useTimeFilter;
        private TimeSpan _timefrom;
        private TimeSpan _timeto;
        /// <summary>
        /// Backing delegate for the onChanging event. It is read and replaced only through the
        /// Interlocked loops in the event accessors.
        /// </summary>
        private EventHandler _changing;
        /// <summary>
        /// Default size of the drawn objects. MinSize and MaxSize below start at 5 and 50.
        /// </summary>
        private int _size = 10;
        private bool _fixedSizes;
        /// <summary>
        /// Numeric defaults are a minimum cumulative volume of 100, a time filter of 1000 and a
        /// range filter of 1. MinVol, MaxVol and MaxCumulativeVolume start at 0.
        /// </summary>
        private int _mincumVol = 100;
        private bool _searchPrintsInsideTimeFiilter;
        private int _timefilter = 1000;
        private int _minVol;
        private int _maxVol;
        private int _rangefilter = 1;
        private TicksType _calcMode;
        /// <summary>
        /// Both transparency defaults (70 for visual objects, 20 for cluster selection) lie inside
        /// the 0..100 range their setters enforce.
        /// </summary>
        private int _visualobjectstransparency = 70;
        private int _maxcumVol;
        private int _transparency = 20;
        private int _maxSize = 50;
        private int _minSize = 5;
        /// <summary>
        /// Colors are stored as System.Drawing.Color in public fields. The WPF-typed properties
        /// further down convert to and from them with To(). Assigning these fields directly skips
        /// the CreateEvent call the property setters make.
        /// </summary>
        public System.Drawing.Color BuyColor = System.Drawing.Color.Green;
        public System.Drawing.Color SellColor = System.Drawing.Color.Red;
        /// <summary>
        /// Objects are drawn as bubbles until VisualType is changed.
        /// </summary>
        private ObjectType visualType = ObjectType.Bubbles;
        public System.Drawing.Color betweencolor = System.Drawing.Color.Gray;

        #endregion

        #region Constructor

        public TapePatternsSettings()
        {
            // Marks these settings as not offered for spread charts.
            IsSupportedSpreadCharts = false;
        }

        #endregion

        #region Public methods


        /// <summary>
        /// Creates the indicator from the chart's instrument, the chart itself and this settings
        /// object, which is passed by reference, not copied. OverlayOnPrice is set to true.
        /// </summary>
        public override Panel GetPanel(ChartCore chartBox)
        {
            return new Panel { Indicator = new TapePatternsIndicator(chartBox.Data.Instrument, chartBox, this), OverlayOnPrice = true };
        }

        #endregion

        #region Properties

        /// <summary>
        /// The PropertyOrder values 10, 20 and 30 order the three time-filtration properties within
        /// their category.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "UseTimeFilter")]
        [LocalizedCategory(typeof(Properties.Resources), "TimeFiltration")]
        [PropertyOrder(10)]
        public bool UseTimeFilter { get => _useTimeFilter; set { _useTimeFilter = value; CreateEvent(); } }

        [PropertyOrder(20)]
        [LocalizedCategory(typeof(Properties.Resources), "TimeFiltration")]
        [LocalizedDisplayName(typeof(Properties.Resources), "TimeFrom")] public TimeSpan TimeFrom { get => _timefrom; set { _timefrom = value; CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "TimeFiltration")]
        [LocalizedDisplayName(typeof(Properties.Resources), "TimeTo")]
        [PropertyOrder(30)]
        public TimeSpan TimeTo { get => _timeto; set { _timeto = value; CreateEvent(); } }

        /// <summary>
        /// Custom accessors update _changing without a lock, so concurrent subscribers and
        /// unsubscribers do not overwrite each other's changes.
        /// </summary>
        public event EventHandler onChanging
        {
            add
            {
                // Takes a snapshot of the current delegate list. Every attempt builds its new list
                // from this snapshot.
                var onChanging = _changing;
                EventHandler onChangingPre;
                do
                {
                    onChangingPre = onChanging;
                    var onChangingCpy = (EventHandler)Delegate.Combine(onChangingPre, value);
                    // The swap happens only if _changing still equals the snapshot. Otherwise
                    // CompareExchange returns the newer value, and the loop retries with it until
                    // no other thread has intervened.
                    onChanging = System.Threading.Interlocked.CompareExchange(ref _changing, onChangingCpy, onChangingPre);
                }
                while (onChanging != onChangingPre);
            }
            remove
            {
                // Mirrors the add loop. Delegate.Remove returns the list unchanged when the
                // handler is not in it, so removing an unknown handler is harmless.
                var onChanging = _changing;
                EventHandler onChangingPre;
                do
                {
                    onChangingPre = onChanging;
                    var onChangingCpy = (EventHandler)Delegate.Remove(onChangingPre, value);
                    onChanging = System.Threading.Interlocked.CompareExchange(ref _changing, onChangingCpy, onChangingPre);
                }
                while (onChanging != onChangingPre);
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "MinPrintVolume")]
        [LocalizedCategory(typeof(Properties.Resources), "Calculation")]
        [PropertyOrder(10)]
        public int MinVol { get => _minVol; set { _minVol = Math.Max(0, value); CreateEvent(); } }

        [PropertyOrder(20)]
        [LocalizedCategory(typeof(Properties.Resources), "Calculation")]
        [LocalizedDisplayName(typeof(Properties.Resources), "MaxPrintVolume")] public int MaxVol { get => _maxVol; set { _maxVol = Math.Max(0, value); CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Calculation")]
        [PropertyOrder(30)]
        [LocalizedDisplayName(typeof(Properties.Resources), "MinCumulativeVolume")]
        public int MinCumulativeVolume { get => _mincumVol; set { _mincumVol = Math.Max(0, value); CreateEvent(); } }

        [PropertyOrder(40)]
        [LocalizedDisplayName(typeof(Properties.Resources), "MaxCumulativeVolume")]
        [LocalizedCategory(typeof(Properties.Resources), "Calculation")]
        public int MaxCumulativeVolume { get => _maxcumVol; set { _maxcumVol = Math.Max(0, value); CreateEvent(); } }

        [LocalizedDisplayName(typeof(Properties.Resources), "TimeFilter")]
        [LocalizedCategory(typeof(Properties.Resources), "Calculation")]
        [PropertyOrder(50)]
        public int TimeFilter { get => _timefilter; set { _timefilter = Math.Max(0, value); CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Calculation")]
        [PropertyOrder(50)]
        [LocalizedDisplayName(typeof(Properties.Resources), "SearchPrintsInsideTimeFilter")] public bool SearchPrintsInsideTimeFilter { get => _searchPrintsInsideTimeFiilter; set { _searchPrintsInsideTimeFiilter = value; CreateEvent(); } }

        [LocalizedDisplayName(typeof(Properties.Resources), "RangeFilter")]
        [LocalizedCategory(typeof(Properties.Resources), "Calculation")]
        [PropertyOrder(60)]
        public int RangeFilter { get => _rangefilter; set { _rangefilter = Math.Max(0, value); CreateEvent(); } }

        /// <summary>
        /// Defaults to TicksType.Any, the enum's first member, because the backing field is never
        /// initialized.
        /// </summary>
        [PropertyOrder(70)]
        [LocalizedDisplayName(typeof(Properties.Resources), "CalculationMode")]
        [LocalizedCategory(typeof(Properties.Resources), "Calculation")]
        public TicksType CalculationMode { get => _calcMode; set { _calcMode = value; CreateEvent(); } }


        [LocalizedCategory(typeof(Properties.Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Properties.Resources), "VisualObjectsTransparency")]
        public int VisualObjectsTransparency { get => _visualobjectstransparency; set { _visualobjectstransparency = Math.Min(Math.Max(0, value), 100); CreateEvent(); } }

        [LocalizedDisplayName(typeof(Properties.Resources), "ClusterSelectionTransparency")]
        [LocalizedCategory(typeof(Properties.Resources), "Visualization")]
        public int Transparency { get => _transparency; set { _transparency = Math.Min(Math.Max(0, value), 100); CreateEvent(); } }

        [LocalizedDisplayName(typeof(Properties.Resources), "FixedSizes")]
        [LocalizedCategory(typeof(Properties.Resources), "Visualization")]
        public bool FixedSizes { get => _fixedSizes; set { _fixedSizes = value; CreateEvent(); } }

        [LocalizedDisplayName(typeof(Properties.Resources), "Size")]
        [LocalizedCategory(typeof(Properties.Resources), "Visualization")]
        public int Size { get => _size; set { _size = value; CreateEvent(); } }

        [LocalizedDisplayName(typeof(Properties.Resources), "MaximumSize")]
        [LocalizedCategory(typeof(Properties.Resources), "Visualization")]
        public int MaxSize { get => _maxSize; set { _maxSize = value; CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Properties.Resources), "MinimumSize")]
        public int MinSize { get => _minSize; set { _minSize = value; CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Properties.Resources), "VisualMode")]
        public ObjectType VisualType { get => visualType; set { visualType = value; CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Colors")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Betweencolor")]
        public Color BetweenColor { get => betweencolor.To(); set { betweencolor = value.To(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Colors")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Buys")]
        public Color buycolor { get => BuyColor.To(); set { BuyColor = value.To(); CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Colors")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Sells")]
        public Color sellcolor { get => SellColor.To(); set { SellColor = value.To(); CreateEvent(); } }

        #endregion

        #region Other
        public override string ToString()
        {
            // Returns the localized indicator name, looked up by a numeric resource key.
            return ResourceStrings.LookupString(-1879464654);
        }

        #endregion

        /// <summary>
        /// Tick filter choices for CalculationMode. Each member carries a localized display name
        /// for the property grid.
        /// </summary>
        public enum TicksType
        {
            [LocalizedDisplayName(typeof(Properties.Resources), "Any")]
            Any,
            [LocalizedDisplayName(typeof(Properties.Resources), "Bid")]
            Bid,
            [LocalizedDisplayName(typeof(Properties.Resources), "Ask")]
            Ask,
            [LocalizedDisplayName(typeof(Properties.Resources), "Between")]
            Between,
            [LocalizedDisplayName(typeof(Properties.Resources), "BidOrAsk")]
            BidOrAsk,
        }
    }
}
