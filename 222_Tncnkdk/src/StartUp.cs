using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using JalroTra;

namespace Tncnkdk
{
    /// <summary>
    /// Entry of the periodic personal income tax voucher, after the TNCN family's StartUp
    /// (248_PersonalIncomeTax, voucher CDK): reads the menu command and the voucher type (dmct),
    /// loads the vouchers through the type's load procedure and opens FrmTncnkdk; and the members
    /// the window, its print window and BindingHelper call (DataFilter, GetRates, GetDmnt,
    /// CheckData, DeleteVoucher, GetDsSourceLT, GetLanguageString, tableList, M_bp_bh,
    /// M_NGAY_BAT_DAU/M_NGAY_KET_THUC).
    /// </summary>
    public class StartUp : SmVoucherLib.StartUpTrans
    {
        public static SqlCommand TransFilterCmd;
        public static string M_CHK_DATE_YN = "";
        public static DateTime? M_NGAY_BAT_DAU, M_NGAY_KET_THUC;
        /// <summary>The voucher views the search window FrmTim filters (dmct v_phdbf;v_ctdbf).</summary>
        public static string tableList = "";
        /// <summary>dmct.m_bp_bh: 1 lets the department be edited on the lines (BindingHelper.cs:148).</summary>
        public static int M_bp_bh = 0;

        public override void Run()
        {
            StartupBase.Namespace = "Tncnkdk";
            // The voucher code of this TNCN declaration, in the family's naming (TNCNCDK uses CDK;
            // this window posts through [Tncnkdk-Post], FrmTncnkdk.xaml.cs:885).
            Ma_ct = "KDK";
            filterId = "TNCNKDK";
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", Ma_ct);
            if (CommandInfo == null)
            {
                ExMessageBox.Show(1445, @"Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!Process.GetCurrentProcess().ProcessName.Equals(@"ZalnoVel")) Application.Current.Shutdown();
                return;
            }
            if (DmctInfo == null)
            {
                ExMessageBox.Show(1450, @"Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!Process.GetCurrentProcess().ProcessName.Equals(@"ZalnoVel")) Application.Current.Shutdown();
                return;
            }
            filterView = string.Format("{0};{1}", DmctInfo["v_phdbf"].ToString().Trim(), DmctInfo["v_ctdbf"].ToString().Trim());
            tableList = filterView;
            int.TryParse(DmctInfo["m_bp_bh"].ToString(), out M_bp_bh);

            // Users without Edit rights see only their own vouchers.
            string filter_user = " AND 1=1";
            if (!LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.Edit, StartupBase.Menu_Id))
                filter_user = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

            M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
            if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
            {
                var frmTime = new SmVoucherLib.SelectTime();
                frmTime.ShowDialog();
                if (!frmTime.IsOK) return;
                M_NGAY_BAT_DAU = (DateTime)frmTime.M_NGAY_CT1;
                M_NGAY_KET_THUC = (DateTime)frmTime.M_NGAY_CT2;
                filter_user += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
            }
            M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_IN_HOI_CK = Convert.ToInt16(StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString());
            M_ROUND = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
            M_ROUND_GIA = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
            M_ROUND_GIA_NT = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));
            M_ngay_lct = DmctInfo["m_ngay_lct"].ToString();
            M_ong_ba = DmctInfo["m_ong_ba"].ToString();
            // Pipe-separated lists read by position: Process_Store[0] loads, [11] deletes,
            // Check_Valid_Store[8] checks, Post_store[2] posts.
            Check_Valid_Store = DmctInfo["Check_Valid_Store"].ToString().Trim().Split('|');
            Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
            Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');
            int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);

            string cmd = "exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct;";
            cmd = string.Format(cmd, Process_Store != null && Process_Store.Length > 0 && Process_Store[0] != "" ? Process_Store[0] : "[LoadVoucher]");
            TransFilterCmd = new SqlCommand(cmd);
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Ma_ct;
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (Editing_Stt_Rec.Equals(string.Empty)
                    ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'"
                    : "stt_rec = '" + Editing_Stt_Rec.Replace("'", "''") + "'") + filter_user;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = M_sl_ct0;

            DsTrans = SmVoucherLib.DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
            DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

            // A blank master row at index 0 (empty stt_rec, the type's currency), as the family does.
            DataRow drNew = DsTrans.Tables[0].NewRow();
            drNew["stt_rec"] = string.Empty;
            drNew["ma_nt"] = DmctInfo["ma_nt"];
            DsTrans.Tables[0].Rows.InsertAt(drNew, 0);

            SqlCommand cmdStatus = new SqlCommand("Select * from dmPost where ma_ct like @ma_ct");
            cmdStatus.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "%" + Ma_ct + "%";
            tbStatus = SmVoucherLib.DataProvider.FillCommand(StartupBase.SysObj, cmdStatus).Tables[0];

            var frm = new FrmTncnkdk();
            frm.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            frm.ShowDialog();

            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object scalar = StartupBase.SysObj.ExcuteScalar(cmd);
                return Convert.ToDecimal(scalar == null || scalar.Equals(DBNull.Value) ? 0 : scalar);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>Shows only the voucher stt_rec in both the master and the detail view.</summary>
        public static void DataFilter(string stt_rec)
        {
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec.Replace("'", "''") + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec.Replace("'", "''") + "'";
        }

        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT")
                return DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() != M_ma_nt0 ? DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() : "";
            if (code == "M_MA_NT0")
                return M_ma_nt0;
            return code;
        }

        /// <summary>Runs the type's check procedure (Check_Valid_Store[8]) on the current voucher.</summary>
        public static DataSet CheckData()
        {
            string cmd = "exec [dbo].{0} @status, @stt_rec;";
            cmd = string.Format(cmd, Check_Valid_Store != null && Check_Valid_Store.Length > 8 ? Check_Valid_Store[8] : "[Tncnkdk-CheckData]");
            SqlCommand sqlCMD = new SqlCommand(cmd);
            sqlCMD.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            sqlCMD.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            return StartupBase.SysObj.ExcuteReader(sqlCMD);
        }

        /// <summary>Puts the currency list with the base currency and the number reading type into DsTrans as TableNTInfo.</summary>
        public static void GetDmnt()
        {
            SqlCommand sqlCMD = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            sqlCMD.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            sqlCMD.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");
            DataTable table = StartupBase.SysObj.ExcuteReader(sqlCMD).Tables[0].Copy();
            table.TableName = "TableNTInfo";
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0) DsTrans.Tables.Remove("TableNTInfo");
            DsTrans.Tables.Add(table);
        }

        /// <summary>Deletes the voucher through the type's delete procedure (Process_Store[11]).</summary>
        public static void DeleteVoucher(string _stt_rec, int luu_tbl_xoa)
        {
            try
            {
                string storeName = Process_Store != null && Process_Store.Length > 11 && Process_Store[11] != "" ? Process_Store[11] : "DeleteVoucher";
                if (storeName.ToLower().Contains("deletevoucher_ex"))
                    storeName = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@Luu_tbl_xoa,@strList;", storeName);
                else
                    storeName = string.Format("exec [dbo].{0} @cMa_ct,@stt_rec,@strList;", storeName);
                SqlCommand sqlCMD = new SqlCommand(storeName);
                sqlCMD.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = Ma_ct;
                sqlCMD.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
                sqlCMD.Parameters.Add("@Luu_tbl_xoa", SqlDbType.Int).Value = luu_tbl_xoa;
                sqlCMD.Parameters.Add("@strList", SqlDbType.VarChar, 255).Value = "CT30";
                StartupBase.SysObj.ExcuteNonQuery(sqlCMD);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>The print source with the list-print lines (Get_InLTCT) of the loaded vouchers as table1.</summary>
        public static DataSet GetDsSourceLT(DataSet dssrc)
        {
            DataSet clone = dssrc.Copy();
            clone.Tables[0].DefaultView.RowFilter = dssrc.Tables[0].DefaultView.RowFilter;
            SqlCommand cmdLT = new SqlCommand("Get_InLTCT");
            cmdLT.CommandType = CommandType.StoredProcedure;
            cmdLT.Parameters.Add(new SqlParameter("@ma_ct", Ma_ct));
            cmdLT.Parameters.Add(new SqlParameter("@sttList", GetSttList(DsTrans)));
            DataTable bufferLT = StartupBase.SysObj.ExcuteReader(cmdLT).Tables[0].Copy();
            bufferLT.TableName = "table1";
            if (clone.Tables.Contains("table1"))
                clone.Tables.Remove(clone.Tables["table1"]);
            clone.Tables.Add(bufferLT);
            return clone;
        }

        private static string GetSttList(DataSet ds)
        {
            string result = "";
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                string stt_rec = row["stt_rec"].ToString().Trim();
                if (stt_rec != "")
                    result += (result == "" ? "" : ",") + stt_rec;
            }
            return result;
        }
    }
}
