using System;

namespace Garmedex.Messages
{
    /// <summary>
    /// Represents a message property with string data type with static conversion operators
    /// </summary>
    public struct StringProperty : IProperty
    {
        private string m_oValue;

        /// <summary>
        /// The size counts one extra byte, presumably a terminator; for example "ABC" gives 4.
        /// </summary>
        public int Size()
        {
            return (IsSet && null != m_oValue) ? (m_oValue.Length + 1) : 0;
        }

        public void Clear()
        {
            IsSet = false;
        }

        /// <summary>
        /// Returns the string representation of property Value
        /// </summary>
        /// <returns>string representation of property Value</returns>
        public override string ToString()
        {
            return IsSet ? m_oValue : "";
        }

        /// <summary>
        /// Retrieves or sets value of the property
        /// </summary>
        public string Value
        {
            get { return m_oValue; }
            set { m_oValue = value; IsSet = true; }
        }

        /// <summary>
        /// Returns true if the IsSet flag is true and the Value is an empty string
        /// </summary>
        /// <returns>true if the IsSet flag is true and the Value is an empty string, false otherwise</returns>
        public bool IsEmptyString
        {
            get
            {
                // A property set to a null value is not an empty string.
                return IsSet && "".Equals(m_oValue);
            }
        }

        #region IProperty Members

        public object GetValue()
        {
            return m_oValue;
        }

        public void SetValue(object value)
        {
            Value = (string)value;
        }

        #endregion

        public bool IsSet
        {
            get;
            private set;
        }

        #region Object override methods

        public override bool Equals(object obj)
        {
            // An unset property is never equal to anything, not even another unset one.
            if (!IsSet)
                return false;
            else if (obj is StringProperty)
                return string.Equals(m_oValue, ((StringProperty)obj).Value);
            else if (obj is string)
                return string.Equals(m_oValue, (string)obj);
            else
                return false;
        }

        public override int GetHashCode()
        {
            // A null value, which is the state of an unset default instance, hashes to zero.
            return null == m_oValue ? 0 : m_oValue.GetHashCode();
        }
        #endregion

        #region static operators

        /// <summary>
        /// Sets MessageProperty value of string type
        /// </summary>
        /// <param name="value">string value</param>
        /// <returns>MessageProperty object</returns>
        public static implicit operator StringProperty(string value)
        {
            // Assigning null leaves the property unset, unlike the Value setter, which marks it
            // set.
            return new StringProperty { m_oValue = value, IsSet = (null != value) };
        }

        /// <summary>
        /// Retrieves the string value contained by this MessageProperty object
        /// </summary>
        /// <param name="prop">MessageProperty object</param>
        /// <returns>string value</returns>
        public static implicit operator String(StringProperty prop)
        {
            return prop.m_oValue;
        }

        #endregion
    }
}
