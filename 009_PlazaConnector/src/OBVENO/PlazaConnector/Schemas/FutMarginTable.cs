/*
 * Maps the margin table of the Vm stream to four columns: session, instrument id and client code,
 * with the vm amount read as decimal.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutMarginTable : Scheme
    {
        public static readonly Field Session = new Field("sess_id", typeof(int), "session_id");

        public static readonly Field IsinId = new Field("isin_id", typeof(int), "isin id");
        
        public static readonly Field ClientCode = new Field("client_code", typeof(string), "PlazaClient");
        
        public static readonly Field Vm = new Field("vm", typeof(decimal), "vm_interclear.chkOff");

        public FutMarginTable() : base(SchemeType.FutMargin, Stream.Vm, "margin", "cgate")
        {
            AddRange(Session, IsinId, ClientCode, Vm);
        }
    }
}
