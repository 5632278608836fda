// The SysObject members that the modules and shells call but that no piece of SysObject defined, and
// the private helpers the other pieces call. Written from their callers; each works on the object's own
// options, variables, tables and connection pool, as the members beside it do. The shells' other names
// of an existing member (530_Launcher, 663_App and 646_xStartup are decompiled copies with renamed
// members) are not repeated here: their callers call the existing member.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Threading;
using SmErrorLib;

namespace SysLib
{
    public partial class SysObject : MarshalByRefObject, IDisposable
    {
        #region Current unit (company)

        /// <summary>
        /// The code of the unit the session works in, as ChangeDmdvcs last set it ("" before that).
        /// </summary>
        public string M_ma_dvcs
        {
            get { return UnitCode; }
        }

        #endregion

        #region Options and system variables

        /// <summary>
        /// Forgets the system variables (both tables) that the shell loads per session, before it
        /// loads them again for the chosen database (InitializeSession(2)).
        /// </summary>
        public void ClearSysData()
        {
            sessionFlags.Clear();
            sessionCache.Clear();
        }

        /// <summary>
        /// Option["name"].Str is the option's text.
        /// </summary>
        public OptionIndex Option
        {
            get { return new OptionIndex(this); }
        }

        public sealed class OptionIndex : MarshalByRefObject
        {
            readonly SysObject owner;

            internal OptionIndex(SysObject owner)
            {
                this.owner = owner;
            }

            public OptionValue this[string name]
            {
                get { return new OptionValue(owner.GetOption(name)); }
            }
        }

        [Serializable]
        public sealed class OptionValue
        {
            readonly object value;

            public OptionValue(object value)
            {
                this.value = value;
            }

            public object Value
            {
                get { return value; }
            }

            /// <summary>
            /// The value as text; null and DBNull read as "".
            /// </summary>
            public string Str
            {
                get { return value.Str(); }
            }
        }

        /// <summary>
        /// A value the shell or a module sets for the modules (the upload key).
        /// </summary>
        public string M_enc_upload { get; set; }

        /// <summary>
        /// 2 when another copy of the shell was already running, else 0; set by the shell.
        /// </summary>
        public int RunMode { get; set; }

        #endregion

        #region Connection pool and SQL log

        /// <summary>
        /// Ends the session's use of the database: the shell's connection and every pooled one are
        /// closed (the pool opens them again on the next command).
        /// </summary>
        public void ExitSystem()
        {
            if (SysConn != null) SysConn.Close();
            if (QConnection != null)
                foreach (SqlConnection connection in QConnection)
                    if (connection != null) connection.Close();
        }

        #endregion

        #region Queries

        /// <summary>
        /// The first result of the query, or an empty table when it gave none.
        /// </summary>
        public DataTable GetDataTable(string sql)
        {
            DataSet ds = ExcuteReader(new SqlCommand(sql));
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        // These let an SqlException reach the caller, which handles it (LordeVik's ListFunc,
        // DataLoader and FrameBrowseProvider catch SqlException around them).
        public DataSet SelectDelegate(SqlCommand sqlcmd) { return FillOrThrow(sqlcmd, false); }
        public DataSet ReturnDataSet(SqlCommand sqlcmd) { return FillOrThrow(sqlcmd, false); }
        public DataSet GetSqlDataSet(SqlCommand sqlcmd) { return FillOrThrow(sqlcmd, false); }
        public DataSet ExecuteSqlProcedure(SqlCommand sqlcmd) { return FillOrThrow(sqlcmd, true); }
        public int ExecSqlCommand(SqlCommand sqlcmd) { return NonQueryOrThrow(sqlcmd); }
        public int ExecuteCommandSql(SqlCommand sqlcmd) { return NonQueryOrThrow(sqlcmd); }

        /// <summary>
        /// Runs the command on a free pooled connection and returns its results; the slot is freed
        /// whatever happens and any exception goes to the caller.
        /// </summary>
        private DataSet FillOrThrow(SqlCommand sqlcmd, bool storedProcedure)
        {
            int n = GetConnectIndex();
            QConnectStatus[n] = 1;
            try
            {
                SqlCommand cmm = CopyOnSlot(sqlcmd, n);
                if (storedProcedure) cmm.CommandType = CommandType.StoredProcedure;
                if (cmm.Connection.State != ConnectionState.Open) cmm.Connection.Open();
                DataSet ds = new DataSet();
                ds.RemotingFormat = SerializationFormat.Xml;
                new SqlDataAdapter(cmm).Fill(ds);
                return ds;
            }
            finally
            {
                QConnectStatus[n] = 0;
            }
        }

        /// <summary>
        /// Runs the command on a free pooled connection and returns the rows affected; the
        /// connection is closed and the slot freed whatever happens.
        /// </summary>
        private int NonQueryOrThrow(SqlCommand sqlcmd)
        {
            int n = GetConnectIndex();
            QConnectStatus[n] = 1;
            try
            {
                SqlCommand cmm = CopyOnSlot(sqlcmd, n);
                if (cmm.Connection.State == ConnectionState.Closed) cmm.Connection.Open();
                return cmm.ExecuteNonQuery();
            }
            finally
            {
                if (QConnection[n] != null) QConnection[n].Close();
                QConnectStatus[n] = 0;
            }
        }

        /// <summary>
        /// A copy of the caller's command (text, type, parameter names, types and values) bound to
        /// slot n's connection, logged when the SQL log is on.
        /// </summary>
        private SqlCommand CopyOnSlot(SqlCommand sqlcmd, int n)
        {
            SqlCommand cmm = new SqlCommand(sqlcmd.CommandText);
            cmm.CommandType = sqlcmd.CommandType;
            cmm.CommandTimeout = nTimeOutExecute;
            foreach (SqlParameter p in sqlcmd.Parameters)
                cmm.Parameters.Add(p.ParameterName, p.SqlDbType).Value = p.Value;
            if (isEnableSqlLog) SqlLog += (SqlLog == "" ? "" : "\r\n") + SqlString(cmm);
            if (QConnection[n] == null) QConnection[n] = new SqlConnection(M_ConnectString);
            cmm.Connection = QConnection[n];
            return cmm;
        }

        #endregion

        #region User-defined fields

        /// <summary>
        /// Saves a voucher's user-defined field values (the voucher window's StartUpTrans.DsUd,
        /// whose ten_bang column names the table): the rows of values with this stt_rec replace
        /// the voucher's rows in the table. Only the columns the table has are written. Returns
        /// the rows written.
        /// </summary>
        public int UpdateUserDefined(string table, string stt_rec, DataTable values)
        {
            if (string.IsNullOrEmpty(table) || table.Trim() == "" || values == null || !values.Columns.Contains("stt_rec")) return 0;
            string name = "[" + table.Trim().Replace("]", "]]") + "]";
            DataSet schema = ExcuteReader(new SqlCommand("SELECT TOP 0 * FROM " + name));
            if (schema == null || schema.Tables.Count == 0) return 0;
            List<string> columns = values.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                .Where(c => schema.Tables[0].Columns.Contains(c)).ToList();
            if (columns.Count == 0) return 0;
            string key = (stt_rec ?? "").Trim();

            SqlCommand cmd = new SqlCommand();
            StringBuilder sql = new StringBuilder("DELETE FROM " + name + " WHERE stt_rec = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = key;
            int count = 0;
            foreach (DataRow row in values.Rows)
            {
                if (row.RowState == DataRowState.Deleted || row["stt_rec"].ToString().Trim() != key) continue;
                sql.Append("\r\nINSERT INTO " + name + " (" + string.Join(", ", columns.Select(c => "[" + c.Replace("]", "]]") + "]")) + ") VALUES (");
                for (int j = 0; j < columns.Count; j++)
                {
                    string p = "@v" + count + "_" + j;
                    sql.Append(j == 0 ? p : ", " + p);
                    cmd.Parameters.AddWithValue(p, row[columns[j]]);
                }
                sql.Append(")");
                count++;
            }

            cmd.CommandText = sql.ToString();
            ExcuteNonQuery(cmd);
            return count;
        }

        #endregion

        #region User, commands and files

        /// <summary>
        /// The server folder of the installation: the server_path system variable the shell loads
        /// with the others at start-up (646_xStartup Startup.cs:660), "" when it is not set.
        /// </summary>
        public string GetServerPath()
        {
            return GetSysVar("server_path").Str().Trim();
        }

        /// <summary>
        /// The web address of the installation when its server path is one (http or https), else null.
        /// </summary>
        public Uri uri
        {
            get
            {
                Uri address;
                if (Uri.TryCreate(GetServerPath(), UriKind.Absolute, out address) && (address.Scheme == Uri.UriSchemeHttp || address.Scheme == Uri.UriSchemeHttps))
                    return address;
                return null;
            }
        }

        /// <summary>
        /// Shows the splash of a program over the main window for two seconds: its label and the
        /// version that the option versionKey holds ("" when there is none).
        /// </summary>
        public void ShowSplash(string name, string versionKey)
        {
            if (MainForm == null) return;
            MainForm.Dispatcher.BeginInvoke(new Action(delegate
            {
                Window splash = new Window
                {
                    Owner = MainForm, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false,
                    SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = new System.Windows.Controls.TextBlock { Margin = new Thickness(30, 20, 30, 20), Text = (name + " " + GetOption(versionKey).Str()).Trim() }
                };
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                timer.Tick += delegate { timer.Stop(); splash.Close(); };
                splash.Show();
                timer.Start();
            }));
        }

        /// <summary>
        /// Writes one entry (time, title, text) to the program's log file.
        /// </summary>
        public void WriteLog(string title, string text)
        {
            ErrorLog.AddMsg(text, title);
        }

        #endregion

        #region Helpers the other pieces call

        // The slot is picked and marked busy under one lock, so two threads never share it.
        private static int MGetIndexConnect(SysObject owner) { lock (owner) { int n = owner.AvailableConnectionNo(); owner.QConnectStatus[n] = 1; return n; } }
        private int GetConnectIndex() { return MGetIndexConnect(this); }
        private string GetConnectString() { return M_ConnectString; }
        private static bool bSqlLog(SysObject owner) { return owner.isEnableSqlLog; }
        private bool IsSQL { get { return isEnableSqlLog; } }
        private static string getSqlDebugMessage(SysObject owner, SqlCommand cmd) { return owner.SqlString(cmd); }
        private string CreationStringFormat(SqlCommand cmd) { return SqlString(cmd); }
        internal string ReplaceSqlCommand(SqlCommand cmd) { return SqlString(cmd); }
        private string GetSqlBulkCopyLog(DataTable table, SqlBulkCopy bulkCopy) { return SqlString(table, bulkCopy); }
        private static string xGetSqlError(SqlException e) { return SqlErrMsg.GetMessage(e); }

        private SqlCommand CreateSqlCommand(string sql) { return new SqlCommand(sql); }
        private DataSet ExecuteDataset(SqlCommand cmd) { return ExcuteReader(cmd); }
        private DataSet ExecSql(SqlCommand cmd) { return ExcuteReader(cmd); }
        private DataSet ExecSqlDataSet(SqlCommand cmd) { return ExcuteReader(cmd); }
        private object ExecFileScalar(SqlCommand cmd) { return ExcuteScalar(cmd); }
        internal DataSet Run(SqlCommand cmd) { return ExcuteReader(cmd); }
        internal int RC(SqlCommand cmd) { return ExcuteNonQuery(cmd); }

        /// <summary>
        /// A command whose text is a single name (such as "st_DataInfo") runs as that stored
        /// procedure, so its parameters reach it; any other text runs as written.
        /// </summary>
        private DataSet GetDataSet(SqlCommand cmd)
        {
            string text = cmd.CommandText.Trim();
            if (cmd.CommandType == CommandType.Text && text.Length > 0 && text.IndexOfAny(new char[] { ' ', '\t', '\r', '\n' }) < 0)
                cmd.CommandType = CommandType.StoredProcedure;
            return ExcuteReader(cmd);
        }

        /// <summary>
        /// Brings the file down from the server when the local copy does not match the hash.
        /// </summary>
        private void DownFile(string sPath, string sFileName, string HashCode)
        {
            SynchroFile(sPath, sFileName, HashCode);
        }

        /// <summary>
        /// The folder documents are viewed from (the M_docview option).
        /// </summary>
        private string viewPath = "";

        private void Set_ViewPath(string path)
        {
            viewPath = path;
        }

        #endregion
    }
}
