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
namespace INSOCTPNF
{
    /// <summary>
    /// The voucher's line tax, tax totals, stock refresh and per-rate e-invoice tax columns, which
    /// the other pieces of this window call and no piece holds: written after the same family's
    /// built window (532_INSOCTPN4, FrmINSOCTPN4_Calc.cs and its FieldKm/FieldCk lists).
    /// </summary>
    public partial class FrmINSOCTPNF : FormTrans
    {
        /// <summary>
        /// Shared by all instances and not readonly. Replacing the array or an element changes the
        /// list for every open form. It holds 12 column names.
        /// </summary>
        public static string[] FieldKm = new string[]
                                             {
                                                 "km_ck", "tk_km", "tk_km_i", "t_sl_km", "t_tien_km_nt", "t_tien_km",
                                                 "t_thue_km_nt", "t_thue_km", "tien_tc_nt", "tien_tc", "t_tt_km_nt",
                                                 "t_tt_km"
                                             };

        /// <summary>
        /// Shared by all instances and not readonly, like FieldKm. It holds 8 column names.
        /// </summary>
        public static string[] FieldCk = new string[]
                                             {
                                                 "tk_ck", "tl_ck", "ck", "ck_nt", "t_ck_nt", "t_ck", "t_tien_sau_ck_nt",
                                                 "t_tien_sau_ck"
                                             };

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
        /// <summary>
        /// The per-line refresh has no option check and always calls UpdateTon13 for the given
        /// record.
        /// </summary>
        private void UpdateTonKho(DataRecord rec)
        {
            InvtLib.FuncTon13.Ton.UpdateTon13(StartupBase.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }
        private void UpdateTonKho()
        {
            UpdateTonKho("1");
        }

        /// <summary>
        /// Static so other code can trigger a full stock refresh. The refresh runs when M_TON_KHO13
        /// is "2", or when it equals the argument. The parameterless overload passes "1", so it
        /// refreshes for option values "1" and "2" and does nothing for any other value.
        /// </summary>
        public static void UpdateTonKho(string is_updateall)
        {
            if ((Sys.Option.M_TON_KHO13 == "2") || (Sys.Option.M_TON_KHO13 == is_updateall))
                InvtLib.FuncTon13.Ton.UpdateTon13(StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        /// <summary>
        /// Splits detail lines by VAT rate into header columns for e-invoices. It runs only when
        /// M_MUTI_TAX_HDDT is "1". The columns are added first in any case, so they exist even when
        /// the option is off.
        /// </summary>
        public static void CalTax(DataTable tableph, DataTable tablect)
        {
            AddColumnTax(tableph);
            if (StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim().Equals("1"))
            {
                DataView dv_ph = new DataView(tableph);
                DataView dv_ct = new DataView(tablect);
                dv_ph.Sort = "stt_rec";

                // The sort by stt_rec is required. Totals are flushed only when stt_rec changes,
                // so unsorted lines for one document would be split across several flushes, and
                // each flush would overwrite the previous one.
                dv_ct.Sort = "stt_rec,ma_thue_i";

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

                ma_thuefree = ma_thue0 = ma_thue5 = ma_thue8 = ma_thue10 = "";
                // "@" is a sentinel that differs from any real key, so the first line always
                // starts a new group. At that point dr_cur is still null, so nothing is flushed.
                var stt_rec = "@";
                DataRowView dr_cur = null;
                foreach (DataRowView dr in dv_ct)
                {

                    // Lines with ma_loai "90" are left out of every bucket and do not start or end
                    // a group.
                    if (dr["ma_loai"].ToString().Trim().Equals("90"))
                        continue;
                    String trai_buoi = dr["stt_rec"].ToString();
                    if (stt_rec != trai_buoi)
                    {
                        // Before starting a new document, the totals gathered so far are written
                        // to the previous header row.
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

                        total_thuefree = total_thue0 = total_thue5 = total_thue8 = total_thue10 =
                total_thuefree_nt = total_thue0_nt = total_thue5_nt = total_thue8_nt = total_thue10_nt =
                total_tien_hangfree = total_tien_hang0 = total_tien_hang5 = total_tien_hang8 = total_tien_hang10 =
                total_tien_hangfree_nt = total_tien_hang0_nt = total_tien_hang5_nt = total_tien_hang8_nt = total_tien_hang10_nt =
                total_thanh_toanfree = total_thanh_toan0 = total_thanh_toan5 = total_thanh_toan8 = total_thanh_toan10 =
                total_thanh_toanfree_nt = total_thanh_toan0_nt = total_thanh_toan5_nt = total_thanh_toan8_nt = total_thanh_toan10_nt = 0;
                        ma_thuefree = ma_thue0 = ma_thue5 = ma_thue8 = ma_thue10 = "";

                        stt_rec = trai_buoi;
                        DataRowView[] rows = dv_ph.FindRows(trai_buoi);
                        // If a detail document has no header row, dr_cur becomes null. Its
                        // remaining lines still accumulate, but they are never written, and the
                        // totals are reset at the next document.
                        if (rows.Length == 0)
                        {
                            dr_cur = null;
                            continue;
                        }
                        dr_cur = rows[0];
                    }
                    ck = ParseDecimal(dr["ck"], Decimal.Zero);
                    ck_nt = ParseDecimal(dr["ck_nt"], Decimal.Zero);
                    Decimal thue_suati = ParseDecimal(dr["thue_suati"], Decimal.Zero);
                    // The rate decides the bucket: 10, 5 and 8 map to codes "10", "05" and "08".
                    // Any other rate goes to "FR" when ma_thue_i is KT or TH, and to "00"
                    // otherwise. A rate such as 7 therefore lands in "00".
                    if (thue_suati == 10)
                    {
                        total_thue10 += ParseDecimal(dr["thue"], Decimal.Zero);
                        total_thue10_nt += ParseDecimal(dr["thue_nt"], Decimal.Zero);
                        total_tien_hang10 += ParseDecimal(dr["tien2"], Decimal.Zero);
                        total_tien_hang10_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero);
                        total_thanh_toan10 += ParseDecimal(dr["tien2"], Decimal.Zero) + ParseDecimal(dr["thue"], Decimal.Zero) - ck;
                        total_thanh_toan10_nt += ParseDecimal(dr["tien_nt2"], Decimal.Zero) + ParseDecimal(dr["thue_nt"], Decimal.Zero) - ck_nt;
                        // A bucket code is set only when at least one line falls in that bucket.
                        // Empty buckets keep "" and zero totals.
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
                // The last document has no following key change, so it is flushed here after the
                // loop.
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
        /// Adds only the columns that are missing, so repeated calls keep existing columns and
        /// their values. Amount columns are Decimal and code columns are String.
        /// </summary>
        private static void AddColumnTax(DataTable tableph)
        {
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
        /// Applies only to item kinds accepted by IsLoai7181; other kinds return unchanged. Kind
        /// "71" clears only the material account. Kind "81" zeroes quantity, prices, amounts, tax
        /// and discount, and clears the tax code and tax account.
        /// </summary>
        private void SetEmptyByLoaivt(string loai_vt, DataRecord rec)
        {
            if (!StartUp.IsLoai7181(loai_vt)) return;
            // A record with no bound row is ignored instead of throwing on the cast below.
            if (rec == null || rec.DataItem == null) return;
            var row = rec.DataItem as DataRowView;
            switch (loai_vt)
            {
                case "71":
                    row["tk_vt"] = "";
                    break;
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
        /// Chuyển đổi từ string sang decimal, giá trị default là 0 (after 532's frmINSOCTPN4.EInvoiceChecks):
        /// unparsable text gives 0, defaultvalue comes back only for null.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal tmp = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out tmp);
            return tmp;
        }
    }
}
