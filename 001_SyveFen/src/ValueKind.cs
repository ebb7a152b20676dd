/// <summary>Kind of a value held in the settings serialization tree (ValueNode.GetKind).</summary>
internal enum ValueKind
{
    Array, KeyValueXmlElement, Object, ObjectValue, ObjectValueContainer, State, Int32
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
