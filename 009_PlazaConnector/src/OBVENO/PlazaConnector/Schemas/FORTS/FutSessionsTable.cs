/*
 * FORTS session schema on the FutInfo stream with four fields in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutSessionsTable : Scheme
	{
		/// <summary>
		/// Named Id here, but built from the same name entry as Session in the other FORTS tables.
		/// </summary>
		public static readonly Field Id = new Field(ResourceStrings.GetString(-1381754144), ResourceStrings.GetString(-1381754061));
		/// <summary>
		/// Begin and End share the type entry that Field tests for DateTime.
		/// </summary>
		public static readonly Field Begin = new Field(ResourceStrings.GetString(-1381752953), ResourceStrings.GetString(-1381754013));
		public static readonly Field End = new Field(ResourceStrings.GetString(-1381752909), ResourceStrings.GetString(-1381754013));
		public static readonly Field State = new Field(ResourceStrings.GetString(-1381754763), ResourceStrings.GetString(-1381754061));
		public FutSessionsTable() : base(SchemeType.FutSession, OBVENO.PlazaConnector.Schemas.Stream.FutInfo, ResourceStrings.GetString(-1381752939), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[4]
		{
			Id,
			Begin,
			End,
			State
		});
	}
}
