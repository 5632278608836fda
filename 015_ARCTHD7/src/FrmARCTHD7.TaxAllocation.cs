/*
 * Splits and checks value-added tax across the lines of a voucher. The header is row 0 of
 * StartUpTrans.DsTrans.Tables[0] and the lines are Tables[1]. AddColumnTax prepares a table to
 * hold tax, goods, payment, discount and tax-code totals per rate bucket. PhanBoThueInCT_CBTien
 * spreads the header's tax over the line rows in proportion to each line's amount after discount,
 * then puts the rounding remainder on a single row. UpdateTienThue works out one grid record's tax
 * from its own rate, unless the header's sua_thue flag is set, and then always calls
 * UpdateTongThue.
 */
#region

using System;
using System.Data;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using static DalnoLio.DataExtensions;

#endregion

// ReSharper disable once CheckNamespace

namespace ARCTHD7
{
    /// <summary>
    ///     Interaction logic for FrmARCTHD7.xaml
    /// </summary>
    public partial class FrmARCTHD7 : FormTrans
    {
        
        /// <summary>
        /// Makes sure the given table has per-rate bucket columns (free, 0, 5, 8, 10) for tax,
        /// goods amount and payment, in both the plain and the _nt forms. It also adds _nt-only
        /// discount columns and string ma_thue columns. Each add is guarded by Contains, so calling
        /// this again on a table that already has the columns changes nothing and does not throw
        /// DuplicateNameException.
        /// </summary>
        private static void AddColumnTax(DataTable tableph)
        {
            #region Chuyển đổi thuế chi tiết giá trị ra loại tiền hạch toán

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

            if (!tableph.Columns.Contains("t_ckfree_nt")) tableph.Columns.Add("t_ckfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck0_nt")) tableph.Columns.Add("t_ck0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck5_nt")) tableph.Columns.Add("t_ck5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck8_nt")) tableph.Columns.Add("t_ck8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck10_nt")) tableph.Columns.Add("t_ck10_nt", typeof(decimal));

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

            #endregion
        }

        /// <summary>
        /// Spreads header tax over the lines. Each line's share is its after-discount amount
        /// divided by the header's t_tien_sau_ck total, times the header tax. Lines with ma_loai
        /// "90" are cleared instead. Any exception is passed to ErrorLog.CatchMessage and is not
        /// rethrown.
        /// </summary>
        private void PhanBoThueInCT_CBTien()
        {
            try
            {
                // Nothing is spread for e-invoice vouchers, when the M_MUTI_TAX_HDDT setting is
                // "1", or when the line view is empty; the empty check is also what makes
                // DefaultView[0] below safe.
                if (IsInEInvoice.Value) return;
                if (StartUp.M_MUTI_TAX_HDDT == "1") return;
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 0) return;
                DataRowView rvi = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                decimal ty_gia = rvi["ty_gia"].ToDec();
                // ReSharper disable once UnusedVariable
                string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();

                decimal t_thue_nt = rvi["t_thue_nt"].ToDec();
                decimal t_thue = rvi["t_thue"].ToDec();
                decimal t_tien_nt2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 1);
                decimal t_tien2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 1);
                decimal t_tien_sau_ck = rvi["t_tien_sau_ck"].ToDec();
                decimal t_tien_sau_ck_nt = rvi["t_tien_sau_ck_nt"].ToDec();
                // laythue is the summed foreign line amount converted at the header rate and
                // rounded, which becomes the base-currency total the lines must add up to. For
                // example, t_tien_nt2 10.01 at ty_gia 3 gives 30.03.
                decimal laythue = t_tien_nt2 * ty_gia;
                laythue = laythue.Round(StartUpTrans.M_ROUND);
                decimal tien2 = 0;
                decimal tien_nt2 = 0;
                decimal thue_nt = 0;
                decimal thue2 = 0;
                bool guigiadie = false;
                decimal tongtien2 = 0;
                decimal tongtien_nt2 = 0;
                // orderfield is a scratch column used to pick the row that takes the rounding
                // remainder. The Contains guard covers a column left behind when an earlier run
                // threw before reaching the removal at the end.
                if (!StartUpTrans.DsTrans.Tables[1].Columns.Contains("orderfield"))
                    StartUpTrans.DsTrans.Tables[1].Columns.Add(new DataColumn("orderfield", typeof(decimal)));
                for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                {
                    DataRowView rv = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                    string ma_loai = rv["ma_loai"].ToString().Trim();
                    // Lines of type "90" are zeroed (quantity, prices, discount, tax) and lose
                    // their tax codes. Their so_luong of 0 also keeps them out of the remainder
                    // step.
                    if (ma_loai == "90")
                    {
                        rv["so_luong"] = 0;
                        rv["gia_nt2"] = 0;
                        rv["gia2"] = 0;
                        rv["tl_ck"] = 0;
                        rv["ck_nt"] = 0;
                        rv["ck"] = 0;
                        rv["thue_suati"] = 0;
                        rv["thue_nt"] = 0;
                        rv["thue"] = 0;
                        rv["ma_thue_i"] = "";
                        rv["tk_thue_i"] = "";
                        rv["ma_kh2_i"] = "";
                        rv["orderfield"] = 0;
                    }
                    else
                    {
                        tien_nt2 = JalroTra.Sys.Data.ToDec(rv["tien_nt2"]);
                        tien2 = JalroTra.Sys.Data.ToDec(rv["tien2"]);
                        if (tien_nt2 != 0 && tien2 != 0)
                        {
                            // Only the first line with both amounts non-zero absorbs the gap
                            // between laythue and the summed tien2, and the header t_tien2 is set
                            // to laythue. For example, with laythue 30.03 and a line sum of 30.00,
                            // that line gains 0.03.
                            if (!guigiadie)
                            {
                                tien2 = tien2 + laythue - t_tien2;
                                t_tien2 = laythue;
                                rv["tien2"] = tien2;
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = t_tien2;
                                guigiadie = true;
                            }
                        }
                        decimal tien2tru = 0;
                        decimal tien_nt2tru = 0;
                        // Shares are based on the amount net of the line discount, to match the
                        // header's after-discount totals used as divisors.
                        tien2tru = tien2 - JalroTra.Sys.Data.ToDec(rv["ck"]);
                        tien_nt2tru = tien_nt2 - JalroTra.Sys.Data.ToDec(rv["ck_nt"]);
                        // When the voucher currency is not the base currency, a zero net line
                        // amount gives zero tax outright. In both branches a zero header divisor
                        // yields zero instead of a division error.
                        if (txtMa_nt.Text != JalroTra.Sys.Option.M_MA_NT0)
                        {
                            // For example, with header t_thue 100, t_tien_sau_ck 1000 and a line
                            // net of 300, the line gets 30 before rounding.
                            thue_nt = tien_nt2tru == 0
                                ? 0
                                : t_tien_sau_ck_nt == 0
                                    ? 0
                                    : (tien_nt2tru / t_tien_sau_ck_nt * t_thue_nt).Round(StartUpTrans.M_ROUND_NT);
                            thue2 = tien2tru == 0
                                ? 0
                                : t_tien_sau_ck == 0
                                    ? 0
                                    : (tien2tru / t_tien_sau_ck * t_thue).Round(StartUpTrans.M_ROUND);
                        }
                        else
                        {
                            thue_nt = t_tien_sau_ck_nt == 0
                                ? 0
                                : (tien_nt2tru / t_tien_sau_ck_nt * t_thue_nt).Round(StartUpTrans.M_ROUND_NT);
                            thue2 = t_tien_sau_ck == 0
                                ? 0
                                : (tien2tru / t_tien_sau_ck * t_thue).Round(StartUpTrans.M_ROUND);
                        }
                        rv["thue_nt"] = thue_nt;
                        rv["thue"] = thue2;

                        // The rounded shares are summed so the difference from the header tax can
                        // be added back later. For example, three equal lines of 333.33 out of
                        // 1000 with tax 100 get 33.33 each, leaving 0.01.
                        tongtien2 += thue2;
                        tongtien_nt2 += thue_nt;

                        // Ordering by the net foreign amount sends the remainder to the row with
                        // the smallest value of it.
                        rv["orderfield"] = tien_nt2tru;
                        // Every allocated line takes the tax account, tax code and rate currently
                        // shown in the header controls, whatever values it held before.
                        rv["tk_thue_i"] = txtTk_thue_co.Text;
                        rv["ma_thue_i"] = txtMa_thue.Text;
                        rv["thue_suati"] = txtThue_suat.nValue;
                    }
                }
                // The remainder row is chosen among the table's rows with a positive so_luong. If
                // there is none, the rounded shares are left as they are.
                DataRow row = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                    .Where(x => x["so_luong"].ToDec() > 0).OrderBy(x => x["orderfield"]).FirstOrDefault();
                if (row != null)
                {
                    if (row != null)
                    {
                        // Adding the difference to one row makes the line taxes sum exactly to the
                        // header t_thue and t_thue_nt.
                        if (t_thue != tongtien2) row["thue"] = row["thue"].ToDec() + (t_thue - tongtien2);
                        if (t_thue_nt != tongtien_nt2) row["thue_nt"] = row["thue_nt"].ToDec() + (t_thue_nt - tongtien_nt2);
                        // AcceptChanges sets this row's state to Unchanged, so its edits in this
                        // method no longer count as pending changes of the DataTable.
                        row.AcceptChanges();
                    }
                }
                // The scratch column is dropped so it is not left in the line table after the run.
                if (StartUpTrans.DsTrans.Tables[1].Columns.Contains("orderfield"))
                    StartUpTrans.DsTrans.Tables[1].Columns.Remove("orderfield");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Works out the tax for one grid record from its own rate. Both the foreign (thue_nt) and
        /// base (thue) values are written back into the record's cells.
        /// </summary>
        private void UpdateTienThue(DataRecord rec)
        {
            // E-invoice vouchers are left untouched, and UpdateTongThue is skipped as well.
            if (IsInEInvoice.Value) return;
            DataRowView rvi = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // ReSharper disable once UnusedVariable
            decimal ty_gia = ParseDecimal(rvi["ty_gia"], 0);
            // ReSharper disable once UnusedVariable
            int sua_tien = ParseInt(rvi["sua_tien"], 0);
            // tinh_ck is read from the header and decides whether tax is charged before or after
            // the line discount.
            int tinh_ck = ParseInt(rvi["tinh_ck"], 0);

            // ReSharper disable once UnusedVariable
            DataRowView rv = rec.DataItem as DataRowView;
            // ReSharper disable once UnusedVariable
            CellCollection cells = rec.Cells;
            // Missing or unparsable cell values count as 0, so an empty line gets zero tax instead
            // of failing.
            decimal thue_suati = ParseDecimal(rec.Cells["thue_suati"].Value, 0);
            decimal tien_nt2 = ParseDecimal(rec.Cells["tien_nt2"].Value, 0);
            decimal tien2 = ParseDecimal(rec.Cells["tien2"].Value, 0);
            decimal ck_nt = ParseDecimal(rec.Cells["ck_nt"].Value, 0);
            decimal ck = ParseDecimal(rec.Cells["ck"].Value, 0);

            int sua_thue = ParseInt(rvi["sua_thue"], 0);
            decimal ndis_nt = tien_nt2 - ck_nt;
            decimal ndis = tien2 - ck;
            decimal thue_nt = 0;
            decimal thue = 0;
            // Tax is only recomputed when the header sua_thue is 0; otherwise the cells keep their
            // values.
            if (sua_thue == 0)
            {
                // With tinh_ck 1 the rate applies to the gross amount, and otherwise to the amount
                // net of discount. For example, tien2 1000, ck 100 and a rate of 10 give 100 in
                // the first case and 90 in the second.
                if (tinh_ck == 1)
                {
                    thue_nt = (tien_nt2 * thue_suati / 100).Round(StartUpTrans.M_ROUND_NT);
                    thue = (tien2 * thue_suati / 100).Round(StartUpTrans.M_ROUND);
                }
                else
                {
                    thue_nt = (ndis_nt * thue_suati / 100).Round(StartUpTrans.M_ROUND_NT);
                    thue = (ndis * thue_suati / 100).Round(StartUpTrans.M_ROUND);
                }
                // When the voucher currency equals the base currency, the base tax is set to the
                // foreign figure, so the two cells cannot differ by separate rounding.
                if (rvi["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim())) thue = thue_nt;
                rec.Cells["thue_nt"].Value = thue_nt;
                rec.Cells["thue"].Value = thue;
            }
            // UpdateTongThue runs after both outcomes, including when sua_thue left the cells
            // unchanged.
            UpdateTongThue();
        }
    }
}
