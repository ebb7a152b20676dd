/*
 * Reuses the SMASettings options but builds a LinearRegressionIndicator from the chart's candle
 * creator in an overlay panel.
 */
using SyveFen.Chartingg;
using SyveFen.Indicators.other;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public class LinRegSettings : SMASettings
    {
        public override Panel GetPanel(ChartCore chartBox)
        {
            Panel result = new ()
            {
                Indicator = new LinearRegressionIndicator(chartBox.Data.CandleCreator, ResourceStrings.LookupString(-1879465192), this),
                OverlayOnPrice = true
            };
            return result;
        }

        /// <summary>
        /// Same resource text as the indicator's name.
        /// </summary>
        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879465192);
        }
    }
}
