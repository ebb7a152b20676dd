/*
 * Standalone FORTS order schema on the FutTrade stream, the same stream used by FutAllTradesTable
 * and FutTradesTable. It derives from Scheme directly rather than from FutBaseOrdTable, so it
 * declares its own fourteen Field objects. It has no Session, TradeId or TradePrice, and adds
 * ExtId, ClientCode, Comment, LocalTime and ExpiryDate. Fields with matching names in
 * FutBaseOrdTable come from the same ResourceStrings entries but are distinct objects.
 */
using System;
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutOrdersTable : Scheme
	{
		public static readonly Field IsinId = new Field(ResourceStrings.GetString(-1381754111), ResourceStrings.GetString(-1381754061));
		public static readonly Field OrderId = new Field(ResourceStrings.GetString(-1381754350), ResourceStrings.GetString(-1381754076));
		public static readonly Field ExtId = new Field(ResourceStrings.GetString(-1381754606), ResourceStrings.GetString(-1381754061));
		public static readonly Field Time = new Field(ResourceStrings.GetString(-1381754000), ResourceStrings.GetString(-1381754013));
		public static readonly Field Price = new Field(ResourceStrings.GetString(-1381754005), ResourceStrings.GetString(-1381754217));
		public static readonly Field Volume = new Field(ResourceStrings.GetString(-1381754237), ResourceStrings.GetString(-1381754061));
		public static readonly Field Balance = new Field(ResourceStrings.GetString(-1381754339), ResourceStrings.GetString(-1381754061));
		public static readonly Field Action = new Field(ResourceStrings.GetString(-1381754317), ResourceStrings.GetString(-1381754177));
		public static readonly Field Status = new Field(ResourceStrings.GetString(-1381754306), ResourceStrings.GetString(-1381754061));
		public static readonly Field ClientCode = new Field(ResourceStrings.GetString(-1381754444), ResourceStrings.GetString(-1381754454));
		/// <summary>
		/// Comment uses a type entry no other table here shares; it must begin with a prefix Field
		/// recognizes, otherwise creating this static throws.
		/// </summary>
		public static readonly Field Comment = new Field(ResourceStrings.GetString(-1381754595), ResourceStrings.GetString(-1381754609));
		public static readonly Field LocalTime = new Field(ResourceStrings.GetString(-1381754571), ResourceStrings.GetString(-1381754013));
		public static readonly Field ExpiryDate = new Field(ResourceStrings.GetString(-1381754581), ResourceStrings.GetString(-1381754013));
		public static readonly Field Direction = new Field(ResourceStrings.GetString(-1381754169), ResourceStrings.GetString(-1381754177));
		/// <summary>
		/// As in FutBaseOrdTable, Direction is moved up between Time and Price; the other thirteen
		/// fields keep their declaration order.
		/// </summary>
		public FutOrdersTable() : base(SchemeType.FutOrders, OBVENO.PlazaConnector.Schemas.Stream.FutTrade, ResourceStrings.GetString(-1381754397), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[14]
		{
			IsinId,
			OrderId,
			ExtId,
			Time,
			Direction,
			Price,
			Volume,
			Balance,
			Action,
			Status,
			ClientCode,
			Comment,
			LocalTime,
			ExpiryDate
		});
	}
}
