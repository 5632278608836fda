// Written for 587_SOCTPN4: the FrmSOCTPN4 members that its other partials and its hand-built InitializeComponent
// (FrmSOCTPN4.InitializeComponent.cs) call but no piece of this part holds, taken from the same voucher's family twin
// 532_INSOCTPN4 (FrmINSOCTPN4.PromotionAndVat.cs / FrmINSOCTPN4_Calc.cs) on the v3 libraries (JalroTra / SmVoucherLib).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace SOCTPN4
{
    public partial class FrmSOCTPN4 : FormTrans
    {
        private void UpdateTienThue(DataRecord rec)
        {
            #region VAT
            // Header fields come from the first row of the header view, so this assumes the
            // document header is loaded before any line is recalculated.
            var dv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            int thue_ck0 = ParseInt(dv["thue_ck0"], 0);
            var thue_suati = Sys.Data.ToDec(rec.Cells["thue_suati"].Value);
            var tien_nt2 = Sys.Data.ToDec(rec.Cells["tien_nt2"].Value);
            var tien2 = Sys.Data.ToDec(rec.Cells["tien2"].Value);
            var ck_nt = Sys.Data.ToDec(rec.Cells["ck_nt"].Value);
            var ck = Sys.Data.ToDec(rec.Cells["ck"].Value);
            int sua_thue = ParseInt(dv["sua_thue"], 0);
            decimal tien_nttru = tien_nt2 - ck_nt;
            decimal tiendtru = tien2 - ck;
            decimal thue_nt = 0, thue = 0;
            // Tax is recomputed only while manual tax editing is off. When sua_thue is nonzero,
            // the user's thue_nt and thue are left as typed, but the header totals below are still
            // refreshed.
            if (sua_thue == 0)
            {
                // thue_ck0 = 1 taxes the amount before discount; any other value taxes it after
                // discount. For example, with tien2 1,000,000, ck 100,000 and rate 10, tax is
                // 100,000 in the first case and 90,000 in the second.
                if (thue_ck0 == 1)
                {
                    thue_nt = SysFunc.Round(tien_nt2 * thue_suati / 100, StartUpTrans.M_ROUND_NT);
                    thue = SysFunc.Round(tien2 * thue_suati / 100, StartUpTrans.M_ROUND);
                }
                else
                {
                    thue_nt = SysFunc.Round(tien_nttru * thue_suati / 100, StartUpTrans.M_ROUND_NT);
                    thue = SysFunc.Round(tiendtru * thue_suati / 100, StartUpTrans.M_ROUND);
                }
                // When the document currency is the base currency, the base tax is copied from the
                // foreign-currency figure. This keeps the two columns identical even if M_ROUND
                // and M_ROUND_NT differ.
                if (dv["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim())) thue = thue_nt;
                rec.Cells["thue_nt"].Value = thue_nt;
                rec.Cells["thue"].Value = thue;
            }

            #endregion VAT
            // This runs whether or not the line tax was recomputed, so header totals also follow
            // manual tax edits.
            UpdateTongThue();
        }
        /// <summary>
        /// Writes the sums of all detail lines into header row iRow. It must run after any line tax
        /// change, or t_thue and t_thue_nt go stale.
        /// </summary>
        private void UpdateTongThue()
        {
            decimal thue_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue_nt", 0);
            decimal thue = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue", 0);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = thue_nt;
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = thue;
        }
        private void ChkSuaTienThue_Unchecked(object sender, RoutedEventArgs e)
        {
            // Outside edit mode the checkbox change is ignored, so viewing a document never
            // rewrites its tax.
            if (!(IsEditMode))
                return;
            // Turning manual tax off reuses the tax-before-discount click handler with null
            // arguments to recompute the lines.
            ChkTinhThueTruocCK_Click(null, null);
        }

        /// <summary>
        /// Unlike CalTax, this writes the per-rate totals onto every matching detail row in dt, not
        /// onto the header. It loops over the header rows of the current transaction.
        /// </summary>
        public static void CalTax2(DataTable dt)
        {
            AddColumnTax(dt);
            // The columns are already added when the option is off, so callers can bind to them
            // either way.
            if (!StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim().Equals("1")) return;
            foreach (DataRow dr in StartUpTrans.DsTrans.Tables[0].Rows)
            {
                var stt_rec = dr["stt_rec"].ToString();
                // Header rows without a key are skipped, so blank stt_rec values never group
                // unrelated lines.
                if (string.IsNullOrEmpty(stt_rec)) continue;
                // The query is deferred and runs again in the second loop. It returns the same
                // rows because only total and code columns are written in between.
                var fitlerRow = from x in dt.AsEnumerable()
                                where x["stt_rec"].ToString().Equals(stt_rec) && x["ma_loai"].ToString().Trim() != "90"
                                select x;
                decimal ck, ck_nt, total_thue0, total_thue5, total_thue8, total_thue10, total_thuefree,
                    total_thue0_nt, total_thue5_nt, total_thue8_nt, total_thue10_nt, total_thuefree_nt;
                decimal total_tien_hang0, total_tien_hang5, total_tien_hang8, total_tien_hang10, total_tien_hangfree,
                    total_tien_hang0_nt, total_tien_hang5_nt, total_tien_hang8_nt, total_tien_hang10_nt, total_tien_hangfree_nt;

                decimal total_thanh_toan0, total_thanh_toan5, total_thanh_toan8, total_thanh_toan10, total_thanh_toanfree,
                    total_thanh_toan0_nt, total_thanh_toan5_nt, total_thanh_toan8_nt, total_thanh_toan10_nt, total_thanh_toanfree_nt;
                string ma_thue0, ma_thue5, ma_thue8, ma_thue10, ma_thuefree;
                total_thuefree = total_thue0 = total_thue5 = total_thue8 = total_thue10 =
                total_thuefree_nt = total_thue0_nt = total_thue5_nt = total_thue8_nt = total_thue10_nt =
                total_tien_hangfree = total_tien_hang0 = total_tien_hang5 = total_tien_hang8 = total_tien_hang10 =
                total_tien_hangfree_nt = total_tien_hang0_nt = total_tien_hang5_nt = total_tien_hang8_nt = total_tien_hang10_nt =
                total_thanh_toanfree = total_thanh_toan0 = total_thanh_toan5 = total_thanh_toan8 = total_thanh_toan10 =
                total_thanh_toanfree_nt = total_thanh_toan0_nt = total_thanh_toan5_nt = total_thanh_toan8_nt = total_thanh_toan10_nt = 0;

                ma_thuefree = ma_thue0 = ma_thue5 = ma_thue8 = ma_thue10 = "";
                foreach (var item in fitlerRow)
                {
                    ck = ParseDecimal(item["ck"], Decimal.Zero);
                    ck_nt = ParseDecimal(item["ck_nt"], Decimal.Zero);
                    decimal thue_suati = ParseDecimal(item["thue_suati"], Decimal.Zero);
                    if (thue_suati == 10)
                    {
                        total_thue10 += ParseDecimal(item["thue"], Decimal.Zero);
                        total_thue10_nt += ParseDecimal(item["thue_nt"], Decimal.Zero);
                        total_tien_hang10 += ParseDecimal(item["tien2"], Decimal.Zero);
                        total_tien_hang10_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero);
                        total_thanh_toan10 += ParseDecimal(item["tien2"], Decimal.Zero) + ParseDecimal(item["thue"], Decimal.Zero) - ck;
                        total_thanh_toan10_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero) + ParseDecimal(item["thue_nt"], Decimal.Zero) - ck_nt;
                        ma_thue10 = "10";
                    }
                    else if (thue_suati == 5)
                    {
                        total_thue5 += ParseDecimal(item["thue"], Decimal.Zero);
                        total_thue5_nt += ParseDecimal(item["thue_nt"], Decimal.Zero);
                        total_tien_hang5 += ParseDecimal(item["tien2"], Decimal.Zero);
                        total_tien_hang5_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero);
                        total_thanh_toan5 += ParseDecimal(item["tien2"], Decimal.Zero) + ParseDecimal(item["thue"], Decimal.Zero) - ck;
                        total_thanh_toan5_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero) + ParseDecimal(item["thue_nt"], Decimal.Zero) - ck_nt;
                        ma_thue5 = "05";
                    }
                    else if (thue_suati == 8)
                    {
                        total_thue8 += ParseDecimal(item["thue"], Decimal.Zero);
                        total_thue8_nt += ParseDecimal(item["thue_nt"], Decimal.Zero);
                        total_tien_hang8 += ParseDecimal(item["tien2"], Decimal.Zero);
                        total_tien_hang8_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero);
                        total_thanh_toan8 += ParseDecimal(item["tien2"], Decimal.Zero) + ParseDecimal(item["thue"], Decimal.Zero) - ck;
                        total_thanh_toan8_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero) + ParseDecimal(item["thue_nt"], Decimal.Zero) - ck_nt;
                        ma_thue8 = "08";
                    }
                    else
                    {
                        if (item["ma_thue_i"].ToString().Trim() == "KT" || item["ma_thue_i"].ToString().Trim() == "TH")
                        {
                            total_thuefree += ParseDecimal(item["thue"], Decimal.Zero);
                            total_thuefree_nt += ParseDecimal(item["thue_nt"], Decimal.Zero);
                            total_tien_hangfree += ParseDecimal(item["tien2"], Decimal.Zero);
                            total_tien_hangfree_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero);
                            total_thanh_toanfree += ParseDecimal(item["tien2"], Decimal.Zero) + ParseDecimal(item["thue"], Decimal.Zero) - ck;
                            total_thanh_toanfree_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero) + ParseDecimal(item["thue_nt"], Decimal.Zero) - ck_nt;
                            ma_thuefree = "FR";
                        }
                        else
                        {
                            total_thue0 += ParseDecimal(item["thue"], Decimal.Zero);
                            total_thue0_nt += ParseDecimal(item["thue_nt"], Decimal.Zero);
                            total_tien_hang0 += ParseDecimal(item["tien2"], Decimal.Zero);
                            total_tien_hang0_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero);
                            total_thanh_toan0 += ParseDecimal(item["tien2"], Decimal.Zero) + ParseDecimal(item["thue"], Decimal.Zero) - ck;
                            total_thanh_toan0_nt += ParseDecimal(item["tien_nt2"], Decimal.Zero) + ParseDecimal(item["thue_nt"], Decimal.Zero) - ck_nt;
                            ma_thue0 = "00";
                        }
                    }
                }
                foreach (var cur_dr in fitlerRow)
                {
                    if (cur_dr != null)
                    {
                        cur_dr["t_thuefree"] = total_thuefree;
                        cur_dr["t_thue0"] = total_thue0;
                        cur_dr["t_thue5"] = total_thue5;
                        cur_dr["t_thue8"] = total_thue8;
                        cur_dr["t_thue10"] = total_thue10;
                        cur_dr["t_tien_hangfree"] = total_tien_hangfree;
                        cur_dr["t_tien_hang0"] = total_tien_hang0;
                        cur_dr["t_tien_hang5"] = total_tien_hang5;
                        cur_dr["t_tien_hang8"] = total_tien_hang8;
                        cur_dr["t_tien_hang10"] = total_tien_hang10;
                        cur_dr["t_thanh_toanfree"] = total_thanh_toanfree;
                        cur_dr["t_thanh_toan0"] = total_thanh_toan0;
                        cur_dr["t_thanh_toan5"] = total_thanh_toan5;
                        cur_dr["t_thanh_toan8"] = total_thanh_toan8;
                        cur_dr["t_thanh_toan10"] = total_thanh_toan10;
                        cur_dr["t_thuefree_nt"] = total_thuefree_nt;
                        cur_dr["t_thue0_nt"] = total_thue0_nt;
                        cur_dr["t_thue5_nt"] = total_thue5_nt;
                        cur_dr["t_thue8_nt"] = total_thue8_nt;
                        cur_dr["t_thue10_nt"] = total_thue10_nt;
                        cur_dr["t_tien_hangfree_nt"] = total_tien_hangfree_nt;
                        cur_dr["t_tien_hang0_nt"] = total_tien_hang0_nt;
                        cur_dr["t_tien_hang5_nt"] = total_tien_hang5_nt;
                        cur_dr["t_tien_hang8_nt"] = total_tien_hang8_nt;
                        cur_dr["t_tien_hang10_nt"] = total_tien_hang10_nt;
                        cur_dr["t_thanh_toanfree_nt"] = total_thanh_toanfree_nt;
                        cur_dr["t_thanh_toan0_nt"] = total_thanh_toan0_nt;
                        cur_dr["t_thanh_toan5_nt"] = total_thanh_toan5_nt;
                        cur_dr["t_thanh_toan8_nt"] = total_thanh_toan8_nt;
                        cur_dr["t_thanh_toan10_nt"] = total_thanh_toan10_nt;
                        cur_dr["ma_thuefree"] = ma_thuefree;
                        cur_dr["ma_thue0"] = ma_thue0;
                        cur_dr["ma_thue5"] = ma_thue5;
                        cur_dr["ma_thue8"] = ma_thue8;
                        cur_dr["ma_thue10"] = ma_thue10;
                    }
                }
            }
            // Marks every row of dt unchanged, including changes made before this call, so the
            // computed columns do not show as pending edits.
            dt.AcceptChanges();
        }
        /// <summary>
        /// Invoice-management keys, as the family's vouchers have them (093_ARCTHD5HDDT, 398_INSocthda): Ctrl+F3 and
        /// Ctrl+F8 go through FormTrans.UpdateQlHD; after a Ctrl+F8 delete the voucher leaves the list.
        /// </summary>
        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F3) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                UpdateQlHD(3);
            }
            else if (Keyboard.IsKeyDown(Key.F8) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (UpdateQlHD(8))
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        DataRow[] dr = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow _dr in dr)
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(_dr);
                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                }
            }
            LoadButtonPhatHanh();
        }

        private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var bl = e.Source as TextBlock;
            if (bl == null) return;
            var sct = bl.Text.Trim(',');
            // The first document whose number matches opens. Numbers that match nothing are
            // ignored.
            var r = TableTT.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString().Trim() == sct);
            if (r == null) return;
            string ma_ct = r["ma_ct"].ToString();
            string stt_rec = r["stt_rec"].ToString();
            LorlaNor.SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
        }

        private void ChkCo_km_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
        }
        private void ChkCo_km_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
            if (!IsEditMode) return;
            foreach (Record rec in GrdCt.Records)
            {
                if (rec is DataRecord)
                {
                    DataRecord drec = (DataRecord)rec;
                    CellValuePresenter ptr = CellValuePresenter.FromCell(drec.Cells["km_ck"]);
                    if (ptr != null)
                    {
                        // The reset goes through the cell editor so the grid's normal edit
                        // handling runs. Rows whose cell has no presenter are skipped and keep
                        // their km_ck.
                        if (((ValuePresenter)ptr).Editor.StartEditMode())
                        {
                            if (drec.Cells["km_ck"].Value.ToString().Trim() != "0")
                                drec.Cells["km_ck"].Value = 0;
                            ((ValuePresenter)ptr).Editor.EndEditMode(true, (false));
                        }
                    }
                }
            }
        }

        private void ChkCo_km_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
        }

        /// <summary>
        /// Sets the revenue, cost and promotion accounts of a line from its item's defaults
        /// according to km_ck. A blank km_ck counts as "0". Any other unknown code leaves the
        /// accounts untouched.
        /// </summary>
        private void UpdatePromotionInfo(DataRowView r)
        {
            if (!IsInEditMode.Value) return;
            if (r == null) return;
            string km_ck = r["km_ck"].ToString().Trim();
            if (km_ck == "") km_ck = "0";
            string tk_tl_dmvt = r["tk_tl_dmvt"].ToString().Trim();
            string tk_gv_dmvt = r["tk_gv_dmvt"].ToString().Trim();
            string tk_km_dmvt = r["tk_km_dmvt"].ToString().Trim();
            string tk_ck_dmvt = r["tk_ck_dmvt"].ToString().Trim();
            r.BeginEdit();
            switch (km_ck)
            {
                case "0":
                    if (tk_tl_dmvt != "") r["tk_tl"] = tk_tl_dmvt;
                    if (tk_gv_dmvt != "") r["tk_gv"] = tk_gv_dmvt;
                    r["tk_km_i"] = "";
                    break;
                // Codes 1 and 3 take the cost account from the promotion default, even when that
                // default is blank.
                case "1":
                    r["tk_tl"] = "";
                    r["tk_gv"] = tk_km_dmvt;
                    r["tk_km_i"] = "";
                    break;
                case "2":
                    r["tk_tl"] = "";
                    if (tk_gv_dmvt != "") r["tk_gv"] = tk_gv_dmvt;
                    r["tk_km_i"] = "";
                    break;
                case "3":
                    r["tk_tl"] = "";
                    r["tk_gv"] = tk_km_dmvt;
                    if (tk_km_dmvt != "") r["tk_km_i"] = tk_km_dmvt;
                    break;
                case "4":
                    r["tk_tl"] = "";
                    if (tk_gv_dmvt != "") r["tk_gv"] = tk_gv_dmvt;
                    if (tk_gv_dmvt != "") r["tk_km_i"] = tk_gv_dmvt;
                    break;
                default:
                    break;
            }
            // Discount is cleared inside the same edit, so the line is committed once with both
            // changes.
            UpdateCkInfo(r);
            r.EndEdit();
        }

        /// <summary>
        /// Only codes 3 and 4 count here. A blank code returns false, because unlike
        /// UpdatePromotionInfo it is not mapped to "0".
        /// </summary>
        bool IsHtKm(string km_ck)
        {
            switch (km_ck)
            {
                case "0":
                case "1":
                case "2":
                    return false;
                case "3":
                case "4":
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Only code "0" counts here. A blank code returns false.
        /// </summary>
        bool IsHtDt(string km_ck)
        {
            switch (km_ck)
            {
                case "0":
                    return true;
                case "1":
                case "2":
                case "3":
                case "4":
                    return false;
                default:
                    return false;
            }
        }
        private void ChkCo_ck_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            if (!IsEditMode) return;
            UpdateAllTk_ck();
        }
        private void ChkCo_ck_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            if (!IsEditMode) return;
            UpdateAllTk_ck();
        }
        private void ChkCo_ck_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
        }
        private void UpdateAllTk_ck()
        {
            if (!IsInEditMode.Value) return;
            if (IsCheckedCo_ck.Value)
            {
                foreach (DataRowView _r in StartUp.DsTrans.Tables[1].DefaultView)
                {
                    // Only lines with a non-zero rate and no account get the item default, so
                    // accounts typed by hand survive. The cast needs tl_ck to hold a decimal.
                    if (_r["tk_ck"].ToString().Trim() == "" && _r["tl_ck"] != DBNull.Value && (decimal)_r["tl_ck"] != 0)
                        _r["tk_ck"] = _r["tk_ck_dmvt"];
                }
            }
            else
            {
                // Turning discount off wipes every line and the header totals, then recalculates
                // tax as if the tax-before-discount option had been clicked.
                foreach (DataRowView _r in StartUp.DsTrans.Tables[1].DefaultView)
                {
                    _r["tk_ck"] = "";
                    _r["tl_ck"] = 0;
                    _r["ck_nt"] = 0;
                    _r["ck"] = 0;
                }
                StartUp.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = 0;
                StartUp.DsTrans.Tables[0].Rows[iRow]["t_ck"] = 0;
                ChkTinhThueTruocCK_Click(null, null);
            }
        }

        /// <summary>
        /// Lines with promotion codes 1 to 4 cannot carry a discount, so their rate, amounts and
        /// account are zeroed. Code 0, blank and unknown codes are left alone.
        /// </summary>
        void UpdateCkInfo(DataRowView r)
        {
            if (r == null) return;
            string km_ck = r["km_ck"].ToString().Trim();
            if (km_ck == "") km_ck = "0";
            switch (km_ck)
            {
                case "0":
                    return;
                case "1":
                case "2":
                case "3":
                case "4":
                    break;
                default:
                    return;
            }
            r["tl_ck"] = 0;
            r["ck_nt"] = 0;
            r["ck"] = 0;
            r["tk_ck"] = "";
        }
        /// <summary>
        /// Resets the header to the customer master. The override flag is cleared and the
        /// tax-specific name, address and code are emptied, so UpdateVAT2Post refills them from the
        /// master.
        /// </summary>
        void CopyVATInfoInPh()
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            r["sua_kh_thue"] = 0;
            r["khong_post_thue"] = 0;
            r["ten_kh_thue"] = "";
            r["dia_chi"] = "";
            r["ma_so_thue"] = "";
            r["ten_kh"] = r["ten_kh_dmkh"];
            r["ten_kh2"] = r["ten_kh2_dmkh"];
            r["dia_chi_ph"] = r["dia_chi_dmkh"];
            r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
            r["so_cmnd_ph"] = r["so_cmnd_dmkh"];
            r["so_hc_ph"] = r["so_hc_dmkh"];
            r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"];
            r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
            r["e_mail_hddt"] = r["e_mail_hddt_dmkh"].ToString();
        }
        /// <summary>
        /// Stores the master's values in the *_dmkh columns. The header fields are only overwritten
        /// when a sender is passed. The e-invoice email is copied only if the lookup row has that
        /// column.
        /// </summary>
        void UpdateVATInfo(DataRow kh, object sender)
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            r["ten_kh_dmkh"] = kh["ten_kh"].ToString().Trim();
            r["ten_kh2_dmkh"] = kh["ten_kh2"].ToString().Trim();
            r["dia_chi_dmkh"] = kh["dia_chi"].ToString().Trim();
            r["ma_so_thue_dmkh"] = kh["ma_so_thue"].ToString().Trim();
            r["so_cmnd_dmkh"] = kh["so_cmnd"].ToString().Trim();
            r["so_hc_dmkh"] = kh["so_hc"].ToString().Trim();
            r["ma_dv_mua_dmkh"] = kh["ma_dv_mua"].ToString().Trim();
            if (kh.Table.Columns.Contains("e_mail_hddt"))
                r["e_mail_hddt_dmkh"] = kh["e_mail_hddt"].ToString().Trim();
            if (sender != null) CopyVATInfoInPh();
        }
        /// <summary>
        /// Fills only the tax fields that are still blank, so values entered by hand are kept.
        /// </summary>
        void UpdateVAT2Post()
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            if (r["ten_kh_thue"].ToString().Trim() == "")
                r["ten_kh_thue"] = r["ten_kh_dmkh"].ToString();
            if (r["dia_chi"].ToString().Trim() == "")
                r["dia_chi"] = r["dia_chi_dmkh"].ToString();
            if (r["ma_so_thue"].ToString().Trim() == "")
                r["ma_so_thue"] = r["ma_so_thue_dmkh"].ToString();
            if (r["e_mail_hddt"].ToString().Trim() == "")
                r["e_mail_hddt"] = r["e_mail_hddt_dmkh"].ToString();
        }
        
        private bool ShowKhInfoFrm()
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            // With no tax code on the customer master and is_show_vat set to "1", the dialog is
            // skipped and saving goes ahead.
            if (r["ma_so_thue_dmkh"].ToString().Trim() == "" && r["is_show_vat"].ToString().Trim() == "1")
                return true;

            KhInfoFrm frm = null;
            frm = new KhInfoFrm();
            frm.ShowDialog();
            // Closing the dialog without allowing save stops here, so the tax-code check below
            // only runs after an accepted dialog.
            if (frm.IsAllowSave==false) return frm.IsAllowSave;
            string mst = r["ma_so_thue"].ToString().Trim();
            if (frm.IsAllowSave == false && mst != "" && !LorlaNor.SysFunc.CheckSumMaSoThue(mst))
            {
                if (!StartUp.M_MST_CHECK.Equals("1"))
                {
                    ExMessageBox.Show(710, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtMaSoThue.Focus();
                    return false;
                }
                else
                    ExMessageBox.Show(705, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // The header name for the current language (V uses ten_kh). If it is blank, the
            // customer lookup runs again to refill it.
            String ma_kh = r[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString().Trim();
            if (ma_kh == "")
            {
                txtMa_kh.SearchInit();
                txtMa_kh_PreviewLostFocus(this.txtMa_kh, null);
            }
            // Check nhận hddt
            if (frm.txtnhan_hddt.IsChecked.Value)
            {
                r["isrecieve_mail"] = 1;
            }    
            else
                r["isrecieve_mail"] = 0;
            return frm.IsAllowSave;
        }
        /// <summary>
        /// Editing the tax customer is blocked once DaPhHddt() reports true. Accepting the dialog
        /// marks the voucher as overridden.
        /// </summary>
        private void btnKH_Thue_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (DaPhHddt()) return;
                DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
                KhInfoFrm frm = new KhInfoFrm();
                frm.ShowMode = 1;

                if ((bool)frm.ShowDialog())
                {
                    r["sua_kh_thue"] = 1;
                    txtTen_kh_gc.Text = r["ten_kh_thue"].ToString().Trim();
                    txtDia_chi_gc.Text = r["dia_chi"].ToString().Trim();
                    txtMa_so_thue_gc.Text = r["ma_so_thue"].ToString().Trim();
                    txtso_cmnd.Text = r["so_cmnd"].ToString().Trim();
                    txtso_hc.Text = r["so_hc"].ToString().Trim();
                    txtma_dv_mua.Text = r["ma_dv_mua"].ToString().Trim();
                    txtemail_hddt_gc.Text = r["e_mail_hddt"].ToString().Trim();
                    if (frm.txtnhan_hddt.IsChecked.Value)
                        StartUp.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 1;
                    else
                        StartUp.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;

                }
            }
        }

        private void txtsua_kh_thue_Checked(object sender, RoutedEventArgs e)
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            txtTen_kh_gc.Text = r["ten_kh_thue"].ToString().Trim();
            txtDia_chi_gc.Text = r["dia_chi"].ToString().Trim();
            txtMa_so_thue_gc.Text = r["ma_so_thue"].ToString().Trim();
            txtso_cmnd.Text = r["so_cmnd"].ToString().Trim();
            txtso_hc.Text = r["so_hc"].ToString().Trim();
            txtma_dv_mua.Text = r["ma_dv_mua"].ToString().Trim();
            txtemail_hddt_gc.Text = r["e_mail_hddt"].ToString().Trim();
        }

        /// <summary>
        /// ID card, passport and buyer unit boxes keep their text here.
        /// </summary>
        private void txtsua_kh_thue_Unchecked(object sender, RoutedEventArgs e)
        {
            txtTen_kh_gc.Text = "";
            txtDia_chi_gc.Text = "";
            txtMa_so_thue_gc.Text = "";
            txtemail_hddt_gc.Text = "";
        }

        /// <summary>
        /// Only works outside edit mode. It reloads the customer data stored for this voucher,
        /// refreshes the header, then has the server rebuild the tax entries from the customer.
        /// </summary>
        private void btnCap_nhat_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
            {
                var r = StartUp.DsTrans.Tables[0].DefaultView[0];
                string sql = "SELECT * FROM v_ph76 WHERE stt_rec = @stt_rec";
                SqlCommand cm = new SqlCommand(sql);
                cm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = r["stt_rec"].ToString().Trim();
                DataSet ds1 = Sql.ExcuteReader(cm);
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    DataRowView rr = ds1.Tables[0].DefaultView[0];
                    // Chained assignments set both the displayed field and its master copy from
                    // the stored row.
                    r["ten_kh"] = r["ten_kh_dmkh"] = rr["ten_kh_dmkh"];
                    r["ten_kh2"] = rr["ten_kh2_dmkh"];
                    r["dia_chi_ph"] = r["dia_chi_dmkh"] = rr["dia_chi_dmkh"];
                    r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"] = rr["ma_so_thue_dmkh"];
                    r["so_cmnd_ph"] = r["so_cmnd_dmkh"] = rr["so_cmnd_dmkh"];
                    r["so_hc_ph"] = r["so_hc_dmkh"] = rr["so_hc_dmkh"];
                    r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"] = rr["ma_dv_mua_dmkh"];
                    r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"] = rr["e_mail_hddt_dmkh"];
                    // Tax fields follow the master only when they have not been overridden by
                    // hand.
                    if (r["sua_kh_thue"].ToString().Trim() != "1")
                    {
                        r["ten_kh_thue"] = r["ten_kh_dmkh"];
                        r["dia_chi"] = r["dia_chi_dmkh"];
                        r["ma_so_thue"] = r["ma_so_thue_dmkh"];
                        r["so_cmnd"] = r["so_cmnd_dmkh"];
                        r["so_hc"] = r["so_hc_dmkh"];
                        r["ma_dv_mua"] = r["ma_dv_mua_dmkh"];
                        r["e_mail_hddt"] = r["e_mail_hddt_dmkh"];
                    }
                }
                if (r["sua_kh_thue"].ToString().Trim() == "1")
                    txtsua_kh_thue_Checked(null, null);
                else
                    txtsua_kh_thue_Unchecked(null, null);
                DisplayVATInfoInPh(StartUp.DsTrans.Tables[0].DefaultView[0]);
                sql = "EXEC PostVATFromCust @Ma_ct, @Stt_rec";
                cm = new SqlCommand(sql);
                cm.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartupBase.Ma_ct;
                cm.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r["stt_rec"];
                Sql.ExcuteNonQuery(cm);
            }
        }
        /// <summary>
        /// Without the override flag, the display fields come from the tax fields, and any blank
        /// one falls back to the master value. With the flag set to "1", nothing changes.
        /// </summary>
        public static void DisplayVATInfoInPh(DataRowView r)
        {
            if (r["sua_kh_thue"].ToString().Trim() != "1")
            {
                r["ten_kh"] = r["ten_kh_thue"];
                // The second-language name also takes the tax name.
                r["ten_kh2"] = r["ten_kh_thue"];
                r["dia_chi_ph"] = r["dia_chi"];
                r["ma_so_thue_ph"] = r["ma_so_thue"];
                r["so_cmnd_ph"] = r["so_cmnd"];
                r["so_hc_ph"] = r["so_hc"];
                r["ma_dv_mua_ph"] = r["ma_dv_mua"];
                r["e_mail_hddt_ph"] = r["e_mail_hddt"];
                if (r["ten_kh_thue"].ToString().Trim() == "")
                {
                    r["ten_kh"] = r["ten_kh_dmkh"];
                    r["ten_kh2"] = r["ten_kh2_dmkh"];
                }
                if (r["dia_chi"].ToString().Trim() == "")
                    r["dia_chi_ph"] = r["dia_chi_dmkh"];
                if (r["ma_so_thue"].ToString().Trim() == "")
                    r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
                if (r["so_cmnd"].ToString().Trim() == "")
                    r["so_cmnd_ph"] = r["so_cmnd_dmkh"];
                if (r["so_hc"].ToString().Trim() == "")
                    r["so_hc_ph"] = r["so_hc_dmkh"];
                if (r["ma_dv_mua"].ToString().Trim() == "")
                    r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"];
                if (r["e_mail_hddt"].ToString().Trim() == "")
                    r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
            }
        }
    }
}
