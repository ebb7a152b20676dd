/*
 * Maps the position table of the Pos stream to client code, instrument id and two int quantities:
 * pos and open_qty.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutPositionsTable : Scheme
    {
        public static readonly Field ClientCode = new Field("client_code", typeof(string), "PlazaClient");

        /// <summary>
        /// The instrument id is typed long here, while the other futures tables type isin_id as
        /// int.
        /// </summary>
        public static readonly Field Isin = new Field("isin_id", typeof(long), "isin id");

        public static readonly Field Pos = new Field("pos", typeof(int), "position");

        public static readonly Field OpenQty = new Field("open_qty", typeof(int), "planned position");

        public FutPositionsTable() : base(SchemeType.FutPositions, Stream.Pos, "position", "cgate")
        {
            AddRange(ClientCode, Isin, Pos, OpenQty);
        }
    }
}
