/*
 * Turns one voucher from a source set (header table 0, line table 1) into the e-invoice data set
 * that the rest of the module sends on. CreateStruct lays out the empty Master and detail tables.
 * PrepareData then filters the source by stt_rec, normalises tax codes, and builds one detail row
 * per source line. It then appends discount and note lines and a single Master row of totals. Next
 * the set passes through DataCustomize, the EVROTRO tax steps, per-rate discount lines,
 * DataCustomize2, partner 7's PrepareDataSInvoice reshaping, the EVROTRO0 plug-in run through
 * Process, and three EVROTRO finishing steps. All intermediate tables and the result live in
 * static fields, so each step reads what the one before left there.
 */
#region using...
using JalroTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using LorlaNor;
using SmErrorLib;
using SysLib;
using System.Net.Sockets;
using System.Timers;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.IO;
using FastEInvoiceService;
using FA11Einvoice;
using System.Data.SqlClient;
#endregion
namespace EVROTRO
{
    /// <summary>
    /// Builds the data set for one voucher. Every table is a static field, so vouchers are handled
    /// one at a time. Call CreateStruct, then PrepareData with the same st and unchanged EVROTRO and
    /// EInfo settings, then read data; overlapping calls would write into the same tables.
    /// </summary>
    class InvData
    {
        /// <summary>
        /// Read by PrepareData only when EInfo.Partner is 4. A non-empty value becomes the
        /// "invoiceKey" row of the option table; an empty value adds no such row.
        /// </summary>
        static public string msbm = string.Empty;
        /// <summary>
        /// Set by PrepareData for partner 7 adjustment vouchers (st 3): "1" marks an increase, "2"
        /// a decrease. PrepareDataSInvoice reads it only when the Master loai_dc is "1". Every
        /// branch that writes loai_dc "1" also writes this field, so a value left over from an
        /// earlier voucher is never used.
        /// </summary>
        static public string dc_tgiam_sinvoice = string.Empty;
        /// <summary>
        /// Header table named "Master". PrepareData adds at most one row to it, and only when the
        /// filtered source header has a row. Later steps look the table up by that name.
        /// </summary>
        static public DataTable dtMaster;
        /// <summary>
        /// Line table named "detail". It gets one row per source line in source order, then any
        /// discount, note or option-driven lines after them. DataCustomize relies on that order
        /// when it copies columns by position.
        /// </summary>
        static public DataTable dtDetail;
        /// <summary>
        /// The output set. CreateStruct creates it and PrepareData may add the option table. It may
        /// then be replaced by the EVROTRO steps' results, by PrepareDataSInvoice's new set, or by
        /// what the plug-in returns.
        /// </summary>
        static public DataSet data;
        /// <summary>
        /// Filtered copy of the source header for the current stt_rec. Almost every read uses
        /// Rows[0], so the filter must leave at least one row.
        /// </summary>
        static public DataTable TablePH;
        /// <summary>
        /// Filtered copy of the source lines for the current stt_rec. ma_loai "90" lines are
        /// negated in place here, and DataCustomize2 may overwrite its columns, so it is changed as
        /// well as read.
        /// </summary>
        static public DataTable TableCT;
        /// <summary>
        /// Name/value table built only for partner 4. It holds invoiceKey (optional) and three rows
        /// that carry either the voucher book or the form and serial.
        /// </summary>
        public static DataTable TableOption;
        #region khai bao cho hdddt sinvoice
        /// <summary>
        /// Tables of the reshaped set that PrepareDataSInvoice builds for partner 7; dtMetadata is
        /// only built there for ISSUE documents.
        /// </summary>
        public static DataTable dtGeneralInvoiceInfo;
        public static DataTable dtBuyerInfo;
        public static DataTable dtSellerInfo;
        public static DataTable dtPayments;
        public static DataTable dtItemInfo;
        public static DataTable dtSummarizeInfo;
        public static DataTable dtTaxBreakdowns;
        public static DataTable dtMetadata;
        #endregion

        /// <summary>
        /// Creates empty Master and detail tables. The column set depends on st, EVROTRO.M_NHIEU_TS,
        /// Type_HD, M_MA_CT, NCC635, M_SD_QD635 and EInfo.Partner. PrepareData writes several of
        /// these columns without checking, so the settings must not change between the two calls.
        /// It also replaces data, which drops an earlier voucher's option table.
        /// </summary>
        public static void CreateStruct(int st)
        {
            // The names "Master" and "detail" matter: DataCustomize, DataCustomize2 and
            // PrepareDataSInvoice find these tables by name, not by position.
            dtMaster = new DataTable("Master");
            dtDetail = new DataTable("detail");
            data = new DataSet();

            data.Tables.Add(dtMaster);
            data.Tables.Add(dtDetail);

            // Columns without a type are string columns, so values such as dates written later by
            // PrepareData are stored as text.
            dtMaster.Columns.Add("key");
            dtMaster.Columns.Add("stt_rec");
            dtMaster.Columns.Add("ma_kh");
            dtMaster.Columns.Add("ten_kh");
            dtMaster.Columns.Add("ten_kh_thue");
            dtMaster.Columns.Add("ong_ba");
            dtMaster.Columns.Add("ma_so_thue");
            dtMaster.Columns.Add("dia_chi");
            dtMaster.Columns.Add("dien_thoai");
            dtMaster.Columns.Add("hinh_thuc_tt");
            dtMaster.Columns.Add("ht_tt0");
            dtMaster.Columns.Add("tk_nh");
            dtMaster.Columns.Add("ngay_hd");
            dtMaster.Columns.Add("ngay_lct");
            dtMaster.Columns.Add("t_tt", typeof(decimal));
            dtMaster.Columns.Add("t_tien", typeof(decimal));
            // The per-rate tax totals get a default of 0, so they read 0 even if nothing is added
            // to a bucket. PrepareData fills them under the same M_NHIEU_TS test at the end of the
            // Master row.
            if (EVROTRO.M_NHIEU_TS == 1)
            {
                DataColumn t_thuefree = new DataColumn("t_thuefree", typeof(decimal));
                t_thuefree.DefaultValue = 0;
                DataColumn t_thue0 = new DataColumn("t_thue0", typeof(decimal));
                t_thue0.DefaultValue = 0;
                DataColumn t_thue5 = new DataColumn("t_thue5", typeof(decimal));
                t_thue5.DefaultValue = 0;
                DataColumn t_thue35 = new DataColumn("t_thue35", typeof(decimal));
                t_thue35.DefaultValue = 0;
                DataColumn t_thue07 = new DataColumn("t_thue07", typeof(decimal));
                t_thue07.DefaultValue = 0;
                DataColumn t_thue8 = new DataColumn("t_thue8", typeof(decimal));
                t_thue8.DefaultValue = 0;
                DataColumn t_thue8_vnpt = new DataColumn("t_thue8_vnpt", typeof(decimal));
                t_thue8_vnpt.DefaultValue = 0;
                DataColumn t_thue10_vnpt = new DataColumn("t_thue10_vnpt", typeof(decimal));
                t_thue10_vnpt.DefaultValue = 0;
                dtMaster.Columns.Add(t_thuefree);
                dtMaster.Columns.Add(t_thue0);
                dtMaster.Columns.Add(t_thue5);
                dtMaster.Columns.Add(t_thue35);
                dtMaster.Columns.Add(t_thue07);
                dtMaster.Columns.Add(t_thue8);
                dtMaster.Columns.Add(t_thue8_vnpt);
                dtMaster.Columns.Add(t_thue10_vnpt);
            }
            dtMaster.Columns.Add("t_thue", typeof(decimal));
            dtMaster.Columns.Add("t_ck", typeof(decimal));
            dtMaster.Columns.Add("thue_suat", typeof(decimal));
            dtMaster.Columns.Add("ky", typeof(decimal));
            dtMaster.Columns.Add("t_tt_in_word");
            dtMaster.Columns.Add("t_tt_in_word2");
            dtMaster.Columns.Add("dien_giai");
            dtMaster.Columns.Add("loai_hd");

            dtMaster.Columns.Add("e_mail");
            dtMaster.Columns.Add("ten_nh");
            dtMaster.Columns.Add("mau_hddt");//ok sinvoice
            dtMaster.Columns.Add("so_seri_hddt");//ok sinvoice
            dtMaster.Columns.Add("so_ct_hddt");//ok sinvoice
            dtMaster.Columns.Add("fax");
            dtMaster.Columns.Add("ma_nt");//ok sinvoice
            dtMaster.Columns.Add("loai_kh");
            dtMaster.Columns.Add("user_name");
            dtMaster.Columns.Add("ma_tt");
            dtMaster.Columns.Add("ma_hddt");
            dtMaster.Columns.Add("ghi_chu0");
            dtMaster.Columns.Add("gc_thue");
            dtMaster.Columns.Add("ghi_chu_hddt");
            dtMaster.Columns.Add("gc_dc_hddt");
            dtMaster.Columns.Add("ty_gia", typeof(decimal));//ok sinvoice
            // Only st 9 gets the cancellation note column.
            if (st.Equals(9))
                dtMaster.Columns.Add("ghi_chu_huy");
            // Reference columns for st 3 and 4. PrepareData writes ngay_ct_dc, so_ct_dc, id_ct_dc
            // and ghi_chu_dc for partners 5 and 7 only under st 3 or 4, and ngay_hddt00 for
            // partner 7 under the same test, so the writes always find these columns.
            if (st.Equals(4) || st.Equals(3))
            {
                dtMaster.Columns.Add("ngay_ct_dc");
                dtMaster.Columns.Add("so_ct_dc");
                dtMaster.Columns.Add("id_ct_dc");
                dtMaster.Columns.Add("ghi_chu_dc");
                dtMaster.Columns.Add("ngay_hddt0");
                dtMaster.Columns.Add("ngay_hddt00");
            }
            // These columns are always present. For partner 7, PrepareDataSInvoice copies
            // same-named Master columns into its own tables, so renaming any of them breaks that
            // copy.
            dtMaster.Columns.Add("ma_loai_hd");//ok sinvoice
            dtMaster.Columns.Add("trang_thai_tt", typeof(bool));//ok sinvoice
            dtMaster.Columns.Add("cho_phep_tra_cuu", typeof(bool));//ok sinvoice
            dtMaster.Columns.Add("trang_thai_dc"); //ok sinvoice
            dtMaster.Columns.Add("ghi_chu_dc_tt");//ok sinvoice
            dtMaster.Columns.Add("loai_dc");//ok sinvoice
            dtMaster.Columns.Add("t_tien_1", typeof(decimal));//ok sinvoice
            dtMaster.Columns.Add("t_thue_dc", typeof(decimal));//ok sinvoice

            // Sign-flag columns for partner 7 adjustments. PrepareDataSInvoice's summarizeInfo
            // table declares the same names for st 3 and sets them to true there.
            if (EInfo.Partner == 7)
            {
                if (st.Equals(3))
                {
                    dtMaster.Columns.Add("total_amount_pos", typeof(bool));//ok sinvoice
                    dtMaster.Columns.Add("total_tax_amount_pos", typeof(bool));//ok sinvoice
                    dtMaster.Columns.Add("thue_am_duong", typeof(bool));//ok sinvoice

                    dtMaster.Columns.Add("ck_dc", typeof(decimal));//ok sinvoice
                    dtMaster.Columns.Add("ck_am_duong", typeof(bool));//ok sinvoice
                }
            }

            // Transport-order columns for ISSUE documents. PrepareData fills every one of them
            // from TablePH without a column check, so an ISSUE source header must carry all of
            // them.
            if (EVROTRO.Type_HD.Equals("ISSUE"))
            {
                dtMaster.Columns.Add("so_lenhdd");
                dtMaster.Columns.Add("ngay_lenhdd");
                dtMaster.Columns.Add("cua_lenhdd");
                dtMaster.Columns.Add("viec_lenhdd");
                dtMaster.Columns.Add("mst_lenhdd");
                dtMaster.Columns.Add("nvc_lenhdd");
                dtMaster.Columns.Add("hd_lenhdd");
                dtMaster.Columns.Add("phuong_tien_lenhdd");
                dtMaster.Columns.Add("tenkho_x_lenhdd");
                dtMaster.Columns.Add("tenkho_n_lenhdd");
                dtMaster.Columns.Add("dc_kho_x_lenhdd");
                dtMaster.Columns.Add("dc_kho_n_lenhdd");
                dtMaster.Columns.Add("tennguoi_n_lenhdd");
            }
            // PrepareData writes reason only after checking that this column exists, so the
            // narrower test here is safe to change on its own.
            if (EVROTRO.Type_HD == "ISSUE" && EInfo.Partner == 4 && (st == 3 || st == 4))
                dtMaster.Columns.Add("reason");//ok sinvoice
            // key holds the voucher stt_rec on each line; DataCustomize2 and the per-rate discount
            // step match lines to Master rows through it.
            dtDetail.Columns.Add("key");//ok sinvoice
            // stt is the 1-based position set by PrepareData's line counter; appended note lines
            // usually leave it empty.
            dtDetail.Columns.Add("stt", typeof(int));//ok sinvoice
            dtDetail.Columns.Add("stt_rec0");//ok sinvoice
            dtDetail.Columns.Add("ma_vt");//ok sinvoice
            dtDetail.Columns.Add("ten_vt");//ok sinvoice
            dtDetail.Columns.Add("dvt");//ok sinvoice
            dtDetail.Columns.Add("so_luong", typeof(decimal));//ok sinvoice
            dtDetail.Columns.Add("so_luong_nhap", typeof(decimal));
            dtDetail.Columns.Add("gia", typeof(decimal));//ok sinvoice
            dtDetail.Columns.Add("tien", typeof(decimal));//ok sinvoice
            dtDetail.Columns.Add("thue", typeof(decimal));//ok sinvoice
            dtDetail.Columns.Add("tl_ck", typeof(decimal));//ok sinvoice
            dtDetail.Columns.Add("ck", typeof(decimal));//ok sinvoice
            dtDetail.Columns.Add("km_ck", typeof(decimal));
            dtDetail.Columns.Add("t_tt", typeof(decimal));
            // tang_giam stays DBNull unless the voucher code is one of those handled in
            // PrepareData's switch.
            dtDetail.Columns.Add("tang_giam", typeof(bool));//ok sinvoice
            // Per-line rate column only for codes that EVROTRO.IsNhieuts accepts; PrepareData
            // writes it under the same test.
            if (EVROTRO.IsNhieuts(EVROTRO.M_MA_CT))
                dtDetail.Columns.Add("thue_suati", typeof(decimal));//ok sinvoice
            // Adjustment vouchers (st 3) get an integer loai_dc on each line.
            if (st.Equals(3))
                dtDetail.Columns.Add("loai_dc",typeof(int));//ok sinvoice
            // In the 635 mode, xu_ly is a text column holding EVROTRO.GetTinhChat results.
            if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
            {
                dtDetail.Columns.Add("xu_ly");
            }
            // Partner 7 gets an integer xu_ly. Adding a second column with the same name throws
            // DuplicateNameException, so this branch and the 635 branch above must not both apply
            // to one configuration.
            if (EInfo.Partner == 7)
            {
                dtDetail.Columns.Add("xu_ly", typeof(int));
            }

            // PrepareData sets ma_loai to "90" only on lines whose source ma_loai is "90"; other
            // lines leave it empty.
            dtDetail.Columns.Add("ma_loai");
        }

        /// <summary>
        /// Đổ dữ liêu vào đối tượng dataset theo mẫu ở PrepateData và thư viện duoc cung cấp.
        /// Phải xử lý như mẫu huongdan_phathanh vì nó quy định thứ tự các cột
        /// </summary>
        /// <param name="ds"></param>
        public static void PrepareData(DataSet ds, string stt_rec, int st)
        {
            // Ds holds the filtered header and lines. It is passed to DataCustomize and
            // DataCustomize2 as their source and read by the M_ADD_PO_HDDT lines.
            DataSet Ds = new DataSet();
            TablePH = ds.Tables[0];
            TableCT = ds.Tables[1];

            // The row filters remain set on the source tables' default views after this call
            // returns.
            TablePH.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            TableCT.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            // ToTable copies only the visible rows into new tables that keep the source table
            // names. Later edits to TablePH and TableCT therefore do not reach ds.
            TablePH = TablePH.DefaultView.ToTable();
            TableCT = TableCT.DefaultView.ToTable();
            /// huy_hdddt dien giai bang ten khach="-" cho cac phieu xuat ban vận lý----------------------------------------
            if (EVROTRO.Type_HD.Equals("ISSUE"))
            {
                if (EVROTRO.M_MA_CT.Equals("PXV") || EVROTRO.M_MA_CT.Equals("PXE"))
                {
                    for (Int32 tt = 0; tt < TablePH.Rows.Count; tt++)
                    {
                        if (TablePH.Columns.Contains("ten_kh"))
                            TablePH.Rows[tt]["ten_kh"] = "-";
                        if (TablePH.Columns.Contains("ten_kh2"))
                            TablePH.Rows[tt]["ten_kh2"] = "-";
                    }
                    // Commits the "-" names so the rows read as unchanged in any later change
                    // tracking.
                    TablePH.AcceptChanges();
                }
            }
            /// ---------------------------------------------------------------------------------------------------------------
            if (EVROTRO.Type_HD.Equals("INVOICES"))
            {
                // For these voucher codes the buyer name shown is ten_kh_hddt when the header has
                // both columns; other codes keep ten_kh.
                string[] arr_inv_ten_kh_hddt = { "HDA", "HD1", "HDR", "HD3", "HD8", "HD4", "HDR", "PXF" };

                if (arr_inv_ten_kh_hddt.Any(x => x == EVROTRO.M_MA_CT))
                {
                    for (int jj = 0; jj < TablePH.Rows.Count; jj++)
                    {
                        if (TablePH.Columns.Contains("ten_kh"))
                            if (TablePH.Columns.Contains("ten_kh_hddt"))
                                TablePH.Rows[jj]["ten_kh"] = TablePH.Rows[jj]["ten_kh_hddt"];
                    }
                    TablePH.AcceptChanges();
                }
            }
            // ma_nt is filled from the header when the Master row is built. It is later passed,
            // with "VND" as the fallback for empty, to the amount-in-words module.
            string ma_nt = "";
            string ma_thue = String.Empty;
            // Highest per-line tax rate seen on multi-rate vouchers; it becomes Master thue_suat.
            // It starts at 0, so negative marker rates such as -1 never raise it.
            decimal thueSuatMax = 0;
            decimal thuemax = 0;
            // Starts at -1. Each line whose code matches one of the three no-tax codes overwrites
            // it with -1, -2 or -3, so the last such line decides the value.
            decimal t_thuefree = -1;
            // Per-rate tax buckets summed from each line's thue text. 8% and 10% both go into
            // t_thue8, while the _vnpt pair keeps them apart. Example: a "8" line with thue 80 and
            // a "10" line with thue 100 give t_thue8 180, t_thue8_vnpt 80 and t_thue10_vnpt 100.
            decimal t_thue0 = 0;
            decimal t_thue5 = 0;
            decimal t_thue35 = 0;
            decimal t_thue07 = 0;
            decimal t_thue8 = 0;
            decimal t_thue8_vnpt = 0;
            decimal t_thue10_vnpt = 0;
            // TablePH and TableCT come from ToTable and belong to no set yet. A table already in
            // another DataSet could not be added here.
            Ds.Tables.Clear();
            Ds.Tables.Add(TablePH);
            Ds.Tables.Add(TableCT);
            if (EInfo.Partner == 4)
            {
                TableOption = new DataTable("option");
                TableOption.Columns.Add("name");
                TableOption.Columns.Add("value");
                if (msbm != String.Empty)
                {
                    TableOption.Rows.Add(new object[] { "invoiceKey", msbm });
                }
                // Stores the header's ma_qs in EVROTRO.M_MA_QS. Requires a header row with a ma_qs
                // column.
                EVROTRO.M_MA_QS = TablePH.Rows[0]["ma_qs"].ToString().Trim();
                // GetQsEx returns an object array. Its element 0 is a bool that picks whether the
                // form ([2]) and serial ([3]) or the voucher book ([1]) is sent; the other option
                // rows are sent empty.
                object[] bmqs = FInvoice.GetQsEx(EVROTRO.M_MA_QS);
                if ((bool)(bmqs[0]))
                {
                    TableOption.Rows.Add(new object[] { "voucherBook", "" });
                    TableOption.Rows.Add(new object[] { "invoiceForm", (string)(bmqs[2]) });
                    TableOption.Rows.Add(new object[] { "invoiceSerial", (string)(bmqs[3]) });
                }
                else
                {
                    TableOption.Rows.Add(new object[] { "voucherBook", (string)(bmqs[1]) });
                    TableOption.Rows.Add(new object[] { "invoiceForm", "" });
                    TableOption.Rows.Add(new object[] { "invoiceSerial", "" });
                }
                // data must come from a fresh CreateStruct for this voucher. A set that still
                // holds an earlier "option" table rejects a second table with that name.
                data.Tables.Add(TableOption);
            }

            if (EVROTRO.Type_HD.Equals("INVOICES"))
            {
                // Requires ma_thue_i and thue_suati columns on the source lines for INVOICES
                // documents.
                foreach (DataRow row in TableCT.Rows)
                {
                    // Only lines where both the tax code and the rate are blank are changed; a
                    // line with either one filled keeps its values.
                    if (String.IsNullOrEmpty(row["ma_thue_i"].ToString().Trim()) && String.IsNullOrEmpty(row["thue_suati"].ToString().Trim()))
                    {
                        // && binds tighter than ||, so the test fails only for HD7 or PX7 under
                        // partner 4. Those lines keep an empty code and get rate -9. Every other
                        // blank line becomes code "KT" with rate -1.
                        if (EVROTRO.M_MA_CT != "HD7" && EVROTRO.M_MA_CT != "PX7" || EInfo.Partner != 4)
                        {
                            row["ma_thue_i"] = "KT";
                            row["thue_suati"] = -1;
                        }
                        else
                        {
                            row["thue_suati"] = -9;
                        }                            
                       
                    }
                }
                // Commits the defaults so the filled code and rate read as the lines' current
                // values.
                TableCT.AcceptChanges();
            }
            // Checked once because the ma_loai "90" tests inside the loop would throw on a missing
            // column.
            bool isMaLoai = TableCT.Columns.Contains("ma_loai");
            // With no lines, the whole block below is skipped: no detail rows, no discount or note
            // lines, and no M_ADD_PO_HDDT lines.
            Int32 nCtRow = TableCT.Rows.Count;
            if (nCtRow > 0)
            {
                Int32 i = 1;

                // Builds one detail row per source line in order. i counts from 1 and ends one
                // past the last line, which the partner 7 discount line reuses as its stt.
                for (int itr = 0; itr < nCtRow; itr++)
                {
                    // ma_loai "90" lines are changed in TableCT itself, so every later reader of
                    // the lines sees them. The amounts tien2 and tien_nt2 are negated and the tax
                    // is zeroed. Example: tien2 500 becomes -500 before the row's tien is read.
                    if (isMaLoai && TableCT.Rows[itr]["ma_loai"].ToString().Trim() == "90")
                    {
                        if (TableCT.Columns.Contains("tien2"))
                            TableCT.Rows[itr]["tien2"] = -EVROTRO.ParseDecimal(TableCT.Rows[itr]["tien2"], 0);
                        if (TableCT.Columns.Contains("tien_nt2"))
                            TableCT.Rows[itr]["tien_nt2"] = -EVROTRO.ParseDecimal(TableCT.Rows[itr]["tien_nt2"], 0);
                        if (TableCT.Columns.Contains("thue"))
                            TableCT.Rows[itr]["thue"] = 0;
                        if (TableCT.Columns.Contains("thue_nt"))
                            TableCT.Rows[itr]["thue_nt"] = 0;
                    }
                    // Tracks the highest rate and picks the header tax code from lines that reach
                    // it. A line only counts when its rate is at least the highest seen so far.
                    if (EVROTRO.IsNhieuts(EVROTRO.M_MA_CT))
                    {
                        // Parses the rate with 0 as the fallback, so a blank rate counts as 0 and
                        // still competes with a maximum of 0.
                        Decimal crttuesuat = EVROTRO.ParseDecimal(TableCT.Rows[itr]["thue_suati"], 0);
                        if (crttuesuat >= thueSuatMax)
                        {
                            thueSuatMax = crttuesuat;
                            // A blank line code sets "KT" only while no code has been chosen. HD7
                            // and PX7 under partner 4 are excluded by the same precedence rule
                            // used for the blank-line defaults above.
                            if (String.IsNullOrEmpty(TableCT.Rows[itr]["ma_thue_i"].ToString().Trim()) && String.IsNullOrEmpty(ma_thue))
                            {
                                if (EVROTRO.M_MA_CT != "HD7" && EVROTRO.M_MA_CT != "PX7" || EInfo.Partner != 4)
                                    ma_thue = "KT";
                            }
                            else
                            {
                                // "00" wins only while the chosen code does not parse to a
                                // positive number. A 0% line therefore cannot replace "05" or
                                // "10".
                                if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim() == "00")
                                {
                                    Decimal maTax = 0;
                                    Decimal.TryParse(ma_thue, out maTax);
                                    if (maTax > 0)
                                    {
                                    }
                                    else
                                        ma_thue = TableCT.Rows[itr]["ma_thue_i"].ToString().Trim();
                                }
                                else
                                {
                                    // Non-numeric codes such as "KT" parse to 0. Equal numbers
                                    // keep or refresh the code unless "00" is already held;
                                    // otherwise a positive code replaces the current one when it
                                    // is at least as large. Example: "05" at rate 5, then "10" at
                                    // rate 10, leaves ma_thue "10".
                                    Decimal ma_thue_itr = 0;
                                    Decimal.TryParse(TableCT.Rows[itr]["ma_thue_i"].ToString().Trim(), out ma_thue_itr);
                                    Decimal maTax = 0;
                                    Decimal.TryParse(ma_thue, out maTax);
                                    if (ma_thue_itr == maTax)
                                    {
                                        if (ma_thue != "00") ma_thue = TableCT.Rows[itr]["ma_thue_i"].ToString().Trim();
                                    }
                                    else
                                    {
                                        if (ma_thue_itr > 0)
                                        {
                                            if (ma_thue_itr >= maTax)
                                                ma_thue = TableCT.Rows[itr]["ma_thue_i"].ToString().Trim();
                                        }
                                    }
                                }
                            }
                            // thuemax gets the tax of the last line that reached the highest rate.
                            Decimal.TryParse(TableCT.Rows[itr]["thue"].ToString().Trim(), out thuemax);
                            // For HD4 the header ma_thue is overwritten with the code of each line
                            // that reaches the highest rate, so the last such line wins.
                            if (EVROTRO.M_MA_CT.Equals("HD4"))
                                TablePH.Rows[0]["ma_thue"] = TableCT.Rows[itr]["ma_thue_i"];
                        }
                    }
                    // The row is filled field by field below. Fields no branch touches stay
                    // DBNull.
                    DataRow newrow = dtDetail.NewRow();
                    // ma_vt is copied only when not blank; otherwise it stays DBNull.
                    if (TableCT.Columns.Contains("ma_vt"))
                    {
                        if (!String.IsNullOrEmpty(TableCT.Rows[itr]["ma_vt"].ToString().Trim()))
                            newrow["ma_vt"] = TableCT.Rows[itr]["ma_vt"].ToString().Trim();
                    }
                    if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                    {
                        newrow["xu_ly"] = EVROTRO.GetTinhChat("1");
                        // Reads stt_rec_hdb without a column check, so HD3 and HD4 sources in 635
                        // mode must carry it.
                        if ((EVROTRO.M_MA_CT == "HD3" || EVROTRO.M_MA_CT == "HD4") && String.IsNullOrEmpty(TableCT.Rows[itr]["stt_rec_hdb"].ToString().Trim()))
                            newrow["xu_ly"] = EVROTRO.GetTinhChat("3");
                    }
                    // Written only for multi-rate codes, matching the column test in CreateStruct.
                    // A line with a blank rate keeps DBNull here.
                    if (EVROTRO.IsNhieuts(EVROTRO.M_MA_CT))
                        if (TableCT.Columns.Contains("thue_suati"))
                        {
                            if (!String.IsNullOrEmpty(TableCT.Rows[itr]["thue_suati"].ToString().Trim()))
                            {
                                // The three no-tax codes map to the same -1, -2 and -3 markers
                                // used for t_thuefree and Master thue_suat. Any other code copies
                                // the rate text, which the decimal column parses.
                                if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KHONG_THUE))
                                    newrow["thue_suati"] = -1;
                                else
                                    if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KO_TINH_THUE))
                                    newrow["thue_suati"] = -2;
                                else
                                        if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_THUHO))
                                    newrow["thue_suati"] = -3;
                                else
                                    newrow["thue_suati"] = TableCT.Rows[itr]["thue_suati"].ToString().Trim();
                            }

                        }
                    // Every amount below follows the same currency rule. For partners 4, 1, 5, 3
                    // and 7, when the voucher currency differs from M_ma_nt0 and M_RELEASED_FC is
                    // "1", the _nt columns are read instead of the local ones. Example: local VND,
                    // voucher USD, released "1", partner 1 uses thue_nt; partner 2 or 6 always
                    // uses thue.
                    if (TableCT.Columns.Contains("thue"))
                    {
                        if (!String.IsNullOrEmpty(TableCT.Rows[itr]["thue"].ToString().Trim()))
                        {
                            #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy thuế là ngoại tệ dù release ra tiền việt
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                newrow["thue"] = TableCT.Rows[itr]["thue_nt"].ToString().Trim();
                            else
                            #endregion
                                newrow["thue"] = TableCT.Rows[itr]["thue"].ToString().Trim();
                        }

                        // In mode 0, a code "05" or a rate text of exactly "3.5" goes to t_thue5,
                        // and "10" or a rate text of "7" goes to the 10% pair. Rate text is
                        // compared as text, so "3.50" does not match.
                        if (EVROTRO.M_TACHGOP_3507 == 0)
                        {
                            if (TableCT.Columns.Contains("ma_thue_i"))
                            {
                                if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KHONG_THUE))
                                {
                                    t_thuefree = -1;
                                }
                                else
                                    if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KO_TINH_THUE))
                                {
                                    t_thuefree = -2;
                                }
                                else
                                        if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_THUHO))
                                {
                                    t_thuefree = -3;
                                }
                                else
                                            if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals("00"))
                                    t_thue0 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                else
                                                if ((TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals("05")) || (TableCT.Rows[itr]["thue_suati"].ToString().Trim().Equals("3.5")))
                                    t_thue5 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                else
                                                    if ((TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals("8")))
                                {
                                    // Buckets are only updated when the line has a thue column,
                                    // since this chain sits inside that column test.
                                    t_thue8 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                    t_thue8_vnpt += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                }
                                else
                                            if ((TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals("10")) || (TableCT.Rows[itr]["thue_suati"].ToString().Trim().Equals("7")))
                                {
                                    t_thue8 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                    t_thue10_vnpt += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                }
                            }
                        }
                        else
                        {
                            // In this mode, 3.5% and 7% lines are recognised by the M_THUE_TS_35
                            // and M_THUE_TS_07 codes and summed into their own buckets instead of
                            // the 5% and 10% ones.
                            if (TableCT.Columns.Contains("ma_thue_i"))
                            {
                                if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KHONG_THUE))
                                {
                                    t_thuefree = -1;
                                }
                                else
                                    if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KO_TINH_THUE))
                                {
                                    t_thuefree = -2;
                                }
                                else
                                        if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_THUHO))
                                {
                                    t_thuefree = -3;
                                }
                                else
                                            if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals("00"))
                                    t_thue0 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                else
                                                if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_TS_35))
                                    t_thue35 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                else
                                                    if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals("05"))
                                    t_thue5 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                else
                                                        if (TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_TS_07))
                                    t_thue07 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                else
                                                            if ((TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals("8")))
                                {
                                    t_thue8 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                    t_thue8_vnpt += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                }
                                else
                                                                if ((TableCT.Rows[itr]["ma_thue_i"].ToString().Trim().Equals("10")))
                                {
                                    t_thue8 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                    t_thue10_vnpt += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["thue"].ToString().Trim());
                                }
                            }
                        }
                    }
                    // HDR and HD4 take the item name from dien_giaii; every other code takes it
                    // from ten_vt. Both columns are read without a check.
                    if (EVROTRO.M_MA_CT.Equals("HDR") || EVROTRO.M_MA_CT.Equals("HD4"))
                        newrow["ten_vt"] = TableCT.Rows[itr]["dien_giaii"].ToString().Trim();
                    else
                        newrow["ten_vt"] = TableCT.Rows[itr]["ten_vt"].ToString().Trim();
                    // HD4 uses the branch below this one, which always reads gia2 and tien2 and
                    // never copies tl_ck or ck. Every other code comes through here with fallbacks
                    // to gia and tien.
                    if (!EVROTRO.M_MA_CT.Equals("HD4"))
                    {
                        newrow["dvt"] = TableCT.Rows[itr]["dvt"].ToString().Trim();
                        newrow["key"] = TableCT.Rows[itr]["stt_rec"].ToString().Trim();
                        newrow["stt_rec0"] = TableCT.Rows[itr]["stt_rec0"].ToString().Trim();
                        // Quantity defaults to 0 and is replaced only when the source text is not
                        // blank; so_luong_nhap is always 0.
                        newrow["so_luong"] = 0;
                        newrow["so_luong_nhap"] = 0;
                        // Parsedecimal is used here, while the HD4 branch uses TryParse with 0 as
                        // the fallback.
                        if (!String.IsNullOrEmpty(TableCT.Rows[itr]["so_luong"].ToString().Trim()))
                            newrow["so_luong"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["so_luong"].ToString().Trim());
                        newrow["gia"] = 0;
                        // gia2 is preferred when the column exists. gia is read only when it does
                        // not, and a blank source leaves the price at 0.
                        if (TableCT.Columns.Contains("gia2"))
                        {
                            if (!String.IsNullOrEmpty(TableCT.Rows[itr]["gia2"].ToString().Trim()))
                            {
                                #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                    newrow["gia"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["gia_nt2"].ToString().Trim());//HĐGTGT
                                else
                                #endregion
                                {
                                    Decimal gia2 = 0;
                                    // TryParse turns text that isn't a number into 0 instead of
                                    // throwing.
                                    Decimal.TryParse(TableCT.Rows[itr]["gia2"].ToString().Trim(), out gia2);
                                    newrow["gia"] = gia2;//Hóa đơn bán hàng
                                }
                            }
                        }
                        else
                        {
                            // Same currency rule as above, but reading gia and gia_nt.
                            if (!String.IsNullOrEmpty(TableCT.Rows[itr]["gia"].ToString().Trim()))
                            {
                                #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                    newrow["gia"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["gia_nt"].ToString().Trim());//HĐGTGT
                                else
                                #endregion
                                {
                                    Decimal v_gia = 0;
                                    Decimal.TryParse(TableCT.Rows[itr]["gia"].ToString().Trim(), out v_gia);
                                    newrow["gia"] = v_gia;//Hóa đơn bán hàng
                                }
                            }
                        }

                        // tien follows the same pattern: tien2 or tien_nt2 when tien2 exists,
                        // otherwise tien or tien_nt, and 0 when the chosen source is blank.
                        newrow["tien"] = 0;
                        if (TableCT.Columns.Contains("tien2"))
                        {
                            if (!String.IsNullOrEmpty(TableCT.Rows[itr]["tien2"].ToString().Trim()))
                            {
                                #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                    newrow["tien"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["tien_nt2"].ToString().Trim());
                                else
                                #endregion
                                {
                                    Decimal tien2 = 0;
                                    Decimal.TryParse(TableCT.Rows[itr]["tien2"].ToString().Trim(), out tien2);
                                    newrow["tien"] = tien2;
                                }
                            }
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(TableCT.Rows[itr]["tien"].ToString().Trim()))
                            {
                                #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                    newrow["tien"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["tien_nt"].ToString().Trim());
                                else
                                #endregion
                                {
                                    Decimal tien = 0;
                                    Decimal.TryParse(TableCT.Rows[itr]["tien"].ToString().Trim(), out tien);
                                    newrow["tien"] = tien;
                                }

                            }
                        }

                        // For ISSUE documents the price and amount set above are overwritten.
                        // M_ADD_GIA_PX "1" picks gia2/tien2 (or the _nt2 pair); any other value
                        // picks gia/tien (or the _nt pair). The columns tested for blanks are read
                        // without a column check.
                        if (EVROTRO.Type_HD.Equals("ISSUE"))//BEGIN IS ISSUE
                        {
                            #region cho về bỏ hết tại phiếu xuất
                            // GetSysVar's result is compared as text, so only exactly "1" selects
                            // the gia2 path.
                            if (!((JalroTra.StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX")).ToString().Equals("1")))
                            {
                                {
                                    #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                                    if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                    {
                                        if (!String.IsNullOrEmpty(TableCT.Rows[itr]["gia"].ToString().Trim()))
                                            newrow["gia"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["gia_nt"].ToString().Trim());//gia_nt
                                        if (!String.IsNullOrEmpty(TableCT.Rows[itr]["tien"].ToString().Trim()))
                                            newrow["tien"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["tien_nt"].ToString().Trim()); //tien_nt
                                    }
                                    #endregion
                                    else
                                    {
                                        if (!String.IsNullOrEmpty(TableCT.Rows[itr]["gia"].ToString().Trim()))
                                            newrow["gia"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["gia"].ToString().Trim()); //gia
                                        if (!String.IsNullOrEmpty(TableCT.Rows[itr]["tien"].ToString().Trim()))
                                            newrow["tien"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["tien"].ToString().Trim());//tien
                                    }

                                }

                            }
                            else
                            {
                                #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                {
                                    if (!String.IsNullOrEmpty(TableCT.Rows[itr]["gia2"].ToString().Trim()))
                                        newrow["gia"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["gia_nt2"].ToString().Trim());
                                    if (!String.IsNullOrEmpty(TableCT.Rows[itr]["tien2"].ToString().Trim()))
                                        newrow["tien"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["tien_nt2"].ToString().Trim());
                                }
                                else
                                #endregion
                                {
                                    if (!String.IsNullOrEmpty(TableCT.Rows[itr]["gia2"].ToString().Trim()))
                                        newrow["gia"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["gia2"].ToString().Trim());
                                    if (!String.IsNullOrEmpty(TableCT.Rows[itr]["tien2"].ToString().Trim()))
                                        newrow["tien"] = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[itr]["tien2"].ToString().Trim());
                                }

                            }
                            #endregion

                        }//END IS ISSUE
                        // tl_ck uses decimal.Parse, which throws on non-numeric text instead of
                        // falling back to 0.
                        newrow["tl_ck"] = 0;
                        if (TableCT.Columns.Contains("tl_ck"))
                        {
                            if (!String.IsNullOrEmpty(TableCT.Rows[itr]["tl_ck"].ToString().Trim()))
                                newrow["tl_ck"] = decimal.Parse(TableCT.Rows[itr]["tl_ck"].ToString().Trim());
                        }
                        // In the foreign-currency case ck is read from ck_nt only when that column
                        // exists; otherwise it stays 0.
                        newrow["ck"] = 0;
                        if (TableCT.Columns.Contains("ck"))
                        {
                            if (!String.IsNullOrEmpty(TableCT.Rows[itr]["ck"].ToString().Trim()))
                            {
                                decimal v_ck = 0;
                                #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                {
                                    if (TableCT.Columns.Contains("ck_nt"))
                                        Decimal.TryParse(TableCT.Rows[itr]["ck_nt"].ToString().Trim(), out v_ck);

                                }
                                else
                                #endregion
                                    Decimal.TryParse(TableCT.Rows[itr]["ck"].ToString().Trim(), out v_ck);
                                newrow["ck"] = v_ck;
                            }
                        }

                        // TableCT.Rows[itr]["km_ck"] = 0 : dong ; = 1 : hang ck ; = 2 : dong chietkhau ; = 3 : hang km chi phi ; = 4 : tang//HDA
                        newrow["km_ck"] = 0;
                        if (TableCT.Columns.Contains("km_ck"))
                        {
                            if (!String.IsNullOrEmpty(TableCT.Rows[itr]["km_ck"].ToString().Trim()))
                            {
                                newrow["km_ck"] = decimal.Parse(TableCT.Rows[itr]["km_ck"].ToString().Trim());
                                // In 635 mode, km_ck values 1 to 4 mark the line GetTinhChat("2"),
                                // replacing the "1" or "3" set earlier.
                                if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                                {
                                    string[] arr_km = new[] { "1", "2", "3", "4" };
                                    if ((arr_km).Any(x => x == TableCT.Rows[itr]["km_ck"].ToString().Trim()))
                                    {
                                        newrow["xu_ly"] = EVROTRO.GetTinhChat("2");
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // HD4 lines: dvt, key and stt_rec0 are read as for other codes. Quantity,
                        // price and amount use TryParse, and tl_ck and ck are left DBNull.
                        newrow["dvt"] = TableCT.Rows[itr]["dvt"].ToString().Trim();
                        newrow["key"] = TableCT.Rows[itr]["stt_rec"].ToString().Trim();
                        newrow["stt_rec0"] = TableCT.Rows[itr]["stt_rec0"].ToString().Trim();

                        // A blank or non-numeric quantity becomes 0.
                        Decimal so_luong = 0;
                        Decimal.TryParse(TableCT.Rows[itr]["so_luong"].ToString().Trim(), out so_luong);
                        newrow["so_luong"] = so_luong;
                        newrow["so_luong_nhap"] = 0;

                        // Price comes from gia_nt2 in the foreign-currency case, otherwise gia2,
                        // with 0 for a blank or bad value.
                        Decimal v_gia = 0;
                        #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                            Decimal.TryParse(TableCT.Rows[itr]["gia_nt2"].ToString().Trim(), out v_gia);//HĐGTGT
                        else
                        #endregion
                            Decimal.TryParse(TableCT.Rows[itr]["gia2"].ToString().Trim(), out v_gia);//Hóa đơn bán hàng
                        newrow["gia"] = v_gia;
                        // A blank tien2 gives 0 even in the foreign-currency case, because the
                        // test reads tien2 before tien_nt2 is considered.
                        if (!String.IsNullOrEmpty(TableCT.Rows[itr]["tien2"].ToString().Trim()))
                        {
                            Decimal v_tien = 0;
                            #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                             && EVROTRO.M_RELEASED_FC == "1")
                                Decimal.TryParse(TableCT.Rows[itr]["tien_nt2"].ToString().Trim(), out v_tien);//HĐGTGT
                            else
                            #endregion
                                Decimal.TryParse(TableCT.Rows[itr]["tien2"].ToString().Trim(), out v_tien);//Hóa đơn bán hàng
                            newrow["tien"] = v_tien;
                        }
                        else
                            newrow["tien"] = 0;
                        // km_ck handling matches the other branch; decimal.Parse throws on a
                        // non-numeric value.
                        newrow["km_ck"] = 0;
                        if (TableCT.Columns.Contains("km_ck"))
                        {
                            if (!String.IsNullOrEmpty(TableCT.Rows[itr]["km_ck"].ToString().Trim()))
                            {
                                if (!String.IsNullOrEmpty(TableCT.Rows[itr]["km_ck"].ToString().Trim()))
                                    newrow["km_ck"] = decimal.Parse(TableCT.Rows[itr]["km_ck"].ToString().Trim());
                                if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                                {
                                    string[] arr_km = new[] { "1", "2", "3", "4" };
                                    if ((arr_km).Any(x => x == TableCT.Rows[itr]["km_ck"].ToString().Trim()))
                                    {
                                        newrow["xu_ly"] = EVROTRO.GetTinhChat("2");
                                    }
                                }
                            }

                        }
                    }
                    // tang_giam: HD3 and HD4 give false, HD8 and HDR give true. HD7 and PX7 follow
                    // the header flags. Any other code leaves it DBNull.
                    switch (EVROTRO.M_MA_CT)
                    {
                        case "HD3":
                        case "HD4":
                            newrow["tang_giam"] = false;
                            break;
                        case "HD8":
                        case "HDR":
                            newrow["tang_giam"] = true;
                            break;
                        case "HD7":
                        case "PX7":
                            // Both flag columns must exist, otherwise tang_giam stays DBNull. Only
                            // is_dc_tang "1" gives true; is_dc_giam "1" and the no-flag case both
                            // give false.
                            if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                            {
                                if (TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                    newrow["tang_giam"] = true;
                                else
                                    if (TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                {
                                    newrow["tang_giam"] = false;
                                }
                                else
                                    newrow["tang_giam"] = false;
                            }
                            break;
                    }
                    // In 635 mode, HD7 and PX7 lines default to "4", a money-only adjustment. Any
                    // non-zero quantity, price, amount or tax switches them to "1", goods or
                    // service. Blank values parse to 0, so a text-only line stays "4".
                    if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                    {
                        if (EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7"))
                        {
                            newrow["xu_ly"] = EVROTRO.GetTinhChat("4");// dieu chinh tăng giảm tiền
                            Decimal so_luong = 0;
                            Decimal v_gia = 0;
                            Decimal v_tien = 0;
                            Decimal thue = 0;
                            Decimal.TryParse(newrow["so_luong"].ToString(), out so_luong);
                            Decimal.TryParse(newrow["gia"].ToString(), out v_gia);
                            Decimal.TryParse(newrow["tien"].ToString(), out v_tien);
                            Decimal.TryParse(newrow["thue"].ToString(), out thue);
                            // Example: a line with tien 200 and everything else blank becomes
                            // GetTinhChat("1").
                            if (so_luong != 0 || v_gia != 0 || v_tien != 0 || thue != 0)
                                newrow["xu_ly"] = EVROTRO.GetTinhChat("1");// hang hoa dich vu
                        }
                    }
                    // stt is set after the earlier steps so every appended item line is numbered
                    // consecutively from 1.
                    newrow["stt"] = i;
                    // Decrease adjustments (st 3, partners 4, 1 and 5, M_TT_AD_HDDT "2") are sent
                    // with negative line amounts. is_dc_giam is read without a column check for
                    // HD7 and PX7.
                    if (st == 3)
                    {
                        if (EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5/*sinvoice*/)
                        {
                            // HD3 and HD4, and HD7 or PX7 with is_dc_giam "1", negate gia, tien,
                            // thue and ck. Example: tien 1000 becomes -1000. Blank values parse to
                            // 0 and come back as 0, not blank.
                            if (EVROTRO.M_TT_AD_HDDT.Equals("2"))
                            {
                                //HD3, HD4 : la phan huy giảm nên doi chiều số tiền (tang_giam = false)
                                //HD7, PX7 : xet xem neu  is_dc_giam = 1 thì doi chiều số tiền (tang_giam = false)
                                if (EVROTRO.M_MA_CT == "HD3" || EVROTRO.M_MA_CT == "HD4" || ((EVROTRO.M_MA_CT == "HD7" || EVROTRO.M_MA_CT.Equals("PX7"))
                                    && TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1"))
                                {
                                    Decimal v_gia = 0;
                                    Decimal.TryParse(newrow["gia"].ToString().Trim(), out v_gia);
                                    newrow["gia"] = -v_gia;

                                    Decimal v_tien = 0;
                                    Decimal.TryParse(newrow["tien"].ToString().Trim(), out v_tien);
                                    newrow["tien"] = -v_tien;

                                    Decimal v_thue = 0;
                                    Decimal.TryParse(newrow["thue"].ToString().Trim(), out v_thue);
                                    newrow["thue"] = -v_thue;

                                    Decimal v_ck = 0;
                                    Decimal.TryParse(newrow["ck"].ToString().Trim(), out v_ck);
                                    newrow["ck"] = -v_ck;
                                }
                            }
                        }
                    }
                    //Thành tiền dòng = tiền - chiết khấu + thuế
                    if (EInfo.Partner == 5 || EInfo.Partner == 1)
                    {
                        // Runs after the sign flip, so a decrease line's total is also negative.
                        // Example: tien 1000, ck 100, thue 90 gives 990. Other partners leave t_tt
                        // DBNull.
                        Decimal tien = 0;
                        Decimal v_thue = 0;
                        Decimal v_ck = 0;
                        Decimal t_tt = 0;
                        Decimal.TryParse(newrow["tien"].ToString(), out tien);
                        Decimal.TryParse(newrow["thue"].ToString(), out v_thue);
                        Decimal.TryParse(newrow["ck"].ToString(), out v_ck);
                        t_tt = tien - v_ck + v_thue;
                        newrow["t_tt"] = t_tt;
                    }
                    // Marks the row so later EVROTRO steps such as DieuChinhLoai90 can find
                    // ma_loai "90" lines.
                    if (isMaLoai && TableCT.Rows[itr]["ma_loai"].ToString().Trim() == "90")
                        newrow["ma_loai"] = "90";
                    dtDetail.Rows.Add(newrow);
                    // i ends one past the number of source lines, which the partner 7 discount
                    // line uses as its stt.
                    i++;
                }
                // The whole-voucher discount line needs a non-blank header t_ck. It is added only
                // when the option test below passes and either total is non-zero.
                if (!(EInfo.Partner == 2)) //Lạc Việt KHÔNG đẩy lên TH chiết khấu Toàn hóa đơn nữa mà đẩy vào TH chiết khấu theo từng mặt hàng.
                    if (TablePH.Columns.Contains("t_ck"))
                        if (!String.IsNullOrEmpty(TablePH.Rows[0]["t_ck"].ToString().Trim()))
                        {
                            // t_ck uses Parsedecimal and t_ck_nt uses TryParse. For HDA with
                            // M_TEMP_SUM_KM "1", both are replaced by their kem_km columns when
                            // present.
                            Decimal t_ck = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_ck"].ToString().Trim());
                            Decimal v_t_ck = 0;
                            if (TablePH.Columns.Contains("t_ck_nt"))
                            {
                                if (!String.IsNullOrEmpty(TablePH.Rows[0]["t_ck_nt"].ToString().Trim()))
                                    Decimal.TryParse(TablePH.Rows[0]["t_ck_nt"].ToString().Trim(), out v_t_ck);
                            }
                            if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_ck_kem_km"))
                                Decimal.TryParse(TablePH.Rows[0]["t_ck_kem_km"].ToString().Trim(), out t_ck);
                            if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_ck_kem_km_nt"))
                                Decimal.TryParse(TablePH.Rows[0]["t_ck_kem_km_nt"].ToString().Trim(), out v_t_ck);
                            // Added when M_THEM_CK_HDDT is "1", when M_MUTI_TAX_HDDT "0" pairs
                            // with M_THEM_CK_HDDT "2", or always for partner 7.
                            if (EVROTRO.M_THEM_CK_HDDT == "1" || (EVROTRO.M_MUTI_TAX_HDDT == "0" && EVROTRO.M_THEM_CK_HDDT == "2") || EInfo.Partner == 7)//HDR: SALE V4.5 
                            {
                                if (t_ck != 0 || v_t_ck != 0)
                                {
                                    DataRow newrow = dtDetail.NewRow();
                                    // With M_TEN_CK "1" and a non-blank gc_thue, that note becomes
                                    // the discount line's name; otherwise the fixed text is used.
                                    if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && TablePH.Rows[0]["gc_thue"].ToString().Trim() != "")
                                        newrow["ten_vt"] = TablePH.Rows[0]["gc_thue"].ToString().Trim();
                                    else
                                        newrow["ten_vt"] = "Chiết khấu";

                                    // TableCT comes from ToTable, so its default view has no
                                    // filter and row 0 is the first line of this voucher. The
                                    // block only runs when there is at least one line.
                                    newrow["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();
                                    #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt là ngoại tệ dù release ra tiền việt
                                    if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                    {
                                        newrow["tien"] = v_t_ck;
                                        newrow["ck"] = v_t_ck;
                                    }
                                    else
                                    #endregion
                                    {
                                        newrow["tien"] = t_ck;
                                        newrow["ck"] = t_ck;
                                    }

                                    // Partner 7 numbers the discount line after the items, with
                                    // tax 0, xu_ly 3 and tang_giam false. Example: three item
                                    // lines leave i at 4, so this line gets stt 4. This is why
                                    // partner 7's Master t_ck is forced to 0 further down.
                                    if (EInfo.Partner == 7)
                                    {
                                        if (dtDetail.Columns.Contains("stt"))
                                        {
                                            newrow["stt"] = i;
                                        }
                                        newrow["thue"] = 0;
                                        newrow["xu_ly"] = 3;
                                        newrow["tang_giam"] = false;
                                    }
                                    // In 635 mode the line is "3" (an added discount line) when
                                    // M_MUTI_TAX_HDDT "0" pairs with M_THEM_CK_HDDT "2", and "4"
                                    // otherwise.
                                    if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                                    {
                                        if (EVROTRO.M_MUTI_TAX_HDDT == "0" && EVROTRO.M_THEM_CK_HDDT == "2")
                                            newrow["xu_ly"] = EVROTRO.GetTinhChat("3");// day them dong chiet khau
                                        else
                                            newrow["xu_ly"] = EVROTRO.GetTinhChat("4");// dieu chinh tăng giảm tiền
                                    }
                                    // Partner 4 negates the discount line for decrease vouchers
                                    // under M_TT_AD_HDDT "2". Unlike the item lines, this test
                                    // does not check st.
                                    if (EInfo.Partner == 4)
                                    {

                                        //HD3, HD4 : la phan huy giảm nên doi chiều số tiền (tang_giam = false)
                                        //HD7, PX7 : xet xem neu  is_dc_giam = 1 thì doi chiều số tiền (tang_giam = false)
                                        if (EVROTRO.M_TT_AD_HDDT.Equals("2"))
                                        {
                                            if (EVROTRO.M_MA_CT == "HD3" || EVROTRO.M_MA_CT == "HD4" || ((EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7"))
                                                && TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1"))
                                            {
                                                Decimal valueconvert = 0;
                                                Decimal.TryParse(newrow["tien"].ToString().Trim(), out valueconvert);
                                                newrow["tien"] = -valueconvert;

                                                Decimal valueconvert_ck = 0;
                                                Decimal.TryParse(newrow["ck"].ToString().Trim(), out valueconvert_ck);
                                                newrow["ck"] = -valueconvert_ck;
                                            }
                                        }
                                    }

                                    dtDetail.Rows.Add(newrow);

                                }
                            }
                        }
                #region dành riêng cho sinvoice thêm spnr
                // With xu_ly_hddt "1", partner 4 appends a text line from gc_dc_hddt. Its stt_rec0
                // comes after the highest source value. A value of "2" is instead written into the
                // Master further down.
                if (EInfo.Partner.Equals(4))//sinvoice
                {
                    if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))//gc_dc_hddt là dòng thêm mới, xu_ly_hddt: 1 là thêm sản phẩm mới, 2 là metadata
                    {
                        if (TablePH.Rows[0]["xu_ly_hddt"].ToString().Trim().Equals("1"))
                            if (!String.IsNullOrEmpty(TablePH.Rows[0]["gc_dc_hddt"].ToString().Trim()))
                            {
                                // Max over the objects compares the stt_rec0 values as strings.
                                // Example: "0001", "0002" and "0010" give "0010", then 11, and
                                // then "0011" after padding. Text that isn't a number gives
                                // "0001".
                                var sttRec0 = TableCT.Select().Max(x => x["stt_rec0"]).ToString().Trim();
                                Int32 I = 0;
                                Int32.TryParse(sttRec0, out I);
                                I++;
                                sttRec0 = I.ToString().PadLeft(4, '0');
                                DataRow newrow = dtDetail.NewRow();
                                newrow["stt_rec0"] = sttRec0;
                                newrow["ten_vt"] = TablePH.Rows[0]["gc_dc_hddt"].ToString().Trim();//;
                                newrow["key"] = TablePH.Rows[0]["stt_rec"].ToString().Trim(); ;
                                if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                                {
                                    newrow["xu_ly"] = EVROTRO.GetTinhChat("4");// dieu chinh tăng giảm tiền
                                    newrow["thue"] = 0;
                                    newrow["ck"] = 0;
                                    newrow["tien"] = 0;
                                    if (dtDetail.Columns.Contains("thue_suati")) newrow["thue_suati"] = 0;
                                }
                                dtDetail.Rows.Add(newrow);
                            }
                    }
                }
                #endregion
                // M_ADD_PO_HDDT lists entries separated by ';'. Each entry looks like
                // "x=SRC:column": SRC "PH" copies a header column, and any other SRC takes the
                // highest value of a line column. Every entry needs '=' and ':', so a trailing ';'
                // leaves an empty entry whose split index throws.
                string spnr = ((JalroTra.StartupBase.SysObj.GetOption("M_ADD_PO_HDDT")).ToString().Trim());
                if (!String.IsNullOrEmpty(spnr))
                {
                    // Partner 6 gets no option-driven lines.
                    if (EInfo.Partner != 6)
                    {
                        string[] formatschar = spnr.Split(';');
                        foreach (string rowchar in formatschar)
                        {
                            var checkchar = rowchar.Split('=')[0];
                            var ho_wP = rowchar.Split('=')[1];
                            // Only the text after '=' matters; the part before it is read but not
                            // used.
                            bool isP = ho_wP.Split(':')[0].Equals("PH");
                            var rowname = rowchar.Split('=')[1];
                            var colName = rowname.Split(':')[1];
                            if (isP)
                            {
                                // Ds.Tables[0] is TablePH, so the value comes from this voucher's
                                // header. A blank value adds no line.
                                var valueInHoWer = Ds.Tables[0].Rows[0][colName].ToString();
                                DataRow newrow = dtDetail.NewRow();
                                newrow["ten_vt"] = valueInHoWer;
                                // These lines carry the voucher key but no stt.
                                newrow["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();
                                if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                                {
                                    newrow["xu_ly"] = EVROTRO.GetTinhChat("4");// text cot vo sql
                                    newrow["thue"] = 0;
                                    newrow["tien"] = 0;
                                    newrow["ck"] = 0;
                                    if (dtDetail.Columns.Contains("thue_suati")) newrow["thue_suati"] = 0;
                                }
                                if (!String.IsNullOrEmpty(valueInHoWer))
                                    dtDetail.Rows.Add(newrow);
                            }
                            else
                            {
                                // The highest value is computed on the server. SELECT INTO with
                                // WHERE 1 = 0 creates a temporary table with ph81's dien_giai
                                // column and no rows. Each line's value is inserted as a
                                // parameter, and MAX is then taken under that column's type and
                                // collation.
                                SqlCommand cmd = new SqlCommand();
                                string Query = "SELECT dien_giai INTO #TmpMax FROM ph81 WHERE 1 = 0;";
                                int paramIndex = 0;
                                // If the lines lack the column, nothing is inserted and MAX
                                // returns one row holding NULL, which becomes an empty string and
                                // adds no line.
                                foreach (DataRow _row in Ds.Tables[1].Rows)
                                {
                                    if (Ds.Tables[1].Columns.Contains(colName))
                                    {
                                        Query += string.Format("INSERT INTO #TmpMax VALUES(@p{0});", paramIndex);
                                        cmd.Parameters.AddWithValue("@p" + paramIndex, _row[colName].ToString());
                                        paramIndex++;
                                    }
                                }
                                // SELECT INTO and INSERT return no result sets, so the MAX result
                                // is the first table Fill produces.
                                Query += "SELECT MAX(dien_giai) FROM #TmpMax;DROP TABLE #TmpMax";
                                cmd.CommandText = Query;

                                // Uses the application's default connection string and opens a
                                // connection only for this lookup.
                                String strConnHo_w = JalroTra.StartupBase.SysObj.DEFAULT_CONNECTION_STRING;

                                SqlConnection conn = new SqlConnection(strConnHo_w);

                                conn.Open();
                                cmd.Connection = conn;
                                SqlDataAdapter da = new SqlDataAdapter(cmd);
                                DataSet dt = new DataSet();
                                da.Fill(dt);
                                conn.Close();
                                if (dt.Tables[0].Rows.Count > 0)
                                {
                                    var valueInHoWer = dt.Tables[0].Rows[0][0].ToString();
                                    DataRow newrow = dtDetail.NewRow();
                                    newrow["ten_vt"] = valueInHoWer;
                                    newrow["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();
                                    if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                                    {
                                        newrow["xu_ly"] = EVROTRO.GetTinhChat("4");// text cot vo sql
                                        newrow["thue"] = 0;
                                        newrow["tien"] = 0;
                                        newrow["ck"] = 0;
                                        if (dtDetail.Columns.Contains("thue_suati")) newrow["thue_suati"] = 0;
                                    }
                                    if (!String.IsNullOrEmpty(valueInHoWer))
                                        dtDetail.Rows.Add(newrow);
                                }
                            }
                        }
                    }
                }
            }
            // Without a header row, no Master row is added. DataCustomize then fails when it
            // writes Master row 0.
            if (TablePH.Rows.Count > 0)
            {
                DataRow newrow = dtMaster.NewRow();
                // The voucher currency as stored, before the local-currency substitution made for
                // the Master ma_nt below.
                ma_nt = TablePH.Rows[0]["ma_nt"].ToString().Trim();
                newrow["key"] = TablePH.Rows[0]["stt_rec"].ToString().Trim();
                newrow["stt_rec"] = TablePH.Rows[0]["stt_rec"].ToString().Trim();
                // PXV and PXE issue documents send "-" as the customer code and name, matching the
                // "-" names set on TablePH earlier.
                if (EVROTRO.Type_HD.Equals("ISSUE"))
                {
                    if (EVROTRO.M_MA_CT.Equals("PXV") || EVROTRO.M_MA_CT.Equals("PXE"))
                    {
                        newrow["ma_kh"] = "-";
                    }
                    else
                        newrow["ma_kh"] = TablePH.Rows[0]["ma_kh"].ToString().Trim();
                }
                else
                    newrow["ma_kh"] = TablePH.Rows[0]["ma_kh"].ToString().Trim();//HĐGTGT

                newrow["ong_ba"] = TablePH.Rows[0]["ong_ba"].ToString().Trim();

                // Boolean.Parse accepts only "True" or "False", in any case, and throws on values
                // such as "1" or blank. When true, ong_ba gets the fixed text; ma_so_thue and
                // dia_chi are also blanked, and the buyer's e-mail is left out of e_mail.
                if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                    newrow["ong_ba"] = "Người mua không lấy phiếu xuất";

                // HD7 and PX7 take the name from ten_kh_dc, and likewise ma_so_thue_dc and
                // dia_chi_dc below. These columns are read without a check for those codes.
                if (EVROTRO.Type_HD.Equals("ISSUE"))
                {
                    if (EVROTRO.M_MA_CT.Equals("PXV") || EVROTRO.M_MA_CT.Equals("PXE"))
                    {
                        newrow["ten_kh"] = "-";
                    }
                    else
                        newrow["ten_kh"] = (EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7")) ? TablePH.Rows[0]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[0]["ten_kh"].ToString().Trim();
                }
                else
                    newrow["ten_kh"] = (EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7")) ? TablePH.Rows[0]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[0]["ten_kh"].ToString().Trim();

                if (TablePH.Columns.Contains("ten_kh_thue"))
                {
                    newrow["ten_kh_thue"] = TablePH.Rows[0]["ten_kh_thue"].ToString().Trim();
                }
                else
                    newrow["ten_kh_thue"] = string.Empty;
                // All thirteen order fields are read without column checks.
                if (EVROTRO.Type_HD.Equals("ISSUE"))
                {
                    newrow["so_lenhdd"] = TablePH.Rows[0]["so_lenhdd"].ToString().Trim();

                    if (String.IsNullOrEmpty(TablePH.Rows[0]["ngay_lenhdd"].ToString().Trim()))
                        newrow["ngay_lenhdd"] = string.Empty;
                    else
                    {
                        // Partner 6 gets year-month-day with dashes; all others get
                        // day/month/year. The '/' in a custom format is the culture's date
                        // separator, so Replace forces the wanted character whatever the culture
                        // uses.
                        if (!(EInfo.Partner == 6))//viettel NN only
                            newrow["ngay_lenhdd"] = DateTime.Parse(TablePH.Rows[0]["ngay_lenhdd"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                        else
                            newrow["ngay_lenhdd"] = DateTime.Parse(TablePH.Rows[0]["ngay_lenhdd"].ToString().Trim()).ToString("yyyy/MM/dd").Replace('/', '-');
                    }

                    newrow["cua_lenhdd"] = TablePH.Rows[0]["cua_lenhdd"].ToString().Trim();
                    newrow["viec_lenhdd"] = TablePH.Rows[0]["viec_lenhdd"].ToString().Trim();
                    newrow["mst_lenhdd"] = TablePH.Rows[0]["mst_lenhdd"].ToString().Trim();
                    newrow["nvc_lenhdd"] = TablePH.Rows[0]["nvc_lenhdd"].ToString().Trim();
                    newrow["hd_lenhdd"] = TablePH.Rows[0]["hd_lenhdd"].ToString().Trim();
                    newrow["phuong_tien_lenhdd"] = TablePH.Rows[0]["phuong_tien_lenhdd"].ToString().Trim();
                    newrow["tenkho_x_lenhdd"] = TablePH.Rows[0]["tenkho_x_lenhdd"].ToString().Trim();
                    newrow["tenkho_n_lenhdd"] = TablePH.Rows[0]["tenkho_n_lenhdd"].ToString().Trim();
                    newrow["dc_kho_x_lenhdd"] = TablePH.Rows[0]["dc_kho_x_lenhdd"].ToString().Trim();
                    newrow["dc_kho_n_lenhdd"] = TablePH.Rows[0]["dc_kho_n_lenhdd"].ToString().Trim();
                    newrow["tennguoi_n_lenhdd"] = TablePH.Rows[0]["tennguoi_n_lenhdd"].ToString().Trim();
                }
                // Written only when both tables have the column, which covers the narrower
                // CreateStruct condition.
                if (dtMaster.Columns.Contains("reason") && TablePH.Columns.Contains("reason"))
                    newrow["reason"] = TablePH.Rows[0]["reason"].ToString().Trim();

                // With xu_ly_hddt "2", gc_dc_hddt is sent as "2", a fixed separator character and
                // the untrimmed note. The "1" case instead becomes a detail line for partner 4.
                if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                {
                    if (TablePH.Rows[0]["xu_ly_hddt"].ToString().Trim().Equals("2"))//2 = metadata
                    {
                        newrow["gc_dc_hddt"] = String.Format("2{0}{1}", Convert.ToChar(0x00FF),TablePH.Rows[0]["gc_dc_hddt"].ToString());
                    }
                }

                if (TablePH.Columns.Contains("ma_hddt"))
                {
                    newrow["ma_hddt"] = TablePH.Rows[0]["ma_hddt"].ToString().Trim();
                }

                #region dành riêng cho sinvoice
                // Partner 5 fills the reference columns that CreateStruct adds only for st 3 and
                // 4.
                if (EInfo.Partner == 5)//sinvocie
                {
                    if (st == 3)// 22 sinvoice
                    {
                        if (EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7"))
                        {
                            // The reference date written is today at midnight, not a value from
                            // the source. The column tests only decide whether it is written.
                            if (TablePH.Columns.Contains("ngay_ct_dc"))
                                newrow["ngay_ct_dc"] = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));
                            if (TablePH.Columns.Contains("so_ct_dc"))
                                newrow["so_ct_dc"] = TablePH.Rows[0]["so_ct_dc"];
                        }
                        else if (EVROTRO.M_MA_CT.Equals("HD3") || EVROTRO.M_MA_CT.Equals("HD4")
                            | EVROTRO.M_MA_CT.Equals("HD8") | EVROTRO.M_MA_CT.Equals("HDR"))
                        {
                            if (TableCT.Columns.Contains("ngay_hdb"))
                                newrow["ngay_ct_dc"] = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));
                            if (TableCT.Columns.Contains("so_hdb"))
                                newrow["so_ct_dc"] = TableCT.Rows[0]["so_hdb"];
                        }
                        if (TablePH.Columns.Contains("stt_rec_hdb"))
                        {
                            string stt_rec_hdb = TablePH.Rows[0]["stt_rec_hdb"].ToString().Trim();//hdr+hda+hd1
                            if ((EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7")) && TablePH.Columns.Contains("stt_rec_dc"))
                                stt_rec_hdb = TablePH.Rows[0]["stt_rec_dc"].ToString().Trim();
                            if (EVROTRO.M_MA_CT.Equals("HD4") || EVROTRO.M_MA_CT.Equals("HDR"))//hdr hd4
                                stt_rec_hdb = TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();//sttrec của hda hd3
                            newrow["id_ct_dc"] = EVROTRO.GetIdInvoice(stt_rec_hdb);
                        }
                        // A blank adjustment note is sent as "-".
                        if (TablePH.Columns.Contains("ghi_chu_dc"))
                            newrow["ghi_chu_dc"] = TablePH.Rows[0]["ghi_chu_dc"].ToString().Equals("") ? "-" : TablePH.Rows[0]["ghi_chu_dc"];
                    }
                    // Replacement vouchers take the reference date, number and id from the _tt0
                    // header columns, with a fixed "-" note.
                    if (st == 4)// 04  sinvoice
                    {
                        if (TablePH.Columns.Contains("ngay_ct_tt0"))
                            newrow["ngay_ct_dc"] = TablePH.Rows[0]["ngay_ct_tt0"];
                        if (TablePH.Columns.Contains("so_ct_tt0"))
                            newrow["so_ct_dc"] = TablePH.Rows[0]["so_ct_tt0"];
                        if (TablePH.Columns.Contains("stt_rec_tt0"))
                        {
                            newrow["id_ct_dc"] = EVROTRO.GetIdInvoice(TablePH.Rows[0]["stt_rec_tt0"].ToString().Trim());
                        }
                        newrow["ghi_chu_dc"] = "-";
                    }
                }
                #endregion

                #region dành riêng cho sinvoice
                // Partner 7 writes reference dates as year-month-day. PrepareDataSInvoice parses
                // ngay_ct_dc with ParseExact in exactly that format, so both must change together,
                // and a blank date there throws.
                if (EInfo.Partner == 7)//sinvocie
                {
                    if (st == 3)// 22 sinvoice  có 2 cách lọ
                    {
                        if (EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7"))
                        {
                            if (TablePH.Columns.Contains("ngay_ct_dc"))
                                newrow["ngay_ct_dc"] = DateTime.Parse(TablePH.Rows[0]["ngay_ct_dc"].ToString().Trim()).ToString("yyyy-MM-dd");
                            if (TablePH.Columns.Contains("so_ct_dc"))
                                newrow["so_ct_dc"] = TablePH.Rows[0]["so_ct_dc"].ToString().Trim();

                        }
                        else if (EVROTRO.M_MA_CT.Equals("HD3") || EVROTRO.M_MA_CT.Equals("HD4")
                            | EVROTRO.M_MA_CT.Equals("HD8") | EVROTRO.M_MA_CT.Equals("HDR"))
                        {
                            if (TableCT.Columns.Contains("ngay_hdb"))
                            {
                                newrow["ngay_ct_dc"] = DateTime.Parse(TableCT.Rows[0]["ngay_hdb"].ToString().Trim()).ToString("yyyy-MM-dd");
                            }
                            if (TableCT.Columns.Contains("so_hdb"))
                                newrow["so_ct_dc"] = TableCT.Rows[0]["so_hdb"].ToString().Trim();

                        }
                        if (TablePH.Columns.Contains("ghi_chu_dc"))
                            newrow["ghi_chu_dc"] = TablePH.Rows[0]["ghi_chu_dc"].ToString().Equals("") ? "-" : TablePH.Rows[0]["ghi_chu_dc"];

                        // ngay_hddt00 is a compact creation timestamp for adjustment and
                        // replacement vouchers.
                        newrow["ngay_hddt00"] = DateTime.Now.ToString("yyyyMMddHHmmss");
                    }
                    if (st == 4)// 04 thay the
                    {
                        if (TablePH.Columns.Contains("ngay_ct_tt0"))
                            newrow["ngay_ct_dc"] = DateTime.Parse(TablePH.Rows[0]["ngay_ct_tt0"].ToString().Trim()).ToString("yyyy-MM-dd");
                        if (TablePH.Columns.Contains("so_ct_tt0"))
                            newrow["so_ct_dc"] = TablePH.Rows[0]["so_ct_tt0"].ToString().Trim();

                        newrow["ghi_chu_dc"] = "-";
                        newrow["ngay_hddt00"] = DateTime.Now.ToString("yyyyMMddHHmmss");
                    }
                }
                #endregion
                // Optional header fields are copied only when the source has the column; missing
                // ones stay DBNull.
                if (TablePH.Columns.Contains("tk_nh"))
                    newrow["tk_nh"] = TablePH.Rows[0]["tk_nh"].ToString().Trim(); //truong tk nha hang
                // Day/month/year with slashes forced. Partner 7 overwrites this further down with
                // its own format.
                if (TablePH.Columns.Contains("ngay_ct"))
                    newrow["ngay_hd"] = DateTime.Parse(TablePH.Rows[0]["ngay_ct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                // A DBNull ngay_lct leaves the Master value blank instead of failing to parse.
                if (TablePH.Columns.Contains("ngay_lct"))
                    if (TablePH.Rows[0]["ngay_lct"] != System.DBNull.Value)
                        newrow["ngay_lct"] = DateTime.Parse(TablePH.Rows[0]["ngay_lct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                // For HD7 and PX7 the tax number comes from ma_so_thue_dc, and it is blanked when
                // the buyer takes no printed copy.
                if (TablePH.Columns.Contains("ma_so_thue"))
                {
                    newrow["ma_so_thue"] = (EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7")) ? TablePH.Rows[0]["ma_so_thue_dc"].ToString().Trim() : TablePH.Rows[0]["ma_so_thue"].ToString().Trim();
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                        newrow["ma_so_thue"] = "";
                }
                if (TablePH.Columns.Contains("dia_chi"))
                {
                    newrow["dia_chi"] = (EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7")) ? TablePH.Rows[0]["dia_chi_dc"].ToString().Trim() : TablePH.Rows[0]["dia_chi"].ToString().Trim();
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                        newrow["dia_chi"] = "";
                }

                if (TablePH.Columns.Contains("dien_thoai"))
                    newrow["dien_thoai"] = TablePH.Rows[0]["dien_thoai"].ToString().Trim();
                if (TablePH.Columns.Contains("ten_nh"))
                    newrow["ten_nh"] = TablePH.Rows[0]["ten_nh"].ToString().Trim();
                if (TablePH.Columns.Contains("loai_kh"))
                    newrow["loai_kh"] = TablePH.Rows[0]["loai_kh"].ToString().Trim();
                // e_mail merges the M_EMAIL_RELEASED addresses with the buyer's. The option is
                // re-read for each voucher and its ';' separators become ','.
                if (TablePH.Columns.Contains("e_mail"))
                {
                    EVROTRO.M_EMAIL_RELEASED = (JalroTra.StartupBase.SysObj.GetOption("M_EMAIL_RELEASED")).ToString().Trim();
                    var email_default = EVROTRO.M_EMAIL_RELEASED;
                    email_default = email_default.Replace(";", ",").Trim();
                    // The buyer address is added only when isrecieve_mail_hddt parses as false. A
                    // ',' is inserted unless the default already ends with one or the buyer value
                    // starts with one. An empty default has LastIndexOf -1, equal to Length-1, so
                    // no comma is added.
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt") && !Boolean.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                    {
                        var email0 = TablePH.Rows[0]["e_mail"].ToString().Trim();
                        if (email_default.LastIndexOf(",") != (email_default.Length - 1)
                            && email0.IndexOf(",") != 0) email_default += ",";
                        email_default += email0;
                    }
                    // Drops a leading comma, then a trailing one. Example: defaults "A;B" and
                    // buyer "C" give "A,B,C"; an empty default and buyer "C" give "C".
                    if (email_default.IndexOf(",") == 0) email_default = email_default.Substring(1, email_default.Length - 1);
                    if (email_default.Length > 1 && email_default.LastIndexOf(",") == email_default.Length - 1) email_default = email_default.Substring(0, email_default.Length - 1);
                    newrow["e_mail"] = email_default;
                    // Without the isrecieve_mail_hddt column, only the buyer's own address is
                    // sent, replacing the merged value.
                    if (!TablePH.Columns.Contains("isrecieve_mail_hddt"))
                        newrow["e_mail"] = TablePH.Rows[0]["e_mail"].ToString().Trim();

                }

                #region dành riêng cho sinvoice

                if (EInfo.Partner == 7)//sinvocie
                {

                    // ma_loai_hd is derived from ma_qs, but only when the header has mau_hddt.
                    if (TablePH.Columns.Contains("mau_hddt"))
                    {
                        newrow["ma_loai_hd"] = EVROTRO.GetMaLoaiHDSInvoice(TablePH.Rows[0]["ma_qs"].ToString());
                    }

                    // Partner 7 always sends a paid status and allows lookup.
                    newrow["trang_thai_tt"] = true;
                    newrow["cho_phep_tra_cuu"] = true;
                    // trang_thai_dc is "1" for st 2, "5" for st 3 and "3" for st 4; other st leave
                    // it blank.
                    switch (st)
                    {
                        case 2://HD_Tongquat"
                            newrow["trang_thai_dc"] = "1";//khoi tao
                            break;
                        case 3:// HD_dieu_chinh"
                            newrow["trang_thai_dc"] = "5";//HD dieu chinh
                            // loai_dc "1" is a money adjustment and "2" an information-only one.
                            // HD7 and PX7 without either flag, or without the flag columns, fall
                            // to "2".
                            switch (EVROTRO.M_MA_CT)
                            {
                                case "HD3":
                                case "HD4"://giảm
                                    newrow["loai_dc"] = "1";//dùng cho hdddt sinvoice 1 ăn tiền 2 ăn thông tin
                                    dc_tgiam_sinvoice = "2";// 1. hd_dieu_chinh_tăng 2. hd_dieu_chinh_giảm
                                    break;
                                case "HD8":
                                case "HDR":// tăng
                                    newrow["loai_dc"] = "1";//dùng cho hdddt sinvoice 1 ăn tiền 2 ăn thông tin
                                    dc_tgiam_sinvoice = "1";// 1. hd_dieu_chinh_tăng 2. hd_dieu_chinh_giảm
                                    break;
                                case "HD7":
                                case "PX7":
                                    if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                                    {
                                        if (TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                        {
                                            newrow["loai_dc"] = "1";//dùng cho hdddt sinvoice 1 ăn tiền 2 ăn thông tin
                                            dc_tgiam_sinvoice = "1";// 1. hd_dieu_chinh_tăng 2. hd_dieu_chinh_giảm
                                        }
                                        else if (TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                        {
                                            newrow["loai_dc"] = "1";//dùng cho hdddt sinvoice 1 ăn tiền 2 ăn thông tin
                                            dc_tgiam_sinvoice = "2";// 1. hd_dieu_chinh_tăng 2. hd_dieu_chinh_giảm
                                        }
                                        else
                                            newrow["loai_dc"] = "2";//dùng cho hdddt sinvoice 1 ăn tiền 2 ăn thông tin

                                    }
                                    else
                                    {
                                        newrow["loai_dc"] = "2";//dùng cho hdddt sinvoice 1 ăn tiền 2 ăn thông tin
                                    }
                                    break;
                            }
                            break;
                        case 4:// HD_thay_the"
                            newrow["trang_thai_dc"] = "3";
                            break;
                    }//END switch (st)
                    // Partner 7 overwrites ngay_hd: st 9 uses a compact timestamp, and every other
                    // st uses ISO 8601 with the local offset.
                    if (TablePH.Columns.Contains("ngay_ct"))
                    {
                        DateTime v_date = DateTime.Parse(TablePH.Rows[0]["ngay_ct"].ToString().Trim());
                        if (!(st == 9))
                            newrow["ngay_hd"] = v_date.ToString("yyyy-MM-ddTHH:mm:sszzz");
                        else
                            newrow["ngay_hd"] = v_date.ToString("yyyyMMddHHmmss");
                    }
                }
                #endregion

                #region dành riêng cho vnpt điều chỉnh
                // Partner 1 adjustments under M_TT_AD_HDDT "2" carry loai_dc 2 for an increase, 3
                // for a decrease and 4 otherwise.
                if (EVROTRO.M_TT_AD_HDDT.Equals("2") && EInfo.Partner == 1)
                {
                    if (st == 3)
                    {
                        // Starts at 2, so a voucher code not listed below is treated as an
                        // increase.
                        int stype = 2;// => vnpt adjust tăng
                        switch (EVROTRO.M_MA_CT)
                        {
                            case "HD3":
                            case "HD4"://giảm
                                stype = 3;// => vnpt adjust giảm
                                break;
                            case "HD8":
                            case "HDR":// tăng
                                stype = 2;// => vnpt adjust tăng
                                break;
                            case "HD7":
                            case "PX7":
                                if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                                {
                                    if (TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                    {
                                        stype = 2;// => vnpt adjust tăng
                                    }
                                    else if (TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                    {
                                        stype = 3;// => vnpt adjust giảm
                                    }
                                    else
                                        stype = 4;

                                }
                                else
                                {
                                    stype = 4;
                                }
                                break;
                        }
                        newrow["loai_dc"] = stype;
                    }
                }
                #endregion
                // The value comes from the logged-in user's record; the header column only decides
                // whether it is written.
                if (TablePH.Columns.Contains("user_name"))
                    newrow["user_name"] = JalroTra.StartupBase.SysObj.UserInfo.DefaultView[0]["user_name"].ToString().Trim();

                // A blank ma_tt falls back to the code GetMaHTTT derives from the M_HTTT option.
                if (TablePH.Columns.Contains("ma_tt"))
                    newrow["ma_tt"] = TablePH.Rows[0]["ma_tt"].ToString().Trim() == string.Empty ? LorlaNor.SysFunc.GetMaHTTT((JalroTra.StartupBase.SysObj.GetOption("M_HTTT")).ToString()) : TablePH.Rows[0]["ma_tt"].ToString().Trim();
                if (TablePH.Columns.Contains("ghi_chu0"))
                    newrow["ghi_chu0"] = TablePH.Columns.Contains("ghi_chu0") ? TablePH.Rows[0]["ghi_chu0"].ToString().Trim() : string.Empty;
                if (TablePH.Columns.Contains("gc_thue"))
                    newrow["gc_thue"] = TablePH.Columns.Contains("gc_thue") ? TablePH.Rows[0]["gc_thue"].ToString().Trim() : string.Empty;

                // PXF takes gc_thue from ghi_chu, replacing the gc_thue copied just above; it is
                // blank when ghi_chu is missing.
                if (EVROTRO.M_MA_CT.Equals("PXF"))
                {
                    newrow["gc_thue"] = TablePH.Columns.Contains("ghi_chu") ? TablePH.Rows[0]["ghi_chu"].ToString().Trim() : string.Empty;
                }
                // For st 2, 3 and 4, form and serial come from EVROTRO.qshdddt written as
                // "form|serial". Any other number of '|' parts gives empty values. Other st use
                // mau_hddt0 and so_seri_hddt0.
                if (TablePH.Columns.Contains("mau_hddt0"))
                {
                    string m0;
                    if (!(st.Equals(2) || st.Equals(3) || st.Equals(4)))
                        m0 = TablePH.Rows[0]["mau_hddt0"].ToString().Trim();
                    else
                    {
                        // Example: qshdddt holding one '|' gives two parts, so part 0 is the form.
                        // Text with no '|' or with two of them gives an empty form.
                        if (EVROTRO.qshdddt.Split("|".ToCharArray()).Count() != 2)
                            m0 = string.Empty;
                        else
                        {
                            m0 = EVROTRO.qshdddt.Split("|".ToCharArray())[0];
                        }
                    }

                    var pattern = m0;
                    newrow["mau_hddt"] = pattern;
                }

                if (TablePH.Columns.Contains("so_seri_hddt0"))
                {
                    string s0;
                    if (!(st.Equals(2) || st.Equals(3) || st.Equals(4)))
                        s0 = TablePH.Rows[0]["so_seri_hddt0"].ToString().Trim();
                    else
                    {
                        if (EVROTRO.qshdddt.Split("|".ToCharArray()).Count() != 2)
                            s0 = string.Empty;
                        else
                        {
                            s0 = EVROTRO.qshdddt.Split("|".ToCharArray())[1];
                        }
                    }
                    var serial = s0;
                    newrow["so_seri_hddt"] = serial;
                }
                if (TablePH.Columns.Contains("so_ct_hddt0"))
                    newrow["so_ct_hddt"] = TablePH.Rows[0]["so_ct_hddt0"].ToString().Trim();
                if (TablePH.Columns.Contains("fax"))
                    newrow["fax"] = TablePH.Rows[0]["fax"].ToString().Trim();
                if (TablePH.Columns.Contains("ma_nt"))
                {
                    #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                    // This test is the reverse of the usual currency rule. A foreign voucher not
                    // released in foreign currency is reported in M_ma_nt0, since its amounts
                    // above were taken from the local columns. Example: USD voucher, released "0",
                    // gives ma_nt M_ma_nt0.
                    if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC != "1")
                        newrow["ma_nt"] = EVROTRO.M_ma_nt0;
                    else
                    #endregion
                        newrow["ma_nt"] = TablePH.Rows[0]["ma_nt"].ToString().Trim();
                }
                // ty_gia_hd, when present and non-zero, takes part in choosing the rate; a blank
                // or non-numeric value counts as 0.
                Decimal ty_gia_hd = 0;
                if (TablePH.Columns.Contains("ty_gia_hd"))
                    Decimal.TryParse(TablePH.Rows[0]["ty_gia_hd"].ToString().Trim(), out ty_gia_hd);
                // With no invoice rate, the foreign-currency case uses ty_giaf. Otherwise ty_gia
                // is used, forced to 1 when the local currency is VND and the voucher currency
                // differs. decimal.Parse throws on a blank rate.
                if (ty_gia_hd == 0)
                {
                    if (TablePH.Columns.Contains("ty_gia"))
                    {
                        #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                            newrow["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_giaf"].ToString().Trim());
                        else
                        #endregion
                        {
                            newrow["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_gia"].ToString().Trim());
                            if (EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && EVROTRO.M_ma_nt0 == "VND")
                                newrow["ty_gia"] = 1;
                        }
                    }
                }
                else
                {
                    if (TablePH.Columns.Contains("ty_gia"))
                    {
                        #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                        // With an invoice rate, the ty_giaf path also requires M_ma_nt0 to be
                        // "VND". Example: local VND, voucher USD, released "0", ty_gia_hd 24000
                        // gives 1; a VND voucher with ty_gia_hd 24000 gives 24000.
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0.Equals("VND")
                            &&
                            EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                            newrow["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_giaf"].ToString().Trim());
                        else
                        #endregion
                        {
                            newrow["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_gia"].ToString().Trim());
                            if (EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && EVROTRO.M_ma_nt0 == "VND")
                                newrow["ty_gia"] = 1;
                            else if (TablePH.Columns.Contains("ty_gia_hd"))
                                newrow["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_gia_hd"].ToString().Trim());
                        }
                    }
                }

                if (TablePH.Columns.Contains("ht_tt0"))
                    newrow["ht_tt0"] = TablePH.Rows[0]["ht_tt0"].ToString().Trim();
                if (TablePH.Columns.Contains("ht_tt"))
                    newrow["hinh_thuc_tt"] = TablePH.Rows[0]["ht_tt"].ToString().Trim();
                // t_tien starts at 0; each branch below replaces it only when its source is
                // present and not blank.
                newrow["t_tien"] = 0;
                // M_IN_TIEN_HANG "1" sends the amount after discount: t_tien_sau_ck or its _nt
                // form, or the kem_km variants for HDA with M_TEMP_SUM_KM "1".
                if (((JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG")).ToString().Trim().Equals("1")))
                {
                    if (TablePH.Columns.Contains("t_tien_sau_ck"))
                        if (!String.IsNullOrEmpty(TablePH.Rows[0]["t_tien_sau_ck"].ToString().Trim()))
                        {
                            #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                            {
                                if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                    newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_th_sau_ck_kem_km_nt"].ToString().Trim());
                                else
                                    newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tien_sau_ck_nt"].ToString().Trim());
                            }
                            else
                            {
                                if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                    newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_th_sau_ck_kem_km"].ToString().Trim());
                                else
                                    newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tien_sau_ck"].ToString().Trim());
                            }
                            #endregion
                        }
                }
                else
                {
                    // HDR reads tien_hg without a column check; a blank value leaves 0.
                    if (EVROTRO.M_MA_CT.Equals("HDR"))//HDR là tiền hàng bán vật tư nhà hàng
                    {
                        if (!String.IsNullOrEmpty(TablePH.Rows[0]["tien_hg"].ToString().Trim()))
                        {
                            #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["tien_hg_nt"].ToString().Trim());
                            else
                            #endregion
                                newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["tien_hg"].ToString().Trim());
                        }
                    }
                    else
                    {
                        // Other codes send t_tien2 with the header discount added back in local
                        // currency. Example: t_tien2 900 and t_ck 100 give 1000. In the foreign
                        // case, only the kem_km path adds t_ck_nt back.
                        if (TablePH.Columns.Contains("t_tien2"))
                            if (!String.IsNullOrEmpty(TablePH.Rows[0]["t_tien2"].ToString().Trim()))
                            {
                                #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                                {
                                    if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                    {
                                        Decimal ck_nt_luu_diem = 0;
                                        if (TablePH.Columns.Contains("t_ck_nt"))
                                            ck_nt_luu_diem = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_ck_nt"].ToString().Trim());
                                        newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_th_sau_ck_kem_km_nt"].ToString().Trim()) + ck_nt_luu_diem;
                                    }
                                    else
                                        newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tien_nt2"].ToString().Trim());
                                }
                                else
                                #endregion
                                    if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                {
                                    Decimal ck_luu_diem = 0;
                                    if (TablePH.Columns.Contains("t_ck"))
                                        ck_luu_diem = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_ck"].ToString().Trim());
                                    newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_th_sau_ck_kem_km"].ToString().Trim()) + ck_luu_diem;
                                }
                                else
                                {
                                    Decimal ck_luu_diem = 0;
                                    if (TablePH.Columns.Contains("t_ck"))
                                        ck_luu_diem = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_ck"].ToString().Trim());
                                    newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tien2"].ToString().Trim()) + ck_luu_diem;
                                }
                            }
                    }
                }
                // ISSUE documents overwrite both t_tien and t_tt, using the same M_ADD_GIA_PX
                // choice as the line amounts. The t_tt set here survives only when the header has
                // no non-blank t_tt.
                if (EVROTRO.Type_HD.Equals("ISSUE"))
                {
                    #region cho về bỏ hết tại phiếu xuất
                    // The non-"1" path parses t_tien or t_tien_nt with Parsedecimal; the "1" path
                    // uses TryParse, so a bad value there gives 0.
                    if (!((JalroTra.StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX")).ToString().Equals("1")))
                    {
                        {
                            #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                            {
                                newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tien_nt"].ToString().Trim());
                                newrow["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tien_nt"].ToString().Trim());
                            }
                            #endregion
                            else
                            {
                                newrow["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tien"].ToString().Trim());
                                newrow["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tien"].ToString().Trim());
                            }
                        }
                    }
                    else
                    {
                        if (TablePH.Columns.Contains("t_tien2"))
                        {
                            #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                            {
                                Decimal tien = 0;
                                Decimal.TryParse(TablePH.Rows[0]["t_tien_nt2"].ToString().Trim(), out tien);//HĐGTGT
                                newrow["t_tien"] = tien;
                                newrow["t_tt"] = tien;
                            }

                            else
                            #endregion
                            {
                                Decimal tien = 0;
                                Decimal.TryParse(TablePH.Rows[0]["t_tien2"].ToString().Trim(), out tien);//Hóa đơn bán hàng
                                newrow["t_tien"] = tien;
                                newrow["t_tt"] = tien;
                            }
                        }
                    }
                    #endregion

                }
                // ky is the month of ngay_lct, for example 3 for a March date. ngay_lct is read
                // here without a column check.
                newrow["ky"] = 0;
                if (!String.IsNullOrEmpty(TablePH.Rows[0]["ngay_lct"].ToString().Trim()))
                    newrow["ky"] = Decimal.Parse(DateTime.Parse(TablePH.Rows[0]["ngay_lct"].ToString().Trim()).Month.ToString());
                newrow["thue_suat"] = 0;
                // Multi-rate codes send the highest line rate found in the loop. Others send the
                // header rate. The else below belongs to the inner test, so only a present but
                // blank header rate gives -9 for partner 4.
                if (EVROTRO.IsNhieuts(EVROTRO.M_MA_CT))
                    newrow["thue_suat"] = thueSuatMax;
                else
                {
                    if (TablePH.Columns.Contains("thue_suat"))
                        if (!String.IsNullOrEmpty(TablePH.Rows[0]["thue_suat"].ToString().Trim()))
                            newrow["thue_suat"] = decimal.Parse(TablePH.Rows[0]["thue_suat"].ToString().Trim());
                        else
                            if (EInfo.Partner == 4) newrow["thue_suat"] = -9;

                }
                // t_thue starts at 0 and is replaced only when the header has a non-blank t_thue.
                newrow["t_thue"] = 0;
                if (TablePH.Columns.Contains("t_thue"))
                    if (!String.IsNullOrEmpty(TablePH.Rows[0]["t_thue"].ToString().Trim()))
                    {
                        Decimal tthue = 0;
                        #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-ttt là ngoại tệ dù release ra tiền việt
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                        {
                            if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_thue_kem_km_nt"))
                            {
                                // For HDA with kem_km totals and M_MUTI_TAX_HDDT "1", the tax is
                                // summed from the lines with km_ck "0", "3" or "4". Example: km_ck
                                // 0 with thue 50, km_ck 1 with 20 and km_ck 3 with 10 give 60.
                                // Field<string> and Field<decimal> throw if the column types
                                // differ or a summed tax is DBNull.
                                if (EVROTRO.M_MUTI_TAX_HDDT == "1")
                                {
                                    if (TableCT.Columns.Contains("km_ck"))
                                    {
                                        tthue = TableCT.AsEnumerable().Where(b => b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "3" || b.Field<string>("km_ck") == "4").Sum(x => x.Field<decimal>("thue_nt"));
                                    }
                                }
                                else Decimal.TryParse(TablePH.Rows[0]["t_thue_kem_km_nt"].ToString().Trim(), out tthue);

                            }
                            else Decimal.TryParse(TablePH.Rows[0]["t_thue_nt"].ToString().Trim(), out tthue);
                            newrow["t_thue"] = tthue;
                        }
                        else
                        #endregion
                        {
                            if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_thue_kem_km"))
                            {
                                if (EVROTRO.M_MUTI_TAX_HDDT == "1")
                                {
                                    if (TableCT.Columns.Contains("km_ck"))
                                    {
                                        tthue = TableCT.AsEnumerable().Where(b => b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "3" || b.Field<string>("km_ck") == "4").Sum(x => x.Field<decimal>("thue"));
                                    }
                                }
                                else Decimal.TryParse(TablePH.Rows[0]["t_thue_kem_km"].ToString().Trim(), out tthue);
                            }
                            else Decimal.TryParse(TablePH.Rows[0]["t_thue"].ToString().Trim(), out tthue);
                            newrow["t_thue"] = tthue;
                        }
                    }
                // Writes the buckets built in the line loop; the columns exist only under the same
                // M_NHIEU_TS test.
                if (EVROTRO.M_NHIEU_TS == 1)
                {
                    newrow["t_thuefree"] = t_thuefree;
                    newrow["t_thue0"] = t_thue0;
                    newrow["t_thue5"] = t_thue5;
                    newrow["t_thue35"] = t_thue35;
                    newrow["t_thue07"] = t_thue07;
                    newrow["t_thue8"] = t_thue8;
                    newrow["t_thue8_vnpt"] = t_thue8_vnpt;
                    newrow["t_thue10_vnpt"] = t_thue10_vnpt;
                }
                // t_ck follows the currency rule, but ck_nt is used only when its column exists.
                newrow["t_ck"] = 0;
                if (TablePH.Columns.Contains("t_ck"))
                    if (!String.IsNullOrEmpty(TablePH.Rows[0]["t_ck"].ToString().Trim()))
                    {
                        Decimal t_ck = 0;
                        #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                       && EVROTRO.M_RELEASED_FC == "1")
                        {
                            if (TablePH.Columns.Contains("t_ck_nt"))
                                Decimal.TryParse(TablePH.Rows[0]["t_ck_nt"].ToString().Trim(), out t_ck);
                        }
                        else
                        #endregion
                            Decimal.TryParse(TablePH.Rows[0]["t_ck"].ToString().Trim(), out t_ck);
                        // Partner 7 always sends 0 here, because its discount goes out as a
                        // separate detail line.
                        newrow["t_ck"] = EInfo.Partner == 7 ? 0 : t_ck;
                    }
                // t_tt is set to 0 first, so a branch that finds nothing still overwrites an ISSUE
                // value with 0.
                if (TablePH.Columns.Contains("t_tt"))
                    if (!String.IsNullOrEmpty(TablePH.Rows[0]["t_tt"].ToString().Trim()))
                    {
                        newrow["t_tt"] = 0;
                        #region 1.  nếu khác ngoại tệ mà là HĐGTGT thì đẩy gt-thuế là ngoại tệ dù release ra tiền việt
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 || EInfo.Partner == 3 || EInfo.Partner == 7) && EVROTRO.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()
                                && EVROTRO.M_RELEASED_FC == "1")
                        {
                            if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_tt_kem_km_nt"))
                            {
                                //đẩy sau khuyến mãi
                                if (EVROTRO.M_MUTI_TAX_HDDT == "1")
                                {
                                    // The multi-tax kem_km case derives t_tt from the totals
                                    // already on this row, so t_tien, t_thue and t_ck must be set
                                    // before this step. With M_IN_TIEN_HANG "1", t_tien is already
                                    // after discount and t_ck is not subtracted. Example: t_tien
                                    // 1000, t_thue 90, t_ck 100 and the option off give 990.
                                    Decimal v_t_thue_ = 0;
                                    Decimal v_t_tien_ = 0;
                                    Decimal v_t_ck_ = 0;
                                    Decimal.TryParse(newrow["t_thue"].ToString(), out v_t_thue_);
                                    Decimal.TryParse(newrow["t_tien"].ToString(), out v_t_tien_);
                                    Decimal.TryParse(newrow["t_ck"].ToString(), out v_t_ck_);
                                    if (((JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG")).ToString().Trim().Equals("1")))
                                        newrow["t_tt"] = v_t_tien_ + v_t_thue_;
                                    else
                                        newrow["t_tt"] = v_t_tien_ + v_t_thue_ - v_t_ck_;
                                }
                                else newrow["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tt_kem_km_nt"].ToString().Trim());
                            }
                            else newrow["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tt_nt"].ToString().Trim());
                        }
                        else
                        {

                            if (EVROTRO.M_TEMP_SUM_KM == "1" && EVROTRO.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_tt_kem_km"))
                            {
                                //đẩy sau khuyến mãi
                                if (EVROTRO.M_MUTI_TAX_HDDT == "1")
                                {
                                    Decimal v_t_thue_ = 0;
                                    Decimal v_t_tien_ = 0;
                                    Decimal v_t_ck_ = 0;
                                    Decimal.TryParse(newrow["t_thue"].ToString(), out v_t_thue_);
                                    Decimal.TryParse(newrow["t_tien"].ToString(), out v_t_tien_);
                                    Decimal.TryParse(newrow["t_ck"].ToString(), out v_t_ck_);
                                    if (((JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG")).ToString().Trim().Equals("1")))
                                        newrow["t_tt"] = v_t_tien_ + v_t_thue_;
                                    else
                                        newrow["t_tt"] = v_t_tien_ + v_t_thue_ - v_t_ck_;
                                }
                                else newrow["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tt_kem_km"].ToString().Trim());
                            }
                            else newrow["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[0]["t_tt"].ToString().Trim());
                        }

                        #endregion
                    }
                // loai_hd is 2 by default, 3 for HD3 and HD4, and 4 for HD7 and PX7. The header
                // flags change HD7 and PX7 to 2 or 3, but only when both flag columns exist.
                int ldc = 2; //ADD, REPLACE : la dieu chinh
                if (EVROTRO.M_MA_CT.Equals("HD3") || EVROTRO.M_MA_CT.Equals("HD4"))
                    ldc = 3;// PHAN HUY
                else if (EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7"))
                {
                    ldc = 4;// DON VI KHAC
                    if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                        if (TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                            ldc = 2;
                        else if (TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                            ldc = 3;
                        else
                            ldc = 4;
                }

                newrow["loai_hd"] = ldc;

                // Single-rate codes take ma_thue from the header. A blank value becomes "KT",
                // except for partner 4 with HD7 or PX7, where it stays blank.
                if (TablePH.Columns.Contains("ma_thue") && EVROTRO.IsNhieuts(EVROTRO.M_MA_CT) == false)
                    ma_thue = (String.IsNullOrEmpty(TablePH.Rows[0]["ma_thue"].ToString().Trim()) && !(EInfo.Partner == 4 && (EVROTRO.M_MA_CT == "HD7" || EVROTRO.M_MA_CT == "PX7"))) ? "KT" : TablePH.Rows[0]["ma_thue"].ToString().Trim();

                // The three no-tax codes override thue_suat with -1, -2 or -3, replacing the
                // header or highest-line rate set above.
                if (!String.IsNullOrEmpty(ma_thue) && ma_thue.Equals(EVROTRO.M_KHONG_THUE))
                {
                    newrow["thue_suat"] = -1;//khong chiu thue
                    if (EInfo.Partner.Equals(1))//vnpt
                    {
                        // Partner 1 sends M_TIEN_0_THUE as the tax total. An empty option gives
                        // -1; text that isn't an integer makes TryParse give 0.
                        int tien_ko_thue = -1;
                        if (EVROTRO.M_TIEN_0_THUE != string.Empty)
                            int.TryParse(EVROTRO.M_TIEN_0_THUE, out tien_ko_thue);
                        newrow["t_thue"] = tien_ko_thue;
                    }
                }
                if (!String.IsNullOrEmpty(ma_thue) && ma_thue.Equals(EVROTRO.M_KO_TINH_THUE))
                {
                    newrow["thue_suat"] = -2;//khong tính thuế
                    if (EInfo.Partner.Equals(1))//vnpt
                    {
                        int tien_ko_thue = -1;
                        if (EVROTRO.M_TIEN_0_THUE != string.Empty)
                            int.TryParse(EVROTRO.M_TIEN_0_THUE, out tien_ko_thue);
                        newrow["t_thue"] = tien_ko_thue;
                    }
                }
                if (!String.IsNullOrEmpty(ma_thue) && ma_thue.Equals(EVROTRO.M_THUE_THUHO))
                {
                    newrow["thue_suat"] = -3;//khong kê khai thuế
                }

                #region can phu bung khi adjust negive
                // Master totals get the same sign rule as the lines, applied after every total is
                // final. The amount in words below is therefore read from the negated t_tt.
                if (st == 3)
                {
                    if (EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5/*sinvoice*/)
                    {
                        if (EVROTRO.M_TT_AD_HDDT.Equals("2"))
                        {
                            //HD3, HD4 : la phan huy giảm nên doi chiều số tiền (tang_giam = false)
                            //HD7, PX7 : xet xem neu  is_dc_giam = 1 thì doi chiều số tiền (tang_giam = false)
                            if (EVROTRO.M_MA_CT == "HD3" || EVROTRO.M_MA_CT == "HD4" || ((EVROTRO.M_MA_CT.Equals("HD7") || EVROTRO.M_MA_CT.Equals("PX7"))
                                && TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1"))
                            {
                                // Blank values parse to 0 and come back as 0.
                                if (dtMaster.Columns.Contains("t_tien"))
                                {
                                    Decimal valueconvert = 0;
                                    Decimal.TryParse(newrow["t_tien"].ToString().Trim(), out valueconvert);
                                    newrow["t_tien"] = -valueconvert;
                                }
                                if (dtMaster.Columns.Contains("t_tt"))
                                {
                                    Decimal valueconvert = 0;
                                    Decimal.TryParse(newrow["t_tt"].ToString().Trim(), out valueconvert);
                                    newrow["t_tt"] = -valueconvert;
                                }
                                if (dtMaster.Columns.Contains("t_thue"))
                                {
                                    Decimal valueconvert = 0;
                                    Decimal.TryParse(newrow["t_thue"].ToString().Trim(), out valueconvert);

                                    newrow["t_thue"] = -valueconvert;
                                }
                                if (dtMaster.Columns.Contains("t_ck"))
                                {
                                    Decimal valueconvert = 0;
                                    Decimal.TryParse(newrow["t_ck"].ToString().Trim(), out valueconvert);

                                    newrow["t_ck"] = -valueconvert;;
                                }
                            }
                        }
                    }
                }
                // t_tien_1 copies t_tien after any sign flip, so both carry the same sign.
                newrow["t_tien_1"] = newrow["t_tien"];
                #endregion

                // The M_READ_FC option must be integer text, and any non-zero value means true.
                // M_READ_LAN is read once and then kept in EVROTRO.
                EVROTRO.M_READ_FC = (int.Parse((JalroTra.StartupBase.SysObj.GetOption("M_READ_FC")).ToString().Trim()).Equals(0) ? 0 : 1) == 0 ? false : true;
                if (String.IsNullOrEmpty(EVROTRO.M_READ_LAN)) EVROTRO.M_READ_LAN = (JalroTra.StartupBase.SysObj.GetOption("M_READ_LAN")).ToString().Trim();
                object[] arg = new object[] { EVROTRO.M_READ_LAN, EVROTRO.DsTrans.Tables["TableNTInfo"].Rows, ma_nt.Trim().Equals("") ? "VND" : ma_nt, Convert.ToDouble(newrow["t_tt"].ToString()), EVROTRO.M_READ_FC };
                // The second text uses the other language: "V" gives "E", and any other setting
                // gives "V".
                string lan = EVROTRO.M_READ_LAN.Equals("V") ? "E" : "V";
                object[] arg2 = new object[] { lan, EVROTRO.DsTrans.Tables["TableNTInfo"].Rows, ma_nt.Trim().Equals("") ? "VND" : ma_nt, Convert.ToDouble(newrow["t_tt"].ToString()), EVROTRO.M_READ_FC };
                newrow["t_tt_in_word"] = EVROTRO.CallModule("SmLib.dll;SmLib.DocSo;Read", arg).ToString();
                newrow["t_tt_in_word2"] = EVROTRO.CallModule("SmLib.dll;SmLib.DocSo;Read", arg2).ToString();
                // The row is added only after every field is set, so Rows[0] below is this row.
                dtMaster.Rows.Add(newrow);

                // INVOICES documents tidy the buyer fields by loai_kh; values other than "1" and
                // "0" leave them unchanged.
                if (EVROTRO.Type_HD.Equals("INVOICES"))//sep hdddt chac(s)
                {
                    string loaikh = dtMaster.Rows[0]["loai_kh"].ToString().Trim();
                    switch (loaikh)
                    {
                        case "1":
                            var ms = dtMaster.Rows[0]["ma_so_thue"].ToString().Trim();
                            // For loai_kh "1", a tax number of "-" is blanked. If ong_ba is not
                            // blank and equals ten_kh, ten_kh also becomes "-".
                            if (ms.Equals("-"))//-111111111
                            {
                                if (dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                                {
                                    dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                }
                                else
                                {
                                    if (dtMaster.Rows[0]["ten_kh"].ToString().Trim() == dtMaster.Rows[0]["ong_ba"].ToString().Trim())
                                    {
                                        dtMaster.Rows[0]["ten_kh"] = "-";
                                        dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                    }
                                    else
                                    {
                                        dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                    }
                                }
                            }
                            break;
                        case "0":
                            ms = dtMaster.Rows[0]["ma_so_thue"].ToString().Trim();
                            // For loai_kh "0", the name sent is ten_kh_thue, and it becomes "-"
                            // when it equals a non-blank ong_ba.
                            dtMaster.Rows[0]["ten_kh"] = dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim();
                            if (!dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                            {
                                if (dtMaster.Rows[0]["ong_ba"].ToString().Trim() == dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim())
                                {
                                    dtMaster.Rows[0]["ten_kh"] = "-";
                                }
                            }
                            break;
                    }
                }
            }
            // Order matters. DataCustomize copies extra columns by line position, then the tax
            // steps and per-rate discount lines follow. DataCustomize2 needs the Master and detail
            // tables, so it runs before partner 7's restructuring. The plug-in and the EVROTRO
            // steps run last on the resulting set.
            data = DataCustomize(data, Ds);
            // With multiple tax rates enabled, PrepareDataTax reworks the set before the per-rate
            // discount lines are added.
            if (EVROTRO.M_MUTI_TAX_HDDT == "1")
                data = EVROTRO.PrepareDataTax(data, st);
            // Adds one discount line per tax rate for each Master row, instead of a single
            // whole-voucher line.
            if (EVROTRO.M_MUTI_TAX_HDDT == "1" && EVROTRO.M_THEM_CK_HDDT == "2" && EVROTRO.Type_HD == "INVOICES")
            {
                #region Extension phu luc thue procedure
                data = EVROTRO.PrepareDataTaxBeforeDiscount(data);
                // New lines are collected in tempCT and appended after the loop, so data.Tables[1]
                // does not change while it is being queried.
                DataTable tempCT = data.Tables[1].Clone();
                foreach (DataRow orw in data.Tables[0].Rows)
                {
                    var tmpStt_rec = orw["key"].ToString().Trim();
                    // tmptable holds only the lines whose key matches this Master row.
                    DataTable tmptable = data.Tables[1].Clone();
                    var tmp0 = from b in data.Tables[1].AsEnumerable()
                               where (b.Field<string>("key") == tmpStt_rec)
                               select b;
                    tmp0.CopyToDataTable(tmptable, LoadOption.PreserveChanges);

                    #region parse numberic lần cuối
                    // Rewrites ck through TryParse so a blank or DBNull becomes 0 before Compute
                    // sums it.
                    foreach (DataRow row in tmptable.Rows)
                    {
                        Decimal ck = 0;
                        Decimal.TryParse(row["ck"].ToString(), out ck);
                        row["ck"] = ck;
                    }
                    #endregion

                    // Field<Decimal> throws if any line's thue_suati is DBNull or not decimal.
                    // Lines at rates other than these eight, such as -3 or -9, get no discount
                    // line.
                    var ht21 = from b in tmptable.AsEnumerable() where (b.Field<Decimal>("thue_suati") == Convert.ToDecimal(0)) select b;
                    var ht22 = from b in tmptable.AsEnumerable() where (b.Field<Decimal>("thue_suati") == Convert.ToDecimal(3.5)) select b;
                    var ht23 = from b in tmptable.AsEnumerable() where (b.Field<Decimal>("thue_suati") == Convert.ToDecimal(5)) select b;
                    var ht24 = from b in tmptable.AsEnumerable() where (b.Field<Decimal>("thue_suati") == Convert.ToDecimal(8)) select b;
                    var ht25 = from b in tmptable.AsEnumerable() where (b.Field<Decimal>("thue_suati") == Convert.ToDecimal(7)) select b;
                    var ht26 = from b in tmptable.AsEnumerable() where (b.Field<Decimal>("thue_suati") == Convert.ToDecimal(10)) select b;
                    var ht27 = from b in tmptable.AsEnumerable() where (b.Field<Decimal>("thue_suati") == Convert.ToDecimal(-1)) select b;
                    var ht28 = from b in tmptable.AsEnumerable() where (b.Field<Decimal>("thue_suati") == Convert.ToDecimal(-2)) select b;


                    // Tax on discount lines is rounded to M_ROUND digits, or M_ROUND_NT for
                    // foreign vouchers released in foreign currency. Both are parsed with
                    // int.Parse.
                    int tinhroundnt = int.Parse((JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND")).ToString().Trim());//T
                    if (EVROTRO.M_ma_nt0 != orw["ma_nt"].ToString().Trim() && EVROTRO.M_RELEASED_FC == "1")
                        tinhroundnt = int.Parse((JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_NT")).ToString().Trim());//NT

                    // Each rate group present gets one line: tien and ck are the group's summed
                    // ck, and the tax is that sum times the rate over 100, rounded. Example: 5%
                    // lines with ck 100 and 60 give 160 and tax 8. A zero sum adds nothing.
                    if (ht21.Count() > 0)
                    {
                        DataRow newrows = tmptable.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && orw["gc_thue"].ToString().Trim() != "")
                            newrows["ten_vt"] = orw["gc_thue"].ToString().Trim();
                        else
                            newrows["ten_vt"] = "(Chiết khấu)";
                        newrows["key"] = tmpStt_rec;
                        newrows["thue_suati"] = Convert.ToDecimal(0);

                        Decimal tinhck = Convert.ToDecimal(tmptable.Compute("Sum(ck)", "thue_suati = 0"));
                        newrows["tien"] = tinhck;
                        newrows["ck"] = tinhck;
                        Decimal tinhtax = LorlaNor.SysFunc.Round(Convert.ToDecimal(0), tinhroundnt);
                        newrows["thue"] = tinhtax;
                        if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            newrows["xu_ly"] = EVROTRO.GetTinhChat("3");// day them dong chiet khau
                        }
                        if (EInfo.Partner == 5)
                        {
                            newrows["so_luong"] = 0;
                            newrows["gia"] = 0;
                        }
                        // Partner 1 lines carry a total of discount plus tax; partner 5 lines get
                        // quantity and price 0.
                        if (EInfo.Partner == 1)
                            newrows["t_tt"] = tinhck + tinhtax;
                        if (tinhck != 0)
                            tempCT.Rows.Add(newrows);
                    }
                    if (ht22.Count() > 0)
                    {
                        DataRow newrows = tmptable.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && orw["gc_thue"].ToString().Trim() != "")
                            newrows["ten_vt"] = orw["gc_thue"].ToString().Trim();
                        else
                            newrows["ten_vt"] = "(Chiết khấu)";
                        newrows["key"] = tmpStt_rec;
                        newrows["thue_suati"] = Convert.ToDecimal(3.5);

                        Decimal tinhck = Convert.ToDecimal(tmptable.Compute("Sum(ck)", "thue_suati = 3.5"));
                        newrows["tien"] = tinhck;
                        newrows["ck"] = tinhck;
                        Decimal tinhtax = LorlaNor.SysFunc.Round((tinhck * Convert.ToDecimal(3.5) / Convert.ToDecimal(100)), tinhroundnt);
                        newrows["thue"] = tinhtax;
                        if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            newrows["xu_ly"] = EVROTRO.GetTinhChat("3");// day them dong chiet khau
                        }
                        if (EInfo.Partner == 5)
                        {
                            newrows["so_luong"] = 0;
                            newrows["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            newrows["t_tt"] = tinhck + tinhtax;
                        if (tinhck != 0)
                            tempCT.Rows.Add(newrows);
                    }
                    if (ht23.Count() > 0)
                    {
                        DataRow newrows = tmptable.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && orw["gc_thue"].ToString().Trim() != "")
                            newrows["ten_vt"] = orw["gc_thue"].ToString().Trim();
                        else
                            newrows["ten_vt"] = "(Chiết khấu)";
                        newrows["key"] = tmpStt_rec;
                        newrows["thue_suati"] = 5;

                        Decimal tinhck = Convert.ToDecimal(tmptable.Compute("Sum(ck)", "thue_suati = 5"));
                        newrows["tien"] = tinhck;
                        newrows["ck"] = tinhck;
                        Decimal tinhtax = LorlaNor.SysFunc.Round((tinhck * Convert.ToDecimal(5) / Convert.ToDecimal(100)), tinhroundnt);
                        newrows["thue"] = tinhtax;
                        if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            newrows["xu_ly"] = EVROTRO.GetTinhChat("3");// day them dong chiet khau
                        }
                        if (EInfo.Partner == 5)
                        {
                            newrows["so_luong"] = 0;
                            newrows["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            newrows["t_tt"] = tinhck + tinhtax;
                        if (tinhck != 0)
                            tempCT.Rows.Add(newrows);
                    }
                    // The 7% line is built before the 8% line, so lines are appended in the order
                    // 0, 3.5, 5, 7, 8, 10, -1 and -2.
                    if (ht25.Count() > 0)
                    {
                        DataRow newrows = tmptable.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && orw["gc_thue"].ToString().Trim() != "")
                            newrows["ten_vt"] = orw["gc_thue"].ToString().Trim();
                        else
                            newrows["ten_vt"] = "(Chiết khấu)";
                        newrows["key"] = tmpStt_rec;
                        newrows["thue_suati"] = 7;

                        Decimal tinhck = Convert.ToDecimal(tmptable.Compute("Sum(ck)", "thue_suati = 7"));
                        newrows["tien"] = tinhck;
                        newrows["ck"] = tinhck;
                        Decimal tinhtax = LorlaNor.SysFunc.Round((tinhck * Convert.ToDecimal(7) / Convert.ToDecimal(100)), tinhroundnt);
                        newrows["thue"] = tinhtax;
                        if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            newrows["xu_ly"] = EVROTRO.GetTinhChat("3");// day them dong chiet khau
                        }
                        if (EInfo.Partner == 5)
                        {
                            newrows["so_luong"] = 0;
                            newrows["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            newrows["t_tt"] = tinhck + tinhtax;
                        if (tinhck != 0)
                            tempCT.Rows.Add(newrows);
                    }
                    if (ht24.Count() > 0)
                    {
                        DataRow newrows = tmptable.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && orw["gc_thue"].ToString().Trim() != "")
                            newrows["ten_vt"] = orw["gc_thue"].ToString().Trim();
                        else
                            newrows["ten_vt"] = "(Chiết khấu)";
                        newrows["key"] = tmpStt_rec;
                        newrows["thue_suati"] = 8;

                        Decimal tinhck = Convert.ToDecimal(tmptable.Compute("Sum(ck)", "thue_suati = 8"));
                        newrows["tien"] = tinhck;
                        newrows["ck"] = tinhck;
                        Decimal tinhtax = LorlaNor.SysFunc.Round((tinhck * Convert.ToDecimal(8) / Convert.ToDecimal(100)), tinhroundnt);
                        newrows["thue"] = tinhtax;
                        if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            newrows["xu_ly"] = EVROTRO.GetTinhChat("3");// day them dong chiet khau
                        }
                        if (EInfo.Partner == 5)
                        {
                            newrows["so_luong"] = 0;
                            newrows["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            newrows["t_tt"] = tinhck + tinhtax;
                        if (tinhck != 0)
                            tempCT.Rows.Add(newrows);
                    }
                    if (ht26.Count() > 0)
                    {
                        DataRow newrows = tmptable.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && orw["gc_thue"].ToString().Trim() != "")
                            newrows["ten_vt"] = orw["gc_thue"].ToString().Trim();
                        else
                            newrows["ten_vt"] = "(Chiết khấu)";
                        newrows["key"] = tmpStt_rec;
                        newrows["thue_suati"] = 10;

                        Decimal tinhck = Convert.ToDecimal(tmptable.Compute("Sum(ck)", "thue_suati = 10"));
                        newrows["tien"] = tinhck;
                        newrows["ck"] = tinhck;
                        Decimal tinhtax = LorlaNor.SysFunc.Round((tinhck * Convert.ToDecimal(10) / Convert.ToDecimal(100)), tinhroundnt);
                        newrows["thue"] = tinhtax;
                        if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            newrows["xu_ly"] = EVROTRO.GetTinhChat("3");// day them dong chiet khau
                        }
                        if (EInfo.Partner == 5)
                        {
                            newrows["so_luong"] = 0;
                            newrows["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            newrows["t_tt"] = tinhck + tinhtax;
                        if (tinhck != 0)
                            tempCT.Rows.Add(newrows);
                    }
                    // The -1 and -2 groups always get zero tax, since the rate factor is 0.
                    if (ht27.Count() > 0)
                    {
                        DataRow newrows = tmptable.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && orw["gc_thue"].ToString().Trim() != "")
                            newrows["ten_vt"] = orw["gc_thue"].ToString().Trim();
                        else
                            newrows["ten_vt"] = "(Chiết khấu)";
                        newrows["key"] = tmpStt_rec;
                        newrows["thue_suati"] = -1;

                        Decimal tinhck = Convert.ToDecimal(tmptable.Compute("Sum(ck)", "thue_suati = -1"));
                        newrows["tien"] = tinhck;
                        newrows["ck"] = tinhck;
                        Decimal tinhtax = LorlaNor.SysFunc.Round((tinhck * Convert.ToDecimal(0) / Convert.ToDecimal(100)), tinhroundnt);
                        newrows["thue"] = tinhtax;
                        if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            newrows["xu_ly"] = EVROTRO.GetTinhChat("3");// day them dong chiet khau
                        }
                        if (EInfo.Partner == 5)
                        {
                            newrows["so_luong"] = 0;
                            newrows["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            newrows["t_tt"] = tinhck + tinhtax;
                        if (tinhck != 0)
                            tempCT.Rows.Add(newrows);
                    }
                    if (ht28.Count() > 0)
                    {
                        DataRow newrows = tmptable.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && orw["gc_thue"].ToString().Trim() != "")
                            newrows["ten_vt"] = orw["gc_thue"].ToString().Trim();
                        else
                            newrows["ten_vt"] = "(Chiết khấu)";
                        newrows["key"] = tmpStt_rec;
                        newrows["thue_suati"] = -2;

                        Decimal tinhck = Convert.ToDecimal(tmptable.Compute("Sum(ck)", "thue_suati = -2"));
                        newrows["tien"] = tinhck;
                        newrows["ck"] = tinhck;
                        Decimal tinhtax = LorlaNor.SysFunc.Round((tinhck * Convert.ToDecimal(0) / Convert.ToDecimal(100)), tinhroundnt);
                        newrows["thue"] = tinhtax;
                        if (EVROTRO.NCC635.Any(x => x == EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            newrows["xu_ly"] = EVROTRO.GetTinhChat("3");// day them dong chiet khau
                        }
                        if (EInfo.Partner == 5)
                        {
                            newrows["so_luong"] = 0;
                            newrows["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            newrows["t_tt"] = tinhck + tinhtax;
                        if (tinhck != 0)
                            tempCT.Rows.Add(newrows);
                    }
                }
                // Rows are appended by value through ItemArray, which relies on tempCT being a
                // clone with the same column order as data.Tables[1].
                foreach (DataRow roww in tempCT.Rows)
                {
                    data.Tables[1].Rows.Add(roww.ItemArray);
                }
                #endregion
            }
            // Partner 5 gets its own reshaping step before DataCustomize2.
            if (EInfo.Partner == 5)
                data = EVROTRO.PrepareDataMInvoice2(data);
            // Needs tables named "Master" and "detail", so it must run before partner 7 replaces
            // the set.
            data = DataCustomize2(data, Ds);

            #region sinvoice data different, customizedata đẩy sử dụng dataset new

            if (EInfo.Partner == 7)//sinvocie
            {
                // Only st 2, 3 and 4 are reshaped; other st leave partner 7 with the Master and
                // detail layout.
                switch (st)
                {
                    case 2://Hóa_đơn_Tổng_quát
                    case 3://Hóa_đơn_điều chỉnh
                    case 4://Hóa_đơn_thay_thế
                        data = PrepareDataSInvoice(data, st);
                        break;
                }//end switch
            }
            #endregion
            // Plug-in hook: EVROTRO0.dll in the startup folder, class EVROTRO0.EVROTRO0, method
            // CustomizeData. Its arguments are dsSource0, data and a dictionary with keys "st" and
            // "M_MA_CT". A null result keeps data. A set with a different table count still
            // replaces data but sets EVROTRO.isErrorLib0.
            Dictionary<string, string> argCustomize = new Dictionary<string, string>();
            argCustomize.Add("st", st.ToString());
            argCustomize.Add("M_MA_CT", EVROTRO.M_MA_CT);
            try
            {
                String path = StartupBase.SysObj.M_StartUp_Path;
                String ass = "EVROTRO0";
                String cls = "EVROTRO0";
                String method = "CustomizeData";
                // Table count before the plug-in, used to flag a result with a different table
                // count.
                var xref = data.Tables.Count;
                // Process matches the method by the runtime types of the arguments. A null
                // EVROTRO.dsSource0 leaves a null in that list and GetMethod throws. Process
                // swallows that and returns null, so the plug-in is skipped.
                var vObj = Process(path, ass, cls, method, new object[] { EVROTRO.dsSource0, data, argCustomize });
                if (vObj != null)
                {
                    data = (DataSet)vObj;
                    // A result with a different table count still replaces data; isErrorLib0
                    // records the mismatch.
                    if (!(xref == data.Tables.Count)) EVROTRO.isErrorLib0 = true;
                }
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
            // These three EVROTRO steps run on whatever data now holds: the Master/detail set,
            // partner 7's reshaped set or the plug-in's result.
            EVROTRO.DieuChinhLoai90(data);
            EVROTRO.DieuchinhThueLoai4(data);
            EVROTRO.CapnhatSttTinhchat4(data);
        }//END PrepareData

        #region CustomizeDataSInvoice
        /// <summary>
        /// Rebuilds ds, which is still the Master/detail set, into generalInvoiceInfo, buyerInfo,
        /// sellerInfo, payments, itemInfo, summarizeInfo and taxBreakdowns tables, plus metadata
        /// for ISSUE documents. Values move by matching column names, and a text line is appended
        /// for st 3 and 4. It replaces the static data field, while ds keeps pointing at the old
        /// set.
        /// </summary>
        public static DataSet PrepareDataSInvoice(DataSet ds, int st)
        {
            // Converts the comma-joined addresses from PrepareData to ';' in the source Master row
            // itself.
            ds.Tables["Master"].Rows[0]["e_mail"] = ds.Tables["Master"].Rows[0]["e_mail"].ToString().Trim().Replace(',', ';');
            #region tao cau truc
            dtGeneralInvoiceInfo = new DataTable("generalInvoiceInfo");
            dtBuyerInfo = new DataTable("buyerInfo");
            dtSellerInfo = new DataTable("sellerInfo");
            dtPayments = new DataTable("payments");
            dtItemInfo = new DataTable("itemInfo");
            dtSummarizeInfo = new DataTable("summarizeInfo");
            dtTaxBreakdowns = new DataTable("taxBreakdowns");
            // From here on, data refers to the new set; the source tables are read only through
            // ds.
            data = new DataSet();
            data.Tables.Add(dtGeneralInvoiceInfo);
            data.Tables.Add(dtBuyerInfo);
            data.Tables.Add(dtSellerInfo);
            data.Tables.Add(dtPayments);
            data.Tables.Add(dtItemInfo);
            data.Tables.Add(dtSummarizeInfo);
            data.Tables.Add(dtTaxBreakdowns);

            dtGeneralInvoiceInfo.Columns.Add("stt_rec");
            dtGeneralInvoiceInfo.Columns.Add("ma_loai_hd");//string
            dtGeneralInvoiceInfo.Columns.Add("mau_hddt");//string
            dtGeneralInvoiceInfo.Columns.Add("so_seri_hddt");//string
            dtGeneralInvoiceInfo.Columns.Add("ngay_hd");//string
            dtGeneralInvoiceInfo.Columns.Add("ma_nt");//string
            dtGeneralInvoiceInfo.Columns.Add("ty_gia", typeof(decimal));
            dtGeneralInvoiceInfo.Columns.Add("trang_thai_dc");//string
            dtGeneralInvoiceInfo.Columns.Add("trang_thai_tt", typeof(bool));
            dtGeneralInvoiceInfo.Columns.Add("cho_phep_tra_cuu", typeof(bool));
            // Adjustment fields exist only for st 3 and 4 and are filled by name from the Master
            // row.
            if (st == 3 || st == 4)
            {
                dtGeneralInvoiceInfo.Columns.Add("so_ct_dc");
                dtGeneralInvoiceInfo.Columns.Add("ngay_ct_dc");
                dtGeneralInvoiceInfo.Columns.Add("ghi_chu_dc");
                dtGeneralInvoiceInfo.Columns.Add("ngay_hddt00");
                dtGeneralInvoiceInfo.Columns.Add("loai_dc");
                dtGeneralInvoiceInfo.Columns.Add("ghi_chu_dc_tt");
            }


            dtBuyerInfo.Columns.Add("ong_ba");
            dtBuyerInfo.Columns.Add("ten_kh");
            dtBuyerInfo.Columns.Add("ma_so_thue");
            dtBuyerInfo.Columns.Add("dia_chi");
            dtBuyerInfo.Columns.Add("dien_thoai");
            dtBuyerInfo.Columns.Add("e_mail");
            dtBuyerInfo.Columns.Add("ten_nh");
            dtBuyerInfo.Columns.Add("tk_nh");

            dtSellerInfo.Columns.Add("ten_ng_ban");
            dtSellerInfo.Columns.Add("ma_so_thue_ng_ban");
            dtSellerInfo.Columns.Add("dia_chi_ng_ban");
            dtSellerInfo.Columns.Add("dien_thoai_ng_ban");
            dtSellerInfo.Columns.Add("e_mail_ng_ban");
            dtSellerInfo.Columns.Add("ten_nh_ng_ban");
            dtSellerInfo.Columns.Add("tk_nh_ng_ban");

            dtPayments.Columns.Add("hinh_thuc_tt");

            dtItemInfo.Columns.Add("stt", typeof(int));
            dtItemInfo.Columns.Add("xu_ly", typeof(int));
            dtItemInfo.Columns.Add("ma_vt");
            dtItemInfo.Columns.Add("ten_vt");
            dtItemInfo.Columns.Add("dvt");
            dtItemInfo.Columns.Add("gia", typeof(decimal));
            dtItemInfo.Columns.Add("so_luong", typeof(decimal));
            dtItemInfo.Columns.Add("tien", typeof(decimal));
            dtItemInfo.Columns.Add("thue_suati", typeof(decimal));
            dtItemInfo.Columns.Add("thue", typeof(decimal));
            DataColumn tl_ck = new DataColumn("tl_ck", typeof(decimal));
            tl_ck.DefaultValue = 0;
            dtItemInfo.Columns.Add(tl_ck);
            DataColumn ck = new DataColumn("ck", typeof(decimal));
            ck.DefaultValue = 0;
            dtItemInfo.Columns.Add(ck);
            dtItemInfo.Columns.Add("tang_giam", typeof(bool));
            dtItemInfo.Columns.Add("t_thue_dc", typeof(decimal));

            dtSummarizeInfo.Columns.Add("t_tien", typeof(decimal));
            dtSummarizeInfo.Columns.Add("t_tien_1", typeof(decimal));
            dtSummarizeInfo.Columns.Add("t_thue", typeof(decimal));
            dtSummarizeInfo.Columns.Add("t_tt", typeof(decimal));
            dtSummarizeInfo.Columns.Add("t_tt_in_word");
            dtSummarizeInfo.Columns.Add("t_ck", typeof(decimal));
            dtSummarizeInfo.Columns.Add("thue_suat", typeof(decimal));
            // st 3 adds sign flags, which are set to true after the copy below.
            if (st.Equals(3))
            {
                dtSummarizeInfo.Columns.Add("total_amount_pos", typeof(bool));
                dtSummarizeInfo.Columns.Add("total_tax_amount_pos", typeof(bool));
                dtSummarizeInfo.Columns.Add("thue_am_duong", typeof(bool));

                dtSummarizeInfo.Columns.Add("ck_dc", typeof(decimal));
                dtSummarizeInfo.Columns.Add("ck_am_duong", typeof(bool));
            }

            dtTaxBreakdowns.Columns.Add("thue_suat", typeof(decimal));
            dtTaxBreakdowns.Columns.Add("t_tien", typeof(decimal));
            dtTaxBreakdowns.Columns.Add("t_thue", typeof(decimal));
            #endregion

            #region khi nào truyền data cross PM mới sử dụng vào
            // ISSUE documents get a metadata table with eight fixed rows whose values come from
            // the Master transport-order columns; a missing column gives an empty value.
            if (EVROTRO.Type_HD.Equals("ISSUE"))
            {
                dtMetadata = new DataTable("metadata");
                data.Tables.Add(dtMetadata);

                dtMetadata.Columns.Add("thong_tin_1");
                dtMetadata.Columns.Add("thong_tin_2");
                dtMetadata.Columns.Add("thong_tin_3");
                dtMetadata.Columns.Add("thong_tin_4");
                dtMetadata.Columns.Add("thong_tin_5");
                dtMetadata.Columns.Add("thong_tin_6", typeof(bool));
                dtMetadata.Columns.Add("thong_tin_7", typeof(bool));
                dtMetadata.Columns.Add("thong_tin_8");
                #region metadata cho so loenh ddd
                DataRow rtt0 = dtMetadata.NewRow();
                rtt0["thong_tin_1"] = "1721";
                rtt0["thong_tin_2"] = "commandNo";
                var somedata0 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("so_lenhdd")) { somedata0 = ds.Tables["Master"].Rows[0]["so_lenhdd"].ToString().Trim(); }
                rtt0["thong_tin_3"] = somedata0;
                rtt0["thong_tin_4"] = "text";
                rtt0["thong_tin_5"] = "Căn cứ lệnh điều động số";
                rtt0["thong_tin_6"] = false;
                rtt0["thong_tin_7"] = false;
                dtMetadata.Rows.Add(rtt0);

                DataRow rtt1 = dtMetadata.NewRow();
                rtt1["thong_tin_1"] = "1722";
                rtt1["thong_tin_2"] = "commandDate";
                // The date row leaves thong_tin_3 empty and puts the value in thong_tin_8 as ISO
                // 8601 with the local offset; a blank source leaves thong_tin_8 empty.
                DateTime ngaylap = default(DateTime);
                if (ds.Tables["Master"].Columns.Contains("ngay_lenhdd"))
                {
                    if (!String.IsNullOrEmpty(ds.Tables["Master"].Rows[0]["ngay_lenhdd"].ToString().Trim()))
                    {
                        ngaylap = DateTime.Parse(ds.Tables["Master"].Rows[0]["ngay_lenhdd"].ToString().Trim());
                        rtt1["thong_tin_8"] = ngaylap.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    }
                }
                rtt1["thong_tin_4"] = "date";
                rtt1["thong_tin_5"] = "Ngày điều động";
                rtt1["thong_tin_6"] = false;
                rtt1["thong_tin_7"] = false;
                dtMetadata.Rows.Add(rtt1);

                DataRow rtt2 = dtMetadata.NewRow();
                rtt2["thong_tin_1"] = "1723";
                rtt2["thong_tin_2"] = "commandOf";
                var somedata2 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("cua_lenhdd"))
                {
                    somedata2 = ds.Tables["Master"].Rows[0]["cua_lenhdd"].ToString().Trim();
                }
                rtt2["thong_tin_3"] = somedata2;
                rtt2["thong_tin_4"] = "text";
                rtt2["thong_tin_5"] = "Của";
                rtt2["thong_tin_6"] = false;
                rtt2["thong_tin_7"] = false;
                dtMetadata.Rows.Add(rtt2);

                DataRow rtt3 = dtMetadata.NewRow();
                rtt3["thong_tin_1"] = "1724";
                rtt3["thong_tin_2"] = "commandDes";
                var somedata3 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("viec_lenhdd"))
                {
                    somedata3 = ds.Tables["Master"].Rows[0]["viec_lenhdd"].ToString().Trim();
                }
                rtt3["thong_tin_3"] = somedata3;
                rtt3["thong_tin_4"] = "text";
                rtt3["thong_tin_5"] = "Về việc";
                rtt3["thong_tin_6"] = false;
                rtt3["thong_tin_7"] = false;
                dtMetadata.Rows.Add(rtt3);

                DataRow rtt4 = dtMetadata.NewRow();
                rtt4["thong_tin_1"] = "1725";
                rtt4["thong_tin_2"] = "contractNo";
                var somedata4 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("hd_lenhdd"))
                {
                    somedata4 = ds.Tables["Master"].Rows[0]["hd_lenhdd"].ToString().Trim();
                }
                rtt4["thong_tin_3"] = somedata4;
                rtt4["thong_tin_4"] = "text";
                rtt4["thong_tin_5"] = "Hợp đồng số";
                rtt4["thong_tin_6"] = false;
                rtt4["thong_tin_7"] = false;
                dtMetadata.Rows.Add(rtt4);

                DataRow rtt5 = dtMetadata.NewRow();
                rtt5["thong_tin_1"] = "1726";
                rtt5["thong_tin_2"] = "vehicle";
                var somedata5 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("phuong_tien_lenhdd"))
                {
                    somedata5 = ds.Tables["Master"].Rows[0]["phuong_tien_lenhdd"].ToString().Trim();
                }
                rtt5["thong_tin_3"] = somedata5;
                rtt5["thong_tin_4"] = "text";
                rtt5["thong_tin_5"] = "Phương tiện vận chuyển";
                rtt5["thong_tin_6"] = false;
                rtt5["thong_tin_7"] = false;
                dtMetadata.Rows.Add(rtt5);

                DataRow rtt6 = dtMetadata.NewRow();
                rtt6["thong_tin_1"] = "1727";
                rtt6["thong_tin_2"] = "exportAt";
                var somedata6 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("tenkho_x_lenhdd"))
                {
                    somedata6 = ds.Tables["Master"].Rows[0]["tenkho_x_lenhdd"].ToString().Trim();
                }
                rtt6["thong_tin_3"] = somedata6;
                rtt6["thong_tin_4"] = "text";
                rtt6["thong_tin_5"] = "Xuất tại kho";
                rtt6["thong_tin_6"] = false;
                rtt6["thong_tin_7"] = false;
                dtMetadata.Rows.Add(rtt6);

                DataRow rtt7 = dtMetadata.NewRow();
                rtt7["thong_tin_1"] = "1728";
                rtt7["thong_tin_2"] = "importAt";
                var somedata7 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("tenkho_n_lenhdd"))
                {
                    somedata7 = ds.Tables["Master"].Rows[0]["tenkho_n_lenhdd"].ToString().Trim();
                }
                rtt7["thong_tin_3"] = somedata7;
                rtt7["thong_tin_4"] = "text";
                rtt7["thong_tin_5"] = "Nhập tại kho";
                rtt7["thong_tin_6"] = false;
                rtt7["thong_tin_7"] = false;
                dtMetadata.Rows.Add(rtt7);
                #endregion
            }
            #endregion
            /// xong ---------------------------------------------------------------------------
            DataRow newrow = dtGeneralInvoiceInfo.NewRow();
            DataRow newrowb = dtBuyerInfo.NewRow();
            DataRow newrowbt = dtPayments.NewRow();//2 bảng payment và master giống nhau

            DataRow newrowsum = dtSummarizeInfo.NewRow();
            DataRow newrowt = dtTaxBreakdowns.NewRow();
            // For each Master column, every target table with a column of the same name gets the
            // value from Master row 0. Target columns with no Master match stay DBNull. For
            // example, thue_suat and t_tien feed both summarizeInfo and taxBreakdowns.
            foreach (DataColumn cls in ds.Tables["Master"].Columns)
            {

                foreach (DataColumn dt in dtGeneralInvoiceInfo.Columns)
                {
                    if (cls.ColumnName.Equals(dt.ColumnName))
                    {
                        newrow[dt.ColumnName] = ds.Tables["Master"].Rows[0][cls.ColumnName];
                    }
                }
                foreach (DataColumn dt in dtBuyerInfo.Columns)
                {
                    if (cls.ColumnName.Equals(dt.ColumnName))
                    {
                        newrowb[dt.ColumnName] = ds.Tables["Master"].Rows[0][cls.ColumnName];
                    }
                }
                foreach (DataColumn dt in dtPayments.Columns)
                {
                    if (cls.ColumnName.Equals(dt.ColumnName))
                    {
                        newrowbt[dt.ColumnName] = ds.Tables["Master"].Rows[0][cls.ColumnName];
                    }
                }

                foreach (DataColumn dt in dtSummarizeInfo.Columns)
                {
                    if (cls.ColumnName.Equals(dt.ColumnName))
                    {
                        newrowsum[dt.ColumnName] = ds.Tables["Master"].Rows[0][cls.ColumnName];
                    }
                }
                foreach (DataColumn dt in dtTaxBreakdowns.Columns)
                {
                    if (cls.ColumnName.Equals(dt.ColumnName))
                    {
                        newrowt[dt.ColumnName] = ds.Tables["Master"].Rows[0][cls.ColumnName];
                    }
                }
            }//FOREACH MAIN NODE
            // For st 3 all sign flags are true and ck_dc is 0.
            if (st.Equals(3))
            {
                newrowsum["total_amount_pos"] = true;//Tổng tiền âm hoặc dương ở dòng cộng trên mặt hàng
                newrowsum["total_tax_amount_pos"] = true;//Tổng tiền thuế âm hoặc dương ở dòng cộng trên mặt hàng
                newrowsum["thue_am_duong"] = true;//Thuế âm hoặc dương trên mặt hàng

                newrowsum["ck_dc"] = 0;
                newrowsum["ck_am_duong"] = true;//Chiết khấu điều chỉnh âm hoặc dương
            }
            // The summary row is added before the item loop, which reads its thue_suat and t_thue.
            dtSummarizeInfo.Rows.Add(newrowsum);
            #region chi tiết hàng hóa
            // i tracks the detail row being copied and ends equal to the number of detail rows.
            int i = 0;
            foreach (DataRow crt in ds.Tables["detail"].Rows)
            {
                DataRow row = dtItemInfo.NewRow();
                foreach (DataColumn cls in ds.Tables["detail"].Columns)
                {
                    foreach (DataColumn dt in dtItemInfo.Columns)
                    {
                        if (cls.ColumnName.Equals(dt.ColumnName))
                        {
                            /// tránh lỗi format chuỗi số khi truyền vào
                            if (dt.ColumnName.Equals("tl_ck") || dt.ColumnName.Equals("ck"))
                            {
                                // tl_ck and ck go through TryParse, so blank or non-numeric text
                                // becomes 0.
                                decimal vck = 0;
                                Decimal.TryParse(ds.Tables["detail"].Rows[i][cls.ColumnName].ToString(), out vck);
                                row[dt.ColumnName] = vck;
                            }
                            else row[dt.ColumnName] = ds.Tables["detail"].Rows[i][cls.ColumnName];

                        }
                    }
                }
                #region THEM THUE SUAT VAO DONG HANG HOA
                // Every item line gets the Master rate, replacing any per-line rate copied above.
                row["thue_suati"] = dtSummarizeInfo.Rows[0]["thue_suat"];
                // Adjustments carry the Master tax total on each line as t_thue_dc.
                if (st == 3)
                    row["t_thue_dc"] = dtSummarizeInfo.Rows[0]["t_thue"];

                // ISSUE documents send zero tax on every line.
                if (EVROTRO.Type_HD.Equals("ISSUE")) row["thue"] = 0;
                #endregion
                i++;
                dtItemInfo.Rows.Add(row);
            }//end for each

            // Seller fields are always sent as empty strings.
            DataRow newrowbbb = dtSellerInfo.NewRow();
            #region thong tin sellerInfo
            newrowbbb["ten_ng_ban"] = "";
            newrowbbb["ma_so_thue_ng_ban"] = "";
            newrowbbb["dia_chi_ng_ban"] = "";
            newrowbbb["dien_thoai_ng_ban"] = "";
            newrowbbb["e_mail_ng_ban"] = "";
            newrowbbb["ten_nh_ng_ban"] = "";
            newrowbbb["tk_nh_ng_ban"] = "";
            #endregion
            // Each of these tables gets exactly one row.
            dtGeneralInvoiceInfo.Rows.Add(newrow);
            dtBuyerInfo.Rows.Add(newrowb);
            dtSellerInfo.Rows.Add(newrowbbb);
            dtPayments.Rows.Add(newrowbt);

            dtTaxBreakdowns.Rows.Add(newrowt);

            #endregion
            #region HD_dieu_chinh / HD_thay_the
            String name23 = string.Empty;
            if (st == 3 || st == 4)
            {
                // so_ct_dc and ngay_ct_dc exist in Master only for st 3 and 4, which this block
                // requires.
                var so_ctHD00000000303 = ds.Tables["Master"].Rows[0]["so_ct_dc"].ToString().Trim();
                // Parses the reference date in the invariant format PrepareData wrote for partner
                // 7; an empty or differently formatted value throws FormatException.
                var Ngayhd = DateTime.ParseExact(ds.Tables["Master"].Rows[0]["ngay_ct_dc"].ToString().Trim(), "yyyy-MM-dd",
                      CultureInfo.InvariantCulture);
                // Shown as day/month/year, with Replace forcing '/' when the culture's separator
                // is '-'.
                var ngay = Ngayhd.ToString("dd/MM/yyyy").Replace('-', '/');
                switch (st)
                {
                    case 3:
                        // Money adjustments read dc_tgiam_sinvoice: "1" gives the increase text
                        // and anything else the decrease text, both replacing the generic text
                        // just set. loai_dc other than "1" gives the information-adjustment text.
                        if (dtGeneralInvoiceInfo.Rows[0]["loai_dc"].ToString().Trim().Equals("1"))
                        {
                            name23 = String.Format("Phiếu xuất điều chỉnh tăng/giảm cho phiếu xuất điện tử số {0} lập ngày {1}",
                                so_ctHD00000000303, ngay);
                            if (dc_tgiam_sinvoice.Equals("1"))
                            {
                                name23 = String.Format("Phiếu xuất điều chỉnh tăng cho phiếu xuất điện tử số {0} lập ngày {1}",
                           so_ctHD00000000303, ngay);
                            }
                            else
                            {
                                name23 = String.Format("Phiếu xuất điều chỉnh giảm cho phiếu xuất điện tử số {0} lập ngày {1}",
                           so_ctHD00000000303, ngay);
                            }
                        }
                        else
                        {
                            name23 = String.Format("Phiếu xuất điều chỉnh thông tin cho phiếu xuất điện tử số {0} lập ngày {1}",
                           so_ctHD00000000303, ngay);
                        }
                        break;
                    case 4:
                        name23 = String.Format("Phiếu xuất thay thế cho phiếu xuất điện tử số {0} lập ngày {1}",
                            so_ctHD00000000303, ngay);
                        break;
                }
                // name23 is only empty when st is 3 or 4 and no case above set it, so this guard
                // normally passes.
                if (!string.IsNullOrEmpty(name23))
                {
                    // thêm 1 dòng text chèn vào thông tin của bảng hàng hóa
                    DataRow row = dtItemInfo.NewRow();

                    // Numbered one past the copied detail rows. Example: three items and a
                    // discount line leave i at 4, so the note gets stt 5.
                    row["stt"] = i + 1;
                    row["ten_vt"] = name23;
                    // xu_ly is an int column here, so GetTinhChat's result must convert to an
                    // integer.
                    row["xu_ly"] = EVROTRO.GetTinhChat("2");
                    row["thue"] = 0;
                    dtItemInfo.Rows.Add(row);
                }
            }
            #endregion
            /// done----------------------------
            return data;
        }//end




        #endregion
        /// <summary>
        /// Loads path\assembyName.dll, creates namespace.class through its parameterless
        /// constructor and calls methodName. It returns the method's result, or null on any
        /// failure.
        /// </summary>
        public static object Process(String path, String assembyName, String className, String methodName, Object[] parameters)
        {
            object result = null;
            MethodInfo methodInfo = null;
            ConstructorInfo pluginCtor = null;
            Type objType;
            object classInstance;

            Type[] paramType;
            int i = 0;
            try
            {
                // A missing DLL appends a line to assembly_log.txt in the same folder and returns
                // null without loading anything.
                if (!File.Exists(path + @"\" + assembyName + ".dll"))
                {
                    using (StreamWriter log = new StreamWriter(path + @"\assembly_log.txt", true))
                    {
                        log.WriteLine(DateTime.Now + assembyName + ".dll is not exist.");
                    }
                    return null;
                }
                // The type is looked up as "assembly.class". A missing type gives null, and the
                // failure after it is swallowed below.
                objType = Assembly.LoadFrom(path + @"\" + assembyName + ".dll").GetType(assembyName + "." + className);

                // One slot per argument. A null argument leaves its slot null, which makes
                // GetMethod throw, so the call is skipped.
                paramType = new Type[parameters.GetUpperBound(0) + 1];
                foreach (object param in parameters)
                {
                    if (param != null)
                    {
                        paramType[i] = param.GetType();
                    }
                    i++;
                }
                
                // The overload is chosen by the arguments' runtime types. Example: (DataSet,
                // DataSet, Dictionary<string,string>) must match the plug-in's signature exactly.
                methodInfo = objType.GetMethod(methodName, paramType);

                pluginCtor = objType.GetConstructor(Type.EmptyTypes);

                classInstance = pluginCtor.Invoke(null);


                // Exceptions from the plug-in itself are swallowed as well, leaving result null.
                result = methodInfo.Invoke(classInstance, parameters);

            }
            catch (Exception)
            { 
            }
            finally
            {
                // Clearing the locals does not unload the assembly.
                methodInfo = null;
                pluginCtor = null;
                classInstance = null;
                objType = null;
                paramType = null;
            }
            return result;
        }
        #region datacustomize ncc 635
        /// <summary>
        /// ncc 635
        /// </summary>
        /// <param name="data0"></param>
        /// <param name="dsFilter"></param>
        /// <returns></returns>
        static DataSet DataCustomize(DataSet data0, DataSet dsFilter)
        {
            #region sql done master detail data source ncc 635
            string spnr = ((JalroTra.StartupBase.SysObj.GetOption("M_INV_CUS_PH")).ToString().Trim());
            string spnr2 = ((JalroTra.StartupBase.SysObj.GetOption("M_INV_CUS_CT")).ToString().Trim());
            // Split always returns at least one element, so the check on the option text is what
            // skips the step when it is empty.
            string[] phchars = spnr.Split(';');
            string[] ctchars = spnr2.Split(';');
            if (phchars.Count() > 0 && spnr != string.Empty)
            {
                if (data0.Tables.Contains("Master"))
                {
                    foreach (string rowchar in phchars)
                    {
                        // Each listed header column missing from Master is added with the source
                        // column's type, but only if the filtered header has that column.
                        if (!data0.Tables["Master"].Columns.Contains(rowchar))
                        {
                            if (dsFilter.Tables[0].Columns.Contains(rowchar))
                            {
                                var typecol = dsFilter.Tables[0].Columns[rowchar].DataType;
                                if (!data0.Tables["Master"].Columns.Contains(rowchar)) data0.Tables["Master"].Columns.Add(rowchar, typecol);
                            }
                        }
                    }//END FOR EACH
                    // Each Master row takes the listed values from the first filtered header row
                    // with the same stt_rec; without a match, the values stay DBNull.
                    for (int i = 0; i < data0.Tables["Master"].Rows.Count; i++)
                    {
                        var MaVuViec = data0.Tables["Master"].Rows[i]["stt_rec"].ToString().Trim();
                        foreach (string rowchar in phchars)
                        {
                            if (data0.Tables["Master"].Columns.Contains(rowchar))
                            {
                                List<DataRow> tmp = new List<DataRow>();
                                DataRow[] nei = dsFilter.Tables[0].Select();
                                tmp = nei.Where(x => x["stt_rec"].ToString().Trim() == MaVuViec).ToList();
                                if (tmp.Count > 0)
                                    data0.Tables["Master"].Rows[i][rowchar] = tmp.FirstOrDefault()[rowchar];
                            }
                        }//END SET FOR EACH
                    }//END EACH MASTER
                }//END CHECK LAST DSMASTER
            }//END CHECK SQL VALUESET

            if (ctchars.Count() > 0 && spnr2 != string.Empty)
            {
                if (data0.Tables.Contains("detail"))
                {
                    // Only rows that exist now are filled; later steps that add lines find the
                    // columns empty there.
                    int soLinhDetail = data0.Tables["detail"].Rows.Count;
                    foreach (string rowchar in ctchars)
                    {
                        if (!data0.Tables["detail"].Columns.Contains(rowchar))
                        {
                            // Every listed line column must exist in the filtered lines, otherwise
                            // Columns[rowchar] is null and the type lookup throws.
                            var typecol = dsFilter.Tables[1].Columns[rowchar].DataType;
                            data0.Tables["detail"].Columns.Add(rowchar, typecol);
                        }
                    }//END FOREACH
                    // Copies by position: detail row j gets source line j. This holds because
                    // PrepareData adds one detail row per source line, in order, before any extra
                    // lines.
                    for (int j = 0; j < soLinhDetail; j++)
                    {
                        foreach (string rowchar in ctchars)
                        {
                            // Example: three source lines plus a discount line leave detail row 3
                            // unchanged.
                            if (!(j > (dsFilter.Tables[1].Rows.Count - 1))) // tránh lỗi Index was outside the bounds of the array
                                data0.Tables["detail"].Rows[j][rowchar] = dsFilter.Tables[1].Rows[j][rowchar];
                        }//END DEFINE FIELD FOR EACH
                    }//END ASSIGN STRUC TO EACH FIELD
                    
                }//END CHECK DETAIL
            }//END SQL
            /// customize for pattern camel case serial
            if (!data0.Tables["Master"].Columns.Contains("mau_hddt"))
            {
                // Adds the column only when Master lacks it, typing it like the filtered header's
                // mau_hddt, which must then exist.
                var typecol = dsFilter.Tables[0].Columns["mau_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("mau_hddt", typecol);
            }
            // Form and serial always come from EVROTRO.pattern and EVROTRO.serial, replacing what
            // PrepareData set. Master row 0 must exist.
            data0.Tables["Master"].Rows[0]["mau_hddt"] = EVROTRO.pattern;
            if (!data0.Tables["Master"].Columns.Contains("so_seri_hddt"))
            {
                var typecol = dsFilter.Tables[0].Columns["so_seri_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_seri_hddt", typecol);
            }
            data0.Tables["Master"].Rows[0]["so_seri_hddt"] = EVROTRO.serial;
            if (!data0.Tables["Master"].Columns.Contains("so_ct_hddt"))
            {
                var typecol = dsFilter.Tables[0].Columns["so_ct_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_ct_hddt", typecol);
            }
            // so_ct_hddt comes from the filtered header's own so_ct_hddt, replacing the
            // so_ct_hddt0 value PrepareData wrote; that source column must exist.
            data0.Tables["Master"].Rows[0]["so_ct_hddt"] = dsFilter.Tables[0].Rows[0]["so_ct_hddt"];
            /// done customize EXPRESS
            #endregion

            return data0;
        }
        #endregion
        #region datacustomize dùng data ncc 635
        /// <summary>
        /// ncc 635
        /// </summary>
        /// <param name="data0"></param>
        /// <param name="dsFilter"></param>
        /// <returns></returns>
        static DataSet DataCustomize2(DataSet data0, DataSet dsFilter)
        {
            // An empty M_CUST_HDDT option returns the set unchanged.
            var spnr = ((JalroTra.StartupBase.SysObj.GetOption("M_CUST_HDDT")).ToString().Trim()); 
            if (String.IsNullOrEmpty(spnr)) return data0;
            {
                // Temporary ma_ct columns let each entry be limited to one voucher code; they are
                // removed before returning.
                if (!data0.Tables["Master"].Columns.Contains("ma_ct")) data0.Tables["Master"].Columns.Add("ma_ct");
                if (!data0.Tables["detail"].Columns.Contains("ma_ct")) data0.Tables["detail"].Columns.Add("ma_ct");
                foreach (DataRow row0 in data0.Tables["Master"].Rows)
                {
                    // dsFilter holds the ToTable copies, which keep the source table names, so the
                    // source header and lines must be named tbMain and tbDetail.
                    foreach (DataRow row1 in dsFilter.Tables["tbMain"].Rows)
                    {
                        if (row0["stt_rec"].ToString().Equals(row1["stt_rec"].ToString()))
                        {
                            row0["ma_ct"] = row1["ma_ct"];
                            break;
                        }
                    }
                }
                foreach (DataRow row0 in data0.Tables["detail"].Rows)
                {
                    // No break here, so when several lines match, the last one's ma_ct is kept.
                    foreach (DataRow row1 in dsFilter.Tables["tbDetail"].Rows)
                    {
                        if (row0["key"].ToString().Equals(row1["stt_rec"].ToString()))
                        {
                            row0["ma_ct"] = row1["ma_ct"];
                        }
                    }
                }
                data0.AcceptChanges();

                #region sql done master detail data source ncc 635
                // Entries are separated by ';' and look like "CHECK=SIDE?target:source". CHECK is
                // "ALL" or a voucher code; SIDE "PH" writes Master and anything else writes lines.
                // Example: "ALL=PH?ghi_chu0:dien_giai" copies tbMain's dien_giai into Master
                // ghi_chu0.
                string[] formatschar = spnr.Split(';');
                foreach (string rowchar in formatschar)
                {
                    var checkchar = rowchar.Split('=')[0];
                    var ho_wP = rowchar.Split('=')[1];
                    bool isP = ho_wP.Split('?')[0].Equals("PH");
                    var rowname = ho_wP.Split('?')[1];
                    var colName = rowname.Split(':')[0];


                    var ho_wDetail = rowchar.Split('=')[1];
                    
                    var rowname0 = ho_wDetail.Split('?')[1];
                    var colName0 = rowname0.Split(':')[1];
                    //define working on master
                    if (isP)
                    {
                        // Header entries copy the source value only when it is not blank, reading
                        // it from tbMain row 0.
                        var valueInHoWer = dsFilter.Tables["tbMain"].Rows[0][colName0].ToString();
                        if (checkchar.Equals("ALL"))
                        {
                            if (!string.IsNullOrEmpty(valueInHoWer)) data0.Tables["Master"].Rows[0][colName] = valueInHoWer;
                        }
                        else if (checkchar.Equals(data0.Tables["Master"].Rows[0]["ma_ct"].ToString()))
                        {
                            if (!string.IsNullOrEmpty(valueInHoWer)) data0.Tables["Master"].Rows[0][colName] = valueInHoWer;
                        }
                    }
                    else//define working on detail
                    {
                        // Line entries first overwrite the target column in tbDetail with the
                        // source column, where CHECK matches. string.Equals(object) is true only
                        // for a string of the same value, so a DBNull ma_ct never matches. These
                        // edits persist for later entries.
                        foreach (DataRow row1 in dsFilter.Tables["tbDetail"].Rows)
                        {
                            if (data0.Tables["detail"].Columns.Contains(colName) && dsFilter.Tables["tbDetail"].Columns.Contains(colName)
                                && dsFilter.Tables["tbDetail"].Columns.Contains(colName0))
                            {
                                var valueInHoWer = row1[colName0].ToString();
                                if (checkchar.Equals("ALL"))
                                {
                                    if (!string.IsNullOrEmpty(valueInHoWer)) row1[colName] = valueInHoWer;
                                }
                                else if (checkchar.Equals(row1["ma_ct"]))
                                {
                                    if (!string.IsNullOrEmpty(valueInHoWer)) row1[colName] = valueInHoWer;
                                }
                            }
                        }
                        dsFilter.Tables["tbDetail"].AcceptChanges();
                        // Then copies the target column by position from tbDetail into the detail
                        // rows. This loop has no column check, so the target must exist in both
                        // tables.
                        for (int j = 0; j < data0.Tables["detail"].Rows.Count; j++)
                        {
                            if (dsFilter.Tables["tbDetail"].Rows.Count > j) data0.Tables["detail"].Rows[j][colName] = dsFilter.Tables["tbDetail"].Rows[j][colName];
                        }
                        data0.Tables["detail"].AcceptChanges();
                    }

                }//END FOR EACH
                // Dropping the helper columns returns the Master and detail tables to the schema
                // they had on entry, plus any columns the option entries required.
                data0.Tables["Master"].Columns.Remove("ma_ct");
                data0.Tables["detail"].Columns.Remove("ma_ct");
                data0.AcceptChanges();

                return data0;
                #endregion
            }//END CHECK LAST DSMASTER

        }
        #endregion

    }
}
