/*
 * Maps a log4net Level to an integer code for WPF binding. Error maps to 1 and Warn to 2. Every
 * other level, such as Info or Debug, maps to 0. Only one-way conversion is supported.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Data;
using log4net;
using log4net.Config;
using log4net.Core;

namespace ChartWindows
{
    internal sealed class LogLevelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a Level throws InvalidCastException here.
            Level evt = (Level)value;
            bool flag = evt == Level.Error;
            object result;
            if (flag)
            {
                result = 1;
            }
            else
            {
                bool flag2 = evt == Level.Warn;
                if (flag2)
                {
                    result = 2;
                }
                else
                {
                    result = 0;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back to a Level is not supported.
            throw new NotSupportedException();
        }
    }
}
