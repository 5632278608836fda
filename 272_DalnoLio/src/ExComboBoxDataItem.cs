/*
 * Combo box item whose DisplayText takes DisplayText2 while StartupBase.IsVie is false, and whose
 * IsChecked value is pushed to an attached CheckBox when it changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Infragistics.Windows.Editors;


namespace DalnoLio
{
    public class ExComboBoxDataItem : ComboBoxDataItem
    {
        private string _displayText2 = "";

        public string DisplayText2
        {
            get { return (_displayText2); }
            set
            {
                if (_displayText2 == value)
                    return;
                _displayText2 = value;
                Onchange();
            }
        }


        private Nullable<bool> _checked = false;
        public Nullable<bool> IsChecked
        {
            get { return _checked; }
            set
            {
                if (value != _checked)
                {
                    _checked = value;
                    // With no CheckBox attached the value is only stored; nothing here copies
                    // changes from the CheckBox back.
                    if (_checkinThis != null)
                        _checkinThis.IsChecked = _checked;
                }
            }
        }



        private void Onchange()
        {
            if (StartupBase.IsVie == false)
            {
                if (!string.IsNullOrEmpty(this.DisplayText2))
                    this.DisplayText = this.DisplayText2;
            }


        }



        /// <summary>
        /// Assigning this does not push the current IsChecked; the box is updated on the next
        /// change.
        /// </summary>
        public CheckBox _checkinThis=null;
    }
}
