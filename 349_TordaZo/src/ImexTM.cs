/*
 * Imports invoices into a voucher DataSet whose first table holds master rows, second holds detail
 * lines and third holds per-invoice tax summary rows. Each input is read from an XML file when the
 * path exists, and otherwise is fetched by id through the Hddv_GetImexData procedure. Import
 * gathers every invoice into a keyless clone of the caller's schema, stamping each line with its
 * invoice's hash and header fields, then picks one Calculate_* routine by voucher code. That
 * routine converts currency, folds discount and fee lines, reconciles line sums with invoice
 * totals and fills the third table, optionally collapsing lines through Group1, Group2 or Group3.
 * After the user confirms FrmInvTM, UpdatePC1 or UpdatePK1 copy account and customer codes,
 * reading the static Mst_count that the Calculate_* step set earlier in the same call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace TordaZo {
    public class ImexTM {
        /// <summary>
        /// Number of distinct mst_inv values among the detail lines, written by each Calculate_*
        /// routine just before it builds the third table and read by UpdatePC1 and UpdatePK1. Being
        /// static, it is shared by every import and holds whatever the most recent calculation
        /// stored, so the update step depends on the calculation having run first in the same
        /// Import call. For example, lines from two invoices of one seller give 1, and lines from
        /// two sellers give 2.
        /// </summary>
        internal static int Mst_count;

        /// <summary>
        /// Returns a new DataSet holding the imported voucher, or null when input is missing, a
        /// check fails, a file cannot be read or the user cancels the dialog. Each entry in
        /// filenames is either a path to an invoice XML file or, when no such file exists, an
        /// invoice id passed to the database. stt_rec becomes the voucher key on every row, and
        /// ma_ct selects the calculation branch below.
        /// </summary>
        public static DataSet Import(string stt_rec, string ma_ct, DataSet ds, string[] filenames) {
            // The master and detail tables are both indexed directly later, so fewer than two
            // tables ends the import at once.
            if (ds == null || ds.Tables.Count < 2)
                return null;
            if (filenames == null || filenames.Length == 0)
                return null;
            // Entries ending in .html are dropped before anything else. The name is lowercased
            // first, so ".HTML" is dropped as well.
            var files = (from x in filenames where Path.GetExtension(x.ToLower()) != ".html" select x).ToArray();
            // When every entry was an .html file, nothing is left to import.
            if (files.Length == 0)
                return null;

            // Collects the LPhi fee tables of all XML invoices. AddFee reads it later to append
            // fee lines, and it stays empty when no file carries LPhi.
            DataSet dsinv = new DataSet();
            // Columns are added to the caller's DataSet before it is cloned, so the clone and
            // every per-file clone made from it share the full column set. The caller's own schema
            // is therefore changed even when the import later returns null.
            AddColumn(ds);
            ds = ds.Clone();
            // Keys are removed because DataTable.Merge matches and overwrites rows by primary key.
            // Without a key, rows from several invoices with the same voucher key are appended
            // side by side instead of replacing each other.
            ds.Tables[0].PrimaryKey = null;
            ds.Tables[1].PrimaryKey = null;
            if (ds.Tables.Count > 2)
                ds.Tables[2].PrimaryKey = null;
            // The detector is built over the keyless clone, which the loop below fills by merging.
            // CheckHash, CheckInvoice and DetectDV all therefore look at the same accumulated
            // data.
            Detector detec = new Detector(ds);
            // One hash per remaining entry, computed before any file is read. If CheckHash rejects
            // the set, the whole batch is refused and no invoice is imported.
            string[] hashes = files.Select(x => Ult.GetInvHash(x)).ToArray();
            if (!detec.CheckHash(hashes))
                return null;

            foreach (string file in files) {
                // A fresh empty clone for each invoice, so that Mapping output, Rows[0] and the
                // hash stamping below concern only this one invoice before it is merged into ds.
                DataSet newds = ds.Clone();
                // An existing path is parsed as XML. Any other string is treated as an invoice id
                // and looked up through the stored procedure.
                if (File.Exists(file)) {
                    DataSet inv = Ult.ReadXml(file);
                    // One unreadable file ends the whole import with null, discarding invoices
                    // already merged in earlier iterations.
                    if (inv == null) {
                        return null;
                    }

                    // Mapping fills newds from the parsed invoice. A mapping that yields no master
                    // row means the template did not fit, and the import is abandoned after
                    // showing message 21.
                    Mapping mapping = new Mapping(stt_rec, ma_ct, inv, newds);
                    mapping.Map();
                    if (newds.Tables[0].Rows.Count == 0) {
                        Ult.Msg.Show(21, "Dữ liệu mẫu không hợp lệ!");
                        return null;
                    }

                    // Fee tables are taken only from XML invoices; the database branch does not
                    // supply one.
                    if (inv.Tables.Contains("LPhi")) {
                        // The first LPhi table is copied whole, which also fixes the schema. Later
                        // ones are merged with MissingSchemaAction.Ignore, so their columns not
                        // already present are dropped.
                        if (dsinv.Tables.Count == 0) {
                            dsinv.Tables.Add(inv.Tables["LPhi"].Copy());
                        }
                        else {
                            dsinv.Tables["LPhi"].Merge(inv.Tables["LPhi"], true, MissingSchemaAction.Ignore);
                        }
                    }
                }
                else {
                    // Database branch. The entry string is sent as @Id_hd, and the voucher code
                    // comes from Imex.Ma_ct rather than the ma_ct parameter.
                    SqlCommand comm = new SqlCommand("EXEC [Hddv_GetImexData] @Id_hd, @Ma_ct");
                    comm.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = file;
                    comm.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Imex.Ma_ct;
                    DataSet inv = JalroTra.Sql.ExcuteReader(comm);
                    // The result must hold at least a master table with a row and a detail table,
                    // or the import stops with null.
                    if (inv == null || inv.Tables.Count < 2 || inv.Tables[0].Rows.Count == 0) {
                        return null;
                    }

                    // The procedure's tables get the voucher key columns here and are filled
                    // below, so the merge into newds carries stt_rec, ma_ct and line numbers.
                    inv.Tables[0].Columns.Add("stt_rec");
                    inv.Tables[0].Columns.Add("ma_ct");
                    inv.Tables[1].Columns.Add("stt_rec");
                    inv.Tables[1].Columns.Add("stt_rec0");
                    inv.Tables[1].Columns.Add("ma_ct");
                    foreach (DataRow row in inv.Tables[0].Rows) {
                        row["stt_rec"] = stt_rec;
                        row["ma_ct"] = Imex.Ma_ct;
                    }

                    int i = 1;
                    foreach (DataRow row in inv.Tables[1].Rows) {
                        row["stt_rec"] = stt_rec;
                        row["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, i++);
                        row["ma_ct"] = Imex.Ma_ct;
                    }
                    // Merge into the per-invoice clone with the default schema action, so any
                    // extra columns from the procedure are added to newds. The later merge into ds
                    // then ignores them.
                    newds.Tables[0].Merge(inv.Tables[0]);
                    newds.Tables[1].Merge(inv.Tables[1]);
                }

                // Stamps the invoice hash on the master row and every line. Later steps in
                // Calculate_* group master and detail rows by hash_inv to match totals per
                // invoice.
                string hash_inv = Ult.GetInvHash(file);
                // The first master row is the header source for every line of this invoice.
                DataRow rinv = newds.Tables[0].Rows[0];
                rinv["hash_inv"] = hash_inv;
                // Each line receives the invoice header fields: tax ID, name, address, template,
                // date, series and number. The grouping keys used in Calculate_* and Group2 are
                // built from these per-line copies, not from the master row. The header's dia_chi
                // lands in the line's dia_chi_t.
                foreach (DataRow r in newds.Tables[1].Rows) {
                    r["hash_inv"] = hash_inv;
                    r["mst_inv"] = rinv["mst_inv"];
                    r["ten_kh_inv"] = rinv["ten_kh_inv"];
                    r["dia_chi_t"] = rinv["dia_chi"];
                    r["kh_mau_hd"] = rinv["kh_mau_hd"];
                    r["ngay_ct0"] = rinv["ngay_ct0"];
                    r["so_seri0"] = rinv["so_seri0"];
                    r["so_ct0"] = rinv["so_ct0"];
                }

                // Each table of the per-invoice clone is merged into the same-named table of ds.
                // MissingSchemaAction.Ignore drops columns that ds does not have, so only the
                // cloned schema survives.
                foreach (DataTable tmp in newds.Tables) {
                    DataTable dt = ds.Tables[tmp.TableName];
                    dt.Merge(tmp, true, MissingSchemaAction.Ignore);
                }
            }

            // With no master row after all merges, there is nothing to calculate.
            DataTable dt0 = ds.Tables[0];
            if (dt0.Rows.Count == 0)
                return null;
            DataRow rm = dt0.Rows[0];
            // CheckInvoice runs on the full merged set before any amounts are recalculated; if it
            // fails, nothing is returned.
            if (!detec.CheckInvoice())
                return null;

            // Chooses the calculation by the ma_ct argument. PK1 and PN9 skip AddFee, so fee lines
            // are appended only for the other codes. DetectDV runs after whichever branch was
            // taken.
            switch (ma_ct) {
                case "PK1":
                case "PN9":
                    Calculate_PK1(ds);
                    break;
                case "BN1":
                case "PC1":
                    Calculate_PC1(ds);
                    AddFee(dsinv, ds);
                    break;
                default:
                    Calculate_PN2(ds);
                    AddFee(dsinv, ds);
                    break;
            }
            detec.DetectDV();

            // The user reviews the calculated DataSet. A dialog closed without a true result
            // counts as cancel and returns null, skipping the account updates.
            FrmInvTM frm = new FrmInvTM { DataSource = ds };
            bool? play = frm.ShowDialog();
            if (play == null || !play.Value)
                return null;

            // The update step is chosen by ma_ct again. It needs Mst_count, which the calculation
            // branch above just set.
            switch (ma_ct) {
                case "PK1":
                case "PN9":
                    UpdatePK1(ds);
                    break;
                default:
                    UpdatePC1(ds);
                    break;
            }

            var fullFilenames = filenames.Select(x => {
                string[] parts = x.Split('_');
                return parts[parts.Length - 1];
            }).ToArray();

            // The returned DataSet is the clone built here, not the caller's instance.
            return ds;
        }

        #region Columns

        /// <summary>
        /// Adds any missing columns to the master and detail tables, leaving existing columns and
        /// their types untouched. Typed columns such as decimal, DateTime and int are typed only
        /// when this method creates them; a column already present keeps the type the caller gave
        /// it.
        /// </summary>
        static void AddColumn(DataSet ds) {
            DataTable dt = ds.Tables[0];
            DataTable dv = ds.Tables[1];

            if (!dt.Columns.Contains("ma_kh"))
                dt.Columns.Add("ma_kh");
            if (!dt.Columns.Contains("ten_kh"))
                dt.Columns.Add("ten_kh");
            if (!dt.Columns.Contains("ten_kh2"))
                dt.Columns.Add("ten_kh2");
            if (!dt.Columns.Contains("ma_nx"))
                dt.Columns.Add("ma_nx");

            if (!dt.Columns.Contains("ma_so_thue"))
                dt.Columns.Add("ma_so_thue");
            if (!dt.Columns.Contains("ten_kh_inv"))
                dt.Columns.Add("ten_kh_inv");
            if (!dt.Columns.Contains("mst_inv"))
                dt.Columns.Add("mst_inv");
            if (!dt.Columns.Contains("hash_inv"))
                dt.Columns.Add("hash_inv");
            if (!dt.Columns.Contains("dia_chi"))
                dt.Columns.Add("dia_chi");
            if (!dt.Columns.Contains("kh_mau_hd"))
                dt.Columns.Add("kh_mau_hd");
            // Created as DateTime, because Group1 and Group3 later write DBNull.Value into the
            // detail copy of this field.
            if (!dt.Columns.Contains("ngay_ct0"))
                dt.Columns.Add("ngay_ct0", typeof(DateTime));
            if (!dt.Columns.Contains("so_seri0"))
                dt.Columns.Add("so_seri0");
            if (!dt.Columns.Contains("so_ct0"))
                dt.Columns.Add("so_ct0");

            // Master totals in foreign and base currency, which Calculate_* rewrites after
            // conversion and then compares with the summed detail lines.
            if (!dt.Columns.Contains("t_ck_nt"))
                dt.Columns.Add("t_ck_nt", typeof(decimal));
            if (!dt.Columns.Contains("t_ck"))
                dt.Columns.Add("t_ck", typeof(decimal));
            if (!dt.Columns.Contains("t_thue_nt"))
                dt.Columns.Add("t_thue_nt", typeof(decimal));
            if (!dt.Columns.Contains("t_thue"))
                dt.Columns.Add("t_thue", typeof(decimal));

            // Set to 1 by Calculate_PK1 and Calculate_PC1 when the invoice tax differs from the
            // tax recomputed from line rates.
            if (!dt.Columns.Contains("sua_thue"))
                dt.Columns.Add("sua_thue", typeof(int));

            // Detail columns that carry each line's invoice identity, original item text and unit,
            // plus the amount, price, discount, tax and total columns that every Calculate_*
            // routine writes in both currencies.
            if (!dv.Columns.Contains("hash_inv"))
                dv.Columns.Add("hash_inv");
            if (!dv.Columns.Contains("mst_inv"))
                dv.Columns.Add("mst_inv");
            if (!dv.Columns.Contains("ten_kh_inv"))
                dv.Columns.Add("ten_kh_inv");
            if (!dv.Columns.Contains("dia_chi_t"))
                dv.Columns.Add("dia_chi_t");
            if (!dv.Columns.Contains("ma_vt_inv"))
                dv.Columns.Add("ma_vt_inv");
            if (!dv.Columns.Contains("ten_vt_inv"))
                dv.Columns.Add("ten_vt_inv");
            if (!dv.Columns.Contains("dvt_inv"))
                dv.Columns.Add("dvt_inv");
            if (!dv.Columns.Contains("dvt"))
                dv.Columns.Add("dvt");
            if (!dv.Columns.Contains("tchat"))
                dv.Columns.Add("tchat");
            if (!dv.Columns.Contains("kh_mau_hd"))
                dv.Columns.Add("kh_mau_hd");

            if (!dv.Columns.Contains("tien_truoc_ck"))
                dv.Columns.Add("tien_truoc_ck", typeof(decimal));
            if (!dv.Columns.Contains("tien_tt"))
                dv.Columns.Add("tien_tt", typeof(decimal));
            if (!dv.Columns.Contains("ma_thue_i"))
                dv.Columns.Add("ma_thue_i");
            if (!dv.Columns.Contains("thue_suati"))
                dv.Columns.Add("thue_suati", typeof(decimal));
            if (!dv.Columns.Contains("so_luong"))
                dv.Columns.Add("so_luong", typeof(decimal));
            if (!dv.Columns.Contains("gia_nt"))
                dv.Columns.Add("gia_nt", typeof(decimal));
            if (!dv.Columns.Contains("gia"))
                dv.Columns.Add("gia", typeof(decimal));
            if (!dv.Columns.Contains("gia_nt0"))
                dv.Columns.Add("gia_nt0", typeof(decimal));
            if (!dv.Columns.Contains("gia0"))
                dv.Columns.Add("gia0", typeof(decimal));
            if (!dv.Columns.Contains("ck_nt"))
                dv.Columns.Add("ck_nt", typeof(decimal));
            if (!dv.Columns.Contains("ck"))
                dv.Columns.Add("ck", typeof(decimal));
            if (!dv.Columns.Contains("tien_sau_ck_nt"))
                dv.Columns.Add("tien_sau_ck_nt", typeof(decimal));
            if (!dv.Columns.Contains("tien_sau_ck"))
                dv.Columns.Add("tien_sau_ck", typeof(decimal));
            if (!dv.Columns.Contains("tien_nt"))
                dv.Columns.Add("tien_nt", typeof(decimal));
            if (!dv.Columns.Contains("tien"))
                dv.Columns.Add("tien", typeof(decimal));
            if (!dv.Columns.Contains("thue_nt"))
                dv.Columns.Add("thue_nt", typeof(decimal));
            if (!dv.Columns.Contains("thue"))
                dv.Columns.Add("thue", typeof(decimal));
            if (!dv.Columns.Contains("tt_nt"))
                dv.Columns.Add("tt_nt", typeof(decimal));
            if (!dv.Columns.Contains("tt"))
                dv.Columns.Add("tt", typeof(decimal));
        }
        #endregion

        #region Xác thực
        /// <summary>
        /// Calculation used for voucher codes other than PK1, PN9, BN1 and PC1. Per master row it
        /// converts totals to base currency, then removes discount-type lines, rebuilds each
        /// detail's gross, net, tax and total amounts, and reconciles line sums with invoice
        /// totals. It then folds discounts and optionally tax into the amount, writes one
        /// third-table row per invoice, tax code and rate, and finally applies the Gop_ht grouping.
        /// </summary>
        static void Calculate_PN2(DataSet ds) {
            DataTable dtM = ds.Tables[0];
            DataTable dtD = ds.Tables[1];
            if (dtM.Rows.Count == 0)
                return;

            DataRow rm = dtM.Rows[0];

            // The tax ID is taken from the first invoice only; with several invoices, the other
            // master rows do not change it.
            rm["ma_so_thue"] = rm["mst_inv"].ToString().Trim();

            string ma_nt = rm["ma_nt"].ToString().Trim();
            // The mapped ty_gia is kept in ty_giaf, and ty_gia is replaced by the rate
            // Dmnt.GetRate returns for this currency with that value as input. All conversions
            // below use the replaced rate.
            decimal ty_giaf = JalroTra.Sys.Data.ToDec(rm["ty_gia"]);
            rm["ty_giaf"] = rm["ty_gia"];
            decimal ty_gia = JalroTra.Sys.Data.Dmnt.GetRate(ma_nt, ty_giaf);
            rm["ty_gia"] = ty_gia;

            // Line amounts are rounded with M_ROUND in base currency and with M_ROUND_NT
            // otherwise. This affects only the gross amount rebuilt from quantity times price.
            int round = ma_nt == JalroTra.StartupBase.M_MA_NT0 ? JalroTra.Sys.Var.M_ROUND : JalroTra.Sys.Var.M_ROUND_NT;

            foreach (DataRow r in dtM.Rows) {
                // Both voucher dates are set to the invoice date of each master row.
                r["ngay_ct"] = r["ngay_lct"] = r["ngay_ct0"];
                decimal t_tien_nt = JalroTra.Sys.Data.ToDec(r["t_tien"]);
                decimal t_thue_nt = JalroTra.Sys.Data.ToDec(r["t_thue"]);
                decimal t_ck_nt = JalroTra.Sys.Data.ToDec(r["t_ck"]);
                // In foreign currency, only the base-currency totals are overwritten with the
                // rounded converted value; the _nt totals keep what mapping put there. For
                // example, t_tien 100 at ty_gia 23000 becomes t_tien 2300000.
                if (ma_nt != JalroTra.StartupBase.M_MA_NT0) {
                    r["t_tien"] = LorlaNor.SysFunc.Round(t_tien_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    r["t_thue"] = LorlaNor.SysFunc.Round(t_thue_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    r["t_ck"] = LorlaNor.SysFunc.Round(t_ck_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                }
                else {
                    r["t_tien_nt"] = r["t_tien"] = LorlaNor.SysFunc.Round(t_tien_nt, JalroTra.Sys.Var.M_ROUND);
                    r["t_thue_nt"] = r["t_thue"] = LorlaNor.SysFunc.Round(t_thue_nt, JalroTra.Sys.Var.M_ROUND);
                    r["t_ck_nt"] = r["t_ck"] = LorlaNor.SysFunc.Round(t_ck_nt, JalroTra.Sys.Var.M_ROUND);
                }
            }

            // With no lines, the master totals are the only result and the third table is left
            // empty.
            if (dtD.Rows.Count == 0)
                return;
            // Lines whose tchat is "3", or "4" with a nonzero tien, are the ones whose amounts go
            // into the master discount columns.
            DataRow[] rows = (from DataRow x in dtD.Rows where x["tchat"].ToString().Trim() == "3" || (x["tchat"].ToString().Trim() == "4" && JalroTra.Sys.Data.ToDec(x["tien"]) != 0) select x).ToArray();
            {
                // Passes those lines to DataTableEx with tien and tien_nt mapped onto t_ck and
                // t_ck_nt, and updates the master's t_ck and t_ck_nt by matching hash_inv.
                DataTable dth = DataTableEx.CopySelectedColumns(dtD, rows, new Dictionary<string, string> { { "tien", "t_ck" }, { "tien_nt", "t_ck_nt" } },
                    new[] { "hash_inv", "tien", "tien_nt" });
                DataTableEx.UpdateColumnsByKey(dtM, dth, "hash_inv", new Dictionary<string, string> { { "t_ck", "t_ck" }, { "t_ck_nt", "t_ck_nt" } });
            }

            // Lines to remove are the selected ones plus every tchat "4" line with nonzero tien,
            // or every tchat "4" line at all when the M_IMEX_HDDV_TCHAT4 setting is "0". The
            // HashSet keeps a line that meets both conditions only once.
            HashSet<DataRow> deldr = new HashSet<DataRow>(rows.Concat(from DataRow x in dtD.Rows where x["tchat"].ToString().Trim() == "4" && (JalroTra.Sys.Data.ToDec(x["tien"]) != 0 || JalroTra.Sys.Var["M_IMEX_HDDV_TCHAT4"].ToString() == "0") select x));
            foreach (DataRow r in deldr) {
                r.Delete();
            }
            // AcceptChanges physically removes the deleted rows, so the later loops, DefaultView
            // groupings and First() calls see only the remaining lines.
            dtD.AcceptChanges();

            // Ult.Pb.Ck and Ult.Pb.Thue are called after the removal, so they work only on the
            // lines that stay.
            Ult.Pb.Ck(ds);
            Ult.Pb.Thue(ds);

            // Rebuilds every remaining line. Values read from tien, thue and ck are treated as
            // foreign-currency amounts. Base amounts are derived from them at the end, using the
            // rate found above.
            foreach (DataRow r in dtD.Rows) {
                r["dien_giaii"] = r["ten_vt_inv"];
                r["dvt"] = r["dvt_inv"];

                decimal so_luong = JalroTra.Sys.Data.ToDec(r["so_luong"]);
                // The unit price comes from the gia column; Calculate_PC1 reads gia0 instead.
                decimal gia_nt = JalroTra.Sys.Data.ToDec(r["gia"]);
                decimal tien_nt = JalroTra.Sys.Data.ToDec(r["tien"]);
                decimal thue_nt = JalroTra.Sys.Data.ToDec(r["thue"]);
                decimal thue_suat = JalroTra.Sys.Data.ToDec(r["thue_suati"]);
                decimal ck_nt = JalroTra.Sys.Data.ToDec(r["ck"]);

                // In base currency, the raw line amounts are rounded to M_ROUND before the
                // discount logic compares them.
                if (ma_nt == JalroTra.StartupBase.M_MA_NT0) {
                    r["tien"] = tien_nt = LorlaNor.SysFunc.Round(tien_nt, JalroTra.Sys.Var.M_ROUND);
                    r["thue"] = thue_nt = LorlaNor.SysFunc.Round(thue_nt, JalroTra.Sys.Var.M_ROUND);
                    r["ck"] = ck_nt = LorlaNor.SysFunc.Round(ck_nt, JalroTra.Sys.Var.M_ROUND);
                }

                // When a line has a discount, tien is turned into the pre-discount amount. For
                // example, 10 units at 100 with ck 50 and tien 950 and no stored tien_truoc_ck
                // give tien_truoc_ck = 1000. Since 1000 - 50 equals 950, tien becomes 1000.
                if (ck_nt != 0) {
                    decimal tien_truoc_ck = JalroTra.Sys.Data.ToDec(r["tien_truoc_ck"]);
                    if (so_luong != 0 && gia_nt != 0) {
                        if (tien_truoc_ck == 0)
                            tien_truoc_ck = LorlaNor.SysFunc.Round(so_luong * gia_nt, round);
                        else if (tien_truoc_ck - ck_nt != tien_nt) {
                            // A stored pre-discount amount that does not match tien plus the
                            // discount is replaced by quantity times price. For example, stored
                            // 1000, ck 50 and tien 900 make both values 10 × 100 = 1000.
                            tien_truoc_ck = tien_nt = LorlaNor.SysFunc.Round(so_luong * gia_nt, round);
                            r["tien"] = tien_nt;
                        }
                    }

                    // Only when the pre-discount amount minus the discount equals the current tien
                    // is tien raised to the pre-discount value; otherwise tien stays as it is.
                    if (tien_truoc_ck - ck_nt == tien_nt)
                        r["tien"] = tien_nt = tien_truoc_ck;
                }

                // Tax codes are trimmed so that GetTk_thue and the grouping keys below compare
                // them without padding.
                if (dtD.Columns.Contains("ma_thue_i"))
                    r["ma_thue_i"] = r["ma_thue_i"].ToString().Trim();

                // A negative rate is stored as 0 and forces the line tax to 0. The local thue_suat
                // keeps the negative value until it is clamped when thue_suat is written.
                if (JalroTra.Sys.Data.ToDec(r["thue_suati"]) < 0) {
                    thue_nt = 0;
                    r["thue_suati"] = 0;
                }
                else {
                    // A missing tax is derived from the net amount. For example, tien 1000, ck 50
                    // and rate 10 give (1000 - 50) × 10 / 100 = 95.
                    if (thue_nt == 0 && thue_suat != 0)
                        thue_nt = (tien_nt - ck_nt) * thue_suat / 100;
                }

                // With a discount, the price becomes net per unit. In the example above, (1000 -
                // 50) / 10 = 95.
                if (so_luong != 0 && ck_nt != 0)
                    gia_nt = (tien_nt - ck_nt) / so_luong;

                // Base-currency figures start as copies of the foreign ones, which is final when
                // the voucher is already in base currency.
                decimal tien_sau_ck_nt = tien_nt - ck_nt;
                decimal tien_sau_ck = tien_sau_ck_nt;
                decimal tien = tien_nt;
                decimal gia = gia_nt;
                decimal thue = thue_nt;
                decimal ck = ck_nt;

                if (ma_nt == JalroTra.StartupBase.M_MA_NT0) {
                    thue = thue_nt = LorlaNor.SysFunc.Round(thue_nt, JalroTra.Sys.Var.M_ROUND);
                }
                else {
                    thue_nt = LorlaNor.SysFunc.Round(thue_nt, JalroTra.Sys.Var.M_ROUND_NT);

                    tien = LorlaNor.SysFunc.Round(tien_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    gia = LorlaNor.SysFunc.Round(gia_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    thue = LorlaNor.SysFunc.Round(thue_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    ck = LorlaNor.SysFunc.Round(ck_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    tien_sau_ck = tien - ck;
                }

                // Totals are net plus tax in each currency. For example, net 950 and tax 95 give
                // tt 1045.
                r["tien_nt"] = tien_nt;
                r["tien_sau_ck_nt"] = tien_sau_ck_nt;
                r["thue_nt"] = thue_nt;
                r["ck_nt"] = ck_nt;
                r["gia_nt"] = gia_nt;
                r["tt_nt"] = tien_sau_ck_nt + thue_nt;

                // tien_tt receives the base gross amount here; reconciliation below may later
                // overwrite it with tt.
                r["tien"] = r["tien_tt"] = tien;
                r["tien_sau_ck"] = tien_sau_ck;
                r["thue"] = thue;
                r["ck"] = ck;
                r["gia"] = gia;
                r["tt"] = tien_sau_ck + thue;

                // Every line is marked as invoice-backed with the voucher's ma_ms. It copies the
                // invoice name, tax ID and item text into the _t fields, and the tax account is
                // looked up from the trimmed tax code.
                r["loai_hd"] = "1";
                r["ma_ms"] = Hddv.Loc.Ma_ms;
                r["ten_kh_t"] = r["ten_kh_inv"];
                r["mst_t"] = r["mst_inv"];
                r["ten_vt_t"] = r["ten_vt_inv"];
                r["tk_thue_i"] = Dmthue.GetTk_thue(r["ma_thue_i"].ToString().Trim());
                r["thue_suat"] = thue_suat < 0 ? 0 : thue_suat;
            }

            {
                // Invoice totals per hash_inv, summed over master rows after the conversion above.
                var ds0 = dtM.Rows.Cast<DataRow>().GroupBy(g => g["hash_inv"]).Select(s => new {
                    hash_inv = s.Key.ToString(),
                    t_tien_nt = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_tien_nt"])),
                    t_tien = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_tien"])),
                    t_ck_nt = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_ck_nt"])),
                    t_ck = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_ck"])),
                    t_thue_nt = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_thue_nt"])),
                    t_thue = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_thue"]))
                }).ToArray();

                // Line sums per hash_inv, read through DefaultView over the rebuilt lines, in the
                // same currencies as the master totals.
                var dv0 = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["hash_inv"]).Select(d => new {
                    hash_inv = d.Key.ToString(),
                    t_tien_nt = d.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_nt"])),
                    t_tien = d.Sum(x => JalroTra.Sys.Data.ToDec(x["tien"])),
                    t_thue_nt = d.Sum(x => JalroTra.Sys.Data.ToDec(x["thue_nt"])),
                    t_thue = d.Sum(x => JalroTra.Sys.Data.ToDec(x["thue"])),
                    t_ck_nt = d.Sum(x => JalroTra.Sys.Data.ToDec(x["ck_nt"])),
                    t_ck = d.Sum(x => JalroTra.Sys.Data.ToDec(x["ck"]))
                }).ToArray();

                // Each invoice whose line sums differ from its master totals in amount or tax is
                // corrected so that the lines add up to the invoice.
                foreach (var pb in dv0) {
                    var t = ds0.FirstOrDefault(y => y.hash_inv == pb.hash_inv);
                    if (t.t_tien_nt != pb.t_tien_nt || t.t_tien != pb.t_tien || t.t_thue_nt != pb.t_thue_nt || t.t_thue != pb.t_thue) {
                        // Marks the first master row as adjusted when that column exists. The flag
                        // is set on rm even when the mismatch belongs to another invoice.
                        if (dtM.Columns.Contains("sua_tien"))
                            rm["sua_tien"] = 1;
                        // An invoice without tax has the tax removed from all its lines, and each
                        // total drops by the removed tax.
                        if (t.t_thue == 0) {
                            foreach (DataRow r in dtD.Rows) {
                                if (r["hash_inv"].ToString() != pb.hash_inv)
                                    continue;
                                r["tt_nt"] = JalroTra.Sys.Data.ToDec(r["tt_nt"]) - JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                                r["tt"] = JalroTra.Sys.Data.ToDec(r["tt"]) - JalroTra.Sys.Data.ToDec(r["thue"]);
                                r["thue_nt"] = 0;
                                r["thue"] = 0;
                            }
                        }
                        else {
                            // Otherwise the whole tax difference goes to the line with the largest
                            // tax. For example, invoice tax 100 against line sum 99 adds 1 to that
                            // line's thue and tt, and tien_tt follows tt.
                            DataRow r = dtD.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == pb.hash_inv).OrderByDescending(a => JalroTra.Sys.Data.ToDec(a["thue"])).FirstOrDefault();
                            if (r != null) {
                                r["thue_nt"] = JalroTra.Sys.Data.ToDec(r["thue_nt"]) + (t.t_thue_nt - pb.t_thue_nt);
                                r["thue"] = JalroTra.Sys.Data.ToDec(r["thue"]) + (t.t_thue - pb.t_thue);
                                r["tt_nt"] = JalroTra.Sys.Data.ToDec(r["tt_nt"]) + (t.t_thue_nt - pb.t_thue_nt);
                                r["tt"] = r["tien_tt"] = JalroTra.Sys.Data.ToDec(r["tt"]) + (t.t_thue - pb.t_thue);
                            }

                            // When the invoice has both an amount and a discount, and the amount
                            // or the discount differs, the amount difference is added to the line
                            // with the largest tien, in every amount and total column.
                            if (t.t_tien_nt != 0 && t.t_ck_nt != 0)
                                if (t.t_tien_nt != pb.t_tien_nt || t.t_ck_nt != pb.t_ck_nt) {
                                    var rn = dtD.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == pb.hash_inv).OrderByDescending(a => JalroTra.Sys.Data.ToDec(a["tien"])).FirstOrDefault();
                                    if (rn != null) {
                                        var up_tien_nt = t.t_tien_nt - pb.t_tien_nt;
                                        var up_tien = t.t_tien - pb.t_tien;
                                        rn["tien_nt"] = JalroTra.Sys.Data.ToDec(rn["tien_nt"]) + up_tien_nt;
                                        rn["tien"] = JalroTra.Sys.Data.ToDec(rn["tien"]) + up_tien;
                                        rn["tien_sau_ck_nt"] = JalroTra.Sys.Data.ToDec(rn["tien_sau_ck_nt"]) + up_tien_nt;
                                        rn["tien_sau_ck"] = JalroTra.Sys.Data.ToDec(rn["tien_sau_ck"]) + up_tien;
                                        rn["tt_nt"] = JalroTra.Sys.Data.ToDec(rn["tt_nt"]) + up_tien_nt;
                                        rn["tt"] = rn["tien_tt"] = JalroTra.Sys.Data.ToDec(rn["tt"]) + up_tien;
                                    }
                                }
                        }
                    }
                }

                // Discounts are then folded into the amount. For example, tien 1000 with ck 50
                // becomes tien 950 with ck 0, so later steps see net lines without a discount.
                foreach (DataRow r in dtD.Rows) {
                    decimal ck = JalroTra.Sys.Data.ToDec(r["ck"]);
                    if (ck != 0) {
                        r["tien_nt"] = r["tien_sau_ck_nt"];
                        r["tien"] = r["tien_sau_ck"];
                        r["ck_nt"] = r["ck"] = 0;
                    }
                }

                // With Gop_thue set to "1", tax is folded into the amount. For example, tien 950
                // with tax 95 becomes 1045 with no tax, under code "00" and rate 0.
                if (Hddv.Loc.Gop_thue == "1") {
                    foreach (DataRow r in dtD.Rows) {
                        r["tien_nt"] = JalroTra.Sys.Data.ToDec(r["tien_nt"]) + JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                        r["tien"] = JalroTra.Sys.Data.ToDec(r["tien"]) + JalroTra.Sys.Data.ToDec(r["thue"]);
                        r["tien_sau_ck_nt"] = JalroTra.Sys.Data.ToDec(r["tien_sau_ck_nt"]) + JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                        r["tien_sau_ck"] = JalroTra.Sys.Data.ToDec(r["tien_sau_ck"]) + JalroTra.Sys.Data.ToDec(r["thue"]);
                        r["thue_nt"] = r["thue"] = 0;
                        r["ma_thue_i"] = "00";
                        r["tk_thue_i"] = Dmthue.GetTk_thue(r["ma_thue_i"].ToString());
                        r["thue_suat"] = 0;
                        r["thue_suati"] = 0;
                    }
                }

                {
                    // Counts distinct seller tax IDs over the remaining lines for the update step.
                    // A single ID lets UpdatePC1 copy the customer code onto lines and third-table
                    // rows.
                    Mst_count = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["mst_inv"]).Count();

                    // One third-table row per group of invoice identity, trimmed tax code and
                    // rate. The name, address and item come from the group's first line, amounts
                    // are net sums, and negative rates become 0. Rows are ordered by the first
                    // line's stt_rec0.
                    var t_list = ds.Tables[1].DefaultView.Cast<DataRowView>()
                        .GroupBy(a => new { hash_inv = a["hash_inv"], mst_inv = a["mst_inv"], ngay_ct0 = a["ngay_ct0"], kh_mau_hd = a["kh_mau_hd"], so_seri0 = a["so_seri0"], so_ct0 = a["so_ct0"], ma_thue_i = a["ma_thue_i"].ToString().Trim(), thue_suati = a["thue_suati"] })
                        .Select(b => new {
                            stt_rec0 = b.First()["stt_rec0"],
                            hash_inv = b.Key.hash_inv,
                            mst_inv = b.Key.mst_inv,
                            ten_kh_inv = b.First()["ten_kh_inv"],
                            dia_chi_t = b.First()["dia_chi_t"],
                            ten_vt_inv = b.First()["ten_vt_inv"],
                            ngay_ct0 = b.Key.ngay_ct0,
                            kh_mau_hd = b.Key.kh_mau_hd,
                            so_seri0 = b.Key.so_seri0,
                            so_ct0 = b.Key.so_ct0,
                            t_tien_nt = b.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_sau_ck_nt"])),
                            t_tien = b.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_sau_ck"])),
                            ma_thue = b.Key.ma_thue_i,
                            thue_suat = JalroTra.Sys.Data.ToDec(b.Key.thue_suati) < 0 ? 0 : JalroTra.Sys.Data.ToDec(b.Key.thue_suati),
                            t_thue_nt = b.Sum(x => JalroTra.Sys.Data.ToDec(x["thue_nt"])),
                            t_thue = b.Sum(x => JalroTra.Sys.Data.ToDec(x["thue"]))
                        }).OrderBy(c => c.stt_rec0).ToArray();

                    // The third table is indexed directly, so this branch needs a DataSet with at
                    // least three tables.
                    foreach (var tmp in t_list) {
                        var r = ds.Tables[2].NewRow();
                        r["stt_rec"] = rm["stt_rec"];
                        r["stt_rec0"] = tmp.stt_rec0;
                        r["hash_inv"] = tmp.hash_inv;
                        r["ma_ct"] = Imex.Ma_ct;
                        r["ma_ms"] = Hddv.Loc.Ma_ms;
                        r["ngay_ct0"] = tmp.ngay_ct0;
                        r["kh_mau_hd"] = tmp.kh_mau_hd;
                        r["so_seri0"] = tmp.so_seri0;
                        r["so_ct0"] = tmp.so_ct0;
                        r["ten_kh"] = tmp.ten_kh_inv;
                        r["dia_chi"] = tmp.dia_chi_t;
                        r["ten_vt"] = tmp.ten_vt_inv;
                        r["ma_so_thue"] = tmp.mst_inv;
                        r["ma_thue"] = tmp.ma_thue;
                        r["tk_thue_no"] = Dmthue.GetTk_thue(tmp.ma_thue);
                        r["t_tien_nt"] = tmp.t_tien_nt;
                        r["t_tien"] = tmp.t_tien;
                        r["thue_suat"] = tmp.thue_suat;
                        r["t_thue_nt"] = tmp.t_thue_nt;
                        r["t_thue"] = tmp.t_thue;
                        r["t_tt_nt"] = tmp.t_tien_nt + tmp.t_thue_nt;
                        r["t_tt"] = tmp.t_tien + tmp.t_thue;

                        // For foreign currency, base tax is recomputed from the rate and the
                        // summed base amount, rounded with SmVoucherLib's M_ROUND. For example,
                        // rate 10 on t_tien 2300000 gives t_thue 230000, and the base total is
                        // t_tien plus that tax.
                        if (ma_nt != JalroTra.StartupBase.M_MA_NT0) {
                            decimal thue = LorlaNor.SysFunc.Round(tmp.thue_suat * tmp.t_tien / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                            r["t_thue"] = thue;
                            r["t_tt"] = tmp.t_tien + thue;
                        }

                        ds.Tables[2].Rows.Add(r);
                    }

                    // Grouping is skipped when no lines remain, since Group1 calls First() on the
                    // detail rows.
                    if (ds.Tables[1].Rows.Count == 0)
                        return;

                    // Gop_ht "1" merges all lines into one, "2" merges lines per invoice and tax
                    // group, and any other value keeps the lines as they are.
                    switch (Hddv.Loc.Gop_ht) {
                        case "1":
                            Group1(ds);
                            break;
                        case "2":
                            Group2(ds);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Calculation for PK1 and PN9. It follows the same currency, discount and per-line steps
        /// as Calculate_PN2, but does not set ma_so_thue or the invoice marker fields on lines, and
        /// does not fill tien_tt. It flags sua_thue from line rates, excludes tchat "4" lines from
        /// the third table, and never calls a Group method.
        /// </summary>
        static void Calculate_PK1(DataSet ds) {
            DataTable dtM = ds.Tables[0];
            DataTable dtD = ds.Tables[1];
            if (dtM.Rows.Count == 0)
                return;

            DataRow rm = dtM.Rows[0];

            string ma_nt = rm["ma_nt"].ToString().Trim();
            // Keeps the mapped rate in ty_giaf and replaces ty_gia with the rate from
            // Dmnt.GetRate, as in the other calculations.
            decimal ty_giaf = JalroTra.Sys.Data.ToDec(rm["ty_gia"]);
            rm["ty_giaf"] = rm["ty_gia"];
            decimal ty_gia = JalroTra.Sys.Data.Dmnt.GetRate(ma_nt, ty_giaf);
            rm["ty_gia"] = ty_gia;

            int round = ma_nt == JalroTra.StartupBase.M_MA_NT0 ? JalroTra.Sys.Var.M_ROUND : JalroTra.Sys.Var.M_ROUND_NT;

            foreach (DataRow r in dtM.Rows) {
                r["ngay_ct"] = r["ngay_lct"] = r["ngay_ct0"];
                decimal t_tien_nt = JalroTra.Sys.Data.ToDec(r["t_tien"]);
                decimal t_thue_nt = JalroTra.Sys.Data.ToDec(r["t_thue"]);
                decimal t_ck_nt = JalroTra.Sys.Data.ToDec(r["t_ck"]);
                // Foreign totals are converted into the base columns only; base-currency totals
                // are rounded into both column pairs.
                if (ma_nt != JalroTra.StartupBase.M_MA_NT0) {
                    r["t_tien"] = LorlaNor.SysFunc.Round(t_tien_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    r["t_thue"] = LorlaNor.SysFunc.Round(t_thue_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    r["t_ck"] = LorlaNor.SysFunc.Round(t_ck_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                }
                else {
                    r["t_tien_nt"] = r["t_tien"] = LorlaNor.SysFunc.Round(t_tien_nt, JalroTra.Sys.Var.M_ROUND);
                    r["t_thue_nt"] = r["t_thue"] = LorlaNor.SysFunc.Round(t_thue_nt, JalroTra.Sys.Var.M_ROUND);
                    r["t_ck_nt"] = r["t_ck"] = LorlaNor.SysFunc.Round(t_ck_nt, JalroTra.Sys.Var.M_ROUND);
                }
            }

            if (dtD.Rows.Count == 0)
                return;

            // Lines with tchat "3", or "4" with nonzero tien, feed the master discount columns
            // through DataTableEx, keyed on hash_inv.
            DataRow[] rows = (from DataRow x in dtD.Rows where x["tchat"].ToString().Trim() == "3" || (x["tchat"].ToString().Trim() == "4" && JalroTra.Sys.Data.ToDec(x["tien"]) != 0) select x).ToArray();
            {
                DataTable dth = DataTableEx.CopySelectedColumns(dtD, rows, new Dictionary<string, string> { { "tien", "t_ck" }, { "tien_nt", "t_ck_nt" } },
                    new[] { "hash_inv", "tien", "tien_nt" });
                DataTableEx.UpdateColumnsByKey(dtM, dth, "hash_inv", new Dictionary<string, string> { { "t_ck", "t_ck" }, { "t_ck_nt", "t_ck_nt" } });
            }

            // The same removal rule as Calculate_PN2, including the M_IMEX_HDDV_TCHAT4 setting.
            // AcceptChanges then drops the rows before Ult.Pb runs.
            HashSet<DataRow> deldr = new HashSet<DataRow>(rows.Concat(from DataRow x in dtD.Rows where x["tchat"].ToString().Trim() == "4" && (JalroTra.Sys.Data.ToDec(x["tien"]) != 0 || JalroTra.Sys.Var["M_IMEX_HDDV_TCHAT4"].ToString() == "0") select x));
            foreach (DataRow r in deldr) {
                r.Delete();
            }
            dtD.AcceptChanges();

            Ult.Pb.Ck(ds);
            Ult.Pb.Thue(ds);

            foreach (DataRow r in dtD.Rows) {
                r["dien_giaii"] = r["ten_vt_inv"];
                r["dvt"] = r["dvt_inv"];

                decimal so_luong = JalroTra.Sys.Data.ToDec(r["so_luong"]);
                // The price comes from gia, and base-currency amounts are rounded to M_ROUND
                // before the discount comparison.
                decimal gia_nt = JalroTra.Sys.Data.ToDec(r["gia"]);
                decimal tien_nt = JalroTra.Sys.Data.ToDec(r["tien"]);
                decimal thue_nt = JalroTra.Sys.Data.ToDec(r["thue"]);
                decimal thue_suat = JalroTra.Sys.Data.ToDec(r["thue_suati"]);
                decimal ck_nt = JalroTra.Sys.Data.ToDec(r["ck"]);

                if (ma_nt == JalroTra.StartupBase.M_MA_NT0) {
                    r["tien"] = tien_nt = LorlaNor.SysFunc.Round(tien_nt, JalroTra.Sys.Var.M_ROUND);
                    r["thue"] = thue_nt = LorlaNor.SysFunc.Round(thue_nt, JalroTra.Sys.Var.M_ROUND);
                    r["ck"] = ck_nt = LorlaNor.SysFunc.Round(ck_nt, JalroTra.Sys.Var.M_ROUND);
                }

                // Restores the pre-discount amount into tien when it matches tien plus the
                // discount, rebuilding it from quantity times price when absent or inconsistent.
                // For example, 10 × 100 with ck 50 and tien 950 gives tien 1000.
                if (ck_nt != 0) {
                    decimal tien_truoc_ck = JalroTra.Sys.Data.ToDec(r["tien_truoc_ck"]);
                    if (so_luong != 0 && gia_nt != 0) {
                        if (tien_truoc_ck == 0)
                            tien_truoc_ck = LorlaNor.SysFunc.Round(so_luong * gia_nt, round);
                        else if (tien_truoc_ck - ck_nt != tien_nt) {
                            tien_truoc_ck = tien_nt = LorlaNor.SysFunc.Round(so_luong * gia_nt, round);
                            r["tien"] = tien_nt;
                        }
                    }

                    if (tien_truoc_ck - ck_nt == tien_nt)
                        r["tien"] = tien_nt = tien_truoc_ck;
                }

                // Negative rates zero the tax; a missing tax on a positive rate is derived from
                // the net amount.
                if (JalroTra.Sys.Data.ToDec(r["thue_suati"]) < 0) {
                    thue_nt = 0;
                    r["thue_suati"] = 0;
                }
                else {
                    if (thue_nt == 0 && thue_suat != 0)
                        thue_nt = (tien_nt - ck_nt) * thue_suat / 100;
                }

                if (so_luong != 0 && ck_nt != 0)
                    gia_nt = (tien_nt - ck_nt) / so_luong;

                decimal tien_sau_ck_nt = tien_nt - ck_nt;
                decimal tien_sau_ck = tien_sau_ck_nt;
                decimal tien = tien_nt;
                decimal gia = gia_nt;
                decimal thue = thue_nt;
                decimal ck = ck_nt;

                // Base currency only rounds the tax. Foreign currency rounds it to M_ROUND_NT and
                // converts gross, price, tax and discount at ty_gia with M_ROUND.
                if (ma_nt == JalroTra.StartupBase.M_MA_NT0) {
                    thue = thue_nt = LorlaNor.SysFunc.Round(thue_nt, JalroTra.Sys.Var.M_ROUND);
                }
                else {
                    thue_nt = LorlaNor.SysFunc.Round(thue_nt, JalroTra.Sys.Var.M_ROUND_NT);

                    tien = LorlaNor.SysFunc.Round(tien_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    gia = LorlaNor.SysFunc.Round(gia_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    thue = LorlaNor.SysFunc.Round(thue_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    ck = LorlaNor.SysFunc.Round(ck_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    tien_sau_ck = tien - ck;
                }

                r["tien_nt"] = tien_nt;
                r["gia_nt"] = gia_nt;
                r["thue_nt"] = thue_nt;
                r["ck_nt"] = ck_nt;
                r["tien_sau_ck_nt"] = tien_sau_ck_nt;
                r["tt_nt"] = tien_sau_ck_nt + thue_nt;

                r["tien"] = tien;
                r["gia"] = gia;
                r["thue"] = thue;
                r["ck"] = ck;
                r["tien_sau_ck"] = tien_sau_ck;
                r["tt"] = tien_sau_ck + thue;
            }

            {
                // Master totals and line sums per hash_inv. tong_thue recomputes tax from each
                // line's net amount and rate. For example, tien 1000, ck 0 and rate 10 give 100.
                var ds0 = dtM.Rows.Cast<DataRow>().GroupBy(g => g["hash_inv"]).Select(s => new {
                    hash_inv = s.Key.ToString(),
                    t_tien_nt = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_tien_nt"])),
                    t_tien = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_tien"])),
                    t_ck_nt = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_ck_nt"])),
                    t_ck = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_ck"])),
                    t_thue_nt = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_thue_nt"])),
                    t_thue = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_thue"]))
                }).ToArray();

                var dv0 = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["hash_inv"]).Select(d => new {
                    hash_inv = d.Key.ToString(),
                    t_tien_nt = d.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_nt"])),
                    t_tien = d.Sum(x => JalroTra.Sys.Data.ToDec(x["tien"])),
                    t_thue_nt = d.Sum(x => JalroTra.Sys.Data.ToDec(x["thue_nt"])),
                    t_thue = d.Sum(x => JalroTra.Sys.Data.ToDec(x["thue"])),
                    t_ck_nt = d.Sum(x => JalroTra.Sys.Data.ToDec(x["ck_nt"])),
                    t_ck = d.Sum(x => JalroTra.Sys.Data.ToDec(x["ck"])),
                    tong_thue = d.Sum(x => (JalroTra.Sys.Data.ToDec(x["tien"]) - JalroTra.Sys.Data.ToDec(x["ck"])) * JalroTra.Sys.Data.ToDec(x["thue_suati"]) / 100)
                }).ToArray();

                foreach (var pb in dv0) {
                    var t = ds0.FirstOrDefault(y => y.hash_inv == pb.hash_inv);
                    // A master tax that differs from the recomputed tax, such as 99 against 100,
                    // sets sua_thue on the first master row.
                    if (t.t_thue != pb.tong_thue) {
                        rm["sua_thue"] = 1;
                    }
                    // Amount or tax mismatches are corrected as in Calculate_PN2: zero invoice tax
                    // clears line tax, otherwise the largest-tax line absorbs the tax difference.
                    // When the invoice has a discount, the largest-amount line absorbs the amount
                    // difference. tien_tt is not touched here.
                    if (t.t_tien_nt != pb.t_tien_nt || t.t_tien != pb.t_tien || t.t_thue_nt != pb.t_thue_nt || t.t_thue != pb.t_thue) {
                        if (t.t_thue == 0) {
                            foreach (DataRow r in dtD.Rows) {
                                if (r["hash_inv"].ToString() != pb.hash_inv)
                                    continue;
                                r["tt_nt"] = JalroTra.Sys.Data.ToDec(r["tt_nt"]) - JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                                r["tt"] = JalroTra.Sys.Data.ToDec(r["tt"]) - JalroTra.Sys.Data.ToDec(r["thue"]);
                                r["thue_nt"] = 0;
                                r["thue"] = 0;
                            }
                        }
                        else {
                            DataRow r = dtD.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == pb.hash_inv).OrderByDescending(a => JalroTra.Sys.Data.ToDec(a["thue"])).FirstOrDefault();
                            if (r != null) {
                                r["thue_nt"] = JalroTra.Sys.Data.ToDec(r["thue_nt"]) + (t.t_thue_nt - pb.t_thue_nt);
                                r["thue"] = JalroTra.Sys.Data.ToDec(r["thue"]) + (t.t_thue - pb.t_thue);
                                r["tt_nt"] = JalroTra.Sys.Data.ToDec(r["tt_nt"]) + (t.t_thue_nt - pb.t_thue_nt);
                                r["tt"] = JalroTra.Sys.Data.ToDec(r["tt"]) + (t.t_thue - pb.t_thue);
                            }

                            if (t.t_tien_nt != 0 && t.t_ck_nt != 0)
                                if (t.t_tien_nt != pb.t_tien_nt || t.t_ck_nt != pb.t_ck_nt) {
                                    var rn = dtD.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == pb.hash_inv).OrderByDescending(a => JalroTra.Sys.Data.ToDec(a["tien"])).FirstOrDefault();
                                    if (rn != null) {
                                        var up_tien_nt = t.t_tien_nt - pb.t_tien_nt;
                                        var up_tien = t.t_tien - pb.t_tien;
                                        rn["tien_nt"] = JalroTra.Sys.Data.ToDec(rn["tien_nt"]) + up_tien_nt;
                                        rn["tien"] = JalroTra.Sys.Data.ToDec(rn["tien"]) + up_tien;
                                        rn["tien_sau_ck_nt"] = JalroTra.Sys.Data.ToDec(rn["tien_sau_ck_nt"]) + up_tien_nt;
                                        rn["tien_sau_ck"] = JalroTra.Sys.Data.ToDec(rn["tien_sau_ck"]) + up_tien;
                                        rn["tt_nt"] = JalroTra.Sys.Data.ToDec(rn["tt_nt"]) + up_tien_nt;
                                        rn["tt"] = JalroTra.Sys.Data.ToDec(rn["tt"]) + up_tien;
                                    }
                                }
                        }
                    }
                }

                // Discounts are folded into the amount. For example, 1000 with ck 50 becomes 950
                // with ck 0.
                foreach (DataRow r in dtD.Rows) {
                    decimal ck = JalroTra.Sys.Data.ToDec(r["ck"]);
                    if (ck != 0) {
                        r["tien_nt"] = r["tien_sau_ck_nt"];
                        r["tien"] = r["tien_sau_ck"];
                        r["ck_nt"] = r["ck"] = 0;
                    }
                }

                // Tax is folded into the amount when Gop_thue is "1". Unlike the other
                // calculations, tk_thue_i and thue_suat are left unchanged.
                if (Hddv.Loc.Gop_thue == "1") {
                    foreach (DataRow r in dtD.Rows) {
                        r["tien_nt"] = JalroTra.Sys.Data.ToDec(r["tien_nt"]) + JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                        r["tien"] = JalroTra.Sys.Data.ToDec(r["tien"]) + JalroTra.Sys.Data.ToDec(r["thue"]);
                        r["tien_sau_ck_nt"] = JalroTra.Sys.Data.ToDec(r["tien_sau_ck_nt"]) + JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                        r["tien_sau_ck"] = JalroTra.Sys.Data.ToDec(r["tien_sau_ck"]) + JalroTra.Sys.Data.ToDec(r["thue"]);
                        r["thue_nt"] = r["thue"] = 0;
                        r["ma_thue_i"] = "00";
                        r["thue_suati"] = 0;
                    }
                }

                {
                    // Counts distinct seller tax IDs for UpdatePK1. The third table then uses only
                    // lines whose tchat is not "4", ordered by stt_rec0.
                    Mst_count = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["mst_inv"]).Count();
                    DataRowView[] detailRows = ds.Tables[1].DefaultView.Cast<DataRowView>().Where(r => r["tchat"].ToString() != "4").OrderBy(r => r["stt_rec0"]).ToArray();

                    // With Gop_tt_thue "1", lines are grouped per invoice identity, tax code and
                    // rate with summed net amounts. Otherwise each line becomes its own
                    // third-table row. Rates are taken as stored here, without the negative check
                    // of the other calculations.
                    var t_list = Hddv.Loc.Gop_tt_thue == "1" ?
                        detailRows.GroupBy(a => new { hash_inv = a["hash_inv"], mst_inv = a["mst_inv"], kh_mau_hd = a["kh_mau_hd"], ngay_ct0 = a["ngay_ct0"], so_seri0 = a["so_seri0"], so_ct0 = a["so_ct0"], ma_thue_i = a["ma_thue_i"].ToString().Trim(), thue_suati = a["thue_suati"] })
                        .Select(b => new {
                            stt_rec0 = b.First()["stt_rec0"],
                            hash_inv = b.Key.hash_inv,
                            mst_inv = b.Key.mst_inv,
                            ten_kh_inv = b.First()["ten_kh_inv"],
                            dia_chi_t = b.First()["dia_chi_t"],
                            ten_vt_inv = b.First()["ten_vt_inv"],
                            kh_mau_hd = b.Key.kh_mau_hd,
                            ngay_ct0 = b.Key.ngay_ct0,
                            so_seri0 = b.Key.so_seri0,
                            so_ct0 = b.Key.so_ct0,
                            t_tien_nt = b.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_sau_ck_nt"])),
                            t_tien = b.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_sau_ck"])),
                            ma_thue = b.Key.ma_thue_i,
                            thue_suat = JalroTra.Sys.Data.ToDec(b.Key.thue_suati),
                            t_thue_nt = b.Sum(x => JalroTra.Sys.Data.ToDec(x["thue_nt"])),
                            t_thue = b.Sum(x => JalroTra.Sys.Data.ToDec(x["thue"]))
                        }).ToArray()
                        :
                        detailRows.Select(a => new {
                            stt_rec0 = a["stt_rec0"],
                            hash_inv = a["hash_inv"],
                            mst_inv = a["mst_inv"],
                            ten_kh_inv = a["ten_kh_inv"],
                            dia_chi_t = a["dia_chi_t"],
                            ten_vt_inv = a["ten_vt_inv"],
                            kh_mau_hd = a["kh_mau_hd"],
                            ngay_ct0 = a["ngay_ct0"],
                            so_seri0 = a["so_seri0"],
                            so_ct0 = a["so_ct0"],
                            t_tien_nt = JalroTra.Sys.Data.ToDec(a["tien_sau_ck_nt"]),
                            t_tien = JalroTra.Sys.Data.ToDec(a["tien_sau_ck"]),
                            ma_thue = a["ma_thue_i"].ToString().Trim(),
                            thue_suat = JalroTra.Sys.Data.ToDec(a["thue_suati"]),
                            t_thue_nt = JalroTra.Sys.Data.ToDec(a["thue_nt"]),
                            t_thue = JalroTra.Sys.Data.ToDec(a["thue"])
                        }).ToArray();

                    foreach (var tmp in t_list) {
                        var r = ds.Tables[2].NewRow();
                        r["stt_rec"] = rm["stt_rec"];
                        r["stt_rec0"] = tmp.stt_rec0;
                        r["hash_inv"] = tmp.hash_inv;
                        r["ma_ct"] = Imex.Ma_ct;
                        r["ma_ms"] = Hddv.Loc.Ma_ms;
                        r["ngay_ct0"] = tmp.ngay_ct0;
                        r["kh_mau_hd"] = tmp.kh_mau_hd;
                        r["so_seri0"] = tmp.so_seri0;
                        r["so_ct0"] = tmp.so_ct0;
                        r["ten_kh"] = tmp.ten_kh_inv;
                        r["dia_chi"] = tmp.dia_chi_t;
                        r["ten_vt"] = tmp.ten_vt_inv;
                        r["ma_so_thue"] = tmp.mst_inv;
                        r["ma_thue"] = tmp.ma_thue;
                        r["tk_thue_no"] = Dmthue.GetTk_thue(tmp.ma_thue);
                        r["t_tien_nt"] = tmp.t_tien_nt;
                        r["t_tien"] = tmp.t_tien;
                        r["thue_suat"] = tmp.thue_suat;
                        r["t_thue_nt"] = tmp.t_thue_nt;
                        r["t_thue"] = tmp.t_thue;
                        r["t_tt_nt"] = tmp.t_tien_nt + tmp.t_thue_nt;
                        r["t_tt"] = tmp.t_tien + tmp.t_thue;

                        // For foreign currency, base tax is recomputed as rate times base amount,
                        // rounded with SmVoucherLib's M_ROUND, and the base total follows.
                        if (ma_nt != JalroTra.StartupBase.M_MA_NT0) {
                            decimal thue = LorlaNor.SysFunc.Round(tmp.thue_suat * tmp.t_tien / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                            r["t_thue"] = thue;
                            r["t_tt"] = tmp.t_tien + thue;
                        }

                        ds.Tables[2].Rows.Add(r);
                    }
                }
            }
        }

        /// <summary>
        /// Calculation for BN1 and PC1. It matches Calculate_PN2 except that it reads the unit
        /// price from gia0 and flags sua_thue from recomputed tax. It also re-derives prices after
        /// folding tax when Gop_ht is "0", carries unit, quantity and price into the third table,
        /// and allows Gop_ht "3".
        /// </summary>
        static void Calculate_PC1(DataSet ds) {
            DataTable dtM = ds.Tables[0];
            DataTable dtD = ds.Tables[1];
            if (dtM.Rows.Count == 0)
                return;

            DataRow rm = dtM.Rows[0];

            rm["ma_so_thue"] = rm["mst_inv"].ToString().Trim();

            string ma_nt = rm["ma_nt"].ToString().Trim();
            // The mapped rate is preserved in ty_giaf, and ty_gia becomes the rate from
            // Dmnt.GetRate.
            decimal ty_giaf = JalroTra.Sys.Data.ToDec(rm["ty_gia"]);
            rm["ty_giaf"] = rm["ty_gia"];
            decimal ty_gia = JalroTra.Sys.Data.Dmnt.GetRate(ma_nt, ty_giaf);
            rm["ty_gia"] = ty_gia;

            int round = ma_nt == JalroTra.StartupBase.M_MA_NT0 ? JalroTra.Sys.Var.M_ROUND : JalroTra.Sys.Var.M_ROUND_NT;

            foreach (DataRow r in dtM.Rows) {
                r["ngay_ct"] = r["ngay_lct"] = r["ngay_ct0"];
                decimal t_tien_nt = JalroTra.Sys.Data.ToDec(r["t_tien"]);
                decimal t_thue_nt = JalroTra.Sys.Data.ToDec(r["t_thue"]);
                decimal t_ck_nt = JalroTra.Sys.Data.ToDec(r["t_ck"]);
                // Foreign totals are converted into the base columns; base totals are rounded into
                // both pairs.
                if (ma_nt != JalroTra.StartupBase.M_MA_NT0) {
                    r["t_tien"] = LorlaNor.SysFunc.Round(t_tien_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    r["t_thue"] = LorlaNor.SysFunc.Round(t_thue_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    r["t_ck"] = LorlaNor.SysFunc.Round(t_ck_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                }
                else {
                    r["t_tien_nt"] = r["t_tien"] = LorlaNor.SysFunc.Round(t_tien_nt, JalroTra.Sys.Var.M_ROUND);
                    r["t_thue_nt"] = r["t_thue"] = LorlaNor.SysFunc.Round(t_thue_nt, JalroTra.Sys.Var.M_ROUND);
                    r["t_ck_nt"] = r["t_ck"] = LorlaNor.SysFunc.Round(t_ck_nt, JalroTra.Sys.Var.M_ROUND);
                }
            }

            if (dtD.Rows.Count == 0)
                return;

            // Discount-type lines set the master t_ck and t_ck_nt through DataTableEx by hash_inv,
            // and are then removed with the tchat "4" lines chosen by the M_IMEX_HDDV_TCHAT4 rule.
            DataRow[] rows = (from DataRow x in dtD.Rows where x["tchat"].ToString().Trim() == "3" || (x["tchat"].ToString().Trim() == "4" && JalroTra.Sys.Data.ToDec(x["tien"]) != 0) select x).ToArray();
            {
                DataTable dth = DataTableEx.CopySelectedColumns(dtD, rows, new Dictionary<string, string> { { "tien", "t_ck" }, { "tien_nt", "t_ck_nt" } },
                    new[] { "hash_inv", "tien", "tien_nt" });
                DataTableEx.UpdateColumnsByKey(dtM, dth, "hash_inv", new Dictionary<string, string> { { "t_ck", "t_ck" }, { "t_ck_nt", "t_ck_nt" } });
            }

            HashSet<DataRow> deldr = new HashSet<DataRow>(rows.Concat(from DataRow x in dtD.Rows where x["tchat"].ToString().Trim() == "4" && (JalroTra.Sys.Data.ToDec(x["tien"]) != 0 || JalroTra.Sys.Var["M_IMEX_HDDV_TCHAT4"].ToString() == "0") select x));
            foreach (DataRow r in deldr) {
                r.Delete();
            }
            dtD.AcceptChanges();

            Ult.Pb.Ck(ds);
            Ult.Pb.Thue(ds);

            foreach (DataRow r in dtD.Rows) {
                r["dien_giaii"] = r["ten_vt_inv"];
                r["dvt"] = r["dvt_inv"];

                decimal so_luong = JalroTra.Sys.Data.ToDec(r["so_luong"]);
                // The price is read from gia0, and it is the basis for rebuilding the pre-discount
                // amount as quantity times price.
                decimal gia_nt = JalroTra.Sys.Data.ToDec(r["gia0"]);
                decimal tien_nt = JalroTra.Sys.Data.ToDec(r["tien"]);
                decimal thue_nt = JalroTra.Sys.Data.ToDec(r["thue"]);
                decimal thue_suat = JalroTra.Sys.Data.ToDec(r["thue_suati"]);
                decimal ck_nt = JalroTra.Sys.Data.ToDec(r["ck"]);

                if (ma_nt == JalroTra.StartupBase.M_MA_NT0) {
                    r["tien"] = tien_nt = LorlaNor.SysFunc.Round(tien_nt, JalroTra.Sys.Var.M_ROUND);
                    r["thue"] = thue_nt = LorlaNor.SysFunc.Round(thue_nt, JalroTra.Sys.Var.M_ROUND);
                    r["ck"] = ck_nt = LorlaNor.SysFunc.Round(ck_nt, JalroTra.Sys.Var.M_ROUND);
                }

                // When a discount exists, tien is set to the pre-discount amount. For example, 10
                // × 100 with ck 50 and tien 950 ends as tien 1000.
                if (ck_nt != 0) {
                    decimal tien_truoc_ck = JalroTra.Sys.Data.ToDec(r["tien_truoc_ck"]);
                    if (so_luong != 0 && gia_nt != 0) {
                        if (tien_truoc_ck == 0)
                            tien_truoc_ck = LorlaNor.SysFunc.Round(so_luong * gia_nt, round);
                        else if (tien_truoc_ck - ck_nt != tien_nt) {
                            tien_truoc_ck = tien_nt = LorlaNor.SysFunc.Round(so_luong * gia_nt, round);
                            r["tien"] = tien_nt;
                        }
                    }

                    if (tien_truoc_ck - ck_nt == tien_nt)
                        r["tien"] = tien_nt = tien_truoc_ck;
                }

                // A negative rate stores 0 and zeroes the tax; a zero tax on a positive rate is
                // computed from the net amount.
                if (JalroTra.Sys.Data.ToDec(r["thue_suati"]) < 0) {
                    thue_nt = 0;
                    r["thue_suati"] = 0;
                }
                else {
                    if (thue_nt == 0 && thue_suat != 0)
                        thue_nt = (tien_nt - ck_nt) * thue_suat / 100;
                }

                if (so_luong != 0 && ck_nt != 0)
                    gia_nt = (tien_nt - ck_nt) / so_luong;

                decimal tien_sau_ck_nt = tien_nt - ck_nt;
                decimal tien_sau_ck = tien_sau_ck_nt;
                decimal tien = tien_nt;
                decimal gia = gia_nt;
                decimal thue = thue_nt;
                decimal ck = ck_nt;

                // In foreign currency, tax is rounded to M_ROUND_NT and each base figure is
                // converted at ty_gia with M_ROUND; base net equals base gross minus base
                // discount.
                if (ma_nt == JalroTra.StartupBase.M_MA_NT0) {
                    thue = thue_nt = LorlaNor.SysFunc.Round(thue_nt, JalroTra.Sys.Var.M_ROUND);
                }
                else {
                    thue_nt = LorlaNor.SysFunc.Round(thue_nt, JalroTra.Sys.Var.M_ROUND_NT);

                    tien = LorlaNor.SysFunc.Round(tien_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    gia = LorlaNor.SysFunc.Round(gia_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    thue = LorlaNor.SysFunc.Round(thue_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    ck = LorlaNor.SysFunc.Round(ck_nt * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    tien_sau_ck = tien - ck;
                }

                r["tien_nt"] = tien_nt;
                r["tien_sau_ck_nt"] = tien_sau_ck_nt;
                r["thue_nt"] = thue_nt;
                r["ck_nt"] = ck_nt;
                r["gia_nt"] = gia_nt;
                r["tt_nt"] = tien_sau_ck_nt + thue_nt;

                r["tien"] = r["tien_tt"] = tien;
                r["tien_sau_ck"] = tien_sau_ck;
                r["thue"] = thue;
                r["ck"] = ck;
                r["gia"] = gia;
                r["tt"] = tien_sau_ck + thue;

                // Lines are marked as invoice-backed and copy the invoice name, tax ID and item.
                // The tax code is trimmed before the tax account lookup.
                r["loai_hd"] = "1";
                r["ma_ms"] = Hddv.Loc.Ma_ms;
                r["ten_kh_t"] = r["ten_kh_inv"];
                r["mst_t"] = r["mst_inv"];
                r["ten_vt_t"] = r["ten_vt_inv"];
                if (dtD.Columns.Contains("ma_thue_i"))
                    r["ma_thue_i"] = r["ma_thue_i"].ToString().Trim();
                r["tk_thue_i"] = Dmthue.GetTk_thue(r["ma_thue_i"].ToString().Trim());
                r["thue_suat"] = thue_suat < 0 ? 0 : thue_suat;
            }

            {
                // Master totals and line sums per hash_inv. tong_thue is tax recomputed as net
                // amount times line rate, used for the sua_thue flag.
                var ds0 = dtM.Rows.Cast<DataRow>().GroupBy(g => g["hash_inv"]).Select(s => new {
                    hash_inv = s.Key.ToString(),
                    t_tien_nt = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_tien_nt"])),
                    t_tien = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_tien"])),
                    t_ck_nt = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_ck_nt"])),
                    t_ck = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_ck"])),
                    t_thue_nt = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_thue_nt"])),
                    t_thue = s.Sum(t => JalroTra.Sys.Data.ToDec(t["t_thue"]))
                }).ToArray();

                var dv0 = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["hash_inv"]).Select(d => new {
                    hash_inv = d.Key.ToString(),
                    t_tien_nt = d.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_nt"])),
                    t_tien = d.Sum(x => JalroTra.Sys.Data.ToDec(x["tien"])),
                    t_thue_nt = d.Sum(x => JalroTra.Sys.Data.ToDec(x["thue_nt"])),
                    t_thue = d.Sum(x => JalroTra.Sys.Data.ToDec(x["thue"])),
                    t_ck_nt = d.Sum(x => JalroTra.Sys.Data.ToDec(x["ck_nt"])),
                    t_ck = d.Sum(x => JalroTra.Sys.Data.ToDec(x["ck"])),
                    tong_thue = d.Sum(x => (JalroTra.Sys.Data.ToDec(x["tien"]) - JalroTra.Sys.Data.ToDec(x["ck"])) * JalroTra.Sys.Data.ToDec(x["thue_suati"]) / 100)
                }).ToArray();

                foreach (var pb in dv0) {
                    var t = ds0.FirstOrDefault(y => y.hash_inv == pb.hash_inv);
                    if (t.t_thue != pb.tong_thue) {
                        rm["sua_thue"] = 1;
                    }
                    // Mismatches are corrected as in Calculate_PN2: zero invoice tax clears line
                    // tax, otherwise the largest-tax line takes the tax difference. When the
                    // invoice has a discount, the largest-amount line takes the amount difference.
                    if (t.t_tien_nt != pb.t_tien_nt || t.t_tien != pb.t_tien || t.t_thue_nt != pb.t_thue_nt || t.t_thue != pb.t_thue) {
                        if (t.t_thue == 0) {
                            foreach (DataRow r in dtD.Rows) {
                                if (r["hash_inv"].ToString() != pb.hash_inv)
                                    continue;
                                r["tt_nt"] = JalroTra.Sys.Data.ToDec(r["tt_nt"]) - JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                                r["tt"] = JalroTra.Sys.Data.ToDec(r["tt"]) - JalroTra.Sys.Data.ToDec(r["thue"]);
                                r["thue_nt"] = 0;
                                r["thue"] = 0;
                            }
                        }
                        else {
                            DataRow r = dtD.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == pb.hash_inv).OrderByDescending(a => JalroTra.Sys.Data.ToDec(a["thue"])).FirstOrDefault();
                            if (r != null) {
                                r["thue_nt"] = JalroTra.Sys.Data.ToDec(r["thue_nt"]) + (t.t_thue_nt - pb.t_thue_nt);
                                r["thue"] = JalroTra.Sys.Data.ToDec(r["thue"]) + (t.t_thue - pb.t_thue);
                                r["tt_nt"] = JalroTra.Sys.Data.ToDec(r["tt_nt"]) + (t.t_thue_nt - pb.t_thue_nt);
                                r["tt"] = r["tien_tt"] = JalroTra.Sys.Data.ToDec(r["tt"]) + (t.t_thue - pb.t_thue);
                            }

                            if (t.t_tien_nt != 0 && t.t_ck_nt != 0)
                                if (t.t_tien_nt != pb.t_tien_nt || t.t_ck_nt != pb.t_ck_nt) {
                                    var rn = dtD.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == pb.hash_inv).OrderByDescending(a => JalroTra.Sys.Data.ToDec(a["tien"])).FirstOrDefault();
                                    if (rn != null) {
                                        var up_tien_nt = t.t_tien_nt - pb.t_tien_nt;
                                        var up_tien = t.t_tien - pb.t_tien;
                                        rn["tien_nt"] = JalroTra.Sys.Data.ToDec(rn["tien_nt"]) + up_tien_nt;
                                        rn["tien"] = JalroTra.Sys.Data.ToDec(rn["tien"]) + up_tien;
                                        rn["tt_nt"] = JalroTra.Sys.Data.ToDec(rn["tt_nt"]) + up_tien_nt;
                                        rn["tien_tt"] = rn["tt"] = JalroTra.Sys.Data.ToDec(rn["tt"]) + up_tien;
                                        rn["tien_sau_ck_nt"] = JalroTra.Sys.Data.ToDec(rn["tien_sau_ck_nt"]) + up_tien_nt;
                                        rn["tien_sau_ck"] = JalroTra.Sys.Data.ToDec(rn["tien_sau_ck"]) + up_tien;
                                    }
                                }
                        }
                    }
                }

                // Discounts are folded into the amount so that every line ends with ck 0.
                foreach (DataRow r in dtD.Rows) {
                    decimal ck = JalroTra.Sys.Data.ToDec(r["ck"]);
                    if (ck != 0) {
                        r["tien_nt"] = r["tien_sau_ck_nt"];
                        r["tien"] = r["tien_sau_ck"];
                        r["ck_nt"] = r["ck"] = 0;
                    }
                }

                // Gop_ht "0" means lines are not merged afterwards, so folding tax into the amount
                // must also refresh the unit price.
                bool no_calculate = Hddv.Loc.Gop_ht == "0";
                if (Hddv.Loc.Gop_thue == "1") {
                    foreach (DataRow r in dtD.Rows) {
                        r["tien_nt"] = JalroTra.Sys.Data.ToDec(r["tien_nt"]) + JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                        r["tien"] = JalroTra.Sys.Data.ToDec(r["tien"]) + JalroTra.Sys.Data.ToDec(r["thue"]);
                        r["tien_sau_ck_nt"] = JalroTra.Sys.Data.ToDec(r["tien_sau_ck_nt"]) + JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                        r["tien_sau_ck"] = JalroTra.Sys.Data.ToDec(r["tien_sau_ck"]) + JalroTra.Sys.Data.ToDec(r["thue"]);
                        r["thue_nt"] = r["thue"] = 0;
                        r["ma_thue_i"] = "00";
                        r["tk_thue_i"] = Dmthue.GetTk_thue(r["ma_thue_i"].ToString());
                        r["thue_suat"] = 0;
                        r["thue_suati"] = 0;
                        // The unit price is recomputed from the tax-inclusive amount. For example,
                        // tien 1100 over 10 units gives gia 110 at M_ROUND_GIA. Foreign currency
                        // rounds gia_nt with M_ROUND_GIA_NT.
                        if (no_calculate && JalroTra.Sys.Data.ToDec(r["so_luong"]) != 0) {
                            if (ma_nt == JalroTra.StartupBase.M_MA_NT0) {
                                r["gia"] = r["gia_nt"] = LorlaNor.SysFunc.Round(JalroTra.Sys.Data.ToDec(r["tien"]) / JalroTra.Sys.Data.ToDec(r["so_luong"]), JalroTra.Sys.Var.M_ROUND_GIA);
                            }
                            else {
                                r["gia_nt"] = LorlaNor.SysFunc.Round(JalroTra.Sys.Data.ToDec(r["tien_nt"]) / JalroTra.Sys.Data.ToDec(r["so_luong"]), JalroTra.Sys.Var.M_ROUND_GIA_NT);
                                r["gia"] = LorlaNor.SysFunc.Round(JalroTra.Sys.Data.ToDec(r["tien"]) / JalroTra.Sys.Data.ToDec(r["so_luong"]), JalroTra.Sys.Var.M_ROUND_GIA);
                            }
                        }
                    }
                }

                {
                    // Distinct seller tax IDs for UpdatePC1. The third table groups lines by
                    // invoice identity, tax code and rate, adding unit, quantity sum and the first
                    // line's prices.
                    Mst_count = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["mst_inv"]).Count();

                    var t_list = ds.Tables[1].DefaultView.Cast<DataRowView>()
                        .GroupBy(a => new { hash_inv = a["hash_inv"], mst_inv = a["mst_inv"], ngay_ct0 = a["ngay_ct0"], kh_mau_hd = a["kh_mau_hd"], so_seri0 = a["so_seri0"], so_ct0 = a["so_ct0"], ma_thue_i = a["ma_thue_i"].ToString().Trim(), thue_suati = a["thue_suati"] })
                        .Select(b => new {
                            stt_rec0 = b.First()["stt_rec0"],
                            hash_inv = b.Key.hash_inv,
                            mst_inv = b.Key.mst_inv,
                            ten_kh_inv = b.First()["ten_kh_inv"],
                            dia_chi_t = b.First()["dia_chi_t"],
                            ten_vt_inv = b.First()["ten_vt_inv"],
                            ngay_ct0 = b.Key.ngay_ct0,
                            kh_mau_hd = b.Key.kh_mau_hd,
                            so_seri0 = b.Key.so_seri0,
                            so_ct0 = b.Key.so_ct0,
                            t_tien_nt = b.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_sau_ck_nt"])),
                            t_tien = b.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_sau_ck"])),
                            ma_thue = b.Key.ma_thue_i,
                            thue_suat = JalroTra.Sys.Data.ToDec(b.Key.thue_suati) < 0 ? 0 : JalroTra.Sys.Data.ToDec(b.Key.thue_suati),
                            t_thue_nt = b.Sum(x => JalroTra.Sys.Data.ToDec(x["thue_nt"])),
                            t_thue = b.Sum(x => JalroTra.Sys.Data.ToDec(x["thue"])),
                            dvt = b.First()["dvt"],
                            so_luong = b.Sum(x => JalroTra.Sys.Data.ToDec(x["so_luong"])),
                            gia = JalroTra.Sys.Data.ToDec(b.First()["gia"]),
                            gia_nt = JalroTra.Sys.Data.ToDec(b.First()["gia_nt"])
                        }).OrderBy(c => c.stt_rec0).ToArray();

                    foreach (var tmp in t_list) {
                        var r = ds.Tables[2].NewRow();
                        r["stt_rec"] = rm["stt_rec"];
                        r["stt_rec0"] = tmp.stt_rec0;
                        r["hash_inv"] = tmp.hash_inv;
                        r["ma_ct"] = Imex.Ma_ct;
                        r["ma_ms"] = Hddv.Loc.Ma_ms;
                        r["ngay_ct0"] = tmp.ngay_ct0;
                        r["kh_mau_hd"] = tmp.kh_mau_hd;
                        r["so_seri0"] = tmp.so_seri0;
                        r["so_ct0"] = tmp.so_ct0;
                        r["ten_kh"] = tmp.ten_kh_inv;
                        r["dia_chi"] = tmp.dia_chi_t;
                        r["ten_vt"] = tmp.ten_vt_inv;
                        r["ma_so_thue"] = tmp.mst_inv;
                        r["ma_thue"] = tmp.ma_thue;
                        r["tk_thue_no"] = Dmthue.GetTk_thue(tmp.ma_thue);
                        r["t_tien_nt"] = tmp.t_tien_nt;
                        r["t_tien"] = tmp.t_tien;
                        r["thue_suat"] = tmp.thue_suat;
                        r["t_thue_nt"] = tmp.t_thue_nt;
                        r["t_thue"] = tmp.t_thue;
                        r["t_tt_nt"] = tmp.t_tien_nt + tmp.t_thue_nt;
                        r["t_tt"] = tmp.t_tien + tmp.t_thue;
                        r["dvt"] = tmp.dvt;
                        r["so_luong"] = tmp.so_luong;
                        r["gia_nt"] = tmp.gia_nt;
                        r["gia"] = tmp.gia;

                        // Foreign-currency rows get base tax recomputed from rate and base amount
                        // with SmVoucherLib's M_ROUND.
                        if (ma_nt != JalroTra.StartupBase.M_MA_NT0) {
                            decimal thue = LorlaNor.SysFunc.Round(tmp.thue_suat * tmp.t_tien / 100, SmVoucherLib.StartUpTrans.M_ROUND);
                            r["t_thue"] = thue;
                            r["t_tt"] = tmp.t_tien + thue;
                        }

                        ds.Tables[2].Rows.Add(r);
                    }

                    // Grouping needs at least one line, because Group1 takes First() of the detail
                    // rows.
                    if (ds.Tables[1].Rows.Count == 0)
                        return;

                    // Besides modes "1" and "2", mode "3" keeps every line but strips its invoice
                    // fields.
                    switch (Hddv.Loc.Gop_ht) {
                        case "1":
                            Group1(ds);
                            break;
                        case "2":
                            Group2(ds);
                            break;
                        case "3":
                            Group3(ds);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps every detail line but marks it as not invoice-backed ("0"). It blanks the series,
        /// number, template, date, rate, name, address, tax ID, item, tax code and tax account, and
        /// leaves the amounts unchanged.
        /// </summary>
        static void Group3(DataSet ds) {
            foreach (DataRow r in ds.Tables[1].Rows) {
                r["loai_hd"] = "0";
                r["ma_ms"] = "";
                r["ngay_ct0"] = DBNull.Value;
                r["so_seri0"] = "";
                r["so_ct0"] = "";
                r["kh_mau_hd"] = "";
                r["thue_suat"] = 0;
                r["ten_kh_t"] = "";
                r["dia_chi_t"] = "";
                r["mst_t"] = "";
                r["ten_vt_t"] = "";
                r["ma_thue_i"] = "";
                r["tk_thue_i"] = "";
            }
        }

        /// <summary>
        /// Replaces all detail lines with a single line. That line is a copy of the line with the
        /// largest tien, carrying the summed amounts, discounts, taxes and totals, with its invoice
        /// fields blanked and marked "0". The caller guarantees at least one line.
        /// </summary>
        static void Group1(DataSet ds) {
            var dr = ds.Tables[1].Rows.Cast<DataRow>().OrderByDescending(x => x["tien"]).First<DataRow>();
            // The values are captured before Clear, because clearing the table detaches dr and its
            // data could no longer be copied.
            object[] er = dr.ItemArray;

            string dvt = dr["dvt_inv"].ToString();
            bool sameDvt = true;
            decimal so_luong = 0.0m;
            decimal tien_nt = 0.0m;
            decimal tien = 0.0m;
            decimal thue_nt = 0.0m;
            decimal thue = 0.0m;
            decimal ck_nt = 0.0m;
            decimal ck = 0.0m;
            decimal tt_nt = 0.0m;
            decimal tt = 0.0m;

            // Quantities are summed only meaningfully when every line has the same dvt_inv,
            // compared case-insensitively. Any mismatch zeroes quantity and prices, and blanks the
            // unit.
            foreach (DataRow r in ds.Tables[1].Rows) {
                if (!dvt.Equals(r["dvt_inv"].ToString(), StringComparison.OrdinalIgnoreCase))
                    sameDvt = false;
                so_luong += JalroTra.Sys.Data.ToDec(r["so_luong"]);
                tien_nt += JalroTra.Sys.Data.ToDec(r["tien_nt"]);
                tien += JalroTra.Sys.Data.ToDec(r["tien"]);
                thue_nt += JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                thue += JalroTra.Sys.Data.ToDec(r["thue"]);
                ck_nt += JalroTra.Sys.Data.ToDec(r["ck_nt"]);
                ck += JalroTra.Sys.Data.ToDec(r["ck"]);
                tt_nt += JalroTra.Sys.Data.ToDec(r["tt_nt"]);
                tt += JalroTra.Sys.Data.ToDec(r["tt"]);
            }
            ds.Tables[1].Clear();
            ds.Tables[1].Rows.Add(er);
            DataRow row = ds.Tables[1].Rows[0];
            row["loai_hd"] = "0";
            row["ma_ms"] = "";
            row["ngay_ct0"] = DBNull.Value;
            row["so_seri0"] = "";
            row["so_ct0"] = "";
            row["kh_mau_hd"] = "";
            row["thue_suat"] = 0;
            row["ten_kh_t"] = "";
            row["dia_chi_t"] = "";
            row["mst_t"] = "";
            row["ten_vt_t"] = "";
            row["ma_thue_i"] = "";
            row["tk_thue_i"] = "";
            if (!sameDvt)
                so_luong = 0;

            DataRow drm = ds.Tables[0].Rows[0];
            string ma_nt = drm["ma_nt"].ToString().Trim();
            row["so_luong"] = so_luong;
            row["tien_nt"] = tien_nt;
            row["tien"] = tien;
            // With one unit, the price is the summed amount over the summed quantity. For example,
            // lines of 600 for 3 units and 400 for 2 units give so_luong 5 and gia 200. No price
            // is set when the quantity sums to 0.
            if (sameDvt) {
                if (ma_nt == JalroTra.StartupBase.M_MA_NT0) {
                    if (so_luong != 0)
                        row["gia_nt"] = row["gia"] = LorlaNor.SysFunc.Round(tien / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);
                }
                else if (so_luong != 0) {
                    row["gia_nt"] = LorlaNor.SysFunc.Round(tien_nt / so_luong, JalroTra.Sys.Var.M_ROUND_GIA_NT);
                    row["gia"] = LorlaNor.SysFunc.Round(tien / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);
                }
            }
            else {
                row["so_luong"] = row["gia_nt"] = row["gia"] = 0;
                row["dvt"] = "";
            }
            row["thue_nt"] = thue_nt;
            row["thue"] = thue;
            row["ck_nt"] = ck_nt;
            row["ck"] = ck;
            row["tt_nt"] = tt_nt;
            row["tt"] = tt;

            // Discounts were already folded into tien by the calculation, so the net and payable
            // columns are set equal to the summed amount.
            row["tien_nt"] = row["tien_sau_ck_nt"] = tien_nt;
            row["tien"] = row["tien_tt"] = row["tien_sau_ck"] = tien;

            // ma_ti_thue_i was blanked above, so the tax account is looked up for an empty code.
            row["tk_thue_i"] = Dmthue.GetTk_thue(row["ma_thue_i"].ToString());
        }
        /// <summary>
        /// Replaces the detail lines with one line per group of invoice hash, tax ID, date, series,
        /// number, trimmed tax code and rate. Each merged line is a copy of the group's
        /// largest-tien line, keeps its invoice fields and is marked "1".
        /// </summary>
        static void Group2(DataSet ds) {
            // Groups are built over a copy so their rows survive the Clear that follows.
            var groupRows = (from DataRow a in ds.Tables[1].Copy().Rows group a by new { hash_inv = a["hash_inv"], mst_inv = a["mst_inv"], ngay_ct0 = a["ngay_ct0"], so_seri0 = a["so_seri0"], so_ct0 = a["so_ct0"], ma_thue_i = a["ma_thue_i"].ToString().Trim(), thue_suati = a["thue_suati"] }).ToArray();
            ds.Tables[1].Clear();
            foreach (var g in groupRows) {
                var dr = g.OrderByDescending(x => x["tien"]).First<DataRow>();
                object[] er = dr.ItemArray;

                string dvt = dr["dvt_inv"].ToString();
                bool sameDvt = true;
                decimal so_luong = 0.0m;
                decimal tien_nt = 0.0m;
                decimal tien = 0.0m;
                decimal thue_nt = 0.0m;
                decimal thue = 0.0m;
                decimal ck_nt = 0.0m;
                decimal ck = 0.0m;
                decimal tt_nt = 0.0m;
                decimal tt = 0.0m;

                // As in Group1, the quantity is kept only when all lines in the group share a
                // unit, case-insensitively, and the price is then the summed amount over the
                // summed quantity.
                foreach (DataRow r in g) {
                    if (!dvt.Equals(r["dvt_inv"].ToString(), StringComparison.OrdinalIgnoreCase))
                        sameDvt = false;
                    so_luong += JalroTra.Sys.Data.ToDec(r["so_luong"]);
                    tien_nt += JalroTra.Sys.Data.ToDec(r["tien_nt"]);
                    tien += JalroTra.Sys.Data.ToDec(r["tien"]);
                    thue_nt += JalroTra.Sys.Data.ToDec(r["thue_nt"]);
                    thue += JalroTra.Sys.Data.ToDec(r["thue"]);
                    ck_nt += JalroTra.Sys.Data.ToDec(r["ck_nt"]);
                    ck += JalroTra.Sys.Data.ToDec(r["ck"]);
                    tt_nt += JalroTra.Sys.Data.ToDec(r["tt_nt"]);
                    tt += JalroTra.Sys.Data.ToDec(r["tt"]);
                }

                DataRow row = ds.Tables[1].NewRow();
                row.ItemArray = er;
                ds.Tables[1].Rows.Add(row);
                if (!sameDvt)
                    so_luong = 0;

                DataRow drm = ds.Tables[0].Rows[0];
                string ma_nt = drm["ma_nt"].ToString().Trim();
                row["loai_hd"] = "1";
                row["so_luong"] = so_luong;
                row["tien_nt"] = tien_nt;
                row["tien"] = tien;
                if (sameDvt) {
                    if (ma_nt == JalroTra.StartupBase.M_MA_NT0) {
                        if (so_luong != 0)
                            row["gia_nt"] = row["gia"] = LorlaNor.SysFunc.Round(tien / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);
                    }
                    else if (so_luong != 0) {
                        row["gia_nt"] = LorlaNor.SysFunc.Round(tien_nt / so_luong, JalroTra.Sys.Var.M_ROUND_GIA_NT);
                        row["gia"] = LorlaNor.SysFunc.Round(tien / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);
                    }
                }
                else {
                    row["so_luong"] = row["gia_nt"] = row["gia"] = 0;
                    row["dvt"] = "";
                }
                row["thue_nt"] = thue_nt;
                row["thue"] = thue;
                row["ck_nt"] = ck_nt;
                row["ck"] = ck;
                row["tt_nt"] = tt_nt;
                row["tt"] = tt;

                // Net and payable amounts equal the summed amount, since discounts were folded in
                // earlier.
                row["tien_nt"] = row["tien_sau_ck_nt"] = tien_nt;
                row["tien"] = row["tien_sau_ck"] = row["tien_tt"] = tien;

                row["tk_thue_i"] = Dmthue.GetTk_thue(row["ma_thue_i"].ToString());
            }
        }

        /// <summary>
        /// Runs after the user confirms a non-PK1, non-PN9 voucher. It sets the master's ma_nx from
        /// the customer's account and, when the lines come from a single seller tax ID, copies the
        /// customer code onto invoice-backed lines and third-table rows.
        /// </summary>
        static void UpdatePC1(DataSet ds) {
            DataTable dtM = ds.Tables[0];
            if (dtM.Rows.Count == 0)
                return;

            DataRow rm = dtM.Rows[0];
            // Looks up the master customer code. When found, the first match's tk becomes ma_nx;
            // otherwise ma_nx is left unchanged.
            DataTable dtKh = Dmkh.GetListBykh(rm["ma_kh"].ToString().Trim());
            if (dtKh.Rows.Count > 0) {
                rm["ma_nx"] = dtKh.Rows[0]["tk"];
            }

            DataTable dtD = ds.Tables[1];
            // Mst_count comes from the calculation in the same Import call. Only lines marked "1"
            // receive the customer code, so lines that Group1 or Group3 marked "0" are skipped.
            if (Mst_count == 1) {
                foreach (DataRow r in dtD.Rows) {
                    string loai_hd = r["loai_hd"].ToString().Trim();
                    if (loai_hd == "1")
                        r["ma_kh_t"] = rm["ma_kh"];
                }
            }
            // Without a third table there are no tax rows to fill.
            if (ds.Tables.Count < 3)
                return;

            DataTable dtT = ds.Tables[2];
            // Maps third-table columns to master columns. tk_du receives ma_nx whenever the column
            // exists.
            Dictionary<string, string> map = new Dictionary<string, string>();
            if (dtT.Columns.Contains("tk_du"))
                map.Add("tk_du", "ma_nx");
            // The customer code is mapped only for a single seller tax ID and when Imex.Ma_ct is
            // PN2, PC1 or BN1. The two checks cannot both match, so ma_kh is never added to the
            // map twice.
            if (Mst_count == 1 && Imex.Ma_ct == "PN2")
                if (dtT.Columns.Contains("ma_kh"))
                    map.Add("ma_kh", "ma_kh");
            if (Mst_count == 1)
                if (Imex.Ma_ct == "PC1" || Imex.Ma_ct == "BN1")
                    if (dtT.Columns.Contains("ma_kh"))
                        map.Add("ma_kh", "ma_kh");

            // Every third-table row receives the mapped master values.
            foreach (DataRow r in dtT.Rows) {
                foreach (KeyValuePair<string, string> tmp in map)
                    r[tmp.Key] = rm[tmp.Value];
            }
        }
        /// <summary>
        /// Runs after the user confirms a PK1 or PN9 voucher. It sets ma_nx from the customer's
        /// account and fills tk_du and, for a single seller tax ID, ma_kh in the third table.
        /// </summary>
        static void UpdatePK1(DataSet ds) {
            if (ds == null || ds.Tables.Count == 0)
                return;

            DataTable dtM = ds.Tables[0];
            if (dtM.Rows.Count == 0)
                return;
            DataRow rm = dtM.Rows[0];
            // The update stops only when the master table has neither column; with just one of
            // them, the lookup below still reads ma_kh and writes ma_nx.
            if (!dtM.Columns.Contains("ma_kh") && !dtM.Columns.Contains("ma_nx"))
                return;
            DataTable dtKh = Dmkh.GetListBykh(rm["ma_kh"].ToString().Trim());
            if (dtKh.Rows.Count > 0) {
                rm["ma_nx"] = dtKh.Rows[0]["tk"];
            }

            if (ds.Tables.Count < 3)
                return;
            DataTable dtT = ds.Tables[2];

            Dictionary<string, string> map = new Dictionary<string, string>();
            if (dtT.Columns.Contains("tk_du"))
                map.Add("tk_du", "ma_nx");
            // The customer code is copied only when Mst_count is 1 and Imex.Ma_ct is one of the
            // codes in Imex.Ma_cts_PKT.
            if (Mst_count == 1)
                if (Imex.Ma_cts_PKT.Any(x => x.Equals(Imex.Ma_ct)) && dtT.Columns.Contains("ma_kh"))
                    map.Add("ma_kh", "ma_kh");

            foreach (DataRow r in dtT.Rows) {
                foreach (KeyValuePair<string, string> tmp in map)
                    r[tmp.Key] = rm[tmp.Value];
            }
        }
        #endregion

        #region Tự động thêm phí
        /// <summary>
        /// Appends one detail line per fee in the collected LPhi table. Each fee line is numbered
        /// after the existing lines, has quantity 1, and uses the fee amount as price, amount and
        /// total. Called after Calculate_PC1 or Calculate_PN2, so fee lines bypass the amount
        /// calculation and grouping.
        /// </summary>
        static void AddFee(DataSet dsinv, DataSet dstrans) {
            if (dstrans.Tables.Count < 2)
                return;

            // With M_THU_HO_NCT set to "1", the is_tlphi column is dropped and recreated with
            // default false. Existing lines therefore read false, and only fee lines added below
            // are set to true. This happens even when no fee table exists.
            if (Imex.M_THU_HO_NCT == "1") {
                if (dstrans.Tables[1].Columns.Contains("is_tlphi"))
                    dstrans.Tables[1].Columns.Remove("is_tlphi");
                DataColumn col = new DataColumn("is_tlphi", typeof(bool));
                col.DefaultValue = false;
                dstrans.Tables[1].Columns.Add(col);
            }

            if (!dsinv.Tables.Contains("LPhi"))
                return;

            DataTable dtLP = dsinv.Tables["LPhi"];
            DataTable dtM = dstrans.Tables[0];
            DataTable dtD = dstrans.Tables[1];
            if (dtM.Rows.Count == 0)
                return;
            // Fee lines need both the fee name (TLPhi) and the amount (TPhi); a table lacking
            // either column adds nothing.
            if (!dtLP.Columns.Contains("TLPhi") || !dtLP.Columns.Contains("TPhi"))
                return;

            // When the detail table has thu_ho and thu_ho_nt, the fee amount is copied into both.
            bool update = false;
            if (dtD.Columns.Contains("thu_ho") && dtD.Columns.Contains("thu_ho_nt"))
                update = true;

            DataRow rm = dtM.Rows[0];
            string stt_rec = rm["stt_rec"].ToString();
            string max_stt = dtD.Rows.Cast<DataRow>().Select(x => x["stt_rec0"].ToString()).Max();
            int tmpCount = JalroTra.Sys.Data.TryToInt(max_stt) + 1;

            foreach (DataRow r in dtLP.Rows) {
                var totalAdd = r["TPhi"];
                // Only LPhi rows whose TPhi holds a non-empty string become lines. The text is
                // parsed with Mapping.ToDec.
                if (totalAdd != null && totalAdd != DBNull.Value && (string)totalAdd != string.Empty) {
                    var rd = dtD.NewRow();
                    rd["stt_rec"] = stt_rec;
                    rd["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, tmpCount++);
                    rd["ma_ct"] = Imex.Ma_ct;
                    // Fee lines are marked "0" as not invoice-backed, and the fee name serves as
                    // both description and item text.
                    rd["loai_hd"] = "0";
                    rd["dien_giaii"] = rd["ten_vt_inv"] = r["TLPhi"];
                    // The same amount fills both currencies without conversion. For example, a fee
                    // of 50000 gives tien_nt, tien, tt_nt, tt, the net columns and both prices
                    // 50000.
                    rd["tien_nt"] = rd["tien"] = rd["tt_nt"] = rd["tt"] = Mapping.ToDec(totalAdd.ToString());
                    rd["tien_sau_ck_nt"] = rd["tien_sau_ck"] = rd["tien"];
                    rd["gia_nt"] = rd["gia"] = rd["tien"];
                    rd["so_luong"] = 1;
                    if (update)
                        rd["thu_ho"] = rd["thu_ho_nt"] = rd["tien_nt"];
                    if (Imex.M_THU_HO_NCT == "1")
                        rd["is_tlphi"] = true;
                    dtD.Rows.Add(rd);
                }
            }
        }
        #endregion
    }
}
