using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Types;

// The markets (ECNs) a big trade can print on: id to short and full name, as the tape lists them.
public static class EcnExtensions
{
    public static readonly Dictionary<int, Tuple<string, string>> Markets =
        Enum.GetValues(typeof(Markets)).Cast<Markets>().ToDictionary(m => (int)m, m => Tuple.Create(m.ToString(), m.ToString()));

    public static string Name(this Markets market) =>
        Markets.TryGetValue((int)market, out var names) ? names.Item1 : market.ToString();
}
