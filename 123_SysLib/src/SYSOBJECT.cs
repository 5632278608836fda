/*
 * Holds per-session application state for a WPF client and runs SQL Server commands through a
 * small pool of reused connections. nQConnection must be assigned first, because it sizes the
 * QConnection and QConnectStatus arrays; in QConnectStatus, 1 marks a slot in use and 0 marks it
 * free. The reader and non-query methods copy the caller's command, claim a free slot under
 * lock(this), create that slot's connection on first use, release the slot when done and report
 * errors in message boxes. The SQL log switch, SetState and Reload reach MainForm by posting
 * setter objects to its dispatcher at idle priority.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace SysLib
{
    public partial class SysObject : MarshalByRefObject, IDisposable
    {
        private bool disposed = false;
        public string DEFAULT_CONNECTION_STRING;

        public Window MainForm;
        /// <summary>
        /// Set up in the constructor as vi-VN, with ',' as the group separator and '.' as the
        /// decimal separator.
        /// </summary>
        public CultureInfo SysCultureInfo;
        public DataTable CommandInfo;
        public DataTable UserInfo;
        public DataTable UserPro;
        public DataTable TemplateOptions;
        public DataTable DmdmInfo;
        public DataTable DmctInfo;
        public DataTable DmPostInfo;
        public DataTable FreeCodeInfo;
        public DataTable DatabaseFieldLength;
        public DataTable RegInfo;
        public DataTable DmfileInfo;
        public DataTable VersionInfo;
        public DataTable Userlogs;
        /// <summary>
        /// Each slot starts null and gets its connection the first time a command is run on it;
        /// QConnectStatus at the same index says whether the slot is busy.
        /// </summary>
        public SqlConnection[] QConnection;
        public int[] QConnectStatus;
        private uint connectionCount;
        /// <summary>
        /// Static, so turning logging on or off through any instance applies to every instance,
        /// while the SqlLog text is kept per instance.
        /// </summary>
        private static bool sqlLogEnabled;
        public string UnitCode = "";
        public List<int> SysClient = new List<int>();
        public DataTable DmdvcsInfo = null;
        public IntPtr HandleWaiting = IntPtr.Zero;
        public IntPtr MainWindowHandle = IntPtr.Zero;
        public string Fast_Registry_Key = "Software\\Dramevia\\TOOL\\FastSearch";

        private Dictionary<string, object> optionValues = new Dictionary<string, object>();
        private Dictionary<string, object> sessionFlags = new Dictionary<string, object>();
        private Dictionary<string, object> sessionCache = new Dictionary<string, object>();
        public SqlConnection SysConn = null;
        public int M_Fast_Loader = 0;
        public string M_ProcessName = "";
        public string M_StartUp_Path = "";
        public int nTimeOutExecute = 60;
        /// <summary>
        /// A bit field: bit 0 is returned by GetLicState and bit 1 by GetHddv.
        /// </summary>
        private int licenseState = 0;
        public string SqlLog = "";
        /// <summary>
        /// Starts at 176, and the static constructor raises it to 177 before any instance exists.
        /// </summary>
        private static int rotationSeed = 176;
        private string cachedDbName = "";

        static SysObject()
        {
            sqlLogEnabled = false;
            rotationSeed++;
        }

        public SysObject()
        {
            SysCultureInfo = new CultureInfo("vi-VN", true);
            SysCultureInfo.NumberFormat.NumberGroupSeparator = ",";
            SysCultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            // The path is cut just after the backslash that starts "\bin\", so "C:\App\bin\Debug\"
            // becomes "C:\App\". If "\bin\" is absent, IndexOf gives -1, the length becomes 0 and
            // the path ends up empty.
            M_StartUp_Path = System.AppContext.BaseDirectory;
            M_StartUp_Path = M_StartUp_Path.Substring(0, M_StartUp_Path
            .IndexOf(@"\bin\") + 1);
        }

        /// <summary>
        /// Read each time a slot's connection is created, so a changed DEFAULT_CONNECTION_STRING
        /// affects only slots whose connection has not been built yet.
        /// </summary>
        public string M_ConnectString => DEFAULT_CONNECTION_STRING;

        public SysObject InitSysObject()
        {
            // Returns a separate new instance rather than this one; only the static fields, such
            // as the SQL log flag, are shared with it.
            return new SysObject();
        }

        public uint nQConnection
        {
            get
            {
                return connectionCount;
            }

            set
            {
                // Connections in the old array are closed and any close errors are ignored before
                // the arrays are replaced.
                if (QConnection != null)
                {
                    foreach (var s in QConnection)
                    {
                        try
                        {
                            if (s.State == ConnectionState.Open)
                                s.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // The new arrays start with every connection null and every status 0, so assigning
                // even the current count resets the whole pool.
                connectionCount = value;
                QConnection = new SqlConnection[connectionCount];
                QConnectStatus = new int[connectionCount];
                for (int i = 0; i < connectionCount; i++)
                    QConnectStatus[i] = 0;
            }
        }

        public bool GetHddv()
        {
            // For example, a state of 3 gives true here and 1 from GetLicState, while a state of 2
            // gives true here and 0 from GetLicState.
            return (licenseState & 0x2) == 2;
        }

        public int GetLicState()
        {
            return licenseState & 0x1;
        }

        public void SetLicState(int state)
        {
            licenseState = state;
        }

        public bool isEnableSqlLog
        {
            get
            {
                return sqlLogEnabled;
            }
            set
            {
                sqlLogEnabled = value;
                // Turning logging on clears this instance's earlier log text; turning it off keeps
                // the text.
                if (value) SqlLog = "";
                if (MainForm != null)
                {
                    MainFormPropertySetter setter = new MainFormPropertySetter();
                    setter.Owner = this;
                    // The MainForm property is found by reflection, using a name read from the
                    // string table; if the form has no such property, nothing is posted.
                    setter.Property = MainForm.GetType().GetProperty(App.StringTable.ReadString(894));
                    Dispatcher ctrlDispathcher = MainForm.Dispatcher;
                    if (setter.Property != null)
                    {
                        // BeginInvoke queues the update and returns at once, so it runs on
                        // MainForm's UI thread only when that dispatcher becomes idle.
                        ctrlDispathcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(setter.ApplyMainForm));
                    }
                }
            }
        }

        /// <summary>
        /// Bundles the id and state into a context and passes it to the form property named by
        /// string 915 when the form's dispatcher is idle. Any exception raised while this is set up
        /// is swallowed.
        /// </summary>
        public void SetState(string id, int state)
        {
            PropertyContext context = new PropertyContext();
            context.Owner = this;
            context.Id = id;
            context.State = state;

            if (MainForm != null)
            {
                try
                {
                    MainFormStringSetter setter = new MainFormStringSetter();
                    setter.Context = context;
                    setter.Property = MainForm.GetType().GetProperty(App.StringTable.ReadString(915));
                    Dispatcher ctrlDispathcher = MainForm.Dispatcher;
                    if (setter.Property != null)
                    {
                        ctrlDispathcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(setter.ApplyMainFormValue));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Works like SetState, but it carries a string key in place of an int state and applies it
        /// through ApplyMainFormText.
        /// </summary>
        public void Reload(string id, string key)
        {
            StringPropertyContext context = new StringPropertyContext();
            context.Owner = this;
            context.Id = id;
            context.Key = key;

            if (MainForm != null)
            {
                try
                {
                    MainFormValueSetter setter = new MainFormValueSetter();
                    setter.Context = context;
                    setter.Property = MainForm.GetType().GetProperty(App.StringTable.ReadString(915));
                    Dispatcher ctrlDispathcher = MainForm.Dispatcher;
                    if (setter.Property != null)
                    {
                        DispatcherOperation op = ctrlDispathcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(setter.ApplyMainFormText));
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        #region IDispose

        public void Dispose()
        {
            // The disposed flag in Dispose(bool) ensures ReleaseResources runs no more than once,
            // however many times Dispose is called.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        public virtual void Dispose(bool disposing)
        {
            if (disposed) { return; }
            ReleaseResources();
            disposed = true;
        }

        private void ReleaseResources()
        {
            App.InstanceHolder088.Invoke(this);
        }

        public override object InitializeLifetimeService()
        {
            // In .NET Remoting a null lease keeps this MarshalByRefObject alive for as long as the
            // process runs, instead of letting it expire.
            return null;
        }

        #endregion


        /// <summary>
        /// Returns its subKey literal unchanged, the same text held in Fast_Registry_Key.
        /// </summary>
        private static string BuildFirstKey()
        {
            string subKey = "Software\\Dramevia\\TOOL\\FastSearch";
            string retval = "";

            while (string.IsNullOrEmpty(subKey))
            {
                for (int i = 0; i < 6; i++)
                {
                    retval += subKey[i + 2];
                }
            }
            return subKey;
        }
        private static int GetCycleFiveValue()
        {
            // With rotationSeed at 177 after static construction, this gives 177 % 5 + 1 = 3.
            return (rotationSeed % 5) + 1;
        }

        private static string BuildSecondKey()
        {
            string subKey = "TOOL\\Fast";
            string retval = "";

            while (string.IsNullOrEmpty(subKey))
            {
                for (int i = 0; i < 5; i++)
                {
                    retval += subKey[i + 2];
                }
            }
            return subKey;
        }
        private static int GetCycleThreeValue()
        {
            // With rotationSeed at 177, this gives 177 % 3 + 1 = 1.
            return (rotationSeed % 3) + 1;
        }
        /// <summary>
        /// Walks the slots from 0 and wraps to 0 after the last one, returning the first slot whose
        /// status is 0. It needs nQConnection to have been assigned. Because Monitor locks are
        /// reentrant, callers that already hold lock(this) can call it.
        /// </summary>
        public int AvailableConnectionNo()
        {
            int nn = 0;
            lock (this)
            {
                while (QConnectStatus[nn] != 0)
                {
                    if (nn >= nQConnection - 1)
                        nn = 0;
                    else
                        nn++;
                }
            }
            return nn;
        }

        public DataSet ExcuteReader(SqlCommand sqlcmd, string TableName)
        {
            return ReadDataSet(sqlcmd, TableName);
        }

        private DataSet ReadDataSet(SqlCommand sqlcmd, string TableName)
        {
            return ReadDataSetSilent(sqlcmd, TableName, false);
        }

        private DataSet ReadDataSetSilent(SqlCommand sqlcmd, string TableName, bool bSilent)
        {
            DataSet retval = new DataSet();
            // Set to XML so that the DataSet is serialized as XML when it is passed across
            // remoting boundaries.
            retval.RemotingFormat = SerializationFormat.Xml;
            int connectNo;
            lock (this)
            {
                connectNo = AvailableConnectionNo();
                // The slot is marked busy here, while the same lock is still held.
                QConnectStatus[connectNo] = 1;
            }
            try
            {
                // A new command is built so that the caller's command is not tied to a pooled
                // connection. Only the text, type, timeout and each parameter's name, SqlDbType
                // and value are copied, so parameter direction and size are not carried over.
                SqlCommand cmm = new SqlCommand();
                try
                {
                    SqlConnection sqlConnect = QConnection[connectNo];
                    if (sqlConnect == null) QConnection[connectNo] = sqlConnect = new SqlConnection(M_ConnectString);

                    cmm.CommandText = sqlcmd.CommandText;
                    cmm.CommandType = sqlcmd.CommandType;
                    cmm.CommandTimeout = nTimeOutExecute;
                    foreach (SqlParameter item in sqlcmd.Parameters)
                        cmm.Parameters.Add(item.ParameterName, item.SqlDbType).Value = item.Value;
                    if (this.isEnableSqlLog)
                        SqlLog += string.Format(App.StringTable.ReadString(982), (SqlLog == "") ? "" : "\r\n", this.CreationStringFormat(cmm));

                    cmm.Connection = sqlConnect;
                    SqlDataAdapter da = new SqlDataAdapter(cmm);
                    // Open the Connection to the Database for Reading and Writing.
                    if (cmm.Connection.State != ConnectionState.Open)
                        cmm.Connection.Open();
                    // The connection is left open after Fill so the slot can reuse it, unlike
                    // ExcuteNonQueryA, which closes it.
                    da.Fill(retval);

                    QConnectStatus[connectNo] = 0;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    QConnectStatus[connectNo] = 0;
                    if (!bSilent)
                        MessageBox.Show(ex.ToString(), SysEnv.ServiceName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // Names are applied to the result tables in order. For example, "Head;Lines" names
                // Tables[0] "Head" and Tables[1] "Lines". A name with no matching table throws,
                // and that error is caught for each name. Naming also runs after a caught SQL
                // error, when the DataSet may have no tables.
                if (!string.IsNullOrEmpty(TableName))
                {
                    string[] Table_names = TableName.Split(';');
                    for (int i = 0; i < Table_names.Count(); i++)
                    {
                        try
                        {
                            retval.Tables[i].TableName = Table_names[i];
                        }
                        catch (Exception ex)
                        {
                            if (!bSilent)
                            {
                                MessageBoxResult result = MessageBox.Show(ex.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors that are not SqlExceptions, such as a failure to open the connection,
                // land here, so the slot is still freed.
                QConnectStatus[connectNo] = 0;
                if (!bSilent)
                {
                    MessageBoxResult result = MessageBox.Show(string.Format(App.StringTable.ReadString(995), ex.ToString(), ex.StackTrace));
                }
            }

            // If an error occurs, the caller gets an empty or partly filled DataSet instead of an
            // exception.
            return retval;
        }

        public DataSet ExcuteReader(SqlCommand sqlcmd)
        {
            // An empty table list skips the naming step, so the tables keep the names Fill gives
            // them.
            return this.ExcuteReader(sqlcmd, "");
        }

        /// <summary>
        /// Returns the row count from ExecuteNonQuery, or 0 when an error was caught. Unlike the
        /// reader path, it has no silent mode and always shows errors.
        /// </summary>
        public int ExcuteNonQueryA(SqlCommand sqlcmd)
        {
            int cnt = 0;

            int connectNo;
            lock (this)
            {
                connectNo = AvailableConnectionNo();
                QConnectStatus[connectNo] = 1;
            }

            try
            {
                SqlCommand cmm = new SqlCommand();
                try
                {
                    cmm.CommandText = sqlcmd.CommandText;
                    cmm.CommandType = sqlcmd.CommandType;
                    cmm.CommandTimeout = nTimeOutExecute;
                    foreach (SqlParameter item in sqlcmd.Parameters)
                        cmm.Parameters.Add(item.ParameterName, item.SqlDbType).Value = item.Value;
                    if (this.isEnableSqlLog)
                        SqlLog += string.Format(App.StringTable.ReadString(982), (SqlLog == "") ? "" : "\r\n", this.CreationStringFormat(cmm));

                    SqlConnection sqlConnect = QConnection[connectNo];
                    if (sqlConnect == null) QConnection[connectNo] = sqlConnect = new SqlConnection(M_ConnectString);
                    cmm.Connection = sqlConnect;

                    if (cmm.Connection.State == ConnectionState.Closed)
                        cmm.Connection.Open();
                    cnt = cmm.ExecuteNonQuery();
                    // Closing here means the next command on this slot opens the connection again;
                    // the State check above handles that.
                    cmm.Connection.Close();
                    QConnectStatus[connectNo] = 0;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Closes the slot's connection after a SQL error so the next use starts from a
                    // closed connection.
                    QConnection[connectNo].Close();
                    QConnectStatus[connectNo] = 0;
                    MessageBoxResult result = MessageBox.Show(ex.ToString(), SysEnv.ServiceName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                QConnectStatus[connectNo] = 0;
                MessageBoxResult result = MessageBox.Show(ex.ToString());
            }

            return (cnt);
        }

        public int ExcuteNonQuery(SqlCommand sqlcmd)
        {
            // A plain pass-through, so both names behave the same.
            return ExcuteNonQueryA(sqlcmd);
        }
    }
}
