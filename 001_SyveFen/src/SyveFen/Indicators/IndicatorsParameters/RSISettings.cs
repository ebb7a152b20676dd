/*
 * Settings for an RSI indicator, with the legend toggle inherited from ShowLegendedSettings. The
 * color, width and period setters convert or clamp the value and then call CreateEvent.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common.Localization;
using OBVENO.Types;
using AppColors = System.Windows.Media.Color;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public class RSISettings : ShowLegendedSettings
	{
		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "Color")]
		public AppColors lineColor
		{
			get
			{
				return LineColor.To();
			}
			set
			{
				LineColor = value.To();
				CreateEvent();
			}
		}
		public Color LineColor = Color.Firebrick;

		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "Width")]
		public int width
		{
			get
			{
				return Width;
			}
			set
			{
				// Widths below 1 are stored as 1.
				Width = Math.Max(value, 1);
				CreateEvent();
			}
		}
		public int Width = 2;

		[LocalizedDisplayName(typeof(Resources), "Period")]
		[LocalizedCategory(typeof(Resources), "Settings")]
		public int Period
		{
			get { return period; }
			set
			{
				// The period is clamped to at least 1, so 0 or a negative input is stored as 1.
				// For example, 14 stays 14.
				period = Math.Max(value, 1);
				CreateEvent();
			}
		}
		public int period = 14;

		/// <summary>
		/// OverlayOnPrice is left at its default here, unlike the SMA settings, which set it to
		/// true.
		/// </summary>
		public override Panel GetPanel(ChartCore chartBox)
		{
			var p = new Panel
			{
				Indicator = new RsiIndicator(chartBox.Data.CandleCreator, ResourceStrings.LookupString(-1879464454), this)
			};

			return p;
		}

		public RSISettings()
		{

		}

		public override string ToString()
		{
			// Uses the same key as the indicator name built in GetPanel.
			return ResourceStrings.LookupString(-1879464454);
		}
	}
}
