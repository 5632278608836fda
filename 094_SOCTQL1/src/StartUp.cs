using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using LordeVik;
using LorlaNor;
using SmVoucherLib;

namespace SOCTQL1
{
    /// <summary>
    /// Startup of the invoice-system declaration (FrmArcthd1). The voucher code comes from the
    /// menu command; the header and its three lists (invoice types, devices, responsibilities)
    /// are loaded into DsTrans, in that table order, through the dmct's load procedure.
    /// </summary>
    public class StartUp : StartUpTrans
    {
        public static string M_Tilte = string.Empty;
        public static SqlCommand TransFilterCmd;

        public override void Run()
        {
            StartupBase.Namespace = "SOCTQL1";
            StartUpTrans.filterId = "SOCTQL1";
            StartUpTrans.CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            if (StartUpTrans.CommandInfo == null)
            {
                ExMessageBox.Show(1190, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            StartUpTrans.Ma_ct = StartUpTrans.CommandInfo["ma_ct"].ToString().Trim();
            StartUpTrans.DmctInfo = DataLoader.GetSqlFieldValue(StartupBase.SysObj, "dmct", "ma_ct", StartUpTrans.Ma_ct);
            if (StartUpTrans.DmctInfo == null)
            {
                ExMessageBox.Show(1195, "Chưa khai báo chứng từ hoặc chứng từ ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            StartUpTrans.Ws_Id = StartupBase.SysObj.GetOption("M_WS_ID").ToString();
            StartUpTrans.M_User_Id = Convert.ToInt32(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            StartUpTrans.Process_Store = StartUpTrans.DmctInfo["Process_Store"].ToString().Trim().Split('|');
            int.TryParse(StartUpTrans.DmctInfo["m_sl_ct0"].ToString(), out StartUpTrans.M_sl_ct0);
            M_Tilte = SysFunc.Cat_Dau(StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());

            string proc = StartUpTrans.Process_Store.Length > 0 && StartUpTrans.Process_Store[0].Trim() != "" ? StartUpTrans.Process_Store[0].Trim() : "[LoadVoucher]";
            TransFilterCmd = new SqlCommand(string.Format("exec {0} @ma_ct, @PhFilter, @CtFilter, @GtFilter, @sl_ct", proc));
            TransFilterCmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUpTrans.Ma_ct;
            TransFilterCmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = "1=1 AND ma_dvcs = '" + StartupBase.SysObj.M_ma_dvcs.Trim().Replace("'", "''") + "'";
            TransFilterCmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            TransFilterCmd.Parameters.Add("@sl_ct", SqlDbType.Int).Value = StartUpTrans.M_sl_ct0;
            StartUpTrans.DsTrans = DataProvider.FillCommand(StartupBase.SysObj, TransFilterCmd);

            // A blank header row with an empty stt_rec goes first; with no saved declaration it
            // is the only row, and the form then starts a new one.
            DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
            newRow["stt_rec"] = string.Empty;
            StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(newRow, 0);
            StartUpTrans.tbStatus = StartupBase.SysObj.GetPostInfo(StartUpTrans.Ma_ct);

            FrmArcthd1 mainScreen = new FrmArcthd1();
            SysFunc.LoadIcon(mainScreen);
            mainScreen.Title = M_Tilte;
            mainScreen.StartUpMain = this;
            mainScreen.ShowDialog();
        }

        /// <summary>
        /// Shows one declaration: the header and its three lists are filtered to stt_rec, the
        /// lists ordered by stt_rec0.
        /// </summary>
        public static void DataFilter(string stt_rec)
        {
            string filter = "stt_rec= '" + stt_rec.Replace("'", "''") + "'";
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = filter;
            for (int i = 1; i <= 3; i++)
            {
                StartUpTrans.DsTrans.Tables[i].DefaultView.RowFilter = filter;
                StartUpTrans.DsTrans.Tables[i].DefaultView.Sort = "stt_rec0";
            }
        }

        public static string GetLanguageString(string code, string language)
        {
            if (code == "M_MA_NT0")
                return StartUpTrans.M_ma_nt0;
            return code;
        }
    }
}
