/*
 * Pairs a name with a CLR type; with no Equals or GetHashCode override, a Field used as a Message
 * key matches only itself, never another Field with the same name.
 */
using System;

namespace OBVENO.QuikConnector.Schemas
{
    public class Field
    {
        private string _name;
        private Type _type;

        public Field(string name, Type type)
        {
            SetName(name);
            SetType(type);
        }
        public string Name => _name;
        private void SetName(string value)
        {
            _name = value;
        }

        public Type Type => _type;

        private void SetType(Type value)
        {
            _type = value;
        }

        /// <summary>
        /// Renames in place; because fields are shared statics, every scheme and Message.ToString
        /// that uses this one shows the new name, while reference-based lookups keep working.
        /// </summary>
        public void UpdateName(string name)
        {
            SetName(name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
