namespace OBVENO.PlazaConnector.Schemas.FORTS
{
    /// <summary>
    /// Информация о состоянии сессии
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// идет расчет цены закрытия/открытия
        /// </summary>
        Assigned = 0,
        /// <summary>
        /// сессия активна
        /// </summary>
        Active = 1,
        /// <summary>
        /// сессия приостановлена
        /// </summary>
        Paused = 2,
        /// <summary>
        /// сессия администр. остановлена
        /// </summary>
        ForceStopped = 3,
        /// <summary>
        /// сессия окончена
        /// </summary>
        Ended = 4,
    }
}
