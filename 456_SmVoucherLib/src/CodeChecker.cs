/*
 * Checks lists of codes against SQL Server tables. Instance Load calls keep the matching rows of
 * each table in one shared DataSet, FindRows then searches those cached rows by a trimmed value,
 * and Clear drops the cache. The static CheckNotExist calls skip the cache and ask the server for
 * the supplied codes that have no matching row. Both paths send the codes as one comma-joined
 * VarChar parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using JalroTra;

namespace SmVoucherLib
{
    public class CodeChecker
    {
        /// <summary>
        /// Cache of loaded tables, one per table name; null until the first Load and again after
        /// Clear.
        /// </summary>
        private DataSet dsdm = null;

        public CodeChecker() { }

        public void Clear()
        {
            if (dsdm != null)
                dsdm.Clear();
            dsdm = null;
        }

        public void Load(string tablename, string colname, string[] values)
        {
            Load(tablename, colname, values, "1=1");
        }

        public void Load(string tablename, string colname, string[] values, string filter)
        {
            if (dsdm == null)
                dsdm = new DataSet();
            if (values == null || values.Length == 0)
                return;
            string query = string.Format("SELECT * FROM {0} WHERE dbo.InList({1}, @Codes,',') = 1 AND {2}", tablename, colname, filter);
            SqlCommand cm = new SqlCommand(query);
            cm.Parameters.Add("@Codes", SqlDbType.VarChar).Value = string.Join(",", values);
            DataSet ds = Sql.ExcuteReader(cm);
            DataTable dt = ds.Tables[0];
            // A DataTable can belong to only one DataSet, so it is detached from the query result
            // before being cached; loading the same table name twice without Clear makes
            // Tables.Add throw.
            ds.Tables.Remove(dt);
            dt.TableName = tablename;
            // Trimming here matches FindRows, which trims its search value, so a stored "K1  " is
            // found by "K1".
            foreach (DataRow r in dt.Rows)
                r[colname] = r[colname].ToString().Trim();
            dsdm.Tables.Add(dt);
        }

        public DataRowView[] FindRows(string tablename, string colname, string value)
        {
            if (string.IsNullOrEmpty(value))
                return new DataRowView[0];
            if (dsdm == null || !dsdm.Tables.Contains(tablename))
                return new DataRowView[0];
            DataView view = dsdm.Tables[tablename].DefaultView;
            // FindRows needs the view sorted on the searched column; this changes the sort of the
            // table's shared DefaultView.
            view.Sort = colname;
            DataRowView[] rows = view.FindRows(value.Trim());
            return rows;
        }

        public static string[] CheckNotExist(string tablename, string colname, string[] values)
        {
            return CheckNotExist(tablename, colname, values, "1=1");
        }

        public static string[] CheckNotExist(string tablename, string colname, string[] values, string filter)
        {
            if (values == null || values.Length == 0)
                return new string[0];
            string query = string.Format("SELECT a.items as {1}  FROM dbo.Split(@Codes,  ',') a WHERE NOT EXISTS(SELECT 1 FROM {0} b WHERE a.items = b.{1}  AND {2})", tablename, colname, filter);
            SqlCommand cm = new SqlCommand(query);
            cm.Parameters.Add("@Codes", SqlDbType.VarChar).Value = string.Join(",", values);
            DataSet ds = Sql.ExcuteReader(cm, true);
            // A null or tableless result yields an empty array, the same answer as when every code
            // exists.
            if (ds == null || ds.Tables.Count == 0)
                return new string[0];
            DataTable dt = ds.Tables[0];
            return dt.Rows.Cast<DataRow>().Select((x) => x[0].ToString().Trim()).ToArray();
        }
    }
}
