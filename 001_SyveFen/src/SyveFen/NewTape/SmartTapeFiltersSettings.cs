/*
 * Holds a tape's filters: minimum and maximum volume for cumulative trades, the same pair for
 * separate trades, and minimum ask and bid values under Level 1. The attributes supply the
 * localized names, categories and descriptions a property grid shows for each setting. Every
 * property only stores its value in a field, with no checks, and GetCopy returns a separate
 * instance so callers can edit filters without changing the source.
 */
using System.ComponentModel;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.View;

namespace SyveFen.NewTape
{
	// фильтры ленты
	[DisplayName("Filters")]
	public class SmartTapeFiltersSettings
	{
		public SmartTapeFiltersSettings()
		{
		}

		#region Фильтры кумулятивной ленты

		/// <summary>
		/// Defaults to true and is hidden from the property grid by Browsable(false), so users
		/// cannot change it there.
		/// </summary>
		bool _showCumTicks = true;
		[Browsable(false)]
		[LocalizedDisplayName(typeof(Properties.Resources), "ShowCumTicks")]
		[LocalizedCategory(typeof(Properties.Resources), "TapeMode")]
		public bool ShowCumulativeTicks
		{
			get { return _showCumTicks; }
			set { _showCumTicks = value; }
		}

		/// <summary>
		/// Every volume and Level 1 filter starts at 0, and no setter checks that a minimum is at
		/// most its maximum or not negative.
		/// </summary>
		int _minFilter;
		[LocalizedDisplayName(typeof(Properties.Resources), "MinVolume")]
		[LocalizedCategory(typeof(Properties.Resources), "CumulativeTradesFiltersCategory")]
		public int MinFilter
		{
			get { return _minFilter; }
			set { _minFilter = value; }
		}

		int _maxFilter;
		[LocalizedCategory(typeof(Properties.Resources), "CumulativeTradesFiltersCategory")]
		[LocalizedDisplayName(typeof(Properties.Resources), "MaxVol")]
		public int MaxFilter
		{
			get { return _maxFilter; }
			set { _maxFilter = value; }
		}
		#endregion

		#region Фильтры индивидуальной ленты

		int _minPrintFilter;
		[LocalizedDisplayName(typeof(Properties.Resources), "MinVolume")]
		[LocalizedCategory(typeof(Properties.Resources), "SeparatedTradesFiltersCategory")]
		[LocalizedDescription(typeof(Properties.Resources), "CumTicksModeWarning")]
		public int MinPrintFilter
		{
			get { return _minPrintFilter; }
			set { _minPrintFilter = value; }
		}

		int _maxPrintFilter;
		[LocalizedDisplayName(typeof(Properties.Resources), "MaxVol")]
		[LocalizedCategory(typeof(Properties.Resources), "SeparatedTradesFiltersCategory")]
		[LocalizedDescription(typeof(Properties.Resources), "CumTicksModeWarning")]
		public int MaxPrintFilter
		{
			get { return _maxPrintFilter; }
			set { _maxPrintFilter = value; }
		}
		#endregion

		#region Уровень 1

		int _minAsk;
		[LocalizedDisplayName(typeof(Properties.Resources), "MinAsk")]
		[LocalizedCategory(typeof(Properties.Resources), "Level1Category")]
		public int MinAsk
		{
			get { return _minAsk; }
			set { _minAsk = value; }
		}

		int _minBid;
		[LocalizedDisplayName(typeof(Properties.Resources), "MinBid")]
		[LocalizedCategory(typeof(Properties.Resources), "Level1Category")]
		public int MinBid
		{
			get { return _minBid; }
			set { _minBid = value; }
		}

		#endregion

		/// <summary>
		/// MemberwiseClone copies each field, and since all fields are bool or int the copy shares
		/// no state with the original.
		/// </summary>
		public SmartTapeFiltersSettings GetCopy()
		{
			return (SmartTapeFiltersSettings)MemberwiseClone();
		}
	}
}
