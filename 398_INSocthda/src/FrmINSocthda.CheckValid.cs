/*
 * Checks the transaction being saved and returns whether the save may go ahead. The header is row
 * 0 of table 0 and the item lines are table 1. Checks run only when IsSequenceSave is false and
 * IsInEditMode is true; otherwise the method returns true untouched. A shared flag chains the
 * checks: each one tests it, so only the first failure shows a message and takes focus. A few
 * checks return at once instead. Along the way the method writes back into the data: it stamps
 * item lines, recalculates VAT and may assign a new document number and e-invoice fields.
 */
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using SmVoucherLib;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace INSocthda;

public partial class FrmINSocthda : FormTrans
{
	/// <summary>
	/// Returns true when the document may be saved. On failure the user has already seen a message
	/// box and focus sits on the field to fix.
	/// </summary>
	private bool CheckValid()
	{
        // Needs at least one row in the header view; the checks and write-backs below all go
        // through this row.
        DataRowView dataRowView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
        string ma_gd_hd = dataRowView["ma_gd_hd"].ToString();
        // Stays true until the first failing check. Later checks include flag in their condition,
        // so they are skipped after a failure.
        bool flag = true;
        // With IsSequenceSave set, nothing is checked and the final return gives true.
        if (!IsSequenceSave)
        {
            // stt_rec is used only by the over-quantity check for transaction type "3" near the
            // end.
            string text = dataRowView["stt_rec"].ToString().Trim();
            decimal ty_gia = JalroTra.Sys.Data.ToDec(dataRowView["ty_gia"]);
            int.TryParse(dataRowView["sua_tien"].ToString(), out var result);
            if (IsInEditMode.Value)
            {
                // Switches to the first tab before focusing so the invoice-type box is visible.
                if (string.IsNullOrEmpty(ma_gd_hd) && flag)
                {
                    ExMessageBox.Show(550, "Chưa vào loại hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    tabctrlMain.SelectedIndex = 0;
                    GrdLayoutInv.txtMa_gd_hd.IsFocus = true;
                }
                if (string.IsNullOrEmpty(dataRowView["ma_kh"].ToString()) && flag)
                {
                    ExMessageBox.Show(555, "Chưa vào mã khách hàng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    GrdLayoutInv.txtMa_kh.IsFocus = true;
                }
                if (string.IsNullOrEmpty(dataRowView["ma_nx"].ToString()) && flag)
                {
                    ExMessageBox.Show(560, "Chưa vào mã nx!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    GrdLayoutInv.txtMa_nx.IsFocus = true;
                }
                // A date counts as missing when the value is null or prints as an empty string.
                if ((gbInv.txtNgay_ct.Value == null || gbInv.txtNgay_ct.Value.ToString() == "") && flag)
                {
                    ExMessageBox.Show(570, "Chưa vào ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    gbInv.txtNgay_ct.Focus();
                }
                // The range checks run only when a date is present. Each check is guarded by flag,
                // so an invalid date stops before the period comparisons.
                if (gbInv.txtNgay_ct.Value != null && gbInv.txtNgay_ct.Value.ToString() != "" && flag)
                {
                    if (!gbInv.txtNgay_ct.IsValueValid && flag)
                    {
                        ExMessageBox.Show(575, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        gbInv.txtNgay_ct.Focus();
                    }
                    // SysFunc.CheckValidNgayKs compares the date with the system's closing date.
                    // Per its message, a date not after that closing date is refused.
                    if (!SysFunc.CheckValidNgayKs(JalroTra.StartupBase.SysObj, Convert.ToDateTime(gbInv.txtNgay_ct.dValue)) && flag)
                    {
                        ExMessageBox.Show(580, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        gbInv.txtNgay_ct.Focus();
                    }
                    // The lower bound is the period start that NgayTC.GetStartDate gives for
                    // M_NGAY_KY1.
                    if (flag && Convert.ToDateTime(gbInv.txtNgay_ct.dValue) < NgayTC.GetStartDate(JalroTra.Sys.Var.M_NGAY_KY1))
                    {
                        ExMessageBox.Show(585, "Ngày hạch toán phải sau ngày mở sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        gbInv.txtNgay_ct.Focus();
                    }
                    // Applies only when a start bound is configured. Dates equal to M_NGAY_BAT_DAU
                    // or M_NGAY_KET_THUC pass, because only strictly earlier or later dates fail.
                    if (flag && StartUp.M_NGAY_BAT_DAU.HasValue && (!gbInv.txtNgay_ct.IsValueValid || gbInv.txtNgay_ct.dValue < StartUp.M_NGAY_BAT_DAU || gbInv.txtNgay_ct.dValue > StartUp.M_NGAY_KET_THUC))
                    {
                        ExMessageBox.Show(1024, "Ngày hạch toán không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        gbInv.txtNgay_ct.Focus();
                    }
                }
                // When M_ngay_lct is "1" the voucher date is also required. These two checks
                // return false at once instead of clearing flag, so nothing after them runs.
                if (flag && StartUpTrans.M_ngay_lct.Equals("1"))
                {
                    if (gbInv.txtNgay_lct.Value == null || gbInv.txtNgay_lct.Value.ToString() == "")
                    {
                        ExMessageBox.Show(590, "Chưa vào ngày lập px!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        gbInv.txtNgay_lct.Focus();
                        return false;
                    }
                    if (!gbInv.txtNgay_lct.IsValueValid)
                    {
                        ExMessageBox.Show(595, "Ngày lập px không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        gbInv.txtNgay_lct.Focus();
                        return false;
                    }
                }
                if (string.IsNullOrEmpty(dataRowView["ma_qs"].ToString()) && flag)
                {
                    ExMessageBox.Show(1223, "Chưa vào quyển c.từ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    gbInv.txtMa_qs.IsFocus = true;
                }
                // With no item lines, Alt+1 is sent to bring up the detail tab. A blank line is
                // added and the cursor is placed on its ma_vt cell.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0 && flag)
                {
                    ExMessageBox.Show(620, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    Win32.SendKey(ModifierKeys.Alt, Key.D1);
                    GrdCt_AddNewRecord(null, null);
                    GrdCt.ActiveCell = (GrdCt.Records[0] as DataRecord).Cells["ma_vt"];
                    // Grid focus is queued at Background priority so it runs after the pending UI
                    // work; this pattern repeats for every detail-cell error below.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                    {
                        GrdCt.Focus();
                    }));
                }
                // The loop ends after the first failing line because flag is part of its
                // condition. GrdCt.Records[i] is taken to be the same line as view row i.
                for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count && flag; i++)
                {
                    DataRecord dataRecord = GrdCt.Records[i] as DataRecord;
                    DataRowView dataRowView2 = dataRecord.DataItem as DataRowView;
                    string loai_vt = dataRowView2["loai_vt"].ToString().Trim();
                    string ma_loai = dataRowView2["ma_loai"].ToString().Trim();
                    string text2 = dataRowView2["km_ck"].ToString().Trim();
                    // Each visited line first gets UpdateCkInfo and the header's ma_ct, so_ct and
                    // ngay_ct. This happens even if that line then fails; lines after a failure
                    // are not stamped.
                    UpdateCkInfo(dataRowView2);
                    dataRowView2["ma_ct"] = StartUpTrans.Ma_ct;
                    dataRowView2["so_ct"] = dataRowView["so_ct"];
                    dataRowView2["ngay_ct"] = dataRowView["ngay_ct"];
                    if (string.IsNullOrEmpty(dataRowView2["ma_vt"].ToString().Trim()))
                    {
                        ExMessageBox.Show(625, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        GrdCt.ActiveCell = dataRecord.Cells["ma_vt"];
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                        {
                            GrdCt.Focus();
                        }));
                    }
                    // The warehouse is required only when the ma_kho_i column is visible in the
                    // grid layout and not read-only for this loai_vt.
                    if (flag && string.IsNullOrEmpty(dataRowView2["ma_kho_i"].ToString().Trim()) && GrdCt.FieldLayouts[0].Fields.Any((Field x) => x.Name == "ma_kho_i" && x.Visibility == Visibility.Visible) && !StartUp.IsReadOnlyByType("ma_kho_i", loai_vt))
                    {
                        ExMessageBox.Show(630, "Chưa vào chi tiết vật tư, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        GrdCt.ActiveCell = dataRecord.Cells["ma_kho_i"];
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                        {
                            GrdCt.Focus();
                        }));
                    }
                    // The revenue account is needed only when IsHtDt accepts the line's km_ck
                    // value.
                    if (flag && IsHtDt(text2) && string.IsNullOrEmpty(dataRowView2["tk_dt"].ToString().Trim()) && !StartUp.IsReadOnlyByType("tk_dt", loai_vt))
                    {
                        ExMessageBox.Show(645, "Chưa vào tk doanh thu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        GrdCt.ActiveCell = dataRecord.Cells["tk_dt"];
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                        {
                            GrdCt.Focus();
                        }));
                    }
                    // The cost-of-goods account is skipped for invoice types listed in
                    // Ma_gd_hd_not_cogs.
                    if (flag && string.IsNullOrEmpty(dataRowView2["tk_gv"].ToString().Trim()) && !Ma_gd_hd_not_cogs.Any((string x) => x == ma_gd_hd) && !StartUp.IsReadOnlyByType("tk_gv", loai_vt))
                    {
                        ExMessageBox.Show(665, "Chưa vào tk giá vốn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        GrdCt.ActiveCell = dataRecord.Cells["tk_gv"];
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                        {
                            GrdCt.Focus();
                        }));
                    }
                    // The promotion expense account applies only when M_KM_CK is 1 and IsHtKm
                    // accepts km_ck.
                    if (flag && string.IsNullOrEmpty(dataRowView2["tk_km_i"].ToString().Trim()) && !StartUp.IsReadOnlyByType("tk_km_i", loai_vt) && StartUp.M_KM_CK == 1 && IsHtKm(dataRowView2["km_ck"].ToString().Trim()))
                    {
                        ExMessageBox.Show(685, "Chưa vào tk cp km!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        GrdCt.ActiveCell = dataRecord.Cells["tk_km_i"];
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                        {
                            GrdCt.Focus();
                        }));
                    }
                    // Per-line tax code and tax account are required only in multi-tax mode, and
                    // not for ma_loai "90" or km_ck "1" or "2".
                    if (flag && StartUp.M_MUTI_TAX_HDDT == "1" && !StartUp.IsReadOnlyByType("ma_thue_i", loai_vt) && !(ma_loai == "90") && !(text2 == "1") && !(text2 == "2"))
                    {
                        if (string.IsNullOrEmpty(dataRowView2["ma_thue_i"].ToString().Trim()))
                        {
                            ExMessageBox.Show(784, "Chưa vào mã thuế suất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            flag = false;
                            GrdCt.ActiveCell = dataRecord.Cells["ma_thue_i"];
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                            {
                                GrdCt.Focus();
                            }));
                        }
                        if (flag && ma_loai != "90" && string.IsNullOrEmpty(dataRowView2["tk_thue_i"].ToString().Trim()))
                        {
                            ExMessageBox.Show(785, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            flag = false;
                            GrdCt.ActiveCell = dataRecord.Cells["tk_thue_i"];
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                            {
                                GrdCt.Focus();
                            }));
                        }
                    }
                    // After a failure the loop condition ends iteration, so the quantity check
                    // below is not reached.
                    if (!flag)
                    {
                        continue;
                    }
                    // gia_ton and so_luong are parsed from their text, so both cells must hold
                    // numbers. Example: gia_ton "3" with so_luong "0" fails, and focus goes to
                    // so_luong.
                    if (int.Parse(dataRowView2["gia_ton"].ToString()) == 3 && decimal.Parse(dataRowView2["so_luong"].ToString()) == decimal.Zero)
                    {
                        ExMessageBox.Show(695, "Vật tư tính tồn kho theo phương pháp NTXT không được nhập số lượng = 0!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        GrdCt.ActiveCell = dataRecord.Cells["so_luong"];
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                        {
                            GrdCt.Focus();
                        }));
                    }
                }
                // Refreshes the customer lookup so RowResult reflects the current ma_kh before the
                // master data is read.
                GrdLayoutInv.txtMa_kh.SearchInit();
                if (flag)
                {
                    if (GrdLayoutInv.txtMa_kh.RowResult == null)
                    {
                        GrdLayoutInv.txtMa_kh.SearchInit();
                    }
                    // Starts when the customer master row lacks a tax code, address or name, or
                    // lacks an e-invoice email on an e-invoice document.
                    if ((GrdLayoutInv.txtMa_kh.RowResult != null && (string.IsNullOrEmpty(GrdLayoutInv.txtMa_kh.RowResult["ma_so_thue"].ToString().Trim()) || string.IsNullOrEmpty(GrdLayoutInv.txtMa_kh.RowResult["dia_chi"].ToString().Trim()) || string.IsNullOrEmpty(GrdLayoutInv.txtMa_kh.RowResult["ten_kh"].ToString().Trim()) || (dataRowView["sd_hddt_yn"].ToString().Trim() == "1" && string.IsNullOrEmpty(GrdLayoutInv.txtMa_kh.RowResult["e_mail_hddt"].ToString().Trim())))) && flag)
                    {
                        // flag2 decides whether the customer-info form is opened.
                        bool flag2 = false;
                        // flag2 is set when the document's own tax code, address or tax name is
                        // empty.
                        if (string.IsNullOrEmpty(dataRowView["ma_so_thue"].ToString().Trim()) || string.IsNullOrEmpty(dataRowView["dia_chi"].ToString().Trim()) || string.IsNullOrEmpty(dataRowView["ten_kh_thue"].ToString().Trim()))
                        {
                            flag2 = true;
                        }
                        // For e-invoices with a master tax code and no email on either the master
                        // or the document, CheckKhHddt is consulted unless isrecieve_mail is "1".
                        // An empty result shows an email message and sets flag2.
                        if (dataRowView["sd_hddt_yn"].ToString().Trim() == "1" && dataRowView["ma_so_thue_dmkh"].ToString().Trim() != "")
                        {
                            if (dataRowView["e_mail_hddt_dmkh"].ToString().Trim() == "" && dataRowView["e_mail_hddt"].ToString().Trim() == "")
                            {
                                if (dataRowView["isrecieve_mail"].ToString().Trim() != "1")
                                {
                                    DataSet dataSet = CheckKhHddt(dataRowView["ma_kh"].ToString().Trim());
                                    if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
                                    {
                                        flag2 = true;
                                        ExMessageBox.Show(7210, "Chưa vào thư điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }
                                }
                                else
                                {
                                    flag2 = false;
                                }
                            }
                        }
                        // When sua_ma_kh is false or sua_kh_thue is "1", the form is never opened,
                        // whatever was decided above.
                        if (!sua_ma_kh || dataRowView["sua_kh_thue"].ToString().Trim() == "1")
                        {
                            flag2 = false;
                        }
                        if (flag2)
                        {
                            // The form's result becomes the outcome; false ends validation at
                            // once.
                            flag = ShowFrmKHInfo();
                            if (!flag)
                            {
                                return flag;
                            }
                        }
                    }
                    // VAT posting data is recalculated before the tax-code checksum is tested.
                    UpdateVAT2Post();
                    // An empty tax code is not tested. For a bad checksum, M_MST_CHECK "1" only
                    // warns, "2" blocks the save, and other values ignore it.
                    if (!SysFunc.CheckSumMaSoThue(dataRowView["ma_so_thue"].ToString().Trim()) && !string.IsNullOrEmpty(dataRowView["ma_so_thue"].ToString().Trim()))
                    {
                        switch (StartUpTrans.M_MST_CHECK)
                        {
                            case "1":
                                ExMessageBox.Show(335, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            case "2":
                                ExMessageBox.Show(340, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                flag = false;
                                break;
                        }
                    }
                    // Requires an e-invoice customer record when e-invoicing is on globally and
                    // for this document and a customer is set. The check is skipped for
                    // NCC_DV_HDDT values "1", "3", "4" and "5".
                    if (flag && JalroTra.Sys.Option.M_SD_HDDT.Equals("1") && dataRowView["sd_hddt_yn"].ToString() == "1" && dataRowView["ma_kh"].ToString() != string.Empty && StartUp.NCC_DV_HDDT != "4" && StartUp.NCC_DV_HDDT != "3" && StartUp.NCC_DV_HDDT != "5" && StartUp.NCC_DV_HDDT != "1")
                    {
                        DataSet dataSet2 = CheckKhHddt(dataRowView["ma_kh"].ToString().Trim());
                        if (dataSet2.Tables.Count == 0 || dataSet2.Tables[0].Rows.Count == 0)
                        {
                            ExMessageBox.Show(999, "Khách hàng [" + dataRowView["ten_kh"].ToString().Trim() + "] chưa cập nhật khách hàng hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            flag = false;
                            GrdLayoutInv.txtMa_kh.IsFocus = true;
                        }
                    }
                }
                // When the debit tax account is empty, it is filled with the ma_nx text. The save
                // still fails, so the user returns to a field that already has a value.
                if (flag && txtTk_thue_no.Text == "")
                {
                    txtTk_thue_no.Text = GrdLayoutInv.txtMa_nx.Text;
                    ExMessageBox.Show(725, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    txtTk_thue_no.IsFocus = true;
                }
                // CheckLostFocus is used here as the validity test for the entered account code.
                if (flag && !txtTk_thue_no.CheckLostFocus())
                {
                    ExMessageBox.Show(730, "Tk thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    txtTk_thue_no.IsFocus = true;
                }
                // The header credit tax account is checked only when taxes are not kept per line.
                // When empty, focus goes to the tax-code box.
                if (StartUp.M_MUTI_TAX_HDDT != "1")
                {
                    if (flag && txtTk_thue_co.Text == "")
                    {
                        ExMessageBox.Show(735, "Chưa vào tk thuế!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        txtMa_thue.IsFocus = true;
                    }
                    if (flag && !txtTk_thue_co.CheckLostFocus())
                    {
                        ExMessageBox.Show(740, "Tk thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        txtTk_thue_co.IsFocus = true;
                    }
                }
                // Without IsNd51, a trimmed non-empty so_ct is required, and the trimmed text is
                // written back to the box.
                if (!base.IsNd51)
                {
                    if (string.IsNullOrEmpty(dataRowView["so_ct"].ToString().Trim()) && flag)
                    {
                        ExMessageBox.Show(745, "Chưa vào số chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        gbInv.txtSo_ct.Text = gbInv.txtSo_ct.Text.Trim();
                        gbInv.txtSo_ct.Focus();
                    }
                }
                else
                {
                    // The ma_qs lookup is refreshed so its RowResult is current for the number
                    // generation below.
                    if (flag)
                    {
                        gbInv.txtMa_qs.SearchInit();
                    }
                    // When the number is missing, a new one is generated from the book. The
                    // template, serial and number e-invoice fields are copied when the book's
                    // is_hddt is 1, else cleared. The save still fails so the user can review the
                    // number.
                    if (string.IsNullOrEmpty(dataRowView["so_ct"].ToString()) && flag)
                    {
                        ExMessageBox.Show(770, "Chưa vào số hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        flag = false;
                        gbInv.txtSo_ct.Text = GetNewSoct(JalroTra.StartupBase.SysObj, gbInv.txtMa_qs.Text);
                        if (gbInv.txtMa_qs.RowResult != null && GetSd_hddt_yn(gbInv.txtMa_qs.RowResult["is_hddt"]) == 1)
                        {
                            dataRowView["mau_hddt"] = gbInv.txtMa_qs.RowResult["mau_hd"].ToString();
                            dataRowView["so_seri_hddt"] = gbInv.txtMa_qs.RowResult["so_seri"].ToString();
                            dataRowView["so_ct_hddt"] = gbInv.txtSo_ct.Text;
                        }
                        else
                        {
                            dataRowView["mau_hddt"] = string.Empty;
                            dataRowView["so_seri_hddt"] = string.Empty;
                            dataRowView["so_ct_hddt"] = string.Empty;
                        }
                    }
                    // Runs only when so_ct_hddt0, so_seri_hddt0 and mau_hddt0 are all empty.
                    // CheckSo_ct tests the number against transform and the so_ct1 to so_ct2
                    // range; on failure a fresh number is filled in the same way as above.
                    if (dataRowView["so_ct_hddt0"].ToString().Trim() == string.Empty && dataRowView["so_seri_hddt0"].ToString().Trim() == string.Empty && dataRowView["mau_hddt0"].ToString().Trim() == string.Empty && flag && !CheckSo_ct(dataRowView["transform"].ToString(), JalroTra.Sys.Data.ToDec(dataRowView["so_ct1"]), JalroTra.Sys.Data.ToDec(dataRowView["so_ct2"]), gbInv.txtSo_ct.Text.Trim()))
                    {
                        ExMessageBox.Show(775, "Số hóa đơn không thuộc ký hiệu hiện hành!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        gbInv.txtSo_ct.Text = GetNewSoct(JalroTra.StartupBase.SysObj, gbInv.txtMa_qs.Text);
                        if (gbInv.txtMa_qs.RowResult != null && GetSd_hddt_yn(gbInv.txtMa_qs.RowResult["is_hddt"]) == 1)
                        {
                            dataRowView["mau_hddt"] = gbInv.txtMa_qs.RowResult["mau_hd"].ToString();
                            dataRowView["so_seri_hddt"] = gbInv.txtMa_qs.RowResult["so_seri"].ToString();
                            dataRowView["so_ct_hddt"] = gbInv.txtSo_ct.Text;
                        }
                        else
                        {
                            dataRowView["mau_hddt"] = string.Empty;
                            dataRowView["so_seri_hddt"] = string.Empty;
                            dataRowView["so_ct_hddt"] = string.Empty;
                        }
                        flag = false;
                    }
                }
                // status is read here for the type "3" quantity check.
                string text3 = dataRowView["status"].ToString().Trim();
                if (flag)
                {
	                // Extra checks depend on invoice type: "1" needs a valid export-voucher book
	                // and number on the second tab, and "3" checks invoiced against exported
	                // quantities.
	                switch (ma_gd_hd)
	                {
		                case "1":
		                {
			                AutoCompleteTextBox txt = gbPx.txtMa_qs_px;
			                if (flag && gbPx.txtMa_qs_px.Text.Trim() == "")
			                {
				                // Tab 1 is selected only if it exists, so forms with a single tab
				                // keep their selection.
				                if (tabctrlMain.Items.Count > 1)
				                {
					                tabctrlMain.SelectedIndex = 1;
				                }
				                ExMessageBox.Show(3224, "Chưa vào quyển chứng từ phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				                txt.IsFocus = true;
				                flag = false;
			                }
			                else
			                {
				                // The lookup is refreshed only when a book was typed, but
				                // rowResult is read in both cases.
				                txt.SearchInit();
			                }
			                DataRow rowResult = txt.RowResult;
			                if (flag && (rowResult == null || !txt.CheckLostFocus()))
			                {
				                if (tabctrlMain.Items.Count > 1)
				                {
					                tabctrlMain.SelectedIndex = 1;
				                }
				                ExMessageBox.Show(3225, "Quyển chứng từ phiếu xuất không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				                txt.IsFocus = true;
				                flag = false;
			                }
			                // A book flagged as e-invoice (is_hddt 1) cannot be used for the
			                // export voucher.
			                if (flag && rowResult != null && GetSd_hddt_yn(rowResult["is_hddt"]) == 1)
			                {
				                if (tabctrlMain.Items.Count > 1)
				                {
					                tabctrlMain.SelectedIndex = 1;
				                }
				                ExMessageBox.Show(4225, "Quyển hđđt phiếu xuất, không thể lưu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				                txt.IsFocus = true;
				                flag = false;
			                }
			                if (flag && gbPx.txtSo_ct_px.Text.Trim() == "")
			                {
				                if (tabctrlMain.Items.Count > 1)
				                {
					                tabctrlMain.SelectedIndex = 1;
				                }
				                ExMessageBox.Show(3226, "Chưa vào số chứng từ phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				                gbPx.txtSo_ct_px.Focus();
				                flag = false;
			                }
			                break;
		                }
		                case "3":
			                // When status is "0" this check is skipped. Otherwise flag is
			                // overwritten with the negated result of CheckSlhdVuotSlxuat for this
			                // stt_rec.
			                if (text3 != "0")
			                {
				                flag = !CheckSlhdVuotSlxuat(text);
			                }
			                break;
	                }
                }
                if (flag)
                {
                    // The total is re-read from the header; text that does not parse leaves
                    // result2 at zero and so also triggers the prompt.
                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"].ToString(), out var result2);
                    // No is the default button; answering No cancels the save, and Yes lets a
                    // zero-amount document through.
                    if (result2 == decimal.Zero && ExMessageBox.Show(4554, "Hạch toán tiền = 0. Có lưu chứng từ này?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }
        }
        // Also reached with flag still true when not in edit mode or when saving in sequence.
        return flag;
	}
}
