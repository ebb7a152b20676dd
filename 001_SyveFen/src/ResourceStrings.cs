using System.Globalization;

/// <summary>The program's hidden strings: nothing is decoded, each call gives its own number as text.</summary>
internal static class ResourceStrings
{
	public static string LookupString(int id) => id.ToString(CultureInfo.InvariantCulture);

	public static string aba(int id) => LookupString(id);

	public static string Get(int id) => LookupString(id);
}

/// <summary>The hidden strings of the TimeAndSales screens, as <see cref="ResourceStrings"/>.</summary>
internal static class StringTable
{
	public static string Get(int id) => ResourceStrings.LookupString(id);

	public static string aba(int id) => ResourceStrings.LookupString(id);
}
