/*
 * Base for empty value nodes: they report empty, and reading or writing their value throws
 * InvalidOperationException.
 */
using System;

internal abstract class NullValue : ValueNode
{
    public override object GetValue()
    {
        throw new InvalidOperationException();
    }

    public override void SetValue(object value)
    {
        throw new InvalidOperationException();
    }

    public override bool IsEmpty()
    {
        return true;
    }
}
