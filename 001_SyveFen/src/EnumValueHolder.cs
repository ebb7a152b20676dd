/*
 * Wraps a non-null enum value as a value node and converts other node kinds to that enum's type
 * when merged.
 */
using System;

internal sealed class EnumValueHolder : ValueNode
{
    private Enum _value;

    /// <summary>
    /// A null value is rejected, so _value is never null, and the GetType calls on it below rely on
    /// that.
    /// </summary>
    public EnumValueHolder(Enum value)
    {
        if (value == null)
            throw new ArgumentException();
        _value = value;
    }

    public Enum GetValue5()
    {
        return _value;
    }

    public void SetValue(Enum value)
    {
        if (value == null)
            throw new ArgumentException();
        _value = value;
    }

    public override object GetValue()
    {
        return GetValue5();
    }

    /// <summary>
    /// Parses the text of value as a member name or number of the current enum type; text that is
    /// neither makes Enum.Parse throw.
    /// </summary>
    public override void SetValue(object value)
    {
        SetValue((Enum)Enum.Parse(GetValue5().GetType(), value.ToString()));
    }

    public override ValueKind GetKind()
    {
        return ValueKind.Enum;
    }

    /// <summary>
    /// First copies the other node's runtime type, then converts its value to this holder's enum
    /// type. An enum of the same type is taken as is, while other enums and the numeric kinds go
    /// through Enum.ToObject. Any other kind throws ArgumentOutOfRangeException after the runtime
    /// type has already been copied.
    /// </summary>
    public override ValueNode Merge(ValueNode node)
    {
        SetRuntimeType(node.GetRuntimeType());
        switch (node.GetKind())
        {
            case ValueKind.Enum:
                var targetType = _value.GetType();
                var other = ((EnumValueHolder)node).GetValue5();
                if (other.GetType() == targetType)
                    SetValue(other);
                else
                    SetValue((Enum)Enum.ToObject(targetType, other));
                break;
            case ValueKind.Short:
                SetValue((Enum)Enum.ToObject(_value.GetType(), ((ShortValue)node).GetValue2()));
                break;
            case ValueKind.Integer:
                SetValue((Enum)Enum.ToObject(_value.GetType(), ((IntegerValue)node).GetInt()));
                break;
            case ValueKind.Long:
                SetValue((Enum)Enum.ToObject(_value.GetType(), ((LongValue)node).GetLong()));
                break;
            case ValueKind.UShort:
                SetValue((Enum)Enum.ToObject(_value.GetType(), ((UShortValue)node).GetValue6()));
                break;
            case ValueKind.Single:
                SetValue((Enum)Enum.ToObject(_value.GetType(), ((DoubleHolder)node).GetDouble()));
                break;
            case ValueKind.UInteger:
                SetValue((Enum)Enum.ToObject(_value.GetType(), ((UnsignedValue)node).GetValue4()));
                break;
            case ValueKind.Double:
                SetValue((Enum)Enum.ToObject(_value.GetType(), ((DoubleValue)node).GetDouble()));
                break;
            case ValueKind.Byte:
                SetValue((Enum)Enum.ToObject(_value.GetType(), ((ByteWrapper)node).GetValue8()));
                break;
            case ValueKind.Object:
                SetValue((Enum)Enum.ToObject(_value.GetType(), ((ObjectValueContainer)node).GetStoredValue()));
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }

    /// <summary>
    /// The copy holds the same enum value and carries over the runtime type.
    /// </summary>
    public override ValueNode Clone()
    {
        var copy = new EnumValueHolder(_value);
        copy.SetRuntimeType(GetRuntimeType());
        return copy;
    }
}
