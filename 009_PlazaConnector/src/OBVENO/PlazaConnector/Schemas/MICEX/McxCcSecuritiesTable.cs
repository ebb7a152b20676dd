/*
 * MICEX instrument reference schema on the McxCcInfo stream; McxSecuritiesTable defines the same
 * seven fields from the same entries on McxInfo, and both add them in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.MICEX
{
	public class McxCcSecuritiesTable : Scheme
	{
		public static readonly Field SecBoard = new Field(ResourceStrings.GetString(-1381752976), ResourceStrings.GetString(-1381752991));
		public static readonly Field SecCode = new Field(ResourceStrings.GetString(-1381752984), ResourceStrings.GetString(-1381753190));
		public static readonly Field SecName = new Field(ResourceStrings.GetString(-1381753290), ResourceStrings.GetString(-1381753312));
		/// <summary>
		/// MarketCode reuses the type entry of SecBoard, and SecName has its own type entry, which
		/// must start with a prefix Field recognizes.
		/// </summary>
		public static readonly Field MarketCode = new Field(ResourceStrings.GetString(-1381753298), ResourceStrings.GetString(-1381752991));
		public static readonly Field LotSize = new Field(ResourceStrings.GetString(-1381753251), ResourceStrings.GetString(-1381754061));
		public static readonly Field MinStep = new Field(ResourceStrings.GetString(-1381753265), ResourceStrings.GetString(-1381753179));
		/// <summary>
		/// Decimals uses the type entry Field tests first, for Byte.
		/// </summary>
		public static readonly Field Decimals = new Field(ResourceStrings.GetString(-1381753223), ResourceStrings.GetString(-1381754177));
		public McxCcSecuritiesTable() : base(SchemeType.McxCcSecurities, OBVENO.PlazaConnector.Schemas.Stream.McxCcInfo, ResourceStrings.GetString(-1381753337), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[7]
		{
			SecBoard,
			SecCode,
			SecName,
			MarketCode,
			LotSize,
			MinStep,
			Decimals
		});
	}
}
