namespace OBVENO.DataFeedsCore
{
    /// <summary>
    ///     Статус заявления.
    /// </summary>
    public enum OrderStatus
    {
        /// <summary>
        ///     Ошибочный.
        /// </summary>
        None,

        /// <summary>
        ///     Активное.
        /// </summary>
        Placed,

        /// <summary>
        ///     Исполнено.
        /// </summary>
        Filled,

        /// <summary>
        ///     Частично исполнено.
        /// </summary>
        PartlyFilled,

        /// <summary>
        ///     Снято.
        /// </summary>
        Canceled
    }
}
