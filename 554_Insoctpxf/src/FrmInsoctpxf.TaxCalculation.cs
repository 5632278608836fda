/*
 * Works out and spreads tax figures for a voucher made of one header row and its detail rows, and
 * keeps the header's invoice-party fields (name, address, tax code, e-invoice email) in step with
 * the customer catalog. In single-tax mode, PhanBoThueInCT_CBTien splits the header's tax totals
 * across the detail rows in proportion to each row's amount. In multi-tax mode, CalTax and CalTax2
 * group amounts by VAT rate into per-rate columns, which AddColumnTax first adds if missing. The
 * VAT-info methods move values between three sets of header fields: catalog copies ending in
 * _dmkh, manual overrides, and the displayed fields that DisplayVATInfoInPh picks between.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using static JalroTra.Sys;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;

namespace Insoctpxf
{
    public partial class FrmInsoctpxf : FormTrans
    {
        /// <summary>
        /// Spreads the header's t_thue and t_thue_nt over the detail rows in proportion to each
        /// row's amount, then puts any rounding remainder on the first row so that the row taxes
        /// add up to the header totals. It writes the results straight into DsTrans and commits
        /// them with AcceptChanges. Any exception is logged and not rethrown, so callers go on with
        /// whatever rows were already changed.
        /// </summary>
        private void PhanBoThueInCT_CBTien()
        {
            try
            {
                // Proportional splitting runs only in single-tax mode; in e-invoice or multi-tax
                // mode the per-row taxes are left as they are.
                if (IsInEInvoice.Value) return;
                if (StartUp.M_MUTI_TAX_HDDT == "1") return;

                // With no detail rows there is nothing to spread, and the DefaultView[0] reads
                // below would fail.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0)
                    return;
                //---Thuc hien tinh lai t_thue, t_thue_nt--<
                DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // Every amount comes in pairs: the *_nt column holds the foreign-currency figure
                // and the plain column holds the base-currency figure.
                decimal ty_gia = Data.ToDec(r["ty_gia"]);
                string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();
                decimal thue_nt = Data.ToDec(r["t_thue_nt"]), thue = Data.ToDec(r["t_thue"]), tien_nt = Data.ToDec(r["t_tien_nt"]), tien = Data.ToDec(r["t_tien"]);
                // old_tien keeps the stored header amount. It stays the divisor for the
                // base-currency shares even after tien is replaced by the amount recomputed from
                // the exchange rate.
                decimal old_tien = tien, old_tien_nt = tien_nt;
                // This is the header amount rebuilt from the foreign amount. For example,
                // t_tien_nt 100 at ty_gia 23000 gives 2,300,000 before rounding to M_ROUND.
                decimal new_tien = SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);

                decimal tienph_i = 0, thue_i = 0, thuenph_i = 0;
                bool first_update_t_tien = false;
                // The header amount is left alone when there is no exchange rate or when the
                // amount has been edited by hand (sua_tien = "1"). In either case the flag starts
                // as true, so the correction below is skipped.
                if (ty_gia == 0 || StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() == "1")
                    first_update_t_tien = true;
                int first_ind = -1; decimal t_thue = 0, t_thue_nt = 0;
                DataRowView r1;
                for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                {
                    // tienph_i is the row's foreign amount and thue_i starts as the row's base
                    // amount. Both are then used as the weights for that row's share of the tax.
                    r1 = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                    tienph_i = Data.ToDec(r1["tien_nt"]);
                    thue_i = Data.ToDec(r1["tien"]);

                    // The gap between the recomputed and the stored header amount is added once,
                    // to the first row that has both a foreign and a base amount. For example,
                    // stored 2,299,999 against recomputed 2,300,000 adds 1 to that row.
                    if (tienph_i != 0 && thue_i != 0)
                    {
                        //---Cap nhat tong thanh toan---<
                        if (!first_update_t_tien)
                        {
                            thue_i += new_tien - tien;
                            tien = new_tien;
                            r1["tien"] = thue_i;
                            // This writes to the header row at index iRow, while the other header
                            // reads in this method use DefaultView[0].
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien"] = tien;
                            first_update_t_tien = true;
                        }
                    }
                    // When the currency is not the base currency (M_MA_NT0), a zero weight gives a
                    // zero share straight away. In either branch a zero header amount also gives a
                    // share of zero instead of a division by zero.
                    if (txtma_nt.Text != Option.M_MA_NT0)
                    {
                        // Foreign share = row foreign amount / header foreign amount × header
                        // foreign tax. For example, 40 / 100 × 10 = 4, rounded to M_ROUND_NT.
                        if (tienph_i == 0) thuenph_i = 0;
                        else
                            thuenph_i = (tien_nt == 0) ? 0 : SysFunc.Round(tienph_i / tien_nt * thue_nt, StartUpTrans.M_ROUND_NT);
                        if (thue_i == 0) thue_i = 0;
                        else
                            thue_i = (old_tien == 0) ? 0 : SysFunc.Round(thue_i / old_tien * thue, StartUpTrans.M_ROUND);
                    }
                    else
                    {
                        thuenph_i = (tien_nt == 0) ? 0 : SysFunc.Round(tienph_i / tien_nt * thue_nt, StartUpTrans.M_ROUND_NT);
                        thue_i = (old_tien == 0) ? 0 : SysFunc.Round(thue_i / old_tien * thue, StartUpTrans.M_ROUND);
                    }
                    // Each row's share is stored and also added to the running totals. The
                    // rounding step below compares those totals with the header figures.
                    r1["thue_nt"] = thuenph_i;
                    r1["thue"] = thue_i;
                    t_thue += thue_i;
                    t_thue_nt += thuenph_i;

                    // backup index of first row
                    if (first_ind == -1) first_ind = i;
                    //-------------------
                    r1["tk_thue_i"] = txtTk_thue_co.Text;
                    // Each detail row is also stamped with the header's tax account, tax code and
                    // tax rate from the form controls.
                    r1["ma_thue_i"] = txtMa_thue.Text;
                    r1["thue_suati"] = txtThue_suat.nValue;
                }

                // fix rounding
                if (first_ind != -1)
                {
                    // first_ind is set on the first pass, so it is 0 whenever the view has rows.
                    // For example, a tax of 10 split over three equal rows gives 3.33 three times
                    // at two decimals, a total of 9.99, so the first row gets the extra 0.01.
                    if (thue != t_thue) StartUpTrans.DsTrans.Tables[1].DefaultView[first_ind]["thue"] = Data.ToDec(StartUpTrans.DsTrans.Tables[1].DefaultView[first_ind]["thue"]) + (thue - t_thue);
                    if (thue_nt != t_thue_nt) StartUpTrans.DsTrans.Tables[1].DefaultView[first_ind]["thue_nt"] = Data.ToDec(StartUpTrans.DsTrans.Tables[1].DefaultView[first_ind]["thue_nt"]) + (thue_nt - t_thue_nt);
                }

                // AcceptChanges marks every header and detail row as unchanged, so these edits no
                // longer show up as pending modifications in the row states.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                //---Thuc hien tinh lai t_thue, t_tien_nt--<
            }
            catch (Exception ex)
            {
                // Errors are reported through ErrorLog, and the method just returns.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// When tax editing is switched off, each grid record's tax is worked out again through
        /// UpdateTienThue. After that, UpdateTongThue runs once so the totals are built from the
        /// refreshed rows.
        /// </summary>
        private void ChkSuaThue_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (DataRecord record in GrdCt.Records)
                UpdateTienThue(record);

            UpdateTongThue();
        }
        /// <summary>
        /// Ham tinh Cac Thue dua vao tablect
        /// </summary>
        /// <param name="tableph">Table master</param>
        /// <param name="tablect">Table Details</param>
        public static void CalTax(DataTable tableph, DataTable tablect)
        {
            // The per-rate columns are added to the master table even in single-tax mode. Code
            // that reads them can then expect them to exist, though they hold DBNull until filled.
            AddColumnTax(tableph);

            // Per-rate totals are filled in only when multi-tax e-invoicing (M_MUTI_TAX_HDDT =
            // "1") is on.
            if (StartUp.M_MUTI_TAX_HDDT != "1")
                return;

            // Sorting the details by stt_rec puts all rows of one voucher next to each other,
            // which the single-pass group break below relies on. Sorting the master by stt_rec is
            // what FindRows needs to look up by that key.
            var masterView = new DataView(tableph);
            var detailsView = new DataView(tablect);
            masterView.Sort = "stt_rec";
            detailsView.Sort = "stt_rec,ma_thue_i";
            
            // These are the running totals for the current voucher, one per rate bucket (10, 5, 8,
            // 0, exempt). Each one exists for tax, goods amount and payment, in both base and
            // foreign currency.
            decimal t_thue10 = 0, t_thue5 = 0, t_thue8 = 0, t_thue0 = 0, t_thuefree = 0;
            decimal t_thue10_nt = 0, t_thue5_nt = 0, t_thue8_nt = 0, t_thue0_nt = 0, t_thuefree_nt = 0;

            decimal t_tien_hang10 = 0, t_tien_hang5 = 0, t_tien_hang8 = 0, t_tien_hang0 = 0, t_tien_hangfree = 0;
            decimal t_tien_hang10_nt = 0, t_tien_hang5_nt = 0, t_tien_hang8_nt = 0, t_tien_hang0_nt = 0, t_tien_hangfree_nt = 0;

            decimal t_thanh_toan10 = 0, t_thanh_toan5 = 0, t_thanh_toan8 = 0, t_thanh_toan0 = 0, t_thanh_toanfree = 0;
            decimal t_thanh_toan10_nt = 0, t_thanh_toan5_nt = 0, t_thanh_toan8_nt = 0, t_thanh_toan0_nt = 0, t_thanh_toanfree_nt = 0;

            string ma_thue10 = "", ma_thue5 = "", ma_thue8 = "", ma_thue0 = "", ma_thuefree = "";
            // The starting value "@" differs from the first stt_rec, so the very first detail row
            // sets off a group break and a master lookup.
            string stt_rec = "@";

            DataRowView master = null;
            foreach (DataRowView detail in detailsView)
            {
                string dihsStt_rec = detail["stt_rec"].ToString();
                // A new stt_rec closes the previous voucher. Its totals are written to its master
                // row, then every total is reset for the new voucher.
                if (stt_rec != dihsStt_rec)
                {
                    if (master != null)
                    {
                        master["t_thuefree"] = t_thuefree;
                        master["t_thue0"] = t_thue0;
                        master["t_thue5"] = t_thue5;
                        master["t_thue8"] = t_thue8;
                        master["t_thue10"] = t_thue10;

                        master["t_tien_hangfree"] = t_tien_hangfree;
                        master["t_tien_hang0"] = t_tien_hang0;
                        master["t_tien_hang5"] = t_tien_hang5;
                        master["t_tien_hang8"] = t_tien_hang8;
                        master["t_tien_hang10"] = t_tien_hang10;

                        master["t_thanh_toanfree"] = t_thanh_toanfree;
                        master["t_thanh_toan0"] = t_thanh_toan0;
                        master["t_thanh_toan5"] = t_thanh_toan5;
                        master["t_thanh_toan8"] = t_thanh_toan8;
                        master["t_thanh_toan10"] = t_thanh_toan10;

                        //third
                        master["t_thuefree_nt"] = t_thuefree_nt;
                        master["t_thue0_nt"] = t_thue0_nt;
                        master["t_thue5_nt"] = t_thue5_nt;
                        master["t_thue8_nt"] = t_thue8_nt;
                        master["t_thue10_nt"] = t_thue10_nt;

                        master["t_tien_hangfree_nt"] = t_tien_hangfree_nt;
                        master["t_tien_hang0_nt"] = t_tien_hang0_nt;
                        master["t_tien_hang5_nt"] = t_tien_hang5_nt;
                        master["t_tien_hang8_nt"] = t_tien_hang8_nt;
                        master["t_tien_hang10_nt"] = t_tien_hang10_nt;

                        master["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                        master["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                        master["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                        master["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                        master["t_thanh_toan10_nt"] = t_thanh_toan10_nt;

                        //forth
                        master["ma_thuefree"] = ma_thuefree;
                        master["ma_thue0"] = ma_thue0;
                        master["ma_thue5"] = ma_thue5;
                        master["ma_thue8"] = ma_thue8;
                        master["ma_thue10"] = ma_thue10;
                    }

                    t_thue10 = 0; t_thue5 = 0; t_thue8 = 0; t_thue0 = 0; t_thuefree = 0;
                    t_thue10_nt = 0; t_thue5_nt = 0; t_thue8_nt = 0; t_thue0_nt = 0; t_thuefree_nt = 0;

                    t_tien_hang10 = 0; t_tien_hang5 = 0; t_tien_hang8 = 0; t_tien_hang0 = 0; t_tien_hangfree = 0;
                    t_tien_hang10_nt = 0; t_tien_hang5_nt = 0; t_tien_hang8_nt = 0; t_tien_hang0_nt = 0; t_tien_hangfree_nt = 0;

                    t_thanh_toan10 = 0; t_thanh_toan5 = 0; t_thanh_toan8 = 0; t_thanh_toan0 = 0; t_thanh_toanfree = 0;
                    t_thanh_toan10_nt = 0; t_thanh_toan5_nt = 0; t_thanh_toan8_nt = 0; t_thanh_toan0_nt = 0; t_thanh_toanfree_nt = 0;

                    // A rate code stays "" unless at least one row of the voucher falls into that
                    // bucket.
                    ma_thue10 = ""; ma_thue5 = ""; ma_thue8 = ""; ma_thue0 = ""; ma_thuefree = "";
                    stt_rec = dihsStt_rec;

                    // If no master row has this stt_rec, master becomes null. The rows of this
                    // group are then never written anywhere, and the first of them is not even
                    // added up.
                    DataRowView[] drv = masterView.FindRows(dihsStt_rec);
                    if (drv.Length == 0)
                    {
                        master = null;
                        continue;
                    }
                    master = drv[0];
                }

                // Rates 10, 5 and 8 each have their own bucket. Any other rate goes to the exempt
                // bucket when ma_thue_i is "KT", and to the zero-rate bucket otherwise.
                decimal detail_thue_suati = Data.ToDec(detail["thue_suati"]);
                if (detail_thue_suati == 10)
                {
                    t_thue10 += Data.ToDec(detail["thue"]);
                    t_thue10_nt += Data.ToDec(detail["thue_nt"]);
                    t_tien_hang10 += Data.ToDec(detail["tien"]);
                    t_tien_hang10_nt += Data.ToDec(detail["tien_nt"]);
                    ma_thue10 = "10";
                }
                else if (detail_thue_suati == 5)
                {
                    t_thue5 += Data.ToDec(detail["thue"]);
                    t_thue5_nt += Data.ToDec(detail["thue_nt"]);
                    t_tien_hang5 += Data.ToDec(detail["tien"]);
                    t_tien_hang5_nt += Data.ToDec(detail["tien_nt"]);
                    ma_thue5 = "05";
                }
                else if (detail_thue_suati == 8)
                {
                    t_thue8 += Data.ToDec(detail["thue"]);
                    t_thue8_nt += Data.ToDec(detail["thue_nt"]);
                    t_tien_hang8 += Data.ToDec(detail["tien"]);
                    t_tien_hang8_nt += Data.ToDec(detail["tien_nt"]);
                    ma_thue8 = "08";
                }
                else
                {
                    if (detail["ma_thue_i"].ToString().Trim() == "KT")
                    {
                        t_thuefree += Data.ToDec(detail["thue"]);
                        t_thuefree_nt += Data.ToDec(detail["thue_nt"]);
                        t_tien_hangfree += Data.ToDec(detail["tien"]);
                        t_tien_hangfree_nt += Data.ToDec(detail["tien_nt"]);
                        ma_thuefree = "FR";
                    }
                    else
                    {
                        t_thue0 += Data.ToDec(detail["thue"]);
                        t_thue0_nt += Data.ToDec(detail["thue_nt"]);
                        t_tien_hang0 += Data.ToDec(detail["tien"]);
                        t_tien_hang0_nt += Data.ToDec(detail["tien_nt"]);
                        ma_thue0 = "00";
                    }
                }

                // Payment per bucket = goods amount + tax, worked out again after every row so it
                // is current whenever a group break writes it. For example, goods of 300 and tax
                // of 30 at 10% give t_thanh_toan10 = 330.
                t_thanh_toanfree = t_tien_hangfree + t_thuefree;
                t_thanh_toanfree_nt = t_tien_hangfree_nt + t_thuefree_nt;

                t_thanh_toan0 = t_tien_hang0 + t_thue0;
                t_thanh_toan0_nt = t_tien_hang0_nt + t_thue0_nt;

                t_thanh_toan5 = t_tien_hang5 + t_thue5;
                t_thanh_toan5_nt = t_tien_hang5_nt + t_thue5_nt;

                t_thanh_toan8 = t_tien_hang8 + t_thue8;
                t_thanh_toan8_nt = t_tien_hang8_nt + t_thue8_nt;

                t_thanh_toan10 = t_tien_hang10 + t_thue10;
                t_thanh_toan10_nt = t_tien_hang10_nt + t_thue10_nt;
            }

            // The last voucher never meets a group break inside the loop, so its totals are
            // written here. If there are no detail rows, master is still null and nothing is
            // written.
            if (master != null)
            {
                master["t_thuefree"] = t_thuefree;
                master["t_thue0"] = t_thue0;
                master["t_thue5"] = t_thue5;
                master["t_thue8"] = t_thue8;
                master["t_thue10"] = t_thue10;

                master["t_tien_hangfree"] = t_tien_hangfree;
                master["t_tien_hang0"] = t_tien_hang0;
                master["t_tien_hang5"] = t_tien_hang5;
                master["t_tien_hang8"] = t_tien_hang8;
                master["t_tien_hang10"] = t_tien_hang10;

                master["t_thanh_toanfree"] = t_thanh_toanfree;
                master["t_thanh_toan0"] = t_thanh_toan0;
                master["t_thanh_toan5"] = t_thanh_toan5;
                master["t_thanh_toan8"] = t_thanh_toan8;
                master["t_thanh_toan10"] = t_thanh_toan10;

                //third
                master["t_thuefree_nt"] = t_thuefree_nt;
                master["t_thue0_nt"] = t_thue0_nt;
                master["t_thue5_nt"] = t_thue5_nt;
                master["t_thue8_nt"] = t_thue8_nt;
                master["t_thue10_nt"] = t_thue10_nt;

                master["t_tien_hangfree_nt"] = t_tien_hangfree_nt;
                master["t_tien_hang0_nt"] = t_tien_hang0_nt;
                master["t_tien_hang5_nt"] = t_tien_hang5_nt;
                master["t_tien_hang8_nt"] = t_tien_hang8_nt;
                master["t_tien_hang10_nt"] = t_tien_hang10_nt;

                master["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                master["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                master["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                master["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                master["t_thanh_toan10_nt"] = t_thanh_toan10_nt;

                //forth
                master["ma_thuefree"] = ma_thuefree;
                master["ma_thue0"] = ma_thue0;
                master["ma_thue5"] = ma_thue5;
                master["ma_thue8"] = ma_thue8;
                master["ma_thue10"] = ma_thue10;
            }
        }
        /// <summary>
        /// Calculate Tax
        /// </summary>
        /// <param name="dt">Table with column thue_suati and thue_nt,thue</param>
        public static void CalTax2(DataTable dt)
        {
            // It uses the same rate buckets as CalTax. However, the totals are copied onto every
            // detail row in dt instead of onto a master row, and the vouchers are taken from the
            // header rows in DsTrans.Tables[0].
            AddColumnTax(dt);

            if (StartUp.M_MUTI_TAX_HDDT != "1")
                return;
            // Header rows with an empty stt_rec are skipped. Rows of dt whose stt_rec matches no
            // header row are left unchanged.
            foreach (DataRow r in StartUpTrans.DsTrans.Tables[0].Rows)
            {
                var stt_rec = r["stt_rec"].ToString();
                if (string.IsNullOrEmpty(stt_rec))
                    continue;
                // The match is an exact string comparison with no trimming. This filter is a
                // deferred query that is run again by each of the two loops below, and both runs
                // see the same rows because stt_rec is not changed in between.
                var _ct = dt.AsEnumerable().Where(x => x["stt_rec"].ToString().Equals(stt_rec));

                decimal t_thue10 = 0, t_thue5 = 0, t_thue8 = 0, t_thue0 = 0, t_thuefree = 0;
                decimal t_thue10_nt = 0, t_thue5_nt = 0, t_thue8_nt = 0, t_thue0_nt = 0, t_thuefree_nt = 0;

                decimal t_tien_hang10 = 0, t_tien_hang5 = 0, t_tien_hang8 = 0, t_tien_hang0 = 0, t_tien_hangfree = 0;
                decimal t_tien_hang10_nt = 0, t_tien_hang5_nt = 0, t_tien_hang8_nt = 0, t_tien_hang0_nt = 0, t_tien_hangfree_nt = 0;

                decimal t_thanh_toan10 = 0, t_thanh_toan5 = 0, t_thanh_toan8 = 0, t_thanh_toan0 = 0, t_thanh_toanfree = 0;
                decimal t_thanh_toan10_nt = 0, t_thanh_toan5_nt = 0, t_thanh_toan8_nt = 0, t_thanh_toan0_nt = 0, t_thanh_toanfree_nt = 0;

                string ma_thue10 = "", ma_thue5 = "", ma_thue8 = "", ma_thue0 = "", ma_thuefree = "";

                // First pass: add up each matching row into its rate bucket, using the same rules
                // and codes as CalTax.
                foreach (var detail in _ct)
                {
                    decimal detail_thue_suati = Data.ToDec(detail["thue_suati"]);
                    if (detail_thue_suati == 10)
                    {
                        t_thue10 += Data.ToDec(detail["thue"]);
                        t_thue10_nt += Data.ToDec(detail["thue_nt"]);
                        t_tien_hang10 += Data.ToDec(detail["tien"]);
                        t_tien_hang10_nt += Data.ToDec(detail["tien_nt"]);
                        ma_thue10 = "10";
                    }
                    else if (detail_thue_suati == 5)
                    {
                        t_thue5 += Data.ToDec(detail["thue"]);
                        t_thue5_nt += Data.ToDec(detail["thue_nt"]);
                        t_tien_hang5 += Data.ToDec(detail["tien"]);
                        t_tien_hang5_nt += Data.ToDec(detail["tien_nt"]);
                        ma_thue5 = "05";
                    }
                    else if (detail_thue_suati == 8)
                    {
                        t_thue8 += Data.ToDec(detail["thue"]);
                        t_thue8_nt += Data.ToDec(detail["thue_nt"]);
                        t_tien_hang8 += Data.ToDec(detail["tien"]);
                        t_tien_hang8_nt += Data.ToDec(detail["tien_nt"]);
                        ma_thue8 = "08";
                    }
                    else
                    {
                        if (detail["ma_thue_i"].ToString().Trim() == "KT")
                        {
                            t_thuefree += Data.ToDec(detail["thue"]);
                            t_thuefree_nt += Data.ToDec(detail["thue_nt"]);
                            t_tien_hangfree += Data.ToDec(detail["tien"]);
                            t_tien_hangfree_nt += Data.ToDec(detail["tien_nt"]);
                            ma_thuefree = "FR";
                        }
                        else
                        {
                            t_thue0 += Data.ToDec(detail["thue"]);
                            t_thue0_nt += Data.ToDec(detail["thue_nt"]);
                            t_tien_hang0 += Data.ToDec(detail["tien"]);
                            t_tien_hang0_nt += Data.ToDec(detail["tien_nt"]);
                            ma_thue0 = "00";
                        }
                    }

                    t_thanh_toanfree = t_tien_hangfree + t_thuefree;
                    t_thanh_toanfree_nt = t_tien_hangfree_nt + t_thuefree_nt;

                    t_thanh_toan0 = t_tien_hang0 + t_thue0;
                    t_thanh_toan0_nt = t_tien_hang0_nt + t_thue0_nt;

                    t_thanh_toan5 = t_tien_hang5 + t_thue5;
                    t_thanh_toan5_nt = t_tien_hang5_nt + t_thue5_nt;

                    t_thanh_toan8 = t_tien_hang8 + t_thue8;
                    t_thanh_toan8_nt = t_tien_hang8_nt + t_thue8_nt;

                    t_thanh_toan10 = t_tien_hang10 + t_thue10;
                    t_thanh_toan10_nt = t_tien_hang10_nt + t_thue10_nt;
                }

                // Second pass: give every row of the voucher the same complete set of per-rate
                // totals and codes.
                foreach (var detail in _ct)
                {
                    if (detail == null)
                        continue;
                    detail["t_thuefree"] = t_thuefree;
                    detail["t_thue0"] = t_thue0;
                    detail["t_thue5"] = t_thue5;
                    detail["t_thue8"] = t_thue8;
                    detail["t_thue10"] = t_thue10;

                    detail["t_tien_hangfree"] = t_tien_hangfree;
                    detail["t_tien_hang0"] = t_tien_hang0;
                    detail["t_tien_hang5"] = t_tien_hang5;
                    detail["t_tien_hang8"] = t_tien_hang8;
                    detail["t_tien_hang10"] = t_tien_hang10;

                    detail["t_thanh_toanfree"] = t_thanh_toanfree;
                    detail["t_thanh_toan0"] = t_thanh_toan0;
                    detail["t_thanh_toan5"] = t_thanh_toan5;
                    detail["t_thanh_toan8"] = t_thanh_toan8;
                    detail["t_thanh_toan10"] = t_thanh_toan10;

                    //third
                    detail["t_thuefree_nt"] = t_thuefree_nt;
                    detail["t_thue0_nt"] = t_thue0_nt;
                    detail["t_thue5_nt"] = t_thue5_nt;
                    detail["t_thue8_nt"] = t_thue8_nt;
                    detail["t_thue10_nt"] = t_thue10_nt;

                    detail["t_tien_hangfree_nt"] = t_tien_hangfree_nt;
                    detail["t_tien_hang0_nt"] = t_tien_hang0_nt;
                    detail["t_tien_hang5_nt"] = t_tien_hang5_nt;
                    detail["t_tien_hang8_nt"] = t_tien_hang8_nt;
                    detail["t_tien_hang10_nt"] = t_tien_hang10_nt;

                    detail["t_thanh_toanfree_nt"] = t_thanh_toanfree_nt;
                    detail["t_thanh_toan0_nt"] = t_thanh_toan0_nt;
                    detail["t_thanh_toan5_nt"] = t_thanh_toan5_nt;
                    detail["t_thanh_toan8_nt"] = t_thanh_toan8_nt;
                    detail["t_thanh_toan10_nt"] = t_thanh_toan10_nt;

                    detail["ma_thuefree"] = ma_thuefree;
                    detail["ma_thue0"] = ma_thue0;
                    detail["ma_thue5"] = ma_thue5;
                    detail["ma_thue8"] = ma_thue8;
                    detail["ma_thue10"] = ma_thue10;
                }
            }
            // Commits every change in dt, so the filled totals do not count as pending edits.
            dt.AcceptChanges();
        }
        /// <summary>
        ///  Add Column Tax
        /// </summary>
        /// <param name="tableph">Table Master or table contain</param>
        private static void AddColumnTax(DataTable tableph)
        {
            // Each column is added only if it is missing, so calling this again on the same table
            // does nothing more. There are 30 decimal total columns (5 buckets × tax, goods and
            // payment × base and foreign) plus 5 string rate-code columns.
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

            if (!tableph.Columns.Contains("t_thanh_toanfree")) tableph.Columns.Add("t_thanh_toanfree", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0")) tableph.Columns.Add("t_thanh_toan0", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5")) tableph.Columns.Add("t_thanh_toan5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5")) tableph.Columns.Add("t_thanh_toan5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8")) tableph.Columns.Add("t_thanh_toan8", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10")) tableph.Columns.Add("t_thanh_toan10", typeof(decimal));

            if (!tableph.Columns.Contains("t_thuefree_nt")) tableph.Columns.Add("t_thuefree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue0_nt")) tableph.Columns.Add("t_thue0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue5_nt")) tableph.Columns.Add("t_thue5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue8_nt")) tableph.Columns.Add("t_thue8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue10_nt")) tableph.Columns.Add("t_thue10_nt", typeof(decimal));

            if (!tableph.Columns.Contains("t_tien_hangfree_nt")) tableph.Columns.Add("t_tien_hangfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang0_nt")) tableph.Columns.Add("t_tien_hang0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang5_nt")) tableph.Columns.Add("t_tien_hang5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang8_nt")) tableph.Columns.Add("t_tien_hang8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang10_nt")) tableph.Columns.Add("t_tien_hang10_nt", typeof(decimal));

            if (!tableph.Columns.Contains("t_thanh_toanfree_nt")) tableph.Columns.Add("t_thanh_toanfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0_nt")) tableph.Columns.Add("t_thanh_toan0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5_nt")) tableph.Columns.Add("t_thanh_toan5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8_nt")) tableph.Columns.Add("t_thanh_toan8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10_nt")) tableph.Columns.Add("t_thanh_toan10_nt", typeof(decimal));

            if (!tableph.Columns.Contains("ma_thuefree")) tableph.Columns.Add("ma_thuefree", typeof(string));
            if (!tableph.Columns.Contains("ma_thue0")) tableph.Columns.Add("ma_thue0", typeof(string));
            if (!tableph.Columns.Contains("ma_thue5")) tableph.Columns.Add("ma_thue5", typeof(string));
            if (!tableph.Columns.Contains("ma_thue8")) tableph.Columns.Add("ma_thue8", typeof(string));
            if (!tableph.Columns.Contains("ma_thue10")) tableph.Columns.Add("ma_thue10", typeof(string));
        }
        /// <summary>
        /// Copies the chosen catalog customer's name, second name, address and tax code, trimmed,
        /// into the header's _dmkh fields.
        /// </summary>
        private void UpdateVATInfo(DataRow kh, object sender)
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            r["ten_kh_dmkh"] = kh["ten_kh"].ToString().Trim();
            r["ten_kh2_dmkh"] = kh["ten_kh2"].ToString().Trim();
            r["dia_chi_dmkh"] = kh["dia_chi"].ToString().Trim();
            r["ma_so_thue_dmkh"] = kh["ma_so_thue"].ToString().Trim();
            // The email is copied only when the catalog row has that column. Otherwise
            // e_mail_hddt_dmkh keeps whatever value it had before.
            if (kh.Table.Columns.Contains("e_mail_hddt"))
                r["e_mail_hddt_dmkh"] = kh["e_mail_hddt"].ToString().Trim();

            // With a null sender, only the catalog copies are refreshed. With a sender, the
            // displayed fields are also reset from the catalog.
            if (sender != null)
                CopyVATInfoInPh();
        }

        /// <summary>
        /// Clears the manual override fields and fills the displayed fields from the catalog
        /// copies. With the overrides blank, DisplayVATInfoInPh later falls back to these same
        /// catalog values.
        /// </summary>
        private void CopyVATInfoInPh()
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            r["ten_kh_thue"] = "";
            r["dia_chi"] = "";
            r["ma_so_thue"] = "";
            r["e_mail_hddt"] = "";
            r["ten_kh"] = r["ten_kh_dmkh"];
            r["ten_kh2"] = r["ten_kh2_dmkh"];
            r["dia_chi_ph"] = r["dia_chi_dmkh"];
            r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
            r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
        }

        /// <summary>
        /// Returns true when saving may go on. When the catalog has no tax code and is_show_vat is
        /// "1", it returns true without showing the customer-info dialog.
        /// </summary>
        private bool ShowFrmKHInfo()
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            if (r["ma_so_thue_dmkh"].ToString().Trim() == "" && r["is_show_vat"].ToString().Trim() == "1")
                return true;
            else
            {
                // The dialog is modal. If it reports an error, the method returns false and the
                // checks below do not run.
                FrmKHInfo f = null;
                f = new FrmKHInfo();
                f.ShowDialog();
                if (f.isError)
                    return false;
                // Only a tax code that is not blank goes through the checksum test. A blank code
                // is accepted.
                string ma_so_thue = r["ma_so_thue"].ToString().Trim();
                if (!f.isError && ma_so_thue != "" && !SysFunc.CheckSumMaSoThue(ma_so_thue))
                {
                    // When M_MST_CHECK is not "1", a failed checksum blocks saving and moves focus
                    // to the tax-code box. When it is "1", the user only gets a warning and saving
                    // goes on.
                    if (!StartUpTrans.M_MST_CHECK.Equals("1"))
                    {
                        ExMessageBox.Show(710, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_so_thue.Focus();
                        return false;
                    }
                    //---Xac nhan--<
                    ExMessageBox.Show(705, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    //---Xac nhan--<
                }
                // The language setting decides which name column must be filled: ten_kh for "V",
                // ten_kh2 for anything else.
                string ten_kh = r[StartUpTrans.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString().Trim();
                // If that name is blank, the customer lookup is started again and its lost-focus
                // handler is called, so the names are filled back in from the catalog.
                if (ten_kh == "")
                {
                    txtMa_kh.SearchInit();
                    txtMa_kh_PreviewLostFocus(txtMa_kh, null);
                }
                // isError was already tested above, so reaching this line means the result is
                // true.
                return !f.isError;
            }
        }

        #region Other

        /// <summary>
        /// Turning on manual invoice-party editing loads the header's current override values into
        /// the edit boxes.
        /// </summary>
        private void txtsua_kh_thue_Checked(object sender, RoutedEventArgs e)
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            txtTen_kh_gc.Text = r["ten_kh_thue"].ToString().Trim();
            txtDia_chi_gc.Text = r["dia_chi"].ToString().Trim();
            txtMa_so_thue_gc.Text = r["ma_so_thue"].ToString().Trim();
            txtemail_hddt_gc.Text = r["e_mail_hddt"].ToString().Trim();
        }

        /// <summary>
        /// Only the edit boxes are cleared here. The override values in the header row stay as they
        /// are.
        /// </summary>
        private void txtsua_kh_thue_Unchecked(object sender, RoutedEventArgs e)
        {
            txtTen_kh_gc.Text = "";
            txtDia_chi_gc.Text = "";
            txtMa_so_thue_gc.Text = "";
            txtemail_hddt_gc.Text = "";
        }
        #endregion

        /// <summary>
        /// Displays the vat info in ph.
        /// </summary>
        /// <param name="r">The r.</param>
        public static void DisplayVATInfoInPh(DataRowView r)
        {
            // Nothing changes while manual editing (sua_kh_thue = "1") is on. Otherwise each
            // displayed field takes its override value, or the catalog value when the override is
            // blank.
            if (r["sua_kh_thue"].ToString().Trim() != "1")
            {
                // A single override name fills both name fields. For example, an override of "A"
                // gives ten_kh = ten_kh2 = "A".
                r["ten_kh"] = r["ten_kh_thue"];
                r["ten_kh2"] = r["ten_kh_thue"];
                r["dia_chi_ph"] = r["dia_chi"];
                r["ma_so_thue_ph"] = r["ma_so_thue"];
                r["e_mail_hddt_ph"] = r["e_mail_hddt"];

                // A blank override name brings back both catalog names, each to its own field.
                if (r["ten_kh_thue"].ToString().Trim() == "")
                {
                    r["ten_kh"] = r["ten_kh_dmkh"];
                    r["ten_kh2"] = r["ten_kh2_dmkh"];
                }
                if (r["dia_chi"].ToString().Trim() == "")
                    r["dia_chi_ph"] = r["dia_chi_dmkh"];
                if (r["ma_so_thue"].ToString().Trim() == "")
                    r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
                if (r["e_mail_hddt"].ToString().Trim() == "")
                    r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
            }
        }
    }
}
