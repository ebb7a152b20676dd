namespace OBVENO.DataFeedsCore
{
    /// <summary>
    ///     Состояние обработки заявления.
    /// </summary>
    public enum OrderStates
    {
        /// <summary>
        ///     Данные не заполнены.
        /// </summary>
        None,

        /// <summary>
        ///     Действующее.
        /// </summary>
        Active,

        /// <summary>
        ///     Обработанное.
        /// </summary>
        Done,

        /// <summary>
        ///     Ошибочное.
        /// </summary>
        Failed,

        /// <summary>
        ///     Отправлено, ждет подтверждения.
        /// </summary>
        Pending,

        /// <summary>
        ///     Отправлен запрос на снятие, ждет подтверждения.
        /// </summary>
        PendingCancel
    }
}
