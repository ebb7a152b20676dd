using System.Globalization;

namespace RithmicConnector;

/// <summary>
/// Hidden strings: each call gives back its own number as text; nothing is decoded.
/// </summary>
internal static class StringResolver
{
	public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}
