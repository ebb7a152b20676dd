namespace DataFeedsCore
{
    /// <summary>
    ///     Тип торгового инструмента.
    /// </summary>
    public enum SecType
    {
        /// <summary>
        ///     Фьючерс.
        /// </summary>
        Future,

        /// <summary>
        ///     Форекс.
        /// </summary>
        Forex,

        /// <summary>
        ///     Акция.
        /// </summary>
        Stock
    }
}
