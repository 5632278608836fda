/*
 * Handles the new, edit, copy and print actions of a voucher form whose data lives in
 * StartUpTrans.DsTrans. Table 0 holds voucher headers and table 1 holds their detail lines, linked
 * by stt_rec. New and copy both ask DataProvider.NewTrans for a key, snapshot the data set into
 * DsVitual and append rows. They then move iRow to the appended header, call StartUp.DataFilter on
 * the new key and read DefaultView[0] as the new voucher. Edit instead snapshots only the visible
 * rows of the current voucher, and every path that enters editing sets IsInEditMode and switches
 * TabInfo to its first tab.
 */
using System;
using System.Data;
using System.Linq;
using SmVoucherLib;
using Sm.Common;
using JalroTra;
using SmDefine;
using LorlaNor;
using SmErrorLib;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using SmReport;
using ZCINCTPXV;

namespace ZCINCTPXV
{
    public partial class FrmINCTPXE : FormTrans
    {
        /// <summary>
        /// Starts a blank voucher and does nothing when NewTrans returns no key. Otherwise it
        /// builds one header row and one detail row with zeroed amounts and cleared e-invoice
        /// fields, adds them and selects the new voucher. Any exception goes to
        /// ErrorLog.CatchMessage, so rows already added before a failure stay in the tables.
        /// </summary>
        void V_Moi()
        {
            try
            {
                currActionTask = ActionTask.Them;
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    // Copies the whole data set as it stood before the new rows are added.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    txtMa_kho_x.IsFocus = true;
                    DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
                    row["stt_rec"] = stt_rec;
                    row["ma_ct"] = StartUpTrans.Ma_ct;
                    row["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"].ToString();

                    if (txtNgay_ct.Value == null) row["ngay_ct"] = DateTime.Now.Date;

                    // Check Ngay khoa so
                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        // The entered date is kept only when CheckValidNgayKs accepts it;
                        // otherwise the voucher date falls back to today, replacing whatever was
                        // set just above.
                        row["ngay_ct"] = txtNgay_ct.dValue.Date;
                    }
                    else row["ngay_ct"] = DateTime.Now.Date;
                    
                    #region Tien te và quy so mac dinh
                    // The count is taken before the new row is added. With exactly one existing
                    // row, the currency comes from DmctInfo and GetDMQS gets no series code;
                    // otherwise both follow the voucher at iRow, whose ma_qs is passed to GetDMQS.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        row["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        row["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        row["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        row["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }
                    // Both sides are trimmed, so a currency equal to M_ma_nt0 gets rate 1 with no
                    // lookup; any other currency is priced by GetRates on the voucher date.
                    if (row["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        row["ty_giaf"] = 1;
                    }
                    else
                    {
                        row["ty_giaf"] = StartUp.GetRates(row["ma_nt"].ToString().Trim(), Convert.ToDateTime(row["ngay_ct"]).Date);
                    }
                    #endregion

                    #region HDDT
                    // E-invoice state starts at zero with no template, series or number.
                    row["sd_hddt_yn"] = 0;
                    row["tinh_trang_hddt"] = 0; // mac dinh = 0 (chua phat hanh)
                    row["mau_hddt"] = DBNull.Value;
                    row["so_seri_hddt"] = DBNull.Value;
                    row["so_ct_hddt"] = DBNull.Value;
                    string ntxl_lenhdd;//dien giai lenh dieu dong noi bo
                    // The name and tax code fields are filled only when M_TT_AD_HDDT is "2". The
                    // name keeps the fixed default text unless GetRegInfo returns a table whose
                    // row 12 content reads TRUE, in which case row 0 content is used. Option
                    // M_UPPER_CO_REP "1" or "3" keeps that content's case, while "2" or any other
                    // value upper-cases it.
                    if (StartUp.M_TT_AD_HDDT.Equals("2"))
                    {
                        ntxl_lenhdd = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                        if (StartupBase.SysObj.GetRegInfo() != null && StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                        {
                            string temp00 = StartupBase.SysObj.GetOption("M_UPPER_CO_REP").ToString().Trim();
                            if (temp00.Equals("1"))
                                ntxl_lenhdd = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                            else if (temp00.Equals("2"))
                                ntxl_lenhdd = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                            else if (temp00.Equals("3"))
                            {
                                ntxl_lenhdd = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                            }
                            else
                            {
                                ntxl_lenhdd = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                            }
                        }
                        row["tennguoi_x_lenhdd"] = ntxl_lenhdd;
                        // The tax code is option M_MA_THUE, trimmed.
                        row["mstnguoi_x_lenhdd"] = StartupBase.SysObj.GetOption("M_MA_THUE").ToString().Trim();
                    }
                    #endregion

                    row["status"] = StartUpTrans.DmctInfo["ma_post"];
                    row["sua_tien"] = 0;
                    row["px_gia_dd"] = 0;

                    row["t_tien"] = 0;
                    row["t_tien_nt"] = 0;
                    row["t_tien2"] = 0;
                    row["t_tien_nt2"] = 0;

                    row["sl_in"] = 0;

                    #region Ct_i
                    DataRow row1 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    row1["stt_rec"] = stt_rec;
                    // The single starting detail line is numbered "001".
                    row1["stt_rec0"] = "001";
                    row1["ma_ct"] = StartUpTrans.Ma_ct;
                    // Unlike the header, this date comes straight from the text box without the
                    // CheckValidNgayKs test, so the two dates can differ.
                    row1["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;

                    row1["gia_nt"] = 0;
                    row1["tien_nt"] = 0;
                    row1["gia"] = 0;
                    row1["tien"] = 0;

                    row1["ton13"] = 0;
                    row1["gia_nt2"] = 0;
                    row1["tien_nt2"] = 0;
                    row1["gia2"] = 0;
                    row1["tien2"] = 0;
                    #endregion

                    StartUpTrans.DsTrans.Tables[0].Rows.Add(row);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(row1);

                    // iOldRow keeps the previous position, and iRow points at the appended header,
                    // which is the last row.
                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                    // After filtering on the new key, DefaultView[0] is read as the new voucher's
                    // header.
                    StartUp.DataFilter(stt_rec);

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsInEditMode.Value = true;
                    TabInfo.SelectedIndex = 0;
                    txtMa_kho_x.IsFocus = true;
                    
                    LoadButtonPhatHanh(); // ket thuc them moi "button phat hanh and thay the bill"
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Enters edit mode for the current voucher, refusing with message 1165 when the header
        /// table is empty.
        /// </summary>
        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(1165, StartupBase.SysObj, "Không có dữ liệu!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            txtMa_kho_x.IsFocus = true; // Con tro se nhay vao txtMa_kho_x
            currActionTask = ActionTask.Sua;
            // Unlike new and copy, the snapshot holds only the rows visible in each table's
            // DefaultView, built with ToTable.
            DsVitual = new DataSet();
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());

            #region HDDT
            // Applies the same name and tax code rule as for a new voucher, but writes into the
            // current header through DefaultView[0].
            if (StartUp.M_TT_AD_HDDT.Equals("2"))
            {
                string ntxl_lenhdd = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                if (StartupBase.SysObj.GetRegInfo() != null && StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                {
                    string temp00 = StartupBase.SysObj.GetOption("M_UPPER_CO_REP").ToString().Trim();
                    if (temp00.Equals("1"))
                        ntxl_lenhdd = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                    else if (temp00.Equals("2"))
                        ntxl_lenhdd = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                    else if (temp00.Equals("3"))
                    {
                        ntxl_lenhdd = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                    }
                    else
                    {
                        ntxl_lenhdd = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                    }
                }
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tennguoi_x_lenhdd"] = ntxl_lenhdd;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mstnguoi_x_lenhdd"] = StartupBase.SysObj.GetOption("M_MA_THUE").ToString().Trim();
            }
            #endregion

            IsVisibilityFieldsXamDataGridBySua_Tien();
            TabInfo.SelectedIndex = 0;
            IsInEditMode.Value = true;
            IsInEInvoice.Value = IsEInvoice;
            // Voucher_Ma_nt0 is true when the trimmed currency box equals M_ma_nt0, and its text
            // is set to the header's currency code.
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
        }
        /// <summary>
        /// Returns early when the current header has an empty key. ShowDialog is modal, so
        /// LoadButtonPhatHanh runs only once the copy dialog has closed and _formcopy_Closed has
        /// done its work.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            currActionTask = ActionTask.Copy;
            FrmCopy copy = new FrmCopy();
            copy.Closed += new EventHandler(_formcopy_Closed);
            copy.ShowDialog();
            LoadButtonPhatHanh(); // button phat hanh and thay the bill
        }
        /// <summary>
        /// Acts only when the dialog's isCopy flag is set and NewTrans returns a key. It clones the
        /// header at iRow under the new key, dated FrmCopy.ngay_ct, and then clones its detail
        /// lines.
        /// </summary>
        void _formcopy_Closed(object sender, EventArgs e)
        {
            if ((sender as FrmCopy).isCopy)
            {
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    // Focus is queued at Background priority, so it is applied after the
                    // dispatcher's pending higher-priority work.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                    {
                        txtMa_kho_x.IsFocus = true;
                    }));
                    DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
                    // Every header column is copied from the source voucher, and the lines below
                    // reset the ones that must not carry over.
                    row.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;

                    // sd_hddt_yn is cleared only when M_SD_HDDT is "0"; otherwise the copy keeps
                    // the source's setting. convert_hddt is reset only if that column exists.
                    if (StartUp.M_SD_HDDT.Equals("0"))
                        row["sd_hddt_yn"] = 0;
                    row["tinh_trang_hddt"] = 0;

                    if (StartUpTrans.DsTrans.Tables[0].Columns.Contains("convert_hddt"))
                        row["convert_hddt"] = 0;

                    row["mau_hddt"] = DBNull.Value;
                    row["so_seri_hddt"] = DBNull.Value;
                    row["so_ct_hddt"] = DBNull.Value;
                    row["ma_hddt"] = DBNull.Value;
                    row["ma_tt"] = DBNull.Value;
                    row["ty_gia_hd"] = DBNull.Value;

                    row["stt_rec"] = stt_rec;
                    row["ngay_ct"] = FrmCopy.ngay_ct;
                    row["status"] = StartUpTrans.DmctInfo["ma_post"];
                    #region neu moi bat ky 
                    // ngay_lct follows the new date only when M_ngay_lct is "0".
                    if (StartUpTrans.M_ngay_lct.Equals("0")) row["ngay_lct"] = FrmCopy.ngay_ct;
                    #endregion

                    // The series is looked up for the new date, with the source's ma_qs passed
                    // along. A non-empty result draws a fresh number from GetNewSoct, otherwise
                    // so_ct is blank, and so_cttmp mirrors so_ct in either case.
                    row["ma_qs"] = GetDMQS(BindingSysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(row["ngay_ct"]), StartUpTrans.M_User_Id, row["ma_qs"].ToString().Trim());
                    if (row["ma_qs"].ToString().Trim() != "")
                        row["so_ct"] = GetNewSoct(StartupBase.SysObj, row["ma_qs"].ToString());
                    else row["so_ct"] = "";

                    row["sl_in"] = 0;
                    row["so_cttmp"] = row["so_ct"];
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(row);
                    // Detail lines whose stt_rec matches header DefaultView[0] are copied before
                    // DataFilter runs for the new key. Each clone keeps every column except
                    // stt_rec, stt_rec0 included.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] drs = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        foreach (DataRow dr in drs)
                        {
                            DataRow tmpdr = StartUpTrans.DsTrans.Tables[1].NewRow();
                            tmpdr.ItemArray = dr.ItemArray;
                            tmpdr["stt_rec"] = stt_rec;
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(tmpdr);
                        }
                    }
                    iOldRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUp.DataFilter(stt_rec);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsInEditMode.Value = true;
                    TabInfo.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Loads currency data and resolves the series row for txtMa_qs into StartUp.qsResult. When
        /// the search gives no row, it falls back to GetDmqsInfo on the box's trimmed text, then
        /// shows the print dialog modally. qsResult is assigned after FrmIn is constructed but
        /// before it is shown.
        /// </summary>
        private void V_In()
        {
            StartUp.GetDmnt();
            FrmIn inf = new FrmIn(IsNd51);
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;
            if (StartUp.qsResult == null) StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
            inf.ShowDialog();
        }
    }
}
