/*
 * MICEX best bid and offer schema on the McxCommon stream, with the same table name entry and six
 * field definitions as McxCcCommonTable; fields are added in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.MICEX
{
	public class McxCommonTable : Scheme
	{
		public static readonly Field SecBoard = new Field(ResourceStrings.GetString(-1381752976), ResourceStrings.GetString(-1381752991));
		public static readonly Field SecCode = new Field(ResourceStrings.GetString(-1381752984), ResourceStrings.GetString(-1381753190));
		/// <summary>
		/// Bid and Offer share one type entry, and BidDepth and OfferDepth share the one Field
		/// tests for Long. As separate objects, they never equal the McxCcCommonTable fields.
		/// </summary>
		public static readonly Field Bid = new Field(ResourceStrings.GetString(-1381753139), ResourceStrings.GetString(-1381753179));
		public static readonly Field BidDepth = new Field(ResourceStrings.GetString(-1381753093), ResourceStrings.GetString(-1381754076));
		public static readonly Field Offer = new Field(ResourceStrings.GetString(-1381753116), ResourceStrings.GetString(-1381753179));
		public static readonly Field OfferDepth = new Field(ResourceStrings.GetString(-1381753328), ResourceStrings.GetString(-1381754076));
		public McxCommonTable() : base(SchemeType.McxCommon, OBVENO.PlazaConnector.Schemas.Stream.McxCommon, ResourceStrings.GetString(-1381753150), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[6]
		{
			SecBoard,
			SecCode,
			Bid,
			BidDepth,
			Offer,
			OfferDepth
		});
	}
}
