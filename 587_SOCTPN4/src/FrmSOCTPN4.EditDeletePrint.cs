/*
 * Handles copy, edit, cancel, delete, print, search and browse for the voucher held in
 * StartUpTrans.DsTrans, where table 0 holds master rows and table 1 holds detail lines linked by
 * stt_rec. Filtering both default views to one stt_rec selects the voucher on screen, and iRow
 * tracks that voucher's index among the master rows. Edit and copy store a snapshot in DsVitual,
 * and V_Huy either rolls the edit back from it or deletes the new voucher through Xoa_Vc. OldiRow
 * keeps the position to return to, and currActionTask records the current mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;
using SmVoucherLib;
using TordaZo;
using Infragistics.Controls.Grids;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Reporting;
using Infragistics.Shared;
using Infragistics.Windows;
using Infragistics.Documents.Excel;
using LorlaNor;
using SmDefine;
using SmErrorLib;
using JalroTra;
using System.Windows.Threading;

namespace SOCTPN4
{
    public partial class FrmSOCTPN4 : FormTrans
    {
        /// <summary>
        /// Acts only when FrmCopy.isCopy is true and DataProvider.NewTrans returns a non-empty key.
        /// It then builds a new voucher from the master row at iRow and its detail lines, dated
        /// FrmCopy.ngay_ct, and opens it for editing.
        /// </summary>
        void _formcopy_Closed(object sender, EventArgs e)
        {
            try
            {
                if (FrmCopy.isCopy == true)
                {
                    string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                    if (!String.IsNullOrEmpty(stt_rec))
                    {
                        // DsVitual must be non-null for V_Huy to act on a cancel. For a copy,
                        // V_Huy deletes the new voucher rather than reading this snapshot.
                        DsVitual = StartUpTrans.DsTrans.Copy();

                        DataRow r = StartUpTrans.DsTrans.Tables[0].NewRow();
                        // All columns are copied, then the lines below reset the e-invoice status,
                        // numbers and links so the copy starts unissued. sd_hddt_yn is zeroed only
                        // when option M_SD_HDDT is "0"; otherwise it keeps the source value.
                        r.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;

                        if (Sys.Option.M_SD_HDDT.Equals("0"))
                            r["sd_hddt_yn"] = 0;
                        r["tinh_trang_hddt"] = 0;
                        r["convert_hddt"] = 0;

                        r["mau_hddt"] = DBNull.Value;
                        r["so_seri_hddt"] = DBNull.Value;
                        r["so_ct_hddt"] = DBNull.Value;
                        r["ma_hddt"] = DBNull.Value;
                        r["so_ct_hddt0"] = DBNull.Value;
                        r["so_seri_hddt0"] = DBNull.Value;
                        r["mau_hddt0"] = DBNull.Value;
                        r["gc_dc_hddt"] = string.Empty;
                        r["ty_gia_hd"] = DBNull.Value;
                        r["ten_kh_thue"] = "";
                        r["sl_in"] = 0;
                        r["xu_ly_hddt"] = 0;
                        r["isrecieve_mail"] = 0;
                        r["stt_rec"] = stt_rec;
                        r["ngay_ct_pnf"] = FrmCopy.ngay_ct;
                        // GetDMQS receives the new date, the user and the copied series code. A
                        // number is drawn with GetNewSoct only when the returned code is
                        // non-blank; otherwise the number is empty, and so_ct_pnftmp mirrors the
                        // result.
                        r["ma_qs_pnf"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(r["ngay_ct_pnf"]), StartUpTrans.M_User_Id, r["ma_qs_pnf"].ToString().Trim());
                        if (r["ma_qs_pnf"].ToString().Trim() != "")
                        {
                            r["so_ct_pnf"] = GetNewSoct(StartupBase.SysObj, r["ma_qs_pnf"].ToString());
                        }
                        else
                        {
                            r["so_ct_pnf"] = "";
                        }
                        r["so_ct_pnftmp"] = r["so_ct_pnf"];
                        r["so_ct_tt"] = "";

                        r["ten_kh_thue"] = "";
                        r["dia_chi"] = "";
                        r["is_show_vat"] = 0;
                        r["is_f5"] = "0";
                        r["ngay_ct"] = FrmCopy.ngay_ct;
                        // The status resets to the voucher type's ma_post. Indexing [0] needs a
                        // matching tbStatus row; without one, the exception reaches the catch
                        // before the new row is added.
                        r["status"] = StartUpTrans.DmctInfo["ma_post"];
                        r["ten_post"] = StartUpTrans.tbStatus.Select("ma_post =" + StartUpTrans.DmctInfo["ma_post"].ToString())[0]["ten_post"];
                        // Follows the same pattern for the main series, looked up under voucher
                        // code "PNF" and the current system user.
                        r["ma_qs"] = GetDMQS(StartupBase.SysObj, "PNF", Convert.ToDateTime(r["ngay_ct"]), Sys.User.M_User_Id, r["ma_qs"].ToString().Trim());
                        if (r["ma_qs"].ToString().Trim() != "")
                        {
                            r["so_ct"] = GetNewSoct(StartupBase.SysObj, r["ma_qs"].ToString());
                        }
                        else
                        {
                            r["so_ct"] = "";
                        }
                        // SearchInit refreshes RowResult. When that series row has is_hddt equal
                        // to 1, the copy takes the series template and serial, and its so_ct is
                        // left-padded to StartUp.So_ct_length as the e-invoice number.
                        txtMa_qs.SearchInit();
                        DataRow chk_qs_drow = txtMa_qs.RowResult;

                        if (chk_qs_drow != null && (int)GetSd_hddt_yn(chk_qs_drow["is_hddt"]) == 1)
                        {
                            r["mau_hddt"] = chk_qs_drow["mau_hd"].ToString();
                            r["so_seri_hddt"] = chk_qs_drow["so_seri"].ToString();
                            r["so_ct_hddt"] = StartUp.PadLeft(r["so_ct"], StartUp.So_ct_length);
                        }
                        r["e_mail_hddt"] = "";
                        StartUpTrans.DsTrans.Tables[0].Rows.Add(r);

                        // The views are still filtered to the source voucher here, so
                        // DefaultView[0] is the source master row and the Select picks its lines.
                        // The new master row is already added but hidden by that filter.
                        if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        {
                            DataRow[] rw = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                            foreach (DataRow rw1 in rw)
                            {
                                // The looked-up account is written after ItemArray is copied, so
                                // only the new detail line carries it.
                                DataRow rPsitem = StartUpTrans.DsTrans.Tables[1].NewRow();
                                rPsitem.ItemArray = rw1.ItemArray;
                                string strAccount = check_tk(rw1["ma_kho_i"].ToString().Trim(), rw1["ma_vt"].ToString().Trim());
                                if (strAccount.Trim() != String.Empty)
                                {
                                    rPsitem["tk_vt"] = strAccount;
                                }

                                // Each copied line is re-keyed to the new voucher and loses its
                                // sales-invoice link.
                                rPsitem["stt_rec"] = stt_rec;
                                rPsitem["so_hdb"] = DBNull.Value;
                                rPsitem["ngay_hdb"] = DBNull.Value;
                                rPsitem["stt_rec_hdb"] = DBNull.Value;

                                StartUpTrans.DsTrans.Tables[1].Rows.Add(rPsitem);
                            }
                        }
                        // OldiRow keeps the source position for V_Huy. The copy was appended, so
                        // it is the last master row.
                        OldiRow = iRow;
                        iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                        // Marks the copied detail lines as unchanged in the table.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        // Copied lines whose goods type is no longer listed in v_dmloai3 have
                        // their type fields cleared.
                        updateDmloai(StartUpTrans.DsTrans.Tables[1].DefaultView);


                        IsInEditMode.Value = true;
                        // The customer name can be edited when M_ong_ba is "1" or the voucher has
                        // no doi_tac_dmkh.
                        CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());

                        IsCanEditHTTT.Value = true;
                        IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                        IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                        // This queued work runs at background priority after the handler returns.
                        // IsDataChanged is held false while the copied customer is re-read and
                        // CopyVATInfoInPh runs, and a second callback sets it true only after
                        // focus has moved.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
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
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reads v_dmloai3 once. For each view row whose trimmed ma_loai matches no code there, it
        /// blanks ma_loai and the seven listed type-dependent fields. Example: with codes
        /// {"A","B"}, a line typed "A" stays intact and a line typed "Z" is cleared.
        /// handleFieldsByGoodsTypeTT70 runs once, after the loop.
        /// </summary>
        public  void updateDmloai(DataView dv)
        {
            string sqlString = "SELECT * FROM dbo.v_dmloai3";

            using (SqlCommand cmd = new SqlCommand { CommandText = sqlString })
            {
                DataSet ds = Sql.ExcuteReader(cmd);
                foreach (DataRowView drv in dv)
                {
                    if (
                            !ds.Tables[0].Rows.Cast<DataRow>().Any(x => x["ma_loai"].ToString().Trim() == drv["ma_loai"].ToString().Trim())
                        )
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

        }
        private void V_Sua()
        {
            try
            {
                // With no master rows, only a message is shown; SearchInit and LoadButtonPhatHanh
                // below still run.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                {
                    ExMessageBox.Show(1360, StartupBase.SysObj, "Không có dữ liệu!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    UpdateTonKho();

                    DateTime? ngay_ct = txtNgay_ct_pnf.dValue;
                    // When a posting date is set and is not after the lock date, the method
                    // returns before edit mode, SearchInit and LoadButtonPhatHanh. An empty date
                    // skips the check.
                    if (ngay_ct != null)
                    {
                        if (!LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, ngay_ct))
                        {
                            ExMessageBox.Show(1365, StartupBase.SysObj, "Ngày hạch toán phải sau ngày khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Information); return;
                        }
                    }


                    IsInEditMode.Value = true;
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());


                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
                    currActionTask = ActionTask.Edit;
                    // The snapshot holds the visible master row as table 0 and its lines as table
                    // 1. V_Huy reads Tables[0].Rows[0] and Tables[1], so this order matters.
                    DsVitual = new DataSet();
                    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                    IsInEInvoice.Value = this.IsEInvoice;
                    IsCanEditHTTT.Value = true;

                    // On an e-invoice voucher that already has ht_tt, the payment method stays
                    // locked.
                    if (this.IsEInvoice && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ht_tt"].ToString().Trim() != "")
                    {
                        IsCanEditHTTT.Value = false;
                    }
                    DataRow[] drs = StartUpTrans.DsTrans.Tables[1].Rows.Cast<DataRow>().Where(x => x["stt_rec"].ToString() == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToArray();
                    // CopyToDataTable throws on an empty sequence, so a voucher without lines gets
                    // an empty clone of the detail schema instead.
                    if (drs.Count() == 0)
                    {
                        DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].Clone());
                    }
                    else
                    {
                        DsVitual.Tables.Add(drs.CopyToDataTable());
                    }

                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    // Value is true when the voucher currency equals M_ma_nt0.
                    Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                }


                txtMa_kh.SearchInit();
                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Clears edit mode first. Nothing else changes unless a DsVitual snapshot exists and
        /// master rows remain; any other task value only refreshes the buttons.
        /// </summary>
        private void V_Huy()
        {
            try
            {
                IsInEditMode.Value = false;
                if (DsVitual != null)
                {
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        switch (currActionTask)
                        {
                            // Replaces the master row at iRow with a copy of snapshot row 0 at the
                            // same index, drops the voucher's lines and merges them back from
                            // snapshot table 1. This relies on iRow still pointing at the edited
                            // row. The views point at the first master row's key during the swap,
                            // then back to stt_rec0.
                            case ActionTask.Edit:
                                {
                                    currActionTask = ActionTask.View;
                                    string stt_rec0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                                    //Delete all rows with pk = oldstt_rec

                                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                                    {
                                        DataRow[] drDels = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec0 + "'");
                                        foreach (DataRow drDel in drDels)
                                        {
                                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(drDel);
                                        }
                                    }

                                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                                    DataRow r = StartUpTrans.DsTrans.Tables[0].NewRow();
                                    r.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                                    //Insert new row at index

                                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(r, iRow);

                                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec0 + "'";
                                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec0 + "'";
                                    StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                                    break;
                                }
                            // Xoa_Vc(0) deletes the new or copied voucher and leaves
                            // currActionTask as None. The position saved in OldiRow is reselected
                            // when master rows remain.
                            case ActionTask.Add:
                            case ActionTask.Copy:
                                {
                                    Xoa_Vc(0);
                                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                                    {
                                        iRow = OldiRow;
                                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                                    }
                                    break;
                                }
                        }
                    }
                }
                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Delete differs from the cancel path only in passing 1 to StartUp.DeleteVoucher.
        /// </summary>
        private void V_Xoa()
        {
            Xoa_Vc(1);
        }


        /// <summary>
        /// Luu_tbl_xoa is passed unchanged to StartUp.DeleteVoucher. A blank key returns before
        /// anything changes, including currActionTask. Otherwise the task is Delete during the work
        /// and None afterwards, even after a logged exception.
        /// </summary>
        private void Xoa_Vc(int Luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
            {
                return;
            }

            currActionTask = ActionTask.Delete;

            try
            {
                string stt_rec0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // Both calls run before any local row is removed, so if either throws, the rows
                // stay.
                StartUpTrans.UpdateTkSd13(1, 0);

                StartUp.DeleteVoucher(stt_rec0, Luu_tbl_xoa);

                // The views point at the first master row's key while the deleted voucher's rows
                // are removed. Only the first matching master row is removed.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                //Delete maters
                DataRow[] drPhDels = StartUpTrans.DsTrans.Tables[0].Select("stt_rec='" + stt_rec0 + "'");
                StartUpTrans.DsTrans.Tables[0].Rows.Remove(drPhDels[0]);

                //Delete details
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] drPsDels = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec0 + "'");
                    foreach (DataRow drPsDel in drPsDels)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(drPsDel);
                    }
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // iRow steps back one only when it falls past the end. Example: with five
                    // rows, deleting iRow 4 leaves indices 0–3, so iRow becomes 3; deleting iRow 2
                    // keeps 2, which is now the next voucher. If no rows remain, iRow and the
                    // filters stay as set above.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
                
                // The stock refresh is queued at background priority, after the deletion's UI
                // work.
                this.Dispatcher.BeginInvoke(new Action(() => { UpdateTonKho(); }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            currActionTask = ActionTask.None;
        }

        private void V_In()
        {
            try
            {
                // StartUp.qsResult becomes txtMa_qs's series row, or the GetDmqsInfo lookup of the
                // typed code when the search finds none. It is set before the modal print form
                // opens.
                StartUp.GetDmnt();
                var frmIn = new FrmIn(IsNd51);
                txtMa_qs.SearchInit();
                StartUp.qsResult = txtMa_qs.RowResult;
                if (StartUp.qsResult == null)
                {
                    StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
                }
                frmIn.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Tim()
        {
            try
            {
                // View mode is set before the modal search form. After the form closes, the
                // buttons are refreshed and a stock update is queued.
                currActionTask = ActionTask.View;
                FrmTim frmTim = new FrmTim(StartupBase.SysObj, StartUpTrans.filterId, StartUp.tableList);
                frmTim.ShowDialog();
                LoadButtonPhatHanh();
                this.Dispatcher.BeginInvoke(new Action(() => { UpdateTonKho(); }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private void V_Xem()
        {
            try
            {
                currActionTask = ActionTask.View;
                // EditCkFields applies when M_AR_CK is 0, and EditKmFields when M_KM_CK is 0.
                // HiddenFieldIsSetted becomes true even when neither applies, so later calls never
                // edit the strings again.
                if (StartUp.M_AR_CK == 0 && !StartUp.HiddenFieldIsSetted)
                {
                    StartUp.stringBrowse1 = StartUp.EditCkFields(StartUp.stringBrowse1);
                    StartUp.stringBrowse2 = StartUp.EditCkFields(StartUp.stringBrowse2);
                }
                if (StartUp.M_KM_CK == 0 && !StartUp.HiddenFieldIsSetted)
                {
                    StartUp.stringBrowse1 = StartUp.EditKmFields(StartUp.stringBrowse1);
                    StartUp.stringBrowse2 = StartUp.EditKmFields(StartUp.stringBrowse2);
                }
                StartUp.HiddenFieldIsSetted = true;


                // Commits pending changes in the live master table itself, not only in the copy
                // made next.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                DataTable dt = StartUpTrans.DsTrans.Tables[0].Copy();
                // Row 0 is left out of the browse list, which shifts grid indices by one against
                // the master table.
                dt.Rows.RemoveAt(0);
                FormView formView = new FormView(StartupBase.SysObj, dt.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");




                // Totals are shown for t_tt_nt and t_tt. The title uses bar when M_LAN is "V",
                // otherwise bar2.
                formView.ListFieldSum = "t_tt_nt;t_tt";
                formView.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());
                SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, formView.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
                formView.frmBrw.LanguageID = "SOCTPN4_7";
                formView.ShowDialog();

                //First Row, forcus record
                if (formView.DataGrid.ActiveRecord != null)
                {
                    // Adding one undoes the removed row 0. Example: the third listed voucher has
                    // index 2, so iRow becomes 3. Both views are filtered to its stt_rec; with no
                    // active record, the selection is unchanged.
                    int rowIndex = (formView.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                    if (rowIndex >= 0)
                    {
                        string oldstt_rec = (formView.DataGrid.DataSource as DataView)[rowIndex]["stt_rec"].ToString();
                        iRow = rowIndex + 1;

                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + oldstt_rec + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + oldstt_rec + "'";
                    }
                }
                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
