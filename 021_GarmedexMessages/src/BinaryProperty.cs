/*
 * Wraps a byte array as a message property that records whether it has been assigned. Assigning
 * through Value, SetValue or the implicit conversion marks it set, and Size reports the array
 * length only while it is set.
 */
namespace Garmedex.Messages
{
    public struct BinaryProperty : IProperty
    {
        private byte[] m_oValue;

        public int Size()
        {
            // A property set to a null array has size zero.
            return IsSet && m_oValue != null ? m_oValue.Length : 0;
        }

        /// <summary>
        /// Only the flag is reset, so Value and the byte[] conversion still return the previous
        /// array.
        /// </summary>
        public void Clear()
        {
            IsSet = false;
        }

        public override string ToString()
        {
            return "{byte[]}";
        }

        public byte[] Value
        {
            get
            {
                return m_oValue;
            }
            set
            {
                m_oValue = value;
                IsSet = true;
            }
        }

        public object GetValue()
        {
            return m_oValue;
        }

        public void SetValue(object value)
        {
            Value = (byte[])value;
        }

        public bool IsSet
        {
            get;
            private set;
        }

        #region static methods

        /// <summary>
        /// A null array still counts as set here, with Size zero.
        /// </summary>
        public static implicit operator BinaryProperty(byte[] value)
        {
            var prop = new BinaryProperty();
            prop.m_oValue = value;
            prop.IsSet = true;
            return prop;
        }

        public static implicit operator byte[](BinaryProperty prop)
        {
            return prop.m_oValue;
        }
        #endregion
    }
}
