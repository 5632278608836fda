/*
 * Prepares invoice DataSets for electronic invoice output. Table 0 holds one header row per
 * voucher, and table 1 holds detail lines linked to a header when their key equals the header's
 * stt_rec. PrepareDataTax splits each header's tax and amount into per-rate total columns and
 * recomputes and reconciles line tax; for vouchers that IsNhieuts flags, it instead builds the
 * header totals from the lines. PrepareDataTaxBeforeDiscount recomputes tax on the gross amount
 * for discounted lines. PrepareDataMInvoice2 reformats dates and fills the series, tax code and
 * name fields, and GetTinhChat maps a tchat code by partner. The methods change the passed DataSet
 * in place, return it, and read shared static settings of the class.
 */
namespace EVROTRO
{
    using JalroTra;
    using LorlaNor;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public partial class EVROTRO : StartupBase
    {
        /// <summary>
        /// Passes the code through unchanged when EInfo.Partner is 4 or 5. For partner 1 it maps
        /// codes: "1" gives "0", "2" gives "1", "3" gives "2" and "4" gives "4". Any other partner,
        /// or any other code for partner 1, returns the empty string; for example, partner 1 with
        /// "5" returns "".
        /// </summary>
        public static string GetTinhChat(string tchat)
        {
            string result = "";
            if (FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 5)
                result = tchat;
            if (FA11Einvoice.EInfo.Partner == 1)
            {
                switch (tchat)
                {
                    case "1": result = "0"; break;
                    case "2": result = "1"; break;
                    case "3": result = "2"; break;
                    case "4": result = "4"; break;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds per-rate total columns to the header table, then handles each header in one of two
        /// ways. A single-rate voucher copies its header t_thue and t_tien into the bucket for its
        /// rate, rewrites each line's rate and tax, and pushes any rounding gap onto the last line.
        /// A voucher flagged by IsNhieuts instead derives its buckets from its lines. The temporary
        /// ma_ct column is removed before returning, and all changes are committed.
        /// </summary>
        public static DataSet PrepareDataTax(DataSet ds, int st)
        {
            // Source of the voucher code for each header; it is the class's shared static DataSet,
            // so it must already hold rows for the same stt_rec values.
            DataSet dsSource0 = EVROTRO.dsSource0;
            if (ds.Tables[0].Columns.Contains("ma_ct") == false)
            {
                DataColumn dc = new DataColumn("ma_ct", typeof(string));
                ds.Tables[0].Columns.Add(dc);
            }
            // Linear search with trimmed stt_rec comparison; the first matching source row wins. A
            // header with no match keeps a null ma_ct, which later reads as an empty string passed
            // to IsNhieuts.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                for (int j = 0; j < dsSource0.Tables[0].Rows.Count; j++)
                {
                    if (ds.Tables[0].Rows[i]["stt_rec"].ToString().Trim().Equals(dsSource0.Tables[0].Rows[j]["stt_rec"].ToString().Trim()))
                    {
                        ds.Tables[0].Rows[i]["ma_ct"] = dsSource0.Tables[0].Rows[j]["ma_ct"];
                        break;
                    }
                }
            }
            ds.AcceptChanges();
            // Each bucket column is added only if missing, with default 0. DataTable fills
            // existing rows with that default, so buckets that don't match a row's rate read 0
            // rather than null.
            if (ds.Tables[0].Columns.Contains("t_thuefree") == false)
            {
                DataColumn dc = new DataColumn("t_thuefree", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_thue0") == false)
            {
                DataColumn dc = new DataColumn("t_thue0", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_thue5") == false)
            {
                DataColumn dc = new DataColumn("t_thue5", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_thue35") == false)
            {
                DataColumn dc = new DataColumn("t_thue35", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_thue07") == false)
            {
                DataColumn dc = new DataColumn("t_thue07", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_thue8") == false)
            {
                DataColumn dc = new DataColumn("t_thue8", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_thue8_vnpt") == false)
            {
                DataColumn dc = new DataColumn("t_thue8_vnpt", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_thue10_vnpt") == false)
            {
                DataColumn dc = new DataColumn("t_thue10_vnpt", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            // Captured before the column is added. When thue_suati had to be created, every line
            // holds the default 0, and the multi-rate comparison below must not treat those zeros
            // as real rates.
            bool hasThueSuati = ds.Tables[1].Columns.Contains("thue_suati");
            if (ds.Tables[1].Columns.Contains("thue_suati") == false)
            {
                DataColumn dc = new DataColumn("thue_suati", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[1].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_tienfree") == false)
            {
                DataColumn dc = new DataColumn("t_tienfree", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_tien0") == false)
            {
                DataColumn dc = new DataColumn("t_tien0", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_tien5") == false)
            {
                DataColumn dc = new DataColumn("t_tien5", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_tien35") == false)
            {
                DataColumn dc = new DataColumn("t_tien35", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_tien07") == false)
            {
                DataColumn dc = new DataColumn("t_tien07", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_tien8") == false)
            {
                DataColumn dc = new DataColumn("t_tien8", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_tien8_vnpt") == false)
            {
                DataColumn dc = new DataColumn("t_tien8_vnpt", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            if (ds.Tables[0].Columns.Contains("t_tien10_vnpt") == false)
            {
                DataColumn dc = new DataColumn("t_tien10_vnpt", typeof(decimal));
                dc.DefaultValue = 0;
                ds.Tables[0].Columns.Add(dc);
            }
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string ma_nt = ds.Tables[0].Rows[i]["ma_nt"].ToString().Trim();
                string ma_ct = ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim();
                string stt_rec = ds.Tables[0].Rows[i]["stt_rec"].ToString().Trim();
                // Single-rate voucher: the header rate applies to all of its lines.
                if (IsNhieuts(ma_ct) == false)
                {
                    // decimal.Parse throws when the header thue_suat is empty or not numeric;
                    // there is no TryParse fallback here.
                    decimal thue_suat = decimal.Parse(ds.Tables[0].Rows[i]["thue_suat"].ToString().Trim());
                    // With M_TACHGOP_3507 at 0, rate 3.5 is merged into the 5 bucket, and rates 10
                    // and 7 fill t_thue8/t_tien8 together with the extra 10-rate pair. Rate 8
                    // fills t_thue8/t_tien8 and the extra 8-rate pair. Any other value, such as -1
                    // or -2, goes to the free bucket. For example, rate 3.5 with t_thue 35 sets
                    // t_thue5 to 35.
                    if (M_TACHGOP_3507 == 0)
                    {
                        if (thue_suat == 0) { ds.Tables[0].Rows[i]["t_thue0"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien0"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else if (thue_suat == 5 || thue_suat == 3.5M) { ds.Tables[0].Rows[i]["t_thue5"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien5"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else if (thue_suat == 8) { ds.Tables[0].Rows[i]["t_thue8"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien8"] = ds.Tables[0].Rows[i]["t_tien"]; ds.Tables[0].Rows[i]["t_thue8_vnpt"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien8_vnpt"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else if (thue_suat == 10 || thue_suat == 7) { ds.Tables[0].Rows[i]["t_thue8"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien8"] = ds.Tables[0].Rows[i]["t_tien"]; ds.Tables[0].Rows[i]["t_thue10_vnpt"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien10_vnpt"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else { ds.Tables[0].Rows[i]["t_thuefree"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tienfree"] = ds.Tables[0].Rows[i]["t_tien"]; }
                    }
                    else
                    {
                        // Non-zero M_TACHGOP_3507 keeps 3.5 and 7 in their own t_thue35 and
                        // t_thue07 buckets. Rate 7 is matched by its own test before the combined
                        // 10 test.
                        if (thue_suat == 0) { ds.Tables[0].Rows[i]["t_thue0"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien0"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else if (thue_suat == 3.5M) { ds.Tables[0].Rows[i]["t_thue35"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien35"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else if (thue_suat == 5) { ds.Tables[0].Rows[i]["t_thue5"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien5"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else if (thue_suat == 7) { ds.Tables[0].Rows[i]["t_thue07"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien07"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else if (thue_suat == 8) { ds.Tables[0].Rows[i]["t_thue8"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien8"] = ds.Tables[0].Rows[i]["t_tien"]; ds.Tables[0].Rows[i]["t_thue8_vnpt"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien8_vnpt"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else if (thue_suat == 10 || thue_suat == 7) { ds.Tables[0].Rows[i]["t_thue8"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien8"] = ds.Tables[0].Rows[i]["t_tien"]; ds.Tables[0].Rows[i]["t_thue10_vnpt"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tien10_vnpt"] = ds.Tables[0].Rows[i]["t_tien"]; }
                        else { ds.Tables[0].Rows[i]["t_thuefree"] = ds.Tables[0].Rows[i]["t_thue"]; ds.Tables[0].Rows[i]["t_tienfree"] = ds.Tables[0].Rows[i]["t_tien"]; }
                    }
                    // Stamps the header rate onto each line of this voucher (trimmed key match)
                    // and recomputes the line tax from that rate.
                    for (int j = 0; j < ds.Tables[1].Rows.Count; j++)
                    {
                        if (stt_rec.Equals(ds.Tables[1].Rows[j]["key"].ToString().Trim()) == false)
                            continue;
                        if (ds.Tables[1].Columns.Contains("thue_suati")) ds.Tables[1].Rows[j]["thue_suati"] = thue_suat;
                        if (ds.Tables[1].Columns.Contains("thue"))
                        {
                            decimal tien = 0;
                            decimal ck = 0;
                            decimal t_thue = 0;
                            // Rounding digits come from M_ROUND. M_ROUND_NT is used instead when
                            // the voucher currency differs from M_ma_nt0 and M_RELEASED_FC is "1".
                            // int.Parse throws if the system variable isn't numeric.
                            int round = int.Parse(SysObj.GetSysVar("M_ROUND").ToString().Trim());
                            if (M_ma_nt0 != ma_nt.Trim() && M_RELEASED_FC == "1")
                                round = int.Parse(SysObj.GetSysVar("M_ROUND_NT").ToString().Trim());
                            if (ds.Tables[1].Columns.Contains("tien")) decimal.TryParse(ds.Tables[1].Rows[j]["tien"].ToString(), out tien);
                            if (ds.Tables[1].Columns.Contains("ck")) decimal.TryParse(ds.Tables[1].Rows[j]["ck"].ToString(), out ck);
                            // Tax is charged on the net amount. For example, tien 1,000,000, ck
                            // 100,000 and rate 8 give 900,000 × 0.08 = 72,000. Missing or
                            // unparseable tien or ck count as 0.
                            t_thue = SysFunc.Round((tien - ck) * (thue_suat / 100), round);
                            // Rates -1 and -2 carry no tax, so their line tax is forced to 0 even
                            // though the formula gives a negative value.
                            if (thue_suat == -1 || thue_suat == -2) t_thue = 0;
                            // For partner 5, a line with a non-zero km_ck has both its tax and its
                            // rate zeroed. This partner also skips the reconciliation below.
                            if (FA11Einvoice.EInfo.Partner == 5)
                            {
                                if (ds.Tables[1].Columns.Contains("km_ck"))
                                {
                                    decimal km_ck = 0;
                                    decimal.TryParse(ds.Tables[1].Rows[j]["km_ck"].ToString().Trim(), out km_ck);
                                    if (km_ck != 0)
                                    {
                                        t_thue = 0;
                                        ds.Tables[1].Rows[j]["thue_suati"] = 0;
                                    }
                                }
                            }
                            ds.Tables[1].Rows[j]["thue"] = t_thue;
                        }
                    }
                    ds.Tables[1].AcceptChanges();
                    // Makes the lines' tax add up to the header t_thue by adding the difference to
                    // the last line of the voucher.
                    if (FA11Einvoice.EInfo.Partner != 5)
                    {
                        // The copy matches key exactly, without trimming, unlike the loop above,
                        // so only lines whose key has no surrounding spaces take part.
                        DataTable dtTH = ds.Tables[1].Clone();
                        ds.Tables[1].AsEnumerable()
                          .Where(p => stt_rec.Equals(p.Field<string>("key")))
                          .CopyToDataTable(dtTH, LoadOption.PreserveChanges);
                        decimal t_thue0 = SysFunc.Parsedecimal(ds.Tables[0].Rows[i]["t_thue"].ToString().Trim());
                        decimal tt_thue0 = 0;
                        for (int j = 0; j < dtTH.Rows.Count; j++)
                        {
                            decimal tthue = 0;
                            decimal.TryParse(dtTH.Rows[j]["thue"].ToString(), out tthue);
                            tt_thue0 = tt_thue0 + tthue;
                        }
                        // For example, a header t_thue of 100 and three lines of 33.33 sum to
                        // 99.99, so the last line becomes 33.34.
                        if (t_thue0 != tt_thue0)
                        {
                            decimal E_thue1 = 0;
                            decimal.TryParse(dtTH.Rows[dtTH.Rows.Count - 1]["thue"].ToString(), out E_thue1);
                            dtTH.Rows[dtTH.Rows.Count - 1]["thue"] = E_thue1 + (t_thue0 - tt_thue0);
                        }
                        dtTH.AcceptChanges();
                        // Writes the adjusted values back by position. This relies on the same
                        // exact-key filter visiting lines in the same order used to build dtTH.
                        int k = 0;
                        for (int j = 0; j < ds.Tables[1].Rows.Count; j++)
                        {
                            if (stt_rec.Equals(ds.Tables[1].Rows[j].Field<string>("key")))
                                ds.Tables[1].Rows[j]["thue"] = dtTH.Rows[k++]["thue"];
                        }
                    }
                }
                else
                {
                    // Multi-rate voucher: the header rate is compared with each line's thue_suati,
                    // and line tax is taken as stored rather than recomputed.
                    decimal thue_suat = decimal.Parse(ds.Tables[0].Rows[i]["thue_suat"].ToString().Trim());
                    DataTable dtTH = ds.Tables[1].Clone();
                    ds.Tables[1].AsEnumerable()
                      .Where(p => stt_rec.Equals(p.Field<string>("key")))
                      .CopyToDataTable(dtTH, LoadOption.PreserveChanges);
                    // same stays true when all lines carry the header rate, when the voucher has
                    // no lines, or when thue_suati had to be created.
                    bool same = true;
                    for (int j = 0; j < dtTH.Rows.Count; j++)
                    {
                        if (hasThueSuati && dtTH.Columns.Contains("thue_suati"))
                        {
                            decimal thuesuat0 = 0;
                            decimal.TryParse(dtTH.Rows[j]["thue_suati"].ToString().Trim(), out thuesuat0);
                            if (thue_suat != thuesuat0)
                            {
                                same = false;
                                break;
                            }
                        }
                    }
                    // All lines share one rate: the header totals are rebuilt from the line sums.
                    if (same)
                    {
                        ds.Tables[0].Rows[i]["thue_suat"] = thue_suat;
                        // Sum over decimal? skips nulls and returns 0 for no rows, so .Value
                        // doesn't fail on an empty voucher. Field<decimal?> expects the columns to
                        // hold decimals.
                        decimal t_thuechitiet = ds.Tables[1].AsEnumerable()
                          .Where(p => stt_rec.Equals(p.Field<string>("key")))
                          .Select(p => p.Field<decimal?>("thue")).Sum().Value;
                        decimal t_tienchitiet = ds.Tables[1].AsEnumerable()
                          .Where(p => stt_rec.Equals(p.Field<string>("key")))
                          .Select(p => p.Field<decimal?>("tien")).Sum().Value;
                        decimal t_ckchitiet = ds.Tables[1].AsEnumerable()
                          .Where(p => stt_rec.Equals(p.Field<string>("key")))
                          .Select(p => p.Field<decimal?>("ck")).Sum().Value;
                        ds.Tables[0].Rows[i]["t_thue"] = t_thuechitiet;
                        // The header t_tien becomes net of discount, while the rate buckets below
                        // receive the gross t_tienchitiet. For example, tien 1,000 and ck 100 set
                        // t_tien to 900 and the bucket to 1,000.
                        ds.Tables[0].Rows[i]["t_tien"] = t_tienchitiet - t_ckchitiet;
                        // Same bucket rules as the single-rate branch, fed by the line sums.
                        if (M_TACHGOP_3507 == 0)
                        {
                            if (thue_suat == 0) { ds.Tables[0].Rows[i]["t_thue0"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien0"] = t_tienchitiet; }
                            else if (thue_suat == 5 || thue_suat == 3.5M) { ds.Tables[0].Rows[i]["t_thue5"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien5"] = t_tienchitiet; }
                            else if (thue_suat == 8) { ds.Tables[0].Rows[i]["t_thue8"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien8"] = t_tienchitiet; ds.Tables[0].Rows[i]["t_thue8_vnpt"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien8_vnpt"] = t_tienchitiet; }
                            else if (thue_suat == 10 || thue_suat == 7) { ds.Tables[0].Rows[i]["t_thue8"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien8"] = t_tienchitiet; ds.Tables[0].Rows[i]["t_thue10_vnpt"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien10_vnpt"] = t_tienchitiet; }
                            else { ds.Tables[0].Rows[i]["t_thuefree"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tienfree"] = t_tienchitiet; }
                        }
                        else
                        {
                            if (thue_suat == 0) { ds.Tables[0].Rows[i]["t_thue0"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien0"] = t_tienchitiet; }
                            else if (thue_suat == 3.5M) { ds.Tables[0].Rows[i]["t_thue35"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien35"] = t_tienchitiet; }
                            else if (thue_suat == 5) { ds.Tables[0].Rows[i]["t_thue5"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien5"] = t_tienchitiet; }
                            else if (thue_suat == 7) { ds.Tables[0].Rows[i]["t_thue07"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien07"] = t_tienchitiet; }
                            else if (thue_suat == 8) { ds.Tables[0].Rows[i]["t_thue8"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien8"] = t_tienchitiet; ds.Tables[0].Rows[i]["t_thue8_vnpt"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien8_vnpt"] = t_tienchitiet; }
                            else if (thue_suat == 10) { ds.Tables[0].Rows[i]["t_thue8"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien8"] = t_tienchitiet; ds.Tables[0].Rows[i]["t_thue10_vnpt"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tien10_vnpt"] = t_tienchitiet; }
                            else { ds.Tables[0].Rows[i]["t_thuefree"] = t_thuechitiet; ds.Tables[0].Rows[i]["t_tienfree"] = t_tienchitiet; }
                        }
                    }
                    else
                    {
                        // Mixed rates: each line is added into the bucket for its own thue_suati.
                        decimal t_thue0 = 0;
                        decimal t_thue5 = 0;
                        decimal t_thue35 = 0;
                        decimal t_thue07 = 0;
                        decimal t_thue8 = 0;
                        decimal t_thue8_vnpt = 0;
                        decimal t_thue10_vnpt = 0;
                        decimal t_thuefree = 0;
                        decimal t_tien0 = 0;
                        decimal t_tien5 = 0;
                        decimal t_tien35 = 0;
                        decimal t_tien07 = 0;
                        decimal t_tien8 = 0;
                        decimal t_tien8_vnpt = 0;
                        decimal t_tien10_vnpt = 0;
                        decimal t_tienfree = 0;
                        // Lines whose thue_suati, thue or tien don't parse count as 0, so a blank
                        // rate lands in the 0 bucket.
                        for (int j = 0; j < dtTH.Rows.Count; j++)
                        {
                            decimal thuesuat0 = 0;
                            decimal.TryParse(dtTH.Rows[j]["thue_suati"].ToString().Trim(), out thuesuat0);
                            decimal thue = 0;
                            decimal.TryParse(dtTH.Rows[j]["thue"].ToString().Trim(), out thue);
                            decimal tien = 0;
                            decimal.TryParse(dtTH.Rows[j]["tien"].ToString().Trim(), out tien);
                            if (M_TACHGOP_3507 == 0)
                            {
                                if (thuesuat0 == 0) { t_thue0 = t_thue0 + thue; t_tien0 = t_tien0 + tien; }
                                else if (thuesuat0 == 5 || thuesuat0 == 3.5M) { t_thue5 = t_thue5 + thue; t_tien5 = t_tien5 + tien; }
                                else if (thuesuat0 == 8) { t_thue8 = t_thue8 + thue; t_tien8 = t_tien8 + tien; t_thue8_vnpt = t_thue8_vnpt + thue; t_tien8_vnpt = t_tien8_vnpt + tien; }
                                else if (thuesuat0 == 10 || thuesuat0 == 7) { t_thue8 = t_thue8 + thue; t_tien8 = t_tien8 + tien; t_thue10_vnpt = t_thue10_vnpt + thue; t_tien10_vnpt = t_tien10_vnpt + tien; }
                                else { t_thuefree = t_thuefree + thue; t_tienfree = t_tienfree + tien; }
                            }
                            else
                            {
                                if (thuesuat0 == 0) { t_thue0 = t_thue0 + thue; t_tien0 = t_tien0 + tien; }
                                else if (thuesuat0 == 3.5M) { t_thue35 = t_thue35 + thue; t_tien35 = t_tien35 + tien; }
                                else if (thuesuat0 == 5) { t_thue5 = t_thue5 + thue; t_tien5 = t_tien5 + tien; }
                                else if (thuesuat0 == 7) { t_thue07 = t_thue07 + thue; t_tien07 = t_tien07 + tien; }
                                else if (thuesuat0 == 8) { t_thue8 = t_thue8 + thue; t_tien8 = t_tien8 + tien; t_thue8_vnpt = t_thue8_vnpt + thue; t_tien8_vnpt = t_tien8_vnpt + tien; }
                                else if (thuesuat0 == 10) { t_thue8 = t_thue8 + thue; t_tien8 = t_tien8 + tien; t_thue10_vnpt = t_thue10_vnpt + thue; t_tien10_vnpt = t_tien10_vnpt + tien; }
                                else { t_thuefree = t_thuefree + thue; t_tienfree = t_tienfree + tien; }
                            }
                        }
                        // All sixteen buckets are written, including zeros, so earlier values in
                        // unused buckets are overwritten.
                        ds.Tables[0].Rows[i]["t_thue0"] = t_thue0;
                        ds.Tables[0].Rows[i]["t_thue5"] = t_thue5;
                        ds.Tables[0].Rows[i]["t_thue35"] = t_thue35;
                        ds.Tables[0].Rows[i]["t_thue07"] = t_thue07;
                        ds.Tables[0].Rows[i]["t_thue8"] = t_thue8;
                        ds.Tables[0].Rows[i]["t_thue8_vnpt"] = t_thue8_vnpt;
                        ds.Tables[0].Rows[i]["t_thue10_vnpt"] = t_thue10_vnpt;
                        ds.Tables[0].Rows[i]["t_thuefree"] = t_thuefree;
                        ds.Tables[0].Rows[i]["t_tien0"] = t_tien0;
                        ds.Tables[0].Rows[i]["t_tien5"] = t_tien5;
                        ds.Tables[0].Rows[i]["t_tien35"] = t_tien35;
                        ds.Tables[0].Rows[i]["t_tien07"] = t_tien07;
                        ds.Tables[0].Rows[i]["t_tien8"] = t_tien8;
                        ds.Tables[0].Rows[i]["t_tien8_vnpt"] = t_tien8_vnpt;
                        ds.Tables[0].Rows[i]["t_tien10_vnpt"] = t_tien10_vnpt;
                        ds.Tables[0].Rows[i]["t_tienfree"] = t_tienfree;
                    }
                }
            }
            // ma_ct exists only to drive IsNhieuts, so it is dropped from the returned header
            // table.
            ds.Tables[0].Columns.Remove("ma_ct");
            ds.AcceptChanges();
            return ds;
        }
        /// <summary>
        /// For lines with a non-zero ck, replaces the tax with tax on the gross amount. This
        /// contrasts with PrepareDataTax, which taxes tien minus ck. Vouchers are skipped when
        /// IsNhieuts flags them and M_THEM_CK_HDDT is "1".
        /// </summary>
        public static DataSet PrepareDataTaxBeforeDiscount(DataSet ds)
        {
            foreach (DataRow drMaster in ds.Tables[0].Rows)
            {
                // The voucher code is the three characters after the first character of stt_rec.
                // Substring throws if the trimmed stt_rec has fewer than four characters.
                string ma_ct = drMaster["stt_rec"].ToString().Trim().Substring(1, 3);
                string stt_rec = drMaster["stt_rec"].ToString().Trim();
                if (IsNhieuts(ma_ct) && M_THEM_CK_HDDT.Equals("1"))
                {
                    continue;
                }
                else
                {
                    foreach (DataRow drDetail in ds.Tables[1].Rows)
                    {
                        if (drDetail["key"].ToString().Trim().Equals(stt_rec) == false)
                            continue;
                        // The same currency rule as PrepareDataTax picks between M_ROUND and
                        // M_ROUND_NT.
                        string round_name = "M_ROUND";
                        if (M_ma_nt0 != drMaster["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                            round_name = "M_ROUND_NT";
                        int round = int.Parse(SysObj.GetSysVar(round_name).ToString().Trim());
                        // The direct cast expects thue_suati to hold a non-null decimal, as it
                        // does when PrepareDataTax has added or filled the column. tien is cast
                        // the same way below.
                        decimal thue_suat1 = (decimal)drDetail["thue_suati"];
                        if (thue_suat1 == -1 || thue_suat1 == -2) thue_suat1 = 0;
                        decimal ck = 0;
                        decimal.TryParse(drDetail["ck"].ToString(), out ck);
                        // For example, tien 1,000, ck 100, rate 10 and 0 digits give 100 instead
                        // of 90. Lines without a discount keep their existing tax.
                        if (ck != 0)
                            drDetail["thue"] = SysFunc.Round((decimal)drDetail["tien"] * (thue_suat1 / 100), round);
                    }
                }
            }
            // Commits the detail changes so that later steps see the rows as unmodified.
            ds.Tables[1].AcceptChanges();

            return ds;
        }
        /// <summary>
        /// Normalises every table for output. It also fills single-row fields on row 0 of each
        /// table, so any table with those columns must have at least one row. The detail table is
        /// then renumbered and cleaned.
        /// </summary>
        public static DataSet PrepareDataMInvoice2(DataSet ds)
        {
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                for (int j = 0; j < ds.Tables[i].Columns.Count; j++)
                {
                    string namecol = ds.Tables[i].Columns[j].ColumnName;
                    // Any column whose name contains "ngay_" is rewritten as a yyyy-MM-dd string.
                    // DateTime.Parse uses the current culture and throws on text it can't read.
                    if (namecol.Equals("ngay_hd") || namecol.Equals("ngay_lct") || namecol.Contains("ngay_"))
                    {
                        for (int k = 0; k < ds.Tables[i].Rows.Count; k++)
                        {
                            // Null and empty values are left untouched.
                            if (!string.IsNullOrEmpty(ds.Tables[i].Rows[k][j].ToString()))
                            {
                                string d = DateTime.Parse(ds.Tables[i].Rows[k][j].ToString()).ToString("yyyy-MM-dd");
                                ds.Tables[i].Rows[k][j] = d;
                            }
                        }
                    }
                    // Prepends mau_hddt to so_seri_hddt on row 0; when mau_hddt is absent, the
                    // series is only trimmed.
                    if (namecol.Equals("so_seri_hddt"))
                    {
                        string mau_hddt = "";
                        string so_seri = "";

                        if (ds.Tables[i].Columns.Contains("mau_hddt"))
                            mau_hddt = ds.Tables[i].Rows[0]["mau_hddt"].ToString().Trim();
                        if (ds.Tables[i].Columns.Contains("so_seri_hddt"))
                        {
                            so_seri = ds.Tables[i].Rows[0]["so_seri_hddt"].ToString().Trim();
                            ds.Tables[i].Rows[0]["so_seri_hddt"] = string.Format("{0}{1}", mau_hddt, so_seri);
                        }
                    }
                    // A non-empty mst_lenhdd replaces ma_so_thue on row 0; otherwise the original
                    // value stays.
                    if (namecol.Equals("ma_so_thue"))
                    {
                        string ma_so_thue = ds.Tables[i].Rows[0]["ma_so_thue"].ToString().Trim();
                        if (ds.Tables[i].Columns.Contains("mst_lenhdd"))
                        {
                            if (!string.IsNullOrEmpty(ds.Tables[i].Rows[0]["mst_lenhdd"].ToString().Trim()))
                            {
                                ds.Tables[i].Rows[0]["ma_so_thue"] = ds.Tables[i].Rows[0]["mst_lenhdd"].ToString().Trim();
                            }
                        }
                    }
                    // This block sits inside the column loop, so it reruns for every column. Each
                    // run writes the same ten_kh value: ong_ba, or "" when the table has no
                    // ong_ba.
                    if (Type_HD.Equals("ISSUE"))
                    {
                        if (ds.Tables[i].Columns.Contains("ten_kh"))
                        {
                            if (ds.Tables[i].Columns.Contains("ong_ba"))
                            {
                                ds.Tables[i].Rows[0]["ten_kh"] = ds.Tables[i].Rows[0]["ong_ba"].ToString().Trim();
                            }
                            else ds.Tables[i].Rows[0]["ten_kh"] = "";
                        }
                    }
                    // Copies the trimmed ong_ba into ong_ba_x when that column exists.
                    if (namecol.Equals("ong_ba"))
                    {
                        string ong_ba = ds.Tables[i].Rows[0]["ong_ba"].ToString().Trim();
                        if (ds.Tables[i].Columns.Contains("ong_ba_x"))
                        {
                            ds.Tables[i].Rows[0]["ong_ba_x"] = ong_ba;
                        }
                    }
                }
            }
            ds.AcceptChanges();
            string stt_rec0 = "{0:000}";
            for (int i = 0; i < ds.Tables[1].Rows.Count; i++)
            {
                if (ds.Tables[1].Columns.Contains("stt_rec0"))
                {
                    ds.Tables[1].Rows[i]["stt_rec0"] = string.Format(stt_rec0, i + 1);
                }
                // Empty item codes become "-" so that every line carries a value.
                if (ds.Tables[1].Columns.Contains("ma_vt"))
                    if (string.IsNullOrEmpty(ds.Tables[1].Rows[i]["ma_vt"].ToString().Trim())) ds.Tables[1].Rows[i]["ma_vt"] = "-";
                // Any non-zero numeric km_ck becomes "1". Zero or unparseable values stay as they
                // are.
                if (ds.Tables[1].Columns.Contains("km_ck"))
                {
                    decimal km_ck = 0;
                    decimal.TryParse(ds.Tables[1].Rows[i]["km_ck"].ToString().Trim(), out km_ck);
                    if (km_ck != 0) ds.Tables[1].Rows[i]["km_ck"] = "1";
                }
            }
            ds.AcceptChanges();
            return ds;
        }
    }
}
