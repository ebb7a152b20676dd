/*
 * Options for a simple moving average drawn over the price: dash style, color, period, width and
 * input type. Every property setter here stores the value and then calls CreateEvent. GetPanel
 * wraps an SmaIndicator that receives the chart's candle creator, a localized name and this
 * instance, and sets OverlayOnPrice.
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
	public class SMASettings : IndicatorSettings
	{
		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "DashStyle")]
		public DashStyle Style
		{
			get { return ls; }
			set
			{
				ls = value;
				CreateEvent();
			}
		}
		/// <summary>
		/// Backing field for Style. It starts as a solid line.
		/// </summary>
		DashStyle ls = DashStyle.Solid;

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
		[LocalizedDisplayName(typeof(Resources), "Period")]
		public int Period
		{
			get
			{
				return period;
			}
			set
			{
				// Periods below 1 become 1. For example, 0 is stored as 1, and 20 is kept as 20.
				period = Math.Max(value, 1);
				CreateEvent();
			}
		}
		public int period = 14;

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
				// Same minimum of 1 as the period.
				Width = Math.Max(value, 1);
				CreateEvent();
			}
		}
		public int Width = 2;

		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "InputType")]
		public InputType InputType
		{
			get { return inputType; }
			set { inputType = value; CreateEvent(); }
		}

		/// <summary>
		/// Backing field for InputType. It starts as Close.
		/// </summary>
		InputType inputType = InputType.Close;

		public override Panel GetPanel(ChartCore chartBox)
		{
			var p = new Panel
			{
				Indicator = new SmaIndicator(chartBox.Data.CandleCreator, ResourceStrings.LookupString(-1879464480), this),
				OverlayOnPrice = true
			};

			return p;
		}

		public SMASettings()
		{

		}

		public override string ToString()
		{
			// Uses the same key as the indicator name passed in GetPanel.
			return ResourceStrings.LookupString(-1879464480);
		}
	}
}
