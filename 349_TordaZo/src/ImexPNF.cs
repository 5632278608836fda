/*
 * Imports purchase invoices into a voucher DataSet whose tables are indexed by the Table enum:
 * Master, Dmvt (detail lines) and, when present, Thue. Each invoice comes from an XML file or,
 * when the name is not an existing file, from the Hddv_GetImexData stored procedure. Import widens
 * the caller's schema with AddColumn, clones it, loads each invoice into its own empty clone,
 * stamps it with the invoice hash and merges it into the shared clone. It then checks the
 * supplier, runs Calculate_PNF, collapses the master rows into one and shows FrmInvPNF. After the
 * dialog it may fold line discounts into prices. Every failed check or a cancelled dialog returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using static JalroTra.Sys;
using System.IO;
using JalroTra;
using LorlaNor;
using static JalroTra.Sys;
using static DalnoLio.DataExtensions;

namespace TordaZo
{
    // ReSharper disable once InconsistentNaming
    public class ImexPNF
    {
        /// <summary>
        /// Each entry of filenames is either a path to an XML invoice or an invoice id for the
        /// stored procedure. The result is a new DataSet, not the one passed in, though the
        /// passed-in ds still gains the columns from AddColumn.
        /// </summary>
        public static DataSet Import(string stt_rec, string ma_ct, DataSet ds, string[] filenames)
        {
            // At least the master and Dmvt tables are required, so Tables[1] exists for the rest
            // of the method.
            if (ds == null || ds.Tables.Count < 2)
            {
                return null;
            }

            if (filenames == null || filenames.Length == 0)
            {
                return null;
            }

            // Names ending in .html, in any letter case, are dropped; if nothing else remains the
            // import stops.
            var files = filenames.Where(x =>
                Path.GetExtension(x.ToLower()) != ".html"
            ).ToArray();

            if (files.Length == 0)
            {
                return null;
            }

            // Columns are added to the caller's tables before cloning, so the clone below and
            // every per-invoice clone share the widened schema.
            AddColumn(ds);

            // Clone copies the schema only, so the working set starts empty.
            ds = ds.Clone();
            // Primary keys are cleared so that merging the rows of several invoices cannot clash
            // on key values.
            ds.Tables[(int)Table.Master].PrimaryKey = null;
            ds.Tables[(int)Table.Dmvt].PrimaryKey = null;

            if (ds.Tables.Count > 2)
            {
                ds.Tables[(int)Table.Thue].PrimaryKey = null;
            }

            // The detector keeps this ds and is called at three points: CheckHash before loading,
            // CheckInvoice after merging and DetectVT before the dialog.
            var detector = new Detector(ds);

            // The hashes of all names are checked together before any invoice is read; a false
            // result aborts the whole import.
            var hd_hash = files.Select(x => Ult.GetInvHash(x)).ToArray();

            if (!detector.CheckHash(hd_hash))
            {
                return null;
            }

            // INVOICE
            foreach (var filename in files)
            {
                // A fresh empty clone per invoice lets master row 0 below refer to this invoice
                // alone.
                var ds0 = ds.Clone();

                if (File.Exists(filename))
                {
                    // A file that cannot be read aborts the whole import, including invoices
                    // already loaded.
                    var dsI = Ult.ReadXml(filename);

                    if (dsI == null)
                    {
                        return null;
                    }

                    // Mapping fills ds0 from the XML data; if it yields no master row, message 21
                    // is shown and the import stops.
                    var mp = new Mapping(stt_rec, ma_ct, dsI, ds0);
                    mp.Map();

                    if (ds0.Tables[(int)Table.Master].Rows.Count == 0)
                    {
                        Ult.Msg.Show(21, "Dữ liệu mẫu không hợp lệ!");
                        return null;
                    }
                }
                else
                {
                    // A name that is not an existing file is passed as @Id_hd to the stored
                    // procedure, together with Imex.Ma_ct as @Ma_ct.
                    var sqlCommand = new System.Data.SqlClient.SqlCommand
                        ("EXEC [Hddv_GetImexData] @Id_hd, @Ma_ct");

                    sqlCommand.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = filename;
                    sqlCommand.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Imex.Ma_ct;

                    var dsI = JalroTra.Sql.ExcuteReader(sqlCommand);

                    if (dsI == null || dsI.Tables.Count < 2 || dsI.Tables[0].Rows.Count == 0)
                    {
                        return null;
                    }

                    // The procedure result gains the key columns the voucher tables use, filled in
                    // the loops below.
                    dsI.Tables[(int)Table.Master].Columns.Add("stt_rec");
                    dsI.Tables[(int)Table.Master].Columns.Add("ma_ct");
                    dsI.Tables[(int)Table.Dmvt].Columns.Add("stt_rec");
                    dsI.Tables[(int)Table.Dmvt].Columns.Add("stt_rec0");
                    dsI.Tables[(int)Table.Dmvt].Columns.Add("ma_ct");

                    foreach (DataRow dr in dsI.Tables[(int)Table.Master].Rows)
                    {
                        dr["stt_rec"] = stt_rec;
                        dr["ma_ct"] = Imex.Ma_ct;
                    }

                    // Detail rows are numbered from 1 in procedure order, each number formatted
                    // through M_FORMAT_STT_REC0.
                    int i = 1;

                    foreach (DataRow dr in dsI.Tables[(int)Table.Dmvt].Rows)
                    {
                        dr["stt_rec"] = stt_rec;
                        dr["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, i++);
                        dr["ma_ct"] = Imex.Ma_ct;
                    }

                    // The procedure rows are merged into ds0 so both branches continue with the
                    // same shape.
                    ds0.Tables[(int)Table.Master].Merge(dsI.Tables[(int)Table.Master]);
                    ds0.Tables[(int)Table.Dmvt].Merge(dsI.Tables[(int)Table.Dmvt]);
                }

                // The invoice hash links its master and detail rows, and Calculate_PNF later
                // groups and matches the rows by it.
                var hash_inv = Ult.GetInvHash(filename);

                var inv = ds0.Tables[(int)Table.Master].Rows[0];
                inv["hash_inv"] = hash_inv;

                // Every detail line copies the invoice date, serial and number from this invoice's
                // master row.
                foreach (DataRow dr in ds0.Tables[(int)Table.Dmvt].Rows)
                {
                    dr["hash_inv"] = hash_inv;
                    dr["ngay_ct0"] = inv["ngay_ct0"];
                    dr["so_seri0"] = inv["so_seri0"];
                    dr["so_ct0"] = inv["so_ct0"];
                }

                // Tables are matched by name; with MissingSchemaAction.Ignore, columns the target
                // lacks are dropped instead of added.
                foreach (DataTable table0 in ds0.Tables)
                {
                    var table = ds.Tables[table0.TableName];
                    table.Merge(table0, true, MissingSchemaAction.Ignore);
                }
            }

            // At this point master holds one row per imported invoice.
            var master = ds.Tables[(int)Table.Master];

            if (master.Rows.Count == 0)
            {
                return null;
            }

            // MSQ
            if (master.Rows.Cast<DataRow>()
                .Select(x => x["mst_inv"].ToString()).Distinct().Count() > 1)
            {
                Ult.Msg.Show(33, "Không thể import hóa đơn của 2 nhà cung cấp khác nhau!");
                return null;
            }

            // Only rows sharing one mst_inv reach this check, whose false result aborts the
            // import.
            if (!detector.CheckInvoice())
            {
                return null;
            }

            // GRAND TOTAL
            Calculate_PNF(ds);

            // GroupBy keeps the order in which keys first appear, so ms[0] sums the rows whose
            // stt_rec matches the first master row. When all rows carry the same stt_rec, as the
            // procedure branch sets it, these are totals over all invoices: t_tien2 of 100 and 250
            // give 350.
            var ms = master.Rows.Cast<DataRow>()
                .GroupBy(x => x["stt_rec"]).Select(g => new
                {
                    t_tien2 = g.Sum(s => s["t_tien2"].ToDec()),
                    t_thue = g.Sum(s => s["t_thue"].ToDec()),
                    t_ck = g.Sum(s => s["t_ck"].ToDec()),
                    t_tt = g.Sum(s => s["t_tt"].ToDec()),
                }).ToArray();

            // All master rows but the first are removed, leaving one voucher header that holds the
            // summed totals.
            while (master.Rows.Count > 1)
            {
                master.Rows.RemoveAt(master.Rows.Count - 1);
            }

            DataRow mr = master.Rows[0];
            mr["t_tien2"] = ms[0].t_tien2;
            mr["t_thue"] = ms[0].t_thue;
            mr["t_ck"] = ms[0].t_ck;
            mr["t_tt"] = ms[0].t_tt;

            // SUA_TIEN
            var dmvt = ds.Tables[(int)Table.Dmvt];

            if (master.Columns.Contains("sua_tien"))
            {
                mr["sua_tien"] = Detector.CheckSuatien(dmvt);
            }

            // SỨA KHO
            detector.DetectVT();

            // A dialog result of false or null discards the import.
            if (new FrmInvPNF { DataSource = ds }.ShowDialog() != true)
            {
                return null;
            }

            // LUƯ
            var dmvts = Dmvt.GetListByVt(dmvt);

            // When M_AR_CK is 0, the discount of each line is folded into its amount and price,
            // and the header is marked as having no discount.
            if (Imex.M_AR_CK == 0 && ds.Tables.Count > 1)
            {
                mr["co_ck"] = 0;

                if (master.Columns.Contains("sua_thue"))
                {
                    mr["sua_thue"] = 1;
                }

                string ma_nt = mr["ma_nt"].ToString().Trim();
                var table = ds.Tables[(int)Table.Dmvt];

                foreach (DataRow dr in table.Rows)
                {
                    dmvts.UpdatePNF(dr);

                    // UpdatePNF runs on every line, including lines without a discount that are
                    // skipped below.
                    var ck = dr["ck"].ToDec();

                    if (ck == 0)
                    {
                        continue;
                    }

                    // The line's post-discount amounts become its amounts and its discount becomes
                    // 0, so the unit price is derived again from the net amount.
                    dr["tien_nt2"] = dr["tien_sau_ck_nt"];
                    dr["tien2"] = dr["tien_sau_ck"];
                    dr["ck_nt"] = dr["ck"] = 0;

                    var so_luong = dr["so_luong"].ToDec();
                    var tien_nt = dr["tien_nt2"].ToDec();
                    var tien = dr["tien2"].ToDec();

                    if (so_luong == 0 || so_luong == 0)
                    {
                        continue;
                    }

                    // With so_luong 4 and a net amount of 90, the price is 22.5, rounded to
                    // M_ROUND_GIA. In base currency both prices come from the base amount;
                    // otherwise gia_nt2 comes from the foreign amount and uses M_ROUND_GIA_NT.
                    if (ma_nt == StartupBase.M_MA_NT0)
                    {
                        dr["gia_nt2"] = dr["gia2"] = SysFunc.Round(tien / so_luong, Var.M_ROUND_GIA);
                    }
                    else
                    {
                        dr["gia_nt2"] = SysFunc.Round(tien_nt / so_luong, Var.M_ROUND_GIA_NT);
                        dr["gia2"] = SysFunc.Round(tien / so_luong, Var.M_ROUND_GIA);
                    }
                }
            }
            else
            {
                // With discounts kept, the lines only pass through UpdatePNF.
                foreach (DataRow dr in dmvt.Rows)
                {
                    dmvts.UpdatePNF(dr);
                }
            }

            return ds;
        }

        /// <summary>
        /// Adds each column the import writes that the voucher tables lack, leaving existing
        /// columns untouched. Columns without a type are strings; amounts are decimal, co_ck and
        /// sua_tk_vt are int, and ngay_ct0 is DateTime. The tax table is widened only when a third
        /// table exists.
        /// </summary>
        static void AddColumn(DataSet ds)
        {
            var master = ds.Tables[(int)Table.Master];
            var dmvt = ds.Tables[(int)Table.Dmvt];
            DataTable thue = null;

            // MASTER
            if (!master.Columns.Contains("ten_kh_inv"))
            {
                master.Columns.Add("ten_kh_inv");
            }

            if (!master.Columns.Contains("ma_nx"))
            {
                master.Columns.Add("ma_nx");
            }

            if (!master.Columns.Contains("mst_inv"))
            {
                master.Columns.Add("mst_inv");
            }

            if (!master.Columns.Contains("hash_inv"))
            {
                master.Columns.Add("hash_inv");
            }

            if (!master.Columns.Contains("co_ck"))
            {
                master.Columns.Add("co_ck", typeof(int));
            }

            if (!master.Columns.Contains("t_ck_nt"))
            {
                master.Columns.Add("t_ck_nt", typeof(decimal));
            }

            if (!master.Columns.Contains("t_ck"))
            {
                master.Columns.Add("t_ck", typeof(decimal));
            }

            // DMVT
            if (!dmvt.Columns.Contains("mst_inv"))
            {
                dmvt.Columns.Add("mst_inv");
            }

            if (!dmvt.Columns.Contains("dien_giaii"))
            {
                dmvt.Columns.Add("dien_giaii");
            }

            if (!dmvt.Columns.Contains("ma_vt_inv"))
            {
                dmvt.Columns.Add("ma_vt_inv");
            }

            if (!dmvt.Columns.Contains("ten_vt_inv"))
            {
                dmvt.Columns.Add("ten_vt_inv");
            }

            if (!dmvt.Columns.Contains("dvt_inv"))
            {
                dmvt.Columns.Add("dvt_inv");
            }

            if (!dmvt.Columns.Contains("vt_ton_kho"))
            {
                dmvt.Columns.Add("vt_ton_kho");
            }

            if (!dmvt.Columns.Contains("loai_vt"))
            {
                dmvt.Columns.Add("loai_vt");
            }

            if (!dmvt.Columns.Contains("sua_tk_vt"))
            {
                dmvt.Columns.Add("sua_tk_vt", typeof(int));
            }

            if (!dmvt.Columns.Contains("dmvt_dvt"))
            {
                dmvt.Columns.Add("dmvt_dvt");
            }

            if (!dmvt.Columns.Contains("tchat"))
            {
                dmvt.Columns.Add("tchat");
            }

            if (!dmvt.Columns.Contains("ma_thue_i"))
            {
                dmvt.Columns.Add("ma_thue_i");
            }

            if (!dmvt.Columns.Contains("tt_nt"))
            {
                dmvt.Columns.Add("tt_nt", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("tt"))
            {
                dmvt.Columns.Add("tt", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("thue_suati"))
            {
                dmvt.Columns.Add("thue_suati", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("gia"))
            {
                dmvt.Columns.Add("gia", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("gia_nt"))
            {
                dmvt.Columns.Add("gia_nt", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("tl_ck"))
            {
                dmvt.Columns.Add("tl_ck", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("ck_nt"))
            {
                dmvt.Columns.Add("ck_nt", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("ck"))
            {
                dmvt.Columns.Add("ck", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("gia_sau_ck_nt"))
            {
                dmvt.Columns.Add("gia_sau_ck_nt", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("gia_sau_ck"))
            {
                dmvt.Columns.Add("gia_sau_ck", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("tien_sau_ck_nt"))
            {
                dmvt.Columns.Add("tien_sau_ck_nt", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("tien_sau_ck"))
            {
                dmvt.Columns.Add("tien_sau_ck", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("tien_truoc_ck"))
            {
                dmvt.Columns.Add("tien_truoc_ck", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("gia_ton"))
            {
                dmvt.Columns.Add("gia_ton", typeof(decimal));
            }

            if (!dmvt.Columns.Contains("hash_inv"))
            {
                dmvt.Columns.Add("hash_inv");
            }

            if (!dmvt.Columns.Contains("ngay_ct0"))
            {
                dmvt.Columns.Add("ngay_ct0", typeof(DateTime));
            }

            if (!dmvt.Columns.Contains("so_seri0"))
            {
                dmvt.Columns.Add("so_seri0");
            }

            if (!dmvt.Columns.Contains("so_ct0"))
            {
                dmvt.Columns.Add("so_ct0");
            }

            // TAX
            if (ds.Tables.Count > 2)
            {
                // Thue is the third table, so a DataSet with only master and Dmvt gets no tax
                // columns.
                thue = ds.Tables[(int)Table.Thue];

                if (!thue.Columns.Contains("t_tt"))
                {
                    thue.Columns.Add("t_tt", typeof(decimal));
                }

                if (!thue.Columns.Contains("t_tt_nt"))
                {
                    thue.Columns.Add("t_tt_nt", typeof(decimal));
                }
            }
        }

        /// <summary>
        /// Works on the merged set, where master holds one row per invoice. It sets dates and the
        /// exchange rate and converts the header totals. It removes the lines whose tchat is 3 or
        /// 4, gives each remaining line its discount, tax and totals, and then adjusts lines so
        /// their sums per hash_inv match the invoice header totals.
        /// </summary>
        static void Calculate_PNF(DataSet ds)
        {
            var master = ds.Tables[(int)Table.Master];
            var dmvt = ds.Tables[(int)Table.Dmvt];

            if (master.Rows.Count == 0)
            {
                return;
            }

            // Master row 0 provides the currency, rate, tax code and flags for the whole voucher.
            var inv = master.Rows[0];

            // MST
            string mst_inv = inv["mst_inv"].ToString().Trim();

            inv["ma_so_thue"] = mst_inv;

            // TỈ GIÁ
            string ma_nt = inv["ma_nt"].ToString().Trim();
            // ty_giaf keeps the rate read from the invoice before ty_gia is replaced by the rate
            // from Dmnt.GetRate.
            inv["ty_giaf"] = inv["ty_gia"];

            decimal ty_gia_i = inv["ty_gia"].ToDec();
            decimal ty_gia_f = Sys.Data.Dmnt.GetRate(ma_nt, ty_gia_i);

            inv["ty_gia"] = ty_gia_f;

            // Pre-discount amounts recomputed from quantity times price use this precision:
            // M_ROUND for the base currency and M_ROUND_NT otherwise.
            int round = ma_nt == StartupBase.M_MA_NT0 ? Var.M_ROUND : Var.M_ROUND_NT;

            // MASTER
            foreach (DataRow dr in master.Rows)
            {
                dr["ngay_ct"] = dr["ngay_lct"] = dr["ngay_ct0"];

                decimal t_tien2 = dr["t_tien2"].ToDec();
                decimal t_thue = dr["t_thue"].ToDec();
                decimal t_ck = dr["t_ck"].ToDec();

                // For a foreign currency the stored totals are taken as foreign amounts and
                // converted: 100 at a rate of 25000 becomes 2500000. The _nt columns are left as
                // they are.
                if (ma_nt != StartupBase.M_MA_NT0)
                {
                    dr["t_tien2"] = SysFunc.Round(t_tien2 * ty_gia_f, Var.M_ROUND);
                    dr["t_thue"] = SysFunc.Round(t_thue * ty_gia_f, Var.M_ROUND);
                    dr["t_ck"] = SysFunc.Round(t_ck * ty_gia_f, Var.M_ROUND);
                }
                else
                {
                    // For the base currency the foreign and base totals become the same rounded
                    // value.
                    dr["t_tien_nt2"] = dr["t_tien2"] = SysFunc.Round(t_tien2, Var.M_ROUND);
                    dr["t_thue_nt"] = dr["t_thue"] = SysFunc.Round(t_thue, Var.M_ROUND);
                    dr["t_ck_nt"] = dr["t_ck"] = SysFunc.Round(t_ck, Var.M_ROUND);
                }
            }

            // DMVT
            if (dmvt.Rows.Count == 0)
            {
                return;
            }

            // MA_THUE, THUE_SUAT
            inv["ma_thue"] = dmvt.Rows[0]["ma_thue_i"];
            inv["thue_suat"] = dmvt.Rows[0]["thue_suati"];
            inv["tk_thue_no"] = dmvt.Rows[0]["tk_thue_i"];

            // NEW ARGS
            var dmvt0 = new Dictionary<string, string>
            {
                { "tien2", "t_ck" },
                { "tien_nt2", "t_ck_nt" }
            };

            // Because && binds tighter than ||, this keeps every tchat 3 line and every tchat 4
            // line whose tien2 is not 0.
            var ls = dmvt.Rows.Cast<DataRow>().Where(x =>
            {
                var tchat = x["tchat"].ToString().Trim();
                return tchat == "3" ||
                       tchat == "4" && x["tien2"].ToDec() != 0;
            }).ToArray();

            // The tien2 and tien_nt2 of the selected lines, renamed t_ck and t_ck_nt by dmvt0, go
            // with hash_inv to UpdateColumnsByKey, which writes them into the master rows whose
            // hash_inv matches.
            var changes = dmvt.CopySelectedColumns(ls, dmvt0, new[] { "hash_inv", "tien2", "tien_nt2" });
            master.UpdateColumnsByKey(changes, "hash_inv", new Dictionary<string, string>
            {
                { "t_ck", "t_ck"}, { "t_ck_nt", "t_ck_nt" }
            });

            // REMOVE PERCENT ARGS
            var rows = new HashSet<DataRow>(ls.Concat(dmvt.Rows.Cast<DataRow>().Where(x =>
                x["tchat"].ToString().Trim() == "4" &&
                (x["tien2"].ToDec() != 0 || Sys.Var["M_IMEX_HDDV_TCHAT4"].ToString() == "0"))));

            // The hash set holds each row once, because tchat 4 lines with a nonzero tien2 are in
            // both sources, so no row is deleted twice. Tchat 4 lines with a zero tien2 are
            // removed only when M_IMEX_HDDV_TCHAT4 is "0".
            foreach (var dr in rows)
            {
                dr.Delete();
            }

            // Accepting the changes takes the deleted rows out of the table, so Ult.Pb.Ck and
            // Ult.Pb.Thue, and the loops after them, see only the remaining lines.
            dmvt.AcceptChanges();

            // TINH CK
            Ult.Pb.Ck(ds);

            // TINH THUE
            Ult.Pb.Thue(ds);

            // Runs after Ult.Pb.Ck and Ult.Pb.Thue, which take the ds before this pass reads each
            // line's ck and thue.
            foreach (DataRow dr in dmvt.Rows)
            {
                dr["mst_inv"] = mst_inv;
                dr["gia_ton"] = 0;
                dr["km_ck"] = "0";

                // TODEC
                decimal so_luong = dr["so_luong"].ToDec();
                decimal gia2 = dr["gia2"].ToDec();
                decimal tien2 = dr["tien2"].ToDec();
                decimal thue = dr["thue"].ToDec();
                decimal thue_suat = dr["thue_suati"].ToDec();

                dr["tk_thue_i"] = Dmthue.GetTk_thue(dr["ma_thue_i"].ToString().Trim());
                // A negative rate is stored as 0, but the local thue_suat keeps the negative value
                // so the tax step below sets thue to 0.
                dr["thue_suati"] = thue_suat < 0 ? 0 : thue_suat;

                decimal ck = dr["ck"].ToDec();

                // In base currency the amount, tax and discount are rounded to M_ROUND here; in
                // foreign currency they are converted further down.
                if (ma_nt == StartupBase.M_MA_NT0)
                {
                    dr["tien2"] = tien2 = LorlaNor.SysFunc.Round(tien2, Sys.Var.M_ROUND);
                    dr["thue"] = thue = LorlaNor.SysFunc.Round(thue, Sys.Var.M_ROUND);
                    dr["ck"] = ck = LorlaNor.SysFunc.Round(ck, Sys.Var.M_ROUND);
                }

                if (ck != 0)
                {
                    // A nonzero discount restores the pre-discount amount. With so_luong 2, gia2
                    // 50, ck 10, tien2 90 and no tien_truoc_ck, tien0 becomes 100; 100 - 10 equals
                    // 90, so tien2 becomes 100.
                    decimal tien0 = dr["tien_truoc_ck"].ToDec();

                    if (so_luong != 0 && gia2 != 0)
                    {
                        if (tien0 == 0)
                        {
                            tien0 = LorlaNor.SysFunc.Round(so_luong * gia2, round);
                        }
                        else
                        {
                            // When the stored pre-discount amount minus the discount does not
                            // match tien2, both are recomputed as quantity times price. With
                            // tien_truoc_ck 100, ck 10 and tien2 100, tien2 becomes 100 and the
                            // check below leaves it at 100.
                            decimal tien1 = tien0 - ck;

                            if (tien1 != tien2)
                            {
                                // TÍNH LẠI
                                dr["tien2"] = tien2 = tien0 = LorlaNor.SysFunc.Round(so_luong * gia2, round);
                            }
                        }
                    }

                    // This check matches when tien2 was stored net of the discount, and then
                    // restores the gross amount.
                    if (tien0 - ck == tien2)
                    {
                        dr["tien2"] = tien2 = tien0;
                    }
                }

                // Tax is computed only when the line has none and its rate is nonzero: tien2 100,
                // ck 10 and rate 10 give 9.
                if (thue_suat < 0)
                {
                    thue = 0;
                    dr["thue_suati"] = 0;
                }
                else if (thue == 0 && thue_suat != 0)
                {
                    thue = (tien2 - ck) * thue_suat / 100;
                }

                // Both net amounts start equal; for a foreign currency only the base one is
                // recomputed after conversion.
                decimal tien_sau_ck = tien2 - ck;
                decimal tien_sau_ck_nt = tien_sau_ck;

                decimal gia_nt2 = gia2;
                decimal tien_nt2 = tien2;
                decimal thue_nt = thue;
                decimal ck_nt = ck;

                if (ma_nt == StartupBase.M_MA_NT0)
                {
                    thue_nt = thue = LorlaNor.SysFunc.Round(thue, Sys.Var.M_ROUND);
                }
                else
                {
                    // The local values are foreign amounts here. With tien_nt2 10, ck 1 and a rate
                    // of 25000, tien2 becomes 250000, ck becomes 25000 and tien_sau_ck becomes
                    // 225000, while tien_sau_ck_nt stays 9.
                    thue_nt = LorlaNor.SysFunc.Round(thue, Sys.Var.M_ROUND_NT);
                    dr["tien2"] = tien2 = SysFunc.Round(tien_nt2 * ty_gia_f, Var.M_ROUND);
                    dr["thue"] = thue = SysFunc.Round(thue_nt * ty_gia_f, Var.M_ROUND);
                    dr["gia2"] = gia2 = SysFunc.Round(gia_nt2 * ty_gia_f, Var.M_ROUND);
                    dr["ck"] = ck = SysFunc.Round(ck_nt * ty_gia_f, Var.M_ROUND);
                    tien_sau_ck = tien2 - ck;
                }

                // UPDATE DMVT
                dr["tien_nt2"] = tien_nt2;
                dr["thue_nt"] = thue_nt;
                dr["ck_nt"] = ck_nt;
                dr["tien_sau_ck_nt"] = tien_sau_ck_nt;
                dr["gia_nt2"] = gia_nt2;
                dr["tt_nt"] = tien_sau_ck_nt + thue_nt;
                dr["tien2"] = tien2;
                dr["thue"] = thue;
                dr["ck"] = ck;
                dr["tien_sau_ck"] = tien_sau_ck;
                dr["gia2"] = gia2;
                dr["tt"] = tien_sau_ck + thue;
            }

            // TÌNH TỔNG
            var ctk = master.Rows.Cast<DataRow>().GroupBy(g => g["hash_inv"])
                .Select(s => new
                {
                    hash_inv = s.Key.ToString(),
                    t_tien_nt2 = s.Sum(t => t["t_tien_nt2"].ToDec()),
                    t_tien2 = s.Sum(t => t["t_tien2"].ToDec()),
                    t_ck_nt = s.Sum(t => t["t_ck_nt"].ToDec()),
                    t_ck = s.Sum(t => t["t_ck"].ToDec()),
                    t_thue_nt = s.Sum(t => t["t_thue_nt"].ToDec()),
                    t_thue = s.Sum(t => t["t_thue"].ToDec())
                }).ToArray();

            // The lines are summed per hash_inv after the per-line pass, for comparison with each
            // invoice's header totals in ctk.
            var cdmvts = ds.Tables[(int)Table.Dmvt].DefaultView.Cast<DataRowView>().GroupBy(g => g["hash_inv"]).Select(s => new
            {
                hash_inv = s.Key.ToString(),
                tien_nt2 = s.Sum(t => t["tien_nt2"].ToDec()),
                tien2 = s.Sum(t => t["tien2"].ToDec()),
                thue_nt = s.Sum(t => t["thue_nt"].ToDec()),
                thue = s.Sum(t => t["thue"].ToDec()),
                ck_nt = s.Sum(t => t["ck_nt"].ToDec()),
                ck = s.Sum(t => t["ck"].ToDec())
            }).ToArray();

            // Holds the line chosen to absorb a difference, first for tax and then for amount and
            // discount.
            DataRow dithue = null;

            foreach (var cdmvt in cdmvts)
            {
                // Only invoices that have detail lines are compared; master rows without lines are
                // not visited.
                var ctkt = ctk.FirstOrDefault(y => y.hash_inv == cdmvt.hash_inv);

                bool flag = ctkt.t_tien_nt2 == cdmvt.tien_nt2 && ctkt.t_tien2 == cdmvt.tien2 &&
                            ctkt.t_thue_nt == cdmvt.thue_nt && ctkt.t_thue == cdmvt.thue;

                if (flag)
                {
                    continue;
                }

                // Any mismatch marks the voucher header, master row 0, as having its tax changed.
                if (master.Columns.Contains("sua_thue"))
                {
                    inv["sua_thue"] = 1;
                }

                // When the header shows no tax, the tax of each line of that invoice is cleared
                // and taken out of tt.
                if (ctkt.t_thue == 0)
                {
                    foreach (DataRow dr in dmvt.Rows)
                    {
                        if (dr["hash_inv"].ToString() != cdmvt.hash_inv)
                        {
                            continue;
                        }

                        dr["tt_nt"] = dr["tt_nt"].ToDec() - dr["thue_nt"].ToDec();
                        dr["tt"] = dr["tt"].ToDec() - dr["thue"].ToDec();
                        dr["thue_nt"] = 0;
                        dr["thue"] = 0;
                    }
                }
                else
                {
                    // Otherwise the line with the largest tax absorbs the difference: a header tax
                    // of 100 against line taxes summing to 99 adds 1 to that line.
                    dithue = dmvt.Rows.Cast<DataRow>().Where(a => a["hash_inv"].ToString() == cdmvt.hash_inv)
                        .OrderByDescending(a => a["thue"].ToDec()).FirstOrDefault();

                    if (dithue != null)
                    {
                        dithue["thue_nt"] = dithue["thue_nt"].ToDec() + (ctkt.t_thue_nt - cdmvt.thue_nt);
                        dithue["thue"] = dithue["thue"].ToDec() + (ctkt.t_thue - cdmvt.thue);
                    }
                }

                // Amounts and discounts are adjusted only when the header has both a foreign
                // amount and a foreign discount.
                if (ctkt.t_tien_nt2 == 0 || ctkt.t_ck_nt == 0)
                {
                    continue;
                }

                var flag1 = ctkt.t_tien_nt2 == cdmvt.tien_nt2 && ctkt.t_ck_nt == cdmvt.ck_nt;

                if (flag1)
                {
                    continue;
                }

                // The line with the largest tien2 absorbs the amount and discount differences,
                // then its tt and tt_nt are recomputed from its new amount, discount and tax.
                dithue = dmvt.Rows.Cast<DataRow>().Where(a => a["hash_inv"].ToString() == cdmvt.hash_inv)
                    .OrderByDescending(a => a["tien2"].ToDec()).FirstOrDefault();

                if (dithue == null)
                {
                    continue;
                }

                // cdmvt was summed before the tax adjustment above, which changed only tax, so
                // these amount differences still hold.
                decimal dtien_nt2 = ctkt.t_tien_nt2 - cdmvt.tien_nt2;
                decimal dtien2 = ctkt.t_tien2 - cdmvt.tien2;

                dithue["tien_nt2"] = dithue["tien_nt2"].ToDec() + dtien_nt2;
                dithue["tien2"] = dithue["tien2"].ToDec() + dtien2;
                dithue["ck_nt"] = dithue["ck_nt"].ToDec() + (ctkt.t_ck_nt - cdmvt.ck_nt);
                dithue["ck"] = dithue["ck"].ToDec() + (ctkt.t_ck - cdmvt.ck);
                dithue["tt_nt"] = dithue["tien_nt2"].ToDec() - dithue["ck_nt"].ToDec() + dithue["thue_nt"].ToDec();
                dithue["tt"] = dithue["tien2"].ToDec() - dithue["ck"].ToDec() + dithue["thue"].ToDec();

            }

            return;
        }
    }
}
