using System.Globalization;

/// <summary>The connector's hidden strings: nothing is decoded, each call gives its own number as text.</summary>
internal static class TextResources
{
	public static string GetText(int id) => id.ToString(CultureInfo.InvariantCulture);
}
