/*
 * Holds one price window's placement, state and bounds, together with its chosen date period,
 * price scale, layout name and instrument.
 */
using System.Windows;
using OBVENO.View;
using OBVENO.Indicators;

namespace SyveFen
{
	public class AllPriceWindowSettings
	{
		public WindowPlacementPosition WindowPosition;

		public WindowState WindowState;

		public double Left;

		public double Top;

		public double Width;

		public double Height;

		public string SelectedDatePeriod = ResourceStrings.LookupString(-1879447352);

		/// <summary>
		/// The price scale starts at 1 unless it is overwritten.
		/// </summary>
		public int PriceScale = 1;

		public string LayoutName = ResourceStrings.LookupString(-1879447386);

		public string instrument = string.Empty;
	}
}
