/*
 * Drives the toolbar actions of a voucher form whose data lives in StartUpTrans.DsTrans:
 * navigation, cancel, delete, print, copy and adding detail rows. Table 0 holds one header row per
 * voucher, and tables 1 and 2 hold child rows linked to it by stt_rec. iRow is an index into table
 * 0's Rows. Each action resets the RowFilter of all three default views to one stt_rec, so code
 * that reads DefaultView[0] gets the current header. OnCopy saves a snapshot in DsVitual and the
 * prior index in iOldRow, and CancelEdit uses them to restore or return. currActionTask records
 * which action is under way.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using static DalnoLio.Sys;
using SmcbnvLib.Components;
using Smdmdoc;
using SmDefine;
using SmErrorLib;
using LandeVia;
using SmVcLib4;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;

namespace AccountsPayableVoucher
{
    public partial class CollectionVoucherForm : FormTrans, IComponentConnector
    {
        /// <summary>
        /// Moves the summed thu_ho and thu_ho_nt of the current voucher's is_tlphi lines in table 1
        /// onto a single row of table 2, and zeroes that pair on every other visible table 2 row.
        /// It does nothing outside edit mode, unless StartUp.M_THU_HO_NCT is "1", or when the
        /// filtered table 2 is empty.
        /// </summary>
        public void NotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsEditMode) return;
            if (StartUp.M_THU_HO_NCT != "1") return;
            if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count == 0) return;

            // Table 0's view is filtered to one voucher, so row 0 of that view is the current
            // header.
            string _rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();

            // The table 2 row with the largest t_tt_nt receives the totals. OrderByDescending is
            // stable, so on a tie the earlier row in view order wins. Example: rows with t_tt_nt
            // 500, 1200 and 800 pick the 1200 row.
            DataRowView _dr = StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>().OrderByDescending(x => x["t_tt_nt"]).FirstOrDefault();
            if (_dr == null) return;

            // Reads table 1's Rows rather than its view, so Deleted and Detached rows are skipped
            // explicitly, because reading a field of a deleted row throws. Only one stt_rec passes
            // the filter, so there is at most one group and matrx2 is empty when no line
            // qualifies. Example: is_tlphi lines with thu_ho 100 and 50 give matrx2 = [[150, sum
            // of thu_ho_nt]].
            decimal[][] matrx2 = StartUpTrans.DsTrans.Tables[1].Rows.Cast<DataRow>()
                .Where(x => x.RowState != DataRowState.Deleted &&
                            x.RowState != DataRowState.Detached &&
                            Sys.Data.ToBool(x["is_tlphi"]) &&
                            x["stt_rec"].ToString().Trim() == _rec)
                .GroupBy(x => x["stt_rec"])
                .Select(x => new[] { x.Sum(y => y["thu_ho"].ToDec()), x.Sum(y => y["thu_ho_nt"].ToDec()) })
                .ToArray();
            // These stay zero when nothing qualifies, so then every visible table 2 row is
            // cleared.
            decimal thu_ho = 0;
            decimal thu_ho_nt = 0;
            if (matrx2.Length > 0)
            {
                thu_ho = matrx2[0][0];
                thu_ho_nt = matrx2[0][1];
            }

            for (int i = 0; i < StartUpTrans.DsTrans.Tables[2].DefaultView.Count; i++)
            {
                DataRowView dr1 = StartUpTrans.DsTrans.Tables[2].DefaultView[i];
                if (dr1 == _dr)
                {
                    dr1["thu_ho"] = thu_ho;
                    dr1["thu_ho_nt"] = thu_ho_nt;
                }
                else
                    dr1["thu_ho"] = dr1["thu_ho_nt"] = 0;
                // AcceptChanges returns the row to Unchanged, so these computed values are not
                // tracked as pending edits.
                dr1.Row.AcceptChanges();
            }
            // The two thu_ho columns in VatGrid are editable only while the voucher has at least
            // one is_tlphi line.
            if (matrx2.Length == 0)
            {
                VatGrid.FieldLayouts[0].Fields["thu_ho"].Settings.AllowEdit = false;
                VatGrid.FieldLayouts[0].Fields["thu_ho_nt"].Settings.AllowEdit = false;
            }
            else
            {
                VatGrid.FieldLayouts[0].Fields["thu_ho"].Settings.AllowEdit = true;
                VatGrid.FieldLayouts[0].Fields["thu_ho_nt"].Settings.AllowEdit = true;
            }

        }
        /// <summary>
        /// Applies only when IsUseDvtSlGia is 1. The gia column is collapsed, with a maximum width
        /// of 0, when the currency box holds StartupBase.M_MA_NT0, and is shown at up to 130
        /// otherwise.
        /// </summary>
        private void SetVisibleDvtSlGia()
        {
            if (IsUseDvtSlGia != 1) return;
            if (CurrencyCodeBox.Text == StartupBase.M_MA_NT0)
            {
                GoodsGrid.FieldLayouts[0].Fields["gia"].Visibility = Visibility.Collapsed;
                GoodsGrid.FieldLayouts[0].Fields["gia"].Settings.CellMaxWidth = 0;
            }
            else
            {
                GoodsGrid.FieldLayouts[0].Fields["gia"].Visibility = Visibility.Visible;
                GoodsGrid.FieldLayouts[0].Fields["gia"].Settings.CellMaxWidth = 130;
            }
        }
        /// <summary>
        /// Any change to the bound list re-evaluates field visibility through
        /// SetStatusVisibleField.
        /// </summary>
        private void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            SetStatusVisibleField();
        }
        private void MoveToPrevious()
        {
            // The lower bound is 1, so stepping back stops at index 1 and never reaches index 0.
            // This matches MoveToFirst.
            if (iRow > 1)
            {
                iRow--;
                // All three views are filtered to the header at the new iRow. The DefaultView[0]
                // reads below depend on this filter already being in place.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";

                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // The flag is true when the voucher's ma_nt equals the base currency code
                // StartupBase.M_MA_NT0.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

                // Totals are refreshed for the tab that is open: UpdateTotalHT for tab 0,
                // UpdateTotalThue for any other tab.
                if (TabInfo.SelectedIndex == 0)
                    UpdateTotalHT();
                else
                    UpdateTotalThue();
            }
        }

        private void MoveToNext()
        {
            // Stops at the last index, Count - 1; at the end of the table the call does nothing.
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";

                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

                if(TabInfo.SelectedIndex==0)
                    UpdateTotalHT();
                else
                    UpdateTotalThue();
            }
        }
        private void MoveToFirst()
        {
            // Expects at least one header row. Example: with 5 rows iRow becomes 1, with 1 row it
            // becomes 0. Unlike Previous and Next, neither First nor Last refreshes the totals.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
                iRow = 1;
            else
                iRow = 0;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
        }

        private void MoveToLast()
        {
            // The last index is Count - 1, so a 3-row table gives iRow 2.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
        }

        private void CancelEdit()
        {
            // Edit mode is switched off first. LoadDataDu13 still runs at the end even when
            // DsVitual is null or table 0 is empty, in which case nothing is restored.
            IsInEditMode.Value = false;
            if (DsVitual != null && StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
            {
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        currActionTask = ActionTask.View;
                        // The edited voucher's stt_rec is captured before the views are pointed at
                        // Rows[0], because after that DefaultView[0] no longer shows it.
                        string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                        if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                        {
                            // Select searches the whole table, so every child row of the edited
                            // voucher is removed, including rows added during the edit.
                            DataRow[] detailRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                            foreach (DataRow removeRow in detailRows)
                            {
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove(removeRow);
                            }
                        }

                        if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                        {
                            DataRow[] detailRows = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + stt_rec + "'");
                            foreach (DataRow removeRow in detailRows)
                            {
                                StartUpTrans.DsTrans.Tables[2].Rows.Remove(removeRow);
                            }
                        }
                        // Replaces the edited header with a copy of DsVitual's first header row at
                        // the same index, so iRow still points at this voucher. This assumes
                        // DsVitual.Tables[0].Rows[0] holds the pre-edit header.
                        StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                        DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                        newRow.ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                        StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newRow, iRow);
                        StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                        StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                        // Puts back the snapshot's child rows after the edited ones were removed
                        // above.
                        StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                        StartUpTrans.DsTrans.Tables[2].Merge(DsVitual.Tables[2]);
                        string doc_ids = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                        // Dmdoc.Clean receives the stt_rec and the doc_ids of the restored header.
                        Dmdoc.Clean(stt_rec, doc_ids);
                        break;
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        // A new or copied voucher that already has a stt_rec is removed by
                        // DeleteVoucherRecords(0). DeleteVoucher passes 1 for luu_tbl_xoa instead.
                        if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                            DeleteVoucherRecords(0);
                        if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                        {
                            // iOldRow is the index OnCopy saved, so the form returns to the
                            // voucher that was shown before the copy or add.
                            iRow = iOldRow;
                            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                        }

                        // StartUp.DsImpInv is cleared only when cancelling an add or copy.
                        StartUp.DsImpInv.Clear();
                        break;
                }
            }
            LoadDataDu13();
        }
        private void DeleteVoucher()
        {
            // Nothing happens when the current header has a blank stt_rec. Otherwise the delete is
            // logged with WritePhLog before the rows are removed.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            WritePhLog(ActionTask.Delete, "V_Xoa");
            DeleteVoucherRecords(1);
        }

        private void DeleteVoucherRecords(int luu_tbl_xoa)
        {
            // currActionTask is Delete while the rows are removed and is set back to View
            // afterwards, even when an exception was caught and logged.
            currActionTask = ActionTask.Delete;
            try
            {
                // stt_rec is read before the filters change, because the views are moved to
                // Rows[0] next.
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUp.DeleteVoucher(stt_rec, luu_tbl_xoa);
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"] + "'";
                // RemoveAt takes the header out of the collection outright instead of marking it
                // Deleted, so the DataSet keeps no pending delete for it.
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] detailRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow removeRow in detailRows)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(removeRow);
                    }
                }
                if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                {
                    DataRow[] detailRows = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow removeRow in detailRows)
                    {
                        StartUpTrans.DsTrans.Tables[2].Rows.Remove(removeRow);
                    }
                }
                // When no header remains, the filters set above stay as they are.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Keeps iRow in range after the removal. Example: 4 rows, deleting iRow 3
                    // leaves 3 rows, and 3 > 2 gives iRow 2. Otherwise iRow now points at the row
                    // that followed the deleted one.
                    iRow = (iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) ? (iRow - 1) : iRow;
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            currActionTask = ActionTask.View;
        }

        private void Print()
        {
            try
            {
                // Focus moves to the goods tab before StartUp.In runs. Errors are logged, not
                // rethrown.
                GoodsTabItem.Focus();
                StartUp.In();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Copy()
        {
            // Copying needs a saved voucher and a dialog result of true. comNhacviec.OnCopy runs
            // even if OnCopy returns early.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            FrmAPCTPN2Copy xf = new FrmAPCTPN2Copy();
            if (xf.ShowDialog() != true) return;
            OnCopy();
            comNhacviec.OnCopy();
        }

        private void OnCopy()
        {
            // currActionTask is already Copy when NewTrans returns an empty key and the method
            // stops.
            currActionTask = ActionTask.Copy;
            var newTrans = DataProvider.NewTrans(StartupBase.Ma_ct, StartUpTrans.Ws_Id);
            if (string.IsNullOrEmpty(newTrans)) return;
            // DsVitual snapshots the whole DataSet before any copied rows are added.
            DsVitual = StartUpTrans.DsTrans.Copy();
            DataRow drCopy = StartUpTrans.DsTrans.Tables[0].NewRow();
            // Copies the header at iRow, then overrides its key and its dates with the static
            // FrmAPCTPN2Copy.ngay_ct picked in the dialog.
            drCopy.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
            drCopy["stt_rec"] = newTrans;
            drCopy["ngay_ct"] = FrmAPCTPN2Copy.ngay_ct;
            drCopy["ngay_lct"] = FrmAPCTPN2Copy.ngay_ct;
            // ma_qs is recomputed from the new date, the user and the old ma_qs. so_ct comes from
            // Soct.GetNext only when ma_qs is non-blank, and is blank otherwise.
            drCopy["ma_qs"] = GetDMQS(Convert.ToDateTime(drCopy["ngay_ct"]), StartUpTrans.M_User_Id, drCopy["ma_qs"].ToString().Trim());
            drCopy["so_ct"] = (drCopy["ma_qs"].ToString().Trim() != "") ? Soct.GetNext(FrmAPCTPN2Copy.ngay_ct, drCopy["ma_qs"].ToString()) : "";
            drCopy["so_cttmp"] = drCopy["so_ct"];
            // so_ct_tt, doc_ids, doc_files and the nhac_viec fields are reset, so the copy does
            // not carry them over.
            drCopy["so_ct_tt"] = "";
            drCopy["doc_ids"] = "";
            drCopy["doc_files"] = "";
            drCopy["co_nhac_viec"] = 0;
            drCopy["noi_dung_nhac_viec"] = "";
            drCopy["ngay_nhac_viec"] = DBNull.Value;
            StartUpTrans.DsTrans.Tables[0].Rows.Add(drCopy);
            // ghi dl ct
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                // ToTable copies the visible lines of the source voucher into a separate table, so
                // the changes below leave the originals untouched.
                DataTable table = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
                foreach (DataRow row in table.Rows)
                {
                    row["stt_rec"] = newTrans;
                    var loai_hd = row["loai_hd"].ToString().Trim();
                    // A line whose loai_hd is not "0" is reset to "0", its listed fields are
                    // blanked, and its tax amounts are zeroed. Example: tien 1000, thue 100, tt
                    // 1100 becomes thue 0 and tt 1000.
                    if (loai_hd != "0")
                    {
                        row["loai_hd"] = "0";
                        row["ma_ms"] = "";
                        row["so_ct0"] = "";
                        row["ngay_ct0"] = DBNull.Value;
                        row["ma_kh_t"] = "";
                        row["ten_kh_t"] = "";
                        row["mst_t"] = "";
                        row["tk_thue_i"] = "";
                        row["ghi_chu_t"] = "";
                        row["ma_thue_i"] = "";
                        row["thue_suat"] = 0;
                        row["thue_nt"] = 0;
                        row["thue"] = 0;
                        row["tt_nt"] = row["tien_nt"];
                        row["tt"] = row["tien"];
                        row["kh_mau_hd"] = "";
                        row["so_seri0"] = "";
                        row["mst_t"] = "";
                        row["dia_chi_t"] = "";
                        row["ten_vt_t"] = "";
                    }
                }
                // The merge adds the rows under the new stt_rec. Source columns that table 1 lacks
                // are ignored.
                StartUpTrans.DsTrans.Tables[1].Merge(table, true, MissingSchemaAction.Ignore);
            }
            if (StartUpTrans.DsTrans.Tables[2].DefaultView.Count > 0)
            {
                // Table 2 rows are duplicated unchanged apart from stt_rec. DefaultView[0] here is
                // still the source voucher, because the filters move only afterwards.
                DataRow[] rows = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"] + "'");
                foreach (DataRow r in rows)
                {
                    DataRow newr = StartUpTrans.DsTrans.Tables[2].NewRow();
                    newr.ItemArray = r.ItemArray;
                    newr["stt_rec"] = newTrans;
                    StartUpTrans.DsTrans.Tables[2].Rows.Add(newr);
                }
            }
            // The new header was appended last, so iRow becomes Count - 1, and the source index is
            // kept for CancelEdit.
            iOldRow = iRow;
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newTrans + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newTrans + "'";
            StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newTrans + "'";
            IsInEditMode.Value = true;
            // The customer name is editable when M_ong_ba is "1" or doi_tac_dmkh is blank.
            CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
            SetStatusVisibleField();
            // Focus is queued at Background priority, so it runs after higher-priority dispatcher
            // work such as rendering.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                txtMa_kh.IsFocus = true; // AutocompleteTextBox
            }));
        }
        /// <summary>
        /// Appends a table 1 row to the current voucher. Its stt_rec0 is one above the largest
        /// non-deleted stt_rec0 of this voucher across tables 1 and 2.
        /// </summary>
        private void NewRowCt()
        {
            DataRow dr = StartUpTrans.DsTrans.Tables[1].NewRow();
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            dr["stt_rec"] = stt_rec;
            int iMax = 0;
            int iMax1 = 0;
            int iMax2 = 0;
            if (GoodsGrid.Records.Count > 0)
            {
                // Max compares stt_rec0 as strings, so it gives the numerically largest value only
                // when all values share one width. On an empty sequence it returns null.
                object max = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec)
                    .Max(x => x.Field<string>("stt_rec0"));
                // TryParse leaves 0 when the value is not numeric.
                if (max != null) int.TryParse(max.ToString(), out iMax1);
            }
            if (VatGrid.Records.Count > 0)
            {
                object max = StartUpTrans.DsTrans.Tables[2].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec)
                    .Max(x => x.Field<string>("stt_rec0"));
                if (max != null) int.TryParse(max.ToString(), out iMax2);
            }
            // Example: iMax1 3 and iMax2 5 give iMax 6, formatted with Var.M_FORMAT_STT_REC0.
            iMax = iMax1 >= iMax2 ? iMax1 : iMax2;
            iMax++;
            dr["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, iMax);
            dr["loai_hd"] = 0;
            dr["tien_nt"] = 0;
            dr["ma_ms"] = "";
            dr["tien"] = 0;
            dr["thue_nt"] = 0;
            dr["thue"] = 0;
            dr["is_tlphi"] = false;
            dr["cp_khl_yn"] = 0;
            int count = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
            // dien_giaii is taken from the last visible table 1 line, or from the header's
            // dien_giai when the voucher has no lines yet.
            if (count > 0) dr["dien_giaii"] = StartUpTrans.DsTrans.Tables[1].DefaultView[count - 1].Row["dien_giaii"];
            else dr["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
            // Free-code fields are carried from the view into the new row before it is added to
            // the table.
            FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, dr, 1);
            StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);
        }
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            // Always returns true after appending a row.
            NewRowCt();
            return true;
        }
    }
}
