/*
 * Saves, checks and navigates stock-transfer vouchers held in StartUpTrans.DsTrans, where table 0
 * holds voucher headers and table 1 their detail lines, and DefaultView[0] of table 0 is read as
 * the current voucher throughout. CheckValue checks the header and every detail line before a
 * save. Post runs the posting stored procedure for one voucher and, for new or copied vouchers,
 * reserves the receipt number. The action methods search, browse, cancel an edit, void an invoice
 * or delete a voucher, then re-filter the views and refresh on-hand stock through UpdateTonKho.
 * V_HuyHD saves the voided voucher and then posts it on a separate thread, handing the key over
 * through postStt_rec.
 */
using Infragistics.Windows.DataPresenter;
using JalroTra;
using FrmLogin = INCTPXE.FrmLogin;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;
using Smdmdoc;
using SysLib;
using Sql = JalroTra.Sql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using xlib = JalroTra;
using LordeVik;
using States = Infragistics.Windows.DataPresenter.State;
using static InvtLib.FuncTon13;
using System.Data.SqlClient;
using System.Windows.Threading;

namespace INSOCTPXE
{
    public partial class FrmINSOCTPXE : FormTrans
    {
        #region new key down
        /// <summary>
        /// Because the field is per thread, a value set inside the posting thread started by
        /// V_HuyHD is seen only by that thread's Post call. On the UI thread it stays null, so Post
        /// there falls back to the current header row.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        /// <summary>
        /// Runs the posting procedure for one voucher between VoucherAction.Posting and
        /// VoucherAction.Posted. Only when mode is Add or Copy does it also run SetSoct with the
        /// receipt book and number. V_HuyHD calls it with Delete, so only the posting procedure
        /// runs there.
        /// </summary>
        private void Post(ActionTask mode)
        {
            VoucherAction.Posting();
            // The {0} placeholder takes the procedure name. The key is always passed as the single
            // @stt_rec parameter.
            string sql = "exec [dbo].{0} @stt_rec";
            // The third entry of Post_store names the procedure when the array has at least three
            // entries. With two entries or none, [INCTPXE-Post] is used.
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                sql = string.Format(sql, StartUpTrans.Post_store[2]);
            else
                sql = string.Format(sql, "[INCTPXE-Post]");
            SqlCommand cmd = new SqlCommand(sql);
            // stt_rec is the key captured before a posting thread started, else the first
            // row of the master view.
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = postStt_rec ?? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            Sql.ExcuteNonQuery(cmd);
            // SetSoct runs only when M_CT_PN_DC is "1" and both ma_qs_pn and so_ct_pn are
            // non-blank after trimming. A blank book or a blank number skips it even for Add or
            // Copy.
            if (StartUp.M_CT_PN_DC.Equals("1") && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()) && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()))
            {
                if (mode == ActionTask.Add || mode == ActionTask.Copy)
                {
                    string sqlstrCmd = "EXEC [SetSoct] @Ma_qs, @so_ct";
                    cmd = new SqlCommand(sqlstrCmd);
                    cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar, 128).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"];
                    cmd.Parameters.Add("@so_ct", SqlDbType.VarChar, 128).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"];
                    Sql.ExcuteNonQuery(cmd);
                }
            }
            VoucherAction.Posted();

        }
        /// <summary>
        /// Returns true without checking anything when IsSequenceSave is set or the form is not in
        /// edit mode. Otherwise the header checks stop at the first failure. The detail-line loop
        /// still runs after a header failure and returns false on the first bad line. The invoice
        /// and receipt-number checks that follow only act while isOk is still true.
        /// </summary>
        private bool CheckValue()
        {
            bool isOk = true;
            if (!IsSequenceSave)
            {
                if (IsInEditMode.Value)
                {
                    // Commits the cell being edited in the grid, so the rows read below hold what
                    // was last typed.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // The type comparison is exact, so only a TextBoxAutoComplete itself, not a
                    // subclass, gets its parent's CheckLostFocus run. A false result aborts the
                    // save with no message.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete oAutoCompleteTextBox = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (oAutoCompleteTextBox.ParentControl != null)
                            if (!oAutoCompleteTextBox.ParentControl.CheckLostFocus())
                                return false;
                    }
                    // The warehouse, date, book and detail-count checks form one else-if chain:
                    // only the first missing item is reported and focused.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString()))
                    {
                        ExMessageBox.Show(1225, "Chưa có mã kho xuất!", MessageBoxButton.OK, MessageBoxImage.Information);
                        isOk = false;
                        txtMa_kho_x.IsFocus = true;
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_khon"].ToString()))
                    {
                        ExMessageBox.Show(1230, "Chưa có mã kho nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                        isOk = false;
                        txtMa_kho_n.IsFocus = true;

                    }
                    else if (txtNgay_ct.dValue == new DateTime())
                    {
                        ExMessageBox.Show(1235, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtNgay_ct.Focus();
                        isOk = false;
                    }
                    else if (isOk &&
                        StartUp.M_NGAY_BAT_DAU  != null && (
                        (!txtNgay_ct.IsValueValid) ||
                        txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU ||
                        txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        isOk = false;
                        txtNgay_ct.Focus();
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                    {
                        ExMessageBox.Show(12490, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        isOk = false;
                        txtMa_qs.IsFocus = true;
                    }
                    else if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                    {
                        ExMessageBox.Show(1245, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                        isOk = false;
                        NewRowCt();
                        GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["ma_vt"];
                        GrdCt.Focus();
                    }
                    // row counts detail lines in view order and is used as the index into
                    // GrdCt.Records. This assumes the grid shows the lines in the same order as
                    // the view.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        int row = 0;

                        foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            // A blank item code gives no message: the cell is focused and F2 is
                            // sent to open it for editing, and the method returns at once.
                            if (string.IsNullOrEmpty(dr.Row["ma_vt"].ToString().Trim()))
                            {
                                GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["ma_vt"];
                                GrdCt.Focus();
                                Win32.SendKey(ModifierKeys.None, Key.F2);
                                return false;
                            }
                            else if (int.Parse(dr["gia_ton"].ToString()) == 3)
                            {
                                if (decimal.Parse(dr["so_luong"].ToString()) == 0)
                                {
                                    ExMessageBox.Show(1250, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["so_luong"];
                                    // Focus is handed to the dispatcher at Background priority, so
                                    // it is applied after the message box has closed and the
                                    // active cell has been set.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                                    {
                                        GrdCt.Focus();
                                    }));
                                    return false;
                                }

                            }
                            else
                            {
                                // For lines whose gia_ton is not 3, tk_vt and then ma_nx_i must be
                                // non-blank. A blank one gets the same silent focus and F2
                                // treatment as a blank item code.
                                if (string.IsNullOrEmpty(dr.Row["tk_vt"].ToString().Trim()))
                                {
                                    GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["tk_vt"];
                                    GrdCt.Focus();
                                    Win32.SendKey(ModifierKeys.None, Key.F2);
                                    return false;
                                }
                                else if (string.IsNullOrEmpty(dr.Row["ma_nx_i"].ToString().Trim()))
                                {
                                    GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["ma_nx_i"];
                                    GrdCt.Focus();
                                    Win32.SendKey(ModifierKeys.None, Key.F2);
                                    return false;
                                }
                            }
                            row++;
                        }
                    }
                    // In this branch a missing voucher number is only reported. In the IsNd51
                    // branch below, a new number is generated and proposed to the user.
                    if (!IsNd51)
                    {
                        // txtMa_qs.SearchInit is called before StartUp.qsResult is read. The
                        // e-invoice template, serial and number fields are then copied from
                        // qsResult, or cleared when GetSd_hddt_yn of is_hddt is not 1.
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()) && isOk)
                        {
                            ExMessageBox.Show(1275, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                            isOk = false;
                            txtSo_ct.Text = txtSo_ct.Text.Trim();
                            txtMa_qs.SearchInit();
                            if ((int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                // The e-invoice number is trimmed and then left-padded with spaces
                                // to the database length of so_ct.
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            }
                            else
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                            }
                            txtSo_ct.Focus();
                        }
                        // Receipt book and number must be given together. A book "PN" with a blank
                        // number raises 2020111211. A blank book with number "001" raises
                        // 2020111214. Both blank passes here and is only caught below when
                        // M_CT_PN_DC is "1".
                        if ((string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim())
                            && !string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim())) && isOk)
                        {
                            ExMessageBox.Show(2020111211, "Chưa vào số phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                            isOk = false;
                            txtSo_ct_pn.Focus();
                        }
                        else if ((!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim())
                          && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim())) && isOk)
                        {
                            ExMessageBox.Show(2020111214, "Vào số phiếu nhập nhưng chưa vào mã quyển phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                            isOk = false;
                            txtMa_qs_pn.IsFocus = true;
                        }
                        if (isOk)
                        {
                            // When M_CT_PN_DC is "1", a receipt book is required even if no
                            // receipt number was entered.
                            if (StartUp.M_CT_PN_DC.Equals("1"))
                            {
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(2020111201, "Chưa vào mã quyển phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);

                                    isOk = false;
                                    txtMa_qs_pn.IsFocus = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // SearchInit runs before qsResult is read by the number checks below.
                        if (isOk) txtMa_qs.SearchInit();
                        // A blank invoice number is filled with GetNewSoct for the current book,
                        // and the save is still refused. The user sees the proposed number and has
                        // to save again.
                        if (isOk
                            && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                        {
                            ExMessageBox.Show(1295, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);

                            txtMa_qs.SearchInit();
                            if ((int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            }
                            else
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                            }
                            isOk = false;
                        }
                        else if (isOk && !CheckSo_ct(StartUp.qsResult["transform"].ToString(), Convert.ToDecimal(StartUp.qsResult["so_ct1"].ToString()), Convert.ToDecimal(StartUp.qsResult["so_ct2"].ToString()), txtSo_ct.Text.Trim()))
                        {
                            ExMessageBox.Show(1300, "Hóa đơn không thuộc ký hiệu hóa đơn hiện hành!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);

                            txtMa_qs.SearchInit();
                            if ((int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1)
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = StartUp.qsResult["mau_hd"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = StartUp.qsResult["so_seri"].ToString();
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = StartUp.qsResult["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            }
                            else
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                            }
                            isOk = false;
                        }
                        if (isOk)
                        {
                            // With a receipt book present, SearchInit runs on it first. A blank
                            // receipt number is then replaced with GetNewSoct for that book and
                            // the save is refused.
                            if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()))
                            {
                                txtMa_qs_pn.SearchInit();
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(2020111212, "Chưa vào số phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    txtSo_ct_pn.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs_pn.Text);
                                    isOk = false;
                                }
                            }
                            else
                            {
                                // The receipt book is blank in this branch. Any receipt number is
                                // an error, and when M_CT_PN_DC is "1" the missing book itself is
                                // an error even with no number.
                                if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pn"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(2020111214, "Vào số phiếu nhập nhưng chưa vào mã quyển phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    isOk = false;
                                    txtMa_qs_pn.IsFocus = true;
                                }
                                if (isOk)
                                {
                                    if (StartUp.M_CT_PN_DC.Equals("1"))
                                    {
                                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pn"].ToString().Trim()))
                                        {
                                            ExMessageBox.Show(2020111201, "Chưa vào mã quyển phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);

                                            isOk = false;
                                            txtMa_qs_pn.IsFocus = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

           // isOk is false when a message was shown. The detail-line and auto-complete checks
           // return false directly.
           return isOk;
        }
        /// <summary>
        /// Refreshes stock for one grid record, with the current header row passed along as
        /// context.
        /// </summary>
        private void UpdateTonKho(DataRecord rec)
        {
            Ton.UpdateTon13(StartUpTrans.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }
        /// <summary>
        /// Passes "1", so the full refresh runs when the M_TON_KHO13 option is "1" or "2".
        /// </summary>
        private void UpdateTonKho()
        {
            UpdateTonKho("1");
        }
        /// <summary>
        /// The whole detail view is refreshed only when M_TON_KHO13 is "2" or equals the argument.
        /// With option "1", a call with "1" refreshes and a call with "2" does not. With option
        /// "2", both refresh. Any other option value refreshes for neither.
        /// </summary>
        public static void UpdateTonKho(string is_updateall)
        {
            if (xlib.Sys.Option.M_TON_KHO13 == "2" || xlib.Sys.Option.M_TON_KHO13 == is_updateall)
                Ton.UpdateTon13(StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }
        #endregion
        #region Action
        /// <summary>
        /// Opens the search form modally, then refreshes stock with "2". Any exception is passed to
        /// ErrorLog.CatchMessage rather than raised.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;
                FrmTim frmTim = new FrmTim(StartUpTrans.filterId, StartUpTrans.filterView);
                // The Closed handler runs before ShowDialog returns, so the grid columns match the
                // currency before stock is refreshed.
                frmTim.Closed += new EventHandler(_FrmTim3_Closed);
                frmTim.ShowDialog();
                UpdateTonKho("2");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Shows or hides grid columns according to the currency code ma_nt of the current header
        /// row.
        /// </summary>
        private void _FrmTim3_Closed(object sender, EventArgs e)
        {
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }
        /// <summary>
        /// Lists the vouchers in a browse window and, when a record is active on close, filters
        /// both views to that voucher. The browse command and its display field list are the two
        /// '|'-separated parts of Vbrowse2 when M_LAN is "V", and of Ebrowse2 otherwise.
        /// </summary>
        private void V_Xem()////Xem
        {
            currActionTask = ActionTask.View;
            string strCommand = StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[0] : StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[0];
            string strfielDisplay = StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[1] : StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[1];
            // The browse works on a copy of the header table without its first row. The live table
            // is not filtered or changed by the browse.
            DataTable dt = StartUpTrans.DsTrans.Tables[0].Copy();
            dt.Rows.RemoveAt(0);
            FormView winview = new FormView(StartupBase.SysObj, dt.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, strCommand, strfielDisplay, "stt_rec");
            winview.frmBrw.Title = StartUp.M_Tilte;
            winview.ListFieldSum = "t_tien_nt;t_tien";
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, winview.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            winview.frmBrw.LanguageID = "INSOCTPXE_6";
            winview.ShowDialog();
            //focus vo dong dc nahn nut Xem
            if ((winview.DataGrid.ActiveRecord) != null)
            {
                int index = (winview.DataGrid.ActiveRecord as DataRecord).Index;
                if (index >= 0)
                {
                    // Because the copy lacks the first row, position index in the list maps to
                    // index + 1 in Tables[0].Rows. For example, picking the third listed voucher
                    // gives index 2 and iRow 3.
                    iRow = index + 1;
                    var record = winview.DataGrid.DataSource as DataView;
                    string stt_rec = record[index]["stt_rec"].ToString();

                    // Filtering both views on the chosen key makes DefaultView[0] of table 0 that
                    // voucher, and makes table 1's view show its lines.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    UpdateTonKho("2");
                }
            }
        }
        /// <summary>
        /// Leaves edit mode and undoes the current action. After an edit, the voucher is restored
        /// from DsVitual. After an add or copy, Xoa_vc(0) runs and the previously shown voucher is
        /// reselected. For any other action the switch does nothing. In every case the book is then
        /// refreshed, so_ct_loc_pn is cleared and no action remains current.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            switch (currActionTask)
            {
                case ActionTask.Edit:
                    string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    // The edited lines are removed from the table itself, not only the view, so
                    // lines added or changed during the edit do not remain once DsVitual's lines
                    // are merged back.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] foundRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow rs in foundRows)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(rs);
                        }
                    }
                    // Row 0 of DsVitual's table 0 overwrites the header at iRow, and DsVitual's
                    // table 1 supplies the lines.
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                    // doc_ids is read after the restore, so Dmdoc.Clean receives the restored
                    // header's value.
                    string doc_ids = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                    Dmdoc.Clean(stt_rec, doc_ids);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    break;
                case ActionTask.Add:
                case ActionTask.Copy:
                    Xoa_vc(0);
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        // iOldRow brings back the row that was current before the add or copy, and
                        // DataFilter is called with its key.
                        iRow = iOldRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                    break;
            }
            // Runs on every path, with the book of whichever header is current after the cancel.
            UpdateQSHD(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString(), IsNd51);
            so_ct_loc_pn=string.Empty;
            currActionTask = ActionTask.None;
        }
        /// <summary>
        /// Voids the current invoice. It first validates the book against the invoice date and the
        /// user, then asks for a login. It saves the header with status 3 and its stamped lines,
        /// and then posts on a new thread. A failed save shows 1330 and stops before posting.
        /// Exceptions on this thread are passed to ErrorLog.CatchMessage.
        /// </summary>
        private void V_HuyHD()
        {
            try
            {
                bool isCheck = false;
                if (C_QS != null
                    && C_NgayHT != null)
                {
                    // The date is passed as yyyyMMdd and the user id is converted to Int16. A
                    // result of 1 or 2 blocks the void with its own message, and any other result
                    // lets it continue. The check is skipped entirely when either control is null.
                    int rs = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                    if (rs == 1)
                    {
                        ExMessageBox.Show(1320, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        isCheck = true;
                    }
                    else if (rs == 2)
                    {
                        ExMessageBox.Show(1325, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        isCheck = true;
                    }
                }
                if (!isCheck)
                {
                    FrmLogin frmLog = new FrmLogin();
                    frmLog.ShowDialog();

                    if (frmLog.IsLogined)
                    {
                        // The status is set on the live header row before it is copied into a
                        // one-row clone, and the clone is what gets saved.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;
                        DataTable dt = StartUpTrans.DsTrans.Tables[0].Clone();
                        dt.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        if (!DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt, "stt_rec;row_id"))
                        {
                            ExMessageBox.Show(1330, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        DataTable dt1 = StartUpTrans.DsTrans.Tables[1].Clone();
                        // Each detail line in the live view gets the header's date, number and
                        // voucher code before being copied, so the in-memory lines change as well.
                        foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            dr["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            dr["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            dr["ma_ct"] = StartUpTrans.Ma_ct;
                            dt1.Rows.Add(dr.Row.ItemArray);
                        }
                        if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dt1, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1330, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        // The key is captured into _stt_rec1 before the thread starts. The thread
                        // sets its own postStt_rec, so Post uses that key instead of the current
                        // view row. WritePhLog does not wait for posting to finish.
                        new Thread(() =>
                        {
                            postStt_rec = _stt_rec1;
                            Post(ActionTask.Delete);
                        }).Start();
                        WritePhLog(ActionTask.Delete, "V_HuyHD");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Does nothing when the current key is blank. Otherwise the delete is logged before
        /// Xoa_vc(1) runs.
        /// </summary>
        private void V_Xoa()////Xóa
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            WritePhLog(ActionTask.Delete, "V_Xoa");
            Xoa_vc(1);
        }
        #endregion
    }
}
