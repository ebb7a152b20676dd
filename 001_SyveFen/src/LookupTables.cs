using System.Collections.Generic;

// Text-to-case tables that string switches build on first use.
internal static class LookupTables
{
    public static Dictionary<string, int> KeyOrdinals;
}
