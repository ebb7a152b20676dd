/*
 * Null-checked helpers for arrays and lists. Two of them test whether any element exists, and two
 * return the first element, or the type's default when the collection is empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class CollectionChecks
{

    internal static T FirstOrDefaultOfArray<T>(T[] array)
    {
        // A null collection throws ArgumentNullException instead of being treated as empty, and
        // every helper here follows this rule.
        if (array == null) throw new ArgumentNullException();
        if (array.Length == 0) return default(T);
        return array[0];
    }
    internal static bool HasItems<T>(List<T> value)
    {
        if (value == null) throw new ArgumentNullException();
        return value.Count != 0;
    }
    internal static T FirstOrDefaultOfList<T>(List<T> value)
    {
        if (value == null) throw new ArgumentNullException();
        if (value.Count > 0) return value[0];
        return default(T);
    }
    internal static bool HasElements<T>(T[] value)
    {
        if (value == null) throw new ArgumentNullException();
        return value.Length != 0;
    }



}
