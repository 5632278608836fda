/*
 * Handles the voucher's detail grid (GrdCt) for a header/detail voucher held in
 * StartUpTrans.DsTrans, where Tables[0] is the header and Tables[1] holds the detail lines tied to
 * it by stt_rec. NewRowCt is the single place new detail rows are built; the F4, Ctrl+F4, Ctrl+N
 * and F8 paths all call it. Those paths also move the active record and cell afterwards. Deleting
 * rows with F8 removes them from Tables[1], commits the table and recomputes totals through
 * Sum_ALL. Most handlers act only while IsInEditMode is true.
 */
using InvtLib;
using DalnoLio;
using static SmVcLib4.StartUpTrans;
using SmVcLib4;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LorlaNor;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter;
using SysLib;
using ArapLib;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;

namespace INSOCTPN4
{
    public partial class FrmINSOCTPN4 : FormTrans
    {
        /// <summary>
        /// Does nothing when the header view is empty. Otherwise it reads the first header row's
        /// currency, ma_nt, to set which grid fields are visible and to fill Voucher_Ma_nt0.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                // The du13 data is reloaded on every edit-mode end except the one raised by the
                // save button.
                if (!menuItemName.Equals("btnSave"))
                    loaddataDu13();

                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // Value is a flag that is true only when the voucher currency equals the base
                // currency StartupBase.M_MA_NT0.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
            }
        }
        /// <summary>
        /// Builds one detail row linked to the current header's stt_rec and numbers it one past the
        /// highest existing line number. It carries the warehouse over from the last grid line and
        /// zeroes the quantity and amount fields. If any step throws, the error is logged and no
        /// row is added.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                System.Data.DataRow dr = StartUpTrans.DsTrans.Tables[1].NewRow();
                dr["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                int stt_rec0 = 0;
                int vTmp = 0;
                string ma_kho_i = "";
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    // Max compares strings, not numbers. It gives the numeric maximum only when
                    // all values share one width: "009" sorts below "010", but "9" sorts above
                    // "10". Max returns null when no detail row belongs to this header.
                    string stt_rec0cu = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                      .Where(p => p.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
                      .Max(x => x.Field<string>("stt_rec0"));

                    // A null or unparseable maximum leaves vTmp at 0, so the first line becomes
                    // number 1.
                    if (stt_rec0cu != null) int.TryParse(stt_rec0cu.ToString(), out vTmp);

                    ma_kho_i = StartUpTrans.DsTrans.Tables[1].DefaultView[GrdCt.Records.Count - 1]["ma_kho_i"].ToString();
                }
                stt_rec0 = vTmp;
                stt_rec0++;

                // Worked example: if the highest existing value is "004", vTmp is 4 and stt_rec0
                // is 5. That number is then formatted with the system variable M_FORMAT_stt_rec0.
                dr["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), stt_rec0);
                dr["ma_ct"] = StartupBase.Ma_ct;
                // The line date falls back to today's date when txtNgay_ct has no value.
                dr["ngay_ct"] = (txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date);
                dr["ma_kho_i"] = ma_kho_i;
                dr["km_ck"] = 0;
                dr["so_luong"] = 0;
                dr["gia_nt2"] = 0;
                dr["tien_nt2"] = 0;
                dr["tl_ck"] = 0;
                dr["ck_nt"] = 0;
                dr["gia_nt"] = 0;
                dr["tien_nt"] = 0;
                dr["gia2"] = 0;
                dr["tien2"] = 0;
                dr["gia"] = 0;
                dr["tien"] = 0;
                dr["ck"] = 0;
                dr["ton13"] = 0;
                // Unlike the other quantity fields, the second-unit stock is left null rather than
                // zero.
                dr["ton13_dvt_hai"] = DBNull.Value;
                LoadDmfixDmkho(dr, "ma_kho_i");
                // This runs before Rows.Add, so the detail view passed in does not yet contain the
                // new row.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, dr, 1);

                StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCt();
            // Always reports success after appending the row.
            return true;
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // After a deletion, focus moves to the tax account box when M_MUTI_TAX_HDDT is "1",
            // and to the tax code box otherwise.
            if (StartUp.M_MUTI_TAX_HDDT == "1") txtTk_thue_co.IsFocus = true;
            else txtMa_thue.IsFocus = true;
        }
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Grid shortcuts are ignored outside edit mode and for e-invoice vouchers.
            if (IsEInvoice) return;

            switch (e.Key)
            {
                case Key.F4:
                    DataRecord ac = GrdCt.ActiveRecord as DataRecord;
                    // F4 acts only when the active line already has a material code, ma_vt.
                    if (ac == null || ac.Cells["ma_vt"].Value == null || ac.Cells["ma_vt"].Value.ToString() == "") return;
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            // Plain F4 appends a line and puts the cursor on its ma_vt cell.
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                            break;
                        case ModifierKeys.Control:
                            var arrRecords = ((BasicGridView)GrdCt).GetSelectedRecords().Cast<DataRecord>().ToArray();
                            // Ctrl+F4 with nothing selected inserts a fresh line built by
                            // NewRowCt. With a selection, it copies the selected lines instead.
                            if (arrRecords.Length == 0) InsertRecord(() => NewRowCt(), GrdCt, "ma_vt");
                            else CopyMultiRecord(arrRecords, GrdCt, "ma_vt");
                            break;
                    }
                    break;
                case Key.F5:
                    Button_Click(null, null);
                    break;
                case Key.F8:
                    var arrRecordsF8 = ((BasicGridView)GrdCt).GetSelectedRecords();
                    // The confirmation text depends on whether lines are selected. Both prompts
                    // default to No, and answering No aborts the delete.
                    if (arrRecordsF8.Length == 0)
                    {
                        if (ExMessageBox.Show(1525, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    else
                    {
                        if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    DataRecord drr = GrdCt.ActiveRecord as DataRecord;

                    // With no active record, the first selected record is used to pick where the
                    // cursor lands afterwards.
                    if (drr == null && arrRecordsF8.Length != 0) drr = arrRecordsF8[0] as DataRecord;

                    if (drr != null)
                    {
                        int iIndex = 0;
                        int iFieldIndex = 0;
                        Cell cl = GrdCt.ActiveCell;
                        // iIndex is the record to reactivate after the delete and starts at 0.
                        // Deleting the last of several lines moves it back one; for example, with
                        // 5 lines, deleting index 4 gives iIndex 3. Deleting the only line first
                        // appends a blank one, so the grid keeps a line.
                        if (drr.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null, null);
                        }
                        else if (drr.Index == GrdCt.Records.Count - 1)
                            iIndex = drr.Index - 1;
                        iFieldIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                        // Pending cell edits are discarded before rows are removed, so the grid is
                        // not left editing a removed row.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (iFieldIndex < 0)
                            return;
                        // Each row is taken from its record's own data item, whatever the view's
                        // order.
                        if (arrRecordsF8.Length == 0)
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((drr.DataItem as System.Data.DataRowView).Row);
                        else
                        {
                            // All rows are collected before any is removed.
                            List<System.Data.DataRow> rowsToRemove = new List<System.Data.DataRow>();
                            foreach (DataRecord dRow in arrRecordsF8)
                                rowsToRemove.Add((dRow.DataItem as System.Data.DataRowView).Row);
                            foreach (System.Data.DataRow row in rowsToRemove)
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                        }

                        // AcceptChanges commits every pending change in Tables[1], not just the
                        // removals.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                        if (GrdCt.Records.Count > 0)
                            GrdCt.ActiveRecord = GrdCt.Records[iIndex > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : iIndex];
                        // Totals are recomputed from the remaining lines.
                        Sum_ALL();
                    }
                    break;
            }
        }

        private void GrdCt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Ctrl+N reads the live keyboard state and appends a line like plain F4, but without
            // the ma_vt or e-invoice checks.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
            }
        }

        private void GrdCt_EditModeStarted(object sender, EditModeStartedEventArgs e)
        {

        }

        private void GrdCt_EditModeStarting(object sender, EditModeStartingEventArgs e)
        {
            try
            {
                if (!IsInEditMode.Value) return;
                DataRecord drs = e.Cell.Record;
                System.Data.DataRowView dr = drs.DataItem as System.Data.DataRowView;
                // Field-specific handling runs only while editing a row that is not deleted and
                // has an active cell.
                if (IsEditMode && (GrdCt.ActiveCell != null && dr.Row.RowState != DataRowState.Deleted))
                    switch (e.Cell.Field.Name)
                    {
                        case "tk_tl":
                            break;
                        case "tk_gv":
                            break;
                    }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}
