/*
 * Looks up item master data from `v_dmvt` for every item code in a table and copies item
 * attributes onto import rows. `GetListByVt` must be called first: it fetches all needed items in
 * one query and sorts the result by `ma_vt`. `UpdatePNF` then does keyed lookups against that
 * sorted view.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;


namespace TordaZo
{
    internal class Dmvt
    {
        private DataTable tbldmvt;

        /// <summary>
        /// Item types for which `UpdatePNF` never applies the item's default warehouse.
        /// </summary>
        public static readonly string[] list7181 = {
                                 "71","81"
                             };

        /// <summary>
        /// Returns an instance with no table when `dt` lacks a `ma_vt` column or has no rows;
        /// `UpdatePNF` then changes nothing.
        /// </summary>
        internal static Dmvt GetListByVt(DataTable dt)
        {
            var f = new Dmvt();

            if (!dt.Columns.Contains("ma_vt")) return f;

            // Codes are trimmed and de-duplicated. For example, "A01 ", "A01" and "B02" give the
            // parameter "A01;B02", which `dbo.InList` splits on ';'.
            var lstArray = dt.Rows.Cast<DataRow>().Select(x => x["ma_vt"].ToString().Trim()).Distinct().ToArray();
            if (lstArray.Length == 0) return f;

            var c = new SqlCommand("SELECT * FROM v_dmvt WHERE dbo.InList(ma_vt, @LstVt, ';') = 1");
            c.Parameters.Add("@LstVt", SqlDbType.VarChar).Value = string.Join(";", lstArray);
            var ds = JalroTra.Sql.ExcuteReader(c);

            f.tbldmvt = ds.Tables[0];
            // The sort on `ma_vt` is required, because `FindRows` searches by the view's sort key.
            f.tbldmvt.DefaultView.Sort = "ma_vt";
            return f;
        }

        internal void UpdatePNF(DataRow row)
        {
            if (tbldmvt == null || tbldmvt.Rows.Count == 0)
                return;

            var ma_vt = row["ma_vt"].ToString().Trim();
            // The row's code is trimmed to match the trimmed list; rows whose item is not found
            // are left unchanged.
            var rows = tbldmvt.DefaultView.FindRows(ma_vt);
            if (rows.Length == 0)
                return;

            var r = rows[0];

            var loai_vt = r["loai_vt"].ToString().Trim();
            row["loai_vt"] = loai_vt;
            row["vt_ton_kho"] = r["vt_ton_kho"];
            row["vt_ton_kho"] = r["vt_ton_kho"];
            row["tk_vt"] = r["tk_vt"];
            row["sua_tk_vt"] = r["sua_tk_vt"];
            row["dmvt_dvt"] = r["dvt"];
            row["dvt"] = r["dvt"];
            row["gia_ton"] = r["gia_ton"];
            row["tk_tl"] = r["tk_tl"].ToString();
            row["tk_gv"] = r["tk_gv"].ToString();
            row["tk_gv_dmvt"] = r["tk_gv"].ToString();
            row["tk_km_dmvt"] = r["tk_km"].ToString();
            // The default warehouse is copied only when it is non-blank and the item type is
            // neither 71 nor 81; otherwise the existing `ma_kho_i` stays.
            if (r["ma_kho_def"].ToString().Trim() != "" && !list7181.Any(x => x == loai_vt))
            {
                row["ma_kho_i"] = r["ma_kho_def"];
            }
            row["chi_co_kho_nay"] = r["chi_co_kho_nay"];
            row["chi_co_ts_nay"] = r["chi_co_ts_nay"];
        }
    }
}
