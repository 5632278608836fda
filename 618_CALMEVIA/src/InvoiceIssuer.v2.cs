/*
 * Holds the static settings and working tables for issuing electronic invoices, and the helpers
 * that read them. Run must be called first: it reads the system options and variables into the
 * static fields and builds empty tracking tables. Later calls depend on those fields. IsNhieuts,
 * isDateHDDT and the ProcessEI overloads all read them. The package form of ProcessEI wraps one
 * run of the four-argument ProcessEI and compares the tagged rows with the released count.
 * JoinMail and SplitMail merge comma-separated e-mail lists and drop exact repeats.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JalroTra;
using System.Windows;
using System.Data;
using Sm;
using System.Data.SqlClient;
using FA11Einvoice;
namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        #region Properties
        private static SqlCommand cmd;
        private static bool chekacc;
        public static string InvoiceDataText = "";
        private static DataRow Command_strbrw;
        private static int M_KT_NGAY_HDDT = 0, M_IMPORT_HDDT = 0;
        public static int M_NHIEU_TS = 0;
        public static string M_EMAIL_RELEASED = "";
        public static bool M_READ_FC;

        public static string
            M_SD_HDDT,
            M_SD_TOKEN,
            M_KHONG_THUE,
            M_KO_TINH_THUE,
            M_THUE_THUHO,
            M_TIEN_0_THUE,
            M_THUE_TS_35,
            M_THUE_TS_07,
            sttDieuChinh = "";

        private static string
            sttThayThe = "",
            phThayThe = "",
            phDieuChinh = "",
            ma_ctDieuChinh = "";

        public static int M_TACHGOP_3507 = 0;
        public static string M_THEM_CK_HDDT;
        public static string serial = "", pattern = "", despattern = "";
        public static string M_PH_HDDT_HD4, M_RELEASED_FC, M_TEMP_SUM_KM;

        private static string[] MultiTaxVoucherCodes;
        #endregion
        public static string[] List_ct_nhieu_ts
        {
            get
            {
                // The list is built once and then cached for the life of the process. If it is
                // first read before Run has set M_MUTI_TAX_HDDT, the configured extra codes are
                // left out until restart.
                if (MultiTaxVoucherCodes != null) return MultiTaxVoucherCodes;
                List<string> list = new List<string>();
                list.AddRange("HD1;HD4;HD5;HDR;HDS".Split(';'));
                // The five fixed codes are always present. With the option "1" and
                // M_MA_CT_NHIEU_TS set to "X1;X2", the list has seven codes. An empty variable
                // adds one empty code.
                if (M_MUTI_TAX_HDDT == "1")
                    list.AddRange(SysObj.GetSysVar("M_MA_CT_NHIEU_TS").ToString().Trim().Split(';'));
                MultiTaxVoucherCodes = list.ToArray();
                return MultiTaxVoucherCodes;
            }
        }
        public static bool IsNhieuts(string ma_ct)
        {
            // This is an exact, case-sensitive match against the cached list.
            return List_ct_nhieu_ts.Contains(ma_ct);
        }
        public static string M_READ_LAN;
        private static DataTable VoucherTable;
        public static void Run()
        {
            // A failure at any step skips the rest of the loading and is passed on to the caller.
            try
            {
                SysObj.SynchroFile(".", "EvreDex.Crypto.dll");
                // The six tracking tables share the same three columns (ma_ct, stt_rec, so_ct).
                // Each Run replaces them with new, empty tables.
                dtVoucherEdit_hddt = new DataTable();
                dtVoucherEdit_hddt.Columns.Add("ma_ct", typeof(string));
                dtVoucherEdit_hddt.Columns.Add("stt_rec", typeof(string));
                dtVoucherEdit_hddt.Columns.Add("so_ct", typeof(string));
                dtVoucherEdit_postct00 = new DataTable();
                dtVoucherEdit_postct00.Columns.Add("ma_ct", typeof(string));
                dtVoucherEdit_postct00.Columns.Add("stt_rec", typeof(string));
                dtVoucherEdit_postct00.Columns.Add("so_ct", typeof(string));
                dtVoucherEdit_sdhddt = new DataTable();
                dtVoucherEdit_sdhddt.Columns.Add("ma_ct", typeof(string));
                dtVoucherEdit_sdhddt.Columns.Add("stt_rec", typeof(string));
                dtVoucherEdit_sdhddt.Columns.Add("so_ct", typeof(string));

                dtVoucher_released = new DataTable();
                dtVoucher_released.Columns.Add("ma_ct", typeof(string));
                dtVoucher_released.Columns.Add("stt_rec", typeof(string));
                dtVoucher_released.Columns.Add("so_ct", typeof(string));

                dtCheck_DC = new DataTable();
                dtCheck_DC.Columns.Add("ma_ct", typeof(string));
                dtCheck_DC.Columns.Add("stt_rec", typeof(string));
                dtCheck_DC.Columns.Add("so_ct", typeof(string));

                dtCheck_TT = new DataTable();
                dtCheck_TT.Columns.Add("ma_ct", typeof(string));
                dtCheck_TT.Columns.Add("stt_rec", typeof(string));
                dtCheck_TT.Columns.Add("so_ct", typeof(string));
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                // This single row defaults the start and end of the period to today's date, with
                // no time part.
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);

                M_LAN = SysObj.GetOption("M_LAN").ToString();
                string currency_curr = SysObj.GetOption("M_MA_NT0").ToString();
                BaseCurrencyCode = currency_curr;

                // Convert.ToInt16 throws if the user id does not fit in a short or is not numeric.
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();

                M_SD_HDDT = (string)SysObj.GetOption("M_SD_HDDT");
                M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");
                // int.Parse throws on an empty or non-numeric option, and the outer catch then
                // passes the error on. Only M_TEMP_SUM_KM below has a fallback.
                M_KT_NGAY_HDDT = int.Parse(SysObj.GetOption("M_KT_NGAY_HDDT").ToString().Trim());
                M_IMPORT_HDDT = int.Parse(SysObj.GetOption("M_IMPORT_HDDT").ToString().Trim());
                M_KHONG_THUE = SysObj.GetOption("M_KHONG_THUE").ToString().Trim();
                M_KO_TINH_THUE = SysObj.GetOption("M_KO_TINH_THUE").ToString().Trim();
                M_THUE_THUHO = SysObj.GetOption("M_THUE_THUHO").ToString().Trim();
                M_THUE_TS_35 = SysObj.GetOption("M_THUE_TS_35").ToString().Trim();
                M_THUE_TS_07 = SysObj.GetOption("M_THUE_TS_07").ToString().Trim();
                M_TACHGOP_3507 = int.Parse(SysObj.GetOption("M_TACHGOP_3507").ToString().Trim());
                // M_TIEN_0_THUE is read only for partner 1; for every other partner it stays
                // empty.
                if (EInfo.Partner.Equals(1))
                    M_TIEN_0_THUE = SysObj.GetOption("M_TIEN_0_THUE").ToString().Trim();
                else
                    M_TIEN_0_THUE = string.Empty;
                M_THEM_CK_HDDT = SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim();
                M_PH_HDDT_HD4 = SysObj.GetSysVar("M_PH_HDDT_HD4").ToString().Trim();
                M_RELEASED_FC = SysObj.GetOption("M_RELEASED_FC").ToString().Trim();
                M_READ_LAN = SysObj.GetOption("M_READ_LAN").ToString().Trim();
                M_NGAY_KY_HD = SysObj.GetOption("M_NGAY_KY_HD").ToString().Trim();

                M_TT_AD_HDDT = SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim();

                // This test uses M_SD_TOKEN as it was read. The override that forces the token off
                // comes later, so it can still zero M_NGAY_KY_HD when M_SD_HDDT is not "1".
                if (EInfo.Partner == 1 && M_TT_AD_HDDT == "2" && M_SD_TOKEN == "1")
                    M_NGAY_KY_HD = "0";

                M_MUTI_TAX_HDDT = SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim();
                M_CANCEL_ACTION_HDDT = int.Parse(SysObj.GetSysVar("M_CANCEL_ACTION_HDDT").ToString().Trim());
                M_STT_GHICHU = SysObj.GetOption("M_STT_GHICHU").ToString().Trim();
                M_AP_CK_CK = SysObj.GetOption("M_AP_CK_CK").ToString().Trim();
                M_ADD_INFO_TOP = SysObj.GetOption("M_ADD_INFO_TOP").ToString().Trim();
                M_SD_QD635 = SysObj.GetOption("M_SD_QD635").ToString().Trim();

                // A value of "2" for M_TT_AD_HDDT switches M_SD_QD635 on, whatever the stored
                // option says.
                if (M_TT_AD_HDDT.Equals("2")) M_SD_QD635 = "1";

                #region//// Lay ma ck hddt
                M_TEN_CK = Sys.Option["M_TEN_CK"].ToString();
                // An empty setting falls back to "1".
                if (string.IsNullOrEmpty(M_TEN_CK))
                    M_TEN_CK = "1";
                #endregion
                try
                {
                    M_TEMP_SUM_KM = SysObj.GetOption("M_TEMP_SUM_KM").ToString().Trim();
                }
                catch
                {
                    // Any failure while reading this option leaves "0" rather than stopping the
                    // load.
                    M_TEMP_SUM_KM = "0";
                }

                M_NHIEU_TS = 0;

                // The token is used only together with e-invoicing: unless M_SD_HDDT is "1",
                // M_SD_TOKEN is forced to "0".
                if (!M_SD_HDDT.Equals("1"))
                    M_SD_TOKEN = "0";

                M_EDIT_DC_TT = int.Parse(SysObj.GetOption("M_EDIT_DC_TT").ToString().Trim());
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static bool isDateHDDT(string _so_seri, string _ngay_ct, string _mau_hddt)
        {
            // With the check turned off, the method returns true without querying.
            if (M_KT_NGAY_HDDT == 1)
            {
                // The two lists are paired by position, and both hold fourteen entries. Entry i of
                // _pys is the table queried, and "pxs - pys" is the label selected with each row.
                string _pxs = "HDA;HD1;HDS;PXF;HD7;HD3;PNF;HD4;HD5;HD8;PXD;PXE;PXV;PX7";
                string _pys = "PH81;PH21;PH68;PH86;PH27;PH23;ph76;PH24;ph25;PH28;PH84;PH85;PH95;PH67";

                string[] pxs = _pxs.Split(';');
                string[] pys = _pys.Split(';');
                string lc = string.Empty;
                for (int i = 0; i < pxs.Count(); i++)
                {
                    // A row matches when it has the same serial and form and a non-zero
                    // tinh_trang_hddt, with both e-invoice serial and number filled. Its date must
                    // also be later than @ngay_ct. That value is parsed as dd/mm/yyyy (style 103).
                    // Both sides are compared as yyyy/mm/dd text (style 111), which orders
                    // correctly because the parts are zero-padded. A stored row one day after the
                    // given date therefore matches.
                    lc += string.Format(@"SELECT TOP 1 stt_rec,'{0}' FROM {1} 
                                               WHERE so_seri=@so_seri 
                                               AND tinh_trang_hddt<>0 
                                               AND mau_hddt =@mau_hddt 
                                               AND ISNULL(so_seri_hddt,'')<>'' 
                                               AND ISNULL(so_ct_hddt,'')<>'' 
                                               AND convert(varchar,ngay_ct,111) > CONVERT(VARCHAR,CONVERT(SMALLDATETIME,@ngay_ct,103),111)"
                                                , pxs[i].ToString() + " - " + pys[i].ToString(), pys[i].ToString());
                    // UNION ALL goes between SELECTs only, so the last SELECT has no trailing
                    // UNION.
                    if (i < pxs.Count() - 1) lc += "\n\t UNION ALL \n";
                }


                var q = new SqlCommand(lc);
                // Null arguments are sent as empty strings, so the parameters always carry a
                // value.
                q.Parameters.AddWithValue("@so_seri", _so_seri ?? string.Empty);
                q.Parameters.AddWithValue("@mau_hddt", _mau_hddt ?? string.Empty);
                q.Parameters.AddWithValue("@ngay_ct", _ngay_ct ?? string.Empty);
                var da = Sql.ExcuteReader(q);
                // Any matching row in any of the tables makes the date invalid.
                if (da.Tables[0].Rows.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }
        public static int M_LIMIT_HDDT = 0, M_LIMIT_HDDT_CT = 0;
        public static string M_MUTI_TAX_HDDT;
        public static string M_STT_GHICHU;
        public static string M_AP_CK_CK;
        public static string M_ADD_INFO_TOP;
        public static string M_TEN_CK;
        public static string M_TT_AD_HDDT;
        public static string M_NGAY_KY_HD;
        public static int reUpdateNgayHT = 0;
        public static readonly MsgBoxEx Msg = new MsgBoxEx("CALMEVIA");
        public static int M_EDIT_DC_TT = 0;
        public static bool isWarringLT;
        public static int M_CANCEL_ACTION_HDDT;
        public static bool isErrorLib0 = false;
        public static string M_SD_QD635;
        public static int[] NCC635 = null;
        public static string[] error_list_fast;
        public static string[] errCodeNotInList = new[] { "123", "126", "118", "120", "112", "114", "196", "204", "202" };
        #region DATA COMPONET
        public static string M_MA_QS;
        public static string VoucherCode;
        public static DataTable dtInfo;
        public static DataSet DsTrans;
        public static DataSet dsSource0;
        public static DataRow DmctInfo;
        public static DateTime M_ngay_ct0;
        public static string BaseCurrencyCode;
        public static int M_USER_ID;
        public static string M_DVCS;
        public static DataTable getTagHDDT;
        public static string _Para;
        public static string strLan;
        public static int Xuly0;
        public static DateTime M_DATE_PH_HDDT;
        #endregion

        #region Them therm list Released
        public static DataTable dtVoucherEdit_hddt, dtVoucherEdit_postct00, dtVoucherEdit_sdhddt, dtVoucher_released;
        public static DataTable dtCheck_DC, dtCheck_TT;


        #endregion

        private static string stt_rec_hdb;
        public static string Type_HD;

        public static void ky_lai(int st, DataSet dsSource, string msbm, string type_hd)
        {
            // Both invoice-data holders get the same key before the run. The run is never a
            // preview.
            InvData.InvoiceKey = msbm;
            InvData2.InvoiceKey = msbm;
            ProcessEI(st, dsSource, type_hd, false);
        }
        public static int _getst = 0;


        public static void ProcessEI(int st, DataSet dsSource, string _type_hd)
        { ProcessEI(st, dsSource, _type_hd, false); }

        // Vouchers released by the current run (counted where ProcessInvoice and ProcessEInvoice
        // report success), read by the package run below.
        private static int releasedCount = 0;

        /// <summary>
        /// One package of a batch run (543_ZalviVik): the release action st on the tagged rows of
        /// dsSource, as ProcessEI does. kind comes back true when the package failed, that is when
        /// fewer vouchers were released than were tagged. kind_data is shared by the packages of
        /// one batch: with isPackage set it keeps the running counts "tagged" and "released".
        /// </summary>
        public static void ProcessEI(int st, DataSet dsSource, string _type_hd, bool IsPreview, bool isPackage, ref Dictionary<string, object> kind_data, ref bool kind)
        {
            // The counter is static, so it is cleared here. Without this, releases from an earlier
            // call would be counted in this package.
            releasedCount = 0;
            // Tagged rows are counted before the run. Rows whose tag is DBNull count as untagged.
            int tagged = dsSource.Tables[0].AsEnumerable().Count(r => r["tag"] != DBNull.Value && Convert.ToBoolean(r["tag"]));
            ProcessEI(st, dsSource, _type_hd, IsPreview);
            // With five rows tagged and three released, kind becomes true.
            kind = releasedCount < tagged;
            if (isPackage && kind_data != null)
            {
                // The first package of a batch starts the totals at zero. For example, packages of
                // 5/3 and 4/4 give tagged 9 and released 7. The stored values must be ints, or the
                // casts throw.
                kind_data["tagged"] = (kind_data.ContainsKey("tagged") ? (int)kind_data["tagged"] : 0) + tagged;
                kind_data["released"] = (kind_data.ContainsKey("released") ? (int)kind_data["released"] : 0) + releasedCount;
            }
        }

        public static DataTable daDmPostHDDT;
        private static bool isCancelEInvoice = false;
        public static string JoinMail(string e_mail1, string e_mail2)
        {
            var o = "";
            // When only one address list is given it is returned as is, without removing repeats.
            // Only when both are present do they go through SplitMail.
            if (string.IsNullOrEmpty(e_mail1) && string.IsNullOrEmpty(e_mail2))
                return o;
            else if (string.IsNullOrEmpty(e_mail1))
                return o + e_mail2;
            else if (string.IsNullOrEmpty(e_mail2))
                return o + e_mail1;
            else
            {
                return SplitMail(e_mail1 + "," + e_mail2);
            }
        }
        public static string SplitMail(string e_mail)
        {
            var o = "";
            // Splitting is on commas only, so empty entries between doubled commas are kept as
            // empty rows.
            var m = e_mail.Split(',');
            var dt = new DataTable();
            dt.Columns.Add("e_mail");
            foreach (var item in m)
            {
                DataRow dr = dt.NewRow();
                dr["e_mail"] = item;
                dt.Rows.Add(dr);
            }
            dt.AcceptChanges();
            DataView dv = new DataView(dt);
            // ToTable with distinct true keeps the first copy of each exact value, in the order
            // first seen. For example, "a@x,b@x,b@x" gives "a@x,b@x". Trimming happens afterwards,
            // so "a@x" and " a@x" are both kept.
            DataTable tb = dv.ToTable(true, "e_mail");
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                // Commas are written between entries only, never after the last one.
                if (i != tb.Rows.Count - 1)
                    o += (tb.Rows[i]["e_mail"].ToString().Trim()) + ",";
                else
                    o += tb.Rows[i]["e_mail"].ToString().Trim();
            }
            return o;
        }


        public static string MesCV_Released;
        private static DataTable Invoices_Released;

        private static string ip_tien = "";
        private static string ip_tien_nt = "";
        private static string _dien_giai_loai_thue90;

    }
}
