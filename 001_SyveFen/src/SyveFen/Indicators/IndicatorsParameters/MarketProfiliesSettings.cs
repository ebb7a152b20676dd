/*
 * Holds the user-editable settings of a market profile indicator and builds the chart panel that
 * draws it over the price series. Each public property wraps a backing field: WPF colors are
 * converted to System.Drawing colors through To(), and every setter ends by calling the inherited
 * CreateEvent. Each transparency property is clamped to 0–10 and immediately reapplied through
 * GetOpailityColor to its paired color field, so the stored color always carries the current
 * opacity. GetPanel hands this same instance to the indicator, so later property changes are made
 * on the object the indicator holds.
 */
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Types;
using System;
using System.Runtime.Serialization;
using static SyveFen.DrawingObjects.CustomHistogramm;
using SyveFen.Properties;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class MarketProfiliesSettings : IndicatorSettings
    {
        public MarketProfiliesSettings()
        {
            // Marks these settings as unsupported on spread charts through the inherited flag,
            // before any property is touched.
            IsSupportedSpreadCharts = false;
        }

        /// <summary>
        /// Creates the indicator from the chart's candle creator, this settings object and the
        /// chart itself, and sets OverlayOnPrice so the panel is placed over the price series.
        /// </summary>
        public override Indicators.other.Panel GetPanel(SyveFen.Chartingg.ChartCore e)
        {
            return new Indicators.other.Panel
            {
                Indicator = new MarketProfileIndicator(e.Data.CandleCreator, this, e),
                OverlayOnPrice = true
            };
        }

        [LocalizedCategory(typeof(Resources), "Filter")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color FilterColor
        {
            // The value is kept as a System.Drawing color, and To() converts it in each direction
            // on every get and set.
            get { return FiltersColor.To(); }
            set { FiltersColor = value.To(); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Filter")]
        [LocalizedDisplayName(typeof(Resources), "Minimum")]
        public int MinFilter
        {
            // Stored as given with no clamping, unlike the opacity and period properties below, so
            // the minimum can be set higher than MaxFilter.
            get { return Minimum; }
            set { Minimum = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Filter")]
        [LocalizedDisplayName(typeof(Resources), "Maximum")]
        public int MaxFilter
        {
            get { return Maximum; }
            set { Maximum = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Filter")]
        [LocalizedDisplayName(typeof(Resources), "Enabled")]
        public bool UseFilter
        {
            get { return UseFilters; }
            set { UseFilters = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Filter")]
        [LocalizedDisplayName(typeof(Resources), "FullLines")]
        public bool FullLine
        {
            get { return FullLines; }
            set { FullLines = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "ShowGrid")]
        public bool ShowGrid
        {
            get { return Grid; }
            set { Grid = value; CreateEvent(); }
        }
        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "ShowCumulativeValues")]
        public bool ShowCumulativeVaues
        {
            get { return CumulativeValues; }
            set { CumulativeValues = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "GridColor")]
        public System.Windows.Media.Color GridColor
        {
            get { return gridColor.To(); }
            set { gridColor = value.To(); CreateEvent(); }
        }

        /// <summary>
        /// Only this property, _maxLevelColor and the static default carry DataMember among the
        /// members shown here.
        /// </summary>
        [DataMember]
        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        [LocalizedDisplayName(typeof(Resources), "ShowMaximumLevel")]
        public bool ShowMaximumLevel
        {
            get { return ShowMaxLevel; }
            set { ShowMaxLevel = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        [LocalizedDisplayName(typeof(Resources), "TextColor")]
        public System.Windows.Media.Color MaxLevelColor
        {
            get { return _maxLevelColor.To(); }
            set { _maxLevelColor = value.To(); CreateEvent(); }
        }
        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        [LocalizedDisplayName(typeof(Resources), "MaxLevelColor")]
        public System.Windows.Media.Color LinesColor
        {
            // The getter returns the stored color unchanged, because the opacity was already
            // applied when the color or MaxLevelOpacility was set.
            get { return _linesColor.To(); }
            // The incoming color gets the current maxLevelOpacity applied before storage, so a
            // fully opaque color picked by the user is saved already faded.
            set { _linesColor = value.GetOpailityColor(maxLevelOpacity); CreateEvent(); }
        }
        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        [LocalizedDisplayName(typeof(Resources), "Transparency")]
        public int MaxLevelOpacility
        {
            get { return maxLevelOpacity; }
            set
            {
                // Clamps to the range 0–10. For example, 15 becomes 10 and -3 becomes 0; the next
                // line then re-fades the line color to that level.
                maxLevelOpacity = Math.Min(Math.Max(value, 0), 10);
                _linesColor = _linesColor.GetOpailityColor(maxLevelOpacity);
                CreateEvent();
            }
        }

        [DataMember]
        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        [LocalizedDisplayName(typeof(Resources), "Type")]
        public MaxLevelType MaxLeveltype
        {
            get { return MaximumLevelFillType; }
            set { MaximumLevelFillType = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "ValueArea")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color ValueAreaColor
        {
            get { return _valueAreaColor.To(); }
            // The value-area opacity is baked into the stored color here and again whenever
            // ValueAreaOpacility changes, so both orders of setting give the same result.
            set { _valueAreaColor = value.GetOpailityColor(valueAreaOpacity); CreateEvent(); }
        }
        [LocalizedCategory(typeof(Resources), "ValueArea")]
        [LocalizedDisplayName(typeof(Resources), "ValueAreaTransparency")]
        public int ValueAreaOpacility
        {
            get { return valueAreaOpacity; }
            set
            {
                // Same 0–10 clamp as the other opacity properties, followed by reapplying the
                // level to _valueAreaColor.
                valueAreaOpacity = Math.Min(Math.Max(value, 0), 10);
                _valueAreaColor = _valueAreaColor.GetOpailityColor(valueAreaOpacity);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "AreaTransparency")]
        public int AreaOpacility
        {
            get { return canvasTransparency; }
            set
            {
                // Clamped to 0–10 and then applied to _areaColor, which keeps AreaColor consistent
                // with the new transparency.
                canvasTransparency = Math.Min(Math.Max(value, 0), 10);
                _areaColor = _areaColor.GetOpailityColor(canvasTransparency);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "AreaColor")]
        public System.Windows.Media.Color AreaColor
        {
            // Unlike the other color getters, this one applies canvasTransparency again on read,
            // on top of the value already applied by the setter.
            get { return _areaColor.GetOpailityColor(canvasTransparency).To(); }
            set { _areaColor = value.GetOpailityColor(canvasTransparency); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "ProfileColor")]
        public System.Windows.Media.Color Color
        {
            // Applies ProfileOpacility on read as well as on write, in the same way as AreaColor.
            get { return _color.GetOpailityColor(ProfileOpacility).To(); }
            set { _color = value.GetOpailityColor(ProfileOpacility); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "TextColor")]
        public System.Windows.Media.Color ValuesColor
        {
            get { return _textcolor.To(); }
            set { _textcolor = value.To(); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "ProfileTransparency")]
        public int ProfileOpacility
        {
            get { return ProfileOpacilitydefault; }
            set
            {
                // Same clamp as the other opacity properties. The backing field starts at 7, so
                // the profile color starts faded to that level.
                ProfileOpacilitydefault = Math.Min(Math.Max(value, 0), 10);
                _color = _color.GetOpailityColor(ProfileOpacilitydefault);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "VisualMode")]
        public VisualMode VisualizationMode
        {
            get { return VisModeLoc; }
            set { VisModeLoc = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "CalculationSettings")]
        [LocalizedDisplayName(typeof(Resources), "CalculationMode")]
        public ProfileType Type
        {
            get { return TypeProfileMode; }
            set { TypeProfileMode = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "ValueArea")]
        [LocalizedDisplayName(typeof(Resources), "ShowValueArea")]
        public bool ShowValueArea
        {
            get { return valueArea; }
            set { valueArea = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "ShowText")]
        public bool ShowValues
        {
            get { return ValuesLocal; }
            set { ValuesLocal = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "CalculationSettings")]
        [LocalizedDisplayName(typeof(Resources), "CustomProportion")]
        [LocalizedDescription(typeof(Resources), "CustomProportioninlots")]
        public int CustomProportion
        {
            get { return Proportion; }
            // Negative input is raised to 0. For example, -5 is stored as 0, while 0 and positive
            // values pass through.
            set { Proportion = Math.Max(value, 0); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "CalculationSettings")]
        [LocalizedDisplayName(typeof(Resources), "ExternalPeriod")]
        [LocalizedDescription(typeof(Resources), "Intervalinminutes")]
        public int ExternalPeriod
        {
            get { return externalPeriod; }
            // The lower bound is 1. For example, 0 or -10 is stored as 1, so the period is never
            // zero.
            set { externalPeriod = Math.Max(value, 1); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Location")]
        [LocalizedDisplayName(typeof(Resources), "IndOnTop")]
        public bool OnTop
        {
            get { return Ontop; }
            set { Ontop = value; CreateEvent(); }
        }

        public override string ToString()
        {
            // Returns a localized display name looked up by numeric resource id, rather than a
            // literal string.
            return ResourceStrings.LookupString(-1879465304);
        }

        [DataMember]
        public static int MaxLevelOpacilitydefault = 5;

        /// <summary>
        /// The public color fields hold the System.Drawing form, with opacity already applied by
        /// the property setters. The int fields next to them hold the 0–10 opacity levels.
        /// </summary>
        public System.Drawing.Color _color = System.Drawing.Color.FromArgb(255, 59, 59, 254);
        private int ProfileOpacilitydefault = 7;
        public System.Drawing.Color _areaColor = System.Drawing.Color.DodgerBlue;
        /// <summary>
        /// Starting transparency for the area color; AreaOpacility's clamp keeps it within 0–10.
        /// </summary>
        private int canvasTransparency = 9;
        public System.Drawing.Color _textcolor = System.Drawing.Color.Gray;
        private ProfileType TypeProfileMode;
        private int Minimum;
        private int Maximum;
        private bool UseFilters;
        private bool FullLines;
        private bool Grid;
        private bool CumulativeValues;
        /// <summary>
        /// The visualization mode starts as Solid. The other enum fields start at their default
        /// values.
        /// </summary>
        private VisualMode VisModeLoc = VisualMode.Solid;
        public System.Drawing.Color _linesColor = System.Drawing.Color.CornflowerBlue;
        /// <summary>
        /// The filter color sets its alpha explicitly in FromArgb; FilterColor passes it through
        /// To() without applying any opacity level.
        /// </summary>
        private System.Drawing.Color FiltersColor = System.Drawing.Color.FromArgb(88, 220, 20, 60);
        public System.Drawing.Color gridColor = System.Drawing.Color.FromArgb(50, 128, 128, 128);
        [DataMember]
        public System.Drawing.Color _maxLevelColor = System.Drawing.Color.Black;
        /// <summary>
        /// Starting opacity for _linesColor. The field initializer does not apply it, so the color
        /// is only faded once LinesColor or MaxLevelOpacility is set.
        /// </summary>
        private int maxLevelOpacity = 5;
        private MaxLevelType MaximumLevelFillType;
        /// <summary>
        /// The maximum level starts shown, while the value area, values text, grid and filters
        /// start off.
        /// </summary>
        private bool ShowMaxLevel = true;
        public System.Drawing.Color _valueAreaColor = System.Drawing.Color.Gray;
        private bool valueArea;
        private int valueAreaOpacity = 9;
        private bool ValuesLocal;
        /// <summary>
        /// Starts at 60, which already meets the minimum of 1 enforced by ExternalPeriod.
        /// </summary>
        private int externalPeriod = 60;
        private bool Ontop = true;
        /// <summary>
        /// Starts at 0, the lowest value the CustomProportion setter allows.
        /// </summary>
        private int Proportion;
    }
}
