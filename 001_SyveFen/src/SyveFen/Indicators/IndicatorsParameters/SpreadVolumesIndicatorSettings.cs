/*
 * Holds the settings of the spread volumes indicator: buy and sell colors, spacing, offset and bar
 * width. The color properties convert between WPF colors and public System.Drawing.Color fields
 * with To(), and each setter calls CreateEvent after storing. GetPanel returns a Panel drawn over
 * the price chart with a SpreadVolumesIndicator built from this settings object.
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
    public sealed class SpreadVolumesIndicatorSettings : IndicatorSettings
    {
        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "Buys")]
        public System.Windows.Media.Color buycolor
        {
            get { return BuyColor.To(); }
            // Writes the public BuyColor field, so code reading that field directly sees the same
            // value as this property.
            set { BuyColor = value.To(); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "Sells")]
        public System.Windows.Media.Color sellcolor
        {
            get { return SellColor.To(); }
            set { SellColor = value.To(); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [LocalizedDisplayName(typeof(Resources), "Spacing")]
        public int Spacing
        {
            get { return spacing; }
            // Stored as given, with no lower bound.
            set { spacing = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [LocalizedDisplayName(typeof(Resources), "Offset")]
        public int Offset
        {
            get { return offset; }
            // Clamped to at least 1: 0 or a negative value is stored as 1.
            set { offset = Math.Max(value, 1); CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "Width")]
        [LocalizedCategory(typeof(Resources), "Settings")]
        public int width
        {
            get { return Width; }
            // This property wraps the public Width field and clamps it to at least 1.
            set { Width = Math.Max(value, 1); CreateEvent(); }
        }

        /// <summary>
        /// An alpha of 218 out of 255 makes buys slightly transparent green; sells use the same
        /// alpha with red.
        /// </summary>
        public System.Drawing.Color BuyColor = System.Drawing.Color.FromArgb(218, 0, 128, 0);

        public System.Drawing.Color SellColor = System.Drawing.Color.FromArgb(218, 255, 0, 0);

        public int Width = 20;

        private int spacing;

        private int offset;

        public SpreadVolumesIndicatorSettings()
        {
            IsSupportedSpreadCharts = false;
        }

        /// <summary>
        /// OverlayOnPrice set to true places this panel over the price chart.
        /// </summary>
        public override Panel GetPanel(ChartCore e) => new Panel() { Indicator = new SpreadVolumesIndicator(e.Data.CandleCreator, ResourceStrings.LookupString(-1879464553), this, e), OverlayOnPrice = true };

        public override string ToString() => ResourceStrings.LookupString(-1879464567);
    }
}
