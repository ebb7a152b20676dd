/*
 * FORTS per-client money schema on the Part stream: a client code plus three value fields, added
 * in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutPortfoliosTable : Scheme
	{
		public static readonly Field ClientCode = new Field(ResourceStrings.GetString(-1381754444), ResourceStrings.GetString(-1381754454));
		/// <summary>
		/// BeginValue, CurrentValue and PnL share one type entry, which must start with a prefix
		/// Field recognizes or the class cannot initialize.
		/// </summary>
		public static readonly Field BeginValue = new Field(ResourceStrings.GetString(-1381754559), ResourceStrings.GetString(-1381754506));
		public static readonly Field CurrentValue = new Field(ResourceStrings.GetString(-1381754526), ResourceStrings.GetString(-1381754506));
		public static readonly Field PnL = new Field(ResourceStrings.GetString(-1381754735), ResourceStrings.GetString(-1381754506));
		public FutPortfoliosTable() : base(SchemeType.FutPortfolios, OBVENO.PlazaConnector.Schemas.Stream.Part, ResourceStrings.GetString(-1381754540), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[4]
		{
			ClientCode,
			BeginValue,
			CurrentValue,
			PnL
		});
	}
}
