/*
 * Counterpart of McxAggrTable on the McxCcAggr stream, with the same table name entry and
 * identical field definitions. These are separate Field objects, so they do not compare equal to
 * those in McxAggrTable.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.MICEX
{
	public class McxCcAggrTable : Scheme
	{
		public static readonly Field SecBoard = new Field(ResourceStrings.GetString(-1381752976), ResourceStrings.GetString(-1381752991));
		public static readonly Field SecCode = new Field(ResourceStrings.GetString(-1381752984), ResourceStrings.GetString(-1381753190));
		public static readonly Field BuySell = new Field(ResourceStrings.GetString(-1381753216), ResourceStrings.GetString(-1381753166));
		public static readonly Field Price = new Field(ResourceStrings.GetString(-1381753159), ResourceStrings.GetString(-1381753179));
		public static readonly Field Quantity = new Field(ResourceStrings.GetString(-1381753135), ResourceStrings.GetString(-1381754076));
		/// <summary>
		/// BuySell is moved to the end of the list, after Price and Quantity.
		/// </summary>
		public McxCcAggrTable() : base(SchemeType.McxCcAggr, OBVENO.PlazaConnector.Schemas.Stream.McxCcAggr, ResourceStrings.GetString(-1381753024), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[5]
		{
			SecBoard,
			SecCode,
			Price,
			Quantity,
			BuySell
		});
	}
}
