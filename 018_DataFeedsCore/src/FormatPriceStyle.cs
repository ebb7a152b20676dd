namespace OBVENO.DataFeedsCore
{
    /// <summary>
    /// How a security's prices are shown.
    /// </summary>
    public enum FormatPriceStyle
    {
        /// <summary>
        /// As plain prices.
        /// </summary>
        Price
    }
}
