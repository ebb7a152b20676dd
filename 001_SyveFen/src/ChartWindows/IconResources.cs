/*
 * Holds shared static values: an icon geometry parsed from a looked-up string, an icon resource
 * path and default text.
 */
using System.Windows.Media;

namespace ChartWindows
{
	public static class IconResources
	{
		public static Geometry IconGeometry = Geometry.Parse(ResourceStrings.LookupString(-1879502595));

		public const string Icon = "/Advanced%20Time%20And%20Sales;component/iconOFT1.ico";

		public static string DefaultText = ResourceStrings.LookupString(-1879505542);
	}
}
