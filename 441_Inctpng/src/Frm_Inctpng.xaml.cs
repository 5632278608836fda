/*
 * Runs the new, copy, edit, cancel, delete and search actions of a voucher form against the shared
 * data set StartUpTrans.DsTrans. Tables[0] holds one header row per voucher, and Tables[1] and
 * Tables[2] hold detail lines; stt_rec links them. Each action points the three DefaultView
 * RowFilters at a single stt_rec, so the bound controls show one voucher. iRow indexes the current
 * header row, and OldiRow keeps the previous index so that cancelling an add or copy can return to
 * it. DsVitual holds a snapshot taken before editing, and currActionTask records the running
 * action so that V_Huy knows whether to restore that snapshot or delete the unsaved voucher.
 */
using SmVcLib4;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Persistence;
using Infragistics.Windows.Controls;
using Inctpng.Components;
using System.Windows.Threading;
using LorlaNor;
using System.Linq;
using SmDefine;
using Smdmdoc;
using DalnoLio;
using SmErrorLib;
using SysLib;

namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        /// <summary>
        /// Creates a blank voucher. It gets a new id, fills a header row with defaults taken partly
        /// from DmctInfo and partly from the voucher shown at iRow, appends the row and filters the
        /// views to it. Exceptions are logged and not rethrown, so any changes made before the
        /// failure stay in place.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                // The id comes from NewTrans for the current voucher code and workstation id. A
                // null or empty id skips all row building, and only the grids' OnNew calls run.
                string id = SmVcLib4.DataProvider.NewTrans(DalnoLio.StartupBase.Ma_ct, SmVcLib4.StartUpTrans.Ws_Id);
                // This is set before the id check, so currActionTask reads Add even when no row
                // was created.
                currActionTask = ActionTask.Add;
                if (!string.IsNullOrEmpty(id))
                {
                    this.tabctrlMain.SelectedIndex = 0;
                    // Background priority defers the focus until the tab switch and any pending
                    // layout and binding work have been processed.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                    {
                        GrdRcpt.txtMa_kh.IsFocus = true;

                    }));
                    // The snapshot is a full copy taken before the new row is added, so it
                    // reflects the data set as it was before this voucher existed.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    var newRow = SmVcLib4.StartUpTrans.DsTrans.Tables[0].NewRow();
                    newRow["stt_rec"] = id;
                    newRow["ma_ct"] = DalnoLio.StartupBase.Ma_ct;
                    newRow["loai_pb"] = 1;
                    // The date in txtNgay_ct is used only when CheckValidNgayKs accepts it;
                    // otherwise the voucher starts on today's date. Either value drops the time
                    // part.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(DalnoLio.StartupBase.SysObj, gbRcpt.txtNgay_ct.dValue))
                        newRow["ngay_ct"] = gbRcpt.txtNgay_ct.dValue.Date;
                    else
                    {
                        newRow["ngay_ct"] = DateTime.Now.Date;
                    }
                    newRow["status"] = SmVcLib4.StartUpTrans.DmctInfo["ma_post"];
                    // The row count is read before the new row is added. With exactly one header
                    // row, the currency comes from DmctInfo and GetDMQS gets no preferred ma_qs.
                    // With more rows, both are carried over from the row at iRow.
                    if (SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        newRow["ma_nt"] = SmVcLib4.StartUpTrans.DmctInfo["ma_nt"];
                        newRow["ma_qs"] = GetDMQS(DalnoLio.StartupBase.SysObj, DalnoLio.StartupBase.Ma_ct, Convert.ToDateTime(newRow["ngay_ct"]), SmVcLib4.StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        newRow["ma_nt"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        newRow["ma_qs"] = GetDMQS(DalnoLio.StartupBase.SysObj, DalnoLio.StartupBase.Ma_ct, Convert.ToDateTime(newRow["ngay_ct"]), SmVcLib4.StartUpTrans.M_User_Id, SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }
                    newRow["gop_cttt30"] = 0;
                    newRow["sua_tien"] = 0;
                    newRow["cp_thue_ck"] = 1;
                    newRow["px_gia_dd"] = 1;
                    // The view is still filtered to the previously shown voucher here, so with
                    // more than one header row ma_gd is copied from that voucher; otherwise it
                    // comes from DmctInfo.
                    newRow["ma_gd"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 ? SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString() : SmVcLib4.StartUpTrans.DmctInfo["ma_gd"].ToString();
                    // Both sides are trimmed before comparing. A base-currency voucher gets 1 for
                    // both rates. Otherwise only ty_giaf is looked up through GetRates for that
                    // currency and date, and ty_gia keeps the new row's default.
                    if (newRow["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim())) 
                    {
                        newRow["ty_gia"] = 1;
                        newRow["ty_giaf"] = 1;   
                    }
                    else
                    newRow["ty_giaf"] = StartUp.GetRates(newRow["ma_nt"].ToString().Trim(), Convert.ToDateTime(newRow["ngay_ct"]).Date);
                    newRow["status"] = SmVcLib4.StartUpTrans.DmctInfo["ma_post"];
                    // Every running total starts at zero, both the _nt and the plain variants,
                    // because the new voucher has no detail lines yet.
                    newRow["t_cp_nt"] = 0;
                    newRow["t_cp"] = 0;
                    newRow["t_tien"] = 0;
                    newRow["t_tien_nt"] = 0;
                    newRow["t_ck"] = 0;
                    newRow["t_ck_nt"] = 0;
                    newRow["t_tien_sau_ck"] = 0;
                    newRow["t_tien_sau_ck_nt"] = 0;
                    newRow["t_tien0"] = 0;
                    newRow["t_tien_nt0"] = 0;

                    newRow["t_thue_nt"] = 0;
                    newRow["t_thue"] = 0;
                    newRow["t_tt_nt"] = 0;
                    newRow["t_tt"] = 0;
                    newRow["t_so_luong"] = 0;
                    // iRow still points to the voucher that was shown before, because the new row
                    // is not added yet; ma_thckhd and han_tthd are carried over from it.
                    DataRow data = SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[iRow];
                    newRow["sua_thue"] = 0;
                    newRow["sua_tkthue"] = 0;
                    newRow["nhieu_hdthue"] = 0;
                    newRow["ma_thckhd"] = data["ma_thckhd"];
                    newRow["han_tthd"] = data["han_tthd"];
                    // A new voucher starts with an empty hash_inv and InvHash set to true, while
                    // OnCopy and V_Sua set InvHash to false.
                    newRow["hash_inv"] = "";
                    InvHash.Value = true;
                    // AcceptChanges on the header table marks the new row and any other pending
                    // header changes as Unchanged.
                    SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);
                    SmVcLib4.StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                    // The views are narrowed to the new id before NewRowCt runs and again after
                    // it, so they end on the new voucher whatever NewRowCt leaves in them.
                    SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    NewRowCt();
                    SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    gbRcpt.txtngay_lct.Text = "";
                    // OldiRow keeps the previous position for V_Huy. Rows.Add appended the new
                    // row, so it sits at the last index.
                    OldiRow = iRow;
                    iRow = SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    IsInEditMode.Value = true;
                    TabInfo.SelectedIndex = 0;
                    // All three flags were just set to 0, so these checkboxes always start
                    // unchecked for a new voucher.
                    IsCheckedNhieu_hdThue.Value = newRow["nhieu_hdthue"].ToString().Trim() == "1" ? true : false;
                    IsCheckedSua_Thue.Value = newRow["sua_thue"].ToString().Trim()=="1" ? true : false;
                    IsCheckedSua_tkthue.Value = newRow["sua_tkthue"].ToString().Trim()=="1" ? true : false;
                    // A new voucher has no Tables[2] lines.
                    CtgtRecordCount.Value = 0;
                    ChkSuaTien.IsChecked = false;
                    lblSo_ct_pb.Text = "";
                }

                // The grids are told about the new voucher even when NewTrans returned no id.
                GrdRcpt.OnNew();
                Grdpx.OnNew();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Copies the current voucher after confirmation. It returns at once when the shown header
        /// has an empty stt_rec, and calls OnCopy only when FrmInctpngCopy closes with a true
        /// result.
        /// </summary>
        private void V_Copy()
        {
            if (string.IsNullOrEmpty(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            FrmInctpngCopy f = new FrmInctpngCopy();
            if (f.ShowDialog() == true) 
            {
                OnCopy();
            }
        }
        /// <summary>
        /// Duplicates the header row at iRow and its Tables[1] lines under a new id. Numbering,
        /// invoice, link and document fields are reset, and Tables[2] lines are not copied, which
        /// is why CtgtRecordCount is set to 0.
        /// </summary>
        void OnCopy()
        {
            currActionTask = ActionTask.Copy;
            string id = SmVcLib4.DataProvider.NewTrans(DalnoLio.StartupBase.Ma_ct, SmVcLib4.StartUpTrans.Ws_Id);
            if (!string.IsNullOrEmpty(id))
            {
                // The snapshot is taken before the copy is added, matching V_Moi.
                DsVitual = SmVcLib4.StartUpTrans.DsTrans.Copy();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                {
                    GrdRcpt.txtMa_kh.IsFocus = true;

                }));
                DataRow copyRow = SmVcLib4.StartUpTrans.DsTrans.Tables[0].NewRow();
                // ItemArray copies every column value of the source header, and the lines below
                // overwrite the fields that must not be shared.
                copyRow.ItemArray = SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
                copyRow["stt_rec"] = id;
                // The date comes from the static ngay_ct that FrmInctpngCopy holds after its
                // dialog closes, and it is used for both ngay_ct and ngay_lct.
                copyRow["ngay_ct"] = FrmInctpngCopy.ngay_ct;
                copyRow["ngay_lct"] = FrmInctpngCopy.ngay_ct;
                copyRow["t_thue_nt"] = 0;
                copyRow["t_thue"] = 0;
                copyRow["gop_cttt30"] = 0;
                // GetDMQS re-resolves ma_qs for the new date, preferring the source's value. A
                // non-empty result gets a fresh so_ct from GetNewSoct; an empty one leaves so_ct
                // empty.
                copyRow["ma_qs"] = GetDMQS(DalnoLio.StartupBase.SysObj, DalnoLio.StartupBase.Ma_ct, Convert.ToDateTime(copyRow["ngay_ct"]), SmVcLib4.StartUpTrans.M_User_Id, copyRow["ma_qs"].ToString().Trim());
                if (copyRow["ma_qs"].ToString().Trim() != "")
                    copyRow["so_ct"] = GetNewSoct(DalnoLio.StartupBase.SysObj, copyRow["ma_qs"].ToString());
                else copyRow["so_ct"] = "";
                copyRow["so_cttmp"] = copyRow["so_ct"];
                // ma_qs_px is kept from the source, and only its number is regenerated. For
                // example, a source with an empty ma_qs_px gives the copy an empty so_ct_px.
                if (copyRow["ma_qs_px"].ToString().Trim() != "")
                    copyRow["so_ct_px"] = GetNewSoct(DalnoLio.StartupBase.SysObj, copyRow["ma_qs_px"].ToString());
                else copyRow["so_ct_px"] = "";
                lblSo_ct_pb.Text = "";
                // The _pc and vc33 reference fields are cleared so the copy is not tied to any
                // voucher the source was linked to.
                copyRow["ma_qs_pc"] = "";
                copyRow["so_ct_pc"] = "";
                copyRow["ma_ct_pc"] = "";
                copyRow["stt_rec_pc"] = "";
                copyRow["so_ct_vc33"] = "";
                copyRow["stt_rec_vc33"] = "";
                DataTable ph = SmVcLib4.StartUpTrans.DsTrans.Tables[0];
                // The invoice fields are blanked. thue_suathd, han_tthd and ngay_cthd are set to
                // DBNull instead of an empty string.
                copyRow["ma_ms"] = "";
                copyRow["so_cthd"] = "";
                copyRow["mau_hd"] = "";
                copyRow["so_seri_hd"] = "";
                copyRow["thue_suathd"] = DBNull.Value;
                copyRow["ma_thuehd"] = "";
                copyRow["tk_thue_nohd"] = "";
                copyRow["tk_thue_cohd"] = "";
                copyRow["gc_thue"] = "";
                copyRow["ma_thckhd"] = "";
                copyRow["han_tthd"] = DBNull.Value;
                copyRow["ngay_cthd"] = DBNull.Value;
                // The copy starts with empty doc_ids and doc_files lists and an empty hash_inv.
                copyRow["doc_ids"] = "";
                copyRow["doc_files"] = "";
                copyRow["so_ct_kt_info"] = "";
                copyRow["hash_inv"] = "";
                InvHash.Value = false;
                // Unlike V_Moi, there is no AcceptChanges here, so the copied header stays in the
                // Added state.
                ph.Rows.Add(copyRow);
                // The Tables[1] view is still filtered to the source voucher, so this count and
                // the stt_rec read from Tables[0].DefaultView[0] both refer to the source.
                if (SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    DataRow[] dra = SmVcLib4.StartUpTrans.DsTrans.Tables[1].Select(
                        "stt_rec='" + SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                    foreach (DataRow dr in dra)
                    {
                        // The stock account is written into the copied line only, after its values
                        // are copied, so the source line keeps its own. An empty result leaves the
                        // account unchanged.
                        string tk_vt = check_tk(dr["ma_kho_i"].ToString().Trim(), dr["ma_vt"].ToString().Trim());
                        // Each line keeps all of its source values under the new id, except the
                        // stock account adjustment above and the cleared hdm link fields.
                        DataRow r = SmVcLib4.StartUpTrans.DsTrans.Tables[1].NewRow();
                        r.ItemArray = dr.ItemArray; r["stt_rec"] = id;
                        if (tk_vt.Trim() != string.Empty)
                            r["tk_vt"] = tk_vt;
                        r["stt_rec_hdm"] = "";
                        r["stt_rec0_hdm"] = "";
                        r["so_hdm"] = "";
                        r["ma_hdm_i"] = "";
                        SmVcLib4.StartUpTrans.DsTrans.Tables[1].Rows.Add(r);
                    }
                }
                // This is the same bookkeeping as in V_Moi: the copy was appended, so it is the
                // last header row.
                OldiRow = iRow;
                iRow = SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                // After these filters, DefaultView[0] is the copy, so the field visibility below
                // follows the copied currency.
                SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                SmVcLib4.StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                IsInEditMode.Value = true;
                IsCheckedNhieu_hdThue.Value = copyRow["nhieu_hdthue"].ToString().Trim() == "1" ? true : false;
                IsCheckedSua_Thue.Value = copyRow["sua_thue"].ToString().Trim() == "1" ? true : false;
                IsCheckedSua_tkthue.Value = copyRow["sua_tkthue"].ToString().Trim() == "1" ? true : false;
                CtgtRecordCount.Value = 0;
                IsVisibilityFieldsXamDataGrid(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());          
                UpdateTonKho();
                GrdRcpt.OnCopy();
                Grdpx.OnCopy();
            }

        }
        /// <summary>
        /// Opens the shown voucher for editing after a chain of guards: no header rows, a date
        /// rejected by CheckValidNgayKs, an existing cost voucher when M_CP_NHIEU_PN_CK is "1", a
        /// declined prompt for a voucher with a stt_rec_pc link, or a matching ct33/ph33 record.
        /// Each guard shows a message and returns; the two database-checked blocks also call
        /// UpdateSysFlag first.
        /// </summary>
        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                ExMessageBox.Show(615, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                if (!LorlaNor.SysFunc.CheckValidNgayKs(DalnoLio.StartupBase.SysObj, gbRcpt.txtNgay_ct.dValue))
                {
                    ExMessageBox.Show(620, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // The system variable is compared as a string, so the CheckCocp test runs only
                    // when it is exactly "1".
                    string m_cp_nhieu_pn_ck = DalnoLio.StartupBase.SysObj.GetSysVar("M_CP_NHIEU_PN_CK").ToString();
                    if (m_cp_nhieu_pn_ck == "1")
                    {
                        if (StartUp.CheckCocp(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(5, "Đã có chứng từ chi phí cho phiếu nhập mua!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }

                    this.tabctrlMain.SelectedIndex = 0;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                    {
                        GrdRcpt.txtMa_kh.IsFocus = true;
                    }));
                    DataRowView rowview = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    SqlCommand cmd1 = new SqlCommand();
                    // The header table name comes from DmctInfo["m_phdbf"], and only the stt_rec
                    // value is a parameter. The stored stt_rec_pc is read fresh from the database.
                    cmd1.CommandText = "SELECT stt_rec_pc FROM " + StartUpTrans.DmctInfo["m_phdbf"] + " WHERE stt_rec LIKE @stt_rec";
                    cmd1.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = rowview["stt_rec"].ToString();
                    // When the stored link is blank, the four in-memory _pc fields are cleared so
                    // the row on screen agrees with the database before the next check.
                    if (DalnoLio.Sql.ExcuteReader(cmd1).Tables[0].Rows[0]["stt_rec_pc"].ToString().Trim().Equals(""))
                    {
                        rowview["stt_rec_pc"] = string.Empty;
                        rowview["so_ct_pc"] = string.Empty;
                        rowview["ma_qs_pc"] = string.Empty;
                        rowview["ma_ct_pc"] = string.Empty;
                    }
                    // The link is read again after the possible clearing above, so a link removed
                    // in the database raises no prompt.
                    string stt_rec_pc = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim();
                    if (stt_rec_pc != "")
                    {
                        // No is the default answer. It calls UpdateSysFlag with 'P' for this
                        // voucher and leaves without entering edit mode.
                        if (ExMessageBox.Show(150, "Phiếu nhập mua đã được thanh toán. Có sửa không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            SqlCommand cmd = new SqlCommand("EXEC UpdateSysFlag @ma_ct, @stt_rec, 'P'");
                            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartupBase.Ma_ct ?? string.Empty;
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                            DalnoLio.Sql.ExcuteNonQuery(cmd);
                            return;
                        }
                    }
                    SqlCommand cmd_hd = new SqlCommand();
                    // Any ct33 row joined to ph33 whose stt_rec_pn equals this voucher blocks
                    // editing.
                    cmd_hd.CommandText = "SELECT 1 FROM dbo.ct33 a INNER JOIN dbo.ph33 b ON b.stt_rec = a.stt_rec WHERE a.stt_rec_pn = @stt_rec";
                    cmd_hd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    if (DalnoLio.Sql.ExcuteReader(cmd_hd).Tables[0].Rows.Count != 0)
                    {
                        ExMessageBox.Show(1030, "Phiếu nhập mua đã được lập hóa đơn. Phải xóa chứng từ hóa đơn trước!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        SqlCommand cmd2 = new SqlCommand("EXEC UpdateSysFlag @ma_ct, @stt_rec, 'P'");
                        cmd2.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartupBase.Ma_ct ?? string.Empty;
                        cmd2.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                        DalnoLio.Sql.ExcuteNonQuery(cmd2);
                        return;
                    }
                    currActionTask = ActionTask.Edit;
                    // Unlike V_Moi and OnCopy, this snapshot holds only the filtered rows, copied
                    // into new tables by ToTable. V_Huy relies on this when it restores from
                    // DsVitual.Tables[0].Rows[0] and merges Tables[1] and Tables[2] back.
                    DsVitual = new DataSet();
                    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable());
                    IsInEditMode.Value = true;
                    IsCheckedNhieu_hdThue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["nhieu_hdthue"].ToString().Trim() == "1" ? true : false;
                    IsCheckedSua_Thue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString().Trim() == "1" ? true : false;
                    IsCheckedSua_tkthue.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tkthue"].ToString().Trim() == "1" ? true : false;
                    // CtgtRecordCount counts this voucher's Tables[2] lines, where new and copied
                    // vouchers get 0.
                    CtgtRecordCount.Value = StartUpTrans.DsTrans.Tables[2].DefaultView.Count;
                    // so_cthd is written back trimmed.
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"].ToString().Trim();
                    InvHash.Value = false;
                    UpdateMa_nt0();
                    UpdateTonKho();
                    GrdRcpt.OnEdit();
                    Grdpx.OnEdit();
                   
                }
            }
        }

        /// <summary>
        /// Cancels the current action. IsInEditMode is cleared first. When a snapshot exists and
        /// header rows remain, an edit is rolled back from DsVitual, while an add or copy is
        /// deleted through Xoa_vc. GrdRcpt.loaddataDu13 runs in every case.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            if (DsVitual != null && StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        currActionTask = ActionTask.Save;
                        // The id is read while the views still show the edited voucher, because
                        // the filters are re-pointed on the next lines.
                        string id = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        // The views are pointed at the first header row's id while the edited
                        // voucher's rows are removed and rebuilt, and then pointed back to id
                        // further down.
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                        // Rows.Remove takes the edited lines out of the collection entirely, so
                        // only the snapshot lines merged back below remain for this id.
                        if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                        {
                            DataRow[] dr1 = StartUpTrans.DsTrans.Tables[1].Select(
                            "stt_rec='" + id + "'");
                            foreach (DataRow item in dr1)
                            {
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove(item);
                            }
                        }
                        if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                        {
                            DataRow[] dr2 = StartUpTrans.DsTrans.Tables[2].Select(
                            "stt_rec='" + id + "'");
                            foreach (DataRow item in dr2)
                            {
                                StartUpTrans.DsTrans.Tables[2].Rows.Remove(item);
                            }
                        }
                        // The header is replaced at the same index with the snapshot's values, so
                        // iRow keeps pointing at this voucher. This relies on iRow being the
                        // edited voucher's position.
                        StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                        DataRow myRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                        myRow.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(myRow, iRow);
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                        // Merge brings the snapshot's detail lines back into the shared tables.
                        StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                        StartUpTrans.DsTrans.Tables[2].Merge(DsVitual.Tables[2]);
                        // doc_ids is read from the restored header and passed with the id to
                        // Dmdoc.Clean.
                        var doc_ids = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                        Dmdoc.Clean(id, doc_ids);
                        break;
                    // Add and copy share one path: Xoa_vc(0) removes the unsaved voucher, and then
                    // iRow goes back to OldiRow and DataFilter reshows that voucher. Xoa_vc also
                    // adjusts iRow, but that value is overwritten here.
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        Xoa_vc(0);
                        if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                        {
                            iRow = OldiRow;
                            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                        }
                        break;
                }
            GrdRcpt.loaddataDu13();
        }
        /// <summary>
        /// Deletes the shown voucher. It calls UpdateTkSd13, StartUp.DeleteVoucher with luu_tbl_xoa
        /// (0 from V_Huy, 1 from V_Xoa) and UpdateStatusHdm, then removes its rows from all three
        /// tables and moves to a neighbouring voucher.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            currActionTask = ActionTask.Delete;
            try
            {
                // stt_rec is captured before the views are re-pointed at the first header row on
                // the following lines.
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUpTrans.UpdateTkSd13(1, 0);
                StartUp.DeleteVoucher(stt_rec, luu_tbl_xoa);
                UpdateStatusHdm();
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                // Xóa trong StartUpTrans.DsTrans.Tables[0]
                DataRow[] dr = StartUpTrans.DsTrans.Tables[0].Select(
                                    "stt_rec='" + stt_rec + "'");
                // Only the first header match is removed, while every matching detail line in
                // Tables[1] and Tables[2] is removed.
                StartUpTrans.DsTrans.Tables[0].Rows.Remove(dr[0]);
                //Xóa trong StartUpTrans.DsTrans.Tables[1]
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] dr1 = StartUpTrans.DsTrans.Tables[1].Select(
                                        "stt_rec='" + stt_rec + "'");
                    foreach (DataRow r in dr1)
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(r);
                }
                // Xóa trong StartUpTrans.DsTrans.Tables[2]
                if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                {
                    DataRow[] dr2 = StartUpTrans.DsTrans.Tables[2].Select(
                                        "stt_rec='" + stt_rec + "'");
                    foreach (DataRow r in dr2)
                        StartUpTrans.DsTrans.Tables[2].Rows.Remove(r);
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // For example, with 5 headers and iRow 4, one removal leaves 4 rows, so iRow
                    // becomes 3. With iRow 2, it stays 2 and now points at the row that followed
                    // the deleted one. This assumes the deleted header sat at iRow.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
                UpdateTonKho("2");
                
                // istrungTT is recomputed once the dispatcher is idle, from txttk_i, txtMa_kh_i
                // and the currency combo text.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                {
                    istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, gbRcpt.cbMa_nt.Text);
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // This runs after the catch as well, so currActionTask returns to None even when the
            // deletion failed and was only logged.
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Deletes the shown voucher, first dealing with any stt_rec_pc link. The else belongs to
        /// the message-box if, not to the outer one. With an empty stt_rec_pc neither branch runs;
        /// with a link, Yes deletes the linked voucher and No runs Update-pc1 on it.
        /// </summary>
        private void V_Xoa()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim()))
                if (ExMessageBox.Show(391, "Phiếu nhập mua đã được thanh toán, có muốn xóa  phiếu thanh toán hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    DataRowView rowviewpc = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    try
                    {
                        // Any exception from this log call is swallowed, so DeletePC still runs.
                        WritePhLog(ActionTask.Delete, rowviewpc["stt_rec_pc"].ToString(), rowviewpc["ma_ct_pc"].ToString(), (DateTime)rowviewpc["ngay_ct"], rowviewpc["so_ct_pc"].ToString(), rowviewpc["status"].ToString(), "V_Xoa_PNG");
                    }
                    catch (Exception) { }
                    StartUp.DeletePC(rowviewpc["stt_rec_pc"].ToString().Trim(), rowviewpc["ma_ct_pc"].ToString().Trim());
                }
                else
                {
                    string exec = "exec [dbo].[Update-pc1] @stt_rec;";
                    SqlCommand cmdsql = new SqlCommand(exec);
                    // The linked id is trimmed and sent as Char(11).
                    cmdsql.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim();
                    DalnoLio.Sql.ExcuteNonQuery(cmdsql);
                }
            // The log entry is written while the views still show the voucher, before Xoa_vc(1)
            // removes it.
            WritePhLog(ActionTask.Delete, "V_Xoa");
            Xoa_vc(1);
        }
        /// <summary>
        /// Opens the modal FrmTim search dialog with StartUpTrans.filterId and StartUp.tableList,
        /// then calls UpdateTonKho("2") after the dialog closes. Errors are logged.
        /// </summary>
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.Save;
                FrmTim f = new FrmTim(StartUpTrans.filterId, StartUp.tableList);
                f.ShowDialog();
                UpdateTonKho("2");
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
    }
}
