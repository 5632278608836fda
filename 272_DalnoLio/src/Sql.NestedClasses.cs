/*
 * Keeps a process-wide pool of SqlConnection objects and the static caches that the Sql helpers
 * rely on. ConnHelper hands out connections: CopyCommand clones a caller's command, posts it to
 * Debug and binds it to a pooled, opened connection, and the caller returns that connection with
 * FreeConnection(conn). Debug passes SQL text and error messages to handlers registered by id.
 * Schema and Data store column lists, field lengths and search-column checks in static
 * dictionaries, and query through Sql.ExcuteReader or ExcuteScalar only on a cache miss. A change
 * of the configured connection string is detected on the next pool request, which empties the pool
 * and clears the Sys and Data caches.
 */
using SysLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
namespace DalnoLio
{
    public sealed partial class Sql
    {

        /// <summary>
        /// Pool of reusable connections shared by all Sql calls. An item counts as leased while
        /// IsInUsed is true, and it stays in the list after release so that later calls can reuse
        /// it.
        /// </summary>
        class ConnHelper
        {
            /// <summary>
            /// Static across the process. Only GetAvailableConnection adds entries, and only the
            /// parameterless FreeConnection removes them, all at once.
            /// </summary>
            private static List<ConnectionItem> list = new List<ConnectionItem>();
            private class ConnectionItem
            {
                internal bool IsInUsed { get; set; }
                internal SqlConnection Connection { get; private set; }
                public ConnectionItem()
                {
                    // Without the startup object there is no connection string, so Connection
                    // stays null.
                    if (StartupBase.SysObj == null) return;
                    Connection = new SqlConnection(StartupBase.SysObj.M_ConnectString);
                }
                private static string LastConnStr = "";
                /// <summary>
                /// Reading this property has side effects. On a mismatch it records the new string,
                /// resets Sys and Sql.Data, and returns true once, so a second read with the same
                /// string returns false. The first read after start compares against "" and so
                /// reports a change whenever a connection string is set.
                /// </summary>
                internal static bool IsConnectionStringChanged
                {
                    get
                    {
                        if (LastConnStr == StartupBase.SysObj.M_ConnectString) return false;
                        LastConnStr = StartupBase.SysObj.M_ConnectString;
                        Sys.Reset();
                        Sql.Data.Reset();
                        return true;
                    }
                }
            }
            /// <summary>
            /// Closes every idle pooled connection, then drops all items, including leased ones. A
            /// leased connection is not closed here; when its owner later calls
            /// FreeConnection(conn), the search finds no item, so only the Close in that method
            /// runs.
            /// </summary>
            public static void FreeConnection()
            {
                // Loops over a snapshot array of the list, and Close errors are swallowed so that
                // one failing connection does not stop the rest from closing.
                var tmplist = list.ToArray();
                foreach (var item in tmplist)
                {
                    if (item.IsInUsed) continue;
                    try
                    {
                        if (item.Connection.State == ConnectionState.Open)
                            item.Connection.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                list.Clear();
            }
            /// <summary>
            /// Closes the connection and marks the item holding this exact connection object
            /// (compared by reference) as free. A connection that is not in the pool is only
            /// closed.
            /// </summary>
            internal static void FreeConnection(SqlConnection conn)
            {
                if (conn.State == ConnectionState.Open) conn.Close();
                ConnectionItem connsItem = null;
                foreach (var item in list)
                {
                    if (item.Connection != conn) continue;
                    connsItem = item;
                    break;
                }
                if (connsItem == null) return;
                connsItem.IsInUsed = false;
            }
            /// <summary>
            /// Returns the first idle pooled connection, or a new one appended to the pool, already
            /// marked in use and closed. Example: a pool of [in use, idle, idle] hands out the
            /// second item, and a pool of [in use] grows to two items.
            /// </summary>
            internal static SqlConnection GetAvailableConnection()
            {
                // Checked on every lease, so connections built with an old string are discarded
                // before any of them is reused.
                if (ConnectionItem.IsConnectionStringChanged) FreeConnection();
                ConnectionItem connsItem = null;
                foreach (var item in list)
                {
                    if (item.IsInUsed) continue;
                    connsItem = item;
                    break;
                }
                if (connsItem == null)
                {
                    connsItem = new ConnectionItem();
                    list.Add(connsItem);
                }
                connsItem.IsInUsed = true;
                // Leaves the connection closed whether it was reused or new; GetConnection is the
                // step that opens it.
                if (connsItem.Connection.State == ConnectionState.Open) 
                    connsItem.Connection.Close();
                return connsItem.Connection;
            }
            /// <summary>
            /// Same lease as GetAvailableConnection, but the connection is opened. The caller must
            /// hand it back with FreeConnection(conn) to make the item reusable.
            /// </summary>
            internal static SqlConnection GetConnection()
            {
                var conn = GetAvailableConnection();
                if (conn.State == ConnectionState.Closed) conn.Open();
                return conn;
            }
            /// <summary>
            /// Builds a new command so that the caller's SqlCommand is never bound to a pooled
            /// connection. Parameters are re-created from name and SqlDbType with their values
            /// copied; size, direction and precision are not carried over. Debug handlers and, when
            /// enabled, the accumulated SqlLog see the command before it gets a connection.
            /// </summary>
            internal static SqlCommand CopyCommand(SqlCommand cmd)
            {
                SqlCommand command = new SqlCommand();
                command.CommandText = cmd.CommandText;
                command.CommandType = cmd.CommandType;
                foreach (SqlParameter x in cmd.Parameters) command.Parameters.Add(x.ParameterName.ToString(), x.SqlDbType).Value = x.Value;
                Debug.Post(command);
                if (StartupBase.SysObj.isEnableSqlLog)
                    StartupBase.SysObj.SqlLog += string.Format("{0}{1}", (StartupBase.SysObj.SqlLog != "" ? Environment.NewLine : ""), StartupBase.SysObj.SqlString(command));
                command.Connection = GetConnection();
                // 9,000,000 seconds, which is just over 104 days.
                command.CommandTimeout = 9000000;
                return command;
            }
        }

        /// <summary>
        /// Lets other code watch SQL traffic: handlers registered under an id receive each
        /// command's text and script, or an error message.
        /// </summary>
        public class Debug
        {
            /// <summary>
            /// The command constructor fills CommandText and SqlScript, and the message constructor
            /// fills ErrMsg; one instance never carries both.
            /// </summary>
            public class SqlDebugArgs : EventArgs
            {
                public string Id { get; set; }
                public string CommandText { get; set; }
                public string SqlScript { get; set; }
                public string ErrMsg { get; set; }
                public SqlDebugArgs(string id, string cmdtext, string sqlscript)
                {
                    Id = id;
                    CommandText = cmdtext;
                    SqlScript = sqlscript;
                }
                public SqlDebugArgs(string id, string msg)
                {
                    Id = id;
                    ErrMsg = msg;
                }
            }
            private static Dictionary<string, Action<SqlDebugArgs>> list = new Dictionary<string, Action<SqlDebugArgs>>();
            public static void Register(string id, Action<SqlDebugArgs> action)
            {
                // A repeated id is ignored, so the first handler registered under an id stays.
                if (list.Any(x => x.Key == id)) return;
                list.Add(id, action);
            }
            public static void UnRegister(string id, Action<SqlDebugArgs> action)
            {
                // Removes by id alone.
                if (list.Any(x => x.Key == id)) list.Remove(id);
            }
            /// <summary>
            /// All handlers run inside a single try block. An exception from one handler, or from
            /// SqlString, stops the remaining handlers and is swallowed.
            /// </summary>
            internal static void Post(SqlCommand tmpCmd)
            {
                if (list.Count == 0) return;
                try
                {
                    foreach (var x in list)
                    {
                        x.Value(new SqlDebugArgs(x.Key, tmpCmd.CommandText, StartupBase.SysObj.SqlString(tmpCmd)));
                    }
                }
                catch(Exception) { }
            }
            /// <summary>
            /// Unlike the command overload, this one lets handler exceptions reach the caller. The
            /// catch blocks in Sql call this method.
            /// </summary>
            internal static void Post(string msg)
            {
                if (list.Count == 0) return;
                foreach (var x in list)
                    x.Value(new SqlDebugArgs(x.Key, msg));
            }
        }

        /// <summary>
        /// Column-name lookups against SQL Server catalog views, cached for the life of the
        /// process.
        /// </summary>
        public sealed class Schema
        {
            /// <summary>
            /// Keyed by the exact table-name string, so "Ct" and "ct" are cached separately.
            /// </summary>
            private static Dictionary<string, string[]> dicfields = new Dictionary<string, string[]>();

            public static string[] GetFieldList(string tablename)
            {
                return GetTableFields(tablename);
            }
            /// <summary>
            /// Lists user-table columns from sys.columns, sorted by name. A missing table gives a
            /// result table with no rows, so an empty array is cached for it. A failed query gives
            /// a DataSet with no tables, which returns an empty array without caching, so a later
            /// call tries again.
            /// </summary>
            private static string[] GetTableFields(string tablename)
            {
                if (dicfields.Keys.Contains(tablename)) return dicfields[tablename];
                const string commandtext = @"SELECT a.name as COLUMN_NAME FROM sys.columns a JOIN sys.objects b ON a.object_id = b.object_id AND b.type = 'U' WHERE b.name = @Tblname";
                var cmd = new SqlCommand(commandtext);
                cmd.Parameters.Add("@Tblname", SqlDbType.NVarChar).Value = tablename;
                var ds = Sql.ExcuteReader(cmd);
                if (ds.Tables.Count == 0) return new string[0];

                string[] data = ds.Tables[0].Rows.Cast<DataRow>().Select(x => x[0].ToString()).OrderBy(a => a).ToArray();
                dicfields.Add(tablename, data);
                return data;

            }
            /// <summary>
            /// Null means not yet loaded; once set, the array is never cleared.
            /// </summary>
            private static string[] dicFCfields = null;
            public static string[] GetListColumnForeignCurrency()
            {
                if (dicFCfields != null) return dicFCfields;

                // Matches columns of every table and view whose user-defined data type is one of
                // the two named domains.
                const string commandtext = @"select column_name from information_schema.columns where domain_name like 'udt_tien_nt' OR domain_name like 'udt_gia_nt'";
                var cmd = new SqlCommand(commandtext);
                var ds = Sql.ExcuteReader(cmd);
                if (ds.Tables.Count == 0) return new string[0];
                var tb = ds.Tables[0];
                dicFCfields = tb.Rows.Cast<DataRow>().Select(x => x[0].ToString()).OrderBy(a => a).ToArray();
                return dicFCfields;
            }

            public static bool IsExist(string table, string column)
            {
                var fields = GetTableFields(table);
                if (fields.Length == 0) return false;
                // The column match ignores case, while the table-name cache lookup does not.
                return fields.Any(x => x.Equals(column, StringComparison.OrdinalIgnoreCase));
            }
            public static bool IsExist(string table)
            {
                // A table counts as existing when at least one of its columns is found.
                var fields = GetTableFields(table);
                if (fields.Length == 0) return false;
                return true;
            }
        }

        public sealed class Data
        {
            /// <summary>
            /// Two caches: field lengths keyed by field name, and search-column counts keyed by
            /// table name. Reset clears both.
            /// </summary>
            private static Dictionary<string, int> fields = new Dictionary<string, int>();
            private static Dictionary<string, int> fieldsearchtables = new Dictionary<string, int>();
            public static int GetFieldLength(string field)
            {
                // A linear scan that does the work of a key lookup. On a miss the length comes
                // from SysObj and is cached, whatever value is returned.
                foreach(var x in fields)
                {
                    if (x.Key == field) return x.Value;
                }
                var len = StartupBase.SysObj.GetDatabaseFieldLength(field);
                fields.Add(field, len);
                return len;
            }
            public static bool IsExistFieldSearchTable(string tablename)
            {
                if (string.IsNullOrEmpty(tablename)) return false;
                // On a miss, FirstOrDefault returns a default pair whose Key is null, and the next
                // check treats that as not cached.
                var dic = fieldsearchtables.FirstOrDefault(x => x.Key == tablename);
                if (!string.IsNullOrEmpty(dic.Key)) return dic.Value > 0;

                // Both names are compared with LIKE, so wildcard characters in tablename can match
                // several tables. The count is cached, and any positive value means the column
                // exists.
                var cmd = new SqlCommand(@"select count(1) from information_schema.columns where table_name like @tablename and column_name like 'search'");
                cmd.Parameters.Add("@tablename", SqlDbType.NVarChar).Value = tablename;
                int val = Convert.ToInt16(Sql.ExcuteScalar(cmd));
                fieldsearchtables.Add(tablename, val);
                return (val > 0);
            }
            /// <summary>
            /// Called from ConnHelper when the connection string changes.
            /// </summary>
            public static void Reset()
            {
                fields.Clear();
                fieldsearchtables.Clear();
            }
        }
    }
}
