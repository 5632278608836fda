/*
 * Handles the toolbar commands of a voucher form: paging, add, copy, edit, cancel, delete, print,
 * search and browse. It works on the shared dataset StartUpTrans.DsTrans, where table 0 holds
 * voucher headers and table 1 holds detail lines, linked by stt_rec. The static iRow indexes the
 * current header row. Each command points both tables' DefaultView.RowFilter at that row's
 * stt_rec, so the bound controls show a single voucher. Paging never moves below index 1, and the
 * browse list leaves out row 0. Add and copy snapshot the data into DsVitual and save OldiRow
 * before moving iRow, which is what lets cancel restore the previous state.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Infragistics.Windows.DataPresenter;

using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using SmVcLib4;
using Smdmdoc;

namespace INSOCTPNF
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPNF.xaml
    /// </summary>
    public partial class FrmINSOCTPNF : FormTrans
    {
        /// <summary>
        /// iRow is the index in table 0 of the voucher on screen. OldiRow keeps the previous index
        /// while an add or copy is pending, so cancel can return to it.
        /// </summary>
        public static int iRow, OldiRow;

        private void V_Truoc()
        {
            // Stops at index 1, not 0. For example, iRow 2 becomes 1, and at 1 nothing happens.
            if (iRow > 1)
            {
                iRow--;
                // Filtering both views by the header's stt_rec makes DefaultView[0] of table 0 the
                // header just selected, which the next lines read.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // The flag is true only when the voucher currency equals the base currency
                // M_MA_NT0.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
                UpdateTonKho("2");
            }
        }

        private void V_Sau()
        {
            // Moves forward only while a later row exists. With 5 rows (indexes 0–4), iRow 3
            // becomes 4, and at 4 nothing happens.
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
                UpdateTonKho("2");
            }
        }

        private void V_Cuoi()
        {
            // Jumps straight to the last header row, then filters and refreshes the same way as
            // the other paging methods.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
            UpdateTonKho("2");
        }

        private void V_Moi()
        {
            try
            {
                // NewTrans supplies the key of the new voucher. An empty result means nothing is
                // added, although currActionTask is already set to Add on the next line.
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartupBase.Ma_ct, StartUpTrans.Ws_Id);
                currActionTask = ActionTask.Add;

                if (!string.IsNullOrEmpty(stt_rec))
                {
                    IsInEditMode.Value = true;

                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                    {
                        txtMa_kh.IsFocus = true;
                    }));

                    // The snapshot is taken before the new row is added. V_Huy needs it as the
                    // marker that a pending add can be cancelled.
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    DataRow r = StartUpTrans.DsTrans.Tables[0].NewRow();
                    r["stt_rec"] = stt_rec;
                    r["ma_ct"] = StartupBase.Ma_ct;
                    // Uses the date already in the date box only if it passes the lock-date check;
                    // otherwise today's date is used.
                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                        r["ngay_ct"] = txtNgay_ct.dValue.Date;
                    else
                        r["ngay_ct"] = DateTime.Now.Date;

                    // thue_dau_vao is 1 only when the option M_DEFAULT_TAX is "2", and 0 for any
                    // other value.
                    if (StartupBase.SysObj.GetOption("M_DEFAULT_TAX").ToString().Trim().Equals("2")) r["thue_dau_vao"] = 1; else r["thue_dau_vao"] = 0;
                    r["status"] = StartUpTrans.DmctInfo["ma_post"];

                    // A count of 1 means only row 0 exists, so currency and series defaults come
                    // from the voucher-type settings in DmctInfo. Otherwise they follow the
                    // voucher at iRow.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        r["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        r["ma_qs"] = GetDMQS(StartupBase.SysObj, StartupBase.Ma_ct, Convert.ToDateTime(r["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        r["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        r["ma_qs"] = GetDMQS(StartupBase.SysObj, StartupBase.Ma_ct, Convert.ToDateTime(r["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }
                    r["sua_tien"] = 0;
                    // The transaction code follows the voucher now shown when more than one header
                    // row exists; otherwise it comes from DmctInfo.
                    r["ma_gd"] = StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString() : StartUpTrans.DmctInfo["ma_gd"].ToString();

                    // A base-currency voucher gets rate 1 in both rate fields. A foreign currency
                    // only gets ty_giaf, looked up by currency and voucher date.
                    if (r["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                    {
                        r["ty_gia"] = 1;
                        r["ty_giaf"] = 1;
                    }
                    else
                    {
                        r["ty_giaf"] = StartUp.GetRates(r["ma_nt"].ToString().Trim(), Convert.ToDateTime(r["ngay_ct"]).Date);
                    }

                    r["t_so_luong"] = 0;

                    r["ma_thue"] = txtMa_thue.Text.ToString();
                    r["thue_suat"] = txtThue_suat.nValue;

                    if (string.IsNullOrEmpty(txtMa_thue.Text.ToString().Trim()))
                    {
                        r["tk_thue_no"] = "";
                    }
                    else
                    {
                        // The tax code lookup row may not be loaded yet. SearchInit is called
                        // first so that RowResult can supply tk_thue_no.
                        if (txtMa_thue.RowResult == null)
                            txtMa_thue.SearchInit();
                        r["tk_thue_no"] = txtMa_thue.RowResult["tk_thue_no"].ToString();
                    }

                    r["is_show_vat"] = 0;

                    r["t_tien"] = 0;
                    r["t_tien_nt"] = 0;

                    r["t_tien2"] = 0;
                    r["t_tien_nt2"] = 0;

                    r["t_thue_nt"] = 0;
                    r["t_thue"] = 0;

                    r["t_ck_nt"] = 0;
                    r["t_ck"] = 0;

                    r["t_tt_nt"] = 0;
                    r["t_tt"] = 0;

                    r["is_qlinso"] = 1;
                    txtso_du_kh.Value = 0;
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(r);
                    // The filters are set before NewRowCt so the new detail row is created under
                    // the new voucher, and they are applied again afterwards.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    NewRowCt();

                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    txtngay_lct.Text = "";
                    // The previous position is saved for cancel, and iRow moves to the appended
                    // row, which is always the last one.
                    OldiRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Copy()
        {
            try
            {
                // There is nothing to copy when the voucher on screen has no key. The copy runs
                // only if the options dialog returns true.
                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

                FrmCopy f = new FrmCopy();
                if (f.ShowDialog() != true) return;
                OnCopy();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void OnCopy()
        {
            try
            {
                // The mode is set before the key request, so a failed NewTrans leaves the form in
                // Copy mode with nothing appended.
                currActionTask = ActionTask.Copy;

                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartupBase.Ma_ct, StartUpTrans.Ws_Id);
                if (string.IsNullOrEmpty(stt_rec))
                    return;
                DsVitual = StartUpTrans.DsTrans.Copy();

                DataRow r = StartUpTrans.DsTrans.Tables[0].NewRow();
                // Starts from a full field copy of the current header. The key, date, series,
                // number, VAT fields, document links and is_qlinso are then overwritten.
                r.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;

                r["stt_rec"] = stt_rec;
                r["ngay_ct"] = FrmCopy.ngay_ct;
                // The series is recomputed for the date chosen in FrmCopy, passing the source
                // voucher's series as a preference.
                r["ma_qs"] = GetDMQS(StartupBase.SysObj, StartupBase.Ma_ct, Convert.ToDateTime(r["ngay_ct"]), StartUpTrans.M_User_Id, r["ma_qs"].ToString().Trim());
                // A new voucher number is generated only when a series was found; otherwise so_ct
                // stays empty. so_cttmp mirrors the result.
                if (r["ma_qs"].ToString().Trim() != "") r["so_ct"] = GetNewSoct(StartupBase.SysObj, r["ma_qs"].ToString()); else r["so_ct"] = "";
                r["so_cttmp"] = r["so_ct"];
                r["so_ct_tt"] = "";
                r["ten_kh_thue"] = "";
                r["dia_chi"] = "";
                r["is_show_vat"] = 0;
                r["doc_ids"] = "";
                r["doc_files"] = "";

                r["is_qlinso"] = 1;
               
                StartUpTrans.DsTrans.Tables[0].Rows.Add(r);

                // The detail view is still filtered to the source voucher here, so ToTable gives a
                // detached copy of exactly its lines.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {

                    DataTable dt_ct = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
                    DataTable dtKhoVt = GetListTk_vt(dt_ct, "ma_kho_i", "ma_vt");

                    // FindRows needs the sort keys in the same order as its search values:
                    // warehouse first, then item.
                    dtKhoVt.DefaultView.Sort = "ma_kho,ma_vt";


                    foreach (DataRow row in dt_ct.Rows)
                    {

                        row["stt_rec"] = stt_rec;
                        string ma_kho_i = row["ma_kho_i"].ToString().Trim();
                        string ma_vt = row["ma_vt"].ToString().Trim();

                        DataRowView[] rows = dtKhoVt.DefaultView.FindRows(new string[] { ma_kho_i, ma_vt });
                        // Lines with no warehouse/item match are skipped. They still get the new
                        // stt_rec, but they keep their tk_vt and their prices and amounts.
                        if (rows.Length == 0)
                            continue;
                        var tk_vt = rows[0]["tk_vt"].ToString().Trim();
                        if (tk_vt != "") row["tk_vt"] = tk_vt;
                        // Matched lines take the account from the lookup when it is not blank, and
                        // have unit price and amount reset to zero in both currencies.
                        row["gia"] = 0;
                        row["tien"] = 0;
                        row["gia_nt"] = 0;
                        row["tien_nt"] = 0;
                    }
                    // The copied lines, now carrying the new stt_rec, are merged back into the
                    // shared detail table. Columns the table lacks are ignored.
                    StartUpTrans.DsTrans.Tables[1].Merge(dt_ct, true, MissingSchemaAction.Ignore);
                }
                OldiRow = iRow;
                iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                IsInEditMode.Value = true;

                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                // Deferred to a background dispatcher pass so the bindings switch to the new
                // voucher before the customer lookup runs.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                {
                    txtMa_kh.SearchInit();
                    // IsDataChanged is held false while the customer's lost-focus handler is
                    // replayed and VAT info is copied. A later background pass sets it back to
                    // true.
                    txtMa_kh.IsDataChanged = false;
                    txtMa_kh_PreviewLostFocus(txtMa_kh, null);

                    CopyVATInfoInPh();

                    txtMa_kh.IsFocus = true;
                    UpdateTonKho();
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                    {
                        txtMa_kh.IsDataChanged = true;
                    }));
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Sua()
        {
            try
            {
                // With no header rows, only a message is shown. SearchInit below still runs.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                    ExMessageBox.Show(1360, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                {
                    // Editing is refused when the voucher date fails the lock-date check.
                    if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        ExMessageBox.Show(1365, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    IsInEditMode.Value = true;

                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                    {
                        txtMa_kh.IsFocus = true;
                    }));

                    currActionTask = ActionTask.Edit;
                    UpdateTonKho();
                    // Unlike add and copy, the edit snapshot holds only the filtered rows: one
                    // header in table 0 and its lines in table 1. V_Huy reads the header back from
                    // Rows[0].
                    DsVitual = new DataSet();
                    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
                }
                txtMa_kh.SearchInit();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Huy()
        {
            try
            {
                IsInEditMode.Value = false;
                // Without a snapshot, or with no header rows, nothing is restored and only
                // loaddataDu13 runs.
                if (DsVitual != null && StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    switch (currActionTask)
                    {
                        case ActionTask.Edit:
                            currActionTask = ActionTask.View;
                            // The key is read before the views are moved away to row 0, so the
                            // edited voucher's rows can be removed without being the filtered
                            // view.
                            string stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                            if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                            {
                                DataRow[] del = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec1 + "'");
                                foreach (DataRow d in del)
                                {
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(d);
                                }
                            }
                            // The header is replaced at the same index iRow, so the position stays
                            // valid. The saved values come back from the snapshot's single header
                            // row.
                            StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                            DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
                            row.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row, iRow);

                            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec1 + "'";
                            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec1 + "'";
                            // The saved detail lines are merged back after the edited ones were
                            // removed. Clean then runs with the key and the restored doc_ids.
                            StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                            string doc_ids = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                            Dmdoc.Clean(stt_rec1, doc_ids);
                            break;
                        case ActionTask.Add:
                        case ActionTask.Copy:
                            // A pending add or copy is undone by deleting the appended voucher
                            // with flag 0. iRow then goes back to the position saved in OldiRow.
                            Xoa_vc(0);
                            if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                            {
                                iRow = OldiRow;
                                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                            }
                            break;
                    }
                }
                // Runs after every cancel, including when no snapshot exists.
                this.loaddataDu13();
               
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Xoa()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            // The delete is logged before the voucher is removed. An explicit delete passes 1 to
            // Xoa_vc, while cancelling an add or copy passes 0.
            WritePhLog(ActionTask.Delete, "V_Xoa");
            Xoa_vc(1);
        }

        private void Xoa_vc(int luu_tbl_xoa)
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;
            currActionTask = ActionTask.Delete;
            try
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                // UpdateTkSd13 runs before DeleteVoucher, while the voucher is still in the
                // dataset and its filter is still in place.
                StartUpTrans.UpdateTkSd13(1, 0);

                StartUp.DeleteVoucher(stt_rec, luu_tbl_xoa);
                // The views are moved to row 0 before the voucher's own rows are removed from the
                // tables.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString() + "'";

                DataRow[] del = StartUpTrans.DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                StartUpTrans.DsTrans.Tables[0].Rows.Remove(del[0]);
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] dels = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow d in dels)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(d);
                    }
                }

                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // iRow is clamped when it ran past the end. For example, with 4 rows and iRow
                    // 3 deleted, 3 rows remain; 3 > 2, so iRow becomes 2.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
                UpdateTonKho("2");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // The mode is reset to None after the try block, so it also happens when the delete
            // throws.
            currActionTask = ActionTask.None;
        }

        private void V_In()
        {
            try
            {
                // The currency list is reloaded before the print dialog opens.
                StartUp.GetDmnt();

                FrmIn f = new FrmIn();
                f.ShowDialog();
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
                currActionTask = ActionTask.View;

                // The search dialog gets the filter id and table list. Stock is refreshed
                // afterwards for whatever voucher is then selected.
                FrmTim f = new FrmTim(StartUpTrans.filterId, StartUp.tableList);
                f.ShowDialog();
                UpdateTonKho("2");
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

                // The browse field strings are rewritten at most once, guarded by
                // HiddenFieldIsSetted, and only when the matching M_AR_CK or M_KM_CK setting is 0.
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

                // Changes are accepted so the copy holds plain rows. Row 0 is dropped from the
                // copy, so grid positions are one less than indexes in table 0.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                DataTable dtCopy = StartUpTrans.DsTrans.Tables[0].Copy();
                dtCopy.Rows.RemoveAt(0);
                // The header list is the detached copy, while the detail view is the live filtered
                // view of table 1, linked through stt_rec.
                FormView f = new FormView(StartupBase.SysObj, dtCopy.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
                f.ListFieldSum = "t_tt_nt;t_tt";

                // The window title comes from bar when M_LAN is "V", otherwise from bar2, and is
                // passed through Cat_Dau.
                f.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());

                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, f.frmBrw.oBrowseCt, StartupBase.Ma_ct, 1);

                f.frmBrw.LanguageID = "INSOCTPNF_7";
                f.ShowDialog();

                if (f.DataGrid.ActiveRecord != null)
                {
                    // DataItemIndex is the position in the grid's data view. A value below 0 means
                    // no data row is active, and the selection is ignored.
                    int pos = (f.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                    if (pos >= 0)
                    {
                        string stt_rec = (f.DataGrid.DataSource as DataView)[pos]["stt_rec"].ToString();
                        // Adds 1 to undo the removed row 0. For example, grid position 0 maps to
                        // iRow 1.
                        iRow = pos + 1;
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        UpdateTonKho("2");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
