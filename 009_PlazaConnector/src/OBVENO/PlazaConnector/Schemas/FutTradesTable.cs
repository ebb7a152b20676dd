/*
 * Extends the deal-table layout with the buy and sell external order ids. They are added after the
 * eight inherited columns, sell first.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutTradesTable : BaseTradesTable
    {
        public static readonly Field ExtIdBuy = new Field("ext_id_buy", typeof(string), "order_no1");

        public static readonly Field ExtIdSell = new Field("ext_id_sell", typeof(string), "order_no2");

        public FutTradesTable() : base(SchemeType.FutTrades, "deal")
        {
            AddRange(ExtIdSell, ExtIdBuy);
        }
    }
}
