/*
 * Plain field container for a trading DOM window: instrument, layout name, placement, template,
 * order quantity (default 1) and window flags.
 */
namespace SyveFen
{
	using OBVENO.Types;
	using System.Windows;
	using SyveFen.TradingModule.Controls;
	using OBVENO.View;

	public class TradingDOMSettings
	{
		public string instrument = string.Empty;
		public string LayoutName = ResourceStrings.LookupString(-1879447386);
		public WindowPlacementPosition WindowPosition;

		public DomTemplate Template = new DomTemplate();
		public WindowState WindowState;
		public int Qty = 1;
		public int TIF;
		public double Left;
		public double Top;
		public bool TopMost;
		public bool Locked;
	}
}
