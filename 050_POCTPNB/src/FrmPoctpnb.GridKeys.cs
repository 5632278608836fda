/*
 * Handles keyboard shortcuts on the detail grid GrdCt while the form is in edit mode. Ctrl+N and
 * F4 add a row through NewRowCt and move focus to the last record's ma_vt cell. Ctrl+F4 inserts or
 * copies rows, and F8 deletes the active or selected rows from the second table of
 * StartUpTrans.DsTrans. After a deletion, the header totals are recomputed and Sum_ALL is called.
 * Every key handler returns at once when IsInEditMode.Value is false, and F4 and F8 also return
 * when VcData.DacoPNC is set.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using SmVcLib4;

namespace POCTPNB
{
public partial class FrmPoctpnb
{
    private void GrdCt_KeyDown(object sender, KeyEventArgs e)
    {
        if (!IsInEditMode.Value)
            return;

        // Ctrl+N is detected from the live keyboard state rather than from e.Key, so either Ctrl
        // key held with N triggers it.
        if (Keyboard.IsKeyDown(Key.N)
            && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
        {
            var record = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            // A row is added only while the active record has a non-empty ma_vt value; otherwise
            // the key press is ignored.
            if (record == null || record.Cells["ma_vt"].Value == null ||
                record.Cells["ma_vt"].Value.ToString() == "")
                return;
            NewRowCt();
            // The row created by NewRowCt is taken to be the last grid record, and focus moves to
            // its ma_vt cell.
            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"];
        }
    }

    private void GrdCt_KeyUp(object sender, KeyEventArgs e)
    {
        if (!IsInEditMode.Value)
            return;

        switch (e.Key)
        {
            case Key.F4:
                if (VcData.DacoPNC) return;
                var record = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                if (record == null || record.Cells["ma_vt"].Value == null ||
                record.Cells["ma_vt"].Value.ToString() == "")
                    return; 
                // Modifiers are compared for exact equality, so Shift+F4 or Ctrl+Shift+F4 matches
                // neither case and does nothing.
                switch (Keyboard.Modifiers)
                {
                    case ModifierKeys.None:
                        NewRowCt();
                        GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                        GrdCt.ActiveCell = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"];
                        break;
                    case ModifierKeys.Control:
                        // With no rows selected, a single new row is inserted through
                        // InsertRecord; otherwise all selected records are copied.
                        var records = GrdCt.GetSelectedRecords().Cast<Infragistics.Windows.DataPresenter.DataRecord>().ToArray();
                        if (records.Length == 0)
                            InsertRecord(() => NewRowCt(), GrdCt, "ma_vt");
                        else
                            CopyMultiRecord(records, GrdCt, "ma_vt");
                        break;
                }
                break;
            case Key.F8: //-- F8 -> Xóa dòng hiện thời
                if (VcData.DacoPNC) return;
                var records8 = GrdCt.GetSelectedRecords();
                // The confirmation text depends on whether rows are selected, and No is the
                // default answer, so dismissing the prompt cancels the deletion.
                if (records8.Length == 0)
                {
                    if (ExMessageBox.Show(
                            585,
                            "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question,
                            MessageBoxResult.No) == MessageBoxResult.No)
                        return;
                }
                else
                {
                    if (ExMessageBox.Show(
                            1073,
                            "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question,
                            MessageBoxResult.No) == MessageBoxResult.No)
                        return;
                }
                var record8 = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                // If there is no active record, the first selected record drives the repositioning
                // logic.
                if (record8 == null && records8.Length != 0)
                    record8 = records8[0] as Infragistics.Windows.DataPresenter.DataRecord;
                if (record8 != null)
                {
                    var rowIndex = 0;
                    var colIndex = 0;
                    var cell = GrdCt.ActiveCell;
                    // Deleting the only row first adds a fresh record, so the grid is not left
                    // empty. Deleting the last row moves focus one row up: with 5 records,
                    // deleting index 4 gives rowIndex 3. Any other row leaves rowIndex at 0, so
                    // the first record becomes active.
                    if (record8.Index == 0)
                    {
                        if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null, null);
                    }
                    else if (record8.Index == GrdCt.Records.Count - 1)
                        rowIndex = record8.Index - 1;

                    colIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                    // Pending cell edits are discarded before the rows are removed.
                    GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
                    if (colIndex < 0)
                        return;

                    // Each row is taken from its record's own data item, whatever the default
                    // view's sort and filter.
                    if (records8.Length == 0)
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove((record8.DataItem as DataRowView).Row);
                    else
                        foreach (Infragistics.Windows.DataPresenter.DataRecord t in records8)
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((t.DataItem as DataRowView).Row);
                    // AcceptChanges also commits every other pending change in the detail table,
                    // leaving its rows Unchanged.
                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    // rowIndex is clamped to the last remaining record.
                    if (GrdCt.Records.Count > 0)
                        GrdCt.ActiveRecord = GrdCt.Records[rowIndex > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : rowIndex];


                    // Both totals are summed under the detail view's current RowFilter and written
                    // into the first row of the header table's default view.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] =
                        StartUpTrans.DsTrans.Tables[1].Compute(
                            "sum(tien_nt0)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] =
                        StartUpTrans.DsTrans.Tables[1].Compute(
                            "sum(tien0)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                    Sum_ALL();
                }

                break;

        }
    }
    /// <summary>
    /// The sender and event arguments are ignored; the result is whatever NewRowCtGt returns.
    /// </summary>
    private bool GrdCtgt_AddNewRecord(object sender, EditModeEndedEventArgs e)
    {
        return NewRowCtGt();
    }
}
}
