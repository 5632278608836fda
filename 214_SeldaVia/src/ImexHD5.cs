/*
 * Imports one or more invoices into an empty copy of a voucher dataset and prepares them for
 * posting. Table 0 holds the headers and table 1 the detail lines. Import drops .html paths and
 * checks hashes through Detector. It then reads each entry either from an XML file, mapped by
 * Mapping, or, when no such file exists, from a stored procedure keyed by the entry, and merges
 * every invoice stamped with its hash. Calculate converts currency, takes discount lines out,
 * spreads tax, reconciles line sums with header totals per hash and can collapse lines through
 * Group1 or Group2. After the user confirms a dialog, the source files are uploaded and their ids
 * stored on the first header row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using DalnoLio;
using LorlaNor;
using Smdmdoc;
using TordaZo;

namespace SeldaVia;

/// <summary>
/// All members are static, and Import is the only public one; the helpers below are reached only
/// through Import and Calculate.
/// </summary>
public class ImexHD5
{
    /// <summary>
    /// Returns null on every early failure. These include a missing or short dataset, no usable
    /// entries, a rejected hash, unreadable XML, an empty mapping, an empty procedure result, mixed
    /// seller tax codes, a failed invoice check or a cancelled dialog. On success it returns a new
    /// clone, not the dataset passed in.
    /// </summary>
    public static DataSet Import(string stt_rec, string ma_ct, DataSet ds, string[] filenames)
    {
        if (ds == null || ds.Tables.Count < 2 || filenames is not { Length: > 0 })
            return null;

        // The whole path is lower-cased before taking the extension, so ".HTML" and ".Html" are
        // dropped as well.
        var files = filenames.Where(x => Path.GetExtension(x.ToLower()) != ".html").ToArray();
        if (files.Length == 0)
            return null;

        // add columns
        AddColumn(ds);

        // create a new copy dataset without data
        ds = ds.Clone();
        // Clearing the keys makes DataTable.Merge append every invoice's rows instead of matching
        // and overwriting rows that share a key value.
        ds.Tables[0].PrimaryKey = null;
        ds.Tables[1].PrimaryKey = null;
        if (ds.Tables.Count > 2) ds.Tables[2].PrimaryKey = null;

        // detect error!
        var dec = new Detector(ds);

        // check hash
        var hashes = files.Select(Ult.GetInvHash).ToArray();
        // All hashes are computed before any entry is read, so one rejected hash stops the whole
        // import with nothing merged.
        if (!dec.CheckHash(hashes)) return null;

        foreach (string file in files)
        {
            // Each entry gets its own empty copy of the schema, so row 0 of its table 0 below is
            // always this invoice's header.
            var inv = ds.Clone();
            // An entry that is not an existing file path is treated as an invoice id and passed to
            // the stored procedure.
            if (File.Exists(file))
            {
                var ds_inv = Ult.ReadXml(file);
                if (ds_inv == null)
                    return null;

                // map to import
                var map = new Mapping(stt_rec, ma_ct, ds_inv, inv);
                map.Map();

                // A mapping that yields no header row aborts the whole import, discarding invoices
                // already merged.
                if (inv.Tables[0].Rows.Count == 0)
                {
                    Ult.Msg.Show(21, "Dữ liệu mẫu không hợp lệ!");
                    return null;
                }
            }
            else
            {
                // The @Ma_ct parameter and the ma_ct columns filled below take Imex.Ma_ct, not the
                // ma_ct argument.
                var cmd = new SqlCommand("EXEC [Hddv_GetImexData] @Id_hd, @Ma_ct");
                cmd.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = file;
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Imex.Ma_ct;
                var ds_inv = Sql.ExcuteReader(cmd);
                // The result needs a header table, a detail table and at least one header row,
                // which the hash step below relies on.
                if (ds_inv == null || ds_inv.Tables.Count < 2 || ds_inv.Tables[0].Rows.Count == 0)
                    return null;

                // These columns are added untyped, so they hold strings; they link the fetched
                // rows to the voucher before merging.
                ds_inv.Tables[0].Columns.Add("stt_rec");
                ds_inv.Tables[0].Columns.Add("ma_ct");

                ds_inv.Tables[1].Columns.Add("stt_rec");
                ds_inv.Tables[1].Columns.Add("stt_rec0");
                ds_inv.Tables[1].Columns.Add("ma_ct");

                foreach (DataRow r in ds_inv.Tables[0].Rows)
                {
                    r["stt_rec"] = stt_rec;
                    r["ma_ct"] = Imex.Ma_ct;
                }

                // intCount restarts at 1 for each invoice, so the three lines of an invoice get
                // sequence numbers 1, 2 and 3, formatted through M_FORMAT_STT_REC0.
                int intCount = 1;
                foreach (DataRow r in ds_inv.Tables[1].Rows)
                {
                    r["stt_rec"] = stt_rec;
                    r["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, intCount++);
                    r["ma_ct"] = Imex.Ma_ct;
                }

                // Merge with its default schema action adds any extra result columns to inv; the
                // final merge into ds drops them again.
                inv.Tables[0].Merge(ds_inv.Tables[0]);
                inv.Tables[1].Merge(ds_inv.Tables[1]);
            }

            // get hash
            var hash = Ult.GetInvHash(file);
            // Both branches above ensure that a header row exists here.
            var r0 = inv.Tables[0].Rows[0];
            r0["hash_inv"] = hash;

            // Every detail line copies its header's hash, date, serial and number; Group2 groups
            // by these, and the reconciliation in Calculate matches lines to headers by hash.
            foreach (DataRow r1 in inv.Tables[1].Rows)
            {
                r1["hash_inv"] = hash;
                r1["ngay_ct0"] = r0["ngay_ct0"];
                r1["so_seri0"] = r0["so_seri0"];
                r1["so_ct0"] = r0["so_ct0"];
            }

            // merge data
            foreach (DataTable t in inv.Tables)
            {
                // inv and ds are clones of the same dataset, so each table name is found.
                // preserveChanges is true, and Ignore skips columns that ds lacks.
                var d = ds.Tables[t.TableName];
                d.Merge(t, true, MissingSchemaAction.Ignore);
            }
        }

        // get columns for header & details
        var dtm = ds.Tables[0];
        // An empty result can only come from merges that added no header rows.
        if (dtm.Rows.Count == 0) return null;

        // Kiểm tra tính hợp lệ của hóa đơn
        if (dtm.Rows.Cast<DataRow>().Select(x => x["mst_inv"].ToString()).Distinct().Count() > 1)
        {
            // Distinct compares ToString values, so a header with an empty or null tax code counts
            // as a different seller from a filled one.
            Ult.Msg.Show(33, "Không thể import hóa đơn của 2 nhà cung cấp khác nhau!");
            return null;
        }

        // With several invoices, the flags and document ids below are written only to this first
        // header row.
        var dtm0 = dtm.Rows[0];
        if (!dec.CheckInvoice()) return null;

        // Calculate runs after the invoice check and before DetectDV and the dialog, so both see
        // converted, discount-adjusted and possibly grouped lines.
        Calculate(ds);

        var dtd = ds.Tables[1];
        if (dtm.Columns.Contains("sua_tien"))
            dtm0["sua_tien"] = Detector.CheckSuatien(dtd);

        // detect the errors
        dec.DetectDV();

        // frmInvHD
        var frm = new FrmInvHD5();
        frm.DataSource = ds;
        // ShowDialog returns a nullable bool; false and null both cancel the import.
        if (frm.ShowDialog() != true)
            return null;

        // The upload uses the unfiltered filenames, including .html paths and id strings, not the
        // filtered files list.
        var fileNames = Hddv.GetShortFileName(filenames);
        var doc = Doc.UploadFiles(stt_rec, ma_ct, filenames, fileNames);
        // When the upload returns null, the dataset is still returned, just without document ids.
        if (doc != null)
        {
            dtm0["doc_ids"] = doc.Doc_Ids;
            dtm0["doc_files"] = doc.Doc_FileNames;
        }

        return ds;
    }

    /// <summary>
    /// Mutates the dataset it is given, which in Import is the caller's dataset before cloning.
    /// Existing columns keep their types; columns added without a type hold strings.
    /// </summary>
    static void AddColumn(DataSet ds)
    {
        var dtm = ds.Tables[0];
        var dtd = ds.Tables[1];

        // wm
        if (!dtm.Columns.Contains("ten_kh_inv")) dtm.Columns.Add("ten_kh_inv");
        if (!dtm.Columns.Contains("mst_inv")) dtm.Columns.Add("mst_inv");
        if (!dtm.Columns.Contains("hash_inv")) dtm.Columns.Add("hash_inv");
        if (!dtm.Columns.Contains("t_tien")) dtm.Columns.Add("t_tien", typeof(decimal));

        // wd
        if (!dtd.Columns.Contains("mst_inv")) dtd.Columns.Add("mst_inv"); // Mã số thuế người bán
        if (!dtd.Columns.Contains("ma_vt_inv")) dtd.Columns.Add("ma_vt_inv"); // Mã của hàng hóa trên hóa đơn
        if (!dtd.Columns.Contains("ten_vt_inv")) dtd.Columns.Add("ten_vt_inv"); // Tên hàng hóa trên hóa đơn
        if (!dtd.Columns.Contains("dvt_inv")) dtd.Columns.Add("dvt_inv"); // Đơn vị tính trên hóa đơn
        if (!dtd.Columns.Contains("tchat")) dtd.Columns.Add("tchat"); // Tính chất hàng hóa, dịch vụ
        if (!dtd.Columns.Contains("tt_nt")) dtd.Columns.Add("tt_nt", typeof(decimal));
        if (!dtd.Columns.Contains("tt")) dtd.Columns.Add("tt", typeof(decimal));
        if (!dtd.Columns.Contains("ma_thue_i")) dtd.Columns.Add("ma_thue_i");
        if (!dtd.Columns.Contains("thue_suati")) dtd.Columns.Add("thue_suati", typeof(decimal)); // tỷ lệ thuế GTGT hóa đơn
        if (!dtd.Columns.Contains("gia0")) dtd.Columns.Add("gia0", typeof(decimal));
        if (!dtd.Columns.Contains("hash_inv")) dtd.Columns.Add("hash_inv");
        if (!dtd.Columns.Contains("ngay_ct0")) dtd.Columns.Add("ngay_ct0", typeof(DateTime));
        if (!dtd.Columns.Contains("so_seri0")) dtd.Columns.Add("so_seri0");
        if (!dtd.Columns.Contains("so_ct0")) dtd.Columns.Add("so_ct0");
    }

    /// <summary>
    /// Works on the first header row's currency and rate for all rows and returns early when there
    /// is no header. The steps run in a set order: convert header totals, take out zero and
    /// discount lines, allocate discount, put zero lines back, allocate tax, compute each line,
    /// reconcile with the header, fold discount into amount, then optionally merge tax and group
    /// lines.
    /// </summary>
    static void Calculate(DataSet ds)
    {
        var dtm = ds.Tables[0];
        var dtd = ds.Tables[1];

        if (dtm.Rows.Count == 0) return;
        var dtm0 = dtm.Rows[0];

        // wm.ma_so_thue
        var mst_inv = dtm0["mst_inv"].ToString().Trim();
        // The header tax code comes from row 0 only and is later copied to every detail line.
        dtm0["ma_so_thue"] = mst_inv;

        // wm.ty_gia
        var ma_nt = dtm0["ma_nt"].ToString().Trim();
        // The invoice's own rate is kept in ty_giaf, and ty_gia becomes whatever Dmnt.GetRate
        // returns for the currency and that rate.
        dtm0["ty_giaf"] = dtm0["ty_gia"];
        var ty_giaf = Sys.Data.ToDec(dtm0["ty_gia"]);
        var ty_gia = Sys.Data.Dmnt.GetRate(ma_nt, ty_giaf);
        dtm0["ty_gia"] = ty_gia;

        var plm = ma_nt == DalnoLio.StartupBase.M_MA_NT0 ? Sys.Var.M_ROUND : Sys.Var.M_ROUND_NT;

        // wm.ngay_lct
        foreach (var row in dtm.Rows.Cast<DataRow>())
            row["ngay_lct"] = row["ngay_ct"] = row["ngay_ct0"];

        // tinh nt
        foreach (DataRow row in dtm.Rows)
        {
            // For a foreign currency, the invoice totals are treated as foreign amounts, copied to
            // the _nt columns and converted. For example, t_tien2 100 at ty_gia 25,000 gives
            // t_tien_nt2 100 and t_tien2 2,500,000, rounded by M_ROUND. For the base currency,
            // both columns get the same rounded value.
            var t_tien_nt2 = Sys.Data.ToDec(row["t_tien2"]);
            var t_thue = Sys.Data.ToDec(row["t_thue"]);
            var t_ck = Sys.Data.ToDec(row["t_ck"]);

            if (ma_nt != DalnoLio.StartupBase.M_MA_NT0)
            {
                row["t_tien_nt2"] = row["t_tien2"];
                row["t_thue_nt"] = row["t_thue"];
                row["t_ck_nt"] = row["t_ck"];

                row["t_tien2"] = (t_tien_nt2 * ty_gia).Round(Sys.Var.M_ROUND);
                row["t_thue"] = (t_thue * ty_gia).Round(Sys.Var.M_ROUND);
                row["t_ck"] = (t_ck * ty_gia).Round(Sys.Var.M_ROUND);
            }
            else
            {
                row["t_tien_nt2"] = row["t_tien2"] = t_tien_nt2.Round(Sys.Var.M_ROUND);
                row["t_thue_nt"] = row["t_thue"] = t_thue.Round(Sys.Var.M_ROUND);
                row["t_ck_nt"] = row["t_ck"] = t_ck.Round(Sys.Var.M_ROUND);
            }
        }

        // With no detail lines, only the header conversion above is applied.
        if (dtd.Rows.Count == 0) return;

        // xử lý tính chất 4, Khuyến mại, giảm giá thì trả về 0 để lọc ra
        var dr4 = dtd.Rows.Cast<DataRow>().Where(x => x["tchat"].ToString().Trim() == "4" && Sys.Data.ToDec(x["tien2"]) == 0).ToArray();
        // ItemArray copies the values of these zero-amount type 4 lines before they are removed,
        // so they can be added back later, but only when M_IMEX_HDDV_TCHAT4 is "1".
        var dr4ref = dr4.Select(r => r.ItemArray.ToArray()).ToList(); // STORE OBJECT
        foreach (var r in dr4) dtd.Rows.Remove(r);

        // xử lý hàng chiết khấu trùng mã hàng với 1 hàng nào đó
        var existsCk = dtd.Rows.Cast<DataRow>().Any(x => x["tchat"].ToString().Trim() != "3" && x["tchat"].ToString().Trim() != "4");
        // existsCk is true when any line has a type other than 3 or 4, meaning there are ordinary
        // lines to carry a discount.
        Ult.CalculateSubtotal(ds, existsCk, "t_tien2", "t_tien_nt2");

        // lọc ra danh sách hàng hóa chiết khấu
        var dr6 = existsCk ? dtd.Rows.Cast<DataRow>().Where(x => x["tchat"].ToString().Trim() == "3" || (x["tchat"].ToString().Trim() == "4" && Sys.Data.ToDec(x["tien2"]) != 0)).ToArray() : dtd.Clone().Rows.Cast<DataRow>().ToArray();
        // When existsCk is false, dr6 is taken from an empty clone and holds no rows, so no
        // discount is moved to the header. Otherwise it holds the type 3 lines and the non-zero
        // type 4 lines.
        var exists = dr6.Any();
        // The copied lines keep hash_inv, with tien2 renamed to t_ck and tien_nt2 to t_ck_nt.
        // UpdateColumnsByKey then writes these onto the header rows with the same hash_inv.
        var tbchietkhau = DataTableEx.CopySelectedColumns(dtd, dr6, new Dictionary<string, string> { { "tien2", "t_ck" }, { "tien_nt2", "t_ck_nt" } }, ["hash_inv", "tien2", "tien_nt2"]);
        DataTableEx.UpdateColumnsByKey(dtm, tbchietkhau, "hash_inv", new Dictionary<string, string>
                  {
                      { "t_ck", "t_ck" },
                      { "t_ck_nt", "t_ck_nt" }
                  });

        // thực hiện loại bỏ các hàng chiết khấu trong bảng chi tiết & chiết khấu
        var hs = new HashSet<DataRow>(dr6.Concat(dtd.Rows.Cast<DataRow>().Where(x => x["tchat"].ToString().Trim() == "4" && Sys.Data.ToDec(x["tien2"]) != decimal.Zero)));
        // The set makes sure a line found by both selections is deleted only once. Non-zero type 4
        // lines are deleted even when existsCk is false.
        foreach (DataRow r in hs) r.Delete();
        // AcceptChanges removes the deleted rows from the table, so the loops below never read
        // values from a deleted row.
        dtd.AcceptChanges();

        // thiết lập cờ cho phết hiện phần tử chiết khấu nếu có bất kỳ hóa đơn nào có chiết khấu
        if (dtd.Rows.Cast<DataRow>().Any(x => Sys.Data.ToDec(x["ck"]) > 0) || exists)
            dtm0["co_ck"] = 1;

        // tính chiết khấu
        if (existsCk) Ult.Pb.Ck(ds);

        // add lại hàng hóa giá 0
        if ((Sys.Var["M_IMEX_HDDV_TCHAT4"]).ToString() == "1")
            foreach (var r1 in dr4ref)
            {
                // The zero lines come back as new rows after discount allocation but before tax
                // allocation.
                var r = dtd.NewRow();
                r.ItemArray = r1;
                dtd.Rows.Add(r);
            }

        // Phân bổ thuế
        Ult.Pb.Thue(ds);

        // For each line: copy the invoice texts and the tax account, round base-currency values,
        // recompute tax and unit price net of discount, then write a foreign set (_nt) and a base
        // set.
        foreach (DataRow dr in dtd.Rows)
        {
            dr["mst_inv"] = mst_inv;
            dr["dien_giaii"] = dr["ten_vt_inv"];
            dr["dvt"] = dr["dvt_inv"];

            var so_luong = Sys.Data.ToDec(dr["so_luong"]);
            var gia0 = Sys.Data.ToDec(dr["gia0"]);
            var tien2 = Sys.Data.ToDec(dr["tien2"]);
            var thue = Sys.Data.ToDec(dr["thue"]);
            var thue_suati = Sys.Data.ToDec(dr["thue_suati"]);

            dr["tk_thue_i"] = Dmthue.GetTk_thue(dr["ma_thue_i"].ToString());
            var ck = Sys.Data.ToDec(dr["ck"]);

            // Base-currency amounts are rounded before tax and price are derived from them;
            // foreign amounts keep full precision until converted below.
            if (ma_nt == DalnoLio.StartupBase.M_MA_NT0)
            {
                dr["tien2"] = tien2 = tien2.Round(Sys.Var.M_ROUND);
                dr["thue"] = thue = thue.Round(Sys.Var.M_ROUND);
                dr["ck"] = ck = ck.Round(Sys.Var.M_ROUND);
            }

            // Thuế - Thuế suất
            if (ck != 0)
                if (thue_suati < 0)
                {
                    // With a discount and a negative rate, both tax and rate are cleared.
                    dr["thue"] = thue = 0;
                    dr["thue_suati"] = 0;
                }
                else switch (thue)
                    {
                        // là hàng hóa giảm giá 
                        case 0 when thue_suati != decimal.Zero:
                            // Tax is recomputed on the net amount only when it was 0 and the rate
                            // is non-zero. For example, tien2 1,000,000, ck 100,000 and rate 10
                            // give thue 90,000. With the same figures and so_luong 3, the price
                            // below becomes 300,000.
                            thue = (tien2 - ck) * thue_suati / 100;
                            break;
                    }

            // Đơn giá
            if (so_luong != 0 && ck != 0)
                gia0 = (tien2 - ck) / so_luong;

            // Đơn giá & Số tiền tính thuế
            var thanh_tien = tien2 - ck; // xử lý thương mại
            // The *0 copies keep invoice-currency values. For the base currency they equal the
            // rounded values; for a foreign currency the branch below replaces the originals with
            // converted base amounts.
            var thanh_tien0 = thanh_tien;
            var dongia0 = gia0;
            var tien20 = tien2;
            var thue20 = thue;
            var ck0 = ck;

            if (ma_nt == DalnoLio.StartupBase.M_MA_NT0)
            {
                dr["thue_nt"] = thue20 = thue = thue.Round(Sys.Var.M_ROUND);
                dr["gia_nt"] = dongia0 = gia0 = gia0.Round(Sys.Var.M_ROUND_GIA);
            }
            else
            {
                dr["thue_nt"] = thue20 = thue.Round(Sys.Var.M_ROUND_NT);
                dr["gia_nt"] = dongia0 = gia0.Round(Sys.Var.M_ROUND_GIA_NT);

                // Each value is converted and rounded on its own, and the net amount is rebuilt
                // from the rounded parts. For example, tien20 100, ck0 10 and ty_gia 25,000 give
                // tien2 2,500,000, ck 250,000 and thanh_tien 2,250,000.
                tien2 = (tien20 * ty_gia).Round(Sys.Var.M_ROUND);
                thue = (thue20 * ty_gia).Round(Sys.Var.M_ROUND);
                gia0 = (dongia0 * ty_gia).Round(Sys.Var.M_ROUND);
                ck = (ck0 * ty_gia).Round(Sys.Var.M_ROUND);
                thanh_tien = tien2 - ck;
            }

            // tt_nt and tt are both net of discount plus tax, in invoice currency and base
            // currency respectively.
            dr["tien_nt2"] = tien20;
            dr["thue_nt"] = thue20;
            dr["ck_nt"] = ck0;
            dr["gia_nt"] = dongia0;
            dr["tt_nt"] = thanh_tien0 + thue20;

            dr["tien2"] = tien2;
            dr["thue"] = thue;
            dr["ck"] = ck;
            dr["gia"] = gia0;
            dr["tt"] = thanh_tien + thue;
        }

        // điều chỉnh làm tròn tổng thuế nếu phát hiện lệch chuẩn
        if (dtd.Rows.Cast<DataRow>().Any(x => Sys.Data.ToDec(x["thue_suati"]) >= 0))
        {
            // Header totals summed per hash_inv; these were converted earlier in Calculate and
            // include the discount written back by UpdateColumnsByKey. This block runs only when
            // some line has a non-negative rate.
            var group1 = dtm.Rows.Cast<DataRow>().GroupBy(g => g["hash_inv"])
                  .Select(s => new
                  {
                      HashInv = s.Key.ToString(), // Nhóm theo 'hash_inv'
                      TTienNt = s.Sum(x => Sys.Data.ToDec(x["t_tien_nt2"])), // Tổng cộng t_tien_nt2
                      TongTien = s.Sum(x => Sys.Data.ToDec(x["t_tien2"])), // Tổng cộng t_tien2
                      TCkNt = s.Sum(t => Sys.Data.ToDec(t["t_ck_nt"])), // Tổng cộng t_ck_nt
                      TCk = s.Sum(t => Sys.Data.ToDec(t["t_ck"])), // Tổng cộng t_ck
                      TThueNt = s.Sum(t => Sys.Data.ToDec(t["t_thue_nt"])), // Tổng cộng t_thue_nt
                      TThue = s.Sum(t => Sys.Data.ToDec(t["t_thue"])) // Tổng cộng t_thue
                  })
                  .ToArray();

            // Line totals per hash_inv after the per-line computation; each group is compared with
            // the header group of the same hash.
            var group2 = ds.Tables[1].DefaultView.Cast<DataRowView>().GroupBy(a => a["hash_inv"])
                  .Select(d => new
                  {
                      HashInv = d.Key.ToString(), // Nhóm theo 'hash_inv'
                      TTienNt = d.Sum(x => Sys.Data.ToDec(x["tien_nt2"])), // Tổng cộng tien_nt2
                      TongTien = d.Sum(x => Sys.Data.ToDec(x["tien2"])), // Tổng cộng tien2
                      TThueNt = d.Sum(x => Sys.Data.ToDec(x["thue_nt"])), // Tổng cộng thue_nt
                      TThue = d.Sum(x => Sys.Data.ToDec(x["thue"])), // Tổng cộng thue
                      TCkNt = d.Sum(x => Sys.Data.ToDec(x["ck_nt"])), // Tổng cộng ck_nt
                      TCk = d.Sum(x => Sys.Data.ToDec(x["ck"])), // Tổng cộng ck
                  })
                  .ToArray();

            DataRow drA = null;
            foreach (var pb in group2)
            {
                // Groups whose amount and tax sums already match their header are skipped; any
                // mismatch sets sua_tien on the first header row when that column exists.
                var p = group1.FirstOrDefault(y => y.HashInv == pb.HashInv);

                // Nếu khớp thì continue qua bản ghi khác
                if (p.TTienNt == pb.TTienNt && p.TongTien == pb.TongTien && p.TThueNt == pb.TThueNt && p.TThue == pb.TThue)
                    continue;

                // Set cờ báo là có thay đổi thuế
                if (dtm.Columns.Contains("sua_thue"))
                    dtm0["sua_thue"] = 1;

                // Nếu là hàng hóa giảm giá, hàng hóa được tặng thì không xử lý thuế, chỉ điều chỉnh số tiền
                if (p.TThue == 0)
                {
                    // When the header tax total is 0, line tax is dropped and tt reduced by it.
                    // For example, tt 1,100 with thue 100 becomes tt 1,000 with thue 0.
                    foreach (var dtd0 in dtd.Rows.Cast<DataRow>())
                    {
                        if (dtd0["hash_inv"].ToString() != pb.HashInv) continue;
                        dtd0["tt_nt"] = Sys.Data.ToDec(dtd0["tt_nt"]) - Sys.Data.ToDec(dtd0["thue_nt"]);
                        dtd0["tt"] = Sys.Data.ToDec(dtd0["tt"]) - Sys.Data.ToDec(dtd0["thue"]);
                        dtd0["thue_nt"] = 0;
                        dtd0["thue"] = 0;
                    }
                }
                else
                {
                    // Ưu tiên cấn trừ vào phần tử có tiền thuế lớn nhất
                    drA = dtd.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == pb.HashInv).OrderByDescending(a => Sys.Data.ToDec(a["thue"])).FirstOrDefault();
                    // The whole tax difference goes to the line with the largest tax. For example,
                    // header t_thue 1,000 against a line sum of 999 adds 1 to that line's thue and
                    // tt.
                    if (drA != null)
                    {
                        drA["thue_nt"] = Sys.Data.ToDec(drA["thue_nt"]) + (p.TThueNt - pb.TThueNt);
                        drA["thue"] = Sys.Data.ToDec(drA["thue"]) + (p.TThue - pb.TThue);
                        drA["tt_nt"] = Sys.Data.ToDec(drA["tt_nt"]) + (p.TThueNt - pb.TThueNt);
                        drA["tt"] = Sys.Data.ToDec(drA["tt"]) + (p.TThue - pb.TThue);
                    }
                }

                // Amount and discount are adjusted only when the header has a non-zero amount and
                // a non-zero discount, and the foreign amount or the foreign discount differs. The
                // line with the largest tien2 absorbs the whole difference.
                if (p.TTienNt != 0 && p.TCkNt != 0 && (p.TTienNt != pb.TTienNt || p.TCkNt != pb.TCkNt))
                {
                    // Điều chỉnh ở bảng chi tiết
                    drA = dtd.Rows.Cast<DataRow>().Where(z => z["hash_inv"].ToString() == pb.HashInv).OrderByDescending(a => Sys.Data.ToDec(a["tien2"])).FirstOrDefault();
                    if (drA != null)
                    {
                        var tien_nt_dc = p.TTienNt - pb.TTienNt;
                        var tien_dc = p.TongTien - pb.TongTien;

                        drA["tien_nt2"] = Sys.Data.ToDec(drA["tien_nt2"]) + tien_nt_dc;
                        drA["tien2"] = Sys.Data.ToDec(drA["tien2"]) + tien_dc;
                        drA["ck_nt"] = Sys.Data.ToDec(drA["ck_nt"]) + (p.TCkNt - pb.TCkNt);
                        drA["ck"] = Sys.Data.ToDec(drA["ck"]) + (p.TCk - pb.TCk);
                        // tt is rebuilt from the adjusted amount, discount and tax rather than
                        // shifted by the difference.
                        drA["tt_nt"] = Sys.Data.ToDec(drA["tien_nt2"]) - Sys.Data.ToDec(drA["ck_nt"]) + Sys.Data.ToDec(drA["thue_nt"]);
                        drA["tt"] = Sys.Data.ToDec(drA["tien2"]) - Sys.Data.ToDec(drA["ck"]) + Sys.Data.ToDec(drA["thue"]);
                    }
                }
            }
        }

        // tính lại thuế khi có chiết khấu
        foreach (var drd in dtd.Rows.Cast<DataRow>())
        {
            // After reconciliation, each line's discount is folded into its amount. For example,
            // tien2 1,000 with ck 100 becomes tien2 900 with ck 0; lines whose base discount is 0
            // are left as they are.
            var ck = Sys.Data.ToDec(drd["ck"]);
            if (ck == 0)
                continue;

            drd["tien_nt2"] = Sys.Data.ToDec(drd["tien_nt2"]) - Sys.Data.ToDec(drd["ck_nt"]);
            drd["tien2"] = Sys.Data.ToDec(drd["tien2"]) - Sys.Data.ToDec(drd["ck"]);
            drd["ck_nt"] = drd["ck"] = 0;
        }

        // When Gop_thue is "1", tax is moved into the amount and the line is marked with code "00"
        // and rate 0; any other value leaves tax separate.
        switch (Hddv.Loc.Gop_thue)
        {
            case "1":
                foreach (var drd in dtd.Rows.Cast<DataRow>())
                {
                    // Chuyển thuế vào tiền
                    drd["tien_nt2"] = Sys.Data.ToDec(drd["tien_nt2"]) + Sys.Data.ToDec(drd["thue_nt"]);
                    drd["tien2"] = Sys.Data.ToDec(drd["tien2"]) + Sys.Data.ToDec(drd["thue"]);

                    drd["thue_nt"] = 0;
                    drd["thue"] = 0;
                    drd["ma_thue_i"] = "00";
                    drd["thue_suati"] = 0;
                }
                break;
        }

        // gom hóa đơn
        if (ds.Tables[1].Rows.Count == 0) return;
        // Gop_ht "1" collapses all lines into one, "2" collapses each invoice and tax-rate group,
        // and any other value keeps the lines as they are.
        switch (Hddv.Loc.Gop_ht)
        {
            case "1":
                Group1(ds);
                break;
            case "2":
                Group2(ds);
                break;
        }
    }

    /// <summary>
    /// The line with the largest tien2 serves as the template, keeping its other columns. The
    /// numeric columns are summed over all lines, and the table is replaced by that single row.
    /// </summary>
    static void Group1(DataSet ds)
    {
        var dr0 = ds.Tables[1].Rows.Cast<DataRow>().OrderByDescending(x => x["tien2"]).First();
        // The template's values are captured before the table is cleared.
        var items = dr0.ItemArray;
        var dvt = dr0["dvt_inv"].ToString();
        var dvt_exists = true;

        decimal so_luong = 0, tien_nt2 = 0, tien2 = 0, thue_nt = 0, thue = 0, ck_nt = 0, ck = 0, tt_nt = 0, tt = 0;

        foreach (DataRow dr in ds.Tables[1].Rows)
        {
            // The unit comparison ignores case. One differing unit clears the quantity, prices and
            // dvt of the merged line, so quantities in different units are never turned into a
            // price.
            if (!dvt.Equals(dr["dvt_inv"].ToString(), StringComparison.OrdinalIgnoreCase))
                dvt_exists = false;

            so_luong += Sys.Data.ToDec(dr["so_luong"]);
            tien_nt2 += Sys.Data.ToDec(dr["tien_nt2"]);
            tien2 += Sys.Data.ToDec(dr["tien2"]);
            thue_nt += Sys.Data.ToDec(dr["thue_nt"]);
            thue += Sys.Data.ToDec(dr["thue"]);
            ck_nt += Sys.Data.ToDec(dr["ck_nt"]);
            ck += Sys.Data.ToDec(dr["ck"]);
            tt_nt += Sys.Data.ToDec(dr["tt_nt"]);
            tt += Sys.Data.ToDec(dr["tt"]);
        }

        ds.Tables[1].Clear();
        // Rows.Add with an object array builds the new row from the template values; the sums then
        // overwrite them.
        ds.Tables[1].Rows.Add(items);

        var dr1 = ds.Tables[1].Rows[0];
        var drm = ds.Tables[0].Rows[0];
        var ma_nt = drm["ma_nt"].ToString().Trim();

        if (!dvt_exists) so_luong = 0;
        dr1["so_luong"] = so_luong;
        dr1["tien_nt2"] = tien_nt2;
        dr1["tien2"] = tien2;

        // don gia
        if (dvt_exists)
        {
            if (ma_nt == DalnoLio.StartupBase.M_MA_NT0)
            {
                // The price comes from the totals. For example, tien2 9,000,000 over so_luong 30
                // gives gia 300,000. With a zero quantity, the template's own price stays.
                if (so_luong != 0)
                    dr1["gia_nt"] = dr1["gia"] = (tien2 / so_luong).Round(Sys.Var.M_ROUND_GIA);
            }
            else
            {
                if (so_luong != 0)
                {
                    dr1["gia_nt"] = (tien_nt2 / so_luong).Round(Sys.Var.M_ROUND_GIA_NT);
                    dr1["gia"] = (tien2 / so_luong).Round(Sys.Var.M_ROUND_GIA);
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
    /// Groups lines by seller tax code, invoice date, serial, number, tax code and rate, then
    /// writes one summed line per group, built like Group1's single line.
    /// </summary>
    static void Group2(DataSet ds)
    {
        // GroupBy is deferred and runs over a Copy, so clearing the real table below does not
        // empty the rows being grouped.
        var dt = ds.Tables[1].Copy().Rows
              .Cast<DataRow>()
              .GroupBy(a => new
              {
                  a0 = a["mst_inv"],
                  a1 = a["ngay_ct0"],
                  a2 = a["so_seri0"],
                  a3 = a["so_ct0"],
                  a4 = a["ma_thue_i"].ToString().Trim(),
                  a5 = a["thue_suati"]
              });
        ds.Tables[1].Clear();

        foreach (var a in dt)
        {
            // Each group's template is its line with the largest tien2.
            var dr0 = a.OrderByDescending(x => x["tien2"]).First();
            var items = dr0.ItemArray;
            var dvt = dr0["dvt_inv"].ToString();
            var dvt_exists = true;

            decimal so_luong = 0, tien_nt2 = 0, tien2 = 0, thue_nt = 0, thue = 0, ck_nt = 0, ck = 0, tt_nt = 0, tt = 0;

            foreach (var dr in a)
            {
                if (!dvt.Equals(dr["dvt_inv"].ToString(), StringComparison.OrdinalIgnoreCase))
                    dvt_exists = false;

                so_luong += Sys.Data.ToDec(dr["so_luong"]);
                tien_nt2 += Sys.Data.ToDec(dr["tien_nt2"]);
                tien2 += Sys.Data.ToDec(dr["tien2"]);
                thue_nt += Sys.Data.ToDec(dr["thue_nt"]);
                thue += Sys.Data.ToDec(dr["thue"]);
                ck_nt += Sys.Data.ToDec(dr["ck_nt"]);
                ck += Sys.Data.ToDec(dr["ck"]);
                tt_nt += Sys.Data.ToDec(dr["tt_nt"]);
                tt += Sys.Data.ToDec(dr["tt"]);
            }

            // The new row is added with the template values first; the sums are written into it
            // afterwards.
            var dr2 = ds.Tables[1].NewRow();
            dr2.ItemArray = items;
            ds.Tables[1].Rows.Add(dr2);

            if (!dvt_exists) so_luong = 0;
            // The currency is read from the first header row for every group, matching the single
            // rate used in Calculate.
            var drm = ds.Tables[0].Rows[0];
            var ma_nt = drm["ma_nt"].ToString().Trim();

            dr2["so_luong"] = so_luong;
            dr2["tien_nt2"] = tien_nt2;
            dr2["tien2"] = tien2;

            // don gia
            if (dvt_exists)
            {
                if (ma_nt == DalnoLio.StartupBase.M_MA_NT0)
                {
                    if (so_luong != 0)
                        dr2["gia_nt"] = dr2["gia"] = (tien2 / so_luong).Round(Sys.Var.M_ROUND_GIA);
                }
                else
                {
                    if (so_luong != 0)
                    {
                        dr2["gia_nt"] = (tien_nt2 / so_luong).Round(Sys.Var.M_ROUND_GIA_NT);
                        dr2["gia"] = (tien2 / so_luong).Round(Sys.Var.M_ROUND_GIA);
                    }
                }
            }
            else
            {
                dr2["so_luong"] = dr2["gia_nt"] = dr2["gia"] = 0;
                dr2["dvt"] = "";
            }

            dr2["thue_nt"] = thue_nt;
            dr2["thue"] = thue;

            dr2["ck_nt"] = ck_nt;
            dr2["ck"] = ck;

            dr2["tt_nt"] = tt_nt;
            dr2["tt"] = tt;
        }
    }
}
