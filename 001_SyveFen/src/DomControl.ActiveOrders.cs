using System.Collections.Generic;
using OBVENO.DataFeedsCore;

public sealed partial class DomControl
{
	// This instrument's orders as last handed to RefreshOrders; columns filter them under this list's lock.
	public List<Order> ActiveOrders => activeOrders;
}
