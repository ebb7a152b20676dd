namespace OBVENO.DataFeedsCore
{
    /// <summary>
    ///     Валюта котировок.
    /// </summary>
    public enum Currencies
    {
        /// <summary>
        ///     Доллар.
        /// </summary>
        USD,

        /// <summary>
        ///     Евро.
        /// </summary>
        EUR,

        /// <summary>
        ///     Фунт.
        /// </summary>
        GBP,

        /// <summary>
        ///     Йена.
        /// </summary>
        JPY,

        /// <summary>
        ///     Рубль.
        /// </summary>
        RUB,

        /// <summary>
        ///     Не задана.
        /// </summary>
        Undefined
    }
}
