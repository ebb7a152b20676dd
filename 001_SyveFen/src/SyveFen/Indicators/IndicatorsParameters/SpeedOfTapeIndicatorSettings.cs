/*
 * Holds the user-editable settings of the speed-of-tape indicator: colors, line width, filters and
 * calculation mode. Each property stores its value, clamping some numbers, and then calls
 * CreateEvent. Colors are kept as System.Drawing.Color fields, and the properties convert them to
 * and from System.Windows.Media.Color with To(). GetPanel builds a Panel whose
 * SpeedOfTapeIndicator receives this same settings object, so the indicator works from these
 * values.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Indicators;
using OBVENO.Types;
using SyveFen.Properties;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class SpeedOfTapeIndicatorSettings : ShowLegendedSettings
    {
        [LocalizedDisplayName(typeof(Resources), "PaintBars")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public bool PaintBars
        {
            get { return paintBars; }
            // Every setter in this class follows the same order: store the new value first, then
            // call CreateEvent, so anything reacting to the event already sees the updated value.
            set { paintBars = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color MainColor
        {
            // The backing field is a System.Drawing.Color; To() converts it to the WPF Color
            // exposed here, and the setter converts the incoming WPF Color back.
            get { return mainColor.To(); }
            set { mainColor = value.To(); CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "MaxSpeedColor")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public System.Windows.Media.Color MaxSpeedColor
        {
            get { return maxSpeed.To(); }
            set { maxSpeed = value.To(); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "SMAColor")]
        public System.Windows.Media.Color SMAColor
        {
            get { return sMAColor.To(); }
            set { sMAColor = value.To(); CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "LineWidth")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public int Width
        {
            get { return width; }
            // Clamped to at least 1: setting 0 or -3 stores 1, while 4 stays 4.
            set { width = Math.Max(value, 1); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Filters")]
        [LocalizedDisplayName(typeof(Resources), "AutoFilter")]
        public bool AutoFilter
        {
            get { return autoFilter; }
            set { autoFilter = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Filters")]
        [LocalizedDisplayName(typeof(Resources), "AutoFilterPeriod")]
        public int AutoFilterPeriod
        {
            get { return autoFilterPeriod; }
            // Values below 1 become 1, so a period of 0 is stored as 1.
            set { autoFilterPeriod = Math.Max(1, value); CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "TimeFilterSec")]
        [LocalizedCategory(typeof(Resources), "Filters")]
        public int Sec
        {
            get { return sec; }
            // Values below 1 become 1, so the time filter is always at least one.
            set { sec = Math.Max(1, value); CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "TradesFilter")]
        [LocalizedCategory(typeof(Resources), "Filters")]
        public int Trades
        {
            get { return trades; }
            // Values below 1 become 1, so the trade filter is always at least one.
            set { trades = Math.Max(1, value); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Filters")]
        [LocalizedDisplayName(typeof(Resources), "CalculationMode")]
        public SpeedOfTapeType Type
        {
            get { return type; }
            set { type = value; CreateEvent(); }
        }

        /// <summary>
        /// These fields are public, so code can read or write them directly; a direct write skips
        /// CreateEvent, which only the property setters call.
        /// </summary>
        public bool paintBars = true;

        public SpeedOfTapeType type = SpeedOfTapeType.Ticks;

        public System.Drawing.Color mainColor = System.Drawing.Color.Aqua;

        public System.Drawing.Color maxSpeed = System.Drawing.Color.Yellow;

        public System.Drawing.Color sMAColor = System.Drawing.Color.LightBlue;

        /// <summary>
        /// Private defaults are set by initialisers, so CreateEvent is not called for them.
        /// </summary>
        private bool autoFilter = true;

        private int autoFilterPeriod = 14;

        private int width = 2;

        private int sec = 15;

        private int trades = 100;

        public SpeedOfTapeIndicatorSettings()
        {
            // Marks this indicator as not supported on spread charts.
            IsSupportedSpreadCharts = false;
        }

        /// <summary>
        /// Passes the chart's candle creator, a looked-up display name, this settings object and
        /// the chart itself into the new indicator.
        /// </summary>
        public override Panel GetPanel(ChartCore e) => new Panel { Indicator = new SpeedOfTapeIndicator(e.Data.CandleCreator, ResourceStrings.LookupString(-1879464517), this, e) };

        /// <summary>
        /// Returns the same looked-up name that GetPanel gives the indicator.
        /// </summary>
        public override string ToString() => ResourceStrings.LookupString(-1879464517);
    }
}
