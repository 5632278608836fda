/*
 * V_Nhan validates and saves the voucher held in SmVoucherLib.StartUpTrans.DsTrans, where table 0
 * holds the header row and table 1 the detail lines. It first refreshes totals and the
 * electronic-invoice fields, then runs on-screen checks that set a shared stop flag. If no check
 * fails, it writes copies of the header and detail rows through DataProvider and runs the server
 * checks returned by StartUp.CheckData. It then stores the used voucher number, starts a
 * background check, and moves the saved header into its sorted position. When IsSequenceSave is
 * true, the on-screen checks, the status reset, the detail stamping and the server checks are all
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Timers;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading;
using JalroTra;
using ARCTHDS;
using SmVoucherLib;
using SmDefine;
using LorlaNor;
using SmErrorLib;
using System.Windows.Interop;
using System.Windows.Forms;
using Infragistics.Windows.DataPresenter;
using System.Security.Cryptography.X509Certificates;


namespace ARCTHDS
{
    #region CHUNGTU
    public partial class FrmARCTHDS : FormTrans
    {

        #region shortcut function

        void V_Nhan()
        {
            // Refreshes the book lookup first, so that txtMa_qs.RowResult matches the current book
            // code before its is_hddt, mau_hd and so_seri columns are read below.
            txtMa_qs.SearchInit();
            UpdateMoney_NT();
            // Totals are recalculated before any check, so the header amounts saved later match
            // the current detail lines.
            Sum_all();                 //Tinh toan cac to'ng cho tab ck
            UpdateKM();
            // When the book issues e-invoices, its form and serial plus the typed number are
            // copied onto the header row; otherwise the three fields are blanked so stale values
            // from another book are not saved.
            if (txtMa_qs.RowResult != null && Convert.ToInt32(GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"])) == 1)//Có phát hành hóa đơn điện tử
            {
                //thêm thông tin hóa đơn điện tử vào dòng chứng từ
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;

            }
            else
            {
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
            }

            // Processing mode "2" puts the extra note on the invoice itself, which allows at most
            // 126 characters. A 127-character note in mode "2" stops the save, while a note of any
            // length is accepted in other modes.
            if (txtxuly.Text.Trim().Equals("2") && txtghi_chu_hddt.Text.Trim().Length > 126)
            {
                ExMessageBox.Show(9042020, StartupBase.SysObj, "Nội dung thông tin thêm quá dài, chọn xử lý thêm vào chi tiết hóa đơn.", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TabInfo.SelectedItem = tabHDDT;
                // Focus is queued at Input priority so it runs after the tab change has been
                // processed; focusing straight away could target a control that is not yet shown.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    txtghi_chu_hddt.SelectAll();
                    txtghi_chu_hddt.Focus();
                }));
                // This return, and the one for too many detail lines, happens before the try
                // block, so LoadButtonPhatHanh and the isCopy reset at the end are skipped.
                return;
            }
            // For e-invoice states 0, 1, 8 and 9 under a unit accepted by IsFastEinvoice, the
            // number of detail lines is capped. For example, with M_LIMIT_HDDT_CT at 20, a voucher
            // with 21 lines is refused.
            if (new string[] { "0", "1", "8", "9" }.Any(x => x == SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString()))
            { if (IsFastEinvoice(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString())) { int rows_detail = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; if (rows_detail > StartUp.M_LIMIT_HDDT_CT) { ExMessageBox.Show(8015, StartupBase.SysObj, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; } } }
            // Sets the invoice exchange rate from the voucher currency before saving; the rate is
            // checked further down for foreign-currency e-invoices.
            setTy_gia_hd(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            try
            {
                // Each failed check sets stop, and later stages test it, so once it is true
                // nothing after that point is written or changed.
                bool stop = false;
                if (!IsSequenceSave)
                {
                    // Commits pending detail edits and closes the grid's edit mode, so a value
                    // still being typed in a cell is part of the rows validated and saved.
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                    // If focus sits in an auto-complete box that belongs to a parent control, that
                    // control must accept its value first; otherwise the save is abandoned and the
                    // user stays in that box.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete autoEdit = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (autoEdit.ParentControl != null)
                        {
                            if (!autoEdit.ParentControl.CheckLostFocus())
                                return;
                        }
                    }
                    // A voucher with no detail lines cannot be saved. A new empty line is created
                    // and focused, after Alt+1 is sent to the window.
                    if (GrdCt.Records.Count == 0)
                    {
                        ExMessageBox.Show(250, StartupBase.SysObj, "Chưa nhập tên h.hóa, d.vụ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        WinAPISenkey.SenKey(ModifierKeys.Alt, Key.D1); NewRowCt();
                        GrdCt.ActiveRecord = GrdCt.Records[0];
                        GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells[0];
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                        {
                            GrdCt.Focus();
                        }));

                        return;
                    }
                    // Every detail line must carry an item or service name. The first line without
                    // one gets focus and ends the save.
                    for (int i = 0; i < SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                    {
                        if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[i]["ten_vt"].ToString().Trim()))
                        {
                            ExMessageBox.Show(250, StartupBase.SysObj, "Chưa nhập tên h.hóa, d.vụ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GrdCt.ActiveCell = (GrdCt.Records[i] as DataRecord).Cells["ten_vt"];
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                            {
                                GrdCt.Focus();
                            }));
                            return;
                        }
                    }
                    if (!stop)
                    {
                        txtMa_qs.SearchInit();
                    }

                    // Customer, posting date and the allowed date range are checked in that order,
                    // and only the first failure is reported.
                    if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Trim()))
                    {
                        ExMessageBox.Show(255, StartupBase.SysObj, "Chưa có mã khách hàng!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_kh.IsFocus = true;
                        stop = true;
                    }
                    else if (txtNgay_ct.dValue == DateTime.MinValue)
                    {
                        ExMessageBox.Show(265, StartupBase.SysObj, "Chưa vào ngày hạch toán!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct.Focus();
                        stop = true;
                    }
                    else if (StartUp.M_NGAY_BAT_DAU.HasValue && !(txtNgay_ct.IsValueValid && !(txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU) && !(txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC)))
                    {

                        ExMessageBox.Show(1024, StartupBase.SysObj, "Ngày hạch toán không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        stop = true;
                        txtNgay_ct.Focus();

                    }
                    // When e-invoicing is enabled both system-wide and on this voucher, the
                    // customer needs at least one matching row in khhddt; with no row, the save
                    // stops.
                    if (!stop && StartUp.M_SD_HDDT.ToString().Equals("1") &&
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString() == "1" &&
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString() != string.Empty)
                    {
                        SqlCommand command = new SqlCommand();
                        command.CommandText = "SELECT * FROM khhddt WHERE ma_kh=@ma_kh AND status in (1,2)";//Status =1 bi huy, status=2 thay the
                        command.Parameters.AddWithValue("@ma_kh", SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString());
                        DataTable kh_hddt = StartupBase.SysObj.ExcuteReader(command).Tables[0];

                        if (kh_hddt.Rows.Count == 0)
                        {
                            // The customer name in the message comes from ten_kh when M_LAN is "V"
                            // and from ten_kh2 otherwise.
                            ExMessageBox.Show(999, StartupBase.SysObj, "Khách hàng [" + (SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString().Trim() : txtMa_kh.RowResult["ten_kh2"].ToString().Trim()) + "] chưa cập nhật khách hàng hóa đơn điện tử!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            stop = true;
                            txtMa_kh.IsFocus = true;
                        }
                    }
                    if (!stop)
                    {
                        // Without IsNd51, a missing book and an empty number are checked
                        // independently, so both messages can appear in one attempt, and the empty
                        // number is not regenerated.
                        if (!IsNd51)
                        {
                            if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                            {
                                ExMessageBox.Show(1240, StartupBase.SysObj, "Chưa nhập quyển chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                stop = true;
                                txtMa_qs.IsFocus = true;
                            }
                            if (string.IsNullOrEmpty(txtSo_ct.Text.Trim()))
                            {
                                ExMessageBox.Show(275, StartupBase.SysObj, "Chưa vào số hóa đơn!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtSo_ct.Text = txtSo_ct.Text.Trim();
                                txtSo_ct.Focus();
                                // Refreshes the book lookup and rewrites the e-invoice fields, so
                                // they reflect the book and number the user will correct.
                                txtMa_qs.SearchInit();
                                if (Convert.ToInt32(GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"])) == 1)
                                {
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;

                                }
                                else
                                {
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                                }
                                stop = true;
                            }
                        }
                        else
                        {
                            // With IsNd51, the number is checked only once a book is present. An
                            // empty number makes GetNewSoct supply the next number for the book,
                            // and the save still stops so the user can review it.
                            if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                            {
                                ExMessageBox.Show(1240, StartupBase.SysObj, "Chưa nhập quyển chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                stop = true;
                                txtMa_qs.IsFocus = true;
                            }

                            if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString()) && !stop)
                            {
                                ExMessageBox.Show(295, StartupBase.SysObj, "Chưa vào số hóa đơn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                stop = true;
                                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                txtMa_qs.SearchInit();
                                if (Convert.ToInt32(GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"])) == 1)
                                {
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;
                                }
                                else
                                {
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                                }
                            }

                            // Checks the typed number against the header row at iRow, using its
                            // transform pattern and its so_ct1 to so_ct2 bounds. A number outside
                            // that series is replaced with the next number from GetNewSoct, and
                            // the save stops.
                            if (!stop && !CheckSo_ct(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["transform"].ToString(), ParseDecimal(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct1"]), ParseDecimal(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct2"]), txtSo_ct.Text.Trim()))
                            {
                                ExMessageBox.Show(300, StartupBase.SysObj, "Số hóa đơn không thuộc ký hiệu hiện hành!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                txtMa_qs.SearchInit();
                                if (Convert.ToInt32(GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"])) == 1)
                                {
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = txtSo_ct.Text;
                                }
                                else
                                {
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hddt"] = string.Empty;
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hddt"] = string.Empty;
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_hddt"] = string.Empty;
                                }
                                stop = true;
                            }
                        }

                    }
                }
                if (!stop)
                {

                    if (!IsSequenceSave)
                    {
                        // From here on, no further check stops the save; these steps only fill in
                        // missing header values.
                        if (txtMa_kh.RowResult == null)
                        {
                            txtMa_kh.SearchInit();
                        }
                        // The tax name is taken from ten_kh_dc. Further down, a non-empty tax name
                        // replaces ten_kh in the saved copy.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_thue"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_dc"];

                        // If the customer name for the current language is empty, the lookup is
                        // re-run and the lost-focus handler is called with IsDataChanged set, so
                        // the handler reloads the customer's details onto the header.
                        if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0][(SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2")].ToString().Trim() == "")
                        {
                            txtMa_kh.SearchInit();
                            txtMa_kh.IsDataChanged = true;
                            txtMa_kh_PreviewLostFocus(txtMa_kh, null);
                        }

                        // A non-empty tax code that fails the checksum gives only a warning when
                        // M_MST_CHECK is "1", and is ignored when it is "0" or any other value;
                        // stop is never set here.
                        if (!SysFunc.CheckSumMaSoThue(txtma_so_thue.Text.Trim()) && !string.IsNullOrEmpty(txtma_so_thue.Text.Trim()))
                            switch (SmVoucherLib.StartUpTrans.M_MST_CHECK)
                            {
                                case "0":
                                    break;
                                case "1":
                                    ExMessageBox.Show(335, StartupBase.SysObj, "Mã số thuế không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    break;
                            }
                        if (!stop)
                        {
                            // Empty transaction type and unit fields fall back to the voucher
                            // type's default and the M_MA_DVCS option.
                            if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString()))
                                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"] = SmVoucherLib.StartUpTrans.DmctInfo["ma_gd"];
                            if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"] = StartupBase.SysObj.GetOption("M_MA_DVCS").ToString();
                        }
                    }
                    if (!stop)
                    {
                        // The header is saved from a one-row copy, so status, ten_kh and ma_tt can
                        // be changed for storage without touching the row shown on the form.
                        DataTable dt = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Clone();
                        dt.Rows.Add(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        if (!IsSequenceSave)
                        {
                            // Status is set to 0 on a normal save, while a sequence save keeps the
                            // status already on the row.
                            dt.Rows[0]["status"] = 0;
                        }
                        if (dt.Rows[0]["ten_kh_thue"].ToString().Trim() != "")
                            dt.Rows[0]["ten_kh"] = dt.Rows[0]["ten_kh_thue"];
                        // The payment code is derived from the payment-method text. When that
                        // yields an empty code, it is derived from the M_HTTT option instead.
                        dt.Rows[0]["ma_tt"] = SysFunc.GetMaHTTT(txtma_thck.Text.Trim());
                        if (dt.Rows[0]["ma_tt"].ToString().Trim() == "") dt.Rows[0]["ma_tt"] = SysFunc.GetMaHTTT (StartupBase.SysObj.GetOption("M_HTTT").ToString().Trim());
                        // The header copy is written to the table named by m_phdbf in the voucher
                        // definition, using stt_rec as the key.
                        DataProvider.UpdateDataTable(StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt, "stt_rec;row_id");
                        DataTable dt2 = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Clone();
                        // Each detail line takes the header's date, number and voucher code before
                        // it is copied, so the lines saved agree with the header. A sequence save
                        // copies the lines as they are.
                        foreach (DataRowView drv in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            if (!IsSequenceSave)
                            {
                                drv["ngay_ct"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                                drv["so_ct"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                                drv["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                            }
                            dt2.Rows.Add(drv.Row.ItemArray);
                        }
                        // Line numbers are rebuilt from 1 in view order using the
                        // M_FORMAT_stt_rec0 system format. For example, a format of {0:000} would
                        // give 001, 002 and 003 for three lines.
                        string format = StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString();
                        for (int i = 0; i < dt2.Rows.Count; i++)
                        {
                            dt2.DefaultView[i]["stt_rec0"] = string.Format(format, i + 1);
                        }
                        // The detail copies are written to the table named by m_ctdbf under the
                        // header's stt_rec. If this fails, the method returns at once and the form
                        // stays in edit mode.
                        if (!DataProvider.UpdateCtTable(StartupBase.SysObj, SmVoucherLib.StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dt2, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(385, StartupBase.SysObj, "Lưu không thành công, kiểm tra lại dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        // The checks in this block run after the header and detail rows have been
                        // written. A failure here only prevents storing the number, the background
                        // check, the reordering and leaving edit mode.
                        if (!IsSequenceSave)
                        {
                            //Kiem tra ty gia
                            if ((!SmVoucherLib.StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" && !SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals("VND"))
                                || (!SmVoucherLib.StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("0") && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"))
                            {
                                decimal ty_gia_hd = 0;
                                // A rate that is blank or cannot be parsed stays at 0 and is
                                // treated the same as a missing rate.
                                decimal.TryParse(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"].ToString(), out ty_gia_hd);
                                if (ty_gia_hd <= 0)
                                {
                                    ExMessageBox.Show(191104, StartupBase.SysObj, "Chưa vào tỷ giá hóa đơn!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    TabInfo.SelectedItem = tabHDDT;
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                                    {
                                        txtTy_gia_hd.SelectAll();
                                        txtTy_gia_hd.Focus();
                                    }));
                                    stop = true;
                                }
                            }
                            if (!stop)
                            {
                                // The server checks receive 0 when editing and 1 otherwise. Table
                                // 0 of the result lists one code per problem, and some codes carry
                                // a grid line index in column 1.
                                dsCheckData = StartUp.CheckData(currActionTask == ActionTask.Edit ? 0 : 1);
                                dsCheckData.Tables[0].AcceptChanges();
                                if (dsCheckData.Tables.Count > 0)
                                {
                                    foreach (DataRowView drv in dsCheckData.Tables[0].DefaultView)
                                    {
                                        // Result rows are handled in order, and handling ends at
                                        // the first one that sets stop.
                                        if (stop)
                                        {
                                            break;
                                        }
                                        string typ = drv[0].ToString();
                                        switch (typ)
                                        {
                                            case "PH01":
                                                // For an existing number, M_trung_so "1" asks the
                                                // user with No as the default and goes on only on
                                                // Yes. "2" always refuses, and any other value lets
                                                // the save continue. Refusing clears so_cttmp.
                                                if (SmVoucherLib.StartUpTrans.M_trung_so.Equals("1"))
                                                {
                                                    if (ExMessageBox.Show(390, StartupBase.SysObj, "Số chứng từ đã tồn tại, số cuối cùng là: [" + GetLastSoct(StartupBase.SysObj, txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                                    {
                                                        txtSo_ct.SelectAll();
                                                        txtSo_ct.Focus();
                                                        stop = true;
                                                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = "";
                                                    }
                                                }
                                                else if (SmVoucherLib.StartUpTrans.M_trung_so.Equals("2"))
                                                {
                                                    ExMessageBox.Show(395, StartupBase.SysObj, "Số chứng từ đã tồn tại!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtSo_ct.SelectAll();
                                                    txtSo_ct.Focus();
                                                    stop = true;
                                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = "";
                                                }
                                                break;

                                            case "PH02":
                                                // The date and permission check for the symbol
                                                // applies only to new vouchers, and only when the
                                                // result set holds the extra tables. Tables 1 to 3
                                                // each supply one value in their first cell, and
                                                // table 4 gives the state name.
                                                if (currActionTask == ActionTask.Edit || dsCheckData.Tables.Count <= 1) break;
                                                int chk_ngay_sd_ky_hieu = System.Convert.ToInt32(dsCheckData.Tables[1].Rows[0][0]);
                                                string ngay_bat_dau_sd = dsCheckData.Tables[2].Rows[0][0].ToString().Trim();
                                                int i_ngay_ct = System.Convert.ToInt32(dsCheckData.Tables[3].Rows[0][0]);
                                                // Code 1 means the date is before the symbol may be
                                                // used, and code 2 means the user may not use it.
                                                // Code 3 means the number already has the state in
                                                // ten_tthd; unless IsCtrlF3 is set, a new number is
                                                // issued. Other codes pass.
                                                if (chk_ngay_sd_ky_hieu == 1)
                                                {
                                                    ExMessageBox.Show(400, SysO, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtNgay_ct.Focus();
                                                    stop = true;

                                                }
                                                else if (chk_ngay_sd_ky_hieu == 2)
                                                {
                                                    ExMessageBox.Show(405, SysO, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    txtMa_qs.IsFocus = true;
                                                    stop = true;
                                                }
                                                else if (chk_ngay_sd_ky_hieu == 3)
                                                {
                                                    if (!IsCtrlF3)
                                                    {
                                                        string ten_tthd = dsCheckData.Tables[4].Rows[0]["ten_tthd"].ToString().Trim().ToLower();
                                                        ExMessageBox.Show(410, SysO, "Số hóa đơn [" + txtSo_ct.Text.Trim() + "] của ký hiệu [" + txtMa_qs.Text.Trim() + "] đã [" + ten_tthd + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                        stop = true;
                                                    }
                                                }

                                                break;

                                            case "PH03":

                                                // A number that breaks the sequence is replaced with
                                                // the next number from GetNewSoct, unless IsCtrlF3
                                                // is set.
                                                if (!IsCtrlF3)
                                                {
                                                    ExMessageBox.Show(415, StartupBase.SysObj, "Số hóa đơn không liên tục!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    stop = true;
                                                    txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                                                }
                                                break;

                                            case "CT01":
                                                // drv[1] gives the grid line whose revenue account
                                                // is a summary account. That cell is focused, and
                                                // the save stops.
                                                int row = System.Convert.ToInt16(drv[1]);
                                                ExMessageBox.Show(430, StartupBase.SysObj, "Tk doanh thu là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                stop = true;
                                                GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["tk_dt"];
                                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                                                {
                                                    GrdCt.Focus();
                                                }));
                                                break;

                                            case "CT02":
                                                // The discount account is checked only when M_AR_CK
                                                // is 1; otherwise a CT02 result is ignored.
                                                if (StartUp.M_AR_CK == 1)
                                                {
                                                    row = System.Convert.ToInt16(drv[1]);
                                                    ExMessageBox.Show(435, StartupBase.SysObj, "Tk c.khấu là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    stop = true;
                                                    GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["tk_ck"];
                                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                                                    {
                                                        GrdCt.Focus();
                                                    }));

                                                }
                                                break;

                                            case "CT03":
                                                row = System.Convert.ToInt16(drv[1]);
                                                ExMessageBox.Show(440, StartupBase.SysObj, "Tk thuế là tk tổng hợp, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                stop = true;
                                                GrdCt.ActiveCell = (GrdCt.Records[row] as DataRecord).Cells["tk_thue_i"];
                                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                                                {
                                                    GrdCt.Focus();
                                                }));
                                                break;
                                        }
                                        // Each handled result row is removed from the check table
                                        // once it has been processed.
                                        dsCheckData.Tables[0].Rows.Remove(drv.Row);
                                    }
                                }
                            }

                            if (!stop)
                            {
                                // With IsNd51, the book's number is updated for the saved number.
                                // When editing, the date is also updated, using the current number
                                // worked out from the book's transform pattern.
                                if (IsNd51)
                                {
                                    if (txtMa_qs.RowResult == null)
                                        txtMa_qs.SearchInit();
                                    UpdateNewSoCt(SysO, txtMa_qs.Text);
                                    if (currActionTask == ActionTask.Edit)
                                        if (txtMa_qs.RowResult != null)
                                            UpdateNewNgayCt(SysO, txtMa_qs.Text, GetCurrentSo_ct(txtMa_qs.RowResult["transform"].ToString(), txtSo_ct.Text.Trim()));
                                }

                            }

                        }

                        if (!stop)
                        {
                            // Calls the SetSoct procedure with the trimmed book code and number.
                            // It runs only when every earlier check has passed.
                            SqlCommand cmdSetSoct = new SqlCommand(string.Format("EXEC  {0} @ma_qs, @so_ct", "SetSoct"));
                            cmdSetSoct.Parameters.AddWithValue("@ma_qs", txtMa_qs.Text.Trim());
                            cmdSetSoct.Parameters.AddWithValue("@so_ct", txtSo_ct.Text.Trim());
                            StartupBase.SysObj.ExcuteNonQuery(cmdSetSoct);

                            bool _createPT1 = false;
                            string newstt_recPt1 = "";
                            // The key is read from the first detail line, which the earlier checks
                            // require to exist on a normal save. The background thread gets copies
                            // of these values, so nothing it does changes them for this method.
                            string _stt_rec1 = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                            new Thread(() => ExAPI.CreatePhieuToCheck(_stt_rec1, _createPT1, newstt_recPt1, string.Empty)).Start();

                            if (!IsSequenceSave)
                            {
                                // GetiRow gives the position the saved header should hold in table
                                // 0. If it differs from iRow, a copy is inserted there and the
                                // original row is removed.
                                int interder = GetiRow(SmVoucherLib.StartUpTrans.DsTrans.Tables[0], SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString());
                                if (iRow != interder)
                                {
                                    DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row;
                                    DataRow dr_new = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
                                    dr_new.ItemArray = dr.ItemArray;
                                    // Moving down needs interder + 1, because the original still
                                    // sits above the target until it is removed. For example, with
                                    // iRow 2 and interder 5, the copy goes in at 6, and removing
                                    // row 2 leaves it at 5.
                                    if (iRow > interder)
                                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dr_new, interder);
                                    else
                                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dr_new, interder + 1);
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Remove(dr);
                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                                    iRow = interder;
                                }
                                // Leaving edit mode happens only after the rows are saved and
                                // reordered. Any earlier stop leaves the form editable.
                                IsInEditMode.Value = false;
                                currActionTask = ActionTask.View;
                            }
                        }
                    }
                }

                // Runs whenever the try block ends normally, including when a check stopped the
                // save, but not after an early return.
                LoadButtonPhatHanh();
            }
            catch (Exception err)
            { ErrorLog.CatchMessage(err); }
            // Reached after normal completion or a caught exception, but skipped by every early
            // return.
            isCopy = false;
        }
        #endregion
    }

    #endregion
}
