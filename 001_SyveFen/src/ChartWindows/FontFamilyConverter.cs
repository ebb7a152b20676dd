/*
 * Turns a System.Drawing Font into a WPF FontFamily with the same family name for one-way
 * bindings; a null font gives null, and converting back throws NotSupportedException.
 */
namespace ChartWindows
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.Windows.Data;
	using System.Windows.Media;

	internal sealed partial class FontFamilyConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Font font = (Font)value;
			if(font == null)
			{
				return null;
			}
			return new System.Windows.Media.FontFamily(font.FontFamily.Name);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}
}
