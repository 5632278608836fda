/*
 * Lazily loads and caches two lookup tables from the database and answers lookups against them.
 * Dmthue30 holds ma_thue, thue_suat and tk_thue_no, sorted by ma_thue; Dmthue90 holds only rows
 * with status '1', sorted by nhom_thue. The first read of a property runs its query, and later
 * reads reuse the cached table until a caller assigns null or another table through the setter.
 */
using System;
using System.Data;
using System.Linq;
using JalroTra;

namespace TordaZo
{
    public sealed class Dmthue
    {
        private static DataTable tblDmthue30;
        private static DataTable tblDmthue90;

        internal static DataTable Dmthue30
        {
            get
            {
                if (tblDmthue30 != null)
                {
                    return tblDmthue30;
                }

                var ds = Sql.ExcuteReader("SELECT ma_thue, thue_suat, tk_thue_no FROM dmthue30");
                tblDmthue30 = ds.Tables[0];
                // FindRows searches the sort column, so GetTk_thue and TCT.GetThue_suat depend on
                // this sort staying on ma_thue.
                tblDmthue30.DefaultView.Sort = "ma_thue";
                return tblDmthue30;
            }
            set
            {
                tblDmthue30 = value;
            }
        }

        internal static DataTable Dmthue90
        {
            get
            {
                if (tblDmthue90 != null)
                {
                    return tblDmthue90;
                }

                var ds = Sql.ExcuteReader("SELECT ma_thue, nhom_thue FROM dmthue90 WHERE status = '1'");
                tblDmthue90 = ds.Tables[0];
                // Because the view is sorted on nhom_thue, GetMa_thueMap matches its argument
                // against nhom_thue, not against ma_thue.
                tblDmthue90.DefaultView.Sort = "nhom_thue";
                return tblDmthue90;
            }
            set
            {
                tblDmthue90 = value;
            }
        }

        public static string GetMa_thue(decimal thue_suat)
        {
            // This is a linear scan using decimal equality, which ignores scale, so 10 matches a
            // stored 10.00. The first matching row wins, and no match gives an empty string.
            var rd = Dmthue30.Rows.Cast<DataRow>().FirstOrDefault(x => Sys.Data.ToDec(x["thue_suat"]) == thue_suat);
            if (rd == null)
            {
                return "";
            }

            return rd["ma_thue"].ToString().Trim();
        }

        public static string GetMa_thueMap(string ma_thue)
        {
            DataRowView[] rv = Dmthue90.DefaultView.FindRows(ma_thue);
            if (rv.Length > 0)
            {
                return rv[0]["ma_thue"].ToString().Trim();
            }

            return "";
        }

        public static string GetTk_thue(string ma_thue)
        {
            DataRowView[] rv = Dmthue30.DefaultView.FindRows(ma_thue);
            if (rv.Length == 0)
            {
                return "";
            }

            return rv[0]["tk_thue_no"].ToString().Trim();
        }
    }
}
