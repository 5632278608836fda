/*
 * A multi-bound converter that receives a CheckCombobox, one of its ExComboBoxDataItem entries and
 * the CheckBox shown for that entry. It stores the CheckBox on the entry and returns the entry's
 * position, found by matching DisplayText. Unset or wrongly typed inputs give -1.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace JalroTra
{
    public class IndexItemCombobox : IMultiValueConverter
    {



        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] != DependencyProperty.UnsetValue
                && values[1] != DependencyProperty.UnsetValue
                && values[2] != DependencyProperty.UnsetValue)
            {
                var _cboobj = values[0] as CheckCombobox;
                if (_cboobj == null)
                {
                    return -1;
                }
                ExComboBoxDataItem _item = values[1] as ExComboBoxDataItem;
                if (_item == null)
                {
                    return -1;
                }
                CheckBox _checkb = values[2] as CheckBox;
                if (_checkb == null)
                {
                    return -1;
                }

                // Stores the checkbox drawn for this entry on the entry itself.
                _item._checkinThis = _checkb;

                // The counter starts at -1 and goes up once per item until it reaches the first
                // item with the same DisplayText. For example, with items "A", "B", "C" and entry
                // "B", it goes 0, then 1, and stops at 1. With duplicate texts, the first match's
                // position is returned.
                int o = -1;
                foreach (ExComboBoxDataItem item in _cboobj.Items)
                {
                    o += 1;
                    if (item.DisplayText == _item.DisplayText)
                    {
                        break;
                    }
                }
                return o;
            }

            return -1;
        }

        /// <summary>
        /// One-way only; converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
