/*
 * Imports purchase-invoice data into a voucher DataSet whose first table holds header rows, second
 * table detail lines and optional third table tax-list rows. Import reads each source from an XML
 * file through Mapping or, when the entry is not an existing file, from the Hddv_GetImexData
 * stored procedure. It stamps every line with its invoice hash and merges all sources into one
 * schema clone. Calculate then fixes currency, reconciles line totals with header totals, builds
 * the third table and applies the grouping mode; AddFee appends fee lines and a dialog lets the
 * user confirm. UpdateKH copies customer data and needs the static Mst_count that Calculate sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTra;
using System.Data;
using System.IO;
using SmVoucherLib;
using LorlaNor;
using static DalnoLio.DataExtensions;

namespace TordaZo
{
    /// <summary>
    /// Holds no state besides Mst_count; all work goes through the static Import entry point.
    /// </summary>
    public class ImexDV
    {
        /// <summary>
        /// Number of distinct mst_inv values among the detail lines, overwritten by Calculate on
        /// each Import and read by UpdateKH later in the same run; a value of 1 means a single
        /// seller, so the header customer is copied to lines and tax-list rows.
        /// </summary>
        internal static int Mst_count;

        /// <summary>
        /// Returns a new DataSet built on the caller's schema, or null when input is missing, a
        /// hash or invoice check fails, a source cannot be read or mapped, or the dialog is not
        /// confirmed. stt_rec is written into imported rows; ma_ct is handed to Mapping, while the
        /// database branch uses Imex.Ma_ct.
        /// </summary>
        public static DataSet Import(string stt_rec, string ma_ct, DataSet ds, string[] filenames)
        {
            // A header and a detail table are both required, since tables 0 and 1 are indexed
            // directly below.
            if (ds == null || ds.Tables.Count < 2)
                return null;

            if (filenames == null || filenames.Length == 0)
                return null;

            // Entries are filtered by lower-cased extension, so INV.HTML is dropped as well; if
            // only such entries were given, nothing is imported.
            var listFiles = filenames.Where(x => Path.GetExtension(x.ToLower()) != ".html").ToArray();
            if (listFiles.Length == 0)
                return null;

            // Gathers the LPhi fee tables of all XML sources so AddFee can add them as lines once
            // every invoice is merged.
            DataSet dsInvLPhi = new DataSet();
            // AddColumn runs on the caller's DataSet before cloning, so the clone and every
            // per-source clone carry the import columns; the caller's schema is changed too.
            AddColumn(ds);

            // Clone copies schema only, so the result starts empty and the caller's rows never
            // reach it.
            ds = ds.Clone();
            // Without primary keys Merge appends rows instead of matching and overwriting rows
            // with the same key, so lines of different invoices sharing an stt_rec0 all survive;
            // per-source clones made later inherit the missing keys.
            ds.Tables[0].PrimaryKey = null;
            ds.Tables[1].PrimaryKey = null;
            if (ds.Tables.Count > 2)
                ds.Tables[2].PrimaryKey = null;

            // The detector is built on the same clone that collects the merged rows, so its later
            // CheckInvoice and DetectDV calls see the imported data.
            var detector = new Detector(ds);
            // Hashes of all entries are checked together before any source is read; a single
            // failure aborts the whole import.
            var listCheckHash = listFiles.Select(x => Ult.GetInvHash(x)).ToArray();
            if (!detector.CheckHash(listCheckHash))
                return null;

            foreach (var id_hd in listFiles)
            {
                // Each source is mapped into its own empty clone so that header row 0 further down
                // belongs to this source's invoice only.
                var dsTemp1 = ds.Clone();
                if (File.Exists(id_hd))
                {
                    // An unreadable file aborts the import and discards sources already merged.
                    var dsInv = Ult.ReadXml(id_hd);
                    if (dsInv == null)
                        return null;

                    var mapping = new Mapping(stt_rec, ma_ct, dsInv, dsTemp1);
                    mapping.Map();
                    // A mapping that yields no header row is treated as an invalid template: a
                    // message is shown and nothing is returned.
                    if (dsTemp1.Tables[0].Rows.Count == 0)
                    {
                        Ult.Msg.Show(MsgProvider.XuLyChuaXong, "Dữ liệu mẫu không hợp lệ!");
                        return null;
                    }

                    if (dsInv.Tables.Contains("LPhi"))
                    {
                        // The first LPhi table is copied to fix the schema; later ones are merged
                        // into it, ignoring columns the first one lacked.
                        if (dsInvLPhi.Tables.Count == 0)
                        {
                            dsInvLPhi.Tables.Add(dsInv.Tables["LPhi"].Copy());
                        }
                        else
                        {
                            dsInvLPhi.Tables["LPhi"].Merge(dsInv.Tables["LPhi"], true, MissingSchemaAction.Ignore);
                        }
                    }
                }
                else
                {
                    // An entry that is not an existing file is passed as an invoice id; the
                    // procedure must return at least two tables and a header row, otherwise the
                    // import returns null.
                    var command = new System.Data.SqlClient.SqlCommand("EXEC [Hddv_GetImexData] @Id_hd, @Ma_ct");
                    command.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = id_hd;
                    command.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Imex.Ma_ct;
                    var dsres = JalroTra.Sql.ExcuteReader(command);

                    if (dsres == null || dsres.Tables.Count < 2 || dsres.Tables[0].Rows.Count == 0)
                        return null;

                    // The procedure's tables get the voucher key columns here and are filled in
                    // the loops below before merging into the source clone.
                    dsres.Tables[0].Columns.Add(Def.col_stt_rec);
                    dsres.Tables[0].Columns.Add(Def.col_ma_ct);

                    dsres.Tables[1].Columns.Add(Def.col_stt_rec);
                    dsres.Tables[1].Columns.Add(Def.col_stt_rec0);
                    dsres.Tables[1].Columns.Add(Def.col_ma_ct);

                    foreach (DataRow row in dsres.Tables[0].Rows)
                    {
                        row[Def.col_stt_rec] = stt_rec;
                        row[Def.col_ma_ct] = Imex.Ma_ct;


                    }

                    // Detail lines are numbered from 1 with M_FORMAT_STT_REC0, restarting for
                    // every database source.
                    int no = 1;
                    foreach (DataRow row in dsres.Tables[1].Rows)
                    {
                        row[Def.col_stt_rec] = stt_rec;
                        row[Def.col_stt_rec0] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, no++);
                        row[Def.col_ma_ct] = Imex.Ma_ct;
                    }
                    // This Merge uses default options, so result columns unknown to the clone are
                    // added to it; the merge into ds further down drops them again.
                    dsTemp1.Tables[0].Merge(dsres.Tables[0]);
                    dsTemp1.Tables[1].Merge(dsres.Tables[1]);
                }

                // The hash is stamped on the header and every line of this source; Calculate and
                // the tax-list grouping key on it to keep invoices apart.
                var hash_inv = Ult.GetInvHash(id_hd);
                // Only the first header row is used: seller, address, template, date, series and
                // number are copied onto each line so later grouping can tell which invoice a line
                // came from.
                var invRow = dsTemp1.Tables[0].Rows[0];
                invRow["hash_inv"] = hash_inv;
                foreach (DataRow dVrow in dsTemp1.Tables[1].Rows)
                {
                    dVrow["hash_inv"] = hash_inv;
                    dVrow["mst_inv"] = invRow["mst_inv"];
                    dVrow["ten_kh_t"] = invRow["ten_kh_inv"];
                    dVrow["dia_chi_t"] = invRow["dia_chi"];
                    dVrow["kh_mau_hd"] = invRow["kh_mau_hd"];
                    dVrow["ngay_ct0"] = invRow["ngay_ct0"];
                    dVrow["so_seri0"] = invRow["so_seri0"];
                    dVrow["so_ct0"] = invRow["so_ct0"];
                }

                // Tables are matched by name; columns that exist only in the source clone are
                // ignored instead of being added to ds.
                foreach (DataTable dtable in dsTemp1.Tables)
                {
                    var destTable = ds.Tables[dtable.TableName];
                    destTable.Merge(dtable, true, MissingSchemaAction.Ignore);
                }
            }

            // If no source produced a header row, nothing is returned.
            var dHd = ds.Tables[0];
            if (dHd.Rows.Count == 0)
                return null;

            // The invoice check runs on the merged rows before any amount is recalculated.
            if (!detector.CheckInvoice())
                return null;


            // Order matters: Calculate rewrites amounts, builds the third table and groups lines;
            // AddFee then appends fees, so they are neither grouped nor converted; DetectDV sees
            // the final line set just before the dialog.
            Calculate(ds);

            AddFee(dsInvLPhi, ds);
            detector.DetectDV();
            // The dialog works on ds itself; any result other than true, including closing it,
            // aborts the import.
            var frm = new FrmInvDV { DataSource = ds };
            if (frm.ShowDialog() != true)
                return null;

            // After confirmation each line with a discount is stored net: amounts take the
            // after-discount values, the discount is zeroed and the price is recomputed from the
            // base amount for both price columns. Example: tien_sau_ck 900 and so_luong 3 give
            // tien 900, ck 0 and gia 300, rounded with M_ROUND_GIA.
            var dCt = ds.Tables[1];
            if (ds.Tables.Count > 1)
            {
                foreach (DataRow row in dCt.Rows)
                {
                    var ck = row[Def.col_ck].ToDec();
                    if (ck != 0)
                    {
                        row[Def.col_tien_nt] = row[Def.col_tien_sau_ck_nt];
                        row[Def.col_tien] = row[Def.col_tien_sau_ck];
                        row[Def.col_ck_nt] = row[Def.col_ck] = 0;

                        var so_luong = row[Def.col_so_luong].ToDec();
                        var tien = row[Def.col_tien].ToDec();
                        if (so_luong != 0 && so_luong != 0)
                        {
                            row[Def.col_gia_nt] = row[Def.col_gia] = SysFunc.Round(tien / so_luong, StartUpTrans.M_ROUND_GIA);
                        }                       
                    }
                }
            }


            // Grouping modes 1 and 3 clear line tax after the dialog; the tax stays in the third
            // table, which Calculate built before grouping.
            if (Hddv.Loc.Gop_ht == "1" || Hddv.Loc.Gop_ht == "3")
            {
                foreach (DataRow invDtRow in dCt.Rows)
                {
                    invDtRow["thue_nt"] = invDtRow["thue"] = 0;
                }

            }

            // UpdateKH depends on the Mst_count set by the Calculate call above.
            UpdateKH(ds);

            return ds;
        }

        /// <summary>
        /// Adds any missing import columns to the header and detail tables. Columns added without a
        /// type hold strings, amounts and quantities are decimal and the line ngay_ct0 is DateTime;
        /// columns already present keep their own types.
        /// </summary>
        private static void AddColumn(DataSet ds)
        {
            DataTable dHd = ds.Tables[0], dCt = ds.Tables[1];

            if (!dHd.Columns.Contains("ten_kh_inv"))
                dHd.Columns.Add("ten_kh_inv");
            if (!dHd.Columns.Contains("mst_inv"))
                dHd.Columns.Add("mst_inv");
            if (!dHd.Columns.Contains("hash_inv"))
                dHd.Columns.Add("hash_inv");
            if (!dHd.Columns.Contains("t_tien"))
                dHd.Columns.Add("t_tien", typeof(decimal));
            if (!dHd.Columns.Contains("t_ck_nt"))
                dHd.Columns.Add("t_ck_nt", typeof(decimal));
            if (!dHd.Columns.Contains("t_ck"))
                dHd.Columns.Add("t_ck", typeof(decimal));
            if (!dHd.Columns.Contains("kh_mau_hd"))
                dHd.Columns.Add("kh_mau_hd");

            if (!dCt.Columns.Contains("mst_inv"))
                dCt.Columns.Add("mst_inv");
            if (!dCt.Columns.Contains("ma_vt_inv"))
                dCt.Columns.Add("ma_vt_inv");
            if (!dCt.Columns.Contains("ten_vt_inv"))
                dCt.Columns.Add("ten_vt_inv");
            if (!dCt.Columns.Contains("dvt_inv"))
                dCt.Columns.Add("dvt_inv");
            if (!dCt.Columns.Contains("tchat"))
                dCt.Columns.Add("tchat");
            if (!dCt.Columns.Contains("so_luong"))
                dCt.Columns.Add("so_luong", typeof(decimal));
            if (!dCt.Columns.Contains("gia"))
                dCt.Columns.Add("gia", typeof(decimal));
            if (!dCt.Columns.Contains("gia_nt"))
                dCt.Columns.Add("gia_nt", typeof(decimal));
            if (!dCt.Columns.Contains("gia0"))
                dCt.Columns.Add("gia0", typeof(decimal));
            if (!dCt.Columns.Contains("gia_nt0"))
                dCt.Columns.Add("gia_nt0", typeof(decimal));
            if (!dCt.Columns.Contains("tien_truoc_ck"))
                dCt.Columns.Add("tien_truoc_ck", typeof(decimal));
            if (!dCt.Columns.Contains("tt_nt"))
                dCt.Columns.Add("tt_nt", typeof(decimal));
            if (!dCt.Columns.Contains("tt"))
                dCt.Columns.Add("tt", typeof(decimal));
            if (!dCt.Columns.Contains("tien"))
                dCt.Columns.Add("tien", typeof(decimal));
            if (!dCt.Columns.Contains("tl_ck"))
                dCt.Columns.Add("tl_ck", typeof(decimal));
            if (!dCt.Columns.Contains("ck_nt"))
                dCt.Columns.Add("ck_nt", typeof(decimal));
            if (!dCt.Columns.Contains("ck"))
                dCt.Columns.Add("ck", typeof(decimal));
            if (!dCt.Columns.Contains("tien_sau_ck"))
                dCt.Columns.Add("tien_sau_ck", typeof(decimal));
            if (!dCt.Columns.Contains("tien_sau_ck_nt"))
                dCt.Columns.Add("tien_sau_ck_nt", typeof(decimal));
            if (!dCt.Columns.Contains("ma_thue_i"))
                dCt.Columns.Add("ma_thue_i");
            if (!dCt.Columns.Contains("thue_suati"))
                dCt.Columns.Add("thue_suati", typeof(decimal));
            if (!dCt.Columns.Contains("hash_inv"))
                dCt.Columns.Add("hash_inv");
            if (!dCt.Columns.Contains("ngay_ct0"))
                dCt.Columns.Add("ngay_ct0", typeof(DateTime));
            if (!dCt.Columns.Contains("kh_mau_hd"))
                dCt.Columns.Add("kh_mau_hd");
            if (!dCt.Columns.Contains("so_seri0"))
                dCt.Columns.Add("so_seri0");
            if (!dCt.Columns.Contains("so_ct0"))
                dCt.Columns.Add("so_ct0");
        }

        /// <summary>
        /// Grouping mode 3 keeps every line but strips its invoice fields: loai_hd 0, blank series,
        /// number, template, seller, item and tax codes and a zero rate, so UpdateKH will not give
        /// these lines the header customer.
        /// </summary>
        private static void Group3(DataSet ds)
        {
            foreach (DataRow row in ds.Tables[1].Rows)
            {
                row[Def.col_loai_hd] = "0";
                row[Def.col_ma_ms] = "";
                row[Def.col_ngay_ct0] = DBNull.Value;
                row[Def.col_so_seri0] = "";
                row[Def.col_so_ct0] = "";
                row[Def.col_kh_mau_hd] = "";
                row[Def.col_thue_suat] = 0;
                row[Def.col_ten_kh_t] = "";
                row[Def.col_dia_chi_t] = "";
                row[Def.col_mst_t] = "";
                row[Def.col_ten_vt_t] = "";
                row[Def.col_ma_thue_i] = "";
                row[Def.col_tk_thue_i] = "";
            }

        }
        /// <summary>
        /// Grouping mode 1 collapses all lines into one. The line with the largest tien is the
        /// template for columns that are not summed, while quantity, amount, tax, discount and
        /// total columns are summed over every line.
        /// </summary>
        private static void Group1(DataSet ds)
        {
            // fastest way copy TO first row
            var firstrow_max_tien = ds.Tables[1].Rows.Cast<DataRow>().OrderByDescending(x => x["tien"]).First();
            // ItemArray is taken before the Clear below so the template's values survive the table
            // being emptied.
            object[] rowArray = firstrow_max_tien.ItemArray;

            var dvt_inv = firstrow_max_tien["dvt_inv"].ToString();
            // dvt stays true only if every line has the template's dvt_inv, compared
            // case-insensitively; with mixed units a summed quantity would mean nothing.
            var dvt = true;
            decimal so_luong = 0, tien_nt, tien, thue_nt, thue, ck_nt, ck, tt_nt, tt;
            tien_nt = tien = thue_nt = thue = ck_nt = ck = tt_nt = tt = 0;
            foreach (DataRow row in ds.Tables[1].Rows)
            {
                if (!dvt_inv.Equals(row[Def.col_dvt_inv].ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    dvt = false;
                }

                so_luong += row[Def.col_so_luong].ToDec();
                tien_nt += row[Def.col_tien_nt].ToDec();
                tien += row[Def.col_tien].ToDec();
                thue_nt += row[Def.col_thue_nt].ToDec();
                thue += row[Def.col_thue].ToDec();
                ck_nt += row[Def.col_ck_nt].ToDec();
                ck += row[Def.col_ck].ToDec();
                tt_nt += row[Def.col_tt_nt].ToDec();
                tt += row[Def.col_tt].ToDec();
            }
            // Clear removes every line, then the template values come back as the single remaining
            // line.
            ds.Tables[1].Clear();
            ds.Tables[1].Rows.Add(rowArray);

            var row1 = ds.Tables[1].Rows[0];
            var invRow = ds.Tables[0].Rows[0];
            var ma_nt = invRow[Def.col_ma_nt].ToString().Trim();


            row1[Def.col_loai_hd] = "0";
            row1[Def.col_ma_ms] = "";
            row1[Def.col_ngay_ct0] = DBNull.Value;
            row1[Def.col_so_seri0] = "";
            row1[Def.col_so_ct0] = "";
            row1[Def.col_kh_mau_hd] = "";
            row1[Def.col_thue_suat] = 0;

            row1[Def.col_ten_kh_t] = "";
            row1[Def.col_dia_chi_t] = "";
            row1[Def.col_mst_t] = "";
            row1[Def.col_ten_vt_t] = "";
            row1[Def.col_ma_thue_i] = "";
            row1[Def.col_tk_thue_i] = "";

            if (!dvt)
                so_luong = 0;
            row1[Def.col_so_luong] = so_luong;


            row1[Def.col_tien_nt] = tien_nt;
            row1[Def.col_tien] = tien;

            // Example in base currency: 2 kg for 100 and 3 KG for 200 give so_luong 5, tien 300
            // and gia 60; if one line were in another unit, so_luong, gia and gia_nt would be 0
            // and dvt blank.
            if (dvt)
            {
                // In base currency one price fills both columns; in a foreign currency gia_nt
                // comes from tien_nt with M_ROUND_GIA_NT and gia from tien. A zero quantity leaves
                // the template's prices in place.
                if (ma_nt == StartupBase.M_MA_NT0)
                {
                    if (so_luong != 0)
                        row1[Def.col_gia_nt] = row1[Def.col_gia] = SysFunc.Round(tien / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);
                }
                else
                {
                    if (so_luong != 0)
                    {
                        row1[Def.col_gia_nt] = SysFunc.Round(tien_nt / so_luong, JalroTra.Sys.Var.M_ROUND_GIA_NT);
                        row1[Def.col_gia] = SysFunc.Round(tien / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);
                    }
                }
            }
            else
            {
                row1[Def.col_so_luong] = row1[Def.col_gia_nt] = row1[Def.col_gia] = 0; ;
                row1[Def.col_dvt] = "";
            }

            row1[Def.col_thue_nt] = thue_nt;
            row1[Def.col_thue] = thue;
            row1[Def.col_ck_nt] = ck_nt;
            row1[Def.col_ck] = ck;
            row1[Def.col_tt_nt] = tt_nt;
            row1[Def.col_tt] = tt;
            // After-discount amounts are rebuilt from the summed amount and discount instead of
            // being summed themselves.
            row1[Def.col_tien_sau_ck_nt] = tien_nt - ck_nt;
            row1[Def.col_tien_sau_ck] = tien - ck;

        }

        /// <summary>
        /// Grouping mode 2 merges lines sharing seller tax code, invoice date, series, number,
        /// trimmed tax code and rate. Each group gets Group1's template, summing and pricing rules,
        /// but its invoice fields are kept.
        /// </summary>
        private static void Group2(DataSet ds)
        {
            // The grouping reads a copy of the table so its rows stay usable after the Clear
            // below; the anonymous key compares the boxed cell values by value, so lines with
            // DBNull dates fall into one group.
            var query = from row in ds.Tables[1].Copy().Rows.Cast<DataRow>()
                        group row by new
                        {
                            mst = row[Def.col_mst_inv],
                            ngay = row[Def.col_ngay_ct0],
                            str = row[Def.col_so_seri0],
                            ct = row[Def.col_so_ct0],                          
                            ma_thue = row[Def.col_ma_thue_i].ToString().Trim(),
                            thue_suati = row[Def.col_thue_suati],
                        };

            ds.Tables[1].Clear();

            foreach (var row in query)
            {
                // fastest way copy TO first row
                var firstrow_max_tien = row.OrderByDescending(x => x["tien"]).First();
                object[] rowArray = firstrow_max_tien.ItemArray;

                var dvt_inv = firstrow_max_tien["dvt_inv"].ToString();
                var dvt = true;
                decimal so_luong = 0, tien_nt, tien, thue_nt, thue, ck_nt, ck, tt_nt, tt;
                tien_nt = tien = thue_nt = thue = ck_nt = ck = tt_nt = tt = 0;
                foreach (DataRow rowd in row)
                {
                    if (!dvt_inv.Equals(rowd[Def.col_dvt_inv].ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        dvt = false;
                    }

                    so_luong += rowd[Def.col_so_luong].ToDec();
                    tien_nt += rowd[Def.col_tien_nt].ToDec();
                    tien += rowd[Def.col_tien].ToDec();
                    thue_nt += rowd[Def.col_thue_nt].ToDec();
                    thue += rowd[Def.col_thue].ToDec();
                    ck_nt += rowd[Def.col_ck_nt].ToDec();
                    ck += rowd[Def.col_ck].ToDec();
                    tt_nt += rowd[Def.col_tt_nt].ToDec();
                    tt += rowd[Def.col_tt].ToDec();
                }
                // NewRow plus ItemArray gives a row of this table carrying the template's values,
                // which are then overwritten with the group's sums.
                var rowj = ds.Tables[1].NewRow();
                rowj.ItemArray = rowArray;
                ds.Tables[1].Rows.Add(rowj);
                // The currency always comes from header row 0, even when several invoices were
                // merged.
                var invRow = ds.Tables[0].Rows[0];
                var ma_nt = invRow[Def.col_ma_nt].ToString().Trim();

                if (!dvt) 
                    so_luong = 0;
                rowj[Def.col_so_luong] = so_luong;

                rowj[Def.col_tien_nt] = tien_nt;
                rowj[Def.col_tien] = tien;

                if (dvt)
                {
                    if (ma_nt == StartupBase.M_MA_NT0)
                    {
                        if (so_luong != 0)
                            rowj[Def.col_gia_nt] = rowj[Def.col_gia] = SysFunc.Round(tien / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);
                    }
                    else
                    {
                        if (so_luong != 0)
                        {
                            rowj[Def.col_gia_nt] = SysFunc.Round(tien_nt / so_luong, JalroTra.Sys.Var.M_ROUND_GIA_NT);
                            rowj[Def.col_gia] = SysFunc.Round(tien / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);
                        }
                    }
                }
                else
                {
                    rowj[Def.col_so_luong] = rowj[Def.col_gia_nt] = rowj[Def.col_gia] = 0;
                    rowj[Def.col_dvt] = "";
                }

                rowj[Def.col_thue_nt] = thue_nt;
                rowj[Def.col_thue] = thue;
                rowj[Def.col_ck_nt] = ck_nt;
                rowj[Def.col_ck] = ck;
                rowj[Def.col_tt_nt] = tt_nt;
                rowj[Def.col_tt] = tt;
                rowj[Def.col_tien_sau_ck_nt] = tien_nt - ck_nt;
                rowj[Def.col_tien_sau_ck] = tien - ck;

            }
        }

        /// <summary>
        /// Prepares merged data for posting: fixes the exchange rate, converts header and line
        /// amounts, reconciles line sums with header totals per invoice, optionally folds tax into
        /// amounts, fills the third table with one row per invoice and tax rate, and finally
        /// applies the grouping mode.
        /// </summary>
        private static void Calculate(DataSet ds)
        {
            DataTable dHd = ds.Tables[0], dCt = ds.Tables[1];
            if (dHd.Rows.Count == 0)
                return;

            var rowHd = dHd.Rows[0];

            // The seller tax code of header row 0 becomes the voucher's tax code.
            var mst_inv = rowHd[Def.col_mst_inv].ToString().Trim();
            rowHd[Def.col_ma_so_thue] = mst_inv;

            var ma_nt = rowHd[Def.col_ma_nt].ToString().Trim();
            // The imported rate is kept in ty_giaf and replaced by what Dmnt.GetRate returns for
            // the currency and that rate; this one rate from row 0 is used for every header row
            // and line.
            rowHd[Def.col_ty_giaf] = rowHd[Def.col_ty_gia];
            var ty_giaf = rowHd[Def.col_ty_gia].ToDec();
            var ty_gia = JalroTra.Sys.Data.Dmnt.GetRate(ma_nt, ty_giaf);

            rowHd[Def.col_ty_gia] = ty_gia;

            foreach (DataRow rowInv in dHd.Rows)
            {
                // Every header row takes its voucher and document dates from the invoice date.
                rowInv[Def.col_ngay_ct] = rowInv[Def.col_ngay_lct] = rowInv[Def.col_ngay_ct0];
                var t_tien = rowInv[Def.col_t_tien].ToDec();
                var t_thue = rowInv[Def.col_t_thue].ToDec();
                var t_ck = rowInv[Def.col_t_ck].ToDec();

                // For a foreign currency the header totals are multiplied by the rate into the
                // base columns and rounded with M_ROUND, leaving the _nt columns untouched; in
                // base currency both column sets get the same rounded value.
                if (ma_nt != StartupBase.M_MA_NT0)
                {
                    rowInv[Def.col_t_tien] = SysFunc.Round(t_tien * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    rowInv[Def.col_t_thue] = SysFunc.Round(t_thue * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    rowInv[Def.col_t_ck] = SysFunc.Round(t_ck * ty_gia, JalroTra.Sys.Var.M_ROUND);
                }
                else
                {
                    rowInv[Def.col_t_tien_nt] = rowInv[Def.col_t_tien] = SysFunc.Round(t_tien, JalroTra.Sys.Var.M_ROUND);
                    rowInv[Def.col_t_thue_nt] = rowInv[Def.col_t_thue] = SysFunc.Round(t_thue, JalroTra.Sys.Var.M_ROUND);
                    rowInv[Def.col_t_ck_nt] = rowInv[Def.col_t_ck] = SysFunc.Round(t_ck, JalroTra.Sys.Var.M_ROUND);
                }
            }

            if (dCt.Rows.Count == 0)
                return;

            // Lines with tchat 3, and tchat 4 lines with a nonzero amount, are handled as discount
            // lines: their tien and tien_nt are mapped onto t_ck and t_ck_nt and passed with
            // hash_inv to the extension helpers, which update the matching header discount totals.
            var rowLp = dCt.Rows.Cast<DataRow>().Where(x =>
                        {
                            var tchat = x[Def.col_tchat].ToString().Trim();
                            return tchat == "3" || (tchat == "4" && x[Def.col_tien].ToDec() != 0);
                        }).ToArray();

            var invLp = dCt
                        .CopySelectedColumns(rowLp,
                        new Dictionary<string, string>
                        {
                        {Def.col_tien,Def.col_t_ck},
                        {Def.col_tien_nt,Def.col_t_ck_nt}
                        },
                        new[]
                        {
                        Def.col_hash_inv,Def.col_tien,Def.col_tien_nt
                        });
            dHd.UpdateColumnsByKey(invLp, Def.col_hash_inv,
                new Dictionary<string, string>
                    {
                        {Def.col_t_ck,Def.col_t_ck},
                        {Def.col_t_ck_nt,Def.col_t_ck_nt}
                    });

            // Lines removed: tchat 3 lines and tchat 4 lines with a nonzero amount always, and
            // zero-amount tchat 4 lines only when the M_IMEX_HDDV_TCHAT4 setting is 0. The HashSet
            // drops rows listed twice so each row is deleted once.
            var deleteList = new HashSet<DataRow>(rowLp.Concat(
                    dCt.Rows.Cast<DataRow>().Where(x =>
                            x[Def.col_tchat].ToString().Trim() == "4" &&
                            (x[Def.col_tien].ToDec() != 0 || ((object)JalroTra.Sys.Var["M_IMEX_HDDV_TCHAT4"]).ToString() == "0"))));

            foreach (var row in deleteList)
                row.Delete();

            // AcceptChanges commits the deletions so those rows leave the collection before the
            // loops below read every line.
            dCt.AcceptChanges();
            // Ult.Pb.Ck and Ult.Pb.Thue run on the trimmed line set before the per-line
            // recalculation.
            Ult.Pb.Ck(ds);
            Ult.Pb.Thue(ds);

            foreach (DataRow row in dCt.Rows)
            {
                // Description and unit are taken from the invoice's item name and unit.
                row[Def.col_dien_giaii] = row[Def.col_ten_vt_inv];
                row[Def.col_dvt] = row[Def.col_dvt_inv];

                var so_luong = row[Def.col_so_luong].ToDec();
                var gia0 = row[Def.col_gia0].ToDec();
                var tien = row[Def.col_tien].ToDec();
                var thue = row[Def.col_thue].ToDec();
                var thue_suat = row[Def.col_thue_suati].ToDec();
                var ck = row[Def.col_ck].ToDec();

                // In base currency amounts are rounded first so the discount check below compares
                // rounded values.
                if (ma_nt == StartupBase.M_MA_NT0)
                {
                    row[Def.col_tien] = tien = SysFunc.Round(tien, JalroTra.Sys.Var.M_ROUND);
                    row[Def.col_thue] = thue = SysFunc.Round(thue, JalroTra.Sys.Var.M_ROUND);
                    row[Def.col_ck] = ck = SysFunc.Round(ck, JalroTra.Sys.Var.M_ROUND);
                }

                // Detects lines whose amount is already net of the discount and restores the gross
                // amount. Example: so_luong 2, gia0 50 and no tien_truoc_ck give 100; with ck 10
                // and tien 90, 100 minus 10 equals 90, so tien becomes 100, while a tien of 100 is
                // left as is.
                if (ck != 0)
                {
                    var tien_truoc_ck = row[Def.col_tien_truoc_ck].ToDec();
                    if (tien_truoc_ck == 0 && so_luong != 0 && gia0 != 0)
                    {
                        if (ma_nt == StartupBase.M_MA_NT0)
                            tien_truoc_ck = SysFunc.Round(so_luong * gia0,
                                                          JalroTra.Sys.Var.M_ROUND);
                        else
                        {
                            tien_truoc_ck = SysFunc.Round(so_luong * gia0,
                                                          JalroTra.Sys.Var.M_ROUND_NT);
                        }
                    }

                    if (tien_truoc_ck - ck == tien)
                        row[Def.col_tien] = tien = tien_truoc_ck;
                }

                // A negative rate means no tax, so tax and rate become 0. When tax is missing but
                // a rate is given it is derived from the net amount: tien 100, ck 10 and rate 10
                // give thue 9.
                if (thue_suat < 0)
                {
                    thue = 0;
                    row[Def.col_thue_suati] = 0;
                }
                else if (thue == 0 && thue_suat != 0)
                {
                    thue = ((tien - ck) * thue_suat) / 100;
                }

                // The *dun variables and tien_sau_ck_nt keep invoice-currency values for the _nt
                // columns, while tien, thue, ck and gia0 become base-currency values below.
                var t_neck = tien - ck;
                var tien_sau_ck_nt = t_neck;
                var gian = gia0;
                var tiendun = tien;
                var thuedun = thue;
                var ckdun = ck;
                // With both a quantity and a discount the unit price becomes the net price, (tien
                // - ck) / so_luong.
                if (ma_nt == StartupBase.M_MA_NT0)
                {
                    if (so_luong != 0 && ck != 0)
                    {
                        gian = gia0 = SysFunc.Round((tien - ck) / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);
                    }
                    thuedun = thue = SysFunc.Round(thue, JalroTra.Sys.Var.M_ROUND);
                }
                else
                {
                    // For a foreign currency the net price is computed in that currency, then
                    // price, amount, tax and discount are each multiplied by the rate and rounded
                    // with M_ROUND. Example: tien 100, ck 0, thue 10 at rate 25000 give tien_nt
                    // 100, tien 2,500,000, thue 250,000, tt_nt 110 and tt 2,750,000.
                    if (so_luong != 0 && ck != 0)
                    {
                        gian = SysFunc.Round((tiendun - ckdun) / so_luong, JalroTra.Sys.Var.M_ROUND_GIA_NT);
                        gia0 = SysFunc.Round((tien - ck) / so_luong, JalroTra.Sys.Var.M_ROUND_GIA);

                    }

                    thuedun = SysFunc.Round(thue, JalroTra.Sys.Var.M_ROUND_NT);
                    tien = SysFunc.Round(tiendun * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    thue = SysFunc.Round(thuedun * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    gia0 = SysFunc.Round(gian * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    ck = SysFunc.Round(ckdun * ty_gia, JalroTra.Sys.Var.M_ROUND);
                    t_neck = tien - ck;
                }


                row[Def.col_tien_nt] = tiendun;
                row[Def.col_tien_sau_ck_nt] = tien_sau_ck_nt;

                row[Def.col_thue_nt] = thuedun;

                row[Def.col_ck_nt] = ckdun;

                row[Def.col_gia_nt] = gian;

                // The total is net amount plus tax, in each currency.
                row[Def.col_tt_nt] = tien_sau_ck_nt + thuedun;

                row[Def.col_tien] = tien;
                row[Def.col_tien_sau_ck] = t_neck;
                row[Def.col_thue] = thue;
                row[Def.col_ck] = ck;
                row[Def.col_gia] = gia0;
                row[Def.col_tt] = t_neck + thue;
                // loai_hd 1 marks a line that carries invoice data; UpdateKH assigns the customer
                // only to such lines.
                row[Def.col_loai_hd] = "1";
                row[Def.col_ma_ms] = Hddv.Loc.Ma_ms;

                if (dCt.Columns.Contains(Def.col_ma_thue_i))
                {
                    row[Def.col_ma_thue_i] = row[Def.col_ma_thue_i].ToString().Trim();
                }

                row[Def.col_thue_suat] = row[Def.col_thue_suati];
                row[Def.col_mst_t] = row[Def.col_mst_inv];
                row[Def.col_ten_vt_t] = row[Def.col_ten_vt_inv];
                // The tax account comes from the tax-code list for the trimmed code.
                row[Def.col_tk_thue_i] = Dmthue.GetTk_thue(row[Def.col_ma_thue_i].ToString().Trim());

            }

            // Header totals and line sums are each grouped per hash_inv so every invoice can be
            // compared on its own.
            var queryHd =
                dHd.Rows.Cast<DataRow>().GroupBy(g => g[Def.col_hash_inv])
                .Select(s => new
                {
                    hash_inv = s.Key.ToString(),
                    t_tien_nt = s.Sum(t => t[Def.col_t_tien_nt].ToDec()),
                    t_tien = s.Sum(t => t[Def.col_t_tien].ToDec()),
                    t_ck_nt = s.Sum(t => t[Def.col_t_ck_nt].ToDec()),
                    t_ck = s.Sum(t => t[Def.col_t_ck].ToDec()),
                    t_thue_nt = s.Sum(t => t[Def.col_t_thue_nt].ToDec()),
                    t_thue = s.Sum(t => t[Def.col_t_thue].ToDec())
                }).ToArray();

            var queryInv1 = (from row in dCt.DefaultView.Cast<DataRowView>()
                             group row by row[Def.col_hash_inv]
                                 into g
                                 select new
                                 {
                                     hash_inv = g.Key.ToString(),
                                     t_tien_nt = g.Sum(x => x[Def.col_tien_nt].ToDec()),
                                     t_tien = g.Sum(x => x[Def.col_tien].ToDec()),
                                     t_thue_nt = g.Sum(x => x[Def.col_thue_nt].ToDec()),
                                     t_thue = g.Sum(x => x[Def.col_thue].ToDec()),
                                     t_ck_nt = g.Sum(x => x[Def.col_ck_nt].ToDec()),
                                     t_ck = g.Sum(x => x[Def.col_ck].ToDec())

                                 }).ToArray();


            // For each invoice whose line sums differ from its header in amount or tax, the header
            // is trusted: sua_thue is set on header row 0 when present and the differences are
            // pushed onto lines.
            DataRow rowMax = null;
            foreach (var rowi in queryInv1)
            {
                var rowh = queryHd.FirstOrDefault(y => y.hash_inv == rowi.hash_inv);
                if (rowh.t_tien_nt != rowi.t_tien_nt ||
                    rowh.t_tien != rowi.t_tien ||
                    rowh.t_thue_nt != rowi.t_thue_nt ||
                    rowh.t_thue != rowi.t_thue)
                {
                    if (dHd.Columns.Contains("sua_thue"))
                    {
                        dHd.Rows[0]["sua_thue"] = 1;
                    }

                    // A header without tax removes tax from all lines of that invoice and from
                    // their totals.
                    if (rowh.t_thue == 0)
                    {
                        foreach (DataRow rowj in dCt.Rows)
                        {
                            if (rowj["hash_inv"].ToString() == rowi.hash_inv)
                            {
                                rowj["tt_nt"] = rowj["tt_nt"].ToDec() - rowj["thue_nt"].ToDec();
                                rowj["tt"] = rowj["tt"].ToDec() - rowj["thue"].ToDec();
                                rowj["thue_nt"] = 0;
                                rowj["thue"] = 0;
                            }
                        }
                    }
                    else
                    {

                        // Otherwise the whole tax difference goes to the line with the largest
                        // tax. Example: header t_thue 1000 and line sum 999 add 1 to that line's
                        // thue and tt.
                        rowMax = dCt.Rows.Cast<DataRow>().Where(x => x["hash_inv"].ToString() == rowi.hash_inv).OrderByDescending(a => a["thue"].ToDec()).FirstOrDefault();

                        if (rowMax != null)
                        {
                            rowMax["thue_nt"] = rowMax["thue_nt"].ToDec() + (rowh.t_thue_nt - rowi.t_thue_nt);
                            rowMax["thue"] = rowMax["thue"].ToDec() + (rowh.t_thue - rowi.t_thue);
                            rowMax["tt_nt"] = rowMax["tt_nt"].ToDec() + (rowh.t_thue_nt - rowi.t_thue_nt);
                            rowMax["tt"] = rowMax["tt"].ToDec() + (rowh.t_thue - rowi.t_thue);

                        }
                    }

                    // When the header has both an amount and a discount and either differs from
                    // the line sums, both differences go to the line with the largest tien, whose
                    // after-discount and total columns are then rebuilt.
                    if (rowh.t_tien_nt != 0 & rowh.t_ck_nt != 0 )
                    {
                        if (rowh.t_tien_nt != rowi.t_tien_nt || rowh.t_ck_nt != rowi.t_ck_nt)
                        {
                            rowMax = dCt.Rows.Cast<DataRow>().Where(x => x["hash_inv"].ToString() == rowi.hash_inv).OrderByDescending(a => a["tien"].ToDec()).FirstOrDefault();
                            if (rowMax != null)
                            {
                                var t_tien_nt = rowh.t_tien_nt - rowi.t_tien_nt;
                                var t_tien = rowh.t_tien - rowi.t_tien;

                                rowMax["tien_nt"] = rowMax["tien_nt"].ToDec() + t_tien_nt;
                                rowMax["tien"] = rowMax["tien"].ToDec() + t_tien;
                                rowMax["ck_nt"] = rowMax["ck_nt"].ToDec() + (rowh.t_ck_nt - rowi.t_ck_nt);
                                rowMax["ck"] = rowMax["ck"].ToDec() + (rowh.t_ck - rowi.t_ck);

                                rowMax["tien_sau_ck_nt"] = rowMax["tien_nt"].ToDec() - rowMax["ck_nt"].ToDec();
                                rowMax["tien_sau_ck"] = rowMax["tien"].ToDec() - rowMax["ck"].ToDec();

                                rowMax["tt_nt"] = rowMax["tien_sau_ck_nt"].ToDec() + rowMax["thue_nt"].ToDec();
                                rowMax["tt"] = rowMax["tien_sau_ck"].ToDec() + rowMax["thue"].ToDec();
                            }


                        }
                    }


                }
            }

            // Gop_thue 1 folds tax into the line amounts and clears the tax code and rates; tt is
            // left alone because it already held net plus tax.
            if (Hddv.Loc.Gop_thue == "1")
            {
                foreach (DataRow rowj in dCt.Rows)
                {
                    rowj["tien_nt"] = rowj["tien_nt"].ToDec() + rowj["thue_nt"].ToDec();
                    rowj["tien"] = rowj["tien"].ToDec() + rowj["thue"].ToDec();
                    rowj["tien_sau_ck_nt"] = rowj["tien_sau_ck_nt"].ToDec() + rowj["thue_nt"].ToDec();
                    rowj["tien_sau_ck"] = rowj["tien_sau_ck"].ToDec() + rowj["thue"].ToDec();

                    rowj["thue_nt"] = 0;
                    rowj["thue"] = 0;
                    rowj["ma_thue_i"] = "00";
                    rowj["thue_suat"] = 0;
                    rowj["thue_suati"] = 0;
                }
            }

            // Counts distinct seller tax codes over the lines; with more than one seller the
            // header seller name is cleared.
            Mst_count = (from row in dCt.DefaultView.Cast<DataRowView>()
                         group row by new
                         {
                             mst_inv = row[Def.col_mst_inv],
                         }
                             into g
                             select new
                             {
                                 mst_inv = g.Key.mst_inv,
                             }).Count();

            if (Mst_count > 1)
            {
                rowHd[Def.col_ten_kh_inv] = "";
            }

            // Builds tax-list data: one entry per invoice, seller, date, template, series, number,
            // tax code and rate. Ungrouped values come from the group's first line, amounts sum
            // the after-discount and tax columns, and entries are ordered by the first line's
            // stt_rec0.
            var query3 = (from row in dCt.DefaultView.Cast<DataRowView>()
                          group row by new
                          {
                              hash_inv = row[Def.col_hash_inv],
                              mst_inv = row[Def.col_mst_inv],
                              ngay_ct = row[Def.col_ngay_ct0],
                              kh_mau_hd = row[Def.col_kh_mau_hd],
                              so_seri = row[Def.col_so_seri0],
                              so_ct = row[Def.col_so_ct0],
                              ma_thue_i = row[Def.col_ma_thue_i].ToString().Trim(),
                              thue_suati = row[Def.col_thue_suati],                             
                          }
                             into g
                             select new
                             {
                                 Stt_rec0 = g.First()[Def.col_stt_rec0],
                                 Ten_vt = g.First()[Def.col_ten_vt_inv],
                                 hash_inv = g.Key.hash_inv,
                                 Mst_inv = g.Key.mst_inv,
                                 Ma_kh_t = g.First()[Def.col_ma_kh_t],
                                 TenKh = g.First()[Def.col_ten_kh_t],
                                 DiaChi = g.First()[Def.col_dia_chi_t],
                                 Ngay_ct0 = g.Key.ngay_ct,
                                 Kh_mau_hd = g.Key.kh_mau_hd,
                                 SeriesNo = g.Key.so_seri,
                                 So_ct0 = g.Key.so_ct,
                                 Tien_nt = g.Sum(x => x[Def.col_tien_sau_ck_nt].ToDec()),
                                 Tien = g.Sum(x => x[Def.col_tien_sau_ck].ToDec()),
                                 Ma_thue = g.Key.ma_thue_i,
                                 Thue_suat = g.Key.thue_suati.ToDec(),
                                 Thue_nt = g.Sum(x => x[Def.col_thue_nt].ToDec()),
                                 Thue = g.Sum(x => x[Def.col_thue].ToDec())
                             })
                                .OrderBy(c => c.Stt_rec0)                                
                                .ToArray();

            // Each group becomes a row of the third table carrying the header's stt_rec, the
            // import's voucher code, ma_ms and the tax account for the group's tax code.
            DataRow ccdRow;
            foreach (var ccdRecord in query3)
            {
                // Create the new row and fill it with our values
                ccdRow = ds.Tables[2].NewRow();
                ccdRow["stt_rec"] = rowHd["stt_rec"];
                ccdRow["stt_rec0"] = ccdRecord.Stt_rec0;
                ccdRow["hash_inv"] = ccdRecord.hash_inv;

                ccdRow["ma_ct"] = Imex.Ma_ct;
                ccdRow["ma_ms"] = Hddv.Loc.Ma_ms;
                ccdRow["ngay_ct"] = ccdRecord.Ngay_ct0;

                ccdRow["kh_mau_hd"] = ccdRecord.Kh_mau_hd;
                ccdRow["ngay_ct0"] = ccdRecord.Ngay_ct0;
                ccdRow["so_seri0"] = ccdRecord.SeriesNo;
                ccdRow["so_ct0"] = ccdRecord.So_ct0;
                ccdRow["ten_kh"] = ccdRecord.TenKh;
                ccdRow["dia_chi"] = ccdRecord.DiaChi;
                ccdRow["ten_vt"] = ccdRecord.Ten_vt;
                ccdRow["ma_so_thue"] = ccdRecord.Mst_inv;

                ccdRow["ma_thue"] = ccdRecord.Ma_thue;
                ccdRow["tk_thue_no"] = Dmthue.GetTk_thue(ccdRecord.Ma_thue);

                ccdRow["t_tien_nt"] = ccdRecord.Tien_nt;
                ccdRow["t_tien"] = ccdRecord.Tien;
                ccdRow["thue_suat"] = ccdRecord.Thue_suat;
                ccdRow["t_thue_nt"] = ccdRecord.Thue_nt;
                ccdRow["t_thue"] = ccdRecord.Thue;
                ccdRow["t_tt_nt"] = (ccdRecord.Tien_nt + ccdRecord.Thue_nt);
                ccdRow["t_tt"] = (ccdRecord.Tien + ccdRecord.Thue);

                // For a foreign currency base tax is recomputed from rate and base net amount
                // instead of summing line tax: Tien 2,500,000 at Thue_suat 10 gives t_thue
                // 250,000, rounded with StartUpTrans.M_ROUND.
                if (ma_nt != StartupBase.M_MA_NT0)
                {
                    var thue = SysFunc.Round((ccdRecord.Thue_suat * ccdRecord.Tien) / 100, StartUpTrans.M_ROUND);

                    ccdRow["t_thue"] = thue;
                    ccdRow["t_tt"] = ccdRecord.Tien + thue;
                }

                ds.Tables[2].Rows.Add(ccdRow);


            }
            // Grouping comes last, after the third table was filled from ungrouped lines; a Gop_ht
            // other than 1, 2 or 3 leaves the lines as they are.
            if (ds.Tables[1].Rows.Count == 0)
                return;

            switch (Hddv.Loc.Gop_ht)
            {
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

        /// <summary>
        /// Copies customer account data onto the voucher: receivable account and payment terms from
        /// the customer list onto the header, the customer onto lines and tax-list rows when there
        /// is one seller, and account and terms onto every tax-list row.
        /// </summary>
        private static void UpdateKH(DataSet ds)
        {
            if (ds == null || ds.Tables.Count == 0)
                return;

            #region Update ma_kh and GetListBykh
            var dHd = ds.Tables[0];
            if (dHd.Rows.Count == 0)
                return;

            var rowHd = dHd.Rows[0];

            // The method goes on when at least one of ma_kh and ma_nx is a header column.
            if (!dHd.Columns.Contains(Def.col_ma_kh) && !dHd.Columns.Contains(Def.col_ma_nx))
                return;

            // The customer is looked up by the trimmed header ma_kh; when nothing is found ma_nx
            // stays as it is and blank terms with 0 days are used below.
            var dhkh = Dmkh.GetListBykh(rowHd[Def.col_ma_kh].ToString().Trim());
            object ma_thck = "";
            object han_tt = 0;
            if (dhkh.Rows.Count > 0)
            {
                rowHd[Def.col_ma_nx] = dhkh.Rows[0]["tk"];
                ma_thck = dhkh.Rows[0][Def.col_ma_thck];
                han_tt = dhkh.Rows[0][Def.col_han_tt];
                if (dHd.Columns.Contains(Def.col_ma_thck))
                    rowHd[Def.col_ma_thck] = ma_thck;
                if (dHd.Columns.Contains(Def.col_han_tt))
                    rowHd[Def.col_han_tt] = han_tt;
            }

            var dCt = ds.Tables[1];
            // Only with a single seller, and only for lines whose loai_hd (held in tchat) is 1, is
            // the header customer copied; the terms go along only when the line table has both
            // term columns.
            if (Mst_count == 1)
            {
                var for_tt = false;
                if (dCt.Columns.Contains(Def.col_ma_thck) && dCt.Columns.Contains(Def.col_han_tt))
                    for_tt = true;

                string tchat;
                foreach (DataRow row in dCt.Rows)
                {
                    tchat = row[Def.col_loai_hd].ToString().Trim();
                    if (tchat == "1")
                    {
                        row[Def.col_ma_kh_t] = rowHd[Def.col_ma_kh];
                        if (for_tt)
                        {
                            row[Def.col_ma_thck] = ma_thck;
                            row[Def.col_han_tt] = han_tt;
                        }
                    }

                }
            }
            #endregion

            #region Update ma_nx and ma_kh
            // The tax-list section needs a third table.
            if (ds.Tables.Count < 3)
                return;

            var dLt = ds.Tables[2];
            var updateColumns = new Dictionary<string, string>();
            if (dLt.Columns.Contains(Def.col_tk_du))
                updateColumns.Add(Def.col_tk_du, Def.col_ma_nx);
            // tk_du takes the header ma_nx whenever the column exists; ma_kh is copied only with a
            // single seller.
            if (Mst_count == 1)
            {
                if (dLt.Columns.Contains(Def.col_ma_kh))
                    updateColumns.Add(Def.col_ma_kh, Def.col_ma_kh);
            }
            // The terms found above, or the blank defaults, overwrite each tax-list row.
            foreach (DataRow row in dLt.Rows)
            {
                if (dLt.Columns.Contains(Def.col_ma_thck))
                    row[Def.col_ma_thck] = ma_thck;
                if (dLt.Columns.Contains(Def.col_han_tt))
                    row[Def.col_han_tt] = han_tt;

                foreach (var pair in updateColumns)
                {
                    row[pair.Key] = rowHd[pair.Value];
                }
            }
            #endregion


        }

        /// <summary>
        /// Turns every nonempty fee of the merged LPhi tables into an extra detail line without tax
        /// or discount, numbered after the highest stt_rec0. It runs after Calculate, so fee lines
        /// skip conversion, reconciliation, the tax list and grouping.
        /// </summary>
        private static void AddFee(DataSet dsinv, DataSet dstrans)
        {
            if (dstrans.Tables.Count < 2)
                return;

            #region Them cot is_tlphi vao table Ct
            // With M_THU_HO_NCT 1 the is_tlphi column is dropped and added again with default
            // false, even when there are no fees, so earlier values are lost and only fee lines
            // get true.
            if (Imex.M_THU_HO_NCT == "1")
            {
                if (dstrans.Tables[1].Columns.Contains(Def.col_is_tlphi))
                {
                    dstrans.Tables[1].Columns.Remove(Def.col_is_tlphi);
                }
                var dc_is_tlphi = new DataColumn(Def.col_is_tlphi, typeof(Boolean));
                dc_is_tlphi.DefaultValue = false;
                dstrans.Tables[1].Columns.Add(dc_is_tlphi);
            }
            #endregion

            #region Them phi vao table Ct                       
            // dsInvLPhi has no table when no XML source contained LPhi, and then no fee lines are
            // added.
            if (!dsinv.Tables.Contains("LPhi"))
                return;

            var dLp = dsinv.Tables["LPhi"];

            var dHd = dstrans.Tables[0];            
            var dCt = dstrans.Tables[1];
            if (dHd.Rows.Count == 0)
                return;


            if (!dLp.Columns.Contains("TLPhi") || !dLp.Columns.Contains("TPhi"))
                return;

            var for_tt = false;
            if (dCt.Columns.Contains("thu_ho") && dCt.Columns.Contains("thu_ho_nt"))
                for_tt = true;

            var rowHd = dHd.Rows[0];
            var stt_rec = rowHd[Def.col_stt_rec].ToString();
            // The highest stt_rec0 is found by string comparison, which follows numeric order for
            // equal-width values; it is parsed and incremented, so with 005 as highest the fees
            // get 6, 7 and so on, formatted with M_FORMAT_STT_REC0.
            var stt_recMax = (from DataRow x in dCt.Rows select x["stt_rec0"].ToString()).Max(); //lay lon nhat
            var stt_rec0 = JalroTra.Sys.Data.TryToInt(stt_recMax) + 1; // convert sang int and tang + 1

            foreach (DataRow rowX in dLp.Rows)
            {
                var TPhi = rowX["TPhi"];
                // Fees whose TPhi is null, DBNull or empty are skipped.
                if (TPhi != null && TPhi != DBNull.Value && (string) TPhi != string.Empty)
                {
                    var row = dCt.NewRow();

                    row[Def.col_stt_rec] = stt_rec;
                    row[Def.col_stt_rec0] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, stt_rec0++);
                    row[Def.col_ma_ct] = Imex.Ma_ct;
                    row[Def.col_loai_hd] = "0";

                    // A fee becomes one unit priced at its amount: TPhi 50000 gives so_luong 1 and
                    // gia, tien, tien_sau_ck and tt of 50000 in both currencies, with loai_hd 0 so
                    // UpdateKH assigns it no customer.
                    row[Def.col_dien_giaii] = row[Def.col_ten_vt_inv] = rowX["TLPhi"];
                    // tinh voi tinh voi truong hop khong thue va ko CK
                    row[Def.col_tien_nt] = row[Def.col_tien] = row[Def.col_tt_nt] = row[Def.col_tt] = Mapping.ToDec(TPhi.ToString());
                    row[Def.col_tien_sau_ck_nt] = row[Def.col_tien_sau_ck] = row[Def.col_tien];
                    row[Def.col_gia_nt] = row[Def.col_gia] = row[Def.col_tien];
                    row[Def.col_so_luong] = 1;


                    // When the collection columns exist the fee amount is recorded there as well.
                    if (for_tt)
                    {
                        row[Def.col_thu_ho] = row[Def.col_thu_ho_nt] = row[Def.col_tien_nt];
                    }

                    if (Imex.M_THU_HO_NCT == "1")
                    {
                        row[Def.col_is_tlphi] = true;
                    }

                    dCt.Rows.Add(row);
                }
            }
            #endregion
        }
    }
}
