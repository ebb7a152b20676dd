/*
 * Maps the orders_log table of the futures trade stream to fourteen columns for order identity,
 * price, remaining amount, action, status and client. All are typed as string except the int
 * instrument id. It fixes its own stream and table and adds external id, comment, local time and
 * datetime2 columns.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutOrdersTable : Scheme
    {
        public static readonly Field IsinId = new Field("isin_id", typeof(int), "isin id");

        public static readonly Field OrderId = new Field("id_ord", typeof(string), "PlazaOrderNo");

        public static readonly Field ExtId = new Field("ext_id", typeof(string), "order_no");

        public static readonly Field Time = new Field("moment", typeof(string), "[TimeStamp]");

        public static readonly Field Price = new Field("price", typeof(string), "price");

        public static readonly Field Volume = new Field("vol", typeof(string), "amount_rest");

        public static readonly Field Balance = new Field("amount_rest", typeof(string), "amount_rest");

        public static readonly Field Action = new Field("action", typeof(string), "action");

        public static readonly Field Status = new Field("status", typeof(string), "status");

        public static readonly Field ClientCode = new Field("client_code", typeof(string), "PlazaClient");
        
        public FutOrdersTable() : base(SchemeType.FutOrders, Stream.FutTrade, "orders_log", "cgate")
        {
            // Comment, LocalTime, ExpiryDate and Direction are declared below this constructor but
            // are already set here. C# runs all static field initializers before the first
            // instance is constructed.
            AddRange(IsinId, OrderId, ExtId, Time, Direction, Price, Volume, 
                Balance, Action, Status, ClientCode, Comment, LocalTime, ExpiryDate);
        }

        public static readonly Field Comment = new Field("comment", typeof(string), "");

        public static readonly Field LocalTime = new Field("local_time", typeof(string), "");

        public static readonly Field ExpiryDate = new Field("datetime2", typeof(string), "");

        public static readonly Field Direction = new Field("dir", typeof(string), "");
    }
}
