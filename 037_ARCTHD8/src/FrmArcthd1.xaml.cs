/*
 * Drives a voucher entry screen whose header rows are in StartUpTrans.DsTrans.Tables[0] and line
 * rows are in Tables[1], joined by stt_rec. The form shows one voucher at a time: iRow indexes the
 * current header row, and both tables' DefaultView.RowFilter are set to that row's stt_rec. Most
 * code then reads the current header as DefaultView[0]. Add, edit and copy keep the previous state
 * in DsVitual and iRow_old so that V_Huy can undo them, and they leave currActionTask set for the
 * later save, delete or cancel. Each navigation and editing action ends by calling
 * LoadButtonPhatHanh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Threading;
using System.Windows;
using JalroTra;
using System.Windows.Controls;
using Sm.Forms.Report;
using Sm.ReportLib;
using System.Windows.Input;
using Arapxtl.DataAccess;
using Sm.Forms.Search;
using SmVoucherLib;
using SmDefine;
using SmErrorLib;
using Infragistics.Documents.Excel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LordeVik;
using Britevex.Windows.Drivers;
using SmDefine.Utilis;
using Britevex.Windows.Drivers.Microsoft.Extensions;
using System.Windows.Markup;
namespace ARCTHD8
{
    public partial class FrmArcthd1 :FormTrans, IComponentConnector
    {
        #region Utilities
        /// <summary>
        /// Fills columnname on each row of dtview from the matching columnname_nt value times the
        /// current header's ty_gia, rounded to StartUpTrans.M_ROUND. For example, 10.5 with a
        /// ty_gia of 23000 gives 241500. A value in columnname_nt that does not parse leaves decBuf
        /// at 0, so that row gets 0. An empty view changes nothing.
        /// </summary>
        void UpdateTotal(DataView dtview, string columnname, string columnname_nt)
        {
            decimal decBuf;
            decimal converted_value = 0;
            decimal pt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"], 0);
            if (dtview.Count > 0)
            {
                foreach (DataRowView r in dtview)
                {
                    decimal.TryParse(r.Row[columnname_nt].ToString(), out decBuf);

                    converted_value = decBuf * pt;
                    converted_value = LorlaNor.SysFunc.Round(converted_value, StartUpTrans.M_ROUND);

                    r.Row[columnname] = converted_value;
                }
            }
        }
        /// <summary>
        /// When Voucher_Ma_nt0.Value is true (ma_nt equals StartUpTrans.M_ma_nt0), entering this
        /// field lets tab navigation leave GrNT and passes Key.Return to SenKey.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
            }
        }
        /// <summary>
        /// Calls the checkbox handlers directly, with null sender and args, so that the form state
        /// follows the stored sua_kh_thue flag. Only "1" after trimming counts as checked.
        /// </summary>
        void SetKHThueValue()
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_kh_thue"].ToString().Trim() == "1")
                txtsua_kh_thue_Checked(null, null);
            else
                txtsua_kh_thue_Unchecked(null, null);
        }
        #endregion

        #region View Function
        /// <summary>
        /// Steps back one header row and re-filters both tables to it. The lower bound is index 1,
        /// which matches V_Dau: row 0 is reached only when it is the sole row.
        /// </summary>
        private void V_Truoc()
        {
            if (iRow > 1)//Neu khong phai la chung tu dau tien
            {
                iRow--;
                // Header and lines are filtered by the same stt_rec, so the grid shows only the
                // current voucher's lines.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                // Voucher_Ma_nt0 takes the record's ma_nt, and its Value flag is true when that
                // equals M_ma_nt0; txtTy_gia_GotFocus relies on this flag.
                this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                this.Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// Mirror of V_Truoc: moves forward one row, stopping at the last index.
        /// </summary>
        private void V_Sau()
        {
            //Neu khong phai la chung tu cuoi cung
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)  
            {
                iRow++;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                this.Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// Jumps to index 1 when there are at least two header rows, and to index 0 otherwise.
        /// </summary>
        private void V_Dau()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
            {
                iRow = 1;
            }
            else
                iRow = 0;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            this.Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// Jumps to the last header row.
        /// </summary>
        private void V_Cuoi()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            this.Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// Adds a new voucher. A new id comes from DataProvider.NewTrans; when it is null or empty
        /// no rows are added. The header row and one blank line row are appended, and the view is
        /// re-filtered to them.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                string id = DataProvider.NewTrans(SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                currActionTask = ActionTask.Add;
                if (!string.IsNullOrEmpty(id))
                {
                    // The snapshot is taken before the new rows are added, so it holds the data
                    // set as it was.
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    DataRow dr = StartUpTrans.DsTrans.Tables[0].NewRow();
                    dr["stt_rec"] = id;
                    dr["ma_ct"] = StartUpTrans.Ma_ct;
                    // The date editor's value is used only if CheckValidNgayKs accepts it;
                    // otherwise today's date is used.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(SysObj, txtNgay_ct.dValue))
                    {
                        dr["ngay_ct"] = txtNgay_ct.dValue.Date;
                    }
                    else
                    {
                        dr["ngay_ct"] = DateTime.Now.Date;
                    }
                    // With a single header row, currency and ma_qs come from
                    // StartUpTrans.DmctInfo; otherwise they carry over from the record at iRow,
                    // and its ma_qs is passed on to GetDMQS.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        dr["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        dr["ma_qs"] = GetDMQS(SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        dr["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        dr["ma_qs"] = GetDMQS(SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }

                    // The base currency gets ty_gia and ty_giaf of 1; any other currency takes
                    // ty_giaf from StartUp.GetRates for the voucher date.
                    if (dr["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        dr["ty_gia"] = 1;
                        dr["ty_giaf"] = 1;
                    }
                    else
                    {
                        dr["ty_giaf"] = StartUp.GetRates(dr["ma_nt"].ToString().Trim(), Convert.ToDateTime(dr["ngay_ct"]).Date);
                    }

                    dr["sl_in"] = 0;
                    dr["xu_ly_hddt"] = 0;
                    dr["isrecieve_mail"] = 0;
                    dr["sd_hddt_yn"] = 0;

                    dr["tinh_trang_hddt"] = 0;
                    dr["mau_hddt"] = DBNull.Value;
                    dr["so_seri_hddt"] = DBNull.Value;
                    dr["so_ct_hddt"] = DBNull.Value;
                    dr["ma_tt"] = DBNull.Value;
                    dr["is_f5"] = "0";
                    dr["status"] = StartUpTrans.DmctInfo["ma_post"];
                    dr["ma_dvcs"] = SysObj.M_ma_dvcs;
                    // The filter still points at the previous voucher here, so so_seri is
                    // inherited from it. The filter is moved to the new id only after both rows
                    // are added.
                    dr["so_seri"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                    dr["so_dh"] = string.Empty;
                    dr["so_lo"] = string.Empty;
                    dr["dia_chi"] = string.Empty;
                    dr["ma_vv"] = string.Empty;
                    dr["han_tt"] = 0;
                    dr["dien_giai"] = string.Empty;

                    dr["t_tien2"] = 0;
                    dr["t_tien_nt2"] = 0;
                    dr["sua_thue"] = 0;
                    dr["sua_tkthue"] = 0;
                    dr["sua_tien"] = 0;
                    dr["sl_in"] = 0;
                    DataRow drnew = StartUpTrans.DsTrans.Tables[1].NewRow();
                    drnew["stt_rec"] = id;
                    // The first line's stt_rec0 is the number 1 formatted with the
                    // M_FORMAT_stt_rec0 system variable.
                    drnew["stt_rec0"] = string.Format(SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), 1);
                    drnew["ma_ct"] = StartUpTrans.Ma_ct;
                    // The line date falls back to today only when the editor value is null,
                    // without the CheckValidNgayKs test used for the header.
                    drnew["ngay_ct"] = ((ValueEditor)txtNgay_ct).Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
                    drnew["so_luong"] = 0;
                    drnew["tien_nt2"] = 0;
                    drnew["tien2"] = 0;
                    drnew["thue_suati"] = 0;
                    drnew["ma_kh2_i"] = string.Empty;
                    drnew["thue_nt"] = 0;
                    drnew["thue"] = 0;
                    LoadDmfixDmkho(drnew, "ma_kho_i");
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(drnew);
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    // iRow_old lets V_Huy return to the prior record. The new row was appended, so
                    // it sits at the last index.
                    iRow_old = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                    IsInEditMode.Value = true;

                    // The customer name is editable when M_ong_ba is "1" or when the header has no
                    // doi_tac_dmkh.
                    CustomerNameFieldEditable.Value = ((StartUpTrans.M_ong_ba == "1") || (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim()))) ? true : false;
                    IsCanEditHTTT.Value = true;
                    txtSoDuKH.Text = "";
                    txtTen_kh.Text = "";
                    TabInfo.SelectedIndex = 0;
                    // Deferred to background priority so that it runs after the new record is
                    // bound. It initializes the ma_qs lookup, sets sd_hddt_yn from the matched
                    // row's is_hddt, and focuses the customer field.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        txtMa_qs.SearchInit();
                        DataRow rowDmqs = txtMa_qs.RowResult;
                        if (rowDmqs != null)
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(rowDmqs["is_hddt"]);

                        txtMa_kh.IsFocus = true;
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// Starts editing the current voucher. The snapshot holds only the filtered header and line
        /// rows, as new tables, and V_Huy uses it to restore them.
        /// </summary>
        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(800 , "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            currActionTask = ActionTask.Update;
            DsVitual = new DataSet();
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
            DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());

            IsInEditMode.Value = true;
            CustomerNameFieldEditable.Value = ((StartUpTrans.M_ong_ba == "1") || (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim()))) ? true : false;

            IsInEInvoice.Value = this.IsEInvoice;
            IsCanEditHTTT.Value = true;
            // For an e-invoice whose ht_tt is already filled in, that field is locked.
            if (this.IsEInvoice == true && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ht_tt"].ToString().Trim() != "")
            {
                IsCanEditHTTT.Value = false;
            }

            IsVisibilityFieldsXamDataGridBySua_Tien();
            TabInfo.SelectedIndex = 0;
            int sua_thue = 0;
            Int32.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString(), out sua_thue);


            // The focus is queued at background priority, so it happens after the synchronous
            // lookup refresh below.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    txtMa_kh.IsFocus = true;
                }));
            txtMa_kh.SearchInit();
            txtMa_kh_PreviewLostFocus(null, null);
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// ShowDialog is modal and Closed fires before it returns, so _formcopy_Closed has already
        /// built the copy when the focus and button refresh below run.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            currActionTask = ActionTask.Copy;
            FrmARCTHD1Copy _formcopy = new FrmARCTHD1Copy();
            _formcopy.Closed += new EventHandler(_formcopy_Closed);
            _formcopy.ShowDialog();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                txtMa_kh.IsFocus = true;
            }));
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// Builds a new voucher from the record at iRow when the copy dialog reports isCopy. The
        /// header is cloned, then e-invoice fields, print and mail flags are cleared, and the date,
        /// status, ma_qs and document number are set again.
        /// </summary>
        void _formcopy_Closed(object sender, EventArgs e)
        {
            if ((sender as FrmARCTHD1Copy).isCopy)
            {
                string id = DataProvider.NewTrans(SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(id))
                {
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        txtMa_kh.IsFocus = true;
                    }));


                    DataRow drnew = StartUpTrans.DsTrans.Tables[0].NewRow();
                    // The whole header is copied first, and each field below then overrides a
                    // value inherited from the source.
                    drnew.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                    if (StartUp.M_SD_HDDT.Equals("0"))
                        drnew["sd_hddt_yn"] = 0;

                    drnew["tinh_trang_hddt"] = 0;
                    drnew["convert_hddt"] = 0;
                    drnew["mau_hddt"] = DBNull.Value;
                    drnew["so_seri_hddt"] = DBNull.Value;
                    drnew["so_ct_hddt"] = DBNull.Value;
                    drnew["ma_hddt"] = DBNull.Value;
                    drnew["ma_tt"] = DBNull.Value;
                    drnew["ty_gia_hd"] = DBNull.Value;
                    drnew["so_ct_hddt0"] = DBNull.Value;
                    drnew["so_seri_hddt0"] = DBNull.Value;
                    drnew["mau_hddt0"] = DBNull.Value;
                    drnew["is_f5"] = "0";

                    drnew["stt_rec"] = id;
                    drnew["ngay_ct"] = FrmARCTHD1Copy.ngay_ct;

                    drnew["status"] = StartUpTrans.DmctInfo["ma_post"];
                    // Takes ten_post from the first tbStatus row whose ma_post equals DmctInfo's
                    // ma_post; the value is compared unquoted.
                    drnew["ten_post"] = StartUpTrans.tbStatus.Select("ma_post =" + StartUpTrans.DmctInfo["ma_post"].ToString())[0]["ten_post"];
                    if (StartUp.M_Ngay_lct.Trim().Equals("0"))
                    {
                        // ngay_lct is reset to the copy date only when StartUp.M_Ngay_lct is "0";
                        // otherwise it keeps the source value.
                        drnew["ngay_lct"] = FrmARCTHD1Copy.ngay_ct;//Neu thiet lap -KTNgay_lctMAC=0-
                    }
                    drnew["sl_in"] = 0;
                    drnew["xu_ly_hddt"] = 0;
                    drnew["gc_dc_hddt"] = string.Empty;
                    drnew["isrecieve_mail"] = 0;
                    drnew["ma_qs"] = GetDMQS(SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(drnew["ngay_ct"]), StartUpTrans.M_User_Id, drnew["ma_qs"].ToString().Trim());

                    // A document number is generated only when a ma_qs was found; otherwise so_ct
                    // is left empty.
                    if (drnew["ma_qs"].ToString().Trim() != "")
                        drnew["so_ct"] = GetNewSoct(SysObj, drnew["ma_qs"].ToString());
                    else
                        drnew["so_ct"] = "";

                    drnew["ten_kh_thue"] = "";

                    drnew["dia_chi"] = "";

                    drnew["so_cttmp"] = drnew["so_ct"];
                    drnew["so_ct_tt"] = "";
                    txtMa_qs.SearchInit();
                    DataRow rowDmqs = txtMa_qs.RowResult;
                    // When the matched ma_qs row is flagged for e-invoices, its mau_hd and so_seri
                    // are copied. so_ct is right-aligned with spaces to the database length of
                    // so_ct, so a length of 5 turns "12" into "   12".
                    if (rowDmqs != null && GetSd_hddt_yn(rowDmqs["is_hddt"]) == 1)
                    {
                        drnew["mau_hddt"] = rowDmqs["mau_hd"].ToString();
                        drnew["so_seri_hddt"] = rowDmqs["so_seri"].ToString();
                        drnew["so_ct_hddt"] = drnew["so_ct"].ToString().Trim().PadLeft(FormTrans.SysO.GetDatabaseFieldLength("so_ct"), ' ');
                    }
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(drnew);

                    // Line numbering restarts at 1, so three source lines get the numbers 1, 2 and
                    // 3 passed to the stt_rec0 format.
                    int stt = 1;
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        // The filter still selects the source voucher here, so its lines are read.
                        // This must happen before the filter moves to the new id.
                        DataRow[] _row = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"] + "'");
                        foreach (DataRow r in _row)
                        {
                            DataRow _newrow = StartUpTrans.DsTrans.Tables[1].NewRow();
                            _newrow.ItemArray = r.ItemArray;
                            _newrow["stt_rec"] = id;
                            _newrow["stt_rec0"] = string.Format(SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), stt++);
                            _newrow["so_hdb"] = DBNull.Value;
                            _newrow["ngay_hdb"] = DBNull.Value;
                            _newrow["stt_rec_hdb"] = DBNull.Value;
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(_newrow);
                        }
                    }


                    // The new header is the last row. The old index is kept for cancel.
                    iRow_old = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    // After the filter moves, the copied lines are the ones checked for a valid
                    // ma_loai.
                    updateDmloai(StartUpTrans.DsTrans.Tables[1].DefaultView);

                    IsInEditMode.Value = true;

                    CustomerNameFieldEditable.Value = ((StartUpTrans.M_ong_ba == "1") || (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim()))) ? true : false;
                    IsCanEditHTTT.Value = true;
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    UpdateTotalHT();
                    // Background work on the customer lookup: IsDataChanged is held false while
                    // the lookup, the lost-focus handler and CopyVATInfoInPh run, and a second,
                    // later background pass sets it back to true.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        ////Copy thong tin VAT
                        txtMa_kh.SearchInit();
                        txtMa_kh.IsDataChanged = false;
                        txtMa_kh_PreviewLostFocus(this.txtMa_kh, null);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;
                        CopyVATInfoInPh();
                        txtMa_kh.IsFocus = true;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            txtMa_kh.IsDataChanged = true;
                        }));
                    }));
                }
            }
        }
        /// <summary>
        /// Reads every row of dbo.v_dmloai3 once. In each row of dv whose ma_loai is blank, or
        /// matches no lookup row with is_line "1", it clears ma_loai and seven related fields. It
        /// then calls handleFieldsByGoodsTypeTT70.
        /// </summary>
        public void updateDmloai(DataView dv)
        {
            SqlCommand sqlcommand = new SqlCommand();
            sqlcommand.CommandText =
            "SELECT * FROM dbo.v_dmloai3";
            DataSet ds = JalroTra.Sql.ExcuteReader(sqlcommand);

            foreach (DataRowView drv in dv)
            {
                // Only the view side is trimmed; the lookup side is compared as read.
                if (!ds.Tables[0].Rows.Cast<DataRow>().Any(r => r["ma_loai"].ToString() == drv["ma_loai"].ToString().Trim() && drv["ma_loai"].ToString().Trim() != "" && r["is_line"].ToString().Trim() == "1"))
                {
                    drv["ma_loai"] = "";
                    drv["so_khung"] = "";
                    drv["so_may"] = "";
                    drv["bien_kiem_soat_ptvc"] = "";
                    drv["ten_nguoi_gui_hang"] = "";
                    drv["dc_nguoi_gui_hang"] = "";
                    drv["mst_nguoi_gui_hang"] = "";
                    drv["sodd_nguoi_gui_hang"] = "";
                }
            }
            handleFieldsByGoodsTypeTT70();
        }
        private void V_Xoa()
        {
            Xoa_Vc(1);
        }
        /// <summary>
        /// Deletes the current voucher. Luu_tbl_xoa is passed to StartUp.DeleteVoucher: V_Xoa
        /// passes 1 and V_Huy passes 0 when it discards an unsaved add or copy.
        /// </summary>
        private void Xoa_Vc(int Luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            // Only the idle or saved states become Delete; an Add or Copy being cancelled is
            // passed on to DeleteVoucher as it is.
            if (currActionTask == ActionTask.Save || currActionTask == ActionTask.None) currActionTask = ActionTask.Delete;
            try
            {
                string vt_stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUpTrans.UpdateTkSd13(1, 0);
                StartUp.DeleteVoucher(vt_stt_rec, txtMa_qs.Text, currActionTask, IsNd51, Luu_tbl_xoa);
                // Both views are moved to the first header row before the removal, so they no
                // longer select the record being removed.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] _row = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + vt_stt_rec + "'");
                    foreach (DataRow r in _row)
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(r);
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // If the removed row was the last one, the index steps back one: with 5 rows,
                    // deleting index 4 leaves 4 rows, and iRow becomes 3.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow; // Neu currenIndex > DataTable.Rows.Count - 1: 
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // The task is reset and the buttons are refreshed even when the delete threw and the
            // error was logged.
            currActionTask = ActionTask.None;
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// Leaves edit mode and undoes the pending action. The switch reads currActionTask before
        /// Xoa_Vc resets it.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            switch (currActionTask)
            {
                case ActionTask.Update:
                    // Update: removes the voucher's current lines, puts back the header values and
                    // lines saved by V_Sua, and recalculates totals.
                    string _strstt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] _row = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + _strstt_rec + "'");
                        foreach (DataRow r in _row)
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(r);
                    }
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    UpdateTotalHT();
                    break;
                case ActionTask.Add:
                case ActionTask.Copy:                   
                    // Add or Copy: deletes the unsaved voucher with 0 for Luu_tbl_xoa, then
                    // returns to the record saved in iRow_old instead of the index chosen by
                    // Xoa_Vc.
                    Xoa_Vc(0);
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        iRow = iRow_old;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
         
                    break;
            }

            this.TabInfo.SelectedIndex = 0;
            try { txtMa_kh.IsFocus = true; }
            catch { }
            currActionTask = ActionTask.None;
            LoadButtonPhatHanh();
        }
        #endregion

        #region Private Function
        /// <summary>
        /// Sets ty_gia_hd only for vouchers that are not e-invoices. With M_ma_nt0 "VND", a VND
        /// voucher gets 1 and any other currency copies ty_giaf. With another base currency, only a
        /// VND voucher is changed, to 1, and only when StartUp.M_RELEASED_FC is "1".
        /// </summary>
        private void setTy_gia_hd(string ma_nt)
        {
            if (!this.IsEInvoice)
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND"))
                {
                    if (ma_nt.Equals("VND"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    else
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                }
                else
                {
                    if (StartUp.M_RELEASED_FC.Equals("1"))
                    {
                        if (ma_nt.Equals("VND"))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    }
                }
            }
        }
        #endregion
    }
}
