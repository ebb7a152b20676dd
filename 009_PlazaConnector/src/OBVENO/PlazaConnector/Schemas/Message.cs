using System;
using System.Collections.Generic;
using System.Linq;

namespace OBVENO.PlazaConnector.Schemas
{
    /// <summary>
    /// A record is a map from schema field to its boxed value; keys compare as Field instances, so
    /// lookups need the same Field objects the schema holds.
    /// </summary>
    public class Message : Dictionary<Field, object>
    {
        private readonly SchemeType _schemeType;

        /// <summary>
        /// Stays null when built from a SchemeType alone, and Type then falls back to _schemeType.
        /// </summary>
        private Scheme _scheme;

        /// <summary>
        ///     Создаёт пустое сообщение с указанной схемой
        /// </summary>
        public Message(SchemeType schemeType)
        {
            _schemeType = schemeType;
        }

        /// <summary>
        ///     Создаёт пустое сообщение с указанной схемой
        /// </summary>
        public Message(Scheme scheme)
        {
            // A null scheme is rejected here because the CGate constructor enumerates it and Type
            // reads through it.
            if (scheme == null)
            {
                throw new ArgumentNullException(nameof(scheme));
            }
            _scheme = scheme;
        }

        /// <summary>
        ///     Создаёт сообщение по указанной схеме на основе данных из сообщения CGate
        /// </summary>
        internal Message(Scheme scheme, ru.micexrts.cgate.message.StreamDataMessage message)
            : this(scheme)
        {
            // Every schema field is read, including the replID, replRev and replAct fields every
            // Scheme adds first, so the CGate message must carry all of them.
            foreach (var field in scheme)
            {
                object fieldValue;
                switch (field.FieldType)
                {
                    case FieldType.Byte:
                        // The CGate accessor is picked by the declared FieldType, so the boxed
                        // runtime type follows the schema, not the wire data.
                        fieldValue = message[field.Name].asByte();
                        break;
                    case FieldType.Short:
                        fieldValue = message[field.Name].asShort();
                        break;
                    case FieldType.Int:
                        fieldValue = message[field.Name].asInt();
                        break;
                    case FieldType.Long:
                        fieldValue = message[field.Name].asLong();
                        break;
                    case FieldType.DateTime:
                        fieldValue = message[field.Name].asDateTime();
                        break;
                    case FieldType.Decimal:
                        fieldValue = message[field.Name].asDecimal();
                        break;
                    case FieldType.String:
                        fieldValue = message[field.Name].asString();
                        break;
                    default:
                        // An unhandled FieldType fails the whole record instead of leaving the
                        // field out.
                        throw new ArgumentException(
                            string.Format("Поддержка типа поля \"{0}\" (\"{1}\") не реализована", field.FieldType, field.Name));
                }

                // Add throws on a duplicate key, so a schema listing the same Field twice cannot
                // be read.
                Add(field, fieldValue);
            }
        }

        /// <summary>
        ///     Схема сообщения
        /// </summary>
        public Scheme Scheme => _scheme;

        /// <summary>
        ///     Тип схемы сообщения
        /// </summary>
        public SchemeType Type => Scheme == null ? _schemeType : Scheme.Type;

        /// <summary>
        /// Возвращает значение поля приведённое к типу
        /// </summary>
        public T Get<T>(Field field)
        {
            // Throws KeyNotFoundException for an absent field; ChangeType throws on a null value
            // when T is a value type.
            return (T)Convert.ChangeType(this[field], typeof(T));
        }

        /// <summary>
        /// Возвращает значение приведённое к типу и проверяет на пустоту значения столбца
        /// </summary>
        /// <param name="field">Поле приведённое к типу</param>
        /// <param name="defaultValue">Значение по умолчанию, при возвращении значения столбца</param>
        public T Get<T>(Field field, T defaultValue)
        {
            var fieldValue = this[field];
            // Both null and an empty string count as no value; for example an empty string read as
            // int returns defaultValue instead of failing in ChangeType.
            return fieldValue == null || fieldValue is string && (string)fieldValue == string.Empty
                ? defaultValue
                : (T)Convert.ChangeType(fieldValue, typeof(T));
        }

        public override string ToString()
        {
            return Type + "\n" + string.Join("\n", this.Select(pair => string.Format("{0}: {1}", pair.Key.Name, pair.Value)));
        }
    }
}
