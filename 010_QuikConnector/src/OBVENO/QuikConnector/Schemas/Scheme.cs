/*
 * A named, ordered list of Field objects; the subclasses add their static fields in their
 * constructors.
 */
using System;
using System.Collections.Generic;

namespace OBVENO.QuikConnector.Schemas
{
    public class Scheme : List<Field>
    {
        public Scheme(string tableName)
        {
            SetTableName(tableName);
        }

        public String TableName { get; private set; }

        private void SetTableName(String value)
        {
            TableName = value;
        }

        /// <summary>
        /// Appends without checking for duplicates and returns this for chaining, as in new
        /// Scheme(name).Fill(fields).
        /// </summary>
        public Scheme Fill(IEnumerable<Field> fields)
        {
            AddRange(fields);

            return this;
        }
    }

}
