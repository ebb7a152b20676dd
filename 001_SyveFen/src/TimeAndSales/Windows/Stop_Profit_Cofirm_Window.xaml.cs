/*
 * A WPF value converter that upper-cases strings for display and never writes back to the source.
 */
using OBVENO.Indicators;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Windows;
using SyveFen.Properties;

namespace TimeAndSales.Windows
{
    public sealed class UpperCaseConverter : ValueConverterBase
    {
        protected override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            object result;
            string text;
            // Non-string values, including null, pass through unchanged. Strings go through
            // ToUpper, which uses the current culture, so "abc" becomes "ABC".
            if ((text = (value as string)) == null)
            {
                result = value;
            }
            else
            {
                result = text.ToUpper();
            }
            return result;
        }
        protected override object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing tells WPF to leave the source value untouched when the target
            // changes.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
