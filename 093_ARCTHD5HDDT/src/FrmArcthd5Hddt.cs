/*
 * Handles moving between, adding, copying, editing, deleting and cancelling vouchers in this form.
 * Each voucher is one master row in StartUpTrans.DsTrans table 0, with its detail lines in table
 * 1, and both tables are joined by stt_rec. Every operation works the same way: it moves iRow to a
 * row of table 0 and then sets the DefaultView filter on both tables to that row's stt_rec, so the
 * bound controls show only that voucher. Add, copy and edit first save a snapshot in DsVitual,
 * keep the previous position in iRow_old and set currActionTask. V_Huy reads those to undo the
 * change, so they must be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmDefine;
using SmVoucherLib;
using SmErrorLib;
using JalroTra;
using Infragistics.Windows.Controls;
using System.Data;
using LorlaNor;
using System.Data.SqlClient;

namespace ARCTHD5_HDDT
{
    /// <summary>
    /// Interaction logic for FrmArcthd5Hddt.xaml
    /// </summary>
    public partial class FrmArcthd5Hddt : FormTrans
    {
        #region V_Navigation

        /// <summary>
        /// Moves to the previous voucher. It stops at index 1, so row 0 is never reached by
        /// stepping back.
        /// </summary>
        private void V_Truoc()
        {
            // With iRow at 1 nothing happens. For example, with rows 0..3 and iRow 2, the method
            // moves to 1 and a second call does nothing.
            if (iRow > 1)
            {
                iRow--;
               
                // Both views are filtered by the master row's stt_rec, which keeps the header
                // fields and detail grid on the same voucher. The header view must be filtered
                // first because the next lines read DefaultView[0].
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // Value is true only when the voucher's currency code equals the base currency
                // StartUpTrans.M_ma_nt0.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                // The extra refresh runs only when the M_SD_HDDT option is "1". Whatever the
                // option, the publish button state is reloaded afterwards.
                if (Sys.Option.M_SD_HDDT.Trim().Equals("1")) StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                LoadButtonPhatHanh();
            }
        }


        /// <summary>
        /// Moves to the next voucher and stops at the last row index, Rows.Count - 1. The rest of
        /// the steps are the same as in V_Truoc.
        /// </summary>
        private void V_Sau()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;              
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                if (Sys.Option.M_SD_HDDT.Trim().Equals("1")) StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                LoadButtonPhatHanh();
            }
        }


        /// <summary>
        /// Moves to the first voucher. When table 0 has at least two rows, "first" means index 1,
        /// which matches the lower bound used by V_Truoc. Only a single-row table falls back to
        /// index 0.
        /// </summary>
        private void V_Dau()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
            {
                iRow = 1;
            }
            else
                iRow = 0;                
            // If table 0 is empty, Rows[iRow] throws here. This method expects at least one row to
            // exist.
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);

            if (Sys.Option.M_SD_HDDT.Trim().Equals("1")) StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }


        /// <summary>
        /// Jumps to the last row of table 0, which is also where V_Moi and the copy path append new
        /// vouchers.
        /// </summary>
        private void V_Cuoi()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);

            if (Sys.Option.M_SD_HDDT.Trim().Equals("1")) StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }


        #endregion

        #region V_Add_Edit_Copy_Delete_Cancel

        /// <summary>
        /// Starts a new voucher. It asks DataProvider.NewTrans for a fresh stt_rec, fills a new
        /// master row and one blank detail row with defaults, appends both, and switches the form
        /// to edit mode. If NewTrans returns null or empty, nothing changes.
        /// </summary>
        private void V_Moi()
        {
            string stt_rec;
            DataRow dr, dr1;
            try
            {
                stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    currActionTask = ActionTask.Add;
                    // The full DataSet is copied before anything is added. currActionTask is Add,
                    // and V_Huy uses that to delete the new row rather than restore this copy.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    dr = StartUpTrans.DsTrans.Tables[0].NewRow();
                    dr["stt_rec"] = stt_rec;
                    dr["ma_ct"] = StartUpTrans.Ma_ct;
                   
                    // The entered date is used only when CheckValidNgayKs accepts it; otherwise
                    // today's date is used. ngay_ct below follows the same rule.
                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct_ndvf.dValue))
                        dr["ngay_ct_ndvf"] = txtNgay_ct_ndvf.dValue.Date;
                    else dr["ngay_ct_ndvf"] = System.DateTime.Now.Date;
                    // A row count of 1 means only row 0 exists. In that case the currency comes
                    // from the voucher type settings (DmctInfo) and the series is looked up
                    // without a previous series code. Otherwise both come from the voucher at
                    // iRow.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        dr["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        dr["ma_qs_ndvf"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct_ndvf"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        dr["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        dr["ma_qs_ndvf"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct_ndvf"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs_ndvf"].ToString().Trim());
                    }

                    // For the base currency both rates are 1. For a foreign currency only ty_giaf
                    // is filled, from StartUp.GetRates on the validated document date or today.
                    if (dr["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        dr["ty_gia"] = 1;
                        dr["ty_giaf"] = 1;
                    }
                    else
                        dr["ty_giaf"] = StartUp.GetRates(dr["ma_nt"].ToString().Trim(), SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue) ? txtNgay_ct.dValue.Date : System.DateTime.Now.Date);

                    // A new voucher starts with the default posting status configured for the
                    // voucher type.
                    dr["status"] = StartUpTrans.DmctInfo["ma_post"];
                    dr["sl_in"] = 0;

                    dr["thue_dau_vao"] = 0;

                    dr["t_tien2"] = 0;
                    dr["t_tien_nt2"] = 0;

                    dr["t_thue_nt"] = 0;
                    dr["t_thue"] = 0;
                    dr["t_tt_nt"] = 0;
                    dr["t_tt"] = 0;

                    dr["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                    // The serial number is taken from the voucher currently shown in the filtered
                    // view, because the filter has not yet been moved to the new row.
                    dr["so_seri"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                    
                    dr["so_dh"] = string.Empty;
                    dr["so_lo"] = string.Empty;
                    dr["dia_chi"] = string.Empty;
                    dr["ma_vv"] = string.Empty;
                    dr["han_tt"] = 0;
                    dr["dien_giai"] = string.Empty;
                    dr["sua_thue"] = 0;
                    dr["sua_tkthue"] = 0;
                    dr["sua_tien"] = 0;
                    dr["drd_hddt"] = true;
                    dr["is_f5"] = "0";
                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                        dr["ngay_ct"] = txtNgay_ct.dValue.Date;
                    else dr["ngay_ct"] = System.DateTime.Now.Date;
                    // When other vouchers exist, a second series code ma_qs is resolved for
                    // voucher type "HD5" on ngay_ct, passing the shown voucher's ma_qs.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count != 1)
                    {
                        dr["so_seri"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                        dr["ma_qs"] = GetDMQS(StartupBase.SysObj, "HD5", Convert.ToDateTime(dr["ngay_ct"]), Sys.User.M_User_Id, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim());
                    }
                    dr["sl_in"] = 0;
                    // All electronic-invoice tracking fields start cleared. Template, serial and
                    // invoice number are set to DBNull so that no earlier invoice identity carries
                    // over.
                    dr["xu_ly_hddt"] = 0;
                    dr["isrecieve_mail"] = 0;
                    dr["sd_hddt_yn"] = 0;
                    dr["tinh_trang_hddt"] = 0;
                    dr["mau_hddt"] = DBNull.Value;
                    dr["so_seri_hddt"] = DBNull.Value;
                    dr["so_ct_hddt"] = DBNull.Value; 

                   
                   
                    dr1 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    dr1["stt_rec"] = stt_rec;
                    // The first detail line number is built by applying the system format
                    // M_FORMAT_stt_rec0 to the value 1.
                    dr1["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), 1);
                    dr1["ma_ct"] = StartUpTrans.Ma_ct;
                    dr1["ngay_ct"] = ((Infragistics.Windows.Editors.ValueEditor)this.txtNgay_ct).Value == null ? System.DateTime.Now.Date : this.txtNgay_ct.dValue.Date;
                    
                    dr1["so_luong"] = 0;
                    dr1["gia"] = 0;                    
                    dr1["gia_nt"] = 0;
                    dr1["tien_nt2"] = 0;
                    dr1["tien2"] = 0;
                    dr1["thue_suati"] = 0;
                    dr1["thue_nt"] = 0;
                    dr1["thue"] = 0;
                    dr["is_show_vat"] = 0; 
                    
                    // Rows are added to both tables before the filters are set to the new stt_rec.
                    // Otherwise the views would be empty when the filters are applied.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(dr1);
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    // iRow_old remembers the voucher shown before, so cancelling can return to it.
                    // The new row is always last, so iRow becomes Rows.Count - 1.
                    iRow_old = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                    IsInEditMode.Value = true;
                    //set tên khách hàng editable hay readonly
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
                    
                    IsCanEditHTTT.Value = true;

                    ((Infragistics.Windows.Editors.ValueEditor)this.txtSoDuKH).Text = "";
                    txtTen_kh.Text = "";
                    // syvario ve trang thai go phieu ban dau
                    TabInfo.SelectedIndex = 0;

                    // These steps are queued at Background priority, so they run after the current
                    // binding updates. The series lookup therefore sees the new row. If it finds a
                    // series, sd_hddt_yn is set from that series' is_hddt flag.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                        {
                            txtMa_kh.IsFocus = true;

                            txtMa_qs.SearchInit();
                            var row_qs = txtMa_qs.RowResult;

                            if (row_qs != null)
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(row_qs["is_hddt"]);
                        }));

                    LoadButtonPhatHanh();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        

        /// <summary>
        /// Starts editing the shown voucher, or shows a "no data" message when table 0 is empty. In
        /// either case the publish button state is reloaded at the end.
        /// </summary>
        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                JalroTra.ExMessageBox.Show(995, JalroTra.StartupBase.SysObj, "Không có dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                currActionTask = ActionTask.Edit;
                // The snapshot is built from the filtered views, so DsVitual holds only this
                // voucher. Its table 0 row 0 and its table 1 rows are exactly what V_Huy restores
                // on cancel.
                DsVitual = new DataSet();
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                IsInEInvoice.Value = IsEInvoice;
                IsInEditMode.Value = true;
                //set tên khách hàng editable hay readonly
                CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());

                IsCanEditHTTT.Value = true;
                // For an e-invoice voucher that already has a payment method (ht_tt), the payment
                // method field is locked. In every other case it stays editable.
                if ((IsEInvoice) && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ht_tt"].ToString().Trim() != "")
                {
                    IsCanEditHTTT.Value = false;
                }

                IsVisibilityFieldsXamDataGridBySua_Tien();
                // syvario ve trang thai go phieu ban dau
                TabInfo.SelectedIndex = 0;

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => 
                {
                    txtMa_kh.IsFocus = true; 
                }));
            }
            LoadButtonPhatHanh();
        }


        /// <summary>
        /// Copies the shown voucher. The work happens in _formcopy_Closed, which has already run by
        /// the time the modal ShowDialog returns, so LoadButtonPhatHanh sees the result of the
        /// copy. Nothing happens when the shown voucher has no stt_rec.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            _formcopy = new FrmArcthd5HddtCopy();
            _formcopy.Closed += new EventHandler(_formcopy_Closed);
            _formcopy.ShowDialog();
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => 
            {
               
                txtMa_kh.IsFocus = true;
            }));
            LoadButtonPhatHanh();
        }


        /// <summary>
        /// Runs only if the copy dialog set isCopy and NewTrans returns a non-empty stt_rec. It
        /// clones the master row at iRow and clears all of its e-invoice identity fields. It then
        /// takes new dates and numbers from the dialog's ngay_ct and from the current series,
        /// clones the detail lines, and enters edit mode.
        /// </summary>
        private void _formcopy_Closed(object sender, EventArgs e)
        {
            string stt_rec;
            DataRow newRow, cusrow;
            if ((sender as FrmArcthd5HddtCopy).isCopy)
            {
                stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    currActionTask = ActionTask.Copy;
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                    // ItemArray copies every column. All the assignments that follow override the
                    // columns that must not carry over to the new voucher.
                    newRow.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                    // sd_hddt_yn is reset only when the M_SD_HDDT option is "0"; otherwise the
                    // source voucher's flag is kept.
                    if (Sys.Option.M_SD_HDDT.Equals("0")) newRow["sd_hddt_yn"] = 0;
                    newRow["tinh_trang_hddt"] = 0;
                    newRow["convert_hddt"] = 0;
                    newRow["mau_hddt"] = DBNull.Value;
                    newRow["so_seri_hddt"] = DBNull.Value;
                    newRow["so_ct_hddt"] = DBNull.Value;
                    newRow["ma_hddt"] = DBNull.Value;
                    newRow["so_ct_hddt0"] = DBNull.Value;
                    newRow["so_seri_hddt0"] = DBNull.Value;
                    newRow["mau_hddt0"] = DBNull.Value;
                    newRow["gc_dc_hddt"] = string.Empty;
                    newRow["ty_gia_hd"] = DBNull.Value;                    
                    newRow["ten_kh_thue"] = "";
                    newRow["sl_in"] = 0;
                    newRow["xu_ly_hddt"] = 0;
                    newRow["isrecieve_mail"] = 0;

                    newRow["stt_rec"] = stt_rec;
                    newRow["ngay_ct_ndvf"] = FrmArcthd5HddtCopy.ngay_ct;
                    newRow["status"] = StartUpTrans.DmctInfo["ma_post"];
                    // Looks up the status name for the default posting status. Select(...)[0]
                    // throws if tbStatus has no matching ma_post row.
                    newRow["ten_post"] = StartUpTrans.tbStatus.Select("ma_post =" + StartUpTrans.DmctInfo["ma_post"].ToString())[0]["ten_post"];
                    // ngay_lct is moved to the copy date only when StartUp.M_Ngay_lct is "0";
                    // otherwise the source value stays.
                    if (StartUp.M_Ngay_lct.Trim().Equals("0"))
                        newRow["ngay_lct"] = FrmArcthd5HddtCopy.ngay_ct;
                    // The series is resolved again for the new date, passing the source series as
                    // a preference. A new number is issued only if a series code comes back;
                    // otherwise so_ct_ndvf is left empty.
                    newRow["ma_qs_ndvf"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(newRow["ngay_ct_ndvf"]), StartUpTrans.M_User_Id, newRow["ma_qs_ndvf"].ToString().Trim());
                    if (newRow["ma_qs_ndvf"].ToString().Trim() != "")
                        newRow["so_ct_ndvf"] = GetNewSoct(StartupBase.SysObj, newRow["ma_qs_ndvf"].ToString());
                    else
                        newRow["so_ct_ndvf"] = "";
                    newRow["ten_kh_thue"] = "";
                    newRow["is_show_vat"] = 0;
                    newRow["so_ct_ndvftmp"] = newRow["so_ct_ndvf"];
                    newRow["sl_in"] = 0;
                    newRow["is_f5"] = "0";

                    newRow["ngay_ct"] = FrmArcthd5HddtCopy.ngay_ct;
                    newRow["status"] = StartUpTrans.DmctInfo["ma_post"];
                    newRow["ten_post"] = StartUpTrans.tbStatus.Select("ma_post =" + StartUpTrans.DmctInfo["ma_post"].ToString())[0]["ten_post"];
                    newRow["ma_qs"] = GetDMQS(StartupBase.SysObj, "HD5", Convert.ToDateTime(newRow["ngay_ct"]), JalroTra.Sys.User.M_User_Id, newRow["ma_qs"].ToString().Trim());
                    if (newRow["ma_qs"].ToString().Trim() != "")
                        newRow["so_ct"] = GetNewSoct(StartupBase.SysObj, newRow["ma_qs"].ToString());
                    else
                        newRow["so_ct"] = "";

                    // When the series selected in txtMa_qs is an e-invoice series (is_hddt gives
                    // 1), the template and serial come from that series. The invoice number is
                    // so_ct left-padded to StartUp.So_ct_length.
                    txtMa_qs.SearchInit();
                    cusrow = txtMa_qs.RowResult;
                    if (cusrow != null)
                        if ((int)GetSd_hddt_yn(cusrow["is_hddt"]) == 1)
                        {
                            newRow["mau_hddt"] = cusrow["mau_hd"].ToString();
                            newRow["so_seri_hddt"] = cusrow["so_seri"].ToString();
                            newRow["so_ct_hddt"] = StartUp.PadLeft(newRow["so_ct"], StartUp.So_ct_length);
                        }
                    
                    

                    newRow["e_mail_hddt"] = "";
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);

                    // The detail rows are copied before the filters change. The header view still
                    // shows the source voucher, so Select finds the source lines; the new master
                    // row is not in the view because its stt_rec differs.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] detailRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        foreach (DataRow exp_row in detailRows)
                        {
                            DataRow newRow_d = StartUpTrans.DsTrans.Tables[1].NewRow();
                            newRow_d.ItemArray = exp_row.ItemArray;
                            newRow_d["stt_rec"] = stt_rec;
                            // Links to a sales invoice (so_hdb, ngay_hdb, stt_rec_hdb) are cleared
                            // on each copied line.
                            newRow_d["so_hdb"] = DBNull.Value;
                            newRow_d["ngay_hdb"] = DBNull.Value;
                            newRow_d["stt_rec_hdb"] = DBNull.Value;
                            
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(newRow_d);
                        }
                    }
                    
                    iRow_old = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    // AcceptChanges marks every row in table 1, including the copied lines, as
                    // unchanged.
                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    
                    // Runs after the filter change, so only the copied lines are checked against
                    // the goods-type list.
                    updateDmloai(StartUpTrans.DsTrans.Tables[1].DefaultView);
                    
                    IsInEditMode.Value = true;
                    //set tên khách hàng editable hay readonly
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
                    
                    IsCanEditHTTT.Value = true;

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    lblSo_ct_tt.Text = "";

                    // The customer is reloaded and its lost-focus handler is run while
                    // IsDataChanged is false. The flag is set back to true only in a later
                    // Background dispatch, after the handler and CopyVATInfoInPh have finished.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                    {
                        txtMa_kh.SearchInit();
                        txtMa_kh.IsDataChanged = false;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;
                        txtMa_kh_PreviewLostFocus(txtMa_kh, null);
                        CopyVATInfoInPh();
                        txtMa_kh.IsFocus = true;
                        base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                        {
                            txtMa_kh.IsDataChanged = true;
                        }));
                    }));
                }
            }
        }

        /// <summary>
        /// Clears the goods type and the related vehicle and consignor fields on every detail row
        /// in dv whose ma_loai does not match, after trimming, any ma_loai in view v_dmloai3. For
        /// example, a row whose ma_loai is missing from the view gets all eight fields set to "".
        /// Afterwards handleFieldsByGoodsTypeTT70 is called.
        /// </summary>
        public void updateDmloai(DataView dv)
        {

            DataSet ds = JalroTra.Sql.ExcuteReader(new System.Data.SqlClient.SqlCommand() { CommandText = "SELECT * FROM dbo.v_dmloai3" });
            foreach (DataRowView drv in dv)
            {
                if (!ds.Tables[0].Rows.Cast<DataRow>().Any(p => p["ma_loai"].ToString().Trim() == (drv["ma_loai"] + "").Trim()))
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
        /// <summary>
        /// User-initiated delete. It passes 1 as Luu_tbl_xoa, while cancelling an add or copy
        /// passes 0.
        /// </summary>
        private void V_Xoa()
        {
            Xoa_Vc(1);
        }

        /// <summary>
        /// Deletes the shown voucher through StartUp.DeleteVoucher and removes its master and
        /// detail rows from DsTrans. It then selects a neighbouring row, and it always resets
        /// currActionTask to None, even if an error is caught.
        /// </summary>
        private void Xoa_Vc(int Luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            // Only an idle or view state becomes Delete. When called from V_Huy the task stays Add
            // or Copy and is passed that way to DeleteVoucher.
            if (currActionTask == ActionTask.None || currActionTask == ActionTask.View)
                currActionTask = ActionTask.Delete;

            try
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                //tra ve ton sd tk thue
                StartUpTrans.UpdateTkSd13(1, 0);

                StartUp.DeleteVoucher(stt_rec, txtMa_qs.Text, currActionTask, IsNd51, Luu_tbl_xoa);
                // The views are pointed at row 0 before the row at iRow is removed, so they never
                // filter on a row that is being deleted.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                // Delete child rows
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] detailRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow exp_row in detailRows) StartUpTrans.DsTrans.Tables[1].Rows.Remove(exp_row);       // ... and then delete them.    
                }

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // If the removed row was the last one, iRow steps back by one. For example,
                    // with rows 0..2 and iRow 2, removal leaves two rows and 2 > 1, so iRow
                    // becomes 1.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? (iRow - 1) : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Cancels the current edit, add or copy, based on currActionTask. Any other state only
        /// leaves edit mode and resets the tab, the focus and the buttons.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            #region switch (currActionTask)
            switch (currActionTask)
            {
                case ActionTask.Edit:
                    // To undo an edit, the edited detail lines are removed, the master row is
                    // overwritten from the DsVitual snapshot made by V_Sua, and the saved lines
                    // are merged back in.
                    string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    // Delete child rows
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        DataRow[] detailRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow exp_row in detailRows) StartUpTrans.DsTrans.Tables[1].Rows.Remove(exp_row);       // ... and then delete them.    
                    }
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    break;
                case ActionTask.Add:
                case ActionTask.Copy:
                    // Remove master dataRow
                    Xoa_Vc(0);
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        iRow = iRow_old;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                    break;
            }
            #endregion
            TabInfo.SelectedIndex = 0;
            
            // Any exception from setting focus here is ignored.
            try { txtMa_kh.IsFocus = true; }
            catch { }
            LoadButtonPhatHanh();
            currActionTask = ActionTask.None;
        }

        #endregion
    }
}
