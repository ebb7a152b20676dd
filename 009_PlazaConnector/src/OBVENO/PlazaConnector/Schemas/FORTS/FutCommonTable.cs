/*
 * FORTS best-price schema on the FutCommon stream, with its table name and five fields taken from
 * ResourceStrings.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutCommonTable : Scheme
	{
		public static readonly Field IsinId = new Field(ResourceStrings.GetString(-1381754111), ResourceStrings.GetString(-1381754061));
		public static readonly Field Sell = new Field(ResourceStrings.GetString(-1381754293), ResourceStrings.GetString(-1381754217));
		public static readonly Field SellCount = new Field(ResourceStrings.GetString(-1381754245), ResourceStrings.GetString(-1381754061));
		public static readonly Field Buy = new Field(ResourceStrings.GetString(-1381754263), ResourceStrings.GetString(-1381754217));
		public static readonly Field BuyCount = new Field(ResourceStrings.GetString(-1381754470), ResourceStrings.GetString(-1381754061));
		/// <summary>
		/// The list puts Buy and BuyCount before Sell and SellCount, reversing the declaration
		/// order, so the order of the statics says nothing about what Scheme receives.
		/// </summary>
		public FutCommonTable() : base(SchemeType.FutCommon, OBVENO.PlazaConnector.Schemas.Stream.FutCommon, ResourceStrings.GetString(-1381754280), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[5]
		{
			IsinId,
			Buy,
			BuyCount,
			Sell,
			SellCount
		});
	}
}
