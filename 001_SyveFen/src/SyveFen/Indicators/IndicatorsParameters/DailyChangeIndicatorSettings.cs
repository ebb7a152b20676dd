/*
 * Holds the user-editable options for a daily change indicator drawn over the price chart. These
 * options are the colors for rising and falling values, the kind of change shown, its reference
 * point, the font size and the corner it sits in. Colors are stored in System.Drawing.Color fields
 * and exposed to the property grid as WPF Color properties, converted with To() in both
 * directions. Every setter stores the value first and then calls CreateEvent. GetPanel passes this
 * same instance, not a copy, to the DailyChangeIndicator it creates.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common.Localization;
using OBVENO.Types;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public sealed class DailyChangeIndicatorSettings : IndicatorSettings
	{
		public enum ChangeType
		{
			Percent,
			Ticks,
			Price
		}

		public enum CalculationType
		{
			PrevDayClose,
			CurrDayOpen
		}

		public enum Location
		{
			TopLeft,
			TopRight,
			BottomLeft,
			BottomRight
		}

		/// <summary>
		/// Alpha 218 of 255 leaves the green about 85% opaque; the sell color below uses the same
		/// alpha on red.
		/// </summary>
		public System.Drawing.Color BuyColor = System.Drawing.Color.FromArgb(218, 0, 128, 0);

		public System.Drawing.Color SellColor = System.Drawing.Color.FromArgb(218, 255, 0, 0);

		public System.Drawing.Color BackGroundBuy = System.Drawing.Color.Gainsboro;

		public System.Drawing.Color BackGroundSell = System.Drawing.Color.Gainsboro;

		/// <summary>
		/// There is no initializer, so the change type starts at Percent and the calculation type
		/// below starts at PrevDayClose, the first members of their enums.
		/// </summary>
		private ChangeType changetype;

		private CalculationType calculationtype;

		private int size = 15;

		/// <summary>
		/// The label sits in the bottom right corner until the user picks another Location.
		/// </summary>
		private Location loca = Location.BottomRight;

		[LocalizedCategory(typeof(Resources), "Colors")]
		[LocalizedDisplayName(typeof(Resources), "Buysfontcolor")]
		public Color buycolor
		{
			get
			{
				return BuyColor.To();
			}
			set
			{
				BuyColor = value.To();
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Colors")]
		[LocalizedDisplayName(typeof(Resources), "Sellsfontcolor")]
		public Color sellcolor
		{
			get
			{
				return SellColor.To();
			}
			set
			{
				SellColor = value.To();
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Colors")]
		[LocalizedDisplayName(typeof(Resources), "Buysbackgroudcolor")]
		public Color buybg
		{
			get
			{
				return BackGroundBuy.To();
			}
			set
			{
				BackGroundBuy = value.To();
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Colors")]
		[LocalizedDisplayName(typeof(Resources), "Sellsbackgroudcolor")]
		public Color sellbg
		{
			get
			{
				return BackGroundSell.To();
			}
			set
			{
				BackGroundSell = value.To();
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "Type")]
		public ChangeType _changeType
		{
			get
			{
				return changetype;
			}
			set
			{
				changetype = value;
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "CalculationType")]
		public CalculationType СalculationType
		{
			get
			{
				return calculationtype;
			}
			set
			{
				calculationtype = value;
				CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Size")]
		[LocalizedCategory(typeof(Resources), "Settings")]
		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				// Values below 1 are raised to 1, so 0 or -5 both store 1; larger values pass
				// through unchanged.
				size = System.Math.Max(value, 1);
				CreateEvent();
			}
		}

		[LocalizedCategory(typeof(Resources), "Settings")]
		[LocalizedDisplayName(typeof(Resources), "Location")]
		public Location location
		{
			get
			{
				return loca;
			}
			set
			{
				loca = value;
				CreateEvent();
			}
		}

		/// <summary>
		/// The indicator receives the chart's candle creator, the same display name that ToString
		/// returns, these settings and the chart itself. The panel is flagged OverlayOnPrice.
		/// </summary>
		public override SyveFen.Indicators.other.Panel GetPanel(ChartCore e)
		{
			return new SyveFen.Indicators.other.Panel
			{
				Indicator = new DailyChangeIndicator(e.Data.CandleCreator, ResourceStrings.LookupString(-1879465077), this, e),
				OverlayOnPrice = true
			};
		}

		public override string ToString()
		{
			return ResourceStrings.LookupString(-1879465077);
		}
	}
}
