/*
 * Turns a System.Drawing.Font into a WPF FontFamily with the same family name, for one-way
 * bindings only, since converting back is refused.
 */
namespace TimeAndSales.Windows
{
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    
    internal sealed class FontToFontFamilyConverter : System.Windows.Data.IValueConverter
    {
        
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value passes this cast and returns null below, while any other non-Font value
            // throws InvalidCastException.
            System.Drawing.Font font = ((System.Drawing.Font)(value));
            if ((font == null))
            {
                return null;
            }
            // Only the family name carries over, so size and style are dropped.
            return new System.Windows.Media.FontFamily(font.FontFamily.Name);
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
