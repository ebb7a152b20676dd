/*
 * Maps the common_info table of the futures common stream: for each instrument id it holds buy and
 * sell volumes as decimal and their cancel counts as int.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutCommonTable : Scheme
    {
        public static readonly Field IsinId = new Field("isin_id", typeof(int), "isin id");

        public static readonly Field Sell = new Field("vol_sell", typeof(decimal), "vol_sell");

        public static readonly Field SellCount = new Field("vol_sell_cancel", typeof(int), "vol_sell_cancel");

        public static readonly Field Buy = new Field("vol_buy", typeof(decimal), "vol_buy");

        public static readonly Field BuyCount = new Field("vol_buy_cancel", typeof(int), "vol_buy_cancel");

        public FutCommonTable() : base(SchemeType.FutCommon, Stream.FutCommon, "common_info", "cgate")
        {
            // Buy columns are passed before sell columns, the reverse of their declaration order.
            AddRange(IsinId, Buy, BuyCount, Sell, SellCount);
        }
    }
}
