/*
 * Maps the session table of the futures info stream to a session id read as string and to begin,
 * end and state values read as decimal.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutSessionsTable : Scheme
    {
        public static readonly Field Id = new Field("sess_id", typeof(string), "session_id");

        public static readonly Field Begin = new Field("begin", typeof(decimal), "next");

        public static readonly Field End = new Field("end", typeof(decimal), "[UTCEndTime]");


        public static readonly Field State = new Field("state", typeof(decimal), "state");

        public FutSessionsTable() : base(SchemeType.FutSession, Stream.FutInfo, "session", "cgate")
        {
            AddRange(Id, Begin, End, State);
        }
    }
}
