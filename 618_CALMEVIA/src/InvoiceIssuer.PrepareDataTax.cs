/*
 * Splits each invoice's tax and amount into per-rate columns of the header table (Tables[0]) and
 * recomputes line tax in the detail table (Tables[1]), whose rows belong to a header when their
 * key equals its stt_rec. PrepareDataTax copies ma_ct from dsSource0 onto each header, then either
 * pushes the header rate onto its lines or, for headers IsNhieuts accepts, rebuilds totals from
 * the lines. PrepareDataTaxBeforeDiscount keeps each line's current tax and recomputes it on the
 * undiscounted amount. GetTinhChat maps a code by partner. Results depend on the static settings
 * FA11Einvoice.EInfo.Partner, M_TACHGOP_3507, M_RELEASED_FC and the rounding system variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using JalroTra;
using LorlaNor;
using SmErrorLib;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        /// <summary>
        /// Returns the code unchanged when Partner is 4 or 5. For Partner 1 it maps "1" to "0", "2"
        /// to "1" and "3" to "2", and keeps "4". Any other partner, or any other code under Partner
        /// 1, gives an empty string.
        /// </summary>
        public static string GetTinhChat(string tchat)
        {
            // Stays empty unless a branch below assigns it.
            string TchatTitv = "";
            if (FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 5)
                TchatTitv = tchat;
            if (FA11Einvoice.EInfo.Partner == 1)
            {
                switch (tchat)
                {
                    case "1":
                        TchatTitv = "0";
                        break;
                    case "2":
                        TchatTitv = "1";
                        break;
                    case "3":
                        TchatTitv = "2";
                        break;
                    case "4":
                        TchatTitv = "4";
                        break;
                }
            }

            return TchatTitv;
        }

        #region "DataTax"
        /// <summary>
        /// Works in place on ds and returns the same instance. Missing bucket columns are added, so
        /// a repeat call only rewrites values. decimal.Parse on the header thue_suat, and on t_thue
        /// in the single-rate rebalance, throws when the value is empty or not a number.
        /// </summary>
        public static System.Data.DataSet PrepareDataTax(System.Data.DataSet ds, int st)
        {
            // Only the first table of dsSource0 and its stt_rec and ma_ct columns are read.
            System.Data.DataSet dsSrc = dsSource0;
            if (!ds.Tables[0].Columns.Contains("ma_ct"))
            {
                DataColumn colNew = new DataColumn("ma_ct", typeof(String));
                ds.Tables[0].Columns.Add(colNew);
            }
            // The nested scan costs headers times source rows. The first source row with the same
            // trimmed stt_rec wins. A header with no match keeps a null ma_ct, which later reads
            // as an empty string.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                for (int j = 0; j < dsSrc.Tables[0].Rows.Count; j++)
                {
                    if (ds.Tables[0].Rows[i]["stt_rec"].ToString().Trim().Equals(dsSrc.Tables[0].Rows[j]["stt_rec"].ToString().Trim()))
                    {
                        ds.Tables[0].Rows[i]["ma_ct"] = dsSrc.Tables[0].Rows[j]["ma_ct"];
                        break;
                    }
                }
            }
            // Commits the ma_ct writes so they no longer show as pending row changes.
            ds.AcceptChanges();

            // Every bucket column is decimal with default 0. t_thueX holds tax and t_tienX holds
            // the amount for one rate group. "free" takes rates not listed. 35 and 07 are filled
            // only when M_TACHGOP_3507 is nonzero. The _vnpt pair splits the shared 8 bucket into
            // 8 and 10/7.
            if (!ds.Tables[0].Columns.Contains("t_thuefree"))
            {
                DataColumn colNew1 = new DataColumn("t_thuefree", typeof(decimal));
                colNew1.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew1);
            }
            if (!ds.Tables[0].Columns.Contains("t_thue0"))
            {
                DataColumn colNew2 = new DataColumn("t_thue0", typeof(decimal));
                colNew2.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew2);
            }
            if (!ds.Tables[0].Columns.Contains("t_thue5"))
            {
                DataColumn colNew3 = new DataColumn("t_thue5", typeof(decimal));
                colNew3.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew3);
            }
            if (!ds.Tables[0].Columns.Contains("t_thue35"))
            {
                DataColumn colNew3 = new DataColumn("t_thue35", typeof(decimal));
                colNew3.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew3);
            }
            if (!ds.Tables[0].Columns.Contains("t_thue07"))
            {
                DataColumn colNew3 = new DataColumn("t_thue07", typeof(decimal));
                colNew3.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew3);
            }
            if (!ds.Tables[0].Columns.Contains("t_thue8"))
            {
                DataColumn colNew4 = new DataColumn("t_thue8", typeof(decimal));
                colNew4.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew4);
            }
            if (!ds.Tables[0].Columns.Contains("t_thue8_vnpt"))
            {
                DataColumn colNew4 = new DataColumn("t_thue8_vnpt", typeof(decimal));
                colNew4.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew4);
            }
            if (!ds.Tables[0].Columns.Contains("t_thue10_vnpt"))
            {
                DataColumn colNew4 = new DataColumn("t_thue10_vnpt", typeof(decimal));
                colNew4.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew4);
            }


            // Read before the column is added, so it records whether lines arrived with their own
            // rates. The multi-rate branch compares per-line rates only when this is true. An
            // added column has no real line rates to compare.
            bool hasThueSuati = ds.Tables[1].Columns.Contains("thue_suati");
            if (!ds.Tables[1].Columns.Contains("thue_suati"))
            {
                DataColumn colNew5 = new DataColumn("thue_suati", typeof(decimal));
                colNew5.DefaultValue = 0;
                ds.Tables[1].Columns.Add(colNew5);
            }
            if (!ds.Tables[0].Columns.Contains("t_tienfree"))
            {
                DataColumn colNew1 = new DataColumn("t_tienfree", typeof(decimal));
                colNew1.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew1);
            }
            if (!ds.Tables[0].Columns.Contains("t_tien0"))
            {
                DataColumn colNew2 = new DataColumn("t_tien0", typeof(decimal));
                colNew2.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew2);
            }
            if (!ds.Tables[0].Columns.Contains("t_tien5"))
            {
                DataColumn colNew3 = new DataColumn("t_tien5", typeof(decimal));
                colNew3.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew3);
            }
            if (!ds.Tables[0].Columns.Contains("t_tien35"))
            {
                DataColumn colNew3 = new DataColumn("t_tien35", typeof(decimal));
                colNew3.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew3);
            }

            if (!ds.Tables[0].Columns.Contains("t_tien07"))
            {
                DataColumn colNew3 = new DataColumn("t_tien07", typeof(decimal));
                colNew3.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew3);
            }

            if (!ds.Tables[0].Columns.Contains("t_tien8"))
            {
                DataColumn colNew4 = new DataColumn("t_tien8", typeof(decimal));
                colNew4.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew4);
            }
            if (!ds.Tables[0].Columns.Contains("t_tien8_vnpt"))
            {
                DataColumn colNew4 = new DataColumn("t_tien8_vnpt", typeof(decimal));
                colNew4.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew4);
            }

            if (!ds.Tables[0].Columns.Contains("t_tien10_vnpt"))
            {
                DataColumn colNew4 = new DataColumn("t_tien10_vnpt", typeof(decimal));
                colNew4.DefaultValue = 0;
                ds.Tables[0].Columns.Add(colNew4);
            }
            // For each header, ma_nt chooses the rounding variable and id_rec selects its lines in
            // Tables[1].
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string ma_nt, Dem_ct = "";
                ma_nt = ds.Tables[0].Rows[i]["ma_nt"].ToString().Trim();
                Dem_ct = ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim();
                String id_rec = ds.Tables[0].Rows[i]["stt_rec"].ToString().Trim();
                // A header IsNhieuts rejects has one rate, taken from the header. The else branch
                // derives totals from lines that may carry several rates.
                if (!IsNhieuts(Dem_ct))
                {
                    // The rate is compared exactly below, so 3.5 must be stored as 3.5 to reach
                    // its bucket.
                    decimal thueSuat = decimal.Parse(ds.Tables[0].Rows[i]["thue_suat"].ToString().Trim());
                    // With M_TACHGOP_3507 equal to 0, 3.5 joins 5 and 7 joins 10, so t_thue35 and
                    // t_thue07 stay 0. Rates 8, 10 and 7 all fill t_thue8/t_tien8. The _vnpt
                    // columns keep 8 apart from 10 and 7.
                    if (M_TACHGOP_3507 == 0)
                    {
                        if (thueSuat == 0)
                        {
                            // The whole header t_thue and t_tien go into one bucket, since the
                            // invoice has a single rate.
                            ds.Tables[0].Rows[i]["t_thue0"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien0"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else if (thueSuat == 5 || thueSuat == (decimal)3.5)
                        {
                            ds.Tables[0].Rows[i]["t_thue5"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien5"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else if (thueSuat == 8)
                        {
                            ds.Tables[0].Rows[i]["t_thue8"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien8"] = ds.Tables[0].Rows[i]["t_tien"];
                            ds.Tables[0].Rows[i]["t_thue8_vnpt"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien8_vnpt"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else if (thueSuat == 10 || thueSuat == 7)
                        {
                            ds.Tables[0].Rows[i]["t_thue8"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien8"] = ds.Tables[0].Rows[i]["t_tien"];
                            ds.Tables[0].Rows[i]["t_thue10_vnpt"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien10_vnpt"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else
                        {

                            // Any unlisted rate, including -1 and -2, lands in free.
                            ds.Tables[0].Rows[i]["t_thuefree"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tienfree"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                    }
                    else
                    {
                        // Same mapping as above, except 3.5 and 7 get their own buckets.
                        if (thueSuat == 0)
                        {
                            ds.Tables[0].Rows[i]["t_thue0"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien0"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else if (thueSuat == (decimal)3.5)
                        {
                            ds.Tables[0].Rows[i]["t_thue35"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien35"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else if (thueSuat == 5)
                        {
                            ds.Tables[0].Rows[i]["t_thue5"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien5"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else if (thueSuat == 7)
                        {
                            ds.Tables[0].Rows[i]["t_thue07"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien07"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else if (thueSuat == 8)
                        {
                            ds.Tables[0].Rows[i]["t_thue8"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien8"] = ds.Tables[0].Rows[i]["t_tien"];
                            ds.Tables[0].Rows[i]["t_thue8_vnpt"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien8_vnpt"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else if (thueSuat == 10)
                        {
                            ds.Tables[0].Rows[i]["t_thue8"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien8"] = ds.Tables[0].Rows[i]["t_tien"];
                            ds.Tables[0].Rows[i]["t_thue10_vnpt"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tien10_vnpt"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                        else
                        {
                            ds.Tables[0].Rows[i]["t_thuefree"] = ds.Tables[0].Rows[i]["t_thue"];
                            ds.Tables[0].Rows[i]["t_tienfree"] = ds.Tables[0].Rows[i]["t_tien"];
                        }
                    }

                    // Writes the header rate onto every line of this invoice and recomputes its
                    // tax, so line tax follows the header rate even where the line held another.
                    for (int j = 0; j < ds.Tables[1].Rows.Count; j++)
                    {
                        if (!id_rec.Equals(ds.Tables[1].Rows[j]["key"].ToString().Trim()))
                            continue;
                        if (ds.Tables[1].Columns.Contains("thue_suati"))
                            ds.Tables[1].Rows[j]["thue_suati"] = thueSuat;
                        if (ds.Tables[1].Columns.Contains("thue"))
                        {
                            decimal tien = 0, ck = 0, temp_tax = 0;
                            // Rounding digits come from M_ROUND. They come from M_ROUND_NT when
                            // the invoice currency differs from BaseCurrencyCode and M_RELEASED_FC
                            // is "1". They are read again for every line.
                            int M_ROUND = int.Parse(SysObj.GetSysVar("M_ROUND").ToString().Trim());
                            if (BaseCurrencyCode != ma_nt.Trim() && M_RELEASED_FC == "1") M_ROUND = int.Parse(SysObj.GetSysVar("M_ROUND_NT").ToString().Trim());
                            // TryParse leaves 0 when tien or ck is empty or unparseable. Such a
                            // line then gets tax 0, or tax on the undiscounted amount.
                            if (ds.Tables[1].Columns.Contains("tien")) decimal.TryParse(ds.Tables[1].Rows[j]["tien"].ToString(), out tien);
                            if (ds.Tables[1].Columns.Contains("ck")) decimal.TryParse(ds.Tables[1].Rows[j]["ck"].ToString(), out ck);
                            // Example with tien 1,000,000, ck 100,000, rate 10 and M_ROUND 0: the
                            // result is 900,000 × 0.1 = 90,000. Under Partner 4 the discount is
                            // left out, so the same line gives 100,000.
                            if (FA11Einvoice.EInfo.Partner != 4) temp_tax = SysFunc.Round(((decimal)tien - (decimal)ck) * ((decimal)thueSuat / 100), M_ROUND);
                            else temp_tax = SysFunc.Round(((decimal)tien) * ((decimal)thueSuat / 100), M_ROUND);
                            // Lines with rate -1 or -2 get tax 0 whatever their amount.
                            if (thueSuat == -1 || thueSuat == -2) temp_tax = 0;
                            // chinh sửa ko nhan thue vi km ck
                            if (FA11Einvoice.EInfo.Partner == 5)
                                if (ds.Tables[1].Columns.Contains("km_ck"))
                                {
                                    decimal km_ck = 0;
                                    decimal.TryParse(ds.Tables[1].Rows[j]["km_ck"].ToString().Trim(), out km_ck);
                                    // Under Partner 5, a nonzero km_ck also sets the line's
                                    // thue_suati to 0, so later steps treat the line as untaxed.
                                    if (km_ck != 0)
                                    {
                                        temp_tax = 0;
                                        ds.Tables[1].Rows[j]["thue_suati"] = 0;
                                    }
                                }
                            // Tax is written only when the table has a thue column. Otherwise only
                            // thue_suati changes.
                            ds.Tables[1].Rows[j]["thue"] = temp_tax;
                        }
                    }

                    ds.Tables[1].AcceptChanges();

                    // sửa lạ tiền thuế nếu (hóa đơn theo mặt hàng) và (khác tổng thuế của chi tiết)
                    if (FA11Einvoice.EInfo.Partner != 5)
                    {
                        // Works on a copy of this invoice's ma_loai "03" lines, in table order.
                        // When none match the copy is empty, and the Count check below skips the
                        // rebalance.
                        DataTable dtTaxCt = ds.Tables[1].Clone();

                        ds.Tables[1].AsEnumerable().Where(p => p["key"].ToString().Trim().Equals(id_rec)
                        && p["ma_loai"].ToString().Trim().Equals("03")).CopyToDataTable<DataRow>(dtTaxCt, LoadOption.PreserveChanges);

                        // temp0 is the header tax total. temp1 sums the recomputed line tax, so
                        // per-line rounding can leave a gap between them.
                        decimal temp0 = decimal.Parse(ds.Tables[0].Rows[i]["t_thue"].ToString().Trim());
                        decimal temp1 = 0;
                        for (int j = 0; j < dtTaxCt.Rows.Count; j++)
                        {
                            decimal temp2 = 0;
                            decimal.TryParse(dtTaxCt.Rows[j]["thue"].ToString(), out temp2);
                            temp1 += temp2;
                        }
                        // The whole gap goes to the last "03" line. Example: header t_thue 100 and
                        // three lines of 33.33 sum to 99.99, so the last line becomes 33.34. The
                        // header buckets were filled from t_thue before this step and are
                        // unchanged.
                        if (temp0 != temp1 && dtTaxCt.Rows.Count > 0)
                        {
                            decimal temp00 = 0;
                            decimal.TryParse(dtTaxCt.Rows[dtTaxCt.Rows.Count - 1]["thue"].ToString(), out temp00);
                            dtTaxCt.Rows[dtTaxCt.Rows.Count - 1]["thue"] = temp00 + (temp0 - temp1);
                        }

                        dtTaxCt.AcceptChanges();

                        // Copies adjusted values back by position. k advances only on rows passing
                        // the same key and "03" test, in the order the Where above used, so the
                        // k-th match receives the k-th copied row.
                        int k = 0;
                        for (int j = 0; j < ds.Tables[1].Rows.Count; j++)
                        {
                            if (id_rec.Equals(ds.Tables[1].Rows[j]["key"].ToString().Trim()) && ds.Tables[1].Rows[j]["ma_loai"].ToString().Trim().Equals("03"))
                                ds.Tables[1].Rows[j]["thue"] = dtTaxCt.Rows[k++]["thue"];
                        }

                    }

                }
                else
                {
                    decimal thueSuat = decimal.Parse(ds.Tables[0].Rows[i]["thue_suat"].ToString().Trim());

                    // Holds every line of this invoice, of any ma_loai. It feeds both the rate
                    // check and the per-line bucketing.
                    DataTable dtTax = ds.Tables[1].Clone();

                    ds.Tables[1].AsEnumerable().Where(p => p["key"].ToString().Trim().Equals(id_rec)
                    ).CopyToDataTable<DataRow>(dtTax, LoadOption.PreserveChanges);

                    // A multi-rate invoice is handled as single-rate when every line's thue_suati
                    // equals the header thue_suat. One differing line switches it to per-line
                    // bucketing. An invoice with no lines, or lines without their own thue_suati,
                    // also counts as single-rate.
                    bool is_1_thue = true;

                    for (int j = 0; j < dtTax.Rows.Count; j++)
                    {
                        if (hasThueSuati && dtTax.Columns.Contains("thue_suati"))
                        {
                            decimal temp1 = 0;
                            // An unparseable line rate reads as 0, so it differs from any nonzero
                            // header rate and forces per-line bucketing.
                            decimal.TryParse(dtTax.Rows[j]["thue_suati"].ToString().Trim(), out temp1);
                            if (thueSuat != temp1)
                            {
                                is_1_thue = false;
                                break;
                            }
                        }
                    }

                    if (is_1_thue)
                    {
                        // Writes back the parsed header rate before the header totals are rebuilt
                        // from the lines.
                        ds.Tables[0].Rows[i]["thue_suat"] = thueSuat;

                        // Sums line tax, subtracting lines with ma_loai "05". Sum skips null thue
                        // values, and an invoice without lines gives 0.
                        decimal temp_thue = (decimal)ds.Tables[1].AsEnumerable()
                            .Where(p => p["key"].ToString().Trim().Equals(id_rec)).Select(p
                            => p["ma_loai"].ToString().Trim().Equals("05") ? (p.Field<decimal?>("thue") * (-1)) : p.Field<decimal?>("thue")).Sum();


                        // Gross amount: tien of every line except "05" lines.
                        decimal tien_den_0 = (decimal)ds.Tables[1].AsEnumerable()
                            .Where(p => p["key"].ToString().Trim().Equals(id_rec)).Select(p
                            => p["ma_loai"].ToString().Trim().Equals("05") ? (decimal?)0 : p.Field<decimal?>("tien")).Sum();

                        decimal tien_den_n = 0;
                        // Deductions: tien of "05" lines plus ck of the other lines. Partner 4
                        // leaves ck out.
                        tien_den_n = (decimal)ds.Tables[1].AsEnumerable()
                           .Where(p => p["key"].ToString().Trim().Equals(id_rec)).Select(p
                           => p["ma_loai"].ToString().Trim().Equals("05") ? p.Field<decimal?>("tien") : (FA11Einvoice.EInfo.Partner == 4 ? (decimal?)0 : p.Field<decimal?>("ck"))).Sum();



                        // Example: an "03" line with tien 1000, ck 100 and thue 90, plus an "05"
                        // line with tien 200 and thue 20. This gives t_thue 70, tien_den_0 1000,
                        // tien_den_n 300 and t_tien 700. Under Partner 4, t_tien is 800.
                        ds.Tables[0].Rows[i]["t_thue"] = temp_thue;
                        ds.Tables[0].Rows[i]["t_tien"] = tien_den_0 - tien_den_n;

                        // Buckets receive the net tax temp_thue but the gross amount tien_den_0,
                        // not the net t_tien written above.
                        if (M_TACHGOP_3507 == 0)
                        {
                            if (thueSuat == 0)
                            {
                                ds.Tables[0].Rows[i]["t_thue0"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien0"] = tien_den_0;
                            }
                            else if (thueSuat == 5|| thueSuat == (decimal)3.5)
                            {
                                ds.Tables[0].Rows[i]["t_thue5"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien5"] = tien_den_0;

                            }
                            else if (thueSuat == 8)
                            {
                                ds.Tables[0].Rows[i]["t_thue8"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien8"] = tien_den_0;
                                ds.Tables[0].Rows[i]["t_thue8_vnpt"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien8_vnpt"] = tien_den_0;

                            }
                            else if (thueSuat == 10 || thueSuat == 7)
                            {
                                ds.Tables[0].Rows[i]["t_thue8"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien8"] = tien_den_0;
                                ds.Tables[0].Rows[i]["t_thue10_vnpt"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien10_vnpt"] = tien_den_0;
                            }
                            else
                            {
                                ds.Tables[0].Rows[i]["t_thuefree"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tienfree"] = tien_den_0;
                            }
                        }
                        else
                        {
                            if (thueSuat == 0)
                            {
                                ds.Tables[0].Rows[i]["t_thue0"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien0"] = tien_den_0;
                            }
                            else if (thueSuat == (decimal)3.5)
                            {
                                ds.Tables[0].Rows[i]["t_thue35"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien35"] = tien_den_0;
                            }
                            else if (thueSuat == 5)
                            {
                                ds.Tables[0].Rows[i]["t_thue5"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien5"] = tien_den_0;
                            }
                            else if (thueSuat == 7)
                            {
                                ds.Tables[0].Rows[i]["t_thue07"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien07"] = tien_den_0;
                            }
                            else if (thueSuat == 8)
                            {
                                ds.Tables[0].Rows[i]["t_thue8"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien8"] = tien_den_0;
                                ds.Tables[0].Rows[i]["t_thue8_vnpt"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien8_vnpt"] = tien_den_0;

                            }
                            else if (thueSuat == 10)
                            {
                                ds.Tables[0].Rows[i]["t_thue8"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien8"] = tien_den_0;
                                ds.Tables[0].Rows[i]["t_thue10_vnpt"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tien10_vnpt"] = tien_den_0;
                            }
                            else
                            {
                                ds.Tables[0].Rows[i]["t_thuefree"] = temp_thue;
                                ds.Tables[0].Rows[i]["t_tienfree"] = tien_den_0;
                            }
                        }
                    }
                    else
                    {
                        // Per-rate accumulators start at 0, and every one is written to the header
                        // afterwards, so earlier bucket values are overwritten. This branch leaves
                        // the header t_thue and t_tien as they were.
                        decimal thue_0 = 0, thue_5 = 0, thue_35 = 0, thue_07 = 0, thue_8 = 0,
                            thue_8_vnpt = 0, thue_10 = 0, thue_free = 0, tien_0 = 0,
                            tien_5 = 0, tien_35 = 0, tien_07 = 0, tien_8 = 0, tien_8_vnpt = 0,
                            tien_10 = 0, tien_free = 0;

                        // Each line's own rate picks its bucket. Line tien is added as is: ck is
                        // not subtracted and "05" lines are not negated.
                        for (int k = 0; k < dtTax.Rows.Count; k++)
                        {
                            decimal thueSuat_temp = 0;
                            // Unparseable rate, tax or amount counts as 0, so such a line falls
                            // into the 0 bucket with no value.
                            decimal.TryParse(dtTax.Rows[k]["thue_suati"].ToString().Trim(), out thueSuat_temp);
                            decimal temp_thue = 0;
                            decimal.TryParse(dtTax.Rows[k]["thue"].ToString().Trim(), out temp_thue);
                            decimal tien_den = 0;
                            decimal.TryParse(dtTax.Rows[k]["tien"].ToString().Trim(), out tien_den);
                            // Same rate-to-bucket mapping as the single-rate branches, applied per
                            // line.
                            if (M_TACHGOP_3507 == 0)
                            {
                                if (thueSuat_temp == 0)
                                {
                                    thue_0 += temp_thue;
                                    tien_0 += tien_den;
                                }
                                else if (thueSuat_temp == 5|| thueSuat_temp == (decimal)3.5)
                                {
                                    thue_5 += temp_thue;
                                    tien_5 += tien_den;

                                }
                                else if (thueSuat_temp == 8)
                                {
                                    thue_8 += temp_thue;
                                    tien_8 += tien_den;
                                    thue_8_vnpt += temp_thue;
                                    tien_8_vnpt += tien_den;

                                }
                                else if (thueSuat_temp == 7 || thueSuat_temp == 10)
                                {
                                    thue_8 += temp_thue;
                                    tien_8 += tien_den;
                                    thue_10 += temp_thue;
                                    tien_10 += tien_den;
                                }
                                else
                                {
                                    thue_free += temp_thue;
                                    tien_free += tien_den;
                                }
                            }
                            else
                            {
                                if (thueSuat_temp == 0)
                                {
                                    thue_0 += temp_thue;
                                    tien_0 += tien_den;
                                }
                                else if (thueSuat_temp == (decimal)3.5)
                                {
                                    thue_35 += temp_thue;
                                    tien_35 += tien_den;

                                }
                                else if (thueSuat_temp == 5)
                                {
                                    thue_5 += temp_thue;
                                    tien_5 += tien_den;

                                }
                                else if (thueSuat_temp == 7)
                                {
                                    thue_07 += temp_thue;
                                    tien_07 += tien_den;

                                }
                                else if (thueSuat_temp == 8)
                                {
                                    thue_8 += temp_thue;
                                    tien_8 += tien_den;
                                    thue_8_vnpt += temp_thue;
                                    tien_8_vnpt += tien_den;

                                }
                                else if (thueSuat_temp == 10)
                                {
                                    thue_8 += temp_thue;
                                    tien_8 += tien_den;
                                    thue_10 += temp_thue;
                                    tien_10 += tien_den;
                                }
                                else
                                {
                                    thue_free += temp_thue;
                                    tien_free += tien_den;
                                }
                            }
                        }

                        // Example with M_TACHGOP_3507 equal to 0: a 5% line (tien 1000, thue 50)
                        // and a 10% line (tien 2000, thue 200). This gives t_thue5 50 and t_tien5
                        // 1000, and 200 and 2000 in both t_thue8/t_tien8 and the 10_vnpt pair.
                        // Every other bucket is 0.
                        ds.Tables[0].Rows[i]["t_thue0"] = thue_0;
                        ds.Tables[0].Rows[i]["t_thue5"] = thue_5;
                        ds.Tables[0].Rows[i]["t_thue35"] = thue_35;
                        ds.Tables[0].Rows[i]["t_thue07"] = thue_07;
                        ds.Tables[0].Rows[i]["t_thue8"] = thue_8;
                        ds.Tables[0].Rows[i]["t_thue8_vnpt"] = thue_8_vnpt;
                        ds.Tables[0].Rows[i]["t_thue10_vnpt"] = thue_10;
                        ds.Tables[0].Rows[i]["t_thuefree"] = thue_free;

                        ds.Tables[0].Rows[i]["t_tien0"] = tien_0;
                        ds.Tables[0].Rows[i]["t_tien5"] = tien_5;
                        ds.Tables[0].Rows[i]["t_tien35"] = tien_35;
                        ds.Tables[0].Rows[i]["t_tien07"] = tien_07;
                        ds.Tables[0].Rows[i]["t_tien8"] = tien_8;
                        ds.Tables[0].Rows[i]["t_tien8_vnpt"] = tien_8_vnpt;
                        ds.Tables[0].Rows[i]["t_tien10_vnpt"] = tien_10;
                        ds.Tables[0].Rows[i]["t_tienfree"] = tien_free;
                    }
                }
            }
            // ma_ct is dropped before returning, even when the input already had it. The returned
            // header table therefore has no ma_ct column.
            ds.Tables[0].Columns.Remove("ma_ct");
            // Commits all bucket and line writes, so the returned set has no pending changes.
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>
        /// Works in place and returns the same ds. For each line it keeps the current tax in
        /// thue_sau_ck_tmp and puts the tax before discount in thue_truoc_ck_tmp. It reads the line
        /// column thue_suati, which PrepareDataTax adds when missing. The indexer throws if that
        /// column is absent.
        /// </summary>
        public static System.Data.DataSet PrepareDataTaxBeforeDiscount(System.Data.DataSet ds)
        {
            if (!ds.Tables[1].Columns.Contains("thue_sau_ck_tmp"))
            {
                DataColumn colNew5 = new DataColumn("thue_sau_ck_tmp", typeof(decimal));
                colNew5.DefaultValue = 0;
                ds.Tables[1].Columns.Add(colNew5);
            }
            if (!ds.Tables[1].Columns.Contains("thue_truoc_ck_tmp"))
            {
                DataColumn colNew5 = new DataColumn("thue_truoc_ck_tmp", typeof(decimal));
                colNew5.DefaultValue = 0;
                ds.Tables[1].Columns.Add(colNew5);
            }
            // sửa lại table số thuế tính trước ck nếu chiết khâu
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string dem_mau;
                string rec_id;
                // dem_mau is the three characters after the first of the trimmed stt_rec; for
                // example, "X12345" gives "123". Substring throws when the trimmed stt_rec is
                // shorter than four characters.
                dem_mau = dr["stt_rec"].ToString().Trim().Substring(1, 3);
                rec_id = dr["stt_rec"].ToString().Trim();
                // Lines of headers that IsNhieuts accepts are skipped only when M_THEM_CK_HDDT is
                // "1". Their thue stays as is, and their temp columns keep what they held.
                if (IsNhieuts(dem_mau) && M_THEM_CK_HDDT.Equals("1")) continue;
                // Scans every line for each header and acts only on lines whose key matches.
                foreach (DataRow drCt in ds.Tables[1].Rows)
                {
                    if (!drCt["key"].ToString().Trim().Equals(rec_id))
                        continue;
                    string M_ROUND_TAX = "M_ROUND";
                    // Uses the same rounding rule as PrepareDataTax: M_ROUND_NT for a foreign
                    // currency when M_RELEASED_FC is "1".
                    if (BaseCurrencyCode != dr["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1") M_ROUND_TAX = "M_ROUND_NT";
                    int M_ROUND = int.Parse(SysObj.GetSysVar(M_ROUND_TAX).ToString().Trim());
                    decimal thue_suati = JalroTra.Sys.Data.ToDec(drCt["thue_suati"]);
                    // Rates -1 and -2 are taxed as 0 here too.
                    if (thue_suati == -1 || thue_suati == -2) thue_suati = 0;
                    decimal tien_ck = 0;
                    decimal.TryParse(drCt["ck"].ToString(), out tien_ck);
                    // Saved before any change, so it holds the tax as it stood after discount.
                    drCt["thue_sau_ck_tmp"] = drCt["thue"];
                    // Only discounted lines are recomputed, on tien without subtracting ck. Lines
                    // with ck 0 keep their thue.
                    if (tien_ck != 0)
                        drCt["thue"] = SysFunc.Round(JalroTra.Sys.Data.ToDec(drCt["tien"]) * (thue_suati / 100), M_ROUND);

                    // Example with tien 1000, ck 100, rate 10, round 0 and thue 90:
                    // thue_sau_ck_tmp is 90, thue becomes 100 and thue_truoc_ck_tmp is 100. Under
                    // Partner 4, tien 900 with ck 100 gives thue 90 and thue_truoc_ck_tmp (900 +
                    // 100) × 10% = 100. This matches PrepareDataTax leaving ck out of Partner 4
                    // tax.
                    if (FA11Einvoice.EInfo.Partner != 4) drCt["thue_truoc_ck_tmp"] = drCt["thue"];
                    else drCt["thue_truoc_ck_tmp"] = SysFunc.Round((JalroTra.Sys.Data.ToDec(drCt["tien"]) + tien_ck) * (thue_suati / 100), M_ROUND);
                }
            }
            // Commits the thue and temp-column writes on the lines before the set is returned.
            ds.Tables[1].AcceptChanges();
            return ds;
        }
        #endregion
    }
}
