/*
 * Imports purchase invoices into a voucher DataSet whose table 0 is the master, table 1 the detail
 * lines and table 2 the per-invoice tax rows. Each input is either an existing file, read as XML
 * and mapped, or an id passed to a stored procedure. Each input is stamped with its hash and
 * merged into one clone of the caller's schema. Calculate then converts amounts to base currency,
 * reconciles line sums against invoice totals and builds the tax rows, after which a dialog lets
 * the user review the result. Customer or material data, discount folding and file upload follow.
 * Mst_count is static state: Calculate sets it, and Import and UpdateKH read it afterwards.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.Collections.Generic;
using ZalsaNex;
using TordaZo;
using Tbl = System.Data.DataTable;
using Ds = System.Data.DataSet;
using Db = DalnoLio.Sql;
using Obj = System.Object;
using Sys = DalnoLio.Sys;
using static DalnoLio.Sys;
using M = DalnoLio.Sys.Data;
using LorlaNor;

namespace SeldaVia
{
    /// <summary>
    /// All members are static, so the only state kept between calls is Mst_count together with the
    /// shared Imex, Hddv and Var settings this class reads.
    /// </summary>
    public class ImexVT
    {
        /// <summary>
        /// Holds the number of distinct mst_inv values among the detail rows in
        /// ds.Tables[1].DefaultView, as counted at the end of Calculate. Import reads it for PNC
        /// (above 1 clears the master customer) and UpdateKH reads it (1 allows copying ma_kh into
        /// table 2). It is static and never reset, so it keeps the count from the last Calculate
        /// run.
        /// </summary>
        internal static int Mst_count = 0;

        /// <summary>
        /// Returns the merged, calculated DataSet, or null when the input is unusable, a check
        /// fails, a message is shown or the user cancels a dialog. Tables 0 and 1 must exist;
        /// Calculate also writes into Tables[2], so the caller's set needs a third table for a run
        /// with rows.
        /// </summary>
        public static Ds Import(string stt_rec, string ma_ct, Ds ds, string[] filenames)
        {
            if (ds == null || ds.Tables.Count < 2) return null;
            if (filenames == null || filenames.Length == 0) return null;
            // Drops inputs with an .html extension (compared in lower case). The unfiltered
            // filenames array is still the one passed to the upload at the end.
            string[] arrFilename = filenames.Where(x => Path.GetExtension(x.ToLower()) != ".html").ToArray();
            if (arrFilename.Length == 0) return null;

            Ds dsUnion = new Ds();
            // Columns are added to the caller's own DataSet before cloning, so its schema gains
            // them too and the clone inherits them.
            AddColumn(ds);
            // Clone copies structure without rows. Clearing the primary keys makes DataTable.Merge
            // append rows from each invoice instead of overwriting rows whose key values match.
            ds = ds.Clone(); ds.Tables[0].PrimaryKey = null; ds.Tables[1].PrimaryKey = null;
            if (ds.Tables.Count > 2) ds.Tables[2].PrimaryKey = null;
            // Detector receives the cloned set, which is the same object filled by the merges
            // below and later checked by CheckInvoice and DetectDV/DetectVT.
            Detector dt = new Detector(ds);
            string[] hash = arrFilename.Select(x => Ult.GetInvHash(x)).ToArray();
            // Hashes of every input are checked before any input is read, so one rejected hash
            // aborts the whole import.
            if (!dt.CheckHash(hash)) return null;
            foreach (var filename in arrFilename)
            {
                // Each input is mapped into its own empty clone, so header values taken from
                // Rows[0] below always belong to this input.
                Ds ds1 = ds.Clone();
                // A string that names an existing file is treated as an XML invoice; any other
                // string is passed as an id to the Hddv_GetImexData procedure.
                if (File.Exists(filename))
                {
                    Ds dd = Ult.ReadXml(filename);
                    // One unreadable file returns null and discards every invoice already merged.
                    if (dd == null) return null;

                    Mapping map1 = new Mapping(stt_rec, ma_ct, dd, ds1);
                    map1.Map();
                    // A mapping that yields no master row shows message 21 and abandons the
                    // import.
                    if (ds1.Tables[0].Rows.Count == 0)
                    {
                        Ult.Msg.Show(21, "Dữ liệu mẫu không hợp lệ!");
                        return null;
                    }

                    // Fee tables are gathered across all inputs into dsUnion. The first Copy keeps
                    // the LPhi name, and later ones merge into it while ignoring unknown columns.
                    // AddFee reads this union.
                    if (dd.Tables.Contains("LPhi"))
                    {
                        Imex.HasFee = true;
                        if (dsUnion.Tables.Count == 0)
                            dsUnion.Tables.Add(dd.Tables["LPhi"].Copy());
                        else dsUnion.Tables["LPhi"].Merge(dd.Tables["LPhi"], true, MissingSchemaAction.Ignore);
                    }
                }
                else
                {
                    SqlCommand SQLCommand = new SqlCommand("EXEC [Hddv_GetImexData] @Id_hd, @Ma_ct");
                    SQLCommand.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = filename;
                    // The document code sent to the procedure and written to the rows is
                    // Imex.Ma_ct, not the ma_ct parameter.
                    SQLCommand.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Imex.Ma_ct;
                    Ds dd = Db.ExcuteReader(SQLCommand);

                    // Procedure results need a master table with at least one row plus a detail
                    // table; anything less returns null.
                    if (dd == null || dd.Tables.Count < 2 || dd.Tables[0].Rows.Count == 0)
                        return null;
                    // Added as untyped string columns so the merge into ds1 can match them by
                    // name.
                    dd.Tables[0].Columns.Add("stt_rec");
                    dd.Tables[0].Columns.Add("ma_ct");
                    dd.Tables[1].Columns.Add("stt_rec");
                    dd.Tables[1].Columns.Add("stt_rec0");
                    dd.Tables[1].Columns.Add("ma_ct");

                    foreach (DataRow r in dd.Tables[0].Rows)
                    {
                        r["stt_rec"] = stt_rec;
                        r["ma_ct"] = Imex.Ma_ct;
                    }
                    // Line numbers start at 1 for every database input and are formatted with
                    // M_FORMAT_STT_REC0.
                    int stt_rec0_no = 1;
                    foreach (DataRow r in dd.Tables[1].Rows)
                    {
                        r["stt_rec"] = stt_rec;
                        r["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, stt_rec0_no++);
                        r["ma_ct"] = Imex.Ma_ct;
                    }
                    // This merge uses the default MissingSchemaAction.Add, so extra procedure
                    // columns reach ds1. The later merge into ds uses Ignore and drops them.
                    ds1.Tables[0].Merge(dd.Tables[0]);
                    ds1.Tables[1].Merge(dd.Tables[1]);
                }

                var hash_inv = Ult.GetInvHash(filename);
                // Only the first master row of this input supplies the header values copied onto
                // its lines.
                DataRow ro = ds1.Tables[0].Rows[0];
                ro["hash_inv"] = hash_inv;
                // Each detail line receives its invoice's hash and header fields, so Calculate can
                // later group and reconcile lines per invoice by hash_inv. The master dia_chi goes
                // into the line's dia_chi_t.
                foreach (DataRow r in ds1.Tables[1].Rows)
                {
                    r["hash_inv"] = hash_inv;
                    r["mst_inv"] = ro["mst_inv"];
                    r["ten_kh_inv"] = ro["ten_kh_inv"];
                    r["dia_chi_t"] = ro["dia_chi"];
                    r["kh_mau_hd"] = ro["kh_mau_hd"];
                    r["ngay_ct0"] = ro["ngay_ct0"];
                    r["so_seri0"] = ro["so_seri0"];
                    r["so_ct0"] = ro["so_ct0"];
                }
                // Every table of the per-input clone has a same-named table in ds, because both
                // come from one Clone.
                foreach (DataTable d1 in ds1.Tables)
                {
                    DataTable d2 = ds.Tables[d1.TableName];
                    d2.Merge(d1, true, MissingSchemaAction.Ignore);
                }
            }

            var dt1 = ds.Tables[0];
            if (dt1.Rows.Count == 0) return null;
            // For every code except PNC, all master rows must share one mst_inv; two distinct tax
            // codes show message 33 and return null.
            if (Imex.Ma_ct != "PNC")
                if (dt1.Rows.Cast<DataRow>().Select(x => x["mst_inv"].ToString()).Distinct().Count() > 1)
                {
                    Ult.Msg.Show(33, "Không thể import hóa đơn của 2 nhà cung cấp khác nhau!");
                    return null;
                }
            if (!dt.CheckInvoice()) return null;
            Calculate(ds);

            // Master rows are grouped by stt_rec and only the first group's sums are used.
            // Trimming to one row then leaves that row holding the totals of every invoice.
            // Example: two invoices with t_tt 100 and 250 under the same stt_rec give t_tt 350 on
            // the kept row.
            var arrInv = dt1.Rows.Cast<DataRow>().GroupBy(x => x["stt_rec"]).Select(g => new
            {
                t_tien_nt0 = g.Sum(s => M.ToDec(s["t_tien_nt0"])),
                t_tien0 = g.Sum(s => M.ToDec(s["t_tien0"])),
                t_thue_nt = g.Sum(s => M.ToDec(s["t_thue_nt"])),
                t_thue = g.Sum(s => M.ToDec(s["t_thue"])),
                t_ck_nt = g.Sum(s => M.ToDec(s["t_ck_nt"])),
                t_ck = g.Sum(s => M.ToDec(s["t_ck"])),
                t_tt_nt = g.Sum(s => M.ToDec(s["t_tt_nt"])),
                t_tt = g.Sum(s => M.ToDec(s["t_tt"])),
            }).ToArray();
            while (dt1.Rows.Count > 1) dt1.Rows.RemoveAt(dt1.Rows.Count - 1);
            DataRow r1 = dt1.Rows[0];
            r1["t_tien_nt0"] = arrInv[0].t_tien_nt0;
            r1["t_thue_nt"] = arrInv[0].t_thue_nt;
            r1["t_ck_nt"] = arrInv[0].t_ck_nt;
            r1["t_tt_nt"] = arrInv[0].t_tt_nt;

            r1["t_tien0"] = arrInv[0].t_tien0;
            r1["t_thue"] = arrInv[0].t_thue;
            r1["t_ck"] = arrInv[0].t_ck;
            r1["t_tt"] = arrInv[0].t_tt;

            var dt2 = ds.Tables[1];

            // The sua_tien flag is only set when the master schema has that column.
            if (dt1.Columns.Contains("sua_tien")) r1["sua_tien"] = Detector.CheckSuatien(dt2);

            if (Imex.Ma_ct == "PNC")
            {
                dt.DetectDV();

                foreach (DataRow r in dt2.Rows)
                    r["dien_giaii"] = r["ten_vt"] = r["ten_vt_inv"];
                foreach (DataRow r in dt2.Rows)
                    r["dvt"] = r["dvt_inv"];
                // When Calculate counted more than one supplier tax code, the first master row in
                // view order has its customer code and names cleared.
                if (ImexVT.Mst_count > 1)
                {
                    dt1.DefaultView[0]["ma_kh"] = "";
                    dt1.DefaultView[0]["ten_kh_inv"] = "";
                    dt1.DefaultView[0]["ten_kh"] = "";
                    dt1.DefaultView[0]["ten_kh2"] = "";
                }
                // Fee lines are added before the dialog opens so the user sees them. In this
                // branch AddFee runs after DetectDV; in the other branch it runs before DetectVT.
                AddFee(dsUnion, ds);
                FrmInvDV f = new FrmInvDV();
                f.DataSource = ds;
                // ShowDialog returns a nullable bool; both null and false count as cancel.
                if (!f.ShowDialog().GetValueOrDefault()) return null;
                // Descriptions edited in the dialog are copied to the tax rows in table 2 that
                // carry the same stt_rec0. Blank descriptions leave the tax row name unchanged.
                foreach (DataRow r in dt2.Rows)
                {
                    var ten_vt = r["dien_giaii"].ToString().Trim();
                    if (ten_vt == "") continue;
                    var stt_rec0 = r["stt_rec0"].ToString();
                    foreach (DataRow r3 in ds.Tables[2].Rows)
                    {
                        if (r3["stt_rec0"].ToString() != stt_rec0) continue;
                        r3["ten_vt"] = ten_vt;
                    }
                }
            }
            else
            {
                AddFee(dsUnion, ds);

                dt.DetectVT();

                FrmInvVT f = new FrmInvVT();
                f.DataSource = ds;
                if (!f.ShowDialog().GetValueOrDefault()) return null;
            }

            // This switch uses the ma_ct parameter, while most other branches in this file test
            // Imex.Ma_ct.
            switch (ma_ct)
            {
                case "PNF":
                    // For PNF the material list is loaded once for all detail rows and each row is
                    // updated from it. Every other code gets customer data through UpdateKH
                    // instead.
                    Dmvt t_vt = Dmvt.GetListByVt(dt2);
                    foreach (DataRow r in dt2.Rows)
                        t_vt.UpdatePNF(r);
                    break;
                default:
                    UpdateKH(ds);
                    break;
            }
            string ma_nt = r1["ma_nt"].ToString().Trim();

            // When M_AP_CK is 0 and the code is PNA, PNB or PNG, discounts are folded into the
            // line amounts. Example: tien0 400, ck 40, tien_sau_ck 360, so_luong 4 gives tien0
            // 360, ck 0 and gia0 90 rounded to M_ROUND_GIA.
            string[] mau_co_ck = { "PNA", "PNB", "PNG" };
            if (Imex.M_AP_CK == 0 && ds.Tables.Count > 1 && mau_co_ck.Any(x => x == Imex.Ma_ct))
            {
                // co_ck is reset for these codes even when some lines carry no discount.
                r1["co_ck"] = 0;
                var dt2_ = ds.Tables[1];
                foreach (DataRow r2 in dt2_.Rows)
                {
                    var ck = M.ToDec(r2["ck"]);
                    if (ck == 0) continue;

                    r2["tien_nt0"] = r2["tien_sau_ck_nt"];
                    r2["tien0"] = r2["tien_sau_ck"];
                    r2["ck_nt"] = r2["ck"] = 0;
                    r2["tl_ck"] = 0;

                    var so_luong = M.ToDec(r2["so_luong"]);
                    var tien_nt0 = M.ToDec(r2["tien_nt0"]);
                    var tien0 = M.ToDec(r2["tien0"]);
                    // A line with zero quantity keeps its discount-free amounts but skips the
                    // price recalculation, so its gia columns are left as they were.
                    if (so_luong == 0) continue;
                    if (so_luong != 0)
                    {
                        // In base currency both price columns come from tien0. Otherwise each
                        // currency's price is rounded with its own precision setting.
                        if (ma_nt == DalnoLio.StartupBase.M_MA_NT0)
                            r2["gia_nt0"] = r2["gia0"] = SysFunc.Round(tien0 / so_luong, Var.M_ROUND_GIA);
                        else
                        {
                            r2["gia_nt0"] = SysFunc.Round(tien_nt0 / so_luong, Var.M_ROUND_GIA_NT);
                            r2["gia0"] = SysFunc.Round(tien0 / so_luong, Var.M_ROUND_GIA);
                        }
                    }
                    // After folding, the plain and after-discount prices are made equal to the
                    // recomputed gross price.
                    r2["gia_sau_ck_nt"] = r2["gia_nt"] = r2["gia_nt0"];
                    r2["gia_sau_ck"] = r2["gia"] = r2["gia0"];
                }
            }

            // The uploaded documents' ids and names are stored on the master row only when
            // UploadFiles returns a document.
            string[] names = Hddv.GetShortFileName(filenames);
            Smdmdoc.Doc doc = Smdmdoc.Doc.UploadFiles(stt_rec, ma_ct, filenames, names);
            if (doc != null) { r1["doc_ids"] = doc.Doc_Ids; r1["doc_files"] = doc.Doc_FileNames; }

            return ds;
        }
        /// <summary>
        /// Ensures the master and detail columns used by the import exist, adding only missing
        /// ones, so repeated calls are harmless. Columns added without a type are string columns.
        /// tk_nvl is added only when Imex.Ma_ct is PNG.
        /// </summary>
        private static void AddColumn(Ds ds)
        {
            Tbl dt = ds.Tables[0];
            Tbl dt1 = ds.Tables[1];
            if (!dt.Columns.Contains("ten_kh_inv")) dt.Columns.Add("ten_kh_inv");
            if (!dt.Columns.Contains("ma_nx")) dt.Columns.Add("ma_nx");
            if (!dt.Columns.Contains("mst_inv")) dt.Columns.Add("mst_inv");
            if (!dt.Columns.Contains("hash_inv")) dt.Columns.Add("hash_inv");
            if (!dt.Columns.Contains("co_ck")) dt.Columns.Add("co_ck", typeof(int));
            if (!dt.Columns.Contains("t_ck_nt")) dt.Columns.Add("t_ck_nt", typeof(decimal));
            if (!dt.Columns.Contains("t_ck")) dt.Columns.Add("t_ck", typeof(decimal));
            if (!dt.Columns.Contains("t_tien0")) dt.Columns.Add("t_tien0", typeof(decimal));
            if (!dt.Columns.Contains("t_tien_nt0")) dt.Columns.Add("t_tien_nt0", typeof(decimal));
            if (!dt.Columns.Contains("sua_thue")) dt.Columns.Add("sua_thue", typeof(int));
            if (!dt.Columns.Contains("kh_mau_hd")) dt.Columns.Add("kh_mau_hd");

            if (!dt1.Columns.Contains("mst_inv")) dt1.Columns.Add("mst_inv");
            if (!dt1.Columns.Contains("ten_kh_inv")) dt1.Columns.Add("ten_kh_inv");
            if (!dt1.Columns.Contains("dia_chi_t")) dt1.Columns.Add("dia_chi_t");
            if (!dt1.Columns.Contains("dien_giaii")) dt1.Columns.Add("dien_giaii");
            if (!dt1.Columns.Contains("ma_vt_inv")) dt1.Columns.Add("ma_vt_inv");
            if (!dt1.Columns.Contains("ten_vt_inv")) dt1.Columns.Add("ten_vt_inv");
            if (!dt1.Columns.Contains("dvt_inv")) dt1.Columns.Add("dvt_inv");
            if (!dt1.Columns.Contains("vt_ton_kho")) dt1.Columns.Add("vt_ton_kho");
            if (!dt1.Columns.Contains("sua_tk_vt")) dt1.Columns.Add("sua_tk_vt", typeof(int));
            if (!dt1.Columns.Contains("dmvt_dvt")) dt1.Columns.Add("dmvt_dvt");
            if (!dt1.Columns.Contains("dmvt_dvt_hai")) dt1.Columns.Add("dmvt_dvt_hai");
            if (!dt1.Columns.Contains("tchat")) dt1.Columns.Add("tchat");
            if (!dt1.Columns.Contains("ma_thue_i")) dt1.Columns.Add("ma_thue_i");
            if (!dt1.Columns.Contains("tt_nt")) dt1.Columns.Add("tt_nt", typeof(decimal));
            if (!dt1.Columns.Contains("tt")) dt1.Columns.Add("tt", typeof(decimal));
            if (!dt1.Columns.Contains("thue_suati")) dt1.Columns.Add("thue_suati", typeof(decimal));

            if (!dt1.Columns.Contains("tien_nt0")) dt1.Columns.Add("tien_nt0", typeof(decimal));
            if (!dt1.Columns.Contains("tien0")) dt1.Columns.Add("tien0", typeof(decimal));
            if (!dt1.Columns.Contains("gia_nt0")) dt1.Columns.Add("gia_nt0", typeof(decimal));
            if (!dt1.Columns.Contains("gia0")) dt1.Columns.Add("gia0", typeof(decimal));
            if (!dt1.Columns.Contains("tl_ck")) dt1.Columns.Add("tl_ck", typeof(decimal));
            if (!dt1.Columns.Contains("ck_nt")) dt1.Columns.Add("ck_nt", typeof(decimal));
            if (!dt1.Columns.Contains("ck")) dt1.Columns.Add("ck", typeof(decimal));
            if (!dt1.Columns.Contains("gia_sau_ck_nt")) dt1.Columns.Add("gia_sau_ck_nt", typeof(decimal));
            if (!dt1.Columns.Contains("gia_sau_ck")) dt1.Columns.Add("gia_sau_ck", typeof(decimal));
            if (!dt1.Columns.Contains("tien_sau_ck_nt")) dt1.Columns.Add("tien_sau_ck_nt", typeof(decimal));
            if (!dt1.Columns.Contains("tien_sau_ck")) dt1.Columns.Add("tien_sau_ck", typeof(decimal));
            if (!dt1.Columns.Contains("gia_ton")) dt1.Columns.Add("gia_ton", typeof(decimal));

            if (!dt1.Columns.Contains("hash_inv")) dt1.Columns.Add("hash_inv");
            if (!dt1.Columns.Contains("ngay_ct0")) dt1.Columns.Add("ngay_ct0", typeof(DateTime));
            if (!dt1.Columns.Contains("kh_mau_hd")) dt1.Columns.Add("kh_mau_hd");
            if (!dt1.Columns.Contains("so_seri0")) dt1.Columns.Add("so_seri0");
            if (!dt1.Columns.Contains("so_ct0")) dt1.Columns.Add("so_ct0");

            if (!dt1.Columns.Contains("tk_nvl") && Imex.Ma_ct == "PNG") dt1.Columns.Add("tk_nvl");//Tài khoản NVL
        }
        /// <summary>
        /// Prepares amounts in place. It converts master totals, moves some lines into master
        /// discount totals, allocates discount and tax, and fills line amounts in both currencies.
        /// It then reconciles line sums against each invoice's totals and appends one table 2 tax
        /// row per group. Needs at least one master row, and a third table once lines exist.
        /// </summary>
        private static void Calculate(Ds ds)
        {
            Tbl dt = ds.Tables[0];
            Tbl dt1 = ds.Tables[1];
            if (dt.Rows.Count == 0) return;

            DataRow r = dt.Rows[0];
            var mst = r["mst_inv"].ToString().Trim();
            r["ma_so_thue"] = mst;
            string ma_nt = r["ma_nt"].ToString().Trim();
            // The rate read from the invoice is kept in ty_giaf, and ty_gia is replaced by the
            // rate Dmnt.GetRate returns for the currency.
            r["ty_giaf"] = r["ty_gia"];
            decimal ty_giaf = M.ToDec(r["ty_gia"]);
            decimal ty_gia_n = M.Dmnt.GetRate(ma_nt, ty_giaf);
            r["ty_gia"] = ty_gia_n;
            int round = ma_nt == DalnoLio.StartupBase.M_MA_NT0 ? Var.M_ROUND : Var.M_ROUND_NT;
            // Every master row gets its document dates from ngay_ct0. For a foreign currency the
            // file amounts are moved into the _nt columns and converted. Example: t_tien0 100 at
            // rate 24000 gives t_tien_nt0 100 and t_tien0 2400000 rounded to M_ROUND.
            foreach (DataRow r1 in dt.Rows)
            {
                r1["ngay_lct"] = r1["ngay_ct"] = r1["ngay_ct0"];
                decimal t_tien0 = M.ToDec(r1["t_tien0"]);
                decimal t_thue = M.ToDec(r1["t_thue"]);
                decimal t_ck = M.ToDec(r1["t_ck"]);
                if (ma_nt != DalnoLio.StartupBase.M_MA_NT0)
                {
                    r1["t_tien_nt0"] = r1["t_tien0"];
                    r1["t_thue_nt"] = r1["t_thue"];
                    r1["t_ck_nt"] = r1["t_ck"];

                    r1["t_tien0"] = SysFunc.Round(t_tien0 * ty_gia_n, Var.M_ROUND);
                    r1["t_thue"] = SysFunc.Round(t_thue * ty_gia_n, Var.M_ROUND);
                    r1["t_ck"] = SysFunc.Round(t_ck * ty_gia_n, Var.M_ROUND);
                }
                else
                {
                    r1["t_tien_nt0"] = r1["t_tien0"] = SysFunc.Round(t_tien0, Var.M_ROUND);
                    r1["t_thue_nt"] = r1["t_thue"] = SysFunc.Round(t_thue, Var.M_ROUND);
                    r1["t_ck_nt"] = r1["t_ck"] = SysFunc.Round(t_ck, Var.M_ROUND);
                }
            }
            if (dt1.Rows.Count == 0) return;
            // Lines with tchat 4 and zero tien0 are removed here. Their values are kept as
            // ItemArray copies so they can be added back later.
            var dt1_tchat4 = dt1.Rows.Cast<DataRow>().Where(x => x["tchat"].ToString().Trim() == "4" && M.ToDec(x["tien0"]) == 0).ToArray();
            var arrTchat4 = dt1_tchat4.Select(x => x.ItemArray.ToArray()).ToList();
            foreach (DataRow r1 in dt1_tchat4) dt1.Rows.Remove(r1);

            // b_ck_nt is true when at least one line has a tchat other than 3 and 4. The discount
            // steps below depend on it.
            bool b_ck_nt = dt1.Rows.Cast<DataRow>().Any(x => x["tchat"].ToString().Trim() != "3" && x["tchat"].ToString().Trim() != "4");
            Ult.CalculateSubtotal(ds, b_ck_nt, new string[] { "t_tien0", "t_tien_nt0" });
            // Because && binds tighter than ||, sub1 holds lines with tchat 3, or tchat 4 with
            // nonzero tien0. An empty array is used when b_ck_nt is false.
            var sub1 = b_ck_nt ? dt1.Rows.Cast<DataRow>().Where(x => (x["tchat"].ToString().Trim() == "3" || x["tchat"].ToString().Trim() == "4" && M.ToDec(x["tien0"]) != 0)).ToArray() : dt1.Clone().Rows.Cast<DataRow>().ToArray();
            bool co_ck_sub = sub1.Any();
            // The selected lines' tien0 and tien_nt0 are written into the master t_ck and t_ck_nt,
            // matched by hash_inv.
            var dt2_ = DataTableEx.CopySelectedColumns(dt1, sub1, new Dictionary<string, string> { { "tien0", "t_ck" }, { "tien_nt0", "t_ck_nt" } }, new string[] { "hash_inv", "tien0", "tien_nt0" });
            DataTableEx.UpdateColumnsByKey(dt, dt2_, "hash_inv", new Dictionary<string, string> { { "t_ck", "t_ck" }, { "t_ck_nt", "t_ck_nt" } });
            var dt2_stt4 = dt1.Rows.Cast<DataRow>().Where(x => (x["tchat"].ToString().Trim() == "4" && M.ToDec(x["tien0"]) != 0));
            // The HashSet merges both selections so no row is deleted twice. AcceptChanges then
            // removes the deleted rows from the collection.
            var sub2 = new System.Collections.Generic.HashSet<DataRow>(sub1.Concat(dt2_stt4));
            foreach (DataRow r1 in sub2) r1.Delete();
            dt1.AcceptChanges();

            // co_ck becomes 1 when any remaining line has a positive ck or any line was moved into
            // the master discount.
            if (dt1.Rows.Cast<DataRow>().Any(x => M.ToDec(x["ck"]) > 0) || co_ck_sub) r["co_ck"] = 1;
            if (b_ck_nt) Ult.Pb.Ck(ds);
            // With M_IMEX_HDDV_TCHAT4 set to 1, the zero tchat 4 lines return after discount
            // allocation, so they take no part in Ck.
            if (Var["M_IMEX_HDDV_TCHAT4"].ToString() == "1")
            {
                foreach (var arr in arrTchat4)
                {
                    DataRow r1 = dt1.NewRow();
                    r1.ItemArray = arr;
                    dt1.Rows.Add(r1);
                }
            }

            Ult.Pb.Thue(ds);

            // Per line: negative thue_suati forces zero tax and stores a 0 rate, and missing tax
            // with a rate is derived. Example: tien0 1000, ck 100, thue_suati 10, thue 0 gives
            // thue 90 and tt 990.
            foreach (DataRow r1 in dt1.Rows)
            {
                decimal so_luong = M.ToDec(r1["so_luong"]);
                decimal gia0 = M.ToDec(r1["gia0"]);
                decimal tien0 = M.ToDec(r1["tien0"]);
                decimal thue = M.ToDec(r1["thue"]);
                decimal thue_suati = M.ToDec(r1["thue_suati"]);
                decimal ck = M.ToDec(r1["ck"]);
                if (ma_nt == DalnoLio.StartupBase.M_MA_NT0)
                {
                    r1["tien0"] = tien0 = SysFunc.Round(tien0, Var.M_ROUND);
                    r1["thue"] = thue = SysFunc.Round(thue, Var.M_ROUND);
                    r1["ck"] = ck = SysFunc.Round(ck, Var.M_ROUND);
                }
                if (thue_suati < 0)
                {
                    thue = 0;
                    r1["thue_suati"] = 0;
                }
                else if (thue == 0 && thue_suati != 0)
                    thue = (tien0 - ck) * thue_suati / 100;

                decimal tien_sau_ck = tien0 - ck;
                // For a foreign currency the line values are foreign amounts. The _nt columns keep
                // them and the base columns are converted. Example: tien0 50 at rate 25000 gives
                // tien_nt0 50 and tien0 1250000.
                decimal tien_sau_ck_nt = tien_sau_ck;
                decimal gia_sau_ck_nt = gia0;
                decimal tien_nt0 = tien0;
                decimal thue_nt = thue;
                decimal ck_nt = ck;
                if (ma_nt == DalnoLio.StartupBase.M_MA_NT0) thue_nt = thue = SysFunc.Round(thue, Var.M_ROUND);
                else
                {
                    thue_nt = SysFunc.Round(thue, Var.M_ROUND_NT);
                    tien0 = SysFunc.Round(tien_nt0 * ty_gia_n, Var.M_ROUND);
                    thue = SysFunc.Round(thue_nt * ty_gia_n, Var.M_ROUND);
                    gia0 = SysFunc.Round(gia_sau_ck_nt * ty_gia_n, Var.M_ROUND);
                    ck = SysFunc.Round(ck_nt * ty_gia_n, Var.M_ROUND);
                    // The base after-discount amount is recomputed from the converted values,
                    // while tien_sau_ck_nt keeps the unconverted difference.
                    tien_sau_ck = tien0 - ck;
                }
                r1["tien_nt"] = r1["tien_nt0"] = tien_nt0;
                r1["thue_nt"] = thue_nt;
                r1["ck_nt"] = ck_nt;
                r1["tien_sau_ck_nt"] = tien_sau_ck_nt;
                r1["gia_nt"] = r1["gia_nt0"] = r1["gia_sau_ck_nt"] = gia_sau_ck_nt;
                r1["tt_nt"] = tien_sau_ck_nt + thue_nt;
                r1["tien"] = r1["tien0"] = tien0;
                r1["thue"] = thue;
                r1["ck"] = ck;
                r1["tien_sau_ck"] = tien_sau_ck;
                r1["gia"] = r1["gia0"] = r1["gia_sau_ck"] = gia0;
                r1["tt"] = tien_sau_ck + thue;
            }
            if (dt1.Rows.Cast<DataRow>().Any(x => M.ToDec(x["thue_suati"]) >= 0))
            {
                // r2 sums master totals per hash_inv, and vt2 sums the line amounts per hash_inv.
                // tong_thue_tinh is the tax recomputed from each line's rate.
                var r2 = dt.Rows.Cast<DataRow>().GroupBy(g => g["hash_inv"]).Select(s => new
                {
                    hash_inv = s.Key.ToString(),
                    t_tien_nt0 = s.Sum(t => M.ToDec(t["t_tien_nt0"])),
                    t_tien0 = s.Sum(t => M.ToDec(t["t_tien0"])),
                    t_ck_nt = s.Sum(t => M.ToDec(t["t_ck_nt"])),
                    t_ck = s.Sum(t => M.ToDec(t["t_ck"])),
                    t_thue_nt = s.Sum(t => M.ToDec(t["t_thue_nt"])),
                    t_thue = s.Sum(t => M.ToDec(t["t_thue"])),
                }).ToArray();

                var vt1 = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(d => d["hash_inv"]);
                var vt2 = vt1.Select(d => new
                {
                    hash_inv = d.Key.ToString(),
                    tong_tien_nt0 = d.Sum(x => M.ToDec(x["tien_nt0"])),
                    tong_tien0 = d.Sum(x => M.ToDec(x["tien0"])),
                    tong_thue_nt = d.Sum(x => M.ToDec(x["thue_nt"])),
                    tong_thue = d.Sum(x => M.ToDec(x["thue"])),
                    tong_ck_nt = d.Sum(x => M.ToDec(x["ck_nt"])),
                    tong_ck = d.Sum(x => M.ToDec(x["ck"])),
                    tong_thue_tinh = d.Sum(x => (M.ToDec(x["tien0"]) - M.ToDec(x["ck"])) * M.ToDec(x["thue_suati"]) / 100),
                }).ToArray();
                DataRow dr;
                foreach (var r1 in vt2)
                {
                    var r3 = r2.FirstOrDefault(y => y.hash_inv == r1.hash_inv);
                    // sua_thue is flagged when the invoice tax differs from the tax recomputed
                    // from line rates, even if the other sums match.
                    if (r3.t_thue != r1.tong_thue_tinh) r["sua_thue"] = 1;
                    // Invoices whose master totals equal their line sums in both currencies need
                    // no adjustment.
                    if (r3.t_tien_nt0 == r1.tong_tien_nt0 && r3.t_tien0 == r1.tong_tien0 && r3.t_thue_nt == r1.tong_thue_nt && r3.t_thue == r1.tong_thue)
                        continue;

                    // A zero master tax removes tax from every line of that invoice and lowers tt
                    // by the removed amount.
                    if (r3.t_thue == 0)
                    {
                        foreach (DataRow m in dt1.Rows)
                        {
                            if (m["hash_inv"].ToString() != r1.hash_inv) continue;
                            m["tt_nt"] = M.ToDec(m["tt_nt"]) - M.ToDec(m["thue_nt"]);
                            m["tt"] = M.ToDec(m["tt"]) - M.ToDec(m["thue"]);
                            m["thue_nt"] = 0;
                            m["thue"] = 0;
                        }
                    }
                    else
                    {
                        // Otherwise the whole tax difference goes to the line with the largest
                        // tax. Example: master t_thue 1000 and line sum 999 add 1 to that line's
                        // thue and tt.
                        dr = dt1.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == r1.hash_inv).OrderByDescending(a => M.ToDec(a["thue"])).FirstOrDefault();
                        if (dr != null)
                        {
                            dr["thue_nt"] = M.ToDec(dr["thue_nt"]) + (r3.t_thue_nt - r1.tong_thue_nt);
                            dr["thue"] = M.ToDec(dr["thue"]) + (r3.t_thue - r1.tong_thue);
                            dr["tt_nt"] = M.ToDec(dr["tt_nt"]) + (r3.t_thue_nt - r1.tong_thue_nt);
                            dr["tt"] = M.ToDec(dr["tt"]) + (r3.t_thue - r1.tong_thue);
                        }
                    }
                    // The amount adjustment runs only when the invoice has nonzero foreign amount
                    // and discount totals and at least one of them differs from the line sums.
                    if (r3.t_tien_nt0 == 0 || r3.t_ck_nt == 0) continue;
                    if (r3.t_tien_nt0 == r1.tong_tien_nt0 && r3.t_ck_nt == r1.tong_ck_nt) continue;

                    dr = dt1.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == r1.hash_inv).
                           OrderByDescending(a => M.ToDec(a["tien0"])).FirstOrDefault();
                    if (dr != null)
                    {
                        var tien_nt = r3.t_tien_nt0 - r1.tong_tien_nt0;
                        var tien = r3.t_tien0 - r1.tong_tien0;
                        dr["tien_nt"] = M.ToDec(dr["tien_nt"]) + tien_nt;
                        dr["tien"] = M.ToDec(dr["tien"]) + tien;
                        dr["tien_nt0"] = M.ToDec(dr["tien_nt0"]) + tien_nt;
                        dr["tien0"] = M.ToDec(dr["tien0"]) + tien;
                        dr["ck_nt"] = M.ToDec(dr["ck_nt"]) + (r3.t_ck_nt - r1.tong_ck_nt);
                        dr["ck"] = M.ToDec(dr["ck"]) + (r3.t_ck - r1.tong_ck);
                        dr["tien_sau_ck_nt"] = M.ToDec(dr["tien_nt0"]) - M.ToDec(dr["ck_nt"]);
                        dr["tien_sau_ck"] = M.ToDec(dr["tien0"]) - M.ToDec(dr["ck"]);
                        dr["tt_nt"] = M.ToDec(dr["tien_sau_ck_nt"]) + M.ToDec(dr["thue_nt"]);
                        dr["tt"] = M.ToDec(dr["tien_sau_ck"]) + M.ToDec(dr["thue"]);
                    }
                }
            }

            Mst_count = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["mst_inv"]).Count();

            // With Gop_tt_thue 1 or null, lines other than tchat 4 are grouped by invoice
            // identity, tax code and rate into one tax row each. Otherwise each line gives its own
            // row. The tchat test is not trimmed, negative rates become 0, and rows are ordered by
            // stt_rec0.
            var arrInv = Hddv.Loc.Gop_tt_thue == "1" || Hddv.Loc.Gop_tt_thue == null ? ds.Tables[1].DefaultView.Cast<DataRowView>().Where(x => x["tchat"].ToString() != "4")
                .GroupBy(a => new
                {
                    hash_inv = a["hash_inv"],
                    mst_inv = a["mst_inv"],
                    kh_mau_hd = a["kh_mau_hd"],
                    ngay_ct0 = a["ngay_ct0"],
                    so_seri0 = a["so_seri0"],
                    so_ct0 = a["so_ct0"],
                    ma_thue_i = a["ma_thue_i"].ToString().Trim(),
                    thue_suat = a["thue_suati"],
                }).Select(b => new InvoiceGroup
                {
                    stt_rec0 = b.First()["stt_rec0"],
                    ten_vt_inv = b.First()["ten_vt_inv"],
                    hash_inv = b.Key.hash_inv,
                    mst_inv = b.Key.mst_inv,
                    ten_kh_inv = b.First()["ten_kh_inv"],
                    dia_chi_t = b.First()["dia_chi_t"],
                    kh_mau_hd = b.Key.kh_mau_hd,
                    ngay_ct0 = b.Key.ngay_ct0,
                    so_seri0 = b.Key.so_seri0,
                    so_ct0 = b.Key.so_ct0,
                    t_tien_nt = b.Sum(x => M.ToDec(x["tien_sau_ck_nt"])),
                    t_tien = b.Sum(x => M.ToDec(x["tien_sau_ck"])),
                    ma_thue = b.Key.ma_thue_i,
                    thue_suat = M.ToDec(b.Key.thue_suat) < 0 ? 0 : M.ToDec(b.Key.thue_suat),
                    t_thue_nt = b.Sum(x => M.ToDec(x["thue_nt"])),
                    t_thue = b.Sum(x => M.ToDec(x["thue"])),
                }).OrderBy(c => c.stt_rec0).ToArray() :
                ds.Tables[1].DefaultView.Cast<DataRowView>().Where(x => x["tchat"].ToString() != "4")
                .Select(b => new InvoiceGroup
                {
                    stt_rec0 = b["stt_rec0"],
                    ten_vt_inv = b["ten_vt_inv"],
                    hash_inv = b["hash_inv"],
                    mst_inv = b["mst_inv"],
                    ten_kh_inv = b["ten_kh_inv"],
                    dia_chi_t = b["dia_chi_t"],
                    kh_mau_hd = b["kh_mau_hd"],
                    ngay_ct0 = b["ngay_ct0"],
                    so_seri0 = b["so_seri0"],
                    so_ct0 = b["so_ct0"],
                    t_tien_nt = M.ToDec(b["tien_sau_ck_nt"]),
                    t_tien = M.ToDec(b["tien_sau_ck"]),
                    ma_thue = b["ma_thue_i"].ToString().Trim(),
                    thue_suat = M.ToDec(b["thue_suati"]) < 0 ? 0 : M.ToDec(b["thue_suati"]),
                    t_thue_nt = M.ToDec(b["thue_nt"]),
                    t_thue = M.ToDec(b["thue"]),
                }).OrderBy(c => c.stt_rec0).ToArray();
            // Each group becomes a table 2 row with a blank ma_kh and the tax account looked up
            // for its tax code. PNB also sets loai_hd to 2.
            foreach (var a in arrInv)
            {
                DataRow r1 = ds.Tables[2].NewRow();
                r1["stt_rec"] = r["stt_rec"];
                r1["stt_rec0"] = a.stt_rec0;
                r1["hash_inv"] = a.hash_inv;
                r1["ma_ct"] = Imex.Ma_ct;
                r1["ma_ms"] = Hddv.Loc.Ma_ms;
                if (Imex.Ma_ct == "PNB") r1["loai_hd"] = "2";
                r1["kh_mau_hd"] = a.kh_mau_hd;
                r1["ngay_ct0"] = a.ngay_ct0;
                r1["so_seri0"] = a.so_seri0;
                r1["so_ct0"] = a.so_ct0;
                r1["ten_vt"] = a.ten_vt_inv;
                r1["ma_kh"] = "";
                r1["ten_kh"] = a.ten_kh_inv;
                r1["dia_chi"] = a.dia_chi_t;
                r1["ma_so_thue"] = a.mst_inv;
                r1["ma_thue"] = a.ma_thue;
                r1["tk_thue_no"] = Dmthue.GetTk_thue(a.ma_thue);
                r1["t_tien_nt"] = a.t_tien_nt;
                r1["t_tien"] = a.t_tien;
                r1["thue_suat"] = a.thue_suat;
                r1["t_thue_nt"] = a.t_thue_nt;
                r1["t_thue"] = a.t_thue;
                r1["t_tt_nt"] = a.t_tien_nt + a.t_thue_nt;
                r1["t_tt"] = a.t_tien + a.t_thue;
                // For a foreign currency the base tax is recomputed from the rate. Example: t_tien
                // 2000000 at thue_suat 10 gives t_thue 200000 and t_tt 2200000.
                if (ma_nt != DalnoLio.StartupBase.M_MA_NT0)
                {
                    decimal thue_ = SysFunc.Round((a.thue_suat * a.t_tien) / 100, Var.M_ROUND);
                    r1["t_thue"] = thue_;
                    r1["t_tt"] = a.t_tien + thue_;
                }
                ds.Tables[2].Rows.Add(r1);
            }
        }
        /// <summary>
        /// Looks up the master's ma_kh in Dmkh. When found, it sets ma_nx from the account and
        /// takes the payment terms. The terms go on the master only when table 2 shows at most one
        /// row. Every table 2 row then receives the terms, tk_du from ma_nx, and ma_kh when
        /// allowed.
        /// </summary>
        private static void UpdateKH(Ds ds)
        {
            if (ds == null || ds.Tables.Count == 0) return;
            Tbl lmaster = ds.Tables[0];
            if (lmaster.Rows.Count == 0) return;
            DataRow lMaster = lmaster.Rows[0];
            if (!lmaster.Columns.Contains("ma_kh") && !lmaster.Columns.Contains("ma_nx")) return;
            Tbl t_kh = Dmkh.GetListBykh(lMaster["ma_kh"].ToString().Trim());

            Obj ma_thck = "";
            // These defaults, an empty ma_thck and a han_tt of 0, are written to table 2 when the
            // customer is not found.
            Obj han_tt = 0;
            if (t_kh.Rows.Count > 0)
            {
                lMaster["ma_nx"] = t_kh.Rows[0]["tk"];
                ma_thck = t_kh.Rows[0]["ma_thck"];
                han_tt = t_kh.Rows[0]["han_tt"];
                if (lmaster.Columns.Contains("ma_thckhd") && lmaster.Columns.Contains("han_tthd"))
                {
                    if (ds.Tables[2].DefaultView.Count <= 1)
                    {
                        lMaster["ma_thckhd"] = ma_thck;
                        lMaster["han_tthd"] = han_tt;
                    }
                }
            }
            if (ds.Tables.Count < 3) return;
            Tbl xdetail = ds.Tables[2];
            Dictionary<string, string> dicMatch = new Dictionary<string, string>();
            if (xdetail.Columns.Contains("tk_du")) dicMatch.Add("tk_du", "ma_nx");
            // ma_kh is copied to the tax rows for every code except PNC, and for PNC only when a
            // single supplier tax code was counted.
            if (Mst_count == 1 || Imex.Ma_ct != "PNC")
                if (xdetail.Columns.Contains("ma_kh")) dicMatch.Add("ma_kh", "ma_kh");

            foreach (DataRow xrow in xdetail.Rows)
            {
                if (xdetail.Columns.Contains("ma_thck") && xdetail.Columns.Contains("han_tt"))
                {
                    xrow["ma_thck"] = ma_thck;
                    xrow["han_tt"] = han_tt;
                }
                foreach (var g in dicMatch)
                    xrow[g.Key] = lMaster[g.Value];
            }
        }
        /// <summary>
        /// Turns each fee in the merged LPhi table into an extra detail line numbered after the
        /// highest existing stt_rec0. When M_THU_HO_NCT is 1, it first recreates is_tlphi as a bool
        /// column that defaults to false.
        /// </summary>
        private static void AddFee(Ds dsinv, Ds dstrans)
        {
            if (dstrans.Tables.Count < 2) return;
            if (Imex.M_THU_HO_NCT == "1")
            {
                if (dstrans.Tables[1].Columns.Contains("is_tlphi")) dstrans.Tables[1].Columns.Remove("is_tlphi");
                DataColumn col = new DataColumn("is_tlphi", typeof(bool)); col.DefaultValue = false;
                dstrans.Tables[1].Columns.Add(col);
            }
            if (!dsinv.Tables.Contains("LPhi")) return;
            var dt1 = dsinv.Tables["LPhi"];
            var ms = dstrans.Tables[0];
            var ct = dstrans.Tables[1];
            if (ms.Rows.Count == 0) return;
            if (!dt1.Columns.Contains("TLPhi") || !dt1.Columns.Contains("TPhi")) return;
            DataRow r = ms.Rows[0];
            var stt_rec = r["stt_rec"].ToString();
            var stt_rec_max = ct.Rows.Cast<DataRow>().Select(x => x["stt_rec0"].ToString()).Max();
            int stt_rec0 = M.TryToInt(stt_rec_max) + 1;
            bool b_co_ck_nt = false;
            if (ct.Columns.Contains("thu_ho") && ct.Columns.Contains("thu_ho_nt")) b_co_ck_nt = true;
            foreach (DataRow r1 in dt1.Rows)
            {
                object tien_nt = r1["TPhi"];
                // Fees with no TPhi value are skipped.
                if (tien_nt == null || tien_nt == DBNull.Value || (string)tien_nt == string.Empty) continue;
                DataRow r2 = ct.NewRow();
                r2["stt_rec"] = stt_rec;
                r2["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, stt_rec0++);
                r2["ma_ct"] = Imex.Ma_ct;
                // ngay_ct0 is set to DateTime.MaxValue on fee lines rather than an invoice date.
                r2["ngay_ct0"] = DateTime.MaxValue;
                r2["ten_vt_inv"] = r2["ten_vt"] = r2["dien_giaii"] = r1["TLPhi"];
                // The fee amount fills every price and amount column in both currencies with
                // quantity 1, so price equals amount.
                r2["tien_sau_ck_nt"] = r2["gia_nt"] = r2["tien_nt"] = r2["tt_nt"] = r2["gia_nt0"] = r2["tien_nt0"] = r2["gia_sau_ck_nt"] = Mapping.ToDec(tien_nt.ToString());
                r2["tien_sau_ck"] = r2["gia"] = r2["tien"] = r2["tt"] = r2["gia0"] = r2["tien0"] = r2["gia_sau_ck"] = Mapping.ToDec(tien_nt.ToString());
                r2["so_luong"] = 1;
                // When the detail has both thu_ho columns, they receive the fee amount as well.
                if (b_co_ck_nt) r2["thu_ho"] = r2["thu_ho_nt"] = r2["tien_nt"];
                if (Imex.M_THU_HO_NCT == "1") r2["is_tlphi"] = true;
                ct.Rows.Add(r2);
            }
        }

        /// <summary>
        /// Carries one table 2 source row built in Calculate. The object members hold raw cell
        /// values from the first line of a group or from a single line, and the decimal members
        /// hold the sums.
        /// </summary>
        public class InvoiceGroup
        {
            public object stt_rec0 { get; set; }
            public object ten_vt_inv { get; set; }
            public object hash_inv { get; set; }
            public object mst_inv { get; set; }
            public object ten_kh_inv { get; set; }
            public object dia_chi_t { get; set; }
            public object kh_mau_hd { get; set; }
            public object ngay_ct0 { get; set; }
            public object so_seri0 { get; set; }
            public object so_ct0 { get; set; }
            public decimal t_tien_nt { get; set; }
            public decimal t_tien { get; set; }
            public string ma_thue { get; set; }
            public decimal thue_suat { get; set; }
            public decimal t_thue_nt { get; set; }
            public decimal t_thue { get; set; }
        }
    }
}
