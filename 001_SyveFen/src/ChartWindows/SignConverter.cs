/*
 * One-way WPF converter that maps a numeric value to its sign as a boxed int: 1, -1 or 0.
 */
namespace ChartWindows {
    using System;
    using System.CodeDom.Compiler;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Windows.Data;
    
    
    internal sealed class SignConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Convert.ToDecimal turns null into 0 and throws for values it cannot convert; for
            // example, -2.5 yields -1.
            decimal number = System.Convert.ToDecimal(value);
            if ((number > new decimal(0))) {
                return 1;
            }
            if ((number < new decimal(0))) {
                return -1;
            }
            return 0;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotSupportedException();
        }
    }
}
