using System.Globalization;

/// <summary>Hidden strings: each call gives its own number as text; nothing is decoded.</summary>
internal static class ResourceStrings
{
    public static string km(int id) => id.ToString(CultureInfo.InvariantCulture);

    public static string Get(int id) => km(id);
}
