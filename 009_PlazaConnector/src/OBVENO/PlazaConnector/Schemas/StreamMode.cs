namespace OBVENO.PlazaConnector.Schemas
{
    /// <summary>
    /// Режим работы со потоком данных: снапшот, онлайн, снапшот + онлайн
    /// </summary>
    public enum StreamMode
    {
        /// <summary>Снапшот</summary>
        Snapshot = 0,

        /// <summary>Онлайн</summary>
        Online = 1,

        /// <summary>Снапшот + Онлайн</summary>
        SnapshotOnline = 2,
    }
}
