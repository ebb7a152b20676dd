using System.Collections.Generic;

namespace OBVENO.PlazaConnector.Schemas
{
    /// <summary>
    /// A schema is the ordered field list of one replicated table, plus its stream, table name and
    /// saved revision.
    /// </summary>
    public class Scheme : List<Field>
    {
        /// <summary>
        ///     Тип схемы
        /// </summary>
        private SchemeType _type;

        /// <summary>
        ///     Поток, из которого приходят данные, приведённые к указанной схеме
        /// </summary>
        private Stream _stream;

        /// <summary>
        ///     Таблица, которая обрабатывается
        /// </summary>
        private string _tableName;

        /// <summary>
        ///     Схема, по которой были получены данные
        /// </summary>
        private string _schemeName;

        /// <summary>
        ///     Текущая ревизия данных указанного типа
        /// </summary>
        private long _revision;

        /// <summary>
        ///     Нужно ли сохранять информацию о ревизионной позиции? true-нужно/false-не нужно
        /// </summary>
        private bool _saveRevisions;

        /// <summary>
        ///     Создаёт схему
        /// </summary>
        /// <param name="type">Тип схемы</param>
        /// <param name="stream"></param>
        /// <param name="tableName"></param>
        /// <param name="schemeName"></param>
        protected Scheme(SchemeType type, Stream stream, string tableName, string schemeName = "CustReplScheme")
        {
            // Runs in the base constructor, before any derived class adds its own fields.
            _PrivateSetType(type);
            _PrivateSetStream(stream);
            _PrivateSetTableName(tableName);
            _PrivateSetSchemeName(schemeName);

            // The three system fields always come first, in this order, so derived schemas append
            // their fields after them.
            Add(ReplId);
            Add(ReplRev);
            Add(ReplAct);
        }

        /// <summary>
        ///     Учетный номер записи
        /// </summary>
        public static readonly Field ReplId = new Field("replID", "sys_default");

        /// <summary>
        ///     Номер ревизии записи
        /// </summary>
        public static readonly Field ReplRev = new Field("replRev", "sys_default");

        /// <summary>
        ///     Признак актуальности записи
        /// </summary>
        public static readonly Field ReplAct = new Field("replAct", "sys_default");

        /// <summary>
        ///     Имя схемы
        /// </summary>
        public string SchemeName => _schemeName;

        /// <summary>
        /// Устанавливает значение имени схемы
        /// </summary>
        /// <param name="value">Имя схемы</param>
        private void _PrivateSetSchemeName(string value)
        {
            _schemeName = value;
        }

        /// <summary>
        /// Тип схемы
        /// </summary>
        public SchemeType Type => _type;

        /// <summary>
        /// Задаёт значение типа схемы
        /// </summary>
        /// <param name="value">Тип схемы</param>
        private void _PrivateSetType(SchemeType value)
        {
            _type = value;
        }

        /// <summary>
        /// Поток, из которого приходят данные
        /// </summary>
        public Stream Stream => _stream;

        /// <summary>
        /// Задаёт значение потока данных
        /// </summary>
        /// <param name="value">Поток данных</param>
        private void _PrivateSetStream(Stream value)
        {
            _stream = value;
        }

        /// <summary>
        /// Имя таблицы, для которой действует схема
        /// </summary>
        public string TableName => _tableName;

        /// <summary>
        /// Задаёт значение имени таблицы, для которой действует схема
        /// </summary>
        /// <param name="value">Имя таблицы, для которой действует схема</param>
        private void _PrivateSetTableName(string value)
        {
            _tableName = value;
        }

        /// <summary>
        /// Номер ревизионной позиции столбца
        /// </summary>
        public long Revision
        {
            // Holds the last revision seen for this table; a StreamRevisions/TableRevision pair
            // carries it so the stream can resume from that point.
            get { return _revision; }
            set { _revision = value; }
        }

        /// <summary>
        /// Нужно ли сохранять информацию о ревизии?
        /// </summary>
        public bool SaveRevisions
        {
            get { return _saveRevisions; }
            set { _saveRevisions = value; }
        }
    }
}
