/*
 * Request for the positions of one account, typed RequestPositions.
 */
using OBVENO.DataFeedsCore;

namespace OBVENO.FixServer
{
	public class PositionsReq : FixBaseRequest
	{
		public override EntityType	EntityType	{ get { return FixEntityType.RequestPositions; } }
		public string				Account		{ get; set; }
	}
}
