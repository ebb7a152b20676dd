namespace OBVENO.PlazaConnector.Schemas
{
    /// <summary>
    /// Тип поля
    /// </summary>
    public enum FieldType
    {
        /// <summary>
        /// Byte
        /// byte = sbyte
        /// </summary>
        Byte,

        /// <summary>
        /// Short
        /// short = int16 = i2
        /// </summary>
        Short,

        /// <summary>
        /// Int
        /// int = int32 = i4
        /// </summary>
        Int,

        /// <summary>
        /// Long
        /// long = int64 = i8
        /// </summary>
        Long,

        /// <summary>
        /// datetime - дата и время в формате YYYYMMDDHHMMSSсс (снапшот)
        /// time - тип времени в формате HH:MM:SS (потоковый)
        /// date - тип даты в формате YYYYMMDD
        /// </summary>
        DateTime,

        /// <summary>
        /// Число с фиксированной точкой. Decimal5 - точность до пяти знаков.
        /// </summary>
        Decimal,

        /// <summary>
        /// Строковый тип - <c>"string"</c>
        /// </summary>
        String,
    }
}
