/*
 * Imports one or more purchase invoices, given as XML file paths or as invoice ids read through a
 * stored procedure, into an empty copy of a voucher DataSet of master, detail and optional tax
 * tables. Each source is mapped into a per-invoice clone, stamped with its invoice hash and header
 * fields, and merged into the result. Calculate then converts amounts to the base currency,
 * reconciles header and line totals and builds the tax rows. After the merged masters are
 * collapsed into one row and the user confirms a dialog, UpdateKH copies customer data and
 * discounts are folded into amounts and prices. The static Mst_count links these steps: Calculate
 * sets it, and the later steps read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using JalroTra;
using static JalroTra.Sys;
using LorlaNor;
using SmVoucherLib;

namespace TordaZo
{
    /// <summary>
    /// Stateless apart from Mst_count, so one import's supplier count stays visible until the next
    /// Calculate replaces it.
    /// </summary>
    public class ImexVT
    {
        /// <summary>
        /// Three voucher codes split from a semicolon list.
        /// </summary>
        static string[] mau_co_ck = "PNA;PNB;PNG".Split(';');

        /// <summary>
        /// Number of distinct mst_inv values among detail rows, set at the end of Calculate; Import
        /// and UpdateKH read it only after that call.
        /// </summary>
        internal static int Mst_count = 0;

        /// <summary>
        /// Returns a new DataSet holding the imported invoices, or null when input is missing or
        /// invalid, a check or message fails, or the dialog is not confirmed. A filename that is
        /// not an existing file is used as an invoice id for the database.
        /// </summary>
        public static DataSet Import(string stt_rec, string ma_ct, DataSet ds, string[] filenames)
        {
            // Needs at least the master and detail tables.
            if (ds == null || ds.Tables.Count < 2) return null;
            if (filenames == null || filenames.Length == 0) return null;
            // HTML files are dropped; if only HTML files were given, nothing is imported.
            string[] filterdfname = filenames.Where(x => Path.GetExtension(x.ToLower()) != ".html").ToArray();
            if (filterdfname.Length == 0) return null;

            DataSet dsfee = new DataSet();

            // AddColumn changes the caller's schema before the clone, so the clone starts with the
            // helper columns and no rows.
            AddColumn(ds);
            ds = ds.Clone();
            // Without primary keys, DataTable.Merge appends rows instead of matching them by key,
            // so invoices with equal key values do not overwrite one another.
            ds.Tables[0].PrimaryKey = null;
            ds.Tables[1].PrimaryKey = null;
            if (ds.Tables.Count > 2)
                ds.Tables[2].PrimaryKey = null;

            //DECLARE detector inv_check module
            Detector detector = new Detector(ds);

            // Hashes are taken from the filtered names, and the duplicate check runs before any
            // invoice is read.
            string[] hashfiles = filterdfname.Select(x => Ult.GetInvHash(x)).ToArray();
            //check inv duplicate
            if (!detector.CheckHash(hashfiles))
                return null;

            foreach (string id in filterdfname)
            {
                // Each invoice is mapped into its own empty clone first, so Rows[0] below is
                // always that invoice's header.
                DataSet tmp = ds.Clone();

                if (File.Exists(id))
                {
                    DataSet read = Ult.ReadXml(id);

                    // One unreadable file aborts the whole import, including invoices already
                    // merged.
                    if (read == null) return null;

                    Mapping map = new Mapping(stt_rec, ma_ct, read, tmp);
                    map.Map();

                    // Mapping produced no header row for this file.
                    if (tmp.Tables[0].Rows.Count == 0)
                    {
                        Ult.Msg.Show(21, "Dữ liệu mẫu không hợp lệ!");
                        return null;
                    }

                    // Fee tables from every file are gathered in dsfee. The first is copied with
                    // its schema, and later ones merge into it and drop any extra columns.
                    if (read.Tables.Contains("LPhi"))
                    {
                        if (dsfee.Tables.Count == 0)
                            dsfee.Tables.Add(read.Tables["LPhi"].Copy());
                        else
                            dsfee.Tables["LPhi"].Merge(read.Tables["LPhi"], true, MissingSchemaAction.Ignore);
                    }
                }
                else
                {
                    // The voucher code passed to the procedure is Imex.Ma_ct, not the ma_ct
                    // argument.
                    SqlCommand cmd = new SqlCommand("EXEC [Hddv_GetImexData] @Id_hd, @Ma_ct");
                    cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Imex.Ma_ct;
                    DataSet web = Sql.ExcuteReader(cmd);

                    // Requires a header table with rows and a detail table.
                    if (web == null || web.Tables.Count < 2 || web.Tables[0].Rows.Count == 0) return null;

                    // These untyped columns are added so the rows can carry the import's keys. The
                    // default Merge below adds any columns tmp lacks.
                    web.Tables[0].Columns.Add("stt_rec");
                    web.Tables[0].Columns.Add("ma_ct");
                    web.Tables[1].Columns.Add("stt_rec");
                    web.Tables[1].Columns.Add("stt_rec0");
                    web.Tables[1].Columns.Add("ma_ct");

                    foreach (DataRow row in web.Tables[0].Rows)
                    {
                        row["stt_rec"] = stt_rec;
                        row["ma_ct"] = Imex.Ma_ct;
                    }

                    foreach (DataRow row in web.Tables[1].Rows)
                    {
                        row["stt_rec"] = stt_rec;
                        // Every detail line from this source gets stt_rec0 equal to stt_rec.
                        row["stt_rec0"] = stt_rec;
                        row["ma_ct"] = Imex.Ma_ct;
                    }

                    tmp.Tables[0].Merge(web.Tables[0]);
                    tmp.Tables[1].Merge(web.Tables[1]);
                }

                // Same hash function as the duplicate check, so the values match those already
                // checked.
                string hash_inv = Ult.GetInvHash(id);

                //Update Tbl1
                DataRow rw1 = tmp.Tables[0].Rows[0];
                // hash_inv is the key that Calculate later uses to group master and detail rows
                // per invoice.
                rw1["hash_inv"] = hash_inv;

                //Update bang detail
                foreach (DataRow rw2 in tmp.Tables[1].Rows)
                {
                    // Header fields are copied onto each line because Calculate groups detail rows
                    // by them to build tax rows, and it also needs hash_inv to match lines to
                    // their header.
                    rw2["hash_inv"] = hash_inv;
                    rw2["mst_inv"] = rw1["mst_inv"];
                    rw2["ten_kh_inv"] = rw1["ten_kh_inv"];
                    rw2["dia_chi_t"] = rw1["dia_chi"];
                    rw2["kh_mau_hd"] = rw1["kh_mau_hd"];
                    rw2["ngay_ct0"] = rw1["ngay_ct0"];
                    rw2["so_seri0"] = rw1["so_seri0"];
                    rw2["so_ct0"] = rw1["so_ct0"];
                }

                foreach (DataTable dtt in tmp.Tables)
                {
                    // tmp is a clone of ds, so table names match. Columns in tmp that ds lacks are
                    // ignored.
                    DataTable dt = ds.Tables[dtt.TableName];
                    dt.Merge(dtt, true, MissingSchemaAction.Ignore);
                }
            }

            DataTable table = ds.Tables[0];
            // Nothing was merged.
            if (table.Rows.Count == 0) return null;

            if (Imex.Ma_ct != "PNC")
            {
                // One master row exists per invoice. Apart from voucher code PNC, all invoices
                // must share one supplier tax code.
                if (table.Rows.Cast<DataRow>().Select(x => x["mst_inv"].ToString()).Distinct().Count() > 1)
                {
                    Ult.Msg.Show(33, "Không thể import hóa đơn của 2 nhà cung cấp khác nhau!");
                    return null;
                }
            }

            // The second detector check runs on the merged data, before amounts are recalculated.
            if (!detector.CheckInvoice())
                return null;

            // Must run before the totals below, because it converts master amounts to the base
            // currency and sets Mst_count.
            Calculate(ds);

            // Totals are grouped by stt_rec, and only the first group (sums[0]) is written back.
            // For example, two invoices sharing one stt_rec with t_tien0 of 100 and 250 give a
            // master t_tien0 of 350.
            var sums = table.Rows.Cast<DataRow>().GroupBy(x => x["stt_rec"]).Select(g => new
            {
                t_tien0 = g.Sum(s => Data.ToDec(s["t_tien0"])),
                t_thue = g.Sum(s => Data.ToDec(s["t_thue"])),
                t_ck = g.Sum(s => Data.ToDec(s["t_ck"])),
                t_tt = g.Sum(s => Data.ToDec(s["t_tt"]))
            }).ToArray();

            //Gop cac dong master thanh mot dong
            while (table.Rows.Count > 1)
                table.Rows.RemoveAt(table.Rows.Count - 1);

            // The first row survives the trim, with the totals of all merged invoices.
            DataRow master = table.Rows[0];
            master["t_tien0"] = sums[0].t_tien0;
            master["t_thue"] = sums[0].t_thue;
            master["t_ck"] = sums[0].t_ck;
            master["t_tt"] = sums[0].t_tt;

            DataTable detail = ds.Tables[1];
            // The flag is computed from the detail lines only when the master schema has the
            // column.
            if (table.Columns.Contains("sua_tien"))
                master["sua_tien"] = Detector.CheckSuatien(detail);

            if (Imex.Ma_ct == "PNC")
            {
                // For PNC, the invoice item name becomes both the item name and the description,
                // and the invoice unit becomes the unit, before the dialog shows them.
                detector.DetectDV();
                foreach (DataRow rw in detail.Rows)
                {
                    rw["ten_vt"] = rw["dien_giaii"] = rw["ten_vt_inv"];
                    rw["dvt"] = rw["dvt_inv"];
                }

                // Invoices from more than one supplier leave the master without a single customer,
                // so its customer fields are blanked.
                if (Mst_count > 1)
                {
                    table.DefaultView[0]["ma_kh"] = "";
                    table.DefaultView[0]["ten_kh_inv"] = "";
                    table.DefaultView[0]["ten_kh"] = "";
                    table.DefaultView[0]["ten_kh2"] = "";
                }

                // Fee lines are added before the dialog so the user sees them. They are added
                // after Calculate, so they are not part of the tax rows.
                AddFee(dsfee, ds);

                // Any result other than true, including a closed window, cancels the import.
                bool? result = new FrmInvDV() { DataSource = ds }.ShowDialog();
                if (result != true) return null;

                //Cap nhat ten_vt cua bang thue theo dien giai
                foreach (DataRow rw in detail.Rows)
                {
                    // The description the user may have edited in the dialog is copied to the tax
                    // rows. Calculate gave each tax row the stt_rec0 of the first detail line in
                    // its group.
                    string dien_giai = rw["dien_giaii"].ToString().Trim();
                    if (dien_giai == "") continue;

                    string stt_rec0 = rw["stt_rec0"].ToString();
                    foreach (DataRow rw3 in ds.Tables[2].Rows)
                    {
                        if (rw3["stt_rec0"].ToString() == stt_rec0)
                            rw3["ten_vt"] = dien_giai;
                    }
                }
            }
            else
            {
                // On this path fees are added before the detection step rather than after it.
                AddFee(dsfee, ds);
                detector.DetectVT();

                bool? result = new FrmInvVT() { DataSource = ds }.ShowDialog();
                if (result != true) return null;
            }

            // Runs after the dialog so it uses the customer code the user settled on, and after
            // Calculate because it reads Mst_count.
            UpdateKH(ds);

            //Dua chiet khau vao tien va gia
            if (ds.Tables.Count > 1)
            {
                // Lines with a discount are restated as net. The amount becomes the after-discount
                // amount, the discount is zeroed, and the price is derived from the amount.
                foreach (DataRow rw in ds.Tables[1].Rows)
                {
                    decimal ck = Data.ToDec(rw["ck"]);
                    // Lines with no discount keep the amounts and prices Calculate set.
                    if (ck == 0) continue;

                    rw["tien_nt0"] = rw["tien_sau_ck_nt"];
                    rw["tien0"] = rw["tien_sau_ck"];
                    rw["ck_nt"] = rw["ck"] = 0;

                    decimal so_luong = Data.ToDec(rw["so_luong"]);
                    decimal tien0 = Data.ToDec(rw["tien0"]);
                    // A zero quantity keeps the old prices, but the amount and discount changes
                    // above have already been applied.
                    if (so_luong == 0) continue;

                    // Example: so_luong 4 and tien_sau_ck 1000 give gia0 250, rounded to
                    // M_ROUND_GIA. The foreign and base price columns all receive this value,
                    // computed from tien0.
                    rw["gia_nt0"] = rw["gia0"] = SysFunc.Round(tien0 / so_luong, StartUpTrans.M_ROUND_GIA);
                    rw["gia_sau_ck_nt"] = rw["gia_sau_ck"] = rw["gia0"];
                    rw["gia_nt"] = rw["gia"] = rw["gia0"];
                }
            }

            return ds;
        }

        /// <summary>
        /// Tạo cột phụ để xử lý dữ liệu
        /// </summary>
        /// <param name="ds"></param>
        static void AddColumn(DataSet ds)
        {
            // Adds any missing helper columns to the master, detail and optional third tables, and
            // leaves existing columns as they are. Columns added without a type hold strings.
            DataTable table = ds.Tables[0];
            DataTable tbl = ds.Tables[1];
            DataTable tbt = null;

            if (!table.Columns.Contains("ten_kh_inv")) table.Columns.Add("ten_kh_inv");
            if (!table.Columns.Contains("ma_nx")) table.Columns.Add("ma_nx");
            if (!table.Columns.Contains("mst_inv")) table.Columns.Add("mst_inv");
            if (!table.Columns.Contains("hash_inv")) table.Columns.Add("hash_inv");
            if (!table.Columns.Contains("t_ck_nt")) table.Columns.Add("t_ck_nt", typeof(decimal));
            if (!table.Columns.Contains("t_ck")) table.Columns.Add("t_ck", typeof(decimal));
            if (!table.Columns.Contains("t_tien0")) table.Columns.Add("t_tien0", typeof(decimal));
            if (!table.Columns.Contains("t_tien_nt0")) table.Columns.Add("t_tien_nt0", typeof(decimal));
            if (!table.Columns.Contains("kh_mau_hd")) table.Columns.Add("kh_mau_hd");

            if (!tbl.Columns.Contains("mst_inv")) tbl.Columns.Add("mst_inv");
            if (!tbl.Columns.Contains("ten_kh_inv")) tbl.Columns.Add("ten_kh_inv");
            if (!tbl.Columns.Contains("dia_chi_t")) tbl.Columns.Add("dia_chi_t");
            if (!tbl.Columns.Contains("dien_giaii")) tbl.Columns.Add("dien_giaii");
            if (!tbl.Columns.Contains("ma_vt_inv")) tbl.Columns.Add("ma_vt_inv");
            if (!tbl.Columns.Contains("ten_vt_inv")) tbl.Columns.Add("ten_vt_inv");
            if (!tbl.Columns.Contains("dvt_inv")) tbl.Columns.Add("dvt_inv");
            if (!tbl.Columns.Contains("vt_ton_kho")) tbl.Columns.Add("vt_ton_kho");
            if (!tbl.Columns.Contains("loai_vt")) tbl.Columns.Add("loai_vt");
            if (!tbl.Columns.Contains("sua_tk_vt")) tbl.Columns.Add("sua_tk_vt", typeof(int));
            if (!tbl.Columns.Contains("dmvt_dvt")) tbl.Columns.Add("dmvt_dvt");
            if (!tbl.Columns.Contains("tchat")) tbl.Columns.Add("tchat");
            if (!tbl.Columns.Contains("ma_thue_i")) tbl.Columns.Add("ma_thue_i");
            if (!tbl.Columns.Contains("tt_nt")) tbl.Columns.Add("tt_nt", typeof(decimal));
            if (!tbl.Columns.Contains("tt")) tbl.Columns.Add("tt", typeof(decimal));
            if (!tbl.Columns.Contains("thue_suati")) tbl.Columns.Add("thue_suati", typeof(decimal));
            if (!tbl.Columns.Contains("tien0")) tbl.Columns.Add("tien0", typeof(decimal));
            if (!tbl.Columns.Contains("gia0")) tbl.Columns.Add("gia0", typeof(decimal));
            if (!tbl.Columns.Contains("gia_nt0")) tbl.Columns.Add("gia_nt0", typeof(decimal));
            if (!tbl.Columns.Contains("gia")) tbl.Columns.Add("gia", typeof(decimal));
            if (!tbl.Columns.Contains("gia_nt")) tbl.Columns.Add("gia_nt", typeof(decimal));
            if (!tbl.Columns.Contains("tl_ck")) tbl.Columns.Add("tl_ck", typeof(decimal));
            if (!tbl.Columns.Contains("ck_nt")) tbl.Columns.Add("ck_nt", typeof(decimal));
            if (!tbl.Columns.Contains("ck")) tbl.Columns.Add("ck", typeof(decimal));
            if (!tbl.Columns.Contains("gia_sau_ck_nt")) tbl.Columns.Add("gia_sau_ck_nt", typeof(decimal));
            if (!tbl.Columns.Contains("gia_sau_ck")) tbl.Columns.Add("gia_sau_ck", typeof(decimal));
            if (!tbl.Columns.Contains("tien_sau_ck_nt")) tbl.Columns.Add("tien_sau_ck_nt", typeof(decimal));
            if (!tbl.Columns.Contains("tien_sau_ck")) tbl.Columns.Add("tien_sau_ck", typeof(decimal));
            if (!tbl.Columns.Contains("tien_truoc_ck")) tbl.Columns.Add("tien_truoc_ck", typeof(decimal));
            if (!tbl.Columns.Contains("gia_ton")) tbl.Columns.Add("gia_ton", typeof(decimal));
            if (!tbl.Columns.Contains("hash_inv")) tbl.Columns.Add("hash_inv");
            if (!tbl.Columns.Contains("ngay_ct0")) tbl.Columns.Add("ngay_ct0", typeof(DateTime));
            if (!tbl.Columns.Contains("kh_mau_hd")) tbl.Columns.Add("kh_mau_hd");
            if (!tbl.Columns.Contains("so_seri0")) tbl.Columns.Add("so_seri0");
            if (!tbl.Columns.Contains("so_ct0")) tbl.Columns.Add("so_ct0");
            // tk_nvl is added only for voucher code PNG.
            if (!tbl.Columns.Contains("tk_nvl") && Imex.Ma_ct == "PNG") tbl.Columns.Add("tk_nvl");

            if (ds.Tables.Count > 2)
            {
                tbt = ds.Tables[2];

                // Only the third table, when it exists, gets these total columns.
                if (!tbt.Columns.Contains("t_tt")) tbt.Columns.Add("t_tt", typeof(decimal));
                if (!tbt.Columns.Contains("t_tt_nt")) tbt.Columns.Add("t_tt_nt", typeof(decimal));
            }
        }

        /// <summary>
        /// Tính lại số tiền, kiểm tra số liệu, xóa nhóm không hợp lệ
        /// </summary>
        /// <param name="ds"></param>
        static void Calculate(DataSet ds)
        {
            // Converts master and detail amounts into document-currency (_nt) and base-currency
            // columns, removes discount lines, reconciles each invoice's line totals with its
            // header, and appends one tax row per invoice and tax rate group to Tables[2], which
            // must exist when detail rows remain.
            DataTable table = ds.Tables[0];
            DataTable detail = ds.Tables[1];

            if (table.Rows.Count == 0) return;

            // Currency and rate come from the first master row and apply to every row.
            DataRow row = table.Rows[0];

            string mst_inv = row["mst_inv"].ToString().Trim();
            row["ma_so_thue"] = mst_inv;

            string clpma_nt = row["ma_nt"].ToString().Trim();
            // The rate as read is kept in ty_giaf. ty_gia then receives the rate from Dmnt.GetRate
            // for the currency, which is the value used in every conversion below.
            row["ty_giaf"] = row["ty_gia"];
            decimal ty_gia = Data.ToDec(row["ty_gia"]);
            decimal ty_giaf = Data.Dmnt.GetRate(clpma_nt, ty_gia);
            row["ty_gia"] = ty_giaf;
            // Decimal places for recomputing an amount from quantity times price: M_ROUND for the
            // base currency, M_ROUND_NT otherwise.
            int clpffields = (clpma_nt == StartupBase.M_MA_NT0 ? Var.M_ROUND : Var.M_ROUND_NT);

            foreach (DataRow rw in table.Rows)
            {
                //Update ngay_lct
                rw["ngay_ct"] = rw["ngay_lct"] = rw["ngay_ct0"];

                // Before this loop the master amounts are still in the invoice's own currency.
                decimal t_tien0 = Data.ToDec(rw["t_tien0"]);
                decimal t_thue = Data.ToDec(rw["t_thue"]);
                decimal t_ck = Data.ToDec(rw["t_ck"]);

                // Foreign currency: the invoice values move to the _nt columns and the base
                // columns get value times rate. For example, t_tien0 100 at rate 23000 gives
                // t_tien_nt0 100 and t_tien0 2,300,000.
                if (clpma_nt != StartupBase.M_MA_NT0)
                {
                    rw["t_tien_nt0"] = rw["t_tien0"];
                    rw["t_thue_nt"] = rw["t_thue"];
                    rw["t_ck_nt"] = rw["t_ck"];
                    rw["t_tien0"] = SysFunc.Round(t_tien0 * ty_giaf, Var.M_ROUND);
                    rw["t_thue"] = SysFunc.Round(t_thue * ty_giaf, Var.M_ROUND);
                    rw["t_ck"] = SysFunc.Round(t_ck * ty_giaf, Var.M_ROUND);
                }
                else
                {
                    // Base currency: both columns get the same rounded value.
                    rw["t_tien_nt0"] = rw["t_tien0"] = SysFunc.Round(t_tien0, Var.M_ROUND);
                    rw["t_thue_nt"] = rw["t_thue"] = SysFunc.Round(t_thue, Var.M_ROUND);
                    rw["t_ck_nt"] = rw["t_ck"] = SysFunc.Round(t_ck, Var.M_ROUND);
                }
            }

            // With no detail rows, no tax rows are created.
            if (detail.Rows.Count == 0) return;

            // Lines with tchat 3, or tchat 4 with a nonzero amount, are treated as discount lines.
            // Their amounts feed the master's discount columns.
            DataRow[] ck_rows = detail.Rows.Cast<DataRow>().Where(x =>
            {
                string tchat_t = x["tchat"].ToString().Trim();
                if (tchat_t == "3" || (tchat_t == "4" && Data.ToDec(x["tien0"]) != 0))
                    return true;
                return false;
            }).ToArray();

            //Cap nhat tien chiet khau cho tung hoa don
            DataTable query_update = DataTableEx.CopySelectedColumns(detail, ck_rows,
                new Dictionary<string, string>() {
                    {"tien0", "t_ck"},{"tien_nt0", "t_ck_nt"}
                },
                new string[] { "hash_inv", "tien0", "tien_nt0" });
            // The discount amounts are written into each master row's t_ck and t_ck_nt by matching
            // hash_inv.
            DataTableEx.UpdateColumnsByKey(table, query_update, "hash_inv", new Dictionary<string, string>() { { "t_ck", "t_ck" }, { "t_ck_nt", "t_ck_nt" } });

            //Xoa dong chiet khau
            var row_removes = new HashSet<DataRow>(ck_rows.Concat(
                detail.Rows.Cast<DataRow>().Where(x =>
                {
                    string tchat_t = x["tchat"].ToString().Trim();
                    // Also removes tchat 4 lines with a zero amount when the setting
                    // M_IMEX_HDDV_TCHAT4 is "0". The HashSet lists a row found by both queries
                    // only once.
                    return tchat_t == "4" && (Data.ToDec(x["tien0"]) != 0 || Var["M_IMEX_HDDV_TCHAT4"].ToString() == "0");
                })));
            foreach (DataRow row_remove in row_removes)
            {
                row_remove.Delete();
            }
            // AcceptChanges removes the deleted rows for good. Reading a field of a row still
            // marked Deleted throws, and the loops below read every row.
            detail.AcceptChanges();

            //Update ck neu ap dung cho dong dv hoac khuyen mai
            Ult.Pb.Ck(ds);
            Ult.Pb.Thue(ds);

            // Each line is normalised and split into document-currency and base-currency values.
            foreach (DataRow rw in detail.Rows)
            {
                //kiem tra so lieu
                decimal soluong = Data.ToDec(rw["so_luong"]);
                decimal gia0 = Data.ToDec(rw["gia0"]);
                decimal t_tien0 = Data.ToDec(rw["tien0"]);
                decimal t_thue = Data.ToDec(rw["thue"]);
                decimal thuesuat = Data.ToDec(rw["thue_suati"]);
                decimal t_ck = Data.ToDec(rw["ck"]);

                // Only base-currency lines are rounded here. Foreign lines keep full precision
                // until they are converted.
                if (clpma_nt == StartupBase.M_MA_NT0)
                {
                    rw["tien0"] = t_tien0 = SysFunc.Round(t_tien0, Var.M_ROUND);
                    rw["thue"] = t_thue = SysFunc.Round(t_thue, Var.M_ROUND);
                    rw["ck"] = t_ck = SysFunc.Round(t_ck, Var.M_ROUND);
                }
                
                //check lai tien0 neu co chiet khau
                if (t_ck != 0)
                {
                    // If the stored pre-discount amount is zero, it is rebuilt from quantity times
                    // price. If it minus the discount does not equal the amount, both are reset to
                    // quantity times price.
                    decimal clptien_truoc_ck = Data.ToDec(rw["tien_truoc_ck"]);//SoLieu
                    if (soluong != 0 && gia0 != 0)
                    {
                        if (clptien_truoc_ck == 0)
                        {
                            clptien_truoc_ck = SysFunc.Round(soluong * gia0, clpffields);
                        }
                        else if (clptien_truoc_ck - t_ck != t_tien0)
                        {
                            rw["tien0"] = clptien_truoc_ck = t_tien0 = SysFunc.Round(soluong * gia0, clpffields);
                        }
                    }
                    //check tien0
                    if (clptien_truoc_ck - t_ck == t_tien0)
                    {
                        rw["tien0"] = t_tien0 = clptien_truoc_ck;
                    }
                }

                //check thue
                if (thuesuat < 0)
                {
                    // A negative tax rate means no tax, and the rate is stored as 0.
                    t_thue = 0;
                    rw["thue_suati"] = 0;
                }
                else if (t_thue == 0 && thuesuat != 0)
                {
                    // Missing tax is derived from the net amount. Continuing the example, (100 -
                    // 10) × 10 / 100 = 9.
                    t_thue = (t_tien0 - t_ck) * thuesuat / 100;
                }

                if (t_ck != 0 && soluong != 0)
                {
                    // With a discount, the price becomes the net unit price. In the example, (100
                    // - 10) / 2 = 45.
                    gia0 = SysFunc.Round((t_tien0 - t_ck) / soluong, StartUpTrans.M_ROUND_GIA);
                }

                // The clp values and tien1old keep the document-currency figures. The unprefixed
                // variables become base-currency figures.
                decimal tien1 = t_tien0 - t_ck;
                decimal tien1old = tien1;
                decimal clpgia0 = gia0;
                decimal clpt_tien0 = t_tien0;
                decimal clpt_thue = t_thue;
                decimal clpt_ck = t_ck;

                //Quy doi so lieu theo ty gia
                if (clpma_nt == StartupBase.M_MA_NT0)
                {
                    clpt_thue = t_thue = SysFunc.Round(t_thue, Var.M_ROUND);
                }
                else
                {
                    // Each part is converted on its own, and the net is recomputed from the
                    // converted amount and discount rather than by converting tien1old.
                    clpt_thue = SysFunc.Round(t_thue, Var.M_ROUND_NT);
                    t_tien0 = SysFunc.Round(clpt_tien0 * ty_giaf, Var.M_ROUND);
                    t_thue = SysFunc.Round(clpt_thue * ty_giaf, Var.M_ROUND);

                    gia0 = SysFunc.Round(clpgia0 * ty_giaf, Var.M_ROUND);// gia
                    t_ck = SysFunc.Round(clpt_ck * ty_giaf, Var.M_ROUND);// ck
                    tien1 = t_tien0 - t_ck;
                }

                // The _nt columns receive document-currency values, the plain columns
                // base-currency values, and tt is net plus tax in each.
                rw["tien_nt"] = rw["tien_nt0"] = clpt_tien0;
                rw["tien_sau_ck_nt"] = tien1old;
                rw["thue_nt"] = clpt_thue;
                rw["ck_nt"] = clpt_ck;
                rw["gia_nt"] = rw["gia_nt0"] = rw["gia_sau_ck_nt"] = clpgia0;
                rw["tt_nt"] = tien1old + clpt_thue;

                rw["tien"] = rw["tien0"] = t_tien0;
                rw["tien_sau_ck"] = tien1;
                rw["thue"] = t_thue;
                rw["ck"] = t_ck;
                rw["gia"] = rw["gia0"] = rw["gia_sau_ck"] = gia0;
                rw["tt"] = tien1 + t_thue;
            }

            //Check tien thue
            var query = table.Rows.Cast<DataRow>().GroupBy(g => g["hash_inv"]).Select(s => new
            {
                hash_inv = s.Key.ToString(),
                t_tien_nt0 = s.Sum(t => Data.ToDec(t["t_tien_nt0"])),
                t_tien0 = s.Sum(t => Data.ToDec(t["t_tien0"])),
                t_ck_nt = s.Sum(t => Data.ToDec(t["t_ck_nt"])),
                t_ck = s.Sum(t => Data.ToDec(t["t_ck"])),
                t_thue_nt = s.Sum(t => Data.ToDec(t["t_thue_nt"])),
                t_thue = s.Sum(t => Data.ToDec(t["t_thue"]))
            }).ToArray();

            var query2 = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["hash_inv"]).Select(d => new
            {
                hash_inv = d.Key.ToString(),
                t_tien_nt0 = d.Sum(x => Data.ToDec(x["tien_nt0"])),
                t_tien0 = d.Sum(x => Data.ToDec(x["tien0"])),
                t_thue_nt = d.Sum(x => Data.ToDec(x["thue_nt"])),
                t_thue = d.Sum(x => Data.ToDec(x["thue"])),
                t_ck_nt = d.Sum(x => Data.ToDec(x["ck_nt"])),
                t_ck = d.Sum(x => Data.ToDec(x["ck"]))
            }).ToArray();

            foreach (var v2 in query2)
            {
                // The comparison covers amounts and tax in both currencies. Discount totals are
                // not compared.
                var v = query.FirstOrDefault(y => y.hash_inv == v2.hash_inv);

                if (v.t_tien_nt0 == v2.t_tien_nt0 && v.t_tien0 == v2.t_tien0
                    && v.t_thue_nt == v2.t_thue_nt && v.t_thue == v2.t_thue)
                    continue;

                // The flag goes on the first master row whichever invoice differs.
                if (table.Columns.Contains("sua_thue"))
                    row["sua_thue"] = 1;

                // The header shows no tax, so tax is removed from every line of that invoice and
                // each line total drops by that tax.
                if (v.t_thue == 0)
                {
                    foreach (DataRow rw in detail.Rows)
                    {
                        if (rw["hash_inv"].ToString() != v2.hash_inv) continue;

                        rw["tt_nt"] = Data.ToDec(rw["tt_nt"]) - Data.ToDec(rw["thue_nt"]);
                        rw["tt"] = Data.ToDec(rw["tt"]) - Data.ToDec(rw["thue"]);
                        rw["thue_nt"] = 0;
                        rw["thue"] = 0;
                    }
                }
                else
                {
                    // The tax difference goes to the line with the largest tax. For example,
                    // header tax 100 against line tax 99 adds 1 to that line's thue and tt.
                    DataRow rowt = detail.Rows.Cast<DataRow>().Where(a => a["hash_inv"].ToString() == v2.hash_inv).OrderByDescending(a => Data.ToDec(a["thue"])).FirstOrDefault();
                    if (rowt != null)
                    {
                        rowt["thue_nt"] = Data.ToDec(rowt["thue_nt"]) + (v.t_thue_nt - v2.t_thue_nt);
                        rowt["thue"] = Data.ToDec(rowt["thue"]) + (v.t_thue - v2.t_thue);
                        rowt["tt_nt"] = Data.ToDec(rowt["tt_nt"]) + (v.t_thue_nt - v2.t_thue_nt);
                        rowt["tt"] = Data.ToDec(rowt["tt"]) + (v.t_thue - v2.t_thue);
                    }

                    // When the header has both an amount and a discount and either differs from
                    // the lines, the amount difference goes to the line with the largest tien0,
                    // across all its amount and total columns.
                    if (v.t_tien_nt0 != 0 && v.t_ck_nt != 0)
                    {
                        if (v.t_tien_nt0 != v2.t_tien_nt0
                            || v.t_ck_nt != v2.t_ck_nt)
                        {
                            DataRow rowt2 = detail.Rows.Cast<DataRow>().Where(a => a["hash_inv"].ToString() == v2.hash_inv).OrderByDescending(a => Data.ToDec(a["tien0"])).FirstOrDefault();
                            if (rowt2 != null)
                            {
                                decimal t_tien_nt0 = v.t_tien_nt0 - v2.t_tien_nt0;
                                decimal t_tien0 = v.t_tien0 - v2.t_tien0;

                                rowt2["tien_nt"] = Data.ToDec(rowt2["tien_nt"]) + t_tien_nt0;
                                rowt2["tien"] = Data.ToDec(rowt2["tien"]) + t_tien0;
                                rowt2["tien_nt0"] = Data.ToDec(rowt2["tien_nt0"]) + t_tien_nt0;
                                rowt2["tien0"] = Data.ToDec(rowt2["tien0"]) + t_tien0;
                                rowt2["tt_nt"] = Data.ToDec(rowt2["tt_nt"]) + t_tien_nt0;
                                rowt2["tt"] = Data.ToDec(rowt2["tt"]) + t_tien0;
                                rowt2["tien_sau_ck_nt"] = Data.ToDec(rowt2["tien_sau_ck_nt"]) + t_tien_nt0;
                                rowt2["tien_sau_ck"] = Data.ToDec(rowt2["tien_sau_ck"]) + t_tien0;
                            }
                        }
                    }
                }
            }

            // Counts detail rows by taxpayer code. Import and UpdateKH read this count to decide
            // whether a single customer applies.
            Mst_count = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["mst_inv"]).Count();

            //Update bang Tbl3 (tt_pb)
            var query3 = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => new
            {
                hash_inv = a["hash_inv"],
                mst_inv = a["mst_inv"],
                ngay_ct0 = a["ngay_ct0"],
                kh_mau_hd = a["kh_mau_hd"],
                so_seri0 = a["so_seri0"],
                so_ct0 = a["so_ct0"],
                ma_thue_i = a["ma_thue_i"].ToString().Trim(),
                thue_suati = a["thue_suati"]
            }).Select(d => new
            {
                stt_rec0 = d.First()["stt_rec0"],
                ten_vt_inv = d.First()["ten_vt_inv"],//bao cao hddv thi phai lay ten_vt_inv
                d.Key.hash_inv,
                d.Key.mst_inv,
                ten_kh_inv = d.First()["ten_kh_inv"],
                dia_chi_t = d.First()["dia_chi_t"],
                d.Key.ngay_ct0,
                d.Key.kh_mau_hd,
                d.Key.so_seri0,
                d.Key.so_ct0,
                t_tien_nt = d.Sum(x => Data.ToDec(x["tien_sau_ck_nt"])),
                t_tien = d.Sum(x => Data.ToDec(x["tien_sau_ck"])),
                ma_thue = d.Key.ma_thue_i,
                thue_suat = Data.ToDec(d.Key.thue_suati) < 0 ? 0 : Data.ToDec(d.Key.thue_suati),
                t_thue_nt = d.Sum(x => Data.ToDec(x["thue_nt"])),
                t_thue = d.Sum(x => Data.ToDec(x["thue"]))
            }).OrderBy(c => c.stt_rec0).ToArray();//chi tiết hddv cần sắp xếp thứ tự

            // The rows are appended with ma_kh blank. UpdateKH may later fill it from the master.
            foreach (var c in query3)
            {
                DataRow newrow = ds.Tables[2].NewRow();
                newrow["stt_rec"] = table.Rows[0]["stt_rec"];
                newrow["stt_rec0"] = c.stt_rec0;
                newrow["hash_inv"] = c.hash_inv;
                newrow["ma_ct"] = Imex.Ma_ct;
                newrow["ma_ms"] = Hddv.Loc.Ma_ms;
                newrow["ngay_ct0"] = c.ngay_ct0;
                newrow["kh_mau_hd"] = c.kh_mau_hd;
                newrow["so_seri0"] = c.so_seri0;
                newrow["so_ct0"] = c.so_ct0;
                newrow["ten_vt"] = c.ten_vt_inv;
                newrow["ma_kh"] = "";
                newrow["ten_kh"] = c.ten_kh_inv;
                newrow["dia_chi"] = c.dia_chi_t;
                newrow["ma_so_thue"] = c.mst_inv;
                newrow["ma_thue"] = c.ma_thue;
                // The tax account is looked up from the tax code.
                newrow["tk_thue_no"] = Dmthue.GetTk_thue(c.ma_thue);
                newrow["t_tien_nt"] = c.t_tien_nt;
                newrow["t_tien"] = c.t_tien;
                newrow["thue_suat"] = c.thue_suat;
                newrow["t_thue_nt"] = c.t_thue_nt;
                newrow["t_thue"] = c.t_thue;
                newrow["t_tt_nt"] = c.t_tien_nt + c.t_thue_nt;
                newrow["t_tt"] = c.t_tien + c.t_thue;

                //Tinh lai thue neu ma ngoai te khac ma_nt0
                if (clpma_nt != StartupBase.M_MA_NT0)
                {
                    // For foreign currency, base tax is recomputed from the rate and the summed
                    // base amount instead of the summed line taxes. Example: t_tien 2,300,000 at
                    // 10% gives 230,000.
                    decimal t_thue2 = SysFunc.Round(c.thue_suat * c.t_tien / 100, StartUpTrans.M_ROUND);
                    newrow["t_thue"] = t_thue2;
                    newrow["t_tt"] = c.t_tien + t_thue2;
                }


                ds.Tables[2].Rows.Add(newrow);
            }
        }

        /// <summary>
        /// Fills the master and tax rows with data from the customer record of the master's ma_kh.
        /// Must run after Calculate, because the ma_kh choice depends on Mst_count.
        /// </summary>
        static void UpdateKH(DataSet ds)
        {
            if (ds == null || ds.Tables.Count == 0) return;

            DataTable dt = ds.Tables[0];
            if (dt.Rows.Count == 0) return;

            DataRow row = dt.Rows[0];
            // Returns only when both columns are missing. AddColumn has already added ma_nx.
            if (!dt.Columns.Contains("ma_kh") && !dt.Columns.Contains("ma_nx")) return;

            // The first record returned supplies the ma_nx account (from tk), ma_thck and han_tt.
            DataTable dtl = Dmkh.GetListBykh(row["ma_kh"].ToString().Trim());

            // If no record is found, these defaults are still written to every tax row below.
            object mac = "";
            object hant = 0;

            if (dtl.Rows.Count > 0)
            {
                row["ma_nx"] = dtl.Rows[0]["tk"];
                mac = dtl.Rows[0]["ma_thck"];
                hant = dtl.Rows[0]["han_tt"];

                if (dt.Columns.Contains("ma_thckhd"))
                    row["ma_thckhd"] = mac;

                if (dt.Columns.Contains("han_tthd"))
                    row["han_tthd"] = hant;
            }

            if (ds.Tables.Count < 3) return;

            DataTable dt2 = ds.Tables[2];
            var cols = new Dictionary<string, string>();

            if (dt2.Columns.Contains("tk_du"))
                cols.Add("tk_du", "ma_nx");

            // For PNC with several suppliers, each tax row keeps its own blank ma_kh instead of
            // the master's.
            if (Mst_count == 1 || Imex.Ma_ct != "PNC")
            {
                if (dt2.Columns.Contains("ma_kh"))
                    cols.Add("ma_kh", "ma_kh");
            }


            // Each tax row gets the same master values.
            foreach (DataRow rw in dt2.Rows)
            {
                if (dt2.Columns.Contains("ma_thck"))
                    rw["ma_thck"] = mac;

                if (dt2.Columns.Contains("han_tt"))
                    rw["han_tt"] = hant;

                foreach (KeyValuePair<string, string> a in cols)
                {
                    rw[a.Key] = row[a.Value];
                }
            }
        }

        /// <summary>
        /// Adds each fee in the collected LPhi table as a detail line with quantity 1, numbered
        /// after the highest existing stt_rec0. When M_THU_HO_NCT is "1", it also marks those lines
        /// through a fresh is_tlphi column.
        /// </summary>
        static void AddFee(DataSet dsinv, DataSet dstrans)
        {


            if (dstrans.Tables.Count < 2) return;

            if (Imex.M_THU_HO_NCT == "1")
            {

                // The column is dropped and added again, so it is always a bool column defaulting
                // to false, whatever existed before.
                if (dstrans.Tables[1].Columns.Contains("is_tlphi"))
                    dstrans.Tables[1].Columns.Remove("is_tlphi");

                //map fee
                DataColumn dc = new DataColumn("is_tlphi", typeof(bool));
                dc.DefaultValue = false;
                dstrans.Tables[1].Columns.Add(dc);
            }

            // The is_tlphi column above is added even when there are no fees.
            if (!dsinv.Tables.Contains("LPhi")) return;

            DataTable dt = dsinv.Tables["LPhi"];
            DataTable table = dstrans.Tables[0];
            DataTable detail = dstrans.Tables[1];
            if (table.Rows.Count == 0) return;
            if (!dt.Columns.Contains("TLPhi") || !dt.Columns.Contains("TPhi")) return;

            bool isThuHoMap = false;
            // Fee amounts are also written to the thu_ho columns, but only when the detail table
            // has both of them.
            if (detail.Columns.Contains("thu_ho") && detail.Columns.Contains("thu_ho_nt"))
                isThuHoMap = true;

            DataRow row0 = table.Rows[0];
            string stt_rec = row0["stt_rec"].ToString();
            // The maximum is taken as a string comparison, so it gives the numeric maximum only
            // for fixed-width numbers. For example, "003" gives 4 as the next number, formatted
            // with M_FORMAT_STT_REC0.
            string maxstt = detail.Rows.Cast<DataRow>().Select(x => x["stt_rec0"].ToString()).Max();
            int inew = Data.TryToInt(maxstt) + 1;

            foreach (DataRow rw in dt.Rows)
            {
                object tphi = rw["TPhi"];
                // Fees with an empty amount are skipped.
                if (tphi == null || tphi == DBNull.Value || (string)tphi == string.Empty) continue;

                DataRow row = detail.NewRow();
                row["stt_rec"] = stt_rec;
                row["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, (inew++));
                row["ma_ct"] = Imex.Ma_ct;
                // Fee lines get the largest possible date as ngay_ct0.
                row["ngay_ct0"] = DateTime.MaxValue;

                row["ten_vt"] = row["dien_giaii"] = row["ten_vt_inv"] = rw["TLPhi"];
                // The parsed fee amount fills every amount, total and price column. Because the
                // quantity is 1, price equals amount.
                row["tien_nt"] = row["tien"] = row["tt_nt"] = row["tt"] = Mapping.ToDec(tphi.ToString());
                row["tien_sau_ck_nt"] = row["tien_sau_ck"] = row["tien"];
                row["gia_nt"] = row["gia"] = row["tien"];
                row["tien_nt0"] = row["tien0"] = row["tien"];
                row["gia_sau_ck_nt"] = row["gia_sau_ck"] = row["gia_nt0"] = row["gia0"] = row["tien"];
                row["so_luong"] = 1;

                if (isThuHoMap)
                {
                    row["thu_ho"] = row["thu_ho_nt"] = row["tien_nt"];
                }

                if (Imex.M_THU_HO_NCT == "1")
                {
                    row["is_tlphi"] = true;
                }

                detail.Rows.Add(row);
            }
        }

    }
}
