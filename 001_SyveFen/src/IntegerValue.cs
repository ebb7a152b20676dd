/*
 * Holds a single int as the ValueKind.Integer member of a value-node hierarchy. SetValue narrows
 * boxed numeric types by explicit casts and passes anything else to Convert.ToInt32. Merge
 * dispatches on the other node's kind, converts its value to int, and takes over its runtime type.
 * Clone copies both the value and the runtime type into a new node.
 */
using System;

internal sealed class IntegerValue : ValueNode
{
    public int GetInt()
    {
        return this.value;
    }
    public void SetInt(int value)
    {
        this.value = value;
    }
    public override object GetValue()
    {
        return this.GetInt();
    }
    public override void SetValue(object value)
    {
        // A boxed value must be unboxed to its exact type before casting, because unboxing a long
        // straight to int would throw InvalidCastException; each branch unboxes first and then
        // casts.
        if (value is long)
        {
            // In an unchecked context the cast keeps the low 32 bits, so 4294967297L becomes 1.
            this.SetInt((int)((long)value));
            return;
        }
        if (value is ushort)
        {
            this.SetInt((ushort)value);
            return;
        }
        if (value is uint)
        {
            this.SetInt((int)((uint)value));
            return;
        }
        if (value is ulong)
        {
            this.SetInt((int)((ulong)value));
            return;
        }
        if (value is float)
        {
            // Casting float or double to int truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
            this.SetInt((int)((float)value));
            return;
        }
        if (value is double)
        {
            this.SetInt((int)((double)value));
            return;
        }
        // Remaining types, such as int, short, byte, bool, decimal or string, go through
        // Convert.ToInt32; a decimal is rounded to the nearest integer with ties to even, so 2.5m
        // gives 2, and a string is parsed.
        this.SetInt(Convert.ToInt32(value));
    }
    public override ValueNode Clone()
    {
        IntegerValue copy = new IntegerValue();
        copy.SetInt(this.value);
        copy.SetRuntimeType(this.GetRuntimeType());
        return copy;
    }
    public override ValueKind GetKind()
    {
        return ValueKind.Integer;
    }
    public override ValueNode Merge(ValueNode other)
    {
        // The runtime type is copied before the kind is checked, so it is already overwritten when
        // an unsupported kind reaches the default case and throws ArgumentOutOfRangeException.
        this.SetRuntimeType(other.GetRuntimeType());
        switch (other.GetKind())
        {
            case ValueKind.Byte:
                this.SetInt(Convert.ToByte(((ByteValue)other).GetByte()));
                break;
            case ValueKind.ByteWrapper:
                this.SetInt(((ByteWrapper)other).GetValue8());
                break;
            case ValueKind.Short:
                this.SetInt(((ShortValue)other).GetValue2());
                break;
            case ValueKind.Integer:
                this.SetInt(((IntegerValue)other).GetInt());
                break;
            case ValueKind.Double:
                this.SetInt(((DoubleValue)other).GetNumber());
                break;
            case ValueKind.UShort:
                this.SetInt(((UShortValue)other).GetValue6());
                break;
            case ValueKind.Long:
                this.SetInt(Convert.ToInt32(((LongValue)other).GetLong()));
                break;
            case ValueKind.Enum:
                this.SetInt(Convert.ToInt32(((EnumValueHolder)other).GetValue5()));
                break;
            case ValueKind.Object:
                this.SetInt(Convert.ToInt32(((ObjectValueContainer)other).GetStoredValue()));
                break;
            case ValueKind.NativeHandle:
                this.SetInt((int)((IntPtr)((NativeHandleValue)other).GetNativeHandle()));
                break;
            case ValueKind.UIntPtr:
                this.SetInt((int)((uint)((UIntPtr)((UIntPtrValue)other).GetPointer())));
                break;
            case ValueKind.Float:
                this.SetInt((int)((FloatSetting)other).GetAmount());
                break;
            case ValueKind.SByte:
                this.SetInt((int)((SByteHolder)other).GetSByte());
                break;
            case ValueKind.Unsigned:
                this.SetInt((int)((UnsignedValue)other).GetValue4());
                break;
            case ValueKind.DoubleHolder:
                this.SetInt((int)((DoubleHolder)other).GetHeldValue());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        // Returns this node, now holding other's value converted to int.
        return this;
    }
    private int value;
}
