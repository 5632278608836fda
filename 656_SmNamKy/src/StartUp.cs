/*
 * Loads ngay_ky1 from the first row of dmstt and opens the period dialog modally, keeping the
 * table and menu command in static fields the dialog reads and writes. CalSd11, called by the
 * dialog after a save, looks up a second command by the stored parameter and runs each of its
 * listed stored procedures with the first row's ngay_ks_ky.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using System.Data.SqlClient;
using LordeVik;
using SmErrorLib;
using System.Security.Cryptography;

namespace SmNamKy
{
	internal class StartUp : StartupBase
	{
        /// <summary>
        /// The menu command's "parameter" value; CalSd11 uses it as the id of a second command.
        /// </summary>
        public static string Para;
        public static DataRow CommandInfo;
        public static string sqlTableName = "dmstt";
        public static string SqlTableKey = "stt_rec";
        public static string SqlNonUpdate = "stt_rec";
        public static string currentSqlTableKeyValue = "2320";
        public static string SqlTableObjectName = "stt_rec, ngay_ky1";
        public static string TableName = "dmstt";
        public static DateTime currTime;
        /// <summary>
        /// Shared with FrmKyMoSo, which edits row 0 only.
        /// </summary>
        public static DataTable dt;

        public override void Run()
        {
            Namespace = "SmNamKy";

            try
            {
                // Lay cac thong tin chuan bi
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // Without command info, a message is shown and the application shuts down unless
                // the current process is named ZalnoVel.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(615, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }
                Para = CommandInfo["parameter"].ToString();

                // Create cac cau lenh de nap du lieu
                SqlCommand cmd = new SqlCommand(" Select " + SqlTableObjectName + " from " + sqlTableName);
                DataSet ds = SysObj.ExcuteReader(cmd);
                dt = ds.Tables[0];

                // Create form, hien thi thong tin va hien thi form
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The form is shown only when at least one row exists, and only row 0's date
                    // is used.
                    currTime = Convert.ToDateTime(dt.Rows[0]["ngay_ky1"]);
                    FrmKyMoSo frmKyMoSo = new FrmKyMoSo();
                    // Uses the bar column when M_LAN is "V", otherwise bar2.
                    frmKyMoSo.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    frmKyMoSo.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CalSd11()
        {
            DataRow r = SysFunc.GetCommandInfo(SysObj, StartUp.Para);
            if (r == null) return;

            SqlCommand cmd = new SqlCommand(" Select stt_rec,ngay_dn,ngay_ky1,ngay_ks_ky from dmstt");
            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
            // The procedures receive the first row's ngay_ks_ky, not the ngay_ky1 just saved.
            DateTime ngay_ky2 = (DateTime)dt.Rows[0]["ngay_ks_ky"];

            if (!string.IsNullOrEmpty(r["store_proc"].ToString().Trim()))
            {
                // For store_proc "p1;;p2" this builds "Exec p1 'yyyyMMdd';Exec p2 'yyyyMMdd';"
                // with the date filled in, skipping empty entries; entries are not trimmed.
                string[] list = r["store_proc"].ToString().Split(';');
                string s = "";
                for (int i = 0; i < list.Length; i++)
                {
                    if (!string.IsNullOrEmpty(list[i]))
                    {
                        s += "Exec " + list[i] + " '" + string.Format("{0:yyyyMMdd}",ngay_ky2) + "';";
                    }
                }
                cmd = new SqlCommand(s);
                // All procedures run in one batch through a single command.
                SysObj.ExcuteNonQuery(cmd);
            }
        }
	}
}
