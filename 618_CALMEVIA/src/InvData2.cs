/*
 * Turns the tagged vouchers of a source DataSet into a two-table invoice DataSet: a Master table
 * with one row per voucher, and a detail table with one row per voucher line plus added discount,
 * note and text rows. The shape depends on partner numbers and system options. CreateStruct must
 * run first, because it creates the empty dtMaster and dtDetail inside the static data set that
 * PrepareData fills. PrepareData keeps its filtered source rows in the static TablePH and TableCT,
 * which GetThueSuat reads. It also keeps a copy of those rows, taken before its tax and sign
 * edits, for DataCustomize, DataCustomize2 and the option-driven text rows. It then passes the set
 * through InvoiceIssuer steps and an optional plug-in loaded by Process, and leaves the result in
 * the static data field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using JalroTra;
using LorlaNor;
using FA11Einvoice;
using FastEInvoiceService;
using SmErrorLib;
using System.Data.SqlClient;
using SysData = JalroTra.Sys.Data;
using InvoiceIssuer = CALMEVIA.CALMEVIA;

namespace CALMEVIA
{
    /// <summary>
    /// All state lives in static fields, so only one batch can be prepared at a time. PrepareData
    /// finds each master row by its position in dtMaster, so it needs the empty tables that a fresh
    /// CreateStruct call provides before each batch.
    /// </summary>
    class InvData2
    {
        #region Fields         

        /// <summary>
        /// Output master rows, one per tagged voucher, in TablePH order. CreateStruct puts this
        /// same table object into data, so rows added here are the rows of data's Master table.
        /// </summary>
        public static DataTable dtMaster;
        /// <summary>
        /// Output detail rows, each linked to its master row through the key column, which holds
        /// the voucher's stt_rec. Besides one row per source line, it receives discount rows,
        /// gc_dc_hddt note rows and option-driven text rows.
        /// </summary>
        public static DataTable dtDetail;
        /// <summary>
        /// Output set returned through this field. PrepareData reassigns it from DataCustomize, the
        /// InvoiceIssuer steps and the plug-in, so afterwards it holds whatever the last of these
        /// returned.
        /// </summary>
        public static DataSet data;
        /// <summary>
        /// Tagged master rows of the current PrepareData input. PrepareData edits them in place:
        /// ten_kh for some codes, and ma_thue for HD4 and HD5.
        /// </summary>
        public static DataTable TablePH;
        /// <summary>
        /// Lines of the tagged vouchers. PrepareData fills missing tax codes, flips the sign of
        /// ma_loai 90 lines and reads it throughout. GetThueSuat filters it by stt_rec, so it only
        /// works after PrepareData has set this field.
        /// </summary>
        public static DataTable TableCT;
        /// <summary>
        /// Name/value rows built only for partner 4 and added to data as a third table named
        /// option.
        /// </summary>
        public static DataTable TableOption;
        #endregion

        #region Methods
        /// <summary>
        /// Builds new master and detail tables for statement type st and places them in a new data
        /// set. Which columns exist depends on st, EInfo.Partner, M_NHIEU_TS, Type_HD, the voucher
        /// codes in DsTrans and the 635 settings. PrepareData writes several columns only under the
        /// same tests, so adding or dropping a column here must be matched there. Columns added
        /// without a type hold strings.
        /// </summary>
        public static void CreateStruct(int st)
        {
            dtMaster = new DataTable("Master");            
            dtDetail = new DataTable("detail");
            data = new DataSet();
            data.Tables.Add(dtMaster);
            data.Tables.Add(dtDetail);

            #region Master
            // PrepareData writes the voucher's stt_rec into both key and stt_rec. DataCustomize
            // matches master rows on stt_rec, while detail rows match their master through key.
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
            // These columns are typed decimal, so values written into them must convert to
            // decimal. Text that does not convert makes the assignment throw.
            dtMaster.Columns.Add("t_tt", typeof(decimal));
            dtMaster.Columns.Add("t_tien", typeof(decimal));
            // Partner 4 gets buyer identity columns and gc_td4 to gc_td9. PrepareData copies these
            // from TablePH under the same partner test, so partner 4 source masters must carry all
            // of them.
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
            // With M_NHIEU_TS set to 1, the master gets one tax total per group. DefaultValue 0
            // makes every new master row start these at 0. PrepareData then overwrites them from
            // the per-voucher totals it kept in d_thueRec.
            if (InvoiceIssuer.M_NHIEU_TS == 1)
            {
                DataColumn dataColumnt_thuefree = new DataColumn("t_thuefree", typeof(decimal));
                dataColumnt_thuefree.DefaultValue = 0;
                DataColumn dataColumnt_thue0 = new DataColumn("t_thue0", typeof(decimal));
                dataColumnt_thue0.DefaultValue = 0;
                DataColumn dataColumnt_thue5 = new DataColumn("t_thue5", typeof(decimal));
                dataColumnt_thue5.DefaultValue = 0;
                DataColumn dataColumnt_thue35 = new DataColumn("t_thue35", typeof(decimal));
                dataColumnt_thue35.DefaultValue = 0;
                DataColumn dataColumnt_thue07 = new DataColumn("t_thue07", typeof(decimal));
                dataColumnt_thue07.DefaultValue = 0;
                DataColumn dataColumnt_thue8 = new DataColumn("t_thue8", typeof(decimal));
                dataColumnt_thue8.DefaultValue = 0;
                //---
                dtMaster.Columns.Add(dataColumnt_thuefree);
                dtMaster.Columns.Add(dataColumnt_thue0);
                dtMaster.Columns.Add(dataColumnt_thue5);
                dtMaster.Columns.Add(dataColumnt_thue35);
                dtMaster.Columns.Add(dataColumnt_thue07);
                dtMaster.Columns.Add(dataColumnt_thue8);
            }
            dtMaster.Columns.Add("t_thue", typeof(decimal));
            dtMaster.Columns.Add("t_ck", typeof(decimal));
            dtMaster.Columns.Add("thue_suat", typeof(decimal));
            // ky receives the month number of ngay_lct (1 to 12), or 0 when ngay_lct is empty.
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
            dtMaster.Columns.Add("ty_gia",typeof(decimal));            
            // PrepareData sets loai_ph_ck to 1 on every master row.
            dtMaster.Columns.Add("loai_ph_ck", typeof(int));
            // st 9 adds ghi_chu_huy, and st 3 and 4 add ghi_chu_dc and ngay_hddt0. PrepareData
            // itself writes none of these.
            if (st.Equals(9))  dtMaster.Columns.Add("ghi_chu_huy");
            if (st.Equals(4) || st.Equals(3)) {
                dtMaster.Columns.Add("ghi_chu_dc");
                dtMaster.Columns.Add("ngay_hddt0");
            }
            // For ISSUE batches, PrepareData copies each of these columns from the same-named
            // TablePH column under the same Type_HD test. ISSUE source masters must carry them
            // all.
            if (InvoiceIssuer.Type_HD.Equals("ISSUE"))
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
            #endregion Master

            #region Detail
            dtDetail.Columns.Add("key");
            dtDetail.Columns.Add("stt", typeof(int));
            dtDetail.Columns.Add("stt_rec0");
            dtDetail.Columns.Add("ma_vt");
            dtDetail.Columns.Add("ten_vt");
            dtDetail.Columns.Add("dvt");
            dtDetail.Columns.Add("so_luong",typeof(decimal));
            dtDetail.Columns.Add("gia",typeof(decimal));
            dtDetail.Columns.Add("tien",typeof(decimal));
            dtDetail.Columns.Add("thue",typeof(decimal));
            dtDetail.Columns.Add("tl_ck", typeof(decimal));
            dtDetail.Columns.Add("ck", typeof(decimal));
            dtDetail.Columns.Add("km_ck", typeof(decimal));
            // PrepareData sets is_tax to true on every source line.
            dtDetail.Columns.Add("is_tax", typeof(bool));            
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
            // Adds thue_suati when the partner is 4 or when any voucher code in the first DsTrans
            // table passes IsNhieuts. The break stops after the first hit, because adding the same
            // column name twice throws DuplicateNameException.
            foreach (DataRow dr in InvoiceIssuer.DsTrans.Tables[0].Rows)
            {
                if (EInfo.Partner == 4 || InvoiceIssuer.IsNhieuts(dr["ma_ct"].ToString().Trim()))
                {
                    dtDetail.Columns.Add("thue_suati", typeof(decimal)); break;
                }
            }
            // loai_dc exists only for st 3, and PrepareData does not fill it.
            if (st.Equals(3)) dtDetail.Columns.Add("loai_dc", typeof(int));
            // xu_ly exists only for a partner listed in NCC635 with M_SD_QD635 set to 1.
            // PrepareData writes xu_ly under this same test, and its partner 4 writes check for
            // the column first. Changing this test therefore means changing those writes.
            if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1"))
            {
                dtDetail.Columns.Add("xu_ly");
            }
            // t_tt exists only for partners 5 and 1. PrepareData writes it under the same test.
            if (EInfo.Partner == 5 || EInfo.Partner == 1)
                dtDetail.Columns.Add("t_tt", typeof(decimal));
            // PrepareData fills ma_loai only for source lines of type 90 or 05. All other rows
            // leave it empty.
            dtDetail.Columns.Add("ma_loai");
            #endregion Detail
        }

        /// <summary>
        /// Gives one tax rate for a multi-rate voucher from its TableCT lines. The result is the
        /// highest rate found, or -1, -2 or -3 when a line carries M_KHONG_THUE, M_KO_TINH_THUE or
        /// M_THUE_THUHO as its code and no later line raises it again. A line without ma_thue_i
        /// counts as -9 in the starting value.
        /// </summary>
        public static Decimal GetThueSuat(DataRow dr)
        {
            Decimal x_Thue = -9;
            // CopyToDataTable throws InvalidOperationException when no line has this stt_rec, so
            // the voucher must have at least one line. Field<string> also requires stt_rec to be a
            // string column.
            DataTable x_TableCT = TableCT.AsEnumerable().Where(x => x.Field<string>("stt_rec") == dr["stt_rec"].ToString()).CopyToDataTable();
            // The starting value is the lowest line rate, with a codeless line counted as -9. The
            // loop below can only raise it or replace it with a marker. Example: lines at 5 and 10
            // start at 5, and the loop then lifts the value to 10.
            x_Thue = x_TableCT.Rows.Cast<DataRow>().Min(x => string.IsNullOrEmpty(x["ma_thue_i"].ToString().Trim()) ? -9 : SysData.ToDec(x["thue_suati"]));
            for (int i = 0; i < x_TableCT.Rows.Count; i++)
            {
                decimal y = 0;                
                string mathuei = x_TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                string thuesuati = x_TableCT.Rows[i]["thue_suati"].ToString().Trim();
                // TryParse leaves y at 0 for text that is not a number, so such a line counts as
                // rate 0.
                decimal.TryParse(thuesuati, out y);
                if (y > x_Thue)
                    x_Thue = y;
                // The marker is overwritten again whenever a later line has a higher parsed rate,
                // so line order matters. Example: a line coded M_KHONG_THUE at rate 0 followed by
                // a line coded 10 at rate 10 goes to -1 and then 10. In the opposite order the
                // first line lifts the value to 10 and the second sets -1, which is returned.
                if (!string.IsNullOrEmpty(mathuei) && mathuei == InvoiceIssuer.M_KHONG_THUE.Trim())
                    x_Thue = -1;
                if (!string.IsNullOrEmpty(mathuei) && mathuei == InvoiceIssuer.M_KO_TINH_THUE.Trim())
                    x_Thue = -2;
                //Thuế thu hộ
                if (!string.IsNullOrEmpty(mathuei) && mathuei == InvoiceIssuer.M_THUE_THUHO.Trim())
                    x_Thue = -3;
            }
            return x_Thue;
        }

        /// <summary>
        /// When not empty, partner 4 output carries this value as the invoiceKey option row.
        /// PrepareData only reads it.
        /// </summary>
        public static string InvoiceKey = string.Empty;
        /// <summary>
        /// Fills dtMaster and dtDetail from the tagged vouchers of ds: table 0 holds masters with a
        /// tag column, and table 1 holds lines joined on stt_rec. The steps run in this order: pick
        /// and adjust the source rows, walk each voucher's lines to build detail rows plus
        /// per-voucher tax codes and totals, build one master row per voucher from those results,
        /// then run the customizers, InvoiceIssuer steps and the plug-in. CreateStruct with the
        /// same st must run just before this.
        /// </summary>
        public static void PrepareData(DataSet ds, int st)
        {
            DataSet dataSet = new DataSet();                        
            // Field<Boolean> throws on a null tag, and CopyToDataTable throws when no row is
            // tagged. The caller must tag at least one voucher.
            TablePH = ds.Tables[0].AsEnumerable().Where(x => x.Field<Boolean>("tag")).CopyToDataTable();
            // Keeps lines whose stt_rec equals a tagged voucher's stt_rec, comparing untrimmed
            // text; later matches trim both sides. This throws when the tagged vouchers have no
            // lines at all.
            TableCT = ds.Tables[1].Rows.Cast<DataRow>().Where(a => TablePH.Rows.Cast<DataRow>().Any(b => a["stt_rec"].ToString() == b["stt_rec"].ToString())).CopyToDataTable();
            if ((InvoiceIssuer.Type_HD.Equals("ISSUE")))
            {
                // The test reads the batch-wide VoucherCode, not each row's ma_ct. When the batch
                // is PXV or PXE, every tagged row gets a dash in whichever of ten_kh and ten_kh2
                // exist.
                if ((InvoiceIssuer.VoucherCode.Equals("PXV") || InvoiceIssuer.VoucherCode.Equals("PXE")))
                {
                    for (int i = 0; i < TablePH.Rows.Count; i++)
                    {
                        if (TablePH.Columns.Contains("ten_kh")) TablePH.Rows[i]["ten_kh"] = "-";
                        if (TablePH.Columns.Contains("ten_kh2")) TablePH.Rows[i]["ten_kh2"] = "-";
                    }
                    TablePH.AcceptChanges();
                }
            }
            if (InvoiceIssuer.Type_HD.Equals("INVOICES"))
            {
                // For INVOICES, voucher codes in this list show ten_kh_hddt in place of ten_kh.
                // Each tagged row with a listed code rewrites every row sharing that code, so a
                // repeated code redoes the same writes. Tables lacking either column keep ten_kh.
                string[] x_ArrCTMaster = new string[10] { "HDA", "HD1", "HDS", "HD3", "HD8", "HD4", "PNF", "HD5", "HDR", "PXF" };
                foreach (DataRow dr in TablePH.Rows)
                {
                    string ma_ct_tmp = dr["ma_ct"].ToString();
                    if (x_ArrCTMaster.Any(x => x == ma_ct_tmp))
                    {
                        for (int i = 0; i < TablePH.Rows.Count; i++)
                        {
                            if (TablePH.Columns.Contains("ten_kh") && TablePH.Rows[i]["ma_ct"].ToString().Equals(ma_ct_tmp))
                                if (TablePH.Columns.Contains("ten_kh_hddt"))
                                    TablePH.Rows[i]["ten_kh"] = TablePH.Rows[i]["ten_kh_hddt"];
                        }
                        TablePH.AcceptChanges();
                    }
                }
            }
            //----
            string tmp_ma_nt0 = string.Empty;
            // d_ctThue holds the tax code being built for the current voucher. It is keyed by
            // voucher code and reset to empty for each voucher. d_ctThueRec and d_thueRec keep
            // each voucher's final code and its six totals by trimmed stt_rec, for use in the
            // master pass.
            Dictionary<string, string> d_ctThue = new Dictionary<string, string>();
            Dictionary<string, string> d_ctThueRec = new Dictionary<string, string>();
            // The array order is thuekt, thue0, thue5, thue35, thue07, thue8. The master pass
            // unpacks the array in that same order.
            Dictionary<string, decimal[]> d_thueRec = new Dictionary<string, decimal[]>();

            //---
            decimal thue_suati = 0;
            decimal thue_truoc_ck = 0;
            //Thue khong thue
            decimal thuekt = -1;
            //
            decimal thue0 = 0;
            // thuekt and the thue* totals are reset for each voucher and kept by stt_rec, so each
            // master row receives its own voucher's totals, and thuekt holds the last special
            // code seen in that voucher (-1 if none).
            decimal thue35 = 0;
            decimal thue07 = 0;
            decimal thue5 = 0;
            decimal thue8 = 0;
            // dataSet is a snapshot of the tagged rows. It is taken after the ten_kh edits above
            // but before the tax-code defaults, the ma_loai 90 sign flips and the ma_thue writes
            // below. The M_ADD_PO_HDDT rows, DataCustomize and DataCustomize2 read from it, so
            // they see line values without those later edits.
            dataSet.Tables.Clear();
            dataSet.Tables.Add(TablePH.Copy());
            dataSet.Tables.Add(TableCT.Copy());
            // Partner 4 adds an option table to data, which needs the data set from CreateStruct.
            // Reusing one data set for two PrepareData calls would add a second table named
            // option, which DataSet rejects.
            if (EInfo.Partner == 4)
            {
                TableOption = new DataTable("option");
                TableOption.Columns.Add("name");
                TableOption.Columns.Add("value");
                if (InvoiceKey != string.Empty)
                {
                    TableOption.Rows.Add(new Object[] { "invoiceKey", InvoiceKey });
                }
                // The series code comes from the first tagged row.
                InvoiceIssuer.M_MA_QS = TablePH.Rows[0]["ma_qs"].ToString().Trim();
                // GetQsEx returns an array whose first item is a flag. When the flag is true,
                // invoiceForm and invoiceSerial come from items 2 and 3 and voucherBook is empty.
                // Otherwise voucherBook comes from item 1 and the other two are empty.
                Object[] dt = FInvoice.GetQsEx(InvoiceIssuer.M_MA_QS);
                if (JalroTra.Sys.Data.ToBool(dt[0]))
                {
                    TableOption.Rows.Add(new Object[] { "voucherBook", "" });
                    TableOption.Rows.Add(new Object[] { "invoiceForm", (string)dt[2] });
                    TableOption.Rows.Add(new Object[] { "invoiceSerial", (string)dt[3] });
                }
                else
                {
                    TableOption.Rows.Add(new Object[] { "voucherBook", (string)dt[1] });
                    TableOption.Rows.Add(new Object[] { "invoiceForm", "" });
                    TableOption.Rows.Add(new Object[] { "invoiceSerial", "" });
                }
                data.Tables.Add(TableOption);
            }
            // For INVOICES, a line with neither ma_thue_i nor thue_suati gets code KT and rate -1,
            // so the rate scans below see -1 rather than an empty value. A partner 4 HD7 line
            // instead gets only rate -9 and keeps an empty code.
            if (InvoiceIssuer.Type_HD.Equals("INVOICES"))
            {
                foreach (DataRow dr in TablePH.Rows)
                {
                    string tmp_maCT = dr["ma_ct"].ToString().Trim();
                    string tmp_key = dr["stt_rec"].ToString().Trim();
                    foreach (DataRow dr0 in TableCT.Rows)
                    {
                        if (!dr0["stt_rec"].ToString().Trim().Equals(tmp_key)) continue;
                        if (String.IsNullOrEmpty(dr0["ma_thue_i"].ToString().Trim()) && String.IsNullOrEmpty(dr0["thue_suati"].ToString().Trim()))
                        {
                            if (!((EInfo.Partner == 4 && tmp_maCT == "HD7")))
                            {
                                dr0["ma_thue_i"] = "KT";
                                dr0["thue_suati"] = "-1";
                            }
                            else
                                dr0["thue_suati"] = "-9";
                        }
                    }
                }
                TableCT.AcceptChanges();
            }
            //-----------
            bool flagNCC635 = TableCT.Columns.Contains("ma_loai");
            int notrows_ct = TableCT.Rows.Count;
            if (notrows_ct > 0)
            {
                // One pass per tagged voucher, in TablePH order. Each pass scans all of TableCT
                // and skips other vouchers' lines. Detail rows therefore come out grouped by
                // voucher, each group followed by its discount, note and text rows.
                foreach (DataRow drPH in TablePH.Rows)
                {
                    string tmp_ma_ct = drPH["ma_ct"].ToString().Trim();
                    string cur_STT_REC = drPH["stt_rec"].ToString().Trim();
                    // d_ctThue is keyed by voucher code and is cleared for each voucher; the
                    // result of each voucher is kept by stt_rec in d_ctThueRec.
                    d_ctThue[tmp_ma_ct] = "";
                    thuekt = -1; thue0 = 0; thue35 = 0; thue07 = 0; thue5 = 0; thue8 = 0;
                    //tinh toan % thue gtgt
                    thue_suati = TableCT.Rows
                        .OfType<DataRow>()
                        .Where(x => x["stt_rec"].ToString().Trim().Equals(cur_STT_REC))
                        .Min(x => SysData.ToDec(x["thue_suati"]));

                    // vat0 counts this voucher's source lines and supplies stt. Just before this,
                    // thue_suati is set to the voucher's lowest line rate; Min throws on an empty
                    // sequence, so every tagged voucher needs at least one line. That lowest rate
                    // is the floor for the multi-rate test below.
                    int vat0 = 0;
                    for (int i = 0; i < notrows_ct; i++)
                    {
                        if (!TableCT.Rows[i]["stt_rec"].ToString().Trim().Equals(cur_STT_REC)) continue;

                        // A ma_loai 90 line has tien2 and tien_nt2 negated and its tax zeroed in
                        // TableCT itself, before the values are copied into the detail row. The
                        // detail row therefore carries the negative amount, while the snapshot
                        // keeps the original sign.
                        if (flagNCC635 && TableCT.Rows[i]["ma_loai"].ToString().Trim() == "90")
                        {
                            if (TableCT.Columns.Contains("tien2"))
                                TableCT.Rows[i]["tien2"] = -InvoiceIssuer.ParseDecimal(TableCT.Rows[i]["tien2"],0);
                            if (TableCT.Columns.Contains("tien_nt2"))
                                TableCT.Rows[i]["tien_nt2"] = -InvoiceIssuer.ParseDecimal(TableCT.Rows[i]["tien_nt2"],0);
                            if (TableCT.Columns.Contains("thue"))
                                TableCT.Rows[i]["thue"] = 0;
                            if (TableCT.Columns.Contains("thue_nt"))
                                TableCT.Rows[i]["thue_nt"] = 0;
                        }

                        // For multi-rate voucher codes, only a line whose rate is at least the
                        // highest rate seen so far can change the voucher's code. The surviving
                        // code therefore belongs to a highest-rate line. An empty ma_thue_i sets
                        // KT only while no code has been chosen, except for partner 4 HD7.
                        if (InvoiceIssuer.IsNhieuts(tmp_ma_ct) && SysData.TryToDec(TableCT.Rows[i]["thue_suati"].ToString().Trim()) >= thue_suati)
                        {
                            thue_suati = SysData.TryToDec(TableCT.Rows[i]["thue_suati"].ToString().Trim());
                            if (string.IsNullOrEmpty(TableCT.Rows[i]["ma_thue_i"].ToString().Trim()) && d_ctThue[tmp_ma_ct] == "")
                            {
                                if (!((EInfo.Partner == 4 && tmp_ma_ct == "HD7")))
                                {
                                    d_ctThue[tmp_ma_ct] = "KT";
                                }
                            }
                            else
                            {
                                // 00 is taken only when the current code does not parse as a
                                // number above 0. It never replaces a positive code such as 05.
                                if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim() == "00")
                                {
                                    decimal temp_dr_tmp_ma_ct = 0;
                                    decimal.TryParse(d_ctThue[tmp_ma_ct], out temp_dr_tmp_ma_ct);
                                    if ((temp_dr_tmp_ma_ct > 0))
                                    {
                                    }
                                    else
                                    {
                                        d_ctThue[tmp_ma_ct] = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                    }
                                }
                                else
                                {
                                    // Other codes are compared as numbers. Example: current 05 and
                                    // a line coded 10 give 10 > 0 and 10 >= 5, so the code becomes
                                    // 10; a later 05 line keeps 10. A code that does not parse
                                    // counts as 0. It replaces a current code that also counts as
                                    // 0 through the equality test, except a current 00, but it
                                    // never replaces a positive code.
                                    decimal temp_ma_thue_i = 0;
                                    decimal.TryParse(TableCT.Rows[i]["ma_thue_i"].ToString().Trim(), out temp_ma_thue_i);
                                    decimal temp_dr_tmp_ma_ct1 = 0;
                                    decimal.TryParse(d_ctThue[tmp_ma_ct], out temp_dr_tmp_ma_ct1);
                                    if ((temp_ma_thue_i == temp_dr_tmp_ma_ct1 && d_ctThue[tmp_ma_ct] != "00"))
                                    {
                                        d_ctThue[tmp_ma_ct] = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                    }
                                    else
                                    {
                                        if (temp_ma_thue_i > 0 && temp_ma_thue_i >= temp_dr_tmp_ma_ct1)
                                        {
                                            d_ctThue[tmp_ma_ct] = TableCT.Rows[i]["ma_thue_i"].ToString().Trim();
                                        }                                        
                                    }
                                }
                            }
                            thue_truoc_ck = SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                            // For HD4 and HD5, the master's ma_thue takes the code of the last
                            // line that passes the rate test. This writes TablePH, so TablePH
                            // needs a ma_thue column for these codes.
                            if (tmp_ma_ct.Equals("HD4") || tmp_ma_ct.Equals("HD5")) TablePH.Rows[TablePH.Rows.IndexOf(drPH)]["ma_thue"] = TableCT.Rows[i]["ma_thue_i"];
                        }
                        // The detail row is built from dtDetail's schema and filled field by
                        // field. It is added only at the end of the line's pass, after stt is set.
                        DataRow temp_2 = dtDetail.NewRow();
                        if (TableCT.Columns.Contains("ma_vt"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["ma_vt"].ToString().Trim())) temp_2["ma_vt"] = TableCT.Rows[i]["ma_vt"].ToString().Trim();
                        }
                        // xu_ly starts at 1 and is then overwritten in order by: the adjustment
                        // rule, the is_dc2ckck rule, km_ck codes 1 to 4 (which give 2), the HD7
                        // rule, and the partner 4 rules. The last rule that matches wins. Example:
                        // an HD3 line with empty stt_rec_hdb, for a partner other than 4, gets 3.
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1"))
                        {
                            temp_2["xu_ly"] = "1";
                            //Kiểm tra nếu là hóa đơn điều chỉnh thì sẽ gán xulicuaod  =3
                            if ((tmp_ma_ct == "HD3" || tmp_ma_ct == "HD4" || tmp_ma_ct == "PNF" || tmp_ma_ct == "HD5") && string.IsNullOrEmpty(TableCT.Rows[i]["stt_rec_hdb"].ToString().Trim()))
                            {
                                if (EInfo.Partner == 4 && InvoiceIssuer.M_AP_CK_CK == "1")
                                    temp_2["xu_ly"] = "1";
                                else 
                                    temp_2["xu_ly"] = "3";

                            }
                            if (TableCT.Columns.Contains("is_dc2ckck"))
                                if (JalroTra.Sys.Data.ToBool(TableCT.Rows[i]["is_dc2ckck"]) && InvoiceIssuer.M_AP_CK_CK == "1")
                                {
                                    if (EInfo.Partner == 4)
                                        temp_2["xu_ly"] = "1";
                                    else
                                        temp_2["xu_ly"] = "3";
                                }
                        }
                        //---
                        if (EInfo.Partner == 4 || InvoiceIssuer.IsNhieuts(tmp_ma_ct))
                            if (TableCT.Columns.Contains("thue_suati"))
                            {
                                // The line rate is copied only when the source rate is not empty.
                                // The three special codes replace it with -1, -2 and -3, the same
                                // markers GetThueSuat returns. This needs the detail thue_suati
                                // column that CreateStruct adds for partner 4 or a multi-rate code
                                // in DsTrans.
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue_suati"].ToString().Trim()))
                                {
                                    if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(InvoiceIssuer.M_KHONG_THUE))
                                        temp_2["thue_suati"] = -1;
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(InvoiceIssuer.M_KO_TINH_THUE))
                                        temp_2["thue_suati"] = -2;
                                    else if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(InvoiceIssuer.M_THUE_THUHO))
                                        temp_2["thue_suati"] = -3;
                                    else
                                        temp_2["thue_suati"] = TableCT.Rows[i]["thue_suati"].ToString().Trim();
                                }
                            }
                        if (TableCT.Columns.Contains("thue"))
                        {
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["thue"].ToString().Trim()))
                            {
                                // This currency test recurs throughout. When the voucher's ma_nt
                                // differs from BaseCurrencyCode and M_RELEASED_FC is 1, the _nt
                                // columns are used; otherwise the base columns are used. Example:
                                // base VND, ma_nt USD and M_RELEASED_FC 1 take thue_nt, while
                                // M_RELEASED_FC 0 takes thue.
                                if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))

                                    temp_2["thue"] = TableCT.Rows[i]["thue_nt"].ToString().Trim();

                                else

                                    temp_2["thue"] = TableCT.Rows[i]["thue"].ToString().Trim();
                            }
                            // The group totals always sum the base thue column, whatever currency
                            // the detail rows use. With M_TACHGOP_3507 at 0: code 05 or rate 3.5
                            // goes to thue5; codes 8 and 10 and rate 7 all go to thue8; thue35 and
                            // thue07 stay 0. A special code only sets thuekt. The tests run in
                            // order, so a special code wins over any rate test.
                            if (InvoiceIssuer.M_TACHGOP_3507 == 0)
                            {
                                if (TableCT.Columns.Contains("ma_thue_i"))
                                {
                                    if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(InvoiceIssuer.M_KHONG_THUE))
                                    {
                                        thuekt = -1;
                                    }
                                    else
                                        if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(InvoiceIssuer.M_KO_TINH_THUE))
                                    {
                                        thuekt = -2;
                                    }
                                    else
                                        if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(InvoiceIssuer.M_THUE_THUHO))
                                        {
                                            thuekt = -3;
                                        }
                                        else
                                        if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("00"))
                                            thue0 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                        else
                                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("05") || TableCT.Rows[i]["thue_suati"].ToString().Trim().Equals("3.5"))
                                            thue5 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                        else
                                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("8"))
                                            thue8 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                        else
                                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("10") || TableCT.Rows[i]["thue_suati"].ToString().Trim().Equals("7"))
                                            thue8 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                }
                            }
                            else
                            {
                                // With any other M_TACHGOP_3507 value, only codes are checked.
                                // Codes M_THUE_TS_35 and M_THUE_TS_07 get their own totals, 05
                                // goes to thue5, and 8 and 10 both go to thue8. Example: a line
                                // coded 05 with thue 50 and a line coded 8 with thue 80 give thue5
                                // 50 and thue8 80.
                                if (TableCT.Columns.Contains("ma_thue_i"))
                                {
                                    if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(InvoiceIssuer.M_KHONG_THUE))
                                    {
                                        thuekt = -1;
                                    }
                                    else
                                        if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(InvoiceIssuer.M_KO_TINH_THUE))
                                    {
                                        thuekt = -2;
                                    }
                                    else
                                        if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals(InvoiceIssuer.M_THUE_THUHO))
                                        {
                                            thuekt = -3;
                                        }
                                        else
                                        if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("00"))
                                            thue0 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                        else
                                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals((string)InvoiceIssuer.M_THUE_TS_35))
                                            thue35 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                        else
                                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("05"))
                                            thue5 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                        else
                                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals((string)InvoiceIssuer.M_THUE_TS_07))
                                            thue07 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                        else
                                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("8"))
                                            thue8 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                        else
                                            if (TableCT.Rows[i]["ma_thue_i"].ToString().Trim().Equals("10"))
                                            thue8 += SysData.TryToDec(TableCT.Rows[i]["thue"].ToString().Trim());
                                }
                            }
                        }

                        // HD1, HD4, HDS and HD5 lines take the item text from dien_giaii, and all
                        // other codes from ten_vt. TableCT must carry whichever column the voucher
                        // code needs.
                        if (tmp_ma_ct.Equals("HD1") || tmp_ma_ct.Equals("HD4") || tmp_ma_ct.Equals("HDS") || tmp_ma_ct.Equals("HD5"))
                        {
                            temp_2["ten_vt"] = TableCT.Rows[i]["dien_giaii"].ToString().Trim();
                        }
                        else
                        {
                            temp_2["ten_vt"] = TableCT.Rows[i]["ten_vt"].ToString().Trim();
                        }
                        // Codes other than HD4 and HD5 read prices from gia2 and tien2 when
                        // TableCT has those columns, and otherwise from gia and tien. They also
                        // fill tl_ck, ck and km_ck. HD4 and HD5 take the else branch.
                        if (!tmp_ma_ct.Equals("HD4") && !tmp_ma_ct.Equals("HD5"))
                        {
                            temp_2["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();
                            temp_2["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim();
                            temp_2["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();
                            temp_2["so_luong"] = 0;
                            // Quantity, price and amount default to 0 and are replaced only when
                            // the source value is not empty.
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["so_luong"].ToString().Trim())) temp_2["so_luong"] = SysData.TryToDec(TableCT.Rows[i]["so_luong"].ToString().Trim());
                            temp_2["gia"] = 0;
                            if (TableCT.Columns.Contains("gia2"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim()))
                                {
                                    if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))

                                        temp_2["gia"] = SysData.TryToDec(TableCT.Rows[i]["gia_nt2"].ToString().Trim());

                                    else

                                        temp_2["gia"] = SysData.TryToDec(TableCT.Rows[i]["gia2"].ToString().Trim());

                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim()))
                                {
                                    if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))

                                        temp_2["gia"] = SysData.TryToDec(TableCT.Rows[i]["gia_nt"].ToString().Trim());

                                    else

                                        temp_2["gia"] = SysData.TryToDec(TableCT.Rows[i]["gia"].ToString().Trim());

                                }
                            }
                            temp_2["tien"] = 0;                            
                            if (TableCT.Columns.Contains("tien2"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                                {
                                    if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))

                                        temp_2["tien"] = SysData.TryToDec(TableCT.Rows[i]["tien_nt2"].ToString().Trim());

                                    else

                                        temp_2["tien"] = SysData.TryToDec(TableCT.Rows[i]["tien2"].ToString().Trim());

                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim()))
                                {
                                    if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))

                                        temp_2["tien"] = SysData.TryToDec(TableCT.Rows[i]["tien_nt"].ToString().Trim());

                                    else
                                        temp_2["tien"] = SysData.TryToDec(TableCT.Rows[i]["tien"].ToString().Trim());
                                }
                            }
                            // ISSUE vouchers then overwrite gia and tien. When system variable
                            // M_ADD_GIA_PX is not 1, the values come from gia and tien; otherwise
                            // from gia2 and tien2. Each is taken in the voucher's currency and
                            // only when the source value is not empty, so ISSUE lines must carry
                            // those columns.
                            if (InvoiceIssuer.Type_HD.Equals("ISSUE"))
                            {
                                if (!JalroTra.StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1"))
                                {
                                    if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim())) temp_2["gia"] = SysData.TryToDec(TableCT.Rows[i]["gia_nt"].ToString().Trim());
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim())) temp_2["tien"] = SysData.TryToDec(TableCT.Rows[i]["tien_nt"].ToString().Trim());
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia"].ToString().Trim())) temp_2["gia"] = SysData.TryToDec(TableCT.Rows[i]["gia"].ToString().Trim());
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien"].ToString().Trim())) temp_2["tien"] = SysData.TryToDec(TableCT.Rows[i]["tien"].ToString().Trim());
                                    }
                                }
                                else
                                {
                                    if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim())) temp_2["gia"] = SysData.TryToDec(TableCT.Rows[i]["gia_nt2"].ToString().Trim());
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim())) temp_2["tien"] = SysData.TryToDec(TableCT.Rows[i]["tien_nt2"].ToString().Trim());
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["gia2"].ToString().Trim())) temp_2["gia"] = SysData.TryToDec(TableCT.Rows[i]["gia2"].ToString().Trim());
                                        if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim())) temp_2["tien"] = SysData.TryToDec(TableCT.Rows[i]["tien2"].ToString().Trim());
                                    }
                                }
                            }
                            
                            temp_2["tl_ck"] = 0;
                            if (TableCT.Columns.Contains("tl_ck"))
                            {
                                // decimal.Parse throws on text that is not a number, so a
                                // non-empty tl_ck must hold a valid number.
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["tl_ck"].ToString().Trim())) temp_2["tl_ck"] = decimal.Parse(TableCT.Rows[i]["tl_ck"].ToString().Trim());
                            }
                            // tck is the line discount. For foreign-currency output it comes from
                            // ck_nt and stays 0 when that column is missing. TryParse also leaves
                            // 0 for unparsable text.
                            decimal tck = 0;
                            if (TableCT.Columns.Contains("ck"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["ck"].ToString().Trim()))
                                {
                                    if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))                                        
                                    {
                                        if (TableCT.Columns.Contains("ck_nt"))                                        
                                            decimal.TryParse(TableCT.Rows[i]["ck_nt"].ToString().Trim(), out tck);                                        
                                    }
                                    else
                                        decimal.TryParse(TableCT.Rows[i]["ck"].ToString().Trim(), out tck);
                                }
                            }
                            temp_2["ck"] = tck;
                            // tien is stored net of the line discount. Example: tien2 1,000,000
                            // and ck 100,000 give tien 900,000 and ck 100,000.
                            temp_2["tien"] = SysData.ToDec(temp_2["tien"]) - tck;
                            temp_2["km_ck"] = 0;
                            if (TableCT.Columns.Contains("km_ck"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                {
                                    // A non-empty km_ck must parse as a number, or decimal.Parse
                                    // throws. Under the 635 setting, the text values 1 to 4 mark
                                    // the line xu_ly 2. This is a string comparison, so 01 does
                                    // not match.
                                    temp_2["km_ck"] = decimal.Parse(TableCT.Rows[i]["km_ck"].ToString().Trim());
                                    if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1"))
                                    {
                                        string[] TinhChatCK = new string[4] { "1", "2", "3", "4" };
                                        if (TinhChatCK.Any(x => x == TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                        {
                                            temp_2["xu_ly"] = "2";                                           
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // HD4 and HD5 lines always read gia2 and tien2, or their _nt forms, so
                            // those columns must exist, and tl_ck stays empty. The discount is
                            // subtracted from tien, but ck is not written for these lines.
                            temp_2["dvt"] = TableCT.Rows[i]["dvt"].ToString().Trim();
                            temp_2["key"] = TableCT.Rows[i]["stt_rec"].ToString().Trim();
                            temp_2["stt_rec0"] = TableCT.Rows[i]["stt_rec0"].ToString().Trim();
                            decimal temp_so_luong = 0;
                            // TryParse leaves 0 when so_luong is empty or not a number, so no
                            // empty check is needed here.
                            decimal.TryParse(TableCT.Rows[i]["so_luong"].ToString().Trim(), out temp_so_luong);
                            temp_2["so_luong"] = temp_so_luong;

                            decimal temp_gia = 0;
                            if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                decimal.TryParse(TableCT.Rows[i]["gia_nt2"].ToString().Trim(), out temp_gia);
                            else
                            decimal.TryParse(TableCT.Rows[i]["gia2"].ToString().Trim(), out temp_gia);
                            temp_2["gia"] = temp_gia;
                            
                            if (!string.IsNullOrEmpty(TableCT.Rows[i]["tien2"].ToString().Trim()))
                            {
                                decimal temp_tien = 0;
                                if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                    decimal.TryParse(TableCT.Rows[i]["tien_nt2"].ToString().Trim(), out temp_tien);
                                else

                                    decimal.TryParse(TableCT.Rows[i]["tien2"].ToString().Trim(), out temp_tien);
                                temp_2["tien"] = temp_tien; 
                            }
                            else
                                temp_2["tien"] = 0;
                            
                            decimal tck = 0;
                            if (TableCT.Columns.Contains("ck"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["ck"].ToString().Trim()))
                                {
                                    if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                    {
                                        if (TableCT.Columns.Contains("ck_nt"))
                                            decimal.TryParse(TableCT.Rows[i]["ck_nt"].ToString().Trim(), out tck);
                                    }
                                    else
                                        decimal.TryParse(TableCT.Rows[i]["ck"].ToString().Trim(), out tck);
                                }
                            }
                            // Same netting as the other branch: a tien2 of 500 with ck 50 stores
                            // tien 450.
                            temp_2["tien"] = SysData.ToDec(temp_2["tien"]) - tck;
                                temp_2["km_ck"] = 0;
                            if (TableCT.Columns.Contains("km_ck"))
                            {
                                if (!string.IsNullOrEmpty(TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                {
                                    temp_2["km_ck"] = decimal.Parse(TableCT.Rows[i]["km_ck"].ToString().Trim());
                                    if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1"))
                                    {
                                        string[] TinhChatCK = new string[4] { "1", "2", "3", "4" };
                                        if (TinhChatCK.Any(x => x == TableCT.Rows[i]["km_ck"].ToString().Trim()))
                                        {
                                            temp_2["xu_ly"] = "2";
                                        }
                                    }
                                }
                            }
                          
                        }
                        // For HD7 under the 635 setting, a line whose quantity, price, amount and
                        // tax all read as 0 becomes xu_ly 4. Empty values read as 0 through
                        // TryParse. Any other line becomes 1 unless it is already 3, so a 2 set
                        // from km_ck is replaced by 1.
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1"))
                        {
                            if (tmp_ma_ct.Equals("HD7"))
                            {
                                decimal so_luong_hd7 = 0;
                                decimal gia_hd7 = 0;
                                decimal tien_hd7 = 0;
                                decimal thue_hd7 = 0;
                                decimal.TryParse(temp_2["so_luong"].ToString(), out so_luong_hd7);
                                decimal.TryParse(temp_2["gia"].ToString(), out gia_hd7);
                                decimal.TryParse(temp_2["tien"].ToString(), out tien_hd7);
                                decimal.TryParse(temp_2["thue"].ToString(), out thue_hd7);

                                if (so_luong_hd7 == 0 && gia_hd7 == 0 && tien_hd7 == 0 && thue_hd7==0)
                                    temp_2["xu_ly"] = "4";
                                else
                                {
                                    if(temp_2["xu_ly"].ToString().Trim()!="3")
                                    temp_2["xu_ly"] = "1";
                                }
                            }
                        }
                        temp_2["is_tax"] = true;
                        // Partners 5 and 1 get a line total of tien plus thue. tien is already net
                        // of ck, so ck is not subtracted again. Example: tien 900,000 and thue
                        // 90,000 give t_tt 990,000.
                        if(EInfo.Partner == 5 || EInfo.Partner == 1)
                        {
                            decimal tien = 0;
                            decimal thue = 0;
                            decimal ck = 0;
                            decimal thanhtoan = 0;

                            decimal.TryParse(temp_2["tien"].ToString(), out tien);
                            decimal.TryParse(temp_2["thue"].ToString(), out thue);
                            decimal.TryParse(temp_2["ck"].ToString(), out ck);

                            thanhtoan = tien + thue;

                            temp_2["t_tt"] = thanhtoan;
                        }
                        if (flagNCC635 && (TableCT.Rows[i]["ma_loai"].ToString().Trim() == "90" || TableCT.Rows[i]["ma_loai"].ToString().Trim() == "05")) temp_2["ma_loai"] = TableCT.Rows[i]["ma_loai"].ToString().Trim();
                        // Partner 4 copies the transport and consignor fields, so its source lines
                        // must carry all seven columns. The existing note below explains the xu_ly
                        // override that follows.
                        if (EInfo.Partner == 4)
                        {
                            temp_2["so_khung"] = TableCT.Rows[i]["so_khung"];
                            temp_2["so_may"] = TableCT.Rows[i]["so_may"];
                            temp_2["bien_kiem_soat_ptvc"] = TableCT.Rows[i]["bien_kiem_soat_ptvc"];
                            temp_2["ten_nguoi_gui_hang"] = TableCT.Rows[i]["ten_nguoi_gui_hang"];
                            temp_2["dc_nguoi_gui_hang"] = TableCT.Rows[i]["dc_nguoi_gui_hang"];
                            temp_2["mst_nguoi_gui_hang"] = TableCT.Rows[i]["mst_nguoi_gui_hang"];
                            temp_2["sodd_nguoi_gui_hang"] = TableCT.Rows[i]["sodd_nguoi_gui_hang"];
                            // For partner 4, when the detail table has an xu_ly column, any filled
                            // transport or consignor field marks the line xu_ly 5. A type 05 line
                            // is then set to 3 regardless.
                            if (dtDetail.Columns.Contains("xu_ly") && (!string.IsNullOrEmpty(TableCT.Rows[i]["so_khung"].ToString().Trim()) || !string.IsNullOrEmpty(TableCT.Rows[i]["so_may"].ToString().Trim())
                                || !string.IsNullOrEmpty(TableCT.Rows[i]["bien_kiem_soat_ptvc"].ToString().Trim()) || !string.IsNullOrEmpty(TableCT.Rows[i]["ten_nguoi_gui_hang"].ToString().Trim())
                                || !string.IsNullOrEmpty(TableCT.Rows[i]["dc_nguoi_gui_hang"].ToString().Trim()) || !string.IsNullOrEmpty(TableCT.Rows[i]["mst_nguoi_gui_hang"].ToString().Trim())
                                || !string.IsNullOrEmpty(TableCT.Rows[i]["sodd_nguoi_gui_hang"].ToString().Trim())))
                                temp_2["xu_ly"] = "5";
                            if (dtDetail.Columns.Contains("xu_ly") && TableCT.Rows[i]["ma_loai"].ToString().Trim() == "05") temp_2["xu_ly"] = "3";
                        }
                        // stt is vat0 + 1 before the increment, so the first line of each voucher
                        // gets 1.
                        temp_2["stt"] = vat0 + 1;
                        dtDetail.Rows.Add(temp_2);
                        vat0++;
                    }
                    // Saves this voucher's final code and totals by stt_rec right after its lines
                    // are done, before the next voucher resets them.
                    d_ctThueRec[cur_STT_REC] = d_ctThue[tmp_ma_ct];
                    d_thueRec[cur_STT_REC] = new decimal[] { thuekt, thue0, thue5, thue35, thue07, thue8 };
                    // Voucher-level discount row. It is skipped for partner 2 and when t_ck is
                    // empty. It starts from t_ck and t_ck_nt; for HDA and PNF with M_TEMP_SUM_KM
                    // at 1, it starts from t_ck_kem_km and t_ck_kem_km_nt instead, when those
                    // columns exist.
                    if (!(EInfo.Partner == 2))
                        if (TablePH.Columns.Contains("t_ck"))
                            if (!string.IsNullOrEmpty(drPH["t_ck"].ToString().Trim()))
                            {
                                decimal tck = SysData.TryToDec(drPH["t_ck"].ToString().Trim());
                                decimal tck_nt = 0;
                                if (TablePH.Columns.Contains("t_ck_nt"))
                                {
                                    if (!string.IsNullOrEmpty(drPH["t_ck_nt"].ToString().Trim()))
                                        decimal.TryParse(drPH["t_ck_nt"].ToString().Trim(), out tck_nt);
                                }
                                if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (tmp_ma_ct.Equals("HDA") || tmp_ma_ct.Equals("PNF")) && TablePH.Columns.Contains("t_ck_kem_km"))
                                    decimal.TryParse(drPH["t_ck_kem_km"].ToString().Trim(), out tck);
                                if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (tmp_ma_ct.Equals("HDA") || tmp_ma_ct.Equals("PNF")) && TablePH.Columns.Contains("t_ck_kem_km_nt"))
                                    decimal.TryParse(drPH["t_ck_kem_km_nt"].ToString().Trim(), out tck_nt);
                                // Discount already carried by ma_loai 05 lines of this voucher is
                                // subtracted, so the added row carries only the remainder.
                                // Grouping on a constant gives one group when any 05 line exists
                                // and none otherwise, so ct5A has length 0 or 1. Example: t_ck
                                // 500,000 with 05 lines whose tien2 totals 200,000 leaves tck
                                // 300,000.
                                if (TableCT.Columns.Contains("ma_loai") && TableCT.Columns.Contains("tien2") && TableCT.Columns.Contains("tien_nt2"))
                                {
                                    //chiet khau 635
                                    decimal[][] ct5A;
                                    ct5A = TableCT.AsEnumerable()
                                      .Where(b => b["ma_loai"].ToString().Trim() == "05" && b["stt_rec"].ToString().Trim() == drPH["stt_rec"].ToString().Trim())
                                      .GroupBy(c => 1)
                                      .Select(g => new[] { g.Sum(x => SysData.ToDec(x["tien2"])), g.Sum(x => SysData.ToDec(x["tien_nt2"])) })
                                      .ToArray();
                                    //end chiet khau 635
                                    if (ct5A.Length > 0)
                                    {
                                        tck -= ct5A[0][0];
                                        tck_nt -= ct5A[0][1];
                                    }
                                }
                                // The row is added when M_THEM_CK_HDDT is 1, or when it is 2 with
                                // M_MUTI_TAX_HDDT at 0. The case of M_MUTI_TAX_HDDT 1 with
                                // M_THEM_CK_HDDT 2 is handled by the per-rate block after the
                                // master pass, for INVOICES.
                                if (InvoiceIssuer.M_THEM_CK_HDDT == "1" || (InvoiceIssuer.M_MUTI_TAX_HDDT == "0" && InvoiceIssuer.M_THEM_CK_HDDT == "2"))
                                    {
                                        // The row is added when either currency amount is nonzero,
                                        // so in the chosen currency it can still carry 0. It gets
                                        // no stt_rec0 or stt.
                                        if (!(tck == 0 && tck_nt == 0))
                                        {
                                            DataRow temp_3 = dtDetail.NewRow();
                                            // The label is the master's gc_thue when M_TEN_CK is 1
                                            // and gc_thue is not empty; otherwise it is the fixed
                                            // text below.
                                            if (InvoiceIssuer.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && drPH["gc_thue"].ToString().Trim() != "")
                                                temp_3["ten_vt"] = drPH["gc_thue"].ToString().Trim();
                                            else
                                                temp_3["ten_vt"] = "Chiết khấu";
                                            temp_3["key"] = drPH["stt_rec"].ToString().Trim();
                                            if ((InvoiceIssuer.BaseCurrencyCode != drPH["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                            {
                                                temp_3["tien"] = tck_nt;
                                                temp_3["ck"] = tck_nt;
                                            }
                                            else
                                            {
                                                temp_3["tien"] = tck;
                                                temp_3["ck"] = tck;
                                            }
                                            //
                                            if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1"))
                                            {
                                                // Under the 635 setting the row is xu_ly 4. With
                                                // M_THEM_CK_HDDT at 1 its ck is also zeroed, so the
                                                // amount appears only in tien.
                                                temp_3["xu_ly"] = "4";
                                                if (InvoiceIssuer.M_THEM_CK_HDDT == "1")
                                                    temp_3["ck"] = 0;
                                            }
                                            if (EInfo.Partner == 4)
                                            {
                                                if (InvoiceIssuer.M_TT_AD_HDDT.Equals("2"))
                                                {
                                                    // && binds tighter than ||, so is_dc_giam is tested
                                                    // only for HD7; HD3, PNF, HD4 and HD5 always negate.
                                                    // The codes come from VoucherCode and the flag from
                                                    // drPH.
                                                    if (InvoiceIssuer.VoucherCode == "HD3" || InvoiceIssuer.VoucherCode == "PNF" || InvoiceIssuer.VoucherCode == "HD4" || InvoiceIssuer.VoucherCode == "HD5" || InvoiceIssuer.VoucherCode == "HD7" && drPH["is_dc_giam"].ToString().Trim() == "1")
                                                    {
                                                        decimal tien = 0;
                                                        decimal.TryParse(temp_3["tien"].ToString().Trim(), out tien);
                                                        // Both tien and ck flip sign: 300,000 becomes
                                                        // -300,000.
                                                        temp_3["tien"] = -tien;
                                                        decimal ck = 0;
                                                        decimal.TryParse(temp_3["ck"].ToString().Trim(), out ck);
                                                        temp_3["ck"] = -ck;
                                                    }
                                                }
                                            }
                                            dtDetail.Rows.Add(temp_3);
                                        }
                                    }

                            }
                        if (EInfo.Partner == 4)
                        {
                            if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                            {
                                // Partner 4 adds a note row carrying gc_dc_hddt when xu_ly_hddt is
                                // 1. Its stt_rec0 continues the voucher's numbering as the largest
                                // stt_rec0 plus one, padded to four digits: 0003 gives 0004.
                                if (drPH["xu_ly_hddt"].ToString().Trim().Equals("1") && !string.IsNullOrEmpty(drPH["gc_dc_hddt"].ToString().Trim()))
                                {
                                    DataRow[] x_Dr = TableCT.Select();
                                    // Max compares the raw values, which for zero-padded text of
                                    // equal length follows numeric order. A value that does not
                                    // parse gives 0 and then 0001. Max throws when the voucher has
                                    // no lines in TableCT.
                                    var x_stt_rec0 = x_Dr
                                                .Where(x => x["stt_rec"].ToString().Trim().Equals(drPH["stt_rec"].ToString().Trim()))
                                                .Max(x => x["stt_rec0"])
                                                .ToString().Trim();
                                    int _i = 0;
                                    int.TryParse(x_stt_rec0, out _i);
                                    _i++;
                                    x_stt_rec0 = _i.ToString().PadLeft(4, '0');
                                    DataRow temp_3 = dtDetail.NewRow();
                                    temp_3["stt_rec0"] = x_stt_rec0;
                                    temp_3["ten_vt"] = drPH["gc_dc_hddt"].ToString();
                                    temp_3["key"] = drPH["stt_rec"].ToString().Trim();
                                    // Under the 635 setting the note row is xu_ly 4 with zero tax,
                                    // amount and discount, and zero rate when the rate column
                                    // exists.
                                    if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1"))
                                    {
                                        temp_3["xu_ly"] = "4";
                                        temp_3["thue"] = 0;
                                        temp_3["tien"] = 0;
                                        temp_3["ck"] = 0;
                                        if (dtDetail.Columns.Contains("thue_suati"))
                                            temp_3["thue_suati"] = 0;
                                    }
                                    // With M_ADD_INFO_TOP at 1, the note goes before this
                                    // voucher's first detail row. When the voucher has no detail
                                    // row yet, it goes before the current last row. Otherwise it
                                    // is appended after the voucher's discount row.
                                    if (InvoiceIssuer.M_ADD_INFO_TOP == "1")
                                    {                                        
                                        DataRow drTmpTop = dtDetail.AsEnumerable().Where(x => x["key"].ToString().Trim() == drPH["stt_rec"].ToString().Trim()).FirstOrDefault();
                                        int sttTop = 0;
                                        if (drTmpTop != null)
                                            sttTop = dtDetail.Rows.IndexOf(drTmpTop);
                                        else
                                            sttTop = dtDetail.Rows.Count - 1;
                                        dtDetail.Rows.InsertAt(temp_3, sttTop);
                                    }
                                    else
                                        dtDetail.Rows.Add(temp_3);
                                }
                            }
                        }
                        // M_ADD_PO_HDDT adds text rows for each voucher. Its ;-separated entries
                        // read code=PH:column or code=CT:column; for example, X=CT:colA takes colA
                        // from the voucher's lines. Each entry applies to every voucher whatever
                        // its code part, and each must contain both = and :, or the index [1]
                        // throws.
                        string ct_add_cus = ((string)JalroTra.StartupBase.SysObj.GetOption("M_ADD_PO_HDDT")).ToString().Trim();
                        if (!string.IsNullOrEmpty(ct_add_cus))
                        {
                            string[] ct_cus = ct_add_cus.Split(';');
                            foreach (string item in ct_cus)
                            {
                                string type_ct = item.Split('=')[0];
                                bool is_type_ct = item.Split('=')[1].Split(':')[0].Equals("PH");
                                string dg1 = item.Split('=')[1].Split(':')[1];
                                string dg2 = string.Empty;
                                if (is_type_ct)
                                {
                                    string dg3 = string.Empty;
                                    // PH entries read the named column from this voucher's
                                    // snapshot master row. The row is added only when that text is
                                    // not empty.
                                    foreach (DataRow dr_ph in dataSet.Tables[0].Rows)
                                    {
                                        if (drPH["stt_rec"].ToString().Trim().Equals(dr_ph["stt_rec"].ToString().Trim()))
                                        {
                                            dg3 = dr_ph[dg1].ToString();
                                            break;
                                        }
                                    }
                                    DataRow dr = dtDetail.NewRow();
                                    dr["ten_vt"] = dg3;
                                    dr["key"] = drPH["stt_rec"].ToString().Trim();
                                    if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1"))
                                    {
                                        dr["xu_ly"] = "4";
                                        dr["thue"] = 0;
                                        dr["tien"] = 0;
                                        dr["ck"] = 0;
                                        if (dtDetail.Columns.Contains("thue_suati"))
                                            dr["thue_suati"] = 0;
                                    }
                                    if (!string.IsNullOrEmpty(dg3))
                                        dtDetail.Rows.Add(dr);
                                }
                                else
                                {
                                    // CT entries ask SQL Server for the largest value of the
                                    // column over the voucher's lines. The query creates an empty
                                    // temp table shaped like ph81.dien_giai, fills it with one
                                    // parameterised INSERT per line, reads MAX back and drops the
                                    // table. Values are ordered as SQL compares strings.
                                    string sql = "SELECT dien_giai INTO #TmpMax FROM ph81 WHERE 1 = 0;";
                                    SqlCommand cmd = new SqlCommand();
                                    int paramIndex = 0;
                                    // Lines come from the snapshot, so the values predate
                                    // PrepareData's edits. Field<string> requires stt_rec to be a
                                    // string column.
                                    DataTable x_TableCTTmp = dataSet.Tables[1].Clone();
                                    dataSet.Tables[1].AsEnumerable().Where(x => x.Field<string>("stt_rec") == drPH["stt_rec"].ToString().Trim())
                                        .CopyToDataTable(x_TableCTTmp, LoadOption.PreserveChanges);
                                    foreach (DataRow dr_ct in x_TableCTTmp.Rows)
                                    {
                                        // When the column is missing, no INSERT is added. MAX over
                                        // an empty table still returns one row holding NULL, which
                                        // becomes empty text and adds no row.
                                        if (dataSet.Tables[1].Columns.Contains(dg1))
                                        {
                                            string paramName = "@p" + paramIndex;
                                            sql += string.Format("INSERT INTO #TmpMax VALUES({0});", paramName);
                                            cmd.Parameters.AddWithValue(paramName, dr_ct[dg1].ToString());
                                            paramIndex++;
                                        }
                                    }
                                    sql += "SELECT MAX(dien_giai) FROM #TmpMax;DROP TABLE #TmpMax";
                                    string connectionString = JalroTra.StartupBase.SysObj.DEFAULT_CONNECTION_STRING;
                                    SqlConnection con = new SqlConnection(connectionString);
                                    cmd.CommandText = sql;
                                    con.Open();
                                    cmd.Connection = con;
                                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                                    DataSet ds_tmp = new DataSet();
                                    da.Fill(ds_tmp);
                                    con.Close();
                                    // An aggregate SELECT returns a single row, so this branch
                                    // runs whenever the query succeeds. The empty check below
                                    // decides whether a row is added.
                                    if (ds_tmp.Tables[0].Rows.Count > 0)
                                    {
                                        dg2 = ds_tmp.Tables[0].Rows[0][0].ToString();
                                        DataRow dr = dtDetail.NewRow();
                                        dr["ten_vt"] = dg2;
                                        dr["key"] = drPH["stt_rec"].ToString().Trim();
                                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1"))
                                        {
                                            dr["xu_ly"] = "4";
                                            dr["thue"] = 0;
                                            dr["tien"] = 0;
                                            dr["ck"] = 0;
                                            if (dtDetail.Columns.Contains("thue_suati"))
                                                dr["thue_suati"] = 0;
                                        }
                                        if (!string.IsNullOrEmpty(dg2))
                                            dtDetail.Rows.Add(dr);
                                    }
                                }
                            }
                        }
                    }
            }

            if (TablePH.Rows.Count > 0)
            {
                // For partner 4 with M_TT_AD_HDDT at 2 and st 2, 3 or 4, adds loai_vc_dc, so_bk
                // and ngay_bk once. The later writes to these columns sit under tests that imply
                // these same conditions, so the columns exist whenever they are written.
                if (EInfo.Partner == 4)
                    if (InvoiceIssuer.M_TT_AD_HDDT.Equals("2"))
                        if ((st == 2 || st == 4 || st == 3))
                        {
                            if (!dtMaster.Columns.Contains("loai_vc_dc")) dtMaster.Columns.Add(new DataColumn("loai_vc_dc", typeof(int)));
                            if (!dtMaster.Columns.Contains("so_bk")) dtMaster.Columns.Add(new DataColumn("so_bk"));
                            if (!dtMaster.Columns.Contains("ngay_bk")) dtMaster.Columns.Add(new DataColumn("ngay_bk"));
                        }
                // One master row per TablePH row, in the same order, so master row i mirrors
                // TablePH row i.
                for (int i = 0; i < TablePH.Rows.Count; i++)
                {
                    tmp_ma_nt0 = "";
                    DataRow temp = dtMaster.NewRow();
                    tmp_ma_nt0 = TablePH.Rows[i]["ma_nt"].ToString().Trim();
                    string ma_ct_tmp = TablePH.Rows[i]["ma_ct"].ToString().Trim();
                    string stt_rec_tmp = TablePH.Rows[i]["stt_rec"].ToString().Trim();
                    // isKmDgia is true when any line of this voucher has is_dc2ckck set. With st
                    // 3, it alone decides loai_vc_dc 5 and the t_ck copy further down.
                    bool isKmDgia = false;
                    if (TableCT.Columns.Contains("is_dc2ckck"))
                    {
                        if (TableCT.Rows.Cast<DataRow>()
                            .Where(x => x["stt_rec"].ToString().Trim() == TablePH.Rows[i]["stt_rec"].ToString().Trim())
                            .Any(x => JalroTra.Sys.Data.ToBool(x["is_dc2ckck"])))
                            isKmDgia = true;
                    }
                    // && binds tighter than ||, so is_dc_giam is required only for HD7 and PX7,
                    // while the st 2-or-4 test and the column test apply to every listed code.
                    // Example: st 2, HD3, no is_dc2ckck line gives 9. St 3 with an is_dc2ckck line
                    // gives 5 for any code. St 3 without one sets nothing.
                    if (EInfo.Partner == 4)
                        if (InvoiceIssuer.M_TT_AD_HDDT.Equals("2"))
                            if (((ma_ct_tmp == "HD3" || ma_ct_tmp == "HD4" || ma_ct_tmp == "PNF" || ma_ct_tmp == "HD5" || (ma_ct_tmp.Equals("HD7") || ma_ct_tmp.Equals("PX7")) && TablePH.Rows[i]["is_dc_giam"].ToString().Trim() == "1")
                                    && (st == 2 || st == 4) && dtMaster.Columns.Contains("loai_vc_dc"))
                                || (st == 3 && isKmDgia))
                            {
                                if (isKmDgia)
                                    temp["loai_vc_dc"] = 5;
                                else
                                    temp["loai_vc_dc"] = 9;
                            }
                    temp["key"] = stt_rec_tmp;
                    temp["stt_rec"] = stt_rec_tmp;//add to support chua phat hanh
                    temp["loai_ph_ck"] = 1;
                    //
                    if ((InvoiceIssuer.Type_HD.Equals("ISSUE")))
                    {
                        if ((ma_ct_tmp.Equals("PXV") || ma_ct_tmp.Equals("PXE")))
                        {
                            temp["ma_kh"] = "-";
                        }
                        else temp["ma_kh"] = TablePH.Rows[i]["ma_kh"].ToString().Trim();
                    }
                    else
                        temp["ma_kh"] = TablePH.Rows[i]["ma_kh"].ToString().Trim();

                    temp["ong_ba"] = TablePH.Rows[i]["ong_ba"].ToString().Trim();
                    // When isrecieve_mail_hddt is true, ong_ba is replaced with a fixed text, and
                    // ma_so_thue and dia_chi are cleared further down. Boolean.Parse accepts only
                    // True or False text, so an empty value throws.
                    if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()))
                        temp["ong_ba"] = "Người mua không lấy hóa đơn";
                    //
                    if (InvoiceIssuer.Type_HD.Equals("ISSUE"))
                    {
                        // For ISSUE batches, PXV and PXE rows (tested on the row's own ma_ct) show
                        // a dash. Other rows read ten_kh, or ten_kh_dc for HD7. HD7 likewise takes
                        // ma_so_thue_dc and dia_chi_dc, so HD7 source rows need the _dc columns.
                        if ((ma_ct_tmp.Equals("PXV") || ma_ct_tmp.Equals("PXE")))
                        {
                            temp["ten_kh"] = "-";
                        }
                        else
                            temp["ten_kh"] = ma_ct_tmp.Equals("HD7") ? TablePH.Rows[i]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[i]["ten_kh"].ToString().Trim();
                    }
                    else
                        temp["ten_kh"] = ma_ct_tmp.Equals("HD7") ? TablePH.Rows[i]["ten_kh_dc"].ToString().Trim() : TablePH.Rows[i]["ten_kh"].ToString().Trim();
                    if (TablePH.Columns.Contains("ten_kh_thue"))
                    {
                        temp["ten_kh_thue"] = TablePH.Rows[i]["ten_kh_thue"].ToString().Trim();
                    }
                    else temp["ten_kh_thue"] = string.Empty;
                    if (InvoiceIssuer.Type_HD.Equals("ISSUE"))
                    {
                        temp["so_lenhdd"] = TablePH.Rows[i]["so_lenhdd"].ToString().Trim();
                        // The date is parsed with the current culture and written as dd/MM/yyyy.
                        // In a format string, / stands for the culture's date separator, so
                        // Replace turns a - separator back into /. An empty date becomes empty
                        // text.
                        if (string.IsNullOrEmpty(TablePH.Rows[i]["ngay_lenhdd"].ToString().Trim()))
                            temp["ngay_lenhdd"] = string.Empty;
                        else
                            temp["ngay_lenhdd"] = DateTime.Parse(TablePH.Rows[i]["ngay_lenhdd"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                        temp["cua_lenhdd"] = TablePH.Rows[i]["cua_lenhdd"].ToString().Trim();
                        temp["viec_lenhdd"] = TablePH.Rows[i]["viec_lenhdd"].ToString().Trim();
                        temp["mst_lenhdd"] = TablePH.Rows[i]["mst_lenhdd"].ToString().Trim();
                        temp["nvc_lenhdd"] = TablePH.Rows[i]["nvc_lenhdd"].ToString().Trim();
                        temp["hd_lenhdd"] = TablePH.Rows[i]["hd_lenhdd"].ToString().Trim();
                        temp["phuong_tien_lenhdd"] = TablePH.Rows[i]["phuong_tien_lenhdd"].ToString().Trim();
                        temp["tenkho_x_lenhdd"] = TablePH.Rows[i]["tenkho_x_lenhdd"].ToString().Trim();
                        temp["tenkho_n_lenhdd"] = TablePH.Rows[i]["tenkho_n_lenhdd"].ToString().Trim();
                        temp["dc_kho_x_lenhdd"] = TablePH.Rows[i]["dc_kho_x_lenhdd"].ToString().Trim();
                        temp["dc_kho_n_lenhdd"] = TablePH.Rows[i]["dc_kho_n_lenhdd"].ToString().Trim();
                        temp["tennguoi_n_lenhdd"] = TablePH.Rows[i]["tennguoi_n_lenhdd"].ToString().Trim();
                    }
                    if (TablePH.Columns.Contains("gc_dc_hddt") && TablePH.Columns.Contains("xu_ly_hddt"))
                    {
                        if (TablePH.Rows[i]["xu_ly_hddt"].ToString().Trim().Equals("2"))
                        {
                            // xu_ly_hddt 2 stores the text 2, then the character U+00FF, then
                            // gc_dc_hddt. Any other xu_ly_hddt leaves gc_dc_hddt empty.
                            temp["gc_dc_hddt"] = string.Format("2{0}{1}", char.ConvertFromUtf32(255), TablePH.Rows[i]["gc_dc_hddt"].ToString());
                        }
                    }
                    if (TablePH.Columns.Contains("tk_nh")) temp["tk_nh"] = TablePH.Rows[i]["tk_nh"].ToString().Trim();
                    // Unlike ngay_lenhdd, these dates have no empty check. When the columns exist,
                    // each tagged row needs parseable ngay_ct and ngay_lct.
                    if (TablePH.Columns.Contains("ngay_ct"))
                        temp["ngay_hd"] = DateTime.Parse(TablePH.Rows[i]["ngay_ct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                    if (TablePH.Columns.Contains("ngay_lct"))
                        temp["ngay_lct"] = DateTime.Parse(TablePH.Rows[i]["ngay_lct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                    if (TablePH.Columns.Contains("ma_so_thue"))
                    {
                        temp["ma_so_thue"] = ma_ct_tmp.Equals("HD7") ? TablePH.Rows[i]["ma_so_thue_dc"].ToString().Trim() : TablePH.Rows[i]["ma_so_thue"].ToString().Trim();
                        if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()))
                            temp["ma_so_thue"] = "";
                    }
                    if (TablePH.Columns.Contains("dia_chi"))
                    {
                        temp["dia_chi"] = ma_ct_tmp.Equals("HD7") ? TablePH.Rows[i]["dia_chi_dc"].ToString().Trim() : TablePH.Rows[i]["dia_chi"].ToString().Trim();
                        if (TablePH.Columns.Contains("isrecieve_mail_hddt") && Boolean.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()))
                            temp["dia_chi"] = "";
                    }
                    if (TablePH.Columns.Contains("dien_thoai")) temp["dien_thoai"] = TablePH.Rows[i]["dien_thoai"].ToString().Trim();
                    if (TablePH.Columns.Contains("ten_nh")) temp["ten_nh"] = TablePH.Rows[i]["ten_nh"].ToString().Trim();
                    if (TablePH.Columns.Contains("loai_kh")) temp["loai_kh"] = TablePH.Rows[i]["loai_kh"].ToString().Trim();
                    if (TablePH.Columns.Contains("e_mail"))
                    {
                        // Re-reads M_EMAIL_RELEASED into the shared InvoiceIssuer field on every
                        // row, so that field holds the current option value afterwards.
                        InvoiceIssuer.M_EMAIL_RELEASED = ((string)JalroTra.StartupBase.SysObj.GetOption("M_EMAIL_RELEASED")).ToString().Trim();
                        string tempEmail = InvoiceIssuer.M_EMAIL_RELEASED;
                        tempEmail = tempEmail.Replace(";", ",").Trim();
                        // Semicolons become commas. Then, when isrecieve_mail_hddt is false, the
                        // customer's e_mail is appended, with a comma added unless one is already
                        // at the join. Example: option A;B and customer C give A,B,C. Option empty
                        // and customer C give C, because on an empty string LastIndexOf returns
                        // -1, which equals Length - 1.
                        if (TablePH.Columns.Contains("isrecieve_mail_hddt") && !Boolean.Parse(TablePH.Rows[i]["isrecieve_mail_hddt"].ToString().Trim()))
                        {
                            string email_kh = TablePH.Rows[i]["e_mail"].ToString().Trim();
                            if (tempEmail.LastIndexOf(",") != tempEmail.Length - 1 && email_kh.IndexOf(",") != 0)
                                tempEmail += ",";
                            tempEmail += email_kh;
                        }
                        // Trims one leading and one trailing comma. Example: option A; with empty
                        // customer text gives A, and then A. When there is no isrecieve_mail_hddt
                        // column, the merged text is replaced by the customer's own e_mail.
                        if (tempEmail.IndexOf(",") == 0) tempEmail = tempEmail.Substring(1, tempEmail.Length - 1);
                        if (tempEmail.Length > 1 && tempEmail.LastIndexOf(",") == tempEmail.Length - 1) tempEmail = tempEmail.Substring(0, tempEmail.Length - 1);
                        temp["e_mail"] = tempEmail;
                        if (!TablePH.Columns.Contains("isrecieve_mail_hddt"))
                            temp["e_mail"] = TablePH.Rows[i]["e_mail"].ToString().Trim();
                    }
                    // user_name comes from the first row of the session's UserInfo view, not from
                    // the voucher. The voucher column only has to exist.
                    if (TablePH.Columns.Contains("user_name"))
                        temp["user_name"] = JalroTra.StartupBase.SysObj.UserInfo.DefaultView[0]["user_name"].ToString().Trim();
                    // An empty ma_tt is filled from option M_HTTT through SysFunc.GetMaHTTT.
                    if (TablePH.Columns.Contains("ma_tt"))
                        temp["ma_tt"] = TablePH.Rows[i]["ma_tt"].ToString().Trim() == string.Empty
                            ? SysFunc.GetMaHTTT((((string)JalroTra.StartupBase.SysObj.GetOption("M_HTTT"))).ToString())
                            : TablePH.Rows[i]["ma_tt"].ToString().Trim();
                    if (TablePH.Columns.Contains("ghi_chu0")) temp["ghi_chu0"] = TablePH.Columns.Contains("ghi_chu0") ? TablePH.Rows[i]["ghi_chu0"].ToString().Trim() : string.Empty;
                    if (TablePH.Columns.Contains("gc_thue")) temp["gc_thue"] = TablePH.Columns.Contains("gc_thue") ? TablePH.Rows[i]["gc_thue"].ToString().Trim() : string.Empty;
                    // For PXF, gc_thue takes ghi_chu, replacing the copy made just above.
                    if (ma_ct_tmp.Equals("PXF")) temp["gc_thue"] = TablePH.Columns.Contains("ghi_chu") ? TablePH.Rows[i]["ghi_chu"].ToString().Trim() : string.Empty;
                    // For st 2, 3 and 4, mau_hddt and so_seri_hddt come from InvoiceDataText split
                    // on |, used only when it has exactly two parts: A|B gives A and B, anything
                    // else gives empty. Other st values read mau_hddt0 and so_seri_hddt0.
                    // DataCustomize later overwrites both on the first master row.
                    if (TablePH.Columns.Contains("mau_hddt0")) temp["mau_hddt"]
                  = st.Equals(2) || st.Equals(3) || st.Equals(4) ? (InvoiceIssuer.InvoiceDataText.Split('|').Count() == 2 ? InvoiceIssuer.InvoiceDataText.Split('|')[0]:string.Empty) : TablePH.Rows[i]["mau_hddt0"].ToString().Trim();
                    if (TablePH.Columns.Contains("so_seri_hddt0")) temp["so_seri_hddt"] = st.Equals(2) || st.Equals(3) || st.Equals(4) ? (InvoiceIssuer.InvoiceDataText.Split('|').Count() == 2 ? InvoiceIssuer.InvoiceDataText.Split('|')[1]: string.Empty) : TablePH.Rows[i]["so_seri_hddt0"].ToString().Trim();
                    if (TablePH.Columns.Contains("so_ct_hddt0")) temp["so_ct_hddt"] = TablePH.Rows[i]["so_ct_hddt0"].ToString().Trim();
                    if (TablePH.Columns.Contains("fax")) temp["fax"] = TablePH.Rows[i]["fax"].ToString().Trim();
                    // Without FC release, a foreign voucher is labelled with BaseCurrencyCode,
                    // matching the base-currency amounts written for it.
                    if (TablePH.Columns.Contains("ma_nt")) temp["ma_nt"] = (InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC != "1") ? InvoiceIssuer.BaseCurrencyCode : TablePH.Rows[i]["ma_nt"].ToString().Trim();
                    // A nonzero ty_gia_hd selects the second branch. With ty_gia_hd at 0, partners
                    // 4, 1 and 5 use ty_giaf under FC release; otherwise ty_gia is used, replaced
                    // by 1 for a foreign voucher when the base code is VND. Example: base VND,
                    // ma_nt USD, M_RELEASED_FC 0 and ty_gia 24,000 give 1.
                    decimal tproHD = 0;
                    if (TablePH.Columns.Contains("ty_gia_hd")) decimal.TryParse(TablePH.Rows[i]["ty_gia_hd"].ToString().Trim(), out tproHD);
                    
                    if (tproHD==0)
                    {
                        if (TablePH.Columns.Contains("ty_gia")) 
                        {
                            if ((EInfo.Partner == 4 || EInfo.Partner == 1 || EInfo.Partner == 5) && (InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                temp["ty_gia"] = SysData.TryToDec(TablePH.Rows[i]["ty_giaf"].ToString().Trim());
                            else
                            {
                                temp["ty_gia"] = SysData.TryToDec(TablePH.Rows[i]["ty_gia"].ToString().Trim());
                                if (InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.BaseCurrencyCode == "VND")
                                    temp["ty_gia"] = 1;
                            }
                        }
                    }
                    else
                    {
                        if (TablePH.Columns.Contains("ty_gia"))
                        {
                            // With ty_gia_hd set, ty_giaf is used for a foreign voucher with base
                            // VND under FC release, whatever the partner. Otherwise a foreign
                            // voucher with base VND gets 1, and every other case takes ty_gia_hd
                            // over ty_gia.
                            if ((InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.BaseCurrencyCode.Equals("VND")) && (InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))

                                temp["ty_gia"] = SysData.TryToDec(TablePH.Rows[i]["ty_giaf"].ToString().Trim());
                            else
                            {
                                temp["ty_gia"] = SysData.TryToDec(TablePH.Rows[i]["ty_gia"].ToString().Trim());
                                if (InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.BaseCurrencyCode == "VND")
                                    temp["ty_gia"] = 1;
                                else
                                {
                                    if (TablePH.Columns.Contains("ty_gia_hd"))
                                        temp["ty_gia"] = SysData.TryToDec(TablePH.Rows[i]["ty_gia_hd"].ToString().Trim());
                                }
                            }
                        }
                    }
                    if (TablePH.Columns.Contains("ht_tt0")) temp["ht_tt0"] = TablePH.Rows[i]["ht_tt0"].ToString().Trim();
                    if (TablePH.Columns.Contains("ht_tt")) temp["hinh_thuc_tt"] = TablePH.Rows[i]["ht_tt"].ToString().Trim();
                    // With option M_IN_TIEN_HANG at 1, t_tien is the amount after discount:
                    // t_tien_sau_ck, or the _kem_km form for HDA and PNF under M_TEMP_SUM_KM 1.
                    // Otherwise HD1 uses tien_hg and other codes use t_tien2.
                    temp["t_tien"] = 0;
                    if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                    {
                        if (TablePH.Columns.Contains("t_tien_sau_ck"))
                            if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_tien_sau_ck"].ToString().Trim()))
                            {
                                if ((InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                {
                                    if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (ma_ct_tmp.Equals("HDA") || ma_ct_tmp.Equals("PNF")) && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                        temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_th_sau_ck_kem_km_nt"].ToString().Trim());
                                    else

                                        temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_tien_sau_ck_nt"].ToString().Trim());
                                }
                                else
                                {
                                    if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (ma_ct_tmp.Equals("HDA") || ma_ct_tmp.Equals("PNF")) && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                        temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_th_sau_ck_kem_km"].ToString().Trim());
                                    else
                                        temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_tien_sau_ck"].ToString().Trim());
                                }

                            }
                    }
                    else
                    {
                        if (ma_ct_tmp.Equals("HD1"))
                        {
                            if (!string.IsNullOrEmpty(TablePH.Rows[i]["tien_hg"].ToString().Trim()))
                            {
                                if ((InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))

                                    temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["tien_hg_nt"].ToString().Trim());
                                else
                                    temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["tien_hg"].ToString().Trim());
                            }
                        }
                        else
                        {
                            if (TablePH.Columns.Contains("t_tien2"))
                                if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_tien2"].ToString().Trim()))
                                {
                                    if ((InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                    {
                                        // The _kem_km form has the master's discount added back.
                                        // Example: t_th_sau_ck_kem_km 900,000 plus t_ck 100,000
                                        // gives t_tien 1,000,000.
                                        if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (ma_ct_tmp.Equals("HDA") || ma_ct_tmp.Equals("PNF")) && TablePH.Columns.Contains("t_th_sau_ck_kem_km_nt"))
                                        {
                                            decimal kmck_nt = 0;
                                            if (TablePH.Columns.Contains("t_ck_nt"))
                                                kmck_nt = SysData.TryToDec(TablePH.Rows[i]["t_ck_nt"].ToString().Trim());
                                            temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_th_sau_ck_kem_km_nt"].ToString().Trim()) + kmck_nt;
                                        }
                                        else
                                            temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_tien_nt2"].ToString().Trim());
                                    }
                                    else
                                    {
                                        if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (ma_ct_tmp.Equals("HDA") || ma_ct_tmp.Equals("PNF")) && TablePH.Columns.Contains("t_th_sau_ck_kem_km"))
                                        {
                                            decimal kmck = 0;
                                            if (TablePH.Columns.Contains("t_ck"))
                                                kmck = SysData.TryToDec(TablePH.Rows[i]["t_ck"].ToString().Trim());
                                            temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_th_sau_ck_kem_km"].ToString().Trim()) + kmck;
                                        }
                                        else
                                            temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_tien2"].ToString().Trim());
                                    }
                                }
                        }
                    }
                    // ISSUE then overrides t_tien and also sets t_tt to the same amount. That t_tt
                    // becomes tongtien below, which is used when the source has no t_tt value. For
                    // other types t_tt is still empty at that point.
                    if (InvoiceIssuer.Type_HD.Equals("ISSUE"))
                    {
                        if (!JalroTra.StartupBase.SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Equals("1"))
                        {
                            if ((InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                            {
                                temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_tien_nt"].ToString().Trim());
                                temp["t_tt"] = SysData.TryToDec(TablePH.Rows[i]["t_tien_nt"].ToString().Trim());
                            }
                            else
                            {
                                temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_tien"].ToString().Trim());
                                temp["t_tt"] = SysData.TryToDec(TablePH.Rows[i]["t_tien"].ToString().Trim());
                            }
                        }
                        else
                        {
                            if (TablePH.Columns.Contains("t_tien2"))
                            {
                                if ((InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                                {
                                    temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_tien_nt2"].ToString().Trim());
                                    temp["t_tt"] = SysData.TryToDec(TablePH.Rows[i]["t_tien_nt2"].ToString().Trim());
                                }
                                else
                                {
                                    temp["t_tien"] = SysData.TryToDec(TablePH.Rows[i]["t_tien2"].ToString().Trim());
                                    temp["t_tt"] = SysData.TryToDec(TablePH.Rows[i]["t_tien2"].ToString().Trim());
                                }
                            }
                        }
                    }

                    temp["ky"] = 0;
                    // ky takes the month of ngay_lct, so a date in March gives 3.
                    if (!string.IsNullOrEmpty(TablePH.Rows[i]["ngay_lct"].ToString().Trim())) temp["ky"] = decimal.Parse(DateTime.Parse(TablePH.Rows[i]["ngay_lct"].ToString().Trim()).Month.ToString());
                    temp["thue_suat"] = 0;
                    // Multi-rate codes derive thue_suat from their lines through GetThueSuat.
                    // Other codes copy the master's thue_suat when present, else 0.
                    if (InvoiceIssuer.IsNhieuts(ma_ct_tmp))
                        temp["thue_suat"] = GetThueSuat(TablePH.Rows[i]);
                    else
                    {
                        if (TablePH.Columns.Contains("thue_suat"))
                            if (!string.IsNullOrEmpty(TablePH.Rows[i]["thue_suat"].ToString().Trim()))
                                temp["thue_suat"] = SysData.TryToDec(TablePH.Rows[i]["thue_suat"].ToString().Trim());
                    }
                    temp["t_thue"] = 0;
                    if (TablePH.Columns.Contains("t_thue")) if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_thue"].ToString().Trim()))
                        {
                            decimal thue = 0;
                            if ((InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                            {
                                if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (ma_ct_tmp.Equals("HDA") || ma_ct_tmp.Equals("PNF")) && TablePH.Columns.Contains("t_thue_kem_km_nt"))
                                {
                                    if (TableCT.Columns.Contains("km_ck"))
                                    {
                                        // Under M_TEMP_SUM_KM 1 for HDA and PNF, t_thue is summed
                                        // from the lines instead of read from the master: lines
                                        // with km_ck 0 to 4 or ma_loai 05 count, and 05 lines are
                                        // subtracted. Example: a km_ck 0 line with thue_nt 100 and
                                        // a 05 line with thue_nt 20 give 80. Without a km_ck
                                        // column the total stays 0.
                                        thue = TableCT.AsEnumerable()
                                            .Where(b => (b.Field<string>("km_ck") == "0" ||
                                                       b.Field<string>("km_ck") == "1" ||
                                                       b.Field<string>("km_ck") == "2" ||
                                                       b.Field<string>("km_ck") == "3" ||
                                                       b.Field<string>("km_ck") == "4") || b["ma_loai"].ToString().Trim() == "05")
                                            .Where(b => b.Field<string>("stt_rec").ToString().Trim() == TablePH.Rows[i]["stt_rec"].ToString().Trim())
                                            .Sum(x => {
                                                decimal a = SysData.ToDec(x["thue_nt"]);
                                                string b = x["ma_loai"].ToString().Trim();
                                                if (b == "05") return -a; else return a;
                                            });
                                    }
                                }
                                else
                                    decimal.TryParse(TablePH.Rows[i]["t_thue_nt"].ToString().Trim(), out thue);
                                temp["t_thue"] = thue;
                            }
                            else
                            {
                                if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (ma_ct_tmp.Equals("HDA") || ma_ct_tmp.Equals("PNF")) && TablePH.Columns.Contains("t_thue_kem_km"))
                                {
                                    if (TableCT.Columns.Contains("km_ck"))
                                    {
                                        thue = TableCT.AsEnumerable()
                                            .Where(b => (b.Field<string>("km_ck") == "0" ||
                                                       b.Field<string>("km_ck") == "1" ||
                                                       b.Field<string>("km_ck") == "2" ||
                                                       b.Field<string>("km_ck") == "3" ||
                                                       b.Field<string>("km_ck") == "4") || b["ma_loai"].ToString().Trim() == "05")
                                            .Where(b => b.Field<string>("stt_rec").ToString().Trim() == TablePH.Rows[i]["stt_rec"].ToString().Trim())
                                            .Sum(x => {
                                                decimal a = SysData.ToDec(x["thue"]);
                                                string b = x["ma_loai"].ToString().Trim();
                                                if (b == "05") return -a; else return a;
                                            });
                                    }
                                }
                                else
                                decimal.TryParse(TablePH.Rows[i]["t_thue"].ToString().Trim(), out thue);
                                temp["t_thue"] = thue;
                            }
                        }
                    if (InvoiceIssuer.M_NHIEU_TS == 1)
                    {
                        decimal[] x_thueRec;
                        if (d_thueRec.TryGetValue(stt_rec_tmp, out x_thueRec))
                        {
                            thuekt = x_thueRec[0]; thue0 = x_thueRec[1]; thue5 = x_thueRec[2];
                            thue35 = x_thueRec[3]; thue07 = x_thueRec[4]; thue8 = x_thueRec[5];
                        }
                        temp["t_thuefree"] = thuekt;
                        temp["t_thue0"] = thue0;
                        temp["t_thue5"] = thue5;
                        temp["t_thue35"] = thue35;
                        temp["t_thue07"] = thue07;
                        temp["t_thue8"] = thue8;
                    }
                    // t_ck takes t_ck, or t_ck_nt for foreign output. A foreign voucher whose
                    // source has no t_ck_nt column gets 0.
                    temp["t_ck"] = 0;
                    if (TablePH.Columns.Contains("t_ck")) if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_ck"].ToString().Trim()))
                        {
                            decimal thue_ck = 0;
                            if ((InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                            {
                                if (TablePH.Columns.Contains("t_ck_nt"))
                                    decimal.TryParse(TablePH.Rows[i]["t_ck_nt"].ToString().Trim(), out thue_ck);
                            }
                            else
                                decimal.TryParse(TablePH.Rows[i]["t_ck"].ToString().Trim(), out thue_ck);
                            temp["t_ck"] = thue_ck;
                        }
                    // tongtien keeps the t_tt set by the ISSUE step, or 0 when that step did not
                    // run, before t_tt is reset. It is used when the master has no t_tt column or
                    // an empty t_tt.
                    decimal tongtien = 0;
                    decimal.TryParse(temp["t_tt"].ToString(), out tongtien);
                    temp["t_tt"] = 0;
                    if (TablePH.Columns.Contains("t_tt"))
                    {
                        if (!string.IsNullOrEmpty(TablePH.Rows[i]["t_tt"].ToString().Trim()))
                        {
                            if ((InvoiceIssuer.BaseCurrencyCode != TablePH.Rows[i]["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1"))
                            {
                                if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (ma_ct_tmp.Equals("HDA") || ma_ct_tmp.Equals("PNF")) && TablePH.Columns.Contains("t_tt_kem_km_nt"))
                                {
                                    // Under M_MUTI_TAX_HDDT 1, HDA and PNF with M_TEMP_SUM_KM 1
                                    // rebuild t_tt from this row's t_tien, t_thue and t_ck.
                                    // Example: t_tien 1,000,000, t_thue 80,000 and t_ck 100,000
                                    // give 980,000 when M_IN_TIEN_HANG is not 1. When it is 1,
                                    // t_tien is already after discount (say 900,000), so t_ck is
                                    // not subtracted and the result is again 980,000.
                                    if (InvoiceIssuer.M_MUTI_TAX_HDDT == "1")
                                    {
                                        decimal thue = 0;
                                        decimal tien = 0;
                                        decimal ck = 0;
                                        decimal.TryParse(temp["t_thue"].ToString(), out thue);
                                        decimal.TryParse(temp["t_tien"].ToString(), out tien);
                                        decimal.TryParse(temp["t_ck"].ToString(), out ck);
                                        if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                                            temp["t_tt"] = tien + thue;
                                        else
                                            temp["t_tt"] = tien + thue - ck;
                                    }
                                    else
                                        temp["t_tt"] = SysData.TryToDec(TablePH.Rows[i]["t_tt_kem_km_nt"].ToString().Trim());
                                }
                                else
                                    temp["t_tt"] = SysData.TryToDec(TablePH.Rows[i]["t_tt_nt"].ToString().Trim());
                            }
                            else
                            {
                                // Same rebuild as the foreign branch above, but over base-currency
                                // values. The fallback reads t_tt_kem_km.
                                if (InvoiceIssuer.M_TEMP_SUM_KM == "1" && (ma_ct_tmp.Equals("HDA") || ma_ct_tmp.Equals("PNF")) && TablePH.Columns.Contains("t_tt_kem_km"))
                                {
                                    if (InvoiceIssuer.M_MUTI_TAX_HDDT == "1")
                                    {
                                        decimal thue = 0;
                                        decimal tien = 0;
                                        decimal ck = 0;
                                        decimal.TryParse(temp["t_thue"].ToString(), out thue);
                                        decimal.TryParse(temp["t_tien"].ToString(), out tien);
                                        decimal.TryParse(temp["t_ck"].ToString(), out ck);
                                        if (JalroTra.StartupBase.SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                                            temp["t_tt"] = tien + thue;
                                        else
                                            temp["t_tt"] = tien + thue - ck;
                                    }
                                    else
                                        temp["t_tt"] = SysData.TryToDec(TablePH.Rows[i]["t_tt_kem_km"].ToString().Trim());
                                }
                                else
                                    temp["t_tt"] = SysData.TryToDec(TablePH.Rows[i]["t_tt"].ToString().Trim());
                            }
                        }
                        else temp["t_tt"] = tongtien;
                    }
                    else temp["t_tt"] = tongtien;

                    // loai_hd defaults to 2. HD3, HD4, PNF and HD5 give 3.
                    int loai_hd = 2;
                    if (ma_ct_tmp.Equals("HD3") || ma_ct_tmp.Equals("HD4") || ma_ct_tmp.Equals("PNF") || ma_ct_tmp.Equals("HD5")) loai_hd = 3;
                    else if (ma_ct_tmp.Equals("HD7"))
                    {
                        loai_hd = 4;
                        // HD7 starts at 4. It becomes 2 when is_dc_tang is 1, or 3 when only
                        // is_dc_giam is 1, so is_dc_tang wins when both are 1. Without both
                        // columns it stays 4.
                        if (TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam"))
                            if (TablePH.Rows[i]["is_dc_tang"].ToString().Trim() == "1") loai_hd = 2;
                            else if (TablePH.Rows[i]["is_dc_giam"].ToString().Trim() == "1") loai_hd = 3;
                            else loai_hd = 4;
                    }
                    temp["loai_hd"] = loai_hd;

                    // Restores the voucher's own code from the line pass. For codes that are not
                    // multi-rate, the master's ma_thue replaces it, with empty meaning KT except
                    // for partner 4 HD7. Every tagged row's code entered d_ctThue during the line
                    // pass, so the lookups below find a key.
                    if (d_ctThueRec.ContainsKey(stt_rec_tmp)) d_ctThue[ma_ct_tmp] = d_ctThueRec[stt_rec_tmp];
                    if (TablePH.Columns.Contains("ma_thue") && !InvoiceIssuer.IsNhieuts(ma_ct_tmp))
                    {
                        d_ctThue[ma_ct_tmp] = TablePH.Rows[i]["ma_thue"].ToString().Trim();
                        if (string.IsNullOrEmpty(d_ctThue[ma_ct_tmp]) && !(EInfo.Partner == 4 && ma_ct_tmp == "HD7"))
                            d_ctThue[ma_ct_tmp] = "KT";
                    }
                    // A voucher code of M_KHONG_THUE sets thue_suat to -1, M_KO_TINH_THUE to -2,
                    // and M_THUE_THUHO to -3. For partner 1, the first two also set t_thue to
                    // M_TIEN_0_THUE read as an integer: -1 when the option is empty, but 0 when it
                    // is not a number, because TryParse writes 0 on failure.
                    if (!string.IsNullOrEmpty(d_ctThue[ma_ct_tmp]) && d_ctThue[ma_ct_tmp].Equals(InvoiceIssuer.M_KHONG_THUE)) {
                        temp["thue_suat"] = -1;
                        if ((EInfo.Partner.Equals(1)))
                        {
                            int _thue = -1;
                            if (InvoiceIssuer.M_TIEN_0_THUE != string.Empty) { int.TryParse(InvoiceIssuer.M_TIEN_0_THUE, out _thue); }
                            temp["t_thue"] = _thue;
                        }               
                    }
                    if ((!string.IsNullOrEmpty(d_ctThue[ma_ct_tmp]) && d_ctThue[ma_ct_tmp].Equals(InvoiceIssuer.M_KO_TINH_THUE)))
                    {
                        temp["thue_suat"] = -2;
                        if ((EInfo.Partner.Equals(1)))
                        {
                            int _thue = -1;
                            if (InvoiceIssuer.M_TIEN_0_THUE != string.Empty) { int.TryParse(InvoiceIssuer.M_TIEN_0_THUE, out _thue); }
                            temp["t_thue"] = _thue;
                        }     
                    }
                    //Thuế thu hộ
                    if ((!string.IsNullOrEmpty(d_ctThue[ma_ct_tmp]) && d_ctThue[ma_ct_tmp].Equals(InvoiceIssuer.M_THUE_THUHO)))
                    {
                        temp["thue_suat"] = -3;
                    }
                    // Adjusting vouchers that got loai_vc_dc 9, and st 3 vouchers with isKmDgia,
                    // get t_ck equal to t_tien plus the so_bk and ngay_bk values. These conditions
                    // imply the schema step above added so_bk and ngay_bk. TablePH must carry them
                    // too.
                    if (EInfo.Partner == 4 && InvoiceIssuer.M_TT_AD_HDDT.Equals("2")
                        && (((ma_ct_tmp == "HD3" || ma_ct_tmp == "HD4" || ma_ct_tmp == "PNF" || ma_ct_tmp == "HD5" || (ma_ct_tmp.Equals("HD7") || ma_ct_tmp.Equals("PX7")) && TablePH.Rows[i]["is_dc_giam"].ToString().Trim() == "1")
                                && (st == 2 || st == 4) && dtMaster.Columns.Contains("loai_vc_dc") && dtMaster.Columns.Contains("t_ck") && SysData.ToInt(temp["loai_vc_dc"]) == 9)
                            || (st == 3 && isKmDgia)))
                    {
                        temp["t_ck"] = temp["t_tien"];
                        temp["so_bk"] = TablePH.Rows[i]["so_bk"];
                        // A DBNull ngay_bk leaves ngay_bk empty. Any other value must parse as a
                        // date.
                        if (TablePH.Rows[i]["ngay_bk"] != null && TablePH.Rows[i]["ngay_bk"] != DBNull.Value)
                            temp["ngay_bk"] = DateTime.Parse(TablePH.Rows[i]["ngay_bk"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                    }
                    // Partner 4 copies buyer identity and gc_td4 to gc_td9 straight from TablePH,
                    // so these source columns must exist.
                    if (EInfo.Partner == 4)
                    {
                        temp["so_cmnd"] = TablePH.Rows[i]["so_cmnd"];
                        temp["so_hc"] = TablePH.Rows[i]["so_hc"];
                        temp["ma_dv_mua"] = TablePH.Rows[i]["ma_dv_mua"];
                        temp["gc_td4"] = TablePH.Rows[i]["gc_td4"];
                        temp["gc_td5"] = TablePH.Rows[i]["gc_td5"];
                        temp["gc_td6"] = TablePH.Rows[i]["gc_td6"];
                        temp["gc_td7"] = TablePH.Rows[i]["gc_td7"];
                        temp["gc_td8"] = TablePH.Rows[i]["gc_td8"];
                        temp["gc_td9"] = TablePH.Rows[i]["gc_td9"];
                    }
                    //---
                    InvoiceIssuer.M_READ_FC = ((int.Parse(((string)JalroTra.StartupBase.SysObj.GetOption("M_READ_FC")).ToString().Trim()).Equals(0)) ? false : true);
                    // Input for the amount in words: language M_READ_LAN, the currency rows of
                    // DsTrans's TableNTInfo table, the currency code (VND when ma_nt is empty),
                    // t_tt as a double, and the M_READ_FC flag. That flag is set just above from
                    // option M_READ_FC: 0 gives false, and int.Parse throws on text that is not a
                    // number.
                    object[] objs = new object[5] { InvoiceIssuer.M_READ_LAN, InvoiceIssuer.DsTrans.Tables["TableNTInfo"].Rows, tmp_ma_nt0.Trim().Equals("") ? "VND" : tmp_ma_nt0, System.Convert.ToDouble(temp["t_tt"].ToString()), InvoiceIssuer.M_READ_FC };
                    // The second text uses E when M_READ_LAN is V and V for any other value, and
                    // fills t_tt_in_word2.
                    object[] objs2 = new object[5] { InvoiceIssuer.M_READ_LAN.Equals("V") ? "E" : "V", InvoiceIssuer.DsTrans.Tables["TableNTInfo"].Rows, tmp_ma_nt0.Trim().Equals("") ? "VND" : tmp_ma_nt0, System.Convert.ToDouble(temp["t_tt"].ToString()), InvoiceIssuer.M_READ_FC };
                    // Read3 is chosen when the batch-wide VoucherCode is HD3 or HD4, or HD7 with
                    // both is_dc columns present and is_dc_giam at 1. The && tests apply to HD7
                    // only because && binds before ||. All other cases use Read.
                    if (InvoiceIssuer.VoucherCode == "HD3" || InvoiceIssuer.VoucherCode == "HD4" || InvoiceIssuer.VoucherCode == "HD7" && TablePH.Columns.Contains("is_dc_tang") && TablePH.Columns.Contains("is_dc_giam") && TablePH.Rows[i]["is_dc_giam"].ToString().Trim() == "1")
                    {
                        temp["t_tt_in_word"] = InvoiceIssuer.CallModule("SmLib.dll;SmLib.DocSo;Read3", objs).ToString();
                        temp["t_tt_in_word2"] = InvoiceIssuer.CallModule("SmLib.dll;SmLib.DocSo;Read3", objs2).ToString();
                    }
                    else
                    {
                        temp["t_tt_in_word"] = InvoiceIssuer.CallModule("SmLib.dll;SmLib.DocSo;Read", objs).ToString();
                        temp["t_tt_in_word2"] = InvoiceIssuer.CallModule("SmLib.dll;SmLib.DocSo;Read", objs2).ToString();
                    }
                    dtMaster.Rows.Add(temp);
                    // The row has already been added, and the loai_kh fix-ups reach it as
                    // dtMaster.Rows[i]. That index is right only because dtMaster was empty when
                    // the pass began.
                    if (InvoiceIssuer.Type_HD.Equals("INVOICES"))
                    {
                        string loaikh = dtMaster.Rows[i]["loai_kh"].ToString().Trim();
                        switch (loaikh)
                        {
                            case "0":
                                {
                                    // loai_kh 0 with no ma_so_thue: ten_kh takes ten_kh_thue, and
                                    // is cleared when ong_ba equals ten_kh_thue. Example: ong_ba P
                                    // and ten_kh_thue P leave ten_kh empty and ong_ba P.
                                    string msthue = dtMaster.Rows[i]["ma_so_thue"].ToString().Trim();
                                    if (string.IsNullOrEmpty(msthue))
                                    {
                                        dtMaster.Rows[i]["ten_kh"] = dtMaster.Rows[i]["ten_kh_thue"].ToString().Trim();
                                        string ongba = dtMaster.Rows[i]["ong_ba"].ToString().Trim();
                                        if (!ongba.Equals(string.Empty))
                                        {
                                            if (dtMaster.Rows[i]["ong_ba"].ToString().Trim() == dtMaster.Rows[i]["ten_kh_thue"].ToString().Trim())
                                            {
                                                dtMaster.Rows[i]["ten_kh"] = string.Empty;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "1":
                                {
                                    // loai_kh 1 acts only when ma_so_thue is a dash. It then
                                    // clears ma_so_thue, and also clears ten_kh when ten_kh equals
                                    // a non-empty ong_ba.
                                    string msthue = dtMaster.Rows[i]["ma_so_thue"].ToString().Trim();
                                    if (!msthue.Equals("-"))//truong hop doanh nghiep khong xuat duoc  MST trong HDGTGT
                                    {
                                        break;
                                    }
                                    string ongba = dtMaster.Rows[i]["ong_ba"].ToString().Trim();
                                    if (!ongba.Equals(string.Empty))
                                    {
                                        if (dtMaster.Rows[i]["ten_kh"].ToString().Trim() == ongba)
                                        {
                                            dtMaster.Rows[i]["ten_kh"] = string.Empty;
                                            dtMaster.Rows[i]["ma_so_thue"] = string.Empty;
                                        }
                                        else
                                        {
                                            dtMaster.Rows[i]["ma_so_thue"] = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        dtMaster.Rows[i]["ma_so_thue"] = string.Empty;
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
            }
            // DataCustomize copies option-listed columns from the snapshot and stamps mau_hddt,
            // so_seri_hddt and so_ct_hddt on the first master row. It needs at least one master
            // row.
            data = DataCustomize(data, dataSet);
            if (InvoiceIssuer.M_MUTI_TAX_HDDT == "1")
                data = InvoiceIssuer.PrepareDataTax(data, st);
            // For multi-tax output with M_THEM_CK_HDDT 2 in an INVOICES batch, discount rows are
            // built per tax rate after PrepareDataTaxBeforeDiscount and DieuchinhThueLoai4. The
            // inverse test at the end skips DieuchinhThueLoai4 in this case, so it runs only once.
            if (InvoiceIssuer.M_MUTI_TAX_HDDT == "1" && InvoiceIssuer.M_THEM_CK_HDDT == "2" && InvoiceIssuer.Type_HD == "INVOICES")
            {
                data = InvoiceIssuer.PrepareDataTaxBeforeDiscount(data);
                // x_TableDtl collects the new rows for all vouchers. They are appended only after
                // the loop, so they follow every voucher's existing detail rows rather than
                // sitting with their own voucher.
                DataTable x_TableDtl = data.Tables[1].Clone();
                //Điều chỉnh thuế TS cho phù hợp % thuế TS
                InvoiceIssuer.DieuchinhThueLoai4(data);
                //---
                foreach (DataRow dr in data.Tables[0].Rows)
                {
                    // Works on a copy of one voucher's detail rows, matched on key, so the ck
                    // edits below do not reach data.
                    DataTable x_TableCT = data.Tables[1].Clone();
                    string tmpStt_rec = dr["key"].ToString().Trim();
                    data.Tables[1].AsEnumerable().Where(x => x.Field<string>("key") == tmpStt_rec)
                        .CopyToDataTable(x_TableCT, LoadOption.PreserveChanges);
                    //Cập nhật lại đúng vat
                    foreach (DataRow _dr in x_TableCT.Rows)
                    {
                        // Empty ck values become 0 in the copy, so Sum(ck) over the matching rows
                        // yields a number. Compute returns DBNull when every summed value is null,
                        // and Convert.ToDecimal throws on DBNull.
                        decimal _CK = 0;
                        decimal.TryParse(_dr["ck"].ToString(), out _CK);
                        _dr["ck"] = _CK;
                    }
                    // Rows are grouped by the detail thue_suati: 0, 3.5, 5, 7, 8, 10, -1 and -2.
                    // Lines at any other rate, such as -3, get no discount row here.
                    var result1 = x_TableCT.Select().Where(x => SysData.ToDec(x["thue_suati"]) == 0);
                    var result2 = x_TableCT.Select().Where(x => SysData.ToDec(x["thue_suati"]) == 3.5m);
                    var result3 = x_TableCT.Select().Where(x => SysData.ToDec(x["thue_suati"]) == 5);
                    var result4 = x_TableCT.Select().Where(x => SysData.ToDec(x["thue_suati"]) == 7);
                    var result5 = x_TableCT.Select().Where(x => SysData.ToDec(x["thue_suati"]) == 8);
                    var result7 = x_TableCT.Select().Where(x => SysData.ToDec(x["thue_suati"]) == 10);
                    var result11 = x_TableCT.Select().Where(x => SysData.ToDec(x["thue_suati"]) == -1);
                    var result10 = x_TableCT.Select().Where(x => SysData.ToDec(x["thue_suati"]) == -2);

                    int round = int.Parse(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND").ToString().Trim());
                    if(InvoiceIssuer.BaseCurrencyCode != dr["ma_nt"].ToString().Trim() && InvoiceIssuer.M_RELEASED_FC == "1")
                        round = int.Parse(JalroTra.StartupBase.SysObj.GetSysVar("M_ROUND_NT").ToString().Trim());

                    // Each rate present yields one row: tien is the rate's summed ck, ck is the
                    // same (or 0 for partner 4), and thue is summed thue_truoc_ck_tmp minus summed
                    // thue_sau_ck_tmp. Example: ck 100,000 and 50,000 at rate 8, with tax 80,000
                    // before and 68,000 after, give tien 150,000 and thue 12,000. A zero ck total
                    // adds no row.
                    if (result1.Count() > 0)
                    {
                        DataRow drtemp_1 = x_TableDtl.NewRow();
                        if (InvoiceIssuer.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr["gc_thue"].ToString().Trim() != "")
                            drtemp_1["ten_vt"] = dr["gc_thue"].ToString().Trim();
                        else
                            drtemp_1["ten_vt"] = "(Chiết khấu)";
                        drtemp_1["key"] = tmpStt_rec;
                        drtemp_1["thue_suati"] = 0;
                        // These filters use DataColumn expression syntax. Only ck was zero-filled,
                        // so the two tax sums need thue_truoc_ck_tmp and thue_sau_ck_tmp present
                        // and set on at least one matching row, or Convert.ToDecimal throws on
                        // DBNull.
                        decimal ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(ck)", "thue_suati = 0"));
                        decimal thue_truoc_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 0"));
                        decimal thue_sau_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 0"));
                        drtemp_1["tien"] = ck_tmp;
                        drtemp_1["ck"] = EInfo.Partner == 4 ? 0 : ck_tmp;
                        drtemp_1["thue"] = thue_truoc_ck_tmp - thue_sau_ck_tmp;
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1")) drtemp_1["xu_ly"] = InvoiceIssuer.GetTinhChat("4");
                        if(ck_tmp != 0) x_TableDtl.Rows.Add(drtemp_1);
                    }

                    if (result2.Count() > 0)
                    {
                        DataRow drtemp_1 = x_TableDtl.NewRow();
                        if (InvoiceIssuer.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr["gc_thue"].ToString().Trim() != "")
                            drtemp_1["ten_vt"] = dr["gc_thue"].ToString().Trim();
                        else
                            drtemp_1["ten_vt"] = "(Chiết khấu)";
                        drtemp_1["key"] = tmpStt_rec;
                        drtemp_1["thue_suati"] = 3.5;
                        decimal ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(ck)", "thue_suati = 3.5"));
                        decimal thue_truoc_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 3.5"));
                        decimal thue_sau_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 3.5"));
                        drtemp_1["tien"] = ck_tmp;
                        drtemp_1["ck"] = EInfo.Partner == 4 ? 0 : ck_tmp;
                        drtemp_1["thue"] = thue_truoc_ck_tmp - thue_sau_ck_tmp;
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1")) drtemp_1["xu_ly"] = InvoiceIssuer.GetTinhChat("4");
                        // For partner 5, the 3.5 and 7 rows also get so_luong and gia 0. The other
                        // rates leave them empty.
                        if (EInfo.Partner == 5)
                        {
                            drtemp_1["so_luong"] = 0;
                            drtemp_1["gia"] = 0;
                        }
                        if (ck_tmp != 0) x_TableDtl.Rows.Add(drtemp_1);
                    }

                    if (result3.Count() > 0)
                    {
                        DataRow drtemp_1 = x_TableDtl.NewRow();
                        if (InvoiceIssuer.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr["gc_thue"].ToString().Trim() != "")
                            drtemp_1["ten_vt"] = dr["gc_thue"].ToString().Trim();
                        else
                            drtemp_1["ten_vt"] = "(Chiết khấu)";
                        drtemp_1["key"] = tmpStt_rec;
                        drtemp_1["thue_suati"] = 5;
                        decimal ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(ck)", "thue_suati = 5"));
                        decimal thue_truoc_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 5"));
                        decimal thue_sau_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 5"));
                        drtemp_1["tien"] = ck_tmp;
                        drtemp_1["ck"] = EInfo.Partner == 4 ? 0 : ck_tmp;
                        drtemp_1["thue"] = thue_truoc_ck_tmp - thue_sau_ck_tmp;
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1")) drtemp_1["xu_ly"] = InvoiceIssuer.GetTinhChat("4");
                        if (ck_tmp != 0) x_TableDtl.Rows.Add(drtemp_1);
                    }

                    if (result4.Count() > 0)
                    {
                        DataRow drtemp_1 = x_TableDtl.NewRow();
                        if (InvoiceIssuer.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr["gc_thue"].ToString().Trim() != "")
                            drtemp_1["ten_vt"] = dr["gc_thue"].ToString().Trim();
                        else
                            drtemp_1["ten_vt"] = "(Chiết khấu)";
                        drtemp_1["key"] = tmpStt_rec;
                        drtemp_1["thue_suati"] = 7;
                        decimal ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(ck)", "thue_suati = 7"));
                        decimal thue_truoc_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 7"));
                        decimal thue_sau_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 7"));
                        drtemp_1["tien"] = ck_tmp;
                        drtemp_1["ck"] = EInfo.Partner == 4 ? 0 : ck_tmp;
                        drtemp_1["thue"] = thue_truoc_ck_tmp - thue_sau_ck_tmp;
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1")) drtemp_1["xu_ly"] = InvoiceIssuer.GetTinhChat("4");
                        if (EInfo.Partner == 5)
                        {
                            drtemp_1["so_luong"] = 0;
                            drtemp_1["gia"] = 0;
                        }
                        if (ck_tmp != 0) x_TableDtl.Rows.Add(drtemp_1);
                    }

                    if (result5.Count() > 0)
                    {
                        DataRow drtemp_1 = x_TableDtl.NewRow();
                        if (InvoiceIssuer.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr["gc_thue"].ToString().Trim() != "")
                            drtemp_1["ten_vt"] = dr["gc_thue"].ToString().Trim();
                        else
                            drtemp_1["ten_vt"] = "(Chiết khấu)";
                        drtemp_1["key"] = tmpStt_rec;
                        drtemp_1["thue_suati"] = 8;
                        decimal ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(ck)", "thue_suati = 8"));
                        decimal thue_truoc_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 8"));
                        decimal thue_sau_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 8"));
                        drtemp_1["tien"] = ck_tmp;
                        drtemp_1["ck"] = EInfo.Partner == 4 ? 0 : ck_tmp;
                        drtemp_1["thue"] = thue_truoc_ck_tmp - thue_sau_ck_tmp;
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1")) drtemp_1["xu_ly"] = InvoiceIssuer.GetTinhChat("4");
                        if (ck_tmp != 0) x_TableDtl.Rows.Add(drtemp_1);
                    }

                    if (result7.Count() > 0)
                    {
                        DataRow drtemp_1 = x_TableDtl.NewRow();
                        if (InvoiceIssuer.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr["gc_thue"].ToString().Trim() != "")
                            drtemp_1["ten_vt"] = dr["gc_thue"].ToString().Trim();
                        else
                            drtemp_1["ten_vt"] = "(Chiết khấu)";
                        drtemp_1["key"] = tmpStt_rec;
                        drtemp_1["thue_suati"] = 10;
                        decimal ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(ck)", "thue_suati = 10"));
                        decimal thue_truoc_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = 10"));
                        decimal thue_sau_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = 10"));
                        drtemp_1["tien"] = ck_tmp;
                        drtemp_1["ck"] = EInfo.Partner == 4 ? 0 : ck_tmp;
                        drtemp_1["thue"] = thue_truoc_ck_tmp - thue_sau_ck_tmp;
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1")) drtemp_1["xu_ly"] = InvoiceIssuer.GetTinhChat("4");
                        if (ck_tmp != 0) x_TableDtl.Rows.Add(drtemp_1);
                    }

                    if (result11.Count() > 0)
                    {
                        DataRow drtemp_1 = x_TableDtl.NewRow();
                        if (InvoiceIssuer.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr["gc_thue"].ToString().Trim() != "")
                            drtemp_1["ten_vt"] = dr["gc_thue"].ToString().Trim();
                        else
                            drtemp_1["ten_vt"] = "(Chiết khấu)";
                        drtemp_1["key"] = tmpStt_rec;
                        drtemp_1["thue_suati"] = -1;
                        decimal ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(ck)", "thue_suati = -1"));
                        decimal thue_truoc_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = -1"));
                        decimal thue_sau_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = -1"));
                        drtemp_1["tien"] = ck_tmp;
                        drtemp_1["ck"] = EInfo.Partner == 4 ? 0 : ck_tmp;
                        drtemp_1["thue"] = thue_truoc_ck_tmp - thue_sau_ck_tmp;
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1")) drtemp_1["xu_ly"] = InvoiceIssuer.GetTinhChat("4");
                        if (ck_tmp != 0) x_TableDtl.Rows.Add(drtemp_1);
                    }
                    if (result10.Count() > 0)
                    {
                        DataRow drtemp_1 = x_TableDtl.NewRow();
                        if (InvoiceIssuer.M_TEN_CK == "1" && TablePH.Columns.Contains("gc_thue") && dr["gc_thue"].ToString().Trim() != "")
                            drtemp_1["ten_vt"] = dr["gc_thue"].ToString().Trim();
                        else
                            drtemp_1["ten_vt"] = "(Chiết khấu)";
                            drtemp_1["key"] = tmpStt_rec;
                        drtemp_1["thue_suati"] = -2;
                        decimal ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(ck)", "thue_suati = -2"));
                        decimal thue_truoc_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_truoc_ck_tmp)", "thue_suati = -2"));
                        decimal thue_sau_ck_tmp = Convert.ToDecimal(x_TableCT.Compute("Sum(thue_sau_ck_tmp)", "thue_suati = -2"));
                        drtemp_1["tien"] = ck_tmp;
                        drtemp_1["ck"] = EInfo.Partner == 4 ? 0 : ck_tmp;
                        drtemp_1["thue"] = thue_truoc_ck_tmp - thue_sau_ck_tmp;
                        if (InvoiceIssuer.NCC635.Any(x => x == EInfo.Partner) && InvoiceIssuer.M_SD_QD635.Equals("1")) drtemp_1["xu_ly"] = InvoiceIssuer.GetTinhChat("4");
                        if (ck_tmp != 0) x_TableDtl.Rows.Add(drtemp_1);                                                
                    }
                }
                // ItemArray copies the values into a new row of data's detail table, because a row
                // cannot belong to two tables.
                foreach (DataRow dr in x_TableDtl.Rows)
                    data.Tables[1].Rows.Add(dr.ItemArray);
            }
            // DataCustomize2 applies the M_CUST_HDDT mappings, also reading from the snapshot.
            data = DataCustomize2(data, dataSet);
           
            // The plug-in receives st and the batch's VoucherCode as strings.
            Dictionary<string, string> ht = new Dictionary<string, string>();
            ht.Add("st", st.ToString());
            ht.Add("M_MA_CT", InvoiceIssuer.VoucherCode);
            try{
            //Custom data
            string path = JalroTra.StartupBase.SysObj.M_StartUp_Path;
            string assembyName = "CALMEVIA0";
            string className = "CALMEVIA0";
            string methodName = "CustomizeData";
            // When the plug-in returns a set with a different number of tables, isErrorLib0 is
            // set, but the returned set is still used.
            int lognTableCount = data.Tables.Count;
            object[] paramsFunction = new object[] { InvoiceIssuer.dsSource0, data, ht };            
            // Process returns null when the DLL is absent or when loading or calling fails, and
            // data then stays as it was. A returned object that is not a DataSet makes the cast
            // throw. The catch logs that through ErrorLog and leaves data unchanged.
            object result = Process(path, assembyName, className, methodName, paramsFunction);
            if (result != null) { data = (DataSet)result; if (lognTableCount != data.Tables.Count) InvoiceIssuer.isErrorLib0 = true; }
            } catch (Exception ex){
                ErrorLog.CatchMessage(ex);
            }
            
            // The final InvoiceIssuer steps run on whatever the plug-in returned: DieuChinhLoai90,
            // then DieuchinhThueLoai4 unless the per-rate block already ran it, then
            // CapnhatSttTinhchat4.
            InvoiceIssuer.DieuChinhLoai90(data);
            if (InvoiceIssuer.M_MUTI_TAX_HDDT != "1" || InvoiceIssuer.M_THEM_CK_HDDT != "2" || InvoiceIssuer.Type_HD != "INVOICES") 
                InvoiceIssuer.DieuchinhThueLoai4(data);
            InvoiceIssuer.CapnhatSttTinhchat4(data);
        }        
        /// <summary>
        /// Loads path\assembyName.dll, creates assembyName.className through its parameterless
        /// constructor, and calls methodName, choosing the overload by the runtime types of the
        /// arguments. It returns the call's result. A missing file appends a timestamped line to
        /// assembly_log.txt in path and returns null.
        /// </summary>
        public static object Process(string path, string assembyName, string className, string methodName, object[] parameters)
        {
            object objResult = null;
            System.Reflection.MethodInfo methodInfo = null;
            System.Reflection.ConstructorInfo constructorInfo = null;
            Type type = null;
            object objectOfCallingClass = null;
            Type[] mArray = null;

            int index = 0;
            try
            {
                // Neu file .DLL khong ton tai tra ve nothing 
                if (!System.IO.File.Exists(path + "\\" + assembyName + ".dll"))
                {
                    // The log file is opened for append and closed by using, so repeated misses
                    // add one line each.
                    using (System.IO.StreamWriter w = new System.IO.StreamWriter(path + "\\assembly_log.txt", true))
                    {
                        w.WriteLine(DateTime.Now + assembyName + ".dll is not exist.");
                    }
                    return null;
                }
                // The type is looked up as assembyName used as namespace, plus className. GetType
                // returns null when no such type exists, and the failure that follows is caught,
                // giving null.
                type = System.Reflection.Assembly.LoadFrom(path + "\\" + assembyName + ".dll").GetType(assembyName + "." + className);

                // A null argument leaves a null entry in the type array, and GetMethod throws on
                // that. Every argument must therefore be non-null for the call to happen.
                mArray = new Type[parameters.GetUpperBound(0) + 1];
                foreach (object o in parameters)
                {
                    if (o != null)
                    {
                        mArray[index] = o.GetType();
                    }
                    index = index + 1;
                }
                methodInfo = type.GetMethod(methodName, mArray);
                constructorInfo = type.GetConstructor(Type.EmptyTypes);
                objectOfCallingClass = constructorInfo.Invoke(null);
                // Exceptions thrown inside the invoked method arrive wrapped in
                // TargetInvocationException and are caught like any other. All failures give a
                // null result.
                objResult = methodInfo.Invoke(objectOfCallingClass, parameters);
            }
            catch (Exception)
            {
            }
            finally
            {
                methodInfo = null;
                constructorInfo = null;
                objectOfCallingClass = null;
                type = null;
                mArray = null;
            }
            return objResult;
        }
        #endregion

        /// <summary>
        /// Option-driven column copy from the snapshot into the output. M_INV_CUS_PH lists master
        /// columns and M_INV_CUS_CT lists detail columns, separated by ;. Missing columns are added
        /// with the snapshot's type, then values are copied by stt_rec (master) or key and stt_rec0
        /// (detail). Returns the same data0 object.
        /// </summary>
        private static DataSet DataCustomize(DataSet data0, DataSet dsFilter)
        {
            #region Master
            string pro_cus_ph = ((string)JalroTra.StartupBase.SysObj.GetOption("M_INV_CUS_PH")).ToString().Trim();
            string pro_cus_ct = ((string)JalroTra.StartupBase.SysObj.GetOption("M_INV_CUS_CT")).ToString().Trim();
            string[] ph = pro_cus_ph.Split(';');
            string[] ct = pro_cus_ct.Split(';');            
            // Split always returns at least one element, so the real guard is the non-empty option
            // text. Each listed name must exist in snapshot table 0, or reading its DataType
            // fails. A trailing ; gives an empty name that fails the same way.
            if ((ph.Count() > 0) && pro_cus_ph != string.Empty)
            {
                if (data0.Tables.Contains("Master"))
                {
                    foreach (string item in ph)
                    {
                        if (!data0.Tables["Master"].Columns.Contains(item))
                        {
                            Type x_Type = dsFilter.Tables[0].Columns[item].DataType;
                            data0.Tables["Master"].Columns.Add(item, x_Type);
                        }
                    }
                    for (int i = 0; i < data0.Tables["Master"].Rows.Count; i++)
                    {
                        foreach (string item in ph)
                        {
                            if (data0.Tables["Master"].Columns.Contains(item))
                            {
                                List<DataRow> x_Drow = new List<DataRow>();
                                    // Values come from the first snapshot master with the same
                                    // trimmed stt_rec. Master rows without a match keep their
                                    // current value.
                                    x_Drow = dsFilter.Tables[0].Select()
                                        .Where(x => x["stt_rec"].ToString().Trim() == data0.Tables["Master"].Rows[i]["stt_rec"].ToString().Trim()).ToList();                                
                                if (x_Drow.Count > 0)
                                    data0.Tables["Master"].Rows[i][item] = x_Drow.FirstOrDefault()[item];
                            }
                        }
                    }
                }
            }
            #endregion
            #region Detail
            if ((ct.Count() > 0) && pro_cus_ct != string.Empty)
            {
                if (data0.Tables.Contains("detail"))
                {
                    // Detail rows are matched on key plus stt_rec0. Rows added by PrepareData
                    // carry no stt_rec0, except the note row, so they find no source line unless
                    // one has an empty stt_rec0.
                    int vitri = data0.Tables["detail"].Rows.Count;
                    foreach (string item in ct)
                    {
                        if (!data0.Tables["detail"].Columns.Contains(item))
                        {
                            Type x_Type = dsFilter.Tables[1].Columns[item].DataType;
                            data0.Tables["detail"].Columns.Add(item, x_Type);
                        }
                    }
                    for (int i = 0; i < vitri; i++)
                    {
                        foreach (string item in ct)
                        {
                            if (data0.Tables["detail"].Columns.Contains(item))
                            {
                                List<DataRow> x_Drow = new List<DataRow>();
                                x_Drow = dsFilter.Tables[1].Select()
                                    .Where(x => x["stt_rec"].ToString().Trim() == data0.Tables["detail"].Rows[i]["key"].ToString().Trim()
                                        && x["stt_rec0"].ToString().Trim() == data0.Tables["detail"].Rows[i]["stt_rec0"].ToString().Trim()).ToList();
                                if (x_Drow.Count > 0)
                                    data0.Tables["detail"].Rows[i][item] = x_Drow.FirstOrDefault()[item];
                            }
                        }
                    }
                }
            }
            #endregion

            // Only the first master row is stamped. mau_hddt and so_seri_hddt take
            // InvoiceIssuer.pattern and serial, replacing the values set in the master pass.
            // so_ct_hddt takes the first snapshot master's so_ct_hddt.
            if (!data0.Tables["Master"].Columns.Contains("mau_hddt"))
            {
                Type x_Type = dsFilter.Tables[0].Columns["mau_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("mau_hddt", x_Type);
            }
            data0.Tables["Master"].Rows[0]["mau_hddt"] = InvoiceIssuer.pattern;
            if (!data0.Tables["Master"].Columns.Contains("so_seri_hddt"))
            {
                Type x_Type = dsFilter.Tables[0].Columns["so_seri_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_seri_hddt", x_Type);
            }
            data0.Tables["Master"].Rows[0]["so_seri_hddt"] = InvoiceIssuer.serial;
            if (!data0.Tables["Master"].Columns.Contains("so_ct_hddt"))
            {
                Type x_Type = dsFilter.Tables[0].Columns["so_ct_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_ct_hddt", x_Type);
            }
            data0.Tables["Master"].Rows[0]["so_ct_hddt"] = dsFilter.Tables[0].Rows[0]["so_ct_hddt"];
            return data0;
        }

        /// <summary>
        /// Applies option M_CUST_HDDT, a ;-separated list of code=PH?target:source or
        /// code=CT?target:source entries, such as ALL=PH?colA:colB. It adds a ma_ct column to both
        /// output tables, fills it from the snapshot, applies each entry, then drops ma_ct. An
        /// empty option returns data0 untouched.
        /// </summary>
        private static DataSet DataCustomize2(DataSet data0, DataSet dsFilter)
        {
            #region Custom2
            string cl_cus = ((string)JalroTra.StartupBase.SysObj.GetOption("M_CUST_HDDT")).ToString().Trim();
            if (string.IsNullOrEmpty(cl_cus)) return data0;
            else
            {
                if (!data0.Tables["Master"].Columns.Contains("ma_ct"))
                    data0.Tables["Master"].Columns.Add("ma_ct");
                if (!data0.Tables["detail"].Columns.Contains("ma_ct"))
                    data0.Tables["detail"].Columns.Add("ma_ct");
                // Each master takes the ma_ct of the first snapshot master with the same untrimmed
                // stt_rec.
                foreach (DataRow ph in data0.Tables["Master"].Rows)
                {
                    foreach (DataRow ph_tmp in dsFilter.Tables[0].Rows)
                    {
                        if (ph["stt_rec"].ToString().Equals(ph_tmp["stt_rec"].ToString()))
                        {
                            ph["ma_ct"] = ph_tmp["ma_ct"];
                            break;
                        }
                    }
                }
                // There is no break here, so a detail row ends with the ma_ct of the last snapshot
                // line sharing its key.
                foreach (DataRow dt in data0.Tables["detail"].Rows)
                {
                    foreach (DataRow dt_tmp in dsFilter.Tables[1].Rows)
                    {
                        if (dt["key"].ToString().Equals(dt_tmp["stt_rec"].ToString()))
                        {
                            dt["ma_ct"] = dt_tmp["ma_ct"];
                        }
                    }
                }
                data0.AcceptChanges();
                string[] cl = cl_cus.Split(';');
                foreach (string item in cl)
                {
                    // Each entry must contain =, ? and :, or an index [1] throws. Example:
                    // ALL=PH?colA:colB gives code ALL, side PH, target colA and source colB.
                    string _key_ma_ct = item.Split('=')[0];
                    bool is_ma_ct = item.Split('=')[1].Split('?')[0].Equals("PH");
                    string _column_item = item.Split('=')[1].Split('?')[1].Split(':')[0];
                    string _column_dsFilter_item = item.Split('=')[1].Split('?')[1].Split(':')[1];
                    if (is_ma_ct)
                    {
                        // PH entries act on the first master row only and read the source from the
                        // first snapshot master. ALL applies regardless of code; any other code
                        // must equal that row's ma_ct. An empty source leaves the target
                        // unchanged, and the target column must already exist in Master.
                        string mm = dsFilter.Tables[0].Rows[0][_column_dsFilter_item].ToString();
                        if (_key_ma_ct.Equals("ALL"))
                        {
                            if (!string.IsNullOrEmpty(mm))
                                data0.Tables["Master"].Rows[0][_column_item] = mm;
                        }
                        else if (_key_ma_ct.Equals(data0.Tables["Master"].Rows[0]["ma_ct"].ToString()))
                        {
                            if (!string.IsNullOrEmpty(mm))
                                data0.Tables["Master"].Rows[0][_column_item] = mm;
                        }
                    }
                    else
                    {
                        // CT entries first write the source value into the target column of the
                        // snapshot lines, for ALL or a matching ma_ct, skipping empty values. This
                        // needs the target in both tables and the source in the snapshot.
                        foreach (DataRow dr_dt in dsFilter.Tables[1].Rows)
                        {
                            if (data0.Tables["detail"].Columns.Contains(_column_item) && dsFilter.Tables[1].Columns.Contains(_column_item) && dsFilter.Tables[1].Columns.Contains(_column_dsFilter_item))
                            {
                                string mm = dr_dt[_column_dsFilter_item].ToString();
                                if (_key_ma_ct.Equals("ALL"))
                                {
                                    if (!string.IsNullOrEmpty(mm))
                                        dr_dt[_column_item] = mm;
                                }
                                else if (_key_ma_ct.Equals(dr_dt["ma_ct"]))
                                {
                                    if (!string.IsNullOrEmpty(mm))
                                        dr_dt[_column_item] = mm;
                                }
                            }
                        }
                        dsFilter.Tables[1].AcceptChanges();
                        // Then every output detail row whose key and stt_rec0 match a snapshot
                        // line takes that line's target value. Lines whose code did not match are
                        // copied as well, carrying their original target value.
                        foreach (DataRow dr_main in data0.Tables["Master"].Rows)
                        {                            
                            string stt_rec_tmp = dr_main["stt_rec"].ToString();
                            DataTable TableCT_tmp = dsFilter.Tables[1].Clone();
                            dsFilter.Tables[1].AsEnumerable().Where(x => x.Field<string>("stt_rec") == stt_rec_tmp)
                                                            .CopyToDataTable(TableCT_tmp, LoadOption.PreserveChanges);

                            foreach (DataRow dr in data0.Tables["detail"].Rows)
                            {
                                foreach (DataRow dr_tmp in TableCT_tmp.Rows)
                                {
                                    if (dr["key"].ToString().Equals(dr_tmp["stt_rec"].ToString()))
                                    {
                                        if (dr["stt_rec0"].ToString().Equals(dr_tmp["stt_rec0"].ToString()))
                                        {
                                            dr[_column_item] = dr_tmp[_column_item];
                                        }
                                    }
                                }
                            }
                        }
                        data0.Tables["detail"].AcceptChanges();
                    }
                }
                // ma_ct is removed from both tables whatever its origin. A ma_ct column brought in
                // earlier by DataCustomize is dropped here too.
                data0.Tables["Master"].Columns.Remove("ma_ct");
                data0.Tables["detail"].Columns.Remove("ma_ct");
                data0.AcceptChanges();
                return data0;
            }
            #endregion
        }
    }
}
