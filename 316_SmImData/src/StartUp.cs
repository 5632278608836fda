/*
 * Acts as the entry point: it loads a command record by menu id, shows the location dialog, then
 * shows `MainWin` modally and exits the process. Static fields hold shared state: `MainWindow` for
 * `MainWin`'s dispatcher helpers, `Procedure` and `Para` from the command record, and `logFile`
 * for errors. `CalSd11` uses `Para` to look up a second command and runs its listed procedures
 * with the closing date taken from dmstt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Resources;
using System.Data;
using DalnoLio;
using static DalnoLio.Sys;
using System.Data.SqlClient;
using System.Windows.Shell;

namespace SmImData
{
    public class StartUp:StartupBase
    {
        public static string M_Copy = "D:\\Copy";
        public static string Ws_Id { get; set; }
        /// <summary>
        /// Read from `Option.Val` on the first access and cached; if the option yields null, it is
        /// read again on each access.
        /// </summary>
        public static string M_LOAI_COPY_DM
        {
            get
            {
                if (StartUp._loai_copy_dm == null)
                {
                    SysItem o = Option.Val;
                    o = o["M_LOAI_COPY_DM"];
                    StartUp._loai_copy_dm = o.Str;
                }
                return StartUp._loai_copy_dm;
            }
        }
        
        /// <summary>
        /// A fresh GUID makes the folder name unique for each process.
        /// </summary>
        public static string TempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public static MainWin MainWindow = null;
        private static string _loai_copy_dm = null;
        public static DataRow drCommandInfo;
        public static string Procedure;
        public static string Para;
        public static string logFile;

        public static CopyInfo Info { get; set; }

        public override void Run()
        {
            StartupBase.Namespace = "SmImData";
            Show(StartupBase.Menu_Id);
        }

        private void Show(string id)
        {
            // Deleting the log at startup means it holds only this run's errors.
            logFile = Path.GetTempPath() + "\\SmImData.log";
            if (File.Exists(logFile)) File.Delete(logFile);
            
            StartupBase.SysObj.SynchroFile(".;.;.;.;".Split(';'), "7z.dll;7z.exe;7-zip.dll;rar.exe".Split(';'));

            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(id);

            // Without a command record, `Show` returns before any window is created.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            Procedure = drCommandInfo["store_proc"].ToString();
            Para = drCommandInfo["parameter"].ToString();

            MainWin frmMainWin = new MainWin();
            MainWindow = frmMainWin;

            SmImDataLoc frmLoc = new SmImDataLoc();
            // `M_LAN` equal to "V" selects the bar column, any other value selects bar2; both
            // windows get the same title.
            frmLoc.Title = frmMainWin.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            frmLoc.SelectedPath = "";
            // `MainWin` opens only if the dialog returns true, and the process exits either way.
            if (frmLoc.ShowDialog().GetValueOrDefault())
                frmMainWin.ShowDialog();
            Environment.Exit(0);
        }
        public static void CalSd11()
        {
            DataRow dr = LorlaNor.SysFunc.GetCommandInfo(Para);
            if (dr == null) return;

            SqlCommand com = new SqlCommand(" Select stt_rec,ngay_dn,ngay_ky1,ngay_ks_ky from dmstt");
            DataTable tblDmStt = Sql.ExcuteReader(com).Tables[0];
            // The closing date is read from the first row of dmstt.
            DateTime ngayKs = (DateTime)tblDmStt.Rows[0]["ngay_ks_ky"];
            if (!string.IsNullOrEmpty(dr["store_proc"].ToString().Trim()))
            {
                // Example: "sp_a;sp_b" becomes "Exec sp_a @ngay_ks;Exec sp_b @ngay_ks;", one batch
                // sharing a single parameter. Names that are blank or do not match the pattern are
                // skipped.
                string[] spName = dr["store_proc"].ToString().Split(';');
                string sql = "";
                for(int i =0;i<spName.Length;i++)
                {
                    if (!String.IsNullOrEmpty(spName[i]) && Regex.IsMatch(spName[i].Trim(), @"^[\w\.\[\]]+$"))
                        sql += String.Format("Exec {0} @ngay_ks;", spName[i].Trim());
                }
                com = new SqlCommand(sql);
                // The yyyyMMdd format always produces 8 characters, which matches the VarChar(8)
                // size.
                com.Parameters.Add("@ngay_ks", SqlDbType.VarChar, 8).Value = string.Format("{0:yyyyMMdd}", ngayKs);
                try
                {
                    Sql.ExcuteNonQuery(com);
                }
                catch (Exception ex)
                {
                    // Failures are appended to the run log instead of propagating to the caller.
                    File.AppendAllText (logFile, String.Format("Error on CallSd11: {0}", ex.Message));
                }
            }
        }
    }
}
