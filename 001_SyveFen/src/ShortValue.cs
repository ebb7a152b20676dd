/*
 * Holds a 16-bit signed integer for the ValueNode family and converts other values into it.
 * SetValue(object) unboxes known numeric types and casts them, and falls back to Convert.ToInt16
 * otherwise. Merge copies the other node's runtime type and reads its value through the accessor
 * chosen by its ValueKind. Clone copies both the value and the runtime type.
 */
using OBVENO.DataFeedsCore;
using System;

/// <summary>
/// int16
/// </summary>
sealed class ShortValue : ValueNode
{
    private Int16 storedValue;

    public System.Int16 GetValue2()
    {
        ShortValue x = this;
        return x.storedValue;
    }

    public void SetValue(Int16 value)
    {
        storedValue = value;
    }

    public sealed override object GetValue()
    {
        return this.GetValue2();
    }

    public sealed override void SetValue(object value)
    {
        // Each boxed value must be unboxed to its exact type before the cast, because unboxing a
        // boxed Int32 straight to Int16 throws InvalidCastException.
        if (value is Int32)
        {
            // In an unchecked context the cast keeps the low 16 bits, so 70000 becomes 4464.
            this.SetValue((Int16)(Int32)value);
            return;
        }
        if (value is Int64)
        {
            this.SetValue((Int16)(Int64)value);
            return;
        }
        if (value is UInt16)
        {
            this.SetValue((Int16)(UInt16)value);
            return;
        }
        if (value is UInt32)
        {
            this.SetValue((Int16)(UInt32)value);
            return;
        }
        if (value is UInt64)
        {
            this.SetValue((Int16)(UInt64)value);
            return;
        }
        // Casts from Single and Double drop the fraction toward zero, so 3.9f becomes 3.
        if (value is Single)
        {
            this.SetValue((Int16)(Single)value);
            return;
        }
        if (value is Double)
        {
            this.SetValue((Int16)(Double)value);
            return;
        }
        // Any other value, such as Boolean, Byte, Decimal or a numeric string, goes through
        // Convert.ToInt16. Unlike the casts above, it throws OverflowException when the value is
        // out of range.
        this.SetValue(Convert.ToInt16(value));
    }

    public override ValueNode Clone()
    {
        ShortValue copy = new ShortValue();
        copy.SetValue(storedValue);
        copy.SetRuntimeType(GetRuntimeType());
        return copy;
    }

    public sealed override ValueKind GetKind()
    {
        return ValueKind._Int16;
    }

    public sealed override ValueNode Merge(ValueNode value)
    {
        // The runtime type is set before the switch, so it changes even when an unknown kind
        // reaches the default throw.
        SetRuntimeType(value.GetRuntimeType());
        // Each case casts the node to the class this switch pairs with that kind. A node of any
        // other class makes the as-cast null.
        switch (value.GetKind())
        {
            case ValueKind._Boolean:
                // A Boolean becomes 1 or 0 through Convert.ToByte and is then widened to Int16.
                SetValue(Convert.ToByte((value as ByteValue).GetBoolean()));
                break;
            case ValueKind._Byte:
                SetValue((value as ByteWrapper).GetValue8());
                break;
            case ValueKind._Char:
                SetValue((value as DoubleValue).GetCharCode());
                break;
            case ValueKind._Int16:
                SetValue((value as ShortValue).GetValue2());
                break;
            case ValueKind._Int32:
                SetValue((Int16)(value as IntegerValue).GetInt());
                break;
            case ValueKind._Int64:
                SetValue((Int16)(value as LongValue).GetLong());
                break;
            case ValueKind._IntPtr:
                SetValue(System.Convert.ToInt16((object)(value as EnumValueHolder).GetValue5()));
                break;
            case ValueKind._SByte:
                SetValue((Int16)(value as UShortValue).GetValue6());
                break;
            case ValueKind._Single:
                SetValue((Int16)(value as DoubleHolder).GetSingle());
                break;
            case ValueKind._Double:
                SetValue((Int16)(value as UnsignedValue).GetValue4());
                break;
            case ValueKind._UInt16:
                SetValue((Int16)(value as SByteHolder).GetUInt16());
                break;
            case ValueKind._UInt32:
                SetValue((Int16)(value as FloatSetting).GetAmount());
                break;
            case ValueKind._UIntPtr:
                SetValue((Int16)(Int32)((value as NativeHandleValue).GetNativeHandle()));
                break;
            case ValueKind._UInt64:
                SetValue(System.Convert.ToInt16((value as ObjectValueContainer).GetStoredValue()));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }

}
