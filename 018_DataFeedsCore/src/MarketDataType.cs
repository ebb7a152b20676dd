namespace OBVENO.DataFeedsCore
{
    /// <summary>
    ///     Тип рыночных данных.
    /// </summary>
    public enum MarketDataType
    {
        /// <summary>
        ///     Котировка покупки.
        /// </summary>
        Bid = 0,

        /// <summary>
        ///     Котировка продажи.
        /// </summary>
        Ask = 1,

        /// <summary>
        ///     Сделка.
        /// </summary>
        Trade = 2
    }
}
