/*
 * Checks the voucher being edited and saves it. The voucher is one header row in DsTrans table 0
 * plus its detail rows in table 1. After saving, it hands the header row to HddtAddReleaseSingle
 * on a new thread. V_Nhan runs a long series of checks on form controls and DsTrans fields; most
 * failures show a message, move focus and set QuitChk, which gates every later stage, while a few
 * return at once. When IsSequenceSave is true the checks, the customer prompts and the rate
 * adjustment are skipped, and only the totals, the database writes and the release run. After an
 * interactive save the header row is moved to the position GetiRow reports and the form returns to
 * View mode.
 */
namespace ARCTHD5_HDDT
{
    #region using
    using LorlaNor;
    using SmVoucherLib;
    using SmErrorLib;
    using System;
    using System.Linq;
    using System.Data;
    using System.Windows;
    using System.Threading;
    using System.Windows.Input;
    using System.Data.SqlClient;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Collections.Generic;
    using System.Windows.Controls.Primitives;

    using JalroTra;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;

    using static JalroTra.Win32;
    #endregion

    /// <summary>
    /// Interaction logic for FrmArcthd5Hddt.xaml
    /// </summary>
    public partial class FrmArcthd5Hddt : FormTrans
    {
        #region Overrid Function
        /// <summary>
        /// Returns without reaching LoadButtonPhatHanh in these cases: the focused
        /// TextBoxAutoComplete's parent fails CheckLostFocus, the user answers No to the zero-total
        /// prompt, the grid is empty, checkSpecialGoodsInfo returns false, ShowFrmKHInfo returns
        /// false, a detail row lacks ma_thue_i or tk_thue_i, or UpdateCtTable fails. Every other
        /// path, including those where QuitChk was set, ends at LoadButtonPhatHanh. Any exception
        /// skips it and goes to ErrorLog.CatchMessage.
        /// </summary>
        private void V_Nhan()
        {
            string CmdInfo;
            bool QuitChk = false;
            System.Data.DataRow row;
            bool bChecklast = true;

            try
            {
                // drvTop and dtTop both index row 0 of the header table's DefaultView. The
                // assignments through drvTop below write straight into that DsTrans row, so the
                // one-row copy saved later carries them.
                var drvTop = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // StartUp.qsResult prefers the row txtMa_qs has already found and falls back to
                // GetDmqsInfo with the typed text, so it can still be null when neither finds a
                // row.
                StartUp.qsResult = txtMa_qs.RowResult;
                if (StartUp.qsResult == null)
                    StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text);

                QuitChk = false;
                var dtTop = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // Runs before the IsSequenceSave split, so setTy_gia_hd gets the header's ma_nt on
                // both the interactive and the sequence-save path; it is called again after the
                // book checks below.
                setTy_gia_hd(dtTop["ma_nt"].ToString().Trim());
                
                // Everything up to the matching brace is interactive validation. A sequence save
                // skips all of it, including every prompt and focus change, and goes straight to
                // the totals and the save.
                if (!IsSequenceSave)
                {
                    // Commits any cell still in edit mode in GrdCt, so the detail values and the
                    // t_tt_nt total read below include what the user just typed.
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // The type test is exact, so a subclass of TextBoxAutoComplete holding focus
                    // is not checked here. When the focused box has a parent control whose
                    // CheckLostFocus rejects the value, the method returns with no message and
                    // leaves the user in that field.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete focusColum = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (focusColum.ParentControl != null)
                        {
                            if (!focusColum.ParentControl.CheckLostFocus())
                                return;
                        }
                    }
                    // A t_tt_nt that is empty or not a number parses to 0 and so also brings up
                    // the confirmation; answering No ends the save.
                    decimal t_tt_nt55 = 0;
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out t_tt_nt55);
                    if (t_tt_nt55 == 0)
                    {
                        if (ExMessageBox.Show(4444, StartupBase.SysObj, "Hạch toán tiền = 0. Có lưu chứng từ này?", "Thông báo", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                            return;
                    }
                    // An empty grid stops the save at once with a message and an Alt+1 sent
                    // through WinAPISenkey.SenKey, before QuitChk or any later check comes into
                    // play.
                    if (GrdCt.Records.Count == 0)
                    {
                        ExMessageBox.Show(1015, StartupBase.SysObj, "Chưa vào tài khoản nợ!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
                        return;
                    }

                    // Gives txtMa_qs a chance to fill RowResult from its text before the header
                    // checks; the book row itself is validated later, under the !QuitChk branch.
                    if (txtMa_qs.RowResult == null)
                    {
                        txtMa_qs.SearchInit();
                    }

                    // These header checks form one else-if chain. At most one of them reports per
                    // attempt and the rest are not evaluated, so the order here decides which
                    // missing field the user is told about first.
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim()))
                    {
                        ExMessageBox.Show(1020, StartupBase.SysObj, "Chưa có mã khách hàng!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        txtMa_kh.IsFocus = true;
                        QuitChk = true;
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString().Trim()))
                    {//genll
                        ExMessageBox.Show(1025, StartupBase.SysObj, "Chưa vào tài khoản có!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        txtMa_nx.IsFocus = true;
                        QuitChk = true;
                    }
                    else if (txtNgay_ct_ndvf.dValue == new DateTime())
                    {
                        ExMessageBox.Show(1030, "Chưa vào ngày hạch toán phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtNgay_ct_ndvf.Focus();
                        QuitChk = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU.HasValue && (!txtNgay_ct_ndvf.IsValueValid || txtNgay_ct_ndvf.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct_ndvf.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán phiếu nhập không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        QuitChk = true;
                        txtNgay_ct_ndvf.Focus();
                    }
                    else if (txtNgay_lhd.Value == null || txtNgay_lhd.Value == DBNull.Value || txtNgay_lhd.dValue == new DateTime())
                    {
                        if (StartUpTrans.M_ngay_lct.Equals("1"))
                        {
                            ExMessageBox.Show(1026, "Chưa vào ngày lập phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtNgay_lhd.Focus();
                            QuitChk = true;
                        }
                        else
                        {
                            txtNgay_lhd.Value = txtNgay_ct_ndvf.dValue.Date;
                        }
                    }
                    else if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_no"].ToString().Trim()))
                    {
                        ExMessageBox.Show(1035, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        TabInfo.SelectedIndex = 0;
                        GrdCt.ExecuteCommand(DataPresenterCommands.CellFirstOverall);
                        GrdCt.Focus();

                        QuitChk = true;
                    }
                    else if (string.IsNullOrEmpty(txtMa_qs_ndvf.Text.Trim()))
                    {
                        ExMessageBox.Show(10410, "Chưa vào quyển c.từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtMa_qs_ndvf.IsFocus = true;
                        QuitChk = true;
                    }
                    // Runs only when the chain above passed. SearchInit refreshes the lookup, and
                    // the book is rejected if no row is found or CheckLostFocus fails.
                    if (!QuitChk)
                    {
                        txtMa_qs_ndvf.SearchInit();
                        row = txtMa_qs_ndvf.RowResult;
                        if (row == null || !txtMa_qs_ndvf.CheckLostFocus())
                        {
                            ExMessageBox.Show(1891, "Quyển chứng từ phiếu nhập không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtMa_qs_ndvf.IsFocus = true;
                            QuitChk = true;
                        }


                    }
                    // From here on each check is guarded by !QuitChk instead of else-if. The first
                    // failure still decides the message, but the checks are reached in sequence.
                    if (!QuitChk && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_ndvf"].ToString().Trim()))
                    {
                        ExMessageBox.Show(1385, "Chưa vào số chứng từ phiếu nhập!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtSo_ct_ndvf.Focus();
                        QuitChk = true;
                    }

                    // A null Value, or one whose text is empty, counts as missing; the next block
                    // only runs for a non-empty value.
                    if (!QuitChk && (txtNgay_ct.Value == null || txtNgay_ct.Value.ToString() == ""))
                    {
                        ExMessageBox.Show(3020, "Chưa vào ngày hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtNgay_ct.Focus();
                        QuitChk = true;
                    }
                    // An invalid value is reported by the first test, and the range test then sees
                    // QuitChk already set and stays silent. The range test behaves like the
                    // earlier one: dates equal to M_NGAY_BAT_DAU or M_NGAY_KET_THUC pass.
                    if (!QuitChk && txtNgay_ct.Value.ToString() != "")
                    {
                        if (!txtNgay_ct.IsValueValid)
                        {
                            ExMessageBox.Show(3024, "Ngày hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtNgay_ct.Focus();
                            QuitChk = true;
                        }
                        if (!QuitChk && StartUp.M_NGAY_BAT_DAU.HasValue && (!txtNgay_ct.IsValueValid || txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                        {
                            ExMessageBox.Show(3042, "Ngày hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                            QuitChk = true;
                            txtNgay_ct.Focus();
                        }
                    }
                    // txtHt_tt is required only when sd_hddt_yn is "1" and tinh_trang_hddt is "0";
                    // any other combination lets an empty value through.
                    if (!QuitChk && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"
                        && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim() == "0"
                        && string.IsNullOrEmpty(txtHt_tt.Text.Trim()))
                    {
                        ExMessageBox.Show(2538, "Chưa nhập hình thức thanh toán!", MessageBoxButton.OK, MessageBoxImage.Information);

                        TabInfo.SelectedIndex = 0;
                        txtHt_tt.Text = txtHt_tt.Text.Trim();
                        txtHt_tt.Focus();
                        QuitChk = true;
                    }

                    if (!QuitChk)
                    {
                        // SysFunc.ValidateCmnd receives the trimmed so_cmnd from the header row,
                        // even when it is empty; a rejection switches the tab control to
                        // tabItemNote.
                        if (!SysFunc.ValidateCmnd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cmnd"].ToString().Trim()))
                        {
                            ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                            TabInfo.SelectedItem = tabItemNote;
                            txtso_cmnd.Text = txtso_cmnd.Text.Trim();
                            txtso_cmnd.Focus();
                            QuitChk = true;
                        }
                    }
                    // checkSpecialGoodsInfo runs whatever QuitChk holds. When it returns false the
                    // method ends, and no message is shown from this line.
                    if (checkSpecialGoodsInfo() == false) return;
                    if (!QuitChk)
                    {
                        // The book is looked up again because the earlier SearchInit may have left
                        // RowResult null. The RowResult indexing further down depends on this
                        // check having passed.
                        if (txtMa_qs.RowResult == null)
                            txtMa_qs.SearchInit();

                        if (txtMa_qs.RowResult == null || !txtMa_qs.CheckLostFocus())
                        {
                            ExMessageBox.Show(3351, "Quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtMa_qs.IsFocus = true;
                            QuitChk = true;
                        }
                        if (!QuitChk)
                        {
                            // When the book's is_hddt converts to 1, the header takes mau_hd and
                            // so_seri from the book row and the invoice number from txtSo_ct;
                            // otherwise the three fields are cleared. The same assignment is
                            // repeated after each place below that generates a new number, so the
                            // fields follow the number just shown.
                            if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                            {
                                drvTop["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                drvTop["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                drvTop["so_ct_hddt"] = txtSo_ct.Text;
                            }
                            else
                            {
                                drvTop["mau_hddt"] = string.Empty;
                                drvTop["so_seri_hddt"] = string.Empty;
                                drvTop["so_ct_hddt"] = string.Empty;
                            }
                           
                        }                       
                        // A txtxuly value of "2" limits txtghi_chu_hddt to 126 characters. For
                        // example, a 127-character note fails here, while the same note passes
                        // with any other txtxuly value.
                        if (!QuitChk && txtxuly.Text.Trim().Equals("2")
                            && txtghi_chu_hddt.Text.Trim().Length > 126)
                        {
                            ExMessageBox.Show(3355, "Nội dung thông tin thêm quá dài, chọn xử lý thêm vào chi tiết hóa đơn.", MessageBoxButton.OK, MessageBoxImage.Information);
                            TabInfo.SelectedItem = tabHDDT;
                            // Selection and focus are queued at Loaded priority so they run after
                            // the switch to tabHDDT has been processed by the dispatcher.
                            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                            {
                                txtghi_chu_hddt.SelectAll();
                                txtghi_chu_hddt.Focus();
                            }));
                            QuitChk = true;
                        }
                        setTy_gia_hd(dtTop["ma_nt"].ToString().Trim());
                        // The detail-row limit applies only when hd_so is one of these four codes
                        // and IsFastEinvoice is true for the header's ma_dvcs.
                        string[] hddt_type = { "0", 
                                                 "1", 
                                                 "8", 
                                                 "9" };
                        if (!QuitChk && hddt_type.Any(ds => ds.Equals(drvTop["hd_so"].ToString())))
                        {
                            if (IsFastEinvoice(drvTop["ma_dvcs"].ToString()))
                            {
                                // The count covers the whole detail view, before rows with an
                                // empty tk_no are removed, so those rows also count toward
                                // M_LIMIT_HDDT_CT. With a limit of 10, eleven rows fail even if
                                // one of them would later be dropped.
                                int iCtRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                                if (iCtRow > StartUp.M_LIMIT_HDDT_CT)
                                {
                                    ExMessageBox.Show(3362, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    QuitChk = true;
                                }
                                
                            }
                        }
                        // An empty so_ct is not only reported. GetNewSoct places a new number in
                        // txtSo_ct and the header fields are refreshed, but the save still stops
                        // so the user sees the number before saving again.
                        if (!QuitChk && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                        {
                            ExMessageBox.Show(2365, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                            {
                                drvTop["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                drvTop["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                drvTop["so_ct_hddt"] = txtSo_ct.Text;
                            }
                            else
                            {
                                drvTop["mau_hddt"] = string.Empty;
                                drvTop["so_seri_hddt"] = string.Empty;
                                drvTop["so_ct_hddt"] = string.Empty;
                            }
                                
                            txtSo_ct.Focus();
                            QuitChk = true;
                        }



                        if (!QuitChk)
                        {

                            // The number check runs only when so_ct_hddt0, so_seri_hddt0 and
                            // mau_hddt0 are all empty. CheckSo_ct receives the header's transform,
                            // so_ct1 and so_ct2 as decimals, plus the typed number. On failure the
                            // number is replaced and the save stops, as in the empty-number case.
                            if (drvTop["so_ct_hddt0"].ToString().Trim() == string.Empty && drvTop["so_seri_hddt0"].ToString().Trim() == string.Empty && drvTop["mau_hddt0"].ToString().Trim() == string.Empty)
                                if (!CheckSo_ct(drvTop["transform"].ToString(),
                                Sys.Data.ToDec(drvTop["so_ct1"]),
                                Sys.Data.ToDec(drvTop["so_ct2"]), txtSo_ct.Text.Trim()))
                                {

                                    ExMessageBox.Show(3337, "Số hóa đơn không thuộc ký hiệu hiện hành!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                    if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                                    {
                                        drvTop["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                        drvTop["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                        drvTop["so_ct_hddt"] = txtSo_ct.Text;
                                    }
                                    else
                                    {
                                        drvTop["mau_hddt"] = string.Empty;
                                        drvTop["so_seri_hddt"] = string.Empty;
                                        drvTop["so_ct_hddt"] = string.Empty;
                                    }
                                  
                                   
                                    QuitChk = true;
                                }
                        }
                        // Runs whenever this block is entered, even after an earlier check here
                        // set QuitChk; it can add a stop but never clears one.
                        if (!CheckVoucherOutofDate())
                            QuitChk = true;

                    }
                }
                // Both paths meet here. An interactive save arrives with QuitChk false only when
                // every check passed; a sequence save always arrives with it false, since nothing
                // on that path sets it.
                if (!QuitChk)
                {
                    // Totals are refreshed before the customer and detail handling, and again
                    // after any exchange-rate adjustment below.
                    UpdateTotalHT();
                    if (!IsSequenceSave)
                    {
                        if (txtMa_kh.RowResult == null)
                            txtMa_kh.SearchInit();
                        // The customer form is considered only when the ma_kh lookup row lacks
                        // ma_so_thue, dia_chi or ten_kh, or lacks e_mail_hddt on a voucher whose
                        // sd_hddt_yn is "1". A null lookup row skips the whole block.
                        if (txtMa_kh.RowResult != null && (string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString().Trim())
                            || string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim())
                            || string.IsNullOrEmpty(txtMa_kh.RowResult["ten_kh"].ToString().Trim())
                            || (drvTop["sd_hddt_yn"].ToString().Trim() == "1"
                                    && string.IsNullOrEmpty(txtMa_kh.RowResult["e_mail_hddt"].ToString().Trim()))
                            ))
                        {
                            // showFrm is first set from the header's own copies of ma_so_thue,
                            // dia_chi and ten_kh_thue. The e-mail rules can then raise or clear
                            // it, and Edit mode or sua_kh_thue "1" finally clears it.
                            bool showFrm = false;
                            if (string.IsNullOrEmpty(drvTop["ma_so_thue"].ToString().Trim()) || string.IsNullOrEmpty(drvTop["dia_chi"].ToString().Trim()) || string.IsNullOrEmpty(drvTop["ten_kh_thue"].ToString().Trim()))
                                showFrm = true;
                            if (drvTop["sd_hddt_yn"].ToString().Trim() == "1" && !drvTop["ma_so_thue_dmkh"].ToString().Trim().Equals(""))
                            {
                                if (drvTop["e_mail_hddt_dmkh"].ToString().Trim() == "" && drvTop["e_mail_hddt"].ToString().Trim() == "")
                                {
                                    // When isrecieve_mail is anything other than "1", CheckKhHddt
                                    // must return at least one row, or a warning is shown and the
                                    // form is requested. When it is "1", the flag is cleared even
                                    // if a missing field already set it. Example: empty dia_chi,
                                    // sd_hddt_yn "1", a non-empty ma_so_thue_dmkh, both e-mail
                                    // fields empty and isrecieve_mail "1" ends with showFrm false.
                                    if (drvTop["isrecieve_mail"].ToString().Trim() != "1")
                                    {
                                        DataSet recordset = CheckKhHddt(drvTop["ma_kh"].ToString().Trim());
                                        if (recordset.Tables.Count == 0 || recordset.Tables[0].Rows.Count == 0)
                                        {
                                            showFrm = true;
                                            ExMessageBox.Show(7210, "Chưa vào thư điện tử!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        }
                                    }
                                    else
                                        showFrm = false;
                                }
                            }
                            if (currActionTask == SmDefine.ActionTask.Edit || drvTop["sua_kh_thue"].ToString().Trim() == "1")
                                showFrm = false;
                            // A false result from ShowFrmKHInfo ends the method outright instead
                            // of setting QuitChk.
                            if (showFrm)
                                if (!ShowFrmKHInfo())
                                    return;
                        }
                        UpdateVAT2Post();
                        // M_MST_CHECK "0" turns the check off, and an empty ma_so_thue is never
                        // tested. When CheckSumMaSoThue rejects the code, "1" only warns and lets
                        // the save continue; any other value blocks the save and focuses
                        // txtma_so_thue.
                        if (!QuitChk && !StartUpTrans.M_MST_CHECK.Equals("0") && !drvTop["ma_so_thue"].ToString().Trim().Equals("")
                           && !SysFunc.CheckSumMaSoThue(drvTop["ma_so_thue"].ToString().Trim()))
                        {
                            if (StartUpTrans.M_MST_CHECK.Equals("1"))
                                ExMessageBox.Show(1065, StartupBase.SysObj, "Mã số thuế không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            else
                            {
                                ExMessageBox.Show(1070, StartupBase.SysObj, "Mã số thuế không hợp lệ, không lưu được!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                QuitChk = true;
                                txtma_so_thue.Focus();
                            }
                        }
                        // These e-invoice customer checks need M_SD_HDDT "1", sd_hddt_yn "1" on
                        // the header and a non-empty ma_kh.
                        if (!QuitChk && Sys.Option.M_SD_HDDT.Equals("1") && drvTop["sd_hddt_yn"].ToString() == "1"
                            && drvTop["ma_kh"].ToString() != string.Empty)
                        {
                            // For NCC_DV_HDDT values other than "1", "3", "4" and "5", an empty
                            // one included, the customer must appear in CheckKhHddt's result.
                            if (StartUp.NCC_DV_HDDT != "4"
                                && StartUp.NCC_DV_HDDT != "3"
                                && StartUp.NCC_DV_HDDT != "5" && StartUp.NCC_DV_HDDT != "1")
                            {
                                DataSet recordset = CheckKhHddt(drvTop["ma_kh"].ToString().Trim());
                                if (recordset.Tables.Count == 0 || recordset.Tables[0].Rows.Count == 0)
                                {
                                    ExMessageBox.Show(3425, "Khách hàng [" + drvTop["ten_kh"].ToString().Trim() + "] chưa cập nhật khách hàng hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    txtMa_kh.IsFocus = true;
                                    QuitChk = true;
                                }
                            }

                            #region Kiểm gán HDG cho chứng từ sử dụng HDĐT
                            
                            // Only the first detail row's stt_rec_hdb is examined. a_yn is the
                            // three characters starting at index 1, so "ABCDE" gives "BCD". A
                            // non-empty value shorter than four characters throws, which the catch
                            // below handles.
                            string stt_rec_hdb = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString();
                            if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString()))
                            {
                                string a_yn = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec_hdb"].ToString().Substring(1, 3);
                                {
                                    if (stt_rec_hdb.ToString().Trim() != string.Empty)
                                    {
                                        // When CheckCusCodeF5 returns false for a_yn, stt_rec_hdb
                                        // and the trimmed txtMa_kh, the save stops and
                                        // Button_Click is called with null sender and arguments.
                                        if (!QuitChk && !SysFunc.CheckCusCodeF5(a_yn, stt_rec_hdb, txtMa_kh.Text.Trim()))
                                        {
                                            ExMessageBox.Show(3429, "Chứng từ sử dụng hóa đơn điện tử. Mã khách hàng của hóa đơn phải trùng với chứng từ!", MessageBoxButton.OK, MessageBoxImage.Information);
                                            QuitChk = true;
                                            Button_Click(null, null);
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                        // Selects this voucher's live detail rows by stt_rec and sorts them by the
                        // text of stt_rec0. Because the sort is by string, "10" comes before "9"
                        // unless the values share a fixed width.
                        DataRowView[] drArr = new DataView(StartUpTrans.DsTrans.Tables[1]).Cast<DataRowView>().Where(x =>
                         {
                             if (x.Row.RowState == DataRowState.Detached
                                 || x.Row.RowState == DataRowState.Deleted)
                                 return false;
                             return x["stt_rec"].ToString().Trim() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                         }).OrderBy(x => x["stt_rec0"].ToString()).ToArray<DataRowView>();
                        if (drArr.Length > 0)
                        {
                            // productIndex counts only the rows that are kept, so the new stt_rec0
                            // values have no gaps: with rows A, B (empty tk_no), C, row A gets 1
                            // and row C gets 2. It also picks the GrdCt record used to point at a
                            // failing row.
                            int productIndex = 0;

                            foreach (DataRowView rowView in drArr)
                            {
                                DataRowView dataRowView = rowView;
                                // stt_rec0 is rewritten through Sys.Var.M_FORMAT_STT_REC0 before
                                // the row is checked. Rows already processed keep their new
                                // numbers if a later row stops the save.
                                dataRowView["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, productIndex + 1);

                                // gia2 and gia_nt2 start as copies of gia and gia_nt on every row,
                                // including a row about to be removed.
                                dataRowView["gia2"] = dataRowView["gia"];
                                dataRowView["gia_nt2"] = dataRowView["gia_nt"];
                                if (string.IsNullOrEmpty(dataRowView.Row["tk_no"].ToString().Trim()))
                                {
                                    // The loop carries on after the removal because it walks the
                                    // drArr array, not the table. AcceptChanges right after
                                    // commits the removal, so the row does not remain as Deleted.
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(dataRowView.Row);
                                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                                }
                                else
                                {
                                    // For a voucher in the base currency M_ma_nt0, the base prices
                                    // are overwritten with the foreign ones, so gia equals gia_nt
                                    // and gia2 equals gia_nt2.
                                    if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                    {
                                        dataRowView["gia"] = dataRowView["gia_nt"];
                                        dataRowView["gia2"] = dataRowView["gia_nt2"];
                                    }

                                    #region Check mhh dvt goi y
                                    // Rows whose ma_loai is "90" need neither ma_thue_i nor
                                    // tk_thue_i. A missing value makes the matching cell active,
                                    // queues focus on the grid and returns from the method at
                                    // once.
                                    var ma_loai = dataRowView["ma_loai"].ToString().Trim();
                                    if (string.IsNullOrEmpty(dataRowView["ma_thue_i"].ToString().Trim()) && ma_loai != "90")
                                    {
                                        ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        QuitChk = true;
                                        GrdCt.ActiveCell = (GrdCt.Records[productIndex] as DataRecord).Cells["ma_thue_i"];
                                        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                                        {
                                            GrdCt.Focus();
                                        }));
                                        return;
                                    }
                                    if (!QuitChk && string.IsNullOrEmpty(dataRowView["tk_thue_i"].ToString().Trim()) && ma_loai != "90")
                                    {
                                        ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Information);
                                        QuitChk = true;
                                        GrdCt.ActiveCell = (GrdCt.Records[productIndex] as DataRecord).Cells["tk_thue_i"];
                                        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                                        {
                                            GrdCt.Focus();
                                        }));
                                        return;
                                    }
                                    #endregion
                                    productIndex++;
                                }
                            }
                        }
                        // Update Voucher Top

                        DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                        if (dr["ma_so_thue_dmkh"].ToString().Trim().Equals(""))
                            dr["isrecieve_mail"] = 0;
                        if (txtMa_qs.RowResult == null)
                        {
                            txtMa_qs.SearchInit();
                            DataRow qsRow = txtMa_qs.RowResult;
                            if (qsRow != null)
                                dr["sd_hddt_yn"] = GetSd_hddt_yn(qsRow["is_hddt"]);
                        }

                        // Update ton goc, ton quy doi                        
                        object sumtien_nt = StartUpTrans.DsTrans.Tables[1].Compute("sum(thue_nt)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        // Each Compute sums one column over the detail rows whose stt_rec matches
                        // the header. With no matching rows, or only nulls, the result is DBNull,
                        // which becomes 0 below. t_tien_nt, the sum of tien_nt2, is the figure the
                        // exchange-rate step uses.
                        object sumtien2 = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt2)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        object sumthue = StartUpTrans.DsTrans.Tables[1].Compute("sum(thue)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        object sumtien = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien2)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        decimal t_thue_nt = Convert.ToDecimal(sumtien_nt.Equals(System.DBNull.Value) == true ? 0 : sumtien_nt);
                        decimal t_tien_nt = Convert.ToDecimal(sumtien2.Equals(System.DBNull.Value) == true ? 0 : sumtien2);
                        decimal t_thue = Convert.ToDecimal(sumthue.Equals(System.DBNull.Value) == true ? 0 : sumthue);
                        decimal t_tien = Convert.ToDecimal(sumtien.Equals(System.DBNull.Value) == true ? 0 : sumtien);

                        #region Phan chenh lech ty gia 109pn
                        if (!QuitChk)
                        {
                            // The rounding adjustment applies only to a foreign-currency voucher
                            // that has grid records, a non-zero txtTy_gia and Chksua_tien not
                            // ticked.
                            decimal tyGia = txtTy_gia.nValue;
                            if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()) && GrdCt.Records.Count > 0 && tyGia != 0 && !Chksua_tien.IsChecked.Value)
                            {
                                decimal sumOri = 0;
                                // Counts rows that carry a base amount tien2 but a zero foreign
                                // amount tien_nt2; the adjustment never lands on such rows. sumOri
                                // is that count as a decimal.
                                int tienZero = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() && b.Field<decimal?>("tien_nt2") == 0 && b.Field<decimal?>("tien2") != 0).Count();
                                decimal.TryParse(tienZero.ToString(), out sumOri);

                                // With no such rows, txtt_tien is set to the rate times t_tien_nt,
                                // rounded to M_ROUND. The whole difference from the rows' tien2
                                // total then goes onto the first grid record. Example: rate 3 and
                                // t_tien_nt 100 give 300; if the rows' tien2 sum to 299, the first
                                // record's tien2 rises by 1.
                                if (sumOri == 0)
                                {
                                    decimal valueNgtye1 = SysFunc.Round(tyGia * t_tien_nt, StartUpTrans.M_ROUND);
                                    txtt_tien.Value = valueNgtye1;
                                    decimal sumAllTien = 0;
                                    decimal? sumTienNT = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien2"));
                                    if (sumTienNT != null)
                                        decimal.TryParse(sumTienNT.ToString(), out sumAllTien);

                                    (GrdCt.Records[0] as DataRecord).Cells["tien2"].Value = Convert.ToDecimal((GrdCt.Records[0] as DataRecord).Cells["tien2"].Value) + (valueNgtye1 - sumAllTien);
                                    UpdateTotalHT();
                                }
                                else if (sumOri < GrdCt.Records.Count)
                                {
                                    // When some records are of that kind but not all, the same
                                    // difference goes onto the first record that is not. If every
                                    // record is, sumOri equals the record count and no record is
                                    // adjusted.
                                    decimal valueNgtye1 = SysFunc.Round(tyGia * t_tien_nt, StartUpTrans.M_ROUND);
                                    txtt_tien.Value = valueNgtye1;
                                    decimal sumAllTien = 0;
                                    decimal? sumTienNT =  StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("tien2"));
                                    if (sumTienNT != null)
                                        decimal.TryParse(sumTienNT.ToString(), out sumAllTien);
                                    for (int j = 0; j < GrdCt.Records.Count; j++)
                                    {
                                        DataRecord dr1 = GrdCt.Records[j] as DataRecord;
                                        decimal tien_nt2 = 0, tien2 = 0;
                                        decimal.TryParse(dr1.Cells["tien_nt2"].Value.ToString(), out tien_nt2);
                                        decimal.TryParse(dr1.Cells["tien2"].Value.ToString(), out tien2);
                                        // Records with a zero tien_nt2 and a non-zero tien2 are
                                        // passed over; the loop stops after adjusting one record.
                                        if (tien_nt2 == 0 && tien2 != 0)
                                            continue;
                                        dr1.Cells["tien2"].Value = (tien2 + (valueNgtye1 - sumAllTien));
                                        break;
                                    }
                                    UpdateTotalHT();
                                }
                            } 

                            // An empty ma_gd is filled from DmctInfo and an empty ma_dvcs from the
                            // M_MA_DVCS option. This sits inside the interactive branch, so a
                            // sequence save keeps whatever the header already holds.
                            if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString()))
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];

                            if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
                        }
                        #endregion

                    }
                    // The save itself starts here and is reached by both paths while QuitChk is
                    // still false.
                    if (!QuitChk)
                    {
                        // AYMT is a one-row copy of the header with the same schema; the changes
                        // made to it below do not touch the DsTrans row.
                        DataTable AYMT = StartUpTrans.DsTrans.Tables[0].Clone();

                        AYMT.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        // status is set to 0 only for interactive saves; a sequence save writes
                        // the header's status unchanged.
                        if (!IsSequenceSave)
                        {
                            // Hien tra back trang thai
                            AYMT.Rows[0]["status"] = 0;
                        }
                        // ten_kh_ph keeps the original ten_kh, and a non-empty ten_kh_thue then
                        // replaces ten_kh, in the copy only.
                        AYMT.Rows[0]["ten_kh_ph"] = AYMT.Rows[0]["ten_kh"];
                        if (AYMT.Rows[0]["ten_kh_thue"].ToString().Trim() != "")
                            AYMT.Rows[0]["ten_kh"] = AYMT.Rows[0]["ten_kh_thue"];
                        // The header copy is written to the table named by DmctInfo m_phdbf, keyed
                        // on stt_rec.
                        DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", AYMT, "stt_rec;row_id");
                        // AYDT collects copies of every row in the detail DefaultView. For
                        // interactive saves the DsTrans rows themselves are first stamped with the
                        // header's ngay_ct and so_ct and with StartUpTrans.Ma_ct, so the form
                        // keeps those values after the save.
                        DataTable AYDT = StartUpTrans.DsTrans.Tables[1].Clone();
                        foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            if (!IsSequenceSave)
                            {
                                dr["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                dr["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                                dr["ma_ct"] = StartUpTrans.Ma_ct;
                                // In the base currency, tien2 and thue take the foreign-currency
                                // values, matching the price copy made earlier.
                                if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                                {
                                    dr["tien2"] = dr["tien_nt2"];
                                    dr["thue"] = dr["thue_nt"];
                                }
                            }

                            AYDT.Rows.Add(dr.Row.ItemArray);
                        }

                        // The detail rows go to the table named by DmctInfo m_ctdbf for this
                        // stt_rec. A false result shows a message and returns before the post-save
                        // checks, the number registration and the release.
                        if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), AYDT, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1080, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            return;
                        }

                        if (!IsSequenceSave)
                        {
                            #region Kiểm tra phát hành tự in
                            //KIEM TRA BAT TU DONG PHAT HANH
                            if ((!StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")
                                && drvTop["sd_hddt_yn"].ToString().Trim() == "1"
                                && !drvTop["ma_nt"].ToString().Trim().Equals("VND"))
                                || (!StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0")
                                && drvTop["sd_hddt_yn"].ToString().Trim() == "1")
                                )
                            {
                                // Reached only by interactive saves, after the data has been
                                // written. The header must carry a ty_gia_hd greater than 0 when
                                // the base currency is not VND and sd_hddt_yn is "1", and either
                                // M_RELEASED_FC is "0", or it is "1" and the voucher currency is
                                // not VND. An empty or unparsable value counts as 0.
                                decimal value_so = 0;
                                decimal.TryParse(drvTop["ty_gia_hd"].ToString(), out value_so);
                                if (value_so <= 0)
                                {
                                    ExMessageBox.Show(191104, "Chưa vào tỷ giá hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                                    TabInfo.SelectedItem = tabHDDT;
                                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                                    {
                                        txtTy_gia_hd.SelectAll();
                                        txtTy_gia_hd.Focus();
                                    }));

                                    QuitChk = true;
                                }
                            }
                            #endregion

                            #region Kiểm tra data
                            if (!QuitChk)
                            {
                                // CheckData receives 0 in Edit mode and 1 otherwise. Its first
                                // table lists problem codes in column 0, with a detail-row index
                                // in column 1 for the CT codes. Further tables hold the details
                                // read by PH02.
                                dsCheckData = StartUp.CheckData(currActionTask == SmDefine.ActionTask.Edit? 0:1);
                                dsCheckData.Tables[0].AcceptChanges();
                                if (dsCheckData.Tables.Count > 0)
                                {
                                    // Each handled row is removed from the result table after its
                                    // case runs. Once a case sets QuitChk, the next pass breaks
                                    // out, so only the first blocking problem is shown. Codes not
                                    // listed below are passed over.
                                    foreach (DataRowView drV in dsCheckData.Tables[0].DefaultView)
                                    {
                                        if (QuitChk)
                                        {
                                            break;
                                        }
                                        switch (drV[0].ToString())
                                        {
                                            case "PH01":
                                                // M_trung_so "1" lets the user keep a duplicate
                                                // number after a Yes/No prompt. "2" refuses it, with
                                                // a message naming the number and book when IsQsHDDT
                                                // is true. Any other value accepts the duplicate
                                                // silently.
                                                if (StartUpTrans.M_trung_so.Equals("1"))
                                                {
                                                    if (ExMessageBox.Show(1085, StartupBase.SysObj, "Số chứng từ đã tồn tại, số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", "Xac nhan nhap lieu"
                                                        , System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                                                    {
                                                        txtSo_ct.SelectAll();
                                                        txtSo_ct.Focus();
                                                        QuitChk = true;
                                                    }
                                                }
                                                else if (StartUpTrans.M_trung_so.Equals("2"))
                                                {
                                                    if (IsQsHDDT)
                                                        ExMessageBox.Show(1479, "Số hóa đơn [" + txtSo_ct.Text.ToString().Trim() + "] của ký hiệu [" + drvTop["ma_qs"].ToString().Trim() + "] đã có!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                    else
                                                        ExMessageBox.Show(1090, StartupBase.SysObj, "Số chứng từ đã tồn tại!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    QuitChk = true;
                                                }
                                                break;
                                            case "PH02":
                                                // PH02 is ignored in Edit mode and when CheckData
                                                // returned only one table. iDate comes from the
                                                // second table and iRow from the fourth. iDate 1
                                                // focuses txtNgay_ct, 2 focuses the book, and 3,
                                                // unless IsCtrlF3 is set, shows ten_tthd from the
                                                // fifth table in lower case and replaces the number.
                                                // Other values pass.
                                                if (currActionTask == SmDefine.ActionTask.Edit)
                                                    break;
                                                if (dsCheckData.Tables.Count <= 1)
                                                    break;

                                                int iDate = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
                                                int iRow = Convert.ToInt32(dsCheckData.Tables[3].Rows[0][0]);
                                                switch (iDate)
                                                {
                                                    case 1:
                                                        ExMessageBox.Show(1095, SysO, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                                        txtNgay_ct.Focus();
                                                        QuitChk = true;
                                                        break;
                                                    case 2:
                                                        ExMessageBox.Show(1100, SysO, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                                        txtMa_qs.IsFocus = true;
                                                        QuitChk = true;
                                                        break;
                                                    case 3:
                                                        if (!IsCtrlF3)
                                                        {
                                                            string ten_tthd = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                                                            ExMessageBox.Show(3321, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + ten_tthd + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                            QuitChk = true;
                                                        }
                                                        break;
                                                }
                                                break;
                                            // With IsCtrlF3 set, PH03 passes without stopping, as
                                            // does PH02 case 3; otherwise the number is replaced
                                            // with a fresh one from GetNewSoct.
                                            case "PH03":
                                                if (!IsCtrlF3)
                                                {
                                                    ExMessageBox.Show(505, "Số hóa đơn không liên tục!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                    QuitChk = true;
                                                    txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                }

                                                break;

                                            // PH04 and PH05 block the save in every case and focus
                                            // txtMa_nx and txtTk_du_voi_Tk_thue respectively.
                                            case "PH04":
                                                ExMessageBox.Show(1115, StartupBase.SysObj, "Tk có là tài khoản tổng hợp không lưu được!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                                QuitChk = true;
                                                txtMa_nx.IsFocus = true;
                                                break;
                                            case "PH05":
                                                ExMessageBox.Show(1120, StartupBase.SysObj, "Tk đ.ứng với tk thuế là tk tổng hợp, không lưu được!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                                QuitChk = true;
                                                txtTk_du_voi_Tk_thue.IsFocus = true;
                                                break;
                                            case "PH08"://genpn
                                                // The duplicate rule for the second number comes
                                                // from the chkso_ct column of the txtMa_qs_ndvf book
                                                // row. With no row it stays "0" and a PH08 duplicate
                                                // is accepted; "1" asks the user, and "2" refuses.
                                                string lpnKD = "0";
                                                if (txtMa_qs_ndvf.RowResult != null)
                                                    lpnKD = txtMa_qs_ndvf.RowResult["chkso_ct"].ToString().Trim();
                                                if (lpnKD.Equals("1"))
                                                {
                                                    if (ExMessageBox.Show(1486, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs_ndvf.Text).Trim() + "]. Có lưu chứng từ này không?"
                                                        , System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                                                    {
                                                        txtSo_ct_ndvf.SelectAll();
                                                        txtSo_ct_ndvf.Focus();
                                                        QuitChk = true;
                                                    }
                                                }
                                                else if (lpnKD.Equals("2"))
                                                {
                                                    ExMessageBox.Show(1475, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Information);
                                                    txtSo_ct_ndvf.SelectAll();
                                                    txtSo_ct_ndvf.Focus();
                                                    QuitChk = true;
                                                }
                                                break;
                                            case "CT01":
                                                // Column 1 carries the index of the failing detail
                                                // row. It is used directly as a GrdCt record index
                                                // to select the tk_no cell here and the tk_thue_i
                                                // cell for CT02.
                                                int iRow1 = Convert.ToInt16(drV[1]);
                                                ExMessageBox.Show(1125, StartupBase.SysObj, "Tk doanh thu là tk tổng hợp, không lưu được!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                                QuitChk = true;
                                                GrdCt.ActiveCell = (GrdCt.Records[iRow1] as DataRecord).Cells["tk_no"];
                                                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                                                {
                                                    GrdCt.Focus();
                                                }));
                                                break;
                                            case "CT02":
                                                int iRow2 = Convert.ToInt16(drV[1]);
                                                ExMessageBox.Show(1130, StartupBase.SysObj, "Tk thuế là tk tổng hợp, không lưu được!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                                QuitChk = true;
                                                GrdCt.ActiveCell = (GrdCt.Records[iRow2] as DataRecord).Cells["tk_thue_i"];
                                                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                                                {
                                                    GrdCt.Focus();
                                                }));
                                                break;
                                        }

                                        // The result rows were accepted right after CheckData
                                        // returned, so this Remove takes each handled row out of
                                        // the table immediately.
                                        dsCheckData.Tables[0].Rows.Remove(drV.Row);
                                    }

                                }
                                // When the checks pass and IsNd51 is true, UpdateNewSoCt is called
                                // with the book code. In Edit mode with a found book row,
                                // UpdateNewNgayCt also receives the number as converted by
                                // GetCurrentSo_ct with the book's transform.
                                if (!QuitChk && IsNd51)
                                {
                                    // SO LIEU
                                    if (txtMa_qs.RowResult == null)
                                        txtMa_qs.SearchInit();
                                    UpdateNewSoCt(SysO, txtMa_qs.Text);
                                    if (currActionTask == SmDefine.ActionTask.Edit && txtMa_qs.RowResult != null)
                                        UpdateNewNgayCt(SysO, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
                                }
                            }
                            #endregion Kiểm tra data
                        }

                        // The release step runs only if no post-save check set QuitChk; the header
                        // and detail rows have already been written whichever way this goes.
                        if (!QuitChk)
                        {
                            #region Phat hanh hoa don
                            // For new and copied vouchers, the same stored procedure runs twice
                            // with @ma_qs and @so_ct: once for the invoice book and number, once
                            // for txtMa_qs_ndvf and txtSo_ct_ndvf. Its name is the third entry of
                            // Process_Store when that array has more than two entries, otherwise
                            // SetSoct.
                            if (currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Copy)
                            {
                                CmdInfo = "EXEC  {0} @ma_qs, @so_ct";
                                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2)
                                    CmdInfo = string.Format(CmdInfo, StartUpTrans.Process_Store[2]);
                                else
                                    CmdInfo = string.Format(CmdInfo, "SetSoct");
                                SqlCommand cmdSoct = new SqlCommand(CmdInfo);
                                cmdSoct.Parameters.AddWithValue("@ma_qs", txtMa_qs.Text.Trim());
                                cmdSoct.Parameters.AddWithValue("@so_ct", txtSo_ct.Text.Trim());
                                Sql.ExcuteNonQuery(cmdSoct);
                                CmdInfo = "EXEC  {0} @ma_qs, @so_ct";
                                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2)
                                    CmdInfo = string.Format(CmdInfo, StartUpTrans.Process_Store[2]);
                                else
                                    CmdInfo = string.Format(CmdInfo, "SetSoct");
                                SqlCommand cmdSoctNdvf = new SqlCommand(CmdInfo);
                                cmdSoctNdvf.Parameters.AddWithValue("@ma_qs", txtMa_qs_ndvf.Text.Trim());
                                cmdSoctNdvf.Parameters.AddWithValue("@so_ct", txtSo_ct_ndvf.Text.Trim());
                                Sql.ExcuteNonQuery(cmdSoctNdvf);
                            }

                            // _stt_rec1 is read from the first detail row before the header row is
                            // moved, and is passed to the release together with the header row.
                            string _stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                            if (!IsSequenceSave)
                            {
                                // GetiRow gives the position of this stt_rec in the header table,
                                // and iRow holds the position the form tracks. When they differ,
                                // the row is copied into a new row at the new position and the
                                // original is removed.
                                int i = GetiRow(StartUpTrans.DsTrans.Tables[0], StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());

                                if (iRow != i)
                                {
                                    System.Data.DataRow dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                    System.Data.DataRow newdr = StartUpTrans.DsTrans.Tables[0].NewRow();
                                    newdr.ItemArray = dr.ItemArray;
                                    // With iRow 5 and i 2, the copy goes in at 2, the original
                                    // slides to 6 and is removed, leaving the copy at 2. With iRow
                                    // 1 and i 4, the copy goes in at 5, and removing the original
                                    // at 1 shifts it down to 4.
                                    if (iRow > i)
                                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newdr, i);
                                    else
                                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newdr, i + 1);
                                    // AcceptChanges before and after the Remove commits both
                                    // steps, so afterwards the table holds no Added or Deleted row
                                    // from the move.
                                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                    StartUpTrans.DsTrans.Tables[0].Rows.Remove(dr);
                                    StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                    iRow = i;
                                }

                                // Syvario ve che do View
                                IsInEditMode.Value = false;
                                // Only interactive saves leave edit mode; a sequence save keeps
                                // the current action task.
                                currActionTask = SmDefine.ActionTask.View;
                            }
                            // The header row is taken after any re-placement so the release reads
                            // the row that stays in the table.
                            var drvRelease = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                            // HddtAddReleaseSingle runs on a new thread that V_Nhan does not wait
                            // for, so LoadButtonPhatHanh below can run before the release has
                            // finished.
                            ThreadStart starter = new ThreadStart(() => HddtAddReleaseSingle(drvRelease, _stt_rec1));
                            // A new Thread is a foreground thread by default, so a release still
                            // running keeps the process alive until it ends.
                            new Thread(starter).Start();
                            #endregion
                        }
                    }
                }
                // Reached after a completed save, after any check that set QuitChk, and after a
                // sequence save. It is skipped by every early return and by exceptions.
                LoadButtonPhatHanh();
            }
            catch (Exception exception)
            {
                // Any exception raised above, such as a bad row index or a failed conversion, is
                // handed to ErrorLog.CatchMessage, and the method ends without rethrowing.
                ErrorLog.CatchMessage(exception);
            }
        }
        #endregion
        }
}
