using System.Globalization;

/// <summary>Hidden strings: nothing is decoded, each call gives its own number as text.</summary>
internal static class StringTable
{
	public static string Get(int id) => id.ToString(CultureInfo.InvariantCulture);
}
