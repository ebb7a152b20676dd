/*
 * Order registration request, typed RequestRegisterOrder, holding the order and an IsRisk flag.
 */
using OBVENO.DataFeedsCore;

namespace OBVENO.FixServer
{
	public class OrderRegisterReq : FixBaseRequest
	{
		public override EntityType	EntityType	{ get { return FixEntityType.RequestRegisterOrder; } }
		public Order				Order		{ get; set; }
        public bool                 IsRisk      { get; set; }
    }
}
