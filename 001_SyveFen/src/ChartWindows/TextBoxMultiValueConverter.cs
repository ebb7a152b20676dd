/*
 * Two one-way WPF converters: one builds either a caption or a prefixed value string from four
 * bound values, the other shows a System.Drawing.Font as text; both refuse conversion back.
 */
using System;
using System.Windows.Data;

namespace ChartWindows
{
	internal sealed class CredentialsTextConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// 0 - string
			// 1 - PropertyName
			// 2 - IsActive
			// 3 - Value
			var Res = values[3] == null ? string.Empty : values[3].ToString();

			// Text other than "true" or "false", ignoring case, counts as not active.
			var IsVisibleParse = bool.TryParse(values[2].ToString(), out bool IsVisible);
			var PropertyName = values[1] == null ? string.Empty : values[1].ToString();

			var caption = values[0] == null ? string.Empty : values[0].ToString();

			var Caption = string.Empty;

			// The active case takes precedence: the result is the fixed prefix, a semicolon and
			// the value, so a value of 5 gives "6666;5".
			if (IsVisibleParse && IsVisible)
				return string.Format("{0}{1}{2}", "6666", ";", Res);

			// When inactive and the first value is empty, the result is an empty string rather
			// than the property name alone.
			if (caption != string.Empty)
				Caption = string.Format("{0} {1}", caption, PropertyName);

			return Caption;
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	internal sealed class FontToTextConverter : IValueConverter
	{
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var font = (System.Drawing.Font)value;
			if (font == null)
				return string.Empty;
			// Arial at 12pt regular gives "Arial 12 Regular"; the size is formatted with the
			// current culture, not the culture argument.
			return string.Format("{0} {1} {2}", font.Name, font.Size, font.Style);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
