/*
 * Computes the totals of a voucher by summing its detail rows in StartUpTrans.DsTrans.Tables[1]
 * into the first master row of Tables[0]. Sum_ALL adds up quantities, amounts and discounts, has
 * TinhThue or UpdateTongThue fill the tax totals, then reads the tax back to set t_tt_nt and t_tt.
 * TinhThue gets its amounts from SumEx, which adds or subtracts columns over a DataView according
 * to a flag. UpdateKM uses SumFunction to add promotion totals on top of the t_tt_nt and t_tt that
 * Sum_ALL wrote, so it relies on those being current. GetLanguageString resolves currency codes
 * from the master row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using ArapLib;
using InvtLib;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using SmReport;
using SmWeb;
using System.Windows.Documents;
using JalroTra;

namespace SOCTPN4
{
    public partial class FrmSOCTPN4 : FormTrans
    {
        #region Lớp

        //Tính tổng trên master và detais
        private void Sum_ALL()
        {
            try
            {
                decimal tTienNt = 0, tThueNt = 0, cucknt1 = 0, tTien = 0, tThue = 0, ck1 = 0, tSlXuat = 0, tienHang = 0, tienHangQd = 0;
                //Lấy stt_rec
                string sttRec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // Only rows of the current voucher count: a row whose stt_rec differs from the
                // first master row's is skipped, as is any deleted or detached row.
                foreach (DataRow r in StartUpTrans.DsTrans.Tables[1].Rows)
                {
                    if (r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                    {
                        if (r["stt_rec"].ToString() != sttRec) continue;

                        // tien_nt and tien are summed over every matching row, promotion or not,
                        // and become t_tien_nt and t_tien.
                        tienHang += ParseDecimal(r["tien_nt"], 0);
                        tienHangQd += ParseDecimal(r["tien"], 0);

                        //neu la san pham khuyen mai thi bo qua khong tinh
                        string ma_loai = r["ma_loai"].ToString().Trim();
                        // A blank ma_loai or km_ck is treated as "0", so a row with no km_ck
                        // counts as a normal line.
                        if (ma_loai == "") ma_loai = "0";
                        string km = r["km_ck"].ToString().Trim();
                        if (km == "") km = "0";
                        // Only normal lines (km_ck "0") and ma_loai "90" lines feed quantity,
                        // discount and tien_nt2/tien2. E.g. a normal line of 100, a "90" line of
                        // 20 and a km_ck "1" line of 30 give t_tien_nt2 = 100 - 20 = 80, while
                        // t_tien_nt takes all three rows.
                        if (km == "0" || ma_loai == "90")
                        {
                            tSlXuat += ParseDecimal(r["so_luong"], 0);
                            cucknt1 += ParseDecimal(r["ck_nt"], 0);
                            ck1 += ParseDecimal(r["ck"], 0);

                            // A ma_loai "90" line lowers the amount, yet its quantity and discount
                            // are still added above.
                            if (ma_loai == "90")
                            {
                                tTienNt -= ParseDecimal(r["tien_nt2"], 0);
                                tTien -= ParseDecimal(r["tien2"], 0);
                            }
                            else
                            {
                                tTienNt += ParseDecimal(r["tien_nt2"], 0);
                                tTien += ParseDecimal(r["tien2"], 0);
                            }
                        }
                    }
                }
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = tSlXuat;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] = tTienNt;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = tTien;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = tienHang;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = tienHangQd;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"] = cucknt1;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] = ck1;
                // The local tax calculation runs only when the voucher is not an e-invoice and
                // M_MUTI_TAX_HDDT is not "1"; otherwise UpdateTongThue sets the tax totals.
                if (!IsEInvoice && StartUp.M_MUTI_TAX_HDDT != "1")
                {
                    TinhThue();
                }
                else
                {
                    UpdateTongThue();
                }
                //Cân đối lại master
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out tThueNt);
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"].ToString(), out tThue);

                // Payable is amount plus tax minus discount, e.g. 80 + 8 - 5 = 83.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"] = tTienNt + tThueNt - cucknt1;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = tTien + tThue - ck1;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so any totals written before the
                // failure stay in the master.
                ErrorLog.CatchMessage(ex);
            }
        }
        void UpdateKM()
        {
            // Nothing is written unless the promotion checkbox is checked.
            if (!IsCheckedCo_km.Value)
                return;
            DataRowView master = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Flag 1 sums rows that are neither km_ck "0" nor ma_loai "90"; flag 2 sums only km_ck
            // "3" or "4" rows, and only those amounts are taxed at the master's thue_suat.
            decimal t_tien_km_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 1);
            decimal t_tien_km = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 1);
            decimal t_tien_tc_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 2);
            decimal t_tien_tc = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 2);
            decimal thue_suat = ParseDecimal(master["thue_suat"], 0);
            // E.g. 200 on km_ck "3" lines at a rate of 10 gives 20, rounded to M_ROUND_NT places.
            decimal t_tax_km = SysFunc.Round((t_tien_tc_nt * thue_suat) / 100, StartUpTrans.M_ROUND_NT);
            decimal t_tax_km1 = SysFunc.Round((t_tien_tc * thue_suat) / 100, StartUpTrans.M_ROUND);

            decimal t_tt_nt = ParseDecimal(master["t_tt_nt"], 0);
            decimal t_tt = ParseDecimal(master["t_tt"], 0);

            // When the selected currency is the base currency, the base-currency values are
            // replaced by the foreign-currency ones so both sides match.
            if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
            {
                t_tien_km = t_tien_km_nt;
                t_tax_km1 = t_tax_km;
                t_tt = t_tt_nt;
            }

            master["t_sl_km"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "so_luong", 1);
            master["t_tien_km_nt"] = t_tien_km_nt;
            master["t_tien_km"] = t_tien_km;
            master["t_thue_km_nt"] = t_tax_km;
            master["t_thue_km"] = t_tax_km1;
            // tien_tc adds the flag 1 promotion amount to the tax computed on the flag 2 amount.
            master["tien_tc_nt"] = t_tien_km_nt + t_tax_km;
            master["tien_tc"] = t_tien_km + t_tax_km1;

            // t_tt_nt and t_tt are read from the master as Sum_ALL last left them, so these totals
            // lag behind if Sum_ALL has not run since the details changed.
            master["t_tt_km_nt"] = t_tt_nt + t_tien_km_nt + t_tax_km;
            master["t_tt_km"] = t_tt + t_tien_km + t_tax_km1;
        }
        /// <param name="km">0:tính tổng hàng thường, 1:tổng khuyến mãi,2: tổng hàng và khuyến mãi </param>
        private decimal SumFunction(DataTable datatable, string columnname, int km)
        {
            DataRowView master = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal result = 0;
            // Rows are limited to the current master's stt_rec and to those not deleted; a DBNull
            // km_ck counts as "0" but, unlike Sum_ALL, a blank one does not, so km 1 takes it in.
            // Null values in the column are skipped by Sum.
            decimal? total = (from x in datatable.AsEnumerable()
                              where x.RowState != System.Data.DataRowState.Deleted
                              where (x.Field<string>("stt_rec") == master["stt_rec"].ToString())
                              let maLoai = x["ma_loai"].ToString().Trim()
                              let kmCk = x["km_ck"] != DBNull.Value ? x["km_ck"].ToString().Trim() : "0"
                              where km == 0 ? (kmCk == "0" || maLoai == "90") : km == 1 ? (kmCk != "0" && maLoai != "90") : (kmCk == "3" || kmCk == "4")
                              select x.Field<decimal?>(columnname)).Sum(x => x);
            if (total != null)
            {
                result = ParseDecimal(total, 0);
            }
            return result;
        }
        #endregion
        #region v8

        /// <summary>
        /// M_MA_NT gives the master's ma_nt, or an empty string when that is the base currency;
        /// M_MA_NT0 gives the base currency; any other code comes back unchanged.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            string result = code;
            switch (code)
            {
                case "M_MA_NT":
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() != StartUpTrans.M_ma_nt0)
                        result = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    else
                        result = "";
                    break;
                case "M_MA_NT0":
                    result = StartUpTrans.M_ma_nt0;
                    break;
                default:
                    break;
            }
            return result;
        }
        public void TinhThue()
        {
            try
            {
                // sua_thue and thue_ck0 fall back to 0 when missing or unparsable, which means tax
                // is computed, on the amount after discount.
                int isk = 0;
                int haveThue = 0;
                decimal tTienNt = 0, tTien = 0, scknt = 0, sck = 0;
                int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"].ToString(), out haveThue);
                int.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_ck0"].ToString(), out isk);
                decimal thue_suat = 0;
                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"].ToString(), out thue_suat);
                DataView v = StartUpTrans.DsTrans.Tables[1].DefaultView;
                string ss1 = "ck_nt;ck";
                // The discount sums use flag 2, which leaves out ma_loai "90" lines but keeps
                // promotion lines.
                DataRow smr = SumEx(v, ss1.Split(';'), 2);

                DataView v1 = StartUpTrans.DsTrans.Tables[1].DefaultView;
                string ss2 = "tien_nt2;tien2";
                // Flag 4 keeps lines with ma_loai "90" or km_ck "0" and adds the "90" lines; flags
                // 1 and 3 differ by twice the "90" amounts, so taking that off subtracts them as
                // Sum_ALL does. SumEx runs over the whole detail view with no stt_rec filter.
                DataRow smr1 = SumEx(v1, ss2.Split(';'), 4);
                DataRow smrAll = SumEx(v1, ss2.Split(';'), 1);
                DataRow smrNet = SumEx(v1, ss2.Split(';'), 3);
                tTienNt = (decimal)smr1["tien_nt2"] - (decimal)smrAll["tien_nt2"] + (decimal)smrNet["tien_nt2"];
                tTien = (decimal)smr1["tien2"] - (decimal)smrAll["tien2"] + (decimal)smrNet["tien2"];
                scknt = (decimal)smr["ck_nt"];
                sck = (decimal)smr["ck"];

                if (haveThue == 0) // không sửa Thuế
                {
                    // isk == 1 tính thuế với Tiền trước CKUM
                    if (isk == 1)
                    {
                        // E.g. amount 1000, discount 100, rate 10: thue_ck0 1 gives 1000 * 10 /
                        // 100 = 100, otherwise (1000 - 100) * 10 / 100 = 90.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = SysFunc.Round((tTienNt * thue_suat) / 100, StartUpTrans.M_ROUND_NT);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = SysFunc.Round((tTien * thue_suat) / 100, StartUpTrans.M_ROUND);
                    }
                    //isk != 1 tính thuế với Tiền Sau CKUM
                    else
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = SysFunc.Round(((tTienNt - scknt) * thue_suat) / 100, StartUpTrans.M_ROUND_NT);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = SysFunc.Round(((tTien - sck) * thue_suat) / 100, StartUpTrans.M_ROUND);
                    }
                }
                else // tich sửa thuế
                {
                    // With tax edited by hand, only a base-currency voucher is updated: the
                    // entered tax is rounded and copied to t_thue as well; for another currency
                    // the existing tax totals are left as they are.
                    if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = SysFunc.Round(ParseDecimal((txtT_thue_nt as NumericTextBox).Text.Trim().ToString(), 0), StartUpTrans.M_ROUND_NT);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"];
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// The sums go into a new detached row made from the table's cloned schema, so each total
        /// keeps the source column's type and columns not listed stay DBNull.
        /// </summary>
        public static DataRow SumEx(DataView datatable, string[] columns, int flag)
        {
            DataRow smr = datatable.Table.Clone().NewRow();
            foreach (var col in columns)
            {
                // Each listed column starts at 0, so an empty view or an unknown flag returns
                // zeros.
                smr[col] = 0;
            }

            // Rows come from the DataView, so its filter decides which rows are seen; deleted and
            // detached rows are skipped as well.
            foreach (DataRowView r in datatable)
            {
                if (r.Row.RowState != DataRowState.Deleted && r.Row.RowState != DataRowState.Detached)
                {
                    switch (flag)
                    {
                        case 1:
                            foreach (var col in columns)
                            {
                                smr[col] = (decimal)smr[col] + ParseDecimal(r[col], 0);
                            }
                            break;
                        //tru hang khong thue
                        case 2:
                            // continue moves to the next row, leaving ma_loai "90" lines out of
                            // the sum.
                            if (r["ma_loai"].ToString().Trim() == "90") continue;
                            foreach (var col in columns)
                            {
                                smr[col] = (decimal)smr[col] + ParseDecimal(r[col], 0);
                            }
                            break;
                        //dorsarel het + tru hang thue
                        case 3:
                            // E.g. lines of 60 and 40 with a "90" line of 20 give 60 + 40 - 20 =
                            // 80.
                            if (r["ma_loai"].ToString().Trim() == "90")
                            {
                                foreach (var col in columns)
                                {
                                    smr[col] = (decimal)smr[col] - ParseDecimal(r[col], 0);
                                }
                            }
                            else
                            {
                                foreach (var col in columns)
                                {
                                    smr[col] = (decimal)smr[col] + ParseDecimal(r[col], 0);
                                }
                            }
                            break;
                        case 4:
                            // Only the trimmed text "0" matches; a blank km_ck is not treated as
                            // "0" here, unlike in Sum_ALL.
                            if (r["ma_loai"].ToString().Trim() == "90" || r["km_ck"].ToString().Trim() == "0")
                            {
                                foreach (var col in columns)
                                {
                                    smr[col] = (decimal)smr[col] + ParseDecimal(r[col], 0);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            return smr;
        }

        #endregion
    }
}
