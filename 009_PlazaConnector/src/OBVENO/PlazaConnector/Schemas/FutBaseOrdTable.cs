/*
 * Abstract order-log layout with twelve columns. The derived class supplies the scheme type,
 * stream and table name. Most values are typed as string, and only the session and instrument ids
 * are int.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public abstract class FutBaseOrdTable : Scheme
    {
        public static readonly Field Session = new Field("sess_id", typeof(int), "session_id");

        public static readonly Field IsinId = new Field("isin_id", typeof(int), "isin id");

        public static readonly Field OrderId = new Field("id_ord", typeof(string), "PlazaOrderNo");

        public static readonly Field Time = new Field("moment", typeof(string), "[TimeStamp]");

        public static readonly Field Price = new Field("price", typeof(string), "price");

        /// <summary>
        /// Volume reads the vol column and Balance reads the amount_rest column, yet both pass
        /// amount_rest as their third argument.
        /// </summary>
        public static readonly Field Volume = new Field("vol", typeof(string), "amount_rest");

        public static readonly Field Balance = new Field("amount_rest", typeof(string), "amount_rest");

        public static readonly Field Action = new Field("action", typeof(string), "action");

        public static readonly Field Status = new Field("status", typeof(string), "status");

        public static readonly Field Direction = new Field("dir", typeof(string), "");

        public static readonly Field TradeId = new Field("id_deal", typeof(string), "deal_id");

        public static readonly Field TradePrice = new Field("trade_price", typeof(string), "price");

        protected FutBaseOrdTable(SchemeType type, Stream stream, string table) : base(type, stream, table, "cgate")
        {
            // Direction is passed fifth, ahead of Price, though it is declared later. The AddRange
            // argument list sets the order, not the declaration order.
            AddRange(Session, IsinId, OrderId, Time, Direction, Price, Volume, Balance, Action, Status, TradeId, TradePrice);
        }
    }
}
