/*
 * Builds a master/detail DataSet, held in the static field data, from the tagged vouchers of a
 * source DataSet. CreateStruct must run first: it creates fresh dtMaster and dtDetail tables whose
 * columns depend on st, EVROTRO settings and the partner. PrepareData then writes one master row
 * per tagged header and one detail row per matching line, plus discount, note and PO rows. After
 * that it reshapes the result through DataCustomize, EVROTRO tax helpers, DataCustomize2 and an
 * optional EVROTRO0 plugin that Process loads by reflection. GetThueSuat supports the master pass
 * by finding a voucher's highest line rate in TableCT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Reflection;
using JalroTra;
using SmErrorLib;
using System.Data.SqlClient;

namespace EVROTRO
{
    /// <summary>
    /// All state lives in static members, so only one batch is prepared at a time. PrepareData
    /// works on the tables left by the last CreateStruct call, so CreateStruct must run before
    /// every PrepareData call.
    /// </summary>
    class InvData2
    {
        /// <summary>
        /// PrepareData adds one row per tagged header, in TablePH order. Row i of dtMaster matches
        /// row i of TablePH only because CreateStruct left the table empty, and the loai_kh fixes
        /// in PrepareData rely on that.
        /// </summary>
        public static DataTable dtMaster;
        /// <summary>
        /// Every row carries its header's trimmed stt_rec in key. DataCustomize, DataCustomize2 and
        /// the per-rate discount step use key to group lines under a master row.
        /// </summary>
        public static DataTable dtDetail;
        /// <summary>
        /// Holds the Master and detail tables, plus option for partner 4. PrepareData reassigns it
        /// from DataCustomize, the EVROTRO tax helpers, DataCustomize2 and the plugin, so a
        /// reference taken before PrepareData may not be the final DataSet.
        /// </summary>
        public static DataSet data;
        /// <summary>
        /// Copy of the tagged header rows, set at the start of PrepareData. GetThueSuat and the
        /// discount-name checks read it, and some header fields are edited in it before dsFilter
        /// copies it.
        /// </summary>
        public static DataTable TablePH;
        /// <summary>
        /// Lines of the tagged headers. PrepareData changes them in place: it fills default tax
        /// codes, flips signs and zeroes tax on ma_loai 90 lines. It does this before building
        /// dtDetail and before the master tax sums read the table.
        /// </summary>
        public static DataTable TableCT;
        /// <summary>
        /// Name/value rows built for partner 4 only and added to data as the table named option.
        /// </summary>
        public static DataTable TableOption;
        /// <summary>
        /// When it holds text, PrepareData adds it to TableOption as the invoiceKey value for
        /// partner 4.
        /// </summary>
        public static string msbm = string.Empty;

        /// <summary>
        /// Replaces dtMaster, dtDetail and data with empty tables, dropping whatever an earlier
        /// batch left. Columns added without a type are strings, and amount columns are decimal.
        /// Each column that PrepareData writes must be created here under the same condition,
        /// because assigning to a missing column throws ArgumentException.
        /// </summary>
        public static void CreateStruct(int st)
        {
            dtMaster = new DataTable("Master");
            dtDetail = new DataTable("detail");

            // DataCustomize and DataCustomize2 look the tables up by the names Master and detail,
            // so both names must stay as they are.
            data = new DataSet();
            data.Tables.Add(dtMaster);
            data.Tables.Add(dtDetail);

            //MASTER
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
            // If M_NHIEU_TS=1 then new fields
            if (EVROTRO.M_NHIEU_TS == 1)
            {
                // The per-rate tax totals exist only when M_NHIEU_TS is 1, and PrepareData writes
                // them under the same test. DefaultValue 0 makes new rows start at zero instead of
                // null.
                System.Data.DataColumn colFreeTax = new DataColumn("t_thuefree", typeof(decimal));
                colFreeTax.DefaultValue = 0;
                System.Data.DataColumn coll0Tax = new DataColumn("t_thue0", typeof(decimal));
                coll0Tax.DefaultValue = 0;
                System.Data.DataColumn col5Tax = new DataColumn("t_thue5", typeof(decimal));
                col5Tax.DefaultValue = 0;
                System.Data.DataColumn col35Tax = new DataColumn("t_thue35", typeof(decimal));
                col35Tax.DefaultValue = 0;
                // The variable col10Tax holds the t_thue07 column, which PrepareData fills from
                // thue_suat_07.
                System.Data.DataColumn col10Tax = new DataColumn("t_thue07", typeof(decimal));
                col10Tax.DefaultValue = 0;
                System.Data.DataColumn col8Tax = new DataColumn("t_thue8", typeof(decimal));
                col8Tax.DefaultValue = 0;

                dtMaster.Columns.Add(colFreeTax);
                dtMaster.Columns.Add(coll0Tax);
                dtMaster.Columns.Add(col5Tax);
                dtMaster.Columns.Add(col35Tax);
                dtMaster.Columns.Add(col10Tax);
                dtMaster.Columns.Add(col8Tax);
            }
            // t_thue is added after the optional per-rate columns. Column positions, and so
            // ItemArray order, therefore shift with M_NHIEU_TS.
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
            dtMaster.Columns.Add("gc_dc_hddt");
            dtMaster.Columns.Add("ty_gia", typeof(decimal));

            // st 9 adds ghi_chu_huy. st 3 and 4 add ghi_chu_dc and ngay_hddt0 just below, and st 3
            // also adds loai_dc to the detail table. In PrepareData, st 2, 3 or 4 also makes
            // mau_hddt and so_seri_hddt come from EVROTRO.qshdddt.
            if (st.Equals(9))
                dtMaster.Columns.Add("ghi_chu_huy");

            // If st=3|st=4 => dtMaster.Columns.Add("ghi_chu_dc") and dtMaster.Columns.Add("ngay_hddt0")
            if (st.Equals(4) || st.Equals(3))
            {
                dtMaster.Columns.Add("ghi_chu_dc");
                dtMaster.Columns.Add("ngay_hddt0");
            }

            // Thong tin lenh dieu dong cho phieu xuat
            if (EVROTRO.Type_HD.Equals("ISSUE"))
            {
                // The master pass fills these columns under the same Type_HD test. It reads the
                // matching header columns without a column check, so every ISSUE source header
                // must carry all of them.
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

            // Detail
            dtDetail.Columns.Add("key");
            // stt is the only integer column. PrepareData numbers item lines from 1 across the
            // whole batch; discount, note and PO rows get no number.
            dtDetail.Columns.Add("stt", typeof(int));
            dtDetail.Columns.Add("stt_rec0");
            dtDetail.Columns.Add("ma_vt");
            dtDetail.Columns.Add("ten_vt");
            dtDetail.Columns.Add("dvt");
            dtDetail.Columns.Add("so_luong", typeof(decimal));
            dtDetail.Columns.Add("gia", typeof(decimal));
            dtDetail.Columns.Add("tien", typeof(decimal));
            dtDetail.Columns.Add("thue", typeof(decimal));
            dtDetail.Columns.Add("tl_ck", typeof(decimal));
            dtDetail.Columns.Add("ck", typeof(decimal));
            dtDetail.Columns.Add("km_ck", typeof(decimal));
            // Scans EVROTRO.DsTrans.Tables[0], not the ds later passed to PrepareData, for any
            // voucher type that IsNhieuts accepts. break stops after the first hit, because adding
            // thue_suati twice would throw DuplicateNameException.
            foreach (DataRow dr in EVROTRO.DsTrans.Tables[0].Rows)
            {
                if (EVROTRO.IsNhieuts(dr["ma_ct"].ToString().Trim()))
                {
                    dtDetail.Columns.Add("thue_suati", typeof(decimal));
                    break;
                }
            }

            if (st.Equals(3))
                dtDetail.Columns.Add("loai_dc", typeof(int));

            // xu_ly exists only under this partner and M_SD_QD635 test. Every write to xu_ly in
            // PrepareData repeats the same test, and the two must stay in step.
            if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
            {
                dtDetail.Columns.Add("xu_ly");
            }

            // t_tt exists only for partners 5 and 1. PrepareData writes it under the same test.
            if (FA11Einvoice.EInfo.Partner == 5 || FA11Einvoice.EInfo.Partner == 1)
                dtDetail.Columns.Add("t_tt", typeof(decimal));

            // PrepareData writes ma_loai only as "90", for lines of that type; other rows leave it
            // null.
            dtDetail.Columns.Add("ma_loai");
        }

        #region get thue suat lon nhat trong chung tu
        /// <summary>
        /// Ham tim thue suat lon nhat trong chung tu
        /// </summary>
        /// <param name="dr">Dong dang duyet</param>
        /// <returns>Tra ve thue suat lon nhat trong chung tu</returns>
        public static decimal GetThueSuat(DataRow dr)
        {
            //Gan mac dinh la co thue
            decimal thsuat = -3;
            //Lay ra cac dong chi tiet trong ct tuong ung voi chung tu
            DataTable tmpDt = TableCT.AsEnumerable().Where(x => x.Field<string>("stt_rec") == dr["stt_rec"].ToString()).CopyToDataTable();
            // Walks only this voucher's lines, which are copied out of TableCT by stt_rec, so
            // PrepareData must have set TableCT first. CopyToDataTable throws
            // InvalidOperationException when no line matches, so a header without lines fails
            // here. Field<string> also needs stt_rec to be a string column.
            for (int i = 0; i < tmpDt.Rows.Count; i++)
            {
                decimal ths = 0;
                string maThue = tmpDt.Rows[i]["ma_thue_i"].ToString().Trim();
                // A line keeps its own thue_suati text unless its code matches one of the three
                // special settings checked next.
                string thsTemp = tmpDt.Rows[i]["thue_suati"].ToString().Trim();
                // The three special codes replace the line's rate: M_KHONG_THUE compares as -1,
                // M_KO_TINH_THUE as -2 and M_THUE_THUHO as -3. If a code matches more than one
                // setting, the last test wins.
                if (!string.IsNullOrEmpty(maThue) && maThue == EVROTRO.M_KHONG_THUE.Trim())
                    thsTemp = "-1";
                if (!string.IsNullOrEmpty(maThue) && maThue == EVROTRO.M_KO_TINH_THUE.Trim())
                    thsTemp = "-2";
                if (!string.IsNullOrEmpty(maThue) && maThue == EVROTRO.M_THUE_THUHO.Trim())
                    thsTemp = "-3";

                // TryParse sets ths to 0 when the text is empty or not a number, so such a line
                // counts as rate 0 and beats every special code. Example: lines with 5, 10 and
                // M_KHONG_THUE give 10. A line with M_KHONG_THUE and a line with M_THUE_THUHO give
                // -1, because the start value -3 is the floor.
                decimal.TryParse(thsTemp, out ths);
                if (ths > thsuat)
                    thsuat = ths;
            }
            // The master pass stores this in thue_suat for per-line-rate vouchers. A later match
            // of thSuat against a special code can still overwrite it with -1, -2 or -3.
            return thsuat;
        }
        #endregion

        /// <summary>
        /// Fills dtMaster and dtDetail from ds. ds.Tables[0] holds headers with a bool tag column,
        /// and ds.Tables[1] holds lines linked to them by stt_rec. The steps run in a fixed order:
        /// header fixes, partner 4 options, tax-code defaults, detail rows per header with extra
        /// rows, master rows, DataCustomize, the EVROTRO tax helpers, per-rate discount rows,
        /// DataCustomize2, the plugin and three EVROTRO adjustments. Settings are re-read from
        /// EVROTRO and StartupBase.SysObj on every call.
        /// </summary>
        public static void PrepareData(DataSet ds, int st)
        {
            //MASTER
            DataSet dsFilter = new DataSet();

            // Field<bool> needs a non-null tag on every header. CopyToDataTable throws when no
            // header is tagged, so callers must tag at least one.
            TablePH = ds.Tables[0].AsEnumerable()
                .Where(x => x.Field<bool>("tag"))
                .CopyToDataTable();

            // Keeps each line whose stt_rec text equals any tagged header's stt_rec, comparing
            // untrimmed text. Like the step above, it throws when the tagged headers have no lines
            // at all.
            TableCT = ds.Tables[1].Rows.Cast<DataRow>()
                .Where(a => TablePH.Rows.Cast<DataRow>()
                .Any(b => a["stt_rec"].ToString() == b["stt_rec"].ToString()))
                .CopyToDataTable();

            #region Sửa lỗi ten_vt null when PX VAY RA vs PX VAY VE

            // ISSUE vouchers of batch type PXV or PXE get "-" in both customer name columns before
            // dsFilter copies the headers. The copy and every later read therefore see the dash.
            if (EVROTRO.Type_HD.Equals("ISSUE"))
            {
                if (EVROTRO.M_MA_CT.Equals("PXV") || EVROTRO.M_MA_CT.Equals("PXE"))
                {
                    for (int i = 0; i < TablePH.Rows.Count; i++)
                    {
                        if(TablePH.Columns.Contains("ten_kh"))
                            TablePH.Rows[i]["ten_kh"] = "-";

                        if (TablePH.Columns.Contains("ten_kh2"))
                            TablePH.Rows[i]["ten_kh2"] = "-";
                    }
                    // AcceptChanges commits the dash edits as the rows' current values before the
                    // copies below are taken.
                    TablePH.AcceptChanges();
                }
            }
            #endregion sửa lỗi ten_vt null when PX VAY RA VÀ PX VAY VỀ

            #region CUSTOME HD xuat, doi, dieu chinh

            if (EVROTRO.Type_HD.Equals("INVOICES"))
            {
                // For INVOICES batches, headers whose ma_ct is one of these eight types take
                // ten_kh from ten_kh_hddt, but only when both columns exist.
                string[] CHXuat = new string[] { "HDA", "HD1", "HDS", "HD3", "HD8", "HD4", "HDR", "PXF" };

                foreach (DataRow dr in TablePH.Rows)
                {
                    string ma_ct_tmp = dr["ma_ct"].ToString();
                    if (CHXuat.Any(x => x == ma_ct_tmp))
                    {
                        // The inner loop rewrites every header of the same type. With several such
                        // headers the same copy is repeated, and the result does not change.
                        for (int i = 0; i < TablePH.Rows.Count; i++)
                        {
                            if (TablePH.Columns.Contains("ten_kh") &&
                                TablePH.Rows[i]["ma_ct"].ToString().Equals(ma_ct_tmp))
                                if (TablePH.Columns.Contains("ten_kh_hddt"))
                                    TablePH.Rows[i]["ten_kh"] = TablePH.Rows[i]["ten_kh_hddt"];
                        }
                        TablePH.AcceptChanges();
                    }
                }
            }

            #endregion CUSTOME HD xuat, doi, dieu chinh

            string maNt0 = "";
            string thSuat = string.Empty;
            // These values are declared once for the whole batch, not per header. The running
            // maximum thue_suat, the text code thSuat and the per-rate totals carry over from one
            // voucher to the next, and each master row receives the same totals.
            decimal thue_suat = 0;
            decimal thue_suat_tmp = 0;
            // thue_suat_free starts at -1 and is only ever set to -1, -2 or -3, by the last line
            // whose code matched a special setting. It is a marker, not a sum.
            decimal thue_suat_free = -1;
            decimal thue_suat_0 = 0;
            decimal thue_suat_5 = 0;
            decimal thue_suat_035 = 0;
            decimal thue_suat_07 = 0;
            decimal thue_suat_8 = 0;

            // dsFilter keeps copies taken at this point. They include the header name changes
            // above, but not the later TableCT edits: tax-code defaults, sign flips and zeroed tax
            // on ma_loai 90 lines. DataCustomize, DataCustomize2 and the PO lookup read these
            // copies.
            dsFilter.Tables.Clear();
            dsFilter.Tables.Add(TablePH.Copy());
            dsFilter.Tables.Add(TableCT.Copy());

            #region Doanh Nghiep Syvario doi VAT DHKD
            // Partner 4 gets an option table, added to data at the end of this block. Because it
            // is added under the fixed name option, a second PrepareData on the same data would
            // fail, so CreateStruct must run first each time.
            if (FA11Einvoice.EInfo.Partner == 4)
            {
                TableOption = new DataTable("option");
                TableOption.Columns.Add("name");
                TableOption.Columns.Add("value");

                // invoiceKey is added only when msbm holds text; the other three names are always
                // added.
                if (msbm != string.Empty)
                    TableOption.Rows.Add("invoiceKey", msbm);

                // One quota code is used for the whole batch, read from the first tagged row.
                EVROTRO.M_MA_QS = TablePH.Rows[0]["ma_qs"].ToString().Trim();

                // The result of GetQsEx is read as an array whose element 0 is a bool. When it is
                // true, elements 2 and 3 fill invoiceForm and invoiceSerial and voucherBook stays
                // empty. When it is false, element 1 fills voucherBook and the other two stay
                // empty.
                var result = FA11Einvoice.FInvoice.GetQsEx(EVROTRO.M_MA_QS);
                if ((bool)result[0])
                {
                    TableOption.Rows.Add("voucherBook", "");
                    TableOption.Rows.Add("invoiceForm", (string)result[2]);
                    TableOption.Rows.Add("invoiceSerial", (string)result[3]);
                }
                else
                {
                    TableOption.Rows.Add("voucherBook", (string)result[1]);
                    TableOption.Rows.Add("invoiceForm", "");
                    TableOption.Rows.Add("invoiceSerial", "");
                }
                // Once added, TableOption travels with data through every later step, including
                // the plugin.
                data.Tables.Add(TableOption);
            }
            #endregion

            #region Xu ly don gian hoa tien 0 don hang xuat GENERAL
            // For INVOICES batches, a line with both ma_thue_i and thue_suati empty gets a
            // default, so the decimal.Parse in the detail pass has a number. Partner 4 on HD7 and
            // PX7 gets rate -9. Every other line gets code KT with rate -1. A line with only one
            // of the two fields empty is left unchanged.
            if (EVROTRO.Type_HD.Equals("INVOICES"))
            {
                foreach (DataRow dr in TablePH.Rows)
                {
                    string ma_ct = dr["ma_ct"].ToString().Trim();
                    string stt_rec = dr["stt_rec"].ToString().Trim();
                    foreach (DataRow drCT in TableCT.Rows)
                    {
                        // Lines are matched to their header by trimmed stt_rec here and in the
                        // detail pass.
                        if (!drCT["stt_rec"].ToString().Trim().Equals(stt_rec)) continue;
                        if (string.IsNullOrEmpty(drCT["ma_thue_i"].ToString().Trim()) &&
                            string.IsNullOrEmpty(drCT["thue_suati"].ToString().Trim()))
                        {
                            if (FA11Einvoice.EInfo.Partner == 4 && (ma_ct == "HD7" || ma_ct == "PX7"))
                                drCT["thue_suati"] = -9; //HDDT ko kê khai - ko tt, ko in ra hóa đơn
                            else
                            {
                                drCT["ma_thue_i"] = "KT"; //không thuế cho hàng 0 đồng
                                drCT["thue_suati"] = -1;
                            }
                        }
                    }
                }
                // The defaults exist only in TableCT; dsFilter was copied before them and still
                // holds the empty values.
                TableCT.AcceptChanges();

            }
            #endregion Xu ly don gian hoa tien 0 don hang xuat GENERAL

            // containsMaLoai is computed once, because both ma_loai reads below are guarded only
            // by it.
            bool containsMaLoai = TableCT.Columns.Contains("ma_loai");
            int countct = TableCT.Rows.Count;//So dong ct
            if (countct > 0)
            {
                #region Grid Detail

                // stt runs across the whole batch. Example: two vouchers with 3 and 2 lines get
                // stt 1 to 3 and 4 to 5.
                int stt = 1;
                // Rows are emitted grouped by header, in TablePH order. Each header's discount,
                // note and PO rows come right after its own lines.
                foreach (DataRow dr0 in TablePH.Rows)
                {
                    string ma_ct = dr0["ma_ct"].ToString().Trim();
                    string stt_rec = dr0["stt_rec"].ToString().Trim();
                    for (int i = 0; i < countct; i++)
                    {//So detail
                        if (!TableCT.Rows[i]["stt_rec"].ToString().Trim().Equals(stt_rec)) continue;

                        // ma_loai 90 lines are changed in TableCT itself. tien2 and tien_nt2
                        // change sign, and thue and thue_nt become 0. Example: tien2 500 becomes
                        // -500. The copies into dtDetail and the master t_thue sums read the
                        // changed values, while dsFilter keeps the old ones.
                        if (containsMaLoai
                            && TableCT.Rows[i]["ma_loai"].ToString().Trim() == "90")
                        {
                            if(TableCT.Columns.Contains("tien2"))
                                TableCT.Rows[i]["tien2"] = -EVROTRO.ParseDecimal(TableCT.Rows[i]["tien2"], 0);
                            if (TableCT.Columns.Contains("tien_nt2"))
                                TableCT.Rows[i]["tien_nt2"] = -EVROTRO.ParseDecimal(TableCT.Rows[i]["tien_nt2"], 0);

                            if (TableCT.Columns.Contains("thue"))
                                TableCT.Rows[i]["thue"] = 0;
                            if (TableCT.Columns.Contains("thue_nt"))
                                TableCT.Rows[i]["thue_nt"] = 0;
                        }

                        // Only lines of per-line-rate vouchers whose rate is at least the running
                        // maximum thue_suat enter. That maximum starts at 0 and carries across
                        // vouchers, so negative rates never enter. decimal.Parse throws on an
                        // empty or non-numeric thue_suati. Inside, thSuat moves toward the highest
                        // code seen.
                        if (EVROTRO.IsNhieuts(ma_ct) && decimal.Parse(TableCT.Rows[i]["thue_suati"].ToString().Trim()) >= thue_suat)
                        {
                            thue_suat = decimal.Parse(TableCT.Rows[i]["thue_suati"].ToString().Trim());

                            // An empty code sets KT only while thSuat is still empty, and never
                            // for partner 4 on HD7 or PX7.
                            if (string.IsNullOrEmpty(TableCT.Rows[i]["ma_thue_i"].ToString().Trim()) && string.IsNullOrEmpty(thSuat))
                            {
                                if (FA11Einvoice.EInfo.Partner != 4 || (ma_ct != "HD7" && ma_ct != "PX7"))
                                    thSuat = "KT";
                            }
                            else
                            {
                                // Code 00 replaces thSuat only when thSuat does not parse to a
                                // positive number. Example: thSuat 10 with a 00 line stays 10,
                                // while an empty or KT thSuat becomes 00.
                                if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim() == "00")
                                {
                                    decimal number_00 = 0;
                                    decimal.TryParse(thSuat, out number_00);
                                    if (number_00 > 0) { }//do nothing
                                    else
                                        thSuat = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                }
                                else
                                {
                                    // Other codes are compared as numbers, and a text code reads
                                    // as 0. Equal numbers replace thSuat unless it is 00;
                                    // otherwise a positive code at least as big wins. Example:
                                    // thSuat 05 and code 10 give 10, thSuat 10 and code 05 keep
                                    // 10, thSuat 00 and code 05 give 05, and an empty thSuat with
                                    // code KT gives KT.
                                    decimal number_0 = 0;
                                    decimal.TryParse(TableCT.Rows[i]["ma_thue_i"].ToString().Trim(), out number_0);
                                    decimal number_00 = 0;
                                    decimal.TryParse(thSuat, out number_00);
                                    if (number_0 == number_00 && thSuat != "00")
                                        thSuat = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                    else
                                    {
                                        if(number_0 > 0 && number_0 >= number_00)
                                            thSuat = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                    }   
                                }     
                            }
                            thue_suat_tmp = LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                            // For HD4 the header's ma_thue in TablePH takes this line's code. With
                            // several qualifying lines the last one wins, and the master pass
                            // later reads that ma_thue.
                            if (ma_ct.Equals("HD4"))
                                TablePH.Rows[TablePH.Rows.IndexOf(dr0)]["ma_thue"] = TableCT.Rows[i]["ma_thue_i"];
                        }

                        #region dtDetail
                        // Each line of the header gets one detail row, and any field not set stays
                        // null. key and stt_rec0 are what DataCustomize and DataCustomize2 use to
                        // match the row back to its source line.
                        DataRow drDetail = dtDetail.NewRow();

                        // Ma VT
                        if (TableCT.Columns.Contains("ma_vt"))
                        {
                            // An empty item code leaves ma_vt null rather than an empty string.
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["ma_vt"].ToString().Trim()))
                                drDetail["ma_vt"] = TableCT.Rows[i]["ma_vt"].ToString().Trim();
                        }

                        // xu_ly starts at 1 and is overwritten in order. HD3/HD4 lines without
                        // stt_rec_hdb get 3, and km_ck values 1 to 4 give 2. HD7/PX7 lines get 4
                        // when quantity, price, amount and tax are all zero, and 1 otherwise. The
                        // last write wins.
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            drDetail["xu_ly"] = "1";
                            //Nếu là phiếu bo sung va khoong co hoa don goc thì thủ tục là 3
                            if (
                                (ma_ct == "HD3" || ma_ct == "HD4")
                                && string.IsNullOrEmpty(TableCT.Rows[i]["stt_rec_hdb"].ToString().Trim())
                             )
                                drDetail["xu_ly"] = "3";
                        }

                        // Thue suat
                        if (EVROTRO.IsNhieuts(ma_ct))
                            if (TableCT.Columns.Contains("thue_suati"))
                            {
                                // Only a non-empty thue_suati is copied. The three special codes
                                // are stored as -1, -2 and -3 in place of the line's own rate; any
                                // other line stores its trimmed rate text into the decimal column.
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue_suati"].ToString().Trim()))
                                {
                                    if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KHONG_THUE))
                                        drDetail["thue_suati"] = -1;
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KO_TINH_THUE))
                                        drDetail["thue_suati"] = -2;
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_THUHO))
                                        drDetail["thue_suati"] = -3;
                                    else
                                        drDetail["thue_suati"] = TableCT.Rows[i]["thue_suati"].ToString().Trim();
                                }
                            }

                        // Thue
                        if (TableCT.Columns.Contains("thue"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue"].ToString().Trim()))
                            {
                                // This currency rule is used throughout. When the voucher's ma_nt
                                // differs from M_ma_nt0 and M_RELEASED_FC is "1", the _nt column
                                // is read; otherwise the base column is read. Example: ma_nt USD,
                                // base VND and M_RELEASED_FC 1 read thue_nt.
                                if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() &&
                                    EVROTRO.M_RELEASED_FC == "1")
                                    // Co doi ngoai te va cho phép nhập nguyên tệ
                                    drDetail["thue"] = TableCT.Rows[i]["thue_nt"].ToString().Trim();
                                else
                                    // Khong chon mang ngoai te hoac ko bat FC
                                    drDetail["thue"] =
                                        TableCT.Rows[i]["thue"].ToString().Trim();
                            }

                            // The per-rate totals always read thue, never thue_nt. With
                            // M_TACHGOP_3507 at 0, code 05 and rate 3.5 add to thue_suat_5. Code
                            // 8, code 10 and rate 7 all add to thue_suat_8. A special code only
                            // sets thue_suat_free.
                            if(EVROTRO.M_TACHGOP_3507==0)
                            {
                                if (TableCT.Columns.Contains("ma_thue_i"))
                                {
                                    if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KHONG_THUE))
                                    {
                                        thue_suat_free = -1;
                                    }
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KO_TINH_THUE))
                                    {
                                        thue_suat_free = -2;
                                    }
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_THUHO))
                                    {
                                        thue_suat_free = -3;
                                    }
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("00"))
                                        thue_suat_0 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("05") || TableCT.Rows[i]["thue_suati"].ToString().Trim().Equals("3.5"))
                                        thue_suat_5 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("8"))
                                        thue_suat_8 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("10") || TableCT.Rows[i]["thue_suati"].ToString().Trim().Equals("7"))
                                        thue_suat_8 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                }
                            }
                            else
                            {
                                // With any other M_TACHGOP_3507 value, codes equal to M_THUE_TS_35
                                // and M_THUE_TS_07 get their own totals, thue_suat_035 and
                                // thue_suat_07. Codes 8 and 10 both add to thue_suat_8. A code
                                // matching none of the tests adds to no total.
                                if (TableCT.Columns.Contains("ma_thue_i"))
                                {
                                    if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KHONG_THUE))
                                    {
                                        thue_suat_free = -1;
                                    }
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_KO_TINH_THUE))
                                    {
                                        thue_suat_free = -2;
                                    }
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_THUHO))
                                    {
                                        thue_suat_free = -3;
                                    }
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("00"))
                                        thue_suat_0 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_TS_35))
                                        thue_suat_035 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("05"))
                                        thue_suat_5 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(EVROTRO.M_THUE_TS_07))
                                        thue_suat_07 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("8"))
                                        thue_suat_8 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("10"))
                                        thue_suat_8 += LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["thue"].ToString().Trim());
                                }
                            }
                        }

                        // HD1, HD4 and HDS take the item name from dien_giaii instead of ten_vt.
                        if (ma_ct.Equals("HD1") || ma_ct.Equals("HD4") || ma_ct.Equals("HDS"))
                            drDetail["ten_vt"] = TableCT.Rows[i]["dien_giaii"].ToString().Trim();
                        else drDetail["ten_vt"] = TableCT.Rows[i]["ten_vt"].ToString().Trim();

                        // HD4 lines take the shorter else branch, which reads quantity,
                        // gia2/gia_nt2 and tien2/tien_nt2 with TryParse so empty or bad text gives
                        // 0. That branch skips the ISSUE re-read, tl_ck and ck.
                        if (!ma_ct.Equals("HD4"))
                        {
                            //Dvt
                            drDetail["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();

                            // Key (stt_rec)
                            drDetail["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim();

                            // Stt_rec0
                            drDetail["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();

                            // So luong
                            drDetail["so_luong"] = 0;
                            // Zero is written first, so an empty quantity still leaves a number.
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["so_luong"].ToString().Trim()))
                                drDetail["so_luong"] =
                                    LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["so_luong"].ToString().Trim());

                            // Gia
                            drDetail["gia"] = 0;
                            // Price comes from gia2, or gia_nt2, when the line table has gia2;
                            // otherwise from gia or gia_nt. An empty source keeps the 0 written
                            // above.
                            if (TableCT.Columns.Contains("gia2"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                                {
                                    if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1")
                                        // Co doi ngoai te va cho phép nhập nguyên tệ
                                        drDetail["gia"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["gia_nt2"].ToString().Trim());
                                    else
                                        // Khong chon mang ngoai te hoac ko bat FC
                                        drDetail["gia"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["gia2"].ToString().Trim());
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                                {
                                    if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1")
                                        // Co doi ngoai te va cho phép nhập nguyên tệ
                                        drDetail["gia"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["gia_nt"].ToString().Trim());
                                    else
                                        // Khong chon mang ngoai te hoac ko bat FC
                                        drDetail["gia"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["gia"].ToString().Trim());
                                }
                            }

                            // Tien
                            drDetail["tien"] = 0;
                            // Amount follows the same choice between the tien2 pair and the tien
                            // pair. An empty source keeps 0.
                            if (TableCT.Columns.Contains("tien2"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                                {
                                    if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1")
                                        // Co doi ngoai te va cho phép nhập nguyên tệ
                                        drDetail["tien"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["tien_nt2"].ToString().Trim());
                                    else
                                        // Khong chon mang ngoai te hoac ko bat FC
                                        drDetail["tien"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["tien2"].ToString().Trim());
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                                {
                                    if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1")
                                        // Co doi ngoai te va cho phép nhập nguyên tệ
                                        drDetail["tien"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["tien_nt"].ToString().Trim());
                                    else
                                        // Khong chon mang ngoai te hoac ko bat FC
                                        drDetail["tien"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["tien"].ToString().Trim());
                                }
                            }

                            // For ISSUE batches, price and amount are read again and replace the
                            // values above. If system variable M_ADD_GIA_PX is not 1 they come
                            // from gia/tien; if it is 1, from gia2/tien2. Each uses the currency
                            // rule, and these reads do not check that the columns exist.
                            if (EVROTRO.Type_HD.Equals("ISSUE"))
                            {
                                if (!StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1"))
                                {
                                    if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1")
                                    // Co doi ngoai te va cho phép nhập nguyên tệ
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                                            drDetail["gia"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["gia_nt"].ToString().Trim());

                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                                            drDetail["tien"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["tien_nt"].ToString().Trim());
                                    }
                                    else
                                    // Khong chon mang ngoai te hoac ko bat FC
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                                            drDetail["gia"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["gia"].ToString().Trim());

                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                                            drDetail["tien"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["tien"].ToString().Trim());
                                    }
                                }
                                else
                                {
                                    if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1")
                                    // Co doi ngoai te va cho phép nhập nguyên tệ
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                                            drDetail["gia"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["gia_nt2"].ToString().Trim());

                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                                            drDetail["tien"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["tien_nt2"].ToString().Trim());
                                    }
                                    else
                                    // Khong chon mang ngoai te hoac ko bat FC
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                                            drDetail["gia"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["gia2"].ToString().Trim());

                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                                            drDetail["tien"] =
                                            LorlaNor.SysFunc.Parsedecimal(TableCT.Rows[i]["tien2"].ToString().Trim());
                                    }

                                }
                            }

                            // Tl_ck
                            drDetail["tl_ck"] = 0;
                            // tl_ck uses decimal.Parse, so a non-numeric value throws instead of
                            // falling back to 0.
                            if (TableCT.Columns.Contains("tl_ck"))
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["tl_ck"].ToString().Trim()))
                                    drDetail["tl_ck"] = decimal.Parse(TableCT.Rows[i]["tl_ck"].ToString().Trim());

                            // Ck
                            drDetail["ck"] = 0;
                            // ck uses TryParse, so bad text gives 0. For a released foreign
                            // voucher without a ck_nt column, number_ck stays 0 even when ck has a
                            // value.
                            if (TableCT.Columns.Contains("ck"))
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["ck"].ToString().Trim()))
                                {
                                    decimal number_ck = 0;
                                    if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1" )
                                    // Co doi ngoai te va cho phép nhập nguyên tệ
                                    {
                                        if (TableCT.Columns.Contains("ck_nt"))
                                            decimal.TryParse(TableCT.Rows[i]["ck_nt"].ToString().Trim(), out number_ck);
                                    }
                                    else
                                        // Khong chon mang ngoai te hoac ko bat FC
                                        decimal.TryParse(TableCT.Rows[i]["ck"].ToString().Trim(),out number_ck);

                                    drDetail["ck"] = number_ck;
                                }

                            // Km_ck
                            drDetail["km_ck"] = 0;
                            // km_ck is parsed with decimal.Parse, which throws on non-numeric
                            // text. Under the xu_ly test, the values 1 to 4 set xu_ly to 2.
                            if (TableCT.Columns.Contains("km_ck"))
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim()))

                                {
                                    drDetail["km_ck"] = decimal.Parse(TableCT.Rows[i]["km_ck"].ToString().Trim());
                                    //Nếu là dòng khuyến mại cb và có hàng khuyến mại ko tính tiền
                                    if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) &&
                                             EVROTRO.M_SD_QD635.Equals("1"))
                                    {
                                        var ckArr = new[] { "1", "2", "3", "4" };
                                        if (ckArr.Any(x => x == TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                        {
                                            drDetail["xu_ly"] = "2";
                                        }
                                    }
                                }
                        }
                        else
                        {
                            // HD4 rows get unit, key, stt_rec0, quantity, price, amount and km_ck
                            // only; tl_ck and ck stay null.
                            drDetail["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();
                            drDetail["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim();
                            drDetail["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();
                            decimal number_1 = 0;
                            decimal.TryParse(TableCT.Rows[i]["so_luong"].ToString().Trim(), out number_1);
                            drDetail["so_luong"] = number_1;
                            decimal number_2 = 0;
                            if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() && EVROTRO.M_RELEASED_FC == "1" )
                                decimal.TryParse(TableCT.Rows[i]["gia_nt2"].ToString().Trim(), out number_2);
                            else
                                decimal.TryParse(TableCT.Rows[i]["gia2"].ToString().Trim(), out number_2);
                            drDetail["gia"] = number_2;
                            // When tien2 is empty, the amount is 0 even for a released foreign
                            // voucher.
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                            {
                                decimal number_3 = 0;
                                if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() && EVROTRO.M_RELEASED_FC == "1")
                                    decimal.TryParse(TableCT.Rows[i]["tien_nt2"].ToString().Trim(), out number_3);
                                else
                                    decimal.TryParse(TableCT.Rows[i]["tien2"].ToString().Trim(), out number_3);
                                drDetail["tien"] = number_3;
                            }
                            else
                                drDetail["tien"] = 0;

                            drDetail["km_ck"] = 0;
                            if (TableCT.Columns.Contains("km_ck"))
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                {
                                    drDetail["km_ck"] = decimal.Parse(TableCT.Rows[i]["km_ck"].ToString().Trim());
                                    //Nếu là dòng khuyến mại cb và có hàng khuyến mại ko tính tiền
                                    if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) &&
                                             EVROTRO.M_SD_QD635.Equals("1"))
                                    {
                                        var ckArr = new[] { "1", "2", "3", "4" };
                                        if (ckArr.Any(x => x == TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                        {
                                            drDetail["xu_ly"] = "2";
                                        }
                                    }
                                }
                        }

                        //Thủ tục dành cho PS đặc biệt
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            if (ma_ct.Equals("HD7") ||
                                ma_ct.Equals("PX7"))
                            {
                                drDetail["xu_ly"] = "4";

                                decimal so_luong = 0;
                                decimal don_gia = 0;
                                decimal thanh_tien = 0;
                                decimal thue = 0;

                                decimal.TryParse(drDetail["so_luong"].ToString(), out so_luong);
                                decimal.TryParse(drDetail["gia"].ToString(), out don_gia);
                                decimal.TryParse(drDetail["tien"].ToString(), out thanh_tien);
                                decimal.TryParse(drDetail["thue"].ToString(), out thue);

                                // Null fields parse as 0. Example: an HD7 line with zero quantity,
                                // price, amount and tax keeps xu_ly 4, while tax 10 turns it into
                                // 1.
                                if (so_luong != 0 || don_gia != 0 || thanh_tien != 0 || thue != 0)
                                    drDetail["xu_ly"] = "1";

                            }
                        }

                        // The line total is amount minus line discount plus tax, read back from
                        // this row. Null fields count as 0. Example: tien 1,000, ck 100 and thue
                        // 90 give t_tt 990.
                        if (FA11Einvoice.EInfo.Partner == 5 || FA11Einvoice.EInfo.Partner == 1)
                        {
                            decimal tien = 0;
                            decimal thue = 0;
                            decimal chietkhau = 0;
                            decimal thanh_tien = 0;
                            decimal.TryParse(drDetail["tien"].ToString(), out tien);
                            decimal.TryParse(drDetail["thue"].ToString(), out thue);
                            decimal.TryParse(drDetail["ck"].ToString(), out chietkhau);
                            thanh_tien = tien - chietkhau + thue;
                            drDetail["t_tt"] = thanh_tien;
                        }

                        // Only ma_loai 90 is copied to the detail row; other lines leave the
                        // column null.
                        if (containsMaLoai && TableCT.Rows[i]["ma_loai"].ToString().Trim() == "90")
                            drDetail["ma_loai"] = "90";

                        // stt is set only on item lines, so the extra rows added after this loop
                        // carry no number.
                        drDetail["stt"] = stt;
                        
                        dtDetail.Rows.Add(drDetail);
                        stt++;
                        #endregion
                    }

                    // Them dong chiet khau
                    if (FA11Einvoice.EInfo.Partner != 2)
                        if (TablePH.Columns.Contains("t_ck"))
                            if (!string.IsNullOrEmpty(dr0["t_ck"].ToString().Trim()))
                            {
                                // The header discount row is built for every partner except 2 and
                                // needs a non-empty t_ck. tckTmp holds t_ck and tckNTTmp holds
                                // t_ck_nt. For HDA with M_TEMP_SUM_KM 1, both take the t_ck_kem_km
                                // values when those columns exist.
                                decimal tckTmp = LorlaNor.SysFunc.Parsedecimal(dr0["t_ck"].ToString().Trim());
                                decimal tckNTTmp = 0;
                                if (TablePH.Columns.Contains("t_ck_nt"))
                                {
                                    if (!string.IsNullOrEmpty(dr0["t_ck_nt"].ToString().Trim()))
                                        decimal.TryParse(dr0["t_ck_nt"].ToString().Trim(), out tckNTTmp);
                                }

                                if (EVROTRO.M_TEMP_SUM_KM == "1" && ma_ct.Equals("HDA"))
                                {
                                    if (TablePH.Columns.Contains("t_ck_kem_km"))
                                        decimal.TryParse(dr0["t_ck_kem_km"].ToString().Trim(), out tckTmp);

                                    if (TablePH.Columns.Contains("t_ck_kem_km_nt"))
                                        decimal.TryParse(dr0["t_ck_kem_km_nt"].ToString().Trim(), out tckNTTmp);
                                }

                                // The discount becomes its own row only when M_THEM_CK_HDDT is 1,
                                // or 2 with M_MUTI_TAX_HDDT at 0, and either amount is non-zero.
                                // For INVOICES with M_MUTI_TAX_HDDT 1 and M_THEM_CK_HDDT 2,
                                // per-rate discount rows are built near the end instead.
                                if (EVROTRO.M_THEM_CK_HDDT == "1" || (EVROTRO.M_MUTI_TAX_HDDT == "0" && EVROTRO.M_THEM_CK_HDDT == "2"))
                                {
                                    if (tckTmp != 0 || tckNTTmp != 0)
                                    {
                                        DataRow drCK = dtDetail.NewRow();
                                        // The name is gc_thue when M_TEN_CK is 1 and gc_thue has
                                        // text, else the fixed label. tien and ck both carry the
                                        // discount, while rate, quantity and stt stay null.
                                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr0["gc_thue"].ToString().Trim() != "")
                                            drCK["ten_vt"] = dr0["gc_thue"].ToString().Trim();
                                        else
                                            drCK["ten_vt"] = "Chiết khấu";
                                        drCK["key"] = dr0["stt_rec"].ToString().Trim();

                                        if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() && EVROTRO.M_RELEASED_FC == "1")
                                        {
                                            drCK["tien"] = tckNTTmp;
                                            drCK["ck"] = tckNTTmp;
                                        }
                                        else
                                        {
                                            drCK["tien"] = tckTmp;
                                            drCK["ck"] = tckTmp;
                                        }

                                        //Nếu PX ban khach hang 635.
                                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && 
                                            EVROTRO.M_SD_QD635.Equals("1") )
                                        {
                                            // Under the xu_ly test, the discount row gets 3 in the
                                            // M_MUTI_TAX_HDDT 0 with M_THEM_CK_HDDT 2 case, and 4
                                            // otherwise.
                                            if (EVROTRO.M_MUTI_TAX_HDDT == "0" && EVROTRO.M_THEM_CK_HDDT == "2")
                                                drCK["xu_ly"] = "3";
                                            else
                                                drCK["xu_ly"] = "4";
                                        }

                                        if (FA11Einvoice.EInfo.Partner == 4)
                                        {
                                            // For partner 4 with M_TT_AD_HDDT 2, tien and ck
                                            // become negative when the batch's M_MA_CT is HD3 or
                                            // HD4. They do the same for HD7 or PX7 when is_dc_giam
                                            // is 1 on the first row of InvData.TablePH. Example: a
                                            // discount of 50 becomes -50.
                                            if (EVROTRO.M_TT_AD_HDDT.Equals("2"))
                                            {
                                                //thành tiền là âm nếu là phiếu điều chỉnh giảm dòng chiết khấu SĐ khi PX hạch toán CK
                                                if (EVROTRO.M_MA_CT == "HD3" || EVROTRO.M_MA_CT == "HD4" || ((EVROTRO.M_MA_CT == "HD7" || EVROTRO.M_MA_CT == "PX7") && InvData.TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1"))
                                                {
                                                    decimal tmp_tien = 0;
                                                    decimal.TryParse(drCK["tien"].ToString().Trim(), out tmp_tien);
                                                    drCK["tien"] = -tmp_tien;

                                                    decimal tmp_ck = 0;
                                                    decimal.TryParse(drCK["ck"].ToString().Trim(), out tmp_ck);
                                                    drCK["ck"] = -tmp_ck;
                                                }
                                            }
                                        }
                                        dtDetail.Rows.Add(drCK);
                                    }
                                }
                            }

                    #region Them Gc_dc_HDDT
                    //Kiem tra neu la don giam tru thi them ghi chu 
                    if (FA11Einvoice.EInfo.Partner == 4)
                    {
                        // For partner 4, a header with xu_ly_hddt 1 and text in gc_dc_hddt gets
                        // one extra detail row that carries the text as ten_vt. Headers with
                        // xu_ly_hddt 2 put the text on the master row instead.
                        if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                        {
                            if (dr0["xu_ly_hddt"].ToString().Trim().Equals("1") && !string.IsNullOrEmpty(dr0["gc_dc_hddt"].ToString().Trim()))
                            {
                                var maxNumber = TableCT.Select().Where(x => x["stt_rec"].ToString().Trim().Equals(dr0["stt_rec"].ToString().Trim())).Max(x => x["stt_rec0"]).ToString().Trim();
                                int tmpNum = 0;
                                int.TryParse(maxNumber, out tmpNum);
                                tmpNum++;
                                maxNumber = tmpNum.ToString().PadLeft(4, '0');

                                DataRow drGCDCHDDT = dtDetail.NewRow();
                                drGCDCHDDT["stt_rec0"] = maxNumber;

                                drGCDCHDDT["ten_vt"] = dr0["gc_dc_hddt"].ToString();
                                drGCDCHDDT["key"] = dr0["stt_rec"].ToString().Trim();
                                // Under the xu_ly test, note rows get xu_ly 4 with zero tax,
                                // amount and discount, and a zero rate when that column exists.
                                if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                                {
                                    drGCDCHDDT["xu_ly"] = "4";
                                    drGCDCHDDT["thue"] = 0;
                                    drGCDCHDDT["tien"] = 0;
                                    drGCDCHDDT["ck"] = 0;
                                    if (dtDetail.Columns.Contains("thue_suati"))
                                        drGCDCHDDT["thue_suati"] = 0;
                                }
                                dtDetail.Rows.Add(drGCDCHDDT);
                            }
                        }
                    }
                    #endregion

                    #region Them ghi chu mã PO
                    // Option M_ADD_PO_HDDT is read once per header. Its entries are separated by
                    // semicolons and shaped like label=PH:column or label=CT:column. Example:
                    // x=PH:col1 adds the header's col1 value as an extra row. An entry without =
                    // or : throws IndexOutOfRangeException, and so does an empty entry after a
                    // trailing semicolon.
                    string tmpEine_set_po = StartupBase.SysObj.GetOption("M_ADD_PO_HDDT").ToString().Trim();
                    if (!string.IsNullOrEmpty(tmpEine_set_po))
                    {
                        string[] mth_dl = tmpEine_set_po.Split(';');
                        foreach (string tmp_mapping_arr in mth_dl)
                        {
                            string tmpDtName = tmp_mapping_arr.Split('=')[0];
                            // Any second part other than PH is treated as a line column.
                            bool tmpType = tmp_mapping_arr.Split('=')[1].Split(':')[0].Equals("PH") ? true : false;
                            string tmpEInvCol = tmp_mapping_arr.Split('=')[1].Split(':')[1];
                            if (tmpType) //Neu loai bang PH
                            {
                                string strTempvalue = string.Empty;
                                // For PH entries, the value comes from the dsFilter copy of the
                                // header with the same trimmed stt_rec. A column missing from that
                                // table throws ArgumentException, and an empty value adds no row.
                                foreach (DataRow row in dsFilter.Tables[0].Rows)
                                {
                                    if (dr0["stt_rec"].ToString().Trim().Equals(row["stt_rec"].ToString().Trim()))
                                    {
                                        strTempvalue = row[tmpEInvCol].ToString();
                                        break;
                                    }
                                }
                                DataRow drTemp = dtDetail.NewRow();
                                drTemp["ten_vt"] = strTempvalue;
                                drTemp["key"] = dr0["stt_rec"].ToString().Trim();
                                if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                                {
                                    drTemp["xu_ly"] = "4";
                                    drTemp["thue"] = 0;
                                    drTemp["tien"] = 0;
                                    drTemp["ck"] = 0;
                                    if (dtDetail.Columns.Contains("thue_suati"))
                                        drTemp["thue_suati"] = 0;
                                }
                                if (!string.IsNullOrEmpty(strTempvalue)) dtDetail.Rows.Add(drTemp);

                            }
                            else
                            {
                                //Tu CT
                                const string temp_table_sql = "SELECT dien_giai INTO #TmpMax FROM ph81 WHERE 1 = 0;";
                                // For CT entries, this voucher's lines from dsFilter are written
                                // into a temporary table, one parameter per line, and SQL Server
                                // returns their MAX. MAX compares text, so PO-2 and PO-10 give
                                // PO-2. With no lines, or no such column, nothing is inserted. MAX
                                // then returns NULL, which reads as an empty string, and no row is
                                // added.
                                DataTable dtCtPo = dsFilter.Tables[1].Clone();
                                dsFilter.Tables[1].AsEnumerable().Where(x => x.Field<string>("stt_rec") == dr0["stt_rec"].ToString().Trim())
                                    .CopyToDataTable(dtCtPo, LoadOption.PreserveChanges);

                                // SELECT INTO with a false WHERE creates an empty #TmpMax whose
                                // column takes the type of dien_giai in ph81. The inserted values
                                // are converted to that type.
                                string tmp_temp_insert_sql = temp_table_sql;
                                var objCommand = new SqlCommand();
                                int paramIndex = 0;
                                foreach (DataRow dtRowPo in dtCtPo.Rows)
                                {
                                    if (dsFilter.Tables[1].Columns.Contains(tmpEInvCol))
                                    {
                                        string paramName = "@p" + paramIndex;
                                        tmp_temp_insert_sql += string.Format("INSERT INTO #TmpMax VALUES({0});", paramName);
                                        objCommand.Parameters.AddWithValue(paramName, dtRowPo[tmpEInvCol].ToString());
                                        paramIndex++;
                                    }
                                }
                                tmp_temp_insert_sql += "SELECT MAX(dien_giai) FROM #TmpMax;DROP TABLE #TmpMax";
                                objCommand.CommandText = tmp_temp_insert_sql;
                                //Mở kết nối
                                string mvDefaultConnectionString = StartupBase.SysObj.DEFAULT_CONNECTION_STRING;
                                // A new connection is opened for each header and each CT entry.
                                // The temporary table exists only on this connection, so the
                                // create, inserts, select and drop all run as one command.
                                SqlConnection objConnect = new SqlConnection(mvDefaultConnectionString);

                                objConnect.Open();
                                objCommand.Connection = objConnect;
                                //Tạo data adapter from command
                                SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand);
                                //Khởi tạo data set
                                DataSet data1 = new DataSet();
                                //Bỏ data vào dataset.
                                objDataAdapter.Fill(data1);
                                //Đóng kết nối
                                objConnect.Close();
                                //Kiem tra du lieu ton tai thi moi lam
                                if (data1.Tables[0].Rows.Count > 0)
                                {
                                    // Fill keeps only statements that return rows, so Tables[0] is
                                    // the MAX result.
                                    string strTempvalue = data1.Tables[0].Rows[0][0].ToString();

                                    DataRow drTemp = dtDetail.NewRow();
                                    drTemp["ten_vt"] = strTempvalue;
                                    drTemp["key"] = dr0["stt_rec"].ToString().Trim();
                                    if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                                    {
                                        drTemp["xu_ly"] = "4";
                                        drTemp["thue"] = 0;
                                        drTemp["tien"] = 0;
                                        drTemp["ck"] = 0;
                                        if (dtDetail.Columns.Contains("thue_suati"))
                                            drTemp["thue_suati"] = 0;
                                    }
                                    if (!string.IsNullOrEmpty(strTempvalue))
                                        dtDetail.Rows.Add(drTemp);
                                }


                            }
                        }
                    }
                    #endregion
                }

                #endregion
            }

            #region Master

            // Master pass: one row per tagged header, in TablePH order. Text values are trimmed
            // unless noted, and amounts follow the currency rule described in the detail pass.
            if (TablePH.Rows.Count > 0)
                for (int i = 0; i < TablePH.Rows.Count; i++)
                {
                    DataRow drMaster = dtMaster.NewRow();

                    //Ma_nt
                    maNt0 = TablePH.Rows[i]["ma_nt"].ToString().Trim();

                    string maCtTmp = TablePH.Rows[i]["ma_ct"].ToString()
                        .Trim();
                    // sttRecTmp goes into both key and stt_rec. The detail rows' key and
                    // DataCustomize's match rely on this trimmed value.
                    string sttRecTmp = TablePH.Rows[i]["stt_rec"].ToString().Trim();


                    // Key
                    drMaster["key"] = sttRecTmp;

                    //stt_rec
                    drMaster["stt_rec"] =sttRecTmp;

                    // Ma_kh
                    if (EVROTRO.Type_HD.Equals("ISSUE"))
                    {
                        // ISSUE vouchers of type PXV or PXE get "-" as customer code and name,
                        // matching the dash already written into TablePH.
                        if (maCtTmp.Equals("PXV") || maCtTmp.Equals("PXE"))
                        {
                            drMaster["ma_kh"] = "-";
                        }
                        else
                            drMaster["ma_kh"] = TablePH.Rows[i]["ma_kh"].ToString().Trim();
                    }
                    else
                        drMaster["ma_kh"] = TablePH.Rows[i]["ma_kh"].ToString().Trim();

                    // Ong_ba
                    drMaster["ong_ba"] = TablePH.Rows[i]["ong_ba"].ToString().Trim();
                    // isrecieve_mail_hddt is read with Boolean.Parse, which accepts only True or
                    // False text, so an empty, 1 or 0 value throws. When it is true, ong_ba gets a
                    // fixed sentence and ma_so_thue and dia_chi below are cleared.
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()) == true)
                        drMaster["ong_ba"] = "Người mua không lấy phiếu xuất";

                    // Ten_kh
                    if (EVROTRO.Type_HD.Equals("ISSUE"))
                    {
                        if (maCtTmp.Equals("PXV") || maCtTmp.Equals("PXE"))
                        {
                            // HD7 and PX7 read the name, tax code and address from the _dc columns
                            // instead of the plain ones.
                            drMaster["ten_kh"] = "-";
                        }
                        else
                            drMaster["ten_kh"] = (maCtTmp.Equals("HD7") || maCtTmp.Equals("PX7")) ? TablePH.Rows[i]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[i]["ten_kh"].ToString().Trim();
                    }
                    else
                        drMaster["ten_kh"] = (maCtTmp.Equals("HD7") || maCtTmp.Equals("PX7")) ? TablePH.Rows[i]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[i]["ten_kh"].ToString().Trim();

                    // Ten_kh_thue
                    if (TablePH.Columns.Contains("ten_kh_thue"))
                    {
                        // When the header has no ten_kh_thue, the value is empty. loai_kh 0 later
                        // copies this value into ten_kh.
                        drMaster["ten_kh_thue"] = TablePH.Rows[i]["ten_kh_thue"].ToString().Trim();
                    }
                    else
                        drMaster["ten_kh_thue"] = string.Empty;


                    // Thong tin lenh dieu dong cho phieu xuat
                    if (EVROTRO.Type_HD.Equals("ISSUE"))
                    {
                        drMaster["so_lenhdd"] = TablePH.Rows[i]["so_lenhdd"].ToString().Trim();
                        // dd/MM/yyyy is a custom format, in which "/" prints the current culture's
                        // date separator. The Replace turns a dash separator back into a slash, so
                        // every date ends up with slashes.
                        drMaster["ngay_lenhdd"] = string.IsNullOrEmpty(TablePH.Rows[i]["ngay_lenhdd"].ToString().Trim())
                        ? ""
                        : DateTime.Parse(TablePH.Rows[i]["ngay_lenhdd"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                        drMaster["cua_lenhdd"] = TablePH.Rows[i]["cua_lenhdd"].ToString().Trim();
                        drMaster["viec_lenhdd"] = TablePH.Rows[i]["viec_lenhdd"].ToString().Trim();
                        drMaster["mst_lenhdd"] = TablePH.Rows[i]["mst_lenhdd"].ToString().Trim();
                        drMaster["nvc_lenhdd"] = TablePH.Rows[i]["nvc_lenhdd"].ToString().Trim();
                        drMaster["hd_lenhdd"] = TablePH.Rows[i]["hd_lenhdd"].ToString().Trim();
                        drMaster["phuong_tien_lenhdd"] = TablePH.Rows[i]["phuong_tien_lenhdd"].ToString().Trim();
                        drMaster["tenkho_x_lenhdd"] = TablePH.Rows[i]["tenkho_x_lenhdd"].ToString().Trim();
                        drMaster["tenkho_n_lenhdd"] = TablePH.Rows[i]["tenkho_n_lenhdd"].ToString().Trim();
                        drMaster["dc_kho_x_lenhdd"] = TablePH.Rows[i]["dc_kho_x_lenhdd"].ToString().Trim();
                        drMaster["dc_kho_n_lenhdd"] = TablePH.Rows[i]["dc_kho_n_lenhdd"].ToString().Trim();
                        drMaster["tennguoi_n_lenhdd"] = TablePH.Rows[i]["tennguoi_n_lenhdd"].ToString().Trim();
                    }
                    // ghi_chu_dc
                    if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                    {
                        if (TablePH.Rows[i]["xu_ly_hddt"].ToString().Trim().Equals("2"))
                        {
                            // The value is "2", then the character with code 255, then the
                            // untrimmed note text.
                            drMaster["gc_dc_hddt"] = $"2{(char)255}{TablePH.Rows[i]["gc_dc_hddt"].ToString()}";
                        }
                    }

                    // Tk_nh
                    if (TablePH.Columns.Contains("tk_nh"))
                        drMaster["tk_nh"] = TablePH.Rows[i]["tk_nh"].ToString().Trim();

                    // Ngay_hd
                    if (TablePH.Columns.Contains("ngay_ct"))
                        drMaster["ngay_hd"] = DateTime.Parse(TablePH.Rows[i]["ngay_ct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');

                    // Ngay_lct
                    if (TablePH.Columns.Contains("ngay_lct"))
                        drMaster["ngay_lct"] =
                            DateTime.Parse(TablePH.Rows[i]["ngay_lct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');

                    // Ma_so_thue
                    if (TablePH.Columns.Contains("ma_so_thue"))
                    {
                        // The tax code is cleared when isrecieve_mail_hddt is true, under the same
                        // Boolean.Parse rule.
                        drMaster["ma_so_thue"] = (maCtTmp.Equals("HD7") || maCtTmp.Equals("PX7")) ? TablePH.Rows[i]["ma_so_thue_dc"].ToString().Trim() : TablePH.Rows[i]["ma_so_thue"].ToString().Trim();
                        if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()) == true)
                            drMaster["ma_so_thue"] = "";
                    }

                    // Dia_chi
                    if (TablePH.Columns.Contains("dia_chi"))
                    {
                        drMaster["dia_chi"] = (maCtTmp.Equals("HD7") || maCtTmp.Equals("PX7")) ? TablePH.Rows[i]["dia_chi_dc"].ToString().Trim() : TablePH.Rows[i]["dia_chi"].ToString().Trim();
                        if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()) == true)
                            drMaster["dia_chi"] = "";
                    }

                    // Dien_thoai
                    if (TablePH.Columns.Contains("dien_thoai"))
                        drMaster["dien_thoai"] = TablePH.Rows[i]["dien_thoai"].ToString().Trim();

                    // Ten_nh
                    if (TablePH.Columns.Contains("ten_nh"))
                        drMaster["ten_nh"] = TablePH.Rows[i]["ten_nh"].ToString().Trim();

                    // Loai_kh
                    if (TablePH.Columns.Contains("loai_kh"))
                        drMaster["loai_kh"] = TablePH.Rows[i]["loai_kh"].ToString().Trim();

                    // E_mail
                    if (TablePH.Columns.Contains("e_mail"))
                    {
                        // M_EMAIL_RELEASED is re-read into EVROTRO for each header, and its
                        // semicolons become commas. When isrecieve_mail_hddt is false, the
                        // customer's e_mail is appended with one comma between. Example: a@x;b@x
                        // plus c@y gives a@x,b@x,c@y. An empty setting plus c@y gives c@y, because
                        // LastIndexOf returns -1, which equals Length - 1 for an empty string.
                        EVROTRO.M_EMAIL_RELEASED = StartupBase.SysObj.GetOption("M_EMAIL_RELEASED").ToString().Trim();
                        string tmpEMail = EVROTRO.M_EMAIL_RELEASED;
                        tmpEMail = tmpEMail.Replace(";", ",").Trim();
                        if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()) == false)
                        {
                            string tmpEMailCus = TablePH.Rows[i]["e_mail"].ToString().Trim();
                            if (tmpEMail.LastIndexOf(",") != tmpEMail.Length - 1
                                && tmpEMailCus.IndexOf(",") != 0
                                    ) tmpEMail += ",";
                            tmpEMail += tmpEMailCus;
                        }

                        // A leading comma is dropped. A trailing comma is dropped only when more
                        // than one character remains. Example: ,c@y becomes c@y.
                        if (tmpEMail.IndexOf(",") == 0) tmpEMail = tmpEMail.Substring(1, tmpEMail.Length - 1);
                        if (tmpEMail.Length > 1 && tmpEMail.LastIndexOf(",") == tmpEMail.Length - 1)
                            tmpEMail = tmpEMail.Substring(0, tmpEMail.Length - 1);

                        // When the header has no isrecieve_mail_hddt column, the combined value is
                        // replaced by the header's own e_mail.
                        drMaster["e_mail"] = tmpEMail;

                        // Truong hop PX gop HD khong theo mail HDDT
                        if (!TablePH.Columns.Contains("isrecieve_mail_hddt"))
                            drMaster["e_mail"] = TablePH.Rows[i]["e_mail"].ToString().Trim();

                    }


                    // user_name
                    if (TablePH.Columns.Contains("user_name"))
                        drMaster["user_name"] = JalroTra.StartupBase.SysObj.UserInfo.DefaultView[0]["user_name"].ToString().Trim();


                    // Ma_tt
                    if (TablePH.Columns.Contains("ma_tt"))
                        drMaster["ma_tt"] = TablePH.Rows[i]["ma_tt"].ToString().Trim() == string.Empty ? LorlaNor.SysFunc.GetMaHTTT(StartupBase.SysObj.GetOption("M_HTTT").ToString()) : TablePH.Rows[i]["ma_tt"].ToString().Trim();

                    // Ghi_chu0
                    if (TablePH.Columns.Contains("ghi_chu0"))
                        drMaster["ghi_chu0"] = TablePH.Columns.Contains("ghi_chu0")
                            ? TablePH.Rows[i]["ghi_chu0"].ToString().Trim()
                            : string.Empty;

                    // Gc_thue
                    if (TablePH.Columns.Contains("gc_thue"))
                        drMaster["gc_thue"] = TablePH.Columns.Contains("gc_thue")
                            ? TablePH.Rows[i]["gc_thue"].ToString().Trim()
                            : string.Empty;

                    // Gc_thue_AD
                    if (maCtTmp.Equals("PXF"))
                        drMaster["gc_thue"] = TablePH.Columns.Contains("ghi_chu")
                            ? TablePH.Rows[i]["ghi_chu"].ToString().Trim()
                            : string.Empty;

                    // Mau_hddt
                    if (TablePH.Columns.Contains("mau_hddt0"))
                        drMaster["mau_hddt"] = st.Equals(2) || st.Equals(3) || st.Equals(4) ? 
                            EVROTRO.qshdddt.Split('|').Count() != 2 ? string.Empty : EVROTRO.qshdddt.Split('|')[0] : TablePH.Rows[i]["mau_hddt0"].ToString().Trim();

                    // So_seri_hddt
                    if (TablePH.Columns.Contains("so_seri_hddt0"))
                        drMaster["so_seri_hddt"] = st.Equals(2) || st.Equals(3) || st.Equals(4) ? 
                            EVROTRO.qshdddt.Split('|').Count() != 2 ? string.Empty : EVROTRO.qshdddt.Split('|')[1] : TablePH.Rows[i]["so_seri_hddt0"].ToString().Trim();

                    // So_ct_hddt
                    if (TablePH.Columns.Contains("so_ct_hddt0"))
                        drMaster["so_ct_hddt"] = TablePH.Rows[i]["so_ct_hddt0"].ToString().Trim();

                    // Fax
                    if (TablePH.Columns.Contains("fax"))
                        drMaster["fax"] = TablePH.Rows[i]["fax"].ToString().Trim();

                    // Ma_nt
                    if (TablePH.Columns.Contains("ma_nt"))
                    {
                        // A foreign voucher without M_RELEASED_FC 1 shows the base currency code,
                        // matching the base-column amounts used for it.
                        if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && EVROTRO.M_RELEASED_FC != "1")
                            // Co doi ngoai te nhung khong cho phép nhập nguyên tệ
                            drMaster["ma_nt"] = EVROTRO.M_ma_nt0;
                        else
                            drMaster["ma_nt"] = TablePH.Rows[i]["ma_nt"].ToString().Trim();
                    }

                    // Ty_gia
                    decimal typeRateTmp = 0;
                    // A non-zero ty_gia_hd on the voucher's header row switches to the second branch.
                    // The first branch leaves ty_gia_hd unused.
                    if (TablePH.Columns.Contains("ty_gia_hd"))
                        decimal.TryParse(TablePH.Rows[i]["ty_gia_hd"].ToString().Trim(), out typeRateTmp);

                    // In the first branch, partners 4, 1 and 5 read ty_giaf for a released foreign
                    // voucher. All others read ty_gia, which is forced to 1 when the voucher is
                    // foreign and the base currency is VND. decimal.Parse throws on an empty rate.
                    if (typeRateTmp == 0)
                    {
                        if (TablePH.Columns.Contains("ty_gia"))
                        {
                            if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && EVROTRO.M_RELEASED_FC == "1")
                                drMaster["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_giaf"].ToString().Trim());
                            else
                            {
                                drMaster["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_gia"].ToString().Trim());
                                if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && EVROTRO.M_ma_nt0 == "VND")
                                    drMaster["ty_gia"] = 1;
                            }
                        }
                    }
                    else
                    {
                        if (TablePH.Columns.Contains("ty_gia"))
                        {
                            // In the second branch, a released foreign voucher on a VND base reads
                            // ty_giaf. Otherwise ty_gia is read and replaced by 1 for a foreign
                            // voucher on a VND base, or else by ty_gia_hd. Example: a voucher in
                            // the base currency with ty_gia_hd 23,500 gets 23,500.
                            if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && EVROTRO.M_ma_nt0.Equals("VND") && EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && EVROTRO.M_RELEASED_FC == "1")
                                drMaster["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_giaf"].ToString().Trim());
                            else
                            {
                                drMaster["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_gia"].ToString().Trim());
                                if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && EVROTRO.M_ma_nt0 == "VND")
                                    drMaster["ty_gia"] = 1;
                                else
                                {
                                    if (TablePH.Columns.Contains("ty_gia_hd"))
                                        drMaster["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_gia_hd"].ToString().Trim());
                                }
                            }
                        }
                    }

                    // Ht_tt0
                    if (TablePH.Columns.Contains("ht_tt0"))
                        drMaster["ht_tt0"] = TablePH.Rows[i]["ht_tt0"].ToString().Trim();

                    // Ht_tt
                    if (TablePH.Columns.Contains("ht_tt"))
                        drMaster["hinh_thuc_tt"] = TablePH.Rows[i]["ht_tt"].ToString().Trim();

                    // T_tien
                    drMaster["t_tien"] = 0;

                    // With option M_IN_TIEN_HANG 1, t_tien comes from t_tien_sau_ck, or from
                    // t_th_sau_ck_kem_km for HDA with M_TEMP_SUM_KM 1. Without it, HD1 uses
                    // tien_hg and other types use t_tien2. An empty source leaves 0.
                    if(StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                    {
                        if (TablePH.Columns.Contains("t_tien_sau_ck"))
                            if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_tien_sau_ck"].ToString().Trim()))
                            {
                                if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1")
                                {
                                    if (EVROTRO.M_TEMP_SUM_KM == "1" && maCtTmp.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                        drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_th_sau_ck_kem_km_nt"].ToString().Trim());
                                    else
                                        drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien_sau_ck_nt"].ToString().Trim());
                                }
                                else
                                {
                                    if (EVROTRO.M_TEMP_SUM_KM == "1" && maCtTmp.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                        drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_th_sau_ck_kem_km"].ToString().Trim());
                                    else
                                        drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien_sau_ck"].ToString().Trim());
                                }
                            }
                    }
                    else
                    {
                        if (maCtTmp.Equals("HD1"))
                        {

                            if (!string.IsNullOrEmpty(TablePH.Rows[i]["tien_hg"].ToString().Trim()))
                                if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1")
                                    drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["tien_hg_nt"].ToString().Trim());

                                else
                                    drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["tien_hg"].ToString().Trim());
                        }
                        else
                        {
                            if (TablePH.Columns.Contains("t_tien2"))
                                if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_tien2"].ToString().Trim()))
                                    if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() &&
                                        EVROTRO.M_RELEASED_FC == "1")
                                    {
                                        // For HDA with M_TEMP_SUM_KM 1, t_tien is
                                        // t_th_sau_ck_kem_km_nt plus t_ck_nt. Example: 900 plus a
                                        // discount of 100 gives 1,000.
                                        if (EVROTRO.M_TEMP_SUM_KM == "1"
                                            && maCtTmp.Equals("HDA")
                                            && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                        {
                                            decimal t_ck_nt = 0;
                                            if (TablePH.Columns.Contains("t_ck_nt"))
                                                t_ck_nt = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_ck_nt"].ToString().Trim());

                                            drMaster["t_tien"] =
                                                LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_th_sau_ck_kem_km_nt"].ToString().Trim())
                                                + t_ck_nt;
                                        }
                                        else
                                            drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien_nt2"].ToString().Trim());
                                    }
                                    else
                                    {
                                        // Base-currency form of the same sum, using
                                        // t_th_sau_ck_kem_km and t_ck.
                                        if (EVROTRO.M_TEMP_SUM_KM == "1"
                                            && maCtTmp.Equals("HDA")
                                            && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                        {
                                            decimal t_ck = 0;
                                            if (TablePH.Columns.Contains("t_ck"))
                                                t_ck = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_ck"].ToString().Trim());
                                            drMaster["t_tien"] =
                                           LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_th_sau_ck_kem_km"].ToString().Trim())
                                           + t_ck;
                                        }
                                        else
                                            drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien2"].ToString().Trim());
                                    }
                        }
                    }

                    // If EVROTRO.Type_HD.Equals("ISSUE")
                    if (EVROTRO.Type_HD.Equals("ISSUE"))
                    {
                        // ISSUE batches overwrite t_tien and set t_tt to the same value. The
                        // source is t_tien/t_tien_nt unless system variable M_ADD_GIA_PX is 1;
                        // then it is t_tien2/t_tien_nt2, when that column exists. This t_tt
                        // survives only if the header's own t_tt is missing or empty.
                        if (!StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1"))
                        {
                            if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() &&
                                EVROTRO.M_RELEASED_FC == "1")
                            // Co doi ngoai te va cho phép nhập nguyên tệ
                            {
                                drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien_nt"].ToString().Trim());
                                drMaster["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien_nt"].ToString().Trim());
                            }
                            else
                            // Khong chon mang ngoai te hoac ko bat FC
                            {
                                drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien"].ToString().Trim());
                                drMaster["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien"].ToString().Trim());
                            }
                        }
                        else
                        {
                            if (TablePH.Columns.Contains("t_tien2"))
                            {
                                if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() &&
                                    EVROTRO.M_RELEASED_FC == "1")
                                {
                                    drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien_nt2"].ToString().Trim());
                                    drMaster["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien_nt2"].ToString().Trim());
                                }
                                else
                                {
                                    drMaster["t_tien"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien2"].ToString().Trim());
                                    drMaster["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tien2"].ToString().Trim());
                                }
                            }
                        }
                    }

                    // Ky
                    drMaster["ky"] = 0;
                    // ky is the month of ngay_lct, read without a column check. Example: a
                    // document date in March gives 3.
                    if (!string.IsNullOrEmpty(TablePH.Rows[i]["ngay_lct"].ToString().Trim()))
                        drMaster["ky"] = decimal.Parse(DateTime.Parse(TablePH.Rows[i]["ngay_lct"].ToString().Trim()).Month.ToString());

                    // Thue_suat
                    drMaster["thue_suat"] = 0;
                    // Per-line-rate vouchers take the highest line rate from GetThueSuat. Others
                    // take the header's thue_suat, or 0 when it is empty.
                    if (EVROTRO.IsNhieuts(maCtTmp))
                        drMaster["thue_suat"] = GetThueSuat(TablePH.Rows[i]);
                    else
                    {
                        if (TablePH.Columns.Contains("thue_suat"))
                            if (!string.IsNullOrEmpty(TablePH.Rows[i]["thue_suat"].ToString().Trim()))
                                drMaster["thue_suat"] = decimal.Parse(TablePH.Rows[i]["thue_suat"].ToString().Trim());
                    }

                    // T_thue
                    drMaster["t_thue"] = 0;
                    if (TablePH.Columns.Contains("t_thue"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_thue"].ToString().Trim()))
                        {
                            decimal tThueTmp = 0;
                            if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() &&
                                EVROTRO.M_RELEASED_FC == "1")
                            // Co doi ngoai te va cho phép nhập nguyên tệ
                            {
                                // For HDA with M_TEMP_SUM_KM 1 and M_MUTI_TAX_HDDT 1, tax is
                                // summed from this voucher's TableCT lines with km_ck 0, 3 or 4.
                                // Other km_ck values are left out, and ma_loai 90 lines add their
                                // zeroed tax. Field<decimal> throws on a null thue_nt. Without a
                                // km_ck column the tax stays 0.
                                if (EVROTRO.M_TEMP_SUM_KM == "1" && maCtTmp.Equals("HDA") && TablePH.Columns.Contains("t_thue_kem_km_nt"))
                                {
                                    if (EVROTRO.M_MUTI_TAX_HDDT == "1")
                                    {
                                        if (TableCT.Columns.Contains("km_ck"))
                                            tThueTmp = TableCT.AsEnumerable()
                                                .Where(b => b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "3" || b.Field<string>("km_ck") == "4")
                                                .Where(b => b.Field<string>("stt_rec").Trim() == TablePH.Rows[i]["stt_rec"].ToString().Trim())
                                                .Sum(x => x.Field<decimal>("thue_nt"));
                                    }
                                    else
                                        decimal.TryParse(TablePH.Rows[i]["t_thue_kem_km_nt"].ToString().Trim(), out tThueTmp);
                                }
                                else
                                    decimal.TryParse(TablePH.Rows[i]["t_thue_nt"].ToString().Trim(), out tThueTmp);
                                drMaster["t_thue"] = tThueTmp;
                            }
                            else
                            // Khong chon mang ngoai te hoac ko bat FC
                            {
                                // Base-currency form of the same choice, summing thue.
                                if (EVROTRO.M_TEMP_SUM_KM == "1" && maCtTmp.Equals("HDA") && TablePH.Columns.Contains("t_thue_kem_km"))
                                {
                                    if (EVROTRO.M_MUTI_TAX_HDDT == "1")
                                    {
                                        if (TableCT.Columns.Contains("km_ck"))
                                            tThueTmp = TableCT.AsEnumerable()
                                                .Where(b => b.Field<string>("km_ck") == "0" || b.Field<string>("km_ck") == "3" || b.Field<string>("km_ck") == "4")
                                                .Where(b => b.Field<string>("stt_rec").Trim() == TablePH.Rows[i]["stt_rec"].ToString().Trim())
                                                .Sum(x => x.Field<decimal>("thue"));
                                    }
                                    else
                                        decimal.TryParse(TablePH.Rows[i]["t_thue_kem_km"].ToString().Trim(), out tThueTmp);
                                }
                                else
                                    decimal.TryParse(TablePH.Rows[i]["t_thue"].ToString().Trim(), out tThueTmp);
                                drMaster["t_thue"] = tThueTmp;
                            }
                        }

                    // The per-rate totals are batch-wide values from the detail pass, so every
                    // master row gets the same numbers.
                    if (EVROTRO.M_NHIEU_TS == 1)
                    {
                        drMaster["t_thuefree"] = thue_suat_free;
                        drMaster["t_thue0"] = thue_suat_0;
                        drMaster["t_thue5"] = thue_suat_5;
                        drMaster["t_thue35"] = thue_suat_035;
                        drMaster["t_thue07"] = thue_suat_07;
                        drMaster["t_thue8"] = thue_suat_8;
                    }

                    // T_ck
                    drMaster["t_ck"] = 0;
                    if (TablePH.Columns.Contains("t_ck"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_ck"].ToString().Trim()))
                        {
                            decimal tCkTmp = 0;
                            if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() &&
                                EVROTRO.M_RELEASED_FC == "1")
                            {
                                // For a released foreign voucher without a t_ck_nt column, t_ck
                                // stays 0.
                                if (TablePH.Columns.Contains("t_ck_nt"))
                                    decimal.TryParse(TablePH.Rows[i]["t_ck_nt"].ToString().Trim(), out tCkTmp);
                            }
                            else
                                decimal.TryParse(TablePH.Rows[i]["t_ck"].ToString().Trim(), out tCkTmp);
                            drMaster["t_ck"] = tCkTmp;
                        }

                    // T_tt
                    decimal tTtTmp = 0;
                    // Any t_tt set by the ISSUE block is saved and the field reset. The saved
                    // value is restored only when the header lacks a t_tt column or its t_tt is
                    // empty. Example: ISSUE with t_tien 1,000 and an empty header t_tt ends with
                    // t_tt 1,000.
                    decimal.TryParse(drMaster["t_tt"].ToString(), out tTtTmp);
                    drMaster["t_tt"] = 0;
                    if (TablePH.Columns.Contains("t_tt"))
                    {
                        if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_tt"].ToString().Trim()))
                        {
                            if (EVROTRO.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() &&
                                EVROTRO.M_RELEASED_FC == "1")
                            {
                                if (EVROTRO.M_TEMP_SUM_KM == "1" && maCtTmp.Equals("HDA") && TablePH.Columns.Contains("t_tt_kem_km_nt"))
                                {
                                    // For HDA with M_TEMP_SUM_KM 1 and M_MUTI_TAX_HDDT 1, t_tt is
                                    // rebuilt from this row's t_tien, t_thue and t_ck. Example:
                                    // 1,000 + 80 - 50 gives 1,030. With M_IN_TIEN_HANG 1 the
                                    // discount is not subtracted, giving 1,080, because t_tien
                                    // then came from the t_tien_sau_ck columns.
                                    if (EVROTRO.M_MUTI_TAX_HDDT == "1")
                                    {
                                        decimal tThue = 0;
                                        decimal tTien = 0;
                                        decimal tCk = 0;
                                        decimal.TryParse(drMaster["t_thue"].ToString(), out tThue);
                                        decimal.TryParse(drMaster["t_tien"].ToString(), out tTien);
                                        decimal.TryParse(drMaster["t_ck"].ToString(), out tCk);
                                        if (StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                                            drMaster["t_tt"] = tTien + tThue;
                                        else
                                            drMaster["t_tt"] = tTien + tThue - tCk;
                                    }
                                    else
                                        drMaster["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tt_kem_km_nt"].ToString().Trim());
                                }
                                else
                                    drMaster["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tt_nt"].ToString().Trim());
                            }
                            else
                            {
                                if (EVROTRO.M_TEMP_SUM_KM == "1" && maCtTmp.Equals("HDA") && TablePH.Columns.Contains("t_tt_kem_km"))
                                {
                                    // Same rebuild in base currency.
                                    if (EVROTRO.M_MUTI_TAX_HDDT == "1")
                                    {
                                        decimal tThue = 0;
                                        decimal tTien = 0;
                                        decimal tCk = 0;
                                        decimal.TryParse(drMaster["t_thue"].ToString(), out tThue);
                                        decimal.TryParse(drMaster["t_tien"].ToString(), out tTien);
                                        decimal.TryParse(drMaster["t_ck"].ToString(), out tCk);
                                        if (StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                                            drMaster["t_tt"] = tTien + tThue;
                                        else
                                            drMaster["t_tt"] = tTien + tThue - tCk;
                                    }
                                    else
                                        drMaster["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tt_kem_km"].ToString().Trim());
                                }
                                else
                                    drMaster["t_tt"] = LorlaNor.SysFunc.Parsedecimal(TablePH.Rows[i]["t_tt"].ToString().Trim());
                            }
                        }
                        else
                            drMaster["t_tt"] = tTtTmp;
                    }
                    else
                        drMaster["t_tt"] = tTtTmp;

                    //LOẠI HÓA ĐƠN
                    //lc =1; //Thường
                    //lc =2; //Tang
                    //lc =3; //Giam
                    //lc =4; //Điều chỉnh thông tin
                    int lc = 2;
                    // HD3 and HD4 give 3, and any other type keeps 2. HD7 and PX7 give 4 unless
                    // both is_dc columns exist and one of them is 1: is_dc_tang 1 gives 2, and
                    // otherwise is_dc_giam 1 gives 3.
                    if (maCtTmp.Equals("HD3") ||
                        maCtTmp.Equals("HD4"))
                        lc = 3;
                    else
                    {
                        if (maCtTmp.Equals("HD7") ||
                            maCtTmp.Equals("PX7"))
                        {
                            lc = 4;
                            if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                                if (TablePH.Rows[i]["is_dc_tang"].ToString().Trim() == "1")
                                    lc = 2;
                                else
                                    if (TablePH.Rows[i]["is_dc_giam"].ToString().Trim() == "1")
                                    lc = 3;
                                else
                                    lc = 4;
                        }
                    }

                    drMaster["loai_hd"] = lc;
                    

                    // For vouchers without per-line rates, thSuat is reset from the header:
                    // ma_thue when it has text, or for partner 4 on HD7/PX7, else KT.
                    // Per-line-rate vouchers keep the thSuat left by the detail pass, which spans
                    // the whole batch.
                    if (TablePH.Columns.Contains("ma_thue") && !EVROTRO.IsNhieuts(maCtTmp))
                        thSuat = ((FA11Einvoice.EInfo.Partner == 4 && (maCtTmp == "HD7" || maCtTmp == "PX7"))
                            || !string.IsNullOrEmpty(TablePH.Rows[i]["ma_thue"].ToString().Trim()))
                            ? TablePH.Rows[i]["ma_thue"].ToString().Trim()
                            : "KT"; // HDDT ko bat buoc vs HD ko ke khai thue (ko tt - ko in hdon)

                    // A thSuat equal to a special code replaces thue_suat with -1, -2 or -3,
                    // overriding the GetThueSuat result as well.
                    if (!string.IsNullOrEmpty(thSuat) && thSuat.Equals(EVROTRO.M_KHONG_THUE))
                    {
                        drMaster["thue_suat"] = -1;

                        // Partner 1 also gets t_thue from M_TIEN_0_THUE. An empty setting leaves
                        // -1 and a number is used as is. Text that is not a number gives 0,
                        // because int.TryParse sets its output to 0 on failure.
                        if (FA11Einvoice.EInfo.Partner.Equals(1))
                        {
                            int t_thue_misa = -1;
                            if (EVROTRO.M_TIEN_0_THUE != string.Empty)
                                int.TryParse(EVROTRO.M_TIEN_0_THUE, out t_thue_misa);
                            drMaster["t_thue"] = t_thue_misa;
                        }
                    }

                    if (!string.IsNullOrEmpty(thSuat) && thSuat.Equals(EVROTRO.M_KO_TINH_THUE))
                    {
                        drMaster["thue_suat"] = -2;
                        if (FA11Einvoice.EInfo.Partner.Equals(1))
                        {
                            int t_thue_misa = -1;
                            if (EVROTRO.M_TIEN_0_THUE != string.Empty)
                                int.TryParse(EVROTRO.M_TIEN_0_THUE, out t_thue_misa);
                            drMaster["t_thue"] = t_thue_misa;
                        }
                    }

                    // M_THUE_THUHO changes only thue_suat; t_thue is kept.
                    if (!string.IsNullOrEmpty(thSuat) && thSuat.Equals(EVROTRO.M_THUE_THUHO))
                    {
                        drMaster["thue_suat"] = -3;
                    }

                    //Check thong tin doi ngoai te có thể đọc được hay ko?
                    EVROTRO.M_READ_FC =
                        int.Parse(StartupBase.SysObj.GetOption("M_READ_FC").ToString().Trim()).Equals(0) ? false : true;

                    // M_READ_FC, set just above from the option of that name, becomes true for any
                    // non-zero value; int.Parse throws on non-numeric text. It is passed together
                    // with the currency, the rows of DsTrans table TableNTInfo and t_tt as a
                    // double. An empty ma_nt is passed as VND.
                    var args = new object[]
                    {
                        EVROTRO.M_READ_LAN,
                        EVROTRO.DsTrans.Tables["TableNTInfo"].Rows,
                        maNt0.Trim().Equals("")
                            ? "VND"
                            : maNt0,
                        Convert.ToDouble(drMaster["t_tt"].ToString()),
                        EVROTRO.M_READ_FC
                    };
                    // The second reading uses the other code: V becomes E, and any other
                    // M_READ_LAN value becomes V.
                    string lanKy = EVROTRO.M_READ_LAN.Equals("V") ? "E" : "V";
                    var args2 = new object[]
                    {
                        lanKy,
                        EVROTRO.DsTrans.Tables["TableNTInfo"].Rows,
                        maNt0.Trim().Equals("")
                            ? "VND"
                            : maNt0,
                        Convert.ToDouble(drMaster["t_tt"].ToString()),
                        EVROTRO.M_READ_FC
                    };
                    // Both texts come from EVROTRO.CallModule with the same module string, and
                    // differ only in the first argument.
                    drMaster["t_tt_in_word"] = EVROTRO.CallModule("SmLib.dll;SmLib.DocSo;Read", args).ToString();
                    drMaster["t_tt_in_word2"] = EVROTRO.CallModule("SmLib.dll;SmLib.DocSo;Read", args2).ToString();

                    // The row is added before the loai_kh fixes, which index dtMaster by i. That
                    // index matches only because dtMaster was empty when the loop started.
                    dtMaster.Rows.Add(drMaster);

                    //Xác định loại khách hàng
                    if (EVROTRO.Type_HD.Equals("INVOICES"))
                    {
                        // loai_kh 0 replaces ten_kh with ten_kh_thue, or with "-" when ong_ba
                        // equals it. loai_kh 1 with ma_so_thue "-" clears the tax code, and also
                        // sets ten_kh to "-" when it equals a non-empty ong_ba. Other values
                        // change nothing.
                        string loai_kh = dtMaster.Rows[i]["loai_kh"].ToString().Trim();
                        switch (loai_kh)
                        {
                            case "0":
                                dtMaster.Rows[i]["ten_kh"] = dtMaster.Rows[i]["ten_kh_thue"].ToString().Trim();
                                if (!dtMaster.Rows[i]["ong_ba"].ToString().Trim().Equals(string.Empty))
                                {
                                    if (dtMaster.Rows[i]["ong_ba"].ToString().Trim() == dtMaster.Rows[i]["ten_kh_thue"].ToString().Trim())
                                    {
                                        dtMaster.Rows[i]["ten_kh"] = "-";
                                    }
                                }
                                break;
                            case "1":
                                string ma_so_thue_kh = dtMaster.Rows[i]["ma_so_thue"].ToString().Trim();
                                if (ma_so_thue_kh.Equals("-"))
                                {
                                    if (dtMaster.Rows[i]["ong_ba"].ToString().Trim().Equals(string.Empty))
                                    {
                                        dtMaster.Rows[i]["ma_so_thue"] = string.Empty;
                                    }
                                    else
                                    {
                                        if (dtMaster.Rows[i]["ten_kh"].ToString().Trim() == dtMaster.Rows[i]["ong_ba"].ToString().Trim())
                                        {
                                            dtMaster.Rows[i]["ten_kh"] = "-";
                                            dtMaster.Rows[i]["ma_so_thue"] = string.Empty;
                                        } else
                                        {
                                            dtMaster.Rows[i]["ma_so_thue"] = string.Empty;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    

                }
            #endregion

            // DataCustomize runs after all master and detail rows exist, so the values it copies
            // can overwrite computed ones. PrepareDataTax follows only when M_MUTI_TAX_HDDT is 1.
            data = DataCustomize(data, dsFilter);
            if (EVROTRO.M_MUTI_TAX_HDDT == "1") data = EVROTRO.PrepareDataTax(data, st);
       

            //Lay dong chi tiet cua tat ca cac dong co thue suat khac nhau
            if (EVROTRO.M_MUTI_TAX_HDDT == "1" && EVROTRO.M_THEM_CK_HDDT == "2" && EVROTRO.Type_HD == "INVOICES")
            {
                // This builds per-rate discount rows: each voucher's line discounts are summed by
                // rate and added as one row per rate, with tax recomputed from the sum. dtCHE is
                // cloned after PrepareDataTaxBeforeDiscount, so its columns match data.Tables[1]
                // for the ItemArray copy at the end.
                data = EVROTRO.PrepareDataTaxBeforeDiscount(data);
                DataTable dtCHE = data.Tables[1].Clone();

                foreach (DataRow dr0 in data.Tables[0].Rows)
                {
                    string tmpStt_rec = dr0["key"].ToString().Trim();
                    DataTable dtCK = data.Tables[1].Clone();
                    data.Tables[1].AsEnumerable().Where(x => x.Field<string>("key") == tmpStt_rec)
                        .CopyToDataTable(dtCK, LoadOption.PreserveChanges);
                    // ck is rewritten as a decimal, with null or bad text becoming 0, so the
                    // Sum(ck) expressions below add numbers.
                    foreach (DataRow dr1 in dtCK.Rows)
                    {
                        decimal number0 = 0;
                        decimal.TryParse(dr1["ck"].ToString(), out number0);
                        dr1["ck"] = number0;
                    }

                    // Lines are grouped by the thue_suati values 0, 3.5, 5, 7, 8, 10, -1 and -2;
                    // any other value, including -3, gets no discount row. The casts need a
                    // decimal in thue_suati on every line of the voucher, and a null value throws
                    // InvalidCastException.
                    var ct0 = dtCK.Select().Where(x => (decimal)x["thue_suati"] == 0);
                    var ct1 = dtCK.Select().Where(x => (decimal)x["thue_suati"] == (decimal)3.5);
                    var ct2 = dtCK.Select().Where(x => (decimal)x["thue_suati"] == (decimal)5);
                    var ct3 = dtCK.Select().Where(x => (decimal)x["thue_suati"] == (decimal)7);
                    var ct4 = dtCK.Select().Where(x => (decimal)x["thue_suati"] == (decimal)8);
                    var ct5 = dtCK.Select().Where(x => (decimal)x["thue_suati"] == (decimal)10);
                    var ct6 = dtCK.Select().Where(x => (decimal)x["thue_suati"] == (decimal)-1);
                    var ct7 = dtCK.Select().Where(x => (decimal)x["thue_suati"] == (decimal)-2);

                    // Rounding digits come from system variable M_ROUND, or M_ROUND_NT for a
                    // released foreign voucher. int.Parse throws on non-numeric text.
                    int round = int.Parse(StartupBase.SysObj.GetSysVar("M_ROUND").ToString().Trim());
                    if (EVROTRO.M_ma_nt0 != dr0["ma_nt"].ToString().Trim() && EVROTRO.M_RELEASED_FC == "1")
                        round = int.Parse(StartupBase.SysObj.GetSysVar("M_ROUND_NT").ToString().Trim());

                    //Chietkhau 0
                    if (ct0.Count() > 0)
                    {
                        // Each rate block runs only when the voucher has lines at that rate, so
                        // Compute always has rows to sum. A zero sum adds no row.
                        DataRow drCHE = dtCHE.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr0["gc_thue"].ToString().Trim() != "")
                            drCHE["ten_vt"] = dr0["gc_thue"].ToString().Trim();
                        else
                            drCHE["ten_vt"] = "(Chiết khấu)";
                        drCHE["key"] = tmpStt_rec;

                        drCHE["thue_suati"] = 0;

                        decimal tienTmp = Convert.ToDecimal(dtCK.Compute("Sum(ck)", "thue_suati = 0"));
                        drCHE["tien"] = tienTmp;
                        drCHE["ck"] = tienTmp;
                        // Rates 0, -1 and -2 get a tax of 0 after rounding.
                        decimal number_tmp0 = LorlaNor.SysFunc.Round(0m, round);
                        drCHE["thue"] = number_tmp0;

                        //Nếu PX ban khach hang 635.
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            drCHE["xu_ly"] = "3";
                        }
                        if (tienTmp != 0) dtCHE.Rows.Add(drCHE);
                    }

                    //Chietkhau 3.5
                    if (ct1.Count() > 0)
                    {
                        DataRow drCHE = dtCHE.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr0["gc_thue"].ToString().Trim() != "")
                            drCHE["ten_vt"] = dr0["gc_thue"].ToString().Trim();
                        else
                            drCHE["ten_vt"] = "(Chiết khấu)";
                        drCHE["key"] = tmpStt_rec;

                        drCHE["thue_suati"] = 3.5;

                        decimal tienTmp = Convert.ToDecimal(dtCK.Compute("Sum(ck)", "thue_suati = 3.5"));
                        drCHE["tien"] = tienTmp;
                        drCHE["ck"] = tienTmp;
                        // The tax is the rounded rate share of the summed discount. Example: a
                        // 1,000 discount at 3.5 gives 35, and 200,000 at 8 gives 16,000.
                        decimal number_tmp5 = LorlaNor.SysFunc.Round(tienTmp * (decimal)3.5 / 100, round);
                        drCHE["thue"] = number_tmp5;

                        //Nếu PX ban khach hang 635.
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            // For rates 3.5, 7 and 8, xu_ly comes from EVROTRO.GetTinhChat("3");
                            // the other rates set 3 directly.
                            drCHE["xu_ly"] = EVROTRO.GetTinhChat("3");
                        }

                        // Partner 5 gets zero quantity and price on the 3.5 and 7 rows only.
                        if (FA11Einvoice.EInfo.Partner == 5)
                        {
                            drCHE["so_luong"] = 0;
                            drCHE["gia"] = 0;
                        }
                        if (tienTmp != 0) dtCHE.Rows.Add(drCHE);
                    }

                    //Chietkhau 5
                    if (ct2.Count() > 0)
                    {
                        DataRow drCHE = dtCHE.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr0["gc_thue"].ToString().Trim() != "")
                            drCHE["ten_vt"] = dr0["gc_thue"].ToString().Trim();
                        else
                            drCHE["ten_vt"] = "(Chiết khấu)";
                        drCHE["key"] = tmpStt_rec;

                        drCHE["thue_suati"] = 5;

                        decimal tienTmp = Convert.ToDecimal(dtCK.Compute("Sum(ck)", "thue_suati = 5"));
                        drCHE["tien"] = tienTmp;
                        drCHE["ck"] = tienTmp;
                        decimal number_tmp35 = LorlaNor.SysFunc.Round(tienTmp * (decimal)5 / 100, round);
                        drCHE["thue"] = number_tmp35;

                        //Nếu PX ban khach hang 635.
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            drCHE["xu_ly"] = "3";
                        }
                        if (tienTmp != 0) dtCHE.Rows.Add(drCHE);

                    }

                    //Chietkhau 7
                    if (ct3.Count() > 0)
                    {
                        DataRow drCHE = dtCHE.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr0["gc_thue"].ToString().Trim() != "")
                            drCHE["ten_vt"] = dr0["gc_thue"].ToString().Trim();
                        else
                            drCHE["ten_vt"] = "(Chiết khấu)";
                        drCHE["key"] = tmpStt_rec;

                        drCHE["thue_suati"] = 7;

                        decimal tienTmp = Convert.ToDecimal(dtCK.Compute("Sum(ck)", "thue_suati = 7"));
                        drCHE["tien"] = tienTmp;
                        drCHE["ck"] = tienTmp;
                        decimal number_tmp7 = LorlaNor.SysFunc.Round(tienTmp * (decimal)7 / 100, round);
                        drCHE["thue"] = number_tmp7;

                        //Nếu PX ban khach hang 635.
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            drCHE["xu_ly"] = EVROTRO.GetTinhChat("3");
                        }
                        if (FA11Einvoice.EInfo.Partner == 5)
                        {
                            drCHE["so_luong"] = 0;
                            drCHE["gia"] = 0;
                        }

                        if (tienTmp != 0) dtCHE.Rows.Add(drCHE);
                    }

                    //Chietkhau 8
                    if (ct4.Count() > 0)
                    {
                        DataRow drCHE = dtCHE.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr0["gc_thue"].ToString().Trim() != "")
                            drCHE["ten_vt"] = dr0["gc_thue"].ToString().Trim();
                        else
                            drCHE["ten_vt"] = "(Chiết khấu)";
                        drCHE["key"] = tmpStt_rec;

                        drCHE["thue_suati"] = 8;

                        decimal tienTmp = Convert.ToDecimal(dtCK.Compute("Sum(ck)", "thue_suati = 8"));
                        drCHE["tien"] = tienTmp;
                        drCHE["ck"] = tienTmp;
                        decimal number_tmp7 = LorlaNor.SysFunc.Round(tienTmp * (decimal)8 / 100, round);
                        drCHE["thue"] = number_tmp7;

                        //Nếu PX ban khach hang 635.
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            drCHE["xu_ly"] = EVROTRO.GetTinhChat("3");
                        }
                        if (tienTmp != 0) dtCHE.Rows.Add(drCHE);
                    }

                    //Chietkhau 10
                    if (ct5.Count() > 0)
                    {
                        DataRow drCHE = dtCHE.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr0["gc_thue"].ToString().Trim() != "")
                            drCHE["ten_vt"] = dr0["gc_thue"].ToString().Trim();
                        else
                            drCHE["ten_vt"] = "(Chiết khấu)";
                        drCHE["key"] = tmpStt_rec;

                        drCHE["thue_suati"] = 10;

                        decimal tienTmp = Convert.ToDecimal(dtCK.Compute("Sum(ck)", "thue_suati = 10"));
                        drCHE["tien"] = tienTmp;
                        drCHE["ck"] = tienTmp;
                        decimal number_tmp10 = LorlaNor.SysFunc.Round(tienTmp * (decimal)10 / 100, round);
                        drCHE["thue"] = number_tmp10;

                        //Nếu PX ban khach hang 635.
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            drCHE["xu_ly"] = "3";
                        }
                        if (tienTmp != 0) dtCHE.Rows.Add(drCHE);
                    }

                    //Chietkhau -1
                    if (ct6.Count() > 0)
                    {
                        DataRow drCHE = dtCHE.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr0["gc_thue"].ToString().Trim() != "")
                            drCHE["ten_vt"] = dr0["gc_thue"].ToString().Trim();
                        else
                            drCHE["ten_vt"] = "(Chiết khấu)";
                        drCHE["key"] = tmpStt_rec;

                        drCHE["thue_suati"] = -1;

                        decimal tienTmp = Convert.ToDecimal(dtCK.Compute("Sum(ck)", "thue_suati = -1"));
                        drCHE["tien"] = tienTmp;
                        drCHE["ck"] = tienTmp;
                        decimal number_tmp10 = LorlaNor.SysFunc.Round(0m, round);
                        drCHE["thue"] = number_tmp10;

                        //Nếu PX ban khach hang 635.
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            drCHE["xu_ly"] = "3";
                        }
                        if (tienTmp != 0) dtCHE.Rows.Add(drCHE);
                    }

                    //Chietkhau -2
                    if (ct7.Count() > 0)
                    {
                        DataRow drCHE = dtCHE.NewRow();
                        if (EVROTRO.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr0["gc_thue"].ToString().Trim() != "")
                            drCHE["ten_vt"] = dr0["gc_thue"].ToString().Trim();
                        else
                            drCHE["ten_vt"] = "(Chiết khấu)";
                        drCHE["key"] = tmpStt_rec;

                        drCHE["thue_suati"] = -2;

                        decimal tienTmp = Convert.ToDecimal(dtCK.Compute("Sum(ck)", "thue_suati = -2"));
                        drCHE["tien"] = tienTmp;
                        drCHE["ck"] = tienTmp;
                        decimal number_tmp10 = LorlaNor.SysFunc.Round(0m, round);
                        drCHE["thue"] = number_tmp10;

                        //Nếu PX ban khach hang 635.
                        if (EVROTRO.NCC635.Any(x => x == FA11Einvoice.EInfo.Partner) && EVROTRO.M_SD_QD635.Equals("1"))
                        {
                            drCHE["xu_ly"] = "3";
                        }
                        if (tienTmp != 0) dtCHE.Rows.Add(drCHE);
                    }
                }
                // The collected rows are appended after all vouchers are done, so they follow
                // every item line rather than sitting next to their own voucher's lines.
                foreach (DataRow dr1 in dtCHE.Rows)
                {
                    data.Tables[1].Rows.Add(dr1.ItemArray);
                }
            }

        
            // DataCustomize2 runs after the per-rate discount rows exist.
            data = DataCustomize2(data, dsFilter);

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("st", st.ToString());
            dic.Add("M_MA_CT", EVROTRO.M_MA_CT);
            try
            {
                string path = StartupBase.SysObj.M_StartUp_Path;
                string assembyName = "EVROTRO0";
                string className = "EVROTRO0";
                string methodName = "CustomizeData";
                int oldData = data.Tables.Count;
                var parameters = new object[] { EVROTRO.dsSource0, data, dic };
                // The optional EVROTRO0 plugin receives the source data, the built data and dic,
                // which holds st and M_MA_CT. A non-null result replaces data. A null result, a
                // missing DLL or an error keeps the data built so far.
                object result = Process(path, assembyName, className, methodName, parameters);

                if (result != null)
                {
                    data = (DataSet)result;
                    // When the plugin returns a DataSet with a different table count,
                    // EVROTRO.isErrorLib0 is set, but the result is still kept as data.
                    if (oldData != data.Tables.Count) EVROTRO.isErrorLib0 = true;
                }

            }
            catch (Exception ex)
            {
                // A result that is not a DataSet throws on the cast. It is logged here, and the
                // data built before the plugin call is kept.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

            // Dieu chinh thong tin HDMT cho loai 90
            EVROTRO.DieuChinhLoai90(data);
            // These three EVROTRO adjustments run last, on the final data, whether or not the
            // plugin replaced it.
            EVROTRO.DieuchinhThueLoai4(data);
            EVROTRO.CapnhatSttTinhchat4(data);
        }

        /// <summary>
        /// Loads assembyName.dll from path, creates the type assembyName.className through its
        /// public parameterless constructor and calls methodName with parameters. It returns that
        /// call's result, or null when the DLL is missing or any step throws. A missing DLL also
        /// appends a line to assembly_log.txt in path.
        /// </summary>
        public static object Process(string path, string assembyName, string className, string methodName, object[] parameters)
        {
            object obj = null;
            MethodInfo mInfo = null;
            ConstructorInfo cInfo = null;
            Type type = null;
            object o = null;
            try
            {
                if (!System.IO.File.Exists(path + "\\" + assembyName + ".dll"))
                {
                    using (StreamWriter sw = new StreamWriter(path + "\\assembly_log.txt", true))
                    {
                        sw.WriteLine(DateTime.Now + assembyName + ".dll is not exist.");
                    }
                    return null;
                }
                type = Assembly.LoadFrom(path + "\\" + assembyName + ".dll").GetType(assembyName + "." + className);

                // Get arguments list
                Type[] types = new Type[parameters.GetUpperBound(0) + 1];
                // types gets one slot per argument, filled with its runtime type, and GetMethod
                // matches the overload by those types. A null argument leaves its slot null, which
                // GetMethod rejects with ArgumentNullException, and the catch turns that into a
                // null result.
                int count = 0;
                foreach (var item in parameters)
                {
                    if (item != null)
                    {
                        types[count] = item.GetType();
                    }
                    count++;
                }

                // When no overload matches, GetMethod returns null and the Invoke below throws.
                // That too ends in a null result.
                mInfo = type.GetMethod(methodName, types);
                cInfo = type.GetConstructor(Type.EmptyTypes);
                o = cInfo.Invoke(null);
                obj = mInfo.Invoke(o, parameters);
            }
            catch (Exception)
            {
                //I do nothing, just ignore the exception!
            }
            finally
            {
                mInfo = null;
                cInfo = null;
                o = null;
                type = null;
                parameters = null;
            }
            return obj;
        }

        #region Thiet lap them cau hinh preparedata
        /// <summary>
        /// Copies extra columns named in options M_INV_CUS_PH and M_INV_CUS_CT, which are semicolon
        /// lists of column names, from the dsFilter copies into Master and detail. It then stamps
        /// mau_hddt, so_seri_hddt and so_ct_hddt on the first master row. A listed column that
        /// already exists, such as ten_kh, is overwritten with the raw source value.
        /// </summary>
        private static DataSet DataCustomize(DataSet data0, DataSet dsFilter)
        {
            string M_INV_CUS_PH = StartupBase.SysObj.GetOption("M_INV_CUS_PH").ToString().Trim();
            string M_INV_CUS_CT = StartupBase.SysObj.GetOption("M_INV_CUS_CT").ToString().Trim();

            #region PH
            string[] MthCH = M_INV_CUS_PH.Split(';');
            string[] CthCH = M_INV_CUS_CT.Split(';');

            // Split always returns at least one item, so the test against an empty option is what
            // skips an unset setting.
            if (MthCH.Count() > 0 && M_INV_CUS_PH != string.Empty)
            {
                if (data0.Tables.Contains("Master"))
                {
                    //Add các cột vào bảng pagram + data
                    foreach (string item in MthCH)
                    {
                        if (!data0.Tables["Master"].Columns.Contains(item))
                        {
                            // A new column takes its type from the dsFilter header table. A name
                            // missing there makes Columns[item] null, and reading DataType then
                            // throws NullReferenceException.
                            var typeOfColum = dsFilter.Tables[0].Columns[item].DataType;
                            data0.Tables["Master"].Columns.Add(item, typeOfColum);
                        }

                    }

                    //Xu ly dữ liệu trên dòng
                    for (int i = 0; i < data0.Tables["Master"].Rows.Count; i++)
                    {
                        foreach (string item in MthCH)
                        {

                            if (data0.Tables["Master"].Columns.Contains(item))
                            {
                                List<DataRow> tmp0 = new List<DataRow>();
                                // Each master row takes the value from the first dsFilter header
                                // with the same trimmed stt_rec; with no match the cell is left
                                // unchanged.
                                tmp0 = dsFilter.Tables[0].Select().Where(x =>
                                     (x["stt_rec"].ToString().Trim() == data0.Tables["Master"].Rows[i]["stt_rec"].ToString().Trim())
                                     ).ToList();

                                if (tmp0.Count > 0)
                                    data0.Tables["Master"].Rows[i][item] = tmp0.FirstOrDefault()[item];
                            }
                        }
                    }
                }
            }
            #endregion PH

            #region CT
            if (CthCH.Count() > 0 && M_INV_CUS_CT != string.Empty)
            {
                if (data0.Tables.Contains("detail"))
                {
                    //Add các cột vào bảng pagram + data
                    int dr = data0.Tables["detail"].Rows.Count;
                    foreach (string item in CthCH)
                    {
                        if (!data0.Tables["detail"].Columns.Contains(item))
                        {
                            var typeOfColum = dsFilter.Tables[1].Columns[item].DataType;
                            data0.Tables["detail"].Columns.Add(item, typeOfColum);
                        }

                    }

                    //Xu ly dữ liệu trên dòng
                    for (int i = 0; i < dr; i++)
                    {
                        foreach (string item in CthCH)
                        {

                            if (data0.Tables["detail"].Columns.Contains(item))
                            {
                                List<DataRow> tmp0 = new List<DataRow>();
                                // Detail rows match dsFilter lines on key plus stt_rec0. Rows with
                                // no matching line, such as most discount, note and PO rows, keep
                                // null in these columns.
                                tmp0 = dsFilter.Tables[1].Select().Where(x =>
                                     (x["stt_rec"].ToString().Trim() == data0.Tables["detail"].Rows[i]["key"].ToString().Trim())
                                     && (x["stt_rec0"].ToString().Trim() == data0.Tables["detail"].Rows[i]["stt_rec0"].ToString().Trim())
                                     ).ToList();

                                if (tmp0.Count > 0)
                                    data0.Tables["detail"].Rows[i][item] = tmp0.FirstOrDefault()[item];
                            }
                        }
                    }
                }
            }
            #endregion CT
            #region Them thong tin mau, ky hieu, so hoa don

            //Them cot Mẫu HDDT vào Master
            if (!data0.Tables["Master"].Columns.Contains("mau_hddt"))
            {
                var typeOfColum = dsFilter.Tables[0].Columns["mau_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("mau_hddt", typeOfColum);
            }
            // Only the first master row gets EVROTRO.pattern, EVROTRO.serial and the first
            // dsFilter header's so_ct_hddt, replacing what the master pass wrote. Later rows keep
            // their own values. This needs at least one master row and a so_ct_hddt column in the
            // dsFilter headers.
            data0.Tables["Master"].Rows[0]["mau_hddt"] = EVROTRO.pattern;

            //Them cot ky hieu mau_hddt vào Master
            if (!data0.Tables["Master"].Columns.Contains("so_seri_hddt"))
            {
                var typeOfColum = dsFilter.Tables[0].Columns["so_seri_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_seri_hddt", typeOfColum);
            }
            data0.Tables["Master"].Rows[0]["so_seri_hddt"] = EVROTRO.serial;

            //Them cot so_ct_hddt vào Master
            if (!data0.Tables["Master"].Columns.Contains("so_ct_hddt"))
            {
                var typeOfColum = dsFilter.Tables[0].Columns["so_ct_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_ct_hddt", typeOfColum);
            }
            data0.Tables["Master"].Rows[0]["so_ct_hddt"] = dsFilter.Tables[0].Rows[0]["so_ct_hddt"];
            #endregion

            //Lay Dataset đã qua customize
            return data0;
        }

        /// <summary>
        /// Applies option M_CUST_HDDT, whose semicolon-separated entries look like
        /// TYPE=PH?target:source or TYPE=CT?target:source, where TYPE is a voucher type or ALL. A
        /// ma_ct column is added to both tables for matching and removed at the end. Example:
        /// ALL=PH?ghi_chu0:dien_giai copies the first dsFilter header's dien_giai into the first
        /// master row's ghi_chu0 when it is not empty.
        /// </summary>
        private static DataSet DataCustomize2(DataSet data0, DataSet dsFilter)
        {
            string mvIN_TMP = StartupBase.SysObj.GetOption("M_CUST_HDDT").ToString().Trim();
            // An empty option returns data0 untouched, before any column is added.
            if (string.IsNullOrEmpty(mvIN_TMP)) return data0;

            if (!data0.Tables["Master"].Columns.Contains("ma_ct")) data0.Tables["Master"].Columns.Add("ma_ct");
            if (!data0.Tables["detail"].Columns.Contains("ma_ct")) data0.Tables["detail"].Columns.Add("ma_ct");

            //Set thông tin ma_ct vào datatable
            //Set MAster
            foreach (DataRow drMaster in data0.Tables["Master"].Rows)
            {
                foreach (DataRow drIn in dsFilter.Tables[0].Rows)
                {
                    if (drMaster["stt_rec"].ToString().Equals(drIn["stt_rec"].ToString()))
                    {
                        drMaster["ma_ct"] = drIn["ma_ct"];
                        break;
                    }

                }
            }
            //Set Detail
            foreach (DataRow drDetail in data0.Tables["detail"].Rows)
            {
                foreach (DataRow drIn in dsFilter.Tables[1].Rows)
                {
                    // Every line of a voucher carries the same ma_ct, so writing on each match
                    // gives the same result as stopping at the first.
                    if (drDetail["key"].ToString().Equals(drIn["stt_rec"].ToString()))
                    {
                        drDetail["ma_ct"] = drIn["ma_ct"];
                    }
                }
            }
            //Update lại DataTable
            data0.AcceptChanges();

            string[] mth_dl = mvIN_TMP.Split(';');

            foreach (string tmp_mapping_arr in mth_dl)
            {
                string tmpMaCT = tmp_mapping_arr.Split('=')[0];
                // Anything other than PH before ? is treated as a line mapping. An entry without
                // =, ? or : throws IndexOutOfRangeException.
                bool tmpLoaiBang = tmp_mapping_arr.Split('=')[1].Split('?')[0].Equals("PH") ? true : false;
                string tmpTool = tmp_mapping_arr.Split('=')[1].Split('?')[1].Split(':')[0];
                string tmpDestCell = tmp_mapping_arr.Split('=')[1].Split('?')[1].Split(':')[1];

                if (tmpLoaiBang)
                {
                    // PH mappings read the first dsFilter header and write only the first master
                    // row, and only when TYPE is ALL or equals that row's ma_ct.
                    string strTempvalue = dsFilter.Tables[0].Rows[0][tmpDestCell].ToString();

                    if (tmpMaCT.Equals("ALL"))
                    {
                        if (!string.IsNullOrEmpty(strTempvalue))
                            data0.Tables["Master"].Rows[0][tmpTool] = strTempvalue;
                    }
                    else if (tmpMaCT.Equals(data0.Tables["Master"].Rows[0]["ma_ct"].ToString()))
                    {
                        if (!string.IsNullOrEmpty(strTempvalue))
                            data0.Tables["Master"].Rows[0][tmpTool] = strTempvalue;
                    }
                }
                else
                {
                    // CT mappings work in two passes. First, the source column is copied into the
                    // target column within dsFilter's own line table, for lines of the matching
                    // type, skipping empty values. Then each detail row takes the target value
                    // from the dsFilter line with the same key and stt_rec0. The first pass needs
                    // the target column in both tables and the source column in dsFilter.
                    foreach (DataRow drCT in dsFilter.Tables[1].Rows)
                    {
                        if (
                                data0.Tables["detail"].Columns.Contains(tmpTool)
                                && dsFilter.Tables[1].Columns.Contains(tmpTool)
                                && dsFilter.Tables[1].Columns.Contains(tmpDestCell))
                        {
                            string strTempvalue = drCT[tmpDestCell].ToString();
                            //Nếu nó không rỗng
                            if (tmpMaCT.Equals("ALL"))
                            {
                                if (!string.IsNullOrEmpty(strTempvalue))
                                    drCT[tmpTool] = strTempvalue;
                            }
                            else if (tmpMaCT.Equals(drCT["ma_ct"]))
                            {
                                if (!string.IsNullOrEmpty(strTempvalue))
                                    drCT[tmpTool] = strTempvalue;
                            }
                        }


                    }
                    dsFilter.Tables[1].AcceptChanges();

                    foreach (DataRow dr in data0.Tables["Master"].Rows)
                    {
                        var stt_rec_tmp = dr["stt_rec"].ToString();
                        // The copy of this master's lines holds the values written by the first
                        // pass. The inner loop visits every detail row, but only rows with this
                        // key and a matching stt_rec0 are written.
                        DataTable dtDetailCusTmp = dsFilter.Tables[1].Clone();
                        dsFilter.Tables[1]
                            .AsEnumerable()
                            .Where(x => x.Field<string>("stt_rec") == stt_rec_tmp)
                            .CopyToDataTable(dtDetailCusTmp, LoadOption.PreserveChanges);
                        foreach (DataRow dr1 in data0.Tables["detail"].Rows)
                        {
                            foreach (DataRow dr2 in dtDetailCusTmp.Rows)
                            {
                                if (dr1["key"].ToString().Equals(dr2["stt_rec"].ToString()))
                                {
                                    if (dr1["stt_rec0"].ToString().Equals(dr2["stt_rec0"].ToString()))
                                    {
                                        dr1[tmpTool] = dr2[tmpTool];
                                    }
                                }
                            }
                        }
                    }
                    data0.Tables["detail"].AcceptChanges();
                }
            }

            //Clear
            data0.Tables["Master"].Columns.Remove("ma_ct");
            // The ma_ct column is removed from both tables unconditionally. A ma_ct column that
            // DataCustomize added from M_INV_CUS_PH or M_INV_CUS_CT therefore disappears as well.
            data0.Tables["detail"].Columns.Remove("ma_ct");
            //Update lại DataTable
            data0.AcceptChanges();
            return data0;
        }

        #endregion Thiet lap them cau hinh preparedata
    }
}
