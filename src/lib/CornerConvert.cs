/*
 * A WPF converter that turns a bound double into a uniform CornerRadius. Any value that is not a
 * boxed double gives a radius of 0, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CALVATO.lib
{
    class CornerConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Unboxing requires exactly a double. A boxed int or a null throws here and falls
                // through to radius 0.
                return new CornerRadius((double)value);
            }
            catch
            {
                return new CornerRadius(0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
