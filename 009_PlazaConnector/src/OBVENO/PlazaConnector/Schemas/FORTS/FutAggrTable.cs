/*
 * Abstract FORTS aggregated-order schema with a fixed table name from ResourceStrings, leaving the
 * scheme type and stream to subclasses; its five fields are added in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public abstract class FutAggrTable : Scheme
	{
		public static readonly Field IsinId = new Field(ResourceStrings.GetString(-1381754111), ResourceStrings.GetString(-1381754061));
		public static readonly Field Time = new Field(ResourceStrings.GetString(-1381754000), ResourceStrings.GetString(-1381754013));
		public static readonly Field Price = new Field(ResourceStrings.GetString(-1381754005), ResourceStrings.GetString(-1381754217));
		/// <summary>
		/// Unlike Volume in the trade and order tables, this one takes a different name entry and
		/// the type entry that Field tests for Long.
		/// </summary>
		public static readonly Field Volume = new Field(ResourceStrings.GetString(-1381754156), ResourceStrings.GetString(-1381754076));
		public static readonly Field Direction = new Field(ResourceStrings.GetString(-1381754169), ResourceStrings.GetString(-1381754177));
		protected FutAggrTable(SchemeType type, Stream stream) : base(type, stream, ResourceStrings.GetString(-1381754202), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[5]
		{
			IsinId,
			Time,
			Price,
			Volume,
			Direction
		});
	}
}
