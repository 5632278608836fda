/*
 * Fills per-rate tax summary columns on invoice data, and switches part of the form layout by tab.
 * CalTax walks detail rows sorted by stt_rec and sums tax, goods amount and their total into five
 * buckets: rate 10, rate 5, rate 8, codes KT/TH, and everything else. It keeps the sums for both
 * the plain and the _nt columns and writes each voucher's sums onto its matching header row.
 * CalTax2 applies the same bucketing to each voucher listed in the shared DsTrans header table,
 * copies the sums onto every detail row of that voucher, then accepts changes. Both first call
 * AddColumnTax so the target columns exist, and both stop after that unless
 * StartUp.M_MUTI_TAX_HDDT is "1".
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Ink;
using JalroTra;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace ARCTHD4
{
    public partial class FrmArcthd1 : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Takes header table tableph and detail table tablect, linked by stt_rec. Results are
        /// written into tableph in place, and tablect is only read. Detail rows must carry stt_rec,
        /// ma_thue_i, ma_loai, thue_suati, thue, thue_nt, tien2 and tien_nt2. Header rows with no
        /// counted detail lines get nothing written, so their summary columns keep whatever they
        /// held, which is DBNull for freshly added columns.
        /// </summary>
        public static void CalTax(DataTable tableph, DataTable tablect)
        {
            // Columns are added before the flag check, so they exist even when multi-rate totals
            // are off; in that case they stay DBNull in rows that had no value.
            AddColumnTax(tableph);
            // Any value other than the exact string "1" turns the summing off.
            if (StartUp.M_MUTI_TAX_HDDT != "1") return;
            // The views give sorted access without reordering the tables. The header view's sort
            // on stt_rec is what lets FindRows below look a voucher up by that key.
            var dvtablepn = new DataView(tableph);
            var dvtablectt = new DataView(tablect);
            dvtablepn.Sort = "stt_rec";
            // Sorting details by stt_rec puts each voucher's lines next to each other, and the
            // group-break logic in the loop depends on that. If one voucher's lines were split
            // into several runs, each run would reset the sums, and the last run alone would
            // overwrite the header. The ma_thue_i key only orders lines within a voucher.
            dvtablectt.Sort = "stt_rec,ma_thue_i";
            // Running totals for the current voucher, one per bucket. The t_thue values are tax,
            // the t_tien_hang values are the goods amount from tien2, and the t_thanh_toan values
            // are their sum. The _nt set mirrors them from thue_nt and tien_nt2.
            decimal t_thuefree_pn = 0, t_thue0_pn = 0, t_thue5_pn = 0, t_thue8_pn = 0, t_thue10_pn = 0;

            decimal t_thuefree_nt_pn = 0, t_thue0_nt_pn = 0, t_thue5_nt_pn = 0, t_thue8_nt_pn = 0, t_thue10_nt_pn = 0;

            decimal t_tien_hangfree_pn = 0, t_tien_hang0_pn = 0, t_tien_hang5_pn = 0, t_tien_hang8_pn = 0, t_tien_hang10_pn = 0;

            decimal t_tien_hangfree_nt_pn = 0, t_tien_hang0_nt_pn = 0, t_tien_hang5_nt_pn = 0, t_tien_hang8_nt_pn = 0, t_tien_hang10_nt_pn = 0;

            decimal t_thanh_toanfree_pn = 0, t_thanh_toan0_pn = 0, t_thanh_toan5_pn = 0, t_thanh_toan8_pn = 0, t_thanh_toan10_pn = 0;

            decimal t_thanh_toanfree_nt_pn = 0, t_thanh_toan0_nt_pn = 0, t_thanh_toan5_nt_pn = 0, t_thanh_toan8_nt_pn = 0, t_thanh_toan10_nt_pn = 0;

            // Bucket codes for the ma_thue columns; each stays empty unless at least one line of
            // the voucher fell into that bucket.
            string ma_thuefree_pn = "", ma_thue0_pn = "", ma_thue5_pn = "", ma_thue8_pn = "", ma_thue10_pn = "";
            // Sentinel for the current voucher key. Any stt_rec other than "@" differs from it, so
            // the first counted line opens a group.
            string macode = "@";
            // Header row receiving the current group's totals. It is null before the first group
            // and whenever the current voucher has no header row.
            DataRowView dvrowph = null;
            string stt_rec;
            DataRowView[] foundRows;
            decimal thue_suati;
            foreach (DataRowView el in dvtablectt)
            {
                // Lines with ma_loai "90" are dropped before the key check, so they neither add to
                // any bucket nor open a new group.
                if (el["ma_loai"].ToString().Trim().Equals("90"))
                {
                    continue;
                }

                stt_rec = el["stt_rec"].ToString();
                // A new stt_rec means the previous voucher is complete: flush its totals, reset
                // the accumulators, then locate the new header row.
                if (macode != stt_rec)
                {
                    // Skipped for the first group, and when the previous voucher had no header
                    // row; its sums are then discarded by the reset below.
                    if (dvrowph != null)
                    {
                        dvrowph["t_thuefree"] = t_thuefree_pn;
                        dvrowph["t_thue0"] = t_thue0_pn;
                        dvrowph["t_thue5"] = t_thue5_pn;
                        dvrowph["t_thue8"] = t_thue8_pn;
                        dvrowph["t_thue10"] = t_thue10_pn;
                        dvrowph["t_tien_hangfree"] = t_tien_hangfree_pn;
                        dvrowph["t_tien_hang0"] = t_tien_hang0_pn;
                        dvrowph["t_tien_hang5"] = t_tien_hang5_pn;
                        dvrowph["t_tien_hang8"] = t_tien_hang8_pn;
                        dvrowph["t_tien_hang10"] = t_tien_hang10_pn;
                        dvrowph["t_thanh_toanfree"] = t_thanh_toanfree_pn;
                        dvrowph["t_thanh_toan0"] = t_thanh_toan0_pn;
                        dvrowph["t_thanh_toan5"] = t_thanh_toan5_pn;
                        dvrowph["t_thanh_toan8"] = t_thanh_toan8_pn;
                        dvrowph["t_thanh_toan10"] = t_thanh_toan10_pn;
                        dvrowph["t_thuefree_nt"] = t_thuefree_nt_pn;
                        dvrowph["t_thue0_nt"] = t_thue0_nt_pn;
                        dvrowph["t_thue5_nt"] = t_thue5_nt_pn;
                        dvrowph["t_thue8_nt"] = t_thue8_nt_pn;
                        dvrowph["t_thue10_nt"] = t_thue10_nt_pn;
                        dvrowph["t_tien_hangfree_nt"] = t_tien_hangfree_nt_pn;
                        dvrowph["t_tien_hang0_nt"] = t_tien_hang0_nt_pn;
                        dvrowph["t_tien_hang5_nt"] = t_tien_hang5_nt_pn;
                        dvrowph["t_tien_hang8_nt"] = t_tien_hang8_nt_pn;
                        dvrowph["t_tien_hang10_nt"] = t_tien_hang10_nt_pn;
                        dvrowph["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt_pn;
                        dvrowph["t_thanh_toan0_nt"] = t_thanh_toan0_nt_pn;
                        dvrowph["t_thanh_toan5_nt"] = t_thanh_toan5_nt_pn;
                        dvrowph["t_thanh_toan8_nt"] = t_thanh_toan8_nt_pn;
                        dvrowph["t_thanh_toan10_nt"] = t_thanh_toan10_nt_pn;
                        dvrowph["ma_thuefree"] = ma_thuefree_pn;
                        dvrowph["ma_thue0"] = ma_thue0_pn;
                        dvrowph["ma_thue5"] = ma_thue5_pn;
                        dvrowph["ma_thue8"] = ma_thue8_pn;
                        dvrowph["ma_thue10"] = ma_thue10_pn;
                    }

                    // The reset must come after the flush above and before any accumulation for
                    // the new voucher, or sums would carry over from one voucher to the next.
                    t_thuefree_pn = t_thue0_pn = t_thue5_pn = t_thue8_pn = t_thue10_pn = 0;
                    t_thuefree_nt_pn = t_thue0_nt_pn = t_thue5_nt_pn = t_thue8_nt_pn = t_thue10_nt_pn = 0;

                    t_tien_hangfree_pn = t_tien_hang0_pn = t_tien_hang5_pn = t_tien_hang8_pn = t_tien_hang10_pn = 0;
                    t_tien_hangfree_nt_pn = t_tien_hang0_nt_pn = t_tien_hang5_nt_pn = t_tien_hang8_nt_pn = t_tien_hang10_nt_pn = 0;

                    t_thanh_toanfree_pn = t_thanh_toan0_pn = t_thanh_toan5_pn = t_thanh_toan8_pn = t_thanh_toan10_pn = 0;
                    t_thanh_toanfree_nt_pn = t_thanh_toan0_nt_pn = t_thanh_toan5_nt_pn = t_thanh_toan8_nt_pn =
                        t_thanh_toan10_nt_pn = 0;

                    ma_thuefree_pn = ma_thue0_pn = ma_thue5_pn = ma_thue8_pn = ma_thue10_pn = "";

                    macode = stt_rec;

                    // Exact key match on the sorted header view. If several header rows share the
                    // key, only the first receives totals.
                    foundRows = dvtablepn.FindRows(stt_rec);
                    // With no header row the current line is skipped. Later lines of the same
                    // voucher still accumulate because macode already matches, but dvrowph stays
                    // null, so those totals are never written.
                    if (foundRows.Length == 0)
                    {
                        dvrowph = null;
                        continue;
                    }

                    dvrowph = foundRows[0];
                }

                // The rate is compared as an exact decimal, so 10.0 counts as 10. Any rate other
                // than 10, 5 or 8, such as 0 or 12, falls through to the tax-code check.
                thue_suati = JalroTra.Sys.Data.ToDec(el["thue_suati"]);

                // Example: voucher A has three lines. Line one is rate 10, tien2 1000, thue 100.
                // Line two is rate 10, tien2 500, thue 50. Line three is rate 0, code KT, tien2
                // 200, thue 0. A ends with t_tien_hang10 1500, t_thue10 150, t_thanh_toan10 1650
                // and ma_thue10 "10". The free bucket gets t_tien_hangfree 200, t_thanh_toanfree
                // 200 and ma_thuefree "FR". The 0, 5 and 8 buckets stay at 0 with empty codes.
                if (thue_suati == 10)
                {
                    t_thue10_pn += JalroTra.Sys.Data.ToDec(el["thue"]);
                    t_thue10_nt_pn += JalroTra.Sys.Data.ToDec(el["thue_nt"]);
                    t_tien_hang10_pn += JalroTra.Sys.Data.ToDec(el["tien2"]);
                    t_tien_hang10_nt_pn += JalroTra.Sys.Data.ToDec(el["tien_nt2"]);
                    ma_thue10_pn = "10";
                }
                else if (thue_suati == 5)
                {
                    t_thue5_pn += JalroTra.Sys.Data.ToDec(el["thue"]);
                    t_thue5_nt_pn += JalroTra.Sys.Data.ToDec(el["thue_nt"]);
                    t_tien_hang5_pn += JalroTra.Sys.Data.ToDec(el["tien2"]);
                    t_tien_hang5_nt_pn += JalroTra.Sys.Data.ToDec(el["tien_nt2"]);
                    ma_thue5_pn = "05";
                }
                else if (thue_suati == 8)
                {
                    t_thue8_pn += JalroTra.Sys.Data.ToDec(el["thue"]);
                    t_thue8_nt_pn += JalroTra.Sys.Data.ToDec(el["thue_nt"]);
                    t_tien_hang8_pn += JalroTra.Sys.Data.ToDec(el["tien2"]);
                    t_tien_hang8_nt_pn += JalroTra.Sys.Data.ToDec(el["tien_nt2"]);
                    ma_thue8_pn = "08";
                }
                else
                {
                    // Rates outside 10, 5 and 8 are split by the trimmed tax code. KT or TH goes
                    // to the free bucket; any other code, including an empty one, goes to the 0
                    // bucket. The comparison is case-sensitive.
                    if (el["ma_thue_i"].ToString().Trim() == "KT" || el["ma_thue_i"].ToString().Trim() == "TH")
                    {
                        t_thuefree_pn += JalroTra.Sys.Data.ToDec(el["thue"]);
                        t_thuefree_nt_pn += JalroTra.Sys.Data.ToDec(el["thue_nt"]);
                        t_tien_hangfree_pn += JalroTra.Sys.Data.ToDec(el["tien2"]);
                        t_tien_hangfree_nt_pn += JalroTra.Sys.Data.ToDec(el["tien_nt2"]);
                        ma_thuefree_pn = "FR";
                    }
                    else
                    {
                        t_thue0_pn += JalroTra.Sys.Data.ToDec(el["thue"]);
                        t_thue0_nt_pn += JalroTra.Sys.Data.ToDec(el["thue_nt"]);
                        t_tien_hang0_pn += JalroTra.Sys.Data.ToDec(el["tien2"]);
                        t_tien_hang0_nt_pn += JalroTra.Sys.Data.ToDec(el["tien_nt2"]);
                        ma_thue0_pn = "00";
                    }
                }

                // Payment totals are recomputed from the running sums after each line. After a
                // voucher's last line they therefore equal goods plus tax in every bucket. The
                // ternary turns a zero that has scale, such as 0.00, into a plain 0.
                t_thanh_toanfree_pn = t_tien_hangfree_pn + t_thuefree_pn;
                t_thanh_toanfree_pn = t_thanh_toanfree_pn != 0 ? t_thanh_toanfree_pn : 0;

                t_thanh_toanfree_nt_pn = t_tien_hangfree_nt_pn + t_thuefree_nt_pn;
                t_thanh_toanfree_nt_pn = t_thanh_toanfree_nt_pn != 0 ? t_thanh_toanfree_nt_pn : 0;

                t_thanh_toan0_pn = t_tien_hang0_pn + t_thue0_pn;
                t_thanh_toan0_pn = t_thanh_toan0_pn != 0 ? t_thanh_toan0_pn : 0;

                t_thanh_toan0_nt_pn = t_tien_hang0_nt_pn + t_thue0_nt_pn;
                t_thanh_toan0_nt_pn = t_thanh_toan0_nt_pn != 0 ? t_thanh_toan0_nt_pn : 0;

                t_thanh_toan5_pn = t_tien_hang5_pn + t_thue5_pn;
                t_thanh_toan5_pn = t_thanh_toan5_pn != 0 ? t_thanh_toan5_pn : 0;

                t_thanh_toan5_nt_pn = t_tien_hang5_nt_pn + t_thue5_nt_pn;
                t_thanh_toan5_nt_pn = t_thanh_toan5_nt_pn != 0 ? t_thanh_toan5_nt_pn : 0;

                t_thanh_toan8_pn = t_tien_hang8_pn + t_thue8_pn;
                t_thanh_toan8_pn = t_thanh_toan8_pn != 0 ? t_thanh_toan8_pn : 0;

                t_thanh_toan8_nt_pn = t_tien_hang8_nt_pn + t_thue8_nt_pn;
                t_thanh_toan8_nt_pn = t_thanh_toan8_nt_pn != 0 ? t_thanh_toan8_nt_pn : 0;

                t_thanh_toan10_pn = t_tien_hang10_pn + t_thue10_pn;
                t_thanh_toan10_pn = t_thanh_toan10_pn != 0 ? t_thanh_toan10_pn : 0;

                t_thanh_toan10_nt_pn = t_tien_hang10_nt_pn + t_thue10_nt_pn;
                t_thanh_toan10_nt_pn = t_thanh_toan10_nt_pn != 0 ? t_thanh_toan10_nt_pn : 0;
            }

            // The loop only flushes on a key change, so the last voucher's totals are written
            // here. If no line was counted, dvrowph is still null and nothing is written.
            if (dvrowph != null)
            {
                dvrowph["t_thuefree"] = t_thuefree_pn;
                dvrowph["t_thue0"] = t_thue0_pn;
                dvrowph["t_thue5"] = t_thue5_pn;
                dvrowph["t_thue8"] = t_thue8_pn;
                dvrowph["t_thue10"] = t_thue10_pn;
                dvrowph["t_tien_hangfree"] = t_tien_hangfree_pn;
                dvrowph["t_tien_hang0"] = t_tien_hang0_pn;
                dvrowph["t_tien_hang5"] = t_tien_hang5_pn;
                dvrowph["t_tien_hang8"] = t_tien_hang8_pn;
                dvrowph["t_tien_hang10"] = t_tien_hang10_pn;
                dvrowph["t_thanh_toanfree"] = t_thanh_toanfree_pn;
                dvrowph["t_thanh_toan0"] = t_thanh_toan0_pn;
                dvrowph["t_thanh_toan5"] = t_thanh_toan5_pn;
                dvrowph["t_thanh_toan8"] = t_thanh_toan8_pn;
                dvrowph["t_thanh_toan10"] = t_thanh_toan10_pn;
                dvrowph["t_thuefree_nt"] = t_thuefree_nt_pn;
                dvrowph["t_thue0_nt"] = t_thue0_nt_pn;
                dvrowph["t_thue5_nt"] = t_thue5_nt_pn;
                dvrowph["t_thue8_nt"] = t_thue8_nt_pn;
                dvrowph["t_thue10_nt"] = t_thue10_nt_pn;
                dvrowph["t_tien_hangfree_nt"] = t_tien_hangfree_nt_pn;
                dvrowph["t_tien_hang0_nt"] = t_tien_hang0_nt_pn;
                dvrowph["t_tien_hang5_nt"] = t_tien_hang5_nt_pn;
                dvrowph["t_tien_hang8_nt"] = t_tien_hang8_nt_pn;
                dvrowph["t_tien_hang10_nt"] = t_tien_hang10_nt_pn;
                dvrowph["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt_pn;
                dvrowph["t_thanh_toan0_nt"] = t_thanh_toan0_nt_pn;
                dvrowph["t_thanh_toan5_nt"] = t_thanh_toan5_nt_pn;
                dvrowph["t_thanh_toan8_nt"] = t_thanh_toan8_nt_pn;
                dvrowph["t_thanh_toan10_nt"] = t_thanh_toan10_nt_pn;
                dvrowph["ma_thuefree"] = ma_thuefree_pn;
                dvrowph["ma_thue0"] = ma_thue0_pn;
                dvrowph["ma_thue5"] = ma_thue5_pn;
                dvrowph["ma_thue8"] = ma_thue8_pn;
                dvrowph["ma_thue10"] = ma_thue10_pn;
            }
        }

        /// <summary>
        /// Takes a detail table dt and writes each voucher's bucket totals onto all of that
        /// voucher's detail rows, not onto a header. Vouchers come from the shared
        /// SmVoucherLib.StartUpTrans.DsTrans.Tables[0], so dt rows whose stt_rec is not listed
        /// there are left untouched. Unlike CalTax, lines with ma_loai "90" are counted here.
        /// </summary>
        public static void CalTax2(DataTable dt)
        {
            AddColumnTax(dt);
            // Same gate as CalTax: the columns exist afterwards, but values are filled only when
            // the flag is "1".
            if (StartUp.M_MUTI_TAX_HDDT != "1") return;
            decimal t_thuefree, t_thue0, t_thue5, t_thue8, t_thue10, t_thuefree_nt, t_thue0_nt, t_thue5_nt, t_thue8_nt, t_thue10_nt,
                t_tien_hangfree, t_tien_hang0, t_tien_hang5, t_tien_hang8, t_tien_hang10, t_tien_hangfree_nt,
                t_tien_hang0_nt, t_tien_hang5_nt, t_tien_hang8_nt, t_tien_hang10_nt, t_thanh_toanfree, t_thanh_toan0, t_thanh_toan5, t_thanh_toan8,
                t_thanh_toan10, t_thanh_toanfree_nt, t_thanh_toan0_nt, t_thanh_toan5_nt, t_thanh_toan8_nt, t_thanh_toan10_nt;
            string ma_thuefree, ma_thue0, ma_thue5, ma_thue8, ma_thue10;
            // Each header row triggers full scans of dt, so the cost grows with the number of
            // header rows times the number of detail rows.
            foreach (DataRow row in SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows)
            {
                var rec = row["stt_rec"].ToString();
                // Header rows whose stt_rec converts to an empty string, as DBNull does, are
                // skipped.
                if (string.IsNullOrEmpty(rec)) continue;
                // This is a deferred LINQ query, so it re-runs at each foreach: the summing loop
                // and the writing loop each scan dt again. Both passes see the same rows because
                // writing the summary columns never changes stt_rec.
                var details = dt.AsEnumerable().Where(x => x["stt_rec"].ToString() == rec);
                // Totals and codes are reset per voucher. A voucher with no detail rows therefore
                // leaves zero sums that are written nowhere.
                t_thuefree = t_thue0 = t_thue5 = t_thue8 = t_thue10 = t_tien_hangfree = t_tien_hang0 = t_tien_hang5 = t_tien_hang8 = t_tien_hang10 = 0;
                t_thuefree_nt = t_thue0_nt = t_thue5_nt = t_thue8_nt = t_thue10_nt = t_tien_hangfree_nt = t_tien_hang0_nt = t_tien_hang5_nt = t_tien_hang8_nt = t_tien_hang10_nt = 0;
                t_thanh_toanfree = t_thanh_toan0 = t_thanh_toan5 = t_thanh_toan8 = t_thanh_toan10 = t_thanh_toanfree_nt = t_thanh_toan0_nt = t_thanh_toan5_nt = t_thanh_toan8_nt = t_thanh_toan10_nt = 0;
                ma_thuefree = ma_thue0 = ma_thue5 = ma_thue8 = ma_thue10 = "";
                foreach (var item in details)
                {
                    // Bucketing mirrors CalTax. An exact rate of 10, 5 or 8 picks that bucket;
                    // otherwise a trimmed code of KT or TH goes to the free bucket and the rest to
                    // the 0 bucket.
                    var thue_suati = ParseDecimal(item["thue_suati"], 0);
                    if (thue_suati == 10)
                    {
                        t_thue10 += ParseDecimal(item["thue"], 0);
                        t_thue10_nt += ParseDecimal(item["thue_nt"], 0);
                        t_tien_hang10 += ParseDecimal(item["tien2"], 0);
                        t_tien_hang10_nt += ParseDecimal(item["tien_nt2"], 0);
                        ma_thue10 = "10";
                    }
                    else if (thue_suati == 5)
                    {
                        t_thue5 += ParseDecimal(item["thue"], 0);
                        t_thue5_nt += ParseDecimal(item["thue_nt"], 0);
                        t_tien_hang5 += ParseDecimal(item["tien2"], 0);
                        t_tien_hang5_nt += ParseDecimal(item["tien_nt2"], 0);
                        ma_thue5 = "05";
                    }
                    else if (thue_suati == 8)
                    {
                        // The 8 bucket reads its amounts with JalroTra.Sys.Data.ToDec, as CalTax
                        // does, while the other buckets here use ParseDecimal with a default of 0.
                        t_thue8 += JalroTra.Sys.Data.ToDec(item["thue"]);
                        t_thue8_nt += JalroTra.Sys.Data.ToDec(item["thue_nt"]);
                        t_tien_hang8 += JalroTra.Sys.Data.ToDec(item["tien2"]);
                        t_tien_hang8_nt += JalroTra.Sys.Data.ToDec(item["tien_nt2"]);
                        ma_thue8 = "08";
                    }
                    else
                    {
                        if (item["ma_thue_i"].ToString().Trim() == "KT" || item["ma_thue_i"].ToString().Trim() == "TH")
                        {
                            t_thuefree += ParseDecimal(item["thue"], 0);
                            t_thuefree_nt += ParseDecimal(item["thue_nt"], 0);
                            t_tien_hangfree += ParseDecimal(item["tien2"], 0);
                            t_tien_hangfree_nt += ParseDecimal(item["tien_nt2"], 0);
                            ma_thuefree = "FR";
                        }
                        else
                        {
                            t_thue0 += ParseDecimal(item["thue"], 0);
                            t_thue0_nt += ParseDecimal(item["thue_nt"], 0);
                            t_tien_hang0 += ParseDecimal(item["tien2"], 0);
                            t_tien_hang0_nt += ParseDecimal(item["tien_nt2"], 0);
                            ma_thue0 = "00";
                        }
                    }

                    // Recomputed after each line as in CalTax; only the values after the voucher's
                    // last line reach the rows.
                    t_thanh_toanfree = t_tien_hangfree + t_thuefree;
                    t_thanh_toanfree = t_thanh_toanfree != 0 ? t_thanh_toanfree : 0;
                    t_thanh_toanfree_nt = t_tien_hangfree_nt + t_thuefree_nt;
                    t_thanh_toanfree_nt = t_thanh_toanfree_nt != 0 ? t_thanh_toanfree_nt : 0;
                    t_thanh_toan0 = t_tien_hang0 + t_thue0;
                    t_thanh_toan0 = t_thanh_toan0 != 0 ? t_thanh_toan0 : 0;
                    t_thanh_toan0_nt = t_tien_hang0_nt + t_thue0_nt;
                    t_thanh_toan0_nt = t_thanh_toan0_nt != 0 ? t_thanh_toan0_nt : 0;
                    t_thanh_toan5 = t_tien_hang5 + t_thue5;
                    t_thanh_toan5 = t_thanh_toan5 != 0 ? t_thanh_toan5 : 0;
                    t_thanh_toan5_nt = t_tien_hang5_nt + t_thue5_nt;
                    t_thanh_toan5_nt = t_thanh_toan5_nt != 0 ? t_thanh_toan5_nt : 0;
                    t_thanh_toan8 = t_tien_hang8 + t_thue8;
                    t_thanh_toan8 = t_thanh_toan8 != 0 ? t_thanh_toan8 : 0;
                    t_thanh_toan8_nt = t_tien_hang8_nt + t_thue8_nt;
                    t_thanh_toan8_nt = t_thanh_toan8_nt != 0 ? t_thanh_toan8_nt : 0;
                    t_thanh_toan10 = t_tien_hang10 + t_thue10;
                    t_thanh_toan10 = t_thanh_toan10 != 0 ? t_thanh_toan10 : 0;
                    t_thanh_toan10_nt = t_tien_hang10_nt + t_thue10_nt;
                    t_thanh_toan10_nt = t_thanh_toan10_nt != 0 ? t_thanh_toan10_nt : 0;
                }

                // The second pass stamps the finished voucher totals onto each of its detail rows,
                // so every line of one voucher carries identical summary values.
                foreach (var items in details)
                {
                    var drdt = items;
                    if (drdt != null)
                    {
                        drdt["t_thuefree"] = t_thuefree;
                        drdt["t_thue0"] = t_thue0;
                        drdt["t_thue5"] = t_thue5;
                        drdt["t_thue8"] = t_thue8;
                        drdt["t_thue10"] = t_thue10;
                        drdt["t_tien_hangfree"] = t_tien_hangfree;
                        drdt["t_tien_hang0"] = t_tien_hang0;
                        drdt["t_tien_hang5"] = t_tien_hang5;
                        drdt["t_tien_hang8"] = t_tien_hang8;
                        drdt["t_tien_hang10"] = t_tien_hang10;
                        drdt["t_thanh_toanfree"] = t_thanh_toanfree;
                        drdt["t_thanh_toan0"] = t_thanh_toan0;
                        drdt["t_thanh_toan5"] = t_thanh_toan5;
                        drdt["t_thanh_toan8"] = t_thanh_toan8;
                        drdt["t_thanh_toan10"] = t_thanh_toan10;
                        drdt["t_thuefree_nt"] = t_thuefree_nt;
                        drdt["t_thue0_nt"] = t_thue0_nt;
                        drdt["t_thue5_nt"] = t_thue5_nt;
                        drdt["t_thue8_nt"] = t_thue8_nt;
                        drdt["t_thue10_nt"] = t_thue10_nt;
                        drdt["t_tien_hangfree_nt"] = t_tien_hangfree_nt;
                        drdt["t_tien_hang0_nt"] = t_tien_hang0_nt;
                        drdt["t_tien_hang5_nt"] = t_tien_hang5_nt;
                        drdt["t_tien_hang8_nt"] = t_tien_hang8_nt;
                        drdt["t_tien_hang10_nt"] = t_tien_hang10_nt;
                        drdt["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                        drdt["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                        drdt["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                        drdt["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                        drdt["t_thanh_toan10_nt"] = t_thanh_toan10_nt;
                        drdt["ma_thuefree"] = ma_thuefree;
                        drdt["ma_thue0"] = ma_thue0;
                        drdt["ma_thue5"] = ma_thue5;
                        drdt["ma_thue8"] = ma_thue8;
                        drdt["ma_thue10"] = ma_thue10;
                    }
                }
            }
            // Marks every row of dt as unchanged, including edits made before this call, so a
            // later GetChanges or adapter update will not see them.
            dt.AcceptChanges();
        }

        /// <summary>
        /// Adds each summary column the two methods write, but only if it is missing, so repeated
        /// calls are harmless. Columns.Add would throw on a duplicate name without the Contains
        /// checks. New columns start as DBNull in existing rows.
        /// </summary>
        private static void AddColumnTax(DataTable tableph)
        {
            if (!tableph.Columns.Contains("t_thuefree")) tableph.Columns.Add("t_thuefree", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue0")) tableph.Columns.Add("t_thue0", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue5")) tableph.Columns.Add("t_thue5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue8")) tableph.Columns.Add("t_thue8", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue10")) tableph.Columns.Add("t_thue10", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hangfree")) tableph.Columns.Add("t_tien_hangfree", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang0")) tableph.Columns.Add("t_tien_hang0", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang5")) tableph.Columns.Add("t_tien_hang5", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang8")) tableph.Columns.Add("t_tien_hang8", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang10")) tableph.Columns.Add("t_tien_hang10", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toanfree"))
                tableph.Columns.Add("t_thanh_toanfree", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0"))
                tableph.Columns.Add("t_thanh_toan0", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5"))
                tableph.Columns.Add("t_thanh_toan5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5"))
                tableph.Columns.Add("t_thanh_toan5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8"))
                tableph.Columns.Add("t_thanh_toan8", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10"))
                tableph.Columns.Add("t_thanh_toan10", typeof(decimal));

            // The _nt totals that the two methods write come from the thue_nt and tien_nt2 detail
            // amounts.
            if (!tableph.Columns.Contains("t_thuefree_nt")) tableph.Columns.Add("t_thuefree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue0_nt")) tableph.Columns.Add("t_thue0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue5_nt")) tableph.Columns.Add("t_thue5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue8_nt")) tableph.Columns.Add("t_thue8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue10_nt")) tableph.Columns.Add("t_thue10_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ckfree_nt")) tableph.Columns.Add("t_ckfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck0_nt")) tableph.Columns.Add("t_ck0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck5_nt")) tableph.Columns.Add("t_ck5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck8_nt")) tableph.Columns.Add("t_ck8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck10_nt")) tableph.Columns.Add("t_ck10_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hangfree_nt"))
                tableph.Columns.Add("t_tien_hangfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang0_nt"))
                tableph.Columns.Add("t_tien_hang0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang5_nt"))
                tableph.Columns.Add("t_tien_hang5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang8_nt"))
                tableph.Columns.Add("t_tien_hang8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang10_nt"))
                tableph.Columns.Add("t_tien_hang10_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toanfree_nt"))
                tableph.Columns.Add("t_thanh_toanfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0_nt"))
                tableph.Columns.Add("t_thanh_toan0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5_nt"))
                tableph.Columns.Add("t_thanh_toan5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8_nt"))
                tableph.Columns.Add("t_thanh_toan8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10_nt"))
                tableph.Columns.Add("t_thanh_toan10_nt", typeof(decimal));

            // The code columns are strings. They hold "FR", "00", "05", "08" or "10", or stay
            // empty when the voucher had no line in that bucket.
            if (!tableph.Columns.Contains("ma_thuefree")) tableph.Columns.Add("ma_thuefree", typeof(string));
            if (!tableph.Columns.Contains("ma_thue0")) tableph.Columns.Add("ma_thue0", typeof(string));
            if (!tableph.Columns.Contains("ma_thue5")) tableph.Columns.Add("ma_thue5", typeof(string));
            if (!tableph.Columns.Contains("ma_thue8")) tableph.Columns.Add("ma_thue8", typeof(string));
            if (!tableph.Columns.Contains("ma_thue10")) tableph.Columns.Add("ma_thue10", typeof(string));
        }

        /// <summary>
        /// When tabItemTTgc is selected, panelSuaThue and GroupTotal are collapsed and GrdLayout37
        /// spans three grid rows with a bottom margin of 12. Any other tab restores both panels, a
        /// span of one row and a zero bottom margin.
        /// </summary>
        private void TabInfo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so it can also arrive from selectors
            // inside the tabs. The handler reads only TabInfo.SelectedItem, so such calls just
            // reapply the layout for the current tab.
            if (TabInfo.SelectedItem == tabItemTTgc)
            {
                panelSuaThue.Visibility = Visibility.Collapsed;
                GroupTotal.Visibility = Visibility.Collapsed;
                GrdLayout37.SetValue(Grid.RowSpanProperty, 3);
                GrdLayout37.Margin = new Thickness(12, 0, 12, 12);
            }
            else
            {
                // This branch must undo every setting made in the branch above, or layout changes
                // would remain after leaving tabItemTTgc.
                panelSuaThue.Visibility = Visibility.Visible;
                GroupTotal.Visibility = Visibility.Visible;
                GrdLayout37.SetValue(Grid.RowSpanProperty, 1);
                GrdLayout37.Margin = new Thickness(12, 0, 12, 0);
            }
        }
    }
}
