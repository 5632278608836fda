/*
 * A combo box data item that carries a tri-state check flag, an extra value and a second display
 * text. Setting IsChecked pushes the new state to the attached CheckBox, if one is attached.
 * Setting DisplayText2 replaces the shown text only when the language flag is "E" and the new text
 * is non-empty.
 */
using System.Windows.Controls;
using Infragistics.Windows.Editors;

namespace SOBKSDHD
{
    public class ComboBoxMultiCheckingDataItem : ComboBoxDataItem
    {
        private string _displayvalue = "";
        private string _displayText2="";
        private bool? _checked = false;
        /// <summary>
        /// Attached by IndexItemCombobox when the item's check box is bound, so that later
        /// IsChecked changes reach the visible box.
        /// </summary>
        public CheckBox _checkinThis = null;

        public string DisplayValue
        {
            get { return _displayvalue; }
            set
            {
                if (_displayvalue == value) return;
                _displayvalue = value;
            }
        }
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
        public bool? IsChecked
        {
            get { return _checked; }
            set
            {
                // Equal values return early, so the CheckBox is written only on a real change.
                if (value == _checked) return;
                _checked = value;

                if (_checkinThis != null)
                {
                    _checkinThis.IsChecked = _checked;
                }
            }
        }

        private void Onchange()
        {
            if (!string.IsNullOrEmpty(JalroTra.StartupBase.M_LAN) && JalroTra.StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(DisplayText2)) base.DisplayText = DisplayText2;
        }
    }
}
