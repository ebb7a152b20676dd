/*
 * Base settings that add a ShowLegend option under the Legend category. Setting it calls
 * CreateEvent after the value is stored.
 */
using SyveFen.Properties;
using OBVENO.Common.Localization;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public class ShowLegendedSettings : IndicatorSettings
	{
		[LocalizedCategory(typeof(Resources), "Legend")]
		[LocalizedDisplayName(typeof(Resources), "ShowLegend")]
		public bool ShowLegend
		{
			get
			{
				return _showLegend;
			}
			set
			{
				_showLegend = value;
				CreateEvent();
			}
		}
	}
}
