/*
 * Partial form logic for the voucher screen that handles moving to the last voucher, starting a
 * new one, editing, copying and printing. All of it works on the shared header table (Tables[0])
 * and detail table (Tables[1]) of SmVoucherLib.StartUpTrans.DsTrans, with iRow holding the index
 * of the current header row. After StartUp.DataFilter is called with a voucher's stt_rec, the code
 * reads DefaultView[0] as that voucher. New and copied vouchers take a key from
 * DataProvider.NewTrans, add header and detail rows, re-filter to the new key and switch the form
 * into edit mode. Lookup-driven follow-up work is queued on the Dispatcher at Background priority
 * so it runs after the new row is bound.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXV.xaml
    /// </summary>
    public partial class FrmINCTPXV
    {
        /// <summary>
        /// Moves to the last header row in the table, filters the view to it, and refreshes the
        /// grid's currency columns and base-currency flag from that row's ma_nt.
        /// </summary>
        private void V_Bottom()
        {

            iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            // True only when the currency code in txtma_nt, trimmed, equals the base currency code
            // M_ma_nt0.
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == SmVoucherLib.StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            LoadGiaPX();
        }
        /// <summary>
        /// Recomputes qs_hddt for the current voucher's ma_qs and then reloads the grid fields. The
        /// lookup runs later, at Background dispatcher priority, so qs_hddt reads 0 until the
        /// queued action has run.
        /// </summary>
        public void LoadGiaPX()
        {
            qs_hddt = 0;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                string ma_qs = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString();
                // Counts the dmqs rows with this ma_qs that have is_hddt = 1. The code is passed
                // as a parameter rather than spliced into the SQL text.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select COUNT(*) from dmqs where ma_qs = @ma_qs and is_hddt = 1");
                cmd.Parameters.AddWithValue("@ma_qs", ma_qs);
                qs_hddt = (int)JalroTra.Sql.ExcuteScalar(cmd);
                LoadCtGridField();
            }));

        }
        /// <summary>
        /// Starts a new voucher. It builds one header row and one empty detail row under a fresh
        /// stt_rec, adds both to DsTrans, filters to the new voucher and prepares the warehouse and
        /// ma_qs fields. Any exception is passed to ErrorLog.CatchMessage.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.Add;
                string stt_rec = SmVoucherLib.DataProvider.NewTrans(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, SmVoucherLib.StartUpTrans.Ws_Id);

                // An empty key from NewTrans means no voucher is created and nothing else happens.
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    // Keeps a full copy of the dataset as it was before the new rows are added.
                    DsVitual = SmVoucherLib.StartUpTrans.DsTrans.Copy();

                    DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();

                    dr["stt_rec"] = stt_rec;
                    dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                    dr["ma_gd"] = SmVoucherLib.StartUpTrans.DmctInfo["ma_gd"].ToString();

                    // The date chosen here is always replaced by the check that follows. The final
                    // value is the entered date when CheckValidNgayKs accepts it, and today's date
                    // otherwise.
                    if (txtNgay_ct.Value == null)
                        dr["ngay_ct"] = DateTime.Now.Date;
                    if (LorlaNor.SysFunc.CheckValidNgayKs(JalroTra.StartupBase.SysObj, txtNgay_ct.dValue))
                        dr["ngay_ct"] = txtNgay_ct.dValue.Date;
                    else
                        dr["ngay_ct"] = DateTime.Now.Date;


                    // Counts the rows before the new row is added. With exactly one existing row,
                    // the currency and ma_qs come from the DmctInfo defaults. Otherwise ma_nt and
                    // a ma_qs hint are taken from the row at iRow.
                    if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        dr["ma_nt"] = SmVoucherLib.StartUpTrans.DmctInfo["ma_nt"];
                        dr["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), SmVoucherLib.StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        dr["ma_nt"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        dr["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), SmVoucherLib.StartUpTrans.M_User_Id, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }
                    // In base currency, both ty_gia and ty_giaf are 1. For any other currency only
                    // ty_giaf is fetched, through GetRates for that currency on the voucher date,
                    // and ty_gia is left as the new row's default.
                    if (dr["ma_nt"].ToString().Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim()))
                    {
                        dr["ty_gia"] = 1;
                        dr["ty_giaf"] = 1;
                    }
                    else
                        dr["ty_giaf"] = StartUp.GetRates(dr["ma_nt"].ToString().Trim(),Convert.ToDateTime(dr["ngay_ct"]).Date);

                    // A new voucher starts with no e-invoice usage, status, template, series or
                    // number.
                    dr["sd_hddt_yn"] = 0;
                    dr["tinh_trang_hddt"] = 0;
                    dr["mau_hddt"] = DBNull.Value;
                    dr["so_seri_hddt"] = DBNull.Value;
                    dr["so_ct_hddt"] = DBNull.Value;

                    #region Bổ sung EInvoice
                    DataRow dr1;

                    // Runs only when M_TT_AD_HDDT is "2". The issuer name is a fixed default text
                    // unless the registration info exists and row 12's content equals "TRUE" in
                    // any letter case. In that case row 0's content is used: kept as stored when
                    // M_UPPER_CO_REP is "1" or "3", and upper-cased for "2" or any other value.
                    if (StartUp.M_TT_AD_HDDT.Equals("2"))
                    {
                        string ten_don_vi_ad_hddt = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                        if (JalroTra.StartupBase.SysObj.GetRegInfo() != null && JalroTra.StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                        {
                            string m_upper_co_rep = ((object)JalroTra.StartupBase.SysObj.GetOption("M_UPPER_CO_REP")).ToString().Trim();
                            if (m_upper_co_rep.Equals("1"))
                                ten_don_vi_ad_hddt = JalroTra.StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                            else if (m_upper_co_rep.Equals("2"))
                                ten_don_vi_ad_hddt = JalroTra.StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                            else if (m_upper_co_rep.Equals("3"))
                                ten_don_vi_ad_hddt = JalroTra.StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                            else
                                ten_don_vi_ad_hddt = JalroTra.StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                        }
                        dr["tennguoi_x_lenhdd"] = ten_don_vi_ad_hddt;
                        // The tax code comes from the M_MA_THUE option, trimmed.
                        dr["mstnguoi_x_lenhdd"] = ((object)JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE")).ToString().Trim();
                    }
                    #endregion

                    dr["status"] = SmVoucherLib.StartUpTrans.DmctInfo["ma_post"];
                    dr["sua_tien"] = 0;
                    dr["px_gia_dd"] = 0;
                    dr["t_tien"] = 0;
                    dr["t_tien_nt"] = 0;
                    dr["t_tien2"] = 0;
                    dr["t_tien_nt2"] = 0;
                    dr["sl_in"] = 0;

                    dr1 = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].NewRow();

                    dr1["stt_rec"] = stt_rec;
                    // The first detail line's stt_rec0 is the number 1 formatted with
                    // M_FORMAT_STT_REC0.
                    dr1["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, 1);
                    dr1["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                    // The detail date falls back to today only when the date box is null, so it
                    // can differ from the header date chosen above.
                    dr1["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;

                    dr1["gia_nt"] = 0;
                    dr1["tien_nt"] = 0;

                    dr1["gia"] = 0;
                    dr1["tien"] = 0;
                    dr1["ton13"] = 0;
                    dr1["ton13_dvt_hai"] = 0;
                    dr1["gia_nt2"] = 0;
                    dr1["tien_nt2"] = 0;
                    dr1["gia2"] = 0;
                    dr1["tien2"] = 0;
                    // The header row is added before its detail row.
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(dr1);

                    // Keeps the previous position in iOldRow, then points iRow at the new row,
                    // which is the last one.
                    iOldRow = iRow;
                    iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUp.DataFilter(stt_rec);

                    IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    IsInEditMode.Value = true;

                    TabInfo.SelectedIndex = 0;
                    LoadDmfixDmkho(txtMa_kho_x);
                    // For each warehouse box with IsSkipFocus set, the lookup is run and
                    // PreviewLostFocus is called by hand, so the work normally done when focus
                    // leaves the box still happens without user input.
                    if (txtMa_kho_x.IsSkipFocus)
                    {
                        txtMa_kho_x.SearchInit();
                        txtMa_kho_x.IsDataChanged = true;
                        txtMa_kho_x_PreviewLostFocus(txtMa_kho_x, null);
                    }
                    LoadDmfixDmkho(txtMa_kho_n);
                    if (txtMa_kho_n.IsSkipFocus)
                    {
                        txtMa_kho_n.SearchInit();
                        txtMa_kho_n.IsDataChanged = true;
                        txtMa_kho_n_PreviewLostFocus(txtMa_kho_n, null);
                    }
                    // Queued so the ma_qs lookup runs after the new row is bound. sd_hddt_yn is
                    // taken from the lookup row's is_hddt, and the row is left unchanged when the
                    // lookup returns nothing.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        txtMa_qs.SearchInit();
                        var qsRow = txtMa_qs.RowResult;
                        if(qsRow!=null)
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(qsRow["is_hddt"]);
                        txtma_gd.IsFocus = true;
                    }));
                }

            }
            catch (Exception Err)
            {
                SmErrorLib.ErrorLog.CatchMessage(Err);
            }
        }

        /// <summary>
        /// Puts the current voucher into edit mode. When the header table is empty it only shows
        /// message 1165.
        /// </summary>
        private void V_Sua()
        {

            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                JalroTra.ExMessageBox.Show(1165, "Không có dữ liệu!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            else
            {
                txtma_gd.IsFocus = true;
                SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.Edit;
                // The snapshot holds only the rows visible through the current filters, that is
                // this voucher's header and details, not the whole dataset that V_Moi copies.
                DsVitual = new System.Data.DataSet();
                DsVitual.Tables.Add(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());



                #region Bổ sung EInvoice
                // Applies the same issuer-name and tax-code rules as a new voucher, but writes
                // them onto the header row currently in view.
                if (StartUp.M_TT_AD_HDDT.Equals("2"))
                {
                    string ten_don_vi_ad_hddt = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                    if (JalroTra.StartupBase.SysObj.GetRegInfo() != null && JalroTra.StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                    {
                        string m_upper_co_rep = ((object)JalroTra.StartupBase.SysObj.GetOption("M_UPPER_CO_REP")).ToString().Trim();
                        if (m_upper_co_rep.Equals("1"))
                            ten_don_vi_ad_hddt = JalroTra.StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                        else if (m_upper_co_rep.Equals("2"))
                            ten_don_vi_ad_hddt = JalroTra.StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                        else if (m_upper_co_rep.Equals("3"))
                            ten_don_vi_ad_hddt = JalroTra.StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                        else
                            ten_don_vi_ad_hddt = JalroTra.StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                    }
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tennguoi_x_lenhdd"] = ten_don_vi_ad_hddt;
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mstnguoi_x_lenhdd"] = ((object)JalroTra.StartupBase.SysObj.GetOption("M_MA_THUE")).ToString().Trim();
                }
                #endregion
                IsVisibilityFieldsXamDataGridBySua_Tien();

                TabInfo.SelectedIndex = 0;
                IsInEditMode.Value = true;
                IsInEInvoice.Value = IsEInvoice;
                Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == SmVoucherLib.StartUpTrans.M_ma_nt0;
                Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            }
        }

        /// <summary>
        /// Does nothing for a voucher with a blank stt_rec, or when the copy dialog does not return
        /// true.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            FrmCopy frmCopy = new FrmCopy();
            bool? dr = frmCopy.ShowDialog();
            if (!dr.GetValueOrDefault() == true) return;

            OnCopy();
        }

        /// <summary>
        /// Creates a new voucher from the header row at iRow and the detail rows currently in view.
        /// The new voucher gets a fresh key, a date from FrmCopy.ngay_ct, its e-invoice fields
        /// cleared and a new document number.
        /// </summary>
        private void OnCopy()
        {
            SmVoucherLib.FormTrans.currActionTask = SmDefine.ActionTask.Copy;
            string stt_rec = SmVoucherLib.DataProvider.NewTrans(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, SmVoucherLib.StartUpTrans.Ws_Id);
            if (string.IsNullOrEmpty(stt_rec)) return;
            DsVitual = SmVoucherLib.StartUpTrans.DsTrans.Copy();
            DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
            dr.ItemArray = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
            // sd_hddt_yn is reset only when M_SD_HDDT is "0". Otherwise the source's value is
            // kept, while every other e-invoice field is cleared.
            if (StartUp.M_SD_HDDT.Equals("0"))
                dr["sd_hddt_yn"] = 0;
            dr["tinh_trang_hddt"] = 0;
            dr["convert_hddt"] = 0;
            dr["mau_hddt"] = DBNull.Value;
            dr["so_seri_hddt"] = DBNull.Value;
            dr["so_ct_hddt"] = DBNull.Value;
            dr["ma_hddt"] = DBNull.Value;
            dr["ma_tt"] = DBNull.Value;
            dr["ty_gia_hd"] = DBNull.Value;
            dr["stt_rec"] = stt_rec;
            dr["ngay_ct"] = FrmCopy.ngay_ct;
            dr["status"] = SmVoucherLib.StartUpTrans.DmctInfo["ma_post"];
             // ngay_lct follows the new date only when M_ngay_lct is "0"; otherwise it keeps the
             // source value.
             if (SmVoucherLib.StartUpTrans.M_ngay_lct.Equals("0"))
                 dr["ngay_lct"] = FrmCopy.ngay_ct;

            // The ma_qs is re-resolved for the new date, with the source's ma_qs passed as a hint.
            // A blank result leaves so_ct empty, and any other result takes a new number from
            // GetNewSoct. so_cttmp mirrors so_ct.
            dr["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), SmVoucherLib.StartUpTrans.M_User_Id, dr["ma_qs"].ToString().Trim());
            if (dr["ma_qs"].ToString().Trim() != "") dr["so_ct"] = GetNewSoct(JalroTra.StartupBase.SysObj, dr["ma_qs"].ToString()); else dr["so_ct"] = "";
            dr["sl_in"] = 0;         dr["so_cttmp"] = dr["so_ct"];
            dr["ma_qs_pn"] = string.Empty;
            dr["so_ct_pn"] = string.Empty;
            dr["ma_qs_pntmp"] = string.Empty;
            dr["so_ct_pntmp"] = string.Empty;
            dr["doc_ids"] = "";
            dr["doc_files"] = "";
            txtMa_qs.SearchInit();
            var qsRow = txtMa_qs.RowResult;
            // If the ma_qs lookup marks e-invoicing, template and series come from the lookup row.
            // so_ct_hddt is so_ct left-padded with spaces to the database length of so_ct; for
            // example "12" with a length of 12 gives ten spaces followed by "12".
            if (qsRow != null)
                if((int)GetSd_hddt_yn(qsRow["is_hddt"]) == 1 ){
                    dr["mau_hddt"] = qsRow["mau_hd"].ToString();
                    dr["so_seri_hddt"] = qsRow["so_seri"].ToString();
                    dr["so_ct_hddt"] = dr["so_ct"].ToString().Trim().PadLeft(JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                }         

            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
            // The detail rows are taken from the filtered view into a separate table and given the
            // new stt_rec before the merge, so the source voucher's row objects are not edited.
            // Merge keeps existing changes, and columns not in the schema are ignored.
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                System.Data.DataTable zz = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
                foreach (DataRow d in zz.Rows)
                d["stt_rec"] = stt_rec;
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Merge(zz, true, MissingSchemaAction.Ignore);
            }
            iOldRow = iRow; iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(stt_rec);
            IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            IsInEditMode.Value = true;
            TabInfo.SelectedIndex = 0;
            // The warehouse lookups and the focus move are queued until the new row has been
            // filtered in and bound.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                LoadDmfixDmkho(txtMa_kho_x);
                if (txtMa_kho_x.IsSkipFocus)
                {
                    txtMa_kho_x.SearchInit();
                    txtMa_kho_x.IsDataChanged = true;
                    txtMa_kho_x_PreviewLostFocus(txtMa_kho_x, null);
                }
                LoadDmfixDmkho(txtMa_kho_n);
                if (txtMa_kho_n.IsSkipFocus)
                {
                    txtMa_kho_n.SearchInit();
                    txtMa_kho_n.IsDataChanged = true;
                    txtMa_kho_n_PreviewLostFocus(txtMa_kho_n, null);
                }
                txtma_gd.IsFocus = true;
            }));
        }

        /// <summary>
        /// Makes sure StartUp.qsResult holds the ma_qs record before the print dialog opens. It
        /// uses the lookup row, or GetDmqsInfo on the trimmed ma_qs text when the lookup has no
        /// row.
        /// </summary>
        private void V_In()
        {
            FrmIn fr = new FrmIn(IsNd51);
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;
            if (StartUp.qsResult == null) StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
            fr.ShowDialog();
        }
       
        #region "Lấy dữ liệu"
        #region "Đặt giá trị Ty_gia_hd"
        /// <summary>
        /// Sets ty_gia_hd on the header in view, and only for non-e-invoice vouchers. With "VND" as
        /// base currency it is 1 for "VND" and otherwise copies ty_giaf. With any other base
        /// currency it is set to 1 only when M_RELEASED_FC is "1" and ma_nt is "VND". In all
        /// remaining cases it is left unchanged.
        /// </summary>
        void setTy_gia_hd(string ma_nt)
        {
            if (IsEInvoice == false)
            {
                if (SmVoucherLib.StartUpTrans.M_ma_nt0.Equals("VND"))
                {
                    if (ma_nt.Equals("VND"))
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    else
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                }
                else
                {
                    if (StartUp.M_RELEASED_FC.Equals("1"))
                    {
                        if (ma_nt.Equals("VND"))
                        { SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1; }
                    }
                }
            }
        }
        #endregion "Đặt giá trị Ty_gia_hd"
        #endregion "Lấy dữ liệu"
    }
}
