/*
 * Stores a single ushort as a ValueNode and converts other numeric values into it.
 * SetValue(object) narrows known numeric types with casts and hands anything else to
 * Convert.ToUInt16. Merge does the same for another node, first copying its runtime type and then
 * choosing the cast by the source's reported kind. Clone copies both the value and the runtime
 * type.
 */
using System;

internal sealed class UShortValue : ValueNode
{
    private ushort _value;

    public ushort GetValue6()
    {
        return _value;
    }

    public void SetValue(ushort value)
    {
        _value = value;
    }

    public override object GetValue()
    {
        return GetValue6();
    }

    public override void SetValue(object value)
    {
        // In an unchecked context, casts keep only the low 16 bits of integers, so short -1
        // becomes 65535 and int 70000 becomes 4464. Float and double drop the fraction, so 3.9
        // becomes 3.
        if (value is short)
        {
            SetValue((ushort)(short)value);
            return;
        }
        if (value is int)
        {
            SetValue((ushort)(int)value);
            return;
        }
        if (value is long)
        {
            SetValue((ushort)(long)value);
            return;
        }
        if (value is uint)
        {
            SetValue((ushort)(uint)value);
            return;
        }
        if (value is ulong)
        {
            SetValue((ushort)(ulong)value);
            return;
        }
        if (value is float)
        {
            SetValue((ushort)(float)value);
            return;
        }
        if (value is double)
        {
            SetValue((ushort)(double)value);
            return;
        }
        // Other types, such as string or decimal, go through Convert.ToUInt16, which throws
        // OverflowException when out of range; null gives 0.
        SetValue(Convert.ToUInt16(value));
    }

    public override ValueNode Clone()
    {
        var copy = new UShortValue();
        copy.SetValue(_value);
        copy.SetRuntimeType(GetRuntimeType());
        return copy;
    }

    public override ValueKind GetKind()
    {
        return ValueKind.UShort;
    }

    public override ValueNode Merge(ValueNode source)
    {
        // The runtime type is copied before the conversion, so it is already replaced even when an
        // unsupported kind then throws.
        SetRuntimeType(source.GetRuntimeType());

        switch (source.GetKind())
        {
            case ValueKind.Boolean:
                SetValue(Convert.ToByte(((ByteValue)source).GetRawValue()));
                break;
            case ValueKind.Byte:
                SetValue(((ByteWrapper)source).GetValue8());
                break;
            case ValueKind.Short:
                SetValue((ushort)((ShortValue)source).GetValue2());
                break;
            case ValueKind.Int:
                SetValue((ushort)((IntegerValue)source).GetInt());
                break;
            case ValueKind.Double:
                SetValue((ushort)((DoubleValue)source).GetDouble());
                break;
            case ValueKind.UShort:
                SetValue(((UShortValue)source).GetValue6());
                break;
            case ValueKind.UInt:
                SetValue((ushort)((DoubleHolder)source).GetDouble());
                break;
            case ValueKind.Long:
                SetValue((ushort)((LongValue)source).GetLong());
                break;
            case ValueKind.ULong:
                SetValue((ushort)((UnsignedValue)source).GetValue4());
                break;
            case ValueKind.Enum:
                SetValue(Convert.ToUInt16(((EnumValueHolder)source).GetValue5()));
                break;
            case ValueKind.Object:
                SetValue(Convert.ToUInt16(((ObjectValueContainer)source).GetStoredValue()));
                break;
            case ValueKind.IntPtr:
                // Native handles are first narrowed to int or uint and then to ushort.
                SetValue((ushort)(int)((NativeHandleValue)source).GetNativeHandle());
                break;
            case ValueKind.UIntPtr:
                SetValue((ushort)(uint)((UIntPtrValue)source).GetUIntPtr());
                break;
            case ValueKind.Float:
                SetValue((ushort)((FloatSetting)source).GetAmount());
                break;
            case ValueKind.SByte:
                SetValue((ushort)((SByteHolder)source).GetSByte());
                break;
            default:
                // Any kind not listed above throws ArgumentOutOfRangeException.
                throw new ArgumentOutOfRangeException();
        }

        // Returns this same node, now holding the merged value.
        return this;
    }
}
