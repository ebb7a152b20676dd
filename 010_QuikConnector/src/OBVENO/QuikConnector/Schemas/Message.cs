/*
 * Holds one row of values keyed by Field objects, plus the Scheme it belongs to; the constructor
 * adds no keys, so a field is present only after a value is stored for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBVENO.QuikConnector.Schemas
{
    public class Message : Dictionary<Field, object>
    {
        public Message(Scheme scheme)
        {
            if (scheme == null)
                throw new ArgumentNullException("scheme");

            SetScheme(scheme);
        }

        public Scheme Scheme { get; private set; }

        private void SetScheme(Scheme scheme)
        {
            Scheme = scheme;
        }

        public T Get<T>(Field field)
        {
            // Converts with Convert.ChangeType to T, ignoring field.Type; a missing key throws
            // KeyNotFoundException, and a null value throws for a value-type T.
            return (T) Convert.ChangeType(this[field], typeof (T));
        }

        public T Get<T>(Field field, T defaultValue)
        {
            var value = this[field];

            // Null and "" both count as empty: with Price stored as "", Get<decimal>(Price, 0m)
            // returns 0m.
            if (value == null || value is string && (string) value == string.Empty)
            {
                return defaultValue;
            }

            return (T) Convert.ChangeType(value, typeof (T));
        }

        public bool HasValue(Field field)
        {
            // An absent key throws here instead of returning false.
            var value = this[field];

            if (value == null || value is string && (string) value == string.Empty)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            const string separator = ", ";

            return string.Join(separator, this.Select(x => string.Format("{0}: {1}", x.Key.Name, x.Value)));
        }
    }
}
