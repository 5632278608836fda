/*
 * Runs the view, cancel, void and delete actions of a voucher form, plus the handlers that react
 * when warehouse, currency, rate, tax or edit-mode fields lose focus or change. All of them share
 * StartUpTrans.DsTrans: Tables[0] holds voucher headers and Tables[1] their detail lines. Both
 * DefaultViews are filtered to one stt_rec, so DefaultView[0] is the current voucher, and iRow is
 * its position in Tables[0]. currActionTask records the current mode. Delete and cancel read it to
 * choose a branch, and the value-changed handlers return early while it is View or Delete. Rate
 * changes flow through CalculateTyGia into the detail grid and then UpdateTotal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Helpers;
using JalroTra;
using JalroTra.ControlLib;
using SmVoucherLib;
using FrmLogin = INCTPXE.FrmLogin;

namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXV.xaml
    /// </summary>
    public partial class FrmINCTPXV : FormTrans
    {
        /// <summary>
        /// Opens a browse dialog over every voucher except header row 0, with their detail lines.
        /// If a record is active when the dialog closes, both tables are filtered to its stt_rec
        /// and the grid and labels are refreshed for its currency.
        /// </summary>
        private void V_Xem()
        {
            currActionTask = SmDefine.ActionTask.View;
            // The CommandInfo entry holds two parts separated by '|': the search part before it
            // and the retrieved fields after it. The language flag "V" picks the Vbrowse2 entry;
            // any other value picks Ebrowse2.
            string cSearch = StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[0] : StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[0];
            string cFieldRetrieved = StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[1] : StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[1];
            // A copy is taken so that removing row 0 for the browse list leaves the shared header
            // table untouched.
            DataTable dtM = StartUpTrans.DsTrans.Tables[0].Copy();
            dtM.Rows.RemoveAt(0);
            FormView frm = new FormView(JalroTra.StartupBase.SysObj, dtM.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, cSearch, cFieldRetrieved, "stt_rec");
            frm.frmBrw.Title = StartUp.M_Tilte;
            frm.ListFieldSum = "t_tien_nt;t_tien";
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frm.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            frm.frmBrw.LanguageID = "INCTPXV_6";
            frm.ShowDialog();
            if (frm.DataGrid.ActiveRecord != null)
            {
                int iSelectedRow = (frm.DataGrid.ActiveRecord as DataRecord).Index;
                if (iSelectedRow >= 0)
                {
                    DataRowView drvSelected = (frm.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView;
                    // One is added because dtM lacks row 0. For example, picking index 2 in dtM
                    // means row 3 in Tables[0].
                    iRow = dtM.Rows.IndexOf(drvSelected.Row) + 1;
                    string stt_rec = drvSelected["stt_rec"].ToString();
                    // Both views get the same filter so that DefaultView[0] of each table refers
                    // to the chosen voucher.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                }
            }
        }

        /// <summary>
        /// Abandons the current edit, add or copy. It leaves edit mode and resets the task to None
        /// at the end, so later handlers no longer treat the form as editing.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            isCancelVoucher = true;
            switch (currActionTask)
            {
                case SmDefine.ActionTask.Edit:
                    // The stt_rec is read before the restore below, which overwrites the header
                    // row.
                    string stt_rec_edit = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    // The edited detail lines are removed first. The Merge below then brings back
                    // the saved lines from DsVitual without the edited ones remaining beside them.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] rowsToDelete = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec_edit + "'");
                        foreach (DataRow rowToDelete in rowsToDelete) StartUpTrans.DsTrans.Tables[1].Rows.Remove(rowToDelete);
                    }
                    // Puts back the header values saved in DsVitual row 0 over the row at iRow.
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);

                    string doc_ids_edit = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                    Smdmdoc.Dmdoc.Clean(stt_rec_edit, doc_ids_edit);

                    SqlCommand sqlCommand_edit = new SqlCommand();
                    // isCancelVoucher was set true just above, so only isDanhSoCtbyFail decides
                    // whether the series counter is rolled back here.
                    if (isDanhSoCtbyFail && isCancelVoucher)
                    {
                        sqlCommand_edit.CommandText += " DECLARE @ngay_ct smalldatetime;";
                        sqlCommand_edit.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";
                        // The SQL steps so_ct and so_ct1 of the series back by one. If they end up
                        // equal, the series start date ngay_qs1 becomes the last-used date.
                        // Otherwise the newest ngay_ct in cthhd for that series is used, with
                        // ngay_qs1 as the fallback when none is found. Example: so_ct 15 and
                        // so_ct1 10 give 14, dated from cthhd.
                        sqlCommand_edit.CommandText += " SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
                        sqlCommand_edit.CommandText += " IF @so_ct = @so_ct1";
                        sqlCommand_edit.CommandText += "    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
                        sqlCommand_edit.CommandText += " ELSE";
                        sqlCommand_edit.CommandText += "    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";
                        sqlCommand_edit.CommandText += " UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
                        sqlCommand_edit.Parameters.AddWithValue("@ma_qs", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim());
                        JalroTra.Sql.ExcuteNonQuery(sqlCommand_edit);
                    }
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    break;
                case SmDefine.ActionTask.Add:
                case SmDefine.ActionTask.Copy:
                    // The task is still Add or Copy here, so Xoa_vc keeps it and DeleteVoucher
                    // sees a discarded new voucher. Passing 0 differs from the 1 that V_Xoa
                    // passes.
                    Xoa_vc(0);
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        // Returns to the row that was current before the add or copy started.
                        iRow = iOldRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                    break;
            }
            // Runs for every task, including None, using the series of whichever voucher is
            // current after the branch above.
            UpdateQSHD(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString(), IsNd51);
            so_ct_loc_pn = String.Empty;
            currActionTask = SmDefine.ActionTask.None;
        }

        /// <summary>
        /// Voids the current voucher. It first checks the invoice series and date, then requires a
        /// successful login. It sets status to 3, saves the header and detail lines, and posts a
        /// Delete on a background thread.
        /// </summary>
        private void V_HuyHD()
        {
            try
            {
                bool bIsError = false;
                if (C_QS != null && C_NgayHT != null)
                {
                    // The date is passed as yyyyMMdd. The user id goes through Convert.ToInt16, so
                    // an id above 32767 throws, and that is caught and logged below.
                    int iCheck = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), (int)Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                    // Result codes 1 and 2 each show their own message and stop the void; any
                    // other code lets it continue.
                    if (iCheck == 1)
                    {
                        ExMessageBox.Show(1320, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        bIsError = true;
                    }
                    else if (iCheck == 2)
                    {
                        ExMessageBox.Show(1325, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        bIsError = true;
                    }
                }
                if (!bIsError)
                {
                    FrmLogin frmLogin = new FrmLogin();
                    frmLogin.ShowDialog();
                    if (frmLogin.IsLogined == true)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;
                        // Clone copies only the schema, so the update receives exactly one row:
                        // the current header.
                        DataTable dtM = StartUpTrans.DsTrans.Tables[0].Clone();
                        dtM.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        if (!DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtM, "stt_rec;row_id"))
                        {
                            ExMessageBox.Show(1330, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // A failed save returns before the detail save and posting, but status
                            // 3 has already been set on the in-memory row.
                            return;
                        }
                        DataTable dtD = StartUpTrans.DsTrans.Tables[1].Clone();
                        // Writing through the DataRowView changes the rows in DsTrans as well as
                        // the copies added to dtD. Each line takes the header's date, number and
                        // voucher code.
                        foreach (DataRowView rData in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            rData["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            rData["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            rData["ma_ct"] = StartUpTrans.Ma_ct;
                            dtD.Rows.Add(rData.Row.ItemArray);
                        }
                        if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtD, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1330, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // stt_rec is captured into a local before the thread starts, so the thread
                        // does not read the filtered view later. postStt_rec is assigned on that
                        // thread just before Post runs.
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        // The thread is not joined, so this method returns while posting may still
                        // be running.
                        System.Threading.Thread tsk = new System.Threading.Thread(() => { postStt_rec = _stt_rec1; Post(SmDefine.ActionTask.Delete); });
                        tsk.Start();
                    }
                }

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Deletes the current voucher and passes 1 as the luu_tbl_xoa argument, where the cancel
        /// path passes 0.
        /// </summary>
        private void V_Xoa()
        {
            Xoa_vc(1);
        }

        /// <summary>
        /// Deletes the current voucher through StartUp.DeleteVoucher and then removes it from the
        /// in-memory tables. The next remaining row becomes current, or the previous one if the
        /// last row was removed. It does nothing when the current stt_rec is blank.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            // Only an idle or browsing task turns into Delete. When called from V_Huy during Add
            // or Copy, that task is kept, so DeleteVoucher can tell a discarded new voucher from
            // a real delete.
            if (currActionTask == SmDefine.ActionTask.None || currActionTask == SmDefine.ActionTask.View) currActionTask = SmDefine.ActionTask.Delete;
            try
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // Called before DeleteVoucher on each delete.
                StartUpTrans.UpdateTkSd13(1, 0);
                StartUp.DeleteVoucher(stt_rec, txtMa_qs.Text, currActionTask, IsNd51, luu_tbl_xoa);
                // Points both views at row 0 before the current row is removed, so they do not
                // refer to the deleted voucher.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] rowsToDelete = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow rowToDelete in rowsToDelete) StartUpTrans.DsTrans.Tables[1].Rows.Remove(rowToDelete);
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Example: with rows 0 to 4 and iRow 4, four rows remain, 4 exceeds 3, and
                    // iRow becomes 3. Deleting iRow 2 keeps 2, which is now the following voucher.
                    iRow = (iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) ? (iRow - 1) : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
                // Runs even when no header rows remain.
                LoadGiaPX();
            }
            catch (Exception e)
            {
                SmErrorLib.ErrorLog.CatchMessage(e);
            }
            // Sits outside the try, so the task returns to None even after an exception.
            currActionTask = SmDefine.ActionTask.None;
        }

        /// <summary>
        /// Refreshes grid visibility and labels for the current voucher. Stock balances are
        /// recomputed except while adding, using UpdateTonKho_Old when StartUp.IsUsingDefault2DVT
        /// is true.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            if (currActionTask != SmDefine.ActionTask.Add)
                if (!StartUp.IsUsingDefault2DVT) UpdateTonKho(); else UpdateTonKho_Old();
            IsVisibilityFieldsXamDataGridByMa_NT(ma_nt);
            IsVisibilityFieldsXamDataGridBySua_Tien();
            IsVisibilityFieldsXamDataGridBySua_Gia();
            LoadCtGridField();
            SetLabelTyGiaHD();
        }
        /// <summary>
        /// Sets the exchange-rate label to the form "currency/VND". When M_RELEASED_FC is "0" and
        /// the base currency is not VND, the base currency is shown; otherwise the voucher's ma_nt
        /// is shown. Example: "0" with base USD always shows USD/VND.
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            if (StartUp.M_RELEASED_FC.Equals("0") && !StartUpTrans.M_ma_nt0.Equals("VND"))
            {
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.M_ma_nt0) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.M_ma_nt0);
            }
            else
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim()) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
        }

        /// <summary>
        /// The ma_nt argument is not used; only the language refresh runs.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridByMa_NT(string ma_nt)
        {
            ChangeLanguage();
        }

        /// <summary>
        /// Copies the checkbox state into the shared flag that the grid reads.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            IsCheckedSua_tien.Value = Chksua_tien.IsChecked.Value;
        }

        private void IsVisibilityFieldsXamDataGridBySua_Gia()
        {
            IsCheckedSua_gia.Value = ChkSuaGia.IsChecked.Value;
        }

        /// <summary>
        /// In edit mode, reloads the issuing warehouse lookup on every focus loss, not only when
        /// the value changed. It copies the name (second-language name unless "V"), ton_kho_vv and,
        /// when present, the address into the header, then refreshes stock.
        /// </summary>
        private void txtMa_kho_x_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                this.txtMa_kho_x.SearchInit();
                if (this.txtMa_kho_x.RowResult == null || string.IsNullOrEmpty(this.txtMa_kho_x.Text.Trim())) return;
                this.txtTen_kho.Text = StartUpTrans.M_LAN.Equals("V") ? this.txtMa_kho_x.RowResult["ten_kho"].ToString().Trim() : this.txtMa_kho_x.RowResult["ten_kho2"].ToString().Trim();

                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ton_kho_vv_x"] = this.txtMa_kho_x.RowResult["ton_kho_vv"];
                if (this.txtMa_kho_x.RowResult != null && this.txtMa_kho_x.RowResult.Table.Columns.Contains("dia_chi"))
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi_kho_x"] = this.txtMa_kho_x.RowResult["dia_chi"];
                if (!StartUp.IsUsingDefault2DVT) UpdateTonKho(); else UpdateTonKho_Old();

                for (int i = 0; i < this.GrdCt.Records.Count; i++)
                {
                    DataRecord myRecord = this.GrdCt.Records[i] as DataRecord;
                    if (myRecord.Cells["ma_vt"].Value != DBNull.Value || !string.IsNullOrEmpty(myRecord.Cells["ma_vt"].Value.ToString().Trim()))
                    {
                        // Only lines with an empty tk_vt are filled, so accounts that are already
                        // set are kept.
                        if (myRecord.Cells["tk_vt"].Value == DBNull.Value || string.IsNullOrEmpty(myRecord.Cells["tk_vt"].Value.ToString().Trim()))
                        {
                            CellValuePresenter pr = CellValuePresenter.FromCell(myRecord.Cells["ma_vt"]);
                            AutoCompleteTextBox ctrl = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(pr.Editor as ControlHostEditor);
                            if (ctrl != null)
                            {
                                // The item lookup is searched only when it has no result yet.
                                if (ctrl.RowResult == null) ctrl.SearchInit();
                                if (ctrl.RowResult != null)
                                {
                                    // A non-empty tk_dl on the warehouse takes priority over the
                                    // item's own tk_vt.
                                    if (this.txtMa_kho_x.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(this.txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                                        myRecord.Cells["tk_vt"].Value = this.txtMa_kho_x.RowResult["tk_dl"];
                                    else
                                        myRecord.Cells["tk_vt"].Value = ctrl.RowResult["tk_vt"];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only in edit mode when the receiving warehouse actually changed and was found. It
        /// fills the name, ton_kho_vv and address, then sets ma_nx_i on each line that has an item
        /// code. Unlike the issuing handler, it overwrites existing values and does not refresh
        /// stock. Errors are logged.
        /// </summary>
        private void txtMa_kho_n_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (IsInEditMode.Value)
                {
                    if (!this.txtMa_kho_n.IsDataChanged) return;
                    if (this.txtMa_kho_n.RowResult == null || string.IsNullOrEmpty(this.txtMa_kho_n.Text.Trim())) return;
                    this.txtTen_kho_N.Text = StartUpTrans.M_LAN.Equals("V") ? this.txtMa_kho_n.RowResult["ten_kho"].ToString().Trim() : this.txtMa_kho_n.RowResult["ten_kho2"].ToString().Trim();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ton_kho_vv_n"] = this.txtMa_kho_n.RowResult["ton_kho_vv"];
                    if (this.txtMa_kho_n.RowResult != null && this.txtMa_kho_n.RowResult.Table.Columns.Contains("dia_chi"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi_kho_n"] = this.txtMa_kho_n.RowResult["dia_chi"];
                    for (int i = 0; i < this.GrdCt.Records.Count; i++)
                    {
                        DataRecord myRecord = this.GrdCt.Records[i] as DataRecord;
                        if (myRecord.Cells["ma_vt"].Value != DBNull.Value || !string.IsNullOrEmpty(myRecord.Cells["ma_vt"].Value.ToString().Trim()))
                        {
                            if (myRecord.Cells["ma_vt"].Value != DBNull.Value && !string.IsNullOrEmpty(myRecord.Cells["ma_vt"].Value.ToString().Trim()))
                            {
                                CellValuePresenter pr = CellValuePresenter.FromCell(myRecord.Cells["ma_vt"]);
                                AutoCompleteTextBox ctrl = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl(pr.Editor as ControlHostEditor);
                                if (ctrl != null)
                                {
                                    if (ctrl.RowResult == null) ctrl.SearchInit();
                                    if (ctrl.RowResult != null)
                                    {
                                        // Same priority as the issuing warehouse: the warehouse
                                        // tk_dl if set, else the item's tk_vt.
                                        if (this.txtMa_kho_n.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(this.txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                                            myRecord.Cells["ma_nx_i"].Value = this.txtMa_kho_n.RowResult["tk_dl"];
                                        else
                                            myRecord.Cells["ma_nx_i"].Value = ctrl.RowResult["tk_vt"];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Sets Voucher_Ma_nt1 true when the base currency is VND and M_RELEASED_FC is "1". With a
        /// non-empty voucher currency, it is also true when the base is not VND, the flag is "1"
        /// and the voucher currency is VND. Example: base USD, flag "1" and voucher EUR give false.
        /// </summary>
        private void binding_ma_nt1(string ma_nt_ph)
        {
            if (String.IsNullOrEmpty(ma_nt_ph))
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else
                    Voucher_Ma_nt1.Value = false;
            }
            else
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                    Voucher_Ma_nt1.Value = true;
                else if (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND"))
                    Voucher_Ma_nt1.Value = true;
                else
                    Voucher_Ma_nt1.Value = false;
            }
        }

        /// <summary>
        /// Runs only when the currency text changed and the lookup found a row. It stores loai_tg,
        /// marks whether the currency is the base one, sets the rate, clears ty_gia_hd and
        /// recalculates the lines.
        /// </summary>
        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;
            if (txtma_nt.IsDataChanged && txtma_nt.RowResult != null)
            {
                IsVisibilityFieldsXamDataGrid(txtma_nt.Text.Trim());
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtma_nt.RowResult["loai_tg"];
                Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                IsVisibilityFieldsXamDataGridByMa_NT(txtma_nt.Text.Trim());
                if (txtma_nt.Text == StartUpTrans.M_ma_nt0.Trim())
                {
                    // The base currency always gets rate 1, in both the control and the header
                    // row.
                    txtTy_gia.Value = 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                }
                else
                {
                    // Looks up the rate for the chosen currency on the date part of the voucher
                    // date.
                    txtTy_gia.Value = StartUp.GetRates(txtma_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                // Clearing ty_gia_hd keeps a value set for the previous currency from carrying
                // over.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                CalculateTyGia();
            }
        }

        /// <summary>
        /// setTy_gia_hd runs on every focus loss, even in View or Delete. After that, an empty rate
        /// becomes 0, and lines are recalculated only when the numeric value differs from the old
        /// one.
        /// </summary>
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.View) return;
            if (this.txtTy_gia.Value == DBNull.Value)
            {
                this.txtTy_gia.Value = 0;
            }
            if (txtTy_gia.OldValue != txtTy_gia.nValue)
            {
                CalculateTyGia();
                // The flag is flipped rather than set, so each real change is seen as a change in
                // value.
                Ty_Gia_ValueChange.Value = !Ty_Gia_ValueChange.Value;
            }
        }

        /// <summary>
        /// With a non-zero rate, rebuilds each grid line. tien_nt becomes quantity times gia_nt,
        /// and the base amounts and prices become the foreign values times the rate, each rounded
        /// to its configured digits. A product of zero or less leaves its cell as it was. A zero
        /// rate skips everything, including UpdateTotal.
        /// </summary>
        private void CalculateTyGia()
        {
            decimal ty_gia = decimal.Zero;
            ty_gia = this.txtTy_gia.nValue;
            if (ty_gia != decimal.Zero)
            {
                for (int i = 0; i < this.GrdCt.Records.Count; i++)
                {

                    decimal gia_nt, ck_nt, gia_nt2, ck_nt2, so_luong;
                    gia_nt = ck_nt = gia_nt2 = ck_nt2 = so_luong = 0;
                    // Unparseable or empty cells leave the out value at 0, so blanks count as
                    // zero.
                    decimal.TryParse((this.GrdCt.Records[i] as DataRecord).Cells["so_luong"].Value.ToString(), out so_luong);
                    decimal.TryParse((this.GrdCt.Records[i] as DataRecord).Cells["gia_nt"].Value.ToString(), out gia_nt);
                    decimal.TryParse((this.GrdCt.Records[i] as DataRecord).Cells["tien_nt"].Value.ToString(), out ck_nt);
                    decimal.TryParse((this.GrdCt.Records[i] as DataRecord).Cells["gia_nt2"].Value.ToString(), out gia_nt2);
                    decimal.TryParse((this.GrdCt.Records[i] as DataRecord).Cells["tien_nt2"].Value.ToString(), out ck_nt2);

                    // Example: quantity 3, gia_nt 2.5 and rate 24000 give tien_nt 7.5, tien 180000
                    // and gia 60000, before rounding.
                    if (so_luong * gia_nt > decimal.Zero) (this.GrdCt.Records[i] as DataRecord).Cells["tien_nt"].Value = LorlaNor.SysFunc.Round(so_luong * gia_nt, StartUpTrans.M_ROUND_NT);
                    decimal.TryParse((this.GrdCt.Records[i] as DataRecord).Cells["tien_nt"].Value.ToString(), out ck_nt);
                    // ck_nt is reread after the line above recomputed tien_nt. So tien is
                    // based on the current tien_nt value.
                    if (ck_nt * ty_gia > decimal.Zero) (this.GrdCt.Records[i] as DataRecord).Cells["tien"].Value = LorlaNor.SysFunc.Round(ck_nt * ty_gia, StartUpTrans.M_ROUND);
                    if (gia_nt * ty_gia > decimal.Zero) (this.GrdCt.Records[i] as DataRecord).Cells["gia"].Value = LorlaNor.SysFunc.Round(gia_nt * ty_gia, StartUpTrans.M_ROUND_GIA);
                    if (ck_nt2 * ty_gia > decimal.Zero) (this.GrdCt.Records[i] as DataRecord).Cells["tien2"].Value = LorlaNor.SysFunc.Round(ck_nt2 * ty_gia, StartUpTrans.M_ROUND);
                    if (gia_nt2 * ty_gia > decimal.Zero) (this.GrdCt.Records[i] as DataRecord).Cells["gia2"].Value = LorlaNor.SysFunc.Round(gia_nt2 * ty_gia, StartUpTrans.M_ROUND_GIA);
                }
                

                UpdateTotal();
            }
        }

        /// <summary>
        /// Keeps t_tt_nt equal to t_tien_nt plus t_thue_nt. It reads through DefaultView[0] but
        /// writes to Rows[iRow], relying on the filter keeping these the same row.
        /// </summary>
        private void txtT_thue_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.View) return;
            decimal tien_nt, thue_nt;
            tien_nt = thue_nt = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"].ToString(), out tien_nt);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out thue_nt);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = tien_nt + thue_nt;
        }

        /// <summary>
        /// Same total as above in base currency: t_tt is t_tien plus t_thue.
        /// </summary>
        private void txtT_thue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.View) return;
            decimal tien, thue;
            tien = thue = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"].ToString(), out tien);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out thue);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = tien + thue;
        }

        /// <summary>
        /// A tax-rate change recomputes the totals through UpdateTotal, unless the form is in View
        /// or Delete.
        /// </summary>
        private void txtThue_suat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (currActionTask == SmDefine.ActionTask.Delete || currActionTask == SmDefine.ActionTask.View) return;
            UpdateTotal();
        }

        /// <summary>
        /// Unchecking manual amount entry from the checkbox itself rebuilds the amounts from
        /// quantity, price and rate. Callers whose sender type name is not CheckBox only sync the
        /// flag.
        /// </summary>
        private void Chksua_tien_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();
            if (Chksua_tien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                CalculateTyGia();
            }
        }

        /// <summary>
        /// Only syncs the manual-price flag; amounts are not recalculated.
        /// </summary>
        private void ChkSuaGia_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Gia();
        }
    }
}
