/*
 * Shared column layout for deal tables on the futures trade stream. Derived tables choose the
 * scheme type and table name, inherit these eight columns and then add their own.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public abstract class BaseTradesTable : Scheme
    {
        public static readonly Field IsinId = new Field("isin_id", typeof(int), "isin id");

        public static readonly Field Id = new Field("id_deal", typeof(string), "trade_no");

        public static readonly Field IdSell = new Field("id_deal_sell", typeof(string), "trade_no");

        public static readonly Field IdBuy = new Field("id_deal_buy", typeof(string), "trade_no");

        public static readonly Field Time = new Field("moment", typeof(string), "[TimeStamp]");

        public static readonly Field Price = new Field("price", typeof(string), "price");

        public static readonly Field Volume = new Field("vol", typeof(string), "trade_qty");
        
        public static readonly Field NoSystem = new Field("nosystem", typeof(string), "");

        /// <summary>
        /// Stream.FutTrade and the cgate argument are fixed here. All Field objects are static, so
        /// every instance registers the same ones.
        /// </summary>
        protected BaseTradesTable(SchemeType type, string table) : base(type, Stream.FutTrade, table, "cgate")
        {
            AddRange(IsinId, Id, Time, Price, Volume, IdSell, IdBuy, NoSystem);
        }
    }
}
