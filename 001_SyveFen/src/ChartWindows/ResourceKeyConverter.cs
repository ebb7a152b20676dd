/*
 * A one-way binding converter that takes the part of a string after its last ':' and before its
 * last '}' and can place that part into a format string passed as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ChartWindows
{
    [ValueConversion(typeof(object), typeof(string))]
    internal sealed class ResourceKeyConverter : SelfMarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string gives null, which is returned unchanged or formatted as
            // an empty argument.
            string text = value as string;
            bool flag = text != null;
            if (flag)
            {
                // For example "{Res:Title}" has ':' at 4 and '}' at 10, giving Substring(5, 5) =
                // "Title"; without ':' the start is 0. The string must contain '}' after its last
                // ':', or the length is negative and Substring throws ArgumentOutOfRangeException.
                text = text.Substring(text.LastIndexOf(':') + 1,
                    text.LastIndexOf('}') - text.LastIndexOf(':') - 1);
            }

            string text2 = parameter as string;
            bool flag2 = !string.IsNullOrEmpty(text2);
            object result;
            if (flag2)
            {
                // For example the parameter "Key: {0}" with "Title" yields "Key: Title".
                result = string.Format(culture, text2, new object[]
                {
                    text
                });
            }
            else
            {
                result = text;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so only one-way bindings can use this.
            return null;
        }
    }
}
