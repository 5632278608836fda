using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace JalroTra
{
    /// <summary>
    /// ComboBox with checkboxes
    /// </summary>
    public partial class CheckCombobox : System.Windows.Controls.ComboBox
    {
        public delegate void OnValueChangedHandle(object sender, System.Windows.RoutedEventArgs e);
        /// <summary>
        /// Occurs when the checkbox of an item is checked or unchecked.
        /// </summary>
        public event OnValueChangedHandle OnValueChanged;

        /// <summary>
        /// These flags keep the two handlers from nesting. While one of them is raising
        /// OnValueChanged, a Checked or Unchecked event from the other one is not passed on, so a
        /// single toggle raises the event once.
        /// </summary>
        private bool _ischecking = false;
        private bool _isunchecking = false; 



        public CheckCombobox()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Handles the Loaded event of the cbo control.
        /// 
        /// This kind of hurts my heart, but the only way I could figure out how to correctly render my custom combobox was to
        /// open the combobox, then close it.  Once you open the combobox, the text representation of the selected items is updated.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void cbo_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsDropDownOpen = true;
            this.IsDropDownOpen = false; 
        }
        
        /// <summary>
        /// Returns the zero-based positions of the checked items as a comma-separated list. For
        /// example, checking items 0 and 2 gives "0,2". Returns an empty string when nothing is
        /// checked. Every item must be an ExComboBoxDataItem, or the cast gives null and the next
        /// line throws.
        /// </summary>
        public string GetListIndex()
        {
            string strID = "";
            for (int i = 0; i < Items.Count; i++)
            {
                if ((Items[i] as ExComboBoxDataItem).IsChecked == true) strID += "," + i.ToString();
            }            
            if (string.IsNullOrEmpty(strID)) return "";
            // Drops the leading comma that each append adds.
            return strID.Substring(1);
        }

        /// <summary>
        /// Works like GetListIndex but joins each checked item's Value instead of its position, for
        /// example "A,C". A checked item with a null Value throws.
        /// </summary>
        public string GetListValue()
        {
            string strID = "";
            for (int i = 0; i < Items.Count; i++)
            {
                ExComboBoxDataItem resetItem = Items[i] as ExComboBoxDataItem;
                if (resetItem.IsChecked==true) strID += "," + resetItem.Value.ToString();
            }
            if (string.IsNullOrEmpty(strID)) return "";
            return strID.Substring(1);
        }

        /// <summary>
        /// When a Checkbox is checked, this flags '_ischecking = true' and raises the OnValueChanged event,
        /// unless an uncheck is in progress. The flag is reset afterwards.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this._ischecking = true;
            if (this.OnValueChanged != null && !this._isunchecking) this.OnValueChanged.Invoke(sender, e);
            this._ischecking = false; 
        }

        private void CheckBoxInItem_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this._isunchecking = true;
            if (this.OnValueChanged != null && !this._ischecking) this.OnValueChanged.Invoke(sender, e);
            this._isunchecking = false; 
        }
    }
    /// <summary>
    /// Expects values in this order: the combo, the item and the item's CheckBox. Stores the
    /// CheckBox on the item and returns the item's position. The position comes from the first item
    /// with the same DisplayText, so items with duplicate text all get the first one's index.
    /// </summary>
    public class IndexItemCombobox : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
            {
                CheckCombobox _checkcombo = values[0] as CheckCombobox;
                ExComboBoxDataItem curItem = values[1] as ExComboBoxDataItem;
                var _curcheck = values[2] as CheckBox;
                if ((_checkcombo != null) && (curItem != null) && (_curcheck != null))
                {
                    // Side effect: the item keeps a reference to the CheckBox rendered for it.
                    curItem._checkinThis = _curcheck;
                    int itemindex = -1;
                    foreach (ExComboBoxDataItem item in _checkcombo.Items)
                    {
                        itemindex ++;
                        if (item.DisplayText == curItem.DisplayText)
                        {
                            break;
                        }
                    }
                    return itemindex;
                }
            }
            // Returned when any input is unset or is not of the expected type.
            return -1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

}
