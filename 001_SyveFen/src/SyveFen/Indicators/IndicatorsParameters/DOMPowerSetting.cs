/*
 * Holds the three colors the DOM power indicator uses: cumulative bids, cumulative asks and delta.
 * The editor sees them as WPF colors, while the values are stored as System.Drawing colors. Each
 * editable property converts with To() in both directions and calls the inherited CreateEvent
 * after storing the new value.
 */
namespace SyveFen.Indicators.IndicatorsParameters
{
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using SyveFen.Chartingg;
    using SyveFen.Indicators.other;
    using OBVENO.Common.Localization;
    using OBVENO.Types;
    using Color = System.Windows.Media.Color;
    using ColorConverter = System.Windows.Media.ColorConverter;
    using SyveFen.Properties;

    public sealed class DOMPowerSetting : ShowLegendedSettings
    {
        /// <summary>
        /// These public fields hold the stored colors that the properties below wrap. Writing a
        /// field directly skips CreateEvent.
        /// </summary>
        public System.Drawing.Color Bids = System.Drawing.Color.Green;
        public System.Drawing.Color Asks = System.Drawing.Color.Red;
        public System.Drawing.Color Delta = System.Drawing.Color.FromArgb(27, 134, 198);

        public DOMPowerSetting() => IsSupportedSpreadCharts = false;

        /// <summary>
        /// Only Indicator is set, so the other Panel options keep their defaults. The indicator
        /// receives the chart, its instrument and candle creator, and this settings object.
        /// </summary>
        public override Panel GetPanel(ChartCore chart) => new Panel
        {
            Indicator = new DomPowerIndicator(chart, chart.Data.Instrument, chart.Data.CandleCreator, this)
        };

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "CumulativeBids")]
        public Color bids
        {
            // The getter converts on every read, so the editor reflects the current field even
            // after a direct field assignment.
            get => Bids.To();
            set
            {
                Bids = value.To();
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "CumulativeAsks")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public Color asks
        {
            get => Asks.To();
            set
            {
                Asks = value.To();
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "DeltaColor")]
        public Color delta
        {
            get => Delta.To();
            set
            {
                Delta = value.To();
                CreateEvent();
            }
        }

        public override string ToString() => ResourceStrings.LookupString(-1879465795);
    }
}
