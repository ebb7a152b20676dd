/*
 * MICEX best bid and offer schema on the McxCcCommon stream, sharing its table name entry and
 * field definitions with McxCommonTable; the six fields are added in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.MICEX
{
	public class McxCcCommonTable : Scheme
	{
		public static readonly Field SecBoard = new Field(ResourceStrings.GetString(-1381752976), ResourceStrings.GetString(-1381752991));
		public static readonly Field SecCode = new Field(ResourceStrings.GetString(-1381752984), ResourceStrings.GetString(-1381753190));
		public static readonly Field Bid = new Field(ResourceStrings.GetString(-1381753139), ResourceStrings.GetString(-1381753179));
		/// <summary>
		/// BidDepth and OfferDepth use the type entry Field tests for Long, while Bid and Offer
		/// share the price type entry also used by the MICEX trade tables.
		/// </summary>
		public static readonly Field BidDepth = new Field(ResourceStrings.GetString(-1381753093), ResourceStrings.GetString(-1381754076));
		public static readonly Field Offer = new Field(ResourceStrings.GetString(-1381753116), ResourceStrings.GetString(-1381753179));
		public static readonly Field OfferDepth = new Field(ResourceStrings.GetString(-1381753328), ResourceStrings.GetString(-1381754076));
		public McxCcCommonTable() : base(SchemeType.McxCcCommon, OBVENO.PlazaConnector.Schemas.Stream.McxCcCommon, ResourceStrings.GetString(-1381753150), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[6]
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
