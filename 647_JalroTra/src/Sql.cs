/*
 * Static helpers that run SQL text or commands against the database named by
 * StartupBase.SysObj.M_ConnectString. Each call copies the caller's command onto a new open
 * connection, runs it, and closes that connection. An error is shown in a MessageBox unless
 * ignoreError is set, and the method then returns a failure value instead of throwing. The failure
 * value is an unfilled DataSet, null, or -1. A bulk copy helper loads a DataTable into a server
 * table using a text column mapping.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media; // Brushes

namespace JalroTra
{
    public sealed class Sql
    {
        /// <summary>
        /// excute sql select commando return DataSet
        /// </summary>
        public static DataSet ExcuteReader(string text)
        {
            return Sql.ExcuteReader(new SqlCommand(text));
        }
        public static DataSet ExcuteReader(SqlCommand cmd)
        {
            return Sql.ExcuteReader(cmd, false);
        }
        /// <summary>
        /// On failure the DataSet is returned holding whatever was filled before the error, which
        /// may be nothing.
        /// </summary>
        public static DataSet ExcuteReader(SqlCommand cmd, bool ignoreError)
        {
            DataSet ds = new DataSet();
            try
            {
                SqlCommand c1 = Sql.ConnHelper.CopyCommand(cmd);
                using (c1.Connection)
                using (SqlDataAdapter da = new SqlDataAdapter(c1))
                    da.Fill(ds);
            }
            catch (Exception ex)
            {
                if (!ignoreError) MessageBox.Show(String.Format("SQL-Ex: {0}", ex.Message));
            }
            return ds;
        }
        /// <summary>
        /// excute sql command return value
        /// </summary>
        public static object ExcuteScalar(string text)
        {
            return Sql.ExcuteScalar(new SqlCommand(text));
        }
        public static object ExcuteScalar(SqlCommand cmd)
        {
            return Sql.ExcuteScalar(cmd, false);
        }
        /// <summary>
        /// A null return means either failure or a query whose result is null.
        /// </summary>
        public static object ExcuteScalar(SqlCommand cmd, bool ignoreError)
        {
            try
            {
                SqlCommand c1 = Sql.ConnHelper.CopyCommand(cmd);
                using (c1.Connection)
                    return c1.ExecuteScalar();
            }
            catch (Exception ex)
            {
                if (!ignoreError) MessageBox.Show(String.Format("SQL-Ex: {0}", ex.Message));
            }
            return null;
        }
        /// <summary>
        /// excute sql commando return number
        /// </summary>
        public static int ExcuteNonQuery(string text)
        {
            return Sql.ExcuteNonQuery(new SqlCommand(text));
        }
        public static int ExcuteNonQuery(SqlCommand cmd)
        {
            return Sql.ExcuteNonQuery(cmd, false);
        }
        /// <summary>
        /// Returns the affected-row count, or -1 on failure.
        /// </summary>
        public static int ExcuteNonQuery(SqlCommand cmd, bool ignoreError)
        {
            try
            {
                SqlCommand c1 = Sql.ConnHelper.CopyCommand(cmd);
                using (c1.Connection)
                    return c1.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                if (!ignoreError) MessageBox.Show(String.Format("SQL-Ex: {0}", ex.Message));
            }
            return -1;
        }

        /// <summary>
        /// sku dung de import dataTable vao sql table dong bo
        /// </summary>
        public static int ExcuteBulkCopy(string sqlTable, DataTable tbCopy, string strFieldMapping)
        {
            int result = 0;
            SqlConnection conn = ConnHelper.GetConnection();
            SqlBulkCopy bulkCopy = new SqlBulkCopy(conn);
            try
            {
                bulkCopy.BatchSize = 500;
                string[] map2 = strFieldMapping.Split(';');
                bulkCopy.DestinationTableName = sqlTable;
                foreach (var item in map2)
                {
                    var item2 = item.Split('=');
                    bulkCopy.ColumnMappings.Add(item2[1], item2[0]);
                }
                bulkCopy.WriteToServer(tbCopy);
            }
            catch (SqlException ex)
            {
                result = -1;
                MessageBox.Show(String.Format("SQL-Ex catch: {0}", ex.Message));
            }
            catch (Exception ex)
            {
                result = -1;
                MessageBox.Show(String.Format("Ex catch: {0}", ex.Message));
            }
            finally
            {
                bulkCopy.Close();
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Builds connections and command copies from the settings held in StartupBase.SysObj.
        /// </summary>
        private class ConnHelper
        {
            internal static SqlConnection GetConnection() 
            {
                // Returns null instead of a connection when no system settings object exists.
                if (StartupBase.SysObj == null) return null;
                SqlConnection conn = new SqlConnection(StartupBase.SysObj.M_ConnectString);
                conn.Open();
                return conn;
            }
            /// <summary>
            /// Copies the text and command type, plus each parameter's name, type and value. The
            /// copy gets its own connection, which the caller closes through its using block.
            /// </summary>
            internal static SqlCommand CopyCommand(SqlCommand cmd)
            {
                SqlCommand c1 = new SqlCommand();
                c1.CommandText = cmd.CommandText;
                c1.CommandType = cmd.CommandType;
                // The timeout is only raised, never lowered. With the default of 30 seconds, an
                // nTimeOutExecute of 120 gives 120, while 10 keeps 30.
                if (StartupBase.SysObj.nTimeOutExecute > c1.CommandTimeout)
                {
                    c1.CommandTimeout = StartupBase.SysObj.nTimeOutExecute;
                }
                foreach (SqlParameter p in cmd.Parameters)
                {
                    c1.Parameters.Add(p.ParameterName.ToString(), p.SqlDbType).Value = p.Value;
                }
                if(StartupBase.SysObj.isEnableSqlLog)
                { 
                    // When logging is on, the command's SQL is appended to SqlLog, with a newline
                    // before each entry except the first.
                    StartupBase.SysObj.SqlLog += String.Format("{0}{1}", StartupBase.SysObj.SqlLog != "" ? Environment.NewLine : "", StartupBase.SysObj.SqlString(c1));
                }
                c1.Connection = GetConnection();
                return c1;
            }

        }
    }
}
