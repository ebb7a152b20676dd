/*
 * Shared column set for FORTS trade tables. Eight Field objects are built once, from
 * ResourceStrings lookups, on first use of the class. The protected constructor passes the
 * caller's scheme type, stream and table name to Scheme, then adds the eight fields in one list.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public abstract class BaseTradesTable : Scheme
	{
		public static readonly Field IsinId = new Field(ResourceStrings.GetString(-1381754111), ResourceStrings.GetString(-1381754061));
		public static readonly Field Id = new Field(ResourceStrings.GetString(-1381754054), ResourceStrings.GetString(-1381754076));
		public static readonly Field IdSell = new Field(ResourceStrings.GetString(-1381754029), ResourceStrings.GetString(-1381754076));
		public static readonly Field IdBuy = new Field(ResourceStrings.GetString(-1381754047), ResourceStrings.GetString(-1381754076));
		public static readonly Field Time = new Field(ResourceStrings.GetString(-1381754000), ResourceStrings.GetString(-1381754013));
		public static readonly Field Price = new Field(ResourceStrings.GetString(-1381754005), ResourceStrings.GetString(-1381754217));
		public static readonly Field Volume = new Field(ResourceStrings.GetString(-1381754237), ResourceStrings.GetString(-1381754061));
		public static readonly Field NoSystem = new Field(ResourceStrings.GetString(-1381754226), ResourceStrings.GetString(-1381754177));
		/// <summary>
		/// IdSell and IdBuy come after Volume in this list rather than in declaration order.
		/// Subclass fields land after all eight, because this body runs before the subclass
		/// constructor body.
		/// </summary>
		protected BaseTradesTable(SchemeType type, Stream stream, string table) : base(type, stream, table, ResourceStrings.GetString(-1381753874)) => AddRange(new Field[8]
		{
			IsinId,
			Id,
			Time,
			Price,
			Volume,
			IdSell,
			IdBuy,
			NoSystem
		});
	}
}
