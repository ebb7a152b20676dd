/*
 * Request to cancel an order, carrying the Order object itself.
 */
using OBVENO.DataFeedsCore;

namespace OBVENO.FixServer
{
	public class OrderCancelReq : FixBaseRequest
	{
		public override EntityType	EntityType	{ get { return FixEntityType.RequestCancelOrder; } }
		public Order				Order		{ get; set; }
	}
}
