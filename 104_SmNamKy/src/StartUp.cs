/*
 * Looks up the command for Menu_Id, reads stt_rec and ngay_ky1 from dmstt into the shared dt and
 * currTime, and shows FrmKyMoSo modally. CalSd11 is called by the form after a successful save. It
 * looks up the command named by Para and runs the stored procedures listed in it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DalnoLio;
using System.Diagnostics;
using System.Windows;
using SmErrorLib;
using static LorlaNor.SysFunc;

namespace SmNamKy
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// FrmKyMoSo uses these to update dmstt by stt_rec, passing stt_rec as the column excluded
        /// from the update.
        /// </summary>
        public static string sqlTableName = "dmstt";
        public static string SqlTableKey = "stt_rec";
        public static string SqlNonUpdate = "stt_rec";
        public static string currentSqlTableKeyValue = "2320";
        public static string SqlTableObjectName = "stt_rec, ngay_ky1";
        public static string TableName = "dmstt";

        public static string Para;
        public static DataRow CommandInfo;
        public static DateTime currTime;
        /// <summary>
        /// FrmKyMoSo treats row 0 of this table as the original row when it saves.
        /// </summary>
        public static DataTable dt;

        public override void Run()
        {
            StartupBase.Namespace = "SmNamKy";

            try
            {
                CommandInfo = GetCommandInfo(StartupBase.SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(615, "Chưa khai báo command hoặc command ngầm định sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The process shuts down only when it is not running inside ZalnoVel; inside
                    // that host the method just returns.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                // CalSd11 uses this value as the menu id of a second command.
                Para = CommandInfo["parameter"].ToString();
                SqlCommand sql = new SqlCommand(" Select " + SqlTableObjectName + " from " + sqlTableName);
                dt = Sql.ExcuteReader(sql).Tables[0];
                // If dmstt returns no rows, the dialog is not shown and Run simply returns.
                if (dt != null && dt.Rows.Count > 0)
                {
                    currTime = Convert.ToDateTime(dt.Rows[0]["ngay_ky1"]);
                    // The title comes from bar when M_LAN is "V" and from bar2 otherwise, passed
                    // through Cat_Dau.
                    FrmKyMoSo frm = new FrmKyMoSo { Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()) };
                    frm.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CalSd11()
        {
            DataRow drowCmd = GetCommandInfo(StartupBase.SysObj, Para);
            if (drowCmd == null) return;

            SqlCommand sql = new SqlCommand(" Select stt_rec,ngay_dn,ngay_ky1,ngay_ks_ky from dmstt");
            DataTable dtable = Sql.ExcuteReader(sql).Tables[0];
            // Only row 0 is read. A null ngay_ks_ky makes this cast throw, and with no catch here
            // the exception reaches the catch in ConfirmGridView_OnOk.
            DateTime ngay_ky = (DateTime)dtable.Rows[0]["ngay_ks_ky"];

            if (!string.IsNullOrEmpty(drowCmd["store_proc"].ToString().Trim()))
            {
                // For example, store_proc "p1;;p2" gives "Exec p1 '<yyyyMMdd>';Exec p2
                // '<yyyyMMdd>';". Empty entries are skipped, and every call gets ngay_ks_ky. All
                // calls go to the server as one batch.
                string[] storeProduceList = drowCmd["store_proc"].ToString().Split(';');
                string sqlString = "";
                for (int i = 0; i < storeProduceList.Length; i++)
                {
                    if (!string.IsNullOrEmpty(storeProduceList[i]))
                        sqlString = sqlString + "Exec " + storeProduceList[i] + " '" + string.Format("{0:yyyyMMdd}", ngay_ky) + "';";
                }
                sql = new SqlCommand(sqlString);
                Sql.ExcuteNonQuery(sql);
            }
        }
    }
}
