namespace OBVENO.DataFeedsCore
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
        Stock,

        /// <summary>
        ///     Контракт на разницу цен.
        /// </summary>
        Cfd,

        /// <summary>
        ///     Опцион.
        /// </summary>
        Option,

        /// <summary>
        ///     Неизвестный тип.
        /// </summary>
        Unknown
    }
}
