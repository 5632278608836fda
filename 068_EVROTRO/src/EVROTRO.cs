/*
 * Keeps the electronic-invoice settings of the EVROTRO startup class in static fields and provides
 * helpers that read them. Run loads each option into those fields. It also builds six empty
 * voucher tables with ma_ct, stt_rec and so_ct columns, plus a one-row date table. isDateHDDT and
 * List_ct_nhieu_ts read fields that Run sets, so Run should come first, and List_ct_nhieu_ts
 * caches its array on first use. ky_lai sets msbm on InvData and InvData2 before passing the
 * dataset to ProcessEI, and JoinMail and SplitMail merge comma-separated address lists without
 * repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Data;
using LorlaNor;
using System.Data.SqlClient;
using System.Data.Common;
using EvreDex;
using System.Windows;
using JalroTra;
using SysLib;
using Sql = JalroTra.Sql;
using System.Windows.Threading;
using SmErrorLib;
using System.Runtime.CompilerServices;
using FA11Einvoice;

namespace EVROTRO
{
    public partial class EVROTRO : StartupBase
    {
        private static SqlCommand cmd = null;
        private static bool chekacc;
        public static string qshdddt = "";
        private static DataRow Command_strbrw;
        #region [M_ Hóa đơn điện tử - Chưa phát hành hóa đơn thay thế]
        /// <summary>
        /// Run reads this with int.Parse. isDateHDDT only queries the database when the value is 1.
        /// </summary>
        private static int M_KT_NGAY_HDDT;//1 có kiểm tra ngày hddt, 0 không kiểm tra
        private static int M_IMPORT_HDDT;//1 hiển thị nút import, 0: ẩn nút import
        /// <summary>
        /// Run sets this back to 0 on every call; no option is read for it.
        /// </summary>
        public static int M_NHIEU_TS = 0; // = 1 Cho phép hóa đơn sử dụng nhiều thuế xuất
        public static string M_EMAIL_RELEASED;//Mail phát hành hóa đơn
        public static bool M_READ_FC;
        public static string M_SD_HDDT;
        public static string M_SD_TOKEN;
        /// <summary>
        /// The "KT" initializer holds only until Run replaces it with the trimmed M_KHONG_THUE
        /// option.
        /// </summary>
        public static string M_KHONG_THUE = "KT";//Không chịu thuế
        public static string M_KO_TINH_THUE;//Không tính thuế
        public static string M_THUE_THUHO;//Thuế thu hộ
        public static string M_TIEN_0_THUE;//Tiền 0 thuế
        public static string M_THUE_TS_35;//hằng số số thuế suất 5
        public static string M_THUE_TS_07;//hằng số thuế suất 10
        public static int M_TACHGOP_3507 ;//bỏ gộp dòng thuế 3507 trong hoá đơn
        public static string M_THEM_CK_HDDT;//Có ghi nhận ck riêng ra hay không
        public static string M_TEN_CK; //Có hiển thị tên chiết khấu hay không
        public static string M_MA_CT;//Mã chứng từ
        public static string M_MA_QS;//loại quầy |VD: IB
        public static string sttDieuChinh = "1";
        private static string sttThayThe = "7", phThayThe = "0", phDieuChinh = "1", ma_ctDieuChinh = "HD4";
        public static string serial, pattern, despattern;
        public static string M_PH_HDDT_HD4; //= 1 sử dụng phí HDDT thay thế
        public static string M_RELEASED_FC;
        public static string M_TEMP_SUM_KM;
        /// <summary>
        /// Cache behind List_ct_nhieu_ts. It stays null until the first read; after that the same
        /// array is returned and is never rebuilt.
        /// </summary>
        private static string[] _CtNhieuTs = null;
        /// <summary>
        /// The result is the four fixed voucher codes. When M_MUTI_TAX_HDDT is "1", the pieces of
        /// the M_MA_CT_NHIEU_TS system variable are added after splitting on semicolons. For
        /// example, with the flag "1" and a variable holding two codes separated by one semicolon,
        /// the array has six entries.
        /// </summary>
        public static string[] List_ct_nhieu_ts
        {
            get
            {
                if (_CtNhieuTs != null) return _CtNhieuTs;
                List<string> list = new List<string>();

                list.AddRange(@"HD1;HD4;HDR;HDS".Split(';'));
                // If this runs before Run sets M_MUTI_TAX_HDDT, the field is null and the test is
                // false. The cached array then keeps only the four fixed codes for the rest of the
                // process.
                if (M_MUTI_TAX_HDDT == "1")
                {
                    list.AddRange(StartupBase.SysObj.GetSysVar("M_MA_CT_NHIEU_TS").ToString().Trim().Split(';'));
                }
                _CtNhieuTs = list.ToArray();
                return _CtNhieuTs;
            }
        }
        /// <summary>
        /// This is an exact, case-sensitive match against the cached array. Split never yields null
        /// entries, so a null ma_ct gives false.
        /// </summary>
        public static bool IsNhieuts(string ma_ct)
        {
            return List_ct_nhieu_ts.Contains(ma_ct);
        }
        public static string M_READ_LAN;
        public static readonly JalroTra.MsgBoxEx Msg = new JalroTra.MsgBoxEx("EVROTRO");
        #endregion

        private static DataTable tbdctt;
        public static DataSet dsSource0;
        public static DataRow DmctInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static int M_USER_ID;
        public static string M_DVCS;
        public static DataTable dtInfo;
        public static DataSet DsTrans;
        public static DataTable dtVoucherEdit_hddt;
        public static DataTable dtVoucherEdit_postct00;
        public static DataTable dtVoucherEdit_sdhddt;
        public static DataTable dtVoucher_released;
        public static DataTable dtCheck_DC;
        public static DataTable dtCheck_TT;
        public static DataTable getTagHDDT;
        public static string _Para;
        public static string strLan;
        public static int Xuly0;
        public static int M_LIMIT_HDDT;
        public static int M_LIMIT_HDDT_CT;
        public static string M_MUTI_TAX_HDDT;
        public static string M_STT_GHICHU;
        public static string M_TT_AD_HDDT;
        public static string M_NGAY_KY_HD;
        public static int reUpdateNgayHT;
        public static int M_EDIT_DC_TT;
        public static bool isWarringLT;
        public static int M_CANCEL_ACTION_HDDT;
        #region MSBM
        public static bool isErrorLib0;
        public static string M_SD_QD635;
        public static int[] NCC635;
        public static string[] error_list_fast;
        public static string[] errCodeNotInList;
        private static string stt_rec_hdb;
        public static DateTime M_DATE_PH_HDDT = new DateTime(2022, 7, 1, 0, 0, 0);
        public static string Type_HD;
        public static int _getst;
        public static DataTable daDmPostHDDT;
        #endregion

        private static bool isHuyHDDT = false;
        public static string MesCV_Released;

        private static string ip_tien;
        private static string ip_tien_nt;

        private static string _dien_giai_loai_thue90 = "";
        public static string[] ds_ma_ct_dc_giam = new string[] { "HD8" };

        /// <summary>
        /// Loads settings and creates the voucher lists. Any exception is passed on to the caller.
        /// </summary>
        public static void Run()
        {
            try
            {
                // This runs before any table or option is touched, so an exception here leaves
                // every field below at its earlier value.
                StartupBase.SysObj.SynchroFile(@".", "EvreDex.Crypto.dll");

                // The six voucher tables share one schema of three string columns and start empty.
                // Each Run call replaces them with new tables, which drops any rows gathered
                // earlier.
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

                // dtInfo is named TbInfo and gets one row whose StartDate and EndDate are both
                // today's date without a time part.
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Convert.ToInt16 throws if user_id is not a number within the short range (for
                // example 40000), which aborts Run. Otherwise the value is widened to int.
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                //đọc M_LAN
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();

                M_SD_HDDT = (string)SysObj.GetOption("M_SD_HDDT");
                M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");

                // int.Parse runs after Trim, so an empty or non-numeric option throws
                // FormatException and stops Run. Fields assigned after this point then keep their
                // earlier values.
                M_KT_NGAY_HDDT = int.Parse(SysObj.GetOption("M_KT_NGAY_HDDT").ToString().Trim());
                M_IMPORT_HDDT = int.Parse(SysObj.GetOption("M_IMPORT_HDDT").ToString().Trim());

                M_KHONG_THUE = SysObj.GetOption("M_KHONG_THUE").ToString().Trim();
                M_KO_TINH_THUE = SysObj.GetOption("M_KO_TINH_THUE").ToString().Trim();
                M_THUE_THUHO = SysObj.GetOption("M_THUE_THUHO").ToString().Trim();
                M_THUE_TS_35 = SysObj.GetOption("M_THUE_TS_35").ToString().Trim();
                M_THUE_TS_07 = SysObj.GetOption("M_THUE_TS_07").ToString().Trim();
                M_TACHGOP_3507 = int.Parse((SysObj.GetOption("M_TACHGOP_3507")).ToString().Trim());

                // The zero-tax amount option is read only for partner 1, the one InvData applies it
                // to (as 618_CALMEVIA's InvoiceIssuer); other partners get an empty string.
                if (EInfo.Partner.Equals(1))
                    M_TIEN_0_THUE = SysObj.GetOption("M_TIEN_0_THUE").ToString().Trim();
                else
                    M_TIEN_0_THUE = string.Empty;

                M_THEM_CK_HDDT = SysObj.GetOption("M_THEM_CK_HDDT").ToString().Trim();
                // M_PH_HDDT_HD4 comes from GetSysVar rather than GetOption, like
                // M_CANCEL_ACTION_HDDT further down.
                M_PH_HDDT_HD4 = SysObj.GetSysVar("M_PH_HDDT_HD4").ToString().Trim();
                M_RELEASED_FC = SysObj.GetOption("M_RELEASED_FC").ToString().Trim();

                //Load lan hd, dc ....
                M_READ_LAN = SysObj.GetOption("M_READ_LAN").ToString().Trim();

                M_NGAY_KY_HD = SysObj.GetOption("M_NGAY_KY_HD").ToString().Trim();
                M_TT_AD_HDDT = SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim();
                // For partner 1, with M_TT_AD_HDDT "2" and the token option "1", the M_NGAY_KY_HD
                // option is overridden to "0". This test sees the raw token option, because the
                // step that clears M_SD_TOKEN comes later.
                if (EInfo.Partner == 1 && M_TT_AD_HDDT == "2" && M_SD_TOKEN == "1") M_NGAY_KY_HD = "0";
                M_MUTI_TAX_HDDT = SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim();

                // This value is parsed the same way as the other integer settings, so a
                // non-numeric value stops Run.
                M_CANCEL_ACTION_HDDT = int.Parse(SysObj.GetSysVar("M_CANCEL_ACTION_HDDT").ToString().Trim());
                M_STT_GHICHU = SysObj.GetOption("M_STT_GHICHU").ToString().Trim();

                #region MSBM
                M_SD_QD635 = SysObj.GetOption("M_SD_QD635").ToString().Trim();
                // When M_TT_AD_HDDT is "2", M_SD_QD635 is forced to "1" whatever the option holds.
                if (M_TT_AD_HDDT.Equals("2")) M_SD_QD635 = "1";
                #endregion

                //Sửa tên chiết khấu vào cột Mô tả hay Tên Hàng
                M_TEN_CK = Sys.Option["M_TEN_CK"].ToString();
                // M_TEN_CK is read through Sys.Option rather than SysObj.GetOption. An empty value
                // falls back to "1".
                if (string.IsNullOrEmpty(M_TEN_CK)) M_TEN_CK = "1";//default: on line

                try
                {
                    // This is the only option read inside its own try block. Any exception while
                    // reading it yields "0" instead of aborting Run.
                    M_TEMP_SUM_KM = SysObj.GetOption("M_TEMP_SUM_KM").ToString().Trim();//gộp km vào số lượng và thành tiền
                }
                catch { M_TEMP_SUM_KM = "0"; }

                M_NHIEU_TS = 0;
                // When M_SD_HDDT is not "1", the token flag is cleared, so later readers see token
                // use as off.
                if (!M_SD_HDDT.Equals("1")) M_SD_TOKEN = "0";

                M_EDIT_DC_TT = int.Parse(SysObj.GetOption("M_EDIT_DC_TT").ToString().Trim());
            }
            catch (Exception ex) { throw; }
        }
        #region check hddt
        /// <summary>
        /// Returns false when any of the twelve listed tables has a row with the same so_seri and
        /// mau_hddt, nonzero tinh_trang_hddt, nonblank so_seri_hddt and so_ct_hddt, and a ngay_ct
        /// later than _ngay_ct. Returns true otherwise, and also whenever M_KT_NGAY_HDDT is not 1.
        /// </summary>
        private static bool isDateHDDT(string _so_seri, string _ngay_ct, string _mau_hddt)
        {
            if (M_KT_NGAY_HDDT == 1)
            {
                string sql = ""; string _mact_PH = "PH81;PH21;PH68;PH86;PH27;PH23;PH24;PH28;PH84;PH85;PH95;PH67"; string _mact_XK = "HDA;HD1;HDS;PXF;HD7;HD3;HD4;HD8;PXD;PXE;PXV;PX7";
                // Phiếu bán hàng
                string[] lstId = _mact_PH.Split(';');
                // lstName is paired with lstId by index, so both lists must keep the same count
                // and order. Each pair becomes the label column of its SELECT.
                string[] lstName = _mact_XK.Split(';');

                for (int i = 0; i < lstId.Count(); i++)
                {
                    // Table names come from the fixed list, while series, template and date are
                    // passed as parameters. @ngay_ct is parsed as day/month/year (style 103). Both
                    // sides are then compared as year/month/day text (style 111), which sorts the
                    // same way as the dates do.
                    sql += string.Format(@"SELECT TOP 1 stt_rec,'{0}' FROM {1} 
                                               WHERE so_seri=@so_seri 
                                               AND tinh_trang_hddt<>0 
                                               AND mau_hddt =@mau_hddt 
                                               AND ISNULL(so_seri_hddt,'')<>'' 
                                               AND ISNULL(so_ct_hddt,'')<>'' 
                                               AND convert(varchar,ngay_ct,111) > CONVERT(VARCHAR,CONVERT(SMALLDATETIME,@ngay_ct,103),111)", lstName[i] + " - " + lstId[i], lstId[i]);
                    // UNION ALL goes only between parts, so the twelve TOP 1 queries form one
                    // result of at most twelve rows in ds.Tables[0].
                    if (i < lstId.Count() - 1) sql += "\n\t UNION ALL \n";
                }
                SqlCommand cmd = new SqlCommand(sql);
                // Null arguments are sent as empty strings, so AddWithValue never receives null.
                cmd.Parameters.AddWithValue("@so_seri", _so_seri ?? "");
                cmd.Parameters.AddWithValue("@mau_hddt", _mau_hddt ?? "");
                cmd.Parameters.AddWithValue("@ngay_ct", _ngay_ct ?? "");
                DataSet ds = Sql.ExcuteReader(cmd);
                // Only the row count matters; the label column is not read. One later-dated row is
                // enough to reject the date.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region ky lại hóa đơn thay thế
        /// <summary>
        /// Ký lại hóa đơn: ghi nhận mã số biên mậu rồi xử lý hóa đơn điện tử
        /// </summary>
        /// <param name="st"> Tình trạng hóa đơn</param>
        /// <param name="dsSource"></param>
        /// <param name="msbm"> mã số biên mậu</param>
        public static void ky_lai(int st, DataSet dsSource, string msbm, string type_hd)
        {
            // Both InvData and InvData2 get the value before ProcessEI runs. Nothing here resets
            // them afterwards, so later calls see this msbm until it is set again.
            InvData.msbm = msbm;
            InvData2.msbm = msbm;
            ProcessEI(st, dsSource, type_hd);
        }
        #endregion
        #region mail
        /// <summary>
        /// When exactly one list is empty, the other is returned untouched, including any repeats
        /// inside it; for example, "A,A" and "" give "A,A". Both lists empty give "". Only when
        /// both are present does SplitMail remove repeats.
        /// </summary>
        public static string JoinMail(string e_mail1, string e_mail2)
        {
            string e_mail = "";
            if (string.IsNullOrEmpty(e_mail1) && string.IsNullOrEmpty(e_mail2))
                return e_mail;
            else if (string.IsNullOrEmpty(e_mail1))
                return e_mail = e_mail + e_mail2;
            else if (string.IsNullOrEmpty(e_mail2))
                return e_mail = e_mail + e_mail1;
            else
                return SplitMail(string.Format("{0},{1}", e_mail1, e_mail2));
        }
        /// <summary>
        /// Splits on commas and keeps one row per distinct raw entry through ToTable(true), then
        /// rejoins the trimmed values with commas. Repeats are judged before trimming, so "A, A"
        /// keeps both entries and returns "A,A". An empty input yields "".
        /// </summary>
        public static string SplitMail(string e_mail)
        {
            string email = "";
            string[] _arMail = e_mail.Split(',');
            DataTable dt = new DataTable();
            dt.Columns.Add("e_mail");
            foreach (string r in _arMail)
            {
                var row = dt.NewRow();
                row["e_mail"] = r;
                dt.Rows.Add(row);
            }
            dt.AcceptChanges();

            DataView view = new DataView(dt);
            DataTable distinctValues = view.ToTable(true, "e_mail");

            for (int i = 0; i < distinctValues.Rows.Count; i++)
            {
                // A comma follows every row except the last, so the result has no trailing
                // separator.
                if (i != distinctValues.Rows.Count - 1)
                    email += string.Format("{0},", distinctValues.Rows[i]["e_mail"].ToString().Trim());
                else
                    email += distinctValues.Rows[i]["e_mail"].ToString().Trim();
            }
            return email;
        }
        #endregion
        #region Replace EI_Process
        /// <summary>
        /// This three-argument form is the one ky_lai calls. It forwards to the four-argument
        /// overload with false as the last argument.
        /// </summary>
        public static void ProcessEI(int st, DataSet dsSource, string _type_hd)
        {
            ProcessEI(st, dsSource, _type_hd, false);
        }
        #endregion
    }
}
