/*
 * Handles the detail grid GrdCt and the end of form editing for a voucher whose header is table 0
 * and whose detail lines are table 1 of StartUpTrans.DsTrans. NewRowCt builds each new detail row:
 * it links the row to the first header row, numbers it one past the highest stt_rec0, zeroes its
 * amounts and appends it. The key handlers use it to add rows (F4, Ctrl+N) and to delete rows
 * (F8). F5 loads rows from StartUp.GetINSOCTPNF_PN into the FrmINSOCTPNF_PN dialog, copies the
 * chosen row's prices into the line and recalculates its amounts and the voucher totals through
 * Sum_ALL. The key handlers do nothing unless IsInEditMode is true, and they all work on the
 * grid's active record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Input;
using Infragistics.Windows.Themes;
using DalnoLio;
using DalnoLio.ControlLib;
using static DalnoLio.Sys;
using SmDefine;
using LorlaNor;
using SmVcLib4;

namespace INSOCTPNF
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPNF.xaml
    /// </summary>
    public partial class FrmINSOCTPNF : FormTrans
    {
        #region Form events

        /// <summary>
        /// Runs when the form leaves edit mode. It does nothing at all when the header view is
        /// empty, because every step reads the first header row's ma_nt.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                // The reload through loaddataDu13 is skipped only when editing ended through
                // btnSave; every other menu item triggers it.
                if (!menuItemName.Equals("btnSave"))
                    loaddataDu13();
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // Value becomes a flag, true only when the voucher currency equals the base
                // currency M_MA_NT0.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
            }

        }

        #endregion
        #region Process
        /// <summary>
        /// Creates one detail row and appends it to table 1, so the grid shows it as its last
        /// record; callers rely on this when they then activate Records[Count - 1].
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow row = StartUpTrans.DsTrans.Tables[1].NewRow();
                // Needs at least one header row in the default view; without one this throws and
                // the catch below logs the error and adds no row.
                row["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
               int so_ctu0 = 0, max_so_ctu0 = 0;
               String ma_kho_i = "";
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        // Takes the highest stt_rec0 among the lines of the current header,
                        // compared as text rather than as numbers. Max returns null when no line
                        // matches, and the count then stays 0.
                        var max = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Select(x => x.Field<String>("stt_rec0")).Max();
                        // A missing or non-numeric maximum leaves max_so_ctu0 at 0, so the new
                        // line is numbered 1.
                        if (max != null) { Int32.TryParse(max.ToString(), out max_so_ctu0); }
                        // Copies the warehouse of the grid's last record, so the view must hold at
                        // least as many rows as the grid has records. Its index comes from the
                        // grid count but the value is read from the table's default view.
                        ma_kho_i = StartUpTrans.DsTrans.Tables[1].DefaultView[GrdCt.Records.Count - 1]["ma_kho_i"].ToString();
                    }                  
                    so_ctu0 = max_so_ctu0;                  
                    so_ctu0++;
                // Example: a highest stt_rec0 of "3" gives so_ctu0 = 4, which is written through
                // the M_FORMAT_stt_rec0 format string from the system variables.
                row["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), so_ctu0);
                row["ma_ct"] =  StartupBase.Ma_ct;
                // Falls back to today's date when the voucher date box is empty.
                row["ngay_ct"] = this.txtNgay_ct.Value == null ? DateTime.Now.Date : this.txtNgay_ct.dValue.Date;
                row["ma_kho_i"] = ma_kho_i;
                row["km_ck"] = 0;
                row["so_luong"] =0;
                row["gia_nt2"] =0;
                row["tien_nt2"] = 0;
                row["tl_ck"] = 0;
                row["ck_nt"] = 0;
                row["gia_nt"] =0;
                row["tien_nt"] =0;
                row["gia2"] = 0;
                row["tien2"] = 0;
                row["gia"] = 0;
                row["tien"] = 0;
                row["ck"] = 0;
                row["ton13"] = 0;
                // Unlike the other quantity and amount columns, this one starts as DBNull rather
                // than 0.
                row["ton13_dvt_hai"] = DBNull.Value;
                // Both helper calls get the row while it is still detached, before Rows.Add, so
                // whatever they set is already in place when the grid first shows the line.
                LoadDmfixDmkho(row, "ma_kho_i");                             
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, row, 1);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(row);
                
            }
            catch (Exception ex)
            {
                // Any failure while building the row is only logged, so the grid keeps its
                // previous records.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }


        #endregion
        #region GrdCt events



        /// <summary>
        /// Always reports success. F8 also calls it with null arguments, so it must not read sender
        /// or e.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            NewRowCt();
            return true;
        }

        /// <summary>
        /// After a delete, focus moves to the tax account box when M_MUTI_TAX_HDDT is "1", and to
        /// the tax code box otherwise.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            if (StartUp.M_MUTI_TAX_HDDT == "1")
                txtTk_thue_co.IsFocus = true;
            else
                txtMa_thue.IsFocus = true;

        }

        #region  Xử lý khi nhấn phím để focus đến hóa đơn mua hàng
        /// <summary>
        /// Handles detail keys on key release: F4 adds or copies lines, F5 picks prices for the
        /// current item, and F8 deletes lines.
        /// </summary>
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.F4:
                    DataRecord record = GrdCt.ActiveRecord as DataRecord;
                    // F4 works only when the active record already has a non-empty ma_vt, so an
                    // unfilled line cannot be followed by another.
                    if (record != null && record.Cells["ma_vt"].Value != null && record.Cells["ma_vt"].Value.ToString() != "")
                    {
                        switch (Keyboard.Modifiers)
                        {
                            // A plain F4 appends a line and puts the cursor in its ma_vt cell.
                            case ModifierKeys.None:
                                NewRowCt();
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                                GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                                break;
                            case ModifierKeys.Control:
                                // Ctrl+F4 with no selected records inserts a new line through
                                // InsertRecord, using NewRowCt as the row builder. With a
                                // selection it hands the selected records to CopyMultiRecord
                                // instead.
                                var selRecords = ((BasicGridView)GrdCt).GetSelectedRecords().Cast<DataRecord>().ToArray();
                                if (selRecords.Length == 0)
                                    InsertRecord(() => { NewRowCt(); }, GrdCt, "ma_vt");
                                else
                                    CopyMultiRecord(selRecords, GrdCt, "ma_vt");
                                break;

                        }
                    }


                    break;
                case Key.F5:
                    if (GrdCt.ActiveRecord == null)
                        return;

                    DataRecord dr2 = GrdCt.ActiveRecord as DataRecord;
                    // Commits the pending cell edit first, so that the cell values read below
                    // include what the user just typed.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    var cellPreSenter = CellValuePresenter.FromCell(dr2.Cells["ma_vt"]);
                    if (cellPreSenter == null) return;
                    var editor = cellPreSenter.Editor as ControlHostEditor;
                    if (editor == null) return;
                    // The item code is checked through the autocomplete control hosted in the
                    // ma_vt editor, not through the cell value.
                    AutoCompleteTextBox uct = ControlFunction.GetAutoCompleteControl(editor);
                    if (string.IsNullOrEmpty(uct.Text.Trim()))
                    {
                        ExMessageBox.Show(1510, "Chưa nhập mã vật tư!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        if (uct == null) return;
                        // The lookup runs only when CheckLostFocus accepts the typed code;
                        // otherwise message 1520 is shown.
                        if (uct.CheckLostFocus())
                        {
                            string ma_vt = dr2.Cells["ma_vt"].Value.ToString();
                            // The item name comes from ten_vt when the language M_LAN is "V" and
                            // from ten_vt2 otherwise.
                            string ten_vt = StartupBase.M_LAN.Equals("V") ? dr2.Cells["ten_vt"].Value.ToString() : dr2.Cells["ten_vt2"].Value.ToString();
                            string ma_kho_i = dr2.Cells["ma_kho_i"].Value.ToString();
                            string ma_kh = txtMa_kh.Text.ToString().Trim();
                            // The date is passed as a yyyyMMdd string, or as an empty string when
                            // the date box is empty.
                            String ngay_ct = String.IsNullOrEmpty(this.txtNgay_ct.Text.ToString()) ? "" : String.Format("{0:yyyyMMdd}", this.txtNgay_ct.Value);
                            string lot_nbr = "";
                            // lot_nbr is sent only if the grid layout has that field; otherwise an
                            // empty lot is passed.
                            if (dr2.DataPresenter.FieldLayouts[0].Fields.Any(x => x.Name == "lot_nbr"))
                                lot_nbr = dr2.Cells["lot_nbr"].Value.ToString().Trim();
                            DataTable dt = StartUp.GetINSOCTPNF_PN(ma_vt, ma_kho_i, ma_kh, ngay_ct, lot_nbr);
                            if (dt.Rows.Count > 0)
                            {
                                // The dialog is modal, so the chosen row is read only after it
                                // closes. When drvFrmINSOCTPNF_PN is null the line is left
                                // unchanged.
                                FrmINSOCTPNF_PN child = new FrmINSOCTPNF_PN(dt, ten_vt);
                                child.ShowDialog();
                                int ActiveRecordIndex = 0;
                                ActiveRecordIndex = GrdCt.ActiveRecord.Index;
                                DataRowView drvINSOCTPNF_SUA = dr2.DataItem as DataRowView;
                                DataRowView drvFrmINSOCTPNF_PN = child.drvFrmINSOCTPNF_PN;
                                decimal ty_giacha = txtTy_gia.nValue;
                                if (drvFrmINSOCTPNF_PN != null)
                                {
                                    string ma_nt_PNF_SUA = cbMa_nt.Text;
                                    string ma_nt_PN = drvFrmINSOCTPNF_PN["ma_nt"].ToString();
                                    // Picks one of four price mappings, depending on whether the
                                    // voucher currency (cbMa_nt) matches the chosen row's ma_nt
                                    // and whether the voucher currency is the base currency.
                                    if (ma_nt_PNF_SUA.Equals(ma_nt_PN))
                                    {
                                        // In a base-currency voucher, the foreign-currency price
                                        // columns get the same values as the base price columns
                                        // gia2 and gia.
                                        if (ma_nt_PNF_SUA.Equals(StartupBase.M_MA_NT0))
                                        {
                                            drvINSOCTPNF_SUA["gia_nt2"] = drvFrmINSOCTPNF_PN["gia2"];
                                            drvINSOCTPNF_SUA["gia_nt"] = drvFrmINSOCTPNF_PN["gia"];
                                            drvINSOCTPNF_SUA["gia2"] = drvFrmINSOCTPNF_PN["gia2"];
                                            drvINSOCTPNF_SUA["gia"] = drvFrmINSOCTPNF_PN["gia"];
                                        }
                                        else
                                        {
                                            drvINSOCTPNF_SUA["gia_nt2"] = drvFrmINSOCTPNF_PN["gia_nt2"];
                                            drvINSOCTPNF_SUA["gia_nt"] = drvFrmINSOCTPNF_PN["gia_nt"];
                                            // Here only gia2 is converted. Example: gia_nt2 = 10
                                            // at a rate of 23000 gives gia2 = 230000, rounded to
                                            // M_ROUND_GIA. gia is copied as it is.
                                            drvINSOCTPNF_SUA["gia2"] = SysFunc.Round(Convert.ToDecimal(drvFrmINSOCTPNF_PN["gia_nt2"].ToString()) * ty_giacha, StartUpTrans.M_ROUND_GIA);
                                            drvINSOCTPNF_SUA["gia"] = drvFrmINSOCTPNF_PN["gia"];

                                        }
                                    }
                                    else
                                    {
                                        // A base-currency voucher takes the chosen row's base
                                        // prices in both column sets, whatever currency that row
                                        // uses.
                                        if (ma_nt_PNF_SUA.Equals(StartupBase.M_MA_NT0))
                                        {
                                            drvINSOCTPNF_SUA["gia_nt2"] = drvFrmINSOCTPNF_PN["gia2"];
                                            drvINSOCTPNF_SUA["gia_nt"] = drvFrmINSOCTPNF_PN["gia"];
                                            drvINSOCTPNF_SUA["gia2"] = drvFrmINSOCTPNF_PN["gia2"];
                                            drvINSOCTPNF_SUA["gia"] = drvFrmINSOCTPNF_PN["gia"];
                                        }
                                        else
                                        {
                                            // Converts base prices into the voucher currency by
                                            // dividing by the rate. Example: gia2 = 230000 at a
                                            // rate of 23000 gives gia_nt2 = 10, rounded to
                                            // M_ROUND_GIA_NT.
                                            drvINSOCTPNF_SUA["gia_nt2"] = SysFunc.Round(Convert.ToDecimal(drvFrmINSOCTPNF_PN["gia2"]) / txtTy_gia.nValue, StartUpTrans.M_ROUND_GIA_NT);
                                            drvINSOCTPNF_SUA["gia2"] = drvFrmINSOCTPNF_PN["gia2"];
                                            drvINSOCTPNF_SUA["gia_nt"] = SysFunc.Round(Convert.ToDecimal(drvFrmINSOCTPNF_PN["gia"]) / txtTy_gia.nValue, StartUpTrans.M_ROUND_GIA_NT);
                                            drvINSOCTPNF_SUA["gia"] = drvFrmINSOCTPNF_PN["gia"];
                                        }
                                    }

                                    // Stores the chosen row's stt_rec and stt_rec0 on the line in
                                    // stt_rec_px and stt_rec0px.
                                    drvINSOCTPNF_SUA["stt_rec_px"] = drvFrmINSOCTPNF_PN["stt_rec"];
                                    drvINSOCTPNF_SUA["stt_rec0px"] = drvFrmINSOCTPNF_PN["stt_rec0"];
                                    decimal gia_nt2 = 0;
                                    decimal gia_nt = 0;
                                    decimal gia2 = 0;
                                    decimal gia = 0;
                                    decimal tien_nt2 = 0;
                                    decimal tien_nt = 0;
                                    decimal tien2 = 0;
                                    decimal tien = 0;
                                    decimal so_luong = 0;
                                    gia_nt2 = drvINSOCTPNF_SUA["gia_nt2"].ToDec();
                                    gia_nt = drvINSOCTPNF_SUA["gia_nt"].ToDec();
                                    gia2 = drvINSOCTPNF_SUA["gia2"].ToDec();
                                    gia = drvINSOCTPNF_SUA["gia"].ToDec();
                                    so_luong = drvINSOCTPNF_SUA["so_luong"].ToDec();
                                    // Each amount is recalculated only when its price times
                                    // so_luong is non-zero and the header's sua_tien is not "1";
                                    // otherwise the stored amount is kept. Example: gia_nt2 = 10
                                    // and so_luong = 5 give tien_nt2 = 50, rounded to M_ROUND_NT.
                                    if (gia_nt2 * so_luong != 0 && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1")
                                    {
                                        tien_nt2 = SysFunc.Round(gia_nt2 * so_luong, StartUpTrans.M_ROUND_NT);
                                        drvINSOCTPNF_SUA["tien_nt2"] = tien_nt2;
                                    }
                                    if (gia_nt * so_luong != 0 && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1")
                                    {
                                        tien_nt = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                                        drvINSOCTPNF_SUA["tien_nt"] = tien_nt;
                                    }
                                    if (gia * so_luong != 0 && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1")
                                    {
                                        tien = SysFunc.Round(gia * so_luong, StartUpTrans.M_ROUND);
                                        drvINSOCTPNF_SUA["tien"] = tien;
                                    }
                                    // tien2 uses the tien_nt2 computed just above, so it is
                                    // updated only when that step ran in this same pass.
                                    if (tien_nt2 * ty_giacha != 0 && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1")
                                        drvINSOCTPNF_SUA["tien2"] = SysFunc.Round(tien_nt2 * ty_giacha, StartUpTrans.M_ROUND);
                                    // Recalculates the voucher totals from the changed line.
                                    Sum_ALL();
                                }

                            }
                            else
                            {
                                ExMessageBox.Show(1515, "Không có hóa đơn cho vật tư này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(1520, "Không có hóa đơn cho vật tư này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    break;

                case Key.F8:
                    // F8 deletes every selected record, or the active one when nothing is
                    // selected. The user must first confirm, and the default answer is No.
                    Record[] selRecords2 = ((BasicGridView)GrdCt).GetSelectedRecords();
                    if (selRecords2.Length == 0)
                    {
                        if (ExMessageBox.Show(1525, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    else
                    {
                        if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo,
                            MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;

                    }

                    // Deletes the active record, or the first selected record when none is active.
                    DataRecord record2 = GrdCt.ActiveRecord as DataRecord;
                    if (record2 == null && selRecords2.Length != 0)
                        record2 = selRecords2[0] as DataRecord;

                    if (record2 != null)
                    {
                        int index = 0;
                        int index2 = 0;

                        Cell cell = GrdCt.ActiveCell;
                        // If the only line is being deleted, a blank line is added first so the
                        // grid still has a record afterwards. Deleting the last line moves the
                        // cursor to the line above it; any other position moves it to the first
                        // line. Example: with 5 lines, deleting index 4 activates Records[3].
                        if (record2.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else if (record2.Index == GrdCt.Records.Count - 1)
                            index = record2.Index - 1;
                        index2 = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        // Discards any pending cell edit before the rows are removed.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (index2 < 0)
                            return;

                        // Each row is taken from its record's own data item, whatever the view's
                        // order.
                        if (selRecords2.Length == 0)
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((record2.DataItem as DataRowView).Row);
                        else
                        {
                            foreach (DataRecord r in selRecords2)
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove((r.DataItem as DataRowView).Row);
                        }
                        // Besides the removals, this also marks every remaining detail row as
                        // Unchanged.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        if (GrdCt.Records.Count > 0)
                            GrdCt.ActiveRecord = GrdCt.Records[index > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : index];
                        Sum_ALL();
                    }
                    break;
            }
        }

        /// <summary>
        /// Ctrl+N appends a line and focuses its ma_vt cell like plain F4, but without F4's check
        /// that the active line has an item code.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if (Keyboard.IsKeyDown(Key.N) &&
                     (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                      Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
            }
        }
        #endregion
        private void GrdCt_EditModeStarted(object sender, EditModeStartedEventArgs e)
        {

        }

        private void GrdCt_EditModeStarting(object sender, EditModeStartingEventArgs e)
        {

            try
            {


                if (!IsInEditMode.Value) return;
                // The cell's data item is expected to be a DataRowView. Any exception raised here
                // is logged by the catch below, and the edit is not cancelled.
                DataRecord record = e.Cell.Record;
                DataRowView drv = record.DataItem as DataRowView;

                if (this.IsEditMode && GrdCt.ActiveCell != null && drv.Row.RowState != DataRowState.Deleted)
                {
                    switch (e.Cell.Field.Name)
                    {
                        case "tk_tl":
                            {

                                break;
                            }
                        case "tk_gv":
                            {

                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);

            }
        }
        #endregion



    }

}
