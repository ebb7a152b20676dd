/*
 * One-way WPF value converter that adds a double parameter to a double value and rounds the sum to
 * a whole number. It is shared through a lazily created Instance.
 */
using System;
using System.Windows.Data;

namespace TimeAndSales.Windows
{
    public sealed class OffsetRoundConverter : IValueConverter
    {
        private static OffsetRoundConverter instance;

        public static OffsetRoundConverter Instance
        {
            get
            {
                return instance ?? (instance = new OffsetRoundConverter());
            }
        }

        public object Convert(object value, Type type, object param, System.Globalization.CultureInfo culture)
        {
            // When value and param are not both boxed doubles, value passes through unchanged.
            // Example: 10.3 with 0.4 becomes Math.Round(10.7) = 11. Example: 2.5 with 0 becomes 2,
            // because Math.Round rounds halves to even.
            var result = value;
            if (value is double && param is double)
            {
                var num = (double)param;
                var num2 = (double)value;
                result = Math.Round(num2 + num);
            }

            return result;
        }

        public object ConvertBack(object value, Type type, object param, System.Globalization.CultureInfo culture)
        {
            // UnsetValue means nothing is written back to the source.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
