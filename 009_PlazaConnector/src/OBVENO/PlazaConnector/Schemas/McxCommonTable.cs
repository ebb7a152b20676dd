/*
 * Maps the common table of the Mcx common stream to bid and offer prices with their depth values,
 * keyed by board and security codes typed as int.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class McxCommonTable: Scheme
    {
        public static readonly Field SecBoard = new Field("secBoard", typeof(int), "security_type_id");
        
        public static readonly Field SecCode = new Field("secCode", typeof(int), "security_id");
        
        public static readonly Field Bid = new Field("bid", typeof(decimal), "bid");
        
        public static readonly Field BidDepth = new Field("bidDepth", typeof(decimal), "bid_vol_high");
        
        public static readonly Field Offer = new Field("offer", typeof(decimal), "offer");
        
        public static readonly Field OfferDepth = new Field("offerDepth", typeof(decimal), "offer_vol_high");

        public McxCommonTable() : base(SchemeType.McxCommon, Stream.McxCommon, "common", "cgate")
        {
            // Columns are passed in declaration order: keys first, then bid and its depth, then
            // offer and its depth.
            AddRange(SecBoard, SecCode, Bid, BidDepth, Offer, OfferDepth);
        }
    }
}
