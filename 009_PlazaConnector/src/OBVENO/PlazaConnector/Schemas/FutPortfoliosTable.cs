/*
 * Maps the positions table of the Part stream to a client code and three decimal balances:
 * opening, current and clearing. No instrument column is listed, so each row is keyed by client
 * alone.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutPortfoliosTable : Scheme
    {
        public static readonly Field ClientCode = new Field("client_code", typeof(string), "PlazaClient");
        
        public static readonly Field BeginValue = new Field("open_balance", typeof(decimal), "open_balance");

        public static readonly Field CurrentValue = new Field("cur_balance", typeof(decimal), "cur_balance");

        public static readonly Field PnL = new Field("clearing_balance", typeof(decimal), "clearing_balance");

        public FutPortfoliosTable() : base(SchemeType.FutPortfolios, Stream.Part, "positions", "cgate")
        {
            AddRange(ClientCode, BeginValue, CurrentValue, PnL);
        }
    }
}
