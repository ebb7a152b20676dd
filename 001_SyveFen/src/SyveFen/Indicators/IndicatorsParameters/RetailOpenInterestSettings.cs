/*
 * Holds the settings of a retail open interest indicator and builds a panel that draws it in its
 * own pane rather than over price. GetPanel passes this settings instance and the chart core to
 * the new indicator, together with the candle creator. Each property stores its value and then
 * calls the base CreateEvent. The two color properties and width wrap public fields, and the color
 * setters convert WPF colors to System.Drawing colors on the way in.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using OBVENO.Common.Localization;
using OBVENO.Types;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public class RetailOpenInterestSettings : ShowLegendedSettings
	{
		public RetailOpenInterestSettings()
		{
			IsSupportedSpreadCharts = false;
		}

		/// <summary>
		/// The indicator here receives chartBox itself as well as its candle creator.
		/// </summary>
		public override Panel GetPanel(ChartCore chartBox)
		{
			return new Panel
			{
				Indicator = new RetailOpenInterestIndicator(chartBox.Data.CandleCreator, StringTable.Get(-1745223725), this, chartBox),
				OverlayOnPrice = false
			};
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ShowHighLow")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Visualization")]
		public bool ShowHighLow
		{
			get
			{
				return this.showHighLow;
			}
			set
			{
				this.showHighLow = value;
				base.CreateEvent();
			}
		}

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Visualization")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ShowCumulative")]
		public bool ShowCumulative
		{
			get
			{
				return this.showCumulative;
			}
			set
			{
				this.showCumulative = value;
				base.CreateEvent();
			}
		}

		public override string ToString()
		{
			return StringTable.Get(-1745223690);
		}

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Settings")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "HighLowColor")]
		public System.Windows.Media.Color highLowColor
		{
			get
			{
				return OBVENO.Types.ColorHelper.To(this.HighLow);
			}
			set
			{
				this.HighLow = OBVENO.Types.ColorHelper.ColorConverter(value);
				base.CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Color")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Settings")]
		public System.Windows.Media.Color lineColor
		{
			get
			{
				return OBVENO.Types.ColorHelper.To(this.LineColor);
			}
			set
			{
				this.LineColor = OBVENO.Types.ColorHelper.ColorConverter(value);
				base.CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Width")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Settings")]
		public int width
		{
			get
			{
				return this.Width;
			}
			set
			{
				// Clamps to at least 1: setting 0 or -3 stores 1, while 4 stores 4.
				this.Width = Math.Max(value, 1);
				base.CreateEvent();
			}
		}

		public System.Drawing.Color HighLow = System.Drawing.Color.SkyBlue;

		public System.Drawing.Color LineColor = System.Drawing.Color.CornflowerBlue;

		/// <summary>
		/// A plain public field with no property, so changes to it do not call CreateEvent.
		/// </summary>
		public int period = 14;

		public int Width = 2;

		/// <summary>
		/// Both display options start enabled.
		/// </summary>
		private bool showHighLow = true;

		private bool showCumulative = true;
	}
}
