/*
 * Trade schema on the FutTrade stream: the eight base trade fields, then ExtIdSell and ExtIdBuy as
 * fields nine and ten, in that order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutTradesTable : BaseTradesTable
	{
		public static readonly Field ExtIdBuy = new Field(ResourceStrings.GetString(-1381752919), ResourceStrings.GetString(-1381754061));
		public static readonly Field ExtIdSell = new Field(ResourceStrings.GetString(-1381752872), ResourceStrings.GetString(-1381754061));
		public FutTradesTable() : base(SchemeType.FutTrades, OBVENO.PlazaConnector.Schemas.Stream.FutTrade, ResourceStrings.GetString(-1381752903)) => AddRange(new Field[2]
		{
			ExtIdSell,
			ExtIdBuy
		});
	}
}
