/*
 * Static caches over database tables used by the dashboard. DmBusinessCenter holds active report
 * definitions keyed by id, CommandTtqd holds the parameter rows for menu Menu_id keyed by report
 * group and Tt_qd, and Dmmaubc memoizes template file names. Each of these loads on first access
 * and then stays for the life of the process. The static constructor counts reports per module
 * from Func.LoadDsBc for GetFrameCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.SqlClient;
using DalnoLio;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
   

namespace FenveDor
{
    public class Res
    {
        public static string Menu_id = "02.13.02";
        /// <summary>
        /// First ';' part of the M_MAU_TT_QD option; CommandTtqd.GetRows matches against it as the
        /// second key.
        /// </summary>
        public static string Tt_qd = DalnoLio.Sys.Option.M_MAU_TT_QD.Split(';')[0];

        internal class Dmmaubc
        {


            internal static readonly Dictionary<string, string> dmmaubc = new Dictionary<string, string>();
            /// <summary>
            /// An empty code returns file_maubc as given. Otherwise the first result for a code is
            /// cached, so later calls with the same code get it whatever file_maubc they pass.
            /// </summary>
            public static string GetMauBC(string ma_maubc, string file_maubc)
            {
                if (ma_maubc == "") return file_maubc;
                if (dmmaubc.ContainsKey(ma_maubc)) return dmmaubc[ma_maubc];
                dmmaubc.Add(ma_maubc, GetValue(ma_maubc, file_maubc));
                return dmmaubc[ma_maubc];
            }

            /// <summary>
            /// Keeps file_maubc when it is among the templates listed for the code, or when none
            /// are listed; otherwise falls back to the first listed file.
            /// </summary>
            static string GetValue(string ma_maubc, string file_maubc)
            {
                var ds = SysFunc.GetMauBC(ma_maubc);
                if (ds == null || ds.Tables.Count == 0) return file_maubc;
                DataTable tbl = ds.Tables[0];
                if (tbl.Rows.Count == 0) return file_maubc;
                if (tbl.Rows.Cast<DataRow>().Any(x => x["file_maubc"].ToString().Trim() == file_maubc)) return file_maubc;
                return tbl.Rows[0]["file_maubc"].ToString().Trim();
            }
        }

        internal class DmBusinessCenter
        {
            static DataTable tbl;

            /// <summary>
            /// Overwrites the cached row that has this id with fresh database values. Nothing
            /// changes if the id is missing in either place, and any exception is ignored.
            /// </summary>
            public static void  UpdateRow(string id)
            {
                try
                {
                    var cmd = new SqlCommand();
                    cmd.CommandText = "select * from dmbusinesscenter where id = @id";
                    cmd.Parameters.AddWithValue("@id", (object)id ?? DBNull.Value);
                    DataTable r = Sql.ExcuteReader(cmd).Tables[0];
                    if (r.Rows.Count == 0) return;
                    // The view is sorted on id, so the search key is converted to int before
                    // FindRows.
                    int id_i = Sys.Data.TryToInt(id);
                    DataRowView[] drs = Table.DefaultView.FindRows(id_i);
                    if (drs == null || drs.Length == 0) return;
                    drs[0].Row.ItemArray = r.Rows[0].ItemArray;
                }
                catch (Exception)
                {}
            }

            /// <summary>
            /// Returns null when no cached row has this id.
            /// </summary>
            public static DataRowView GetRow(string id)
            {
                int id_i = Sys.Data.TryToInt(id);
                DataRowView[] drs = Table.DefaultView.FindRows(id_i);
                if (drs == null || drs.Length == 0) return null;
                return drs[0];
            }

            static DataTable Table
            {
                get
                {
                    if (tbl != null) return tbl;
                    var cmd = new SqlCommand();
                    cmd.CommandText = "select * from dmbusinesscenter where status = 1";
                    tbl = Sql.ExcuteReader(cmd).Tables[0];
                    tbl.DefaultView.Sort = "id";
                    return tbl;
                }
            }
        }

        internal class CommandTtqd
        {
            static DataTable tbl;

            /// <summary>
            /// The two-part key follows the view's sort order, nh_bc then tt_qd. With no match it
            /// returns null rather than an empty array.
            /// </summary>
            public static DataRowView[] GetRows(string nh_bc)
            {
                DataRowView[] drs = Table.DefaultView.FindRows(new object[] { nh_bc, Tt_qd });
                if (drs == null || drs.Length == 0) return null;
                return drs;
            }

            static DataTable Table
            {
                get
                {
                    if (tbl != null) return tbl;
                    var cmd = new SqlCommand();
                    cmd.CommandText = "SELECT * FROM commandttqd WHERE menu_id = @menu_id ORDER BY nh_bc, tt_qd, name";
                    cmd.Parameters.AddWithValue("@menu_id", (object)Menu_id ?? DBNull.Value);
                    tbl = Sql.ExcuteReader(cmd).Tables[0];
                    tbl.DefaultView.Sort = "nh_bc, tt_qd";
                    return tbl;
                }
            }
        }

        internal static readonly Dictionary<string, int> SubList = new Dictionary<string, int>();

        /// <summary>
        /// Runs on first use of Res and also fills Func's report cache. Rows with an empty module
        /// are skipped, so three reports with module "KT" give SubList["KT"] = 3.
        /// </summary>
        static Res()
        {
            DataTable tbl = Func.LoadDsBc();
            var allsub = tbl.Rows.Cast<DataRow>().Where(a => a["ma_phan_he"].ToString().Trim() != "")
                    .GroupBy(b => b["ma_phan_he"].ToString().Trim()).Select(c => new { Ma = c.Key, Sl = c.Count() });
                foreach(var i in allsub) SubList.Add(i.Ma, i.Sl);
        }

        public static int GetFrameCount(string ma_phan_he)
        {
            // A module with no reports, including "", gives 0.
            if (SubList.Keys.Contains(ma_phan_he)) return SubList[ma_phan_he];
            return 0;
        }
    }
}
