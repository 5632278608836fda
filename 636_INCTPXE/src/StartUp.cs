/*
 * Prepares the shared state for one document screen and then opens its form. Run reads options,
 * system variables, command settings and document settings through StartupBase.SysObj into static
 * fields of StartUpTrans and of this class. It checks them, loads records with the LoadVoucher
 * procedure into DsTrans, and shows FrmINCTPXE as a modal dialog. Several static helpers below
 * read or change that same DsTrans, so they need Run to have filled it first. Application_Startup
 * sets Menu_Id and Editing_Stt_Rec from the command-line arguments before Run reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using SmErrorLib;
using JalroTra;
using SmVoucherLib;
using LorlaNor;
using SmDefine;
using LordeVik;
using SysLib;

namespace INCTPXE
{
    public class StartUp : StartUpTrans
    {
        /// <summary>
        /// Static fields shared with the form. ngay_gia_px is set from the M_NGAY_GIA_PX option,
        /// M_CHK_TON_VT from its option, IsQLHD from the v_dmmauhd count, and M_Tilte from the
        /// command's bar text.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static SqlCommand TransFilterCmd;
        public static bool IsQLHD = false;
        public static DateTime ngay_gia_px;
        public static string M_Tilte = string.Empty;
        public static string M_ma_nt = string.Empty;
        public static string M_CHK_TON_VT = string.Empty;

        /// <summary>
        /// The order matters: the options and command data must be in place before the checks, and
        /// DsTrans must be filled before the form opens. Each early return ends the application,
        /// unless it runs inside the host process named below.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "INCTPXE";
            SmVoucherLib.StartUpTrans.Ma_ct = "PXE";
            SmVoucherLib.StartUpTrans.filterId = "INCTPXE";

            // Options arrive as objects and are turned to text or Int16; a value that is not
            // numeric makes Convert.ToInt16 throw, which ends Run. The user id always comes from
            // the first row of UserInfo.
            SmVoucherLib.StartUpTrans.M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            SmVoucherLib.StartUpTrans.Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            SmVoucherLib.StartUpTrans.M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            SmVoucherLib.StartUpTrans.M_IN_HOI_CK = Convert.ToInt16(StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());

            M_CHK_TON_VT = StartupBase.SysObj.GetOption("M_CHK_TON_VT").ToString();

            // The four rounding settings are system variables and are converted to Int16, in the
            // same way as M_IN_HOI_CK.
            SmVoucherLib.StartUpTrans.M_ROUND = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND"));
            SmVoucherLib.StartUpTrans.M_ROUND_NT = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
            SmVoucherLib.StartUpTrans.M_ROUND_GIA = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
            SmVoucherLib.StartUpTrans.M_ROUND_GIA_NT = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));
            
            object ngay_gia = StartupBase.SysObj.GetOption("M_NGAY_GIA_PX");
            // The M_NGAY_GIA_PX option must hold text that DateTime.Parse accepts; otherwise Run
            // throws here, before any form is shown.
            ngay_gia_px = DateTime.Parse(ngay_gia.ToString());

            // Both lookups run before the null checks below, so a missing row only surfaces at
            // those checks.
            SmVoucherLib.StartUpTrans.CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            SmVoucherLib.StartUpTrans.DmctInfo = DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", SmVoucherLib.StartUpTrans.Ma_ct);
            // filterView becomes the trimmed v_phdbf and v_ctdbf values joined by a semicolon, for
            // example "a;b". It is left unset when DmctInfo is null.
            if (SmVoucherLib.StartUpTrans.DmctInfo != null) SmVoucherLib.StartUpTrans.filterView = string.Format("{0};{1}", SmVoucherLib.StartUpTrans.DmctInfo["v_phdbf"].ToString().Trim(), SmVoucherLib.StartUpTrans.DmctInfo["v_ctdbf"].ToString().Trim());
            
            // With no command info the user is warned and the method stops. The app is shut down
            // only when it runs as its own process, not when it is hosted inside ZalnoVel.
            if (SmVoucherLib.StartUpTrans.CommandInfo == null)
            {
                ExMessageBox.Show(1395, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            else
            {
                // A command from another module returns, closing the app only when it runs as
                // its own process.
                if (!SmVoucherLib.StartUpTrans.CommandInfo["ma_phan_he"].ToString().Trim().Equals("IN"))
                {
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
            }
            if (SmVoucherLib.StartUpTrans.DmctInfo == null)
            {
                ExMessageBox.Show(1400, StartupBase.SysObj, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            SmVoucherLib.StartUpTrans.M_ngay_lct = SmVoucherLib.StartUpTrans.DmctInfo["m_ngay_lct"].ToString();
            SmVoucherLib.StartUpTrans.M_ong_ba = SmVoucherLib.StartUpTrans.DmctInfo["m_ong_ba"].ToString();
         
            // If m_sl_ct0 does not parse, TryParse stores 0 in M_sl_ct0. That value is passed as
            // @sl_ct further down.
            Int32.TryParse(SmVoucherLib.StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out SmVoucherLib.StartUpTrans.M_sl_ct0);
            string filterByUserId = " AND 1=1";
            // Users without View permission on this menu see only rows whose user_id0 matches
            // their id, for example " AND user_id0 = 5". Everyone else gets the neutral " AND
            // 1=1".
            if (!SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.View, StartupBase.Menu_Id))
                filterByUserId = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();

            // The command is kept in a static field, so it stays reachable after Run returns.
            TransFilterCmd = new SqlCommand("exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.Ma_ct;
            // With no record being edited, the header filter keeps the current unit's rows. With a
            // record, it keeps only that stt_rec. Single quotes are doubled in both cases, and the
            // user filter is appended last, e.g. "stt_rec = 'X' AND 1=1".
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (SmVoucherLib.StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'" : "stt_rec = '" + SmVoucherLib.StartUpTrans.Editing_Stt_Rec.Replace("'", "''") + "'") + filterByUserId;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = M_sl_ct0;
            SmVoucherLib.StartUpTrans.DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);

            // The result must hold at least two tables. Table 0 is sorted by date and number, and
            // table 1 by stt_rec0.
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            // An extra row with an empty stt_rec, the document's default ma_nt and sl_in 0 is
            // inserted first in Rows. The view order still follows the sort set above.
            DataRow row = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
            row["stt_rec"] = string.Empty;
            row["ma_nt"] = SmVoucherLib.StartUpTrans.DmctInfo["ma_nt"];
            row["sl_in"] = 0;
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row, 0);

            SmVoucherLib.StartUpTrans.tbStatus = DataProvider.FillCommand(StartupBase.SysObj, new SqlCommand("Select * from dmPost where ma_ct like '%" + SmVoucherLib.StartUpTrans.Ma_ct + "%'")).Tables[0];

            SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM v_dmmauhd WHERE ma_ct_qs LIKE @ma_ct");
            cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "%" + SmVoucherLib.StartUpTrans.Ma_ct + "%";
            // IsQLHD is true whenever at least one v_dmmauhd row has a ma_ct_qs containing Ma_ct.
            IsQLHD = Convert.ToDecimal(StartupBase.SysObj.ExcuteScalar(cmd)) == 0 ? false : true;
            
            // Chỉnh ngôn ngữ
            M_Tilte = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ?
                LorlaNor.SysFunc.Cat_Dau(SmVoucherLib.StartUpTrans.CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(SmVoucherLib.StartUpTrans.CommandInfo["bar2"].ToString());


            // The form receives this instance as StartUpMain. ShowDialog blocks until the form
            // closes, after which the app ends, unless it is hosted.
            FrmINCTPXE frmIN = new FrmINCTPXE();
            LorlaNor.SysFunc.LoadIcon(frmIN);
            frmIN.StartUpMain = (SmVoucherLib.StartUpTrans)this;
            frmIN.Title = M_Tilte;
            frmIN.ShowDialog();
            // The app is closed after the modal form returns, unless it is hosted in ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Load thông tin chứng từ PNA
        /// </summary>
        /// <param name="filterPH"></param>
        /// <returns></returns>
        public static DataSet LoadPN(string filterPH)
        {
            // The empty DataSet is what is returned if FillCommand throws.
            DataSet ds = new DataSet();
            try
            {
                // This runs the same procedure as Run, but for document code "PNA", with the
                // caller's header filter and @sl_ct 0.
                SqlCommand cmd = new SqlCommand("exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "PNA";
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filterPH;
                cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                cmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = 0;
                ds = DataProvider.FillCommand(StartupBase.SysObj, cmd);

                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers must handle an empty DataSet.
                ErrorLog.CatchMessage(ex);
            }
            return ds;
        }

        /// <summary>
        /// Returns ton00 from the first row that CheckTonXuatAm returns for one warehouse and item,
        /// up to ngay_ct and for record stt_rec. It returns 0 when there are no rows or an error is
        /// logged.
        /// </summary>
        public static decimal GetTonKho(string ma_kho, string ma_vt, string stt_rec, object ngay_ct)
        {
            decimal ton00 = 0;
            try
            {
                // A null code is treated as empty and quotes are doubled. For example, ma_kho K1
                // and ma_vt A'B give "ma_kho = 'K1' AND ma_vt = 'A''B'".
                string filter = "ma_kho = '" + (ma_kho ?? string.Empty).Replace("'", "''") + "'";
                filter += " AND ma_vt = '" + (ma_vt ?? string.Empty).Replace("'", "''") + "'";
                SqlCommand cmd = new SqlCommand("exec CheckTonXuatAm 1, @ngay_ct,@Stt_rec, @advance");
                cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = ngay_ct;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = stt_rec;
                cmd.Parameters.Add("@advance", SqlDbType.VarChar).Value = filter;
                DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    ton00 = ParseDecimal(dt.Rows[0]["ton00"], 0);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return ton00;
        }

        /// <summary>
        /// Null is replaced by defaultvalue's text. Text that does not parse gives 0, not
        /// defaultvalue, because TryParse overwrites result on failure.
        /// </summary>
        public static decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal result = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Returns the last day of the month. February follows the Gregorian leap rule: 2000 gives
        /// the 29th, while 1900 gives the 28th, since it divides by 100 but not by 400. A month
        /// outside 1 to 12 returns default(DateTime).
        /// </summary>
        public DateTime GetEndDate(int year, int month)
        {
            DateTime d = new DateTime();
            switch (month)
            {
                case 1:
                case 3:
                case 5:
                case 7:
                case 8:
                case 10:
                case 12:
                    d = new DateTime(year, month, 31);
                    break;
                case 4:
                case 6:
                case 9:
                case 11:
                    d = new DateTime(year, month, 30);
                    break;
                case 2:
                    // Worked check for 1900: 1900 % 4 == 0, but 1900 % 100 == 0 and 1900 % 400 !=
                    // 0, so both parts are false.
                    if ((year % 4 == 0 && year % 100 != 0) || (year % 400 == 0))
                        d = new DateTime(year, month, 29);
                    else
                        d = new DateTime(year, month, 28);
                    break;
            }
            return d;
        }

        /// <summary>
        /// Asks the GetRates SQL function for the rate of _ma_nt on _ngay. The date is sent as
        /// eight digits in yyyyMMdd form. A DBNull result gives 0, and so does any logged
        /// exception.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = String.Format("{0:yyyyMMdd}", _ngay);
                object result = StartupBase.SysObj.ExcuteScalar(cmd);
                decimal ty_gia = Convert.ToDecimal(result.Equals(DBNull.Value) ? 0 : result);
                return ty_gia;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// Passes the rate to SetRates together with the current user's id. It returns the
        /// affected-row count, or 0 after a logged exception.
        /// </summary>
        public static int UpdateRates(string _ma_nt, DateTime _ngay, decimal _ty_gia)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[SetRates] @ma_nt,@ngay_ct,@ty_gia,@user_id");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = String.Format("{0:yyyyMMdd}", _ngay);
                cmd.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = _ty_gia;
                cmd.Parameters.Add("@user_id", SqlDbType.Decimal).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
                int result = StartupBase.SysObj.ExcuteNonQuery(cmd);
                return result;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// The header view and the detail view are filtered to the same stt_rec, so both views show
        /// a single record.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
        }

        /// <summary>
        /// For "M_MA_NT" it returns an empty string when the first viewed row's ma_nt equals
        /// M_ma_nt0, and that ma_nt otherwise. Any code other than the two cases is returned
        /// unchanged. The view must hold at least one row.
        /// </summary>
        public static string GetLanguageString(string code, string language)
        {
            switch (code)
            {
                case "M_MA_NT":
                    return SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0) ? "" : SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                case "M_MA_NT0":
                    return SmVoucherLib.StartUpTrans.M_ma_nt0;
            }
            return code;
        }

        /// <summary>
        /// Status and stt_rec come from whichever row is first in the header view, so DataFilter
        /// should have narrowed the view to the record being checked.
        /// </summary>
        public static DataSet CheckData(int mode)
        {
            SqlCommand cmd = new SqlCommand("exec [dbo].[INCTPXE-CheckData] @status, @mode, @stt_rec");
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@mode", SqlDbType.Int).Value = mode;
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return StartupBase.SysObj.ExcuteReader(cmd);
        }

        /// <summary>
        /// Every dmnt row is loaded with an extra ma_nt0 column holding M_ma_nt0. An existing
        /// TableNTInfo is removed first, so repeated calls leave exactly one such table in DsTrans.
        /// </summary>
        public static void GetDmnt()
        {
            SqlCommand cmdNt = new SqlCommand("Select *,@ma_nt as ma_nt0 from dmnt");
            cmdNt.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = SmVoucherLib.StartUpTrans.M_ma_nt0;
            DataTable dtTableNTInfo = StartupBase.SysObj.ExcuteReader(cmdNt).Tables[0].Copy(); // Chuyển giữ liệu về mã ngoại tệ gốc.
            dtTableNTInfo.TableName = "TableNTInfo";
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables.IndexOf("TableNTInfo") >= 0)
            {
                SmVoucherLib.StartUpTrans.DsTrans.Tables.Remove("TableNTInfo");
            }
            SmVoucherLib.StartUpTrans.DsTrans.Tables.Add(dtTableNTInfo);
        }

        /// <summary>
        /// The date is passed as an eight-character string. A copy of the first result table is
        /// returned, detached from the reader's DataSet.
        /// </summary>
        public static DataTable GetGiaPN(string ngay_ct, string ma_vt, string ma_kho)
        {
            SqlCommand cmd = new SqlCommand("Exec [INCTPXE-PN] @ngay_ct, @ma_vt,@ma_kho");
            cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = ngay_ct;
            cmd.Parameters.Add("@ma_vt", SqlDbType.Char, 16).Value = ma_vt;
            cmd.Parameters.Add("@ma_kho", SqlDbType.Char, 8).Value = ma_kho;
            DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
            return dt;
        }

        /// <summary>
        /// The record is always deleted first. Only when isNd51 is set is INCTPXE-PostCTHHD also
        /// run. No exception is caught here.
        /// </summary>
        public static void DeleteVoucher(string _stt_rec, string ma_qs, ActionTask action, bool isNd51)
        {
            SqlCommand cmd = new SqlCommand("exec [dbo].[DeleteVoucher] @ma_ct, @stt_rec");
            cmd.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = SmVoucherLib.StartUpTrans.Ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            StartupBase.SysObj.ExcuteNonQuery(cmd);
            if (isNd51)
            {
                cmd = new SqlCommand("exec [dbo].[INCTPXE-PostCTHHD] @stt_rec;");
                // On a Delete, SQL is appended to the same batch. It lowers so_ct and so_ct1 of
                // the dmqs row for ma_qs by one. If they are then equal, ngay_qs1 becomes the
                // date; otherwise the latest dated cthhd row is used. For example, 5 and 1 become
                // 4 and 0, so the cthhd date is taken. ma_qs must not be null on this path.
                if (action == ActionTask.Delete)
                {
                    cmd.CommandText += " DECLARE @ngay_ct smalldatetime;";
                    cmd.CommandText += " DECLARE @so_ct numeric(16, 0), @so_ct1 numeric(16, 0);";
                    cmd.CommandText += " SELECT @so_ct = so_ct - 1, @so_ct1 = so_ct1 - 1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    cmd.CommandText += " IF @so_ct = @so_ct1";
                    cmd.CommandText += "    SELECT @ngay_ct = ngay_qs1 FROM dmqs WHERE ma_qs=@ma_qs;";
                    cmd.CommandText += " ELSE";
                    cmd.CommandText += "    SELECT TOP 1 @ngay_ct = ngay_ct FROM cthhd WHERE ma_qs=@ma_qs AND so_ct IS NOT NULL ORDER BY ngay_ct DESC;";
                    // ISNULL falls back to ngay_qs1 when no date was found.
                    cmd.CommandText += " UPDATE dmqs SET so_ct = @so_ct, ngay_ct = ISNULL(@ngay_ct,ngay_qs1) WHERE ma_qs=@ma_qs;";
                    cmd.Parameters.Add("@ma_qs", SqlDbType.Char).Value = ma_qs.Trim();
                }
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Returns true when CheckIsTkMe returns a positive int. Only SqlException is logged; a
        /// null result or a result of another type still throws to the caller.
        /// </summary>
        public static bool IsTkMe(string tk)
        {
            bool result = false;
            try
            {
                SqlCommand cmd = new SqlCommand("exec CheckIsTkMe @tk");
                cmd.Parameters.Add("@tk", SqlDbType.Char).Value = tk;
                if ((int)StartupBase.SysObj.ExcuteScalar(cmd) > 0)
                    result = true;
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return result;
        }
    }
}
