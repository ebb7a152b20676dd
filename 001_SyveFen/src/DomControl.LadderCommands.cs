using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore;

// Ladder commands the trading DOM window's buttons, hotkeys and OCO mode call.
public sealed partial class DomControl
{
	public void ScrollUp() => topPrice += 1m;

	public void ScrollDown() => topPrice -= 1m;

	public void ScrollPageUp() => topPrice += Height / Settings.RowHeight;

	public void ScrollPageDown() => topPrice -= Height / Settings.RowHeight;

	public void ScrollTo(int e) => SetScrollOffset(e);

	public void SetAutoCenter(bool e) => autoCenterPending = e;

	// Orders held back for an OCO pair: drawn in the order columns' modify colour until sent.
	public void SetLinkedOrders(List<Order> e) => UpdateAllOrders(e);

	// While the window's canvas is being designed the ladder ignores the mouse, like a lock.
	public void SetDesignMode(bool e) => SetLocked(e);
}
