/*
 * A WPF combo box whose items must all be ComboBoxMultiCheckingDataItem entries, each with its own
 * check box. It reports check changes to the host through OnValueChanged. It also returns the
 * checked items as comma-separated indexes or values. The two flags keep nested events from being
 * reported twice: an Unchecked raised while a Checked handler is still running is not forwarded,
 * and the same holds the other way round.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SOBKSDHD
{
    /// <summary>
    /// Interaction logic for ComboboxMultiChecking.xaml
    /// </summary>
    public partial class ComboboxMultiChecking : ComboBox
    {

        #region Delegate
        public delegate void OnValueChangedHandle(object sender, RoutedEventArgs e);
        public event OnValueChangedHandle OnValueChanged;
        #endregion

        private bool _ischecking = false;
        private bool _isunchecking = false;

        #region Contructure
        public ComboboxMultiChecking()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        private void cbo_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens and immediately closes the drop-down once on load, so the combo ends up
            // closed.
            this.IsDropDownOpen = true;
            this.IsDropDownOpen = false;
        }
        public string GetListIndex()
        {
            string text = "";
            for (int i = 0; i < this.Items.Count; i++)
            {
                // The cast gives null for an item of another type, so every item must be a
                // ComboBoxMultiCheckingDataItem. Only true counts, so null (indeterminate) and
                // false are left out.
                if ((this.Items[i] as ComboBoxMultiCheckingDataItem).IsChecked == true)
                {
                    text += "," + i.ToString();
                }
            }

            if (string.IsNullOrEmpty(text)) return "";

            // If items 0 and 2 are checked, the text is ",0,2" and Substring(1) drops the leading
            // comma to give "0,2".
            return text.Substring(1);
        }

        public string GetListValue()
        {
            string text = "";
            for (int i = 0; i < this.Items.Count; i++)
            {
                ComboBoxMultiCheckingDataItem o = this.Items[i] as ComboBoxMultiCheckingDataItem;
                if (o.IsChecked == true)
                {
                    // Values are joined in item order; for example, checked values A and C give
                    // "A,C" after the leading comma is dropped.
                    text += "," + o.Value.ToString();
                }
            }

            if (string.IsNullOrEmpty(text)) return "";

            return text.Substring(1);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The flag stays set while host handlers run, so an Unchecked raised by them is
            // swallowed.
            _ischecking = true;
            //dang unchecked
            if (OnValueChanged != null && !_isunchecking)
                OnValueChanged(sender, e);
            _ischecking = false;
        }
         
        private void CheckBoxInItem_Unchecked(object sender, RoutedEventArgs e)
        {
            _isunchecking = true;

            //Hien tai khong phai la dang check to return the event to main form.
            if (OnValueChanged != null && !_ischecking)
                OnValueChanged(sender, e);
            _isunchecking = false;
        }

        #endregion
    }
}
