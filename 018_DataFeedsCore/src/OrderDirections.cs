namespace OBVENO.DataFeedsCore
{
    /// <summary>
    ///     Направление заявления.
    /// </summary>
    public enum OrderDirections
    {
        /// <summary>
        ///     Покупка.
        /// </summary>
        Buy,

        /// <summary>
        ///     Продажа.
        /// </summary>
        Sell
    }
}
