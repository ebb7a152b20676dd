namespace OBVENO.PlazaConnector.Schemas
{
    /// <summary>
    /// Описывает поток данных Plaza2
    /// </summary>
    public class Stream
    {
        #region Поля

        /// <summary>
        /// Имя потока
        /// </summary>
        private string _name;

        /// <summary>
        /// Схема, которая соотвествует потоку
        /// </summary>
        private string _schemeName;

        /// <summary>
        /// Имя файла со схемой
        /// </summary>
        private string _schemeFileName;

        /// <summary>
        /// Идентификационный номер потока
        /// </summary>
        private int _groupId;

        /// <summary>
        /// Режим работы со потоком: снапшот, онлайн, снапшот и онлайн
        /// </summary>
        private StreamMode _mode;
        #endregion

        // ReSharper disable InconsistentNaming
        public static readonly Stream FutTrade = new Stream(1, "fut_trade");
        /// <summary>
        /// GroupId is not unique: orders_log and orders_aggr both use 5, so a stream cannot be
        /// found by GroupId alone.
        /// </summary>
        public static readonly Stream Deals = new Stream(3, "deal");
        public static readonly Stream OrdLog = new Stream(5, "orders_log");
        public static readonly Stream FutOrderBook = new Stream(5, "orders_aggr");
        public static readonly Stream FutCommon = new Stream(2, "common_repl");
        public static readonly Stream Pos = new Stream(1, "pos");
        public static readonly Stream Part = new Stream(1, "partner");
        public static readonly Stream FutInfo = new Stream(2, "fut_info");
        public static readonly Stream Vm = new Stream(1, "vm_repl");
        /// <summary>
        /// The three aggregated order-book depths use one group and differ only by stream name.
        /// </summary>
        public static readonly Stream FutAggr5 = new Stream(4, "orders_agg5");
        public static readonly Stream FutAggr20 = new Stream(4, "orders_agg20");
        public static readonly Stream FutAggr50 = new Stream(4, "orders_agg50");

        public static readonly Stream McxInfo = new Stream(2, "mcx_info");
        public static readonly Stream McxAggr = new Stream(4, "mcx_aggr");
        public static readonly Stream McxCommon = new Stream(2, "mcx_common");
        public static readonly Stream McxTrade = new Stream(3, "mcx_trade");

        /// <summary>
        /// These instances are shared statics with public setters, so changing SchemeName,
        /// SchemeFileName or Mode on one changes it for every user of that stream.
        /// </summary>
        public static readonly Stream McxCcInfo = new Stream(2, "cc_info");
        public static readonly Stream McxCcCommon = new Stream(2, "cc_common");
        public static readonly Stream McxCcAggr = new Stream(4, "cc_aggr");
        public static readonly Stream McxCcTrade = new Stream(3, "cc_trade");
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Создаёт экземпляр описывающий поток
        /// </summary>
        /// <param name="groupId">Идентификационный номер потока</param>
        /// <param name="name">Имя потока</param>
        /// <param name="schemeName">Схема</param>
        /// <param name="mode"> </param>
        private Stream(int groupId, string name, string schemeName = "CustReplScheme", StreamMode mode = StreamMode.SnapshotOnline)
        {
            // GroupId is set before the name; no other field depends on it.
            GroupId = groupId;
            _setName(name);
            SchemeName = schemeName;
            // The schema file name comes from the stream name, for example "deal" gives
            // "deal.xml"; it is not updated if the name changes later.
            SchemeFileName = name + ".xml";
            // Without an explicit mode, a stream loads the snapshot and then moves to online
            // updates.
            Mode = mode;
        }

        /// <summary>
        /// Имя потока
        /// </summary>
        public string Name => _name;

        private void _setName(string value)
        {
            _name = value;
        }

        /// <summary>
        /// Имя схемы
        /// </summary>
        public string SchemeName
        {
            get { return _schemeName; }
            set { _schemeName = value; }
        }

        /// <summary>
        /// Имя файла со схемой
        /// </summary>
        public string SchemeFileName
        {
            get { return _schemeFileName; }
            set { _schemeFileName = value; }
        }

        /// <summary>
        /// Идентификационный номер потока
        /// </summary>
        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }



        /// <summary>
        /// Режим работы со потоком: снапшот, онлайн, снапшот и онлайн
        /// </summary>
        public StreamMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
    }
}
