/*
 * Looks up customer rows and tax codes. Dmthue loads the dmthue30 and dmthue90 tables on first
 * access and keeps them in static fields for later calls. Each view is sorted on its lookup key so
 * FindRows works, and setting a property to null forces a reload on the next read. TCT converts a
 * value into a tax code through Mapping, then reads that code's rate from the cached dmthue30.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DalnoLio;

namespace SeldaVia
{
    class Dmkh
    {
        internal static DataTable GetListBykh(string ma_kh)
        {
            var cmd = new SqlCommand("SELECT * FROM dmkh WHERE ma_kh = @Ma_kh");
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = string.Join(";", ma_kh);
            var ds = Sql.ExcuteReader(cmd);
            return ds.Tables[0];
        }
    }
    public sealed class Dmthue
    {
        private static DataTable tbldmthue30 = null;
        private static DataTable tbldmthue90 = null;
        /// <summary>
        /// Read once when the type is initialized, so later changes to the option are not seen.
        /// </summary>
        internal static string M_KHONG_THUE = Sys.Option["M_KHONG_THUE"].ToString().Trim();
        internal static DataTable Dmthue30
        {
            get
            {
                if (tbldmthue30 != null) return tbldmthue30;
                var ds = Sql.ExcuteReader("SELECT ma_thue, thue_suat, tk_thue_no FROM dmthue30");
                tbldmthue30 = ds.Tables[0];
                tbldmthue30.DefaultView.Sort = "ma_thue";
                return tbldmthue30;
            }
            set { tbldmthue30 = value; }
        }
        internal static DataTable Dmthue90
        {
            get
            {
                if (tbldmthue90 != null) return tbldmthue90;
                var ds = Sql.ExcuteReader("SELECT ma_thue, nhom_thue FROM dmthue90 WHERE status = '1'");
                tbldmthue90 = ds.Tables[0];
                tbldmthue90.DefaultView.Sort = "nhom_thue";
                return tbldmthue90;
            }
            set { tbldmthue90 = value; }
        }

        /// <summary>
        /// Scans all rates for an exact decimal match and returns the first code found, or "" if
        /// none matches.
        /// </summary>
        public static string GetMa_thue(decimal thue_suat)
        {
            var row = Dmthue30.Rows.Cast<DataRow>().FirstOrDefault(x => Sys.Data.ToDec(x["thue_suat"]) == thue_suat);
            return row == null ? "" : row["ma_thue"].ToString().Trim();
        }

        /// <summary>
        /// Searches by nhom_thue, the view's sort key, and returns that row's ma_thue, or "" if
        /// none is found.
        /// </summary>
        public static string GetMa_thueMap(string ma_thue)
        {
            var rows = Dmthue90.DefaultView.FindRows(ma_thue);
            return rows.Length == 0 ? "" : rows[0]["ma_thue"].ToString().Trim();
        }

        public static string GetTk_thue(string ma_thue)
        {
            DataRowView[] rows = Dmthue30.DefaultView.FindRows(ma_thue);
            return rows.Length == 0 ? "" : rows[0]["tk_thue_no"].ToString().Trim();
        }
    }

    public class TCT
    {
        /// <summary>
        /// Returns 0 when the mapped code has no row in dmthue30.
        /// </summary>
        public static decimal GetThue_suat(string val)
        {
            var ma_thue = Mapping.GetMa_thue(val);
            DataRowView[] rows = Dmthue.Dmthue30.DefaultView.FindRows(ma_thue);
            return rows.Length == 0 ? 0 : Sys.Data.ToDec(rows[0]["thue_suat"]);
        }
    }
}
