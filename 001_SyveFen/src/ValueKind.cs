/// <summary>Kind of a value held in the settings serialization tree (ValueNode.GetKind).</summary>
internal enum ValueKind
{
    Array, ArrayElement, Boolean, Byte, ByteWrapper, Decimal, Double, DoubleHolder, Enum, Float, Int, IntPtr, Integer,
    KeyValueXmlElement, Long, NativeHandle, Object, ObjectValue, ObjectValueContainer, SByte, Short, Single, State,
    UInt, UIntPtr, UInteger, ULong, UShort, Unsigned, Int16, Int32, Int64, UInt16, UInt32, UInt64,
    _Boolean, _Byte, _Char, _Double, _Int, _IntPtr, _SByte, _Single, _UInt, _UIntPtr, _Int16, _Int32, _Int64, _UInt16, _UInt32, _UInt64
}

/// <summary>Kind of a chart state item (ChartSourceBase.GetItemKind).</summary>
internal enum ItemKind
{
    Default, Entry, IntegerPair, Series, Text
}

/// <summary>Type modifier of one step of a type signature (array, by-ref, pointer).</summary>
internal enum CellValue
{
    Array, ByRef, Pointer
}

/// <summary>The alpha byte of an ARGB value, as ColorHelper2.GetAlphaComponent masks it.</summary>
internal enum ColorAlphaMode
{
}
