/*
 * Handles the events of a voucher form's detail grid GrdCt, and of a few header controls, while a
 * voucher is edited. The grid is bound to StartUpTrans.DsTrans.Tables[1], which holds the detail
 * lines; Tables[0] holds the header, and the header row is addressed both as DefaultView[0] and as
 * Rows[iRow]. Key handlers add, copy and remove lines, and after a removal SumFunction writes the
 * quantity and amount totals back into the header. Button handlers open pick dialogs that fill
 * Tables[1], then refresh stock through FuncTon13.Ton.UpdateTon13 and re-check whether txtMa_kho
 * may be edited. Most actions check IsInEditMode or IsEditMode first, and several also check
 * IsEInvoice, IsPXCLVT or tbl_AllowChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTra;
using static DalnoLio.DataExtensions;
using SmErrorLib;
using static JalroTra.Sys;
using LorlaNor;
using static InvtLib.FuncTon13;
using LordeVik;

using System.Windows;

using System.Windows.Controls;
using System.Data.SqlClient;

using System.Data;
using SmVoucherLib;
using SmDefine;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Insoctpxd
{
    public partial class FrmInsoctpxd : SmVoucherLib.FormTrans
    {
        #region Event


        /// <summary>
        /// Commits the grid edit, then queues focus onto the toolbar's btnSave at Background
        /// priority, so the move runs only after the grid has finished its own delete work.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));

            // Sends the user to tabHDDT to fill txtTy_gia_hd only when header sd_hddt_yn is "1",
            // M_ma_nt0 does not contain "VND", and the upper-cased ma_nt equals M_ma_nt0. For
            // example, ma_nt "usd" against M_ma_nt0 "USD" matches.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && !StartUpTrans.M_ma_nt0.Contains("VND") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == StartUpTrans.M_ma_nt0)
            {
                TabInfo.SelectedItem = tabHDDT;
                // The focus call is deferred so the newly selected tab's content exists before
                // txtTy_gia_hd is selected and focused.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    txtTy_gia_hd.SelectAll();
                    txtTy_gia_hd.Focus();
                }));
            }
        }

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Ctrl+N appends a line only while txtMa_sp is empty. NewRowCt adds the line at the
            // end, so the last record becomes active.
            if (Keyboard.IsKeyDown(Key.N) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (string.IsNullOrEmpty(txtMa_sp.Text.Trim()))
                {
                    NewRowCt();
                    GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];

                }
            }
          
            // Ctrl+Tab commits the current cell edit before leaving the grid for btnSave, so the
            // typed value is not lost.
            if (Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;

            // F4 and F8 are acted on at key-up, and neither works for an e-invoice voucher.
            if (IsEInvoice) return;

            switch (e.Key)
            {

                case Key.F4:
                    if (IsPXCLVT) return;
                    // When GrdLayout11 is shown, tbl_AllowChange "0" blocks adding lines; any
                    // other text lets F4 go on.
                    if (GrdLayout11.Visibility == Visibility.Visible)
                    {
                        if (tbl_AllowChange.Text == "0") return;
                        
                    }
                    // Falls back to the last record when none is active. A new line is added only
                    // when the current line already has ma_vt, so blank lines do not pile up.
                    if (GrdCt.ActiveRecord == null && GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                    var ddesd = GrdCt.ActiveRecord as DataRecord;
                    if (ddesd.Cells["ma_vt"].Value == null || ddesd.Cells["ma_vt"].Value.ToString() == "") return;
                    switch (Keyboard.Modifiers)
                    {

                        // Plain F4 appends a line and puts the cursor in its ma_vt cell.
                        case ModifierKeys.None:
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];

                            break;

                        // Ctrl+F4 with nothing selected inserts one blank line through
                        // InsertRecord. With a selection, CopyMultiRecord copies the selected
                        // records.
                        case ModifierKeys.Control:
                            var lrd = GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (lrd.Length == 0)
                                InsertRecord(() => { NewRowCt(); }, GrdCt, "ma_vt");
                            else
                                CopyMultiRecord(lrd, GrdCt, "ma_vt");

                            break;

                    }
                    break;

                case Key.F8:
                    if (IsPXCLVT) return;
                    if (GrdLayout11.Visibility == Visibility.Visible)
                    {
                        if (tbl_AllowChange.Text == "0") return;
                    }
                    // The confirmation text differs for the current line and for marked lines, and
                    // the default button is No, so Enter cancels the delete.
                    var selectedRecords = GrdCt.GetSelectedRecords();
                    if (selectedRecords.Length == 0)
                    {
                        if (ExMessageBox.Show(1070, "Có xoá dòng ghi hiện thời?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    else
                    {
                        if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    // The record used as the position anchor is the active record, or else the
                    // first selected record.
                    var rc = GrdCt.ActiveRecord as DataRecord;
                    if (rc == null && selectedRecords.Length > 0) rc = selectedRecords[0] as DataRecord;
                    if (rc != null)
                    {
                        // Column and row are captured before EndEditModeAndDiscardChanges, so the
                        // position can be restored once the rows are gone.
                        int col = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;
                        int row = rc.Index;
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                       

                        // If the captured field index is negative while rows are selected, the
                        // first cell's field index is used instead. Rows are removed only when col
                        // ends up non-negative.
                        if (col < 0 && selectedRecords.Length != 0 && rc.Cells.Count > 0)
                            col = rc.Cells[0].Field.Index;
                        if (col >= 0)
                        {
                            // Rows are taken out of the collection with Rows.Remove, not marked
                            // Deleted. AcceptChanges then commits the state of the lines that
                            // remain.
                            if (selectedRecords.Length == 0)
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove((rc.DataItem as DataRowView).Row);
                            else
                            {
                                foreach (DataRecord drc in selectedRecords)
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove((drc.DataItem as DataRowView).Row);
                            }
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            // The header totals for row iRow are rebuilt from the remaining lines
                            // whose stt_rec matches the header.
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_so_luong"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "so_luong", 0);
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt", 0);
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien", 0);
                            // When the grid becomes empty, is_change is cleared and
                            // GrdCt_AddNewRecord adds a fresh line, so the grid is not left empty.
                            if (GrdCt.Records.Count == 0)
                            {
                                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["is_change"] = DBNull.Value;
                                GrdCt_AddNewRecord(null, null);
                            }
                            // Reactivates the same index, clamped to the last record. For example,
                            // deleting row 4 of 5 leaves 4 records, so index 3 is activated.
                            if (GrdCt.Records.Count > 0) GrdCt.ActiveRecord = GrdCt.Records[row > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : row];
                        }
                    }

                    break;
            }

        }

        /// <summary>
        /// Sums a nullable decimal column over the rows whose stt_rec equals the header's stt_rec,
        /// skipping Deleted and Detached rows. Null cells are ignored and no matching rows give 0.
        /// For example, the values 2.5, null and 3 give 5.5; km is not read.
        /// </summary>
        Decimal SumFunction(DataTable datatable, string columnname, int km)
        {
            Decimal tong = 0;
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            object sum = (from b in datatable.AsEnumerable()
                          where b.RowState != DataRowState.Deleted && b.RowState != DataRowState.Detached && b.Field<string>("stt_rec") == stt_rec
                          select b.Field<decimal?>(columnname)).Sum();
            if (sum != null) Decimal.TryParse(sum.ToString(), out tong);
            return tong;
        }

        public override string GetLanguageString(string code, string language)
        {

            // The M_CL_MA_NT caption is blank unless Sys.Option.M_GIA_TB_NT is "1". In that case
            // it borrows the M_MA_NT text, and every other code goes straight to StartUp.
            if (code == "M_CL_MA_NT")
            {
                if (Sys.Option.M_GIA_TB_NT != "1") return "";
                return StartUp.GetLanguageString("M_MA_NT", language);
            }

            return StartUp.GetLanguageString(code, language);
        }

        private void txtt_tien_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateMoney_NT();
        }
        /// <summary>
        /// Cap nhap so tien quy doi theo tien nguyen te
        /// </summary>
        private void UpdateMoney_NT()
        {
            // Example: t_tien_nt 100 at ty_gia 23000 gives 2,300,000, rounded to M_ROUND. A zero
            // result is not written, so an existing t_tien stays unchanged.
            decimal ty_gia = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToDec();
            int suatien = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"], 0);
            decimal tien_nt1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"].ToDec();
            decimal tien1 = LorlaNor.SysFunc.Round(tien_nt1 * ty_gia, StartUpTrans.M_ROUND);
            if (tien1 != 0)
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien"] = tien1;
        }

        private void UpdateTonKho(DataRecord rec)
        {
            // Updates stock for the one grid record against the header row.
            InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        private void UpdateTonKho()
        {
            // Passing "1" makes the update run when M_TON_KHO13 is "1" or "2".
            UpdateTonKho("1");
        }

        public static void UpdateTonKho(string is_updateall)
        {
            // Recalculates stock for every visible detail line only when M_TON_KHO13 is "2" or
            // equals is_updateall. For example, option "0" does nothing for either argument.
            if (Sys.Option.M_TON_KHO13 == "2" || Sys.Option.M_TON_KHO13 == is_updateall)
                InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        public string[] getDVT_dmvt(string ma_vt)
        {
            // Returns [dvt, dvt_hai] from the first dmvt match. When nothing matches, both entries
            // stay null, and a null ma_vt is queried as an empty string.
            string[] strResult = new string[2];
            string strSQL = "SELECT * FROM dmvt WHERE ma_vt = @ma_vt";
            SqlCommand cmd = new SqlCommand(strSQL);
            cmd.Parameters.AddWithValue("@ma_vt", ma_vt ?? "");
            DataTable tableResult = Sql.ExcuteReader(cmd).Tables[0];
            if (tableResult.Rows.Count > 0)
            {
                strResult[0] = tableResult.Rows[0]["dvt"].ToString();
                strResult[1] = tableResult.Rows[0]["dvt_hai"].ToString();
            }
            return strResult;
        }

        private void FormMain_Closed(object sender, EventArgs e)
        {
            // Closing the form in the middle of an add or edit runs V_Huy so the pending action is
            // not left open.
            if (currActionTask != ActionTask.None && IsInEditMode != null && IsInEditMode.Value == true)
                V_Huy();
        }

        #endregion

        #region vl_temp


        private void btnChonpn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            if (IsEInvoice) return;
            if (IsPXCLVT) return;
            // The dialog is modal, so the grid refocus below runs only after it closes, once the
            // dialog may have filled the lines.
            FrmChonPnLoc frmChonPnLoc = new FrmChonPnLoc();
            frmChonPnLoc.ShowDialog();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Deferred to Background priority so the focus lands after the closed dialog gives
                // focus back.
                if (GrdCt.Records.Count > 0) GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["ma_vt"];
                GrdCt.Focus();
            }), DispatcherPriority.Background);
        }
        /// <summary>
        /// Takes quantities from sales orders in three steps. A filter dialog drives
        /// StartUp.GetDHB, then pairs already present in the lines are pre-marked in the result. If
        /// the second dialog is confirmed, all current lines are replaced by the chosen rows.
        /// </summary>
        private void LaySLDHB()
        {
            try
            {
                //lay dhb
                FrmInsoctpxdDHB frm = new FrmInsoctpxdDHB();
                
                if (frm.ShowDialog() != true)
                    return;

                FrmInsoctpxd_dhb frmDHB = new FrmInsoctpxd_dhb();
                DataTable dmDHB = StartUp.GetDHB(frm.txtMa_kh.Text.Trim(), frm.txtNgay_ct1.Value, frm.txtNgay_ct2.Value, frm.txtSo_ct.Text.Trim());
                // Works on a copy of the visible lines, so the pre-marking scan does not touch the
                // bound table.
                DataTable dt_ct = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
                dt_ct.DefaultView.Sort = "ma_hd_i,ma_vt";
                foreach (DataRow r in dmDHB.Rows)
                {
                    // Matches on trimmed ma_hd_i and ma_vt and totals so_luong. For example, two
                    // lines of 3 and 2 for the same pair give sl_px 5 with chon set to true.
                    var arrCt = dt_ct.DefaultView.Cast<DataRowView>().Where(x =>
                                        x["ma_hd_i"].ToString().Trim() == r["ma_hd_i"].ToString().Trim() &&
                                        x["ma_vt"].ToString().Trim() == r["ma_vt"].ToString().Trim()).ToArray();
                    if (!arrCt.Any()) continue;
                    r["sl_px"] = arrCt.Sum(x => x["so_luong"].ToDec());
                    r["chon"] = true;
                }

                dt_ct.Clear();
                dt_ct = null;

                frmDHB.GrdPx.DataSource = dmDHB.DefaultView;
                // Cancelling the second dialog leaves the existing lines untouched. Past this
                // point, every visible line is deleted and AcceptChanges removes it from the
                // table.
                if (frmDHB.ShowDialog() != true)
                    return;
                DataRowView[] arrCt1 = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(x => true).ToArray();
                foreach (DataRowView arr in arrCt1)
                {
                    arr.Delete();
                }
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                // nếu chưa nhập khách hàng
                if (txtMa_kh.Text.Trim() == "")
                {
                    // The customer is copied from the filter dialog only when empty. Calling the
                    // lost-focus handler directly runs the same follow-up it runs after manual
                    // entry.
                    txtMa_kh.Text = frm.txtMa_kh.Text.Trim(); txtMa_kh.SearchInit(); txtMa_kh.IsDataChanged = true;
                    txtMa_kh_PreviewLostFocus(null, null);
                }
                string stt_rec = drv["stt_rec"].ToString();
                int stt_rec0 = 0;
                int r_stt_rec0 = 0;
                // Numbering continues after the largest stt_rec0 left for this voucher. For
                // example, a maximum that parses to 3 gives the first new line stt_rec0 formatted
                // from 4. Max compares strings, so it follows numeric order only for values of
                // equal width.
                var d1 = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                    .Where(b => b.RowState != DataRowState.Deleted && b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec)
                    .Select(x => x.Field<string>("stt_rec0")).Max();
                if (d1 != null) int.TryParse(d1.ToString(), out r_stt_rec0);
                stt_rec0 = r_stt_rec0;

                // Each chosen order row becomes one line. Its quantity comes from sl_px, its
                // source keys are kept in stt_rec_dhb, stt_rec0_dhb and key_hdb, and tk_vt fills
                // both tk_vt and tk_vt_dmvt.
                foreach (DataRowView drc in frmDHB.SelectedRows)
                {


                    stt_rec0 += 1;
                    DataRow r = StartUpTrans.DsTrans.Tables[1].NewRow();
                    r["stt_rec"] = stt_rec;
                    r["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, stt_rec0);
                    r["ma_kho_i"] = drc["ma_kho"];
                    r["ma_vt"] = drc["ma_vt"];
                    r["lot_nbr"] = drc["lot_nbr"];
                    r["han_sd_lot"] = drc["han_sd_lot"];
                    r["ma_vv_i"] = drc["ma_vv_i"];
                    r["ma_hdm_i"] = drc["ma_hdm_i"];
                    r["ma_td_i"] = drc["ma_td_i"];
                    r["ma_td2_i"] = drc["ma_td2_i"];
                    r["ma_td3_i"] = drc["ma_td3_i"];
                    r["so_luong"] = drc["sl_px"];
                    r["dvt"] = drc["dvt"];
                    r["ten_vt"] = drc["ten_vt"];
                    r["ten_vt2"] = drc["ten_vt2"];

                    r["stt_rec_dhb"] = drc["stt_rec"];
                    r["stt_rec0_dhb"] = drc["stt_rec0"];
                    r["ma_hd_i"] = drc["ma_hd_i"];

                    r["key_hdb"] = drc["stt_rec"];
                    r["gia_ton"] = drc["gia_ton"];
                    r["tk_vt"] = drc["tk_vt"];
                    r["tk_vt_dmvt"] = drc["tk_vt"];
                    r["vt_ton_kho"] = drc["vt_ton_kho"];
                    r["chi_co_kho_nay"] = drc["chi_co_kho_nay"];

                    r["dmvt_dvt"] = drc["dmvt_dvt"];
                    r["dmvt_dvt_hai"] = drc["dmvt_dvt_hai"];
                    
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(r);
                }

                
                
            }
            catch (Exception ex)
            {
                // Any exception is only logged. Lines already deleted or added before the failure
                // stay as they are.
                ErrorLog.CatchMessage(ex);
            }

        }
        private void btnChondhb_Click(object sender, RoutedEventArgs e)
        {

            if (!IsEditMode) return;
            // Sales-order pick is offered only in edit mode and when txtma_gd is "1".
            if (txtma_gd.Text.Trim() != "1") return;
            LaySLDHB();

        }
        private void btnDM_Click(object sender, RoutedEventArgs e)
        {

            if (!IsEditMode) return;
            if (IsPXCLVT) return;

            codmnvlLoc frmDM = new codmnvlLoc();
            // A blank tbl_AllowChange is passed as 0.
            if (tbl_AllowChange.Text.Trim() != string.Empty)
                frmDM.txt_xtdm.Value = tbl_AllowChange.Text.Trim();
            else
                frmDM.txt_xtdm.Value = 0;
            // The dialog gets the first line's ma_vt, or "" when the grid has no records, together
            // with the record count.
            if (GrdCt.Records.Count > 0)  //Kiểm tra bản ghi trong grid ko có dòng New Record 
                frmDM._CheckMaVT = (GrdCt.Records[0] as DataRecord).Cells["ma_vt"].Value.ToString().Trim();
            else
                frmDM._CheckMaVT = "";

            frmDM._ChangeMat = tbl_AllowChange.Text.Trim();
            frmDM.isNull = GrdCt.Records.Count;
            frmDM.ShowDialog();
            // After the dialog, focus goes back to the grid when isClose is set, and otherwise to
            // the product quantity box. Stock, the warehouse lock and allowChange are then
            // refreshed from the new lines.
            if (frmDM.isClose )
                GrdCt.Focus();
            else txtso_luongSP.Focus();
            UpdateTonKho();

            CheckReadonlyMa_kho();
            allowChange = tbl_AllowChange.Text.Trim();

        }
        private void txtso_luongSP_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs only when focus has left txtso_luongSP entirely. Each line's so_luong becomes
            // sl_dm × nValue, rounded to M_ROUND_SL; for example, 0.25 × 40 gives 10.
            if (IsEditMode && !txtso_luongSP.IsFocusWithin)
            {
                Record rdsd = GrdCt.ActiveRecord;
                if (GrdCt.Records.Count > 0 && GrdCt.ActiveRecord == null) GrdCt.ActiveRecord = GrdCt.Records[0];
                for (int j = 0; j < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; j++)
                {
                    decimal slsp = 0;
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[1].DefaultView[j]["sl_dm"].ToString(), out slsp);
                    StartUpTrans.DsTrans.Tables[1].DefaultView[j]["so_luong"] = LorlaNor.SysFunc.Round(slsp * txtso_luongSP.nValue, Var.M_ROUND_SL);
                    // Calls GrdCt_PreviewEditModeEnded for each so_luong cell as if the user had
                    // edited it, so the handler also runs for the changed quantity. View index j
                    // is taken to match GrdCt.Records[j].
                    Cell cell = (GrdCt.Records[j] as DataRecord).Cells["so_luong"];
                    GrdCt_PreviewEditModeEnded(GrdCt, new Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs(cell, CellValuePresenter.FromCell(cell).Editor, true));
                }
                // Puts back the record that was active before the loop changed activation.
                GrdCt.ActiveRecord = rdsd;
            }


        }

        private void Sum_ALL()
        {
            // DataTable.Compute with the view's RowFilter makes the totals match the visible
            // lines. Compute yields DBNull when no row matches.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
        }

        private void CheckReadonlyMa_kho()
        {
            // The header warehouse stays editable and reachable by Tab only while some line lacks
            // ma_kho_i. With no lines at all it becomes read-only.
            if ((from x in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                 where x["ma_kho_i"].ToString().Trim() == ""
                 select x).Any())
            {
                txtMa_kho.IsReadOnly = false;
                txtMa_kho.IsTabStop = true;
            }
            else
            {
                txtMa_kho.IsReadOnly = true;
                txtMa_kho.IsTabStop = false;
            }

        }
        #endregion

        #region Base

        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.Up:
                    // Ctrl+Up and Ctrl+Down move the active line through MoveUp and MoveDown.
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp((DataRecord)GrdCt.ActiveRecord);
                    break;

                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown((DataRecord)GrdCt.ActiveRecord);
                    break;
            }
        }




        private void GrdCt_CellActivating(object sender, CellActivatingEventArgs e)
        {
            // With tbl_AllowChange "1", ma_vt becomes editable on cell activation, and nothing
            // here turns it back off.
            if (tbl_AllowChange.Text.Trim() == "1")
                GrdCt.FieldLayouts[0].Fields["ma_vt"].Settings.AllowEdit = true;
        }

        private void txtMa_kho_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CheckReadonlyMa_kho();
        }

        private void GrdCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            string strName = e.Cell.Field.Name;
            switch (strName)
            {
                // Only a ma_vt edit is sent on to the preview handler once editing ends.
                case "ma_vt":
                    GrdCt_PreviewEditModeEnded(sender, e);
                    break;
            }
        }
        private void txthd_tenkhonhap_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving txthd_tenkhonhap moves focus on to btnSave once pending dispatcher work has
            // run.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));
        }

        #endregion

        private void txthd_tenkhoxuat_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice || !IsEditMode) return;
            // Prefills only an empty box, in edit mode, for a non-e-invoice voucher, and only when
            // a line exists to supply the warehouse.
            if (!string.IsNullOrEmpty(txthd_tenkhoxuat.Text.Trim())) return;
            string ma_kho = "";
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) return;
            ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0].Row["ma_kho_i"].ToString();
            SqlCommand cmd = new SqlCommand("SELECT * FROM dmkho WHERE ma_kho = @ma_kho");
            cmd.Parameters.AddWithValue("@ma_kho", ma_kho);
            DataTable dataTable = Sql.ExcuteReader(cmd).Tables[0];
            if (dataTable.Rows.Count == 0) return;
            string diachi = dataTable.Rows[0]["dia_chi"].ToString().Trim();
            // The warehouse address is used when set. Otherwise ten_kho is used when
            // StartupBase.IsVie is set, and ten_kho2 when it is not.
            if (diachi == "") diachi = StartupBase.IsVie ? dataTable.Rows[0]["ten_kho"].ToString() : dataTable.Rows[0]["ten_kho2"].ToString();
            txthd_tenkhoxuat.Text = diachi;
        }
    }
}
