/*
 * Order replace request, typed RequestReplaceOrder, carrying a string id, a numeric id and the
 * order.
 */
using OBVENO.DataFeedsCore;

namespace OBVENO.FixServer
{
    public class OrderMoveReq : FixBaseRequest
    {
        public override EntityType EntityType => FixEntityType.RequestReplaceOrder;
        public string OrderId { get; set; }
        public long OrderExtId { get; set; }
        public Order Order { get; set; }
    }
}
