using System.Globalization;

namespace OBVENO.SmartCOMConnector
{
	/// <summary>The part's hidden strings: nothing is decoded, each call gives its own number as text.</summary>
	internal static class ResourceStringLoader
	{
		public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>Message texts of the connector.</summary>
	internal static class Strings
	{
		internal static string OrderWasCancelled => "Order was cancelled";

		internal static string SecuritiesNotFound => "Securities not found.";
	}
}
