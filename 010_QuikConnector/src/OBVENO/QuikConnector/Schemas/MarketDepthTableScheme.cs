/*
 * Depth-of-market layout of three decimal fields with Latin name strings, registered in the order
 * Ask, Price, Bid.
 */
namespace OBVENO.QuikConnector.Schemas
{
    public class MarketDepthTableScheme : Scheme
    {
        public static readonly Field Ask = new Field("offer", typeof (decimal));
        public static readonly Field Price = new Field("price", typeof (decimal));
        public static readonly Field Bid = new Field("bid", typeof (decimal));

        public MarketDepthTableScheme() : base("!ТаблицаСтаканов")
        {
            AddRange(new[] {Ask, Price, Bid});
        }
    }
}
