/*
 * Copies records from an exported archive into the SQL Server database in two stages. Copy runs
 * LoadExists for each selected group: a stored procedure lists the tables and returns the keys
 * already on the server, and these are matched against the extracted XML files to record
 * duplicates and queue one DataInfo per table. UploadData then sends each queued table through
 * WriteToServer, which bulk-loads a temp table and, inside one server transaction, deletes
 * matching rows before inserting. ShowDuplicateData lists the recorded duplicates in a browse
 * dialog. The steps share static state (Info, dataManagers, existData, TempPath and the
 * checkingValue progress counter), so Extract must fill TempPath and Copy must set Info before the
 * other steps read them.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Data.SqlClient;
using LorlaNor;
using JalroTra;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using LorlaNor.SM.FormBrowse;

namespace SmCopyVao
{
    class Exec
    {
        /// <summary>
        /// Tables prepared by LoadExists, in the order they were read; UploadData uploads them in
        /// this order and ShowDuplicateData gathers their duplicate lists.
        /// </summary>
        static List<DataInfo> dataManagers = new List<DataInfo>();
        /// <summary>
        /// Stays null until ShowDuplicateData fills it from dataManagers; once built it is reused
        /// as is and becomes the grid's data source.
        /// </summary>
        public static List<DataTrung> existData = null;
        /// <summary>
        /// A unique folder under the system temp path, chosen once per process; Extract unpacks
        /// into it and LoadExists reads and rewrites the XML files found there.
        /// </summary>
        public static string TempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public static string AppPath
        {
            get { return StartupBase.SysObj.M_StartUp_Path; }
        }

        private const int RF_PROCESSWAITING = 41253;
        private const int RF_PROCESSWAITINGSHOW = 41254;
        private const int RF_PROCESSMESSAGE = 41251;
        /// <summary>
        /// Win32 SendMessage, declared for posting messages to a window handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(
           IntPtr hWnd,      // handle to destination window
           [MarshalAs(UnmanagedType.U4)] int Msg,          // message
           IntPtr wParam,    // first message parameter
           IntPtr lParam     // second message parameter
        );

        /// <summary>
        /// Unpacks the archive with the 7Z.exe found in the application folder and blocks until it
        /// exits. A missing input file makes it return without doing anything.
        /// </summary>
        public static void Extract(string inFile)
        {
            if (!File.Exists(inFile))
                return;
            if (!Directory.Exists(TempPath))
                Directory.CreateDirectory(TempPath);
            System.Diagnostics.Debug.WriteLine(TempPath);
            // x extracts with paths, -y answers yes to every prompt so existing files are
            // overwritten, -r recurses, and -o sets the output folder. The quotes keep paths that
            // contain spaces intact, e.g. x "C:\in\a b.zip" -y -r -o"<TempPath>".
            string s = string.Format("x \"{0}\" -y -r -o\"{1}\"", inFile, TempPath);
            System.Diagnostics.Debug.WriteLine(AppPath + "7Z.exe " + s);
            var p = Process.Start(AppPath + "7Z.exe", s);
            p.WaitForExit();
        }

        /// <summary>
        /// Set by Copy; LoadExists copies Info.Path into every DataInfo, so Copy has to run before
        /// any LoadExists call.
        /// </summary>
        public static CopyInfo Info { get; set; }
        public static LorlaNor.FrmWaiting waitChecking = new LorlaNor.FrmWaiting((double)600);
        public static LorlaNor.FrmWaiting waitUploading = new LorlaNor.FrmWaiting((double)100);
        /// <summary>
        /// Progress counter for waitChecking. Each of the three copy groups adds 200: two
        /// LoadExists calls of 100 each, or a flat 200 when the group is skipped. That makes 600,
        /// the value waitChecking is built with; UploadData then adds its own max.
        /// </summary>
        public static double checkingValue = 0;
        /// <summary>
        /// Only prepares data: it loads the server keys and records duplicates for the groups
        /// chosen in info, in the order catalogue, opening balances, transactions. Nothing is
        /// written to the database here.
        /// </summary>
        public static void Copy(CopyInfo info)
        {
            Info = info;
            File.AppendAllText(StartUp.logFile, "\r\n == == == Begin copy path: " + info.Path);
            // Info has already been replaced and the begin line logged, so even an empty path
            // leaves those effects.
            if (string.IsNullOrEmpty(info.Path))
                return;
            File.AppendAllText(StartUp.logFile, "\r\nBegin copy ");            

            File.AppendAllText(StartUp.logFile, "\r\nCoping ... ");

            if (info.IsCopyDM)
                CopyDanhmuc(info.Ngay_ct1, info.Ngay_ct2, info.Ma_Dvcs);
            else
                checkingValue += 200;
            if (info.IsCopyDK)
                CopySoDu(info.Ngay_ct1, info.Ma_Dvcs);
            else
                checkingValue += 200;
            if (info.IsCopyDL)
                CopyDulieu(info.Ngay_ct1, info.Ngay_ct2, info.Ma_Dvcs, info.Ws_id);
            else
                checkingValue += 200;
            File.AppendAllText(StartUp.logFile, "\r\nEnd checking");
            
            File.AppendAllText(StartUp.logFile, "\r\n ** ** ** End copy path: " + info.Path);
        }

        /// <summary>
        /// Read from the system options on first use and then cached. In WriteToServer, "1" deletes
        /// server catalogue rows that match uploaded rows on the key columns. In LoadExists, "2"
        /// drops incoming catalogue rows that already exist, and any other value drops the matching
        /// key row instead.
        /// </summary>
        private static string M_LOAI_COPY_DM
        {
            get
            {
                if (_loai_copy_dm == null)
                    _loai_copy_dm = StartupBase.SysObj.GetOption("M_LOAI_COPY_DM").ToString().Trim();
                return _loai_copy_dm;
            }
        }
        static private string _loai_copy_dm = null;

        #region GetConnectionString
        /// <summary>
        /// Adds a long connect timeout unless the string already mentions one (any case). For
        /// example, "Server=s;Database=d" becomes "Server=s;Database=d;Connect Timeout=6000", while
        /// a string containing "Connection Timeout=30" is kept. Any exception is logged and an
        /// empty string is returned.
        /// </summary>
        public static string GetConnectionString()
        {
            string connectionString = "";
            DataSet data = new DataSet();

            try
            {
                connectionString = StartupBase.SysObj.M_ConnectString;
                if (!connectionString.ToUpper().Contains("TIMEOUT"))
                    connectionString += ";Connect Timeout=6000";


            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);

                File.AppendAllText(StartUp.logFile, string.Format("Error on GetConnectionString: {0}", ex.Message));

                return "";

            }

            return connectionString;

        }
        #endregion
        
        static LorlaNor.SM.FormBrowse.FormBrowse brw;
        /// <summary>
        /// Shows the duplicate list using existData as already built, so ShowDuplicateData (or
        /// other code that sets existData) must have run first. Does nothing when the list is
        /// empty.
        /// </summary>
        public static void ShowDup()
        {
            // "V" selects the vbrowse1 layout; any other language selects ebrowse1.
            string xml = StartUp.drCommandInfo["vbrowse1"].ToString();
            if (StartupBase.M_LAN != "V")
                xml = StartUp.drCommandInfo["ebrowse1"].ToString();
            if (existData.Count > 0)
            {                
                File.AppendAllText(StartUp.logFile, "\r\nShow duplicate");
                // The dialog opens on an empty two-column view whose column names match the
                // DataTrung properties; RefeshDataSource swaps in the real rows once the form is
                // live.
                System.Data.DataTable tbl = new DataTable();
                tbl.Columns.Add("tablename");
                tbl.Columns.Add("value");
                brw = new FormBrowse(StartupBase.SysObj, tbl.DefaultView, xml);
                // Activation, key presses and mouse moves all route to RefeshDataSource, so the
                // swap happens on the first of these events.
                brw.frmBrw.Activated += new EventHandler(frmBrw_Activated);
                
                brw.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                brw.frmBrw.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(frmBrw_PreviewMouseMove);

                brw.frmBrw.Title = "Danh sach du lieu trung";
                if (StartupBase.M_LAN != "V")
                    brw.frmBrw.Title = "Duplicate data list";
                brw.frmBrw.LanguageID = "SmCopyVao_1";
                brw.ShowDialog();
                File.AppendAllText(StartUp.logFile, "\r\nEnd show duplicate");
            }
        }

        static void frmBrw_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RefeshDataSource();
        }

        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            RefeshDataSource();
        }

        static void frmBrw_Activated(object sender, EventArgs e)
        {
            RefeshDataSource();
        }

        /// <summary>
        /// Acts only while the grid still holds the initial DataView. It queues the swap to
        /// existData on the form's dispatcher at background priority, and after that the source is
        /// a list, so later events do nothing.
        /// </summary>
        static void RefeshDataSource()
        {
            if (brw.DataGrid.DataSource is DataView)
                brw.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                {
                    brw.DataGrid.DataSource = existData;
                }), DispatcherPriority.Background);
        }

        #region GetData
        /// <summary>
        /// Uploads the tables one by one and moves the bar after each, from the starting counter to
        /// counter plus max. For example, with a start of 600, max 100 and 4 tables the bar goes
        /// 625, 650, 675, 700. With no tables only the counter is advanced.
        /// </summary>
        public static void UploadData(double max)
        {
            int total = dataManagers.Count;
            double currentCheckingValue = checkingValue;
            int i = 0;
            while (i < total)
            {
                DataInfo info = dataManagers[i];
                // WriteToServer logs its own errors, so one failed table does not stop the rest.
                WriteToServer(info);
                i++;
                waitChecking.Set((currentCheckingValue + i * max / total));
            }
            checkingValue += max;
        }

        /// <summary>
        /// Uses its own connection per table. The temp table #Name lives only in that connection's
        /// session and is dropped when the connection closes in finally. data holds the rows to
        /// copy and exist holds the keys LoadExists found already on the server.
        /// </summary>
        static void WriteToServer(DataInfo info)
        {
            SqlConnection connection = new SqlConnection(GetConnectionString());
            try
            {
                connection.Open();

                DataTable data = new DataTable();
                data.ReadXml(info.CopyFile);

                DataTable exist = new DataTable();
                exist.ReadXml(info.ExistFile);
                
                string command = "";
                string columns = "";

                foreach (DataColumn column in data.Columns)
                {
                    if (string.IsNullOrEmpty(columns.Trim()))
                    {
                        columns += QuoteName(column.ColumnName);
                    }
                    else
                    {
                        columns += "," + QuoteName(column.ColumnName);
                    }
                }

                // Copies the destination's column types through an empty SELECT INTO. For Name
                // ct00 with columns a, b this gives "Select [a],[b] Into #ct00 From ct00 Where
                // 1=0".
                command = string.Format("Select {0} Into #{1} From {2} Where 1=0",
                   columns, info.Name, info.Name);
                // If Name is bracketed, "#[ct00]" would be an invalid name, so it is rewritten to
                // "[#ct00]"; the same rewrite is repeated wherever the temp name is built.
                command = command.Replace("#[", "[#");


                SqlCommand con = new SqlCommand(command, connection);
                try
                {
                    con.CommandTimeout = 3000;
                    con.ExecuteNonQuery();
                }
                finally { if (con != null) ((IDisposable)con).Dispose(); }
                

                //Upload file
                
                SqlBulkCopy bulkCopy = new SqlBulkCopy(connection);
                
                try
                {
                    string dest = string.Format("#{0}", info.Name);
                    dest = dest.Replace("#[", "[#");
                    bulkCopy.DestinationTableName = dest;
                    // Column mapping is by position; the temp table's columns are in the same
                    // order as data because both come from data.Columns.
                    bulkCopy.WriteToServer(data);
                }
                finally { if (bulkCopy != null) ((IDisposable)bulkCopy).Dispose(); }

                // The transaction is opened with plain SQL on this connection, so later commands
                // on the same connection run inside it without a SqlTransaction object.
                // UploadTable's catch rolls it back, and the @@TRANCOUNT guard then makes the
                // commit a no-op.
                using (SqlCommand tran = new SqlCommand("BEGIN TRAN", connection))
                    tran.ExecuteNonQuery();
                

                // Non-catalogue tables always remove server rows that match on the key columns
                // before inserting. Catalogue tables do this only under option "1", still using
                // exist's columns as the key.
                if (exist != null && exist.Rows.Count > 0)
                {
                    if (info.Type != "DM")
                        DeleteByKey(connection, info.Name, exist, exist.Columns);
                }
                
                if (info.Type == "DM" && M_LOAI_COPY_DM == "1")
                    DeleteByKey(connection, info.Name, data, exist.Columns);


                // An empty data table skips the insert, but any deletes above are still committed.
                if (data != null && data.Rows.Count > 0)
                    UploadTable(connection, info.Name, data);
                using (SqlCommand tran = new SqlCommand("IF @@TRANCOUNT > 0 COMMIT TRAN", connection))
                    tran.ExecuteNonQuery();

                data = null;
                exist = null;

                // The key file is deleted on a separate thread, so a failure there never reaches
                // this method's catch. The copied data file is left in TempPath.
                Thread thd = new Thread(new ParameterizedThreadStart(x =>
                {
                    File.Delete((string)x);
                }));
                thd.Start(info.ExistFile);
                
            }
            catch (Exception ex)
            {

                File.AppendAllText(StartUp.logFile, string.Format("Error on WriteToServer: {0}", ex.Message));
            
            }
            finally
            {
                // Closing also drops the session temp table.
                if (connection.State == ConnectionState.Open || connection.State == ConnectionState.Broken)
                    connection.Close();
            }

        }

        #region UploadTable
        /// <summary>
        /// Inserts every temp-table column except the target's identity columns, which the server
        /// generates. For example, with columns id (identity), ma, ten on ct00 this gives "Insert
        /// Into ct00([ma],[ten]) Select [ma],[ten] From #ct00". Any failure is logged along with
        /// the command text, and the open transaction is rolled back.
        /// </summary>
        static void UploadTable(SqlConnection connection, string tableName, DataTable dataCopy)
        {
            string cols = "";
            string command = "";
            try
            {
                SqlCommand identityCommand = new SqlCommand("SELECT c.Name FROM sys.identity_columns c JOIN sys.Objects o ON c.object_id = o.object_id WHERE o.Name = @tableName");
                identityCommand.Parameters.Add("@tableName", SqlDbType.NVarChar).Value = tableName;
                // The identity list is read through StartupBase.SysObj, not through the connection
                // passed in.
                DataSet dataKeys = StartupBase.SysObj.ExcuteReader(identityCommand);
                // Making the first column the key lets Rows.Find look up a column name directly.
                if (dataKeys != null && dataKeys.Tables.Count > 0 && dataKeys.Tables[0].Rows.Count > 0)
                    dataKeys.Tables[0].PrimaryKey = new DataColumn[] { dataKeys.Tables[0].Columns[0] };
                foreach (DataColumn column in dataCopy.Columns)
                {
                    if (dataKeys != null && dataKeys.Tables.Count > 0 && dataKeys.Tables[0].Rows.Count > 0 && dataKeys.Tables[0].Rows.Find(column.ColumnName) != null)
                    {

                    }
                    else
                        if (string.IsNullOrEmpty(cols.Trim()))
                            cols += QuoteName(column.ColumnName);
                        else
                            cols = cols + "," + QuoteName(column.ColumnName);
                }
                command = string.Format("Insert Into {0}({1}) Select {1} From #{0}", tableName, cols);
                command = command.Replace("#[", "[#");
                SqlCommand cmd = new SqlCommand(command, connection);
                try
                {
                    cmd.CommandTimeout = 9000000;
                    cmd.ExecuteNonQuery();
                }
                finally { if (cmd != null) ((IDisposable)cmd).Dispose(); }

                #region update Ph92
                // Runs the procedure once per uploaded id_hd in a single batch, inside the same
                // transaction. For ids A1 and O'B it sends EXEC dbo.POImexInv_UpdateDocFile N'A1';
                // and N'O''B'; on separate lines, with quotes doubled.
                if (tableName.Equals("ph92ex", StringComparison.OrdinalIgnoreCase))
                {
                    var dt = (from d in dataCopy.Rows.Cast<DataRow>() select d["id_hd"].ToString()).ToArray();
                    if(dt.Length>0)
                    {
                        string c2 = String.Join("\n", (from d in dt select string.Format("EXEC dbo.POImexInv_UpdateDocFile N'{0}';", d.Replace("'", "''"))).ToArray());
                        cmd = new SqlCommand(c2,connection);
                        cmd.CommandTimeout = 9000000;
                        cmd.ExecuteNonQuery();
                    }
                }
                #endregion
                
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                File.AppendAllText(StartUp.logFile, string.Format("Error on Upload Table {0}: {1}", tableName, ex.Message));
                File.AppendAllText(StartUp.logFile, string.Format("Error on Upload Table {0}: {1}", tableName, command));
                using (SqlCommand rollback = new SqlCommand("IF @@TRANCOUNT > 0 ROLLBACK TRAN", connection))
                    rollback.ExecuteNonQuery();
            }
        }

        #endregion

        /// <summary>
        /// Brackets a name and doubles any closing bracket, e.g. a]b becomes [a]]b].
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        #region DeleteByKey
        /// <summary>
        /// Removes server rows that equal a temp-table row on every column in columns. The rows of
        /// data are never read; it only has to be non-null. Errors are logged and not rethrown, so
        /// the caller goes on to insert even if the delete failed.
        /// </summary>
        static void DeleteByKey(SqlConnection connection, string tableName, DataTable data, DataColumnCollection columns)
        {
            if (data == null || tableName == "")
                return;
            
            if (tableName.Trim().ToUpper().Equals("PH71"))
            {
                System.Diagnostics.Debug.Write("debug");
            }
            try
            {
                string condition = "";
                
                string command = "";
                
                foreach (DataColumn column in columns)
                {
                    // The AND is added before every column except the first, e.g. " ct00.[ma_ct] =
                    // #ct00.[ma_ct]  and  ...".
                    if ((("") + (condition)).Trim() != "")
                        condition = condition + " and ";
                    var v = QuoteName(column.ColumnName);

                    // so_ct is also treated as matching when both sides are NULL, which plain
                    // equality would not match.
                    if (column.ColumnName.Equals("so_ct"))
                        condition = condition + string.Format(" (({0}.{1} IS NULL AND #{0}.{1} IS NULL) OR  {0}.{1} = #{0}.{1})  ", tableName, v);
                    else 
                        condition = condition + string.Format(" {0}.{1} = #{0}.{1} ", tableName, v);
                }

                if (tableName.Trim().ToUpper().Equals("CT00"))
                {
                    command = string.Format("SELECT * FROM #{0} WHERE ma_ct IN ('PK3');SELECT #{0}.*  From {0} Inner Join #{0} on {1}", tableName, condition);
                    command = command.Replace("#[", "[#");
                    SqlCommand cmd = new SqlCommand(command, connection);
                    var sqlString = StartupBase.SysObj.SqlString(cmd);
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds);
                }

                command = string.Format("Delete {0} From {0} Inner Join #{0} on {1}", tableName, condition);
                command = command.Replace("#[", "[#");
 
                SqlCommand com = new SqlCommand(command, connection);
                try
                {
                    com.CommandTimeout = 3000;
                    com.ExecuteNonQuery();
                }
                finally { if (com != null) ((IDisposable)com).Dispose(); }
                
            }
            catch (Exception ex)
            {
                File.AppendAllText(StartUp.logFile, "\r\nError DeleteByKey() => " + tableName + " => " + ex.Message.ToString());
            }
        }

        #endregion
        /// <summary>
        /// Builds existData once from every prepared table's duplicate list, then shows it the same
        /// way as ShowDup. Later calls reuse the cached list even if dataManagers has grown since.
        /// </summary>
        public static void ShowDuplicateData()
        {
            string xml = StartUp.drCommandInfo["vbrowse1"].ToString();
            if (StartupBase.M_LAN != "V")
                xml = StartUp.drCommandInfo["ebrowse1"].ToString();
            if (existData == null)
            {
                existData = new List<DataTrung>();
                foreach (DataInfo info in dataManagers)
                    if (info.DataTrung != null && info.DataTrung.Count > 0)
                        existData.AddRange(info.DataTrung);                
            }
            if (existData.Count > 0)
            {
                File.AppendAllText(StartUp.logFile, "\r\nShow duplicate");
                System.Data.DataTable tbl = new DataTable();
                tbl.Columns.Add("tablename");
                tbl.Columns.Add("value");
                brw = new FormBrowse(StartupBase.SysObj, tbl.DefaultView, xml);
                brw.frmBrw.Activated += new EventHandler(frmBrw_Activated);

                brw.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                brw.frmBrw.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(frmBrw_PreviewMouseMove);

                brw.frmBrw.Title = "Danh sach du lieu trung";
                if (StartupBase.M_LAN != "V")
                    brw.frmBrw.Title = "Duplicate data list";
                brw.frmBrw.LanguageID = "SmCopyVao_1";
                brw.ShowDialog();
                File.AppendAllText(StartUp.logFile, "\r\nEnd show duplicate");
            }
        }
        #region Copy Danhmuc
        /// <summary>
        /// Catalogue copy runs the DM then HB passes over the chosen date range.
        /// </summary>
        static void CopyDanhmuc(DateTime ngay_ct1, DateTime ngay_ct2, string ma_dvcs)
        {
            File.AppendAllText(StartUp.logFile, "\r\nCoping Danh muc ... ");
            LoadExists("DM", ngay_ct1, ngay_ct2, ma_dvcs,"");
            LoadExists("HB", ngay_ct1, ngay_ct2, ma_dvcs,"");
        }
        #endregion

        #region Copy So Du
        /// <summary>
        /// Opening balances pass from ngay_ct1 up to the current time; the user's end date is not
        /// used.
        /// </summary>
        static void CopySoDu(DateTime ngay_ct1, string ma_dvcs)
        {
            File.AppendAllText(StartUp.logFile, "\r\nCoping so du ... ");

            LoadExists("SD", ngay_ct1, DateTime.Now, ma_dvcs, "");
            LoadExists("LK", ngay_ct1, DateTime.Now, ma_dvcs, "");
        }


        #endregion

        #region Copy Du Lieu
        /// <summary>
        /// Transaction data is the only group that passes the workstation id to the procedure.
        /// </summary>
        static void CopyDulieu(DateTime ngay_ct1, DateTime ngay_ct2, string ma_dvcs, string ws_id)
        {
            File.AppendAllText(StartUp.logFile, "\r\nCoping du lieu ... ");
            
            LoadExists("VC", ngay_ct1, ngay_ct2, ma_dvcs, ws_id);
            LoadExists("BC", ngay_ct1, ngay_ct2, ma_dvcs, ws_id);
        }

        #endregion

        #region LoadExists
        /// <summary>
        /// The procedure's first result set lists the master tables. Column 1 is the name, column 2
        /// is a comma list of detail tables, xml_file is the file in TempPath, and xml_file_ct
        /// holds the detail names in the same order as column 2. After that, each master is
        /// followed by its own key set and then one key set per detail table, so the reads below
        /// must stay in exactly that order.
        /// </summary>
        static void LoadExists(string type, DateTime ngay_ct1, DateTime ngay_ct2, string ma_dvcs, string ws_id)
        {

            SqlCommand cmd = new SqlCommand(StartUp.Procedure);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = type.ToUpper();
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = ngay_ct1;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = ngay_ct2;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
            cmd.Parameters.Add("@Ws_id", SqlDbType.VarChar).Value = ws_id;

            TableReader r = new TableReader(cmd);
            DataTable info = r.Read();
            DataRowCollection Rows = info.Rows;
            double total =0;
            double currentCheckingValue = checkingValue;
            // The counter takes its full 100 at once; the bar is set relative to the starting
            // value so it ends at start + 100 however the loop exits.
            checkingValue += 100;
            waitChecking.Set(currentCheckingValue + 100);
            string path = "";
            string name = "";
            int start = 0;
            int index = 0;

            for (int i = 0; i < Rows.Count; i++)
            {
                name = Rows[i][1].ToString().Trim();
                string tablenames = Rows[i][2].ToString().Trim();
                string tablenames_last = Rows[i]["xml_file_ct"].ToString().Trim();
                path = System.IO.Path.Combine(Exec.TempPath, Rows[i]["xml_file"].ToString().Trim() + ".xml");
                File.AppendAllText(StartUp.logFile, string.Format("\r\nLoading {0} ... ", name));

                DataTable tmp = new DataTable();
                // The key set is read before any check so the reader stays in step with the result
                // order.
                DataTable header = r.ReadNext();

                index++;
                // A missing result set or master file ends the whole pass early, leaving any
                // remaining tables unqueued.
                if (header == null)
                {
                    waitChecking.Set(currentCheckingValue + 100);
                    return;
                }
                if (!File.Exists(path))
                {
                    System.Diagnostics.Debug.WriteLine(path, "File is not found");
                    waitChecking.Set(currentCheckingValue + 100);
                    return;
                }
                try
                {
                    File.AppendAllText(StartUp.logFile, string.Format("\r\nNow is {0}", DateTime.Now));
                    tmp.ReadXml(path);
                    File.AppendAllText(StartUp.logFile, string.Format("\r\nChecking ...\r\nNow is {0}", DateTime.Now));
                    List<DataTrung> dataTrung = new List<DataTrung>();
                    if (tmp.Rows.Count > 0)
                    {
                        if (header.Rows.Count > 0)
                        {

                            string contra = "";
                            foreach (DataColumn column in header.Columns)
                            {
                                if (contra == "")
                                    contra = column.ColumnName;
                                else
                                    contra = contra + "," + column.ColumnName;
                            }

                            // The view is sorted on the key columns in header's column order, so
                            // r1.ItemArray lines up with the sort keys for FindRows. If tmp lacks
                            // a key column, the exception sends this table to the catch and it is
                            // not queued.
                            tmp.DefaultView.Sort = contra;
                            DataRowView[] findRows = null;
                            int j = 0;
                            while (j < header.Rows.Count)
                            {
                                DataRow r1 = header.Rows[j];
                                findRows = tmp.DefaultView.FindRows(r1.ItemArray); 
                                if (findRows != null && findRows.Length > 0)
                                {
                                    // Each key row that already exists becomes one duplicate
                                    // entry, e.g. key (PN, 001) gives value "PN;001".
                                    dataTrung.Add(new DataTrung() { tablename = name, value = QueryUtl.Concat(r1) });
                                    if (type == "DM")
                                    {
                                        // Under option "2" the incoming catalogue rows are removed
                                        // from the file. Otherwise the key row leaves header, and
                                        // j is not advanced, so the loop moves on only if Delete
                                        // takes the row out of header.Rows.
                                        if(M_LOAI_COPY_DM=="2")
                                        {
                                            for (int k = 0; k < findRows.Length; k++)
                                                findRows[k].Delete();
                                            j++;
                                        }
                                            
                                        else
                                            r1.Delete();
                                    }
                                    else
                                        j++;
                                }
                                else
                                    j++;
                            }
                        }
                        File.AppendAllText(StartUp.logFile, string.Format("\r\nEnd Checking ...\r\nNow is {0}", DateTime.Now));
                    }

                    // Accepting the changes makes deleted rows disappear before both tables are
                    // saved.
                    tmp.AcceptChanges();
                    header.AcceptChanges();

                    // The master file is rewritten in place, with its schema, so WriteToServer
                    // reads back the filtered rows with their types.
                    tmp.WriteXml(path, System.Data.XmlWriteMode.WriteSchema);

                    string pathEx = Path.GetTempFileName();

                    // The key table is named after the destination table so its XML reloads under
                    // that name.
                    header.TableName = name;

                    header.WriteXml(pathEx, System.Data.XmlWriteMode.WriteSchema);

                    File.AppendAllText(StartUp.logFile, pathEx);

                    dataManagers.Add(new DataInfo() { Path = Info.Path, Type = type, Name = name, CopyFile = path, ExistFile = pathEx, DataTrung = dataTrung });                                        

                    tmp = null;
                    header = null;

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(name, "Error");
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                    File.AppendAllText(StartUp.logFile, string.Format("Error on Load Exist data: {0}", ex.Message));
                }
                if (tablenames.Length == 0)
                {
                    // Integer division: with 3 master rows the bar moves by 33, 66, then 100.
                    total = index * 100 / Rows.Count;
                    waitChecking.Set(currentCheckingValue + total);
                }
                else
                {
                    string[] tables = tablenames.Split(",".ToCharArray());
                    string[] tables_last = tablenames_last.Split(",".ToCharArray());

                    // Detail names are paired by position: tables supplies the name shown for
                    // duplicates, tables_last supplies the file and destination table. Detail
                    // files are not filtered or rewritten.
                    for (int j = 0; j < tables.Length; j++)
                    {
                        string ctName = tables[j];
                        name = tables_last[j].Trim();
                        path = System.IO.Path.Combine(Exec.TempPath, name + ".xml");
                        tmp = new DataTable();


                        File.AppendAllText(StartUp.logFile, string.Format("\r\nLoading {0} ... ", name));

                        try
                        {
                            // The key set is read before the file, so a missing file still
                            // consumes its result set and the next detail stays aligned.
                            header = r.ReadNext();
                            start++;
                            tmp.ReadXml(path);
                            if (header == null)
                            {
                                waitChecking.Set(currentCheckingValue + 100);
                                return;
                            }

                            List<DataTrung> dataTrung = new List<DataTrung>();

                            if (tmp.Rows.Count > 0)
                            {
                                if (header.Rows.Count > 0)
                                {

                                    string contra = "";
                                    foreach (DataColumn column in header.Columns)
                                    {
                                        if (contra == "")
                                            contra = column.ColumnName;
                                        else
                                            contra = contra + "," + column.ColumnName;
                                    }

                                    tmp.DefaultView.Sort = contra;
                                    foreach (DataRow r1 in header.Rows)
                                    {

                                        DataRowView[] findRows = tmp.DefaultView.FindRows(r1.ItemArray);
                                        if (findRows != null && findRows.Length > 0)
                                            dataTrung.Add(new DataTrung() { tablename = ctName.Trim(), value = QueryUtl.Concat(r1) });
                                    }
                                }
                            }

                            string pathEx = Path.GetTempFileName();

                            header.TableName = name;

                            header.WriteXml(pathEx, System.Data.XmlWriteMode.WriteSchema);

                            File.AppendAllText(StartUp.logFile, pathEx);

                            dataManagers.Add(new DataInfo() { Path = Info.Path, Type = type, Name = name, CopyFile = path, ExistFile = pathEx, DataTrung = dataTrung });

                            tmp = null;
                            header = null;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine(ctName, "Error");
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                            SmErrorLib.ErrorLog.CatchMessage(ex);
                            File.AppendAllText(StartUp.logFile, string.Format("Error on Load exist detail data: {0}", ex.Message));
                        }
                    }
                    total = index * 100 / Rows.Count;
                    waitChecking.Set(currentCheckingValue + total);
                }
            }
            waitChecking.Set(currentCheckingValue + 100);
            r.Close();

        }
        #endregion
        #endregion

    }

    static class QueryUtl
    {
        /// <summary>
        /// Compares every column of v2, by name, against v1 as trimmed text. A column missing from
        /// v1, or any other exception, counts as not equal.
        /// </summary>
        public static bool IsEquals(DataRow v1, DataRow v2)
        {
            int i = v2.Table.Columns.Count;
            for (int ci = 0; ci < i; ci++)
            {
                try
                {
                    if (v1[v2.Table.Columns[ci].ColumnName].ToString().Trim() != v2[ci].ToString().Trim())
                        return false;
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Compares only the comma-separated columns in key, which are used exactly as split with
        /// no trimming. A missing column gives false.
        /// </summary>
        public static bool IsEquals(DataRow v1, DataRow v2, string key)
        {
            string[] keys = key.Split(',');
            int i = v2.Table.Columns.Count;
            string s;
            foreach (string c in keys)
            {
                s = c;
                try
                {
                    if (v1[s].ToString().Trim() != v2[s].ToString().Trim())
                        return false;
                }
                catch (Exception ex)
                {
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Ghep cac column trong DataRow thanh chuoi string phan cach cac nhau bing dau ';'
        /// </summary>
        /// <returns></returns>
        public static string Concat(DataRow d)
        {
            // Dates that are not null are written as dd/MM/yyyy and nulls become empty text. With
            // no columns the result is empty, and a single empty column also gives "".
            int i = d.Table.Columns.Count;
            string result = "";

            for (int ci = 0; ci < i; ci++)
                if(d.Table.Columns[ci].DataType==typeof(DateTime) && !(d[ci] is DBNull))
                    result += ";" +((DateTime)d[ci]).ToString("dd/MM/yyyy");
                else
                    result += ";" + d[ci].ToString();
            if (result.Length > 1) return result.Substring(1);
            return "";
        }
    }

    /// <summary>
    /// One prepared table: CopyFile holds the rows to upload, ExistFile the temp file of server
    /// keys, Name the destination table, Type the procedure group, and DataTrung its duplicates.
    /// </summary>
    class DataInfo
    {
        public string Path;
        public string Type;
        public string Name;
        public string CopyFile;
        public string ExistFile;
        public List<DataTrung> DataTrung;
    }
    /// <summary>
    /// One row of the duplicate grid. The lower-case property names match the columns of the empty
    /// browse view, and the setters raise PropertyChanged only when the value actually changes.
    /// </summary>
    public class DataTrung : INotifyPropertyChanged
    {
        private string _tblName;
        public string tablename 
        {
            get {
                return _tblName; }
            set 
            {
                if (_tblName == value)
                    return;
                _tblName = value;
                OnProperyChanged("tablename");
            }
        }
        private string _val;
        public string value
        {
            get { return _val; }
            set
            {
                if (_val == value)
                    return;
                _val = value;
                OnProperyChanged("value");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnProperyChanged(string name)
        {
            if (PropertyChanged == null)
                return;
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
