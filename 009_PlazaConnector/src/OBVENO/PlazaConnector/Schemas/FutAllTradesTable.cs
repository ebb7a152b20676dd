/*
 * Extends the deal-table layout with a long pos column, which is registered after the eight
 * inherited columns.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutAllTradesTable : BaseTradesTable
    {
        public static readonly Field Pos = new Field("pos", typeof(long), "");

        public FutAllTradesTable() : base(SchemeType.FutAllTrades, "deal")
        {
            Add(Pos);
        }
    }
}
