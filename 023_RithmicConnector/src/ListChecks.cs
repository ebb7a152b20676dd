/*
 * Tells whether a list is non-empty; a null list throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;

internal static class ListChecks
{
    internal static bool HasElements<T> (List<T> source)
    {
        if (source == null) throw new ArgumentNullException ();

        return source.Count != 0;
    }
}
