/*
 * Recomputes a transaction's totals and spreads header-level cost and tax amounts over its detail
 * lines. The data sits in StartUp.DsTrans: the header is the first row of table 0's default view,
 * the detail lines are in table 1 and tax rows are in table 2, all matched by stt_rec. PhanBo
 * gives each detail line a share of the header cost by value or by quantity, recomputes the line's
 * unit price and amount, then calls Sum_ALL to rebuild the header totals. PhanBoThueInCT splits
 * the header tax totals over the lines in proportion to each line's amount. The remaining methods
 * pick field visibility and caption text from the transaction currency.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using DalnoLio;
using LorlaNor;
using SmVcLib4;

namespace POCTPNB
{
    public partial class FrmPoctpnb : FormTrans
    {
        #region Các hàm dùng chung
        #region PhanBo
        /// <summary>
        /// Rebuilds the header totals from the detail and tax rows of the current stt_rec and
        /// writes them into the header row, in both base currency and the _nt (foreign) columns.
        /// </summary>
        void Sum_ALL()
        {
            decimal t_cp = 0, t_cp_nt = 0;
            decimal t_tien0 = 0, t_tien_nt0 = 0;
            decimal t_tien1 = 0, t_tien_nt1 = 0;
            decimal t_nk = 0, t_nk_nt = 0, t_db = 0, t_db_nt = 0, t_tien_sau_ck = 0, t_tien_sau_ck_nt = 0;
            decimal t_thue = 0, t_thue_nt = 0;
            decimal t_thue_bvmt = 0, t_thue_bvmt_nt = 0;

            // AcceptChanges commits pending edits on all three tables and drops rows marked
            // Deleted, so the sums below only see current rows, and every row is left Unchanged.
            StartUp.DsTrans.Tables[0].AcceptChanges();
            StartUp.DsTrans.Tables[1].AcceptChanges();
            StartUp.DsTrans.Tables[2].AcceptChanges();
            DataRowView dr = StartUp.DsTrans.Tables[0]!.DefaultView[0];
            string stt_rec = dr["stt_rec"].ToString()!.Trim();
            // The header cost total comes from the txttong_cp control, rounded to M_ROUND, not
            // from the header's t_cp column.
            t_cp = SysFunc.Round(txttong_cp.nValue, StartUp.M_ROUND);

            decimal t_pthq = DalnoLio.Sys.Data.ToDec(dr["t_pthq"]);
            decimal t_pthq_nt = DalnoLio.Sys.Data.ToDec(dr["t_pthq_nt"]);

            // Filtering on a single stt_rec makes this at most one group. The query is deferred,
            // so Any and each ToArray call below run it again over table 1.
            var sCT =
                from b in StartUp.DsTrans.Tables[1]!.AsEnumerable()
                        .Where(b => b.Field<string>("stt_rec") == stt_rec)
                group b by b["stt_rec"].ToString() into x
                select new
                {
                    tien_nt0 = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["tien_nt0"])),
                    tien0 = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["tien0"])),
                    tien_nt1 = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["tien_nt1"])),
                    tien1 = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["tien1"])),
                    nk_nt = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["nk_nt"])),
                    nk = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["nk"])),
                    db_nt = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["db_nt"])),
                    db = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["db"])),
                    ck_nt = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["ck_nt"])),
                    ck = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["ck"])),
                    tien_sau_ck_nt = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["tien_sau_ck_nt"])),
                    tien_sau_ck = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["tien_sau_ck"])),
                    thue_bvmt = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["thue_bvmt"])),
                };

            // Same pattern for the tax rows in table 2; it yields zero or one group holding the
            // summed tax.
            var sThue =
                from b in StartUp.DsTrans.Tables[2]!.AsEnumerable()
                        .Where(b => b.Field<string>("stt_rec") == stt_rec)
                group b by b["stt_rec"].ToString()!.Trim() into x
                select new
                {
                    t_thue_nt = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["t_thue_nt"])),
                    t_thue = x.Sum(d => DalnoLio.Sys.Data.ToDec(d["t_thue"]))
                };

            // With no matching detail rows every line total stays 0, and the header's t_ck,
            // t_tien_sau_ck and t_thue_bvmt columns keep their old values.
            if (sCT.Any())
            {
                t_tien0 = LorlaNor.SysFunc.Round(sCT.ToArray()[0].tien0, StartUp.M_ROUND);
                t_tien_nt0 = LorlaNor.SysFunc.Round(sCT.ToArray()[0].tien_nt0, StartUp.M_ROUND_NT);

                t_tien1 = LorlaNor.SysFunc.Round(sCT.ToArray()[0].tien1, StartUp.M_ROUND);
                t_tien_nt1 = LorlaNor.SysFunc.Round(sCT.ToArray()[0].tien_nt1, StartUp.M_ROUND_NT);

                t_nk = LorlaNor.SysFunc.Round(sCT.ToArray()[0].nk, StartUp.M_ROUND);
                t_nk_nt = LorlaNor.SysFunc.Round(sCT.ToArray()[0].nk_nt, StartUp.M_ROUND_NT);

                t_db = LorlaNor.SysFunc.Round(sCT.ToArray()[0].db, StartUp.M_ROUND);
                t_db_nt = LorlaNor.SysFunc.Round(sCT.ToArray()[0].db_nt, StartUp.M_ROUND_NT);

                // Discount, after-discount amount and environmental tax go to the header as raw
                // sums without rounding, unlike the totals above.
                dr["t_ck_nt"] = sCT.ToArray()[0].ck_nt;
                dr["t_tien_sau_ck_nt"] = t_tien_sau_ck_nt = sCT.ToArray()[0].tien_sau_ck_nt;

                dr["t_ck"] = sCT.ToArray()[0].ck;
                dr["t_tien_sau_ck"] = t_tien_sau_ck = sCT.ToArray()[0].tien_sau_ck;

                dr["t_thue_bvmt"] = t_thue_bvmt = sCT.ToArray()[0].thue_bvmt;
            }

            if (sThue.Any())
            {
                t_thue = LorlaNor.SysFunc.Round(sThue.ToArray()[0].t_thue, StartUp.M_ROUND);
                t_thue_nt = LorlaNor.SysFunc.Round(sThue.ToArray()[0].t_thue_nt, StartUp.M_ROUND_NT);
            }

            // When the chosen currency is the base currency, the _nt totals for import duty, db,
            // tax, after-discount amount, cost and environmental tax copy the base values;
            // t_tien_nt0 and t_tien_nt1 keep their own sums.
            if (cbMa_nt.Text.Equals(Sys.Option.M_MA_NT0))
            {
                t_nk_nt = t_nk;
                t_db_nt = t_db;

                t_thue_nt = t_thue;

                t_tien_sau_ck_nt = t_tien_sau_ck;

                dr["t_cp_nt"] = t_cp_nt = t_cp;
                dr["t_thue_bvmt_nt"] = t_thue_bvmt_nt = t_thue_bvmt;
            }
            else
            {
                // In a foreign currency the header cost in foreign currency is forced to 0, and
                // t_cp_nt and t_thue_bvmt_nt stay 0 in the _nt totals below.
                dr["t_cp_nt"] = 0;
            }

            dr["t_tien0"] = t_tien0;
            dr["t_tien_nt0"] = t_tien_nt0;

            dr["t_tien1"] = t_tien1;
            dr["t_tien_nt1"] = t_tien_nt1;

            // t_tt is goods value plus cost, e.g. t_tien0 1,000 and t_cp 50 give 1,050.
            dr["t_tt"] = t_tien0 + t_cp;
            dr["t_tt_nt"] = t_tien_nt0 + t_cp_nt;

            dr["t_nk"] = t_nk;
            dr["t_nk_nt"] = t_nk_nt;

            dr["t_db"] = t_db;
            dr["t_db_nt"] = t_db_nt;

            // Grand total: after-discount amount + cost + import duty + db + tax + t_pthq +
            // environmental tax. For example, 1,000 + 50 + 100 + 0 + 115 + 10 + 5 = 1,280.
            dr["t_tc"] = t_tien_sau_ck + t_cp + t_nk + t_db + t_thue + t_pthq + t_thue_bvmt;
            dr["t_tc_nt"] = t_tien_sau_ck_nt + t_cp_nt + t_nk_nt + t_db_nt + t_thue_nt + t_pthq_nt + t_thue_bvmt_nt;

            dr["t_thue"] = t_thue;
            dr["t_thue_nt"] = t_thue_nt;
        }
        #endregion
        /// <summary>
        /// Resolves caption placeholders: M_MA_NT becomes the header's currency code, or an empty
        /// string when that code is the base currency. M_MA_NT0 becomes the base code, and any
        /// other code is returned unchanged.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            var ma_nt = StartUp.DsTrans.Tables[0]!.DefaultView[0]["ma_nt"].ToString()!;
            return code switch
            {
                "M_MA_NT" => ma_nt.Equals(StartupBase.M_MA_NT0) ? "" : ma_nt,
                "M_MA_NT0" => StartupBase.M_MA_NT0,
                _ => code,
            };
        }

        /// <summary>
        /// Syncs the edit-amount flag and, when the currency differs from the last one handled,
        /// sets the visibility of the foreign-amount and discount fields, then calls the base
        /// ChangeLanguage.
        /// </summary>
        private void IsVisibilityFieldsXamDataGrid(string ma_nt)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();
            // LastFC caches the last currency handled, so the visibility switch and ChangeLanguage
            // run once per currency change; the flag sync above runs on every call.
            if (LastFC == ma_nt)
                return;
            LastFC = ma_nt;
            // When M_AP_CK is 0 the three fields keep their current visibility. Otherwise they are
            // collapsed for the base currency and shown for a foreign one.
            if (StartUp.M_AP_CK != 0)
            {
                if (ma_nt == StartupBase.M_MA_NT0)
                {
                    txtT_Tien_Nt01.Visibility = System.Windows.Visibility.Collapsed;
                    txtt_ck.Visibility = System.Windows.Visibility.Collapsed;
                    txtt_tien_sau_ck.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    txtT_Tien_Nt01.Visibility = System.Windows.Visibility.Visible;
                    txtt_ck.Visibility = System.Windows.Visibility.Visible;
                    txtt_tien_sau_ck.Visibility = System.Windows.Visibility.Visible;
                }
            }
            base.ChangeLanguage();
        }

        /// <summary>
        /// Copies the checkbox state into IsCheckedSua_tien.
        /// </summary>
        private void IsVisibilityFieldsXamDataGridBySua_Tien()
        {
            IsCheckedSua_tien.Value = ((bool)ChkSuaTien.IsChecked!);
        }

        #endregion

        #region Events
        /// <summary>
        /// Splits the header tax totals t_thue and t_thue_nt over the detail lines in the default
        /// view, in proportion to each line's tien and tien_nt. Any rounding difference is placed
        /// on the first line.
        /// </summary>
        private void PhanBoThueInCT()
        {
            if (StartUp.DsTrans.Tables[1]!.DefaultView.Count == 0)
                return;

            decimal thue_nt1 = 0, thue1 = 0, t_thue_nt = 0, t_thue = 0;
            decimal t_thue_bvmt_nt = 0, t_thue_bvmt = 0, tien = 0, tien_nt = 0, tong_tien = 0, tong_tien_nt = 0;

            string stt_rec = StartUp.DsTrans.Tables[1]!.DefaultView[0]["stt_rec"].ToString()!;

            // The header values are read through TryParse, so a null or non-numeric value counts
            // as 0. These are the totals last stored by Sum_ALL.
            decimal.TryParse((StartUp.DsTrans.Tables[0]!.DefaultView[0]["t_thue_nt"]).ToString(), out t_thue_nt);
            decimal.TryParse((StartUp.DsTrans.Tables[0]!.DefaultView[0]["t_thue"]).ToString(), out t_thue);
            decimal.TryParse((StartUp.DsTrans.Tables[0]!.DefaultView[0]["t_tc_nt"]).ToString(), out tong_tien_nt);
            decimal.TryParse((StartUp.DsTrans.Tables[0]!.DefaultView[0]["t_tc"]).ToString(), out tong_tien);

            // Line amounts summed over the view; these are the denominators of each line's share.
            tien = StartUp.DsTrans.Tables[1]!.DefaultView.Cast<DataRowView>().Sum(b => DalnoLio.Sys.Data.ToDec(b["tien"], 0));
            tien_nt = StartUp.DsTrans.Tables[1]!.DefaultView.Cast<DataRowView>().Sum(b => DalnoLio.Sys.Data.ToDec(b["tien_nt"], 0));

            for (int i = 0; i < StartUp.DsTrans.Tables[1]!.DefaultView.Count; i++)
            {
                decimal.TryParse((StartUp.DsTrans.Tables[1]!.DefaultView[i]["tien_nt"]).ToString(), out decimal tt_nt);
                decimal.TryParse((StartUp.DsTrans.Tables[1]!.DefaultView[i]["tien"]).ToString(), out decimal tt);

                // In both branches a line whose amount is 0, or a view whose total amount is 0,
                // gets no tax. Otherwise the share is line amount / total amount × header tax,
                // rounded to M_ROUND_NT or M_ROUND.
                if (cbMa_nt.Text != DalnoLio.Sys.Option.M_MA_NT0)
                {
                    if (tt_nt == 0)
                        thue_nt1 = 0;
                    else
                        thue_nt1 = tien_nt == 0 ? 0 : LorlaNor.SysFunc.Round((tt_nt / tien_nt) * t_thue_nt, StartUp.M_ROUND_NT);

                    if (tt == 0)
                        thue1 = 0;
                    else
                        thue1 = tien == 0 ? 0 : LorlaNor.SysFunc.Round((tt / tien) * t_thue, StartUp.M_ROUND);
                }
                else
                {
                    thue_nt1 = tien_nt == 0 ? 0 : LorlaNor.SysFunc.Round((tt_nt / tien_nt) * t_thue_nt, StartUp.M_ROUND_NT);
                    thue1 = tien == 0 ? 0 : LorlaNor.SysFunc.Round((tt / tien) * t_thue, StartUp.M_ROUND);
                }

                // Each line's rounded share is written, and the running sums collect what has been
                // handed out so the remainder can be found.
                StartUp.DsTrans.Tables[1]!.DefaultView[i]["thue_nt"] = thue_nt1;
                StartUp.DsTrans.Tables[1]!.DefaultView[i]["thue"] = thue1;

                t_thue_bvmt_nt += thue_nt1;
                t_thue_bvmt += thue1;
            }

            // The gap between the header tax and the sum of rounded shares goes to the first line
            // in the view. For example, tax 100 over three equal lines gives 33.33 each, the sum
            // is 99.99, and the first line becomes 33.34, so the lines add up exactly to the
            // header.
            StartUp.DsTrans.Tables[1]!.DefaultView[0]["thue_nt"] = decimal.Parse((StartUp.DsTrans.Tables[1]!.DefaultView[0]["thue_nt"]).ToString()!) + (t_thue_nt - t_thue_bvmt_nt);
            StartUp.DsTrans.Tables[1]!.DefaultView[0]["thue"] = decimal.Parse((StartUp.DsTrans.Tables[1]!.DefaultView[0]["thue"]).ToString()!) + (t_thue - t_thue_bvmt);
            // Commits the tax edits on all three tables.
            StartUp.DsTrans.Tables[0]!.AcceptChanges();
            StartUp.DsTrans.Tables[1]!.AcceptChanges();
            StartUp.DsTrans.Tables[2]!.AcceptChanges();
        }

        /// <summary>
        /// Spreads the header cost t_cp over the detail lines, writes each line's cp, gia, tien and
        /// tien_nt, puts any rounding remainder on the first eligible line, and then calls Sum_ALL
        /// to refresh the header totals.
        /// </summary>
        private void PhanBo()
        {
            if (StartUp.DsTrans.Tables[1]!.DefaultView.Count == 0)
                return;
            DataRowView dr = StartUp.DsTrans.Tables[0]!.DefaultView[0];
            decimal tt_nt = 0, tt = 0, tt_nt_t = 0, ttnt_t = 0, tttt_t = 0, pbt_ntt = 0;
            decimal tien2 = 0, cp = 0, tien_nt2 = 0, gia2 = 0, gia_nt2 = 0, so_luong = 0;
            decimal tien0 = 0, tien_nt0 = 0;
            decimal nk = 0, nk_nt = 0, db = 0, db_nt = 0, ck = 0, ck_nt = 0;
            decimal gia_gom_pthq_nt, pthq_nt, pthq, gia_gom_pthq, thue_bvmt;

            decimal tien_sau_ck, tien_sau_ck_nt;
            // The header's foreign cost is cleared before allocation; Sum_ALL sets it again for
            // the base currency.
            dr["t_cp_nt"] = 0;
            string stt_rec = dr["stt_rec"].ToString()!;
            decimal t_cp = DalnoLio.Sys.Data.ToDec(dr["t_cp"]);
            decimal ty_gia = DalnoLio.Sys.Data.ToDec(dr["ty_gia"]);

            // A blank loai_pb means 1 (by value). Case 2 is by quantity, and any other value skips
            // allocation and leaves line costs unchanged.
            var loai_pb = DalnoLio.Sys.Data.ToInt(dr["loai_pb"].ToString()!.Trim() == "" ? 1 : dr["loai_pb"]);
            switch (loai_pb)
            {
                case 1:
                    // Sums tien2 over lines that are not of the IsLoai7181 kind. Only the first
                    // group is used, so the view is expected to hold one stt_rec.
                    var tong_t_tien_pb =
                        (from b in StartUp.DsTrans.Tables[1]!.DefaultView.Cast<DataRowView>().Where(a => StartUp.IsLoai7181(a["loai_vt"].ToString().Trim()) == false)
                         group b by b["stt_rec"] into c
                         select new
                         {
                             tien2 = c.Sum(d => DalnoLio.Sys.Data.ToDec(d["tien2"], 0)),
                             tien_nt2 = c.Sum(d => DalnoLio.Sys.Data.ToDec(d["tien_nt2"], 0))
                         }).ToArray();
                    if (tong_t_tien_pb.Length > 0)
                    {
                        ttnt_t = tong_t_tien_pb[0].tien2;
                        tt = tong_t_tien_pb[0].tien_nt2;
                    }

                    foreach (DataRowView drct in StartUp.DsTrans.Tables[1]!.DefaultView)
                    {
                        tien0 = DalnoLio.Sys.Data.ToDec(drct["tien0"]);
                        tien_nt0 = DalnoLio.Sys.Data.ToDec(drct["tien_nt0"]);
                        gia2 = DalnoLio.Sys.Data.ToDec(drct["gia2"]);
                        gia_nt2 = DalnoLio.Sys.Data.ToDec(drct["gia_nt2"]);
                        so_luong = DalnoLio.Sys.Data.ToDec(drct["so_luong"]);

                        nk = DalnoLio.Sys.Data.ToDec(drct["nk"]);
                        nk_nt = DalnoLio.Sys.Data.ToDec(drct["nk_nt"]);
                        db = DalnoLio.Sys.Data.ToDec(drct["db"]);
                        db_nt = DalnoLio.Sys.Data.ToDec(drct["db_nt"]);
                        ck = DalnoLio.Sys.Data.ToDec(drct["ck"]);
                        ck_nt = DalnoLio.Sys.Data.ToDec(drct["ck_nt"]);

                        tien2 = DalnoLio.Sys.Data.ToDec(drct["tien2"]);
                        tien_nt2 = DalnoLio.Sys.Data.ToDec(drct["tien_nt2"]);

                        gia_gom_pthq_nt = DalnoLio.Sys.Data.ToDec(drct["gia_gom_pthq_nt"]);
                        pthq_nt = DalnoLio.Sys.Data.ToDec(drct["pthq_nt"]);
                        pthq = DalnoLio.Sys.Data.ToDec(drct["pthq"]);
                        gia_gom_pthq = DalnoLio.Sys.Data.ToDec(drct["gia_gom_pthq"]);
                        thue_bvmt = DalnoLio.Sys.Data.ToDec(drct["thue_bvmt"]);
                        tien_sau_ck = DalnoLio.Sys.Data.ToDec(drct["tien_sau_ck"]);
                        tien_sau_ck_nt = DalnoLio.Sys.Data.ToDec(drct["tien_sau_ck_nt"]);

                        // IsLoai7181 lines get no cost. pbt_ntt is never set above 0 here, so the
                        // foreign price and amount never carry a cost share.
                        if (StartUp.IsLoai7181(drct["loai_vt"].ToString()!.Trim()))
                            pbt_ntt = cp = 0;
                        else
                        {
                            // The share is line tien2 / total tien2 × t_cp. When the total is 0
                            // every line gets 0, and the whole cost lands on the first eligible
                            // line in the remainder step.
                            if (ttnt_t != 0)
                                cp = SysFunc.Round((tien2 / ttnt_t) * t_cp, StartUp.M_ROUND);
                            else cp = 0;
                        }

                        // The same cost value is stored in both cp and cp_nt.
                        drct["cp_nt"] = drct["cp"] = cp;

                        // With no quantity a unit price can't be derived, so gia falls back to the
                        // price that includes pthq.
                        if (so_luong == 0)
                        {
                            drct["gia"] = gia_gom_pthq;
                            drct["gia_nt"] = gia_gom_pthq_nt;
                        }
                        else
                        {
                            // The unit price spreads the line's full landed amount over its
                            // quantity. For example, (1,000 + 20 + 0 + 100 + 0 + 80) / 10 = 120,
                            // rounded to M_ROUND_GIA.
                            drct["gia"] = LorlaNor.SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUp.M_ROUND_GIA);
                            drct["gia_nt"] = LorlaNor.SysFunc.Round((tien_sau_ck_nt + pthq_nt + db_nt + nk_nt + thue_bvmt + pbt_ntt) / so_luong, StartUp.M_ROUND_GIA_NT);
                        }
                        // The line amount starts from tien0 minus discount ck, while the price
                        // above starts from tien_sau_ck. The base-currency thue_bvmt is also added
                        // into the _nt amount.
                        drct["tien"] = cp + pthq + thue_bvmt + tien0 + nk + db - ck;
                        drct["tien_nt"] = pbt_ntt + pthq_nt + thue_bvmt + tien_nt0 + nk_nt + db_nt - ck_nt;

                        // tttt_t collects the rounded shares so the remainder can be measured
                        // after the loop.
                        tttt_t = tttt_t + cp;
                        tt_nt_t = tt_nt_t + pbt_ntt;
                    }
                    break;
                case 2:
                    // By quantity: the denominator is the total so_luong of lines that are not
                    // IsLoai7181.
                    tt_nt = StartUp.DsTrans.Tables[1]!.DefaultView.Cast<DataRowView>().Where(a => StartUp.IsLoai7181(a["loai_vt"].ToString().Trim()) == false).Sum(b => DalnoLio.Sys.Data.ToDec(b["so_luong"], 0));

                    foreach (DataRowView drct in StartUp.DsTrans.Tables[1]!.DefaultView)
                    {
                        so_luong = DalnoLio.Sys.Data.ToDec(drct["so_luong"]);
                        tien0 = DalnoLio.Sys.Data.ToDec(drct["tien0"]);
                        tien_nt0 = DalnoLio.Sys.Data.ToDec(drct["tien_nt0"]);
                        gia2 = DalnoLio.Sys.Data.ToDec(drct["gia2"]);
                        gia_nt2 = DalnoLio.Sys.Data.ToDec(drct["gia_nt2"]);
                        nk = DalnoLio.Sys.Data.ToDec(drct["nk"]);
                        nk_nt = DalnoLio.Sys.Data.ToDec(drct["nk_nt"]);
                        db = DalnoLio.Sys.Data.ToDec(drct["db"]);
                        db_nt = DalnoLio.Sys.Data.ToDec(drct["db_nt"]);
                        ck = DalnoLio.Sys.Data.ToDec(drct["ck"]);
                        ck_nt = DalnoLio.Sys.Data.ToDec(drct["ck_nt"]);

                        gia_gom_pthq_nt = DalnoLio.Sys.Data.ToDec(drct["gia_gom_pthq_nt"]);
                        pthq_nt = DalnoLio.Sys.Data.ToDec(drct["pthq_nt"]);
                        pthq = DalnoLio.Sys.Data.ToDec(drct["pthq"]);
                        gia_gom_pthq = DalnoLio.Sys.Data.ToDec(drct["gia_gom_pthq"]);
                        thue_bvmt = DalnoLio.Sys.Data.ToDec(drct["thue_bvmt"]);
                        tien_sau_ck = DalnoLio.Sys.Data.ToDec(drct["tien_sau_ck"]);
                        tien_sau_ck_nt = DalnoLio.Sys.Data.ToDec(drct["tien_sau_ck_nt"]);
                        // The share is line quantity / total quantity × t_cp. For example, cost 90
                        // with quantities 1 and 2 gives 30 and 60.
                        if (tt_nt == 0 || StartUp.IsLoai7181(drct["loai_vt"].ToString()!.Trim()))
                            pbt_ntt = cp = 0;
                        else
                            cp = tt_nt == 0 ? 0 : SysFunc.Round((so_luong / tt_nt) * t_cp, StartUp.M_ROUND);

                        drct["cp_nt"] = drct["cp"] = cp;

                        if (so_luong == 0)
                        {
                            drct["gia"] = gia_gom_pthq;
                            drct["gia_nt"] = gia_gom_pthq_nt;
                        }
                        else
                        {
                            drct["gia"] = LorlaNor.SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUp.M_ROUND_GIA);
                            drct["gia_nt"] = LorlaNor.SysFunc.Round((tien_sau_ck_nt + pthq_nt + db_nt + nk_nt + thue_bvmt + pbt_ntt) / so_luong, StartUp.M_ROUND_GIA_NT);
                        }
                        drct["tien"] = cp + pthq + thue_bvmt + tien0 + nk + db - ck;
                        drct["tien_nt"] = pbt_ntt + pthq_nt + thue_bvmt + tien_nt0 + nk_nt + db_nt - ck_nt;

                        tttt_t = tttt_t + cp;
                        tt_nt_t = tt_nt_t + pbt_ntt;
                    }
                    break;
            }

            // The rounding remainder goes to the first line in the view that is not IsLoai7181. If
            // every line is IsLoai7181, nothing is adjusted.
            if (loai_pb == 1 || loai_pb == 2)
            {
                var j = StartUp.DsTrans.Tables[1]!.DefaultView.Cast<DataRowView>().FirstOrDefault(x => StartUp.IsLoai7181(x["loai_vt"].ToString().Trim()) == false);
                if (j != null)
                {
                    // Adds t_cp minus the handed-out sum to that line's cost. For example, cost
                    // 100 over three equal lines gives 33.33 each, and the first line becomes
                    // 33.34.
                    j["cp_nt"] = j["cp"] = cp = decimal.Parse(j["cp"].ToString()!) + (t_cp - tttt_t);

                    so_luong = DalnoLio.Sys.Data.ToDec(j["so_luong"]);
                    tien0 = DalnoLio.Sys.Data.ToDec(j["tien0"]);
                    tien_nt0 = DalnoLio.Sys.Data.ToDec(j["tien_nt0"]);
                    gia2 = DalnoLio.Sys.Data.ToDec(j["gia2"]);
                    gia_nt2 = DalnoLio.Sys.Data.ToDec(j["gia_nt2"]);

                    nk = DalnoLio.Sys.Data.ToDec(j["nk"]);
                    nk_nt = DalnoLio.Sys.Data.ToDec(j["nk_nt"]);
                    db = DalnoLio.Sys.Data.ToDec(j["db"]);
                    db_nt = DalnoLio.Sys.Data.ToDec(j["db_nt"]);
                    ck = DalnoLio.Sys.Data.ToDec(j["ck"]);
                    ck_nt = DalnoLio.Sys.Data.ToDec(j["ck_nt"]);

                    gia_gom_pthq_nt = DalnoLio.Sys.Data.ToDec(j["gia_gom_pthq_nt"]);
                    pthq_nt = DalnoLio.Sys.Data.ToDec(j["pthq_nt"]);
                    pthq = DalnoLio.Sys.Data.ToDec(j["pthq"]);
                    gia_gom_pthq = DalnoLio.Sys.Data.ToDec(j["gia_gom_pthq"]);
                    thue_bvmt = DalnoLio.Sys.Data.ToDec(j["thue_bvmt"]);
                    tien_sau_ck = DalnoLio.Sys.Data.ToDec(j["tien_sau_ck"]);

                    // Only gia, tien and tien_nt are recomputed for the adjusted line; its gia_nt
                    // keeps the value from the loop.
                    if (so_luong == 0)
                        j["gia"] = gia_gom_pthq;
                    else
                        j["gia"] = LorlaNor.SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUp.M_ROUND_GIA);

                    j["tien"] = cp + pthq + thue_bvmt + tien0 + nk + db - ck;
                    j["tien_nt"] = pbt_ntt + pthq_nt + thue_bvmt + tien_nt0 + nk_nt + db_nt - ck_nt;
                }
            }
            // Sum_ALL commits these line edits through AcceptChanges and rebuilds the header
            // totals from them.
            Sum_ALL();
        }
        #endregion
    }
}
