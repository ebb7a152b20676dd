/*
 * Holds the color settings of the volume-delta panel and creates that panel. Each color is stored
 * as System.Drawing.Color in a public field and shown through a WPF Color property that converts
 * with To() and calls CreateEvent on set. TickCounterIndicatorSettings derives from this class and
 * replaces only GetPanel and ToString.
 */
using System.Drawing;
using OBVENO.Common.Localization;
using SyveFen.Indicators.other;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using OBVENO;
using OBVENO.Types;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using OBVENO.Indicators;
using Color = System.Windows.Media.Color;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public class VolumeIndicatorSettings : ShowLegendedSettings
    {
        /// <summary>
        /// Positive, negative and neutral colors default to green, red and gray. Writing these
        /// fields directly skips CreateEvent.
        /// </summary>
        public System.Drawing.Color BuyColor = System.Drawing.Color.Green;
        public System.Drawing.Color SellColor = System.Drawing.Color.Red;
        public System.Drawing.Color BetweenColor = System.Drawing.Color.Gray;
        private bool _DeltaColored;

        public VolumeIndicatorSettings()
        {
        }

        public override Panel GetPanel(ChartCore chartBox)
        {
            // Builds a VolumeDeltaIndicator from the chart's candle creator, the localized name
            // and this settings object. Derived classes override this to supply their own
            // indicator.
            return new Panel { Indicator = new VolumeDeltaIndicator(chartBox.Data.CandleCreator, ResourceStrings.LookupString(-1879465703), this) };
        }

        #region Properties

        [LocalizedDisplayName(typeof(Properties.Resources), "Positive")]
        [LocalizedCategory(typeof(Properties.Resources), "Colors")]
        public Color buycolor { get => BuyColor.To(); set { BuyColor = value.To(); CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Colors")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Negative")]
        public Color sellcolor { get => SellColor.To(); set { SellColor = value.To(); CreateEvent(); } }

        [LocalizedDisplayName(typeof(Properties.Resources), "Neutral")]
        [LocalizedCategory(typeof(Properties.Resources), "Colors")]
        public Color betweencolor { get => BetweenColor.To(); set { BetweenColor = value.To(); CreateEvent(); } }

        [LocalizedCategory(typeof(Properties.Resources), "Colors")]
        [LocalizedDisplayName(typeof(Properties.Resources), "DeltaColored")]
        public bool DeltaColored { get => _DeltaColored; set { _DeltaColored = value; CreateEvent(); } }

        #endregion

        #region Other
        public override string ToString()
        {
            // Uses the same resource key as the indicator name in GetPanel.
            return ResourceStrings.LookupString(-1879465703);
        }

        #endregion
    }
}
