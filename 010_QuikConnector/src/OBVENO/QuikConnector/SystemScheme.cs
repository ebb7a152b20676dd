/*
 * Takes any table name and adds no fields; the shared static Data field, typed object, is
 * available as a Message key.
 */
using OBVENO.QuikConnector.Schemas;

namespace OBVENO.QuikConnector
{
    public class SystemScheme : Scheme
    {
        public static readonly Field Data = new Field("Data", typeof(object));

        public SystemScheme(string tableName)
            : base(tableName)
        {
        }
    }
}
