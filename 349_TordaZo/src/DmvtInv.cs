/*
 * Filters a table down to the rows that hold both an "mst_inv" and a "ten_vt_inv" value, and
 * returns them in a new table with the input's schema.
 */
using System;
using System.Linq;
using System.Data;
using JalroTra;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;

namespace TordaZo
{
    public sealed class DmvtInv
    {
        /// <summary>
        /// Lay vt nao có mst , ten_vt_inv != '' de khai
        /// </summary>
        public static DataTable GetInvToSave(DataTable tbl)
        {
            if (tbl == null) return null;

            if (!tbl.Columns.Contains("mst_inv") || !tbl.Columns.Contains("ten_vt_inv"))
            {
                return tbl.Clone();
            }

            DataRow[] rows = tbl.Rows.Cast<DataRow>().Where(x => x["mst_inv"].ToString().Trim() != "" && x["ten_vt_inv"].ToString().Trim() != "").ToArray();

            // CopyToDataTable throws on an empty sequence, so no match returns an empty schema
            // clone; values are trimmed, so whitespace counts as empty.
            if (rows.Any()) return rows.CopyToDataTable();

            return tbl.Clone();
        }
        
        public static void Update(DataTable tbl)
        { }
    }
}
