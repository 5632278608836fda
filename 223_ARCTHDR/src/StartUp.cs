using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using SmVoucherLib;
using LorlaNor;
using LordeVik;
using JalroTra;
using SmErrorLib;

namespace ARCTHDR
{
    /// <summary>
    /// Start of the sales-return voucher module, after the AR voucher siblings (058 ARCTHDS, 405
    /// ARCTHD4): reads the command and dmct rows, loads the vouchers through the command's load
    /// procedure and shows the voucher window FrmARCTHDR. The voucher code is the command row's
    /// ma_ct.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static string M_Tilte = String.Empty;
        public static string M_CHK_DATE_YN = "";
        public static string stringBrowse1 = "";
        public static string stringBrowse2 = "";
        public static string stringBrowse3 = "";
        public static string stringBrowse4 = "";
        public static SqlCommand TransFilterCmd;
        public static DateTime? M_NGAY_BAT_DAU;
        public static DateTime? M_NGAY_KET_THUC;
        private static string[] _ds_tk_kt = null;

        /// <summary>
        /// The accounts of option M_TK_TK_VT ("156, 157" gives "156", "157"), read once.
        /// </summary>
        public static string[] Ds_tk_kt
        {
            get
            {
                if (_ds_tk_kt != null) return _ds_tk_kt;
                _ds_tk_kt = JalroTra.Sys.Option.M_TK_TK_VT.Split(',').Select(x => x.Trim()).ToArray();
                return _ds_tk_kt;
            }
        }

        public override void Run()
        {
            StartupBase.Namespace = "ARCTHDR";
            filterId = "ARCTHDR";

            #region Read DataInfo
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            if (CommandInfo == null)
            {
                ExMessageBox.Show(975, "Chưa khai báo command hoặc command ngầm định sai!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                System.Windows.Application.Current.Shutdown();
                return;
            }
            Ma_ct = CommandInfo["ma_ct"].ToString().Trim();
            M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            M_ROUND = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = Convert.ToInt16(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
            M_User_Id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            M_MST_CHECK = StartupBase.SysObj.GetOption("M_MST_CHECK").ToString().Trim();

            DataRow dmctrow = DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", Ma_ct);
            DmctInfo = dmctrow;
            if (DmctInfo == null)
            {
                ExMessageBox.Show(980, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                System.Windows.Application.Current.Shutdown();
                return;
            }
            M_ngay_lct = dmctrow["m_ngay_lct"].ToString();
            M_ong_ba = dmctrow["m_ong_ba"].ToString();
            Check_Valid_Store = dmctrow["Check_Valid_Store"].ToString().Trim().Split('|');
            Post_store = dmctrow["Post_store"].ToString().Trim().Split('|');
            Process_Store = dmctrow["Process_Store"].ToString().Trim().Split('|');
            Int32.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);
            filterView = String.Format("{0};{1}",
                dmctrow["v_phdbf"].ToString().Trim(),
                dmctrow["v_ctdbf"].ToString().Trim());
            #endregion

            // Tiêu đề form chính
            M_Tilte = SysFunc.Cat_Dau(
                M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            LoadStringBrowse();

            string sptt_ht = " AND 1=1";
            // Users without View permission see only the vouchers they created themselves.
            if (!SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.View, StartupBase.Menu_Id))
                sptt_ht = " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
            M_CHK_DATE_YN = StartupBase.SysObj.GetOption("M_CHK_DATE_YN").ToString().Trim();
            if (Editing_Stt_Rec.Equals(string.Empty) && M_CHK_DATE_YN == "1")
            {
                SelectTime frmSelectTime = new SelectTime();
                frmSelectTime.LanguageID = "ARCTHDRSelTime";
                frmSelectTime.ShowDialog();
                if (frmSelectTime.IsOK)
                {
                    M_NGAY_BAT_DAU = (System.DateTime)frmSelectTime.M_NGAY_CT1;
                    M_NGAY_KET_THUC = (System.DateTime)frmSelectTime.M_NGAY_CT2;
                    sptt_ht += string.Format(" AND ngay_ct BETWEEN '{0:yyyyMMdd}' AND '{1:yyyyMMdd}'", M_NGAY_BAT_DAU, M_NGAY_KET_THUC);
                }
            }

            string code = @"exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter,@sl_ct;";
            if (Process_Store != null && Process_Store.Length > 0 && Process_Store[0].Trim() != "")
                code = string.Format(code, Process_Store[0]);
            else
                code = string.Format(code, "[LoadVoucher]");

            TransFilterCmd = new SqlCommand(code);
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = Ma_ct;
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (Editing_Stt_Rec.Equals(string.Empty)
                                 ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim() + "'"
                                 : "stt_rec = '" + Editing_Stt_Rec + "'") + sptt_ht;
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@Sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0 : 1;

            DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
            DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";

            // Placeholder header row in the base currency with an empty stt_rec, as the siblings
            // keep at index 0.
            DataRow row = DsTrans.Tables[0].NewRow();
            row["stt_rec"] = string.Empty;
            row["ma_nt"] = M_ma_nt0;
            DsTrans.Tables[0].Rows.InsertAt(row, 0);

            tbStatus = StartupBase.SysObj.GetPostInfo(Ma_ct);

            FrmARCTHDR frm = new FrmARCTHDR();
            frm.Title = M_Tilte;
            frm.StartUpMain = this;
            frm.ShowDialog();
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// The four browse field lists of the command (Vbrowse2/Ebrowse2, '|'-separated): 1 and 2
        /// for the voucher list, 3 and 4 for the sales-invoice list (FrmView).
        /// </summary>
        public static void LoadStringBrowse()
        {
            string browse = CommandInfo[M_LAN.Equals("V") ? "Vbrowse2" : "Ebrowse2"].ToString();
            string[] parts = browse.Split('|');
            if (parts.Length < 4) return;
            stringBrowse1 = parts[0];
            stringBrowse2 = parts[1];
            stringBrowse3 = parts[2];
            stringBrowse4 = parts[3];
        }

        /// <summary>
        /// Narrows the header and line views to one voucher.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }

        /// <summary>
        /// Exchange rate of a currency on a date (function GetRates); 0 when there is none.
        /// </summary>
        public static decimal GetRates(string _ma_nt, DateTime _ngay)
        {
            try
            {
                SqlCommand comm = new SqlCommand("select [dbo].[GetRates](@ma_nt,@ngay_ct)");
                comm.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = _ma_nt;
                comm.Parameters.Add("@ngay_ct", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", _ngay);
                object result = Sql.ExcuteScalar(comm);
                return Convert.ToDecimal(result == null || result.Equals(DBNull.Value) ? 0 : result);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// Sales invoices to take lines from (FrmView): the AR family's invoice list procedure
        /// ARCTHD8-LoadHD with the filter of FrmARCTHDRHdb.
        /// </summary>
        public static DataSet GetHdb(string filter, string ma_ct)
        {
            SqlCommand comm = new SqlCommand("exec [ARCTHD8-LoadHD] @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct");
            comm.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
            comm.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
            comm.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            comm.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
            comm.Parameters.Add("@sl_ct", SqlDbType.Int).Value = -1;
            DataSet ds = DataProvider.FillCommand(StartupBase.SysObj, comm);
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>
        /// True when the account starts with one of the accounts of M_TK_TK_VT.
        /// </summary>
        public static bool IsTkKt(string tk)
        {
            return Ds_tk_kt.Any(x => !x.Trim().Equals("") && tk.StartsWith(x));
        }

        /// <summary>
        /// Deletes a voucher through the command's delete procedure (Process_Store[11]), else
        /// DeleteVoucher.
        /// </summary>
        public static void DeleteVoucher(string _stt_rec)
        {
            string code = "[DeleteVoucher]";
            if (Process_Store != null && Process_Store.Length > 11 && Process_Store[11].Trim() != "")
                code = Process_Store[11].Trim();
            SqlCommand command = new SqlCommand(string.Format(@"exec [dbo].{0} @cMa_ct,@stt_rec;", code));
            command.Parameters.Add("@cMa_ct", SqlDbType.Char, 3).Value = Ma_ct;
            command.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = _stt_rec;
            Sql.ExcuteNonQuery(command);
        }

        /// <summary>
        /// The voucher check after the save, as 058's: the command's check procedure
        /// (Check_Valid_Store[8]), else ARCTHDR-CheckData, for the voucher shown; mode 0 when
        /// editing, 1 for a new voucher. Column 0 of each result row holds the check code.
        /// </summary>
        public static DataSet CheckData(int mode)
        {
            string code = @"exec [dbo].{0} @status, @stt_rec, @mode;";
            if (Check_Valid_Store != null && Check_Valid_Store.Length > 8 && Check_Valid_Store[8].Trim() != "")
                code = string.Format(code, Check_Valid_Store[8]);
            else
                code = string.Format(code, "[ARCTHDR-CheckData]");
            SqlCommand command = new SqlCommand(code);
            command.Parameters.Add("@status", SqlDbType.Char, 1).Value = DsTrans.Tables[0].DefaultView[0]["status"];
            command.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            command.Parameters.Add("@mode", SqlDbType.Int).Value = mode;
            return Sql.ExcuteReader(command);
        }

        /// <summary>
        /// Posts the saved voucher through the command's posting procedure (Post_store[2]), else
        /// ARCTHDR-Post.
        /// </summary>
        public static void Post(string _stt_rec)
        {
            VoucherAction.Posting();
            string code = "exec [dbo].{0} @stt_rec";
            if (Post_store != null && Post_store.Length > 2 && Post_store[2].Trim() != "")
                code = string.Format(code, Post_store[2]);
            else
                code = string.Format(code, "[ARCTHDR-Post]");
            SqlCommand command = new SqlCommand(code);
            command.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = _stt_rec;
            Sql.ExcuteNonQuery(command);
            VoucherAction.Posted();
        }
    }
}
