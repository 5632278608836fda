/*
 * Computes tax amounts and tax summaries for the sales document's detail lines, and handles a few
 * grid and button events on the same form. UpdateTienThue works out one line's tax from its
 * amount, discount and rate, then UpdateTongThue sums the tax of all detail rows into the header
 * row. CalTax and CalTax2 group detail lines by the value in stt_rec and sort each line into a
 * bucket: rate 10, 8 or 5, tax-free ("KT"/"TH") or other. They add up each bucket's goods amount,
 * tax and payable amount in both the document currency (the "_nt" columns) and the base amount,
 * then write the totals back, CalTax onto header rows and CalTax2 onto every detail row. Both do
 * this only when the option M_MUTI_TAX_HDDT is "1". The other handlers look up a tax code, attach
 * documents, clear fields for certain item types, and delete or copy several selected grid rows.
 * After each change they recompute the totals.
 */
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmDefine;
using LorlaNor;
using SmVcLib4;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace INSOCTPN4
{
    public partial class FrmINSOCTPN4 : FormTrans
    {
        /// <summary>
        /// Sets thue_nt and thue on one detail record. The tax rule and the "manual tax" flag are
        /// read from the first row of the header view, not from the record. The header totals are
        /// refreshed afterwards even when the line itself is left as is.
        /// </summary>
        private void UpdateTienThue(DataRecord rec)
        {
            #region VAT
            // The header is always taken as the first row of Tables[0]'s default view, so this
            // assumes the view holds the current document.
            var dv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // thue_ck0 = 1 means tax is charged on the amount before discount. Any other value,
            // including a missing one that parses to 0, taxes the amount after discount.
            int thue_ck0 = ParseInt(dv["thue_ck0"], 0);
            var thue_suati = Sys.Data.ToDec(rec.Cells["thue_suati"].Value);
            var tien_nt2 = Sys.Data.ToDec(rec.Cells["tien_nt2"].Value);
            var tien2 = Sys.Data.ToDec(rec.Cells["tien2"].Value);
            var ck_nt = Sys.Data.ToDec(rec.Cells["ck_nt"].Value);
            var ck = Sys.Data.ToDec(rec.Cells["ck"].Value);
            // When sua_thue is non-zero the user keeps manual tax figures, so the line's thue_nt
            // and thue are not overwritten.
            int sua_thue = ParseInt(dv["sua_thue"], 0);
            // Net amounts after discount, used only on the after-discount branch. Example:
            // tien_nt2 200 and ck_nt 20 give 180.
            decimal tien_nttru = tien_nt2 - ck_nt;
            decimal tiendtru = tien2 - ck;
            decimal thue_nt = 0, thue = 0;
            // With 200 in tien_nt2, 20 in ck_nt and a rate of 10, the before-discount rule gives
            // 20.00 and the after-discount rule gives 18.00, each before rounding.
            if (sua_thue == 0)
            {
                if (thue_ck0 == 1)
                {
                    // Document-currency tax is rounded with M_ROUND_NT and base tax with M_ROUND,
                    // so the two amounts can use different numbers of decimal places.
                    thue_nt = SysFunc.Round(tien_nt2 * thue_suati / 100, StartUpTrans.M_ROUND_NT);
                    thue = SysFunc.Round(tien2 * thue_suati / 100, StartUpTrans.M_ROUND);
                }
                else
                {
                    // The rate is a percentage, so dividing by 100 turns 10 into 0.10 of the net
                    // amount.
                    thue_nt = SysFunc.Round(tien_nttru * thue_suati / 100, StartUpTrans.M_ROUND_NT);
                    thue = SysFunc.Round(tiendtru * thue_suati / 100, StartUpTrans.M_ROUND);
                }
                // When the document currency is the base currency (M_MA_NT0), the base tax is
                // forced equal to the document-currency tax. This removes any gap caused by the
                // two roundings or by tien2 differing from tien_nt2.
                if (dv["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim())) thue = thue_nt;
                rec.Cells["thue_nt"].Value = thue_nt;
                rec.Cells["thue"].Value = thue;
            }

            #endregion VAT
            // Runs on every call, so the header totals follow the grid even on the manual-tax
            // path.
            UpdateTongThue();
        }
        /// <summary>
        /// Sums the tax columns over all rows of the detail table Tables[1] and writes them to the
        /// header row at index iRow. Every line counts, whatever its tax bucket.
        /// </summary>
        private void UpdateTongThue()
        {
            // SumFunction is given 0 as its last argument, the same default used for the other
            // parsed values here.
            decimal thue_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue_nt", 0);
            decimal thue = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue", 0);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = thue_nt;
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = thue;
        }
        /// <summary>
        /// Updates the stock-on-hand figures for a single detail record, passing the document type
        /// code and the header row.
        /// </summary>
        private void UpdateTonKho(DataRecord rec)
        {
            InvtLib.FuncTon13.Ton.UpdateTon13(StartupBase.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }
        /// <summary>
        /// The parameterless form passes "1", so a full stock refresh runs when M_TON_KHO13 is "1"
        /// or "2".
        /// </summary>
        private void UpdateTonKho()
        {
            UpdateTonKho("1");
        }

        /// <summary>
        /// Recomputes stock on hand for every detail line in Tables[1]'s default view. It runs when
        /// the option M_TON_KHO13 is "2", or when it equals the caller's argument. Any other option
        /// value makes the call do nothing.
        /// </summary>
        public static void UpdateTonKho(string is_updateall)
        {
            if ((Sys.Option.M_TON_KHO13 == "2") || (Sys.Option.M_TON_KHO13 == is_updateall))
                InvtLib.FuncTon13.Ton.UpdateTon13(StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }
        /// <summary>
        /// Unchecking the manual-tax box rebuilds the tax through the before-discount checkbox
        /// handler. Outside edit mode the form is read-only, so nothing is recalculated.
        /// </summary>
        private void ChkSuaTienThue_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!(IsEditMode))
                return;
            // Both arguments are passed as null, so the handler is called directly rather than
            // through a real click.
            ChkTinhThueTruocCK_Click(null, null);
        }


        /// <summary>
        /// Fills the per-bucket summary columns of each header row in tableph from its detail lines
        /// in tablect. Lines are matched on stt_rec. The detail view is sorted so that each
        /// document's lines come together, and one pass keeps running totals that are flushed into
        /// the header row whenever stt_rec changes.
        /// </summary>
        public static void CalTax(DataTable tableph, DataTable tablect)
        {
            // The summary columns are added even when the option is off, so later readers of
            // tableph can always find them.
            AddColumnTax(tableph);
            if (StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim().Equals("1"))
            {
                // Both views are built over the callers' tables, so values written through dr_cur
                // land in tableph itself.
                DataView dv_ph = new DataView(tableph);
                DataView dv_ct = new DataView(tablect);
                // FindRows below searches on the sort key, so the header view must be sorted by
                // stt_rec alone.
                dv_ph.Sort = "stt_rec";

                // Sorting by stt_rec makes each document's lines contiguous, which the
                // change-of-group logic below needs. The ma_thue_i key only fixes the order within
                // a document.
                dv_ct.Sort = "stt_rec,ma_thue_i";

                // Each total exists for five buckets (free, 0, 5, 8 and 10), in both a base and an
                // "_nt" form, for goods amount, tax and payable amount.
                Decimal ck, ck_nt, total_thue0, total_thue5, total_thue8, total_thue10, total_thuefree,
                    total_thue0_nt, total_thue5_nt, total_thue8_nt, total_thue10_nt, total_thuefree_nt;
                Decimal total_tien_hang0, total_tien_hang5, total_tien_hang8, total_tien_hang10, total_tien_hangfree,
                    total_tien_hang0_nt, total_tien_hang5_nt, total_tien_hang8_nt, total_tien_hang10_nt, total_tien_hangfree_nt;

                Decimal total_thanh_toan0, total_thanh_toan5, total_thanh_toan8, total_thanh_toan10, total_thanh_toanfree,
                    total_thanh_toan0_nt, total_thanh_toan5_nt, total_thanh_toan8_nt, total_thanh_toan10_nt, total_thanh_toanfree_nt;
                String ma_thue0,
                ma_thue5,
                ma_thue8,
                ma_thue10,
                ma_thuefree;
                total_thuefree = total_thue0 = total_thue5 = total_thue8 = total_thue10 =
                total_thuefree_nt = total_thue0_nt = total_thue5_nt = total_thue8_nt = total_thue10_nt =
                total_tien_hangfree = total_tien_hang0 = total_tien_hang5 = total_tien_hang8 = total_tien_hang10 =
                total_tien_hangfree_nt = total_tien_hang0_nt = total_tien_hang5_nt = total_tien_hang8_nt = total_tien_hang10_nt =
                total_thanh_toanfree = total_thanh_toan0 = total_thanh_toan5 = total_thanh_toan8 = total_thanh_toan10 =
                total_thanh_toanfree_nt = total_thanh_toan0_nt = total_thanh_toan5_nt = total_thanh_toan8_nt = total_thanh_toan10_nt = 0;

                // A bucket's code stays empty unless at least one line of that document falls into
                // it.
                ma_thuefree = ma_thue0 = ma_thue5 = ma_thue8 = ma_thue10 = "";
                // "@" marks that no group has started yet, so the first detail row opens a new
                // group.
                var stt_rec = "@";
                // Points to the header row that takes the current group's totals. It is null
                // before the first group and for documents that have no header row.
                DataRowView dr_cur = null;
                foreach (DataRowView dr in dv_ct)
                {

                    // Lines with ma_loai "90" are left out of every total and never start or end a
                    // group.
                    if (dr["ma_loai"].ToString().Trim().Equals("90"))
                        continue;
                    String trai_buoi = dr["stt_rec"].ToString();
                    // A new stt_rec ends the previous document. Its totals are written out, then
                    // the accumulators are reset.
                    if (stt_rec != trai_buoi)
                    {
                        // Null when the previous group had no matching header row; that group's
                        // totals are then dropped.
                        if (dr_cur != null)
                        {
                            dr_cur["t_thuefree"] = total_thuefree;
                            dr_cur["t_thue0"] = total_thue0;
                            dr_cur["t_thue5"] = total_thue5;
                            dr_cur["t_thue8"] = total_thue8;
                            dr_cur["t_thue10"] = total_thue10;
                            dr_cur["t_tien_hangfree"] = total_tien_hangfree;
                            dr_cur["t_tien_hang0"] = total_tien_hang0;
                            dr_cur["t_tien_hang5"] = total_tien_hang5;
                            dr_cur["t_tien_hang8"] = total_tien_hang8;
                            dr_cur["t_tien_hang10"] = total_tien_hang10;
                            dr_cur["t_thanh_toanfree"] = total_thanh_toanfree;
                            dr_cur["t_thanh_toan0"] = total_thanh_toan0;
                            dr_cur["t_thanh_toan5"] = total_thanh_toan5;
                            dr_cur["t_thanh_toan8"] = total_thanh_toan8;
                            dr_cur["t_thanh_toan10"] = total_thanh_toan10;
                            dr_cur["t_thuefree_nt"] = total_thuefree_nt;
                            dr_cur["t_thue0_nt"] = total_thue0_nt;
                            dr_cur["t_thue5_nt"] = total_thue5_nt;
                            dr_cur["t_thue8_nt"] = total_thue8_nt;
                            dr_cur["t_thue10_nt"] = total_thue10_nt;
                            dr_cur["t_tien_hangfree_nt"] = total_tien_hangfree_nt;
                            dr_cur["t_tien_hang0_nt"] = total_tien_hang0_nt;
                            dr_cur["t_tien_hang5_nt"] = total_tien_hang5_nt;
                            dr_cur["t_tien_hang8_nt"] = total_tien_hang8_nt;
                            dr_cur["t_tien_hang10_nt"] = total_tien_hang10_nt;
                            dr_cur["t_thanh_toanfree_nt"] = total_thanh_toanfree_nt;
                            dr_cur["t_thanh_toan0_nt"] = total_thanh_toan0_nt;
                            dr_cur["t_thanh_toan5_nt"] = total_thanh_toan5_nt;
                            dr_cur["t_thanh_toan8_nt"] = total_thanh_toan8_nt;
                            dr_cur["t_thanh_toan10_nt"] = total_thanh_toan10_nt;
                            dr_cur["ma_thuefree"] = ma_thuefree;
                            dr_cur["ma_thue0"] = ma_thue0;
                            dr_cur["ma_thue5"] = ma_thue5;
                            dr_cur["ma_thue8"] = ma_thue8;
                            dr_cur["ma_thue10"] = ma_thue10;
                        }

                        // The reset must follow the flush, or one document's amounts would carry
                        // over into the next.
                        total_thuefree = total_thue0 = total_thue5 = total_thue8 = total_thue10 =
                total_thuefree_nt = total_thue0_nt = total_thue5_nt = total_thue8_nt = total_thue10_nt =
                total_tien_hangfree = total_tien_hang0 = total_tien_hang5 = total_tien_hang8 = total_tien_hang10 =
                total_tien_hangfree_nt = total_tien_hang0_nt = total_tien_hang5_nt = total_tien_hang8_nt = total_tien_hang10_nt =
                total_thanh_toanfree = total_thanh_toan0 = total_thanh_toan5 = total_thanh_toan8 = total_thanh_toan10 =
                total_thanh_toanfree_nt = total_thanh_toan0_nt = total_thanh_toan5_nt = total_thanh_toan8_nt = total_thanh_toan10_nt = 0;
                        ma_thuefree = ma_thue0 = ma_thue5 = ma_thue8 = ma_thue10 = "";

                        // stt_rec is updated before the header lookup, so when no header is found
                        // the rest of that document's lines stay in the same group and are not
                        // looked up again.
                        stt_rec = trai_buoi;
                        // When several header rows share stt_rec, only the first one found gets
                        // the totals.
                        DataRowView[] rows = dv_ph.FindRows(trai_buoi);
                        // The current line is skipped when there is no header. Later lines with
                        // the same stt_rec still add to the totals, but dr_cur stays null and
                        // nothing is written.
                        if (rows.Length == 0)
                        {
                            dr_cur = null;
                            continue;
                        }
                        dr_cur = rows[0];
                    }
                    // Each line's own discount is taken off its payable amount. A null or
                    // unparsable value counts as 0.
                    ck = ParseDecimal(dr["ck"], Decimal.Zero);
                    ck_nt = ParseDecimal(dr["ck_nt"], Decimal.Zero);
                    // The rate is compared as a decimal, so 10.00 and 10 both land in the 10
                    // bucket. Rates other than 10, 5 and 8 go to the free or 0 bucket.
                    Decimal thue_suati = ParseDecimal(dr["thue_suati"], Decimal.Zero);
                    if (thue_suati == 10)
                    {
                        total_thue10 += ParseDecimal(dr["thue"], Decimal.Zero);
                        total_thue10_nt += ParseDecimal(dr["thue_nt"], Decimal.Zero);
                        total_tien_hang10 += ParseDecimal(dr["tien2"], Decimal.Zero);
                        total_tien_hang10_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero);
                        // Payable is goods plus tax minus discount. Example: tien2 1000, thue 100
                        // and ck 50 add 1050 to total_thanh_toan10.
                        total_thanh_toan10 += ParseDecimal(dr["tien2"], Decimal.Zero) + ParseDecimal(dr["thue"], Decimal.Zero) - ck;
                        total_thanh_toan10_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero) + ParseDecimal(dr["thue_nt"], Decimal.Zero) - ck_nt;
                        // The bucket's code is set whenever a line falls into it; repeated lines
                        // write the same value again.
                        ma_thue10 = "10";
                    }
                    else if (thue_suati == 5)
                    {
                        total_thue5 += ParseDecimal(dr["thue"], Decimal.Zero);
                        total_thue5_nt += ParseDecimal(dr["thue_nt"], Decimal.Zero);
                        total_tien_hang5 += ParseDecimal(dr["tien2"], Decimal.Zero);
                        total_tien_hang5_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero);
                        total_thanh_toan5 += ParseDecimal(dr["tien2"], Decimal.Zero) + ParseDecimal(dr["thue"], Decimal.Zero) - ck;
                        total_thanh_toan5_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero) + ParseDecimal(dr["thue_nt"], Decimal.Zero) - ck_nt;
                        ma_thue5 = "05";
                    }
                    else if (thue_suati == 8)
                    {
                        total_thue8 += ParseDecimal(dr["thue"], Decimal.Zero);
                        total_thue8_nt += ParseDecimal(dr["thue_nt"], Decimal.Zero);
                        total_tien_hang8 += ParseDecimal(dr["tien2"], Decimal.Zero);
                        total_tien_hang8_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero);
                        total_thanh_toan8 += ParseDecimal(dr["tien2"], Decimal.Zero) + ParseDecimal(dr["thue"], Decimal.Zero) - ck;
                        total_thanh_toan8_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero) + ParseDecimal(dr["thue_nt"], Decimal.Zero) - ck_nt;
                        ma_thue8 = "08";
                    }
                    else
                    {
                        // Of the lines with other rates, only those with tax code "KT" or "TH" are
                        // counted as tax-free. Everything else, including a blank code, goes to
                        // the 0 bucket.
                        if (dr["ma_thue_i"].ToString().Trim() == "KT" || dr["ma_thue_i"].ToString().Trim() == "TH")
                        {
                            total_thuefree += ParseDecimal(dr["thue"], Decimal.Zero);
                            total_thuefree_nt += ParseDecimal(dr["thue_nt"], Decimal.Zero);
                            total_tien_hangfree += ParseDecimal(dr["tien2"], Decimal.Zero);
                            total_tien_hangfree_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero);
                            total_thanh_toanfree += ParseDecimal(dr["tien2"], Decimal.Zero) + ParseDecimal(dr["thue"], Decimal.Zero) - ck;
                            total_thanh_toanfree_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero) + ParseDecimal(dr["thue_nt"], Decimal.Zero) - ck_nt;
                            ma_thuefree = "FR";
                        }
                        else
                        {
                            // Also collects lines whose rate is 0, missing or any unrecognised
                            // value.
                            total_thue0 += ParseDecimal(dr["thue"], Decimal.Zero);
                            total_thue0_nt += ParseDecimal(dr["thue_nt"], Decimal.Zero);
                            total_tien_hang0 += ParseDecimal(dr["tien2"], Decimal.Zero);
                            total_tien_hang0_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero);
                            total_thanh_toan0 += ParseDecimal(dr["tien2"], Decimal.Zero) + ParseDecimal(dr["thue"], Decimal.Zero) - ck;
                            total_thanh_toan0_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero) + ParseDecimal(dr["thue_nt"], Decimal.Zero) - ck_nt;
                            ma_thue0 = "00";
                        }
                    }


                }
                // After the loop the last group has not been flushed yet; this writes its totals.
                if (dr_cur != null)
                {
                    dr_cur["t_thuefree"] = total_thuefree;
                    dr_cur["t_thue0"] = total_thue0;
                    dr_cur["t_thue5"] = total_thue5;
                    dr_cur["t_thue8"] = total_thue8;
                    dr_cur["t_thue10"] = total_thue10;
                    dr_cur["t_tien_hangfree"] = total_tien_hangfree;
                    dr_cur["t_tien_hang0"] = total_tien_hang0;
                    dr_cur["t_tien_hang5"] = total_tien_hang5;
                    dr_cur["t_tien_hang8"] = total_tien_hang8;
                    dr_cur["t_tien_hang10"] = total_tien_hang10;
                    dr_cur["t_thanh_toanfree"] = total_thanh_toanfree;
                    dr_cur["t_thanh_toan0"] = total_thanh_toan0;
                    dr_cur["t_thanh_toan5"] = total_thanh_toan5;
                    dr_cur["t_thanh_toan8"] = total_thanh_toan8;
                    dr_cur["t_thanh_toan10"] = total_thanh_toan10;
                    dr_cur["t_thuefree_nt"] = total_thuefree_nt;
                    dr_cur["t_thue0_nt"] = total_thue0_nt;
                    dr_cur["t_thue5_nt"] = total_thue5_nt;
                    dr_cur["t_thue8_nt"] = total_thue8_nt;
                    dr_cur["t_thue10_nt"] = total_thue10_nt;
                    dr_cur["t_tien_hangfree_nt"] = total_tien_hangfree_nt;
                    dr_cur["t_tien_hang0_nt"] = total_tien_hang0_nt;
                    dr_cur["t_tien_hang5_nt"] = total_tien_hang5_nt;
                    dr_cur["t_tien_hang8_nt"] = total_tien_hang8_nt;
                    dr_cur["t_tien_hang10_nt"] = total_tien_hang10_nt;
                    dr_cur["t_thanh_toanfree_nt"] = total_thanh_toanfree_nt;
                    dr_cur["t_thanh_toan0_nt"] = total_thanh_toan0_nt;
                    dr_cur["t_thanh_toan5_nt"] = total_thanh_toan5_nt;
                    dr_cur["t_thanh_toan8_nt"] = total_thanh_toan8_nt;
                    dr_cur["t_thanh_toan10_nt"] = total_thanh_toan10_nt;
                    dr_cur["ma_thuefree"] = ma_thuefree;
                    dr_cur["ma_thue0"] = ma_thue0;
                    dr_cur["ma_thue5"] = ma_thue5;
                    dr_cur["ma_thue8"] = ma_thue8;
                    dr_cur["ma_thue10"] = ma_thue10;
                }
            }
        }
        /// <summary>
        /// Adds the 30 decimal summary columns and the five string bucket-code columns to the
        /// table. Columns that already exist are left alone, so repeated calls are harmless.
        /// </summary>
        private static void AddColumnTax(DataTable tableph)
        {
            // Each check is on the exact column name. An existing column with the same name but
            // another type is kept as it is.
            if (!tableph.Columns.Contains("t_thuefree"))
                tableph.Columns.Add("t_thuefree", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thue0"))
                tableph.Columns.Add("t_thue0", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thue5"))
                tableph.Columns.Add("t_thue5", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thue8"))
                tableph.Columns.Add("t_thue8", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thue10"))
                tableph.Columns.Add("t_thue10", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hangfree"))
                tableph.Columns.Add("t_tien_hangfree", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hang0"))
                tableph.Columns.Add("t_tien_hang0", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hang5"))
                tableph.Columns.Add("t_tien_hang5", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hang8"))
                tableph.Columns.Add("t_tien_hang8", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hang10"))
                tableph.Columns.Add("t_tien_hang10", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toanfree"))
                tableph.Columns.Add("t_thanh_toanfree", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0"))
                tableph.Columns.Add("t_thanh_toan0", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5"))
                tableph.Columns.Add("t_thanh_toan5", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8"))
                tableph.Columns.Add("t_thanh_toan8", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10"))
                tableph.Columns.Add("t_thanh_toan10", typeof(Decimal));

            if (!tableph.Columns.Contains("t_thuefree_nt"))
                tableph.Columns.Add("t_thuefree_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thue0_nt"))
                tableph.Columns.Add("t_thue0_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thue5_nt"))
                tableph.Columns.Add("t_thue5_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thue8_nt"))
                tableph.Columns.Add("t_thue8_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thue10_nt"))
                tableph.Columns.Add("t_thue10_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hangfree_nt"))
                tableph.Columns.Add("t_tien_hangfree_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hang0_nt"))
                tableph.Columns.Add("t_tien_hang0_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hang5_nt"))
                tableph.Columns.Add("t_tien_hang5_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hang8_nt"))
                tableph.Columns.Add("t_tien_hang8_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_tien_hang10_nt"))
                tableph.Columns.Add("t_tien_hang10_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toanfree_nt"))
                tableph.Columns.Add("t_thanh_toanfree_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0_nt"))
                tableph.Columns.Add("t_thanh_toan0_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5_nt"))
                tableph.Columns.Add("t_thanh_toan5_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8_nt"))
                tableph.Columns.Add("t_thanh_toan8_nt", typeof(Decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10_nt"))
                tableph.Columns.Add("t_thanh_toan10_nt", typeof(Decimal));

            // Bucket codes are strings so that the leading zero in "05", "08" and "00" is kept.
            if (!tableph.Columns.Contains("ma_thuefree"))
                tableph.Columns.Add("ma_thuefree", typeof(String));
            if (!tableph.Columns.Contains("ma_thue0"))
                tableph.Columns.Add("ma_thue0", typeof(String));
            if (!tableph.Columns.Contains("ma_thue5"))
                tableph.Columns.Add("ma_thue5", typeof(String));
            if (!tableph.Columns.Contains("ma_thue8"))
                tableph.Columns.Add("ma_thue8", typeof(String));
            if (!tableph.Columns.Contains("ma_thue10"))
                tableph.Columns.Add("ma_thue10", typeof(String));
        }

        /// <summary>
        /// Shows the hint in Vietnamese or English depending on StartupBase.IsVie. The sender is
        /// expected to be a TextBlock.
        /// </summary>
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock f = sender as TextBlock;
            f.ToolTip = (StartupBase.IsVie ? "Kiểm tra tình trạng DN" : " Customer status checking");
        }

        /// <summary>
        /// Looks up the tax code typed in txtMaSoThue and shows the company details in a modal
        /// window placed at the mouse position.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A blank tax code, after trimming, skips the lookup.
            string p = txtMaSoThue.Text.Trim();
            if (p == "")
                return;
            // The TaxInfo constructor does the lookup; IsEmpty then tells whether anything was
            // found.
            SmWeb.Tracuu.TaxInfo info = new SmWeb.Tracuu.TaxInfo(p);

            if (!(info.IsEmpty))
            {
                // The second argument is false, and the window is shown modally as a
                // DalnoLio.Form.
                SmWeb.Tracuu.FrmMstInfo frmMstInfo = new SmWeb.Tracuu.FrmMstInfo(info, false);
                frmMstInfo.SetLocation(SysFunc.GetMousePosition());
                ((DalnoLio.Form)frmMstInfo).ShowDialog();
            }
            else
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + p + "]",
                                 MessageBoxButton.OK, MessageBoxImage.Asterisk); ;
        }

        /// <summary>
        /// Clears fields on a detail row according to its item type. Only types that
        /// StartUp.IsLoai7181 accepts are touched, and the switch acts on "71" and "81" alone.
        /// </summary>
        private void SetEmptyByLoaivt(string loai_vt, DataRecord rec)
        {
            // Other item types keep all their values.
            if (!StartUp.IsLoai7181(loai_vt)) return;
            // A record not yet bound to a data row is ignored. Rows are written through the
            // DataRowView.
            if (rec == null || rec.DataItem == null) return;
            var row = rec.DataItem as DataRowView;
            switch (loai_vt)
            {
                // Type "71" only clears the material account.
                case "71":
                    row["tk_vt"] = "";
                    break;
                // Type "81" sets quantity, prices, amounts, tax, discount and rate to zero in both
                // currencies, and blanks the tax code and tax account, so the line adds nothing to
                // any total.
                case "81":
                    row["so_luong"] = 0;
                    row["gia_nt2"] = row["gia2"] = 0; row["tien_nt2"] = row["tien2"] = 0;
                    row["gia_nt"] = row["gia"] = 0; row["tien_nt"] = row["tien"] = 0;
                    row["thue_nt"] = row["thue"] = 0;
                    row["tl_ck"] = 0; row["ck_nt"] = row["ck"] = 0;
                    row["ma_thue_i"] = "";
                    row["tk_thue_i"] = "";
                    row["thue_suati"] = 0;
                    break;
            }
        }

        /// <summary>
        /// Works like CalTax but writes the bucket totals onto every detail row of dt rather than
        /// onto header rows. It groups by walking the header rows in DsTrans.Tables[0] and
        /// filtering dt on each stt_rec.
        /// </summary>
        public static void CalTax2(DataTable dt)
        {
            // The columns are added before the option check, so dt has them even when the totals
            // are not computed.
            AddColumnTax(dt);
            // With multi-rate tax turned off the method returns early, and the AcceptChanges at
            // the end is not reached.
            if (!StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim().Equals("1")) return;
            // Rows of dt whose stt_rec matches no header row here are never written.
            foreach (DataRow dr in StartUpTrans.DsTrans.Tables[0].Rows)
            {
                var stt_rec = dr["stt_rec"].ToString();
                // Header rows with an empty stt_rec are skipped and their lines get no totals.
                if (string.IsNullOrEmpty(stt_rec)) continue;
                // The query is deferred and runs again in each foreach below. Writing the t_ and
                // ma_thue columns does not change stt_rec or ma_loai, so both passes see the same
                // rows. Lines with ma_loai "90" are left out of the totals and are not written.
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
                // First pass: adds up the document's lines by bucket, with the same rules and
                // payable formula as CalTax.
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
                // Second pass: copies the document's totals onto each of its lines, so all lines
                // of one document carry the same values.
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
            // Marks every row of dt as unchanged, so the values just written do not show as
            // pending edits. Any edits that were pending in dt lose that state as well.
            dt.AcceptChanges();
        }
        /// <summary>
        /// Lets the user pick documents to attach to the current record and appends their ids and
        /// file names to the header's doc_ids and doc_files.
        /// </summary>
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView dv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var currec = dv["stt_rec"].ToString();
            // The lookup uses the record's stt_rec and the document type code. A null result means
            // nothing was chosen, and the header is left unchanged.
            Smdmdoc.Doc doc = Smdmdoc.Doc.GetFiles(currec, StartupBase.Ma_ct);
            if (doc == null) return;
            var doc_ids = dv["doc_ids"].ToString().Trim();
            var doc_files = dv["doc_files"].ToString().Trim();
            // New ids and names are joined onto the trimmed existing values with
            // Smdmdoc.Doc.Concat, in the same order for both, so the two lists stay in step.
            doc_ids = Smdmdoc.Doc.Concat(doc_ids, doc.Doc_Ids);
            doc_files = Smdmdoc.Doc.Concat(doc_files, doc.Doc_FileNames);
            dv["doc_ids"] = doc_ids;
            dv["doc_files"] = doc_files;
        }
        /// <summary>
        /// Runs a grid action on all selected records. Actions other than "DEL" and "COPY" do
        /// nothing.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, String action)
        {
            if (grd == null) return;
            // With no selected records the method returns before any action runs.
            DataRecord[] reccords = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (reccords.Length == 0) return;
            // grd is cast to DalnoLio.DataGridView for both actions, so any other grid type
            // arrives there as null.
            switch (action)
            {

                case "DEL": DelMultiRecord(reccords, grd as DalnoLio.DataGridView, "ma_vt");
                    break;
                case "COPY": CopyMultiRecord(reccords, grd as DalnoLio.DataGridView, "ma_vt");
                    break;
            }
        }
        /// <summary>
        /// Deletes the selected rows from the grid's underlying table after a confirmation,
        /// recomputes totals and puts the active record back near where it was.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, String activecolumn)
        {
            #region pp2: dùng activerow
            if (reccords.Length == 0) return;
            // The question defaults to No, so deletion needs an explicit Yes.
            var nRow = ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?",
                          MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (nRow == MessageBoxResult.No) return;
            // Any edit in progress is dropped first, so a half-edited cell is not written to a row
            // that is about to be removed.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            // The position to return to is the active record's index, or the first selected
            // record's index when none is active.
            var rec = grd.ActiveRecord as DataRecord;
            if (rec == null) rec = reccords[0];
            // Example: 5 records, active at index 4, two deleted. Three are left, so the index is
            // clamped to 2, the last record.
            var index = rec.Index;

            var srcdataview = grd.DataSource as System.Data.DataView;
            var dt = srcdataview.Table;
            // All rows are collected before any removal. Removing first would shift the view
            // indexes and hit the wrong rows. Each record gives its own row, whatever the grid order.
            var rows = reccords.Select(r => ((DataRowView)r.DataItem).Row).ToList();
            foreach (var row in rows)
                dt.Rows.Remove(row);
            // Accepting changes makes the removals final in the table, and its row states no
            // longer show them as deletions.
            dt.AcceptChanges();
            // Totals are recomputed after the rows are gone, so they no longer include the deleted
            // lines.
            Sum_ALL();
            if (grd.Records.Count == 0) return;
            // If the grid is now empty the method has already returned, so the clamped index is
            // always valid here.
            if (index >= grd.Records.Count) index = grd.Records.Count - 1;
            grd.ActiveRecord = grd.Records[index];
            #endregion
        }
        /// <summary>
        /// Copies the selected records through CopyRecord and then recomputes the totals so they
        /// include the new lines.
        /// </summary>
        private void CopyMultiRecord(DataRecord[] records, DataGridView grd, String activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            Sum_ALL();
        }
        /// <summary>
        /// Handles an item-code change from the autocomplete box. It only continues when a matching
        /// row was picked and passes that row to the overload that takes it.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            // Without a chosen result row the cell keeps its typed value, and nothing else is
            // updated.
            if (txt.RowResult == null) return;
            OnMa_vt_Changed(cell, txt.RowResult);
        }

    }
}
