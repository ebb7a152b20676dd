/*
 * One-way WPF converter that turns a signed count into display text, choosing one of three
 * looked-up templates by sign.
 */
namespace ChartWindows {
    using System;
    using System.CodeDom.Compiler;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Windows.Data;
    
    
    internal sealed class SignedCountConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Convert.ToInt32 turns null into 0 and rounds fractional values to the nearest even
            // integer.
            int count = System.Convert.ToInt32(value);
            if ((count > 0)) {
                return string.Format(ResourceStrings.LookupString(-1879453402), count);
            }
            if ((count < 0)) {
                // Negative counts are shown as their magnitude, so -3 fills the negative template
                // with 3.
                return string.Format(ResourceStrings.LookupString(-1879453418), (- count));
            }
            return ResourceStrings.LookupString(-1879453434);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotSupportedException();
        }
    }
}
