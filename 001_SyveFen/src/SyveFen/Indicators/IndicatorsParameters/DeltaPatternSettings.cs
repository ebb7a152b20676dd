/*
 * Holds the user-editable parameters of a delta pattern indicator and builds the chart panel that
 * draws it over price. GetPanel hands this same settings instance to the new DeltaPatternIndicator
 * along with the chart data's candle creator, so the indicator works with this object by
 * reference. Every property setter first stores the new value in its backing field and then calls
 * the base CreateEvent, so each edit made through a property is followed by that call. The buy
 * color is stored as a System.Drawing.Color field and exposed to the property grid as a WPF color,
 * with conversion in both directions.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using OBVENO.Common.Localization;
using OBVENO.Indicators;
using OBVENO.Types;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public sealed partial class DeltaPatternSettings : IndicatorSettings
	{
		/// <summary>
		/// Marks these settings as not supported on spread charts before any property can be
		/// edited.
		/// </summary>
		public DeltaPatternSettings()
		{
			IsSupportedSpreadCharts = false;
		}

		/// <summary>
		/// Returns a fresh panel on each call; its indicator is drawn on the price pane
		/// (OverlayOnPrice true) and its display name comes from the string table.
		/// </summary>
		public override Panel GetPanel(ChartCore e)
		{
			return new Panel
			{
				Indicator = new DeltaPatternIndicator(e.Data.CandleCreator, StringTable.Get(-1745225289), this),
				OverlayOnPrice = true
			};
		}

		[DisplayName("BaseEntryPrice")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filters")]
		public DeltaPatternSettings.EntryPriceType BaseEntryPrice
		{
			get
			{
				return this.baseEntryPrice;
			}
			set
			{
				this.baseEntryPrice = value;
				// The assignment comes before CreateEvent so that anything reacting to the call
				// already sees the new value.
				base.CreateEvent();
			}
		}

		[DisplayName("EntryTimer")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filters")]
		public int EntryTimer
		{
			get
			{
				return this.entryTimer;
			}
			set
			{
				this.entryTimer = value;
				base.CreateEvent();
			}
		}

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filters")]
		[DisplayName("ShiftEntry")]
		public int ShiftEntry
		{
			get
			{
				return this.shiftEntry;
			}
			set
			{
				this.shiftEntry = value;
				base.CreateEvent();
			}
		}

		[DisplayName("MA_Period")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filters")]
		public int MaPeriod
		{
			get
			{
				return this.maPeriod;
			}
			set
			{
				this.maPeriod = value;
				base.CreateEvent();
			}
		}

		[DisplayName("MaxDeltaDistance")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filters")]
		public int MaxDeltaDistance
		{
			get
			{
				return this.maxDeltaDistance;
			}
			set
			{
				this.maxDeltaDistance = value;
				base.CreateEvent();
			}
		}

		[DisplayName("SmallDelta")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filters")]
		public int SmallDelta
		{
			get
			{
				return this.smallDelta;
			}
			set
			{
				this.smallDelta = value;
				base.CreateEvent();
			}
		}

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filters")]
		[DisplayName("Big Delta")]
		public int BigDelta
		{
			get
			{
				return this.bigDelta;
			}
			set
			{
				this.bigDelta = value;
				base.CreateEvent();
			}
		}

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filters")]
		[DisplayName("Number_of_Cells ")]
		public int NumberOfCells
		{
			get
			{
				return this.numberOfCells;
			}
			set
			{
				this.numberOfCells = value;
				base.CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FixedSizes")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Visualization")]
		public bool FixedSizes
		{
			get
			{
				return this.fixedSizes;
			}
			set
			{
				this.fixedSizes = value;
				base.CreateEvent();
			}
		}

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Visualization")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Size")]
		public int Size
		{
			get
			{
				return this.size;
			}
			set
			{
				this.size = value;
				base.CreateEvent();
			}
		}

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Visualization")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "VisualMode")]
		public ObjectType VisualType
		{
			get
			{
				return this.visualType;
			}
			set
			{
				this.visualType = value;
				base.CreateEvent();
			}
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Color")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "Colors")]
		public System.Windows.Media.Color Buycolor
		{
			get
			{
				return OBVENO.Types.ColorHelper.To(this.BuyColor);
			}
			set
			{
				this.BuyColor = OBVENO.Types.ColorHelper.ColorConverter(value);
				base.CreateEvent();
			}
		}

		public override string ToString()
		{
			return StringTable.Get(-1745225405);
		}

		/// <summary>
		/// Assigning this field directly rather than through Buycolor skips the CreateEvent call
		/// that the property makes.
		/// </summary>
		public System.Drawing.Color BuyColor = System.Drawing.Color.Lime;

		/// <summary>
		/// Defaults for a new instance: 5 cells, both delta thresholds at 300, a distance of 3, a
		/// period of 14, no entry shift and an entry timer of 3.
		/// </summary>
		private int numberOfCells = 5;

		private bool fixedSizes = false;

		private int bigDelta = 300;

		private int smallDelta = 300;

		private int maxDeltaDistance = 3;

		private int maPeriod = 14;

		private int shiftEntry = 0;

		private int entryTimer = 3;

		private DeltaPatternSettings.EntryPriceType baseEntryPrice = DeltaPatternSettings.EntryPriceType.OpenOfTheCommonDeltaCell;

		private ObjectType visualType = ObjectType.Up_and_Down_Arrows;

		private System.Drawing.Color secondColor = System.Drawing.Color.Magenta;

		private int size = 10;
	}
}
