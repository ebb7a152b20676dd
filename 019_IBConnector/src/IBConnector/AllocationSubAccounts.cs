using System.Collections.Generic;
using OBVENO.DataFeedsCore;

namespace IBConnector
{
    /// <summary>
    /// Class that stores the list of IB sub accounts to use for allocation, each with its ratio
    /// </summary>
    public class AllocationSubAccounts
    {
        /// <summary>
        /// Each sub-account's portfolio maps to its ratio; a portfolio can appear only once.
        /// </summary>
        public Dictionary<Portfolio, double> subaccounts = new Dictionary<Portfolio, double>();

        public AllocationSubAccounts() 
        {
        }

        public void AddPortfolio(Portfolio portfolio, double ratio)
        {
            // Adding a portfolio a second time throws from Dictionary.Add. The lock covers only
            // this method, not direct use of the public field.
            lock (subaccounts)
            {
                subaccounts.Add(portfolio, ratio);
            }
        }
    }
}
