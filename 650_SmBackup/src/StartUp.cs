/*
 * Runs a backup command: it clears the temp log, asks the database procedure CanBackup whether the
 * connected user may back up, reads options and the dmbak table to pick the slot the next backup
 * uses, then shows the SmBackupLoc dialog with a proposed file name. The dmbak statement is built
 * before the dialog but executed only after the dialog returns true, so a cancelled dialog leaves
 * dmbak unchanged. Static fields keep option values read in Show. GetConnectionString, AppPath and
 * SaveAs are static helpers, and SaveAs writes the first column of the reader's first row to a
 * file.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Diagnostics;

using SmErrorLib;
using LorlaNor;
using JalroTra;

namespace SmBackup
{
    public class StartUp:StartupBase
    {
        /// <summary>
        /// Filled by Show from SysFunc.GetCommandInfo; Show stops silently when it is null or has
        /// no items.
        /// </summary>
        public static DataRow drCommandInfo = null;
        public static string Ma_nt0 = "VND";
        public static string Language = "V";
        public static string M_Backup;
        public static string logFile = Path.Combine(Path.GetTempPath(), "SmBackup.log");       // Log file
        static bool showCompleteMessage ;

        public static bool ShowCompleteMessage
        {
            get { return showCompleteMessage; }
            set { showCompleteMessage = value; }
        }

        /// <summary>
        /// Sets ShowCompleteMessage to true before any use of the class.
        /// </summary>
        static StartUp()
        {
            showCompleteMessage = true;
        }
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "SmBackup";
            Show(StartupBase.Menu_Id);
        }
        private void Show(string id)
        {
            try
            {
                // A failed delete is swallowed, so a locked log file does not stop the backup.
                if (File.Exists(logFile)) File.Delete(logFile);
            }
            catch (Exception) { }
            drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, id);
            SqlConnection cn = new SqlConnection(SysObj.M_ConnectString);
            // Each ';' segment starting with "USER ID" or "UID" (any case) gives the text after
            // its first '='; the last match wins, and the user is empty if none matches. For
            // example, "User ID= sa " gives "sa".
            string[] connParams = SysObj.M_ConnectString.Split(';');
            string user = "";
            foreach (string par in connParams)
            {
                if (par.ToUpper().StartsWith("USER ID") || par.ToUpper().StartsWith("UID")) user = par.Substring(par.IndexOf("=") + 1).Trim();
            }
            // The batch switches to master, runs CanBackup from the current database with the user
            // and the bracketed database name, then switches back; quotes in the user are doubled
            // so it stays one literal.
            string serverName = "USE Master; EXEC [" + cn.Database.Trim() + "].dbo.CanBackup '" + user.Replace("'", "''") + "', '[" + cn.Database.Trim() + "]'; USE [" + cn.Database.Trim() + "]";
            try
            {
                DataSet ds = SysObj.ExcuteReader(new SqlCommand(serverName));
                // Any returned table counts as a refusal, and a failing batch is refused the same
                // way in the catch.
                if (ds != null && ds.Tables.Count > 0)
                {
                    ExMessageBox.Show(20, SysObj, "Không có quyền lưu trữ số liệu, liên lạc với quản trị hệ thống!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }
            }
            catch
            {
                ExMessageBox.Show(25, SysObj, "Không có quyền lưu trữ số liệu, liên lạc với quản trị hệ thống!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }

            Ma_nt0 = (string)(SysObj.GetOption("M_MA_NT0"));
            Language = SysObj.GetOption("M_LAN").ToString();
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
            M_Backup = SysObj.GetOption("K_BACKUP").ToString().Trim();
            SqlCommand sql = new SqlCommand("SELECT MAX(ngay_bk) FROM dmbak");
            DataSet dt = SysObj.ExcuteReader(sql);
            // MAX without GROUP BY always returns one row, NULL when dmbak is empty; lastbk then
            // stays "".
            if (dt == null || dt.Tables.Count == 0) return;
            string lastbk = "";
            object sqlresult = dt.Tables[0].Rows[0][0];
            if (!(sqlresult is DBNull) && sqlresult != null) lastbk = ((DateTime)sqlresult).ToString("dd-MM-yyyy", System.Threading.Thread.CurrentThread.CurrentCulture);
            // Harmless default, left in place when M_Backup_Keep reads as NULL, so confirming the
            // dialog then changes nothing.
            string sqlbackup = "SELECT 1";  
            sql = new SqlCommand("SELECT MAX(ma_file) FROM dmbak");
            object ma_file = SysObj.ExcuteScalar(sql);
            // An empty dmbak makes MAX return NULL, so the first slot "01" is inserted.
            if (ma_file is DBNull)
            {
                ma_file = "01";
                sqlbackup = string.Format("INSERT INTO dmbak(ma_file, ngay_bk, time_bk) VALUES('{0}', '{1}', '{2}')",
                    ma_file, DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HH:mm:ss"));
                Debug.WriteLine(sqlbackup, "DbNull");
            }
            else
            {
                sql = new SqlCommand("SELECT value FROM options WHERE name = 'M_Backup_Keep'");
                object M_Backup_Keep = SysObj.ExcuteScalar(sql);

                if (!(M_Backup_Keep is DBNull))
                {
                    int checknumb, backupnumb;
                    if (!int.TryParse(ma_file.ToString().Trim(), out checknumb)) checknumb = 1;        // check file is null?
                    if (!int.TryParse(M_Backup_Keep.ToString().Trim(), out backupnumb)) backupnumb = 1; // backup is null?
                    Debug.WriteLine(string.Format("a={0}, b={1}", checknumb, backupnumb));
                    // checknumb is the highest slot and backupnumb the number to keep. When the
                    // highest has reached the limit, the slot after the most recently written one
                    // is reused, wrapping to "01". For example, with keep 3 and slots 01 to 03, a
                    // latest of 02 gives 03 and a latest of 03 gives 01.
                    if (checknumb >= backupnumb)                                                        // file is enough
                    {
                        sql = new SqlCommand("SELECT TOP 1 ma_file FROM dmbak ORDER BY ngay_bk DESC, time_bk DESC");
                        ma_file = SysObj.ExcuteScalar(sql);
                        if (ma_file is DBNull) ma_file = "01";
                        else
                        {
                            if (!int.TryParse(ma_file.ToString().Trim(), out checknumb)) checknumb = 1;
                            if (checknumb >= backupnumb) ma_file = "01";
                            else ma_file = (checknumb + 1).ToString().Trim().PadLeft(2, '0');
                        }
                        sqlbackup = string.Format("UPDATE dmbak SET ngay_bk='{1}', time_bk='{2}' WHERE ma_file = '{0}'",
                            ma_file, DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HH:mm:ss"));
                    }
                    else                                                                                // file is not enough
                    {
                        // Below the limit a new slot is added, e.g. highest 02 with keep 5 inserts
                        // "03".
                        ma_file = (checknumb + 1).ToString().Trim().PadLeft(2, '0');
                        sqlbackup = string.Format("INSERT INTO dmbak(ma_file, ngay_bk, time_bk) VALUES('{0}', '{1}', '{2}')",
                            ma_file, DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HH:mm:ss"));
                    }
                }
            }

            // The proposed path lies in the K_BACKUP folder and is product_code, then "11", then
            // the current time as yyyyMMddHHmm, with a .rar extension; the title comes from bar
            // when M_LAN is "V", otherwise from bar2.
            bool? showDialogFormResult = new SmBackupLoc
            {
                DisplayLanguage = Language,
                BindingSysObj = SysObj,
                Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString()),
                MessageText = lastbk,
                FileName = Path.Combine(M_Backup, string.Format("{0}{1}{2:yyyyMMddHHmm}.rar", SysObj.VersionInfo.Rows[0]["product_code"].ToString().Trim(), "11", DateTime.Now))
            }.ShowDialog();

            // Only a true result runs the prepared statement; false or null leaves dmbak as it
            // was.
            if (showDialogFormResult != null && showDialogFormResult == true)
            {
                sql = new SqlCommand(sqlbackup);
                SysObj.ExcuteNonQuery(sql);
            }
        }

        /// <summary>
        /// Get database connection string
        /// </summary>
        /// <returns>Connection String</returns>
        public static string GetConnectionString()
        {
            string connstr = "";
            DataSet ds = new DataSet();
            try
            {
                connstr = SysObj.M_ConnectString;
                // Adds a 6000-second connect timeout only when the string has no "TIMEOUT" text in
                // any case; on an exception the error is logged and "" is returned.
                if (!connstr.ToUpper().Contains("TIMEOUT")) connstr += ";Connect Timeout=6000";
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return "";
            }
            return connstr;
        }

        public static string AppPath
        {
            get
            {
                return SysObj.M_StartUp_Path;
            }
        }


        /// <summary>
        /// Creates the missing folder, then creates or overwrites the file and copies column 0 of
        /// the reader's next row into it; with no row the file is left empty.
        /// </summary>
        public static void SaveAs(SqlDataReader reader, string path)
        {
            string folder = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
            }
            System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Create);
            if (reader.Read())
            {
                SqlBytes barray = reader.GetSqlBytes(0);
                byte[] buffer = new byte[4096];
                long offset = 0;
                long howmuch;
                // Read returns the number of bytes copied and 0 at the end; for 10000 bytes it
                // returns 4096, 4096, 1808, then 0.
                while ((howmuch = barray.Read(offset, buffer, 0, buffer.Length)) > 0)
                {
                    offset += howmuch;
                    fs.Write(buffer, 0, (int)howmuch);
                }
            }
            fs.Close();
        }
    }
}
