/*
 * Turns one voucher, picked by stt_rec from a header table and a detail table, into the static
 * Master/detail DataSet held in data. CreateStruct must run first with the same st, since it
 * rebuilds the tables and adds the st- and setting-dependent columns that PrepareData writes.
 * PrepareData adds one detail row per source line plus optional discount, note and extra-text
 * rows. It then adds one Master row with totals, tax codes, rate, e-mail list and amount in words.
 * The DataSet then passes through DataCustomize, optional CALMEVIA steps, DataCustomize2 and a
 * CustomizeData method that Process loads by reflection; branches read static CALMEVIA,
 * EInfo.Partner and SysObj settings.
 */
using System;
using System.Data;
using JalroTra;
using System.Collections.Generic;
using SmErrorLib;
using System.Linq;
using LorlaNor;
using FA11Einvoice;
using System.IO;
using System.Reflection;

namespace CALMEVIA
{
    /// <summary>
    /// All members are static, so the tables and filtered copies stay in place between calls and
    /// hold one voucher at a time; PrepareData appends to whatever CreateStruct last built.
    /// </summary>
    class InvData
    {
        /// <summary>
        /// Receives the single Master row that PrepareData builds; later steps address it as
        /// Rows[0], so it has to be empty when PrepareData starts.
        /// </summary>
        public static DataTable dtMaster;
        /// <summary>
        /// Receives one row per source detail line, followed by any discount, note and extra-text
        /// rows that PrepareData appends after the line loop.
        /// </summary>
        public static DataTable dtDetail;
        /// <summary>
        /// Holds dtMaster and dtDetail, plus TableOption when EInfo.Partner is 4; PrepareData
        /// replaces it with whatever the customizing steps return, so after a hook returns a new
        /// DataSet this field may no longer contain dtMaster and dtDetail.
        /// </summary>
        public static DataSet data;
        /// <summary>
        /// Filtered copy of ds.Tables[0] holding only the header of the current stt_rec; row 0 is
        /// read throughout PrepareData.
        /// </summary>
        public static DataTable TablePH;
        /// <summary>
        /// Filtered copy of the detail lines for the current stt_rec; GetThueSuat reads it, so it
        /// reflects the last PrepareData call.
        /// </summary>
        public static DataTable TableCT;
        /// <summary>
        /// Name/value rows built only when EInfo.Partner is 4: "invoiceKey" when msbm is set, and
        /// "voucherBook".
        /// </summary>
        public static DataTable TableOption;
        /// <summary>
        /// When not empty, PrepareData passes it on as the invoiceKey option row; no code in this
        /// class sets or clears it.
        /// </summary>
        public static string msbm = string.Empty;
        /// <summary>
        /// Rebuilds data with a fresh Master and detail table, dropping rows and tables left from
        /// the previous voucher. st picks extra columns: 9 adds ghi_chu_huy, 3 and 4 add the
        /// adjustment reference columns, and 3 also adds loai_dc to detail. Columns added without a
        /// type hold strings, so values such as ngay_hd end up stored as formatted text.
        /// </summary>
        public static void CreateStruct(int st)
        {
            // The table names "Master" and "detail" are the keys DataCustomize and DataCustomize2
            // use to find these tables again.
            dtMaster = new DataTable("Master");
            dtDetail = new DataTable("detail");
            data = new DataSet();

            data.Tables.Add(dtMaster);
            data.Tables.Add(dtDetail);

            #region Them cac co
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
            
            //hien thi thue theo muc cho HDDT MISA
            if (CALMEVIA.M_NHIEU_TS == 1)
            {
                // DefaultValue 0 means every new Master row starts with zero in the four tax
                // buckets; PrepareData writes the real totals only under the same M_NHIEU_TS test,
                // so that setting must not change between the two calls.
                DataColumn col1 = new DataColumn("t_thuefree", typeof(decimal));
                col1.DefaultValue = 0;
                DataColumn col2 = new DataColumn("t_thue0", typeof(decimal));
                col2.DefaultValue = 0;
                DataColumn col3 = new DataColumn("t_thue5", typeof(decimal));
                col3.DefaultValue = 0;
                DataColumn col4 = new DataColumn("t_thue10", typeof(decimal));
                col4.DefaultValue = 0;
                dtMaster.Columns.Add(col1);
                dtMaster.Columns.Add(col2);
                dtMaster.Columns.Add(col3);
                dtMaster.Columns.Add(col4);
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


            // ghi_chu_huy is only declared here; PrepareData leaves it empty.
            if (st.Equals(9)) dtMaster.Columns.Add("ghi_chu_huy");
            // PrepareData writes ngay_ct_dc, so_ct_dc and ghi_chu_dc when EInfo.Partner is 5 and
            // st is 3 or 4, so the two methods must receive the same st or those writes hit a
            // missing column.
            if (st.Equals(4) || st.Equals(3))
            {
                dtMaster.Columns.Add("ngay_ct_dc");
                dtMaster.Columns.Add("so_ct_dc");
                dtMaster.Columns.Add("ghi_chu_dc");
                dtMaster.Columns.Add("ngay_hddt0");
            }
            #endregion them cac truong du lieu cho Master
            #region them cac cot Issue
            // For ISSUE vouchers PrepareData copies each of these from the same-named header
            // column without checking it exists, so the header table must carry all thirteen.
            if (CALMEVIA.Type_HD.Equals("ISSUE"))//Xuat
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
            #endregion them cac truong du lieu cho Issue_Master



            #region Them cac co
            // Detail rows are tied to the Master row through key, which PrepareData fills with
            // stt_rec; stt_rec0 keeps the source line number.
            dtDetail.Columns.Add("key");
			dtDetail.Columns.Add("stt_rec0");
            dtDetail.Columns.Add("ma_vt");
            dtDetail.Columns.Add("ten_vt");
            dtDetail.Columns.Add("dvt");
            dtDetail.Columns.Add("so_luong", typeof(decimal));
            dtDetail.Columns.Add("so_luong_nhap", typeof(decimal));
            dtDetail.Columns.Add("gia", typeof(decimal));
            dtDetail.Columns.Add("tien", typeof(decimal));
            dtDetail.Columns.Add("thue", typeof(decimal));
            dtDetail.Columns.Add("tl_ck", typeof(decimal));
            dtDetail.Columns.Add("ck", typeof(decimal));
            dtDetail.Columns.Add("km_ck", typeof(decimal));
            // thue_suati exists only when IsNhieuts holds for M_MA_CT; PrepareData stores the line
            // rate here, or -1, -2 or -3 for the three special tax codes, under the same test.
            if (CALMEVIA.IsNhieuts(CALMEVIA.M_MA_CT)) dtDetail.Columns.Add("thue_suati", typeof(decimal));
            // No code in this class fills loai_dc.
            if (st.Equals(3)) dtDetail.Columns.Add("loai_dc", typeof(int));//HDDT VNPT SAI - 2 LOAI KHAC NHAU
            #endregion
        }
        /// <summary>
        /// Lay thue suat cao nhat cua nhieu thue suat
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static decimal GetThueSuat(DataRow dr)
        {
            // Starts at 0, so a voucher whose rates are all 0 or negative returns 0; rates 5, 10
            // and 8 return 10. TableCT must already hold the voucher from PrepareData;
            // CopyToDataTable throws InvalidOperationException when no line matches, and
            // decimal.Parse throws on a blank thue_suati.
            decimal max = 0;
            DataTable TableDetail = TableCT.AsEnumerable().Where(x => x.Field<string>("stt_rec") == dr["stt_rec"].ToString()).CopyToDataTable();
            for (int i = 0; i < TableDetail.Rows.Count; i++)
            {
                decimal tmp = decimal.Parse(TableDetail.Rows[i]["thue_suati"].ToString().Trim());
                if (tmp > max)
                    max = tmp;
            }
            return max;
        }

        /// <summary>
        /// Fills dtMaster and dtDetail from voucher stt_rec in ds, whose table 0 is the header and
        /// table 1 the lines, then runs the customizing chain and leaves the result in data. st is
        /// the mode given to CreateStruct and is also sent to the hook as option "st". The header
        /// must have a row for stt_rec, since row 0 is read without a count check in many places,
        /// DataCustomize included. Exceptions outside the hook call reach the caller.
        /// </summary>
        public static void PrepareData(DataSet ds, string stt_rec, int st)
        {
            // Gathers the filtered header and detail copies; the extra-text rows, DataCustomize
            // and DataCustomize2 read source values from it.
            DataSet dtNhap = new DataSet();
            TablePH = ds.Tables[0];
            TableCT = ds.Tables[1];

            // The filter stays set on the DefaultView of ds's own tables after this call; only the
            // copies made below are edited.
            TablePH.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            TableCT.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

            // ToTable produces detached copies. Later edits to TablePH and TableCT do not touch
            // ds.
            TablePH = TablePH.DefaultView.ToTable();
            // ToTable keeps the source table name, which matters because DataCustomize2 looks up
            // dtNhap's tables by the names "tbMain" and "tbDetail".
            TableCT = TableCT.DefaultView.ToTable();
            #region Thên thong tin ban đầu
            if (CALMEVIA.Type_HD.Equals("ISSUE"))//Tru truong hop xua - PXE
            {
                // PXV and PXE issue vouchers get "-" as customer name; the Master row later also
                // gets "-" for ma_kh and ten_kh under the same test.
                if (CALMEVIA.M_MA_CT.Equals("PXV") || CALMEVIA.M_MA_CT.Equals("PXE"))
                {
                    for (int i = 0; i < TablePH.Rows.Count; i++)
                    {
                        if (TablePH.Columns.Contains("ten_kh")) TablePH.Rows[i]["ten_kh"] = "-";
                        if (TablePH.Columns.Contains("ten_kh2")) TablePH.Rows[i]["ten_kh2"] = "-";
                    }
                    TablePH.AcceptChanges();
                }
            }
            if (CALMEVIA.Type_HD.Equals("INVOICES"))
            {
                // For these INVOICES codes the header's ten_kh is replaced by ten_kh_hddt, only
                // when both columns exist, so the Master row picks up that name.
                string[] lstMtct = { "HDA", "HDR", "HD3", "HD8", "HD4", "HDR","PXF" };
                if (lstMtct.Any(x => x == CALMEVIA.M_MA_CT))
                {
                    for (int i = 0; i < TablePH.Rows.Count; i++)
                    {
                        if (TablePH.Columns.Contains("ten_kh")) if (TablePH.Columns.Contains("ten_kh_hddt")) TablePH.Rows[i]["ten_kh"] = TablePH.Rows[i]["ten_kh_hddt"];
                    }
                    TablePH.AcceptChanges();
                }
            }
            // Accumulators filled by the line loop: ma_thue and thue_lonnhat track the tax code
            // and highest rate for multi-rate vouchers, and the t_thue* values sum line tax by
            // code for the Master buckets. t_thuefree starts at -1, the same value the loop writes
            // for M_KHONG_THUE.
            string ma_nt = "";
            string ma_thue = string.Empty;
            decimal thue_lonnhat = 0;
            decimal thue = 0;
            decimal t_thuefree = -1;
            decimal t_thue0 = 0;
            decimal t_thue5 = 0;
            decimal t_thue10 = 0;
            // The copies can join dtNhap because ToTable returns tables that belong to no DataSet;
            // a table already inside another DataSet would be rejected.
            dtNhap.Tables.Clear();
            dtNhap.Tables.Add(TablePH);
            dtNhap.Tables.Add(TableCT);


            #region HDDT MInvoice
            // Only for EInfo.Partner 4: builds the option table that travels in data next to
            // Master and detail.
            if (FA11Einvoice.EInfo.Partner == 4)
            {
                TableOption = new DataTable("option");
                TableOption.Columns.Add("name");
                TableOption.Columns.Add("value");

                if (msbm != string.Empty)
                    TableOption.Rows.Add(new object[] { "invoiceKey", msbm});

                // The book comes from the header row for stt_rec.
                CALMEVIA.M_MA_QS = TablePH.Rows[0]["ma_qs"].ToString().Trim();
                // CALMEVIA.M_MA_QS, set from the header just above, stays set on the shared
                // CALMEVIA state after this call; FInvoice.GetQs turns it into the voucherBook
                // value.
                TableOption.Rows.Add(new object[] { "voucherBook", FInvoice.GetQs(CALMEVIA.M_MA_QS) });

                // data must be the fresh DataSet from CreateStruct: a second PrepareData on the
                // same data would add another table named "option", which DataSet rejects as a
                // duplicate name.
                data.Tables.Add(TableOption);
            }
            #endregion HDDT MInvoice

            #region thiết lập thuế 5% nếu trống
            // For HDS, a line with neither tax code nor rate gets code "KT" and rate 0, so the tax
            // code logic and buckets below see values instead of blanks.
            if (CALMEVIA.M_MA_CT.Equals("HDS"))
            {
                foreach (DataRow dr in TableCT.Rows)
                {
                    if (string.IsNullOrEmpty(dr["ma_thue_i"].ToString().Trim())
                        && string.IsNullOrEmpty(dr["thue_suati"].ToString().Trim()))
                    { dr["ma_thue_i"] = "KT"; dr["thue_suati"] = 0; }
                }
                TableCT.AcceptChanges();
            }
            #endregion

            // Everything from here to the extra-text rows runs only when the voucher has lines;
            // with none, dtDetail stays empty but the Master row is still built.
            int max = TableCT.Rows.Count;
            if (max > 0)
            {
                //tim truong hop ma ma_thue khac nhau de khai bao nhieu thue suat
                for (int i=0;i<max;i++)
                {
                    // Multi-rate vouchers: a line takes part only when its rate is at least the
                    // highest seen so far, so ma_thue ends as the code picked among the top-rate
                    // lines and thue_lonnhat as the highest rate, which later becomes the Master
                    // thue_suat.
                    if (CALMEVIA.IsNhieuts(CALMEVIA.M_MA_CT))
                    {
                    decimal tmp1 = CALMEVIA.ParseDecimal(TableCT.Rows[i]["thue_suati"],0);
                    if (tmp1>=thue_lonnhat)
                    {
                        
                        // Example: lines coded "05" at rate 5, then "10" at rate 10. Line one:
                        // ma_thue is empty, the code parses to 5, above 0, so ma_thue becomes
                        // "05". Line two: 10 is at least 5, its code parses to 10, above 5, so
                        // ma_thue becomes "10" and thue_lonnhat is 10.
                        thue_lonnhat = tmp1;
                        //neu loai khac nhau thi lay loai thue lon nhat
                        if (string.IsNullOrEmpty(TableCT.Rows[i]["ma_thue_i"].ToString().Trim()) 
                            &&string.IsNullOrEmpty(ma_thue)) ma_thue = "KT";
                        else
                        {
                            // A "00" line takes ma_thue only when the current code does not parse
                            // to a positive number, so "00" does not displace an already chosen
                            // "05" or "10".
                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim() == "00")
                            {
                                decimal mthue = 0;
                                decimal.TryParse(ma_thue, out mthue);
                                if (mthue > 0) { }
                                else
                                    ma_thue = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                            }
                            else
                            {
                                // Non-numeric codes parse to 0. Example: current "" and line code
                                // "KT" both give 0 and ma_thue is not "00", so ma_thue becomes
                                // "KT". With current "00" the equality branch is skipped and the
                                // line code wins only if it parses above 0, as "05" does.
                                decimal mthue1 = 0;
                                decimal.TryParse(TableCT.Rows[i]["ma_thue_i"].ToString().Trim(), out mthue1);
                                decimal mthue = 0;
                                decimal.TryParse(ma_thue, out mthue);
                                if (mthue1 == mthue && ma_thue != "00")
                                    ma_thue = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                else
                                {
                                    if (mthue1 > 0 && mthue1>= mthue)
                                        ma_thue= TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                }
                            }
                        }

                        decimal.TryParse(TableCT.Rows[i]["thue"].ToString().Trim(),out thue);

                        // For HD4 the header's own ma_thue is overwritten with the code of the
                        // last line that reached the top rate.
                        if (CALMEVIA.M_MA_CT.Equals("HD4") )
                            TablePH.Rows[0]["ma_thue"] = TableCT.Rows[i]["ma_thue_i"];
                        }
                    }
                    #region Thêm thông tin chi tiết
                    // Columns not set below stay null on the output line, for example ma_vt when
                    // the source code is blank.
                    DataRow dr = dtDetail.NewRow();

                    if (TableCT.Columns.Contains("ma_vt"))
                    {
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["ma_vt"].ToString().Trim())) dr["ma_vt"] = TableCT.Rows[i]["ma_vt"].ToString().Trim();
                    }
                    // Special tax codes are encoded in the rate: M_KHONG_THUE gives -1,
                    // M_KO_TINH_THUE -2, M_THUE_THUHO -3, and any other code keeps the line rate.
                    // The Master thue_suat uses the same encoding for the voucher-level code.
                    if (CALMEVIA.IsNhieuts(CALMEVIA.M_MA_CT))
                        if (TableCT.Columns.Contains("thue_suati"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue_suati"].ToString().Trim()))
                            {
                                if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_KHONG_THUE)) dr["thue_suati"] = -1;
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_KO_TINH_THUE)) dr["thue_suati"] = -2;
                                else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_THUE_THUHO)) dr["thue_suati"] = -3;
                                else dr["thue_suati"] = TableCT.Rows[i]["thue_suati"].ToString().Trim();
                            }
                        }
                    if (TableCT.Columns.Contains("thue"))
                    {
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue"].ToString().Trim()))
                        {
                            // Foreign-currency mode: EInfo.Partner is 1, 4 or 5, the base currency
                            // M_ma_nt0 differs from the header's ma_nt, and M_RELEASED_FC is "1";
                            // the *_nt columns are then read instead of the base ones. Example:
                            // partner 5, base "VND", header "USD", flag "1" reads thue_nt; the
                            // same voucher with flag "0" reads thue. This three-part test recurs
                            // for price, amount, discount and totals below.
                            if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                dr["thue"] = TableCT.Rows[i]["thue_nt"].ToString().Trim();
                            else
                                dr["thue"] = TableCT.Rows[i]["thue"].ToString().Trim();

                            
                        }
                        // Buckets are summed from the base-currency thue column even in
                        // foreign-currency mode, and only when the detail has a thue column.
                        // Example: lines "05" with tax 50, "05" with 30 and "10" with 100 give
                        // t_thue5 80 and t_thue10 100. Codes other than the three special ones and
                        // "00", "05", "10" are not counted.
                        if (TableCT.Columns.Contains("ma_thue_i"))
                        {
                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_KHONG_THUE))
                            {
                                // t_thuefree records only the special code of the last such line;
                                // its -1, -2 and -3 match the thue_suati encoding.
                                t_thuefree = -1;
                            }
                            else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_KO_TINH_THUE))
                            {
                                t_thuefree = -2;
                            }
                            else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_THUE_THUHO))
                            {
                                t_thuefree = -3;
                            }
                            else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("00"))
                                t_thue0 += CALMEVIA.ParseDecimal(TableCT.Rows[i]["thue"], 0);

                            else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("05"))
                                t_thue5 += CALMEVIA.ParseDecimal(TableCT.Rows[i]["thue"], 0);

                            else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("10"))
                                t_thue10 += CALMEVIA.ParseDecimal(TableCT.Rows[i]["thue"], 0);
                        }
                    }
                    // HDR and HD4 show the line description dien_giaii as the item name instead of
                    // ten_vt.
                    if (CALMEVIA.M_MA_CT.Equals("HDR") || CALMEVIA.M_MA_CT.Equals("HD4")) dr["ten_vt"] = TableCT.Rows[i]["dien_giaii"].ToString().Trim();
                    else dr["ten_vt"] = TableCT.Rows[i]["ten_vt"].ToString().Trim();

                    // Every code except HD4 takes this branch; the HD4 branch reads fewer columns
                    // and leaves tl_ck and ck unset.
                    if (!CALMEVIA.M_MA_CT.Equals("HD4"))
                    {
                        dr["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();
                        dr["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim();
						dr["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();
                       

                        dr["so_luong"] = 0;
                        dr["so_luong_nhap"] = 0;
                        // so_luong uses decimal.Parse, so a non-blank quantity that is not a
                        // number throws; price and amount outside foreign-currency mode fall back
                        // to 0 through TryParse.
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["so_luong"].ToString().Trim()))
                            dr["so_luong"] = decimal.Parse(TableCT.Rows[i]["so_luong"].ToString().Trim());
                        dr["gia"] = 0;
                        // When the detail has a gia2 column it is used in place of gia, and a
                        // blank gia2 leaves the price at 0 without falling back to gia.
                        if (TableCT.Columns.Contains("gia2"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                            {
                                if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                                {
                                    dr["gia"] = decimal.Parse(TableCT.Rows[i]["gia_nt2"].ToString().Trim());
                                }
                                else { decimal n_gia2 = 0; decimal.TryParse(TableCT.Rows[i]["gia2"].ToString().Trim(), out n_gia2);  dr["gia"] = n_gia2; }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                            {
                                if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                                {
                                    dr["gia"] = decimal.Parse(TableCT.Rows[i]["gia_nt"].ToString().Trim());
                                }
                                else { decimal n_gia = 0; decimal.TryParse(TableCT.Rows[i]["gia"].ToString().Trim(), out n_gia); dr["gia"] = n_gia; }
                            }
                        }
						
                     
                        // Amount follows the same rule as price: tien2 when that column exists,
                        // otherwise tien, with the *_nt forms in foreign-currency mode.
                        dr["tien"] = 0;
                        if (TableCT.Columns.Contains("tien2"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                            {
                                if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                                {
                                    dr["tien"] = decimal.Parse(TableCT.Rows[i]["tien_nt2"].ToString().Trim());
                                }
                                else { decimal n_tien2 = 0; decimal.TryParse(TableCT.Rows[i]["tien2"].ToString().Trim(), out n_tien2); dr["tien"] = n_tien2; }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                            {
                                if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                                {
                                    dr["tien"] = decimal.Parse(TableCT.Rows[i]["tien_nt"].ToString().Trim());
                                }
                                else { decimal n_tien = 0; decimal.TryParse(TableCT.Rows[i]["tien"].ToString().Trim(), out n_tien); dr["tien"] = n_tien; }
                            }
                        }
                       

                        // ISSUE vouchers override the price and amount chosen above: with system
                        // variable M_ADD_GIA_PX other than "1" they come from gia and tien,
                        // otherwise from gia2 and tien2, or the *_nt forms. These columns are read
                        // without a Contains check and must exist.
                        if (CALMEVIA.Type_HD.Equals("ISSUE"))
                        {
                            if (!JalroTra.StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1"))
                            {

                                if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                                {
                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                                        dr["gia"] = decimal.Parse(TableCT.Rows[i]["gia_nt"].ToString().Trim());

                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                                        dr["tien"] = decimal.Parse(TableCT.Rows[i]["tien_nt"].ToString().Trim());
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                                        dr["gia"] = decimal.Parse(TableCT.Rows[i]["gia"].ToString().Trim());

                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                                        dr["tien"] = decimal.Parse(TableCT.Rows[i]["tien"].ToString().Trim());
                                }
                            }
                            else
                            {
                                if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                                {
                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                                        dr["gia"] = decimal.Parse(TableCT.Rows[i]["gia_nt2"].ToString().Trim());

                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                                        dr["tien"] = decimal.Parse(TableCT.Rows[i]["tien_nt2"].ToString().Trim());
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                                        dr["gia"] = decimal.Parse(TableCT.Rows[i]["gia2"].ToString().Trim());

                                    if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                                        dr["tien"] = decimal.Parse(TableCT.Rows[i]["tien2"].ToString().Trim());
                                }
                            }
                        }

                        
                        // Discount rate, discount amount and km_ck start at 0 and are filled only
                        // when the detail has the column and a non-blank value.
                        dr["tl_ck"] = 0;
                        if (TableCT.Columns.Contains("tl_ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tl_ck"].ToString().Trim()))
                                dr["tl_ck"] = decimal.Parse(TableCT.Rows[i]["tl_ck"].ToString().Trim());
                        }
                        dr["ck"] = 0;
                        if (TableCT.Columns.Contains("ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["ck"].ToString().Trim()))
                            {
                                decimal n_ck = 0;
                                // In foreign-currency mode ck comes from ck_nt; if the detail
                                // lacks ck_nt the line discount stays 0 rather than falling back
                                // to ck.
                                if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                                {
                                    if (TableCT.Columns.Contains("ck_nt")) decimal.TryParse(TableCT.Rows[i]["ck_nt"].ToString().Trim(), out n_ck);
                                }
                                else
                                   decimal.TryParse(TableCT.Rows[i]["ck"].ToString().Trim(), out n_ck);
                                dr["ck"] = n_ck;
                            }
                        }
                        dr["km_ck"] = 0;
                        if (TableCT.Columns.Contains("km_ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                dr["km_ck"] = decimal.Parse(TableCT.Rows[i]["km_ck"].ToString().Trim());
                        }
                    }
                    else
                    {
                        // HD4 lines use TryParse throughout, so unreadable quantity, price or
                        // amount text becomes 0; the price always comes from gia2 or gia_nt2.
                        dr["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();
                        dr["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim();
						dr["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();
                        decimal n_so_luong = 0;
                        decimal.TryParse(TableCT.Rows[i]["so_luong"].ToString().Trim(), out n_so_luong);
                        dr["so_luong"] = n_so_luong;
                        dr["so_luong_nhap"] = 0;
                        decimal n_gia2 = 0;
                        if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                           decimal.TryParse(TableCT.Rows[i]["gia_nt2"].ToString().Trim(), out n_gia2);
                        else decimal.TryParse(TableCT.Rows[i]["gia2"].ToString().Trim(), out n_gia2);
                        dr["gia"] = n_gia2;
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                        {
                            decimal n_tien2 = 0;
                            if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                                decimal.TryParse(TableCT.Rows[i]["tien_nt2"].ToString().Trim(), out n_tien2);
                            else decimal.TryParse(TableCT.Rows[i]["tien2"].ToString().Trim(), out n_tien2);
                            dr["tien"] = n_tien2;
                        }
                        else dr["tien"] = 0;
                        dr["km_ck"] = 0;
                        if (TableCT.Columns.Contains("km_ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                dr["km_ck"] = decimal.Parse(TableCT.Rows[i]["km_ck"].ToString().Trim());
                        }
                    }

                    dtDetail.Rows.Add(dr);
                    #endregion Them chi tiet
                }


                #region Them chiết khâu
                // Voucher-level discount row, skipped when EInfo.Partner is 2: when M_THEM_CK_HDDT
                // is "1" and the header discount or its foreign amount is non-zero, a row with a
                // fixed discount label is appended. For HDA with M_TEMP_SUM_KM "1" the kem_km
                // totals replace t_ck and t_ck_nt when those columns exist. Example: t_ck 200000
                // and t_ck_nt 8 put 8 in tien and ck in foreign-currency mode, otherwise 200000.
                if (FA11Einvoice.EInfo.Partner != 2)
                    if (TablePH.Columns.Contains("t_ck"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_ck"].ToString().Trim()))
                        {
                            decimal t_ck_hddt = decimal.Parse(TablePH.Rows[0]["t_ck"].ToString().Trim());
                            decimal t_ck_hddt_nt = 0;
                            if (TablePH.Columns.Contains("t_ck_nt"))
                            {
                                if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_ck_nt"].ToString().Trim())) decimal.TryParse(TablePH.Rows[0]["t_ck_nt"].ToString().Trim(), out t_ck_hddt_nt);
                            }
                            if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_ck_kem_km"))
                                decimal.TryParse(TablePH.Rows[0]["t_ck_kem_km"].ToString().Trim(), out t_ck_hddt);
                            if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_ck_kem_km_nt"))
                                decimal.TryParse(TablePH.Rows[0]["t_ck_kem_km_nt"].ToString().Trim(), out t_ck_hddt_nt);
                            if (CALMEVIA.M_THEM_CK_HDDT == "1")
                            {
                                if (t_ck_hddt != 0 || t_ck_hddt_nt !=0)
                                {
                                    DataRow dr_ck_hddt = dtDetail.NewRow();

                                    dr_ck_hddt["ten_vt"] = "Chiết khấu";
                                    // TableCT has no filter of its own, so DefaultView[0] is the
                                    // first line; the discount row gets its stt_rec as key but no
                                    // stt_rec0, quantity or price.
                                    dr_ck_hddt["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();
                                    if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                                    {
                                        dr_ck_hddt["tien"] = t_ck_hddt_nt;
                                        dr_ck_hddt["ck"] = t_ck_hddt_nt;
                                    }
                                    else
                                    {
                                        dr_ck_hddt["tien"] = t_ck_hddt;
                                        dr_ck_hddt["ck"] = t_ck_hddt;
                                    }
                                    dtDetail.Rows.Add(dr_ck_hddt);
                                }
                            }
                        }

                // For EInfo.Partner 4 with xu_ly_hddt "1", the header's adjustment note becomes an
                // extra line; with xu_ly_hddt "2" the Master gc_dc_hddt field carries it instead.
                if (FA11Einvoice.EInfo.Partner.Equals(4))
                {
                    if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                    {
                        if (TablePH.Rows[0]["xu_ly_hddt"].ToString().Trim().Equals("1") && !string.IsNullOrEmpty(TablePH.Rows[0]["gc_dc_hddt"].ToString().Trim()))
                        {
                            // The new line number is the largest stt_rec0, compared as text, plus
                            // one, padded to four digits: "0007" gives "0008". A value that does
                            // not parse as an integer counts as 0 and gives "0001".
                            string stt_rec0 = TableCT.Select().Max(x => x["stt_rec0"]).ToString().Trim();
                            int num = 0;
                            Int32.TryParse(stt_rec0, out num);
                            num++;
                            stt_rec0 = num.ToString().PadLeft(4, '0');
                            DataRow dr1 = dtDetail.NewRow();
                            dr1["stt_rec0"] = stt_rec0;
                            dr1["ten_vt"] = TablePH.Rows[0]["gc_dc_hddt"].ToString().Trim();
                            dr1["key"] = TablePH.Rows[0]["stt_rec"].ToString().Trim();
                            dtDetail.Rows.Add(dr1);
                        }
                    }
                }

                // M_ADD_PO_HDDT holds ';'-separated entries shaped label=PH:column or
                // label=other:column, where any second part other than PH selects the lines. Each
                // entry appends one line whose ten_vt is the chosen text, unless the text is
                // empty; nothing is added when EInfo.Partner is 6. An entry lacking '=' or ':'
                // throws IndexOutOfRangeException.
                string check_po = JalroTra.StartupBase.SysObj.GetOption("M_ADD_PO_HDDT").ToString().Trim();//Luu dang (PH/CT): column
                if (!string.IsNullOrEmpty(check_po) && FA11Einvoice.EInfo.Partner != 6)
                {
                    string[] listquery = check_po.Split(';');
                    foreach (string mquery in listquery)
                    {
                        string mstrsolieu = mquery.Split('=')[0];
                        bool isph_ct = mquery.Split('=')[1].Split(':')[0].Equals("PH") ? true : false;
                        string mcolumns = mquery.Split('=')[1].Split(':')[1];
                        // PH entries take the column straight from the header row; a column
                        // missing there throws.
                        if (isph_ct)
                        {
                            string infors = dtNhap.Tables[0].Rows[0][mcolumns].ToString();
                            DataRow dr_cthddt = dtDetail.NewRow();
                            dr_cthddt["ten_vt"] = infors;
                            dr_cthddt["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();
                            if (!string.IsNullOrEmpty(infors)) dtDetail.Rows.Add(dr_cthddt);
                        }
                        else
                        {
                            // Line entries take the largest value of the column over all lines by
                            // letting SQL Server compute MAX: the temporary table copies the
                            // dien_giai column definition from ph81 with no rows, each line's
                            // value is inserted through its own parameter, and the batch returns
                            // MAX and drops the table.
                            string mquerysql = "SELECT dien_giai INTO #TmpMax FROM ph81 WHERE 1 = 0;";
                            System.Data.SqlClient.SqlCommand msqlcom = new System.Data.SqlClient.SqlCommand();
                            int n_param = 0;
                            foreach (DataRow dr in dtNhap.Tables[1].Rows)
                            {
                                if (dtNhap.Tables[1].Columns.Contains(mcolumns))
                                {
                                    // Parameters are named @p0, @p1 and so on in line order, one
                                    // per line, and only when the detail has the column.
                                    string mparam = "@p" + n_param++;
                                    mquerysql += string.Format("INSERT INTO #TmpMax VALUES({0});", mparam);
                                    msqlcom.Parameters.AddWithValue(mparam, dr[mcolumns].ToString());
                                }
                            }
                            mquerysql += "SELECT MAX(dien_giai) FROM #TmpMax;DROP TABLE #TmpMax";
                            msqlcom.CommandText = mquerysql;
                            string mconstr = StartupBase.SysObj.DEFAULT_CONNECTION_STRING;
                            System.Data.SqlClient.SqlConnection mconnect = new System.Data.SqlClient.SqlConnection(mconstr);
                            // The connection string comes from
                            // StartupBase.SysObj.DEFAULT_CONNECTION_STRING; the temporary table
                            // lives only in this connection's session.
                            mconnect.Open();
                            msqlcom.Connection = mconnect;
                            System.Data.SqlClient.SqlDataAdapter mda1 = new System.Data.SqlClient.SqlDataAdapter(msqlcom);
                            DataSet dsMax = new DataSet();
                            mda1.Fill(dsMax);
                            mconnect.Close();
                            // SELECT MAX returns one row even with nothing inserted, giving NULL,
                            // whose text is empty, so no line is added in that case.
                            if (dsMax.Tables[0].Rows.Count > 0)
                            {
                                string infors = dsMax.Tables[0].Rows[0][0].ToString();
                                DataRow dr_cthddt = dtDetail.NewRow();
                                dr_cthddt["ten_vt"] = infors;
                                dr_cthddt["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();
                                if (!string.IsNullOrEmpty(infors)) dtDetail.Rows.Add(dr_cthddt);
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion thiết lập chi tiết

            // Built from header row 0 only; further header rows for the same stt_rec are ignored.
            if (TablePH.Rows.Count > 0)
            {
                #region thiết lập tổng hợp

                DataRow dr_master = dtMaster.NewRow();

                ma_nt = TablePH.Rows[0]["ma_nt"].ToString().Trim();

                dr_master["key"] = TablePH.Rows[0]["stt_rec"].ToString().Trim();
                dr_master["stt_rec"] = TablePH.Rows[0]["stt_rec"].ToString().Trim();

                // PXV and PXE issue vouchers get "-" for customer code and name; other vouchers
                // copy them, with HD7 taking the name from ten_kh_dc.
                if (CALMEVIA.Type_HD.Equals("ISSUE"))//Xuat
                {
                    if (CALMEVIA.M_MA_CT.Equals("PXV") || CALMEVIA.M_MA_CT.Equals("PXE"))
                    {
                        dr_master["ma_kh"] = "-";
                    }
                    else dr_master["ma_kh"] = TablePH.Rows[0]["ma_kh"].ToString().Trim();
                }
                else dr_master["ma_kh"] = TablePH.Rows[0]["ma_kh"].ToString().Trim();


                dr_master["ong_ba"] = TablePH.Rows[0]["ong_ba"].ToString().Trim();
                // When isrecieve_mail_hddt is true, ong_ba becomes a fixed text, and further down
                // ma_so_thue and dia_chi are cleared and the customer e-mail left out. bool.Parse
                // accepts only "True" or "False" text, so a null or blank flag throws
                // FormatException.
                if (TablePH.Columns.Contains("isrecieve_mail_hddt") && bool.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                    dr_master["ong_ba"] = "Người mua không lấy hóa đơn";

                if (CALMEVIA.Type_HD.Equals("ISSUE"))//Xuat
                {
                    if (CALMEVIA.M_MA_CT.Equals("PXV") || CALMEVIA.M_MA_CT.Equals("PXE"))
                    {
                        dr_master["ten_kh"] = "-";
                    }
                    else dr_master["ten_kh"] = CALMEVIA.M_MA_CT.Equals("HD7") ? TablePH.Rows[0]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[0]["ten_kh"].ToString().Trim();
                }
                else
                    dr_master["ten_kh"] = CALMEVIA.M_MA_CT.Equals("HD7") ? TablePH.Rows[0]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[0]["ten_kh"].ToString().Trim();

                if (TablePH.Columns.Contains("ten_kh_thue"))
                {
                    dr_master["ten_kh_thue"] = TablePH.Rows[0]["ten_kh_thue"].ToString().Trim();
                }
                else
                    dr_master["ten_kh_thue"] = string.Empty;
                #region thiết lập cho Issue
                if (CALMEVIA.Type_HD.Equals("ISSUE"))//Xuat
                {
                    dr_master["so_lenhdd"] = TablePH.Rows[0]["so_lenhdd"].ToString().Trim();
                    // An empty ngay_lenhdd stays empty. Otherwise EInfo.Partner 6 gets
                    // year-month-day and the rest day/month/year; the Replace calls force the
                    // separator, because "/" in a .NET format string prints the culture's date
                    // separator.
                    if (string.IsNullOrEmpty(TablePH.Rows[0]["ngay_lenhdd"].ToString().Trim())) dr_master["ngay_lenhdd"] = string.Empty;
                    else
                    {
                        //HDDT MISA doi nghic dinh 70
                        if (!FA11Einvoice.EInfo.Partner.Equals(6))
                            dr_master["ngay_lenhdd"] = DateTime.Parse(TablePH.Rows[0]["ngay_lenhdd"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                        else dr_master["ngay_lenhdd"] = DateTime.Parse(TablePH.Rows[0]["ngay_lenhdd"].ToString().Trim()).ToString("yyyy/MM/dd").Replace('/', '-');
                    }
                    dr_master["cua_lenhdd"] = TablePH.Rows[0]["cua_lenhdd"].ToString().Trim();
                    dr_master["viec_lenhdd"] = TablePH.Rows[0]["viec_lenhdd"].ToString().Trim();
                    dr_master["mst_lenhdd"] = TablePH.Rows[0]["mst_lenhdd"].ToString().Trim();
                    dr_master["nvc_lenhdd"] = TablePH.Rows[0]["nvc_lenhdd"].ToString().Trim();
                    dr_master["hd_lenhdd"] = TablePH.Rows[0]["hd_lenhdd"].ToString().Trim();
                    dr_master["phuong_tien_lenhdd"] = TablePH.Rows[0]["phuong_tien_lenhdd"].ToString().Trim();
                    dr_master["tenkho_x_lenhdd"] = TablePH.Rows[0]["tenkho_x_lenhdd"].ToString().Trim();
                    dr_master["tenkho_n_lenhdd"] = TablePH.Rows[0]["tenkho_n_lenhdd"].ToString().Trim();
                    dr_master["dc_kho_x_lenhdd"] = TablePH.Rows[0]["dc_kho_x_lenhdd"].ToString().Trim();
                    dr_master["dc_kho_n_lenhdd"] = TablePH.Rows[0]["dc_kho_n_lenhdd"].ToString().Trim();
                    dr_master["tennguoi_n_lenhdd"] = TablePH.Rows[0]["tennguoi_n_lenhdd"].ToString().Trim();
                }
                #endregion
                // With xu_ly_hddt "2" the Master note is "2", then the character of code point 255
                // as separator, then the untrimmed note text.
                if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                {
                    if (TablePH.Rows[0]["xu_ly_hddt"].ToString().Trim().Equals("2"))
                    {
                        dr_master["gc_dc_hddt"] = string.Format("2{0}{1}", Char.ConvertFromUtf32(255),TablePH.Rows[0]["gc_dc_hddt"].ToString());
                    }
                }

                if (TablePH.Columns.Contains("ma_hddt"))
                {
                    dr_master["ma_hddt"] = TablePH.Rows[0]["ma_hddt"].ToString().Trim();
                }

                // Adjustment references for EInfo.Partner 5, written into columns that exist only
                // when CreateStruct ran with st 3 or 4. st 3 takes today as the date, with the
                // time cut off, and the number from the header for HD7 or from the first line's
                // so_hdb for HD3, HD4, HD8 and HDR; ghi_chu_dc falls back to "-" when empty. st 4
                // copies ngay_ct_tt0 and so_ct_tt0 and sets ghi_chu_dc to "-".
                if (FA11Einvoice.EInfo.Partner == 5)//mInvoice
                {
                    if (st == 3)
                    {
                        if (CALMEVIA.M_MA_CT.Equals("HD7"))
                        {
                            if (TablePH.Columns.Contains("ngay_ct_dc")) dr_master["ngay_ct_dc"] = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));
                            if (TablePH.Columns.Contains("so_ct_dc")) dr_master["so_ct_dc"] = TablePH.Rows[0]["so_ct_dc"];
                        }
                        else if (CALMEVIA.M_MA_CT.Equals("HD3") || CALMEVIA.M_MA_CT.Equals("HD4") | CALMEVIA.M_MA_CT.Equals("HD8") | CALMEVIA.M_MA_CT.Equals("HDR"))
                        {
                            if (TableCT.Columns.Contains("ngay_hdb")) dr_master["ngay_ct_dc"] = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd"));
                            if (TableCT.Columns.Contains("so_hdb")) dr_master["so_ct_dc"] = TableCT.Rows[0]["so_hdb"];
                        }

                        if (TablePH.Columns.Contains("ghi_chu_dc")) dr_master["ghi_chu_dc"] = TablePH.Rows[0]["ghi_chu_dc"].ToString().Equals("") ? "-" : TablePH.Rows[0]["ghi_chu_dc"];
                    }
                    if (st == 4)
                    {
                        if (TablePH.Columns.Contains("ngay_ct_tt0")) dr_master["ngay_ct_dc"] = TablePH.Rows[0]["ngay_ct_tt0"];
                        if (TablePH.Columns.Contains("so_ct_tt0")) dr_master["so_ct_dc"] = TablePH.Rows[0]["so_ct_tt0"];
                        dr_master["ghi_chu_dc"] = "-";
                    }
                }

                if (TablePH.Columns.Contains("tk_nh")) dr_master["tk_nh"] = TablePH.Rows[0]["tk_nh"].ToString().Trim();
                // Invoice and voucher dates are stored as day/month/year text; a blank ngay_ct or
                // ngay_lct makes DateTime.Parse throw.
                if (TablePH.Columns.Contains("ngay_ct")) dr_master["ngay_hd"] = DateTime.Parse(TablePH.Rows[0]["ngay_ct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                if (TablePH.Columns.Contains("ngay_lct")) dr_master["ngay_lct"] = DateTime.Parse(TablePH.Rows[0]["ngay_lct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                if (TablePH.Columns.Contains("ma_so_thue"))
                {
                    // HD7 takes tax code and address from the *_dc columns, which must then exist;
                    // a true isrecieve_mail_hddt clears both.
                    dr_master["ma_so_thue"] = CALMEVIA.M_MA_CT.Equals("HD7") ? TablePH.Rows[0]["ma_so_thue_dc"].ToString().Trim() : TablePH.Rows[0]["ma_so_thue"].ToString().Trim();
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt") && bool.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                        dr_master["ma_so_thue"] = "";
                }
                if (TablePH.Columns.Contains("dia_chi"))
                {
                    dr_master["dia_chi"] = CALMEVIA.M_MA_CT.Equals("HD7") ? TablePH.Rows[0]["dia_chi_dc"].ToString().Trim() : TablePH.Rows[0]["dia_chi"].ToString().Trim();
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt") && bool.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()))
                        dr_master["dia_chi"] = "";
                }
                if (TablePH.Columns.Contains("dien_thoai")) dr_master["dien_thoai"] = TablePH.Rows[0]["dien_thoai"].ToString().Trim();
                if (TablePH.Columns.Contains("ten_nh")) dr_master["ten_nh"] = TablePH.Rows[0]["ten_nh"].ToString().Trim();
                if (TablePH.Columns.Contains("loai_kh")) dr_master["loai_kh"] = TablePH.Rows[0]["loai_kh"].ToString().Trim();
                // The list starts from the M_EMAIL_RELEASED option, also stored back on CALMEVIA,
                // with ';' turned into ','. The customer e_mail is appended only when
                // isrecieve_mail_hddt exists and is false; then one leading and one trailing comma
                // are stripped. Without that flag column the field is just the customer e_mail.
                if (TablePH.Columns.Contains("e_mail"))
                {
                    CALMEVIA.M_EMAIL_RELEASED = JalroTra.StartupBase.SysObj.GetOption("M_EMAIL_RELEASED").ToString().Trim();
                    string email_hddt = CALMEVIA.M_EMAIL_RELEASED;
                    email_hddt = email_hddt.Replace(";", ",").Trim();
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt") && bool.Parse(TablePH.Rows[0]["isrecieve_mail_hddt"].ToString().Trim()) == false)
                    {
                        string email_ct = TablePH.Rows[0]["e_mail"].ToString().Trim();
                        // A comma is added only when the list does not already end with one and
                        // the customer text does not start with one. Example: option "A;B" and
                        // customer "C" give "A,B,C". With an empty option, LastIndexOf returns -1,
                        // which equals Length - 1, so no comma is added and the result is "C".
                        if (email_hddt.LastIndexOf(",") != email_hddt.Length - 1 && email_ct.IndexOf(",") != 0) email_hddt += ",";
                        email_hddt += email_ct;
                    }
                    if (email_hddt.IndexOf(",") == 0) email_hddt = email_hddt.Substring(1, email_hddt.Length - 1);
                    // The Length > 1 guard leaves a lone "," in place; "A,B," becomes "A,B".
                    if (email_hddt.Length > 1 && email_hddt.LastIndexOf(",") == email_hddt.Length - 1)
                        email_hddt = email_hddt.Substring(0, email_hddt.Length - 1);

                    dr_master["e_mail"] = email_hddt;
                    if (!TablePH.Columns.Contains("isrecieve_mail_hddt"))
                        dr_master["e_mail"] = TablePH.Rows[0]["e_mail"].ToString().Trim();
                }

                // user_name comes from the first row of StartupBase.SysObj.UserInfo, not from the
                // voucher; the header column only decides whether it is filled.
                if (TablePH.Columns.Contains("user_name")) dr_master["user_name"] = JalroTra.StartupBase.SysObj.UserInfo.DefaultView[0]["user_name"].ToString().Trim();

                // A blank payment code falls back to SysFunc.GetMaHTTT applied to the M_HTTT
                // option.
                if (TablePH.Columns.Contains("ma_tt")) //mtt 
                    dr_master["ma_tt"] = TablePH.Rows[0]["ma_tt"].ToString().Trim() == string.Empty ? LorlaNor.SysFunc.GetMaHTTT(JalroTra.StartupBase.SysObj.GetOption("M_HTTT").ToString()) : TablePH.Rows[0]["ma_tt"].ToString().Trim();
                if (TablePH.Columns.Contains("ghi_chu0"))
                    dr_master["ghi_chu0"] = TablePH.Columns.Contains("ghi_chu0") ? TablePH.Rows[0]["ghi_chu0"].ToString().Trim() : string.Empty;
            
                if (TablePH.Columns.Contains("gc_thue"))
                    dr_master["gc_thue"] = TablePH.Columns.Contains("gc_thue") ? TablePH.Rows[0]["gc_thue"].ToString().Trim() : string.Empty;
                // For PXF, gc_thue is replaced by the header's ghi_chu, or empty when that column
                // is missing.
                if(CALMEVIA.M_MA_CT.Equals("PXF"))
                    dr_master["gc_thue"] = TablePH.Columns.Contains("ghi_chu") ? TablePH.Rows[0]["ghi_chu"].ToString().Trim() : string.Empty;

                if (TablePH.Columns.Contains("mau_hddt0"))
                {
                    // Outside st 2, 3 and 4 pattern and serial come from the header's mau_hddt0
                    // and so_seri_hddt0; for those st values they come from CALMEVIA.qshdddt split
                    // on '|', which must give exactly two parts. Example: "P|S" gives "P" and "S";
                    // "P" alone gives empty strings.
                    dr_master["mau_hddt"] = !st.Equals(2) && !st.Equals(3) && !st.Equals(4)  //st2,3,4 mo_tho
                    ? TablePH.Rows[0]["mau_hddt0"].ToString().Trim()
                    : CALMEVIA.qshdddt.Split('|').Count() != 2 ? string.Empty :
                    CALMEVIA.qshdddt.Split('|')[0];
                }

                if (TablePH.Columns.Contains("so_seri_hddt0"))
                {
                    dr_master["so_seri_hddt"] = !st.Equals(2) && !st.Equals(3) && !st.Equals(4)  //st2,3,4 mo_tho
                    ? TablePH.Rows[0]["so_seri_hddt0"].ToString().Trim()
                    : CALMEVIA.qshdddt.Split('|').Count() != 2 ? string.Empty :
                    CALMEVIA.qshdddt.Split('|')[1];
                }

                if (TablePH.Columns.Contains("so_ct_hddt0"))
                    dr_master["so_ct_hddt"] = TablePH.Rows[0]["so_ct_hddt0"].ToString().Trim();

                if (TablePH.Columns.Contains("fax")) dr_master["fax"] = TablePH.Rows[0]["fax"].ToString().Trim();
                if (TablePH.Columns.Contains("ma_nt"))
                {
                    // For EInfo.Partner 1, 4 or 5 with a foreign header currency and M_RELEASED_FC
                    // other than "1", amounts were read from base-currency columns, so the
                    // currency code reported is the base M_ma_nt0.
                    if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC!="1")
                        dr_master["ma_nt"] = CALMEVIA.M_ma_nt0;
                    else
                        dr_master["ma_nt"] = TablePH.Rows[0]["ma_nt"].ToString().Trim();
                }
                // A non-zero ty_gia_hd changes which rate wins. With 0, foreign-currency mode uses
                // ty_giaf, otherwise ty_gia, forced to 1 when the base is "VND" and the header
                // currency differs: base VND, header USD, ty_gia 24000, flag "0" gives 1. With
                // ty_gia_hd set, ty_giaf needs foreign-currency mode and a VND base; otherwise the
                // same forcing to 1 applies, and in the remaining cases ty_gia_hd wins, so a VND
                // voucher with ty_gia_hd 23500 gives 23500.
                decimal n_tygia_hd = 0;
                if (TablePH.Columns.Contains("ty_gia_hd"))
                    decimal.TryParse(TablePH.Rows[0]["ty_gia_hd"].ToString().Trim(), out n_tygia_hd);
                if (n_tygia_hd == 0)
                {
                    if (TablePH.Columns.Contains("ty_gia"))
                    {
                        if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                            dr_master["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_giaf"].ToString().Trim());
                        else
                        {
                            dr_master["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_gia"].ToString().Trim());
                            if (CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_ma_nt0 == "VND")
                                dr_master["ty_gia"] = 1;
                        }
                    }
                }
                else
                {
                    if (TablePH.Columns.Contains("ty_gia"))
                    {
                        if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0.Equals("VND") && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")                       
                            dr_master["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_giaf"].ToString().Trim());
                        else
                        {
                            dr_master["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_gia"].ToString().Trim());
                            if (CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_ma_nt0 == "VND")
                                dr_master["ty_gia"] = 1;
                            else
                            {
                                if (TablePH.Columns.Contains("ty_gia_hd"))
                                    dr_master["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_gia_hd"].ToString().Trim());
                            }
                        }   
                    }
                }
                if (TablePH.Columns.Contains("ht_tt0")) dr_master["ht_tt0"] = TablePH.Rows[0]["ht_tt0"].ToString().Trim();
                if (TablePH.Columns.Contains("ht_tt")) dr_master["hinh_thuc_tt"] = TablePH.Rows[0]["ht_tt"].ToString().Trim();

                // t_tt is the payable total and feeds the amount in words; decimal.Parse makes
                // unreadable text throw. For HDA with M_TEMP_SUM_KM "1" and the column present,
                // the kem_km form replaces it.
                dr_master["t_tt"] = 0;
                if (TablePH.Columns.Contains("t_tt"))
                    if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_tt"].ToString().Trim()))
                    {
                        if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                        {
                            if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_tt_kem_km_nt"))                                                             
                                dr_master["t_tt"] = decimal.Parse(TablePH.Rows[0]["t_tt_kem_km_nt"].ToString().Trim());
                            else
                                dr_master["t_tt"] = decimal.Parse(TablePH.Rows[0]["t_tt_nt"].ToString().Trim());
                         }
                        else
                        {
                            if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_tt_kem_km"))                                                           
                                dr_master["t_tt"] = decimal.Parse(TablePH.Rows[0]["t_tt_kem_km"].ToString().Trim());                                
                            else
                                dr_master["t_tt"] = decimal.Parse(TablePH.Rows[0]["t_tt"].ToString().Trim());                           
                        }                         
                    }
                // M_IN_TIEN_HANG "1" reports the amount after discount, t_tien_sau_ck or its
                // kem_km form; otherwise HDR uses tien_hg and the rest t_tien2, each with *_nt
                // forms in foreign-currency mode. HDR reads tien_hg without a Contains check.
                dr_master["t_tien"] = 0;
                if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                {
                    if (TablePH.Columns.Contains("t_tien_sau_ck"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_tien_sau_ck"].ToString().Trim()))
                        {
                            if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim()&& CALMEVIA.M_RELEASED_FC=="1")
                            {
                                if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))                                                               
                                    dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_th_sau_ck_kem_km_nt"].ToString().Trim());
                                else
                                    dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_tien_sau_ck_nt"].ToString().Trim());
                            }
                            else
                            {
                                if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                    dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_th_sau_ck_kem_km"].ToString().Trim());                                   
                                else
                                    dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_tien_sau_ck"].ToString().Trim());
                            }
                        }
                }
                else
                {
                    if (CALMEVIA.M_MA_CT.Equals("HDR"))
                    {
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["tien_hg"].ToString().Trim()))
                            if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["tien_hg_nt"].ToString().Trim());
                            else
                                dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["tien_hg"].ToString().Trim());
                    }
                    else
                    {
                        // The column is checked before its value is read.
                        if (TablePH.Columns.Contains("t_tien2"))
                            if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_tien2"].ToString().Trim()))
                            {
                                if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                {
                                    if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                    {
                                        decimal ck_nt = 0;
                                        if (TablePH.Columns.Contains("t_ck_nt")) ck_nt = decimal.Parse(TablePH.Rows[0]["t_ck_nt"].ToString().Trim());
                                        dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_th_sau_ck_kem_km_nt"].ToString().Trim())+ck_nt;
                                    }
                                    else
                                        dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_tien_nt2"].ToString().Trim());
                                }
                                else
                                {
                                    // For HDA with M_TEMP_SUM_KM "1" the discount is added back to
                                    // the after-discount total: t_th_sau_ck_kem_km 900 plus t_ck
                                    // 100 gives 1000.
                                    if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                    {
                                        decimal ck = 0;
                                        if (TablePH.Columns.Contains("t_ck")) ck = decimal.Parse(TablePH.Rows[0]["t_ck"].ToString().Trim());
                                        dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_th_sau_ck_kem_km"].ToString().Trim())+ck;
                                    }
                                    else//lay totan so chua tru ck
                                    dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_tien2"].ToString().Trim());
                                }
                            }
                    }
                }
                // ISSUE vouchers replace both t_tien and t_tt with the goods total, so the two
                // match. The source follows M_ADD_GIA_PX as in the line loop; t_tien2 text that
                // fails to parse becomes 0.
                if (CALMEVIA.Type_HD.Equals("ISSUE"))//Xuat
                {
                    if (!JalroTra.StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1"))
                    {
                        if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                        {
                            dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_tien_nt"].ToString().Trim());
                            dr_master["t_tt"] = (decimal.Parse(TablePH.Rows[0]["t_tien_nt"].ToString().Trim()));
                        }
                        else
                        {
                            dr_master["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_tien"].ToString().Trim());
                            dr_master["t_tt"] = (decimal.Parse(TablePH.Rows[0]["t_tien"].ToString().Trim()));
                        }
                    }
                    else
                    {
                        if (TablePH.Columns.Contains("t_tien2"))
                        {
                            if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC=="1")
                            {
                                decimal tnt1 = 0;
                                decimal.TryParse(TablePH.Rows[0]["t_tien_nt2"].ToString().Trim(), out tnt1);
                                dr_master["t_tien"] = tnt1;
                                dr_master["t_tt"] = tnt1;
                            }
                            else
                            {
                                decimal tnt2 = 0;
                                decimal.TryParse(TablePH.Rows[0]["t_tien2"].ToString().Trim(), out tnt2);
                                dr_master["t_tien"] = tnt2;
                                dr_master["t_tt"] = tnt2;
                            }
                        }
                    }
                }

                // ky is the month number of ngay_lct, so a voucher dated in March gives 3;
                // ngay_lct is read here without a Contains check and must exist.
                dr_master["ky"] = 0;
                if (!string.IsNullOrEmpty(TablePH.Rows[0]["ngay_lct"].ToString().Trim())) dr_master["ky"] = decimal.Parse(DateTime.Parse(TablePH.Rows[0]["ngay_lct"].ToString().Trim()).Month.ToString());
                // Multi-rate vouchers take the highest line rate from the loop; others use the
                // header's thue_suat. A special tax code below can still replace it with -1, -2 or
                // -3.
                dr_master["thue_suat"] = 0;
                if (CALMEVIA.IsNhieuts(CALMEVIA.M_MA_CT))
                    dr_master["thue_suat"] = thue_lonnhat;
                else
                {
                    if (TablePH.Columns.Contains("thue_suat"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["thue_suat"].ToString().Trim())) dr_master["thue_suat"] = decimal.Parse(TablePH.Rows[0]["thue_suat"].ToString().Trim());
                }
                // Tax total with the usual foreign-currency and HDA kem_km forms; text that fails
                // to parse gives 0.
                dr_master["t_thue"] = 0;
                if (TablePH.Columns.Contains("t_thue"))
                    if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_thue"].ToString().Trim()))
                    {
                        decimal t_thue_hddt = 0;
                        if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                        {
                            if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_thue_kem_km_nt"))
                                decimal.TryParse(TablePH.Rows[0]["t_thue_kem_km_nt"].ToString().Trim(), out t_thue_hddt);
                            else
                                decimal.TryParse(TablePH.Rows[0]["t_thue_nt"].ToString().Trim(), out t_thue_hddt);
                            dr_master["t_thue"] = t_thue_hddt;
                        }
                        else
                        {
                            if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_thue_kem_km"))
                                decimal.TryParse(TablePH.Rows[0]["t_thue_kem_km"].ToString().Trim(), out t_thue_hddt);                            
                            else
                                decimal.TryParse(TablePH.Rows[0]["t_thue"].ToString().Trim(), out t_thue_hddt);
                        }
                        dr_master["t_thue"] = t_thue_hddt;
                    }
                //hien thi thue theo muc cho HDDT MISA
                if (CALMEVIA.M_NHIEU_TS == 1)
                {
                    // These columns exist only when CreateStruct saw M_NHIEU_TS 1; a voucher with
                    // no lines reports t_thuefree -1 and zeros.
                    dr_master["t_thuefree"] = t_thuefree;
                    dr_master["t_thue0"] = t_thue0;
                    dr_master["t_thue5"] = t_thue5;
                    dr_master["t_thue10"] = t_thue10;
                }

                // In foreign-currency mode without a t_ck_nt column the discount total stays 0.
                dr_master["t_ck"] = 0;
                if (TablePH.Columns.Contains("t_ck"))
                    if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_ck"].ToString().Trim()))
                    {
                        decimal n_t_ck = 0;
                        if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[0]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                        {
                            if (TablePH.Columns.Contains("t_ck_nt")) decimal.TryParse(TablePH.Rows[0]["t_ck_nt"].ToString().Trim(), out n_t_ck);
                        }
                        else
                            decimal.TryParse(TablePH.Rows[0]["t_ck"].ToString().Trim(), out n_t_ck);
                        dr_master["t_ck"] = n_t_ck;
                    }
                // loai_hd defaults to 2; HD3 and HD4 give 3. HD7 gives 4 unless both flag columns
                // exist, in which case is_dc_tang "1" gives 2, else is_dc_giam "1" gives 3, else
                // 4; the increase flag wins when both are "1".
                int loai_hd = 2;
                //neu data tach --> loai_hd = 2
                if (CALMEVIA.M_MA_CT.Equals("HD3") || CALMEVIA.M_MA_CT.Equals("HD4")) loai_hd = 3;
                else if (CALMEVIA.M_MA_CT.Equals("HD7"))
                {
                    loai_hd = 4;
                    if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                        if (TablePH.Rows[0]["is_dc_tang"].ToString().Trim() == "1")
                            loai_hd = 2;
                        else if (TablePH.Rows[0]["is_dc_giam"].ToString().Trim() == "1")
                            loai_hd = 3;
                        else loai_hd = 4;
                }

                dr_master["loai_hd"] = loai_hd;

                #region ma_thue
                // Single-rate vouchers take the code from the header, reading a blank code as
                // "KT"; multi-rate vouchers keep the code chosen in the line loop. A matching
                // special code then sets thue_suat to -1, -2 or -3.
                if (TablePH.Columns.Contains("ma_thue") && !CALMEVIA.IsNhieuts(CALMEVIA.M_MA_CT)) ma_thue = string.IsNullOrEmpty(TablePH.Rows[0]["ma_thue"].ToString().Trim()) ? "KT" : TablePH.Rows[0]["ma_thue"].ToString().Trim();

                if (!string.IsNullOrEmpty(ma_thue) && ma_thue.Equals(CALMEVIA.M_KHONG_THUE))
                {
                    dr_master["thue_suat"] = (-1);                   
                    if (FA11Einvoice.EInfo.Partner.Equals(1))//neu la misa
                    {
                        int n_tientuonglai = -1;
                        // For EInfo.Partner 1 the tax total becomes the M_TIEN_0_THUE setting:
                        // empty keeps -1, "5" gives 5, and text that does not parse gives 0
                        // because TryParse resets its out value.
                        if (CALMEVIA.M_TIEN_0_THUE != string.Empty) Int32.TryParse(CALMEVIA.M_TIEN_0_THUE, out n_tientuonglai);
                        dr_master["t_thue"] = n_tientuonglai;
                    }
                }
                if (!string.IsNullOrEmpty(ma_thue) && ma_thue.Equals(CALMEVIA.M_KO_TINH_THUE))
                {
                    dr_master["thue_suat"] = (-2);                   
                    if (FA11Einvoice.EInfo.Partner.Equals(1))//neu la misa
                    {
                        int n_tientuonglai = -1;
                        if (CALMEVIA.M_TIEN_0_THUE != string.Empty) Int32.TryParse(CALMEVIA.M_TIEN_0_THUE, out n_tientuonglai);
                        dr_master["t_thue"] = n_tientuonglai;
                    }
                }
                if (!string.IsNullOrEmpty(ma_thue) && ma_thue.Equals(CALMEVIA.M_THUE_THUHO))
                {
                    dr_master["thue_suat"] = (-3);
                    if (FA11Einvoice.EInfo.Partner.Equals(1))//neu la misa
                    {
                        int n_tientuonglai = -1;
                        if (CALMEVIA.M_TIEN_0_THUE != string.Empty) Int32.TryParse(CALMEVIA.M_TIEN_0_THUE, out n_tientuonglai);
                        dr_master["t_thue"] = n_tientuonglai;
                    }
                }
                #endregion
                // M_READ_FC must be integer text; any non-zero value turns it on, and int.Parse
                // throws on blank text.
                CALMEVIA.M_READ_FC = int.Parse(JalroTra.StartupBase.SysObj.GetOption("M_READ_FC").ToString().Trim()) == 0 ? false : true;
                // Both calls pass the language, the currency rows from CALMEVIA.DsTrans table
                // TableNTInfo, the currency code (VND when blank), t_tt as a double and the
                // M_READ_FC flag to the Read method named in the module string, so t_tt must be
                // set before this point.
                object[] parameters = new object[] { CALMEVIA.M_READ_LAN, CALMEVIA.DsTrans.Tables["TableNTInfo"].Rows, ma_nt.Trim().Equals("") ? "VND" : ma_nt, Convert.ToDouble(dr_master["t_tt"].ToString()), CALMEVIA.M_READ_FC };
                // The second text uses the other language: "V" gives "E", and any other M_READ_LAN
                // gives "V".
                string sLan = CALMEVIA.M_READ_LAN.Equals("V") ? "E" : "V";
                object[] parameters1 = new object[] { sLan, CALMEVIA.DsTrans.Tables["TableNTInfo"].Rows, ma_nt.Trim().Equals("") ? "VND" : ma_nt, Convert.ToDouble(dr_master["t_tt"].ToString()), CALMEVIA.M_READ_FC };
                dr_master["t_tt_in_word"] = CALMEVIA.CallModule("SmLib.dll;SmLib.DocSo;Read", parameters).ToString();
                dr_master["t_tt_in_word2"] = CALMEVIA.CallModule("SmLib.dll;SmLib.DocSo;Read", parameters1).ToString();

                dtMaster.Rows.Add(dr_master);

                // After the row is added, INVOICES vouchers adjust names by loai_kh, addressing
                // the row as Rows[0]. Type "0" shows ten_kh_thue as the name, or "-" when it
                // equals ong_ba. Type "1" with tax code "-" clears the tax code and shows "-" as
                // the name when it equals a non-empty ong_ba. Other types are unchanged.
                if (CALMEVIA.Type_HD.Equals("INVOICES"))
                {
                    string isCompany_vnpt = dtMaster.Rows[0]["loai_kh"].ToString().Trim();
                    switch (isCompany_vnpt)
                    {
                        case "0"://xuat hoa don cho ca nhân tu do
                            {
                                string maSoThue = dtMaster.Rows[0]["ma_so_thue"].ToString().Trim();
                                dtMaster.Rows[0]["ten_kh"] = dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim();
                                if (!dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                                {
                                    if (dtMaster.Rows[0]["ong_ba"].ToString().Trim() == dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim())
                                    {
                                        dtMaster.Rows[0]["ten_kh"] = "-";
                                    }
                                }
                            }
                            break;
                        case "1"://xuat hoa don tu dorsarel ty
                            {
                                string maSoThue = dtMaster.Rows[0]["ma_so_thue"].ToString().Trim();
                                if (maSoThue.Equals("-"))
                                {
                                    if (!dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                                    {
                                        if (dtMaster.Rows[0]["ten_kh"].ToString().Trim() == dtMaster.Rows[0]["ong_ba"].ToString().Trim())
                                        {
                                            dtMaster.Rows[0]["ten_kh"] = "-";
                                            dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                        }
                                        else
                                        { dtMaster.Rows[0]["ma_so_thue"] = string.Empty; }
                                    }
                                    else
                                        dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                #endregion thiết lập thông tin tổng hợp
            }

            // Order matters: DataCustomize adds configured columns and sets pattern, serial and
            // number; the tax step runs when M_MUTI_TAX_HDDT is 1, and int.Parse throws on blank
            // text; EInfo.Partner 5 runs its own step; DataCustomize2 applies the M_CUST_HDDT
            // mappings last before the hook.
            data = DataCustomize(data, dtNhap);
            //HDDT VNPTSAI post multi TT133
            if (int.Parse((JalroTra.StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim())) == 1)
                data = CALMEVIA.PrepareDataTax(data);
            //HDDT MInvoice
            if (FA11Einvoice.EInfo.Partner == 5)
                data = CALMEVIA.PrepareDataMInvoice2(data);
            data = DataCustomize2(data, dtNhap);
            // The hook receives st and M_MA_CT as string entries, alongside CALMEVIA.dsSource0 and
            // data.
            var option = new Dictionary<string,string>();
            option.Add("st",st.ToString());
            option.Add("M_MA_CT",CALMEVIA.M_MA_CT);
            try
            {
                string path = StartupBase.SysObj.M_StartUp_Path;
                string assembyName = "CALMEVIA0";
                string className = "CALMEVIA0";
                string methodName = "CustomizeData";
                object[] parameters = new object[] { CALMEVIA.dsSource0, data,option };
                // Process returns null when CALMEVIA0.dll is missing or the call fails, and data
                // is then kept. A non-null result must be a DataSet; otherwise the cast throws, is
                // caught and logged, and data stays as it was.
                var obj = InvData.Process(path, assembyName, className, methodName, parameters);
                if (obj != null)
                {
                    data = (DataSet)obj;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Calls methodName on a new instance of type assembyName.className from
        /// path\assembyName.dll, matching the overload by the runtime types of the arguments. A
        /// missing file appends a line to assembly_log.txt in path and returns null. Any failure
        /// inside, such as a missing type or method, no public parameterless constructor, or an
        /// exception from the method, also returns null, so null covers both failure and a method
        /// that returned null.
        /// </summary>
        public static object Process(string path, string assembyName, string className, string methodName, object[] parameters)
        {
            object returnObj = null;
            MethodInfo info = null;
            ConstructorInfo constructorInfo = null;
            Type type = null;
            object obj = null;
            Type[] parameterTypes = null;

            try
            {
                if (!File.Exists(path + "\\" + assembyName + ".dll"))
                {
                    using (StreamWriter sw = new StreamWriter(path + @"\assembly_log.txt", true))
                    {
                        sw.WriteLine(DateTime.Now + assembyName + @".dll is not exist.");
                    }
                    return null;
                }
                var assem = Assembly.LoadFrom(path + "\\" + assembyName + ".dll");
                type = assem.GetType(assembyName + "." + className);

                // Declare parameter array
                parameterTypes = new Type[parameters.GetUpperBound(0) + 1];
                int i = 0;
                // Each slot gets its argument's runtime type: (DataSet, DataSet,
                // Dictionary<string,string>) looks for a public CustomizeData overload matching
                // those types. A null argument leaves its slot null, Type.GetMethod rejects a null
                // entry with ArgumentNullException, and the call returns null.
                foreach (object p in parameters)
                {
                    if (p != null)
                    {
                        // Add the parameter's type to the parameter array
                        parameterTypes[i] = p.GetType();
                    }
                    i++;
                }

                info = type.GetMethod(methodName, parameterTypes);
                // GetConstructor(Type.EmptyTypes) finds only a public parameterless constructor;
                // when there is none it returns null, Invoke then fails, and the catch turns that
                // into a null result. A fresh instance is made on every call.
                constructorInfo = type.GetConstructor(Type.EmptyTypes);
                // Create instance of the type
                obj = constructorInfo.Invoke(null);
                returnObj = info.Invoke(obj, parameters);
            }
            catch (Exception)
            {
            }
            finally
            {
                info = null;
                constructorInfo = null;
                obj = null;
                type = null;
                parameterTypes = null;
            }
            return returnObj;
        }


        /// <summary>
        /// Adds the columns named in the ';'-separated M_INV_CUS_PH and M_INV_CUS_CT options to
        /// Master and detail, typed like the same-named source column, then sets Master's pattern,
        /// serial and invoice number. Master row 0 must exist, and each listed name must be a
        /// column of the source table, or the DataType lookup fails on null.
        /// </summary>
        private static DataSet DataCustomize(DataSet data0, DataSet dsFilter)
        {
            string M_INV_CUS_PH = JalroTra.StartupBase.SysObj.GetOption("M_INV_CUS_PH").ToString().Trim();
            string M_INV_CUS_CT = JalroTra.StartupBase.SysObj.GetOption("M_INV_CUS_CT").ToString().Trim();
            string[] lstColMaster = M_INV_CUS_PH.Split(';');
            string[] lstColDetail = M_INV_CUS_CT.Split(';');
            // Splitting an empty string gives one empty entry, so the explicit empty check is what
            // skips the step when the option is unset.
            if (lstColMaster.Count() > 0 && M_INV_CUS_PH != string.Empty)
            {
                if (data0.Tables.Contains("Master"))
                {
                    foreach (string col in lstColMaster)
                    {
                        // A Master column that already exists keeps its value; only newly added
                        // columns get the source value.
                        if (!data0.Tables["Master"].Columns.Contains(col))
                        {
                            var st = dsFilter.Tables[0].Columns[col].DataType;
                            data0.Tables["Master"].Columns.Add(col, st);
                            data0.Tables["Master"].Rows[0][col] = dsFilter.Tables[0].Rows[0][col];
                        }
                    }
                }
            }

            if (lstColDetail.Count() > 0 && M_INV_CUS_CT != string.Empty)
            {
                if (data0.Tables.Contains("detail"))
                {
                    var cnt = data0.Tables["detail"].Rows.Count;
                    foreach (string col in lstColDetail)
                    {
                        // Missing detail columns are added first, but the value copy below runs
                        // for every listed column, so existing detail columns such as ten_vt are
                        // overwritten from the source.
                        if (!data0.Tables["detail"].Columns.Contains(col))
                        {
                            var st = dsFilter.Tables[1].Columns[col].DataType;
                            data0.Tables["detail"].Columns.Add(col, st);
                        }
                    }
                    // Values are matched by row position, not by key: source line i feeds output
                    // row i. Rows appended after the lines (discount, note, extra text) fall past
                    // the source count and get nothing. Example: 3 source lines and a discount row
                    // fill rows 0 to 2 and leave row 3 null in these columns.
                    for (int i = 0; i < cnt; i++)
                    {
                        foreach (string col in lstColDetail)
                        {
                            if (i <= dsFilter.Tables[1].Rows.Count - 1)
                                data0.Tables["detail"].Rows[i][col] = dsFilter.Tables[1].Rows[i][col];
                        }
                    }
                }
            }
            //add mau so seri và so ct vì các data mẫu mới bị lỗi kiểm tra
            if (!data0.Tables["Master"].Columns.Contains("mau_hddt"))
            {
                var st = dsFilter.Tables[0].Columns["mau_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("mau_hddt", st);
            }
            // Master row 0 receives CALMEVIA.pattern and CALMEVIA.serial here, whatever
            // PrepareData wrote from mau_hddt0, so_seri_hddt0 or qshdddt, and so_ct_hddt is taken
            // from the source header's so_ct_hddt column.
            data0.Tables["Master"].Rows[0]["mau_hddt"] = CALMEVIA.pattern;

            if (!data0.Tables["Master"].Columns.Contains("so_seri_hddt"))
            {
                var st = dsFilter.Tables[0].Columns["so_seri_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_seri_hddt", st);
            }
            data0.Tables["Master"].Rows[0]["so_seri_hddt"] = CALMEVIA.serial;

            if (!data0.Tables["Master"].Columns.Contains("so_ct_hddt"))
            {
                var st = dsFilter.Tables[0].Columns["so_ct_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_ct_hddt", st);
            }
            data0.Tables["Master"].Rows[0]["so_ct_hddt"] = dsFilter.Tables[0].Rows[0]["so_ct_hddt"];

            return data0;
        }

        /// <summary>
        /// Applies the M_CUST_HDDT mappings, which copy a source column into an output column,
        /// optionally only for one voucher code. Rows are tagged with a temporary ma_ct column
        /// taken from dsFilter's tables, which must be named tbMain and tbDetail. Each entry is
        /// then applied, and ma_ct is removed again so the output columns are unchanged.
        /// </summary>
        private static DataSet DataCustomize2(DataSet data0, DataSet dsFilter)
        {
            string M_CUST_HDDT = JalroTra.StartupBase.SysObj.GetOption("M_CUST_HDDT").ToString().Trim();

            // An unset option returns the DataSet as it came in, without touching dsFilter.
            if (string.IsNullOrEmpty(M_CUST_HDDT))
                return data0;

            if (!data0.Tables["Master"].Columns.Contains("ma_ct"))
                data0.Tables["Master"].Columns.Add("ma_ct");

            if (!data0.Tables["detail"].Columns.Contains("ma_ct"))
                data0.Tables["detail"].Columns.Add("ma_ct");

            foreach (DataRow dr0 in data0.Tables["Master"].Rows)
            {
                foreach (DataRow drf in dsFilter.Tables["tbMain"].Rows)
                {
                    // Master rows get ma_ct from the first tbMain row with the same stt_rec;
                    // detail rows match key against stt_rec and, with no break, keep the last
                    // match.
                    if (dr0["stt_rec"].ToString().Equals(drf["stt_rec"].ToString()))
                    {
                        dr0["ma_ct"] = drf["ma_ct"];
                        break;
                    }
                }
            }

            foreach (DataRow dr0 in data0.Tables["detail"].Rows)
            {
                foreach (DataRow drf in dsFilter.Tables["tbDetail"].Rows)
                {
                    if (dr0["key"].ToString().Equals(drf["stt_rec"].ToString()))
                    {
                        dr0["ma_ct"] = drf["ma_ct"];
                    }
                }
            }
            data0.AcceptChanges();

            // Each ';'-separated entry reads TYPE=PH?target:source or TYPE=other?target:source,
            // where TYPE is "ALL" or a voucher code compared with ma_ct. Example:
            // "HDA=PH?dien_giai:ghi_chu" writes the header's ghi_chu into Master dien_giai when
            // Master's ma_ct is "HDA" and the value is not empty. An entry missing '=', '?' or ':'
            // throws.
            string[] keys = M_CUST_HDDT.Split(';');
            foreach (string key in keys)
            {
                string strType = key.Split('=')[0];
                bool isPhieu = key.Split('=')[1].Split('?')[0].Equals("PH") ? true : false;
                string keyTarget = key.Split('=')[1].Split('?')[1].Split(':')[0];
                string keySource = key.Split('=')[1].Split('?')[1].Split(':')[1];
                if (isPhieu)
                {
                    // Header entries read tbMain row 0 and write Master row 0; the target must
                    // already be a Master column.
                    string value = dsFilter.Tables["tbMain"].Rows[0][keySource].ToString();
                    if (strType.Equals("ALL"))
                    {
                        if (!string.IsNullOrEmpty(value))
                            data0.Tables["Master"].Rows[0][keyTarget] = value;
                    }
                    else if (strType.Equals(data0.Tables["Master"].Rows[0]["ma_ct"].ToString()))
                    {
                        if (!string.IsNullOrEmpty(value))
                            data0.Tables["Master"].Rows[0][keyTarget] = value;
                    }
                }
                else
                {
                    // Line entries work in two passes. First, source is copied into target inside
                    // dsFilter's own tbDetail, on rows whose ma_ct matches (or all rows for ALL)
                    // and whose source is not empty. Then target is copied from tbDetail to detail
                    // by row position. dtNhap's detail table therefore keeps the new values.
                    foreach (DataRow dr in dsFilter.Tables["tbDetail"].Rows)
                    {
                        // This guard covers only the first pass; the positional copy below reads
                        // and writes keyTarget without checks, so target must be a column of both
                        // tables.
                        if (data0.Tables["detail"].Columns.Contains(keyTarget)
                            && dsFilter.Tables["tbDetail"].Columns.Contains(keyTarget)
                            && dsFilter.Tables["tbDetail"].Columns.Contains(keySource))
                        {
                            string value = dr[keySource].ToString();
                            if (strType.Equals("ALL"))
                            {
                                if (!string.IsNullOrEmpty(value))
                                    dr[keyTarget] = value;
                            }
                            else if (strType.Equals(dr["ma_ct"]))
                            {
                                if (!string.IsNullOrEmpty(value))
                                    dr[keyTarget] = value;
                            }
                        }
                    }
                    dsFilter.Tables["tbDetail"].AcceptChanges();
                    // Rows pair by index as in DataCustomize; rows beyond tbDetail's count keep
                    // their values, and each row within it takes tbDetail's target, even where the
                    // first pass left that value unchanged.
                    for (int i = 0; i < data0.Tables["detail"].Rows.Count; i++)
                    {
                        if (dsFilter.Tables["tbDetail"].Rows.Count > i)
                            data0.Tables["detail"].Rows[i][keyTarget] = dsFilter.Tables["tbDetail"].Rows[i][keyTarget];
                    }
                    data0.Tables["detail"].AcceptChanges();
                }
            }
            // Removing ma_ct restores the column set DataCustomize produced; the final
            // AcceptChanges commits all edits so the rows report as unchanged.
            data0.Tables["Master"].Columns.Remove("ma_ct");
            data0.Tables["detail"].Columns.Remove("ma_ct");

            data0.AcceptChanges();
            return data0;

        }


    }
}
