/*
 * Market data subscription request: a security filter plus flags that pick depth, best prices and
 * trades.
 */
using OBVENO.DataFeedsCore;

namespace OBVENO.FixServer
{
	public class MarketDataReq : FixBaseRequest
	{
		public override EntityType		EntityType	{ get { return FixEntityType.RequestMarketData; } }
		public SecurityFilter			Filter		{ get; set; }
		public bool						IsMarketDepths	{ get; set; }
		public bool						IsBestPrices{ get; set; }
		public bool						IsTrades	{ get; set; }
	}
}
