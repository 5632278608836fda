/*
 * Defines a drop-down whose rows carry check boxes, plus the converter and row type that link each
 * data item to its check box. When the combo loads, it opens and closes its drop-down once. The
 * row template's multi-binding then calls IndexItemCombobox.Convert, which stores the row's
 * CheckBox in ComboBoxMultiCheckingDataItem._checkinThis. Setting IsChecked on a data item
 * afterwards pushes the value to that box. Checking or unchecking a row raises OnValueChanged,
 * guarded so that a change made from inside a handler is not raised again.
 */
using System.Windows;
using System.Windows.Data;

namespace INBKDCTT
{
    /// <summary>
    /// Interaction logic for CheckComboBox.xaml
    /// </summary>
    public partial class ComboboxMultiChecking
    {
        public delegate void OnValueChangedHandle(object sender, RoutedEventArgs e);

        public event OnValueChangedHandle OnValueChanged;
        public ComboboxMultiChecking()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opening and closing the drop-down makes WPF create the popup's item containers at load
        /// time rather than on the first user click.
        /// </summary>
        private void cbo_Loaded(object sender, RoutedEventArgs e)
        {
            IsDropDownOpen = true;
            IsDropDownOpen = false;
        }
        
        private bool _ischecking = false;
        /// <summary>
        /// _ischecking and _isunchecking block re-entry: while one handler is raising
        /// OnValueChanged, the opposite event raised from a subscriber is not passed on.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _ischecking = true;
            if (OnValueChanged != null && !_isunchecking)
                OnValueChanged.Invoke(sender, e);
            _ischecking = false;
        }
        bool _isunchecking = false;
        private void CheckBoxInItem_Unchecked(object sender, RoutedEventArgs e)
        {
            _isunchecking = true;
            if (OnValueChanged != null && !_ischecking)
                OnValueChanged.Invoke(sender, e);
            _isunchecking = false;
        }
    }
    public class IndexItemCombobox : IMultiValueConverter
    {

        /// <summary>
        /// Returns -1 when any input is unset or of the wrong type. Otherwise it stores the check
        /// box on the row item and returns the position of the first combo item whose DisplayText
        /// equals the row's. For example, with items A, B, C and row B, it returns 1.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            //values[0] is the combo box
            //values[1] is the data item of the row
            //values[2] is the check box of the row
            if(values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue )
            {
                var comboBox = values[0] as ComboboxMultiChecking;
                var rowItem = values[1] as ComboBoxMultiCheckingDataItem;
                var primary = values[2] as System.Windows.Controls.CheckBox;

                if(comboBox != null && rowItem != null && primary != null)
                {
                    rowItem._checkinThis = primary;
                        int index = -1;
                    foreach (var item in comboBox.Items)
                    {
                        index++;
                        if(((ComboBoxMultiCheckingDataItem)item).DisplayText == rowItem.DisplayText)
                        {
                            break;
                        }
                    }

                    return index;
                }
            }
            return -1;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
    public class ComboBoxMultiCheckingDataItem : Infragistics.Windows.Editors.ComboBoxDataItem
    {
        private string _displayvalue = "";
        public string DisplayValue
        {
            get { return _displayvalue; }
            set
            {
                if (_displayvalue == value) return;
                _displayvalue = value;
            }
        }
        private string _displayText2 = "";
        public string DisplayText2
        {
            get { return _displayText2; }
            set
            {
                if (_displayText2 == value) return;
                _displayText2 = value;
                Onchange();
            }
        }
        /// <summary>
        /// Shows DisplayText2 as DisplayText only while the language flag M_LAN is "E" and
        /// DisplayText2 is non-empty. Otherwise DisplayText is left unchanged.
        /// </summary>
        void Onchange()
        {
            if (!string.IsNullOrEmpty(JalroTra.StartupBase.M_LAN) && JalroTra.StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(DisplayText2))
                this.DisplayText = DisplayText2;
        }

        bool? _checked = false;
        public bool? IsChecked
        {
            get { return _checked; }
            // The value is forwarded to the linked check box only after the converter has assigned
            // _checkinThis. Before that, it is only stored.
            set
            {
                if (_checked == value) return;
                _checked = value;
                if(_checkinThis != null)
                {
                    _checkinThis.IsChecked = _checked; 
                }
            }
        }

        public System.Windows.Controls.CheckBox _checkinThis = null;

    }
}
