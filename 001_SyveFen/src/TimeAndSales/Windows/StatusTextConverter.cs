/*
 * Builds a status line from four bound values: a result, a description, a flag and a message. If
 * the flag parses as true, it returns "Error" plus the message. Otherwise it returns "result -
 * description" when the result is non-empty, else an empty string. For example, {"OK", "done",
 * false, "x"} gives "OK - done". ConvertBack is not supported.
 */
using System;

using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TimeAndSales.Windows
{
    internal sealed class StatusTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string mes = values[3] == null ? string.Empty : values[3].ToString();

            string res; string desc;
            // TryParse returns false for a null or non-boolean flag, so the error branch is
            // skipped and the header path runs.
            bool ds_state = Boolean.TryParse(values[2]?.ToString(), out bool result);
            desc = values[1] == null ? string.Empty : values[1].ToString();
            res = values[0] == null ? string.Empty : values[0].ToString();
            string header = string.Empty;

            if (ds_state)
                if (result)
                    return string.Format("{0} {1}", "Error", mes);

            if (res != string.Empty)
                header = string.Format("{0} - {1}", res, desc);

            return header;
        }
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
