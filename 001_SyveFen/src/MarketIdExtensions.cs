using System.Collections.Generic;

/// <summary>
/// Gives each feed name a small ECN id of its own (first seen, first numbered), stamped on the
/// aggregated ticks.
/// </summary>
public static class MarketIdExtensions
{
    private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

    public static int GetMarketID(this string feedName)
    {
        lock (Ids)
        {
            int id;
            if (!Ids.TryGetValue(feedName ?? string.Empty, out id))
                Ids[feedName ?? string.Empty] = id = Ids.Count + 1;
            return id;
        }
    }
}
