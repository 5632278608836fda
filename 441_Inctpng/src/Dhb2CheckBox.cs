using System;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
namespace Inctpng
{
    public class Dhb2CheckBox : XamCheckEditor
    {
        protected override void OnValueChanged(object previousValue, object currentValue)
        {
            base.OnValueChanged(previousValue, currentValue);
            try
            {
                // Only acts while the user edits the cell, not when chon is set from code.
                if (!IsInEditMode) return;
                if (!IsEnabled) return;
                if (!(DataContext is DataRecord record)) return;
                if (IsChecked.GetValueOrDefault())
                    record.Cells["sl_pn"].Value = record.Cells["sl_con_lai"].Value;
                else record.Cells["sl_pn"].Value = 0;
            }
            catch (Exception) { }
        }
    }
}
