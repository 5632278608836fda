/*
 * Validates the voucher held in StartUpTrans.DsTrans and then saves it. Tables[0].DefaultView[0]
 * is the master row and Tables[1] holds the detail lines bound to GrdCt. V_Nhan first refreshes
 * the e-invoice fields from the ma_qs lookup. It then runs a long chain of checks; each failing
 * check shows a message, usually moves focus and sets a local error flag, and most checks are
 * skipped when IsSequenceSave is true. If every check passes, it writes a copy of the master and
 * then the details through DataProvider, acts on the findings of StartUp.CheckData, advances the
 * number with a stored procedure and can open FrmTaoPT. A CallBack object collects that data and
 * its _callpt runs on a new thread, after which the master row is moved to its sorted position and
 * the form leaves edit mode.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using Sm.Web.Report;
using Sm;
using SmErrorLib;
using SmVoucherLib;

namespace ARCTHD7
{
    /// <summary>
    /// Interaction logic for ARCTHD7.xaml
    /// </summary>
    public partial class FrmARCTHD7 : FormTrans
    {
        /// <summary>
        /// Reads and writes the master row Tables[0].DefaultView[0] and the detail view of
        /// Tables[1] throughout, so both must be loaded before it is called. Failures are reported
        /// by returning early or by setting the local error flag, not by throwing.
        /// </summary>
        void V_Nhan()
        {
            // SearchInit refreshes txtMa_qs.RowResult from the ma_qs now entered, so the is_hddt,
            // mau_hd and so_seri values read next belong to that entry rather than an earlier one.
            txtMa_qs.SearchInit();
            // When GetSd_hddt_yn of is_hddt gives 1, the master takes mau_hddt and so_seri_hddt
            // from the lookup row and so_ct_hddt from the typed number. Otherwise all three are
            // blanked, so values left from another ma_qs are not saved. The same block is repeated
            // below each time so_ct is replaced.
            if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;
            }
            else
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
            }

            // When xuly is "2", the trimmed ghi_chu_hddt text may hold at most 126 characters, so
            // 127 characters block the save. This branch does nothing else: the whole save is
            // skipped and focus goes back to that box.
            if (txtxuly.Text.Trim().Equals("2") && txtghi_chu_hddt.Text.Trim().Length > 126)
            {
                ExMessageBox.Show(9042020, "Nội dung thông tin thêm quá dài, chọn xử lý thêm vào chi tiết hóa đơn.");
                // The tab is switched first. The focus call is queued at Background priority so it
                // runs after the tab content has been laid out and can take focus.
                TabInfo.SelectedItem = tabHDDT;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    txtghi_chu_hddt.SelectAll();
                    txtghi_chu_hddt.Focus();
                }));
            }
            else
            {
                //Multi tax

                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    // In multi-tax mode the master's ma_thue, thue_suat and tk_thue_co are copied
                    // from the first detail line in the view. With no lines, the master keeps its
                    // old values.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thue"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_thue_i"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_suati"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_co"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_thue_i"];
                    }
                }
                //End

                setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                // The line-count limit applies only while tinh_trang_hddt is one of these four
                // codes and IsFastEinvoice accepts the master's ma_dvcs.
                string[] lv = new string[] { "0", "1", "8", "9" };
                if (lv.Any(x => x == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString()))
                    if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                    {
                        int rowCount = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
                        // The number of detail lines must not exceed StartUp.M_LIMIT_HDDT_CT; with
                        // a limit of 20, a voucher with 21 lines stops here. This return comes
                        // before the try, so SetLabelTyGiaHD and the isCopy reset at the end are
                        // skipped.
                        if (rowCount > StartUp.M_LIMIT_HDDT_CT)
                        {
                            ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!");
                            return;
                        }
                    }

                // Everything from here to the catch runs inside one try. Any exception is passed
                // to ErrorLog.CatchMessage and not rethrown, and the method then runs the two
                // closing statements.
                try
                {
                    // PhanBoThueInCT_CBTien is called only for an interactive save, and only when
                    // IsInEInvoice.Value is false.
                    if (!IsSequenceSave && !IsInEInvoice.Value)
                    {
                        PhanBoThueInCT_CBTien();
                    }
                    // error gathers the result of the checks below. Once it is true, most later
                    // checks are guarded by !error, so usually only the first failure is reported
                    // and focused.
                    bool error = false;

                    // A sequence save skips this whole block of interactive checks and goes
                    // straight on to the txtHt_tt check.
                    if (!IsSequenceSave)
                    {
                        // Pending detail changes are accepted and the grid leaves edit mode, so a
                        // value still being typed into a cell reaches Tables[1] before the rows
                        // are read.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                        // The type test is exact, so only a TextBoxAutoComplete itself qualifies,
                        // not a subclass. Its ParentControl validates the value being left, and a
                        // false result abandons the save with focus still there.
                        if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                        {
                            var temp = Keyboard.FocusedElement as TextBoxAutoComplete;
                            if (temp.ParentControl != null)
                            {
                                if (!temp.ParentControl.CheckLostFocus())
                                {
                                    return;
                                }
                            }
                        }

                        // A voucher with no grid records cannot be saved. A new line is created
                        // with its first cell active, focus is queued to the grid, and the method
                        // returns.
                        if (GrdCt.Records.Count == 0)
                        {
                            ExMessageBox.Show(250, "Chưa nhập tên h.hóa, d.vụ!");
                            // WinAPISenkey sends Alt with Key.D1 before the new line is created.
                            WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1);
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[0];
                            // The active record is Records[0], which assumes NewRowCt leaves
                            // exactly one record when the grid was empty.
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells[0];
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                GrdCt.Focus();
                            }));
                            return;
                        }

                        {
                            // Every detail line needs a non-blank ten_vt after trimming. The first
                            // blank one returns at once, with that line's ten_vt cell active.
                            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                            {
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ten_vt"].ToString().Trim()))
                                {
                                    ExMessageBox.Show(250, "Chưa nhập tên h.hóa, d.vụ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ten_vt"];
                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                    {
                                        GrdCt.Focus();
                                    }));
                                    return;
                                }
                                //Multi Tax
                                string ma_loai = StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_loai"].ToString().Trim();
                                // loai_thue is read from the master on each pass. The per-line
                                // checks below run only in multi-tax mode and only when loai_thue
                                // is not "9".
                                var loai_thue = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_thue"].ToString().Trim();
                                // Because of !error, no line is checked for ma_thue_i or tk_thue_i
                                // after one line has failed. The loop still runs to the end for
                                // the ten_vt test.
                                if (!error && StartUp.M_MUTI_TAX_HDDT == "1" && !loai_thue.Equals("9"))
                                {

                                    // Lines with ma_loai "90" need neither ma_thue_i nor
                                    // tk_thue_i. For other lines, a blank ma_thue_i is reported
                                    // before a blank tk_thue_i, so one line never gives both
                                    // messages.
                                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ma_thue_i"].ToString().Trim()) && ma_loai != "90")
                                    {
                                        ExMessageBox.Show(784, StartupBase.SysObj, "Chưa vào mã thuế suất!", "");
                                        error = true;
                                        GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ma_thue_i"];
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                        {
                                            GrdCt.Focus();
                                        }));
                                    }

                                    if (!error && ma_loai != "90" && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tk_thue_i"].ToString().Trim()))
                                    {
                                        ExMessageBox.Show(789, StartupBase.SysObj, "Chưa vào tk thuế!", "");
                                        error = true;
                                        GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["tk_thue_i"];
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                        {
                                            GrdCt.Focus();
                                        }));
                                    }
                                }

                            }
                        }

                        // The lookup is refreshed again so that RowResult matches ma_qs for the
                        // later checks.
                        if (!error)
                        {
                            txtMa_qs.SearchInit();
                        }



                        #region MultiTax 3/1/2019
                        //Multi Tax


                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim()))
                        {
                            // The ma_kh, ngay_ct and date-range checks form one else-if chain, so
                            // at most one of these three messages appears per attempt.
                            ExMessageBox.Show(255, "Chưa có mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtMa_kh.IsFocus = true;
                            error = true;
                        }
                        //Ngày hạch toán

                        else if (txtNgay_ct.dValue == default(DateTime))
                        {
                            // A dValue still equal to default(DateTime) is taken to mean that no
                            // date was entered.
                            ExMessageBox.Show(265, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtNgay_ct.Focus();
                            error = true;
                        }

                        //Ngày bắt đầu
                        else if (StartUp.M_NGAY_BAT_DAU != null && ((!txtNgay_ct.IsValueValid)
                            || (txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU
                            || txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)))
                        {
                            // The range rule applies only when M_NGAY_BAT_DAU is set. The date
                            // must be valid and lie between M_NGAY_BAT_DAU and M_NGAY_KET_THUC
                            // inclusive; a date one day before M_NGAY_BAT_DAU is rejected.
                            ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            error = true;
                            txtNgay_ct.Focus();
                        }
                        // When the option M_SD_HDDT is "1" and the master's sd_hddt_yn is "1",
                        // ma_kh must have at least one row in khhddt with status 1 or 2. The query
                        // passes ma_kh as a parameter.
                        if (!error && StartUp.M_SD_HDDT.ToString().Equals("1") && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString() == "1")
                        {
                            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString() != string.Empty)
                                if (Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand
                                {
                                    CommandText = "SELECT * FROM khhddt WHERE ma_kh=@ma_kh AND status in (1,2)",
                                    Parameters = { new System.Data.SqlClient.SqlParameter("@ma_kh", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString()) }
                                }).Tables[0].Rows.Count == 0)
                                {
                                    // The name in the message comes from ten_kh when M_LAN is "V"
                                    // and from ten_kh2 otherwise, both taken from
                                    // txtMa_kh.RowResult.
                                    ExMessageBox.Show(999, "Khách hàng [" + (StartUpTrans.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString().Trim() : txtMa_kh.RowResult["ten_kh2"].ToString().Trim()) + "] chưa cập nhật khách hàng hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    error = true;
                                    txtMa_kh.IsFocus = true;
                                }
                        }
                        //Loại thuế
                        if (!error && string.IsNullOrEmpty(txtLoaiThue.Text.Trim()))
                        {
                            // loai_thue, then kieu, then (when loai_thue is "2") the nhom value
                            // are required in that order. TabInfo.SelectedIndex 4 is set before
                            // focusing so the box is visible.
                            ExMessageBox.Show(736, "Chưa vào loại thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            error = true;
                            txtLoaiThue.Focus();
                        }
                        //Kiểu
                        if (!error && string.IsNullOrEmpty(txtKieu.Text.Trim()))
                        {
                            ExMessageBox.Show(737, "Chưa vào kiểu ghi thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            error = true;
                            //Multi Tax
                            TabInfo.SelectedIndex = 4;
                            //End
                            txtKieu.Focus();

                        }
                        //Nhóm hóa đơn
                        if (!error && (txtLoaiThue.Text.Trim().Equals("2")) && string.IsNullOrEmpty(txtNhomHd.Text.Trim()))
                        {
                            ExMessageBox.Show(735, "Chưa vào nhóm hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            error = true;
                            //Multi Tax
                            TabInfo.SelectedIndex = 4;
                            //End
                            txtNhomHd.IsFocus = true;
                        }

                        bool IsValidateNhomHD = (bool)txtNhomHd.CheckLostFocus();

                        if (!error && txtLoaiThue.Text.Trim().Equals("2") && !string.IsNullOrEmpty(txtNhomHd.Text.Trim()) && (!txtNhomHd.CheckLostFocus()))
                        {
                            // A non-empty txtNhomHd must also pass the CheckLostFocus validation
                            // of its lookup when loai_thue is "2".
                            ExMessageBox.Show(739, "Nhóm hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            error = true;
                            //Multi Tax
                            TabInfo.SelectedIndex = 4;
                            //End
                            txtNhomHd.IsFocus = true;
                        }
                        //Mã thuế
                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_thue"].ToString().Equals("1") || StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_thue"].ToString().Equals("2"))
                        {
                            //Multi Tax
                            if (StartUp.M_MUTI_TAX_HDDT != "1")
                            {
                                //End
                                if (!error && string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thue"].ToString().Trim()))
                                {
                                    // These master-level checks on ma_thue and the tax accounts
                                    // run only for loai_thue "1" or "2" when multi-tax mode is
                                    // off. Focus goes to txtMa_thue for "1" and to txtMa_thue30
                                    // for "2".
                                    ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    //Multi Tax
                                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_thue"].ToString().Equals("1"))
                                        txtMa_thue.IsFocus = true;
                                    else
                                        txtMa_thue30.IsFocus = true;
                                    //End
                                    error = true;
                                }
                                //TK Thuế
                                if (!error && string.IsNullOrEmpty(txtTk_thue_co.Text.Trim()))
                                {
                                    // A blank txtTk_thue_co also sends focus to the ma_thue box
                                    // that matches loai_thue, not to txtTk_thue_co.
                                    ExMessageBox.Show(738, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    error = true;
                                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_thue"].ToString().Equals("1"))
                                        txtMa_thue.IsFocus = true;
                                    else
                                        txtMa_thue30.IsFocus = true;
                                }
                                if (!error && !txtTk_thue_co.CheckLostFocus())
                                {
                                    // A txtTk_thue_co that is filled in must also pass its lookup
                                    // validation through CheckLostFocus.
                                    ExMessageBox.Show(740, "Tk thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    error = true;
                                    txtTk_thue_co.IsFocus = true;
                                }

                                if (!error && string.IsNullOrEmpty(txtTk_thue_no.Text.Trim())
                                    && !txtTk_thue_no.CheckLostFocus())
                                {
                                    // Message id 740 is shared with the txtTk_thue_co validation
                                    // above.
                                    ExMessageBox.Show(740, "Chưa vào tk đối ứng tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    error = true;
                                    txtTk_thue_no.IsFocus = true;
                                }
                            }
                        }


                        #endregion
                        // The ma_qs and so_ct rules depend on IsNd51. Without it, the typed number
                        // is simply required. With it, a blank number is replaced by a new one and
                        // the number is tested against the master row's transform, so_ct1 and
                        // so_ct2.
                        if (!error)
                            if (!IsNd51)
                            {
                                // ma_qs is read from the master row here, not from the text box.
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                                {
                                    ExMessageBox.Show(1240, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    error = true;
                                    txtMa_qs.IsFocus = true;
                                }
                                if (string.IsNullOrEmpty(txtSo_ct.Text.Trim()))
                                {
                                    // The blank number is only trimmed and focused, and the
                                    // e-invoice fields are rebuilt. error stays true, so the user
                                    // has to enter a number and save again.
                                    ExMessageBox.Show(275, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtSo_ct.Text = txtSo_ct.Text.Trim();
                                    txtSo_ct.Focus();
                                    txtMa_qs.SearchInit();
                                    // so_ct_hddt copies txtSo_ct.Text, so the rebuild keeps it in
                                    // line with the number now in the box.
                                    if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                                    {
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;
                                    }
                                    else
                                    {
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                                    }
                                    error = true;
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                                {
                                    ExMessageBox.Show(1240, "Chưa nhập quyển chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    error = true;
                                    txtMa_qs.IsFocus = true;
                                }
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString()) && !error)
                                {
                                    // A blank so_ct is filled with GetNewSoct for the current
                                    // ma_qs. error is still set, so the user sees the new number
                                    // before saving again.
                                    ExMessageBox.Show(295, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    error = true;
                                    txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                    txtMa_qs.SearchInit();
                                    if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                                    {
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;
                                    }
                                    else
                                    {
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                                    }
                                }

                                // CheckSo_ct gets transform, so_ct1 and so_ct2 from
                                // Tables[0].Rows[iRow] (not from DefaultView[0]), with the two
                                // bounds converted by ParseDecimal, plus the trimmed typed number.
                                // A false result replaces the number with GetNewSoct and stops the
                                // save.
                                if (!error && !CheckSo_ct(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["transform"].ToString(), ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct1"]), ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct2"]), txtSo_ct.Text.Trim()))
                                {
                                    ExMessageBox.Show(300, "Số hóa đơn không thuộc ký hiệu hiện hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                    txtMa_qs.SearchInit();
                                    if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                                    {
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;
                                    }
                                    else
                                    {
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                                    }
                                    error = true;
                                }
                            }
                    }
                    //ht_tt
                    if (!error && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && !IsEInvoice)
                    {
                        // txtHt_tt must be filled when sd_hddt_yn is "1" and IsEInvoice is false.
                        // This check and the next one also run on a sequence save.
                        if (string.IsNullOrEmpty(txtHt_tt.Text.Trim()))
                        {
                            ExMessageBox.Show(2538, "Chưa nhập hình thức thanh toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            txtHt_tt.Text = txtHt_tt.Text.Trim();
                            txtHt_tt.Focus();
                            error = true;
                        }
                    }

                    //Check số CCCD
                    if (!error)
                    {
                        // SysFunc.ValidateCmnd judges the trimmed so_cmnd of the master row. On
                        // failure the tabItemNote tab is shown and txtso_cmnd is trimmed and
                        // focused.
                        if (!SysFunc.ValidateCmnd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cmnd"].ToString().Trim()))
                        {
                            ExMessageBox.Show(7568, "Số định danh/CCCD không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TabInfo.SelectedItem = tabItemNote;
                            txtso_cmnd.Text = txtso_cmnd.Text.Trim();
                            txtso_cmnd.Focus();
                            error = true;
                        }
                    }

                    // checkSpecialGoodsInfo runs even when error is already true. A false result
                    // returns at once with no message here, which skips the closing statements.
                    if (!checkSpecialGoodsInfo())
                        return;

                    if (!error)
                    {
                        if (!IsSequenceSave)
                        {
                            // The customer lookup row is loaded if missing before the customer
                            // fields are used.
                            if (txtMa_kh.RowResult == null)
                            {
                                txtMa_kh.SearchInit();
                            }

                            // ten_kh_thue is overwritten from ten_kh_dc on every interactive save.
                            // The written master copy later takes ten_kh from it when it is not
                            // blank.
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_thue"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_dc"];

                            // The name column depends on M_LAN: ten_kh for "V", ten_kh2 otherwise.
                            string str = StartUpTrans.DsTrans.Tables[0].DefaultView[0][StartUpTrans.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString().Trim();
                            if (str == "")
                            {
                                // An empty name forces a fresh lookup. IsDataChanged is set first
                                // so that txtMa_kh_PreviewLostFocus handles the code as changed
                                // when it is then called directly.
                                txtMa_kh.SearchInit();
                                txtMa_kh.IsDataChanged = true;
                                txtMa_kh_PreviewLostFocus(txtMa_kh, null);

                            }
                            //CheckSum ma_so_thue
                            if (!SysFunc.CheckSumMaSoThue(txtma_so_thue.Text.Trim()) && !string.IsNullOrEmpty(txtma_so_thue.Text.Trim()))
                            {
                                // A failed CheckSumMaSoThue on a non-empty txtma_so_thue only
                                // warns when M_MST_CHECK is "1", and it does not set error, so the
                                // save continues. "0" and any other value stay silent.
                                switch (StartUpTrans.M_MST_CHECK.Trim())
                                {
                                    case "0":
                                        break;
                                    case "1":
                                        ExMessageBox.Show(335, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                }
                            }
                            //End CheckSum
                            if (!error)
                            {
                                // A blank ma_gd defaults to DmctInfo["ma_gd"], and a blank ma_dvcs
                                // defaults to the M_MA_DVCS option.
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString()))
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
                            }
                        }
                        if (!error)
                        {
                            #region Save Master
                            // Clone copies only the schema. The one row added holds the master's
                            // values taken through ItemArray, so the changes to status, ten_kh and
                            // ma_tt below affect what is written but not the row in DsTrans.
                            DataTable tb0 = StartUpTrans.DsTrans.Tables[0].Clone();
                            tb0.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);



                            if (!IsSequenceSave)
                            {
                                // An interactive save writes status 0 in this copy.
                                tb0.Rows[0]["status"] = 0;
                            }



                            // A non-blank ten_kh_thue replaces ten_kh in the row being written.
                            if (tb0.Rows[0]["ten_kh_thue"].ToString().Trim() != "") tb0.Rows[0]["ten_kh"] = tb0.Rows[0]["ten_kh_thue"];


                            // SysFunc.GetMaHTTT maps the txtma_thck text to ma_tt. If that gives a
                            // blank, the M_HTTT option is mapped instead.
                            tb0.Rows[0]["ma_tt"] = SysFunc.GetMaHTTT(txtma_thck.Text.Trim());
                            if (tb0.Rows[0]["ma_tt"].ToString().Trim() == "") tb0.Rows[0]["ma_tt"] = SysFunc.GetMaHTTT(StartupBase.SysObj.GetOption("M_HTTT").ToString().Trim());


                            // The master goes to the table named by DmctInfo["m_phdbf"], with
                            // "stt_rec" and "stt_rec;row_id" as the key arguments. A false result
                            // shows message 385 and returns, skipping the closing statements.
                            if (!DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", tb0, "stt_rec;row_id"))
                            {
                                ExMessageBox.Show(385, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }

                            #endregion

                            // On an interactive save, each detail row in the view first receives
                            // the master's ngay_ct and so_ct and StartUpTrans.Ma_ct, written into
                            // DsTrans itself. A copy of its values is then added to tb1.
                            DataTable tb1 = StartUpTrans.DsTrans.Tables[1].Clone();
                            foreach (System.Data.DataRowView item in StartUpTrans.DsTrans.Tables[1].DefaultView)
                            {
                                if (!IsSequenceSave)
                                {
                                    item["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                    item["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                                    item["ma_ct"] = StartUpTrans.Ma_ct;
                                }

                                tb1.Rows.Add(item.Row.ItemArray);
                            }

                            // Details are written after the master, to the table named by
                            // DmctInfo["m_ctdbf"] for the master's stt_rec. If this call fails,
                            // the master write above has already been made.
                            if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), tb1, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                            {
                                ExMessageBox.Show(385, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }

                            // The exchange-rate check, the CheckData findings and the IsNd51
                            // updates run only for an interactive save, and only after both writes
                            // succeeded.
                            if (!IsSequenceSave)
                            {
                                // ty_gia_hd is required when sd_hddt_yn is "1" and M_ma_nt0 is not
                                // VND, and either M_RELEASED_FC is "1" with a master ma_nt other
                                // than VND, or M_RELEASED_FC is "0" whatever ma_nt is.
                                if ((!StartUpTrans.M_ma_nt0.Equals("VND")
                                    && StartUp.M_RELEASED_FC.Equals("1")
                                    && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"
                                    && !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals("VND"))
                                    || (!StartUpTrans.M_ma_nt0.Equals("VND")
                                    && StartUp.M_RELEASED_FC.Equals("0")
                                    && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"))
                                {
                                    decimal ty_gia_hd = 0;
                                    // A value that does not parse leaves ty_gia_hd at 0, so it is
                                    // treated like a zero or negative rate.
                                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"].ToString(), out ty_gia_hd);
                                    if (ty_gia_hd <= 0)
                                    {
                                        ExMessageBox.Show(191104, StartupBase.SysObj, "Chưa vào tỷ giá hóa đơn!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        TabInfo.SelectedItem = tabHDDT;
                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                        {
                                            txtTy_gia_hd.SelectAll();
                                            txtTy_gia_hd.Focus();
                                        }));
                                        error = true;
                                    }
                                }
                                if (!error)
                                {
                                    // CheckData gets 0 when editing and 1 otherwise. Tables[0] of
                                    // the result gives one finding per row, with a code in column
                                    // 0 and, for the CT codes, a grid record index in column 1.
                                    dsCheckData = StartUp.CheckData(currActionTask == SmDefine.ActionTask.Edit ? 0 : 1);
                                    dsCheckData.Tables[0].AcceptChanges();
                                    if (dsCheckData.Tables.Count > 0)
                                    {
                                        foreach (System.Data.DataRowView dr in dsCheckData.Tables[0].DefaultView)
                                        {
                                            // Once a finding sets error the loop stops, so only
                                            // the first blocking finding is shown.
                                            if (error)
                                            {
                                                break;
                                            }
                                            string error1 = dr[0].ToString();
                                            switch (error1)
                                            {
                                                // PH01: when M_trung_so is "1" the user may keep the
                                                // repeated number, and the dialog defaults to No.
                                                // When it is "2" the number is refused. Refusal
                                                // clears so_cttmp, and any other M_trung_so value
                                                // lets the finding pass.
                                                case "PH01":
                                                    // Kt trung so
                                                    if (StartUpTrans.M_trung_so.Equals("1"))
                                                    {
                                                        if (ExMessageBox.Show(390, "Số chứng từ đã tồn tại, số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?",
                                                            MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                            MessageBoxResult.No) == MessageBoxResult.No)
                                                        {
                                                            txtSo_ct.SelectAll();
                                                            txtSo_ct.Focus();
                                                            error = true;
                                                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = "";
                                                        }
                                                    }
                                                    else if (StartUpTrans.M_trung_so.Equals("2"))
                                                    {
                                                        ExMessageBox.Show(395, "Số chứng từ đã tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        txtSo_ct.SelectAll();
                                                        txtSo_ct.Focus();
                                                        error = true;
                                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = "";
                                                    }
                                                    break;

                                                // PH02 is acted on only for vouchers that are not
                                                // being edited. The first cell of Tables[1] gives a
                                                // status: 1 sends focus to txtNgay_ct, 2 sends it to
                                                // txtMa_qs, and 3 reports the number unless IsCtrlF3
                                                // is set.
                                                case "PH02":
                                                    if (currActionTask != SmDefine.ActionTask.Edit)
                                                    {

                                                        if (dsCheckData.Tables.Count > 1)
                                                        {
                                                            int nRegStatus = Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
                                                            string checkdate = dsCheckData.Tables[2].Rows[0][0].ToString().Trim();
                                                            int liRow = Convert.ToInt32(dsCheckData.Tables[3].Rows[0][0]);
                                                            if (nRegStatus == 1)
                                                            {
                                                                ExMessageBox.Show(400, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                txtNgay_ct.Focus();
                                                                error = true;
                                                            }
                                                            else if (nRegStatus == 2)
                                                            {
                                                                ExMessageBox.Show(405, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                txtMa_qs.IsFocus = true;
                                                                error = true;
                                                            }
                                                            else if (nRegStatus == 3)
                                                            {
                                                                //Kt hóa đơn đã sử dụng
                                                                if (!IsCtrlF3)
                                                                {
                                                                    // The ten_tthd text from Tables[4] is lower-cased
                                                                    // and placed in the message, and txtSo_ct gets a new
                                                                    // number from GetNewSoct so the user can try again.
                                                                    string sstatus6 = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                                                                    ExMessageBox.Show(410, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + sstatus6 + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                                    txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                                    error = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;

                                                case "PH03":
                                                    if (!IsCtrlF3)
                                                    {
                                                        // PH03 likewise replaces the number with GetNewSoct
                                                        // unless IsCtrlF3 is set.
                                                        ExMessageBox.Show(415, "Số hóa đơn không liên tục!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        error = true;
                                                        txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                    }
                                                    break;

                                                case "CT01":
                                                    // TK doanh thu tong hop
                                                    int li_ctrt = Convert.ToInt16(dr[1]);
                                                    ExMessageBox.Show(430, "Tk doanh thu là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    error = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[li_ctrt] as DataRecord).Cells["tk_dt"];
                                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                                    {
                                                        GrdCt.Focus();
                                                    }));
                                                    break;

                                                case "CT02":
                                                    // TK chiet khau tong hop
                                                    if (StartUp.M_AR_CK == 1)
                                                    {
                                                        int held = Convert.ToInt16(dr[1]);
                                                        ExMessageBox.Show(435, "Tk c.khấu là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        error = true;
                                                        GrdCt.ActiveCell = (GrdCt.Records[held] as DataRecord).Cells["tk_ck"];
                                                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                                        {
                                                            GrdCt.Focus();
                                                        }));
                                                    }
                                                    break;

                                                case "CT03":
                                                    // TK thue tong hop
                                                    int li_thue = Convert.ToInt16(dr[1]);
                                                    ExMessageBox.Show(440, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    error = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[li_thue] as DataRecord).Cells["tk_thue_i"];
                                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                                    {
                                                        GrdCt.Focus();
                                                    }));
                                                    break;
                                            }
                                            dsCheckData.Tables[0].Rows.Remove(dr.Row);
                                        }
                                    }
                                }

                                if (!error && IsNd51)
                                {
                                    // With IsNd51, after all findings pass, the lookup row is
                                    // loaded if missing and UpdateNewSoCt is called for ma_qs.
                                    // When editing, UpdateNewNgayCt also gets the number from
                                    // GetCurrentSo_ct of transform and the trimmed so_ct.
                                    if (txtMa_qs.RowResult == null)
                                        txtMa_qs.SearchInit();
                                    UpdateNewSoCt(SysO, txtMa_qs.Text);

                                    if (currActionTask == SmDefine.ActionTask.Edit && txtMa_qs.RowResult != null)
                                    {
                                        UpdateNewNgayCt(SysO, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
                                    }
                                }
                            }
                            if (error == false)
                            {
                                //Them PT
                                var call = new CallBack();
                                call.form = this;
                                // The number procedure defaults to SetSoct. A Process_Store array
                                // with at least three entries supplies the procedure name at index
                                // 2. It runs with the trimmed ma_qs and so_ct from the text boxes.
                                string proc = "EXEC  {0} @ma_qs, @so_ct";
                                if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2)
                                    proc = String.Format(proc, StartUpTrans.Process_Store[2]);
                                else
                                    proc = String.Format(proc, "SetSoct");
                                var cmdSoct = new System.Data.SqlClient.SqlCommand(proc);
                                cmdSoct.Parameters.AddWithValue("@ma_qs", txtMa_qs.Text.Trim());
                                cmdSoct.Parameters.AddWithValue("@so_ct", txtSo_ct.Text.Trim());
                                Sql.ExcuteNonQuery(cmdSoct);
                                // call starts with _createPT1 false and an empty newstt_recPt1. dt
                                // gets a fixed schema of eleven columns that FrmTaoPT binds to and
                                // that later holds the single row passed to _callpt.
                                call._createPT1 = false;
                                call.newstt_recPt1 = "";
                                call.dt = new System.Data.DataTable();
                                call.dt.Columns.Add("ma_ct", typeof(string));
                                call.dt.Columns.Add("stt_rec", typeof(string));
                                call.dt.Columns.Add("stt_recPT", typeof(string));
                                call.dt.Columns.Add("ma_qs", typeof(string));
                                call.dt.Columns.Add("so_ct", typeof(string));
                                call.dt.Columns.Add("ma_nt", typeof(string));
                                call.dt.Columns.Add("ty_gia", typeof(decimal));
                                call.dt.Columns.Add("ty_giaf", typeof(decimal));
                                call.dt.Columns.Add("nguoinop", typeof(string));
                                call.dt.Columns.Add("lydonop", typeof(string));
                                call.dt.Columns.Add("ma_gd", typeof(string));
                                // The menu_id of the first command row with ma_ct PT1 is used by
                                // CheckPermission to test Save rights before any FrmTaoPT step is
                                // considered.
                                string sql1 = ((object)Sql.ExcuteScalar(new System.Data.SqlClient.SqlCommand("Select top 1 menu_id From command Where ma_ct like 'PT1'"))).ToString().Trim();
                                if (SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.Save, sql1))
                                {
                                    // The FrmTaoPT step is considered only when the master status
                                    // is "2".
                                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                                    {
                                        bool no_pt = false;

                                        string[] ma_tk_tien = StartupBase.SysObj.GetOption("M_TK_TK_VT").ToString().Split(',');
                                        if (no_pt)
                                        {
                                            // M_TAO_PT_TM picks the mode: "0" does nothing, "1"
                                            // asks with Yes as the default, and "2" sets
                                            // _createPT1 directly.
                                            switch (StartupBase.SysObj.GetOption("M_TAO_PT_TM").ToString())
                                            {
                                                case "0":
                                                    break;
                                                case "1":
                                                    if (ExMessageBox.Show(696, "Có tạo phiếu thu tiền ngay cho hóa đơn bán hàng?",
                                                        MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                        MessageBoxResult.Yes) == MessageBoxResult.Yes)
                                                    {
                                                        call._createPT1 = true;
                                                    }
                                                    break;
                                                case "2":
                                                    call._createPT1 = true;
                                                    break;
                                            }
                                            if (call._createPT1)
                                            {
                                                // The step goes ahead only while the master has no
                                                // stt_rec_pt. Otherwise _createPT1 is reset to
                                                // false.
                                                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim()))
                                                {
                                                    DataTable tbInfoPT = null;
                                                    if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0]
                                                        .DefaultView[0]["stt_rec_pt"].ToString()))
                                                    {
                                                        tbInfoPT = Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand
                                                        {
                                                            CommandText = string.Format("SELECT stt_rec,ma_ct,ma_gd,ma_qs,so_ct,ma_nt,ong_ba,dien_giai FROM {0} WHERE stt_rec LIKE @stt_rec_pt",
                                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"].ToString().Equals("PT1") ? "ph41" : "ph51"),
                                                            Parameters = { new System.Data.SqlClient.SqlParameter("@stt_rec_pt", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString()) }
                                                        }).Tables[0];
                                                        // DeletePT is called only when exactly one row
                                                        // matches stt_rec_pt in ph41 (when ma_ct_pt is PT1)
                                                        // or in ph51.
                                                        if (tbInfoPT.Rows.Count == 1)
                                                            StartUp.DeletePT(
                                                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"]
                                                                    .ToString().Trim(),
                                                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"]
                                                                    .ToString().Trim());
                                                    }
                                                    int kind = 0;
                                                    // kind becomes 1 when txtT_tt.nValue exceeds the
                                                    // system variable M_MUC_TIEN_PT1, and FrmTaoPT then
                                                    // gets kind 2, otherwise 1. With a limit of
                                                    // 20,000,000, a value of 25,000,000 gives 2 and a
                                                    // value of exactly 20,000,000 gives 1.
                                                    if (txtT_tt.nValue > Convert.ToDecimal(StartupBase.SysObj.GetSysVar("M_MUC_TIEN_PT1")))
                                                    {
                                                        kind = 1;
                                                    }
                                                    // One empty row is added before the dialog opens so
                                                    // the bound fields have a row to edit through the
                                                    // view.
                                                    DataRow row = call.dt.NewRow();
                                                    call.dt.Rows.Add(row);
                                                    FrmTaoPT frmtaopt = new FrmTaoPT();
                                                    frmtaopt.tbInfoPT = tbInfoPT;
                                                    frmtaopt.DataContext = call.dt.DefaultView;
                                                    frmtaopt.txtMa_qs_pt.Text =
                                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pt"]
                                                            .ToString();
                                                    frmtaopt.txtso_ct_pt.Text =
                                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"]
                                                            .ToString();
                                                    frmtaopt.txtnguoi_nop.Text = txtOng_ba.Text;
                                                    frmtaopt.kind = kind > 0 ? 2 : 1;
                                                    frmtaopt.Ma_nt_ht = txtMa_nt.Text;
                                                    frmtaopt.so_hd = txtSo_ct.Text.Trim();
                                                    frmtaopt.ngay_hd = txtNgay_ct.dValue.ToShortDateString();
                                                    frmtaopt.filterma_qs = txtMa_qs.Filter;
                                                    // The dialog is modal. When isOk is false,
                                                    // _createPT1 is cleared and nothing else of the step
                                                    // runs.
                                                    frmtaopt.ShowDialog();
                                                    if (!frmtaopt.isOk)
                                                        call._createPT1 = false;
                                                    else
                                                    {
                                                        // Copy gives call.dt a separate table, no longer the
                                                        // one behind the dialog's DataContext view, before
                                                        // its fields are filled.
                                                        call.dt = call.dt.Copy();
                                                        // A txtKind of "1" takes a new stt_rec for PT1 from
                                                        // DataProvider.NewTrans; any other value takes one
                                                        // for BC1. Both use StartUpTrans.Ws_Id.
                                                        if (frmtaopt.txtKind.Text.Equals("1"))
                                                            call.newstt_recPt1 = DataProvider.NewTrans(StartupBase.SysObj, "PT1", StartUpTrans.Ws_Id);
                                                        else
                                                            call.newstt_recPt1 = DataProvider.NewTrans(StartupBase.SysObj, "BC1", StartUpTrans.Ws_Id);
                                                        call.dt.Rows[0]["ma_ct"] = frmtaopt.txtKind.Text.Equals("1") ? "PT1" : "BC1";
                                                        call.dt.Rows[0]["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                                                        call.dt.Rows[0]["stt_recPT"] = call.newstt_recPt1;
                                                        call.dt.Rows[0]["ma_qs"] = frmtaopt.txtMa_qs_pt.Text;
                                                        // so_ct is left-padded with spaces to the box's
                                                        // MaxLength: "123" with a MaxLength of 12 becomes
                                                        // nine spaces followed by "123".
                                                        call.dt.Rows[0]["so_ct"] = frmtaopt.txtso_ct_pt.Text.PadLeft(frmtaopt.txtso_ct_pt.MaxLength);
                                                        call.dt.Rows[0]["ma_nt"] = frmtaopt.txtMa_nt.Text;
                                                        // ty_gia and ty_giaf are 1 when the chosen ma_nt
                                                        // equals M_MA_NT0, and otherwise come from
                                                        // txtTy_gia.Rate and RateF.
                                                        call.dt.Rows[0]["ty_gia"] = frmtaopt.txtMa_nt.Text.Equals(StartupBase.M_MA_NT0) ? 1 : txtTy_gia.Rate;
                                                        call.dt.Rows[0]["ty_giaf"] = frmtaopt.txtMa_nt.Text.Equals(StartupBase.M_MA_NT0) ? 1 : txtTy_gia.RateF;
                                                        call.dt.Rows[0]["nguoinop"] = frmtaopt.txtnguoi_nop.Text;
                                                        call.dt.Rows[0]["lydonop"] = frmtaopt.txtlydo_nop.Text;
                                                        call.dt.Rows[0]["ma_gd"] = frmtaopt.txtMa_gd.Text;
                                                        // The master row keeps the chosen ma_qs_pt,
                                                        // so_ct_pt, ma_ct_pt and stt_rec_pt, so the
                                                        // stt_rec_pt test above fails on a later save.
                                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pt"] = frmtaopt.txtMa_qs_pt.Text;
                                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pt"] = frmtaopt.txtso_ct_pt.Text;
                                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"] = frmtaopt.txtKind.Text.Equals("1") ? "PT1" : "BC1";
                                                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"] = call.newstt_recPt1;

                                                        // The number from the dialog is advanced with the
                                                        // same procedure choice as the voucher's own number.
                                                        proc = "EXEC  {0} @ma_qs, @so_ct";
                                                        if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 2)
                                                            proc = String.Format(proc, StartUpTrans.Process_Store[2]);
                                                        else
                                                            proc = String.Format(proc, "SetSoct");
                                                        var cmdSoctPt = new System.Data.SqlClient.SqlCommand(proc);
                                                        cmdSoctPt.Parameters.AddWithValue("@ma_qs", frmtaopt.txtMa_qs_pt.Text.Trim());
                                                        cmdSoctPt.Parameters.AddWithValue("@so_ct", frmtaopt.txtso_ct_pt.Text.Trim());
                                                        Sql.ExcuteNonQuery(cmdSoctPt);
                                                    }
                                                }
                                                else
                                                {
                                                    call._createPT1 = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                //End Them Pt
                                call._stt_rec1 = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                                // Every field of call is set before the thread starts. The method
                                // does not wait for _callpt and goes on updating the form on the
                                // UI thread.
                                ThreadStart Starter = new ThreadStart(call._callpt);
                                new Thread(Starter).Start();

                                if (!IsSequenceSave)
                                {
                                    // GetiRow gives the index in Tables[0] for the saved stt_rec.
                                    // If it differs from iRow, the master moves there by inserting
                                    // a copy and removing the original. With the original at 5 and
                                    // il1 2, the copy goes in at 2, the original shifts to 6 and
                                    // is removed. With the original at 2 and il1 5, the copy goes
                                    // in at 6 and ends at 5 after the removal.
                                    int il1 = GetiRow(StartUpTrans.DsTrans.Tables[0],
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());

                                    if (iRow != il1)
                                    {
                                        DataRow temp1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;

                                        // Insert new row
                                        DataRow tempNewRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                                        tempNewRow.ItemArray = temp1.ItemArray;
                                        if (iRow > il1)
                                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(tempNewRow, il1);
                                        else
                                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(tempNewRow, il1 + 1);

                                        // Accepting after the insert marks the copy as unchanged
                                        // rather than added, and accepting after the removal
                                        // leaves the table with no pending changes.
                                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                        // Delete current row
                                        StartUpTrans.DsTrans.Tables[0].Rows.Remove(temp1);
                                        StartUpTrans.DsTrans.Tables[0].AcceptChanges();

                                        // iRow follows the row to its new position so later reads
                                        // of Tables[0].Rows[iRow] find the same voucher.
                                        iRow = il1;
                                    }

                                    // Only an interactive save returns the form to view mode; a
                                    // sequence save leaves the mode as it was.
                                    IsInEditMode.Value = false;
                                    currActionTask = SmDefine.ActionTask.View;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
                // Runs after the try completes or after an exception is logged. The returns inside
                // the try skip both of these statements.
                SetLabelTyGiaHD();
                isCopy = false;
            }
        }

    }
}
