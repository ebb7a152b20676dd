/*
 * Reuses every SMA setting unchanged and only swaps the indicator. GetPanel builds an EmaIndicator
 * over the chart's candle creator, overlaid on price, with the same name ToString returns.
 */
using SyveFen.Chartingg;
using SyveFen.Indicators.other;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public class EMASettings : SMASettings
	{
		public override SyveFen.Indicators.other.Panel GetPanel(ChartCore chartBox)
		{
			return new SyveFen.Indicators.other.Panel
			{
				Indicator = new EmaIndicator(chartBox.Data.CandleCreator, ResourceStrings.LookupString(-1879465133), this),
				OverlayOnPrice = true
			};
		}

		public override string ToString()
		{
			return ResourceStrings.LookupString(-1879465133);
		}
	}
}
