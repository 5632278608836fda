/*
 * A drop-down whose items are ExComboBoxDataItem entries, each with its own check state. It
 * reports the checked entries as comma-joined strings of positions or values. It raises
 * OnValueChanged when a checkbox inside an item is checked or unchecked. The two handlers share a
 * pair of flags, so that one change produces at most one notification.
 */
using JalroTra;
using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for CheckCombobox.xaml
    /// </summary>
    public partial class CheckCombobox : System.Windows.Controls.ComboBox
    {

        public delegate void OnValueChangedHandle(object sender, RoutedEventArgs e);

        public event OnValueChangedHandle OnValueChanged;

        public CheckCombobox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opening and then closing the drop-down once at load makes the popup build its item
        /// containers before the user first interacts with the list.
        /// </summary>
        private void cbo_Loaded(object sender, RoutedEventArgs e)
        {
            //show list and hide list, need bug hidden list for thread error invaid
            IsDropDownOpen = true;
            IsDropDownOpen = false;
        }

        /// <summary>
        /// Each checked item adds ",i" to the string, and the leading comma is dropped at the end.
        /// For example, with items 0 and 2 checked, ",0,2" becomes "0,2". With nothing checked the
        /// result is "".
        /// </summary>
        public string GetListIndex()
        {
            string _strvalue = "";

            for (int i = 0; i < this.Items.Count; i++)
            {
                if ((this.Items[i] as ExComboBoxDataItem).IsChecked == true)
                {
                    _strvalue = _strvalue + "," + i.ToString();
                }
            }
            if (_strvalue == "")
            {
                return "";
            }
            else
            {
                return _strvalue.Substring(1); ;
            }
        }

        /// <summary>
        /// Same joining as GetListIndex, but it uses each checked item's Value.ToString() instead
        /// of its position.
        /// </summary>
        public string GetListValue()
        {
            string _strvalue = "";

            for (int i = 0; i < this.Items.Count; i++)
            {
                ExComboBoxDataItem _item = this.Items[i] as ExComboBoxDataItem;
                if (_item.IsChecked == true)
                {
                    _strvalue = _strvalue + "," + _item.Value.ToString();
                }
            }
            if (_strvalue == "")
            {
                return "";
            }
            else
            {
                return _strvalue.Substring(1); ;
            }
        }
        /// <summary>
        /// While one handler is raising OnValueChanged, its flag keeps the opposite handler silent.
        /// For example, a subscriber that unchecks a box while handling a check does not cause a
        /// second notification.
        /// </summary>
        bool _ischecking = false;
        bool _isunchecking = false;

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _ischecking = true;
            if (OnValueChanged != null && (_isunchecking == false))
            {
                OnValueChanged(sender, e);
            }
            _ischecking = false;
            
        }

        private void CheckBoxInItem_Unchecked(object sender, RoutedEventArgs e)
        {
            _isunchecking = true;
            if (OnValueChanged != null && (_ischecking == false))
            {
                OnValueChanged(sender, e);
            }
            _isunchecking = false;
        }
    }
}
