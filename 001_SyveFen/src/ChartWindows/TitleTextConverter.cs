/*
 * Builds a title string from five bound values. If the fourth value parses as true, it formats a
 * looked-up string with the fifth value. Otherwise it formats the first and second values when the
 * second is non-empty, and falls back to the third.
 */
using System;
using System.Windows.Data;

namespace ChartWindows
{
	internal sealed class TitleTextConverter : IMultiValueConverter
	{
		public object Convert(object[] e, Type g, object i, System.Globalization.CultureInfo o)
		{
			string text = e[4]?.ToString() ?? string.Empty;
			bool result2;
			bool result3 = bool.TryParse(e[3].ToString(), out result2);
			string text2 = e[2]?.ToString() ?? string.Empty;
			string text3 = e[1]?.ToString() ?? string.Empty;
			string text4 = e[0]?.ToString() ?? string.Empty;
			string result4 = string.Empty;
			if (result3 && result2)
			{
				return string.Format(ResourceStrings.LookupString(-1879462058), ResourceStrings.LookupString(-1879462073), text);
			}
			if (text3 != string.Empty)
			{
				result4 = string.Format(ResourceStrings.LookupString(-1879462058), text4, text3);
			}
			// An empty second value leaves result4 empty, so values {"A", "", "T", false, x} give
			// "T".
			if (result4 == string.Empty)
			{
				result4 = text2;
			}
			return result4;
		}

		public object[] ConvertBack(object e, Type[] g, object i, System.Globalization.CultureInfo o)
		{
			throw new NotSupportedException();
		}
	}
}
