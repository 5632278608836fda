/*
 * Exports accounting data to XML files and packs them into one RAR archive. Copy(list) opens the
 * wait window and starts a worker thread with a fresh temporary "Out" folder. For each job,
 * Copy(info, pos) writes Info.xml and runs the stored procedure once per data type through
 * CopyOneByOne and ExecuteReader, which save each result set as its own XML file. The worker then
 * runs rar.exe over the folder, deletes it, and shuts the application down. The static TempPath,
 * Info and wait fields are shared state, so jobs must run one after another on the worker thread.
 */
using System;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.IO;
using SysLib;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace ElneRix
{
    class Exec
    {
        private const int RF_PROCESSMESSAGE = 41250 + 1;
        private const int RF_PROCESSWAITINGSHOW = 41250 + 4;
        private const int RF_PROCESSWAITING = 41250 + 3;
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);
        public static string AppPath
        {
            get { 
                return JalroTra.StartupBase.SysObj.M_StartUp_Path;
            }
        }
        public static string TempPath = Path.GetTempPath();
        /// <summary>
        /// Archives everything under TempPath into outFile with rar.exe taken from the application
        /// folder, recursing into sub-folders, and blocks until rar exits.
        /// </summary>
        private static void Compress(string outFile)
        {
            string path = System.IO.Path.GetDirectoryName(outFile);
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            string workingDir = Directory.GetCurrentDirectory();
            // rar is given the relative mask "*.*", so the current directory must be the export
            // folder while it runs; the previous directory is restored afterwards.
            Directory.SetCurrentDirectory(TempPath);
            string param = string.Format("a \"{0}\" -r \"{1}\"", outFile, "*.*");
            Process p = Process.Start(AppPath + "rar.exe", param);
            p.WaitForExit();
            Directory.SetCurrentDirectory(workingDir);
        }
        /// <summary>
        /// The job now being exported; CopyOneByOne reads its unit code from here.
        /// </summary>
        static CopyInfo Info = null;
        public static WaitWindow wait = null;
        /// <summary>
        /// Runs on the worker thread. pos is the progress offset for this job; each job reports
        /// three steps of 200 on top of it.
        /// </summary>
        public static void Copy(CopyInfo info, double pos)
        {
            Info = info;
            try
            {
                    // TempPath is extended in place, so the caller must reset it to the root "Out"
                    // folder before each call.
                    TempPath = Path.Combine(TempPath, info.Path);
                    if(!Directory.Exists(TempPath)) Directory.CreateDirectory(TempPath);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return;
            }
            StartUp.Ws_Id = GetWs_id();
            System.Diagnostics.Debug.WriteLine(TempPath);
            info.Save(TempPath);
            // With no sub-folder only Info.xml is written, straight into the root folder, and
            // nothing else is exported for this job.
            if (string.IsNullOrEmpty(info.Path)) return;
            // Window calls go through the dispatcher because this method runs off the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                wait.Activate();
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Each flag exports two data types: DM gives "Dm" and "HB", DK gives "SD" and "LK", DL
            // gives "VC" and "BC".
            if (info.IsCopyDM) CopyDanhmuc(info.Ngay_ct1, info.Ngay_ct2);
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
            {
                wait.Value = pos+200;
            }), System.Windows.Threading.DispatcherPriority.Background);
            if (info.IsCopyDK) CopySoDu(info.Ngay_ct1);
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
            {
                wait.Value = pos + 400;
            }), System.Windows.Threading.DispatcherPriority.Background);
            if (info.IsCopyDL) CopyDulieu(info.Ngay_ct1,info.Ngay_ct2);
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
            {
                wait.Value = pos + 600;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        /// <summary>
        /// Must be called on the UI thread, since it creates and shows the wait window. The first
        /// job's FileName names the archive for all jobs.
        /// </summary>
        public static void Copy(List<CopyInfo> list)
        {
            wait = new WaitWindow();
            wait.Show();
            // Each job advances 600 units. With 3 jobs Maximum is 1200, and the second job (pos
            // 600) posts 800, 1000 and 1200.
            wait.Maximum = (list.Count - 1) * 600;
            StartUp.Ws_Id = GetWs_id();
            Thread thread = new Thread(new ParameterizedThreadStart((x) =>
            {
                double pos = 0;
                // A GUID folder keeps each run's files apart from earlier runs and other
                // instances.
                string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                TempPath = temp = Path.Combine(temp, "Out");
                try
                {
                    if (!Directory.Exists(TempPath)) Directory.CreateDirectory(TempPath);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    return;
                }
                foreach (CopyInfo info in ((List<CopyInfo>)x))
                {
                    // Undo the sub-folder that the previous Copy(info, pos) appended.
                    TempPath = temp;
                    Exec.Copy(info, pos);
                    pos += 600;
                }
                TempPath = temp;
                Exec.Compress(((List<CopyInfo>)x)[0].FileName);
                try
                {
                    // Removes only the "Out" folder; the GUID parent stays. A failure is logged
                    // and the finish steps still run.
                    Directory.Delete(TempPath, true);
                }
                catch (Exception ex)
                {
                    File.AppendAllText(StartUp.logFile, string.Format("Error on Delete TempPath: {0}", ex.Message));
                }
                // Closing the wait window, the completion message and shutdown are posted to the
                // UI thread in one step.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    wait.Close();
                    JalroTra.ExMessageBox.Show(140, JalroTra.StartupBase.SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Application.Current.Shutdown();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }));
            thread.Start(list);
        }
        /// <summary>
        /// Reads the workstation id from the options table and falls back to "A" when there is no
        /// result or no row.
        /// </summary>
        public static string GetWs_id()
        {
            SqlCommand cmd = new SqlCommand("SELECT value as ws_id FROM options WHERE name = 'M_WS_ID_COPY'");
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return "A";
            return ds.Tables[0].Rows[0][0].ToString().Trim();
        }
        private static void CopyDanhmuc(DateTime? ngay_ct1, DateTime? ngay_ct2)
        {
            // Catalogue data ("Dm") is always taken with today's date for both bounds; only "HB"
            // uses the job's range.
            CopyOneByOne("Dm", DateTime.Now, DateTime.Now); CopyOneByOne("HB", ngay_ct1, ngay_ct2);
        }
        private static void CopySoDu(DateTime? ngay_ct1)
        {
            CopyOneByOne("SD", ngay_ct1, DateTime.Now);CopyOneByOne("LK", ngay_ct1, DateTime.Now);
        }
        private static void CopyDulieu(DateTime? ngay_ct1, DateTime? ngay_ct2)
        {
            CopyOneByOne("VC", ngay_ct1, ngay_ct2); CopyOneByOne("BC", ngay_ct1, ngay_ct2);
        }
        /// <summary>
        /// Runs the configured stored procedure for one data type. The first result set lists the
        /// tables to write; each following result set is one table's data.
        /// </summary>
        private static void CopyOneByOne(string type, DateTime? ngay_ct1, DateTime? ngay_ct2)
        {
            string outPath = TempPath;
            Directory.CreateDirectory(outPath);
            SqlCommand cmd = new SqlCommand(StartUp.Procedure);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = type.ToUpper();
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = ngay_ct1;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = ngay_ct2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Info.Ma_Dvcs;
            cmd.Parameters.Add("@Ws_id", SqlDbType.VarChar).Value = StartUp.Ws_Id;
            DataSet ds = ExecuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0) return;
            Debug.WriteLine(outPath);
            DataRowCollection rows = ds.Tables[0].Rows;
            string file = "";
            int i, j, k = 0;
            // Maps list rows to result sets: i counts rows already read and k counts sub-tables so
            // far, so a row's own table is Tables[i + k]. For example, row 0 with sub-tables "A,B"
            // goes to Tables[1], its subs to Tables[2] and Tables[3], and row 1 then goes to
            // Tables[4].
            for (int len = i = 0; i < rows.Count; )
            {
                string tableName = rows[i][1].ToString().Trim();
                string SubTables = rows[i][2].ToString().Trim();
                string subCopyData = rows[i]["xml_file_ct"].ToString().Trim();
                file = outPath + @"\" + rows[i]["xml_file"].ToString().Trim() + ".xml";
                i = i + 1;
                // Stops once the listed tables run past the result sets that are there.
                if ((j = i + k) >= ds.Tables.Count) return;
                Debug.WriteLine(string.Format("{0}: {1}", j, tableName));
                Save(ds.Tables[j], file, tableName);
                // A row with an empty sub-table list writes only its own table.
                if (!(0 != (len = SubTables.Length)))
                    continue;

                string[] subTables = SubTables.Split(",".ToCharArray());
                string[] subCopys = subCopyData.Split(",".ToCharArray());
                for (int m = 0; m < subTables.Length; m++)
                {
                    string subTable = subTables[m];
                    file = outPath + @"\" + subCopys[m].Trim() + ".xml";
                    // k grows before the index is taken, so the count carries over into every
                    // later row.
                    if ((j = i + (k = k + 1)) >= ds.Tables.Count) return;
                    Debug.WriteLine(string.Format("{0}: {1}", j, subTable.Trim()));
                    Save(ds.Tables[j], file, subTable.Trim());
                }
            }
        }
        /// <summary>
        /// Streams the procedure's output. The first result set is the table list: column 1 holds
        /// the table name, column 2 comma-separated sub-tables, and "xml_file" / "xml_file_ct" hold
        /// the matching file names. Each "name;file" pair goes into a list in order, and the j-th
        /// later result set is saved to TempPath\file.xml under list[j]'s name.
        /// </summary>
        public static DataSet ExecuteReader(SqlCommand cmd)
        {
            string connStr = GetConnectionString();
            SqlConnection conn = new SqlConnection(connStr);
            SqlDataReader reader = null;
            int j = 0;
            DataSet ds = new DataSet();
            cmd.Connection = conn;
            // The timeout is in seconds, so long exports are not cut off by the default.
            cmd.CommandTimeout = 900000;
            object[] row = null;
            int len, i;
            DataTable schema = null, table;
            DataRow dr;
            object value = null;
            string outPath = TempPath;
            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();
                schema = reader.GetSchemaTable();
                table = null;
                len = 0;
                table = new DataTable(string.Format("Table{0}", ds.Tables.Count));
                schema = reader.GetSchemaTable();
                if (schema == null) return null;
                foreach (DataRow schemaRow in schema.Rows)
                {
                    // The schema table's first column is the column name; the type comes from its
                    // "DataType" name.
                    table.Columns.Add(schemaRow[0].ToString(), Type.GetType(schemaRow["DataType"].ToString()));
                }
                len = table.Columns.Count;
                row = table.NewRow().ItemArray;
                List<string> list = new List<string>();
                while (reader.Read())
                {
                    for (i = 0; i < len; i++)
                    {
                        value = reader.GetValue(i);
                        row[i] = value;
                    }
                    dr = table.NewRow();
                    dr.ItemArray = row;
                    table.Rows.Add(dr);
                    string tableName = dr[1].ToString().Trim();
                    string SubTables = dr[2].ToString().Trim();
                    string subCopyData = dr["xml_file_ct"].ToString().Trim();
                    string xml_file = dr["xml_file"].ToString().Trim();
                    list.Add(string.Format("{0};{1}", tableName, xml_file));
                    if (SubTables != "")
                    {
                        string[] subTables = SubTables.Split(",".ToCharArray());
                        string[] subCopys = subCopyData.Split(",".ToCharArray());
                        // Sub-table names and file names are paired by position, so "xml_file_ct"
                        // must list at least as many entries as column 2.
                        for (int m = 0; m < subTables.Length; m++) list.Add(string.Format("{0};{1}", subTables[m].Trim(),subCopys[m].Trim()));
                    }
                }
                j = 0;
                while (reader.NextResult())
                {
                    // Forces a full collection between result sets to free the previous table
                    // before the next is loaded.
                    System.GC.Collect(); System.GC.WaitForFullGCComplete();
                    table = new DataTable(string.Format("Table{0}", j));
                    schema = reader.GetSchemaTable();
                    if (schema == null)
                        continue;
                    foreach (DataRow schemaRow in schema.Rows)
                    {
                        table.Columns.Add(schemaRow[0].ToString(), Type.GetType(schemaRow["DataType"].ToString()));
                    }
                    len = table.Columns.Count;
                    while (reader.Read())
                    {
                        dr = table.NewRow();
                        for (i = 0; i < len; i++) dr[i] = reader.GetValue(i);
                        table.Rows.Add(dr);
                    }
                    string[] item = list[j].Split(";".ToCharArray());
                    Save(table, outPath + @"\" + item[1] + ".xml", item[0]);
                    j++;
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                    {
                        wait.Value += j * 100 / list.Count * 100 / wait.Maximum;
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user and stops reading; the connection still closes
                // in finally.
                System.Windows.MessageBox.Show(ex.ToString());
            }
            finally
            {
                conn.Close();
            }
            return ds;
        }
        /// <summary>
        /// Writes a table with its schema. Errors go to the log instead of being thrown, so one
        /// failed file does not stop the rest.
        /// </summary>
        static void Save(DataTable data, string fileName, string tableName)
        {
            try
            {
                data.WriteXml(fileName, XmlWriteMode.WriteSchema);
            }
            catch (Exception ex)
            {
                File.AppendAllText(StartUp.logFile, string.Format("\r\nError on save data\r\n\tFileName: {0}\r\n\tMessage: {1}", fileName, ex.Message));
            }
        }
        /// <summary>
        /// Takes the shared connection string and, when it has no "TIMEOUT" setting in any letter
        /// case, appends ";Connect Timeout=6000". If that fails, the error is logged and "" is
        /// returned.
        /// </summary>
        public static string GetConnectionString()
        {
            string connStr = "";
            try
            {
                connStr = JalroTra.StartupBase.SysObj.M_ConnectString;
                if (!connStr.ToUpper().Contains("TIMEOUT"))
                    connStr += ";Connect Timeout=6000";
            }
            catch (Exception ex)
            {
                File.AppendAllText(StartUp.logFile, string.Format("Error on GetConnectionString: {0}", ex.Message));
                return "";
            }
            return connStr;
        }
    }
}
