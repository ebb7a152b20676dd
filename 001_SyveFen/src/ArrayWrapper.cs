/*
 * Holds a whole Array as a value node, exposing it through the untyped GetValue and SetValue pair
 * and copying only the reference, not the elements, when cloned or merged.
 */
using System;

internal sealed class ArrayWrapper : ValueNode
{
    private Array array;

    public Array GetArray()
    {
        return this.array;
    }

    public void SetArray(Array value)
    {
        this.array = value;
    }

    public override object GetValue()
    {
        return this.GetArray();
    }

    public override void SetValue(object value)
    {
        this.SetArray((Array) value);
    }

    public override ValueNode Clone()
    {
        ArrayWrapper copy = new ArrayWrapper();
        copy.SetArray(this.array);
        copy.SetRuntimeType(this.GetRuntimeType());
        return copy;
    }

    public override ValueKind GetKind()
    {
        return ValueKind.Array;
    }

    /// <summary>
    /// Accepts either another array node or an object container whose stored value is cast to
    /// Array; any other kind throws after the runtime type has already been taken over.
    /// </summary>
    public override ValueNode Merge(ValueNode other)
    {
        this.SetRuntimeType(other.GetRuntimeType());
        switch (other.GetKind())
        {
            case ValueKind.Array:
                this.SetArray(((ArrayWrapper) other).GetArray());
                break;
            case ValueKind.Object:
                this.SetArray((Array) ((ObjectValueContainer) other).GetStoredValue());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }
}
