/*
 * Maps the securities table of the Mcx info stream to reference data for each board and security
 * code: short name, market code, lot size, minimum step and decimals. All numeric attributes are
 * typed as decimal.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class McxSecuritiesTable : Scheme
    {
        public static readonly Field SecBoard = new Field("secBoard", typeof(int), "security_type_id");
        
        public static readonly Field SecCode = new Field("secCode", typeof(int), "security_id");

        public static readonly Field SecName = new Field("secName", typeof(string), "sec_short_name");
        
        /// <summary>
        /// MarketCode passes the same security_type_id third argument as SecBoard while reading its
        /// own marketCode column as decimal.
        /// </summary>
        public static readonly Field MarketCode = new Field("marketCode", typeof(decimal), "security_type_id");
        
        public static readonly Field LotSize = new Field("lotSize", typeof(decimal), "facevalue");
        
        public static readonly Field MinStep = new Field("minStep", typeof(decimal), "fixed_tick_size");
        
        public static readonly Field Decimals = new Field("decimals", typeof(decimal), "price_decimals");
        
        public McxSecuritiesTable() : base(SchemeType.McxSecurities, Stream.McxInfo, "securities", "cgate")
        {
            AddRange(SecBoard, SecCode, SecName, MarketCode, LotSize, MinStep, Decimals);
        }
    }
}
