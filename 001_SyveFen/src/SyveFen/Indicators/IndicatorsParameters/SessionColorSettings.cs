/*
 * Settings for shading a daily time window on the price chart, made of a start time, an end time
 * and a translucent area color. Changing AreaColor also rebuilds the SolidBrush returned by
 * FillBrush, which is hidden from the property grid. GetPanel creates a SessionColorIndicator with
 * OnTopOfPrice set to false and overlays it on price.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Indicators.OtherIndicatorsSource;
using SyveFen.Properties;
using OBVENO.Common.Localization;
using OBVENO.Types;
using AppColors = System.Windows.Media.Color;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public class SessionColorSettings : IndicatorSettings
	{
		private Brush _fillbrush;

		/// <summary>
		/// An alpha of 63 out of 255 keeps the shaded area mostly transparent.
		/// </summary>
		private Color _areaColor = Color.FromArgb(63, 65, 105, 225);

		[PropertyOrder(30)]
		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "AreaColor")]
		public AppColors AreaColor
		{
			get
			{
				return _areaColor.To();
			}
			set
			{
				_areaColor = value.To();
				// The brush is rebuilt from the converted color, so after an edit FillBrush
				// reflects the new AreaColor.
				_fillbrush = new SolidBrush(_areaColor);
				CreateEvent();
			}
		}

		[Browsable(false)]
		public Brush FillBrush
		{
			get { return _fillbrush; }
		}

		TimeSpan _startTime;
		/// <summary>
		/// The PropertyOrder values 10, 20 and 30 list Start, then End, then the area color.
		/// </summary>
		[PropertyOrder(10)]
		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "Start")]
		public TimeSpan StartTime
		{
			get { return _startTime; }
			set
			{
				_startTime = value;
				CreateEvent();
			}
		}

		/// <summary>
		/// The end defaults to 12:00, and the start field defaults to TimeSpan.Zero, which is
		/// 00:00.
		/// </summary>
		private TimeSpan _endTime = new TimeSpan(12, 0, 0);
		[PropertyOrder(20)]
		[LocalizedDisplayName(typeof(Resources), "End")]
		[LocalizedCategory(typeof(Resources), "Settings")]
		public TimeSpan EndTime
		{
			get { return _endTime; }
			set
			{
				_endTime = value;
				CreateEvent();
			}
		}

		/// <summary>
		/// The indicator receives the candle creator, this settings object and the chart. Its
		/// OnTopOfPrice flag is set to false in the initializer.
		/// </summary>
		public override Panel GetPanel(ChartCore chartBox)
		{
			var p = new Panel
			{
				Indicator = new SessionColorIndicator(chartBox.Data.CandleCreator, this, chartBox) { OnTopOfPrice = false },
				OverlayOnPrice = true
			};

			return p;
		}

		public SessionColorSettings()
		{

		}

		public override string ToString()
		{
			return ResourceStrings.LookupString(-1879464490);
		}
	}
}
