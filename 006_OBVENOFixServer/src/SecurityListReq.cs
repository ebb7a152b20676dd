/*
 * Security list request, typed RequestSecurities, carrying an Id and a security filter.
 */
using OBVENO.DataFeedsCore;

namespace OBVENO.FixServer
{
	public class SecurityListReq : FixBaseRequest
	{
		public override EntityType	EntityType	{ get { return FixEntityType.RequestSecurities; } }
		public string				Id			{ get; set; }
		public SecurityFilter		Filter		{ get; set; }
	}
}
