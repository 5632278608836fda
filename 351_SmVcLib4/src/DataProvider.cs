using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// Reads and saves the tables of the v4 windows on the module's connection (StartupBase.SysObj):
    /// a query's result sets, header rows by their key fields and the detail lines of a voucher.
    /// The v4 twin of SmVoucherLib.DataProvider; every value goes as an SQL parameter.
    /// </summary>
    public static class DataProvider
    {
        /// <summary>
        /// The key (stt_rec) of a new voucher of the code on the workstation, from procedure
        /// GetSttRec; "" when it gives none.
        /// </summary>
        public static string NewTrans(string ma_ct, string ws_id)
        {
            return NewTrans(StartupBase.SysObj, ma_ct, ws_id);
        }

        public static string NewTrans(SysLib.SysObject sysObj, string ma_ct, string ws_id)
        {
            SqlCommand cmd = new SqlCommand("EXEC [GetSttRec] @ma_ct, @ws_id");
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct ?? "";
            cmd.Parameters.Add("@ws_id", SqlDbType.VarChar).Value = ws_id ?? "";
            object key = sysObj.ExcuteScalar(cmd);
            return key == null || key == DBNull.Value ? "" : key.ToString();
        }

        /// <summary>
        /// The result sets of the command; an empty DataSet after an SQL error, which SysObject has
        /// already shown.
        /// </summary>
        public static DataSet FillCommand(SqlCommand cmd)
        {
            return StartupBase.SysObj.ExcuteReader(cmd);
        }

        /// <summary>
        /// Replaces the lines of voucher stt_rec in sqlTable by the rows of table: SysObject's
        /// delete and bulk insert in one transaction, of the writable columns both have.
        /// </summary>
        public static bool UpdateCtTable(string sqlTable, DataTable table, string stt_rec)
        {
            return UpdateCtTable(StartupBase.SysObj, sqlTable, table, stt_rec);
        }

        public static bool UpdateCtTable(SysLib.SysObject sysObj, string sqlTable, DataTable table, string stt_rec)
        {
            sqlTable = sqlTable.Trim();
            string mapping = string.Join(";", WritableColumns(sysObj, sqlTable).Where(c => table.Columns.Contains(c)).Select(c => c + "=" + c).ToArray());
            return sysObj.UpdateCtTable(sqlTable, table, mapping, stt_rec) == 0;
        }

        /// <summary>
        /// Saves each row of table into sqlTable: the row found by its key fields (';'-separated,
        /// e.g. "stt_rec") is updated, else it is inserted. The nonUpdateFields (e.g.
        /// "stt_rec;row_id") are never set by the update; the insert writes the keys and the other
        /// columns. Identity and computed columns are left to the server. False after an error,
        /// which is logged and shown; the rows saved before it stay saved.
        /// </summary>
        public static bool UpdateDataTable(string sqlTable, string keyFields, DataTable table, string nonUpdateFields)
        {
            return UpdateDataTable(StartupBase.SysObj, sqlTable, keyFields, table, nonUpdateFields);
        }

        public static bool UpdateDataTable(SysLib.SysObject sysObj, string sqlTable, string keyFields, DataTable table, string nonUpdateFields)
        {
            try
            {
                Func<IEnumerable<string>, string, bool> has = (list, c) => list.Any(x => x.Equals(c, StringComparison.OrdinalIgnoreCase));
                sqlTable = sqlTable.Trim();
                string[] keys = SplitFields(keyFields);
                if (keys.Length == 0)
                    throw new ArgumentException("UpdateDataTable needs the key fields of " + sqlTable + ".");
                string[] fixedFields = SplitFields(nonUpdateFields);
                List<string> columns = WritableColumns(sysObj, sqlTable).Where(c => table.Columns.Contains(c)).ToList();
                foreach (string k in keys)
                    if (!has(columns, k))
                        throw new ArgumentException(string.Format("Key field {0} is not a column of both {1} and the saved rows.", k, sqlTable));

                List<string> setColumns = columns.Where(c => !has(keys, c) && !has(fixedFields, c)).ToList();
                List<string> insertColumns = columns.Where(c => has(keys, c) || !has(fixedFields, c)).ToList();

                string where = string.Join(" AND ", keys.Select((k, i) => string.Format("{0} = @k{1}", Quote(k), i)).ToArray());
                string insert = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", sqlTable,
                    string.Join(", ", insertColumns.Select(Quote).ToArray()),
                    string.Join(", ", insertColumns.Select(c => "@c" + columns.IndexOf(c)).ToArray()));
                string sql = setColumns.Count == 0
                    ? string.Format("IF NOT EXISTS (SELECT 1 FROM {0} WHERE {1}) {2}", sqlTable, where, insert)
                    : string.Format("IF EXISTS (SELECT 1 FROM {0} WHERE {1}) UPDATE {0} SET {2} WHERE {1} ELSE {3}", sqlTable, where,
                        string.Join(", ", setColumns.Select(c => Quote(c) + " = @c" + columns.IndexOf(c)).ToArray()), insert);

                foreach (DataRow r in table.Rows)
                {
                    if (r.RowState == DataRowState.Deleted) continue;
                    SqlCommand cmd = new SqlCommand(sql);
                    // Keys such as stt_rec are char columns: a varchar value keeps their index usable.
                    for (int i = 0; i < keys.Length; i++)
                        if (r[keys[i]] is string)
                            cmd.Parameters.Add("@k" + i, SqlDbType.VarChar).Value = r[keys[i]];
                        else
                            cmd.Parameters.AddWithValue("@k" + i, r[keys[i]]);
                    for (int i = 0; i < columns.Count; i++)
                        cmd.Parameters.AddWithValue("@c" + i, r[columns[i]]);
                    sysObj.ExecSqlCommand(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        private static string[] SplitFields(string fields)
        {
            return (fields ?? "").Split(';').Select(f => f.Trim()).Where(f => f != "").ToArray();
        }

        private static string Quote(string column)
        {
            return "[" + column.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// The columns of sqlTable a statement may set: not identity, computed or rowversion.
        /// </summary>
        private static List<string> WritableColumns(SysLib.SysObject sysObj, string sqlTable)
        {
            SqlCommand cmd = new SqlCommand("SELECT name FROM sys.columns WHERE object_id = OBJECT_ID(@table) AND is_identity = 0 AND is_computed = 0 AND system_type_id <> 189 ORDER BY column_id");
            cmd.Parameters.Add("@table", SqlDbType.NVarChar).Value = sqlTable;
            DataSet ds = sysObj.SelectDelegate(cmd);
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }
    }
}
