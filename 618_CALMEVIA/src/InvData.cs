/*
 * Builds the invoice data for one source record in static DataTables, for later code to read from
 * the static field data. CreateStruct defines the Master and detail tables for a status value st.
 * PrepareData filters the caller's header and line tables down to one stt_rec, fills one Master
 * row and the detail rows, then passes the set through a chain of reshaping steps, each of which
 * may replace data. All state is static, so CreateStruct must run before every PrepareData call,
 * with the same st and the same global flags. PrepareDataSInvoice rebuilds the result into named
 * sections for partner 7. Process calls a method in an external assembly by reflection, and
 * DataCustomize and DataCustomize2 copy option-listed columns from the source rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Reflection;
using FA11Einvoice;
using static CALMEVIA.CALMEVIA;

namespace CALMEVIA
{
    class InvData
    {
        #region DataStructure

        /// <summary>
        /// Header table. PrepareData adds at most one row to it per call, built from the first
        /// filtered source header row. Its columns depend on the flags CreateStruct saw, and
        /// several columns are added later by PrepareData itself when they are missing.
        /// </summary>
        public static DataTable dtMaster;
        /// <summary>
        /// Line table. Each filtered source detail row yields one row here. PrepareData then
        /// appends discount, note and PO rows, and the per-rate discount step can add more, all
        /// carrying the header stt_rec in key.
        /// </summary>
        public static DataTable dtDetail;
        /// <summary>
        /// Result set shared with callers. CreateStruct creates it with Master and detail.
        /// PrepareData may add an option table, and then replaces it with whatever DataCustomize,
        /// the tax and partner passes, PrepareDataSInvoice and the CALMEVIA0 plug-in return.
        /// </summary>
        public static DataSet data;

        /// <summary>
        /// Copies of the caller's first and second tables, narrowed to one stt_rec by PrepareData.
        /// The normalising steps edit these copies, not the caller's rows, although DataCustomize2
        /// can write back into them.
        /// </summary>
        public static DataTable TablePH;
        public static DataTable TableCT;
        /// <summary>
        /// Name/value pairs built only for partner 4: invoiceKey when set, then voucherBook,
        /// invoiceForm and invoiceSerial, chosen from the result of FInvoice.GetQsEx.
        /// </summary>
        public static DataTable TableOption;

        /// <summary>
        /// Sections filled only by PrepareDataSInvoice. Each table is recreated on every call to it
        /// and placed in a fresh data set, so values from an earlier invoice never carry over.
        /// </summary>
        public static DataTable dtGeneralInvoiceInfo;
        public static DataTable dtBuyerInfo;
        public static DataTable dtSellerInfo;
        public static DataTable dtPayments;
        public static DataTable dtItemInfo;
        public static DataTable dtSummarizeInfo;
        public static DataTable dtTaxBreakdowns;
        /// <summary>
        /// Created only when Type_HD is ISSUE; otherwise it keeps whatever an earlier call left,
        /// and it is not part of the new data set.
        /// </summary>
        public static DataTable dtMetadata;

        /// <summary>
        /// Added to the partner 4 option table as invoiceKey when not empty. Code here only reads
        /// it and never clears it, so its value persists across calls until other code changes it.
        /// </summary>
        public static string InvoiceKey = string.Empty;
        /// <summary>
        /// Set by PrepareData for partner 7 with st 3: "1" for HD8, HDR and HD7 with is_dc_tang,
        /// "2" for HD3, HD4, HD5, PNF and HD7 with is_dc_giam. PrepareDataSInvoice reads it only
        /// when loai_dc is "1", which is exactly the set of cases that assign it, so a stale value
        /// from an earlier call is not read.
        /// </summary>
        public static string dc_tgiam_sinvoice = string.Empty;

        /// <summary>
        /// Recreates dtMaster, dtDetail and data from scratch, so rows and the partner 4 option
        /// table from an earlier invoice are dropped. The column list mirrors what PrepareData
        /// writes: st 3 and 4 add the columns that reference an earlier invoice, and st 9 adds
        /// ghi_chu_huy. EInfo.Partner, Type_HD, M_NHIEU_TS, IsNhieuts(VoucherCode) and the
        /// NCC635/M_SD_QD635 pair add the rest. A column missing here makes PrepareData throw when
        /// it writes to it.
        /// </summary>
        public static void CreateStruct(int st)
        {
            // The names Master and detail are the keys that DataCustomize, DataCustomize2 and
            // PrepareDataSInvoice use to look these tables up, so they must stay as written.
            dtMaster = new DataTable("Master");            
            dtDetail = new DataTable("detail");

            // A fresh DataSet on every call is also what lets PrepareData add a table named option
            // again. Adding a second table with the same name to one DataSet throws
            // DuplicateNameException.
            data = new DataSet();
            data.Tables.Add(dtMaster);
            data.Tables.Add(dtDetail);

            // key carries the header stt_rec in both tables. The per-rate discount step matches
            // detail rows to their Master row through it.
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

            // Typed as decimal so totals can be negated and added directly. Columns added without
            // a type are strings and receive text.
            dtMaster.Columns.Add("t_tt", typeof(decimal));

            dtMaster.Columns.Add("t_tien", typeof(decimal));

            // Partner 4 buyer and free-text columns. PrepareData copies them near its end from
            // same-named header columns without checking that the source has them.
            if (EInfo.Partner == 4)
            {
                dtMaster.Columns.Add("so_cmnd");
                dtMaster.Columns.Add("so_hc");
                dtMaster.Columns.Add("ma_dv_mua");
                dtMaster.Columns.Add("gc_td4");
                dtMaster.Columns.Add("gc_td5");
                dtMaster.Columns.Add("gc_td6");
                dtMaster.Columns.Add("gc_td7");
                dtMaster.Columns.Add("gc_td8");
                dtMaster.Columns.Add("gc_td9");                
            }

            // PrepareData sets loai_ph_ck to 1 whenever this column exists, so for partner 4 it is
            // always 1.
            if (EInfo.Partner == 4)
                dtMaster.Columns.Add("loai_ph_ck", typeof(int));

            // Exists only in preview for partner 1 with st 3 or 4. PrepareData writes stt_rec_dc
            // under the same preview, partner and st conditions.
            if (EInfo.IsPreview == 1 && EInfo.Partner == 1 && (st == 3 || st == 4))
                dtMaster.Columns.Add("stt_rec_dc");


            // Per-rate tax totals, default 0. PrepareData writes them only under the same
            // M_NHIEU_TS == 1 check, so their presence and their filling stay in step.
            if (M_NHIEU_TS == 1)
            {
                DataColumn thuefree = new DataColumn("t_thuefree", typeof(decimal));
                thuefree.DefaultValue = 0;
                DataColumn thue0 = new DataColumn("t_thue0", typeof(decimal));
                thue0.DefaultValue = 0;
                DataColumn thue5 = new DataColumn("t_thue5", typeof(decimal));
                thue5.DefaultValue = 0;
                DataColumn thue35 = new DataColumn("t_thue35", typeof(decimal));
                thue35.DefaultValue = 0;
                DataColumn thue07 = new DataColumn("t_thue07", typeof(decimal));
                thue07.DefaultValue = 0;
                DataColumn thue8 = new DataColumn("t_thue8", typeof(decimal));
                thue8.DefaultValue = 0;
                DataColumn thue8vnpt = new DataColumn("t_thue8_vnpt", typeof(decimal));
                thue8vnpt.DefaultValue = 0;
                DataColumn thue10vnpt = new DataColumn("t_thue10_vnpt", typeof(decimal));
                thue10vnpt.DefaultValue = 0;

                dtMaster.Columns.Add(thuefree);
                dtMaster.Columns.Add(thue0);
                dtMaster.Columns.Add(thue5);
                dtMaster.Columns.Add(thue35);
                dtMaster.Columns.Add(thue07);
                dtMaster.Columns.Add(thue8);
                dtMaster.Columns.Add(thue8vnpt);
                dtMaster.Columns.Add(thue10vnpt);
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

            dtMaster.Columns.Add("mau_hddt");
            dtMaster.Columns.Add("so_seri_hddt");
            dtMaster.Columns.Add("so_ct_hddt");

            dtMaster.Columns.Add("fax");
            dtMaster.Columns.Add("ma_nt");
            dtMaster.Columns.Add("loai_kh");
            dtMaster.Columns.Add("user_name");
            dtMaster.Columns.Add("ma_tt");

            dtMaster.Columns.Add("ma_hddt");
            dtMaster.Columns.Add("ghi_chu0");
            dtMaster.Columns.Add("gc_thue");
            dtMaster.Columns.Add("ghi_chu_hddt");
            dtMaster.Columns.Add("gc_dc_hddt");
            dtMaster.Columns.Add("ty_gia", typeof(decimal));            

            // Only a st 9 document gets ghi_chu_huy; PrepareData never fills it, so other code is
            // expected to.
            if (st.Equals(9))
                dtMaster.Columns.Add("ghi_chu_huy");

            // Reference columns for st 3 and 4. For partners 5 and 7, PrepareData fills
            // ngay_ct_dc, so_ct_dc, id_ct_dc, ghi_chu_dc and ngay_hddt00 only under these st
            // values.
            if (st.Equals(4) || st.Equals(3))
            {
                dtMaster.Columns.Add("ngay_ct_dc");
                dtMaster.Columns.Add("so_ct_dc");
                dtMaster.Columns.Add("id_ct_dc");
                dtMaster.Columns.Add("ghi_chu_dc");
                dtMaster.Columns.Add("ngay_hddt0");                
                dtMaster.Columns.Add("ngay_hddt00");
            }

            dtMaster.Columns.Add("ma_loai_hd");
            dtMaster.Columns.Add("trang_thai_tt", typeof(bool));
            dtMaster.Columns.Add("cho_phep_tra_cuu", typeof(bool));
            dtMaster.Columns.Add("trang_thai_dc");
            dtMaster.Columns.Add("ghi_chu_dc_tt");
            // Partner 1 writes an int (2, 3 or 4) into loai_dc, so its column is decimal. Partner
            // 7 writes the text "1" or "2" into a string column.
            if (EInfo.Partner != 1)
                dtMaster.Columns.Add("loai_dc");
            else
                dtMaster.Columns.Add("loai_dc", typeof(decimal));

            // t_tien_1 receives a copy of t_tien after any sign change. t_thue_dc is never written
            // by this class, so it is left for other steps.
            dtMaster.Columns.Add("t_tien_1", typeof(decimal));
            dtMaster.Columns.Add("t_thue_dc", typeof(decimal));

            // Partner 7 st 3 summary flags. PrepareDataSInvoice copies them by name into its own
            // summary table and then sets them to fixed values.
            if (EInfo.Partner == 7)
            {
                if (st.Equals(3))
                {
                    dtMaster.Columns.Add("total_amount_pos", typeof(bool));
                    dtMaster.Columns.Add("total_tax_amount_pos", typeof(bool));
                    dtMaster.Columns.Add("thue_am_duong", typeof(bool));

                    dtMaster.Columns.Add("ck_dc", typeof(decimal));
                    dtMaster.Columns.Add("ck_am_duong", typeof(bool));
                }
            }

            // Transfer-order columns for ISSUE documents. PrepareData fills each from the
            // same-named header column without a Contains check, so ISSUE sources must carry all
            // of them.
            if (Type_HD.Equals("ISSUE"))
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
            
            // reason exists only for partner 4 INVOICES with st 3 or 4. PrepareData copies it only
            // when both this table and the source header have it.
            if (Type_HD == "INVOICES")
            {
                if (EInfo.Partner == 4)
                {
                    if (st == 3 || st == 4)
                        dtMaster.Columns.Add("reason");
                }
            }

            dtDetail.Columns.Add("key");
            // stt is the 1-based line number PrepareData assigns in source order. Appended
            // discount rows get ii only for partner 7.
            dtDetail.Columns.Add("stt", typeof(int));
            dtDetail.Columns.Add("stt_rec0");
            dtDetail.Columns.Add("ma_vt");
            dtDetail.Columns.Add("ten_vt");

            dtDetail.Columns.Add("dvt");
            // Quantities, prices and amounts are decimals, so sign flips and sums work on numbers.
            // PrepareData stores 0 rather than null when a source value is empty.
            dtDetail.Columns.Add("so_luong", typeof (decimal));
            dtDetail.Columns.Add("so_luong_nhap", typeof(decimal));

            dtDetail.Columns.Add("gia", typeof(decimal));
            dtDetail.Columns.Add("tien", typeof(decimal));

            dtDetail.Columns.Add("thue", typeof(decimal));

            dtDetail.Columns.Add("tl_ck", typeof(decimal));
            dtDetail.Columns.Add("ck", typeof(decimal));

            dtDetail.Columns.Add("km_ck", typeof(decimal));

            dtDetail.Columns.Add("t_tt", typeof(decimal));
            // tang_giam is set from the voucher code switch; HD7 reads the header flags is_dc_tang
            // and is_dc_giam.
            dtDetail.Columns.Add("tang_giam", typeof(bool));
            dtDetail.Columns.Add("is_tax", typeof(bool));

            // Partner 4 transport and sender columns. When any of them is non-empty, PrepareData
            // sets xu_ly to "5".
            if (EInfo.Partner == 4)
            {
                dtDetail.Columns.Add("so_khung");
                dtDetail.Columns.Add("so_may");
                dtDetail.Columns.Add("bien_kiem_soat_ptvc");
                dtDetail.Columns.Add("ten_nguoi_gui_hang");
                dtDetail.Columns.Add("dc_nguoi_gui_hang");
                dtDetail.Columns.Add("mst_nguoi_gui_hang");
                dtDetail.Columns.Add("sodd_nguoi_gui_hang");
            }

            // Per-line rate column. PrepareData writes it under the same partner or multi-rate
            // test, and also requires the source to have thue_suati.
            if (EInfo.Partner == 4 || IsNhieuts(VoucherCode))
                dtDetail.Columns.Add("thue_suati", typeof(decimal));

            // Per-line loai_dc exists only for st 3; nothing in this class writes it.
            if (st.Equals(3))
                dtDetail.Columns.Add("loai_dc", typeof(int));
            
            // xu_ly as text when partner is in NCC635 and M_SD_QD635 is "1". PrepareData writes
            // GetTinhChat results into it under the same test.
            if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))    
            {
                dtDetail.Columns.Add("xu_ly");
            }

            // Partner 7 gets xu_ly as an int column; the appended discount row for partner 7
            // stores the literal 3 in it.
            if (EInfo.Partner == 7)
            {
                dtDetail.Columns.Add("xu_ly", typeof(int));
            }

            // Receives a source ma_loai only when it is "90" or "05"; other rows leave it null.
            dtDetail.Columns.Add("ma_loai");
        }

        /// <summary>
        /// Fills dtMaster and dtDetail for one stt_rec from ds, whose first table holds header rows
        /// and whose second holds line rows, and leaves the final result in data. st must equal the
        /// value given to CreateStruct. The steps run in a fixed order: filter and normalise the
        /// source, build detail rows and tax sums, append discount, note and PO rows, build the
        /// header row, then DataCustomize, the tax passes, the partner passes, DataCustomize2, the
        /// plug-in, and three final adjustments.
        /// </summary>
        public static void PrepareData(DataSet ds, string stt_rec, int st)
        {
            // Holds the two filtered copies. It is passed to DataCustomize and DataCustomize2, and
            // is used by the PO lookup.
            DataSet source = new DataSet();

            // Only the first two tables of ds are used. DataCustomize2 later looks up tables named
            // tbMain and tbDetail in these copies, and ToTable keeps the source table name, so the
            // caller's tables must carry those names for that step.
            TablePH = ds.Tables[0];
            TableCT = ds.Tables[1];

            // stt_rec is placed in quotes, so it is matched as text. The RowFilter stays set on
            // the caller's DefaultView after this method returns.
            TablePH.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            TableCT.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            // ToTable copies only the rows the filter lets through. From here on, TablePH and
            // TableCT are standalone copies.
            TablePH = TablePH.DefaultView.ToTable();
            TableCT = TableCT.DefaultView.ToTable();

            // For ISSUE documents with voucher codes PXV or PXE, the customer name columns are
            // blanked to "-". The Master row later also gets ma_kh and ten_kh set to "-" for the
            // same codes.
            if (Type_HD.Equals("ISSUE"))
            {
                if (VoucherCode.Equals("PXV") || VoucherCode.Equals("PXE"))
                {
                    for (int i = 0; i < TablePH.Rows.Count; i++)
                    {
                        if (TablePH.Columns.Contains("ten_kh"))
                        {
                            TablePH.Rows[i]["ten_kh"] = "-";
                        }

                        if (TablePH.Columns.Contains("ten_kh2"))
                        {
                            TablePH.Rows[i]["ten_kh2"] = "-";
                        }
                    }

                    // Commits the overwritten names as the rows' current values.
                    TablePH.AcceptChanges();
                }
            }


            // For these INVOICES voucher codes, ten_kh is replaced by ten_kh_hddt, but only when
            // the source has both columns.
            if (Type_HD.Equals("INVOICES"))
            {
                string[] ListMaCT = { "HDA", "HD1", "HD3", "PNF","HD8","HD4","HD5","PNF","HDR","PXF" };

                if (ListMaCT.Any(x=>x == VoucherCode))
                {
                    for (int i = 0; i < TablePH.Rows.Count; i++)
                    {
                        if (TablePH.Columns.Contains("ten_kh"))
                            if (TablePH.Columns.Contains("ten_kh_hddt"))
                                TablePH.Rows[i]["ten_kh"] = TablePH.Rows[i]["ten_kh_hddt"];
                    }

                    TablePH.AcceptChanges();
                }
            }

            // mnt receives the header ma_nt and is passed to the amount-in-words call; an empty
            // value is read as VND there.
            string mnt = string.Empty;
            // hddt_ma_thue_min ends up as the tax code the header uses, and hddt_suat_min as the
            // rate a multi-rate voucher puts in thue_suat.
            string hddt_ma_thue_min = string.Empty;
            decimal hddt_suat_min = 100;
            decimal hddt_suat_bt = 0;
            
            // ssumkct is replaced, not added to: it holds -1, -2 or -3 for the last line whose
            // code matched one of the three no-tax constants, and -1 when none did. The other
            // variables sum line tax per rate bucket.
            decimal ssumkct = -1;
            decimal ssum0ct = 0;
            decimal ssum5ct = 0;
            decimal ssum35ct = 0;
            decimal ssum07ct = 0;
            decimal ssum8ct = 0;
            decimal ssum8vnptct = 0;
            decimal ssum10vnptct = 0;

            source.Tables.Clear();
            source.Tables.Add(TablePH);
            source.Tables.Add(TableCT);

            // Partner 4 receives an extra name/value table in data. Each value is written as a row
            // with name and value columns.
            if (EInfo.Partner == 4)
            {
                TableOption = new DataTable("option");
                TableOption.Columns.Add("name");
                TableOption.Columns.Add("value");

                if (InvoiceKey != string.Empty)
                    TableOption.Rows.Add(new object[] { "invoiceKey", InvoiceKey });
                
                // Reads ma_qs from the first header row. This and every later TablePH.Rows[0] read
                // assume that at least one header row matched stt_rec.
                M_MA_QS = TablePH.Rows[0]["ma_qs"].ToString().Trim();

                Object[] quyensohds = FInvoice.GetQsEx(M_MA_QS);
                // When element 0 of the GetQsEx result is true, elements 2 and 3 give invoiceForm
                // and invoiceSerial and voucherBook is left blank. Otherwise element 1 gives
                // voucherBook and the other two are blank.
                if (JalroTra.Sys.Data.ToBool(quyensohds[0]))
                {
                    TableOption.Rows.Add(new object[] { "voucherBook", "" });
                    TableOption.Rows.Add(new object[] { "invoiceForm", (string)quyensohds[2] });
                    TableOption.Rows.Add(new object[] { "invoiceSerial", (string)quyensohds[3] });
                }
                else
                {
                    TableOption.Rows.Add(new object[] { "voucherBook", (string)quyensohds[1] });
                    TableOption.Rows.Add(new object[] { "invoiceForm", "" });
                    TableOption.Rows.Add(new object[] { "invoiceSerial", "" });
                }
                
                // This Add throws if data already holds an option table. That is one reason
                // CreateStruct must recreate data before each call.
                data.Tables.Add(TableOption);
            }
            
            // INVOICES lines without a tax code get code "KT" and rate -1. Partner 4 HD7 lines
            // keep the empty code and get rate -9. This lets the Min below and the later rate
            // mapping see a number on every line.
            if (Type_HD.Equals("INVOICES"))
            {
                foreach (DataRow dr in TableCT.Rows)
                {
                    if (string.IsNullOrEmpty(dr["ma_thue_i"].ToString().Trim()))
                    {
                        if (EInfo.Partner != 4 || VoucherCode != "HD7")
                        {
                            dr["ma_thue_i"] = "KT";
                            dr["thue_suati"] = -1;
                        }
                        else dr["thue_suati"] = -9;
                    }
                }

                TableCT.AcceptChanges();
            }

            // Starting rate for the multi-rate scan. Enumerable.Min throws on an empty sequence,
            // so at least one detail row must exist for stt_rec.
            hddt_suat_min = TableCT.AsEnumerable().Min(x => JalroTra.Sys.Data.ToDec(x["thue_suati"]));

            // The presence of a ma_loai column in the source lines turns on the "90" and "05"
            // handling below.
            bool IsHKD = TableCT.Columns.Contains("ma_loai");
            if (TableCT.Rows.Count > 0)
            {
                // ii numbers the output lines from 1 in source order. After the loop it is one
                // past the last line, which is the number the partner 7 discount row takes.
                int ii = 1;

                for (int i = 0; i < TableCT.Rows.Count; i++)
                {
                    // A ma_loai "90" line has its amount sign flipped and its tax cleared before
                    // it is copied. For example, tien2 200 becomes -200 and thue becomes 0.
                    if (IsHKD && TableCT.Rows[i]["ma_loai"].ToString().Trim() == "90")
                    {
                        if (TableCT.Columns.Contains("tien2")) TableCT.Rows[i]["tien2"] = -ParseDecimal(TableCT.Rows[i]["tien2"], 0);
                        if (TableCT.Columns.Contains("tien_nt2")) TableCT.Rows[i]["tien_nt2"] = -ParseDecimal(TableCT.Rows[i]["tien_nt2"], 0);

                        if (TableCT.Columns.Contains("thue")) TableCT.Rows[i]["thue"] = 0;
                        if (TableCT.Columns.Contains("thue_nt")) TableCT.Rows[i]["thue_nt"] = 0;
                    }

                    // Any rate at or above the current value replaces it, so hddt_suat_min climbs
                    // to the highest line rate. For example, rates 0, 5 and 10 start at 0 (the
                    // Min) and end at 10, and header thue_suat later receives 10.
                    if (IsNhieuts(VoucherCode))
                    {
                        decimal vat = ParseDecimal(TableCT.Rows[i]["thue_suati"], 0);

                        if (vat >= hddt_suat_min)
                        {
                            hddt_suat_min = vat;

                            // The first empty code sets "KT" once, except for partner 4 HD7. Once
                            // hddt_ma_thue_min holds a value, an empty code falls through to the
                            // numeric comparison instead.
                            if (string.IsNullOrEmpty(TableCT.Rows[i]["ma_thue_i"].ToString().Trim()) && string.IsNullOrEmpty(hddt_ma_thue_min))
                            {
                                if (EInfo.Partner != 4 || VoucherCode != "HD7")
                                    hddt_ma_thue_min = "KT";
                            }
                            else
                            {
                                // Code "00" is taken only when the current code parses to zero or
                                // below, or does not parse at all, because TryParse leaves 0 on
                                // failure.
                                if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim() == "00")
                                {
                                    decimal hddt_suat_min_tmp = 0;

                                    decimal.TryParse(hddt_ma_thue_min, out hddt_suat_min_tmp);

                                    if (hddt_suat_min_tmp <= 0)
                                        hddt_ma_thue_min = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                }
                                else
                                {
                                    // A numeric code replaces the current one when it is equal to
                                    // the current one and the current one is not "00", or when it
                                    // is positive and at least as large. For example, current "05"
                                    // with next "10" gives 10 ≥ 5, so the code becomes "10". Text
                                    // codes such as "KT" parse as 0.
                                    decimal next_hddt_suat_min = 0;
                                    decimal.TryParse(TableCT.Rows[i]["ma_thue_i"].ToString().Trim(), out next_hddt_suat_min);

                                    decimal hddt_suat_min_tmp = 0;
                                    decimal.TryParse(hddt_ma_thue_min, out hddt_suat_min_tmp);

                                    if (next_hddt_suat_min == hddt_suat_min_tmp && hddt_ma_thue_min != "00")
                                        hddt_ma_thue_min = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                    else if (next_hddt_suat_min > 0 && next_hddt_suat_min >= hddt_suat_min_tmp)
                                        hddt_ma_thue_min = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                }
                            }

                            decimal.TryParse(TableCT.Rows[i]["thue"].ToString().Trim(), out hddt_suat_bt);
                            // For HD4 and HD5, the header ma_thue receives the code of each
                            // qualifying line, so the last line that raised or kept the rate wins.
                            if (VoucherCode.Equals("HD4") || VoucherCode.Equals("HD5"))
                                TablePH.Rows[0]["ma_thue"] = TableCT.Rows[i]["ma_thue_i"];
                        }
                    }
                    DataRow dr = dtDetail.NewRow();

                    // ma_vt is copied only when non-empty; otherwise it stays null rather than an
                    // empty string.
                    if (TableCT.Columns.Contains("ma_vt"))
                    {
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["ma_vt"].ToString().Trim()))
                            dr["ma_vt"] = TableCT.Rows[i]["ma_vt"].ToString().Trim();
                    }

                    // Line type under the 635 flags: every line starts as GetTinhChat("1"). The
                    // checks below change that for adjustment vouchers without a linked sale
                    // (empty stt_rec_hdb) and for partner 4 lines flagged is_dc2ckck.
                    if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                    {
                        dr["xu_ly"] = GetTinhChat("1");

                        if ((VoucherCode == "HD3" || VoucherCode == "HD4" || VoucherCode == "HD5" || VoucherCode == "PNF") &&
                            string.IsNullOrEmpty(TableCT.Rows[i]["stt_rec_hdb"].ToString().Trim())) //điều chỉnh CK
                        {
                            // Partner 4 with M_AP_CK_CK "1" keeps type "1" for these lines;
                            // everyone else gets "3".
                            if (EInfo.Partner == 4 && M_AP_CK_CK == "1")
                                dr["xu_ly"] = GetTinhChat("1");
                            else
                                dr["xu_ly"] = GetTinhChat("3");
                        }

                        if (EInfo.Partner == 4 && TableCT.Columns.Contains("is_dc2ckck") && JalroTra.Sys.Data.ToBool(TableCT.Rows[i]["is_dc2ckck"]))
                        {
                            if (M_AP_CK_CK == "1")
                                dr["xu_ly"] = GetTinhChat("1");
                            else
                                dr["xu_ly"] = GetTinhChat("3");
                        }
                    }



                    // The output rate replaces the three special tax codes with -1, -2 and -3 in
                    // that order and otherwise copies the source rate text. A source line with an
                    // empty rate leaves the column null.
                    if ((EInfo.Partner == 4 || IsNhieuts(VoucherCode)) && TableCT.Columns.Contains("thue_suati"))
                    {
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue_suati"].ToString().Trim()))
                        {
                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_KHONG_THUE))
                                dr["thue_suati"] = -1;
                            else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_KO_TINH_THUE))
                                dr["thue_suati"] = -2;
                            else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_THUE_THUHO))
                                dr["thue_suati"] = -3;
                            else
                                dr["thue_suati"] = TableCT.Rows[i]["thue_suati"].ToString().Trim();
                        }
                    }

                    // Line tax comes from thue_nt under the foreign-currency condition used
                    // throughout this method: partner 1, 3, 4, 5 or 7, header ma_nt different from
                    // BaseCurrencyCode, and M_RELEASED_FC "1". In every other case the
                    // base-currency column is used.
                    if (TableCT.Columns.Contains("thue"))
                    {                        
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue"].ToString().Trim()))
                        {
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                            {
                                dr["thue"] = TableCT.Rows[i]["thue_nt"].ToString().Trim();
                            }
                            else
                                dr["thue"] = TableCT.Rows[i]["thue"].ToString().Trim();
                        }
        
                        // M_TACHGOP_3507 0 folds a 3.5 rate into the 5 sum and a 7 rate into the
                        // 10 sums, matched on the rate's printed text, which must be exactly "3.5"
                        // or "7". Any other value keeps separate 3.5 and 7 sums keyed on
                        // M_THUE_TS_35 and M_THUE_TS_07. Both schemes read the base-currency thue
                        // column and throw on non-numeric text.
                        if (M_TACHGOP_3507 == 0)
                        {
                            if (TableCT.Columns.Contains("ma_thue_i"))
                            {
                                if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_KHONG_THUE))
                                {
                                    ssumkct = -1;
                                }
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_KO_TINH_THUE))
                                {
                                    ssumkct = -2;
                                }
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_THUE_THUHO))
                                {
                                    ssumkct = -3;
                                }
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("00"))
                                    ssum0ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("05") || TableCT.Rows[i]["thue_suati"].ToString().Trim().Equals("3.5"))
                                    ssum5ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("8"))
                                {
                                    // Code "8" tax goes into ssum8ct and into a second sum that
                                    // holds only code 8.
                                    ssum8ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                    ssum8vnptct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                }
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("10") || TableCT.Rows[i]["thue_suati"].ToString().Trim().Equals("7"))
                                {
                                    // Code "10" tax is also added to ssum8ct, so t_thue8 carries
                                    // both 8 and 10 tax, while a separate sum holds only code 10.
                                    // For example, 8-rate tax 80 and 10-rate tax 100 give t_thue8
                                    // 180.
                                    ssum8ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                    ssum10vnptct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                }
                            }
                        }
                        else
                        {
                            // Same bucketing with separate codes. Here the 3.5 and 7 rates are
                            // recognised only by their codes M_THUE_TS_35 and M_THUE_TS_07, not by
                            // the rate text.
                            if (TableCT.Columns.Contains("ma_thue_i"))
                            {
                                if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_KHONG_THUE))
                                {
                                    ssumkct = -1;
                                }
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_KO_TINH_THUE))
                                {
                                    ssumkct = -2;
                                }
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_THUE_THUHO))
                                {
                                    ssumkct = -3;
                                }
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("00"))
                                    ssum0ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_THUE_TS_35))
                                    ssum35ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("05"))
                                    ssum5ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_THUE_TS_07))
                                    ssum07ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("8"))
                                {
                                    ssum8ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                    ssum8vnptct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                }
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("10"))
                                {
                                    ssum8ct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                    ssum10vnptct += Decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                                }
                            }
                        }
                    }
                    
                    // HDR, HD4 and HD5 lines take their description from dien_giaii instead of
                    // ten_vt.
                    if (VoucherCode.Equals("HDR") || VoucherCode.Equals("HD4") || VoucherCode.Equals("HD5"))
                        dr["ten_vt"] = TableCT.Rows[i]["dien_giaii"].ToString().Trim();
                    else
                        dr["ten_vt"] = TableCT.Rows[i]["ten_vt"].ToString().Trim();
                    // All vouchers except HD4 and HD5 take price and amount from gia2/tien2 when
                    // those columns exist and otherwise from gia/tien. HD4 and HD5 (the else
                    // branch) always use the *2 columns.
                    if (!VoucherCode.Equals("HD4") && !VoucherCode.Equals("HD5"))
                    {
                        dr["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();

                        dr["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim();
                        dr["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();

                        // Quantity defaults to 0. so_luong_nhap is never filled from the source
                        // here.
                        dr["so_luong"] = 0;
                        dr["so_luong_nhap"] = 0;

                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["so_luong"].ToString().Trim()))
                            dr["so_luong"] = Decimal.Parse(TableCT.Rows[i]["so_luong"].ToString().Trim());

                        dr["gia"] = 0;

                        // The gia2 column is preferred over gia. Under the foreign-currency
                        // condition gia_nt2 is used and parsed strictly; otherwise gia2 is parsed
                        // with a fallback of 0.
                        if (TableCT.Columns.Contains("gia2"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                            {
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                    || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                {
                                    dr["gia"] = Decimal.Parse(TableCT.Rows[i]["gia_nt2"].ToString().Trim());                                    
                                }
                                else
                                {
                                    decimal ddevgoods = 0;
                                    decimal.TryParse(TableCT.Rows[i]["gia2"].ToString().Trim(), out ddevgoods);
                                    dr["gia"] = ddevgoods;
                                }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                            {
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                    || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                {
                                    dr["gia"] = Decimal.Parse(TableCT.Rows[i]["gia_nt"].ToString().Trim());
                                }
                                else
                                {
                                    decimal ddevgoods = 0;
                                    decimal.TryParse(TableCT.Rows[i]["gia"].ToString().Trim(), out ddevgoods);
                                    dr["gia"] = ddevgoods;
                                }
                            }
                        }
                        // Amount defaults to 0 and follows the same column choice as price: tien2
                        // over tien, the _nt variant in foreign-currency mode.
                        dr["tien"] = 0;

                        if (TableCT.Columns.Contains("tien2"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                            {
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                    || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                {
                                    dr["tien"] = Decimal.Parse(TableCT.Rows[i]["tien_nt2"].ToString().Trim());
                                }
                                else
                                {
                                    decimal ddevsun = 0;
                                    decimal.TryParse(TableCT.Rows[i]["tien2"].ToString().Trim(), out ddevsun);
                                    dr["tien"] = ddevsun;
                                }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                            {
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                    || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                {
                                    dr["tien"] = Decimal.Parse(TableCT.Rows[i]["tien_nt"].ToString().Trim());
                                }
                                else
                                {
                                    decimal ddevsun = 0;
                                    decimal.TryParse(TableCT.Rows[i]["tien"].ToString().Trim(), out ddevsun);
                                    dr["tien"] = ddevsun;
                                }
                            }
                        }



                        // ISSUE documents redo price and amount. When system variable M_ADD_GIA_PX
                        // is not "1" they use gia/tien, otherwise gia2/tien2, each overwriting the
                        // value chosen above only when the source value is non-empty.
                        if (Type_HD.Equals("ISSUE"))
                        {
                            if (JalroTra.StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1") == false)
                            {
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                    || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                {
                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                                        dr["gia"] = Decimal.Parse(TableCT.Rows[i]["gia_nt"].ToString().Trim());

                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                                        dr["tien"] = Decimal.Parse(TableCT.Rows[i]["tien_nt"].ToString().Trim());
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                                        dr["gia"] = Decimal.Parse(TableCT.Rows[i]["gia"].ToString().Trim());

                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                                        dr["tien"] = Decimal.Parse(TableCT.Rows[i]["tien"].ToString().Trim());
                                }
                            }
                            else
                            {
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                    || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                {
                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                                        dr["gia"] = Decimal.Parse(TableCT.Rows[i]["gia_nt2"].ToString().Trim());

                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                                        dr["tien"] = Decimal.Parse(TableCT.Rows[i]["tien_nt2"].ToString().Trim());
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                                        dr["gia"] = Decimal.Parse(TableCT.Rows[i]["gia2"].ToString().Trim());

                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                                        dr["tien"] = Decimal.Parse(TableCT.Rows[i]["tien2"].ToString().Trim());
                                }
                            }
                        }

                        // Discount rate defaults to 0 and is copied only when the column exists
                        // and is non-empty.
                        dr["tl_ck"] = 0;
                        if (TableCT.Columns.Contains("tl_ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tl_ck"].ToString().Trim()))
                                dr["tl_ck"] = Decimal.Parse(TableCT.Rows[i]["tl_ck"].ToString().Trim());
                        }

                        // Line discount from ck, or from ck_nt in foreign-currency mode when that
                        // column exists. Both are parsed with a fallback of 0.
                        decimal ddiscount = 0;
                        if (TableCT.Columns.Contains("ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["ck"].ToString().Trim()))
                            {
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                    || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                {
                                    if (TableCT.Columns.Contains("ck_nt"))
                                        decimal.TryParse(TableCT.Rows[i]["ck_nt"].ToString().Trim(), out ddiscount);
                                }
                                else
                                    decimal.TryParse(TableCT.Rows[i]["ck"].ToString().Trim(), out ddiscount);
                            }
                        }
                        dr["ck"] = ddiscount;
                        // Partner 4 lines carry the amount net of discount. For example, tien 1000
                        // and ck 100 give 900.
                        if (EInfo.Partner == 4)
                            dr["tien"] = JalroTra.Sys.Data.ToDec(dr["tien"]) - ddiscount;

                        // Promotion marker km_ck. Under the 635 flags, values "1" to "4" turn the
                        // line type into GetTinhChat("2").
                        dr["km_ck"] = 0;
                        if (TableCT.Columns.Contains("km_ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim()))
                            {
                                dr["km_ck"] = Decimal.Parse(TableCT.Rows[i]["km_ck"].ToString().Trim());
                                if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                                {
                                    string[] kms = { "1", "2", "3", "4" };
                                    if (kms.Any(x => x == TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                    {
                                        dr["xu_ly"] = GetTinhChat("2");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // HD4 and HD5 branch: quantity, price and amount come from so_luong and
                        // gia2/tien2 (gia_nt2/tien_nt2 in foreign-currency mode), each with a
                        // fallback of 0. The ck column of the output row is not set in this
                        // branch.
                        dr["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();

                        dr["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim();
                        dr["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();

                        decimal ddsl = 0;
                        decimal.TryParse(TableCT.Rows[i]["so_luong"].ToString().Trim(), out ddsl);
                        dr["so_luong"] = ddsl;

                        dr["so_luong_nhap"] = 0;

                        decimal ddg = 0;
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                            || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                            decimal.TryParse(TableCT.Rows[i]["gia_nt2"].ToString().Trim(), out ddg);
                        else
                            decimal.TryParse(TableCT.Rows[i]["gia2"].ToString().Trim(), out ddg);
                        dr["gia"] = ddg;

                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                        {
                            decimal dtien = 0;
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                decimal.TryParse(TableCT.Rows[i]["tien_nt2"].ToString().Trim(), out dtien);
                            else
                                decimal.TryParse(TableCT.Rows[i]["tien2"].ToString().Trim(), out dtien);
                            dr["tien"] = dtien;
                        }
                        else
                            dr["tien"] = 0;

                        decimal ddiscount = 0;
                        if (TableCT.Columns.Contains("ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["ck"].ToString().Trim()))
                            {
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                    || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                {
                                    if (TableCT.Columns.Contains("ck_nt"))
                                        decimal.TryParse(TableCT.Rows[i]["ck_nt"].ToString().Trim(), out ddiscount);
                                }
                                else
                                    decimal.TryParse(TableCT.Rows[i]["ck"].ToString().Trim(), out ddiscount);
                            }
                        }
                        // Partner 4 again nets the discount into tien, as in the other branch.
                        if (EInfo.Partner == 4)
                            dr["tien"] = JalroTra.Sys.Data.ToDec(dr["tien"]) - ddiscount;

                        dr["km_ck"] = 0;
                        if (TableCT.Columns.Contains("km_ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim()))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                    dr["km_ck"] = Decimal.Parse(TableCT.Rows[i]["km_ck"].ToString().Trim());
                                if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                                {
                                    string[] kms = { "1", "2", "3", "4" };
                                    if (kms.Any(x => x == TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                    {
                                        dr["xu_ly"] = GetTinhChat("2");
                                    }
                                }
                            }
                        }
                    }

                    // tang_giam is false for HD3, HD4, HD5 and PNF and true for HD8 and HDR. HD7
                    // follows the header flags, false unless is_dc_tang is "1". Other voucher
                    // codes leave it null.
                    switch (VoucherCode)
                    {
                        case "HD3":
                        case "HD4":
                        case "HD5":
                        case "PNF":
                            dr["tang_giam"] = false;
                            break;
                        case "HD8":
                        case "HDR":
                            dr["tang_giam"] = true;
                            break;
                        case "HD7":
                            if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                            {
                                if (TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                    dr["tang_giam"] = true;
                                else if (TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                {
                                    dr["tang_giam"] = false;
                                }
                                else
                                    dr["tang_giam"] = false;
                            }

                            break;
                    }

                    // Under the 635 flags, an HD7 line with zero quantity, price, amount and tax
                    // becomes type GetTinhChat("4"). Any other HD7 line is reset to
                    // GetTinhChat("1") unless it already holds "3".
                    if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                    {                        
                        if (VoucherCode.Equals("HD7"))
                        {
                            decimal ddsl = 0;
                            decimal ddg = 0;
                            decimal ddt = 0;
                            decimal ddth = 0;

                            decimal.TryParse(dr["so_luong"].ToString(), out ddsl);
                            decimal.TryParse(dr["gia"].ToString(), out ddg);
                            decimal.TryParse(dr["tien"].ToString(), out ddt);
                            decimal.TryParse(dr["thue"].ToString(), out ddth);

                            if (ddsl == 0 && ddg == 0 && ddt == 0 && ddth == 0)
                                dr["xu_ly"] = GetTinhChat("4");
                            else if (dr["xu_ly"].ToString().Trim() != "3")
                                dr["xu_ly"] = GetTinhChat("1");
                        }
                    }

                    // Every source line is marked is_tax true and numbered with ii.
                    dr["stt"] = ii;
                    dr["is_tax"] = true;

                    // For st 3 with partner 1, 4 or 5, M_TT_AD_HDDT "2" and a reducing voucher
                    // (HD3, HD4, HD5, PNF, or HD7 with is_dc_giam), line figures become negative.
                    // The Master totals are negated by a matching block further down.
                    if (st == 3)
                    {
                        if (EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5)
                        {
                            if (M_TT_AD_HDDT.Equals("2"))
                            {
                                if (VoucherCode == "HD3" || VoucherCode == "HD4" || VoucherCode == "PNF" || VoucherCode == "HD5"
                                    || (VoucherCode.Equals("HD7") && TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1"))
                                {
                                    // PNF and HD5 negate the quantity; the others negate the
                                    // price. Either way the product keeps the sign of the negated
                                    // amount. For example, tien 500 becomes -500 while only one of
                                    // so_luong or gia turns negative.
                                    if (VoucherCode == "PNF" || VoucherCode == "HD5")
                                    {
                                        decimal ddsl = 0;
                                        decimal.TryParse(dr["so_luong"].ToString().Trim(), out ddsl);
                                        dr["so_luong"] = -ddsl;
                                    }
                                    else
                                    {
                                        decimal ddg = 0;
                                        decimal.TryParse(dr["gia"].ToString().Trim(), out ddg);
                                        dr["gia"] = -ddg;
                                    }

                                    decimal ddt = 0;
                                    decimal.TryParse(dr["tien"].ToString().Trim(), out ddt);
                                    dr["tien"] = -ddt;
                                    decimal ddth = 0;
                                    decimal.TryParse(dr["thue"].ToString().Trim(), out ddth);
                                    dr["thue"] = -ddth;
                                    decimal ddck = 0;
                                    decimal.TryParse(dr["ck"].ToString().Trim(), out ddck);
                                    dr["ck"] = -ddck;
                                }
                            }
                        }
                    }

                    // Partners 1 and 5 get a line total of amount minus discount plus tax. For
                    // example, 1000 - 100 + 90 = 990, using the possibly negated values.
                    if (EInfo.Partner == 5 || EInfo.Partner == 1)
                    {
                        decimal ddtien = 0;
                        decimal ddthue = 0;
                        decimal ddck = 0;
                        decimal ddttien = 0;

                        decimal.TryParse(dr["tien"].ToString(), out ddtien);
                        decimal.TryParse(dr["thue"].ToString(), out ddthue);
                        decimal.TryParse(dr["ck"].ToString(), out ddck);
                        ddttien = ddtien - ddck + ddthue;
                        
                        dr["t_tt"] = ddttien;
                    }

                    // ma_loai is kept only for the "90" and "05" lines; later steps such as
                    // DieuChinhLoai90 can find them by it.
                    if(IsHKD && (TableCT.Rows[i]["ma_loai"].ToString().Trim() == "90" || TableCT.Rows[i]["ma_loai"].ToString().Trim() == "05"))
                        dr["ma_loai"] = TableCT.Rows[i]["ma_loai"].ToString().Trim();
                    
                    // Partner 4 copies the transport and sender fields straight from the source,
                    // which must carry all seven columns and ma_loai.
                    if (EInfo.Partner == 4)
                    {
                        dr["so_khung"] = TableCT.Rows[i]["so_khung"];
                        dr["so_may"] = TableCT.Rows[i]["so_may"];
                        dr["bien_kiem_soat_ptvc"] = TableCT.Rows[i]["bien_kiem_soat_ptvc"];
                        dr["ten_nguoi_gui_hang"] = TableCT.Rows[i]["ten_nguoi_gui_hang"];
                        dr["dc_nguoi_gui_hang"] = TableCT.Rows[i]["dc_nguoi_gui_hang"];
                        dr["mst_nguoi_gui_hang"] = TableCT.Rows[i]["mst_nguoi_gui_hang"];
                        dr["sodd_nguoi_gui_hang"] = TableCT.Rows[i]["sodd_nguoi_gui_hang"];
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["so_khung"].ToString().Trim()) ||
                            !string.IsNullOrEmpty(TableCT.Rows[i]["so_may"].ToString().Trim()) ||
                            !string.IsNullOrEmpty(TableCT.Rows[i]["bien_kiem_soat_ptvc"].ToString().Trim()) ||
                            !string.IsNullOrEmpty(TableCT.Rows[i]["ten_nguoi_gui_hang"].ToString().Trim()) ||
                            !string.IsNullOrEmpty(TableCT.Rows[i]["dc_nguoi_gui_hang"].ToString().Trim()) ||
                            !string.IsNullOrEmpty(TableCT.Rows[i]["mst_nguoi_gui_hang"].ToString().Trim()) ||
                            !string.IsNullOrEmpty(TableCT.Rows[i]["sodd_nguoi_gui_hang"].ToString().Trim())
                            )
                            dr["xu_ly"] = "5";
                        
                        // A ma_loai "05" line is typed "3". This check runs after the transport
                        // check, so it wins when both apply.
                        if (TableCT.Rows[i]["ma_loai"].ToString().Trim() == "05")
                            dr["xu_ly"] = "3";
                    }
                    dtDetail.Rows.Add(dr);
                    ii++;
                }

                // After the lines comes one summary discount row, built from the header t_ck for
                // all partners except 2 when t_ck is non-empty.
                if (EInfo.Partner != 2)
                    if (TablePH.Columns.Contains("t_ck"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_ck"].ToString().Trim()))
                        {
                            decimal amount_km;
                            decimal amount_km_nt;

                            // decimal.Parse throws on non-numeric text. For HDA and PNF with
                            // M_TEMP_SUM_KM "1", the total is replaced by t_ck_kem_km and
                            // t_ck_kem_km_nt when those columns exist.
                            amount_km = decimal.Parse(TablePH.Rows[0]["t_ck"].ToString().Trim());
                            amount_km_nt = 0;
                            if (TablePH.Columns.Contains("t_ck_nt"))
                            {
                                if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_ck_nt"].ToString().Trim()))
                                    decimal.TryParse(TablePH.Rows[0]["t_ck_nt"].ToString().Trim(), out amount_km_nt);
                            }
                            
                            if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF")))
                                if (TablePH.Columns.Contains("t_ck_kem_km"))
                                    decimal.TryParse(TablePH.Rows[0]["t_ck_kem_km"].ToString().Trim(), out amount_km);
                            if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF")))
                                if (TablePH.Columns.Contains("t_ck_kem_km_nt"))
                                    decimal.TryParse(TablePH.Rows[0]["t_ck_kem_km_nt"].ToString().Trim(), out amount_km_nt);

                            // The discount already carried by ma_loai "05" lines is removed from
                            // the total. For example, t_ck 300 with "05" lines whose tien2 sums to
                            // 100 leaves 200. GroupBy on a constant key gives one group, or none
                            // when there are no "05" lines.
                            if (IsHKD && TableCT.Columns.Contains("ma_loai") && TableCT.Columns.Contains("tien2") && TableCT.Columns.Contains("tien_nt2"))
                            {
                                var ck05 = TableCT.AsEnumerable().Where(b => b["ma_loai"].ToString().Trim() == "05");
                                var group05 = ck05.GroupBy(x => 1)
                                    .Select(g => new[] { g.Sum(x => JalroTra.Sys.Data.ToDec(x["tien2"])), g.Sum(x => JalroTra.Sys.Data.ToDec(x["tien_nt2"])) }).ToArray();

                                if(group05.Length > 0)
                                {
                                    amount_km -= group05[0][0];
                                    amount_km_nt -= group05[0][1];
                                }
                            }
                            
                            // The row is added when M_THEM_CK_HDDT is "1", when M_MUTI_TAX_HDDT is
                            // "0" with M_THEM_CK_HDDT "2", or for partner 7. In each case at least
                            // one of the two totals must be non-zero.
                            if (M_THEM_CK_HDDT == "1" || (M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2") || EInfo.Partner == 7)
                            {
                                if (amount_km != 0 || amount_km_nt != 0)
                                {
                                    DataRow dr = dtDetail.NewRow();
                                    // With M_TEN_CK "1", the row name comes from a non-empty
                                    // header gc_thue; otherwise the fixed discount label is used.
                                    if (M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && TablePH.Rows[0]["gc_thue"].ToString().Trim() != "")
                                        dr["ten_vt"] = TablePH.Rows[0]["gc_thue"].ToString().Trim();
                                    else
                                        dr["ten_vt"] = "Chiết khấu";

                                    dr["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();
                                    // Foreign-currency mode puts the _nt total into both tien and
                                    // ck; otherwise the base total is used. The row has no
                                    // quantity or price.
                                    if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5
                                        || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                    {
                                        dr["tien"] = amount_km_nt;
                                        dr["ck"] = amount_km_nt;
                                    }
                                    else
                                    {
                                        dr["tien"] = amount_km;
                                        dr["ck"] = amount_km;
                                    }

                                    // Partner 7 numbers the row after the last line, with zero
                                    // tax, type 3 and tang_giam false. This matches header t_ck
                                    // being forced to 0 for that partner further down.
                                    if (EInfo.Partner == 7)
                                    {
                                        if (dtDetail.Columns.Contains("stt"))
                                        {
                                            dr["stt"] = ii;
                                        }

                                        dr["thue"] = 0;
                                        dr["xu_ly"] = 3;
                                        dr["tang_giam"] = false;
                                    }

                                    if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                                    {
                                        // When the discount row comes from the M_MUTI_TAX_HDDT "0"
                                        // / M_THEM_CK_HDDT "2" case, partner 4 gets type "4" and
                                        // others "3". Otherwise everyone gets "4", and partner 4
                                        // also has ck cleared to 0.
                                        if (M_MUTI_TAX_HDDT == "0" && M_THEM_CK_HDDT == "2")
                                        {
                                            if (EInfo.Partner == 4)
                                                dr["xu_ly"] = GetTinhChat("4");
                                            else
                                                dr["xu_ly"] = GetTinhChat("3");
                                        }
                                        else
                                        {
                                            dr["xu_ly"] = GetTinhChat("4");
                                            if (EInfo.Partner == 4)
                                                dr["ck"] = 0;
                                        }
                                    }

                                    // Partner 4 negates the discount row for the same reducing
                                    // vouchers as the lines, except that PNF and HD5 are not in
                                    // this list.
                                    if (EInfo.Partner == 4)
                                    {
                                        if (M_TT_AD_HDDT.Equals("2"))
                                        {
                                            if (VoucherCode == "HD3" || VoucherCode == "HD4" || (VoucherCode.Equals("HD7") && TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1"))
                                            {
                                                decimal ddt = 0;
                                                decimal.TryParse(dr["tien"].ToString().Trim(), out ddt);
                                                dr["tien"] = -ddt;
                                                decimal ddck = 0;
                                                decimal.TryParse(dr["ck"].ToString().Trim(), out ddck);
                                                dr["ck"] = -ddck;
                                            }
                                        }
                                    }
                                    dtDetail.Rows.Add(dr);
                                }
                            }
                        }

                // For partner 4, a header note with xu_ly_hddt "1" becomes an extra detail line.
                // Its stt_rec0 is one past the highest source stt_rec0, left-padded to four
                // digits: "0012" becomes 13 and then "0013".
                if (EInfo.Partner == 4)
                {
                    if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                    {
                        if (TablePH.Rows[0]["xu_ly_hddt"].ToString().Trim().Equals("1") && !string.IsNullOrEmpty(TablePH.Rows[0]["gc_dc_hddt"].ToString().Trim()))
                        {
                            // Max compares stt_rec0 values as objects, which for strings means
                            // text order. That matches numeric order only while all values have
                            // the same width.
                            string mstr = TableCT.Select().Max(x => x["stt_rec0"]).ToString().Trim();
                            int imax = 0;

                            int.TryParse(mstr, out imax);
                            imax += 1;
                            mstr = imax.ToString().PadLeft(4, '0');

                            DataRow dr = dtDetail.NewRow();

                            dr["stt_rec0"] = mstr;
                            dr["ten_vt"] = TablePH.Rows[0]["gc_dc_hddt"].ToString().Trim();
                            dr["key"] = TablePH.Rows[0]["stt_rec"].ToString().Trim();

                            // Under the 635 flags, the note line gets type "4" and zero amounts so
                            // it adds nothing to totals.
                            if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                            {
                                dr["xu_ly"] = GetTinhChat("4");
                                dr["thue"] = 0;
                                dr["ck"] = 0;
                                dr["tien"] = 0;
                                if (dtDetail.Columns.Contains("thue_suati"))
                                    dr["thue_suati"] = 0;
                            }
                            
                            // M_ADD_INFO_TOP "1" puts the note at the top of the detail table
                            // instead of the end.
                            if(M_ADD_INFO_TOP == "1")
                                dtDetail.Rows.InsertAt(dr, 0);
                            else
                                dtDetail.Rows.Add(dr);
                        }
                    }
                }
                // Option M_ADD_PO_HDDT is a semicolon list of entries such as name=PH:col or
                // name=CT:col. PH takes col from the header row; CT takes the largest col value
                // across the lines. The value becomes an extra detail line. Partner 6 skips this
                // step.
                var mstrPO = JalroTra.StartupBase.SysObj.GetOption("M_ADD_PO_HDDT").ToString().Trim();
                if (!string.IsNullOrEmpty(mstrPO) && EInfo.Partner != 6)
                {
                    string[] pos = mstrPO.Split(';');
                    foreach (string p in pos)
                    {
                        // Each entry must contain '=' and ':'; otherwise the indexing throws. The
                        // text before '=' is read but not used further.
                        string variable = p.Split('=')[0];
                        bool IsPH = p.Split('=')[1].Split(':')[0].Equals("PH") ? true : false;
                        string sosanh = p.Split('=')[1].Split(':')[1];

                        if (IsPH)
                        {
                            // Reads the header column named after ':'; an empty value adds no
                            // line.
                            string POnum = source.Tables[0].Rows[0][sosanh].ToString();

                            DataRow dr = dtDetail.NewRow();
                            dr["ten_vt"] = POnum;

                            dr["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();

                            // Under the 635 flags the PO line is typed "4" with zero amounts, like
                            // the note line.
                            if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                            {
                                dr["xu_ly"] = GetTinhChat("4");
                                dr["thue"] = 0;
                                dr["tien"] = 0;
                                dr["ck"] = 0;
                                if (dtDetail.Columns.Contains("thue_suati"))
                                    dr["thue_suati"] = 0;
                            }
                            if (string.IsNullOrEmpty(POnum) == false)
                                dtDetail.Rows.Add(dr);
                        }
                        else
                        {
                            // Every line value is inserted as a parameter into a temporary table
                            // shaped like ph81.dien_giai, and SQL Server returns their MAX. Lines
                            // are skipped only when the column is missing from the source.
                            SqlCommand cmd = new SqlCommand();
                            string strCmd = "SELECT dien_giai INTO #TmpMax FROM ph81 WHERE 1 = 0;";
                            int paramIndex = 0;

                            foreach (DataRow dr in source.Tables[1].Rows)
                            {
                                if (source.Tables[1].Columns.Contains(sosanh))
                                {
                                    string paramName = "@p" + paramIndex;
                                    strCmd += string.Format("INSERT INTO #TmpMax VALUES({0});", paramName);
                                    cmd.Parameters.AddWithValue(paramName, dr[sosanh].ToString());
                                    paramIndex++;
                                }
                            }
                            
                            strCmd += @"SELECT MAX(dien_giai) FROM #TmpMax;DROP TABLE #TmpMax";

                            // Uses the application's default connection string. The connection is
                            // opened for the fill and then closed.
                            string SqlConnectionString = JalroTra.StartupBase.SysObj.DEFAULT_CONNECTION_STRING;
                            SqlConnection conn = new SqlConnection(SqlConnectionString);
                            cmd.CommandText = strCmd;
                            conn.Open();
                            cmd.Connection = conn;
                            SqlDataAdapter da = new SqlDataAdapter(cmd);
                            DataSet dsTmp = new DataSet();
                            da.Fill(dsTmp);
                            conn.Close();

                            // MAX over an empty table still returns one row holding NULL, which
                            // ToString turns into an empty string, so no line is added in that
                            // case.
                            if (dsTmp.Tables[0].Rows.Count > 0)
                            {
                                string POnum = dsTmp.Tables[0].Rows[0][0].ToString(); // vì max nên lấy dòng 0

                                DataRow dr = dtDetail.NewRow();
                                dr["ten_vt"] = POnum;

                                dr["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();
                                if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                                {
                                    dr["xu_ly"] = GetTinhChat("4");
                                    dr["thue"] = 0;
                                    dr["tien"] = 0;
                                    dr["ck"] = 0;
                                    if (dtDetail.Columns.Contains("thue_suati"))
                                        dr["thue_suati"] = 0;
                                }
                                if (string.IsNullOrEmpty(POnum) == false)
                                    dtDetail.Rows.Add(dr);
                            }
                        }
                    }
                }
            }

            // The Master row is built only when a header row matched. Everything inside reads
            // TablePH.Rows[0].
            if (source.Tables[0].Rows.Count > 0)
            {
                // checklt is true when any line is flagged is_dc2ckck. It chooses between the two
                // loai_vc_dc values below.
                bool checklt = false;
                if (TableCT.Columns.Contains("is_dc2ckck"))
                {
                    if (TableCT.Rows.Cast<DataRow>().Any(x => JalroTra.Sys.Data.ToBool(x["is_dc2ckck"])))
                        checklt = true;
                }
                // For partner 4 reducing vouchers with M_TT_AD_HDDT "2", and st 2, st 4, or st 3
                // with a flagged line, Master gains loai_vc_dc (5 when flagged, otherwise 9),
                // so_bk and ngay_bk.
                if (EInfo.Partner == 4)
                    if (M_TT_AD_HDDT.Equals("2"))
                        if (VoucherCode == "HD3" || VoucherCode == "HD4" || VoucherCode == "PNF" || VoucherCode == "HD5"
                            || ((VoucherCode.Equals("HD7") || VoucherCode.Equals("PX7")) && TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                            )
                            if (st == 2 || st == 4 || (st == 3 && checklt))
                            {
                                DataColumn loai_vc_dc = new DataColumn("loai_vc_dc", typeof(int));

                                if(checklt)
                                    loai_vc_dc.DefaultValue = 5;
                                else
                                    loai_vc_dc.DefaultValue = 9;

                                // These columns must exist before NewRow below so the new row
                                // takes the DefaultValue. The Contains guards avoid adding them
                                // twice to a table that CreateStruct did not recreate.
                                if (!dtMaster.Columns.Contains("loai_vc_dc"))
                                    dtMaster.Columns.Add(loai_vc_dc);

                                if (!dtMaster.Columns.Contains("so_bk"))
                                    dtMaster.Columns.Add(new DataColumn("so_bk"));

                                if (!dtMaster.Columns.Contains("ngay_bk"))
                                    dtMaster.Columns.Add(new DataColumn("ngay_bk"));
                            }

                DataRow row = dtMaster.NewRow();

                // loai_ph_ck exists only for partner 4 and is always 1.
                if (dtMaster.Columns.Contains("loai_ph_ck"))
                    row["loai_ph_ck"] = 1;

                mnt = TablePH.Rows[0]["ma_nt"].ToString().Trim();

                row["key"] = TablePH.Rows[0]["stt_rec"].ToString().Trim();
                row["stt_rec"] = TablePH.Rows[0]["stt_rec"].ToString().Trim();

                if (Type_HD.Equals("ISSUE"))
                {
                    if (VoucherCode.Equals("PXV") || VoucherCode.Equals("PXE"))
                    {
                        row["ma_kh"] = "-";
                    }
                    else
                        row["ma_kh"] = TablePH.Rows[0]["ma_kh"].ToString().Trim();
                }
                else
                    row["ma_kh"] = TablePH.Rows[0]["ma_kh"].ToString().Trim();

                // isrecieve_mail_hddt is read with bool.Parse, so its text must be True or False
                // in any case, or the call throws. When true, the contact name is replaced by a
                // fixed text, and ma_so_thue and dia_chi are blanked below.
                row["ong_ba"] = TablePH.Rows[0]["ong_ba"].ToString().Trim();
                if (TablePH.Columns.Contains("isrecieve_mail_hddt")
                    && bool.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                {
                    row["ong_ba"] = "Người mua không lấy hóa đơn";
                }

                // HD7 takes the adjusted name ten_kh_dc instead of ten_kh. ISSUE documents with
                // PXV or PXE get "-".
                if (Type_HD.Equals("ISSUE"))
                {                    
                    if (VoucherCode.Equals("PXV") || VoucherCode.Equals("PXE"))
                    {
                        row["ten_kh"] = "-";
                    }
                    else                        
                        row["ten_kh"] = VoucherCode.Equals("HD7") ? TablePH.Rows[0]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[0]["ten_kh"].ToString().Trim();
                }
                else
                    row["ten_kh"] = VoucherCode.Equals("HD7") ? TablePH.Rows[0]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[0]["ten_kh"].ToString().Trim();

                // ten_kh_thue falls back to an empty string. The loai_kh "0" rule at the end uses
                // it as the displayed name.
                if (TablePH.Columns.Contains("ten_kh_thue"))
                {
                    row["ten_kh_thue"] =  TablePH.Rows[0]["ten_kh_thue"].ToString().Trim();
                }
                else
                    row["ten_kh_thue"] = string.Empty;

                // ISSUE fields are copied without Contains checks. The order date is written day
                // first, except for partner 6, which gets year first.
                if (Type_HD.Equals("ISSUE"))
                {
                    row["so_lenhdd"] = TablePH.Rows[0]["so_lenhdd"].ToString().Trim();
                    if(string.IsNullOrEmpty(TablePH.Rows[0]["ngay_lenhdd"].ToString().Trim()))                    
                        row["ngay_lenhdd"] = string.Empty;
                    else
                    {
                        // In a .NET format string, '/' stands for the culture's date separator.
                        // Replacing '-' with '/' keeps slashes when that separator is '-'.
                        if (EInfo.Partner != 6)
                            row["ngay_lenhdd"] = DateTime.Parse(TablePH.Rows[0]["ngay_lenhdd"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                        else
                            row["ngay_lenhdd"] = DateTime.Parse(TablePH.Rows[0]["ngay_lenhdd"].ToString().Trim()).ToString("yyyy/MM/dd").Replace('/', '-');
                    }
                    row["cua_lenhdd"] = TablePH.Rows[0]["cua_lenhdd"].ToString().Trim();
                    row["viec_lenhdd"] = TablePH.Rows[0]["viec_lenhdd"].ToString().Trim();
                    row["mst_lenhdd"] = TablePH.Rows[0]["mst_lenhdd"].ToString().Trim();
                    row["nvc_lenhdd"] = TablePH.Rows[0]["nvc_lenhdd"].ToString().Trim();
                    row["hd_lenhdd"] = TablePH.Rows[0]["hd_lenhdd"].ToString().Trim();
                    row["phuong_tien_lenhdd"] = TablePH.Rows[0]["phuong_tien_lenhdd"].ToString().Trim();
                    row["tenkho_x_lenhdd"] = TablePH.Rows[0]["tenkho_x_lenhdd"].ToString().Trim();
                    row["tenkho_n_lenhdd"] = TablePH.Rows[0]["tenkho_n_lenhdd"].ToString().Trim();
                    row["dc_kho_x_lenhdd"] = TablePH.Rows[0]["dc_kho_x_lenhdd"].ToString().Trim();
                    row["dc_kho_n_lenhdd"] = TablePH.Rows[0]["dc_kho_n_lenhdd"].ToString().Trim();
                    row["tennguoi_n_lenhdd"] = TablePH.Rows[0]["tennguoi_n_lenhdd"].ToString().Trim();
                }

                if (dtMaster.Columns.Contains("reason"))
                    if (TablePH.Columns.Contains("reason"))
                        row["reason"] = TablePH.Rows[0]["reason"].ToString().Trim();

                if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                {
                    if (TablePH.Rows[0]["xu_ly_hddt"].ToString().Trim().Equals("2"))
                    {
                        // A header note with xu_ly_hddt "2" is stored as "2", then the character
                        // U+00FF, then the note text.
                        row["gc_dc_hddt"] = string.Format("{0}{1}{2}", 2, char.ConvertFromUtf32(255), TablePH.Rows[0]["gc_dc_hddt"].ToString());
                    }
                }
                
                if(TablePH.Columns.Contains("ma_hddt"))
                {
                    row["ma_hddt"] = TablePH.Rows[0]["ma_hddt"].ToString().Trim();
                }
                
                // Partner 5 st 3: HD7 takes so_ct_dc from the header; the listed adjustment
                // vouchers take so_hdb from the first line. In both cases ngay_ct_dc becomes
                // today's date with the time cleared, not a source date.
                if (EInfo.Partner == 5)
                {
                    if (st == 3)
                    {

                        if (VoucherCode.Equals("HD7"))
                        {
                            if(TablePH.Columns.Contains("ngay_ct_dc"))
                                row["ngay_ct_dc"] = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));
                            if(TablePH.Columns.Contains("so_ct_dc"))
                                row["so_ct_dc"] = TablePH.Rows[0]["so_ct_dc"];
                        }
                        else if (VoucherCode.Equals("HD3") || VoucherCode.Equals("HD4") || VoucherCode.Equals("PNF") || VoucherCode.Equals("HD5") || VoucherCode.Equals("HD8") || VoucherCode.Equals("HDR"))
                        {
                            if(TableCT.Columns.Contains("ngay_hdb"))
                                row["ngay_ct_dc"] = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));
                            if(TableCT.Columns.Contains("so_hdb"))
                                row["so_ct_dc"] = TableCT.Rows[0]["so_hdb"];
                        }

                        // id_ct_dc is looked up with GetIdInvoice from stt_rec_hdb. HD7 uses
                        // stt_rec_dc instead when present, and HD4, HD5 and HDR take stt_rec_hdb
                        // from the first line.
                        if (TablePH.Columns.Contains("stt_rec_hdb"))
                        {                            
                            string str_id = TablePH.Rows[0]["stt_rec_hdb"].ToString().Trim();
                            if (VoucherCode.Equals("HD7") && TablePH.Columns.Contains("stt_rec_dc"))
                                str_id = TablePH.Rows[0]["stt_rec_dc"].ToString().Trim();

                            if (VoucherCode.Equals("HD4") || VoucherCode.Equals("HD5") || VoucherCode.Equals("HDR"))
                                str_id = TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();

                            row["id_ct_dc"] = GetIdInvoice(str_id);
                        }
                        if (TablePH.Columns.Contains("ghi_chu_dc"))
                            row["ghi_chu_dc"] = TablePH.Rows[0]["ghi_chu_dc"].ToString().Equals("") ? "-" : TablePH.Rows[0]["ghi_chu_dc"];
                    }

                    // Partner 5 st 4 takes the reference from the *_tt0 header columns and always
                    // writes "-" as ghi_chu_dc.
                    if (st == 4)
                    {
                        if (TablePH.Columns.Contains("ngay_ct_tt0"))
                            row["ngay_ct_dc"] = TablePH.Rows[0]["ngay_ct_tt0"];
                        if (TablePH.Columns.Contains("so_ct_tt0"))
                            row["so_ct_dc"] = TablePH.Rows[0]["so_ct_tt0"];
                        if (TablePH.Columns.Contains("stt_rec_tt0"))
                        {
                            row["id_ct_dc"] = GetIdInvoice(TablePH.Rows[0]["stt_rec_tt0"].ToString().Trim());
                        }
                        
                        row["ghi_chu_dc"] = "-";
                        
                    }
                }

                // Partner 7 writes ngay_ct_dc as a yyyy-MM-dd string. PrepareDataSInvoice parses
                // it with exactly that format, so both must change together.
                if (EInfo.Partner == 7)
                {
                    if (st == 3)
                    {

                        if (VoucherCode.Equals("HD7"))
                        {
                            if(TablePH.Columns.Contains("ngay_ct_dc"))
                                row["ngay_ct_dc"] = DateTime.Parse(TablePH.Rows[0]["ngay_ct_dc"].ToString().Trim()).ToString("yyyy-MM-dd");
                            if(TablePH.Columns.Contains("so_ct_dc"))
                                row["so_ct_dc"] = TablePH.Rows[0]["so_ct_dc"].ToString().Trim();
                        }
                        else if (VoucherCode.Equals("HD3") || VoucherCode.Equals("HD4") || VoucherCode.Equals("PNF") || VoucherCode.Equals("HD5") || VoucherCode.Equals("HD8") || VoucherCode.Equals("HDR"))
                        {
                            if(TableCT.Columns.Contains("ngay_hdb"))
                                row["ngay_ct_dc"] =DateTime.Parse( TableCT.Rows[0]["ngay_hdb"].ToString().Trim()).ToString("yyyy-MM-dd");
                            if(TableCT.Columns.Contains("so_hdb"))
                                row["so_ct_dc"] = TableCT.Rows[0]["so_hdb"].ToString().Trim();
                        }

                        if (TablePH.Columns.Contains("ghi_chu_dc"))
                            row["ghi_chu_dc"] = TablePH.Rows[0]["ghi_chu_dc"].ToString().Equals("") ? "-" : TablePH.Rows[0]["ghi_chu_dc"];
                        // ngay_hddt00 receives the current time as yyyyMMddHHmmss for st 3 and 4.
                        row["ngay_hddt00"] = DateTime.Now.ToString("yyyyMMddHHmmss");
                    }

                    if (st == 4)
                    {
                        if (TablePH.Columns.Contains("ngay_ct_tt0"))
                            row["ngay_ct_dc"] = DateTime.Parse(TablePH.Rows[0]["ngay_ct_tt0"].ToString().Trim()).ToString("yyyy-MM-dd");
                        if (TablePH.Columns.Contains("so_ct_tt0"))
                            row["so_ct_dc"] = TablePH.Rows[0]["so_ct_tt0"].ToString().Trim();

                        row["ghi_chu_dc"] = "-";
                        row["ngay_hddt00"] = DateTime.Now.ToString("yyyyMMddHHmmss");
                    }
                }
                
                if (TablePH.Columns.Contains("tk_nh"))
                    row["tk_nh"] = TablePH.Rows[0]["tk_nh"].ToString().Trim();
                
                // The invoice date ngay_hd comes from the source ngay_ct as dd/MM/yyyy. Partner 7
                // overwrites it further down with its own format.
                if (TablePH.Columns.Contains("ngay_ct"))
                    row["ngay_hd"] = DateTime.Parse(TablePH.Rows[0]["ngay_ct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');

                if (TablePH.Columns.Contains("ngay_lct"))
                    row["ngay_lct"] = DateTime.Parse(TablePH.Rows[0]["ngay_lct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');

                // HD7 takes the adjusted tax code ma_so_thue_dc, which must exist whenever
                // ma_so_thue does.
                if (TablePH.Columns.Contains("ma_so_thue"))
                {
                    row["ma_so_thue"] = VoucherCode.Equals("HD7") ? TablePH.Rows[0]["ma_so_thue_dc"].ToString().Trim() : TablePH.Rows[0]["ma_so_thue"].ToString().Trim();
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt")
                        && bool.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                        row["ma_so_thue"] = "";

                }

                if (TablePH.Columns.Contains("dia_chi"))
                {
                    row["dia_chi"] = VoucherCode.Equals("HD7") ? TablePH.Rows[0]["dia_chi_dc"].ToString().Trim() : TablePH.Rows[0]["dia_chi"].ToString().Trim();
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt")
                        && bool.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                        row["dia_chi"] = "";
                }

                if (TablePH.Columns.Contains("dien_thoai"))
                    row["dien_thoai"] = TablePH.Rows[0]["dien_thoai"].ToString().Trim();

                if (TablePH.Columns.Contains("ten_nh"))
                    row["ten_nh"] = TablePH.Rows[0]["ten_nh"].ToString().Trim();

                if (TablePH.Columns.Contains("loai_kh"))
                    row["loai_kh"] = TablePH.Rows[0]["loai_kh"].ToString().Trim();

                // The mail list starts from option M_EMAIL_RELEASED with ';' turned into ','. The
                // header e_mail is appended only when isrecieve_mail_hddt is false.
                if (TablePH.Columns.Contains("e_mail"))
                {

                    M_EMAIL_RELEASED = JalroTra.StartupBase.SysObj.GetOption("M_EMAIL_RELEASED").ToString().Trim();

                    string str_email = M_EMAIL_RELEASED;
                    str_email = str_email.Replace(";", ",").Trim();
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt")
                        && !bool.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                    {
                        string hdmail = TablePH.Rows[0]["e_mail"].ToString().Trim();
                        // A comma is inserted only when the list does not already end with one and
                        // the header mail does not start with one. With an empty option,
                        // LastIndexOf gives -1 and Length - 1 is also -1, so "" plus "C" gives "C"
                        // with no comma. "A;B" plus "C" gives "A,B,C".
                        if (str_email.LastIndexOf(",") != (str_email.Length - 1) && hdmail.IndexOf(",") != 0)
                            str_email += ",";
                        str_email += hdmail;
                    }
                    // A leading comma is removed, and a trailing comma is removed when the text is
                    // longer than one character.
                    if (str_email.IndexOf(",") == 0) str_email = str_email.Substring(1, str_email.Length - 1);
                    if (str_email.Length > 1 && str_email.LastIndexOf(",") == (str_email.Length - 1))
                        str_email = str_email.Substring(0, str_email.Length - 1);

                    row["e_mail"] = str_email;                    
                    // Without an isrecieve_mail_hddt column, the option list is discarded and only
                    // the header mail is used.
                    if (!TablePH.Columns.Contains("isrecieve_mail_hddt"))
                        row["e_mail"] = TablePH.Rows[0]["e_mail"].ToString().Trim();
                }

                // Partner 7 sets ma_loai_hd from ma_qs, marks the document paid and searchable,
                // and derives trang_thai_dc and loai_dc from st and the voucher code.
                if (EInfo.Partner == 7)
                {
                    if (TablePH.Columns.Contains("mau_hddt"))
                    {
                        row["ma_loai_hd"] = GetMaLoaiHDSInvoice(TablePH.Rows[0]["ma_qs"].ToString());
                    }

                    row["trang_thai_tt"] = true;
                    row["cho_phep_tra_cuu"] = true;

                    // st 2, 3 and 4 map to trang_thai_dc "1", "5" and "3"; other st values leave
                    // it empty.
                    switch (st)
                    {
                        case 2:
                            row["trang_thai_dc"] = "1"; //Bị điều chỉnh
                            break;
                        case 3:
                            row["trang_thai_dc"] = "5"; //Điều chỉnh

                            switch (VoucherCode)
                            {
                                case "HD3":
                                case "HD4":
                                case "HD5":
                                case "PNF":
                                    row["loai_dc"] = "1"; //1: Điều chỉnh tăng giảm tiền
                                    dc_tgiam_sinvoice = "2";
                                    break;
                                case "HD8":
                                case "HDR":
                                    row["loai_dc"] = "1"; //1: Điều chỉnh tăng giảm tiền
                                    dc_tgiam_sinvoice = "1";
                                    break;                                
                                // HD7 with neither flag set, or without the flag columns, is an
                                // information adjustment ("2") and leaves dc_tgiam_sinvoice
                                // unchanged.
                                case "HD7":
                                    //1: Điều chỉnh tăng giảm tiền
                                    //2: Điều chỉnh thông tin
                                    if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                                    {
                                        if (TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                        {
                                            row["loai_dc"] = "1";
                                            dc_tgiam_sinvoice = "1";
                                        }
                                        else if (TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                        {
                                            row["loai_dc"] = "1";
                                            dc_tgiam_sinvoice = "2";
                                        }
                                        else
                                            row["loai_dc"] = "2";
                                    }
                                    else
                                    {
                                        row["loai_dc"] = "2";
                                    }
                                        
                                    
                                    break;
                            }
                            break;
                        case 4:
                            row["trang_thai_dc"] = "3"; //Thay thế
                            break;
                    }

                    // Partner 7 replaces ngay_hd with an ISO-style date and offset, or with
                    // yyyyMMddHHmmss for st 9.
                    if (TablePH.Columns.Contains("ngay_ct"))
                    {
                        DateTime ngay_hd = DateTime.Parse(TablePH.Rows[0]["ngay_ct"].ToString().Trim());
                        if (st != 9)
                            row["ngay_hd"] = ngay_hd.ToString("yyyy-MM-ddTHH:mm:sszzz");
                        else
                            row["ngay_hd"] = ngay_hd.ToString("yyyyMMddHHmmss");
                    }
                }

                // Partner 1 with M_TT_AD_HDDT "2", in preview or when M_SD_TOKEN is not "1", gets
                // a numeric loai_dc for st 3: 3 for reducing vouchers, 2 for HD8, HDR and HD7
                // increases, and 4 for HD7 information changes. Unlisted voucher codes keep 2.
                if (M_TT_AD_HDDT.Equals("2") && EInfo.Partner == 1
                    && (EInfo.IsPreview == 1 || M_SD_TOKEN != "1"))
                {
                    if (st == 3)
                    {
                        int loai_dc = 2;
                        switch (VoucherCode)
                        {
                            case "HD3":
                            case "HD4":
                            case "HD5":
                            case "PNF":
                                loai_dc = 3;
                                break;
                            case "HD8":
                            case "HDR":
                                loai_dc = 2;
                                break;
                            case "HD7":
                                //Điều chỉnh tăng giảm tiền (3 = giảm, 2 = tăng)
                                if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                                {
                                    if (TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                                    {
                                        loai_dc = 2;
                                    }
                                    else if (TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                                    {
                                        loai_dc = 3;
                                    }
                                    else //Điều chỉnh thông tin
                                        loai_dc = 4;
                                }
                                else
                                {
                                    loai_dc = 4;
                                }
                                break;
                        }
                        row["loai_dc"] = loai_dc;
                    }
                }

                // user_name comes from the logged-in user, not from the source row; the source
                // column only decides whether it is filled.
                if (TablePH.Columns.Contains("user_name"))
                    row["user_name"] = JalroTra.StartupBase.SysObj.UserInfo.DefaultView[0]["user_name"].ToString().Trim();

                // An empty ma_tt falls back to GetMaHTTT applied to option M_HTTT.
                if (TablePH.Columns.Contains("ma_tt"))
                    row["ma_tt"] = TablePH.Rows[0]["ma_tt"].ToString().Trim() == string.Empty ? LorlaNor.SysFunc.GetMaHTTT(JalroTra.StartupBase.SysObj.GetOption("M_HTTT").ToString()) : TablePH.Rows[0]["ma_tt"].ToString().Trim();

                if (TablePH.Columns.Contains("ghi_chu0"))
                    row["ghi_chu0"] = TablePH.Columns.Contains("ghi_chu0") ? TablePH.Rows[0]["ghi_chu0"].ToString().Trim() : string.Empty;

                if (TablePH.Columns.Contains("gc_thue"))
                    row["gc_thue"] = TablePH.Columns.Contains("gc_thue") ? TablePH.Rows[0]["gc_thue"].ToString().Trim() : string.Empty;

                // PXF overrides gc_thue with the header ghi_chu, or with an empty string when
                // there is no such column.
                if (VoucherCode.Equals("PXF"))
                    row["gc_thue"] = TablePH.Columns.Contains("ghi_chu") ? TablePH.Rows[0]["ghi_chu"].ToString().Trim() : string.Empty;

                // For st 2, 3 and 4, pattern and serial come from InvoiceDataText split on '|'.
                // "X|Y" gives X and Y; any other part count gives two empty strings. DataCustomize
                // later overwrites mau_hddt and so_seri_hddt on Master row 0.
                if (TablePH.Columns.Contains("mau_hddt0"))
                {
                    string pattern = (st.Equals(2) || st.Equals(3) || st.Equals(4))
                        ? (InvoiceDataText.Split('|').Count() != 2 ? string.Empty : InvoiceDataText.Split('|')[0])
                        : TablePH.Rows[0]["mau_hddt0"].ToString().Trim();
                    row["mau_hddt"] = pattern;
                }

                if (TablePH.Columns.Contains("so_seri_hddt0"))
                {
                    string serial = (st.Equals(2) || st.Equals(3) || st.Equals(4))
                        ? (InvoiceDataText.Split('|').Count() != 2 ? string.Empty : InvoiceDataText.Split('|')[1])
                        : TablePH.Rows[0]["so_seri_hddt0"].ToString().Trim();
                    row["so_seri_hddt"] = serial;
                }

                if (TablePH.Columns.Contains("so_ct_hddt0"))
                    row["so_ct_hddt"] = TablePH.Rows[0]["so_ct_hddt0"].ToString().Trim();

                if (TablePH.Columns.Contains("fax"))
                    row["fax"] = TablePH.Rows[0]["fax"].ToString().Trim();

                // When amounts stay in base currency (M_RELEASED_FC not "1") for a
                // foreign-currency document, the currency code written is the base one, so the
                // code matches the amounts.
                if (TablePH.Columns.Contains("ma_nt"))
                {
                    if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                        || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC != "1")
                        row["ma_nt"] = BaseCurrencyCode;
                    else
                        row["ma_nt"] = TablePH.Rows[0]["ma_nt"].ToString().Trim();
                }

                // A non-zero ty_gia_hd switches to the second rate branch. TryParse leaves 0 when
                // the column is empty or missing.
                decimal lock_tyg = 0;
                if (TablePH.Columns.Contains("ty_gia_hd"))
                    decimal.TryParse(TablePH.Rows[0]["ty_gia_hd"].ToString().Trim(), out lock_tyg);

                // Without ty_gia_hd: foreign-currency mode uses ty_giaf. Otherwise ty_gia is used,
                // forced to 1 when base is VND and the document currency differs, because the
                // amounts were taken in base currency.
                if (lock_tyg == 0)
                {
                    if (TablePH.Columns.Contains("ty_gia"))
                    {
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                            || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                            row["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_giaf"].ToString().Trim());
                        else
                        {
                            row["ty_gia"] = Decimal.Parse(TablePH.Rows[0]["ty_gia"].ToString().Trim());
                            if (BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && BaseCurrencyCode == "VND")
                                row["ty_gia"] = 1;
                        }
                    }
                }
                else
                {
                    // With ty_gia_hd: foreign-currency mode here also requires base VND. Otherwise
                    // ty_gia is used, forced to 1 for a foreign document on a VND base, and
                    // replaced by ty_gia_hd in all remaining cases.
                    if (TablePH.Columns.Contains("ty_gia"))
                    {
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                            || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode.Equals("VND") && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                            row["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_giaf"].ToString().Trim());
                        else
                        {
                            row["ty_gia"] = Decimal.Parse(TablePH.Rows[0]["ty_gia"].ToString().Trim());
                            if (BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && BaseCurrencyCode == "VND")
                                row["ty_gia"] = 1;
                            else
                            {
                                if (TablePH.Columns.Contains("ty_gia_hd"))
                                    row["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_gia_hd"].ToString().Trim());
                            }
                        }
                    }
                }

                if (TablePH.Columns.Contains("ht_tt0"))
                    row["ht_tt0"] = TablePH.Rows[0]["ht_tt0"].ToString().Trim();

                if (TablePH.Columns.Contains("ht_tt"))
                    row["hinh_thuc_tt"] = TablePH.Rows[0]["ht_tt"].ToString().Trim();

                // t_tien starts at 0. With option M_IN_TIEN_HANG "1" it is the post-discount total
                // t_tien_sau_ck, or t_th_sau_ck_kem_km for HDA and PNF when M_TEMP_SUM_KM is "1";
                // the _nt columns are used in foreign-currency mode.
                row["t_tien"] = 0;
                if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                {
                    if (TablePH.Columns.Contains("t_tien_sau_ck"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_tien_sau_ck"].ToString().Trim()))
                        {
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                            {
                                if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF"))
                                    && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                    row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["t_th_sau_ck_kem_km_nt"].ToString().Trim());
                                else
                                    row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["t_tien_sau_ck_nt"].ToString().Trim());
                            }
                            else
                            {
                                if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF"))
                                    && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                    row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["t_th_sau_ck_kem_km"].ToString().Trim());
                                else
                                    row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["t_tien_sau_ck"].ToString().Trim());
                            }
                        }
                }
                else
                {
                    // Otherwise HDR uses tien_hg. Other vouchers use t_tien2, except that HDA and
                    // PNF with M_TEMP_SUM_KM "1" use t_th_sau_ck_kem_km plus t_ck, which adds the
                    // discount back.
                    if (VoucherCode.Equals("HDR"))
                    {
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["tien_hg"].ToString().Trim()))
                        {
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["tien_hg_nt"].ToString().Trim());
                            else
                                row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["tien_hg"].ToString().Trim());
                        }
                    }
                    else
                    {
                        if (TablePH.Columns.Contains("t_tien2") && !string.IsNullOrEmpty(TablePH.Rows[0]["t_tien2"].ToString().Trim()))
                        {
                            if (TablePH.Columns.Contains("t_tien2"))
                            {
                                if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                    || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                                {
                                    // Example: t_th_sau_ck_kem_km_nt 900 and t_ck_nt 100 give
                                    // t_tien 1000.
                                    if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF"))
                                        && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                    {
                                        decimal num_km = 0;
                                        if (TablePH.Columns.Contains("t_ck_nt"))
                                            num_km = decimal.Parse(TablePH.Rows[0]["t_ck_nt"].ToString().Trim());

                                        row["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_th_sau_ck_kem_km_nt"].ToString().Trim())
                                                        + num_km;
                                    }
                                    else
                                        row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["t_tien_nt2"].ToString().Trim());
                                }
                                else
                                {
                                    if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF"))
                                        && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                    {
                                        decimal num_km = 0;
                                        if (TablePH.Columns.Contains("t_ck"))
                                            num_km = decimal.Parse(TablePH.Rows[0]["t_ck"].ToString().Trim());

                                        row["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_th_sau_ck_kem_km"].ToString().Trim())
                                                        + num_km;
                                    }
                                    else
                                        row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["t_tien2"].ToString().Trim());
                                }
                            }
                        }
                    }
                }

                // ISSUE documents overwrite both t_tien and t_tt with the same figure. When system
                // variable M_ADD_GIA_PX is "1" the figure is t_tien2, otherwise t_tien.
                if (Type_HD.Equals("ISSUE"))
                {
                    if (JalroTra.StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1") == false)
                    {
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                            || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                        {
                            row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["t_tien_nt"].ToString().Trim());
                            row["t_tt"] = Decimal.Parse(TablePH.Rows[0]["t_tien_nt"].ToString().Trim());
                        }
                        else
                        {
                            row["t_tien"] = Decimal.Parse(TablePH.Rows[0]["t_tien"].ToString().Trim());
                            row["t_tt"] = Decimal.Parse(TablePH.Rows[0]["t_tien"].ToString().Trim());
                        }
                    }
                    else
                    {
                        if (TablePH.Columns.Contains("t_tien2"))
                        {
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                                || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                            {
                                decimal tien_nt = 0;
                                decimal.TryParse(TablePH.Rows[0]["t_tien_nt2"].ToString().Trim(), out tien_nt);
                                row["t_tien"] = tien_nt;
                                row["t_tt"] = tien_nt;
                            }
                            else
                            {
                                decimal tien = 0;
                                decimal.TryParse(TablePH.Rows[0]["t_tien2"].ToString().Trim(), out tien);
                                row["t_tien"] = tien;
                                row["t_tt"] = tien;
                            }
                        }
                    }
                }

                // ky is the month number of ngay_lct. A source date in March gives 3, and an empty
                // date gives 0.
                row["ky"] = 0;
                if (string.IsNullOrEmpty(TablePH.Rows[0]["ngay_lct"].ToString().Trim()) == false)
                    row["ky"] = Decimal.Parse(DateTime.Parse(TablePH.Rows[0]["ngay_lct"].ToString().Trim()).Month.ToString());

                // A multi-rate voucher takes the highest line rate found in the scan. Otherwise
                // the header thue_suat is used; when that column exists but is empty, partner 4
                // gets -9 and others keep 0.
                row["thue_suat"] = 0;
                if (IsNhieuts(VoucherCode))
                    row["thue_suat"] = hddt_suat_min;
                else
                {
                    if (TablePH.Columns.Contains("thue_suat"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["thue_suat"].ToString().Trim()))
                            row["thue_suat"] = Decimal.Parse(TablePH.Rows[0]["thue_suat"].ToString().Trim());
                        else if (EInfo.Partner == 4)
                            row["thue_suat"] = -9;
                }

                // The header tax total t_thue, using t_thue_nt in foreign-currency mode.
                row["t_thue"] = 0;
                if (TablePH.Columns.Contains("t_thue"))
                    if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_thue"].ToString().Trim()))
                    {
                        decimal amount_tax = 0;

                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                            || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                        {
                            if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF"))
                                && TablePH.Columns.Contains("t_thue_kem_km_nt"))
                            {
                                if (TableCT.Columns.Contains("km_ck"))
                                {
                                    // For HDA and PNF with M_TEMP_SUM_KM "1", tax is summed from
                                    // lines whose km_ck is "0" to "4", with ma_loai "05" lines
                                    // subtracted. Example: lines with tax 100 and 20 plus a "05"
                                    // line with tax 5 give 115.
                                    amount_tax = TableCT.AsEnumerable()
                                        .Where(b => b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "1"
                                        || b.Field<string>("km_ck") == "2" || b.Field<string>("km_ck") == "3"
                                        || b.Field<string>("km_ck") == "4" || b["ma_loai"].ToString().Trim() == "05")
                                        .Sum(x =>
                                        {                                                
                                            if (x["ma_loai"].ToString().Trim() == "05")
                                                return - JalroTra.Sys.Data.ToDec(x["thue_nt"]);
                                            else
                                                return JalroTra.Sys.Data.ToDec(x["thue_nt"]);
                                        });
                                }
                            }
                            else
                                decimal.TryParse(TablePH.Rows[0]["t_thue_nt"].ToString().Trim(), out amount_tax);
                            row["t_thue"] = amount_tax;
                        }
                        else
                        {
                            if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF"))
                                && TablePH.Columns.Contains("t_thue_kem_km"))
                            {
                                if (TableCT.Columns.Contains("km_ck"))
                                {
                                    amount_tax = TableCT.AsEnumerable()
                                        .Where(b => b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "1"
                                        || b.Field<string>("km_ck") == "2" || b.Field<string>("km_ck") == "3"
                                        || b.Field<string>("km_ck") == "4" || b["ma_loai"].ToString().Trim() == "05")
                                        .Sum(x =>
                                        {
                                            if (x["ma_loai"].ToString().Trim() == "05")
                                                return -JalroTra.Sys.Data.ToDec(x["thue"]);
                                            else
                                            return JalroTra.Sys.Data.ToDec(x["thue"]);
                                        });
                                }
                            }
                            else
                                decimal.TryParse(TablePH.Rows[0]["t_thue"].ToString().Trim(), out amount_tax);
                            row["t_thue"] = amount_tax;
                        }
                    }

                // Writes the bucket sums gathered during the line loop; the columns exist only
                // under the same M_NHIEU_TS test in CreateStruct.
                if (M_NHIEU_TS == 1)
                {
                    row["t_thuefree"] = ssumkct;
                    row["t_thue0"] = ssum0ct;
                    row["t_thue5"] = ssum5ct;
                    row["t_thue35"] = ssum35ct;
                    row["t_thue07"] = ssum07ct;
                    row["t_thue8"] = ssum8ct;
                    row["t_thue8_vnpt"] = ssum8vnptct;
                    row["t_thue10_vnpt"] = ssum10vnptct;
                }

                // t_ck is the header discount, using t_ck_nt in foreign-currency mode. Partner 7
                // always gets 0, since its discount travels as a detail row.
                row["t_ck"] = 0;
                if (TablePH.Columns.Contains("t_ck"))
                    if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_ck"].ToString().Trim()))
                    {
                        decimal t_ck = 0;
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                            || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                        {
                            if (TablePH.Columns.Contains("t_ck_nt"))
                                decimal.TryParse(TablePH.Rows[0]["t_ck_nt"].ToString().Trim(), out t_ck);
                        }
                        else
                            decimal.TryParse(TablePH.Rows[0]["t_ck"].ToString().Trim(), out t_ck);

                        row["t_ck"] = (EInfo.Partner == 7 ? 0 : t_ck);                        
                    }

                // t_tt is read from the source unless HDA or PNF with M_TEMP_SUM_KM "1" and
                // M_MUTI_TAX_HDDT "1". In that case it is recomputed from the Master values
                // already set: t_tien + t_thue when t_tien is post-discount (M_IN_TIEN_HANG "1"),
                // else t_tien + t_thue - t_ck. For example, 1000 + 100 - 50 = 1050.
                if (TablePH.Columns.Contains("t_tt"))
                    if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_tt"].ToString().Trim()))
                    {
                        row["t_tt"] = 0;
                        if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5 
                            || EInfo.Partner == 3 || EInfo.Partner == 7) && BaseCurrencyCode != TablePH.Rows[0]["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                        {
                            if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF"))
                                && TablePH.Columns.Contains("t_tt_kem_km_nt"))
                            {
                                if (M_MUTI_TAX_HDDT == "1")
                                {
                                    decimal tt = 0;
                                    decimal tien = 0;
                                    decimal ck = 0;

                                    decimal.TryParse(row["t_thue"].ToString(), out tt);
                                    decimal.TryParse(row["t_tien"].ToString(), out tien);
                                    decimal.TryParse(row["t_ck"].ToString(), out ck);
                                    if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                                        row["t_tt"] = tien + tt;
                                    else
                                        row["t_tt"] = tien + tt - ck;
                                }
                                else
                                    row["t_tt"] = Decimal.Parse(TablePH.Rows[0]["t_tt_kem_km_nt"].ToString().Trim());
                            }
                            else
                                row["t_tt"] = Decimal.Parse(TablePH.Rows[0]["t_tt_nt"].ToString().Trim());
                        }
                        else
                        {
                            if (M_TEMP_SUM_KM == "1" && (VoucherCode.Equals("HDA") || VoucherCode.Equals("PNF"))
                                && TablePH.Columns.Contains("t_tt_kem_km"))
                            {
                                if (M_MUTI_TAX_HDDT == "1")
                                {
                                    decimal tt = 0;
                                    decimal tien = 0;
                                    decimal ck = 0;

                                    decimal.TryParse(row["t_thue"].ToString(), out tt);
                                    decimal.TryParse(row["t_tien"].ToString(), out tien);
                                    decimal.TryParse(row["t_ck"].ToString(), out ck);
                                    if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                                        row["t_tt"] = tien + tt;
                                    else
                                        row["t_tt"] = tien + tt - ck;
                                }
                                else
                                    row["t_tt"] = Decimal.Parse(TablePH.Rows[0]["t_tt_kem_km"].ToString().Trim());
                            }
                            else
                                row["t_tt"] = Decimal.Parse(TablePH.Rows[0]["t_tt"].ToString().Trim());
                        }
                    }

                // loai_hd is 2 by default, 3 for HD3, HD4, PNF and HD5, and 4 for HD7 unless its
                // flags select 2 (is_dc_tang) or 3 (is_dc_giam).
                int loai_hd = 2;
                if (VoucherCode.Equals("HD3") || VoucherCode.Equals("HD4") || VoucherCode.Equals("PNF") || VoucherCode.Equals("HD5"))
                    loai_hd = 3;
                else if (VoucherCode.Equals("HD7"))
                {
                    loai_hd = 4;
                    if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                        if (TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                            loai_hd = 2;
                        else if (TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                            loai_hd = 3;
                        else
                            loai_hd = 4;
                }

                row["loai_hd"] = loai_hd;

                // Single-rate vouchers take the header ma_thue, with "KT" when it is empty.
                // Partner 4 HD7 keeps even an empty code.
                if (TablePH.Columns.Contains("ma_thue") && !IsNhieuts(VoucherCode))
                    hddt_ma_thue_min = ((EInfo.Partner == 4 && VoucherCode == "HD7")
                            || !string.IsNullOrEmpty(TablePH.Rows[0]["ma_thue"].ToString().Trim()))
                        ? TablePH.Rows[0]["ma_thue"].ToString().Trim()
                        : "KT";


                // A no-tax code sets thue_suat to -1. Partner 1 also replaces t_thue with
                // M_TIEN_0_THUE parsed as an int, or -1 when that option is empty or not numeric.
                if (!string.IsNullOrEmpty(hddt_ma_thue_min) && hddt_ma_thue_min.Equals(M_KHONG_THUE))
                {
                    row["thue_suat"] = -1;
                    if (EInfo.Partner.Equals(1))
                    {
                        int tien_0_thue = -1;
                        if (M_TIEN_0_THUE != string.Empty)
                            int.TryParse(M_TIEN_0_THUE, out tien_0_thue);
                        row["t_thue"] = tien_0_thue;
                    }
                }

                if (!string.IsNullOrEmpty(hddt_ma_thue_min) && hddt_ma_thue_min.Equals(M_KO_TINH_THUE))
                {
                    row["thue_suat"] = -2;
                    if (EInfo.Partner.Equals(1))
                    {
                        int tien_0_thue = -1;
                        if (M_TIEN_0_THUE != string.Empty)
                            int.TryParse(M_TIEN_0_THUE, out tien_0_thue);
                        row["t_thue"] = tien_0_thue;
                    }
                }

                // The third special code only sets thue_suat to -3; t_thue is left as computed.
                if (!string.IsNullOrEmpty(hddt_ma_thue_min) && hddt_ma_thue_min.Equals(M_THUE_THUHO))
                    row["thue_suat"] = -3;

                // Repeats the condition that added loai_vc_dc, except that PNF and HD5 are missing
                // here. When the value is 9, the whole amount is reported as discount (t_ck =
                // t_tien) and so_bk and ngay_bk are copied.
                if (EInfo.Partner == 4)
                    if (M_TT_AD_HDDT.Equals("2"))
                        if (VoucherCode == "HD3" || VoucherCode == "HD4"
                            || ((VoucherCode.Equals("HD7") || VoucherCode.Equals("PX7")) && TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                            )
                            if (st == 2 || st == 4 || (st == 3 && checklt))
                            {
                                if (dtMaster.Columns.Contains("loai_vc_dc") && dtMaster.Columns.Contains("t_ck"))
                                    if (JalroTra.Sys.Data.ToInt(row["loai_vc_dc"]) == 9)
                                    {
                                        row["t_ck"] = row["t_tien"];
                                        row["so_bk"] = TablePH.Rows[0]["so_bk"];
                                        // ngay_bk is reformatted only when the source value is not
                                        // DBNull; so_bk is copied as is.
                                        if (TablePH.Rows[0]["ngay_bk"] != null && TablePH.Rows[0]["ngay_bk"] != DBNull.Value)
                                            row["ngay_bk"] = DateTime.Parse(TablePH.Rows[0]["ngay_bk"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                                    }
                            }

                // Mirrors the detail sign flip: t_tien, t_tt, t_thue and t_ck become negative for
                // the same partners, option and reducing vouchers.
                if (st == 3)
                {
                    if (EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5)
                    {
                        if (M_TT_AD_HDDT.Equals("2"))
                        {
                            if (VoucherCode == "HD3" || VoucherCode == "HD4" || VoucherCode == "PNF" || VoucherCode == "HD5"
                                || (VoucherCode.Equals("HD7") && TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1"))
                            {
                                if (dtMaster.Columns.Contains("t_tien"))
                                {
                                    decimal ddsl = 0;
                                    decimal.TryParse(row["t_tien"].ToString().Trim(), out ddsl);
                                    row["t_tien"] = -ddsl;
                                }

                                if (dtMaster.Columns.Contains("t_tt"))
                                {
                                    decimal ddtt = 0;
                                    decimal.TryParse(row["t_tt"].ToString().Trim(), out ddtt);
                                    row["t_tt"] = -ddtt;
                                }

                                if (dtMaster.Columns.Contains("t_thue"))
                                {
                                    decimal ddth = 0;
                                    decimal.TryParse(row["t_thue"].ToString().Trim(), out ddth);
                                    row["t_thue"] = -ddth;
                                }

                                if (dtMaster.Columns.Contains("t_ck"))
                                {
                                    decimal ddck = 0;
                                    decimal.TryParse(row["t_ck"].ToString().Trim(), out ddck);
                                    row["t_ck"] = -ddck;
                                }
                            }
                        }
                    }
                }

                // Copied after the sign flip, so t_tien_1 carries the same sign as t_tien.
                row["t_tien_1"] = row["t_tien"];

                // Preview for partner 1 records the linked source record in stt_rec_dc: stt_rec_dc
                // for HD7, the header stt_rec_hdb for HD3, PNF and HD8, and for st 4 the header
                // stt_rec_tt0.
                if (EInfo.IsPreview == 1 && EInfo.Partner == 1)
                {
                    if (st == 3)
                    {
                        if (VoucherCode == "HD7" && TablePH.Columns.Contains("stt_rec_dc"))
                            row["stt_rec_dc"] = TablePH.Rows[0]["stt_rec_dc"];
                        else if ((VoucherCode == "HD3" || VoucherCode == "PNF" || VoucherCode == "HD8") && TablePH.Columns.Contains("stt_rec_hdb"))
                            row["stt_rec_dc"] = TablePH.Rows[0]["stt_rec_hdb"];
                        else if ((VoucherCode == "HD4" || VoucherCode == "HD5" || VoucherCode == "HDR") && TableCT.Columns.Contains("stt_rec_hdb"))
                        {
                            // HD4, HD5 and HDR collect the distinct non-empty stt_rec_hdb values
                            // from the lines and join them with ';'. Lines with "A", "A" and "B"
                            // give "A;B".
                            var strctt = TableCT.Rows.Cast<DataRow>().Where(x => x["stt_rec_hdb"].ToString().Trim() != "").Select(x => x["stt_rec_hdb"].ToString().Trim()).Distinct().ToList();
                            if (strctt.Count() != 0)
                                row["stt_rec_dc"] = string.Join(";", strctt.ToArray());
                        }
                    }

                    if (st == 4)
                        if (TablePH.Columns.Contains("stt_rec_tt0"))
                            row["stt_rec_dc"] = TablePH.Rows[0]["stt_rec_tt0"];
                }

                // Partner 4 copies these header columns without Contains checks, so the source
                // must have all of them.
                if (EInfo.Partner == 4)
                {
                    row["so_cmnd"] = TablePH.Rows[0]["so_cmnd"];
                    row["so_hc"] = TablePH.Rows[0]["so_hc"];
                    row["ma_dv_mua"] = TablePH.Rows[0]["ma_dv_mua"];
                    row["gc_td4"] = TablePH.Rows[0]["gc_td4"];
                    row["gc_td5"] = TablePH.Rows[0]["gc_td5"];
                    row["gc_td6"] = TablePH.Rows[0]["gc_td6"];
                    row["gc_td7"] = TablePH.Rows[0]["gc_td7"];
                    row["gc_td8"] = TablePH.Rows[0]["gc_td8"];
                    row["gc_td9"] = TablePH.Rows[0]["gc_td9"];
                }

                // Option M_READ_FC must hold an integer; any non-zero value turns M_READ_FC on.
                int read_fc = Int32.Parse(JalroTra.StartupBase.SysObj.GetOption("M_READ_FC").ToString().Trim());
                M_READ_FC = read_fc.Equals(0) ? false : true;

                if (string.IsNullOrEmpty(M_READ_LAN))
                    M_READ_LAN = JalroTra.StartupBase.SysObj.GetOption("M_READ_LAN").ToString().Trim();


                // The word-conversion arguments are: language, currency rows from TableNTInfo,
                // currency code (VND when empty), the t_tt total as a double, and M_READ_FC.
                Object[] args = { M_READ_LAN, DsTrans.Tables["TableNTInfo"].Rows,
                    (mnt.Trim().Equals("") ? "VND" : mnt), Convert.ToDouble(row["t_tt"].ToString()), M_READ_FC };

                // The second text uses the other language: "V" becomes "E", and any other value
                // becomes "V".
                string lan = (M_READ_LAN.Equals("V") ? "E" : "V");
                Object[] args2 = { lan, DsTrans.Tables["TableNTInfo"].Rows,
                   (mnt.Trim().Equals("") ? "VND" : mnt), Convert.ToDouble(row["t_tt"].ToString()), M_READ_FC };
                // HD3, HD4, and HD7 with is_dc_giam call the Read3 entry point, which receives the
                // negated total; all other vouchers call Read.
                if (VoucherCode == "HD3" || VoucherCode == "HD4" || (VoucherCode == "HD7" && TablePH.Columns.Contains("is_dc_tang")
                    && TablePH.Columns.Contains("is_dc_giam") && TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                    )
                {
                    row["t_tt_in_word"] = CallModule("SmLib.dll;SmLib.DocSo;Read3", args).ToString();
                    row["t_tt_in_word2"] = CallModule("SmLib.dll;SmLib.DocSo;Read3", args2).ToString();
                }
                else
                {
                    row["t_tt_in_word"] = CallModule("SmLib.dll;SmLib.DocSo;Read", args).ToString();
                    row["t_tt_in_word2"] = CallModule("SmLib.dll;SmLib.DocSo;Read", args2).ToString();
                }

                // The row is added only after all fields are set, so the cleanup below works on
                // Master row 0.
                dtMaster.Rows.Add(row);

                // For INVOICES, loai_kh "0" without a tax code shows ten_kh_thue as the name and
                // blanks it when it equals ong_ba. loai_kh "1" with tax code "-" clears the code,
                // and also clears ten_kh when it equals ong_ba.
                if (Type_HD.Equals("INVOICES"))
                {
                    string ten_kh_dvquanhe = dtMaster.Rows[0]["loai_kh"].ToString().Trim();
                    switch (ten_kh_dvquanhe)
                    {
                        case "0":
                            string ma_so_thue = dtMaster.Rows[0]["ma_so_thue"].ToString().Trim();
                            if (string.IsNullOrEmpty(ma_so_thue))
                            {
                                dtMaster.Rows[0]["ten_kh"] = dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim();
                                if (!dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                                {
                                    if (dtMaster.Rows[0]["ong_ba"].ToString().Trim() == dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim())
                                    {
                                        dtMaster.Rows[0]["ten_kh"] = string.Empty;
                                    }
                                }
                            }
                            break;
                        case "1":
                            ma_so_thue = dtMaster.Rows[0]["ma_so_thue"].ToString().Trim();
                            if (ma_so_thue.Equals("-"))
                            {
                                if (dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                                {
                                    dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                }
                                else
                                {
                                    if (dtMaster.Rows[0]["ten_kh"].ToString().Trim() == dtMaster.Rows[0]["ong_ba"].ToString().Trim())
                                    {
                                        dtMaster.Rows[0]["ten_kh"] = string.Empty;
                                        dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                    }
                                    else
                                    {
                                        dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            // Adds option-listed columns and sets mau_hddt, so_seri_hddt and so_ct_hddt on Master
            // row 0, overwriting what the header step wrote.
            data = DataCustomize(data, source);

            // PrepareDataTax runs only when M_MUTI_TAX_HDDT is "1". Its result replaces data
            // before the discount step below reads it.
            if (M_MUTI_TAX_HDDT == "1")
                data = PrepareDataTax(data, st);


            // For multi-rate INVOICES with M_THEM_CK_HDDT "2", the discount is added as one row
            // per tax rate instead of the single row built earlier, which is not added under these
            // flags.
            if (M_MUTI_TAX_HDDT == "1" && M_THEM_CK_HDDT == "2" && Type_HD == "INVOICES" )
            {                
                // The Compute calls below read thue_truoc_ck_tmp and thue_sau_ck_tmp from
                // data.Tables[1], so this call must leave those columns there.
                data = PrepareDataTaxBeforeDiscount(data);
                
                // An empty clone collects the new discount rows. They are added only after all
                // Master rows are processed.
                DataTable detail = data.Tables[1].Clone();
                 

                // Partner 4 runs DieuchinhThueLoai4 here, before the discount rows exist. The test
                // near the end of the method excludes exactly this case, so the call happens once
                // per PrepareData.
                if(EInfo.Partner == 4)
                    DieuchinhThueLoai4(data);
                
                foreach (DataRow drMaster in data.Tables[0].Rows)
                {                                        
                    string tmpStt_rec = drMaster["key"].ToString().Trim();

                    DataTable detail_tmp = data.Tables[1].Clone();                    

                    // Copies the detail rows whose key equals this Master row's stt_rec into
                    // detail_tmp, so each Master row's sums see only its own lines.
                    data.Tables[1].AsEnumerable().Where(x => x.Field<string>("key") == tmpStt_rec)
                                                            .CopyToDataTable(detail_tmp, LoadOption.PreserveChanges);                    

                    // Empty discounts become 0, so Sum(ck) adds numbers rather than nulls.
                    foreach(DataRow drDetail in detail_tmp.Rows)
                    {
                        decimal dck = 0;
                        decimal.TryParse(drDetail["ck"].ToString(), out dck);
                        drDetail["ck"] = dck;
                    }
                    // The line groups for rates 0, 3.5, 5, 8, 7, 10, -1 and -2. A rate outside
                    // these eight gets no discount row.
                    var thuecapnhat = from dData in detail_tmp.Select()
                                      where JalroTra.Sys.Data.ToDec(dData["thue_suati"]) == 0
                                      select dData;

                    var thuecapnhat35 = from dData in detail_tmp.Select()
                                        where JalroTra.Sys.Data.ToDec(dData["thue_suati"]) == 3.5M
                                        select dData;

                    var thuecapnhat5 = from dData in detail_tmp.Select()
                                       where JalroTra.Sys.Data.ToDec(dData["thue_suati"]) == 5
                                       select dData;

                    var thuecapnhat8 = from dData in detail_tmp.Select()
                                       where JalroTra.Sys.Data.ToDec(dData["thue_suati"]) == 8
                                       select dData;

                    var thuecapnhat7 = from dData in detail_tmp.Select()
                                       where JalroTra.Sys.Data.ToDec(dData["thue_suati"]) == 7
                                       select dData;

                    var thuecapnhat10 = from dData in detail_tmp.Select()
                                        where JalroTra.Sys.Data.ToDec(dData["thue_suati"]) == 10
                                        select dData;

                    var thuecapnhatLT = from dData in detail_tmp.Select()
                                        where JalroTra.Sys.Data.ToDec(dData["thue_suati"]) == -1
                                        select dData;

                    var thuecapnhatKCT = from dData in detail_tmp.Select()
                                         where JalroTra.Sys.Data.ToDec(dData["thue_suati"]) == -2
                                         select dData;

                    int hddt_round = int.Parse(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND").ToString().Trim());
                    if (BaseCurrencyCode != drMaster["ma_nt"].ToString().Trim() && M_RELEASED_FC == "1")
                        hddt_round = int.Parse(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_NT").ToString().Trim());
                    // The 0% group: tien is the sum of ck over those lines, and thue is the tax
                    // before discount minus the tax after discount. For example, ck 100 and 50
                    // with taxes 200 before and 185 after give tien 150 and thue 15. Partner 4
                    // stores ck as 0.
                    if (thuecapnhat.Count() > 0)
                    {
                        DataRow dr = detail.NewRow();                        
                        if (M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && drMaster["gc_thue"].ToString().Trim() != "")
                            dr["ten_vt"] = drMaster["gc_thue"].ToString().Trim();
                        else
                            dr["ten_vt"] = "(Chiết khấu)";

                        dr["key"] = tmpStt_rec;
                        dr["thue_suati"] = 0;

                        var sonn = Convert.ToDecimal(detail_tmp.Compute("Sum(ck)", "thue_suati = 0"));
                        var tmp = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 0"));
                        var saukm = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 0"));
                        dr["tien"] = sonn;
                        dr["ck"] = (EInfo.Partner == 4 ? 0 : sonn);
                        var datrr = tmp - saukm;
                        dr["thue"] = datrr;
                        // Under the 635 flags, partner 4 types the row "4" and others "3",
                        // matching the single discount row built earlier.
                        if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                        {
                            dr["xu_ly"] = (EInfo.Partner == 4 ? GetTinhChat("4") : GetTinhChat("3"));
                        }
                        
                        // Partner 5 needs explicit zeros for quantity and price on discount rows.
                        if (EInfo.Partner == 5)
                        {
                            dr["so_luong"] = 0;
                            dr["gia"] = 0;
                        }

                        // Partner 1 also carries a row total, discount plus tax difference.
                        if(EInfo.Partner == 1)
                            dr["t_tt"] = sonn + datrr;
                        // A group whose discount sums to zero adds no row.
                        if (sonn != 0)
                            detail.Rows.Add(dr);
                    }
                    // Same steps for lines at 3.5%. Its sum uses ToDec, so an all-null sum gives 0
                    // instead of throwing.
                    if (thuecapnhat35.Count() > 0)
                    {
                        DataRow dr = detail.NewRow();                        
                        if (M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && drMaster["gc_thue"].ToString().Trim() != "")
                            dr["ten_vt"] = drMaster["gc_thue"].ToString().Trim();
                        else
                            dr["ten_vt"] = "(Chiết khấu)";

                        dr["key"] = tmpStt_rec;
                        dr["thue_suati"] = 3.5;

                        var sonn = JalroTra.Sys.Data.ToDec(detail_tmp.Compute("Sum(ck)", "thue_suati = 3.5"));
                        var tmp = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 3.5"));
                        var saukm = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 3.5"));
                        dr["tien"] = sonn;
                        dr["ck"] = (EInfo.Partner == 4 ? 0 : sonn);
                        var datrr = tmp - saukm;
                        dr["thue"] = datrr;
                        if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                        {
                            dr["xu_ly"] = (EInfo.Partner == 4 ? GetTinhChat("4") : GetTinhChat("3"));
                        }
                        if (EInfo.Partner == 5)
                        {
                            dr["so_luong"] = 0;
                            dr["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            dr["t_tt"] = sonn + datrr;
                        if (sonn != 0)
                            detail.Rows.Add(dr);
                    }
                    // Same steps for lines at 5%.
                    if (thuecapnhat5.Count() > 0)
                    {
                        DataRow dr = detail.NewRow();                        
                        if (M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && drMaster["gc_thue"].ToString().Trim() != "")
                            dr["ten_vt"] = drMaster["gc_thue"].ToString().Trim();
                        else
                            dr["ten_vt"] = "(Chiết khấu)";

                        dr["key"] = tmpStt_rec;
                        dr["thue_suati"] = 5;

                        var sonn = Convert.ToDecimal(detail_tmp.Compute("Sum(ck)", "thue_suati = 5"));
                        var tmp = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 5"));
                        var saukm = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 5"));
                        dr["tien"] = sonn;
                        dr["ck"] = (EInfo.Partner == 4 ? 0 : sonn);
                        var datrr = tmp - saukm;

                        dr["thue"] = datrr;
                        if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                        {
                            dr["xu_ly"] = (EInfo.Partner == 4 ? GetTinhChat("4") : GetTinhChat("3"));
                        }
                        if (EInfo.Partner == 5)
                        {
                            dr["so_luong"] = 0;
                            dr["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            dr["t_tt"] = sonn + datrr;
                        if (sonn != 0)
                            detail.Rows.Add(dr);
                    }
                    // Same steps for lines at 7%.
                    if (thuecapnhat7.Count() > 0)
                    {
                        DataRow dr = detail.NewRow();
                        if (M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && drMaster["gc_thue"].ToString().Trim() != "")
                            dr["ten_vt"] = drMaster["gc_thue"].ToString().Trim();
                        else
                            dr["ten_vt"] = "(Chiết khấu)";

                        dr["key"] = tmpStt_rec;
                        dr["thue_suati"] = 7;

                        var sonn = Convert.ToDecimal(detail_tmp.Compute("Sum(ck)", "thue_suati = 7"));
                        var tmp = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 7"));
                        var saukm = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 7"));
                        dr["tien"] = sonn;
                        dr["ck"] = (EInfo.Partner == 4 ? 0 : sonn);
                        var datrr = tmp - saukm;
                        dr["thue"] = datrr;
                        if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                        {
                            dr["xu_ly"] = (EInfo.Partner == 4 ? GetTinhChat("4") : GetTinhChat("3"));
                        }
                        if (EInfo.Partner == 5)
                        {
                            dr["so_luong"] = 0;
                            dr["gia"] = 0;
                        }

                        if (EInfo.Partner == 1)
                            dr["t_tt"] = sonn + datrr;
                        if (sonn != 0)
                            detail.Rows.Add(dr);
                    }
                    // Same steps for lines at 8%.
                    if (thuecapnhat8.Count() > 0)
                    {
                        DataRow dr = detail.NewRow();                        
                        if (M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && drMaster["gc_thue"].ToString().Trim() != "")
                            dr["ten_vt"] = drMaster["gc_thue"].ToString().Trim();
                        else
                            dr["ten_vt"] = "(Chiết khấu)";

                        dr["key"] = tmpStt_rec;
                        dr["thue_suati"] = 8;

                        var sonn = Convert.ToDecimal(detail_tmp.Compute("Sum(ck)", "thue_suati = 8"));
                        var tmp = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 8"));
                        var saukm = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 8"));
                        dr["tien"] = sonn;
                        dr["ck"] = (EInfo.Partner == 4 ? 0 : sonn);
                        var datrr = tmp - saukm;
                        dr["thue"] = datrr;
                        if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                        {
                            dr["xu_ly"] = (EInfo.Partner == 4 ? GetTinhChat("4") : GetTinhChat("3"));
                        }
                        if (EInfo.Partner == 5)
                        {
                            dr["so_luong"] = 0;
                            dr["gia"] = 0;
                        }

                        if (EInfo.Partner == 1)
                            dr["t_tt"] = sonn + datrr;
                        if (sonn != 0)
                            detail.Rows.Add(dr);
                    }
                    // Same steps for lines at 10%.
                    if (thuecapnhat10.Count() > 0)
                    {
                        DataRow dr = detail.NewRow();
                        if (M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && drMaster["gc_thue"].ToString().Trim() != "")
                            dr["ten_vt"] = drMaster["gc_thue"].ToString().Trim();
                        else
                            dr["ten_vt"] = "(Chiết khấu)";

                        dr["key"] = tmpStt_rec;
                        dr["thue_suati"] = 10;

                        var sonn = Convert.ToDecimal(detail_tmp.Compute("Sum(ck)", "thue_suati = 10"));
                        var tmp = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 10"));
                        var saukm = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 10"));
                        dr["tien"] = sonn;
                        dr["ck"] = (EInfo.Partner == 4 ? 0 : sonn);
                        var datrr = tmp - saukm;
                        dr["thue"] = datrr;
                        if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                        {
                            dr["xu_ly"] = (EInfo.Partner == 4 ? GetTinhChat("4") : GetTinhChat("3"));
                        }
                        if (EInfo.Partner == 5)
                        {
                            dr["so_luong"] = 0;
                            dr["gia"] = 0;
                        }
                        if (EInfo.Partner == 1)
                            dr["t_tt"] = sonn + datrr;
                        if (sonn != 0)
                            detail.Rows.Add(dr);
                    }
                    // Same steps for lines with rate -1.
                    if (thuecapnhatLT.Count() > 0)
                    {
                        DataRow dr = detail.NewRow();
                        if (M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && drMaster["gc_thue"].ToString().Trim() != "")
                            dr["ten_vt"] = drMaster["gc_thue"].ToString().Trim();
                        else
                            dr["ten_vt"] = "(Chiết khấu)";

                        dr["key"] = tmpStt_rec;
                        dr["thue_suati"] = -1;
                        
                        var sonn = Convert.ToDecimal(detail_tmp.Compute("Sum(ck)", "thue_suati = -1"));
                        var tmp = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = -1"));
                        var sau = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = -1"));
                        dr["tien"] = sonn;
                        dr["ck"] = (EInfo.Partner == 4 ? 0 : sonn);
                        var datrr = tmp - sau;
                        dr["thue"] = datrr;
                        if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                        {
                            dr["xu_ly"] = (EInfo.Partner == 4 ? GetTinhChat("4") : GetTinhChat("3"));
                        }
                        if (EInfo.Partner == 5)
                        {
                            dr["so_luong"] = 0;
                            dr["gia"] = 0;
                        }

                        if (EInfo.Partner == 1)
                            dr["t_tt"] = sonn + datrr;
                        if (sonn != 0)
                            detail.Rows.Add(dr);
                    }
                    // Same steps for lines with rate -2.
                    if (thuecapnhatKCT.Count() > 0)
                    {
                        DataRow dr = detail.NewRow();
                        if (M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && drMaster["gc_thue"].ToString().Trim() != "")
                            dr["ten_vt"] = drMaster["gc_thue"].ToString().Trim();
                        else
                            dr["ten_vt"] = "(Chiết khấu)";

                        dr["key"] = tmpStt_rec;
                        dr["thue_suati"] = -2;

                        var sonn = Convert.ToDecimal(detail_tmp.Compute("Sum(ck)", "thue_suati = -2"));
                        var tmp = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = -2"));
                        var sau = Convert.ToDecimal(detail_tmp.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = -2"));
                        dr["tien"] = sonn;
                        dr["ck"] = (EInfo.Partner == 4 ? 0 : sonn);
                        var datrr = tmp - sau;
                        dr["thue"] = datrr;
                        if (NCC635.Any(x => x == EInfo.Partner) && M_SD_QD635.Equals("1"))
                        {
                            dr["xu_ly"] = (EInfo.Partner == 4 ? GetTinhChat("4") : GetTinhChat("3"));
                        }
                        if (EInfo.Partner == 5)
                        {
                            dr["so_luong"] = 0;
                            dr["gia"] = 0;
                        }

                        if (EInfo.Partner == 1)
                            dr["t_tt"] = sonn + datrr;
                        if (sonn != 0)
                            detail.Rows.Add(dr);
                    }
                }

                // Copied through ItemArray because a DataRow belongs to the table that created it
                // and cannot be added to another.
                foreach(DataRow dr in detail.Rows)
                {
                    data.Tables[1].Rows.Add(dr.ItemArray);
                }
            }
            
            // Partner 5 gets its own reshaping pass, before DataCustomize2.
            if (EInfo.Partner == 5)
                data = PrepareDataMInvoice2(data);

            // Applies the M_CUST_HDDT column mappings; it returns data unchanged when that option
            // is empty.
            data = DataCustomize2(data, source);

            // Partner 7 with st 2, 3 or 4 replaces data with the sectioned layout. The plug-in and
            // the final adjustments then receive that layout instead of Master and detail.
            if (EInfo.Partner == 7)
            {
                switch (st)
                {
                    case 2:
                    case 3:
                    case 4:
                        data = PrepareDataSInvoice(data, st);
                        break;
                }
            }

            // Tells the plug-in the status and voucher code under the keys st and M_MA_CT.
            Dictionary<string, string> stToMaCT = new Dictionary<string, string>();
            stToMaCT.Add("st", st.ToString());
            stToMaCT.Add("M_MA_CT", VoucherCode);
            // Optional customer plug-in CALMEVIA0.CustomizeData(dsSource0, data, {st, M_MA_CT}). A
            // non-null result replaces data, even when its table count differs. That difference
            // only sets isErrorLib0. Exceptions are logged and the unchanged data is kept.
            try
            {
                string m_StartUp_Path = JalroTra.StartupBase.SysObj.M_StartUp_Path;
                string dllName = "CALMEVIA0";
                string className = "CALMEVIA0";
                string methodName = "CustomizeData";
                int DS_tableCount_old = data.Tables.Count;
                Object[] arrPa = { dsSource0, data, stToMaCT };
                Object Result = Process(m_StartUp_Path, dllName, className, methodName, arrPa);
                if (Result != null)
                {
                    data = (DataSet)Result;                    
                    if (DS_tableCount_old != data.Tables.Count) isErrorLib0 = true;
                }
            }
            catch (Exception e1)
            {
                SmErrorLib.ErrorLog.CatchMessage(e1);
            }

            // DieuChinhLoai90 always runs after the plug-in, on whatever data set is current.
            DieuChinhLoai90(data);

            // Every case except the partner 4 multi-rate INVOICES case, which already ran
            // DieuchinhThueLoai4 before the per-rate discount rows.
            if(EInfo.Partner != 4 || M_MUTI_TAX_HDDT != "1" || M_THEM_CK_HDDT != "2" || Type_HD != "INVOICES")
                DieuchinhThueLoai4(data);            
            
            // CapnhatSttTinhchat4 runs last, after every step that adds or reorders rows.
            CapnhatSttTinhchat4(data);
        }

        /// <summary>
        /// Turns the filled Master and detail tables in ds into a new DataSet with
        /// generalInvoiceInfo, buyerInfo, sellerInfo, payments, itemInfo, summarizeInfo and
        /// taxBreakdowns, plus metadata for ISSUE. It stores the set in the static data and returns
        /// it. Header values go to each section by column name from Master row 0, and item rows are
        /// copied by name from detail. For st 3 and 4 it appends a text line naming the referenced
        /// invoice.
        /// </summary>
        public static DataSet PrepareDataSInvoice(DataSet ds, int st)
        {
            // PrepareData joins mail addresses with commas; this layout uses semicolons, so "A,B"
            // becomes "A;B". The change is made on ds before any copying.
            ds.Tables["Master"].Rows[0]["e_mail"] = ds.Tables["Master"].Rows[0]["e_mail"].ToString().Trim().Replace(',', ';');

            dtGeneralInvoiceInfo = new DataTable("generalInvoiceInfo");
            dtBuyerInfo = new DataTable("buyerInfo");
            dtSellerInfo = new DataTable("sellerInfo");
            dtPayments = new DataTable("payments");
            dtItemInfo = new DataTable("itemInfo");
            dtSummarizeInfo = new DataTable("summarizeInfo");
            dtTaxBreakdowns = new DataTable("taxBreakdowns");

            // From here ds still points to the old set: reads come from ds, and writes go to the
            // new tables.
            data = new DataSet();
            data.Tables.Add(dtGeneralInvoiceInfo);
            data.Tables.Add(dtBuyerInfo);
            data.Tables.Add(dtSellerInfo);
            data.Tables.Add(dtPayments);
            data.Tables.Add(dtItemInfo);
            data.Tables.Add(dtSummarizeInfo);
            data.Tables.Add(dtTaxBreakdowns);

            dtGeneralInvoiceInfo.Columns.Add("stt_rec");
            dtGeneralInvoiceInfo.Columns.Add("ma_loai_hd");
            dtGeneralInvoiceInfo.Columns.Add("mau_hddt");
            dtGeneralInvoiceInfo.Columns.Add("so_seri_hddt");
            dtGeneralInvoiceInfo.Columns.Add("ngay_hd");
            dtGeneralInvoiceInfo.Columns.Add("ma_nt");
            dtGeneralInvoiceInfo.Columns.Add("ty_gia", typeof(decimal));
            dtGeneralInvoiceInfo.Columns.Add("trang_thai_dc");
            dtGeneralInvoiceInfo.Columns.Add("trang_thai_tt", typeof(bool));
            dtGeneralInvoiceInfo.Columns.Add("cho_phep_tra_cuu", typeof(bool));
            // Reference fields exist only for st 3 and 4; the content-text step reads loai_dc from
            // here.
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
            // tl_ck and ck default to 0, so items copied from lines without a value hold 0, not
            // null.
            DataColumn tilck = new DataColumn("tl_ck", typeof(decimal));
            tilck.DefaultValue = 0;
            dtItemInfo.Columns.Add(tilck);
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
            
            // st 3 summary flags. They are copied from Master by name and then set to fixed values
            // below.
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

            // ISSUE documents get eight metadata rows, each with a fixed numeric id, a key name, a
            // value, a type, a label and two false flags.
            if (Type_HD.Equals("ISSUE"))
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

                DataRow thong_tin_1 = dtMetadata.NewRow();
                thong_tin_1["thong_tin_1"] = 1721;
                thong_tin_1["thong_tin_2"] = "commandNo";
                string so_lenhdd = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("so_lenhdd"))
                {
                    so_lenhdd = ds.Tables["Master"].Rows[0]["so_lenhdd"].ToString().Trim();
                }
                thong_tin_1["thong_tin_3"] = so_lenhdd;
                thong_tin_1["thong_tin_4"] = "text";
                thong_tin_1["thong_tin_5"] = "Căn cứ lệnh điều động số";
                thong_tin_1["thong_tin_6"] = false;
                thong_tin_1["thong_tin_7"] = false;
                dtMetadata.Rows.Add(thong_tin_1);

                DataRow thong_tin_2 = dtMetadata.NewRow();
                thong_tin_2["thong_tin_1"] = 1722;
                thong_tin_2["thong_tin_2"] = "commandDate";
                // thong_tin_8 is filled only when the Master order date is non-empty.
                // DateTime.Parse reads the dd/MM/yyyy text PrepareData wrote using the current
                // culture.
                DateTime ngay_lenhdd = new DateTime();
                if (ds.Tables["Master"].Columns.Contains("ngay_lenhdd"))
                {
                    if (!string.IsNullOrEmpty(ds.Tables["Master"].Rows[0]["ngay_lenhdd"].ToString().Trim()))
                    {
                        ngay_lenhdd = DateTime.Parse(ds.Tables["Master"].Rows[0]["ngay_lenhdd"].ToString().Trim());
                        thong_tin_2["thong_tin_8"] = ngay_lenhdd.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    }
                }
                thong_tin_2["thong_tin_4"] = "date";
                thong_tin_2["thong_tin_5"] = "Ngày điều động";
                thong_tin_2["thong_tin_6"] = false;
                thong_tin_2["thong_tin_7"] = false;
                dtMetadata.Rows.Add(thong_tin_2);

                DataRow thong_tin_3 = dtMetadata.NewRow();
                thong_tin_3["thong_tin_1"] = 1723;
                thong_tin_3["thong_tin_2"] = "commandOf";
                string cua_lenhdd = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("cua_lenhdd"))
                {
                    cua_lenhdd = ds.Tables["Master"].Rows[0]["cua_lenhdd"].ToString().Trim();
                }
                thong_tin_3["thong_tin_3"] = cua_lenhdd;
                thong_tin_3["thong_tin_4"] = "text";
                thong_tin_3["thong_tin_5"] = "Của";
                thong_tin_3["thong_tin_6"] = false;
                thong_tin_3["thong_tin_7"] = false;
                dtMetadata.Rows.Add(thong_tin_3);

                DataRow thong_tin_4 = dtMetadata.NewRow();
                thong_tin_4["thong_tin_1"] = 1724;
                thong_tin_4["thong_tin_2"] = "commandDes";
                string viec_lenhdd = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("viec_lenhdd"))
                {
                    viec_lenhdd = ds.Tables["Master"].Rows[0]["viec_lenhdd"].ToString().Trim();
                }
                thong_tin_4["thong_tin_3"] = viec_lenhdd;
                thong_tin_4["thong_tin_4"] = "text";
                thong_tin_4["thong_tin_5"] = "Về việc";
                thong_tin_4["thong_tin_6"] = false;
                thong_tin_4["thong_tin_7"] = false;
                dtMetadata.Rows.Add(thong_tin_4);

                DataRow thong_tin_5 = dtMetadata.NewRow();
                thong_tin_5["thong_tin_1"] = 1725;
                thong_tin_5["thong_tin_2"] = "contractNo";
                string hd_lenhdd = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("hd_lenhdd"))
                {
                    hd_lenhdd = ds.Tables["Master"].Rows[0]["hd_lenhdd"].ToString().Trim();
                }
                thong_tin_5["thong_tin_3"] = hd_lenhdd;
                thong_tin_5["thong_tin_4"] = "text";
                thong_tin_5["thong_tin_5"] = "Hợp đồng số";
                thong_tin_5["thong_tin_6"] = false;
                thong_tin_5["thong_tin_7"] = false;
                dtMetadata.Rows.Add(thong_tin_5);

                DataRow thong_tin_6 = dtMetadata.NewRow();
                thong_tin_6["thong_tin_1"] = 1726;
                thong_tin_6["thong_tin_2"] = "vehicle";
                string thong_tin_9 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("phuong_tien_lenhdd"))
                {
                    thong_tin_9 = ds.Tables["Master"].Rows[0]["phuong_tien_lenhdd"].ToString().Trim();
                }
                thong_tin_6["thong_tin_3"] = thong_tin_9;
                thong_tin_6["thong_tin_4"] = "text";
                thong_tin_6["thong_tin_5"] = "Phương tiện vận chuyển";
                thong_tin_6["thong_tin_6"] = false;
                thong_tin_6["thong_tin_7"] = false;
                dtMetadata.Rows.Add(thong_tin_6);

                DataRow thong_tin_7 = dtMetadata.NewRow();
                thong_tin_7["thong_tin_1"] = 1727;
                thong_tin_7["thong_tin_2"] = "exportAt";
                string thong_tin_11 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("tenkho_x_lenhdd"))
                {
                    thong_tin_11 = ds.Tables["Master"].Rows[0]["tenkho_x_lenhdd"].ToString().Trim();
                }
                thong_tin_7["thong_tin_3"] = thong_tin_11;
                thong_tin_7["thong_tin_4"] = "text";
                thong_tin_7["thong_tin_5"] = "Xuất tại kho";
                thong_tin_7["thong_tin_6"] = false;
                thong_tin_7["thong_tin_7"] = false;
                dtMetadata.Rows.Add(thong_tin_7);

                DataRow thong_tin_8 = dtMetadata.NewRow();
                thong_tin_8["thong_tin_1"] = 1728;
                thong_tin_8["thong_tin_2"] = "importAt";
                string thong_tin_12 = string.Empty;
                if (ds.Tables["Master"].Columns.Contains("tenkho_n_lenhdd"))
                {
                    thong_tin_12 = ds.Tables["Master"].Rows[0]["tenkho_n_lenhdd"].ToString().Trim();
                }
                thong_tin_8["thong_tin_3"] = thong_tin_12;
                thong_tin_8["thong_tin_4"] = "text";
                thong_tin_8["thong_tin_5"] = "Nhập tại kho";
                thong_tin_8["thong_tin_6"] = false;
                thong_tin_8["thong_tin_7"] = false;
                dtMetadata.Rows.Add(thong_tin_8);
            }

            DataRow drgeneralInvoiceInfo = dtGeneralInvoiceInfo.NewRow();
            DataRow drbuyerInfo = dtBuyerInfo.NewRow();
            DataRow drpayments = dtPayments.NewRow();
            DataRow drsummarizeInfo = dtSummarizeInfo.NewRow();
            DataRow drtaxBreakdowns = dtTaxBreakdowns.NewRow();
            // For every Master column, any same-named column in a section takes the Master row 0
            // value. Columns not in Master stay null. For example, t_tien lands in both
            // summarizeInfo and taxBreakdowns, and thue_suat in both as well.
            foreach (DataColumn dc in ds.Tables["Master"].Columns)
            {
                foreach (DataColumn dccol in dtGeneralInvoiceInfo.Columns)
                {
                    if (dc.ColumnName.Equals(dccol.ColumnName))
                    {
                        drgeneralInvoiceInfo[dccol.ColumnName] = ds.Tables["Master"].Rows[0][dc.ColumnName];
                    }
                }

                foreach (DataColumn dccol in dtBuyerInfo.Columns)
                {
                    if (dc.ColumnName.Equals(dccol.ColumnName))
                    {
                        drbuyerInfo[dccol.ColumnName] = ds.Tables["Master"].Rows[0][dc.ColumnName];
                    }
                }

                foreach (DataColumn dccol in dtPayments.Columns)
                {
                    if (dc.ColumnName.Equals(dccol.ColumnName))
                    {
                        drpayments[dccol.ColumnName] = ds.Tables["Master"].Rows[0][dc.ColumnName];
                    }
                }

                foreach (DataColumn dccol in dtSummarizeInfo.Columns)
                {
                    if (dc.ColumnName.Equals(dccol.ColumnName))
                    {
                        drsummarizeInfo[dccol.ColumnName] = ds.Tables["Master"].Rows[0][dc.ColumnName];
                    }
                }

                foreach (DataColumn dccol in dtTaxBreakdowns.Columns)
                {
                    if (dc.ColumnName.Equals(dccol.ColumnName))
                    {
                        drtaxBreakdowns[dccol.ColumnName] = ds.Tables["Master"].Rows[0][dc.ColumnName];
                    }
                }
            }
            
            // st 3 fixes the sign flags to true and ck_dc to 0, overriding whatever Master held.
            if (st.Equals(3))
            {
                drsummarizeInfo["total_amount_pos"] = true;
                drsummarizeInfo["total_tax_amount_pos"] = true;
                drsummarizeInfo["thue_am_duong"] = true;
                drsummarizeInfo["ck_dc"] = 0;
                drsummarizeInfo["ck_am_duong"] = true;
            }

            // The summary row is added before the item loop because each item reads
            // dtSummarizeInfo.Rows[0].
            dtSummarizeInfo.Rows.Add(drsummarizeInfo);

            // i advances in step with the foreach so Rows[i] is the current line. Afterwards it
            // equals the number of items, and the content line takes i + 1.
            int i = 0;
            foreach (DataRow dr in ds.Tables["detail"].Rows)
            {
                DataRow dritemInfo = dtItemInfo.NewRow();
                foreach (DataColumn dc in ds.Tables["detail"].Columns)
                {
                    foreach (DataColumn dccol in dtItemInfo.Columns)
                    {
                        if (dc.ColumnName.Equals(dccol.ColumnName))
                        {
                            // Discount columns are parsed with a fallback of 0, so empty or null
                            // values become 0.
                            if (dccol.ColumnName.Equals("tl_ck") || dccol.ColumnName.Equals("ck"))
                            {
                                decimal ddevsun = 0;
                                decimal.TryParse(ds.Tables["detail"].Rows[i][dc.ColumnName].ToString(), out ddevsun);                                
                                dritemInfo[dccol.ColumnName] = ddevsun;
                            }
                            else
                                dritemInfo[dccol.ColumnName] = ds.Tables["detail"].Rows[i][dc.ColumnName];
                        }
                    }
                }

                // Every item takes the header thue_suat, so per-line rates from detail are not
                // kept in this layout.
                dritemInfo["thue_suati"] = dtSummarizeInfo.Rows[0]["thue_suat"];
                // For st 3, every item carries the header tax total in t_thue_dc.
                if (st == 3)
                    dritemInfo["t_thue_dc"] = dtSummarizeInfo.Rows[0]["t_thue"];

                // ISSUE items always have tax 0.
                if (Type_HD.Equals("ISSUE"))
                    dritemInfo["thue"] = 0;
                i++;

                dtItemInfo.Rows.Add(dritemInfo);
            }

            // Seller fields are empty strings, so these columns are present but blank.
            DataRow drsellerInfo = dtSellerInfo.NewRow();
            drsellerInfo["ten_ng_ban"] = "";
            drsellerInfo["ma_so_thue_ng_ban"] = "";
            drsellerInfo["dia_chi_ng_ban"] = "";
            drsellerInfo["dien_thoai_ng_ban"] = "";
            drsellerInfo["e_mail_ng_ban"] = "";
            drsellerInfo["ten_nh_ng_ban"] = "";
            drsellerInfo["tk_nh_ng_ban"] = "";

            dtGeneralInvoiceInfo.Rows.Add(drgeneralInvoiceInfo);
            dtBuyerInfo.Rows.Add(drbuyerInfo);
            dtSellerInfo.Rows.Add(drsellerInfo);
            dtPayments.Rows.Add(drpayments);
            dtTaxBreakdowns.Rows.Add(drtaxBreakdowns);

            string strcontent = string.Empty;

            // st 3 and 4 require Master ngay_ct_dc in exactly yyyy-MM-dd; ParseExact throws
            // otherwise, for example when PrepareData found no source date column and left it
            // empty.
            if (st == 3 || st == 4)
            {
                string so_ct_dc = ds.Tables["Master"].Rows[0]["so_ct_dc"].ToString().Trim();
                DateTime ngay_ct_dc = DateTime.ParseExact(ds.Tables["Master"].Rows[0]["ngay_ct_dc"].ToString().Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                string ngaylap3 = ngay_ct_dc.ToString("dd/MM/yyyy").Replace('-', '/');

                switch (st)
                {
                    case 3:
                        // For loai_dc "1", the generic wording is replaced by the increase text
                        // when dc_tgiam_sinvoice is "1" and by the decrease text otherwise. Other
                        // loai_dc values get the information-adjustment text.
                        if (dtGeneralInvoiceInfo.Rows[0]["loai_dc"].ToString().Trim().Equals("1"))
                        {
                            strcontent = string.Format("Hóa đơn điều chỉnh tăng/giảm cho hóa đơn điện tử số {0} lập ngày {1}", so_ct_dc, ngaylap3);
                            if (dc_tgiam_sinvoice.Equals("1"))
                            {
                                strcontent = string.Format("Hóa đơn điều chỉnh tăng cho hóa đơn điện tử số {0} lập ngày {1}", so_ct_dc, ngaylap3);
                            }
                            else
                            {
                                strcontent = string.Format("Hóa đơn điều chỉnh giảm cho hóa đơn điện tử số {0} lập ngày {1}", so_ct_dc, ngaylap3);
                            }
                        }
                        else
                        {
                            strcontent = string.Format("Hóa đơn điều chỉnh thông tin cho hóa đơn điện tử số {0} lập ngày {1}", so_ct_dc, ngaylap3);
                        }
                        break;
                    case 4:
                        strcontent = string.Format("Hóa đơn thay thế cho hóa đơn điện tử số {0} lập ngày {1}", so_ct_dc, ngaylap3);
                        break;
                }
                
                if (!string.IsNullOrEmpty(strcontent))
                {
                    // The content line comes after the copied items, typed GetTinhChat("2") with
                    // zero tax.
                    DataRow dritemInfo = dtItemInfo.NewRow();
                    dritemInfo["stt"] = i + 1;
                    dritemInfo["ten_vt"] = strcontent;
                    if (dritemInfo.Table.Columns.Contains("xu_ly"))
                        dritemInfo["xu_ly"] = GetTinhChat("2");
                    dritemInfo["thue"] = 0;
                    dtItemInfo.Rows.Add(dritemInfo);
                }
            }
            return data;
        }
        #endregion

        /// <summary>
        /// Loads path\assembyName.dll, finds the type assembyName.className, creates it with its
        /// public parameterless constructor and invokes methodName on that instance. The overload
        /// is chosen from the runtime types of the arguments. A missing file appends a line to
        /// assembly_log.txt in the same folder and returns null. Any exception during loading,
        /// lookup or invocation is caught and also yields null, so a null result does not show
        /// which of these happened.
        /// </summary>
        public static object Process(string path, string assembyName, string className, string methodName, object[] parameters)
        {
            object result = null;
            try
            {
                string dllPath = path + "\\" + assembyName + ".dll";
                if (!File.Exists(dllPath))
                {
                    using (StreamWriter writer = new StreamWriter(path + "\\assembly_log.txt", true))
                    {
                        writer.WriteLine(string.Concat(DateTime.Now, assembyName, ".dll is not exist."));
                    }
                    return null;
                }

                Type type = Assembly.LoadFrom(dllPath).GetType(assembyName + "." + className);

                // One slot per argument, since GetUpperBound(0) + 1 is the array length. A null
                // argument leaves its slot null, and Type.GetMethod throws on a null element,
                // which the catch turns into a null result.
                Type[] paramTypes = new Type[parameters.GetUpperBound(0) + 1];
                int index = 0;
                foreach (object param in parameters)
                {
                    if (param != null)
                        paramTypes[index] = param.GetType();
                    index++;
                }

                // When no method or parameterless constructor matches, the null reference throws
                // on use, which also ends in a null result.
                MethodInfo method = type.GetMethod(methodName, paramTypes);
                ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
                object instance = constructor.Invoke(null);
                result = method.Invoke(instance, parameters);
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Adds and fills extra columns named in options M_INV_CUS_PH (header) and M_INV_CUS_CT
        /// (detail), each a semicolon list of column names, taking values from the filtered source
        /// copies in dsFilter. Header values are matched by stt_rec; detail values are copied by
        /// row position. It then always sets mau_hddt, so_seri_hddt and so_ct_hddt on Master row 0.
        /// </summary>
        private static DataSet DataCustomize(DataSet data0, DataSet dsFilter)
        {
            string strPH = JalroTra.StartupBase.SysObj.GetOption("M_INV_CUS_PH").ToString().Trim();
            string strCT = JalroTra.StartupBase.SysObj.GetOption("M_INV_CUS_CT").ToString().Trim();

            string[] arrPH = strPH.Split(';');
            string[] arrCT = strCT.Split(';');

            // Split on an empty string yields one empty element, so the test against string.Empty
            // is what skips an unset option.
            if (arrPH.Count() > 0 && strPH != string.Empty)
            {
                //kiểm tra trên data0 đã có chưa, chưa có thì add mới vào
                if (data0.Tables.Contains("Master"))
                {
                    foreach (string strHeader in arrPH)
                    {
                        if (!data0.Tables["Master"].Columns.Contains(strHeader))
                        {
                            // A header column is added only when the source header has it, and it
                            // takes the source type.
                            if (dsFilter.Tables[0].Columns.Contains(strHeader))
                            {
                                Type dt = dsFilter.Tables[0].Columns[strHeader].DataType;
                                if (!data0.Tables["Master"].Columns.Contains(strHeader))
                                    data0.Tables["Master"].Columns.Add(strHeader, dt);
                            }
                        }
                    }

                    for (int i = 0; i < data0.Tables["Master"].Rows.Count; i++)
                    {
                        foreach (string strHeader in arrPH)
                        {
                            if (data0.Tables["Master"].Columns.Contains(strHeader))
                            {
                                List<DataRow> result = new List<DataRow>();
                                // Each Master row takes the value from the first source header row
                                // with the same trimmed stt_rec. With no match the value stays
                                // null.
                                result = dsFilter.Tables[0].Select().Where(x => x["stt_rec"].ToString().Trim() == data0.Tables["Master"].Rows[i]["stt_rec"].ToString().Trim()).ToList();
                                if (result.Count > 0)
                                    data0.Tables["Master"].Rows[i][strHeader] = result.FirstOrDefault()[strHeader];
                            }
                        }
                    }
                }
            }

            if (arrCT.Count() > 0 && strCT != string.Empty)
            {
                //kiểm tra trên data0 đã có chưa, chưa có thì add mới vào
                if (data0.Tables.Contains("detail"))
                {
                    // The count is taken before the copy, so rows beyond it are not touched.
                    int ctounts = data0.Tables["detail"].Rows.Count;
                    foreach (string strHeader in arrCT)
                    {
                        if (!data0.Tables["detail"].Columns.Contains(strHeader))
                        {
                            // Detail columns are added with the source column's type. The name
                            // must exist in the source lines or the lookup returns null and the
                            // call throws.
                            Type dt = dsFilter.Tables[1].Columns[strHeader].DataType;
                            data0.Tables["detail"].Columns.Add(strHeader, dt);
                        }
                    }

                    // Output row i takes source row i. Output rows past the source count, such as
                    // appended discount, note or PO rows, are skipped. For example, 5 output rows
                    // and 3 source rows leave rows 3 and 4 unchanged.
                    for (int i = 0; i < ctounts; i++)
                    {
                        foreach (string strHeader in arrCT)
                        {
                            if (i > dsFilter.Tables[1].Rows.Count - 1) continue;
                            data0.Tables["detail"].Rows[i][strHeader] = dsFilter.Tables[1].Rows[i][strHeader];
                        }
                    }
                }
            }

            // pattern and serial here are not locals of this method. They replace the values
            // PrepareData computed for Master row 0.
            if (!data0.Tables["Master"].Columns.Contains("mau_hddt"))
            {
                Type dt = dsFilter.Tables[0].Columns["mau_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("mau_hddt", dt);
            }
            data0.Tables["Master"].Rows[0]["mau_hddt"] = pattern;


            if (!data0.Tables["Master"].Columns.Contains("so_seri_hddt"))
            {
                Type dt = dsFilter.Tables[0].Columns["so_seri_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_seri_hddt", dt);
            }
            data0.Tables["Master"].Rows[0]["so_seri_hddt"] = serial;

            if (!data0.Tables["Master"].Columns.Contains("so_ct_hddt"))
            {
                Type dt = dsFilter.Tables[0].Columns["so_ct_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_ct_hddt", dt);
            }
            // The invoice number is copied from the source header column so_ct_hddt, not from
            // so_ct_hddt0.
            data0.Tables["Master"].Rows[0]["so_ct_hddt"] = dsFilter.Tables[0].Rows[0]["so_ct_hddt"];

            return data0;
        }
        /// <summary>
        /// Applies option M_CUST_HDDT, a semicolon list of rules shaped like
        /// VOUCHER=PH?target:source or VOUCHER=CT?target:source, where VOUCHER is a voucher code or
        /// ALL. PH rules copy a non-empty header value into Master row 0. CT rules write into the
        /// source lines in tbDetail and then copy that column into detail by position. A temporary
        /// ma_ct column lets rules apply to one voucher code, and it is removed before return.
        /// </summary>
        private static DataSet DataCustomize2(DataSet data0, DataSet dsFilter)
        {
            string customhddt = JalroTra.StartupBase.SysObj.GetOption("M_CUST_HDDT").ToString().Trim();

            if (string.IsNullOrEmpty(customhddt))
                return data0;

            // The temporary ma_ct columns hold each row's voucher code for the rule test; they are
            // dropped at the end.
            if (!data0.Tables["Master"].Columns.Contains("ma_ct"))
                data0.Tables["Master"].Columns.Add("ma_ct");

            if (!data0.Tables["detail"].Columns.Contains("ma_ct"))
                data0.Tables["detail"].Columns.Add("ma_ct");

            foreach (DataRow m0 in data0.Tables["Master"].Rows)
            {
                // Master rows take ma_ct from the first tbMain row with the same stt_rec.
                foreach (DataRow ms in dsFilter.Tables["tbMain"].Rows)
                {
                    if (m0["stt_rec"].ToString().Equals(ms["stt_rec"].ToString()))
                    {
                        m0["ma_ct"] = ms["ma_ct"];
                        break;
                    }
                }
            }

            foreach (DataRow m0 in data0.Tables["detail"].Rows)
            {
                // Detail rows are matched by key against tbDetail stt_rec. Without a break, the
                // last matching source row wins.
                foreach (DataRow ms in dsFilter.Tables["tbDetail"].Rows)
                {
                    if (m0["key"].ToString().Equals(ms["stt_rec"].ToString()))
                    {
                        m0["ma_ct"] = ms["ma_ct"];
                    }
                }
            }
            data0.AcceptChanges();

            // Each rule must contain '=', '?' and ':', or the indexing throws. For example,
            // "ALL=CT?ten_vt:ghi_chu" gives mactc ALL, isph false, fromdata ten_vt (the target)
            // and cololy ghi_chu (the source).
            string[] strlist = customhddt.Split(';');
            foreach (string info in strlist)
            {
                string mactc = info.Split('=')[0];
                bool isph = info.Split('=')[1].Split('?')[0].Equals("PH") ? true : false;
                string fromdata = info.Split('=')[1].Split('?')[1].Split(':')[0];
                string cololy = info.Split('=')[1].Split('?')[1].Split(':')[1];

                if (isph)
                {
                    // PH rules read the source column from the first tbMain row and write only
                    // when it is non-empty. Master row 0 must already have the target column.
                    string stt_rec_0 = dsFilter.Tables["tbMain"].Rows[0][cololy].ToString();
                    if (mactc.Equals("ALL"))
                    {
                        if (!string.IsNullOrEmpty(stt_rec_0))
                            data0.Tables["Master"].Rows[0][fromdata] = stt_rec_0;
                    }
                    else if (mactc.Equals(data0.Tables["Master"].Rows[0]["ma_ct"].ToString()))
                    {
                        if (!string.IsNullOrEmpty(stt_rec_0))
                            data0.Tables["Master"].Rows[0][fromdata] = stt_rec_0;
                    }
                }
                else
                {
                    // CT rules run only when detail and tbDetail both have the target column and
                    // tbDetail has the source column. The source value is written into tbDetail
                    // itself, so dsFilter is changed.
                    foreach (DataRow m0 in dsFilter.Tables["tbDetail"].Rows)
                    {
                        if (data0.Tables["detail"].Columns.Contains(fromdata) &&
                            dsFilter.Tables["tbDetail"].Columns.Contains(fromdata) &&
                            dsFilter.Tables["tbDetail"].Columns.Contains(cololy))
                        {
                            string pattern = m0[cololy].ToString();
                            if (mactc.Equals("ALL"))
                            {
                                if (!string.IsNullOrEmpty(pattern))
                                    m0[fromdata] = pattern;
                            }
                            else if (mactc.Equals(m0["ma_ct"]))
                            {
                                if (!string.IsNullOrEmpty(pattern))
                                    m0[fromdata] = pattern;
                            }
                        }
                    }

                    dsFilter.Tables["tbDetail"].AcceptChanges();

                    // Copies the target column by position into detail. Detail rows past the
                    // tbDetail count keep their value, as in DataCustomize.
                    for (int i = 0; i < data0.Tables["detail"].Rows.Count; i++)
                    {
                        if (dsFilter.Tables["tbDetail"].Rows.Count > i)
                            data0.Tables["detail"].Rows[i][fromdata] = dsFilter.Tables["tbDetail"].Rows[i][fromdata];
                    }

                    data0.Tables["detail"].AcceptChanges();
                }
            }
            // Removing the helper columns restores the schema later steps expect.
            data0.Tables["Master"].Columns.Remove("ma_ct");
            data0.Tables["detail"].Columns.Remove("ma_ct");
            data0.AcceptChanges();

            return data0;
        }
    }
}
