/*
 * Holds static session state and helpers for handling invoice vouchers. Run reads system options
 * into static fields and creates six empty tracking tables, all with ma_ct, stt_rec and so_ct
 * columns, plus a one-row date-range table. List_ct_nhieu_ts builds and caches a list of voucher
 * codes, and IsNhieuts tests membership in it. isDateHDDT depends on M_KT_NGAY_HDDT, which Run
 * sets, and checks eleven tables for a later-dated issued record in the same series. JoinMail and
 * SplitMail merge comma-separated addresses without exact duplicates, and ky_lai and the
 * three-argument ProcessEI forward to the four-argument overload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using FA11Einvoice;
using JalroTra;
using SmErrorLib;
using LorlaNor;

namespace CALMEVIA
{
    public partial class CALMEVIA : StartupBase
    {
        #region Khai bao cac table
        static string ma_ctDieuChinh;
        private static DataTable tbdctt;
        public static DataSet dsSource0;
        public static DataRow DmctInfo;
        static DataRow CommandInfo;
        static DataRow Command_strbrw;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static int M_USER_ID;
        /// <summary>
        /// Run names this table TbInfo and gives it one row, with today's date at midnight in both
        /// StartDate and EndDate.
        /// </summary>
        public static DataTable dtInfo;
        public static DataSet DsTrans;
        /// <summary>
        /// Run creates each of these tables except getTagHDDT with the same three string columns;
        /// they stay null until Run has completed.
        /// </summary>
        public static DataTable dtVoucherEdit_hddt, dtVoucherEdit_postct00, dtVoucherEdit_sdhddt, dtVoucher_released, dtCheck_DC, dtCheck_TT, getTagHDDT;
        #endregion

        #region Khai bao cac bien
        public static int _getst;
        public static DataTable daDmPostHDDT;        
        #endregion

        /// <summary>
        /// Built on first read and cached in _CtNhieuTs, so later changes to the option or the
        /// variable are not seen. The four fixed codes always come first, and the system variable's
        /// entries are appended only when M_MUTI_TAX_HDDT trims to "1"; an empty variable still
        /// adds one empty entry, because splitting an empty string yields one element.
        /// </summary>
        public static string[] List_ct_nhieu_ts
        {
            get
            {
                if (_CtNhieuTs != null)
                    return _CtNhieuTs;
                else
                {
                    List<string> _lstCtNhieu = new List<string>();
                    _lstCtNhieu.AddRange("HD1;HD4;HDR;HDS".Split(';'));

                    if (SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim() == "1")
                    {
                        _lstCtNhieu.AddRange(SysObj.GetSysVar("M_MA_CT_NHIEU_TS").ToString().Trim().Split(';'));
                    }

                    _CtNhieuTs = _lstCtNhieu.ToArray();
                    return _CtNhieuTs;
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the cached array; no trimming is applied to ma_ct.
        /// </summary>
        public static bool IsNhieuts(string ma_ct)
        {
            return List_ct_nhieu_ts.Contains(ma_ct);
        }

        /// <summary>
        /// Loads options and builds the per-session tracking tables. Any exception is passed on to
        /// the caller.
        /// </summary>
        public static void Run()
        {
            try
            {
                SysObj.SynchroFile(".", "EvreDex.Crypto.dll");

                DateTime _last_run = DateTime.Now; //Gio bat dau load config

                #region Bang ghi tru hoa don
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
                #endregion

                #region Table lọc danh sách thong tin tu ngay den ngay khi trạng thái
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                
                // Date drops the time part, so both bounds start as today's midnight.
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);
                #endregion

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Only the first row of UserInfo is read, and Convert.ToInt16 throws
                // OverflowException for a user_id above 32767.
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // The direct cast throws InvalidCastException unless the system variable holds a
                // DateTime.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                M_SD_HDDT = (string)SysObj.GetOption("M_SD_HDDT");
                M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");
                // int.Parse throws FormatException if the trimmed option text is not an integer,
                // which aborts the rest of Run.
                M_KT_NGAY_HDDT = int.Parse(SysObj.GetOption("M_KT_NGAY_HDDT").ToString().Trim());
                M_IMPORT_HDDT = int.Parse(SysObj.GetOption("M_IMPORT_HDDT").ToString().Trim());
                M_KHONG_THUE = SysObj.GetOption("M_KHONG_THUE").ToString().Trim();
                M_KO_TINH_THUE = SysObj.GetOption("M_KO_TINH_THUE").ToString().Trim();
                M_THUE_THUHO = SysObj.GetOption("M_THUE_THUHO").ToString().Trim();
                // The option is read only when EInfo.Partner equals 1; any other partner gets an
                // empty string.
                M_TIEN_0_THUE = EInfo.Partner.Equals(1) ? SysObj.GetOption("M_TIEN_0_THUE").ToString().Trim() : string.Empty;
                M_THEM_CK_HDDT = SysObj.GetSysVar("M_THEM_CK_HDDT").ToString().Trim();
                M_PH_HDDT_HD4 = SysObj.GetSysVar("M_PH_HDDT_HD4").ToString().Trim();
                M_RELEASED_FC = SysObj.GetOption("M_RELEASED_FC").ToString().Trim();
                M_READ_LAN = SysObj.GetOption("M_READ_LAN").ToString().Trim();
                M_NGAY_KY_HD = SysObj.GetOption("M_NGAY_KY_HD").ToString().Trim();
                M_TT_AD_HDDT = SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim();

                #region Temp Addon
                // If this option cannot be read, Run falls back to "0" and carries on instead of
                // failing.
                try
                {
                    M_TEMP_SUM_KM = SysObj.GetOption("M_TEMP_SUM_KM").ToString().Trim();
                }
                catch { M_TEMP_SUM_KM = "0"; }
                #endregion

                string str_seri = "", str_ma = "";
                M_NHIEU_TS = 0;
                // Forces the token setting to "0" whenever M_SD_HDDT is not exactly "1"; a null
                // M_SD_HDDT throws NullReferenceException here.
                if (!M_SD_HDDT.Equals("1"))
                    M_SD_TOKEN = "0";
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Kiem tra trang thai luc bat dau load report 
        /// <summary>
        /// Returns true when the check is switched off (M_KT_NGAY_HDDT not 1) or when no table has
        /// a matching later record, and false as soon as one row is found.
        /// </summary>
        private static bool isDateHDDT(string _so_seri, string _ngay_ct)
        {
            if (M_KT_NGAY_HDDT == 1)
            {
                // The two lists pair by position: entry i of txt_pm is the table queried and entry
                // i of txt_hd forms its label, so for i = 0 the query reads PH81 and labels its
                // row "HDA - PH81". Both lists need the same count.
                string txt_hd = "HDA;HD1;HDS;PXF;HD7;HD3;HD4;HD8;PXD;PXE;PXV";
                string txt_pm = "PH81;PH21;PH68;PH86;PH27;PH23;PH24;PH28;PH84;PH85;PH95";
                
                string[] str_master = txt_pm.Split(';');
                string[] str_sign = txt_hd.Split(';');

                string sSQL = string.Empty;
                for (int i = 0; i < str_master.Count(); i++)
                {
                    // A row matches if it has the same so_seri, a nonzero tinh_trang_hddt,
                    // non-empty mau_hddt, so_seri_hddt and so_ct_hddt, and a later ngay_ct.
                    // @ngay_ct is parsed as day/month/year (style 103), and both sides are
                    // rendered as year/month/day text (style 111), so the string comparison orders
                    // by calendar day and ignores the time.
                    sSQL += string.Format(@"SELECT TOP 1 stt_rec,'{0}' FROM {1} 
                                               WHERE so_seri=@so_seri 
                                               AND tinh_trang_hddt<>0 
                                               AND ISNULL(mau_hddt,'')<>'' 
                                               AND ISNULL(so_seri_hddt,'')<>'' 
                                               AND ISNULL(so_ct_hddt,'')<>'' 
                                               AND convert(varchar,ngay_ct,111) > CONVERT(VARCHAR,CONVERT(SMALLDATETIME,@ngay_ct,103),111)", str_sign[i].ToString() + " - " + str_master[i].ToString(), str_master[i].ToString());
                    // UNION ALL goes between the parts only, so there is none after the last
                    // SELECT.
                    if (i < str_master.Count() - 1)
                        sSQL += "\n\t UNION ALL \n";
                }

                SqlCommand sql = new SqlCommand(sSQL);
                // Null arguments are sent as empty strings so that both parameters always carry a
                // value.
                sql.Parameters.AddWithValue("@so_seri", _so_seri ?? string.Empty);
                sql.Parameters.AddWithValue("@ngay_ct", _ngay_ct ?? string.Empty);
                DataSet ds = SysObj.ExcuteReader(sql);
                // Only the first result set is inspected, and any row at all counts as a conflict.
                if (ds.Tables[0].Rows.Count > 0) return false;
            }
            return true;
        }
        #endregion


        #region Ky lai===========================
        /// <summary>
        /// Sets msbm on both InvData and InvData2 before processing, then always processes with
        /// type "INVOICES" and the flag false.
        /// </summary>
        public static void ky_lai(int st, DataSet dsSource, string msbm)
        {
            InvData.msbm = msbm;
            InvData2.msbm = msbm;
            ProcessEI(st, dsSource, "INVOICES", false);
        }
        #endregion

        #region Cat chuoi mail 
        /// <summary>
        /// If both inputs are empty it returns "", and if one is empty the other is returned
        /// untouched, without trimming or de-duplication. Only when both are present is the result
        /// merged by SplitMail, so "a,b" and "b" give "a,b".
        /// </summary>
        public static string JoinMail(string e_mail1, string e_mail2)
        {
            string mail = "";
            if (string.IsNullOrEmpty(e_mail1) && string.IsNullOrEmpty(e_mail2)) return mail;
            else if (string.IsNullOrEmpty(e_mail1)) return mail += e_mail2;
            else if (string.IsNullOrEmpty(e_mail2)) return mail += e_mail1;
            return SplitMail(string.Format("{0},{1}", e_mail1, e_mail2));
        }

        /// <summary>
        /// Cat email
        /// </summary>
        public static string SplitMail(string e_mail)
        {
            string mail = "";
            // The input is split on commas only, and duplicates are removed before trimming, so
            // "b" and " b" both survive and are both written as "b".
            string[] mail_splits = e_mail.Split(',');
            DataTable dt = new DataTable();
            dt.Columns.Add("e_mail");
            //Fill du lieu vao datatable
            foreach (string split in mail_splits)
            {
                DataRow drr = dt.NewRow();
                drr["e_mail"] = split;
                dt.Rows.Add(drr);
            }
            dt.AcceptChanges();

            //Thuc hien chuc nang loc DataTable
            DataView dv = new DataView(dt);
            // Distinct rows keep first-occurrence order, so "a,b,a" becomes "a,b"; repeated empty
            // entries collapse to one empty entry.
            DataTable dtmail = dv.ToTable(true, "e_mail");

            //Tra ket qua
            for (int mail_count = 0; mail_count < dtmail.Rows.Count; mail_count++)
            {
                // Adds a comma after every entry except the last, so no separator trails the
                // result.
                if (mail_count != dtmail.Rows.Count - 1) mail += string.Format("{0},", dtmail.Rows[mail_count]["e_mail"].ToString().Trim());
                else mail += dtmail.Rows[mail_count]["e_mail"].ToString().Trim();
            }
            return mail;
        }
        #endregion

        #region ProcessEI
        public static void ProcessEI(int st, DataSet dsSource, string _type_hd)
        {
            // Forwards to the four-argument overload with the flag false.
            ProcessEI(st, dsSource, _type_hd, false);
        }
        #endregion
    }

}
