/*
 * Copies the record whose stt_rec matches from a source DataSet into two static tables, Master and
 * detail, held together in the static DataSet data. CreateStruct must run first: it replaces data,
 * dtMaster and dtDetail and adds columns that depend on st and on StartUp.M_MA_CT. PrepareData
 * should then be called with the same st and document type. It reads header fields from the first
 * filtered row of the source's first table and one detail row from each filtered row of its second
 * table, parsing amounts to decimal and dates to dd/MM/yyyy. DataCustomize then copies configured
 * extra columns and sets the pattern, serial and number fields on the result.
 */
using System;
using System.Linq;
using System.Data;
using JalroTra;

namespace INBK_hddt
{
    /// <summary>
    /// All state is static, so these tables hold one record at a time, and each CreateStruct call
    /// discards the previous contents.
    /// </summary>
    class InvData
    {
        /// <summary>
        /// Header table named Master; after PrepareData it holds one row if the filtered source
        /// header had any rows.
        /// </summary>
        public static DataTable dtMaster;
        public static DataTable dtDetail;
        /// <summary>
        /// Container for Master and detail, plus the option table when Partner is 4; PrepareData
        /// reassigns it to the value DataCustomize returns.
        /// </summary>
        public static DataSet data;
        /// <summary>
        /// Filtered copy of the source's first table. It and TableCT are also placed in a local
        /// DataSet that DataCustomize reads.
        /// </summary>
        public static DataTable TablePH;
        public static DataTable TableCT;
        /// <summary>
        /// Name/value table built only when FA11Einvoice.EInfo.Partner equals 4; it carries a
        /// single voucherBook row.
        /// </summary>
        public static DataTable TableOption;

        /// <summary>
        /// Rebuilds the empty schema that PrepareData fills, so it must be called before
        /// PrepareData. Columns added without a type are strings. st 9 adds ghi_chu_huy; st 3 or 4
        /// adds ghi_chu_dc and ngay_hddt0 to Master; st 3 also adds an int loai_dc column to
        /// detail.
        /// </summary>
        public static void CreateStruct(int st)
        {
            #region Tao du lieu ao
            dtMaster = new DataTable("Master");
            dtDetail = new DataTable("detail");
            data = new DataSet();
            data.Tables.Add(dtMaster);
            data.Tables.Add(dtDetail);
            //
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
            // Amount columns are typed decimal so PrepareData can store parsed values and the
            // default 0 directly.
            dtMaster.Columns.Add("t_tt", typeof(decimal));
            dtMaster.Columns.Add("t_tien", typeof(decimal));
            dtMaster.Columns.Add("t_thue", typeof(decimal));
            dtMaster.Columns.Add("t_ck", typeof(decimal));
            dtMaster.Columns.Add("thue_suat", typeof(decimal));
            // ky is filled with the month number of ngay_lct, so it ranges from 1 to 12, or stays
            // 0 when that date is blank.
            dtMaster.Columns.Add("ky", typeof(decimal));
            dtMaster.Columns.Add("t_tt_in_word");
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
            dtMaster.Columns.Add("ghi_chu0");
            dtMaster.Columns.Add("gc_thue");
            dtMaster.Columns.Add("ty_gia", typeof(decimal));
            if (st.Equals(9)) dtMaster.Columns.Add("ghi_chu_huy");
            if (st.Equals(4) || st.Equals(3))
            {
                dtMaster.Columns.Add("ghi_chu_dc");
                dtMaster.Columns.Add("ngay_hddt0");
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
            // thue_suati exists only for HD1 and HD4, the types for which PrepareData reads a
            // per-line rate; StartUp.M_MA_CT must already be set when the schema is built.
            if (StartUp.M_MA_CT.Equals("HD1") || StartUp.M_MA_CT.Equals("HD4")) dtDetail.Columns.Add("thue_suati", typeof(decimal));
            if (st.Equals(3)) dtDetail.Columns.Add("loai_dc", typeof(int));
            #endregion
        }

        /// <summary>
        /// Filters the source by stt_rec, appends detail rows and one Master row, then replaces
        /// data with DataCustomize's result. Rows are appended, not replaced, so calling this again
        /// without CreateStruct accumulates lines.
        /// </summary>
        public static void PrepareData(DataSet ds, string stt_rec, int st)
        {
            
            DataSet ds1 = new DataSet();
            TablePH = ds.Tables[0];
            TableCT = ds.Tables[1];
            // RowFilter followed by ToTable gives new, unowned tables holding only this record's
            // rows, so later writes to TablePH do not reach ds; the filters remain set on the
            // source tables' default views after the call.
            TablePH.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            TableCT.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            TablePH = TablePH.DefaultView.ToTable();
            TableCT = TableCT.DefaultView.ToTable();
            string ma_nt = "";
            string m = string.Empty;
            // Highest line rate found so far for HD1/HD4; it stays 0 when there are no lines.
            decimal thue_suat_1 = 0;
            decimal thue_1 = 0;


            ds1.Tables.Clear();
            // The filtered copies are unowned, so they can be added to ds1, which DataCustomize
            // later reads for columns that exist only in the source.
            ds1.Tables.Add(TablePH);
            ds1.Tables.Add(TableCT);

            int r;
            // Partner 4 gets an extra option table in data, holding the value GetQs returns for
            // StartUp.M_MA_QS.
            if (FA11Einvoice.EInfo.Partner == 4)
            {
                TableOption = new System.Data.DataTable("option");
                TableOption.Columns.Add("name");
                TableOption.Columns.Add("value");
                TableOption.Rows.Add("voucherBook", FA11Einvoice.FInvoice.GetQs(StartUp.M_MA_QS));
                data.Tables.Add(TableOption);
            }
            if (TableCT.Rows.Count > 0)
            {
                #region CT table
                int n = TableCT.Rows.Count;
                for (int i = 0; i < n; i++)
                {
                    #region
                    // For HD1/HD4 the loop keeps the line with the largest thue_suati; because of
                    // >=, a later line with an equal rate replaces an earlier one. Example: rates
                    // 5, 10, 10 leave thue_suat_1 at 10 and m at the third line's ma_thue_i. For
                    // HD4 that code is also written to the header copy's ma_thue, which is read
                    // back into m further down.
                    if ((StartUp.M_MA_CT.Equals("HD1") || StartUp.M_MA_CT.Equals("HD4")) && decimal.Parse(TableCT.Rows[i]["thue_suati"].ToString().Trim())>= thue_suat_1)
                    {
                        thue_suat_1 = decimal.Parse(TableCT.Rows[i]["thue_suati"].ToString().Trim());
                        m = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                        thue_1 = decimal.Parse(TableCT.Rows[i]["thue"].ToString().Trim());
                        if (StartUp.M_MA_CT.Equals("HD4")) TablePH.Rows[0]["ma_thue"] = TableCT.Rows[i]["ma_thue_i"];
                    }
                    
                    // One detail row per source line; any column not assigned below stays DBNull.
                    DataRow dr1 = dtDetail.NewRow();

                    // ma_vt is copied only when the source has the column and the value is not
                    // blank.
                    if (TableCT.Columns.Contains("ma_vt"))
                    {
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["ma_vt"].ToString().Trim()))
                            dr1["ma_vt"] = TableCT.Rows[i]["ma_vt"].ToString().Trim();
                    }
                    //Version 6.0.6
                    if (StartUp.M_MA_CT.Equals("HD1") || StartUp.M_MA_CT.Equals("HD4"))
                        if (TableCT.Columns.Contains("thue_suati"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue_suati"].ToString().Trim()))
                            {
                                // A line whose ma_thue_i equals StartUp.M_KHONG_THUE gets rate -1
                                // instead of its own rate, the same marker the header uses for a
                                // no-tax code.
                                if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(StartUp.M_KHONG_THUE))
                                    dr1["thue_suati"] = -1;
                                else dr1["thue_suati"] = TableCT.Rows[i]["thue_suati"].ToString().Trim();
                            }
                        }
                    if (TableCT.Columns.Contains("thue"))
                    {
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue"].ToString().Trim()))
                            dr1["thue"] = TableCT.Rows[i]["thue"].ToString().Trim();
                    }
                    // The item text comes from dien_giaii for HD1/HD4 and from ten_vt for every
                    // other type.
                    if (StartUp.M_MA_CT.Equals("HD1") || StartUp.M_MA_CT.Equals("HD4")) dr1["ten_vt"] = TableCT.Rows[i]["dien_giaii"].ToString().Trim();
                    else
                        dr1["ten_vt"] = TableCT.Rows[i]["ten_vt"].ToString().Trim();
                    // Other types default each amount to 0 and fill it only from a non-blank
                    // source value. gia2 and tien2 win over gia and tien whenever those columns
                    // exist. Example: gia2 blank and gia 100 gives gia 0, because gia is read only
                    // when gia2 is absent.
                    if (!StartUp.M_MA_CT.Equals("HD4"))
                    {
                        dr1["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();
                        // key holds stt_rec, which links every detail row to the Master row's key.
                        dr1["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim(); //De 'vao sql
                        dr1["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();
                        dr1["so_luong"] = 0;
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["so_luong"].ToString().Trim())) dr1["so_luong"] = decimal.Parse(TableCT.Rows[i]["so_luong"].ToString().Trim());
                        dr1["gia"] = 0;
                        if (TableCT.Columns.Contains("gia2"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim())) dr1["gia"] = decimal.Parse(TableCT.Rows[i]["gia2"].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim())) dr1["gia"] = decimal.Parse(TableCT.Rows[i]["gia"].ToString().Trim());
                        }
                        dr1["tien"] = 0;
                        if (TableCT.Columns.Contains("tien2"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim())) dr1["tien"] = decimal.Parse(TableCT.Rows[i]["tien2"].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim())) dr1["tien"] = decimal.Parse(TableCT.Rows[i]["tien"].ToString().Trim());

                        }
                        // tl_ck, ck and km_ck are optional in the source; a missing column or a
                        // blank value leaves 0.
                        dr1["tl_ck"] = 0;
                        if (TableCT.Columns.Contains("tl_ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tl_ck"].ToString().Trim())) dr1["tl_ck"] = decimal.Parse(TableCT.Rows[i]["tl_ck"].ToString().Trim());
                        }
                        dr1["ck"] = 0;
                        if (TableCT.Columns.Contains("ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["ck"].ToString().Trim())) dr1["ck"] = decimal.Parse(TableCT.Rows[i]["ck"].ToString().Trim());
                        }
                        dr1["km_ck"] = 0;
                        if (TableCT.Columns.Contains("km_ck"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim())) dr1["km_ck"] = decimal.Parse(TableCT.Rows[i]["km_ck"].ToString().Trim());
                        }
                    }
                    else //HD4
                    {
                        // HD4 parses so_luong and gia2 without blank checks, so both need numeric
                        // text. A blank tien2 gives 0, and the discount columns stay DBNull.
                        dr1["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();
                        dr1["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim(); //De 'vao sql
                        dr1["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();
                        dr1["so_luong"] = decimal.Parse(TableCT.Rows[i]["so_luong"].ToString().Trim());
                        dr1["gia"] = decimal.Parse(TableCT.Rows[i]["gia2"].ToString().Trim());
                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim())) dr1["tien"] = decimal.Parse(TableCT.Rows[i]["tien2"].ToString().Trim());
                        else dr1["tien"] = 0;
                    }
                    dtDetail.Rows.Add(dr1);
                    #endregion
                }
                // A discount line is appended only when the partner is not 2, the header has a
                // non-blank t_ck, the partner is 1 or M_THEM_CK_HDDT is "1", and the header
                // discount or the first line's ck_nt is non-zero. Its tien is the header t_ck even
                // when only ck_nt triggered it: t_ck 0 with ck_nt 50 adds a line with tien 0.
                if (FA11Einvoice.EInfo.Partner != 2)
                    if (TablePH.Columns.Contains("t_ck"))
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_ck"].ToString().Trim()))
                        {
                            decimal tck = decimal.Parse(TablePH.Rows[0]["t_ck"].ToString().Trim());
                            decimal tck_nt = 0;
                            // TableCT's default view is unfiltered, so index 0 is the first line
                            // of this record.
                            if (TableCT.Columns.Contains("ck_nt")) tck_nt = Convert.ToDecimal(TableCT.DefaultView[0]["ck_nt"]);
                            
                            if (FA11Einvoice.EInfo.Partner == 1 || StartUp.M_THEM_CK_HDDT == "1")
                            { 
                            if (tck != 0 || tck_nt != 0){
                            // The discount line sets only ten_vt, key and tien; it has no
                            // stt_rec0, quantity or price.
                            DataRow drI = dtDetail.NewRow();
                            drI["ten_vt"] = "Chiết khấu";
                            drI["key"] = TableCT.DefaultView[0]["stt_rec"].ToString().Trim();
                            drI["tien"] = tck;
                            dtDetail.Rows.Add(drI);}}
                        }
                #endregion
            }

            if (TablePH.Rows.Count > 0)
            {
                #region PH table
                DataRow dr2 = dtMaster.NewRow();
                ma_nt = TablePH.Rows[0]["ma_nt"].ToString().Trim();
                dr2["key"] = TablePH.Rows[0]["stt_rec"].ToString().Trim(); //De 'vao sql
                dr2["stt_rec"] = TablePH.Rows[0]["stt_rec"].ToString().Trim();
                dr2["ma_kh"] = TablePH.Rows[0]["ma_kh"].ToString().Trim();                
                dr2["ong_ba"] = TablePH.Rows[0]["ong_ba"].ToString().Trim();
                // HD7 takes the name, tax number and address from the header's _dc columns; other
                // types use the plain columns.
                dr2["ten_kh"] = StartUp.M_MA_CT.Equals("HD7") ? TablePH.Rows[0]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[0]["ten_kh"].ToString().Trim();
                if (TablePH.Columns.Contains("ten_kh_thue"))
                {
                    dr2["ten_kh_thue"] = TablePH.Rows[0]["ten_kh_thue"].ToString().Trim();
                }
                else dr2["ten_kh_thue"] = string.Empty;
                dr2["tk_nh"] = TablePH.Rows[0]["tk_nh"].ToString().Trim();
                // DateTime.Parse reads the text with the current culture. In the format, '/'
                // becomes the culture's date separator, so the Replace turns a '-' separator back
                // into '/'.
                dr2["ngay_hd"] = DateTime.Parse(TablePH.Rows[0]["ngay_ct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                dr2["ngay_lct"] = DateTime.Parse(TablePH.Rows[0]["ngay_lct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                dr2["ma_so_thue"] = StartUp.M_MA_CT.Equals("HD7") ? TablePH.Rows[0]["ma_so_thue_dc"].ToString().Trim() : TablePH.Rows[0]["ma_so_thue"].ToString().Trim();
                dr2["dia_chi"] = StartUp.M_MA_CT.Equals("HD7") ? TablePH.Rows[0]["dia_chi_dc"].ToString().Trim() : TablePH.Rows[0]["dia_chi"].ToString().Trim();
                dr2["dien_thoai"] = TablePH.Rows[0]["dien_thoai"].ToString().Trim();
                dr2["e_mail"] = TablePH.Rows[0]["e_mail"].ToString().Trim();
                dr2["ten_nh"] = TablePH.Rows[0]["ten_nh"].ToString().Trim();
                dr2["loai_kh"] = TablePH.Rows[0]["loai_kh"].ToString().Trim();
                // user_name comes from the first row of the logged-in user's info view, not from
                // the source record.
                dr2["user_name"] = StartupBase.SysObj.UserInfo.DefaultView[0]["user_name"].ToString().Trim();

                // A blank ma_tt falls back to the code GetMaHTTT returns for option M_HTTT.
                dr2["ma_tt"] = TablePH.Rows[0]["ma_tt"].ToString().Trim() == string.Empty? LorlaNor.SysFunc.GetMaHTTT(StartupBase.SysObj.GetOption("M_HTTT").ToString()) : TablePH.Rows[0]["ma_tt"].ToString().Trim();
                
                    dr2["ghi_chu0"] = TablePH.Columns.Contains("ghi_chu0") ? TablePH.Rows[0]["ghi_chu0"].ToString().Trim() : string.Empty;
                    dr2["gc_thue"] = TablePH.Columns.Contains("gc_thue") ? TablePH.Rows[0]["gc_thue"].ToString().Trim() : string.Empty;
                    // For PXF, gc_thue is overwritten from ghi_chu, or set empty when that column
                    // is absent.
                    if (StartUp.M_MA_CT.Equals("PXF")) dr2["gc_thue"] = TablePH.Columns.Contains("ghi_chu") ? TablePH.Rows[0]["ghi_chu"].ToString().Trim() : string.Empty;

                    // For st 2, 3 or 4, pattern and serial come from StartUp.qshdddt split at '|',
                    // and only when it has exactly two parts. Example: "A|B" gives A and B, while
                    // "A" or "A|B|C" gives empty strings. Other st values copy mau_hddt0 and
                    // so_seri_hddt0 from the header. DataCustomize overwrites both fields
                    // afterwards.
                    dr2["mau_hddt"] = !(st.Equals(2) || st.Equals(3) || st.Equals(4)) ? TablePH.Rows[0]["mau_hddt0"].ToString().Trim() :
                        StartUp.qshdddt.Split('|').Count()!=2 ? string.Empty : StartUp.qshdddt.Split('|')[0]; 
                    dr2["so_seri_hddt"] = !(st.Equals(2) || st.Equals(3) || st.Equals(4)) ? TablePH.Rows[0]["so_seri_hddt0"].ToString().Trim() :
                        StartUp.qshdddt.Split('|').Count() != 2 ? string.Empty : StartUp.qshdddt.Split('|')[1];
                    dr2["so_ct_hddt"] = TablePH.Rows[0]["so_ct_hddt0"].ToString().Trim();
                dr2["fax"] = TablePH.Rows[0]["fax"].ToString().Trim();
                dr2["ma_nt"] = TablePH.Rows[0]["ma_nt"].ToString().Trim();
                dr2["ty_gia"] = decimal.Parse(TablePH.Rows[0]["ty_gia"].ToString().Trim());
                //Version 6.0.6
                if (TablePH.Columns.Contains("ht_tt0")) dr2["ht_tt0"] = TablePH.Rows[0]["ht_tt0"].ToString().Trim();
                dr2["hinh_thuc_tt"] = TablePH.Rows[0]["ht_tt"].ToString().Trim();
                dr2["t_tt"] = 0;
                if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_tt"].ToString().Trim())) dr2["t_tt"] = decimal.Parse(TablePH.Rows[0]["t_tt"].ToString().Trim());
                //
                dr2["t_tien"] = 0;
                // With option M_IN_TIEN_HANG set to "1", t_tien is t_tien_sau_ck. Otherwise HD1
                // uses tien_hg and other types use t_tien2. A blank source leaves 0.
                if (StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                {
                    if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_tien_sau_ck"].ToString().Trim())) dr2["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_tien_sau_ck"].ToString().Trim());
                }
                else
                {
                    if (StartUp.M_MA_CT.Equals("HD1"))
                    {
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["tien_hg"].ToString().Trim())) dr2["t_tien"] = decimal.Parse(TablePH.Rows[0]["tien_hg"].ToString().Trim());
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_tien2"].ToString().Trim())) dr2["t_tien"] = decimal.Parse(TablePH.Rows[0]["t_tien2"].ToString().Trim());
                    }
                }
                dr2["ky"] = 0;
                // ky holds the month of ngay_lct; a date in March gives 3.
                if (!string.IsNullOrEmpty(TablePH.Rows[0]["ngay_lct"].ToString().Trim())) dr2["ky"] = decimal.Parse(DateTime.Parse(TablePH.Rows[0]["ngay_lct"].ToString().Trim()).Month.ToString());
                dr2["thue_suat"] = 0;
                // HDA, PXF, HD3 and HD7 read the rate from the header; HD1 and HD4 use the highest
                // line rate from the loop; any other type keeps 0.
                switch (StartUp.M_MA_CT)
                {
                    case "HDA":
                    case "PXF":
                    case "HD3":
                    case "HD7":
                        if (!string.IsNullOrEmpty(TablePH.Rows[0]["thue_suat"].ToString().Trim()))
                            dr2["thue_suat"] = decimal.Parse(TablePH.Rows[0]["thue_suat"].ToString().Trim());
                        break;
                    case "HD1":
                    case "HD4":
                        dr2["thue_suat"] = thue_suat_1;

                        break;
                }
                dr2["t_thue"] = 0;
                if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_thue"].ToString().Trim())) dr2["t_thue"] = decimal.Parse(TablePH.Rows[0]["t_thue"].ToString().Trim());
                dr2["t_ck"] = 0;
                if (TablePH.Columns.Contains("t_ck"))if (!string.IsNullOrEmpty(TablePH.Rows[0]["t_ck"].ToString().Trim())) dr2["t_ck"] = decimal.Parse(TablePH.Rows[0]["t_ck"].ToString().Trim());
                // loai_hd is 3 for HD3 and HD4, 4 for HD7, and 2 for every other type.
                r = 2;
                if (StartUp.M_MA_CT.Equals("HD3") || StartUp.M_MA_CT.Equals("HD4")) r = 3;
                else if (StartUp.M_MA_CT.Equals("HD7")) r = 4;
                dr2["loai_hd"] = r;
                // m is the header's ma_thue when that column exists; otherwise it keeps the code
                // of the highest-rate HD1/HD4 line, or stays empty.
                if (TablePH.Columns.Contains("ma_thue")) m = TablePH.Rows[0]["ma_thue"].ToString().Trim();
                // A no-tax code sets thue_suat to -1 and t_thue to M_TIEN_0_THUE read as an int.
                // If that option is empty, t_thue stays -1; if it is non-numeric, TryParse sets it
                // to 0.
                if (m.Equals(StartUp.M_KHONG_THUE))
                {
                    dr2["thue_suat"] = -1;
                    int tk0 = -1;
                    if (StartUp.M_TIEN_0_THUE != string.Empty) int.TryParse(StartUp.M_TIEN_0_THUE, out tk0);
                    dr2["t_thue"] = tk0;

                }
                // The amount in words comes from the Read routine named in the module string. It
                // receives the language, the TableNTInfo rows, the currency (VND when ma_nt is
                // blank) and t_tt as a double.
                string t_tt_in_word = StartUp.CallModule("SmLib.dll;SmLib.DocSo;Read", new object[] { JalroTra.StartupBase.M_LAN, StartUp.DsTrans.Tables["TableNTInfo"].Rows, ma_nt.Trim().Equals("") ? "VND" : ma_nt, Convert.ToDouble(dr2["t_tt"].ToString()), false })
                    .ToString();
                dr2["t_tt_in_word"] = t_tt_in_word;
                // The row is added before the loai_kh rules below, which edit dtMaster.Rows[0] in
                // place. Index 0 is this row only because CreateStruct left Master empty.
                dtMaster.Rows.Add(dr2);

                // loai_kh 0: ten_kh becomes ten_kh_thue, or "-" when ong_ba is non-blank and
                // equals ten_kh_thue. loai_kh 1 with ma_so_thue "-": the tax number is cleared,
                // and ten_kh becomes "-" when it equals a non-blank ong_ba. Any other value
                // changes nothing.
                string m1 = dtMaster.Rows[0]["loai_kh"].ToString().Trim();
                switch (m1)
                {
                    case "0":
                        var m2 = dtMaster.Rows[0]["ma_so_thue"].ToString().Trim();
                        dtMaster.Rows[0]["ten_kh"] = dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim();
                        if (!dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                        {
                            if (dtMaster.Rows[0]["ong_ba"].ToString().Trim() == dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim())
                            {
                                dtMaster.Rows[0]["ten_kh"] = "-";
                            }
                        }
                        break;
                    case "1":
                         if (dtMaster.Rows[0]["ma_so_thue"].ToString().Trim().Equals("-"))
                         {
                             if (dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                             {
                                 dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                             }
                             else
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
                        break;
                }
                #endregion
            }
            
            
            // DataCustomize edits data in place and returns the same object, so this assignment
            // keeps the reference unchanged.
            data = DataCustomize(data, ds1);
        }

	/// <summary>
	/// Adds configured extra columns and sets the invoice pattern, serial and number on the first
	/// Master row, so Master must hold a row. Options M_INV_CUS_PH and M_INV_CUS_CT hold
	/// ';'-separated column names. Each name must exist in the matching filtered source table, and
	/// the new column takes that column's type.
	/// </summary>
	private static DataSet DataCustomize(DataSet data0, DataSet dsFilter)
        {
            string alist;
            string mlist;
            Type coltype;
            #region custom data phuc vu version http: divisor, services: multiCompany

            alist = StartupBase.SysObj.GetOption("M_INV_CUS_PH").ToString().Trim();   //Master
            mlist = StartupBase.SysObj.GetOption("M_INV_CUS_CT").ToString().Trim(); //Detail          
            string[] alistc = alist.Split(';');
            string[] mlistc = mlist.Split(';');

            // An empty option still splits into one empty name, so the string comparison, not the
            // count, is what skips it.
            if (alistc.Count() > 0 && alist != string.Empty)
            {
                if (data0.Tables.Contains("Master"))
                {
                    foreach (string colum2 in alistc)
                    {
                        // Master columns that already exist keep the values PrepareData wrote;
                        // only newly added columns are copied from the source's first header row.
                        // Example: "ma_kh;abc" leaves ma_kh alone and adds and fills abc.
                        if (!data0.Tables["Master"].Columns.Contains(colum2))
                        {
                            coltype = dsFilter.Tables[0].Columns[colum2].DataType;
                            data0.Tables["Master"].Columns.Add(colum2, coltype);
                            data0.Tables["Master"].Rows[0][colum2] = dsFilter.Tables[0].Rows[0][colum2];
                        }

                    }
                }
            }

            if (mlistc.Count() > 0 && mlist != string.Empty)
            {
                if (data0.Tables.Contains("detail"))
                {
                    int num = 0;
                    num = data0.Tables["detail"].Rows.Count;

                    // Unlike Master, detail values are copied below for every listed column,
                    // whether it already existed or was just added.
                    foreach (string colum1 in mlistc)
                    {
                        if (!data0.Tables["detail"].Columns.Contains(colum1))
                        {
                            coltype = dsFilter.Tables[1].Columns[colum1].DataType;
                            data0.Tables["detail"].Columns.Add(colum1, coltype);
                        }
                    }

                    // Rows pair by position: detail row i takes source line i, up to the smaller
                    // count. Three source lines plus a discount line give 4 and 3, so the discount
                    // row gets no copied values.
                    for (int i = 0; i < num && i < dsFilter.Tables[1].Rows.Count; i++)
                    {

                        foreach (string colum1 in mlistc)
                        {
                            data0.Tables["detail"].Rows[i][colum1] = dsFilter.Tables[1].Rows[i][colum1];
                        }

                    }
                }
            }

            // The three header fields are set here in every case. mau_hddt comes from
            // StartUp.pattern and so_seri_hddt from StartUp.serial, replacing PrepareData's
            // values. so_ct_hddt comes from the source header's so_ct_hddt column, which must
            // therefore exist.
            if (!data0.Tables["Master"].Columns.Contains("mau_hddt"))
            {
                coltype = dsFilter.Tables[0].Columns["mau_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("mau_hddt", coltype);
            }

            data0.Tables["Master"].Rows[0]["mau_hddt"] = StartUp.pattern;

            if (!data0.Tables["Master"].Columns.Contains("so_seri_hddt"))
            {
                coltype = dsFilter.Tables[0].Columns["so_seri_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_seri_hddt", coltype);
            }

            data0.Tables["Master"].Rows[0]["so_seri_hddt"] = StartUp.serial;

            if (!data0.Tables["Master"].Columns.Contains("so_ct_hddt"))
            {
                coltype = dsFilter.Tables[0].Columns["so_ct_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_ct_hddt", coltype);
            }
            data0.Tables["Master"].Rows[0]["so_ct_hddt"] = dsFilter.Tables[0].Rows[0]["so_ct_hddt"];
            #endregion 

            // Returns the same DataSet it received, now changed in place.
            return data0;
        }



    }
}
