/*
 * Holds a single float as one kind of ValueNode, reachable through typed accessors or the boxed
 * GetValue/SetValue pair. Merge overwrites this node's runtime type and amount from another node,
 * converting from whichever numeric kind that node reports. Clone builds a separate node carrying
 * the same amount and runtime type.
 */
using System;

sealed class FloatSetting : ValueNode
{
    private float amount;
    public float GetAmount()
    {   
        return this.amount;
    }
    public void SetAmount(float value)
    {
        this.amount = value;
    }
    public override object GetValue()
    {
        return this.GetAmount();
    }
    public override void SetValue(object value)
    {
        // Convert.ToSingle accepts any convertible boxed value, e.g. a boxed int 3 becomes 3f.
        this.SetAmount(Convert.ToSingle(value));
    }
    public override ValueNode Clone()
    {
        var copy = new FloatSetting();
        copy.SetAmount(this.amount);
        // The runtime type is copied too, so the clone reports the same type as its source.
        copy.SetRuntimeType(this.GetRuntimeType());
        return copy;
    }
    public override ValueKind GetKind()
    {
        return ValueKind.Float;
    }
    public override ValueNode Merge(ValueNode other)
    {
        // This runs before the switch, so the runtime type changes even when an unsupported kind
        // later throws.
        this.SetRuntimeType(other.GetRuntimeType());
        // Each case casts other to the class tied to its reported kind; a node whose kind and
        // class disagree throws InvalidCastException.
        switch (other.GetKind())
        {
            case ValueKind.Float:
                this.SetAmount(((FloatSetting)other).GetAmount());
                break;
            case ValueKind.Byte:
                this.SetAmount((float)((ByteWrapper)other).GetValue8());
                break;
            case ValueKind.Short:
                this.SetAmount(((ShortValue)other).GetValue2());
                break;
            case ValueKind.Int:
                this.SetAmount((float)((IntegerValue)other).GetInt());
                break;
            case ValueKind.Long:
                // Long converts to float implicitly with rounding, e.g. 16777217 becomes
                // 16777216f.
                this.SetAmount(((LongValue)other).GetLong());
                break;
            case ValueKind.Double:
                this.SetAmount(((DoubleValue)other).fbv());
                break;
            case ValueKind.UShort:
                this.SetAmount((float)((UShortValue)other).GetValue6());
                break;
            case ValueKind.Decimal:
                this.SetAmount((float)((DoubleHolder)other).ayy());
                break;
            case ValueKind.ULong:
                this.SetAmount((float)((UnsignedValue)other).GetValue4());
                break;
            case ValueKind.SByte:
                this.SetAmount((float)((SByteHolder)other).cxk());
                break;
            case ValueKind.Enum:
                this.SetAmount(Convert.ToSingle(((EnumValueHolder)other).GetValue5()));
                break;
            case ValueKind.Object:
                this.SetAmount((float)((ObjectValueContainer)other).GetStoredValue());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        // Returns this same node, now mutated, rather than a new one.
        return this;
    }
}
