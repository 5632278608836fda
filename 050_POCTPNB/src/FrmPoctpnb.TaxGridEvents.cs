/*
 * Keeps the tax-invoice detail grid GrdCtgt in line with the voucher. The header row is
 * Tables[0].DefaultView[0] and the tax rows are in Tables[2]. UpdateTien_hang_tinh_thue picks a
 * payable total from the header by the row's loai_hd. It subtracts what other matching rows
 * already carry and writes the remainder into the given row. The key handlers add, copy and delete
 * grid rows; after a delete they recompute the header tax totals and call Sum_ALL. Two checkbox
 * handlers update column visibility, the rate, or the header flag cp_thue_ck.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using System.Collections.Generic;
using SmDefine;
using SmErrorLib;
using SmVcLib4;
using ZalsaNex;
using DalnoLio;
using static DalnoLio.Sys;

namespace POCTPNB
{
    public partial class FrmPoctpnb : FormTrans
    {
        #region Sự kiện form
        /// <summary>
        /// Needs at least one row in Tables[0].DefaultView and a non-null loai_hd cell, since both
        /// are read without checks. Unlike the other rows it counts, rec itself is updated in
        /// place.
        /// </summary>
        private void UpdateTien_hang_tinh_thue(DataRecord rec)
        {
            var drvCurr = rec.DataItem as DataRowView;
            var drvCt = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = drvCt["stt_rec"].ToString().Trim();

            // Header totals; Data.ToDec turns each column value into a decimal before any
            // arithmetic.
            decimal t_tien0 = Data.ToDec(drvCt["t_tien0"]);
            decimal t_tien_nt0 = Data.ToDec(drvCt["t_tien_nt0"]);
            decimal t_tien1 = Data.ToDec(drvCt["t_tien1"]);
            decimal t_tien_nt1 = Data.ToDec(drvCt["t_tien_nt1"]);
            decimal t_ck = Data.ToDec(drvCt["t_ck"]);
            decimal t_ck_nt = Data.ToDec(drvCt["t_ck_nt"]);
            decimal t_nk = Data.ToDec(drvCt["t_nk"]);
            decimal t_nk_nt = Data.ToDec(drvCt["t_nk_nt"]);
            decimal t_db = Data.ToDec(drvCt["t_db"]);
            decimal t_db_nt = Data.ToDec(drvCt["t_db_nt"]);
            decimal t_cp = Data.ToDec(drvCt["t_cp"]);//Phương pháp chỉ có thuế GTGT
            decimal t_pthq_nt = Data.ToDec(drvCt["t_pthq_nt"]);
            decimal t_pthq = Data.ToDec(drvCt["t_pthq"]);
            decimal t_thue_bvmt = Data.ToDec(drvCt["t_thue_bvmt"]);

            // These start at zero, so a loai_hd other than "1", "2" or "3" leaves the payable
            // amount at 0 and the row gets minus the other rows' sum.
            decimal tien_cn_nt = 0;
            decimal tien_cn = 0;
            decimal tien_cn_Thue_Kh_Goc = 0;
            decimal tien_cn_nt_Thue_Kh_Goc = 0;

            string loai_hd = rec.Cells["loai_hd"].Value.ToString().Trim();
            string ma_kh_ph = txtMa_kh.Text.Trim();
            string ma_kh_pthq = txtMa_kh_pthq.Text.Trim();

            string ma_kh_gt = drvCurr["ma_kh"].ToString().Trim();//Khách hàng chi tiết

            switch (loai_hd)
            {
                case "1"://Phương pháp khấu trừ thuế
                    {
                        // Default for "1" is goods minus discount plus t_pthq. With t_tien0=1000,
                        // t_ck=100 and t_pthq=50 this gives 950.
                        tien_cn_nt = t_tien_nt0 - t_ck_nt + t_pthq_nt;
                        tien_cn = t_tien0 - t_ck + t_pthq;

                        // The amount is split only when both customer codes are filled and the
                        // t_pthq customer differs from the voucher's. A row for the voucher's
                        // customer then gets 900 in the example above, and a row for the t_pthq
                        // customer gets 50. A row for any other customer keeps 950.
                        if (!(ma_kh_pthq == "" || ma_kh_gt == "") && ma_kh_pthq != ma_kh_ph)
                        {
                            if (ma_kh_gt == ma_kh_ph)
                            {
                                tien_cn_nt = t_tien_nt0 - t_ck_nt;
                                tien_cn = t_tien0 - t_ck;
                            }
                            if (ma_kh_gt == ma_kh_pthq)
                            {
                                tien_cn_nt = t_pthq_nt;
                                tien_cn = t_pthq;
                            }
                        }

                        // The *_Thue_Kh_Goc totals keep the plain goods amount without discount or
                        // split. They are written to the row's tien_cn columns further down.
                        tien_cn_nt_Thue_Kh_Goc = t_tien_nt0;
                        tien_cn_Thue_Kh_Goc = t_tien0;
                        break;
                    }
                case "2"://Phương pháp trực tiếp thuế
                    {
                        // For "2" the foreign-currency sum leaves out t_thue_bvmt, while the
                        // base-currency sum adds it.
                        tien_cn_nt = t_tien_nt1 + t_nk_nt + t_db_nt;
                        tien_cn = t_tien1 + t_nk + t_db + t_thue_bvmt;
                        break;
                    }
                case "3"://Phương pháp chỉ có thuế
                    {
                        // For "3" only t_cp counts, in base currency; the foreign amount stays 0.
                        tien_cn_nt = 0;
                        tien_cn = t_cp;
                        tien_cn_nt_Thue_Kh_Goc = 0;
                        tien_cn_Thue_Kh_Goc = t_cp;
                        break;
                    }
            }


            // Sums t_tien_nt and t_tien over the other rows in Tables[2]'s view, so its RowFilter
            // applies. Each counted row has the same stt_rec and loai_hd. Since every row kept
            // shares one stt_rec, GroupBy yields at most one group, read as x_t_thue[0].
            var x_t_thue = StartUpTrans.DsTrans.Tables[2].DefaultView
                                .Cast<DataRowView>()
                                .Where(b =>
                                {
                                    // Compares references, so only the record being edited is left
                                    // out.
                                    if (b == drvCurr) //bỏ rec hiện tại
                                        return false;
                                    if (b["stt_rec"].ToString().Trim() != stt_rec || b["loai_hd"].ToString().Trim() != loai_hd)
                                        return false;

                                    string ma_kh = b["ma_kh"].ToString().Trim();
                                    // Repeats the split test from case "1", so only rows on the
                                    // same side of the split are subtracted. When the row's
                                    // customer matches neither code, every row is counted.
                                    if (!(ma_kh_pthq == "" || ma_kh_gt == "") && ma_kh_pthq != ma_kh_ph)
                                    {
                                        if (ma_kh_gt == ma_kh_ph)
                                            return ma_kh == ma_kh_ph;
                                        if (ma_kh_gt == ma_kh_pthq)
                                            return ma_kh == ma_kh_pthq;
                                    }
                                    return true;
                                })
                                .GroupBy(c => c["stt_rec"].ToString().Trim())

                                .Select(x => new { SumTNT = x.Sum(d => Data.ToDec(d["t_tien_nt"])), SumTVND = x.Sum(d => Data.ToDec(d["t_tien"])) })
                                .ToArray();


            decimal x_t_tien_nt_UpDate = 0;
            decimal x_t_tien_UpDate = 0;

            // No other rows means both sums stay 0, and this row takes the whole payable amount.
            if (x_t_thue.Length > 0)
            {
                x_t_tien_UpDate = LorlaNor.SysFunc.Round(x_t_thue[0].SumTVND, StartUpTrans.M_ROUND);
                x_t_tien_nt_UpDate = LorlaNor.SysFunc.Round(x_t_thue[0].SumTNT, StartUpTrans.M_ROUND_NT);
            }

            // Remainder after the other rows: 950 payable minus 300 already on other rows leaves
            // 650. It is rounded with M_ROUND_NT, or M_ROUND for base currency.
            x_t_tien_nt_UpDate = LorlaNor.SysFunc.Round(tien_cn_nt - x_t_tien_nt_UpDate, StartUpTrans.M_ROUND_NT);
            x_t_tien_UpDate = LorlaNor.SysFunc.Round(tien_cn - x_t_tien_UpDate, StartUpTrans.M_ROUND);

            // In base currency M_MA_NT0, the foreign amount simply mirrors the base amount.
            if (cbMa_nt.Text == Option.M_MA_NT0) x_t_tien_nt_UpDate = x_t_tien_UpDate;

            // For "2" the foreign amount is not written here; case "2" below sets it.
            if (loai_hd != "2")
                rec.Cells["t_tien_nt"].Value = x_t_tien_nt_UpDate;
            rec.Cells["t_tien"].Value = x_t_tien_UpDate;

            switch (loai_hd)
            {
                case "1"://Phương pháp khấu trừ thuế
                    {
                        // Case "1" stores the unsplit goods totals in tien_cn, not the remainder.
                        rec.Cells["tien_cn_nt"].Value = tien_cn_nt_Thue_Kh_Goc;
                        rec.Cells["tien_cn"].Value = tien_cn_Thue_Kh_Goc;
                        break;
                    }
                case "2"://Phương pháp trực tiếp thuế
                    {
                        // For "2" the foreign columns are zeroed unless the currency is the base
                        // one. tien_cn becomes the row's t_tien plus t_thue, so the t_thue cell
                        // must not be null.
                        if (cbMa_nt.Text.Equals(Option.M_MA_NT0))
                            rec.Cells["t_tien_nt"].Value = rec.Cells["t_tien"].Value;
                        else
                            rec.Cells["t_tien_nt"].Value = 0;
                        rec.Cells["t_thue_nt"].Value = 0;
                        rec.Cells["tien_cn_nt"].Value = 0;
                        rec.Cells["tien_cn"].Value = Data.ToDec(rec.Cells["t_tien"].Value.ToString()) + Data.ToDec(rec.Cells["t_thue"].Value.ToString());
                        break;
                    }
                case "3"://Phương pháp chỉ có thuế
                    {
                        // For "3" tien_cn adds the row's own amount and tax, in each currency.
                        rec.Cells["tien_cn_nt"].Value = Data.ToDec(rec.Cells["t_tien_nt"].Value.ToString()) + Data.ToDec(rec.Cells["t_thue_nt"].Value.ToString());
                        rec.Cells["tien_cn"].Value = Data.ToDec(rec.Cells["t_tien"].Value.ToString()) + Data.ToDec(rec.Cells["t_thue"].Value.ToString());
                        break;
                    }
            }
        }

        #endregion

        #region Sự kiện lưới ctgt

        /// <summary>
        /// Moves focus to the toolbar button named btnSave at Background priority, so it runs after
        /// the grid has finished handling the deletion.
        /// </summary>
        private void GrdCtgt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                var b = (Toolbar.FindName("btnSave") as ToolBarButton);
                b.Focus();
            }));
        }

        private void GrdCtgt_PreviewKeyUp(object sender, KeyEventArgs e)
        {

            // Keys are ignored unless the form is in edit mode.
            if (!IsInEditMode.Value)
                return;

            switch (e.Key)
            {
                case Key.F4:
                    var rec = (GrdCtgt.ActiveRecord as DataRecord);
                    // F4 does nothing unless the active record has a non-empty so_ct0.
                    if (!(rec != null && rec.Cells["so_ct0"].Value != null) || (rec.Cells["so_ct0"].Value).ToString() == "")
                        break;

                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            {
                                // Plain F4 appends a row, makes it active and puts the cursor on
                                // loai_hd.
                                NewRowCtGt();
                                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                                GrdCtgt.ActiveCell = (GrdCtgt.ActiveRecord as DataRecord).Cells["loai_hd"];
                                break;
                            }
                        case ModifierKeys.Control:
                            {

                                // Ctrl+F4 inserts a new row when nothing is selected; otherwise it
                                // copies the selected records.
                                var rs = GrdCtgt.GetSelectedRecords().Cast<DataRecord>().ToArray();

                                if (rs.Length == 0)
                                    InsertRecord(() => { NewRowCtGt(); }, GrdCtgt, "loai_hd");
                                else
                                    CopyMultiRecord(rs, GrdCtgt, "loai_hd");

                                break;
                            }
                    }
                    break;

                case Key.F8:
                    // F8 asks about the current row or about the selected rows; answering No stops
                    // here.
                    var rss = GrdCtgt.GetSelectedRecords();

                    if (rss.Length == 0)
                    {
                        if (ExMessageBox.Show(590, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    }
                    else
                    {
                        if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    }

                    // The active record is the target; if there is none, the first selected record
                    // is used.
                    var r = GrdCtgt.ActiveRecord as DataRecord;
                    if (r == null && rss.Length != 0)
                        r = rss[0] as DataRecord;

                    if (r != null)
                    {
                        int nextIndex = 0;
                        int index_field = 0;
                        var activeCell = GrdCtgt.ActiveCell;

                        // Deleting the only remaining row first adds a new empty one through
                        // GrdCtgt_AddNewRecord, so the grid is not left empty.
                        if (r.Index == 0)
                        { if (GrdCtgt.Records.Count == 1) GrdCtgt_AddNewRecord(null, null); }
                        else if (r.Index == GrdCtgt.Records.Count - 1)
                            nextIndex = r.Index - 1;

                        index_field = GrdCtgt.ActiveCell == null ? 0 : GrdCtgt.ActiveCell.Field.Index;

                        // Pending cell edits are thrown away before any row is removed. A field
                        // index below zero ends the handler after that without deleting.
                        GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (index_field < 0)
                            break;

                        // Each row is taken from its record's own data item, whatever the view's
                        // order.
                        if (rss.Length == 0)
                            StartUpTrans.DsTrans.Tables[2].Rows.Remove((r.DataItem as DataRowView).Row);
                        else
                        {
                            foreach (DataRecord re in rss)
                                StartUpTrans.DsTrans.Tables[2].Rows.Remove((re.DataItem as DataRowView).Row);
                        }

                        // AcceptChanges on the table also marks every other pending Added or
                        // Modified row as unchanged.
                        StartUpTrans.DsTrans.Tables[2].AcceptChanges();

                        // After a delete the last record becomes active, if any are left.
                        if (GrdCtgt.Records.Count > 0)
                            GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                        // Header tax totals are rebuilt from the rows left in Tables[2], limited
                        // by the view's RowFilter, before Sum_ALL recomputes the rest.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = StartUpTrans.DsTrans.Tables[2].Compute("sum(t_thue_nt)", StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = StartUpTrans.DsTrans.Tables[2].Compute("sum(t_thue)", StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter);
                        Sum_ALL();
                    }
                    break;
            }
        }

        /// <summary>
        /// Works only in edit mode. It reads key state from Keyboard rather than e.Key, so Ctrl can
        /// be held with either hand.
        /// </summary>
        private void GrdCtgt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;

            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl+N appends a row and makes it active, without moving the active cell.
                NewRowCtGt();
                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
            }
            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl+Tab commits the cell edit and focuses the save button. Handled stops Tab
                // from also moving focus inside the grid.
                GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
                e.Handled = true;
            }
        }
        #endregion

        #region Xự kiện bắt buộc

        private void ChkSuaTien_Click(object sender, RoutedEventArgs e)
        {
            // Column visibility follows the checkbox state. The rate is recalculated only on
            // uncheck and only when the sender's type name is exactly CheckBox.
            IsVisibilityFieldsXamDataGridBySua_Tien();
            if (ChkSuaTien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
                TyGiaValueChange();
        }

        private void ChkChiPhiCoThue_Click(object sender, RoutedEventArgs e)
        {
            // The header flag cp_thue_ck is set to 1 or 0 only while adding, editing or viewing;
            // in any other task state the click changes nothing.
            if (currActionTask.Equals(ActionTask.Add) || currActionTask.Equals(ActionTask.Edit) || currActionTask.Equals(ActionTask.View))
            {
                if ((sender as CheckBox).IsChecked == true)
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["cp_thue_ck"] = 1;
                else
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["cp_thue_ck"] = 0;
            }

        }
        #endregion
    }
}
