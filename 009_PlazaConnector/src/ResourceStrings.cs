using System.Globalization;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

/// <summary>The part's hidden strings: nothing is decoded, each call gives its own number as text.</summary>
internal static class ResourceStrings
{
	public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}
