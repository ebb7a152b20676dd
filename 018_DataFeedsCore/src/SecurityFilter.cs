/*
 * Holds the code, exchange, id and type criteria for looking up a security, plus a flag marking an
 * instrument the user typed in.
 */
namespace OBVENO.DataFeedsCore
{
    public class SecurityFilter
    {
        private string _code;
        private string _exchange;
        private string _id;
        private SecType _type;

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string Exchange
        {
            get { return _exchange; }
            set { _exchange = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public SecType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// The security is one the user typed in, not one picked from the broker's list.
        /// </summary>
        public bool IsCustomInstrument { get; set; }

        /// <summary>
        /// Only Id, Code and Exchange are shown, so two filters that differ in Type or
        /// IsCustomInstrument print the same.
        /// </summary>
        public override string ToString()
        {
            return string.Format(@"Id = '{0}' Code = '{1}' Exchange = '{2}'", Id, Code, Exchange);
        }
    }
}
