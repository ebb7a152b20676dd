/*
 * Concrete trade schema on the FutTrade stream: the eight base trade fields, then Pos as the
 * ninth.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutAllTradesTable : BaseTradesTable
	{
		public static readonly Field Pos = new Field(ResourceStrings.GetString(-1381754118), ResourceStrings.GetString(-1381754061));
		public FutAllTradesTable() : base(SchemeType.FutAllTrades, OBVENO.PlazaConnector.Schemas.Stream.FutTrade, ResourceStrings.GetString(-1381754163)) => Add(Pos);
	}
}
