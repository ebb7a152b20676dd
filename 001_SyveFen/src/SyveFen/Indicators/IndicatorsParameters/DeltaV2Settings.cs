/*
 * Extends the delta settings with a high-low color, a visual mode and a minimized flag, each
 * calling CreateEvent when set, and creates the panel that holds a DeltaV2Indicator. ToString is
 * inherited, so the displayed name matches both the base settings and the name passed to the
 * indicator.
 */
using System;
using System.Windows.Media;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common.Localization;
using OBVENO.Types;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public sealed class DeltaV2Settings : DeltaIndicatorSettings
	{
		public System.Drawing.Color DiapazonColor = System.Drawing.Color.FromArgb(128, 128, 128, 128);

		/// <summary>
		/// Defaults to Candles, the first member of DeltaVisualMode; minimizedMode defaults to
		/// false.
		/// </summary>
		private DeltaVisualMode deltavisualmode;

		private bool minimizedMode;

		[LocalizedCategory(typeof(Resources), "Colors")]
		[LocalizedDisplayName(typeof(Resources), "HighLowColor")]
		public Color diapazonColor
		{
			get
			{
				return DiapazonColor.To();
			}
			set
			{
				DiapazonColor = value.To();
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "VisualMode")]
		[LocalizedCategory(typeof(Resources), "Other")]
		public DeltaVisualMode Mode
		{
			get
			{
				return deltavisualmode;
			}
			set
			{
				deltavisualmode = value;
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Minimizedmode")]
		[LocalizedCategory(typeof(Resources), "Other")]
		public bool MinimizedMode
		{
			get
			{
				return minimizedMode;
			}
			set
			{
				minimizedMode = value;
				CreateEvent();
			}
		}

		/// <summary>
		/// The base constructor runs first and also sets this flag to false.
		/// </summary>
		public DeltaV2Settings()
		{
			IsSupportedSpreadCharts = false;
		}

		/// <summary>
		/// OverlayOnPrice keeps the Panel default here, and only the candle creator is passed to
		/// the indicator, not the chart itself.
		/// </summary>
		public override SyveFen.Indicators.other.Panel GetPanel(ChartCore e)
		{
			return new SyveFen.Indicators.other.Panel
			{
				Indicator = new DeltaV2Indicator(e.Data.CandleCreator, ResourceStrings.LookupString(-1879465641), this)
			};
		}

		[Serializable]
		public enum DeltaVisualMode
		{
			[LocalizedDisplayName(typeof(Resources), "Candles")]
			Candles,
			[LocalizedDisplayName(typeof(Resources), "HighLow")]
			HighLow,
			[LocalizedDisplayName(typeof(Resources), "Bars")]
			Bars
		}
	}
}
