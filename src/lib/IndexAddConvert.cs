/*
 * A WPF binding converter that turns a ListBoxItem into its 1-based position in the owning
 * ListBox, so the first row shows 1. Converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace CALVATO.lib
{
    class IndexAddConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a ListBoxItem; otherwise the cast throws.
            ListBoxItem obj = (ListBoxItem)value;
            return (ItemsControl.ItemsControlFromItemContainer(obj) as ListBox).ItemContainerGenerator.IndexFromContainer(obj) + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
