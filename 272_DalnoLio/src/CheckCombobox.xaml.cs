using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SysLib;

namespace DalnoLio
{
    /// <summary>
    /// convert index to value display
    /// </summary>
    public class IndexItemCombobox : IMultiValueConverter
    {
        /// <summary>
        /// convert from index to display 
        /// </summary>
        /// <param name="values">values = checkcombobox, itemindex, checkbox item</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any binding can still be UnsetValue before the template is in the tree. In that case
            // the converter returns -1.
            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
            {
                var control = values[0] as CheckCombobox;// find ComboBox
                var item = values[1] as ExComboBoxDataItem; //find index of this Item
                var ckb = values[2] as CheckBox;
                if( control != null && item != null && ckb != null)
                {
                    // As a side effect, each item keeps a reference to the CheckBox generated for
                    // it.
                    item._checkinThis = ckb;
                    int i = -1;
                    // Items are matched by DisplayText, so the first item with the same text wins.
                    // If nothing matches, i ends at Items.Count - 1. If there are no items, the
                    // result is -1.
                    foreach (ExComboBoxDataItem obj in control.Items)
                    {
                        i++;
                        if (obj.DisplayText == item.DisplayText)
                        {
                            break;
                        }
                    }
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// converting back is not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// combobox choose in check
    /// </summary>
    public partial class CheckCombobox : ComboBox
    {
        public delegate void OnValueChangedHandle(object sender, RoutedEventArgs e);
        public event OnValueChangedHandle OnValueChanged;
        bool _ischecking = false;
        bool _isunchecking = false;
        public CheckCombobox()
        {
            InitializeComponent();
        }
        private void cbo_Loaded(object sender, RoutedEventArgs e)
        {
            // Opening and closing the drop-down once at load creates the item templates. This runs
            // the converter that links each item to its CheckBox before the user opens the list.
            this.IsDropDownOpen = true;
            this.IsDropDownOpen = false;
        }
        /// <summary>
        /// get the index of items checked
        /// </summary>
        /// <returns>"int,int,..."</returns>
        public string GetListIndex()
        {
            // Gives indexes in item order. For example, with items 0 and 2 checked it returns
            // "0,2", and with none checked it returns "".
            string str = "";
            for (int i = 0; i < this.Items.Count; i++)
            {
                var isChecked = (this.Items[i] as ExComboBoxDataItem).IsChecked;
                if (isChecked == true)
                    str += "," + i.ToString();
            }
            if (String.IsNullOrEmpty(str)) return "";
            else return str.Substring(1);
        }

        /// <summary>
        /// get value of items checked, string, display separate in "," character.
        /// </summary>
        /// <returns></returns>
        public string GetListValue()
        {
            // Values are joined with "," in item order, and a value that contains a comma is not
            // escaped.
            string str = "";
            for (int i = 0; i < this.Items.Count; i++)
            {
                var item = this.Items[i] as ExComboBoxDataItem;
                var isChecked = item.IsChecked;
                if (isChecked == true)
                    str += "," + item.Value.ToString();
            }
            if (String.IsNullOrEmpty(str)) return "";
            else return str.Substring(1);
        }

        /// <summary>
        /// raise OnValueChanged when an item is checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The two flags stop a Checked raised while an Unchecked handler runs, and the
            // reverse, from raising OnValueChanged a second time.
            _ischecking = true;
            if (OnValueChanged != null && !_isunchecking) this.OnValueChanged(sender, e);
            _ischecking = false;
           
        }
        private void CheckBoxInItem_Unchecked(object sender, RoutedEventArgs e)
        {
            _isunchecking = true;
            if (OnValueChanged != null && !_ischecking) this.OnValueChanged(sender, e);
            _isunchecking = false;
        }
    }
}
