/*
 * Static entry points the rest of the program uses to talk to SQL Server. ExcuteReader and
 * ExcuteLoader clone the caller's command through ConnHelper.CopyCommand onto a pooled connection
 * and fill DataSets from it. Scalar and non-query calls go through StartupBase.SysObj, which
 * reports failures as strings starting with "Err:". The bulk-copy helpers map DataTable columns to
 * a destination table through a "dest=source;..." string, and UpdateCtTable wraps a delete and a
 * bulk insert in one transaction. Most calls post errors to Sql.Debug, show a message box unless
 * told not to, and signal failure through their return value.
 */
using SysLib;
using System.Data;
using System;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.Threading;

namespace DalnoLio
{
    /// <summary>
    /// 資料庫共用的 class
    /// </summary>
    public sealed partial class Sql
    {
        public static void FreeConnection()
        {
        }


        /// <summary>
        /// 回傳查詢結果的 DataSet
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static DataSet ExcuteReader(string text)
        {
            return ExcuteReader(new SqlCommand(text));
        }

        /// <summary>
        /// 回傳查詢結果的 DataSet
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static DataSet ExcuteReader(SqlCommand cmd)
        {
            return ExcuteReader(cmd, false);
        }

        /// <summary>
        /// 回傳查詢結果的 DataSet
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static DataSet ExcuteReader(SqlCommand cmd, bool ignoreError)
        {
            // The caller always gets a DataSet back. It is empty for empty command text and may be
            // empty or partly filled after an error, so callers check ds.Tables.Count.
            DataSet ds = new DataSet();
            // Empty text returns before any connection is leased.
            if (string.IsNullOrEmpty(cmd.CommandText)) return ds;
            SqlCommand command = null;
            try
            {
                // CopyCommand has already leased and opened a connection, so Fill uses it as is
                // and leaves it open.
                command = ConnHelper.CopyCommand(cmd);
                SqlDataAdapter a = new SqlDataAdapter(command);
                a.Fill(ds);
            }
            catch (SqlException ex)
            {
                Debug.Post(ex.Message);
                // ignoreError suppresses only the message box; the error is still posted to Debug.
                if (!ignoreError) MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Debug.Post(ex.Message);
                if (!ignoreError) MessageBox.Show(string.Format("SQL-Ex: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            try
            {
                // Returns the leased connection to the pool whether Fill succeeded or failed.
                if (command != null && command.Connection != null)
                    Sql.ConnHelper.FreeConnection(command.Connection);
            }
            catch (Exception ex)
            {
                Debug.Post(ex.Message);
            }
            return ds;
        }

        /// <summary>
        /// 回傳一個 Sql Row Data Loader
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static SqlDataLoader ExcuteLoader(SqlCommand cmd)
        {
            // Returns null for empty text or on failure. On success the loader owns the leased,
            // open connection until its Finish is called.
            if (string.IsNullOrEmpty(cmd.CommandText)) return null;
            SqlCommand command = null;
            try
            {
                command = ConnHelper.CopyCommand(cmd);
                SqlDataLoader loader = new SqlDataLoader(command);
                return loader;
            }
            catch (SqlException ex)
            {
                Debug.Post(ex.Message);
                MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch (Exception ex)
            {
                Debug.Post(ex.Message);
                MessageBox.Show(string.Format("SQL-Ex: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return null;
        }

        /// <summary>
        /// Pages a query result into one DataSet, MaxCount rows at a time: FirstLoad fetches the
        /// first page synchronously, and LoadToEnd fetches the rest on a background thread.
        /// </summary>
        public class SqlDataLoader
        {
            private DataSet Ds = new DataSet();
            private SqlDataAdapter Adapter = null;
            /// <summary>
            /// Number of rows fetched so far. It is the start record for the next Fill, so each
            /// page continues after the previous one.
            /// </summary>
            private int CurentIndex = 0;
            /// <summary>
            /// Becomes true when a Fill returns fewer rows than MaxCount, which means the result is
            /// exhausted. Example: with MaxCount 100, pages of 100, 100 and 37 rows set it on the
            /// third Fill.
            /// </summary>
            private bool isloadall = false;
            public event EventHandler LoadFinish;
            private Thread thread = null;
            private int maxcount = 100;
            /// <summary>
            /// The page size is read on every Fill, so a change takes effect from the next page
            /// onward.
            /// </summary>
            public int MaxCount { get { return maxcount; } set { maxcount = value; } }
            internal SqlDataLoader(SqlCommand cmd)
            {
                Adapter = new SqlDataAdapter(cmd);
                // This single table, named "Table1", is the one FirstLoad iterates and fills by
                // name.
                Ds.Tables.Add(new DataTable("Table1"));
            }
            /// <summary>
            /// Only a call made while CurentIndex is 0 fetches; after any rows are loaded, later
            /// calls return the same DataSet. If the first page is empty, CurentIndex stays 0 and a
            /// repeat call queries again. Errors are posted and the DataSet is returned as it
            /// stands.
            /// </summary>
            public DataSet FirstLoad()
            {
                try
                {
                    if (CurentIndex > 0) return Ds;
                    foreach (DataTable x in Ds.Tables)
                    {
                        // Skips the first CurentIndex rows of the result and adds up to MaxCount
                        // rows to the named table.
                        int c = Adapter.Fill(Ds, CurentIndex, MaxCount, x.TableName);
                        CurentIndex += c;
                        isloadall = c < MaxCount;
                    }
                }
                catch (Exception ex)
                {
                    Debug.Post(ex.Message);
                }
                return Ds;
            }
            public void LoadToEnd(string tablename)
            {
                // At most one background load is ever started per loader, and none if FirstLoad
                // already reached the end.
                if (thread != null || isloadall) return;

                // 從第一筆 Row 開始讀取，一次讀取 100 筆，直到讀完結束
                thread = new Thread(x =>
                {
                    try
                    {
                        int c = 0;
                        while (!isloadall)
                        {
                            // Each Fill runs the query again and discards the first CurentIndex
                            // rows before adding the next page. tablename must be "Table1" for the
                            // rows to land in the table FirstLoad filled.
                            c = Adapter.Fill(Ds, CurentIndex, MaxCount, tablename);
                            CurentIndex += c;
                            isloadall = c < MaxCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Post(ex.Message);
                        MessageBox.Show(string.Format("SQL-Ex: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    // Raised on the background thread, even after an error, so handlers that touch
                    // the UI have to move the work to the UI thread.
                    if (LoadFinish != null) LoadFinish(this, new EventArgs());
                });
                thread.Start();
            }
            /// <summary>
            /// Stops any background load and returns the command's connection to the pool. After
            /// ExcuteLoader this is the call that releases the lease.
            /// </summary>
            public void Finish()
            {
                try
                {
                    if (thread != null) thread.Abort();
                }
                catch (Exception ex)
                {
                    Debug.Post(ex.Message);
                    MessageBox.Show(string.Format("SQL-Ex: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                thread = null;
                try
                {
                    if (Adapter != null && Adapter.SelectCommand.Connection != null)
                        Sql.ConnHelper.FreeConnection(Adapter.SelectCommand.Connection);
                }
                catch (Exception ex)
                {
                    Debug.Post(ex.Message);
                    MessageBox.Show(string.Format("SQL-Ex: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }


        /// <summary>
        /// 執行 Excute Scalar 並回傳第一欄位值
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static object ExcuteScalar(string text)
        {
            return ExcuteScalar(new SqlCommand(text));
        }

        /// <summary>
        /// 執行 Excute Scalar 並回傳第一欄位值
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static object ExcuteScalar(SqlCommand cmd)
        {
            return ExcuteScalar(cmd, false);
        }

        /// <summary>
        /// 執行 Excute Scalar 並回傳第一欄位值
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static object ExcuteScalar(SqlCommand cmd, bool ignoreError)
        {
            object returnValue = null;
            // Returns null for empty command text.
            if (string.IsNullOrEmpty(cmd.CommandText)) return returnValue;
            try
            {
                // SysObj.ExcuteScalarErr reports failure in-band as a value whose text starts with
                // "Err:", and Substring(4) removes exactly that prefix for display. Example:
                // "Err:Invalid column" shows "Invalid column" and returns null. A real result
                // whose text starts with "Err:" is treated the same way.
                returnValue = StartupBase.SysObj.ExcuteScalarErr(cmd);
                if (returnValue == null) return null;
                var errmsg = returnValue.ToString();
                if (errmsg.StartsWith("Err:"))
                {
                    if (!ignoreError) MessageBox.Show(errmsg.Substring(4), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Debug.Post(ex.Message);
                if (!ignoreError) MessageBox.Show(string.Format("SQL-Ex: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // After an exception, returnValue is still null, so the caller gets null.
            return returnValue;
        }

        /// <summary>
        /// 執行 Excute NoQuery 並回傳第一欄位值
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static int ExcuteNonQuery(string text)
        {
            return ExcuteNonQuery(new SqlCommand(text));
        }

        /// <summary>
        /// 執行 Excute NoQuery 並回傳第一欄位值
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static int ExcuteNonQuery(SqlCommand cmd)
        {
            return ExcuteNonQuery(cmd, false);
        }

        /// <summary>
        /// 執行 Excute NoQuery 並回傳第一欄位值
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="ignoreError"></param>
        /// <returns></returns>
        public static int ExcuteNonQuery(SqlCommand cmd, bool ignoreError)
        {
            // Returns -1 for empty command text or an empty reply, -2 for a reported or thrown
            // error, and otherwise the number parsed from the reply.
            int returnValue = -1;
            if (string.IsNullOrEmpty(cmd.CommandText)) return returnValue;
            try
            {
                var ret = StartupBase.SysObj.ExcuteNonQueryErr(cmd);
                if (string.IsNullOrEmpty(ret)) return -1;
                if (ret.StartsWith("Err:"))
                {
                    if (!ignoreError) MessageBox.Show(ret.Substring(4), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
                    return -2;
                }
                // A reply that is not an integer makes TryParse store 0, so the method returns 0.
                int.TryParse(ret, out returnValue);
                return returnValue;
            }
            catch (Exception ex)
            {
                Debug.Post(ex.Message);
                if (!ignoreError) MessageBox.Show(string.Format("SQL-Ex: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return -2;
        }


        /// <summary>
        /// 將 bulk copy 資料整批寫入資料庫中
        /// </summary>
        /// <param name="sqlTable"></param>
        /// <param name="tbCopy"></param>
        /// <returns></returns>
        public static int ExcuteBulkCopy(string sqlTable, DataTable tbCopy)
        {
            // Maps only the columns found both in the table's schema and in tbCopy, each to the
            // same name, in sorted schema order. Example: table columns [a,b,c] and DataTable
            // columns [b,c,d] give "b=b;c=c".
            var arrFields = Sql.Schema.GetFieldList(sqlTable).Where(a => tbCopy.Columns.Contains(a)).Select(b => string.Format("{0}={0}", b)).ToArray();
            var strMapping = string.Join(";", arrFields);
            return ExcuteBulkCopy(sqlTable, tbCopy, strMapping);
        }

        /// <summary>
        /// 將 bulk copy 資料整批寫入資料庫中
        /// </summary>
        /// <param name="sqlTable"></param>
        /// <param name="tbCopy"></param>
        /// <param name="strFieldMapping"></param>
        /// <returns></returns>
        public static int ExcuteBulkCopy(string sqlTable, DataTable tbCopy, string strFieldMapping)
        {
            // Returns 0 on success and -1 on any caught error.
            int ret = 0;
            var conn = Sql.ConnHelper.GetConnection();
            var bulkCopy = new SqlBulkCopy(conn);
            try
            {
                bulkCopy.BatchSize = 500;
                // 3600 * 2500 = 9,000,000 seconds, the same value CopyCommand uses.
                bulkCopy.BulkCopyTimeout = 3600 * 2500;

                // Pairs have the form "destination=source", and ColumnMappings.Add(source,
                // destination) takes the right side first. An entry without '=' throws on scols[1]
                // and ends in the general catch with -1; an empty mapping string produces such an
                // entry.
                var mapping = strFieldMapping.Split(';');

                bulkCopy.DestinationTableName = sqlTable;

                foreach (var map in mapping)
                {
                    var scols = map.Split('=');
                    bulkCopy.ColumnMappings.Add(scols[1], scols[0]);
                }
                bulkCopy.WriteToServer(tbCopy);
            }
            catch (SqlException ex)
            {
                Debug.Post(ex.Message);
                ret = -1;
                MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Debug.Post(ex.Message);
                ret = -1;
                MessageBox.Show(string.Format("Ex catch: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            finally
            {
                bulkCopy.Close();
                // Runs in finally, so the connection is released on both outcomes.
                Sql.ConnHelper.FreeConnection(conn);
            }
            return ret;
        }

        /// <summary>
        /// 將 bulk copy 資料整批寫入資料庫中
        /// </summary>
        /// <param name="sqlTable"></param>
        /// <param name="tbCopy"></param>
        /// <param name="strFieldMapping"></param>
        /// <returns></returns>
        public static int ExcuteBulkCopy2(string sqlTable, DataTable tbCopy, string strFieldMapping)
        {
            // Same steps as the mapped ExcuteBulkCopy but with no error handling. Exceptions reach
            // the caller, and when it does return, ret is 0.
            int ret = 0;
            var bulkCopy = new SqlBulkCopy(Sql.ConnHelper.GetConnection());

            bulkCopy.BatchSize = 500;
            bulkCopy.BulkCopyTimeout = 3600 * 2500;

            var mapping = strFieldMapping.Split(';');

            bulkCopy.DestinationTableName = sqlTable;

            foreach (var map in mapping)
            {
                var scols = map.Split('=');
                bulkCopy.ColumnMappings.Add(scols[1], scols[0]);
            }
            bulkCopy.WriteToServer(tbCopy);

            return ret;
        }

        /// <summary>
        /// 將 bulk copy 資料整批寫入資料庫中
        /// </summary>
        /// <param name="tbCopy"></param>
        /// <returns></returns>
        public static int ExcuteBulkCopy(DataTable tbCopy)
        {
            // With no column mappings, SqlBulkCopy matches columns by ordinal, and the destination
            // is tbCopy.TableName. Returns 0 or -1 like the other overloads.
            int ret = 0;
            var bulkCopy = new SqlBulkCopy(Sql.ConnHelper.GetConnection());
            try
            {
                bulkCopy.BatchSize = 500;
                bulkCopy.DestinationTableName = tbCopy.TableName;
                bulkCopy.WriteToServer(tbCopy);
            }
            catch (SqlException ex)
            {
                Debug.Post(ex.Message);
                ret = -1;
                MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Debug.Post(ex.Message);
                ret = -1;
                MessageBox.Show(string.Format("Ex catch: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return ret;
        }


        /// <summary>
        /// 將 bulk copy 賣出台之資料撒入 CT 資料表中 
        /// </summary>
        /// <param name="sqlTable"></param>
        /// <param name="tbCopy"></param>
        /// <param name="stt_rec"></param>
        /// <returns></returns>
        public static int UpdateCtTable(string sqlTable, DataTable tbCopy, string stt_rec)
        {
            // Builds the same name-matched mapping as ExcuteBulkCopy(string, DataTable).
            var arrFields = Sql.Schema.GetFieldList(sqlTable).Where(a => tbCopy.Columns.Contains(a)).Select(b => string.Format("{0}={0}", b)).ToArray();
            var strMapping = string.Join(";", arrFields);
            return UpdateCtTable(sqlTable, tbCopy, stt_rec, strMapping);
        }

        /// <summary>
        /// 將 bulk copy 賣出台之資料撒入 CT 資料表中 
        /// </summary>
        /// <param name="sqlTable"></param>
        /// <param name="tbCopy"></param>
        /// <param name="stt_rec"></param>
        /// <param name="strFieldMapping"></param>
        /// <returns></returns>
        public static int UpdateCtTable(string sqlTable, DataTable tbCopy, string stt_rec, string strFieldMapping)
        {
            // Returns 0 after a commit and -1 after an error.
            int ret = 0;
            SqlTransaction sqlTransaction = null;
            try
            {
                var conn = Sql.ConnHelper.GetConnection();

                // 開始交易，先刪除舊資料，然後再重新註入新資料
                sqlTransaction = conn.BeginTransaction("UpdateCtTransaction");
                // The bulk copy and the delete command are both bound to the same connection and
                // transaction, so the delete and the insert commit or roll back together.
                var bulkCopy = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, sqlTransaction);
                var myCommand = new SqlCommand(string.Format("delete {0} where stt_rec=@stt_rec", sqlTable), conn, sqlTransaction);

                // stt_rec is sent as fixed-length char.
                myCommand.Parameters.Add("@stt_rec", SqlDbType.Char).Value = stt_rec;

                var mapping = strFieldMapping.Split(';');
                //bulkCopy.BatchSize 值用來設定代表每處理多少筆資料就進行批次寫入
                bulkCopy.BatchSize = 500;
                bulkCopy.DestinationTableName = sqlTable;
                bulkCopy.BulkCopyTimeout = 9000000;
                foreach (var map in mapping)
                {
                    var scols = map.Split('=');
                    // Names are trimmed in this overload, so pairs written as "a = a" also map
                    // correctly.
                    bulkCopy.ColumnMappings.Add(scols[1].Trim(), scols[0].Trim());
                }
                // The delete runs first, so after the commit only the rows from tbCopy remain for
                // this stt_rec.
                myCommand.ExecuteNonQuery();
                bulkCopy.WriteToServer(tbCopy);
                sqlTransaction.Commit();
                conn.Close();
            }
            catch (SqlException ex)
            {
                Debug.Post(ex.Message);
                // Rollback also undoes the delete and leaves the old rows in place. If the failure
                // came before BeginTransaction, sqlTransaction is null and nothing is rolled back.
                if (sqlTransaction != null) sqlTransaction.Rollback();
                ret = -1;
                MessageBox.Show(SysLib.SqlErrMsg.GetMessage(ex), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
                return ret;
            }
            catch (Exception ex)
            {
                Debug.Post(ex.Message);
                if (sqlTransaction != null) sqlTransaction.Rollback();
                ret = -1;
                // This one SqlBulkCopy conversion message is shown through SqlErrMsg with code
                // 8115; any other message is shown as raw text.
                if (ex.Message == "The given value of type SqlDecimal from the data source cannot be converted to type decimal of the specified target column.")
                    MessageBox.Show(SysLib.SqlErrMsg.GetMessage(8115, string.Format("EX-EX: {0}", ex.Message)), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show(string.Format("EX-EX: {0}", ex.Message), Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Information);
                return ret;
            }

            return ret;
        }
    }

    /// <summary>
    /// Describes one command parameter: the name it is known by, the SQL parameter name, its value,
    /// and its CLR and SQL types.
    /// </summary>
    public sealed class SqlParameterInfo
    {
        public string Name { get; set; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
        public Type ValueType { get; set; }
        public SqlDbType SqlType { get; set; }
        public SqlParameterInfo(string name)
        {
            SetInfo(name, "@" + name, "", typeof(string), SqlDbType.VarChar);
        }
        public SqlParameterInfo(string name, string parameterName)
        {
            SetInfo(name, parameterName, "", typeof(string), SqlDbType.VarChar);
        }
        /// <summary>
        /// The value is stored as given, while ValueType and SqlType stay string/VarChar whatever
        /// its actual type.
        /// </summary>
        public SqlParameterInfo(string name, string parameterName, object value)
        {
            SetInfo(name, parameterName, value, typeof(string), SqlDbType.VarChar);
        }
        public SqlParameterInfo(string name, string parameterName, object value, Type valueType, SqlDbType sqlType)
        {
            SetInfo(name, parameterName, value, valueType, sqlType);
        }
        /// <summary>
        /// Every constructor goes through this method, so all five properties are set in one place.
        /// </summary>
        private void SetInfo(string name, string parameterName, object value, Type valueType, SqlDbType sqlType)
        {
            this.Name = name;
            this.ParameterName = parameterName;
            this.Value = value;
            this.ValueType = valueType;
            this.SqlType = sqlType;
        }
    }
}
