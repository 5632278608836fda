/*
 * Handles keyboard shortcuts and checkbox clicks for the tax detail grid GrdCtgt on this
 * transaction form. The key handlers act only while IsInEditMode is true, and adding or deleting
 * rows also needs ChkSuanhieu_hdthue checked. Rows are added through NewRowCtGt, InsertRecord or
 * CopyMultiRecord. Deleting removes rows from DsTrans.Tables[2], writes the sums of t_thue_nt and
 * t_thue into the first row of Tables[0]'s default view, then calls Sum_ALL. After adding or
 * deleting, CtgtRecordCount is set to the grid's record count.
 */
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmErrorLib;
using SmReport4;
using SmVcLib4;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Input;
using static SmVcLib4.StartUpTrans;
using static DalnoLio.ExMessageBox;
using System.Linq;
using SmDefine;
using System.Windows.Controls;
namespace Inctpng
{
    /// <summary>
    /// Interaction logic for FrmInctpng.xaml
    /// </summary>
    public partial class FrmInctpng : FormTrans
    {
        /// <summary>
        /// F4 adds rows and F8 deletes them; both cases check edit mode and the checkbox again
        /// before acting.
        /// </summary>
        private void GrdCtgt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.F4:
                    if (!IsInEditMode.Value || !ChkSuanhieu_hdthue.IsChecked.Value) return;
                    DataRecord record = GrdCtgt.ActiveRecord as DataRecord;
                    // F4 does nothing unless the active row has a non-empty so_ct0.
                    if (record == null || record.Cells["so_ct0"].Value == null || record.Cells["so_ct0"].Value.ToString() == "") return;
                    switch (Keyboard.Modifiers)
                    {
                        // Plain F4 appends a blank row, then activates the last record and its
                        // ma_ms cell, expecting the new row to be last.
                        case ModifierKeys.None:
                            NewRowCtGt();
                            GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                            GrdCtgt.ActiveCell = (GrdCtgt.ActiveRecord as DataRecord).Cells["ma_ms"];
                            break;
                        case ModifierKeys.Control:
                            // Ctrl+F4 copies the selected records when there are any, otherwise it
                            // inserts one new row; both place the cursor on ma_ms.
                            var rcd = GrdCtgt.GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (rcd.Length == 0)
                                InsertRecord(() => { NewRowCtGt(); }, GrdCtgt, "ma_ms");
                            else CopyMultiRecord(rcd, GrdCtgt, "ma_ms");
                            break;
                    }
                    CtgtRecordCount.Value = GrdCtgt.Records.Count;
                    break;
                case Key.F8:
                    if (!IsInEditMode.Value || !ChkSuanhieu_hdthue.IsChecked.Value) return;
                    var selectedRows = GrdCtgt.GetSelectedRecords();
                    // Both prompts default to No, so declining or dismissing leaves the rows
                    // untouched.
                    if (selectedRows.Length == 0)
                    { if (ExMessageBox.Show(635, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return; }
                    else { if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return; }
                    DataRecord record2 = GrdCtgt.ActiveRecord as DataRecord;
                    // With no active record, the first selected row is used for the checks below.
                    if (record2 == null && selectedRows.Length != 0) record2 = selectedRows[0] as DataRecord;
                    if (record2 != null)
                    {
                        var maxIndexnxoaghi = 0;
                        var nextIndex = 0;
                        Cell nextCell = GrdCtgt.ActiveCell;
                        // When the record being deleted is the grid's only one, a blank row is
                        // added first so the grid still has a row afterwards.
                        if (record2.Index == 0)
                        { if (GrdCtgt.Records.Count == 1) { GrdCtgt_AddNewRecord(null, null); CtgtRecordCount.Value = GrdCtgt.Records.Count; } }
                        else if (record2.Index == GrdCtgt.Records.Count - 1)
                        {
                            nextIndex = record2.Index - 1;
                        }
                        // The active cell's field index, or 0 when no cell is active; a negative
                        // value stops the delete after edit mode has already been left.
                        maxIndexnxoaghi = GrdCtgt.ActiveCell == null ? 0 : GrdCtgt.ActiveCell.Field.Index;
                        // The pending edit is discarded before rows are removed, so an uncommitted
                        // cell value is dropped rather than written.
                        GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (maxIndexnxoaghi < 0) return;
                        // Each row is taken from its record's own data item, whatever the view's
                        // order.
                        if (selectedRows.Length == 0)
                            DsTrans.Tables[2].Rows.Remove((record2.DataItem as DataRowView).Row);
                        else
                        {
                            foreach (DataRecord row in selectedRows)
                                DsTrans.Tables[2].Rows.Remove((row.DataItem as DataRowView).Row);
                        }
                        // AcceptChanges commits the removals, so the rows leave the table instead
                        // of staying as Deleted rows.
                        DsTrans.Tables[2].AcceptChanges();
                        
                        if (GrdCtgt.Records.Count > 0)
                        {
                            GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                        }
                        // The sums use the view's current RowFilter, so only rows passing that
                        // filter count toward the totals.
                        DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = DsTrans.Tables[2].Compute("sum(t_thue_nt)", DsTrans.Tables[2].DefaultView.RowFilter);
                        DsTrans.Tables[0].DefaultView[0]["t_thue"] = DsTrans.Tables[2].Compute("sum(t_thue)", DsTrans.Tables[2].DefaultView.RowFilter);
                        
                        CtgtRecordCount.Value = GrdCtgt.Records.Count;

                        Sum_ALL();                        
                    }
                    break;
            }
        }

        private void GrdCtgt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Ctrl+N is read from live key states rather than e.Key, so it fires on any KeyDown
            // while N and either Ctrl are held.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (!ChkSuanhieu_hdthue.IsChecked.Value) return;
                NewRowCtGt();
                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                CtgtRecordCount.Value = GrdCtgt.Records.Count;
            }
            // Ctrl+Tab commits the current edit and moves focus to the toolbar's save button;
            // Handled stops the grid's own Tab handling.
            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                e.Handled = true;
            }
        }

        private void ChkSuaTien_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();
            // TyGiaValueChange reruns only on unchecking, and only when the sender's runtime type
            // is named CheckBox.
            if (ChkSuaTien.IsChecked == false && sender.GetType().Name.Equals("CheckBox")) TyGiaValueChange();
        }

        private void ChkPx_gia_dd_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ChkChiPhiCoThue_Click(object sender, RoutedEventArgs e)
        {
            // cp_thue_ck is set to 1 or 0 only in Add, Edit or Print; in any other state the click
            // leaves the data unchanged.
            if (currActionTask.Equals(ActionTask.Add) || currActionTask.Equals(ActionTask.Edit) || currActionTask.Equals(ActionTask.Print))
            {
                if ((sender as CheckBox).IsChecked == true)
                {
                    DsTrans.Tables[0].DefaultView[0]["cp_thue_ck"] = 1;
                }
                else
                {
                    DsTrans.Tables[0].DefaultView[0]["cp_thue_ck"] = 0;
                }
            }
        }
    }
}
