/*
 * Settings for a dynamic levels indicator overlaid on price: the cluster measure and period the
 * levels are built from, a filter, value-area and volume display options, colors, and alert
 * options. Display setters call CreateEvent after storing the value, while the alert properties
 * only store it. These are the approximation alert and its filter, the level-change alert, the
 * alert file and the alert colors. GetPanel gives the DynamicLevelsIndicator the whole chart,
 * rather than only its candle creator, along with this instance. ToString returns the same name
 * that is passed to the indicator.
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
	public sealed class DynamicLevelsSettings : IndicatorSettings
	{
		/// <summary>
		/// Span of data the levels cover; Daily is the default chosen below, and All is the last
		/// member.
		/// </summary>
		[Serializable]
		public enum Period
		{
			[LocalizedDisplayName(typeof(Resources), "Hourly")]
			Hourly,
			[LocalizedDisplayName(typeof(Resources), "Daily")]
			Daily,
			[LocalizedDisplayName(typeof(Resources), "Weekly")]
			Weekly,
			[LocalizedDisplayName(typeof(Resources), "Monthly")]
			Monthly,
			[LocalizedDisplayName(typeof(Resources), "AllPeriodtxt")]
			All
		}

		/// <summary>
		/// Controls how volumes are shown; the default set below is Accumulated.
		/// </summary>
		[Serializable]
		public enum VolumeVizualizationType
		{
			[LocalizedDisplayName(typeof(Resources), "AtStart")]
			AtStart,
			[LocalizedDisplayName(typeof(Resources), "Accumulated")]
			Accumulated
		}

		/// <summary>
		/// Alpha 30 of 255 makes the value-area fill about 12% opaque.
		/// </summary>
		public System.Drawing.Color vaColor = System.Drawing.Color.FromArgb(30, 128, 0, 2);

		public System.Drawing.Color vaLinesColor = System.Drawing.Color.Maroon;

		private bool showvalueareas = true;

		private bool showvolumes = true;

		public System.Drawing.Color colorValue = System.Drawing.Color.Aqua;

		/// <summary>
		/// The levels track volume clusters until another MiddleClusterType is chosen.
		/// </summary>
		private MiddleClusterType middleclustertype = MiddleClusterType.Volume;

		private Period periodforDynLevels = Period.Daily;

		private VolumeVizualizationType volumevizualiazation = VolumeVizualizationType.Accumulated;

		private int linewidth = 1;

		/// <summary>
		/// Starts at 0, and unlike LineWidth its setter accepts any value, negatives included.
		/// </summary>
		private int filter;

		/// <summary>
		/// Default of 3 for the approximation alert; changing it does not call CreateEvent.
		/// </summary>
		private int approxfilter = 3;

		/// <summary>
		/// The default alert file name is looked up from the resource strings when the instance is
		/// created; any string can be assigned later without checks.
		/// </summary>
		private string alertfile = ResourceStrings.LookupString(-1879452872);

		private System.Drawing.Color al_background = System.Drawing.Color.FromArgb(255, 247, 249, 249);

		private System.Drawing.Color al_fontcolor = System.Drawing.Color.FromArgb(255, 75, 72, 72);

		[LocalizedDisplayName(typeof(Resources), "Type")]
		[LocalizedCategory(typeof(Resources), "Filters")]
		public MiddleClusterType Type
		{
			get
			{
				return middleclustertype;
			}
			set
			{
				middleclustertype = value;
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Period")]
		[LocalizedCategory(typeof(Resources), "Filters")]
		public Period period
		{
			get
			{
				return periodforDynLevels;
			}
			set
			{
				periodforDynLevels = value;
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Filter")]
		[LocalizedCategory(typeof(Resources), "Filters")]
		public int Filter
		{
			get
			{
				return filter;
			}
			set
			{
				filter = value;
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "ShowValueArea")]
		[LocalizedCategory(typeof(Resources), "Other")]
		public bool ShowValueArea
		{
			get
			{
				return showvalueareas;
			}
			set
			{
				showvalueareas = value;
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Other")]
		[LocalizedDisplayName(typeof(Resources), "ShowVolume")]
		public bool ShowVolumes
		{
			get
			{
				return showvolumes;
			}
			set
			{
				showvolumes = value;
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Other")]
		[LocalizedDisplayName(typeof(Resources), "LineWidth")]
		public int LineWidth
		{
			get
			{
				return linewidth;
			}
			set
			{
				// Clamped to at least 1, so setting 0 stores 1.
				linewidth = System.Math.Max(value, 1);
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "VolumeVisualizationType")]
		[LocalizedCategory(typeof(Resources), "Other")]
		public VolumeVizualizationType VizualizationType
		{
			get
			{
				return volumevizualiazation;
			}
			set
			{
				volumevizualiazation = value;
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Colors")]
		[LocalizedDisplayName(typeof(Resources), "Color")]
		public Color color
		{
			get
			{
				return colorValue.To();
			}
			set
			{
				colorValue = value.To();
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Colors")]
		[LocalizedDisplayName(typeof(Resources), "ValueAreaLinesColor")]
		public Color ValueAreaLinesColor
		{
			get
			{
				return vaLinesColor.To();
			}
			set
			{
				vaLinesColor = value.To();
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Colors")]
		[LocalizedDisplayName(typeof(Resources), "ValueAreaColor")]
		public Color ValueAreaColor
		{
			get
			{
				return vaColor.To();
			}
			set
			{
				vaColor = value.To();
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "ApproximationAlert")]
		[LocalizedCategory(typeof(Resources), "Alerts")]
		public bool UseApproximationAlert
		{
			// Auto-property that starts false and does not call CreateEvent when changed;
			// UseAlerts below behaves the same way.
			get;
			set;
		}

		[LocalizedCategory(typeof(Resources), "Alerts")]
		[LocalizedDisplayName(typeof(Resources), "ApproximationFilter")]
		public int ApproximationFilter
		{
			get
			{
				return approxfilter;
			}
			set
			{
				approxfilter = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "ChangingLevelAlert")]
		[LocalizedCategory(typeof(Resources), "Alerts")]
		public bool UseAlerts
		{
			get;
			set;
		}

		[LocalizedDisplayName(typeof(Resources), "AlertFile")]
		[LocalizedCategory(typeof(Resources), "Alerts")]
		public string AlertFile
		{
			get
			{
				return alertfile;
			}
			set
			{
				alertfile = value;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "FontColor")]
		[LocalizedCategory(typeof(Resources), "Alerts")]
		public Color AlertForeColor
		{
			get
			{
				return al_background.To();
			}
			set
			{
				al_background = value.To();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "BackGround")]
		[LocalizedCategory(typeof(Resources), "Alerts")]
		public Color AlertBGColor
		{
			get
			{
				return al_fontcolor.To();
			}
			set
			{
				al_fontcolor = value.To();
			}
		}

		/// <summary>
		/// Marks spread charts as unsupported for this indicator.
		/// </summary>
		public DynamicLevelsSettings()
		{
			IsSupportedSpreadCharts = false;
		}

		public override SyveFen.Indicators.other.Panel GetPanel(ChartCore e)
		{
			return new SyveFen.Indicators.other.Panel
			{
				Indicator = new DynamicLevelsIndicator(e, ResourceStrings.LookupString(-1879465096), this),
				OverlayOnPrice = true
			};
		}

		public override string ToString()
		{
			return ResourceStrings.LookupString(-1879465096);
		}
	}
}
