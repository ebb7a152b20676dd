/*
 * Generic value holder for typed message fields: it pairs a value with a set flag, converts
 * implicitly to and from T, and reports a byte width through Size.
 */
using System;

namespace Garmedex.Messages
{
    /// <summary>
    /// Represents a message property with specific native data type
    /// </summary>
    /// <typeparam name="T">Type of the value</typeparam>
    public struct Property<T> : IProperty
    {
        private T m_oValue;
        private bool m_bIsSet;

        public int Size()
        {
            // Unset gives 0; otherwise the width follows the value's type code, e.g. double 8,
            // char 1, short 2, and an int-based enum 4, because an enum's type code is that of its
            // underlying type.
            if (IsSet)
			    switch (Type.GetTypeCode(m_oValue.GetType()))
			    {
				    case TypeCode.Boolean:
				    case TypeCode.Int32:
				    case TypeCode.UInt32:
				    case TypeCode.Single:
					    return 4;
				    case TypeCode.Char:
					    return 1;
				    case TypeCode.Double:
				    case TypeCode.DateTime:
				    case TypeCode.Int64:
				    case TypeCode.UInt64:
					    return 8;
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                        return 2;
				    default:
					    return 4;
			    }
            return 0;
        }

        /// <summary>
        /// The value stays in place, so the implicit conversion to T still returns it.
        /// </summary>
        public void Clear()
        {
            m_bIsSet = false;
        }


        public override string ToString()
        {
            return IsSet ? m_oValue.ToString() : "";
        }

        public T Value
        {
            get { return m_oValue; }
            set { m_oValue = value; m_bIsSet = true; }
        }

        public object GetValue()
        {
            return m_oValue;
        }

        public void SetValue(object value)
        {
            Value = (T)value;
        }

        #region Object override implementations

        public override int GetHashCode()
        {
            return m_oValue.GetHashCode();
        }
        #endregion

        public bool IsSet { get { return m_bIsSet; } }

        /// <summary>
        /// Any assigned value, including default(T), marks the property set.
        /// </summary>
        public static implicit operator Property<T>(T value)
        {
            return new Property<T> { m_oValue = value, m_bIsSet = true };
        }

        public static implicit operator T(Property<T> prop)
        {
            return prop.m_oValue;
        }
    }
}
