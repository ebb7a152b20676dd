/*
 * Maps the sess_contents table of the futures info stream. For each session and instrument id it
 * gives codes, name, price limits, step sizes, previous price, state and a spread flag. It shares
 * Stream.FutInfo with the session table, and each uses its own table name.
 */
namespace OBVENO.PlazaConnector.Schemas
{
    public class FutSessContentsTable : Scheme
    {
        public static readonly Field Session = new Field("sess_id", typeof(int), "session_id");

        public static readonly Field IsinId = new Field("isin_id", typeof(int), "isin id");

        public static readonly Field ShortIsin = new Field("short_isin", typeof(string), "short_isin");

        public static readonly Field Isin = new Field("isin", typeof(string), "isin");

        public static readonly Field Name = new Field("name", typeof(string), "name");

        /// <summary>
        /// Limits, step sizes and the previous price are all decimal, so price arithmetic on them
        /// stays in decimal.
        /// </summary>
        public static readonly Field LimitDown = new Field("lower_limit", typeof(decimal), "lower_limit");

        public static readonly Field LimitUp = new Field("upper_limit", typeof(decimal), "upper_limit");

        public static readonly Field RoundTo = new Field("d_qty", typeof(int), "quoted precision");

        public static readonly Field MinStep = new Field("min_step", typeof(decimal), "min_step");

        public static readonly Field StepPrice = new Field("price_step", typeof(decimal), "price_step");

        public static readonly Field LastCl = new Field("prev_price", typeof(decimal), "prev_price");

        public static readonly Field State = new Field("state", typeof(int), "");

        /// <summary>
        /// is_spread is read as int, not bool, so a spread check compares a number.
        /// </summary>
        public static readonly Field Multileg = new Field("is_spread", typeof(int), "is_spread");

        public FutSessContentsTable() : base(SchemeType.FutSessContents, Stream.FutInfo, "sess_contents", "cgate")
        {
            AddRange(Session, IsinId, ShortIsin, Isin, Name, LimitDown, LimitUp, RoundTo,
                MinStep, StepPrice, LastCl, State, Multileg);
        }
    }
}
