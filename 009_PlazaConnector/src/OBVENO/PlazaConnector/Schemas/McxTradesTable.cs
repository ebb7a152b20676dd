/*
 * Maps the aggregate2 table of the Mcx trade stream to single trades. Trade number, trade time,
 * board and security code are int, and price, quantity and side are decimal.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class McxTradesTable: Scheme
    {
        public static readonly Field TradeNo = new Field("tradeNo", typeof(int), "id_deal");
        
        public static readonly Field TradeTime = new Field("tradeTime", typeof(int), "moment");

        public static readonly Field SecBoard = new Field("secBoard", typeof(int), "security_type_id");
        
        public static readonly Field SecCode = new Field("secCode", typeof(int), "security_id");
        
        public static readonly Field Price = new Field("price", typeof(decimal), "price");
        
        public static readonly Field Quantity = new Field("quantity", typeof(decimal), "volume");
        
        public static readonly Field BuySell = new Field("buySell", typeof(decimal), "side_cd");
        /// <summary>
        /// Trade number and time are passed first, ahead of the board and security key columns.
        /// </summary>
        public McxTradesTable() : base(SchemeType.McxTrades, Stream.McxTrade, "aggregate2", "cgate")
        {
            AddRange(TradeNo, TradeTime, SecBoard, SecCode, Price, Quantity, BuySell);
        }
    }
}
