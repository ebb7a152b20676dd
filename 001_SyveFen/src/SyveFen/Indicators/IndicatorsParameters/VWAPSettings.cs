/*
 * Holds the settings of the VWAP overlay, including the line, the two standard-deviation
 * multipliers and their period. GetPanel passes these settings to a new VwapIndicator. Property
 * setters clamp numeric input to a floor and call CreateEvent. Several public fields back these
 * properties, and writing those fields directly bypasses the clamps and CreateEvent.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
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
    public sealed class VWAPSettings : IndicatorSettings
    {
        #region Fields

        /// <summary>
        /// The main VWAP line is firebrick and one pixel wide by default. LineColor1 and Width1
        /// configure the deviation lines.
        /// </summary>
        public System.Drawing.Color LineColor = System.Drawing.Color.Firebrick;
        public int Width = 1;
        /// <summary>
        /// Default deviation multipliers are 1 and 2. Setters keep them at 0 or above.
        /// </summary>
        private double _StDev = 1;
        private double _StDev1 = 2;

        private VWAPPeriodType _per;
        private DashStyle _type;
        /// <summary>
        /// Default period of 1,000,000. The Period setter keeps it at 1 or above.
        /// </summary>
        public int period = 1000000;
        public System.Drawing.Color LineColor1 = System.Drawing.Color.DodgerBlue;
        public int Width1 = 1;

        #endregion

        #region Constructor

        public VWAPSettings()
        {
            // Marks these settings as not offered for spread charts.
            IsSupportedSpreadCharts = false;
        }

        #endregion

        #region Public methods
        
        public override Panel GetPanel(ChartCore chartBox)
        {
            // The indicator receives the candle creator, the localized name, this settings object
            // and the instrument, and is drawn over the price.
            return new Panel { Indicator = new VwapIndicator(chartBox.Data.CandleCreator, ResourceStrings.LookupString(-1879464677), this, chartBox.Data.Instrument), OverlayOnPrice = true };
        }

        #endregion

        #region Properties

        [LocalizedCategory(typeof(Properties.Resources), "CalculationSettings")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Period")]
        public VWAPPeriodType Type { get => _per; set { _per = value; CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Settings")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Color")]
        public Color lineColor { get => LineColor.To(); set { LineColor = value.To(); CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Settings")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Width")]
        public int width { get => Width; set { Width = Math.Max(value, 1); CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Settings")]
        [LocalizedDisplayName(typeof(Properties.Resources), "DashStyle")]
        public DashStyle Style { get => _type; set { _type = value; CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Stddev")]
        [LocalizedDisplayName(typeof(Properties.Resources), "FirstDev")]
        public double StDev
        {
            get { return _StDev; }
            set
            {
                // Negative multipliers become 0, for example -1.5 becomes 0.
                _StDev = Math.Max(value, 0);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "Stddev")]
        [LocalizedDisplayName(typeof(Properties.Resources), "SecondDev")]
        public double StDev1
        {
            get { return _StDev1; }
            set
            {
                _StDev1 = Math.Max(value, 0);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "Stddev")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Period")]
        public int Period
        {
            get { return period; }
            set
            {
                // Values below 1 become 1, for example 0 becomes 1.
                period = Math.Max(value, 1);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "Stddev")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Color")]
        public Color lineColor1 { get => LineColor1.To(); set { LineColor1 = value.To(); CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Stddev")]
        [LocalizedDisplayName(typeof(Properties.Resources), "LineWidth")]
        public int LineWidth1
        {
            get { return Width1; }
            set
            {
                // Widths below 1 become 1, matching the main line's width rule.
                Width1 = Math.Max(value, 1);
                CreateEvent();
            }
        }

        #endregion

        #region Other
        public override string ToString()
        {
            // Uses the same resource key as the panel's indicator name, so both show the same
            // label.
            return ResourceStrings.LookupString(-1879464677);
        }

        #endregion

        /// <summary>
        /// Choices for the VWAP period. Unlike TicksType, these members carry no localized display
        /// names.
        /// </summary>
        public enum VWAPPeriodType
        {
            Daily,
            Weekly,
            Monthly,
            All
        }
    }
}
