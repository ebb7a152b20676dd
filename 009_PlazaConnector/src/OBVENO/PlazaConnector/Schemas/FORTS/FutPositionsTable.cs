/*
 * FORTS positions schema on the Pos stream with four fields, added in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutPositionsTable : Scheme
	{
		public static readonly Field ClientCode = new Field(ResourceStrings.GetString(-1381754444), ResourceStrings.GetString(-1381754454));
		/// <summary>
		/// Despite its name, this field takes the same name and type entries as IsinId in the other
		/// FORTS tables, while FutSessContentsTable.Isin uses a different name entry.
		/// </summary>
		public static readonly Field Isin = new Field(ResourceStrings.GetString(-1381754111), ResourceStrings.GetString(-1381754061));
		public static readonly Field Pos = new Field(ResourceStrings.GetString(-1381754118), ResourceStrings.GetString(-1381754061));
		public static readonly Field OpenQty = new Field(ResourceStrings.GetString(-1381754703), ResourceStrings.GetString(-1381754061));
		public FutPositionsTable() : base(SchemeType.FutPositions, OBVENO.PlazaConnector.Schemas.Stream.Pos, ResourceStrings.GetString(-1381754752), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[4]
		{
			ClientCode,
			Isin,
			Pos,
			OpenQty
		});
	}
}
