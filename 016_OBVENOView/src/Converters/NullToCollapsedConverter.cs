using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace OBVENO.View.Converters
{
	/// <summary>
	/// Collapses an element whose bound value is null (the title bar icon with no IconGeometry).
	/// </summary>
	public class NullToCollapsedConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value == null ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
