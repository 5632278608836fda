using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using JalroTra;
using SmErrorLib;
using SmVoucherLib;

namespace COSXLSX.COCTDC3
{
    /// <summary>
    /// Voucher screen startup of COSXLSX.COCTDC3, after its family's INCTPXE (636): the voucher
    /// code comes from the menu command (ma_ct), as the SOCTQL siblings read it; Run fills the
    /// shared StartUpTrans state that FrmINCTPXE reads and shows the window.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static SqlCommand TransFilterCmd;
        public static string M_Tilte = string.Empty;
        public static string M_TON_KHO13 = "0";
        public static DateTime? M_NGAY_BAT_DAU = null;
        public static DateTime? M_NGAY_KET_THUC = null;

        public override void Run()
        {
            StartupBase.Namespace = "COSXLSX.COCTDC3";
            StartUpTrans.filterId = "COSXLSX.COCTDC3";
            StartUpTrans.CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            if (StartUpTrans.CommandInfo == null)
            {
                ExMessageBox.Show(1395, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            StartUpTrans.Ma_ct = StartUpTrans.CommandInfo["ma_ct"].ToString().Trim();
            StartUpTrans.DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", StartUpTrans.Ma_ct);
            if (StartUpTrans.DmctInfo == null)
            {
                ExMessageBox.Show(1400, StartupBase.SysObj, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            StartUpTrans.filterView = string.Format("{0};{1}", StartUpTrans.DmctInfo["v_phdbf"].ToString().Trim(), StartUpTrans.DmctInfo["v_ctdbf"].ToString().Trim());
            StartUpTrans.M_ngay_lct = StartUpTrans.DmctInfo["m_ngay_lct"].ToString();
            StartUpTrans.M_ong_ba = StartUpTrans.DmctInfo["m_ong_ba"].ToString();
            StartUpTrans.Check_Valid_Store = StartUpTrans.DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            StartUpTrans.Post_store = StartUpTrans.DmctInfo["Post_store"].ToString().Trim().Split('|');
            StartUpTrans.Process_Store = StartUpTrans.DmctInfo["Process_Store"].ToString().Trim().Split('|');
            Int32.TryParse(StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out StartUpTrans.M_sl_ct0);
            M_TON_KHO13 = StartupBase.SysObj.GetOption("M_TON_KHO13").ToString().Trim();

            // A user without the View permission sees only the vouchers they created.
            string sf = " AND 1=1";
            if (!LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.View, StartupBase.Menu_Id))
                sf = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();

            if (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) && StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim() == "1")
            {
                SelectTime frm = new SelectTime();
                frm.LanguageID = "COSXLSX.COCTDC3SelTime";
                frm.ShowDialog();
                if (!frm.IsOK)
                    return;
                M_NGAY_BAT_DAU = (DateTime)frm.M_NGAY_CT1;
                M_NGAY_KET_THUC = (DateTime)frm.M_NGAY_CT2;
                sf += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
            }

            TransFilterCmd = new SqlCommand("exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUpTrans.Ma_ct;
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (StartUpTrans.Editing_Stt_Rec.Equals(string.Empty) ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'" : "stt_rec = '" + StartUpTrans.Editing_Stt_Rec.Replace("'", "''") + "'") + sf;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = StartUpTrans.M_sl_ct0;
            StartUpTrans.DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
            StartUpTrans.DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

            // The blank header row 0 the window reads when no voucher matches.
            DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
            row["stt_rec"] = string.Empty;
            row["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row, 0);
            StartUpTrans.tbStatus = StartupBase.SysObj.GetPostInfo(StartUpTrans.Ma_ct);

            M_Tilte = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());
            FrmINCTPXE form = new FrmINCTPXE();
            LorlaNor.SysFunc.LoadIcon(form);
            form.StartUpMain = this;
            form.Title = M_Tilte;
            form.ShowDialog();
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }

        /// <summary>
        /// A NULL rate and any error both give 0.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = String.Format("{0:yyyyMMdd}", _ngay);
                object result = StartupBase.SysObj.ExcuteScalar(cmd);
                return result == null || result == DBNull.Value ? 0 : Convert.ToDecimal(result);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// Limits both views to one voucher; DefaultView[0] is then its header.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
        }

        public static string GetLanguageString(string code, string language)
        {
            switch (code)
            {
                case "M_MA_NT":
                    string ma_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    return ma_nt.Equals(StartUpTrans.M_ma_nt0) ? "" : ma_nt;
                case "M_MA_NT0":
                    return StartUpTrans.M_ma_nt0;
            }
            return code;
        }

        /// <summary>
        /// Checks the voucher at DefaultView[0] through [COSXLSX-COCTDC3-CheckData] (the name the
        /// window's posting procedure [COSXLSX-COCTDC3-Post] follows), or the procedure entry 8
        /// of Check_Valid_Store names.
        /// </summary>
        public static DataSet CheckData()
        {
            string sp = "exec [dbo].{0} @status, @stt_rec";
            if (StartUpTrans.Check_Valid_Store != null && StartUpTrans.Check_Valid_Store.Length > 8 && StartUpTrans.Check_Valid_Store[8] != "")
                sp = string.Format(sp, StartUpTrans.Check_Valid_Store[8]);
            else
                sp = string.Format(sp, "[COSXLSX-COCTDC3-CheckData]");
            SqlCommand cmd = new SqlCommand(sp);
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"];
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return StartupBase.SysObj.ExcuteReader(cmd);
        }

        /// <summary>
        /// Puts the currency table, with the base currency as ma_nt0, into DsTrans as TableNTInfo
        /// for the print window.
        /// </summary>
        public static void GetDmnt()
        {
            SqlCommand cmdNt = new SqlCommand("Select *,@ma_nt as ma_nt0 from dmnt");
            cmdNt.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartUpTrans.M_ma_nt0;
            DataTable dtTableNTInfo = StartupBase.SysObj.ExcuteReader(cmdNt).Tables[0].Copy();
            dtTableNTInfo.TableName = "TableNTInfo";
            if (StartUpTrans.DsTrans.Tables.IndexOf("TableNTInfo") >= 0)
                StartUpTrans.DsTrans.Tables.Remove("TableNTInfo");
            StartUpTrans.DsTrans.Tables.Add(dtTableNTInfo);
        }

        /// <summary>
        /// Deletes the voucher (dbo.DeleteVoucher, or the procedure entry 11 of Process_Store
        /// names).
        /// </summary>
        public static void DeleteVoucher(string _stt_rec, string ma_qs, SmDefine.ActionTask action)
        {
            string sp = "DeleteVoucher";
            if (StartUpTrans.Process_Store != null && StartUpTrans.Process_Store.Length > 11 && StartUpTrans.Process_Store[11] != "")
                sp = StartUpTrans.Process_Store[11];
            SqlCommand cmd = new SqlCommand(string.Format("exec [dbo].{0} @ma_ct, @stt_rec", sp));
            cmd.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = StartUpTrans.Ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }
    }
}
