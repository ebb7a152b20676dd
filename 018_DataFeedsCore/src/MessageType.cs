namespace OBVENO.DataFeedsCore
{
    /// <summary>
    ///     Вид сообщения.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        ///     Предупреждение.
        /// </summary>
        Warning = 0,

        /// <summary>
        ///     Ошибка.
        /// </summary>
        Error = 1,

        /// <summary>
        ///     Информация.
        /// </summary>
        Information = 2
    }
}
