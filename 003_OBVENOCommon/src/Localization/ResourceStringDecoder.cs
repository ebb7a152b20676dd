namespace OBVENO.Common.Localization
{
    using System.Globalization;

    /// <summary>
    /// Hidden-string lookup: decodes nothing, gives the id itself as invariant text.
    /// </summary>
    internal static class ResourceStringDecoder
    {
        public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
    }
}
