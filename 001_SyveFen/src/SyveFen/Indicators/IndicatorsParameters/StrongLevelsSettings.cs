/*
 * Holds the settings of the strong levels indicator: a calculation filter, the shape to draw, a
 * fixed-size flag, a color and a size. Each property setter stores its value and then calls
 * CreateEvent. None of the setters here clamps its input. The color is kept as a
 * System.Drawing.Color field and exposed as a WPF Color through To().
 */
using System.Drawing;
using System.Windows.Media;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Indicators;
using OBVENO.Types;
using SyveFen.Properties;
using Color = System.Windows.Media.Color;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class StrongLevelsSettings : IndicatorSettings
    {
        [LocalizedDisplayName(typeof(Resources), "Filter")]
        [LocalizedCategory(typeof(Resources), "Calculation")]
        public int Filter
        {
            get { return filter; }
            // No bound is applied, so 0 or negative values are kept as given.
            set { filter = value; CreateEvent(); }
        }


        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "VisualMode")]
        public ObjectType VisualType
        {
            get { return visualType; }
            // ObjectType selects the drawn shape; the default is Ellipse.
            set { visualType = value; CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "FixedSizes")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public bool FixedSizes
        {
            get { return fixedSizes; }
            set { fixedSizes = value; CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "Color")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public System.Windows.Media.Color Colorr
        {
            get { return color.To(); }
            // Converts the System.Drawing.Color field, Magenta by default, to a WPF Color; the
            // setter converts back.
            set { color = value.To(); CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "Size")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public int Size
        {
            get { return size; }
            // Stored without a minimum; the default is 5.
            set { size = value; CreateEvent(); }
        }

        private int filter;

        private bool fixedSizes;

        private ObjectType visualType = ObjectType.Ellipse;

        private System.Drawing.Color color = System.Drawing.Color.Magenta;

        private int size = 5;

        /// <summary>
        /// Empty constructor; the field initialisers supply every default.
        /// </summary>
        public StrongLevelsSettings()
        { }

        /// <summary>
        /// Returns a localized display name looked up by numeric key.
        /// </summary>
        public override string ToString() => ResourceStrings.LookupString(-1879464598);
    }
}
