/*
 * MICEX trade schema on the McxCcTrade stream with eight fields added in declaration order;
 * McxTradesTable repeats every definition, differing only in scheme type and stream.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.MICEX
{
	public class McxCcTradesTable : Scheme
	{
		public static readonly Field TradeNo = new Field(ResourceStrings.GetString(-1381753447), ResourceStrings.GetString(-1381754076));
		/// <summary>
		/// TradeTime uses the type entry Field tests for DateTime, while TradeNo and Quantity use
		/// the Long entry.
		/// </summary>
		public static readonly Field TradeTime = new Field(ResourceStrings.GetString(-1381753461), ResourceStrings.GetString(-1381754013));
		public static readonly Field SecBoard = new Field(ResourceStrings.GetString(-1381752976), ResourceStrings.GetString(-1381752991));
		public static readonly Field SecCode = new Field(ResourceStrings.GetString(-1381752984), ResourceStrings.GetString(-1381753190));
		public static readonly Field Price = new Field(ResourceStrings.GetString(-1381753159), ResourceStrings.GetString(-1381753179));
		public static readonly Field Quantity = new Field(ResourceStrings.GetString(-1381753135), ResourceStrings.GetString(-1381754076));
		public static readonly Field BuySell = new Field(ResourceStrings.GetString(-1381753216), ResourceStrings.GetString(-1381753166));
		/// <summary>
		/// Microseconds is kept as its own column next to TradeTime, typed by the entry Field tests
		/// for Int.
		/// </summary>
		public static readonly Field Microseconds = new Field(ResourceStrings.GetString(-1381753413), ResourceStrings.GetString(-1381754061));
		public McxCcTradesTable() : base(SchemeType.McxCcTrades, OBVENO.PlazaConnector.Schemas.Stream.McxCcTrade, ResourceStrings.GetString(-1381753238), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[8]
		{
			TradeNo,
			TradeTime,
			SecBoard,
			SecCode,
			Price,
			Quantity,
			BuySell,
			Microseconds
		});
	}
}
