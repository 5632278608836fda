/*
 * Toolbar handlers for a purchase-receipt voucher form cover copy, edit, cancel, delete, search,
 * browse and print, plus adding a detail line. All work on StartUpTrans.DsTrans, where table 0
 * holds master rows and tables 1 and 2 hold line rows keyed by the same stt_rec. Each handler
 * narrows all three DefaultViews to one stt_rec, so DefaultView[0] of table 0 is the shown
 * voucher. currActionTask and DsVitual carry state between calls: V_Sua and OnCopy set them, and
 * V_Huy reads them to restore an edited record or delete an unsaved copy. iRow tracks the shown
 * master row's index in Rows, and OldiRow keeps the previous index during a copy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using JalroTra;
using System.Data;
using SmVoucherLib;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using System.Linq;
using Smdmdoc;
using System.Windows.Threading;
using SmReport;
using SmDefine;
using SmErrorLib;
using LorlaNor;

namespace Insoctpng
{
    public partial class FrmInsoctpng : FormTrans
    {
        /// <summary>
        /// Opens the copy dialog only when a voucher is shown, and copies only when the dialog
        /// returns true; a cancelled or closed dialog leaves the data untouched.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            FrmInsoctpngCopy frmCopy = new FrmInsoctpngCopy();
            if (frmCopy.ShowDialog() != true) return;

            OnCopy();            
        }
        
        /// <summary>
        /// Builds an unsaved duplicate of the current voucher: a new master row cloned from
        /// Rows[iRow] under a new stt_rec, and copies of its table 1 lines. The master row gets new
        /// numbers, cleared payment, invoice and document links, and zeroed totals; the lines get
        /// zeroed prices and amounts. Table 2 lines are not copied, which is why CtgtRecordCount is
        /// set to 0. Nothing is added when NewTrans returns an empty key.
        /// </summary>
        private void OnCopy()
        {
            currActionTask = ActionTask.Copy;
            // Set master record and corresponding array
            string newStt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
            if (!string.IsNullOrEmpty(newStt_rec))
            {
                // Snapshot of the whole dataset taken before the copy is added; V_Huy's Copy
                // branch does not restore from it but deletes the new record instead.
                DsVitual = StartUpTrans.DsTrans.Copy();
                // Background priority queues the focus request behind pending binding and
                // rendering work for the copied record.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdRcpt.txtMa_kh.IsFocus = true; }));
                DataRow dr0 = StartUpTrans.DsTrans.Tables[0].NewRow();
                // Cloned from Rows[iRow], not from DefaultView[0], so iRow must hold the shown
                // voucher's index in Rows.
                dr0.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                dr0["stt_rec"] = newStt_rec;
                // Both dates take the static value that the copy dialog set.
                dr0["ngay_ct"] = FrmInsoctpngCopy.ngay_ct;
                dr0["ngay_lct"] = FrmInsoctpngCopy.ngay_ct;

                dr0["t_thue_nt"] = 0;
                dr0["t_thue"] = 0;
                dr0["gop_cttt30"] = 0;

                // The series code is resolved for the new date and user, starting from the
                // source's code; a number is drawn only when a series results, otherwise so_ct is
                // left blank.
                dr0["ma_qs"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr0["ngay_ct"]), StartUpTrans.M_User_Id, dr0["ma_qs"].ToString().Trim());
                if (dr0["ma_qs"].ToString().Trim() != "") dr0["so_ct"] = GetNewSoct(StartupBase.SysObj, dr0["ma_qs"].ToString());
                else dr0["so_ct"] = "";

                dr0["so_cttmp"] = dr0["so_ct"];
                // The second number is drawn from its own series field, ma_qs_px, which is carried
                // over unchanged from the source.
                if (dr0["ma_qs_px"].ToString().Trim() != "") dr0["so_ct_px"] = GetNewSoct(StartupBase.SysObj, dr0["ma_qs_px"].ToString());
                else dr0["so_ct_px"] = "";

                // Payment voucher link fields are cleared so the copy does not point at the
                // source's payment.
                dr0["ma_qs_pc"] = "";
                dr0["so_ct_pc"] = "";
                dr0["ma_ct_pc"] = "";

                dr0["stt_rec_pc"] = "";

                dr0["so_ct_vc33"] = "";
                dr0["stt_rec_vc33"] = "";

                DataTable dtm = StartUpTrans.DsTrans.Tables[0];
                // Invoice and attached-document fields are cleared; the date and tax-rate fields
                // take DBNull rather than an empty string.
                dr0["ma_ms"] = "";
                dr0["so_cthd"] = "";
                dr0["mau_hd"] = "";
                dr0["so_seri_hd"] = "";
                dr0["thue_suathd"] = DBNull.Value;
                dr0["ma_thuehd"] = "";
                dr0["tk_thue_nohd"] = "";
                dr0["tk_thue_cohd"] = "";
                dr0["gc_thue"] = "";
                dr0["ma_thckhd"] = "";
                dr0["han_tthd"] = DBNull.Value;
                dr0["ngay_cthd"] = DBNull.Value;
                dr0["doc_ids"] = "";
                dr0["doc_files"] = "";


                dr0["is_qlinso"] = 1;
                dr0["t_tien_nt0"] = 0;
                dr0["t_tien0"] = 0;
                dr0["t_tien_nt"] = 0;
                dr0["t_tien"] = 0;

                dr0["t_ck_nt"] = 0;
                dr0["t_ck"] = 0;
                dr0["t_tien_sau_ck_nt"] = 0;
                dr0["t_tien_sau_ck"] = 0;

                dr0["t_cp_nt"] = 0;
                dr0["t_cp"] = 0;

                dr0["so_ct_kt_info"] = "";

                dr0["hash_inv"] = "";
                // The invoice hash is cleared and the InvHash flag set false, the same reset V_Sua
                // does on entering edit.
                InvHash.Value = false;
                // The new row does not match the current RowFilter yet, so DefaultView[0] below
                // still names the source voucher.
                dtm.Rows.Add(dr0);

                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    // Selects the source voucher's lines by its stt_rec while the master view
                    // still shows it.
                    DataRow[] dr1B = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                    foreach (DataRow dr in dr1B)
                    {
                        // The account is written to the copy only, after the values are copied,
                        // so the source line keeps its own.
                        string check_data = check_tk(dr["ma_kho_i"].ToString().Trim(), dr["ma_vt"].ToString().Trim());

                        DataRow dr1 = StartUpTrans.DsTrans.Tables[1].NewRow();
                        dr1.ItemArray = dr.ItemArray;
                        // Only a non-empty account from check_tk replaces the copied tk_vt.
                        if (check_data.Trim() != string.Empty) dr1["tk_vt"] = check_data;

                        dr1["stt_rec"] = newStt_rec;


                        // Quantities and other columns stay as copied; the hdm link fields are
                        // dropped and prices, amounts, discounts and costs are zeroed.
                        dr1["stt_rec_hdm"] = "";
                        dr1["stt_rec0_hdm"] = "";
                        dr1["so_hdm"] = "";
                        dr1["ma_hdm_i"] = "";

                        dr1["gia_nt0"] = 0;
                        dr1["gia0"] = 0;

                        dr1["tien_nt0"] = 0;
                        dr1["tien0"] = 0;
                        dr1["tien_nt"] = 0;
                        dr1["tien"] = 0;

                        dr1["ck_nt"] = 0;
                        dr1["ck"] = 0;
                        dr1["tien_sau_ck_nt"] = 0;
                        dr1["tien_sau_ck"] = 0;

                        dr1["gia_sau_ck_nt"] = 0;
                        dr1["gia_sau_ck"] = 0;

                        dr1["cp_nt"] = 0;
                        dr1["cp"] = 0;


                        dr1["gia_nt"] = 0;
                        dr1["gia"] = 0;
                        StartUpTrans.DsTrans.Tables[1].Rows.Add(dr1);
                    }
                }


                // The new master row was appended last, so its index is Count - 1; OldiRow lets
                // V_Huy go back to the source if the copy is cancelled.
                OldiRow = iRow;
                iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                // From here all three views show only the copy.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newStt_rec + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newStt_rec + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newStt_rec + "'";

                IsInEditMode.Value = true;
                IsCheckedNhieu_hdThue.Value = dr0["nhieu_hdthue"].ToString().Trim() == "1" ? true : false;
                IsCheckedSua_Thue.Value = dr0["sua_thue"].ToString().Trim() == "1" ? true : false;
                IsCheckedSua_tkthue.Value = dr0["sua_tkthue"].ToString().Trim() == "1" ? true : false;
                CtgtRecordCount.Value = 0;
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                UpdateTonKho();
                GrdRcpt.OnCopy();
                Grdpx.OnCopy();

            }
        }
        /// <summary>
        /// Puts the shown voucher into edit mode after checks that can stop it: the closing date,
        /// an existing cost voucher when M_CP_NHIEU_PN_CK is "1", a declined prompt for a paid
        /// receipt, and existing ct33 invoice lines. On success the record's three filtered views
        /// are snapshotted into DsVitual so V_Huy can restore them.
        /// </summary>
        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0) ExMessageBox.Show(615, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                // The header date must pass the closing-date check before any other step.
                if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, this.gbRcpt.txtNgay_ct.dValue))
                {
                    ExMessageBox.Show(620, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                string use_cp_ck = StartupBase.SysObj.GetSysVar("M_CP_NHIEU_PN_CK").ToString();
                if (use_cp_ck == "1")
                {
                    if (StartUp.CheckCocp(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        ExMessageBox.Show(5, "Đã có chứng từ chi phí cho phiếu nhập mua!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                    tabctrlMain.SelectedIndex = 0;
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { GrdRcpt.txtMa_kh.IsFocus = true; }));
                    DataRowView masterRow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                    SqlCommand c = new SqlCommand();
                    // Re-reads the payment link from the table named by m_phdbf; Rows[0] is read
                    // without a count check, so the record is expected to exist there.
                    c.CommandText = "SELECT stt_rec_pc FROM " + StartUpTrans.DmctInfo["m_phdbf"] + " WHERE stt_rec LIKE @stt_rec";
                    c.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = masterRow["stt_rec"].ToString();
                    DataTable dtt = Sql.ExcuteReader(c).Tables[0];
                    // When the database holds no payment link, the link fields on the local row
                    // are cleared so the paid prompt below is skipped.
                    if (dtt.Rows[0]["stt_rec_pc"].ToString().Trim().Equals(""))
                    {
                        masterRow["stt_rec_pc"] = string.Empty;
                        masterRow["so_ct_pc"] = string.Empty;
                        masterRow["ma_qs_pc"] = string.Empty;
                        masterRow["ma_ct_pc"] = string.Empty;
                    }
                    // so_ct_pc receives the stt_rec_pc value as it stands after the clearing
                    // above.
                    string so_ct_pc = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim();


                    if (so_ct_pc != "")
                    {
                        // The default answer is No; answering No calls UpdateSysFlag with 'P' for
                        // this voucher and returns without entering edit mode.
                        if (ExMessageBox.Show(150, "Phiếu nhập mua đã được thanh toán. Có sửa không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            SqlCommand c1B = new SqlCommand("EXEC UpdateSysFlag @ma_ct, @stt_rec, 'P'");
                            c1B.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
                            c1B.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                            Sql.ExcuteNonQuery(c1B);
                            return;
                        }
                    }

                    SqlCommand c2B = new SqlCommand();
                    // Any ct33 line whose stt_rec_pn is this voucher, joined to its ph33 header,
                    // blocks editing.
                    c2B.CommandText = "SELECT 1 FROM dbo.ct33 a INNER JOIN dbo.ph33 b ON b.stt_rec = a.stt_rec WHERE a.stt_rec_pn = @stt_rec";
                    c2B.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    if (Sql.ExcuteReader(c2B).Tables[0].Rows.Count != 0)
                    {
                        ExMessageBox.Show(1030, "Phiếu nhập mua đã được lập hóa đơn. Phải xóa chứng từ hóa đơn trước!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        SqlCommand c1B = new SqlCommand("EXEC UpdateSysFlag @ma_ct, @stt_rec, 'P'");
                        c1B.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
                        c1B.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                        Sql.ExcuteNonQuery(c1B);
                        return;

                    }
                        currActionTask = ActionTask.Edit;

                        // ToTable copies each filtered view, so the snapshot holds only the
                        // current record and DsVitual.Tables[0].Rows[0] is the master row V_Huy
                        // reinserts.
                        DsVitual = new DataSet();
                        DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                        DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                        DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable());



                        IsInEditMode.Value = true;
                        IsCheckedNhieu_hdThue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["nhieu_hdthue"].ToString().Trim() == "1" ? true : false;
                        IsCheckedSua_Thue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString().Trim() == "1" ? true : false;
                        IsCheckedSua_tkthue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tkthue"].ToString().Trim() == "1" ? true : false;
                        // Unlike a copy, the count reflects the table 2 lines already on the
                        // voucher.
                        CtgtRecordCount.Value = StartUpTrans.DsTrans.Tables[2].DefaultView.Count;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"].ToString().Trim();

                        InvHash.Value = false;
                        UpdateMa_nt0();
                        UpdateTonKho();
                        GrdRcpt.OnEdit();
                        Grdpx.OnEdit();
            }
        }

        /// <summary>
        /// Cancels the current action. After an edit, it puts the DsVitual snapshot back in place
        /// of the changed rows. After an add or copy, it deletes the unsaved voucher and returns to
        /// the row held in OldiRow. The switch runs only when DsVitual is set and the master table
        /// has rows; loaddataDu13 runs in every case.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            if (DsVitual != null && StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
            {
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        currActionTask = ActionTask.View;
                        string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                        // The views are pointed at row 0's voucher while the current voucher's
                        // rows are removed and reinserted, then narrowed to stt_rec again below.
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                        if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                        {
                            DataRow[] dr1B = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                            foreach (DataRow dr in dr1B)
                            {
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
                            }
                        }
                        if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                        {
                            DataRow[] dr2B = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + stt_rec + "'");
                            foreach (DataRow dr in dr2B)
                            {
                                StartUpTrans.DsTrans.Tables[2].Rows.Remove(dr);
                            }
                        }
                        // The edited master row is replaced at the same index, so the restored
                        // record keeps its place in Rows and iRow stays valid.
                        StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);

                        DataRow dr0 = StartUpTrans.DsTrans.Tables[0].NewRow();
                        dr0.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(dr0, iRow);

                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                        // The snapshot lines are merged back after the edited lines were removed
                        // above.
                        StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                        StartUpTrans.DsTrans.Tables[2].Merge(DsVitual.Tables[2]);

                        // Document cleanup uses the doc_ids of the restored row.
                        string docids = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                        Dmdoc.Clean(stt_rec, docids);
                        break;
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        // Deletes the unsaved voucher, passing 0 to DeleteVoucher where V_Xoa
                        // passes 1.
                        Xoa_vc(0);
                        if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                        {
                            // Overrides the index Xoa_vc chose, returning to the voucher that was
                            // shown before the add or copy.
                            iRow = OldiRow;
                            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                        }
                        break;
                }
            }
            GrdRcpt.loaddataDu13();
        }


        /// <summary>
        /// Deletes the shown voucher through StartUp.DeleteVoucher, passing luu_tbl_xoa through
        /// unchanged. It then removes the voucher's master and line rows from the dataset and moves
        /// to a neighbouring voucher. The task is Delete during the work and is set to None
        /// afterwards, even when an exception is caught and logged.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            currActionTask = ActionTask.Delete;
            try
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                StartUpTrans.UpdateTkSd13(1, 0);

                StartUp.DeleteVoucher(stt_rec, luu_tbl_xoa);

                UpdateStatusHdm();

                // Views are moved to row 0's voucher before the current voucher's rows are
                // removed.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                DataRow[] drB = StartUpTrans.DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");

                // Only the first master row with this stt_rec is removed.
                StartUpTrans.DsTrans.Tables[0].Rows.Remove(drB[0]);

                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] dr1 = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dr11 in dr1)
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr11);
                }
                if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                {
                    DataRow[] dr2 = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dr21 in dr2)
                        StartUpTrans.DsTrans.Tables[2].Rows.Remove(dr21);
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // The same index now holds the next voucher unless the last row was deleted.
                    // For example, with 5 rows and iRow 4, 4 rows remain and 4 > 3, so iRow
                    // becomes 3; with iRow 2 it stays 2.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;

                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

                }


                // Queued at background priority, so the check reads the text boxes after this
                // handler and the higher-priority binding work for the newly filtered voucher have
                // run.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { istrungTT.Value = StartUp.check_trungTT(this.txttk_i.Text, this.txtMa_kh_i.Text, this.gbRcpt.cbMa_nt.Text); }));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Deletes the shown voucher after first handling its linked payment voucher, if it has
        /// one.
        /// </summary>
        private void V_Xoa()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            // The else below pairs with the prompt's if, not this one, so Update-pc1 runs only
            // when a payment link exists and the user answers No.
            if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim()))
                if (ExMessageBox.Show(391, "Phiếu nhập mua đã được thanh toán, có muốn xóa  "
                                            + "phiếu thanh toán hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    DataRowView dt = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    try
                    {
                        // Logging errors are swallowed so they cannot stop the payment voucher's
                        // deletion.
                        WritePhLog(ActionTask.Delete, dt["stt_rec_pc"].ToString(), dt["ma_ct_pc"].ToString(), Convert.ToDateTime(dt["ngay_ct"]), dt["so_ct_pc"].ToString(), dt["status"].ToString(), "V_Xoa_PNG");
                    }
                    catch (Exception) { }

                    StartUp.DeletePC(dt["stt_rec_pc"].ToString().Trim(), dt["ma_ct_pc"].ToString().Trim());
                }
                else
                {
                    string SQL = "exec [dbo].[Update-pc1] @stt_rec;";
                    SqlCommand cB = new SqlCommand(SQL);
                    // The payment voucher key is passed as Char(11).
                    cB.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim();
                    Sql.ExcuteNonQuery(cB);
                }
            // The receipt's own delete is logged, then Xoa_vc(1) removes it from the database and
            // the dataset.
            WritePhLog(ActionTask.Delete, "V_Xoa");
            Xoa_vc(1);


        }
        /// <summary>
        /// Shows the search dialog, then refreshes stock with UpdateTonKho("2"); any exception is
        /// logged.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;
                
                FrmTim frmTim = new FrmTim(StartUpTrans.filterId, StartUp.tableList);
                frmTim.ShowDialog();

                UpdateTonKho("2");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Opens a browse of every master row except row 0, with the table 1 lines. After it
        /// closes, the views are narrowed to the voucher whose row was active.
        /// </summary>
        private void V_Xem()
        {
            currActionTask = ActionTask.View;
            // EditCkFields rewrites the browse field lists at most once per form:
            // HiddenFieldSetted becomes true afterwards whether or not M_AP_CK is 0.
            if (StartUp.M_AP_CK == 0 && !HiddenFieldSetted)
            {
                StartUp.stringBrowse1 = StartUp.EditCkFields(StartUp.stringBrowse1);
                StartUp.stringBrowse2 = StartUp.EditCkFields(StartUp.stringBrowse2);
            }
            HiddenFieldSetted = true;

            // A copy of the master table without row 0 feeds the browse, so index k in it is row k
            // + 1 in DsTrans.
            DataTable dtc = StartUpTrans.DsTrans.Tables[0].Copy();
            dtc.Rows.RemoveAt(0);

            FormView frmV = new FormView(
                StartupBase.SysObj,
                dtc.DefaultView,
                StartUpTrans.DsTrans.Tables[1].DefaultView,
                StartUp.stringBrowse1, StartUp.stringBrowse2,
                "stt_rec"
                );

            frmV.ListFieldSum = "t_tt_nt;t_tt";
            // The title uses the bar text when M_LAN is "V" and the bar2 text otherwise.
            frmV.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString());
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmV.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            frmV.frmBrw.LanguageID = "Insoctpng_8";
            frmV.ShowDialog();
            if (frmV.DataGrid.ActiveRecord != null)
            {
                int rcdIndex = (frmV.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                if (rcdIndex >= 0)
                {
                    string stt_rec = ((frmV.DataGrid.DataSource as DataView)[rcdIndex]["stt_rec"].ToString());
                    // Offsets for the removed row 0: picking the third listed voucher gives
                    // rcdIndex 2 and iRow 3.
                    iRow = rcdIndex + 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    UpdateTonKho("2");
                }

            }
        }

        private void V_In()
        {
            FrmIn frmIn = new FrmIn();
            frmIn.ShowDialog();
        }

        /// <summary>
        /// When editing ends, currency-dependent columns are refreshed if a voucher is visible. The
        /// first visible line's warehouse is kept in Old_ma_kho for NewRowCt.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                UpdateMa_nt0();
            }
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0) Old_ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString();
        }


        /// <summary>
        /// Appends a blank line to table 1 for the shown voucher, numbered one past the highest
        /// stt_rec0 used in table 1 or table 2 for that voucher, with the warehouse and free code
        /// fields carried over from existing lines.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow dr = StartUpTrans.DsTrans.Tables[1].NewRow();
                dr["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                int new_stt_rec0 = 0;
                int stt_rec0_rpct = 0;
                int stt_rec0_pc = 0;
                // The highest number is only sought when the grid shows records; otherwise the
                // value stays 0.
                if (GrdCt.Records.Count > 0)
                {
                    // Max over strings returns null when no line matches, and a string that does
                    // not parse leaves the value at 0.
                    string s = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                    if (s != null) int.TryParse(s.ToString(), out stt_rec0_rpct);
                }
                if (GrdCtgt.Records.Count > 0)
                {
                    string s = StartUpTrans.DsTrans.Tables[2].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                    if (s != null) int.TryParse(s.ToString(), out stt_rec0_pc);
                }
                // For example, if table 1's highest number parses to 3 and table 2's to 5, the new
                // line gets 6, formatted by M_FORMAT_STT_REC0.
                new_stt_rec0 = stt_rec0_rpct >= stt_rec0_pc ? stt_rec0_rpct : stt_rec0_pc;
                new_stt_rec0++;
                dr["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, new_stt_rec0);
                
                dr["ma_ct"] = StartUpTrans.Ma_ct;

                // An empty header date falls back to today's date.
                dr["ngay_ct"] = (gbRcpt.txtNgay_ct.Value == null) ? DateTime.Now.Date : gbRcpt.txtNgay_ct.dValue.Date;
                // The warehouse comes from the last visible line, or from Old_ma_kho when the
                // voucher has no lines yet.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0) dr["ma_kho_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[StartUpTrans.DsTrans.Tables[1].DefaultView.Count - 1]["ma_kho_i"];
                else dr["ma_kho_i"] = Old_ma_kho;
                LoadDmfixDmkho(dr, "ma_kho_i");

                dr["so_luong"] = 0;
                dr["gia_nt0"] = 0;
                dr["tien_nt0"] = 0; dr["tien0"] = 0;  dr["cp_nt"] = 0; dr["cp"] = 0;
                dr["ton13"] = 0;
                dr["ton13_dvt_hai"] = 0;
                
                // Free code fields are carried from the existing visible lines before the row
                // joins the table.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, dr, 1);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
