/*
 * A multi-binding converter that receives the combo, one item and that item's CheckBox. It
 * attaches the CheckBox to the item so that IsChecked changes reach it, then returns the item's
 * position. The position is the first item whose DisplayText equals this item's. If nothing
 * matches, the loop ends on the last index. It returns -1 when an input is unset or of the wrong
 * type, or when the combo is empty.
 */
using System;
using System.Security;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SOBKSDHD
{
    public class IndexItemCombobox : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            if (values[0] != DependencyProperty.UnsetValue
                && values[1] != DependencyProperty.UnsetValue
                && values[2] != DependencyProperty.UnsetValue)
            {
                ComboboxMultiChecking combo = values[0] as ComboboxMultiChecking;
                ComboBoxMultiCheckingDataItem itemCheck = values[1] as ComboBoxMultiCheckingDataItem;
                CheckBox checkbox = values[2] as CheckBox;
                if (combo != null && itemCheck != null && checkbox != null)
                {
                    itemCheck._checkinThis = checkbox;
                    int i = -1;
                    foreach (ComboBoxMultiCheckingDataItem item in combo.Items)
                    {
                        i += 1;
                        if (item.DisplayText == itemCheck.DisplayText)
                        {
                            break;
                        }
                    }
                    return i;
                }
            }
            return -1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion is one-way; a binding that tries to write back gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
