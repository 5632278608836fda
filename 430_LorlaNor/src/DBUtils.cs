/*
 * Static helpers that ask the database whether matching rows exist and return a bool, or, for the
 * stored procedure, its first result table. Each method builds a SqlCommand, passes it to
 * Sql.ExcuteReader and reads the first table of the returned DataSet. The DataSet is created
 * before the try block, so the variable is always assigned when the result is read. Nothing is
 * shared between methods except the constant DMVT.
 */
using JalroTra;
using System;
using System.Data;
using System.Data.SqlClient;

namespace LorlaNor {
    static class DBUtils {
        static readonly string DMVT = "dmvt";
        public static bool ExistsLoaiVT81(string tableName) {
            DataSet dataSet = new DataSet();
            try {
                // The table name is placed into the SQL text because it is an identifier and
                // cannot be a parameter; '%81%' matches "81" anywhere, so "181" or "810" also
                // count.
                SqlCommand cmd = new SqlCommand(string.Format("select 1 from {0} where loai_vt like '%81%'", tableName));
                dataSet = Sql.ExcuteReader(cmd);
            }
            catch (SqlException) {
                ;
            }
            return dataSet.Tables[0].Rows.Count > 0;
        }

        public static bool ExistsDVT2(string tableName, string dvt) {
            DataSet dataSet = new DataSet();
            try {
                // Both sides are trimmed, so a stored " kg " matches "kg"; the ISNULL test
                // excludes null or blank dvt_hai.
                SqlCommand cmd = new SqlCommand(string.Format("select 1 from {0} where rtrim(ltrim(dvt_hai)) = @dvt and ISNULL(rtrim(ltrim(dvt_hai)), '') <> ''", tableName));
                // A null dvt becomes DBNull, and comparing with NULL matches no rows.
                cmd.Parameters.Add("@dvt", SqlDbType.NVarChar).Value = (object)dvt ?? DBNull.Value;
                var data = StartupBase.SysObj.SqlString(cmd);
                dataSet = Sql.ExcuteReader(cmd);
            }
            catch (SqlException) {
                ;
            }
            return dataSet.Tables[0].Rows.Count > 0;
        }

        public static DataTable GetListVTPhatSinh() {
            var dataSet = new DataSet();
            try {
                SqlCommand cmd = new SqlCommand("exec dbo.GetMaVTPhatSinh @ma_dmvt");
                cmd.Parameters.Add("@ma_dmvt", SqlDbType.Char).Value = DMVT;
                dataSet = Sql.ExcuteReader(cmd);
            }
            catch (SqlException) {
                ;
            }
            return dataSet.Tables[0];
        }

        public static bool IsTkHopLe(string tk) {
            // Defaults to also requiring a detail account (loai_tk '1').
            return IsTkHopLe(tk, true);
        }

        public static bool IsTkHopLe(string tk, bool isCheckTkChiTiet) {
            DataSet dataSet = new DataSet();
            // Throws if tk is null.
            string tkValue = tk.Trim();
            // A null status is treated as 1, so such accounts count as active.
            string stringSql = "select 1 from dmtk where rtrim(ltrim(tk)) = @tk and ISNULL(status, 1) = 1";
            if (isCheckTkChiTiet)
                stringSql += " and loai_tk = '1'";
            try {
                SqlCommand cmd = new SqlCommand(stringSql);
                cmd.Parameters.Add("@tk", SqlDbType.NVarChar).Value = tkValue;
                dataSet = Sql.ExcuteReader(cmd);
            }
            catch (SqlException) {
                ;
            }
            // True only when at least one row came back.
            return dataSet != null && dataSet.Tables[0].Rows.Count > 0;
        }
    }
}
