/*
 * Copies, deletes and cancels vouchers held in the shared StartUpTrans.DsTrans set, where table 0
 * holds headers, table 1 holds detail lines and table 2 holds extra per-voucher rows, all linked
 * by stt_rec. The copy handler builds a new header and its details from the row at iRow and keeps
 * the old position in iRow_old; cancelling an add or copy later uses Xoa_Vc to drop that row and
 * go back to iRow_old. Each operation refocuses the views by setting the same stt_rec RowFilter on
 * the tables. The currActionTask field is read and reset along the way. Invoice cancellation
 * writes the header and details straight to the database and then posts on a background thread.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using SmVoucherLib;
using FrmLogin = INCTPXE.FrmLogin;
using FrmARCTHD7Copy = ARCTHD4.FrmARCTHD1Copy;

namespace ARCTHD7
{
    public partial class FrmARCTHD7 : FormTrans
    {
        /// <summary>
        /// Runs when the copy dialog closes; it does nothing unless that dialog set isCopy and the
        /// server returns a non-empty new stt_rec.
        /// </summary>
        private void _formcopy_Closed(object sender, EventArgs e)
        {
            if ((sender as FrmARCTHD7Copy).isCopy)
            {
                string newSttRec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(newSttRec))
                {
                    // Takes a snapshot of the data set before the new rows are added.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        txtMa_kh.IsFocus = true;
                    }));

                    DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                    // Starts as a full clone of the source header, then clears the e-invoice,
                    // payment link, adjustment link and listing fields so the copy starts unissued
                    // and unlinked.
                    newRow.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                    if (StartUp.M_SD_HDDT.Equals("0"))
                        newRow["sd_hddt_yn"] = 0;
                    newRow["tinh_trang_hddt"] = 0;
                    newRow["mau_hddt"] = DBNull.Value;
                    newRow["so_seri_hddt"] = DBNull.Value;
                    newRow["so_ct_hddt"] = DBNull.Value;
                    newRow["ma_hddt"] = DBNull.Value;
                    newRow["ma_tt"] = DBNull.Value;
                    newRow["ty_gia_hd"] = DBNull.Value;
                    newRow["stt_rec"] = newSttRec;
                    newRow["stt_rec_pt"] = "";
                    newRow["so_ct_pt"] = "";
                    newRow["ma_ct_pt"] = "";
                    newRow["sl_in"] = 0;
                    newRow["xu_ly_hddt"] = 0;
                    newRow["gc_dc_hddt"] = string.Empty;
                    newRow["isrecieve_mail"] = 0;
                    newRow["stt_rec_dc"] = DBNull.Value;
                    newRow["ma_ct_dc"] = DBNull.Value;
                    newRow["so_ct_dc"] = DBNull.Value;
                    newRow["ngay_ct_dc"] = DBNull.Value;
                    newRow["so_seri_dc"] = DBNull.Value;
                    newRow["ngay_ct"] = FrmARCTHD7Copy.ngay_ct;
                    newRow["status"] = StartUpTrans.DmctInfo["ma_post"];
                    // Select(...)[0] throws if tbStatus has no row for the category's ma_post; the
                    // exception is not caught here.
                    newRow["ten_post"] = StartUpTrans.tbStatus.Select("ma_post =" + StartUpTrans.DmctInfo["ma_post"].ToString())[0]["ten_post"];
                    newRow["so_bk"] = "";
                    newRow["ngay_bk"] = DBNull.Value;
                    // The entry date follows the new voucher date only when the M_Ngay_lct setting
                    // is "0"; otherwise it keeps the copied value.
                    if (StartUp.M_Ngay_lct.Trim().Equals("0"))
                    {
                        newRow["ngay_lct"] = FrmARCTHD7Copy.ngay_ct;
                    }
                    // Picks a book for the new date and user, passing the copied book as the
                    // starting value; a blank result leaves so_ct empty.
                    newRow["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(newRow["ngay_ct"]), StartUpTrans.M_User_Id, newRow["ma_qs"].ToString().Trim());
                    if (newRow["ma_qs"].ToString().Trim() != "")
                        newRow["so_ct"] = GetNewSoct(StartupBase.SysObj, newRow["ma_qs"].ToString());
                    else
                        newRow["so_ct"] = "";
                    newRow["so_cttmp"] = newRow["so_ct"];
                    newRow["sl_in"] = 0;

                    // Refreshes the book lookup so that RowResult describes the selected book
                    // before its is_hddt flag is read.
                    txtMa_qs.SearchInit();
                    DataRow qsRow = txtMa_qs.RowResult;
                    if (GetSd_hddt_yn(qsRow["is_hddt"]) == 1)
                    {
                        newRow["mau_hddt"] = qsRow["mau_hd"].ToString();
                        newRow["so_seri_hddt"] = qsRow["so_seri"].ToString();
                        // Pads the invoice number on the left to the so_ct column width, e.g. "12"
                        // with width 12 becomes ten spaces then "12".
                        newRow["so_ct_hddt"] = newRow["so_ct"].ToString().Trim().PadLeft(SysO.GetDatabaseFieldLength("so_ct"), ' ');
                    }
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);

                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        // DefaultView[0] is still the source voucher here, because the filters
                        // switch to the new stt_rec only further down; copying after the switch
                        // would find no details.
                        DataRow[] details = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                        foreach (DataRow detail in details)
                        {
                            DataRow newDetail = StartUpTrans.DsTrans.Tables[1].NewRow();
                            newDetail.ItemArray = detail.ItemArray;
                            newDetail["stt_rec"] = newSttRec;
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(newDetail);
                        }
                    }

                    iRow_old = iRow;
                    // The new header was appended, so it is the last row; iRow_old keeps the
                    // source row for a later cancel.
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newSttRec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newSttRec + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newSttRec + "'";
                    updateDmloai(StartUpTrans.DsTrans.Tables[1].DefaultView);

                    // Table 2 rows are not copied; the new voucher gets one empty row carrying
                    // only its stt_rec.
                    DataRow otherRow = StartUpTrans.DsTrans.Tables[2].NewRow();
                    otherRow["stt_rec"] = newSttRec;
                    StartUpTrans.DsTrans.Tables[2].Rows.Add(otherRow);

                    IsInEditMode.Value = true;
                    // The customer name stays editable when M_ong_ba is "1" or the copied header
                    // has no doi_tac_dmkh.
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
                    IsCanEditHTTT.Value = true;
                    IsCanEditEldeLor.Value = true;
                    IsCanEditNgayBK.Value = true;
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        txtMa_kh.IsFocus = true;
                    }));
                }
            }
        }

        /// <summary>
        /// Loads dbo.v_dmloai3 on every call and blanks ma_loai, with its vehicle and sender
        /// fields, on each row in the view whose trimmed ma_loai is not in that list.
        /// </summary>
        public void updateDmloai(DataView dv)
        {
            DataSet dsLoai = Sql.ExcuteReader(new SqlCommand() { CommandText = "SELECT * FROM dbo.v_dmloai3" });
            foreach (DataRowView drv in dv)
            {
                DataRowView current = drv;
                // Comparison is on trimmed strings, so a blank ma_loai is cleared unless the list
                // itself holds a blank code.
                if (!dsLoai.Tables[0].Rows.Cast<DataRow>().Any(r => r["ma_loai"].ToString().Trim() == current["ma_loai"].ToString().Trim()))
                {
                    current["ma_loai"] = "";
                    current["so_khung"] = "";
                    current["so_may"] = "";
                    current["bien_kiem_soat_ptvc"] = "";
                    current["ten_nguoi_gui_hang"] = "";
                    current["dc_nguoi_gui_hang"] = "";
                    current["mst_nguoi_gui_hang"] = "";
                    current["sodd_nguoi_gui_hang"] = "";
                }
            }
            // Runs once after the loop, whether or not any row was changed.
            handleFieldsByGoodsTypeTT70();
        }

        /// <summary>
        /// Passes 1 as Luu_tbl_xoa; cancelling a new voucher passes 0 instead.
        /// </summary>
        private void V_Xoa()
        {
            Xoa_Vc(1);
        }

        /// <summary>
        /// Deletes the voucher shown in the header view from the database and from DsTrans, then
        /// moves to a neighbouring voucher.
        /// </summary>
        private void Xoa_Vc(int Luu_tbl_xoa)
        {
            // A blank stt_rec means there is nothing to delete.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;
            // Add and Copy are left as they are, so DeleteVoucher can tell a cancelled new voucher
            // from a real delete.
            if (currActionTask == SmDefine.ActionTask.None || currActionTask == SmDefine.ActionTask.View)
                currActionTask = SmDefine.ActionTask.Delete;
            try
            {
                string sttRec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim()))
                {
                    // Only asked when the invoice carries a payment link; answering No deletes the
                    // invoice but leaves the payment voucher.
                    if (ExMessageBox.Show(391, "Hóa đơn đã được thanh toán, có muốn xóa phiếu thanh toán hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        StartUp.DeletePT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"].ToString().Trim());
                    }
                }
                StartUpTrans.UpdateTkSd13(1, 0);
                StartUp.DeleteVoucher(sttRec, txtMa_qs.Text, currActionTask, IsNd51, Luu_tbl_xoa);

                // Views are pointed at the first header's stt_rec before the row at iRow is
                // removed.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                if (StartUpTrans.DsTrans.Tables.Count > 2)
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                // Detail rows are removed by the saved sttRec; table 2 rows for that voucher stay
                // in the set.
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] details = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + sttRec + "'");
                    foreach (DataRow detail in details)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(detail);
                    }
                }

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Clamps iRow when the last row was removed, e.g. with 5 rows and iRow 4 there
                    // are 4 left, so iRow becomes 3.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
                SetLabelTyGiaHD();
            }
            catch (Exception ex)
            {
                // Errors are logged, and the task is still reset to None below.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            currActionTask = SmDefine.ActionTask.None;
        }

        /// <summary>
        /// Undoes the current edit, add or copy and returns the form to view mode.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            SetLabelTyGiaHD();
            switch (currActionTask)
            {
                case SmDefine.ActionTask.Edit:
                    // For an edit, the current voucher's detail and table 2 rows are removed
                    // first, so the merge below cannot leave both old and edited lines.
                    string sttRec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    {
                        foreach (DataRow detail in StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + sttRec + "'"))
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(detail);
                        }
                    }
                    if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
                    {
                        foreach (DataRow other in StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + sttRec + "'"))
                        {
                            StartUpTrans.DsTrans.Tables[2].Rows.Remove(other);
                        }
                    }
                    // Puts back the header values from the first header row of DsVitual and merges
                    // its detail and table 2 rows.
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                    StartUpTrans.DsTrans.Tables[2].Merge(DsVitual.Tables[2]);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    break;
                case SmDefine.ActionTask.Add:
                case SmDefine.ActionTask.Copy:
                    // A blank sl_in is set to 0 before the row is deleted.
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"].ToString().Trim().Equals(string.Empty))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = 0;
                    // currActionTask is still Add or Copy here, so Xoa_Vc keeps it; Xoa_Vc resets
                    // it to None when it finishes.
                    Xoa_Vc(0);
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        // Overrides the position Xoa_Vc chose and returns to the row that was
                        // shown before the add or copy.
                        iRow = iRow_old;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                    break;
            }
            TabInfo.SelectedIndex = 0;
            try
            {
                // Any exception from setting focus is ignored.
                txtMa_kh.IsFocus = true;
            }
            catch
            {
            }
            currActionTask = SmDefine.ActionTask.None;
        }

        /// <summary>
        /// Cancels the current invoice: it checks the book, asks the user to log in again, then
        /// saves the header with status 3 and posts it.
        /// </summary>
        private void V_HuyHD()
        {
            try
            {
                bool invalidBook = false;
                // The book check runs only when both controls exist; otherwise the login step
                // follows directly.
                if (C_QS != null && C_NgayHT != null)
                {
                    // CheckQS returns 1 for an invalid book start date and 2 for a missing right
                    // to use the book; any other value lets the cancellation go on.
                    int check = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), Convert.ToInt16(SysO.UserInfo.Rows[0]["user_id"].ToString()));
                    if (check == 1)
                    {
                        ExMessageBox.Show(235, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        invalidBook = true;
                    }
                    else if (check == 2)
                    {
                        ExMessageBox.Show(240, "Quyền sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        invalidBook = true;
                    }
                }
                if (!invalidBook)
                {
                    FrmLogin login = new FrmLogin();
                    login.ShowDialog();
                    if (login.IsLogined)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;
                        // Wraps the visible header in a one-row table of the same schema so that
                        // only this voucher is written to the header table named by m_phdbf.
                        DataTable header = StartUpTrans.DsTrans.Tables[0].Clone();
                        header.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", header, "stt_rec;row_id");

                        DataTable details = StartUpTrans.DsTrans.Tables[1].Clone();
                        foreach (DataRowView drv in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            // Each detail line takes the header's date, number and voucher code
                            // before it is copied for saving.
                            drv["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            drv["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            drv["ma_ct"] = StartUpTrans.Ma_ct;
                            details.Rows.Add(drv.Row.ItemArray);
                        }
                        if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), details, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(245, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // Returning here skips SetLabelTyGiaHD.
                            return;
                        }
                        // Posting runs on a new thread and the method does not wait for it; the
                        // thread reads stt_rec from the header view when it runs.
                        new Thread(() =>
                        {
                            Post(0, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                        }).Start();
                    }
                }
                SetLabelTyGiaHD();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Totals the current voucher's detail lines into the header's t_tien_nt2 and t_tien2, then
        /// updates the tax total.
        /// </summary>
        private void Sum_all()
        {
            decimal tien2 = 0;
            decimal tienNt2 = 0;
            string sttRec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            foreach (DataRow dr in StartUpTrans.DsTrans.Tables[1].Rows)
            {
                // Loops over all rows and skips other vouchers rather than using the filtered
                // view.
                if (dr["stt_rec"].ToString() != sttRec)
                    continue;
                string maLoai = dr["ma_loai"].ToString().Trim();
                // Lines of type "90" are subtracted, e.g. 100 and 50 plus a "90" line of 30 give
                // 120; values that do not parse count as 0.
                if (maLoai == "90")
                {
                    tienNt2 -= ParseDecimal(dr["tien_nt2"], 0);
                    tien2 -= ParseDecimal(dr["tien2"], 0);
                }
                else
                {
                    tienNt2 += ParseDecimal(dr["tien_nt2"], 0);
                    tien2 += ParseDecimal(dr["tien2"], 0);
                }
            }
            if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
            {
                // In the base currency the converted total is set equal to the foreign total.
                tien2 = tienNt2;
            }
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] = tienNt2;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = tien2;
            UpdateTongThue();
        }

        /// <summary>
        /// Sets the invoice exchange rate ty_gia_hd from the currency; it does nothing for
        /// e-invoices.
        /// </summary>
        private void setTy_gia_hd(string ma_nt)
        {
            if (!IsEInvoice)
            {
                // With base currency VND, VND invoices get 1 and others take ty_giaf.
                if (StartUpTrans.M_ma_nt0.Equals("VND"))
                {
                    if (ma_nt.Equals("VND"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    else
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                }
                else if (StartUp.M_RELEASED_FC.Equals("1"))
                {
                    // With another base currency and M_RELEASED_FC "1", only VND gets a rate of 1;
                    // every other case leaves ty_gia_hd unchanged.
                    if (ma_nt.Equals("VND"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                }
            }
        }
    }
}
