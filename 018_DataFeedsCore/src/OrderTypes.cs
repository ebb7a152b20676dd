namespace OBVENO.DataFeedsCore
{
    /// <summary>
    ///     Тип заявления.
    /// </summary>
    public enum OrderTypes
    {
        /// <summary>
        ///     Лимитная.
        /// </summary>
        Limit,

        /// <summary>
        ///     По рыночной цене.
        /// </summary>
        Market,

        /// <summary>
        ///     Стоп заявление по рыночной цене.
        /// </summary>
        Stop,

        /// <summary>
        ///     Стоп заявление с исполнением по лимитной цене.
        /// </summary>
        StopLimit,

        /// <summary>
        ///     Неизвестный тип.
        /// </summary>
        Unknown,

        /// <summary>
        ///     Тип не задан.
        /// </summary>
        None,

        /// <summary>
        ///     Стоп заявление, исполняемое по рыночной цене на бирже.
        /// </summary>
        MarketStop,

        /// <summary>
        ///     Гарантированный стоп (не переставляется).
        /// </summary>
        GuaranteeStop
    }
}
