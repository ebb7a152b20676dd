/*
 * Holds the settings of the tape analyzer: color, shape and size, plus trade filters on volume,
 * tick count, trade count, time and direction. The Color, FixedSizes and Size setters call
 * CreateEvent after storing. VisualType and the filter setters store the value without calling it,
 * some of them after clamping to a minimum. A nested Direction enum selects buys, sells or all
 * trades.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using SyveFen.Indicators.other;
using OBVENO.Common;
using OBVENO.Indicators;
using OBVENO.Types;
using OBVENO.Common.Localization;
using SyveFen.Properties;
using Color = System.Windows.Media.Color;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class TapeAnalyzerSettings : IndicatorSettings
    {
        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public Color Color
        {
            get { return color.To(); }
            // Converts the public System.Drawing.Color field, Magenta by default, to a WPF Color;
            // the setter converts back.
            set { color = value.To(); CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "FixedSizes")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public bool FixedSizes
        {
            get { return fixedSizes; }
            set { fixedSizes = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "Size")]
        public int Size
        {
            get { return size; }
            // Stored without a minimum; the default is 10.
            set { size = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "VisualMode")]
        public ObjectType VisualType
        {
            get { return visualType; }
            // Stores the shape without calling CreateEvent.
            set { visualType = value; }
        }

        [LocalizedCategory(typeof(Resources), "Filters")]
        [LocalizedDisplayName(typeof(Resources), "AutoFilter")]
        public bool AutoFilter
        {
            get { return autoFilter; }
            // Defaults to false, since the backing field has no initialiser.
            set { autoFilter = value; }
        }

        [LocalizedDisplayName(typeof(Resources), "MinVolume")]
        [LocalizedCategory(typeof(Resources), "Filters")]
        public int MinVol
        {
            get { return _minVol; }
            // Negative values become 0, and 0 itself is allowed.
            set { _minVol = Math.Max(value, 0); }
        }

        [LocalizedCategory(typeof(Resources), "Filters")]
        [DisplayName("Ticks count")]
        public int TickCount
        {
            get { return tickCount; }
            // Values below 1 become 1; the default is 1.
            set { tickCount = Math.Max(value, 1); }
        }

        [DisplayName("Minimum trades count")]
        [LocalizedCategory(typeof(Resources), "Filters")]
        public int MinTradesCount
        {
            get { return _minTrades; }
            // Values below 1 become 1; the default is 50.
            set { _minTrades = Math.Max(value, 1); }
        }

        [DisplayName("Time Filter")]
        [LocalizedCategory(typeof(Resources), "Filters")]
        public int TimeFilter
        {
            get { return _timeFilter; }
            // Negative values become 0; the default is 1.
            set { _timeFilter = Math.Max(value, 0); }
        }

        [LocalizedCategory(typeof(Resources), "Filters")]
        [DisplayName("Trade Type")]
        public Direction TradeType
        {
            get { return _tradeType; }
            // Uses the nested Direction enum; the default is All.
            set { _tradeType = value; }
        }

        [DisplayName("Maximum Volume")]
        [Category("Filters")]
        public int MaxVol
        {
            get { return maxVol; }
            // Stored as given with no bound; the default is 10.
            set { maxVol = value; }
        }

        /// <summary>
        /// A public field, so direct writes bypass the Color property.
        /// </summary>
        public System.Drawing.Color color = System.Drawing.Color.Magenta;
        private int maxVol = 10;
        private bool autoFilter;
        private int _minVol;
        private int tickCount = 1;
        private int _minTrades = 50;
        private int _timeFilter = 1;
        private ObjectType visualType = ObjectType.Ellipse;
        private int size = 10;
        private Direction _tradeType = Direction.All;
        private bool fixedSizes;

        /// <summary>
        /// Picks which trades the filters consider: Buy for buys only, Sell for sells only, All for
        /// every trade.
        /// </summary>
        public enum Direction
        {
            /// <summary>
            /// Только покупки
            /// </summary>
            Buy,
            /// <summary>
            /// Только продажи
            /// </summary>
            Sell,
            /// <summary>
            /// Все сделки
            /// </summary>
            All
        }

        /// <summary>
        /// Returns a localized display name looked up by numeric key.
        /// </summary>
        public override string ToString() => ResourceStrings.LookupString(-1879464634);
    }
}
