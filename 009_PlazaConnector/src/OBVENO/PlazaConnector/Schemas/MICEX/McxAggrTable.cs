/*
 * MICEX aggregated-order schema on the McxAggr stream; McxCcAggrTable builds the same five fields
 * from the same entries, differing only in scheme type and stream.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.MICEX
{
	public class McxAggrTable : Scheme
	{
		public static readonly Field SecBoard = new Field(ResourceStrings.GetString(-1381752976), ResourceStrings.GetString(-1381752991));
		public static readonly Field SecCode = new Field(ResourceStrings.GetString(-1381752984), ResourceStrings.GetString(-1381753190));
		public static readonly Field BuySell = new Field(ResourceStrings.GetString(-1381753216), ResourceStrings.GetString(-1381753166));
		public static readonly Field Price = new Field(ResourceStrings.GetString(-1381753159), ResourceStrings.GetString(-1381753179));
		public static readonly Field Quantity = new Field(ResourceStrings.GetString(-1381753135), ResourceStrings.GetString(-1381754076));
		/// <summary>
		/// BuySell, declared third, is added last, after Price and Quantity; Quantity uses the type
		/// entry Field tests for Long.
		/// </summary>
		public McxAggrTable() : base(SchemeType.McxAggr, OBVENO.PlazaConnector.Schemas.Stream.McxAggr, ResourceStrings.GetString(-1381753024), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[5]
		{
			SecBoard,
			SecCode,
			Price,
			Quantity,
			BuySell
		});
	}
}
