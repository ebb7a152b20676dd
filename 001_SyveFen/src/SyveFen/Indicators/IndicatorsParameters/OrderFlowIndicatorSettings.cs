/*
 * Holds the user-editable options for an order-flow overlay drawn on the price chart, and builds
 * that overlay. Properties typed as the WPF color wrap public System.Drawing color fields and
 * convert with To() on every read and write, so the editor and the drawing code share one stored
 * value. Most setters store the new value first and then call CreateEvent. GetPanel passes this
 * same settings instance to a TimeAndSalesIndicator, so the indicator and the editor work on one
 * object.
 */
using System;
using System.Drawing;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Types;
using AppColors = System.Windows.Media.Color;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public sealed class OrderFlowIndicatorSettings : IndicatorSettings
	{
		[LocalizedCategory(typeof(Resources), "Colors")]
		[LocalizedDisplayName(typeof(Resources), "Buys")]
		public AppColors buycolor
		{
			get
			{
				return BuyColor.To();
			}
			set
			{
				// The color is converted and stored before CreateEvent runs, so any handler that
				// reads BuyColor already sees the new color.
				BuyColor = value.To();
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Sells")]
		[LocalizedCategory(typeof(Resources), "Colors")]
		public AppColors sellcolor
		{
			get
			{
				return SellColor.To();
			}
			set
			{
				// Same order as the buy color: the SellColor field is updated first, then the
				// change is announced.
				SellColor = value.To();
				CreateEvent();
			}
		}

		private bool _linkingToBar = true;

		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "LinkingToBar")]
		public bool LinkingToBar
		{
			get { return _linkingToBar; }
			set
			{
				_linkingToBar = value;
				CreateEvent();
			}
		}

		private int _spacing = 8;


		[LocalizedDisplayName(typeof(Resources), "Spacing")]
		[LocalizedCategory(typeof(Resources), "Settings")]
		public int Spacing
		{
			get { return _spacing; }
			set
			{
				_spacing = value;
				CreateEvent();
			}
		}

		private int _speedInterval = 300;

		[LocalizedCategory(typeof(Resources), "Calculation")]
		[LocalizedDisplayName(typeof(Resources), "OFSpeedInterval")]
		public int SpeedInterval
		{
			get { return _speedInterval; }
			set
			{
				// Values below 100 are raised to 100. For example, setting 50 stores 100, while
				// 250 is kept as 250.
				_speedInterval = Math.Max(value, 100);
				CreateEvent();
			}
		}

		private int _filter = 10;

		[LocalizedDisplayName(typeof(Resources), "Filter")]
		[LocalizedCategory(typeof(Resources), "Calculation")]
		public int Filter
		{
			get { return _filter; }
			set
			{
				_filter = value;
				CreateEvent();
			}
		}

		private bool _showSmallTrades = true;

		[LocalizedCategory(typeof(Resources), "Calculation")]
		[LocalizedDisplayName(typeof(Resources), "ShowSmallTrades")]
		public bool ShowSmallTrades
		{
			get { return _showSmallTrades; }
			set
			{
				_showSmallTrades = value;
				CreateEvent();
			}
		}

		private bool _combineSmallTrades;

		[LocalizedDisplayName(typeof(Resources), "CombineSmallTrades")]
		[LocalizedCategory(typeof(Resources), "Calculation")]
		public bool CombineSmallTrades
		{
			get { return _combineSmallTrades; }
			set
			{
				_combineSmallTrades = value;
				CreateEvent();
			}
		}

		private int _offset;

		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "Offset")]
		public int Offset
		{
			get { return _offset; }
			set
			{
				// Clamped to at least 1, so an input of 0 or -3 is stored as 1.
				_offset = Math.Max(value, 1);
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Color")]
		[LocalizedCategory(typeof(Resources), "Settings")]
		public AppColors lineColor
		{
			get
			{
				return LineColor.To();
			}
			set
			{
				// Writes the converted color into the public LineColor field, which is the value
				// the drawing side holds.
				LineColor = value.To();
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "TextColor")]
		public AppColors TextColor
		{
			get { return textColor.To(); }
			set
			{
				textColor = value.To();
				CreateEvent();
			}
		}

		/// <summary>
		/// An alpha of 218 out of 255 leaves the buy and sell colors slightly translucent over
		/// whatever lies beneath them.
		/// </summary>
		public Color BuyColor = Color.FromArgb(218, 0, 128, 0);
		public Color SellColor = Color.FromArgb(218, 255, 0, 0);

		public Color LineColor = Color.Firebrick;

		/// <summary>
		/// Editable wrapper over the public Width field. Reads pass Width through unchanged, and
		/// writes are clamped.
		/// </summary>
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
				// Widths below 1 become 1. For example, 0 is stored as 1.
				Width = Math.Max(value, 1);
				CreateEvent();
			}
		}

		public int Width = 1;

		public Color textColor = Color.Black;

		private VisualMode _mode;

		[LocalizedDisplayName(typeof(Resources), "VisualMode")]
		[LocalizedCategory(typeof(Resources), "Settings")]
		public VisualMode Mode
		{
			get { return _mode; }
			set
			{
				_mode = value;
				CreateEvent();
			}
		}

		private bool _useAlerts;

		[LocalizedCategory(typeof(Resources), "Alerts")]
		[LocalizedDisplayName(typeof(Resources), "UseAlerts")]
		public bool UseAlerts
		{
			get { return _useAlerts; }
			set
			{
				_useAlerts = value;
			}
		}

		private int _alertFilter = 1_000;

		[LocalizedCategory(typeof(Resources), "Alerts")]
		[LocalizedDisplayName(typeof(Resources), "AlertFilter")]
		public int AlertFilter
		{
			get { return _alertFilter; }
			set
			{
				_alertFilter = value;
			}
		}

		/// <summary>
		/// The default value is looked up in the localized string table rather than written as a
		/// literal.
		/// </summary>
		private string _alertFile = ResourceStrings.LookupString(-1879465000);

		[LocalizedCategory(typeof(Resources), "Alerts")]
		[LocalizedDisplayName(typeof(Resources), "AlertFile")]
		public string AlertFile
		{
			get { return _alertFile; }
			set
			{
				_alertFile = value;
			}
		}

		private Color _alertBGColor = Color.Black;

		[LocalizedCategory(typeof(Resources), "Alerts")]
		[LocalizedDisplayName(typeof(Resources), "BackGround")]
		public AppColors AlertBGColor
		{
			get { return _alertBGColor.To(); }
			set
			{
				_alertBGColor = value.To();
			}
		}

		[Serializable]
		public enum VisualMode
		{
			[LocalizedDisplayName(typeof(Resources), "Circles")]
			Circles,
			[LocalizedDisplayName(typeof(Resources), "Rectangles")]
			Rectangles
		}

		/// <summary>
		/// The indicator receives the chart's candle creator, a localized name, this settings
		/// object and the chart itself. OverlayOnPrice puts it on the price pane.
		/// </summary>
		public override Panel GetPanel(ChartCore e)
		{
			var p = new Panel
			{
				Indicator = new TimeAndSalesIndicator(e.Data.CandleCreator, ResourceStrings.LookupString(-1879465467), this, e),
				OverlayOnPrice = true
			};

			return p;
		}

		public OrderFlowIndicatorSettings()
		{
			// Spread charts are flagged as unsupported from the moment the settings object is
			// constructed.
			IsSupportedSpreadCharts = false;
		}

		public override string ToString()
		{
			// Uses the same string key as the indicator name passed in GetPanel, so the listed
			// name and the indicator name match.
			return ResourceStrings.LookupString(-1879465467);
		}
	}
}
