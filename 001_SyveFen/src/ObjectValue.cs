/*
 * Wraps a single boxed value-type value, or null, as a ValueNode; the constructor and the setter
 * reject any reference type with ArgumentException. Merge takes the runtime type and the value
 * from another node and chooses how to read that value by the source's kind. Clone makes a copy
 * with its own box.
 */
using System;

internal sealed class ObjectValue : ValueNode
{
    private object _data;

    public ObjectValue(object value)
    {
        if (value != null && !(value is ValueType))
            throw new ArgumentException();
        this._data = value;
    }

    public object GetValue7()
    {
        return this._data;
    }

    public void SetValue3(object value)
    {
        if (value != null && !(value is ValueType))
            throw new ArgumentException();
        this._data = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override object GetValue()
    {
        return this.GetValue7();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override void SetValue(object value)
    {
        this.SetValue3(value);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override ValueKind GetKind()
    {
        return ValueKind.ObjectValue;
    }

    public override ValueNode Merge(ValueNode source)
    {
        this.SetRuntimeType(source.GetRuntimeType());
        switch (source.GetKind())
        {
            case ValueKind.ObjectValue:
                // When nothing is held yet, or the source is null or of another type, the source
                // value replaces the current one.
                if (this.GetValue7() != null)
                {
                    object tet = ((ObjectValue)source).GetValue7();
                    Type t1 = this.GetValue7().GetType();
                    // Structs are sealed, so for a struct assignability means the same type;
                    // non-primitive values such as DateTime or decimal then have their fields
                    // copied one by one into the box already held here, while primitives and enums
                    // are replaced.
                    if (tet != null && !t1.IsPrimitive && !t1.IsEnum &&
					    t1.IsAssignableFrom(tet.GetType()))
                    {
                        System.Reflection.FieldInfo[] fields =
                            t1.GetFields(System.Reflection.BindingFlags.Instance |
                                         System.Reflection.BindingFlags.Public |
                                         System.Reflection.BindingFlags.NonPublic |
                                         System.Reflection.BindingFlags.FlattenHierarchy |
                                         System.Reflection.BindingFlags.GetField |
                                         System.Reflection.BindingFlags.SetField);
                        foreach (var field in fields)
                            field.SetValue(GetValue7(), field.GetValue(tet));
                    }
                    else
                        SetValue3(tet);
                }
                else
                    this.SetValue3(((ObjectValue) source).GetValue7());
                break;
            case ValueKind.ObjectValueContainer:
                this.SetValue3(((ObjectValueContainer) source).GetStoredValue());
                break;
            // These kinds read the value through GetValue, and SetValue3 still throws if that
            // value is a reference type.
            case ValueKind.KeyValueXmlElement:
            default:
                this.SetValue3(source.GetValue());
                break;
        }
        return this;
    }

    public override ValueNode Clone()
    {
        // GetObjectValue returns a boxed copy of a value type, so field writes that Merge makes on
        // one node do not reach the other.
        ObjectValue objectValue = new ObjectValue(System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(this._data));
        objectValue.SetRuntimeType(this.GetRuntimeType());
        return objectValue;
    }
}
