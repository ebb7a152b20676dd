/*
 * Reuses the delta-indicator settings for a bid/ask volume panel. It turns off spread-chart
 * support, so IsAvailableForChartBox rejects charts without an instrument, and it builds a
 * DeltaIndicator named "Bid Ask Volumes".
 */
using System;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;

namespace SyveFen.Indicators.IndicatorsParameters
{

    public sealed class BidAskSettings : DeltaIndicatorSettings
    {
        public BidAskSettings()
        {
           IsSupportedSpreadCharts = false;
        }

        public override Panel GetPanel(ChartCore e)
            => new Panel
            {
                Indicator = new DeltaIndicator(e.Data.CandleCreator, ToString(), this)
            };

        public override String ToString() => "Bid Ask Volumes";
    }
}
