/*
 * Builds a chart title string from five multi-binding values: type, period, fallback text, a
 * reversal flag and a reversal value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TimeAndSales.Windows
{
    internal sealed partial class ChartTitleConverter : IMultiValueConverter
    {
        /// <summary>
        /// A reversal flag that parses as true wins and gives "Reversal bars" plus values[4].
        /// Otherwise a non-empty period is joined to the type, so "Tick" and "500" give "Tick 500";
        /// an empty period returns values[2].
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var title = string.Empty;
            var reversalValue = values[4] == null ? string.Empty : values[4].ToString();
            var isReversal = bool.TryParse(values[3].ToString(), out var parsed) && parsed;
            var fallback = values[2] == null ? string.Empty : values[2].ToString();
            var period = values[1] == null ? string.Empty : values[1].ToString();
            var type = values[0] == null ? string.Empty : values[0].ToString();
            if (isReversal)
            {
                return $"{"Reversal bars"} {reversalValue}";
            }

            if (period != string.Empty)
            {
                title = $"{type} {period}";
            }

            if (title == string.Empty)
            {
                title = fallback;
            }

            return title;
        }

        /// <summary>
        /// Converting back is not supported, so this converter only works in one direction.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
