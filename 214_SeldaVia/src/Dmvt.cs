/*
 * Loads item master data and copies it into detail rows, and filters invoice item rows worth
 * saving. GetListByVt fetches the v_dmvt rows for the distinct item codes of a table once and
 * indexes them by ma_vt. UpdatePNF can then be called for each detail row.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DalnoLio;

namespace SeldaVia
{
    class Dmvt
    {
        DataTable tbldmvt = null;
        /// <summary>
        /// Returns an object with no table when the column is missing or the table has no rows, and
        /// UpdatePNF then does nothing.
        /// </summary>
        internal static Dmvt GetListByVt(DataTable dt)
        {
            var obj = new Dmvt();
            if (!dt.Columns.Contains("ma_vt")) return obj;
            string[] lsMa = dt.Rows.Cast<DataRow>().Select(x => x["ma_vt"].ToString().Trim()).Distinct().ToArray();
            if(lsMa.Length == 0) return obj;
            SqlCommand cmd = new SqlCommand("SELECT * FROM v_dmvt WHERE dbo.InList(ma_vt, @LstVt, ';') = 1");
            cmd.Parameters.Add("@LstVt", SqlDbType.VarChar).Value = string.Join(";", lsMa);
            DataSet ds = Sql.ExcuteReader(cmd);
            obj.tbldmvt = ds.Tables[0];
            obj.tbldmvt.DefaultView.Sort = "ma_vt";
            return obj;
        }
        /// <summary>
        /// The target row must already contain every column written here. Rows whose code is not in
        /// the loaded list are left unchanged.
        /// </summary>
        internal void UpdatePNF(DataRow row)
        {
            if(tbldmvt == null || tbldmvt.Rows.Count == 0) return;
            var ma_vt = row["ma_vt"].ToString().Trim();
            DataRowView[] rows = tbldmvt.DefaultView.FindRows(ma_vt);
            if(rows.Length == 0) return;
            var view = rows[0];
            var loai_vt = view["loai_vt"].ToString().Trim();
            var newName = view["sua_ten_vt"].ToString().Trim();
            row["sua_ten_vt"] = newName;
            row["loai_vt"] = loai_vt;
            row["vt_ton_kho"] = view["vt_ton_kho"];
            row["vt_ton_kho"] = view["vt_ton_kho"];
            row["tk_vt"] = view["tk_vt"];
            row["sua_tk_vt"] = view["sua_tk_vt"];
            row["dmvt_dvt"] = view["dvt"];
            row["dmvt_dvt_hai"] = view["dvt_hai"];
            row["dvt"] = view["dvt"];
            row["gia_ton"] = view["gia_ton"];
            row["tk_tl"] = view["tk_tl"].ToString();
            row["tk_gv"] = view["tk_gv"].ToString();
            row["tk_tl_dmvt"] = view["tk_tl"].ToString();
            row["tk_ck_dmvt"] = view["tk_ck"].ToString();
            row["tk_gv_dmvt"] = view["tk_gv"].ToString();
            row["tk_km_dmvt"] = view["tk_km"].ToString();

            // The default warehouse replaces ma_kho_i only when it is non-blank and the item type
            // is not 71 or 81. Otherwise the current value is kept.
            if (view["ma_kho_def"].ToString().Trim() != "" && !list7181.Any(x => x == loai_vt)) row["ma_kho_i"] = view["ma_kho_def"];
            row["chi_co_kho_nay"] = view["chi_co_kho_nay"];
            row["chi_co_ts_nay"] = view["chi_co_ts_nay"];
        }

        public static readonly string[] list7181 = new[] { "71", "81" };
    }

    public sealed class DmvtInv
    {

        ///<summary>Dữ liệu cần lưu</summary>
        public static DataTable GetInvToSave(DataTable tbl)
        {
            if (tbl == null) return null;
            // Without both columns, an empty copy of the schema is returned instead of rows.
            if (!tbl.Columns.Contains("mst_inv") || !tbl.Columns.Contains("ten_vt_inv")) return tbl.Clone();
            var rows = tbl.Rows.Cast<DataRow>().Where(x => {
                if (x["mst_inv"].ToString().Trim() == "") return false;
                if (x["ten_vt_inv"].ToString().Trim() == "") return false;
                return true;
            }).ToArray();
            // CopyToDataTable throws on an empty sequence, so an empty result uses Clone instead.
            if(rows.Any()) return rows.CopyToDataTable();
            return tbl.Clone();
        }

        public static void Update(DataTable tbl)
        {
            
        }

    }
}
