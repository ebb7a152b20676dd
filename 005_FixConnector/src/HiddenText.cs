using System.Globalization;

/// <summary>
/// Hidden strings: each call gives back its own number as invariant text; nothing is decoded.
/// </summary>
internal static class TextResolver
{
    internal static string DecodeText(int id) => id.ToString(CultureInfo.InvariantCulture);
}
