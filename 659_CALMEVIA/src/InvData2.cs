/*
 * Turns the tagged header rows of an input DataSet, and their detail lines, into a two-table
 * Master/detail DataSet held in static fields. CreateStruct must run first: it builds fresh
 * dtMaster and dtDetail inside data, and the columns it adds depend on st, Type_HD, M_NHIEU_TS and
 * the voucher codes in DsTrans. PrepareData later writes to those columns under the same tests.
 * PrepareData copies the tagged headers into TablePH and their lines into TableCT, adds one detail
 * row per line plus optional extra rows, and then adds one master row per header, reading back
 * per-voucher sums saved in the detail pass. GetThueSuat reads TableCT, so it works only once
 * PrepareData has set it. The result then passes through DataCustomize, an optional
 * PrepareDataTax, DataCustomize2 and a CALMEVIA0 assembly loaded by Process, in that order, and
 * each result is assigned back to data.
 */
using System;
using System.Data;
using System.Collections.Generic;
using JalroTra;
using System.Linq;

namespace CALMEVIA
{
    /// <summary>
    /// All state is static, so a second CreateStruct/PrepareData pair replaces the tables of the
    /// first, and two builds running together would share the same tables.
    /// </summary>
    class InvData2
    {
        /// <summary>
        /// When this is not empty and EInfo.Partner is 4, PrepareData sends it as the invoiceKey
        /// row of TableOption. With the empty default, no such row is added.
        /// </summary>
        public static string msbm = string.Empty;
        /// <summary>
        /// Created by CreateStruct and filled by PrepareData with one row per tagged header, in
        /// TablePH order. PrepareData needs it to be empty before its master loop, because it reads
        /// back dtMaster.Rows[i] as the row it has just added.
        /// </summary>
        public static DataTable dtMaster;
        /// <summary>
        /// Created by CreateStruct. Its key column holds the header's stt_rec, which ties each row
        /// to its Master row. DataCustomize matches detail rows on key and stt_rec0, and
        /// DataCustomize2 matches them on key.
        /// </summary>
        public static DataTable dtDetail;

        /// <summary>
        /// The output DataSet, holding Master and detail, plus option for partner 4. PrepareData
        /// assigns back the results of PrepareDataTax and of the CALMEVIA0 call, so afterwards it
        /// may hold other table objects than dtMaster and dtDetail.
        /// </summary>
        public static DataSet data;
        /// <summary>
        /// Copy of the input header rows whose tag is true. PrepareData sets it and then edits it
        /// in place: the ten_kh columns, and ma_thue for HD4.
        /// </summary>
        public static DataTable TablePH;
        /// <summary>
        /// Input detail lines whose stt_rec matches a row of TablePH. GetThueSuat filters this
        /// table, so PrepareData must have set it before that call.
        /// </summary>
        public static DataTable TableCT;
        /// <summary>
        /// Built only for EInfo.Partner 4, as name/value rows, and added to data under the name
        /// option.
        /// </summary>
        public static DataTable TableOption;
        /// <summary>
        /// Rebuilds the output schema from scratch. st only adds columns: 9 adds ghi_chu_huy, 3 or
        /// 4 add ghi_chu_dc and ngay_hddt0, and 3 also adds an int loai_dc column to detail.
        /// PrepareData must run with the same globals, because it writes columns such as t_thue0 or
        /// so_lenhdd without checking that they exist.
        /// </summary>
        public static void CreateStruct(int st)
        {

            // New table and DataSet objects are made on each call, so earlier rows and any option
            // table are dropped. For partner 4, PrepareData adds a table named option to data, and
            // a second run without this reset would add a duplicate table name. DataCustomize and
            // DataCustomize2 look the tables up by the names Master and detail.
            dtMaster = new DataTable("Master");
            dtDetail = new DataTable("detail");
            data = new DataSet();
            data.Tables.Add(dtMaster);
            data.Tables.Add(dtDetail);
            // Add with only a name makes a string column. The columns that PrepareData fills with
            // numbers are given typeof(decimal), so they hold decimals rather than text.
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
            // These four columns exist only when M_NHIEU_TS is 1 at schema time, and PrepareData
            // fills them under the same test. If the flag changed between the two calls, the
            // writes to t_thuefree and the others would fail on a missing column.
            if (CALMEVIA.M_NHIEU_TS == 1)
            {
                DataColumn column12 = new System.Data.DataColumn("t_thuefree", typeof(decimal));
                // DefaultValue 0 means a new Master row starts with 0 in these columns instead of
                // DBNull.
                column12.DefaultValue = 0;
                DataColumn column13 = new System.Data.DataColumn("t_thue0", typeof(decimal));
                column13.DefaultValue = 0;
                DataColumn column14 = new System.Data.DataColumn("t_thue5", typeof(decimal));
                column14.DefaultValue = 0;
                DataColumn column15 = new System.Data.DataColumn("t_thue10", typeof(decimal));
                column15.DefaultValue = 0;
                dtMaster.Columns.Add(column12);
                dtMaster.Columns.Add(column13);
                dtMaster.Columns.Add(column14);
                dtMaster.Columns.Add(column15);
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
            dtMaster.Columns.Add("gc_dc_hddt");
            dtMaster.Columns.Add("ty_gia", typeof(decimal));
            // int.Equals compares by value, so st.Equals(9) behaves the same as st == 9.
            if (st.Equals(9))
                dtMaster.Columns.Add("ghi_chu_huy");
            if (st.Equals(4) || st.Equals(3))
            {
                dtMaster.Columns.Add("ghi_chu_dc");
                dtMaster.Columns.Add("ngay_hddt0");
            }
            // PrepareData writes these columns when Type_HD is ISSUE, so Type_HD must not change
            // between CreateStruct and PrepareData.
            if (CALMEVIA.Type_HD.Equals("ISSUE"))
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

            dtDetail.Columns.Add("key");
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
            // thue_suati is added once if any row of DsTrans.Tables[0] has a ma_ct for which
            // IsNhieuts returns true. The break stops a second Add, which would throw
            // DuplicateNameException when two rows pass. PrepareData writes thue_suati for such
            // vouchers, so their ma_ct must appear in DsTrans.
            foreach (DataRow row2 in CALMEVIA.DsTrans.Tables[0].Rows)
            {
                if (CALMEVIA.IsNhieuts(row2["ma_ct"].ToString().Trim()))
                {
                    dtDetail.Columns.Add("thue_suati", typeof(decimal));
                    break;
                }
            }
            if (st.Equals(3))
                dtDetail.Columns.Add("loai_dc", typeof(int));

        }
        /// <summary>
        /// Returns the largest thue_suati among the TableCT lines of header row dr. Lines whose
        /// trimmed ma_thue_i equals M_KHONG_THUE, M_KO_TINH_THUE or M_THUE_THUHO count as -1, -2 or
        /// -3 instead. Example: lines with 5, 10 and one coded M_KHONG_THUE give 5, 10 and -1, so
        /// the result is 10; if every line is coded M_KHONG_THUE, the result is -1. CopyToDataTable
        /// throws when no line matches, so the voucher needs at least one line in TableCT.
        /// </summary>
        public static decimal GetThueSuat(DataRow dr)
        {
            // Starting at -3 means a line must give more than -3 to replace it. Lines coded
            // M_THUE_THUHO, or lines with values at or below -3, leave the result at -3.
            decimal num = (decimal)(-3);
            DataTable table = TableCT.AsEnumerable().Where(x => x.Field<string>("stt_rec") == (dr["stt_rec"].ToString())).CopyToDataTable();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                decimal finalValue = new decimal(0);
                string item = table.Rows[i]["ma_thue_i"].ToString().Trim();
                string val = table.Rows[i]["thue_suati"].ToString().Trim();
                // The three checks run in order and each can overwrite val, so if two of the M_
                // codes are equal, the later mapping wins.
                if (!string.IsNullOrEmpty(item) && (item == CALMEVIA.M_KHONG_THUE.Trim()))
                {
                    val = ((int)-1).ToString();
                }
                if (!string.IsNullOrEmpty(item) && (item == CALMEVIA.M_KO_TINH_THUE.Trim()))
                {
                    val = ((int)-2).ToString();
                }
                if (!string.IsNullOrEmpty(item) && (item == CALMEVIA.M_THUE_THUHO.Trim()))
                {
                    val = ((int)-3).ToString();
                }
                // TryParse sets finalValue to 0 when val is empty or not a number, so such a line
                // counts as 0 and beats the -3 start.
                decimal.TryParse(val, out finalValue);
                if (finalValue > num)
                {
                    num = finalValue;
                }
            }
            return num;
        }


        /// <summary>
        /// Requires CreateStruct to have run. ds.Tables[0] holds header rows with a bool tag
        /// column, and ds.Tables[1] holds their lines, joined by stt_rec. The work is two passes
        /// over TablePH: the first builds detail rows and per-voucher tax sums keyed by stt_rec,
        /// and the second builds master rows and reads those sums back. CopyToDataTable throws when
        /// no header is tagged or no line matches a tagged header.
        /// </summary>
        public static void PrepareData(DataSet ds, int st)
        {
            // Reassigned for each master row and read when t_tt_in_word and t_tt_in_word2 are
            // built for that row. An empty ma_nt is passed on as VND.
            string ma_nt = "";
            // The code chosen for the current voucher. The detail pass stores it in
            // ma_thue_theo_ct, and the master pass compares it with M_KHONG_THUE, M_KO_TINH_THUE
            // and M_THUE_THUHO.
            string ma_thuetong = string.Empty;
            // These running values are declared once, outside the voucher loop, and are reset for
            // each voucher. The tax code and the 0/5/10 tax sums are kept per voucher, so each
            // master row gets its own totals.
            decimal thue_suati_tong = new decimal(0);
            decimal ma_thue_tong = new decimal(0);
            // Stays -1 unless a line of the voucher has one of the three special ma_thue_i codes;
            // it then holds -1, -2 or -3 for the last such line. Example: lines coded 05,
            // M_THUE_THUHO and 10 leave -3, while lines coded 05 and 10 only leave -1.
            decimal toi_thieu = new decimal(-1);
            decimal t_thue02 = new decimal(0);
            decimal t_thue52 = new decimal(0);
            decimal t_thue102 = new decimal(0);
            // Both dictionaries are keyed by trimmed stt_rec. The array is always { toi_thieu,
            // t_thue02, t_thue52, t_thue102 } in that order, and the master pass unpacks it by
            // index. If stt_rec repeats in TablePH, the last voucher with that key wins.
            Dictionary<string, decimal[]> thue_theo_ct = new Dictionary<string, decimal[]>();
            Dictionary<string, string> ma_thue_theo_ct = new Dictionary<string, string>();
            // Holds copies of TablePH and TableCT taken after the name edits below. DataCustomize,
            // DataCustomize2 and the M_ADD_PO_HDDT lookup read these copies, not the live tables.
            DataSet dsFilter = new DataSet();
            // Field<bool> throws on DBNull, so tag must be a non-null boolean in every input row.
            TablePH = ds.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag"))
                .CopyToDataTable();
            // Matches on untrimmed stt_rec text and tests every header for every line, so the cost
            // grows with lines times headers. The detail pass later compares trimmed values.
            TableCT = ds.Tables[1].Rows.Cast<DataRow>().Where(a => TablePH.Rows.Cast<DataRow>().Any(b => a["stt_rec"].ToString() == b["stt_rec"].ToString())).
                CopyToDataTable();
            // The test uses the global M_MA_CT rather than each row's ma_ct, so when that code is
            // PXV or PXE, every tagged row gets "-" in ten_kh and ten_kh2. AcceptChanges commits
            // the edits before the copy into dsFilter.
            if (CALMEVIA.Type_HD.Equals("ISSUE")) // nếu in phiếu xuất thì ko ghi tên khách hàng
            {
                if ((CALMEVIA.M_MA_CT.Equals("PXV") || CALMEVIA.M_MA_CT.Equals("PXE")))
                {
                    for (int i = 0; i < TablePH.Rows.Count; ++i)
                    {
                        if (TablePH.Columns.Contains("ten_kh")) TablePH.Rows[i]["ten_kh"] = "-";
                        if (TablePH.Columns.Contains("ten_kh2")) TablePH.Rows[i]["ten_kh2"] = "-";
                    }
                    TablePH.AcceptChanges();
                }
            }
            // For each row whose ma_ct is in lstCertain, every row with the same ma_ct takes
            // ten_kh from ten_kh_hddt, when both columns exist. Example: two HDA rows and one row
            // with a code outside the list give the two HDA rows the new value, written twice with
            // the same result, and leave the third row alone.
            if (CALMEVIA.Type_HD.Equals("INVOICES"))
            {
                string[] lstCertain = {"HDA", "HD1", "HDS", "HD3", "HD8", "HD4", "HDR", "PXF"};
                foreach(DataRow dr1 in TablePH.Rows)
                {
                    string ma_ct_tmp = dr1["ma_ct"].ToString();
                    if (lstCertain.Any(x => x == ma_ct_tmp))
                    {
                        for (int i = 0; i < TablePH.Rows.Count; ++i)
                        {
                            if (TablePH.Columns.Contains("ten_kh") && TablePH.Rows[i]["ma_ct"].ToString().Equals(ma_ct_tmp))
                                if (TablePH.Columns.Contains("ten_kh_hddt"))
                                    TablePH.Rows[i]["ten_kh"] = TablePH.Rows[i]["ten_kh_hddt"];
                        }
                        TablePH.AcceptChanges();
                    }
                }
            }

            dsFilter.Tables.Clear();
            // Copy takes a snapshot, so later edits to TablePH are not seen through dsFilter. One
            // such edit is the ma_thue written for HD4 in the detail pass.
            dsFilter.Tables.Add(TablePH.Copy());
            dsFilter.Tables.Add(TableCT.Copy());
            // The "option" table is added only for partner 4. invoiceKey is sent only when msbm is
            // not empty. The voucher book comes from the ma_qs of the first tagged row, so every
            // selected voucher is treated as coming from that book.
            if (FA11Einvoice.EInfo.Partner == 4)
            {
                // A table named option is added to the DataSet that CreateStruct made. Adding it
                // twice to the same DataSet throws, so PrepareData needs a fresh CreateStruct
                // before each run for this partner.
                TableOption = new DataTable("option");
                TableOption.Columns.Add("name");
                TableOption.Columns.Add("value");
                if (msbm != string.Empty)
                {
                    TableOption.Rows.Add("invoiceKey", msbm);
                }
                // This also overwrites the global CALMEVIA.M_MA_QS, so anything reading it
                // afterwards sees the first tagged row's ma_qs.
                CALMEVIA.M_MA_QS = TablePH.Rows[0]["ma_qs"].ToString().Trim();
                TableOption.Rows.Add("voucherBook", FA11Einvoice.FInvoice.GetQs(CALMEVIA.M_MA_QS));
                data.Tables.Add(TableOption);
            }

            // The detail pass. For each tagged header, it scans all of TableCT and keeps the lines
            // whose trimmed stt_rec equals the header's, so the cost is headers times lines.
            int I = TableCT.Rows.Count;
            if (I > 0)
                foreach (DataRow drPH in TablePH.Rows)
                {
                    string ma_ct = drPH["ma_ct"].ToString().Trim();
                    string stt_rec_hd = drPH["stt_rec"].ToString().Trim();
                    thue_suati_tong = new decimal(0);
                    ma_thuetong = string.Empty;
                    toi_thieu = new decimal(-1);
                    t_thue02 = new decimal(0);
                    t_thue52 = new decimal(0);
                    t_thue102 = new decimal(0);
                    for (int j = 0; j < I; ++j)
                    {
                        if (!TableCT.Rows[j]["stt_rec"].ToString().Trim().Equals(stt_rec_hd)) continue;
                        // When IsNhieuts is true, only lines whose thue_suati is at least the
                        // highest value seen so far update thue_suati_tong and may change
                        // ma_thuetong; decimal.Parse throws on an empty thue_suati. Example: lines
                        // (0, 00), (5, 05), (10, 10) in that order move ma_thuetong to 00, then 05
                        // (5 > 0, with 00 parsed as 0), then 10. In reverse order, the first line
                        // sets 10 and the two later lines are skipped, so the result is again 10.
                        if (CALMEVIA.IsNhieuts(ma_ct) && decimal.Parse(TableCT.Rows[j]["thue_suati"].ToString().Trim()) >= thue_suati_tong)
                        {
                            thue_suati_tong = decimal.Parse(TableCT.Rows[j]["thue_suati"].ToString().Trim());
                            // An empty ma_thue_i gives KT only while no code has been chosen for
                            // the voucher.
                            if (string.IsNullOrEmpty(TableCT.Rows[j]["ma_thue_i"].ToString().Trim()) && string.IsNullOrEmpty(ma_thuetong)) ma_thuetong = "KT";
                            else
                            {
                                // 00 replaces the current code only when that code does not parse
                                // to a number above 0. So 00 takes the place of an empty code or
                                // KT, but never of 05 or 10.
                                if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim() == "00")
                                {
                                    decimal ma_thuet = new decimal(0);
                                    decimal.TryParse(ma_thuetong, out ma_thuet);
                                    if (ma_thuet > 0) { }
                                    else ma_thuetong = TableCT.Rows[j]["ma_thue_i"].ToString().Trim();
                                }
                                else
                                {
                                    // A code that is not a number, such as a special code, parses
                                    // as 0. Against an empty ma_thuetong, which also parses as 0,
                                    // the equal-and-not-00 test takes it. Against 05 it is not
                                    // taken, because 0 is not above 0.
                                    decimal ma_thuei = new decimal(0);
                                    decimal.TryParse(TableCT.Rows[j]["ma_thue_i"].ToString().Trim(), out ma_thuei);
                                    decimal ma_thuet = new decimal(0);
                                    decimal.TryParse(ma_thuetong, out ma_thuet);
                                    if (ma_thuei == ma_thuet && ma_thuetong != "00")
                                        ma_thuetong = TableCT.Rows[j]["ma_thue_i"].ToString().Trim();
                                    else
                                    {
                                        if (ma_thuei > 0 && ma_thuei >= ma_thuet)
                                            ma_thuetong = TableCT.Rows[j]["ma_thue_i"].ToString().Trim();
                                    }
                                }
                                    
                            }
                            ma_thue_tong = decimal.Parse(TableCT.Rows[j]["thue"].ToString().Trim());
                            // Writes into drPH, since IndexOf finds drPH itself, so TablePH must
                            // have a ma_thue column. The last qualifying line's ma_thue_i wins,
                            // and dsFilter keeps the older value.
                            if(ma_ct.Equals("HD4"))
                                TablePH.Rows[TablePH.Rows.IndexOf(drPH)]["ma_thue"] = TableCT.Rows[j]["ma_thue_i"];
                        }
                        // Each kept line becomes one detail row. Values come from TableCT, and
                        // numbers are parsed from their trimmed text.
                        DataRow dr = dtDetail.NewRow();
                        if (TableCT.Columns.Contains("ma_vt"))
                            if (!string.IsNullOrEmpty(TableCT.Rows[j]["ma_vt"].ToString().Trim()))
                                dr["ma_vt"] = TableCT.Rows[j]["ma_vt"].ToString().Trim();
                        // thue_suati exists in dtDetail only if CreateStruct saw an IsNhieuts code
                        // in DsTrans. The same three codes map to -1, -2 and -3 as in GetThueSuat,
                        // but here the M_ constants are compared untrimmed. Other values are
                        // stored as text and converted by the decimal column.
                        if (CALMEVIA.IsNhieuts(ma_ct))
                            if (TableCT.Columns.Contains("thue_suati"))
                                if (!string.IsNullOrEmpty(TableCT.Rows[j]["thue_suati"].ToString().Trim()))
                                {
                                    if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_KHONG_THUE)) dr["thue_suati"] = -1;
                                    else if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_KO_TINH_THUE)) dr["thue_suati"] = -2;
                                    else if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_THUE_THUHO)) dr["thue_suati"] = -3;
                                    else dr["thue_suati"] = TableCT.Rows[j]["thue_suati"].ToString().Trim();
                                }
                        // Here and below, the _nt columns are read when the header's ma_nt differs
                        // from M_ma_nt0 and M_RELEASED_FC is "1"; otherwise the plain columns are
                        // read. The else belongs to the inner if, so an empty thue leaves the
                        // row's thue as DBNull.
                        if (TableCT.Columns.Contains("thue"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[j]["thue"].ToString().Trim()))
                                if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                    dr["thue"] = TableCT.Rows[j]["thue_nt"].ToString().Trim();
                                else
                                    dr["thue"] = TableCT.Rows[j]["thue"].ToString().Trim();
                            // Lines with the three special codes set toi_thieu. Lines coded 00, 05
                            // or 10 add their plain thue to t_thue02, t_thue52 or t_thue102.
                            // Example: 05 with 50, 05 with 30 and 10 with 100 give t_thue52 80 and
                            // t_thue102 100. Lines with these codes need a numeric thue, because
                            // decimal.Parse reads it outside the emptiness test above.
                            if (TableCT.Columns.Contains("ma_thue_i"))
                            {
                                if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_KHONG_THUE))
                                {
                                    toi_thieu = new decimal(-1);
                                }
                                else if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_KO_TINH_THUE))
                                {
                                    toi_thieu = new decimal(-2);
                                }
                                else if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim().Equals(CALMEVIA.M_THUE_THUHO))
                                {
                                    toi_thieu = new decimal(-3);
                                }
                                else if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim().Equals("00"))
                                    t_thue02 += decimal.Parse(TableCT.Rows[j]["thue"].ToString().Trim());
                                else if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim().Equals("05"))
                                    t_thue52 += decimal.Parse(TableCT.Rows[j]["thue"].ToString().Trim());
                                else if (TableCT.Rows[j]["ma_thue_i"].ToString().Trim().Equals("10"))
                                    t_thue102 += decimal.Parse(TableCT.Rows[j]["thue"].ToString().Trim());
                            }
                                
                        }

                        // HD1, HD4 and HDS take ten_vt from dien_giaii, so their line tables must
                        // have that column.
                        if (ma_ct.Equals("HD1") || ma_ct.Equals("HD4") || ma_ct.Equals("HDS"))
                            dr["ten_vt"] = TableCT.Rows[j]["dien_giaii"].ToString().Trim();
                        else
                            dr["ten_vt"] = TableCT.Rows[j]["ten_vt"].ToString().Trim();
                        // Lines of any code other than HD4. Each amount starts at 0 and is
                        // replaced only when its source text is not empty; decimal.Parse throws on
                        // non-numeric text.
                        if (!ma_ct.Equals("HD4"))
                        {
                            dr["dvt"] = TableCT.Rows[j]["dvt"].ToString().Trim();
                            dr["key"] = TableCT.Rows[j]["stt_rec"].ToString().Trim();
                            dr["stt_rec0"] = TableCT.Rows[j]["stt_rec0"].ToString().Trim();
                            dr["so_luong"] = 0;
                            if (!string.IsNullOrEmpty(TableCT.Rows[j]["so_luong"].ToString().Trim()))
                                dr["so_luong"] = decimal.Parse(TableCT.Rows[j]["so_luong"].ToString().Trim());
                            dr["gia"] = 0;
                            // Whether gia2 exists as a column decides the source, not its value.
                            // If gia2 exists but is empty, gia stays 0 even when gia holds a
                            // number. tien follows the same rule with tien2.
                            if (TableCT.Columns.Contains("gia2"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[j]["gia2"].ToString().Trim()))
                                {
                                    if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                        dr["gia"] = decimal.Parse(TableCT.Rows[j]["gia_nt2"].ToString().Trim());
                                    else
                                        dr["gia"] = decimal.Parse(TableCT.Rows[j]["gia2"].ToString().Trim());
                                }

                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[j]["gia"].ToString().Trim()))
                                {
                                    if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                        dr["gia"] = decimal.Parse(TableCT.Rows[j]["gia_nt"].ToString().Trim());
                                    else
                                        dr["gia"] = decimal.Parse(TableCT.Rows[j]["gia"].ToString().Trim());
                                }
                            }
                            dr["tien"] = 0;
                            if (TableCT.Columns.Contains("tien2"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[j]["tien2"].ToString().Trim()))
                                {
                                    if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                        dr["tien"] = decimal.Parse(TableCT.Rows[j]["tien_nt2"].ToString().Trim());
                                    else
                                        dr["tien"] = decimal.Parse(TableCT.Rows[j]["tien2"].ToString().Trim());
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[j]["tien"].ToString().Trim()))
                                {
                                    if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                        dr["tien"] = decimal.Parse(TableCT.Rows[j]["tien_nt"].ToString().Trim());
                                    else
                                        dr["tien"] = decimal.Parse(TableCT.Rows[j]["tien"].ToString().Trim());
                                }
                            }
                            // For ISSUE, gia and tien are read again and replace the values above.
                            // With M_ADD_GIA_PX not "1" they come from gia and tien (or gia_nt and
                            // tien_nt); with it "1" they come from gia2 and tien2 (or their _nt2
                            // forms). The emptiness test looks at the plain column even when the
                            // _nt column is read.
                            if (CALMEVIA.Type_HD.Equals("ISSUE"))
                            {
                                if (!StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1"))
                                {
                                    if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[j]["gia"].ToString().Trim()))
                                            dr["gia"] = decimal.Parse(TableCT.Rows[j]["gia_nt"].ToString().Trim());
                                        if (!string.IsNullOrEmpty(TableCT.Rows[j]["tien"].ToString().Trim()))
                                            dr["tien"] = decimal.Parse(TableCT.Rows[j]["tien_nt"].ToString().Trim());
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[j]["gia"].ToString().Trim()))
                                            dr["gia"] = decimal.Parse(TableCT.Rows[j]["gia"].ToString().Trim());
                                        if (!string.IsNullOrEmpty(TableCT.Rows[j]["tien"].ToString().Trim()))
                                            dr["tien"] = decimal.Parse(TableCT.Rows[j]["tien"].ToString().Trim());
                                    }
                                }
                                else
                                {
                                    if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[j]["gia2"].ToString().Trim()))
                                            dr["gia"] = decimal.Parse(TableCT.Rows[j]["gia_nt2"].ToString().Trim());
                                        if (!string.IsNullOrEmpty(TableCT.Rows[j]["tien2"].ToString().Trim()))
                                            dr["tien"] = decimal.Parse(TableCT.Rows[j]["tien_nt2"].ToString().Trim());
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[j]["gia2"].ToString().Trim()))
                                            dr["gia"] = decimal.Parse(TableCT.Rows[j]["gia2"].ToString().Trim());
                                        if (!string.IsNullOrEmpty(TableCT.Rows[j]["tien2"].ToString().Trim()))
                                            dr["tien"] = decimal.Parse(TableCT.Rows[j]["tien2"].ToString().Trim());
                                    }
                                }
                            }
                            dr["tl_ck"] = 0;
                            if (TableCT.Columns.Contains("tl_ck"))
                                if (!string.IsNullOrEmpty(TableCT.Rows[j]["tl_ck"].ToString().Trim()))
                                    dr["tl_ck"] = decimal.Parse(TableCT.Rows[j]["tl_ck"].ToString().Trim());
                            // ck uses TryParse, so non-numeric text gives 0 instead of throwing.
                            // When the _nt columns are chosen and ck_nt is missing, ck stays 0.
                            dr["ck"] = 0;
                            if (TableCT.Columns.Contains("ck"))
                                if (!string.IsNullOrEmpty(TableCT.Rows[j]["ck"].ToString().Trim()))
                                {
                                    decimal ck = new decimal(0);
                                    if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                    {
                                        if (TableCT.Columns.Contains("ck_nt"))
                                            decimal.TryParse(TableCT.Rows[j]["ck_nt"].ToString().Trim(), out ck);
                                    }
                                    else decimal.TryParse(TableCT.Rows[j]["ck"].ToString().Trim(), out ck);
                                    dr["ck"] = ck;
                                }
                            dr["km_ck"] = 0;
                            if (TableCT.Columns.Contains("km_ck"))
                                if (!string.IsNullOrEmpty(TableCT.Rows[j]["km_ck"].ToString().Trim()))
                                    dr["km_ck"] = decimal.Parse(TableCT.Rows[j]["km_ck"].ToString().Trim());
                        }
                        else //hàng hóa phu­¯ tránh lỗi khi HD sinh ra tự thêm hàng hóa
                        {
                            dr["dvt"] = TableCT.Rows[j]["dvt"].ToString().Trim();
                            dr["key"] = TableCT.Rows[j]["stt_rec"].ToString().Trim();
                            dr["stt_rec0"] = TableCT.Rows[j]["stt_rec0"].ToString().Trim();
                            decimal so_luong = new decimal(0);
                            decimal.TryParse(TableCT.Rows[j]["so_luong"].ToString().Trim(), out so_luong);
                            dr["so_luong"] = so_luong;

                            decimal gia = new decimal(0);
                            if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                decimal.TryParse(TableCT.Rows[j]["gia_nt2"].ToString().Trim(), out gia);
                            else
                                decimal.TryParse(TableCT.Rows[j]["gia2"].ToString().Trim(), out gia);
                            dr["gia"] = gia;

                            if (!string.IsNullOrEmpty(TableCT.Rows[j]["tien2"].ToString().Trim()))
                            {

                                decimal tien = new decimal(0);
                                if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                    decimal.TryParse(TableCT.Rows[j]["tien_nt2"].ToString().Trim(), out tien);
                                else
                                    decimal.TryParse(TableCT.Rows[j]["tien2"].ToString().Trim(), out tien);
                                dr["tien"] = tien;
                            }
                            else dr["tien"] = 0;
                            dr["km_ck"] = 0;
                            if (TableCT.Columns.Contains("km_ck"))
                                if (!string.IsNullOrEmpty(TableCT.Rows[j]["km_ck"].ToString().Trim()))
                                    dr["km_ck"] = decimal.Parse(TableCT.Rows[j]["km_ck"].ToString().Trim());
                        }
                        dtDetail.Rows.Add(dr);
                    }
                    // Stored after the line scan, so a voucher with no matching lines still gets {
                    // -1, 0, 0, 0 } and an empty code.
                    thue_theo_ct[stt_rec_hd] = new decimal[] { toi_thieu, t_thue02, t_thue52, t_thue102 };
                    ma_thue_theo_ct[stt_rec_hd] = ma_thuetong;
                    // Adds one extra row with the fixed ten_vt text when the partner is not 2,
                    // M_THEM_CK_HDDT is "1", and t_ck or t_ck_nt is non-zero. itr comes from t_ck
                    // by decimal.Parse. With M_TEMP_SUM_KM "1" and the global M_MA_CT equal to
                    // HDA, TryParse of the kem_km columns replaces both values, giving 0 on bad
                    // text. Example: t_ck 0 and t_ck_nt 12.5, with the _nt columns chosen, give
                    // tien and ck of 12.5.
                    if (FA11Einvoice.EInfo.Partner != 2)
                        if (TablePH.Columns.Contains("t_ck"))
                            if (!string.IsNullOrEmpty(drPH["t_ck"].ToString().Trim()))
                            {
                                decimal itr = decimal.Parse(drPH["t_ck"].ToString().Trim());
                                decimal itrn2 = new decimal(0);
                                if (TablePH.Columns.Contains("t_ck_nt"))
                                {
                                    if (!string.IsNullOrEmpty(drPH["t_ck_nt"].ToString().Trim()))
                                        decimal.TryParse(drPH["t_ck_nt"].ToString().Trim(), out itrn2);
                                }
                                if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_ck_kem_km"))
                                    decimal.TryParse(drPH["t_ck_kem_km"].ToString().Trim(), out itr);
                                if (CALMEVIA.M_TEMP_SUM_KM == "1" && CALMEVIA.M_MA_CT.Equals("HDA") && TablePH.Columns.Contains("t_ck_kem_km_nt"))
                                    decimal.TryParse(drPH["t_ck_kem_km_nt"].ToString().Trim(), out itrn2);
                                if (CALMEVIA.M_THEM_CK_HDDT == "1")
                                {
                                    if (itr != 0 || itrn2 != 0)
                                    {
                                        DataRow dr = dtDetail.NewRow();
                                        dr["ten_vt"] = "Chiết khấu";
                                        dr["key"] = drPH["stt_rec"].ToString().Trim();
                                        if (CALMEVIA.M_ma_nt0 != drPH["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                        {
                                            dr["tien"] = itrn2;
                                            dr["ck"] = itrn2;
                                        }
                                        else
                                        {
                                            dr["tien"] = itr;
                                            dr["ck"] = itr;
                                        }
                                        dtDetail.Rows.Add(dr);
                                    }
                                }
                            }
                    // For partner 4, a header with xu_ly_hddt "1" and a non-empty gc_dc_hddt gets
                    // a note row numbered after its last line. Max compares the stt_rec0 values as
                    // strings, which orders equal-width numbers correctly: 0003 gives 3, then 4,
                    // then 0004. A non-numeric maximum gives 0001. The Max needs at least one line
                    // for this header.
                    if (FA11Einvoice.EInfo.Partner == 4)
                    {
                        if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                        {
                            if (drPH["xu_ly_hddt"].ToString().Trim().Equals("1") && !string.IsNullOrEmpty(drPH["gc_dc_hddt"].ToString().Trim()))
                            {
                                string stt_rec0 = TableCT.Select().Where(x => x["stt_rec"].ToString().Trim().Equals(drPH["stt_rec"].ToString().Trim())).Max(x => x["stt_rec0"]).ToString().Trim();
                                int so = 0;
                                int.TryParse(stt_rec0, out so);
                                so++;
                                stt_rec0 = so.ToString().PadLeft(4, '0');
                                DataRow dr = dtDetail.NewRow();
                                dr["stt_rec0"] = stt_rec0;
                                dr["ten_vt"] = drPH["gc_dc_hddt"].ToString();
                                dr["key"] = drPH["stt_rec"].ToString().Trim();
                                dtDetail.Rows.Add(dr);
                            }
                        }
                    }
                    // M_ADD_PO_HDDT holds entries separated by ';', each written as name=PH:column
                    // or name=other:column, and every entry needs both '=' and ':' for the
                    // indexing to succeed. For PH, the column is read from this header's copy in
                    // dsFilter. For other entries, the maximum of that column over this header's
                    // lines is fetched through SQL. Either way, a non-empty value becomes an extra
                    // detail row with that ten_vt.
                    string add_po_hddt = StartupBase.SysObj.GetOption("M_ADD_PO_HDDT").ToString().Trim();
                    if (!string.IsNullOrEmpty(add_po_hddt))
                    {
                        string[] lstSplit1 = add_po_hddt.Split(';');
                        foreach (string s in lstSplit1)
                        {
                            string agr = s.Split('=')[0];
                            string sourceTable = s.Split('=')[1].Split(':')[0];
                            bool isPH = sourceTable.Equals("PH");
                            string source = s.Split('=')[1].Split(':')[1]; // các trường tự do
                            if (isPH)
                            {
                                string ten_vt_ph = string.Empty;
                                foreach (DataRow dr in dsFilter.Tables[0].Rows)
                                {
                                    if (drPH["stt_rec"].ToString().Trim().Equals(dr["stt_rec"].ToString().Trim()))
                                    {
                                        // The first header copy with the same trimmed stt_rec
                                        // supplies the value, so the source column must exist in
                                        // TablePH's copy.
                                        ten_vt_ph = dr[source].ToString();
                                        break;
                                    }
                                }
                                DataRow dr3 = dtDetail.NewRow();
                                dr3["ten_vt"] = ten_vt_ph;
                                dr3["key"] = drPH["stt_rec"].ToString().Trim();
                                if (!string.IsNullOrEmpty(ten_vt_ph))
                                    dtDetail.Rows.Add(dr3);
                            }
                            else
                            {
                                // SELECT INTO with WHERE 1 = 0 creates an empty temp table with
                                // the column type of ph81's dien_giai. Each line value is inserted
                                // through a numbered parameter (@p0, @p1, ...), then MAX picks one
                                // value and the table is dropped. Example: values PO1, PO3 and PO2
                                // give PO3 under the server's collation. With no inserts, MAX
                                // returns NULL, which reads as an empty string and adds no row.
                                string sql = "SELECT dien_giai INTO #TmpMax FROM ph81 WHERE 1 = 0;";
                                List<string> sqlValues = new List<string>();
                                // Cloning keeps TableCT's schema for the rows copied in, and
                                // Field<string> needs stt_rec to be a string column.
                                DataTable dt = dsFilter.Tables[1].Clone();
                                dsFilter.Tables[1].AsEnumerable().Where(x => x.Field<string>("stt_rec") == drPH["stt_rec"].ToString().Trim())
                                    .CopyToDataTable(dt, LoadOption.PreserveChanges);
                                foreach (DataRow dr in dt.Rows)
                                {
                                    if (dsFilter.Tables[1].Columns.Contains(source))
                                    {
                                        sql += string.Format("INSERT INTO #TmpMax VALUES(@p{0});", sqlValues.Count);
                                        sqlValues.Add(dr[source].ToString());
                                    }
                                }
                                sql += "SELECT MAX(dien_giai) FROM #TmpMax;"+
                                    "DROP TABLE #TmpMax";
                                // A connection is opened for each header and each such entry, so
                                // the number of round trips grows with both.
                                string conString = StartupBase.SysObj.DEFAULT_CONNECTION_STRING;
                                System.Data.SqlClient.SqlConnection _sqlCon = new System.Data.SqlClient.SqlConnection(conString);
                                System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(sql);
                                for (int k = 0; k < sqlValues.Count; k++)
                                    command.Parameters.AddWithValue("@p" + k, sqlValues[k]);
                                _sqlCon.Open();
                                command.Connection = _sqlCon;
                                System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(command);
                                DataSet dst = new DataSet();
                                // Only the final SELECT returns a result set, so dst.Tables[0]
                                // holds the MAX value.
                                da.Fill(dst);
                                _sqlCon.Close();
                                if(dst.Tables[0].Rows.Count>0)
                                {
                                    string ten_vt_ph = dst.Tables[0].Rows[0][0].ToString();
                                    DataRow dr3 = dtDetail.NewRow();
                                    dr3["ten_vt"] = ten_vt_ph;
                                    dr3["key"] = drPH["stt_rec"].ToString().Trim();
                                    if (!string.IsNullOrEmpty(ten_vt_ph))
                                        dtDetail.Rows.Add(dr3);
                                }
                            }    
                        }
                    }
                }
            // The master pass adds one dtMaster row per TablePH row, in the same order, and reads
            // back the sums saved by the detail pass.
            if (TablePH.Rows.Count > 0)
            {
                for (int i = 0; i < TablePH.Rows.Count; ++i)
                {
                    DataRow dr = dtMaster.NewRow();
                    ma_nt = TablePH.Rows[i]["ma_nt"].ToString().Trim();
                    string ma_ct = TablePH.Rows[i]["ma_ct"].ToString().Trim();
                    string stt_rec = TablePH.Rows[i]["stt_rec"].ToString().Trim();
                    decimal[] tong;
                    // If stt_rec is not in the dictionary, the four values keep whatever they last
                    // held.
                    if (thue_theo_ct.TryGetValue(stt_rec, out tong)) { toi_thieu = tong[0]; t_thue02 = tong[1]; t_thue52 = tong[2]; t_thue102 = tong[3]; }
                    ma_thuetong = ma_thue_theo_ct.ContainsKey(stt_rec) ? ma_thue_theo_ct[stt_rec] : string.Empty;
                    dr["key"] = stt_rec;
                    dr["stt_rec"] = stt_rec;

                    // Here the row's own ma_ct decides, unlike the earlier name edit, which used
                    // the global M_MA_CT.
                    if (CALMEVIA.Type_HD.Equals("ISSUE"))
                    {
                        if (ma_ct.Equals("PXV") || ma_ct.Equals("PXE")) { dr["ma_kh"] = "-"; }
                        else
                            dr["ma_kh"] = TablePH.Rows[i]["ma_kh"].ToString().Trim();
                    }
                    else dr["ma_kh"] = TablePH.Rows[i]["ma_kh"].ToString().Trim();

                    dr["ong_ba"] = TablePH.Rows[i]["ong_ba"].ToString().Trim();
                    // bool.Parse needs isrecieve_mail_hddt to read True or False in every row.
                    // When it is true, ong_ba gets the fixed text, ma_so_thue and dia_chi are
                    // cleared below, and the voucher's own e_mail is not added.
                    if( TablePH.Columns.Contains("isrecieve_mail_hddt") && bool.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()))
                        dr["ong_ba"] = "Người mua không lấy hóa đơn";
                    if (CALMEVIA.Type_HD.Equals("ISSUE"))
                    {
                        if (ma_ct.Equals("PXV") || ma_ct.Equals("PXE")) { dr["ten_kh"] = "-"; }
                        else
                            dr["ten_kh"] = ma_ct.Equals("HD7") ? TablePH.Rows[i]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[i]["ten_kh"].ToString().Trim();
                    }
                    else dr["ten_kh"] = ma_ct.Equals("HD7") ? TablePH.Rows[i]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[i]["ten_kh"].ToString().Trim();
                    if (TablePH.Columns.Contains("ten_kh_thue"))
                    {
                        dr["ten_kh_thue"] = TablePH.Rows[i]["ten_kh_thue"].ToString().Trim();
                    }
                    else dr["ten_kh_thue"] = string.Empty;
                    // Dates are formatted dd/MM/yyyy. In a format string, '/' becomes the current
                    // culture's date separator, so Replace turns a '-' separator back into '/'.
                    // DateTime.Parse throws on text that is not a date.
                    if (CALMEVIA.Type_HD.Equals("ISSUE"))
                    {
                        dr["so_lenhdd"] = TablePH.Rows[i]["so_lenhdd"].ToString().Trim();
                        if (string.IsNullOrEmpty(TablePH.Rows[i]["ngay_lenhdd"].ToString().Trim())) dr["ngay_lenhdd"] = string.Empty;
                        else dr["ngay_lenhdd"] = DateTime.Parse(TablePH.Rows[i]["ngay_lenhdd"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                        dr["cua_lenhdd"] = TablePH.Rows[i]["cua_lenhdd"].ToString().Trim();
                        dr["viec_lenhdd"] = TablePH.Rows[i]["viec_lenhdd"].ToString().Trim();
                        dr["mst_lenhdd"] = TablePH.Rows[i]["mst_lenhdd"].ToString().Trim();
                        dr["nvc_lenhdd"] = TablePH.Rows[i]["nvc_lenhdd"].ToString().Trim();
                        dr["hd_lenhdd"] = TablePH.Rows[i]["hd_lenhdd"].ToString().Trim();
                        dr["phuong_tien_lenhdd"] = TablePH.Rows[i]["phuong_tien_lenhdd"].ToString().Trim();
                        dr["tenkho_x_lenhdd"] = TablePH.Rows[i]["tenkho_x_lenhdd"].ToString().Trim();
                        dr["tenkho_n_lenhdd"] = TablePH.Rows[i]["tenkho_n_lenhdd"].ToString().Trim();
                        dr["dc_kho_x_lenhdd"] = TablePH.Rows[i]["dc_kho_x_lenhdd"].ToString().Trim();
                        dr["dc_kho_n_lenhdd"] = TablePH.Rows[i]["dc_kho_n_lenhdd"].ToString().Trim();
                        dr["tennguoi_n_lenhdd"] = TablePH.Rows[i]["tennguoi_n_lenhdd"].ToString().Trim();
                    }
                    // For xu_ly_hddt "2", gc_dc_hddt becomes "2", then the character with code
                    // 255, then the note text. For other values, this step leaves the column
                    // DBNull.
                    if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                    {
                        if (TablePH.Rows[i]["xu_ly_hddt"].ToString().Trim().Equals("2"))
                        {
                            dr["gc_dc_hddt"] = string.Format("2{0}{1}", char.ConvertFromUtf32(255), TablePH.Rows[i]["gc_dc_hddt"].ToString());
                        }
                    }

                    if (TablePH.Columns.Contains("tk_nh"))
                        dr["tk_nh"] = TablePH.Rows[i]["tk_nh"].ToString().Trim();
                    // ngay_ct and ngay_lct must parse as dates whenever their columns exist,
                    // because there is no emptiness test before DateTime.Parse.
                    if (TablePH.Columns.Contains("ngay_ct"))
                        dr["ngay_hd"] = DateTime.Parse(TablePH.Rows[i]["ngay_ct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                    if (TablePH.Columns.Contains("ngay_lct"))
                        dr["ngay_lct"] = DateTime.Parse(TablePH.Rows[i]["ngay_lct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                    if (TablePH.Columns.Contains("ma_so_thue"))
                    {
                        dr["ma_so_thue"] = ma_ct.Equals("HD7") ? TablePH.Rows[i]["ma_so_thue_dc"].ToString().Trim() : TablePH.Rows[i]["ma_so_thue"].ToString().Trim();
                        if (TablePH.Columns.Contains("isrecieve_mail_hddt") && bool.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()))
                            dr["ma_so_thue"] = "";
                    }
                    if (TablePH.Columns.Contains("dia_chi"))
                    {
                        dr["dia_chi"] = ma_ct.Equals("HD7") ? TablePH.Rows[i]["dia_chi_dc"].ToString().Trim() : TablePH.Rows[i]["dia_chi"].ToString().Trim();
                        if (TablePH.Columns.Contains("isrecieve_mail_hddt") && bool.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()))
                            dr["dia_chi"] = "";
                    }
                    if (TablePH.Columns.Contains("dien_thoai"))
                        dr["dien_thoai"] = TablePH.Rows[i]["dien_thoai"].ToString().Trim();
                    if (TablePH.Columns.Contains("ten_nh"))
                        dr["ten_nh"] = TablePH.Rows[i]["ten_nh"].ToString().Trim();
                    if (TablePH.Columns.Contains("loai_kh"))
                        dr["loai_kh"] = TablePH.Rows[i]["loai_kh"].ToString().Trim();
                    // e_mail starts from the M_EMAIL_RELEASED option, also stored in
                    // CALMEVIA.M_EMAIL_RELEASED, with ';' turned into ','. When
                    // isrecieve_mail_hddt is false, the voucher's e_mail is appended, with a comma
                    // only if the list does not end with one and the address does not start with
                    // one. One leading and one trailing comma are then cut. Example: option
                    // a@x;b@x and address c@y give a@x,b@x,c@y. An empty option gives just c@y,
                    // because LastIndexOf returns -1, which equals Length - 1.
                    if (TablePH.Columns.Contains("e_mail"))
                    {
                        CALMEVIA.M_EMAIL_RELEASED = StartupBase.SysObj.GetOption("M_EMAIL_RELEASED").ToString().Trim();
                        string tmp = CALMEVIA.M_EMAIL_RELEASED;
                        tmp = tmp.Replace(";", ",").Trim();
                        if (TablePH.Columns.Contains("isrecieve_mail_hddt") && !bool.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()))
                        {
                            string email = TablePH.Rows[i]["e_mail"].ToString().Trim();
                            if (tmp.LastIndexOf(",") != tmp.Length - 1 && email.IndexOf(",") != 0)
                                tmp += ",";
                            tmp += email;
                        }

                        if (tmp.IndexOf(",") == 0)
                            tmp = tmp.Substring(1, tmp.Length - 1);
                        if (tmp.Length > 1 && tmp.LastIndexOf(",") == tmp.Length - 1)
                            tmp = tmp.Substring(0, tmp.Length - 1);
                        dr["e_mail"] = tmp;
                        // Without an isrecieve_mail_hddt column, the option list is discarded and
                        // only the voucher's own e_mail is used.
                        if (!TablePH.Columns.Contains("isrecieve_mail_hddt"))
                            dr["e_mail"] = TablePH.Rows[i]["e_mail"].ToString().Trim();
                    }
                    // user_name comes from the first row of UserInfo's default view, not from the
                    // voucher, so that view needs at least one row.
                    if (TablePH.Columns.Contains("user_name"))
                        dr["user_name"] = StartupBase.SysObj.UserInfo.DefaultView[0]["user_name"].ToString().Trim();

                    // An empty ma_tt falls back to GetMaHTTT applied to the M_HTTT option.
                    if (TablePH.Columns.Contains("ma_tt"))
                        dr["ma_tt"] = TablePH.Rows[i]["ma_tt"].ToString().Trim() == string.Empty ?
                            LorlaNor.SysFunc.GetMaHTTT(StartupBase.SysObj.GetOption("M_HTTT").ToString()) : TablePH.Rows[i]["ma_tt"].ToString().Trim();

                    if (TablePH.Columns.Contains("ghi_chu0"))
                        dr["ghi_chu0"] = TablePH.Columns.Contains("ghi_chu0") ? TablePH.Rows[i]["ghi_chu0"].ToString().Trim() : string.Empty;
                    if (TablePH.Columns.Contains("gc_thue"))
                        dr["gc_thue"] = TablePH.Columns.Contains("gc_thue") ? TablePH.Rows[i]["gc_thue"].ToString().Trim()
                            : string.Empty;
                    // PXF puts ghi_chu into gc_thue, replacing the value just copied.
                    if (ma_ct.Equals("PXF"))
                        dr["gc_thue"] = TablePH.Columns.Contains("ghi_chu") ? TablePH.Rows[i]["ghi_chu"].ToString().Trim() : string.Empty;
                    // For st 2, 3 or 4, mau_hddt and so_seri_hddt come from qshdddt split on '|'.
                    // Exactly two parts give the first and the second part; any other count gives
                    // empty strings. Example: X|Y gives X and Y, while X or X|Y|Z give empty
                    // strings. Other st values use mau_hddt0 and so_seri_hddt0. DataCustomize
                    // later overwrites both in Master row 0.
                    if (TablePH.Columns.Contains("mau_hddt0"))
                        dr["mau_hddt"] = st.Equals(2) || st.Equals(3) || st.Equals(4) ? 
                            CALMEVIA.qshdddt.Split('|').Count() != 2 ? string.Empty : CALMEVIA.qshdddt.Split('|')[0]
                            : TablePH.Rows[i]["mau_hddt0"].ToString().Trim();
                    if (TablePH.Columns.Contains("so_seri_hddt0"))
                        dr["so_seri_hddt"] = st.Equals(2) || st.Equals(3) || st.Equals(4) ?
                            CALMEVIA.qshdddt.Split('|').Count() != 2 ? string.Empty : CALMEVIA.qshdddt.Split('|')[1]
                            : TablePH.Rows[i]["so_seri_hddt0"].ToString().Trim();
                    if (TablePH.Columns.Contains("so_ct_hddt0"))
                        dr["so_ct_hddt"] = TablePH.Rows[i]["so_ct_hddt0"].ToString().Trim();
                    if (TablePH.Columns.Contains("fax"))
                        dr["fax"] = TablePH.Rows[i]["fax"].ToString().Trim();
                    // When ma_nt differs from M_ma_nt0 but M_RELEASED_FC is not "1", M_ma_nt0 is
                    // written instead. This matches the plain amount columns read in that case.
                    if (TablePH.Columns.Contains("ma_nt"))
                    {
                        if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC != "1")
                            dr["ma_nt"] = CALMEVIA.M_ma_nt0;
                        else
                            dr["ma_nt"] = TablePH.Rows[i]["ma_nt"].ToString().Trim();
                    }
                    decimal ty_gia_hd = new decimal(0);
                    // ty_gia_hd and the partner/currency test just below are read from this
                    // voucher's header, so each voucher decides its own branch.
                    if (TablePH.Columns.Contains("ty_gia_hd")) decimal.TryParse(TablePH.Rows[i]["ty_gia_hd"].ToString().Trim(), out ty_gia_hd);
                    // A ty_gia_hd of 0, whether missing or unparsable, selects this branch.
                    // Partners 1, 4 and 5 meeting the _nt condition take ty_giaf. Otherwise ty_gia
                    // is read, and set to 1 when ma_nt differs from an M_ma_nt0 of VND. Example:
                    // M_ma_nt0 VND, ma_nt USD and M_RELEASED_FC "0" give 1.
                    if (ty_gia_hd == new decimal(0))
                    {
                        if (TablePH.Columns.Contains("ty_gia"))
                        {
                            if ((FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 1 || FA11Einvoice.EInfo.Partner == 5) && CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                dr["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_giaf"].ToString().Trim());
                            else
                            {
                                dr["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_gia"].ToString().Trim());
                                if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_ma_nt0 == "VND")
                                    dr["ty_gia"] = 1;
                            }
                        }
                    }
                    else
                    {
                        // With a non-zero ty_gia_hd, the _nt condition together with M_ma_nt0 VND
                        // takes ty_giaf for any partner. Otherwise ty_gia is read, then replaced
                        // by 1 for a differing ma_nt with M_ma_nt0 VND, or else by ty_gia_hd.
                        // Example: ma_nt equal to M_ma_nt0 and ty_gia_hd 1.5 give 1.5.
                        if (TablePH.Columns.Contains("ty_gia"))
                        {
                            if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_ma_nt0.Equals("VND") && CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                dr["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_giaf"].ToString().Trim());
                            else
                            {
                                dr["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_gia"].ToString().Trim());
                                if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_ma_nt0 == "VND")
                                    dr["ty_gia"] = 1;
                                else
                                {
                                    if (TablePH.Columns.Contains("ty_gia_hd"))
                                        dr["ty_gia"] = decimal.Parse(TablePH.Rows[i]["ty_gia_hd"].ToString().Trim());
                                }
                            }
                        }
                    }

                    if (TablePH.Columns.Contains("ht_tt0"))
                        dr["ht_tt0"] = TablePH.Rows[i]["ht_tt0"].ToString().Trim();
                    if (TablePH.Columns.Contains("ht_tt"))
                        dr["hinh_thuc_tt"] = TablePH.Rows[i]["ht_tt"].ToString().Trim();

                    // t_tt is read from t_tt_nt or t_tt. When M_TEMP_SUM_KM is "1" and this row's
                    // ma_ct is HDA, the kem_km columns are used if present. The emptiness test
                    // looks only at t_tt, and decimal.Parse throws if the chosen column is empty.
                    dr["t_tt"] = 0;
                    if (TablePH.Columns.Contains("t_tt"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_tt"].ToString().Trim()))
                        {
                            if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                            {
                                if (CALMEVIA.M_TEMP_SUM_KM == "1" && ma_ct.Equals("HDA") && TablePH.Columns.Contains("t_tt_kem_km_nt"))
                                    dr["t_tt"] = decimal.Parse(TablePH.Rows[i]["t_tt_kem_km_nt"].ToString().Trim());
                                else
                                    dr["t_tt"] = decimal.Parse(TablePH.Rows[i]["t_tt_nt"].ToString().Trim());
                            }
                            else
                            {
                                if (CALMEVIA.M_TEMP_SUM_KM == "1" && ma_ct.Equals("HDA") && TablePH.Columns.Contains("t_tt_kem_km"))
                                    dr["t_tt"] = decimal.Parse(TablePH.Rows[i]["t_tt_kem_km"].ToString().Trim());
                                else
                                    dr["t_tt"] = decimal.Parse(TablePH.Rows[i]["t_tt"].ToString().Trim());
                            }
                        }
                    // With option M_IN_TIEN_HANG "1", t_tien comes from the t_tien_sau_ck family.
                    // Otherwise HD1 reads tien_hg, which it needs because there is no column
                    // check, and other codes read the t_tien2 family.
                    dr["t_tien"] = 0;
                    if (StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                    {
                        if (TablePH.Columns.Contains("t_tien_sau_ck"))
                            if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_tien_sau_ck"].ToString().Trim()))
                            {
                                if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                {
                                    if (CALMEVIA.M_TEMP_SUM_KM == "1" && ma_ct.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                        dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_th_sau_ck_kem_km_nt"].ToString().Trim());
                                    else
                                        dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_tien_sau_ck_nt"].ToString().Trim());
                                }
                                else
                                {
                                    if (CALMEVIA.M_TEMP_SUM_KM == "1" && ma_ct.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                        dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_th_sau_ck_kem_km"].ToString().Trim());
                                    else
                                        dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_tien_sau_ck"].ToString().Trim());
                                }
                            }
                    }
                    else
                    {
                        if (ma_ct.Equals("HD1"))
                        {
                            if (!string.IsNullOrEmpty(TablePH.Rows[i]["tien_hg"].ToString().Trim()))
                            {
                                if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                    dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["tien_hg_nt"].ToString().Trim());
                                else
                                    dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["tien_hg"].ToString().Trim());
                            }
                        }
                        else
                        {
                            // HD3 + HD4 + iso
                            if (TablePH.Columns.Contains("t_tien2"))
                                if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_tien2"].ToString().Trim()))
                                {
                                    if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                    {
                                        // For HDA with M_TEMP_SUM_KM "1", t_ck (or t_ck_nt) is
                                        // added back to the kem_km total, in both branches.
                                        // Example: t_th_sau_ck_kem_km 900 and t_ck 100 give t_tien
                                        // 1000.
                                        if (CALMEVIA.M_TEMP_SUM_KM == "1" && ma_ct.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                        {
                                            decimal ck = new decimal(0);
                                            if (TablePH.Columns.Contains("t_ck_nt"))
                                                ck = decimal.Parse(TablePH.Rows[i]["t_ck_nt"].ToString().Trim());
                                            dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_th_sau_ck_kem_km_nt"].ToString().Trim()) + ck;
                                        }
                                        else
                                            dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_tien_nt2"].ToString().Trim());
                                    }
                                    else
                                    {
                                        if (CALMEVIA.M_TEMP_SUM_KM == "1" && ma_ct.Equals("HDA") && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                        {
                                            decimal ck = new decimal(0);
                                            if (TablePH.Columns.Contains("t_ck"))
                                                ck = decimal.Parse(TablePH.Rows[i]["t_ck"].ToString().Trim());
                                            dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_th_sau_ck_kem_km"].ToString().Trim()) + ck;
                                        }
                                        else
                                            dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_tien2"].ToString().Trim());
                                    }
                                }
                        }
                    }
                    // For ISSUE, t_tien and t_tt are both overwritten with one value. That value
                    // is t_tien or t_tien_nt when M_ADD_GIA_PX is not "1", and t_tien2 or
                    // t_tien_nt2 when it is. If it is "1" and t_tien2 is missing, the earlier
                    // values stay.
                    if (CALMEVIA.Type_HD.Equals("ISSUE"))
                    {
                        if (!StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1"))
                        {
                            if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                            {
                                dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_tien_nt"].ToString().Trim());
                                dr["t_tt"] = decimal.Parse(TablePH.Rows[i]["t_tien_nt"].ToString().Trim());
                            }
                            else
                            {
                                dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_tien"].ToString().Trim());
                                dr["t_tt"] = decimal.Parse(TablePH.Rows[i]["t_tien"].ToString().Trim());
                            }
                        }
                        else
                        {
                            if (TablePH.Columns.Contains("t_tien2"))
                            {
                                if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                                {
                                    dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_tien_nt2"].ToString().Trim());
                                    dr["t_tt"] = decimal.Parse(TablePH.Rows[i]["t_tien_nt2"].ToString().Trim());
                                }
                                else
                                {
                                    dr["t_tien"] = decimal.Parse(TablePH.Rows[i]["t_tien2"].ToString().Trim());
                                    dr["t_tt"] = decimal.Parse(TablePH.Rows[i]["t_tien2"].ToString().Trim());
                                }
                            }
                        }
                    }
                    // ky is the month of ngay_lct, from 1 to 12, or 0 when ngay_lct is empty.
                    dr["ky"] = 0;
                    if (!string.IsNullOrEmpty(TablePH.Rows[i]["ngay_lct"].ToString().Trim()))
                        dr["ky"] = decimal.Parse(DateTime.Parse(TablePH.Rows[i]["ngay_lct"].ToString().Trim()).Month.ToString());

                    // When IsNhieuts is true, thue_suat is the largest line value from
                    // GetThueSuat; otherwise it is copied from the header. The ma_thuetong checks
                    // below may still replace it with -1, -2 or -3.
                    dr["thue_suat"] = 0;
                    if (CALMEVIA.IsNhieuts(ma_ct))
                        dr["thue_suat"] = GetThueSuat(TablePH.Rows[i]);
                    else
                    {
                        if (TablePH.Columns.Contains("thue_suat"))
                            if (!string.IsNullOrEmpty(TablePH.Rows[i]["thue_suat"].ToString().Trim()))
                                dr["thue_suat"] = decimal.Parse(TablePH.Rows[i]["thue_suat"].ToString().Trim());
                    }
                    // TryParse gives 0 for bad text. The kem_km columns are used for HDA when
                    // M_TEMP_SUM_KM is "1".
                    dr["t_thue"] = 0;
                    if (TablePH.Columns.Contains("t_thue"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_thue"].ToString().Trim()))
                        {
                            decimal t_thue11 = new decimal(0);
                            if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                            {
                                if (CALMEVIA.M_TEMP_SUM_KM == "1" && ma_ct.Equals("HDA") && TablePH.Columns.Contains("t_thue_kem_km_nt"))
                                    decimal.TryParse(TablePH.Rows[i]["t_thue_kem_km_nt"].ToString().Trim(), out t_thue11);
                                else
                                    decimal.TryParse(TablePH.Rows[i]["t_thue_nt"].ToString().Trim(), out t_thue11);
                                dr["t_thue"] = t_thue11;
                            }
                            else
                            {
                                if (CALMEVIA.M_TEMP_SUM_KM == "1" && ma_ct.Equals("HDA") && TablePH.Columns.Contains("t_thue_kem_km"))
                                    decimal.TryParse(TablePH.Rows[i]["t_thue_kem_km"].ToString().Trim(), out t_thue11);
                                else
                                    decimal.TryParse(TablePH.Rows[i]["t_thue"].ToString().Trim(), out t_thue11);
                                dr["t_thue"] = t_thue11;
                            }
                        }
                    // The sums restored from thue_theo_ct go into the columns that CreateStruct
                    // added under the same flag.
                    if (CALMEVIA.M_NHIEU_TS == 1)
                    {
                        dr["t_thuefree"] = toi_thieu;
                        dr["t_thue0"] = t_thue02;
                        dr["t_thue5"] = t_thue52;
                        dr["t_thue10"] = t_thue102;
                    }
                    dr["t_ck"] = 0;
                    if (TablePH.Columns.Contains("t_ck"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_ck"].ToString().Trim()))
                        {
                            decimal t_ck = new decimal(0);
                            if (CALMEVIA.M_ma_nt0 != TablePH.Rows[i]["ma_nt"].ToString().Trim() && CALMEVIA.M_RELEASED_FC == "1")
                            {
                                if (TablePH.Columns.Contains("t_ck_nt"))
                                    decimal.TryParse(TablePH.Rows[i]["t_ck_nt"].ToString().Trim(), out t_ck);
                            }
                            else decimal.TryParse(TablePH.Rows[i]["t_ck"].ToString().Trim(), out t_ck);
                            dr["t_ck"] = t_ck;
                        }

                    // loai_hd is 2 by default and 3 for HD3 and HD4. HD7 gives 4, changed to 2
                    // when is_dc_tang is "1" or to 3 when only is_dc_giam is "1". Without both
                    // columns it stays 4.
                    int loai_hd = 2;
                    if (ma_ct.Equals("HD3") || ma_ct.Equals("HD4"))
                        loai_hd = 3;
                    else if (ma_ct.Equals("HD7"))
                    {
                        loai_hd = 4;
                        if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                            if (TablePH.Rows[i]["is_dc_tang"].ToString().Trim() == "1")
                                loai_hd = 2;
                            else if (TablePH.Rows[i]["is_dc_giam"].ToString().Trim() == "1")
                                loai_hd = 3;
                            else loai_hd = 4;
                    }
                    dr["loai_hd"] = loai_hd;

                    // When IsNhieuts is false, the header's ma_thue decides the code, and an empty
                    // one gives KT. Otherwise the code chosen in the detail pass is kept.
                    if (TablePH.Columns.Contains("ma_thue") && !CALMEVIA.IsNhieuts(ma_ct))
                        ma_thuetong = string.IsNullOrEmpty(TablePH.Rows[i]["ma_thue"].ToString().Trim()) ? "KT" : TablePH.Rows[i]["ma_thue"].ToString().Trim();
                    // Each of the three checks is a separate if, so if two M_ codes are equal, the
                    // later one sets thue_suat. For partner 1, t_thue becomes M_TIEN_0_THUE read
                    // as an int. An empty value keeps -1, a number gives that number, and any
                    // other text gives 0, because a failed TryParse sets its output to 0.
                    if (!string.IsNullOrEmpty(ma_thuetong) && ma_thuetong.Equals(CALMEVIA.M_KHONG_THUE))
                    {
                        dr["thue_suat"] = -1;
                        if (FA11Einvoice.EInfo.Partner.Equals(1))
                        {
                            int t_thue1 = -1;
                            if (CALMEVIA.M_TIEN_0_THUE != string.Empty)
                                int.TryParse(CALMEVIA.M_TIEN_0_THUE, out t_thue1);
                            dr["t_thue"] = t_thue1;
                        }
                    }
                    if (!string.IsNullOrEmpty(ma_thuetong) && ma_thuetong.Equals(CALMEVIA.M_KO_TINH_THUE))
                    {
                        dr["thue_suat"] = -2;
                        if (FA11Einvoice.EInfo.Partner.Equals(1))
                        {
                            int t_thue1 = -1;
                            if (CALMEVIA.M_TIEN_0_THUE != string.Empty)
                                int.TryParse(CALMEVIA.M_TIEN_0_THUE, out t_thue1);
                            dr["t_thue"] = t_thue1;
                        }
                    }
                    if (!string.IsNullOrEmpty(ma_thuetong) && ma_thuetong.Equals(CALMEVIA.M_THUE_THUHO))
                    {
                        dr["thue_suat"] = -3;
                        if (FA11Einvoice.EInfo.Partner.Equals(1))
                        {
                            int t_thue1 = -1;
                            if (CALMEVIA.M_TIEN_0_THUE != string.Empty)
                                int.TryParse(CALMEVIA.M_TIEN_0_THUE, out t_thue1);
                            dr["t_thue"] = t_thue1;
                        }
                    }
                    // int.Parse throws unless M_READ_FC is an integer. Any non-zero value turns
                    // M_READ_FC on.
                    CALMEVIA.M_READ_FC = (int.Parse(StartupBase.SysObj.GetOption("M_READ_FC").ToString().Trim()).Equals(0)) ? false : true;
                    // ps1 and ps2 differ only in their first element. ps1 passes M_READ_LAN, and
                    // ps2 passes E when that is V and V otherwise. Both pass the t_tt just set, as
                    // a double, and an empty ma_nt becomes VND.
                    object[] ps1 = { CALMEVIA.M_READ_LAN, CALMEVIA.DsTrans.Tables["TableNTInfo"].Rows, ma_nt.Trim().Equals("") ? "VND" : ma_nt, Convert.ToDouble(dr["t_tt"].ToString()), CALMEVIA.M_READ_FC };
                    string Read_LAN = CALMEVIA.M_READ_LAN.Equals("V") ? "E" : "V";
                    object[] ps2 = { Read_LAN, CALMEVIA.DsTrans.Tables["TableNTInfo"].Rows, ma_nt.Trim().Equals("") ? "VND" : ma_nt, Convert.ToDouble(dr["t_tt"].ToString()), CALMEVIA.M_READ_FC };
                    // t_tt_in_word takes the result for ps1 and t_tt_in_word2 the result for ps2,
                    // each converted to text.
                    dr["t_tt_in_word"] = CALMEVIA.CallModule("SmLib.dll;SmLib.DocSo;Read", ps1).ToString();
                    dr["t_tt_in_word2"] = CALMEVIA.CallModule("SmLib.dll;SmLib.DocSo;Read", ps2).ToString();
                    dtMaster.Rows.Add(dr);
                    // Runs after the row is added and uses dtMaster.Rows[i], which is this row
                    // only because dtMaster started empty. For loai_kh 0, ten_kh takes ten_kh_thue
                    // and becomes - when ong_ba equals it. For loai_kh 1 with ma_so_thue -,
                    // ma_so_thue is cleared, and ten_kh becomes - when it equals a non-empty
                    // ong_ba. Other loai_kh values are left alone.
                    if (CALMEVIA.Type_HD.Equals("INVOICES"))
                    {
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
                                string ma_so_thue = dtMaster.Rows[i]["ma_so_thue"].ToString().Trim();
                                if (ma_so_thue.Equals("-"))
                                {
                                    if (dtMaster.Rows[i]["ong_ba"].ToString().Trim().Equals(string.Empty))
                                        dtMaster.Rows[i]["ma_so_thue"] = string.Empty;
                                    else
                                    {
                                        if (dtMaster.Rows[i]["ten_kh"].ToString().Trim() == dtMaster.Rows[i]["ong_ba"].ToString().Trim())
                                        {
                                            dtMaster.Rows[i]["ten_kh"] = "-";
                                            dtMaster.Rows[i]["ma_so_thue"] = string.Empty;
                                        }
                                        else
                                        {
                                            dtMaster.Rows[i]["ma_so_thue"] = string.Empty;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            // Order matters here. Extra voucher columns are copied first. The multi-rate tax step
            // and the M_CUST_HDDT mapping then work on that result, and the optional CALMEVIA0
            // plug-in sees the final DataSet last. Reordering changes what each later step can
            // read.
            data = DataCustomize(data, dsFilter);
            // int.Parse throws unless M_MUTI_TAX_HDDT holds an integer, and only the value 1 runs
            // PrepareDataTax.
            if (int.Parse(StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim()) == 1)
                data = CALMEVIA.PrepareDataTax(data);
            data = DataCustomize2(data, dsFilter);
            // The CALMEVIA0 call receives st and M_MA_CT as text, next to dsSource0 and the
            // current data.
            Dictionary<string, string> options = new Dictionary<string, string>();
            options.Add("st", st.ToString());
            options.Add("M_MA_CT", CALMEVIA.M_MA_CT);
            try
            {
                // Process returns null when CALMEVIA0.dll is missing or any reflection step fails,
                // so data is replaced only by a non-null result. A result that is not a DataSet
                // makes the cast throw, and ErrorLog.CatchMessage logs it.
                object retVal = Process(
                        StartupBase.SysObj.M_StartUp_Path,
                        "CALMEVIA0",
                        "CALMEVIA0",
                        "CustomizeData",
                        new object[] { CALMEVIA.dsSource0, data, options }
                    );
                if (retVal != null)
                {
                    data = (DataSet)retVal;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Loads path\assembyName.dll, finds the type assembyName.className, creates an instance
        /// with its public parameterless constructor, and calls the public method methodName on it.
        /// Parameter types are taken from the arguments' runtime types, so the method must accept
        /// those types. A missing file is logged to assembly_log.txt in path. Any other failure,
        /// including an exception thrown by the called method, makes it return null.
        /// </summary>
        public static object Process(string path, string assembyName, string className, string methodName, object[] parameters)
        {
            object retVal = null;
            System.Reflection.MethodInfo info = null;
            System.Reflection.ConstructorInfo ci = null;
            Type objType = null;
            Type[] paramType;
            object obj = null;
            int to = 0;
            try
            {
                if (!System.IO.File.Exists(path + "\\" + assembyName + ".dll"))
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path + "\\assembly_log.txt", true))
                    {
                        sw.WriteLine(DateTime.Now + assembyName + ".dll is not exist.");
                    }
                    return null;
                }
                objType = System.Reflection.Assembly.LoadFrom(path + "\\" + assembyName + ".dll")
                    .GetType(assembyName + "." + className);
                // GetUpperBound(0) + 1 is the array length. A null argument leaves its slot null,
                // GetMethod then throws ArgumentNullException, and the result is null.
                paramType = new Type[parameters.GetUpperBound(0) + 1];
                foreach (var param in parameters)
                {
                    if (!Object.ReferenceEquals(param, null))
                    {
                        paramType[to] = param.GetType();
                    }
                    to++;
                }
                info = objType.GetMethod(methodName, paramType);
                ci = objType.GetConstructor(Type.EmptyTypes);
                obj = ci.Invoke(null);
                retVal = info.Invoke(obj, parameters);
            }
            catch (Exception) { }
            finally
            {
                info = null;
                ci = null;
                obj = null;
                objType = null;
                paramType = null;
            }
            return retVal;
        }
        /// <summary>
        /// Copies extra columns named in the M_INV_CUS_PH and M_INV_CUS_CT options, with names
        /// separated by ';', from dsFilter into Master and detail, adding missing columns with the
        /// source type. Each name must exist in the source table, or Columns[name] is null and
        /// reading DataType throws. Master rows match on stt_rec and detail rows on key plus
        /// stt_rec0, and the first match supplies the value. It then sets mau_hddt, so_seri_hddt
        /// and so_ct_hddt in Master row 0 only.
        /// </summary>
        private static DataSet DataCustomize(DataSet data0, DataSet dsFilter)
        {
            string customDataMaster = StartupBase.SysObj.GetOption("M_INV_CUS_PH").ToString().Trim();
            string customData = StartupBase.SysObj.GetOption("M_INV_CUS_CT").ToString().Trim();
            string[] arrayColumnMaster = customDataMaster.Split(';');
            string[] arrayColumn = customData.Split(';');
            // The non-empty test on the option is what skips this step, since Split always returns
            // at least one element.
            if (arrayColumnMaster.Count() > 0 && customDataMaster != string.Empty)
            {
                if (data0.Tables.Contains("Master"))
                {
                    foreach (string columnName in arrayColumnMaster)
                    {
                        if (!data0.Tables["Master"].Columns.Contains(columnName))
                        {
                            Type picType = dsFilter.Tables[0].Columns[columnName].DataType;
                            data0.Tables["Master"].Columns.Add(columnName, picType);
                        }
                    }
                    for (int i = 0; i < data0.Tables["Master"].Rows.Count; i++)
                    {
                        foreach (string columnName in arrayColumnMaster)
                        {
                            if (data0.Tables["Master"].Columns.Contains(columnName))
                            {
                                List<DataRow> result = new List<DataRow>();
                                // For every row and every listed column, the header copies are
                                // scanned again, so the cost is rows times columns times headers.
                                // A row with no match keeps its current value in that column.
                                result = dsFilter.Tables[0].Select().Where(x => x["stt_rec"].ToString().Trim()
                                    == data0.Tables["Master"].Rows[i]["stt_rec"].ToString().Trim()).ToList();
                                if (result.Count > 0)
                                    data0.Tables["Master"].Rows[i][columnName] = result.FirstOrDefault()[columnName];
                            }
                        }
                    }
                }
            }
            if (arrayColumn.Count() > 0 && customData != string.Empty)
            {
                if (data0.Tables.Contains("detail"))
                {
                    int countRows = data0.Tables["detail"].Rows.Count;
                    foreach (string columnName in arrayColumn)
                    {
                        if (!data0.Tables["detail"].Columns.Contains(columnName))
                        {
                            Type picType = dsFilter.Tables[1].Columns[columnName].DataType;
                            data0.Tables["detail"].Columns.Add(columnName, picType);
                        }
                    }
                    for (int i = 0; i < countRows; i++)
                    {
                        foreach (string columnName in arrayColumn)
                        {
                            if (data0.Tables["detail"].Columns.Contains(columnName))
                            {
                                List<DataRow> result = new List<DataRow>();
                                // Rows that PrepareData added without stt_rec0 read as an empty
                                // string here, so they match only lines whose stt_rec0 is also
                                // empty.
                                result = dsFilter.Tables[1].Select().Where(x => x["stt_rec"].ToString().Trim() == data0.Tables["detail"].Rows[i]["key"].ToString().Trim()
                                    && x["stt_rec0"].ToString().Trim() == data0.Tables["detail"].Rows[i]["stt_rec0"].ToString().Trim()).ToList();
                                if (result.Count > 0)
                                    data0.Tables["detail"].Rows[i][columnName] = result.FirstOrDefault()[columnName];
                            }
                        }
                    }
                }
            }

            if (!data0.Tables["Master"].Columns.Contains("mau_hddt"))
            {
                Type picType = dsFilter.Tables[0].Columns["mau_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("mau_hddt", picType);
            }
            // Only row 0 gets CALMEVIA.pattern and CALMEVIA.serial, replacing what PrepareData
            // wrote; other rows keep their values. This needs at least one Master row.
            data0.Tables["Master"].Rows[0]["mau_hddt"] = CALMEVIA.pattern;

            if (!data0.Tables["Master"].Columns.Contains("so_seri_hddt"))
            {
                Type picType = dsFilter.Tables[0].Columns["so_seri_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_seri_hddt", picType);
            }
            data0.Tables["Master"].Rows[0]["so_seri_hddt"] = CALMEVIA.serial;

            if (!data0.Tables["Master"].Columns.Contains("so_ct_hddt"))
            {
                Type picType = dsFilter.Tables[0].Columns["so_ct_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_ct_hddt", picType);
            }
            // so_ct_hddt for row 0 comes from the first header copy, so dsFilter needs at least
            // one row and that column.
            data0.Tables["Master"].Rows[0]["so_ct_hddt"] = dsFilter.Tables[0].Rows[0]["so_ct_hddt"];
            return data0;
        }
        /// <summary>
        /// Applies the M_CUST_HDDT option, whose entries are separated by ';' in the form
        /// code=PH?target:source or code=other?target:source, where code is ALL or a ma_ct. A
        /// temporary ma_ct column is filled in both tables from dsFilter, so that an entry can be
        /// limited to one code, and it is removed at the end. An empty option returns data0
        /// untouched.
        /// </summary>
        private static DataSet DataCustomize2(DataSet data0, DataSet dsFilter)
        {
            string customDataMaster = StartupBase.SysObj.GetOption("M_CUST_HDDT").ToString().Trim();
            if (string.IsNullOrEmpty(customDataMaster))
                return data0;
            else
            {
                if (!data0.Tables["Master"].Columns.Contains("ma_ct"))
                    data0.Tables["Master"].Columns.Add("ma_ct");
                if (!data0.Tables["detail"].Columns.Contains("ma_ct"))
                    data0.Tables["detail"].Columns.Add("ma_ct");
                foreach (DataRow row in data0.Tables["Master"].Rows)
                {
                    foreach (DataRow row2 in dsFilter.Tables[0].Rows)
                    {
                        // Master rows take ma_ct from the first header copy with the same stt_rec.
                        // The detail loop below has no break, so the last matching line sets it.
                        if (row["stt_rec"].ToString().Equals(row2["stt_rec"].ToString()))
                        {
                            row["ma_ct"] = row2["ma_ct"];
                            break;
                        }
                    }
                }
                foreach (DataRow row in data0.Tables["detail"].Rows)
                {
                    foreach (DataRow row2 in dsFilter.Tables[1].Rows)
                    {
                        if (row["key"].ToString().Equals(row2["stt_rec"].ToString()))
                        {
                            row["ma_ct"] = row2["ma_ct"];
                        }
                    }
                }
                data0.AcceptChanges();
                string[] arrayCusHDDT = customDataMaster.Split(';');
                foreach (string i in arrayCusHDDT)
                {
                    string typeVoucher = i.Split('=')[0];
                    string isMaster = i.Split('=')[1].Split('?')[0];
                    bool isPH = isMaster.Equals("PH") ? true : false;
                    string receiverCol = i.Split('=')[1].Split('?')[1].Split(':')[0];
                    string sourceCol = i.Split('=')[1].Split('?')[1].Split(':')[1];
                    // PH entries touch Master row 0 only. The source value comes from the first
                    // header copy and is written when it is not empty and the code is ALL or
                    // equals row 0's ma_ct.
                    if (isPH)
                    {
                        string value0 = dsFilter.Tables[0].Rows[0][sourceCol].ToString();
                        if (typeVoucher.Equals("ALL"))
                        {
                            if (!string.IsNullOrEmpty(value0))
                                data0.Tables["Master"].Rows[0][receiverCol] = value0;
                        }
                        else if (typeVoucher.Equals(data0.Tables["Master"].Rows[0]["ma_ct"].ToString()))
                        {
                            if (!string.IsNullOrEmpty(value0))
                                data0.Tables["Master"].Rows[0][receiverCol] = value0;
                        }
                    }
                    else
                    {
                        // Detail entries first write the source into the target column of
                        // dsFilter's line copies. This happens only where the target exists in
                        // both detail tables and the source in dsFilter, only for non-empty
                        // values, and only on lines whose ma_ct matches or when the code is ALL.
                        // Example: HDA=CT?ten_vt:ghi_chu puts each HDA line's non-empty ghi_chu
                        // into its ten_vt. dsFilter is changed in place, so later entries see
                        // these values.
                        foreach (DataRow row in dsFilter.Tables[1].Rows)
                        {
                            if (data0.Tables["detail"].Columns.Contains(receiverCol) && dsFilter.Tables[1].Columns.Contains(receiverCol)
                                && dsFilter.Tables[1].Columns.Contains(sourceCol))
                            {
                                string value0 = row[sourceCol].ToString();
                                if (typeVoucher.Equals("ALL"))
                                {
                                    if (!string.IsNullOrEmpty(value0))
                                        row[receiverCol] = value0;
                                }
                                else if (typeVoucher.Equals(row["ma_ct"]))
                                {
                                    if (!string.IsNullOrEmpty(value0))
                                        row[receiverCol] = value0;
                                }
                            }
                        }
                        dsFilter.Tables[1].AcceptChanges();
                        // The target values are then copied into the data detail rows that match
                        // on key and stt_rec0, for every line and not only the lines the entry
                        // matched. The target column must exist in both detail tables, since this
                        // copy indexes it without a check.
                        foreach (DataRow row1 in data0.Tables["Master"].Rows)
                        {
                            string stt_rec_tmp = row1["stt_rec"].ToString();
                            DataTable dtTmp = dsFilter.Tables[1].Clone();
                            dsFilter.Tables[1].AsEnumerable().Where(x => x.Field<string>("stt_rec") == stt_rec_tmp)
                                .CopyToDataTable(dtTmp, LoadOption.PreserveChanges);
                            foreach (DataRow row2 in data0.Tables["detail"].Rows)
                            {
                                foreach (DataRow row3 in dtTmp.Rows)
                                {
                                    if (row2["key"].ToString().Equals(row3["stt_rec"].ToString()))
                                    {
                                        if (row2["stt_rec0"].ToString().Equals(row3["stt_rec0"].ToString()))
                                        {
                                            row2[receiverCol] = row3[receiverCol];
                                        }
                                    }
                                }
                            }
                        }
                        data0.Tables["detail"].AcceptChanges();
                    }
                }
                // Removing ma_ct restores the earlier schema. A ma_ct column that DataCustomize
                // added from M_INV_CUS_PH is removed as well.
                data0.Tables["Master"].Columns.Remove("ma_ct");
                data0.Tables["detail"].Columns.Remove("ma_ct");
                data0.AcceptChanges();
                return data0;
            }
        }
    }
}
