/*
 * Runs a parameterized query for dmkh rows whose ma_kh equals the given value and returns the
 * first table of the result.
 */
using System.Data;
using System.Data.SqlClient;
using JalroTra;

namespace TordaZo
{
    class Dmkh
    {
        internal static DataTable GetListBykh(string ma_kh)
        {
            var cm = new SqlCommand("SELECT * FROM dmkh WHERE ma_kh = @Ma_kh");
            cm.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
            var ds = Sql.ExcuteReader(cm);
            return ds.Tables[0];
        }

    }
}
