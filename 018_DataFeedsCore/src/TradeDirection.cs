namespace OBVENO.DataFeedsCore
{
    /// <summary>
    ///     Направление тиковой сделки.
    /// </summary>
    public enum TradeDirection
    {
        /// <summary>
        ///     Вверх.
        /// </summary>
        Buy = 1,

        /// <summary>
        ///     Вниз.
        /// </summary>
        Sell = 2,

        /// <summary>
        ///     Внутри текущего стакана.
        /// </summary>
        Between = 0,

        /// <summary>
        ///     Неизвестно.
        /// </summary>
        Unknown = 3,

        /// <summary>
        ///     Определить по лучшим котировкам (см. BaseConnector.ProcessTick).
        /// </summary>
        Auto = 4
    }
}
