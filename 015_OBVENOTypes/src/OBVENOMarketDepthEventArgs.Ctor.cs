namespace OBVENO.Types
{
    public partial class OBVENOMarketDepthEventArgs
    {
        /// <summary>
        /// An empty depth record, filled field by field (GetCopy, callers building updates).
        /// </summary>
        public OBVENOMarketDepthEventArgs()
        {
        }
    }
}
