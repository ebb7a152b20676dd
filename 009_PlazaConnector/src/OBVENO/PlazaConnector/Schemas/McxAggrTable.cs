/*
 * Maps the aggregate table of the Mcx aggregate stream. Each row holds board and security codes as
 * int, and price, quantity and side as decimal.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class McxAggrTable: Scheme
    {
        public static readonly Field SecBoard = new Field("secBoard", typeof(int), "security_type_id");

        public static readonly Field SecCode = new Field("secCode", typeof(int), "security_id");
        
        public static readonly Field BuySell = new Field("buySell", typeof(decimal), "side_cd");
        
        public static readonly Field Price = new Field("price", typeof(decimal), "price");
        
        public static readonly Field Quantity = new Field("quantity", typeof(decimal), "volume");

        public McxAggrTable() : base(SchemeType.McxAggr, Stream.McxAggr, "aggregate", "cgate")
        {
            // BuySell is passed last, after price and quantity, though it is declared before them.
            AddRange(SecBoard, SecCode, Price, Quantity, BuySell);
        }
    }
}
