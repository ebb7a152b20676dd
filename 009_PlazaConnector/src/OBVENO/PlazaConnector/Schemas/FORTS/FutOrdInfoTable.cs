/*
 * Three-field FORTS schema on the FutOrderBook stream, with its own table name entry and fields
 * added in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutOrdInfoTable : Scheme
	{
		public static readonly Field InfoId = new Field(ResourceStrings.GetString(-1381754427), ResourceStrings.GetString(-1381754076));
		/// <summary>
		/// LogRev and InfoId both use the type entry that Field tests for Long.
		/// </summary>
		public static readonly Field LogRev = new Field(ResourceStrings.GetString(-1381754384), ResourceStrings.GetString(-1381754076));
		public static readonly Field Time = new Field(ResourceStrings.GetString(-1381754000), ResourceStrings.GetString(-1381754013));
		public FutOrdInfoTable() : base(SchemeType.FutOrdInfo, OBVENO.PlazaConnector.Schemas.Stream.FutOrderBook, ResourceStrings.GetString(-1381754408), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[3]
		{
			InfoId,
			LogRev,
			Time
		});
	}
}
