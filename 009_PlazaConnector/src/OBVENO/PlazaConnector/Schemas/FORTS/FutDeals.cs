/*
 * Same nine fields as FutAllTradesTable, with the same table name entry, but on the Deals stream.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutDeals : BaseTradesTable
	{
		public static readonly Field Pos = new Field(ResourceStrings.GetString(-1381754118), ResourceStrings.GetString(-1381754061));
		public FutDeals() : base(SchemeType.FutDeals, OBVENO.PlazaConnector.Schemas.Stream.Deals, ResourceStrings.GetString(-1381754163)) => Add(Pos);
	}
}
