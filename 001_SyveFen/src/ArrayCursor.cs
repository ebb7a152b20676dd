/*
 * Represents one element of an array as a comparable value: a shared Array reference plus a long
 * position, read and written through Array.GetValue and Array.SetValue. Merge and Clone copy the
 * reference and the position, not the elements, so several cursors can address the same underlying
 * array.
 */
using System;

internal sealed class ArrayCursor : ComparableValue
{
    private Array values;
    private long position;

    public Array GetValues()
    {
        return this.values;
    }

    public void SetValues(Array array)
    {
        this.values = array;
    }

    public long GetPosition()
    {
        return this.position;
    }

    public void SetPosition(long value)
    {
        this.position = value;
    }

    /// <summary>
    /// Uses the long index overload, so the array must be one-dimensional; position is not
    /// range-checked here, and the runtime throws when it falls outside the array.
    /// </summary>
    public override object GetValueAtPosition()
    {
        return this.values.GetValue(this.position);
    }

    public override void SetValueAtPosition(object value)
    {
        this.values.SetValue(value, this.position);
    }

    public override ValueKind GetKind()
    {
        return ValueKind.ArrayElement;
    }

    /// <summary>
    /// Takes over the other node's runtime type first, even when the kind check below then throws;
    /// only another array element supplies array, position and tag.
    /// </summary>
    public override ValueNode Merge(ValueNode other)
    {
        this.SetRuntimeType(other.GetRuntimeType());
        if (other.GetKind() == ValueKind.ArrayElement)
        {
            ArrayCursor cursor = (ArrayCursor) other;
            this.SetValues(cursor.GetValues());
            this.SetPosition(cursor.GetPosition());
            this.SetTag(cursor.GetTag());
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }
        return this;
    }

    public override ValueNode Clone()
    {
        ArrayCursor copy = new ArrayCursor();
        copy.SetValues(this.values);
        copy.SetPosition(this.position);
        copy.SetTag(this.GetTag());
        copy.SetRuntimeType(this.GetRuntimeType());
        return copy;
    }

    /// <summary>
    /// Equal means the same position in the very same array instance, compared by reference and not
    /// by contents; other must be an ArrayCursor or the cast throws.
    /// </summary>
    public override bool IsEqualTo(ComparableValue other)
    {
        ArrayCursor cursor = (ArrayCursor) other;
        return ((this.GetPosition() == cursor.GetPosition()) && ((object) this.GetValues() == (object) cursor.GetValues()));
    }
}
