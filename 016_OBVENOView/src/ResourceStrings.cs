using System.Globalization;

/// <summary>The view's hidden strings: nothing is decoded, each call gives its own number as text.</summary>
internal static class ResourceStrings
{
	public static string aba(int id) => id.ToString(CultureInfo.InvariantCulture);
}
