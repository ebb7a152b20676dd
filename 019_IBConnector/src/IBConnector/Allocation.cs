namespace IBConnector
{
    /// <summary>
    /// Class that represents an account
    /// and the amount that needs to be allocated
    /// to that account.
    /// </summary>
    public class Allocation
    {
        // initialize the variables for the account and amount
        private string m_acctName;
        private double m_amount;

        /// <summary>
        /// Constructor for individual allocations
        /// </summary>
        /// <param name="account">the account to make allocations to</param>
        /// <param name="amount">the amount to allocate</param>
        public Allocation(string account, double amount)
        {
            this.Account = account;
            this.Amount = amount;
        }

        /// <summary>
        /// Format an individual allocation as an
        /// xml string for processing.
        /// </summary>
        /// <returns>the XML string of the allocation</returns>
        public string ToXmlString()
        {
            // The account name goes into the XML unescaped, so a name containing markup characters
            // produces malformed output.
            string output = "<Allocation><Acct>";
            output += this.m_acctName;
            output += "</Acct><Amount>";
            // The amount is written with the invariant culture's number format.
            output += this.m_amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            output += "</Amount></Allocation>";
            return output;
        }

        /// <summary>
        /// Read/Write access to the account property
        /// </summary>
        public string Account
        {
            get { return m_acctName; }
            set { m_acctName = value; }
        }

        /// <summary>
        /// Read/Write access to the amount property
        /// </summary>
        public double Amount
        {
            get { return m_amount; }
            set { m_amount = value; }
        }
    }
}
