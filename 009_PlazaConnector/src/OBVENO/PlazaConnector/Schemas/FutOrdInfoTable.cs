/*
 * Maps the order_book_info table of the futures order book stream to three string columns: an id,
 * a revision and a moment timestamp.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutOrdInfoTable : Scheme
    {
        public static readonly Field InfoId = new Field("id", typeof(string), "ID");
        
        public static readonly Field LogRev = new Field("revision", typeof(string), "V");

        public static readonly Field Time = new Field("moment", typeof(string), "[TimeStamp]");
        
        public FutOrdInfoTable() : base(SchemeType.FutOrdInfo, Stream.FutOrderBook, "order_book_info", "cgate")
        {
            AddRange(InfoId, LogRev, Time);
        }
    }
}
