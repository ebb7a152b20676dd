using System.Globalization;

/// <summary>The part's hidden strings: nothing is decoded, each call gives its own number as text.</summary>
internal static class ResourceStrings
{
	public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}
