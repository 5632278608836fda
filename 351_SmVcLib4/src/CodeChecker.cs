using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// Checks imported codes against the catalogues (the v4 twin of SmVoucherLib.CodeChecker,
    /// on DalnoLio.Sql). An instance caches catalogue rows, one table per catalogue, so FindRows
    /// searches them after Load without going back to the database.
    /// </summary>
    public class CodeChecker
    {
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

        /// <summary>
        /// Loads the rows of tablename whose colname is one of values and that pass filter.
        /// </summary>
        public void Load(string tablename, string colname, string[] values, string filter)
        {
            if (dsdm == null)
                dsdm = new DataSet();
            if (values == null || values.Length == 0)
                return;
            var cmd = new SqlCommand(string.Format("SELECT * FROM {0} WHERE dbo.InList({1}, @Codes,',') = 1 AND {2}", tablename, colname, filter));
            cmd.Parameters.Add("@Codes", SqlDbType.VarChar).Value = string.Join(",", values);
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable dt = ds.Tables[0];
            ds.Tables.Remove(dt);
            dt.TableName = tablename;
            // FindRows trims the searched value, so the cached codes are trimmed too.
            foreach (DataRow r in dt.Rows)
                r[colname] = r[colname].ToString().Trim();
            dsdm.Tables.Add(dt);
        }

        public DataRowView[] FindRows(string tablename, string colname, string value)
        {
            if (string.IsNullOrEmpty(value) || dsdm == null || !dsdm.Tables.Contains(tablename))
                return new DataRowView[0];
            DataView view = dsdm.Tables[tablename].DefaultView;
            view.Sort = colname;
            return view.FindRows(value.Trim());
        }

        public static string[] CheckNotExist(string tablename, string colname, string[] values)
        {
            return CheckNotExist(tablename, colname, values, "1=1");
        }

        /// <summary>
        /// Returns the trimmed codes of values that have no row in tablename under filter; no
        /// codes gives an empty array.
        /// </summary>
        public static string[] CheckNotExist(string tablename, string colname, string[] values, string filter)
        {
            if (values == null || values.Length == 0)
                return new string[0];
            var cmd = new SqlCommand(string.Format("SELECT a.items as {1} FROM dbo.Split(@Codes, ',') a WHERE NOT EXISTS(SELECT 1 FROM {0} b WHERE a.items = b.{1} AND {2})", tablename, colname, filter));
            cmd.Parameters.Add("@Codes", SqlDbType.VarChar).Value = string.Join(",", values);
            DataSet ds = Sql.ExcuteReader(cmd, true);
            if (ds == null || ds.Tables.Count == 0)
                return new string[0];
            return ds.Tables[0].Rows.Cast<DataRow>().Select(x => x[0].ToString().Trim()).ToArray();
        }
    }
}
