/*
 * A combo box item with a second display text that replaces DisplayText when StartupBase.M_LAN is
 * "E", and a nullable checked state copied onto an attached CheckBox.
 */
using System.Windows.Controls;
using Infragistics.Windows.Editors;

namespace JalroTra
{
    public class ExComboBoxDataItem : ComboBoxDataItem
    {
        private string _displayText2 = "";
        public CheckBox _checkinThis;
        public string DisplayText2
        {
            get { return _displayText2; }
            set
            {
                // Assigning the same value does nothing; a new value reaches DisplayText only
                // under the condition in Onchange, and an empty value leaves DisplayText as it
                // was.
                if (_displayText2 == value) return;
                _displayText2 = value;
                this.Onchange();
            }
        }

        private bool? _checked = false;
        public bool? IsChecked
        {
            get { return _checked; }
            set
            {
                if (value != _checked)
                {
                    this._checked = value;
                    // The CheckBox is optional; when _checkinThis is null, the state is only
                    // stored.
                    if (this._checkinThis != null)
                    {
                        this._checkinThis.IsChecked = this._checked;
                    }
                }
            }
        }

        private void Onchange()
        {
            if (!string.IsNullOrEmpty(StartupBase.M_LAN) && StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(this.DisplayText2))
            {
                this.DisplayText = this.DisplayText2;
            }
        }
    }
}
