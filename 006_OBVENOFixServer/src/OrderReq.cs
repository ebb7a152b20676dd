/*
 * Request for the orders of one account, typed RequestOrders.
 */
using OBVENO.DataFeedsCore;

namespace OBVENO.FixServer
{
	public class OrderReq : FixBaseRequest
	{
		public override EntityType	EntityType	{ get { return FixEntityType.RequestOrders; } }
		public string				Account		{ get; set; }
	}
}
