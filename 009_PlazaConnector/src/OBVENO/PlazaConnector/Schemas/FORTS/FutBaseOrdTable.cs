/*
 * Abstract FORTS order-log schema whose subclasses choose the scheme type, stream and table name.
 * It builds twelve Field objects once from ResourceStrings, and the constructor registers them
 * with Scheme as one ordered list. Each Field checks its type string on creation, so an
 * unrecognized type throws during static initialization and the first use of the class fails with
 * TypeInitializationException.
 */
using System;
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public abstract class FutBaseOrdTable : Scheme
	{
		public static readonly Field Session = new Field(ResourceStrings.GetString(-1381754144), ResourceStrings.GetString(-1381754061));
		public static readonly Field IsinId = new Field(ResourceStrings.GetString(-1381754111), ResourceStrings.GetString(-1381754061));
		public static readonly Field OrderId = new Field(ResourceStrings.GetString(-1381754350), ResourceStrings.GetString(-1381754076));
		public static readonly Field Time = new Field(ResourceStrings.GetString(-1381754000), ResourceStrings.GetString(-1381754013));
		public static readonly Field Price = new Field(ResourceStrings.GetString(-1381754005), ResourceStrings.GetString(-1381754217));
		public static readonly Field Volume = new Field(ResourceStrings.GetString(-1381754237), ResourceStrings.GetString(-1381754061));
		public static readonly Field Balance = new Field(ResourceStrings.GetString(-1381754339), ResourceStrings.GetString(-1381754061));
		public static readonly Field Action = new Field(ResourceStrings.GetString(-1381754317), ResourceStrings.GetString(-1381754177));
		public static readonly Field Status = new Field(ResourceStrings.GetString(-1381754306), ResourceStrings.GetString(-1381754061));
		public static readonly Field Direction = new Field(ResourceStrings.GetString(-1381754169), ResourceStrings.GetString(-1381754177));
		/// <summary>
		/// Reuses the name entry of BaseTradesTable.Id but is a separate Field object; Field does
		/// not override Equals, so the two compare unequal.
		/// </summary>
		public static readonly Field TradeId = new Field(ResourceStrings.GetString(-1381754054), ResourceStrings.GetString(-1381754076));
		public static readonly Field TradePrice = new Field(ResourceStrings.GetString(-1381754327), ResourceStrings.GetString(-1381754217));
		/// <summary>
		/// Direction sits between Time and Price in this list, not where it is declared.
		/// </summary>
		protected FutBaseOrdTable(SchemeType type, Stream stream, string table) : base(type, stream, table, ResourceStrings.GetString(-1381753874)) => AddRange(new Field[12]
		{
			Session,
			IsinId,
			OrderId,
			Time,
			Direction,
			Price,
			Volume,
			Balance,
			Action,
			Status,
			TradeId,
			TradePrice
		});
	}
}
