/*
 * Runs SQL Server work for the application through static helpers: dataset reads, scalar and
 * non-query calls, bulk copies, and a delete-then-reinsert of detail rows inside one transaction.
 * Reads and bulk copies get their connections from the nested connection pool, which works from
 * the connection string on StartupBase.SysObj and clears itself whenever that string changes.
 * Scalar and non-query calls are passed to SysObj, which reports failures as text starting with
 * "Err:". Errors are shown in message boxes unless the caller asks to ignore them. Schema caches
 * column lists per table so later lookups skip the catalog query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using static JalroTra.Sys;


namespace JalroTra
{
    public sealed class Sql
    {
        #region class ConnectionHelper
        /// <summary>
        /// Hands out SqlConnection objects, marks them in use, and releases them. It also builds
        /// ready-to-run copies of caller commands with the effective timeout applied.
        /// </summary>
        class ConnHelper
        {
            /// <summary>
            /// Pairs one connection with an in-use flag. The static LastConnStr remembers the
            /// connection string seen by the last change check.
            /// </summary>
            class ConnectionItem
            {
                /// <summary>
                /// Starts empty, so the first check against a non-empty connection string counts as
                /// a change.
                /// </summary>
                static string LastConnStr = "";
                internal bool IsInUsed { get; set; }
                internal SqlConnection Connection { get; private set; }

                /// <summary>
                /// When StartupBase.SysObj is not set yet, Connection is left null.
                /// </summary>
                public ConnectionItem()
                {
                    if (StartupBase.SysObj == null)
                        return;
                    Connection = new SqlConnection(StartupBase.SysObj.M_ConnectString);
                }

                /// <summary>
                /// Reading this property has side effects. On a change it stores the new string and
                /// calls Sys.Reset before returning true, so a second read right after returns
                /// false. Read it once per acquisition.
                /// </summary>
                internal static bool IsConnectionStringChanged
                {
                    get
                    {
                        if (LastConnStr == StartupBase.SysObj.M_ConnectString)
                            return false;
                        else {
                            LastConnStr = StartupBase.SysObj.M_ConnectString;
                            Sys.Reset();
                            return true;
                        }
                    }
                }
            }
            /// <summary>
            /// Items tracked by the pool. Both FreeConnection overloads and the free-item lookup in
            /// GetAvailableConnection work only on this list.
            /// </summary>
            static List<ConnectionItem> list = new List<ConnectionItem>();
            /// <summary>
            /// Closes every tracked connection that is not in use and then forgets all items, in
            /// use or not. Close errors are swallowed so one bad connection does not stop the rest.
            /// </summary>
            public static void FreeConnection()
            {
                // Iterates over a snapshot array rather than the live list.
                foreach (ConnectionItem item in list.ToArray()) {
                    try {
                        if (!item.IsInUsed) {
                            if (item.Connection.State == ConnectionState.Open)
                                item.Connection.Close();
                        }
                    } catch (Exception) {

                    }
                }
                list.Clear();
            }
            /// <summary>
            /// Closes the given connection, then clears the in-use flag of the item that owns it. A
            /// connection the pool does not track is only closed.
            /// </summary>
            internal static void FreeConnection(SqlConnection conn)
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();
                var item = list.FirstOrDefault(x => x.Connection == conn);
                if (item == null)
                    return;
                else
                    item.IsInUsed = false;
            }

            /// <summary>
            /// Returns a closed connection marked in use. It reuses a free tracked item when there
            /// is one, otherwise it builds a new ConnectionItem. If the connection string changed
            /// since the last call, the pool is emptied first.
            /// </summary>
            internal static SqlConnection GetAvailableConnection()
            {
                if (ConnectionItem.IsConnectionStringChanged)
                    FreeConnection();

                var conn = list.FirstOrDefault(x => !x.IsInUsed);
                if (conn == null) {
                    conn = new ConnectionItem();
                }
                conn.IsInUsed = true;
                // Closes a reused connection that was left open, so callers always start from the
                // Closed state.
                if (conn.Connection.State == ConnectionState.Open)
                    conn.Connection.Close();
                return conn.Connection;
            }

            /// <summary>
            /// Same as GetAvailableConnection, but opens the connection before returning it.
            /// </summary>
            internal static SqlConnection GetConnection()
            {
                var conn = GetAvailableConnection();
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                return conn;
            }

            /// <summary>
            /// Effective timeout in seconds is the largest of three values: the command's own
            /// timeout, Var.M_SQL_CMD_TIMEOUT times 60 when that is positive, and
            /// SysObj.nTimeOutExecute. Example: command 30, M_SQL_CMD_TIMEOUT 2 (120 seconds),
            /// nTimeOutExecute 90 gives 120.
            /// </summary>
            private static int GetCmdTimeout(int timeout)
            {
                int svrTimeout = Var.M_SQL_CMD_TIMEOUT;
                if (svrTimeout > 0) {
                    svrTimeout = svrTimeout * 60;
                    if (svrTimeout > timeout)
                        timeout = svrTimeout;
                }
                if (StartupBase.SysObj.nTimeOutExecute > timeout)
                    timeout = StartupBase.SysObj.nTimeOutExecute;
                return timeout;
            }
            /// <summary>
            /// Builds a new command with the caller's text, type and parameters, bound to a freshly
            /// opened pooled connection. The caller's own command object is never executed or
            /// changed.
            /// </summary>
            internal static SqlCommand CopyCommand(SqlCommand cmd)
            {
                SqlCommand newCmd = new SqlCommand();
                newCmd.CommandText = cmd.CommandText;
                newCmd.CommandType = cmd.CommandType;
                newCmd.CommandTimeout = GetCmdTimeout(cmd.CommandTimeout);
                // Each parameter is copied by name, SqlDbType and value only. Size, direction and
                // precision are not carried over.
                foreach (SqlParameter param in cmd.Parameters)
                    newCmd.Parameters.Add(param.ParameterName.ToString(), param.SqlDbType).Value = param.Value;
                // When SQL logging is on, appends the rendered statement to SysObj.SqlLog, putting
                // a newline between entries after the first.
                if(StartupBase.SysObj.isEnableSqlLog)
                       StartupBase.SysObj.SqlLog = StartupBase.SysObj.SqlLog + string.Format("{0}{1}", StartupBase.SysObj.SqlLog != "" ? Environment.NewLine : "", StartupBase.SysObj.SqlString(newCmd));
                newCmd.Connection = GetConnection();
                return newCmd;
            }
        }
        #endregion

        public static DataSet ExcuteReader(string text)
        {
            return ExcuteReader(new SqlCommand(text));
        }
        public static DataSet ExcuteReader(SqlCommand cmd)
        {
            return ExcuteReader(cmd, false);
        }
        public static DataSet ExcuteReader(SqlCommand cmd, bool ignoreError)
        {
            return ExcuteReader(cmd, ignoreError, false);
        }
        /// <summary>
        /// Fills a DataSet from a copied command. On failure it returns whatever was filled, which
        /// may be no tables at all. When advtimeout is set, a timeout lets the user choose more
        /// minutes and retry.
        /// </summary>
        public static DataSet ExcuteReader(SqlCommand cmd, bool ignoreError, bool advtimeout)
        {
            DataSet result = new DataSet();
            SqlCommand cmdCopy = null;

            try {
                // CopyCommand can throw before the copy exists, so cmdCopy stays null. The catch
                // blocks and the release step check for that.
                cmdCopy = ConnHelper.CopyCommand(cmd);
                SqlDataAdapter da = new SqlDataAdapter(cmdCopy);
                da.Fill(result);

            } catch (SqlException ex) {
                if (ignoreError == false) {
                    if (advtimeout) {
                        // SqlException number -2 is the client timeout code. The message text
                        // check catches timeouts reported another way.
                        if (ex.Number == -2 || ex.Message.IndexOf("Timeout expired", StringComparison.OrdinalIgnoreCase) >= 0) {
                            int curTimeout = cmdCopy != null ? cmdCopy.CommandTimeout : cmd.CommandTimeout;
                            FrmTimeout frm = new FrmTimeout(curTimeout);
                            if (frm.ShowDialog() == true) {
                                int nminute = frm.Minute;
                                // Zero minutes from the dialog means give up: the empty or partial
                                // result is returned at once.
                                if (nminute == 0)
                                    return result;
                                else {
                                    // Raising the global minutes also raises the timeout
                                    // GetCmdTimeout gives every later command. Example: 0 plus 5
                                    // minutes gives 300 seconds on the retry if that exceeds the
                                    // other two values.
                                    Var.M_SQL_CMD_TIMEOUT = Var.M_SQL_CMD_TIMEOUT + nminute;
                                    try {
                                        if (cmdCopy != null && cmdCopy.Connection != null)
                                            ConnHelper.FreeConnection(cmdCopy.Connection);
                                        cmdCopy = null;
                                    } catch (Exception exa) {
                                        var s = exa;
                                    }
                                    // Retries with the caller's original command, which is copied
                                    // again and gets a new pooled connection. The connection of
                                    // the failed copy is released just above.
                                    return ExcuteReader(cmd, ignoreError, advtimeout);
                                }

                            }
                        } else {
                            MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    } else {
                        MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }

            } catch (Exception ex) {
                if (!ignoreError)
                    MessageBox.Show(string.Format("SQL-Ex1: {0}", ex.Message));

            }
            // Returns the copy's connection to the pool whether the fill worked or not. Errors
            // from closing are discarded.
            try {
                if (cmdCopy != null && cmdCopy.Connection != null)
                    ConnHelper.FreeConnection(cmdCopy.Connection);
            } catch (Exception exa) {
                var ss = exa;
            }
            return result;
        }

        public static object ExcuteScalar(string text)
        {
            return ExcuteScalar(new SqlCommand(text));
        }

        public static object ExcuteScalar(SqlCommand cmd)
        {
            return ExcuteScalar(cmd, false);
        }

        /// <summary>
        /// Empty command text returns null without a round trip. A reply starting with "Err:" is
        /// shown without that four-character prefix and becomes null, so null means either no value
        /// or a failure.
        /// </summary>
        public static object ExcuteScalar(SqlCommand cmd, bool ignoreError)
        {
            object result = null;

            if (string.IsNullOrEmpty(cmd.CommandText))
                return result;

            try {
                result = StartupBase.SysObj.ExcuteScalar(cmd);
                if (result == null)
                    return null;
                else {
                    string rs = result.ToString();
                    if (rs.StartsWith("Err:")) {
                        if (!ignoreError)
                            MessageBox.Show(rs.Substring(4), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return null;
                    }
                }
            } catch (Exception ex) {
                if (!ignoreError)
                    MessageBox.Show(string.Format("SQL-Ex: {0}", ex.Message), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
            return result;
        }

        public static int ExcuteNonQuery(string text)
        {
            return ExcuteNonQuery(new SqlCommand(text));
        }
        public static int ExcuteNonQuery(SqlCommand cmd)
        {
            return ExcuteNonQuery(cmd, false);
        }
        /// <summary>
        /// Result codes: -1 for empty command text or an empty reply, -2 for any reported or thrown
        /// error, otherwise the row count parsed from SysObj's reply.
        /// </summary>
        public static int ExcuteNonQuery(SqlCommand cmd, bool ignoreError)
        {
            int result = -1;

            if (string.IsNullOrEmpty(cmd.CommandText))
                return result;

            try {
                string rs = StartupBase.SysObj.ExcuteNonQueryErr(cmd);
                if (string.IsNullOrEmpty(rs))
                    return -1;
                if (rs.StartsWith("Err:")) {
                    if (!ignoreError)
                        MessageBox.Show(rs.Substring(4), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return -2;
                }
                // If the reply is not a number, TryParse sets result to 0.
                int.TryParse(rs, out result);
                return result;
            } catch (SqlException ex) {
                if (!ignoreError)
                    MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = -2;
            } catch (Exception ex) {
                if (!ignoreError)
                    MessageBox.Show(string.Format("SQL-Ex: {0}", ex.Message), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = -2;
            }
            return result;
        }

        /// <summary>
        /// Copies tbCopy into sqlTable in batches of 500 on a pooled connection. Returns 0 on
        /// success or -1 after showing the error. The connection is released in both cases.
        /// </summary>
        public static int ExcuteBulkCopy(string sqlTable, DataTable tbCopy, string strFieldMapping)
        {
            int lret = 0;
            SqlConnection conn = Sql.ConnHelper.GetConnection();
            SqlBulkCopy bulkCopy = new SqlBulkCopy(conn);
            try {
                bulkCopy.BatchSize = 500; // put some batch size. Useful for large datasets
                // Mapping format is "dest=source" pairs joined by ';'. Example: "a=b;c=d" sends
                // DataTable column b to table column a, and d to c. An entry without '=' throws
                // inside the try and is reported as a failure.
                string[] lstFieldMapping = strFieldMapping.Split(';'); ;
                bulkCopy.DestinationTableName = sqlTable; // this should be your table name in db here
                foreach (var fld in lstFieldMapping) {
                    string[] pairCol = fld.Split('=');
                    bulkCopy.ColumnMappings.Add(pairCol[1], pairCol[0]); //this mapps column1 from your dataset with column1 in db, col2 with col2 etc.
                }
                bulkCopy.WriteToServer(tbCopy); // this writes all the data to the server
            } catch (SqlException ex) {
                lret = -1;
                MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } catch (Exception ex) {
                lret = -1;
                MessageBox.Show(string.Format("Ex catch: {0}", ex.Message));
            }
            try {
                if (conn != null)
                    Sql.ConnHelper.FreeConnection(conn);
            } catch (Exception exa) {
                var st = exa;
            }
            return lret;
        }

        /// <summary>
        /// Same as the mapped copy, but the destination is the DataTable's TableName and columns
        /// map by position, since no mappings are added.
        /// </summary>
        public static int ExcuteBulkCopy(DataTable tbCopy)
        {
            int lret = 0;
            SqlConnection conn = Sql.ConnHelper.GetConnection();
            SqlBulkCopy v = new SqlBulkCopy(conn);
            try {

                v.BatchSize = 500;
                v.DestinationTableName = tbCopy.TableName;
                v.WriteToServer(tbCopy);

            } catch (SqlException ex) {
                lret = -1;
                MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);

            } catch (Exception ex) {
                lret = -1;
                MessageBox.Show(string.Format("Ex catch: {0}", ex.Message), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            try {
                v.Close();
                Sql.ConnHelper.FreeConnection(conn);
            } catch (Exception exa) {
                var st = exa;
            }
            return lret;
        }
        /// <summary>
        /// Same mapped copy with a very long timeout and no catch. Exceptions reach the caller
        /// after the finally block closes the copier and releases the connection, so 0 is returned
        /// only on success.
        /// </summary>
        public static int ExcuteBulkCopy2(string sqlTable, DataTable tbCopy, string strFieldMapping)
        {
            int lret = 0;
            SqlConnection conn = Sql.ConnHelper.GetConnection();
            SqlBulkCopy bulkCopy = new SqlBulkCopy(conn);
            try {

            bulkCopy.BatchSize = 500; // put some batch size. Useful for large datasets
            bulkCopy.BulkCopyTimeout = 9000000;
            string[] lstFieldMapping = strFieldMapping.Split(';'); ;
            bulkCopy.DestinationTableName = sqlTable; // this should be your table name in db here
            foreach (var fld in lstFieldMapping) {
                string[] pairCol = fld.Split('=');
                bulkCopy.ColumnMappings.Add(pairCol[1], pairCol[0]); //this mapps column1 from your dataset with column1 in db, col2 with col2 etc.
            }
            bulkCopy.WriteToServer(tbCopy); // this writes all the data to the server
            } finally {
                bulkCopy.Close();
                Sql.ConnHelper.FreeConnection(conn);
            }
            return lret;
        }


        /// <summary>
        /// Builds an identity mapping "x=x" for every column of sqlTable that tbCopy also has,
        /// taking the names from the Schema cache. If no column matches, the empty mapping makes
        /// the other overload fail and roll back.
        /// </summary>
        public static int UpdateCtTable(string sqlTable, DataTable tbCopy, string stt_rec)
        {
            Func<string, bool> km = delegate (string a) { return tbCopy.Columns.Contains(a); };
            var strFieldMapping = Sql.Schema.GetFieldList(sqlTable)
            .Where(km)
            .Select(b => string.Format("{0}={0}", b))
            .ToArray();
            var res = string.Join(";", strFieldMapping);
            return UpdateCtTable(sqlTable, tbCopy, stt_rec, res);
        }

        /// <summary>
        /// Replaces all rows of sqlTable whose stt_rec equals the given key. The delete and the
        /// bulk insert run in one transaction, so either both happen or neither does. Returns 0 on
        /// success or -1 after rollback and a message.
        /// </summary>
        public static int UpdateCtTable(string sqlTable, DataTable tbCopy, string stt_rec, string strFieldMapping)
        {
            int lret = 0;
            SqlTransaction tran = null;
            try {
                var conn = Sql.ConnHelper.GetConnection();
                // The delete command and the bulk copier are both bound to this transaction. On a
                // connection with an open transaction, SqlClient rejects commands that are not
                // enlisted in it.
                tran = conn.BeginTransaction("UpdateCtTransaction");
                SqlBulkCopy bulkCopy = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, tran);
                SqlCommand delCom = new SqlCommand(string.Format("delete {0} where stt_rec=@stt_rec", sqlTable), conn, tran);
                delCom.Parameters.Add("@stt_rec", SqlDbType.Char).Value = stt_rec;
                string[] lstFieldMapping = strFieldMapping.Split(';'); ;
                bulkCopy.BatchSize = 500; // put some batch size. Useful for large datasets
                bulkCopy.DestinationTableName = sqlTable; // this should be your table name in db here
                bulkCopy.BulkCopyTimeout = 9000000;
                foreach (var fld in lstFieldMapping) {
                    string[] pairCol = fld.Split('=');
                    // Unlike the other bulk copies, names are trimmed here, so "a = b" works.
                    bulkCopy.ColumnMappings.Add(pairCol[1].Trim(), pairCol[0].Trim()); //this mapps column1 from your dataset with column1 in db, col2 with col2 etc.
                }
                // The delete must run before the insert. Otherwise the new rows would be removed
                // too.
                delCom.ExecuteNonQuery();
                bulkCopy.WriteToServer(tbCopy); // this writes all the data to the server
                tran.Commit();
                conn.Close();
            } catch (SqlException ex) {
                // The transaction exists only after BeginTransaction succeeds. Failures while
                // getting the connection reach here with tran still null.
                if (tran != null)
                    tran.Rollback();
                lret = -1;
                MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return lret;
            } catch (Exception ex) {
                if (tran != null)
                    tran.Rollback();
                lret = -1;
                // This specific conversion message is reported through the SQL error text for
                // number 8115, so it reads like the server's own error.
                if (ex.Message == "The given value of type SqlDecimal from the data source cannot be converted to type decimal of the specified target column.")
                    MessageBox.Show(SysLib.SqlErrMsg.GetMessage(8115, string.Format("EX-EX: {0}", ex.Message)), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                    MessageBox.Show(string.Format("EX-EX: {0}", ex.Message), Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return lret;
            }
            return lret;
        }

        /// <summary>
        /// Reads column names from the SQL Server catalog and caches them for the life of the
        /// process.
        /// </summary>
        public sealed class Schema
        {
            /// <summary>
            /// Cache keyed by table name. The default comparer is case-sensitive, so differently
            /// cased names get separate entries.
            /// </summary>
            static Dictionary<string, string[]> dicfields = new Dictionary<string, string[]>();
            public static string[] GetFieldList(string tablename)
            {
                return GetTableFields(tablename);
            }
            /// <summary>
            /// A failed query yields a DataSet with no tables. That returns an empty array without
            /// caching, so the query is tried again next time. A query that succeeds but finds no
            /// user table caches an empty array.
            /// </summary>
            private static string[] GetTableFields(string tablename)
            {
                if (dicfields.Keys.Contains(tablename))
                    return dicfields[tablename];
                else {
                    string sql = "SELECT a.name as COLUMN_NAME FROM sys.columns a JOIN sys.objects b ON a.object_id = b.object_id AND b.type = 'U' WHERE b.name = @Tblname";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@Tblname", SqlDbType.NVarChar).Value = tablename;
                    DataSet dst = Sql.ExcuteReader(cmd);
                    if (dst.Tables.Count == 0)
                        return new string[0];

                    // Names are sorted ordinally by the default string comparer, not in column
                    // order.
                    var arrStr = dst.Tables[0].Rows.Cast<DataRow>().Select(x => x[0].ToString())
                            .OrderBy(a => a).ToArray();
                    dicfields.Add(tablename, arrStr);
                    return arrStr;
                }
            }
            /// <summary>
            /// Null until the first successful load, after which the cached array is returned every
            /// time.
            /// </summary>
            static string[] dicFCfields = null;
            public static string[] GetListColumnForeignCurrency()
            {
                if (dicFCfields != null)
                    return dicFCfields;
                else {
                    // Finds the columns of every table that use either of the two user-defined
                    // types named in the query.
                    string cmdID2 = ("select column_name from information_schema.columns where domain_name = 'udt_tien_nt' OR domain_name = 'udt_gia_nt'");
                    SqlCommand cmd2 = new SqlCommand(cmdID2);
                    DataSet dst2 = Sql.ExcuteReader(cmd2);
                    if (dst2.Tables.Count == 0)
                        return new string[0];
                    var dt2 = dst2.Tables[0];

                    dicFCfields = dt2.Rows.Cast<DataRow>().Select(x => x[0].ToString())
                            .OrderBy(a => a).ToArray();
                    return dicFCfields;
                }
            }
            /// <summary>
            /// Column matching ignores case, but the table lookup goes through the case-sensitive
            /// cache. A table with no columns found counts as missing.
            /// </summary>
            public static bool IsExist(string table, string column)
            {
                var arrstr = GetTableFields(table);
                if (arrstr.Length == 0) return false;
                return arrstr.Any(x => x.Equals(column, StringComparison.OrdinalIgnoreCase));
            }
            public static bool IsExist(string table)
            {
                var arrstr = GetTableFields(table);
                if (arrstr.Length == 0) return false;
                return true;
            }
        }
    }
}
