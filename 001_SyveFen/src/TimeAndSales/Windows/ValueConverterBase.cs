using System;
using System.Globalization;
using System.Windows.Data;

namespace TimeAndSales.Windows
{
    /// <summary>A value converter whose two directions its subclasses give.</summary>
    public abstract class ValueConverterBase : IValueConverter
    {
        protected abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        protected abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => ConvertBack(value, targetType, parameter, culture);
    }
}
