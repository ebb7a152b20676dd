/*
 * Abstract layout for the orders_aggr table. The constructor fixes the table name and the cgate
 * argument, while derived classes supply the scheme type and the stream, so the same five columns
 * can be read from different streams.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public abstract class FutAggrTable : Scheme
    {
        public static readonly Field IsinId = new Field("isin_id", typeof(int), "isin id");

        public static readonly Field Time = new Field("moment", typeof(decimal), "[TimeStamp]");

        public static readonly Field Price = new Field("price", typeof(int), "price");

        public static readonly Field Volume = new Field("vol", typeof(decimal), "trade_qty");

        public static readonly Field Direction = new Field("dir", typeof(int), "");


        protected FutAggrTable(SchemeType type, Stream stream) : base(type, stream, "orders_aggr", "cgate")
        {
            AddRange(IsinId, Time, Price, Volume, Direction);
        }
    }
}
