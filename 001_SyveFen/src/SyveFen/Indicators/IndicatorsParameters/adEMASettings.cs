/*
 * Offers a price-overlay indicator entry that appears only for Standard and Professional account
 * permissions. When chosen, it builds an EmaIndicator2 from the chart's candle creator and wraps
 * it in a Panel.
 */
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using OBVENO.Types;
namespace SyveFen.Indicators.IndicatorsParameters
{
	public sealed class adEMASettings : SMASettings
	{
		public override bool IsAvailableForChartBox(ChartCore e)
		{
			// The permission is read twice, once for each comparison. Any other permission value
			// hides this entry for the chart box.
			return AppSession.GetAccountPermission() == AccountPermission.Standard || AppSession.GetAccountPermission() == AccountPermission.Professional;
		}

		public override Panel GetPanel(ChartCore e)
		{
			EmaIndicator2 indicator = new EmaIndicator2(e.Data.CandleCreator, "Adaptive EMA", this);
			indicator.Chart = e;
			return new Panel
			{
				Indicator = indicator,
				OverlayOnPrice = true
			};
		}

		public override string ToString()
		{
			return "Adaptive EMA";
		}
	}
}
