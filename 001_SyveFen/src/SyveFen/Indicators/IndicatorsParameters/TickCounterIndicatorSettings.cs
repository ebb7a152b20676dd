/*
 * Reuses every color and delta setting inherited from VolumeIndicatorSettings, but GetPanel builds
 * a TickCounterIndicator instead of a volume-delta one. The same resource key names both the
 * indicator and ToString, so the two labels match.
 */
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
    public sealed class TickCounterIndicatorSettings : VolumeIndicatorSettings
    {
        
        /// <summary>
        /// Feeds the indicator the chart's candle creator and this settings object. OverlayOnPrice
        /// is left unset here.
        /// </summary>
        public override SyveFen.Indicators.other.Panel GetPanel(ChartCore chartBox)
        {
            return new SyveFen.Indicators.other.Panel {
                
                Indicator = new TickCounterIndicator(chartBox.Data.CandleCreator, ResourceStrings.LookupString(-1879464658), this) };
        }
        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879464658);
        }
    }
}
