/*
 * MICEX instrument reference schema on the McxInfo stream, matching McxCcSecuritiesTable field for
 * field and adding its seven fields in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.MICEX
{
	public class McxSecuritiesTable : Scheme
	{
		public static readonly Field SecBoard = new Field(ResourceStrings.GetString(-1381752976), ResourceStrings.GetString(-1381752991));
		public static readonly Field SecCode = new Field(ResourceStrings.GetString(-1381752984), ResourceStrings.GetString(-1381753190));
		/// <summary>
		/// No other field here uses SecName's type entry, and it must start with a recognized
		/// prefix. Otherwise, building this static throws ArgumentException and the class fails to
		/// initialize.
		/// </summary>
		public static readonly Field SecName = new Field(ResourceStrings.GetString(-1381753290), ResourceStrings.GetString(-1381753312));
		public static readonly Field MarketCode = new Field(ResourceStrings.GetString(-1381753298), ResourceStrings.GetString(-1381752991));
		/// <summary>
		/// LotSize uses the entry Field tests for Int, and Decimals the one it tests first, for
		/// Byte.
		/// </summary>
		public static readonly Field LotSize = new Field(ResourceStrings.GetString(-1381753251), ResourceStrings.GetString(-1381754061));
		public static readonly Field MinStep = new Field(ResourceStrings.GetString(-1381753265), ResourceStrings.GetString(-1381753179));
		public static readonly Field Decimals = new Field(ResourceStrings.GetString(-1381753223), ResourceStrings.GetString(-1381754177));
		public McxSecuritiesTable() : base(SchemeType.McxSecurities, OBVENO.PlazaConnector.Schemas.Stream.McxInfo, ResourceStrings.GetString(-1381753337), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[7]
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
