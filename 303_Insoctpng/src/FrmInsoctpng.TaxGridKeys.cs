/*
 * Handles keyboard shortcuts on the tax-detail grid GrdCtgt while the form is in edit mode. F4 and
 * Ctrl+N add a row, Ctrl+F4 copies the selected rows (or inserts one), F8 deletes the active or
 * selected rows after confirmation, and Ctrl+Tab commits the edit and moves focus to the save
 * button. Adding or deleting rows needs ChkSuanhieu_hdthue to be checked. A deletion removes rows
 * from table 2 of StartUpTrans.DsTrans, recomputes the totals t_thue_nt and t_thue in the header
 * row of table 0, and calls Sum_ALL. A checkbox handler writes a 1/0 flag into the header's
 * cp_thue_ck.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Data;

using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmVoucherLib;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;
using System.Data.SqlClient;
using LordeVik;
namespace Insoctpng
{
    public partial class FrmInsoctpng : FormTrans
    {
        /// <summary>
        /// Static, so every instance of the form shares it; it starts at 0 and is rewritten after
        /// each add, copy or delete.
        /// </summary>
        public static CodeSLValueObject CtgtRecordCount = new CodeSLValueObject("CtgtCount", typeof(Int32), 0);

        #region Grid Event
        /// <summary>
        /// Nếu đang ở edit mode mà nhấn phím F4 (NewRow) và ctrl-F4 (copy row) thì thực hiện lệnh
        /// </summary>
        private void GrdCtgt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Outside edit mode the grid is read-only for these shortcuts, so the key is ignored.
            if (!IsInEditMode.Value)
                return;

            switch (e.Key)
            {
                case Key.F4:
                    if (!IsInEditMode.Value || !ChkSuanhieu_hdthue.IsChecked.Value)
                        return;
                    DataRecord recordF4 = GrdCtgt.ActiveRecord as DataRecord;
                    // A new row is refused while the active row's so_ct0 cell is null or empty.
                    if (recordF4 == null || recordF4.Cells["so_ct0"].Value == null || recordF4.Cells["so_ct0"].Value.ToString() == "")
                        return;
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            // The last record is made active right after the call, so NewRowCtGt
                            // is expected to append at the end of the grid.
                            NewRowCtGt();
                            GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                            GrdCtgt.ActiveCell = (GrdCtgt.ActiveRecord as DataRecord).Cells["ma_ms"];
                            break;

                        case ModifierKeys.Control:
                            // With nothing selected, a single new row is inserted; otherwise each
                            // selected record is copied. Both paths put focus on ma_ms.
                            DataRecord[] selectedRecords = GrdCtgt.GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (selectedRecords.Length == 0)
                                InsertRecord(() => NewRowCtGt(), GrdCtgt, "ma_ms");
                            else
                                CopyMultiRecord(selectedRecords, GrdCtgt, "ma_ms");
                            break;
                    }
                    CtgtRecordCount.Value = GrdCtgt.Records.Count;
                    break;
                case Key.F8:
                    if (!IsInEditMode.Value || !ChkSuanhieu_hdthue.IsChecked.Value)
                        return;
                    Record[] selectedRecordsF8 = GrdCtgt.GetSelectedRecords();
                    if (selectedRecordsF8.Length == 0)
                    {
                        // Both prompts default to No, so pressing Enter cancels the delete; the
                        // text depends on whether rows are selected.
                        if (ExMessageBox.Show(635, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    else
                    {
                        if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    DataRecord activeRecord = GrdCtgt.ActiveRecord as DataRecord;
                    // When no record is active, the first selected record is used, so the checks
                    // below still have a row to work with.
                    if (activeRecord == null && selectedRecordsF8.Length != 0) activeRecord = selectedRecordsF8[0] as DataRecord;
                    if (activeRecord != null) // Nếu xóa được dòng
                    {
                        int currentIndex = 0;
                        int newActiveIndex = 0;
                        Cell currentCell = GrdCtgt.ActiveCell; // lưu cell hiện tại lại

                        if (activeRecord.Index == 0) // Nếu là dòng đầu tiên
                        {
                            // Nếu đó là dòng duy nhất còn lại
                            if (GrdCtgt.Records.Count == 1)
                            {
                                GrdCtgt_AddNewRecord(null, null); // Thêm mới 1 dòng
                                CtgtRecordCount.Value = GrdCtgt.Records.Count;
                            }
                        }
                        else
                            if (activeRecord.Index == GrdCtgt.Records.Count - 1) // Nếu là dòng cuối
                                currentIndex = activeRecord.Index - 1; // di chuyển tới dòng trên

                        // Holds the active column's index, or 0 when no cell is active; rows are
                        // deleted only when this value is zero or more.
                        newActiveIndex = GrdCtgt.ActiveCell == null ? 0 : GrdCtgt.ActiveCell.Field.Index; // lấy cột hiện tại

                        // Pending cell edits are discarded first, so an uncommitted value is not
                        // written back into a row that is about to be removed.
                        GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (newActiveIndex >= 0)
                        {
                            // With no selection, only the active row's DataRow is removed;
                            // otherwise every selected row is removed and the active row is not
                            // used.
                            if (selectedRecordsF8.Length == 0)
                                StartUpTrans.DsTrans.Tables[2].Rows.Remove((activeRecord.DataItem as DataRowView).Row); //xoá dòng hiện tại
                            else
                            {
                                foreach (DataRecord dr in selectedRecordsF8)
                                    StartUpTrans.DsTrans.Tables[2].Rows.Remove((dr.DataItem as DataRowView).Row);
                            }
                            // Commits all pending changes in the detail table, including edits on
                            // the rows that remain.
                            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                            if (GrdCtgt.Records.Count > 0)
                            {
                                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                            }
                            // The totals are taken only over rows that pass the view's current
                            // RowFilter. For example, remaining t_thue_nt values 100 and 50 give
                            // 150. If no row matches, Compute returns DBNull.
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = StartUpTrans.DsTrans.Tables[2].Compute("sum(t_thue_nt)", StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = StartUpTrans.DsTrans.Tables[2].Compute("sum(t_thue)", StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter);
                            CtgtRecordCount.Value = GrdCtgt.Records.Count;
                            Sum_ALL();
                        }
                    }
                    break;
            }
        }
        private void GrdCtgt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            // Ctrl+N is read from the live keyboard state, so either Ctrl key works.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (!ChkSuanhieu_hdthue.IsChecked.Value)
                    return;
                NewRowCtGt();
                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                CtgtRecordCount.Value = GrdCtgt.Records.Count;
            }
            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // The current cell edit is accepted before focus leaves the grid, so the typed
                // value reaches the data row before saving.
                GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                ToolBarButton btnSave = Toolbar.FindName("btnSave") as ToolBarButton;
                btnSave.Focus();
                // Marking the event handled stops the grid from also treating Tab as its own
                // navigation.
                e.Handled = true;
            }
        }
        #endregion

        private void ChkChiPhiCoThue_Click(object sender, RoutedEventArgs e)
        {
            // The flag is written only for Edit, Copy and View; under any other action the click
            // does not change cp_thue_ck.
            if (currActionTask.Equals(SmDefine.ActionTask.Edit) || currActionTask.Equals(SmDefine.ActionTask.Copy) || currActionTask.Equals(SmDefine.ActionTask.View))
            {
                if ((sender as CheckBox).IsChecked == true)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["cp_thue_ck"] = 1;
                }
                else
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["cp_thue_ck"] = 0;
                }
            }
        }
    }
}
