/*
 * Forwards every check or uncheck of this box to the grid's UpdateIsSelectedAllRecord. It finds
 * the grid through its template chain: BarBox, then RecordSelector, then the record's
 * DataPresenter.
 */
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DalnoLio
{
    public class CheckBoxDataGridSelector : CheckBox
    {
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            UpdateIsSelectedAllRecord();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            UpdateIsSelectedAllRecord();
        }

        private void UpdateIsSelectedAllRecord()
        {
            // Stops silently when the box is not hosted in that template chain or the grid is not
            // a BasicGridView.
            if (!(this.TemplatedParent is BarBox)) return;
            BarBox barBox = this.TemplatedParent as BarBox;
            RecordSelector record = barBox.TemplatedParent as RecordSelector;
            if (record == null || record.Record == null) return;
            if (!(record.Record.DataPresenter is BasicGridView)) return;
            BasicGridView basicGridView = record.Record.DataPresenter as BasicGridView;
            basicGridView.UpdateIsSelectedAllRecord();
        }
    }
}
