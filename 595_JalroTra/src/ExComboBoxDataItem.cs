/*
 * Combo box item with a second display text and a nullable check state. Setting DisplayText2 to a
 * new value copies it into DisplayText when StartupBase.M_LAN is "E". A changed IsChecked is
 * pushed to the attached _checkinThis check box, if one is set.
 */
using System;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
namespace JalroTra
{   
    public class ExComboBoxDataItem : ComboBoxDataItem
    {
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
        private bool? _checked = false;
        public bool? IsChecked
        {
            get { return _checked; }
            set
            {
                bool? oldValue = IsChecked;
                if (value != oldValue)
                {
                    _checked = value;
                    if (_checkinThis != null) _checkinThis.IsChecked = _checked;
                }
            }
        }
       
        /// <summary>
        /// Runs only when DisplayText2 changes, so a later change of M_LAN does not update
        /// DisplayText.
        /// </summary>
        void Onchange()
        {
            if (!string.IsNullOrEmpty(StartupBase.M_LAN) && StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(DisplayText2)) DisplayText = DisplayText2;
        }
        public CheckBox _checkinThis = null;
    }
}
