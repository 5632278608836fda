// Written for 295_POHDNK, whose StartUp is in no part: the v3 voucher startup (SmVoucherLib.StartUpTrans)
// after 094_SOCTQL1's and 050_POCTPNB's (same PO family), with the members App and BindingReadonly use.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using JalroTra;
using LordeVik;
using LorlaNor;
using SmErrorLib;
using SmVoucherLib;

namespace POHDNK
{
    /// <summary>
    /// Startup of the import purchase voucher window FrmPoctpna. The voucher code comes from the
    /// menu command; the headers (table 0) and lines (table 1) are loaded into DsTrans through the
    /// dmct's load procedure, and the window is shown on them.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static SqlCommand TransFilterCmd;

        public override void Run()
        {
            StartupBase.Namespace = "POHDNK";
            try
            {
                filterId = "POHDNK";
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1575, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                StartupBase.Ma_ct = CommandInfo["ma_ct"].ToString().Trim();
                DmctInfo = DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", StartupBase.Ma_ct);
                if (DmctInfo == null)
                {
                    ExMessageBox.Show(1580, "Chưa khai báo chứng từ hoặc chứng từ ngầm dịnh sai!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                M_User_Id = Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
                M_ROUND = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND"));
                M_ROUND_NT = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_NT"));
                M_ROUND_GIA = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
                M_ROUND_GIA_NT = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));
                M_ngay_lct = DmctInfo["m_ngay_lct"].ToString();
                M_ong_ba = DmctInfo["m_ong_ba"].ToString();
                Post_store = DmctInfo["Post_store"].ToString().Trim().Split('|');
                Process_Store = DmctInfo["Process_Store"].ToString().Trim().Split('|');
                int.TryParse(DmctInfo["m_sl_ct0"].ToString(), out M_sl_ct0);

                // Users without View permission see only their own vouchers.
                string userFilter = " AND 1=1";
                if (!SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.View, StartupBase.Menu_Id))
                    userFilter = " AND user_id0 = " + M_User_Id.ToString();

                string proc = Process_Store.Length > 0 && Process_Store[0].Trim() != "" ? Process_Store[0].Trim() : "[LoadVoucher]";
                TransFilterCmd = new SqlCommand(string.Format("exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct", proc));
                TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartupBase.Ma_ct;
                // A new entry loads the unit's last vouchers; a voucher opened from the work menu
                // loads only that one.
                TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = (Editing_Stt_Rec.Equals(string.Empty)
                    ? "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'"
                    : "stt_rec = '" + Editing_Stt_Rec.Replace("'", "''") + "'") + userFilter;
                TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "";
                TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = Editing_Stt_Rec.Equals(string.Empty) ? M_sl_ct0 : 1;
                DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);
                DsTrans.Tables[0].DefaultView.Sort = "ngay_ct asc, so_ct asc";

                // A blank header row with an empty stt_rec goes first, as in the family's other
                // voucher windows; with no saved voucher it is the only row.
                DataRow r = DsTrans.Tables[0].NewRow();
                r["stt_rec"] = string.Empty;
                r["ma_nt"] = StartupBase.M_MA_NT0;
                DsTrans.Tables[0].Rows.InsertAt(r, 0);
                tbStatus = StartupBase.SysObj.GetPostInfo(StartupBase.Ma_ct);

                FrmPoctpna frm = new FrmPoctpna();
                SysFunc.LoadIcon(frm);
                frm.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                frm.StartUpMain = this;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows one voucher: the header and its lines are filtered to stt_rec, the lines ordered
        /// by stt_rec0.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            string filter = "stt_rec= '" + stt_rec.Replace("'", "''") + "'";
            DsTrans.Tables[0].DefaultView.RowFilter = filter;
            DsTrans.Tables[1].DefaultView.RowFilter = filter;
            DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
        }

        public static readonly string[] list7181 = new string[] { "71", "81" };

        /// <summary>
        /// For ma_kho_i, types 71 and 81 are read-only; for every other field only type 81 is.
        /// </summary>
        public static bool IsReadOnlyByType(string field, string loai_vt)
        {
            switch (field)
            {
                case "ma_kho_i":
                    return list7181.Any(a => a == loai_vt);
            }
            return loai_vt == "81";
        }

        /// <summary>
        /// Type 71 is editable only when sua_ten_vt is "1", 81 is always editable, and any other
        /// type is read-only.
        /// </summary>
        public static bool IsReadOnlyItemName(string loai_vt, string sua_ten_vt)
        {
            switch (loai_vt)
            {
                case "71":
                    return sua_ten_vt != "1";
                case "81":
                    return false;
            }
            return true;
        }
    }
}
