/*
 * Imports purchase invoices into a copy of the caller's DataSet, where table 0 holds one header
 * row per invoice and table 1 holds the line items. Import takes each entry either as a file on
 * disk, read and mapped, or as an id passed to a stored procedure. Each invoice is tagged with its
 * hash, then merged into a shared result set that has no primary keys. Calculate then converts
 * currency and rebuilds per-line amounts, tax, discount and price, reconciles line totals with
 * header totals per hash, and can fold tax into amounts or collapse lines through Group1 or
 * Group2. A dialog bound to the result decides whether the set is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using JalroTra;
using static JalroTra.Sys;
using LorlaNor;
using System.Data.SqlClient;
using static DalnoLio.DataExtensions;

namespace TordaZo
{
    public partial class ImexHD5
    {
        #region Import
        /// <summary>
        /// Khai báo các dòng dữ liệu lưu
        /// </summary>
        public static DataSet Import(string stt_rec, string ma_ct, DataSet ds, string[] filenames)
        {
            // At least a header table and a detail table are required; any failed check in this
            // method returns null, and the caller gets nothing partial.
            if (ds == null || ds.Tables.Count < 2)
                return null;
            if (filenames == null || filenames.Length == 0)
                return null;
            
            // The extension is compared in lower case, so ".HTML" entries are dropped too; if only
            // html entries were given, the import stops.
            var files = filenames.Where(x => System.IO.Path.GetExtension(x.ToLower()) != ".html")
                ?.ToArray();
            if (files.Length == 0)
                return null;

            // Columns are added to the caller's set before cloning, so every clone below carries
            // them even when the caller's schema lacked them.
            AddColumn(ds);

            // Clone copies the schema only, so the working set starts with no rows and the
            // caller's data is left out of the result.
            ds = ds.Clone();
            // With no primary key, Merge appends every incoming row instead of matching it to an
            // existing row with the same key, so lines from several invoices can coexist.
            ds.Tables[0].PrimaryKey = null;
            ds.Tables[1].PrimaryKey = null;
            if (ds.Tables.Count > 2)
                ds.Tables[2].PrimaryKey = null;

            // The detector is built on the working set, which later receives all merged rows;
            // CheckInvoice and DetectDV run after the loop, once it is filled.
            var detector = new Detector(ds);

            var hash_inv = files.Select(x =>
            {
                return Ult.GetInvHash(x); 
            })
                .ToArray();
            // All hashes are checked up front, before any file is read or any procedure is called.
            if (detector.CheckHash(hash_inv) == false)
                return null;
           

            foreach (var filename in files)
            {
                // Each entry gets its own empty clone, so reading or mapping one invoice cannot
                // touch rows already merged into ds.
                var dsx = ds.Clone();
                // An entry that is not an existing path is taken as an id for the stored
                // procedure.
                if (System.IO.File.Exists(filename))
                {
                    var dsy = Ult.ReadXml(filename); // Đọc dữ liệu hóa đơn
                    if (dsy == null)
                        return null;

                    var mapping = new Mapping(stt_rec, ma_ct, dsy, dsx);
                    mapping.Map();
                    // A mapping that yields no header row aborts the whole import, not just this
                    // file.
                    if (dsx.Tables[0].Rows.Count == 0)
                    {
                        Ult.Msg.Show(21, "Dữ liệu mẫu không hợp lệ!");
                        return null;
                    }
                }
                else
                {
                    // Là fileid
                    var cmd = new SqlCommand("EXEC [Hddv_GetImexData] @Id_hd, @Ma_ct");
                    // The id goes to the procedure as stt_rec would not; note the procedure
                    // receives Imex.Ma_ct, not the ma_ct argument.
                    cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = filename; // fileid
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Imex.Ma_ct; // ma_ct

                    var dt = Sql.ExcuteReader(cmd);
                    // The result needs a header table with at least one row and a detail table.
                    if (dt == null || dt.Tables.Count < 2 || dt.Tables[0].Rows.Count == 0)
                        return null;

                    // These key columns are added to the procedure's tables before filling them,
                    // since the loops below write to them by name.
                    dt.Tables[0].Columns.Add("stt_rec");
                    dt.Tables[0].Columns.Add("ma_ct");

                    dt.Tables[1].Columns.Add("stt_rec");
                    dt.Tables[1].Columns.Add("stt_rec0");
                    dt.Tables[1].Columns.Add("ma_ct");

                    foreach (DataRow row in dt.Tables[0].Rows)
                    {
                        row["stt_rec"] = stt_rec;
                        row["ma_ct"] = Imex.Ma_ct;
                    }

                    // Line numbers restart at 1 for each id and are formatted with
                    // Var.M_FORMAT_STT_REC0.
                    var stt_rec0 = 1;
                    foreach (DataRow row in dt.Tables[1].Rows)
                    {
                        row["stt_rec"] = stt_rec;
                        row["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, stt_rec0++);
                        row["ma_ct"] = Imex.Ma_ct;
                    }

                    // Merge without a schema action adds any extra columns from the procedure
                    // result to dsx; they are dropped later when dsx is merged into ds.
                    dsx.Tables[0].Merge(dt.Tables[0]);
                    dsx.Tables[1].Merge(dt.Tables[1]);
                }

                // The same hash used by CheckHash is written to the header and to every line, and
                // it later keys the discount transfer, totals and reconciliation in Calculate.
                var hash = Ult.GetInvHash(filename);
                var row_hd = dsx.Tables[0].Rows[0];
                row_hd["hash_inv"] = hash;
                foreach (DataRow row in dsx.Tables[1].Rows)
                {
                    row["hash_inv"] = hash;
                    // Lines copy the invoice date, series and number from header row 0, which
                    // Group2 later uses as grouping keys.
                    row["ngay_ct0"] = row_hd["ngay_ct0"];
                    row["so_seri0"] = row_hd["so_seri0"];
                    row["so_ct0"] = row_hd["so_ct0"];
                }

                foreach (DataTable dt in dsx.Tables)
                {
                    // Import thì không gán data nếu khác schema
                    var dt2 = ds.Tables[dt.TableName];
                    // MissingSchemaAction.Ignore drops columns that ds lacks, and preserveChanges
                    // true keeps existing values, so each invoice's rows are appended to the
                    // shared tables.
                    dt2.Merge(dt, true, MissingSchemaAction.Ignore);
                }
            }

            // Check dữ liệu Import
            var xdt = ds.Tables[0];
            if (xdt.Rows.Count == 0)
                return null;
            // Distinct tax codes across all header rows must number at most one, so one import
            // batch covers a single supplier.
            if (xdt.Rows.Cast<DataRow>().Select(x => x["mst_inv"].ToString()).Distinct().Count() > 1)
            {
                    Ult.Msg.Show(33, "Không thể import hóa đơn của 2 nhà cung cấp khác nhau!");
                    return null;
            }

            // Gọi chức năng kiểm tra import
            var xrow = xdt.Rows[0];
            if (detector.CheckInvoice() == false)
                return null;
            Calculate(ds); // Tính toán lại và Phải để trước khi Check sửa thuế

            var xdts = ds.Tables[1];
            // The flag is set only if the header schema has the column, and it uses the line
            // values already recalculated by Calculate.
            if (xdt.Columns.Contains("sua_tien"))
                xrow["sua_tien"] = Detector.CheckSuatien(xdts);

            detector.DetectDV(); // Tìm dịch vụ được mua
            var form = new FrmInvHD5 { DataSource = ds };
            var flag = form.ShowDialog();
            // A dialog result other than true, including null, discards the whole import.
            return flag == true
                ? ds
                : null;
        }
        #endregion

        #region Support Functions
        /// <summary>
        /// Adds each working column only if it is missing; columns added without a type are
        /// strings, and existing columns keep their type.
        /// </summary>
        static void AddColumn(DataSet ds)
        {
            var dt_hd = ds.Tables[0];
            var dt_ct = ds.Tables[1];

            if (!dt_hd.Columns.Contains("ten_kh_inv"))
                dt_hd.Columns.Add("ten_kh_inv");
            if (!dt_hd.Columns.Contains("mst_inv"))
                dt_hd.Columns.Add("mst_inv");
            if (!dt_hd.Columns.Contains("hash_inv"))
                dt_hd.Columns.Add("hash_inv");
            if (!dt_hd.Columns.Contains("t_tien"))
                dt_hd.Columns.Add("t_tien", typeof(decimal));

            if (!dt_ct.Columns.Contains("mst_inv"))
                dt_ct.Columns.Add("mst_inv");
            if (!dt_ct.Columns.Contains("ma_vt_inv"))
                dt_ct.Columns.Add("ma_vt_inv");
            if (!dt_ct.Columns.Contains("ten_vt_inv"))
                dt_ct.Columns.Add("ten_vt_inv");
            if (!dt_ct.Columns.Contains("dvt_inv"))
                dt_ct.Columns.Add("dvt_inv");
            if (!dt_ct.Columns.Contains("tchat"))
                dt_ct.Columns.Add("tchat");
            if (!dt_ct.Columns.Contains("tien_truoc_ck"))
                dt_ct.Columns.Add("tien_truoc_ck", typeof(decimal));

            if (!dt_ct.Columns.Contains("tt_nt"))
                dt_ct.Columns.Add("tt_nt", typeof(decimal));
            if (!dt_ct.Columns.Contains("tt"))
                dt_ct.Columns.Add("tt", typeof(decimal));
    
            if (!dt_ct.Columns.Contains("ma_thue_i"))
                dt_ct.Columns.Add("ma_thue_i");
            if (!dt_ct.Columns.Contains("thue_suati"))
                dt_ct.Columns.Add("thue_suati", typeof(decimal));

            if (!dt_ct.Columns.Contains("gia0"))
                dt_ct.Columns.Add("gia0", typeof(decimal));

            if (!dt_ct.Columns.Contains("hash_inv"))
                dt_ct.Columns.Add("hash_inv");
            if (!dt_ct.Columns.Contains("ngay_ct0"))
                dt_ct.Columns.Add("ngay_ct0", typeof(DateTime));
            if (!dt_ct.Columns.Contains("so_seri0"))
                dt_ct.Columns.Add("so_seri0");
            if (!dt_ct.Columns.Contains("so_ct0"))
                dt_ct.Columns.Add("so_ct0");
        }
        /// <summary>
        /// Recalculates in a fixed order: header currency conversion, moving discount lines into
        /// the header, deleting them, per-line amounts, reconciliation with header totals, netting
        /// discounts, optional tax folding and optional grouping. Later steps read the values
        /// written by earlier ones.
        /// </summary>
        private static void Calculate(DataSet ds)
        {
            // Tính thêm các cột khác
            // Dữ liệu hóa đơn
            var dt_hd = ds.Tables[0];
            var dt_ct = ds.Tables[1];
            if (dt_hd == null || dt_hd.Rows.Count == 0)
                return;
            var row_hd = dt_hd.Rows[0];

            // Only header row 0 supplies the supplier code, currency and rate used for every row
            // below.
            var mst_inv = row_hd["mst_inv"].ToString().Trim();
            row_hd["ma_so_thue"] = mst_inv;

            var ma_nt = row_hd["ma_nt"].ToString().Trim();
            // The invoice's own rate is kept in ty_giaf before ty_gia is replaced by the rate
            // GetRate returns for the currency.
            row_hd["ty_giaf"] = row_hd["ty_gia"];
            var ty_giaf = row_hd["ty_gia"].ToDec();
            var ty_gia = JalroTra.Sys.Data.Dmnt.GetRate(ma_nt, ty_giaf);
            row_hd["ty_gia"] = ty_gia;

            // Derived amounts such as qty times price are rounded with the base precision for base
            // currency and the foreign precision otherwise.
            var rou = ma_nt == JalroTra.StartupBase.M_MA_NT0 ? JalroTra.Sys.Var.M_ROUND : JalroTra.Sys.Var.M_ROUND_NT;

            foreach (DataRow row in dt_hd.Rows)
            {
                // Both document dates are set to the invoice date.
                row["ngay_lct"] = row["ngay_ct"] = row["ngay_ct0"];

                decimal t_tien2 = row["t_tien2"].ToDec();
                decimal t_thue = row["t_thue"].ToDec();
                decimal t_ck = row["t_ck"].ToDec();
                // Foreign invoice: header totals become base amounts, e.g. t_tien2 100 at rate
                // 25000 gives 2,500,000; the _nt columns are not touched here.
                if (ma_nt != JalroTra.StartupBase.M_MA_NT0)
                {
                    row["t_tien2"] = (t_tien2 * ty_gia).Round(JalroTra.Sys.Var.M_ROUND);
                    row["t_thue"] = (t_thue * ty_gia).Round(JalroTra.Sys.Var.M_ROUND);
                    row["t_ck"] = (t_ck * ty_gia).Round(JalroTra.Sys.Var.M_ROUND);
                }
                else
                {
                    // Base currency: foreign and base columns are made equal after rounding.
                    row["t_tien_nt2"] = row["t_tien2"] = t_tien2.Round(JalroTra.Sys.Var.M_ROUND);
                    row["t_thue_nt"] = row["t_thue"] = t_thue.Round(JalroTra.Sys.Var.M_ROUND);
                    row["t_ck_nt"] = row["t_ck"] = t_ck.Round(JalroTra.Sys.Var.M_ROUND);
                }
            }

            if (dt_ct == null || dt_ct.Rows.Count == 0) return;

            // Selects lines of kind "3", and lines of kind "4" with a nonzero amount.
            var khac = dt_ct.Rows.Cast<DataRow>().Where(x =>
            {
                var tchat = x["tchat"].ToString().Trim();
                if (tchat == "3" || (tchat == "4" && x["tien2"].ToDec() != 0)) // Loại dòng chiết khấu
                    return true;
                return false;
            })
                .ToArray();

            /* 
             * Xử lý chiết khấu nằm trong 1 dòng chi tiết riêng biệt 
             * Chuyển dòng chiết khấu sang bảng hóa đơn
             */
            var dt = dt_ct.CopySelectedColumns(khac,
                new Dictionary<string, string> { { "tien2", "t_ck" }, { "tien_nt2", "t_ck_nt" } },
                new[] { "hash_inv", "tien2", "tien_nt2" });
            // The selected lines' hash_inv, tien2 and tien_nt2 are passed with tien2 renamed t_ck
            // and tien_nt2 renamed t_ck_nt, and the header is updated with hash_inv as key, so
            // their amounts go to the header discount.
            dt_hd.UpdateColumnsByKey(dt, "hash_inv",
                new Dictionary<string, string> { { "t_ck", "t_ck" }, { "t_ck_nt", "t_ck_nt" } });

            /* Vẫn tính lại bảng chi tiết, fix lại số tiền theo nguyên tệ
             * Tất cả thứ đều phải nhân qua nguyên tệ và không làm tròn nguyên tệ
             */
            var del = new HashSet<DataRow>(khac.Concat(dt_ct.Rows.Cast<DataRow>().Where(x =>
            {
                // Kind "4" lines are removed when they have an amount, or when M_IMEX_HDDV_TCHAT4
                // is "0"; zero-amount kind "4" lines survive otherwise. The HashSet holds each row
                // once, though a nonzero kind "4" line is in both sources.
                return x["tchat"].ToString().Trim() == "4" &&
                (
                        x["tien2"].ToDec() != 0 ||
                        Var["M_IMEX_HDDV_TCHAT4"].ToString() == "0"
                    );
            })));
            foreach (var row in del)
                row.Delete();
            // After AcceptChanges, deleted rows no longer sit in Rows, so the loops below never
            // read a deleted row.
            dt_ct.AcceptChanges(); // Có accept changes mới clone được
            // Tìm ck ở chi tiết
            Ult.Pb.Ck(ds);

            // Tính lại thuế
            Ult.Pb.Thue(ds);

            // Per line, tien ends as the amount before discount, ck as the discount, thue as tax
            // on (tien - ck), and gia as the net unit price; foreign lines keep invoice-currency
            // values in the _nt columns.
            foreach (DataRow row in dt_ct.Rows)
            {
                row["mst_inv"] = mst_inv;
                row["dien_giaii"] = row["ten_vt_inv"];
                row["dvt"] = row["dvt_inv"];
                decimal so_luong = row["so_luong"].ToDec();
                decimal gia = row["gia0"].ToDec();
                decimal tien = row["tien2"].ToDec();
                decimal thue = row["thue"].ToDec();
                decimal thue_suati = row["thue_suati"].ToDec();
                row["tk_thue_i"] = Dmthue.GetTk_thue(row["ma_thue_i"].ToString());

                decimal ck = row["ck"].ToDec();
                // In base currency the raw values are rounded first, so the equality checks below
                // compare rounded figures.
                if (ma_nt == JalroTra.StartupBase.M_MA_NT0)
                {
                    row["tien2"] = tien = tien.Round(JalroTra.Sys.Var.M_ROUND);
                    row["thue"] = thue = thue.Round(JalroTra.Sys.Var.M_ROUND);
                    row["ck"] = ck = ck.Round(JalroTra.Sys.Var.M_ROUND);
                }

                if (ck != 0)
                {
                    decimal tien_truoc_ck = row["tien_truoc_ck"].ToDec();
                    // With qty 10, gia0 100, ck 50, tien2 950 and no tien_truoc_ck, tien_truoc_ck
                    // becomes 1000 (not stored); 1000 - 50 = 950 matches, so tien becomes 1000. If
                    // tien_truoc_ck is 1000 but tien2 is already 1000, the mismatch recomputes
                    // tien as 1000 and the next test leaves it there.
                    if (so_luong != 0 && gia != 0)
                    {
                        if (tien_truoc_ck == 0)
                            tien_truoc_ck = (so_luong * gia).Round(rou);
                        else if (tien_truoc_ck - ck != tien)
                            row["tien2"] = tien_truoc_ck = tien = (so_luong * gia).Round(rou);
                    }
                    // Only when the gross minus discount equals the line amount is the line amount
                    // taken as the gross.
                    if (tien_truoc_ck - ck == tien)
                        row["tien2"] = tien = tien_truoc_ck;
                }

                // A negative rate clears the tax and stores rate 0; otherwise a missing tax is
                // derived, e.g. (1000 - 50) * 10 / 100 = 95.
                if (thue_suati < 0)
                {
                    thue = 0;
                    row["thue_suati"] = 0;
                }
                else if (thue == 0 && thue_suati != 0)
                    thue = (tien - ck) * thue_suati / 100;
                // With a discount, the price becomes the net unit price, e.g. (1000 - 50) / 10 =
                // 95.
                if (so_luong != 0 && ck != 0)
                    gia = (tien - ck) / so_luong;

                // tt holds the net amount in invoice currency; the f values keep invoice-currency
                // figures for the _nt columns.
                decimal tien2 = tien - ck;
                decimal tt = tien2;
                decimal fgia = gia;
                decimal ftien = tien;
                decimal fthue = thue;
                decimal fck = ck;
                if (ma_nt == JalroTra.StartupBase.M_MA_NT0)
                {
                    fthue = thue = thue.Round(JalroTra.Sys.Var.M_ROUND);
                    fgia = gia = gia.Round(JalroTra.Sys.Var.M_ROUND_GIA);
                }
                else
                {
                    // Foreign: only tax and price are rounded in foreign precision; amount and
                    // discount are converted unrounded. E.g. 100 amount, 10 discount, 9 tax at
                    // 25000 give tien 2,500,000, ck 250,000, tien2 2,250,000, thue 225,000.
                    fthue = thue.Round(JalroTra.Sys.Var.M_ROUND_NT);
                    fgia = gia.Round(JalroTra.Sys.Var.M_ROUND_GIA_NT);
                    tien = (ftien * ty_gia).Round(JalroTra.Sys.Var.M_ROUND);
                    thue = (fthue * ty_gia).Round(JalroTra.Sys.Var.M_ROUND);
                    gia = (fgia * ty_gia).Round(JalroTra.Sys.Var.M_ROUND);
                    ck = (fck * ty_gia).Round(JalroTra.Sys.Var.M_ROUND);
                    tien2 = tien - ck;
                }
                // Line totals are net plus tax: tt_nt = 90 + 9 = 99 and tt = 2,250,000 + 225,000
                // for the example above.
                row["tien_nt2"] = ftien;
                row["thue_nt"] = fthue;
                row["ck_nt"] = fck;
                row["gia_nt"] = fgia;
                row["tt_nt"] = tt + fthue;
                row["tien2"] = tien;
                row["thue"] = thue;
                row["ck"] = ck;
                row["gia"] = gia;
                row["tt"] = tien2 + thue;
            }
            // Tổng tiền ở hóa đơn
            var indexs = dt_hd.Rows.Cast<DataRow>()
                .GroupBy(g => g["hash_inv"])
                .Select(s => new
                {
                    hash_inv = s.Key.ToString(),
                    t_tien_nt2 = s.Sum(t => t["t_tien_nt2"].ToDec()),
                    t_tien2 = s.Sum(t => t["t_tien2"].ToDec()),
                    t_ck_nt = s.Sum(t => t["t_ck_nt"].ToDec()),
                    t_ck = s.Sum(t => t["t_ck"].ToDec()),
                    t_thue_nt = s.Sum(t => t["t_thue_nt"].ToDec()),
                    t_thue = s.Sum(t => t["t_thue"].ToDec())
                })
                .ToArray();
            // Tổng tiền của tất cả các dòng chi tiết
            var indexs2 = ds.Tables[1].DefaultView.Cast<System.Data.DataRowView>()
                .GroupBy(a => a["hash_inv"])
                .Select(d => new
                {
                    hash_inv = d.Key.ToString(),
                    t_tien_nt2 = d.Sum(x => x["tien_nt2"].ToDec()),
                    t_tien2 = d.Sum(x => x["tien2"].ToDec()),
                    t_thue_nt = d.Sum(x => x["thue_nt"].ToDec()),
                    t_thue = d.Sum(x => x["thue"].ToDec()),
                    t_ck_nt = d.Sum(x => x["ck_nt"].ToDec()),
                    t_ck = d.Sum(x => x["ck"].ToDec())
                })
                .ToArray();
            // Kiểm tra từng số tiền có khớp nhau không
            DataRow ck2 = null;
            // For each hash, line sums are compared with the header totals for amount and tax; the
            // discount totals are used only in the adjustment further down.
            foreach (var index in indexs2)
            {
                // Matching is by the hash text, since both groupings key on hash_inv.
                var index2 = indexs.FirstOrDefault(y => y.hash_inv == index.hash_inv);
                if (index2.t_tien_nt2 != index.t_tien_nt2 ||
                    index2.t_tien2 != index.t_tien2 ||
                    index2.t_thue_nt != index.t_thue_nt ||
                   index2.t_thue != index.t_thue)
                {
                    // The flag is written to header row 0 whatever hash differs.
                    if (dt_hd.Columns.Contains("sua_thue"))
                        row_hd["sua_thue"] = 1;

                    // Tiền thuế không khớp sửa tiền thuế hoặc loại bỏ tiền thuế
                    if (index2.t_thue == 0)
                    {
                        // A header with zero tax clears tax from every line of that invoice and
                        // takes it out of tt as well.
                        foreach (DataRow row in dt_ct.Rows)
                        {
                            if (row["hash_inv"].ToString() != index.hash_inv)
                                continue;

                            row["tt_nt"] = row["tt_nt"].ToDec() - row["thue_nt"].ToDec();
                            row["tt"] = row["tt"].ToDec() - row["thue"].ToDec();

                            row["thue_nt"] = 0;
                            row["thue"] = 0;
                        }
                    }
                    else
                    {
                        ck2 = dt_ct.Rows.Cast<DataRow>()
                            .OrderByDescending(a => a["thue"].ToDec())
                            .Where(z => z["hash_inv"].ToString() == index.hash_inv)
                            .FirstOrDefault();
                        if (ck2 != null)
                        {
                            ck2["thue_nt"] = ck2["thue_nt"].ToDec() + (index2.t_thue_nt - index.t_thue_nt); // Số chênh lệch được cộng vào dòng này
                            ck2["thue"] = ck2["thue"].ToDec() + (index2.t_thue - index.t_thue); // Số chênh lệch được cộng vào dòng này
                        }
                    }

                    // Tiền ở dòng có ck đại diện bị sai số => trừ số này đi.
                    if (index2.t_tien_nt2 != 0 && index2.t_ck_nt != 0)
                    {
                        // When the header has both amount and discount and either differs, the
                        // line with the largest amount absorbs the amount and discount
                        // differences, and its tt is rebuilt as amount - discount + tax.
                        if (index2.t_tien_nt2 != index.t_tien_nt2 ||
                            index2.t_ck_nt  != index.t_ck_nt)
                        {
                            ck2 = dt_ct.Rows.Cast<DataRow>()
                                .OrderByDescending(a => a["tien2"].ToDec())
                                .Where(z => z["hash_inv"].ToString() == index.hash_inv)
                                .FirstOrDefault();
                            if (ck2 != null)
                            {
                                decimal dtien_nt = index2.t_tien_nt2 - index.t_tien_nt2;
                                decimal dtien = index2.t_tien2 - index.t_tien2;

                                ck2["tien_nt2"] = ck2["tien_nt2"].ToDec() + dtien_nt; // Số chênh lệch được cộng vào dòng này
                                ck2["tien2"] = ck2["tien2"].ToDec() + dtien; // Số chênh lệch được cộng vào dòng này

                                ck2["ck_nt"] = ck2["ck_nt"].ToDec() + (index2.t_ck_nt - index.t_ck_nt); // Số chênh lệch được cộng vào dòng này
                                ck2["ck"] = ck2["ck"].ToDec() + (index2.t_ck - index.t_ck); // Số chênh lệch được cộng vào dòng này
                                                                                            // Cập lại tổng tiền
                                ck2["tt_nt"] = ck2["tien_nt2"].ToDec() - ck2["ck_nt"].ToDec() + ck2["thue_nt"].ToDec();
                                ck2["tt"] = ck2["tien2"].ToDec() - ck2["ck"].ToDec() + ck2["thue"].ToDec();
                            }
                        }
                    }
                }
            }
            // Discounts are netted into the amount and zeroed, e.g. tien2 1000 and ck 50 become
            // 950 and 0; tt already holds net plus tax and stays.
            foreach (DataRow row in dt_ct.Rows)
            {
                // Nếu hóa đơn có ck không áp dụng, tách ra thành cột riêng
                var ck = row["ck"].ToDec();
                if (ck == 0)
                    continue;

                row["tien_nt2"] = row["tien_nt2"].ToDec() - row["ck_nt"].ToDec();
                row["tien2"] = row["tien2"].ToDec() - row["ck"].ToDec();
                row["ck_nt"] = row["ck"] = 0;
            }

            // Cấu hình gộp thuế
            if (Hddv.Loc.Gop_thue == "1")
            {
                // Tax is folded into the amount and the tax code and rate are cleared; tt is
                // unchanged since it already includes tax.
                foreach (DataRow row in dt_ct.Rows)
                {
                    // Add tiền thuế vào tiền chính
                    row["tien_nt2"] = row["tien_nt2"].ToDec() + row["thue_nt"].ToDec();
                    row["tien2"] = row["tien2"].ToDec() + row["thue"].ToDec();

                    // Xóa hết số liệu thuế đi
                    row["thue_nt"] = 0;
                    row["thue"] = 0;
                    row["ma_thue_i"] = "00";
                    row["thue_suati"] = 0;
                }
            }

            // Chi tiết
            if (ds.Tables[1].Rows.Count == 0)
                return;

            // Any other value keeps the lines as calculated.
            switch (Hddv.Loc.Gop_ht)
            {
                case "1": // Có dịch vụ
                    Group1(ds);
                    return;
                case "2": // Phần Mềm
                    Group2(ds);
                    return;
            }
        }
        /// <summary>
        /// Replaces all lines with one line built from the line with the largest tien2, holding
        /// summed quantity, amounts, tax, discount and totals; the caller guarantees at least one
        /// line.
        /// </summary>
        private static void Group1(DataSet ds)
        {
            // ItemArray is snapshotted before Clear, because the template row leaves the table
            // with the others.
            var drx = ds.Tables[1].Rows.Cast<DataRow>().OrderByDescending(x => x["tien2"]).First();
            var arr = drx.ItemArray;

            var dvt = drx["dvt_inv"].ToString();
            // Quantity and price stay meaningful only if every line has the same unit ignoring
            // case, e.g. 10 kg and 5 KG give qty 15.
            bool same = true;

            var so_luong = 0m;
            var tien_nt2 = 0m;
            var tien2 = 0m;
            var thue_nt = 0m;
            var thue = 0m;
            var ck_nt = 0m;
            var ck = 0m;
            var tt_nt = 0m;
            var tt = 0m;

            foreach (DataRow row in ds.Tables[1].Rows)
            {
                if (!dvt.Equals(row["dvt_inv"].ToString(), StringComparison.OrdinalIgnoreCase))
                    same = false;
                so_luong += row["so_luong"].ToDec();
                tien_nt2 += row["tien_nt2"].ToDec();
                tien2 += row["tien2"].ToDec();
                thue_nt += row["thue_nt"].ToDec();
                thue += row["thue"].ToDec();
                ck_nt += row["ck_nt"].ToDec();
                ck += row["ck"].ToDec();
                tt_nt += row["tt_nt"].ToDec();
                tt += row["tt"].ToDec();
            }
            // The new row starts as a copy of the template, so fields other than the sums keep the
            // template's values.
            ds.Tables[1].Clear();
            ds.Tables[1].Rows.Add(arr);

            var dr1 = ds.Tables[1].Rows[0];
            var dr = ds.Tables[0].Rows[0];
            var ma_nt = dr["ma_nt"].ToString().Trim();
            // Mixed units zero quantity and prices and blank dvt; with one unit and qty 15 at
            // 1500, the price is 100.
            if (!same)
                so_luong = 0;
            dr1["so_luong"] = so_luong;
            dr1["tien_nt2"] = tien_nt2;
            dr1["tien2"] = tien2;
            // With the same unit but zero total quantity, the template's prices are kept.
            if (same)
            {
                if (ma_nt == StartupBase.M_MA_NT0)
                {
                    if (so_luong != 0)
                        dr1["gia_nt"] = dr1["gia"] = (tien2 / so_luong).Round(JalroTra.Sys.Var.M_ROUND_GIA);
                }
                else
                {
                    if (so_luong != 0)
                    {
                        dr1["gia_nt"] = (tien_nt2 / so_luong).Round(JalroTra.Sys.Var.M_ROUND_GIA_NT);
                        dr1["gia"] = (tien2 / so_luong).Round(JalroTra.Sys.Var.M_ROUND_GIA);
                    }
                }
            }
            else
            {
                dr1["so_luong"] = dr1["gia_nt"] = dr1["gia"] = 0;
                dr1["dvt"] = "";
            }

            dr1["thue_nt"] = thue_nt;
            dr1["thue"] = thue;
            dr1["ck_nt"] = ck_nt;
            dr1["ck"] = ck;
            dr1["tt_nt"] = tt_nt;
            dr1["tt"] = tt;
        }
        /// <summary>
        /// Same collapse as Group1, once per group of lines sharing supplier, invoice date, series,
        /// number, trimmed tax code and rate, so lines with different tax keep separate rows.
        /// </summary>
        private static void Group2(DataSet ds)
        {
            // GroupBy is lazy and is only enumerated after the Clear below; grouping a Copy keeps
            // the source rows outside the cleared table. Anonymous-type keys compare each member
            // by value.
            var indexs = ds.Tables[1].Copy().Rows.Cast<DataRow>()
                .GroupBy(a => new
                {
                    a1 = a["mst_inv"],
                    a2 = a["ngay_ct0"],
                    a3 = a["so_seri0"],
                    a4 = a["so_ct0"],
                    a5 = a["ma_thue_i"].ToString().Trim(),
                    a6 = a["thue_suati"]
                });

            ds.Tables[1].Clear();
            foreach (var index in indexs)
            {
                // Each group's template is its own line with the largest tien2.
                var dr1 = index.OrderByDescending(x => x["tien2"]).First();
                var arr = dr1.ItemArray;

                var dvt = dr1["dvt_inv"].ToString();
                bool same = true;

                var so_luong = 0m;
                var tien_nt2 = 0m;
                var tien2 = 0m;
                var thue_nt = 0m;
                var thue = 0m;
                var ck_nt = 0m;
                var ck = 0m;
                var tt_nt = 0m;
                var tt = 0m;

                foreach (DataRow row in index)
                {
                    if (!dvt.Equals(row["dvt_inv"].ToString(), StringComparison.OrdinalIgnoreCase))
                        same = false;
                    so_luong += row["so_luong"].ToDec();
                    tien_nt2 += row["tien_nt2"].ToDec();
                    tien2 += row["tien2"].ToDec();
                    thue_nt += row["thue_nt"].ToDec();
                    thue += row["thue"].ToDec();
                    ck_nt += row["ck_nt"].ToDec();
                    ck += row["ck"].ToDec();
                    tt_nt += row["tt_nt"].ToDec();
                    tt += row["tt"].ToDec();
                }

                // The new row is filled from the template before the sums overwrite quantity,
                // amounts, tax, discount and totals.
                var dr = ds.Tables[1].NewRow();
                dr.ItemArray = arr;
                ds.Tables[1].Rows.Add(dr);

                if (!same)
                    so_luong = 0;

                // Currency always comes from header row 0, even when lines of several invoices are
                // grouped.
                var drhd = ds.Tables[0].Rows[0];

                var ma_nt = drhd["ma_nt"].ToString().Trim();
                dr["so_luong"] = so_luong;
                dr["tien_nt2"] = tien_nt2;
                dr["tien2"] = tien2;
                if (same)
                {
                    if (ma_nt == StartupBase.M_MA_NT0)
                    {
                        if (so_luong != 0)
                            dr["gia_nt"] = dr["gia"] = (tien2 / so_luong).Round(JalroTra.Sys.Var.M_ROUND_GIA);
                    }
                    else
                    {
                        if (so_luong != 0)
                        {
                            dr["gia_nt"] = (tien_nt2 / so_luong).Round(JalroTra.Sys.Var.M_ROUND_GIA_NT);
                            dr["gia"] = (tien2 / so_luong).Round(JalroTra.Sys.Var.M_ROUND_GIA);
                        }
                    }
                }
                else
                {
                    dr["so_luong"] = dr["gia_nt"] = dr["gia"] = 0;
                    dr["dvt"] = "";
                }

                dr["thue_nt"] = thue_nt;
                dr["thue"] = thue;
                dr["ck_nt"] = ck_nt;
                dr["ck"] = ck;
                dr["tt_nt"] = tt_nt;
                dr["tt"] = tt;
            }
        }
        #endregion
    }
}
